/*
 * Shows the Firebase Cloud Messaging registration token on screen and in the Unity console each
 * time one is received.
 */
using UnityEngine;
using UnityEngine.UI;
using Firebase;
using Firebase.Messaging;

namespace Norterix.Test03
{
    public class Manager : MonoBehaviour
    {
        private Canvas canvas_;
        private RectTransform letterbox_;
        private Text token_;

        void Start()
        {
            canvas_ = GameObject.Find("Canvas").GetComponent<Canvas>();

            letterbox_ = canvas_.transform.Find("Letterbox").GetComponent<RectTransform>();
            token_ = letterbox_.transform.Find("Token").GetComponent<Text>();

            // The handler is added once in Start and never removed. Every newly received token
            // overwrites the previous text.
            FirebaseMessaging.TokenReceived += (object sender, TokenReceivedEventArgs token) => {
                Debug.Log("TokenReceived=" + token.Token);
                token_.text = "Token=" + token.Token;
            };
        }
    }
}
