// Stand-in for Plugin.SimpleAudioPlayer: a player reads the sound stream it loads; playing it makes
// no sound, as this machine has no speaker.
using System;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool Load(Stream audioStream);

        void Play();
    }

    public class SimpleAudioPlayer : ISimpleAudioPlayer
    {
        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                throw new ArgumentNullException(nameof(audioStream));
            }
            // The sound is read as a player loads it; with no speaker, nothing keeps it.
            audioStream.CopyTo(Stream.Null);
            return true;
        }

        public void Play()
        {
        }
    }

    public static class CrossSimpleAudioPlayer
    {
        private static readonly Lazy<ISimpleAudioPlayer> _current = new Lazy<ISimpleAudioPlayer>(CreateSimpleAudioPlayer);

        public static ISimpleAudioPlayer Current => _current.Value;

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new SimpleAudioPlayer();
    }
}
