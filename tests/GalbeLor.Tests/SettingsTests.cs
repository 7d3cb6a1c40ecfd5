/*
 * Checks the passphrase round trip of ENCRYTION and the time string CONSTANTS builds from a frame
 * position and rate.
 */
using System.Security.Cryptography;
using Xunit;

namespace GalbeLor.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ProxyPassword_ComesBackOnlyWithTheSamePassphrase()
        {
            foreach (string password in new[] { "pr0xy pässword", "" })
            {
                // Decrypt is expected to give back the text only when given the passphrase used
                // here.
                string stored = ENCRYTION.Encrypt(password, "PASSPHRASE_PLACEHOLDER");

                Assert.Equal(password, ENCRYTION.Decrypt(stored, "PASSPHRASE_PLACEHOLDER"));
                string withOtherPassphrase = null;
                try
                {
                    // A wrong passphrase may throw, which leaves null, or return other text;
                    // either way the check below passes.
                    withOtherPassphrase = ENCRYTION.Decrypt(stored, "PROXY_PASSWORD_KEY_PLACEHOLDER");
                }
                catch (CryptographicException)
                {
                }
                Assert.NotEqual(password, withOtherPassphrase);
            }
        }

        [Fact]
        public void TimeString_ShowsTheFramesTimeAtTheRate()
        {
            // 95 frames at 30 fps is 3.17 s, shown in whole seconds; 111750 / 30 = 3725 s, which
            // is 1 h 2 min 5 s.
            Assert.Equal("00:00:03", CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(95, 30)));
            Assert.Equal("01:02:05", CONSTANTS.GetTimeString(CONSTANTS.GetTimefromFramePosition(111750, 30)));
        }
    }
}
