/*
 * Five moods declared from Disgusted to Happy, each tagged with a French display label; their
 * values 0 to 4 rise in that order.
 */
namespace Lannetra.Core.Models.Commons
{
    /// <summary>
    /// Enumeration des humeurs de l'utilisateur
    /// </summary>
    public enum Mood
    {
        [EnumDisplayName(DisplayName = "Dégouté")]
        Disgusted,
        [EnumDisplayName(DisplayName = "Déçu")]
        Disappointed,
        [EnumDisplayName(DisplayName = "Satisfait")]
        Satisfied,
        [EnumDisplayName(DisplayName = "Content")]
        Content,
        [EnumDisplayName(DisplayName = "Heureux")]
        Happy
    }
}
