// Stands in for Com.OneSignal (push notifications): only the namespaces are imported by the app.
namespace Com.OneSignal
{
    public static class OneSignal { }
}

namespace Com.OneSignal.Abstractions
{
    public class OSNotification { }
}
