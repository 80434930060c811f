using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Newtonsoft.Json;
using Hammock.Authentication.OAuth;
using Hammock;
using Hammock.Web;
using Hammock.Serialization;
using System.Web;
using System.Net.Http;

namespace windows_phone.Social
{
	//	Delegates
	public delegate void NoPerimissionsPrompt();
	/// <summary>
	/// The user is passed as dynamic, so member names are resolved only at run time.
	/// </summary>
	public delegate void GetUserCallback(dynamic user);

    /// <summary>
    /// Enum names become prefixes of stored settings keys, so renaming a member loses its saved
    /// values.
    /// </summary>
    public enum SocialMediaPlatform
    {
        Twitter,
        Facebook
    }

}
