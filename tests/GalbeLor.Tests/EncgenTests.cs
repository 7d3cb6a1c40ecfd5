/*
 * Round-trips Encgen's string encryption, and checks that GenerateSerial decrypts to the hardware
 * id plus a fixed suffix, padded with '0' and cut to 64 characters.
 */
using Xunit;

namespace GalbeLor.Tests
{
    public class EncgenTests
    {
        [Fact]
        public void EncryptString_RoundTripsThroughDecryptString()
        {
            Encgen encgen = new Encgen();
            string text = "eyJyYW5kb20iOiI0IiwicHJvZHVjdGtleSI6IkFCQyJ9";

            string encrypted = encgen.EncryptString(text);

            // The encrypted output must be upper-case hex only.
            Assert.Matches("^[0-9A-F]+$", encrypted);
            // Blocks are padded with zeros, which decrypting keeps.
            Assert.Equal(text, encgen.DecryptString(encrypted).TrimEnd('\0'));
        }

        [Fact]
        public void GenerateSerial_DecryptsToTheHardwareIdItIsBuiltFrom()
        {
            Encgen encgen = new Encgen();
            string hardwareId = encgen.GetHardwareUUIAddress();

            string decrypted = encgen.DecryptString(encgen.GenerateSerial());

            Assert.NotEmpty(hardwareId);
            // For example, a 36-character id plus six digits gives 42 characters, which are padded
            // with 22 zeros to reach 64.
            Assert.Equal((hardwareId + "565656").PadRight(64, '0').Substring(0, 64), decrypted);
        }
    }
}
