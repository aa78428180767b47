// Stand-in for HP.SupportFramework.Common.Security.WinTrust, the signature check of an outside
// support framework that can't be had here. It is a real check: a file passes only with an
// Authenticode signature whose signer certificate verifies and names HP.
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace HP.SupportFramework.Common.Security
{
    /// <summary>
    /// Checks the signature of a file before it is started.
    /// </summary>
    public static class WinTrust
    {
        /// <summary>
        /// True when the file is signed by a certificate that verifies and names HP; false on any error.
        /// </summary>
        public static bool VerifyHPSignature(string path)
        {
            try
            {
                var signer = new X509Certificate2(X509Certificate.CreateFromSignedFile(path));
                return signer.Verify() && Regex.IsMatch(signer.Subject, @"\bHP\b");
            }
            catch
            {
                return false;
            }
        }
    }
}
