/*
 * Wraps one UIO scene instance that is built from binary layout data, and exposes spot edits,
 * touch tests, layout helpers and scroll bar construction. LoadResource reads a TextAsset and
 * passes its bytes to LoadBinary. LoadBinary instantiates the given prefab, parents it under the
 * supplied RectTransform, initialises the UIOScene with the CanvasScaler and loads the bytes.
 * Callers then call Setup with textures and Update to run the scene and deploy its spots. Most
 * setters look a spot up by name through FindSpot and return silently when it is not found. Spot
 * GameObjects created here can be tracked so that Release destroys them along with the scene
 * object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo {
	public class UIOHelper {
		// 内部参照
		private byte[] m_baseData = null;
		/// <summary>
		/// Holds the GameObjects made by CreateSpotObject with isListIn true. SetActive toggles
		/// them together with the scene, and ReleaseSpotArea destroys them.
		/// </summary>
		private List<GameObject> m_spotArea = new List<GameObject> ();

		// プロパティ
		public RectTransform m_parent			{ get; private set; }
		public RectTransform m_thisRect			{ get; private set; }
		public GameObject m_uioObject			{ get; private set; }
		public UIO.UIOScene m_uioScene			{ get; private set; }

		/// <summary>
		/// Both sizes read 0 while no scene is held, for example after Release has cleared it.
		/// </summary>
		public int m_width						{ get { return null == m_uioScene ? 0 : m_uioScene.m_width; } }
		public int m_height						{ get { return null == m_uioScene ? 0 : m_uioScene.m_height; } }

		// コンストラクタ/デストラクタ
		private UIOHelper() {}

		// static method

		public static UIOHelper LoadResource( string fileName, UnityEngine.UI.CanvasScaler canvasScaler, RectTransform parent, GameObject baseObject, bool saveBinary = false ) {
			// リソースファイルのロード
			TextAsset resource = Resources.Load<TextAsset>( fileName );
			// Resources.Load returns null for a missing asset, so reading bytes here throws
			// instead of returning null.
			byte[] bytes = resource.bytes;

			return LoadBinary( fileName, bytes, canvasScaler, parent, baseObject, saveBinary );
		}

		public static UIOHelper LoadBinary( string objName, byte[] bytes, UnityEngine.UI.CanvasScaler canvasScaler, RectTransform parent, GameObject baseObject, bool saveBinary = false ) {
			// The constructor is private, so LoadBinary is the only way to get an instance,
			// whether it is reached directly or through LoadResource or Clone.
			UIOHelper uio = new UIOHelper ();

			// Stateを保持させるためにPrefabからUIOSceneを生成
			GameObject createObject = Util.InstantiateGameObject (baseObject);

			// カノニカルなワールド座標系に移動させる
			UIO.UIOScene uio_scene = createObject.GetComponent<UIO.UIOScene>();
			// Passing false for worldPositionStays keeps the prefab's local layout relative to the
			// new parent instead of preserving its world position.
			uio_scene.transform.SetParent( parent, false );

			uio_scene.Init( canvasScaler );
			uio_scene.Load( bytes, false );
			// The scene is renamed after loading. Clone reads this name back to name its copy.
			uio_scene.name = objName;

			// 各種情報
			uio.m_parent = parent;
			uio.m_thisRect = createObject.GetComponent<RectTransform>();
			uio.m_uioObject = createObject;
			uio.m_uioScene = uio_scene;

			if( saveBinary ) {
				// The array is copied so that later writes to the caller's buffer do not change
				// what Clone reloads.
				uio.m_baseData = (byte[])bytes.Clone();
			}

			return uio;
		}

		/// <summary>
		/// Destroys tracked spot objects first, then unloads and drops the scene and destroys its
		/// GameObject. The null checks skip the scene and object steps once they have been cleared.
		/// </summary>
		public void Release() {
			ReleaseSpotArea ();

			if( null != m_uioScene ) {
				m_uioScene.Unload ();
				m_uioScene = null;
			}

			if( null != m_uioObject ) {
				Util.DestroyGameObject( m_uioObject );
				m_uioObject = null;
			}
		}

		/// <summary>
		/// Nulls the caller's variable after releasing, so that reference cannot reach the released
		/// helper again.
		/// </summary>
		public static void Release( ref UIOHelper p ) {
			if (p != null) {
				p.Release ();
				p = null;
			}
		}

		/// <summary>
		/// Releases every element and then empties the list. A null list is ignored.
		/// </summary>
		public static void Release( List<UIOHelper> list ) {
			if (list != null) {
				foreach (var item in list) {
					item.Release ();
				}

				list.Clear ();
			}
		}

		/// <summary>
		/// Builds a separate instance from the saved bytes, with a new scaler, parent and prefab,
		/// and reuses this scene's name. Returns null when this instance was loaded without
		/// saveBinary. The copy keeps its own bytes only if saveBinary is passed again.
		/// </summary>
		public UIOHelper Clone( UnityEngine.UI.CanvasScaler canvasScaler, RectTransform parent, GameObject baseObject, bool saveBinary = false ) {
			if( null == m_baseData ) {
				return null;
			}

			return LoadBinary( m_uioScene.name, m_baseData, canvasScaler, parent, baseObject, saveBinary );
		}

		// member method

		public void Setup( Texture[] textures ) {
			// Images are registered before the scene's Setup runs. Both steps act on the scene
			// created in LoadBinary.
			m_uioScene.RegisterImages( textures );
			m_uioScene.Setup ();
		}

		/// <summary>
		/// Runs one scene step with false and then deploys the spots, in that order, so spot
		/// placement reflects the step just run.
		/// </summary>
		public void Update() {
			m_uioScene.Run( false );
			m_uioScene.DeploySpots ();
		}

		/// <summary>
		/// Tracked spot objects hang under m_parent or a caller-given parent, not under the scene
		/// object, so they are toggled one by one to follow it.
		/// </summary>
		public void SetActive( bool isActive ) {
			m_uioObject.SetActive( isActive );

			foreach( var i in m_spotArea ) {
				i.SetActive( isActive );
			}
		}

		public bool IsActive() {
			// activeSelf reports this object's own flag even when a parent is inactive.
			return m_uioObject.activeSelf;
		}

		public void SetSpotBar( string spotName, float rate, bool isAnimation = true ) {
			// Like every name-based setter below, a name that FindSpot cannot resolve is ignored
			// without error.
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			m_uioScene.SetSpotBar( spot, rate, isAnimation );
		}

		public void SetText( string spotName, string text ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			m_uioScene.SetText( spot, text );
		}

		public void SetText( string spotName, int number ) {
			SetText( spotName, number.ToString() );
		}

		public void SetFontSize( string spotName, int fontSize ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			m_uioScene.SetFontSize( spot, fontSize );
		}

		public void SetTextOutline( string spotName, Color color, float dist_x, float dist_y ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}
			// Flag, colour and both offsets are written straight onto the spot in one step.
			spot.m_useOutline = true;
			spot.m_outlineColor = color;
			spot.m_outluneDistX = dist_x;
			spot.m_outluneDistY = dist_y;
		}

		public void SetTextOutline( string spotName ) {
			// Default outline: white, with an offset of 2 on both axes.
			SetTextOutline( spotName, Color.white, 2, 2 );
		}

		public void RemoveTextOutline( string spotName ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}
			// Only the flag is cleared. Colour and distances stay on the spot.
			spot.m_useOutline = false;
		}

		public void SetNumber( string spotName, int number ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			spot.m_number = Util.LargeOf( number, 0 );
		}

		public void SetNumber( string spotName, int number, int max ) {
			// The number first goes through Util.SmallOf with max, then the two-argument overload
			// passes the result through Util.LargeOf with 0.
			SetNumber (spotName, Util.SmallOf( number, max ) );
		}

		public void SetTexture( string spotName, Texture texture ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			// Writes through m_pChip, so the spot's chip must exist.
			spot.m_pChip.m_pImage = texture;
		}

		public void SetImageRangeX( string spotName, float scale_x ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			spot.m_pChip.m_range_x = scale_x;
		}

		public void SetImageRangeY( string spotName, float scale_y ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			spot.m_pChip.m_range_y = scale_y;
		}

		// スポットのタグを変更する
		public void ChangeSpotTag( string spotName, int tagID = 0, int frame = 0, bool isAnimation = true ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			spot.ChangeSpotTag( tagID, frame, isAnimation );
		}

		// スポットのタグを変更する(bool変更式)
		public void ChangeSpotTag( string spotName, bool isOn, int frame = 0, bool isAnimation = true ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				return;
			}

			// Maps true to tag 1 and false to tag 0, passed to the same spot call as the int
			// overload.
			spot.ChangeSpotTag( isOn ? 1 : 0, frame, isAnimation );
		}

		public bool IsFinishedAnimation( string spotName ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				// A missing spot counts as finished, so a loop waiting on an unknown name ends at
				// once.
				return true;
			}
			return spot.IsFinishedAnimation ();
		}

		public int FrameCount( string spotName ) {
			UIO.UIOSpot spot = FindSpot( spotName );
			if( null == spot ) {
				// A missing spot reports 0 frames.
				return 0;
			}

			return spot.FrameCount();
		}

		// スポットを探す
		public UIO.UIOSpot FindSpot( string spotName ) {
			// Returns null after Release, which turns every name-based setter into a no-op.
			if( null == m_uioScene ) {
				return null;
			}

			return m_uioScene.FindSpot( spotName );
		}

		// スポットから属するRect情報を得る
		public static Rect SpotSize( UIO.UIOSpot spot ) {
			// The scale is divided by 1000, and the scaled box is centred in the spot's original
			// box. Example: m_width 200 with m_scaleX 500 gives width 100 and x = m_x + 50. y is
			// negated, giving -m_y - 50 for the same numbers on the vertical axis.
			float width = spot.m_width * spot.m_scaleX / 1000f;
			float height = spot.m_height * spot.m_scaleY / 1000f;
			float x = spot.m_x + (spot.m_width - width) / 2;
			float y = -spot.m_y - (spot.m_height - height) / 2;

			return new Rect (x, y, width, height);
		}

		// スポットのObjectを生成する
		public GameObject CreateSpotObject( string spotName, bool isListIn = true ) {
			UIO.UIOSpot spot = FindSpot (spotName);
			if (spot == null) {
				return null;
			}

			GameObject createObject = new GameObject ();
			createObject.name = spotName;

			// レイアウトを合わせてRectTransformを生成
			RectTransform rectTransform = createObject.AddComponent<RectTransform> ();
			// The top-left anchor and pivot pair with SpotSize's negated y, so the rect sits at
			// the spot's offset from the parent's top-left corner.
			rectTransform.anchorMin = new Vector2 (0, 1);
			rectTransform.anchorMax = new Vector2 (0, 1);
			rectTransform.pivot = new Vector2 (0, 1);

			Rect rect = UIOHelper.SpotSize (spot);
			rectTransform.anchoredPosition = new Vector2 (rect.x, rect.y);
			rectTransform.sizeDelta = new Vector2 (rect.width, rect.height);

			// 親を設定
			rectTransform.SetParent (m_parent, false);

			// スポットのオブジェクトを配列で管理する
			if (isListIn) {
				// Only listed objects are toggled by SetActive and destroyed by ReleaseSpotArea.
				// With isListIn false, the caller owns the object.
				m_spotArea.Add (createObject);
			}

			return createObject;
		}

		// スポットのObjectを生成する
		public GameObject CreateSpotObject( string spotName, RectTransform parent, bool isListIn = true ) {
			// Same as the overload above, but parents the object under the given RectTransform
			// instead of m_parent.
			UIO.UIOSpot spot = FindSpot (spotName);
			if (spot == null) {
				return null;
			}

			GameObject createObject = new GameObject ();
			createObject.name = spotName;

			// レイアウトを合わせてRectTransformを生成
			RectTransform rectTransform = createObject.AddComponent<RectTransform> ();
			rectTransform.anchorMin = new Vector2 (0, 1);
			rectTransform.anchorMax = new Vector2 (0, 1);
			rectTransform.pivot = new Vector2 (0, 1);

			Rect rect = UIOHelper.SpotSize (spot);
			rectTransform.anchoredPosition = new Vector2 (rect.x, rect.y);
			rectTransform.sizeDelta = new Vector2 (rect.width, rect.height);

			// 親を設定
			rectTransform.SetParent (parent, false);

			// スポットのオブジェクトを配列で管理する
			if (isListIn) {
				m_spotArea.Add (createObject);
			}

			return createObject;
		}

		public GameObject CreateMovedSpotObject( string spotName, bool isListIn = true ) {
			GameObject create = CreateSpotObject ( spotName, isListIn );
			RectTransform create_rect = create.GetComponent<RectTransform>();
			// Adds this scene's anchoredPosition plus 720 on y to the spot position. Example: a
			// spot at (10,-30) in a scene at (0,-100) ends at (10,590).
			create_rect.anchoredPosition = create_rect.anchoredPosition + m_thisRect.anchoredPosition + new Vector2( 0, 720 );

			return create;
		}

		// スポットを指で触った時に反応するAreaを破棄する
		public void ReleaseSpotArea() {
			Util.DestroyGameObjects( m_spotArea );
		}

		// タッチ判定
		public UIO.UIOSpot TouchSpot( float x, float y ) {
			// The int casts truncate toward zero before the scene tests the point, so 12.9 becomes
			// 12.
			return m_uioScene.TouchSpot( (int)x, (int)y );
		}

		public UIO.UIOSpot TouchSpot( string spotName, float x, float y ) {
			return m_uioScene.TouchSpot( spotName, (int)x, (int)y );
		}

		public bool IsTouchSpot( string spotName, float x, float y ) {
			// True when the named spot is hit. The coordinates are cast here and again in the
			// overload it calls.
			return !( null == TouchSpot( spotName, (int)x, (int)y ) );
		}

		// 自身のTransform
		public UIOHelper Position( float x, float y ) {
			// Setters return this so calls can be chained, as in Position(x,
			// y).Anchor(...).Pivot(...).
			m_thisRect.anchoredPosition = new Vector2( x, y );
			return this;
		}

		public UIOHelper Position( Vector2 pos ) {
			return Position( pos.x, pos.y );
		}

		public Vector2 Position() {
			return m_thisRect.anchoredPosition;
		}

		public UIOHelper Anchor( float min_x, float min_y, float max_x, float max_y ) {
			m_thisRect.anchorMin = new Vector2( min_x, min_y );
			m_thisRect.anchorMax = new Vector2( max_x, max_y );
			return this;
		}

		public UIOHelper Pivot( float x, float y ) {
			m_thisRect.pivot = new Vector2( x, y );
			return this;
		}

		// ScrollView用のY座標のずれを修正する
		public UIOHelper SetScrollPosition( float screen_height = 720 ) {
			Vector2 pos = m_thisRect.anchoredPosition;
			// Lowers y by screen_height minus the scene height. Example: a 1000-high scene with
			// the default 720 raises y by 280, and a 500-high scene lowers it by 220.
			pos.y -= screen_height - m_height;
			m_thisRect.anchoredPosition = pos;

			return this;
		}

		// UIOSceneのPrefabをロードする
		public static GameObject UIOPrefab() {
			// Loads the prefab at the Resources path "UIOScene". The result is null when the asset
			// is absent.
			return Resources.Load<GameObject>( "UIOScene" );
		}

		// UIO上にあるスポットからスクロールバーのRectをある程度設定して生成する
		public static GameObject SetScrollBarAuto( RectTransform parent, UIO.UIOScene uioScene, UIO.UIOSpot aTop, UIO.UIOSpot aMiddle, UIO.UIOSpot aButtom, UIO.UIOSpot bTop, UIO.UIOSpot bMiddle, UIO.UIOSpot bButtom, bool isVertical = true ) {
			// No barArea is passed, so the bar's track size comes from the three a spots, which
			// must all be given.
			return UIOHelper.SetScrollBarAuto (parent, uioScene, aTop, aMiddle, aButtom, bTop, bMiddle, bButtom, null, isVertical);
		}

		public static GameObject SetScrollBarAuto( RectTransform parent, UIO.UIOScene uioScene, UIO.UIOSpot bTop, UIO.UIOSpot bMiddle, UIO.UIOSpot bButtom, UIO.UIOSpot barArea, bool isVertical = true ) {
			// The a spots are null here, so only barArea places the bar and the ScrollArea images
			// are left untouched.
			return UIOHelper.SetScrollBarAuto (parent, uioScene, null, null, null, bTop, bMiddle, bButtom, barArea, isVertical);
		}

		public static GameObject SetScrollBarAuto( RectTransform parent, UIO.UIOScene uioScene, UIO.UIOSpot aTop, UIO.UIOSpot aMiddle, UIO.UIOSpot aButtom, UIO.UIOSpot bTop, UIO.UIOSpot bMiddle, UIO.UIOSpot bButtom, UIO.UIOSpot barArea, bool isVertical = true ) {
			// The prefab is chosen by isVertical. The three handle images are always copied from
			// the b spots, and the bar is sized from barArea or from the a spots.
			GameObject createObject = Util.InstantiateGameObject ( isVertical ? ScrollObject.VerticalScrollBarPrefab() : ScrollObject.HorizontalScrollBarPrefab() );
			RectTransform createRct = createObject.GetComponent<RectTransform> ();

			// カノニカルなワールド座標系に移動させる
			createRct.SetParent( parent, false );

			// These child paths must exist in the chosen prefab. Find returns null for a missing
			// child, and the GetComponent call then fails.
			RectTransform rectBar = createObject.transform.Find ("ScrollBar").GetComponent<RectTransform>();

			RectTransform rectBarT = rectBar.Find ("Sliding Area/Handle/BarTop").GetComponent<RectTransform> ();
			RectTransform rectBarM = rectBar.Find ("Sliding Area/Handle/BarMiddle").GetComponent<RectTransform> ();
			RectTransform rectBarB = rectBar.Find ("Sliding Area/Handle/BarButtom").GetComponent<RectTransform> ();

			RawImage imageBarT = rectBarT.GetComponent<RawImage> ();
			RawImage imageBarM = rectBarM.GetComponent<RawImage> ();
			RawImage imageBarB = rectBarB.GetComponent<RawImage> ();

			// The handle pieces are reset to the origin so that only their sizeDelta below shapes
			// them.
			rectBarT.anchoredPosition = new Vector2( 0, 0 );
			rectBarM.anchoredPosition = new Vector2( 0, 0 );
			rectBarB.anchoredPosition = new Vector2( 0, 0 );

			uioScene.CopyRawImage( bTop, imageBarT );
			uioScene.CopyRawImage( bMiddle, imageBarM );
			uioScene.CopyRawImage( bButtom, imageBarB );

			if( isVertical ) {
				if (barArea != null) {
					rectBar.anchoredPosition = new Vector2 (barArea.m_x, -barArea.m_y);
					rectBar.sizeDelta = new Vector2 (barArea.m_width, barArea.m_height);
				} else {
					// Without barArea, the track starts at bTop's x and aTop's y, and its height
					// sums the a spots. For example, 20 + 200 + 20 gives 240.
					rectBar.anchoredPosition = new Vector2 (bTop.m_x, -aTop.m_y);
					rectBar.sizeDelta = new Vector2 (bTop.m_width, aTop.m_height + aMiddle.m_height + aButtom.m_height);
				}

				// sizeDelta is relative to the anchor span. The caps get fixed heights, and the
				// middle shrinks by both caps: caps of 10 and 12 give -22.
				rectBarT.sizeDelta = new Vector2 ( 0, bTop.m_height);
				rectBarM.sizeDelta = new Vector2 ( 0, -(bTop.m_height + bButtom.m_height));
				rectBarB.sizeDelta = new Vector2 ( 0, bButtom.m_height);
			} else {
				if (barArea != null) {
					rectBar.anchoredPosition = new Vector2 (barArea.m_x, -barArea.m_y);
					rectBar.sizeDelta = new Vector2 (barArea.m_width, barArea.m_height);
				} else {
					// The horizontal case mirrors the vertical one. Widths of the a spots are
					// summed, x comes from aTop and y from bTop.
					rectBar.anchoredPosition = new Vector2 (aTop.m_x, -bTop.m_y);
					rectBar.sizeDelta = new Vector2 (aTop.m_width + aMiddle.m_width + aButtom.m_width, bTop.m_height);
				}

				rectBarT.sizeDelta = new Vector2 ( bTop.m_width, 0);
				rectBarM.sizeDelta = new Vector2 ( -(bTop.m_width + bButtom.m_width), 0);
				rectBarB.sizeDelta = new Vector2 ( bButtom.m_width, 0);
			}

			// Track images are set only when all three a spots are given. Their UIO positions
			// become offsets inside rectBar by negating y and subtracting the bar's position.
			// Example: aTop at (30,40) with the bar at (30,-40) gives (0,0).
			if (aTop != null && aMiddle != null && aButtom != null) {
				RectTransform rectAreaT = rectBar.Find ("ScrollArea/Top").GetComponent<RectTransform> ();
				RectTransform rectAreaM = rectBar.Find ("ScrollArea/Middle").GetComponent<RectTransform> ();
				RectTransform rectAreaB = rectBar.Find ("ScrollArea/Buttom").GetComponent<RectTransform> ();

				RawImage imageAreaT = rectAreaT.GetComponent<RawImage> ();
				RawImage imageAreaM = rectAreaM.GetComponent<RawImage> ();
				RawImage imageAreaB = rectAreaB.GetComponent<RawImage> ();

				rectAreaT.anchoredPosition = new Vector2( aTop.m_x, -aTop.m_y ) - rectBar.anchoredPosition;
				rectAreaT.sizeDelta = new Vector2( aTop.m_width, aTop.m_height );
				uioScene.CopyRawImage( aTop, imageAreaT );

				rectAreaM.anchoredPosition = new Vector2( aMiddle.m_x, -aMiddle.m_y ) - rectBar.anchoredPosition;
				rectAreaM.sizeDelta = new Vector2( aMiddle.m_width, aMiddle.m_height );
				uioScene.CopyRawImage( aMiddle, imageAreaM );

				rectAreaB.anchoredPosition = new Vector2( aButtom.m_x, -aButtom.m_y ) - rectBar.anchoredPosition;
				rectAreaB.sizeDelta = new Vector2( aButtom.m_width, aButtom.m_height );
				uioScene.CopyRawImage( aButtom, imageAreaB );
			}

			return createObject;
		}
	}
}
