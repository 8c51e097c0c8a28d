/*
 * Counts frames per second while also offering a broad set of static helpers. The helpers read and
 * write cache files, encrypting them when CDN caching is on, and parse strings with zero or false
 * fallbacks. They map touch, screen, viewport, canvas and world coordinates against a 1280×720
 * reference layout, and destroy objects together with their renderer materials. They also decode
 * PNG, JPEG and TGA bytes into textures, format times and numbers, and bridge to the Android
 * clipboard and an embedded web view. The fps counter and the digit regex used by AllNumberOfText
 * are only set up once a Util component has run Awake on a live GameObject. Cache reads and writes
 * pair through one key and cipher, so a file must be loaded under the same FileCacheMode.UseCDN
 * setting it was saved with.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

namespace VelteRo
{
	/// <summary>便利機能群</summary>
	public class Util : MonoBehaviour
	{
		/// <summary>Normal暗号タイプ</summary>
		public enum CipherType
		{
			/// <summary>
			/// Callers get AES only by asking for it explicitly: Encrypt and Decrypt default to
			/// XorCBC, and the cache helpers pass XorCBC.
			/// </summary>
			AES,
			XorCBC,
		}

		/// <summary>1秒あたりのフレーム数</summary>
		public static int fps { get; private set; }
		/// <summary>
		/// Counts Update calls since the current one-second window began; it is copied into fps
		/// when the window closes.
		/// </summary>
		private int frameCount_;
		/// <summary>
		/// Time.time at which the current one-second counting window ends.
		/// </summary>
		private float nextTime_;

		/// <summary>CDN暗号用のキー</summary>
		private const string CDN_ENCRYPT_KEY = "CDN_ENCRYPT_KEY_PLACEHOLDER_0000";
		/// <summary>UnicodeDecode用正規表現</summary>
		private static System.Text.RegularExpressions.Regex numberRegex = null;

		/// <summary>初回起動</summary>
		private void Awake()
		{
			fps = 0;
			frameCount_ = 0;
			// The first window closes one second after Awake, so fps reads 0 until then.
			nextTime_ = Time.time + 1;

			// The regex is static and shared, so only the first Util to awaken creates it; later
			// instances reuse it.
			if(null == numberRegex)
			{
				// Matches every character that is not an ASCII digit, so Replace with an empty
				// string leaves only the digits.
				numberRegex = new System.Text.RegularExpressions.Regex("[^0-9]");
			}
		}
		private void Start()
		{
		}
		private void Update()
		{
			frameCount_++;
			// fps holds the frame count of the last complete window. For example, 60 Updates
			// between 10.0 s and 11.0 s give fps = 60, and that value stays in place for up to a
			// second.
			if(nextTime_ <= Time.time)
			{
				fps = frameCount_;
				frameCount_ = 0;
				// The next window starts from the current time rather than from the old nextTime_,
				// so one long frame closes one window instead of several in a row.
				nextTime_ = Time.time + 1;
			}
		}

		/// <summary>PC用パスをスマホ用に変換</summary>
		/// <param name="path">PC用パス</param>
		/// <returns>スマホ用パス</returns>
		public static string WWWPath(string path)
		{
			return "file://" + path;
		}

		/// <summary>ファイルを保存する</summary>
		/// <param name="path">パス</param>
		/// <param name="data">データ</param>
		/// <param name="add">追加</param>
		/// <param name="is_encript">CDNから読んだ場合は暗号化する</param>
		/// <returns>保存の成否</returns>
		public static bool SaveCacheFile(string path, byte[] data, bool add = false, bool is_encript = true)
		{
			// Encryption needs both is_encript and CDN mode. Both branches resolve the location
			// through FileDownloader.CachePath, so encrypted and plain writes land in the same
			// place and pass the same !add flag.
			if(is_encript && FileCacheMode.UseCDN)
			{
				byte[] enc_data = Util.Encrypt(data, CDN_ENCRYPT_KEY, Util.CipherType.XorCBC);
				return Utils.File.Save(FileDownloader.CachePath(path), enc_data, !add);
			}
			return Utils.File.Save(FileDownloader.CachePath(path), data, !add);
		}
		/// <summary>キャッシュファイルを読み込む</summary>
		/// <param name="path">パス</param>
		/// <returns>データ</returns>
		public static byte[] LoadCacheFile(string path)
		{
			// In CDN mode every load is decrypted, including files that were saved with is_encript
			// set to false.
			if(FileCacheMode.UseCDN)
			{
				byte[] data = Utils.File.Load(FileDownloader.CachePath(path));
				// A null result from the load is returned before decryption, so a missing file
				// yields null instead of reaching the cipher.
				if(null == data)
				{
					return null;
				}
				return Util.Decrypt(data, CDN_ENCRYPT_KEY, Util.CipherType.XorCBC);
			}
			return Utils.File.Load(FileDownloader.CachePath(path));
		}

		/// <summary>リソースファイルを読み込む</summary>
		/// <param name="path">パス(「Resources/」は含めない)</param>
		/// <returns>テキスト</returns>
		public static string LoadResourceText(string path)
		{
			// Resources.Load returns null for a missing asset, so a bad path throws here on .text.
			// The audio and sprite loaders below return null instead.
			return Resources.Load<TextAsset>(path).text;
		}
		/// <summary>リソースファイルを読み込む</summary>
		/// <param name="path">パス(「Resources/」は含めない)</param>
		/// <returns>オーディオクリップ</returns>
		public static AudioClip LoadResourceAudio(string path)
		{
			return Resources.Load<AudioClip>(path);
		}
		/// <summary>リソースファイルを読み込む</summary>
		/// <param name="path">パス(「Resources/」は含めない)</param>
		/// <returns>スプライト</returns>
		public static Sprite LoadResourceSprite(string path)
		{
			return Resources.Load<Sprite>(path);
		}

		/// <summary>ディレクトリを削除する</summary>
		/// <param name="path">ディレクトリパス</param>
		public static void RemoveDirectory(string path = "")
		{
			// The path is logged before the attempt, so it shows up in the trace even when removal
			// throws.
			Tr("RemoveDirectory : " + path);

			// Any exception is caught and only its stack trace is traced, so the caller cannot
			// tell whether removal succeeded.
			try
			{
				Utils.File.RemoveDirectly(path);
			}
			catch(System.Exception err)
			{
				Tr(err.StackTrace);
			}
		}

		/// <summary>文字列をINTに変換</summary>
		public static int ParseInt(string str)
		{
			// Null or empty input returns 0 silently, while malformed or out-of-range text is
			// logged through Err and also returns 0. For example, "12a" gives 0, so 0 cannot be
			// told apart from a real zero. int.Parse uses the current culture.
			if(false == string.IsNullOrEmpty(str))
			{
				try
				{
					return int.Parse(str);
				}
				catch(System.Exception)
				{
					Err(str);
				}
			}
			return 0;
		}
		/// <summary>文字列をLONGに変換</summary>
		public static long ParseLong(string str)
		{
			// Follows the same fallback pattern as ParseInt, but with long's range: empty gives 0
			// silently, and bad text gives 0 after an Err log.
			if(false == string.IsNullOrEmpty(str))
			{
				try
				{
					return long.Parse(str);
				}
				catch(System.Exception)
				{
					Err(str);
				}
			}
			return 0;
		}
		/// <summary>文字列をFloatに変換</summary>
		public static float ParseFloat(string str)
		{
			if(false == string.IsNullOrEmpty(str))
			{
				try
				{
					// The invariant culture makes "1.5" parse as 1.5 on every device locale, while
					// "1,5" fails and yields 0.
					return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
				}
				catch(System.Exception)
				{
					Err(str);
				}
			}
			return 0;
		}
		/// <summary>文字列をBoolに変換</summary>
		public static bool parseBool(string str)
		{
			if(false == string.IsNullOrEmpty(str))
			{
				try
				{
					// bool.Parse accepts "true" or "false" in any letter case, with surrounding
					// whitespace allowed. Text such as "1" or "yes" throws and comes back as
					// false.
					return bool.Parse(str);
				}
				catch(System.Exception)
				{
					Err(str);
				}
			}
			return false;
		}

		/// <summary>画面がタッチされているか</summary>
		public static bool IsTouch()
		{
			// Reads mouse button 0, which Unity also reports for the primary touch by default, so
			// this covers both mouse and touch input.
			return Input.GetMouseButton(0);
		}

		/// <summary>タッチされた座標を取得する</summary>
		/// <returns>タッチされた座標</returns>
		public static Vector3 GetTouchPosition()
		{
			return GetTouchPosition(Camera.main);
		}
		/// <summary>タッチされた座標を取得する</summary>
		/// <param name="camaera">描画カメラ</param>
		/// <returns>タッチされた座標</returns>
		public static Vector3 GetTouchPosition(Camera camaera)
		{
			// Derives z from the screen y, then scales the whole vector by orthographicSize/200.
			// For example, mouse (100,200) with size 10 gives z = 550, and scaling by 0.05 gives
			// (5, 10, 27.5).
			Vector3 pos = Input.mousePosition;
			pos.z = pos.y * 2.75f;
			pos *= camaera.orthographicSize / 200;
			return pos;
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <returns>左下を０とした座標</returns>
		public static Vector2 GetTouchPosition2D()
		{
			return GetTouchPosition2D(Input.mousePosition);
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <param name="mousePos">マウスの座標</param>
		/// <returns>左下を０とした座標</returns>
		public static Vector2 GetTouchPosition2D(Vector3 mousePos)
		{
			float scale_w, scale_h;
			ScreenScale(out scale_w, out scale_h);

			// scale_w is Screen.width/1280, so the factors cancel and x equals mousePos.x up to
			// float rounding. The same holds for y and the height factors.
			float x = mousePos.x * scale_w * 1280f / Screen.width;
			float y = mousePos.y * scale_h * 720f / Screen.height;
			return new Vector2(x, y);
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <returns>左下を０とした座標をスケール分割した座標</returns>
		public static Vector2 GetTouchPosition2DScale()
		{
			return GetTouchPosition2DScale(Input.mousePosition);
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <param name="mousePos">マウスの座標</param>
		/// <returns>左下を０とした座標をスケール分割した座標</returns>
		public static Vector2 GetTouchPosition2DScale(Vector3 mousePos)
		{
			float scale_w, scale_h;
			ScreenScale(out scale_w, out scale_h);

			// Divides by the per-axis screen ratio to express the pixel position in 1280×720
			// reference units. For example, x = 960 on a 1920-wide screen gives 640.
			float x = mousePos.x / scale_w;
			float y = mousePos.y / scale_h;
			return new Vector2(x, y);
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <returns>画面中央を０とした座標</returns>
		public static Vector2 GetScreenPosition2D()
		{
			return GetScreenPosition2D(Input.mousePosition);
		}
		/// <summary>タッチされた2D座標を取得する</summary>
		/// <param name="mousePos">マウスの座標</param>
		/// <returns>画面中央を０とした座標</returns>
		public static Vector2 GetScreenPosition2D(Vector3 mousePos)
		{
			float x = mousePos.x * 1280f / Screen.width;
			// x runs from 0 at the left edge to 1280 at the right. y runs from −720 at the bottom
			// to 0 at the top. For example, mouse y 540 on a 1080-high screen gives (540 − 1080) ×
			// 720 / 1080 = −360.
			float y = (mousePos.y - Screen.height) * 720f / Screen.height;
			return new Vector2(x, y);
		}

		/// <summary>画面の座標系からモデルの座標系に変換する</summary>
		public static Vector3 WorldPosition(Vector3 pos, Camera camera)
		{
			// Stretches the screen y, unprojects the point, then subtracts one offset from both
			// world x and world z. That offset is built from the world y, the camera height, the
			// orthographic size and a fixed constant. Finally y is flattened to 0, so the result
			// always lies on the y = 0 plane.
			pos.y *= 1.14f;
			var worldPos = camera.ScreenToWorldPoint(pos);
			float z = worldPos.y + camera.transform.position.y - camera.orthographicSize / 5 - 23.2f;
			worldPos.x -= z;
			worldPos.y = 0;
			worldPos.z -= z;
			return worldPos;
		}

		/// <summary>画面の座標系からモデルの座標系に変換する</summary>
		public static Vector3 WorldPosition(Vector3 pos)
		{
			return WorldPosition(pos, Camera.main);
		}
		/// <summary>画面の座標系からモデルの座標系に変換する</summary>
		public static Vector3 WorldPosition(Camera camera)
		{
			return WorldPosition(Input.mousePosition, camera);
		}
		/// <summary>画面の座標系からモデルの座標系に変換する</summary>
		public static Vector3 WorldPosition()
		{
			return WorldPosition(Input.mousePosition, Camera.main);
		}
		/// <summary>モデルの座標系から画面の座標系に変換する</summary>
		public static Vector3 ScreenPosition(Vector3 pos, Camera camera)
		{
			// The z of the result is the distance in front of the camera and is negative for
			// points behind it.
			return camera.WorldToScreenPoint(pos);
		}
		/// <summary>モデルの座標系から画面の座標系に変換する</summary>
		public static Vector3 ScreenPosition(Vector3 pos)
		{
			return ScreenPosition(pos, Camera.main);
		}
		/// <summary>モデルの座標系からCanvasの座標系に変換する</summary>
		public static Vector3 WorldToCanvas3D(Vector3 worldPos, Camera worldCamera, Camera canvasCamera, RectTransform canvasRect)
		{
			// The world-to-screen step uses the world camera and the screen-to-canvas step uses
			// the canvas camera, so the result is a world-space point on the canvas plane rather
			// than an anchoredPosition.
			Vector3 returnPos = Vector3.zero;

			///ワールド座標→スクリーン座標
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(worldCamera, worldPos);
			///スクリーン座標→ローカル座標
			RectTransformUtility.ScreenPointToWorldPointInRectangle(canvasRect, screenPos, canvasCamera, out returnPos);

			return returnPos;
		}
		/// <summary>スクリーンの座標系からCanvasの座標系に変換する</summary>
		public static Vector2 ScreenToCanvasPostion(Vector3 screenPos, Camera camera, RectTransform canvasRect)
		{
			// Scales the 0..1 viewport position by the canvas sizeDelta and then shifts it by
			// half, so the canvas centre becomes 0. For example, a 1280×720 canvas and viewport
			// (0.25, 0.5) give (−320, 0). sizeDelta equals the rect size only when the anchors
			// coincide.
			Vector3 screenViewPos = camera.ScreenToViewportPoint(screenPos);
			Vector2 screenCanvasPos = new Vector2
			(
				screenViewPos.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
				screenViewPos.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f
			);
			return screenCanvasPos;
		}
		/// <summary>スクリーンの座標系からCanvasの座標系に変換する</summary>
		public static Vector3 ScreenToCanvasPostion3D(Vector3 screenPos, Camera camera, RectTransform canvasRect)
		{
			Vector3 screenViewPos = camera.ScreenToViewportPoint(screenPos);
			// Uses the same mapping as ScreenToCanvasPostion, with z fixed at 0 so the result can
			// be assigned straight to a Vector3 position.
			Vector3 screenCanvasPos = new Vector3
			(
				screenViewPos.x * canvasRect.sizeDelta.x - canvasRect.sizeDelta.x * 0.5f,
				screenViewPos.y * canvasRect.sizeDelta.y - canvasRect.sizeDelta.y * 0.5f,
				0
			);
			return screenCanvasPos;
		}

		/// <summary>Main Cameraで3D座標を2D座標に変換する際の倍率</summary>
		public static Vector3 ScreenOrthoScaleVector()
		{
			return ScreenOrthoScaleVector(Camera.main);
		}
		/// <summary>Main Cameraで3D座標を2D座標に変換する際の倍率</summary>
		public static Vector3 ScreenOrthoScaleVector(Camera camera)
		{
			// The scale is uniform in x and y, and z is left at 1 so depth is unchanged.
			float f = ScreenOrthoScaleFloat(camera);
			return new Vector3(f, f, 1);
		}
		/// <summary>Main Cameraで3D座標を2D座標に変換する際の倍率</summary>
		public static float ScreenOrthoScaleFloat()
		{
			return ScreenOrthoScaleFloat(Camera.main);
		}
		/// <summary>Main Cameraで3D座標を2D座標に変換する際の倍率</summary>
		public static float ScreenOrthoScaleFloat(Camera camera)
		{
			// Example: orthographic size 6 gives 0.5. A size of 0 divides by zero and gives
			// infinity.
			return 3 / camera.orthographicSize;
		}

		/// <summary>画面のスケールを取得する</summary>
		/// <returns>倍率</returns>
		public static float ScreenScale()
		{
			// The smaller ratio is the factor that fits the 1280×720 layout inside the screen. For
			// example, 2400×1080 gives ratios 1.875 and 1.5, so it returns 1.5.
			float ratioW = Screen.width / 1280.0f;
			float ratioH = Screen.height / 720.0f;
			return SmallOf<float>(ratioW, ratioH);
		}

		/// <summary>画面のスケールを取得する</summary>
		/// <param name="w">横の倍率出力先</param>
		/// <param name="h">縦の倍率出力先</param>
		public static void ScreenScale(out float w, out float h)
		{
			// These are the raw per-axis ratios, which differ whenever the screen aspect is not
			// 16:9.
			w = Screen.width / 1280.0f;
			h = Screen.height / 720.0f;
		}

		/// <summary>画面のスケールを正規化する</summary>
		/// <param name="w">横の倍率出力先</param>
		/// <param name="h">縦の倍率出力先</param>
		public static void ScreenScaleNormalize(out float w, out float h)
		{
			float x, y;
			ScreenScale(out x, out y);

			//正規化
			if(x < y)
			{
				w = 1;
				h = x / y;
			}
			else
			{
				w = y / x;
				h = 1;
			}
		}

		/// <summary>ビューポート矩形を取得する</summary>
		public static Rect ScreenViewPort()
		{
			float scale_w, scale_h;
			ScreenScaleNormalize(out scale_w, out scale_h);

			//中央に配置する
			float x = (1 - scale_w) / 2;
			float y = (1 - scale_h) / 2;

			return new Rect(x, y, scale_w, scale_h);
		}

		/// <summary>ビューポート矩形を取得する</summary>
		public static Rect ScreenViewPort(float x, float y, float width, float height)
		{
			float scale_w, scale_h;
			ScreenScaleNormalize(out scale_w, out scale_h);

			//中央に配置する
			float offset_x = 0;
			float offset_y = 0;
			// Only the shrunk axis gets an offset. On an exact 16:9 screen both scales are 1, so
			// both offsets stay 0.
			if(scale_h < scale_w)
			{
				offset_y = (1 - scale_h) / 2;
			}
			else
			{
				offset_x = (1 - scale_w) / 2;
			}

			Rect rect = new Rect();
			// Maps a rectangle given in 1280×720 reference pixels into viewport fractions inside
			// the centred area. For example, on a 4:3 screen, (0, 0, 1280, 360) becomes x 0, y
			// 0.125, width 1, height 0.375.
			rect.x = x / 1280 * scale_w + offset_x;
			rect.y = y / 720 * scale_h + offset_y;
			rect.width = width / 1280 * scale_w;
			rect.height = height / 720 * scale_h;
			return rect;
		}

		public static void LoadLevel(Scene scene)
		{
			// Only the scene's name is passed on, so the scene is looked up by name among the
			// built scenes. The additive and unload helpers below work the same way.
			Application.LoadLevel(scene.name);
		}
		public static void LoadLevelAdditive(Scene scene)
		{
			Application.LoadLevelAdditive(scene.name);
		}
		public static void UnloadLevel(Scene scene)
		{
			Application.UnloadLevel(scene.name);
		}

		public static void DontDestroyOnLoad(UnityEngine.Object obj)
		{
			// Unity keeps the object across loads only when it is a root GameObject or a component
			// on one.
			GameObject.DontDestroyOnLoad(obj);
		}

		/// <summary>トレース用</summary>
		public static void Tr(string str)
		{
			// Tr and Err behave identically: both print with the same prefix, and both stay silent
			// when appMode is RELEASE.
			if (ConstData.appMode != ConstData.APP_MODE.RELEASE)
			{
				print("■■■" + str);
			}
		}
		/// <summary>エラー用</summary>
		public static void Err(string str)
		{
			if (ConstData.appMode != ConstData.APP_MODE.RELEASE)
			{
				print("■■■" + str);
			}
		}

		/// <summary>ランダム関数</summary>
		public static int RandInt(int min, int max)
		{
			// Unity's integer Range excludes max, so adding 1 makes max reachable: RandInt(1, 6)
			// returns 1 to 6. When max is int.MaxValue, max + 1 wraps to int.MinValue.
			return UnityEngine.Random.Range(min, max + 1);
		}
		/// <summary>ランダム関数</summary>
		public static float RandFloat(float min = 0.0f, float max = 1.0f)
		{
			// The float overload of Random.Range can return both min and max.
			return UnityEngine.Random.Range(min, max);
		}

		/// <summary>オブジェクトを生成する</summary>
		/// <param name="original">元オブジェクト</param>
		/// <returns>生成したオブジェクト</returns>
		public static GameObject InstantiateGameObject(GameObject original)
		{
			return Instantiate(original) as GameObject;
		}
		/// <summary>オブジェクトを生成する</summary>
		/// <param name="original">元オブジェクト</param>
		/// <param name="position">配置座標</param>
		/// <param name="rotation">配置回転</param>
		/// <returns>生成したオブジェクト</returns>
		public static GameObject InstantiateGameObject(GameObject original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, position, rotation) as GameObject;
		}

		/// <summary>ゲームオブジェクトを破棄する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		public static void DestroyGameObject(GameObject obj)
		{
			// Unity's overloaded == also treats an already destroyed object as null, so it returns
			// early as well.
			if(null == obj) return;
			{
				// Reading materials gives per-renderer material instances, and these loops destroy
				// them together with the object. GetComponentsInChildren skips inactive children,
				// so their materials are not visited.
				foreach(var r in obj.transform.GetComponentsInChildren<MeshRenderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			{
				foreach(var r in obj.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			{
				// This pass reaches every Renderer subtype, for example sprite and particle
				// renderers.
				foreach(var r in obj.transform.GetComponentsInChildren<Renderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			// Destroy is deferred until the end of the frame, so the object is still reachable for
			// the rest of this frame.
			UnityEngine.Object.Destroy(obj);
		}

		/// <summary>ゲームオブジェクトを破棄する</summary>
		/// <param name="objs">ゲームオブジェクトリスト</param>
		public static void DestroyGameObjects(List<GameObject> objs)
		{
			// A null list is ignored. Null entries are skipped by DestroyGameObject, and the list
			// is cleared afterwards so the caller holds no references to destroyed objects.
			if(null == objs) return;
			foreach(var obj in objs)
			{
				DestroyGameObject(obj);
			}
			objs.Clear();
		}

		/// <summary>ゲームオブジェクトを即座に破棄する</summary>
		public static void DestroyGameObjectImmediate(GameObject obj)
		{
			// The material passes are the same as in DestroyGameObject and still use deferred
			// Destroy; only the GameObject itself is removed at once.
			if(null == obj) return;
			{
				foreach(var r in obj.transform.GetComponentsInChildren<MeshRenderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			{
				foreach(var r in obj.transform.GetComponentsInChildren<SkinnedMeshRenderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			{
				foreach(var r in obj.transform.GetComponentsInChildren<Renderer>())
				{
					foreach(var m in r.materials)
					{
						DestroyAny(m);
					}
				}
			}
			DestroyImmediate(obj);
		}

		/// <summary>スプライトを破棄する</summary>
		/// <param name="sprite">スプライト</param>
		public static void DestroySprite(Sprite sprite)
		{
			if(null == sprite) return;
			// The texture is destroyed along with the sprite, so this suits sprites that own their
			// texture, such as those from CreateSprite. Any other sprite sharing that texture
			// loses it too.
			Destroy(sprite.texture);
			Destroy(sprite);
		}

		/// <summary>オブジェクトを破棄する</summary>
		/// <param name="obj">オブジェクト</param>
		public static void DestroyAny(UnityEngine.Object obj)
		{
			Destroy(obj);
		}
		/// <summary>オブジェクトを即座に破棄する</summary>
		/// <param name="obj">オブジェクト</param>
		public static void DestroyAnyImmediate(UnityEngine.Object obj)
		{
			DestroyImmediate(obj);
		}

		/// <summary>子要素を検索する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		/// <param name="name">検索する名前</param>
		/// <returns>見つかった子要素</returns>
		public static GameObject FindChild(GameObject obj, string name)
		{
			// A depth-first, pre-order search that also checks obj itself and returns the first
			// match. For example, a child and a grandchild both named "A" resolve to the child. A
			// null obj throws.
			if(obj.name == name)
			{
				return obj;
			}
			foreach(Transform sub in obj.transform)
			{
				GameObject child = FindChild(sub.gameObject, name);
				if(null != child)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>全ての子要素にタグを設定する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		/// <param name="tag">タグ</param>
		public static void SetTag(GameObject obj, string tag)
		{
			// Recurses over the whole subtree. Unity throws if the tag is not defined in the
			// project's tag list.
			obj.tag = tag;
			foreach(Transform sub in obj.transform)
			{
				SetTag(sub.gameObject, tag);
			}
		}

		/// <summary>全ての子要素にレイヤーを設定する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		/// <param name="layerNo">レイヤー番号(レイヤーのindex)</param>
		public static void SetLayer(GameObject obj, int layerNo)
		{
			obj.layer = layerNo;
			foreach(Transform sub in obj.transform)
			{
				SetLayer(sub.gameObject, layerNo);
			}
		}
		/// <summary>全ての子要素にレイヤーを設定する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		/// <param name="layerName">レイヤー名</param>
		public static void SetLayer(GameObject obj, string layerName)
		{
			// NameToLayer returns −1 for an unknown name, which lies outside the 0–31 range a
			// layer accepts.
			SetLayer(obj, LayerMask.NameToLayer(layerName));
		}

		/// <param name="obj">ゲームオブジェクト</param>
		public static void LoadShader(GameObject obj)
		{
		}

		/// <summary>キャンバスの静的ソートオーダーを設定する</summary>
		public static void SetCanvasSortOrder(GameObject obj, int order)
		{
			// Sets every active canvas below and including obj, nested canvases as well.
			var canvas = obj.GetComponentsInChildren<Canvas>();
			foreach(var sub in canvas)
			{
				sub.sortingOrder = order;
			}
		}

		/// <summary>Rendererを操作する</summary>
		public static void ControlRenderer2D(GameObject obj, bool isOn)
		{
			// Only the component's enabled flag changes; the GameObjects stay active, so their
			// scripts keep running. Inactive children are not reached.
			var images = obj.GetComponentsInChildren<Image>();
			foreach(var sub in images)
			{
				sub.enabled = isOn;
			}
			var rawImages = obj.GetComponentsInChildren<RawImage>();
			foreach(var sub in rawImages)
			{
				sub.enabled = isOn;
			}
			var texts = obj.GetComponentsInChildren<Text>();
			foreach(var sub in texts)
			{
				sub.enabled = isOn;
			}
			var sprites = obj.GetComponentsInChildren<SpriteRenderer>();
			foreach(var sub in sprites)
			{
				sub.enabled = isOn;
			}
		}
		/// <summary>Rendererを操作する</summary>
		public static void ControlRenderer3D(GameObject obj, bool isOn)
		{
			// Only mesh and skinned mesh renderers are toggled. Other renderer types and inactive
			// children keep their state.
			var meshs = obj.GetComponentsInChildren<MeshRenderer>();
			foreach(var sub in meshs)
			{
				sub.enabled = isOn;
			}
			var skinMeshs = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
			foreach(var sub in skinMeshs)
			{
				sub.enabled = isOn;
			}
		}

		/// <summary>ドラッグに移行する指の半径を設定する</summary>
		/// <param name="value">ドラッグ判定のピクセル数</param>
		public static void SetDragThreshold(int value)
		{
			// GameObject.Find only sees active objects with exactly this name. If none exists, the
			// GetComponent call throws.
			var eventSystem = GameObject.Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>();
			eventSystem.pixelDragThreshold = value;
		}

		/// <summary>階層パスを取得する</summary>
		/// <param name="obj">ゲームオブジェクト</param>
		/// <returns>階層パス</returns>
		public static string GetHierarchyPath(GameObject obj)
		{
			string path = obj.name;
			Transform ptr = obj.transform.parent;
			// Walks up the parents and prepends each name. For example, a "Btn" under "Panel"
			// under "Canvas" gives "Canvas/Panel/Btn".
			for(; null != ptr; ptr = ptr.parent)
			{
				path = ptr.name + "/" + path;
			}
			return path;
		}

		/// <summary>一番手前にあるソーティングオーダーを取得する</summary>
		public static int LargestSortingOrder()
		{
			// Starting from 0 means the result is never negative. FindObjectsOfType returns only
			// active canvases, and the canvas named "DebugCanvas" is skipped.
			int order = 0;
			var canvas = GameObject.FindObjectsOfType<Canvas>();
			foreach(var obj in canvas)
			{
				if(obj.gameObject.name == "DebugCanvas") continue;
				order = LargeOf<int>(order, obj.sortingOrder);
			}
			return order;
		}
		/// <summary>一番手前にある深度値を取得する</summary>
		public static float LargestCameraDepth()
		{
			// Starts at 0 and skips cameras tagged "OutDepth". Only active cameras are found.
			float depth = 0;
			var cameras = GameObject.FindObjectsOfType<Camera>();
			foreach(var obj in cameras)
			{
				if("OutDepth" == obj.gameObject.tag) continue;
				depth = LargeOf<float>(depth, obj.depth);
			}
			return depth;
		}

		/// <summary>秒数からマンガ風の文章にする</summary>
		public static string SecondToText(float second)
		{
			// The cast truncates toward zero, so 59.9 seconds becomes 59.
			return SecondToText((int)second);
		}
		/// <summary>秒数からマンガ風の文章にする</summary>
		public static string SecondToText(int second)
		{
			// Zero-valued trailing parts are dropped. For example, 3600 gives "1時間", 3660 gives
			// "1時間1分", 3725 gives "1時間2分5秒", and 3605 gives "1時間0分5秒". Negative input falls
			// through to the seconds branch.
			int hour = second / 3600;
			int minute = second / 60 % 60;
			int sec = second % 60;
			if(3600 <= second)
			{
				if(0 < second % 3600)
				{
					if(0 < second % 60)
					{
						return string.Format("{0}時間{1}分{2}秒", hour, minute, sec);
					}
					return string.Format("{0}時間{1}分", hour, minute);
				}
				return string.Format("{0}時間", hour);
			}
			if(60 <= second)
			{
				if(0 < second % 60)
				{
					return string.Format("{0}分{1}秒", minute, sec);
				}
				return string.Format("{0}分", minute);
			}
			return string.Format("{0}秒", sec);
		}
		/// <summary>秒数から時分秒に変換する</summary>
		public static string SecondToHMS(float second)
		{
			return SecondToHMS((long)second);
		}
		/// <summary>秒数から時分秒に変換する</summary>
		public static string SecondToHMS(long second)
		{
			// Example: 3725 gives "1:02:05". Below an hour the form is minutes:seconds, so 125
			// gives "2:05", with the minutes left unpadded.
			long hour = second / 3600;
			long minute = second / 60 % 60;
			long second_ = second % 60;
			if(3600 <= second)
			{
				return string.Format("{0}:{1:00}:{2:00}", hour, minute, second_);
			}
			return string.Format("{0}:{1:00}", second / 60, second_);
		}
		public static void TimeSeparate(long time, out int day, out int hour, out int minute, out int second)
		{
			// Each output is the remainder within the next larger unit, measured in the units of
			// the Date constants.
			day = (int)(time / Date.DAY);
			hour = (int)((time % Date.DAY) / Date.HOUR);
			minute = (int)((time % Date.HOUR) / Date.MINUTE);
			second = (int)(time % Date.MINUTE);
		}
		/// <summary>
		/// Ticks are counted from this instant to turn a date into Unix seconds.
		/// </summary>
		private static readonly System.DateTime UnixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		public static long DateTimeSecond()
		{
			// Subtracts Date.TIMEZONE_JP from the current Date, then divides the tick difference
			// by 10,000,000 (ticks are 100 ns) to get whole seconds, with the fraction truncated.
			Date date = new Date() - Date.TIMEZONE_JP;
			return (date.datetime.Ticks - UnixEpoch.Ticks) / 10000000L;
		}

		/// <summary>起動してからの時間を切り取り秒で取得する</summary>
		/// <returns>起動からの時間(秒)</returns>
		public static float StartupTime()
		{
			// Unscaled real time, so it ignores Time.timeScale and keeps advancing while the game
			// is paused.
			return Time.realtimeSinceStartup;
		}

		/// <summary>０〜２５５の値を正規化する</summary>
		public static float Normalize255(float value)
		{
			// Example: 128 gives about 0.502. Values at or above 255 give 1, and values at or
			// below 0 give 0.
			return NormalizeValue(value, 255);
		}

		/// <summary>最大値が指定した値の場合の正規化処理</summary>
		public static float NormalizeValue(float value, float max)
		{
			//存在しないMaxが指定されていたら０を返す
			if(max <= 0) return 0;
			//探しているのがマイナスだったらなにもなしで０を返す
			if(value <= 0) return 0;
			//最大以上=MAX=1
			if(max <= value) return 1;
			//それ以上の場合は割合を返す
			return value / max;
		}

		/// <summary>色を取得</summary>
		public static Color GetColor(int r, int g, int b, int a = 255)
		{
			// Each channel is clamped to 0..1 through Normalize255. For example, (255, 128, 0)
			// gives (1, 0.502, 0, 1).
			return new Color(Normalize255(r), Normalize255(g), Normalize255(b), Normalize255(a));
		}

		/// <summary>文字列から数値を抽出する</summary>
		public static string AllNumberOfText(string text)
		{
			// Needs numberRegex from Awake. For example, "a1b2" gives "12". A null text throws.
			return numberRegex.Replace(text, string.Empty);
		}

		/// <summary>UTF8文字列に変換する</summary>
		public static byte[] UTF8ToBytes(string str)
		{
			try
			{
				// Only UnityException is caught, so other exceptions, such as the one for a null
				// string, propagate to the caller.
				return System.Text.Encoding.UTF8.GetBytes(str);
			}
			catch(UnityException e)
			{
				Tr(e.StackTrace);
			}
			return new byte[0];
		}
		/// <summary>UTF8文字列を文字列に変換する</summary>
		public static string BytesToUTF8(byte[] data)
		{
			try
			{
				// Invalid UTF-8 sequences are decoded as replacement characters instead of
				// throwing.
				return System.Text.Encoding.UTF8.GetString(data);
			}
			catch(UnityException e)
			{
				Tr(e.StackTrace);
			}
			return string.Empty;
		}
		/// <summary>Unicodeに変換する</summary>
		public static byte[] UnicodeToBytes(string str)
		{
			try
			{
				// Encoding.Unicode is UTF-16 little-endian, and GetBytes adds no byte-order mark.
				return System.Text.Encoding.Unicode.GetBytes(str);
			}
			catch(UnityException e)
			{
				Tr(e.StackTrace);
			}
			return new byte[0];
		}
		/// <summary>Unicodeを文字列に変換する</summary>
		public static string BytesToUnicode(byte[] data)
		{
			try
			{
				return System.Text.Encoding.Unicode.GetString(data);
			}
			catch(UnityException e)
			{
				Tr(e.StackTrace);
			}
			return string.Empty;
		}
		/// <summary>DB文字列コード</summary>
		public static string UnicodeDecode(string str)
		{
			return System.Text.RegularExpressions.Regex.Unescape(str);
		}
		/// <summary>SJIS文字列を文字列に変換する</summary>
		public static string BytesToSJIS(byte[] data)
		{
			try
			{
				// Unlike the encoders above, every exception type is caught here, and failure
				// yields an empty string.
				return USEncoder.ToEncoding.ToUnicode(data);
			}
			catch(Exception e)
			{
				Tr(e.StackTrace);
			}
			return string.Empty;
		}
		/// <summary>URLエンコードする</summary>
		public static string UrlEncode(string str)
		{
			return WWW.EscapeURL(str);
		}

		/// <summary>URLデコードする</summary>
		public static string UrlDecode(string str)
		{
			return WWW.UnEscapeURL(str);
		}

		/// <summary>スプライトを生成する</summary>
		/// <param name="data">画像データ</param>
		/// <param name="width">画像の横幅</param>
		/// <param name="height">画像の縦幅</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>スプライト</returns>
		public static Sprite CreateSprite(byte[] data, int width, int height, FilterMode filterMode = FilterMode.Bilinear)
		{
			// width and height only size the initial texture; LoadImage resizes it to the decoded
			// image.
			return Texture2DToSprite(CreateTexture2D(data, width, height, filterMode));
		}
		/// <summary>スプライトを生成する</summary>
		/// <param name="data">画像データ</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>スプライト</returns>
		public static Sprite CreateSprite(byte[] data, FilterMode filterMode = FilterMode.Bilinear)
		{
			return Texture2DToSprite(CreateTexture2D(data, filterMode));
		}
		/// <summary>キャッシュからスプライトを生成する</summary>
		/// <param name="path">キャッシュパス</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>スプライト</returns>
		public static Sprite CreateSpriteCache(string path, FilterMode filterMode = FilterMode.Bilinear)
		{
			// A missing cache file gives null data, which CreateSprite passes through as a null
			// sprite.
			byte[] data = LoadCacheFile(path);
			return CreateSprite(data, filterMode);
		}
		/// <summary>2DテクスチャをスプライトにSキャストする</summary>
		public static Sprite Texture2DToSprite(Texture2D tex2d)
		{
			if(null == tex2d) return null;
			// Covers the whole texture, with the pivot at its centre.
			return Sprite.Create(tex2d, new Rect(0, 0, tex2d.width, tex2d.height), new Vector2(0.5f, 0.5f));
		}

		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="data">画像データ(RGBA32)</param>
		/// <param name="width">画像の横幅</param>
		/// <param name="height">画像の縦幅</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2D(byte[] data, int width, int height, FilterMode filterMode = FilterMode.Bilinear)
		{
			// LoadImage replaces the RGBA32 setup with the decoded PNG or JPEG, at the image's own
			// size.
			Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);
			tex.LoadImage(data);
			tex.filterMode = filterMode;
			// Compression runs before Apply so the compressed data is what gets uploaded.
			// Apply(true, true) then frees the CPU copy, so the texture can no longer be read back
			// with GetPixels.
			tex.Compress(false);
			tex.Apply(true, true);
			return tex;
		}
		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="data">画像データ</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2D(byte[] data, FilterMode filterMode = FilterMode.Bilinear)
		{
			if(null == data) return null;
			// Sniffs the format: PNG bytes 1–3 spell "PNG", and JPEG starts with FF D8. Everything
			// else goes to the TGA reader, which returns null unless the file is uncompressed
			// truecolor. Fewer than 4 bytes throw an index exception.
			if(data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				return CreateTexture2DPng(data, filterMode);
			}
			if(data[0] == 0xFF && data[1] == 0xD8)
			{
				return CreateTexture2DJpg(data, filterMode);
			}
			return CreateTexture2DTga(data, filterMode);
		}
		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="data">画像データ(TGA)</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2DTga(byte[] data, FilterMode filterMode = FilterMode.Bilinear)
		{
			if(null == data) return null;
			// TGA header layout: byte 0 is the ID length, byte 2 the image type, bytes 12–15 the
			// little-endian width and height, and byte 16 the bits per pixel. Pixel data starts at
			// 18 plus the ID length, and no colour map is skipped.
			int type = data[0x2] & 0xFF;
			if(0x02 != type) return null;//未圧縮Truecolor
			int width = (data[0xC] & 0xFF) | ((data[0xD] & 0xFF) << 8);
			int height = (data[0xE] & 0xFF) | ((data[0xF] & 0xFF) << 8);

			Texture2D tex = new Texture2D(width, height, TextureFormat.RGBA32, false);

			int num = width * height;
			Color32[] pixels = new Color32[num];
			int ptr = 0x12 + (data[0x0] & 0xFF);//ID領域を飛ばす
			// 24 bits per pixel give 3 bytes and 32 give 4. Alpha is read only for 4-byte pixels;
			// otherwise it is 255. The descriptor byte is not read, so rows are placed in stored
			// order with row 0 at the bottom.
			int bytesPerPixel = (data[0x10] & 0xFF) / 8;

			// Pixels are stored blue, green, red, then alpha. A file shorter than width × height ×
			// bytesPerPixel after the header throws an index exception.
			for(int i = 0; i < num; ++i)
			{
				var b = data[ptr++];
				var g = data[ptr++];
				var r = data[ptr++];
				var a = 4 <= bytesPerPixel ? data[ptr++] : (byte)0xFF;
				pixels[i] = new Color32(r, g, b, a);
			}

			tex.SetPixels32(pixels);
			tex.filterMode = filterMode;
			// No compression step here, unlike CreateTexture2D with explicit size; the CPU copy is
			// still freed.
			tex.Apply(true, true);
			return tex;
		}
		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="data">画像データ(PNG)</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2DPng(byte[] data, FilterMode filterMode = FilterMode.Bilinear)
		{
			if(null == data) return null;
			try
			{
				// Only reads the IHDR size, then hands the whole file to CreateTexture2D with
				// explicit size for decoding. Each PNG chunk is a 4-byte length, a 4-byte type,
				// the data and a 4-byte CRC, all big-endian.
				DataInputStream dataStream = new DataInputStream(data, DataInputStream.Endian.BIG);

				dataStream.Skip(8);//シグネチャ

				while(dataStream.offest < dataStream.Length)
				{
					int chunkSize = dataStream.ReadInt32();
					string chunkType = dataStream.ReadStringUTF8(4);

					if("IHDR" == chunkType)
					{
						// IHDR data begins with the width and then the height, each a 4-byte
						// big-endian integer.
						int width = dataStream.ReadInt32();
						int height = dataStream.ReadInt32();
						return CreateTexture2D(data, width, height, filterMode);
					}

					// Skips the chunk data plus its CRC. For example, a chunk of length 13 skips
					// 17 bytes.
					dataStream.Skip(chunkSize + 4);//チャンクサイズ分移動に加えて+4はチェックサム分
				}
			}
			catch(System.Exception e)
			{
				// The catch only rethrows, so parse errors still reach the caller.
				throw e;
			}
			// Reached only when the data ends before any IHDR chunk is found.
			return null;
		}
		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="data">画像データ(JPG)</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2DJpg(byte[] data, FilterMode filterMode = FilterMode.Bilinear)
		{
			if(null == data) return null;
			try
			{
				DataInputStream dataStream = new DataInputStream(data, DataInputStream.Endian.BIG);

				// Skips the FF D8 start-of-image marker.
				dataStream.Skip(2);//マーカー

				byte marker = 0;
				// Stops at the start-of-scan marker 0xDA, after which only compressed image data
				// follows. If no frame header has appeared by then, the result is null.
				while(0xDA != marker && dataStream.offest < dataStream.Length)
				{
					// Scans forward to the next 0xFF, then skips any run of 0xFF fill bytes to
					// reach the marker code.
					for(; 0xFF != marker; )
					{
						marker = dataStream.ReadInt8();
					}

					//0xFFの連続はスキップ
					for(; 0xFF == marker; )
					{
						marker = dataStream.ReadInt8();
					}

					// C0–C3 are the baseline, extended, progressive and lossless frame headers.
					// Their segment is a 2-byte length and a 1-byte precision, hence Skip(3),
					// followed by the height and then the width.
					if(0xC0 <= marker && marker <= 0xC3)
					{
						dataStream.Skip(3);
						short H = dataStream.ReadInt16();
						short W = dataStream.ReadInt16();
						return CreateTexture2D(data, W, H, filterMode);
					}

					// The segment length counts its own two bytes. For example, 16 skips 14 more.
					// A length below 2 skips nothing, and the next pass scans for the next 0xFF.
					short size = dataStream.ReadInt16();

					if(size < 2) continue;
					dataStream.Skip(size - 2);
				}
			}
			catch(System.Exception e)
			{
				throw e;
			}
			return null;
		}
		/// <summary>2Dテクスチャを生成する</summary>
		/// <param name="path">キャッシュパス</param>
		/// <param name="filterMode">拡大縮小モード</param>
		/// <returns>2Dテクスチャ</returns>
		public static Texture2D CreateTexture2DCache(string path, FilterMode filterMode = FilterMode.Bilinear)
		{
			// A missing cache file yields null data, and CreateTexture2D returns null for it.
			byte[] data = LoadCacheFile(path);
			return CreateTexture2D(data, filterMode);
		}

		/// <summary>デフォルト用のSpriteを読み込む</summary>
		public static Sprite LoadDefaultSprite()
		{
			// Resources.Load returns null if the asset is absent. LoadWhiteSprite below behaves
			// the same way.
			return Resources.Load<Sprite>("Default/clear");
		}
		public static Sprite LoadWhiteSprite()
		{
			return Resources.Load<Sprite>("Default/white");
		}

		/// <summary>より大きい方を取得する</summary>
		public static Type LargeOf<Type>(Type a, Type b) where Type : System.IComparable
		{
			// On a tie b is returned; SmallOf returns a on a tie. Value types are boxed because
			// the constraint is the non-generic IComparable.
			var r = a.CompareTo(b);
			return 0 < r ? a : b;
		}
		/// <summary>より小さい方を取得する</summary>
		public static Type SmallOf<Type>(Type a, Type b) where Type : System.IComparable
		{
			var r = a.CompareTo(b);
			return 0 < r ? b : a;
		}

		/// <summary>指定した範囲内かどうかを判定する</summary>
		public static bool IsRange<Type>(Type value, Type min, Type max) where Type : System.IComparable
		{
			// Inclusive at both ends, so IsRange(5, 1, 5) is true. When min is greater than max,
			// every value gives false.
			return 0 <= value.CompareTo(min) && !(value.CompareTo(max) > 0);
		}
		/// <summary>数値域から外れたら指定の値を返す</summary>
		public static Type Range<Type>(Type value, Type min, Type max) where Type : System.IComparable
		{
			// min is checked first. For example, Range(−3, 0, 10) gives 0 and Range(15, 0, 10)
			// gives 10.
			if(0 < min.CompareTo(value)) return min;
			if(0 < value.CompareTo(max)) return max;
			return value;
		}

		/// <summary>切り捨てする</summary>
		public static int Floor(float f)
		{
			// Rounds toward negative infinity, so −1.5 gives −2.
			return Mathf.FloorToInt(f);
		}
		/// <summary>切り捨てする</summary>
		public static Vector3 Floor(Vector3 pos)
		{
			// Each component is floored, and the results are stored back as floats.
			return new Vector3(Floor(pos.x), Floor(pos.y), Floor(pos.z));
		}

		/// <summary>指定した値にする</summary>
		public static int Rounding(int value, int min, int max)
		{
			// Clamps rather than rounds. For example, Rounding(12, 0, 10) gives 10.
			return Mathf.Clamp(value, min, max);
		}
		/// <summary>指定した値にする</summary>
		public static float Rounding(float value, float min, float max)
		{
			return Mathf.Clamp(value, min, max);
		}

		/// <summary>差を求める</summary>
		public static int Distance(int value1, int value2)
		{
			// The absolute difference: Distance(3, −2) gives 5. The subtraction can overflow when
			// the two values are far apart.
			int dis = value1 < value2 ? value2 - value1 : value1 - value2;
			return System.Math.Abs(dis);
		}

		/// <summary>差を求める</summary>
		public static float Distance(float value1, float value2)
		{
			float dis = value1 < value2 ? value2 - value1 : value1 - value2;
			return System.Math.Abs(dis);
		}

		/// <summary>文字のオブジェクトを生成する</summary>
		public static Text AddText(Transform parent, string text)
		{
			// Adding Text also adds a RectTransform. SetParent with false keeps the local defaults
			// under the parent, and the object takes its name from the text.
			var obj = new GameObject();
			obj.name = text;
			obj.transform.SetParent(parent, false);
			var text_ = obj.AddComponent<Text>();
			text_.text = text;
			text_.color = ConstData.COLOR_BLACK;
			text_.font = MaterialData.Get().GetTextFont(0);
			text_.fontSize = 30;
			text_.alignment = TextAnchor.MiddleCenter;
			// Overflow on both axes means the text never wraps or clips, whatever the rect size.
			text_.horizontalOverflow = HorizontalWrapMode.Overflow;
			text_.verticalOverflow = VerticalWrapMode.Overflow;
			return text_;
		}

		/// <summary>オブジェクトを見つめているかどうかを判定する</summary>
		public static bool IsGazingObject(Vector3 target, Transform camera, float angle)
		{
			// angle is the half-angle of a cone, in degrees. For example, 30 gives cos ≈ 0.866,
			// and a target straight ahead gives a dot product of 1, so it returns true. The
			// comparison is strict, so a target exactly on the cone edge gives false.
			Vector3 a = (target - camera.position).normalized;
			Vector3 b = camera.rotation * Vector3.forward;
			return Vector3.Dot(a, b) > Mathf.Cos((angle * Mathf.PI) / 180);
		}

		/// <summary>カメラの向きに合わせたビルボードの回転を取得する</summary>
		private Quaternion RotateBillboard(Transform camera)
		{
			// Uses only the yaw of the camera's forward vector, ignoring pitch. For example,
			// forward (1, 0, 0) gives atan2(−1, 0) = −90°, negated to 90°, which rotates the
			// billboard 90° about the up axis.
			Vector3 v = camera.rotation * Vector3.forward;
			float f = -Mathf.Atan2(-v.x, v.z) * 180 / Mathf.PI;
			return Quaternion.AngleAxis(f, Vector3.up);
		}

		/// <summary>3桁ごとにカンマで区切られた金額表示</summary>
		public static string CammaText(int number)
		{
			string text = string.Empty;
			// Peels off three digits per pass, zero-padded. For example, 1234567 gives ",567",
			// then ",234,567", and finally "1,234,567". Negative numbers skip the loop entirely.
			for(; 1000 <= number; number /= 1000)
			{
				text = string.Format(",{0:000}{1}", number % 1000, text);
			}
			text = string.Format("{0}{1}", number % 1000, text);
			return text;
		}

		/// <summary>文字列を指定した文字数で分ける</summary>
		public static List<string> StringSplitLength(string str, int separate_length, int max_line = 0)
		{
			var list = new List<string>();
			// A max_line of 0 or less means no limit; once the limit is reached, the remaining
			// text is dropped. For example, ("abcdefg", 3) gives "abc", "def", "g", and with
			// max_line 2 only "abc", "def". An empty string gives one empty entry. A
			// separate_length of 0 or less never finishes when there is no limit.
			for(; 0 >= max_line || list.Count < max_line; )
			{
				if(str.Length <= separate_length)
				{
					list.Add(str);
					break;
				}
				list.Add(str.Substring(0, separate_length));
				str = str.Substring(separate_length);
			}
			return list;
		}

		/// <summary>リストの文字列を挿入先の文字列で結合する</summary>
		public static string ImplodeString(List<string> strs, string insert)
		{
			// Null or empty lists give an empty string. For example, ["a", "b", "c"] with ","
			// gives "a,b,c". The array overload below does the same.
			if(null == strs || 0 >= strs.Count) return string.Empty;
			string result = strs[0];
			for(int i = 1; i < strs.Count; i++)
			{
				result = string.Format("{0}{1}{2}", result, insert, strs[i]);
			}
			return result;
		}
		/// <summary>配列の文字列を挿入先の文字列で結合する</summary>
		public static string ImplodeString(string[] strs, string insert)
		{
			if(null == strs || 0 >= strs.Length) return string.Empty;
			string result = strs[0];
			for(int i = 1; i < strs.Length; i++)
			{
				result = string.Format("{0}{1}{2}", result, insert, strs[i]);
			}
			return result;
		}

		public static long CurrentTimeMillis()
		{
			// Whole seconds since the epoch are truncated before multiplying by 1000. The
			// millisecond part then comes from a second read of DateTime.Now.
			long millis = (long)(System.DateTime.Now.ToUniversalTime() - UnixEpoch).TotalSeconds * 1000;
			return millis + System.DateTime.Now.Millisecond;
		}

		public static void OpenURL(string url)
		{
			// Hands the URL to the operating system, which usually opens it in an external
			// browser.
			Tr("Browser URL : " + url);
			Application.OpenURL(url);
		}
		/// <summary>
		/// Holds the single web view this class manages; creating a new one releases the old one.
		/// </summary>
		private static GameObject webViewObject_;
		public static void CreateWebView(string url, int x, int y, int width, int height)
		{
			Tr("WebView URL : " + url);
			// Releasing first ensures that only one web view exists at a time.
			ReleaseWebView();

			webViewObject_ = new GameObject("WebView");
			var webViewObject = webViewObject_.AddComponent<WebViewObject>();
			// Messages from the page are only traced.
			webViewObject.Init(cb => { Tr("WebView : " + cb); }, false, string.Empty, null, null, false);

			// Converts a rectangle in 1280×720 layout pixels into screen-pixel margins, using the
			// fit factor plus the centring blanks. For example, on 1920×1080 the scale is 1.5 and
			// both blanks are 0. Then x = 100, y = 50, w = 400, h = 300 give left 150, top 75,
			// right 1170 and bottom 555. y is measured from the top.
			float scale = ScreenScale();
			int xblank = Floor((Screen.width - 1280 * scale) / 2);
			int yblank = Floor((Screen.height - 720 * scale) / 2);

			int left = Floor(x * scale) + xblank;
			int top = Floor(y * scale) + yblank;
			int righht = Floor((1280 - (x + width)) * scale) + xblank;
			int bottom = Floor((720 - (y + height)) * scale) + yblank;

			webViewObject.SetMargins(left, top, righht, bottom);
			webViewObject.LoadURL(url);
			webViewObject.SetVisibility(true);
		}

		public static void ReleaseWebView()
		{
			if(null != webViewObject_)
			{
				// Destroyed through DestroyGameObject, so removal happens at the end of the frame.
				Util.DestroyGameObject(webViewObject_);
				webViewObject_ = null;
			}
		}

		/// <summary>文字列をコピーする</summary>
		public static void CopyString(string str)
		{
			Tr("CopyString : " + str);
			// Uses Android JNI calls, so this works only on Android. The clipboard write is posted
			// to the activity's UI thread, so the method returns before the clipboard changes.
			var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
			activity.Call("runOnUiThread", new AndroidJavaRunnable(() =>
			{
				var clip = activity.Call<AndroidJavaObject>("getSystemService", "clipboard");
				var clipClass = new AndroidJavaClass("android.content.ClipData");

				var clipData = clipClass.CallStatic<AndroidJavaObject>("newPlainText", "simple text", str);
				clip.Call("setPrimaryClip", clipData);
			}));
		}

		/// <summary>ペーストボードから文字列を取得する</summary>
		public static string PasteString()
		{
			// Runs on the calling thread and returns an empty string when the clipboard has no
			// clip.
			string res = string.Empty;
			var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			var currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");

			var clipboardManager = currentActivity.Call<AndroidJavaObject>("getSystemService", "clipboard");
			var clipData = clipboardManager.Call<AndroidJavaObject>("getPrimaryClip");
			if(null == clipData) return res;
			var item = clipData.Call<AndroidJavaObject>("getItemAt", 0);

			res = item.Call<string>("getText");

			Tr("PasteString : " + res);
			return res;
		}

		/// <summary>暗号化</summary>
		public static byte[] Encrypt(byte[] data, string password_str, CipherType type = CipherType.XorCBC)
		{
			byte[] result;

			// Both directions derive the key the same way, so data decrypts only with the same
			// password string and cipher type used to encrypt it.
			var password = PasswordBytes(password_str);
			if(CipherType.AES == type)
			{
				result = Norterix.YT.Security.AES.Encrypt(data, password);
			}
			else
			{
				result = Norterix.YT.Security.XorCBC.Encrypt(data, password);
			}

			return result;
		}
		/// <summary>暗号化された文字列を復号する</summary>
		public static byte[] Decrypt(byte[] data, string password_str, CipherType type = CipherType.XorCBC)
		{
			byte[] result;

			var password = PasswordBytes(password_str);
			if(CipherType.AES == type)
			{
				result = Norterix.YT.Security.AES.Decrypt(data, password);
			}
			else
			{
				result = Norterix.YT.Security.XorCBC.Decrypt(data, password);
			}

			return result;
		}
		/// <summary>曖昧なパスワードによる鍵生成</summary>
		private static byte[] PasswordBytes(string password_str)
		{
			// The byte length of the UTF-8 encoding picks the key size, not the character count,
			// so multi-byte characters count several times. Keys come out as 16, 24 or 32 bytes,
			// the AES key sizes. For example, 20 bytes are padded with zeros to 24, and 40 bytes
			// are truncated to 32.
			byte[] password = System.Text.Encoding.UTF8.GetBytes(password_str);
			byte[] result;
			if(password.Length <= 16)
			{
				//strが１６文字より少ない場合は、足りない分を0詰めにして１６文字にする
				result = new byte[16];
				int i = 0;
				for(; i < password.Length; i++)
				{
					result[i] = password[i];
				}
				for(; i < 16; i++)
				{
					result[i] = 0;
				}
			}
			else if(password.Length <= 24)
			{
				//strが長い場合は24文字に揃える
				result = new byte[24];
				int i = 0;
				for(; i < password.Length; i++)
				{
					result[i] = password[i];
				}
				for(; i < 24; i++)
				{
					result[i] = 0;
				}
			}
			else
			{
				//strが長い場合は32文字に揃える
				result = new byte[32];
				int num = password.Length < 32 ? password.Length : 32;
				int i = 0;
				for(; i < num; i++)
				{
					result[i] = password[i];
				}
				for(; i < 32; i++)
				{
					result[i] = 0;
				}
			}
			return result;
		}
	}
}
