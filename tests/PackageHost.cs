using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.Diagnostics;
using DevExpress.Menu.Package;
using Microsoft.Win32;
using VisualStudio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MenuPackage.Tests {
    class LogRecorder : ILogListener {
        readonly List<string> messages = new List<string>();
        public void SendMessage(LogLevel level, string message, params object[] args) {
            lock(messages)
                messages.Add(string.Format(message, args));
        }
        public void SendException(Exception exception) {
            SendMessage(LogLevel.Error, exception.Message);
        }
        public string[] Messages {
            get {
                lock(messages)
                    return messages.ToArray();
            }
        }
        /// <summary>
        /// The first message starting with the prefix, waited for while help is shown on a worker
        /// thread; null when none comes.
        /// </summary>
        public string WaitFor(string prefix) {
            for(int i = 0; i < 100; i++) {
                string message = Messages.FirstOrDefault(m => m.StartsWith(prefix));
                if(message != null)
                    return message;
                Thread.Sleep(50);
            }
            return null;
        }
    }

    /// <summary>
    /// The package loaded in the stand-in IDE, in this process, with the sample API in the code
    /// model and the Log recorded from before the load.
    /// </summary>
    class PackageHost : IDisposable {
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(PackageHost).Assembly.Location);
        public static readonly string SamplePath = Path.Combine(BinFolder, "DevExpress.Xpf.Sample.dll");
        readonly StringWriter output = new StringWriter();
        public PackageHost(string version = "17.0") {
            Log.AddLogListener(Recorder);
            Ide = new Ide(version, new[] { SamplePath }, output);
            Ide.Load(typeof(VSPackage).Assembly);
        }
        public Ide Ide { get; private set; }
        public LogRecorder Recorder { get; } = new LogRecorder();
        public VSPackage Package {
            get { return (VSPackage)Ide.Package; }
        }
        /// <summary>
        /// Runs a typed command and gives what the IDE printed for it.
        /// </summary>
        public string Run(string line) {
            output.GetStringBuilder().Clear();
            Ide.Execute(line);
            return output.ToString();
        }
        public void Dispose() {
            Ide.Execute("quit");
        }

        /// <summary>
        /// Sets a registry value (full key path) for the length of a test; null deletes it.
        /// </summary>
        public static IDisposable SetRegistryValue(string key, string name, string value) {
            RegistryKey hive = key.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
            string subKey = key.Substring(key.IndexOf('\\') + 1);
            Action<string> write = newValue => {
                using(RegistryKey regKey = hive.CreateSubKey(subKey)) {
                    if(newValue == null)
                        regKey.DeleteValue(name, false);
                    else
                        regKey.SetValue(name, newValue);
                    regKey.Flush();
                }
            };
            write(value);
            return new Cleanup(() => write(null));
        }

        /// <summary>
        /// Runs the stand-in IDE program on the package's own build output, as the README does, and
        /// gives all it printed.
        /// </summary>
        public static string RunIde(params string[] commands) {
            string root = BinFolder;
            while(!File.Exists(Path.Combine(root, "src", "MenuPackage.csproj")))
                root = Path.GetDirectoryName(root);
            string configuration = Path.GetFileName(Path.GetDirectoryName(BinFolder));
            string framework = Path.GetFileName(BinFolder);
            ProcessStartInfo start = new ProcessStartInfo("mono") {
                Arguments = string.Format("\"{0}\" \"{1}\"",
                    Path.Combine(root, "stubs", "VisualStudio", "bin", configuration, framework, "VisualStudio.exe"),
                    Path.Combine(root, "src", "bin", configuration, framework, "MenuPackage.dll")),
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using(Process ide = Process.Start(start)) {
                foreach(string command in commands)
                    ide.StandardInput.WriteLine(command);
                ide.StandardInput.Close();
                string output = ide.StandardOutput.ReadToEnd();
                Assert.True(ide.WaitForExit(60000));
                Assert.Equal(0, ide.ExitCode);
                return output;
            }
        }

        class Cleanup : IDisposable {
            readonly Action action;
            public Cleanup(Action action) {
                this.action = action;
            }
            public void Dispose() {
                action();
            }
        }
    }
}
