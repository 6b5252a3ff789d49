// Stand-in for Android.Speech.Tts.TextToSpeech of Mono.Android: the phone's speech engine. It starts asynchronously
// (OnInit), says one text after the other at CharactersPerSecond, and records each text as it starts being said in
// Said, for the program and tests to read. Stop silences the current text and drops the queued ones.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;

namespace Android.Speech.Tts
{
    public enum OperationResult
    {
        Error = -1,
        Success = 0,
    }

    public enum QueueMode
    {
        Flush = 0,
        Add = 1,
    }

    public class TextToSpeech : Java.Lang.Object
    {
        private static readonly List<string> _said = new List<string>();

        private readonly Queue<string> _queue = new Queue<string>();
        private CancellationTokenSource _current;
        private bool _running;

        public interface IOnInitListener
        {
            void OnInit(OperationResult status);
        }

        /// <summary>Speech rate; settable by the program that plays the phone (tests speak fast).</summary>
        public static int CharactersPerSecond { get; set; } = 15;

        /// <summary>Every text the engine began to say, in order.</summary>
        public static IReadOnlyList<string> Said
        {
            get { lock (_said) return _said.ToList(); }
        }

        public TextToSpeech(Context context, IOnInitListener listener)
        {
            // The engine binds to its service and answers later, on the main thread.
            Task.Run(() => Looper.Post(() => listener.OnInit(OperationResult.Success)));
        }

        public bool IsSpeaking
        {
            get { lock (_queue) return _running; }
        }

        public OperationResult Speak(string text, QueueMode queueMode, Bundle @params, string utteranceId)
        {
            lock (_queue)
            {
                if (queueMode == QueueMode.Flush)
                {
                    _queue.Clear();
                    _current?.Cancel();
                }

                _queue.Enqueue(text);
                if (!_running)
                {
                    _running = true;
                    Task.Run(SayQueue);
                }
            }

            return OperationResult.Success;
        }

        public OperationResult Stop()
        {
            lock (_queue)
            {
                _queue.Clear();
                _current?.Cancel();
            }

            return OperationResult.Success;
        }

        private async Task SayQueue()
        {
            while (true)
            {
                string text;
                CancellationToken token;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _running = false;
                        return;
                    }

                    text = _queue.Dequeue();
                    _current = new CancellationTokenSource();
                    token = _current.Token;
                    lock (_said)
                        _said.Add(text);
                }

                try
                {
                    await Task.Delay((text ?? "").Length * 1000 / Math.Max(1, CharactersPerSecond), token);
                }
                catch (TaskCanceledException)
                {
                }
            }
        }
    }
}
