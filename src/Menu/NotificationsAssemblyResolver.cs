/*
 * Limits the base package resolver to assembly names that begin with the notifications prefix;
 * every other name gets null from this resolver.
 */
namespace DevExpress.Menu {
    class NotificationsAssemblyResolver : PackageAssemblyResolver {
        const string StrDevExpressNotifications = "DevExpress.Notifications";
        public NotificationsAssemblyResolver(string path)
            : base(path) {
        }
        protected override bool CanResolveAssembly(string assemblyName) {
            if(string.IsNullOrEmpty(assemblyName))
                return false;
            return assemblyName.StartsWith(StrDevExpressNotifications);
        }
    }
}
