/*
 * Exposes a lazily created shared instance whose RegisterHub posts a "RegisterHub" message, with
 * itself as sender, through Xamarin.Forms MessagingCenter to whichever subscriber handles device
 * registration.
 */
using Xamarin.Forms;

namespace Lannetra.Core.Services.Notification
{
    public class FirebaseNotificationService
    {

        private static FirebaseNotificationService _instance;

        public static FirebaseNotificationService Instance
        {
            get { return _instance ?? (_instance = new FirebaseNotificationService()); }
        }


        /// <summary>
        /// Richiede la registrazione del dispositivo per le notifiche
        /// </summary>
        public void RegisterHub()
        {
            MessagingCenter.Instance.Send<FirebaseNotificationService>(this, "RegisterHub");
        }
    }
}
