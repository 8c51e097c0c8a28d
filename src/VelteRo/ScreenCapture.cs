/*
 * A camera component that saves a PNG of the screen each time a capture is requested. Capture sets
 * a ready flag and can also replace the file name. The camera's next OnPostRender calls Take,
 * which reads the screen, writes filename plus ".png", and clears the flag. The component stays
 * attached, so it can capture again.
 */
using System.IO;
using UnityEngine;

namespace VelteRo
{
    /// <summary>
    /// スクリーンショット
    /// OnPostRenderで取得する
    /// </summary>
    public class ScreenCapture : UnityEngine.MonoBehaviour
    {
        [SerializeField]
        private string filename = "capture";

        private bool isReady = false;

        /// <summary>
        /// キャプチャ準備（不定のためタイミングに注意）
        /// </summary>
        public void Capture()
        {
            isReady = true;
        }

        /// <summary>
        /// キャプチャファイル名を指定して準備
        /// </summary>
        public void Capture(string _filename)
        {
            filename = _filename;
            isReady = true;
        }

        /// <summary>
        /// 自身のコンポーネントがアタッチされているカメラの
        /// スクリーンショットを保存する
        /// </summary>
        private void OnPostRender()
        {
            //準備完了後の実行
            if (isReady)
            {
                Take();
                // The flag is cleared only after Take returns, so if Take throws, the capture is
                // tried again on the next render.
                isReady = false;
            }
        }

        /// <summary>
        /// 実取得
        /// </summary>
        private void Take()
        {
            Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            screenShot.Apply();
            byte[] bytes = screenShot.EncodeToPNG();
            Util.DestroyAny(screenShot);

            // ".png" is always appended, so the default "capture" writes capture.png, relative to
            // the working directory.
            File.WriteAllBytes(filename + ".png", bytes);
        }
    }
}
