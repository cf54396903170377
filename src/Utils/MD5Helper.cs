using System.Security.Cryptography;
using System.Text;

namespace ap.installer.Utils
{
    /// <summary>
    /// MD5 of a string's UTF-8 bytes, as 32 lower-case hex digits.
    /// </summary>
    class MD5Helper
    {
        public string StringValue { get; set; }

        public string HexDigest
        {
            get
            {
                using (MD5 md5 = MD5.Create())
                {
                    var sb = new StringBuilder();
                    foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(StringValue)))
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
        }
    }
}
