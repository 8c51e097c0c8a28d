/*
 * A test screen for in-app purchasing, plus a small on-screen debug log. Start finds the UI
 * objects under "Canvas", shows the launch scene and wires the buttons. Pressing the init button
 * hands IAPManager its account settings and result callbacks, registers four consumable products,
 * shows a busy window and requests initialization. A successful result swaps to the purchase
 * scene, whose buttons each request one product. The static Log works only after Start has stored
 * the instance, and keeps the most recent 40 entries in the "DebugLog" text.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Norterix.YT.Iap;
using PURCHASING = UnityEngine.Purchasing;

namespace Norterix.Test01
{
    public class Manager : MonoBehaviour
    {
        /// <summary>
        /// Set in Start and null before it, so Log calls made earlier are silently dropped, not
        /// even reaching Debug.Log.
        /// </summary>
        static private Manager instance_ = null;
        public static Manager GetInstance()
        {
            return instance_;
        }

        private Canvas canvas_;
        private RectTransform letterbox_;
        private MessageWindow window_;
        private RectTransform launchScene_;
        private RectTransform purchaseScene_;
        private Text logText_;
        private IAPManager iapManager_;
        /// <summary>
        /// Numbers log entries in order and is never reset, so numbering keeps rising after old
        /// entries are trimmed from logMessages.
        /// </summary>
        private int logId = 0;

        /// <summary>
        /// Holds at most 40 formatted entries, oldest first, and is re-rendered in full into
        /// logText_ on every Log call.
        /// </summary>
        private List<string> logMessages = new List<string>();

        void Start()
        {
            // Assigned first so that Log works for anything it is called from during or after the
            // rest of Start.
            instance_ = this;

            iapManager_ = GetComponent<IAPManager>();
            // Every lookup depends on exact object names in the hierarchy; a missing object makes
            // Find or GetComponent return null, and the next member access throws.
            canvas_ = GameObject.Find("Canvas").GetComponent<Canvas>();

            letterbox_ = canvas_.transform.Find("Letterbox").GetComponent<RectTransform>();
            launchScene_ = letterbox_.transform.Find("LaunchedScene").GetComponent<RectTransform>();
            purchaseScene_ = letterbox_.transform.Find("PurchaseScene").GetComponent<RectTransform>();
            window_ = letterbox_.transform.Find("Window").GetComponent<MessageWindow>();
            // Unlike the other objects, "DebugLog" is looked up directly under the canvas, not
            // under "Letterbox".
            logText_ = canvas_.transform.Find("DebugLog").GetComponent<Text>();

            // 初期化
            window_.gameObject.SetActive(false);
            // The window's own button only dismisses it. While an operation is pending the button
            // is hidden, so the busy message cannot be closed by the user.
            window_.Button.onClick.AddListener(() =>
            {
                window_.gameObject.SetActive(false);
            });
            launchScene_.gameObject.SetActive(true);
            purchaseScene_.gameObject.SetActive(false);

            // ハンドラの設定
            Button button0 = launchScene_.transform.Find("IAPInitButton").GetComponent<Button>();
            button0.onClick.AddListener(OnIAPInitialize);

            // ハンドラの設定
            Button button1 = purchaseScene_.transform.Find("Button0").GetComponent<Button>();
            // OnPurchased builds a separate action per button that captures its product ID; these
            // IDs must match the ones registered with builder.AddProduct in OnIAPInitialize, or
            // the purchase request refers to an unknown product.
            button1.onClick.AddListener(OnPurchased("10bokanjem"));
            Button button2 = purchaseScene_.transform.Find("Button1").GetComponent<Button>();
            button2.onClick.AddListener(OnPurchased("50bokanjem"));
            Button button3 = purchaseScene_.transform.Find("Button2").GetComponent<Button>();
            button3.onClick.AddListener(OnPurchased("260bokanjem"));
            Button button4 = purchaseScene_.transform.Find("Button3").GetComponent<Button>();
            button4.onClick.AddListener(OnPurchased("500bokanjem"));
        }

        void OnApplicationPause(bool pause)
        {
        }

        /// <summary>
        /// Prefixes the message with its sequence number, prints it to the Unity console between
        /// rule lines, appends it to the rolling list, and rebuilds the on-screen text from the
        /// whole list.
        /// </summary>
        static public void Log(string message)
        {
            Manager manager = GetInstance();
            if (manager == null)
            {
                return;
            }
            // Example: with 40 entries stored, the oldest is removed before the new one is added,
            // so the count stays at 40.
            if (manager.logMessages.Count >= 40)
            {
                manager.logMessages.RemoveAt(0);
            }
            // Post-increment, so the first message ever logged is shown as "[0]" followed directly
            // by the text.
            string output = "[" + (manager.logId++) + "]" + message;
            Debug.Log("----------------------------------------------------------------------------------------------------\n" + output + "\n----------------------------------------------------------------------------------------------------\n");
            manager.logMessages.Add(output);
            // The text is cleared and rebuilt from every stored entry, so trimmed entries
            // disappear from the screen too.
            manager.logText_.text = string.Empty;
            for (int i = 0; i < manager.logMessages.Count; i++)
            {
                string str = manager.logMessages[i];
                // The length limit only affects the on-screen text; the console output above and
                // the stored entry keep the full message.
                if (str.Length < 1024)
                {
                    manager.logText_.text += manager.logMessages[i] + "\n";
                }
                else
                {
                    manager.logText_.text += "Too Long Message\n";
                }
            }
        }

        /// <summary>
        /// Both callbacks are assigned before RequestInitialize so they are already in place when
        /// IAPManager reports back.
        /// </summary>
        void OnIAPInitialize()
        {
            iapManager_.Uid = "TEST_account";
            iapManager_.SecurityKey = System.Text.Encoding.UTF8.GetBytes("YOUR_SECURITY_KEY");
            iapManager_.Url = "http://dev.billing.example/ios/cgi-bin/TEST_in_app_billing_v3.php";
            iapManager_.onIAPInitialize = (bool isSucceeded) =>
            {
                // The busy window is hidden first; only the failure branch reopens it with an
                // error and a dismiss button.
                window_.gameObject.SetActive(false);
                if (isSucceeded)
                {
                    launchScene_.gameObject.SetActive(false);
                    purchaseScene_.gameObject.SetActive(true);
                }
                else
                {
                    window_.Message.text = "アプリ内課金モジュールをアクティベートできませんでした";
                    window_.Button.gameObject.SetActive(true);
                    window_.gameObject.SetActive(true);
                }
            };
            // Reports the final purchase outcome after a request accepted in OnPurchased. Success
            // shows the money value; any other result shows the enum name of the result.
            iapManager_.onPurchased = (IAPManager.PurchaseResult result, int money, int worth) =>
                {
                    if (result == IAPManager.PurchaseResult.Succeeded)
                    {
                        window_.Message.text = "購入に成功しました\nmoney = " + money;
                        window_.Button.gameObject.SetActive(true);
                        window_.gameObject.SetActive(true);
                    }
                    else
                    {
                        window_.Message.text = "購入に失敗しました\n(" + result + ")";
                        window_.Button.gameObject.SetActive(true);
                        window_.gameObject.SetActive(true);
                    }
                };

            PURCHASING.StandardPurchasingModule module = PURCHASING.StandardPurchasingModule.Instance();
            // Applies when Unity's fake store is in use, for example in the editor, and sets how
            // it presents purchase dialogs.
            module.useFakeStoreUIMode = PURCHASING.FakeStoreUIMode.StandardUser;
            PURCHASING.ConfigurationBuilder builder = PURCHASING.ConfigurationBuilder.Instance(module);

            // Each product ID used by the purchase buttons is mapped to a separate store-specific
            // ID for the Apple App Store and for Google Play. Consumable means it can be bought
            // again and again.
            builder.AddProduct("10bokanjem", PURCHASING.ProductType.Consumable, new PURCHASING.IDs()
            {
                {"jp.co.miladex.renvenor.dia_00050",PURCHASING.AppleAppStore.Name},
                {"jp.co.miladex.android.renvenor.dia_00050",PURCHASING.GooglePlay.Name},
            });
            builder.AddProduct("50bokanjem", PURCHASING.ProductType.Consumable, new PURCHASING.IDs()
            {
                {"jp.co.miladex.renvenor.dia_00300",PURCHASING.AppleAppStore.Name},
                {"jp.co.miladex.android.renvenor.dia_00300",PURCHASING.GooglePlay.Name},
            });
            builder.AddProduct("260bokanjem", PURCHASING.ProductType.Consumable, new PURCHASING.IDs()
            {
                {"jp.co.miladex.renvenor.dia_00800",PURCHASING.AppleAppStore.Name},
                {"jp.co.miladex.android.renvenor.dia_00800",PURCHASING.GooglePlay.Name},
            });
            builder.AddProduct("500bokanjem", PURCHASING.ProductType.Consumable, new PURCHASING.IDs()
            {
                {"jp.co.miladex.renvenor.dia_02100",PURCHASING.AppleAppStore.Name},
                {"jp.co.miladex.android.renvenor.dia_02100",PURCHASING.GooglePlay.Name},
            });

            // The busy window has no button, so it stays up until onIAPInitialize hides it.
            window_.Message.text = "初期化中です";
            window_.Button.gameObject.SetActive(false);
            window_.gameObject.SetActive(true);

            // Called last, once every product is in the builder; the outcome arrives later through
            // onIAPInitialize.
            iapManager_.RequestInitialize(builder);
        }

        /// <summary>
        /// Returns a click handler bound to one product ID, so the four purchase buttons share a
        /// single body.
        /// </summary>
        UnityAction OnPurchased(string productID)
        {
            UnityAction action = new UnityAction(() =>
            {
                // This result only says whether the request was accepted; the actual purchase
                // outcome comes later through onPurchased.
                IAPManager.RequestPurchaseResult result = iapManager_.RequestPurchase(productID);
                if (result == IAPManager.RequestPurchaseResult.Succeeded)
                {
                    // Accepted requests show a busy window with no button until onPurchased
                    // replaces the message and shows the button again.
                    window_.Message.text = "購入中です";
                    window_.Button.gameObject.SetActive(false);
                    window_.gameObject.SetActive(true);
                }
                else
                {
                    window_.Message.text = "購入に失敗しました\n(" + result + ")";
                    window_.Button.gameObject.SetActive(true);
                    window_.gameObject.SetActive(true);
                }
            });
            return action;
        }
    }
}
