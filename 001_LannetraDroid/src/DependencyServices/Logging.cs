using System;
using Firebase.Crashlytics;
using Lannetra.Core.DependencyServices;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(Logging))]
namespace Lannetra.Droid.DependencyServices
{
	/// <summary>
	/// Sends the shared code's logs and caught exceptions to Crashlytics.
	/// </summary>
	public class Logging : ILogging
	{
		public void Log(string msg)
		{
			FirebaseCrashlytics.Instance.Log(msg);
		}

		public void LogCrash(Exception ex, string msg)
		{
			FirebaseCrashlytics.Instance.Log(msg);
			FirebaseCrashlytics.Instance.RecordException(Java.Lang.Throwable.FromException(ex));
		}
	}
}
