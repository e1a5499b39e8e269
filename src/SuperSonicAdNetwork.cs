/*
 * Connects the Supersonic SDK to the VeltaliaBaseAdNetwork pipeline for three ad types:
 * interstitial, rewarded video and offer wall. Initialize starts the agent and registers two of
 * the types with an app id chosen by store. ConnectEvents and DisconnectEvents attach and detach
 * handlers on static SupersonicEvents events. Each handler wraps an SDK callback in a dictionary
 * tagged with network and type and raises the matching Event_ method. DoCache and DoPlay drive the
 * SDK, while SetAdNotCaching and SetAdPlaying move tracked entries between the base class lists.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

//https://developers.supersonic.com/guides/unity-integration/#ios-setup
//https://developers.supersonic.com/sdk-reference/supersonic-sdk-for-unity/


public class SuperSonicAdNetwork : VeltaliaBaseAdNetwork
{
    /// <summary>
    /// Store-specific app id, read from secrets in Initialize and passed to both SDK init calls; it
    /// stays empty until then.
    /// </summary>
    string appId = string.Empty;

    protected override bool Initialize(List<string> campaigns)
    {
        Debug.Log("SuperSonicAdNetwork Start()");

        // Keeps this instance, whose methods are subscribed to the static SupersonicEvents events,
        // alive across scene loads.
        DontDestroyOnLoad(gameObject);
        // Separate host object carrying the SupersonicEvents component, which exposes the static
        // events that ConnectEvents subscribes to.
        GameObject supersonicEventsObject = new GameObject("SupersonicEvents");
        supersonicEventsObject.AddComponent<SupersonicEvents>();

        Supersonic.Agent.start();
        Supersonic.Agent.validateIntegration(); //テストのため

        // Google Play builds read app_id_gp and Amazon builds read app_id_amazon; a value that is
        // not a string becomes null through the as cast.
        if(!VeltaliaAdSystem.isAmazon)
            appId = secrets["app_id_gp"] as string;
        else
            appId = secrets["app_id_amazon"] as string;

        // Rewarded video and interstitial register with the same app id and
        // VeltaliaAdSystem.UserID; whether they succeed arrives later through the init events
        // handled below.
        Supersonic.Agent.initRewardedVideo(appId, VeltaliaAdSystem.UserID);
        Supersonic.Agent.initInterstitial(appId, VeltaliaAdSystem.UserID);
        

        // Returns true whatever the SDK does; init failures surface only through onRVInitFailEvent
        // and onISInitFailEvent.
        return true;
    }

    /// <summary>
    /// The events are static, so every subscription made here holds a reference to this instance
    /// until DisconnectEvents removes it, and a second call without a disconnect would run each
    /// handler twice.
    /// </summary>
    protected override void ConnectEvents()
    {
        Debug.Log("SuperSonicAdNetwork OnEnable()");

        //offerwall
        SupersonicEvents.onOfferwallOpenedEvent += onOWShowSuccessEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent += onGetOWCreditsFailedEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent += onOWAdCreditedEvent;
        SupersonicEvents.onOfferwallShowFailEvent += onOWShowFailEvent;
        SupersonicEvents.onOfferwallClosedEvent += onOWDidCloseEvent;
        SupersonicEvents.onOfferwallInitFailEvent += onOWInitFailEvent;

        // rewarded video event
        SupersonicEvents.onVideoAvailabilityChangedEvent += onVideoAvailabilityChange;
        SupersonicEvents.onRewardedVideoAdRewardedEvent += onRVAdCreditedEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent += onRVInitFailEvent;
        SupersonicEvents.onRewardedVideoInitSuccessEvent += onRVInitSuccessEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent += onRVDidCloseEvent;
        SupersonicEvents.onRewardedVideoShowFailEvent += onRVShowFailEvent;

        // interstitial event
        SupersonicEvents.onInterstitialInitSuccessEvent += onISInitSuccessEvent;
        SupersonicEvents.onInterstitialInitFailedEvent += onISInitFailEvent;
        SupersonicEvents.onInterstitialReadyEvent += onISAvailabilityEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent += onISShowSuccessEvent;
        SupersonicEvents.onInterstitialCloseEvent += onISDidCloseEvent;
        SupersonicEvents.onInterstitialShowFailedEvent += onISShowFailEvent;
        SupersonicEvents.onInterstitialClickEvent += onISAdClickedEvent;

    }

    /// <summary>
    /// Removes exactly the set added in ConnectEvents; when a handler is added there, the matching
    /// removal must be added here.
    /// </summary>
    protected override void DisconnectEvents()
    {
        Debug.Log("SuperSonicAdNetwork OnDisable()");
        //offerwall
        SupersonicEvents.onOfferwallOpenedEvent -= onOWShowSuccessEvent;
        SupersonicEvents.onGetOfferwallCreditsFailEvent -= onGetOWCreditsFailedEvent;
        SupersonicEvents.onOfferwallAdCreditedEvent -= onOWAdCreditedEvent;
        SupersonicEvents.onOfferwallShowFailEvent -= onOWShowFailEvent;
        SupersonicEvents.onOfferwallClosedEvent -= onOWDidCloseEvent;
        SupersonicEvents.onOfferwallInitFailEvent -= onOWInitFailEvent;

        // rewarded video event
        SupersonicEvents.onVideoAvailabilityChangedEvent -= onVideoAvailabilityChange;
        SupersonicEvents.onRewardedVideoAdRewardedEvent -= onRVAdCreditedEvent;
        SupersonicEvents.onRewardedVideoInitFailEvent -= onRVInitFailEvent;
        SupersonicEvents.onRewardedVideoInitSuccessEvent -= onRVInitSuccessEvent;
        SupersonicEvents.onRewardedVideoAdClosedEvent -= onRVDidCloseEvent;
        SupersonicEvents.onRewardedVideoShowFailEvent -= onRVShowFailEvent;

        // interstitial event
        SupersonicEvents.onInterstitialInitSuccessEvent -= onISInitSuccessEvent;
        SupersonicEvents.onInterstitialInitFailedEvent -= onISInitFailEvent;
        SupersonicEvents.onInterstitialReadyEvent -= onISAvailabilityEvent;
        SupersonicEvents.onInterstitialShowSuccessEvent -= onISShowSuccessEvent;
        SupersonicEvents.onInterstitialCloseEvent -= onISDidCloseEvent;
        SupersonicEvents.onInterstitialShowFailedEvent -= onISShowFailEvent;
        SupersonicEvents.onInterstitialClickEvent -= onISAdClickedEvent;

    }


    #region ##### offerwall #####
    /// <summary>
    /// Only logs; offer wall init failure is not forwarded to the base class.
    /// </summary>
    void onOWInitFailEvent(SupersonicError val)
    {
        Debug.Log("onOWInitFailEvent: " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
    }

    void onOWShowSuccessEvent()
    {
        Debug.Log("onOWShowSuccessEvent");
    }

    /// <summary>
    /// Reports that the offer wall closed as a dismissal with no error or reward data.
    /// </summary>
    void onOWDidCloseEvent()
    {
        Debug.Log("onOWDidCloseEvent");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "offer wall");

        Event_AdDismissed(dict);
    }

    /// <summary>
    /// Stores the SupersonicError object itself under error, not a string, so consumers of the
    /// dictionary must not assume a string value.
    /// </summary>
    void onOWShowFailEvent(SupersonicError val)
    {
        Debug.Log("onOWShowFailEvent : " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "offer wall");
        dict.Add("error", val);
        Event_AdFailed(dict);
    }

    /// <summary>
    /// A failed credit query is reported exactly like a failed show, so listeners cannot tell the
    /// two apart by type or keys.
    /// </summary>
    void onGetOWCreditsFailedEvent(SupersonicError val)
    {
        Debug.Log("onGetOWCreditsFailedEvent: " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "offer wall");
        dict.Add("error", val);
        Event_AdFailed(dict);
    }

    /// <summary>
    /// Reads credits from the SDK dictionary and round-trips it through text: credits 25 becomes
    /// "25", parses to 25 and is stored back as the string "25" under reward_amount. A missing
    /// entry leaves credits null and ToString throws; a non-numeric value makes int.Parse throw.
    /// </summary>
    void onOWAdCreditedEvent(Dictionary<string, object> dict)
    {
        object credits = null;
        dict.TryGetValue("credits", out credits);
        int credits_num = int.Parse(credits.ToString());    // Convert object -> int using Parse.

        Debug.Log("onOWAdCreditedEvent");
        Dictionary<string, object> _dict = new Dictionary<string, object>();
        _dict.Add("network", myName);
        _dict.Add("type", "offer wall");
        _dict.Add("reward_amount", credits_num.ToString());
        Event_AdSuccess(_dict);
    }
    #endregion

    #region ##### for rewarded ad callback methods #####
    /// <summary>
    /// Maps the flag to cache state: true raises Event_AdCached, false adds an error text and
    /// raises Event_AdNotCached.
    /// </summary>
    void onVideoAvailabilityChange(bool available)
    {
        Debug.Log("onVideoAvailabilityChange: " + available);
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");
        if (!available)
        {
            dict.Add("error", "No more offers");
            Event_AdNotCached(dict);
        }
        else
        {
            Event_AdCached(dict);
        }

    }

    void onRVWillOpenEvent()
    {
        Debug.Log("onRVWillOpenEvent");
    }

    void onRVDidCloseEvent()
    {
        Debug.Log("onRVDidCloseEvent");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");

        Event_AdDismissed(dict);
    }

    /// <summary>
    /// Always reports a failure; when the SDK text equals the literal below, the same dictionary,
    /// still holding the error, is also reported as not cached.
    /// </summary>
    void onRVShowFailEvent(string val)
    {
        Debug.Log("onRVShowFailEvent" + val);
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");
        dict.Add("error", val);
        Event_AdFailed(dict);

        if (val == "Cannot+engage+offer+at+this+time")
        {
            Event_AdNotCached(dict);
        }
    }

    /// <summary>
    /// Stores the reward name as reward_currency and the amount converted to text as reward_amount,
    /// the same string form the offer wall handler uses.
    /// </summary>
    void onRVAdCreditedEvent(SupersonicPlacement credits)
    {
        Debug.Log("onRVAdCreditedEvent: " + credits.getRewardName() + " " + credits.getRewardAmount());
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");
        dict.Add("reward_currency", credits.getRewardName());
        dict.Add("reward_amount", credits.getRewardAmount().ToString());

        Event_AdSuccess(dict);
    }

    /// <summary>
    /// A rewarded video init failure is reported as not cached rather than as a failed show.
    /// </summary>
    void onRVInitFailEvent(SupersonicError val)
    {
        Debug.Log("onRVInitFailEvent : " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");
        dict.Add("error", val);
        Event_AdNotCached(dict);
    }

    /// <summary>
    /// A successful init counts as a cached video, the same signal sent when availability turns
    /// true.
    /// </summary>
    void onRVInitSuccessEvent()
    {
        Debug.Log("onRVInitSuccessEvent");
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "rewarded video");
        Event_AdCached(dict);
    }
    #endregion

    #region ##### for interstitial ad callback methods #####
    /// <summary>
    /// Interstitial init only logs; readiness is reported separately by onISAvailabilityEvent.
    /// </summary>
    void onISInitSuccessEvent()
    {
        Debug.Log("onISInitSuccessEvent");
    }

    void onISInitFailEvent(SupersonicError val)
    {
        Debug.Log("onISInitFailEvent : " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
    }

    /// <summary>
    /// The ready event carries no data, so the cached report holds only network and type.
    /// </summary>
    void onISAvailabilityEvent()
    {
        Debug.Log("onISAvailabilityEvent");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "interstitial");
        Event_AdCached(dict);
    }

    /// <summary>
    /// For interstitials a successful show is reported as ad success, since this type has no reward
    /// callback.
    /// </summary>
    void onISShowSuccessEvent()
    {
        Debug.Log("onISShowSuccessEvent");
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "interstitial");
        Event_AdSuccess(dict);
    }

    void onISShowFailEvent(SupersonicError val)
    {
        Debug.Log("onISShowFailEvent: " + val.getErrorCode() + "(" + val.getCode() + "): " + val.getDescription());
        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "interstitial");
        dict.Add("error", val);
        Event_AdFailed(dict);
    }

    void onISDidCloseEvent()
    {
        Debug.Log("onISDidCloseEvent");

        Dictionary<string, object> dict = new Dictionary<string, object>();
        dict.Add("network", myName);
        dict.Add("type", "interstitial");

        Event_AdDismissed(dict);
    }

    void onISAdClickedEvent()
    {
        Debug.Log("onISAdClickedEvent");
    }
    #endregion


    /// <summary>
    /// Walks caching_ads backwards so RemoveAt(i) does not shift entries still to be visited. Every
    /// entry matching extra on the match_passive keys, not just the first, gets status "caching
    /// failed" and is added by reference to cached_failed. Returns extra unchanged.
    /// </summary>
    protected override Dictionary<string, object> SetAdNotCaching(Dictionary<string, object> extra)
    {
        for (int i = caching_ads.Count - 1; i >= 0; i--)
        {
            if (CheckExtrasMatchAsStrings(extra, caching_ads[i], match_passive.ToArray()))
            {
                Dictionary<string, object> caching_ad = caching_ads[i];
                if (caching_ad.ContainsKey("status"))
                {
                    caching_ad["status"] = "caching failed";
                }
                else
                {
                    caching_ad.Add("status", "caching failed");
                }

                cached_failed.Add(caching_ad);
                // Example: failed_by_timeout "true" keeps the entry in caching_ads; a missing key,
                // "false" or a non-string value (null after the cast, which compares unequal)
                // removes it.
                if (!extra.ContainsKey("failed_by_timeout") || string.Compare(extra["failed_by_timeout"] as string, "true") != 0)
                {
                    caching_ads.RemoveAt(i);
                }
            }
        }

        return extra;
    }

    /// <summary>
    /// Raises the caching event, then only checks current SDK readiness: if ready the request is
    /// reported cached at once, otherwise the result is left to the availability handlers above.
    /// Unknown types stop after the caching event.
    /// </summary>
    protected override void DoCache(string type, Dictionary<string, object> extra)
    {
        Event_AdCaching(extra);
        switch (type)
        {
            case "interstitial":
                if (Supersonic.Agent.isInterstitialReady())
                {
                    Event_AdCached(extra);
                }
                break;
            case "rewarded video":
                if (Supersonic.Agent.isRewardedVideoAvailable())
                {
                    Event_AdCached(extra);
                }
                break;
            case "offer wall":
                if (Supersonic.Agent.isOfferwallAvailable())
                {
                    Event_AdCached(extra);
                }
                break;
            default: break;
        }
    }

    /// <summary>
    /// Raises the playing event before touching the SDK, so an interstitial that is not ready is
    /// reported first as playing and then as failed, with the error text written into extra.
    /// </summary>
    protected override void DoPlay(string type, Dictionary<string, object> extra)
    {
        Event_AdPlaying(extra);
        switch (type)
        {
            case "interstitial":
                if (Supersonic.Agent.isInterstitialReady())
                {
                    Supersonic.Agent.showInterstitial();
                }
                else
                {
                    if (extra.ContainsKey("error"))
                    {
                        extra["error"] = "Ad is not currently available!";
                    }
                    else
                    {
                        extra.Add("error", "Ad is not currently available!");
                    }
                    Event_AdFailed(extra);
                }
                break;
            case "rewarded video":
                // A non-empty superid selects a named placement; a missing key, an empty string or
                // a non-string value (null after the cast) uses the default placement.
                if(extra.ContainsKey("superid")) {
                    string placement = extra["superid"] as string;
                    if(string.IsNullOrEmpty(placement))
                        Supersonic.Agent.showRewardedVideo();
                    else
                        Supersonic.Agent.showRewardedVideo(placement);
                }else {
                    Supersonic.Agent.showRewardedVideo();
                }
                break;
            case "offer wall":
                // Shown without checking availability; a failure comes back through
                // onOWShowFailEvent.
                Supersonic.Agent.showOfferwall();
                break;
            default: break;
        }
    }

    /// <summary>
    /// Searches cached_ads from the end, so when several entries match, the most recently added one
    /// is used. That entry gets campaign_id copied from extra when present and status "playing", is
    /// appended to playing_ads while staying in cached_ads, and is returned.
    /// </summary>
    protected override Dictionary<string, object> SetAdPlaying(Dictionary<string, object> extra)
    {
        //if already exits cache entry for this, lets add any extras there
        for (int i = cached_ads.Count - 1; i >= 0; i--)
        {
            if (CheckExtrasMatchAsStrings(extra, cached_ads[i], match_passive.ToArray()))
            {
                if (extra.ContainsKey("campaign_id"))
                {
                    if (!cached_ads[i].ContainsKey("campaign_id"))
                    {
                        cached_ads[i].Add("campaign_id", extra["campaign_id"]);
                    }
                    else
                    {
                        cached_ads[i]["campaign_id"] = extra["campaign_id"];
                    }
                }
                Dictionary<string, object> cached_ad = cached_ads[i];
                if (cached_ad.ContainsKey("status"))
                {
                    cached_ad["status"] = "playing";
                }
                else
                {
                    cached_ad.Add("status", "playing");
                }
                playing_ads.Add(cached_ad);
                return cached_ad;
            }
        }

        //if we couldnt find a match, this is really doesnt matter much, but we cant return NULL else bad things happen, so if we didnt find a match in the cached ads, its probably only because the ad didnt support caching
        Dictionary<string, object> temp = new Dictionary<string, object>(extra);
        if (temp.ContainsKey("status"))
        {
            temp["status"] = "playing";
        }
        else
        {
            temp.Add("status", "playing");
        }
        // The shallow copy carrying status "playing" is what gets tracked, while the caller's
        // extra is returned without a status entry.
        playing_ads.Add(temp);
        return extra;
    }
}
