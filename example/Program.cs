using System;
using JaldeMex.SoftwareUpdate;

namespace RenravelExample
{
    /// <summary>
    /// A caller of RenravelBrick: keeps its proxy settings in the registry, reads them back as the
    /// update client would, and logs the environment.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            RegistryUtilities.WriteSettingToRegistry("UseProxyServer", true);
            RegistryUtilities.WriteSettingToRegistry("ProxyAddress", "127.0.0.1");
            RegistryUtilities.WriteSettingToRegistry("ProxyPort", "3128");

            var proxy = RegistryUtilities.GetProxyDescription();
            Console.WriteLine("Proxy address: " + proxy.ProxyAddress);

            Global.LogEnvironment();
        }
    }
}
