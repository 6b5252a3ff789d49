/*
 * Eight terrain kinds; Unknown is zero, the default for unset values.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum TerrainType
    {
        Unknown,
        Road,
        Clay,
        Forest,
        Grass,
        Sand,
        Mud,
        SyntheticTrack
    }
}
