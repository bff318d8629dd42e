/*
 * Checks that talk-back PCM becomes fixed G.711 bytes, and that the WaveIn and AudioManager rules
 * hold without a sound device.
 */
using System;
using TelviTec.FusionView.Audio;
using Xunit;

namespace FusionView.Tests.Support
{
    public class AudioTests
    {
        [Fact]
        public void TalkBackIsEncodedAsG711()
        {
            // 16-bit little-endian samples: 0, +32767, -32768, +1000.
            byte[] pcm = { 0x00, 0x00, 0xFF, 0x7F, 0x00, 0x80, 0xE8, 0x03 };
            Assert.Equal(new byte[] { 0xFF, 0x80, 0x00, 0xCE }, G711.Encode_uLaw(pcm, 0, pcm.Length));
            Assert.Equal(new byte[] { 0xD5, 0xAA, 0x2A, 0xFA }, G711.Encode_aLaw(pcm, 0, pcm.Length));
            // Offset 2 and count 2 take only the second sample, so the result is the second μ-law
            // byte of the full run.
            Assert.Equal(new byte[] { 0x80 }, G711.Encode_uLaw(pcm, 2, 2));
        }

        // No sound device here: each rule holds before winmm would be called.
        [Fact]
        public void RulesThatNeedNoSoundDevice()
        {
            // Assert.Throws needs exactly System.Exception, not a derived type; each case moves
            // one argument off 8000 Hz, 16 bits, one channel.
            Assert.Throws<Exception>(() => new WaveIn(7999, 16, 1, 1024));
            Assert.Throws<Exception>(() => new WaveIn(8000, 4, 1, 1024));
            Assert.Throws<Exception>(() => new WaveIn(8000, 16, 0, 1024));

            AudioManager.Initialize();
            Assert.True(AudioManager.IsInitialized);
            // Never muted: unmuting leaves the volume alone.
            AudioManager.GetInstance().UnmuteAll();
        }
    }
}
