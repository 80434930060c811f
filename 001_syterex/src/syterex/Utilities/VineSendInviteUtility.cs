/*
 * Builds an invite text with a link to the user's id and to the app store, and hands it to the SMS
 * composer or to a mailto URI. A separate mailto URI opens a feedback mail.
 */
using System;
using System.Text;
using Windows.System;
using Microsoft.Phone.Tasks;
using valritec.Models;
using jallevo;
using jallevo.Resources;

namespace syterex.Utilities
{
    class VineSendInviteUtility
    {
        public static void SendTextMessageInvite()
        {
            var task = new SmsComposeTask
            {
                Body = GetInviteMessage(false),
            };
            task.Show();
        }

        private static string GetInviteMessage(bool isEmail)
        {
            var message = new StringBuilder();
            // For email the body sits inside a mailto URI, so each line also gets a
            // percent-encoded CRLF. SMS relies only on the newline that AppendLine adds.
            var newlineChars = isEmail ? "%0d%0a" : "";
            message.AppendLine(AppResources.FollowOnVine + newlineChars);
            message.AppendLine(VineConstants.GOTO_VINE_PREFIX + VineAuthData.UserId + newlineChars);
            message.AppendLine(newlineChars);
            message.AppendLine("____" + newlineChars);
            message.AppendLine(AppResources.GetItFromAppStore + newlineChars);
            message.AppendLine(VineConstants.GET_VINE_APP_URL);
            return message.ToString();
        }

        public static async void SendEmailInvite()
        {
            // The system passes the mailto URI to its mail handler. Control returns to the caller
            // at the first await.
            var uri = new Uri("mailto:?subject=" + AppResources.FollowOnVineEmailSubject + "&body=" + GetInviteMessage(true));

            // Launch the URI
            await Launcher.LaunchUriAsync(uri);
        }

        public static async void SendFeedback()
        {
            // The URI to launch
            const string mailbox = "feedback";
            var uri = new Uri("mailto:" + mailbox + "@company.example?subject=" + AppResources.Feedback);
            
            // Launch the URI
            await Launcher.LaunchUriAsync(uri);
        }
    }
}
