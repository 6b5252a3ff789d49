/*
 * Two session kinds; INDOOR is zero and thus the default value.
 */
namespace Lannetra.Core.Models.SessionActivity
{
    public enum ActivitySessionTypeEnum
    {
        INDOOR,
        OUTDOOR
    }
}
