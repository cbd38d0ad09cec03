// Stand-in for the RENRAVEL client's connection library (JaldeMex.RenravelBrick.DAD), which can't
// be had here. It holds only the members that RenravelBrick calls, and asks a notification server
// over plain HTTP for a product's updates.
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace JaldeMex.RenravelBrick.DAD
{
    /// <summary>
    /// The notification servers a client can ask
    /// </summary>
    public enum NotificationServer
    {
        Production
    }

    /// <summary>
    /// One update of a product, as the notification server lists it
    /// </summary>
    public interface IRenravelUpdate
    {
        Guid Product { get; }

        string Version { get; }
    }

    /// <summary>
    /// Proxy address and credential for the update client
    /// </summary>
    public class ProxyDescription
    {
        public string ProxyAddress { get; set; }

        public NetworkCredential ProxyCredential { get; set; }
    }

    /// <summary>
    /// Connection to a notification server. The server's base address is the setting
    /// RENRAVEL_NOTIFICATION_SERVER (an environment variable); it answers
    /// GET {base}?server=..&amp;product=..&amp;version=..&amp;culture=.. with
    /// &lt;updates&gt;&lt;update product="guid" version="..."/&gt;...&lt;/updates&gt;.
    /// </summary>
    public sealed class RenravelConnect : IDisposable
    {
        /// <summary>
        /// Name of the setting that holds the notification server's base address
        /// </summary>
        public const string ServerSetting = "RENRAVEL_NOTIFICATION_SERVER";

        private const string DefaultServer = "http://notification.renravel.invalid/";

        /// <summary>
        /// The client's id, computed from this machine's name
        /// </summary>
        public string ClientId
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName))).ToString();
                }
            }
        }

        /// <summary>
        /// This library's own version
        /// </summary>
        public string Version => typeof(RenravelConnect).Assembly.GetName().Version.ToString();

        /// <summary>
        /// Asks the notification server for the updates of a product; throws when the server can't
        /// be reached or answers with an error.
        /// </summary>
        public Collection<IRenravelUpdate> GetUpdates(Guid product, string version, NotificationServer server, CultureInfo culture)
        {
            var address = Environment.GetEnvironmentVariable(ServerSetting);
            if (string.IsNullOrEmpty(address))
            {
                address = DefaultServer;
            }

            var query = string.Format("?server={0}&product={1}&version={2}&culture={3}", server, product,
                Uri.EscapeDataString(version ?? string.Empty), culture.Name);
            string answer;
            using (var client = new WebClient())
            {
                answer = client.DownloadString(address.TrimEnd('/') + "/" + query);
            }

            var updates = XDocument.Parse(answer).Root.Elements("update")
                .Select(e => new Update(new Guid((string)e.Attribute("product")), (string)e.Attribute("version")))
                .Where(u => u.Product == product)
                .ToList<IRenravelUpdate>();
            return new Collection<IRenravelUpdate>(updates);
        }

        public void Dispose()
        {
        }

        private sealed class Update : IRenravelUpdate
        {
            internal Update(Guid product, string version)
            {
                Product = product;
                Version = version;
            }

            public Guid Product { get; }

            public string Version { get; }
        }
    }
}
