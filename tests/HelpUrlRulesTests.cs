/*
 * Tests HelpUrlBuilder and TypeName directly, with no IDE. Contexts are built from name and value
 * pairs, and ResolutionStandIn gives one fixed ElementTypeInfo for every name while counting how
 * often it was asked.
 */
using System.Collections.Generic;
using System.Linq;
using DevExpress.HelpAssist;
using DevExpress.HelpAssist.TypeResolution;
using Xunit;

namespace MenuPackage.Tests {
    public class HelpUrlRulesTests {
        class ResolutionStandIn : IHelpTypeResolutionService {
            /// <summary>
            /// Info stays null unless a test sets it, so a lookup then finds no assembly file.
            /// </summary>
            public ElementTypeInfo Info { get; set; }
            public int Calls { get; private set; }
            public ElementTypeInfo ResolveElementTypeByFullName(string fullName) {
                Calls++;
                return Info;
            }
        }

        /// <summary>
        /// Arguments alternate between an attribute name and its single value, so an odd count
        /// would read past the array.
        /// </summary>
        static HelpContext CreateContext(params string[] nameValuePairs) {
            HelpContext context = new HelpContext();
            for(int i = 0; i < nameValuePairs.Length; i += 2) {
                HelpContextAttribute attribute = new HelpContextAttribute() { Name = nameValuePairs[i] };
                attribute.AddValues(new[] { nameValuePairs[i + 1] });
                context.AddAttribute(attribute);
            }
            return context;
        }

        /// <summary>
        /// Without a location only the keyword's namespace decides, giving XtraReports or
        /// WindowsForms. DevExpress.Data.Filter gets XtraReports only from an XtraReports assembly
        /// file, gets no URL from the Data assembly, and System.String never gets one.
        /// </summary>
        [Theory]
        [InlineData("DevExpress.XtraReports.UI.XtraReport", null, "/XtraReports/DevExpress.XtraReports.UI.XtraReport?")]
        [InlineData("DevExpress.XtraGrid.GridControl", null, "/WindowsForms/DevExpress.XtraGrid.GridControl?")]
        [InlineData("DevExpress.Data.Filter", "/lib/DevExpress.XtraReports.v1.dll", "/XtraReports/DevExpress.Data.Filter?")]
        [InlineData("DevExpress.Data.Filter", "/lib/DevExpress.Data.v1.dll", null)]
        [InlineData("System.String", null, null)]
        public void TechnologyComesFromTheAssemblyFileThenTheKeyword(string keyword, string location, string path) {
            ResolutionStandIn resolution = new ResolutionStandIn();
            if(location != null)
                resolution.Info = new ElementTypeInfo() { ExternalLocation = location };
            string url = new HelpUrlBuilder(resolution).GetHelpUrl(CreateContext("Keyword", keyword));
            if(path == null)
                Assert.Null(url);
            else
                Assert.Contains(path, url);
        }

        [Fact]
        public void HelpKeywordNamesTechnologyAndElementTypeAndComesFirst() {
            ResolutionStandIn resolution = new ResolutionStandIn();
            // The DXHelpKeyword value holds the name, '#' and the technology, then the element
            // kind, all split by ';'.
            HelpContext context = CreateContext("Keyword", "DevExpress.XtraGrid.GridControl", "DXHelpKeyword", "DevExpress.Data.Column`1;#WPF;Type");
            // WPF wins over the WindowsForms that the Keyword alone would give, and the backtick
            // of Column`1 becomes '-' in the path.
            Assert.Contains("/WPF/DevExpress.Data.Column-1?", new HelpUrlBuilder(resolution).GetHelpUrl(context));
            // Zero calls shows that an explicit help keyword needs no type resolution.
            Assert.Equal(0, resolution.Calls);
        }

        [Fact]
        public void TypeNameParsesArgumentsAndNameLists() {
            TypeName name;
            Assert.True(TypeName.TryParse("List<Dictionary<string, int>>", out name));
            // A metadata name is the name plus a backtick and its argument count, so
            // List<Dictionary<string, int>> gives List`1 and its argument Dictionary`2.
            Assert.Equal("List`1", name.GetMetaDataName());
            Assert.Equal("Dictionary`2", name.TypeArguments.Single().GetMetaDataName());
            // An unclosed bracket and an array argument both make parsing fail.
            Assert.False(TypeName.TryParse("List<int", out name));
            Assert.False(TypeName.TryParse("List<int[]>", out name));
            IEnumerable<TypeName> names;
            Assert.True(TypeName.TryParseNames("int DevExpress.Blazor.DxGrid", out names));
            Assert.Equal(new[] { "int", "DevExpress.Blazor.DxGrid" }, names.Select(n => n.Name));
            // With a nullable first name, only "bool" is returned and the component name after it
            // is not.
            Assert.True(TypeName.TryParseNames("bool? DevExpress.Blazor.DxGrid", out names));
            Assert.Equal(new[] { "bool" }, names.Select(n => n.Name));
        }
    }
}
