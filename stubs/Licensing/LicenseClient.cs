// Stand-in for the licence server: a client that asks for a licence and is refused every time.
// There is no key, setting, date or hook that makes a request succeed.
namespace Licensing
{
    /// <summary>The licence server's answer to one request: always a refusal, with its reason.</summary>
    public sealed class LicenseResult
    {
        internal LicenseResult(string reason)
        {
            Reason = reason;
        }

        /// <summary>Whether a licence was granted: never.</summary>
        public bool IsValid => false;

        /// <summary>Why the request was refused.</summary>
        public string Reason { get; }
    }

    /// <summary>Asks the licence server for a licence.</summary>
    public static class LicenseClient
    {
        /// <summary>Requests a licence for the product. The server refuses every request.</summary>
        public static LicenseResult Request(string productId)
        {
            return new LicenseResult(
                $"The license server refused the request for '{productId}': no license is available.");
        }
    }
}
