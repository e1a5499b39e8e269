/*
 * Creates the ad networks named in loaded network definitions and answers can-show and play
 * requests for ad campaigns by choosing among them. Initialize stores global settings and, on the
 * first call since the last teardown, the definition lists, then runs ForceStart on the single
 * VeltaliaAdSystem object. Requests arrive through VeltaliaAdEvents while the component is
 * enabled, and answers return through that class. Both handlers check startup, the campaign and
 * its cooldown, then try networks by descending priority, preferring one with a cached ad. Static
 * fields hold shared state that OnDestroy resets.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PlayFab;

/// <summary>
/// Orders networks by the priority in their definitions, highest first; every network's myId must
/// have a loaded definition, because the lookup result is read directly.
/// </summary>
public class AdNetworkSorter : Comparer<VeltaliaBaseAdNetwork>
{
    public override int Compare(VeltaliaBaseAdNetwork x, VeltaliaBaseAdNetwork y)
    {
        AdNetworkDefinition defX = VeltaliaAdSystem.GetAdNetworkDefinitionByID(x.myId);
        AdNetworkDefinition defY = VeltaliaAdSystem.GetAdNetworkDefinitionByID(y.myId);

        // Negating the comparison reverses the natural order: priorities 1, 5 and 3 sort as 5, 3,
        // 1.
        return -defX.priority.CompareTo(defY.priority);
    }
}

public class VeltaliaAdSystem : MonoBehaviour
{
    /// <summary>
    /// Set by ForceStart once the networks are built; both request handlers fail every request
    /// while it is false.
    /// </summary>
    private bool _started = false;
    /// <summary>
    /// True between OnEnable and OnDisable; cacheOnStart waits on it together with _started.
    /// </summary>
    private bool _enabled = false;
    /// <summary>
    /// Keeps cacheOnStart from raising its startup requests more than once per instance.
    /// </summary>
    private bool _attemptedCacheOnLoad = false;
    /// <summary>
    /// Networks created by ForceStart in definition order; each request filters and sorts its own
    /// copy.
    /// </summary>
    private List<VeltaliaBaseAdNetwork> active_networks = new List<VeltaliaBaseAdNetwork>();

    /// <summary>
    /// Shared by all callers; Initialize replaces these only while def_loaded is false, and
    /// OnDestroy restores empty lists.
    /// </summary>
    private static List<AdNetworkDefinition> def_networks = new List<AdNetworkDefinition>();
    private static List<AdCampaignDefinition> def_campaigns = new List<AdCampaignDefinition>();
    private static VeltaliaAdSystem _instance = null;
    /// <summary>
    /// ForceStart reads this and then clears it, which empties the list the caller passed to
    /// Initialize, because the reference is kept rather than copied.
    /// </summary>
    private static List<AdNetworkSecretsDefinition> secrets_holder = null;
    private static bool def_loaded = false;
    private static bool _debug_log = false;
    private static bool _amazon = false;
    private static string _version = string.Empty;
    private static string _userid = string.Empty;

    /// <summary>
    /// Reads the current instance, so it needs Initialize to have run and OnDestroy not to have
    /// cleared _instance.
    /// </summary>
    public static List<VeltaliaBaseAdNetwork> ActiveNetworks
    {
        get
        {
            return _instance.active_networks;
        }
    }

    public static List<AdNetworkDefinition> AdNetworkDefinitions
    {
        get
        {
            return def_networks;
        }
    }

    /// <summary>
    /// Linear search returning the first definition whose id matches, or null when none does.
    /// </summary>
    public static AdNetworkDefinition GetAdNetworkDefinitionByID(string id)
    {
        for(int i = 0; i < def_networks.Count; ++i)
        {
            if(def_networks[i].id == id)
            {
                return def_networks[i];
            }
        }
        return null;
    }

    public static List<AdCampaignDefinition> AdCampaignDefinitions
    {
        get
        {
            return def_campaigns;
        }
    }

    /// <summary>
    /// Same first-match search over campaigns; a null result is what both request handlers report
    /// as an unknown campaign.
    /// </summary>
    public static AdCampaignDefinition GetAdCampaignDefinitionByID(string id)
    {
        for(int i = 0; i < def_campaigns.Count; ++i)
        {
            if(def_campaigns[i].id == id)
            {
                return def_campaigns[i];
            }
        }
        return null;
    }

    public static bool DebugLogs
    {
        get
        {
            return _debug_log;
        }
    }

    public static bool isAmazon
    {
        get
        {
            return _amazon;
        }
    }

    public static string GameVersion
    {
        get
        {
            return _version;
        }
    }

    public static string UserID
    {
        get
        {
            return _userid;
        }
    }

    /// <summary>
    /// Version, user id, store and debug settings are overwritten on every call, but definitions
    /// are taken and ForceStart is run only on the first call after startup or after OnDestroy.
    /// Later calls still replace secrets_holder, yet nothing reads it until the next reset.
    /// </summary>
    public static void Initialize(List<AdNetworkDefinition> networks, List<AdCampaignDefinition> campaigns, List<AdNetworkSecretsDefinition> secrets, string Version, string userID, bool enable_debug_logs = false, bool amazon = false)
    {
        _amazon = amazon;
        _version = Version;
        _userid = userID;
        _debug_log = enable_debug_logs;

        // Reuses an existing object named VeltaliaAdSystem and its component when present, so
        // repeated calls keep one instance.
        GameObject go = GameObject.Find("VeltaliaAdSystem");
        if(go == null)
        {
            go = new GameObject("VeltaliaAdSystem");
        }
        VeltaliaAdSystem adSystem = go.GetComponent<VeltaliaAdSystem>();
        if (adSystem == null)
        {
            adSystem = go.AddComponent<VeltaliaAdSystem>();
        }
        _instance = adSystem;

        secrets_holder = secrets;
        if (def_loaded == false)
        {
            def_networks = networks;
            def_campaigns = campaigns;
            def_loaded = true;
            adSystem.ForceStart();
        }
    }

    /// <summary>
    /// ForceStart does the same; either keeps the object and its network children alive across
    /// scene loads.
    /// </summary>
    void Start()
    {
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Resets every static field so the next Initialize loads definitions again and starts a fresh
    /// instance, then notifies subscribers through Terminated.
    /// </summary>
    void OnDestroy()
    {
        _instance = null;
        def_networks = new List<AdNetworkDefinition>();
        def_campaigns = new List<AdCampaignDefinition>();
        secrets_holder = null;
        def_loaded = false;
        _debug_log = false;
        _amazon = false;
        _version = string.Empty;
        _userid = string.Empty;

        VeltaliaAdEvents.OnTerminated();
    }

    /// <summary>
    /// Only checks for an object named VeltaliaAdSystem; it says nothing about _started or whether
    /// any network was created.
    /// </summary>
    public static bool Initialized
    {
        get
        {
            GameObject go = GameObject.Find("VeltaliaAdSystem");
            return go != null;
        }
    }

    /// <summary>
    /// Builds the network children once; it returns at once if already started or if no definitions
    /// have been loaded.
    /// </summary>
    private void ForceStart()
    {
        if(_started)
        {
            // Multiple .Initialize()
            return;
        }
        if(!def_loaded)
        {
            Debug.LogError("Trying to initialize ad system before any definition files have been loaded!");
            return;
        }
        _started = true;
        DontDestroyOnLoad(this.gameObject);
        // A network is created only when its definition is active and lists the current store
        // among its platforms: "amazon" when isAmazon is set, otherwise "google play".
        for(int i = 0; i < def_networks.Count; ++i)
        {
            AdNetworkDefinition def = def_networks[i];
            AdNetworkSecretsDefinition secrets = null;
            // Secrets are matched by id; when several entries share an id the last one wins, and a
            // network with no match gets null secrets. secrets_holder must be non-null here.
            for(int j = 0; j < secrets_holder.Count; ++j)
            {
                if(secrets_holder[j].id == def.id)
                { 
                    secrets = secrets_holder[j];
                }
            }
            if(def.active == false)
            {
                continue;
            }
            if(!isAmazon)
            {
                if(!def.platforms.Contains("google play"))
                {
                    continue;
                }
            }
            else
            {
                if(!def.platforms.Contains("amazon"))
                {
                    continue;
                }
            }
            GameObject go = new GameObject(def.name);
            VeltaliaBaseAdNetwork network = null;
            // Only "supersonic" and "TestAdNetwork" map to components; any other name still gets
            // an empty child object but adds nothing to active_networks.
            switch(def.name)
            {
                case "supersonic":
                {
                    network = go.AddComponent<SuperSonicAdNetwork>();
                }break;
                case "TestAdNetwork":
                {
                    network = go.AddComponent<TestAdNetwork>();
                }break;
            }
            if(network != null)
            {
                active_networks.Add(network);
                network.LoadFromDef(def, secrets);
            }
            go.transform.parent = this.transform;
        }

        secrets_holder.Clear();

        // Initialize network-managers.
        List<string> activatedNetworks = new List<string>();
        // Networks flagged manualInit are left out of the reported list yet still count toward the
        // initialized flag, so a single manual network reports true with an empty list.
        for(int i = 0; i < active_networks.Count; ++i)
        {
            if(active_networks[i].manualInit == false)
            {
                activatedNetworks.Add(active_networks[i].myId);
            }
        }

        VeltaliaAdEvents.OnInitialize(active_networks.Count > 0, activatedNetworks);
        // Started last, so the networks exist before any startup campaign request is raised.
        StartCoroutine(cacheOnStart());
    }

    /// <summary>
    /// Polls every 0.1 seconds until the component is both enabled and started, waits 5 more
    /// seconds, then raises a can-show request for each campaign marked attemptCacheOnStart. The
    /// requests go through VeltaliaAdEvents, so they reach canShowAdRequest and any other
    /// subscribers.
    /// </summary>
    private IEnumerator cacheOnStart()
    {
        if(_attemptedCacheOnLoad)
        {
            yield break;
        }
        _attemptedCacheOnLoad = true;
        while(_enabled==false||_started==false)
        {
            yield return new WaitForSeconds(0.1f);
        }
        yield return new WaitForSeconds(5.0f);
        for(int i = 0; i < def_campaigns.Count; ++i)
        {
            AdCampaignDefinition campaign = def_campaigns[i];
            if(!campaign.attemptCacheOnStart)
            {
                continue;
            }
            VeltaliaAdEvents.OnCanShowAdRequest(campaign.id, new Dictionary<string, object>());
        }
    }

    /// <summary>
    /// The events are static, so a disabled instance stops answering requests, and unsubscribing in
    /// OnDisable keeps a destroyed instance from receiving them.
    /// </summary>
    void OnEnable()
    {
        VeltaliaAdEvents.CanShowAdRequest += canShowAdRequest;
        VeltaliaAdEvents.PlayAdRequest += playAdRequest;
        _enabled = true;
    }

    void OnDisable()
    {
        _enabled = false;
        VeltaliaAdEvents.CanShowAdRequest -= canShowAdRequest;
        VeltaliaAdEvents.PlayAdRequest -= playAdRequest;
    }

    /// <summary>
    /// Writes into and returns the same dictionary: campaign arguments first, then campaign_id,
    /// reward_amount and reward_currency, so these fixed keys override same-named arguments.
    /// reward_amount is stored as text; an awardAmount of 5 becomes "5".
    /// </summary>
    private Dictionary<string, object> AddCampaignIntoExtra(AdCampaignDefinition def, Dictionary<string, object> extra)
    {
        List<string> keys = new List<string>(def.arguments.Keys);
        for(int i = 0; i < keys.Count; ++i)
        {
            string s = keys[i];
            if(extra.ContainsKey(s))
            {
                extra[s] = def.arguments[s];
            }
            else
            {
                extra.Add(s, def.arguments[s]);
            }
        }

        if(extra.ContainsKey("campaign_id"))
        {
            extra["campaign_id"] = def.id;
        }
        else
        {
            extra.Add("campaign_id", def.id);
        }

        if(extra.ContainsKey("reward_amount"))
        {
            extra["reward_amount"] = def.awardAmount.ToString();
        }
        else
        {
            extra.Add("reward_amount", def.awardAmount.ToString());
        }

        if(extra.ContainsKey("reward_currency"))
        {
            extra["reward_currency"] = def.awardType;
        }
        else
        {
            extra.Add("reward_currency", def.awardType);
        }

        // When forceCampaignReward is false, any force_campaign_reward value already in extra or
        // copied from the arguments is left as it is.
        if(def.forceCampaignReward)
        {
            if(extra.ContainsKey("force_campaign_reward"))
            {
                extra["force_campaign_reward"] = "true";
            }
            else
            {
                extra.Add("force_campaign_reward", "true");
            }
        }
        return extra;
    }

    /// <summary>
    /// Adds force_campaign_reward = "true" when the campaign named by extra's campaign_id asks for
    /// it, through forceCampaignReward or an argument equal to "true". It edits extra in place,
    /// never removes the key, and returns extra unchanged when campaign_id is missing or unknown,
    /// logging only when debug logs are on.
    /// </summary>
    public static Dictionary<string, object> InsertCampaignForceReward(Dictionary<string, object> extra)
    {
        if(!extra.ContainsKey("campaign_id"))
        {
            if(DebugLogs)
            {
                Debug.LogError("Couldn't insert campaign extras since extra has no campaign_id");
            }
            return extra;
        }
        AdCampaignDefinition def = GetAdCampaignDefinitionByID(extra["campaign_id"] as string);
        if(def == null)
        {
            if(DebugLogs)
            {
                Debug.LogError("Couldn't insert campaign extras since defined campaign does not exist! " + extra["campaign_id"]);
            }
            return extra;
        }
        if(def.forceCampaignReward || (def.arguments.ContainsKey("force_campaign_reward") && def.arguments["force_campaign_reward"] as string == "true"))
        {
            if(extra.ContainsKey("force_campaign_reward"))
            {
                extra["force_campaign_reward"] = "true";
            }
            else
            {
                extra.Add("force_campaign_reward", "true");
            }
        }
        return extra;
    }

    /// <summary>
    /// Raises OnCanShowAdResponse with true and the chosen network and ad type, or false with an
    /// error in extra; when it starts caching instead, it returns without raising any response
    /// here. The checks run in order: started, known campaign, cooldown, cached ads, then caching.
    /// </summary>
    private void canShowAdRequest(string id, Dictionary<string, object> extra)
    {
        AdCampaignDefinition campaignDef = GetAdCampaignDefinitionByID(id);
        // Sends a failure and stops there.
        if(!_started)
        {
            Dictionary<string, object> failure;
            // Failures are built on a copy, so the error key is never written into the caller's
            // dictionary.
            failure = new Dictionary<string, object>(extra);
            if(failure.ContainsKey("error"))
            {
                failure["error"] = "GAS has not been initialized.";
            }
            else
            {
                failure.Add("error","GAS has not been initialized.");
            }
            VeltaliaAdEvents.OnCanShowAdResponse(campaignDef == null ? id : campaignDef.id, false, failure);
            return;
        }
        if(campaignDef == null)
        {
            Dictionary<string, object> failure;
            failure = new Dictionary<string, object>(extra);
            if(failure.ContainsKey("error"))
            {
                failure["error"] = "Need a campaign id to be able to track.";
            }
            else
            {
                failure.Add("error","Need a campaign id to be able to track.");
            }
            VeltaliaAdEvents.OnCanShowAdResponse(id, false, failure);
            return;
        }
        // From here on the caller's own extra carries the campaign arguments and reward keys,
        // because AddCampaignIntoExtra edits it in place.
        extra = AddCampaignIntoExtra(campaignDef, extra);
        // Get latest play timestamp
        Dictionary<string, object> campaignQuery = new Dictionary<string, object>();
        Dictionary<string, object> requestedPlayed = null;
        // Starting at long.MinValue lets any parsed value, even 0 from a failed parse, become the
        // newest; the newest played_timestamp across all active networks decides the cooldown.
        long requestedPlayedTimestamp = long.MinValue;
        long playedTimestamp = 0;
        campaignQuery.Add("campaign_id", id);
        for(int i = 0; i < active_networks.Count; ++i)
        {
            Dictionary<string, object> latestPlayed = active_networks[i].GetLatestPlayedExtra(campaignQuery);
            if(latestPlayed != null)
            {
                // The entry must contain played_timestamp as a string holding a DateTime.ToBinary
                // value.
                long.TryParse(latestPlayed["played_timestamp"] as string, out playedTimestamp);
                if(playedTimestamp > requestedPlayedTimestamp)
                {
                    requestedPlayedTimestamp = playedTimestamp;
                    requestedPlayed = latestPlayed;
                }
            }
        }
        if(requestedPlayed != null)
        {
            // The stored time is read as UTC. With invalidateForSeconds 300 and a play 120 seconds
            // ago, 120 < 300 and the request fails; at 300 seconds or more it goes on.
            var playedAt = System.DateTime.SpecifyKind(System.DateTime.FromBinary(requestedPlayedTimestamp), System.DateTimeKind.Utc);
            var secondsSincePlayed = (int)System.DateTime.UtcNow.Subtract(playedAt).TotalSeconds;
            if(secondsSincePlayed < campaignDef.invalidateForSeconds)
            {
                Dictionary<string, object> invalidated;
                invalidated = new Dictionary<string, object>(extra);
                if(invalidated.ContainsKey("error"))
                {
                    invalidated["error"] = "Cannot request ad. Campaign invalidated temporarily. " + campaignDef.id;
                }
                else
                {
                    invalidated.Add("error","Cannot request ad. Campaign invalidated temporarily. " + campaignDef.id);
                }
                VeltaliaAdEvents.OnCanShowAdResponse(campaignDef.id, false, invalidated);
                return;
            }
        }
        AdNetworkSorter sorter = new AdNetworkSorter();
        List<VeltaliaBaseAdNetwork> networks = new List<VeltaliaBaseAdNetwork>();
        for(int i = 0; i < active_networks.Count; ++i)
        {
            // An empty useNetworks allows every active network; otherwise the network's myName
            // must be listed. Names under network_failure, which must be a List<string>, are
            // skipped.
            if(campaignDef.useNetworks.Count == 0 || campaignDef.useNetworks.Contains(active_networks[i].myName))
            {
                if(extra.ContainsKey("network_failure"))
                {
                    List<string> failedNetworks = extra["network_failure"] as List<string>;
                    if(failedNetworks.Contains(active_networks[i].myName))
                    {
                        continue;
                    }
                }
                networks.Add(active_networks[i]);
            }
        }
        // Priority order decides which network wins when several hold a cached ad.
        networks.Sort(sorter);
        int selectIndex = -1;
        for(int i = 0; i < networks.Count; ++i)
        {
            // AdCached reports through selectIndex which entry of applicableAdTypes is ready, and
            // that index picks the type sent back.
            if(networks[i].AdCached(campaignDef.id, extra, out selectIndex))
            {
                Dictionary<string, object> response;
                response = new Dictionary<string, object>(extra);
                if(response.ContainsKey("type"))
                {
                    response["type"] = campaignDef.applicableAdTypes[selectIndex];
                }
                else
                {
                    response.Add("type", campaignDef.applicableAdTypes[selectIndex]);
                }
                if(response.ContainsKey("network"))
                {
                    response["network"] = networks[i].myName;
                }
                else
                {
                    response.Add("network", networks[i].myName);
                }
                if(response.ContainsKey("campaign_id"))
                {
                    response["campaign_id"] = campaignDef.id;
                }
                else
                {
                    response.Add("campaign_id", campaignDef.id);
                }
                VeltaliaAdEvents.OnCanShowAdResponse(campaignDef.id, true, response);
                return;
            }
        }
        // With nothing cached, caching starts on the first network in priority order that is safe
        // to cache and supports one of the campaign's ad types, tried in list order; only one
        // Cache call is made per request.
        for(int i = 0; i < networks.Count; ++i)
        {
            if(networks[i].SafeToCache())
            {
                for(int j = 0; j < campaignDef.applicableAdTypes.Count; ++j)
                {
                    if(networks[i].Can(campaignDef.applicableAdTypes[j]))
                    {
                        networks[i].Cache(campaignDef.applicableAdTypes[j], extra);
                        return;
                    }
                }
            }
        }
        // Reached only when no network has a cached ad and none can start caching.
        Dictionary<string, object> unavailable;
        unavailable = new Dictionary<string, object>(extra);
        if(unavailable.ContainsKey("error"))
        {
            unavailable["error"] = "Unable to cache an ad on any networks. " + campaignDef.id;
        }
        else
        {
            unavailable.Add("error","Unable to cache an ad on any networks. " + campaignDef.id);
        }
        VeltaliaAdEvents.OnCanShowAdResponse(campaignDef.id, false, unavailable);
    }

    /// <summary>
    /// Plays an ad for a campaign, or raises OnAdFailedResponse with a message as the response
    /// argument and under extra["error"]. It follows canShowAdRequest step by step but plays a
    /// cached ad instead of reporting it; with nothing cached it plays directly on a network with
    /// canCacheFromPlay, or caches with "play" as the extra argument.
    /// </summary>
    private void playAdRequest(string id, Dictionary<string, object> extra)
    {
        Dictionary<string, object> failure;
        AdCampaignDefinition campaignDef = GetAdCampaignDefinitionByID(id);
        // As in the can-show path, a failure is sent and the request ends.
        if(!_started)
        {
            failure = new Dictionary<string, object>(extra);
            if(failure.ContainsKey("error"))
            {
                failure["error"] = "GAS has not been initialized.";
            }
            else
            {
                failure.Add("error","GAS has not been initialized.");
            }
            VeltaliaAdEvents.OnAdFailedResponse(campaignDef == null ? id : campaignDef.id, failure["error"] as string, failure);
            return;
        }
        if(campaignDef == null)
        {
            failure = new Dictionary<string, object>(extra);
            if(failure.ContainsKey("error"))
            {
                failure["error"] = "Need a campaign id to be able to track.";
            }
            else
            {
                failure.Add("error","Need a campaign id to be able to track.");
            }
            VeltaliaAdEvents.OnAdFailedResponse(id, failure["error"] as string, failure);
            return;
        }
        extra = AddCampaignIntoExtra(campaignDef, extra);
        // Get latest play timestamp
        Dictionary<string, object> campaignQuery = new Dictionary<string, object>();
        Dictionary<string, object> requestedPlayed = null;
        long requestedPlayedTimestamp = long.MinValue;
        long playedTimestamp = 0;
        campaignQuery.Add("campaign_id", id);
        for(int i = 0; i < active_networks.Count; ++i)
        {
            Dictionary<string, object> latestPlayed = active_networks[i].GetLatestPlayedExtra(campaignQuery);
            if(latestPlayed != null)
            {
                long.TryParse(latestPlayed["played_timestamp"] as string, out playedTimestamp);
                if(playedTimestamp > requestedPlayedTimestamp)
                {
                    requestedPlayedTimestamp = playedTimestamp;
                    requestedPlayed = latestPlayed;
                }
            }
        }
        if(requestedPlayed != null)
        {
            var playedAt = System.DateTime.SpecifyKind(System.DateTime.FromBinary(requestedPlayedTimestamp), System.DateTimeKind.Utc);
            var secondsSincePlayed = (int)System.DateTime.UtcNow.Subtract(playedAt).TotalSeconds;
            if(secondsSincePlayed < campaignDef.invalidateForSeconds)
            {
                Dictionary<string, object> invalidated;
                invalidated = new Dictionary<string, object>(extra);
                if(invalidated.ContainsKey("error"))
                {
                    // The message states the remaining wait: with invalidateForSeconds 300 and 120
                    // seconds elapsed it says 180 seconds.
                    invalidated["error"] = "This campaign needs " + (campaignDef.invalidateForSeconds - secondsSincePlayed) + " seconds to pass to play. " + campaignDef.id;
                }
                else
                {
                    invalidated.Add("error","This campaign needs " + (campaignDef.invalidateForSeconds - secondsSincePlayed) + " seconds to pass to play. " + campaignDef.id);
                }
                VeltaliaAdEvents.OnAdFailedResponse(campaignDef.id, "This campaign needs " + (campaignDef.invalidateForSeconds - secondsSincePlayed) + " seconds to pass to play. " + campaignDef.id, invalidated);
                return;
            }
        }
        AdNetworkSorter sorter = new AdNetworkSorter();
        List<VeltaliaBaseAdNetwork> networks = new List<VeltaliaBaseAdNetwork>();
        for(int i = 0; i < active_networks.Count; ++i)
        {
            // Tests the same two conditions as canShowAdRequest in the other order, which selects
            // the same networks.
            if(extra.ContainsKey("network_failure"))
            {
                List<string> failedNetworks = extra["network_failure"] as List<string>;
                if(failedNetworks.Contains(active_networks[i].myName))
                {
                    continue;
                }
            }
            if(campaignDef.useNetworks.Count == 0 || campaignDef.useNetworks.Contains(active_networks[i].myName))
            {
                networks.Add(active_networks[i]);
            }
        }
        networks.Sort(sorter);
        int selectIndex = -1;
        for(int i = 0; i < networks.Count; ++i)
        {
            if(networks[i].AdCached(campaignDef.id, extra, out selectIndex))
            {
                networks[i].Play(campaignDef.applicableAdTypes[selectIndex], extra);
                return;
            }
        }
        for(int i = 0; i < networks.Count; ++i)
        {
            if(networks[i].SafeToCache())
            {
                for(int j = 0; j < campaignDef.applicableAdTypes.Count; ++j)
                {
                    if(networks[i].Can(campaignDef.applicableAdTypes[j]))
                    {
                        if(networks[i].canCacheFromPlay)
                        {
                            // Skip caching for this network since it doesn't have anything cached and play supports it.
                            networks[i].Play(campaignDef.applicableAdTypes[j], extra);
                            return;
                        }
                        // Other networks cache with "play" passed as the third argument, and
                        // nothing more is raised here.
                        networks[i].Cache(campaignDef.applicableAdTypes[j], extra, "play");
                        return;
                    }
                }
            }
        }
        Dictionary<string, object> unavailable;
        unavailable = new Dictionary<string, object>(extra);
        if(unavailable.ContainsKey("error"))
        {
            unavailable["error"] = "Unable to play an ad on any networks. " + campaignDef.id;
        }
        else
        {
            unavailable.Add("error","Unable to play an ad on any networks. " + campaignDef.id);
        }
        // In this case the response argument and extra["error"] carry different messages.
        VeltaliaAdEvents.OnAdFailedResponse(campaignDef.id, "All defined ad networks are used up for this campaign. " + campaignDef.id , unavailable);
    }
}
