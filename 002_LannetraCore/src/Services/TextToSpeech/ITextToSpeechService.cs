namespace Lannetra.Core.Services.TextToSpeech
{
    /// <summary>
    /// Generic text to speaker service interface
    /// </summary>
    public interface ITextToSpeechService
    {
        /// <summary>
        /// Speaks text out loud.
        /// </summary>
        void SpeakAsync(string text);

        /// <summary>
        /// Interrupt the speaking without finishing it
        /// </summary>
        void CancelSpeaking();

        /// <summary>
        /// SpeakAsync returns void, so callers cannot await it and should check IsSpeaking instead.
        /// </summary>
        bool IsSpeaking { get; }
    }
}
