/*
 * Describes one step of a training plan for display: its label, duration, speed and heart-rate
 * limits, exercise type, repetitions, and flags for the kind of effort.
 */
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Resources;
using System;

namespace Lannetra.Core.Models.Dto
{
    public class TrainingItemDTO : BaseModel
    {
		#region Properties
		public string TrainingLabel { get; set; }
		public TimeSpan Duration { get; set; }
		public double SpeedMax { get; set; }
		public double HeartrateMax { get; set; }
		public ExerciseType TrainingItemType { get; set; }
		public int Repetitions { get; set; }
		public bool IsFractionned { get; set; }
		public bool IsVMA { get; set; }
		public bool IsActive { get; set; }
		public bool IsTestVMA { get; set; }
		public bool IsRegen { get; set; }
        /// <summary>
        /// Only IsRest raises PropertyChanged; changing any other property after construction does
        /// not notify bound views.
        /// </summary>
        private bool isRest;
        public bool IsRest
        {
            get { return isRest; }
            set 
            {
                isRest = value;
                OnPropertyChanged(nameof(IsRest));
            }
        }
        #endregion Properties

        #region Ctors

        public TrainingItemDTO()
        {

        }

        /// <summary>
        /// The isActif argument sets IsActive, and all flags default to false.
        /// </summary>
        public TrainingItemDTO(string exerciseLabel, TimeSpan duration, double speedMax, double heartrateMax, ExerciseType type, int repetitions, bool isFractionned = false, bool isVMA = false, bool isActif = false, bool isTestVMA = false, bool isRegen = false)
        {
			TrainingLabel = exerciseLabel;
			Duration = duration;
			SpeedMax = speedMax;
			HeartrateMax = heartrateMax;
			IsFractionned = isFractionned;
			IsVMA = isVMA;
			IsActive = isActif;
			IsTestVMA = isTestVMA;
			IsRegen = isRegen;
			TrainingItemType = type;
			Repetitions = repetitions;

            // IsRest is derived from the label. It is true only when exerciseLabel exactly equals
            // the localized active-rest string, so any difference in casing or wording gives
            // false.
            IsRest = exerciseLabel == Strings.detailTraining_activeRest;
        }
        #endregion Ctors

    }
}
