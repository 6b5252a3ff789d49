/*
 * Business error codes with explicit values 0 to 3; BusinessNotFound is the zero default.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum BusinessErrorCode
    {
        BusinessNotFound = 0,
        BusinessLicenseExpired = 1,
        BusinessLicenseExceeded = 2,
        BusinessHasNoTeams = 3,
    }
}
