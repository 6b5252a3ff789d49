/*
 * Edits weight, height, waist size and smoker status in the shared senior fitness test. The three
 * measurements are kept as text and parsed as doubles into the test on each change. They are then
 * rechecked together to set the health tab flag. On open, each measurement takes the test's value.
 * If the test holds 0 it falls back to the current user's profile value, and it stays empty when
 * both are 0.
 */
using System;
using System.Windows.Input;
using Lannetra.Core.Helpers;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class HealthSSOViewModel : BaseViewModel
    {
		string weight;
		string height;
		string waist;
		bool isSmoker;

		public HealthSSOViewModel()
		{
			IsSmoker = SSOService.Instance.SeniorFitnessTest.Smoker;
			// Each setter runs the validity check, so the flag is only final after Waist is
			// assigned last; the earlier calls see Height or Waist still null and report invalid.
			Weight = SSOService.Instance.SeniorFitnessTest.Weight == 0 ? Context.Instance.CurrentUser.Weight == 0 ? string.Empty : Context.Instance.CurrentUser.Weight.ToString() : SSOService.Instance.SeniorFitnessTest.Weight.ToString();
			Height = SSOService.Instance.SeniorFitnessTest.Height == 0 ? Context.Instance.CurrentUser.Height == 0 ? string.Empty : Context.Instance.CurrentUser.Height.ToString() : SSOService.Instance.SeniorFitnessTest.Height.ToString();
			Waist = SSOService.Instance.SeniorFitnessTest.WaistSize == 0 ? Context.Instance.CurrentUser.WaistSize == 0 ? string.Empty : Context.Instance.CurrentUser.WaistSize.ToString() : SSOService.Instance.SeniorFitnessTest.WaistSize.ToString();
		}

		#region Commands

		ICommand isSmokerTappedCmd;
		public ICommand IsSmokerTappedCmd => isSmokerTappedCmd ?? (isSmokerTappedCmd = new Command(PerformIsSmokerTappedCmd));

		/// <summary>
		/// Toggles through the property, so both the test's Smoker flag and the binding are
		/// updated.
		/// </summary>
		void PerformIsSmokerTappedCmd() => IsSmoker = !isSmoker;

		#endregion

		void PerformTabValidityCheck()
		{
			var validWeightParsing = double.TryParse(Weight, out double weightTestResult);
			var validHeightParsing = double.TryParse(Height, out double heightTestResult);
			var validWaistParsing = double.TryParse(Waist, out double waisTestResult);

			// Weight must lie from 10 to 150 inclusive, and height and waist must be above zero.
			// For example, "80", "170" and "90" are valid, but a weight of "160" is not. Parsing
			// follows the current culture.
			SSOService.Instance.IsHealthTabValid = validWeightParsing && weightTestResult >= 10
					&& weightTestResult <= 150 && validHeightParsing && heightTestResult > 0 && validWaistParsing && waisTestResult > 0;
		}

		#region Properties

		public string Weight { get => weight; 
			set
			{
				weight = value;
				var validParsing = Double.TryParse(value, out double weightResult);
				SSOService.Instance.SeniorFitnessTest.Weight = validParsing ? weightResult : 0;

				OnPropertyChanged("Weight");
				PerformTabValidityCheck();
			}
		}

		public string Height { get => height; 
			set
			{
				height = value;
				var validParsing = Double.TryParse(value, out double heightResult);
				SSOService.Instance.SeniorFitnessTest.Height = validParsing ? heightResult : 0;

				OnPropertyChanged("Height");
				PerformTabValidityCheck();
			}
		}

		public string Waist { get => waist; 
			set
			{
				waist = value;
				var validParsing = Double.TryParse(value, out double waistResult);
				SSOService.Instance.SeniorFitnessTest.WaistSize = validParsing ? waistResult : 0;

				OnPropertyChanged("Waist");
				PerformTabValidityCheck();
			}
		}

		public bool IsSmoker { get => isSmoker; 
			set
			{
				isSmoker = value;
				SSOService.Instance.SeniorFitnessTest.Smoker = value;
				OnPropertyChanged("IsSmoker");
			}
		}
		#endregion
	}
}
