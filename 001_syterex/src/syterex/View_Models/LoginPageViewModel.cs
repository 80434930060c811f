/*
 * Holds the login screen's state for data binding: the name, password, phone number, busy and
 * Twitter-login flags, and the visibility of a password hint. Each setter stores the value and
 * then raises PropertyChanged with the property's name, so bound controls refresh. The
 * notification fires on every set, even when the value is unchanged.
 */
using GalaSoft.MvvmLight;
using System.Windows;

namespace syterex.View_Models {
    class LoginPageViewModel : ViewModelBase {

        #region Automatic Properties

        /// <summary>
        /// Text fields start as empty strings rather than null, so bindings and readers see ""
        /// before any input.
        /// </summary>
        private string _loginName = "";
        private string _password = "";
        private string _phoneNumber = "";
        private bool _isBusy = false;
        private bool _isTwitterLogin = false;
        /// <summary>
        /// Not initialized, so it holds the enum's default, Visible, until a setter or
        /// hidePasswordHintText changes it.
        /// </summary>
        private Visibility _passwordHintTextVisibility;

        #endregion

        #region Simple Properties

        public bool IsBusy {
            get { return _isBusy; }
            set {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string LoginName {
            get { return _loginName; }
            set {
                _loginName = value;
                RaisePropertyChanged("LoginName");
            }
        }

        public string Password {
            get { return _password; }
            set {
                _password = value;
                RaisePropertyChanged("Password");
            }
        }

        public string PhoneNumber {
            get { return _phoneNumber; }
            set {
                _phoneNumber = value;
                RaisePropertyChanged("PhoneNumber");
            }
        }

        public bool IsTwitterLogin {
            get { return _isTwitterLogin; }
            set {
                _isTwitterLogin = value;
                RaisePropertyChanged("IsTwitterLogin");
            }
        }

        public Visibility PasswordHintTextVisibility {
            get { return _passwordHintTextVisibility; }
            set {
                _passwordHintTextVisibility = value;
                RaisePropertyChanged("PasswordHintTextVisibility");
            }
        }

        #endregion

        #region Simple Methods

        /// <summary>
        /// Goes through the property setter rather than the field, so the bound hint is notified
        /// and collapses.
        /// </summary>
        internal void hidePasswordHintText() {
            PasswordHintTextVisibility = Visibility.Collapsed;
        }

        #endregion
    }
}
