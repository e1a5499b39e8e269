// Stand-in of the PlayFab client SDK (PlayFab.PlayFabClientAPI, PlayFabSettings, PlayFabError): each call
// goes to the in-process game server (PlayFabServer) and answers through its callback on the next frame.
// With the environment variable PLAYFAB_UNREACHABLE=1 every call fails as an unreachable server.
using System;
using PlayFab.ClientModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        /// <summary>
        /// This stub never reads the title ID and works with it unset, where the PlayFab SDK needs
        /// it set before any call.
        /// </summary>
        public static string TitleId;
    }

    public enum PlayFabErrorCode
    {
        ServiceUnavailable = 1123,
        InvalidParams = 1000,
        AccountNotFound = 1001,
        InvalidFacebookToken = 1013,
        NotAuthenticated = 1074,
        InvalidVirtualCurrency = 1081,
        AccountAlreadyLinked = 1011,
        LinkedAccountAlreadyClaimed = 1012,
        AccountNotLinked = 1014,
    }

    public class PlayFabError
    {
        public int HttpCode;
        public string HttpStatus;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public override string ToString()
        {
            return "PlayFabError(" + Error + ", " + ErrorMessage + ", " + HttpCode + " " + HttpStatus + ")";
        }
    }

    public static class PlayFabClientAPI
    {
        static string s_playFabId;

        /// <summary>
        /// The work runs at once, inside this call, and only the callback waits for the next frame.
        /// So server-side changes, including the logged-in ID, are in place before any callback
        /// runs. With the PlayFab SDK nothing changes until the request is answered.
        /// </summary>
        static void Call<TResult>(Func<TResult> work, Action<TResult> resultCallback, Action<PlayFabError> errorCallback, bool login = false)
        {
            PlayFabError error = null;
            TResult result = default(TResult);
            if (Environment.GetEnvironmentVariable("PLAYFAB_UNREACHABLE") == "1")
                error = new PlayFabError { HttpCode = 0, HttpStatus = "ServiceUnavailable", Error = PlayFabErrorCode.ServiceUnavailable, ErrorMessage = "Cannot reach the server" };
            else if (!login && s_playFabId == null)
                error = new PlayFabError { HttpCode = 401, HttpStatus = "Unauthorized", Error = PlayFabErrorCode.NotAuthenticated, ErrorMessage = "Must be logged in to call this method" };
            else
            {
                try { result = work(); }
                catch (PlayFabServer.Failure f) { error = f.Error; }
            }
            UnityEngine.Engine.NextFrame(() =>
            {
                if (error != null) { if (errorCallback != null) errorCallback(error); }
                else if (resultCallback != null) resultCallback(result);
            });
        }

        static LoginResult Login(string id)
        {
            s_playFabId = id;
            return new LoginResult { PlayFabId = id };
        }

        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => Login(PlayFabServer.LoginWithDevice(request.AndroidDeviceId, request.CreateAccount == true)), resultCallback, errorCallback, true);
        }

        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => Login(PlayFabServer.LoginWithFacebook(request.AccessToken, request.CreateAccount == true)), resultCallback, errorCallback, true);
        }

        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => new GetTitleDataResult { Data = PlayFabServer.GetTitleData() }, resultCallback, errorCallback);
        }

        public static void GetCatalogItems(GetCatalogItemsRequest request, Action<GetCatalogItemsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => new GetCatalogItemsResult { Catalog = PlayFabServer.GetCatalog(request.CatalogVersion) }, resultCallback, errorCallback);
        }

        public static void GetPlayerCombinedInfo(GetPlayerCombinedInfoRequest request, Action<GetPlayerCombinedInfoResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() =>
            {
                // A request without InfoRequestParameters counts here as asking for nothing, so
                // both payload members come back null; the PlayFab service requires these
                // parameters.
                GetPlayerCombinedInfoRequestParams p = request.InfoRequestParameters ?? new GetPlayerCombinedInfoRequestParams();
                return new GetPlayerCombinedInfoResult
                {
                    InfoResultPayload = new GetPlayerCombinedInfoResultPayload
                    {
                        UserData = p.GetUserData ? PlayFabServer.GetUserData(s_playFabId, null, null) : null,
                        UserVirtualCurrency = p.GetUserVirtualCurrency ? PlayFabServer.GetCurrencies(s_playFabId) : null,
                    }
                };
            }, resultCallback, errorCallback);
        }

        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() =>
            {
                PlayFabServer.UpdateUserData(s_playFabId, request.Data, request.Permission == UserDataPermission.Public);
                return new UpdateUserDataResult();
            }, resultCallback, errorCallback);
        }

        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => new GetUserDataResult { Data = PlayFabServer.GetUserData(s_playFabId, request.PlayFabId, request.Keys) }, resultCallback, errorCallback);
        }

        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() =>
            {
                PlayFabServer.UpdateStatistics(s_playFabId, request.Statistics);
                return new UpdatePlayerStatisticsResult();
            }, resultCallback, errorCallback);
        }

        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => new GetLeaderboardResult { Leaderboard = PlayFabServer.GetLeaderboard(request.StatisticName, request.StartPosition, request.MaxResultsCount ?? 10) }, resultCallback, errorCallback);
        }

        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => new GetLeaderboardAroundPlayerResult { Leaderboard = PlayFabServer.GetLeaderboardAround(s_playFabId, request.StatisticName, request.MaxResultsCount ?? 10) }, resultCallback, errorCallback);
        }

        public static void AddUserVirtualCurrency(AddUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            // This stub always lets the client add currency, where PlayFab allows this client call
            // only when the title has enabled it.
            Call(() => Modify(request.VirtualCurrency, request.Amount), resultCallback, errorCallback);
        }

        public static void SubtractUserVirtualCurrency(SubtractUserVirtualCurrencyRequest request, Action<ModifyUserVirtualCurrencyResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => Modify(request.VirtualCurrency, -request.Amount), resultCallback, errorCallback);
        }

        static ModifyUserVirtualCurrencyResult Modify(string code, int change)
        {
            int balance = PlayFabServer.ModifyCurrency(s_playFabId, code, change);
            return new ModifyUserVirtualCurrencyResult { VirtualCurrency = code, BalanceChange = change, Balance = balance };
        }

        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() => PlayFabServer.ExecuteCloudScript(s_playFabId, request.FunctionName, request.FunctionParameter), resultCallback, errorCallback);
        }

        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() =>
            {
                PlayFabServer.LinkFacebook(s_playFabId, request.AccessToken);
                return new LinkFacebookAccountResult();
            }, resultCallback, errorCallback);
        }

        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Call(() =>
            {
                PlayFabServer.UnlinkFacebook(s_playFabId);
                return new UnlinkFacebookAccountResult();
            }, resultCallback, errorCallback);
        }
    }
}
