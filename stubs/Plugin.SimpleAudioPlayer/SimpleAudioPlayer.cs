// Stand-in for Plugin.SimpleAudioPlayer: a player loads a sound stream into memory; playing it makes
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
        private byte[] _sound;

        public bool Load(Stream audioStream)
        {
            if (audioStream == null)
            {
                throw new ArgumentNullException(nameof(audioStream));
            }
            using (var memory = new MemoryStream())
            {
                audioStream.CopyTo(memory);
                _sound = memory.ToArray();
            }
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
