using System;
using System.Collections.Generic;

namespace SliderSens
{
    // The sensitivity values shown on the sliders, in steps of 0.01, with the middle of each
    // slider at 1.00x. Conversions between slider position and value are the game's own.
    internal static class Sensitivity
    {
        internal const int Decimals = 2;                       // 0.01 steps, like "0.00"
        internal const int StepsPerUnit = 100;                 // steps of 0.01
        internal const float FineStep = 0.01f;
        internal const string LabelFormat = "{0:0.00}x";
        internal const float Middle = 1f;                      // neutral, = 0.5 along the slider
        internal const float SnapPosition = 0.5f;              // the middle of the slider
        internal const float SnapTolerance = 0.05f;            // the tolerance either side of it
        internal const float GridTolerance = 5e-5f;            // float error on a loaded value

        // The game's own conversions between slider position and value, set by
        // SensitivitySliders.UseGameConversions.
        internal static Func<float, float, float, float, float> ToValue;
        internal static Func<float, float, float, float, float> ToPosition;

        // Rounded to the nearest hundredth (midpoints away from zero) and clamped onto the
        // range; NaN counts as the middle.
        internal static float Round(float value, float min, float max)
        {
            if (float.IsNaN(value))
                value = Middle;
            // Multiplies as a double. Example: 0.126 becomes 12.6, which rounds to 13, giving
            // 0.13.
            float rounded = (float)System.Math.Round((double)value * StepsPerUnit, MidpointRounding.AwayFromZero) / StepsPerUnit;
            // Clamped after rounding, so a min or max that isn't on the 0.01 grid comes back
            // unchanged.
            return rounded < min ? min : rounded > max ? max : rounded;
        }

        // A loaded value within GridTolerance of a hundredth becomes that hundredth; any other
        // value stays as it was loaded.
        internal static float FromLoaded(float value, float min, float max)
        {
            float hundredth = Round(value, min, max);
            // Example: 1.00003 loads as 1.00, while 1.234 is kept as 1.234.
            return System.Math.Abs(value - hundredth) <= GridTolerance ? hundredth : value;
        }

        // Through the game's own remap between slider position and value, with the middle at 1.
        internal static float Position(float value, float min, float max) =>
            ToPosition(value, min, max, Middle);

        internal static float Value(float position, float min, float max) =>
            ToValue(position, min, max, Middle);

        internal static bool InSnapZone(float value, float min, float max) =>
            Snaps(Position(value, min, max));

        // Whether a slider position is within the snap zone around the middle.
        internal static bool Snaps(float position) =>
            position.Approximately(SnapPosition, SnapTolerance);

        // A key's or the stick's move: stepped from the current value rounded to a hundredth and
        // clamped onto the range. With snapping on, a move that lands in the snap zone goes to
        // the middle when coming towards it, and otherwise on to the zone's far edge.
        internal static float Step(float current, float delta, float min, float max, bool snaps)
        {
            float from = Round(current, min, max);
            float value = Round(current + delta, min, max);
            // A value that lands exactly on the middle needs no snapping.
            if (snaps && value != Middle && InSnapZone(value, min, max))
            {
                float[] edges = SnapZoneEdges(min, max);
                if (delta > 0 && from < Middle)
                    return Middle;
                // A zero delta counts as a downward move.
                if (delta <= 0 && from > Middle)
                    return Middle;
                // Moving away from the middle, or starting on it, skips past the zone to its edge.
                return delta > 0 ? edges[1] : edges[0];
            }
            return value;
        }

        // The nearest hundredths below and above the middle that lie outside the snap zone,
        // cached per range.
        static readonly Dictionary<long, float[]> Edges = new Dictionary<long, float[]>();
        internal static float[] SnapZoneEdges(float min, float max)
        {
            // Rounded min goes in the upper 32 bits and max in the lower. The uint cast keeps a
            // negative max from filling the upper bits. Example: 0.1 to 3.0 gives (10 << 32) |
            // 300.
            long key = ((long)System.Math.Round(min * StepsPerUnit) << 32)
                       | (uint)System.Math.Round(max * StepsPerUnit);
            if (Edges.TryGetValue(key, out float[] computed))
                return computed;

            int middle = (int)System.Math.Round(Middle * StepsPerUnit);
            int from = (int)System.Math.Round(min * StepsPerUnit);
            int to = (int)System.Math.Round(max * StepsPerUnit);
            // If every hundredth on a side lies in the zone, that side's edge is the range's end.
            float low = min, high = max;
            for (int i = middle - 1; i >= from; i--)
            {
                float hundredth = i / (float)StepsPerUnit;
                if (!InSnapZone(hundredth, min, max))
                {
                    low = hundredth;
                    break;
                }
            }
            for (int i = middle + 1; i <= to; i++)
            {
                float hundredth = i / (float)StepsPerUnit;
                if (!InSnapZone(hundredth, min, max))
                {
                    high = hundredth;
                    break;
                }
            }
            computed = new[] {low, high};
            Edges[key] = computed;
            return computed;
        }
    }
}
