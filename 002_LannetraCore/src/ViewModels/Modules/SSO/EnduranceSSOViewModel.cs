/*
 * Edits the six-minute-walk and two-minute-step results of the shared senior fitness test held by
 * SSOService. Each setter parses the text and writes the value, or 0, back to the test. It then
 * raises change notification and recomputes the endurance tab flag. A stored 0 loads as an empty
 * field.
 */
using System;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class EnduranceSSOViewModel : BaseViewModel
    {
		int? walking;
		int? standUpRepetitions;

		public EnduranceSSOViewModel()
		{
			walking = SSOService.Instance.SeniorFitnessTest.Endurance6MinuteWalk == 0 ? (int?)null : SSOService.Instance.SeniorFitnessTest.Endurance6MinuteWalk;
			standUpRepetitions = SSOService.Instance.SeniorFitnessTest.Endurance2MinuteStep == 0 ? (int?)null : SSOService.Instance.SeniorFitnessTest.Endurance2MinuteStep;
		}

		/// <summary>
		/// Both values must parse and be above zero; for example, walking "400" with an empty step
		/// count leaves the tab invalid.
		/// </summary>
		void PerformTabValidityCheck() => SSOService.Instance.IsEnduranceTabValid = walking != null && walking.Value > 0 && standUpRepetitions != null && standUpRepetitions.Value > 0;

		#region Properties

		public string Walking { get => walking == null ? string.Empty : walking.Value.ToString(); 
			set
			{
				// Unparsable or empty text becomes null, and GetValueOrDefault writes it to the
				// test as 0.
				bool validParsing = Int32.TryParse(value, out int result);
				walking = validParsing ? result : (int?)null;
				SSOService.Instance.SeniorFitnessTest.Endurance6MinuteWalk = walking.GetValueOrDefault();

				OnPropertyChanged("Walking");
				PerformTabValidityCheck();
			}
		}

		public string StandUpRepetition { get => standUpRepetitions == null ? string.Empty : standUpRepetitions.Value.ToString();
			set
			{
				bool validParsing = Int32.TryParse(value, out int result);
				standUpRepetitions = validParsing ? result : (int?)null;
				SSOService.Instance.SeniorFitnessTest.Endurance2MinuteStep = standUpRepetitions.GetValueOrDefault();

                OnPropertyChanged("StandUpRepetition");
				PerformTabValidityCheck();
			}
		}
		#endregion
	}
}
