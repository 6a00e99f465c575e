// Stand-in for the IDE's managed shell (Microsoft.VisualStudio.Shell.15.0): the menu command
// service and the command that takes an argument from the Command Window.
using System;
using System.ComponentModel.Design;

namespace Microsoft.VisualStudio.Shell {
    public class OleMenuCommandService : MenuCommandService {
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider) {
        }
    }

    public class OleMenuCommand : MenuCommand {
        readonly EventHandler invokeHandler;
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id) {
            this.invokeHandler = invokeHandler;
        }
        public string ParametersDescription { get; set; }
        /// <summary>
        /// Hands the argument to the handler as the InValue of its event arguments.
        /// </summary>
        public override void Invoke(object inArg) {
            if(invokeHandler != null)
                invokeHandler(this, new OleMenuCmdEventArgs(inArg));
        }
    }

    public class OleMenuCmdEventArgs : EventArgs {
        public OleMenuCmdEventArgs(object inValue) {
            InValue = inValue;
        }
        public object InValue { get; private set; }
    }
}
