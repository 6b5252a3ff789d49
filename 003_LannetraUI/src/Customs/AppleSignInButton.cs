using Lannetra.Core.Resources;
using System;
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    /// <summary>
    ///  Represents an Apple Sign In button.
    ///  Just implements the 'Sign in with Apple' part of it.
    /// </summary>
    public class AppleSignInButton : Button
    {
        public AppleSignInButton()
        {
            // subscribe to the Clicked event so we can perform the sign in actual right when the button is click, instead of just subscribing to the Clicked on the page.
            Clicked += AppleSignInButton_Clicked;

            // Set the defaults.
            Text = Strings.auth_apple;
            BorderWidth = 1;

            // ButtonStyle is read once, while the constructor runs, so the colors reflect its
            // value at that point.
            switch (ButtonStyle)
            {
                case AppleSignInButtonStyle.Black:
                    {
                        BackgroundColor = Color.Black;
                        TextColor = Color.White;
                        BorderColor = Color.Black;
                        break;
                    }
                case AppleSignInButtonStyle.White:
                    {
                        BackgroundColor = Color.White;
                        TextColor = Color.Black;
                        BorderColor = Color.White;
                        break;
                    }
                case AppleSignInButtonStyle.WhiteOutline:
                    {
                        BackgroundColor = Color.White;
                        TextColor = Color.Black;
                        BorderColor = Color.Black;
                        break;
                    }
            }
        }

        /// <summary>
        /// Changing this after construction does not restyle the button.
        /// </summary>
        public AppleSignInButtonStyle ButtonStyle { get; set; }

        private void AppleSignInButton_Clicked(object sender, EventArgs e)
        {
            // SignIn handlers run before Command, and both are skipped when nothing is attached.
            SignIn?.Invoke(sender, e);

            Command?.Execute(CommandParameter);
        }

        /// <summary>
        /// Occurs when request a login by the end user
        /// </summary>
        public event EventHandler SignIn;

        /// <summary>
        /// Invokes the <see cref="SignIn"/> event manually
        /// </summary>
        public void InvokeSignInEvent(object sender, EventArgs e)
        {
            // Same order as a click, so calling this manually behaves like pressing the button.
            SignIn?.Invoke(sender, e);

            Command?.Execute(CommandParameter);
        }

        /// <summary>
        /// Unsubscribes the event handlers.
        /// </summary>
        public void Dispose()
        {
            // unsubscribe from the Clicked event that we subscribe to on the constructor
            Clicked -= AppleSignInButton_Clicked;
        }
    }
}
