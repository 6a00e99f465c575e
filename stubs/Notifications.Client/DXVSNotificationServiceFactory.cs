// Stand-in for the notification client assembly that DXVSNotificationService loads by name for IDE
// versions without a client of their own. Its service writes Start and Stop to the Log.
using DevExpress.Diagnostics;

namespace DevExpress.Notifications.Client {
    public class DXVSNotificationServiceFactory : IDXVSNotificationServiceFactory {
        public IDXVSNotificationService CreateDXVSNotificationService() {
            return new DXVSNotificationServiceStandIn();
        }
    }

    class DXVSNotificationServiceStandIn : IDXVSNotificationService {
        public void Start(object serviceProvider) {
            Log.SendInfo("Notification client started");
        }
        public void Stop() {
            Log.SendInfo("Notification client stopped");
        }
    }
}
