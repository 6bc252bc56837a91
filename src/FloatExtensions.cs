namespace SliderSens
{
    internal static class FloatExtensions
    {
        // Whether the two lie within the tolerance of each other.
        internal static bool Approximately(this float value, float target, float tolerance) =>
            System.Math.Abs(value - target) <= tolerance;
    }
}
