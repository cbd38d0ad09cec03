/*
 * Each test starts with no default web proxy and the registry proxy switched off, then points
 * either the default proxy, the registry proxy or the notification server variable at a
 * LoopbackServer and checks the boolean result and the recorded request line. The constructor and
 * Dispose save and restore this process-wide state.
 */
using System;
using System.Net;
using JaldeMex.RenravelBrick.DAD;
using JaldeMex.SoftwareUpdate;
using Microsoft.Win32;
using Xunit;

namespace RenravelBrick.Tests
{
    /// <summary>
    /// The reachability checks against servers on this machine: the default web proxy carries the
    /// requests for the placeholder URLs, and nothing leaves the machine.
    /// </summary>
    public class InternetUtilitiesTests : IDisposable
    {
        /// <summary>
        /// The default proxy and the server variable are captured at construction so that Dispose
        /// can put them back; if the variable was unset, restoring null removes it again.
        /// </summary>
        private readonly IWebProxy _defaultProxy = WebRequest.DefaultWebProxy;
        private readonly string _notificationServer = Environment.GetEnvironmentVariable(RenravelConnect.ServerSetting);
        private readonly RegistryValues _proxySettings = new RegistryValues(RegistryHive.CurrentUser,
            RegistryUtilities.SettingsRegistryKeyName, "UseProxyServer", "ProxyAddress", "ProxyPort", "ProxyNeedsAuthentication");

        public InternetUtilitiesTests()
        {
            // Requests go straight to their target unless a test installs a proxy, so the
            // machine's own proxy settings do not affect the results.
            WebRequest.DefaultWebProxy = null;
            _proxySettings.Set("UseProxyServer", "False");
        }

        public void Dispose()
        {
            WebRequest.DefaultWebProxy = _defaultProxy;
            Environment.SetEnvironmentVariable(RenravelConnect.ServerSetting, _notificationServer);
            _proxySettings.Dispose();
        }

        private static Tuple<int, string> Answer(int status, string body = "") => Tuple.Create(status, body);

        /// <summary>
        /// Acting as a proxy, the loopback server receives each request with the full target URL in
        /// its request line, which is what lets the assertions check the URL that was asked for.
        /// </summary>
        private static void UseProxy(string url) => WebRequest.DefaultWebProxy = new WebProxy(url);

        [Fact]
        public void GoogleIsReachableOnlyWhenTheServerAnswers()
        {
            using (var server = new LoopbackServer(Answer(200, "ok")))
            {
                UseProxy(server.Url);
                Assert.True(InternetUtilities.IsGoogleReachable());
                Assert.Equal("GET " + StringTable.GetString48() + " HTTP/1.1", server.RequestLines[0]);
            }

            // Nothing listens at this address, so the connection fails and the check is expected
            // to return false rather than throw.
            UseProxy(LoopbackServer.Closed());
            Assert.False(InternetUtilities.IsGoogleReachable());
        }

        [Fact]
        public void DownloadIsPossibleOnlyWhenTheAnswerHasContent()
        {
            // The three answers are used in order: 200 with a body gives true, 200 with an empty
            // body gives false, and 404 gives false.
            using (var server = new LoopbackServer(Answer(200, "info"), Answer(200), Answer(404, "missing")))
            {
                UseProxy(server.Url);
                Assert.True(InternetUtilities.IsDownloadPossible());
                Assert.False(InternetUtilities.IsDownloadPossible());
                Assert.False(InternetUtilities.IsDownloadPossible());
            }
        }

        [Fact]
        public void FncServerReachabilityFollowsTheProbes()
        {
            string error;
            using (var server = new LoopbackServer(Answer(200)))
            {
                UseProxy(server.Url);
                Assert.True(InternetUtilities.IsProductionFncServerReachable(out error));
                Assert.Equal(string.Empty, error);
            }

            using (var server = new LoopbackServer(Answer(500)))
            {
                UseProxy(server.Url);
                Assert.False(InternetUtilities.IsProductionFncServerReachable(out error));
                Assert.Equal(string.Empty, error);
            }

            // The three servers together show that the result follows the first probe: all 500
            // gives false with no error text, while 200 followed by 500 still gives true and fills
            // error with the later failure.
            using (var server = new LoopbackServer(Answer(200), Answer(500)))
            {
                UseProxy(server.Url);
                Assert.True(InternetUtilities.IsProductionFncServerReachable(out error));
                Assert.StartsWith("Windows issue: Exception:", error);
            }
        }

        [Fact]
        public void FncServerIsReachedThroughTheConfiguredProxy()
        {
            using (var proxy = new LoopbackServer(Answer(200)))
            {
                var port = new Uri(proxy.Url).Port.ToString();
                // Here the proxy comes from the registry settings, with the loopback port and no
                // authentication, while the default web proxy stays null; the request line shows
                // that the GetString60 URL went through that proxy.
                _proxySettings.Set("UseProxyServer", "True");
                _proxySettings.Set("ProxyAddress", "127.0.0.1");
                _proxySettings.Set("ProxyPort", port);
                _proxySettings.Set("ProxyNeedsAuthentication", "False");

                Assert.True(InternetUtilities.IsProductionFncServerReachable(out var error));
                Assert.Equal(string.Empty, error);
                Assert.Equal("GET " + StringTable.GetString60() + " HTTP/1.1", proxy.RequestLines[0]);
            }
        }

        [Fact]
        public void CheckForUpdatesIsPossibleWhenTheProbeProductHasOneUpdate()
        {
            var probe = "<update product=\"" + StringTable.GetString69() + "\" version=\"1.0\"/>";
            var other = "<update product=\"" + Guid.NewGuid() + "\" version=\"1.0\"/>";
            // The three answers hold the probe product once next to another product, only another
            // product, and the probe product twice; only the first, with exactly one matching
            // update, is expected to give true.
            using (var server = new LoopbackServer(
                       Answer(200, "<updates>" + probe + other + "</updates>"),
                       Answer(200, "<updates>" + other + "</updates>"),
                       Answer(200, "<updates>" + probe + probe + "</updates>")))
            {
                Environment.SetEnvironmentVariable(RenravelConnect.ServerSetting, server.Url);
                Assert.True(InternetUtilities.IsCheckForUpdatesPossible(NotificationServer.Production));
                Assert.Contains("product=" + StringTable.GetString69(), server.RequestLines[0]);
                Assert.False(InternetUtilities.IsCheckForUpdatesPossible(NotificationServer.Production));
                Assert.False(InternetUtilities.IsCheckForUpdatesPossible(NotificationServer.Production));
            }

            // With the notification server at an address where nothing listens, the check is
            // expected to return false rather than throw.
            Environment.SetEnvironmentVariable(RenravelConnect.ServerSetting, LoopbackServer.Closed());
            Assert.False(InternetUtilities.IsCheckForUpdatesPossible(NotificationServer.Production));
        }
    }
}
