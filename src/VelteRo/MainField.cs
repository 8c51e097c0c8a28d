/*
 * Runs the restaurant's main field as a single MonoBehaviour. It owns the shop and kitchen areas,
 * the six cameras, the UIO-built top, storage and main menus, the staff, player, client and dancer
 * avatars, the cooked-food icons, the skill-dance presentation and the reward fly-to effects.
 * Awake only caches scene objects by fixed child paths. The LoadInit coroutine then builds areas,
 * UI and characters and, as its last step, registers Drive and LateDrive, which Update and
 * LateUpdate run every frame to poll user data and place screen-space icons. Switching area
 * releases one side and loads the other, and Release tears everything down and clears the static
 * instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using jp_co_norterix_data;
using UIO;


// フィールド＆UIの上に存在するオブジェクト
namespace VelteRo
{
	/// <summary>
	/// Reached through Get; most members use fields that only LoadInit fills, so they must not be
	/// called before it has run.
	/// </summary>
	public class MainField : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake only after the root has booted and cleared at the end of Release, so Get
		/// returns null before boot and after teardown.
		/// </summary>
		private static MainField			mainField_;

		//--------------------------------------------------------------------

		[SerializeField]	private GameObject				cooked_item;
		/// <summary>
		/// Shown in a dance skill slot when the card's skill gives jewels rather than quicker
		/// cooking.
		/// </summary>
		[SerializeField]	private Sprite					skill_jewel_icon;
		[SerializeField]	private Sprite					skill_balloon;
		/// <summary>
		/// SkillFoodMaterialLock swaps the slot balloon between this sprite and skill_balloon
		/// depending on whether the player level unlocks the skill's food material.
		/// </summary>
		[SerializeField]	private Sprite					skill_balloon_lock;

		private Root										root_;
		private MasterData									masterData_;
		private UserData									userData_;
		private MaterialData								materialData_;
		private Sound										sound_;
		private Main										main_;

		/// <summary>
		/// Root of every 3D field object; its activeSelf is what IsActive3D reports, and Drive and
		/// LateDrive skip client, dance and effect work while it is inactive.
		/// </summary>
		private GameObject									main_3D_;

		private RectTransform								emotionCanvasRect_;
		private GameObject									uiCanvasObj_;
		private RectTransform								uiCanvasRect_;

		private GameObject									danceStartObj_;
		private GameObject									danceEndObj_;
		private Animator									danceEndAnim_;
		private GameObject									danceEndLoopEffectObj_;
		private GameObject									danceEndEndEffectObj_;
		private GameObject									danceEffectObj_;
		private Transform									danceSkillEffectLayer_;

		private RectTransform								danceGaugeRect_;
		private Text										danceCountText_;
		private RectTransform								danceLimitRect_;
		private Text										danceLimitText_;
		private RectTransform								danceSkillIconRect_;
		/// <summary>
		/// Objects toggled together by SetActive2D; Awake adds only the UI canvas, and IsActive2D
		/// reads element 0.
		/// </summary>
		private List<GameObject>							main_2Ds_ = new List<GameObject>();
		/// <summary>
		/// This list and the four after it run in parallel, one entry per dance skill card; Awake
		/// fills them in Card1, Card2, Card3 order, so index i always refers to the card slot i of
		/// the dance deck.
		/// </summary>
		private List<GameObject>							danceSkillIconObjs_ = new List<GameObject>();
		private List<Button>								danceSkillIconButtons_ = new List<Button>();
		private List<Image>									danceSkillIconBalloonImages_ = new List<Image>();
		private List<Image>									danceSkillIconImages_ = new List<Image>();
		private List<GameObject>							danceSkillIconLockObjs_ = new List<GameObject>();
		private Dictionary<int, Button>						clientJumpButtons_ = new Dictionary<int, Button>();
		private Dictionary<int, Button>						storyJumpButtonDict_ = new Dictionary<int, Button>();

		private AreaObject									shopObject_;
		private AreaObject									kitchenObject_;

		private Image										shopBgImage_;
		private Camera										bgCamera_;
		private Camera										mainCamera_;
		private Camera										effectCamera_;
		private Camera										emotionCamera_;
		private Camera										uiCamera_;
		private Camera										uiEffectCamera_;

		private RectTransform								finishedCookLayer_;
		private Transform									uiEffectLayer_;
		private Transform									DropJewelLayer_;
		private GameObject									cover_;

		private GameObject									uioPrefab_;
		private Sprite										defaultSprite_;
		/// <summary>
		/// Each of these four caches maps an id to an asset obtained from materialData_;
		/// ReleaseFoodTextures hands every key back and clears them.
		/// </summary>
		private Dictionary<int, UnityEngine.Sprite>			foodAfterImages_ = new Dictionary<int, UnityEngine.Sprite>();
		private Dictionary<int, UnityEngine.Texture2D>		foodTextures_ = new Dictionary<int, UnityEngine.Texture2D>();
		private Dictionary<int, UnityEngine.Texture2D>		foodGroupOnTextures_ = new Dictionary<int, UnityEngine.Texture2D>();
		private Dictionary<int, UnityEngine.Texture2D>		foodGroupOffTextures_ = new Dictionary<int, UnityEngine.Texture2D>();
		private CanvasScaler								uiCanvasScaler_;
		private CanvasScaler								overlayCanvasScaler_;

		private StatusWindow								statusWindow_;

		// 3Dの前に描画される
		private RectTransform								uio_UI_layer_;
		/// <summary>
		/// The three UIO archives and helpers are created in LoadUI; before it runs they are null.
		/// </summary>
		private UIOZipArchive								uio_UI_archive_;
		private UIOHelper									uio_UI_;
		private GameObject									shopSideUIObj_;
		private GameObject									kitchenSideUIObj_;

		// 全ての描画の前に描画される
		private RectTransform								uio_menu_layer_;
		private UIOZipArchive								uio_menu_archive_;
		private UIOHelper									uio_menu_;

		// 3Dより後、UIより前に描画される
		private RectTransform								uio_storage_layer_;
		private UIOZipArchive								uio_storage_archive_;
		private UIOHelper									uio_storage_;

		private GameObject									menuButton_;

		/// <summary>
		/// Time budget in milliseconds; LoadUI yields a frame once a step has taken longer than
		/// this since the last yield.
		/// </summary>
		private const long									LoadCoroutineInterval = 33;
		private GameObject									storageButtonObj_;
		private GameObject									menuButtonObj_;
		private Button										menuOpenButton_;
		/// <summary>
		/// Main-menu spots hidden with tag 4 while the menu's changeover animation plays and shown
		/// with tag 0 afterwards.
		/// </summary>
		private string[]									main_menu_spot_names = new string[] { "bt_mission", "bt_story", "bt_chara", "bt_card", "bt_avatar", "bt_option", "btn_present", "btn_notice", "btn_vr", "btn_mypage" };

		/// <summary>
		/// True while the top tool menu is expanded; CreateTopMenuOpenButton, SetShopUI and
		/// UpdateTopMenuSkillEffect depend on it.
		/// </summary>
		private bool										isMenuOpen_;
		private bool										mainMenuOpen_;
		/// <summary>
		/// Starts at -1 so the first UpdateOrderBadge, whose count is never negative, always
		/// refreshes the badge.
		/// </summary>
		private int											lastOrderCount = -1;

		/// <summary>
		/// Scroll list of waiting-client icons; eight UIO icons are recycled for any number of
		/// clients.
		/// </summary>
		private SavingScrollObject							clientWaitScroll_;
		private Dictionary<int, Texture>					clientWaitIcons_ = new Dictionary<int, Texture>();
		private UnityEngine.Texture							clientUserWaitIcon_;
		private List<UIOHelper>								clientWaitUIOs_ = new List<UIOHelper>();
		private List<Button>								clientWaitButtons_ = new List<Button>();
		/// <summary>
		/// Client count from the last resize; UpdateClientIconList resizes the scroll only when the
		/// count changes.
		/// </summary>
		private int											lastClientCount_;

		private SavingScrollObject							kitchenScrollObj_;
		private Dictionary<int, Texture>					kitchenIconTextures_ = new Dictionary<int, Texture>();
		private List<UIOHelper>								kitchenIconUIOs_ = new List<UIOHelper>();
		private List<Button>								kitchenIconButtons_ = new List<Button>();
		/// <summary>
		/// Kitchen id to finished/total cook counts, holding only kitchens that have at least one
		/// item; UpdateKitchnIcon reads it by position with ElementAt, so its enumeration order is
		/// the icon order.
		/// </summary>
		private Dictionary<int, KitchenItemPair>			kitchenFinishDict_ = new Dictionary<int, KitchenItemPair>();

		/// <summary>
		/// Event ids whose banners are currently loaded; 0 means none is held.
		/// </summary>
		private int											eventDanceBanner_;
		private int											eventCookBanner_;

		/// <summary>
		/// Set when the first finished dish appears on a kitchen and cleared once main_ reports
		/// isActClient.
		/// </summary>
		private bool										isWaitKitchenChime_;
		/// <summary>
		/// Kitchen id to the finished-dish icons shown over that kitchen.
		/// </summary>
		private Dictionary<int, CookFinishedIcon>			finishedIcon_ = new Dictionary<int, CookFinishedIcon>();
		/// <summary>
		/// Nine offsets from a kitchen's centre for stacking dish icons; UpdateFinishedIcon uses
		/// index % 9, so a tenth icon shares the first icon's spot.
		/// </summary>
		private Vector3[]									finishedIconAdd = new Vector3[] {
			new Vector3( 0f,    0.2f,  0f   ), new Vector3( 0.2f, 0.4f,  0f   ), new Vector3( 0f,   0.4f, 0.2f ),
			new Vector3( 0f,    0.4f,  0f   ), new Vector3( 0.4f, 0.56f, 0f   ), new Vector3( 0f,   0.56f,0.4f ),
			new Vector3( 0.2f,  0.6f,  0f   ), new Vector3( 0f,  0.6f,  0.2f  ), new Vector3( 0f,   0.6f, 0f )
		};

		/// <summary>
		/// Chara id to the avatar id last loaded for that staff member, shared by hall and kitchen
		/// staff; creation skips a chara whose avatar is unchanged.
		/// </summary>
		private Dictionary<int, int>						staffAvatar_ = new Dictionary<int, int>();
		private Dictionary<int, AvatarCharaControl>			staffCtrl_ = new Dictionary<int, AvatarCharaControl>();
		private Dictionary<int, KitchenStaffControl>		kitchenStaffCtrl_ = new Dictionary<int, KitchenStaffControl>();
		/// <summary>
		/// Scripts of the hall staff and the player, handed to each of them through SetCharaMap.
		/// </summary>
		private List<Avatar>								allStaff_ = new List<Avatar>();

		private AvatarCharaControl							playerCtrl_;

		/// <summary>
		/// Order slot to a client avatar that entered and took, or was given, a seat.
		/// </summary>
		private Dictionary<int, ClientAvatarControl>		clientAvatarDict_ = new Dictionary<int, ClientAvatarControl>();
		/// <summary>
		/// Order slot to a client that found no seat and is walking out; UpdateClient releases it
		/// once its status is FINISH.
		/// </summary>
		private Dictionary<int, ClientAvatarControl>		clientExitAvatarDict_ = new Dictionary<int, ClientAvatarControl>();
		/// <summary>
		/// Slots of seated clients in WAIT status, sorted by their order's wait value; rebuilt
		/// every frame by ClientAvatarSitSlotList.
		/// </summary>
		private List<int>									clientAvatarSitSlotList_ = new List<int>();

		private AreaStatusMap								statusMap_;
		/// <summary>
		/// Handle of the running UpdateClientAvatar coroutine, or null when the spawner is stopped.
		/// </summary>
		private IEnumerator									updateClienAvatar;
		/// <summary>
		/// True between OnStartShopSizeChange and the end of OnFinishShopSizeChange; the client
		/// spawner pauses and its wait timers stop while it is set.
		/// </summary>
		private bool										onShopSizeChange_;

		// ダンス変数群
		private bool										danceCreating_;
		/// <summary>
		/// dancePlaying_ is true from the end of CreateDancer until DanceFinish; danceCreating_
		/// above is true only while CreateDancer is still loading, so UpdateSkillDance cannot
		/// finish a dance that is half built.
		/// </summary>
		private bool										dancePlaying_;
		/// <summary>
		/// Dancer models keyed by chara id; danceAnims_ holds the dance animator controllers keyed
		/// by dance id so they can be returned to materialData_.
		/// </summary>
		private Dictionary<int, CharaModelObj>				dancerModel_ = new Dictionary<int,CharaModelObj>();
		private Dictionary<int, UnityEngine.RuntimeAnimatorController> danceAnims_ = new Dictionary<int, UnityEngine.RuntimeAnimatorController>();
		[SerializeField]	GameObject						kitchen_quick_effect_base;
		private Dictionary<int, GameObject>					kitchenQuickEffect_ = new Dictionary<int,GameObject>();
		/// <summary>
		/// Jewel drop prefabs; index is jewel size minus one.
		/// </summary>
		private GameObject[]								danceJewelBaseObjs_ = new GameObject[3];
		private List<JewelDrop>								danceJewelDrops_ = new List<JewelDrop>();

		// カメラ移動用変数群
		private Vector3										cameraPositionBackup_ = new Vector3();
		/// <summary>
		/// Default size used if CameraPositionRestore runs before any backup has been taken.
		/// </summary>
		private float										cameraOrthographicSizeBackup_ = 3f;
		/// <summary>
		/// Target of the stepped camera move; cameraMoveCount_ is the number of frames left, and 0
		/// means no move is in progress.
		/// </summary>
		private float										cameraMovePosX_;
		private float										cameraMovePosZ_;
		private float										cameraMoveOrthographicSize_;
		private int											cameraMoveCount_;

		/// <summary>
		/// Interior id whose background sprite is loaded; 0 means nothing is loaded.
		/// </summary>
		private int 										loadShopBgID_;

		// 効果演出用変数群
		private List<GetFoodEffect>							getFoodEffect = new List<GetFoodEffect>();
		/// <summary>
		/// In-flight reward effects; UpdateGetRewardEffect destroys the finished ones and
		/// ReleaseGetRewardEffect drops them all.
		/// </summary>
		private List<GetParticleEffect>						getExpEffect = new List<GetParticleEffect>();
		private List<GetParticleEffect>						getJewelEffect = new List<GetParticleEffect>();
		/// <summary>
		/// World positions the food, exp and jewel effects fly toward, read once in Awake.
		/// </summary>
		private Vector3										getFoodTarget_;
		private Vector3										getExpTarget_;
		private Vector3										getJewelTarget_;



		/// <summary>
		/// Per-frame callbacks; LoadInit adds Drive and LateDrive as its last step, so until then
		/// Update and LateUpdate do nothing.
		/// </summary>
		private List<SimpleFunc>							updateActions_ = new List<SimpleFunc>();
		private List<SimpleFunc>							lateUpdateActions_ = new List<SimpleFunc>();
		//--------------------------------------------------------------------

		public static MainField Get()
		{
			// Null until Awake has run after root boot and again after Release.
			return mainField_;
		}

		/// <summary>
		/// True while the shop is the active area and false while the kitchen is; set by LoadUI,
		/// SetShopUI and SetKitchenUI.
		/// </summary>
		public bool isShopSide
		{
			get;
			private set;
		}

		public AreaObject shopObject
		{
			get {
				return shopObject_;
			}
		}

		public AreaObject kitchenObject
		{
			get {
				return kitchenObject_;
			}
		}

		public Camera mainCamera
		{
			get {
				return mainCamera_;
			}
		}

		public Camera effectCamera
		{
			get {
				return effectCamera_;
			}
		}

		/// <summary>
		/// Parent for speech balloons; staff and clients receive it together with FieldPosition so
		/// they can place balloons on screen.
		/// </summary>
		public RectTransform emotionLayer {
			get;
			private set;
		}

		//--------------------------------------------------------------------
		private void Awake()
		{
			// Without a booted root nothing is cached and mainField_ stays null.
			if (!Root.IsRootBoot()) {
				return ;
			}
			
			root_ = Root.Get();

			main_ = GetComponent<Main>();

			// This is the same component as this instance.
			mainField_ = GetComponent<MainField>();

			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();

			userData_ = UserData.Get();

			sound_ = Sound.Get();

			// カメラを取得
			Transform cameras = this.transform.Find( "Camera" );
			// Every camera gets the same viewport rectangle so all layers line up on screen.
			Rect viewPort = Util.ScreenViewPort();
			bgCamera_ = cameras.Find( "BgCamera" ).GetComponent<Camera>();
			bgCamera_.rect = viewPort;
			mainCamera_ = cameras.Find( "MainCamera/Main Camera" ).GetComponent<Camera>();
			mainCamera_.rect = viewPort;
			effectCamera_ = cameras.Find( "EffectCamera" ).GetComponent<Camera>();
			effectCamera_.rect = viewPort;
			Transform uiCameras = cameras.Find( "UICamera" );
			emotionCamera_ = uiCameras.Find( "EmotionCamera" ).GetComponent<Camera>();
			emotionCamera_.rect = viewPort;
			uiCamera_ = uiCameras.Find( "UICamera" ).GetComponent<Camera>();
			uiCamera_.rect = viewPort;
			uiEffectCamera_ = uiCameras.Find( "UIEffectCamera" ).GetComponent<Camera>();
			uiEffectCamera_.rect = viewPort;
			// Children of EffectPosition mark where reward effects end; their world positions are
			// copied once here.
			Transform effectPositions = uiCameras.Find( "EffectPosition" );
			{
				// 演出の移動先情報を取得
				getExpTarget_ = effectPositions.Find( "ExpEffectTarget" ).position;
				getFoodTarget_ = effectPositions.Find("FoodEffectTarget").position;
				getJewelTarget_ = effectPositions.Find("JewelEffectTarget").position;
			}

			// 背景関連設定
			Transform bgCanvas = this.transform.Find( "BgCanvas" );
			{
				// 直接ゲームオブジェクトに対して子がなく撮影用可視カメラ内にいても
				// Main Cameraが正常に動くように、Overlayで動いている親ゲームオブジェクトが存在する
				Transform rectMask = bgCanvas.Find( "RectMask" );
				// The shop background sprite set by SetShopBgImage is drawn by this Image.
				shopBgImage_ = rectMask.Find( "BgImage" ).GetComponent<Image>();
			}

			// 背景より前の画面設定
			main_3D_ = this.transform.Find( "Main3D" ).gameObject;
			{
				// エフェクト表示用３次元設定
				uiEffectLayer_ = main_3D_.transform.Find( "UIEffect" );
				// Parent for dance jewel drops; CreateDanceJewelDrop places them here.
				DropJewelLayer_ = main_3D_.transform.Find( "DropJewel" );

				// ダンス演出用３次元設定
				danceStartObj_ = main_3D_.transform.Find( "DanceStart" ).gameObject;
				// The dance end object holds an Animator whose "Loop" and "End" states are played
				// by DanceFinish and DanceEnd, plus separate Loop and End effect children.
				danceEndObj_ = main_3D_.transform.Find( "DanceEnd" ).gameObject;
				danceEndAnim_ = danceEndObj_.transform.Find( "note_null" ).GetComponent<Animator>();
				danceEndLoopEffectObj_ = danceEndObj_.transform.Find( "Loop" ).gameObject;
				danceEndEndEffectObj_ = danceEndObj_.transform.Find( "End" ).gameObject;
				danceEffectObj_ = main_3D_.transform.Find( "DanceEffect" ).gameObject;
				danceSkillEffectLayer_ = main_3D_.transform.Find( "DanceSkillEffect" );
				// All three dance objects start hidden; Drive shows the start object only when the
				// gauge is full, and DanceFinish and CreateDancer turn on the others.
				danceStartObj_.SetActive( false );
				danceEndObj_.SetActive( false );
				danceEffectObj_.SetActive( false );
			}

			// Emotion関連設定
			Transform emotionCanvas = this.transform.Find( "EmotionCanvas" );
			// The emotion canvas is the target of FieldPosition, which maps world points onto it.
			emotionCanvasRect_ = emotionCanvas.GetComponent<RectTransform>();
			{
				// Finished-dish icons and speech balloons live under this canvas so they draw over
				// the 3D field.
				Transform rectMask = emotionCanvas.Find( "RectMask" );
				{
					// 料理完成アイコン設置用ゲームオブジェクトを取得する
					finishedCookLayer_ = rectMask.Find("FinishedCook").GetComponent<RectTransform>();

					// 吹き出し設置用ゲームオブジェクトを取得する
					emotionLayer = rectMask.Find("Emotion").GetComponent<RectTransform>();
				}
			}

			// UI関連設定
			Transform uiCanvas = this.transform.Find( "UICanvas" );
			// The UI canvas is both the first entry of main_2Ds_ and the object whose renderers
			// ControlMainMenuDrawing toggles.
			uiCanvasObj_ = uiCanvas.gameObject;
			uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
			uiCanvasRect_ = uiCanvas.GetComponent<RectTransform>();
			{
				Transform rectMask = uiCanvas.Find( "RectMask" );
				{
					uio_UI_layer_ = rectMask.Find("UIO_UI").GetComponent<RectTransform>();
					uio_storage_layer_ = rectMask.Find("UIO_Storage").GetComponent<RectTransform>();
					shopSideUIObj_ = rectMask.Find("ShopSideUI").gameObject;
					kitchenSideUIObj_ = rectMask.Find("KitchenSideUI").gameObject;

					// Gauge, limit and skill icons start hidden; LoadInit decides which one to
					// show from the skill dance state.
					danceGaugeRect_ = shopSideUIObj_.transform.Find("DanceGauge").GetComponent<RectTransform>();
					danceCountText_ = ((RectTransform)danceGaugeRect_).Find("Count/Text").GetComponent<Text>();
					danceGaugeRect_.gameObject.SetActive(false);
					danceLimitRect_ = shopSideUIObj_.transform.Find("DanceLimit").GetComponent<RectTransform>();
					danceLimitText_ = ((RectTransform)danceLimitRect_).Find("Limit/Text").GetComponent<Text>();
					danceLimitRect_.gameObject.SetActive(false);
					danceSkillIconRect_ = shopSideUIObj_.transform.Find("DanceSkillIcon").GetComponent<RectTransform>();
					// i runs 1 to 3 to match the Card1 to Card3 child names, which fills the
					// parallel lists at indices 0 to 2.
					for (int i=1; i<=3; i++) {
						var icon = danceSkillIconRect_.transform.Find(string.Format("Card{0}", i)).gameObject;
						danceSkillIconObjs_.Add(icon);
						Transform balloon = icon.transform.Find("Balloon");
						danceSkillIconButtons_.Add(balloon.GetComponent<Button>());
						danceSkillIconBalloonImages_.Add(balloon.GetComponent<Image>());
						danceSkillIconImages_.Add(balloon.Find("Icon").GetComponent<Image>());
						danceSkillIconLockObjs_.Add(balloon.Find("Lock").gameObject);
					}
					// Shown only while a dance is in effect, by CreateDancer.
					danceSkillIconRect_.gameObject.SetActive(false);

					uio_menu_layer_ = rectMask.transform.Find("UIO_menu").GetComponent<RectTransform>();
					menuButton_ = rectMask.transform.Find("MenuButton").gameObject;

					// Only the UI canvas is registered for SetActive2D.
					main_2Ds_.Add( uiCanvasObj_ );
					uio_menu_layer_.gameObject.SetActive(false);

					// Cover stays hidden during play; Release shows it before tearing the field
					// down.
					cover_ = rectMask.transform.Find("Cover").gameObject;
					cover_.SetActive(false);
				}
			}
		}

		//--------------------------------------------------------------------

		private void Update()
		{
			// An action must not add to or remove from updateActions_ while this loop runs, since
			// a List enumerator throws when its list changes.
			foreach( SimpleFunc action in updateActions_ ) {
				action();
			}
		}

		//--------------------------------------------------------------------

		private void LateUpdate()
		{
			foreach( SimpleFunc action in lateUpdateActions_ ) {
				action();
			}
		}

		//--------------------------------------------------------------------

		private void Drive()
		{
			// These steps run whether or not the 3D field is visible, so kitchen timers, badges
			// and the client icon list keep up while another screen covers the field.
			userData_.UpdateDanceClient();

			// 注文情報を再生成
			userData_.clientOrder.CheckEmpty();

			// Marks cooked items whose time has passed as finished and creates their icons before
			// the badges below count them.
			UpdateKitchen();

			UpdateOrderBadge();

			UpdateClientIconList();

			// The start object follows the gauge's Full child; if the gauge itself is hidden,
			// activeInHierarchy is false and the start object hides too.
			danceStartObj_.gameObject.SetActive( ((RectTransform)danceGaugeRect_).Find("Full").gameObject.activeInHierarchy );

			// Client cleanup and the skill dance check only matter while the 3D field is visible.
			if( !main_3D_.activeInHierarchy ) {
				return ;
			}

			UpdateClient();

			UpdateSkillDance();
		}

		//--------------------------------------------------------------------

		private void LateDrive()
		{
			// Runs in LateUpdate so the camera step below happens after every Update, and the
			// screen positions worked out afterwards use the moved camera.
			UpdateKitchenFinishIcon();

			// Moves the camera one step before UpdateFinishedIcon and UpdateDanceUI project world
			// points, so icons do not lag a frame behind.
			UpdateAreaChangeMove();
                  
			// Icon placement and effect cleanup are skipped while the 3D field is hidden.
			if( !main_3D_.activeInHierarchy ) {
				return ;
			}

			UpdateFinishedIcon();

			UpdateDanceUI();

			UpdateGetRewardEffect();
		}

		//--------------------------------------------------------------------
		public void Release()
		{
			// The cover is shown first so the teardown below is hidden from view.
			cover_.SetActive(true);

			// Stops the client spawner and any loading or menu coroutines before the objects they
			// use are released.
			StopAllCoroutines();

			ReleaseClientIcon();

			ReleaseKitchenIcon();

			ResetKitchenFood();

			ReleaseFoodTextures();

			ReleaseEventBanner();

			ReleaseUI();

			ReleaseKitchenQuickEffect();

			ReleaseClientAvatar();

			ReleaseDancer();

			ReleaseStaff();

			ReleaseKitchenStaff();

			ReleasePlayer();

			ReleaseShopBgImage();

			// Areas are released after every character and icon that sits on them.
			AreaObject.ReleaseArea( ref shopObject_ );

			AreaObject.ReleaseArea( ref kitchenObject_ );

			// Renderers and the active state of the UI canvas are restored, undoing a
			// ControlMainMenuDrawing(false) or SetActive2D(false) left in place.
			Util.ControlRenderer2D( uiCanvasObj_, true );
            uiCanvasObj_.SetActive(true);

			// From here Get returns null.
			mainField_ = null;

		}

		//--------------------------------------------------------------------
		public void SetActive2D( bool isActive )
		{
			// Activates or deactivates each registered 2D root.
			foreach( GameObject obj in main_2Ds_ ) {
				obj.SetActive( isActive );
				// When hiding, text created by every UIOScene under the root is destroyed as well.
				if( !isActive ) {
					UIOScene[] scene = obj.GetComponentsInChildren<UIOScene>();
					foreach( UIOScene s in scene ) {
						s.DestroyText();
					}
				}
			}

			// Reward effects in flight are dropped when the 2D layer is hidden.
			if( !isActive ) {
				ReleaseGetRewardEffect();
			}
		}

		//--------------------------------------------------------------------

		public bool IsActive2D()
		{
			// Reports the UI canvas, the only entry Awake registers.
			return main_2Ds_[0].activeSelf;
		}

		//--------------------------------------------------------------------

		public void SetActiveTopUI( bool isActive )
		{
			uio_UI_layer_.gameObject.SetActive( isActive );
		}

		//--------------------------------------------------------------------

		public void SetActiveStorage( bool isActive )
		{
			uio_storage_layer_.gameObject.SetActive( isActive );
		}

		//--------------------------------------------------------------------

		public void ControlMainMenuDrawing( bool isOn )
		{
			// Toggles renderers only; the objects stay active, so coroutines and per-frame logic
			// keep running while the main menu covers the field.
			if( isOn ) {
				Util.ControlRenderer3D( main_3D_, true );
				Util.ControlRenderer2D( uiCanvasObj_, true );
				ReleaseGetRewardEffect();
			} else {
				Util.ControlRenderer3D( main_3D_, false );
				Util.ControlRenderer2D( uiCanvasObj_, false );
			}
		}

		//--------------------------------------------------------------------

		public bool IsActive3D()
		{
			// Uses activeSelf, so this reports the field's own flag even if a parent is inactive.
			return main_3D_.activeSelf;
		}

		//--------------------------------------------------------------------

		/// <summary>
		/// 2Dとは違い画面初期表示で使うので、Suspend/Resumeを使う
		/// </summary>
		/// <param name="isEnable">If set to <c>true</c> is enable.</param>
		public void SetActive3D( bool isEnable )
		{
			// Acts only on a real change: activation comes before Resume3D and Suspend3D comes
			// before deactivation, so both run while the hierarchy is active; repeated calls with
			// the same value do nothing.
			if( isEnable ) {
				if( !IsActive3D() ) {
					main_3D_.SetActive( isEnable );
					Resume3D();
				}
			} else {
				// Going inactive with the same value twice is a no-op because of this check.
				if( IsActive3D() ) {
					Suspend3D();
					main_3D_.SetActive( isEnable );
				}
			}
		}

		//--------------------------------------------------------------------

		public void Suspend3D()
		{
			// Needs shopObject, so this must not run before LoadInit has created the areas.
			shopObject.DoorSuspend();
			// スタッフ
			foreach( KeyValuePair<int, AvatarCharaControl> pair in staffCtrl_ ) {
				pair.Value.Suspend();
			}
			// キッチンスタッフ
			foreach (KeyValuePair<int, KitchenStaffControl> pair in kitchenStaffCtrl_) {
				pair.Value.Suspend();
			}
			// プレイヤー
			if (playerCtrl_ != null) {
				playerCtrl_.Suspend();
			}

			// お客さん
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
				pair.Value.Suspend();
			}
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientExitAvatarDict_ ) {
				pair.Value.Suspend();
			}

			// ダンサー
			foreach( KeyValuePair<int, CharaModelObj> pair in dancerModel_ ) {
				pair.Value.m_model.Suspend();
			}

			// Effects in flight are dropped rather than paused.
			ReleaseGetRewardEffect();
		}

		//--------------------------------------------------------------------

		public void Resume3D()
		{
			shopObject.DoorResume();
			// スタッフ
			foreach( KeyValuePair<int, AvatarCharaControl> pair in staffCtrl_ ) {
				pair.Value.Resume();
			}
			// キッチンスタッフ
			foreach (KeyValuePair<int, KitchenStaffControl> pair in kitchenStaffCtrl_) {
				pair.Value.Resume();
			}
			// プレイヤー
			if (playerCtrl_ != null) {
				playerCtrl_.Resume();
			}

			// お客さん
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
				pair.Value.Resume();
			}
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientExitAvatarDict_ ) {
				pair.Value.Resume();
			}

			// ダンサー
			foreach( KeyValuePair<int, CharaModelObj> pair in dancerModel_ ) {
				pair.Value.m_model.Resume();
			}
			// Restarts the cooking animation on every kitchen that still has an unfinished item.
			ResumeKitchen();
		}

		//--------------------------------------------------------------------

		// ----------------------------------------
		//  料理調理中でキッチンを復帰させる
		// ----------------------------------------
		/// <summary>
		/// Resumes the kitchen.
		/// </summary>
		public void ResumeKitchen()
		{
			// 料理調理開始アニメーション停止
			foreach( KeyValuePair<int, KitchenItem> kitchen in userData_.kitchenItem ) {
				// One unfinished item is enough: OnChangeKitchen is called once for that kitchen
				// and the inner loop breaks; kitchens whose items are all finished are left as
				// they are.
				foreach (CookItem item in kitchen.Value.cookItem) {
					if( !item.finished ) {
						OnChangeKitchen( kitchen.Key, true );
						break;
					}
				}
			}
		}

		//--------------------------------------------------------------------

		public void SetMainFieldCameraActive( bool isActive )
		{
			// True gives each camera its own layer set; false sets every mask to 0, so no camera
			// draws anything.
			if( isActive ) {
				bgCamera_.cullingMask = LayerMask.GetMask( ConstData.uiLayerName );
				mainCamera_.cullingMask = LayerMask.GetMask( ConstData.defaultLayerName, ConstData.staffLayerName, ConstData.jewelLayerName );
				effectCamera_.cullingMask = LayerMask.GetMask( ConstData.WorldEffectLayerName );
				emotionCamera_.cullingMask = LayerMask.GetMask( ConstData.uiLayerName );
				uiCamera_.cullingMask = LayerMask.GetMask( ConstData.uiLayerName );
				uiEffectCamera_.cullingMask = LayerMask.GetMask( ConstData.After2DEffectLayerName );
			} else {
				// A culling mask of 0 renders no layer.
				bgCamera_.cullingMask = 0;
				mainCamera_.cullingMask = 0;
				effectCamera_.cullingMask = 0;
				emotionCamera_.cullingMask = 0;
				uiCamera_.cullingMask = 0;
				uiEffectCamera_.cullingMask = 0;
			}
		}
		#region Load

		//--------------------------------------------------------------------

		public IEnumerator LoadInit()
		{
			// Loads the field in a fixed order: background and both areas, camera, BGM, area
			// contents, UI, voices, jewel prefabs, collider and status map, kitchen state, player
			// and staff, then the dance state, the clients, and finally the per-frame callbacks.
			root_.LoadingStart( Loading.LoadingType.SHORT );

			SetShopBgImage( userData_.shopBgInterior );

			// The shop sits at the origin and the kitchen 50 units down the z axis, so both can
			// exist at once without overlapping.
			shopObject_ = AreaObject.Create( main_3D_.transform, userData_.shopSetting );
			shopObject.Position( 0, 0 ).Rotate( 0 );
			shopObject.SetStageInterior();
			shopObject.UpdateAreaObject();

			// Only the shop gets stage interior setup; the kitchen is positioned and updated but
			// not given a stage.
			kitchenObject_ = AreaObject.Create( main_3D_.transform, userData_.kitchenSetting );
			kitchenObject.Position( 0, -50 ).Rotate( 0 );
			kitchenObject.UpdateAreaObject();

			// Camera movement starts bound to the shop because LoadUI leaves the shop side active.
			main_.cameraMove.Init( Camera.main, shopObject ); 

			int dance_id = userData_.skillDancePlayID;
			bool isSkillDancePlay = userData_.IsSkillDancePlay();
			bool isEffectedSkillDance = userData_.IsEffectedSkillDance();
			// A skill dance whose effect is still running has its factors restored and its BGM
			// started before the shop BGM call below.
			if( isEffectedSkillDance ) {
				userData_.SetSkillFactor();
				yield return userData_.StartSkillDanceBgm( 1 );
			}

			sound_.PlayBgm( userData_.shopBgm, true );

			// Interior and walls must be loaded before the collider and status map below read the
			// area's layout.
			yield return shopObject.LoadInterior();

			yield return shopObject.LoadAreaWallFloorObject();

			yield return LoadUI();

			yield return LoadSound();

			// Prefabs must be loaded before OnDanceFinishJewel can spawn drops a few steps later.
			LoadBaseJewelObj();

			// The collider and then the status map are built before CreatePlayer and CreateStaff,
			// which read statusMap_.
			shopObject.CreateCollider();

			CreateStatusMap();

			// Run once here so finished dishes already have icons and idle kitchens are stopped
			// before characters appear.
			UpdateKitchen();
			yield return CreatePlayer();
			yield return CreateStaff();

			// Three cases: a dance still in effect rebuilds the dancers; a dance whose effect has
			// ended but was not collected drops its jewels and shows the gauge only when no jewel
			// dropped; with no dance the gauge is shown.
			if (isEffectedSkillDance) {	// skillセットかつ演出済み
				// IDLE状態から始める
				yield return CreateDancer();
			} else if (isSkillDancePlay) {	// skillセットのみ
				// ダンス終了状態から始める
				OnDanceFinishJewel();
				// When jewels were dropped, the gauge appears only after the last one is picked up
				// in TouchDanceJewelDrop.
				if (!IsExistDanceJewelDrop()) {
					SetActiveDanceGauge( true );
					UpdateDanceGauge();
					UpdateDanceUI();
				}
			} else {	// 非skill状態
				// Gauge, its fill and its on-screen position are all refreshed so the first frame
				// shows correct values.
				SetActiveDanceGauge( true );
				UpdateDanceGauge();
				UpdateDanceUI();
			}

			// During the tutorial no clients are placed; the tutorial steps create them with
			// Tutorial_clientSet.
			if (!userData_.isTutorial) {
				// 注文情報を再生成
				userData_.clientOrder.CheckEmpty();
				yield return InstantClientSet();
			}

			// Registered last so Drive and LateDrive never see a half-loaded field.
			updateActions_.Add( new SimpleFunc( () => { Drive(); } ) );
			lateUpdateActions_.Add( new SimpleFunc( () => { LateDrive(); } ) );

			root_.LoadingEnd();
		}

		//--------------------------------------------------------------------

		public IEnumerator LoadAfterShopLayoutStep()
		{
			// LoadingStart returns whether this call began the loading screen; only then does this
			// method end it, so nested loads do not close an outer one.
			bool loading = root_.LoadingStart( Loading.LoadingType.SHORT );

			// On the shop side the status map is rebuilt for the new layout before the player and
			// staff are placed on it; CreatePlayer returns at once if a player exists and
			// CreateStaff skips charas whose avatar is unchanged.
			if (isShopSide) {
				CreateStatusMap();
				yield return CreatePlayer();
				yield return CreateStaff();
			} else {
				yield return CreateKitchenStaff();
			}

			if( loading ) {
				root_.LoadingEnd();
			}
		}

		//--------------------------------------------------------------------

		public IEnumerator LoadAfterAnotherShop()
		{
			// Reloads the active area's interior and its characters after switching to another
			// shop.
			bool loading = root_.LoadingStart( Loading.LoadingType.SHORT );

			// カメラの位置をアリアの中央に設定
			OnCameraMoveCenterArea();

			// Shop side rebuilds map, player, staff and, while a skill dance is set, the dancers;
			// kitchen side reloads kitchen staff and restarts cooking animations.
			if (isShopSide) {
				yield return shopObject.LoadInterior();

				CreateStatusMap();
				yield return CreatePlayer();
				yield return CreateStaff();
				if( userData_.IsSkillDancePlay() ) {
					// IDLE状態から始める
					yield return CreateDancer();
				}
			} else {
				yield return kitchenObject.LoadInterior();
				yield return CreateKitchenStaff();
				ResumeKitchen();
			}

			if( loading ) {
				root_.LoadingEnd();
			}
		}

		//--------------------------------------------------------------------

		public IEnumerator LoadAfterPlayerAvatar()
		{
			// Rebuilds only the player; CreatePlayer does nothing while a player already exists.
			bool loading = root_.LoadingStart( Loading.LoadingType.SHORT );

			yield return CreatePlayer();

			if( loading ) {
				root_.LoadingEnd();
			}
		}

		//--------------------------------------------------------------------

		private IEnumerator LoadSound()
		{
			// Preloads the arrival voice for each client that has both a chara id and a voice id
			// above 0; others are skipped.
			foreach( KeyValuePair<int, MClient.One> pair in masterData_.mClient.dict ) {
				MClient.One mClient = pair.Value;
				// A client with chara_id 0 or come_voice 0 has no voice to load.
				if( 0 < mClient.chara_id && 0 < mClient.come_voice ) {
					yield return sound_.LoadStoryVoice( mClient.chara_id, mClient.come_voice );
				}
			}
		}
		#endregion


		#region Icon/Displayed Food

		//--------------------------------------------------------------------

		public Sprite GetFoodAfterIcon( int food_material_id )
		{
			// Returns the cached sprite when this id was asked for before.
			if( foodAfterImages_.ContainsKey( food_material_id ) ) {
				return foodAfterImages_[ food_material_id ];
			}

			// A missing icon falls back to the default sprite, which is then cached under this id
			// as well, so later calls skip the lookup.
			Sprite texture = materialData_.GetFoodAfterIcon( food_material_id );
			if( null == texture ) {
				texture = Util.LoadDefaultSprite();
			}

			// Each id is added once; ReleaseFoodTextures later calls ReleaseFoodAfterIcon for
			// every key here, including ids that fell back to the default sprite.
			foodAfterImages_.Add( food_material_id, texture );
			return texture;
		}

		//--------------------------------------------------------------------

		public Texture2D GetFoodIcon( int food_id )
		{
			// Same cache-or-load pattern as GetFoodAfterIcon, with the default sprite's texture as
			// fallback.
			if( foodTextures_.ContainsKey( food_id ) ) {
				return foodTextures_[ food_id ];
			}

			Texture2D texture = materialData_.GetFoodIcon( food_id );
			if( null == texture ) {
				texture = Util.LoadDefaultSprite().texture;
			}

			foodTextures_.Add( food_id, texture );
			return texture;
		}
		//--------------------------------------------------------------------

		public Texture2D GetFoodGroupOnIcon( int food_group_id )
		{
			// Group icons come in on and off variants, each with its own cache and release call.
			if( foodGroupOnTextures_.ContainsKey( food_group_id ) ) {
				return foodGroupOnTextures_[ food_group_id ];
			}

			Texture2D texture = materialData_.GetFoodGroupOnIcon( food_group_id );
			if( null == texture ) {
				texture = Util.LoadDefaultSprite().texture;
			}

			foodGroupOnTextures_.Add( food_group_id, texture );
			return texture;
		}
		//--------------------------------------------------------------------

		public Texture2D GetFoodGroupOffIcon( int food_group_id )
		{
			if( foodGroupOffTextures_.ContainsKey( food_group_id ) ) {
				return foodGroupOffTextures_[ food_group_id ];
			}

			Texture2D texture = materialData_.GetFoodGroupOffIcon( food_group_id );
			if( null == texture ) {
				texture = Util.LoadDefaultSprite().texture;
			}

			foodGroupOffTextures_.Add( food_group_id, texture );
			return texture;
		}

		//--------------------------------------------------------------------

		private void ReleaseFoodTextures()
		{
			// Each cache hands every id back to materialData_ before it is cleared.
			foreach( KeyValuePair<int,Sprite> pair in foodAfterImages_ ) {
				materialData_.ReleaseFoodAfterIcon( pair.Key );
			}
			foodAfterImages_.Clear();
			foreach( KeyValuePair<int,Texture2D> pair in foodTextures_ ) {
				materialData_.ReleaseFoodIcon( pair.Key );
			}
			foodTextures_.Clear();
			foreach( KeyValuePair<int,Texture2D> pair in foodGroupOnTextures_ ) {
				materialData_.ReleaseFoodGroupOnIcon( pair.Key );
			}
			foodGroupOnTextures_.Clear();
			foreach( KeyValuePair<int,Texture2D> pair in foodGroupOffTextures_ ) {
				materialData_.ReleaseFoodGroupOffIcon( pair.Key );
			}
			foodGroupOffTextures_.Clear();
		}
		#endregion


		#region UI

		//--------------------------------------------------------------------

		private IEnumerator LoadUI()
		{
			// Builds the UIO archives, then the top, storage and main menus, the status window and
			// both icon scroll lists, spreading the heavy archive steps over several frames.
			long time = Util.CurrentTimeMillis();

			UIOZipDataHolder.CreateCooking();
			// If a step took more than LoadCoroutineInterval ms, one frame is yielded and the
			// clock restarts; for example a 40 ms step yields, while two 10 ms steps run in the
			// same frame.
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateMakefoodInterior();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateCardDetail();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateDanceStart();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateOrder();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateCardGrow();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateScript();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateFriend();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			UIOZipDataHolder.CreateDialog();
			if( LoadCoroutineInterval < Util.CurrentTimeMillis() - time ) {
				yield return null;
				time = Util.CurrentTimeMillis();
			}

			// Prefab and default sprite are needed by every UIO load and by
			// CreateCookFinishedItem.
			uioPrefab_ = UIOHelper.UIOPrefab();

			defaultSprite_ = Util.LoadDefaultSprite();

			// 左上のUI
			uio_UI_archive_ = UIOZipDataHolder.CreateTopUI();
			string uio_UI_filename = "restaurant_top.uio";
			// LoadBinary takes the file's bytes from the archive, so the file name must exist as a
			// key in it.
			uio_UI_ = UIOHelper.LoadBinary( uio_UI_filename, uio_UI_archive_.archive[uio_UI_filename], uiCanvasScaler_, uio_UI_layer_, uioPrefab_ );
			uio_UI_.Setup( uio_UI_archive_.textures );
			// Opens the main menu; the click starts OnMainMenuOpen as a coroutine because the menu
			// animates.
			UIOButton openButton = UIHelper.CreateUIOButton( uio_UI_, "bt_menu", 3, 1, true );
			openButton.onClick.AddListener( ()=>
				{
					StartCoroutine( OnMainMenuOpen() );
				}
			);
			menuButtonObj_ = openButton.gameObject;

			// Must be set before SetupTopMenuCloseButton, whose InitTopMenu and
			// CreateTopMenuOpenButton choose buttons by side.
			isShopSide = true;

			// The top tool menu starts expanded, with its close handler and buttons in place.
			SetupTopMenuCloseButton();

			// 左上のUI（倉庫可視）
			uio_storage_archive_ = UIOZipDataHolder.CreateStorage();
			// The storage panel is built from its own archive into the storage layer.
			string uio_storage_filename = "confirmation_top.uio";
			uio_storage_ = UIOHelper.LoadBinary( uio_storage_filename, uio_storage_archive_.archive[uio_storage_filename], uiCanvasScaler_, uio_storage_layer_, uioPrefab_ );
			uio_storage_.Setup( uio_storage_archive_.textures );
			// The open button changes the spot's tag on press and release to show a pressed look,
			// and opens storage through main_ on click.
			storageButtonObj_ = uio_storage_.CreateSpotObject( "bt_open", true );
			{
				UIOButton button = UIHelper.CreateUIOButton( storageButtonObj_ );
				button.SetPointerFunc( 
					()=>{
						uio_storage_.ChangeSpotTag( "bt_open", 0 );
					},
					()=>{
						uio_storage_.ChangeSpotTag( "bt_open", 1 );
					} );
				button.onClick.AddListener(
					()=>{
						main_.OnStorageMenuOpen();
					} );
			}

			// Sets the animation tag and updates the UIO so the storehous_anime spot has its
			// position before it is read.
			uio_storage_.ChangeSpotTag( "move_storehouse", 0 );
			uio_storage_.Update();
			UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
			// The layer is moved to the spot's position; y is negated, as in every other spot
			// placement in this class, because spot y grows downward.
			uio_storage_layer_.anchoredPosition = new Vector2( (float)spot.m_x, -(float)spot.m_y );

			// メニュー用
			uio_menu_archive_ = UIOZipDataHolder.CreateMenu();
			string uio_menu_filename = "menu_top.uio";
			// The menu layer is switched on only so the UIO can build inside it; OnCloseMainMenu
			// hides it again straight after.
			uio_menu_layer_.gameObject.SetActive(true);
			uio_menu_ = UIOHelper.LoadBinary( uio_menu_filename, uio_menu_archive_.archive[uio_menu_filename], uiCanvasScaler_, uio_menu_layer_, uioPrefab_ );
			uio_menu_.Setup( uio_menu_archive_.textures );
			// Leaves the main menu closed, with its changeover tag at 0, no badges and the debug
			// menu button hidden.
			OnCloseMainMenu();

			// The three chara buttons open stories 1 to 3; the others route to the grow deck,
			// trade and payment dialogs on main_.
			statusWindow_ = new StatusWindow( uio_UI_layer_, uiCanvasScaler_, this );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.CHARA_1, () => { OnStoryJump( 1 ); } );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.CHARA_2, () => { OnStoryJump( 2 ); } );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.CHARA_3, () => { OnStoryJump( 3 ); } );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.RUNWAY, () => { main_.OnGrowDeckOpen(); } );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.MONEY_PLUS, () => { main_.OnTradeDialogOpen(); } );
			statusWindow_.SetButtonFunc( StatusWindow.ButtonNo.DIA_PLUS, () => { main_.OnPaymentDialogOpen(); } );
			statusWindow_.Update();

			// Both scroll lists take their size and spacing from spots in the top UIO, so they are
			// built after it.
			CreateClientIconList();
			CreateFinishKitchenIcon();

			// UpdateUI needs statusWindow_ and both UIOs, which exist only from this point.
			UpdateUI();
			SetShopUI();
		}

		//--------------------------------------------------------------------

		private void ReleaseUI()
		{
			// Releases the top and main-menu UIOs and their archives and releases the status
			// window.
			UIOHelper.Release( ref uio_UI_ );
			UIOHelper.Release( ref uio_menu_ );

			UIOZipDataHolder zipHolder = UIOZipDataHolder.Get();
			zipHolder.ReleaseArchive( ref uio_UI_archive_ );
			zipHolder.ReleaseArchive( ref uio_menu_archive_ );

			// Guarded so a second Release does nothing to the status window.
			if( statusWindow_ != null ) {
				statusWindow_.Release();
				statusWindow_ = null;
			}
		}
		//--------------------------------------------------------------------

		public void SetTopUIActive( bool isActive )
		{
			// Shows or hides the whole top UIO.
			uio_UI_.SetActive( isActive );
		}

		//--------------------------------------------------------------------

		private void SetupTopMenuOpenButton()
		{
			// 左上のバーガーボタン
			isMenuOpen_ = false;
			// Puts the top tool menu in its collapsed state: tool tag 0, top badges and both skill
			// marks off.
			uio_UI_.ChangeSpotTag( "btn_tool", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_01", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_02", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_03", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_04", 0 );
			uio_UI_.ChangeSpotTag( "skill_onoff_1", 0 );
			uio_UI_.ChangeSpotTag( "skill_onoff_2", 0 );
			// イベント中か否か
			if( 0 < userData_.OpenEventDanceID() || 0 < userData_.OpenEventCookID() ) {
			} else {
				// With no dance or cook event open, btn_event is set to tag 4; while one is open
				// its tag is left as it was.
				uio_UI_.ChangeSpotTag( "btn_event", 4 );
			}
			uio_UI_.Update();
			// A new button is built over btn_tool and its listeners are cleared, so calling this
			// again does not stack handlers.
			menuOpenButton_ = UIHelper.CreateButton( uio_UI_.CreateSpotObject( "btn_tool", true ) );
			// The click starts the open animation instead of opening at once.
			menuOpenButton_.onClick.RemoveAllListeners();
			menuOpenButton_.onClick.AddListener( ()=> {
				StartCoroutine( OnTopMenuOpen() );
			});
			InitTopMenu();
			UpdateFriendBadge();
		}

		//--------------------------------------------------------------------

		private void SetupTopMenuCloseButton()
		{
			// Same spot setup as the collapsed state, but with tool tag 2 and a close handler, and
			// the menu buttons are created at once.
			isMenuOpen_ = true;
			uio_UI_.ChangeSpotTag( "btn_tool", 2 );
			uio_UI_.ChangeSpotTag( "onoff_badge_01", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_02", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_03", 0 );
			uio_UI_.ChangeSpotTag( "onoff_badge_04", 0 );
			uio_UI_.ChangeSpotTag( "skill_onoff_1", 0 );
			uio_UI_.ChangeSpotTag( "skill_onoff_2", 0 );
			// イベント中か否か
			if( 0 < userData_.OpenEventDanceID() || 0 < userData_.OpenEventCookID() ) {
			} else {
				uio_UI_.ChangeSpotTag( "btn_event", 4 );
			}
			uio_UI_.Update();
			// Each call creates a fresh button over btn_tool and clears its listeners before
			// wiring the close handler.
			menuOpenButton_ = UIHelper.CreateButton( uio_UI_.CreateSpotObject( "btn_tool", true ) );
			menuOpenButton_.onClick.RemoveAllListeners();
			menuOpenButton_.onClick.AddListener( ()=> {
				StartCoroutine( OnTopMenuClose() );
			});
			InitTopMenu();
			UpdateFriendBadge();
			// Adds the area, order, cooking, friend, message, layout, gacha and, if an event is
			// open, event buttons.
			CreateTopMenuOpenButton();
		}
		//--------------------------------------------------------------------
		IEnumerator OnTopMenuOpen()
		{
			// Opens the tool menu with an animation; no handler is attached while it plays, so
			// extra taps do nothing.
			sound_.PlaySe( Sound.SeID.OPEN_MENU );
			// Removed first so taps during the animation cannot start a second open.
			menuOpenButton_.onClick.RemoveAllListeners();
			InitTopMenu();

			// Tag 1 plays the open animation; the event area is shown only while a dance or cook
			// event is open.
			uio_UI_.ChangeSpotTag( "btn_tool", 1 );
			if( 0 < userData_.OpenEventDanceID() || 0 < userData_.OpenEventCookID() ) {
				uio_UI_.ChangeSpotTag( "event_onoff", 1 );
			} else {
				uio_UI_.ChangeSpotTag( "event_onoff", 0 );
			}
			// The first yield lets the tag change take effect before IsFinishedAnimation is
			// polled.
			yield return null;
			while( !uio_UI_.IsFinishedAnimation( "btn_tool" ) ) {
				yield return null;
			}

			// Tag 2 is the resting open state after the animation.
			uio_UI_.ChangeSpotTag( "btn_tool", 2 );
			yield return null;
			
			
			// Only now, with the menu fully open, does the button get the close handler.
			menuOpenButton_.onClick.AddListener( ()=> {
				StartCoroutine( OnTopMenuClose() );
			});

			CreateTopMenuOpenButton();

			// Set after the buttons exist so UpdateTopMenuSkillEffect and later side switches see
			// an open menu.
			isMenuOpen_ = true;

			UpdateTopMenuSkillEffect();
		}
		//--------------------------------------------------------------------
		void CreateTopMenuOpenButton()
		{
			// The area-switch button shares one spot set: on the shop side bt_chouri shows and
			// bt_back is hidden with tag 4, and the kitchen side swaps them.
			UIOButton chouriButton = UIHelper.CreateUIOButton( uio_UI_.CreateSpotObject( "bt_chouri", false ) );
			// Pointer down and up change the visible spot's tag between 3 and 1 for a pressed
			// look; on the shop side the kitchen-finish badge is also cleared.
			if( isShopSide ) {
				uio_UI_.ChangeSpotTag( "bt_chouri", 0 );
				uio_UI_.ChangeSpotTag( "bt_back", 4 );
				chouriButton.SetPointerFunc( ()=>{ uio_UI_.ChangeSpotTag( "bt_chouri", 3 ); }, ()=>{ uio_UI_.ChangeSpotTag( "bt_chouri", 1 ); } );
				uio_UI_.ChangeSpotTag("onoff_badge_02", 0);
			} else {
				uio_UI_.ChangeSpotTag( "bt_chouri", 4 );
				uio_UI_.ChangeSpotTag( "bt_back", 0 );
				chouriButton.SetPointerFunc( ()=>{ uio_UI_.ChangeSpotTag( "bt_back", 3 ); }, ()=>{ uio_UI_.ChangeSpotTag( "bt_back", 1 ); } );
			}
			// The click is ignored while main_ reports an area move in progress, so a second tap
			// cannot start another switch.
			chouriButton.onClick.AddListener( ()=>{
				// Returning here ignores the tap, not just its sound.
				if( main_.IsAreaMove() ) {
					return;
				}
				sound_.PlaySe( Sound.SeID.OPEN_MENU );
				main_.OnChangeArea();
			} );
			// Every button made here goes into menuButtonObjs_ so OnTopMenuClose, SetShopUI and
			// SetKitchenUI can destroy them together.
			menuButtonObjs_.Add( chouriButton.gameObject );

			UIOButton orderButton = UIHelper.CreateUIOButton( uio_UI_, "bt_order", 3, 1, false );
			orderButton.onClick.AddListener( ()=>{
				main_.OnOrderMenuOpen();
			} );
			menuButtonObjs_.Add( orderButton.gameObject );

			UIOButton cookingButton = UIHelper.CreateUIOButton( uio_UI_, "bt_cooking", 3, 1, false );
			cookingButton.onClick.AddListener( ()=>{
				main_.OnCookMenuOpen();
			} );
			menuButtonObjs_.Add( cookingButton.gameObject );

			UIOButton friendButton = UIHelper.CreateUIOButton( uio_UI_, "bt_friend", 3, 1, false );
			friendButton.onClick.AddListener( ()=>{
				main_.OnFriendOpen();
			} );
			menuButtonObjs_.Add( friendButton.gameObject );

			UIOButton messageButton = UIHelper.CreateUIOButton( uio_UI_, "btn_message", 3, 1, false );
			messageButton.onClick.AddListener( ()=>{
				main_.OnMessageOpen();
			} );
			menuButtonObjs_.Add( messageButton.gameObject );

			UIOButton layoutButton = UIHelper.CreateUIOButton( uio_UI_, "bt_layout", 3, 1, false );
			layoutButton.onClick.AddListener( ()=>{
				main_.OnInteriorShopOpen();
			} );
			menuButtonObjs_.Add( layoutButton.gameObject );

			UIOButton gachaButton = UIHelper.CreateUIOButton( uio_UI_, "btn_gacha", 3, 1, false );
			gachaButton.onClick.AddListener( ()=>{
				main_.OnCardGachaOpen();
			} );
			menuButtonObjs_.Add( gachaButton.gameObject );

			// The event button exists only while a dance or cook event is open; otherwise its spot
			// is hidden with tag 4.
			if( 0 < userData_.OpenEventDanceID() || 0 < userData_.OpenEventCookID() ) {
				uio_UI_.ChangeSpotTag( "btn_event", 0 );
				UIOButton eventButton = UIHelper.CreateUIOButton( uio_UI_, "btn_event", 3, 1, false );
				eventButton.onClick.AddListener( ()=>{
					main_.OnEventDetailOpen();
				} );
				menuButtonObjs_.Add( eventButton.gameObject );
			} else {
				uio_UI_.ChangeSpotTag( "btn_event", 4 );
			}
		}
		//--------------------------------------------------------------------
		IEnumerator OnTopMenuClose()
		{
			// Closes the tool menu: marks it closed, clears the skill marks, destroys the buttons,
			// plays the close animation, then rewires the open handler.
			sound_.PlaySe( Sound.SeID.OPEN_MENU );
			// Cleared before UpdateTopMenuSkillEffect so both skill marks go to 0.
			isMenuOpen_ = false;
			UpdateTopMenuSkillEffect();
			// The menu buttons go away at once, before the close animation plays.
			Util.DestroyGameObjects( menuButtonObjs_ );
			menuOpenButton_.onClick.RemoveAllListeners();

			// Tag 3 plays the close animation; the handler stays removed until it ends.
			uio_UI_.ChangeSpotTag( "btn_tool", 3 );
			yield return null;
			while( !uio_UI_.IsFinishedAnimation( "btn_tool" ) ) {
				yield return null;
			}

			// Tag 0 is the collapsed resting state.
			uio_UI_.ChangeSpotTag( "btn_tool", 0 );
			menuOpenButton_.onClick.AddListener( ()=> {
				StartCoroutine( OnTopMenuOpen() );
			});
		}
		//--------------------------------------------------------------------
		void InitTopMenu()
		{
			// Shows the shop-side or kitchen-side variant of the area switch: kitchen_onoff 0 or
			// 1, with bt_chouri and bt_back visible on opposite sides.
			if( isShopSide ) {
				uio_UI_.ChangeSpotTag( "kitchen_onoff", 0 );
				uio_UI_.ChangeSpotTag( "bt_chouri", 0 );
				uio_UI_.ChangeSpotTag( "bt_back", 4 );
			} else {
				uio_UI_.ChangeSpotTag( "kitchen_onoff", 1 );
				uio_UI_.ChangeSpotTag( "bt_chouri", 4 );
				uio_UI_.ChangeSpotTag( "bt_back", 0 );
			}
		}
		//--------------------------------------------------------------------
		void UpdateTopMenuSkillEffect()
		{
			// Both marks stay 0 unless the menu is open and a skill dance is in effect.
			int shop_effect = 0;
			int kitchen_effect = 0;
			// With the menu closed the marks are switched off even during a dance.
			if ( isMenuOpen_ && userData_.IsEffectedSkillDance()) {
				if (isShopSide) {
					// Shop mark: any quick-cook material the player's level unlocks that has at
					// least one of its kitchens placed in the kitchen area.
					foreach (var e in userData_.skillFactorQuickFoodMaterial) {
						MFoodMaterial.One material = masterData_.mFoodMaterial.Get(e.Key);
						if (material == null) 
							continue;
						// A material above the player's level does not count; for example limit_lv
						// 12 at level 10 is skipped.
						if (userData_.playerLv < material.limit_lv)
							continue;
						// The break leaves only the kitchen loop; the outer loop keeps going, but
						// shop_effect is already 1.
						foreach (var k in material.kitchen_ids) {
							FieldObject ko = kitchenObject.SearchKitchen(k);
							if (ko != null) {
								shop_effect = 1;
								break;
							}
						}
					}
				}
				// Kitchen mark: any food or food-group result bonus with positive exp or exp_rate,
				// checked on either side.
				foreach (var f in userData_.skillFactorAddFoodResult) {
					if (0 < f.Value.exp || 0.0f < f.Value.exp_rate) {
						kitchen_effect = 1;
						break;
					}
				}
				foreach (var f in userData_.skillFactorAddFoodGroupResult) {
					if (0 < f.Value.exp || 0.0f < f.Value.exp_rate) {
						kitchen_effect = 1;
						break;
					}
				}
			}
			// Tag 1 shows a mark and tag 0 hides it.
			uio_UI_.ChangeSpotTag( "skill_onoff_1", shop_effect );
			uio_UI_.ChangeSpotTag( "skill_onoff_2", kitchen_effect );
		}
		//--------------------------------------------------------------------
		IEnumerator OnMainMenuOpen()
		{
			// Opens the main menu with an animation, then creates its buttons, event banner and
			// gift badge.
			sound_.PlaySe(Sound.SeID.OPEN_MENU);

			uio_menu_layer_.gameObject.SetActive(true);

			// Item spots are hidden while the changeover animation plays so they do not show
			// mid-transition.
			foreach (var name in main_menu_spot_names) {
				uio_menu_.ChangeSpotTag(name, 4);
			}

			uio_menu_.ChangeSpotTag("onoff_event", 0);
			uio_menu_.Update();

			// Tag 1 runs the open changeover; the first yield lets it start before completion is
			// polled.
			uio_menu_.ChangeSpotTag("ctl_changeover", 1);
			yield return null;
			while (!uio_menu_.IsFinishedAnimation("ctl_changeover")) {
				yield return null;
			}

			// Spots are shown once the animation has finished.
			foreach (var name in main_menu_spot_names) {
				uio_menu_.ChangeSpotTag(name, 0);
			}

			// The spot_release area closes the menu, and each following button forwards to main_.
			UIOButton closeButton = UIHelper.CreateUIOButton(uio_menu_, "spot_release", 3, 1, true);
			closeButton.onClick.AddListener(() => {
				StartCoroutine(OnMainMenuClose());
			});

			UIOButton missionButton = UIHelper.CreateUIOButton(uio_menu_, "bt_mission", 3, 1, true);
			missionButton.onClick.AddListener( ()=>{
				main_.OnMissionOpen();
			} );

			UIOButton storyButton = UIHelper.CreateUIOButton( uio_menu_, "bt_story", 3, 1, true );
			storyButton.onClick.AddListener( ()=>{
				main_.OnStoryMenuPush();
			} );

			UIOButton charaButton = UIHelper.CreateUIOButton( uio_menu_, "bt_chara", 3, 1, true );
			charaButton.onClick.AddListener( ()=>{
				main_.OnCharaDetail();
			} );

			UIOButton cardButton = UIHelper.CreateUIOButton( uio_menu_, "bt_card", 3, 1, true );
			cardButton.onClick.AddListener( ()=>{
				main_.OnDeckOpen();
			} );

			UIOButton avatarButton = UIHelper.CreateUIOButton( uio_menu_, "bt_avatar", 3, 1, true );
			avatarButton.onClick.AddListener( ()=>{
				main_.OnAvatarOpen();
			} );

			UIOButton optionButton = UIHelper.CreateUIOButton( uio_menu_, "bt_option", 3, 1, true );
			optionButton.onClick.AddListener( ()=>{
				main_.OnOptionOpen();
			} );

			UIOButton giftButton = UIHelper.CreateUIOButton( uio_menu_, "btn_present", 3, 1, true );
			giftButton .onClick.AddListener( ()=>{
				main_.OnGiftOpen();
			} );

			UIOButton noticeButton = UIHelper.CreateUIOButton( uio_menu_, "btn_notice", 3, 1, true );
			noticeButton.onClick.AddListener( ()=>{
				main_.OnNoticeOpen();
			} );

			UIOButton roomVrButton = UIHelper.CreateUIOButton( uio_menu_, "btn_vr", 3, 1, true );
			roomVrButton.onClick.AddListener( ()=>{
				main_.OnRoomVROpen();
			} );

			UIOButton myPageButton = UIHelper.CreateUIOButton( uio_menu_, "btn_mypage", 3, 1, true );
			myPageButton.onClick.AddListener( ()=>{
				main_.OnMypageOpen();
			} );

			// UpdateEventBanner also loads the banner texture; the event button and banner show
			// only when it reports an event.
			if (UpdateEventBanner()) {
				Button eventButton = UIHelper.CreateButton(uio_menu_.CreateSpotObject("onoff_event", true));
				eventButton.onClick.AddListener( ()=>{
					main_.OnEventDetailOpen();
				} );
				uio_menu_.ChangeSpotTag("onoff_event", 1);
			} else {
				uio_menu_.ChangeSpotTag("onoff_event", 0);
			}

			// The gift badge shows the count when above 0 and hides otherwise.
			int gift_num = userData_.giftItemCount;
			if ( 0 < gift_num ) {
				uio_menu_.ChangeSpotTag( "onoff_badge_01", 1 );
				uio_menu_.SetNumber( "num_badge_01", gift_num );
			}
			else {
				uio_menu_.ChangeSpotTag( "onoff_badge_01", 0 );
			}

			// Set last so UpdateUI refreshes the gift badge only on a fully open menu.
			mainMenuOpen_ = true;
		}
		//--------------------------------------------------------------------
		IEnumerator OnMainMenuClose()
		{
			// Closes the main menu: spots hidden, badges off, spot buttons released, then the
			// closing changeover plays before the layer is hidden.
			sound_.PlaySe( Sound.SeID.OPEN_MENU );
			// Cleared first so UpdateUI stops touching the menu's badges during the close.
			mainMenuOpen_ = false;

			foreach (var name in main_menu_spot_names) {
				uio_menu_.ChangeSpotTag(name, 4);
			}

			uio_menu_.ChangeSpotTag("onoff_event", 0);
			uio_menu_.ChangeSpotTag("onoff_badge_01", 0);
			uio_menu_.ChangeSpotTag("onoff_badge_02", 0);
			uio_menu_.Update();
			// The debug menu button is hidden together with the menu.
			menuButton_.SetActive(false);
			uio_menu_.ReleaseSpotArea();
			// Tag 3 plays the closing changeover.
			uio_menu_.ChangeSpotTag("ctl_changeover", 3);
			yield return null;
			while (!uio_menu_.IsFinishedAnimation("ctl_changeover")) {
				yield return null;
			}
			// The layer is hidden only after the animation finishes, so the whole close is seen.
			uio_menu_layer_.gameObject.SetActive(false);
		}
		//--------------------------------------------------------------------

		public void UpdateUI()
		{
			// Refreshes level, exp, money and coin numbers in the main menu, the gift badge while
			// the menu is open, the status window and the dance gauge; needs LoadUI to have run.
			int nowExp = userData_.playerExp;
			int nextExp = userData_.PlayerNextFullExp();
			float per100 = 0f;
			if( 0 < nextExp ) {
				per100 = 100f * nowExp / nextExp;
			}

			uio_menu_.SetNumber( "num_level", userData_.playerLv );
			uio_menu_.SetNumber( "num_ex", nowExp );
			uio_menu_.SetNumber( "num_ex_max", nextExp );
			uio_menu_.SetNumber( "num_money", userData_.money );
			uio_menu_.SetNumber( "num_dia", userData_.coin );

			// The gift badge is updated only while the main menu is open.
			if (mainMenuOpen_) {
				int gift_num = userData_.giftItem.Count;
				if ( 0 < gift_num ) {

					uio_menu_.ChangeSpotTag( "onoff_badge_01", 1 );
					uio_menu_.SetNumber( "num_badge_01", gift_num );
				}
				else {
					uio_menu_.ChangeSpotTag( "onoff_badge_01", 0 );
				}
				uio_menu_.ChangeSpotTag( "onoff_badge_02", 0 );
			}

			// Numbers set above appear only after this Update.
			uio_menu_.Update();

			// statusWindow_ must exist, so this cannot run before LoadUI or after ReleaseUI.
			statusWindow_.Update();
			UpdateDanceGauge();
		}

		//--------------------------------------------------------------------

		public void UpdateMoney()
		{
			// Money and coin only, both in the main menu and in the status window.
			uio_menu_.SetNumber( "num_money", userData_.money );
			uio_menu_.SetNumber( "num_dia", userData_.coin );
			statusWindow_.UpdateMoney();
		}

		//--------------------------------------------------------------------

		private void OnStoryJump( int chara_id )
		{
			// Story buttons in the status window pass chara ids 1 to 3.
			main_.OnStoryOpen( chara_id );
		}

		public void SetStatusWindowActive( bool isActive )
		{
			statusWindow_.SetActive( isActive );
		}

		#endregion

		#region Order

		//--------------------------------------------------------------------
		private void UpdateOrderBadge()
		{
			// uio_UI_ is null after ReleaseUI, and Drive can still run until the callbacks stop.
			if( uio_UI_ == null ) {
				return;
			}

			// Counts over orders that exist and whose client is seated and waiting.
			int count = 0;
			foreach( ClientOrder.Order order in userData_.clientOrder.orders ) {
				// Empty order slots are skipped.
				if( !order.isExist ) {
					continue;
				}
				// A client still walking in or leaving does not count.
				if( !IsExistClient( order.slot ) ) {
					continue;
				}
				foreach( ClientOrder.OrderItem item in order.orders ) {
					bool flag = true;
					// An order is complete when the player holds enough of each of its first four
					// items; for example, order_num 2 with only 1 held makes flag false.
					for( int j = 0; j < 4 && j < order.orders.Count; j++ ) {
						ClientOrder.OrderItem o = order.orders[ j ];
						if( userData_.HaveFoodNum( o.food_id ) < o.order_num ) {
							flag = false;
							break;
						}
					}
					if( flag ) {
						// 料理完成！
						++count;
					}
				}
			}

			// The badge is touched only when the count changes, which keeps the per-frame cost
			// down.
			if( lastOrderCount != count ) {
				lastOrderCount = count;
				if( 0 < count ) {
					uio_UI_.ChangeSpotTag( "onoff_badge_01", 1 );
					uio_UI_.SetNumber( "num_badge_01", count, 99 );
				} else {
					uio_UI_.ChangeSpotTag( "onoff_badge_01", 0 );
				}
				uio_UI_.Update();
			}
		}

		//--------------------------------------------------------------------
		public void UpdateCookBadge()
		{
			// Recounts recipes the player can make now and shows the total on badge 04.
			if( uio_UI_ == null ) {
				return;
			}

			// 料理作成可能レシピ数
			int count = 0;
			// Walks every food in master data.
			foreach( KeyValuePair<int, MFood.One> pair in masterData_.mFood.dict ) {
				int food_id = pair.Value.food_id;
				// Looks the same row up again by its food_id.
				MFood.One mFood = masterData_.mFood.Get( food_id );
				// レシピ開放チェック
				if( userData_.extendRecipe.Contains( food_id ) ) {
					// 開放済みの場合はチェックしない
				} else {
					// レベル条件が無いか足りない場合はレシピ作成出来ないので飛ばす
					if( mFood.limit_lv <= 0 || userData_.playerLv < mFood.limit_lv ) {
						// A locked recipe needs a positive limit_lv no higher than the player
						// level; limit_lv 0 is never made through this path.
						continue;
					}
					// With a parent food set, that food must have reached parent_lv; for example
					// parent_lv 3 with the parent at level 2 is skipped.
					if( 0 < mFood.parent && userData_.FoodLv( mFood.parent ) < mFood.parent_lv ) {
						continue;
					}
				}

				// 素材が足りていれば作成可能
				if( userData_.IsEnoughCreateFoodMaterial( food_id ) ) {
					// Counted only if the materials on hand are enough.
					++count;
				}
			}
			// Badge 04 shows the count when above 0 and is hidden otherwise.
			if( 0 < count ) {
				uio_UI_.ChangeSpotTag( "onoff_badge_04", 1 );
				uio_UI_.SetNumber( "num00000", count, 99 );
			} else {
				uio_UI_.ChangeSpotTag( "onoff_badge_04", 0 );
			}
			uio_UI_.Update();
		}
		//--------------------------------------------------------------------
		private void UpdateFriendBadge()
		{
			uio_UI_.ChangeSpotTag( "onoff_badge_03", 0 );
		}
		//--------------------------------------------------------------------
		private void CreateClientIconList()
		{
			// The list's box comes from the area_order spot, and its spacing and padding from
			// where the first two sample icon spots sit.
			UIOSpot area_order_spot = uio_UI_.FindSpot( "area_order" );
			UIOSpot spot_order_1 = uio_UI_.FindSpot( "spot_order_01" );
			UIOSpot spot_order_2 = uio_UI_.FindSpot( "spot_order_02" );

			// The scroll is sized to the area spot and placed at its position, with y negated.
			clientWaitScroll_ = new SavingScrollObject( uio_UI_layer_, area_order_spot.m_width, area_order_spot.m_height );
			clientWaitScroll_.Position( area_order_spot.m_x, -area_order_spot.m_y );
			clientWaitScroll_.MovementType( ScrollRect.MovementType.Clamped );
			clientWaitScroll_.NormalizedPosition( 0f );
			// Spacing is the gap between the first spot's right edge and the second spot's left;
			// for example x 110, width 80 and x 200 give 10.
			int spacing = spot_order_2.m_x - ( spot_order_1.m_x + spot_order_1.m_width );
			clientWaitScroll_.Spacing( spacing );
			// Padding is the first spot's offset inside the area, used on both sides; area x 100
			// and spot x 110 give 10.
			int px = spot_order_1.m_x - area_order_spot.m_x;
			int py = spot_order_1.m_y - area_order_spot.m_y;
			clientWaitScroll_.Padding( px, px, py, py );

			// A wait icon is loaded for every client in master data, not only current ones, so
			// UpdateClientIcon can look up any client id.
			foreach( KeyValuePair<int, MClient.One> mc in masterData_.mClient.dict ) {
				int client_id = mc.Value.client_id;
				clientWaitIcons_[ client_id ] = materialData_.GetClientWaitIcon( client_id );
			}
			// Orders from other users share one common icon.
			clientUserWaitIcon_ = materialData_.GetCommonIcon(
				masterData_.mUtility.client_wait_icon_user
			);

			Dictionary<string,byte[]> archive = uio_UI_archive_.archive;
			Texture[] textures = uio_UI_archive_.textures;
			string filename = "order_icon.uio";
			// Eight recycled views; the scroll maps any number of data rows onto them through
			// UpdateClientIcon.
			for( int i=0; i<8; i++ ) {
				// ダミー
				GameObject dummy = new GameObject();
				RectTransform dummyRect = dummy.AddComponent<RectTransform>();
				dummy.name = (i + 1).ToString();

				// Each view is a UIO loaded into its own empty RectTransform holder named 1 to 8.
				UIOHelper icon = UIOHelper.LoadBinary( filename, archive[filename], uiCanvasScaler_, dummyRect, uioPrefab_ );
				icon.Setup( textures );
				icon.SetScrollPosition( 720f );
				// The holder takes the icon's size so the scroll can lay it out.
				dummyRect.sizeDelta = new Vector2( icon.m_width, icon.m_height );
				Button button = UIHelper.CreateButton( icon.CreateSpotObject( "spot_icon", true ) );

				// The scroll calls UpdateClientIcon with the view index and the row index whenever
				// it needs a view filled.
				clientWaitScroll_.AddObject( dummy, icon.m_width, icon.m_height, UpdateClientIcon );
				clientWaitUIOs_.Add( icon );
				clientWaitButtons_.Add( button );
			}
			// Starts with no rows; UpdateClientIconList resizes it as clients sit.
			clientWaitScroll_.ObjectCommit( 0 );
		}

		//--------------------------------------------------------------------
		public void UpdateClientIconList()
		{
			// During the tutorial the list is not maintained.
			if (userData_.isTutorial)
				return ;

			// Rebuilds the sorted list of waiting slots every frame.
			ClientAvatarSitSlotList();
			int count = clientAvatarSitSlotList_.Count;
			// Resizes only when the number of waiting clients changes; lastClientCount_ starts at
			// 0, so the first client triggers it.
			if( lastClientCount_ != count ) {
				clientWaitScroll_.Resize( count, 0f );
				lastClientCount_ = count;
			}
		}

		//--------------------------------------------------------------------
		private void UpdateClientIcon( int index, int count )
		{
			// index picks one of the eight recycled views; count is the row in the sorted slot
			// list.
			int slot = clientAvatarSitSlotList_[ count ];
			ClientOrder.Order order = userData_.clientOrder.GetOrder( slot );
			UIOHelper uio = clientWaitUIOs_[ index ];
			Button button = clientWaitButtons_[ index ];

			// アイコン表示
			if( 0 < order.user_id ) {
				// A user order takes the shared user icon; any other order uses its client's icon.
				uio.SetTexture( "dummy_icon", clientUserWaitIcon_ );
			} else {
				uio.SetTexture( "dummy_icon", clientWaitIcons_[order.client_id] );
			}

			// 料理完成中状態
			bool finished = true;
			// Same completeness test as the order badge: the first four items must all be held in
			// the ordered amounts.
			for( int j = 0; j < 4 && j < order.orders.Count; j++ ) {
				ClientOrder.OrderItem o = order.orders[ j ];
				if( userData_.HaveFoodNum( o.food_id ) < o.order_num ) {
					finished = false;
					break;
				}
			}
			// Shows the check mark when the order can be served now.
			uio.ChangeSpotTag( "onoff_check", finished );

			// タッチ処理
			button.onClick.RemoveAllListeners();
			// Old listeners are cleared because views are reused; a new one is added only for a
			// client that is still waiting.
			if( IsExistClient( order.slot ) ) {
				button.onClick.AddListener( ()=>{
					main_.OnOrderMenuOpen( order.slot );
				});
			}
		}

		//--------------------------------------------------------------------
		private void ReleaseClientIcon()
		{
			// Releases the scroll, the eight UIOs and their buttons, then the user icon and every
			// client wait icon.
			SavingScrollObject.Release( ref clientWaitScroll_ );

			UIOHelper.Release( clientWaitUIOs_ );
			clientWaitButtons_.Clear();

			// The user icon is released once and its field nulled, so a second call skips it.
			if( null != clientUserWaitIcon_ ) {
				materialData_.ReleaseCommonIcon(
					masterData_.mUtility.client_wait_icon_user
				);
				clientUserWaitIcon_ = null;
			}

			foreach( KeyValuePair<int, UnityEngine.Texture> pair in clientWaitIcons_ ) {
				materialData_.ReleaseClientWaitIcon( pair.Key );
			}
			clientWaitIcons_.Clear();
		}

		#endregion

		#region Finish Kitchen Icon List
		//--------------------------------------------------------------------
		private void CreateFinishKitchenIcon()
		{
			// An icon is loaded for every kitchen in master data so any kitchen id can be shown.
			foreach( KeyValuePair<int, MKitchen.One> pair in masterData_.mKitchen.dict ) {
				int kitchen_id = pair.Value.kitchen_id;
				kitchenIconTextures_[ kitchen_id ] = materialData_.GetKitchenIcon( kitchen_id );
			}

			// Uses the same spots as the client list, so both scrolls take the same screen area;
			// SetShopUI and SetKitchenUI show one at a time.
			UIOSpot area_spot = uio_UI_.FindSpot( "area_order" );
			UIOSpot spot_order_1 = uio_UI_.FindSpot( "spot_order_01" );
			UIOSpot spot_order_2 = uio_UI_.FindSpot( "spot_order_02" );

			// Geometry is worked out the same way as in CreateClientIconList.
			kitchenScrollObj_ = new SavingScrollObject( uio_UI_layer_, area_spot.m_width, area_spot.m_height );
			kitchenScrollObj_.Position( area_spot.m_x, -area_spot.m_y );
			kitchenScrollObj_.MovementType( ScrollRect.MovementType.Clamped );
			kitchenScrollObj_.NormalizedPosition( 0f );
			int spacing = spot_order_2.m_x - ( spot_order_1.m_x + spot_order_1.m_width );
			kitchenScrollObj_.Spacing( spacing );
			int px = spot_order_1.m_x - area_spot.m_x;
			int py = spot_order_1.m_y - area_spot.m_y;
			kitchenScrollObj_.Padding( px, px, py, py );

			Dictionary<string,byte[]> archive = uio_UI_archive_.archive;
			Texture[] textures = uio_UI_archive_.textures;
			string filename = "kitchen_icon.uio";
			// Eight recycled views, as in the client list.
			for( int i=0; i<8; i++ ) {
				// ダミー
				GameObject dummy = new GameObject();
				RectTransform dummyRect = dummy.AddComponent<RectTransform>();
				dummy.name = (i + 1).ToString();

				UIOHelper icon = UIOHelper.LoadBinary( filename, archive[filename], uiCanvasScaler_, dummyRect, uioPrefab_ );
				icon.Setup( textures );
				icon.SetScrollPosition( 720f );
				dummyRect.sizeDelta = new Vector2( icon.m_width, icon.m_height );

				// UpdateKitchnIcon fills a view from the row index into kitchenFinishDict_.
				kitchenScrollObj_.AddObject( dummy, icon.m_width, icon.m_height, UpdateKitchnIcon );
				kitchenIconUIOs_.Add( icon );

				Button button = UIHelper.CreateButton( icon.CreateSpotObject( "spot_icon", true ) );
				kitchenIconButtons_.Add( button );
			}
			// Starts with however many kitchens are already cooking.
			kitchenScrollObj_.ObjectCommit( kitchenFinishDict_.Count );
		}

		//--------------------------------------------------------------------
		private void UpdateKitchnIcon( int index, int count )
		{
			// index selects the recycled view; count is the row in kitchenFinishDict_.
			UIOHelper uio = kitchenIconUIOs_[ index ];

			Button button = kitchenIconButtons_[ index ];

			// Rows follow the dictionary's enumeration order.
			var pair = kitchenFinishDict_.ElementAt( count );
			int kitchen_id = pair.Key;
			int finish = pair.Value.finish;
			int all = pair.Value.all;

			uio.SetTexture( "dummy_icon", kitchenIconTextures_[ kitchen_id ] );
			// All done shows tag 1; some done shows tag 2 with the finished count; none done shows
			// tag 0; for example finish 2 of 3 gives tag 2 showing 2.
			if( all <= finish ) {
				uio.ChangeSpotTag( "onoff_check", 1 );
			} else if( 0 < finish ) {
				uio.ChangeSpotTag( "onoff_check", 2 );
				uio.SetNumber( "num_notice", finish );
			} else {
				uio.ChangeSpotTag( "onoff_check", 0 );
			}
			
			// タッチ処理
			button.onClick.RemoveAllListeners();
			// Listeners are reset because the view is reused; a tap moves to that kitchen.
			button.onClick.AddListener( ()=>{
				main_.OnKitchenMove( kitchen_id );
			});
		}
		//--------------------------------------------------------------------
		private void UpdateKitchenFinishIcon()
		{
			// Nothing to do before CreateFinishKitchenIcon or after release.
			if( kitchenScrollObj_ == null ) {
				return;
			}

			// The scroll is hidden on the kitchen side, and then neither the list nor badge 02 is
			// touched.
			if( !kitchenScrollObj_.gameObject.activeInHierarchy ) {
				return;
			}

			// Used to tell whether the number of rows changed.
			int beforeCount = kitchenFinishDict_.Count;
			int totalFinish = 0;

			foreach( KeyValuePair<int, KitchenItem> kitchen in userData_.kitchenItem ) {
				KitchenItem kitchenItem = kitchen.Value;
				int createMax = 0;
				int finishMax = 0;
				foreach( CookItem item in kitchenItem.cookItem ) {
					// Only entries with item_id above 0 are cooking slots; finished ones also go
					// into the shop-side total.
					if( 0 < item.item_id ) {
						++createMax;
						if( item.finished ) {
							++finishMax;
							++totalFinish;
						}
					}
				}
				// A kitchen with slots in use is written with its current counts; one with none is
				// removed from the list.
				if( 0 < createMax ) {
					kitchenFinishDict_[ kitchenItem.kitchen_id ] = new KitchenItemPair( finishMax, createMax );
				} else if( kitchenFinishDict_.ContainsKey( kitchenItem.kitchen_id ) ) {
					kitchenFinishDict_.Remove( kitchenItem.kitchen_id );
				}
			}

			// The scroll is recommitted only when rows were added or removed.
			if( beforeCount != kitchenFinishDict_.Count ) {
				kitchenScrollObj_.ObjectCommit( kitchenFinishDict_.Count );
			}

			// Badge 02 shows the total finished dishes on the shop side and is hidden on the
			// kitchen side or when there are none.
			if( isShopSide && 0 < totalFinish ) {
				uio_UI_.ChangeSpotTag( "onoff_badge_02", 1 );
				uio_UI_.SetNumber( "num_badge_02", totalFinish );
			} else {
				uio_UI_.ChangeSpotTag( "onoff_badge_02", 0 );
			}
		}

		//--------------------------------------------------------------------
		class KitchenItemPair
		{
			/// <summary>
			/// Holds finished and total counts for one kitchen's row.
			/// </summary>
			public KitchenItemPair( int _finish, int _all )
			{
				finish = _finish;
				all = _all;
			}
			public int finish { get; private set; }
			public int all { get; private set; }
		}

		//--------------------------------------------------------------------
		private void ReleaseKitchenIcon()
		{
			// Releases the scroll, its UIOs and every kitchen icon, and clears the rows.
			SavingScrollObject.Release( ref kitchenScrollObj_ );

			UIOHelper.Release( kitchenIconUIOs_ );

			foreach( KeyValuePair<int, UnityEngine.Texture> pair in kitchenIconTextures_ ) {
				materialData_.ReleaseKitchenIcon( pair.Key );
			}
			kitchenIconTextures_.Clear();
			kitchenFinishDict_.Clear();
		}

		#endregion

		#region Event

		//--------------------------------------------------------------------

		private bool UpdateEventBanner()
		{
			// Priority order: open dance event, open cook event, trade dance event, trade cook
			// event; the first id above 0 decides the banner.
			int[] events = new int[] {
				userData_.OpenEventDanceID(),
				userData_.OpenEventCookID(),
				userData_.TradeEventDanceID(),
				userData_.TradeEventCookID()
			};
			// For example ids 0, 7, 3, 0 pick event 7.
			foreach (int id in events) {
				if (0 < id) {
					// The banner is reloaded only when the chosen id differs from the one held,
					// and the old one is released after the new one is set.
					if (eventDanceBanner_ != id) {
						var banner = materialData_.GetEventBanner(id);
						uio_menu_.SetTexture("img00018", banner);
						if ( 0 < eventDanceBanner_ ) {
							materialData_.ReleaseEventBanner(eventDanceBanner_);
						}
						eventDanceBanner_ = id;
					}
					// Any banner held in eventCookBanner_ is released; only eventDanceBanner_
					// holds the shown one.
					if ( 0 < eventCookBanner_ ) {
						materialData_.ReleaseEventBanner(eventCookBanner_);
						eventCookBanner_ = 0;
					}
					return true;
				}
			}

			// No event: every held banner is released and the caller hides the event area.
			ReleaseEventBanner();
			return false;
		}

		private void ReleaseEventBanner()
		{
			// Each held banner is released once and its id reset to 0.
			if ( 0 < eventDanceBanner_ ) {
				materialData_.ReleaseEventBanner(eventDanceBanner_);
				eventDanceBanner_ = 0;
			}
			if ( 0 < eventCookBanner_ ) {
				materialData_.ReleaseEventBanner(eventCookBanner_);
				eventCookBanner_ = 0;
			}
		}

		#endregion

		#region Cook


		//--------------------------------------------------------------------
		// ----------------------------------------
		//  キッチン更新
		// ----------------------------------------
		/// <summary>
		/// Updates the kitchen.
		/// </summary>
		private void UpdateKitchen()
		{
			// Seconds from Util.DateTimeSecond, compared with each item's finish_time.
			long time = Util.DateTimeSecond();

			// iOS の List<>.ForEach時クラッシュ対応
			List<KeyValuePair<int,KitchenItem>> kitchenList = new List<KeyValuePair<int,KitchenItem>>( userData_.kitchenItem );
			// Iterates a copy of the entries because CreateCookFinishedItem and OnChangeKitchen
			// run inside the loop.
			foreach( KeyValuePair<int, KitchenItem> kitchen in kitchenList ) {
				int createMax = 0;
				foreach( CookItem item in kitchen.Value.cookItem ) {
					// An unfinished item whose finish_time is already past becomes finished; for
					// example finish_time 100 at time 101 flips it, while at time 100 it is still
					// counted as cooking.
					if( ! item.finished ) {
						if( item.finish_time < time ) {
							item.finished = true;
							// The first dish on a kitchen sets the chime flag.
							if( CreateCookFinishedItem( kitchen.Key, item.item_id ) ) {
								// お皿にあたる
								isWaitKitchenChime_ = true;
							}
						} else {
							++createMax;
						}
					}
				}
				// A kitchen with nothing left cooking gets the stop animation; OnChangeKitchen
				// does not replay it if it is already playing.
				if( 0 == createMax ) {
					OnChangeKitchen( kitchen.Key, false );
				}
			}

			// The flag is cleared once main_ reports isActClient.
			if( isWaitKitchenChime_ && main_.isActClient ) {
				isWaitKitchenChime_ = false;
			}
		}

		public void OnChangeKitchen( int kitchen_id, bool isCook )
		{
			// Nothing happens while the kitchen area is inactive.
			if( !kitchenObject.gameObject.activeInHierarchy ) {
				return;
			}

			// A kitchen id with no placed object, or one whose object is not loaded, is ignored.
			FieldObject kitchen = kitchenObject.SearchKitchen( kitchen_id );
			if( null == kitchen || null == kitchen.obj ) {
				return;
			}

			// The cooking sound plays only when main is active and cooking starts, never on stop.
			if( main_.IsActiveMain && isCook ) {
				MKitchen.One mKitchen = masterData_.mKitchen.Get( kitchen_id );
				if( null != mKitchen ) {
					sound_.PlaySe( mKitchen.create_se );
				}
			}

			// Animator state names are "cook" and "stop".
			string condition = isCook ? "cook" : "stop";
			// 半端なエフェクトとなっていれば停止する
			foreach( Transform trans1 in kitchen.obj.transform ) {
				foreach( Transform trans2 in trans1 ) {
					Animator anim = trans2.GetComponent<Animator>();
					if( null == anim ) {
						continue;
					}
					if( null != anim.runtimeAnimatorController ) {
						// The state is restarted from time 0 only if it is not already playing, so
						// the stop call UpdateKitchen makes every frame does not keep resetting
						// it.
						if( !anim.GetCurrentAnimatorStateInfo( 0 ).IsName( condition ) ) {
							anim.Play( condition, 0, 0.0f );
						}
					}
				}
			}
		}

		public void OnAllCookStop()
		{
			// Main can be left before the field is loaded (a session-out at its first operations).
			if (null == kitchenObject || !kitchenObject.gameObject.activeInHierarchy) {
				return;
			}

			// Plays "stop" on every placed kitchen's animators without checking their current
			// state.
			foreach( var kitchen in kitchenObject.objectLand ) {
				if( kitchen.kitchen_id <= 0 ) {
					continue;
				}
				if( null == kitchen.obj ) {
					continue;
				}
				// 半端なエフェクトとなっていれば停止する
				foreach( Transform trans1 in kitchen.obj.transform ) {
					foreach( Transform trans2 in trans1 ) {
						Animator anim = trans2.GetComponent<Animator>();
						if( null == anim ) {
							continue;
						}
						if( null == anim.runtimeAnimatorController ) {
							continue;
						}
						// Skipped for animators without a controller, which cannot play a state.
						anim.Play( "stop" );
					}
				}
			}
		}

		/// <summary>
		/// キッチン用料理完成アイテムを生成する
		/// </summary>
		/// <param name="kitchen_id">Kitchen_id.</param>
		/// <param name="food_material_id">Food_material_id.</param>
		private bool CreateCookFinishedItem( int kitchen_id, int food_material_id )
		{
			// Builds a tappable dish icon from the cooked_item prefab and files it under its
			// kitchen in finishedIcon_.
			GameObject item = Util.InstantiateGameObject( cooked_item );
			GameObject imageObj = item.transform.Find( "Image" ).gameObject;
			// The "Kitchen" tag is what Tutorial_IsTouchKitchen checks for when a raycast hits an
			// icon.
			imageObj.tag = "Kitchen";

			Image image = imageObj.GetComponent<Image>();
			// GetFoodAfterIcon already falls back to the default sprite; defaultSprite_ is a
			// second fallback.
			Sprite foodIcon = GetFoodAfterIcon( food_material_id );
			if( null == foodIcon ) {
				foodIcon = defaultSprite_;
			}
			image.sprite = foodIcon;

			// FieldItem carries the kitchen id so a raycast hit can be matched to its kitchen.
			FieldItem fieldItem = imageObj.AddComponent<FieldItem>();
			fieldItem.itemID = kitchen_id;

			// タップ処理を追加
			EventTrigger trigger = imageObj.AddComponent<EventTrigger>();
			// Press and release go to main_, which gets the kitchen id on release.
			EventTrigger.Entry entry1 = new EventTrigger.Entry();
			entry1.eventID = EventTriggerType.PointerDown;
			entry1.callback.AddListener( (eventData) =>
				{
					main_.OnCreatedFoodTouchDown();
				} );
			trigger.triggers.Add( entry1 );
			EventTrigger.Entry entry2 = new EventTrigger.Entry();
			entry2.eventID = EventTriggerType.PointerUp;
			entry2.callback.AddListener( (eventData) =>
				{
					main_.OnCreatedFoodTouchUp( kitchen_id );
				} );
			trigger.triggers.Add( entry2 );


			RectTransform rectTransform = item.GetComponent<RectTransform>();
			// Parented under the finished-cook layer of the emotion canvas.
			rectTransform.SetParent( finishedCookLayer_ );
			// Scale is reset after SetParent because by default Unity keeps world scale when
			// changing parents.
			rectTransform.localScale = new Vector3( 1, 1, 1 );

			// The group and its kitchen lookup are created on the first dish for a kitchen.
			if( !finishedIcon_.ContainsKey( kitchen_id ) ) {
				finishedIcon_[ kitchen_id ] = new CookFinishedIcon( kitchen_id );
			}
			finishedIcon_[kitchen_id].icon.Add( new IconPair( food_material_id, item ) );


			// True only for the first icon on this kitchen, which is when UpdateKitchen raises the
			// chime flag.
			return (1 == finishedIcon_[kitchen_id].icon.Count);
		}

		//--------------------------------------------------------------------
		class IconPair
		{
			/// <summary>
			/// Dish icon object paired with the food material it shows.
			/// </summary>
			public GameObject	obj;

			public IconPair( int _food_id, GameObject _obj )
			{
				food_id = _food_id;
				obj = _obj;
			}

			public int food_id
			{
				get;
				private set;
			}
		}

		//--------------------------------------------------------------------
		class CookFinishedIcon
		{
			/// <summary>
			/// Kitchen id whose placed object this group follows.
			/// </summary>
			private int				kitchen_id_;
			public CookFinishedIcon( int kitchen_id )
			{
				kitchen_id_ = kitchen_id;
				icon = new List<IconPair>();
				// Looks up the kitchen's placed object right away; it is null when the kitchen is
				// not placed.
				KitchenUpdate();
			}
			public FieldObject baseObj
			{
				get;
				private set;
			}
			public List<IconPair> icon
			{
				get;
				private set;
			}
			public void KitchenUpdate()
			{
				// The kitchen area can be deleted and reloaded on area switch, so the lookup is
				// repeated each frame by UpdateFinishedIcon.
				baseObj = MainField.Get().kitchenObject.SearchKitchen( kitchen_id_ );
			}
		}
		//--------------------------------------------------------------------
		private void UpdateFinishedIcon()
		{
			// Places each kitchen's dish icons over that kitchen on screen, or hides them when the
			// kitchen is not loaded.
			foreach( KeyValuePair<int,CookFinishedIcon> pair in finishedIcon_ ) {
				// 存在しない場合とキッチンがない場合は表示しない

				CookFinishedIcon finishedIcon = pair.Value;
				// Refreshes the kitchen reference first.
				finishedIcon.KitchenUpdate();

				// No placed kitchen, or one not loaded: icons are hidden but kept.
				if( null == finishedIcon.baseObj || null == finishedIcon.baseObj.obj ) {
					for( int j = 0; j < finishedIcon.icon.Count; j++ ) {
						IconPair icon = finishedIcon.icon[ j ];
						icon.obj.SetActive( false );
					}
				} else {
					// キッチン位置取得
					Vector3 pos = finishedIcon.baseObj.obj.transform.position;
					// Anchored at the centre of the kitchen's footprint; a kitchen at x 4, z 6
					// with size 2 by 2 is centred at x 5, z 7.
					pos.x += finishedIcon.baseObj.size_x / 2.0f;
					pos.z += finishedIcon.baseObj.size_z / 2.0f;
					for( int index = 0; index < finishedIcon.icon.Count; index++ ) {
						IconPair icon = finishedIcon.icon[ index ];
						icon.obj.SetActive( true );
						Transform t = icon.obj.transform;
						// The second icon adds (0.2, 0.4, 0), putting it at x 5.2, height 0.4, z 7
						// before projection onto the emotion canvas.
						t.position =  FieldPosition( pos + finishedIconAdd[index%9] );
						// Scales with the camera's orthographic zoom, at 0.8 of the base scale.
						t.localScale =  Util.ScreenOrthoScaleVector() * 0.8f;
					}
				}
			}
		}

		//--------------------------------------------------------------------
		public Vector3 FieldPosition( Vector3 worldPos ) {
			// Maps a world point seen by the main camera onto the emotion canvas; staff and
			// clients receive this as their balloon position function.
			return Util.WorldToCanvas3D( worldPos, mainCamera_, emotionCamera_, emotionCanvasRect_ );
		}

		//--------------------------------------------------------------------
		public bool ReleaseFinishedItem( int kitchen_id )
		{
			// Collects one finished dish from a kitchen: grants the food, exp and money, plays
			// effects, removes the last icon and refreshes UI; returns whether a dish was taken.
			if( !finishedIcon_.ContainsKey( kitchen_id ) ) {
				return false;
			}

			CookFinishedIcon finishedIcon = finishedIcon_[kitchen_id];
			// False when no icons are left.
			if( finishedIcon.icon.Count == 0 ) {
				// 料理がすでに無い
				return false;
			}

			// A kitchen missing from user data gives false.
			if( userData_.kitchenItem.ContainsKey( kitchen_id ) ) {
				List<CookItem> cookItem = userData_.kitchenItem[ kitchen_id ].cookItem;
				// Scans from the end, so the most recently listed finished item is taken first.
				for( int j = cookItem.Count - 1; 0 <= j; j-- ) {
					if( cookItem[ j ].finished ) {
						// Taking the food material, its exp and its money all happen before the
						// item is removed.
						userData_.GetFoodMaterial( cookItem[ j ].item_id );
						MFoodMaterial.One mMaterial = masterData_.mFoodMaterial.Get( cookItem[ j ].item_id );
						// 経験値取得
						userData_.AddPlayerExp( mMaterial.exp );

						userData_.AddMoney( mMaterial.money );

						// The cook item and the last icon are removed as a pair; items and icons
						// are matched by order, not identity, so items [A, B] with icons [a, b]
						// take B and b.
						cookItem.RemoveAt( j );
						// kokoo is the index of the last icon.
						int kokoo = finishedIcon.icon.Count - 1;
						IconPair icon = finishedIcon.icon[ kokoo ];
						Vector3 createdPos = icon.obj.transform.position;

						// 経験値エフェクト追加
						if( 0 < mMaterial.exp ) {
							GetExpEffect( createdPos );
						}

						// Effects start from the icon's position before it is destroyed.
						GetFoodEffect(
							createdPos,
							GetFoodAfterIcon( icon.food_id )
						);

						Util.DestroyGameObject( icon.obj );
						finishedIcon.icon.RemoveAt( kokoo );

						sound_.PlaySe( Sound.SeID.KITCHEN_TAP );
						// Money, exp and the cook badge can change, so both are refreshed.
						UpdateUI();
						UpdateCookBadge();
						return true;
					}
				}
			}

			// No finished item in this kitchen.
			return false;
		}

		//--------------------------------------------------------------------
		public void ResetKitchenFood()
		{
			// Destroys every dish icon, drops the groups and stops all cooking animations.
			foreach( KeyValuePair<int,CookFinishedIcon> pair in finishedIcon_ ) {
				foreach( IconPair icon in pair.Value.icon ) {
					Util.DestroyGameObject( icon.obj );
				}
			}
			finishedIcon_.Clear();

			// Leaves the kitchens showing the stop state.
			OnAllCookStop();
		}

		#endregion

		#region Staff

		//--------------------------------------------------------------------

		public void CreateStatusMap()
		{
			// Sized from the shop's area setting; the map is replaced, not updated.
			int width = shopObject.areaSetting.size_x;
			int length = shopObject.areaSetting.size_z;
			statusMap_ = new AreaStatusMap();
			statusMap_.Init( width, length );

			// エリア内から移動可能なエリアを探索
			for( int j = 0; j < length; j++ ) {
				for( int k = 0; k < width; k++ ) {
					// statusMapLand is indexed [z, x] while Write takes (x, z); any cell that is
					// neither EMPTY nor THROUGH is written with 9099.
					byte land = shopObject.statusMapLand[ j, k ];
					if( MInteriorFigureType.Type.EMPTY != land &&
						MInteriorFigureType.Type.THROUGH != land ) {
						// 移動箇所
						// y => Z, x => X
						statusMap_.Write( k, j, 9099 );
					}
				}
			}
			// The entrance cell is always written too.
			statusMap_.Write( shopObject.enterX, shopObject.enterZ, 9099 );

			// The new map is pushed to the player and every staff member; clients receive it when
			// they are seated.
			if( playerCtrl_ != null ) {
				playerCtrl_.script.SetStatusMap( statusMap_ );
			}
			foreach( KeyValuePair<int, AvatarCharaControl> pair in staffCtrl_ ) {
				pair.Value.script.SetStatusMap( statusMap_ );
			}
		}

		public IEnumerator CreateStaff()
		{
			// Staff start from cells reachable from one random point in the area.
			Vector3 basePos = shopObject.areaSetting.SearchRandomPositionOne().ToVector3D();
			// Coordinates are floored to whole cells before the search.
			List<int[]> movable_pos_list = statusMap_.SearchMovablePosition( Util.Floor( basePos.x ), Util.Floor( basePos.z ) );
			int[] index_list = new int[ movable_pos_list.Count ];
			for( int i = 0; i < index_list.Length; i++ ) {
				index_list[ i ] = i;
			}
			// Ordering by fresh GUIDs shuffles the cell indices, so staff land on random cells in
			// random order.
			index_list = index_list.OrderBy( i => System.Guid.NewGuid() ).ToArray();

			int count = 0;
			List<MChara.One> charaList = masterData_.mChara.GetStaffWithoutTargetList();
			foreach( MChara.One chara in charaList ) {
				// Kitchen staff are skipped; CreateKitchenStaff handles them.
				if( MChara.StaffType.KITCHEN != chara.staff_type ) {
					int chara_id = chara.chara_id;
					int avatar_id = userData_.CharaAvatar( chara_id );
					// A chara already loaded with the same avatar is left as is; a changed avatar
					// releases the old one first.
					if( staffAvatar_.ContainsKey( chara.chara_id ) ) {
						if( avatar_id == staffAvatar_[chara_id] ) {
							continue ;
						}
						// Removed from allStaff_ before release so no one keeps a released script.
						allStaff_.Remove(staffCtrl_[chara_id].script);
						staffCtrl_[chara_id].Release();
						staffCtrl_.Remove( chara_id );
					}
					// Staff go in the shop's staff layer and use the staff collision layer.
					AvatarCharaControl staff = AvatarCharaControl.Create( chara_id, shopObject, shopObject.staffLayer, basePos, LayerMask.NameToLayer( ConstData.staffLayerName ) );
					staff.script.SetCamera(Camera.main);
					staff.script.SetBalloonParent(emotionLayer, FieldPosition);
					// Waits until the model has loaded before registering it.
					yield return staff.LoadModel( this, avatar_id );
					staffCtrl_[ chara_id ] = staff;
					allStaff_.Add(staff.script);
					// The shuffled cells are used in turn; with more staff than cells, count %
					// length wraps back to the first.
					int[] chara_initial_pos = movable_pos_list[ index_list[ count++ % index_list.Length ] ];
					// A cell holds [z, x]; adding 0.5 puts the chara at the cell centre, so cell
					// (2, 3) gives x 3.5, z 2.5.
					staff.script.Transfer( new Vector3( chara_initial_pos[ 1 ] + 0.5f, 0.0f, chara_initial_pos[ 0 ] + 0.5f ) );
					staff.script.SetStatusMap(statusMap_);
					staff.script.SetCharaMap( allStaff_ );
					staff.LoopStart();
					// Recorded last, once the model is in place.
					staffAvatar_[chara_id] = avatar_id;
				}
			}
		}

		public IEnumerator CreateKitchenStaff()
		{
			// Same skip-or-reload rule as CreateStaff, for kitchen staff only, each at a random
			// point in the kitchen.
			List<MChara.One> charaList = masterData_.mChara.GetStaffWithoutTargetList();
			foreach( MChara.One chara in charaList ) {
				if( MChara.StaffType.KITCHEN == chara.staff_type ) {
					int chara_id = chara.chara_id;
					int avatar_id = userData_.CharaAvatar( chara_id );
					// Unchanged avatar: skipped; changed: the old model is released before the new
					// one loads.
					if (staffAvatar_.ContainsKey(chara.chara_id)) {
						if( avatar_id == staffAvatar_[chara_id] ) {
							continue ;
						}
						kitchenStaffCtrl_[chara_id].Release();
						kitchenStaffCtrl_.Remove( chara_id );
					}
					// Kitchen staff get no status map or chara map.
					Vector3 pos = kitchenObject.areaSetting.SearchRandomPositionOne().ToVector3D();
					KitchenStaffControl staff = KitchenStaffControl.Create( kitchenObject, kitchenObject.staffLayer, pos );
					yield return staff.LoadModel( this, chara.chara_id, avatar_id );
					kitchenStaffCtrl_[chara_id] = staff;
					staff.LoopStart();
					// staffAvatar_ is shared with hall staff, keyed by chara id.
					staffAvatar_[chara_id] = avatar_id;
				}
			}
		}

		public void ReleaseStaff()
		{
			// スタッフを開放
			foreach( KeyValuePair<int, AvatarCharaControl> pair in staffCtrl_ ) {
				// Each staff member is removed from the shared list and released, and its avatar
				// record is dropped so the next CreateStaff rebuilds it.
				allStaff_.Remove(pair.Value.script);
				pair.Value.Release();
				// Only hall staff keys are removed; kitchen staff entries stay.
				staffAvatar_.Remove( pair.Key );
			}
			staffCtrl_.Clear();
		}

		public void ReleaseKitchenStaff()
		{
			// スタッフを開放
			foreach( KeyValuePair<int, KitchenStaffControl> pair in kitchenStaffCtrl_ ) {
				// Removing the avatar record makes the next CreateKitchenStaff load this chara
				// again.
				pair.Value.Release();
				staffAvatar_.Remove( pair.Key );
			}
			kitchenStaffCtrl_.Clear();
		}

		public void CookStartKitchenStaff( int kitchen_id )
		{
			// Nothing to do with no kitchen staff.
			if( kitchenStaffCtrl_.Count <= 0 ) {
				return ;
			}
			// A random member is asked to cook; one that has not finished initialising is skipped,
			// so the request can go unanswered.
			int r = Util.RandInt( 0, kitchenStaffCtrl_.Count - 1 );
			KitchenStaffControl staff = kitchenStaffCtrl_.ElementAt( r ).Value;
			// isInit is false until the staff member has finished loading.
			if( staff.isInit ) {
				staff.script.OnRequestCook( kitchen_id );
			}
		}

		public bool IsCookEndKitchenStaff()
		{
			// With no kitchen staff there is nothing to wait for.
			if( kitchenStaffCtrl_.Count <= 0 ) {
				return true;
			}
			foreach( KeyValuePair<int, KitchenStaffControl> pair in kitchenStaffCtrl_ ) {
				if( pair.Value.script.IsRequestCook() ) {
					return false;
				}
			}
			return true;
		}

		#endregion Staff

		#region Player

		public IEnumerator CreatePlayer()
		{
			// A player that already exists is kept; the release below only matters when there is
			// none.
			if( playerCtrl_ != null ) {
				yield break;
			}

			ReleasePlayer();
			Vector3 pos = shopObject.areaSetting.SearchRandomPositionOne().ToVector3D();
			// Chara id 0 and layer 0 are passed for the player.
			playerCtrl_ = AvatarCharaControl.Create( 0, shopObject, shopObject.playerLayer, pos, 0 );
			yield return playerCtrl_.LoadModel( this, userData_.equipPlayerAvatar );
			// Added to allStaff_ so staff and player see each other through their chara map.
			allStaff_.Add(playerCtrl_.script);
			playerCtrl_.script.SetStatusMap( statusMap_ );
			playerCtrl_.script.SetCharaMap( allStaff_ );
			// Loop starts only after map and chara list are set.
			playerCtrl_.LoopStart();
		}

		public void ReleasePlayer()
		{
			// Repeated calls are safe because the field is nulled.
			if( playerCtrl_ != null ) {
				allStaff_.Remove(playerCtrl_.script);
				playerCtrl_.Release();
				playerCtrl_ = null;
			}
		}
		#endregion

		#region ClientAvatar
		public void StartUpdateClientOrderModel()
		{
			// Starting twice is ignored while a spawner runs.
			if( updateClienAvatar == null ) {
				updateClienAvatar = UpdateClientAvatar();
				StartCoroutine( updateClienAvatar );
			}
		}

		public void StopUpdateClientOrderModel()
		{
			// Stops the spawner and clears the handle so it can be started again.
			if( updateClienAvatar != null ) {
				StopCoroutine( updateClienAvatar );
				updateClienAvatar = null;
			}
		}

		IEnumerator UpdateClientAvatar()
		{
			// Endless loop: each pass admits at most one new client, then waits, so clients arrive
			// one by one.
			while( true ) {
				// Paused while the shop is being resized.
				while( onShopSizeChange_ ) {
					yield return null;
				}
				// Waits while the client layer is hidden, for example while the kitchen side is
				// shown.
				if( !shopObject.clientLayer.gameObject.activeInHierarchy ) {
					yield return null;
					continue;
				}
				// Set when a client is skipped for being a current dancer.
				bool existDancer = false;
				List<ClientOrder.Order> orders = userData_.clientOrder.orders;
				for (int i=0; i<orders.Count; i++) {
					ClientOrder.Order order = orders[i];
					// Orders are scanned in list order and the pass stops at the first empty one.
					if( false == order.isExist ) {
						// もう無ければ破棄
						break;
					}
					// Once a dancer has been skipped, the final order in the list is not handled
					// this pass.
					if ( existDancer && i == orders.Count-1 ) {
						// ダンサーキャラの処理を優先するため抜ける.
						break;
					}
					// Slots that already have a seated client are passed over.
					if( clientAvatarDict_.ContainsKey( order.slot ) ) {
						// キャラは存在
						continue;
					}
					// A slot still walking out blocks new arrivals: wait a frame and start the
					// pass again.
					if( clientExitAvatarDict_.ContainsKey( order.slot ) ) {
						// 待機中のスロットを生成中
						yield return null;
						break;
					}
						// Free seats are read before the avatar loads; the count decides below
						// between seating and turning away.
						List<SitSeat> sitSeat = shopObject.EnableEmptySitSeat();
						ClientAvatarControl client;
						// A user order loads that user's avatar; otherwise the client's chara
						// avatar or fixed avatar is used.
						if( 0 < order.user_id ) {
							ClientUser user = userData_.GetClientUser( order.user_id );
							client = ClientAvatarControl.Create( shopObject.clientLayer, shopObject, order );
							yield return client.script.LoadAvatar( this, user.avatar );
						} else {
							MClient.One mClient = masterData_.mClient.Get( order.client_id );
							int avatar_id;
							// A chara client uses the player's chosen avatar for that chara.
							if( 0 < mClient.chara_id ) {
								avatar_id = userData_.CharaAvatar( mClient.chara_id );
								// While a skill dance is set, a client whose chara is dancing is
								// not spawned, and the loop moves on without waiting.
								if( userData_.IsSkillDancePlay() ) {
									List<int> dancers = userData_.NowDeckCharaIDs();
									if( dancers.Contains( mClient.chara_id ) ) {
										// ダンサーなので登場しない
										existDancer = true;
										continue;
										
									}
								}
							} else {
								// Clients without a chara use their own fixed avatar.
								avatar_id = mClient.avatar_id;
							}

							client = ClientAvatarControl.Create( shopObject.clientLayer, shopObject, order );
							yield return client.script.LoadAvatar( this, avatar_id );
						}
						// Balloons use FieldPosition to reach the emotion layer.
						client.script.SetCamera(Camera.main);
						client.script.SetBalloonParent(emotionLayer, FieldPosition);

						// With a free seat the client is registered, takes a random seat and walks
						// in; without one it goes to the exit list and leaves.
						if( 0 < sitSeat.Count ) {
							clientAvatarDict_[ order.slot ] = client;
							// A random seat among those free.
							SitSeat reserveSeat = sitSeat[ Util.RandInt( 0, sitSeat.Count - 1 ) ];
							client.script.SetStatusMap( statusMap_ );
							client.script.SetSitSeat( reserveSeat );
							client.LoopStart();
							statusWindow_.Update();
							// 退店までの時間を決定
							if(	0 < order.user_id ) {
								// ユーザーは10～15秒
								float wait = Util.RandFloat( 10f, 15f );
								// Users wait 10 to 15 s before the next arrival; the clock runs
								// only while the client layer is active and stops early on a
								// resize.
								while( 0.0f < wait && !onShopSizeChange_ ) {
									yield return null;
									// レイヤーが非アクティブではカウントが進まないので処理を受け付けない
									if( shopObject.clientLayer.gameObject.activeInHierarchy ) {
										wait -= Time.deltaTime;
									}
								}
							} else {
								// お客さんは 5～10秒
								float wait = Util.RandFloat( 5f, 10f );
								while( 0.0f <  wait && !onShopSizeChange_  ) {
									yield return null;
									// レイヤーが非アクティブではカウントが進まないので処理を受け付けない
									if( shopObject.clientLayer.gameObject.activeInHierarchy ) {
										wait -= Time.deltaTime;
									}
								}
							}
						} else {
							// Turned-away clients are kept in the exit list until UpdateClient
							// sees them finish.
							clientExitAvatarDict_[ order.slot ] = client;
							client.script.LoopExitStart();
							// A client turned away holds the spawner for 25 to 30 s.
							float wait = Util.RandFloat( 25f, 30f );
							while( 0.0f <  wait && !onShopSizeChange_  ) {
								yield return null;
								// レイヤーが非アクティブではカウントが進まないので処理を受け付けない
								if( shopObject.clientLayer.gameObject.activeInHierarchy ) {
									wait -= Time.deltaTime;
								}
							}
						}
						
						// Ends the pass after one arrival.
						break;
				}
				// One frame between passes.
				yield return null;
			}
		}

		private IEnumerator InstantClientSet() {
            // Seats every existing order at once on load, with no walk-in and no waits between
            // clients.
            bool existDancer = false;
			List<ClientOrder.Order> orders = userData_.clientOrder.orders;
			for (int i=0; i<orders.Count; i++) {
				ClientOrder.Order order = orders[i];
				// Empty slots are skipped here, whereas the spawner stops at them.
				if( false == order.isExist ) {
					// 存在しなければ飛ばす
					continue;
				}
				if ( existDancer && i == orders.Count-1 ) {
					// ダンサーキャラの処理を優先するため抜ける.
					break;
				}
				if( clientAvatarDict_.ContainsKey( order.slot ) ) {
					// キャラは存在
					continue;
				}

				List<SitSeat> sitSeat = shopObject.EnableEmptySitSeat();
				// Stops when no free seat is left; remaining orders are left to the spawner.
				if( sitSeat.Count <= 0 ) {
					// 席がないので処理をせず抜ける
					break;
				}
				ClientAvatarControl client;
				if( 0 < order.user_id ) {
					ClientUser user = userData_.GetClientUser( order.user_id );
					client = ClientAvatarControl.Create( shopObject.clientLayer, shopObject, order );
					yield return client.script.LoadAvatar( this, user.avatar );
				} else {
					MClient.One mClient = masterData_.mClient.Get( order.client_id );
					int avatar_id;
					if( 0 < mClient.chara_id ) {
						avatar_id = userData_.CharaAvatar( mClient.chara_id );
						if( userData_.IsSkillDancePlay() ) {
							List<int> dancers = userData_.NowDeckCharaIDs();
							if( dancers.Contains( mClient.chara_id ) ) {
								// ダンサーなので登場しない
								existDancer = true;
								continue;
							}
						}
					} else {
						avatar_id = mClient.avatar_id;
					}

					client = ClientAvatarControl.Create( shopObject.clientLayer, shopObject, order );
					yield return client.script.LoadAvatar( this, avatar_id );
				}
				// Uses mainCamera_ directly.
				client.script.SetCamera( mainCamera_ );
				client.script.SetBalloonParent( emotionLayer, FieldPosition);

				if( 0 < sitSeat.Count ) {
					clientAvatarDict_[ order.slot ] = client;
					SitSeat reserveSeat = sitSeat[ Util.RandInt( 0, sitSeat.Count - 1 ) ];
					client.script.SetStatusMap( statusMap_ );
					client.script.SetSitSeat( reserveSeat );
					// Seated straight away instead of walking in.
					client.script.LoopSittingStart();
				}
				// One frame per client to spread loading.
				yield return null;
			}
			// The status window is refreshed once at the end.
			statusWindow_.Update();
		}

		public List<int> ExchangeClientSitSeat()
		{
			// After a layout change, each seated client asks the shop for a replacement seat; a
			// client that gets none is released, and its slot is returned.
			List<int> removeSlots = new List<int>();

			foreach( KeyValuePair<int,ClientAvatarControl> pair in clientAvatarDict_ ) {
				ClientAvatarControl client = pair.Value;
				if( client == null ) {
					continue;
				}
				// A null result means no seat remains for this client.
				SitSeat tmp = shopObject.ExchangeSitSeat( client.script.sitSeat );
				if( null != tmp ) {
					client.script.SetStatusMap( statusMap_ );
					client.script.SetSitSeat( tmp );
				} else {
					removeSlots.Add( pair.Key );
				}
			}

			// Released after the loop, so the dictionary is not changed while it is iterated.
			foreach( int s in removeSlots ) {
				ReleaseClientAvatar( s );
			}
			return removeSlots;
		}

		public bool IsVisitedClient( int slot )
		{
			// True for any registered client, whatever its status.
			return clientAvatarDict_.ContainsKey( slot );
		}

		public bool IsExistClient( int slot )
		{
			// 接客開始していれば True
			if( ! clientAvatarDict_.ContainsKey( slot ) ) {
				return false;
			}
			// True only once the client is seated and waiting (WAIT).
			return( ClientAvatar.Status.WAIT == clientAvatarDict_[ slot ].script.status );
		}

		public int ClientAvatarCount()
		{
			return clientAvatarDict_.Count;
		}

		public void ClientAvatarSitSlotList()
		{
			// Collects waiting clients, then sorts them by their order's wait value, smallest
			// first; OrderBy keeps dictionary order among equal values.
			List<int> capture = new List<int>();
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
				ClientAvatarControl client = pair.Value;
				if( null != client.script && client.script.status == ClientAvatar.Status.WAIT ) {
					capture.Add( pair.Key );
				}
			}
			// Replaces the list each call.
			clientAvatarSitSlotList_ = capture.OrderBy( s => userData_.clientOrder.GetOrder( s ).wait ).ToList();
		}

		public int EnableSitSeatCount()
		{
			// Counts seats the shop reports as usable, whether taken or not.
			return shopObject.EnableSitSeat().Count;
		}

		//--------------------------------------------------------------------
		public ClientAvatar GetClientAvatar( int slot )
		{
			if( !clientAvatarDict_.ContainsKey( slot ) ) {
				return null;
			}
			return clientAvatarDict_[ slot ].script;
		}
	
		//--------------------------------------------------------------------
		public void ReleaseClientAvatar( int slot )
		{
			// An unknown slot is ignored.
			if( !clientAvatarDict_.ContainsKey( slot ) ) {
				return;
			}

			clientAvatarDict_[ slot ].Release();
			clientAvatarDict_.Remove( slot );
		}

		//--------------------------------------------------------------------
		public void ReleaseClientAvatar()
		{
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
				pair.Value.Release();
			}
			clientAvatarDict_.Clear();

			// Leaving clients are released too.
			ReleaseClientExitAvatar();
		}
	
		//--------------------------------------------------------------------
		public void ReleaseClientExitAvatar()
		{
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientExitAvatarDict_ ) {
				pair.Value.Release();
			}
			clientExitAvatarDict_.Clear();
		}

		//--------------------------------------------------------------------

		private void UpdateClient()
		{
			// Finished clients are collected first and released after, because a dictionary cannot
			// change during its enumeration.
			List<int> removes = new List<int>();
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientExitAvatarDict_ ) {
				if( pair.Value.script.status == ClientAvatar.Status.FINISH ) {
					removes.Add( pair.Key );
				}
			}
			// Each finished client is released and removed.
			foreach( int slot in removes ) {
				clientExitAvatarDict_[ slot ].Release();
				clientExitAvatarDict_.Remove( slot );
			}
		}

		//--------------------------------------------------------------------

		public IEnumerator RemoveClient( List<int> slots )
		{
			// Asks the server to cancel the orders in the given slots.
			SvrConnect connect = SvrConnect.OrderCancel( slots );
			// Connect is given 3 as its argument.
			yield return connect.Connect( 3 );

			if( SvrConnect.Result.SUCCESSED == connect.result ) {
				JSON2Object responceJson = connect.GetResponceJson();
				int result = responceJson.getInt( "result" );
				// Only result 0 replaces the order list and the client users with the server's;
				// other results and failed connections only log, leaving local data as it was.
				if ( 0 == result ) {
					Util.Tr( "ORDER CANCEL SUCCESSED" );
					userData_.clientOrder.SetOrder( responceJson.getJSON2Array( "client" ) );
					userData_.SetClientUser( responceJson.getJSON2Array( "client_user" ) );
				} else {
					Util.Tr( "ORDER CANCEL ERROR" );
				}
			} else {
				// 前述処理を行わずに終了
				Util.Tr( "ORDER CANCEL FAILED" );
			}
		}
		#endregion
		#region Shop Size Change

		//--------------------------------------------------------------------

		public void OnStartShopSizeChange()
		{
			// Set first so the spawner pauses before anything is released.
			onShopSizeChange_ = true;
			ReleasePlayer();
			ReleaseStaff();
			
			// Only clients that are seated and waiting survive; those walking in are released.
			List<int> removes = new List<int>();
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
				if( pair.Value.script.status != ClientAvatar.Status.WAIT ) {
					removes.Add( pair.Key );
				}
			}
			foreach( int slot in removes ) {
				clientAvatarDict_[ slot ].Release();
				clientAvatarDict_.Remove( slot );
			}
			// Every leaving client is released.
			foreach( KeyValuePair<int, ClientAvatarControl> pair in clientExitAvatarDict_ ) {
				pair.Value.Release();
			}
			clientExitAvatarDict_.Clear();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnFinishShopSizeChange()
		{
			// Player and staff are rebuilt for the new layout before the spawner resumes.
			yield return CreatePlayer();
			yield return CreateStaff();
			// Cleared last, after the characters exist.
			onShopSizeChange_ = false;
		}

		//--------------------------------------------------------------------

		#endregion

		#region Dance

		public IEnumerator CreateDancer()
		{
			// Guards UpdateSkillDance from finishing the dance while models load.
			danceCreating_ = true;
			bool isEffectedSkillDance = userData_.IsEffectedSkillDance();

			// Clientのアバター削除
			{
				// Non-user clients whose chara is in the dance deck and is a target chara are
				// removed, freeing their seats, so a chara is not both dancing and seated.
				List<int> removes = new List<int>();
				foreach( KeyValuePair<int, ClientAvatarControl> pair in clientAvatarDict_ ) {
					int slot = pair.Key;
					ClientOrder.Order order = userData_.clientOrder.GetOrder( slot );
					// User orders are never removed for a dance.
					if( 0 < order.user_id ) {
						continue;
					}
					List<int> dancers = userData_.NowDeckCharaIDs();
					if( !dancers.Contains( order.chara_id ) ) {
						continue;
					}
					MChara.One chara = masterData_.mChara.Get( order.chara_id );
					// Only target charas are removed; a deck chara that is not a target stays
					// seated.
					if( !chara.is_target ) {
						continue;
					}
					ClientAvatarControl client = pair.Value;
					SitSeat seat = client.script.sitSeat;
					// The reserved seat is freed before release so it can be used again.
					if( null != seat ) {
						seat.reserve = false;
					}
					removes.Add( slot );
				}
				foreach( int slot in removes ) {
					ReleaseClientAvatar( slot );
				}
			}
			// The client count changed, so the window is refreshed.
			statusWindow_.Update();

			// デッキにいるCardのアバター追加
			ReleaseDancer();
			// Dance deck: slot number to a (card id, value) pair.
			Dictionary<int, KeyValuePair<int, int>> deck = userData_.danceDeck;
			foreach( KeyValuePair<int, KeyValuePair<int, int>> pair in deck ) {
				int slot = pair.Key;
				// Support slots, SUPPORT1 and up, do not dance.
				if( UserData.CardDeck.DeskSlot.SUPPORT1 <= slot ) {
					continue;
				}
				int card_id = pair.Value.Key;
				MCard.One card = masterData_.mCard.Get( card_id );
				if( null == card ) {
					continue ;
				}
				int chara_id = card.chara_id;
				int avatar_id = card.avatar_id;
				// A card without an avatar uses the chara's default one.
				if( avatar_id <= 0 ) {
					avatar_id = masterData_.mChara.Get( chara_id ).default_avatar;
				}
				// Slot 0 uses the "dancer1" position entry, slot 1 "dancer2" and so on.
				MPosition.One position = masterData_.mPosition.Get( "dancer" + ( slot + 1 ) );
				GameObject obj = new GameObject();
				obj.name = string.Format( "dancer{0}", ( slot + 1 ) );
				obj.transform.SetParent( shopObject.dancerLayer );
				obj.transform.localPosition = position.Position();
				// Rotation is only around y, from the position data.
				obj.transform.localEulerAngles = new Vector3( 0f, position.rotate, 0f );
				CharaModel model = new CharaModel();
				CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
				modelSetting.shadow = true;
				modelSetting.springBone = true;
				// ダンス演出停止中と演出中でアニメーションを切り変える
				if( isEffectedSkillDance ) {
					int dance_id = card.dance_id;
					// The controller is loaded only if it is not cached yet.
					UnityEngine.RuntimeAnimatorController danceAnim = materialData_.GetCharaDanceAnimCtrl( dance_id );
					if( null == danceAnim ) {
						yield return materialData_.LoadCharaDanceAnimCtrl( dance_id );
						danceAnim = materialData_.GetCharaDanceAnimCtrl( dance_id );
					}
					// Tracked so DanceFinish and ReleaseDancer return it.
					danceAnims_[ dance_id ] = danceAnim;
					modelSetting.baseAnim = danceAnim;
					modelSetting.faceAnim = danceAnim;
					modelSetting.motion = "Body";
					modelSetting.faceMotion = "Face";
				} else {
					// With the dance effect over, dancers wave and smile instead.
					modelSetting.motion = ConstData.CHARA_MTN_WAVE_HAND;
					modelSetting.faceMotion = ConstData.CHARA_FACE_MTN_SMILE;
				}
				// Models are created one by one.
				yield return model.CreateDancer( this, avatar_id, obj.transform, modelSetting );
				// 最初は止める
				model.AnimationSpeed( 0.0f );
				dancerModel_[ chara_id ] = new CharaModelObj( model, obj );
			}
			// Stage fever only while the effect is running.
			if( isEffectedSkillDance ) {
				shopObject_.SetStageFever( true );
			}
			// Dancers start together once every model is loaded; each was frozen at speed 0 until
			// now.
			foreach( KeyValuePair<int, CharaModelObj> pair in dancerModel_ ) {
				pair.Value.m_model.AnimationSpeed( 1.0f );
			}
			UpdateTopMenuSkillEffect();
			// The gauge is swapped for the time limit and skill icons.
			SetActiveDanceGauge( false );
			danceLimitRect_.gameObject.SetActive( true );
			UpdateDanceLimit();
			danceSkillIconRect_.gameObject.SetActive( true );
			UpdateDanceSkill();
			danceEffectObj_.SetActive( true );
			UpdateKitchenQuickEffect();
			// dancePlaying_ is set before danceCreating_ is cleared, so UpdateSkillDance sees a
			// complete state.
			dancePlaying_ = true;
			danceCreating_ = false;
		}

		private void ReleaseDancer()
		{
			// Releases models and holders, then returns every dance controller.
			foreach( KeyValuePair<int, CharaModelObj> pair in dancerModel_ ) {
				pair.Value.Release();
			}
			dancerModel_.Clear();
			// Controllers are returned by dance id.
			foreach( KeyValuePair<int, UnityEngine.RuntimeAnimatorController> pair in danceAnims_ ) {
				materialData_.ReleaseCharaDanceAnimCtrl( pair.Key );
			}
			danceAnims_.Clear();
		}

		/// <summary>
		/// ダンス必殺ゲージが掛かってる状態か制御する
		/// </summary>
		/// <param name="isActive">If set to <c>true</c> is active.</param>
		public void SetActiveDanceGauge( bool isActive )
		{
			// Refreshes the gauge right away so it never shows stale values.
			danceGaugeRect_.gameObject.SetActive( isActive );
			UpdateDanceGauge();
		}
		//--------------------------------------------------------------------
		private void UpdateDanceGauge()
		{
			// 0以下であれば０％。達成していれば100%
			int percent = 0;
			// A max of 0 leaves the percentage at 0.
			int max = userData_.SkillDanceGaugeMax();
			if( 0 < max ) {
				// Integer maths: gauge 7 of max 20 gives 35, shown as fill 0.35.
				percent = userData_.skillDanceGauge * 100 / max;
			}
			Transform gauge = danceGaugeRect_.Find("Gauge");
			Transform full = danceGaugeRect_.Find("Full");
			// At or past max, Full replaces the bar; max 0 with gauge 0 also shows Full.
			if (max <= userData_.skillDanceGauge) {
				gauge.gameObject.SetActive(false);
				full.gameObject.SetActive(true);
			} else {
				gauge.gameObject.SetActive(true);
				full.gameObject.SetActive(false);
				gauge.Find("Bar").GetComponent<Image>().fillAmount = percent / 100.0f;
			}
			// Both numbers are right-aligned to two characters, so 7 of 20 reads " 7/20".
			danceCountText_.text = string.Format( "{0,2}/{1,2}", userData_.skillDanceGauge, max );
		}
		//--------------------------------------------------------------------
		private void UpdateSkillDance()
		{
			// Only while a skill dance is set.
			if( !userData_.IsSkillDancePlay() ) {
				return ;
			}
			// 毎回更新でいい...
			UpdateDanceLimit();
			// The dance keeps going while its effect lasts.
			if( userData_.IsEffectedSkillDance() ) {
				return ;
			}
			// Finishes only a dance that has fully loaded and is still playing; after DanceFinish,
			// dancePlaying_ is false, so it runs once.
			if( danceCreating_ || !dancePlaying_ ) {
				return ;
			}

			DanceFinish();
		}
		//--------------------------------------------------------------------
		private void UpdateDanceLimit()
		{
			// Updated only while the limit is visible.
			if( danceLimitRect_.gameObject.activeInHierarchy ) {
				int lastTime = (int)userData_.SkillDanceLastTime();
				// Seconds shown as m:ss; 125 s reads 2:05.
				danceLimitText_.text = string.Format( "{0}:{1:00}", lastTime / 60, lastTime % 60 );
			}
		}
		//--------------------------------------------------------------------
		public void UpdateDanceSkill()
		{
			// Fills the three skill slots from deck slots 0 to 2.
			Dictionary<int, KeyValuePair<int, int>> dance_deck = userData_.danceDeck;
			for(int i=0; i<3; i++ ) {
				MSkill.One mSkill = null;
				// The skill comes from the card's skill id together with the deck pair's value.
				if( dance_deck.ContainsKey( i ) ) {
					KeyValuePair<int, int> pair = dance_deck[ i ];
					MCard.One mCard = masterData_.mCard.Get( pair.Key );
					if( null != mCard ) {
						// A missing card or skill hides the slot.
						mSkill = masterData_.mSkill.Get( mCard.skill_id, pair.Value );
					}
				}

				if( null == mSkill ) {
					// スキルが無ければ非表示
					danceSkillIconObjs_[i].SetActive( false );
					// Clears the sprite as well as hiding the slot.
					danceSkillIconImages_[i].sprite = null;
				} else if( 0 < mSkill.quick_second || 0.0f < mSkill.quick_second_rate ) {
					// 作成速度短縮
					danceSkillIconObjs_[i].SetActive( true );
					// Quick-cook skill: shows the food the skill speeds up.
					danceSkillIconImages_[i].sprite = GetFoodAfterIcon( mSkill.quick_food_material_id );
					MFoodMaterial.One material = masterData_.mFoodMaterial.Get( mSkill.quick_food_material_id );
					// At or above the material's level the slot jumps to a kitchen; below it the
					// button is disabled and the slot shows locked.
					if( material.limit_lv <= userData_.playerLv ) {
						SetKitchenJump( danceSkillIconButtons_[i], mSkill.quick_food_material_id );
						SkillFoodMaterialLock( i, false );
					} else {
						danceSkillIconButtons_[i].enabled = false;
						danceSkillIconButtons_[i].onClick.RemoveAllListeners();
						SkillFoodMaterialLock( i, true );
					}
				} else if( 0 < mSkill.jewel_num || 0.0f < mSkill.dance_jewel_m_rate || 0.0f < mSkill.dance_jewel_l_rate ) {
					// Jewel skill: shows the jewel icon and has no button.
					danceSkillIconObjs_[i].SetActive( true );
					danceSkillIconImages_[i].sprite = skill_jewel_icon;
					danceSkillIconButtons_[i].enabled = false;
					danceSkillIconButtons_[i].onClick.RemoveAllListeners();
					SkillFoodMaterialLock( i, false );
				} else {
					// Any other skill kind is hidden.
					danceSkillIconObjs_[i].SetActive( false );
					danceSkillIconImages_[i].sprite = null;
				}
			}
		}
		//--------------------------------------------------------------------
		private void SkillFoodMaterialLock( int index, bool isLock )
		{
			// Locked shows the lock, the lock balloon and the icon at half alpha; unlocked
			// restores all three.
			if( isLock ) {
				danceSkillIconLockObjs_[index].SetActive( true );
				danceSkillIconBalloonImages_[index].sprite = skill_balloon_lock;
				danceSkillIconImages_[index].color = new Color( 1, 1, 1, 0.5f );
			} else {
				danceSkillIconLockObjs_[index].SetActive( false );
				danceSkillIconBalloonImages_[index].sprite = skill_balloon;
				danceSkillIconImages_[index].color = new Color( 1, 1, 1, 1 );
			}
		}
		//--------------------------------------------------------------------
		private void SetKitchenJump( Button button, int food_material_id )
		{
			// Re-enables the button and replaces its handler with one that opens the kitchen for
			// that food material.
			button.enabled = true;
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener( ()=>{
				main_.OnKitchenOpen( food_material_id );
			} );
		}
		//--------------------------------------------------------------------
		private void DanceFinish()
		{
			// Moves to the end state: end banner looping, dance UI hidden, dancers back to waving,
			// dance controllers returned, fever and BGM off; the dancers stay until released.
			danceEndObj_.SetActive( true );
			danceEndAnim_.Play( "Loop" );
			danceEndLoopEffectObj_.SetActive( true );
			danceEndEndEffectObj_.SetActive( false );
			danceLimitRect_.gameObject.SetActive( false );
			danceSkillIconRect_.gameObject.SetActive( false );
			danceEffectObj_.SetActive( false );
			// Quick-cook markers go away with the dance.
			ReleaseKitchenQuickEffect();
			// Dancers switch to the shared body and face controllers before the dance controllers
			// are released.
			RuntimeAnimatorController anim = materialData_.GetCharaCommonAnimCtrl();
			RuntimeAnimatorController anim_f = materialData_.GetCharaFaceAnimCtrl();
			foreach( KeyValuePair<int, CharaModelObj> pair in dancerModel_ ) {
				CharaModel model = pair.Value.m_model;
				model.ChangeAnimation( anim );
				model.ChangeFaceAnimation( anim_f );
				model.Play( ConstData.CHARA_MTN_WAVE_HAND );
				model.FacePlay( ConstData.CHARA_FACE_MTN_SMILE );
			}

			// Returns the dance controllers now that no model uses them.
			foreach( KeyValuePair<int, UnityEngine.RuntimeAnimatorController> pair in danceAnims_ ) {
				materialData_.ReleaseCharaDanceAnimCtrl( pair.Key );
			}
			danceAnims_.Clear();

			// Stage fever off and the dance BGM ended.
			shopObject_.SetStageFever( false );
			userData_.FinishSkillDanceBgm();
			UpdateTopMenuSkillEffect();
			// Stops UpdateSkillDance from finishing again.
			dancePlaying_ = false;
		}
		//--------------------------------------------------------------------
		public void DanceCancel()
		{
			// Ends the dance with no jewel drops and goes straight back to the gauge.
			DanceFinish();
			ReleaseDancer();
			// Clears the dance in user data.
			userData_.FinishSkillDance();
			danceEndObj_.SetActive( false );
			// Shows the gauge at once.
			SetActiveDanceGauge( true );
		}
		//--------------------------------------------------------------------
		private void UpdateDanceUI()
		{
			// Nothing to place unless the gauge or the limit is visible.
			if( !danceGaugeRect_.gameObject.activeInHierarchy && !danceLimitRect_.gameObject.activeInHierarchy ) {
				return ;
			}

			// Without a stage there is no anchor.
			FieldObject stage = shopObject.SearchStage();
			if( null == stage ) {
				return ;
			}
			// Anchored above the stage's centre at height 0.5.
			Vector3 stagePosition = new Vector3( stage.pos_x + stage.size_x / 2.0f, 0.5f, stage.pos_z + stage.size_z / 2.0f );
			Vector3 pos = Util.WorldToCanvas3D( stagePosition, mainCamera_, uiCamera_, uiCanvasRect_ );
			// Scaled with the camera's zoom so the UI keeps its size relative to the stage.
			Vector3 s = Util.ScreenOrthoScaleVector( mainCamera_ );
			if( danceGaugeRect_.gameObject.activeInHierarchy ) {
				danceGaugeRect_.position = pos;
				danceGaugeRect_.localScale = s;
			}
			if( danceLimitRect_.gameObject.activeInHierarchy ) {
				danceLimitRect_.position = pos;
				danceLimitRect_.localScale = s;
			}
			// Skill icons follow the same point.
			if( danceSkillIconRect_.gameObject.activeInHierarchy ) {
				danceSkillIconRect_.position = pos;
				danceSkillIconRect_.localScale = s;
			}
		}
		//--------------------------------------------------------------------
		public void OnDanceFinishJewel()
		{
			// Only while a skill dance is set.
			if( !userData_.IsSkillDancePlay() ) {
				return ;
			}

			// Plays the end animation and hides the banner after three seconds.
			StartCoroutine( DanceEnd() );
			// One drop per unit: sizes mapped to counts {3: 2, 1: 1} give two large drops and one
			// small.
			foreach( KeyValuePair<int, Dictionary<int, int>> jewelPair in userData_.danceDropJewels ) {
				foreach( KeyValuePair<int, int> pair in jewelPair.Value ) {
					for( int j=0; j<pair.Value; j++ ) {
						CreateDanceJewelDrop( pair.Key );
					}
				}
			}
			// No drops means no pickups, so the gauge is shown now; otherwise it appears after the
			// last pickup.
			if( danceJewelDrops_.Count <= 0 ) {
				// 報酬が無ければゲージ兼ダンス終了表示へ
				SetActiveDanceGauge( true );
			}

			// Clears the dance, then removes the dancers.
			userData_.FinishSkillDance();
			ReleaseDancer();

			statusWindow_.Update();
		}
		//--------------------------------------------------------------------
		private IEnumerator DanceEnd()
		{
			// Plays End, swaps loop effect for end effect, and hides everything three seconds
			// later.
			danceEndAnim_.Play( "End" );
			danceEndLoopEffectObj_.SetActive( false );
			danceEndEndEffectObj_.SetActive( true );
			// Runs as its own coroutine so the caller continues meanwhile.
			yield return new WaitForSeconds( 3.0f );
			danceEndObj_.SetActive( false );
		}
		//--------------------------------------------------------------------
		public void UpdateKitchenQuickEffect()
		{
			// Quick-cook markers exist only on the kitchen side while a skill dance is in effect;
			// otherwise all are destroyed.
			if( isShopSide ||
				!userData_.IsEffectedSkillDance() ) {
				ReleaseKitchenQuickEffect();
				return ;
			}
			Dictionary<int, UserData.QuickFoodMat> effectFoods = userData_.skillFactorQuickFoodMaterial;
			// One marker per kitchen that can cook a skill-boosted material.
			foreach( KeyValuePair<int, UserData.QuickFoodMat> pair in effectFoods ) {
				MFoodMaterial.One material = masterData_.mFoodMaterial.Get( pair.Key );
				if( null == material ) {
					continue;
				}
				// Materials above the player level get no marker.
				if( userData_.playerLv < material.limit_lv ) {
					continue;
				}
				foreach( int kitchen_id in material.kitchen_ids ) {
					// A kitchen that is not placed loses its marker.
					FieldObject ko = kitchenObject.SearchKitchen( kitchen_id );
					if( ko == null ) {
						if( kitchenQuickEffect_.ContainsKey( kitchen_id ) ) {
							Util.DestroyGameObject( kitchenQuickEffect_[kitchen_id] );
							kitchenQuickEffect_.Remove( kitchen_id );
						}
						continue ;
					}
					// A marker is created once per kitchen and reused.
					if( !kitchenQuickEffect_.ContainsKey( kitchen_id ) ) {
						GameObject obj = Util.InstantiateGameObject( kitchen_quick_effect_base );
						// Parented without keeping world position; its position is set just below.
						obj.transform.SetParent( danceSkillEffectLayer_, false );
						kitchenQuickEffect_[ kitchen_id ] = obj;
					}
					GameObject effect = kitchenQuickEffect_[ kitchen_id ];
					effect.SetActive( true );
					// Matches the kitchen's position and rotation each call.
					effect.transform.position = ko.obj.transform.position;
					effect.transform.eulerAngles = ko.obj.transform.eulerAngles;
				}
			}
		}

		public void HideKitchenQuickEffect( int kitchen_id )
		{
			// Unknown kitchens are ignored; the marker is hidden, not destroyed.
			if( !kitchenQuickEffect_.ContainsKey( kitchen_id ) ) {
				return ;
			}
			kitchenQuickEffect_[ kitchen_id ].SetActive( false );
		}

		private void ReleaseKitchenQuickEffect()
		{
			// Destroys every marker.
			foreach( KeyValuePair<int, GameObject> pair in kitchenQuickEffect_ ) {
				Util.DestroyGameObject( pair.Value );
			}
			kitchenQuickEffect_.Clear();
		}

		private void LoadBaseJewelObj()
		{
			// jewel_3 to jewel_1 fill indices 2 to 0, so index is size minus one.
			for( int i=3; 1<=i; i-- ) {
				danceJewelBaseObjs_[i-1] = (GameObject)Resources.Load( 
					string.Format( "Prefab/Dance/Drop/jewel_{0}", i )
				);
			}
		}
		public bool IsExistDanceJewelDrop()
		{
			// True while any dropped jewel has not been picked up.
			return (0 < danceJewelDrops_.Count);
		}
		//--------------------------------------------------------------------
		class CharaModelObj
		{
			/// <summary>
			/// Model and holder object of one dancer, released together.
			/// </summary>
			public CharaModelObj( CharaModel model, GameObject obj ) { m_model=model; m_obj=obj; }
			public CharaModel m_model { get; private set; }
			public GameObject m_obj { get; private set; }
			public void Release() {
				m_model.Release();
				Util.DestroyGameObject( m_obj );
			}
		}
		//--------------------------------------------------------------------
		class JewelDrop
		{
			/// <summary>
			/// Size 1 to 3 and its object; Release nulls the object, so a second call does nothing.
			/// </summary>
			public JewelDrop( int _size, GameObject _obj ) { size=_size; obj=_obj; }
			public int size { get; private set; }
			public GameObject obj { get; private set; }
			public void Release() {
				// Null-guarded so it can be called twice.
				if( null != obj ) {
					Util.DestroyGameObject( obj );
					obj = null;
				}
			}
		}
		//--------------------------------------------------------------------
		private void CreateDanceJewelDrop( int size )
		{
			// size must be 1 to 3.
			GameObject obj = Util.InstantiateGameObject( danceJewelBaseObjs_[ size - 1 ] );

			// ジュエルドロップ
			// jewel_3   : 限定宝石 大(3)
			// jewel_2   : 限定宝石 中(2)
			// jewel_1   : 限定宝石 小(1)
			float x = Util.RandFloat( 1.0f, 4.0f ) + Util.RandFloat( 1.0f, 4.0f );
			float y = Util.RandFloat( 0.50f, 1.50f );

			obj.transform.SetParent( DropJewelLayer_, false );
			// x is the sum of two draws from 1 to 4, so it lies between 2 and 8 and leans toward
			// 5; z is 10 - x, so every drop lands on the line x + z = 10, at a height of 0.5 to
			// 1.5.
			obj.transform.position = new Vector3( x, y, 10f - x );
			Animator anim = obj.transform.Find("add").GetComponent<Animator>();
			// Each drop starts its bob animation at a random point so drops do not move in step.
			anim.Play( "add", 0, Util.RandFloat( 0f, 1f ) );
			JewelDrop drop = new JewelDrop( size, obj );
			danceJewelDrops_.Add( drop );
		}

		//--------------------------------------------------------------------

		public void TouchDanceJewelDrop( GameObject obj )
		{
			// Finds the drop owning the tapped object.
			foreach( JewelDrop drop in danceJewelDrops_ ) {
				if( drop.obj == obj ) {
					// Grants one jewel of that size and starts its effect.
					userData_.haveJewel.AddJewel( drop.size, 1 );

					//	宝石演出
					main_.GetJewel( drop.size );
					GetJewelEffect( obj.transform.position );

					drop.Release();
					// The break is needed because the list was changed during the foreach.
					danceJewelDrops_.Remove( drop );
					break;
				}
			}
			// When the last drop is taken the gauge returns; this runs even if no drop matched.
			if( danceJewelDrops_.Count <= 0 ) {
				// 報酬が無ければブースト状態へ
				SetActiveDanceGauge( true );
			}
		}
		#endregion Dance

		#region Area

		//--------------------------------------------------------------------

		#region MainField


		//--------------------------------------------------------------------

		public void ResetAllArea()
		{
			// Releases all staff, kitchen staff and the player.
			ReleaseStaff();
			ReleaseKitchenStaff();
			ReleasePlayer();
		}
		#endregion

		#region Area Move

		//--------------------------------------------------------------------

		public void SetCameraTargetMove( float x, float z, int count )
		{
			// Keeps the current zoom.
			SetCameraTargetMove( x, z, mainCamera_.orthographicSize, count );
		}
		
		//--------------------------------------------------------------------

		public void SetCameraTargetMove( float x, float z, float size, int count )
		{
			// Targets are x + 35 and z + 35.
			cameraMovePosX_ = 35f + x;
			cameraMovePosZ_ = 35f + z;
			cameraMoveOrthographicSize_ = size;
			// At least one frame, so count 0 still moves.
			cameraMoveCount_ = Util.LargeOf( 1, count );
		}

		//--------------------------------------------------------------------

		public void UpdateAreaChangeMove()
		{
			// No move in progress.
			if( cameraMoveCount_ <= 0 ) {
				return ;
			}

			Vector3 pos = mainCamera_.transform.position;
			float size = mainCamera_.orthographicSize;

			// Each frame covers remaining distance divided by frames left, giving equal steps: 10
			// units over 4 frames moves 2.5, then 7.5 over 3 moves 2.5, and so on; the last frame
			// lands exactly.
			float movePosX = ( cameraMovePosX_ - pos.x ) / cameraMoveCount_;
			float movePosZ = ( cameraMovePosZ_ - pos.z ) / cameraMoveCount_;
			float moveSize = ( cameraMoveOrthographicSize_ - size ) / cameraMoveCount_;

			pos.x += movePosX;
			pos.z += movePosZ;
			size += moveSize;

			mainCamera_.transform.position = pos;
			mainCamera_.orthographicSize = size;

			// Zero means the move is done.
			cameraMoveCount_--;
		}

		//--------------------------------------------------------------------

		public void CameraPositionBackup()
		{
			// Saves position and zoom for CameraPositionRestore.
			cameraPositionBackup_ = mainCamera_.transform.position;
			cameraOrthographicSizeBackup_ = mainCamera_.orthographicSize;
		}

		//--------------------------------------------------------------------

		public void CameraPositionRestore()
		{
			// Puts back the saved position and zoom.
			mainCamera_.transform.position = cameraPositionBackup_;
			mainCamera_.orthographicSize = cameraOrthographicSizeBackup_;
		}
		#endregion

		#region

		//--------------------------------------------------------------------

		public IEnumerator OnChangeArea()
		{
			// Switches to the other side.
			if( isShopSide ) {
				yield return OnCameraMoveInitKitchen();
			} else {
				yield return OnCameraMoveInitShop();
			}
		}

		//--------------------------------------------------------------------

		public void OnCameraMoveCenterArea()
		{
			// Centres through main_'s camera mover.
			main_.cameraMove.SetCenter();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnCameraMoveInitShop()
		{
			// Frees the kitchen, switches UI to the shop, then loads the shop.
			ReleaseKitchenArea();

			// SetShopUI sets isShopSide before UpdateTopMenuSkillEffect reads it.
			SetShopUI();
			UpdateTopMenuSkillEffect();
			
			yield return LoadShopArea();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnCameraMoveInitShop( float x, float z, int count )
		{
			ReleaseKitchenArea();

			SetShopUI();
			UpdateTopMenuSkillEffect();

			// Sets a camera target and takes its first step now.
			SetCameraTargetMove( x, z, count );
			// LateDrive moves the rest.
			UpdateAreaChangeMove();

			yield return LoadShopArea();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnCameraMoveInitKitchen()
		{
			// Frees the shop, switches UI to the kitchen, then loads the kitchen.
			ReleaseShopArea();

			SetKitchenUI();
			UpdateTopMenuSkillEffect();

			yield return LoadKitchenArea();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnCameraMoveInitKitchen( float x, float z, int count )
		{
			ReleaseShopArea();

			SetKitchenUI();
			UpdateTopMenuSkillEffect();

			SetCameraTargetMove( x, z, count );
			UpdateAreaChangeMove();

			yield return LoadKitchenArea();
		}

		//--------------------------------------------------------------------

		public IEnumerator OnCameraMoveInitKitchenRestore()
		{
			ReleaseShopArea();

			SetKitchenUI();
			UpdateTopMenuSkillEffect();

			// Puts the saved camera back before the kitchen loads.
			CameraPositionRestore();
			UpdateAreaChangeMove();

			yield return LoadKitchenArea();
		}

		//--------------------------------------------------------------------

		private void ReleaseKitchenArea()
		{
			// Kitchen staff and markers go before the kitchen objects.
			ReleaseKitchenStaff();
			ReleaseKitchenQuickEffect();
			// Deletes and resets the area.
			kitchenObject.DeleteObject();
			kitchenObject.ResetAreaObject(true);
		}

		//--------------------------------------------------------------------

		private void ReleaseShopArea()
		{
			// Dancers and player go with the shop.
			ReleaseStaff();
			ReleaseDancer();
			ReleasePlayer();
			shopObject.DeleteObject();
			shopObject.ResetAreaObject(true);
		}

		//--------------------------------------------------------------------

		private IEnumerator LoadShopArea()
		{
			// Layout and collider first, then the characters.
			yield return shopObject.LoadAll();
			shopObject.CreateCollider();
			// Player and staff need the loaded shop.
			yield return CreatePlayer();
			yield return CreateStaff();
			// Dancers come back while a skill dance is set.
			if( userData_.IsSkillDancePlay() ) {
				yield return CreateDancer();
			}
		}

		//--------------------------------------------------------------------

		private IEnumerator LoadKitchenArea()
		{
			// Layout and collider before the animations that need them.
			yield return kitchenObject.LoadAll();
			kitchenObject.CreateCollider();
			// Cooking animations restart once kitchen objects exist.
			ResumeKitchen();
			yield return CreateKitchenStaff();
			// Markers after the kitchens are placed.
			UpdateKitchenQuickEffect();
		}

		//--------------------------------------------------------------------

		private void SetShopUI()
		{
			// Camera bound to the shop.
			isShopSide = true;
			// The camera mover now works in the shop area.
			main_.cameraMove.Init( Camera.main, shopObject ); 
			shopSideUIObj_.SetActive( true );
			// The shop side shows the kitchen-finish list; the client list and storage panel
			// belong to the kitchen side.
			kitchenScrollObj_.SetActive( true );
			kitchenSideUIObj_.SetActive( false );
			clientWaitScroll_.SetActive( false );
			uio_storage_layer_.gameObject.SetActive(false);
			// メニューを表示している場合はメニューボタンの表示をしなおす
			if( isMenuOpen_ ) {
				// An open tool menu is rebuilt because its buttons depend on the side.
				foreach( GameObject obj in menuButtonObjs_ ) {
					Util.DestroyGameObject( obj );
				}
				menuButtonObjs_.Clear();
				CreateTopMenuOpenButton();
				// In the tutorial the rebuilt buttons are disabled.
				if( userData_.isTutorial ) {
					AllMenuButtonActive( false );
				}
			}
		}

		//--------------------------------------------------------------------

		private void SetKitchenUI()
		{
			// Camera bound to the kitchen.
			isShopSide = false;
			main_.cameraMove.Init( Camera.main, kitchenObject ); 
			kitchenSideUIObj_.SetActive( true );
			// The kitchen side shows waiting clients and the storage panel.
			clientWaitScroll_.SetActive( true );
			uio_storage_layer_.gameObject.SetActive( true );
			shopSideUIObj_.SetActive( false );
			kitchenScrollObj_.SetActive( false );
			// メニューを表示している場合はメニューボタンの表示をしなおす
			if( isMenuOpen_ ) {
				foreach( GameObject obj in menuButtonObjs_ ) {
					Util.DestroyGameObject( obj );
				}
				menuButtonObjs_.Clear();
				// Shop skill mark and kitchen-finish badge are cleared before rebuild.
				uio_UI_.ChangeSpotTag( "skill_onoff_1", 0 );
				uio_UI_.ChangeSpotTag("onoff_badge_02", 0);
				CreateTopMenuOpenButton();
				if( userData_.isTutorial ) {
					AllMenuButtonActive( false );
				}
			}
		}
		#endregion

		#endregion Area

		//--------------------------------------------------------------------

		public void SetActiveListIconScroll( bool isActive )
		{
			// Toggles the list that belongs to the current side.
			if( isShopSide ) {
				kitchenScrollObj_.SetActive( isActive );
			} else {
				clientWaitScroll_.SetActive( isActive );
			}
		}

		//--------------------------------------------------------------------

		public AreaObject MainAreaObject()
		{
			// The area for the current side.
			return isShopSide ? shopObject :kitchenObject;
		}

		//----------------------------------------------------------------------------------

		public void SetShopBgImage( int interior_id )
		{
			// Same id: nothing reloads.
			if( loadShopBgID_ == interior_id ) {
				return ;
			}

			ReleaseShopBgImage();

			// An id of 0 or less falls back to the default background.
			if( interior_id <= 0 ) {
				interior_id = masterData_.mInit.background_id;
			}

			// Remembered so the next call can skip or release it.
			shopBgImage_.sprite = materialData_.GetShopBgImage( interior_id );
			loadShopBgID_ = interior_id;
		}
		
		//----------------------------------------------------------------------------------

		public void ReleaseShopBgImage()
		{
			// Releases only when one is loaded.
			if( 0 < loadShopBgID_ ) {
				shopBgImage_.sprite = null;
				materialData_.ReleaseShopBgImage( loadShopBgID_ );
				loadShopBgID_ = 0;
			}
		}

		public void OnCloseMainMenu()
		{
			// Closes at once with no animation.
			mainMenuOpen_ = false;

			// Releases the spot buttons and resets tags.
			uio_menu_.ReleaseSpotArea();
			uio_menu_.ChangeSpotTag("ctl_changeover", 0);
			uio_menu_.ChangeSpotTag("onoff_event", 0);
			uio_menu_.ChangeSpotTag("onoff_badge_01", 0);
			uio_menu_.ChangeSpotTag("onoff_badge_02", 0);
			uio_menu_.Update();
			// The debug menu button is hidden too.
			uio_menu_layer_.gameObject.SetActive(false);
			menuButton_.SetActive(false);
		}

		public void OnMenuApp()
		{
			// In RELEASE mode this does nothing.
			if( ConstData.APP_MODE.RELEASE != ConstData.appMode ) {
				menuButton_.SetActive( !menuButton_.activeSelf );
			}
		}

		#region Get Reward Effect

		//--------------------------------------------------------------------

		public void GetFoodEffect( Vector3 pos, Sprite sprite )
		{
			// Flies the food icon from the dish position to the food target.
			GameObject obj = new GameObject();
			obj.name = "GetFoodEffect";
			obj.transform.SetParent( uiEffectLayer_, false );
			GetFoodEffect drive = obj.AddComponent<GetFoodEffect>();
			// The target is jittered by up to ±0.1 so several pickups do not overlap.
			drive.SetInit( 
				pos, 
				getFoodTarget_ + new Vector3( Util.RandFloat( -0.1f, 0.1f ), Util.RandFloat( -0.1f, 0.1f ), 0.0f),
				Camera.main.orthographicSize, 
				sprite, 
				new SimpleFunc(
					()=>
					{
						sound_.PlaySe( Sound.SeName.STORAGE );
					}
				)
			);
			// Tracked for cleanup.
			StartCoroutine( drive.Drive() );
			getFoodEffect.Add( drive );
		}

		//--------------------------------------------------------------------

		public void GetExpEffect( Vector3 pos )
		{
			// The callback refreshes the player panel and plays the exp sound.
			GetParticleEffect drive = GetParticleEffect.CreateGetExp( uiEffectLayer_, pos, getExpTarget_, new SimpleFunc(
				()=>
				{
					statusWindow_.UpdatePlayer();
					sound_.PlaySe( Sound.SeName.GET_EXP );
				}
			) );
			// Tracked for cleanup.
			drive.StartDrive();
			getExpEffect.Add( drive );
		}

		//--------------------------------------------------------------------

		public void GetJewelEffect( Vector3 pos )
		{
			// pos is a world point seen by the main camera; it is turned into screen space, then
			// into the UI effect camera's world, so the effect starts where the jewel was seen.
			Vector3 worldPos = uiEffectCamera_.ScreenToWorldPoint( Util.ScreenPosition( pos, mainCamera_ ) );
			GetParticleEffect drive = GetParticleEffect.CreateGetJewel( uiEffectLayer_, worldPos, getJewelTarget_, new SimpleFunc(
				()=>
				{
					statusWindow_.UpdateRunway();
					sound_.PlaySe( Sound.SeName.GET_JEWEL );
				}
			) );
			drive.StartDrive();
			getJewelEffect.Add( drive );
		}

		//--------------------------------------------------------------------

		private void UpdateGetRewardEffect()
		{
			// Destroys finished effects, then removes them.
			foreach( GetParticleEffect drive in getExpEffect ) {
				if( drive.isFinish ) {
					Util.DestroyGameObject( drive.gameObject );
				}
			}
			// Removed after the foreach, since the list cannot change during it.
			getExpEffect.RemoveAll( s => s.isFinish );

			foreach( GetFoodEffect drive in getFoodEffect ) {
				if( drive.isFinish ) {
					Util.DestroyGameObject( drive.gameObject );
				}
			}
			getFoodEffect.RemoveAll( s => s.isFinish );
		
			foreach( GetParticleEffect drive in getJewelEffect ) {
				if( drive.isFinish ) {
					Util.DestroyGameObject( drive.gameObject );
				}
			}
			getJewelEffect.RemoveAll( s => s.isFinish );
		}


		//--------------------------------------------------------------------

		public void ReleaseGetRewardEffect()
		{
			// Releases and clears each list.
			foreach( GetParticleEffect drive in getExpEffect ) {
				drive.Release();
			}
			getExpEffect.Clear();
		
			foreach( GetFoodEffect drive in getFoodEffect ) {
				drive.Release();
			}
			getFoodEffect.Clear();

			foreach( GetParticleEffect drive in getJewelEffect ) {
				drive.Release();
			}
			getJewelEffect.Clear();
		}

		#endregion

		/// <summary>
		/// Buttons from CreateTopMenuOpenButton, destroyed together on close or side change.
		/// </summary>
		List<GameObject>								menuButtonObjs_ = new List<GameObject>();

		public void AllMenuButtonActive( bool isActive )
		{
			// Toggles every menu and status button at once.
			foreach( GameObject obj in menuButtonObjs_ ) {
				obj.SetActive( isActive );
			}
			// Each extra button is null-checked.
			if (null != menuOpenButton_) {
				menuOpenButton_.gameObject.SetActive( isActive );
			}
			if( null != storageButtonObj_ ) {
				storageButtonObj_.SetActive( isActive );
			}
			if( null != menuButtonObj_ ) {
				menuButtonObj_.SetActive( isActive );
			}
			if( statusWindow_ != null ) {
				statusWindow_.SetButtonActive( isActive );
			}
		}

		#region Tutorial
		public IEnumerator Tutorial_clientSet(int order_id, int client_id, bool is_instant = true)
		{
            // Builds a local order for a tutorial client.
            ClientOrder.Order order = new ClientOrder.Order(0, order_id, client_id, 0, 0);
            MClient.One mClient = masterData_.mClient.Get(order.client_id);
            int avatar_id;
            // Same avatar choice as the spawner.
            if (0 < mClient.chara_id) {
                avatar_id = userData_.CharaAvatar(mClient.chara_id);
            } else {
                avatar_id = mClient.avatar_id;
            }

            ClientAvatarControl client = ClientAvatarControl.Create(shopObject.clientLayer, shopObject, order);
            yield return client.script.LoadAvatar(this, avatar_id);
            client.script.SetCamera(mainCamera_);
            client.script.SetBalloonParent(emotionLayer, FieldPosition);

			// Registered before a seat is chosen.
			clientAvatarDict_[order.slot] = client;
			List<SitSeat> sitSeat = shopObject.EnableEmptySitSeat();
			// Takes the first free seat.
			SitSeat reserveSeat = sitSeat[ 0 ];
			client.script.SetStatusMap( statusMap_ );
			client.script.SetSitSeat(reserveSeat);
		    // Instant sits at once; otherwise walks in.
		    if (is_instant) {
				client.script.LoopSittingStart();
			} else {
				client.LoopStart();
			}
			statusWindow_.Update();
			// Status buttons are disabled for the tutorial.
			statusWindow_.SetButtonActive(false);
		}

		public IEnumerator Tutorial_step_200_0_0()
		{
			// Waits for the order button.
			yield return Tutorial_WaitButtonPush("bt_order");
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		private IEnumerator Tutorial_WaitButtonPush( string spotName )
		{
			// Makes a button, waits for a tap, then destroys it.
			bool push = false;
			UIOButton button = UIHelper.CreateUIOButton( uio_UI_, spotName, 3, 1, false );
			GameObject obj = button.gameObject;
			button.onClick.AddListener(
				()=>
				{
					push = true;
				}
			);
			// Checks once per frame.
			while (!push) {
				yield return null;
			}
			// Destroyed once tapped.
			Util.DestroyGameObject(obj);
		}

		public IEnumerator Tutorial_step_300_1_0()
		{
			yield return Tutorial_WaitFoodMaterialGet( TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1 );
		}

		private IEnumerator Tutorial_WaitFoodMaterialGet( int food_material_id )
		{
			// Uses the material's first kitchen.
			int kitchen_id = masterData_.mFoodMaterial.Get(food_material_id).kitchen_ids[0];
			yield return Tutorial_foodMaterialGet( food_material_id, kitchen_id );
			// Waits until food and exp effects end.
			while (0 < getFoodEffect.Count || 0 < getExpEffect.Count) {
				yield return null;
			}
		}

		private IEnumerator Tutorial_foodMaterialGet( int food_material_id, int kitchen_id )
		{
			// キッチンで料理を作成
			Tutorial_CreateCookFinishedItem( kitchen_id, food_material_id );

			// Stops every cooking animation.
			OnAllCookStop();
			// Loops until a valid tap on the kitchen.
			while (true) {
				// 料理を受け取るまで待つ
				while (!Util.IsTouch()) {	// 押されるまで待つ
					yield return null;
				}
				// A press elsewhere is ignored until released.
				if (!Tutorial_IsTouchKitchen(kitchen_id)) {
					while (Util.IsTouch()) { // 押してるのが違うキッチンだったので、離れるまで待つ
						yield return null;
					}
					continue;
				}
				// タッチ開始情報
				Vector2 touchStartPosition = Util.GetTouchPosition2D();
				// Start of a press on the kitchen.
				float touchStartTime = Time.time;
				while (Util.IsTouch()) { // キッチンに有効なタップがされ、離れるまで.
					yield return null;
				}
				// 正式にタップが認められるかチェック
				float distance = Vector2.Distance(touchStartPosition, Util.GetTouchPosition2D());
				// Short, still taps only, and only if the release is over the kitchen.
				if ( distance <= Main.TOUCH_COVER_LENGTH && Time.time - touchStartTime <= Main.TOUCH_COVER_TIME ) {
			 		// 指が離れていた時間か指の位置が違っていなければタップ成功.
					if (Tutorial_IsTouchKitchen(kitchen_id)) {
						// 有効なキッチンに押せているのでOKにする
						break ;
					}
				}
				// Otherwise, try again.
				yield return null;
			}
			sound_.PlaySe( Sound.SeID.BUTTON );
			{
				// Grants exp and money.
				CookFinishedIcon finishedIcon = finishedIcon_[kitchen_id];
				MFoodMaterial.One mMaterial = masterData_.mFoodMaterial.Get( food_material_id );
				// 経験値取得
				userData_.AddPlayerExp( mMaterial.exp );

				userData_.AddMoney( mMaterial.money );

				// kokoo is the last icon.
				int kokoo = finishedIcon.icon.Count - 1;
				IconPair icon = finishedIcon.icon[ kokoo ];
				Vector3 createdPos = icon.obj.transform.position;

				// 経験値エフェクト追加
				if( 0 < mMaterial.exp ) {
					GetExpEffect( createdPos );
				}

				GetFoodEffect(
					createdPos,
					GetFoodAfterIcon( icon.food_id )
				);

				// Removes the icon.
				Util.DestroyGameObject( icon.obj );
				finishedIcon.icon.RemoveAt( kokoo );
			}

			// Refreshes the UI and badge.
			UpdateUI();
			UpdateCookBadge();

			// Cleans up anything left on that kitchen.
			ReleaseFinishedItem( kitchen_id );
		}

		private bool Tutorial_IsTouchKitchen( int kitchen_id )
		{
			// Casts a ray from the mouse through the main camera.
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			int mask = 0;
			// Ignores staff, wall and floor layers.
			mask |= 1 << LayerMask.NameToLayer( ConstData.staffLayerName );
			mask |= 1 << LayerMask.NameToLayer( ConstData.WallColliderLayerName );
			mask |= 1 << LayerMask.NameToLayer( ConstData.FloorColliderLayerName );
			// Inverts the mask to exclude those layers.
			mask = ~mask;
			if( Physics.Raycast( ray, out hit, Mathf.Infinity, mask ) ) {
				GameObject obj = hit.collider.gameObject;

				if ("Kitchen" == obj.tag) {		// キッチン上の食材育成枠かチェック
					// Must be tagged Kitchen and carry a matching FieldItem.
					FieldItem fieldItem = obj.GetComponent<FieldItem>();
					if( null != fieldItem && fieldItem.itemID == kitchen_id ) {
						return true;
					}
				}
			}
			return false;
		}

		private void Tutorial_CreateCookFinishedItem( int kitchen_id, int food_material_id )
		{
			// Builds a dish icon without tap handlers.
			GameObject item = Util.InstantiateGameObject( cooked_item );
			GameObject imageObj = item.transform.Find( "Image" ).gameObject;

			Image image = imageObj.GetComponent<Image>();
			Sprite foodIcon = GetFoodAfterIcon( food_material_id );
			if( null == foodIcon ) {
				foodIcon = defaultSprite_;
			}
			image.sprite = foodIcon;


			RectTransform rectTransform = item.GetComponent<RectTransform>();
			rectTransform.SetParent( finishedCookLayer_ );
			rectTransform.localScale = new Vector3( 1, 1, 1 );

			// Adds the icon to the kitchen's group.
			if( !finishedIcon_.ContainsKey( kitchen_id ) ) {
				finishedIcon_[ kitchen_id ] = new CookFinishedIcon( kitchen_id );
			}
			finishedIcon_[kitchen_id].icon.Add( new IconPair( food_material_id, item ) );
		}

		public IEnumerator Tutorial_step_400_0_0()
		{
			// Waits for the cooking button.
			yield return Tutorial_WaitButtonPush( "bt_cooking" );
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		public IEnumerator Tutorial_step_500_0_0()
		{
			yield return Tutorial_WaitButtonPush( "bt_cooking" );
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		public IEnumerator Tutorial_step_600_0_0()
		{
			// Waits for the order button.
			yield return Tutorial_WaitButtonPush( "bt_order" );
		}

		public IEnumerator Tutorial_step_800_1_0()
		{
			yield return Tutorial_WaitButtonPush( "bt_order" );
		}

		public IEnumerator Tutorial_step_800_5_0()
		{
			// Waits for the second food collection.
			yield return Tutorial_WaitFoodMaterialGet( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1 );
		}

		public IEnumerator Tutorial_step_800_6_0()
		{
			yield return Tutorial_WaitButtonPush( "bt_cooking" );
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		public IEnumerator Tutorial_step_800_9_0()
		{
			yield return Tutorial_WaitFoodMaterialGet( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2 );
		}

		public IEnumerator Tutorial_step_800_10_0()
		{
			yield return Tutorial_WaitButtonPush( "bt_cooking" );
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		public IEnumerator Tutorial_step_800_12_0()
		{
			yield return Tutorial_WaitButtonPush( "bt_order" );
		}

		public IEnumerator Tutorial_step_900_0_0()
		{
			// Waits for the gacha button.
			yield return Tutorial_WaitButtonPush( "btn_gacha" );
		}

		public IEnumerator Tutorial_step_1000_0_0()
		{
			// ステージにタップ反応できるまで待つ
			while (true) {
				// Same tap loop, on the stage.
				while (!Util.IsTouch()) {	// 押されるまで待つ
					yield return null;
				}
				// タップしているのが有効なステージ上か
				if (!Tutorial_IsTouchStage()) {
					// Presses off the stage are ignored.
					while (Util.IsTouch()) { // 押してるのがステージ以外だったので、離れるまで待つ
						yield return null;
					}
					continue ;
				}
				// タッチ開始情報
				Vector2 touchStartPosition = Util.GetTouchPosition2D();
				float touchStartTime = Time.time;
				while (Util.IsTouch()) { // ステージに有効なタップがされ、離れるまで.
					yield return null;
				}
				float distance = Vector2.Distance(touchStartPosition, Util.GetTouchPosition2D());
				// Short, still tap on the stage.
				if ( distance <= Main.TOUCH_COVER_LENGTH && Time.time - touchStartTime <= Main.TOUCH_COVER_TIME ) {
			 		// 指が離れていた時間か指の位置が違っていなければタップ成功.
					if (Tutorial_IsTouchStage()) {
						// 有効なステージに押せているのでOKにする
						break ;
					}
				}
				yield return null;
			}
			sound_.PlaySe( Sound.SeID.BUTTON );
		}

		private bool Tutorial_IsTouchStage()
		{
			// Ray from mouse, same mask.
			Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
			RaycastHit hit = new RaycastHit();
			int mask = 0;
			mask |= 1 << LayerMask.NameToLayer( ConstData.staffLayerName );
			mask |= 1 << LayerMask.NameToLayer( ConstData.WallColliderLayerName );
			mask |= 1 << LayerMask.NameToLayer( ConstData.FloorColliderLayerName );
			mask = ~mask;
			if( Physics.Raycast( ray, out hit, Mathf.Infinity, mask ) ) {
				GameObject obj = hit.collider.gameObject;

				if ("Stage" == obj.tag) { // ステージ上か
					// Stage tag means success.
					return true;
				}
			}
			return false;
		}
		#endregion
	}
}
