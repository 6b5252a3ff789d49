/*
 * Three platform values; Unknown is zero, so it is the default value.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum DevicePlatform
    {
        Unknown,
        iOS,
        Android
    }
}
