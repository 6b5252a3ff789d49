using Lannetra.Core.Models.Dto;
using Lannetra.Core.Models.SessionActivity;
using System;
using System.Collections.ObjectModel;

namespace Lannetra.Core.Services.SessionActivity
{
    /// <summary>
    /// Initialize takes the indoor or outdoor choice before the session starts.
    /// </summary>
    public interface ISessionActivityServiceHandler
    {
        /// <summary>
        /// Initialization du service métier
        /// </summary>
        void Initialize(bool isOutside);

        /// <summary>
        /// Démarrage de la session
        /// </summary>
        void StartActivitySession();

        /// <summary>
        /// Mettre en pause
        /// </summary>
        void PauseActivitySession();

        /// <summary>
        /// Reprendre
        /// </summary>
        void ResumeActivitySession();

        /// <summary>
        /// Stopper la course
        /// </summary>
        void StopActivitySession(bool fromService = false);

        /// <summary>
        /// Durée de la session
        /// </summary>
        event EventHandler<TimeSpan> SessionDurationChanged;

        /// <summary>
        /// Changement du statut de la notification
        /// </summary>
        event EventHandler<FreeSessionActivityStatus> NotificationStatusChanged;

        /// <summary>
        /// Liste des points parcourus
        /// </summary>
        ObservableCollection<LocationPointDTO> SessionLocationPoints { get; set; }
    }
}
