/*
 * These tests drive the booted game by UI element name through TestGame, first buying a life pack
 * and then watching the rewarded ad for a life. After that they test the ad system directly.
 * StartAds boots the game and registers campaign "c", which is shared through static fields. Nets
 * then replaces the live networks with ScriptedNetwork objects whose cache, play and result events
 * the test fires by hand. The Ask and Play requests go to campaign "c", and each test compares the
 * exact lines its handlers append to s_log. StartAds must run before Nets, because Nets clears
 * s_log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The store's purchase paths, the rewarded ad for a life, and the ad system's rules (through a
/// scripted network whose answers the test gives).
/// </summary>
public class StoreAndAdTests
{
    /// <summary>
    /// The campaign, every network definition and every scripted answer all use this one ad type,
    /// so they agree on it.
    /// </summary>
    const string RV = "rewarded video";


    /// <summary>
    /// Boots with a fresh data folder, names the player, starts a game, pauses and leaves to the
    /// main menu. It returns the data folder so callers can read the files the game writes there.
    /// </summary>
    static string ToMenu()
    {
        string data = TestGame.Boot();
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("NameField"), 30), "no first-time screen");
        Engine.Type("NameField", "Tester1");
        TestGame.Run(0.5f);
        TestGame.Click("AcceptButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("PauseButton"), 30), "no game");
        TestGame.Click("PauseButton");
        TestGame.Run(0.5f);
        TestGame.Click("PauseMenuButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("StoreButton"), 10), "no menu");
        return data;
    }

    [Fact]
    public void StoreRefusesUnpaidAndRecordsPaidPurchase()
    {
        string data = ToMenu();
        TestGame.Click("StoreButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("Buy_lives_30"), 5), "no life packs");
        Assert.Equal("5 Lives - USD 0.99", TestGame.Text("Buy_lives_5"));
        // Kept so the failed purchase can be shown to leave the life count unchanged.
        int lives = GameSave.Lives;

        TestGame.Click("Buy_lives_5");
        // Until paying is switched on, the purchase must fail. The assertion message carries the
        // actual result text.
        Assert.True(TestGame.RunUntil(() => TestGame.Text("StoreResult").StartsWith("Purchase failed"), 5), TestGame.Text("StoreResult"));
        Assert.Empty(GameSave.IAPs);
        Assert.Equal(lives, GameSave.Lives);

        string log = Path.Combine(data, "analytics.log");
        // Rereads the whole log on each call, so it counts the conversion lines written so far.
        Func<int> conversions = () => File.ReadAllLines(log).Count(l => l.StartsWith("Flurry\tconversion\t"));
        Prime31.GoogleIAB.SetPaidForTests(true);
        for (int i = 1; i <= 2; i++)
        {
            TestGame.Click("Buy_lives_5");
            Assert.True(TestGame.RunUntil(() => TestGame.Text("StoreResult") == "5 Lives purchased!", 5), TestGame.Text("StoreResult"));
            // After the first paid click IAPs is ["lives_5"], and after the second it is
            // ["lives_5", "lives_5"]. The conversion count stays at 1 across both clicks.
            Assert.Equal(Enumerable.Repeat("lives_5", i), GameSave.IAPs);
            Assert.Equal(1, conversions());
        }
    }

    [Fact]
    public void LifeAdAddsALifeOnceInItsCoolDown()
    {
        string data = ToMenu();
        TestGame.Click("OptionsButton");
        TestGame.Run(0.5f);
        // The tutorial is switched off through the options screen before Play is pressed.
        Engine.SetToggle("TutorialToggle", false);
        TestGame.Click("OptionsBackButton");
        TestGame.Run(0.5f);
        TestGame.Click("PlayButton");
        // WatchAdButton appears once the run is lost. Up to 120 seconds of game time are allowed
        // for that.
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("WatchAdButton"), 120), "never lost");
        Assert.Equal("Use Life (3 Left)", TestGame.Text("LifeText"));

        TestGame.Click("WatchAdButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Text("LifeText") == "Use Life (4 Left)", 5), TestGame.Text("LifeText"));
        // The server JSON in the data folder must now contain the text "lf": 4.
        Assert.Contains("\"lf\": 4", File.ReadAllText(Path.Combine(data, "playfab-server.json")));

        TestGame.Click("WatchAdButton");
        Assert.True(TestGame.RunUntil(() => TestGame.Shown("AlertMessage"), 5), "no refusal");
        Assert.Contains("seconds to pass to play", TestGame.Text("AlertMessage"));
        // One more second of frames runs after the refusal, and lives must still be 4 afterwards.
        TestGame.Run(1);
        Assert.Equal(4, GameSave.Lives);
    }

    // ---- ad system rules ----

    class ScriptedNetwork : VeltaliaBaseAdNetwork
    {
        /// <summary>
        /// Records each cache and play call in order; the tests compare it to exact sequences.
        /// </summary>
        public List<string> Calls = new List<string>();
        /// <summary>
        /// Only announces that caching started. The test decides the outcome later by calling
        /// Cached or NotCached.
        /// </summary>
        protected override void DoCache(string type, Dictionary<string, object> extra) { Calls.Add("cache"); Event_AdCaching(extra); }
        protected override void DoPlay(string type, Dictionary<string, object> extra) { Calls.Add("play"); Event_AdPlaying(extra); }
        protected override bool Initialize(List<string> ids) { return true; }
        protected override void ConnectEvents() { }
        protected override void DisconnectEvents() { }
        /// <summary>
        /// Every answer names this network and RV. The log lines take their network name, such as
        /// "N10", from here.
        /// </summary>
        Dictionary<string, object> Answer() { return new Dictionary<string, object> { { "network", myName }, { "type", RV } }; }
        public void Cached() { Event_AdCached(Answer()); }
        public void NotCached() { Event_AdNotCached(Answer()); }
        public void Success() { Event_AdSuccess(Answer()); }
        public void Dismissed() { Event_AdDismissed(Answer()); }
        public void Failed() { Event_AdFailed(Answer()); }
    }

    static AdCampaignDefinition s_campaign;
    static List<string> s_log;

    // Boots to a started ad system (past its cache-on-start), adds campaign "c" and logs its answers.
    static void StartAds()
    {
        TestGame.Boot();
        Assert.True(TestGame.RunUntil(() => VeltaliaAdSystem.Initialized && VeltaliaAdSystem.ActiveNetworks.Count == 2, 30), "no ad system");
        TestGame.Run(6);
        // The award of 2 "life" is what appears in the played lines, for example "played N1 2
        // life".
        s_campaign = new AdCampaignDefinition { id = "c", name = "c", awardAmount = 2, awardType = "life", forceCampaignReward = true,
            applicableAdTypes = new List<string> { RV }, arguments = new Dictionary<string, object> { { "placement", "p" } } };
        VeltaliaAdSystem.AdCampaignDefinitions.Add(s_campaign);
        s_log = new List<string>();
        // G returns "" for a missing key, so a successful answer with no error logs "can True N10
        // " with a trailing space.
        VeltaliaAdEvents.CanShowAdResponse += (id, ok, e) => { if (id == "c") s_log.Add("can " + ok + " " + G(e, "network") + " " + G(e, "error")); };
        // Logs the network, award amount and award type, with " dismissed" appended when the
        // answer carries ad_dismissed.
        VeltaliaAdEvents.AdPlayedResponse += (id, ok, n, cur, e) => { if (id == "c") s_log.Add("played " + G(e, "network") + " " + n + " " + cur + (e.ContainsKey("ad_dismissed") ? " dismissed" : "")); };
        VeltaliaAdEvents.AdDismissed += (id, e) => { if (id == "c") s_log.Add("dismissed " + (e.ContainsKey("ad_canceled") ? "canceled" : "after success")); };
        VeltaliaAdEvents.AdFailedResponse += (id, msg, e) => { if (id == "c") s_log.Add("failed " + msg); };
    }

    // Replaces the active networks by scripted ones named N<priority>.
    static ScriptedNetwork[] Nets(bool cacheFromPlay, string timeout, params int[] priorities)
    {
        // Clearing both lists means only the scripted networks answer, and each scenario's log
        // starts empty.
        VeltaliaAdSystem.ActiveNetworks.Clear();
        s_log.Clear();
        return priorities.Select(p =>
        {
            // Both timeouts come from the argument. The tests pass "0" where no timeout should
            // fire, and "1" where they then run 1.2 seconds to trip it.
            var def = new AdNetworkDefinition { name = "N" + p, id = "N" + p, active = true, priority = p, canCacheFromPlay = cacheFromPlay,
                validAdTypes = new List<string> { RV }, platforms = new List<string> { "google play" },
                arguments = new Dictionary<string, object> { { "play_timeout", timeout }, { "cache_timeout", timeout } } };
            VeltaliaAdSystem.AdNetworkDefinitions.Add(def);
            ScriptedNetwork n = new GameObject(def.name).AddComponent<ScriptedNetwork>();
            n.LoadFromDef(def, null);
            VeltaliaAdSystem.ActiveNetworks.Add(n);
            return n;
        }).ToArray();
    }

    static object G(Dictionary<string, object> e, string key) { return e.ContainsKey(key) ? e[key] : ""; }
    /// <summary>
    /// Both requests use campaign "c" with an empty extra dictionary.
    /// </summary>
    static void Ask() { VeltaliaAdEvents.OnCanShowAdRequest("c", new Dictionary<string, object>()); }
    static void Play() { VeltaliaAdEvents.OnPlayAdRequest("c", new Dictionary<string, object>()); }

    [Fact]
    public void AdsGoByPriorityCapsAndCacheThenPlay()
    {
        StartAds();
        // Caching goes to the highest priority; the campaign's values travel in the answer.
        ScriptedNetwork[] n = Nets(false, "0", 1, 10);
        Ask();
        // n[1] is priority 10, so it alone receives the cache call.
        Assert.Equal(new[] { "cache" }, n[1].Calls);
        Assert.Empty(n[0].Calls);
        n[1].Cached();
        Assert.Equal(new[] { "can True N10 " }, s_log);

        // A network past its hourly or its daily cap is skipped.
        foreach (bool hourly in new[] { true, false })
        {
            n = Nets(false, "0", 1, 10);
            // In the hourly pass, an entry 30 minutes old meets a cap of 1 per hour. In the daily
            // pass, an entry 3 hours old meets a cap of 1 per day.
            n[1].history.Add(DateTime.UtcNow.AddHours(hourly ? -0.5 : -3));
            n[1].maxHour = hourly ? 1 : 0;
            n[1].maxDay = hourly ? 0 : 1;
            Ask();
            Assert.Empty(n[1].Calls);
            Assert.Equal(new[] { "cache" }, n[0].Calls);
        }

        // A cached ad on any network beats caching on a higher one.
        n = Nets(false, "0", 1, 10);
        // N1 caches for campaign "c" and reports success, so Play goes to N1 even though N10 has
        // the higher priority.
        n[0].Cache(RV, new Dictionary<string, object> { { "campaign_id", "c" } });
        n[0].Cached();
        Play();
        Assert.Equal(new[] { "cache", "play" }, n[0].Calls);
        Assert.Empty(n[1].Calls);

        // Nothing cached: cache then play, or play at once where the network can.
        n = Nets(false, "0", 1, 10);
        Play();
        Assert.Equal(new[] { "cache" }, n[1].Calls);
        n[1].Cached();
        Assert.Equal(new[] { "cache", "play" }, n[1].Calls);
        // With canCacheFromPlay set, Play skips the cache step.
        n = Nets(true, "0", 1, 10);
        Play();
        Assert.Equal(new[] { "play" }, n[1].Calls);
    }

    [Fact]
    public void AdsRewardInEitherOrderAndKeepTheCoolDown()
    {
        StartAds();
        ScriptedNetwork n = Nets(true, "0", 1)[0];
        Play();
        // Success then Dismissed logs the award followed by "dismissed after success". Dismissed
        // then Success logs "dismissed canceled" followed by the award with " dismissed".
        n.Success();
        n.Dismissed();
        Play();
        n.Dismissed();
        n.Success();
        Assert.Equal(new[] { "played N1 2 life", "dismissed after success", "dismissed canceled", "played N1 2 life dismissed" }, s_log);

        // The campaign has just played, so a 300-second invalidation refuses both Ask and Play.
        // Neither answer names a network, which leaves two spaces after "False".
        s_campaign.invalidateForSeconds = 300;
        s_log.Clear();
        Ask();
        Play();
        Assert.Equal(new[] { "can False  Cannot request ad. Campaign invalidated temporarily. c", "failed This campaign needs 300 seconds to pass to play. c" }, s_log);
    }

    [Fact]
    public void AdsRetryOnFlagsAndTimeOut()
    {
        StartAds();
        ScriptedNetwork[] n = Nets(false, "0", 1, 10);
        Ask();
        n[1].NotCached();
        // Without retry flags, one NotCached answer ends the request as a refusal from N10.
        Assert.Equal(new[] { "can False N10 " }, s_log);
        // s_campaign is the same object held in AdCampaignDefinitions, so these flags take effect
        // for the next request.
        s_campaign.arguments["retry_notcached"] = "true";
        s_campaign.arguments["retry_adfailed"] = "true";
        n = Nets(false, "0", 1, 10);
        Ask();
        n[1].NotCached();
        // With retry_notcached, the NotCached from N10 moves caching down to N1.
        Assert.Equal(new[] { "cache" }, n[0].Calls);

        n = Nets(true, "0", 1, 10);
        Play();
        n[1].Failed();
        // With retry_adfailed, a failed play on N10 moves playing down to N1.
        Assert.Equal(new[] { "play" }, n[0].Calls);

        // No answer in time is a failure; a late answer still counts.
        s_campaign.arguments.Clear();
        n = Nets(true, "1", 10);
        Ask();
        // 1.2 seconds passes the 1-second timeout, so caching is reported as timed out. The later
        // Cached still logs "can True".
        TestGame.Run(1.2f);
        n[0].Cached();
        Play();
        // Play times out the same way, and the late Success still logs the award.
        TestGame.Run(1.2f);
        n[0].Success();
        Assert.Equal(new[] { "can False N10 Caching ad timed out!", "can True N10 ", "failed Playing ad timed out!", "played N10 2 life" }, s_log);
    }
}
