/*
 * Runs the dressing-room screen. It copies the player's equipped avatar parts into a working map,
 * shows category tabs and a pooled scrolling list of avatar items, and lets the player drag an
 * item onto the 3D model to try it on, then pay for and save the outfit. Drive runs the steps in
 * order: back up favourites, load the layouts from the fashion archive, build the tab strip, start
 * the item-list coroutine, run TopStep until the player leaves or applies, and send any favourite
 * changes. Tab, item, back, money and OK callbacks store a request in topExec_ (dialog buttons use
 * buyStep_) with an index, and polling loops act on it a frame later. avatar_, buyList_, cost_ and
 * costType_ are shared by the drag, remove, buy and save paths.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using jp_co_norterix_data;
using VelteRo;
using UIO;

namespace VelteRo {
    /// <summary>
    /// The working outfit avatar_ stays separate from userData_.equipPlayerAvatar until SaveAvatar
    /// succeeds, so leaving through the back button drops every try-on without writing anything.
    /// </summary>
    public class Closet : SubScene {
        /// <summary>
        /// Every texture left in this list is released by ReleaseUIO.
        /// </summary>
        List<UnityEngine.Texture> changeTextures_ = new List<UnityEngine.Texture>();

        /// <summary>
        /// Holds the child scenes (dialogs, story) whose step has not finished yet. Each step adds
        /// its scene before driving it and removes it after releasing it, so Release only cleans up
        /// scenes whose step is still running.
        /// </summary>
        List<SubScene> subScenes_ = new List<SubScene>();

        /** マスターデータ */
        private MasterData masterData_;

        /** マテリアルデータ */
        private MaterialData materialData_;

        /** ユーザーデータ */
        private UserData userData_;

        /** サウンド */
        private Sound sound_;

        /** Avatarの番号と種類の対比テーブル */
        private Dictionary<int, int> avatar_;

        /** メインカメラ */
        private Camera mainCamera_;

        /** UIカメラ */
        private Camera uiCamera_;

        /** 3Dのトランスフォーム */
        private Transform main3DTf_;

        /** UIキャンバスのRect */
        private RectTransform uiCanvasRect_;

        /** UIキャンバスのスケーラー */
        private CanvasScaler uiCanvasScaler_;

        /** トップのレイヤ */
        private RectTransform uio_top_layer_;

        /** Windowのレイヤ */
        private RectTransform uio_window_layer_;

        /** 購入不可Windowのレイヤ */
        private RectTransform uio_caution_layer_;

        /** ダイアログのレイヤ */
        private RectTransform uio_dialog_layer_;

        /** フィールドのレイヤ */
        private Transform fieldLayer_;

        /** プレイヤーのレイヤ */
        private Transform playerLayer_;

        /** アバタータッチレイヤ */
        private GameObject avatarTouchLayer_;

        /** UIOのプレハブ */
        private GameObject uioPrefab_;

        /** デフォルトのスプライト */
        private Sprite defaultSprite_;

        /** UIOZIP: Fashion */
        private UIOZipArchive uio_fashion_archive_;

        /** トップのUIO */
        private UIOHelper uio_fashion_top_;

        /** 購入不可Windowのヘルパー */
        private UIOHelper uio_caution_;

        /** ダイアログのヘルパー */
        private UIOHelper uio_dialog_confirmation_;

        /** ダイアログのヘルパー */
        private UIOHelper uio_dialog_lack_;

        /** ドラッグするアバター */
        private RectTransform moveItemTf_;

        /** ドラッグするアバター */
        private RawImage moveItemImage_;

        /** フィールドの3Dオブジェクト */
        private GameObject closetFieldObj_;

        /** アバター制御 */
        private AvatarControl avatarControl_;

        /** カテゴリータブ用のスクロールオブジェクト */
        private SavingScrollObject tabScrollObj_;

        /** アバターリスト用のスクロールオブジェクト */
        private SavingScrollObject scrollObj_;

        /** アバター一覧作成で中断出来るように */
        private IEnumerator createAvatarList_;

        /// <summary>
        /// Releases every child scene still registered; Release calls this last, after the model,
        /// field and UI are gone.
        /// </summary>
        private void ReleaseSubScene() {
            SubScene.ReleaseSubScene(subScenes_);
        }

        //-------------------------------------------------------
        //
        // Unity message
        //
        //-------------------------------------------------------

        private void Awake() {
            // If the root system has not booted yet, RootBoot is started and Awake returns early,
            // leaving every field below unset.
            if (Root.IsRootBoot() == false) {
                Root.RootBoot();
                return;
            }
            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();
            // The map is copied, not referenced, so try-ons change only the working outfit. It is
            // keyed by avatar type with the avatar id as value, as the avatar_[mAvatar.type]
            // writes elsewhere show.
            avatar_ = new Dictionary<int, int>(userData_.equipPlayerAvatar);

            Transform ctf = transform.Find("Camera");
            // Both cameras share the screen viewport and get the largest existing camera depth
            // added to their own. For example, a prefab depth of 1 with a largest depth of 10
            // becomes 11.
            Rect rect = Util.ScreenViewPort();
            float largestDepth = Util.LargestCameraDepth();

            mainCamera_ = ctf.Find("MainCamera").GetComponent<Camera>();
            mainCamera_.rect = rect;
            mainCamera_.depth += largestDepth;

            uiCamera_ = ctf.Find("UICamera").GetComponent<Camera>();
            uiCamera_.rect = rect;
            uiCamera_.depth += largestDepth;

            main3DTf_ = transform.Find("Main3D");
            fieldLayer_ = main3DTf_.Find("Field");
            playerLayer_ = main3DTf_.Find("Player");

            uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
            uiCanvasScaler_ = uiCanvasRect_.GetComponent<CanvasScaler>();

            // All UI layers are found under RectMask. The caution layer is a child of the drag
            // item, so the caution popup moves with the dragged icon each frame.
            Transform mask = uiCanvasRect_.Find("RectMask");
            avatarTouchLayer_ = mask.Find("AvatarTouchLayer").gameObject;
            uio_top_layer_ = mask.Find("UIO_Top").GetComponent<RectTransform>();
            uio_window_layer_ = mask.Find("UIO_Window").GetComponent<RectTransform>();
            uio_dialog_layer_ = mask.Find("UIO_Dialog").GetComponent<RectTransform>();
            moveItemTf_ = mask.Find("AvatarDrag").GetComponent<RectTransform>();
            moveItemImage_ = moveItemTf_.Find("Image").GetComponent<RawImage>();
            uio_caution_layer_ = moveItemTf_.Find("UIO_Caution").GetComponent<RectTransform>();

            // The drag icon starts hidden; AvatarDrag shows it only after the pointer has moved
            // far enough upward.
            moveItemImage_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Teardown runs in this order: the 3D model, the field instance and its cached prefab, the
        /// UI with both scrolls and icon textures, and then any child scenes still open.
        /// </summary>
        public override void Release() {
            ReleaseAvatar();
            ReleaseClosetArea();
            ReleaseUIO();
            ReleaseSubScene();
        }

        /** 更衣室アバターのカテゴリ保存先 */
        static private int selectCategory_ = -1;

        /// <summary>
        /// 駆動
        /// </summary>
        public override IEnumerator Drive() {
            // Favourites are snapshotted before anything else so that CheckUpdateAvatarFav can
            // compare them with the state after TopStep returns.
            AvatarFavBackup();

            // If the fashion archive cannot be created, Drive ends at once, and no tabs, list or
            // model are built.
            if (LoadUIO() == false) {
                yield break;
            }

            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            // タブリストの生成
            CreateTabScroll();

            // アバターリストの生成開始
            StartCreateAvatar();

            // トップステップ
            yield return TopStep();

            // Favourite toggles only change UserData while the player browses. They are sent to
            // the server here once, as added and removed sets, and only when something changed.
            if (CheckUpdateAvatarFav()) {
                yield return AvatarFav();
            }

        }

        /// <summary>
        /// UIOのロード
        /// </summary>
        private bool LoadUIO() {
            // Loads four layouts from one archive, all skinned with the same texture array: the
            // top screen, the caution popup and two buy dialogs. The last three start hidden.
            uio_fashion_archive_ = UIOZipDataHolder.CreateFashion();
            if (uio_fashion_archive_ == null) {
                return false;
            }
            Dictionary<string, byte[]> files = uio_fashion_archive_.archive;
            Texture[] textures = uio_fashion_archive_.textures;
            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();

            // トップの登録
            string uioFile = "fashion_top.uio";
            // Each layout is looked up by file name in the archive dictionary, so a name missing
            // from the archive throws KeyNotFoundException.
            uio_fashion_top_ = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, uio_top_layer_, uioPrefab_, false);
            uio_fashion_top_.Setup(textures);

            // 購入不可Windowの登録
            uioFile = "fashion_caution.uio";
            uio_caution_ = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, uio_caution_layer_, uioPrefab_, false);
            uio_caution_.Setup(textures);
            uio_caution_.SetActive(false);
            // The caution layer is sized to the popup and its y is set from half the popup height.
            // For example, m_height 200 places it at y = -400 with size 200 tall.
            uio_caution_layer_.anchoredPosition = new Vector2(0, -500 + uio_caution_.m_height / 2);
            uio_caution_layer_.sizeDelta = new Vector2(uio_caution_.m_width, uio_caution_.m_height);

            // ダイアログconfirmationの登録
            uioFile = "fashion_dialog_confirmation.uio";
            // The confirmation and lack dialogs share one layer; InitBuyConfirm activates only one
            // of them, depending on whether the player can pay.
            uio_dialog_confirmation_ = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, uio_dialog_layer_, uioPrefab_, false);
            uio_dialog_confirmation_.Setup(textures);
            uio_dialog_confirmation_.SetActive(false);

            // ダイアログlackの登録
            uioFile = "fashion_dialog_lack.uio";
            uio_dialog_lack_ = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, uio_dialog_layer_, uioPrefab_, false);
            uio_dialog_lack_.Setup(textures);
            uio_dialog_lack_.SetActive(false);

            // 回転のイベント登録
            var trigger = avatarTouchLayer_.GetComponent<EventTrigger>();
            // The touch layer over the model gets pointer down, pointer up and drag entries, which
            // drive the Y-axis rotation in OnTopPointerDown, OnTopDrag and OnTopPointerUp.
            EventTrigger.Entry entry;
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((eventData) => { OnTopPointerDown(); });
            trigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerUp;
            entry.callback.AddListener((eventData) => { OnTopPointerUp(); });
            trigger.triggers.Add(entry);
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener((eventData) => { OnTopDrag(); });
            trigger.triggers.Add(entry);

            return true;
        }

        /// <summary>
        /// UIOの解放
        /// </summary>
        private void ReleaseUIO() {
            // Releases the top layout, returns the archive to the shared holder, then tears down
            // the tab strip and the item scroll together with their icon textures.
            UIOHelper.Release(ref uio_fashion_top_);
            UIOZipDataHolder.Get().ReleaseArchive(ref uio_fashion_archive_);
            UIHelper.ReleaseTextures(changeTextures_);
            ReleaseTabScroll();
            ReleaseScroll();
        }

        /// <summary>
        /// 更衣室のフィールドオブジェクトを生成.
        /// </summary>
        private IEnumerator LoadClosetField() {
            // Uses the cached field prefab if MaterialData already has it; otherwise it waits for
            // the load and reads it again. The instance is placed at the origin with no rotation
            // and takes on the field layer's layer.
            GameObject closetFieldBase = materialData_.GetClosetField();
            if (null == closetFieldBase) {
                yield return StartCoroutine(materialData_.LoadClosetField());
                closetFieldBase = materialData_.GetClosetField();
            }

            closetFieldObj_ = Util.InstantiateGameObject(closetFieldBase);
            closetFieldObj_.transform.SetParent(fieldLayer_);
            closetFieldObj_.transform.position = new Vector3(0.0f, 0.0f, 0.0f);
            closetFieldObj_.transform.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            Util.SetLayer(closetFieldObj_, fieldLayer_.gameObject.layer);
        }

        /// <summary>
        /// The destroy is skipped when no field was instantiated, but the cached prefab in
        /// MaterialData is released in either case.
        /// </summary>
        private void ReleaseClosetArea() {
            if (null != closetFieldObj_) {
                Util.DestroyGameObject(closetFieldObj_);
                closetFieldObj_ = null;
            }

            materialData_.ReleaseClosetField();
        }

        /// <summary>
        /// Rebuilds the model from scratch for the current avatar_ map. The old control is
        /// released, the player layer is placed at (-1.5, 0, -1.5) turned 45 degrees about Y, and a
        /// new AvatarControl loads with the standing motion. Callers yield on this after every
        /// outfit change.
        /// </summary>
        private IEnumerator LoadAvatar() {
            ReleaseAvatar();
            CharaModel.ModelSetting setting = new CharaModel.ModelSetting();
            setting.motion = ConstData.CHARA_MTN_STAND;
            playerLayer_.position = new Vector3(-1.5f, 0, -1.5f);
            playerLayer_.eulerAngles = new Vector3(0.0f, 45.0f, 0.0f);
            avatarControl_ = AvatarControl.Create(playerLayer_);
            yield return avatarControl_.LoadAvatar(this, avatar_, setting);
        }

        /// <summary>
        /// Clearing the reference after release lets both LoadAvatar and Release call this without
        /// releasing the same control twice.
        /// </summary>
        private void ReleaseAvatar() {
            if (avatarControl_ != null) {
                avatarControl_.Release();
                avatarControl_ = null;
            }
        }

        /** 所持しているアイコンオン画像 */
        private Dictionary<int, Texture> groupTexturesOn_ = new Dictionary<int, Texture>();

        /** 所持しているアイコンオフ画像 */
        private Dictionary<int, Texture> groupTexturesOff_ = new Dictionary<int, Texture>();

        /** タブデータリスト */
        private List<MAvatarGroup.One> tabGroup_ = new List<MAvatarGroup.One>();

        /** タブ用のUIO */
        private List<UIOHelper> tabUIOs_ = new List<UIOHelper>();

        /** アイコン用のButton */
        private List<Button> tabButtons_ = new List<Button>();

        /** 選択位置 */
        private int selectTabIndex_;

        /** 一時保存用 */
        private int tempTabIndex_;

        /// <summary>
        /// タブのスクロール作成
        /// </summary>
        private void CreateTabScroll() {
            // Lays out the tab strip from spots in the top layout. The strip area is
            // scroll_area_1, each cell is the size of tab_area_1, spacing is the gap from
            // tab_area_1's right edge to tab_area_2's left edge, and padding is tab_area_1's
            // offset inside the strip. For example, tab1 at x 20 with width 100 and tab2 at x 130
            // give spacing 10.
            Rect rect = new Rect();
            UIOSpot spot = uio_fashion_top_.FindSpot("scroll_area_1");
            UIOSpot tab1 = uio_fashion_top_.FindSpot("tab_area_1");
            UIOSpot tab2 = uio_fashion_top_.FindSpot("tab_area_2");
            rect.x = tab1.m_x;
            rect.y = tab1.m_y;
            rect.width = tab1.m_width;
            rect.height = tab1.m_height;

            tabScrollObj_ = new SavingScrollObject(uio_window_layer_, spot.m_width, spot.m_height, false);
            tabScrollObj_.Position(spot.m_x, -spot.m_y);
            tabScrollObj_.MovementType(ScrollRect.MovementType.Clamped);
            tabScrollObj_.NormalizedPosition(0.0f);
            int space = tab2.m_x - (tab1.m_x + tab1.m_width);
            tabScrollObj_.Spacing(space);
            int hSpace = tab1.m_x - spot.m_x;
            int vSpace = tab1.m_y - spot.m_y;
            tabScrollObj_.Padding(hSpace, hSpace, vSpace, vSpace);

            // Icons are fetched only for groups flagged is_image, with the default sprite's
            // texture as fallback. Text-only groups get no dictionary entry, which is why
            // UpdateScrollTab checks is_image before indexing. Group ids must be unique here,
            // because Dictionary.Add throws on a repeated key.
            tabGroup_ = masterData_.mAvatarGroup.GetAllList();
            foreach (MAvatarGroup.One wk in tabGroup_) {
                if (wk.is_image) {
                    // 所持しているタブのアイコン画像取得
                    Texture2D onTexture = materialData_.GetAvatarGroupIconOn(wk.group);
                    if (null == onTexture) {
                        onTexture = defaultSprite_.texture;
                    }
                    groupTexturesOn_.Add(wk.group, onTexture);
                    Texture2D offTexture = materialData_.GetAvatarGroupIconOff(wk.group);
                    if (null == offTexture) {
                        offTexture = defaultSprite_.texture;
                    }
                    groupTexturesOff_.Add(wk.group, offTexture);
                }
            }

            // 選択中のタブ
            if (selectCategory_ < 0) {
                selectCategory_ = masterData_.mUtility.default_avatar_tab;
            }
            // selectCategory_ is static, so the last chosen category survives leaving and
            // re-entering the closet; -1 falls back to the master default tab. If the stored group
            // is not in the list, index 0 is used and selectCategory_ is rewritten to that group's
            // id. tabGroup_ must not be empty, because index 0 is read unconditionally.
            selectTabIndex_ = 0;
            for (int i = 0; i < tabGroup_.Count; i++) {
                if (selectCategory_ == tabGroup_[i].group) {
                    selectTabIndex_ = i;
                    break;
                }
            }
            selectCategory_ = tabGroup_[selectTabIndex_].group;

            Dictionary<string, byte[]> files = uio_fashion_archive_.archive;
            Texture[] textures = uio_fashion_archive_.textures;
            string uioFile = "fashion_categorytub.uio";
            // Only ten tab cells are built and reused. ObjectCommit gets the real group count, and
            // the scroll is handed UpdateScrollTab, which repaints a cell (first argument) for a
            // group (second argument) in tabGroup_.
            for (int i = 0; i < 10; i++) {
                GameObject obj = new GameObject();
                RectTransform rectTf = obj.AddComponent<RectTransform>();
                obj.name = "" + (i + 1);
                UIOHelper uio = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, rectTf, uioPrefab_, false);
                uio.Setup(textures);
                uio.SetScrollPosition(720);
                rectTf.sizeDelta = new Vector2(rect.width, rect.height);
                // Only the bt_cate_all spot becomes clickable. Its Button is kept in tabButtons_
                // at the same position as the cell's UIO in tabUIOs_.
                GameObject clickObj = uio.CreateSpotObject("bt_cate_all", true);
                Button button = UIHelper.CreateButton(clickObj);
                tabScrollObj_.AddObject(obj, rect.width, rect.height, UpdateScrollTab);
                tabUIOs_.Add(uio);
                tabButtons_.Add(button);
            }
            tabScrollObj_.ObjectCommit(tabGroup_.Count);
            tabScrollObj_.SetFitSize();
        }

        /// <summary>
        /// Listeners are cleared first because the same pooled button is rebound whenever its cell
        /// shows another group. index is the group's position in tabGroup_, not the cell's. A click
        /// records TAB_CHANGE for TopStep and also highlights the tab at once.
        /// </summary>
        private void CreateTabButton(UIOHelper uio, Button button, int index) {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => {
                topExec_ = TopExec.TAB_CHANGE;
                tempTabIndex_ = index;
                UpdateTab(uio, button);
            });
        }

        /// <summary>
        /// タブのスクロール更新
        /// </summary>
        private void UpdateScrollTab(int index, int count) {
            // Image groups set both icon textures and use pattern tag 0; text groups write the
            // name into both labels and use tag 1.
            MAvatarGroup.One wk = tabGroup_[count];

            UIOHelper uio = tabUIOs_[index];
            Button button = tabButtons_[index];
            if (wk.is_image) {
                uio.SetTexture("dummy_cate_on", groupTexturesOn_[wk.group]);
                uio.SetTexture("dummy_cate_off", groupTexturesOff_[wk.group]);
                uio.ChangeSpotTag("pattern_on", 0);
                uio.ChangeSpotTag("pattern_off", 0);
            }
            else {
                uio.SetText("txt_cate_on", wk.name);
                uio.SetText("txt_cate_off", wk.name);
                uio.ChangeSpotTag("pattern_on", 1);
                uio.ChangeSpotTag("pattern_off", 1);
            }

            CreateTabButton(uio, button, count);

            // 選択中
            if (count == selectTabIndex_) {
                // The highlight is chosen by data index, so it follows the selected group as cells
                // are reused. The selected tab's button is made non-interactable so it cannot be
                // chosen again.
                uio.ChangeSpotTag("bt_cate_all", 1);
                button.interactable = false;
            }
            else {
                uio.ChangeSpotTag("bt_cate_all", 0);
                button.interactable = true;
            }
        }

        /// <summary>
        /// タブの選択を更新
        /// </summary>
        private void UpdateTab(UIOHelper uio, Button button) {
            // Resets the highlight and enables the button on all ten pooled cells, then marks only
            // the clicked one, without waiting for TopStep to process the change.
            for (int i = 0; i < tabUIOs_.Count; i++) {
                tabUIOs_[i].ChangeSpotTag("bt_cate_all", 0);
                tabButtons_[i].interactable = true;
            }
            uio.ChangeSpotTag("bt_cate_all", 1);
            button.interactable = false;
        }

        /// <summary>
        /// タブの別リストを解放
        /// </summary>
        private void ReleaseTabScroll() {
            // Each icon is handed back to MaterialData by group id, once per dictionary entry,
            // before the dictionaries are cleared.
            UIOHelper.Release(tabUIOs_);
            tabButtons_.Clear();
            foreach (KeyValuePair<int, Texture> wk in groupTexturesOn_) {
                materialData_.ReleaseAvatarGroupIconOn(wk.Key);
            }
            groupTexturesOn_.Clear();
            foreach (KeyValuePair<int, Texture> wk in groupTexturesOff_) {
                materialData_.ReleaseAvatarGroupIconOff(wk.Key);
            }
            groupTexturesOff_.Clear();
            SavingScrollObject.Release(ref tabScrollObj_);
        }

        /** アバターのアイコン用 */
        private Dictionary<int, Texture> itemTextures_ = new Dictionary<int, Texture>();

        /** 購入対象リスト */
        private List<int> buyList_ = new List<int>();

        /// <summary>
        /// アバターリストの生成開始
        /// </summary>
        private void StartCreateAvatar() {
            // Any list build still running is stopped first, so two builds never fill itemObjs_
            // and itemUIOs_ at the same time.
            ReleaseCreateAvatar();
            createAvatarList_ = CreateAvatarList();
            StartCoroutine(createAvatarList_);
        }

        /// <summary>
        /// アバターリストの生成停止
        /// </summary>
        private void ReleaseCreateAvatar() {
            if (null != createAvatarList_) {
                StopCoroutine(createAvatarList_);
                createAvatarList_ = null;
            }
        }

        /// <summary>
        /// Itemリストの生成もText
        /// </summary>
        private IEnumerator CreateAvatarList() {
            // Builds the item scroll over several frames. It clears the old scroll, lays the new
            // one out from scroll_area_2 and the two spot_foodarea spots, and fills itemIDs_ for
            // the current tab. It then creates eight pooled cells and yields after every second
            // one, so four frames pass before ObjectCommit.
            ReleaseScroll();
            UIOSpot spot = uio_fashion_top_.FindSpot("scroll_area_2");

            {   // スクロールオブジェクトの生成
                UIOSpot spot_wk1 = uio_fashion_top_.FindSpot("spot_foodarea1");
                UIOSpot spot_wk2 = uio_fashion_top_.FindSpot("spot_foodarea2");
                int hSpace = spot_wk1.m_x - spot.m_x;
                int vSpace = spot_wk1.m_y - spot.m_y;
                int space = spot_wk2.m_x - (spot_wk1.m_x + spot_wk1.m_width);

                scrollObj_ = new SavingScrollObject(uio_window_layer_, spot.m_width, spot.m_height, false);
                // Uses the same spot-based layout as the tab strip, except that the bottom padding
                // is 0.
                scrollObj_.Position(spot.m_x, -spot.m_y)
                            .Padding(hSpace, hSpace, vSpace, 0)
                            .Spacing(space);
            }

            // ItemIdリストの作成
            CreateItemList();

            // 録り込んだスクロールの作成
            Dictionary<string, byte[]> files = uio_fashion_archive_.archive;
            Texture[] textures = uio_fashion_archive_.textures;
            string uioFile = "fashion_iteminfo.uio";

            int count = 0;
            for (int i = 0; i < 8; i++) {
                GameObject obj = new GameObject();
                RectTransform rectTf = obj.AddComponent<RectTransform>();
                obj.name = "" + (i + 1);
                UIOHelper uio = UIOHelper.LoadBinary(uioFile, files[uioFile], uiCanvasScaler_, rectTf, uioPrefab_, false);
                uio.Setup(textures);
                uio.SetScrollPosition(720);
                int width = uio.m_uioScene.m_width;
                int height = uio.m_uioScene.m_height;
                // Each cell gets three hit areas: bt_choicecloth with an EventTrigger for press
                // and drag, and favorite_onoff and dummy_sd as Buttons. UpdateAvatarListOne
                // decides per item which of them are active.
                UIHelper.CreateEventTrigger(uio.CreateSpotObject("bt_choicecloth", true));
                UIHelper.CreateButton(uio.CreateSpotObject("favorite_onoff", true));
                UIHelper.CreateButton(uio.CreateSpotObject("dummy_sd", true));
                scrollObj_.AddObject(obj, new Vector2(width, height), UpdateAvatarListOne);
                itemObjs_.Add(obj);
                itemUIOs_.Add(uio);
                obj.SetActive(false);

                if (++count == 2) {
                    // 処理が重いので分散
                    yield return null;
                    count = 0;
                }
            }
            // createAvatarList_ is cleared on completion so ReleaseCreateAvatar does not try to
            // stop a finished coroutine.
            scrollObj_.ObjectCommit(itemIDs_.Count);
            createAvatarList_ = null;
        }

        /** iidのリスト */
        private List<int> itemIDs_ = new List<int>();

        /// <summary>
        /// Iidリストを生成
        /// </summary>
        private void CreateItemList() {
            itemIDs_.Clear();
            int selectTabGroup = tabGroup_[selectTabIndex_].group;

            // Candidates are avatars the player owns or that have a positive price. They are
            // ordered with ids worn in the working outfit first (false sorts before true) and then
            // by id. For example, ids 3, 5 and 9 with 9 worn give 9, 3, 5.
            List<KeyValuePair<int, MAvatar.One>> avatarList = masterData_.mAvatar.dict
                    .Where(s => userData_.havePlayerAvatar.Contains(s.Value.avatar_id) || (0 < s.Value.money))
                    .OrderBy(s => !avatar_.ContainsValue(s.Value.avatar_id))
                    .ThenBy(s => s.Value.avatar_id)
                    .ToList();

            // The special group ids in mUtility choose a different source: all candidates, the
            // pending buy list, favourite candidates, or the history list. Buy-list and history
            // ids are taken as stored, without the owned-or-priced filter or the ordering. Any
            // other group filters candidates by type.
            if (masterData_.mUtility.cook_tab_all == selectTabGroup) {
                foreach (KeyValuePair<int, MAvatar.One> kv in avatarList) {
                    int aid = kv.Value.avatar_id;
                    itemIDs_.Add(aid);
                }
            }
            else if (masterData_.mUtility.cook_tab_enough == selectTabGroup) {
                foreach (int kv in buyList_) {
                    itemIDs_.Add(kv);
                }
            }
            else if (masterData_.mUtility.cook_tab_fav == selectTabGroup) {
                foreach (KeyValuePair<int, MAvatar.One> kv in avatarList) {
                    int aid = kv.Value.avatar_id;
                    if (userData_.IsFavAvatar(aid) == false) {
                        continue;
                    }
                    itemIDs_.Add(aid);
                }
            }
            else if (masterData_.mUtility.cook_tab_history == selectTabGroup) {
                foreach (int kv in userData_.avatarHistory) {
                    itemIDs_.Add(kv);
                }
            }
            else {
                foreach (KeyValuePair<int, MAvatar.One> kv in avatarList) {
                    int aid = kv.Value.avatar_id;
                    MAvatar.One work = masterData_.mAvatar.Get(aid);
                    // For a normal tab, selectCategory_ (the tab's group id) is compared with the
                    // avatar's type.
                    if (work.type != selectCategory_) {
                        continue;
                    }
                    itemIDs_.Add(aid);
                }
            }

        }

        /** アイテムオブジェクト */
        private List<GameObject> itemObjs_ = new List<GameObject>();

        /** アイテムUIO */
        private List<UIOHelper> itemUIOs_ = new List<UIOHelper>();

        /// <summary>
        /// Itemリストの更新
        /// </summary>
        private void UpdateAvatarListOne(int index, int count) {
            // Icons are loaded lazily per avatar id and cached in itemTextures_, so an id scrolled
            // into view again is not fetched twice. ReleaseScroll returns all cached icons.
            int aid = itemIDs_[count];
            MAvatar.One work = masterData_.mAvatar.Get(aid);
            UIOHelper uio = itemUIOs_[index];
            GameObject obj = itemObjs_[index];
            if (itemTextures_.ContainsKey(aid) == false) {
                Texture2D tx = materialData_.GetAvatarIcon(aid);
                if (null == tx) {
                    tx = defaultSprite_.texture;
                }
                itemTextures_[aid] = tx;
            }
            // Old triggers and listeners are removed because this pooled cell may have been bound
            // to a different item before.
            EventTrigger trigger = obj.transform.Find("bt_choicecloth").GetComponent<EventTrigger>();
            trigger.triggers.Clear();
            Button favButton = obj.transform.Find("favorite_onoff").GetComponent<Button>();
            favButton.onClick.RemoveAllListeners();
            Button remButton = obj.transform.Find("dummy_sd").GetComponent<Button>();
            remButton.onClick.RemoveAllListeners();

            int selectTabGroup = tabGroup_[selectTabIndex_].group;
            // In the buy-list tab the cell becomes a removal row: only the dummy_sd button is
            // live, and the price layout is shown. In other tabs, pressing an item starts the
            // drag. Owned items show the worn and favourite marks and get a favourite listener,
            // while unowned items show their price.
            if (masterData_.mUtility.cook_tab_enough == selectTabGroup) {
                trigger.gameObject.SetActive(false);
                favButton.gameObject.SetActive(false);
                remButton.gameObject.SetActive(true);

                uio.ChangeSpotTag("bt_choicecloth", 0);
                uio.SetTexture("dummy_sd_2", itemTextures_[aid]);
                uio.ChangeSpotTag("pattern_name1", string.Empty != work.name2);
                uio.ChangeSpotTag("pattern_name2", 2);
                uio.SetText("txt_clothename3", work.name);
                uio.SetText("txt_clothename4", work.name2);
                uio.SetNumber("num_price", work.money);
                uio.ChangeSpotTag("new_onoff", 0);

                CreateItemRemoveButton(remButton, count);
            }
            else {
                trigger.gameObject.SetActive(true);
                favButton.gameObject.SetActive(true);
                remButton.gameObject.SetActive(false);

                CreateItemEvent(trigger, count);
                if (userData_.havePlayerAvatar.Contains(aid)) {
                    uio.ChangeSpotTag("bt_choicecloth", 1);
                    uio.SetTexture("dummy_sd", itemTextures_[aid]);
                    uio.ChangeSpotTag("pattern_name1", 2);
                    uio.ChangeSpotTag("pattern_name2", string.Empty != work.name2);
                    uio.SetText("txt_clothesname", work.name);
                    uio.SetText("txt_clothename2", work.name2);
                    uio.ChangeSpotTag("favorite_onoff", userData_.IsFavAvatar(aid));
                    uio.ChangeSpotTag("new_onoff", 0);
                    uio.ChangeSpotTag("choose_onoff", avatar_.ContainsValue(aid));
                    CreateItemFavButton(favButton, count);
                }
                else {
                    uio.ChangeSpotTag("bt_choicecloth", 0);
                    uio.SetTexture("dummy_sd_2", itemTextures_[aid]);
                    uio.ChangeSpotTag("pattern_name1", string.Empty != work.name2);
                    uio.ChangeSpotTag("pattern_name2", 2);
                    uio.SetText("txt_clothename3", work.name);
                    uio.SetText("txt_clothename4", work.name2);
                    uio.SetNumber("num_price", work.money);
                    uio.ChangeSpotTag("new_onoff", 0);
                }
            }
        }

        /// <summary>
        /// ItemEventの作成
        /// </summary>
        private void CreateItemEvent(EventTrigger trigger, int index) {
            // The item's EventTrigger receives the pointer events itself, so down, drag and
            // end-drag are forwarded to scrollObj_ and the list still scrolls when dragged over an
            // item. Pointer down also records the item's data index.
            EventTrigger.Entry entry;
            // PointerDown
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.PointerDown;
            entry.callback.AddListener((eventData) => { scrollObj_.OnBeginDrag(eventData as PointerEventData); OnScrollPointerDown(index); });
            trigger.triggers.Add(entry);
            // Drag
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener((eventData) => { scrollObj_.OnDrag(eventData as PointerEventData); });
            trigger.triggers.Add(entry);
            // EndDrag
            entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.EndDrag;
            entry.callback.AddListener((eventData) => { scrollObj_.OnEndDrag(eventData as PointerEventData); });
            trigger.triggers.Add(entry);
        }

        /// <summary>
        /// Itemの登録を作成
        /// </summary>
        private void CreateItemFavButton(Button button, int index) {
            // The id is read from itemIDs_ at click time. The toggle changes only UserData; Drive
            // later compares it with the backup and sends the difference.
            button.onClick.AddListener(() => {
                int aid = itemIDs_[index];
                if (userData_.IsFavAvatar(aid)) {
                    sound_.PlaySe(Sound.SeID.CANCEL);
                    userData_.RemoveFavAvatar(aid);
                }
                else {
                    sound_.PlaySe(Sound.SeID.BUTTON);
                    userData_.AddFavAvatar(aid);
                }
            });
        }

        /// <summary>
        /// Itemの消去Buttonを作成
        /// </summary>
        private void CreateItemRemoveButton(Button button, int index) {
            // Stores the data index; TopStep reverts the slot and removes the row on the next
            // frame.
            button.onClick.AddListener(() => {
                topExec_ = TopExec.REMOVE_AVATAR;
                tempIndex_ = index;
            });
        }

        /// <summary>
        /// アバター選択位置
        /// </summary>
        private int selectIndex_;

        /// <summary>
        /// アバター一時位置
        /// </summary>
        private int tempIndex_;

        /// <summary>
        /// アバター選択ID
        /// </summary>
        private int selectAvatar_;

        /// <summary>
        /// アバター選択押下
        /// </summary>
        private void OnScrollPointerDown(int index) {
            // Runs on every press of an item, including presses that become list scrolls.
            // AvatarDrag then decides by pointer movement and release position what happens.
            topExec_ = TopExec.SELECT_AVATAR;
            tempIndex_ = index;
        }

        /// <summary>
        /// アバターリストのリセット
        /// </summary>
        private void ResetAvatarList() {
            // Rebuilds the ids for the new tab and resizes the existing pooled scroll instead of
            // recreating its cells.
            CreateItemList();
            scrollObj_.Resize(itemIDs_.Count);
        }

        /// <summary>
        /// スクロール関連の解放
        /// </summary>
        private void ReleaseScroll() {
            // Releases the scroll, the pooled item layouts and every cached icon, returning each
            // icon to MaterialData by avatar id.
            SavingScrollObject.Release(ref scrollObj_);
            UIOHelper.Release(itemUIOs_);
            itemObjs_.Clear();
            foreach (KeyValuePair<int, Texture> wk in itemTextures_) {
                materialData_.ReleaseAvatarIcon(wk.Key);
            }
            itemTextures_.Clear();
        }

        /// <summary>
        /// UIOの表示ステップ
        /// </summary>
        private IEnumerator ShowListWindow() {
            // Plays move_menu with tag 0 and, each frame, copies the menu_anime spot's y (negated)
            // into the window layer so the lists move with the animation. After it ends, the copy
            // is repeated for three more frames without calling Update.
            uio_fashion_top_.ChangeSpotTag("move_menu", 0);
            while (!uio_fashion_top_.IsFinishedAnimation("move_menu")) {
                var spot = uio_fashion_top_.FindSpot("menu_anime");
                var pos = uio_window_layer_.anchoredPosition;
                pos.y = -spot.m_y;
                uio_window_layer_.anchoredPosition = pos;
                uio_fashion_top_.Update();
                yield return null;
            }
            {
                for (int i = 0; i < 3; i++) {
                    var spot = uio_fashion_top_.FindSpot("menu_anime");
                    var pos = uio_window_layer_.anchoredPosition;
                    pos.y = -spot.m_y;
                    uio_window_layer_.anchoredPosition = pos;
                    yield return null;
                }
            }
        }

        /// <summary>
        /// UIOの非表示ステップ
        /// </summary>
        private IEnumerator HideListWindow() {
            // Works like ShowListWindow but plays move_menu with tag 2.
            uio_fashion_top_.ChangeSpotTag("move_menu", 2);
            while (!uio_fashion_top_.IsFinishedAnimation("move_menu")) {
                var spot = uio_fashion_top_.FindSpot("menu_anime");
                var pos = uio_window_layer_.anchoredPosition;
                pos.y = -spot.m_y;
                uio_window_layer_.anchoredPosition = pos;
                uio_fashion_top_.Update();
                yield return null;
            }
            {
                for (int i = 0; i < 3; i++) {
                    var spot = uio_fashion_top_.FindSpot("menu_anime");
                    var pos = uio_window_layer_.anchoredPosition;
                    pos.y = -spot.m_y;
                    uio_window_layer_.anchoredPosition = pos;
                    yield return null;
                }
            }
        }

        /** 更衣室のステップ */
        private enum TopExec {
            /** 何もしていない */
            NONE,
            /** 戻る */
            BACK,
            /** お金追加 */
            ADD_MONEY,
            /** カテゴリ変更 */
            TAB_CHANGE,
            /** アバター選択 */
            SELECT_AVATAR,
            /** アバター消去 */
            REMOVE_AVATAR,
            /** アバターの適応 */
            AVATAR_SET,
        };

        /** 更衣室のステップ */
        private TopExec topExec_;

        /// <summary>
        /// トップステップ
        /// </summary>
        private IEnumerator TopStep() {
           // Sets up the top buttons and waits for the field and the model, then plays the
           // tutorial story before the request loop starts.
           InitTop();
            yield return LoadClosetField();
            yield return LoadAvatar();
            {
                // チュートリアル
                int tutorial_avatar_story = masterData_.mUtility.tutorial_avatar_story;
                // A tutorial story id of 0 or less turns the tutorial off; otherwise it plays
                // whenever that short story is not yet marked read.
                if (0 < tutorial_avatar_story && userData_.IsReadShortStory(tutorial_avatar_story) == false) {
                    yield return Tutorial_Avatar();
                }
            }

            // Each frame handles at most one request, then resets topExec_ to NONE. A request set
            // while a step is still yielding is overwritten by that reset.
            while (true) {
                if (TopExec.NONE != topExec_) {
                    if (TopExec.BACK == topExec_) {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        // Leaving through back drops the working outfit without saving it.
                        break;
                    }
                    else if (TopExec.ADD_MONEY == topExec_) {
                        // お金追加
                        yield return TradeDialogStep();
                        // Money may have changed in the trade dialog, so the price or lack banner
                        // is re-evaluated against the current cost_.
                        CheckHaveAvatar();
                    }
                    else if (TopExec.TAB_CHANGE == topExec_) {
                        // カテゴリ変更
                        sound_.PlaySe(Sound.SeID.TAB);
                        // The tab index captured by the button becomes current, and the static
                        // category is updated so it is remembered on the next visit.
                        selectTabIndex_ = tempTabIndex_;
                        selectCategory_ = tabGroup_[selectTabIndex_].group;
                        ResetAvatarList();
                    }
                    else if (TopExec.SELECT_AVATAR == topExec_) {
                        // アバター選択
                        selectIndex_ = tempIndex_;
                        // tempIndex_ is the data index captured when the item was pressed.
                        selectAvatar_ = itemIDs_[selectIndex_];
                        yield return AvatarDrag();
                    }
                    else if (TopExec.REMOVE_AVATAR == topExec_) {
                        // アバター消去
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        // Only the buy-list tab offers removal. The item's type slot is reset to
                        // the saved equipment, the row is dropped, and buyList_ and cost_ are
                        // recomputed from the remaining outfit before the model reloads. For
                        // example, a saved top 10 and a tried top 25: removing 25 puts 10 back.
                        selectIndex_ = tempIndex_;
                        selectAvatar_ = itemIDs_[selectIndex_];
                        MAvatar.One mAvater = masterData_.mAvatar.Get(selectAvatar_);
                        avatar_[mAvater.type] = userData_.equipPlayerAvatar[mAvater.type];
                        itemIDs_.RemoveAt(selectIndex_);
                        scrollObj_.Resize(itemIDs_.Count);
                        CheckThisAvatarBuy();
                        yield return LoadAvatar();
                    }
                    else if (TopExec.AVATAR_SET == topExec_) {
                        // アバターの適応
                        if (0 < buyList_.Count) {
                            yield return BuyConfirmStep();
                        }
                        else {
                            sound_.PlaySe(Sound.SeID.BUTTON);
                            // The inner loop only finds the first differing slot; SaveAvatar sends
                            // the whole map, so one call covers every change.
                            foreach (KeyValuePair<int, int> kv in avatar_) {
                                if (userData_.equipPlayerAvatar[kv.Key] == kv.Value) {
                                    continue;
                                }
                                yield return SaveAvatar();
                                break;
                            }
                            break;
                        }
                    }
                    topExec_ = TopExec.NONE;
                }
                yield return null;
            }
        }

        /// <summary>
        /// トップ初期化
        /// </summary>
        private void InitTop() {
            // Wires back, plus-money and OK to their requests, shows the current money and sets
            // the price pattern before the loop starts.
            uio_fashion_top_.ReleaseSpotArea();
            UIOButton uio_wk1 = UIHelper.CreateUIOButton(uio_fashion_top_, "bt_back");
            uio_wk1.onClick.AddListener(() => {
                topExec_ = TopExec.BACK;
            });
            UIOButton uio_wk2 = UIHelper.CreateUIOButton(uio_fashion_top_, "bt_plus_01");
            uio_wk2.onClick.AddListener(() => {
                topExec_ = TopExec.ADD_MONEY;
            });
            UIOButton uio_wk3 = UIHelper.CreateUIOButton(uio_fashion_top_, "btn_ok");
            uio_wk3.onClick.AddListener(() => {
                topExec_ = TopExec.AVATAR_SET;
            });
            UpdateMoney();
            uio_fashion_top_.ChangeSpotTag("pattern_lac_pri", 0);
            uio_fashion_top_.Update();

            topExec_ = TopExec.NONE;
        }

        /** お金 */
        private void UpdateMoney() {
            uio_fashion_top_.SetNumber("num_gamemoney", userData_.money);
        }

        /// <summary>
        /// 所持しているか確認
        /// </summary>
        private bool CheckHaveAvatarBuy(int buy_avatar_id) {
            // Prices the outfit as it would be with buy_avatar_id in its type slot, without
            // changing avatar_. Each id in that trial map that is not owned is added to buyList_
            // and cost_. For example, a 300-cost top with an unowned 200-cost hat gives cost_ 500;
            // with 400 money this returns false.
            MAvatar.One mAvatar = masterData_.mAvatar.Get(buy_avatar_id);
            Dictionary<int, int> avatar = new Dictionary<int, int>(avatar_);
            avatar[mAvatar.type] = buy_avatar_id;
            cost_ = 0;
            buyList_.Clear();
            foreach (KeyValuePair<int, int> kv in avatar) {
                int aid = kv.Value;
                if (userData_.havePlayerAvatar.Contains(aid)) {
                    continue;
                }
                MAvatar.One work = masterData_.mAvatar.Get(aid);
                cost_ += work.money;
                buyList_.Add(aid);
            }
            CheckHaveAvatar();
            return cost_ <= userData_.money;
        }

        /// <summary>
        /// 所持しているか確認
        /// </summary>
        private void CheckThisAvatarBuy() {
            // Prices avatar_ itself. It runs after the outfit changes or a drag is cancelled, to
            // bring buyList_ and cost_ back in line with what is worn.
            cost_ = 0;
            buyList_.Clear();
            foreach (KeyValuePair<int, int> kv in avatar_) {
                int aid = kv.Value;
                if (userData_.havePlayerAvatar.Contains(aid)) {
                    continue;
                }
                MAvatar.One mAvatar = masterData_.mAvatar.Get(aid);
                cost_ += mAvatar.money;
                buyList_.Add(aid);
            }
            CheckHaveAvatar();
        }

        /** 購入金の額 */
        private int cost_;

        /** 購入金のタイプ */
        private int costType_;

        /// <summary>
        /// 所持しているか確認
        /// </summary>
        private void CheckHaveAvatar() {
            // costType_ records which banner is showing (0 none, 1 price, 2 lack), so only
            // transitions change tags: 1 is set when a banner enters and 3 when it leaves. For
            // example, going from affordable to unaffordable sets move_lack 1 and move_price 3,
            // and costType_ becomes 2. Staying in one state only updates the number.
            if (cost_ == 0) {
                ResetCost();
            }
            else if (cost_ <= userData_.money) {
                uio_fashion_top_.SetNumber("num_price", cost_);
                if (0 == costType_) {
                    uio_fashion_top_.ChangeSpotTag("move_price", 1);
                }
                else if (2 == costType_) {
                    uio_fashion_top_.ChangeSpotTag("move_lack", 3);
                    uio_fashion_top_.ChangeSpotTag("move_price", 1);
                }
                costType_ = 1;
            }
            else {
                uio_fashion_top_.SetNumber("num_price_lack", cost_);
                if (0 == costType_) {
                    uio_fashion_top_.ChangeSpotTag("move_lack", 1);
                }
                else if (1 == costType_) {
                    uio_fashion_top_.ChangeSpotTag("move_lack", 1);
                    uio_fashion_top_.ChangeSpotTag("move_price", 3);
                }
                costType_ = 2;
            }
        }

        /// <summary>
        /// 購入料金リセット
        /// </summary>
        private void ResetCost() {
            // Removes whichever banner is showing, then clears the cost, the state and the pending
            // buy list.
            if (1 == costType_) {
                uio_fashion_top_.ChangeSpotTag("move_price", 3);
            }
            else if (2 == costType_) {
                uio_fashion_top_.ChangeSpotTag("move_lack", 3);
            }
            cost_ = 0;
            costType_ = 0;
            buyList_.Clear();
        }

        /// <summary>
        /// アバター適応
        /// </summary>
        private void AvatarSet() {
            // Reached only from SaveAvatar after the server accepts the outfit. It deducts cost_,
            // refreshes the money on this screen and on the main field, grants each bought id, and
            // writes every slot of avatar_ into the saved equipment. It then recomputes the cost
            // from the updated ownership.
            userData_.SubMoney(cost_);
            UpdateMoney();
            MainField.Get().UpdateMoney();
            foreach (int kv in buyList_) {
                userData_.GetPlayerAvatar(kv);
            }
            foreach (KeyValuePair<int, int> kv in avatar_) {
                userData_.SetPlayerAvatar(kv.Key, kv.Value);
            }
            CheckThisAvatarBuy();
        }

        /** タッチモード */
        bool touchDragMode_;

        /** タッチ移動 */
        float touchPointerX_;

        /// <summary>
        /// 回転モード開始
        /// </summary>
        private void OnTopPointerDown() {
            // Records the X position where the touch began, as the reference for the first drag
            // event.
            touchDragMode_ = true;
            touchPointerX_ = Util.GetTouchPosition2D().x;
        }

        /// <summary>
        /// 回転処理
        /// </summary>
        private void OnTopDrag() {
            if (touchDragMode_) {
                float touchX = Util.GetTouchPosition2D().x;
                // Rotates by the X movement since the previous event, reversed: moving 30 units
                // right gives -30. The reference is then moved on so each event applies only its
                // own delta.
                float pointerX = touchPointerX_ - touchX;
                touchPointerX_ = touchX;
                avatarControl_.ObjectRotate( new Vector3(0.0f, pointerX, 0.0f));
            }
        }

        /// <summary>
        /// 回転モード停止
        /// </summary>
        private void OnTopPointerUp() {
            touchDragMode_ = false;
        }

        /** タッチ座標 */
        Vector3 touchPosition_;

        /** タッチ座標 */
        Vector3 touchStartPosition_;

        private int interiorType_;

        /** ドラッグ中のアバターの画像 */
        bool showDrugImage_;

        /// <summary>
        /// アバターのドラッグ
        /// </summary>
        private IEnumerator AvatarDrag() {
            // Moves the drag icon with the pointer each frame until the touch is released, then
            // applies the drop or cancels it and hides the icon and the caution popup.
            InitAvatarDrag();
            while (true) {
                touchPosition_ = Input.mousePosition;
                Vector3 touchPos = Util.ScreenToCanvasPostion3D(touchPosition_, mainCamera_, uiCanvasRect_);
                moveItemTf_.anchoredPosition3D = touchPos;
                // The icon appears once the pointer is more than 20 * 2 = 40 canvas units above
                // its start; for example, a start at y -300 shows it past -260. At that moment the
                // trial outfit is priced once, the caution popup opens if it is unaffordable, and
                // the scroll's own drag is reset.
                if (false == showDrugImage_ && touchStartPosition_.y + 20 * 2 < touchPos.y) {
                    showDrugImage_ = true;
                    moveItemImage_.gameObject.SetActive(true);
                    if (CheckHaveAvatarBuy(selectAvatar_) == false) {
                        uio_caution_.SetActive(true);
                    }
                    scrollObj_.OnResetDrag();
                }
                if (Util.IsTouch() == false) {
                    // A release with touchPos.y + 360 at 280 or more, that is y at -80 or more,
                    // equips the item. For example, y -50 gives 310 and equips, while y -120 gives
                    // 240 and cancels. The drop is equipped in its type slot, added to history,
                    // and the model is reloaded.
                    if (280.0f <= (touchPos.y + 360)) {
                        sound_.PlaySe(Sound.SeID.AVATAR_CHANGE);
                        MAvatar.One mAvatar = masterData_.mAvatar.Get(selectAvatar_);
                        avatar_[mAvatar.type] = selectAvatar_;
                        userData_.AddAvatarHistory( selectAvatar_);
                        yield return LoadAvatar();
                    }
                    else {
                        CheckThisAvatarBuy();
                    }

                    break;
                }
                yield return null;
            }
            ReleaseAvatarDrag();
        }

        /// <summary>
        ///アバターのドラッグの捜査開始
        /// </summary>
        private void InitAvatarDrag() {
            // The icon is taken from itemTextures_, which already holds it because the pressed
            // cell was painted by UpdateAvatarListOne.
            touchPosition_ = Input.mousePosition;
            touchStartPosition_ = Util.ScreenToCanvasPostion3D(touchPosition_, mainCamera_, uiCanvasRect_);
            moveItemTf_.anchoredPosition3D = touchStartPosition_;
            moveItemImage_.texture = itemTextures_[selectAvatar_];
            showDrugImage_ = false;
        }

        /// <summary>
        ///アバターのドラッグの捜査解放の
        /// </summary>
        private void ReleaseAvatarDrag() {
            // Hides both the caution popup and the drag icon, whichever of them was shown.
            uio_caution_.SetActive(false);
            moveItemImage_.gameObject.SetActive(false);
        }

        /// <summary>
        /// 購入ステップ
        /// </summary>
        private IEnumerator BuyConfirmStep() {
            // Polls buyStep_, which the dialog buttons set: YES saves and exits, NO exits.
            // Afterwards both dialogs are deactivated and their hit areas cleared, whichever one
            // was shown.
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

            InitBuyConfirm();
            while (true) {
                if (BuyStep.NONE != buyStep_) {
                    if (BuyStep.YES == buyStep_) {
                        sound_.PlaySe(Sound.SeID.OK);
                        yield return SaveAvatar();
                        break;
                    }
                    else if (BuyStep.NO == buyStep_) {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    buyStep_ = BuyStep.NONE;
                }
                yield return null;
            }
            uio_dialog_confirmation_.ReleaseSpotArea();
            uio_dialog_confirmation_.SetActive(false);
            uio_dialog_lack_.ReleaseSpotArea();
            uio_dialog_lack_.SetActive(false);
        }

        /** 購入ステップ */
        private enum BuyStep {
            /** 何も処理していない */
            NONE,
            /** はい */
            YES,
            /** いいえ */
            NO,
        };

        BuyStep buyStep_;

        /// <summary>
        /// 購入確認初期化
        /// </summary>
        private void InitBuyConfirm() {
            // Chooses the dialog by money. If the player can pay, the confirmation shows the price
            // with buy and close buttons; otherwise the lack dialog opens, where every button, OK
            // included, answers NO. buyStep_ is reset at the end so no earlier answer is acted on.
            if (cost_ <= userData_.money) {
                UIOHelper uio = uio_dialog_confirmation_;
                uio.SetActive(true);
                uio.SetNumber("num_price", cost_);
                uio.ChangeSpotTag("bt_leftclose", 0);
                uio.ChangeSpotTag("bt_rightclose", 0);
                uio.ChangeSpotTag("btn_buy", 0);
                uio.Update();
                UIOButton uio_wk1 = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                uio_wk1.onClick.AddListener(() => {
                    buyStep_ = BuyStep.NO;
                });
                UIOButton uio_wk2 = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                uio_wk2.onClick.AddListener(() => {
                    buyStep_ = BuyStep.NO;
                });
                UIOButton uio_wk3 = UIHelper.CreateUIOButton(uio, "btn_buy");
                uio_wk3.onClick.AddListener(() => {
                    buyStep_ = BuyStep.YES;
                });
                uio.Update();
            }
            else {
                UIOHelper uio = uio_dialog_lack_;
                uio.SetActive(true);
                UIOButton uio_wk1 = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                uio_wk1.onClick.AddListener(() => {
                    buyStep_ = BuyStep.NO;
                });
                UIOButton uio_wk2 = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                uio_wk2.onClick.AddListener(() => {
                    buyStep_ = BuyStep.NO;
                });
                UIOButton uio_wk3 = UIHelper.CreateUIOButton(uio, "btn_ok");
                uio_wk3.onClick.AddListener(() => {
                    buyStep_ = BuyStep.NO;
                });
                uio.Update();
            }
            buyStep_ = BuyStep.NONE;
        }

        /// <summary>
        /// サーバーに保存する.
        /// </summary>
        private IEnumerator SaveAvatar() {
            // Sends the whole working map. Local data changes only through AvatarSet, on a
            // successful connection with result 0. A nonzero result, or a failed connection passed
            // as 0, goes to ServerFlag.ConnectError, and local data stays as it was.
            SvrConnect connect = SvrConnect.UpdateAvatar(avatar_);
            yield return connect.Connect();
            if (SvrConnect.Result.SUCCESSED == connect.result) {
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result) {
                    Util.Tr("UPDATE AVATAR SUCCESSED");
                    sound_.PlaySe(Sound.SeName.BUY);
                    AvatarSet();
                }
                else {
                    Util.Tr("UPDATE AVATAR ERROR");
                    yield return ServerFlag.ConnectError(result);
                }
            }
            else {
                Util.Tr("UPDATE AVATAR FAILED");
                yield return ServerFlag.ConnectError(0);
            }
        }

        /** 一時変数 */
        List<int> avatarFavBackup_ = new List<int>();

        /** 更衣室アバター一時変数 */
        List<int> avatarFavOn_ = new List<int>();

        /** 更衣室アバター一時変数 */
        List<int> avatarFavOff_ = new List<int>();

        /// <summary>
        /// 更衣室のアバターのお気に入りのバックアップ
        /// </summary>
        private void AvatarFavBackup() {
            avatarFavBackup_.Clear();
            avatarFavBackup_.AddRange(userData_.favAvatar);
        }

        /// <summary>
        /// 更衣室内で更新確認実施
        /// </summary>
        private bool CheckUpdateAvatarFav() {
            // Compares the sets both ways: current favourites missing from the backup are
            // additions, and backup ids missing now are removals. For example, backup {1,2} and
            // now {2,3} give on {3} and off {1}. An id toggled on and back off counts as no
            // change.
            avatarFavOn_.Clear();
            avatarFavOff_.Clear();
            foreach (int wk in userData_.favAvatar) {
                if (avatarFavBackup_.Contains(wk) == false) {
                    avatarFavOn_.Add(wk);
                }
            }
            foreach (int wk in avatarFavBackup_) {
                if (userData_.favAvatar.Contains(wk) == false) {
                    avatarFavOff_.Add(wk);
                }
            }
            return (0 < avatarFavOn_.Count || 0 < avatarFavOff_.Count);
        }

        /// <summary>
        /// サーバーに保存する.
        /// </summary>
        private IEnumerator AvatarFav() {
            // The outcome is only logged; local favourites stay as they are whether or not the
            // server accepts them.
            SvrConnect connect = SvrConnect.AvatarFav(avatarFavOn_, avatarFavOff_);
            yield return connect.Connect(3);
            if (SvrConnect.Result.SUCCESSED == connect.result) {
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result) {
                    Util.Tr("AVATAR FAV SUCCESSED");
                }
                else {
                    Util.Tr("AVATAR FAV ERROR");
                }
            }
            else {
                Util.Tr("AVATAR FAV FAILED");
            }
        }

        private IEnumerator DialogStep(ConstText.DialogText dialogText) {
            yield return DialogStep(dialogText.title, dialogText.texts);
        }

        /// <summary>
        /// Like the other child-scene steps, the dialog is registered in subScenes_ while it runs,
        /// so Release can clean it up if the closet is torn down during the dialog. The step
        /// releases it itself and unregisters it afterwards.
        /// </summary>
        private IEnumerator DialogStep(string title, List<string> texts) {
            GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
            SimpleDialog script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);
            script.SetText(title, texts, 18);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// トレードダイアログ.
        /// </summary>
        private IEnumerator TradeDialogStep() {
            // The update callback refreshes this screen's money display from inside the trade
            // dialog.
            GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
            TradeDialog script = obj.GetComponent<TradeDialog>();
            subScenes_.Add(script);
            script.SetUpdateFunc(() => { UpdateMoney(); });
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// チュートリアル 更衣室
        /// </summary>
        private IEnumerator Tutorial_Avatar() {
            // Plays the short story given by tutorial_avatar_story; TopStep calls this only while
            // that story is not marked read.
            GameObject obj = SubScene.Create(SubScene.Name.Story);
            Story script = obj.GetComponent<Story>();
            subScenes_.Add(script);
            script.SetStory(ConstData.StoryType.SHORT, masterData_.mUtility.tutorial_avatar_story, false, 0);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

    }
}
