// Stand-in for the IDE: loads the package from the path on its command line and runs the commands
// typed on standard input.
//   mono VisualStudio.exe [--version 17.0] [--code-model Assembly.dll]... Package.dll
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace VisualStudio {
    static class Program {
        const string StrQuit = "quit";
        static int Main(string[] args) {
            string version = "17.0";
            string packagePath = null;
            List<string> codeModelAssemblies = new List<string>();
            for(int i = 0; i < args.Length; i++) {
                if(args[i] == "--version" && i + 1 < args.Length)
                    version = args[++i];
                else if(args[i] == "--code-model" && i + 1 < args.Length)
                    codeModelAssemblies.Add(args[++i]);
                else
                    packagePath = args[i];
            }
            if(packagePath == null) {
                Console.Error.WriteLine("usage: VisualStudio.exe [--version 17.0] [--code-model Assembly.dll]... Package.dll");
                return 2;
            }
            Ide ide = new Ide(version, codeModelAssemblies, Console.Out);
            ide.Load(Assembly.LoadFrom(Path.GetFullPath(packagePath)));
            while(ide.Execute(Console.ReadLine() ?? StrQuit)) {
            }
            return 0;
        }
    }
}
