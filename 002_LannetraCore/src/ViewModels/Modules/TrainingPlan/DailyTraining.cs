/*
 * Holds one day's training entry for display: the training, a title, its item list and an icon
 * replacement map. Setting Training rebuilds the map, which swaps the icon's fill attribute text
 * for one of two colors chosen by the training's IsDone flag.
 */
using System.Collections.Generic;
using Lannetra.Core.Models.Base;
using Lannetra.Core.Models.Dto;
using Xamarin.Forms;

namespace Lannetra.Core.ViewModels.Modules.TrainingPlan
{
    public class DailyTraining : BaseModel
    {
        TrainingDTO training;
        public TrainingDTO Training
        {
            get => training;
            set
            {
                // The value must not be null, because IsDone is read from it while building the
                // map.
                training = value;
                IconStringReplacement = new Dictionary<string, string>
                {
                    { "fill=\"#000000\"", $"fill=\"{(value.IsDone ? "#32ac00" : "#d3d3d3")}\"" },
                };
            }
        }

        string title;
        public string Title
        {
            get => title;
            set => title = value;
        }

        Dictionary<string, string> iconStringReplacement;
        public Dictionary<string, string> IconStringReplacement
        {
            get => iconStringReplacement;
            set => iconStringReplacement = value;
        }


        List<TrainingItemDTO> trainingItems;
        public List<TrainingItemDTO> TrainingItems
        {
            get => trainingItems;
            set => trainingItems = value;
        }

        /// <summary>
        /// Color channels range from 0 to 1, are scaled to 0–255 and truncated; for example, R 0.5
        /// gives 127, producing "fill: rgb(127,…);".
        /// </summary>
        private string GetRGBFill(Color color)
        {
            int r = (int)(color.R * 255);
            int g = (int)(color.G * 255);
            int b = (int)(color.B * 255);

            string rgb = $"fill: rgb({r},{g},{b});";

            return rgb;

        }


    }
}
