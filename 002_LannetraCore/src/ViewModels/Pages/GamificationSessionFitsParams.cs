/*
 * Carries a finished session's results as navigation data to GamificationSessionFitsViewModel,
 * which reads Kcal, Steps and, when Steps is zero or less, the precomputed DictionaryPoints.
 */
using Lannetra.Core.Models.Commons;
using Lannetra.Core.Models.Dto;
using System.Collections.Generic;

namespace Lannetra.Core.ViewModels.Pages
{
    /// <summary>
    /// GamificationSessionFitsParams
    /// </summary>
    public class GamificationSessionFitsParams
    {
        public bool IsFirstTest { get; set; }
        public CoachingPlanRequirementsDTO Requirements { get; set; }
        public int Steps { get; set; }
        public double Distance { get; set; }
        public double Kcal { get; set; }
        public ActivityType ActivityType { get; set; }
        public int FitsBeforeUpdate { get; set; }
        public Dictionary<string, int> DictionaryPoints { get; set; }
    }
}
