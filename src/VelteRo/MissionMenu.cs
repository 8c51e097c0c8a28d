/*
 * Shows the mission dialog with three tabs (common, everyday and beginner) and a detail dialog for
 * a selected mission. Drive loads two UIO layouts from the mission archive. MainStep then fetches
 * progress from the server, builds a scroll that maps eight row objects onto list entries through
 * a callback, and polls mainExec_ once per frame. Button listeners only record a request, staging
 * values in tempMissionType_ or tempSelectMissionID_; the loop copies the value and does the work.
 * Rows are filled from missionListIDs_ and missionProgress_. Reward icons are cached by kind and
 * freed in Release, together with the layouts, the scroll rows and any sub-scene.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using jp_co_norterix_data;

namespace VelteRo
{
    /// @brief ミッションメニュー.
    public class MissionMenu : SubScene
    {
        //=========================================================================
        // [CYCLE]
        //=========================================================================
        /// コンストラクタ.
        public MissionMenu()
        {
        }


        /// サブシーンの解放処理.
        private void ReleaseSubScenes()
        {
            SubScene.ReleaseSubScene(subScenes_);
        }

        /// [MonoBehaviour]初期化.
        private void Awake()
        {
            if (Root.IsRootBoot() == false)
            {
                //RootBootを通っていない場合は強制実行
                Root.RootBoot();
                // When root boot has not run, RootBoot is started and the method returns before
                // any cached reference is assigned.
                return;
            }

            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();

            Transform cameraTf = transform.Find("Camera");
            
            //----------------------------------------
            //ビューポート.
            Rect viewport = Util.ScreenViewPort();
            // Adding the largest existing camera depth to the UI camera's own depth puts it at or
            // above every other camera, so it renders last.
            float maxDepth = Util.LargestCameraDepth();

            Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
            uiCamera.rect = viewport;
            uiCamera.depth += maxDepth;

            //----------------------------------------
            Transform uiCanvasTf = transform.Find("UICanvas");
            uiCanvasScaler_ = uiCanvasTf.GetComponent<CanvasScaler>();
            uiCanvasRect_   = uiCanvasTf.GetComponent<RectTransform>();

            Transform rectMaskTf = uiCanvasTf.Find("RectMask");
            // The list layout is parented under UIO_Top and the detail dialog under UIO_Dialog;
            // both sit under RectMask.
            uioTopRect_     = rectMaskTf.Find("UIO_Top").GetComponent<RectTransform>();
            uioDialogRect_  = rectMaskTf.Find("UIO_Dialog").GetComponent<RectTransform>();
        }

        /// 解放処理.
        public override void Release()
        {
            ReleaseUIO();
            ReleaseMissionScroll();

            RelaseRewardTexture();
            ReleaseSubScenes();
        }

        /// 駆動処理.
        public override IEnumerator Drive()
        {
            // If loading fails, the coroutine ends without playing the open sound or entering the
            // main step.
            if (LoadUIO() == false)
            {
                //エラー
                yield break;
            }

            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

            //メインステップ.
            yield return MainStep();
        }
        /// UIO読み込み処理.
        private bool LoadUIO()
        {
            //UIOファイル読込.
            uio_mission_archive_ = UIOZipDataHolder.CreateMission();
            // A null archive aborts loading; the caller treats false as an error.
            if (uio_mission_archive_ == null)
            {
                return false;
            }

            //----------------------------------------
            Dictionary<string, byte[]>  assets = uio_mission_archive_.archive;
            Texture[] textures = uio_mission_archive_.textures;

            //----------------------------------------
            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();

            //----------------------------------------
            string mission_1 = "mission_dialog_1.uio";
            // The archive must contain this entry; indexing a Dictionary with a missing key throws
            // KeyNotFoundException.
            uio_mission_1_ = UIOHelper.LoadBinary(mission_1, assets[mission_1],
                uiCanvasScaler_, uioTopRect_, uioPrefab_);
            uio_mission_1_.Setup(textures);
            // Kept hidden until InitMain activates it.
            uio_mission_1_.SetActive(false);

            //----------------------------------------
            string mission_2 = "mission_dialog_2.uio";
            uio_mission_2_ = UIOHelper.LoadBinary(mission_2, assets[mission_2],
                uiCanvasScaler_, uioDialogRect_, uioPrefab_);
            uio_mission_2_.Setup(textures);
            // Kept hidden until InitDetail activates it for a selected mission.
            uio_mission_2_.SetActive(false);

            // Applies the tab highlight for the initial missionType_, which is COMMON.
            ChangeTab();

            return true;
        }

        /// UIO解放処理.
        private void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_mission_1_);
            UIOHelper.Release(ref uio_mission_2_);

            UIOZipDataHolder.RelaseMission();
        }

        //=========================================================================
        // [MAIN STEP]
        //=========================================================================
        /// メインステップ.
        private enum MainExec
        {
            /// <summary>
            /// NONE means no request is pending. The other values are set by button listeners and
            /// consumed once by MainStep.
            /// </summary>
            NONE,
            CLOSE,      ///< 終了.
            TAB,        ///< タブ変更.
            DETAIL      ///< 詳細.
        }

        /// メインステップ実行.
        private IEnumerator MainStep()
        {
            yield return InitMain();

            //チュートリアル.
            int tutorial_mission_story = masterData_.mUtility.tutorial_mission_story;
            // The tutorial story plays only when a positive story id is configured and the user
            // has not read it yet. It runs after InitMain has already built the list.
            if (0 < tutorial_mission_story && userData_.IsReadShortStory(tutorial_mission_story) == false)
            {
                yield return Tutorial_Mission();
            }

            // Listeners only record requests, so the actual work runs here, inside the coroutine,
            // where DetailStep can be awaited.
            for (; ; )
            {
                if (mainExec_ != MainExec.NONE)
                {
                    if (mainExec_ == MainExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);

                        break;
                    }
                    else if (mainExec_ == MainExec.TAB)
                    {
                        sound_.PlaySe(Sound.SeID.TAB);

                        // Copies the staged tab before the highlight is redrawn and the list
                        // rebuilt for that type.
                        missionType_ = tempMissionType_;
                        ChangeTab();
                        CreateMissionList();
                    }
                    else if (mainExec_ == MainExec.DETAIL)
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);

                        selectMissionID_ = tempSelectMissionID_;
                        // The main loop pauses here until the detail dialog closes.
                        yield return DetailStep();
                    }

                    // Clears the handled request, and with it any request set by clicks on the
                    // list while DetailStep was running; those clicks are therefore dropped.
                    mainExec_ = MainExec.NONE;
                }

                yield return null;
            }
        }

        private MainExec mainExec_ = MainExec.NONE;

        private int missionType_ = MMission.Type.COMMON;    ///< タイプ.
        /// <summary>
        /// Tab chosen by a listener and staged here until the main loop copies it into
        /// missionType_.
        /// </summary>
        private int tempMissionType_ = MMission.Type.COMMON;

        /// <summary>
        /// Ids of the missions shown on the current tab, in display order. The scroll callback's
        /// count argument indexes this list.
        /// </summary>
        private List<int> missionListIDs_ = new List<int>();

        private SavingScrollObject missionScrollObj_ = null;    ///< スクロールオブジェクト.
        private Scrollbar missionScrollBar_ = null;             ///< スクロールバー.

        /// <summary>
        /// The eight row roots. They run parallel to missionScrollUIOs_, so the same index refers
        /// to the same row in both lists.
        /// </summary>
        private List<GameObject> missionScrollObjs_ = new List<GameObject>();   ///< スクロールオブジェクトが持つオブジェクト.
        private List<UIOHelper> missionScrollUIOs_ = new List<UIOHelper>();     ///< スクロールオブジェクトに登録するUIO.

        private int selectMissionID_ = 0;
        private int tempSelectMissionID_ = 0;   ///< スクロールから順番を取得した際のミッションID
        
        private Dictionary<int, Texture>    missionIcons_ = new Dictionary<int, Texture>(); ///< ミッションアイコン
        private Dictionary<int, Texture>    commonIcons_ = new Dictionary<int, Texture>();  ///< コモンアイコン
        private Dictionary<int, Texture>    avatarIcons_ = new Dictionary<int, Texture>();  ///< アバターアイコン
        private Dictionary<int, Texture>    interiorIcons_ = new Dictionary<int, Texture>();    ///< インテリアアイコン
        private Dictionary<int, Texture>    cardIcons_ = new Dictionary<int, Texture>();        ///< カードアイコン
        private Dictionary<int, Texture>    itemIcons_ = new Dictionary<int, Texture>();        ///< アイテムアイコン

        /// <summary>
        /// Server progress keyed by mission id. A mission with no entry shows zero progress, is
        /// treated as not cleared, and hides its child missions.
        /// </summary>
        private Dictionary<int, MissionProgress>    missionProgress_ = new Dictionary<int, MissionProgress>();  ///< ミッション一覧
        private class MissionProgress
        {
            /// <summary>
            /// is_clear is true for any positive value of the JSON field.
            /// </summary>
            public MissionProgress(JSON2Object json)
            {
                mission_id = json.getInt("mission_id");
                progress = json.getInt("progress");
                is_clear = (0 < json.getInt("is_clear"));
                clear_date = new Date(json.getString("clear_date"));
            }
            public int mission_id { get; private set; }
            public int progress { get; private set; }
            public bool is_clear { get; private set; }
            public Date clear_date { get; private set; }
        }

        /// メインステップ用初期化.
        private IEnumerator InitMain()
        {
            uio_mission_1_.SetActive(true);

            //----------------------------------------
            //閉じるボタン
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_mission_1_, "bt_leftclose", 0, 1);
                // Both close buttons post the same CLOSE request.
                button.onClick.AddListener(() =>
                {
                    mainExec_ = MainExec.CLOSE;
                });
            }

            //----------------------------------------
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_mission_1_, "bt_rightclose", 0, 1);
                button.onClick.AddListener(() =>
                {
                    mainExec_ = MainExec.CLOSE;
                });
            }

            //----------------------------------------
            //タブ
            {
                Button button = UIHelper.CreateButton(uio_mission_1_.CreateSpotObject("tub_01"));
                button.onClick.AddListener(() =>
                {
                    // Clicking the tab that is already active posts nothing, so no sound plays and
                    // the list is not rebuilt.
                    if (missionType_ != MMission.Type.COMMON)
                    {
                        tempMissionType_ = MMission.Type.COMMON;
                        mainExec_ = MainExec.TAB;
                    }
                });
            }

            {
                Button button = UIHelper.CreateButton(uio_mission_1_.CreateSpotObject("tub_02"));
                button.onClick.AddListener(() =>
                {
                    if (missionType_ != MMission.Type.EVERYDAY)
                    {
                        tempMissionType_ = MMission.Type.EVERYDAY;
                        mainExec_ = MainExec.TAB;
                    }
                });
            }

            {
                Button button = UIHelper.CreateButton(uio_mission_1_.CreateSpotObject("tub_03"));
                button.onClick.AddListener(() =>
                {
                    if (missionType_ != MMission.Type.BEGINNER)
                    {
                        tempMissionType_ = MMission.Type.BEGINNER;
                        mainExec_ = MainExec.TAB;
                    }
                });
            }

            //----------------------------------------
            CreateMissionScroll();
            // Progress must be loaded before CreateMissionList, which sorts and filters by clear
            // state.
            yield return StartCoroutine(CheckMissionStep());

            CreateMissionList();
            // Discards any request made while the server call or the list build was running.
            mainExec_ = MainExec.NONE;
        }

        /// タブの表示を変更.
        private void ChangeTab()
        {
            // Spot tag 1 marks the selected tab and 0 the others. Any type other than EVERYDAY or
            // BEGINNER highlights tab 1.
            if (MMission.Type.EVERYDAY == missionType_)
            {
                uio_mission_1_.ChangeSpotTag("tub_01", 0, 0);
                uio_mission_1_.ChangeSpotTag("tub_02", 1, 0);
                uio_mission_1_.ChangeSpotTag("tub_03", 0, 0);
            }
            else if (MMission.Type.BEGINNER == missionType_)
            {
                uio_mission_1_.ChangeSpotTag("tub_01", 0, 0);
                uio_mission_1_.ChangeSpotTag("tub_02", 0, 0);
                uio_mission_1_.ChangeSpotTag("tub_03", 1, 0);
            }
            else
            {
                uio_mission_1_.ChangeSpotTag("tub_01", 1, 0);
                uio_mission_1_.ChangeSpotTag("tub_02", 0, 0);
                uio_mission_1_.ChangeSpotTag("tub_03", 0, 0);
            }

            uio_mission_1_.Update();
        }

        /// ミッションリスト更新
        private void CreateMissionList()
        {
            missionListIDs_.Clear();

            List<MMission.One> misisons = masterData_.mMission.GetAllList();
            // Missions that are not cleared come first, because false sorts before true, then
            // missions are ordered by id. For example, ids 3 (cleared), 5 and 1 become 1, 5, 3.
            List<MMission.One> orderMissions = misisons.OrderBy(s => (missionProgress_.ContainsKey(s.mission_id) && missionProgress_[s.mission_id].is_clear))
                .ThenBy(s => s.mission_id)
                .ToList();

            foreach (MMission.One m in orderMissions)
            {
                MMission.One one = masterData_.mMission.Get(m.mission_id);
                if (one == null)
                {
                    continue;
                }

                // Only missions whose type matches the active tab are listed.
                if (missionType_ != one.type)
                {
                    continue;
                }

                // A mission with a parent is listed only once that parent is recorded as cleared
                // in the progress data.
                if (0 < one.parent)
                {
                    if (missionProgress_.ContainsKey(one.parent) == false || missionProgress_[one.parent].is_clear == false)
                    {
                        continue;
                    }
                }

                missionListIDs_.Add(m.mission_id);
            }

            if (missionScrollObj_ != null)
            {
                // Resizes the scroll to the new row count and sets normalized position 1.0, the
                // same position that CreateMissionScroll ends with.
                missionScrollObj_.Resize(missionListIDs_.Count);
                missionScrollObj_.NormalizedPosition(1.0f);
            }
        }

        /// ミッションスクロールオブジェクト作成.
        private void CreateMissionScroll()
        {
            UIO.UIOSpot area = uio_mission_1_.FindSpot("scroll_area");
            UIO.UIOSpot spot_mission_1 = uio_mission_1_.FindSpot("spot_mission_1");
            UIO.UIOSpot spot_mission_2 = uio_mission_1_.FindSpot("spot_mission_2");

            missionScrollObj_ = new SavingScrollObject(uioTopRect_.transform, area.m_width, area.m_height);
            missionScrollObj_.Position(area.m_x, -area.m_y);
            missionScrollObj_.NormalizedPosition(0.0f);

            // Spacing is the gap between the bottom of the first row spot and the top of the
            // second. For example, a first spot at y 100 with height 80 and a second at y 190 give
            // 10.
            int spacing = spot_mission_2.m_y - (spot_mission_1.m_y + spot_mission_1.m_height);
            missionScrollObj_.Spacing(spacing);

            {
                // The first row's offset inside the scroll area becomes the left and top padding.
                // For example, area x 40 and spot x 50 give left 10 and right 30; bottom padding
                // reuses top.
                int left = spot_mission_1.m_x - area.m_x;
                int right = left + 20; //右のスクロールバーでこのオブジェクトが隠れないように
                int top = spot_mission_1.m_y - area.m_y;
                int bottom = top;
                missionScrollObj_.Padding(left, right, top, bottom);
            }

            UIO.UIOSpot scrollUpButton = uio_mission_1_.FindSpot("img00025");
            UIO.UIOSpot scrollDownButton = uio_mission_1_.FindSpot("img00026");
            UIO.UIOSpot scrollTopButton = uio_mission_1_.FindSpot("img00027");
            UIO.UIOSpot scrollBottomButton = uio_mission_1_.FindSpot("img00028");
            UIO.UIOSpot scrollBody = uio_mission_1_.FindSpot("img00029");
            UIO.UIOSpot scrollKnob = uio_mission_1_.FindSpot("img00030");
            UIO.UIOSpot scroll_bar_area = uio_mission_1_.FindSpot("scroll_bar_area");

            {
                GameObject scrollbar = UIOHelper.SetScrollBarAuto(uioTopRect_, uio_mission_1_.m_uioScene,
                                        scrollUpButton, scrollDownButton, scrollTopButton, scrollBottomButton, scrollBody, scrollKnob, scroll_bar_area);
                missionScrollBar_ = scrollbar.transform.Find("ScrollBar").GetComponent<Scrollbar>();

                // The source spots are disabled once SetScrollBarAuto has built the working scroll
                // bar from them.
                scrollUpButton.m_isEnable = false;
                scrollDownButton.m_isEnable = false;
                scrollTopButton.m_isEnable = false;
                scrollBottomButton.m_isEnable = false;
                scrollBody.m_isEnable = false;
                scrollKnob.m_isEnable = false;
            }

            Dictionary<string, byte[]>  assets = uio_mission_archive_.archive;
            Texture[] textures = uio_mission_archive_.textures;

            string mission_1_2 = "mission_dialog_1_2.uio";
            // Only eight row objects are built. The scroll's callback fills them with whichever
            // list entries they currently represent.
            for (int i = 0; i < 8; ++i)
            {
                GameObject obj = new GameObject();
                RectTransform canvasRt = obj.AddComponent<RectTransform>();
                obj.name = (i + 1).ToString();    //インデックス

                UIOHelper bg = UIOHelper.LoadBinary(mission_1_2, assets[mission_1_2],
                    uiCanvasScaler_, canvasRt, uioPrefab_);
                bg.Setup(textures);
                bg.SetScrollPosition(720);  //見えなくする用

                // Only the button object is created here. Its listener is bound per mission in
                // CreateMissionScrollDetailButton, which finds it by name.
                UIHelper.CreateUIOButton(bg.CreateSpotObject("btn_detail"));

                missionScrollObj_.AddObject(obj, bg.m_width, bg.m_height, UpdateMissionScrollOne);

                missionScrollObjs_.Add(obj);
                missionScrollUIOs_.Add(bg);
            }

            // missionListIDs_ is still empty at this point, because InitMain builds the list
            // afterwards; CreateMissionList later resizes the scroll to the real count.
            missionScrollObj_.ObjectCommit(missionListIDs_.Count);
            missionScrollObj_.SetScrollBar(missionScrollBar_);

            missionScrollObj_.NormalizedPosition(1.0f);
        }

        /// ミッションスクロールオブジェクトの更新処理.
        private void UpdateMissionScrollOne(int index, int count)
        {
            // index selects the row object and count selects the list position. For example, the
            // row at index 2 showing list entry 11 displays missionListIDs_[11].
            GameObject obj = missionScrollObjs_[index];
            UIOHelper uio = missionScrollUIOs_[index];
            UIOButton btn = obj.transform.Find("btn_detail").GetComponent<UIOButton>();

            //IDからマスターを取得
            int missionId = missionListIDs_[count];
            MMission.One one = masterData_.mMission.Get(missionId);
            List<MMissionReward.One> rewards = masterData_.mMissionReward.Get(missionId);

            //------------------------------
            //ミッション
            uio.SetText("txt_mission", one.name);
            uio.SetNumber("num_goal", one.count);
            // Only the first reward's icon is shown, so every listed mission needs at least one
            // reward row.
            uio.SetTexture("dummy_reward", GetRewardTexture(rewards[0]));

            //ボタン
            uio.ChangeSpotTag("pattern_btn", 0, 0);

            //----------------------------------------
            //達成状況
            if (missionProgress_.ContainsKey(missionId))
            {
                MissionProgress progress = missionProgress_[missionId];
                // Shown progress is capped at the goal. For example, progress 7 with goal 5 shows
                // 5.
                int count_ = Util.SmallOf(progress.progress, one.count);
                uio.SetNumber("num_clear", count_);

                if (progress.is_clear)
                {
                    // A cleared mission always shows a full bar, whatever its counts are.
                    uio.SetSpotBar("bar_achievement", 100);
                }
                else
                {
                    int achievement = 0;
                    if (0 < one.count)
                    {
                        // The integer percentage truncates: 2 of 3 gives 66. A goal of 0 leaves 0
                        // and skips the division.
                        achievement = (count_ * 100) / one.count;
                    }

                    uio.SetSpotBar("bar_achievement", achievement);
                }
            }
            else
            {
                //0
                uio.SetNumber("num_clear", 0);
                uio.SetSpotBar("bar_achievement", 0);
            }

            CreateMissionScrollDetailButton(btn, uio, missionId);
        }

        /// ミッションスクロールの詳細ボタンの処理.
        private void CreateMissionScrollDetailButton(UIOButton button, UIOHelper uio, int mission_id)
        {
            // Row objects are reused for different missions. Old listeners are removed first so
            // that a click opens only the mission the row shows now.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // Records the id; the main loop copies it to selectMissionID_ before opening the
                // detail.
                tempSelectMissionID_ = mission_id;
                mainExec_ = MainExec.DETAIL;
            });

            button.SetPointerFunc(() => { uio.ChangeSpotTag("btn_detail", 0, 0); },
                                () => { uio.ChangeSpotTag("btn_detail", 1, 0); });
        }

        /// ミッションスクロール解放処理.
        private void ReleaseMissionScroll()
        {
            SavingScrollObject.Release(ref missionScrollObj_);
            missionScrollObjs_.Clear();

            UIOHelper.Release(missionScrollUIOs_);
        }

        //=========================================================================
        // [DETAIL STEP]
        //=========================================================================
        // 詳細ステップ.
        private enum DetailExec
        {
            NONE,
            CLOSE    ///< 終了.
        }

        /// 詳細ステップ実行.
        private IEnumerator DetailStep()
        {
            InitDetail();

            for (; ; )
            {
                if (detailExec_ != DetailExec.NONE)
                {
                    if (detailExec_ == DetailExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);

                        // The loop exits without resetting detailExec_, which keeps CLOSE;
                        // InitDetail resets it on the next open.
                        break;
                    }

                    detailExec_ = DetailExec.NONE;
                }

                yield return null;
            }

            //BGのボタンを消す
            uio_mission_2_.ReleaseSpotArea();
            uio_mission_2_.SetActive(false);
        }

        private DetailExec detailExec_ = DetailExec.NONE;

        /// 詳細用初期化.
        private void InitDetail()
        {
            //----------------------------------------
            //BG
            uio_mission_2_.SetActive(true);
            // selectMissionID_ is set by the main loop before DetailStep starts.
            MMission.One mission = masterData_.mMission.Get(selectMissionID_);
            List<MMissionReward.One > rewards = masterData_.mMissionReward.Get(selectMissionID_);

            uio_mission_2_.SetTexture("dummy_reward", GetRewardTexture(rewards[0]));

            // Mission text is split on '|'. Three or more parts use pattern 2 and txt_mission_4 to
            // 6, with parts after the third ignored. Two parts use pattern 1 and txt_mission_2 to
            // 3. Otherwise pattern 0 is used with txt_mission_1. For example, "A|B" puts A in
            // txt_mission_2 and B in txt_mission_3.
            string[] texts = mission.text.Split('|');
            if (2 < texts.Length)
            {
                uio_mission_2_.ChangeSpotTag("pattern_mission", 2, 0);
                for (int i = 0; i < 3; ++i)
                {
                    uio_mission_2_.SetText(string.Format("txt_mission_{0}", i + 4), texts[i]);
                }
            }
            else if (1 < texts.Length)
            {
                uio_mission_2_.ChangeSpotTag("pattern_mission", 1, 0);
                for (int i = 0; i < 2; ++i)
                {
                    uio_mission_2_.SetText(string.Format("txt_mission_{0}", i + 2), texts[i]);
                }
            }
            else
            {
                uio_mission_2_.ChangeSpotTag("pattern_mission", 0, 0);
                uio_mission_2_.SetText("txt_mission_1", texts[0]);
            }

            //----------------------------------------
            //閉じるボタン
            {
                GameObject obj = uio_mission_2_.CreateSpotObject("bt_leftclose");
                UIOButton button = UIHelper.CreateUIOButton(obj);
                button.SetPointerFunc(() => { uio_mission_2_.ChangeSpotTag("bt_leftclose", 0, 0); },
                                      () => { uio_mission_2_.ChangeSpotTag("bt_leftclose", 1, 0); });
                button.onClick.AddListener(() =>
                {
                    detailExec_ = DetailExec.CLOSE;
                });
            }

            {
                GameObject obj = uio_mission_2_.CreateSpotObject("bt_rightclose");
                UIOButton button = UIHelper.CreateUIOButton(obj);
                button.SetPointerFunc(() => { uio_mission_2_.ChangeSpotTag("bt_rightclose", 0, 0); },
                                      () => { uio_mission_2_.ChangeSpotTag("bt_rightclose", 1, 0); });
                button.onClick.AddListener(() =>
                {
                    detailExec_ = DetailExec.CLOSE;
                });
            }

            {
                GameObject obj = uio_mission_2_.CreateSpotObject("btn_ok");
                UIOButton button = UIHelper.CreateUIOButton(obj);
                button.SetPointerFunc(() => { uio_mission_2_.ChangeSpotTag("btn_ok", 0, 0); },
                                      () => { uio_mission_2_.ChangeSpotTag("btn_ok", 1, 0); });
                button.onClick.AddListener(() =>
                {
                    detailExec_ = DetailExec.CLOSE;
                });
            }

            uio_mission_2_.Update();
            // Required because DetailStep leaves CLOSE set when it exits; without this reset, a
            // reopened dialog would close on its first frame.
            detailExec_ = DetailExec.NONE;
        }

        /// 報酬用のテクスチャ取得.
        private Texture GetRewardTexture(MMissionReward.One one)
        {
            // Icon priority is an explicit icon first, then money, dia, avatar, interior, card,
            // item and food. Returns null when no field is positive.
            if (0 < one.icon)
            {
                int icon = one.icon;
                if (missionIcons_.ContainsKey(icon) == false)
                {
                    // Each icon is loaded once per menu, cached by id, and released in
                    // RelaseRewardTexture.
                    missionIcons_[icon] = materialData_.GetMissionIcon(icon);
                }

                return missionIcons_[one.icon];
            }
            else if (0 < one.money)
            {
                // Money and dia share commonIcons_, keyed by the icon ids from the utility master.
                int icon = masterData_.mUtility.money_icon;
                if (commonIcons_.ContainsKey(icon) == false)
                {
                    commonIcons_[icon] = materialData_.GetCommonIcon(icon);
                }

                return commonIcons_[icon];
            }
            else if (0 < one.dia)
            {
                int icon = masterData_.mUtility.dia_icon;
                if (commonIcons_.ContainsKey(icon) == false)
                {
                    commonIcons_[icon] = materialData_.GetCommonIcon(icon);
                }

                return commonIcons_[icon];
            }
            else if (0 < one.avatar_id)
            {
                int icon = one.avatar_id;
                if (avatarIcons_.ContainsKey(icon) == false)
                {
                    avatarIcons_[icon] = materialData_.GetAvatarIcon(icon);
                }

                return avatarIcons_[one.avatar_id];
            }
            else if (0 < one.interior_id)
            {
                int icon = one.interior_id;
                if (interiorIcons_.ContainsKey(icon) == false)
                {
                    interiorIcons_[icon] = materialData_.GetInteriorIcon(icon);
                }

                return interiorIcons_[one.interior_id];
            }
            else if (0 < one.card_id)
            {
                int icon = one.card_id;
                if (cardIcons_.ContainsKey(icon) == false)
                {
                    cardIcons_[icon] = materialData_.GetCardIcon(icon);
                }

                return cardIcons_[one.card_id];
            }
            else if (0 < one.item_id)
            {
                int icon = one.item_id;
                if (itemIcons_.ContainsKey(icon) == false)
                {
                    itemIcons_[icon] = materialData_.GetItemIcon(icon);
                }

                return itemIcons_[one.item_id];
            }
            else if (0 < one.food_id)
            {
                // Food icons come from MainField; they are neither cached nor released here.
                return MainField.Get().GetFoodIcon(one.food_id);
            }

            return null;
        }

        /// 報酬用のテクスチャ解放.
        private void RelaseRewardTexture()
        {
            // Releases each id that was loaded into a cache, then empties that cache.
            foreach (var entry in missionIcons_)
            {
                materialData_.ReleaseMissionIcon(entry.Key);
            }
            missionIcons_.Clear();

            foreach (var entry in commonIcons_)
            {
                materialData_.ReleaseCommonIcon(entry.Key);
            }
            commonIcons_.Clear();

            foreach (var entry in avatarIcons_)
            {
                materialData_.ReleaseAvatarIcon(entry.Key);
            }
            avatarIcons_.Clear();

            foreach (var entry in interiorIcons_)
            {
                materialData_.ReleaseInteriorIcon(entry.Key);
            }
            interiorIcons_.Clear();

            foreach (var entry in cardIcons_)
            {
                materialData_.ReleaseCardIcon(entry.Key);
            }
            cardIcons_.Clear();

            foreach (var entry in itemIcons_)
            {
                materialData_.ReleaseItemIcon(entry.Key);
            }
            itemIcons_.Clear();
        }

        //=========================================================================
        // [CONNECT STEP]
        //=========================================================================
        /// ミッションのチェックステップ.
        private IEnumerator CheckMissionStep()
        {
            SvrConnect connect = SvrConnect.MypageGetMission();
            yield return connect.Connect(3);

            if (connect.result == SvrConnect.Result.SUCCESSED)
            {
                //通信成功.
                JSON2Object json = connect.GetResponceJson();

                int result = json.getInt("result");
                // Result 0 means success. Any other code shows an error dialog built from it and
                // leaves missionProgress_ unchanged.
                if (result == 0)
                {
                    //チェック成功.
                    Util.Tr("CHECK MISSION SUCCESSED");

                    //ミッションチェック
                    JSON2Array mission = json.getJSON2Array("mission");
                    // Progress is replaced only when the response carries the array; if it is
                    // absent, earlier data is kept.
                    if (mission != null)
                    {
                        missionProgress_.Clear();

                        for (int i = 0; i < mission.size(); ++i)
                        {
                            MissionProgress progress = new MissionProgress(mission.getJSON2Object(i));
                            // If the same id appears twice, the later entry wins.
                            missionProgress_[progress.mission_id] = progress;
                        }
                    }
                }
                else
                {
                    //その他エラー.
                    Util.Tr("CHECK MISSION ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                }
            }
            else
            {
                //通信失敗.
                Util.Tr("CHECK MISSION FAILED");
                // A transport failure shows a generic dialog and also leaves progress unchanged.
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }

        //=========================================================================
        // [SUB SCENES]
        //=========================================================================
        List<SubScene> subScenes_ = new List<SubScene>();

        /// ダイアログステップ実行.
        private IEnumerator DialogStep(ConstText.DialogText dialogText)
        {
            yield return DialogStep(dialogText.title, dialogText.texts);
        }

        /// ダイアログステップ実行
        private IEnumerator DialogStep(string title, List<string> texts)
        {
            GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
            SimpleDialog script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);
            script.SetText(title, texts, 18);

            yield return script.Drive();

            // Released and untracked once the player has closed the dialog.
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        //=========================================================================
        // [TUTORIAL]
        //=========================================================================
        /// ミッションチュートリアル.
        private IEnumerator Tutorial_Mission()
        {
            GameObject obj = SubScene.Create(SubScene.Name.Story);
            Story script = obj.GetComponent<Story>();
            subScenes_.Add(script);
            // Plays the same story id that MainStep checked against the user's read state.
            script.SetStory(ConstData.StoryType.SHORT, masterData_.mUtility.tutorial_mission_story, false, 0);

            yield return script.Drive();

            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        //=========================================================================
        // [DATA]
        //=========================================================================
        private MasterData masterData_ = null;          ///< マスターデータ.
        private MaterialData materialData_ = null;
        private UserData userData_ = null;
        private Sound sound_ = null;

        private RectTransform uiCanvasRect_ = null;
        private RectTransform uioTopRect_ = null;
        private RectTransform uioDialogRect_ = null;
        private CanvasScaler uiCanvasScaler_ = null;

        private GameObject uioPrefab_ = null;
        private Sprite defaultSprite_ = null;

        private UIOZipArchive uio_mission_archive_ = null;
        private UIOHelper uio_mission_1_ = null;
        private UIOHelper uio_mission_2_ = null;
    }
}
