/// <summary>
/// One unit step of a boomerang path: horizontal -1 left / 1 right, vertical -1 up (towards row 0)
/// / 1 down.
/// </summary>
public struct BoomerangDirectionData
{
    public int horizontal;
    public int vertical;
}
