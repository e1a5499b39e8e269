// Stand-in helper shared by the analytics SDK stand-ins (Flurry, AppsFlyer, Firebase, Facebook app
// events): every call is recorded as one line "vendor<TAB>event<TAB>parameters as JSON" in
// <Application.persistentDataPath>/analytics.log.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

internal static class AnalyticsLog
{
    public const string FileName = "analytics.log";

    public static void Write(string vendor, string eventName, object parameters = null)
    {
        string line = vendor + "\t" + eventName + "\t" + JsonConvert.SerializeObject(parameters ?? new Dictionary<string, object>());
        File.AppendAllText(Path.Combine(UnityEngine.Application.persistentDataPath, FileName), line + "\n");
    }
}
