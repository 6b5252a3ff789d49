/*
 * Edits the chair-stand and arm-curl repetition counts of the shared senior fitness test. Each
 * setter parses integer text and stores the result, or 0, in the test. It then notifies the
 * binding and recomputes the strength tab flag. Counts stored as 0 open as empty fields.
 */
using System;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class StrengthSSOViewModel : BaseViewModel
    {
		int? sitUpRepetitions;
		int? armFlexRepitions;

		public StrengthSSOViewModel()
		{
			sitUpRepetitions = SSOService.Instance.SeniorFitnessTest.StrengthChairStand == 0 ? (int?)null : SSOService.Instance.SeniorFitnessTest.StrengthChairStand;
			armFlexRepitions = SSOService.Instance.SeniorFitnessTest.StrengthArmCurls == 0 ? (int?)null : SSOService.Instance.SeniorFitnessTest.StrengthArmCurls;
		}

		/// <summary>
		/// Both counts must be above zero; "12" with "0" leaves the tab invalid even though 0 is
		/// stored in the test.
		/// </summary>
		void PerformTabValidityCheck() => SSOService.Instance.IsStrengthTabValid = sitUpRepetitions != null && sitUpRepetitions.Value > 0 && armFlexRepitions != null && armFlexRepitions.Value > 0;

		#region Properties

		public string SitUpRepetitions { get => sitUpRepetitions == null ? string.Empty : sitUpRepetitions.Value.ToString(); 
			set
			{
				// Empty or non-numeric text becomes null, and GetValueOrDefault writes it to the
				// test as 0.
				var validParsing = Int32.TryParse(value, out int result);
				sitUpRepetitions = validParsing ? result : (int?)null;
				SSOService.Instance.SeniorFitnessTest.StrengthChairStand = sitUpRepetitions.GetValueOrDefault();

				OnPropertyChanged("SitUpRepetitions");
				PerformTabValidityCheck();
			}
		}

		public string ArmFlexRepitions { get => armFlexRepitions == null ? string.Empty : armFlexRepitions.Value.ToString();
			set
			{
				var validParsing = Int32.TryParse(value, out int result);
				armFlexRepitions = validParsing ? result : (int?)null;
				SSOService.Instance.SeniorFitnessTest.StrengthArmCurls = armFlexRepitions.GetValueOrDefault();

                OnPropertyChanged("ArmFlexRepitions");
				PerformTabValidityCheck();
			}
		}
		#endregion
	}
}
