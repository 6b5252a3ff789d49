/*
 * Seventeen subscription kinds numbered 0 to 16 in declaration order; most carry an
 * EnumDisplayName holding either a key-like string or a literal label.
 */
namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Enumération des types d'abonnement
    /// </summary>
    public enum SubscriptionType
    {
        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_trial15days")]
        Trial15Days,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_trial1month")]
        Trial1Month,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_trial6month")]
        Trial6Month,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_trial12month")]
        Trial12Month,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_runningRecurring3Month")]
        RunningRecurring3Month,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_runningRecurring6Month")]
        RunningRecurring6Month,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_runningRecurring12Month")]
        RunningRecurring12Month,

        /// <summary>
        /// This member and the next two have no EnumDisplayName attribute, unlike their neighbors.
        /// </summary>
        RunningOneTimeFiveTen,

        RunningOneTimeHalfMarathon,

        RunningOneTimeMarathon,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_runningOneTime20KmBrussels2016")]
        RunningOneTime20KmBrussels2016,

        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_easy")]
        Easy,

        [EnumDisplayName(DisplayName = "Premium Base")]
        SmartMonthly,

        [EnumDisplayName(DisplayName = "Premium Pro Plus")]
        SmartYearly,

        /// <summary>
        /// Declared after SmartYearly, so its value is 14 rather than beside the other trials;
        /// moving it would renumber later members.
        /// </summary>
        [EnumDisplayName(DisplayName = "web_enums_subscriptiontype_trial3month")]
        Trial3Month,

        /// <summary>
        /// This member and FamilyYearly share the display name Family, so the label alone cannot
        /// tell them apart.
        /// </summary>
        [EnumDisplayName(DisplayName = "Family")]
        FamilyMonthly,

        [EnumDisplayName(DisplayName = "Family")]
        FamilyYearly
    }
}
