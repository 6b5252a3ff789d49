/*
 * Binds the 8-foot up-and-go balance score to a text field, copies each edit into SSOService's
 * shared fitness test and updates the balance tab flag. A stored 0 is shown as an empty field.
 */
using System;
using Lannetra.Core.Services;
using Lannetra.Core.ViewModels.Base;

namespace Lannetra.Core.ViewModels.Modules.SSO
{
    public class BalancedSSOViewModel : BaseViewModel
    {
        int? footUpAndGo;

		public BalancedSSOViewModel()
		{
			footUpAndGo = SSOService.Instance.SeniorFitnessTest.Balance8FootUpAndGo == 0 ? (int?)null : SSOService.Instance.SeniorFitnessTest.Balance8FootUpAndGo;
		}

		/// <summary>
		/// Valid only for a parsed value above zero; "0" or "-2" is still stored but leaves the tab
		/// invalid.
		/// </summary>
		void PerformTabValidityCheck() => SSOService.Instance.IsBalancedTabValid = footUpAndGo != null && footUpAndGo.Value > 0;

		#region Properties

		public string FootUpAndGo { get => footUpAndGo == null ? string.Empty : footUpAndGo.ToString(); 
			set
			{
				bool validParsing = Int32.TryParse(value, out int result);
				footUpAndGo = validParsing ? result : (int?)null;
				SSOService.Instance.SeniorFitnessTest.Balance8FootUpAndGo = footUpAndGo.GetValueOrDefault();

				OnPropertyChanged("FootUpAndGo");
				PerformTabValidityCheck();
			}
		}
		#endregion
	}
}
