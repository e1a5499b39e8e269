// Stand-in of the Facebook Unity SDK (Facebook.Unity): init, log in/out as one stand-in test user,
// the Graph API "me" query, app events and Canvas.Pay. Answers come on a later frame. The test
// user's first name comes from the environment variable FB_FIRST_NAME (default "Tester", empty =
// no first name); the user id is derived from that name. The session (token, permissions) is kept
// in <persistentDataPath>/facebook-session.json so it is restored on the next start, as the SDK
// does. App events go to the analytics log. No payment can be made: Pay answers cancelled.
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET, POST, DELETE }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { AccessToken AccessToken { get; } }
    public interface IGraphResult : IResult { }
    public interface IPayResult : IResult { }

    internal class Result : ILoginResult, IGraphResult, IPayResult
    {
        public string Error { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }
        public AccessToken AccessToken { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }

        public Result(object raw, string error = null, bool cancelled = false, AccessToken token = null)
        {
            RawResult = Json.Serialize(raw);
            ResultDictionary = Json.Deserialize(RawResult) as IDictionary<string, object>;
            Error = error;
            Cancelled = cancelled;
            AccessToken = token;
        }

        public override string ToString()
        {
            return (Error != null ? "Error: " + Error + " " : "") + (Cancelled ? "Cancelled " : "") + RawResult;
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get { return m_permissions; } }

        internal readonly List<string> m_permissions = new List<string>();

        internal AccessToken(string tokenString, string userId)
        {
            TokenString = tokenString;
            UserId = userId;
        }

        // The user a token string was issued to, or null when it is not one this SDK issues (what the
        // Graph API's token check gives a game server).
        internal static string UserIdOf(string tokenString)
        {
            int dot = tokenString == null ? -1 : tokenString.IndexOf('.');
            return dot > 0 && tokenString.Length > dot + 1 ? tokenString.Substring(0, dot) : null;
        }
    }

    public static class FB
    {
        static bool s_initialized;

        public static bool IsInitialized { get { return s_initialized; } }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        static string SessionFile { get { return Path.Combine(Application.persistentDataPath, "facebook-session.json"); } }

        static string FirstName
        {
            get { string name = Environment.GetEnvironmentVariable("FB_FIRST_NAME"); return name ?? "Tester"; }
        }

        static string UserId
        {
            get
            {
                ulong hash = 14695981039346656037UL;
                foreach (char c in FirstName)
                    hash = (hash ^ c) * 1099511628211UL;
                return "10" + (hash % 10000000000000UL).ToString("D13");
            }
        }

        public static void Init(InitDelegate onInitComplete = null)
        {
            if (!s_initialized && File.Exists(SessionFile))
            {
                var session = Json.Deserialize(File.ReadAllText(SessionFile)) as Dictionary<string, object>;
                if (session != null)
                {
                    var token = new AccessToken((string)session["access_token"], (string)session["user_id"]);
                    foreach (object p in (List<object>)session["permissions"])
                        token.m_permissions.Add((string)p);
                    AccessToken.CurrentAccessToken = token;
                }
            }
            s_initialized = true;
            if (onInitComplete != null)
                Engine.NextFrame(() => onInitComplete());
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            LogIn(permissions, callback);
        }

        /// <summary>
        /// Login here succeeds at once with no dialog and never answers cancelled or with an error,
        /// and read and publish permissions are merged into one token, unlike the SDK.
        /// </summary>
        static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            CheckInitialized();
            AccessToken token = AccessToken.CurrentAccessToken;
            if (token == null || token.UserId != UserId)
                token = new AccessToken(UserId + "." + Guid.NewGuid().ToString("N"), UserId);
            foreach (string p in permissions ?? new string[0])
                if (!token.m_permissions.Contains(p))
                    token.m_permissions.Add(p);
            AccessToken.CurrentAccessToken = token;
            var raw = new Dictionary<string, object>
            {
                { "access_token", token.TokenString }, { "user_id", token.UserId }, { "permissions", token.m_permissions },
            };
            File.WriteAllText(SessionFile, Json.Serialize(raw));
            var result = new Result(raw, token: token);
            if (callback != null)
                Engine.NextFrame(() => callback(result));
        }

        public static void LogOut()
        {
            CheckInitialized();
            AccessToken.CurrentAccessToken = null;
            File.Delete(SessionFile);
        }

        // The Graph API as far as the stand-in user goes: "me" with its fields id, first_name, name.
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null, IDictionary<string, string> formData = null)
        {
            CheckInitialized();
            Result result;
            // Any path other than "me", or any method other than GET, answers with an error, where
            // the SDK sends the request on to the Graph API.
            string[] parts = query.Split('?');
            string path = parts[0].Trim('/');
            if (!IsLoggedIn)
                result = new Result(null, "An active access token must be used to query information about the current user.");
            else if (path != "me" || method != HttpMethod.GET)
                result = new Result(null, "Unsupported request: " + method + " " + path);
            else
            {
                string fields = "id,name";
                if (parts.Length > 1)
                    foreach (string arg in parts[1].Split('&'))
                        if (arg.StartsWith("fields="))
                            fields = Uri.UnescapeDataString(arg.Substring(7));
                var user = new Dictionary<string, object> { { "id", AccessToken.CurrentAccessToken.UserId } };
                foreach (string field in fields.Split(','))
                {
                    if ((field == "first_name" || field == "name") && FirstName != "")
                        user[field] = FirstName;
                }
                result = new Result(user);
            }
            if (callback != null)
                Engine.NextFrame(() => callback(result));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            var values = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
            if (valueToSum != null)
                values["_valueToSum"] = valueToSum.Value;
            AnalyticsLog.Write("Facebook", logEvent, values);
        }

        static void CheckInitialized()
        {
            // The SDK throws a NullReferenceException with this message when used before Init;
            // this stub throws InvalidOperationException instead, so a catch written for one
            // misses the other.
            if (!s_initialized)
                throw new InvalidOperationException("Facebook object is not yet loaded. Did you call FB.Init()?");
        }

        public static class Canvas
        {
            public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null,
                int? quantityMax = null, string requestId = null, string pricepointId = null, string testCurrency = null,
                FacebookDelegate<IPayResult> callback = null)
            {
                CheckInitialized();
                Result result;
                if (string.IsNullOrEmpty(product))
                    result = new Result(null, "The product URL is missing.");
                else
                    result = new Result(new Dictionary<string, object> { { "error_code", 1383010 }, { "error_message", "User canceled the order." } },
                        "User canceled the order.", true);
                if (callback != null)
                    Engine.NextFrame(() => callback(result));
            }
        }
    }
}
