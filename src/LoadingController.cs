using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading screen: shows the progress and the current job of the loading queries. Once the
/// player's data is in, the definitions are marked loaded, the ad system starts from the title data
/// and the ad campaigns, and the game scene loads.
/// </summary>
public class LoadingController : MonoBehaviour
{
    [SerializeField]
    private Text m_textProgress;
    [SerializeField]
    private Text m_textJob;

    private float m_progress;
    private bool m_loaded;
    private Dictionary<string, string> m_titleData = new Dictionary<string, string>();

    void Awake()
    {
        EventController.CustomTitleData += HandleCustomTitleData;
        EventController.UserLoaded += HandleUserLoaded;
        EventController.GameServerError += HandleGameServerError;
    }

    void OnDestroy()
    {
        EventController.CustomTitleData -= HandleCustomTitleData;
        EventController.UserLoaded -= HandleUserLoaded;
        EventController.GameServerError -= HandleGameServerError;
    }

    void Update()
    {
        // Finished queries drop out of the average, so the highest value seen is shown.
        if (!m_loaded)
        {
            m_progress = Mathf.Max(m_progress, QueryWatch.GetProgress());
        }
        m_textProgress.text = Mathf.RoundToInt(m_progress * 100) + "%";

        string job = QueryWatch.GetCurrentJob();
        if (!string.IsNullOrEmpty(job))
        {
            m_textJob.text = job;
        }
    }

    void HandleCustomTitleData(Dictionary<string, string> data)
    {
        m_titleData = data;
    }

    /// <summary>
    /// Runs once: a later reload of the player's data (a Facebook link) raises UserLoaded again.
    /// </summary>
    void HandleUserLoaded()
    {
        EventController.UserLoaded -= HandleUserLoaded;
        m_loaded = true;
        m_progress = 1;
        m_textJob.text = "Loaded";

        Definitions.Loaded = true;
        EventController.OnGameLoaded();
        StartAds();
        ScenesController.LoadGame();
    }

    void StartAds()
    {
        List<AdNetworkDefinition> networks = ReadTitleData<List<AdNetworkDefinition>>("ad_networks");
        List<AdNetworkSecretsDefinition> secrets = ReadTitleData<List<AdNetworkSecretsDefinition>>("ad_secrets");
        VeltaliaAdSystem.Initialize(networks ?? new List<AdNetworkDefinition>(), VeltaliaAdSystem.AdCampaignDefinitions,
            secrets ?? new List<AdNetworkSecretsDefinition>(), Definitions.VersionString, GameSave.UUID, !Definitions.IsRelease);
    }

    T ReadTitleData<T>(string key) where T : class
    {
        string json;
        if (!m_titleData.TryGetValue(key, out json) || string.IsNullOrEmpty(json))
        {
            return null;
        }
        return PlayFab.SimpleJson.DeserializeObject<T>(json);
    }

    /// <summary>
    /// Without the server the game can't load: the player is offered a restart.
    /// </summary>
    void HandleGameServerError(string error, string message, string object_string)
    {
        AdPop.Hide();
        AlertPop.Show("se", "Connection Error", "Error: \"" + error + "\" message: \"" + message + "\" object: \"" + object_string + "\"", new string[] { "Restart" }, (id, i) =>
        {
            ScenesController.ResetGame();
        }, true, AlertType.FreeScroll);
    }
}
