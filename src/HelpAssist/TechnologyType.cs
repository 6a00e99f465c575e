/*
 * Internal enum naming product technologies, numbered implicitly from zero in declared order.
 */
namespace DevExpress.HelpAssist {
    enum TechnologyType {
        /// <summary>
        /// Zero, so default(TechnologyType) is None.
        /// </summary>
        None,
        WPF,
        WindowsForms,
        AspNet,
        XtraReports,
        eXpressAppFramework,
        CoreLibraries,
        CodedUIExtension,
        Dashboard,
        DocumentServer,
        Logify,
        WorkingWithSpreadsheetSDK,
        Win10Apps,
        Xamarin,
        AspNetBootstrap,
        Blazor
    }
}
