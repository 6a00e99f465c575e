/*
 * Runs typed commands through PackageHost against the loaded package and checks both what the IDE
 * printed and what the Log recorder caught. F1 on an API name from the sample assembly should
 * yield a help URL, while other keywords, an empty F1 or either registry switch leave F1 to the
 * IDE. Help is shown on a worker thread, so URL checks go through Recorder.WaitFor and never read
 * Messages straight after Run. The component markup case swaps the handler's Blazor context before
 * pressing F1.
 */
using System.Threading.Tasks;
using DevExpress.HelpAssist;
using Xunit;

namespace MenuPackage.Tests {
    public class HelpTests {
        const string StrHelpUrl = "Help url: https://";

        /// <summary>
        /// The paths show how members map to addresses: the Resize overload carries its parameter
        /// types joined by '-', and "#ctor" becomes "-ctor". The WPF segment is the one expected
        /// for the sample assembly that PackageHost puts in the code model.
        /// </summary>
        [Theory]
        [InlineData("DevExpress.Sample.Widget", "/WPF/DevExpress.Sample.Widget?")]
        [InlineData("DevExpress.Sample.Widget.Resize", "/WPF/DevExpress.Sample.Widget.Resize(System.Int32-System.String)?")]
        [InlineData("DevExpress.Sample.Widget.#ctor", "/WPF/DevExpress.Sample.Widget.-ctor?")]
        [InlineData("DevExpress.Sample.WidgetKind.Framed", "/WPF/DevExpress.Sample.WidgetKind.Framed?")]
        public void F1OnAnApiNameShowsItsHelpAddress(string keyword, string path) {
            using(PackageHost host = new PackageHost()) {
                host.Run("F1 " + keyword);
                // WaitFor polls 100 times at 50 ms, so about 5 seconds, and gives null if no URL
                // message arrives, which fails the check.
                Assert.Contains(path, host.Recorder.WaitFor(StrHelpUrl));
                Assert.Contains("Event: HandleF1Help", host.Recorder.Messages);
            }
        }

        /// <summary>
        /// System.String is not an API the package serves, and a bare F1 has no keyword at all.
        /// </summary>
        [Theory]
        [InlineData("F1 System.String")]
        [InlineData("F1")]
        public void F1WithoutAnApiNameIsLeftToTheIde(string command) {
            using(PackageHost host = new PackageHost()) {
                // Trim drops the line break the IDE writes after its own line.
                Assert.Equal("IDE help cancelled: False", host.Run(command).Trim());
                Assert.DoesNotContain(host.Recorder.Messages, message => message.StartsWith(StrHelpUrl));
            }
        }

        [Fact]
        public void AStartedHelpHandlerStopsTheOneRunningBefore() {
            using(PackageHost host = new PackageHost()) {
                // A second start follows the one made at load, so exactly one URL message proves
                // that the earlier handler stopped answering F1.
                host.Package.StartHelpCommandHandler();
                host.Run("F1 DevExpress.Sample.Widget");
                Assert.Single(host.Recorder.Messages, message => message.StartsWith(StrHelpUrl));
            }
        }

        [Fact]
        public void HelpCommandShowsHelpForItsArgument() {
            using(PackageHost host = new PackageHost()) {
                host.Run("Help.ShowOnlineHelp DevExpress.Sample.WidgetKind");
                Assert.Contains("/WPF/DevExpress.Sample.WidgetKind?", host.Recorder.WaitFor(StrHelpUrl));
            }
        }

        /// <summary>
        /// One row covers the package's own switch to disable its handler, the other the IDE's
        /// setting that turns online help off.
        /// </summary>
        [Theory]
        [InlineData(@"HKEY_CURRENT_USER\SOFTWARE\DevExpress\Help", "DisableHelpHandler", "true")]
        [InlineData(@"HKEY_CURRENT_USER\Software\Microsoft\VisualStudio\17.0\Help", "UseOnlineHelp", "0")]
        public void RegistrySettingsLeaveF1ToTheIde(string key, string name, string value) {
            // The registry using comes first so the value exists before the package loads, and it
            // is deleted only after the host has quit.
            using(PackageHost.SetRegistryValue(key, name, value))
            using(PackageHost host = new PackageHost()) {
                Assert.Equal("IDE help cancelled: False", host.Run("F1 DevExpress.Sample.Widget").Trim());
                Assert.DoesNotContain(host.Recorder.Messages, message => message.StartsWith(StrHelpUrl));
            }
        }

        /// <summary>
        /// The editor's Quick Info, which does not run here, as the component markup gives it.
        /// </summary>
        class QuickInfoStandIn : IBlazorContextInfoProvider {
            /// <summary>
            /// The resolver given to the provider returns null for every type; it is only used for
            /// the markup context check.
            /// </summary>
            readonly DefaultBlazorContextInfoProvider provider = new DefaultBlazorContextInfoProvider(type => null);
            public BlazorContextInfo Info { get; set; }
            public bool IsPossibleDxBlazorContext(HelpContext context) {
                return provider.IsPossibleDxBlazorContext(context);
            }
            /// <summary>
            /// Gives the test's Info at once, in place of asking an editor.
            /// </summary>
            public Task<BlazorContextInfo> GetActiveTypeNameAsync() {
                return Task.FromResult(Info);
            }
        }

        [Theory]
        [InlineData("DevExpress.Blazor.DxGrid<T>", null, "/Blazor/DevExpress.Blazor.DxGrid`1?")]
        [InlineData("IEnumerable<object> DevExpress.Blazor.DxGrid", "Data", "/Blazor/DevExpress.Blazor.DxGrid.Data?")]
        public void F1InComponentMarkupShowsHelpForTheComponent(string typeName, string propName, string path) {
            using(PackageHost host = new PackageHost()) {
                // IsTypeName holds only when no property is named, so the second row asks for the
                // Data property.
                BlazorContextInfo info = new BlazorContextInfo() { TypeName = typeName, PropName = propName, IsTypeName = propName == null };
                host.Package.GetHelpCommandHandler().BlazorContext = new QuickInfoStandIn() { Info = info };
                // "True" means the package took this F1 from the IDE; the URL itself is then
                // awaited from the log.
                Assert.Equal("IDE help cancelled: True", host.Run("F1 vs.htmldesigner.html DxGrid").Trim());
                Assert.Contains(path, host.Recorder.WaitFor(StrHelpUrl));
            }
        }
    }
}
