/*
 * Runs the friend menu as a sub-scene. It loads its layouts from an archive and fetches friend
 * data from the server into per-tab lists of user ids and a dictionary of player data keyed by id.
 * It then shows a scrolling tab bar and a reused list of cells for the selected tab. Drive calls
 * LoadUIO, Init and MainStep in that order. Button listeners only set enum fields, which MainStep
 * and each dialog step poll once per frame before starting the matching coroutine. A separate
 * loader coroutine creates avatar models only for list slots near the view, and LateUpdate moves
 * those models along with the list scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using jp_co_norterix_data;

using Debug = UnityEngine.Debug;

namespace VelteRo
{
	/// <summary>
	/// フレンドメニュー
	/// </summary>
	public class FriendMenu : SubScene
	{
		/// <summary>前回選んだカテゴリ</summary>
		private static int selectCategory_ = -1;

		/// <summary>フレンドの種類</summary>
		private static class FriendTab
		{
			/// <summary>フレンド</summary>
			public static readonly int FRIEND = 1;
			/// <summary>Follower</summary>
			public static readonly int FOLLOWER = 2;
			/// <summary>すでにフレンド申請したユーザー</summary>
			public static readonly int FOLLOW = 3;
			/// <summary>おすすめ</summary>
			public static readonly int RECOMMEND = 4;
			/// <summary>検索</summary>
			public static readonly int SEARCH = 5;
			/// <summary>遊びに来たユーザー一覧</summary>
			public static readonly int VISITOR = 6;
			/// <summary>最近遊びに行ったユーザー一覧</summary>
			public static readonly int VISIT = 7;
		}

		/// <summary>メインボタン</summary>
		private enum MainButton { NONE, BACK, CATEGORY, USER_SELECT, SEARCH, USER_CODE_COPY, VISIT, FRIEND_ORDER, }

		/// <summary>フレンドボタン</summary>
		private enum FriendButton { NONE, REMOVE, CANCEL, VISIT, }

		/// <summary>申請者ボタン</summary>
		private enum FollowerButton { NONE, OK, NG, CANCEL, VISIT, }

		/// <summary>申請済みボタン</summary>
		private enum FollowButton { NONE, OK, CANCEL, VISIT, }

		/// <summary>申請</summary>
		private enum FriendOrderButton { NONE, OK, CANCEL, VISIT }

		/// <summary>マスターデータ</summary>
		private MasterData masterData_;
		/// <summary>マテリアルデータ</summary>
		private MaterialData materialData_;
		/// <summary>ユーザーデータ</summary>
		private UserData userData_;
		/// <summary>サウンド</summary>
		private Sound sound_;
		/// <summary>カメラオブジェクト</summary>
		private GameObject cameraObj_;
		/// <summary>UIキャンバス</summary>
		private GameObject uiCanvasObj_;
		/// <summary>ダイアログキャンバス</summary>
		private GameObject dialogCanvasObj_;
		/// <summary>アバターレイヤー</summary>
		private Transform avatarLayer_;
		/// <summary>ダミーダイアログ</summary>
		private GameObject dummy_dialog_;
		/// <summary>プレハブ</summary>
		private GameObject uioPrefab_;
		/// <summary>白画像</summary>
		private Sprite defaultSprite_;
		/// <summary>CanvasScaler</summary>
		private CanvasScaler uiCanvasScaler_;
		/// <summary>CanvasScaler</summary>
		private CanvasScaler dialogCanvasScaler_;
		/// <summary>UIO</summary>
		private RectTransform uio_top_layer_;
		/// <summary>UIO</summary>
		private RectTransform uio_search_layer_;
		/// <summary>UIO</summary>
		private RectTransform uio_dialog_layer_;
		/// <summary>UIO</summary>
		private UIOZipArchive uio_friend_archive_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_top_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_search_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_dialog_1_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_dialog_2_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_dialog_3_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_dialog_4_;
		/// <summary>UIO</summary>
		private UIOHelper uio_friend_dialog_5_;
		/// <summary>タブスクロール用</summary>
		private SavingScrollObject tabScrollObj_;
		/// <summary>フレンドスクロール用</summary>
		private SavingScrollObject friendScrollObj_;
		/// <summary>サブシーン</summary>
		private List<SubScene> subScenes_ = new List<SubScene>();
		/// <summary>フレンドタブ</summary>
		private List<MFriendTab.One> tabGroup_ = new List<MFriendTab.One>();
		/// <summary>ボタン動的生成用</summary>
		private List<UIOHelper> tabUIOs_ = new List<UIOHelper>();
		/// <summary>フレンドタブボタン</summary>
		private List<Button> tabButtons_ = new List<Button>();
		/// <summary>タブのテクスチャ</summary>
		private Dictionary<int, Texture> tabTextures_ = new Dictionary<int, Texture>();
		/// <summary>フレンドコルーチン</summary>
		private IEnumerator createFriendList_;
		/// <summary>フレンドリストを表示したか</summary>
		private bool showListWindow_;
		/// <summary>フレンドリスト</summary>
		private Dictionary<int, List<int>> friendList_ = new Dictionary<int, List<int>>();
		/// <summary>プレイヤー情報</summary>
		private Dictionary<int, AnotherPlayer> playerDict_ = new Dictionary<int, AnotherPlayer>();
		/// <summary>ボタン動的生成用</summary>
		private List<GameObject> itemObjs_ = new List<GameObject>();
		/// <summary>ボタン動的生成用</summary>
		private List<UIOHelper> itemUIOs_ = new List<UIOHelper>();
		/// <summary>ユーザーモデル読み込み</summary>
		private IEnumerator loadUserModelCoroutine_;
		/// <summary>ユーザーモデルを読み込むか</summary>
		private bool loadUserModelDrive_;
		/// <summary>ユーザーモデル</summary>
		private Dictionary<int, ModelPair> loadUserModel_ = new Dictionary<int, ModelPair>();
		/// <summary>アバターの位置</summary>
		[SerializeField] private float user_model_x = -2.8f;
		/// <summary>アバターの間隔</summary>
		[SerializeField] private float user_model_span = 2.253f;
		/// <summary>アバターのスクロール量</summary>
		[SerializeField] private float user_model_scroll_scale = 0.0072f;
		/// <summary>メインボタン</summary>
		private MainButton mainButton_;
		/// <summary>ユーザー選択</summary>
		private int selectTabIndex_;
		/// <summary>ユーザー選択</summary>
		private int tempTabIndex_;
		/// <summary>ユーザー選択</summary>
		private int tempIndex_;
		/// <summary>ユーザー選択</summary>
		private int selectUser_ = 0;
		/// <summary>フレンドボタン</summary>
		private FriendButton friendButton_;
		/// <summary>申請者ボタン</summary>
		private FollowerButton followerButton_;
		/// <summary>申請済みボタン</summary>
		private FollowButton followButton_;
		/// <summary>申請ボタン</summary>
		private FriendOrderButton friendOrderButton_;
		/// <summary>ユーザーの入力</summary>
		private string search_user_code_ = string.Empty;
		/// <summary>ユーザー</summary>
		private int search_user_;
		/// <summary>検索ボタン</summary>
		private List<Button> searchButtons_ = new List<Button>();

		/// <summary>起動時</summary>
		private void Awake()
		{
			// Without a booted root, this boots it and returns at once. Every field stays unset,
			// so none of the singletons or scene objects below are fetched on this pass.
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}

			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			// Camera

			Transform cameraTf = transform.Find("Camera");
			// Each of the three cameras has the value from Util.LargestCameraDepth added to its
			// own depth, which keeps their order among themselves while moving them by that
			// amount. All three cameras share the same viewport rect.
			float largestSceneCamera = Util.LargestCameraDepth();
			Rect cameraSafeArea = Util.ScreenViewPort();

			cameraObj_ = cameraTf.gameObject;

			Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
			uiCamera.depth += largestSceneCamera;
			uiCamera.rect = cameraSafeArea;

			Camera modelCamera = cameraTf.Find("3DCamera").GetComponent<Camera>();
			modelCamera.depth += largestSceneCamera;
			modelCamera.rect = cameraSafeArea;

			Camera dialogCamera = cameraTf.Find("DialogCamera").GetComponent<Camera>();
			dialogCamera.depth += largestSceneCamera;
			dialogCamera.rect = cameraSafeArea;

			// UICanvas

			Transform canvasTf = transform.Find("UICanvas");
			uiCanvasObj_ = canvasTf.gameObject;
			uiCanvasScaler_ = canvasTf.GetComponent<CanvasScaler>();
			Transform rectMask = canvasTf.Find("RectMask");
			uio_top_layer_ = rectMask.Find("UIO_Top").GetComponent<RectTransform>();
			uio_search_layer_ = rectMask.Find("UIO_Search").GetComponent<RectTransform>();
			Button backButton = rectMask.Find("Back").GetComponent<Button>();
			// The back button only records BACK. MainStep reads the value on its next polled
			// frame, plays the cancel sound and leaves its loop.
			backButton.onClick.AddListener(() => mainButton_ = MainButton.BACK);

			// DialogCanvas

			Transform dialogCanvasTf = transform.Find("DialogCanvas");
			dialogCanvasObj_ = dialogCanvasTf.gameObject;
			dialogCanvasScaler_ = dialogCanvasTf.GetComponent<CanvasScaler>();
			Transform dialogRectMask = dialogCanvasTf.Find("RectMask");
			uio_dialog_layer_ = dialogRectMask.Find("UIO_Dialog").GetComponent<RectTransform>();
			dummy_dialog_ = dialogRectMask.Find("Dummy_Dialog").gameObject;

			// AvatarLayer

			avatarLayer_ = transform.Find("3DAvatarLayer");
		}

		/// <summary>解放時</summary>
		public override void Release()
		{
			// StopAllCoroutines runs first, so the loader, the scroll builder and any dialog loop
			// stop touching the models, cells and layouts that the Release calls after it dispose
			// of.
			StopAllCoroutines();
			ReleaseCreateFriend();
			ReleaseUserModel();
			ReleaseUIO();
			ReleaseTab();
			ReleaseScroll();
			ReleaseSubScenes();
		}

		/// <summary>実行</summary>
		/// <returns>コルーチン</returns>
		public override IEnumerator Drive()
		{
			// UIO読み込み
			if (!LoadUIO()) {
				// A failed archive load ends Drive at once: Init and MainStep never run, so no
				// scroll, server call or model load happens.
				yield break;
			}

			// 初期化
			yield return Init();

			// メイン処理
			yield return MainStep();
		}

		/// <summary>中間更新</summary>
		private void LateUpdate()
		{
			// アバターをずらす
			if (friendScrollObj_ != null) {
				// Skipped until the friend scroll exists. Each frame the avatar layer's local x
				// copies the list's scroll x times user_model_scroll_scale. For example, a scroll
				// x of -500 gives -500 × 0.0072 = -3.6 units, so the models slide with their
				// cells.
				Vector3 pos = avatarLayer_.localPosition;
				pos.x = friendScrollObj_.ScrollLocalPosition().x * user_model_scroll_scale;
				avatarLayer_.localPosition = pos;
			}
		}

		/// <summary>サブシーン解放</summary>
		private void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		/// <summary>初期化</summary>
		private IEnumerator Init()
		{
			// フレンドリストを初期化

			friendList_[FriendTab.FRIEND] = new List<int>();
			// Every tab id gets an empty list before anything reads friendList_.
			// UpdateFriendListOne, ResetFriendList, LoadUserModel and MainStep all index the
			// dictionary by category, and AddFriendList silently drops ids for any category that
			// is not created here.
			friendList_[FriendTab.FOLLOWER] = new List<int>();
			friendList_[FriendTab.FOLLOW] = new List<int>();
			friendList_[FriendTab.RECOMMEND] = new List<int>();
			friendList_[FriendTab.SEARCH] = new List<int>();
			friendList_[FriendTab.VISITOR] = new List<int>();
			friendList_[FriendTab.VISIT] = new List<int>();

			// プレイヤーを初期化

			playerDict_ = new Dictionary<int, AnotherPlayer>();

			// スクロールを作成
			CreateTabScroll();

			// フレンドを作成するコルーチン
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);
			// The slide-in animation and the building of the list cells each run as their own
			// coroutine, while the server fetch is awaited directly. The fetch can therefore fill
			// the lists while the cells are still being created.
			StartCoroutine(ShowListWindow());
			StartCreateFriend();
			yield return UpdateFriendConnect();
			// Waits for both parallel jobs to end: ShowListWindow sets showListWindow_ only when
			// its animation is done, and CreateFriendScroll nulls createFriendList_ when its last
			// cell is created.
			while (!showListWindow_ || !IsFinishCreateFriendList()) {
				yield return null;
			}
			// CreateFriendScroll commits whatever count the selected list held when it finished,
			// which can be before the fetch filled it. This call resizes the scroll to the final
			// count, sets the empty-list text and starts the avatar loader.
			ResetFriendList();
		}

		/// <summary>UIOを読み込む</summary>
		/// <returns>ロード成功するとtrueを返す</returns>
		private bool LoadUIO()
		{
			// A null archive makes LoadUIO return false, and Drive then stops.
			uio_friend_archive_ = UIOZipDataHolder.CreateFriend();
			if (uio_friend_archive_ == null) {
				return false;
			}

			// Each layout is looked up by file name in the archive dictionary. A name that is
			// absent throws KeyNotFoundException, so all seven layouts must be in the archive.
			Dictionary<string, byte[]> composition = uio_friend_archive_.archive;
			Texture[] textures = uio_friend_archive_.textures;

			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			// UIO
			// friend_top.uio

			string friendTopUIOName = "friend_top.uio";
			// Only the top layout is left visible. The search layout and the five dialog layouts
			// are hidden right after setup, and the steps below show them when needed.
			uio_friend_top_ = UIOHelper.LoadBinary(friendTopUIOName, composition[friendTopUIOName], uiCanvasScaler_, uio_top_layer_, uioPrefab_, false);
			uio_friend_top_.Setup(textures);

			// friend_sarch.uio

			string friendSearchUIOName = "friend_sarch.uio";
			uio_friend_search_ = UIOHelper.LoadBinary(friendSearchUIOName, composition[friendSearchUIOName], uiCanvasScaler_, uio_search_layer_, uioPrefab_, true);
			uio_friend_search_.Setup(textures);
			uio_friend_search_.SetActive(false);

			// friend_dialog_01.uio

			string friendDialog1UIOName = "friend_dialog_01.uio";
			uio_friend_dialog_1_ = UIOHelper.LoadBinary(friendDialog1UIOName, composition[friendDialog1UIOName], dialogCanvasScaler_, uio_dialog_layer_, uioPrefab_, true);
			uio_friend_dialog_1_.Setup(textures);
			uio_friend_dialog_1_.SetActive(false);

			// friend_dialog_02.uio

			string friendDialog2UIOName = "friend_dialog_02.uio";
			uio_friend_dialog_2_ = UIOHelper.LoadBinary(friendDialog2UIOName, composition[friendDialog2UIOName], dialogCanvasScaler_, uio_dialog_layer_, uioPrefab_, true);
			uio_friend_dialog_2_.Setup(textures);
			uio_friend_dialog_2_.SetActive(false);

			// friend_dialog_03.uio

			string friendDialog3UIOName = "friend_dialog_03.uio";
			uio_friend_dialog_3_ = UIOHelper.LoadBinary(friendDialog3UIOName, composition[friendDialog3UIOName], dialogCanvasScaler_, uio_dialog_layer_, uioPrefab_, true);
			uio_friend_dialog_3_.Setup(textures);
			uio_friend_dialog_3_.SetActive(false);

			// friend_dialog_04.uio

			string friendDialog4UIOName = "friend_dialog_04.uio";
			uio_friend_dialog_4_ = UIOHelper.LoadBinary(friendDialog4UIOName, composition[friendDialog4UIOName], dialogCanvasScaler_, uio_dialog_layer_, uioPrefab_, true);
			uio_friend_dialog_4_.Setup(textures);
			uio_friend_dialog_4_.SetActive(false);

			// friend_dialog_05.uio

			string friendDialog5UIOName = "friend_dialog_05.uio";
			uio_friend_dialog_5_ = UIOHelper.LoadBinary(friendDialog5UIOName, composition[friendDialog5UIOName], dialogCanvasScaler_, uio_dialog_layer_, uioPrefab_, true);
			uio_friend_dialog_5_.Setup(textures);
			uio_friend_dialog_5_.SetActive(false);

			// The dialog canvas starts hidden. Every dialog step turns it on when it opens and off
			// again when it closes.
			dialogCanvasObj_.SetActive(false);

			return true;
		}

		/// <summary>UIO解放</summary>
		private void ReleaseUIO()
		{
			// UIO

			UIOHelper.Release(ref uio_friend_top_);
			UIOHelper.Release(ref uio_friend_search_);
			UIOHelper.Release(ref uio_friend_dialog_1_);
			UIOHelper.Release(ref uio_friend_dialog_2_);
			UIOHelper.Release(ref uio_friend_dialog_3_);
			UIOHelper.Release(ref uio_friend_dialog_4_);
			UIOHelper.Release(ref uio_friend_dialog_5_);
		}

		/// <summary>スクロール作成</summary>
		private void CreateTabScroll()
		{
			// Rect

			Rect tabButtonBaseRect = new Rect();

			// The tab bar's geometry comes from spots in the top layout: the scroll area, plus the
			// first two tab spots, which give the cell size and the gap between cells.
			UIO.UIOSpot scrollSpot = uio_friend_top_.FindSpot("scroll_area_1");
			UIO.UIOSpot tab0Spot = uio_friend_top_.FindSpot("tab_area_1");
			UIO.UIOSpot tab1Spot = uio_friend_top_.FindSpot("tab_area_2");

			tabButtonBaseRect.x = tab0Spot.m_x;
			tabButtonBaseRect.y = tab0Spot.m_y;
			tabButtonBaseRect.width = tab0Spot.m_width;
			tabButtonBaseRect.height = tab0Spot.m_height;

			// Spot y values are negated wherever they become positions in this class, here and in
			// CreateFriendScroll, ShowListWindow and SetFriendSearch.
			tabScrollObj_ = new SavingScrollObject(uio_top_layer_, scrollSpot.m_width, scrollSpot.m_height, false);
			tabScrollObj_.Position(scrollSpot.m_x, -scrollSpot.m_y);
			tabScrollObj_.MovementType(ScrollRect.MovementType.Clamped);
			tabScrollObj_.NormalizedPosition(0);

			// The spacing is the gap between the first tab spot's right edge and the second tab
			// spot's left edge. For example, tab_area_1 at x 20 with width 100 and tab_area_2 at x
			// 130 give a spacing of 130 - 120 = 10.
			int space = tab1Spot.m_x - (tab0Spot.m_x + tab0Spot.m_width);
			tabScrollObj_.Spacing(space);

			// Left and right padding are both the first tab's x offset inside the scroll area, and
			// top and bottom padding are both its y offset.
			int offsetX = tab0Spot.m_x - scrollSpot.m_x;
			int offsetY = tab0Spot.m_y - scrollSpot.m_y;
			tabScrollObj_.Padding(offsetX, offsetX, offsetY, offsetY);

			// テクスチャ取得とフレンドタブを取得

			tabGroup_ = masterData_.mFriendTab.GetAllList();
			// One texture is stored per tab id, falling back to the default sprite's texture when
			// no icon is found. A tab_id that appears twice in the master list would make
			// Dictionary.Add throw ArgumentException.
			foreach (var one in tabGroup_) {
				Texture2D friendTexture = materialData_.GetFriendTabIcon(one.tab_id);
				if (null == friendTexture) {
					friendTexture = defaultSprite_.texture;
				}
				tabTextures_.Add(one.tab_id, friendTexture);
			}

			// 前回のフレンドタブを探す
			if (selectCategory_ < 0) {
				selectCategory_ = FriendTab.FRIEND; // 一番最初のフレンドタブ
			}
			selectTabIndex_ = 0;
			for (int i = 0; i < tabGroup_.Count; ++i) {
				if (selectCategory_ == tabGroup_[i].tab_id) {
					selectTabIndex_ = i;
					break;
				}
			}
			selectCategory_ = tabGroup_[selectTabIndex_].tab_id;

			// タブボタン作成

			Dictionary<string, byte[]> composition = uio_friend_archive_.archive;
			Texture[] textures = uio_friend_archive_.textures;

			string friendTabName = "friend_categorytub.uio";
			// Ten tab cells are created and handed to the scroll together with UpdateScrollTab. In
			// UpdateScrollTab the first argument picks one of these ten cells and the second picks
			// the tab data, while ObjectCommit gives the scroll the real tab count.
			for (int i = 0; i < 10; ++i) {
				GameObject obj = new GameObject();
				RectTransform rectTf = obj.AddComponent<RectTransform>();
				obj.name = (i + 1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary(friendTabName, composition[friendTabName], uiCanvasScaler_, rectTf, uioPrefab_, false);
				uio.Setup(textures);
				uio.SetScrollPosition(720f);
				rectTf.sizeDelta = new Vector2(tabButtonBaseRect.width, tabButtonBaseRect.height);
				GameObject buttonSpot =  uio.CreateSpotObject("bt_cate_all", true);
				Button button = UIHelper.CreateButton(buttonSpot);
				tabScrollObj_.AddObject(obj, tabButtonBaseRect.width, tabButtonBaseRect.height, UpdateScrollTab);
				tabUIOs_.Add(uio);
				tabButtons_.Add(button);
			}
			tabScrollObj_.ObjectCommit(tabGroup_.Count);
			tabScrollObj_.SetFitSize();
		}

		/// <summary>ボタン作成</summary>
		/// <param name="uio">UIO</param>
		/// <param name="button">ボタン</param>
		/// <param name="index">インデックス</param>
		private void CreateTabButton(UIOHelper uio, Button button, int index)
		{
			// Cells are rebound whenever the scroll assigns them a new tab. Clearing the old
			// listeners first means a click on a reused cell only sets tempTabIndex_ to that
			// cell's current tab.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				mainButton_ = MainButton.CATEGORY;
				tempTabIndex_ = index;
			});
		}

		/// <summary>スクロールのタブ</summary>
		/// <param name="index">インデックス</param>
		/// <param name="count">カウント</param>
		private void UpdateScrollTab(int index, int count)
		{
			// index selects the reused cell, and count is the position in tabGroup_ that the cell
			// now shows.
			MFriendTab.One one = tabGroup_[count];
			UIOHelper uio = tabUIOs_[index];
			Button button = tabButtons_[index];

			Texture tex = tabTextures_[one.tab_id];
			uio.SetTexture("dummy_friend_01", tex);
			uio.SetTexture("dummy_friend_02", tex);
			CreateTabButton(uio, button, count);

			// The selected tab shows tag 1 and cannot be clicked, so pressing the current tab
			// never starts a tab switch. Every other cell gets tag 0 and is clickable again, which
			// undoes the state left by the cell's earlier binding.
			if (count == selectTabIndex_) {
				uio.ChangeSpotTag("bt_cate_all", 1, 0);
				button.interactable = false;
			} else {
				uio.ChangeSpotTag("bt_cate_all", 0, 0);
				button.interactable = true;
			}
		}

		/// <summary>UIO解放</summary>
		private void ReleaseTab()
		{
			// テクスチャ解放

			foreach (var one in tabTextures_) {
				// Each icon is released by its tab id before the dictionary is cleared.
				materialData_.ReleaseFriendTabIcon(one.Key);
			}
			tabTextures_.Clear();

			// タブグループ初期化

			tabGroup_.Clear();

			tabButtons_.Clear();

			UIOHelper.Release(tabUIOs_);

			SavingScrollObject.Release(ref tabScrollObj_);
		}

		/// <summary>フレンドを追加</summary>
		/// <param name="category">カテゴリ</param>
		/// <param name="user_id">ユーザーID</param>
		private void AddFriendList(int category, int user_id)
		{
			// カテゴリがない場合
			if (!friendList_.ContainsKey(category)) {
				return;
			}
			// 既に登録済みの場合
			if (friendList_[category].Contains(user_id)) {
				return;
			}

			friendList_[category].Add(user_id);
		}

		#region スクロール

		/// <summary>スクロール作成開始</summary>
		private void StartCreateFriend()
		{
			// Any build still running is stopped before a new one starts. createFriendList_ also
			// serves as the "still building" flag: it is non-null only while a build runs.
			ReleaseCreateFriend();
			createFriendList_ = CreateFriendScroll();
			StartCoroutine(createFriendList_);
		}

		/// <summary>コルーチン解放</summary>
		private void ReleaseCreateFriend()
		{
			if (null != createFriendList_) {
				StopCoroutine(createFriendList_);
				createFriendList_ = null;
			}
		}

		/// <summary>スクロール作成終了</summary>
		/// <returns>作成終了ならばtrue</returns>
		private bool IsFinishCreateFriendList()
		{
			// Returns true before any build has started as well, since the field then is null too.
			return null == createFriendList_;
		}

		/// <summary>スクロール作成</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator CreateFriendScroll()
		{
			// スクロール解放
			ReleaseScroll();

			// 基本設定
			UIO.UIOSpot spot = uio_friend_top_.FindSpot("scroll_area_2");
			{
				UIO.UIOSpot padding0Spot = uio_friend_top_.FindSpot("spot_foodarea1");
				UIO.UIOSpot padding1Spot = uio_friend_top_.FindSpot("spot_foodarea2");

				// Left and right padding are both the first item spot's x offset inside
				// scroll_area_2. Top padding is its y offset and bottom padding is 0. The spacing
				// is the gap from the first item spot's right edge to the second item spot's left
				// edge.
				int offset0X = padding0Spot.m_x - spot.m_x;
				int offsetY = padding0Spot.m_y - spot.m_y;
				int offsetX = padding1Spot.m_x - (padding0Spot.m_x + padding0Spot.m_width);

				friendScrollObj_ = new SavingScrollObject(uio_top_layer_, spot.m_width, spot.m_height, false);
				friendScrollObj_.Position(spot.m_x, -spot.m_y).
								 Padding(offset0X, offset0X, offsetY, 0).
								 Spacing(offsetX);
			}

			// UIO

			Dictionary<string, byte[]> files = uio_friend_archive_.archive;
			Texture[] textures = uio_friend_archive_.textures;

			string uioFile = "friend_iteminfo.uio";

			// ボタンを作成

			int count = 0;
			// Eight cells are created and reused for the whole list. The counter yields one frame
			// after every second cell (count reaches 2, yields, resets to 0), which spreads the
			// work over four frames.
			for (int i = 0; i < 8; ++i) {
				GameObject obj = new GameObject();
				RectTransform rectTf = obj.AddComponent<RectTransform>();
				obj.name = (i + 1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, rectTf, uioPrefab_, false);
				uio.Setup(textures);
				uio.SetScrollPosition(720f);
				int width = uio.m_uioScene.m_width;
				int height = uio.m_uioScene.m_height;

				GameObject buttonSpot = uio.CreateSpotObject("bt_friend", true);
				Button button = UIHelper.CreateButton(buttonSpot);
				friendScrollObj_.AddObject(obj, new Vector2(width, height), UpdateFriendListOne);

				itemObjs_.Add(obj);
				itemUIOs_.Add(uio);
				obj.SetActive(false);

				if (2 <= ++count) {
					yield return null;
					count = 0;
				}
			}
			// Commits the selected list's count as it stands now, then nulls the field so
			// IsFinishCreateFriendList reports that the build is done.
			friendScrollObj_.ObjectCommit(friendList_[selectCategory_].Count);
			createFriendList_ = null;
		}

		/// <summary>スクロール更新</summary>
		/// <param name="index">インデックス</param>
		/// <param name="count">カウント</param>
		private void UpdateFriendListOne(int index, int count)
		{
			// count is the position in the selected tab's list, and its user id is then looked up
			// in playerDict_. A missing id would throw KeyNotFoundException. UpdateFriendConnect's
			// last pass adds placeholder players for every listed id so that this lookup finds an
			// entry.
			int player_id = friendList_[selectCategory_][count];
			UIOHelper uio = itemUIOs_[index];
			GameObject obj = itemObjs_[index];

			AnotherPlayer player = playerDict_[player_id];

			// プロフィール初期化

			List<string> profiles = Util.StringSplitLength(player.profile, 10, 2);
			// The split profile fills txt_comment_01 onward. The second loop blanks the remaining
			// fields up to two, so a reused cell never keeps an earlier player's text.
			int i = 0;
			for (; i < profiles.Count; ++i) {
				uio.SetText(string.Format("txt_comment_{0:00}", i + 1), profiles[i]);
			}
			for (; i < 2; ++i) {
				uio.SetText(string.Format("txt_comment_{0:00}", i + 1), string.Empty);
			}

			// 名前とレベル

			uio.SetText("txt_name", player.name);
			uio.SetNumber("num_lv", player.lv);

			// プレイ時間

			int tick = (int)(new Date().TickSecond() - player.login.TickSecond());

			if (tick < Date.HOUR) {
				uio.ChangeSpotTag("ctl_time", 0, 0);
				uio.SetNumber("num_minute", tick / Date.MINUTE, 59);
			} else if (tick < Date.DAY) {
				uio.ChangeSpotTag("ctl_time", 1, 0);
				uio.SetNumber("num_hour", tick / Date.HOUR, 23);
			} else {
				uio.ChangeSpotTag("ctl_time", 2, 0);
				uio.SetNumber("num_day", tick / Date.DAY, 999);
			}

			// New?

			uio.ChangeSpotTag("new_onoff", 0, 0);

			// ボタン操作

			Button button = obj.transform.Find("bt_friend").GetComponent<Button>();
			CreateUserButton(button, count);
		}

		/// <summary>ユーザーを選択したか</summary>
		/// <param name="button">ボタン</param>
		/// <param name="index">インデックス</param>
		private void CreateUserButton(Button button, int index)
		{
			// Listeners are cleared first for the same reason as the tab cells. The stored value
			// is a position in the list, which MainStep turns into a user id through the selected
			// list.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				mainButton_ = MainButton.USER_SELECT;
				tempIndex_ = index;
			});
		}

		/// <summary>フレンドリストをリセット</summary>
		private void ResetFriendList()
		{
			// The search tab hides and empties the list and starts no avatar loader, because the
			// search result loads its own model. Every other tab sizes the list to its data, picks
			// the empty-list text by category (recommend and unknown tabs use tag 0, the same tag
			// shown when the list has entries) and starts the loader. StartLoadUserModel ignores
			// the call if the loader is already running.
			if (FriendTab.SEARCH == selectCategory_) {
				friendScrollObj_.Resize(0);
				friendScrollObj_.SetActive(false);
				uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 0, 0);
			} else {
				friendScrollObj_.Resize(friendList_[selectCategory_].Count);
				friendScrollObj_.SetActive(true);

				// フレンドがいません
				if (friendList_[selectCategory_].Count == 0) {
					if (FriendTab.FRIEND == selectCategory_) {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 1, 0);
					} else if (FriendTab.FOLLOWER == selectCategory_) {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 2, 0);
					} else if (FriendTab.FOLLOW == selectCategory_) {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 3, 0);
					} else if (FriendTab.VISITOR == selectCategory_) {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 4, 0);
					} else if (FriendTab.VISIT == selectCategory_) {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 5, 0);
					} else {
						uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 0, 0);
					}
				} else {
					uio_friend_top_.ChangeSpotTag("ctl_friend_txt", 0, 0);
				}

				StartLoadUserModel();
			}
		}

		/// <summary>解放</summary>
		private void ReleaseScroll()
		{
			// Frees the friend scroll and the cell layouts, then forgets the cell objects.
			SavingScrollObject.Release(ref friendScrollObj_);
			UIOHelper.Release(itemUIOs_);
			itemObjs_.Clear();
		}

		#endregion

		/// <summary>リスト表示</summary>
		private IEnumerator ShowListWindow()
		{
			// Starts the menu's slide-in animation. Each frame the top layer's y copies the
			// negated y of the menu_anime spot while the layout animates.
			uio_friend_top_.ChangeSpotTag("move_menu", 0, 0);

			while (!uio_friend_top_.IsFinishedAnimation("move_menu")) {
				UIO.UIOSpot spot = uio_friend_top_.FindSpot("menu_anime");
				Vector2 pos0 = uio_top_layer_.anchoredPosition;
				pos0.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos0;
				uio_friend_top_.Update();
				yield return null;
			}

			// After the animation reports that it has finished, the position is copied for three
			// more frames without updating the layout. Only then is showListWindow_ set, and Init
			// waits for that flag.
			for (int i = 0; i < 3; ++i) {
				UIO.UIOSpot spot = uio_friend_top_.FindSpot("menu_anime");
				Vector2 pos0 = uio_top_layer_.anchoredPosition;
				pos0.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos0;
				yield return null;
			}

			showListWindow_ = true;
		}

		/// <summary>リスト非表示</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator HideListWindow()
		{
			// Plays tag 2 of the same animation and moves the top layer the same way as
			// ShowListWindow. It sets no flag, and MainStep simply waits for it to end.
			uio_friend_top_.ChangeSpotTag("move_menu", 2, 0);

			while (!uio_friend_top_.IsFinishedAnimation("move_menu")) {
				UIO.UIOSpot spot = uio_friend_top_.FindSpot("menu_anime");
				Vector2 pos0 = uio_top_layer_.anchoredPosition;
				pos0.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos0;
				uio_friend_top_.Update();
				yield return null;
			}

			for (int i = 0; i < 3; ++i) {
				UIO.UIOSpot spot = uio_friend_top_.FindSpot("menu_anime");
				Vector2 pos0 = uio_top_layer_.anchoredPosition;
				pos0.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos0;
				yield return null;
			}
		}

		#region ユーザーの読み込み

		/// <summary>初回バイナリを読み込み開始</summary>
		private void StartLoadUserModel()
		{
			// Only one loader runs at a time. loadUserModelDrive_ is both the guard here and the
			// loop condition inside LoadUserModel.
			if (loadUserModelDrive_) {
				return;
			}

			loadUserModelDrive_ = true;
			loadUserModelCoroutine_ = LoadUserModel();
			StartCoroutine(loadUserModelCoroutine_);
		}

		/// <summary>初回バイナリの読み込み停止</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator StopLoadUserModel()
		{
			// Clears the flag and waits until the loader leaves its loop and nulls its field. The
			// loader checks the flag only between passes, so this can wait for a model load that
			// is already under way. When no loader was started, the field is null and this returns
			// at once.
			loadUserModelDrive_ = false;
			while (null != loadUserModelCoroutine_) {
				yield return null;
			}
		}

		/// <summary>ユーザーモデルを読み込み</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator LoadUserModel()
		{
			while (loadUserModelDrive_) {
				// 消す
				for (int i = 0; i < friendList_[selectCategory_].Count; ++i) {
					int user_id = friendList_[selectCategory_][i];
					float pos_x = avatarLayer_.position.x + user_model_x + i * user_model_span;
					if (pos_x < -5 || 5 < pos_x) {
						ReleaseUserModel(user_id);
					}
				}

				// 生成
				for (int i = 0; i < friendList_[selectCategory_].Count; ++i) {
					int user_id = friendList_[selectCategory_][i];
					float pos_x = avatarLayer_.position.x + user_model_x + i * user_model_span;
					if (pos_x < -5 || 5 < pos_x) {
						continue;
					}
					if (!loadUserModel_.ContainsKey(user_id)) {
						yield return LoadUserModelOne(user_id, 0.9f);
						if (!loadUserModel_.ContainsKey(user_id)) {
							continue;
						}
					}

					Transform t= loadUserModel_[user_id].obj.transform;
					// The model's local x is the slot offset inside the avatar layer, and
					// LateUpdate moves the layer itself with the scroll, so models stay lined up
					// with their cells.
					t.localPosition = new Vector3(user_model_x + i * user_model_span, 0, 0);
				}
				yield return null;
			}

			// Nulling the field tells StopLoadUserModel that the loop has ended.
			loadUserModelCoroutine_ = null;
		}

		/// <summary>検索したユーザーモデルを読み込み</summary>
		/// <param name="user_id">ユーザーID</param>
		/// <returns>コルーチン</returns>
		private IEnumerator LoadSearchUserModel(int user_id)
		{
			// The searched player's model is loaded at scale 0.7 and placed at a fixed local spot.
			// When the player has no avatar parts, no model exists and this ends without placing
			// anything.
			if (!loadUserModel_.ContainsKey(user_id)) {
				yield return LoadUserModelOne(user_id, 0.7f);
				if (!loadUserModel_.ContainsKey(user_id)) {
					yield break;
				}
			}

			Transform t = loadUserModel_[user_id].obj.transform;
			t.localPosition = new Vector3(2.5f, -0.05f);
		}

		/// <summary>ユーザーモデルを1体読み込み</summary>
		/// <param name="user_id">ユーザーID</param>
		/// <param name="scale">拡大率</param>
		private IEnumerator LoadUserModelOne(int user_id, float scale)
		{
			// The user id must be in playerDict_, or the lookup throws. With an empty avatar list
			// nothing is created. Otherwise the holder object is turned 180° about y and scaled
			// evenly before the model is built under it.
			AnotherPlayer player = playerDict_[user_id];
			if (player.avatar.Count == 0) {
				yield break;
			}

			GameObject obj = new GameObject();
			obj.name = "user" + user_id;
			obj.transform.SetParent(avatarLayer_, false);
			obj.transform.eulerAngles = new Vector3(0, 180, 0);
			obj.transform.localScale = new Vector3(scale, scale, scale);

			CharaModel model = new CharaModel();
			yield return model.CreatePlayer(this, player.avatar, obj.transform);
			model.SetLayer(ConstData.clientLayerName);
			model.PlayStartTime(ConstData.CHARA_MTN_STAND_FRONT, Util.RandFloat());
			// Any model already stored for this id, for example one made while this one was still
			// loading, is released before the new pair is stored. This keeps one model per id and
			// frees the older one.
			ReleaseUserModel(user_id);
			loadUserModel_[user_id] = new ModelPair(obj, model);
		}

		/// <summary>ユーザーモデルを解放</summary>
		/// <param name="user_id">ユーザーID</param>
		private void ReleaseUserModel(int user_id)
		{
			// 存在しない場合は消さない
			if (!loadUserModel_.ContainsKey(user_id)) {
				return;
			}

			// The pair is released before its entry is removed, so both its model and its object
			// are freed.
			loadUserModel_[user_id].Release();
			loadUserModel_.Remove(user_id);
		}

		/// <summary>ユーザーモデルを解放</summary>
		private void ReleaseUserModel()
		{
			// Releases every stored model and empties the dictionary. Callers use this on tab
			// switches, visits, new searches and the final release.
			foreach (var one in loadUserModel_) {
				one.Value.Release();
			}
			loadUserModel_.Clear();
		}

		/// <summary>キャラクターの管理クラス</summary>
		private class ModelPair
		{
			/// <summary>
			/// Pairs a model's holder object with the CharaModel built under it, so the two are
			/// released together.
			/// </summary>
			public GameObject obj { get; private set; }
			public CharaModel model { get; private set; }

			public ModelPair(GameObject _obj, CharaModel _model)
			{
				obj = _obj;
				model = _model;
			}

			public void Release()
			{
				// Each part is released once and then nulled, so a second Release call does
				// nothing.
				if (null != model) {
					model.Release();
					model = null;
				}
				if (null != obj) {
					Util.DestroyGameObject(obj);
					obj = null;
				}
			}
		}

		#endregion

		#region メイン処理

		/// <summary>メインステップ</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator MainStep()
		{
			// Every button handler only sets mainButton_, and this loop reads it once per frame.
			// After any action except BACK, the field is reset to NONE, so a value set by a click
			// while a step was running is overwritten by that reset.
			InitMain();

			while (true) {
				if (MainButton.NONE != mainButton_) {
					// 戻る
					if (MainButton.BACK == mainButton_) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// タブを変更
					else if (MainButton.CATEGORY == mainButton_) {
						sound_.PlaySe(Sound.SeID.TAB);
						// The loader must stop before the models are released, otherwise a load
						// still in flight could store a new model after the clear. The new index
						// comes from the clicked cell, and ResetFriendList then resizes the list
						// and restarts the loader for the new tab.
						yield return StopLoadUserModel();
						ReleaseUserModel();
						selectTabIndex_ = tempTabIndex_;
						selectCategory_ = tabGroup_[selectTabIndex_].tab_id;
						ResetFriendList();
						uio_friend_search_.ReleaseSpotArea();
						ReleaseSearchResult();
						// Entering the search tab clears the last result id and rebuilds the
						// search panel. Any other tab hides the panel.
						if (FriendTab.SEARCH == selectCategory_) {
							search_user_ = 0;
							SetFriendSearch();
						} else {
							uio_friend_search_.SetActive(false);
						}
					}
					// ユーザーをタッチ
					else if (MainButton.USER_SELECT == mainButton_) {
						// tempIndex_ is a position in the list, so it is turned into a user id
						// here. The dialog is chosen by membership in FRIEND, then FOLLOWER, then
						// FOLLOW. Anyone else, for example a recommended user or a visitor, gets
						// the friend-request dialog.
						selectUser_ = friendList_[selectCategory_][tempIndex_];
						// フレンドをタップした場合
						if (friendList_[FriendTab.FRIEND].Contains(selectUser_)) {
							yield return FriendStep();
						}
						// フレンド申請者をタップした場合
						else if (friendList_[FriendTab.FOLLOWER].Contains(selectUser_)) {
							yield return FollowerStep();
						}
						// フレンド申請中をタップした場合
						else if (friendList_[FriendTab.FOLLOW].Contains(selectUser_)) {
							yield return FollowStep();
						}
						// おすすめユーザーをタップした場合
						else {
							yield return FriendOrderStep();
						}
					}
					// 検索ボタンをタッチ
					else if (MainButton.SEARCH == mainButton_) {
						// An empty code is ignored. The player's own code shows "not found"
						// without contacting the server. Both paths clear search_user_ first.
						if (string.Empty != search_user_code_) {
							sound_.PlaySe(Sound.SeID.BUTTON);
							search_user_ = 0;
							if (search_user_code_ == userData_.user_code) {
								SetSearchUserStatusNotExist();
							} else {
								yield return FriendSearchConnect();
							}
						}
					}
					// ユーザーコードをコピー
					else if (MainButton.USER_CODE_COPY == mainButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						// Copies the player's own code, then shows a confirmation dialog.
						Util.CopyString(userData_.user_code);
						yield return DialogStep(ConstText.CopyString());
					}
					// あそびにいく
					else if (MainButton.VISIT == mainButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						yield return VisitStep();
					}
					// フレンド申請
					else if (MainButton.FRIEND_ORDER == mainButton_) {
						// FRIEND_ORDER comes from the search result's apply button. It sends the
						// request directly, without the request dialog that a tap on a list cell
						// opens.
						yield return FriendOrderConnect();
					}

					mainButton_ = MainButton.NONE;
				}
				yield return null;
			}

			// リソース解放
			yield return StopLoadUserModel();
			ReleaseCreateFriend();
			ReleaseUserModel();

			// リスト非表示
			yield return HideListWindow();
		}

		/// <summary>メイン処理</summary>
		private void InitMain()
		{
			// ユーザーのモデルを読み込み
			if (FriendTab.SEARCH == selectCategory_) {
				// The search tab opens its panel instead of starting the loader. For other tabs,
				// ResetFriendList in Init has usually started the loader already, so this call
				// returns at once.
				SetFriendSearch();
			} else {
				StartLoadUserModel();
			}

			// メインボタン
			mainButton_ = MainButton.NONE;
		}

		/// <summary>フレンド検索を設定</summary>
		private void SetFriendSearch()
		{
			// Builds the search panel over the list area, positioned at scroll_area_2 with y
			// negated. The input field's length limit comes from the "user_code" message type.
			// onEndEdit stores the last committed text, and the field is refilled from
			// search_user_code_, so the typed code survives tab switches.
			UIOHelper uio = uio_friend_search_;

			uio.SetActive(true);

			UIO.UIOSpot spot = uio_friend_top_.FindSpot("scroll_area_2");
			uio_search_layer_.anchoredPosition = new Vector2(spot.m_x, -spot.m_y);

			UIHelper.CreateButton(uio.CreateSpotObject("box00000", true));

			MMessageType.One inputLenLimit = masterData_.mMessageType.Get("user_code");
			UIO.UIOSpot inputSpot = uio.FindSpot("win00000");
			UIO.UIOSpot inputTextSpot = uio.FindSpot("txt_friend_id");
			UIHelper.InputFieldOption inputOption = new UIHelper.InputFieldOption();
			inputOption.text_x = inputTextSpot.m_x - inputSpot.m_x;
			inputOption.text_y = inputTextSpot.m_y - inputSpot.m_y;
			GameObject inputFieldSpot = uio.CreateSpotObject("win00000", true);
			InputField inputField = UIHelper.CreateInputField(inputFieldSpot, inputTextSpot.m_height, inputLenLimit.max_length, string.Empty, inputOption);
			inputField.onEndEdit.AddListener((message) => { search_user_code_ = message; });
			inputField.text = search_user_code_;

			uio.SetText("txt_friend_id", string.Empty);
			UIOButton searchButton = UIHelper.CreateUIOButton(uio, "btn_search");
			searchButton.onClick.AddListener(() => { mainButton_ = MainButton.SEARCH; });

			UIOButton copyButton = UIHelper.CreateUIOButton(uio, "btn_copy");
			copyButton.onClick.AddListener(() => { mainButton_ = MainButton.USER_CODE_COPY; });
			uio.SetText("txt_my_id", userData_.user_code);

			// Starts with no result shown: both action buttons and the profile message use tag 2,
			// and the result pattern uses tag 0.
			uio.ChangeSpotTag("btn_visit", 2, 0);
			uio.ChangeSpotTag("btn_application", 2, 0);
			uio.ChangeSpotTag("pattern_message", 2, 0);
			uio.ChangeSpotTag("pattern_result", 0, 0);
			uio.Update();
		}

		/// <summary>フレンド検索の結果を設定</summary>
		private void SetSearchUserStatus(int user_id)
		{
			// Shows a found player. A profile that splits into more than one line uses the
			// two-line pattern; otherwise the first line goes into the single-line field. This
			// expects the split to return at least one line, since profiles[0] is read.
			UIOHelper uio = uio_friend_search_;
			AnotherPlayer player = playerDict_[user_id];

			uio.ChangeSpotTag("pattern_result", 2, 0);

			uio.SetText("txt_name", string.Format("{0}さんが見つかりました", player.name));
			uio.SetNumber("num_level", player.lv);

			List<string> profiles = Util.StringSplitLength(player.profile, 10, 2);
			if (1 < profiles.Count) {
				uio.ChangeSpotTag("pattern_message", 1, 0);
				uio.SetText("txt_message_2", profiles[0]);
				uio.SetText("txt_message_3", profiles[1]);
			} else {
				uio.ChangeSpotTag("pattern_message", 0, 0);
				uio.SetText("txt_message_1", profiles[0]);
			}

			uio.ChangeSpotTag("btn_visit", 0, 0);
			uio.ChangeSpotTag("btn_application", 0, 0);

			// Both buttons capture this user id. They are kept in searchButtons_ so that
			// ReleaseSearchResult can destroy their objects on the next search or tab switch.
			UIOButton visitButton = UIHelper.CreateUIOButton(uio, "btn_visit", 0, 1, false);
			visitButton.onClick.AddListener(() => {
				selectUser_ = user_id;
				mainButton_ = MainButton.VISIT;
			});
			searchButtons_.Add(visitButton);

			UIOButton applyButton = UIHelper.CreateUIOButton(uio, "btn_application", 0, 1, false);
			applyButton.onClick.AddListener(() => {
				selectUser_ = user_id;
				mainButton_ = MainButton.FRIEND_ORDER;
			});
			searchButtons_.Add(applyButton);

			uio.Update();
		}

		/// <summary>フレンド検索の結果を設定</summary>
		private void SetSearchUserStatusNotExist()
		{
			// The "not found" state hides both action buttons and the profile message and shows
			// result pattern 1.
			UIOHelper uio = uio_friend_search_;

			uio.ChangeSpotTag("btn_visit", 2, 0);
			uio.ChangeSpotTag("btn_application", 2, 0);
			uio.ChangeSpotTag("pattern_message", 2, 0);
			uio.ChangeSpotTag("pattern_result", 1, 0);
			uio.Update();
		}

		/// <summary>検索結果を解放</summary>
		private void ReleaseSearchResult()
		{
			// Empties the search tab's list and destroys the visit and apply buttons that
			// SetSearchUserStatus created.
			friendList_[FriendTab.SEARCH].Clear();
			foreach (Button one in searchButtons_) {
				Util.DestroyGameObject(one.gameObject);
			}
			searchButtons_.Clear();
		}

		/// <summary>フレンドステップ</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendStep()
		{
			// The friend dialog (layout 4) polls friendButton_. Each handled choice leaves the
			// loop, so the dialog closes after one action. Visit hides the layout before the visit
			// runs. The cleanup after the loop runs on every path.
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			UIOHelper uio = uio_friend_dialog_4_;

			InitFriend();

			while (true) {
				if (FriendButton.NONE != friendButton_) {
					// フレンドを解除
					if (FriendButton.REMOVE == friendButton_) {
						yield return FriendRemoveConnect();
						break;
					}
					// 戻る
					else if (FriendButton.CANCEL == friendButton_) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// あそびにいく
					else if (FriendButton.VISIT == friendButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						uio.ReleaseSpotArea();
						uio.SetActive(false);
						yield return VisitStep();
						break;
					}

					friendButton_ = FriendButton.NONE;
				}

				yield return null;
			}

			// ダイアログ終了
			uio.ReleaseSpotArea();
			uio.SetActive(false);
			dialogCanvasObj_.SetActive(false);
		}

		/// <summary>フレンドを初期化</summary>
		private void InitFriend()
		{
			// The dialog canvas's Back button is shared by all dialogs, so its listeners are
			// replaced on each open. friendButton_ is reset last, so a value left from an earlier
			// dialog cannot act at once.
			UIOHelper uio = uio_friend_dialog_4_;

			dialogCanvasObj_.SetActive(true);
			uio.SetActive(true);

			AnotherPlayer player = playerDict_[selectUser_];
			uio.SetText("txt_content_1", string.Format("{0}さんは", player.name));

			Button backButton = dialogCanvasObj_.transform.Find("RectMask/Back").GetComponent<Button>();
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(() => friendButton_ = FriendButton.CANCEL);

			UIOButton closeLeftButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			closeLeftButton.onClick.AddListener(() => friendButton_ = FriendButton.CANCEL);

			UIOButton closeRightButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			closeRightButton.onClick.AddListener(() => friendButton_ = FriendButton.CANCEL);

			UIOButton refuseButton = UIHelper.CreateUIOButton(uio, "bt_release");
			refuseButton.onClick.AddListener(() => friendButton_ = FriendButton.REMOVE);

			UIOButton visitButton = UIHelper.CreateUIOButton(uio, "bt_visit");
			visitButton.onClick.AddListener(() => friendButton_ = FriendButton.VISIT);

			friendButton_ = FriendButton.NONE;
		}

		/// <summary>申請者ステップ</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FollowerStep()
		{
			// The follower dialog (layout 1) has approve (OK), reject (NG), close and visit. Each
			// choice ends the loop and closes the dialog.
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			UIOHelper uio = uio_friend_dialog_1_;

			InitFriendFollower();

			while (true) {
				if (FollowerButton.NONE != followerButton_) {
					// 承認
					if (FollowerButton.OK == followerButton_) {
						yield return FriendAgreeConnect();
						break;
					}
					// 拒否
					else if (FollowerButton.NG == followerButton_) {
						yield return FriendRejectConnect();
						break;
					}
					// 戻る
					else if (FollowerButton.CANCEL == followerButton_) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// あそびにいく
					else if (FollowerButton.VISIT == followerButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						uio.ReleaseSpotArea();
						uio.SetActive(false);
						yield return VisitStep();
						break;
					}

					followerButton_ = FollowerButton.NONE;
				}

				yield return null;
			}

			// ダイアログ終了
			uio.ReleaseSpotArea();
			uio.SetActive(false);
			dialogCanvasObj_.SetActive(false);
		}

		/// <summary>申請者を初期化</summary>
		private void InitFriendFollower()
		{
			// Binds the shared Back button and the layout's buttons to followerButton_, then
			// clears it so a value left from an earlier dialog cannot act at once.
			UIOHelper uio = uio_friend_dialog_1_;

			dialogCanvasObj_.SetActive(true);
			uio.SetActive(true);

			Button backButton = dialogCanvasObj_.transform.Find("RectMask/Back").GetComponent<Button>();
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(() => followerButton_ = FollowerButton.CANCEL);

			UIOButton closeLeftButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			closeLeftButton.onClick.AddListener(() => followerButton_ = FollowerButton.CANCEL);

			UIOButton closeRightButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			closeRightButton.onClick.AddListener(() => followerButton_ = FollowerButton.CANCEL);

			UIOButton approvalButton = UIHelper.CreateUIOButton(uio, "bt_approval");
			approvalButton.onClick.AddListener(() => followerButton_ = FollowerButton.OK);

			UIOButton cancelButton = UIHelper.CreateUIOButton(uio, "bt_cancel");
			cancelButton.onClick.AddListener(() => followerButton_ = FollowerButton.NG);

			UIOButton visitButton = UIHelper.CreateUIOButton(uio, "bt_visit");
			visitButton.onClick.AddListener(() => followerButton_ = FollowerButton.VISIT);

			followerButton_ = FollowerButton.NONE;
		}

		/// <summary>申請済みステップ</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FollowStep()
		{
			// The sent-request dialog (layout 2) has OK, which withdraws the request this player
			// sent, plus close and visit.
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			UIOHelper uio = uio_friend_dialog_2_;

			InitFollow();

			while (true) {
				if (FollowButton.NONE != followButton_) {
					// 申請取り消し
					if (FollowButton.OK == followButton_) {
						yield return FriendOrderCancelConnect();
						break;
					}
					// 戻る
					else if (FollowButton.CANCEL == followButton_) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// あそびにいく
					else if (FollowButton.VISIT == followButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						uio.ReleaseSpotArea();
						uio.SetActive(false);
						yield return VisitStep();
						break;
					}

					followButton_ = FollowButton.NONE;
				}

				yield return null;
			}

			// ダイアログ終了
			uio.ReleaseSpotArea();
			uio.SetActive(false);
			dialogCanvasObj_.SetActive(false);
		}

		/// <summary>申請済みを初期化</summary>
		private void InitFollow()
		{
			UIOHelper uio = uio_friend_dialog_2_;

			dialogCanvasObj_.SetActive(true);
			uio.SetActive(true);

			Button backButton = dialogCanvasObj_.transform.Find("RectMask/Back").GetComponent<Button>();
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(() => followButton_ = FollowButton.CANCEL);

			UIOButton closeLeftButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			closeLeftButton.onClick.AddListener(() => followButton_ = FollowButton.CANCEL);

			UIOButton closeRightButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			closeRightButton.onClick.AddListener(() => followButton_ = FollowButton.CANCEL);

			UIOButton refuseButton = UIHelper.CreateUIOButton(uio, "bt_release");
			// bt_release maps to OK here, and FollowStep treats OK as withdrawing the sent
			// request.
			refuseButton.onClick.AddListener(() => followButton_ = FollowButton.OK);

			UIOButton visitButton = UIHelper.CreateUIOButton(uio, "bt_visit");
			visitButton.onClick.AddListener(() => followButton_ = FollowButton.VISIT);

			followButton_ = FollowButton.NONE;
		}

		/// <summary>申請ステップ</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendOrderStep()
		{
			// The request dialog (layout 3) shown for users in none of the three relationship
			// lists. OK sends a friend request.
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			UIOHelper uio = uio_friend_dialog_3_;

			InitFriendOrder();

			while (true) {
				if (FriendOrderButton.NONE != friendOrderButton_) {
					// 申請
					if (FriendOrderButton.OK == friendOrderButton_) {
						yield return FriendOrderConnect();
						break;
					}
					// 戻る
					else if (FriendOrderButton.CANCEL == friendOrderButton_) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// あそびにいく
					else if (FriendOrderButton.VISIT == friendOrderButton_) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						uio.ReleaseSpotArea();
						uio.SetActive(false);
						yield return VisitStep();
						break;
					}

					friendOrderButton_ = FriendOrderButton.NONE;
				}

				yield return null;
			}

			// ダイアログ終了
			uio.ReleaseSpotArea();
			uio.SetActive(false);
			dialogCanvasObj_.SetActive(false);
		}

		/// <summary>申請を初期化</summary>
		private void InitFriendOrder()
		{
			// Binds the shared Back button and the layout's buttons to friendOrderButton_, then
			// clears it so a value left from an earlier dialog cannot act at once.
			UIOHelper uio = uio_friend_dialog_3_;

			dialogCanvasObj_.SetActive(true);
			uio.SetActive(true);

			Button backButton = dialogCanvasObj_.transform.Find("RectMask/Back").GetComponent<Button>();
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(() => friendOrderButton_ = FriendOrderButton.CANCEL);

			UIOButton closeLeftButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			closeLeftButton.onClick.AddListener(() => friendOrderButton_ = FriendOrderButton.CANCEL);

			UIOButton closeRightButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			closeRightButton.onClick.AddListener(() => friendOrderButton_ = FriendOrderButton.CANCEL);

			UIOButton applyButton = UIHelper.CreateUIOButton(uio, "bt_release");
			applyButton.onClick.AddListener(() => friendOrderButton_ = FriendOrderButton.OK);

			UIOButton visitButton = UIHelper.CreateUIOButton(uio, "bt_visit");
			visitButton.onClick.AddListener(() => friendOrderButton_ = FriendOrderButton.VISIT);

			friendOrderButton_ = FriendOrderButton.NONE;
		}

		/// <summary>ダイアログ</summary>
		/// <param name="dialogText">ダイアログテキスト</param>
		/// <returns>コルーチン</returns>
		private IEnumerator DialogStep(ConstText.DialogText dialogText)
		{
			// Unpacks a text set into its title and lines.
			yield return DialogStep(dialogText.title, dialogText.texts);
		}

		/// <summary>ダイアログ</summary>
		/// <param name="title">題名</param>
		/// <param name="texts">テキスト</param>
		/// <returns>コルーチン</returns>
		private IEnumerator DialogStep(string title, List<string> texts)
		{
			// This can run while another dialog is open, for example with a server result after
			// FollowerStep. Layouts 1–4 are therefore released and hidden first, so only layout 5
			// shows. The caller's own cleanup afterwards repeats this for its layout.
			uio_friend_dialog_1_.ReleaseSpotArea();
			uio_friend_dialog_2_.ReleaseSpotArea();
			uio_friend_dialog_3_.ReleaseSpotArea();
			uio_friend_dialog_4_.ReleaseSpotArea();

			uio_friend_dialog_1_.SetActive(false);
			uio_friend_dialog_2_.SetActive(false);
			uio_friend_dialog_3_.SetActive(false);
			uio_friend_dialog_4_.SetActive(false);

			UIOHelper uio = uio_friend_dialog_5_;

			dialogCanvasObj_.SetActive(true);
			uio.SetActive(true);

			uio.SetText("txt_title", title);
			int i = 0;
			// At most three lines are shown: extra lines are ignored and missing ones are blanked.
			// For example, two texts fill txt_content_1 and txt_content_2 and clear txt_content_3.
			for (; i < texts.Count && i < 3; ++i) {
				uio.SetText(string.Format("txt_content_{0}", i + 1), texts[i]);
			}
			for (; i < 3; ++i) {
				uio.SetText(string.Format("txt_content_{0}", i + 1), string.Empty);
			}

			// The listeners capture these locals, so a click changes the flags the loop below
			// reads. Close is checked before OK, so if both are set in the same frame the cancel
			// sound plays. Either way the dialog just closes and reports nothing.
			bool isClose = false;
			bool isOk = false;

			Button backButton = dialogCanvasObj_.transform.Find("RectMask/Back").GetComponent<Button>();
			backButton.onClick.RemoveAllListeners();
			backButton.onClick.AddListener(() => isClose = true);

			UIOButton closeLeftButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			closeLeftButton.onClick.AddListener(() => isClose = true);

			UIOButton closeRightButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			closeRightButton.onClick.AddListener(() => isClose = true);

			UIOButton okButton = UIHelper.CreateUIOButton(uio, "btn_ok");
			okButton.onClick.AddListener(() => isOk = true);

			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			while (true) {
				if (isClose) {
					sound_.PlaySe(Sound.SeID.CANCEL);
					break;
				}
				if (isOk) {
					sound_.PlaySe(Sound.SeID.BUTTON);
					break;
				}
				yield return null;
			}

			// ダイアログ終了
			uio.ReleaseSpotArea();
			uio.SetActive(false);
			dialogCanvasObj_.SetActive(false);
		}

		/// <summary>あそびにいく</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator VisitStep()
		{
			// Stops the loader and frees all models, then hides the main field, this menu's
			// cameras and both canvases. It then runs the message-room sub-scene for selectUser_.
			// The scene sits in subScenes_ while it runs, so Release can also free it.
			yield return StopLoadUserModel();
			ReleaseUserModel();

			// 他のユーザーの店へ
			Root root = Root.Get();
			MainField mainField = MainField.Get();
			mainField.SetActive2D(false);
			mainField.SetActive3D(false);
			mainField.ResetAllArea();
			mainField.shopObject.DeleteObject();
			mainField.kitchenObject.DeleteObject();
			cameraObj_.SetActive(false);
			uiCanvasObj_.SetActive(false);
			dialogCanvasObj_.SetActive(false);
			{
				GameObject obj = Create(Name.MessageRoom);
				MessageRoom script = obj.GetComponent<MessageRoom>();
				subScenes_.Add(script);
				mainField.SetMainFieldCameraActive(false);
				script.SetUserID(selectUser_);
				yield return script.Drive();
				mainField.SetMainFieldCameraActive(true);
				SubScene.ReleaseSubScene(script);
				subScenes_.Remove(script);
			}

			// Restores the 3D field and this menu's camera and UI. The dialog canvas stays hidden,
			// and the main field reloads behind a short loading screen.
			mainField.SetActive3D(true);
			cameraObj_.SetActive(true);
			uiCanvasObj_.SetActive(true);

			// 読み込む
			root.LoadingStart(Loading.LoadingType.SHORT);

			yield return mainField.LoadAfterAnotherShop();

			foreach (var one in loadUserModel_) {
				one.Value.model.Resume();
			}

			// Removing the user and adding them again moves them to the end of the visit list. For
			// example, [5, 8, 9] after visiting 8 becomes [5, 9, 8].
			if (friendList_[FriendTab.VISIT].Contains(selectUser_)) {
				friendList_[FriendTab.VISIT].Remove(selectUser_);
			}
			AddFriendList(FriendTab.VISIT, selectUser_);
			// The visit tab is resized to show the change. On the search tab with a result, the
			// searched model is loaded again, because all models were freed before the visit.
			if (FriendTab.VISIT == selectCategory_) {
				friendScrollObj_.Resize(friendList_[selectCategory_].Count);
			}
			else if (FriendTab.SEARCH == selectCategory_ && 0 < search_user_) {
				yield return LoadSearchUserModel(search_user_);
			}

			// The list loader restarts on every tab except search, recreating the models freed
			// before the visit.
			if (FriendTab.SEARCH != selectCategory_) {
				StartLoadUserModel();
			}

			// Closes the loading screen opened above, after the field reload and model restart.
			root.LoadingEnd();
		}

		/// <summary>他のユーザーの店や厨房にいく</summary>
		private void AnotherShopStartFunc()
		{
			// Hides the 3D field, this menu's cameras and its UI canvas.
			MainField.Get().SetActive3D(false);
			cameraObj_.SetActive(false);
			uiCanvasObj_.SetActive(false);
		}

		#endregion

		#region 通信

		/// <summary>フレンドの通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator UpdateFriendConnect()
		{
			// A transport failure shows the failed dialog, and a non-zero result shows the error
			// dialog; both leave the lists as they were. On success only FRIEND, FOLLOWER, FOLLOW
			// and RECOMMEND are cleared. The visitor and visit lists are only added to, with
			// AddFriendList dropping duplicates.
			SvrConnect connect = SvrConnect.GetFriend();
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				if (result == 0){
					Util.Tr("GET FRIEND SUCCESSED");

					// フレンドリストを初期化

					friendList_[FriendTab.FRIEND].Clear();
					friendList_[FriendTab.FOLLOWER].Clear();
					friendList_[FriendTab.FOLLOW].Clear();
					friendList_[FriendTab.RECOMMEND].Clear();

					// Any exception while parsing is caught and only its stack trace is logged.
					// Lists and players filled before the failing section remain, and later
					// sections, including the placeholder pass, are skipped. The friend and
					// recommend arrays are null-checked; a null avatar, visitor, visit or player
					// array lands in this catch.
					try{
						// フレンド関係の管理リスト

						JSON2Array frinedArray = json.getJSON2Array("friend");
						if (null != frinedArray) {
							for (int i = 0; i < frinedArray.size(); ++i) {
								JSON2Object one = frinedArray.getJSON2Object(i);

								// Status 1 means friends, and the other user is whichever side is
								// not this player. Otherwise the request is pending: aimed at this
								// player means FOLLOWER, sent by this player means FOLLOW. For
								// example, status 0 from 12 to this player adds 12 to FOLLOWER.
								int status = one.getInt("status");
								int from_user_id = one.getInt("from_user_id");
								int for_user_id = one.getInt("for_user_id");

								// フレンド
								if (status == 1) {
									// 申請先
									if (for_user_id != userData_.user_id) {
										AddFriendList(FriendTab.FRIEND, for_user_id);
									}
									// 申請元
									else if (from_user_id != userData_.user_id) {
										AddFriendList(FriendTab.FRIEND, from_user_id);
									}
								}
								// 申請者
								else if (for_user_id == userData_.user_id) {
									AddFriendList(FriendTab.FOLLOWER, from_user_id);
								}
								// 申請済
								else if (from_user_id == userData_.user_id) {
									AddFriendList(FriendTab.FOLLOW, for_user_id);
								}
							}
						}

						// おすすめ

						JSON2Array friend_list = json.getJSON2Array("recommend");
						if (null != friend_list) {
							for(int i = 0; i < friend_list.size(); ++ i){
								JSON2Object one = friend_list.getJSON2Object(i);

								int user_id = one.getInt("user_id");
								string name = one.getString("name");
								int lv = one.getInt("lv");
								string profile = one.getString("profile");
								string login = one.getString("updated");

								// Entries are created on first sight and then updated. The
								// recommend, avatar and player sections all merge into the same
								// entry, and the player section runs last, so its status wins for
								// users listed in both.
								if (!playerDict_.ContainsKey(user_id)) {
									playerDict_[user_id] = new AnotherPlayer(user_id);
								}
								playerDict_[user_id].SetStatus(name, lv, profile, login);

								AddFriendList(FriendTab.RECOMMEND, user_id);
							}
						}

						// アバター
										
						JSON2Array avatar_list = json.getJSON2Array("avatar");
						for(int i = 0; i < avatar_list.size(); i ++){
							JSON2Object one = avatar_list.getJSON2Object(i);
							int user_id = one.getInt("user_id");
							int top = one.getInt("top");
							int bottom = one.getInt("bottom");
							int hair = one.getInt("hair");
							int face = one.getInt("face");
							int eye = one.getInt("eye");

							if (!playerDict_.ContainsKey(user_id)) {
								playerDict_[user_id] = new AnotherPlayer(user_id);
							}
							playerDict_[user_id].SetAvatar(top, bottom, hair, face, eye);
						}

						// 遊びに来た人

						JSON2Array visitor_list = json.getJSON2Array("visitor");

						for(int i = 0; i < visitor_list.size(); i ++){
							JSON2Object one = visitor_list.getJSON2Object(i);
							int user_id = one.getInt("user");
							string visit_date = one.getString("date");

							AddFriendList(FriendTab.VISITOR, user_id);
						}
										
						// 遊びに行った人

						JSON2Array visit_list = json.getJSON2Array("visit");

						for(int i = 0; i < visit_list.size(); i ++){
							JSON2Object one = visit_list.getJSON2Object(i);
							int user_id = one.getInt("user");
							string visit_date = one.getString("date");

							AddFriendList(FriendTab.VISIT, user_id);
						}

						// プレイヤー

						JSON2Array player_list = json.getJSON2Array("player");
										
						for(int i = 0; i < player_list.size(); i ++){
							JSON2Object player = player_list.getJSON2Object(i);
							int user_id = player.getInt("user_id");
							string name = player.getString("name");
							int lv = player.getInt("lv");
							string profile = player.getString("profile");
							string login = player.getString("updated");

							if (!playerDict_.ContainsKey(user_id)) {
								playerDict_[user_id] = new AnotherPlayer(user_id);
							}
							playerDict_[user_id].SetStatus(name, lv, profile, login);
						}

						// デフォルトのプレイヤーを入れる

						foreach (var one in friendList_) {
							foreach (var key in one.Value) {
								if (playerDict_.ContainsKey(key)) {
									continue;
								}
									
								AnotherPlayer player = new AnotherPlayer(key);
								player.SetStatus("？？？", 1, "よろしくおねがいします", string.Empty);
								playerDict_[key] = player;
							}
						}
					}catch(System.Exception ex){
						Util.Tr(ex.StackTrace);
					}
				} else {
					Util.Tr("GET FRIEND ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("GET FRIEND FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>申請の通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendOrderConnect()
		{
			// Sends a friend request to selectUser_. Each outcome shows its dialog first. Success,
			// already-requested, requested-by-them and already-friends each add the user to the
			// matching list and mark them for removal. The limit and error results leave the lists
			// unchanged.
			SvrConnect connect = SvrConnect.FriendOrder(selectUser_);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				bool erase = false;
				//正常終了
				if (result == 0){
					Util.Tr("FRIEND ORDER SUCCESSED");
					yield return DialogStep(ConstText.FriendOrder());
					AddFriendList(FriendTab.FOLLOW, selectUser_);
					erase = true;
				}
				//すでに申請したことがある
				else if (SvrConnect.FriendOrderResult.ALREADY == result){
					Util.Tr("FRIEND ORDER ALREADY");
					yield return DialogStep(ConstText.FriendOrderAlready());
					AddFriendList(FriendTab.FOLLOW, selectUser_);
					erase = true;
				}
				//相手がすでに申請している
				else if (SvrConnect.FriendOrderResult.BOTH == result){
					Util.Tr("FRIEND ORDER FOLLOWER");
					yield return DialogStep(ConstText.FriendOrderFollower());
					AddFriendList(FriendTab.FOLLOWER, selectUser_);
					erase = true;
				}
				//すでにフレンドである
				else if (SvrConnect.FriendOrderResult.FRIEND == result){
					Util.Tr("FRIEND ORDER FRIEND");
					yield return DialogStep(ConstText.FriendOrderFriend());
					AddFriendList(FriendTab.FRIEND, selectUser_);
					erase = true;
				}
				// 自分の申請できる人数が上限である
				else if (SvrConnect.FriendOrderResult.MY_LIMIT == result || SvrConnect.FriendOrderResult.MY_LIMIT2 == result){
					Util.Tr("FRIEND ORDER MY LIMIT");
					yield return DialogStep(ConstText.FriendOrderMyLimit());
				}
				// 相手のリストがいっぱいである
				else if(SvrConnect.FriendOrderResult.TARGET_LIMIT == result || SvrConnect.FriendOrderResult.TARGET_LIMIT2 == result){
					Util.Tr("FRIEND ORDER MY TARGET LIMIT");
					yield return DialogStep(ConstText.FriendOrderTargetLimit());
				}else{
					Util.Tr("FRIEND ORDER ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}

				// 削除
				if (erase && FriendTab.RECOMMEND == selectCategory_) {
					friendList_[selectCategory_].Remove(selectUser_);
					ReleaseUserModel(selectUser_);
					friendScrollObj_.Resize(friendList_[selectCategory_].Count);
				}
			}else{
				Util.Tr("FRIEND ORDER FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>申請取り消しの通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendOrderCancelConnect()
		{
			SvrConnect connect = SvrConnect.FriendOrderCancel(selectUser_);
			yield return connect.Connect();
			
			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");

				// 正常終了
				if (result == 0 || SvrConnect.FriendOrderCancelResult.NOT_EXIST == result){
					Util.Tr("FRIEND ORDER CANCEL SUCCESSED");
					yield return DialogStep(ConstText.FriendOrderCancel());
					friendList_[FriendTab.FOLLOW].Remove(selectUser_);
					if (FriendTab.FOLLOW == selectCategory_) {
						ReleaseUserModel(selectUser_);
						friendScrollObj_.Resize(friendList_[selectCategory_].Count);
					}
				}else{
					Util.Tr("FRIEND ORDER CANCEL ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			}else{
				Util.Tr("FRIEND ORDER CANCEL FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>承認の通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendAgreeConnect()
		{
			SvrConnect connect = SvrConnect.FriendAgree(selectUser_);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				// 正常終了
				if (result == 0){
					Util.Tr("FRIEND AGREE SUCCESSED");
					// The success dialog needs the player's name, so it is skipped when no player
					// entry exists. The lists are updated either way: the user moves from FOLLOWER
					// to FRIEND.
					if (playerDict_.ContainsKey(selectUser_)) {
						yield return DialogStep(ConstText.FriendAgree(playerDict_[selectUser_].name));
					}
					AddFriendList(FriendTab.FRIEND, selectUser_);
					friendList_[FriendTab.FOLLOWER].Remove(selectUser_);
					if (FriendTab.FOLLOWER == selectCategory_) {
						ReleaseUserModel(selectUser_);
						friendScrollObj_.Resize(friendList_[selectCategory_].Count);
					}
				}
				// 取り下げられてきてしまった
				else if (SvrConnect.FriendAgreeResult.NOT_EXIST == result){
					// The request was withdrawn by its sender. The user leaves FOLLOWER without
					// becoming a friend.
					Util.Tr("FRIEND AGREE NOT_EXIST");
					yield return DialogStep(ConstText.FriendAgreeNotExist());
					friendList_[FriendTab.FOLLOWER].Remove(selectUser_);
					if (FriendTab.FOLLOWER == selectCategory_) {
						ReleaseUserModel(selectUser_);
						friendScrollObj_.Resize(friendList_[selectCategory_].Count);
					}
				}
				// 自分のフレンドリストがいっぱいである
				else if (SvrConnect.FriendAgreeResult.MY_LIMIT == result){
					Util.Tr("FRIEND AGREE MY_LIMIT");
					yield return DialogStep(ConstText.FriendAgreeMyLimit());
				}
				// 相手のフレンドリストがいっぱいである
				else if (SvrConnect.FriendAgreeResult.TARGET_LIMIT == result){
					Util.Tr("FRIEND AGREE TARGET_LIMIT");
					yield return DialogStep(ConstText.FriendAgreeTargetLimit());
				}else{
					Util.Tr("FRIEND AGREE ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			}else{
				Util.Tr("FRIEND AGREE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>拒否の通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendRejectConnect()
		{
			SvrConnect connect = SvrConnect.FriendReject(selectUser_);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				// 正常終了
				if (result == 0 || SvrConnect.FriendRejectResult.NOT_EXIST == result){
					Util.Tr("FRIEND REJECT SUCCESSED");
					yield return DialogStep(ConstText.FriendReject());
					friendList_[FriendTab.FOLLOWER].Remove(selectUser_);
					if (FriendTab.FOLLOWER == selectCategory_) {
						ReleaseUserModel(selectUser_);
						friendScrollObj_.Resize(friendList_[selectCategory_].Count);
					}
				}else{
					Util.Tr("FRIEND REJECT ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			}else{
				Util.Tr("FRIEND REJECT FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>フレンド解除の通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendRemoveConnect()
		{
			SvrConnect connect = SvrConnect.FriendRemove(selectUser_);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				// 正常終了
				if (result == 0 || SvrConnect.FriendRemoveResult.NOT_EXIST == result){
					Util.Tr("FRIEND REMOVE SUCCESSED");
					yield return DialogStep(ConstText.FriendRemove());
					friendList_[FriendTab.FRIEND].Remove(selectUser_);
					if (FriendTab.FRIEND == selectCategory_) {
						ReleaseUserModel(selectUser_);
						friendScrollObj_.Resize(friendList_[selectCategory_].Count);
					}
				}else{
					Util.Tr("FRIEND REMOVE ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			}else{
				Util.Tr("FRIEND REMOVE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>フレンドユーザー検索の通信</summary>
		/// <returns>コルーチン</returns>
		private IEnumerator FriendSearchConnect()
		{
			// The previous result is cleared before the request, and all models are freed once the
			// response arrives, including the earlier search model. A player counts as found only
			// with a user id above 0 and a set_avatar object. Otherwise the panel shows "not
			// found".
			ReleaseSearchResult();
			SvrConnect connect = SvrConnect.GetOther(search_user_code_);
			yield return connect.Connect();
			ReleaseUserModel();

			if (SvrConnect.Result.SUCCESSED == connect.result){
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				// 正常終了
				if (result == 0){
					Util.Tr("GET OTHER SUCCESSED");

					JSON2Object player = json.getJSON2Object("player");
					if (null != player) {
						search_user_ = player.getInt("user_id");
						if (search_user_ > 0) {
							string name = player.getString("name");
							int lv = player.getInt("lv");
							string profile = player.getString("profile");
							string login = player.getString("updated");

							JSON2Object avatar = json.getJSON2Object("set_avatar");
							if (null != avatar) {
								int top = avatar.getInt("top");
								int bottom = avatar.getInt("bottom");
								int hair = avatar.getInt("hair");
								int face = avatar.getInt("face");
								int eye = avatar.getInt("eye");

								if (!playerDict_.ContainsKey(search_user_)) {
									playerDict_[search_user_] = new AnotherPlayer(search_user_);
								}
								playerDict_[search_user_].SetStatus(name, lv, profile, login);

								if (!playerDict_.ContainsKey(search_user_)) {
									playerDict_[search_user_] = new AnotherPlayer(search_user_);
								}
								playerDict_[search_user_].SetAvatar(top, bottom, hair, face, eye);

								AddFriendList(FriendTab.SEARCH, search_user_);

								// The model is loaded before the result panel is filled, and the
								// method then ends so the "not found" state below is not applied.
								yield return LoadSearchUserModel(search_user_);

								SetSearchUserStatus(search_user_);
								yield break;
							}
						}
					}

					SetSearchUserStatusNotExist();
				}else{
					Util.Tr("GET OTHER ERROR");
					SetSearchUserStatusNotExist();
				}
			}else{
				Util.Tr("GET OTHER FAILED");
				// A transport failure shows the failed dialog and then switches the panel to the
				// "not found" state.
				yield return DialogStep(ConstText.ConnectFailed());
				SetSearchUserStatusNotExist();
			}
		}

		#endregion
	}
}
