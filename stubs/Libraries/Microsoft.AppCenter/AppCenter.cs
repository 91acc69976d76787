// Stands in for Microsoft.AppCenter (Crashes, Analytics): only the namespaces are imported by the app; nothing is reported.
namespace Microsoft.AppCenter.Crashes
{
    /// <summary>
    /// No members, unlike the real Crashes class.
    /// </summary>
    public static class Crashes { }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics { }
}
