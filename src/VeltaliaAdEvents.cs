/*
 * Static event hub that carries ad requests and ad results between callers and the ad system.
 * Every On method logs its arguments when VeltaliaAdSystem.DebugLogs is set, then raises its event
 * only if the event has subscribers. Every method that takes an extra dictionary first writes the
 * id into its "campaign_id" key, changing the caller's dictionary in place, and only when
 * subscribers exist. VeltaliaAdSystem answers some failed requests synchronously by raising the
 * response events, so response handlers are subscribed before a request is raised.
 */
using UnityEngine;
using System.Collections.Generic;
using PlayFab;

/// <summary>
/// Holds only static members, so raising or subscribing never needs an instance in the scene.
/// </summary>
public class VeltaliaAdEvents : MonoBehaviour
{
    public delegate void VoidDelegate();
    public static event VoidDelegate Terminated;
    /// <summary>
    /// Raised from VeltaliaAdSystem.OnDestroy after the system's static state has been reset.
    /// </summary>
    public static void OnTerminated()
    {
        if(VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnTerminated()");
        }
        if (Terminated != null)
        {
            Terminated();
        }
    }

    public delegate void BoolListStringDelegate(bool initialized, List<string> activated_networks);
    public static event BoolListStringDelegate Initialized;
    /// <summary>
    /// initialized is true when at least one network component was created, while
    /// activated_networks lists only networks that need no manual setup. The list must be non-null
    /// when debug logging is on, because it is joined into the log line.
    /// </summary>
    public static void OnInitialize(bool initialized, List<string> activated_networks)
    {
        if(VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnInitialize(activated_networks:\"" + string.Join(", ", activated_networks.ToArray()) + "\")");
        }
        if(Initialized != null)
        {
            Initialized(initialized, activated_networks);
        }
    }

    public delegate void StringListStringDelegate(string network, List<string> ids);
    public static event StringListStringDelegate ManualNetworkInitialize;
    /// <summary>
    /// Only forwards its arguments; unlike the extra-based methods it changes nothing before
    /// raising the event.
    /// </summary>
    public static void OnManualNetworkInitialize(string network, List<string> campaigns)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnManualNetworkInitialize(network:\"" + network + "\", campaigns: \"" + PlayFab.SimpleJson.SerializeObject(campaigns) + "\")");
        }
        if (ManualNetworkInitialize != null)
        {
            ManualNetworkInitialize(network, campaigns);
        }
    }

    public delegate void StringDelegate(string network);
    public static event StringDelegate NetworkInitialized;
    public static void OnNetworkInitialized(string network)
    {
        if(VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnNetworkInitialized(network:\"" + network + "\")");
        }
        if (NetworkInitialized != null)
        {
            NetworkInitialized(network);
        }
    }

    public delegate void StringBoolStringObjectDictionaryDelegate(string value1, bool value2, Dictionary<string, object> value3);
    public static event StringBoolStringObjectDictionaryDelegate CanShowAdResponse;
    /// <summary>
    /// The debug log runs before campaign_id is stamped, so logged extras show the dictionary as
    /// received. extra must be non-null whenever a subscriber exists, because it is written to.
    /// </summary>
    public static void OnCanShowAdResponse(string id, bool ad_available, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnCanShowAdResponse(id:\"" + id + "\", ad_available:" + ad_available.ToString() + ", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if (CanShowAdResponse != null)
        {
            // Overwrites any campaign_id already present, so subscribers can rely on
            // extra["campaign_id"] matching the first argument.
            if (extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }

            CanShowAdResponse(id, ad_available, extra);
        }
    }

    public delegate void StringStringObjectDictionaryDelegate(string value1, Dictionary<string, object> value2);
    public static event StringStringObjectDictionaryDelegate CanShowAdRequest;
    /// <summary>
    /// VeltaliaAdSystem subscribes its handler in OnEnable and also raises this itself for startup
    /// caching; that handler answers through OnCanShowAdResponse.
    /// </summary>
    public static void OnCanShowAdRequest(string id, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnCanShowAdRequest(id:\"" + id + "\", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if (CanShowAdRequest != null)
        {
            if (extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }

            CanShowAdRequest(id, extra);
        }
    }

    public static event StringStringObjectDictionaryDelegate PlayAdRequest;
    /// <summary>
    /// Handled by VeltaliaAdSystem.playAdRequest, which reports failures through
    /// OnAdFailedResponse.
    /// </summary>
    public static void OnPlayAdRequest(string id, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnPlayAdRequest(id:\"" + id + "\", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if(PlayAdRequest != null)
        {
            if (extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }
            PlayAdRequest(id, extra);
        }
    }

    public delegate void StringBoolFloatStringStringObjectDictionaryDelegate(string v1, bool v2, float v3, string v4, Dictionary<string, object> v5);
    public static event StringBoolFloatStringStringObjectDictionaryDelegate AdPlayedResponse;
    /// <summary>
    /// reward_amount is logged with the float's default formatting, while VeltaliaAdSystem puts
    /// reward values into extra as strings.
    /// </summary>
    public static void OnAdPlayedResponse(string id, bool played_successfully, float reward_amount, string reward_currency, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnAdPlayedResponse(id:\"" + id + "\", played_successfully:" + played_successfully.ToString() + ", reward_amount:" + reward_amount + ", reward_currency:\"" + reward_currency + "\", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if (AdPlayedResponse != null)
        {
            if (extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }
            AdPlayedResponse(id, played_successfully, reward_amount, reward_currency, extra);
        }
    }

    public static event StringStringObjectDictionaryDelegate AdDismissed;
    public static void OnAdDismissed(string id, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnAdDismissed(id:\"" + id + "\", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if (AdDismissed != null)
        {
            if (extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }
            AdDismissed(id, extra);
        }
    }

    public delegate void StringStringStringObjectDictionaryDelegate(string v1, string v2, Dictionary<string, object> v3);
    public static event StringStringStringObjectDictionaryDelegate AdFailedResponse;
    /// <summary>
    /// response carries a failure message and VeltaliaAdSystem also places one under
    /// extra["error"]; the two need not be the same text.
    /// </summary>
    public static void OnAdFailedResponse(string id, string response, Dictionary<string, object> extra)
    {
        if (VeltaliaAdSystem.DebugLogs)
        {
            Debug.Log("GAS:OnAdFailedResponse(id:\"" + id + "\", response:\"" + response + "\", ...)\nextras:\n" + PlayFab.SimpleJson.SerializeObject(extra));
        }
        if (AdFailedResponse != null)
        {
            if(extra.ContainsKey("campaign_id"))
            {
                extra["campaign_id"] = id;
            }
            else
            {
                extra.Add("campaign_id", id);
            }
            AdFailedResponse(id, response, extra);
        }
    }
}
