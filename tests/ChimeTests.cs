/*
 * Checks that Chime builds an audio clip for every built-in sound and loads the custom WAV file.
 * It writes small stereo WAV files at 8000 Hz into Chime.CustomPath and reads them back through
 * Chime.Get. It also checks that a missing or unreadable custom file falls back to the Chime clip
 * and logs its warning only once. Each file-based test runs inside a Game, which is disposed when
 * the test ends.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ClockDaddyPlus.Tests
{
    public class ChimeTests
    {
        [Fact]
        public void EveryBuiltInSoundGivesAClipOfItsLength()
        {
            // Lengths in seconds, indexed by the enum's integer value. The order must follow
            // PingSound's declaration, and every built-in value must be below 13.
            float[] seconds = { 1.6f, 2.4f, 0.9f, 1.0f, 1.5f, 3.0f, 0.9f, 3.5f, 1.2f, 2.2f, 1.5f, 2.4f, 2.2f };
            foreach (PingSound sound in Enum.GetValues<PingSound>().Where(s => s != PingSound.Custom))
            {
                AudioClip clip = Chime.Get(sound);
                Assert.Equal("ClockDaddy_" + sound, clip.name);
                // A clip holds 44100 samples per second of its length, truncated to a whole
                // number.
                Assert.Equal((int)(44100 * seconds[(int)sound]), clip.samples);
            }
        }

        [Theory]
        [InlineData(1, 8, new byte[] { 192, 64 })]
        [InlineData(1, 16, new byte[] { 0x00, 0x40, 0x00, 0xC0 })]
        [InlineData(1, 24, new byte[] { 0, 0, 0x40, 0, 0, 0xC0 })]
        [InlineData(3, 32, new byte[] { 0, 0, 0, 0x3F, 0, 0, 0, 0xBF })]
        public void CustomSoundPlaysTheWavFile(int format, int bits, byte[] data)
        {
            using var game = new Game();
            byte[] wav = Wav(format, bits, data);
            // The folder may not exist yet for a fresh Game, and WriteAllBytes does not create it.
            Directory.CreateDirectory(Chime.CustomDir);
            File.WriteAllBytes(Chime.CustomPath, wav);

            AudioClip clip = Chime.Get(PingSound.Custom);
            // Two values over two channels make one sample per channel, hence samples is 1.
            Assert.Equal(("ClockDaddyPlus_Custom", 2, 8000, 1), (clip.name, clip.channels, clip.frequency, clip.samples));
            Assert.True(Chime.TryReadWav(wav, out float[] samples, out _, out _, out _));
            Assert.Equal(new[] { 0.5f, -0.5f }, samples);
        }

        [Fact]
        public void MissingOrUnusableCustomSoundPlaysChimeWithOneWarning()
        {
            using var game = new Game();
            Directory.CreateDirectory(Chime.CustomDir);
            // Four zero bytes are one silent 16-bit stereo frame, which is still a usable file.
            File.WriteAllBytes(Chime.CustomPath, Wav(1, 16, new byte[4]));
            Assert.Equal("ClockDaddyPlus_Custom", Chime.Get(PingSound.Custom).name);

            File.Delete(Chime.CustomPath);
            Assert.Equal("ClockDaddy_Chime", Chime.Get(PingSound.Custom).name);
            Assert.Equal("ClockDaddy_Chime", Chime.Get(PingSound.Custom).name);
            // Two calls with the file missing must log the warning only once.
            Assert.Single(game.Output.Split('\n'), l => l.Contains("does not exist; playing Chime"));

            // each file stamped apart, so that each is read afresh
            File.WriteAllBytes(Chime.CustomPath, Wav(1, 16, new byte[4]));
            File.SetLastWriteTimeUtc(Chime.CustomPath, DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("ClockDaddyPlus_Custom", Chime.Get(PingSound.Custom).name);
            File.WriteAllBytes(Chime.CustomPath, Wav(2, 4, new byte[4]));    // compressed: ADPCM
            File.SetLastWriteTimeUtc(Chime.CustomPath, DateTime.UtcNow.AddMinutes(2));
            Assert.Equal("ClockDaddy_Chime", Chime.Get(PingSound.Custom).name);
            Assert.Equal("ClockDaddy_Chime", Chime.Get(PingSound.Custom).name);
            Assert.Single(game.Output.Split('\n'), l => l.Contains("only uncompressed PCM"));

            // a damaged fmt size near the largest int
            byte[] broken = Wav(1, 16, new byte[4]);
            // Offset 16 holds the fmt chunk size, right after the "WAVEfmt " bytes written by Wav.
            // The reader must reject it and fall back to Chime rather than failing the call.
            BitConverter.GetBytes(int.MaxValue).CopyTo(broken, 16);
            File.WriteAllBytes(Chime.CustomPath, broken);
            File.SetLastWriteTimeUtc(Chime.CustomPath, DateTime.UtcNow.AddMinutes(3));
            Assert.Equal("ClockDaddy_Chime", Chime.Get(PingSound.Custom).name);
        }

        // A stereo WAV at 8000 Hz with the given format code, bit depth and sample data.
        private static byte[] Wav(int format, int bits, byte[] data)
        {
            // Builds a bare 44-byte header followed by the data.
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            w.Write("RIFF"u8);
            // The RIFF size counts everything after this field: 4 bytes of "WAVE", 24 bytes of fmt
            // chunk and 8 bytes of data header, which is 36, plus the data.
            w.Write(36 + data.Length);
            w.Write("WAVEfmt "u8);
            w.Write(16);
            w.Write((short)format);
            w.Write((short)2);
            w.Write(8000);
            // The byte rate is 8000 frames times 2 channels times bits / 8. For 16 bits that is
            // 32000.
            w.Write(8000 * bits / 4);
            // The block align is 2 channels times bits / 8. It is 4 for 16 bits and 6 for 24.
            w.Write((short)(bits / 4));
            w.Write((short)bits);
            w.Write("data"u8);
            w.Write(data.Length);
            w.Write(data);
            return stream.ToArray();
        }
    }
}
