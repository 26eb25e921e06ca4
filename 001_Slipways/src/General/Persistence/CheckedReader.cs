/*
 * Removes a trailing checksum from saved text, checks it, and exposes the remaining body for
 * reading. The checksum is the Base64 MD5 hash of the body followed by the salt.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using JetBrains.Annotations;

namespace Slipways.General.Persistence {
    public class CheckedReader : System.IO.StringReader {
        private static CheckResult s_lastCheck;

        public enum CheckResult {
            ChecksumMissing,
            ChecksumCorrect,
            ChecksumIncorrect,
        }

        public CheckResult CheckConclusion { get; private set; }

        /// <summary>
        /// The base initializer runs CheckChecksum first, which leaves its verdict in the static
        /// field, so the constructor body copies it into this reader's property.
        /// </summary>
        public CheckedReader([NotNull] string s, string salt) : base(CheckChecksum(s, salt)) {
            CheckConclusion = s_lastCheck;
        }

        private static string CheckChecksum(string fullString, string salt) {
            // Text ending in a closing brace, or shorter than a checksum, counts as having none
            // and is passed through whole.
            if (fullString.EndsWith("}") || fullString.Length < 24) {
                s_lastCheck = CheckResult.ChecksumMissing;
                return fullString;
            }

            // MD5 gives 16 bytes, which Base64 encodes as exactly 24 characters, hence the fixed
            // suffix length.
            var checksum = fullString.Substring(fullString.Length - 24, 24);
            var mainString = fullString.Substring(0, fullString.Length - 24);

            var md5 = new MD5CryptoServiceProvider();
            var data1 = Encoding.UTF8.GetBytes(mainString);
            md5.TransformBlock(data1, 0, data1.Length, data1, 0);
            var data2 = Encoding.UTF8.GetBytes(salt);
            md5.TransformFinalBlock(data2, 0, data2.Length);
            s_lastCheck = Convert.ToBase64String(md5.Hash) == checksum
                ? CheckResult.ChecksumCorrect
                : CheckResult.ChecksumIncorrect;
            return mainString;
        }
    }
}
