// Stand-in of the game's PlayFab title (the server side): players kept in
// <Application.persistentDataPath>/playfab-server.json (loaded on first use in a process, saved after each
// change); title data, catalogues, starting currencies, seeded leaderboard players and the cloud script's
// settings read from the game's own <AppContext.BaseDirectory>/PlayFab/title.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
    internal static class PlayFabServer
    {
        internal class Failure : Exception
        {
            public readonly PlayFabError Error;
            public Failure(PlayFabErrorCode code, string message) : base(message)
            {
                Error = new PlayFabError { HttpCode = 400, HttpStatus = "BadRequest", Error = code, ErrorMessage = message };
            }
        }

        internal class Record
        {
            public string Value;
            public bool Public;
        }

        internal class Player
        {
            public string PlayFabId;
            public string DisplayName;
            public List<string> AndroidDeviceIds = new List<string>();
            public string FacebookId;
            public Dictionary<string, Record> Data = new Dictionary<string, Record>();
            public Dictionary<string, int> Currency = new Dictionary<string, int>();
            public Dictionary<string, int> Statistics = new Dictionary<string, int>();
        }

        internal class State
        {
            public List<Player> Players = new List<Player>();
        }

        static JObject s_title;
        static State s_state;

        static string StatePath { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "playfab-server.json"); } }

        static JObject Title
        {
            get
            {
                if (s_title == null)
                    s_title = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayFab", "title.json")));
                return s_title;
            }
        }

        static State Players
        {
            get
            {
                if (s_state != null)
                    return s_state;
                s_state = File.Exists(StatePath) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(StatePath)) : new State();
                foreach (JObject seed in Title["players"] ?? new JArray())
                {
                    Player p = new Player
                    {
                        PlayFabId = (string)seed["PlayFabId"],
                        DisplayName = (string)seed["DisplayName"],
                        Statistics = seed["Statistics"]?.ToObject<Dictionary<string, int>>() ?? new Dictionary<string, int>(),
                    };
                    if (s_state.Players.Any(q => q.PlayFabId == p.PlayFabId))
                        continue;
                    foreach (JProperty d in ((JObject)seed["Data"] ?? new JObject()).Properties())
                        p.Data[d.Name] = new Record { Value = Text(d.Value), Public = true };
                    s_state.Players.Add(p);
                }
                return s_state;
            }
        }

        static void Save()
        {
            File.WriteAllText(StatePath, JsonConvert.SerializeObject(s_state, Formatting.Indented));
        }

        // A title file value as PlayFab keeps it: strings as they are, anything else as its JSON text.
        static string Text(JToken t)
        {
            return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
        }

        static Player Get(string playFabId)
        {
            Player p = Players.Players.FirstOrDefault(q => q.PlayFabId == playFabId);
            if (p == null)
                throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
            return p;
        }

        static Player Create()
        {
            Player p = new Player { PlayFabId = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant() };
            foreach (JProperty c in ((JObject)Title["currencies"] ?? new JObject()).Properties())
                p.Currency[c.Name] = (int)c.Value;
            Players.Players.Add(p);
            return p;
        }

        public static string LoginWithDevice(string deviceId, bool create)
        {
            if (string.IsNullOrEmpty(deviceId))
                throw new Failure(PlayFabErrorCode.InvalidParams, "AndroidDeviceId is required");
            Player p = Players.Players.FirstOrDefault(q => q.AndroidDeviceIds.Contains(deviceId));
            if (p == null)
            {
                if (!create)
                    throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                p = Create();
                p.AndroidDeviceIds.Add(deviceId);
                Save();
            }
            return p.PlayFabId;
        }

        // The Facebook user an access token was issued to, as Facebook's token check tells a server.
        static string FacebookUser(string token)
        {
            string user = Facebook.Unity.AccessToken.UserIdOf(token);
            if (user == null)
                throw new Failure(PlayFabErrorCode.InvalidFacebookToken, "Invalid Facebook access token");
            return user;
        }

        public static string LoginWithFacebook(string token, bool create)
        {
            string fb = FacebookUser(token);
            Player p = Players.Players.FirstOrDefault(q => q.FacebookId == fb);
            if (p == null)
            {
                if (!create)
                    throw new Failure(PlayFabErrorCode.AccountNotFound, "User not found");
                p = Create();
                p.FacebookId = fb;
                Save();
            }
            return p.PlayFabId;
        }

        public static void LinkFacebook(string playFabId, string token)
        {
            string fb = FacebookUser(token);
            Player p = Get(playFabId);
            if (Players.Players.Any(q => q != p && q.FacebookId == fb))
                throw new Failure(PlayFabErrorCode.LinkedAccountAlreadyClaimed, "This Facebook account is already linked to another player");
            if (p.FacebookId != null && p.FacebookId != fb)
                throw new Failure(PlayFabErrorCode.AccountAlreadyLinked, "This player is already linked to a Facebook account");
            p.FacebookId = fb;
            Save();
        }

        public static void UnlinkFacebook(string playFabId)
        {
            Player p = Get(playFabId);
            if (p.FacebookId == null)
                throw new Failure(PlayFabErrorCode.AccountNotLinked, "No Facebook account is linked to this player");
            p.FacebookId = null;
            Save();
        }

        public static Dictionary<string, string> GetTitleData()
        {
            return ((JObject)Title["titleData"] ?? new JObject()).Properties().ToDictionary(p => p.Name, p => Text(p.Value));
        }

        public static List<CatalogItem> GetCatalog(string version)
        {
            // A null version is not mapped to a primary catalog, as PlayFab does. Here it has to
            // be listed in the title file's catalogs like any other version, or the call fails as
            // unknown.
            JArray items = (JArray)Title["catalogs"]?[version ?? string.Empty];
            if (items == null)
                throw new Failure(PlayFabErrorCode.InvalidParams, "Unknown catalog version: " + version);
            List<CatalogItem> catalog = new List<CatalogItem>();
            foreach (JObject item in items)
            {
                JObject copy = (JObject)item.DeepClone();
                if (copy["CustomData"] != null)
                    copy["CustomData"] = Text(copy["CustomData"]);
                CatalogItem c = copy.ToObject<CatalogItem>();
                if (c.VirtualCurrencyPrices == null)
                    c.VirtualCurrencyPrices = new Dictionary<string, uint>();
                catalog.Add(c);
            }
            return catalog;
        }

        // Another player's data holds only its public values.
        public static Dictionary<string, UserDataRecord> GetUserData(string caller, string playFabId, List<string> keys)
        {
            Player p = Get(string.IsNullOrEmpty(playFabId) ? caller : playFabId);
            bool self = p.PlayFabId == caller;
            Dictionary<string, UserDataRecord> data = new Dictionary<string, UserDataRecord>();
            foreach (KeyValuePair<string, Record> r in p.Data)
            {
                if ((self || r.Value.Public) && (keys == null || keys.Count == 0 || keys.Contains(r.Key)))
                    data[r.Key] = new UserDataRecord { Value = r.Value.Value, Permission = r.Value.Public ? UserDataPermission.Public : UserDataPermission.Private };
            }
            return data;
        }

        // A null value removes the key.
        public static void UpdateUserData(string playFabId, Dictionary<string, string> data, bool isPublic)
        {
            Player p = Get(playFabId);
            foreach (KeyValuePair<string, string> d in data ?? new Dictionary<string, string>())
            {
                if (d.Value == null)
                    p.Data.Remove(d.Key);
                else
                    p.Data[d.Key] = new Record { Value = d.Value, Public = isPublic };
            }
            Save();
        }

        public static Dictionary<string, int> GetCurrencies(string playFabId)
        {
            return new Dictionary<string, int>(Get(playFabId).Currency);
        }

        public static int ModifyCurrency(string playFabId, string code, int change)
        {
            Player p = Get(playFabId);
            if (code == null || Title["currencies"]?[code] == null)
                throw new Failure(PlayFabErrorCode.InvalidVirtualCurrency, "Invalid virtual currency: " + code);
            int balance;
            p.Currency.TryGetValue(code, out balance);
            p.Currency[code] = balance + change;
            Save();
            return balance + change;
        }

        public static void UpdateStatistics(string playFabId, List<StatisticUpdate> statistics)
        {
            Player p = Get(playFabId);
            foreach (StatisticUpdate s in statistics ?? new List<StatisticUpdate>())
                p.Statistics[s.StatisticName] = s.Value;
            Save();
        }

        // Players with a value for the statistic, highest first (earlier players first on a tie).
        static List<PlayerLeaderboardEntry> Board(string statistic)
        {
            return Players.Players.Where(p => p.Statistics.ContainsKey(statistic ?? string.Empty))
                .Select((p, i) => new { p, i }).OrderByDescending(x => x.p.Statistics[statistic]).ThenBy(x => x.i)
                .Select((x, pos) => new PlayerLeaderboardEntry { PlayFabId = x.p.PlayFabId, DisplayName = x.p.DisplayName, StatValue = x.p.Statistics[statistic], Position = pos })
                .ToList();
        }

        public static List<PlayerLeaderboardEntry> GetLeaderboard(string statistic, int start, int max)
        {
            return Board(statistic).Skip(Math.Max(0, start)).Take(Math.Clamp(max, 0, 100)).ToList();
        }

        public static List<PlayerLeaderboardEntry> GetLeaderboardAround(string playFabId, string statistic, int max)
        {
            Get(playFabId);
            List<PlayerLeaderboardEntry> board = Board(statistic);
            int at = board.FindIndex(e => e.PlayFabId == playFabId);
            if (at < 0)
                return new List<PlayerLeaderboardEntry>();
            max = Math.Clamp(max, 1, 100);
            int start = Math.Max(0, Math.Min(at - max / 2, board.Count - max));
            return board.Skip(start).Take(max).ToList();
        }

        public static ExecuteCloudScriptResult ExecuteCloudScript(string playFabId, string function, object parameter)
        {
            Player p = Get(playFabId);
            JToken args = SimpleJson.ToToken(parameter);
            ExecuteCloudScriptResult result = new ExecuteCloudScriptResult { FunctionName = function };
            JToken answer;
            switch (function)
            {
                case "SetLeaderboard":
                    JObject l = args.Type == JTokenType.Object ? args["l"] as JObject : null;
                    if (l == null)
                    {
                        result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = "SetLeaderboard: no leaderboard entry (l) given" };
                        return result;
                    }
                    string[,] fields = { { "player", "player" }, { "lbLevel", "level" }, { "lbPowerups", "powerups" }, { "lbTime", "time" }, { "lbRetry", "lifeUsed" } };
                    for (int i = 0; i < fields.GetLength(0); i++)
                    {
                        if (l[fields[i, 1]] != null && l[fields[i, 1]].Type != JTokenType.Null)
                            p.Data[fields[i, 0]] = new Record { Value = Text(l[fields[i, 1]]), Public = true };
                    }
                    p.Statistics[(string)Title["cloudScript"]["rankStatistic"]] = (int)(l["rank"] ?? 0);
                    answer = true;
                    break;
                case "UseLife":
                    int lives;
                    p.Currency.TryGetValue("lf", out lives);
                    if (lives > 0)
                    {
                        Record game;
                        JToken saved = JValue.CreateNull();
                        try
                        {
                            if (p.Data.TryGetValue("currentGame", out game))
                                saved = JToken.Parse(game.Value);
                        }
                        catch (JsonReaderException e)
                        {
                            result.Error = new ScriptExecutionError { Error = "JavascriptException", Message = "UseLife: " + e.Message };
                            return result;
                        }
                        // The life is counted in the saved match, which the game reads back as its retries.
                        if (saved.Type == JTokenType.Object)
                        {
                            saved["retries"] = (int)(saved["retries"] ?? 0) + 1;
                            p.Data["currentGame"].Value = saved.ToString(Formatting.None);
                        }
                        p.Currency["lf"] = lives - 1;
                        answer = new JObject { ["game"] = saved, ["lives"] = lives - 1 };
                    }
                    else
                        answer = new JObject { ["lives"] = -1 };
                    break;
                case "AdWatched":
                    int balance;
                    p.Currency.TryGetValue("lf", out balance);
                    p.Currency["lf"] = balance + 1;
                    answer = true;
                    break;
                default:
                    result.Error = new ScriptExecutionError { Error = "CloudScriptNotFound", Message = "No function named " + function + " was found to execute" };
                    return result;
            }
            Save();
            result.FunctionResult = SimpleJson.ToPlain(JToken.Parse(answer.ToString(Formatting.None)));
            return result;
        }
    }
}
