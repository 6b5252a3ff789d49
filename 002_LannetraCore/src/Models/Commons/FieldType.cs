/*
 * Four field kinds, each with an EnumDisplayName holding a French label; Indoor is zero, the
 * default.
 */
namespace Lannetra.Core.Models.Commons
{
    public enum FieldType
    {
        [EnumDisplayName(DisplayName = "Intérieur")]
        Indoor,
        [EnumDisplayName(DisplayName = "Extérieur")]
        Outdoor,
        [EnumDisplayName(DisplayName = "Importée")]
        Imported,
        [EnumDisplayName(DisplayName = "Encodée")]
        Encoded
    }
}
