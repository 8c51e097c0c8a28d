/*
 * A debug-menu sub-scene built as a coroutine state machine: Drive runs TopMenuStep, which polls
 * topMenuExec_ once per frame and, when a scroll-list button has set it, runs the matching step
 * coroutine to completion before resetting the field to NONE. Each step shows one of the layers
 * located under UICanvas/RectMask in Awake, rebinds that layer's buttons, waits for a back flag,
 * and then hides the layer again. Edits go into the local UserData at once through the +/- digit
 * buttons; a SvrConnect debug request goes out only on the way out, and for several editors only
 * when the value differs from the one recorded on opening. The food-material, food, cooking-count,
 * interior, jewel and consumable editors all share the FoodEdit layer, its Dialog/Dialog2 panels
 * and the editScroll fields, which ReleaseEditScroll empties between visits. The story test and
 * the chara test hand control to a child SubScene held in subScene_, which Release also frees.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace VelteRo
{
    /// <summary>
    /// Sub-scene driven from outside through Drive and torn down through Release; every field below
    /// belongs to one of the step coroutines, and most are reset by that step's Init method when it
    /// runs.
    /// </summary>
    public class DebugMenu : SubScene
    {
        // マスターデータ
        MasterData masterData_ = null;
        // マテリアルデータ
        MaterialData materialData_ = null;
        // ユーザデータ
        UserData userData_ = null;
        // サウンド
        Sound sound_ = null;
        // メインフィールド
        MainField mainField_ = null;

        // トップメニューレイヤー
        RectTransform topManuLayer_ = null;
        // ストーリーテストレイヤー
        RectTransform storyTestLayer_ = null;
        /// <summary>
        /// Filled in Awake in the order Story, Chara, Short, so the list index equals the story
        /// type minus one, as StoryStep and OnStoryType both assume.
        /// </summary>
        List<Toggle> storyTestTypeToggle_ = new List<Toggle>();
        /// <summary>
        /// Six digit Texts with index 0 as the ones digit and index 5 as the hundred-thousands
        /// digit, matching the 999999 upper clamp in OnStoryNumberPlus.
        /// </summary>
        List<Text> storyTestNo_ = new List<Text>();
        /// <summary>
        /// Five digit Texts with index 0 as the ones digit, matching the 99999 upper clamp in
        /// OnLineNumberPlus.
        /// </summary>
        List<Text> storyTestLineNo_ = new List<Text>();
        /// <summary>
        /// Static, so the story type, number and start line chosen here survive closing the story
        /// test and even a new DebugMenu instance; storyType_ stays in 1..3 because only the three
        /// toggles write it.
        /// </summary>
        static int storyType_ = 1;
        static int storyNumber_ = 1;
        static int storyStartLine_ = 0;
        /// <summary>
        /// Set by the OnStoryStart button handler and consumed by the StoryStep loop, which clears
        /// it before starting the story so one press starts one story.
        /// </summary>
        bool isStoryStart_ = false;
        // サウンドテストレイヤー
        RectTransform soundTestLayer_ = null;
        /// <summary>
        /// Index 0 is the BGM toggle and index 1 the SE toggle; OnSoundTestGroup receives 1 or 2
        /// and subtracts one to reach them.
        /// </summary>
        List<Toggle> soundTestToggle_ = new List<Toggle>();
        /// <summary>
        /// True while the BGM list is selected; it picks which master dictionary supplies the
        /// count, the title and the played id.
        /// </summary>
        bool isSoundTestBgm_ = false;
        /// <summary>
        /// Zero-based position in the selected master dictionary's enumeration order, passed to
        /// ElementAt for both display and playback.
        /// </summary>
        int soundTestIndex_ = 0;
        Text soundTestTitleText_;
        Text soundTestCommentText_;
        // ボイステストレイヤー
        RectTransform voiceTestLayer_ = null;
        Text voiceTestCharaText_;
        /// <summary>
        /// Maps a chara number to the voice numbers already checked through FileDownloader and
        /// loaded; used to skip the download on later plays and to know what ReleaseVoiceTest must
        /// free.
        /// </summary>
        Dictionary<int, List<int>> loadVoiceIDs_ = new Dictionary<int, List<int>>();
        /// <summary>
        /// Chara number for the voice test, kept in 1..9 by OnVoiceTestCharaPlus and shown as a
        /// single digit.
        /// </summary>
        int voiceTestChara_ = 1;
        /// <summary>
        /// Voice number, kept in 1..9999 by OnVoiceTestPlus so it fits the four digit Texts.
        /// </summary>
        int voiceTestNumber_ = 1;
        List<Text> voiceTestNumberText_ = new List<Text>();
        /// <summary>
        /// Play request flag set by OnVoiceTestPlay; VoiceTestStep clears it only after playback
        /// starts, so presses made during a download are absorbed.
        /// </summary>
        bool voiceTestPlay_ = false;
        // アイテム入手レイヤー
        RectTransform itemGetLayer_ = null;
        /// <summary>
        /// Card toggle at index 0 and PlayerAvatar toggle at index 1; these indexes are compared
        /// directly with the ItemCategory values.
        /// </summary>
        List<Toggle> itemGetToggle_ = new List<Toggle>();
        /// <summary>
        /// Category of the item-get test, stored as an ItemCategory value (0 or 1) that also serves
        /// as the toggle index.
        /// </summary>
        int itemGetCategory_ = (int)ItemCategory.CARD;
        /// <summary>
        /// Master id to grant, kept in 1..99999999 so it fits the eight digit Texts.
        /// </summary>
        int itemGetNumber_ = 1;
        List<Text> itemGetNumberText_ = new List<Text>();
        /// <summary>
        /// Shows the master name of the typed id as a preview, and after a grant the result or
        /// error message.
        /// </summary>
        Text itemGetErrorText_;
        // お金操作レイヤー
        RectTransform moneyEditLayer_ = null;
        // プレイヤー（ユーザー）経験値レイヤー
        RectTransform expEditLayer_ = null;
        // キャラ愛情値レイヤー
        RectTransform charaExpEditLayer_ = null;
        // 食材数レイヤー
        RectTransform foodEditLayer_ = null;
        /// <summary>
        /// Single count dialog shared by the food-material, food, interior, jewel and consumable
        /// editors; whether it is active decides what a BACK press means in those steps.
        /// </summary>
        RectTransform foodEditDialogLayer_ = null;
        /// <summary>
        /// Second dialog, used only by the cooking-count editor, which additionally shows a star
        /// level.
        /// </summary>
        RectTransform foodEditDialog2Layer_ = null;
        // インテリア配置情報レイヤー
        RectTransform interiorInfoLayer_ = null;

        /// <summary>
        /// Created on demand in VoicePlayCoroutine and destroyed right after each file check;
        /// Release destroys it too if it is still set when the menu goes away.
        /// </summary>
        GameObject downloaderObj_ = null;

        // サブシーン
        SubScene subScene_ = null;
        
        /// <summary>
        /// Frees the child sub-scene created by the story or chara test; SubScene.ReleaseSubScene
        /// takes the field by reference.
        /// </summary>
        void ReleaseSubScene()
        {
            SubScene.ReleaseSubScene(ref subScene_);
        }

        /// <summary>
        /// Looks up every layer once and hides it, so each step only has to toggle visibility and
        /// rebind buttons.
        /// </summary>
        private void Awake()
        {
            // When the scene was started without the root scene, loads the root scene instead and
            // returns early, leaving all fields null.
            if (!Root.IsRootBoot())
            {
                Util.LoadLevel(Scene.ROOT);
                return;
            }
            // Caches the shared singletons that every step reads and writes through.
            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();
            mainField_ = MainField.Get();

            {
                // カメラのdepthは最優先に
                Transform cameraRoot = transform.Find("Camera");
                // Adds the value Util.LargestCameraDepth returns to the UI camera's own depth, so
                // the menu camera sorts after the cameras counted there, and applies the screen
                // viewport rect.
                float largestDepth = Util.LargestCameraDepth();
                Rect viewPort = Util.ScreenViewPort();
                Camera camera = cameraRoot.Find("UICamera").GetComponent<Camera>();
                camera.depth += largestDepth;
                camera.rect = viewPort;
            }

            // All layers are children of UICanvas/RectMask; a missing child name here throws at
            // startup rather than later in a step.
            Transform uiCanvas = transform.Find("UICanvas");
            Transform rectMask = uiCanvas.Find("RectMask");
            topManuLayer_ = rectMask.Find("TopMenu").GetComponent<RectTransform>();
            {
                // ストーリーテストレイヤー取得
                storyTestLayer_ = rectMask.Find("StoryTest").GetComponent<RectTransform>();
                // The three toggle names must stay in this order because the list index is used as
                // story type minus one.
                Transform typeLayer = storyTestLayer_.Find("Window/StoryType");
                storyTestTypeToggle_.Add(typeLayer.Find("StoryToggle").GetComponent<Toggle>());
                storyTestTypeToggle_.Add(typeLayer.Find("CharaToggle").GetComponent<Toggle>());
                storyTestTypeToggle_.Add(typeLayer.Find("ShortToggle").GetComponent<Toggle>());
                Transform storyNoLayer = storyTestLayer_.Find("Window/StoryNumber");
                // Finds children named "1", "10", ..., "100000": number is multiplied by ten each
                // pass, so count 0..5 give six digit places.
                for (int number = 1, count = 0; count < 6; ++count)
                {
                    storyTestNo_.Add(storyNoLayer.Find(number.ToString()).GetComponent<Text>());
                    number *= 10;
                }
                Transform lineNoLayer = storyTestLayer_.Find("Window/LineNumber");
                // Same digit lookup for five places, "1" through "10000".
                for (int number = 1, count = 0; count < 5; ++count)
                {
                    storyTestLineNo_.Add(lineNoLayer.Find(number.ToString()).GetComponent<Text>());
                    number *= 10;
                }
                // Every layer starts hidden; its step activates it and hides it again on exit.
                storyTestLayer_.gameObject.SetActive(false);
            }
            {
                // サウンドテストレイヤー取得
                soundTestLayer_ = rectMask.Find("SoundTest").GetComponent<RectTransform>();
                // Collects the BGM and SE toggles plus the title and comment Texts that
                // UpdateSoundTestNumber fills.
                Transform windowLayer = soundTestLayer_.Find("Window");
                soundTestToggle_.Add(windowLayer.Find("Category/BgmToggle").GetComponent<Toggle>());
                soundTestToggle_.Add(windowLayer.Find("Category/SeToggle").GetComponent<Toggle>());
                soundTestTitleText_ = windowLayer.Find("Number/Number/Title").GetComponent<Text>();
                soundTestCommentText_ = windowLayer.Find("Comment/Text").GetComponent<Text>();
                soundTestLayer_.gameObject.SetActive(false);
            }
            {
                // ボイステストレイヤー取得
                voiceTestLayer_ = rectMask.Find("VoiceTest").GetComponent<RectTransform>();
                // The chara number is one Text because the chara value never exceeds 9.
                voiceTestCharaText_ = voiceTestLayer_.Find("Window/Chara/Number/1").GetComponent<Text>();
                // Four digit Texts "1", "10", "100", "1000" for voice numbers up to 9999.
                for (int number = 1, count = 0; count < 4; ++count)
                {
                    voiceTestNumberText_.Add(voiceTestLayer_.Find("Window/Number/Number/" + number).GetComponent<Text>());
                    number *= 10;
                }
                voiceTestLayer_.gameObject.SetActive(false);
            }
            {
                // アイテム入手レイヤー取得
                itemGetLayer_ = rectMask.Find("ItemGet").GetComponent<RectTransform>();
                // Card must be added first and PlayerAvatar second, since ItemGetStep and
                // OnItemGetGroup treat the list index as the ItemCategory value.
                itemGetToggle_.Add(itemGetLayer_.Find("Window/Category/Card").GetComponent<Toggle>());
                itemGetToggle_.Add(itemGetLayer_.Find("Window/Category/PlayerAvatar").GetComponent<Toggle>());
                // Eight digit Texts, "1" through "10000000", for ids up to 99999999.
                for (int number = 1, count = 0; count < 8; ++count)
                {
                    itemGetNumberText_.Add(itemGetLayer_.Find("Window/Number/Number/" + number).GetComponent<Text>());
                    number *= 10;
                }
                // Text used both for the name preview and for the result of a grant.
                itemGetErrorText_ = itemGetLayer_.Find("Window/ErrorText").GetComponent<Text>();
                itemGetLayer_.gameObject.SetActive(false);
            }
            {
                // お金操作レイヤー取得
                moneyEditLayer_ = rectMask.Find("MoneyEdit").GetComponent<RectTransform>();
                // The money layer is shared by the coin and diamond editors, which set its title
                // and rebind its buttons on each visit.
                moneyEditLayer_.gameObject.SetActive(false);
            }
            {
                // プレイヤー（ユーザ）経験値レイヤー取得
                expEditLayer_ = rectMask.Find("ExpEdit").GetComponent<RectTransform>();
                // Player experience layer, reused on every visit by InitPlayerExpEdit.
                expEditLayer_.gameObject.SetActive(false);
            }
            {
                // キャラ愛情値レイヤー取得
                charaExpEditLayer_ = rectMask.Find("CharaExpEdit").GetComponent<RectTransform>();
                // Character affection layer, reused on every visit by InitCharaExpEdit.
                charaExpEditLayer_.gameObject.SetActive(false);
            }
            {
                // 食材数レイヤー取得
                foodEditLayer_ = rectMask.Find("FoodEdit").GetComponent<RectTransform>();
                // Dialog and Dialog2 sit inside the FoodEdit layer, so they are only visible while
                // that layer is active.
                foodEditDialogLayer_ = foodEditLayer_.Find("Dialog").GetComponent<RectTransform>();
                foodEditDialog2Layer_ = foodEditLayer_.Find("Dialog2").GetComponent<RectTransform>();
                // The FoodEdit layer hosts six different editors; each Init method re-activates it
                // and hides both dialogs.
                foodEditLayer_.gameObject.SetActive(false);
            }
            {
                // インテリア配置情報レイヤー
                interiorInfoLayer_ = rectMask.Find("InteriorInfo").GetComponent<RectTransform>();
                // Read-only interior placement list layer, filled by InitInteriorInfo.
                interiorInfoLayer_.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Frees the child sub-scene first, then any leftover downloader object, and nulls the
        /// field so a second call does nothing more.
        /// </summary>
        public override void Release()
        {
            ReleaseSubScene();
            if (null != downloaderObj_)
            {
                Util.DestroyGameObject(downloaderObj_);
                downloaderObj_ = null;
            }
        }

        /// <summary>
        /// The whole menu lifetime is TopMenuStep; Drive finishes when the top menu's back button
        /// is pressed.
        /// </summary>
        public override IEnumerator Drive()
        {
            yield return StartCoroutine(TopMenuStep());
        }

        /// <summary>
        /// Each value other than NONE and BACK picks one branch in TopMenuStep; NONE means no
        /// pending action and BACK ends the menu.
        /// </summary>
        enum TopMenuExec
        {
            NONE,
            BACK,
            MONEY_EDIT,
            DIA_EDIT,
            PLAYER_EXP_EDIT,
            CHARA_EXP_EDIT,
            DANCE_GAUGE,
            FOOD_MATERIAL_GET,
            FOOD_GET,
            FOOD_MATERIAL_EDIT,
            FOOD_EDIT,
            FOOD_CREATE_EDIT,
            INTERIOR_EDIT,
            JEWEL_EDIT,
            USE_ITEM_EDIT,
            ITEM_GET,
            JEWEL_GET,
            STORY_RESET,
            CARD_GROW_RESET,
            INTERIOR_INFO,
            STORY_TEST,
            SOUND_TEST,
            VOICE_TEST,
            CHARA_TEST,
            DEBUG_SHOW_FPS,
            DEBUG_SHOW_CLOCK,
            DEBUG_DANCE_NO_COST,
            DEBUG_COOK_NO_COST,
            DEBUG_ORDER_NO_COST,
            DEBUG_BUTTON_VISIBLE,
            GO_TO_TITLE,
        }

        /// <summary>
        /// Written by button listeners and read by TopMenuStep once per frame; it carries at most
        /// one pending action at a time.
        /// </summary>
        TopMenuExec topMenuExec_ = TopMenuExec.NONE;
        /// <summary>
        /// Top-level scrolling list; created once in InitTopMenu with eight pooled row objects.
        /// </summary>
        SavingScrollObject topScrollObj_ = null;
        /// <summary>
        /// One inner list per scroll row; each row holds at most five actions because a row prefab
        /// has five buttons.
        /// </summary>
        List<List<DebugExecPair>> topScrollExec_ = new List<List<DebugExecPair>>();
        /// <summary>
        /// Pooled row RectTransforms, indexed by the pool index the scroll object passes to
        /// UpdateTopMenuScrollOne.
        /// </summary>
        List<RectTransform> topScrollRect_ = new List<RectTransform>();
        
        /// <summary>
        /// Runs until BACK is selected; every other action runs to completion inside the loop, so
        /// the top menu handles one action at a time.
        /// </summary>
        IEnumerator TopMenuStep()
        {
            InitTopMenu();

            while (true)
            {
                // A value written while an action is running is overwritten by the reset to NONE
                // after it, so presses made during an action are dropped.
                if (TopMenuExec.NONE != topMenuExec_)
                {
                    if (topMenuExec_ == TopMenuExec.BACK)
                    {
                        // Leaving the loop ends this coroutine and with it Drive.
                        break;
                    }
                    else if (topMenuExec_ == TopMenuExec.MONEY_EDIT)
                    {
                        yield return MoneyEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.DIA_EDIT)
                    {
                        yield return DiaEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.PLAYER_EXP_EDIT)
                    {
                        yield return PlayerExpEditStep();
                        // Refreshes the main field after the experience editor so level and
                        // experience changes appear outside the menu as well.
                        mainField_.UpdateUI();
                    }
                    else if (topMenuExec_ == TopMenuExec.CHARA_EXP_EDIT)
                    {
                        yield return CharaExpEditStep();
                        mainField_.UpdateUI();
                    }
                    else if (topMenuExec_ == TopMenuExec.DANCE_GAUGE)
                    {
                        yield return DebugDanceCoolDownStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.FOOD_MATERIAL_GET)
                    {
                        // Adds 10 of every master food material locally, then sends a single bulk
                        // request with the same count of 10 instead of one request per material.
                        foreach (KeyValuePair<int, MFoodMaterial.One> pair in masterData_.mFoodMaterial.dict)
                        {
                            userData_.GetFoodMaterial(pair.Value.food_material_id, 10);
                        }
                        yield return DebugGetItemSum(7, 10);
                    }
                    else if (topMenuExec_ == TopMenuExec.FOOD_MATERIAL_EDIT)
                    {
                        yield return FoodMatEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.FOOD_GET)
                    {
                        // Same pattern as the food-material grant: 10 of every master food
                        // locally, then one bulk request of 10.
                        foreach (KeyValuePair<int, MFood.One> pair in masterData_.mFood.dict)
                        {
                            userData_.GetFood(pair.Value.food_id, 10);
                        }
                        yield return DebugGetItemSum(6, 10);
                    }
                    else if (topMenuExec_ == TopMenuExec.FOOD_EDIT)
                    {
                        yield return FoodEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.FOOD_CREATE_EDIT)
                    {
                        yield return FoodCreateEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.INTERIOR_EDIT)
                    {
                        yield return InteriorEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.JEWEL_EDIT)
                    {
                        yield return JewelEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.USE_ITEM_EDIT)
                    {
                        yield return UseItemEditStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.ITEM_GET)
                    {
                        yield return ItemGetStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.JEWEL_GET)
                    {
                        // Adds 10 jewels for each of categories 1..3 at each of levels 1..3, nine
                        // entries in all, then sends DebugJewelCount once.
                        for (int category = 1; category <= 3; category++)
                        {
                            for (int level = 1; level <= 3; level++)
                            {
                                userData_.haveJewel.AddJewel(category, level, 10);
                            }
                        }
                        yield return StartCoroutine(DebugJewelCount());
                    }
                    else if (topMenuExec_ == TopMenuExec.STORY_RESET)
                    {
                        // Resets the read state locally and refreshes the UI; no server request is
                        // made here.
                        userData_.DebugResetStoryRead();
                        mainField_.UpdateUI();
                    }
                    else if (topMenuExec_ == TopMenuExec.CARD_GROW_RESET)
                    {
                        // Clears grow_ids on every owned card in local data only; no server
                        // request is made here.
                        foreach (KeyValuePair<int, HaveCard> pair in userData_.haveCard)
                        {
                            HaveCard card = pair.Value;
                            card.grow_ids.Clear();
                        }
                    }
                    else if (topMenuExec_ == TopMenuExec.INTERIOR_INFO)
                    {
                        yield return InteriorInfo();
                    }
                    else if (topMenuExec_ == TopMenuExec.STORY_TEST)
                    {
                        yield return StoryStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.SOUND_TEST)
                    {
                        yield return SoundTestStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.VOICE_TEST)
                    {
                        yield return VoiceTestStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.CHARA_TEST)
                    {
                        yield return CharaTestStep();
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_SHOW_FPS)
                    {
                        // Flips the FPS flag and applies the new value to the root display; the
                        // button label picks it up the next time its row is refreshed.
                        DebugFlag.Reverse(DebugFlag.Type.FPS);
                        Root.Get().SetActiveFps(DebugFlag.Value(DebugFlag.Type.FPS));
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_SHOW_CLOCK)
                    {
                        // Same toggle-and-apply pattern for the clock display.
                        DebugFlag.Reverse(DebugFlag.Type.CLOCK);
                        Root.Get().SetActiveClock(DebugFlag.Value(DebugFlag.Type.CLOCK));
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_DANCE_NO_COST)
                    {
                        // These three flags are only flipped here; other code reads them through
                        // DebugFlag.
                        DebugFlag.Reverse(DebugFlag.Type.DANCE_NO_COST);
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_COOK_NO_COST)
                    {
                        DebugFlag.Reverse(DebugFlag.Type.COOK_NO_COST);
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_ORDER_NO_COST)
                    {
                        DebugFlag.Reverse(DebugFlag.Type.ORDER_NO_COST);
                    }
                    else if (topMenuExec_ == TopMenuExec.DEBUG_BUTTON_VISIBLE)
                    {
                        // Flips the button visibility flag without applying it here.
                        DebugFlag.Reverse(DebugFlag.Type.BUTTON_VISIBLE);
                    }
                    else if (topMenuExec_ == TopMenuExec.GO_TO_TITLE)
                    {
                        // Builds a JSON object with "is_himatagi" set to 1 and hands it to
                        // ServerFlag.Set; nothing else happens in this branch.
                        var json = new jp_co_norterix_data.JSON2Object();
                        json.putInt("is_himatagi", 1);
                        ServerFlag.Set(json);
                    }
                    // Clears the action after it finishes so the next frame waits for a new press.
                    topMenuExec_ = TopMenuExec.NONE;
                }
                // Yields one frame per loop pass, so the loop polls rather than blocking.
                yield return null;
            }
        }

        /// <summary>
        /// Builds the top scroll list and binds the back button; Drive calls it once per menu run
        /// before polling starts.
        /// </summary>
        void InitTopMenu()
        {
            // スクロールオブジェクト初期化
            {
                RectTransform rt = topManuLayer_.Find("Window").GetComponent<RectTransform>();
                // The list area uses the window's width and a height 10 units smaller than the
                // window, and is placed at y -5 inside it.
                topScrollObj_ = new SavingScrollObject(rt, rt.sizeDelta.x, rt.sizeDelta.y - 10);
                topScrollObj_.Position(0.0f, -5.0f).Padding(0, 20).Spacing(10.0f);

                GameObject prefab = Resources.Load<GameObject>("Prefab/DebugMenu/TopMenuScrollOne");
                // Eight row objects are pooled; the scroll object reuses them for the nine data
                // rows, calling UpdateTopMenuScrollOne with a pool index and a data row index.
                for (int n = 0; n < 8; ++n)
                {
                    GameObject obj = Util.InstantiateGameObject(prefab);
                    RectTransform objRT = obj.GetComponent<RectTransform>();
                    topScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateTopMenuScrollOne);
                    topScrollRect_.Add(objRT);
                }

                {
                    // Each block below adds one row; the order here is the on-screen row order and
                    // no row may exceed five entries.
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("コイン操作", TopMenuExec.MONEY_EDIT));
                    debugExecPairList.Add(new DebugExecPair("ダイヤ操作", TopMenuExec.DIA_EDIT));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("プレイヤー\n経験値", TopMenuExec.PLAYER_EXP_EDIT));
                    debugExecPairList.Add(new DebugExecPair("キャラ愛情値", TopMenuExec.CHARA_EXP_EDIT));
                    debugExecPairList.Add(new DebugExecPair("ダンスゲージ\nMAX", TopMenuExec.DANCE_GAUGE));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("食材増減", TopMenuExec.FOOD_MATERIAL_EDIT));
                    debugExecPairList.Add(new DebugExecPair("料理増減", TopMenuExec.FOOD_EDIT));
                    debugExecPairList.Add(new DebugExecPair("料理作成\n回数増減", TopMenuExec.FOOD_CREATE_EDIT));
                    debugExecPairList.Add(new DebugExecPair("インテリア\n増減", TopMenuExec.INTERIOR_EDIT));
                    debugExecPairList.Add(new DebugExecPair("ビジュー\n増減", TopMenuExec.JEWEL_EDIT));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("消費アイテム\n増減", TopMenuExec.USE_ITEM_EDIT));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("アイテム入手", TopMenuExec.ITEM_GET));
                    debugExecPairList.Add(new DebugExecPair("ビジュー\n一括入手", TopMenuExec.JEWEL_GET));
                    debugExecPairList.Add(new DebugExecPair("食材一括入手", TopMenuExec.FOOD_MATERIAL_GET));
                    debugExecPairList.Add(new DebugExecPair("料理一括入手", TopMenuExec.FOOD_GET));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("ストーリー\nテスト", TopMenuExec.STORY_TEST));
                    debugExecPairList.Add(new DebugExecPair("サウンド\nテスト", TopMenuExec.SOUND_TEST));
                    debugExecPairList.Add(new DebugExecPair("ボイステスト", TopMenuExec.VOICE_TEST));
                    debugExecPairList.Add(new DebugExecPair("キャラテスト", TopMenuExec.CHARA_TEST));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("FPS", TopMenuExec.DEBUG_SHOW_FPS));
                    debugExecPairList.Add(new DebugExecPair("内部時間\n", TopMenuExec.DEBUG_SHOW_CLOCK));
                    debugExecPairList.Add(new DebugExecPair("ボタン可視\n", TopMenuExec.DEBUG_BUTTON_VISIBLE));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("∞ダンス\n", TopMenuExec.DEBUG_DANCE_NO_COST));
                    debugExecPairList.Add(new DebugExecPair("∞料理\n", TopMenuExec.DEBUG_COOK_NO_COST));
                    debugExecPairList.Add(new DebugExecPair("∞注文\n", TopMenuExec.DEBUG_ORDER_NO_COST));
                    topScrollExec_.Add(debugExecPairList);
                }
                {
                    List<DebugExecPair> debugExecPairList = new List<DebugExecPair>();
                    debugExecPairList.Add(new DebugExecPair("タイトル", TopMenuExec.GO_TO_TITLE));
                    debugExecPairList.Add(new DebugExecPair("インテリア\n配置情報", TopMenuExec.INTERIOR_INFO));
                    topScrollExec_.Add(debugExecPairList);
                }

                // オブジェクトサイズの決定
                topScrollObj_.ObjectCommit(topScrollExec_.Count);
            }

            {
                // 戻るボタン有効化
                Button backButton = topManuLayer_.Find("BackButton").GetComponent<Button>();
                // The back button writes BACK, which TopMenuStep sees on its next frame and then
                // exits.
                backButton.onClick.AddListener(() => { topMenuExec_ = TopMenuExec.BACK; });
            }
            // Cleared last so that no action left over from earlier is run when polling starts.
            topMenuExec_ = TopMenuExec.NONE;
        }

        /// <summary>
        /// Pairs a button label with the action it triggers; immutable after construction.
        /// </summary>
        class DebugExecPair
        {
            public DebugExecPair(string _buttonName, TopMenuExec _exec)
            {
                buttonName = _buttonName;
                exec = _exec;
            }
            public string buttonName { get; private set; }
            public TopMenuExec exec { get; private set; }
        }

        /// <summary>
        /// Fills pooled row object index with data row count: buttons beyond the row's entry count
        /// are hidden, the rest get a label and a fresh listener.
        /// </summary>
        private void UpdateTopMenuScrollOne(int index, int count)
        {
            RectTransform layer = topScrollRect_[index];
            List<DebugExecPair> execPairList = topScrollExec_[count];
            // Always walks all five buttons so that a pooled row that previously showed a longer
            // row hides its extra buttons.
            for (int num = 0; num < 5; ++num)
            {
                Button exectButton = layer.Find(string.Format("Button{0}", num + 1)).GetComponent<Button>();
                if (execPairList.Count <= num)
                {
                    exectButton.gameObject.SetActive(false);
                    continue;
                }

                exectButton.gameObject.SetActive(true);
                DebugExecPair exec = execPairList[num];
                Text label = exectButton.transform.Find("Text").GetComponent<Text>();
                // Listeners are removed first because a pooled row is reused for different data
                // rows and would otherwise fire old actions as well.
                exectButton.onClick.RemoveAllListeners();
                // exec is declared inside the loop, so each closure captures its own pair rather
                // than the last one.
                exectButton.onClick.AddListener(() => { topMenuExec_ = exec.exec; });

                // Flag buttons append ON or OFF from the current DebugFlag value, read when the
                // row is refreshed, not when it is clicked.
                if (exec.exec == TopMenuExec.DEBUG_SHOW_FPS)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.FPS) ? "ON" : "OFF");
                }
                else if (exec.exec == TopMenuExec.DEBUG_SHOW_CLOCK)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.CLOCK) ? "ON" : "OFF");
                }
                else if (exec.exec == TopMenuExec.DEBUG_DANCE_NO_COST)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.DANCE_NO_COST) ? "ON" : "OFF");
                }
                else if (exec.exec == TopMenuExec.DEBUG_COOK_NO_COST)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.COOK_NO_COST) ? "ON" : "OFF");
                }
                else if (exec.exec == TopMenuExec.DEBUG_ORDER_NO_COST)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.ORDER_NO_COST) ? "ON" : "OFF");
                }
                else if (exec.exec == TopMenuExec.DEBUG_BUTTON_VISIBLE)
                {
                    label.text = string.Format("{0} {1}", exec.buttonName, DebugFlag.Value(DebugFlag.Type.BUTTON_VISIBLE) ? "ON" : "OFF");
                }
                else
                {
                    label.text = exec.buttonName;
                }
            }
        }

        /// <summary>
        /// Shows the story test layer, restores the toggles from the static settings, and loops
        /// until back; each start request runs a Story sub-scene to its end.
        /// </summary>
        IEnumerator StoryStep()
        {
            storyTestLayer_.gameObject.SetActive(true);

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = storyTestLayer_.Find("BackButton").GetComponent<Button>();
                // Listeners from an earlier visit are removed so they do not set that visit's own
                // backPush local instead of this one.
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            // Clears any start request left from a previous visit so the story does not begin on
            // entry.
            isStoryStart_ = false;
            for (int num = 0; num < 3; ++num)
            {
                // Turns on only the toggle whose index equals storyType_ - 1, e.g. storyType_ 3
                // turns on ShortToggle at index 2.
                storyTestTypeToggle_[num].isOn = (num == storyType_ - 1);
            }
            UpdateStoryNumber();
            
            while (!backPush)
            {
                if (isStoryStart_)
                {
                    isStoryStart_ = false;
                    // Type 1 plays a MAIN story with the background hidden behind it, type 2 a
                    // CARD story without it, type 3 a SHORT story whose use_bg comes from its
                    // master record, or false when no record matches storyNumber_.
                    bool use_bg = false;
                    int storyType = ConstData.StoryType.MAIN;
                    if (storyType_ == 1)
                    {
                        use_bg = true;
                    }
                    else if (storyType_ == 2)
                    {
                        storyType = ConstData.StoryType.CARD;
                    }
                    else if (storyType_ == 3)
                    {
                        storyType = ConstData.StoryType.SHORT;
                        MShortStory.One shortData = masterData_.mShortStory.Get(storyNumber_);
                        if (shortData != null)
                        {
                            use_bg = shortData.use_bg;
                        }
                    }

                    // With use_bg the main field's 3D and 2D views and both menu layers are hidden
                    // so only the story is visible.
                    if (use_bg)
                    {
                        mainField_.SetActive3D(false);
                        mainField_.SetActive2D(false);
                        topManuLayer_.gameObject.SetActive(false);
                        storyTestLayer_.gameObject.SetActive(false);
                    }

                    {
                        // サブシーン生成
                        GameObject obj = SubScene.Create(SubScene.Name.Story);
                        // The created object's Story component becomes subScene_, so Release can
                        // still free it if the menu goes away mid-story.
                        Story script = obj.GetComponent<Story>();
                        subScene_ = script;

                        // ストーリーセット
                        script.SetStory(storyType, storyNumber_, true, storyStartLine_);
                        // Passes the chosen type, number and start line from the static settings
                        // and waits for the story to finish.
                        yield return StartCoroutine(subScene_.Drive());
                    }
                    // Frees the story sub-scene before restoring the menu.
                    ReleaseSubScene();

                    // Restoration does not depend on use_bg: 3D is turned on, 2D off, and both
                    // menu layers shown in every case.
                    mainField_.SetActive3D(true);
                    mainField_.SetActive2D(false);
                    topManuLayer_.gameObject.SetActive(true);
                    storyTestLayer_.gameObject.SetActive(true);
                }
                yield return null;
            }
            storyTestLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Toggle callback with value 1..3; only the toggle that turned on writes storyType_, so
        /// the off event of the previously selected toggle changes nothing.
        /// </summary>
        public void OnStoryType(int value)
        {
            if (storyTestTypeToggle_[value - 1].isOn)
            {
                storyType_ = value;
            }
        }
        /// <summary>
        /// Adds the button's step and clamps to 1..999999, e.g. 999950 plus 100 gives 999999 and 5
        /// minus 10 gives 1.
        /// </summary>
        public void OnStoryNumberPlus(int value)
        {
            storyNumber_ += value;
            if (storyNumber_ < 1)
            {
                storyNumber_ = 1;
            }
            else if (999999 < storyNumber_)
            {
                storyNumber_ = 999999;
            }
            UpdateStoryNumber();
        }
        public void OnLineNumberPlus(int value)
        {
            storyStartLine_ += value;
            if (storyStartLine_ < 0)
            {
                storyStartLine_ = 0;
            }
            else if (99999 < storyStartLine_)
            {
                storyStartLine_ = 99999;
            }
            UpdateStoryNumber();
        }
        /// <summary>
        /// Only raises the flag; StoryStep does the work on its next frame.
        /// </summary>
        public void OnStoryStart()
        {
            isStoryStart_ = true;
        }
        /// <summary>
        /// Splits each value into decimal digits; places above the highest digit are left blank,
        /// e.g. story 305 shows 5, 0 and 3 with the upper three places blank.
        /// </summary>
        private void UpdateStoryNumber()
        {
            for (int number = 1, count = 0; count < storyTestNo_.Count; ++count)
            {
                if (number <= storyNumber_)
                {
                    // (storyNumber_ / number) % 10 picks one digit: 305 / 10 = 30 and 30 % 10 = 0
                    // for the tens place.
                    storyTestNo_[count].text = ((storyNumber_ / number) % 10).ToString();
                }
                else
                {
                    storyTestNo_[count].text = string.Empty;
                }
                number *= 10;
            }

            for (int number = 1, count = 0; count < storyTestLineNo_.Count; ++count)
            {
                if (number <= storyStartLine_ || count == 0)
                {
                    storyTestLineNo_[count].text = ((storyStartLine_ / number) % 10).ToString();
                }
                else
                {
                    storyTestLineNo_[count].text = string.Empty;
                }
                number *= 10;
            }
        }
        
        /// <summary>
        /// Loads every non-default BGM and SE, waits for back, then releases exactly what it
        /// loaded, stops SE and returns to the shop BGM.
        /// </summary>
        IEnumerator SoundTestStep()
        {
            soundTestLayer_.gameObject.SetActive(true);

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = soundTestLayer_.Find("BackButton").GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            // Each visit starts on the BGM list at index 0, with the toggles set to match.
            isSoundTestBgm_ = true;
            soundTestIndex_ = 0;
            soundTestToggle_[0].isOn = true;
            soundTestToggle_[1].isOn = false;
            // Only reads master data, so the title can be shown before any sound has finished
            // loading.
            UpdateSoundTestNumber();

            // Entries flagged is_default are neither loaded nor released here; the two lists
            // record exactly what this visit loaded so the same set is released.
            List<string> bgmList = new List<string>();
            List<string> seList = new List<string>();
            foreach (KeyValuePair<string, MSoundList.One> pair in masterData_.mBgmList.dict)
            {
                if (pair.Value.is_default)
                {
                    continue;
                }
                // Each load is awaited in turn, so the back button only works after all sounds are
                // loaded.
                yield return sound_.LoadBgm(pair.Value.data_id);
                bgmList.Add(pair.Value.data_id);
            }
            foreach (KeyValuePair<string, MSoundList.One> pair in masterData_.mSeList.dict)
            {
                if (pair.Value.is_default)
                {
                    continue;
                }
                yield return sound_.LoadSe(pair.Value.data_id);
                seList.Add(pair.Value.data_id);
            }
            
            // Playback is driven entirely by the button handlers while this loop waits.
            while (!backPush)
            {
                yield return null;
            }
            
            // Releases in the same sets that were loaded, then stops any SE still playing.
            foreach (string bgm in bgmList)
            {
                sound_.ReleaseBgm(bgm);
            }
            foreach (string se in seList)
            {
                sound_.ReleaseSe(se);
            }
            sound_.StopSe();

            // Resumes the BGM stored in userData_.shopBgm, replacing whatever the test left
            // playing.
            sound_.PlayBgm(userData_.shopBgm, true);
            soundTestLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Toggle callback with value 1 for BGM and 2 for SE; switching lists resets the index to 0
        /// because the other list can be shorter.
        /// </summary>
        public void OnSoundTestGroup(int value)
        {
            if (soundTestToggle_[value - 1].isOn)
            {
                bool group = (1 == value);
                if (isSoundTestBgm_ != group)
                {
                    isSoundTestBgm_ = group;
                    soundTestIndex_ = 0;
                    UpdateSoundTestNumber();
                }
            }
        }
        /// <summary>
        /// Adds the step, then passes the index through Util.Range with bounds 0 and the selected
        /// list's count minus one; the count includes is_default entries.
        /// </summary>
        public void OnSoundTestPlus(int value)
        {
            soundTestIndex_ += value;
            int soundCount = 0;
            if (isSoundTestBgm_)
            {
                soundCount = masterData_.mBgmList.dict.Count;
            }
            else
            {
                soundCount = masterData_.mSeList.dict.Count;
            }
            soundTestIndex_ = Util.Range(soundTestIndex_, 0, soundCount - 1);
            UpdateSoundTestNumber();
        }
        /// <summary>
        /// Uses the same ElementAt index as UpdateSoundTestNumber, so the sound that plays is the
        /// one whose title is shown.
        /// </summary>
        public void OnSoundTestPlay()
        {
            if (isSoundTestBgm_)
            {
                sound_.PlayBgm(masterData_.mBgmList.dict.ElementAt(soundTestIndex_).Value.data_id, true);
            }
            else
            {
                sound_.PlaySe(masterData_.mSeList.dict.ElementAt(soundTestIndex_).Value.data_id);
            }
        }
        /// <summary>
        /// Stops both channels regardless of which list is selected.
        /// </summary>
        public void OnSoundTestStop()
        {
            sound_.StopBgm();
            sound_.StopSe();
        }
        /// <summary>
        /// Shows data_id as the title and the master comment for the selected entry.
        /// </summary>
        private void UpdateSoundTestNumber()
        {
            if (isSoundTestBgm_)
            {
                MSoundList.One data = masterData_.mBgmList.dict.ElementAt(soundTestIndex_).Value;
                soundTestTitleText_.text = data.data_id;
                soundTestCommentText_.text = data.comment;
            }
            else
            {
                MSoundList.One data = masterData_.mSeList.dict.ElementAt(soundTestIndex_).Value;
                soundTestTitleText_.text = data.data_id;
                soundTestCommentText_.text = data.comment;
            }
        }

        /// <summary>
        /// Resets chara and number to 1 on each visit and stops the BGM; after back it stops the
        /// voice, releases loaded voices, resumes the shop BGM and hides the layer.
        /// </summary>
        IEnumerator VoiceTestStep()
        {
            voiceTestLayer_.gameObject.SetActive(true);

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = voiceTestLayer_.Find("BackButton").GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            voiceTestChara_ = 1;
            voiceTestNumber_ = 1;
            UpdateVoiceTestNumber();

            voiceTestPlay_ = false;
            sound_.StopBgm();
            while (!backPush)
            {
                // Plays inside this loop so the download and load finish before the flag is
                // cleared.
                if (voiceTestPlay_)
                {
                    yield return StartCoroutine(VoicePlayCoroutine());
                    voiceTestPlay_ = false;
                }
                yield return null;
            }
            // Stops the voice before releasing it.
            sound_.StopVoice();

            ReleaseVoiceTest();
            sound_.PlayBgm(userData_.shopBgm, true);
            voiceTestLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Adds the step and clamps to 1..9, the single digit the chara Text can show.
        /// </summary>
        public void OnVoiceTestCharaPlus(int value)
        {
            voiceTestChara_ += value;
            if (voiceTestChara_ < 1)
            {
                voiceTestChara_ = 1;
            }
            else if (9 < voiceTestChara_)
            {
                voiceTestChara_ = 9;
            }
            UpdateVoiceTestNumber();
        }
        /// <summary>
        /// Adds the step and clamps to 1..9999 for the four digit display.
        /// </summary>
        public void OnVoiceTestPlus(int value)
        {
            voiceTestNumber_ += value;
            if (voiceTestNumber_ < 1)
            {
                voiceTestNumber_ = 1;
            }
            else if (9999 < voiceTestNumber_)
            {
                voiceTestNumber_ = 9999;
            }
            UpdateVoiceTestNumber();
        }
        public void OnVoiceTestPlay()
        {
            voiceTestPlay_ = true;
        }
        /// <summary>
        /// Unlike the other digit displays, every place is shown with leading zeros, e.g. 42 gives
        /// 2, 4, 0 and 0 from the ones place up.
        /// </summary>
        private void UpdateVoiceTestNumber()
        {
            voiceTestCharaText_.text = voiceTestChara_.ToString();
            for (int number = 1, count = 0; count < voiceTestNumberText_.Count; ++count)
            {
                voiceTestNumberText_[count].text = string.Format("{0}", ((voiceTestNumber_ / number) % 10));
                number *= 10;
            }
        }
        /// <summary>
        /// The first time a chara and number pair is requested, checks its asset file through a
        /// temporary FileDownloader and records the pair; every request then loads and plays the
        /// voice.
        /// </summary>
        private IEnumerator VoicePlayCoroutine()
        {
            if (!loadVoiceIDs_.ContainsKey(voiceTestChara_) || !loadVoiceIDs_[voiceTestChara_].Contains(voiceTestNumber_))
            {
                // コンバートのみ前提のファイルを落とすのでダウンローダをこちらで作る
                if (null == downloaderObj_)
                {
                    downloaderObj_ = new GameObject();
                    downloaderObj_.AddComponent<FileDownloader>();
                }
                // One file name built by FileName.StoryVoiceAsset is checked, and the downloader
                // object is destroyed immediately afterwards.
                FileDownloader script = downloaderObj_.GetComponent<FileDownloader>();
                
                List<string> filelist = new List<string>();
                filelist.Add(FileName.StoryVoiceAsset(voiceTestChara_, voiceTestNumber_));
                yield return StartCoroutine(script.CheckFile(filelist, false));
                Util.DestroyGameObject(downloaderObj_);
                downloaderObj_ = null;

                // Creates the chara's list on first use before recording the number.
                if (!loadVoiceIDs_.ContainsKey(voiceTestChara_))
                {
                    loadVoiceIDs_.Add(voiceTestChara_, new List<int>());
                }
                loadVoiceIDs_[voiceTestChara_].Add(voiceTestNumber_);
            }

            // Loading is awaited before playback starts.
            yield return StartCoroutine(sound_.LoadStoryVoice(voiceTestChara_, voiceTestNumber_));
            sound_.PlayStoryVoice(voiceTestChara_, voiceTestNumber_);
        }
        /// <summary>
        /// Releases every recorded pair and clears the map, so the next visit checks the files
        /// again.
        /// </summary>
        void ReleaseVoiceTest()
        {
            foreach (KeyValuePair<int, List<int>> pair1 in loadVoiceIDs_)
            {
                int chara_id = pair1.Key;
                foreach (int number in pair1.Value)
                {
                    sound_.ReleaseStoryVoice(chara_id, number);
                }
            }
            loadVoiceIDs_.Clear();
        }

        /// <summary>
        /// Hides the main field and the top menu, runs the DebugCharaCheck sub-scene to its end,
        /// releases it, then restores 3D on, 2D off and the top menu.
        /// </summary>
        IEnumerator CharaTestStep()
        {
            mainField_.SetActive3D(false);
            mainField_.SetActive2D(false);
            topManuLayer_.gameObject.SetActive(false);

            {
                // サブシーン生成
                GameObject obj = SubScene.Create(SubScene.Name.DebugCharaCheck);
                DebugCharaCheck script = obj.GetComponent<DebugCharaCheck>();
                subScene_ = script;

                yield return StartCoroutine(subScene_.Drive());
            }
            ReleaseSubScene();

            mainField_.SetActive3D(true);
            mainField_.SetActive2D(false);
            topManuLayer_.gameObject.SetActive(true);
        }

        /// <summary>
        /// Selects the toggle whose index equals the stored category, shows the current id, and
        /// runs ItemGetCoroutine once per press of the get button until back.
        /// </summary>
        IEnumerator ItemGetStep()
        {
            itemGetLayer_.gameObject.SetActive(true);

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = itemGetLayer_.Find("BackButton").GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            for (int num = 0; num < itemGetToggle_.Count; ++num)
            {
                itemGetToggle_[num].isOn = (num == itemGetCategory_);
            }
            UpdateItemGetNumber();

            // Drops any press left over from an earlier visit.
            itemGetPush_ = false;
            while (!backPush)
            {
                if (itemGetPush_)
                {
                    yield return StartCoroutine(ItemGetCoroutine());
                    itemGetPush_ = false;
                }
                yield return null;
            }
            itemGetLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Unlike the story and sound callbacks, value here is the 0-based toggle index, which
        /// equals the ItemCategory value; changing category resets the id to 1.
        /// </summary>
        public void OnItemGetGroup(int value)
        {
            if (itemGetToggle_[value].isOn)
            {
                if (itemGetCategory_ != value)
                {
                    itemGetCategory_ = value;
                    itemGetNumber_ = 1;
                    UpdateItemGetNumber();
                }
            }
        }
        /// <summary>
        /// Adds the step and clamps to 1..99999999, e.g. 3 minus 10 gives 1.
        /// </summary>
        public void OnItemGetPlus(int value)
        {
            itemGetNumber_ += value;
            if (itemGetNumber_ < 1)
            {
                itemGetNumber_ = 1;
            }
            else if (99999999 < itemGetNumber_)
            {
                itemGetNumber_ = 99999999;
            }
            UpdateItemGetNumber();
        }
        bool itemGetPush_ = false;
        /// <summary>
        /// Only raises itemGetPush_; ItemGetStep runs the grant on its next frame.
        /// </summary>
        public void OnItemGet()
        {
            itemGetPush_ = true;
        }
        /// <summary>
        /// Shows the id digits with the ones place forced, then looks the id up in the master of
        /// the current category to preview its name, or blanks the Text when no record exists.
        /// </summary>
        private void UpdateItemGetNumber()
        {
            for (int number = 1, count = 0; count < itemGetNumberText_.Count; ++count)
            {
                if (number <= itemGetNumber_ || count == 0)
                {
                    itemGetNumberText_[count].text = string.Format("{0}", ((itemGetNumber_ / number) % 10));
                }
                else
                {
                    itemGetNumberText_[count].text = string.Empty;
                }
                number *= 10;
            }

            if (itemGetCategory_ == (int)ItemCategory.CARD)
            {
                MCard.One mCard = masterData_.mCard.Get(itemGetNumber_);
                if (mCard != null)
                {
                    itemGetErrorText_.text = mCard.Name();
                }
                else
                {
                    itemGetErrorText_.text = string.Empty;
                }
            }
            else if (itemGetCategory_ == (int)ItemCategory.PLAYER_AVATAR)
            {
                MAvatar.One mAvatar = masterData_.mAvatar.Get(itemGetNumber_);
                if (mAvatar != null)
                {
                    itemGetErrorText_.text = mAvatar.name;
                }
                else
                {
                    itemGetErrorText_.text = string.Empty;
                }
            }
            else
            {
                itemGetErrorText_.text = string.Empty;
            }
        }
        /// <summary>
        /// Grants the selected id: a server request first, then the local grant and a message; ids
        /// missing from master only produce an error text.
        /// </summary>
        private IEnumerator ItemGetCoroutine()
        {
            if (itemGetCategory_ == (int)ItemCategory.CARD)
            {
                MCard.One mData = masterData_.mCard.Get(itemGetNumber_);
                if (mData != null)
                {
                    // DebugGetItem only logs its outcome and returns nothing, so the local grant
                    // below follows whatever the server answered.
                    yield return StartCoroutine(DebugGetItem(3, itemGetNumber_, 1));

                    userData_.GetCard(itemGetNumber_);
                    // Shows the card name and the owned count read back after GetCard.
                    itemGetErrorText_.text = string.Format("{0} を入手しました(x{1})", mData.Name(), userData_.haveCard[itemGetNumber_].count);
                }
                else
                {
                    itemGetErrorText_.text = "存在しない番号です";
                }
            }
            else if (itemGetCategory_ == (int)ItemCategory.PLAYER_AVATAR)
            {
                MAvatar.One mData = masterData_.mAvatar.Get(itemGetNumber_);
                if (mData != null)
                {
                    yield return StartCoroutine(DebugGetItem(4, itemGetNumber_, 1));

                    userData_.GetPlayerAvatar(itemGetNumber_);
                    itemGetErrorText_.text = string.Format("{0} を入手しました", mData.name);
                }
                else
                {
                    itemGetErrorText_.text = "存在しない番号です";
                }
            }
            else
            {
                itemGetErrorText_.text = "不正なカテゴリです";
            }
            yield return null;
        }
        
        /// <summary>
        /// Sends one debug grant and logs one of three outcomes: FAILED when the connection did not
        /// succeed, SUCCESSED when "result" is 0, ERROR otherwise; callers get no result back.
        /// </summary>
        IEnumerator DebugGetItem(int item_type, int item_id, int item_num)
        {
            SvrConnect sc = SvrConnect.DebugGetItem(item_type, item_id, item_num);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG GET ITEM SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG GET ITEM ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG GET ITEM FAILED");
            }
        }
        /// <summary>
        /// Same request-and-log pattern as DebugGetItem, for the bulk grant of add_num to every
        /// item of item_type.
        /// </summary>
        IEnumerator DebugGetItemSum(int item_type, int add_num)
        {
            SvrConnect sc = SvrConnect.DebugGetItemSum(item_type, add_num);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG GET ITEM_SUM SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG GET ITEM_SUM ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG GET ITEM_SUM FAILED");
            }
        }

        /// <summary>
        /// Coin edits change local data at once; after back the whole current money value is sent
        /// with DebugSetMoney, even when nothing changed, then the money display is refreshed.
        /// </summary>
        IEnumerator MoneyEditStep()
        {
            InitMoneyEdit();

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = moneyEditLayer_.Find("BackButton").GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            while (!backPush)
            {
                yield return null;
            }
            
            yield return StartCoroutine(DebugSetMoney(userData_.money));

            mainField_.UpdateMoney();
            moneyEditLayer_.gameObject.SetActive(false);
        }
        /// <summary>
        /// Sets the shared layer's title and rebinds seven +/- button pairs, Plus1Button through
        /// Plus1000000Button, since the diamond editor binds the same buttons to other handlers.
        /// </summary>
        void InitMoneyEdit()
        {
            moneyEditLayer_.gameObject.SetActive(true);
            Text title = moneyEditLayer_.Find("Window/Title").GetComponent<Text>();
            title.text = "お金操作";
            for (int number = 1; number < 10000000; number *= 10)
            {
                Button addButton = moneyEditLayer_.Find(string.Format("Window/Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                // Copies the loop value into a local per pass so each closure keeps its own amount
                // instead of the loop variable's final value.
                int add = number;
                addButton.onClick.AddListener(() => { CreateMoneyEditButton(add); });

                Button subButton = moneyEditLayer_.Find(string.Format("Window/Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateMoneyEditButton(sub); });
            }
            UpdateMoneyEdit();
        }
        /// <summary>
        /// Positive steps call AddMoney; negative steps call SubMoney with the magnitude, e.g. -100
        /// becomes SubMoney(100).
        /// </summary>
        void CreateMoneyEditButton(int value)
        {
            if (0 < value)
            {
                userData_.AddMoney(value);
            }
            else
            {
                userData_.SubMoney(-value);
            }
            UpdateMoneyEdit();
        }
        /// <summary>
        /// Seven digit places, Text1 to Text1000000, ones place forced, e.g. 4030 shows 0, 3, 0 and
        /// 4 with the higher places blank.
        /// </summary>
        void UpdateMoneyEdit()
        {
            int money = userData_.money;
            for (int number = 1; number < 10000000; number *= 10)
            {
                Text text = moneyEditLayer_.Find(string.Format("Window/Money/Text{0}", number)).GetComponent<Text>();
                if (number <= money || number == 1)
                {
                    text.text = ((money / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same request-and-log pattern, sending an absolute money value.
        /// </summary>
        IEnumerator DebugSetMoney(int money)
        {
            SvrConnect sc = SvrConnect.DebugSetMoney(money);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG SET MONEY SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG SET MONEY ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG SET MONEY FAILED");
            }
        }

        /// <summary>
        /// Records userData_.coin before editing, and after back sends only the difference, e.g.
        /// 500 raised to 1500 sends 1000; no request is made when it is unchanged.
        /// </summary>
        IEnumerator DiaEditStep()
        {
            int dia = userData_.coin;
            // Reuses the money layer, so the title and every +/- binding are replaced by diamond
            // versions.
            InitDiaEdit();

            bool backPush = false;
            {
                // 戻るボタン有効化
                Button backButton = moneyEditLayer_.Find("BackButton").GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { backPush = true; });
            }

            while (!backPush)
            {
                yield return null;
            }

            if (dia != userData_.coin)
            {
                yield return StartCoroutine(DebugSetDia(userData_.coin - dia));
            }

            mainField_.UpdateMoney();
            moneyEditLayer_.gameObject.SetActive(false);
        }
        /// <summary>
        /// Same seven +/- button pairs as the coin editor, bound to the diamond handler.
        /// </summary>
        void InitDiaEdit()
        {
            moneyEditLayer_.gameObject.SetActive(true);
            Text title = moneyEditLayer_.Find("Window/Title").GetComponent<Text>();
            title.text = "ダイヤ操作";
            for (int number = 1; number < 10000000; number *= 10)
            {
                Button addButton = moneyEditLayer_.Find(string.Format("Window/Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateDiaEditButton(add); });

                Button subButton = moneyEditLayer_.Find(string.Format("Window/Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateDiaEditButton(sub); });
            }
            UpdateDiaEdit();
        }
        /// <summary>
        /// Positive steps call AddCoin; negative steps call SubCoin with the magnitude.
        /// </summary>
        void CreateDiaEditButton(int value)
        {
            if (0 < value)
            {
                userData_.AddCoin(value);
            }
            else
            {
                userData_.SubCoin(-value);
            }
            UpdateDiaEdit();
        }
        /// <summary>
        /// Same seven digit display as the coin editor, fed from userData_.coin.
        /// </summary>
        void UpdateDiaEdit()
        {
            int dia = userData_.coin;
            for (int number = 1; number < 10000000; number *= 10)
            {
                Text text = moneyEditLayer_.Find(string.Format("Window/Money/Text{0}", number)).GetComponent<Text>();
                if (number <= dia || number == 1)
                {
                    text.text = ((dia / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same request-and-log pattern; the argument is the change computed in DiaEditStep, not a
        /// total.
        /// </summary>
        IEnumerator DebugSetDia(int dia)
        {
            SvrConnect sc = SvrConnect.DebugSetDia(dia);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG SET DIA SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG SET DIA ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG SET DIA FAILED");
            }
        }

        /// <summary>
        /// Button state shared by the player and chara experience editors through ExpButton_; only
        /// BACK changes behaviour.
        /// </summary>
        enum ExpButton
        {
            NONE,
            BACK,
        }

        ExpButton ExpButton_ = ExpButton.NONE;
        /// <summary>
        /// Polls ExpButton_ until BACK, then sends the current level and experience once, refreshes
        /// the UI and hides the layer.
        /// </summary>
        IEnumerator PlayerExpEditStep()
        {
            InitPlayerExpEdit();

            while (true)
            {
                if (ExpButton.NONE != ExpButton_)
                {
                    if (ExpButton_ == ExpButton.BACK)
                    {
                        break;
                    }
                    ExpButton_ = ExpButton.NONE;
                }

                yield return null;
            }

            yield return StartCoroutine(DebugSetPlayerExp());

            mainField_.UpdateUI();
            expEditLayer_.gameObject.SetActive(false);
        }
        /// <summary>
        /// Binds level buttons for steps 1 and 10 and experience buttons for 1 through 10000, shows
        /// the master max level, and clears ExpButton_ last so a BACK from an earlier visit does
        /// not close the editor at once.
        /// </summary>
        void InitPlayerExpEdit()
        {
            expEditLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 100; number *= 10)
            {
                Button addButton = expEditLayer_.Find(string.Format("Window/LvPlus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreatePlayerLvEditButton(add); });

                Button subButton = expEditLayer_.Find(string.Format("Window/LvMinus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreatePlayerLvEditButton(sub); });
            }
            for (int number = 1; number < 100000; number *= 10)
            {
                Button addButton = expEditLayer_.Find(string.Format("Window/Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreatePlayerExpEditButton(add); });

                Button subButton = expEditLayer_.Find(string.Format("Window/Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreatePlayerExpEditButton(sub); });
            }
            Text maxLvText = expEditLayer_.Find("Window/Lv/MaxText").GetComponent<Text>();
            maxLvText.text = string.Format("/{0}", masterData_.mExp.maxLv);

            Button backButton = expEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { ExpButton_ = ExpButton.BACK; });

            UpdatePlayerExpEdit();

            ExpButton_ = ExpButton.NONE;
        }
        /// <summary>
        /// Sets the new level through DebugSetPlayerLv, then feeds the current experience back
        /// through DebugSetPlayerExp after the level change, and redraws.
        /// </summary>
        void CreatePlayerLvEditButton(int lv)
        {
            userData_.DebugSetPlayerLv(userData_.playerLv + lv);
            userData_.DebugSetPlayerExp(userData_.playerExp);
            UpdatePlayerExpEdit();
        }
        /// <summary>
        /// Adds the step to the current experience through DebugSetPlayerExp; no bounds are applied
        /// in this method.
        /// </summary>
        void CreatePlayerExpEditButton(int exp)
        {
            userData_.DebugSetPlayerExp(userData_.playerExp + exp);
            UpdatePlayerExpEdit();
        }
        /// <summary>
        /// Two level places and five experience places, each with the ones place forced, followed
        /// by "/" and PlayerNextFullExp.
        /// </summary>
        void UpdatePlayerExpEdit()
        {
            int lv = userData_.playerLv;
            for (int number = 1; number < 100; number *= 10)
            {
                Text text = expEditLayer_.Find(string.Format("Window/Lv/Text{0}", number)).GetComponent<Text>();
                if (number <= lv || number == 1)
                {
                    text.text = ((lv / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }

            int exp = userData_.playerExp;
            for (int number = 1; number < 100000; number *= 10)
            {
                Text text = expEditLayer_.Find(string.Format("Window/Exp/Text{0}", number)).GetComponent<Text>();
                if (number <= exp || number == 1)
                {
                    text.text = ((exp / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }

            Text fullText = expEditLayer_.Find("Window/Exp/MaxText").GetComponent<Text>();
            fullText.text = string.Format("/{0}", userData_.PlayerNextFullExp());
        }

        /// <summary>
        /// Sends the current level and experience together as absolute values.
        /// </summary>
        IEnumerator DebugSetPlayerExp()
        {
            SvrConnect sc = SvrConnect.DebugSetPlayerExp(userData_.playerLv, userData_.playerExp);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG SET PLAYER EXP SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG SET PLAYER EXP ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG SET PLAYER EXP FAILED");
            }
        }

        /// <summary>
        /// Same BACK polling as the player editor; on exit sends the whole captureTarget
        /// collection, then refreshes the UI.
        /// </summary>
        IEnumerator CharaExpEditStep()
        {
            InitCharaExpEdit();

            while (true)
            {
                if (ExpButton.NONE != ExpButton_)
                {
                    if (ExpButton_ == ExpButton.BACK)
                    {
                        break;
                    }
                    ExpButton_ = ExpButton.NONE;
                }

                yield return null;
            }

            yield return StartCoroutine(DebugSetCharaExp());

            mainField_.UpdateUI();
            charaExpEditLayer_.gameObject.SetActive(false);
        }
        /// <summary>
        /// The chara loop runs once (only step 1), the level loop for 1 and 10, the experience loop
        /// for 1 through 10000.
        /// </summary>
        void InitCharaExpEdit()
        {
            charaExpEditLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 10; number *= 10)
            {
                Button addButton = charaExpEditLayer_.Find(string.Format("Window/CharaPlus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateCharaIDEditButton(add); });

                Button subButton = charaExpEditLayer_.Find(string.Format("Window/CharaMinus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateCharaIDEditButton(sub); });
            }
            for (int number = 1; number < 100; number *= 10)
            {
                Button addButton = charaExpEditLayer_.Find(string.Format("Window/LvPlus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateCharaLvEditButton(add); });

                Button subButton = charaExpEditLayer_.Find(string.Format("Window/LvMinus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateCharaLvEditButton(sub); });
            }
            for (int number = 1; number < 100000; number *= 10)
            {
                Button addButton = charaExpEditLayer_.Find(string.Format("Window/Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateCharaExpEditButton(add); });

                Button subButton = charaExpEditLayer_.Find(string.Format("Window/Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateCharaExpEditButton(sub); });
            }
            Text maxLvText = charaExpEditLayer_.Find("Window/Lv/MaxText").GetComponent<Text>();
            maxLvText.text = string.Format("/{0}", masterData_.mCharaExp.maxLv);

            Button backButton = charaExpEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { ExpButton_ = ExpButton.BACK; });

            UpdateCharaExpEdit();

            // Cleared last so a BACK left from the player editor, which shares this field, cannot
            // close this editor on entry.
            ExpButton_ = ExpButton.NONE;
        }
        /// <summary>
        /// Selected character, kept between visits and passed through Util.Range with bounds 1 and
        /// 3 on each change.
        /// </summary>
        int exp_edit_chara_id = 1;
        void CreateCharaIDEditButton(int chara_id)
        {
            exp_edit_chara_id = Util.Range(exp_edit_chara_id + chara_id, 1, 3);
            UpdateCharaExpEdit();
        }
        /// <summary>
        /// Does nothing when the selected character has no captureTarget entry; otherwise sets the
        /// level and then re-applies the current experience after it.
        /// </summary>
        void CreateCharaLvEditButton(int lv)
        {
            if (userData_.captureTarget.ContainsKey(exp_edit_chara_id))
            {
                CaptureTarget target = userData_.captureTarget[exp_edit_chara_id];
                target.DebugSetLv(target.lv + lv);
                target.DebugSetExp(target.exp);
                UpdateCharaExpEdit();
            }
        }
        /// <summary>
        /// Adds the step to the entry's experience through DebugSetExp; characters without an entry
        /// are skipped.
        /// </summary>
        void CreateCharaExpEditButton(int exp)
        {
            if (userData_.captureTarget.ContainsKey(exp_edit_chara_id))
            {
                CaptureTarget target = userData_.captureTarget[exp_edit_chara_id];
                target.DebugSetExp(target.exp + exp);
                UpdateCharaExpEdit();
            }
        }
        /// <summary>
        /// Falls back to level 1, experience 0 and full 0 when the selected character has no entry,
        /// so the display still fills.
        /// </summary>
        void UpdateCharaExpEdit()
        {
            int lv = 1;
            int exp = 0;
            int full = 0;
            if (userData_.captureTarget.ContainsKey(exp_edit_chara_id))
            {
                CaptureTarget target = userData_.captureTarget[exp_edit_chara_id];
                lv = target.lv;
                exp = target.exp;
                full = target.nextFullExp;
            }

            for (int number = 1; number < 10; number *= 10)
            {
                Text text = charaExpEditLayer_.Find(string.Format("Window/Chara/Text{0}", number)).GetComponent<Text>();
                if (number <= lv || number == 1)
                {
                    text.text = ((exp_edit_chara_id / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
            for (int number = 1; number < 100; number *= 10)
            {
                Text text = charaExpEditLayer_.Find(string.Format("Window/Lv/Text{0}", number)).GetComponent<Text>();
                if (number <= lv || number == 1)
                {
                    text.text = ((lv / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }

            // Five experience places with the ones place forced, then "/" and the entry's
            // nextFullExp, or 0 without an entry.
            for (int number = 1; number < 100000; number *= 10)
            {
                Text text = charaExpEditLayer_.Find(string.Format("Window/Exp/Text{0}", number)).GetComponent<Text>();
                if (number <= exp || number == 1)
                {
                    text.text = ((exp / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }

            Text fullText = charaExpEditLayer_.Find("Window/Exp/MaxText").GetComponent<Text>();
            fullText.text = string.Format("/{0}", full);
        }

        /// <summary>
        /// Sends the whole captureTarget collection in one request, covering every character edited
        /// during the visit.
        /// </summary>
        IEnumerator DebugSetCharaExp()
        {
            SvrConnect sc = SvrConnect.DebugSetCharaExp(userData_.captureTarget);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG SET CHARA EXP SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG SET CHARA EXP ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG SET CHARA EXP FAILED");
            }
        }

        /// <summary>
        /// The local gauge gets +9999 and the UI refreshes only when the server answered result 0,
        /// unlike the item grants, which apply locally either way.
        /// </summary>
        IEnumerator DebugDanceCoolDownStep()
        {
            SvrConnect sc = SvrConnect.DebugDanceCoolDown();
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG DANCE COOL DOWN SUCCESSED");
                    userData_.AddSkillDanceGauge(9999);
                    mainField_.UpdateUI();
                }
                else
                {
                    Util.Tr("DEBUG DANCE COOL DOWN ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG DANCE COOL DOWN FAILED");
            }
        }

        /// <summary>
        /// Scroll list shared by the six FoodEdit-layer editors; each Init creates a new one and
        /// ReleaseEditScroll releases it.
        /// </summary>
        SavingScrollObject editScrollObj_ = null;
        /// <summary>
        /// Row prefab assigned in the inspector and instantiated by every FoodEdit-layer editor,
        /// including interiors, jewels and consumables.
        /// </summary>
        [SerializeField]
        GameObject foodListOne;
        /// <summary>
        /// Master ids in display order, one per data row; Init methods append to it, so
        /// ReleaseEditScroll must run before the next editor starts.
        /// </summary>
        List<int> editScrollItemList_ = new List<int>();
        /// <summary>
        /// Pooled row objects, indexed by the pool index passed to the row callbacks.
        /// </summary>
        List<GameObject> editScrollObjList_ = new List<GameObject>();
        enum FoodMatEditButton
        {
            NONE, BACK,
        }
        /// <summary>
        /// Releases the scroll object and empties both lists; every FoodEdit-layer step calls it on
        /// exit.
        /// </summary>
        void ReleaseEditScroll()
        {
            editScrollObj_.Release();
            editScrollItemList_.Clear();
            editScrollObjList_.Clear();
        }

        /// <summary>
        /// BACK is written both by the layer's back button and by the dialog root, so its meaning
        /// depends on whether the dialog is open.
        /// </summary>
        FoodMatEditButton foodMatEditButton_ = FoodMatEditButton.NONE;
        int food_mat_id_;
        /// <summary>
        /// Count recorded when the dialog opened, compared on close to decide whether to send an
        /// update.
        /// </summary>
        int food_mat_num_back_;

        /// <summary>
        /// BACK with the dialog open closes the dialog, first sending the new absolute count when
        /// it differs from the count at opening; BACK with it closed leaves the editor.
        /// </summary>
        IEnumerator FoodMatEditStep()
        {
            InitFoodMatEdit();

            while (true)
            {
                if (FoodMatEditButton.NONE != foodMatEditButton_)
                {
                    if (foodMatEditButton_ == FoodMatEditButton.BACK)
                    {
                        if (foodEditDialogLayer_.gameObject.activeSelf)
                        {
                            int food_mat_num = userData_.HaveFoodMaterialNum(food_mat_id_);
                            if (food_mat_num_back_ != food_mat_num)
                            {
                                yield return StartCoroutine(DebugGetItem(7, food_mat_id_, food_mat_num));
                            }
                            foodEditDialogLayer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    foodMatEditButton_ = FoodMatEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lists every master food material sorted by id ascending, using ten pooled rows.
        /// </summary>
        void InitFoodMatEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            var dict = masterData_.mFoodMaterial.dict;
            var sort = new List<KeyValuePair<int, MFoodMaterial.One>>(dict);
            var sorted = sort.OrderBy(s => s.Key);
            foreach (KeyValuePair<int, MFoodMaterial.One> pair in sorted)
            {
                editScrollItemList_.Add(pair.Key);
            }

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 10; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateFoodMatScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(editScrollItemList_.Count);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { foodMatEditButton_ = FoodMatEditButton.BACK; });
            foodMatEditButton_ = FoodMatEditButton.NONE;
        }

        /// <summary>
        /// Fills one pooled row: id, master name, owned count and an icon, and binds the row's
        /// click to open the count dialog for that id.
        /// </summary>
        void UpdateFoodMatScrollButton(int index, int count)
        {
            GameObject obj = editScrollObjList_[index];
            int foodMatID = editScrollItemList_[count];
            MFoodMaterial.One foodMat = masterData_.mFoodMaterial.Get(foodMatID);

            {
                // ボタンアクション登録
                Button button = obj.GetComponent<Button>();
                CreateFoodMatEditButton(button, foodMatID);
            }
            {
                // アイコン書き換え
                RawImage icon = obj.transform.Find("Image").GetComponent<RawImage>();
                // Uses GetFoodAfterIcon's texture, while the food editors use GetFoodIcon
                // directly.
                icon.texture = mainField_.GetFoodAfterIcon(foodMatID).texture;
            }
            {
                // テキスト書き換え
                Text idText = obj.transform.Find("ID").GetComponent<Text>();
                idText.text = foodMatID.ToString();
            }
            {
                // テキスト書き換え
                Text nameText = obj.transform.Find("Name").GetComponent<Text>();
                nameText.text = foodMat.name;
            }
            {
                // テキスト書き換え
                Text numText = obj.transform.Find("Num").GetComponent<Text>();
                numText.text = userData_.HaveFoodMaterialNum(foodMatID).ToString();
            }
        }
        /// <summary>
        /// The lambda captures the id, so clicking sets food_mat_id_ and then builds the dialog for
        /// it.
        /// </summary>
        void CreateFoodMatEditButton(Button button, int food_id)
        {
            button.onClick.AddListener(() =>
            {
                food_mat_id_ = food_id;
                InitFoodMatEditDialog();
            });
        }

        /// <summary>
        /// Rebinds +/- buttons for steps 1, 10 and 100, makes the dialog root itself the back
        /// button, shows the name and count, and records the count as the baseline.
        /// </summary>
        void InitFoodMatEditDialog()
        {
            foodEditDialogLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 1000; number *= 10)
            {
                Button addButton = foodEditDialogLayer_.Find(string.Format("Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateFoodMatEditNumButton(add); });

                Button subButton = foodEditDialogLayer_.Find(string.Format("Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateFoodMatEditNumButton(sub); });
            }
            {
                // 戻る
                Button backButton = foodEditDialogLayer_.GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { foodMatEditButton_ = FoodMatEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text nameText = foodEditDialogLayer_.Find("Name").GetComponent<Text>();
                nameText.text = masterData_.mFoodMaterial.Get(food_mat_id_).name;
            }
            UpdateFoodMatEditNum();
            food_mat_num_back_ = userData_.HaveFoodMaterialNum(food_mat_id_);
        }
        /// <summary>
        /// Positive steps call GetFoodMaterial; negative steps call DropFoodMaterial with the
        /// magnitude and false.
        /// </summary>
        void CreateFoodMatEditNumButton(int num)
        {
            if (0 < num)
            {
                userData_.GetFoodMaterial(food_mat_id_, num);
            }
            else
            {
                userData_.DropFoodMaterial(food_mat_id_, -num, false);
            }
            UpdateFoodMatEditNum();
        }
        /// <summary>
        /// Three digit places with the ones place forced, e.g. 7 shows 7 with the upper two places
        /// blank.
        /// </summary>
        void UpdateFoodMatEditNum()
        {
            int num = userData_.HaveFoodMaterialNum(food_mat_id_);
            for (int number = 1; number < 1000; number *= 10)
            {
                Text text = foodEditDialogLayer_.Find(string.Format("Num/Text{0}", number)).GetComponent<Text>();
                if (number <= num || number == 1)
                {
                    text.text = ((num / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        enum FoodEditButton
        {
            NONE, BACK,
        }
        /// <summary>
        /// Action state for the food editor; same BACK rules as the food-material editor.
        /// </summary>
        FoodEditButton foodEditButton_ = FoodEditButton.NONE;
        int food_id_;
        int food_num_back_;

        /// <summary>
        /// Same dialog flow as the food-material editor, sending the new absolute food count with
        /// DebugGetItem on dialog close when it changed.
        /// </summary>
        IEnumerator FoodEditStep()
        {
            InitFoodEdit();

            while (true)
            {
                if (FoodEditButton.NONE != foodEditButton_)
                {
                    if (foodEditButton_ == FoodEditButton.BACK)
                    {
                        if (foodEditDialogLayer_.gameObject.activeSelf)
                        {
                            int food_num = userData_.HaveFoodNum(food_id_);
                            if (food_num_back_ != food_num)
                            {
                                yield return StartCoroutine(DebugGetItem(6, food_id_, food_num));
                            }
                            foodEditDialogLayer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    foodEditButton_ = FoodEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lists every master food sorted by id ascending, using ten pooled rows.
        /// </summary>
        void InitFoodEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            var dict = masterData_.mFood.dict;
            var sort = new List<KeyValuePair<int, MFood.One>>(dict);
            var sorted = sort.OrderBy(s => s.Key);
            foreach (KeyValuePair<int, MFood.One> pair in sorted)
            {
                editScrollItemList_.Add(pair.Key);
            }

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 10; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateFoodScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(editScrollItemList_.Count);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { foodEditButton_ = FoodEditButton.BACK; });
            foodEditButton_ = FoodEditButton.NONE;
        }

        /// <summary>
        /// Same row layout as the food-material list, with GetFoodIcon, food.Name() and the owned
        /// food count.
        /// </summary>
        void UpdateFoodScrollButton(int index, int count)
        {
            GameObject obj = editScrollObjList_[index];
            int foodID = editScrollItemList_[count];
            MFood.One food = masterData_.mFood.Get(foodID);

            {
                // ボタンアクション登録
                Button button = obj.GetComponent<Button>();
                CreateFoodEditButton(button, foodID);
            }
            {
                // アイコン書き換え
                RawImage icon = obj.transform.Find("Image").GetComponent<RawImage>();
                icon.texture = mainField_.GetFoodIcon(foodID);
            }
            {
                // テキスト書き換え
                Text idText = obj.transform.Find("ID").GetComponent<Text>();
                idText.text = foodID.ToString();
            }
            {
                // テキスト書き換え
                Text nameText = obj.transform.Find("Name").GetComponent<Text>();
                nameText.text = food.Name();
            }
            {
                // テキスト書き換え
                Text numText = obj.transform.Find("Num").GetComponent<Text>();
                numText.text = userData_.HaveFoodNum(foodID).ToString();
            }
        }
        void CreateFoodEditButton(Button button, int food_id)
        {
            button.onClick.AddListener(() =>
            {
                food_id_ = food_id;
                InitFoodEditDialog();
            });
        }

        /// <summary>
        /// Same dialog wiring as the food-material dialog, bound to the food handlers, with the
        /// baseline count recorded last.
        /// </summary>
        void InitFoodEditDialog()
        {
            foodEditDialogLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 1000; number *= 10)
            {
                Button addButton = foodEditDialogLayer_.Find(string.Format("Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateFoodEditNumButton(add); });

                Button subButton = foodEditDialogLayer_.Find(string.Format("Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateFoodEditNumButton(sub); });
            }
            {
                // 戻る
                Button backButton = foodEditDialogLayer_.GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { foodEditButton_ = FoodEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text nameText = foodEditDialogLayer_.Find("Name").GetComponent<Text>();
                nameText.text = masterData_.mFood.Get(food_id_).Name();
            }
            UpdateFoodEditNum();
            food_num_back_ = userData_.HaveFoodNum(food_id_);
        }
        /// <summary>
        /// Positive steps call GetFood; negative steps call DropFood with the magnitude and false.
        /// </summary>
        void CreateFoodEditNumButton(int num)
        {
            if (0 < num)
            {
                userData_.GetFood(food_id_, num);
            }
            else
            {
                userData_.DropFood(food_id_, -num, false);
            }
            UpdateFoodEditNum();
        }
        void UpdateFoodEditNum()
        {
            int num = userData_.HaveFoodNum(food_id_);
            for (int number = 1; number < 1000; number *= 10)
            {
                Text text = foodEditDialogLayer_.Find(string.Format("Num/Text{0}", number)).GetComponent<Text>();
                if (number <= num || number == 1)
                {
                    text.text = ((num / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        enum FoodCreateEditButton
        {
            NONE, BACK,
        }
        /// <summary>
        /// Action state for the cooking-count editor, which works on Dialog2 rather than Dialog.
        /// </summary>
        FoodCreateEditButton foodCreateEditButton_ = FoodCreateEditButton.NONE;
        int food_create_back_;

        /// <summary>
        /// Same flow, but BACK checks Dialog2, and a changed cooking count is sent with
        /// DebugFoodCreateCount.
        /// </summary>
        IEnumerator FoodCreateEditStep()
        {
            InitFoodCreateEdit();

            while (true)
            {
                if (FoodCreateEditButton.NONE != foodCreateEditButton_)
                {
                    if (foodCreateEditButton_ == FoodCreateEditButton.BACK)
                    {
                        if (foodEditDialog2Layer_.gameObject.activeSelf)
                        {
                            int create_cnt = userData_.FoodCreateCount(food_id_);
                            if (food_create_back_ != create_cnt)
                            {
                                yield return StartCoroutine(DebugFoodCreateCount(food_id_, create_cnt));
                            }
                            foodEditDialog2Layer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    foodCreateEditButton_ = FoodCreateEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lists every master food sorted by id ascending, like the food editor, but rows show
        /// cooking counts.
        /// </summary>
        void InitFoodCreateEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            var _dict = masterData_.mFood.dict;
            var _sort = new List<KeyValuePair<int, MFood.One>>(_dict);
            var _sorted = _sort.OrderBy(s => s.Key);
            foreach (KeyValuePair<int, MFood.One> _pair in _sorted)
            {
                editScrollItemList_.Add(_pair.Key);
            }

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 10; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateFoodCreateScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(editScrollItemList_.Count);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { foodCreateEditButton_ = FoodCreateEditButton.BACK; });
            foodCreateEditButton_ = FoodCreateEditButton.NONE;
        }

        /// <summary>
        /// The Num column shows FoodCreateCount rather than the owned quantity.
        /// </summary>
        void UpdateFoodCreateScrollButton(int index, int count)
        {
            GameObject _obj = editScrollObjList_[index];
            int _foodID = editScrollItemList_[count];
            MFood.One _food = masterData_.mFood.Get(_foodID);

            {
                // ボタンアクション登録
                Button _button = _obj.GetComponent<Button>();
                CreateFoodCreateEditButton(_button, _foodID);
            }
            {
                // アイコン書き換え
                RawImage _icon = _obj.transform.Find("Image").GetComponent<RawImage>();
                _icon.texture = mainField_.GetFoodIcon(_foodID);
            }
            {
                // テキスト書き換え
                Text _idText = _obj.transform.Find("ID").GetComponent<Text>();
                _idText.text = _foodID.ToString();
            }
            {
                // テキスト書き換え
                Text _nameText = _obj.transform.Find("Name").GetComponent<Text>();
                _nameText.text = _food.Name();
            }
            {
                // テキスト書き換え
                Text _numText = _obj.transform.Find("Num").GetComponent<Text>();
                _numText.text = userData_.FoodCreateCount(_foodID).ToString();
            }
        }
        void CreateFoodCreateEditButton(Button button, int food_id)
        {
            button.onClick.AddListener(() =>
            {
                // Shares food_id_ with the food editor; only one editor is open at a time, so they
                // do not conflict.
                food_id_ = food_id;
                InitFoodCreateEditDialog();
            });
        }

        /// <summary>
        /// Dialog2 version of the count dialog, with the baseline cooking count recorded last.
        /// </summary>
        void InitFoodCreateEditDialog()
        {
            foodEditDialog2Layer_.gameObject.SetActive(true);
            for (int _number = 1; _number < 1000; _number *= 10)
            {
                Button _addButton = foodEditDialog2Layer_.Find(string.Format("Plus{0}Button", _number)).GetComponent<Button>();
                _addButton.onClick.RemoveAllListeners();
                int _add = _number;
                _addButton.onClick.AddListener(() => { CreateFoodCreateEditNumButton(_add); });

                Button _subButton = foodEditDialog2Layer_.Find(string.Format("Minus{0}Button", _number)).GetComponent<Button>();
                _subButton.onClick.RemoveAllListeners();
                int _sub = -_number;
                _subButton.onClick.AddListener(() => { CreateFoodCreateEditNumButton(_sub); });
            }
            {
                // 戻る
                Button _backButton = foodEditDialog2Layer_.GetComponent<Button>();
                _backButton.onClick.RemoveAllListeners();
                _backButton.onClick.AddListener(() => { foodCreateEditButton_ = FoodCreateEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text _nameText = foodEditDialog2Layer_.Find("Name").GetComponent<Text>();
                _nameText.text = masterData_.mFood.Get(food_id_).Name();
            }
            UpdateFoodCreateEditNum();
            food_create_back_ = userData_.FoodCreateCount(food_id_);
        }
        /// <summary>
        /// Adds the step and floors at 0 before SetFoodCreateCount, e.g. 5 minus 10 stores 0.
        /// </summary>
        void CreateFoodCreateEditNumButton(int num)
        {
            int _num = userData_.FoodCreateCount(food_id_);
            _num += num;
            if (_num < 0)
            {
                _num = 0;
            }
            userData_.SetFoodCreateCount(food_id_, _num);
            UpdateFoodCreateEditNum();
        }
        /// <summary>
        /// Three digit places for the count plus a star label from FoodLv, which is re-read after
        /// every change.
        /// </summary>
        void UpdateFoodCreateEditNum()
        {
            int _num = userData_.FoodCreateCount(food_id_);
            for (int _number = 1; _number < 1000; _number *= 10)
            {
                Text _text = foodEditDialog2Layer_.Find(string.Format("Num/Text{0}", _number)).GetComponent<Text>();
                if (_number <= _num || _number == 1)
                {
                    _text.text = ((_num / _number) % 10).ToString();
                }
                else
                {
                    _text.text = string.Empty;
                }
            }

            Text _lvText = foodEditDialog2Layer_.Find("Lv").GetComponent<Text>();
            _lvText.text = string.Format("☆{0}", userData_.FoodLv(food_id_));
        }

        /// <summary>
        /// Same request-and-log pattern, sending the food id and its absolute cooking count.
        /// </summary>
        IEnumerator DebugFoodCreateCount(int item_id, int item_num)
        {
            SvrConnect sc = SvrConnect.DebugFoodCreateCount(item_id, item_num);
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG FOOD CREATE COUNT SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG FOOD CREATE COUNT ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG FOOD CREATE COUNT FAILED");
            }
        }

        /// <summary>
        /// Category values 0 and 1 also serve as indexes into itemGetToggle_.
        /// </summary>
        private static class ItemCategory
        {
            public static readonly int CARD = 0;
            static public readonly int PLAYER_AVATAR = 1;
        }

        enum InteriorEditButton
        {
            NONE, BACK,
        }
        /// <summary>
        /// Action state for the interior editor; same BACK rules as the other Dialog editors.
        /// </summary>
        InteriorEditButton interiorEditButton_ = InteriorEditButton.NONE;
        int interior_id_;
        int interior_back_;
        /// <summary>
        /// Icons keyed by model id, fetched once per visit; on exit each is released with count 1.
        /// </summary>
        Dictionary<int, Texture> interiorTextures_ = new Dictionary<int, Texture>();

        /// <summary>
        /// Same dialog flow, sending the new owned count with DebugGetItem when it changed; on exit
        /// releases the list first and then every icon it fetched.
        /// </summary>
        IEnumerator InteriorEditStep()
        {
            InitInteriorEdit();

            while (true)
            {
                if (InteriorEditButton.NONE != interiorEditButton_)
                {
                    if (interiorEditButton_ == InteriorEditButton.BACK)
                    {
                        if (foodEditDialogLayer_.gameObject.activeSelf)
                        {
                            int _count = userData_.haveInterior.Count(interior_id_);
                            if (interior_back_ != _count)
                            {
                                yield return StartCoroutine(DebugGetItem(5, interior_id_, _count));
                            }
                            foodEditDialogLayer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    interiorEditButton_ = InteriorEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();
            foreach (KeyValuePair<int, Texture> _pair in interiorTextures_)
            {
                materialData_.ReleaseInteriorIcon(_pair.Key, 1);
            }
            interiorTextures_.Clear();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lists every master interior sorted by id ascending, using ten pooled rows.
        /// </summary>
        void InitInteriorEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            var _dict = masterData_.mInterior.dict;
            var _sort = new List<KeyValuePair<int, MInterior.One>>(_dict);
            var _sorted = _sort.OrderBy(s => s.Key);
            foreach (KeyValuePair<int, MInterior.One> _pair in _sorted)
            {
                editScrollItemList_.Add(_pair.Key);
            }

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 10; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateInteriorScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(editScrollItemList_.Count);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { interiorEditButton_ = InteriorEditButton.BACK; });
            interiorEditButton_ = InteriorEditButton.NONE;
        }

        /// <summary>
        /// Fills one interior row; interiors that share a model_id share one cached icon texture.
        /// </summary>
        void UpdateInteriorScrollButton(int index, int count)
        {
            GameObject obj = editScrollObjList_[index];
            int interiorID = editScrollItemList_[count];
            MInterior.One interior = masterData_.mInterior.Get(interiorID);
            int model_id = interior.model_id;

            {
                // ボタンアクション登録
                Button button = obj.GetComponent<Button>();
                CreateInteriorEditButton(button, interiorID);
            }
            {
                // アイコン書き換え
                RawImage icon = obj.transform.Find("Image").GetComponent<RawImage>();
                if (!interiorTextures_.ContainsKey(model_id))
                {
                    interiorTextures_[model_id] = materialData_.GetInteriorIcon(model_id);
                }
                icon.texture = interiorTextures_[model_id];
            }
            {
                // テキスト書き換え
                Text idText = obj.transform.Find("ID").GetComponent<Text>();
                idText.text = interiorID.ToString();
            }
            {
                // テキスト書き換え
                Text nameText = obj.transform.Find("Name").GetComponent<Text>();
                nameText.text = interior.Name();
            }
            {
                // テキスト書き換え
                Text numText = obj.transform.Find("Num").GetComponent<Text>();
                int haveCount = userData_.haveInterior.Count(interiorID);
                int putCount = userData_.haveInterior.Stock(interiorID);
                // Shows Count, then Count minus Stock, e.g. Count 5 and Stock 2 show "5/3".
                numText.text = string.Format("{0}/{1}", haveCount, haveCount - putCount);
            }
        }
        void CreateInteriorEditButton(Button button, int interior_id)
        {
            button.onClick.AddListener(() =>
            {
                interior_id_ = interior_id;
                InitInteriorEditDialog();
            });
        }

        /// <summary>
        /// Same dialog wiring as the other Dialog editors, using the interior name and owned count.
        /// </summary>
        void InitInteriorEditDialog()
        {
            foodEditDialogLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 1000; number *= 10)
            {
                Button addButton = foodEditDialogLayer_.Find(string.Format("Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateInteriorEditNumButton(add); });

                Button subButton = foodEditDialogLayer_.Find(string.Format("Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateInteriorEditNumButton(sub); });
            }
            {
                // 戻る
                Button backButton = foodEditDialogLayer_.GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { interiorEditButton_ = InteriorEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text nameText = foodEditDialogLayer_.Find("Name").GetComponent<Text>();
                nameText.text = masterData_.mInterior.Get(interior_id_).Name();
            }
            UpdateInteriorEditNum();
            interior_back_ = userData_.haveInterior.Count(interior_id_);
        }
        /// <summary>
        /// Positive steps call haveInterior.Add, negative steps call Drop with the magnitude; 0
        /// changes nothing.
        /// </summary>
        void CreateInteriorEditNumButton(int num)
        {
            if (0 < num)
            {
                userData_.haveInterior.Add(interior_id_, num, false);
            }
            else if (num < 0)
            {
                userData_.haveInterior.Drop(interior_id_, -num);
            }
            UpdateInteriorEditNum();
        }
        void UpdateInteriorEditNum()
        {
            int num = userData_.haveInterior.Count(interior_id_);
            for (int number = 1; number < 1000; number *= 10)
            {
                Text text = foodEditDialogLayer_.Find(string.Format("Num/Text{0}", number)).GetComponent<Text>();
                if (number <= num || number == 1)
                {
                    text.text = ((num / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        enum JewelEditButton
        {
            NONE, BACK,
        }
        JewelEditButton jewelEditButton_ = JewelEditButton.NONE;
        /// <summary>
        /// Jewel size 1..3, derived from a row index; it indexes jewelSizeName after subtracting
        /// one.
        /// </summary>
        int jewel_size_;
        /// <summary>
        /// Labels for sizes 1, 2 and 3, in that order.
        /// </summary>
        string[] jewelSizeName = { "小", "中", "大" };
        int jewel_back_;
        /// <summary>
        /// Icons keyed by icon id, fetched once per visit and released with count 1 on exit.
        /// </summary>
        Dictionary<int, Texture> jewelTextures_ = new Dictionary<int, Texture>();

        /// <summary>
        /// Same dialog flow, but a changed count is sent with DebugJewelCount, which takes no
        /// arguments.
        /// </summary>
        IEnumerator JewelEditStep()
        {
            InitJewelEdit();

            while (true)
            {
                if (JewelEditButton.NONE != jewelEditButton_)
                {
                    if (jewelEditButton_ == JewelEditButton.BACK)
                    {
                        if (foodEditDialogLayer_.gameObject.activeSelf)
                        {
                            int _count = userData_.haveJewel.JewelNum(jewel_size_);
                            if (jewel_back_ != _count)
                            {
                                yield return StartCoroutine(DebugJewelCount());
                            }
                            foodEditDialogLayer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    jewelEditButton_ = JewelEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();
            foreach (KeyValuePair<int, Texture> _pair in jewelTextures_)
            {
                materialData_.ReleaseCommonIcon(_pair.Key, 1);
            }
            jewelTextures_.Clear();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// No id list is built; three data rows are committed and the row callback derives the
        /// jewel size from the row number.
        /// </summary>
        void InitJewelEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 9; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateJewelScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(3);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { jewelEditButton_ = JewelEditButton.BACK; });
            jewelEditButton_ = JewelEditButton.NONE;
        }

        void UpdateJewelScrollButton(int index, int count)
        {
            GameObject obj = editScrollObjList_[index];
            {
                // ボタンアクション登録
                Button button = obj.GetComponent<Button>();
                CreateJewelEditButton(button, count);
            }

            // count % 3 + 1 maps rows 0, 1 and 2 to jewel sizes 1, 2 and 3.
            int jewel_id = count % 3 + 1;
            int icon_id = masterData_.mUtility.GetJewelIcon(jewel_id);
            {
                // アイコン書き換え
                RawImage icon = obj.transform.Find("Image").GetComponent<RawImage>();
                if (!jewelTextures_.ContainsKey(icon_id))
                {
                    jewelTextures_[icon_id] = materialData_.GetCommonIcon(icon_id);
                }
                icon.texture = jewelTextures_[icon_id];
            }
            {
                // テキスト書き換え
                Text idText = obj.transform.Find("ID").GetComponent<Text>();
                idText.text = string.Empty;
            }
            {
                // テキスト書き換え
                Text nameText = obj.transform.Find("Name").GetComponent<Text>();
                // Name is the master jewel unit text followed by the size label in parentheses.
                nameText.text = string.Format("{0}({1})", masterData_.mUtility.jewel_unit_text, jewelSizeName[jewel_id - 1]);
            }
            {
                // テキスト書き換え
                Text numText = obj.transform.Find("Num").GetComponent<Text>();
                numText.text = userData_.haveJewel.JewelNum(jewel_id).ToString();
            }
        }
        void CreateJewelEditButton(Button button, int index)
        {
            button.onClick.AddListener(() =>
            {
                // Same count % 3 + 1 mapping as UpdateJewelScrollButton, so the dialog opens on
                // the size shown in that row.
                jewel_size_ = index % 3 + 1;
                InitJewelEditDialog();
            });
        }

        void InitJewelEditDialog()
        {
            foodEditDialogLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 1000; number *= 10)
            {
                Button addButton = foodEditDialogLayer_.Find(string.Format("Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateJewelEditNumButton(add); });

                Button subButton = foodEditDialogLayer_.Find(string.Format("Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateJewelEditNumButton(sub); });
            }
            {
                // 戻る
                Button backButton = foodEditDialogLayer_.GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { jewelEditButton_ = JewelEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text nameText = foodEditDialogLayer_.Find("Name").GetComponent<Text>();
                nameText.text = string.Format("{0}({1})", masterData_.mUtility.jewel_unit_text, jewelSizeName[jewel_size_ - 1]);
            }
            UpdateJewelEditNum();
            jewel_back_ = userData_.haveJewel.JewelNum(jewel_size_);
        }
        /// <summary>
        /// Positive steps call AddJewel, negative steps call SubJewel with the magnitude; 0 changes
        /// nothing.
        /// </summary>
        void CreateJewelEditNumButton(int num)
        {
            if (0 < num)
            {
                userData_.haveJewel.AddJewel(jewel_size_, num);
            }
            else if (num < 0)
            {
                userData_.haveJewel.SubJewel(jewel_size_, -num);
            }
            UpdateJewelEditNum();
        }
        void UpdateJewelEditNum()
        {
            int num = userData_.haveJewel.JewelNum(jewel_size_);
            for (int number = 1; number < 1000; number *= 10)
            {
                Text text = foodEditDialogLayer_.Find(string.Format("Num/Text{0}", number)).GetComponent<Text>();
                if (number <= num || number == 1)
                {
                    text.text = ((num / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same request-and-log pattern with no arguments; used both after the bulk jewel grant and
        /// after a dialog edit.
        /// </summary>
        IEnumerator DebugJewelCount()
        {
            SvrConnect sc = SvrConnect.DebugJewelCount();
            yield return sc.Connect(3);
            if (sc.result == SvrConnect.Result.SUCCESSED)
            {
                var response = sc.GetResponceJson();
                int result = response.getInt("result");
                if (result == 0)
                {
                    Util.Tr("DEBUG JEWEL COUNT SUCCESSED");
                }
                else
                {
                    Util.Tr("DEBUG JEWEL COUNT ERROR");
                }
            }
            else
            {
                Util.Tr("DEBUG JEWEL COUNT FAILED");
            }
        }

        enum UseItemEditButton
        {
            NONE, BACK,
        }
        /// <summary>
        /// Action state for the consumable editor; same BACK rules as the other Dialog editors.
        /// </summary>
        UseItemEditButton useItemEditButton_ = UseItemEditButton.NONE;
        int useItem_id_;
        int useItem_back_;
        /// <summary>
        /// Icons keyed by item id, fetched once per visit and released with count 1 on exit.
        /// </summary>
        Dictionary<int, Texture> useItemTextures_ = new Dictionary<int, Texture>();

        /// <summary>
        /// Same dialog flow, sending the new owned count with DebugGetItem when it changed, then
        /// releasing the list and icons.
        /// </summary>
        IEnumerator UseItemEditStep()
        {
            InitUseItemEdit();

            while (true)
            {
                if (UseItemEditButton.NONE != useItemEditButton_)
                {
                    if (useItemEditButton_ == UseItemEditButton.BACK)
                    {
                        if (foodEditDialogLayer_.gameObject.activeSelf)
                        {
                            int count = userData_.HaveItemNum(useItem_id_);
                            if (useItem_back_ != count)
                            {
                                yield return StartCoroutine(DebugGetItem(8, useItem_id_, count));
                            }
                            foodEditDialogLayer_.gameObject.SetActive(false);
                        }
                        else
                        {
                            break;
                        }
                    }
                    useItemEditButton_ = UseItemEditButton.NONE;
                }
                yield return null;
            }
            ReleaseEditScroll();
            foreach (KeyValuePair<int, Texture> pair in useItemTextures_)
            {
                materialData_.ReleaseItemIcon(pair.Key, 1);
            }
            useItemTextures_.Clear();

            foodEditLayer_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Lists every master item sorted by id ascending, using ten pooled rows.
        /// </summary>
        void InitUseItemEdit()
        {
            foodEditLayer_.gameObject.SetActive(true);
            foodEditDialogLayer_.gameObject.SetActive(false);
            foodEditDialog2Layer_.gameObject.SetActive(false);

            var dict = masterData_.mItem.dict;
            var sort = new List<KeyValuePair<int, MItem.One>>(dict);
            var sorted = sort.OrderBy(s => s.Key);
            foreach (KeyValuePair<int, MItem.One> pair in sorted)
            {
                editScrollItemList_.Add(pair.Key);
            }

            // スクロールオブジェクト初期化
            editScrollObj_ = new SavingScrollObject(foodEditLayer_.Find("Window"), 1100, 500);
            editScrollObj_.Position(20.0f, -10.0f).Padding(50, 10).Spacing(10.0f);
            for (int n = 0; n < 10; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(foodListOne);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                editScrollObj_.AddObject(obj, objRT.sizeDelta, UpdateUseItemScrollButton);
                editScrollObjList_.Add(obj);
            }

            editScrollObj_.ObjectCommit(editScrollItemList_.Count);

            // 戻るボタン
            Button backButton = foodEditLayer_.Find("BackButton").GetComponent<Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { useItemEditButton_ = UseItemEditButton.BACK; });
            useItemEditButton_ = UseItemEditButton.NONE;
        }

        /// <summary>
        /// Fills one consumable row with a cached icon, id, master name and owned count.
        /// </summary>
        void UpdateUseItemScrollButton(int index, int count)
        {
            GameObject obj = editScrollObjList_[index];
            int useItemID = editScrollItemList_[count];
            MItem.One useItem = masterData_.mItem.Get(useItemID);

            {
                // ボタンアクション登録
                Button button = obj.GetComponent<Button>();
                CreateUseItemEditButton(button, useItemID);
            }
            {
                // アイコン書き換え
                RawImage icon = obj.transform.Find("Image").GetComponent<RawImage>();
                if (!useItemTextures_.ContainsKey(useItemID))
                {
                    useItemTextures_[useItemID] = materialData_.GetItemIcon(useItemID);
                }
                icon.texture = useItemTextures_[useItemID];
            }
            {
                // テキスト書き換え
                Text idText = obj.transform.Find("ID").GetComponent<Text>();
                idText.text = useItemID.ToString();
            }
            {
                // テキスト書き換え
                Text nameText = obj.transform.Find("Name").GetComponent<Text>();
                nameText.text = useItem.name;
            }
            {
                // テキスト書き換え
                Text numText = obj.transform.Find("Num").GetComponent<Text>();
                numText.text = userData_.HaveItemNum(useItemID).ToString();
            }
        }
        void CreateUseItemEditButton(Button button, int useItem_id)
        {
            button.onClick.AddListener(() =>
            {
                useItem_id_ = useItem_id;
                InitUseItemEditDialog();
            });
        }

        /// <summary>
        /// Same dialog wiring, using the master item name and owned count as the baseline.
        /// </summary>
        void InitUseItemEditDialog()
        {
            foodEditDialogLayer_.gameObject.SetActive(true);
            for (int number = 1; number < 1000; number *= 10)
            {
                Button addButton = foodEditDialogLayer_.Find(string.Format("Plus{0}Button", number)).GetComponent<Button>();
                addButton.onClick.RemoveAllListeners();
                int add = number;
                addButton.onClick.AddListener(() => { CreateUseItemEditNumButton(add); });

                Button subButton = foodEditDialogLayer_.Find(string.Format("Minus{0}Button", number)).GetComponent<Button>();
                subButton.onClick.RemoveAllListeners();
                int sub = -number;
                subButton.onClick.AddListener(() => { CreateUseItemEditNumButton(sub); });
            }
            {
                // 戻る
                Button backButton = foodEditDialogLayer_.GetComponent<Button>();
                backButton.onClick.RemoveAllListeners();
                backButton.onClick.AddListener(() => { useItemEditButton_ = UseItemEditButton.BACK; });
            }
            {
                // テキスト書き換え
                Text nameText = foodEditDialogLayer_.Find("Name").GetComponent<Text>();
                nameText.text = masterData_.mItem.Get(useItem_id_).name;
            }
            UpdateUseItemEditNum();
            useItem_back_ = userData_.HaveItemNum(useItem_id_);
        }
        /// <summary>
        /// Positive steps call GetItem, negative steps call DropItem with the magnitude and false;
        /// 0 changes nothing.
        /// </summary>
        void CreateUseItemEditNumButton(int num)
        {
            if (0 < num)
            {
                userData_.GetItem(useItem_id_, num);
            }
            else if (num < 0)
            {
                userData_.DropItem(useItem_id_, -num, false);
            }
            UpdateUseItemEditNum();
        }
        void UpdateUseItemEditNum()
        {
            int num = userData_.HaveItemNum(useItem_id_);
            for (int number = 1; number < 1000; number *= 10)
            {
                Text text = foodEditDialogLayer_.Find(string.Format("Num/Text{0}", number)).GetComponent<Text>();
                if (number <= num || number == 1)
                {
                    text.text = ((num / number) % 10).ToString();
                }
                else
                {
                    text.text = string.Empty;
                }
            }
        }

        // ---ここから----インテリア配置関連デバッグ------------------------------------------------
        [SerializeField]
        GameObject interiorInfoBase;
        /// <summary>
        /// Read-only list of placed interiors, created in InitInteriorInfo and released in
        /// FinishInteriorInfo.
        /// </summary>
        SavingScrollObject interiorScroll_;
        /// <summary>
        /// Sorted copy of placement entries, one per data row.
        /// </summary>
        List<FieldObject> interiorFieldObjs_ = new List<FieldObject>();
        /// <summary>
        /// Fourteen pooled row objects made from interiorInfoBase.
        /// </summary>
        List<GameObject> interiorObjs_ = new List<GameObject>();
        /// <summary>
        /// Shows the placement list until back is pressed, then tears it down; nothing is edited or
        /// sent.
        /// </summary>
        IEnumerator InteriorInfo()
        {
            InitInteriorInfo();

            bool isBack = false;
            {
                Button back = interiorInfoLayer_.Find("BackButton").GetComponent<Button>();
                back.onClick.RemoveAllListeners();
                back.onClick.AddListener(() => { isBack = true; });
            }
            
            while (!isBack)
            {
                yield return null;
            }

            FinishInteriorInfo();
        }
        /// <summary>
        /// Gathers land entries whose stage_id is not above 0 and that are not isVRPos, plus every
        /// floor and wall entry, and sorts them for display.
        /// </summary>
        void InitInteriorInfo()
        {
            interiorInfoLayer_.gameObject.SetActive(true);

            List<FieldObject> copyInterior = new List<FieldObject>();
            foreach (FieldObject one in userData_.shopSetting.objectLand)
            {
                if (0 < one.stage_id) continue;
                if (one.isVRPos) continue;

                copyInterior.Add(one);
            }

            foreach (FieldObject one in userData_.shopSetting.objectFloor)
            {
                copyInterior.Add(one);
            }

            foreach (FieldObject one in userData_.shopSetting.objectWall)
            {
                copyInterior.Add(one);
            }

            // Sorted by interior_id, then pos_x, then pos_z, so identical interiors appear grouped
            // by position.
            var sortedInterior = copyInterior.OrderBy(s => s.interior_id).ThenBy(s => s.pos_x).ThenBy(s => s.pos_z);
            foreach (FieldObject data in sortedInterior)
            {
                interiorFieldObjs_.Add(data);
            }

            // スクロールオブジェクト初期化
            interiorScroll_ = new SavingScrollObject(interiorInfoLayer_.Find("Window"), 1200, 480);
            interiorScroll_.Position(0, -70).Padding(0, 0).Spacing(0.0f);
            // Fourteen rows are pooled and reused by the scroll object for any number of entries.
            for (int n = 0; n < 14; ++n)
            {
                GameObject obj = Util.InstantiateGameObject(interiorInfoBase);
                RectTransform objRT = obj.GetComponent<RectTransform>();
                interiorScroll_.AddObject(obj, objRT.sizeDelta, UpdateInteriorScroll);
                interiorObjs_.Add(obj);
            }

            interiorScroll_.ObjectCommit(interiorFieldObjs_.Count);
        }
        /// <summary>
        /// Writes one entry's 1-based position, master name, id, x, z and rotation into a pooled
        /// row.
        /// </summary>
        void UpdateInteriorScroll(int index, int count)
        {
            GameObject obj = interiorObjs_[index];
            FieldObject data = interiorFieldObjs_[count];
            MInterior.One mdata = masterData_.mInterior.Get(data.interior_id);

            obj.transform.Find("index").GetComponent<Text>().text = (count+1).ToString();
            obj.transform.Find("name").GetComponent<Text>().text = mdata.Name();
            obj.transform.Find("id").GetComponent<Text>().text   = (data.interior_id).ToString();
            obj.transform.Find("x").GetComponent<Text>().text    = (data.pos_x).ToString();
            obj.transform.Find("z").GetComponent<Text>().text    = (data.pos_z).ToString();
            obj.transform.Find("rotate").GetComponent<Text>().text = (data.rotate).ToString();
        }
        /// <summary>
        /// Releases the scroll object by reference and clears both lists so the next visit starts
        /// empty.
        /// </summary>
        void FinishInteriorInfo()
        {
            SavingScrollObject.Release(ref interiorScroll_);
            interiorFieldObjs_.Clear();
            interiorObjs_.Clear();
            interiorInfoLayer_.gameObject.SetActive(false);
        }
        // ---ここまで----インテリア配置関連デバッグ------------------------------------------------
    }
}
