/*
 * Declares the providers a help command handler is given: access to the DTE object, help URL
 * lookup, an online-help check, browser launch, and a Blazor context query. Each one can be
 * replaced separately.
 */
namespace DevExpress.HelpAssist {
    public interface IBlazorContextInfoProvider {
        bool IsPossibleDxBlazorContext(HelpContext context);
        System.Threading.Tasks.Task<BlazorContextInfo> GetActiveTypeNameAsync();
    }
    public interface IBrowserStart {
        void Start(string url);
    }
    public interface IEnvDTEProvider {
        EnvDTE80.DTE2 GetDTEObject();
    }
    public interface IHelpUrlProvider {
        string GetHelpUrl(EnvDTE80.DTE2 dte, HelpContext context);
    }
    public interface IVSOnlineHelpCheck {
        bool CanUseOnlineHelp(EnvDTE80.DTE2 dte);
    }
}
