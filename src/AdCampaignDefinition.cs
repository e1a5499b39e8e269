/*
 * Builds an ad campaign from a catalog item: the item's custom data is read as JSON for its
 * settings, while the id and name come from the item and the reward comes from its bundled virtual
 * currencies.
 */
using PlayFab.ClientModels;
using PlayFab;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AdCampaignDefinition {
    public string name;
    public string id;

    public System.Collections.Generic.List<string> useNetworks = new List<string>();
    public bool attemptCacheOnStart;
    public int invalidateForSeconds;

    public bool forceCampaignReward;
    public float awardAmount;
    public string awardType;

    public System.Collections.Generic.List<string> applicableAdTypes;

    public System.Collections.Generic.Dictionary<string, object> arguments = new System.Collections.Generic.Dictionary<string, object>();

    public AdCampaignDefinition() { }

    public AdCampaignDefinition(CatalogItem item) {
        // Used only as a source of settings; its awardType and awardAmount are not copied, so the
        // reward can only come from the bundle below.
        var def = PlayFab.SimpleJson.DeserializeObject<AdCampaignDefinition>(item.CustomData);

        this.id = item.ItemId;
        this.name = item.DisplayName;
        this.attemptCacheOnStart = def.attemptCacheOnStart;
        this.invalidateForSeconds = def.invalidateForSeconds;
        this.forceCampaignReward = def.forceCampaignReward;


        this.applicableAdTypes = def.applicableAdTypes;


        this.useNetworks = def.useNetworks;
        this.arguments = def.arguments;

        // Get the virtual rewards
        if (item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null &&
            item.Bundle.BundledVirtualCurrencies.Count > 0) {


            List<string> keys = new List<string>(item.Bundle.BundledVirtualCurrencies.Keys);
            if (keys.Count > 0) {
                // Only the first key is checked, and only "lf" sets a reward: a bundle of {"lf":
                // 3} gives awardType "life" and awardAmount 3, while any other first key leaves
                // both unset.
                switch (keys[0]) {
                    case "lf":
                        this.awardType = "life";
                        this.awardAmount = (float)item.Bundle.BundledVirtualCurrencies[keys[0]];
                        break;
                }
            }

        }
    }
}
