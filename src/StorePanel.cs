using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store screen: one buy row per in-app purchase definition, and the result of the last
/// purchase. Rows are rebuilt whenever the store reports its inventory and whenever the screen
/// opens.
/// </summary>
public class StorePanel : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_content;
    [SerializeField]
    private Text m_textResult;

    private List<GameObject> m_rows = new List<GameObject>();

    private static StorePanel s_instance = null;

    void Awake()
    {
        s_instance = this;
    }

    void OnDestroy()
    {
        if (s_instance == this)
            s_instance = null;
    }

    void OnEnable()
    {
        EventController.StorePurchaseResult += HandleStorePurchaseResult;
        m_textResult.text = string.Empty;
        Rebuild();
    }

    void OnDisable()
    {
        EventController.StorePurchaseResult -= HandleStorePurchaseResult;
    }

    public static void UpdateIAPS()
    {
        if (s_instance == null)
            return;

        s_instance.Rebuild();
    }

    void Rebuild()
    {
        for (int i = 0; i < m_rows.Count; i++)
        {
            // Hidden at once, since Destroy only takes effect at the end of the frame.
            m_rows[i].SetActive(false);
            Destroy(m_rows[i]);
        }
        m_rows.Clear();

        List<IAPDefinition> iaps = Definitions.IAPs;
        if (iaps == null)
            return;

        for (int i = 0; i < iaps.Count; i++)
        {
            IAPDefinition def = iaps[i];
            // Each row is its own buy button, named after the store's product id.
            GameObject row = new GameObject("Buy_" + def.sku);
            row.transform.SetParent(m_content, false);
            Text text = row.AddComponent<Text>();
            text.text = def.name + " - " + def.realCurrency + " " + def.realAmount.ToString("0.00");
            Button button = row.AddComponent<Button>();
            string sku = def.sku;
            button.onClick.AddListener(() => Buy(sku));
            m_rows.Add(row);
        }
    }

    void Buy(string sku)
    {
        m_textResult.text = "Purchasing...";
        EventController.OnStorePurchaseRequest(sku, Guid.NewGuid().ToString());
    }

    void HandleStorePurchaseResult(string id, bool success, string message)
    {
        IAPDefinition def = Definitions.GetIAP(id);
        string name = def == null ? id : def.name;
        m_textResult.text = success ? name + " purchased!" : "Purchase failed: " + message;
    }
}
