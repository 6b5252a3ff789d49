
namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Liste exhaustive de tous les types d'exercices possibles
    /// Si tu veux en rajouter, bah voilà tu peux!
    /// </summary>
    public enum ExerciseType
    {
        /// <summary>
        /// Exercice de recuperation/repos
        /// </summary>
        Resting,

        /// <summary>
        /// Exercice de recuperation/regeneration
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_regen")]
        RunningRegeneration,


        /// <summary>
        /// Exercice de footing E1 
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_end1")]
        RunningEndurance1,

        /// <summary>
        /// Exercice de footing E2 
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_end2")]
        RunningEndurance2,

        /// <summary>
        /// Exercice de footing E3.1
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_end31")]
        RunningEndurance31,

        /// <summary>
        /// Exercice de footing E3.2
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_end32")]
        RunningEndurance32,


        /// <summary>
        /// Exercice de VMA 400 200
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_exerciseType_vma")]
        RunningVMATraining,
        
        /// <summary>
        /// Exercice de VMA 1'1' 45''45'' 30''30''
        /// </summary>
        [EnumDisplayName(DisplayName = "VMA2")]
        RunningVMA2Training,

        /// <summary>
        /// Exercice de marche lente
        /// </summary>
        [EnumDisplayName(DisplayName = "Marche lente")]
        WeightLossSlowWalk,

        /// <summary>
        /// Exercice de marche normale
        /// </summary>
        [EnumDisplayName(DisplayName = "Marche")]
        WeightLossWalk,

        /// <summary>
        /// Exercice de marche rapide
        /// </summary>
        [EnumDisplayName(DisplayName = "Marche rapide")]
        WeightLossFastWalk,

        /// <summary>
        /// Exercice de footing normale
        /// </summary>
        [EnumDisplayName(DisplayName = "Course à pied")]
        WeightLossRun,

        /// <summary>
        /// Exercice de footing a fond
        /// </summary>
        [EnumDisplayName(DisplayName = "A fond")]
        WeightLossFullSpeedRun,

        /// <summary>
        /// Exercice de fractionné avec moyen et lent
        /// </summary>
        [EnumDisplayName(DisplayName = "Fractionné")]
        WeightLossRepetitions,


        /// <summary>
        /// These members have no display-name attribute, unlike most of the members above.
        /// </summary>
        Warmup,
        KneeUps,
        Buttkick,
        Sprint,
        LongRest,
        /// <summary>
        /// The trailing comma is allowed in C# enums and does not add a member.
        /// </summary>
        FullSpeed,
    }
}
