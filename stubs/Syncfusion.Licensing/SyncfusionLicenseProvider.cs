// Stand-in for Syncfusion.Licensing (not served here): keeps the key it is given and judges nothing.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The last key registered, or null.</summary>
        public static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey)
        {
            RegisteredKey = licenseKey;
        }
    }
}
