// Stand-in of the Supersonic ads SDK (Supersonic.Agent, SupersonicEvents, SupersonicError,
// SupersonicPlacement). No real ad is shown: after init, a rewarded video and an interstitial
// become available, and showing one raises the SDK's events in order over the next frames, as a
// watched ad would. Events reach the game only while a SupersonicEvents object exists, since the
// SDK delivers them to that object. The offer wall is never initialised here, so it fails to show,
// as does a rewarded video while none is available.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Supersonic
{
    static SupersonicAgent s_agent;

    public static SupersonicAgent Agent { get { if (s_agent == null) s_agent = new SupersonicAgent(); return s_agent; } }
}

public class SupersonicAgent
{
    bool m_started, m_videoAvailable, m_interstitialReady;
    string m_rewardedUser;

    public void start()
    {
        m_started = true;
    }

    /// <summary>
    /// This stub only logs whether start ran and whether a SupersonicEvents object exists, unlike
    /// the Supersonic SDK, which checks that its native SDK and ad network adapters are integrated.
    /// </summary>
    public void validateIntegration()
    {
        Debug.Log("Supersonic integration: started " + m_started + ", SupersonicEvents object " + (SupersonicEvents.s_instance != null ? "present" : "MISSING"));
    }

    public void initRewardedVideo(string appKey, string userId)
    {
        if (Invalid(appKey, SupersonicEvents.RVInitFail))
            return;
        m_rewardedUser = userId;
        Steps(SupersonicEvents.RVInitSuccess, () => SetVideoAvailable(true));
    }

    public void initInterstitial(string appKey, string userId)
    {
        if (Invalid(appKey, SupersonicEvents.ISInitFail))
            return;
        Steps(SupersonicEvents.ISInitSuccess, LoadInterstitial);
    }

    public bool isRewardedVideoAvailable() { return m_videoAvailable; }
    public bool isInterstitialReady() { return m_interstitialReady; }
    public bool isOfferwallAvailable() { return false; }

    public void showRewardedVideo()
    {
        showRewardedVideo("DefaultRewardedVideo");
    }

    // Every placement rewards one "Virtual Item" per watched video.
    public void showRewardedVideo(string placementName)
    {
        if (!m_videoAvailable)
        {
            Steps(() => SupersonicEvents.RVShowFail("No rewarded video available"));
            return;
        }
        Debug.Log("Supersonic: rewarded video for " + m_rewardedUser + " at " + placementName);
        // The reward is fixed in this stub, unlike the SDK, where a placement's reward name and
        // amount come from that placement's configuration on the Supersonic side.
        var placement = new SupersonicPlacement(placementName, "Virtual Item", 1);
        SetVideoAvailable(false);
        Steps(SupersonicEvents.RVOpened, SupersonicEvents.RVStarted, () => SupersonicEvents.RVRewarded(placement),
            SupersonicEvents.RVEnded, SupersonicEvents.RVClosed, () => SetVideoAvailable(true));
    }

    public void showInterstitial()
    {
        if (!m_interstitialReady)
        {
            Steps(() => SupersonicEvents.ISShowFail(new SupersonicError(509, "No ads to show")));
            return;
        }
        m_interstitialReady = false;
        Steps(SupersonicEvents.ISShowSuccess, SupersonicEvents.ISClose, LoadInterstitial);
    }

    public void showOfferwall()
    {
        Steps(() => SupersonicEvents.OWShowFail(new SupersonicError(508, "Offerwall is not initialized")));
    }

    bool Invalid(string appKey, Action<SupersonicError> fail)
    {
        if (!string.IsNullOrEmpty(appKey))
            return false;
        Steps(() => fail(new SupersonicError(505, "Init failed: invalid appKey")));
        return true;
    }

    void SetVideoAvailable(bool available)
    {
        if (m_videoAvailable == available)
            return;
        m_videoAvailable = available;
        SupersonicEvents.VideoAvailability(available);
    }

    void LoadInterstitial()
    {
        m_interstitialReady = true;
        SupersonicEvents.ISReady();
    }

    // Runs each step on its own frame, the first on the next frame.
    static void Steps(params Action[] steps)
    {
        Step(steps, 0);
    }

    static void Step(Action[] steps, int i)
    {
        if (i < steps.Length)
            Engine.NextFrame(() => { steps[i](); Step(steps, i + 1); });
    }
}

public class SupersonicError
{
    readonly int m_code;
    readonly string m_description;

    public SupersonicError(int code, string description) { m_code = code; m_description = description; }

    public int getCode() { return m_code; }
    public int getErrorCode() { return m_code; }
    public string getDescription() { return m_description; }
    public override string ToString() { return m_code + ": " + m_description; }
}

public class SupersonicPlacement
{
    readonly string m_placementName, m_rewardName;
    readonly int m_rewardAmount;

    public SupersonicPlacement(string placementName, string rewardName, int rewardAmount)
    {
        m_placementName = placementName; m_rewardName = rewardName; m_rewardAmount = rewardAmount;
    }

    public string getRewardName() { return m_rewardName; }
    public int getRewardAmount() { return m_rewardAmount; }
    public override string ToString() { return m_placementName + ": " + m_rewardAmount + " " + m_rewardName; }
}

public class SupersonicEvents : MonoBehaviour
{
    internal static SupersonicEvents s_instance;

    public static event Action onRewardedVideoInitSuccessEvent;
    public static event Action<SupersonicError> onRewardedVideoInitFailEvent;
    public static event Action<bool> onVideoAvailabilityChangedEvent;
    public static event Action onRewardedVideoAdOpenedEvent;
    public static event Action onVideoStartEvent;
    public static event Action<SupersonicPlacement> onRewardedVideoAdRewardedEvent;
    public static event Action onVideoEndEvent;
    public static event Action onRewardedVideoAdClosedEvent;
    public static event Action<string> onRewardedVideoShowFailEvent;

    public static event Action onInterstitialInitSuccessEvent;
    public static event Action<SupersonicError> onInterstitialInitFailedEvent;
    public static event Action onInterstitialReadyEvent;
    public static event Action onInterstitialShowSuccessEvent;
    public static event Action<SupersonicError> onInterstitialShowFailedEvent;
    /// <summary>
    /// This stub never raises the interstitial click event or the offer wall's opened, credited,
    /// credits-failed and closed events, which the SDK raises on a user's click or use of the offer
    /// wall.
    /// </summary>
    public static event Action onInterstitialClickEvent;
    public static event Action onInterstitialCloseEvent;

    public static event Action<SupersonicError> onOfferwallInitFailEvent;
    public static event Action onOfferwallOpenedEvent;
    public static event Action<SupersonicError> onOfferwallShowFailEvent;
    public static event Action<Dictionary<string, object>> onOfferwallAdCreditedEvent;
    public static event Action<SupersonicError> onGetOfferwallCreditsFailEvent;
    public static event Action onOfferwallClosedEvent;

    // The SDK's event object outlives scene loads.
    void Awake()
    {
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    static void Raise(Action raise)
    {
        if (s_instance == null)
            Debug.LogWarning("Supersonic: no SupersonicEvents object; event lost");
        else
            raise();
    }

    internal static void RVInitSuccess() { Raise(() => onRewardedVideoInitSuccessEvent?.Invoke()); }
    internal static void RVInitFail(SupersonicError e) { Raise(() => onRewardedVideoInitFailEvent?.Invoke(e)); }
    internal static void VideoAvailability(bool available) { Raise(() => onVideoAvailabilityChangedEvent?.Invoke(available)); }
    internal static void RVOpened() { Raise(() => onRewardedVideoAdOpenedEvent?.Invoke()); }
    internal static void RVStarted() { Raise(() => onVideoStartEvent?.Invoke()); }
    internal static void RVRewarded(SupersonicPlacement p) { Raise(() => onRewardedVideoAdRewardedEvent?.Invoke(p)); }
    internal static void RVEnded() { Raise(() => onVideoEndEvent?.Invoke()); }
    internal static void RVClosed() { Raise(() => onRewardedVideoAdClosedEvent?.Invoke()); }
    internal static void RVShowFail(string e) { Raise(() => onRewardedVideoShowFailEvent?.Invoke(e)); }
    internal static void ISInitSuccess() { Raise(() => onInterstitialInitSuccessEvent?.Invoke()); }
    internal static void ISInitFail(SupersonicError e) { Raise(() => onInterstitialInitFailedEvent?.Invoke(e)); }
    internal static void ISReady() { Raise(() => onInterstitialReadyEvent?.Invoke()); }
    internal static void ISShowSuccess() { Raise(() => onInterstitialShowSuccessEvent?.Invoke()); }
    internal static void ISShowFail(SupersonicError e) { Raise(() => onInterstitialShowFailedEvent?.Invoke(e)); }
    internal static void ISClose() { Raise(() => onInterstitialCloseEvent?.Invoke()); }
    internal static void OWShowFail(SupersonicError e) { Raise(() => onOfferwallShowFailEvent?.Invoke(e)); }
}
