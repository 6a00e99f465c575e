/*
 * Chooses the notifications client assembly that matches the host version, loads a service factory
 * type from it by name through ServiceFactoryLoader, and starts the service that the factory
 * creates. Start and Stop forward to that service. When no factory is found, Start logs the fact
 * and Stop does nothing.
 */
namespace DevExpress.Notifications.VSPackage {
    public class DXVSNotificationService {
        const string StrDevExpressNotificationsClient = "DevExpress.Notifications.Client";
        const string StrDevExpressNotificationsClient2015 = "DevExpress.Notifications.Client2015";
        const string StrDevExpressNotificationsClient2017 = "DevExpress.Notifications.Client2017";
        const string StrDevExpressNotificationsClient2019 = "DevExpress.Notifications.Client2019";
        const string StrDXVSNotificationServiceFactory = "DevExpress.Notifications.Client.DXVSNotificationServiceFactory";
        IDXVSNotificationService serviceImpl;
        /// <summary>
        /// A null factory gives a null service, which Start treats as not available.
        /// </summary>
        IDXVSNotificationService LoadDXVSNotificationService(object serviceProvider) {
            string assemblyName = GetNotificationsClientAssemblyName(serviceProvider);
            ServiceFactoryLoader loader = new ServiceFactoryLoader();
            var serviceFactory = loader.LoadServiceFactory<IDXVSNotificationServiceFactory>(assemblyName, StrDXVSNotificationServiceFactory);
            if(serviceFactory == null)
                return null;
            return serviceFactory.CreateDXVSNotificationService();
        }
        /// <summary>
        /// Matches exact versions using Version equality, which compares every component. A host
        /// reporting "16.0" picks the 2019 client. "16.0.1", a null version, or a version such as
        /// 12.0 matches none of them and falls back to the unversioned client name.
        /// </summary>
        internal string GetNotificationsClientAssemblyName(object serviceProvider) {
            var vsVersion = VSVersion.GetVSVersion(serviceProvider);
            if(vsVersion == VSVersion.GetVSVersion(VisualStudioVersion.VS2015))
                return StrDevExpressNotificationsClient2015;
            if(vsVersion == VSVersion.GetVSVersion(VisualStudioVersion.VS2017))
                return StrDevExpressNotificationsClient2017;
            if(vsVersion == VSVersion.GetVSVersion(VisualStudioVersion.VS2019))
                return StrDevExpressNotificationsClient2019;
            return StrDevExpressNotificationsClient;
        }
        public void Start(object serviceProvider) {
            serviceImpl = LoadDXVSNotificationService(serviceProvider);
            if(serviceImpl == null) {
                DevExpress.Diagnostics.Log.SendMessage(DevExpress.Diagnostics.LogLevel.Info, "Can not load NotificationService");
                return;
            }
            serviceImpl.Start(serviceProvider);
        }
        public void Stop() {
            if(serviceImpl == null)
                return;
            serviceImpl.Stop();
        }
    }
}
