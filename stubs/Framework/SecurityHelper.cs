// Stand-in for the SupportAssist client framework: decryption of configuration values and
// validation of server URLs.
using System.Security.Cryptography;
using System.Text;

namespace Torritix.SupportAssist.Client.SecurityHelper
{
    public interface IEncryptionDecryption
    {
        string DecryptString(string cipherText, string key);
    }

    public interface ICertificateUtility
    {
        bool ValidateDomain(string url);
    }

    public class EncryptionDecryption : IEncryptionDecryption
    {
        /// <summary>
        /// Decrypts Base64 text in the salted form of AES-256-CBC with a PBKDF2 key
        /// (SHA-256, 10000 rounds): "Salted__", eight bytes of salt, then the cipher text.
        /// </summary>
        public string DecryptString(string cipherText, string key)
        {
            byte[] data = Convert.FromBase64String(cipherText);
            byte[] keyAndIv = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), data[8..16], 10000, HashAlgorithmName.SHA256, 48);
            using Aes aes = Aes.Create();
            aes.Key = keyAndIv[..32];
            return Encoding.UTF8.GetString(aes.DecryptCbc(data[16..], keyAndIv[32..]));
        }
    }

    public class CertificateUtility : ICertificateUtility
    {
        /// <summary>
        /// True only for an absolute http or https URL with a host.
        /// </summary>
        public bool ValidateDomain(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out Uri? uri)
            && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            && !string.IsNullOrEmpty(uri.Host);
    }
}
