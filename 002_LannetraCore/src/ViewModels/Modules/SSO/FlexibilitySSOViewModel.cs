/*
 * Holds the chair sit-and-reach and back-scratch entries as raw text and copies their integer
 * values into the shared fitness test. The constructor assigns through the property setters.
 * Opening the page therefore also writes the values back to the test and sets the flexibility tab
 * flag.
 */
using System;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class FlexibilitySSOViewModel : BaseViewModel
    {
		string chairSitAndReach;
		string backScratch;

		public FlexibilitySSOViewModel()
		{
			ChairSitAndReach = SSOService.Instance.SeniorFitnessTest.FlexibilityChairSitAndReach == 0 ? null : SSOService.Instance.SeniorFitnessTest.FlexibilityChairSitAndReach.ToString();
			BackScratch = SSOService.Instance.SeniorFitnessTest.FlexibilityBackScratch == 0 ? null : SSOService.Instance.SeniorFitnessTest.FlexibilityBackScratch.ToString();
		}

		/// <summary>
		/// Only checks that both texts are non-null, not that they parse; a nonzero stored value
		/// loads as text, while 0 loads as null.
		/// </summary>
		void PerformTabValidityCheck() => SSOService.Instance.IsFlexibilityTabValid = ChairSitAndReach != null && BackScratch != null;

		#region Properties

		public string ChairSitAndReach
		{
			get => chairSitAndReach;
			set
			{
				chairSitAndReach = value;
				// Text that does not parse as an integer, such as "" or "3.5", stores 0 in the
				// test while the raw text is kept for display.
				var validParsing = Int32.TryParse(value, out int chairSitAndReachResult);
				SSOService.Instance.SeniorFitnessTest.FlexibilityChairSitAndReach = validParsing ? chairSitAndReachResult : 0;

                OnPropertyChanged("ChairSitAndReach");
				PerformTabValidityCheck();
			}
		}

		public string BackScratch { get => backScratch; 
			set
			{
				backScratch = value;
				var validParsing = Int32.TryParse(value, out int backScratchResult);
				SSOService.Instance.SeniorFitnessTest.FlexibilityBackScratch = validParsing ? backScratchResult : 0;

				OnPropertyChanged("BackScratch");
				PerformTabValidityCheck();
			}
		}
		#endregion

	}
}
