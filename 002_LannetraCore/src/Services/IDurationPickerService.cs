using System;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// Subscribers to OnDurationChanged receive the duration picked in the dialog.
    /// </summary>
    public interface IDurationPickerService
    {
        /// <summary>
        /// Ouvre la duration dialog
        /// </summary>
        /// <param name="defaultValue">valeur par défaut</param>
        void OpenDurationDialog(TimeSpan defaultValue);

        /// <summary>
        /// Event changement de valeur
        /// </summary>
        event EventHandler<TimeSpan> OnDurationChanged;
    }
}
