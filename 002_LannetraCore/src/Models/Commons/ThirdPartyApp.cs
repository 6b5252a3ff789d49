/*
 * Holds a single member, which is therefore also the zero default value.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum ThirdPartyApp
    {
        Fitbit
    }
}
