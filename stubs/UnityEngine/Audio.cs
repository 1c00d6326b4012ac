// Stand-in for the Unity engine's audio: AudioSource keeps time with the engine's clock while it
// plays (nothing is heard here), AudioClip knows its length, AudioSettings.dspTime is the clock.
using System.IO;
using NLayer;
using UnityEngine.Driver;

namespace UnityEngine
{
    public static class AudioSettings
    {
        public static double dspTime { get { return Engine.Now; } }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }

        internal static AudioClip FromMp3(byte[] bytes, string url)
        {
            AudioClip clip = new AudioClip { name = Path.GetFileNameWithoutExtension(url) };
            try
            {
                using (MpegFile mp3 = new MpegFile(new MemoryStream(bytes)))
                {
                    // Only the duration is read from the MP3, and no samples are kept, unlike a
                    // Unity AudioClip, which holds the decoded audio.
                    clip.length = (float)mp3.Duration.TotalSeconds;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("could not decode audio " + url + ": " + e.Message);
            }
            return clip;
        }
    }

    public class AudioSource : Behaviour
    {
        double startedAt;
        float pausedTime;
        bool playing, paused;

        public AudioClip clip;
        public bool mute;

        public float time
        {
            get
            {
                if (!playing) return 0f;
                float t = paused ? pausedTime : (float)(Engine.Now - startedAt);
                return clip != null && t > clip.length ? clip.length : t;
            }
        }

        public bool isPlaying { get { return playing && !paused && clip != null && Engine.Now - startedAt < clip.length; } }

        public void Play()
        {
            playing = true;
            paused = false;
            startedAt = Engine.Now;
        }

        public void Pause()
        {
            if (!playing || paused) return;
            pausedTime = time;
            paused = true;
        }

        public void UnPause()
        {
            if (!paused) return;
            paused = false;
            startedAt = Engine.Now - pausedTime;
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }
    }
}
