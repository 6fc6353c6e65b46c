/// <summary>
/// Returns a CyclistType's underlying value minus one, so 1 gives 0.
/// </summary>
internal static class CyclistTypeMethods
{
    public static int ToInt(this CyclistType type)
    {
        return ((int)type - 1);
    }
}
