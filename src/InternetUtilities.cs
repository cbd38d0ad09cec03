/*
 * Network probes used before an update. They check whether a fixed URL can be opened, whether a
 * second URL returns a positive content length, whether a third URL answers HTTP 200 through the
 * registry-configured proxy with or without default credentials, and whether the update service
 * returns exactly one entry for a fixed product id. Every probe turns exceptions into false or an
 * error string and logs timing or errors through Serilog instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Net;
using JaldeMex.RenravelBrick.DAD;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using DownloadBrick.SharedCode;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Serilog;

namespace JaldeMex.SoftwareUpdate
{
    /// <summary>
    ///     Static class which internet connection check functions declarations<br />
    /// </summary>
    public static class InternetUtilities
    {
        /// <summary>
        /// Created on the first IsCheckForUpdatesPossible call and reused by every later call.
        /// </summary>
        private static RenravelConnect renravelConnect = null;

        /// <summary>
        /// This method provides the google reachability status.
        /// It returns true if it's reachable else false
        /// </summary>
        /// <returns>true if reachable, false if IOException occurred</returns> 
        public static bool IsGoogleReachable()
        {
            var googleReachabilityStatus = false;
            try
            {
                using (var httpWebClient = new WebClient())
                {
                    // Only opening the stream matters: OpenRead throws on connection or HTTP
                    // errors, so reaching the next line marks the target reachable. The body is
                    // never read.
                    using (httpWebClient.OpenRead(StringTable.GetString48()))
                    {
                        googleReachabilityStatus = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Debug(exception, "Exception Raised While Validating Google Reachability");
            }

            return googleReachabilityStatus;
        }

        /// <summary>
        ///     This method provides the Info.txt reachability status. <br />
        ///     It returns true if it's reachable else false
        /// </summary>
        /// <returns>true/false</returns>
        public static bool IsDownloadPossible()
        {
            var infoFileReachabilityStatus = false;
            WebResponse myResponse = null;

            try
            {
                var sw = new Stopwatch();
                sw.Restart();

                // A ContentLength of 0, or -1 when the server sends no length, counts as not
                // downloadable even though the request succeeded.
                myResponse = ((HttpWebRequest)WebRequest.Create(StringTable.GetString50())).GetResponse();
                var size = myResponse.ContentLength;
                if (size > 0)
                {
                    infoFileReachabilityStatus = true;
                }


                // The response is closed and set to null inside the try, so the catch closes it
                // only when an exception came before this point.
                myResponse.Close();
                myResponse = null;
                sw.Stop();

                Log.Information("Finished via IsDownloadPossible method!"
                    + " elapsed ms: " + sw.ElapsedMilliseconds.ToString()
                    + " contentLength: " + size.ToString());
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Exception Raised While Validating Info.txt Reachability");
                if(myResponse != null)
                {
                    myResponse.Close();
                    myResponse = null;
                }                
            }    
           
            return infoFileReachabilityStatus;

        }

        /// <summary>
        /// This method provides the FNC server reachability status.
        /// It returns true if it's reachable else false
        /// </summary>
        /// <param name="errorToUpload">error</param>
        /// <returns>status</returns>
        public static bool IsProductionFncServerReachable(out string errorToUpload)
        {
            var bIsReachable = false;
            errorToUpload = string.Empty;
            var sw = new Stopwatch();
            sw.Restart();

            ProxyDescription proxyDescription = RegistryUtilities.GetProxyDescription();
            // Both probes go through the same proxy; only the second sets UseDefaultCredentials on
            // the request to the server.
            string eUpgradeRespHtmlWithOutProxy = ProbeProxyTest(proxyDescription.ProxyAddress, proxyDescription.ProxyCredential, false);
            string eUpgradeRespHtmlWithInboundProxy = ProbeProxyTest(proxyDescription.ProxyAddress, proxyDescription.ProxyCredential, true);

            // An empty string from ProbeProxyTest means success. If only the probe with
            // credentials succeeds, the message is a proxy issue carrying the other probe's error.
            // If only the probe without them succeeds, it is a Windows issue. If both fail,
            // errorToUpload stays empty.
            if ((!string.IsNullOrEmpty(eUpgradeRespHtmlWithOutProxy)) && (string.IsNullOrEmpty(eUpgradeRespHtmlWithInboundProxy)))
            {
                errorToUpload = "Proxy issue: " + eUpgradeRespHtmlWithOutProxy;
            }

            if ((!string.IsNullOrEmpty(eUpgradeRespHtmlWithInboundProxy)) && (string.IsNullOrEmpty(eUpgradeRespHtmlWithOutProxy)))
            {
                errorToUpload = "Windows issue: " + eUpgradeRespHtmlWithInboundProxy;
            }

            // Reachable when at least one probe succeeded, e.g. without: "" and with:
            // "Exception:..." gives true with a Windows-issue message; both failing gives false.
            if ((string.IsNullOrEmpty(eUpgradeRespHtmlWithOutProxy)) || (string.IsNullOrEmpty(eUpgradeRespHtmlWithInboundProxy)))
            {
                bIsReachable = true;
            }


            sw.Stop();
            Log.Information("Finished via IsProductionFncServerReachable method! status: " + bIsReachable.ToString() + " elapsed ms: " + sw.ElapsedMilliseconds.ToString() + " errorToUpload: " + errorToUpload);

            return bIsReachable;
        }

        /// <summary>
        /// Method to test Probe with manually selecting proxy settings
        /// </summary>
        /// <param name="proxyAddress"> address</param>
        /// <param name="networkCredential">credential</param>
        /// <param name="isProbeConnectWillUseIPS">probe connect will use IPS or not</param>
        /// <returns>status</returns>
        private static string ProbeProxyTest(string proxyAddress, NetworkCredential networkCredential, bool isProbeConnectWillUseIPS)
        {
            // The result becomes empty only on HTTP 200, so an empty return means exactly that the
            // probe succeeded.
            string resultErrorMessage = "Unknown"; // "Unknown" to distinguish null/Empty from intended here
            HttpWebResponse httpResponse = null;

            try
            {
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(StringTable.GetString60());

                if (isProbeConnectWillUseIPS == true)
                {
                    httpRequest.UseDefaultCredentials = true;
                }

                if (!string.IsNullOrEmpty(proxyAddress))
                {
                    WebProxy proxy = new WebProxy();
                    proxy.Address = new Uri("http://" + proxyAddress);

                    // Explicit credentials take precedence; otherwise the proxy is authenticated
                    // as the current Windows user.
                    if (networkCredential != null)
                    {                        
                        proxy.Credentials = networkCredential;
                    }
                    else
                    {
                        proxy.UseDefaultCredentials = true;
                    }

                    httpRequest.Proxy = proxy;
                }

                httpResponse = (HttpWebResponse)httpRequest.GetResponse();

                // GetResponse throws WebException for error statuses, so failures arrive through
                // the catch as "Exception:" plus the message, and this branch covers other
                // non-error codes.
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    resultErrorMessage = string.Empty;
                }
                else
                {
                    resultErrorMessage = "HttpWebRequest.GetResponse() is not OK";
                }
            }
            catch (Exception e)
            {
                resultErrorMessage = "Exception:" + e.Message;

                Log.Debug(e, "Exception via ProbeProxyTest method!");
            }

            if (!string.IsNullOrEmpty(resultErrorMessage))
            {
                Log.Information("errorMessage: " + resultErrorMessage);
            }

            // Closing runs after both outcomes; a failure while closing is only logged and leaves
            // the returned message unchanged.
            try
            {
                if (httpResponse != null)
                {
                    httpResponse.Close();
                }
            }
            catch (Exception e)
            {
                Log.Information(e, "httpResponse.Close error");
            }

            return resultErrorMessage;
        }

        /// <summary>
        ///     This method fetches the value of check for updates from RENRAVEL using COM.<br />
        /// </summary>
        /// <returns>Boolean indicating the reachability of the servers.</returns>
        public static bool IsCheckForUpdatesPossible(NotificationServer server)
        {
            bool isPossible = false;

            Log.Information("IsCheckForUpdatesPossible method invoked");
            Log.Information("Server " + server.ToString());
            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Restart();

            try
            {
                if (renravelConnect == null)
                {
                    renravelConnect = new RenravelConnect();
                }

                Guid productGuid = new Guid(StringTable.GetString69()); 

                // The culture is fixed to en-US whatever the user's culture is.
                Collection<IRenravelUpdate> renravelServerResponse = renravelConnect.GetUpdates(productGuid, StringTable.GetString70(), server, new CultureInfo("en-US"));
                // Exactly one returned entry is the expected answer; any other count is logged as
                // a warning and gives false.
                if (renravelServerResponse.Count == 1)
                {
                    isPossible = true;
                }
                else
                {
                    Log.Warning("A change in RENRAVEL COM probe definition, count " + renravelServerResponse.Count.ToString());
                }

            }
            catch (Exception e)
            {
                Log.Information(e, "exception");

            }
            sw.Stop();
            Log.Information("Finished! result is : " + isPossible.ToString() + " elapsed ms: " + sw.ElapsedMilliseconds.ToString());
            return isPossible;
        }

        /// <summary>
        /// Method to enable TLS 1.2 protocol explicitly as although in theory .NetFramework4.0+ supports TLS1.2. In practice this happens
        /// https://docs.microsoft.com/en-us/dotnet/framework/network-programming/tls?view=netframework-4.8#configuring-security-protocols-in-your-applications
        /// We try/catch here as System.PlatformNotSupportedException : The requested security protocol is not supported.
        /// is seen occasionally.
        /// </summary>
        public static void EnableTls12()
        { 
            try
            { 
                    var originalProtocol = ServicePointManager.SecurityProtocol;
                    Log.Information("OriginalProtocol: " + originalProtocol);
                    // OR-ing keeps the protocols already enabled and adds TLS 1.2. The setting is
                    // process-wide and affects only connections opened afterwards.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                    Log.Information("ActualProtocol: " + ServicePointManager.SecurityProtocol);
            }
            catch (Exception e)
            {
                Log.Error(e, "Exception");
            }
        }
    }
}
