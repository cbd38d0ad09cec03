/*
 * Exercises RegistryUtilities against the real registry, so each test wraps the values it touches
 * in a RegistryValues scope that records them when built and restores or deletes them on disposal.
 * Inside that scope a test sets up state, either through the scope or through RegistryUtilities,
 * and then asserts what the reading methods return. The tests cover settings under the current
 * user, the local machine and a named user's hive, string reads that tolerate values that are not
 * strings, and the Windows name, release and CLR version lookups. They also cover the product key
 * string and the proxy description built from the settings.
 */
using System;
using System.Linq;
using JaldeMex.SoftwareUpdate;
using Microsoft.Win32;
using Xunit;

namespace RenravelBrick.Tests
{
    public class RegistryUtilitiesTests
    {
        /// <summary>
        /// The key the tests expect RegistryUtilities' setting methods to use; covering it with
        /// RegistryValues scopes means whatever those methods write is put back afterwards.
        /// </summary>
        private const string Settings = @"SOFTWARE\JaldeMex\SoftwareUpdate";
        /// <summary>
        /// Read by the tests for the operating system name, release id and ProductId, so tests that
        /// change it restore it through a scope.
        /// </summary>
        private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        [Fact]
        public void SettingsAreWrittenReadCheckedAndDeleted()
        {
            using (new RegistryValues(RegistryHive.CurrentUser, Settings, "TestSetting", "TestFlag"))
            {
                Assert.True(RegistryUtilities.WriteSettingToRegistry("TestSetting", "value 1"));
                Assert.Equal("value 1", RegistryUtilities.ReadSettingFromRegistry("TestSetting", "default"));
                Assert.True(RegistryUtilities.ValueExistInRegistry("TestSetting"));

                // After deletion, the existence check turns false and the read falls back to the
                // default passed in.
                RegistryUtilities.DeleteSettingsValueInRegistry("TestSetting");
                Assert.False(RegistryUtilities.ValueExistInRegistry("TestSetting"));
                Assert.Equal("default", RegistryUtilities.ReadSettingFromRegistry("TestSetting", "default"));

                Assert.True(RegistryUtilities.WriteSettingToRegistry("TestFlag", true));
                Assert.True(RegistryUtilities.ReadSettingFromRegistry("TestFlag", false));
                // Text that is not a boolean is stored under the flag's name; asserting both a
                // true and a false default shows the read returns the default given rather than a
                // fixed value.
                RegistryUtilities.WriteSettingToRegistry("TestFlag", "not a boolean");
                Assert.True(RegistryUtilities.ReadSettingFromRegistry("TestFlag", true));
                Assert.False(RegistryUtilities.ReadSettingFromRegistry("TestFlag", false));
            }
        }

        [Fact]
        public void SettingsAreReadFromTheMachineAnotherUserAndAGivenHive()
        {
            // This is only a subkey name under HKEY_USERS; if it is absent, the scope creates it
            // on Set and removes it with its ancestors on disposal.
            const string sid = "S-1-5-21-1000-2000-3000-4242";
            using (new RegistryValues(RegistryHive.LocalMachine, Settings, "TestSetting"))
            using (var users = new RegistryValues(RegistryHive.Users, sid + "\\" + Settings, "TestSetting"))
            {
                // For a missing value this read gives an empty string, while the hive-taking read
                // below gives DateTime.MinValue.ToString(), so the two use different missing-value
                // defaults.
                Assert.Equal(string.Empty, RegistryUtilities.GetRenravelValuesFromRegistry("TestSetting"));
                Assert.Equal(DateTime.MinValue.ToString(), RegistryUtilities.ReadSettingFromRegistry("TestSetting", RegistryHive.LocalMachine));
                Assert.True(RegistryUtilities.WriteSettingToRegistry("TestSetting", "machine", RegistryHive.LocalMachine));
                Assert.Equal("machine", RegistryUtilities.GetRenravelValuesFromRegistry("TestSetting"));
                Assert.Equal("machine", RegistryUtilities.ReadSettingFromRegistry("TestSetting", RegistryHive.LocalMachine));

                // Before Set, the other user's key lacks the value, so the supplied default comes
                // back.
                Assert.Equal("default", RegistryUtilities.ReadSettingFromAnotherUsersRegistry(sid, "TestSetting", "default"));
                users.Set("TestSetting", "other user");
                Assert.Equal("other user", RegistryUtilities.ReadSettingFromAnotherUsersRegistry(sid, "TestSetting", "default"));
            }
        }

        [Fact]
        public void TryGetStringGivesEmptyForAValueThatIsNotAString()
        {
            using (var machine = new RegistryValues(RegistryHive.LocalMachine, Settings, "TestText", "TestNumber"))
            using (var user = new RegistryValues(RegistryHive.CurrentUser, Settings, "TestText", "TestNumber"))
            {
                foreach (var values in new[] { machine, user })
                {
                    values.Set("TestText", "text");
                    // A DWord of 7 gives both hives a value that exists but is not a string.
                    values.Set("TestNumber", 7, RegistryValueKind.DWord);
                }

                Assert.Equal("text", RegistryUtilities.HKLM_TryGetString(Settings, "TestText"));
                // A non-string value and a missing value both come back as an empty string, so a
                // caller cannot tell them apart.
                Assert.Equal(string.Empty, RegistryUtilities.HKLM_TryGetString(Settings, "TestNumber"));
                Assert.Equal(string.Empty, RegistryUtilities.HKLM_TryGetString(Settings, "TestMissing"));
                Assert.Equal("text", RegistryUtilities.HKCU_TryGetString(Settings, "TestText"));
                Assert.Equal(string.Empty, RegistryUtilities.HKCU_TryGetString(Settings, "TestNumber"));
            }
        }

        [Fact]
        public void WindowsNamesAndVersionsComeFromCurrentVersion()
        {
            using (var values = new RegistryValues(RegistryHive.LocalMachine, CurrentVersion, "ProductName", "EditionId", "ReleaseId"))
            using (var clr = new RegistryValues(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\.NETFramework\policy\v4.0", "3146"))
            {
                // EditionId is left in place here; with ProductName gone the name is empty anyway,
                // while the release id and the CLR version use "N/A" as their missing marker.
                values.Delete("ProductName");
                values.Delete("ReleaseId");
                clr.Delete("3146");
                Assert.Equal(string.Empty, RegistryUtilities.GetFriendlyOperatingSystemName());
                Assert.Equal("N/A", RegistryUtilities.GetWindowsReleaseId());
                Assert.Equal("N/A", RegistryUtilities.GetClrVersionFromRegistry());

                values.Set("ProductName", "Windows 10 Pro");
                values.Set("EditionId", "Professional");
                values.Set("ReleaseId", "2009");
                clr.Set("3146", "30319-3146");
                // ProductName and EditionId are joined with one space: "Windows 10 Pro" and
                // "Professional" give "Windows 10 Pro Professional".
                Assert.Equal("Windows 10 Pro Professional", RegistryUtilities.GetFriendlyOperatingSystemName());
                Assert.Equal("2009", RegistryUtilities.GetWindowsReleaseId());
                Assert.Equal("30319-3146", RegistryUtilities.GetClrVersionFromRegistry());

                values.Set("ProductName", "Server 2019");
                values.Delete("EditionId");
                // With EditionId gone the test expects the prefix "Microsoft ": "Server 2019"
                // becomes "Microsoft Server 2019".
                Assert.Equal("Microsoft Server 2019", RegistryUtilities.GetFriendlyOperatingSystemName());
            }
        }

        [Fact]
        public void ProductKeyKeepsItsSecondHalfAndChangesItsFirstOnlyWithTheRandomHalf()
        {
            using (var values = new RegistryValues(RegistryHive.LocalMachine, CurrentVersion, "ProductId"))
            {
                // Five bytes stored as binary ProductId; the test checks only the shape and
                // stability of the result, not how it depends on these bytes.
                values.Set("ProductId", new byte[] { 1, 2, 3, 4, 5 }, RegistryValueKind.Binary);

                var stable = RegistryUtilities.ReadProductKeyFromRegistry(false);
                var random1 = RegistryUtilities.ReadProductKeyFromRegistry();
                var random2 = RegistryUtilities.ReadProductKeyFromRegistry();

                // 128 lowercase hex characters, treated below as two 64-character halves.
                Assert.Matches("^[0-9a-f]{128}$", stable);
                Assert.Equal(stable, RegistryUtilities.ReadProductKeyFromRegistry(false));
                // The second half stays the same for one ProductId, while the first half changes
                // on every call without the false argument and never matches the stable first
                // half.
                Assert.Equal(stable.Substring(64), random1.Substring(64));
                Assert.Equal(stable.Substring(64), random2.Substring(64));
                Assert.NotEqual(random1.Substring(0, 64), random2.Substring(0, 64));
                Assert.NotEqual(stable.Substring(0, 64), random1.Substring(0, 64));
            }
        }

        [Fact]
        public void ProductKeyIsRandomWhenCurrentVersionIsMissing()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(CurrentVersion))
            {
                // A precondition: the rest of the test holds only where the CurrentVersion key is
                // absent from HKLM, and this assertion fails otherwise.
                Assert.Null(key);
            }

            var first = RegistryUtilities.ReadProductKeyFromRegistry(false);
            // Without the key the result is 64 hex characters, half the usual length, and it
            // differs between calls even with false.
            Assert.Matches("^[0-9a-f]{64}$", first);
            Assert.NotEqual(first, RegistryUtilities.ReadProductKeyFromRegistry(false));
        }

        [Fact]
        public void ProxyDescriptionFollowsTheProxySettings()
        {
            using (var values = new RegistryValues(RegistryHive.CurrentUser, Settings,
                       "UseProxyServer", "ProxyAddress", "ProxyPort", "ProxyNeedsAuthentication", "ProxyUsername"))
            {
                values.Set("ProxyAddress", "proxy.test");
                values.Set("ProxyPort", "3128");
                values.Set("ProxyUsername", "alice");
                values.Set("ProxyNeedsAuthentication", "True");
                // UseProxyServer set to False outweighs every other proxy value, so both the
                // address and the credential stay null.
                values.Set("UseProxyServer", "False");
                var none = RegistryUtilities.GetProxyDescription();
                Assert.Null(none.ProxyAddress);
                Assert.Null(none.ProxyCredential);

                values.Set("UseProxyServer", "True");
                var withCredential = RegistryUtilities.GetProxyDescription();
                // Address and port are joined with a colon: "proxy.test" and "3128" give
                // "proxy.test:3128".
                Assert.Equal("proxy.test:3128", withCredential.ProxyAddress);
                Assert.Equal("alice", withCredential.ProxyCredential.UserName);

                values.Set("ProxyNeedsAuthentication", "False");
                // A username alone gives no credential; one appears only while
                // ProxyNeedsAuthentication is True.
                Assert.Null(RegistryUtilities.GetProxyDescription().ProxyCredential);
            }
        }
    }
}
