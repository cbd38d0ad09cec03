using System;
using JaldeMex.SoftwareUpdate;
using Microsoft.Win32;
using Xunit;

namespace RenravelBrick.Tests
{
    /// <summary>
    /// Checks that the version reported for profile upload is read from a machine-wide registry
    /// value, and that the speedup flag can be set, seen and cleared.
    /// </summary>
    public class GlobalTests
    {
        [Fact]
        public void VersionForProfileUploadComesFromTheMachineSettings()
        {
            var name = StringTable.GetString7();
            using (var values = new RegistryValues(RegistryHive.LocalMachine, RegistryUtilities.BaseKeyRegistrySoftwareUpdate, name))
            {
                values.Delete(name);
                // With the value deleted, the fixed text "UNAVAILABLE" is expected; once "8.1.2"
                // is set, it comes back unchanged.
                Assert.Equal("UNAVAILABLE", Global.GetRenravelVersionForProfileUpload());

                values.Set(name, "8.1.2");
                Assert.Equal("8.1.2", Global.GetRenravelVersionForProfileUpload());
            }
        }

        [Fact]
        public void SpeedupFlagIsSetSeenAndUnset()
        {
            // Clearing the flag first gives a known starting state whatever earlier runs left, and
            // the finally clears it again even when an assertion fails.
            Global.UnsetRenravelCyclesInSpeedupMode();
            try
            {
                Assert.False(Global.AreRenravelCyclesInSpeedupMode());
                Assert.True(Global.SetRenravelCyclesInSpeedupMode());
                // Set returns true only when it changes the flag: the second call finds it already
                // set and returns false.
                Assert.False(Global.SetRenravelCyclesInSpeedupMode());
                Assert.True(Global.AreRenravelCyclesInSpeedupMode());

                Global.UnsetRenravelCyclesInSpeedupMode();
                Assert.False(Global.AreRenravelCyclesInSpeedupMode());
            }
            finally
            {
                Global.UnsetRenravelCyclesInSpeedupMode();
            }
        }
    }
}
