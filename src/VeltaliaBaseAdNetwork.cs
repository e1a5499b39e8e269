/*
 * Base MonoBehaviour for an ad network adapter that tracks each ad as a string-keyed dictionary
 * moving between caching, cached, playing, played and failed lists. Cache and Play write the type
 * and network into the caller's dictionary and hand it to the subclass's DoCache or DoPlay. The
 * protected Event_* methods find the tracked entry by comparing the match_passive keys, update its
 * status, and raise VeltaliaAdEvents responses. Startup runs in Start with every campaign id, or
 * waits for a ManualNetworkInitialize event, and eventsConnected keeps ConnectEvents and
 * DisconnectEvents paired. Named coroutines turn cache or play operations that take too long into
 * failures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using PlayFab;

public abstract class VeltaliaBaseAdNetwork : MonoBehaviour
{
    /// <summary>
    /// True while ConnectEvents has run with no matching DisconnectEvents. Every lifecycle path
    /// checks it so the two calls are never doubled.
    /// </summary>
    protected bool eventsConnected = false;
    /// <summary>
    /// Set only after Initialize returns true. OnEnable and OnDisable act only once this is set, so
    /// before that Start or ManuaInitialize own the event connection.
    /// </summary>
    protected bool started = false;

    /// <summary>
    /// Set when _PlayTimeOut starts running and cleared when it is stopped or fires, so
    /// StartPlayTimer knows whether a previous timer needs stopping.
    /// </summary>
    bool play_timer_running = false;
    /// <summary>
    /// Copy of the entry that Event_AdPlaying moved to playing. If _PlayTimeOut fires, it reports
    /// the failure with this copy.
    /// </summary>
    Dictionary<string, object> play_unhandled_extra = null;

    /// <summary>
    /// The cache-side counterparts of the play timer flag and copy, used by StartCacheTimer and
    /// _CacheTimeOut.
    /// </summary>
    bool cache_timer_running = false;
    Dictionary<string, object> cache_unhandled_extra = null;

    public string myId;
    public string myName;
    public int priority;

    /// <summary>
    /// Play caps checked by SafeToCache. Zero on either cap means that cap is unlimited.
    /// </summary>
    public int maxHour;
    public int maxDay;

    /// <summary>
    /// UTC times added by SetAdPlayed, one per completed play. SafeToCache counts these against the
    /// hourly and daily caps.
    /// </summary>
    public List<DateTime> history = new List<DateTime>();

    public bool canCacheFromPlay;

    /// <summary>
    /// Network arguments from the definition. The timeout coroutines read "play_timeout" and
    /// "cache_timeout" from here as strings holding seconds.
    /// </summary>
    public Dictionary<string, object> extra_params = new Dictionary<string, object>();

    /// <summary>
    /// Keys compared by CheckExtrasMatchAsStrings to decide whether two extras describe the same
    /// ad. LoadFromDef falls back to campaign_id, type and network when the list is empty.
    /// </summary>
    public List<string> match_passive = new List<string>();

    /// <summary>
    /// When true, Start only subscribes to ManualNetworkInitialize and defers initialization until
    /// that event names this network.
    /// </summary>
    public bool manualInit;

    /// <summary>
    /// Ad types that Can accepts. Cache and Play do nothing for any other type.
    /// </summary>
    protected List<string> compatible_types = new List<string>();

    /// <summary>
    /// Lifecycle lists. Event_AdCaching adds to caching_ads, SetAdCachedFromCaching moves entries
    /// to cached_ads, SetAdNotCaching and SetAdNotCached copy them into cached_failed. The same
    /// dictionary object is moved between lists rather than cloned.
    /// </summary>
    protected List<Dictionary<string, object>> cached_ads = new List<Dictionary<string, object>>();
    protected List<Dictionary<string, object>> caching_ads = new List<Dictionary<string, object>>();
    protected List<Dictionary<string, object>> cached_failed = new List<Dictionary<string, object>>();

    /// <summary>
    /// SetAdPlaying moves cached entries here, SetAdPlayed moves them on to played_ads, and
    /// SetAdNotPlayed adds them to played_failed.
    /// </summary>
    protected List<Dictionary<string, object>> playing_ads = new List<Dictionary<string, object>>();
    protected List<Dictionary<string, object>> played_ads = new List<Dictionary<string, object>>();
    protected List<Dictionary<string, object>> played_failed = new List<Dictionary<string, object>>();

    /// <summary>
    /// Copy of the secret definition's arguments made by LoadFromDef, kept separate from
    /// extra_params.
    /// </summary>
    protected Dictionary<string, object> secrets = new Dictionary<string, object>();

    /// <summary>
    /// This and the properties below return the live lists themselves, so callers that change them
    /// change the tracked state.
    /// </summary>
    public List<string> CompatibleTypes {
        get {
            return compatible_types;
        }
    }

    public List<Dictionary<string, object>> CachedAds
    {
        get
        {
            return cached_ads;
        }
    }

    public List<Dictionary<string, object>> CachingAds
    {
        get
        {
            return caching_ads;
        }
    }

    public List<Dictionary<string, object>> FailedCachedAds
    {
        get
        {
            return cached_failed;
        }
    }

    public List<Dictionary<string, object>> PlayingAds
    {
        get
        {
            return playing_ads;
        }
    }

    public List<Dictionary<string, object>> PlayedAds
    {
        get
        {
            return played_ads;
        }
    }
    public List<Dictionary<string, object>> FailedPlayedAds
    {
        get
        {
            return played_failed;
        }
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality. An empty compatible_types list means no type is
    /// accepted.
    /// </summary>
    public virtual bool Can(string type)
    {
        for (int i = 0; i < compatible_types.Count; i++)
        {
            if (compatible_types[i] == type)
            {
                return true;
            }
        }
        return false;
    }

    #region Methods/Events to implement in base classes

    /// <summary>
    /// Cache and Play call these after validating the type and writing type and network into extra.
    /// </summary>
    protected abstract void DoCache(string type, Dictionary<string, object> extra);
    protected abstract void DoPlay(string type, Dictionary<string, object> extra);
    /// <summary>
    /// Receives campaign ids. Returning false makes the caller disconnect events again and leave
    /// started false.
    /// </summary>
    protected abstract bool Initialize(List<string> ids);

    /// <summary>
    /// Called only under the eventsConnected guard, so each Connect is matched by at most one
    /// Disconnect.
    /// </summary>
    protected abstract void ConnectEvents();
    protected abstract void DisconnectEvents();

    #endregion

    #region Unity Events/Functions

    void Start()
    { 
        // Manual mode subscribes and stops here. Initialization then happens in ManuaInitialize
        // when the event fires.
        if (manualInit) {
            VeltaliaAdEvents.ManualNetworkInitialize += ManuaInitialize;
            return;
        }

        if (!started)
        {
            // Events are connected before Initialize and disconnected again if it fails, so a
            // network that fails to start keeps no handlers attached.
            if (!eventsConnected)
            {
                ConnectEvents();
                eventsConnected = true;
            }

            // Create our list of strings to init with :)
            List<string> LOL = new List<string>();
            // Passes every campaign definition's id, whether or not this network supports that
            // campaign's ad types.
            List<AdCampaignDefinition> defs = VeltaliaAdSystem.AdCampaignDefinitions;
            for (int i = 0; i < defs.Count; i++) {
                LOL.Add(defs[i].id);
            }

            // On failure started stays false. Unity calls Start only once, so nothing here
            // retries.
            if (Initialize(LOL))
            {
                VeltaliaAdEvents.OnNetworkInitialized(myName);
                started = true;
            } else {
                if (eventsConnected)
                {
                    DisconnectEvents();
                    eventsConnected = false;
                }
            }
        }
    }

    /// <summary>
    /// An empty network name addresses every network, any other name only the one whose myName
    /// matches. Once started, later events are ignored. A failed attempt leaves started false, so a
    /// later event can try again with a new campaign list.
    /// </summary>
    protected void ManuaInitialize(string network, List<string> campaigns) {
        if (!started)
        {
            if (network == string.Empty || network == myName)
            {
                if (!eventsConnected)
                {
                    ConnectEvents();
                    eventsConnected = true;
                }

                if (Initialize(campaigns))
                {
                    VeltaliaAdEvents.OnNetworkInitialized(myName);
                    started = true;
                }
                else
                {
                    if (eventsConnected)
                    {
                        DisconnectEvents();
                        eventsConnected = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reconnects only after a successful initialization. Before that, connection belongs to Start
    /// or ManuaInitialize.
    /// </summary>
    void OnEnable()
    {
        if (started && !eventsConnected)
        {
            ConnectEvents();
            eventsConnected = true;
        }
    }

    void OnDisable()
    {
        if (started && eventsConnected)
        {
            DisconnectEvents();
            eventsConnected = false;
        }
    }

    /// <summary>
    /// Unsubscribes from the manual event it subscribed to in Start. It then disconnects whether or
    /// not initialization succeeded, since a failed initialization has already disconnected.
    /// </summary>
    void OnDestroy()
    {
        if (manualInit) {
            VeltaliaAdEvents.ManualNetworkInitialize -= ManuaInitialize;
        }

        if (eventsConnected)
        {
            DisconnectEvents();
            eventsConnected = false;
        }
    }

    #endregion

    /// <summary>
    /// Copies configuration from the definitions. Start reads manualInit, so this must run before
    /// Start to pick the startup path. compatible_types, extra_params and match_passive point at
    /// the definition's own objects, so the default keys added below also land in
    /// definition.extraMatch_Passive.
    /// </summary>
    public void LoadFromDef(AdNetworkDefinition definition, AdNetworkSecretsDefinition secret) {
        myId = definition.id;
        myName = definition.name;
        priority = definition.priority;

        maxHour = definition.maxPerHour;
        maxDay = definition.maxPerDay;

        canCacheFromPlay = definition.canCacheFromPlay;
        manualInit = definition.manualInit;

        compatible_types = definition.validAdTypes;
        extra_params = definition.arguments;

        match_passive = definition.extraMatch_Passive;

        if (match_passive.Count == 0)
        {
            match_passive.Add("campaign_id");
            match_passive.Add("type");
            match_passive.Add("network");
        }

        // A null secret keeps the current secrets. Otherwise the arguments are copied into a new
        // dictionary.
        if (secret != null)
        {
            secrets = new Dictionary<string, object>(secret.arguments);
        }
    }

    /// <summary>
    /// Counts recorded plays no older than one hour and no older than one day, measured from
    /// UtcNow. For example, with maxHour 2 and plays 10 and 50 minutes ago, playsInHour is 2, which
    /// is not below 2, so the method returns false. A play within the hour also counts toward the
    /// day.
    /// </summary>
    public bool SafeToCache()
    {
        history.Sort();

        int playsInHour = 0;
        int playsInDay = 0;

        for (int i = history.Count - 1; i >= 0; i--)
        {
            TimeSpan interval = DateTime.UtcNow.Subtract(history[i]);
            if (interval.TotalHours <= 1)
            {
                playsInHour++;
            }
            if (interval.TotalDays <= 1)
            {
                playsInDay++;
            }
        }

        // A cap of zero passes that half of the test whatever the count.
        return ((playsInHour < maxHour || maxHour == 0) && (playsInDay < maxDay || maxDay == 0));
    }

    /// <summary>
    /// Changes the caller's dictionary in place and returns the same object, overwriting any
    /// network name already there.
    /// </summary>
    protected virtual Dictionary<string, object> AddNetwork(Dictionary<string, object> extra)
    {
        if (extra.ContainsKey("network"))
        {
            extra["network"] = myName;
        }
        else
        {
            extra.Add("network", myName);
        }
        return extra;
    }

    /// <summary>
    /// Moves the newest matching cached entry to cached_failed with status "caching failed". With
    /// no match, it returns a new empty dictionary that is stored nowhere.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdNotCached(Dictionary<string, object> extra)
    {
        for (int i = cached_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, cached_ads[i], match_passive.ToArray()))
            {
                Dictionary<string, object> retval = cached_ads[i];
                if (retval.ContainsKey("status"))
                {
                    retval["status"] = "caching failed";
                }
                else
                {
                    retval.Add("status", "caching failed");
                }
                cached_failed.Add(retval);
                cached_ads.RemoveAt(i);
                return retval;
            }
        }

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Takes the newest match, as the other lookups do, and replaces the entry with a new merged
    /// dictionary. References held to the old entry stop tracking the list.
    /// </summary>
    protected virtual bool UpdateExtraInList(Dictionary<string, object> extra, List<Dictionary<string, object>> list, List<string> extra_passive = null) {
        // The matcher list is rebuilt for each entry. extra_passive keys are added to
        // match_passive, which only adds more keys that must agree when both sides have them.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            List<string> matchers = new List<string>(match_passive);
            if (extra_passive != null)
            {
                matchers.AddRange(extra_passive);
            }

            if (CheckExtrasMatchAsStrings(extra, list[i], matchers.ToArray()))
            {
                // The list slot gets a new dictionary in which extra's values win. A reference
                // held to the old entry, including one kept in another list, no longer sees later
                // changes.
                list[i] = MergeExtras(extra, list[i]);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the live entry, so changes to the result change cached_ads. With no match, a new
    /// empty dictionary is returned.
    /// </summary>
    protected virtual Dictionary<string, object> GetCachedExtra(Dictionary<string, object> extra)
    {
        for (int i = cached_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, cached_ads[i], match_passive.ToArray()))
            {
                return cached_ads[i];
            }
        }

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Searches playing_ads first on the passive keys and reports a hit through found_in_playing.
    /// played_ads is then searched with played_timestamp added. When both sides carry a timestamp
    /// they must agree, and an extra without one matches on the passive keys alone.
    /// </summary>
    protected virtual Dictionary<string, object> GetPlayedExtra(Dictionary<string, object> extra, bool check_in_playing_too, out bool found_in_playing)
    {
        if (check_in_playing_too)
        {
            for (int i = playing_ads.Count - 1; i >= 0; i--)
            {
                // Only compare on passive 
                if (CheckExtrasMatchAsStrings(extra, playing_ads[i], match_passive.ToArray()))
                {
                    found_in_playing = true;
                    return playing_ads[i];
                }
            }
        }

        for (int i = played_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            List<string> match_plus = new List<string>(match_passive);
            match_plus.Add("played_timestamp");

            if (CheckExtrasMatchAsStrings(extra, played_ads[i], match_plus.ToArray()))
            {
                found_in_playing = false;
                return played_ads[i];
            }
        }

        found_in_playing = false;

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Unlike the other lookups, this returns null rather than an empty dictionary when nothing
    /// matches, and also when any matching entry has a missing or unparsable played_timestamp.
    /// </summary>
    public virtual Dictionary<string, object> GetLatestPlayedExtra(Dictionary<string, object> extra)
    {
        List<Dictionary<string, object>> found_ads = new List<Dictionary<string, object>>();

        for (int i = played_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, played_ads[i], match_passive.ToArray()))
            {
                found_ads.Add(played_ads[i]);
            }
        }

        // Starting at long.MinValue lets any parsed timestamp win the first comparison, while -1
        // marks that nothing has been chosen yet.
        long latest_timestamp = long.MinValue;
        int latest_index = -1;

        // Find our latest one :D
        for (int i = found_ads.Count - 1; i >= 0; i--)
        {
            if (!found_ads[i].ContainsKey("played_timestamp"))
            {
                Debug.LogError("Somehow we set an ad as played without giving a timestamp! Should not happen!");
                return null;
            }

            long current_timestamp = 0;
            // Timestamps come from UtcNow.ToBinary. For UTC values that encoding keeps time order,
            // so the larger number is the later play.
            if (!long.TryParse(found_ads[i]["played_timestamp"] as string, out current_timestamp))
            {
                Debug.LogError("Somehow we set an ad as played without giving a proper timestamp! Should not happen!");
                return null;
            }

            // Uses strict greater-than, so on a tie the entry earlier in played_ads wins, because
            // found_ads is scanned from its end.
            if (current_timestamp > latest_timestamp)
            {
                latest_timestamp = current_timestamp;
                latest_index = i;
            }
        }

        // We haven't found anything, return null
        if (latest_index == -1)
        {
            return null;
        }

        return found_ads[latest_index];
    }

    /// <summary>
    /// Moves the newest matching caching entry to cached_ads with status "cached". With no match, a
    /// copy of extra with that status is added to cached_ads, and the caller's extra, which has no
    /// status added, is returned.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdCachedFromCaching(Dictionary<string, object> extra)
    {
        for (int i = caching_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, caching_ads[i], match_passive.ToArray()))
            {
                Dictionary<string, object> retval = caching_ads[i];
                if (retval.ContainsKey("status"))
                {
                    retval["status"] = "cached";
                }
                else
                {
                    retval.Add("status", "cached");
                }
                cached_ads.Add(retval);
                caching_ads.RemoveAt(i);
                return retval;
            }
        }

        // If it wasn't already there. SHOULDN'T happen.. but, like. whatev :)
        Dictionary<string, object> returnVal = new Dictionary<string, object>(extra);
        if (returnVal.ContainsKey("status"))
        {
            returnVal["status"] = "cached";
        }
        else
        {
            returnVal.Add("status", "cached");
        }
        cached_ads.Add(returnVal);
        return extra;
    }

    /// <summary>
    /// Adds the newest matching caching entry to cached_failed with status "caching failed". If
    /// extra has failed_by_timeout "true", the same object also stays in caching_ads, so a later
    /// Event_AdCached can still find it and move it to cached.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdNotCaching(Dictionary<string, object> extra)
    {
        for (int i = caching_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, caching_ads[i], match_passive.ToArray()))
            {
                Dictionary<string, object> retVal = caching_ads[i];
                if (retVal.ContainsKey("status"))
                {
                    retVal["status"] = "caching failed";
                }
                else
                {
                    retVal.Add("status", "caching failed");
                }
                cached_failed.Add(retVal);

                // Removal happens unless failed_by_timeout is exactly "true". A missing key or any
                // other value removes the entry.
                if (!extra.ContainsKey("failed_by_timeout") || string.Compare(extra["failed_by_timeout"] as string, "true") != 0)
                {
                    caching_ads.RemoveAt(i);
                }
                return retVal;
            }
        }

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Moves the newest matching cached entry to playing_ads. The incoming campaign_id is copied
    /// onto it first, because a match may have been decided on other keys when the cached entry had
    /// none.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdPlaying(Dictionary<string, object> extra)
    {
        for (int i = cached_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, cached_ads[i], match_passive.ToArray()))
            {
                if (extra.ContainsKey("campaign_id") )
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

                Dictionary<string, object> retVal = cached_ads[i];
                if (retVal.ContainsKey("status"))
                {
                    retVal["status"] = "playing";
                }
                else
                {
                    retVal.Add("status", "playing");
                }
                playing_ads.Add(retVal);
                cached_ads.RemoveAt(i);
                return retVal;
            }
        }

        // Shouldn't happen. but. whatev :)
        Dictionary<string, object> returnVal = new Dictionary<string, object>(extra);
        if (returnVal.ContainsKey("status"))
        {
            returnVal["status"] = "playing";
        }
        else
        {
            returnVal.Add("status", "playing");
        }
        playing_ads.Add(returnVal);
        return extra;
    }

    /// <summary>
    /// Moves the matching playing entry to played_ads, stamps played_timestamp with UtcNow.ToBinary
    /// as a string, and records the play in history for SafeToCache.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdPlayed(Dictionary<string, object> extra)
    {
        for (int i = playing_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive (Also remove type since played ads wont match that.)
            List<string> match_plus = new List<string>(match_passive);
            // "type" is removed from the match keys here, so a completion event whose type differs
            // from the playing entry still matches on the other keys.
            if (match_plus.Contains("type") ) {
                match_plus.Remove("type");
            }

            if (CheckExtrasMatchAsStrings(extra, playing_ads[i], match_plus.ToArray()))
            {
                Dictionary<string, object> retVal = playing_ads[i];
                if (retVal.ContainsKey("played_timestamp"))
                {
                    retVal["played_timestamp"] = DateTime.UtcNow.ToBinary().ToString();
                }
                else
                {
                    retVal.Add("played_timestamp", DateTime.UtcNow.ToBinary().ToString());
                }
                if (retVal.ContainsKey("status"))
                {
                    retVal["status"] = "played";
                }
                else
                {
                    retVal.Add("status", "played");
                }
                history.Add(DateTime.UtcNow);
                playing_ads.RemoveAt(i);
                played_ads.Add(retVal);
                return retVal;
            }
        }

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    /// <summary>
    /// Adds the newest matching playing entry to played_failed. If failed_by_timeout is "true", the
    /// entry also stays in playing_ads, so a late success or dismiss event can still be matched
    /// through GetPlayedExtra.
    /// </summary>
    protected virtual Dictionary<string, object> SetAdNotPlayed(Dictionary<string, object> extra)
    {
        for (int i = playing_ads.Count - 1; i >= 0; i--)
        {
            // Only compare on passive 
            if (CheckExtrasMatchAsStrings(extra, playing_ads[i], match_passive.ToArray()))
            {
                Dictionary<string, object> retVal = playing_ads[i];
                if (retVal.ContainsKey("status"))
                {
                    retVal["status"] = "playing failed";
                }
                else
                {
                    retVal.Add("status", "playing failed");
                }
                played_failed.Add(retVal);

                if (!extra.ContainsKey("failed_by_timeout") || string.Compare(extra["failed_by_timeout"] as string, "true") != 0)
                {
                    playing_ads.RemoveAt(i);
                }
                return retVal;
            }
        }

        // Shouldn't happen. but. whatev :)
        return new Dictionary<string, object>();
    }

    #region Can/Do Ads Functions

    /// <summary>
    /// Tries the campaign's applicable types in order, skipping those Can rejects, and writes each
    /// tried type into the caller's extra. That change stays after the call. The out index points
    /// into campaign_def.applicableAdTypes, not into compatible_types. An unknown campaign id
    /// yields -1 and false.
    /// </summary>
    public virtual bool AdCached(string id, Dictionary<string, object> extra, out int applicableType_i)
    {
        AdCampaignDefinition campaign_def = VeltaliaAdSystem.GetAdCampaignDefinitionByID(id);
        if (campaign_def == null)
        {
            applicableType_i = -1;
            return false;
        }

        // Loop through our applicable types
        for (int i = 0; i < campaign_def.applicableAdTypes.Count; i++)
        {
            if (!Can(campaign_def.applicableAdTypes[i]))
            {
                continue;
            }

            if (extra.ContainsKey("type"))
            {
                extra["type"] = campaign_def.applicableAdTypes[i];
            }
            else
            {
                extra.Add("type", campaign_def.applicableAdTypes[i]);
            }

            // Scans forward and stops at the first cached entry that matches with the current type
            // in extra.
            for (int j = 0; j < cached_ads.Count; j++)
            {
                // Only compare on passive 
                if (CheckExtrasMatchAsStrings(extra, cached_ads[j], match_passive.ToArray()))
                {
                    applicableType_i = i;
                    return true;
                }
            }
        }

        applicableType_i = -1;
        return false;
    }

    /// <summary>
    /// Only keys present in both dictionaries are compared. Values go through "as string", so a
    /// non-string value becomes null, and two non-string values compare equal. For example, a
    /// {campaign_id:"c1", type:"video"} and b {campaign_id:"c1", network:"N"} compare only
    /// campaign_id, so cnt is 1 and the result is true. passive_params must be non-null, and every
    /// caller here passes an array.
    /// </summary>
    protected bool CheckExtrasMatchAsStrings(Dictionary<string, object> a, Dictionary<string, object> b, string[] passive_params = null)
    {
        int cnt = 0;
        for (int i = 0; i < passive_params.Length; i++)
        {
            if (a.ContainsKey(passive_params[i]) && b.ContainsKey(passive_params[i]))
            {
                if (string.Compare(a[passive_params[i]] as string, b[passive_params[i]] as string) != 0)
                {
                    return false;
                }
                cnt++;
            }
        }

        // If we have ANY compares proceed to let the client know a match has been found.
        // This is for outer checks, made for retrieve extra's needing a match before allowing any cross-compares on data
        return cnt > 0;
    }

    // Returns b combined with a.
    protected Dictionary<string, object> MergeExtras(Dictionary<string, object> a, Dictionary<string, object> b)
    {
        // Builds a new dictionary: b's pairs first, then a's values overwrite matching keys.
        // Neither input is changed, but values such as the network_failure list are shared with
        // the inputs, not copied.
        Dictionary<string, object> returnVal = new Dictionary<string, object>(b);

        List<string> keys = new List<string>(a.Keys);
        for (int i = 0; i < keys.Count; i++)
        {
            if (returnVal.ContainsKey(keys[i]))
            {
                returnVal[keys[i]] = a[keys[i]];
            }
            else
            {
                returnVal.Add(keys[i], a[keys[i]]);
            }
        }

        return returnVal;
    }

    /// <summary>
    /// An unsupported type is ignored silently. Otherwise the caller's dictionary is changed in
    /// place. play_from_cache is written only when non-empty, and Event_AdCached sends a play
    /// request instead of a can-show response when it equals "play".
    /// </summary>
    public void Cache(string type, Dictionary<string, object>extra, string play_from_cache = null)
    {
        if (!Can(type)) {
            return;
        }

        if (extra.ContainsKey("type"))
        {
            extra["type"] = type;
        }
        else
        {
            extra.Add("type", type);
        }

        extra = AddNetwork(extra);

        if (!string.IsNullOrEmpty(play_from_cache))
        {
            if (extra.ContainsKey("play_from_cache"))
            {
                extra["play_from_cache"] = play_from_cache;
            }
            else
            {
                extra.Add("play_from_cache", play_from_cache);
            }
        }

        DoCache(type, extra);
    }
    /// <summary>
    /// Same type check and in-place stamping as Cache, without the play_from_cache step.
    /// </summary>
    public void Play(string type, Dictionary<string, object>extra)
    {
        if (!Can(type)) {
            return;
        }

        if (extra.ContainsKey("type"))
        {
            extra["type"] = type;
        }
        else
        {
            extra.Add("type", type);
        }

        extra = AddNetwork(extra);

        DoPlay(type, extra);
    }

    #endregion

    #region Ad Event Sub-Function

    /// <summary>
    /// SetAdPlaying must run before the timer starts so the timeout keeps a copy of the entry now
    /// in playing_ads. Because it is a copy, the error keys the timeout adds never reach the
    /// tracked entry.
    /// </summary>
    protected void Event_AdPlaying(Dictionary<string, object> extra)
    {
        play_unhandled_extra = new Dictionary<string, object>(SetAdPlaying(extra));
        StartPlayTimer();
    }

    /// <summary>
    /// The timeout gets a copy, while the caller's dictionary itself is what goes into caching_ads
    /// and is later moved on by SetAdCachedFromCaching or SetAdNotCaching.
    /// </summary>
    protected void Event_AdCaching(Dictionary<string, object> extra)
    {
        cache_unhandled_extra = new Dictionary<string, object>(extra);
        StartCacheTimer();

        // Early handling :)
        caching_ads.Add(extra);
    }

    /// <summary>
    /// Stops the cache timeout first so no timeout failure follows a success. The incoming extra is
    /// then merged over the entry moved into cached_ads, with the incoming values winning.
    /// </summary>
    protected void Event_AdCached(Dictionary<string, object> extra)
    {
        StopCacheTimer();
        extra = MergeExtras(extra, SetAdCachedFromCaching(extra));

        string campaign_id = string.Empty;
        if (extra.ContainsKey("campaign_id")) {
            campaign_id = extra["campaign_id"] as string;
        }

        // Removing this network from network_failure changes the list object that the stored entry
        // also holds, because MergeExtras does not copy list values.
        if (extra.ContainsKey("network_failure"))
        {
            List<string> failures = (extra["network_failure"] as List<string>);
            if (failures.Contains(myName))
            {
                failures.Remove(myName);
            }
        }

        // Replaces the cached entry with the fully merged dictionary, so later lookups see
        // campaign_id, status and the updated failure list together.
        if (!UpdateExtraInList(extra, cached_ads))
        {
            Debug.LogError("Could not update cached_ads extra\n" + SimpleJson.SerializeObject(extra));
        }

        if (extra.ContainsKey("play_from_cache") && string.Compare(extra["play_from_cache"] as string, "play") == 0)
        {
            VeltaliaAdEvents.OnPlayAdRequest(campaign_id, extra);
        }
        else
        {
            VeltaliaAdEvents.OnCanShowAdResponse(campaign_id, true, extra);
        }
    }

    /// <summary>
    /// Also reached from _CacheTimeOut with failed_by_timeout set. Records this network in
    /// network_failure, creating the list if needed, then either sends a new can-show request, when
    /// retry_notcached is "true", or reports that the ad cannot be shown.
    /// </summary>
    protected void Event_AdNotCached(Dictionary<string, object> extra)
    {
        StopCacheTimer();
        extra = MergeExtras(extra, SetAdNotCaching(extra));

        string campaign_id = string.Empty;
        if (extra.ContainsKey("campaign_id")) {
            campaign_id = extra["campaign_id"] as string;
        }

        if (extra.ContainsKey("network_failure"))
        {
            List<string> failures = (extra["network_failure"] as List<string>);
            if (!failures.Contains(myName))
            {
                failures.Add(myName);
            }
        }
        else
        {
            List<string> failures = new List<string>();
            failures.Add(myName);
            extra.Add("network_failure", failures);
        }

        if (extra.ContainsKey("retry_notcached") && string.Compare(extra["retry_notcached"] as string, "true") == 0)
        {
            VeltaliaAdEvents.OnCanShowAdRequest(campaign_id, extra);
        }
        else
        {
            VeltaliaAdEvents.OnCanShowAdResponse(campaign_id, false, extra);
        }
    }

    /// <summary>
    /// Finds the ad in playing or played. Only a hit in playing_ads moves it to played through
    /// SetAdPlayed, so a success after a dismiss does not record a second play.
    /// </summary>
    protected void Event_AdSuccess(Dictionary<string, object>extra)
    {
        StopPlayTimer();

        bool found_in_playing = false;
        extra = MergeExtras(extra, GetPlayedExtra(extra, true, out found_in_playing));

        if (found_in_playing)
        {
            extra = MergeExtras(extra, SetAdPlayed(extra));
        }

        float value = 0;
        string unit = string.Empty;
        string campaign_id = string.Empty;
        if (extra.ContainsKey("campaign_id")) {
            campaign_id = extra["campaign_id"] as string;
        }


        AdCampaignDefinition campaign_def = null;

        // The campaign definition is looked up, and extra passes through
        // InsertCampaignForceReward, only when a campaign id is present. With no id, rewards come
        // only from extra.
        if (!string.IsNullOrEmpty(campaign_id))
        {
            campaign_def = VeltaliaAdSystem.GetAdCampaignDefinitionByID(campaign_id);
            extra = VeltaliaAdSystem.InsertCampaignForceReward(extra);            
        }

        // A forced reward overwrites reward_amount and reward_currency with the campaign's award.
        // Otherwise values already in extra win and the campaign fills gaps. For example,
        // reward_amount "abc" parses to nothing, so value becomes 0.
        if (campaign_def != null && extra.ContainsKey("force_campaign_reward") && string.Compare(extra["force_campaign_reward"] as string, "true") == 0)
        {
            if (extra.ContainsKey("reward_amount"))
            {
                extra["reward_amount"] = campaign_def.awardAmount.ToString();
            }
            else
            {
                extra.Add("reward_amount", campaign_def.awardAmount.ToString());
            }
            if (extra.ContainsKey("reward_currency"))
            {
                extra["reward_currency"] = campaign_def.awardType;
            }
            else
            {
                extra.Add("reward_currency", campaign_def.awardType);
            }

            value = campaign_def.awardAmount;
            unit = campaign_def.awardType;
        }
        else
        {
            if (extra.ContainsKey("reward_currency"))
            {
                unit = extra["reward_currency"] as string;
            }
            else if (campaign_def != null)
            {
                unit = campaign_def.awardType;
                extra.Add("reward_currency", campaign_def.awardType);
            }

            if (extra.ContainsKey("reward_amount"))
            {
                if (!float.TryParse(extra["reward_amount"] as string, out value))
                {
                    value = 0.0f;
                }
            }
            else if (campaign_def != null)
            {
                extra.Add("reward_amount", campaign_def.awardAmount.ToString());
                value = campaign_def.awardAmount;
            }
        }

        if (extra.ContainsKey("network_failure"))
        {
            List<string> failures = (extra["network_failure"] as List<string>);
            if (failures.Contains(myName))
            {
                failures.Remove(myName);
            }
        }

        // An earlier dismiss left ad_canceled on the played entry. Seeing it here marks the ad as
        // dismissed, and the cancel flag is dropped when it was "true".
        if (extra.ContainsKey ("ad_canceled")) {
            extra.Add ("ad_dismissed", "true");
            if (string.Compare(extra["ad_canceled"] as string, "true") == 0) {
                extra.Remove ("ad_canceled");
            }
        }

        if (extra.ContainsKey("ad_success"))
        {
            extra["ad_success"] = "true";
        }
        else
        {
            extra.Add("ad_success", "true");
        }

        // Writes the merged extra back over the played entry so a later dismiss sees ad_success
        // "true".
        if (!UpdateExtraInList(extra, played_ads))
        {
            Debug.LogError("Could not update played_ads extra\n" + SimpleJson.SerializeObject(extra));
        }

        VeltaliaAdEvents.OnAdPlayedResponse(campaign_id, true, value, unit, extra);
    }

    /// <summary>
    /// Uses the same lookup and move as Event_AdSuccess. If success was already recorded on the
    /// entry, the dismiss is marked ad_dismissed. Otherwise it is marked ad_canceled, and a success
    /// that arrives afterwards converts that into ad_dismissed.
    /// </summary>
    protected void Event_AdDismissed(Dictionary<string, object>extra)
    {
        StopPlayTimer();

        bool found_in_playing = false;
        extra = MergeExtras(extra, GetPlayedExtra(extra, true, out found_in_playing));

        if (found_in_playing)
        {
            extra = MergeExtras(extra, SetAdPlayed(extra));
        }

        string campaign_id = string.Empty;
        if (extra.ContainsKey("campaign_id")) {
            campaign_id = extra["campaign_id"] as string;
        }

        if (extra.ContainsKey("network_failure"))
        {
            List<string> failures = (extra["network_failure"] as List<string>);
            if (failures.Contains(myName))
            {
                failures.Remove(myName);
                extra["network_failure"] = failures;
            }
        }

        if (!extra.ContainsKey("ad_success") || string.Compare(extra["ad_success"] as string, "true") != 0)
        {
            if (extra.ContainsKey("ad_canceled"))
            {
                extra["ad_canceled"] = "true";
            }
            else
            {
                extra.Add("ad_canceled", "true");
            }
        }
        else
        {
            if (extra.ContainsKey("ad_dismissed"))
            {
                extra["ad_dismissed"] = "true";
            }
            else
            {
                extra.Add("ad_dismissed", "true");
            }                
        }
        
        // Saves the cancel or dismiss flag on the played entry so whichever event comes second can
        // read it.
        if (!UpdateExtraInList(extra, played_ads))
        {
            Debug.LogError("Could not update played_ads extra\n" + SimpleJson.SerializeObject(extra));
        }

        VeltaliaAdEvents.OnAdDismissed(campaign_id, extra);
    }

    /// <summary>
    /// Also reached from _PlayTimeOut with failed_by_timeout set. Records this network in
    /// network_failure, then either requests the ad again, when retry_adfailed is "true", or
    /// reports the failure with the entry's error text.
    /// </summary>
    protected void Event_AdFailed(Dictionary<string, object>extra)
    {
        StopPlayTimer();

        extra = MergeExtras(extra, SetAdNotPlayed(extra));

        string error_msg = string.Empty;
        if (extra.ContainsKey("error")) {
            error_msg = extra["error"] as string;
        }
        string campaign_id = string.Empty;
        if (extra.ContainsKey("campaign_id")) {
            campaign_id = extra["campaign_id"] as string;
        }

        if (extra.ContainsKey("network_failure"))
        {
            List<string> failures = (extra["network_failure"] as List<string>);
            if (!failures.Contains(myName))
            {
                failures.Add(myName);
            }
        }
        else
        {
            List<string> failures = new List<string>();
            failures.Add(myName);
            extra.Add("network_failure", failures);
        }

        if (extra.ContainsKey("retry_adfailed") && extra["retry_adfailed"] as string == "true")
        {
            VeltaliaAdEvents.OnPlayAdRequest(campaign_id, extra);
        }
        else
        {
            VeltaliaAdEvents.OnAdFailedResponse(campaign_id, error_msg, extra);
        }
    }

    #endregion

    #region Timeout scripts

    /// <summary>
    /// Starting by name is needed because StopCoroutine with a string only stops coroutines started
    /// with that same string. A running timer is stopped first, so only one play timeout is
    /// pending.
    /// </summary>
    void StartPlayTimer()
    {
        if (play_timer_running)
        {
            StopCoroutine("_PlayTimeOut");
        }

        StartCoroutine("_PlayTimeOut");
    }

    void StopPlayTimer()
    {
        StopCoroutine("_PlayTimeOut");
        play_timer_running = false;
    }

    /// <summary>
    /// Waits play_timeout seconds from extra_params, 4 by default or when the value does not parse.
    /// For example, "10" waits ten seconds, and "0" ends the timer without reporting anything.
    /// </summary>
    IEnumerator _PlayTimeOut()
    {
        play_timer_running = true;

        float time_to_wait = 4.0f;

        if (extra_params.ContainsKey("play_timeout"))
        {
            if (!float.TryParse(extra_params["play_timeout"] as string, out time_to_wait))
            {
                time_to_wait = 4.0f;
            }
        }

        if (time_to_wait == 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(time_to_wait);

        if (play_unhandled_extra == null) {
            play_unhandled_extra = new Dictionary<string, object>();
        }

        if (play_unhandled_extra.ContainsKey("error"))
        {
            play_unhandled_extra["error"] = "Playing ad timed out!";
        }
        else
        {
            play_unhandled_extra.Add("error", "Playing ad timed out!");
        }

        // failed_by_timeout "true" makes SetAdNotPlayed leave the entry in playing_ads while also
        // adding it to played_failed.
        if (play_unhandled_extra.ContainsKey("failed_by_timeout"))
        {
            play_unhandled_extra["failed_by_timeout"] = "true";
        }
        else
        {
            play_unhandled_extra.Add("failed_by_timeout", "true");
        }

        // Event_AdFailed calls StopPlayTimer itself, so the flag is already false when this line
        // runs.
        Event_AdFailed(play_unhandled_extra);
        play_timer_running = false;
    }

    void StartCacheTimer()
    {
        if (cache_timer_running)
        {
            StopCoroutine("_CacheTimeOut");
        }

        StartCoroutine("_CacheTimeOut");
    }

    void StopCacheTimer()
    {
        StopCoroutine("_CacheTimeOut");
        cache_timer_running = false;
    }

    /// <summary>
    /// Mirrors _PlayTimeOut with cache_timeout and the cache copy, and reports through
    /// Event_AdNotCached. The timeout flag there keeps the entry in caching_ads.
    /// </summary>
    IEnumerator _CacheTimeOut()
    {
        cache_timer_running = true;

        float time_to_wait = 4.0f;

        if (extra_params.ContainsKey("cache_timeout"))
        {
            if (!float.TryParse(extra_params["cache_timeout"] as string, out time_to_wait))
            {
                time_to_wait = 4.0f;
            }
        }

        if (time_to_wait == 0)
        {
            yield break;
        }

        yield return new WaitForSeconds(time_to_wait);

        if (cache_unhandled_extra == null)
        {
            cache_unhandled_extra = new Dictionary<string, object>();
        }

        if (cache_unhandled_extra.ContainsKey("error"))
        {
            cache_unhandled_extra["error"] = "Caching ad timed out!";
        }
        else
        {
            cache_unhandled_extra.Add("error", "Caching ad timed out!");
        }

        if (cache_unhandled_extra.ContainsKey("failed_by_timeout"))
        {
            cache_unhandled_extra["failed_by_timeout"] = "true";
        }
        else
        {
            cache_unhandled_extra.Add("failed_by_timeout", "true");
        }

        Event_AdNotCached(cache_unhandled_extra);
        cache_timer_running = false;
    }

    #endregion
}
