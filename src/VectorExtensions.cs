using UnityEngine;

public static class VectorExtensions
{
    // Add a scaled vector to another vector
    public static Vector3 VectorMa(Vector3 start, float scale, Vector3 direction)
    {
        // Returns start plus direction times scale; e.g. (1,0,0), 2, (0,1,0) gives (1,2,0).
        return new Vector3(start.x + direction.x * scale, start.y + direction.y * scale, start.z + direction.z * scale);
    }
}
