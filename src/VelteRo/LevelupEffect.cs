/*
 * Plays the level-up sequence as a sub-scene: after the player or characters gain levels, it shows
 * a level-up effect, lists content unlocked in the crossed level range, and offers newly unlocked
 * character stories. Drive reads the pending level-up info from user data and loads only the UIO
 * layouts those kinds need. It then runs the player steps before the character steps, clearing
 * each kind of pending info once its steps finish. The before_/after_ level range is shared state:
 * it is set before each effect step and read by the effect numbers and by CreateOpenList. Reading
 * a story opens nested Story, StoryMenu or GetItemEffect sub-scenes, tracked in subScenes_ so
 * Release can free any still open, with the optional hide/show callbacks run around them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo {
    /// <summary>
    /// Sub-scene run as a coroutine through Drive; Release frees the effect and dialog layouts, the
    /// scroll list with its cached icons, and any nested sub-scenes still open.
    /// </summary>
    public class LevelupEffect : SubScene {
        UserData userData_;
        MasterData masterData_;
        MaterialData materialData_;
        MainField mainField_;
        Sound sound_;
        /// <summary>
        /// Nested sub-scenes currently running; each is added when created and removed once its
        /// Drive returns, so only ones interrupted mid-run remain for ReleaseSubScenes.
        /// </summary>
        List<SubScene> subScenes_ = new List<SubScene>();
        void ReleaseSubScenes() {
            SubScene.ReleaseSubScene(subScenes_);
        }

        /// <summary>
        /// Prefab passed to every LoadBinary call in this class, both for the fixed layouts and for
        /// the scroll rows.
        /// </summary>
        GameObject uioPrefab_;
        CanvasScaler UICanvasScaler_;
        RectTransform uio_dia_rect_;

        GameObject playerLevelupObj_;
        GameObject charaLevelupObj_;

        CanvasScaler dialogCanvasScaler_;
        RectTransform uio_dialog_rect_;

        UIOZipArchive uio_performance_;
        UIOHelper uio_player_levelup_;
        UIOHelper uio_chara_levelup_;
        /// <summary>
        /// Archive holding the dialog layouts; InitPlayerDialog reads it again to load the scroll
        /// row layout, so it must still be set when the player dialog is built.
        /// </summary>
        UIOZipArchive uio_levelup_archive_;
        UIOHelper uio_dialog_levelup_;
        UIOHelper uio_dialog_story_;

        /// <summary>
        /// Optional callbacks run around nested story sub-scenes; each is skipped when null.
        /// </summary>
        SimpleFunc hideFunc;
        SimpleFunc showFunc;

        public enum Status {
            NORMAL,
            STORY,
        }
        /// <summary>
        /// Stays NORMAL unless the player picked the read button in the story dialog; set to STORY
        /// after the story or story menu opened from there returns.
        /// </summary>
        public Status status { get; private set; }
        bool isPlayerLevelup_;
        bool isCharaLevelup_;

        /// <summary>
        /// Level range shared by the effect steps and CreateOpenList; an unlock counts when before_
        /// &lt; level &lt;= after_, so 3 to 5 covers levels 4 and 5 but not 3.
        /// </summary>
        int before_;
        int after_;

        void Awake() {
            // When the root has not booted yet, it is booted and the rest of this setup is skipped
            // for this call.
            if (!Root.IsRootBoot()) {
                Root.RootBoot();
                return;
            }

            userData_ = UserData.Get();
            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            mainField_ = MainField.Get();
            sound_ = Sound.Get();

            //カメラ
            Transform _cameraTrans = transform.Find("Camera");
            // All three cameras get the same viewport and have their depth offset by the same
            // Util.LargestCameraDepth value, keeping their relative order while shifting them
            // together.
            Rect _viewportRect = Util.ScreenViewPort();
            float _cameraDepth = Util.LargestCameraDepth();

            Camera _uiCamera = _cameraTrans.Find("UICamera").GetComponent<Camera>();
            _uiCamera.rect = _viewportRect;
            _uiCamera.depth += _cameraDepth;

            Camera _effectCamera = _cameraTrans.Find("EffectCamera").GetComponent<Camera>();
            _effectCamera.rect = _viewportRect;
            _effectCamera.depth += _cameraDepth;

            Camera _dialogCamera = _cameraTrans.Find("DialogCamera").GetComponent<Camera>();
            _dialogCamera.rect = _viewportRect;
            _dialogCamera.depth += _cameraDepth;

            //UIO用
            RectTransform uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
            UICanvasScaler_ = uiCanvasRect_.GetComponent<CanvasScaler>();
            Transform UIRectMask_ = uiCanvasRect_.Find("RectMask");
            // Parent rect for the two level-up effect layouts loaded in LoadUIO.
            uio_dia_rect_ = UIRectMask_.transform.Find("UIO_dia").GetComponent<RectTransform>();

            //レベルアップ表示用UIO
            playerLevelupObj_ = transform.Find("PlayerLevelupEffect").gameObject;
            // Effect roots start hidden; each effect step switches its root on only while it
            // plays.
            playerLevelupObj_.SetActive(false);
            charaLevelupObj_ = transform.Find("CharaLevelupEffect").gameObject;
            charaLevelupObj_.SetActive(false);

            //ダイアログ用UIO
            RectTransform dialogCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
            dialogCanvasScaler_ = dialogCanvasRect_.GetComponent<CanvasScaler>();
            Transform dialogRectMask = dialogCanvasRect_.Find("RectMask");
            // Parent rect for the dialog layouts and for the scroll object and scroll bar built in
            // InitPlayerDialog.
            uio_dialog_rect_ = dialogRectMask.transform.Find("UIO_dia").GetComponent<RectTransform>();

            status = Status.NORMAL;
        }

        /// <summary>
        /// Frees the layouts first, then the scroll list and its cached icons, then any nested
        /// sub-scenes still registered.
        /// </summary>
        public override void Release() {
            ReleaseUIO();
            ReleaseScroll();
            ReleaseSubScenes();
        }

        /// <summary>
        /// Must be called before Drive for story sub-scenes to hide and restore the caller's UI;
        /// either argument may be null.
        /// </summary>
        public void SetHideShowFunc(SimpleFunc hide, SimpleFunc show) {
            hideFunc = hide;
            showFunc = show;
        }

        public override IEnumerator Drive() {
            // A player level-up is pending when the info object is non-null, character level-ups
            // when the dictionary holds any entry; with neither, the coroutine ends before loading
            // anything.
            isPlayerLevelup_ = (null != userData_.playerLvupInfo);
            isCharaLevelup_ = 0 < userData_.charaLvupInfo.Count;
            if (!isPlayerLevelup_ && !isCharaLevelup_) {
                yield break;
            }

            // If an archive cannot be created the coroutine ends here, before either Clear call,
            // so the pending info stays in user data.
            if (!LoadUIO()) {
                yield break;
            }

            if (isPlayerLevelup_) {
                before_ = userData_.playerLvupInfo.beforeLv;
                after_ = userData_.playerLvupInfo.afterLv;
                yield return PlayerEffectStep();
                // CreateOpenList depends on before_/after_ set just above; the dialog is shown
                // only when at least one item was unlocked.
                CreateOpenList();
                if (0 < dialogScrollItems_.Count) {
                    yield return PlayerDialogStep();
                }
                // Pending player info is cleared only after the effect and the optional dialog
                // have both finished.
                userData_.ClearPlayerLvupInfo();
            }

            if (isCharaLevelup_) {
                // Entries are sorted by beforeLv; the effect shows the lowest beforeLv and the
                // afterLv of the entry sorted last, e.g. A 2→3 and B 5→6 display as 2 → 6.
                var lvupInfo = userData_.charaLvupInfo.OrderBy(s => s.Value.beforeLv).ToList();
                before_ = lvupInfo[0].Value.beforeLv;
                after_ = lvupInfo[lvupInfo.Count - 1].Value.afterLv;
                yield return CharaEffectStep();

                //ストーリー解放
                foreach (var infoPair in lvupInfo) {
                    // For each character, stories whose level lies in (beforeLv, afterLv] are
                    // ordered by story_id and only the first is kept, so each character key maps
                    // to at most one story.
                    var list = masterData_.mStory.dict
                        .Where(s => s.Value.chara_id == infoPair.Key && infoPair.Value.beforeLv < s.Value.lv && s.Value.lv <= infoPair.Value.afterLv)
                        .OrderBy(s => s.Value.story_id);
                    foreach (var pair in list) {
                        openedStoryDict_[infoPair.Key] = pair.Value.story_id;
                        break;  //		解放されているストーリーは１シーンのみ考慮
                    }
                }
                if (0 < openedStoryDict_.Count) {
                    yield return StoryOpenStep();
                }
                userData_.ClearCharaLvupInfo();
            }
        }

        /// <summary>
        /// Loads the performance archive, then the level-up archive, returning false as soon as
        /// either creation returns null; only layouts for the pending kinds are loaded, and each
        /// starts inactive.
        /// </summary>
        bool LoadUIO() {
            uioPrefab_ = UIOHelper.UIOPrefab();

            uio_performance_ = UIOZipDataHolder.CreatePerformance();
            if (uio_performance_ == null) {
                return false;
            }
            var uio_arc_perf_ = uio_performance_.archive;
            var tex_arc_perf_ = uio_performance_.textures;

            if (isPlayerLevelup_) {
                string file_name = "levelup_effect.uio";
                // The same entry name is used both as the archive key and as the name passed to
                // LoadBinary.
                uio_player_levelup_ = UIOHelper.LoadBinary(file_name, uio_arc_perf_[file_name], UICanvasScaler_, uio_dia_rect_, uioPrefab_, false);
                uio_player_levelup_.Setup(tex_arc_perf_);
                uio_player_levelup_.SetActive(false);
            }
            if (isCharaLevelup_) {
                string file_name = "friendly_effect.uio";
                uio_chara_levelup_ = UIOHelper.LoadBinary(file_name, uio_arc_perf_[file_name], UICanvasScaler_, uio_dia_rect_, uioPrefab_, false);
                uio_chara_levelup_.Setup(tex_arc_perf_);
                uio_chara_levelup_.SetActive(false);
            }

            uio_levelup_archive_ = UIOZipDataHolder.CreateLevelup();
            if (uio_levelup_archive_ == null) {
                return false;
            }
            var uio_arc_levelup_ = uio_levelup_archive_.archive;
            var tex_arc_levelup_ = uio_levelup_archive_.textures;

            if (isPlayerLevelup_) {
                string file_name = "dialog_levelup_1.uio";
                uio_dialog_levelup_ = UIOHelper.LoadBinary(file_name, uio_arc_levelup_[file_name], dialogCanvasScaler_, uio_dialog_rect_, uioPrefab_, false);
                uio_dialog_levelup_.Setup(tex_arc_levelup_);
                uio_dialog_levelup_.SetActive(false);
            }

            if (isCharaLevelup_) {
                string file_name = "dialog_story.uio";
                uio_dialog_story_ = UIOHelper.LoadBinary(file_name, uio_arc_levelup_[file_name], dialogCanvasScaler_, uio_dialog_rect_, uioPrefab_, false);
                uio_dialog_story_.Setup(tex_arc_levelup_);
                uio_dialog_story_.SetActive(false);
            }
            return true;
        }

        /// <summary>
        /// Releases all four layout handles through UIOHelper.Release, whichever of them were
        /// loaded.
        /// </summary>
        void ReleaseUIO() {
            UIOHelper.Release(ref uio_player_levelup_);
            UIOHelper.Release(ref uio_chara_levelup_);
            UIOHelper.Release(ref uio_dialog_levelup_);
            UIOHelper.Release(ref uio_dialog_story_);
        }

        /// <summary>
        /// Plays the sound and shows the before/after levels, then builds a tap area from spot
        /// box00001 and waits for a tap before hiding everything again.
        /// </summary>
        IEnumerator PlayerEffectStep() {
            sound_.PlaySe(Sound.SeName.LVUP);
            playerLevelupObj_.SetActive(true);
            uio_player_levelup_.SetActive(true);

            uio_player_levelup_.SetNumber("num_level_befor", before_);
            uio_player_levelup_.SetNumber("num_level_after", after_);
            uio_player_levelup_.Update();

            bool isTouch = false;

            var button = UIHelper.CreateButton(uio_player_levelup_.CreateSpotObject("box00001", true));
            button.onClick.AddListener(() => {   //		rect_a_player_01、box00001
                isTouch = true;
            });
            yield return new WaitForSeconds(1.0f);
            // Resetting after the one-second wait discards taps made during it, so the effect
            // cannot be skipped immediately.
            isTouch = false;
            while (!isTouch) {
                yield return null;
            }

            // The spot area is released before hiding so the next use of this layout starts with
            // no stale buttons.
            uio_player_levelup_.ReleaseSpotArea();
            uio_player_levelup_.SetActive(false);
            playerLevelupObj_.SetActive(false);
        }

        /// <summary>
        /// Unlocked items as (kind, id) pairs; scroll rows look them up by index in
        /// UpdateDialogOne.
        /// </summary>
        List<KeyValuePair<ItemType, int>> dialogScrollItems_ = new List<KeyValuePair<ItemType, int>>();
        /// <summary>
        /// Kind of unlocked entry shown in the player dialog; values start at 1.
        /// </summary>
        enum ItemType {
            INTERIOR = 1,
            FOOD_MATERIAL,
            FOOD,
            SHORT_STORY,
        }

        /// <summary>
        /// Rebuilds the list from master data in the fixed order interior, food material, food,
        /// short story, each in its dictionary's enumeration order, keeping only entries whose
        /// level lies in (before_, after_].
        /// </summary>
        void CreateOpenList() {
            dialogScrollItems_.Clear();

            // インテリア解放情報：解放の起点が0の場合は無視
            foreach (var pair in masterData_.mInterior.dict) {
                var one = pair.Value;
                // Interiors with money of zero or less are never listed, whatever their level.
                if (one.money <= 0) {
                    continue;
                }
                if (one.lv <= before_) {
                    continue;
                }
                if (after_ < one.lv) {
                    continue;
                }
                dialogScrollItems_.Add(new KeyValuePair<ItemType, int>(ItemType.INTERIOR, one.interior_id));
            }

            // 食材解放情報：解放の起点が0の場合は無視
            foreach (var pair in masterData_.mFoodMaterial.dict) {
                var one = pair.Value;
                // Food materials with create_time of zero or less are never listed.
                if (one.create_time <= 0) {
                    continue;
                }
                if (one.limit_lv <= before_) {
                    continue;
                }
                if (after_ < one.limit_lv) {
                    continue;
                }
                dialogScrollItems_.Add(new KeyValuePair<ItemType, int>(ItemType.FOOD_MATERIAL, one.food_material_id));
            }

            // 料理解放情報：材料料理は入れない
            foreach (var pair in masterData_.mFood.dict) {
                var one = pair.Value;
                if (one.limit_lv <= before_) {
                    continue;
                }
                if (after_ < one.limit_lv) {
                    continue;
                }
                // A food with a parent (parent > 0) is listed only once the user's level of that
                // parent food reaches parent_lv; e.g. parent_lv 3 with FoodLv 2 skips it.
                if (0 < one.parent && userData_.FoodLv(one.parent) < one.parent_lv) {
                    continue;
                }
                dialogScrollItems_.Add(new KeyValuePair<ItemType, int>(ItemType.FOOD, one.food_id));
            }

            // 看板ストーリー解放
            foreach (var pair in masterData_.mShortStory.dict) {
                var one = pair.Value;
                if (one.player_lv <= before_) {
                    continue;
                }
                if (after_ < one.player_lv) {
                    continue;
                }
                dialogScrollItems_.Add(new KeyValuePair<ItemType, int>(ItemType.SHORT_STORY, one.story_id));
            }
        }

        /// <summary>
        /// Builds the dialog, wires the two close buttons and OK to the same flag, then waits for
        /// any of them before playing the button sound and tearing down the dialog and its scroll
        /// list.
        /// </summary>
        IEnumerator PlayerDialogStep() {
            InitPlayerDialog();

            bool isTouch = false;
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_dialog_levelup_, "bt_leftclose");
                button.onClick.AddListener(() => {
                    isTouch = true;
                });
            }
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_dialog_levelup_, "bt_rightclose");
                button.onClick.AddListener(() => {
                    isTouch = true;
                });
            }
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_dialog_levelup_, "btn_ok");
                button.onClick.AddListener(() => {
                    isTouch = true;
                });
            }
            // Cleared again so only taps made after this point end the wait.
            isTouch = false;
            while (!isTouch) {
                yield return null;
            }

            sound_.PlaySe(Sound.SeID.BUTTON);
            uio_dialog_levelup_.ReleaseSpotArea();
            uio_dialog_levelup_.SetActive(false);
            ReleaseScroll();
        }

        /// <summary>
        /// Shows the dialog and builds the scroll list, scroll bar and row layouts from spot
        /// geometry in the dialog layout.
        /// </summary>
        void InitPlayerDialog() {
            uio_dialog_levelup_.SetActive(true);

            //	スクロールオブジェクトの作成
            UIO.UIOSpot area_scroll = uio_dialog_levelup_.FindSpot("area_scroll_2");
            UIO.UIOSpot area_item_1 = uio_dialog_levelup_.FindSpot("spot_item_1");
            UIO.UIOSpot area_item_2 = uio_dialog_levelup_.FindSpot("spot_item_2");
            dialogScrollObj_ = new SavingScrollObject(uio_dialog_rect_, area_scroll.m_width, area_scroll.m_height);
            // The spot y is negated when positioning the scroll object.
            dialogScrollObj_.Position(area_scroll.m_x, -area_scroll.m_y);
            // Spacing comes from the first two item spots; e.g. scroll at (40,100), item 1 at
            // (50,110) with height 80 and item 2 at y 200 give padding 10 horizontally and
            // vertically and spacing 200 - (110 + 80) = 10.
            int x_padding = area_item_1.m_x - area_scroll.m_x;
            int y_padding = area_item_1.m_y - area_scroll.m_y;
            int space = area_item_2.m_y - (area_item_1.m_y + area_item_1.m_height);
            dialogScrollObj_.Padding(x_padding, x_padding, y_padding, y_padding).Spacing(space);

            //	スクロールバーを自動的に用意する
            UIO.UIOSpot bar_top = uio_dialog_levelup_.FindSpot("img00007");
            UIO.UIOSpot bar_bottom = uio_dialog_levelup_.FindSpot("img00008");
            UIO.UIOSpot bar_handle = uio_dialog_levelup_.FindSpot("img00009");
            UIO.UIOSpot bar_knob_top = uio_dialog_levelup_.FindSpot("img00004");
            UIO.UIOSpot bar_knob_bottom = uio_dialog_levelup_.FindSpot("img00005");
            UIO.UIOSpot bar_knob_handle = uio_dialog_levelup_.FindSpot("img00006");
            UIO.UIOSpot bar_area = uio_dialog_levelup_.FindSpot("area_scroll_1");

            dialogScrollBarObj_ = UIOHelper.SetScrollBarAuto(uio_dialog_rect_, uio_dialog_levelup_.m_uioScene, bar_top, bar_bottom, bar_handle, bar_knob_top, bar_knob_bottom, bar_knob_handle, bar_area, true);
            // The Scrollbar component is read from the child named ScrollBar under the object
            // SetScrollBarAuto returned.
            dialogScrollBar_ = dialogScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();

            //	足りない分を自動的に用意したならば、用意したスポットを取り除く。
            bar_top.m_isEnable = false;
            bar_bottom.m_isEnable = false;
            bar_handle.m_isEnable = false;
            bar_knob_top.m_isEnable = false;
            bar_knob_bottom.m_isEnable = false;
            bar_knob_handle.m_isEnable = false;

            var uio_arc_levelup = uio_levelup_archive_.archive;
            var tex_arc_levelup = uio_levelup_archive_.textures;
            string file_name = "dialog_levelup_2.uio";

            // Seven row layouts are created; ObjectCommit receives the item count, and
            // UpdateDialogOne receives a row index into dialogScrollUIOs_ and an item index into
            // dialogScrollItems_.
            const int MAX_ITEMS_COUNT = 7;
            for (int i = 0; i < MAX_ITEMS_COUNT; i++) {
                var object_ = new GameObject();
                var rect = object_.AddComponent<RectTransform>();
                // Rows are named 1 to 7 after their position in the loop.
                object_.name = (i + 1).ToString();
                var uio = UIOHelper.LoadBinary(file_name, uio_arc_levelup[file_name], dialogCanvasScaler_, rect, uioPrefab_, false);
                uio.Setup(tex_arc_levelup);
                uio.SetScrollPosition(720.0f);
                dialogScrollObj_.AddObject(object_, uio.m_width, uio.m_height, UpdateDialogOne);
                dialogScrollUIOs_.Add(uio);
            }
            dialogScrollObj_.SetScrollBar(dialogScrollBar_);
            dialogScrollObj_.ObjectCommit(dialogScrollItems_.Count);
        }

        /// <summary>
        /// Fills one row from an item; interior icons and the common story icon are cached here and
        /// released in RelaseRewardTexture, while food and material icons come from mainField_ and
        /// are not cached.
        /// </summary>
        void UpdateDialogOne(int index, int count) {
            UIOHelper uio = dialogScrollUIOs_[index];
            var pair = dialogScrollItems_[count];
            if (pair.Key == ItemType.INTERIOR) {   //		家具
                var interior = masterData_.mInterior.Get(pair.Value);
                // Only the first interior group id is used for the description.
                var group = masterData_.mInteriorGroup.Get(interior.interior_group[0]);
                int id = pair.Value;
                // Each interior icon is fetched once per id and reused by later rows that show the
                // same id.
                if (!interiorIcons_.ContainsKey(id)) {
                    interiorIcons_[id] = materialData_.GetInteriorIcon(id);
                }
                uio.SetTexture("dummy_item", interiorIcons_[id]);
                uio.SetText("txt_freed", interior.Name());
                uio.SetText("txt_descrip_1", "" + group.name);

            } else if (pair.Key == ItemType.FOOD) {   //		料理
                var food = masterData_.mFood.Get(pair.Value);
                var group = masterData_.mFoodGroup.Get(food.food_group[0]);

                uio.SetTexture("dummy_item", mainField_.GetFoodIcon(pair.Value));
                uio.SetText("txt_freed", food.Name());
                uio.SetText("txt_descrip_1", group.name + "カテゴリの料理です");

            } else if (pair.Key == ItemType.FOOD_MATERIAL) {   //		食材
                MFoodMaterial.One material = masterData_.mFoodMaterial.Get(pair.Value);
                // The kitchen named in the description is looked up from the material's first
                // kitchen id.
                MInterior.One kitchen = masterData_.mInterior.SearchKitchen(material.kitchen_ids[0]);
                Sprite sp = mainField_.GetFoodAfterIcon(pair.Value);
                // A missing sprite clears the row texture rather than leaving the icon from the
                // row's previous item.
                if (null != sp) {
                    uio.SetTexture("dummy_item", sp.texture);
                } else {
                    uio.SetTexture("dummy_item", null);
                }

                uio.SetText("txt_freed", material.Name());
                uio.SetText("txt_descrip_1", "食材：" + kitchen.Name() + "で作成できます");

            } else if (pair.Key == ItemType.SHORT_STORY) {   //		ストーリー
                var short_story = masterData_.mShortStory.Get(pair.Value);
                // Every short story row shows the same common icon, taken from master utility
                // data.
                int id = masterData_.mUtility.story_icon;
                if (!commonIcons_.ContainsKey(id)) {
                    commonIcons_[id] = materialData_.GetCommonIcon(id);
                }
                uio.SetTexture("dummy_item", commonIcons_[id]);
                uio.SetText("txt_freed", short_story.name);
                uio.SetText("txt_descrip_1", "シナリオ解放");
            }
        }

        List<UIOHelper> dialogScrollUIOs_ = new List<UIOHelper>();
        SavingScrollObject dialogScrollObj_;  //		スクロール
        GameObject dialogScrollBarObj_;  //		スクロールバー
        Scrollbar dialogScrollBar_;  //		スクロールバーのスクロールバー

        /// <summary>
        /// Called both after the player dialog and from Release; frees the scroll object, the row
        /// layouts and the cached icons.
        /// </summary>
        void ReleaseScroll() {
            SavingScrollObject.Release(ref dialogScrollObj_);
            UIOHelper.Release(dialogScrollUIOs_);
            RelaseRewardTexture();
        }

        Dictionary<int, Texture> commonIcons_ = new Dictionary<int, Texture>();
        Dictionary<int, Texture> interiorIcons_ = new Dictionary<int, Texture>(); 
        /// <summary>
        /// Each cached key is released once with count 1, matching the single fetch per key, and
        /// the caches are cleared so a second call releases nothing more.
        /// </summary>
        void RelaseRewardTexture() {
            foreach (var pair in commonIcons_) {
                materialData_.ReleaseCommonIcon(pair.Key, 1);
            }
            commonIcons_.Clear();

            foreach (var pair in interiorIcons_) {
                materialData_.ReleaseInteriorIcon(pair.Key, 1);
            }
            interiorIcons_.Clear();
        }

        /// <summary>
        /// Same flow as PlayerEffectStep using the character layout and root: a one-second wait,
        /// then a tap on spot box00001 ends it.
        /// </summary>
        IEnumerator CharaEffectStep() {
            sound_.PlaySe(Sound.SeName.LVUP);
            charaLevelupObj_.SetActive(true);
            uio_chara_levelup_.SetActive(true);

            uio_chara_levelup_.SetNumber("num_level_befor", before_);
            uio_chara_levelup_.SetNumber("num_level_after", after_);
            uio_chara_levelup_.Update();

            bool isTouch = false;

            var button = UIHelper.CreateButton(uio_chara_levelup_.CreateSpotObject("box00001", true));
            button.onClick.AddListener(() => {   //	rect_timechip_01、box00001
                isTouch = true;
            });
            yield return new WaitForSeconds(1.0f);
            isTouch = false;
            while (!isTouch) {
                yield return null;
            }

            uio_chara_levelup_.ReleaseSpotArea();
            uio_chara_levelup_.SetActive(false);
            charaLevelupObj_.SetActive(false);
        }

        /// <summary>
        /// Character id to the single story unlocked for that character by this level-up.
        /// </summary>
        Dictionary<int, int> openedStoryDict_ = new Dictionary<int, int>();
        /// <summary>
        /// Set by the story dialog's buttons and polled each frame by StoryOpenStep and the
        /// tutorial step.
        /// </summary>
        enum StoryOpenExec {
            NONE,
            CLOSE,
            READ,
        }
        StoryOpenExec storyOpenExec_;

        /// <summary>
        /// Shows one dialog per unlocked story in turn; CLOSE moves on to the next, while READ
        /// opens the story or story menu, sets status to STORY and skips any remaining stories.
        /// </summary>
        IEnumerator StoryOpenStep() {
            uio_dialog_story_.SetActive(true);

            foreach (var pair in openedStoryDict_) {
                StoryOpenInit(pair);
                bool isExit = false;
                while (true) {
                    // Checked once per frame; the yield below lets button callbacks change the
                    // value between checks.
                    if (storyOpenExec_ != StoryOpenExec.NONE) {
                        if (storyOpenExec_ == StoryOpenExec.CLOSE) {
                            sound_.PlaySe(Sound.SeID.BUTTON);
                            break;
                        }
                        else if (storyOpenExec_ == StoryOpenExec.READ) {
                            uio_dialog_story_.ReleaseSpotArea();
                            uio_dialog_story_.SetActive(false);

                            int story_id = pair.Value;
                            // A main story already opened in user data is played directly;
                            // otherwise the story menu opens on the story's character.
                            if (userData_.IsOpenedMainStory(story_id)) {
                                sound_.PlaySe(Sound.SeID.OK);
                                yield return StoryStep(story_id);
                            }
                            else {
                                sound_.PlaySe(Sound.SeID.BUTTON);
                                MStory.One mStory = masterData_.mStory.Get(story_id);
                                yield return StoryMenuStep(mStory.chara_id);
                            }

                            status = Status.STORY;
                            isExit = true;
                            break;
                        }
                        storyOpenExec_ = StoryOpenExec.NONE;
                    }
                    yield return null;
                }
                if (isExit) {
                    break;
                }
            }

            uio_dialog_story_.ReleaseSpotArea();
            uio_dialog_story_.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the buttons for one story: both close buttons and the later button choose
        /// CLOSE, the read-now button chooses READ; the text shows the episode and chapter, e.g.
        /// Act 2 Scene 3.
        /// </summary>
        void StoryOpenInit(KeyValuePair<int, int> pair) {
            CaptureTarget char_data = userData_.captureTarget[pair.Key];
            MStory.One story = masterData_.mStory.Get(pair.Value);

            UIOHelper uio = uio_dialog_story_;
            // Releasing first removes buttons made for the previous story so old listeners do not
            // fire again.
            uio.ReleaseSpotArea();
            UIOButton button0 = UIHelper.CreateUIOButton(uio, "bt_leftclose");
            button0.onClick.AddListener(() => {
                storyOpenExec_ = StoryOpenExec.CLOSE;
            });

            UIOButton button1 = UIHelper.CreateUIOButton(uio, "bt_rightclose");
            button1.onClick.AddListener(() => {
                storyOpenExec_ = StoryOpenExec.CLOSE;
            });

            UIOButton button2 = UIHelper.CreateUIOButton(uio, "btn_atode");
            button2.onClick.AddListener(() => {
                storyOpenExec_ = StoryOpenExec.CLOSE;
            });

            UIOButton button3 = UIHelper.CreateUIOButton(uio, "btn_imasugu");
            button3.onClick.AddListener(() => {
                storyOpenExec_ = StoryOpenExec.READ;
            });

            uio.SetText("txt_contents_1", "「Act" + story.episode + " Scene" + story.chapter + "」が解放されました");
            uio.SetText("txt_contents_2", string.Empty);
            uio.SetNumber("num_act", story.episode);
            uio.SetNumber("num_scene", story.chapter);
            uio.Update();

            // Reset last so a choice left over from the previous story does not end this dialog
            // immediately.
            storyOpenExec_ = StoryOpenExec.NONE;
        }

        /// <summary>
        /// Hides the 3D field and the caller's UI, plays the story in a nested Story sub-scene,
        /// restores both, then grants the story's dia reward when due.
        /// </summary>
        IEnumerator StoryStep(int story_id) {
            MainField mainField = MainField.Get();
            mainField.SetActive3D(false);
            if(null != hideFunc) {
                hideFunc();
            }
            GameObject obj = SubScene.Create(SubScene.Name.Story);
            Story script = obj.GetComponent<Story>();
            subScenes_.Add(script);

            // Read state is captured before playing, so the reward below depends on whether the
            // story had been read beforehand.
            bool isRead = userData_.IsReadStory(story_id);
            bool isDebug = DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE);
            script.SetStory(ConstData.StoryType.MAIN, story_id, isDebug, 0);
            yield return script.Drive();
            // In tutorial debug mode the story is marked read here explicitly.
            if (isDebug) {
                userData_.ReadMainStory(story_id);
            }
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
            mainField.SetActive3D(true);
            if (null != showFunc) {
                showFunc();
            }

            // The reward runs only when the story was unread before this call or debug mode is on,
            // and only if its dia is above zero; the gift count then rises by 1.
            if (!isRead || isDebug) {
                var mStory = masterData_.mStory.Get(story_id);
                if (0 < mStory.dia) {
                    yield return DiaGetStep(mStory.dia);
                    userData_.AddGiftCount(1);
                }
            }
        }

        /// <summary>
        /// Runs the item-get effect for the given dia amount as a nested sub-scene, registered in
        /// subScenes_ while it plays.
        /// </summary>
        IEnumerator DiaGetStep(int dia) {
            GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
            GetItemEffect script = obj.GetComponent<GetItemEffect>();
            subScenes_.Add(script);
            script.GetStoryDia(dia);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// Opens the story menu on the given character in a nested sub-scene, hiding and restoring
        /// the 3D field and caller UI around it.
        /// </summary>
        IEnumerator StoryMenuStep(int chanra_id) {
            MainField mainField = MainField.Get();
            mainField.SetActive3D(false);
            if(null != hideFunc) {
                hideFunc();
            }
            GameObject obj = SubScene.Create(SubScene.Name.StoryMenu);
            StoryMenu script = obj.GetComponent<StoryMenu>();
            subScenes_.Add(script);

            script.DiarectCharaID(chanra_id);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
            mainField.SetActive3D(true);
            if (null != showFunc) {
                showFunc();
            }
        }

        #region Tutorial 
        /// <summary>
        /// Tutorial variant of the character path: fixed levels 1 to 2 for one tutorial character,
        /// shows the first unlocked story with only the read button, calls StartFunc once the
        /// dialog is up and EndFunc when read is pressed, then plays the story.
        /// </summary>
        public IEnumerator Tutorial_step_800_14_0(SimpleFunc StartFunc, SimpleFunc EndFunc) {
            // Set so LoadUIO loads the character effect and the story dialog.
            isCharaLevelup_ = true;

            if (!LoadUIO()) {
                yield break;
            }

            before_ = 1;
            after_ = 2;
            int chara_id = TutorialStep.ORDER_CLIENT_CHARA_ID_2;
            yield return CharaEffectStep();

            //ストーリー解放
            var storyList = masterData_.mStory.dict
                .Where(s => s.Value.chara_id == chara_id && before_ < s.Value.lv && s.Value.lv <= after_)
                .OrderBy(s => s.Value.story_id);
            foreach (var storyPair in storyList) {
                var story_id = storyPair.Value.story_id;
                uio_dialog_story_.SetActive(true);
                Tutorial_StoryOpenInit(story_id);
                StartFunc();
                while (true) {
                    // Only READ ends this wait, since the tutorial dialog wires no close buttons;
                    // status is left unchanged.
                    if (storyOpenExec_ == StoryOpenExec.READ) {
                        EndFunc();
                        uio_dialog_story_.ReleaseSpotArea();
                        uio_dialog_story_.SetActive(false);
                        sound_.PlaySe(Sound.SeID.OK);

                        yield return StoryStep(story_id);
                        break;
                    }
                    yield return null;
                }
                // Only the first story in story_id order is shown.
                break;  //		解放されているストーリーは１シーンのみ考慮
            }

            uio_dialog_story_.ReleaseSpotArea();
            uio_dialog_story_.SetActive(false);
        }

        /// <summary>
        /// Like StoryOpenInit but wires only the read-now button, leaving the player a single
        /// choice.
        /// </summary>
        void Tutorial_StoryOpenInit(int story_id) {
            MStory.One story = masterData_.mStory.Get(story_id);

            UIOHelper uio = uio_dialog_story_;
            uio.ReleaseSpotArea();
            UIOButton button = UIHelper.CreateUIOButton(uio, "btn_imasugu");
            button.onClick.AddListener(() => {
                storyOpenExec_ = StoryOpenExec.READ;
            });

            uio.SetText("txt_contents_1", "「Act" + story.episode + " Scene" + story.chapter + "」が解放されました");
            uio.SetText("txt_contents_2", string.Empty);
            uio.SetNumber("num_act", story.episode);
            uio.SetNumber("num_scene", story.chapter);
            uio.Update();

            storyOpenExec_ = StoryOpenExec.NONE;
        }
        #endregion
    }
}
