/*
 * A camera component that saves a single screenshot and then removes itself. Awake records the
 * start time and clears the saved flag. On each OnPostRender after more than 0.2 seconds of game
 * time, while nothing has been saved yet, Take reads the rendered screen, encodes it as PNG and
 * writes it to Filename. Then ResultHandler runs if it is set, and the component destroys itself.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// スクリーンショット（保存先の指定可能）
/// OnPostRenderで取得する
/// </summary>
public class ScreenCaptureBase : UnityEngine.MonoBehaviour
{
    // キャプチャファイル名
    public string Filename;

    // 保存後の処理
    public Action ResultHandler;

    // Aawkeした時刻
    private float awake_time;

    // スクリーンキャプチャ保存完了確認
    private bool saved_screen_capture;

    // 待機時間
    private const float wakeUpTime = 0.2f;

    public ScreenCaptureBase() { }

    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // aawke時の時間を取得
        awake_time = Time.time;

        // スクリーンキャプチャ保存を未完了にする
        saved_screen_capture = false;
    }

    /// <summary>
    /// 自身のコンポーネントがアタッチされているカメラの
    /// スクリーンショットを指定ファイルに保存する
    /// </summary>
    private void OnPostRender()
    {
        //awakeされてから指定時間後に一度だけ実行される
        if (Time.time - awake_time > wakeUpTime && !saved_screen_capture )
        {
            // Take sets saved_screen_capture only after the file is written, so the handler below
            // runs once the PNG is on disk.
            Take();

            // 保存後の処理を実行
            if (this.ResultHandler != null)
            {
                this.ResultHandler();    
            }
            // Destroy(this) removes only this component, not the camera object, so each attachment
            // yields one capture.
            Destroy(this);
        }
    }

    protected void Take()
    {
        // The texture matches the screen size, with no alpha channel and no mipmaps; ReadPixels
        // copies from the render target that is active during OnPostRender.
        Texture2D screenShot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        screenShot.Apply();
        byte[] bytes = screenShot.EncodeToPNG();
        // Only the encoded bytes are needed after this point, so the texture is released before
        // the disk write.
        Destroy(screenShot);

        // Filename is used as given, with no extension appended.
        File.WriteAllBytes(Filename, bytes);

        // スクリーンショット保存を完了にする
        saved_screen_capture = true;
    }
}
