/*
 * Shows the device identifier kept by Udid and whether a takeover code still needs to be issued. A
 * button reports the code as issued and then refreshes the status text.
 */
using UnityEngine;
using UnityEngine.UI;
using Norterix.YT.Account;

namespace Norterix.Test02
{
    public class Manager : MonoBehaviour
    {
        static readonly string KeychainItemName = "udid";
        static readonly string KeychainServiceName = "sample_service";
        static readonly string KeychainAccessGroupName = "YOUR_TEAM_ID.sample_group";

        private Canvas canvas_;
        private Transform letterbox_;
        private Text udid_;
        private Text takeoverStatus_;
        private Button button_;

        void Start()
        {
            // Must run before GetUdid and the takeover-code calls below, which rely on the
            // keychain item, service and access group set here.
            Udid.Init(KeychainItemName, KeychainServiceName, KeychainAccessGroupName);
            canvas_ = GameObject.Find("Canvas").GetComponent<Canvas>();

            letterbox_ = canvas_.transform.Find("Letterbox").GetComponent<RectTransform>();
            udid_ = letterbox_.Find("Udid").GetComponent<Text>();
            takeoverStatus_ = letterbox_.Find("TakeoverCodeStatus").GetComponent<Text>();
            button_ = letterbox_.Find("Button").GetComponent<Button>();

            udid_.text = "UDID:" + Udid.GetUdid();
            takeoverStatus_.text = "引き継ぎコード発行要請:" + Udid.NeedToIssueTakeoverCode().ToString();
            button_.onClick.AddListener(() =>
            {
                // After reporting the code as issued, the flag is read again, so the label shows
                // whatever state Udid now reports.
                Udid.IssuedTakeoverCode();
                takeoverStatus_.text = "引き継ぎコード発行要請:" + Udid.NeedToIssueTakeoverCode().ToString();
            });
        }
    }
}
