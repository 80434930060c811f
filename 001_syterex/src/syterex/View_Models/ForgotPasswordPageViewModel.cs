/*
 * Holds the email address typed on a forgot-password page and the visibility of a password hint.
 * Each setter raises a change on every assignment so that bindings refresh.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace syterex.View_Models
{
    class ForgotPasswordPageViewModel : ViewModelBase
    {
        private string _emailAddress = "";
        public string EmailAddress
        {
            get
            {
                return this._emailAddress;
            }

            set
            {
                this._emailAddress = value;
                RaisePropertyChanged("EmailAddress");
            }
        }

        /// <summary>
        /// Defaults to Visibility.Visible, the enum's zero value, so the hint shows until
        /// hidePasswordHintText runs.
        /// </summary>
        private Visibility _passwordHintTextVisibility;
        public Visibility PasswordHintTextVisibility
        {
            get
            {
                return this._passwordHintTextVisibility;
            }

            set
            {
                this._passwordHintTextVisibility = value;
                RaisePropertyChanged("PasswordHintTextVisibility");
            }
        }

        public ForgotPasswordPageViewModel()
        {
        }

        /// <summary>
        /// Goes through the property setter so the Collapsed value reaches bindings.
        /// </summary>
        internal void hidePasswordHintText()
        {
            this.PasswordHintTextVisibility = Visibility.Collapsed;
        }
    }
}
