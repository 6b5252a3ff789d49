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

            ButtonStyle = AppleSignInButtonStyle.Black;
        }

        AppleSignInButtonStyle _buttonStyle;

        /// <summary>
        /// Setting this restyles the button, so a style given in markup or an initializer applies.
        /// </summary>
        public AppleSignInButtonStyle ButtonStyle
        {
            get => _buttonStyle;
            set
            {
                _buttonStyle = value;
                switch (value)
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
        }

        private void AppleSignInButton_Clicked(object sender, EventArgs e)
        {
            // The base button has already executed Command before raising Clicked.
            SignIn?.Invoke(sender, e);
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
            // Both steps of a click, so calling this manually behaves like pressing the button.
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
