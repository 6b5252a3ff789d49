using System.Collections.Generic;
using Android.Speech.Tts;
using Lannetra.Core.Services.TextToSpeech;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(TextToSpeechService))]
namespace Lannetra.Droid.DependencyServices
{
	/// <summary>
	/// Speaks through Android's TextToSpeech, each text queued after the ones before it. The engine
	/// starts asynchronously, so texts given before it is ready wait for OnInit. Callers come from
	/// timer threads as well as the UI.
	/// </summary>
	public class TextToSpeechService : Java.Lang.Object, ITextToSpeechService, TextToSpeech.IOnInitListener
	{
		private readonly object _lock = new object();
		private readonly List<string> _waiting = new List<string>();
		private TextToSpeech _speaker;
		private bool _isReady;

		public bool IsSpeaking => _speaker != null && _speaker.IsSpeaking;

		public void SpeakAsync(string text)
		{
			lock (_lock)
			{
				if (!_isReady)
				{
					_waiting.Add(text);
					if (_speaker == null)
					{
						_speaker = new TextToSpeech(Android.App.Application.Context, this);
					}
					return;
				}
			}

			_speaker.Speak(text, QueueMode.Add, null, null);
		}

		public void CancelSpeaking()
		{
			lock (_lock)
			{
				_waiting.Clear();
			}

			_speaker?.Stop();
		}

		public void OnInit(OperationResult status)
		{
			if (status != OperationResult.Success)
			{
				return;
			}

			lock (_lock)
			{
				_isReady = true;
				foreach (var text in _waiting)
				{
					_speaker.Speak(text, QueueMode.Add, null, null);
				}
				_waiting.Clear();
			}
		}
	}
}
