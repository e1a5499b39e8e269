// Stand-in of the AppsFlyer Unity SDK (AppsFlyer, AppsFlyerTrackerCallbacks). Settings and events
// are recorded in the analytics log (see AnalyticsLog). Conversion data answers an organic install;
// a receipt is valid when its signature matches the billing stand-in's (Prime31.GoogleIAB). Answers
// go on the next frame to the named callback object's methods, as the SDK's messages do.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

public static class AppsFlyer
{
    static string s_listenerObject, s_successMethod, s_failureMethod;

    public static void setAppsFlyerKey(string key) { AnalyticsLog.Write("AppsFlyer", "setAppsFlyerKey"); }
    public static void setIsDebug(bool shouldEnable) { AnalyticsLog.Write("AppsFlyer", "setIsDebug", new Dictionary<string, object> { { "debug", shouldEnable } }); }
    public static void setAppID(string appID) { AnalyticsLog.Write("AppsFlyer", "setAppID", new Dictionary<string, object> { { "app_id", appID } }); }
    public static void setCustomerUserID(string customerUserID) { AnalyticsLog.Write("AppsFlyer", "setCustomerUserID", new Dictionary<string, object> { { "user_id", customerUserID } }); }

    public static void trackEvent(string eventName, string eventValue)
    {
        AnalyticsLog.Write("AppsFlyer", eventName, new Dictionary<string, object> { { "value", eventValue } });
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        AnalyticsLog.Write("AppsFlyer", eventName, eventValues);
    }

    /// <summary>
    /// Always answers an organic install and never calls the failure method, unlike the SDK, which
    /// reports attribution from AppsFlyer's servers.
    /// </summary>
    public static void loadConversionData(string callbackObject, string callbackMethod, string callbackFailedMethod)
    {
        // The install is organic; it is the first launch until the SDK has answered once in this data folder.
        string marker = Path.Combine(Application.persistentDataPath, "appsflyer-installed");
        bool first = !File.Exists(marker);
        File.WriteAllText(marker, "");
        string data = JsonConvert.SerializeObject(new Dictionary<string, object>
        {
            { "af_status", "Organic" }, { "af_message", "organic install" }, { "is_first_launch", first },
        });
        Engine.NextFrame(() => Send(callbackObject, callbackMethod, data));
    }

    public static void validateReceipt(string publicKey, string purchaseData, string signature, string price, string currency, Dictionary<string, string> extraParams)
    {
        AnalyticsLog.Write("AppsFlyer", "validateReceipt", new Dictionary<string, object> { { "price", price }, { "currency", currency } });
        // The public key and extra parameters are ignored; the SDK checks receipts on AppsFlyer's
        // servers, not against a local signature.
        bool valid = !string.IsNullOrEmpty(purchaseData) && signature == Prime31.GoogleIAB.Sign(purchaseData);
        Engine.NextFrame(() =>
        {
            if (s_listenerObject == null)
                return;
            if (valid)
                Send(s_listenerObject, s_successMethod, null);
            else
                Send(s_listenerObject, s_failureMethod, "receipt signature does not match");
        });
    }

    public static void createValidateInAppListener(string aObject, string callbackMethod, string callbackFailedMethod)
    {
        s_listenerObject = aObject;
        s_successMethod = callbackMethod;
        s_failureMethod = callbackFailedMethod;
    }

    static void Send(string objectName, string method, string argument)
    {
        GameObject target = GameObject.Find(objectName);
        // Only an AppsFlyerTrackerCallbacks component is called, where the SDK's Unity messages
        // reach any component on the object with a method of that name.
        AppsFlyerTrackerCallbacks callbacks = target == null ? null : target.GetComponent<AppsFlyerTrackerCallbacks>();
        var info = typeof(AppsFlyerTrackerCallbacks).GetMethod(method);
        if (callbacks != null && info != null)
            info.Invoke(callbacks, info.GetParameters().Length == 0 ? null : new object[] { argument });
    }
}

public class AppsFlyerTrackerCallbacks : MonoBehaviour
{
    public void didReceiveConversionData(string conversionData) { Debug.Log("AppsFlyer conversion data: " + conversionData); }
    public void didReceiveConversionDataWithError(string error) { Debug.Log("AppsFlyer conversion data error: " + error); }
    public void onInAppBillingSuccess() { Debug.Log("AppsFlyer receipt validated"); }
    public void onInAppBillingFailure(string error) { Debug.Log("AppsFlyer receipt validation failed: " + error); }
}
