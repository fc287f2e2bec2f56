// Stand-in for the engine's audio: clips (length from a WAV header), sources whose time runs with
// the frames, and the DSP clock. Nothing is heard.
using System;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AudioType { UNKNOWN, WAV, OGGVORBIS, MPEG }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency == 0 ? 0 : (float)lengthSamples / frequency };
        }

        /// <summary>Reads the fmt and data chunks of a RIFF WAVE file; null when it is not one.</summary>
        internal static AudioClip fromWav(byte[] data, string name)
        {
            if (data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "RIFF" || Encoding.ASCII.GetString(data, 8, 4) != "WAVE") return null;
            int channels = 0, rate = 0, bits = 0;
            for (int at = 12; at + 8 <= data.Length;)
            {
                var id = Encoding.ASCII.GetString(data, at, 4);
                var size = BitConverter.ToInt32(data, at + 4);
                if (id == "fmt ")
                {
                    channels = BitConverter.ToInt16(data, at + 10);
                    rate = BitConverter.ToInt32(data, at + 12);
                    bits = BitConverter.ToInt16(data, at + 22);
                }
                else if (id == "data" && channels > 0 && bits > 0)
                {
                    var available = Math.Min(size, data.Length - at - 8);
                    return Create(name, available / (channels * bits / 8), channels, rate, false);
                }
                at += 8 + size + (size & 1);
            }
            return null;
        }
    }

    public class AudioSource : Behaviour
    {
        AudioClip currentClip;
        float position;
        bool playing, paused;
        double? scheduledAt;
        public float pitch { get; set; } = 1;
        public float volume { get; set; } = 1;

        public AudioClip clip
        {
            get { return currentClip; }
            set { currentClip = value; Stop(); }
        }

        public float time
        {
            get { return position; }
            set { position = Mathf.Clamp(value, 0, currentClip == null ? 0 : currentClip.length); }
        }

        public bool isPlaying { get { return playing && !paused; } }

        public void Play()
        {
            scheduledAt = null;
            paused = false;
            playing = currentClip != null;
        }

        /// <summary>Starts playing once the DSP clock reaches dspTime; not playing before.</summary>
        public void PlayScheduled(double dspTime)
        {
            playing = false;
            paused = false;
            scheduledAt = dspTime;
        }

        public void Pause() { paused = true; }
        public void UnPause() { paused = false; }

        public void Stop()
        {
            playing = false;
            paused = false;
            scheduledAt = null;
            position = 0;
        }

        internal void advance(float deltaTime)
        {
            if (paused || !enabled || currentClip == null) return;
            // Playback moves only when AudioSettings.advance passes a frame's delta, scaled by
            // pitch, unlike Unity, where audio plays on its own clock apart from frames.
            if (scheduledAt.HasValue && AudioSettings.dspTime >= scheduledAt.Value - 1e-6)
            {
                scheduledAt = null;
                playing = true;
                return;
            }
            if (!playing) return;
            position += deltaTime * pitch;
            if (position >= currentClip.length)
            {
                playing = false;
                position = 0;
            }
        }
    }

    public static class AudioSettings
    {
        /// <summary>
        /// A public field moved only by advance, unlike Unity, where dspTime is read-only and
        /// driven by the audio system.
        /// </summary>
        public static double dspTime;

        internal static void advance(float deltaTime)
        {
            dspTime += deltaTime;
            foreach (var source in GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<AudioSource>()).ToList())
            {
                source.advance(deltaTime);
            }
        }
    }
}
