/*
 * First step of sign-up: it takes a username and an optional profile photo, checks the name, saves
 * whatever the profile image shows to isolated storage and opens the second page with the trimmed
 * name in the query string. The typed name is kept in PhoneApplicationService state on every
 * navigation away, so returning to the page puts it back. A New navigation that finds that state
 * treats the flow as restarted. It then clears the name, the saved photo and the second page's
 * email, password and phone entries, so nothing from an earlier attempt carries over.
 */
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System;
using System.IO.IsolatedStorage;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using jallevo;
using jallevo.Resources;
using Windows.Foundation;
using Windows.Phone.Media.Capture;
using Windows.Storage;

namespace syterex
{
    public partial class VineSignupPage1 : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        private WriteableBitmap profileImg = null;
        public VineSignupPage1()
        {
            InitializeComponent();
            DataContext = new View_Models.VineProfilePageViewModel(true);
        }

        /// <summary>
        /// Enter in the username box runs the same validation and navigation as the OK button.
        /// </summary>
        private void Username_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                SignUpNext_Click(sender, e);
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            Username.Focus();
            base.OnNavigatedTo(e);
            
            if (PhoneApplicationService.Current.State.ContainsKey("Username"))
            {
                // New means the sign-up is being started over, so leftovers are cleared. Any other
                // mode, such as coming Back from page two, restores the typed name instead.
                if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
                {      
                    PhoneApplicationService.Current.State.Remove("Username");

                    using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        string USER_IMAGE_NAME = VineConstants.KEY_SIGNUPUSERIMAGE;
                        if (isolatedStorageFile.FileExists(USER_IMAGE_NAME))
                        {
                            isolatedStorageFile.DeleteFile(USER_IMAGE_NAME);
                        }

                        
                    }

                    // Page two writes Email, Password and Phone together when it is left, so the
                    // presence of Email decides whether the other two are removed.
                    if (PhoneApplicationService.Current.State.ContainsKey("Email"))
                    {
                        PhoneApplicationService.Current.State.Remove("Email");
                        PhoneApplicationService.Current.State.Remove("Password");
                        PhoneApplicationService.Current.State.Remove("Phone");
                    }
                }
                else
                {
                    try
                    {
                        // A missing or unreadable entry is swallowed by the empty catch, leaving
                        // the box as it was. The hint is hidden only when the restored text is
                        // non-empty.
                        Username.Text = PhoneApplicationService.Current.State["Username"].ToString(); 

                        UsernameHint.Opacity = (Username.Text.Length > 0) ? 0 : 1;
                    }
                    catch { }
                }

            }

            (this.ApplicationBar.Buttons[0] as ApplicationBarIconButton).Text = AppResources.Ok;
        } 

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // This is written on every exit, including the forward move to page two, so that
            // coming Back can refill the box.
            PhoneApplicationService.Current.State["Username"] = Username.Text;
            base.OnNavigatedFrom(e);
        }    

        private void Image_Tap(object sender, GestureEventArgs e)
        {
            var photoChooserTask = new PhotoChooserTask();
            photoChooserTask.Completed += new EventHandler<PhotoResult>(photoChooserTask_Completed);
            photoChooserTask.ShowCamera = true;
            photoChooserTask.PixelHeight = VineConstants.DEFAULT_AVATAR_PHOTO_HEIGHT;
            // The width is taken from the height constant too, so the chooser crops a square of
            // that size on each side.
            photoChooserTask.PixelWidth = VineConstants.DEFAULT_AVATAR_PHOTO_HEIGHT;
            
            
            photoChooserTask.Show();

        }
        

        void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            // A cancelled or empty result leaves the current image in place. A chosen photo only
            // changes what is displayed, and the file is written later by saveImage.
            if (e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
            {
                imgProfile.Source = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
            }
        }
        
        private void SignUpNext_Click(object sender, System.EventArgs e)
        {
            //Validation
            var validateUsernameRegex = new Regex(VineConstants.REGEX_VALIDATE_USERNAME);
            // The trimmed name must have at least 3 characters and match the regex. For example, "
            // ab " trims to "ab", which has length 2, so it is rejected before the regex is tried.
            if (Username.Text.Trim().Length < 3 || !validateUsernameRegex.IsMatch(Username.Text.Trim()))
            {
                MessageBox.Show(AppResources.UserNameErrorMsg, VineConstants.APP_NAME, MessageBoxButton.OK);
            }
            else
            {
                // The image is saved before navigating so that page two can find the file once the
                // account exists. The query value is the trimmed name, appended as is.
                saveImage();
                NavigationService.Navigate(new Uri(VineConstants.URL_VINE_SIGNUP_PAGE2 + "?" + VineConstants.KEY_VINEAUTHDATA_USERNAME + "=" + Username.Text.Trim(), UriKind.Relative));
            }
        }

        /// <summary>
        /// Renders whatever imgProfile displays at the time into a bitmap and writes it as a JPEG
        /// at quality 100 under the sign-up image key. Any earlier file is deleted first, so
        /// CreateFile always starts from an empty file.
        /// </summary>
        private void saveImage()
        {
            using (IsolatedStorageFile isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string USER_IMAGE_NAME = VineConstants.KEY_SIGNUPUSERIMAGE;
                if (isolatedStorageFile.FileExists(USER_IMAGE_NAME))
                {
                    isolatedStorageFile.DeleteFile(USER_IMAGE_NAME);
                }

                using (IsolatedStorageFileStream fileStream = isolatedStorageFile.CreateFile(USER_IMAGE_NAME))
                {
                    // An identity TranslateTransform renders the element at its own size with no
                    // offset.
                    var image = new WriteableBitmap(imgProfile, new System.Windows.Media.TranslateTransform());

                    image.SaveJpeg(fileStream, image.PixelWidth, image.PixelHeight, 0, 100);
                }
            }
        }

        #region Layout
        private void Tap_UsernameHintText(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Username.Focus();
        }

        private void Username_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The placeholder hint is visible only while the box is empty.
            if (Username.Text.Length > 0)
                UsernameHint.Opacity = 0;
            else
                UsernameHint.Opacity = 1;
        }
        #endregion
    }
}
