/*
 * Internal class with no members, deriving only from object.
 */
namespace Lannetra.UI.Effects
{
    class DropShadowEffect
    {
    }
}
