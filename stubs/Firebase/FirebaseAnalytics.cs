// Stand-in of the Firebase Analytics SDK (Firebase.Analytics): events and user properties are
// recorded in the analytics log (see AnalyticsLog).
using System.Collections.Generic;

namespace Firebase.Analytics
{
    public class Parameter
    {
        internal readonly string Name;
        internal readonly object Value;

        public Parameter(string parameterName, string parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, long parameterValue) { Name = parameterName; Value = parameterValue; }
        public Parameter(string parameterName, double parameterValue) { Name = parameterName; Value = parameterValue; }
    }

    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name, params Parameter[] parameters)
        {
            var values = new Dictionary<string, object>();
            foreach (Parameter p in parameters ?? new Parameter[0])
                values[p.Name] = p.Value;
            AnalyticsLog.Write("Firebase", name, values);
        }

        /// <summary>
        /// The property goes into the analytics log as an entry named user_property, beside the
        /// events; the Firebase SDK keeps user properties apart from logged events.
        /// </summary>
        public static void SetUserProperty(string name, string property)
        {
            AnalyticsLog.Write("Firebase", "user_property", new Dictionary<string, object> { { name, property } });
        }
    }
}
