/*
 * A lazily created singleton exposes one senior fitness test record and five per-tab validity
 * flags, and every property set raises PropertyChanged so bound pages refresh. RetrieveSSO
 * replaces the record with the one stored for a day, or a fresh one, and then recomputes all five
 * flags from its values. SaveSSO only writes a given record to the database. Within this class the
 * flags are derived from the record only in RetrieveSSO, so later edits to SeniorFitnessTest leave
 * them unchanged until it runs again; their public setters also let callers set them directly.
 */
using Lannetra.Core.Models.Dto;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Lannetra.Core.Services
{
    /// <summary>
    /// Holds the senior fitness test being filled across the tabs, and whether each tab is
    /// complete. Tests are kept in the local database by test date; sending is done by
    /// FeedbackRepository.SendSSOFeedback.
    /// </summary>
    public class SSOService : INotifyPropertyChanged
    {
        /// <summary>
        /// Filled on the first read of Instance; with the constructor private, every caller shares
        /// this one record and these flags.
        /// </summary>
        private static SSOService _instance;
        public static SSOService Instance => _instance ?? (_instance = new SSOService());

        /// <summary>
        /// Until RetrieveSSO runs, the record is dated today and holds no entered values.
        /// </summary>
        private SeniorFitnessTestFeedbackDTO _seniorFitnessTest = new SeniorFitnessTestFeedbackDTO { TestDate = DateTime.Today };
        public SeniorFitnessTestFeedbackDTO SeniorFitnessTest
        {
            get { return _seniorFitnessTest; }
            set
            {
                _seniorFitnessTest = value;
                // The event is raised on every set, even when the same object is assigned again.
                OnPropertyChanged("SeniorFitnessTest");
            }
        }

        /// <summary>
        /// All tab flags start false and stay so until RetrieveSSO or a caller sets them.
        /// </summary>
        private bool isHealthTabValid;
        public bool IsHealthTabValid
        {
            get { return isHealthTabValid; }
            set
            {
                isHealthTabValid = value;
                OnPropertyChanged("IsHealthTabValid");
            }
        }

        private bool isEnduranceTabValid;
        public bool IsEnduranceTabValid
        {
            get { return isEnduranceTabValid; }
            set
            {
                isEnduranceTabValid = value;
                OnPropertyChanged("IsEnduranceTabValid");
            }
        }

        private bool isStrengthTabValid;
        public bool IsStrengthTabValid
        {
            get { return isStrengthTabValid; }
            set
            {
                isStrengthTabValid = value;
                OnPropertyChanged("IsStrengthTabValid");
            }
        }

        private bool isFlexibilityTabValid;
        public bool IsFlexibilityTabValid
        {
            get { return isFlexibilityTabValid; }
            set
            {
                isFlexibilityTabValid = value;
                OnPropertyChanged("IsFlexibilityTabValid");
            }
        }

        private bool isBalancedTabValid;
        public bool IsBalancedTabValid
        {
            get { return isBalancedTabValid; }
            set
            {
                isBalancedTabValid = value;
                OnPropertyChanged("IsBalancedTabValid");
            }
        }

        private SSOService()
        {
        }

        /// <summary>
        /// Loads the test stored for that day, or starts a new one, and sets each tab's validity
        /// by the rules of its tab (a 0 is a value not entered yet).
        /// </summary>
        public async Task RetrieveSSO(DateTime testDate)
        {
            var database = await LocalDatabase.LocalDatabase.Instance;
            // Using .Date drops the time of day, so any time on the same day finds the same stored
            // test; a new record made here is not stored until SaveSSO is called.
            var test = await database.GetSeniorFitnessTest(testDate.Date) ?? new SeniorFitnessTestFeedbackDTO { TestDate = testDate.Date };

            SeniorFitnessTest = test;
            // Weight must lie between 10 and 150 inclusive: weight 75, height 170 and waist 90
            // give true, while weight 0 (not entered) or 160 give false.
            IsHealthTabValid = test.Weight >= 10 && test.Weight <= 150 && test.Height > 0 && test.WaistSize > 0;
            IsEnduranceTabValid = test.Endurance6MinuteWalk > 0 && test.Endurance2MinuteStep > 0;
            IsStrengthTabValid = test.StrengthChairStand > 0 && test.StrengthArmCurls > 0;
            // Here the test is != 0 rather than > 0, so a negative measure such as -5 counts as
            // entered and keeps the tab valid.
            IsFlexibilityTabValid = test.FlexibilityChairSitAndReach != 0 && test.FlexibilityBackScratch != 0;
            IsBalancedTabValid = test.Balance8FootUpAndGo > 0;
        }

        public async Task SaveSSO(SeniorFitnessTestFeedbackDTO test)
        {
            var database = await LocalDatabase.LocalDatabase.Instance;
            // Only the database is written; SeniorFitnessTest and the tab flags are not updated
            // here.
            await database.SaveSeniorFitnessTest(test);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
