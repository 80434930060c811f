// Stand-in of the phone itself (not a phone): the console that starts the app and takes the user's commands.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Phone.Controls;

namespace PhoneHost
{
    public static class Program
    {
        private const string Help = "commands: show | tap NAME[#N] | pull NAME | scroll NAME | type NAME TEXT | enter NAME | appbar TEXT-OR-INDEX | press NAME [X Y] | hold NAME | release NAME | wait SECONDS | answer left|right | photo PATH|cancel | contact NUMBER NAME | submit NAME=VALUE&... | back | tiles | agent | quit";

        public static int Main(string[] args)
        {
            var phone = new Phone();
            phone.AnswerMessage = AskMessage;
            var uri = args.Length == 2 && args[0] == "--uri" ? args[1] : null;
            try
            {
                phone.Start(uri);
                Console.WriteLine(phone.Describe());
                while (true)
                {
                    Console.WriteLine(">");
                    var line = Console.ReadLine();
                    if (line == null || line.Trim() == "quit")
                        break;
                    var words = line.Trim().Split(new[] { ' ' }, 3);
                    try
                    {
                        if (!Run(phone, words))
                            return 0;
                    }
                    catch (ArgumentException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    catch (InvalidOperationException ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                    Console.WriteLine(phone.Describe());
                }
                Microsoft.Phone.Shell.PhoneApplicationService.Current.RaiseClosing();
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("the app stopped: " + ex);
                return 1;
            }
        }

        /// <summary>One command; false when the app was left.</summary>
        private static bool Run(Phone phone, string[] words)
        {
            if (phone.OnStart && new[] { "tap", "type", "enter", "appbar", "answer", "photo", "submit" }.Contains(words[0]))
                throw new InvalidOperationException("The start screen is shown; back returns to the app.");
            switch (words[0])
            {
                case "show":
                    phone.Settle();
                    break;
                case "tap":
                    phone.Tap(String.Join(" ", words.Skip(1)));
                    break;
                case "pull":
                case "scroll":
                    phone.Scroll(words[1], words[0] == "pull");
                    break;
                case "type":
                    phone.Type(words[1], words.Length > 2 ? words[2] : "");
                    break;
                case "enter":
                    phone.PressKey(words[1], Key.Enter);
                    break;
                case "appbar":
                    phone.PressAppBar(String.Join(" ", words.Skip(1)));
                    break;
                case "press":
                    var at = words.Length > 2 ? words[2].Split(' ') : new[] { "0", "0" };
                    phone.Press(words[1], new Point(double.Parse(at[0], CultureInfo.InvariantCulture), double.Parse(at[1], CultureInfo.InvariantCulture)));
                    break;
                case "hold":
                    phone.Hold(words[1]);
                    break;
                case "release":
                    phone.Release(words[1]);
                    break;
                case "wait":
                    phone.Wait(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture)));
                    break;
                case "answer":
                    phone.AnswerBox(words[1] == "left" ? CustomMessageBoxResult.LeftButton : CustomMessageBoxResult.RightButton);
                    break;
                case "photo":
                    phone.ChoosePhoto(words[1] == "cancel" ? null : String.Join(" ", words.Skip(1)));
                    break;
                case "submit":
                    phone.Submit(String.Join(" ", words.Skip(1)));
                    break;
                case "contact":
                    phone.AddContact(words.Length > 2 ? words[2] : words[1], words[1]);
                    break;
                case "back":
                    return phone.Back();
                case "tiles":
                    Console.WriteLine(phone.Tiles());
                    break;
                case "agent":
                    Console.WriteLine(phone.RunAgent());
                    break;
                default:
                    Console.WriteLine(Help);
                    break;
            }
            return true;
        }

        /// <summary>A modal message box waits for the user's answer on the console.</summary>
        private static MessageBoxResult AskMessage(string text, string caption, MessageBoxButton button)
        {
            Console.WriteLine("message box: " + caption + ": " + text + (button == MessageBoxButton.OKCancel ? " [ok] [cancel]" : " [ok]"));
            Console.WriteLine("?");
            var answer = Console.ReadLine();
            return answer != null && answer.Trim() == "cancel" && button == MessageBoxButton.OKCancel ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }
}
