using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Slipways.General.Persistence
{
    /// <summary>
    /// Collects text like a StringWriter; ToString gives the text followed by its 24-character
    /// checksum, the Base64 MD5 of the text followed by the salt, which CheckedReader verifies.
    /// </summary>
    public class CheckedWriter : StringWriter
    {
        private readonly string _salt;

        public CheckedWriter(string salt) : base(CultureInfo.InvariantCulture)
        {
            _salt = salt;
        }

        public override string ToString()
        {
            var body = base.ToString();
            var hashed = Encoding.UTF8.GetBytes(body).Concat(Encoding.UTF8.GetBytes(_salt)).ToArray();
            return body + Convert.ToBase64String(MD5.HashData(hashed));
        }
    }
}
