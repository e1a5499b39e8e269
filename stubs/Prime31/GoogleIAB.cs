// Stand-in of Prime31's Google Play in-app billing plugin (Prime31.GoogleIAB, GoogleIABManager,
// GooglePurchase, GoogleSkuInfo). Answers come as GoogleIABManager events on later frames. No
// payment can be made here: every purchase fails as unpaid (user cancelled) unless a test's own
// call to GoogleIAB.SetPaidForTests(true) switches it to paid; a paid purchase is then owned until
// consumed (kept for this process only).
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

namespace Prime31
{
    public class GooglePurchase
    {
        public string orderId;
        public string productId;
        public long purchaseTime;
        public string purchaseToken;
        public string originalJson;
        public string signature;
    }

    public class GoogleSkuInfo
    {
        public string productId;
        public string title;
        public string price;
        public string type;
    }

    public static class GoogleIABManager
    {
        public static event Action billingSupportedEvent;
        public static event Action<string> billingNotSupportedEvent;
        public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
        public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
        public static event Action<GooglePurchase> purchaseSucceededEvent;
        public static event Action<string, int> purchaseFailedEvent;
        public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
        public static event Action<string> consumePurchaseFailedEvent;

        internal static void BillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
        internal static void BillingNotSupported(string e) { if (billingNotSupportedEvent != null) billingNotSupportedEvent(e); }
        internal static void QueryInventorySucceeded(List<GooglePurchase> p, List<GoogleSkuInfo> s) { if (queryInventorySucceededEvent != null) queryInventorySucceededEvent(p, s); }
        internal static void AwaitingVerification(string json, string sig) { if (purchaseCompleteAwaitingVerificationEvent != null) purchaseCompleteAwaitingVerificationEvent(json, sig); }
        internal static void PurchaseSucceeded(GooglePurchase p) { if (purchaseSucceededEvent != null) purchaseSucceededEvent(p); }
        internal static void PurchaseFailed(string e, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(e, response); }
        internal static void ConsumeSucceeded(GooglePurchase p) { if (consumePurchaseSucceededEvent != null) consumePurchaseSucceededEvent(p); }
        internal static void ConsumeFailed(string e) { if (consumePurchaseFailedEvent != null) consumePurchaseFailedEvent(e); }
    }

    public static class GoogleIAB
    {
        // Google Play billing response codes.
        const int ResultUserCanceled = 1, ResultBillingUnavailable = 3, ResultItemAlreadyOwned = 7, ResultItemNotOwned = 8;
        // The one price tier of the stand-in store's products.
        const string Price = "$0.99";

        static bool s_bound;
        static bool s_logging;
        static bool s_paid;
        static readonly List<GooglePurchase> s_owned = new List<GooglePurchase>();

        // For tests only: true lets purchases go through as paid.
        public static void SetPaidForTests(bool paid)
        {
            s_paid = paid;
        }

        // The signature a purchase's JSON carries, checked the same way by the receipt validation.
        internal static string Sign(string data)
        {
            // Unlike Google Play, which signs a purchase's JSON with RSA so it can be checked
            // against the app's public key, this stub's signature is a Base64 SHA-256 digest of
            // the JSON behind a fixed prefix, so a real public key cannot verify it.
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes("google-play-stand-in:" + (data ?? ""))));
        }

        public static void init(string publicKey)
        {
            Log("init");
            if (string.IsNullOrEmpty(publicKey))
            {
                Engine.NextFrame(() => GoogleIABManager.BillingNotSupported("no public key"));
                return;
            }
            s_bound = true;
            Engine.NextFrame(GoogleIABManager.BillingSupported);
        }

        public static void enableLogging(bool shouldEnable)
        {
            s_logging = shouldEnable;
        }

        public static void unbindService()
        {
            Log("unbindService");
            s_bound = false;
        }

        /// <summary>
        /// SKU details are made up here: each requested SKU comes back with itself as title and
        /// type "inapp", unlike Google Play, which reports only SKUs that exist, with the title,
        /// price and type set up for them.
        /// </summary>
        public static void queryInventory(string[] skus)
        {
            Log("queryInventory " + string.Join(",", skus));
            if (!s_bound)
                return;
            var purchases = new List<GooglePurchase>(s_owned);
            var infos = new List<GoogleSkuInfo>();
            foreach (string sku in skus)
                infos.Add(new GoogleSkuInfo { productId = sku, title = sku, price = Price, type = "inapp" });
            Engine.NextFrame(() => GoogleIABManager.QueryInventorySucceeded(purchases, infos));
        }

        public static void purchaseProduct(string sku)
        {
            Log("purchaseProduct " + sku + (s_paid ? " (paid)" : " (unpaid)"));
            if (!s_bound)
            {
                Engine.NextFrame(() => GoogleIABManager.PurchaseFailed("Billing service unavailable", ResultBillingUnavailable));
                return;
            }
            if (s_owned.Exists(p => p.productId == sku))
            {
                Engine.NextFrame(() => GoogleIABManager.PurchaseFailed("Item already owned: " + sku, ResultItemAlreadyOwned));
                return;
            }
            if (!s_paid)
            {
                Engine.NextFrame(() => GoogleIABManager.PurchaseFailed("User canceled: " + sku + " not paid", ResultUserCanceled));
                return;
            }
            var purchase = new GooglePurchase
            {
                orderId = "GPA." + Guid.NewGuid().ToString("N").Substring(0, 20),
                productId = sku,
                purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                purchaseToken = Guid.NewGuid().ToString("N"),
            };
            purchase.originalJson = JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "orderId", purchase.orderId }, { "productId", sku },
                { "purchaseTime", purchase.purchaseTime }, { "purchaseState", 0 }, { "purchaseToken", purchase.purchaseToken },
            });
            purchase.signature = Sign(purchase.originalJson);
            s_owned.Add(purchase);
            Engine.NextFrame(() =>
            {
                GoogleIABManager.AwaitingVerification(purchase.originalJson, purchase.signature);
                Engine.NextFrame(() => GoogleIABManager.PurchaseSucceeded(purchase));
            });
        }

        public static void consumeProduct(string sku)
        {
            Log("consumeProduct " + sku);
            GooglePurchase owned = s_owned.Find(p => p.productId == sku);
            if (owned == null)
            {
                Engine.NextFrame(() => GoogleIABManager.ConsumeFailed("Item not owned: " + sku + " (response " + ResultItemNotOwned + ")"));
                return;
            }
            s_owned.Remove(owned);
            Engine.NextFrame(() => GoogleIABManager.ConsumeSucceeded(owned));
        }

        static void Log(string message)
        {
            if (s_logging)
                Debug.Log("GoogleIAB: " + message);
        }
    }
}
