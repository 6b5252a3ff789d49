/*
 * Three retribution kinds; None is zero and thus the default value.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum RetributionType
    {
        None,
        Percentage,
        Amount
    }
}
