/*
 * Draws a menu with a product text field and a Call Pay button that starts a Facebook Canvas
 * purchase of the typed product and hands the result to HandleResult.
 */
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity.Example
{
    internal class Pay : MenuBase
    {
        /// <summary>
        /// Bound to the text field by ref, so it holds whatever was typed when Call Pay is pressed.
        /// </summary>
        private string payProduct = string.Empty;

        protected override void GetGui()
        {
            this.LabelAndTextField("Product: ", ref this.payProduct);

            if (this.Button("Call Pay"))
            {
                this.CallFBPay();
            }

            GUILayout.Space(10);
        }

        private void CallFBPay()
        {
            FacebookDelegate<IPayResult> callback = delegate (IPayResult result)
            {
                this.HandleResult(result);
            };

            // Requests one unit with the fixed action "purchaseitem" and leaves every optional
            // argument null.
            FB.Canvas.Pay(
                this.payProduct,
                "purchaseitem",
                1,
                null,
                null,
                null,
                null,
                null,
                callback);
        }
    }
}
