/*
 * Runs a debug viewer that lets a user pick a character model, a dance card, a set of player
 * avatar parts or an interior from master data, load it under one 3D root object, and inspect it
 * with pan, rotate, camera-height and zoom controls. Drive starts the MainScreen coroutine, which
 * polls each frame for a flag that UI button callbacks write. The MENU flag nests the MainMenu
 * coroutine, and the LOAD flag runs whichever load delegate the last chosen mode menu installed.
 * Picking a mode first calls the previous mode's release delegate, resets the camera and the
 * object, then builds that mode's menu once and installs its own load and release pair. Every mode
 * shares charaModel_ and charaModelObj_, so only one loaded object exists at a time. A separate
 * option panel tints the background image and swaps the UI camera's draw order against the 3D
 * camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

namespace VelteRo
{
    /// <summary>
    /// Scene object whose Drive coroutine lives as long as the viewer is open and whose Release
    /// undoes the swipe lock that Awake sets.
    /// </summary>
    public class DebugCharaCheck : SubScene
    {
        /// <summary>
        /// Source of every id list the menus step through (character models, cards, characters,
        /// avatars, interiors).
        /// </summary>
        private MasterData masterData_ = null;
        /// <summary>
        /// Supplies and loads animation controllers and interior prefabs; assets this scene loads
        /// through it are recorded and handed back with ReleaseTypeValue.
        /// </summary>
        private MaterialData materialData_ = null;
        private Camera camera3d_ = null;
        private Camera uiCamera_ = null;
        /// <summary>
        /// Parent of every loaded object. Pointer drags move and rotate this object rather than the
        /// model itself, so ObjectResetPosition only needs to zero this one transform.
        /// </summary>
        private GameObject mainObjcet_ = null;
        private Image bgImage_ = null;
        private RectTransform uiCanvasRect_ = null;
        private GameObject mainScreenObj_ = null;
        private GameObject mainMenuObj_ = null;
        private GameObject charaModelMenuObj_ = null;
        private GameObject charaDanceMenuObj_ = null;
        private GameObject playerModelMenuObj_ = null;
        private GameObject interiorMenuObj_ = null;
        private GameObject optionMenuObj_ = null;
        /// <summary>
        /// Knob on the main screen's scale bar; UpdateCameraOrthographicSize sets its y so that it
        /// mirrors the current zoom.
        /// </summary>
        private RectTransform sizePointerRect_ = null;
        /// <summary>
        /// Holds the main menu and the four mode menus so a mode can hide all of them in one pass;
        /// the option panel is kept out of this list and opens and closes on its own.
        /// </summary>
        List<GameObject> menuObjs_ = new List<GameObject>();
        /// <summary>
        /// Zoom bounds for camera3d_.orthographicSize; a smaller value shows less of the world, so
        /// 0.2 is the closest view and 5 the widest.
        /// </summary>
        private readonly float min_orthographicSize = 0.2f;
        private readonly float max_orthographicSize = 5f;
        /// <summary>
        /// Zoom applied in Awake and by every menu's default button.
        /// </summary>
        private readonly float default_orthographicSize = 1.2f;

        /// <summary>
        /// Pending main screen action. Button callbacks only store a value here; the MainScreen
        /// loop acts on it on its next frame and then sets it back to NONE.
        /// </summary>
        private MainScreenButton mainScreenButton_ = MainScreenButton.NONE;
        private delegate IEnumerator LoadFunction();
        /// <summary>
        /// Coroutine that loads the current mode's object. It stays null until a mode menu has been
        /// opened, so a LOAD request before that does nothing.
        /// </summary>
        private LoadFunction loadFunction = null;
        private delegate void ReleaseFunction();
        /// <summary>
        /// Undoes whatever loadFunction built; MainMenu calls it before switching to another mode
        /// so the previous mode's object and assets are freed first.
        /// </summary>
        private ReleaseFunction releaseFunction = null;

        private List<DebugExecPair> mainMenuExecPairs_ = new List<DebugExecPair>();
        /// <summary>
        /// RectTransforms of the pooled main menu buttons, indexed by the first argument that
        /// UpdateMainMenuOne receives.
        /// </summary>
        private List<RectTransform> mainMenuScrollRect_ = new List<RectTransform>();
        private MainMenuButton mainMenuButton_ = MainMenuButton.NONE;
        private SavingScrollObject mainMenuScroll_ = null;

        /// <summary>
        /// Set once the character model menu's lists and listeners exist; the other init flags work
        /// the same way for their menus.
        /// </summary>
        private bool initCharaModelMenu_ = false;
        private List<int> charaModelList_ = new List<int>();
        private int charaModelIndex_ = 0;
        /// <summary>
        /// Guards CreateMotionList, which both the character model menu and the player menu call,
        /// so the shared motion lists are filled once.
        /// </summary>
        private bool initCharaMotionMenu_ = false;
        /// <summary>
        /// Body and face motion lists and their indices are shared by the character model and
        /// player menus, so a motion picked in one menu stays selected in the other.
        /// </summary>
        private List<MotionNamePair> charaMotionList_ = new List<MotionNamePair>();
        private int charaMotionIndex_ = 0;
        private List<MotionNamePair> charaFaceMotionList_ = new List<MotionNamePair>();
        private int charaFaceMotionIndex_ = 0;
        /// <summary>
        /// Currently loaded character or player model, or null. Interior mode never sets it, even
        /// though it uses charaModelObj_.
        /// </summary>
        private CharaModel charaModel_ = null;
        /// <summary>
        /// Holder object under mainObjcet_ for a character model, or the instantiated interior
        /// itself in interior mode.
        /// </summary>
        private GameObject charaModelObj_ = null;

        private bool initCharaDanceMenu_ = false;
        private List<int> danceCardList_ = new List<int>();
        private int danceCardIndex_ = 0;
        /// <summary>
        /// Asset keys loaded for dance mode; ReleaseCharaDanceModel returns them to materialData_
        /// and clears the list.
        /// </summary>
        private List<KeyValuePair<MaterialData.Type, int>> danceMaterials_ = new List<KeyValuePair<MaterialData.Type, int>>();

        private bool initPlayerModelMenu_ = false;
        private List<int> playerHairList_ = new List<int>();
        private int playerHairIndex_ = 0;
        private List<int> playerFaceList_ = new List<int>();
        private int playerFaceIndex_ = 0;
        private List<int> playerEyeList_ = new List<int>();
        private int playerEyeIndex_ = 0;
        private List<int> playerTopList_ = new List<int>();
        private int playerTopIndex_ = 0;
        private List<int> playerBottomList_ = new List<int>();
        private int playerBottomIndex_ = 0;

        private bool initInteriorMenu_ = false;
        private List<int> interiorList_ = new List<int>();
        private int interiorIndex_ = 0;
        /// <summary>
        /// Animation switch button; shown only when a kitchen or stage interior is loaded.
        /// </summary>
        private GameObject interiorAnimChangeButtonObj_ = null;
        /// <summary>
        /// Animators found on the loaded interior; InteriorAnimPlay drives all of them with the
        /// same state name.
        /// </summary>
        private List<Animator> loadedInteriorAnimators_ = new List<Animator>();
        private List<KeyValuePair<MaterialData.Type, int>> interiorMaterials_ = new List<KeyValuePair<MaterialData.Type, int>>();
        /// <summary>
        /// Interior id of the loaded object, looked up again in master data on every play or switch
        /// to learn its interior type.
        /// </summary>
        private int loadedInteriorId_ = 0;
        /// <summary>
        /// Index into kitchenAnimName or stageAnimName; reset to 0 on every load.
        /// </summary>
        private int loadedInteriorAnimNo_ = 0;
        /// <summary>
        /// Animator state names that the switch button cycles through for a kitchen; the array
        /// length sets the cycle length.
        /// </summary>
        private string[] kitchenAnimName = { "stop", "cook" };
        private string[] stageAnimName = { "Default", "Fever" };

        private bool initOption_ = false;

        /// <summary>
        /// Label and action for one main menu entry; clicking the bound button stores exec in
        /// mainMenuButton_.
        /// </summary>
        private class DebugExecPair
        {
            public string buttonName { get; private set; }
            public MainMenuButton exec { get; private set; }
            public DebugExecPair(string _buttonName, MainMenuButton _exec)
            {
                buttonName = _buttonName;
                exec = _exec;
            }
        }

        /// <summary>
        /// Display name and Animator state name for one motion; CreateMotionList fills both from
        /// the same clip name.
        /// </summary>
        private class MotionNamePair
        {
            public string apperName { get; private set; }
            public string motionName { get; private set; }

            public MotionNamePair(string apper, string motion)
            {
                apperName = apper;
                motionName = motion;
            }
        }

        /// <summary>
        /// Main menu action written by the menu's buttons; NONE means no pending action.
        /// </summary>
        private enum MainMenuButton : int
        {
            NONE = 0,
            BACK = 1,
            CHARA = 2,
            DANCE = 3,
            PLAYER = 4,
            INTERIOR = 5,
            OPTION = 6,
        }

        /// <summary>
        /// Main screen action written by the back, menu and load buttons; NONE means no pending
        /// action.
        /// </summary>
        private enum MainScreenButton : int
        {
            NONE = 0,
            BACK = 1,
            MENU = 2,
            LOAD = 3,
        }

        //=========================================================
        void Awake()
        {
            // Without the root boot the scene reloads the root scene and returns at once, so none
            // of the references below are set on that path.
            if (!Root.IsRootBoot())
            {
                Util.LoadLevel(Scene.ROOT);
                return;
            }

            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();

            //camera
            Camera bgCamera = transform.Find("Camera/BgCamera").GetComponent<Camera>();
            // All three cameras share one viewport so the background, 3D and UI layers line up.
            Rect port3D = Util.ScreenViewPort();
            bgCamera.rect = port3D;
            // The offset is added to each camera's authored depth. For example, if the deepest
            // existing camera has depth 3, each camera here gains 4, so this scene draws above
            // what is already on screen while its own cameras keep their relative order.
            float sceneDepth = Util.LargestCameraDepth() + 1.0f;
            bgCamera.depth += sceneDepth;

            camera3d_ = transform.Find("Camera/3DCamera").GetComponent<Camera>();
            camera3d_.rect = port3D;
            camera3d_.depth += sceneDepth;
            camera3d_.orthographicSize = default_orthographicSize;

            uiCamera_ = transform.Find("Camera/UICamera").GetComponent<Camera>();
            uiCamera_.rect = port3D;
            uiCamera_.depth += sceneDepth;

            //3d root
            mainObjcet_ = transform.Find("3DLayer/MainObject").gameObject;

            //ui
            bgImage_ = transform.Find("BgCanvas/Bg").GetComponent<Image>();
            uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();

            Transform maskTransform = uiCanvasRect_.Find("RectMask");
            mainScreenObj_ = maskTransform.Find("MainScreen").gameObject;
            mainMenuObj_ = maskTransform.Find("MainMenu").gameObject;
            charaModelMenuObj_ = maskTransform.Find("CharaModelMenu").gameObject;
            charaDanceMenuObj_ = maskTransform.Find("CharaDanceMenu").gameObject;
            playerModelMenuObj_ = maskTransform.Find("PlayerModelMenu").gameObject;
            interiorMenuObj_ = maskTransform.Find("InteriorMenu").gameObject;
            optionMenuObj_ = maskTransform.Find("OptionMenu").gameObject;
            sizePointerRect_ = mainScreenObj_.transform.Find("ScaleBar/Line/Point").GetComponent<RectTransform>();

            // Places the scale bar knob for the default zoom: (5 - 1.2) / 4.8 * 360 = 285.
            UpdateCameraOrthographicSize();

            menuObjs_.Add(mainMenuObj_);
            menuObjs_.Add(charaModelMenuObj_);
            menuObjs_.Add(charaDanceMenuObj_);
            menuObjs_.Add(playerModelMenuObj_);
            menuObjs_.Add(interiorMenuObj_);

            // Every menu starts hidden; InitMainScreen shows only the main screen.
            foreach (GameObject menuObj in menuObjs_)
            {
                menuObj.SetActive(false);
            }
            optionMenuObj_.SetActive(false);

            // Swipe input stays off while this scene runs; Release turns it back on.
            Root.Get().SetSwipeActive(false);
        }

        //=========================================================
        public override void Release()
        {
            Root.Get().SetSwipeActive(true);
        }

        //=========================================================
        public override IEnumerator Drive()
        {
            // The scene ends when MainScreen returns, which happens only on the BACK button.
            yield return MainScreen();
        }

        //=========================================================
        private IEnumerator MainScreen()
        {
            InitMainScreen();

            // Each frame the loop handles at most one pending action, then applies mouse wheel
            // zoom.
            while (true)
            {
                if (mainScreenButton_ != MainScreenButton.NONE)
                {
                    if (mainScreenButton_ == MainScreenButton.BACK)
                    {
                        break;
                    }
                    else if (mainScreenButton_ == MainScreenButton.MENU)
                    {
                        // MainScreen pauses here until MainMenu ends on back, on option or after a
                        // mode is chosen.
                        yield return MainMenu();
                    }
                    else if (mainScreenButton_ == MainScreenButton.LOAD)
                    {
                        if (null != loadFunction)
                        {
                            // The load coroutine runs to completion before the flag is cleared
                            // below, so a button pressed during a load is overwritten by NONE and
                            // ignored.
                            yield return loadFunction();
                        }
                    }
                    // Clearing after each action means a flag set during MENU or LOAD handling is
                    // dropped.
                    mainScreenButton_ = MainScreenButton.NONE;
                }

                //pc input scroll zoom
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                if (0.0f != scroll)
                {
                    camera3d_.orthographicSize -= scroll * 1.0f;
                    if (camera3d_.orthographicSize < min_orthographicSize)
                    {
                        camera3d_.orthographicSize = min_orthographicSize;
                    }
                    if (max_orthographicSize < camera3d_.orthographicSize)
                    {
                        camera3d_.orthographicSize = max_orthographicSize;
                    }
                    UpdateCameraOrthographicSize();
                }

                // Waits one frame so the loop polls once per frame.
                yield return null;
            }
        }

        //=========================================================
        private void InitMainScreen()
        {
            mainScreenObj_.SetActive(true);

            //back button
            Button backButton = mainScreenObj_.transform.Find("BackButton").GetComponent<Button>();
            // Existing listeners are removed so each button keeps exactly one handler.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
            {
                mainScreenButton_ = MainScreenButton.BACK;
            });

            //menu button
            Button menuButton = mainScreenObj_.transform.Find("MenuButton").GetComponent<Button>();
            menuButton.onClick.RemoveAllListeners();
            menuButton.onClick.AddListener(() =>
            {
                mainScreenButton_ = MainScreenButton.MENU;
            });

            //object rotate & move event
            { 
                // Each trigger block keeps its own movePos in the closures, recording where the
                // last pointer event was so a drag applies only the change since then.
                Vector3 movePos = Vector3.zero;
                EventTrigger eventTr = mainScreenObj_.GetComponent<EventTrigger>();
                EventTrigger.Entry entryDown = new EventTrigger.Entry();
                entryDown.eventID = EventTriggerType.PointerDown;
                entryDown.callback.AddListener((eventData) =>
                {
                    // Records the pointer's world position on press so the first drag step does
                    // not jump.
                    movePos = camera3d_.ScreenToWorldPoint(Input.mousePosition);
                });
                eventTr.triggers.Add(entryDown);
                EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                entryDrag.eventID = EventTriggerType.Drag;
                entryDrag.callback.AddListener((eventData) =>
                {
                    Vector3 vector = camera3d_.ScreenToWorldPoint(Input.mousePosition);
                    // Adds the world-space delta of the pointer to the root object, so the model
                    // follows the pointer.
                    mainObjcet_.transform.position += vector - movePos;
                    movePos = vector;
                });
                eventTr.triggers.Add(entryDrag);
            }

            //camera orthographicSize
            {
                EventTrigger eventTr = mainScreenObj_.transform.Find("ScaleBar").GetComponent<EventTrigger>();
                EventTrigger.Entry entryDown = new EventTrigger.Entry();
                entryDown.eventID = EventTriggerType.PointerDown;
                entryDown.callback.AddListener((eventData) =>
                {
                    // The pointer's y is shifted by 180 and clamped to 0..360. For example, y =
                    // 360 gives 180, and the next line turns that into 5 - 4.8 * 180 / 360 = 2.6;
                    // y at or below 180 gives the widest view of 5.
                    float value = Util.Range<float>(Util.GetTouchPosition2DScale().y - 180f, 0f, 360f);
                    camera3d_.orthographicSize = max_orthographicSize - (max_orthographicSize - min_orthographicSize) * value / 360f;
                    // Moves the knob back onto the bar. For size 2.6 that is (5 - 2.6) / 4.8 * 360
                    // = 180, the same value derived from the pointer, so the knob follows the
                    // pointer.
                    UpdateCameraOrthographicSize();
                });
                eventTr.triggers.Add(entryDown);
                EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                entryDrag.eventID = EventTriggerType.Drag;
                entryDrag.callback.AddListener((eventData) =>
                {
                    // Same mapping as on press, so dragging along the bar zooms continuously.
                    float value = Util.Range<float>(Util.GetTouchPosition2DScale().y - 180f, 0f, 360f);
                    camera3d_.orthographicSize = max_orthographicSize - (max_orthographicSize - min_orthographicSize) * value / 360f;
                    UpdateCameraOrthographicSize();
                });
                eventTr.triggers.Add(entryDrag);
            }

            //camera position Y event
            {
                // Vertical drags on this area raise or lower the camera.
                Vector2 movePos = Vector2.zero;
                EventTrigger eventTr = mainScreenObj_.transform.Find("CameraY").GetComponent<EventTrigger>();
                EventTrigger.Entry entryDown = new EventTrigger.Entry();
                entryDown.eventID = EventTriggerType.PointerDown;
                entryDown.callback.AddListener((eventData) =>
                {
                    movePos = Util.GetTouchPosition2DScale();
                });
                eventTr.triggers.Add(entryDown);
                EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                entryDrag.eventID = EventTriggerType.Drag;
                entryDrag.callback.AddListener((eventData) =>
                {
                    Vector2 vector = Util.GetTouchPosition2DScale();
                    // Moves the camera by 0.05 world units per unit of drag; a 20-unit upward drag
                    // lifts it by 1.
                    camera3d_.transform.position += new Vector3(0.0f, (vector.y - movePos.y) * 0.05f, 0.0f);
                    // Re-aims the camera at (0, 1, 0) after each step, so moving it tilts the view
                    // instead of sliding it sideways.
                    camera3d_.transform.LookAt(new Vector3(0.0f, 1.0f, 0.0f));
                    movePos = vector;
                });
                eventTr.triggers.Add(entryDrag);
            }
            //object Y rotate & move event
            {
                Vector2 movePos = Vector2.zero;
                EventTrigger eventTr = mainScreenObj_.transform.Find("RotateY").GetComponent<EventTrigger>();
                EventTrigger.Entry entryDown = new EventTrigger.Entry();
                entryDown.eventID = EventTriggerType.PointerDown;
                entryDown.callback.AddListener((eventData) =>
                {
                    movePos = Util.GetTouchPosition2DScale();
                });
                eventTr.triggers.Add(entryDown);
                EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                entryDrag.eventID = EventTriggerType.Drag;
                entryDrag.callback.AddListener((eventData) =>
                {
                    Vector2 vector = Util.GetTouchPosition2DScale();
                    // Horizontal drags turn the root object about Y; a 30-unit drag to the right
                    // subtracts 30 degrees.
                    mainObjcet_.transform.eulerAngles -= new Vector3(0.0f, vector.x - movePos.x, 0.0f);
                    movePos = vector;
                });
                eventTr.triggers.Add(entryDrag);
            }

            // Clears any action left from an earlier frame so the loop starts idle.
            mainScreenButton_ = MainScreenButton.NONE;
        }

        //=========================================================
        private void CameraResetPosition()
        {
            // Puts the camera 10 units out on +Z at height 1, turned 180 degrees about Y so it
            // faces back toward the origin where the root object sits.
            camera3d_.transform.position = new Vector3(0.0f, 1.0f, 10.0f);
            camera3d_.transform.eulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
        }

        //=========================================================
        private void ObjectResetPosition()
        {
            mainObjcet_.transform.position = Vector3.zero;
            mainObjcet_.transform.eulerAngles = Vector3.zero;
        }

        //=========================================================
        private void UpdateCameraOrthographicSize()
        {
            Vector2 anchorePos = sizePointerRect_.anchoredPosition;
            // Inverse of the scale bar mapping: size 5 puts the knob at 0 and size 0.2 puts it at
            // 360.
            anchorePos.y = (max_orthographicSize - camera3d_.orthographicSize) / (max_orthographicSize - min_orthographicSize) * 360f;
            sizePointerRect_.anchoredPosition = anchorePos;
        }

        //=========================================================
        private IEnumerator MainMenu()
        {
            // The menu loop ends when a choice is made; the mode menus handle their own controls
            // through listeners afterwards.
            InitMainMenu();

            while (true)
            {
                if (mainMenuButton_ != MainMenuButton.NONE)
                {
                    if (mainMenuButton_ == MainMenuButton.BACK)
                    {
                        break;
                    }
                    else if (mainMenuButton_ == MainMenuButton.OPTION)
                    {
                        // Option opens its panel without releasing the loaded object or resetting
                        // the camera.
                        InitOption();
                        break;
                    }
                    else
                    {
                        // Frees the previous mode's object before the new mode installs its own
                        // load and release pair.
                        if (null != releaseFunction)
                        {
                            releaseFunction();
                        }
                        // Camera and object transforms reset so each mode starts from the same
                        // view.
                        CameraResetPosition();
                        ObjectResetPosition();

                        if (mainMenuButton_ == MainMenuButton.CHARA)
                        {
                            InitCharaModelMenu();
                            break;
                        }
                        else if (mainMenuButton_ == MainMenuButton.DANCE)
                        {
                            InitCharaDanceMenu();
                            break;
                        }
                        else if (mainMenuButton_ == MainMenuButton.PLAYER)
                        {
                            InitPlayerModelMenu();
                            break;
                        }
                        else if (mainMenuButton_ == MainMenuButton.INTERIOR)
                        {
                            InitInteriorMenu();
                            break;
                        }
                    }
                    // Reached only if the value matched none of the branches; it is cleared so the
                    // loop waits again.
                    mainMenuButton_ = MainMenuButton.NONE;
                }

                yield return null;
            }

            // Runs on every exit path; the mode menus have already hidden this object, so this
            // mainly covers back and option.
            mainMenuObj_.SetActive(false);
        }

        //=========================================================
        private void InitMainMenu()
        {
            mainMenuObj_.SetActive(true);

            //back button
            Button backButton = mainMenuObj_.transform.Find("BackButton").GetComponent<Button>();
            // Existing listeners are removed so the back button keeps exactly one handler.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
            {
                mainMenuButton_ = MainMenuButton.BACK;
            });

            // The scroll view, its pooled buttons and the entry list are built on the first visit
            // only; later visits reuse them as they are.
            if (null == mainMenuScroll_)
            {
                mainMenuScroll_ = new SavingScrollObject(mainMenuObj_.transform.Find("Window"), 380f, 700f);
                // Layout values are chained on the scroll object before any content is added.
                mainMenuScroll_.Position(10f, -10f).Padding(10, 10).Spacing(10f);

                GameObject buttonPrefab = Resources.Load<GameObject>("Prefab/DebugCharaCheck/MainMenuButton");
                // Ten button instances are created for five entries; each is passed to the scroll
                // object with UpdateMainMenuOne as its update callback.
                for (int i = 0; i < 10; i++)
                {
                    GameObject obj = Util.InstantiateGameObject(buttonPrefab);
                    RectTransform rectTr = obj.GetComponent<RectTransform>();
                    mainMenuScroll_.AddObject(obj, rectTr.sizeDelta, UpdateMainMenuOne);
                    mainMenuScrollRect_.Add(rectTr);
                }

                // Entry order here is the order shown in the menu; each entry maps to the action
                // stored when its button is clicked.
                mainMenuExecPairs_.Add(new DebugExecPair("キャラ", MainMenuButton.CHARA));
                mainMenuExecPairs_.Add(new DebugExecPair("ダンス", MainMenuButton.DANCE));
                mainMenuExecPairs_.Add(new DebugExecPair("プレイヤー", MainMenuButton.PLAYER));
                mainMenuExecPairs_.Add(new DebugExecPair("インテリア", MainMenuButton.INTERIOR));
                mainMenuExecPairs_.Add(new DebugExecPair("オプション", MainMenuButton.OPTION));

                // Commits the entry count (five) to the scroll object.
                mainMenuScroll_.ObjectCommit(mainMenuExecPairs_.Count);
            }

            // Clears any earlier choice so reopening the menu does not act on it again.
            mainMenuButton_ = MainMenuButton.NONE;
        }

        //=========================================================
        private void UpdateMainMenuOne(int index, int count)
        {
            // The first argument picks the pooled button and the second picks the entry to show on
            // it.
            RectTransform rectTr = this.mainMenuScrollRect_[index];
            DebugExecPair pair = this.mainMenuExecPairs_[count];

            Text nameText = rectTr.Find("Text").GetComponent<Text>();
            nameText.text = pair.buttonName;

            Button button = rectTr.GetComponent<Button>();
            // Listeners are replaced so a button bound again carries only the handler for its
            // current entry.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                // The closure holds this entry, so the click reports that entry's action.
                mainMenuButton_ = pair.exec;
            });
        }

        //=========================================================
        private void InitCharaModelMenu()
        {
            //他のメニューは非表示
            foreach (GameObject menuObj in menuObjs_)
            {
                // Hides the main menu and every other mode menu before showing this one.
                menuObj.SetActive(false);
            }

            //操作メニュー
            charaModelMenuObj_.SetActive(true);

            //非表示メニュー
            Transform hideMenu = charaModelMenuObj_.transform.Find("HideMenu");
            //非表示ボタン
            Text hideText = charaModelMenuObj_.transform.Find("HideButton/Text").GetComponent<Text>();
            // The collapsible part is shown again on every entry, whatever state it was left in.
            hideMenu.gameObject.SetActive(true);
            hideText.text = "HIDE";

            // Fills the shared motion lists if no other menu has done so.
            CreateMotionList();

            // Lists and listeners are built only once; AddListener adds rather than replaces, so
            // repeating this on each visit would stack handlers and step several times per click.
            if (!initCharaModelMenu_)
            {
                //モデルリスト
                foreach (var pair in masterData_.mCharaModel.dict.OrderBy(s => s.Key))
                {
                    charaModelList_.Add(pair.Key);
                }
                //モデル選択
                {
                    Transform modelTr = hideMenu.Find("Model");
                    Text nameText = hideMenu.Find("NameWindow/NameText").GetComponent<Text>();
                    Text numberText = modelTr.Find("NumberWindow/NumberText").GetComponent<Text>();
                    Button plus100Button = modelTr.Find("PlusButton").GetComponent<Button>();
                    // The four buttons step the index by +1, +10, -1 and -10, and
                    // UpdateCharaModelText clamps the result into the list.
                    plus100Button.onClick.AddListener(() =>
                    {
                        charaModelIndex_ += 1;
                        UpdateCharaModelText(nameText, numberText);
                    });
                    Button plus10Button = modelTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        charaModelIndex_ += 10;
                        UpdateCharaModelText(nameText, numberText);
                    });
                    Button minus100Button = modelTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        charaModelIndex_ -= 1;
                        UpdateCharaModelText(nameText, numberText);
                    });
                    Button minus10Button = modelTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        charaModelIndex_ -= 10;
                        UpdateCharaModelText(nameText, numberText);
                    });
                    // Shows the first model before any button is pressed.
                    UpdateCharaModelText(nameText, numberText);
                }
                //モーション選択
                {
                    // The motion and face rows belong to the menu itself rather than HideMenu, so
                    // they stay visible when HideMenu is collapsed.
                    Transform motionTr = charaModelMenuObj_.transform.Find("Motion");
                    Text nameText = motionTr.Find("NumberWindow/Text").GetComponent<Text>();
                    Button plus100Button = motionTr.Find("PlusButton").GetComponent<Button>();
                    plus100Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ += 1;
                        // Playback on an already loaded model changes at once, without a reload.
                        UpdateCharaMotionText(nameText);
                    });
                    Button plus10Button = motionTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ += 10;
                        UpdateCharaMotionText(nameText);
                    });
                    Button minus100Button = motionTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ -= 1;
                        UpdateCharaMotionText(nameText);
                    });
                    Button minus10Button = motionTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ -= 10;
                        UpdateCharaMotionText(nameText);
                    });
                    UpdateCharaMotionText(nameText);
                }
                //フェイス選択
                {
                    Transform faceTr = charaModelMenuObj_.transform.Find("Face");
                    Text nameText = faceTr.Find("NumberWindow/Text").GetComponent<Text>();
                    Button plus100Button = faceTr.Find("PlusButton").GetComponent<Button>();
                    plus100Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ += 1;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button plus10Button = faceTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ += 10;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button minus100Button = faceTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ -= 1;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button minus10Button = faceTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ -= 10;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    UpdateCharaFaceMotionText(nameText);
                }
                //Loadボタン
                Button loadButton = hideMenu.Find("LoadButton").GetComponent<Button>();
                // Only sets the flag; MainScreen's loop runs the installed load coroutine on its
                // next frame.
                loadButton.onClick.AddListener(() =>
                {
                    mainScreenButton_ = MainScreenButton.LOAD;
                });

                //パラメーターリセットボタン
                Button defaultButton = charaModelMenuObj_.transform.Find("DefaultButton").GetComponent<Button>();
                // Restores the default zoom, camera and object pose, and restarts the selected
                // motions from their start.
                defaultButton.onClick.AddListener(() =>
                {
                    camera3d_.orthographicSize = default_orthographicSize;
                    UpdateCameraOrthographicSize();
                    CameraResetPosition();
                    ObjectResetPosition();
                    if (null != charaModel_)
                    {
                        // Starts the selected body and face motions again from time 0.
                        charaModel_.PlayStartTime(charaMotionList_[charaMotionIndex_].motionName, 0.0f);
                        charaModel_.FacePlayStartTime(charaFaceMotionList_[charaFaceMotionIndex_].motionName, 0.0f);
                    }
                });

                //非表示ボタン
                Button hideButton = charaModelMenuObj_.transform.Find("HideButton").GetComponent<Button>();
                hideButton.onClick.AddListener(() =>
                {
                    // Toggles HideMenu, and the button text always names the action the next press
                    // will perform.
                    if (hideMenu.gameObject.activeSelf)
                    {
                        hideMenu.gameObject.SetActive(false);
                        hideText.text = "SHOW";
                    }
                    else
                    {
                        hideMenu.gameObject.SetActive(true);
                        hideText.text = "HIDE";
                    }
                });

                initCharaModelMenu_ = true;
            }

            //関数
            loadFunction = LoadCharaModel;
            releaseFunction = ReleaseCharaModel;
        }

        private void CreateMotionList()
        {
            if (initCharaMotionMenu_)
            {
                return;
            }

            // Each clip in the common controller becomes one entry whose label and state name are
            // both the clip name; face clips come from the face controller.
            RuntimeAnimatorController anim = materialData_.GetCharaCommonAnimCtrl();
            AnimationClip[] clipArray = anim.animationClips;
            foreach (AnimationClip clip in clipArray)
            {
                charaMotionList_.Add(new MotionNamePair(clip.name, clip.name));
            }

            RuntimeAnimatorController faceAnim = materialData_.GetCharaFaceAnimCtrl();
            AnimationClip[] faceClipArray = faceAnim.animationClips;
            foreach (AnimationClip clip in faceClipArray)
            {
                charaFaceMotionList_.Add(new MotionNamePair(clip.name, clip.name));
            }

            initCharaMotionMenu_ = true;
        }

        //=========================================================
        private void UpdateCharaModelText(Text nameText, Text numberText)
        {
            // Clamps the stepped index. With 25 models, index 20 + 10 = 30 becomes 24; index 3 -
            // 10 = -7 becomes 0.
            if (charaModelList_.Count <= charaModelIndex_)
            {
                charaModelIndex_ = charaModelList_.Count - 1;
            }
            else if (charaModelIndex_ < 0)
            {
                charaModelIndex_ = 0;
            }

            int modelId = charaModelList_[charaModelIndex_];
            // The master record supplies the display name; the number field shows the id, not the
            // index.
            MCharaModel.One mce = masterData_.mCharaModel.Get(modelId);
            nameText.text = mce.name;
            numberText.text = modelId.ToString();
        }

        //=========================================================
        private void UpdateCharaMotionText(Text nameText)
        {
            // Same clamping as for models, then the label is refreshed and the motion played on
            // any loaded model.
            if (charaMotionList_.Count <= charaMotionIndex_)
            {
                charaMotionIndex_ = charaMotionList_.Count - 1;
            }
            else if (charaMotionIndex_ < 0)
            {
                charaMotionIndex_ = 0;
            }

            MotionNamePair motionName = charaMotionList_[charaMotionIndex_];
            nameText.text = motionName.apperName;

            if (null != charaModel_)
            {
                charaModel_.Play(motionName.motionName);
            }
        }

        //=========================================================
        private void UpdateCharaFaceMotionText(Text nameText)
        {
            // Same clamping for the face motion index, then the face motion is played on any
            // loaded model.
            if (charaFaceMotionList_.Count <= charaFaceMotionIndex_)
            {
                charaFaceMotionIndex_ = charaFaceMotionList_.Count - 1;
            }
            else if (charaFaceMotionIndex_ < 0)
            {
                charaFaceMotionIndex_ = 0;
            }

            MotionNamePair motionName = charaFaceMotionList_[charaFaceMotionIndex_];
            nameText.text = motionName.apperName;

            if (null != charaModel_)
            {
                charaModel_.FacePlay(motionName.motionName);
            }
        }

        //=========================================================
        private IEnumerator LoadCharaModel()
        {
            // The id is read before releasing so the selection in effect at the moment of the
            // request is used.
            int chara_model_id = charaModelList_[charaModelIndex_];

            ReleaseCharaModel();

            // An empty holder under the root object; SetParent with false keeps its local zero
            // transform, so it sits at the root's origin.
            charaModelObj_ = new GameObject();
            charaModelObj_.transform.SetParent(mainObjcet_.transform, false);

            CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
            // Shadow is turned off for this viewer's models.
            modelSetting.shadow = false;

            charaModel_ = new CharaModel();
            // Waits for the model to finish building before starting any playback on it.
            yield return charaModel_.CreateDancer(this, chara_model_id, charaModelObj_.transform, modelSetting);

            // Applies the currently selected body and face motions to the new model.
            charaModel_.Play(charaMotionList_[charaMotionIndex_].motionName);
            charaModel_.FacePlay(charaFaceMotionList_[charaFaceMotionIndex_].motionName);
        }

        //=========================================================
        private void ReleaseCharaModel()
        {
            // Both the model and its holder are cleared together, so after this call charaModel_
            // and charaModelObj_ are null.
            if (null != charaModel_)
            {
                charaModel_.Release();
                charaModel_ = null;
                Util.DestroyGameObject(charaModelObj_);
                charaModelObj_ = null;
            }
        }

        //=========================================================
        private void InitCharaDanceMenu()
        {
            //他のメニューは非表示
            foreach (GameObject menuObj in menuObjs_)
            {
                // Same hide-all and reset pattern as the character model menu.
                menuObj.SetActive(false);
            }

            //操作メニュー
            charaDanceMenuObj_.SetActive(true);

            //非表示メニュー
            Transform hideMenu = charaDanceMenuObj_.transform.Find("HideMenu");
            //非表示ボタン
            Text hideText = charaDanceMenuObj_.transform.Find("HideButton/Text").GetComponent<Text>();
            hideMenu.gameObject.SetActive(true);
            hideText.text = "HIDE";

            // Built once, for the same reason as the other menus.
            if (!initCharaDanceMenu_)
            {
                //カードリスト
                foreach (var pair in masterData_.mCard.dict.OrderBy(s => s.Key))
                {
                    danceCardList_.Add(pair.Key);
                }
                //ダンスカード選択
                {
                    Transform cardTr = hideMenu.Find("Card");
                    Text nameText = hideMenu.Find("NameWindow/NameText").GetComponent<Text>();
                    Text numberText = cardTr.Find("NumberWindow/NumberText").GetComponent<Text>();
                    Button plus100Button = cardTr.Find("PlusButton").GetComponent<Button>();
                    // Steps of +1, +10, -1 and -10; UpdateDanceCardText clamps and refreshes.
                    plus100Button.onClick.AddListener(() =>
                    {
                        danceCardIndex_ += 1;
                        UpdateDanceCardText(nameText, numberText);
                    });
                    Button plus10Button = cardTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        danceCardIndex_ += 10;
                        UpdateDanceCardText(nameText, numberText);
                    });
                    Button minus100Button = cardTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        danceCardIndex_ -= 1;
                        UpdateDanceCardText(nameText, numberText);
                    });
                    Button minus10Button = cardTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        danceCardIndex_ -= 10;
                        UpdateDanceCardText(nameText, numberText);
                    });
                    UpdateDanceCardText(nameText, numberText);
                }
                //Loadボタン
                Button loadButton = hideMenu.Find("LoadButton").GetComponent<Button>();
                loadButton.onClick.AddListener(() =>
                {
                    mainScreenButton_ = MainScreenButton.LOAD;
                });
                
                //パラメーターリセットボタン
                Button defaultButton = charaDanceMenuObj_.transform.Find("DefaultButton").GetComponent<Button>();
                // Resets the view and restarts the dance from time 0 using the fixed Body and Face
                // states rather than the motion lists.
                defaultButton.onClick.AddListener(() =>
                {
                    camera3d_.orthographicSize = default_orthographicSize;
                    UpdateCameraOrthographicSize();
                    CameraResetPosition();
                    ObjectResetPosition();

                    if (null != charaModel_)
                    {
                        charaModel_.PlayStartTime("Body", 0.0f);
                        charaModel_.FacePlayStartTime("Face", 0.0f);
                    }
                });

                //非表示ボタン
                Button hideButton = charaDanceMenuObj_.transform.Find("HideButton").GetComponent<Button>();
                hideButton.onClick.AddListener(() =>
                {
                    if (hideMenu.gameObject.activeSelf)
                    {
                        hideMenu.gameObject.SetActive(false);
                        hideText.text = "SHOW";
                    }
                    else
                    {
                        hideMenu.gameObject.SetActive(true);
                        hideText.text = "HIDE";
                    }
                });

                initCharaDanceMenu_ = true;
            }

            //関数
            loadFunction = LoadCharaDanceModel;
            releaseFunction = ReleaseCharaDanceModel;
        }

        //=========================================================
        private void UpdateDanceCardText(Text nameText, Text numberText)
        {
            // Clamps the index into the card list, as for models.
            if (danceCardList_.Count <= danceCardIndex_)
            {
                danceCardIndex_ = danceCardList_.Count - 1;
            }
            else if (danceCardIndex_ < 0)
            {
                danceCardIndex_ = 0;
            }

            int cardId = danceCardList_[danceCardIndex_];
            MCard.One mce = masterData_.mCard.Get(cardId);

            // Cards with a positive dance_id get a star prefix in their name.
            if (0 < mce.dance_id)
            {
                nameText.text = "☆" + mce.Name();
            }
            else
            {
                nameText.text = mce.Name();
            }
            numberText.text = cardId.ToString();
        }

        //=========================================================
        private IEnumerator LoadCharaDanceModel()
        {
            // The card supplies the avatar and dance ids; they are read before the previous model
            // is released.
            int card_id = danceCardList_[danceCardIndex_];
            MCard.One mCard = masterData_.mCard.Get(card_id);
            int avatar_id = mCard.avatar_id;
            int dance_id = mCard.dance_id;

            ReleaseCharaDanceModel();

            // A card without its own avatar (id 0 or less) falls back to its character's default
            // avatar.
            if (avatar_id <= 0)
            {
                avatar_id = masterData_.mChara.Get(mCard.chara_id).default_avatar;
            }

            charaModelObj_ = new GameObject();
            charaModelObj_.transform.SetParent(mainObjcet_.transform, false);

            // A cached controller is used if present; otherwise it is loaded and looked up again.
            RuntimeAnimatorController baseAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);
            if (null == baseAnim)
            {
                yield return materialData_.LoadCharaDanceAnimCtrl(dance_id);
                baseAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);
            }
            // If the controller still cannot be obtained, the coroutine stops without creating a
            // model.
            if (null == baseAnim)
            {
                yield break;
            }
            // Recorded only after a successful fetch, so the release later returns only what this
            // mode obtained.
            danceMaterials_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CharaDanceAnim, dance_id));

            //Bodyに切り替えてダンスアニメ再生
            CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
            // The same dance controller drives body and face, through its Body and Face states.
            modelSetting.baseAnim = baseAnim;
            modelSetting.faceAnim = baseAnim;
            modelSetting.springBone = true;

            charaModel_ = new CharaModel();
            yield return charaModel_.CreateDancer(this, avatar_id, charaModelObj_.transform, modelSetting);

            // Starts the dance on both layers as soon as the model exists.
            charaModel_.Play("Body");
            charaModel_.FacePlay("Face");
        }

        //=========================================================
        private void ReleaseCharaDanceModel()
        {
            // Destroys the model and holder if a model exists.
            if (null != charaModel_)
            {
                charaModel_.Release();
                charaModel_ = null;
                Util.DestroyGameObject(charaModelObj_);
                charaModelObj_ = null;
            }
            // The recorded assets are handed back whether or not a model was built, and the list
            // is cleared so a later release does not hand them back twice.
            materialData_.ReleaseTypeValue(danceMaterials_);
            danceMaterials_.Clear();
        }

        //=========================================================
        private void InitPlayerModelMenu()
        {
            //他のメニューは非表示
            foreach (GameObject menuObj in menuObjs_)
            {
                menuObj.SetActive(false);
            }

            //操作メニュー
            playerModelMenuObj_.SetActive(true);

            //非表示メニュー
            Transform hideMenu = playerModelMenuObj_.transform.Find("HideMenu");
            //非表示ボタン
            Text hideText = playerModelMenuObj_.transform.Find("HideButton/Text").GetComponent<Text>();
            hideMenu.gameObject.SetActive(true);
            hideText.text = "HIDE";

            CreateMotionList();

            // Built once, like the other menus; motion lists come from CreateMotionList above.
            if (!initPlayerModelMenu_)
            {
                //アバターリスト
                foreach (var pair in masterData_.mAvatar.dict.OrderBy(s => s.Key))
                {
                    // Sorts every avatar record into one list per part type; records of any other
                    // type are left out.
                    if (MAvatar.Type.HAIR == pair.Value.type)
                    {
                        playerHairList_.Add(pair.Key);
                    }
                    else if (MAvatar.Type.FACE == pair.Value.type)
                    {
                        playerFaceList_.Add(pair.Key);
                    }
                    else if (MAvatar.Type.EYE == pair.Value.type)
                    {
                        playerEyeList_.Add(pair.Key);
                    }
                    else if (MAvatar.Type.TOP == pair.Value.type)
                    {
                        playerTopList_.Add(pair.Key);
                    }
                    else if (MAvatar.Type.BOTTOM == pair.Value.type)
                    {
                        playerBottomList_.Add(pair.Key);
                    }
                }
                {
                    // One name window is shared by all five part rows, so it shows the name of the
                    // part whose row was changed last.
                    Text nameText = hideMenu.Find("NameWindow/NameText").GetComponent<Text>();
                    //髪
                    {
                        Transform tr = hideMenu.Find("HairModel");
                        Text numberText = tr.Find("NumberWindow/NumberText").GetComponent<Text>();
                        Button plus100Button = tr.Find("PlusButton").GetComponent<Button>();
                        // Each part row has the same four step buttons (+1, +10, -1, -10), each
                        // updating its own index and label.
                        plus100Button.onClick.AddListener(() =>
                        {
                            playerHairIndex_ += 1;
                            UpdatePlayerHairText(nameText, numberText);
                        });
                        Button plus10Button = tr.Find("PlusButton2").GetComponent<Button>();
                        plus10Button.onClick.AddListener(() =>
                        {
                            playerHairIndex_ += 10;
                            UpdatePlayerHairText(nameText, numberText);
                        });
                        Button minus100Button = tr.Find("MinusButton").GetComponent<Button>();
                        minus100Button.onClick.AddListener(() =>
                        {
                            playerHairIndex_ -= 1;
                            UpdatePlayerHairText(nameText, numberText);
                        });
                        Button minus10Button = tr.Find("MinusButton2").GetComponent<Button>();
                        minus10Button.onClick.AddListener(() =>
                        {
                            playerHairIndex_ -= 10;
                            UpdatePlayerHairText(nameText, numberText);
                        });
                        UpdatePlayerHairText(nameText, numberText);
                    }
                    //顔
                    {
                        Transform tr = hideMenu.Find("FaceModel");
                        Text numberText = tr.Find("NumberWindow/NumberText").GetComponent<Text>();
                        Button plus100Button = tr.Find("PlusButton").GetComponent<Button>();
                        plus100Button.onClick.AddListener(() =>
                        {
                            playerFaceIndex_ += 1;
                            UpdatePlayerFaceText(nameText, numberText);
                        });
                        Button plus10Button = tr.Find("PlusButton2").GetComponent<Button>();
                        plus10Button.onClick.AddListener(() =>
                        {
                            playerFaceIndex_ += 10;
                            UpdatePlayerFaceText(nameText, numberText);
                        });
                        Button minus100Button = tr.Find("MinusButton").GetComponent<Button>();
                        minus100Button.onClick.AddListener(() =>
                        {
                            playerFaceIndex_ -= 1;
                            UpdatePlayerFaceText(nameText, numberText);
                        });
                        Button minus10Button = tr.Find("MinusButton2").GetComponent<Button>();
                        minus10Button.onClick.AddListener(() =>
                        {
                            playerFaceIndex_ -= 10;
                            UpdatePlayerFaceText(nameText, numberText);
                        });
                        UpdatePlayerFaceText(nameText, numberText);
                    }
                    //目
                    {
                        Transform tr = hideMenu.Find("EyeModel");
                        Text numberText = tr.Find("NumberWindow/NumberText").GetComponent<Text>();
                        Button plus100Button = tr.Find("PlusButton").GetComponent<Button>();
                        plus100Button.onClick.AddListener(() =>
                        {
                            playerEyeIndex_ += 1;
                            UpdatePlayerEyeText(nameText, numberText);
                        });
                        Button plus10Button = tr.Find("PlusButton2").GetComponent<Button>();
                        plus10Button.onClick.AddListener(() =>
                        {
                            playerEyeIndex_ += 10;
                            UpdatePlayerEyeText(nameText, numberText);
                        });
                        Button minus100Button = tr.Find("MinusButton").GetComponent<Button>();
                        minus100Button.onClick.AddListener(() =>
                        {
                            playerEyeIndex_ -= 1;
                            UpdatePlayerEyeText(nameText, numberText);
                        });
                        Button minus10Button = tr.Find("MinusButton2").GetComponent<Button>();
                        minus10Button.onClick.AddListener(() =>
                        {
                            playerEyeIndex_ -= 10;
                            UpdatePlayerEyeText(nameText, numberText);
                        });
                        UpdatePlayerEyeText(nameText, numberText);
                    }
                    //トップ
                    {
                        Transform tr = hideMenu.Find("TopModel");
                        Text numberText = tr.Find("NumberWindow/NumberText").GetComponent<Text>();
                        Button plus100Button = tr.Find("PlusButton").GetComponent<Button>();
                        plus100Button.onClick.AddListener(() =>
                        {
                            playerTopIndex_ += 1;
                            UpdatePlayerTopText(nameText, numberText);
                        });
                        Button plus10Button = tr.Find("PlusButton2").GetComponent<Button>();
                        plus10Button.onClick.AddListener(() =>
                        {
                            playerTopIndex_ += 10;
                            UpdatePlayerTopText(nameText, numberText);
                        });
                        Button minus100Button = tr.Find("MinusButton").GetComponent<Button>();
                        minus100Button.onClick.AddListener(() =>
                        {
                            playerTopIndex_ -= 1;
                            UpdatePlayerTopText(nameText, numberText);
                        });
                        Button minus10Button = tr.Find("MinusButton2").GetComponent<Button>();
                        minus10Button.onClick.AddListener(() =>
                        {
                            playerTopIndex_ -= 10;
                            UpdatePlayerTopText(nameText, numberText);
                        });
                        UpdatePlayerTopText(nameText, numberText);
                    }
                    //ボトム
                    {
                        // The row is found under this exact child name.
                        Transform tr = hideMenu.Find("ButtomModel");
                        Text numberText = tr.Find("NumberWindow/NumberText").GetComponent<Text>();
                        Button plus100Button = tr.Find("PlusButton").GetComponent<Button>();
                        plus100Button.onClick.AddListener(() =>
                        {
                            playerBottomIndex_ += 1;
                            UpdatePlayerButtomText(nameText, numberText);
                        });
                        Button plus10Button = tr.Find("PlusButton2").GetComponent<Button>();
                        plus10Button.onClick.AddListener(() =>
                        {
                            playerBottomIndex_ += 10;
                            UpdatePlayerButtomText(nameText, numberText);
                        });
                        Button minus100Button = tr.Find("MinusButton").GetComponent<Button>();
                        minus100Button.onClick.AddListener(() =>
                        {
                            playerBottomIndex_ -= 1;
                            UpdatePlayerButtomText(nameText, numberText);
                        });
                        Button minus10Button = tr.Find("MinusButton2").GetComponent<Button>();
                        minus10Button.onClick.AddListener(() =>
                        {
                            playerBottomIndex_ -= 10;
                            UpdatePlayerButtomText(nameText, numberText);
                        });
                        UpdatePlayerButtomText(nameText, numberText);
                    }
                }
                //モーション選択
                {
                    // These rows step the same shared indices as the character model menu and play
                    // on whatever model is loaded.
                    Transform motionTr = playerModelMenuObj_.transform.Find("Motion");
                    Text nameText = motionTr.Find("NumberWindow/Text").GetComponent<Text>();
                    Button plus100Button = motionTr.Find("PlusButton").GetComponent<Button>();
                    plus100Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ += 1;
                        UpdateCharaMotionText(nameText);
                    });
                    Button plus10Button = motionTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ += 10;
                        UpdateCharaMotionText(nameText);
                    });
                    Button minus100Button = motionTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ -= 1;
                        UpdateCharaMotionText(nameText);
                    });
                    Button minus10Button = motionTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        charaMotionIndex_ -= 10;
                        UpdateCharaMotionText(nameText);
                    });
                    UpdateCharaMotionText(nameText);
                }
                //フェイス選択
                {
                    Transform faceTr = playerModelMenuObj_.transform.Find("Face");
                    Text nameText = faceTr.Find("NumberWindow/Text").GetComponent<Text>();
                    Button plus100Button = faceTr.Find("PlusButton").GetComponent<Button>();
                    plus100Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ += 1;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button plus10Button = faceTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ += 10;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button minus100Button = faceTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ -= 1;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    Button minus10Button = faceTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        charaFaceMotionIndex_ -= 10;
                        UpdateCharaFaceMotionText(nameText);
                    });
                    UpdateCharaFaceMotionText(nameText);
                }
                //Loadボタン
                Button loadButton = hideMenu.Find("LoadButton").GetComponent<Button>();
                // Only sets the flag; MainScreen then runs LoadPlayerModel.
                loadButton.onClick.AddListener(() =>
                {
                    mainScreenButton_ = MainScreenButton.LOAD;
                });

                //パラメーターリセットボタン
                Button defaultButton = playerModelMenuObj_.transform.Find("DefaultButton").GetComponent<Button>();
                // Same reset as the character model menu: view, pose and restart of the selected
                // motions.
                defaultButton.onClick.AddListener(() =>
                {
                    camera3d_.orthographicSize = default_orthographicSize;
                    UpdateCameraOrthographicSize();
                    CameraResetPosition();
                    ObjectResetPosition();
                    if (null != charaModel_)
                    {
                        charaModel_.PlayStartTime(charaMotionList_[charaMotionIndex_].motionName, 0.0f);
                        charaModel_.FacePlayStartTime(charaFaceMotionList_[charaFaceMotionIndex_].motionName, 0.0f);
                    }
                });

                //非表示ボタン
                Button hideButton = playerModelMenuObj_.transform.Find("HideButton").GetComponent<Button>();
                hideButton.onClick.AddListener(() =>
                {
                    if (hideMenu.gameObject.activeSelf)
                    {
                        hideMenu.gameObject.SetActive(false);
                        hideText.text = "SHOW";
                    }
                    else
                    {
                        hideMenu.gameObject.SetActive(true);
                        hideText.text = "HIDE";
                    }
                });

                initPlayerModelMenu_ = true;
            }

            //関数
            loadFunction = LoadPlayerModel;
            releaseFunction = ReleasePlayerModel;
        }

        //=========================================================
        private void UpdatePlayerHairText(Text nameText, Text numberText)
        {
            // Clamps into the hair list and shows the avatar name plus the part prefix and id; the
            // face, eye, top and bottom versions below follow the same steps.
            if (playerHairList_.Count <= playerHairIndex_)
            {
                playerHairIndex_ = playerHairList_.Count - 1;
            }
            else if (playerHairIndex_ < 0)
            {
                playerHairIndex_ = 0;
            }

            int avatarId = playerHairList_[playerHairIndex_];
            MAvatar.One mavatar = masterData_.mAvatar.Get(avatarId);
            nameText.text = mavatar.name;
            numberText.text = "HAIR:" + avatarId;
        }

        //=========================================================
        private void UpdatePlayerFaceText(Text nameText, Text numberText)
        {
            if (playerFaceList_.Count <= playerFaceIndex_)
            {
                playerFaceIndex_ = playerFaceList_.Count - 1;
            }
            else if (playerFaceIndex_ < 0)
            {
                playerFaceIndex_ = 0;
            }

            int avatarId = playerFaceList_[playerFaceIndex_];
            MAvatar.One mavatar = masterData_.mAvatar.Get(avatarId);
            nameText.text = mavatar.name;
            numberText.text = "FACE:" + avatarId;
        }

        //=========================================================
        private void UpdatePlayerEyeText(Text nameText, Text numberText)
        {
            if (playerEyeList_.Count <= playerEyeIndex_)
            {
                playerEyeIndex_ = playerEyeList_.Count - 1;
            }
            else if (playerEyeIndex_ < 0)
            {
                playerEyeIndex_ = 0;
            }

            int avatarId = playerEyeList_[playerEyeIndex_];
            MAvatar.One mavatar = masterData_.mAvatar.Get(avatarId);
            nameText.text = mavatar.name;
            numberText.text = "EYE:" + avatarId;
        }

        //=========================================================
        private void UpdatePlayerTopText(Text nameText, Text numberText)
        {
            if (playerTopList_.Count <= playerTopIndex_)
            {
                playerTopIndex_ = playerTopList_.Count - 1;
            }
            else if (playerTopIndex_ < 0)
            {
                playerTopIndex_ = 0;
            }

            int avatarId = playerTopList_[playerTopIndex_];
            MAvatar.One mavatar = masterData_.mAvatar.Get(avatarId);
            nameText.text = mavatar.name;
            numberText.text = "TOP:" + avatarId;
        }

        //=========================================================
        private void UpdatePlayerButtomText(Text nameText, Text numberText)
        {
            if (playerBottomList_.Count <= playerBottomIndex_)
            {
                playerBottomIndex_ = playerBottomList_.Count - 1;
            }
            else if (playerBottomIndex_ < 0)
            {
                playerBottomIndex_ = 0;
            }

            int avatarId = playerBottomList_[playerBottomIndex_];
            MAvatar.One mavatar = masterData_.mAvatar.Get(avatarId);
            nameText.text = mavatar.name;
            numberText.text = "BUTTOM:" + avatarId;
        }

        //=========================================================
        private IEnumerator LoadPlayerModel()
        {
            // One avatar id per part, keyed by the MAvatar.Type value, read from the current index
            // of each part list.
            Dictionary<int, int> avatar = new Dictionary<int, int>();
            avatar[MAvatar.Type.HAIR] = playerHairList_[playerHairIndex_];
            avatar[MAvatar.Type.FACE] = playerFaceList_[playerFaceIndex_];
            avatar[MAvatar.Type.EYE] = playerEyeList_[playerEyeIndex_];
            avatar[MAvatar.Type.TOP] = playerTopList_[playerTopIndex_];
            avatar[MAvatar.Type.BOTTOM] = playerBottomList_[playerBottomIndex_];

            // Released after the ids are read, so the new build uses the selections made before
            // the request.
            ReleasePlayerModel();

            charaModelObj_ = new GameObject();
            charaModelObj_.transform.SetParent(mainObjcet_.transform, false);

            charaModel_ = new CharaModel();
            // Builds the player from the five part ids and waits until it is ready.
            yield return charaModel_.CreatePlayer(this, avatar, charaModelObj_.transform);

            // Applies the shared body and face motion selections.
            charaModel_.Play(charaMotionList_[charaMotionIndex_].motionName);
            charaModel_.FacePlay(charaFaceMotionList_[charaFaceMotionIndex_].motionName);
        }

        //=========================================================
        private void ReleasePlayerModel()
        {
            // Same teardown as ReleaseCharaModel.
            if (null != charaModel_)
            {
                charaModel_.Release();
                charaModel_ = null;
                Util.DestroyGameObject(charaModelObj_);
                charaModelObj_ = null;
            }
        }

        //=========================================================
        private void InitInteriorMenu()
        {
            //他のメニューは非表示
            foreach (GameObject menuObj in menuObjs_)
            {
                // Same hide-all and reset pattern as the other mode menus.
                menuObj.SetActive(false);
            }

            //操作メニュー
            interiorMenuObj_.SetActive(true);

            //非表示メニュー
            Transform hideMenu = interiorMenuObj_.transform.Find("HideMenu");
            //非表示ボタン
            Text hideText = interiorMenuObj_.transform.Find("HideButton/Text").GetComponent<Text>();
            hideMenu.gameObject.SetActive(true);
            hideText.text = "HIDE";

            // Lists and listeners are built once per scene.
            if (!initInteriorMenu_)
            {
                //インテリアリスト
                foreach (var pair in masterData_.mInterior.dict.OrderBy(s => s.Key))
                {
                    interiorList_.Add(pair.Key);
                }
                //インテリア選択
                {
                    Transform interiorTr = hideMenu.Find("Interior");
                    Text nameText = hideMenu.Find("NameWindow/NameText").GetComponent<Text>();
                    Text numberText = interiorTr.Find("NumberWindow/NumberText").GetComponent<Text>();
                    Button plus100Button = interiorTr.Find("PlusButton").GetComponent<Button>();
                    // Steps of +1, +10, -1 and -10; UpdateInteriorText clamps and refreshes.
                    plus100Button.onClick.AddListener(() =>
                    {
                        interiorIndex_ += 1;
                        UpdateInteriorText(nameText, numberText);
                    });
                    Button plus10Button = interiorTr.Find("PlusButton2").GetComponent<Button>();
                    plus10Button.onClick.AddListener(() =>
                    {
                        interiorIndex_ += 10;
                        UpdateInteriorText(nameText, numberText);
                    });
                    Button minus100Button = interiorTr.Find("MinusButton").GetComponent<Button>();
                    minus100Button.onClick.AddListener(() =>
                    {
                        interiorIndex_ -= 1;
                        UpdateInteriorText(nameText, numberText);
                    });
                    Button minus10Button = interiorTr.Find("MinusButton2").GetComponent<Button>();
                    minus10Button.onClick.AddListener(() =>
                    {
                        interiorIndex_ -= 10;
                        UpdateInteriorText(nameText, numberText);
                    });
                    UpdateInteriorText(nameText, numberText);
                }
                //Loadボタン
                Button loadButton = hideMenu.Find("LoadButton").GetComponent<Button>();
                loadButton.onClick.AddListener(() =>
                {
                    mainScreenButton_ = MainScreenButton.LOAD;
                });
                //パラメーターリセットボタン
                Button defaultButton = interiorMenuObj_.transform.Find("DefaultButton").GetComponent<Button>();
                // Resets the view and restarts the current interior animation from its start.
                defaultButton.onClick.AddListener(() =>
                {
                    camera3d_.orthographicSize = default_orthographicSize;
                    UpdateCameraOrthographicSize();
                    CameraResetPosition();
                    ObjectResetPosition();
                    InteriorAnimPlay();
                });
                //アニメーションきりかえ
                interiorAnimChangeButtonObj_ = interiorMenuObj_.transform.Find("ChangeButton").gameObject;
                Button changeButton = interiorAnimChangeButtonObj_.GetComponent<Button>();
                changeButton.onClick.AddListener(() =>
                {
                    InteriorAnimChange();
                });
                interiorAnimChangeButtonObj_.SetActive(false);
                //非表示ボタン
                Button hideButton = interiorMenuObj_.transform.Find("HideButton").GetComponent<Button>();
                hideButton.onClick.AddListener(() =>
                {
                    if (hideMenu.gameObject.activeSelf)
                    {
                        hideMenu.gameObject.SetActive(false);
                        hideText.text = "SHOW";
                    }
                    else
                    {
                        hideMenu.gameObject.SetActive(true);
                        hideText.text = "HIDE";
                    }
                });
                initInteriorMenu_ = true;
            }

            //関数
            loadFunction = LoadInteriorModel;
            releaseFunction = ReleaseInteriorModel;
        }

        //=========================================================
        private void UpdateInteriorText(Text nameText, Text numberText)
        {
            // Clamps into the interior list, then shows the name and id of the selected entry.
            if (interiorList_.Count <= interiorIndex_)
            {
                interiorIndex_ = interiorList_.Count - 1;
            }
            else if (interiorIndex_ < 0)
            {
                interiorIndex_ = 0;
            }

            int interiorId = interiorList_[interiorIndex_];
            MInterior.One mce = masterData_.mInterior.Get(interiorId);
            nameText.text = mce.Name();
            numberText.text = interiorId.ToString();
        }

        //=========================================================
        private IEnumerator LoadInteriorModel()
        {
            // The master record's model_id, not the interior id, is the key used to fetch the
            // prefab.
            int interior_id = interiorList_[interiorIndex_];
            MInterior.One mInterior = masterData_.mInterior.Get(interior_id);
            int data_id = mInterior.model_id;

            // Clears the previous interior, its animators and its asset entries, and hides the
            // switch button.
            ReleaseInteriorModel();

            // A cached prefab is used if present; otherwise it is loaded and looked up again, and
            // the coroutine stops if it is still missing.
            GameObject baseObj = materialData_.GetInterior(data_id);
            if (null == baseObj)
            {
                yield return materialData_.LoadInterior(data_id);
                baseObj = materialData_.GetInterior(data_id);
            }
            if (null == baseObj)
            {
                yield break;
            }
            // Recorded only after a successful fetch, for ReleaseInteriorModel to return.
            interiorMaterials_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.InteriorModel, data_id));

            // The instance itself is stored in charaModelObj_; charaModel_ stays null in this
            // mode, and ReleaseInteriorModel destroys this object directly.
            charaModelObj_ = Util.InstantiateGameObject(baseObj);
            charaModelObj_.transform.SetParent(mainObjcet_.transform, false);
            Util.LoadShader(charaModelObj_);

            // Kept for InteriorAnimPlay and InteriorAnimChange, which look up the interior type
            // again from this id.
            loadedInteriorId_ = interior_id;
            loadedInteriorAnimNo_ = 0;

            //アニメーション取得
            if (MInterior.Type.KITCHEN == mInterior.interior_type)
            {
                // For a kitchen, Animators are collected from the children of each direct child,
                // two levels down from the root.
                foreach (Transform materialTr in charaModelObj_.transform)
                {
                    foreach (Transform objTr in materialTr)
                    {
                        Animator animator = objTr.GetComponent<Animator>();
                        if (null != animator)
                        {
                            loadedInteriorAnimators_.Add(animator);
                        }
                    }
                }
                // Starts the first state (index 0) and shows the switch button.
                InteriorAnimPlay();
                interiorAnimChangeButtonObj_.SetActive(true);
            }
            else if (MInterior.Type.STAGE == mInterior.interior_type)
            {
                // For a stage, the single Animator sits on the child named Obj.
                Animator animator = charaModelObj_.transform.Find("Obj").GetComponent<Animator>();
                if (null != animator)
                {
                    loadedInteriorAnimators_.Add(animator);
                }
                InteriorAnimPlay();
                interiorAnimChangeButtonObj_.SetActive(true);
            }
            else
            {
                // Any other type has no animation to switch, so the button stays hidden.
                interiorAnimChangeButtonObj_.SetActive(false);
            }
        }

        //=========================================================
        private void InteriorAnimPlay()
        {
            // Does nothing when no object is loaded, so the default button is harmless before a
            // load.
            if (null == charaModelObj_)
            {
                return;
            }

            MInterior.One mInterior = masterData_.mInterior.Get(loadedInteriorId_);

            // The interior type selects which name table applies; other types play nothing.
            if (MInterior.Type.KITCHEN == mInterior.interior_type)
            {
                foreach (Animator animator in loadedInteriorAnimators_)
                {
                    // Plays the state on layer 0 from normalized time 0, so every animator
                    // restarts in step.
                    animator.Play(kitchenAnimName[loadedInteriorAnimNo_], 0, 0.0f);
                }
            }
            else if (MInterior.Type.STAGE == mInterior.interior_type)
            {
                foreach (Animator animator in loadedInteriorAnimators_)
                {
                    animator.Play(stageAnimName[loadedInteriorAnimNo_], 0, 0.0f);
                }
            }
        }

        //===============================================
        /**
        *　インテリアアニメーション切り替え処理
        *　@param    なし
        *　@retval   なし
        */
        //===============================================/
        void InteriorAnimChange()
        {
            // Ignored when nothing is loaded.
            if (null == charaModelObj_)
            {
                return;
            }

            MInterior.One mInterior = masterData_.mInterior.Get(loadedInteriorId_);

            if (MInterior.Type.KITCHEN == mInterior.interior_type)
            {
                // Advances and wraps: with two names, index 0 becomes 1 and 1 becomes 0.
                loadedInteriorAnimNo_ = (loadedInteriorAnimNo_ + 1) % this.kitchenAnimName.Length;
            }
            else if (MInterior.Type.STAGE == mInterior.interior_type)
            {
                loadedInteriorAnimNo_ = (loadedInteriorAnimNo_ + 1) % this.stageAnimName.Length;
            }

            // Plays the newly selected state from its start.
            InteriorAnimPlay();
        }

        //=========================================================
        private void ReleaseInteriorModel()
        {
            // Destroys the interior instance if present.
            if (null != charaModelObj_)
            {
                Util.DestroyGameObject(charaModelObj_);
                charaModelObj_ = null;
            }

            // Animators, asset entries and the switch button are cleared even when no object was
            // loaded.
            loadedInteriorAnimators_.Clear();
            materialData_.ReleaseTypeValue(interiorMaterials_);
            interiorMaterials_.Clear();

            interiorAnimChangeButtonObj_.SetActive(false);
        }

        //=========================================================
        private void InitOption()
        {
            optionMenuObj_.SetActive(true);

            //back button
            Button backButton = optionMenuObj_.transform.Find("BackButton").GetComponent<Button>();
            // Existing listeners are removed so the back button keeps one handler.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() =>
            {
                // Only hides the panel; MainMenu has already ended, so MainScreen's loop is
                // running again.
                optionMenuObj_.SetActive(false);
            });

            // Slider and depth button listeners are added only on the first opening.
            if (!initOption_)
            {
                {
                    EventTrigger trigger = optionMenuObj_.transform.Find("Window/Color/ColorBarR").GetComponent<EventTrigger>();
                    RectTransform barPoint = trigger.transform.Find("Line/Point").GetComponent<RectTransform>();
                    EventTrigger.Entry entryDown = new EventTrigger.Entry();
                    entryDown.eventID = EventTriggerType.PointerDown;
                    entryDown.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        // The pointer's x is mapped as (x - 400) * 0.5 and clamped to 0..255
                        // before Normalize255. For example, x = 600 gives 100, x = 1000 gives 300,
                        // clamped to 255, and x = 300 gives -50, clamped to 0.
                        color.r = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        // The knob's x is derived from the stored channel value times 510 rather
                        // than from the raw pointer.
                        point.x = color.r * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDown);
                    EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                    entryDrag.eventID = EventTriggerType.Drag;
                    entryDrag.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        color.r = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        point.x = color.r * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDrag);
                }
                {
                    EventTrigger trigger = optionMenuObj_.transform.Find("Window/Color/ColorBarG").GetComponent<EventTrigger>();
                    RectTransform barPoint = trigger.transform.Find("Line/Point").GetComponent<RectTransform>();
                    EventTrigger.Entry entryDown = new EventTrigger.Entry();
                    entryDown.eventID = EventTriggerType.PointerDown;
                    entryDown.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        // Same mapping as the red bar, applied to the green channel.
                        color.g = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        point.x = color.g * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDown);
                    EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                    entryDrag.eventID = EventTriggerType.Drag;
                    entryDrag.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        color.g = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        point.x = color.g * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDrag);
                }
                {
                    EventTrigger trigger = optionMenuObj_.transform.Find("Window/Color/ColorBarB").GetComponent<EventTrigger>();
                    RectTransform barPoint = trigger.transform.Find("Line/Point").GetComponent<RectTransform>();
                    EventTrigger.Entry entryDown = new EventTrigger.Entry();
                    entryDown.eventID = EventTriggerType.PointerDown;
                    entryDown.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        // Same mapping as the red bar, applied to the blue channel.
                        color.b = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        point.x = color.b * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDown);
                    EventTrigger.Entry entryDrag = new EventTrigger.Entry();
                    entryDrag.eventID = EventTriggerType.Drag;
                    entryDrag.callback.AddListener((eventData) =>
                    {
                        Vector2 point = barPoint.anchoredPosition;
                        Color color = bgImage_.color;
                        color.b = Util.Normalize255(Util.Range<float>((Util.GetTouchPosition2DScale().x - 400f) * 0.5f, 0f, 255f));
                        bgImage_.color = color;
                        point.x = color.b * 510f;
                        barPoint.anchoredPosition = point;
                    });
                    trigger.triggers.Add(entryDrag);
                }
                {
                    Button changeButton = optionMenuObj_.transform.Find("Window/Depth/DepthChangeButton").GetComponent<Button>();
                    Text text = changeButton.transform.Find("Text").GetComponent<Text>();
                    changeButton.onClick.AddListener(() =>
                    {
                        ChangeOptionDepth(text);
                    });
                    // Sets the label to match the current order before any press.
                    UpdateOptionDepth(text);
                }

                initOption_ = true;
            }
        }

        //=========================================================
        private void UpdateOptionDepth(Text text)
        {
            // A higher depth draws later, so the label reports which camera currently draws on
            // top.
            if (uiCamera_.depth < camera3d_.depth)
            {
                text.text = "3D優先";
            }
            else
            {
                text.text = "UI優先";
            }
        }

        //=========================================================
        private void ChangeOptionDepth(Text text)
        {
            // Flips the UI camera to one unit above or below the 3D camera. For example, with 3D
            // at depth 4 and UI at 3, UI becomes 5; pressing again sets it to 3.
            if (uiCamera_.depth < camera3d_.depth)
            {
                uiCamera_.depth = camera3d_.depth + 1.0f;
            }
            else
            {
                uiCamera_.depth = camera3d_.depth - 1.0f;
            }
            // Refreshes the label after the change.
            UpdateOptionDepth(text);
        }
    }
}
