/*
 * Integer bit-flag helpers; HasFlag needs every bit of b set, so 6.HasFlag(3) is false.
 */
using UnityEngine;

public static class IntExtensions
{
    public static bool HasFlag(this int a, int b)
    {
        return (a & b) == b;
    }

    public static int AddFlag(this int a, int b)
    {
        return a = a | b;
    }

    public static int RemoveFlag(this int a, int b)
    {
        return a = a & ~b;
    }
}
