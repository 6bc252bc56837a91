/*
 * Checks the rules under the jobs one by one: Sensitivity's rounding, loading, stepping and
 * snap-zone edges, HoldRepeat's timing, and Plugin.ApplyCore failing as a whole. The calls use
 * bottom 0.1 and top 3 or 2, the ranges the settings page gives its sliders.
 */
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Xunit;

namespace SliderSens.Tests
{
    // The rules the jobs rest on.
    public class RuleTests
    {
        /// <summary>
        /// xUnit makes a new instance per test, so every test starts with the game's conversions
        /// even if a job test swapped them and Host left the delegate alone.
        /// </summary>
        public RuleTests() => SensitivitySliders.UseGameConversions();

        [Fact]
        public void Round_ToHundredthsAwayFromZeroClampedWithNaNAsTheMiddle()
        {
            // 0.125 goes up to 0.13, not to the even 0.12; 0.02 is raised to the bottom and 3.2
            // lowered to the top; NaN gives the middle, 1.
            Assert.Equal(0.13f, Sensitivity.Round(0.125f, 0.1f, 3f));
            Assert.Equal(0.1f, Sensitivity.Round(0.02f, 0.1f, 3f));
            Assert.Equal(3f, Sensitivity.Round(3.2f, 0.1f, 3f));
            Assert.Equal(1f, Sensitivity.Round(float.NaN, 0.1f, 3f));
        }

        [Fact]
        public void FromLoaded_KeepsAValueOffTheGrid()
        {
            // A value within a tiny distance of a hundredth lands on it; 1.0001 is far enough to
            // be kept.
            Assert.Equal(1f, Sensitivity.FromLoaded(1.00003f, 0.1f, 3f));
            Assert.Equal(1.0001f, Sensitivity.FromLoaded(1.0001f, 0.1f, 3f));
        }

        [Fact]
        public void Step_SnapsTowardsTheMiddleAndSkipsTheZoneAway()
        {
            float[] edges = Sensitivity.SnapZoneEdges(0.1f, 3f);
            // 0.85 + 0.1 and 1.3 − 0.2 both land in the zone and go to 1; one hundredth out of 1
            // jumps to the zone edge; without snapping it is a plain 1.01; 2.95 + 0.1 stops at the
            // top.
            Assert.Equal(1f, Sensitivity.Step(0.85f, 0.1f, 0.1f, 3f, true));
            Assert.Equal(1f, Sensitivity.Step(1.3f, -0.2f, 0.1f, 3f, true));
            Assert.Equal(edges[1], Sensitivity.Step(1f, 0.01f, 0.1f, 3f, true));
            Assert.Equal(edges[0], Sensitivity.Step(1f, -0.01f, 0.1f, 3f, true));
            Assert.Equal(1.01f, Sensitivity.Step(1f, 0.01f, 0.1f, 3f, false));
            Assert.Equal(3f, Sensitivity.Step(2.95f, 0.1f, 0.1f, 3f, true));
        }

        [Fact]
        public void SnapZoneEdges_AreTheFirstHundredthsOutsideTheZone()
        {
            foreach (float max in new[] { 3f, 2f })
            {
                float[] edges = Sensitivity.SnapZoneEdges(0.1f, max);
                Assert.False(Sensitivity.InSnapZone(edges[0], 0.1f, max));
                // Hundredth rounds value × 100 to a whole number before adding steps, so float
                // error cannot shift it by a hundredth.
                Assert.True(Sensitivity.InSnapZone(Hundredth(edges[0], 1), 0.1f, max));
                Assert.False(Sensitivity.InSnapZone(edges[1], 0.1f, max));
                Assert.True(Sensitivity.InSnapZone(Hundredth(edges[1], -1), 0.1f, max));
            }
        }

        // The hundredth `steps` hundredths from a value on the grid.
        static float Hundredth(float value, int steps) => ((int)System.Math.Round(value * 100) + steps) / 100f;

        [Fact]
        public void HoldRepeat_MovesAtOnceThenAfterTheFirstDelayThenEveryInterval()
        {
            var repeat = new HoldRepeat();
            var moves = new List<int>();
            // Sixty ticks of 1/60 s are one second of holding the same direction.
            for (int frame = 0; frame < 60; frame++)
                if (repeat.Tick(1, 1f / 60))
                    moves.Add(frame);
            Assert.Equal(0, moves[0]);
            // The second move comes about 0.4 s after the first, frames 23 to 25, then one every 6
            // or 7 frames.
            Assert.InRange(moves[1], 23, 25);
            for (int i = 2; i < moves.Count; i++)
                Assert.InRange(moves[i] - moves[i - 1], 6, 7);
            // Reversing moves at once, 0 never moves, and pressing again after letting go moves at
            // once.
            Assert.True(repeat.Tick(-1, 1f / 60));
            Assert.False(repeat.Tick(0, 1f / 60));
            Assert.True(repeat.Tick(-1, 1f / 60));
        }

        [Fact]
        public void ApplyCore_APatchMatchingNothingFailsAndRemovesEveryPatch()
        {
            // The second entry becomes a patch on a member RuleTests lacks; finally restores the
            // entry and unpatches even when an assertion fails, since CorePatches is shared and no
            // Host resets it here.
            PatchModule kept = Plugin.CorePatches[1];
            Plugin.CorePatches[1] = new PatchModule(typeof(RuleTests), "nothing");
            var harmony = new Harmony(Plugin.Guid);
            try
            {
                Assert.False(Plugin.ApplyCore(harmony, new ManualLogSource("test")));
                Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
                Assert.False(Plugin.Running);
            }
            finally
            {
                Plugin.CorePatches[1] = kept;
                harmony.UnpatchSelf();
            }
        }
    }
}
