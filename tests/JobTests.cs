/*
 * Each test builds a Host, drives the settings page with typed commands and checks labels, stored
 * values, slider positions, the config text and the log. A second Host in the same test repeats a
 * move with one setting turned off, and each is disposed before the next so their static state
 * does not mix.
 */
using HarmonyLib;
using Xunit;

namespace SliderSens.Tests
{
    // One test a job, through the plug-in as BepInEx loads it and the settings page as a user
    // drives it.
    public class JobTests
    {
        [Fact]
        public void Load_WritesConfigPatchesAndOffPatchesNothing()
        {
            using (var host = new Host())
            {
                Assert.Contains("[General]", host.ConfigText);
                Assert.Contains("Enabled = True", host.ConfigText);
                Assert.Contains("[Keyboard]", host.ConfigText);
                Assert.Contains("[Gamepad]", host.ConfigText);
                // Expects exactly five "[ok]" entries in the captured log.
                Assert.Equal(5, host.Log.Split("[ok]").Length - 1);
                host.Run("drag mouse 0.63");
                Assert.Equal("1.52x", host["mouse"].label.text);
            }
            // The given config holds only Enabled; the written file also gains the other settings,
            // as the FineAdjust check shows.
            using (var host = new Host("[General]\nEnabled = false\n"))
            {
                Assert.Contains("Enabled = False", host.ConfigText);
                Assert.Contains("FineAdjust = True", host.ConfigText);
                Assert.Contains("Off (General.Enabled = false)", host.Log);
                Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
                host.Run("drag mouse 0.63");
                // With the plug-in off, the label keeps the game's one-decimal format.
                Assert.Equal("1.5x", host["mouse"].label.text);
            }
        }

        [Fact]
        public void Sliders_StepInHundredthsAndSnapByDevice()
        {
            using (var host = new Host())
            {
                host.Run("drag mouse 0.63");
                Assert.Equal("1.52x", host["mouse"].label.text);
                Assert.Equal(1.52f, host["mouse"].Value);
                // 0.52 on mouse snaps back to position 0.5 and 1.00x; controller does not snap
                // because drag left UsingKeyboard true.
                host.Run("drag mouse 0.52", "drag controller 0.52");
                Assert.Equal("1.00x", host["mouse"].label.text);
                Assert.Equal(0.5f, host["mouse"].Slider.value);
                Assert.Equal("1.08x", host["controller"].label.text);
                // With the gamepad in use, the controller sliders snap and the mouse ones don't.
                host.Run("press trigger");
                // Set directly rather than by drag, since drag would switch back to the keyboard.
                host["mouse"].Slider.value = 0.49f;
                host["controller"].Slider.value = 0.49f;
                Assert.Equal("0.98x", host["mouse"].label.text);
                Assert.Equal("1.00x", host["controller"].label.text);
            }
        }

        [Fact]
        public void Sliders_ErrorTurnsThePluginOffAndTheGameTakesOver()
        {
            using (var host = new Host())
            {
                // Host.Dispose leaves delegates alone, so this throwing curve stays until
                // UseGameConversions puts the curve back.
                Sensitivity.ToValue = (position, min, max, middle) => throw new System.InvalidOperationException("curve");
                host.Run("drag mouse 0.63");
                // The game's own label appears instead of the plug-in's 1.52x.
                Assert.Equal("1.5x", host["mouse"].label.text);
                Assert.Contains("off for this session", host.Log);
                // Off for the rest of the session, even with the curve back.
                SensitivitySliders.UseGameConversions();
                host.Run("drag mouse 0.52");
                Assert.Equal("1.0x", host["mouse"].label.text);
            }
        }

        [Fact]
        public void SavedValues_LaidOutAsSavedWithoutSnapping()
        {
            using (var host = new Host())
            {
                host.Run("load mouse 1.234");
                // The off-grid saved 1.234 is kept in Value while only the label rounds.
                Assert.Equal("1.23x", host["mouse"].label.text);
                Assert.Equal(1.234f, host["mouse"].Value, 5);
                host.Run("load mouse 1.03");
                Assert.Equal(1.03f, host["mouse"].Value);
                // A loaded 1.03 is not pulled to the middle position.
                Assert.NotEqual(0.5f, host["mouse"].Slider.value);
                // Once loaded, a move snaps again.
                host.Run("drag mouse 0.52");
                Assert.Equal("1.00x", host["mouse"].label.text);
            }
        }

        [Fact]
        public void Keyboard_StepsTheSliderUnderThePointerAndHoldsBackTheGamesMove()
        {
            using (var host = new Host())
            {
                // The slider under the pointer, not the selected one, which the game would move.
                host.Run("drag mouse 0.63", "point mouse", "select controller", "press right", "wait 0.02");
                Assert.Equal("1.53x", host["mouse"].label.text);
                Assert.Equal("1.00x", host["controller"].label.text);
                // Holding shift for 25 frames takes the mouse from 1.53 to 1.63.
                host.Run("press shift", "wait 0.42");
                Assert.Equal("1.63x", host["mouse"].label.text);
                // Releasing and waiting 6 frames lets keys go up before the next press; with the
                // text field selected, right arrow leaves the slider alone.
                host.Run("release all", "wait 0.1", "select field", "press right", "wait 0.5");
                Assert.Equal("1.63x", host["mouse"].label.text);
                // With the pointer at (-1, -1), over no slider, the selected controller steps from
                // 1.00 to 1.01.
                host.Run("release all", "wait 0.1", "select controller", "point off", "press right", "wait 0.02");
                Assert.Equal("1.01x", host["controller"].label.text);
            }
            using (var host = new Host("[Keyboard]\nFineAdjust = false\n"))
            {
                host.Run("drag mouse 0.63", "point mouse", "select mouse", "press right", "wait 0.02");
                // With FineAdjust off, one frame of right arrow moves the position by 0.1, from
                // 0.63 to 0.73.
                Assert.Equal(0.73f, host["mouse"].Slider.value, 5);
            }
        }

        [Fact]
        public void Gamepad_StepsTheSelectedSliderAndHoldsBackTheGamesStep()
        {
            using (var host = new Host())
            {
                // One frame of stick steps the selected controller from 1.52 to 1.53.
                host.Run("drag controller 0.63", "select controller", "press stick-right", "wait 0.02");
                Assert.Equal("1.53x", host["controller"].label.text);
                // Held for 60 more frames; a range is checked because repeats land on whole
                // frames.
                host.Run("wait 1");
                Assert.InRange(host["controller"].Value, 1.58f, 1.61f);
                // The trigger makes the gamepad the active device, and dpad-left brings the value
                // back down by about a tenth.
                host.Run("release all", "wait 0.1", "press trigger dpad-left", "wait 0.02");
                Assert.InRange(host["controller"].Value, 1.48f, 1.51f);
            }
            using (var host = new Host("[Gamepad]\nFineAdjust = false\n"))
            {
                host.Run("drag controller 0.63", "select controller", "press stick-right", "wait 0.02");
                // With FineAdjust off, one frame moves the position by 0.05.
                Assert.Equal(0.68f, host["controller"].Slider.value, 5);
            }
        }
    }
}
