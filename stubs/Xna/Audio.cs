// Stand-in for the Microsoft XNA Framework 3.1 (Audio and Media): nothing is heard; sound instances and the
// media player keep their state (playing, stopped, volume, ...).
using System;

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect : IDisposable
    {
        internal SoundEffect(string file) { }

        // How often it was played, and how loud the last time, for the tests.
        internal int PlayCount { get; private set; }
        internal float LastVolume { get; private set; }

        public bool Play() { return Play(1, 0, 0); }

        public bool Play(float volume, float pitch, float pan)
        {
            PlayCount++;
            LastVolume = volume;
            return true;
        }

        public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(); }

        public void Dispose() { }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance()
        {
            State = SoundState.Stopped;
            Volume = 1;
        }

        public bool IsLooped { get; set; }
        public float Pitch { get; set; }
        public float Pan { get; set; }
        public float Volume { get; set; }
        public SoundState State { get; private set; }

        public void Play() { State = SoundState.Playing; }
        public void Stop() { State = SoundState.Stopped; }
        public void Dispose() { State = SoundState.Stopped; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public class Song
    {
        internal Song(string file) { Name = System.IO.Path.GetFileNameWithoutExtension(file); }

        public string Name { get; private set; }
    }

    public static class MediaPlayer
    {
        static MediaPlayer() { Volume = 1; }

        public static float Volume { get; set; }
        public static bool IsRepeating { get; set; }
        public static MediaState State { get; private set; }
        // The song last played, for the tests.
        internal static Song Song { get; private set; }

        public static void Play(Song song)
        {
            Song = song;
            State = MediaState.Playing;
        }

        public static void Stop() { State = MediaState.Stopped; }
    }
}
