namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Types d'évenements qui correspondent aux Fit-Bonus
    /// </summary>
    public enum FitBonusEvent
    {
        /// <summary>
        /// Séance de la semaine terminée
        /// </summary>
        AllWeekSessionDone,

        /// <summary>
        /// Meilleur MAS
        /// </summary>
        BetterMAS,

        /// <summary>
        ///  Fit-Bonus quotidien calculé selon la dépense calorique
        /// en se basant sur le profil de l’utilisateur Excepté pour la course à pied et le vélo
        /// </summary>
        KCAL,

        /// <summary>
        /// Fit-Bonus quotidien calculés selon les pas sur une base de 5 000 pas par jour
        /// </summary>
        Step,

        /// <summary>
        /// 100 FIT par minutes
        /// </summary>
        RunningMinute,

        /// <summary>
        /// 66 FIT par minutes
        /// </summary>
        WalkingMinute,

        /// <summary>
        /// 150 FIT par tranche de 3 kms
        /// </summary>
        Cycling3Km,

        /// <summary>
        ///  200 FIT pour 10 000 pas (toute la journée)
        /// 300 FIT pour 15 000 pas (toute la journée)
        /// 400 FIT pour 20 000 pas (toute la journée) 
        /// </summary>
        Steps10K,

        /// <summary>
        /// 30 FIT par minutes
        /// </summary>
        EllipticalMinute,

        /// <summary>
        /// 400 FIT pour 20 000 pas (toute la journée) 
        /// </summary>
        Steps20K,

        /// <summary>
        /// Plus que jamais, le Fit landing rapporte des fits gratuits ! 
        ///En plus des 500 fits déjà actuels bonus à chaque connexion, 
        ///complétez minimum 3500 pas par jour sur votre fit landing et
        ///recevez le bonus par palier supplémentaire.
        /// </summary>
        Steps3500
    }
}
