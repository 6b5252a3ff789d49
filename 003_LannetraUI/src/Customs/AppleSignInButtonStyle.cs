/*
 * Three Apple sign-in button styles, with fixed numeric values.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public enum AppleSignInButtonStyle
    {
        Black = 0,
        White = 1,
        WhiteOutline = 2
    }
}
