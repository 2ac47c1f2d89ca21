namespace BelveTra.Revit.NetworkLicense.Applications
{
    /// <summary>
    /// Start-up settings of the network licence.
    /// </summary>
    public static class StartUp
    {
        /// <summary>
        /// When set, the key of the shared licence file also holds the MAC address of the server
        /// (asked by ARP); otherwise it is made of the server name and the folder only.
        /// </summary>
        public static bool useMacForEncryption = false;
    }
}
