using Licensing;

namespace lornenor.License
{
    /// <summary>
    /// The licence gate that every component checks first: asks the licence server once.
    /// </summary>
    public static class LicenseManager
    {
        private static readonly LicenseResult _result = LicenseClient.Request("lornenor");

        public static bool IsLicensed => _result.IsValid;

        public static string InvalidReason => _result.Reason;
    }
}
