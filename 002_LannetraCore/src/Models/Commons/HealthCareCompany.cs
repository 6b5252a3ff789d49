/*
 * Lists twenty-four members, and the EnumDisplayName text of each is identical to that member's
 * own identifier, so looking up the attribute returns the same string as the name. Values run from
 * 0 to 23 in declaration order, and members sharing a name prefix are kept together. Because
 * values are positional, inserting a member anywhere but the end renumbers every later one.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum HealthCareCompany
    {
        /// <summary>
        /// The first member has value zero, so a field of this type that was never set holds it.
        /// </summary>
        [EnumDisplayName(DisplayName = "HRRailCare")]
        HRRailCare,

        [EnumDisplayName(DisplayName = "LaMutualiteNeutre")]
        LaMutualiteNeutre,

        [EnumDisplayName(DisplayName = "MutualiaMutualiteNeutre")]
        MutualiaMutualiteNeutre,

        [EnumDisplayName(DisplayName = "MutualiteChretienneBrabantWallon")]
        MutualiteChretienneBrabantWallon,

        [EnumDisplayName(DisplayName = "MutualiteChretienneBruxellesSaintMichel")]
        MutualiteChretienneBruxellesSaintMichel,

        [EnumDisplayName(DisplayName = "MutualiteChretienneHainautOriental")]
        MutualiteChretienneHainautOriental,

        [EnumDisplayName(DisplayName = "MutualiteChretienneHainautPicardie")]
        MutualiteChretienneHainautPicardie,

        [EnumDisplayName(DisplayName = "MutualiteChretienneLiege")]
        MutualiteChretienneLiege,

        [EnumDisplayName(DisplayName = "MutualiteChretienneProvinceDeNamur")]
        MutualiteChretienneProvinceDeNamur,

        [EnumDisplayName(DisplayName = "MutualiteChretienneProvinceDuLuxembourg")]
        MutualiteChretienneProvinceDuLuxembourg,

        [EnumDisplayName(DisplayName = "MutualiteChretienneVerviersEupen")]
        MutualiteChretienneVerviersEupen,

        /// <summary>
        /// Its display name repeats the abbreviated identifier letter for letter.
        /// </summary>
        [EnumDisplayName(DisplayName = "MutualiteLiberaleBCBWHOBF")]
        MutualiteLiberaleBCBWHOBF,

        [EnumDisplayName(DisplayName = "MutualiteLiberaleHainautNamur")]
        MutualiteLiberaleHainautNamur,

        [EnumDisplayName(DisplayName = "MutualiteLiberaleLiege")]
        MutualiteLiberaleLiege,

        [EnumDisplayName(DisplayName = "MutualiteLiberaleLuxembourg")]
        MutualiteLiberaleLuxembourg,

        [EnumDisplayName(DisplayName = "Partenamut")]
        Partenamut,

        [EnumDisplayName(DisplayName = "SolidarisBrabantWallon")]
        SolidarisBrabantWallon,

        [EnumDisplayName(DisplayName = "SolidarisBruxelles")]
        SolidarisBruxelles,

        [EnumDisplayName(DisplayName = "SolidarisCentreCharleroiSoignies")]
        SolidarisCentreCharleroiSoignies,

        [EnumDisplayName(DisplayName = "SolidarisLiege")]
        SolidarisLiege,

        [EnumDisplayName(DisplayName = "SolidarisMonsWalloniePicarde")]
        SolidarisMonsWalloniePicarde,

        [EnumDisplayName(DisplayName = "SolidarisProvinceDeLuxembourg")]
        SolidarisProvinceDeLuxembourg,

        [EnumDisplayName(DisplayName = "SolidarisProvinceDeNamur")]
        SolidarisProvinceDeNamur,

        /// <summary>
        /// The trailing comma is legal C#, so a new member can be appended below without editing
        /// this line.
        /// </summary>
        [EnumDisplayName(DisplayName = "SymbioMutualiteNeutre")]
        SymbioMutualiteNeutre,
    }
}
