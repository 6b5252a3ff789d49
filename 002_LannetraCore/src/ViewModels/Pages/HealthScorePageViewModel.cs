/*
 * Shows a VO2max estimate and a fitness percentile derived from the current user's VMA, age and
 * gender, and lets the user request an activity summary PDF. Both values are computed once in the
 * constructor, and only when the user has a VMA above zero; otherwise they stay null. The MaxVo2
 * and FitnessScore setters raise no change notification, so bindings see only the constructor
 * values. The report command shows a loading dialog while the repository builds the PDF, then an
 * alert that depends on the result.
 */
using Acr.UserDialogs;
using Lannetra.Core.Helpers;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Repositories;
using Lannetra.Core.Resources;
using Lannetra.Core.ViewModels.Base;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Pages
{
    public class HealthScorePageViewModel : BaseViewModel
    {
        #region Fields

        private string maxVo2;
        private string fitnessScore;
        private ActivityRepository activityRepository;

        #endregion

        #region Getters / Setters

        public string MaxVo2 { get => maxVo2; set => maxVo2 = value; }
        public string FitnessScore { get => fitnessScore; set => fitnessScore = value; }

        #endregion

        #region Commands

        private ICommand generateReportCmd;
        public ICommand GenerateReportCmd
        {
            get
            {
                // CanExecute returns true only while IsBusy is false at the moment it is queried.
                return generateReportCmd ?? (generateReportCmd = new Command(() => PerformGenerateReport(), () => !IsBusy));
            }
        }

        #endregion

        #region Constructors

        public HealthScorePageViewModel()
        {
            activityRepository = new ActivityRepository();
            var currentUser = Context.Instance.CurrentUser;
            // A null user makes the comparison false through the null-conditional operator, so no
            // calculation runs.
            if (currentUser?.VMA > 0)
            {
                var age = CalculateAge(currentUser.Birthday);
                var vo2max = CalculateVO2MAX(currentUser.VMA);
                var fitnessScore = CalculateVO2MAXPercentile(age, currentUser.Gender, vo2max);
                FitnessScore = fitnessScore;
                MaxVo2 = vo2max.ToString("0.0");
            }
        }

        #endregion

        #region Private Methods

        private async Task PerformGenerateReport()
        {
            UserDialogs.Instance.ShowLoading(Strings.please_wait);
            var success = await activityRepository.GenerateActivitySummaryPDF();
            UserDialogs.Instance.HideLoading();
            if (success)
            {
                // On success the alert includes the current user's email address in the summary
                // message.
                UserDialogs.Instance.Alert(string.Format(Strings.summary_check_email, Context.Instance.CurrentUser.Email), Strings.creation_pending, Strings.okText);
            }
            else
            {
                UserDialogs.Instance.Alert(Strings.errorHasOccured, Strings.error, Strings.okText);
            }
        }

        /// <summary>
        /// Subtracts one year when this year's birthday has not yet come. For example, born 15 June
        /// 1990 and checked on 10 June 2024: 2024 - 1990 = 34, the same month with 10 &lt; 15 gives
        /// 33.
        /// </summary>
        private int CalculateAge(DateTime birthDate)
        {
            DateTime now = DateTime.Now;
            int age = now.Year - birthDate.Year;
            if (now.Month < birthDate.Month || (now.Month == birthDate.Month && now.Day < birthDate.Day))
                age--;
            return age;
        }

        private double CalculateVO2MAX(double vma)
        {
            // For example, VMA 14 gives 14 × 3.5 = 49.0.
            return vma * 3.5;
        }

        /// <summary>
        /// Returns 100 / (1 + e^-(E + L × VO2max)) with one decimal place, where E and L are
        /// quadratics in age with separate coefficients per gender. For example, a male aged 30
        /// with VO2max 49 gives E ≈ -10.344, L ≈ 0.2388, an exponent of ≈ 1.358 and "79.5".
        /// </summary>
        private string CalculateVO2MAXPercentile(int age, Gender gender, double VO2MAX)
        {
            try
            {
                switch (gender)
                {
                    case Gender.Male:

                        var a1 = -9.266519;
                        var a2 = -0.072175 * age;
                        var a3 = 0.001209 * Math.Pow(age, 2);
                        var b1 = 0.2091;
                        var b2 = 0.001177 * age;
                        var b3 = -6.232e-06 * Math.Pow(age, 2);

                        var E = (a1 + a2 + a3);
                        var L = (b1 + b2 + b3) * VO2MAX;
                        var z = -1 * (E + L);
                        var q = Math.Exp(z);
                        var mp = (1 / (1 + q)) * 100;
                        var str = mp.ToString("0.0"); ;
                        return str;
                    case Gender.Female:

                        var a11 = -9.2987421;
                        var a22 = 0.0069102 * age;
                        var a33 = -0.0002642 * Math.Pow(age, 2);
                        var b11 = 0.2502;
                        var b22 = -1 * (0.001242 * age);
                        var b33 = 0.00004126 * Math.Pow(age, 2);

                        var E1 = (a11 + a22 + a33);
                        var L1 = (b11 + b22 + b33) * VO2MAX;
                        var z1 = -1 * (E1 + L1);
                        var q1 = Math.Exp(z1);
                        var mp1 = (1 / (1 + q1)) * 100;
                        var str1 = mp1.ToString("0.0");
                        return str1;

                    default:
                        // Gender values other than Male and Female give "-" instead of a
                        // percentile.
                        return "-";
                }
            }
            catch (Exception)
            {
                return "-";
            }
        }

        #endregion
    }
}
