/// <summary>
/// Distinct powers of two, so these combine as bits in one flags value.
/// </summary>
public static class bmodels
{
    public readonly static int SF_BRUSH_ACCDCC = 16; // brush should accelerate and decelerate at targets
    public readonly static int SF_BRUSH_HURT = 32; // rotating brush that inflicts pain based on rotation speed
    public readonly static int SF_ROTATING_NOT_SOLID = 64; // some special rotating objects are not solid.
}
