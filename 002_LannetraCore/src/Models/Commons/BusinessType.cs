/*
 * Kinds of business, with explicit values 0 to 12: sports variants, then school levels, then SSO.
 * Unknown is the zero default.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum BusinessType
    {
        Unknown = 0,
        Sports = 1,
        SportsFootball = 2,
        SportsRunning = 3,
        SportsBasketball = 4,
        SportsHockey = 5,
        SportsHandball = 6,
        SportsTennis = 7,
        School = 8,
        HighSchool = 9,
        HighSchoolBelgium = 10,
        HighSchoolFrance = 11,
        SSO = 12,
    }
}
