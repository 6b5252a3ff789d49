/*
 * Twelve ranks from Beginner to Colossal; values 0 to 11 follow declaration order, so reordering
 * renumbers them.
 */
namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Niveaux du fit rank 
    /// </summary>
    public enum FitRank
    {
        Beginner,
        Casual,
        Regular,
        Experienced,
        Pro,
        Ambassador,
        Legend,
        SuperLegend,
        Intouchable,
        Monster,
        Monumental,
        Colossal
    }
}
