/*
 * Builds three number wheels from the given duration, lays them out side by side in one dialog,
 * and turns their values back into a TimeSpan when the positive button is pressed. The wheels are
 * read only inside the button's handler, so the event carries the values the user left on screen.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Lannetra.Core.Resources;
using Lannetra.Core.Services;
using Lannetra.Droid.DependencyServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(DurationPickerService))]
namespace Lannetra.Droid.DependencyServices
{
	/// <summary>
	/// Hours, minutes and seconds wheels in one dialog; OnDurationChanged is raised only on OK.
	/// </summary>
	public class DurationPickerService : IDurationPickerService
	{
		public event EventHandler<TimeSpan> OnDurationChanged;

		public void OpenDurationDialog(TimeSpan defaultValue)
		{
			// The dialog needs the activity's context: Forms was started with the activity.
			Context context = Xamarin.Forms.Forms.Context;

			// Only the hour part of the duration is shown, so a default of 1.02:00:00 opens at 2
			// hours and its day is dropped.
			NumberPicker hours = CreatePicker(context, 23, defaultValue.Hours);
			NumberPicker minutes = CreatePicker(context, 59, defaultValue.Minutes);
			NumberPicker seconds = CreatePicker(context, 59, defaultValue.Seconds);

			// A LinearLayout is horizontal by default, so the wheels sit in the order added:
			// hours, minutes, seconds.
			LinearLayout layout = new LinearLayout(context);
			layout.AddView(hours);
			layout.AddView(minutes);
			layout.AddView(seconds);

			new AlertDialog.Builder(context)
				.SetTitle(Strings.log_untracked_session_duration)
				.SetView(layout)
				.SetPositiveButton(Strings.okText, (sender, args) => OnDurationChanged?.Invoke(this, new TimeSpan(hours.Value, minutes.Value, seconds.Value)))
				.SetNegativeButton(Strings.cancel, (sender, args) => { })
				.Show();
		}

		/// <summary>
		/// Each wheel counts from 0 up to maxValue.
		/// </summary>
		private static NumberPicker CreatePicker(Context context, int maxValue, int value)
		{
			return new NumberPicker(context)
			{
				MinValue = 0,
				MaxValue = maxValue,
				Value = value
			};
		}
	}
}
