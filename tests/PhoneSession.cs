using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// The app started by the phone host in its own process, as the README's start command does,
    /// with its own store (a fresh phone unless a store folder is given again).
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        private readonly Process _process;

        public PhoneSession(string store = null, Uri server = null, string startUri = null)
        {
            Store = store ?? Directory.CreateTempSubdirectory("phone-").FullName;
            var host = Path.Combine(AppContext.BaseDirectory.Replace(Path.Combine("tests", "bin"), Path.Combine("stubs", "PhoneHost", "bin")), "PhoneHost.dll");
            var start = new ProcessStartInfo("dotnet", "\"" + host + "\"" + (startUri == null ? "" : " --uri \"" + startUri + "\""))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            start.Environment["XDG_DATA_HOME"] = Store;
            if (server != null)
                start.Environment["SERVICES_SERVER"] = server.ToString();
            _process = Process.Start(start);
            Screen = ReadToPrompt();
        }

        /// <summary>The folder of the phone's store, to start the app again on the same phone.</summary>
        public string Store { get; private set; }

        /// <summary>What the host printed last: the page, or a message box waiting for its answer.</summary>
        public string Screen { get; private set; }

        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            return Screen = ReadToPrompt();
        }

        /// <summary>Looks at the screen again until it shows the text (replies from the network may take a moment).</summary>
        public string WaitFor(string text)
        {
            return WaitFor(screen => screen.Contains(text), "show \"" + text + "\"");
        }

        /// <summary>Looks at the screen again until the condition holds of it.</summary>
        public string WaitFor(Func<string, bool> condition, string what)
        {
            var end = DateTime.UtcNow.AddSeconds(30);
            while (!condition(Screen))
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The screen did not " + what + ":\n" + Screen);
                Do("show");
            }
            return Screen;
        }

        private string ReadToPrompt()
        {
            var text = new StringBuilder();
            while (true)
            {
                var line = _process.StandardOutput.ReadLine();
                if (line == null || line == ">")
                    return text.ToString();
                text.AppendLine(line);
                if (line == "?")
                    return text.ToString().TrimEnd();
            }
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.StandardInput.WriteLine("quit");
                if (!_process.WaitForExit(10000))
                    _process.Kill();
            }
            _process.Dispose();
        }
    }
}
