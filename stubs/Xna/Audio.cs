// Stand-in for XNA 3.1, which no registry serves: nothing is heard. Cues and sound effects record
// what was started and stopped, for Screen's `show`.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public enum SoundState { Playing, Paused, Stopped }

    internal static class AudioFile
    {
        /// <summary>XACT files are opened by a path relative to the program's folder.</summary>
        internal static void Open(string path)
        {
            string full = Path.Combine(AppContext.BaseDirectory, path.Replace('\\', '/'));
            if (!File.Exists(full))
                throw new FileNotFoundException("Audio file not found: " + path, full);
        }
    }

    public class AudioEngine : IDisposable
    {
        public AudioEngine(string settingsFile)
        {
            AudioFile.Open(settingsFile);
        }

        public void Update() { }
        public void Dispose() { }
    }

    public class WaveBank : IDisposable
    {
        public WaveBank(AudioEngine engine, string path)
        {
            AudioFile.Open(path);
        }

        public void Dispose() { }
    }

    public class SoundBank : IDisposable
    {
        public SoundBank(AudioEngine engine, string path)
        {
            AudioFile.Open(path);
        }

        public Cue GetCue(string name) { return new Cue(name); }

        public void Dispose() { }
    }

    public class Cue : IDisposable
    {
        internal Cue(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Play()
        {
            Screen.Music = this;
        }

        /// <summary>
        /// Both stop options act alike here: the cue only clears Screen.Music when it holds this
        /// cue, where XNA lets AsAuthored end the cue as it was authored.
        /// </summary>
        public void Stop(AudioStopOptions options)
        {
            if (Screen.Music == this)
                Screen.Music = null;
        }

        public void Dispose() { }
    }

    public class SoundEffect
    {
        public string Name { get; set; }

        public SoundEffectInstance Play() { return Play(1f, 0f, 0f, false); }

        public SoundEffectInstance Play(float volume) { return Play(volume, 0f, 0f, false); }

        /// <summary>
        /// Pitch and pan are ignored and nothing is heard. Only Name goes to Screen, and the
        /// instance stays Playing until Stop or Dispose, since nothing ever ends on its own here.
        /// </summary>
        public SoundEffectInstance Play(float volume, float pitch, float pan, bool loop)
        {
            Screen.Sound(Name);
            return new SoundEffectInstance(this, volume, loop);
        }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance(SoundEffect effect, float volume, bool loop)
        {
            SoundEffect = effect;
            Volume = volume;
            IsLooped = loop;
            State = SoundState.Playing;
        }

        public SoundEffect SoundEffect { get; private set; }
        public float Volume { get; set; }
        public bool IsLooped { get; set; }
        public SoundState State { get; private set; }

        public void Stop() { State = SoundState.Stopped; }
        public void Dispose() { State = SoundState.Stopped; }
    }
}
