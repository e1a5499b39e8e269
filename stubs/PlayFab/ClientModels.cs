// Stand-in of the PlayFab client SDK's request and result models (PlayFab.ClientModels): only the
// members the game's scripts set or read.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
    public enum UserDataPermission { Private, Public }

    public class LoginWithAndroidDeviceIDRequest
    {
        public string AndroidDeviceId;
        public string OS;
        public string AndroidDevice;
        public bool? CreateAccount;
    }

    public class LoginWithFacebookRequest
    {
        public string AccessToken;
        public bool? CreateAccount;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class GetTitleDataRequest { }
    public class GetTitleDataResult { public Dictionary<string, string> Data; }

    public class GetCatalogItemsRequest { public string CatalogVersion; }
    public class GetCatalogItemsResult { public List<CatalogItem> Catalog; }

    public class CatalogItem
    {
        public string ItemId;
        public string ItemClass;
        public string DisplayName;
        public string Description;
        public string CustomData;
        public Dictionary<string, uint> VirtualCurrencyPrices;
        public CatalogItemBundleInfo Bundle;
    }

    public class CatalogItemBundleInfo
    {
        public Dictionary<string, uint> BundledVirtualCurrencies;
    }

    public class GetPlayerCombinedInfoRequest
    {
        public GetPlayerCombinedInfoRequestParams InfoRequestParameters;
    }

    public class GetPlayerCombinedInfoRequestParams
    {
        public bool GetUserData;
        public bool GetUserVirtualCurrency;
    }

    public class GetPlayerCombinedInfoResult
    {
        public GetPlayerCombinedInfoResultPayload InfoResultPayload;
    }

    public class GetPlayerCombinedInfoResultPayload
    {
        public Dictionary<string, UserDataRecord> UserData;
        public Dictionary<string, int> UserVirtualCurrency;
    }

    public class UserDataRecord
    {
        public string Value;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataRequest
    {
        public Dictionary<string, string> Data;
        public UserDataPermission? Permission;
    }

    public class UpdateUserDataResult { }

    public class GetUserDataRequest
    {
        public string PlayFabId;
        public List<string> Keys;
    }

    public class GetUserDataResult { public Dictionary<string, UserDataRecord> Data; }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult { }

    public class GetLeaderboardRequest
    {
        public string StatisticName;
        public int StartPosition;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardResult { public List<PlayerLeaderboardEntry> Leaderboard; }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerResult { public List<PlayerLeaderboardEntry> Leaderboard; }

    public class PlayerLeaderboardEntry
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
    }

    public class AddUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class SubtractUserVirtualCurrencyRequest
    {
        public string VirtualCurrency;
        public int Amount;
    }

    public class ModifyUserVirtualCurrencyResult
    {
        public string VirtualCurrency;
        public int BalanceChange;
        public int Balance;
    }

    public class ExecuteCloudScriptRequest
    {
        public string FunctionName;
        public object FunctionParameter;
        public bool? GeneratePlayStreamEvent;
    }

    public class ExecuteCloudScriptResult
    {
        public string FunctionName;
        public object FunctionResult;
        public List<LogStatement> Logs = new List<LogStatement>();
        public ScriptExecutionError Error;
    }

    public class LogStatement
    {
        public string Level;
        public string Message;
    }

    public class ScriptExecutionError
    {
        public string Error;
        public string Message;
        public string StackTrace;
    }

    public class LinkFacebookAccountRequest { public string AccessToken; }
    public class LinkFacebookAccountResult { }
    public class UnlinkFacebookAccountRequest { }
    public class UnlinkFacebookAccountResult { }
}
