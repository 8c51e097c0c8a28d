/*
 * Runs the event screen. It lists the user's tradeable dance and cook events, lets the user swipe
 * between them, and opens the reward, exchange, member, help and dance sub-flows. Awake caches
 * cameras and layout nodes, and Drive loads every UIO layout from the event archive before running
 * MainStep, a coroutine loop that polls mainExec_. Most buttons and drag handlers only write an
 * exec enum field, and the step coroutine that owns that field acts on it on a later frame and
 * resets it to NONE. Textures, 3D avatar models, pooled list views and child scenes are kept in
 * dictionaries and lists so that Release can free them when the scene is torn down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using jp_co_norterix_data;

namespace VelteRo {

// イベント
public class EventDetail : SubScene {

	// ユーザデータ
	UserData userData_;

	// マスターデータ
	MasterData masterData_;

	// マテリアルデータ
	MaterialData materialData_;

	// サウンド
	Sound sound_;

	// カメラ
	GameObject cameraObj_;

	// UI用
	Camera		uiCamera_;
	/// <summary>
	/// The 3D and dialog cameras are switched off while the message room runs (VisitStep) and
	/// switched back on afterwards, so they are held directly rather than looked up each time.
	/// </summary>
	Camera		main3DCamera_;
	Camera		dialogCamera_;
	RectTransform	uiCanvasRect_;
	CanvasScaler	uiCanvasScaler_;
	RectTransform	dialogCanvasRect_;
	CanvasScaler	dialogCanvasScaler_;

	// 背景
	Camera		bgCamera_;
	/// <summary>
	/// Together with bgCamera_, bgRect_ and bgEffectTf_, this is toggled as one group by
	/// SetActiveBgEffect around the dance flow.
	/// </summary>
	Camera		bgEffectCamera_;
	RectTransform	bgRect_;
	Transform	bgEffectTf_;

	// UIOレイヤー
	RectTransform uioTopLayer_ = null;
	/// <summary>
	/// Holds the event panels through the swipe mask created in LoadUIO; the item layer hosts the
	/// sliding detail menu and both scroll lists, and the search layer hosts the friend-search
	/// panel.
	/// </summary>
	RectTransform uioTopListLayer_ = null;
	RectTransform uioItemLayer_ = null;
	RectTransform uioSearchLayer_ = null;
	/// <summary>
	/// Vertical correction in layout units, computed once in LoadUIO and added whenever the search
	/// layer is placed under the member list area.
	/// </summary>
	int setSearchLayerOffset_ = 0;
	RectTransform uioDialogLayer_ = null;
	RectTransform uioHowToRect_ = null;

	// フードリスト・戻るボタン
	Button itemBackButton_ = null;

	// 3Dアバターレイヤー
	Transform avatarLayer_ = null;

	// UIO Prefab
	GameObject uioPrefab_ = null;

	// デフォルト画像
	Sprite defaultSprite_ = null;

	// UIOアーカイブ
	UIOZipArchive	uio_event_archive_ = null;

	// UIO
	UIOHelper uio_01event_top_ = null;
	/// <summary>
	/// Each list holds two preloaded copies of a panel, one per visible slot. Index i of the top_2
	/// list (dance) and index i of the top_3 list (cook) share a slot, and UpdateEventStatus shows
	/// only one of the pair.
	/// </summary>
	List<UIOHelper> uio_01event_top_2_ = new List<UIOHelper>();
	List<UIOHelper> uio_01event_top_3_ = new List<UIOHelper>();
	/// <summary>
	/// Detail menu that slides in for the reward, exchange and member lists; its spots supply the
	/// scroll area and frame geometry used by CreateList and CreateTabScroll.
	/// </summary>
	UIOHelper uio_01event_top_4_ = null;
	UIOHelper uio_event_dialog_ = null;
	UIOHelper uio_friend_search_ = null;
	UIOHelper uio_event_application_ = null;
	UIOHelper uio_event_friend_ = null;
	UIOHelper uio_how_to_ = null;

	// イベント切り替えボタンエリア
	GameObject eventListMaskObj_ = null;

	// 背景フレームイメージ画像
	List<Texture2D> bgTexture_ = new List<Texture2D>();

	// 子シーン
	List<SubScene> subScenes_ = new List<SubScene>();

	/// <summary>
	/// Multiplies the list's horizontal scroll offset in LateUpdate so the avatar layer tracks the
	/// list. With the default 0.00915, a scroll x of 200 moves the avatars by 1.83 units.
	/// </summary>
	[SerializeField]
	private float user_model_scroll_scale = 0.00915f;

	/// <summary>
	/// Requests posted to MainStep. BACK ends the scene's main loop, the two move values swap the
	/// shown event, and the rest start a nested step coroutine.
	/// </summary>
	enum MainExec {
		NONE,
		BACK,
		EVENT_MOVE_LEFT,
		EVENT_MOVE_RIGHT,
		TRADE,
		REWARD_LIST,
		MEMBER,
		DETAIL,
		PLAY
	};
	/// <summary>
	/// Set by button and drag callbacks and cleared by MainStep after each request is handled, so a
	/// request made while a nested step runs waits until that step returns.
	/// </summary>
	MainExec mainExec_ = MainExec.NONE;

	// イベント
	int selectEventIndex_ = 0;
	/// <summary>
	/// Kept equal to eventList_[selectEventIndex_]; both are updated together whenever the
	/// selection moves.
	/// </summary>
	int selectEventID_ = 0;
	/// <summary>
	/// Event IDs sorted ascending, filled by CreateEventList. InitMain reads element 0, so this
	/// list must not be empty when the scene starts.
	/// </summary>
	List<int> eventList_ = new List<int>();
	/// <summary>
	/// Per-event textures loaded on first use from MaterialData and returned by ReleaseEventTexture
	/// using the same keys.
	/// </summary>
	Dictionary<int,Texture> eventTopTextures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> eventIconTextures_ = new Dictionary<int,Texture>();

	/// <summary>
	/// Child scenes stay in subScenes_ only while their step runs, so a forced Release reaches the
	/// ones still open.
	/// </summary>
	void ReleaseSubScenes()
	{
		SubScene.ReleaseSubScene(subScenes_);
	}

	/// <summary>
	/// If the root has not booted, it starts the boot and returns at once, leaving every cached
	/// field unset.
	/// </summary>
	void Awake ()
	{
		if( !Root.IsRootBoot() ){
			Root.RootBoot();
			return;
		}

		// ユーザデータ
		userData_ = UserData.Get();

		// マスターデータ
		masterData_ = MasterData.Get();

		// マテリアルデータ
		materialData_ = MaterialData.Get();

		// サウンド
		sound_ = Sound.Get();

		// カメラ
		Transform cameras = transform.Find("Camera");
		// Each scene camera keeps its own relative depth but is shifted above the deepest camera
		// already present, so this scene draws on top. Every camera also gets the shared screen
		// viewport rect.
		float ui_depth = Util.LargestCameraDepth();
		Rect viewport = Util.ScreenViewPort();
		cameraObj_ = cameras.gameObject;
		bgCamera_ = cameras.Find("BgCamera").GetComponent<Camera>();
		bgCamera_.depth += ui_depth;
		bgCamera_.rect = viewport;

		bgEffectCamera_ = cameras.Find("BgEffectCamera").GetComponent<Camera>();
		bgEffectCamera_.depth += ui_depth;
		bgEffectCamera_.rect = viewport;

		uiCamera_ = cameras.Find("UICamera").GetComponent<Camera>();
		uiCamera_.depth += ui_depth;
		uiCamera_.rect = viewport;

		main3DCamera_ = cameras.Find("3DCamera").GetComponent<Camera>();
		main3DCamera_.depth += ui_depth;
		main3DCamera_.rect = viewport;

		dialogCamera_ = cameras.Find("DialogCamera").GetComponent<Camera>();
		dialogCamera_.depth += ui_depth;
		dialogCamera_.rect = viewport;

		// 背景
		bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
		bgEffectTf_ = transform.Find("BgEffect");

		// UIキャンパス
		uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
		uiCanvasScaler_ = uiCanvasRect_.GetComponent<CanvasScaler>();

		// 表示マスク
		Transform rectMask = uiCanvasRect_.Find("RectMask");

		// コンテンツレイヤー
		uioTopLayer_ = rectMask.Find("UIO_Top").GetComponent<RectTransform>();
		uioTopListLayer_ = rectMask.Find("UIO_TopList").GetComponent<RectTransform>();
		uioItemLayer_ = rectMask.Find("UIO_ItemList").GetComponent<RectTransform>();
		uioSearchLayer_ = rectMask.Find("UIO_Search").GetComponent<RectTransform>();

		// 共通ウィンドウ
		itemBackButton_ = uioItemLayer_.Find("BackButton").GetComponent<Button>();
		// Hidden until a list window opens; each list step rewires its listener when it shows the
		// button.
		itemBackButton_.gameObject.SetActive( false );

		// 3Dアバター
		avatarLayer_ = transform.Find("3DAvatarLayer");

		// ダイアログキャンパス
		dialogCanvasRect_ = transform.Find("DialogCanvas").GetComponent<RectTransform>();
		dialogCanvasScaler_ = dialogCanvasRect_.GetComponent<CanvasScaler>();
		
		Transform dialogRectMask = dialogCanvasRect_.Find("RectMask");

		// UIO_ダイアログ
		uioDialogLayer_ = dialogRectMask.Find("UIO_Dialog").GetComponent<RectTransform>();

		// UIO_How to
		uioHowToRect_ = dialogRectMask.Find("UIO_HowTo").GetComponent<RectTransform>();
	}

	// コルーチンの監視
	public override IEnumerator Drive ()
	{
		// UIOの読み込み
		LoadUIO();

		// メインステップ
		yield return MainStep();
	}

	/// <summary>
	/// Runs after the frame's scroll updates so the avatar row follows the list without a one-frame
	/// lag. It only acts while a variable list exists.
	/// </summary>
	void LateUpdate()
	{
		if (variableListScrollObj_ != null) {
			Vector3 avatar_pos = avatarLayer_.localPosition;
			avatar_pos.x = variableListScrollObj_.ScrollLocalPosition().x * user_model_scroll_scale;
			avatarLayer_.localPosition = avatar_pos;
		}
	}

	// 何か強制的に終了する必要がある場合(ネットワーク切断等)に呼ばれる
	public override void Release ()
	{
		// The help web view is closed first, then child scenes, layouts, 3D models, tab and list
		// pools, and finally the cached textures.
		Util.ReleaseWebView();

		// 子シーン
		ReleaseSubScenes();

		// UIO
		ReleaseUIO();

		// モデル
		ReleaseUserModel();

		// タブ
		ReleaseTab();

		// リスト
		ReleaseScroll();

		// テクスチャー
		ReleaseEventTexture();
		RelaseItemTextures();
	}

	// UIOの読み込み
	bool LoadUIO()
	{
		// Loads every layout in order. Each lookup such as archive[uio_top_name] throws
		// KeyNotFoundException if the archive lacks that entry. The only early exit is a null
		// archive, which returns false before anything else is built.
		uioPrefab_ = UIOHelper.UIOPrefab();

		// デフォルト画像
		defaultSprite_ = Util.LoadDefaultSprite();

		// UIO読み込み
		uio_event_archive_ = UIOZipDataHolder.CreateEvent();
		if( uio_event_archive_ == null ) {
			return false;
		}
		Dictionary<string, byte[]> archive = uio_event_archive_.archive;
		Texture[] textures = uio_event_archive_.textures;

		// _トップ
		string uio_top_name ="01event_top.uio";
		// The top layout is loaded first because the swipe mask, and the two event slots inside
		// it, are made from its "move_gacha" spot.
		uio_01event_top_ = UIOHelper.LoadBinary( uio_top_name, archive[ uio_top_name ], uiCanvasScaler_, uioTopLayer_, uioPrefab_, false );
		uio_01event_top_.Setup( textures );

		// イベント切り替えボタンエリア
		eventListMaskObj_ = uio_01event_top_.CreateSpotObject( "move_gacha", false );
		eventListMaskObj_.name = "Mask";
		// The Image and RectMask2D clip the event panels to the mask rectangle, and the Image also
		// gives the object something to receive the pointer events wired later.
		Image mask_image = eventListMaskObj_.AddComponent<Image>();
		mask_image.sprite = defaultSprite_;
		RectMask2D rect_mask = eventListMaskObj_.AddComponent<RectMask2D>();
		RectTransform event_mask_rt = eventListMaskObj_.GetComponent<RectTransform>();
		Vector2 mask_size = event_mask_rt.sizeDelta;
		{
			string event_top_2 = "01event_top_2.uio";
			// Each panel is loaded twice, once per slot, pinned to the mask's top-left corner, and
			// hidden until UpdateEventStatus picks which type each slot shows.
			for(int i=0;i<2;++i){
				UIOHelper uio = UIOHelper.LoadBinary( event_top_2, archive[ event_top_2 ], uiCanvasScaler_, event_mask_rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.Anchor(0f,1f,0f,1f).Pivot(0f,1f);
				uio_01event_top_2_.Add(uio);
				uio.SetActive(false);
			}
		}
		{
			string event_top_3 = "01event_top_3.uio";
			for(int i=0;i<2;++i){
				UIOHelper uio = UIOHelper.LoadBinary( event_top_3, archive[ event_top_3 ], uiCanvasScaler_, event_mask_rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.Anchor(0f,1f,0f,1f).Pivot(0f,1f);
				uio_01event_top_3_.Add(uio);
				uio.SetActive(false);
			}
		}
		// sizeDelta is read before the four panels are parented under the mask and written back
		// afterwards, so the mask keeps its spot size whatever the loads did to it.
		event_mask_rt.sizeDelta = mask_size;
		EventTrigger event_mask_et = eventListMaskObj_.AddComponent<EventTrigger>();

		// _詳細
		string uio_detail_name ="01event_top_4.uio";
		uio_01event_top_4_ = UIOHelper.LoadBinary( uio_detail_name, archive[ uio_detail_name ], uiCanvasScaler_, uioItemLayer_, uioPrefab_, false );
		uio_01event_top_4_.Setup( textures );

		// _ダイアログ
		string uio_dialog_name = "event_dialog.uio";
		uio_event_dialog_ = UIOHelper.LoadBinary( uio_dialog_name, archive[uio_dialog_name], dialogCanvasScaler_, uioDialogLayer_, uioPrefab_, false );
		uio_event_dialog_.Setup( textures );
		uio_event_dialog_.SetActive( false );

		// _ダイアログ
		string uio_application_name = "event_application.uio";
		uio_event_application_ = UIOHelper.LoadBinary( uio_application_name, archive[uio_application_name], dialogCanvasScaler_, uioDialogLayer_, uioPrefab_, false );
		uio_event_application_.Setup( textures );
		uio_event_application_.SetActive( false );

		// _ダイアログ
		string uio_event_friend_name = "event_friend.uio";
		uio_event_friend_ = UIOHelper.LoadBinary( uio_event_friend_name, archive[uio_event_friend_name], dialogCanvasScaler_, uioDialogLayer_, uioPrefab_, false );
		uio_event_friend_.Setup( textures );
		uio_event_friend_.SetActive( false );

		// _フレンド検索
		string uio_friend_search_name ="friend_sarch.uio";
		uio_friend_search_ = UIOHelper.LoadBinary( uio_friend_search_name, archive[ uio_friend_search_name ], uiCanvasScaler_, uioSearchLayer_, uioPrefab_, true );
		uio_friend_search_.Setup( textures );
		uio_friend_search_.SetActive( false );
		// The offset uses integer division. For example, with a box at y 100 and height 300 inside
		// a scroll area 500 high, it is 100 - (500 - 300) / 2 = 0.
		int scroll_height = uio_01event_top_4_.FindSpot("scroll_area_2").m_height;
		UIO.UIOSpot search_spot = uio_friend_search_.FindSpot("box00000");
		setSearchLayerOffset_ = search_spot.m_y - (scroll_height - search_spot.m_height)/2;

		// _how to
		string uio_how_to_name = "how to.uio";
		uio_how_to_ = UIOHelper.LoadBinary( uio_how_to_name, archive[uio_how_to_name], dialogCanvasScaler_, uioHowToRect_, uioPrefab_, false );
		uio_how_to_.Setup( textures );
		// The whole how-to container is hidden here; HowToStep shows and hides the container
		// rather than the layout itself.
		uioHowToRect_.gameObject.SetActive( false );

		// 背景イメージ
		Texture2D bg = Util.CreateTexture2D( Util.LoadCacheFile( FileName.UIOBg(FileName.UIO_Event) ), FilterMode.Bilinear );
		// The texture is also added to bgTexture_ so that ReleaseUIO can hand it to
		// UIHelper.ReleaseTextures.
		RawImage rimg = bgRect_.GetComponent<RawImage>();
		rimg.texture = bg;
		bgTexture_.Add( bg );

		// 各ダイアログを非表示
		uioDialogLayer_.gameObject.SetActive(false);

		return true;
	}

	/// <summary>
	/// One switch for both background cameras and their targets, used to hide this scene's
	/// background while the dance scene is in front.
	/// </summary>
	void SetActiveBgEffect(bool isActive){
		bgCamera_.gameObject.SetActive(isActive);
		bgEffectCamera_.gameObject.SetActive(isActive);
		bgRect_.gameObject.SetActive(isActive);
		bgEffectTf_.gameObject.SetActive(isActive);
	}

	// UIOの解放
	void ReleaseUIO()
	{
		// クリエイト
		UIOHelper.Release( ref uio_01event_top_ );
		// The list overload releases every helper in the pooled event slots, and the ref overloads
		// take a single helper field.
		UIOHelper.Release( uio_01event_top_2_ );
		UIOHelper.Release( uio_01event_top_3_ );
		UIOHelper.Release( ref uio_01event_top_4_ );
		UIOHelper.Release( ref uio_event_dialog_ );
		UIOHelper.Release( ref uio_friend_search_ );
		UIOHelper.Release( ref uio_how_to_ );
		UIOZipDataHolder.ReleaseEvent();

		// 背景イメージ
		UIHelper.ReleaseTextures( bgTexture_ );
	}

	// メインステップ
	IEnumerator MainStep()
	{
		// オープンシーンSE
		sound_.PlaySe( Sound.SeID.OPEN_SCENE );

		// 初期化
		InitMain();

		// Event swipes always animate the top layout's "move_gacha" spot, which is also the spot
		// the mask was created from.
		UIOHelper main_uio = uio_01event_top_;
		string scroll_spot = "move_gacha";
		while (true) {
			if (mainExec_ != MainExec.NONE) {
				if (mainExec_ == MainExec.BACK) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if (mainExec_ == MainExec.EVENT_MOVE_LEFT) {
					// A left swipe acts only when there are at least two events and index 0 is
					// shown, and it steps forward modulo the count, e.g. with two events (0 + 1) %
					// 2 = 1. Because right only steps back from a non-zero index,
					// selectEventIndex_ stays 0 or 1, matching the two panel slots.
					if (1 < eventList_.Count && selectEventIndex_ == 0) {
						// リスト選択SE
						sound_.PlaySe( Sound.SeID.LIST_MOVE );

						// ボタンエリアの解放
						ReleaseEventButton();

						// Event移動
						selectEventIndex_ = (selectEventIndex_+1)%eventList_.Count;
						selectEventID_ = eventList_[ selectEventIndex_ ];

						// 表示決定
						UpdateEventStatus();

						// アニメーション開始
						main_uio.ChangeSpotTag(scroll_spot, 0, 0, true);
						// Until the spot animation ends, the panels are repositioned every frame
						// so they ride with the moving mask.
						while( !main_uio.IsFinishedAnimation(scroll_spot) ) {
							// 表示座標を更新
							UpdateEventScrollPosition();
							yield return null;
						}

						// 終わった位置を保存
						main_uio.ChangeSpotTag(scroll_spot, 1, 0, true);
						main_uio.Update();

						// 表示座標を更新
						UpdateEventScrollPosition();

						// ボタンエリアの作成
						CreateEventButton();

						// 所属認証/依頼/フレンド申請/検索結果の削除
						ClearMemberList();
					}
				} else if (mainExec_ == MainExec.EVENT_MOVE_RIGHT) {
					// Right moves only from a non-zero index. It steps back one, so index 1
					// returns to 0.
					if (1 < eventList_.Count && 0 < selectEventIndex_) {
						// リスト選択SE
						sound_.PlaySe( Sound.SeID.LIST_MOVE );

						// ボタンエリアの解放
						ReleaseEventButton();

						// Event移動
						selectEventIndex_ = (selectEventIndex_+eventList_.Count-1)%eventList_.Count;
						selectEventID_ = eventList_[ selectEventIndex_ ];

						// 表示決定
						UpdateEventStatus();

						// アニメーション開始
						main_uio.ChangeSpotTag(scroll_spot, 2, 0, true);
						while( !main_uio.IsFinishedAnimation(scroll_spot) ) {
							// 表示座標を更新
							UpdateEventScrollPosition();
							yield return null;
						}

						// 終わった位置を保存
						main_uio.Update();

						// 表示座標を更新
						UpdateEventScrollPosition();

						// ボタンエリアの作成
						CreateEventButton();

						// 所属認証/依頼/フレンド申請/検索結果の削除
						ClearMemberList();
					}
				} else if (mainExec_ == MainExec.TRADE) {
					// The nested steps run inside this loop, so mainExec_ keeps its value until
					// they return and swipes meanwhile are overwritten by the reset below.
					yield return ExchangeStep();
				} else if (mainExec_ == MainExec.REWARD_LIST) {
					yield return RewardStep();
				} else if (mainExec_ == MainExec.MEMBER) {
					yield return MemberStep();
				} else if (mainExec_ == MainExec.DETAIL) {
					yield return HowToStep();
				} else if (mainExec_ == MainExec.PLAY) {
					// Only dance events start play here. The cook panel's buttons post TRADE,
					// MEMBER and DETAIL instead.
					MEvent.One mEvent = masterData_.mEvent.Get( selectEventID_ );
					if( mEvent.is_dance ) {
						// 選択ダンスIDをリセット
						DanceMenu.ResetSelectDance();
						yield return DanceStep();
					}
				}

				// Any request, handled or refused by its guard, is discarded here, so a swipe that
				// fails its condition has no later effect.
				mainExec_ = MainExec.NONE;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Builds the persistent back button, creates the member buckets, selects the first event, and
	/// parks the detail menu at tag 3.
	/// </summary>
	void InitMain()
	{
		// _トップ
		// 戻るボタンの作成
		UIOButton btn_back = UIHelper.CreateUIOButton( uio_01event_top_.CreateSpotObject( "btn_back", true ));
		btn_back.SetPointerFunc(
			() => {
				uio_01event_top_.ChangeSpotTag("btn_back", 0, 0, true);
			},
			() => {
				uio_01event_top_.ChangeSpotTag("btn_back", 1, 0, true);
			}
		);
		btn_back.onClick.AddListener( delegate(){
			mainExec_ = MainExec.BACK;
		});

		// The four buckets are keyed by MemberType values, and ClearMemberList and GetMember index
		// them directly, so these entries must exist before either runs.
		memberList_[MemberType.MEMBER] = new List<int>();
		memberList_[MemberType.FOLLOWER] = new List<int>();
		memberList_[MemberType.FOLLOW] = new List<int>();
		memberList_[MemberType.SEARCH] = new List<int>();

		// 表示をリセット
		CreateEventList();
		// The first sorted event is shown first, and UpdateEventStatus fills both slots before the
		// buttons are attached to slot 0.
		selectEventIndex_ = 0;
		selectEventID_ = eventList_[ selectEventIndex_ ];
		UpdateEventStatus();
		UpdateEventScrollPosition();

		// ボタンエリアの作成
		CreateEventButton();

		// スクロールエリアの作成
		SlideArea slideArea = new SlideArea();
		// A new EventTrigger is added to the mask here and receives the swipe entries built by
		// SetEventScroll.
		EventTrigger event_mask_et = eventListMaskObj_.AddComponent<EventTrigger>();
		SetEventScroll( event_mask_et, slideArea );

		// 座標の確定
		uio_01event_top_.Update();

		// _詳細
		uio_01event_top_4_.ChangeSpotTag( "move_menu", 3, 0, true );
		uio_01event_top_4_.Update();

		// ステータス
		mainExec_ = MainExec.NONE;
	}

	/// <summary>
	/// Collects the event IDs of dance and cook entries whose IsTrade() is true. The result is
	/// sorted ascending, so the order does not depend on the order of the dictionaries.
	/// </summary>
	void CreateEventList()
	{
		// 枠作成
		List<int> eventList = new List<int>();

		// ダンスの確認
		foreach(KeyValuePair<int,UserData.EventDance> kv in userData_.eventDance) {
			UserData.EventDance mEvent = kv.Value;
			if( mEvent.IsTrade() ) {
				eventList.Add( mEvent.event_id );
			}
		}

		// クックの確認
		foreach(KeyValuePair<int,UserData.EventCook> kv in userData_.eventCook) {
			UserData.EventCook mEvent = kv.Value;
			if( mEvent.IsTrade() ) {
				eventList.Add( mEvent.event_id );
			}
		}

		// For example, IDs collected as 7, 3, 5 become 3, 5, 7, and index 0 is then event 3.
		eventList_ = eventList.OrderBy( s => s ).ToList();

	}

	/// <summary>
	/// One SlideArea tracks a single gesture: pointer down starts it, pointer up and end of drag
	/// reset it, and each drag frame tests it for a slide.
	/// </summary>
	void SetEventScroll(EventTrigger trigger, SlideArea slideArea)
	{
		EventTrigger.Entry eventEntryDown = new EventTrigger.Entry();
		eventEntryDown.eventID = EventTriggerType.PointerDown;
		eventEntryDown.callback.AddListener((eventData) => {
			slideArea.TouchStart();
		});
		trigger.triggers.Add(eventEntryDown);

		EventTrigger.Entry eventEntryUp = new EventTrigger.Entry();
		eventEntryUp.eventID = EventTriggerType.PointerUp;
		eventEntryUp.callback.AddListener((eventData) => {
			slideArea.Reset();
		});
		trigger.triggers.Add(eventEntryUp);

		EventTrigger.Entry eventEntryCancel = new EventTrigger.Entry();
		eventEntryCancel.eventID = EventTriggerType.EndDrag;
		eventEntryCancel.callback.AddListener((eventData) => {
			slideArea.Reset();
		});
		trigger.triggers.Add(eventEntryCancel);
		
		EventTrigger.Entry eventEntryMove = new EventTrigger.Entry();
		eventEntryMove.eventID = EventTriggerType.Drag;
		eventEntryMove.callback.AddListener((eventData) => {
			slideArea.TouchMove();
			// The area is reset right after a slide is detected, so one long drag posts one move
			// request instead of one per frame.
			if (slideArea.SlideLeft()) {
				mainExec_ = MainExec.EVENT_MOVE_LEFT;
				slideArea.Reset();
			} else if (slideArea.SlideRight()) {
				mainExec_ = MainExec.EVENT_MOVE_RIGHT;
				slideArea.Reset();
			}
		});
		trigger.triggers.Add(eventEntryMove);		
	}


	/// <summary>
	/// Fills both slot panels from the event list and the user's event state, then sets the page
	/// markers. For each slot it shows the dance or the cook panel and hides the other.
	/// </summary>
	void UpdateEventStatus()
	{
		Date today = new Date();
		for(int i=0;i<2;++i){
			// num = i % count reuses the list when it is short: with a single event, both slots
			// show event 0; with three or more, only the first two are ever shown.
			int num = i%eventList_.Count;
			int event_id = eventList_[ num ];
			MEvent.One mEvent = masterData_.mEvent.Get( event_id );
			UIOHelper uio_event = uio_01event_top_2_[i];
			UIOHelper uio_event_3 = uio_01event_top_3_[i];
			// The top banner texture is loaded once per event ID and reused on later refreshes.
			if( !eventTopTextures_.ContainsKey( event_id ) ) {
				eventTopTextures_[ event_id ] = materialData_.GetEventTop( event_id );
			}
			if( mEvent.is_dance ) {
				UserData.EventDance mEventDance = userData_.eventDance[ event_id ];
				UIOHelper uio = uio_event;
				uio.SetActive( true );
				uio_event_3.SetActive( false );
				uio.SetTexture( "dummy_top", eventTopTextures_[event_id] );
				uio.SetNumber( "num_dancept", mEventDance.event_point );

				// 先行配布
				List<MEventReward.One> earlyList = masterData_.mEventReward.GetEarlyList( event_id );
				if( 0 < earlyList.Count ) {
					MEventReward.One early = earlyList[0];
					// second is the time left until the reward's end date, as a difference of
					// TickSecond values. It is negative once the deadline has passed.
					long second = (long)(early.end_date.TickSecond() - today.TickSecond());
					// Tag 3 covers both a passed deadline and a reached point target. Otherwise
					// the remaining time is shown in the largest fitting units, e.g. a value
					// between one DAY and one DAY plus one HOUR shows day 1, hour 0 and the
					// leftover minutes.
					if( second < 0 || early.point <= mEventDance.event_point ) {
						uio.ChangeSpotTag( "pattern_early", 3, 0, true );
					} else if( second < Date.HOUR ) {
						uio.ChangeSpotTag( "pattern_early", 2, 0, true );
						uio.SetNumber( "num_minute", (int)second/Date.MINUTE );
					} else if( second < Date.DAY ) {
						uio.ChangeSpotTag( "pattern_early", 1, 0, true );
						uio.SetNumber( "num_hour", (int)second/Date.HOUR );
						uio.SetNumber( "num_minute", (int)second%Date.HOUR/Date.MINUTE );
					} else {
						uio.ChangeSpotTag( "pattern_early", 0, 0, true );
						uio.SetNumber( "num_day", (int)second/Date.DAY );
						uio.SetNumber( "num_hour", (int)second%Date.DAY/Date.HOUR );
						uio.SetNumber( "num_minute", (int)second%Date.HOUR/Date.MINUTE );
					}
					uio.SetNumber( "num_needpt", early.point );
					uio.SetTexture( "dummy_earlythum", TradeItemTexture( early ) );
					string[] names = TradeItemName( early );
					uio.SetText( "txt_cardname_01", names[0] );
					uio.SetText( "txt_cardname_02", names[1] );
				} else {
					uio.ChangeSpotTag( "onoff_early", 0, 0, true );
				}

				// 次の報酬まで
				uio.ChangeSpotTag( "onoff_nextbonus", 0, 0, true );
				List<MEventReward.One> rewardList = masterData_.mEventReward.GetRewardList( event_id );
				foreach( MEventReward.One reward in rewardList ) {
					// The scan stops at the first such reward, so the order of GetRewardList
					// decides which one counts as next; if every reward is reached, the block
					// stays hidden.
					if( mEventDance.event_point < reward.point ) {
						uio.ChangeSpotTag( "onoff_nextbonus", 1, 0, true );
						uio.SetTexture( "dummy_nextthum", TradeItemTexture( reward ) );
						uio.SetNumber( "num_nextpt", reward.point );
						break;
					}
				}

				// 募集期間
				if( mEventDance.IsOpen() ) {
					// While recruiting is open, the end marker is off and the play button is
					// enabled; otherwise tag 2 shows the play button in its alternate state, and
					// CreateEventButton makes no play button for a closed event.
					uio.ChangeSpotTag( "onoff_end", 0, 0, true );
					uio.ChangeSpotTag( "btn_play", 0, 0, true );
				} else {
					uio.ChangeSpotTag( "onoff_end", 1, 0, true );
					uio.ChangeSpotTag( "btn_play", 2, 0, true );
				}
				uio.Update();
			} else {
				UserData.EventCook mEventCook = userData_.eventCook[ event_id ];
				UIOHelper uio = uio_event_3;
				uio.SetActive( true );
				uio_event.SetActive( false );
				uio.SetTexture( "dummy_top", eventTopTextures_[event_id] );
				// Cook events also cache an icon texture per event, which is reused by the member
				// rows, the shop rows and the exchange dialog.
				if( !eventIconTextures_.ContainsKey( event_id ) ) {
					eventIconTextures_[ event_id ] = materialData_.GetEvenIcon( event_id );
				}
				uio.SetTexture( "dummy_item_01", eventIconTextures_[event_id] );
				uio.SetTexture( "dummy_item_02", eventIconTextures_[event_id] );
				uio.SetNumber( "num_dancept", mEventCook.event_point );
				uio.ChangeSpotTag( "pattern_early", 0, 0, true );
				uio.ChangeSpotTag( "onoff_early", 1, 0, true );
				// The closed state is passed as the tag choice, so a cook event that is no longer
				// open shows its end marker.
				uio.ChangeSpotTag( "onoff_end", !mEventCook.IsOpen(), 0, true );
				uio.ChangeSpotTag( "btn_play", 3, 0, true );
				uio.Update();
			}
		}
		// With one event, or none, both page markers use tag 2. Otherwise each marker gets the
		// bool for whether its index is selected.
		if( eventList_.Count <= 1 ) {
			uio_01event_top_.ChangeSpotTag( "pattern_page_01", 2, 0, true );
			uio_01event_top_.ChangeSpotTag( "pattern_page_02", 2, 0, true );
		} else {
			uio_01event_top_.ChangeSpotTag( "pattern_page_01", 0 == selectEventIndex_, 0, true );
			uio_01event_top_.ChangeSpotTag( "pattern_page_02", 1 == selectEventIndex_, 0, true );
		}
	}

	/// <summary>
	/// The panels sit inside the mask, so subtracting the mask's current anchored x places each
	/// panel at its spot's x in the top layout while the mask moves during the swipe animation.
	/// </summary>
	void UpdateEventScrollPosition()
	{
		RectTransform rt = eventListMaskObj_.GetComponent<RectTransform>();
		Vector2 anchoredPosition = rt.anchoredPosition;
		UIO.UIOSpot top_spot = uio_01event_top_.FindSpot("anime_gacha3");
		UIO.UIOSpot _2nd_spot = uio_01event_top_.FindSpot("anime_gacha4");
		{
			UIOHelper uio = uio_01event_top_2_[0];
			// The dance panel and the cook panel of a slot share the same position, because only
			// one of them is active at a time.
			uio.Position(top_spot.m_x-anchoredPosition.x,-720);
		}
		{
			UIOHelper uio = uio_01event_top_2_[1];
			uio.Position(_2nd_spot.m_x-anchoredPosition.x,-720);
		}
		{
			UIOHelper uio = uio_01event_top_3_[0];
			uio.Position(top_spot.m_x-anchoredPosition.x,-720);
		}
		{
			UIOHelper uio = uio_01event_top_3_[1];
			uio.Position(_2nd_spot.m_x-anchoredPosition.x,-720);
		}
	}

	/// <summary>
	/// Each cached ID is handed back to MaterialData with the matching release call before the
	/// dictionaries are cleared, so later lookups load fresh textures.
	/// </summary>
	void ReleaseEventTexture()
	{
		foreach( KeyValuePair<int,Texture> val in eventTopTextures_ ) {
			materialData_.ReleaseEventTop( val.Key );
		}
		eventTopTextures_.Clear();

		foreach( KeyValuePair<int,Texture> val in eventIconTextures_ ) {
			materialData_.ReleaseEventIcon( val.Key );
		}
		eventIconTextures_.Clear();
	}

	/// <summary>
	/// Buttons are created only on the selected slot's visible panel. They carry no logic
	/// themselves and only post a MainExec value for MainStep.
	/// </summary>
	void CreateEventButton()
	{
		// 前のボタンを解除
		ReleaseEventButton();

		MEvent.One mEvent = masterData_.mEvent.Get( selectEventID_ );
		if( mEvent.is_dance ) {
			UserData.EventDance mEventDance = userData_.eventDance[ mEvent.event_id ];
			// selectEventIndex_ indexes the two-element slot list directly, which relies on it
			// staying 0 or 1.
			UIOHelper uio = uio_01event_top_2_[ selectEventIndex_ ];
			// 報酬/詳細ボタン
			UIOButton btn_houshuu = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_houshuu", true ) );
			btn_houshuu.SetPointerFunc(
				() => {
					uio.ChangeSpotTag( "btn_houshuu", 0, 0, true );
				},
				() => {
					uio.ChangeSpotTag( "btn_houshuu", 1, 0, true );
				}
			);
			btn_houshuu.onClick.AddListener( delegate(){
				mainExec_ = MainExec.REWARD_LIST;
			});
			UIOButton btn_help = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_help", true ) );
			btn_help.SetPointerFunc(
				() => {
					uio.ChangeSpotTag( "btn_help", 0, 0, true );
				},
				() => {
					uio.ChangeSpotTag( "btn_help", 1, 0, true );
				}
			);
			btn_help.onClick.AddListener( delegate(){
				mainExec_ = MainExec.DETAIL;
			});

			// ゲームボタン
			if( mEventDance.IsOpen() ) {
				// A play button exists only while the dance event's IsOpen() is true, so a closed
				// event cannot post PLAY from this panel.
				UIOButton btn_play = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_play", true ) );
				btn_play.SetPointerFunc(
					() => {
						uio.ChangeSpotTag( "btn_play", 0, 0, true );
					},
					() => {
						uio.ChangeSpotTag( "btn_play", 1, 0, true );
					}
				);
				btn_play.onClick.AddListener( delegate(){
					mainExec_ = MainExec.PLAY;
				});
			}
		} else {
			UserData.EventCook mEventCook = userData_.eventCook[ mEvent.event_id ];
			// The cook panel offers exchange and member buttons in place of rewards and play, plus
			// the same help button.
			UIOHelper uio = uio_01event_top_3_[ selectEventIndex_ ];
			// 交換ボタン
			UIOButton btn_shop = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_shop", true ) );
			btn_shop.SetPointerFunc(
				() => {
					uio.ChangeSpotTag( "btn_shop", 0, 0, true );
				},
				() => {
					uio.ChangeSpotTag( "btn_shop", 1, 0, true );
				}
			);
			btn_shop.onClick.AddListener( delegate(){
				mainExec_ = MainExec.TRADE;
			});
			UIOButton btn_member = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_member", true ) );
			btn_member.SetPointerFunc(
				() => {
					uio.ChangeSpotTag( "btn_member", 0, 0, true );
				},
				() => {
					uio.ChangeSpotTag( "btn_member", 1, 0, true );
				}
			);
			btn_member.onClick.AddListener( delegate(){
				mainExec_ = MainExec.MEMBER;
			});
			UIOButton btn_help = UIHelper.CreateUIOButton( uio.CreateMovedSpotObject( "btn_help", true ) );
			btn_help.SetPointerFunc(
				() => {
					uio.ChangeSpotTag( "btn_help", 0, 0, true );
				},
				() => {
					uio.ChangeSpotTag( "btn_help", 1, 0, true );
				}
			);
			btn_help.onClick.AddListener( delegate(){
				mainExec_ = MainExec.DETAIL;
			});
		}
	}

	/// <summary>
	/// Spot areas are cleared on all four slot panels, not only on the selected one, so no stale
	/// button outlives a swipe.
	/// </summary>
	void ReleaseEventButton()
	{
		foreach( UIOHelper uio in uio_01event_top_2_ ) {
			uio.ReleaseSpotArea();
		}
		foreach( UIOHelper uio in uio_01event_top_3_ ) {
			uio.ReleaseSpotArea();
		}
	}

	/// <summary>
	/// Chooses which set of tabs CreateTabScroll builds: four member tabs, or a single shop or
	/// reward tab.
	/// </summary>
	enum TabType {
		MEMBER,
		REWARD,
		SHOP
	}
	/// <summary>
	/// The first four values line up with the order of the member tabs, and InitMember casts
	/// selectTabIndex_ to this enum on that basis.
	/// </summary>
	enum ListType {
		MEMBER,
		ADMIT,
		REQUEST,
		SEARCH,
		SHOP,
		REWARD
	}

	// タブ
	TabType tabType_ = TabType.MEMBER;
	/// <summary>
	/// Horizontal tab strip shown above the list; it is rebuilt by each list step's init.
	/// </summary>
	SavingScrollObject tabScrollObj_ = null;
	/// <summary>
	/// Index of the highlighted tab. It persists between member visits, so the member list reopens
	/// on the tab used last.
	/// </summary>
	int selectTabIndex_ = 0;
	ListType listType_ = ListType.MEMBER;
	List<GameObject> tabObjs_ = new List<GameObject>();
	List<UIOHelper> tabUIOs_ = new List<UIOHelper>();
	List<Button> tabButtons_ = new List<Button>();
	List<ListType> listTypes_ = new List<ListType>();

	/// <summary>
	/// Builds the tab strip inside "scroll_area_1", with padding and spacing taken from the first
	/// two tab spots so the runtime strip matches the authored layout.
	/// </summary>
	void CreateTabScroll()
	{
		ReleaseTab();
		UIO.UIOSpot scroll_spot = uio_01event_top_4_.FindSpot("scroll_area_1");
		UIO.UIOSpot tab_spot = uio_01event_top_4_.FindSpot("tab_area_1");
		UIO.UIOSpot tab_spot2 = uio_01event_top_4_.FindSpot("tab_area_2");
		tabScrollObj_ = new SavingScrollObject( uioItemLayer_, scroll_spot.m_width, scroll_spot.m_height, false );
		tabScrollObj_.Position( scroll_spot.m_x, -scroll_spot.m_y );
		tabScrollObj_.MovementType( ScrollRect.MovementType.Clamped );
		tabScrollObj_.NormalizedPosition( 0f );
		// For example, a first tab at x 20 that is 100 wide and a second tab at x 130 give a
		// spacing of 130 - (20 + 100) = 10.
		int spacing = tab_spot2.m_x-(tab_spot.m_x+tab_spot.m_width);
		tabScrollObj_.Spacing( spacing );
		int padding_h = tab_spot.m_x-scroll_spot.m_x;
		int padding_t = tab_spot.m_y-scroll_spot.m_y;
		tabScrollObj_.Padding( padding_h, padding_h, padding_t, padding_t );
		Dictionary<string,byte[]> archive = uio_event_archive_.archive;
		Texture[] textures = uio_event_archive_.textures;
		// Every tab is built the same way: a holder object named by its 1-based position, a layout
		// sized to its own bounds, a button on "pattern_tab", and a pool entry that
		// UpdateScrollTab refreshes. All five lists grow in step, except listTypes_ as noted
		// below.
		if( tabType_ == TabType.MEMBER ) {
			// MEMBER
			{
				string tab_member_name = "event_tab_member.uio";
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				// Names run "1", "2", and so on, in the order the tabs are added.
				uioObj.name = (tabUIOs_.Count+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( tab_member_name, archive[tab_member_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
				GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
				Button tabBtn = UIHelper.CreateButton( tabObj );
				tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
				tabObjs_.Add( uioObj );
				tabUIOs_.Add( uio );
				tabButtons_.Add( tabBtn );
				listTypes_.Add(ListType.MEMBER);
			}
			// 所属認証
			{
				string tab_admit_name = "event_tab_admit.uio";
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (tabUIOs_.Count+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( tab_admit_name, archive[tab_admit_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
				GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
				Button tabBtn = UIHelper.CreateButton( tabObj );
				tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
				tabObjs_.Add( uioObj );
				tabUIOs_.Add( uio );
				tabButtons_.Add( tabBtn );
				listTypes_.Add(ListType.ADMIT);
			}
			// リクエスト
			{
				string tab_request_name = "event_tab_request.uio";
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (tabUIOs_.Count+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( tab_request_name, archive[tab_request_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
				GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
				Button tabBtn = UIHelper.CreateButton( tabObj );
				tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
				tabObjs_.Add( uioObj );
				tabUIOs_.Add( uio );
				tabButtons_.Add( tabBtn );
				listTypes_.Add(ListType.REQUEST);
			}
			// ユーザを探す
			{
				string tab_search_name = "event_tab_search.uio";
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (tabUIOs_.Count+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( tab_search_name, archive[tab_search_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
				GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
				Button tabBtn = UIHelper.CreateButton( tabObj );
				tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
				tabObjs_.Add( uioObj );
				tabUIOs_.Add( uio );
				tabButtons_.Add( tabBtn );
				listTypes_.Add(ListType.SEARCH);
			}
		} else if( tabType_ == TabType.SHOP ) {
			string tab_shop_name = "event_tab_shop.uio";
			GameObject uioObj = new GameObject();
			RectTransform rt = uioObj.AddComponent<RectTransform>();
			uioObj.name = (tabUIOs_.Count+1).ToString();
			UIOHelper uio = UIOHelper.LoadBinary( tab_shop_name, archive[tab_shop_name], uiCanvasScaler_, rt, uioPrefab_, false );
			uio.Setup( textures );
			uio.SetScrollPosition(720f);
			rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
			GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
			Button tabBtn = UIHelper.CreateButton( tabObj );
			tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
			tabObjs_.Add( uioObj );
			tabUIOs_.Add( uio );
			tabButtons_.Add( tabBtn );
			listTypes_.Add(ListType.SHOP);
		} else if( tabType_ == TabType.REWARD ) {
			// The reward tab reuses the shop tab's layout file and differs only in the ListType
			// recorded for it.
			string tab_shop_name = "event_tab_shop.uio";
			GameObject uioObj = new GameObject();
			RectTransform rt = uioObj.AddComponent<RectTransform>();
			uioObj.name = (tabUIOs_.Count+1).ToString();
			UIOHelper uio = UIOHelper.LoadBinary( tab_shop_name, archive[tab_shop_name], uiCanvasScaler_, rt, uioPrefab_, false );
			uio.Setup( textures );
			uio.SetScrollPosition(720f);
			rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
			GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
			Button tabBtn = UIHelper.CreateButton( tabObj );
			tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
			tabObjs_.Add( uioObj );
			tabUIOs_.Add( uio );
			tabButtons_.Add( tabBtn );
			listTypes_.Add(ListType.REWARD);
		}
		// 終わり
		{
			// This final entry is added to the strip and the tab lists but records no ListType.
			string tab_shop_name = "event_tab_shop.uio";
			GameObject uioObj = new GameObject();
			RectTransform rt = uioObj.AddComponent<RectTransform>();
			uioObj.name = (tabUIOs_.Count+1).ToString();
			UIOHelper uio = UIOHelper.LoadBinary( tab_shop_name, archive[tab_shop_name], uiCanvasScaler_, rt, uioPrefab_, false );
			uio.Setup( textures );
			uio.SetScrollPosition(720f);
			rt.sizeDelta = new Vector2(uio.m_width,uio.m_height);
			GameObject tabObj = uio.CreateSpotObject("pattern_tab", true);
			Button tabBtn = UIHelper.CreateButton( tabObj );
			tabScrollObj_.AddObject( uioObj, uio.m_width, uio.m_height, UpdateScrollTab );
			tabObjs_.Add( uioObj );
			tabUIOs_.Add( uio );
			tabButtons_.Add( tabBtn );
		}
		// The count committed is listTypes_.Count, which excludes the final entry because it added
		// no ListType.
		tabScrollObj_.ObjectCommit( listTypes_.Count );

		// コミットした一番大きなサイズをセット
		tabScrollObj_.SetFitSize();
	}

	/// <summary>
	/// Releases the tab layouts, destroys the holder objects, clears the buttons and list types,
	/// and releases the strip, which is then set to null so a second call skips it.
	/// </summary>
	void ReleaseTab()
	{
		UIOHelper.Release( tabUIOs_ );
		tabButtons_.Clear();
		Util.DestroyGameObjects( tabObjs_ );
		tabButtons_.Clear();
		listTypes_.Clear();
		if( tabScrollObj_ != null ) {
			tabScrollObj_.Release();
			tabScrollObj_ = null;
		}
	}

	/// <summary>
	/// Listeners are cleared first because pooled tab buttons are rebound each time the strip
	/// refreshes; otherwise one tap would fire every old binding.
	/// </summary>
	void CreateTabButton(UIOHelper uio,Button button,int index)
	{
		button.onClick.RemoveAllListeners();
		// A tap records the tab index and its list type and posts CHANGE_TAB, which MemberStep
		// handles on a later frame.
		button.onClick.AddListener( delegate(){
			memberExec_ = MemberExec.CHANGE_TAB;
			selectTabIndex_ = index;
			listType_ = listTypes_[index];
		});
	}
	/// <summary>
	/// index is the pooled view and count is the data position. The selected tab shows tag 0 and
	/// cannot be tapped, while the others show tag 1 and stay interactive.
	/// </summary>
	void UpdateScrollTab(int index,int count)
	{
		UIOHelper uio = tabUIOs_[index];
		Button btn = tabButtons_[index];
		CreateTabButton( uio, btn, count );
		if( count == selectTabIndex_ ) {
			uio.ChangeSpotTag("pattern_tab",0,0,true);
			btn.interactable = false;
		} else {
			uio.ChangeSpotTag("pattern_tab",1,0,true);
			btn.interactable = true;
		}
	}
	void ReleaseTabScroll()
	{
		UIOHelper.Release( tabUIOs_ );
		tabButtons_.Clear();
		SavingScrollObject.Release( ref tabScrollObj_ );
	}

	// リスト
	Dictionary<int,List<int>> memberList_ = new Dictionary<int,List<int>>();
	/// <summary>
	/// AnotherPlayer records by user ID, filled by GetMember and FriendSearchConnect. The row,
	/// dialog and model code index it directly, so every listed ID must have an entry.
	/// </summary>
	Dictionary<int,AnotherPlayer> playerDict_ = new Dictionary<int,AnotherPlayer>();
	/// <summary>
	/// IDs behind the current list rows: user IDs for the member lists and prize IDs for the shop
	/// and reward lists.
	/// </summary>
	List<int> listItemIDs_ = new List<int>();
	/// <summary>
	/// Pooled scroll list for the current ListType; its scroll offset also drives the avatar layer
	/// in LateUpdate.
	/// </summary>
	SavingScrollObject variableListScrollObj_ = null;
	List<GameObject> variableListObjs_ = new List<GameObject>();
	List<UIOHelper> variableListUIOs_ = new List<UIOHelper>();
	/// <summary>
	/// Item picked in the current list or dialog: a user ID in the member flows and a prize ID in
	/// the exchange flow.
	/// </summary>
	int selectItem_ = 0;

	/// <summary>
	/// Requires the four buckets created by InitMain.
	/// </summary>
	void ClearMemberList()
	{
		memberList_[ MemberType.MEMBER ].Clear();
		memberList_[ MemberType.FOLLOWER ].Clear();
		memberList_[ MemberType.FOLLOW ].Clear();
		memberList_[ MemberType.SEARCH ].Clear();
	}
	/// <summary>
	/// Copies the bucket that matches listType_ into listItemIDs_. The SEARCH type copies nothing,
	/// so the search tab starts with zero rows.
	/// </summary>
	void CreateMemberList()
	{
		listItemIDs_.Clear();
		if( listType_ == ListType.MEMBER ) {
			foreach( int user_id in memberList_[ MemberType.MEMBER ] ) {
				listItemIDs_.Add( user_id );
			}
		} else if( listType_ == ListType.ADMIT ) {
			foreach( int user_id in memberList_[ MemberType.FOLLOWER ] ) {
				listItemIDs_.Add( user_id );
			}
		} else if( listType_ == ListType.REQUEST ) {
			foreach( int user_id in memberList_[ MemberType.FOLLOW ] ) {
				listItemIDs_.Add( user_id );
			}
		}
	}
	/// <summary>
	/// Rows follow GetItemList's order for the selected event, one per shop entry, keyed by prize
	/// ID.
	/// </summary>
	void CreateShopList()
	{
		listItemIDs_.Clear();
		List<MEventShop.One> shopList = masterData_.mEventShop.GetItemList( selectEventID_ );
		foreach( MEventShop.One item in shopList ) {
			listItemIDs_.Add( item.prize_id );
		}
	}
	void CreateRewardList()
	{
		listItemIDs_.Clear();
		List<MEventReward.One> rewardList = masterData_.mEventReward.GetRewardList( selectEventID_ );
		foreach( MEventReward.One item in rewardList ) {
			listItemIDs_.Add( item.prize_id );
		}
	}
	/// <summary>
	/// Rebuilds the list for listType_: it frees the old pool and the models, builds a fresh scroll
	/// from the detail spots, preloads eight row views of the matching layout, and commits the data
	/// count.
	/// </summary>
	void CreateList()
	{
		ReleaseScroll();

		// 念のためモデルの解放
		ReleaseUserModel();

		UIO.UIOSpot scroll_spot = uio_01event_top_4_.FindSpot("scroll_area_2");
		UIO.UIOSpot frame_spot = uio_01event_top_4_.FindSpot("spot_foodarea1");
		UIO.UIOSpot frame_spot2 = uio_01event_top_4_.FindSpot("spot_foodarea2");

		// The top padding comes from the first frame's offset in the scroll area and the bottom
		// padding is zero. The spacing is measured between the first two frames, as for the tabs.
		int padding_h = frame_spot.m_x-scroll_spot.m_x;
		int padding_t = frame_spot.m_y-scroll_spot.m_y;
		int spacing = frame_spot2.m_x-(frame_spot.m_x+frame_spot.m_width);
		variableListScrollObj_ = new SavingScrollObject( uioItemLayer_, scroll_spot.m_width, scroll_spot.m_height, false );
		variableListScrollObj_.Position( scroll_spot.m_x, -scroll_spot.m_y )
		.Padding( padding_h, padding_h, padding_t, 0 )
		.Spacing( spacing );

		Dictionary<string,byte[]> archive = uio_event_archive_.archive;
		Texture[] textures = uio_event_archive_.textures;

		if( listType_ == ListType.MEMBER || listType_ == ListType.ADMIT || listType_ == ListType.REQUEST || listType_ == ListType.SEARCH ) {
			CreateMemberList();
			string member_uio_name = "event_member.uio";
			// Eight views form the recycled pool. The scroll object binds each to a data index
			// through the row update callback, so the number of data rows is not limited to eight.
			for( int i=0;i<8;++i ) {
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (i+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( member_uio_name, archive[member_uio_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				int width = uio.m_uioScene.m_width;
				int height = uio.m_uioScene.m_height;
				UIHelper.CreateButton( uio.CreateSpotObject("win00001", true) );
				// Each pooled view starts hidden; the scroll object positions it and calls the
				// update method when it is bound to a row.
				variableListScrollObj_.AddObject( uioObj, new Vector2( width, height ), UpdateMemberOne );
				variableListObjs_.Add( uioObj );
				variableListUIOs_.Add( uio );
				uioObj.SetActive(false);
			}
		} else if( listType_ == ListType.SHOP ) {
			CreateShopList();
			string item_uio_name = "event_exchange.uio";
			for( int i=0;i<8;++i ) {
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (i+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( item_uio_name, archive[item_uio_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				int width = uio.m_uioScene.m_width;
				int height = uio.m_uioScene.m_height;
				UIHelper.CreateButton( uio.CreateSpotObject("win00000", true) );
				variableListScrollObj_.AddObject( uioObj, new Vector2( width, height ), UpdateShopOne );
				variableListObjs_.Add( uioObj );
				variableListUIOs_.Add( uio );
				uioObj.SetActive(false);
			}
		} else if( listType_ == ListType.REWARD ) {
			CreateRewardList();
			string reward_uio_name = "event_reward.uio";
			for( int i=0;i<8;++i ) {
				GameObject uioObj = new GameObject();
				RectTransform rt = uioObj.AddComponent<RectTransform>();
				uioObj.name = (i+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( reward_uio_name, archive[reward_uio_name], uiCanvasScaler_, rt, uioPrefab_, false );
				uio.Setup( textures );
				uio.SetScrollPosition(720f);
				int width = uio.m_uioScene.m_width;
				int height = uio.m_uioScene.m_height;
				variableListScrollObj_.AddObject( uioObj, new Vector2( width, height ), UpdateRewardOne );
				variableListObjs_.Add( uioObj );
				variableListUIOs_.Add( uio );
				uioObj.SetActive(false);
			}
		}

		// The committed count is the number of data rows, e.g. zero for the search tab, since
		// CreateMemberList adds nothing for it.
		variableListScrollObj_.ObjectCommit( listItemIDs_.Count );
	}

	/// <summary>
	/// Fills a member row from playerDict_ for the user at data position count. index selects the
	/// pooled view and count selects the data.
	/// </summary>
	void UpdateMemberOne(int index,int count)
	{
		GameObject uioObj = variableListObjs_[ index ];
		UIOHelper uio = variableListUIOs_[ index ];
		int user_id = listItemIDs_[ count ];
		AnotherPlayer player = playerDict_[user_id];
		// The profile is cut into two lines of ten characters. With 25 characters, line one is
		// characters 0 to 9 and line two is characters 10 to 18 plus an ellipsis; with 15
		// characters, line two is characters 10 to 14; with 10 or fewer, line two is empty.
		if( 10 < player.profile.Length ) {
			uio.SetText( "txt_comment_01", player.profile.Substring(0,10) );
			if( 20 < player.profile.Length ) {
				uio.SetText( "txt_comment_02", player.profile.Substring(10,9)+"…" );
			} else {
				uio.SetText( "txt_comment_02", player.profile.Substring(10,player.profile.Length-10) );
			}
		} else {
			uio.SetText( "txt_comment_01", player.profile );
			uio.SetText( "txt_comment_02", string.Empty );
		}
		uio.SetText( "txt_username", player.name ); 
		uio.SetNumber( "num_userlv", player.lv );
		// The event icon must already be cached for selectEventID_; UpdateEventStatus caches it
		// for cook events, which are the ones with a member button.
		uio.SetTexture( "dummy_item", eventIconTextures_[selectEventID_] );
		uio.SetNumber( "num_item", player.point );

		// The button found here was created on "win00001" in CreateList and is rebound because
		// pooled rows change users.
		Button clickButton = uioObj.transform.Find("win00001").GetComponent<Button>();
		CreateMemberButton( clickButton, count, true );
	}

	/// <summary>
	/// With enable false, the button is only stripped of listeners, leaving it inert.
	/// </summary>
	void CreateMemberButton(Button button,int count, bool enable)
	{
		button.onClick.RemoveAllListeners();
		if( !enable ) {
			return;
		}
		// count is captured by the closure, so the tap resolves listItemIDs_ at tap time, after
		// any list rebuild.
		button.onClick.AddListener( delegate(){
			selectItem_ = listItemIDs_[ count ];
			memberExec_ = MemberExec.USER_SELECT;
		});
	}

	/// <summary>
	/// Fills a shop row for the prize at data position count, from the shop master, the user's
	/// prize count and the cached event icon.
	/// </summary>
	void UpdateShopOne(int index,int count)
	{
		GameObject uioObj = variableListObjs_[ index ];
		UIOHelper uio = variableListUIOs_[ index ];
		int prize_id = listItemIDs_[ count ];
		MEventShop.One mEventShop = masterData_.mEventShop.Get( prize_id );
		UserData.EventCook mEventCook = userData_.eventCook[ selectEventID_ ];
		// Stock is the trade limit minus prizes already owned; for example a limit of 5 with 5
		// owned gives 0 and shows the sold-out stamp (tag 1).
		int stock = mEventShop.trade_max - userData_.GetEventPrizeCount( prize_id );
		string[] longName = TradeItemName( mEventShop );
		// The two name parts are joined with no separator for the one-line description.
		uio.SetText( "txt_description", longName[0]+longName[1] );
		uio.SetTexture( "dummy_product", TradeItemTexture( mEventShop ) );
		if( !eventIconTextures_.ContainsKey( selectEventID_ ) ) {
			eventIconTextures_[ selectEventID_ ] = materialData_.GetEvenIcon( selectEventID_ );
		}
		uio.SetTexture( "dummy_item", eventIconTextures_[selectEventID_] );
		uio.SetNumber( "num_price", mEventShop.price );
		uio.SetNumber( "num_stock", stock );
		if( 0 < stock ) {
			uio.ChangeSpotTag( "onoff_stamp", 0, 0, true );
		} else {
			uio.ChangeSpotTag( "onoff_stamp", 1, 0, true );
		}

		Button clickButton = uioObj.transform.Find("win00000").GetComponent<Button>();
		CreateShopButton( clickButton, count, true );
	}

	void CreateShopButton(Button button,int count, bool enable)
	{
		button.onClick.RemoveAllListeners();
		if( !enable ) {
			return;
		}
		button.onClick.AddListener( delegate(){
			selectItem_ = listItemIDs_[ count ];
			exchangeExec_ = ExchangeExec.ITEM_SELECT;
		});
	}

	/// <summary>
	/// Fills a reward row for the dance event. The ID in listItemIDs_ is looked up with
	/// mEventReward.Get.
	/// </summary>
	void UpdateRewardOne(int index,int count)
	{
		GameObject uioObj = variableListObjs_[ index ];
		UIOHelper uio = variableListUIOs_[ index ];
		int reward_id = listItemIDs_[ count ];
		MEventReward.One mEventReward = masterData_.mEventReward.Get( reward_id );
		UserData.EventDance mEventDance = userData_.eventDance[ selectEventID_ ];

		uio.SetNumber( "num_point", mEventReward.point );
		string[] longName = TradeItemName( mEventReward );
		uio.SetText( "txt_cardname_02", longName[0] );
		uio.SetText( "txt_cardname_01", longName[1] );
		uio.SetTexture( "dummy_thum", TradeItemTexture( mEventReward ) );
		// Item rewards show their item_num; every other reward type shows a quantity of 1.
		if( 0 < mEventReward.item_id ) {
			uio.SetNumber( "num_nowak", mEventReward.item_num );
		} else {
			uio.SetNumber( "num_nowak", 1 );
		}
		// Tag 0 is used while the user's points are below the requirement, and tag 1 once the
		// points meet or exceed it.
		if( mEventDance.event_point < mEventReward.point ) {
			uio.ChangeSpotTag( "onoff_stamp", 0, 0, true );
		} else {
			uio.ChangeSpotTag( "onoff_stamp", 1, 0, true );
		}
	}

	// アイテムテクスチャー
	Dictionary<int,Texture> common_textures_ = new Dictionary<int,Texture>();
	/// <summary>
	/// One cache per reward category, keyed by the ID passed to the matching loader, so the right
	/// release method can be called for each key.
	/// </summary>
	Dictionary<int,Texture> card_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> interior_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> avatar_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> foodMaterial_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> food_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> item_textures_ = new Dictionary<int,Texture>();
	Dictionary<int,Texture> story_textures_ = new Dictionary<int,Texture>();

	/// <summary>
	/// Walks each cache, hands every key back to its MaterialData release call, then clears the
	/// cache.
	/// </summary>
	void RelaseItemTextures()
	{
		foreach( KeyValuePair<int,Texture> val in common_textures_ ) {
			materialData_.ReleaseCommonIcon( val.Key );
		}
		common_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in card_textures_ ) {
			materialData_.ReleaseCardIcon( val.Key );
		}
		card_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in interior_textures_ ) {
			materialData_.ReleaseInteriorIcon( val.Key );
		}
		interior_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in avatar_textures_ ) {
			materialData_.ReleaseAvatarIcon( val.Key );
		}
		avatar_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in foodMaterial_textures_ ) {
			materialData_.ReleaseFoodAfterIcon( val.Key );
		}
		foodMaterial_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in food_textures_ ) {
			materialData_.ReleaseFoodIcon( val.Key );
		}
		food_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in item_textures_ ) {
			materialData_.ReleaseItemIcon( val.Key );
		}
		item_textures_.Clear();
		foreach( KeyValuePair<int,Texture> val in story_textures_ ) {
			materialData_.ReleaseEventStoryIcon( val.Key );
		}
		story_textures_.Clear();
	}

	/// <summary>
	/// Returns two display strings for a reward or shop entry. The first positive field, in the
	/// order tested here, decides the type, and later fields are ignored. Unused parts stay empty.
	/// </summary>
	string[] TradeItemName(EventRewardOne item)
	{
		string[] longName = new string[]{string.Empty,string.Empty};
		if( 0 < item.money ) {
			// Money shows the amount before the unit, e.g. 500 with unit text U reads "500U";
			// diamonds, next, put the unit first.
			longName[0] = string.Format("{0}{1}", item.money, masterData_.mUtility.money_unit_text );
		} else if( 0 < item.dia ) {
			longName[0] = string.Format("{0}{1}", masterData_.mUtility.dia_unit_text, item.dia );
		} else if( 0 < item.card_id ) {
			MCard.One mCard = masterData_.mCard.Get( item.card_id );
			longName[0] = mCard.name;
			longName[1] = mCard.name2;
		} else if( 0 < item.interior_id ) {
			MInterior.One mInterior = masterData_.mInterior.Get( item.interior_id );
			longName[0] = mInterior.name;
			longName[1] = mInterior.name2;
		} else if( 0 < item.avatar_id ) {
			// Avatars have a single name, so the second part stays empty.
			MAvatar.One mAvatar = masterData_.mAvatar.Get( item.avatar_id );
			longName[0] = mAvatar.name;
		} else if( 0 < item.food_material_id ) {
			MFoodMaterial.One mFoodMaterial = masterData_.mFoodMaterial.Get( item.food_material_id );
			longName[0] = mFoodMaterial.name;
			longName[1] = mFoodMaterial.name2;
		} else if( 0 < item.food_id ) {
			MFood.One mFood = masterData_.mFood.Get( item.food_id );
			longName[0] = mFood.name;
			longName[1] = mFood.name2;
		} else if( 0 < item.recipe_id ) {
			// Recipe entries are named from the food table using recipe_id.
			MFood.One mFood = masterData_.mFood.Get( item.recipe_id );
			longName[0] = mFood.name;
			longName[1] = mFood.name2;
		} else if( 0 < item.item_id ) {
			MItem.One mItem = masterData_.mItem.Get( item.item_id );
			longName[0] = mItem.name;
			longName[1] = mItem.name2;
		} else if( 0 < item.event_story_id ) {
			MEventStory.One mEventStory = masterData_.mEventStory.Get( item.event_story_id );
			longName[0] = mEventStory.name;
			longName[1] = mEventStory.name2;
		}
		return longName;
	}
	/// <summary>
	/// Returns the icon for the same type order as TradeItemName, caching each texture on first
	/// use. It returns null when no field is positive.
	/// </summary>
	Texture TradeItemTexture(EventRewardOne item)
	{
		if( 0 < item.money ) {
			int icon_id = masterData_.mUtility.money_icon;
			if( !common_textures_.ContainsKey( icon_id ) ) {
				common_textures_[ icon_id ] = materialData_.GetCommonIcon(icon_id);
			}
			return common_textures_[ icon_id ];
		} else if( 0 < item.dia ) {
			int icon_id = masterData_.mUtility.dia_icon;
			if( !common_textures_.ContainsKey( icon_id ) ) {
				common_textures_[ icon_id ] = materialData_.GetCommonIcon(icon_id);
			}
			return common_textures_[ icon_id ];
		} else if( 0 < item.card_id ) {
			if( !card_textures_.ContainsKey( item.card_id ) ) {
				card_textures_[ item.card_id ] = materialData_.GetCardIcon(item.card_id);
			}
			return card_textures_[ item.card_id ];
		} else if( 0 < item.interior_id ) {
			// Interior icons are cached by the interior's model_id, not by interior_id, so
			// interiors that share a model share one texture.
			MInterior.One mInterior = masterData_.mInterior.Get( item.interior_id );
			int icon_id = mInterior.model_id;
			if( !interior_textures_.ContainsKey( icon_id ) ) {
				interior_textures_[ icon_id ] = materialData_.GetInteriorIcon(icon_id);
			}
			return interior_textures_[ icon_id ];
		} else if( 0 < item.avatar_id ) {
			if( !avatar_textures_.ContainsKey( item.avatar_id ) ) {
				avatar_textures_[ item.avatar_id ] = materialData_.GetAvatarIcon(item.avatar_id);
			}
			return avatar_textures_[ item.avatar_id ];
		} else if( 0 < item.food_material_id ) {
			// Food material icons come from MainField as sprites, falling back to the default
			// sprite when none is found, and only the sprite's texture is stored.
			if( !foodMaterial_textures_.ContainsKey( item.food_material_id ) ) {
				Sprite sp = MainField.Get().GetFoodAfterIcon(item.food_material_id);
				if( null == sp ) {
					sp = Util.LoadDefaultSprite();
				}
				foodMaterial_textures_[ item.food_material_id ] =  sp.texture;
			}
			return foodMaterial_textures_[ item.food_material_id ];
		} else if( 0 < item.food_id ) {
			if( !food_textures_.ContainsKey( item.food_id ) ) {
				food_textures_[ item.food_id ] = MainField.Get().GetFoodIcon(item.food_id);
			}
			return food_textures_[ item.food_id ];
		} else if( 0 < item.recipe_id ) {
			// Recipes share the food cache, keyed by recipe_id.
			if( !food_textures_.ContainsKey( item.recipe_id ) ) {
				food_textures_[ item.recipe_id ] = MainField.Get().GetFoodIcon(item.recipe_id);
			}
			return food_textures_[ item.recipe_id ];
		} else if( 0 < item.item_id ) {
			if( !item_textures_.ContainsKey( item.item_id ) ) {
				item_textures_[ item.item_id ] = materialData_.GetItemIcon(item.item_id);
			}
			return item_textures_[ item.item_id ];
		} else if( 0 < item.event_story_id ) {
			if( !story_textures_.ContainsKey( item.event_story_id ) ) {
				story_textures_[ item.event_story_id ] = materialData_.GetEventStoryIcon(item.event_story_id);
			}
			return story_textures_[ item.event_story_id ];
		}
		return null;
	}

	/// <summary>
	/// Used both when a list step ends and when CreateList starts, so the list is always rebuilt
	/// from an empty pool.
	/// </summary>
	void ReleaseScroll()
	{
		SavingScrollObject.Release( ref variableListScrollObj_ );
		UIOHelper.Release( variableListUIOs_ );
		Util.DestroyGameObjects( variableListObjs_ );
	}

	/// <summary>
	/// Slides the detail menu in with tag 0, keeping the item and search layers on the animated
	/// spot every frame, then repeats for three more frames after the animation reports finished.
	/// </summary>
	IEnumerator ShowListWindow()
	{
		uio_01event_top_4_.ChangeSpotTag("move_menu",0,0,true);
		while( !uio_01event_top_4_.IsFinishedAnimation("move_menu") ) {
			UpdateMemberWindow();
			yield return null;
		}
		// The three extra frames keep repositioning the layers after the finish is reported.
		for(int i=0;i<3;++i) {
			UpdateMemberWindow();
			yield return null;
		}
	}

	/// <summary>
	/// Same as ShowListWindow but plays tag 2 to slide the menu out.
	/// </summary>
	IEnumerator HideListWindow()
	{
		uio_01event_top_4_.ChangeSpotTag("move_menu",2,0,true);
		while( !uio_01event_top_4_.IsFinishedAnimation("move_menu") ) {
			UpdateMemberWindow();
			yield return null;
		}
		for(int i=0;i<3;++i) {
			UpdateMemberWindow();
			yield return null;
		}
	}

	/// <summary>
	/// The item layer's y follows the "menu_anime" spot. The search layer is placed relative to the
	/// same spot, lowered by the scroll area's top and corrected by setSearchLayerOffset_.
	/// </summary>
	void UpdateMemberWindow()
	{
		UIO.UIOSpot menu_spot = uio_01event_top_4_.FindSpot("menu_anime");
		Vector2 pos = uioItemLayer_.anchoredPosition;
		pos.y = -menu_spot.m_y;
		uioItemLayer_.anchoredPosition = pos;
		UIO.UIOSpot scroll_spot = uio_01event_top_4_.FindSpot("scroll_area_2");
		// This matches the placement in SetFriendSearch, with the menu spot's offset added so the
		// panel moves with the menu.
		uioSearchLayer_.anchoredPosition = new Vector2(menu_spot.m_x, -menu_spot.m_y - scroll_spot.m_y + setSearchLayerOffset_ );
	}

	/// <summary>
	/// Only BACK does anything in RewardStep; any other value is cleared on the next frame.
	/// </summary>
	enum RewardExec {
		NONE,
		BACK,
		ITEM_SELECT
	}
	RewardExec rewardExec_ = RewardExec.NONE;

	/// <summary>
	/// Opens the reward list for the selected event, waits for the back button, then slides the
	/// menu out and frees the list.
	/// </summary>
	IEnumerator RewardStep()
	{
		// オープンメニューSE
		sound_.PlaySe( Sound.SeID.OPEN_MENU );

		yield return InitReward();

		while (true) {
			if (rewardExec_ != RewardExec.NONE) {
				if (rewardExec_ == RewardExec.BACK) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				}
				rewardExec_ = RewardExec.NONE;
			}
			yield return null;
		}

		yield return HideListWindow();

		ReleaseScroll();

		itemBackButton_.gameObject.SetActive( false );
	}
	/// <summary>
	/// Sets the tab and list type before building, since CreateTabScroll and CreateList both branch
	/// on them.
	/// </summary>
	IEnumerator InitReward()
	{
		tabType_ = TabType.REWARD;
		listType_ = ListType.REWARD;

		CreateTabScroll();
		CreateList();

		itemBackButton_.gameObject.SetActive( true );
		// Earlier listeners are removed so the shared back button posts only to this step.
		itemBackButton_.onClick.RemoveAllListeners();
		itemBackButton_.onClick.AddListener( delegate(){
			rewardExec_ = RewardExec.BACK;
		});

		yield return StartCoroutine(ShowListWindow());

		// Cleared after the slide-in, so a tap during the animation is dropped.
		rewardExec_ = RewardExec.NONE;
	}

	/// <summary>
	/// Keys into memberList_. These are plain int keys, which keeps the dictionary typed by int.
	/// </summary>
	static class MemberType {
		public static readonly int MEMBER	= 1;
		public static readonly int FOLLOWER	= 2;
		public static readonly int FOLLOW	= 3;
		public static readonly int SEARCH	= 4;
	}
	/// <summary>
	/// Requests for MemberStep, posted by the tabs, rows, search panel and search result button.
	/// </summary>
	enum MemberExec {
		NONE,
		BACK,
		CHANGE_TAB,
		USER_SELECT,
		SEARCH,
		USER_CODE_COPY,
		VISIT,
		TEAM_ORDER
	}
	MemberExec memberExec_ = MemberExec.NONE;

	/// <summary>
	/// Fetches members from the server, shows the tab strip and list, and then handles tab changes,
	/// row taps, search, code copy, visits and team requests until back is pressed.
	/// </summary>
	IEnumerator MemberStep()
	{
		// オープンメニューSE
		sound_.PlaySe( Sound.SeID.OPEN_MENU );

		yield return InitMember();

		while (true) {
			if (memberExec_ != MemberExec.NONE) {
				if (memberExec_ == MemberExec.BACK) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if (memberExec_ == MemberExec.CHANGE_TAB) {
					sound_.PlaySe( Sound.SeID.TAB );

					// CreateList releases all models first, and the reload started next is not
					// awaited, so the loop stays responsive while the avatars stream in.
					CreateList();
					// 他プレイヤー3Dモデルレイヤー
					StartCoroutine( LoadUserModel() );
					uio_friend_search_.ReleaseSpotArea();
					ReleaseSearchResult();
					// The search tab hides the scroll list and shows the search panel, and every
					// other tab does the reverse.
					if( listType_ == ListType.SEARCH ) {
						variableListScrollObj_.SetActive( false );
						SetFriendSearch();
					} else {
						variableListScrollObj_.SetActive( true );
						uio_friend_search_.SetActive( false );
					}
				} else if (memberExec_ == MemberExec.USER_SELECT) {
					// The dialog used depends on the list the row came from; a row tap on the
					// search tab does nothing.
					if( listType_ == ListType.MEMBER ) {
						yield return MemberProfStep();
					} else if( listType_ == ListType.ADMIT ) {
						yield return MemberFollowerStep();
					} else if( listType_ == ListType.REQUEST ) {
						yield return MemberFollowStep();
					} else if( listType_ == ListType.SEARCH ) {
					}
				} else if (memberExec_ == MemberExec.SEARCH) {
					// An empty code sends no request.
					if (string.Empty != search_user_code_ ) {
						sound_.PlaySe( Sound.SeID.BUTTON );
						yield return FriendSearchConnect();
					}
				} else if (memberExec_ == MemberExec.USER_CODE_COPY) {
					sound_.PlaySe( Sound.SeID.BUTTON );
					Util.CopyString(userData_.user_code);
				} else if (memberExec_ == MemberExec.VISIT) {
					sound_.PlaySe( Sound.SeID.BUTTON );
					yield return VisitStep();
				} else if (memberExec_ == MemberExec.TEAM_ORDER) {
					yield return OrderMember();
				}

				memberExec_ = MemberExec.NONE;
			}
			yield return null;
		}

		ReleaseUserModel();

		yield return HideListWindow();

		ReleaseScroll();

		itemBackButton_.gameObject.SetActive( false );
	}
	/// <summary>
	/// The member lists are refreshed from the server before anything is built, so the first list
	/// reflects current data.
	/// </summary>
	IEnumerator InitMember()
	{
		// メンバー取得
		yield return StartCoroutine(GetMember());
		// どれか一つを開く
		tabType_ = TabType.MEMBER;
		// Reopens the tab used last by casting its index, which relies on the four member tabs
		// being added in ListType order.
		listType_ = (ListType)selectTabIndex_;
		CreateTabScroll();
		CreateList();
		if( listType_ == ListType.SEARCH ) {
			SetFriendSearch();
		} else {
			uio_friend_search_.SetActive( false );
		}

		itemBackButton_.gameObject.SetActive( true );
		itemBackButton_.onClick.RemoveAllListeners();
		itemBackButton_.onClick.AddListener( delegate(){
			memberExec_ = MemberExec.BACK;
		});

		yield return StartCoroutine(ShowListWindow());
		// Models are loaded only after the menu has slid in, and without waiting for them.
		StartCoroutine( LoadUserModel() );

		memberExec_ = MemberExec.NONE;
	}

	// 仲間取得
	IEnumerator GetMember()
	{
		// Requests the member data for the selected event. On a zero result it clears the four
		// buckets and rebuilds them and playerDict_ from the "nakama", "avatar" and "player"
		// arrays.
		SvrConnect connect = SvrConnect.NakamaGetMember( selectEventID_ );
		yield return connect.Connect();

		if( connect.result == SvrConnect.Result.SUCCESSED ) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");
			if (result == 0) {
				Util.Tr("GET MEMBER SUCCESSED");
				// The buckets are cleared only on a zero result, so a failed request keeps the
				// previous contents.
				memberList_[ MemberType.MEMBER ].Clear();
				memberList_[ MemberType.FOLLOWER ].Clear();
				memberList_[ MemberType.FOLLOW ].Clear();
				memberList_[ MemberType.SEARCH ].Clear();
				try {
					// ユーザのリスト
					JSON2Array nakamaArray = responceJson.getJSON2Array("nakama");
					if (nakamaArray != null) {
						for (int i = 0; i < nakamaArray.size(); i++) {
							JSON2Object nakamaObj = nakamaArray.getJSON2Object(i);
							// Status 1 means an accepted member, stored as whichever of the two
							// IDs is not the current user. Any other status is a pending request:
							// the sender goes to FOLLOWER when the user is the target, and the
							// target goes to FOLLOW when the user is the sender.
							int status = nakamaObj.getInt("status");
							int currUserID = nakamaObj.getInt("from_user_id");
							int targetUserID = nakamaObj.getInt("for_user_id");
							int point = nakamaObj.getInt("splash_point");
							// ステータス/現在のユーザID/ターゲットのユーザID/ポイント
							if( status == 1 ) {
								// メンバー
								if( targetUserID != userData_.user_id ) {
									// ユーザIDセット
									memberList_[ MemberType.MEMBER ].Add( targetUserID );
									// 該当プレイヤーが無い場合は作る
									if(!playerDict_.ContainsKey(targetUserID)) {
										playerDict_[targetUserID] = new AnotherPlayer(targetUserID);
									}
									// ポイントセット
									playerDict_[targetUserID].SetPoint( point );
								} else if( currUserID != userData_.user_id ) {
									// ユーザIDセット
									memberList_[ MemberType.MEMBER ].Add( currUserID );
									// 該当プレイヤーが無い場合は作る
									if(!playerDict_.ContainsKey(currUserID)) {
										playerDict_[currUserID] = new AnotherPlayer(currUserID);
									}
									// ポイントセット
									playerDict_[currUserID].SetPoint( point );
								}
							} else {
								// フォロワー
								if( targetUserID == userData_.user_id ) {
									// ユーザIDセット
									memberList_[ MemberType.FOLLOWER ].Add( currUserID );
									// 該当プレイヤーが無い場合は作る
									if(!playerDict_.ContainsKey(currUserID)) {
										playerDict_[currUserID] = new AnotherPlayer(currUserID);
									}
									// ポイントセット
									playerDict_[currUserID].SetPoint( point );
								} else if( currUserID == userData_.user_id ) {
									// ユーザIDセット
									memberList_[ MemberType.FOLLOW ].Add( targetUserID );
									// 該当プレイヤーが無い場合は作る
									if(!playerDict_.ContainsKey(targetUserID)) {
										playerDict_[targetUserID] = new AnotherPlayer(targetUserID);
									}
									// ポイントセット
									playerDict_[targetUserID].SetPoint( point );
								}
							}
						}
					}
					// アバター
					JSON2Array avatarArray = responceJson.getJSON2Array("avatar");
					// Unlike the "nakama" array, this array and the player array are used without
					// a null check.
					for( int i = 0; i < avatarArray.size(); i++ ) {
						JSON2Object avatarObj = avatarArray.getJSON2Object(i);
						int user_id = avatarObj.getInt("user_id");
						int top = avatarObj.getInt("top");
						int bottom = avatarObj.getInt("bottom");
						int hair = avatarObj.getInt("hair");
						int face = avatarObj.getInt("face");
						int eye = avatarObj.getInt("eye");
						// 該当プレイヤーが無い場合は作る
						if(!playerDict_.ContainsKey(user_id)) {
							playerDict_[user_id] = new AnotherPlayer(user_id);
						}
						playerDict_[user_id].SetAvatar( top, bottom, hair, face, eye );
					}
					// プレイヤー
					JSON2Array playerArray = responceJson.getJSON2Array("player");
					for( int i = 0; i < playerArray.size(); i++ ) {
						JSON2Object playerObj = playerArray.getJSON2Object(i);
						int user_id = playerObj.getInt("user_id");
						string name = playerObj.getString("name");
						int lv = playerObj.getInt("lv");
						string profile = playerObj.getString("profile");
						string login = playerObj.getString("updated");

						// 該当プレイヤーが無い場合は作る
						if(!playerDict_.ContainsKey(user_id)) {
							playerDict_[user_id] = new AnotherPlayer(user_id);
						}
						playerDict_[user_id].SetStatus( name, lv, profile, login );
					}
					// アバター/プレイヤー無しはダミー
					foreach( KeyValuePair<int,List<int>> kv in memberList_ ) {
						foreach( int user_id in kv.Value ) {
							if( !playerDict_.ContainsKey(user_id) ) {
								AnotherPlayer dummy = new AnotherPlayer(user_id);
								dummy.SetStatus( string.Empty, 1, string.Empty, string.Empty );
								playerDict_[user_id] = dummy;
							}
						}
					}
				} catch(Exception e) {
					// A parse exception is only logged, which leaves the buckets as far as they
					// were filled.
					Util.Tr(e.StackTrace);
				}
			} else {
				Util.Tr("GET MEMBER ERROR");
				yield return DialogStep( ConstText.ConnectError( result ) );
			}
		} else if( connect.result == SvrConnect.Result.FAILED ) {
			Util.Tr("GET MEMBER FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
		}
	}

	// 仲間キャンセル
	IEnumerator CancelMember()
	{
		// Cancels the tie with selectItem_ for the selected event. A NOT_EXIST result is reported
		// to the user like a success.
		SvrConnect connect = SvrConnect.NakamaCancel(selectEventID_, selectItem_);
		yield return connect.Connect();

		if (connect.result == SvrConnect.Result.SUCCESSED) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");

			if (	result == 0
					|| SvrConnect.NakamaCancelResult.NOT_EXIST == result ) {
				Util.Tr("CANCEL MEMBER SUCCESSED");
				yield return DialogStep( ConstText.TeamOrderCancel() );
			}
			else {
				Util.Tr("CANCEL MEMBER ERROR");
				yield return DialogStep( ConstText.ConnectError( result ) );
			}
		}
		else {
			Util.Tr("CANCEL MEMBER FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
		}
	}

	// フォロワー承諾
	IEnumerator OkMember()
	{
		// Accepts the follower in selectItem_. Success moves the ID from FOLLOWER to MEMBER;
		// NOT_EXIST only removes it. Either way, the row's model is dropped and the list is
		// resized.
		SvrConnect connect = SvrConnect.NakamaOk(selectEventID_, selectItem_);
		yield return connect.Connect();

		if (connect.result == SvrConnect.Result.SUCCESSED) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");

			if (result == 0) {
				Util.Tr("MEMBER OK SUCCESSED");
				yield return DialogStep( ConstText.TeamAgree( playerDict_[ selectItem_ ].name ) );
				// データを許可済に変更
				memberList_[ MemberType.MEMBER ].Add( selectItem_ );
				// List.Remove deletes only the first match and returns false if the ID is absent,
				// so a duplicate entry would stay.
				memberList_[ MemberType.FOLLOWER ].Remove( selectItem_ );
				// モデルを削除
				ReleaseUserModel( selectItem_ );
				CreateMemberList();
				// The list on screen is the follower list, so its new length is the FOLLOWER
				// bucket count that CreateMemberList has just copied.
				variableListScrollObj_.Resize( memberList_[ MemberType.FOLLOWER ].Count );
			} else if ( SvrConnect.NakamaOkResult.NOT_EXIST == result ) {
				// Note: 相手に拒否された
				Util.Tr("MEMBER OK NOT_EXIST");
				yield return DialogStep( ConstText.TeamAgreeNotExist() );
				memberList_[ MemberType.FOLLOWER ].Remove( selectItem_ );
				// モデルを削除
				ReleaseUserModel( selectItem_ );
				CreateMemberList();
				variableListScrollObj_.Resize( memberList_[ MemberType.FOLLOWER ].Count );
			} else if ( SvrConnect.NakamaOkResult.MY_LIMIT == result ) {
				// Note: 自分が人数制限を超えている
				Util.Tr("MEMBER OK MY_LIMIT");
				// Both limit results leave the lists unchanged and only show their dialogs.
				yield return DialogStep( ConstText.TeamAgreeMyLimit() );
			} else if ( SvrConnect.NakamaOkResult.TARGET_LIMIT == result ) {
				// Note: 相手が人数制限を超えている
				Util.Tr("MEMBER OK TARGET_LIMIT");
				yield return DialogStep( ConstText.TeamAgreeTargetLimit() );
			} else {
				Util.Tr("MEMBER OK ERROR");
				yield return DialogStep( ConstText.ConnectError( result ) );
			}
		}
		else {
			Util.Tr("MEMBER OK FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
		}
	}

	// フォロワー拒否
	IEnumerator NgMember()
	{
		// Rejects the follower in selectItem_. Success or NOT_EXIST removes the request from
		// FOLLOWER and shrinks the list, as for an accepted request.
		SvrConnect connect = SvrConnect.NakamaNg(selectEventID_, selectItem_);
		yield return connect.Connect();

		if (connect.result == SvrConnect.Result.SUCCESSED) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");

			if (	result == 0
					|| SvrConnect.NakamaNgResult.NOT_EXIST == result ) {
				Util.Tr("MEMBER NG SUCCESSED");
				yield return DialogStep( ConstText.TeamReject() );
				// データを削除
				memberList_[ MemberType.FOLLOWER ].Remove( selectItem_ );
				// モデルを削除
				ReleaseUserModel( selectItem_ );
				CreateMemberList();
				variableListScrollObj_.Resize( memberList_[ MemberType.FOLLOWER ].Count );
			}
			else {
				Util.Tr("MEMBER NG ERROR");
				yield return DialogStep( ConstText.ConnectError( result ) );
			}
		}
		else {
			Util.Tr("MEMBER NG FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
		}
	}

	// 仲間検索
	IEnumerator FriendSearchConnect()
	{
		// Clears any earlier search result before sending the request.
		ReleaseSearchResult();
		string resultTitle = string.Empty;
		List<string> resultTexts = new List<string>();
		SvrConnect connect = SvrConnect.GetOther( search_user_code_ );
		yield return connect.Connect();

		// Models are freed after the request returns, so the found user's model is the only one
		// loaded on the search tab.
		ReleaseUserModel();

		if( connect.result == SvrConnect.Result.SUCCESSED ) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");

			if (result == 0) {
				Util.Tr("GET OTHER SUCCESSED");
				JSON2Object player = responceJson.getJSON2Object("player");
				// A result counts as found only with a player object, a user_id above zero and a
				// "set_avatar" object; every other path ends in the not-found display.
				if( player == null ) {
				} else {
					int user_id = player.getInt("user_id");
					if( user_id <= 0 ) {
					} else {
						string user_name = player.getString("name");
						int user_lv = player.getInt("lv");
						string user_profile = player.getString("profile");
						string user_login = player.getString("updated");

						JSON2Object avatar = responceJson.getJSON2Object("set_avatar");
						if( avatar == null ) {
						} else {
							int top   = avatar.getInt("top");
							int bottom = avatar.getInt("bottom");
							int hair   = avatar.getInt("hair");
							int face   = avatar.getInt("face");
							int eye    = avatar.getInt("eye");

							// The player record is created or updated with the status first and
							// the avatar second.
							if(!playerDict_.ContainsKey(user_id)) {
								playerDict_[user_id] = new AnotherPlayer(user_id);
							}
							playerDict_[user_id].SetStatus( user_name, user_lv, user_profile, user_login );
							if(!playerDict_.ContainsKey(user_id)) {
								playerDict_[user_id] = new AnotherPlayer(user_id);
							}
							playerDict_[user_id].SetAvatar( top, bottom, hair, face, eye );

							// The found user is kept in the SEARCH bucket, which ClearMemberList
							// and ReleaseSearchResult empty.
							memberList_[ MemberType.SEARCH ].Add( user_id );

							yield return StartCoroutine( LoadSearchUserModel( user_id ) );
							SetSearchUserStatus( user_id );
							yield break;
						}
					}
				}
				// Reached when the player or avatar data is missing or invalid.
				SetSearchUserStatusNotExist();
			} else {
				Util.Tr("GET OTHER ERROR");
				SetSearchUserStatusNotExist();
			}
		}
		else {
			Util.Tr("GET OTHER FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
			SetSearchUserStatusNotExist();
		}
		if( 0 < resultTexts.Count ) {
			yield return StartCoroutine(DialogStep(resultTitle,resultTexts));
		}
	}

	/// <summary>
	/// Sends a team request for selectItem_ to the user's open cook event, taken from
	/// OpenEventCookID, and updates the local buckets to match the server's answer.
	/// </summary>
	IEnumerator OrderMember()
	{
		// イベント一覧、今は表示するのは一つのみ
		int event_id = userData_.OpenEventCookID();
		// With no open cook event, the step ends without a request or a dialog.
		if( event_id <= 0 ) {
			// キャンセル
			yield break;
		}

		SvrConnect connect = SvrConnect.NakamaRequest(event_id, selectItem_);
		yield return connect.Connect();

		if (connect.result == SvrConnect.Result.SUCCESSED) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");
			if( result == 0 ) {
				Util.Tr("MEMBER SUCCESSED");
				yield return DialogStep( ConstText.TeamOrder() );
			} else if( SvrConnect.NakamaRequestResult.ALREADY == result ) {
				Util.Tr("MEMBER ALREADY");
				yield return DialogStep( ConstText.TeamOrderAlready() );
				// The ALREADY result still adds the user to FOLLOW, unless the ID is already
				// there.
				if( !memberList_[ MemberType.FOLLOW ].Contains(selectItem_) ) {
					memberList_[ MemberType.FOLLOW ].Add( selectItem_ );
				}
			} else if( SvrConnect.NakamaRequestResult.BOTH == result ) {
				Util.Tr("MEMBER FOLLOWER");
				yield return DialogStep( ConstText.TeamOrderFollower() );
				// The BOTH result records the user as a follower, so the request shows under the
				// admit tab.
				if( !memberList_[ MemberType.FOLLOWER ].Contains(selectItem_) ) {
					memberList_[ MemberType.FOLLOWER ].Add( selectItem_ );
				}
			} else if( SvrConnect.NakamaRequestResult.MEMBER == result ) {
				Util.Tr("MEMBER FRIEND");
				yield return DialogStep( ConstText.TeamOrderFriend() );
				// The MEMBER result moves the user from FOLLOW to MEMBER.
				memberList_[ MemberType.FOLLOW ].Remove( selectItem_ );
				if( !memberList_[ MemberType.MEMBER ].Contains(selectItem_) ) {
					memberList_[ MemberType.MEMBER ].Add( selectItem_ );
				}
			} else if( SvrConnect.NakamaRequestResult.MY_LIMIT == result || SvrConnect.NakamaRequestResult.MY_LIMIT2 == result ) {
				Util.Tr("MEMBER MY LIMIT");
				yield return DialogStep( ConstText.TeamOrderMyLimit() );
			} else if( SvrConnect.NakamaRequestResult.TARGET_LIMIT == result || SvrConnect.NakamaRequestResult.TARGET_LIMIT2 == result ) {
				Util.Tr("MEMBER MY TARGET LIMIT");
				yield return DialogStep( ConstText.TeamOrderTargetLimit() );
			} else {
				Util.Tr("MEMBER ERROR");
				yield return DialogStep( ConstText.ConnectError( result ) );
			}
		}
		else if( connect.result == SvrConnect.Result.FAILED ) {
			Util.Tr("MEMBER FAILED");
			yield return DialogStep( ConstText.ConnectFailed() );
		}
	}

	/// <summary>
	/// Unpacks a prepared dialog text into the title and lines overload.
	/// </summary>
	IEnumerator DialogStep(ConstText.DialogText dialogText)
	{
		yield return DialogStep(dialogText.title,dialogText.texts);
	}
	IEnumerator DialogStep(string title, List<string> texts)
	{
		// シンプルダイアログ
		GameObject obj = SubScene.Create( SubScene.Name.SimpleDialog );
		SimpleDialog script = obj.GetComponent<SimpleDialog>();
		// The dialog is tracked in subScenes_ while it runs, so a forced Release can close it, and
		// it is removed once it has been released here.
		subScenes_.Add( script );

		// テキストの準備
		script.SetText( title, texts, 18 );
		yield return script.Drive();
		SubScene.ReleaseSubScene( script );
		subScenes_.Remove( script );
	}

	// 他プレイヤー3Dモデル
	bool userLoadFinish_ = false;
	/// <summary>
	/// Loaded avatar models by user ID; each entry owns its holder object and model until released.
	/// </summary>
	Dictionary<int,ModelPair> loadUserModel_ = new Dictionary<int,ModelPair>();
	[SerializeField]
	private float user_model_x = -4f;
	[SerializeField]
	private float user_model_span = 2.25f;

	/// <summary>
	/// Loads any missing avatar for the list rows one at a time and places each model in a row by
	/// list position. userLoadFinish_ is false while this runs.
	/// </summary>
	IEnumerator LoadUserModel()
	{
		userLoadFinish_ = false;

		for( int i=0; i<listItemIDs_.Count; ++i ) {
			int user_id = listItemIDs_[ i ];
			if( !loadUserModel_.ContainsKey( user_id ) ) {
				yield return StartCoroutine(LoadUserModelOne( user_id ));
				// When no model is stored after loading (for example a player with no avatar
				// data), that row is skipped and its slot stays empty.
				if( !loadUserModel_.ContainsKey( user_id ) ) {
					continue;
				}
			}
			Transform tf = loadUserModel_[ user_id ].obj.transform;
			// With the default x and span, row 0 is at -4, row 1 at -1.75, and row 2 at 0.5.
			tf.localPosition = new Vector3( user_model_x+i*user_model_span, 0, 0 );
		}

		userLoadFinish_ = true;
	}
	/// <summary>
	/// Loads the single search result's model and puts it at a fixed spot beside the search panel.
	/// </summary>
	IEnumerator LoadSearchUserModel( int user_id )
	{
		if( !loadUserModel_.ContainsKey( user_id ) ) {
			yield return StartCoroutine(LoadUserModelOne( user_id ));
			if( !loadUserModel_.ContainsKey( user_id ) ) {
				yield break;
			}
		}
		Transform tf = loadUserModel_[ user_id ].obj.transform;
		tf.localPosition = new Vector3( 3.2f, -0.1f, 0 );
	}

	/// <summary>
	/// Builds one avatar model under avatarLayer_ for a player with avatar data; players with an
	/// empty avatar list get no model.
	/// </summary>
	IEnumerator LoadUserModelOne(int user_id)
	{
		AnotherPlayer player = playerDict_[ user_id ];
		if( player.avatar.Count == 0 ) {
			yield break;
		}

		// 3Dモデルレイヤーの作成
		GameObject obj = new GameObject();
		obj.name = "user"+user_id;
		obj.transform.SetParent( avatarLayer_, false );
		// The holder is turned 180 degrees about y, and the model is created in the standing-front
		// motion and moved to the client layer.
		obj.transform.eulerAngles = new Vector3(0,180,0);
		CharaModel model = new CharaModel();
		CharaModel.ModelSetting setting = new CharaModel.ModelSetting();
		setting.motion = ConstData.CHARA_MTN_STAND_FRONT;
		yield return model.CreatePlayer( this, player.avatar, obj.transform, setting );
		model.SetLayer( ConstData.clientLayerName );

		// モデルを削除
		ReleaseUserModel( user_id );
		// Any model stored for this ID while the creation was yielding is released first, so the
		// new pair replaces it rather than orphaning it.
		loadUserModel_[ user_id ] = new ModelPair( obj, model );
	}

	/// <summary>
	/// Frees one user's model if it is loaded; unknown IDs are ignored.
	/// </summary>
	void ReleaseUserModel( int user_id )
	{
		if( !loadUserModel_.ContainsKey( user_id ) ) {
			return;
		}
		loadUserModel_[ user_id ].Release();
		loadUserModel_.Remove( user_id );
	}
	/// <summary>
	/// Frees every loaded model and empties the dictionary.
	/// </summary>
	void ReleaseUserModel()
	{
		foreach( KeyValuePair<int,ModelPair> kv in loadUserModel_ ) {
			kv.Value.Release();
		}
		loadUserModel_.Clear();
	}

	/// <summary>
	/// Pairs the holder object with its model so both are destroyed together.
	/// </summary>
	class ModelPair {
		public ModelPair( GameObject _obj, CharaModel _model )
		{
			obj = _obj;
			model = _model;
		}

		public GameObject	obj {
			get; private set;
		}
		public CharaModel	model {
			get; private set;
		}

		/// <summary>
		/// Each part is released once and nulled, so calling Release again does nothing.
		/// </summary>
		public void Release()
		{
			if( null != model ) {
				model.Release();
				model = null;
			}
			if( null != obj ) {
				Util.DestroyGameObject( obj );
				obj = null;
			}
		}
	}

	/// <summary>
	/// Shared by the three member dialogs; each dialog wires only the values it uses.
	/// </summary>
	enum DialogExec {
		NONE,
		CLOSE,
		OK,
		NG,
		VISIT,
		ORDER_MEMBER
	};
	DialogExec dialogExec_ = DialogExec.NONE;

	/// <summary>
	/// Profile dialog for an accepted member: it closes, or opens the visit and then closes.
	/// </summary>
	IEnumerator MemberProfStep()
	{
		// オープンダイアログSE
		sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

		InitMemberProf();

		while (true) {
			if (dialogExec_ != DialogExec.NONE) {
				if (dialogExec_ == DialogExec.CLOSE) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if( dialogExec_ == DialogExec.VISIT ) {
					sound_.PlaySe( Sound.SeID.BUTTON );
					yield return VisitStep();
					break;
				}
				dialogExec_ = DialogExec.NONE;
			}
			yield return null;
		}

		// Spot buttons are cleared before hiding, so the next dialog can create fresh ones on the
		// same layout.
		uio_event_friend_.ReleaseSpotArea();
		uio_event_friend_.SetActive( false );
		uioDialogLayer_.gameObject.SetActive(false);
	}

	/// <summary>
	/// Shows the friend dialog with the member's name and wires the shared back area, both close
	/// buttons and the visit button.
	/// </summary>
	void InitMemberProf()
	{
		uioDialogLayer_.gameObject.SetActive( true );
		UIOHelper uio = uio_event_friend_;
		uio.SetActive( true );
		// X都度に
		{
			// The "Back" node belongs to the dialog layer and is shared by all dialogs, so its
			// listeners are replaced each time a dialog opens.
			Button btn = uioDialogLayer_.Find("Back").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener( delegate(){
				dialogExec_ = DialogExec.CLOSE;
			});
		}
		UIOButton btn_left = UIHelper.CreateUIOButton( uio, "bt_leftclose", 0, 1, true );
		btn_left.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_right = UIHelper.CreateUIOButton( uio, "bt_rightclose", 0, 1, true );
		btn_right.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_visit = UIHelper.CreateUIOButton( uio, "btn_visit", 0, 1, true );
		btn_visit.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.VISIT;
		});

		uio.SetText( "txt_title", "仲間" );
		uio.SetText( "txt_contents_1", string.Format("{0}さんと", playerDict_[ selectItem_ ].name ) );
		uio.SetText( "txt_contents_2", "仲間になっています" );

		// 更新
		uio.Update();
		// Cleared after wiring, so no earlier value leaks into the new dialog loop.
		dialogExec_ = DialogExec.NONE;
	}

	/// <summary>
	/// Approval dialog for an incoming request: close, visit, or approve through OkMember, each
	/// ending the dialog. NgMember is handled here, but InitMemberFollower wires no button that
	/// posts NG.
	/// </summary>
	IEnumerator MemberFollowerStep()
	{
		// オープンダイアログSE
		sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

		InitMemberFollower();

		while (true) {
			if (dialogExec_ != DialogExec.NONE) {
				if (dialogExec_ == DialogExec.CLOSE) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if (dialogExec_ == DialogExec.VISIT) {
					sound_.PlaySe( Sound.SeID.BUTTON );
					yield return VisitStep();
					break;
				} else if( dialogExec_ == DialogExec.OK ) {
					yield return OkMember();
					break;
				} else if( dialogExec_ == DialogExec.NG ) {
					yield return NgMember();
					break;
				}
				dialogExec_ = DialogExec.NONE;
			}
			yield return null;
		}

		uio_event_friend_.ReleaseSpotArea();
		uio_event_friend_.SetActive( false );
		uioDialogLayer_.gameObject.SetActive(false);
	}

	void InitMemberFollower()
	{
		uioDialogLayer_.gameObject.SetActive( true );
		UIOHelper uio = uio_event_friend_;
		uio.SetActive( true );
		// X都度に
		{
			Button btn = uioDialogLayer_.Find("Back").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener( delegate(){
				dialogExec_ = DialogExec.CLOSE;
			});
		}
		UIOButton btn_left = UIHelper.CreateUIOButton( uio, "bt_leftclose", 0, 1, true );
		btn_left.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_right = UIHelper.CreateUIOButton( uio, "bt_rightclose", 0, 1, true );
		btn_right.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_visit = UIHelper.CreateUIOButton( uio, "btn_visit", 0, 1, true );
		btn_visit.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.VISIT;
		});
		UIOButton btn_ok = UIHelper.CreateUIOButton( uio, "btn_app", 0, 1, true );
		btn_ok.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.OK;
		});

		uio.SetText( "txt_title", "仲間申請の承認" );
		uio.SetText( "txt_contents_1", string.Format("{0}さんの仲間申請を", playerDict_[ selectItem_ ].name) );
		uio.SetText( "txt_contents_2", "承認しますか？" );

		// 更新
		uio.Update();
		dialogExec_ = DialogExec.NONE;
	}

	/// <summary>
	/// Dialog for an outgoing request, on the application layout: close, visit, or resend the
	/// request through OrderMember.
	/// </summary>
	IEnumerator MemberFollowStep()
	{
		// オープンダイアログSE
		sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

		InitMemberFollow();

		while (true) {
			if (dialogExec_ != DialogExec.NONE) {
				if (dialogExec_ == DialogExec.CLOSE) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if (dialogExec_ == DialogExec.ORDER_MEMBER) {
					yield return OrderMember();
					break;
				} else if (dialogExec_ == DialogExec.VISIT) {
					sound_.PlaySe( Sound.SeID.BUTTON );
					yield return VisitStep();
					break;
				}
				dialogExec_ = DialogExec.NONE;
			}
			yield return null;
		}

		uio_event_application_.ReleaseSpotArea();
		uio_event_application_.SetActive( false );
		uioDialogLayer_.gameObject.SetActive(false);
	}

	void InitMemberFollow()
	{
		uioDialogLayer_.gameObject.SetActive( true );
		UIOHelper uio = uio_event_application_;
		uio.SetActive( true );
		// X都度に
		{
			Button btn = uioDialogLayer_.Find("Back").GetComponent<Button>();
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener( delegate(){
				dialogExec_ = DialogExec.CLOSE;
			});
		}
		UIOButton btn_left = UIHelper.CreateUIOButton( uio, "bt_leftclose", 0, 1, true );
		btn_left.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_right = UIHelper.CreateUIOButton( uio, "bt_rightclose", 0, 1, true );
		btn_right.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.CLOSE;
		});
		UIOButton btn_visit = UIHelper.CreateUIOButton( uio, "btn_visit", 0, 1, true );
		btn_visit.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.VISIT;
		});
		UIOButton btn_app = UIHelper.CreateUIOButton( uio, "btn_app", 0, 1, true );
		btn_app.onClick.AddListener( delegate(){
			dialogExec_ = DialogExec.ORDER_MEMBER;
		});

		// Only the first content line is set; the rest of the text comes from the layout.
		uio.SetText( "txt_contents_1", string.Format("{0}さんへ", playerDict_[ selectItem_ ].name) );

		// 更新
		uio.Update();
		dialogExec_ = DialogExec.NONE;
	}

	/// <summary>
	/// Opens the message room for selectItem_. It pauses the avatar models, hides the field's 3D
	/// view and this scene's UI, 3D and dialog cameras, then restores them in reverse once the room
	/// returns.
	/// </summary>
	IEnumerator VisitStep()
	{
		GameObject obj = SubScene.Create( SubScene.Name.MessageRoom );
		MessageRoom script = obj.GetComponent<MessageRoom>();
		subScenes_.Add( script );

		MainField mainFiled = MainField.Get();
		// Every loaded model is suspended, and each one is resumed after the room closes.
		foreach( KeyValuePair<int,ModelPair> kv in loadUserModel_ ) {
			kv.Value.model.Suspend();
		}
		mainFiled.SetActive3D(false);
		uiCamera_.gameObject.SetActive(false);
		main3DCamera_.gameObject.SetActive(false);
		dialogCamera_.gameObject.SetActive(false);
		script.SetUserID( selectItem_ );
		yield return script.Drive();
		SubScene.ReleaseSubScene( script );
		subScenes_.Remove( script );

		// The 0.2 second wait happens before the cameras and 3D field are switched back on.
		yield return new WaitForSeconds(0.2f);

		mainFiled.SetActive3D(true);
		uiCamera_.gameObject.SetActive(true);
		main3DCamera_.gameObject.SetActive(true);
		dialogCamera_.gameObject.SetActive(true);

		foreach( KeyValuePair<int,ModelPair> kv in loadUserModel_ ) {
			kv.Value.model.Resume();
		}

		// LoadingEnd is called on the root once everything is restored.
		Root.Get().LoadingEnd();
	}

	// フレンド検索
	string search_user_code_ = string.Empty;
	/// <summary>
	/// Buttons made for the current search result, destroyed by ReleaseSearchResult.
	/// </summary>
	List<Button> searchButtons_ = new List<Button>();

	/// <summary>
	/// Shows the search panel, builds the ID input over the window spot, wires the search and copy
	/// buttons, and resets the result area to its empty layout.
	/// </summary>
	void SetFriendSearch()
	{
		uio_friend_search_.SetActive( true );
		UIO.UIOSpot menu_spot = uio_01event_top_4_.FindSpot("scroll_area_2"); 
		uioSearchLayer_.anchoredPosition = new Vector2( menu_spot.m_x, -menu_spot.m_y + setSearchLayerOffset_);
		MMessageType.One userCodetype = masterData_.mMessageType.Get("user_code");
		UIO.UIOSpot win_spot = uio_friend_search_.FindSpot("win00000");
		UIO.UIOSpot input_spot = uio_friend_search_.FindSpot("txt_friend_id");
		UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
		// The text offset is the input spot's position relative to the window spot, because the
		// field is created on the window object.
		option.text_x = input_spot.m_x - win_spot.m_x;
		option.text_y = input_spot.m_y - win_spot.m_y;
		
		GameObject input_victim = uio_friend_search_.CreateSpotObject("win00000",true);
		InputField player_name = UIHelper.CreateInputField( input_victim, input_spot.m_height, userCodetype.max_length, string.Empty, option );
		// The code is stored only when editing ends, and MemberStep reads it when SEARCH is
		// posted.
		player_name.onEndEdit.AddListener( (message) => {
			search_user_code_ = message;
		});
		// Refilled with the previous code, so switching tabs keeps what was typed.
		player_name.text = search_user_code_;
		uio_friend_search_.SetText("txt_friend_id",string.Empty);
		UIOButton btn_search = UIHelper.CreateUIOButton( uio_friend_search_, "btn_search", 0, 1, true );
		btn_search.onClick.AddListener( delegate(){
			memberExec_ = MemberExec.SEARCH;
		});
		UIOButton btn_copy = UIHelper.CreateUIOButton( uio_friend_search_, "btn_copy", 0, 1, true );
		btn_copy.onClick.AddListener( delegate(){
			memberExec_ = MemberExec.USER_CODE_COPY;
		});
		uio_friend_search_.SetText("txt_my_id",userData_.user_code);


		// Visit off, application hidden, no message and the result pattern at 0 form the empty
		// state shown before any search.
		uio_friend_search_.ChangeSpotTag("btn_visit",2,0,true);
		uio_friend_search_.ChangeSpotTag("btn_application",0,0,true);
		uio_friend_search_.ChangeSpotTag("pattern_message",2,0,true);
		uio_friend_search_.ChangeSpotTag("pattern_result",0,0,true);
		uio_friend_search_.Update();
	}

	/// <summary>
	/// Fills the result area for a found user. It builds an application button unless the user
	/// found is the current user.
	/// </summary>
	void SetSearchUserStatus(int user_id)
	{
		UIOHelper uio = uio_friend_search_;
		AnotherPlayer player = playerDict_[ user_id ];

		uio.ChangeSpotTag("pattern_result",2,0,true);
		uio.SetText("txt_name", player.name );
		uio.SetNumber("num_level", player.lv );

		// The profile is split by Util.StringSplitLength with 10 and 2; with more than one piece
		// the two-line pattern is used, otherwise the one-line pattern shows the first piece.
		List<string> strs = Util.StringSplitLength( player.profile, 10, 2 );
		if( 1 < strs.Count ) {
			uio.ChangeSpotTag("pattern_message",1,0,true);
			uio.SetText("txt_message_2", strs[0] );
			uio.SetText("txt_message_3", strs[1] );
		} else {
			uio.ChangeSpotTag("pattern_message",0,0,true);
			uio.SetText("txt_message_1", strs[0] );
		}
		// Searching for one's own code shows the result but gives no way to send a request.
		if( user_id == userData_.user_id ) {
			uio.ChangeSpotTag("btn_visit",2,0,true);
			uio.ChangeSpotTag("btn_application",0,0,true);
		} else {
			uio.ChangeSpotTag("btn_visit",0,0,true);
			uio.ChangeSpotTag("btn_application",1,0,true);
			
			UIOButton btn_app = UIHelper.CreateUIOButton( uio, "btn_application", 1, 2, false );
			btn_app.onClick.AddListener( delegate(){
				// The button posts TEAM_ORDER with the found ID, which MemberStep sends through
				// OrderMember.
				selectItem_ = user_id;
				memberExec_ = MemberExec.TEAM_ORDER;
			});
			searchButtons_.Add( btn_app );
		}
	}

	void SetSearchUserStatusNotExist()
	{
		uio_friend_search_.ChangeSpotTag("btn_visit",2,0,true);
		uio_friend_search_.ChangeSpotTag("btn_application",0,0,true);
		uio_friend_search_.ChangeSpotTag("pattern_message",2,0,true);
		uio_friend_search_.ChangeSpotTag("pattern_result",1,0,true);
	}
	/// <summary>
	/// Empties the SEARCH bucket and destroys the result buttons so a new search starts clean.
	/// </summary>
	void ReleaseSearchResult()
	{
		memberList_[ MemberType.SEARCH ].Clear();
		foreach( Button btn in searchButtons_ ) {
			Util.DestroyGameObject( btn.gameObject );
		}
		searchButtons_.Clear();
	}

	/// <summary>
	/// Requests for ExchangeStep: BACK leaves, and ITEM_SELECT opens the confirm dialog for the
	/// tapped row.
	/// </summary>
	enum ExchangeExec {
		NONE,
		BACK,
		ITEM_SELECT
	}
	ExchangeExec exchangeExec_ = ExchangeExec.NONE;

	/// <summary>
	/// Opens the shop list for the selected event and runs the confirm dialog for each tapped item
	/// until back is pressed.
	/// </summary>
	IEnumerator ExchangeStep()
	{
		// オープンメニューSE
		sound_.PlaySe( Sound.SeID.OPEN_MENU );

		yield return InitExchange();

		while (true) {
			if (exchangeExec_ != ExchangeExec.NONE) {
				if (exchangeExec_ == ExchangeExec.BACK) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				} else if (exchangeExec_ == ExchangeExec.ITEM_SELECT) {
					// The list stays open after a purchase, but rows already drawn are not
					// refreshed by this loop.
					yield return ExchangeConfirmStep();
				}
				exchangeExec_ = ExchangeExec.NONE;
			}
			yield return null;
		}

		yield return HideListWindow();

		ReleaseScroll();

		itemBackButton_.gameObject.SetActive( false );
	}
	/// <summary>
	/// The shop list is built with the SHOP tab strip before the menu slides in.
	/// </summary>
	IEnumerator InitExchange()
	{
		tabType_ = TabType.SHOP;
		listType_ = ListType.SHOP;

		CreateTabScroll();
		CreateList();

		itemBackButton_.gameObject.SetActive( true );
		itemBackButton_.onClick.RemoveAllListeners();
		itemBackButton_.onClick.AddListener( delegate(){
			exchangeExec_ = ExchangeExec.BACK;
		});

		yield return ShowListWindow();

		exchangeExec_ = ExchangeExec.NONE;
	}

	/// <summary>
	/// Requests for the exchange confirm dialog.
	/// </summary>
	enum ConfirmExec {
		NONE,
		BACK,
		PLUS,
		MINUS,
		BUY,
		BUY_DIA
	}
	ConfirmExec confirmExec_ = ConfirmExec.NONE;
	/// <summary>
	/// Quantity chosen in the dialog, bounded by the buttons to between 1 and last_num_, which is
	/// the remaining stock.
	/// </summary>
	int buy_num_ = 0;
	int last_num_ = 0;

	/// <summary>
	/// Runs the quantity dialog for selectItem_. Buying ends it on success or failure, while an
	/// unaffordable purchase is ignored and the dialog stays open.
	/// </summary>
	IEnumerator ExchangeConfirmStep()
	{
		// オープンダイアログSE
		sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

		InitExchangeConfirm();

		while (true) {
			if (confirmExec_ != ConfirmExec.NONE) {
				if (confirmExec_ == ConfirmExec.BACK) {
					sound_.PlaySe( Sound.SeID.CANCEL );
					break;
				}else if ( confirmExec_ == ConfirmExec.PLUS ) {
					// Plus stops at the remaining stock: with 3 left, the quantity can rise to 3.
					if( buy_num_ < last_num_ ) {
						// 数量変更SE
						sound_.PlaySe( Sound.SeID.COUNT );
						buy_num_++;
						UpdateDialog();
					}
				}else if ( confirmExec_ == ConfirmExec.MINUS ) {
					// Minus stops at 1, so a zero quantity cannot be reached from the buttons.
					if( 1 < buy_num_ ) {
						// 数量変更SE
						sound_.PlaySe( Sound.SeID.COUNT );
						buy_num_--;
						UpdateDialog();
					}
				}else if ( confirmExec_ == ConfirmExec.BUY ) {
					UserData.EventCook mEvent = userData_.eventCook[selectEventID_];
					MEventShop.One mEventShop = masterData_.mEventShop.Get( selectItem_ );
					// The point price times the quantity must fit the user's event points; for
					// example price 50 with quantity 3 needs at least 150.
					if( mEventShop.price*buy_num_ <= mEvent.event_point ) {
						yield return TradeEventPrize( selectItem_, buy_num_, false );
						break;
					}
				}else if ( confirmExec_ == ConfirmExec.BUY_DIA ) {
					MEventShop.One mEventShop = masterData_.mEventShop.Get( selectItem_ );
					// The diamond route checks the diamond price times the quantity against
					// userData_.coin.
					if( mEventShop.dia_price*buy_num_ <= userData_.coin ) {
						yield return TradeEventPrize( selectItem_, buy_num_, true );
						break;
					}
				}
				confirmExec_ = ConfirmExec.NONE;
			}
			yield return null;
		}

		uio_event_dialog_.ReleaseSpotArea();
		uio_event_dialog_.SetActive( false );
		uioDialogLayer_.gameObject.SetActive(false);
	}

	/// <summary>
	/// Computes the remaining stock, starts the quantity from Util.SmallOf(1, last_num_), wires the
	/// dialog buttons, and fills the icons and description.
	/// </summary>
	void InitExchangeConfirm()
	{
		uioDialogLayer_.gameObject.SetActive( true );
		UIOHelper uio = uio_event_dialog_;
		uio.SetActive( true );

		MEventShop.One mEventShop = masterData_.mEventShop.Get( selectItem_ );
		// The remaining stock is the trade limit minus prizes already owned, the same figure the
		// shop row shows.
		last_num_ = mEventShop.trade_max - userData_.GetEventPrizeCount( selectItem_ );
		buy_num_ = Util.SmallOf( 1, last_num_ );

		// The background box posts BACK, so tapping outside the window closes the dialog.
		UnityEngine.UI.Button bgBtn = UIHelper.CreateButton(uio.CreateSpotObject("box00002",true));
		bgBtn.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.BACK;
		});
		UnityEngine.UI.Button winBtn = UIHelper.CreateButton(uio.CreateSpotObject("box00000",true));
		// The window boxes get buttons with empty handlers, which take taps inside the window so
		// they do not reach the background button.
		winBtn.onClick.AddListener( delegate(){
		});
		UnityEngine.UI.Button exchangeWindow = UIHelper.CreateButton(uio.CreateSpotObject("box00001",true));
		exchangeWindow.onClick.AddListener( delegate(){
		});

		UnityEngine.UI.Button btnLeftClose = UIHelper.CreateButton(uio.CreateSpotObject("bt_leftclose",true));
		btnLeftClose.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.BACK;
		});
		UnityEngine.UI.Button btnRightClose = UIHelper.CreateButton(uio.CreateSpotObject("bt_rightclose",true));
		btnRightClose.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.BACK;
		});
		UnityEngine.UI.Button btnPlus = UIHelper.CreateButton(uio.CreateSpotObject("btn_plus",true));
		btnPlus.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.PLUS;
		});
		UnityEngine.UI.Button btnMinus = UIHelper.CreateButton(uio.CreateSpotObject("btn_minus",true));
		btnMinus.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.MINUS;
		});
		UIOButton btnDia = UIHelper.CreateUIOButton( uio, "btn_dia", 0, 1, true );
		btnDia.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.BUY_DIA;
		});
		UIOButton btnItem = UIHelper.CreateUIOButton( uio, "btn_item", 0, 1, true );
		btnItem.onClick.AddListener( delegate(){
			confirmExec_ = ConfirmExec.BUY;
		});

		// Four icon spots and the product spot are filled from the caches, loading the event icon
		// on first use.
		if( !eventIconTextures_.ContainsKey( selectEventID_ ) ) {
			eventIconTextures_[ selectEventID_ ] = materialData_.GetEvenIcon( selectEventID_ );
		}
		Texture eventIconTexture = eventIconTextures_[selectEventID_];
		uio.SetTexture( "dummy_item_01", eventIconTexture );
		uio.SetTexture( "dummy_item_02", eventIconTexture );
		uio.SetTexture( "dummy_item_03", eventIconTexture );
		uio.SetTexture( "dummy_item_04", eventIconTexture );
		uio.SetTexture( "dummy_product", TradeItemTexture( mEventShop ) );
		string[] longName = TradeItemName( mEventShop );
		uio.SetText( "txt_description", longName[0]+longName[1] );

		UpdateDialog();

		// 更新
		uio.Update();
		confirmExec_ = ConfirmExec.NONE;
	}

	/// <summary>
	/// Redraws prices, stock, quantity, the points total and the diamond button from buy_num_, and
	/// is called after every quantity change.
	/// </summary>
	void UpdateDialog()
	{
		UIOHelper uio = uio_event_dialog_;
		MEventShop.One mEventShop = masterData_.mEventShop.Get( selectItem_ );
		UserData.EventCook mEventCook = userData_.eventCook[ selectEventID_ ];

		uio.SetNumber( "num_price", mEventShop.price );
		uio.SetNumber( "num_stock", mEventShop.trade_max - userData_.GetEventPrizeCount( selectItem_ ) );
		uio.SetNumber( "num_buy", buy_num_ );
		uio.SetNumber( "num_pay", mEventShop.price*buy_num_ );
		uio.SetNumber( "num_possession", mEventCook.event_point );

		// ダイアの切り替え
		int dia = mEventShop.dia_price*buy_num_;
		// The digit count picks the button layout: for example a diamond price of 3 with quantity
		// 4 gives 12, which uses pattern 1 and "num_btn_2".
		if( dia < 10 ) {
			uio.ChangeSpotTag( "pattern_dig", 0, 0, true );
			uio.SetNumber( "num_btn_1", dia );
		} else if( dia < 100 ) {
			uio.ChangeSpotTag( "pattern_dig", 1, 0, true );
			uio.SetNumber( "num_btn_2", dia );
		} else if( dia < 1000 ) {
			uio.ChangeSpotTag( "pattern_dig", 2, 0, true );
			uio.SetNumber( "num_btn_3", dia );
		} else {
			uio.ChangeSpotTag( "pattern_dig", 3, 0, true );
			uio.SetNumber( "num_btn_4", dia );
		}

		// The sold-out stamp shows when no stock remains.
		uio.ChangeSpotTag( "onoff_stamp", last_num_ <= 0, 0, true );
	}

	/// <summary>
	/// Sends the purchase and, on a zero result, updates local state: it records the prizes,
	/// deducts diamonds or event points, and raises the gift count.
	/// </summary>
	IEnumerator TradeEventPrize( int prize_id, int qty, bool use_dia )
	{
		SvrConnect connect = SvrConnect.TradeEventPrize( prize_id, qty, use_dia );
		yield return connect.Connect();
		if( connect.result == SvrConnect.Result.SUCCESSED ) {
			JSON2Object responceJson = connect.GetResponceJson();
			int result = responceJson.getInt("result");

			if (result == 0) {
				Util.Tr("TRADE SUCCESSED");
				sound_.PlaySe( Sound.SeName.BUY );
				MEventShop.One mEventShop = masterData_.mEventShop.Get( selectItem_ );
				// The local update reads buy_num_ and selectItem_ for the quantity and price
				// rather than the qty argument, so those fields must still hold the confirmed
				// purchase when this runs.
				userData_.GetEventPrize( prize_id, buy_num_ );
				if( use_dia ) {
					userData_.SubCoin( mEventShop.dia_price*buy_num_ );
				} else {
					userData_.eventCook[selectEventID_].SubEventPoint( mEventShop.price*buy_num_ );
				}
				userData_.AddGiftCount( buy_num_ );
			} else {
				Util.Tr("TRADE ERROR : "+ responceJson.ToString());
			}
		} else {
			Util.Tr("TRADE FAILED");
		}
	}

	/// <summary>
	/// Runs the dance menu as a child scene until its EventDrive ends. The two callbacks handed to
	/// it hide this scene's cameras and canvases and show them again.
	/// </summary>
	IEnumerator DanceStep()
	{
		GameObject obj = SubScene.Create( SubScene.Name.DanceMenu );
		DanceMenu script = obj.GetComponent<DanceMenu>();
		subScenes_.Add( script );
		script.SetDanceStartFunc(DanceStartFunc,DanceEndFunc);
		yield return script.EventDrive();
		SubScene.ReleaseSubScene( script );
		subScenes_.Remove( script );
	}

	/// <summary>
	/// Hides this scene's cameras, both canvases and the background group.
	/// </summary>
	void DanceStartFunc()
	{
		cameraObj_.SetActive(false);
		uiCanvasRect_.gameObject.SetActive(false);
		dialogCanvasRect_.gameObject.SetActive(false);
		SetActiveBgEffect(false);
	}

	/// <summary>
	/// Restores the views hidden by DanceStartFunc and refreshes the event panels so updated points
	/// and rewards are shown.
	/// </summary>
	void DanceEndFunc()
	{
		cameraObj_.SetActive(true);
		uiCanvasRect_.gameObject.SetActive(true);
		dialogCanvasRect_.gameObject.SetActive(true);
		// 新しいスコアのチェック & 戻ってきたり
		UpdateEventStatus();
		SetActiveBgEffect(true);
	}

	/// <summary>
	/// Shows the help popup with a web view placed on the "spot_web" rectangle, and waits until
	/// either close button is pressed.
	/// </summary>
	IEnumerator HowToStep()
	{
		// ポップアップ起動SE
		sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

		uioHowToRect_.gameObject.SetActive( true );
		// A local flag captured by both close handlers ends the wait loop; no exec field is
		// involved.
		bool back = false;
		{
			uio_how_to_.ChangeSpotTag("bt_leftclose",0,0,true);
			UIOButton btn_close = UIHelper.CreateUIOButton( uio_how_to_, "bt_leftclose", 0, 1, true );
			btn_close.onClick.AddListener( delegate(){
				back = true;
			});
		}
		{
			uio_how_to_.ChangeSpotTag("bt_rightclose",0,0,true);
			UIOButton btn_close = UIHelper.CreateUIOButton( uio_how_to_, "bt_rightclose", 0, 1, true );
			btn_close.onClick.AddListener( delegate(){
				back = true;
			});
		}
		uio_how_to_.Update();

		UIO.UIOSpot spot = uio_how_to_.FindSpot("spot_web");
		// The web view uses the spot's layout coordinates. It is closed below, and also in Release
		// if the scene is torn down while help is open.
		Util.CreateWebView( WebURL.Help, spot.m_x, spot.m_y, spot.m_width, spot.m_height );

		while (true) {
			if( back ) {
				sound_.PlaySe( Sound.SeID.CANCEL );
				break;
			}
			yield return null;
		}

		// ヘルプを削除
		Util.ReleaseWebView();
		// The close buttons' spot areas are cleared so the next visit can create new ones.
		uio_how_to_.ReleaseSpotArea();
		uioHowToRect_.gameObject.SetActive( false );

		yield break;
	}

}
}
