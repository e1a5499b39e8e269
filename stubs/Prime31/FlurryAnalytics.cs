// Stand-in of Prime31's Flurry Analytics plugin (Prime31.FlurryAnalytics): session start, user id
// and events are recorded in the analytics log (see AnalyticsLog).
using System.Collections.Generic;

namespace Prime31
{
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey, bool enableCrashReporting)
        {
            AnalyticsLog.Write("Flurry", "startSession", new Dictionary<string, object> { { "crash_reporting", enableCrashReporting } });
        }

        public static void setUserID(string userId)
        {
            AnalyticsLog.Write("Flurry", "setUserID", new Dictionary<string, object> { { "user_id", userId } });
        }

        public static void logEvent(string eventName, Dictionary<string, string> parameters)
        {
            AnalyticsLog.Write("Flurry", eventName, parameters);
        }
    }
}
