// Stand-in for the IDE: sites the package and serves the DTE (with its command events, the F1
// keyword context and a code model read from assemblies), the activity log and the menu command
// service. It reads the package's command table for the command names and runs typed commands.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Members = System.Collections.Generic.Dictionary<string, System.Func<object[], object>>;

namespace VisualStudio {
    public interface IDte : DTE, DTE2 {
    }

    public class Ide : IServiceProvider {
        const string StrCommandTable = "VSPackage.vsct";
        const string StrF1 = "F1";
        const string StrQuit = "quit";
        const string StrF1CommandSet = VSConstants.CMDSETID.StandardCommandSet97_string;
        const int F1CommandId = (int)VSConstants.VSStd97CmdID.F1Help;
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        readonly Dictionary<string, CommandID> commandNames = new Dictionary<string, CommandID>(StringComparer.OrdinalIgnoreCase);
        readonly List<Assembly> codeModelAssemblies;
        readonly TextWriter output;
        readonly OleMenuCommandService menuCommands;
        string[] keywords = new string[0];
        _dispCommandEvents_BeforeExecuteEventHandler beforeExecute;

        public Ide(string version, IEnumerable<string> codeModelAssemblyPaths, TextWriter output) {
            this.output = output;
            codeModelAssemblies = codeModelAssemblyPaths.Select(path => Assembly.LoadFrom(Path.GetFullPath(path))).ToList();
            menuCommands = new OleMenuCommandService(this);
            IDte dte = CreateDte(version);
            services[typeof(DTE)] = dte;
            services[typeof(SVsActivityLog)] = InteropProxy.Create<IVsActivityLog>(new Members {
                { "LogEntry", args => WriteLogEntry(args) }
            });
            services[typeof(IMenuCommandService)] = menuCommands;
        }
        public AsyncPackage Package { get; private set; }
        object WriteLogEntry(object[] args) {
            // Each entry is printed to the output at once and 0 (S_OK) is returned, where the
            // IDE's activity log writes entries to its log file instead.
            output.WriteLine("{0} {1}: {2}", (__ACTIVITYLOG_ENTRYTYPE)(uint)args[0], args[1], args[2]);
            return 0;
        }
        IDte CreateDte(string version) {
            CommandEvents commandEvents = InteropProxy.Create<CommandEvents>(new Members {
                { "add_BeforeExecute", args => beforeExecute += (_dispCommandEvents_BeforeExecuteEventHandler)args[0] },
                { "remove_BeforeExecute", args => beforeExecute -= (_dispCommandEvents_BeforeExecuteEventHandler)args[0] }
            });
            Events events = InteropProxy.Create<Events>(new Members {
                { "get_CommandEvents", args => commandEvents }
            });
            ContextAttribute keywordAttribute = InteropProxy.Create<ContextAttribute>(new Members {
                { "get_Name", args => "Keyword" },
                { "get_Values", args => keywords }
            });
            // Refresh and HighPriorityAttributes do nothing here, and the keywords come only from
            // the last typed F1 line, not from the editor's selection.
            ContextAttributes contextAttributes = InteropProxy.Create<ContextAttributes>(new Members {
                { "Refresh", args => null },
                { "get_HighPriorityAttributes", args => null },
                { "GetEnumerator", args => (keywords.Length > 0 ? new[] { keywordAttribute } : new ContextAttribute[0]).GetEnumerator() }
            });
            CodeModel codeModel = InteropProxy.Create<CodeModel>(new Members {
                { "CodeTypeFromFullName", args => FindCodeType((string)args[0]) }
            });
            Project project = InteropProxy.Create<Project>(new Members { { "get_CodeModel", args => codeModel } });
            ProjectItem projectItem = InteropProxy.Create<ProjectItem>(new Members { { "get_ContainingProject", args => project } });
            Document document = InteropProxy.Create<Document>(new Members { { "get_ProjectItem", args => projectItem } });
            return InteropProxy.Create<IDte>(new Members {
                { "get_Version", args => version },
                { "get_RegistryRoot", args => @"Software\Microsoft\VisualStudio\" + version },
                { "get_Events", args => events },
                { "get_ContextAttributes", args => contextAttributes },
                { "get_ActiveDocument", args => document }
            });
        }
        /// <summary>
        /// The code model knows the public types of the assemblies named on the command line.
        /// </summary>
        CodeType FindCodeType(string fullName) {
            foreach(Assembly assembly in codeModelAssemblies) {
                Type type = assembly.GetType(fullName, false);
                if(type == null)
                    continue;
                // Every found type is reported as either an enum or a class, while the IDE's code
                // model also gives kinds such as interface, struct and delegate.
                vsCMElement kind = type.IsEnum ? vsCMElement.vsCMElementEnum : vsCMElement.vsCMElementClass;
                return CodeTypeProxy.Create<CodeType>(assembly.Location, new Members {
                    { "get_FullName", args => type.FullName },
                    { "get_Kind", args => kind }
                });
            }
            return null;
        }
        /// <summary>
        /// Only the DTE, the activity log and the menu command service are registered, where the
        /// IDE serves many more. Any other type, such as the text manager VsServices asks for,
        /// gives null.
        /// </summary>
        public object GetService(Type serviceType) {
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
        void ReadCommandTable(string path) {
            XDocument table = XDocument.Load(path);
            XNamespace ns = table.Root.Name.Namespace;
            Dictionary<string, XElement> symbols = table.Descendants(ns + "GuidSymbol").ToDictionary(symbol => (string)symbol.Attribute("name"));
            foreach(XElement button in table.Descendants(ns + "Button")) {
                XElement guidSymbol = symbols[(string)button.Attribute("guid")];
                XElement idSymbol = guidSymbol.Elements(ns + "IDSymbol").First(symbol => (string)symbol.Attribute("name") == (string)button.Attribute("id"));
                int id = Convert.ToInt32((string)idSymbol.Attribute("value"), 16);
                string name = ((string)button.Descendants(ns + "CanonicalName").First()).TrimStart('.');
                commandNames[name] = new CommandID(new Guid((string)guidSymbol.Attribute("value")), id);
            }
        }
        /// <summary>
        /// Reads the command table beside the package, creates the package class and awaits its
        /// initialization.
        /// </summary>
        public void Load(Assembly packageAssembly) {
            ReadCommandTable(Path.Combine(Path.GetDirectoryName(packageAssembly.Location), StrCommandTable));
            Type packageType = packageAssembly.GetTypes().First(type => typeof(AsyncPackage).IsAssignableFrom(type) && !type.IsAbstract);
            Package = (AsyncPackage)Activator.CreateInstance(packageType);
            Package.SiteAsync(this).Wait();
        }
        /// <summary>
        /// Runs one typed command: "F1 keyword...", a command name with an optional argument, or
        /// "quit", which disposes the package and gives false.
        /// </summary>
        public bool Execute(string line) {
            string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            if(words.Length == 0)
                return true;
            string argument = words.Length > 1 ? words[1].Trim() : null;
            if(words[0] == StrQuit) {
                Package.Dispose();
                return false;
            }
            if(words[0] == StrF1) {
                keywords = argument == null ? new string[0] : argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                bool cancelDefault = false;
                if(beforeExecute != null)
                    beforeExecute(StrF1CommandSet, F1CommandId, null, null, ref cancelDefault);
                // Where the IDE would go on to show its own help unless cancelled, this only
                // prints the flag.
                output.WriteLine("IDE help cancelled: {0}", cancelDefault);
                return true;
            }
            CommandID commandId;
            MenuCommand command = null;
            if(commandNames.TryGetValue(words[0], out commandId))
                command = menuCommands.FindCommand(commandId);
            if(command == null) {
                output.WriteLine("Unknown command: {0}", words[0]);
                return true;
            }
            if(command.Enabled)
                command.Invoke(argument);
            output.WriteLine("{0}: Checked={1} Visible={2} Enabled={3}", words[0], command.Checked, command.Visible, command.Enabled);
            return true;
        }
    }
}
