/*
 * Checks salted checksums for saved text. The writer emits the text followed by a checksum. A
 * reader given the same salt confirms the checksum and returns only the original text, while
 * altered text or a different salt fails the check.
 */
using Slipways.General.Persistence;
using Xunit;

namespace Tests.General
{
    public class CheckedWriterTests
    {
        private static string Written(string salt)
        {
            var writer = new CheckedWriter(salt);
            writer.Write("{\"score\": 12}");
            // Both tests close the writer before taking its output.
            writer.Close();
            return writer.ToString();
        }

        [Fact]
        public void OutputIsTheTextFollowedByAChecksumTheReaderAccepts()
        {
            var written = Written("pepper");
            var reader = new CheckedReader(written, "pepper");

            // The checksum adds exactly 24 characters after the text.
            Assert.Equal(24, written.Length - "{\"score\": 12}".Length);
            Assert.Equal(CheckedReader.CheckResult.ChecksumCorrect, reader.CheckConclusion);
            Assert.Equal("{\"score\": 12}", reader.ReadToEnd());
        }

        [Fact]
        public void ChangedByteOrOtherSaltFailsTheCheck()
        {
            var written = Written("pepper");

            Assert.Equal(CheckedReader.CheckResult.ChecksumIncorrect, new CheckedReader(written.Replace("12", "13"), "pepper").CheckConclusion);
            // The bytes are unchanged and only the salt differs, yet the check fails.
            Assert.Equal(CheckedReader.CheckResult.ChecksumIncorrect, new CheckedReader(written, "salt").CheckConclusion);
        }
    }
}
