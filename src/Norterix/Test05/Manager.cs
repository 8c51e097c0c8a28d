/*
 * Encrypts the typed text with AES or XorCBC under a key derived from the typed password. It
 * writes the ciphertext to "data.enc" in the working directory, replacing any earlier file. It
 * then decrypts a copy to check the round trip, and shows a hex dump or an error line. Start wires
 * the buttons, the two cipher buttons flip cipherType_, and DoEncryption reads cipherType_ on
 * every press.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Norterix.YT.Security;

namespace Norterix.Test05
{
    public class Manager : MonoBehaviour
    {
        /// <summary>
        /// AES is declared first, so it has the value 0 and is the default of an uninitialized
        /// field.
        /// </summary>
        private enum CipherType
        {
            AES,
            XorCBC,
        };

        /// <summary>
        /// 0 maps to AES; any other value, negatives included, maps to XorCBC.
        /// </summary>
        static CipherType ValueOfCipherType(int type)
        {
            if(type == 0) { return CipherType.AES; }
            else { return CipherType.XorCBC; }
        }

        #region GUI部品

        private Canvas canvas_;
        private RectTransform letterbox_;

        private Button buttonASE_;
        private Button buttonXorCBC_;

        // 暗号化前のデータ。テキストボックスから入力
        private InputField inputFieldPlainData_;

        // パスワード。32バイト打てれば十分
        private InputField inputFieldPassword_;

        // 上記データを暗号化した結果を、TextControlで表示
        private Button buttonEncryption_;
        private TextControl textControlEncryptedData_;

        #endregion

        /// <summary>
        /// Not initialized, so the screen starts in AES mode.
        /// </summary>
        private CipherType cipherType_;

        void Start()
        {
            // ここからGUI部品呼べ出し
            {
                canvas_ = GameObject.Find("Canvas").GetComponent<Canvas>();
                letterbox_ = canvas_.transform.Find("Letterbox").GetComponent<RectTransform>();
                buttonASE_ = letterbox_.transform.Find("ButtonASE").GetComponent<Button>();
                buttonXorCBC_ = letterbox_.transform.Find("ButtonXorCBC").GetComponent<Button>();
                inputFieldPlainData_ = letterbox_.transform.Find("InputFieldPlainData").GetComponent<InputField>();
                inputFieldPassword_ = letterbox_.transform.Find("InputFieldPassword").GetComponent<InputField>();
                buttonEncryption_ = letterbox_.transform.Find("ButtonEncryption").GetComponent<Button>();
                textControlEncryptedData_ = letterbox_.transform.Find("StaticEncryptedData").GetComponent<TextControl>();
            }

            // Makes only the button whose type equals cipherType_ clickable, so exactly one of the
            // two is enabled at any time.
            UnityAction updateGUIOnChangedCipherType = new UnityAction(() =>
            {
                buttonASE_.interactable     = (cipherType_ == CipherType.AES);
                buttonXorCBC_.interactable  = (cipherType_ == CipherType.XorCBC);
            });
            // Run once so the buttons match the starting AES state before any click.
            updateGUIOnChangedCipherType.Invoke();

            // ハンドラの追加
            buttonASE_.onClick.AddListener(() =>
            {
                // Example: in AES mode only buttonASE_ is enabled; clicking it switches to XorCBC,
                // which disables it and enables buttonXorCBC_, whose click switches back.
                cipherType_ = CipherType.XorCBC;
                updateGUIOnChangedCipherType.Invoke();
            });
            buttonXorCBC_.onClick.AddListener(() =>
            {
                cipherType_ = CipherType.AES;
                updateGUIOnChangedCipherType.Invoke();
            });
            buttonEncryption_.onClick.AddListener(DoEncryption);

        }

        //-----------------------------------------------------
        //  実際の処理
        //-----------------------------------------------------
        void DoEncryption()
        {
            // The key length is chosen from the UTF-8 byte count of the password: up to 16 gives
            // 16, up to 24 gives 24, anything longer gives 32. The password bytes are copied to
            // the front and the rest is filled with zeros.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(inputFieldPassword_.text);
            byte[] key = null;
            // Example: "password" is 8 bytes, giving a 16-byte key with 8 trailing zero bytes; six
            // 3-byte UTF-8 characters are 18 bytes, giving a 24-byte key.
            if (passwordBytes.Length <= 16)
            {
                key = new byte[16];
                int i = 0;
                for(; i < passwordBytes.Length; i++)
                {
                    key[i] = passwordBytes[i];
                }
                for( ; i < 16 ; i++)
                {
                    key[i] = 0;
                }
            }
            else if( passwordBytes.Length <= 24)
            {
                key = new byte[24];
                int i = 0;
                for(; i < passwordBytes.Length; i++)
                {
                    key[i] = passwordBytes[i];
                }
                for( ; i < 24 ; i++)
                {
                    key[i] = 0;
                }
            }
            else
            {
                key = new byte[32];
                // Longer passwords are cut to 32 bytes. Example: with 40 bytes only the first 32
                // are used, so two passwords that share those 32 bytes give the same key.
                int length = passwordBytes.Length < 32 ? passwordBytes.Length : 32;
                int i = 0;
                for(; i < length ; i++)
                {
                    key[i] = passwordBytes[i];
                }
                for( ; i < 32 ; i++)
                {
                    key[i] = 0;
                }
            }
            // Plain data is taken as the UTF-8 bytes of the input field, so the check below
            // compares bytes, not characters.
            byte[] plainDataBytes = Encoding.UTF8.GetBytes(inputFieldPlainData_.text);
            byte[] encryptedData = null;
            byte[] decryptedData = null;
            if(cipherType_ == CipherType.AES)
            {
                encryptedData = AES.Encrypt(plainDataBytes, key);
            }
            else if(cipherType_ == CipherType.XorCBC)
            {
                encryptedData = XorCBC.Encrypt(plainDataBytes, key);
            }
            
            // ファイル出力
            File.WriteAllBytes("data.enc", encryptedData);
            
            // 逆に変換してみて、同じものが取れるかで検証
            bool valid = true;
            // Decryption works on a copy, so encryptedData, which is displayed afterwards, cannot
            // be altered by whatever Decrypt does to its argument.
            byte[] copyEncryptedData = new byte[encryptedData.Length];
            Array.Copy(encryptedData, 0, copyEncryptedData, 0, encryptedData.Length);
            if(cipherType_ == CipherType.AES)
            {
                decryptedData = AES.Decrypt(copyEncryptedData, key);
            }
            else if(cipherType_ == CipherType.XorCBC)
            {
                decryptedData = XorCBC.Decrypt(copyEncryptedData, key);
            }
            // Lengths are compared first; when they match, the first differing byte marks the
            // round trip invalid and ends the scan.
            if(decryptedData.Length != plainDataBytes.Length)
            {
                valid = false;
            }
            else
            {
                for(int i = 0 ; i < decryptedData.Length ; i++ )
                {
                    if(decryptedData[i] != plainDataBytes[i])
                    {
                        valid = false;
                        break;
                    }
                }
            }
            if(valid)
            {
                // 成功
                StringBuilder sb = new StringBuilder();
                for(int i = 0 ; i < encryptedData.Length ; i++)
                {
                    // Each byte is written as two uppercase hex digits, for example 10 as "0A".
                    // Every 16th byte is followed by a newline and every other byte by a space,
                    // giving rows of 16.
                    sb.Append(encryptedData[i].ToString("X2")).Append((i%16) == 15 ? "\n" : " ");
                }
                textControlEncryptedData_.Text.text = sb.ToString();
            }
            else
            {
                // 失敗
                 textControlEncryptedData_.Text.text = "----- error -----";
            }
        }
    }
}
