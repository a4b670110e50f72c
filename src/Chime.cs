using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace ClockDaddyPlus
{
    /// <summary>
    /// The alarm tones, generated from raw samples so no sound file is needed,
    /// plus the player's own WAV when Sound is set to Custom.
    ///
    /// Every clip is a <see cref="AudioClip"/> built from raw samples - you can
    /// read more about it at
    /// https://docs.unity3d.com/ScriptReference/AudioClip.Create.html
    /// </summary>
    internal static class Chime
    {
        /// <summary>
        /// Every tone is built at this rate. Sample s is s / Rate seconds in, so a 1.6 s buffer
        /// holds 70560 samples.
        /// </summary>
        private const int Rate = 44100;

        /// <summary>Folder that holds the player's custom.wav.</summary>
        public static string CustomDir { get; set; }
        /// <summary>
        /// Null while CustomDir is unset, and LoadCustom treats that the same as a missing file.
        /// </summary>
        public static string CustomPath => string.IsNullOrEmpty(CustomDir) ? null : Path.Combine(CustomDir, "custom.wav");

        private static AudioClip _custom;          // the player's own WAV, while Sound = Custom
        private static DateTime _customStamp;      // so an edit to the file is picked up without a restart
        private static bool _customWarned;         // log a problem with the file once, not every press

        /// <summary>
        /// Custom falls back to Chime whenever the file can't be used. Each built-in sound is
        /// generated once and then served from Clips.
        /// </summary>
        public static AudioClip Get(PingSound sound)
        {
            if (sound == PingSound.Custom)
            {
                return LoadCustom() ?? Get(PingSound.Chime);
            }

            if (Clips.TryGetValue(sound, out AudioClip hit))
            {
                return hit;
            }

            float[] samples = Samples(sound);
            // A sound that Samples doesn't know gives null, and that null is cached too, so it is
            // not retried on every call.
            hit = samples == null ? null : Build("ClockDaddy_" + sound, samples);
            Clips[sound] = hit;
            return hit;
        }

        // The tones themselves - each one is just data, so adding one is
        // adding another line to Samples and another entry to PingSound.
        private static float[] Samples(PingSound sound)
        {
            switch (sound)
            {
                case PingSound.Chime:     return ChimeSamples();
                case PingSound.Bell:      return BellSamples();
                case PingSound.Beeps:     return BeepSamples();
                case PingSound.Ding:      return DingSamples();
                case PingSound.Rising:    return RisingSamples();
                case PingSound.Westminster: return WestminsterSamples();
                case PingSound.Marimba:   return MarimbaSamples();
                case PingSound.Gong:      return GongSamples();
                case PingSound.Pulse:     return PulseSamples();
                case PingSound.MusicBox:  return MusicBoxSamples();
                case PingSound.Cuckoo:    return CuckooSamples();
                case PingSound.WindChimes: return WindChimeSamples();
                case PingSound.Triangle:  return TriangleSamples();
                default:                  return null;
            }
        }

        private static AudioClip Build(string name, float[] samples, int channels = 1, int rate = Rate)
        {
            // AudioClip.Create takes frames, not samples. For example, 88200 interleaved stereo
            // samples are 44100 frames, which is one second at 44100 Hz.
            AudioClip clip = AudioClip.Create(name, samples.Length / channels, channels, rate, false);
            clip.SetData(samples, 0);
            return clip;
        }

        // Two bells ringing out - one after another.
        private static float[] ChimeSamples()
        {
            // The second bell starts at 0.45 s and rings for 1.1 s, so it ends at 1.55 s, inside
            // the 1.6 s buffer.
            float[] buf = new float[(int)(Rate * 1.6f)];
            AddBell(buf, 0f, 1318.5f, 0.9f, 3.5f);
            AddBell(buf, 0.45f, 1046.5f, 1.1f, 3f);
            return Normalize(buf, 0.8f);
        }

        // A single low bell with a long ring.
        private static float[] BellSamples()
        {
            float[] buf = new float[(int)(Rate * 2.4f)];
            AddBell(buf, 0f, 523.25f, 2.3f, 1.8f);
            return Normalize(buf, 0.8f);
        }

        // Three sharp beeps - clear without ringing for ages.
        private static float[] BeepSamples()
        {
            float[] buf = new float[(int)(Rate * 0.9f)];
            for (int i = 0; i < 3; i++)
            {
                // The beeps start at 0, 0.28 and 0.56 s. Each is 0.14 s (6174 samples) long, so
                // the last ends at 0.7 s.
                int start = (int)(Rate * i * 0.28f);
                int len = (int)(Rate * 0.14f);
                for (int s = 0; s < len && start + s < buf.Length; s++)
                {
                    float t = s / (float)Rate;
                    // A 5 ms linear ramp in and out, about 220 samples, so no beep starts or stops
                    // on a jump.
                    float env = Mathf.Min(1f, Mathf.Min(s, len - s) / (Rate * 0.005f));
                    float tone = Mathf.Sin(2f * Mathf.PI * 1760f * t) + 0.3f * Mathf.Sin(2f * Mathf.PI * 3520f * t);
                    buf[start + s] += tone * env;
                }
            }
            return Normalize(buf, 0.6f);
        }

        // A single bright ding.
        private static float[] DingSamples()
        {
            float[] buf = new float[(int)(Rate * 1.0f)];
            AddBell(buf, 0f, 1760f, 1f, 4.5f);
            return Normalize(buf, 0.7f);
        }

        // Four bells climbing a scale.
        private static float[] RisingSamples()
        {
            float[] buf = new float[(int)(Rate * 1.5f)];
            float[] notes = { 1046.5f, 1318.51f, 1567.98f, 2093f }; // C6 E6 G6 C7
            for (int i = 0; i < notes.Length; i++)
                AddBell(buf, i * 0.14f, notes[i], 1f, 4f);
            return Normalize(buf, 0.75f);
        }

        // Four notes of the Westminster Quarters, the last one held a little longer.
        private static float[] WestminsterSamples()
        {
            float[] buf = new float[(int)(Rate * 3.0f)];
            float[] notes = { 659.25f, 523.25f, 587.33f, 392f }; // E5 C5 D5 G4
            for (int i = 0; i < notes.Length; i++)
                AddBell(buf, i * 0.55f, notes[i], i == notes.Length - 1 ? 1.35f : 1.2f, 2.2f);
            return Normalize(buf, 0.8f);
        }

        // A soft wooden keyboard, three notes - warm and not at all urgent.
        private static float[] MarimbaSamples()
        {
            float[] buf = new float[(int)(Rate * 0.9f)];
            AddMallet(buf, 0f, 783.99f);
            AddMallet(buf, 0.16f, 1046.5f);
            AddMallet(buf, 0.32f, 1046.5f);
            return Normalize(buf, 0.75f);
        }

        // Long, inharmonic gong that fades slowly.
        private static float[] GongSamples()
        {
            float[] buf = new float[(int)(Rate * 3.5f)];
            // Partials 1.52 and 1.53 sit 1.1 Hz apart at 110 Hz, which makes the gong's slow beat.
            // The partial and gain arrays pair up by index.
            float[] partial = { 1f, 1.52f, 1.53f, 2.31f, 3.17f, 4.4f };
            float[] gain = { 1f, 0.6f, 0.5f, 0.4f, 0.25f, 0.12f };
            for (int i = 0; i < buf.Length; i++)
            {
                float t = i / (float)Rate;
                // A 60 ms fade-in, then e^(-1.1t). By 3.5 s about 2% is left.
                float env = Mathf.Min(1f, t / 0.06f) * Mathf.Exp(-t * 1.1f);
                float sum = 0f;
                for (int p = 0; p < partial.Length; p++)
                    sum += gain[p] * Mathf.Sin(2f * Mathf.PI * 110f * partial[p] * t) * Mathf.Exp(-t * 0.4f * p);
                buf[i] = sum * env;
            }
            return Normalize(buf, 0.85f);
        }

        // Four quick high beeps, twice.
        private static float[] PulseSamples()
        {
            float[] buf = new float[(int)(Rate * 1.2f)];
            for (int rep = 0; rep < 2; rep++)
            {
                float start = rep * 0.6f;
                for (int k = 0; k < 4; k++)
                    AddBeep(buf, start + k * 0.09f, 0.05f, 2637f);
            }
            return Normalize(buf, 0.55f);
        }

        // Little glassy tines - a music-box arpeggio, played once.
        private static float[] MusicBoxSamples()
        {
            float[] buf = new float[(int)(Rate * 2.2f)];
            float[] notes = { 1567.98f, 1318.51f, 1046.5f, 1174.66f, 1567.98f, 2093f };
            // Times pair with notes by index, so both arrays must stay the same length.
            float[] times = { 0f, 0.18f, 0.36f, 0.54f, 0.78f, 1.02f };
            for (int i = 0; i < notes.Length; i++)
                AddTine(buf, times[i], notes[i], i == notes.Length - 1 ? 1.2f : 0.7f);
            return Normalize(buf, 0.7f);
        }

        // A cuckoo clock's note - a falling whistle, twice, in a warm flute voice.
        private static float[] CuckooSamples()
        {
            float[] buf = new float[(int)(Rate * 1.5f)];
            for (int rep = 0; rep < 2; rep++)
            {
                float start = rep * 0.7f;
                AddWhistle(buf, start, 659.25f, 0.2f);
                AddWhistle(buf, start + 0.25f, 523.25f, 0.32f);
            }
            return Normalize(buf, 0.7f);
        }

        // A short run of chimes on a pentatonic scale - bright and harmonious.
        private static float[] WindChimeSamples()
        {
            float[] notes = { 1567.98f, 1760, 2093f, 2349.3f, 2637f };
            // Each entry indexes notes and must stay within 0..4. Times pairs with order by index.
            int[] order = { 2, 4, 1, 3, 0, 2, 4 };
            float[] times = { 0f, 0.13f, 0.31f, 0.42f, 0.66f, 0.8f, 1.05f };
            float[] buf = new float[(int)(Rate * 2.4f)];
            for (int i = 0; i < order.Length; i++)
                AddBell(buf, times[i], notes[order[i]], 1.3f, 2.4f, 1f - i * 0.08f);
            return Normalize(buf, 0.7f);
        }

        // A high triangle ding, struck twice.
        private static float[] TriangleSamples()
        {
            float[] buf = new float[(int)(Rate * 2.2f)];
            AddTriangle(buf, 0f);
            AddTriangle(buf, 0.35f);
            return Normalize(buf, 0.6f);
        }

        private static void AddBeep(float[] buf, float startSec, float lengthSec, float freq)
        {
            int start = (int)(startSec * Rate);
            int len = (int)(lengthSec * Rate);
            // This bound stops a note that runs past the buffer's end. All voices add with +=, so
            // overlapping notes mix, and Normalize rescales afterwards.
            for (int s = 0; s < len && start + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                // A 4 ms ramp in and out.
                float env = Mathf.Min(1f, Mathf.Min(s, len - s) / (Rate * 0.004f));
                buf[start + s] += Mathf.Sin(2f * Mathf.PI * freq * t) * env;
            }
        }

        private static void AddMallet(float[] buf, float startSec, float freq)
        {
            int start = (int)(startSec * Rate);
            int len = (int)(0.5f * Rate);
            for (int s = 0; s < len && start + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                float attack = Mathf.Min(1f, t / 0.002f);
                // The 4x and 10x overtones decay at 40 and 80 per second, against 9 for the
                // fundamental, so the knock fades first.
                float sample = Mathf.Sin(2f * Mathf.PI * freq * t) * Mathf.Exp(-t * 9f)
                    + 0.35f * Mathf.Sin(2f * Mathf.PI * freq * 4f * t) * Mathf.Exp(-t * 40f)
                    + 0.1f * Mathf.Sin(2f * Mathf.PI * freq * 10f * t) * Mathf.Exp(-t * 80f);
                buf[start + s] += sample * attack;
            }
        }

        private static void AddTine(float[] buf, float startSec, float freq, float lengthSec)
        {
            int start = (int)(startSec * Rate);
            int len = (int)(lengthSec * Rate);
            for (int s = 0; s < len && start + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                float attack = Mathf.Min(1f, t / 0.002f);
                float sample = Mathf.Sin(2f * Mathf.PI * freq * t) * Mathf.Exp(-t * 4f)
                    + 0.3f * Mathf.Sin(2f * Mathf.PI * freq * 3.01f * t) * Mathf.Exp(-t * 12f)
                    + 0.12f * Mathf.Sin(2f * Mathf.PI * freq * 5.4f * t) * Mathf.Exp(-t * 25f);
                buf[start + s] += sample * attack;
            }
        }

        private static void AddBell(float[] buf, float startSec, float freq, float lengthSec,
            float decay, float gain = 1f)
        {
            // struck bells ring at several inharmonic frequencies
            float[] ratio = { 1f, 2f, 2.76f, 5.4f };
            float[] amp = { 1f, 0.5f, 0.25f, 0.1f };
            int start = (int)(startSec * Rate);
            int len = (int)(lengthSec * Rate);

            for (int s = 0; s < len && start + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                float attack = Mathf.Min(1f, t / 0.004f);
                float sum = 0f;
                for (int p = 0; p < ratio.Length; p++)
                {
                    sum += amp[p] * Mathf.Sin(2f * Mathf.PI * freq * ratio[p] * t)
                        * Mathf.Exp(-t * decay * (1f + p));
                }
                buf[start + s] += sum * attack * gain;
            }
        }

        // A muted note that warbles gently - a little more life than raw sine beeps.
        private static void AddWhistle(float[] buf, float startSec, float freq, float lengthSec)
        {
            int start = (int)(startSec * Rate);
            int len = (int)(lengthSec * Rate);
            float phase = 0f;
            for (int s = 0; s < len && start + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                // A 30 ms fade-in times an 80 ms fade-out. The second factor reaches zero exactly
                // at lengthSec.
                float env = Mathf.Min(1f, t / 0.03f) * Mathf.Min(1f, (lengthSec - t) / 0.08f);
                // Phase is summed per sample rather than computed as freq * t, so the 6 Hz, ±0.4%
                // vibrato (about ±2.6 Hz at 659 Hz) bends the pitch without jumps.
                phase += 2f * Mathf.PI * freq * (1f + 0.004f * Mathf.Sin(2f * Mathf.PI * 6f * t)) / Rate;
                buf[start + s] += (Mathf.Sin(phase) + 0.15f * Mathf.Sin(2f * phase)) * env;
            }
        }

        // A few high partials, each fading at its own rate, running to the end of the buffer.
        private static void AddTriangle(float[] buf, float startSec)
        {
            float[] freq = { 2637f, 4186f, 5588f, 7040f };
            float[] amp = { 1f, 0.6f, 0.4f, 0.25f };
            // i stays at the strike's start and s walks to the buffer's end, so the first strike
            // keeps ringing under the second.
            for (int i = (int)(startSec * Rate), s = 0; i + s < buf.Length; s++)
            {
                float t = s / (float)Rate;
                float attack = Mathf.Min(1f, t / 0.001f);
                float sum = 0f;
                for (int p = 0; p < freq.Length; p++)
                    sum += amp[p] * Mathf.Sin(2f * Mathf.PI * freq[p] * t) * Mathf.Exp(-t * (1.8f + p * 0.9f));
                buf[i + s] += sum * attack;
            }
        }

        /// <summary>
        /// Scales the buffer so its largest absolute sample equals peak. For example, a max of 2.4
        /// with peak 0.8 multiplies every sample by 1/3. An all-zero buffer is left as it is, so
        /// there is no division by zero.
        /// </summary>
        private static float[] Normalize(float[] buf, float peak)
        {
            float m = 0f;
            foreach (float v in buf) m = Mathf.Max(m, Mathf.Abs(v));
            if (m > 0f)
            {
                for (int i = 0; i < buf.Length; i++) buf[i] *= peak / m;
            }
            return buf;
        }

        // The player's own WAV, played through the same volume and device as everything else.

        private static AudioClip LoadCustom()
        {
            string path = CustomPath;
            if (path == null || !File.Exists(path))
            {
                Warn("Sound is Custom but " + (path ?? "sounds/custom.wav") + " does not exist; playing Chime.");
                return null;
            }

            // Reloading is keyed on the last write time. A file replaced while the game runs gives
            // a new clip on the next Get.
            DateTime stamp = File.GetLastWriteTimeUtc(path);
            // A failed read leaves _custom null, so the file is read again on every call until it
            // loads. Warn keeps the log to one line.
            if (_custom != null && stamp == _customStamp)
            {
                return _custom;
            }

            // a changed file - throw the old clip away
            _customStamp = stamp;
            // The old clip is destroyed so it does not stay loaded beside the new one.
            if (_custom != null) UnityEngine.Object.Destroy(_custom);
            _custom = null;

            try
            {
                if (TryReadWav(File.ReadAllBytes(path), out float[] samples, out int channels, out int rate, out string error))
                {
                    _custom = Build("ClockDaddyPlus_Custom", samples, channels, rate);
                    // Cleared only on success, so a later problem is logged again.
                    _customWarned = false;
                }
                else
                {
                    Warn("Could not play " + path + ": " + error + " Playing Chime instead.");
                }
            }
            catch (IOException e)
            {
                // The caller gets null here and plays Chime.
                Warn("Could not read " + path + ": " + e.Message);
            }

            return _custom;
        }

        private static void Warn(string message)
        {
            // Only the first warning is logged until a load succeeds, even if a different problem
            // follows.
            if (_customWarned) return;
            _customWarned = true;
            UnityEngine.Debug.LogWarning("[ClockDaddyPlus] " + message);
        }

        /// <summary>
        /// Reads a WAV file: 8, 16, 24 or 32 bit integer PCM, or 32 bit float - the
        /// formats a player is likely to have.  Returns false (and why) for anything
        /// else, in which case the caller plays the built-in tone instead.
        /// </summary>
        internal static bool TryReadWav(byte[] b, out float[] samples, out int channels, out int rate, out string error)
        {
            samples = null;
            channels = rate = 0;
            error = null;

            // 12 bytes covers the RIFF tag, the size and the WAVE tag.
            if (b.Length < 12 || Tag(b, 0) != "RIFF" || Tag(b, 8) != "WAVE")
            {
                error = "not a WAV file.";
                return false;
            }

            int format = 0, bits = 0, dataAt = -1, dataLen = 0;
            // Each chunk is a 4-byte id, a 4-byte little-endian size, then its body.
            for (int at = 12; at + 8 <= b.Length;)
            {
                string id = Tag(b, at);
                int size = BitConverter.ToInt32(b, at + 4);
                int body = at + 8;
                if (size < 0) break; // a broken header - use what has been found so far
                // Within fmt, the format code is at offset 0, channels at 2, rate at 4 and bits at
                // 14.
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    format = BitConverter.ToUInt16(b, body);
                    channels = BitConverter.ToUInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToUInt16(b, body + 14);
                    // Only when the extended fmt body of at least 26 bytes is present.
                    if (format == 0xFFFE && size >= 26 && body + 26 <= b.Length)
                        format = BitConverter.ToUInt16(b, body + 24); // the inner format code
                }
                else if (id == "data")
                {
                    dataAt = body;
                    // Clipped to the bytes actually present, so a truncated file plays what it
                    // has.
                    dataLen = Math.Min(size, b.Length - body);
                    // The walk stops at data. A fmt chunk that comes after it is never read, and
                    // then channels stays 0.
                    break;
                }
                // For example, a 5-byte chunk at 12 puts the next one at 12 + 8 + 5 + 1 = 26.
                // Summed as long, so a size near the largest int ends the walk instead of wrapping.
                at = (int)Math.Min(b.Length, (long)body + size + (size & 1)); // chunks are word aligned
            }

            if (dataAt < 0 || channels < 1 || rate < 1)
            {
                error = "no audio data found.";
                return false;
            }

            bool integer = format == 1 && (bits == 8 || bits == 16 || bits == 24 || bits == 32);
            bool floating = format == 3 && bits == 32;
            if (!integer && !floating)
            {
                error = "only uncompressed PCM or 32-bit float WAV is supported.";
                return false;
            }

            int bytes = bits / 8;
            // For example, 1003 bytes of 16-bit stereo give 501 samples, trimmed to 500.
            int count = dataLen / bytes / channels * channels; // whole frames only
            if (count == 0)
            {
                error = "the file has no samples.";
                return false;
            }

            samples = new float[count];
            for (int i = 0, at = dataAt; i < count; i++, at += bytes)
            {
                switch (bits)
                {
                    // Maps 0 to -1, 128 to 0 and 255 to about 0.992.
                    case 8: samples[i] = (b[at] - 128) / 128f; break;                  // 8 bit is unsigned
                    case 16: samples[i] = BitConverter.ToInt16(b, at) / 32768f; break;
                    // The three bytes go into the top of an int. The arithmetic shift right by 8
                    // then sign-extends, and dividing by 2^23 gives -1 up to just under 1.
                    case 24: samples[i] = ((b[at] << 8 | b[at + 1] << 16 | b[at + 2] << 24) >> 8) / 8388608f; break;
                    // 32-bit integers are divided by 2^31. Float samples are taken as they are.
                    default: samples[i] = floating ? BitConverter.ToSingle(b, at) : BitConverter.ToInt32(b, at) / 2147483648f; break; // 32 bit int, or float
                }
            }
            return true;
        }

        /// <summary>
        /// "" when fewer than 4 bytes remain, so it matches no chunk id.
        /// </summary>
        private static string Tag(byte[] b, int at) =>
            at + 4 > b.Length ? "" : System.Text.Encoding.ASCII.GetString(b, at, 4);

        /// <summary>
        /// One clip per built-in sound, kept once built. Custom is held in _custom, not here.
        /// </summary>
        private static readonly Dictionary<PingSound, AudioClip> Clips = new Dictionary<PingSound, AudioClip>();
    }
}
