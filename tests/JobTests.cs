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
                Assert.Equal(5, host.Log.Split("[ok]").Length - 1);
                host.Run("drag mouse 0.63");
                Assert.Equal("1.52x", host["mouse"].label.text);
            }
            using (var host = new Host("[General]\nEnabled = false\n"))
            {
                Assert.Contains("Enabled = False", host.ConfigText);
                Assert.Contains("FineAdjust = True", host.ConfigText);
                Assert.Contains("Off (General.Enabled = false)", host.Log);
                Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
                host.Run("drag mouse 0.63");
                Assert.Equal("1.5x", host["mouse"].label.text);
            }
        }
    }
}
