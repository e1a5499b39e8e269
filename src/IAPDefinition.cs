/*
 * Serializable lists of in-app purchase and achievement definitions, with an IAPDefinition
 * constructor that fills its fields from a PlayFab catalog item.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class IAPDefinitions
{
	public List<IAPDefinition> def = new List<IAPDefinition>();
}

[System.Serializable]
public class AchievementDefinition
{
	public string id = string.Empty;
	public string useId = string.Empty;
}

[System.Serializable]
public class AchievementDefinitions
{
	public List<AchievementDefinition> def = new List<AchievementDefinition>();
}

[System.Serializable]
public class IAPDefinition
{
	public string id;
	public string sku;
	public string name;
	public string desc;
	public string currency;
	public float amount;
	public string realCurrency;
	public float realAmount;

	public IAPDefinition()
	{
	}

	public IAPDefinition(PlayFab.ClientModels.CatalogItem item)
	{
		id = item.ItemId;
		desc = item.Description;
		sku = id;
		name = item.DisplayName;

		// Currency is fixed to USD. The price comes from the "RM" virtual currency divided by 100,
		// so 199 becomes 1.99, and it stays 0 when absent.
		realCurrency = "USD";
		if (item.VirtualCurrencyPrices != null && item.VirtualCurrencyPrices.ContainsKey("RM"))
		{
			realAmount = (float)item.VirtualCurrencyPrices["RM"] * 0.01f;
		}

		if (item.Bundle != null && item.Bundle.BundledVirtualCurrencies != null && item.Bundle.BundledVirtualCurrencies.Count > 0)
		{
			List<string> keys = new List<string>(item.Bundle.BundledVirtualCurrencies.Keys);
			if (keys.Count > 0)
			{
				// Only the first bundled currency key is checked, and only "lf" fills currency and
				// amount. Any other key leaves currency null and amount 0.
				switch (keys[0])
				{
				case "lf":
					currency = "life";
					amount = (float)item.Bundle.BundledVirtualCurrencies[keys[0]];
					break;
				}
			}
		}
	}
}
