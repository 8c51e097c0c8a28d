/*
 * Plays one scenario script inside a sub-scene. Awake wires up the cameras and canvases and builds
 * the helpers for background, characters, items, effects, sound and UI. SetStory then chooses the
 * story kind and whether a background and an eyecatch are used. Drive loads the UI layouts,
 * downloads and loads the script and every asset it references, runs the per-frame playback loop
 * and reports the story as read. In that loop SetNewScript starts the command on the current line
 * and raises its flag in isCommand_, updateScript ticks every helper, setEndScript clears flags as
 * helpers finish, and button handlers only set click flags that the loop consumes and clearClick
 * wipes each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
  public class Story : SubScene
  {
    /// <summary>
    /// Outcome recorded by setScenarioFin: NONE until the story ends, FIN once it has.
    /// </summary>
    public enum RESULT
    {
      NONE = 0,
      FIN,
    }

    private Root             root_;
    private MasterData       masterData_;
    private UserData         userData_;
    private MUtility         mUtility_;
    private Sound            sound_;
    /// <summary>
    /// Auto-advance mode, toggled from the menu; it also releases FinishStep's wait on the continue
    /// logo.
    /// </summary>
    private bool             isTextAuto_;
    /// <summary>
    /// Seconds counted in auto mode after all commands finish; reaching 1.0 counts as a touch. It
    /// is reset to zero whenever the script advances or a voice is playing.
    /// </summary>
    private float            autoWait_;

    /// <summary>
    /// IDs of the sounds loaded in LoadServerStory, recorded so Release frees exactly what this
    /// story loaded.
    /// </summary>
    private List<string> loadBgmID_ = new List<string>();
    private List<string> loadSeID_ = new List<string>();
    private List<string> loadVoiceID_ = new List<string>();

    /// <summary>
    /// The player's chosen name, substituted for the master-data placeholder in speaker names and
    /// in text.
    /// </summary>
    private string heroine_name_;

    // サブシーン用
    private List<SubScene> subScenes_ = new List<SubScene>();

    /// <summary>
    /// Whether the story shows backgrounds; false makes BG lines no-ops, skips background
    /// preloading and shows the ShortBg object instead.
    /// </summary>
    private bool useBg_ = true;
    private bool useEyecahtch_ = true;
    private string eyecatchTitle_ = string.Empty;

    /// <summary>
    /// Callbacks run by Update every frame; LoadServerStory uses it to push download progress into
    /// the loading bar and removes its callback on each exit path.
    /// </summary>
    private List<SimpleFunc> updateAction_ = new List<SimpleFunc>();

    /// <summary>
    /// Static so they can be read outside this instance; seeded from the user's config in Awake.
    /// isEmote_ is also flipped by onClickEmoteChange.
    /// </summary>
    public static bool isEmote_;
    public static float volBgm_;
    public static float volVoice_;
    public static float volSe_;

    [SerializeField]
    private int screenWidth_;
    [SerializeField]
    private int screenHeight_;

    private Camera       bgCamera_;
    private Camera       charaCamera_;
    private Camera       emoteCamera_;
    private Camera       uiCamera_;
    private RectTransform  bgCanvasRect_;
    private RectTransform  charaCanvasRect_;
    private RectTransform  uiCanvasRect_;

    /// <summary>
    /// One flag per script command, indexed by the command value cast to int, true while that
    /// command is still running. A stopped line may only move on once every flag is false
    /// (checkWaitCommand).
    /// </summary>
    private bool[]          isCommand_;

    private RESULT           result_;
    private bool            isFin_;

    private bool            isNewLine_;
    /// <summary>
    /// nowLine_ and nextLine_ are indices into scriptData_, not the script's own line numbers;
    /// getLine converts between them. nextLine_ equal to nowLine_ means no jump is pending, and -1
    /// ends the story.
    /// </summary>
    private int              nowLine_;
    private int              nextLine_;
    /// <summary>
    /// isScriptStop_ makes the current line wait; isScriptWait_ means all commands are done;
    /// isScriptTouch_ means a touch, the auto timer or a finished command allows moving on;
    /// isScriptNext_ makes the loop advance on this pass; isUserOpe_ enables player input for the
    /// line.
    /// </summary>
    private bool            isScriptNext_;
    private bool            isScriptStop_;
    private bool            isScriptWait_;
    private bool            isScriptTouch_;
    private bool            isUserOpe_;
    private bool            isUIHide_;

    /// <summary>
    /// isScenarioSkip_ is true while skipping, isScenarioSkipStop_ is raised by a SELECT line, and
    /// scenarioSkipBgm_ holds the BGM to resume once skipping ends.
    /// </summary>
    private bool            isScenarioSkip_;
    private bool            isScenarioSkipStop_;
    private string          scenarioSkipBgm_;

    /// <summary>
    /// Set by the public onClick handlers and cleared by clearClick after each advance and each
    /// frame, so a click is seen by at most one pass of the loop.
    /// </summary>
    private bool            isClickNext_;
    private bool            isClickLog_;
    private bool            isClickSkip_;
    private bool            isClickAutoText_;
    private bool            isClickTextSkip_;
    private bool            isClickUIHide_;

    /// <summary>
    /// Whether a voice or a silent talk animation was started, so stopVoice and stopTalk act once
    /// per start.
    /// </summary>
    private bool            isPlayVoice_;
    private bool            isPlayTalk_;

    private List<StoryScript>                   scriptData_;     // シナリオスクリプト
    private List<ScriptTextMeta>                metaData_;       // メタスクリプト
    private Dictionary<string, string>          replaceName_;    // 置き換え用ハート名
    private Dictionary<string, float>           speedTable_;     // 速度テーブル
    private Dictionary<string, ScriptMacro>     scriptMacro_;    // マクロスクリプト
    /// <summary>
    /// Select IDs of every choice made, appended in the order the choices were taken.
    /// </summary>
    private List<int>                           resultSelectId_;
    /// <summary>
    /// Background sprites loaded for this story, keyed by the BG line's first parameter; destroyed
    /// in Release.
    /// </summary>
    private Dictionary<string, Sprite>          bg_img_;         // 背景

    private GraphicRaycaster   graphicRaycaster_;
    private GameObject         textSkipObj_;

    private StoryBg          bg_;
    private StoryEffect      effect_;
    /// <summary>
    /// Plays BGM, SE and voice for script lines; skip mode silences it through the no-argument
    /// setters.
    /// </summary>
    private StorySound       storySound_;

    private StoryUIWindow    uiWindow_;
    private StoryUISelect    uiSelect_;
    [SerializeField]
    private GameObject       uiSelectPrefab_;

    [SerializeField]
    private GameObject       emotePlayerPrefab_;

    private StoryCharaMgr    charaMgr_;
    [SerializeField]
    private GameObject       itemPlayerPrefab_;

    private StoryItemMgr         itemMgr_;
    [SerializeField]
    private GameObject[]       swfPrefab_;

    private StorySwf             swf_;

    private GameObject   storyEndObj_;
    private GameObject   selectedContinueObj_;
    private GameObject   storyEndToBeContinueObj_;
    private GameObject   storyEndToBeContinueChapterObj_;
    private GameObject   storyEndToBeContinueSeasonObj_;

    // UIO
    private GameObject       uioPrefab_;
    private CanvasScaler     uiCanvasScaler_;
    private RectTransform    uioWindowRect_;
    private RectTransform    uioMenuRect_;
    private RectTransform    uioLogRect_;

    private UIOZipArchive   uio_script_archive_;
    private UIOHelper        uio_mainstory_;
    private UIOHelper        uio_mainstory_monologue_;
    private UIOHelper        uio_mainstory_menu_;
    private UIOHelper        uio_story_log_;

    private GameObject   debugObj_;
    private Text         debugText_;

    // ストーリー開始情報
    private int       selectStoryType; // 種類
    private int       selectStory;     // 話数
    private string    storyFilePath_;
    /// <summary>
    /// Debug mode lets playback start at startLine_ and suppresses the read mark in Drive.
    /// </summary>
    private bool      isDebugMode_;
    private int       startLine_;      // ストーリー途中から

    // アイキャッチ
    private GameObject   eyecatchObj_;
    private Image        eyecatchFade_;
    private UIOHelper    uio_eyecatch_;
    /// <summary>
    /// Textures created for the eyecatch background, released with ReleaseTextures in
    /// EyecatchFadeOut and again in ReleaseUIO.
    /// </summary>
    private List<Texture2D>   eyecatchBgTexture_ = new List<Texture2D>();

    // バックログ
    private List<BackLogOne>       backLogList_ = new List<BackLogOne>();
    private SavingScrollObject     backLogScrollObj_;
    private Scrollbar              backLogScrollBar_;
    private List<UIOHelper>        backLogUIOs_ = new List<UIOHelper>();
    /// <summary>
    /// Parallel to backLogUIOs_: the same index addresses a pooled row's layout and its voice
    /// button.
    /// </summary>
    private List<UIOButton>                 backLogButtons_ = new List<UIOButton>();

    /// <summary>
    /// Result of LoadServerStory, read by Drive; NG ends the story before playback starts.
    /// </summary>
    enum SERVER_LOAD_STAT
    {
      NG = 0,
      OK,
    }
    SERVER_LOAD_STAT serverLoadStat_;
    FileDownloader fileDownloader_;
    /// <summary>
    /// A window swing reserved by an EFFECT SWING_WINDOW line, applied to the next TEXT line that
    /// shows text and then cleared.
    /// </summary>
    ReserveWindowSwing reserveWindowSwing_;

    public Story()
      : base()
    {
    }

    private void ReleaseSubScenes()
    {
      SubScene.ReleaseSubScene(subScenes_);
    }

    /// <summary>
    /// When the root boot has not run, this triggers it and leaves this instance uninitialised.
    /// Otherwise it caches the singletons, copies config values, resets playback state and builds
    /// every helper from the prefab hierarchy; SetStory and Drive rely on all of these fields being
    /// set.
    /// </summary>
    void Awake()
    {
      if (!Root.IsRootBoot())
      {
        Root.RootBoot();
        return;
      }

      root_        = Root.Get();
      masterData_  = MasterData.Get();
      userData_    = UserData.Get();
      mUtility_    = masterData_.mUtility;
      sound_       = Sound.Get();

      isTextAuto_    = false;
      autoWait_      = 0.0f;

      heroine_name_ = userData_.heroine_name;

      isEmote_ = userData_.config.use_emote;
      volBgm_    = userData_.config.bgm_volume;
      volVoice_  = userData_.config.voice_volume;
      volSe_     = userData_.config.se_volume;

      // Sized to cover every command index used with it; a command value of 26 or more would index
      // past the end.
      isCommand_ = new bool[26];

      SetInit();

      resultSelectId_ = new List<int>();

      bg_img_  = new Dictionary<string, Sprite>();

      Transform cameraTr = transform.Find("Camera");
      // Each camera's depth is raised by the largest existing camera depth, so these cameras draw
      // above what is already on screen while keeping their order among themselves.
      float depth_n    = Util.LargestCameraDepth();
      Rect  viewPort = Util.ScreenViewPort();

      bgCamera_ = cameraTr.Find("BgCamera").GetComponent<Camera>();
      bgCamera_.depth += depth_n;
      bgCamera_.rect = viewPort;
      charaCamera_ = cameraTr.Find("CharaCamera").GetComponent<Camera>();
      charaCamera_.depth += depth_n;
      charaCamera_.rect = viewPort;

      // エモートのカメラだけは補正しないとダメ
      emoteCamera_ = cameraTr.Find("EmoteCamera").GetComponent<Camera>();
      emoteCamera_.depth += depth_n;
      emoteCamera_.rect = viewPort;
      {
        float w, h;
        // The emote camera is shifted vertically from the normalised screen scale h. With h = 0.5:
        // 720 / 0.5 = 1440, minus 720 is 720, times 0.00125 is 0.9, so y becomes -0.9; with h = 1
        // y is 0. A zero h would divide by zero, so the position is then left alone.
        Util.ScreenScaleNormalize(out w, out h);
        if (0.0f != h)
        {
          Vector3 worldPos = emoteCamera_.transform.position;
          worldPos.y = -(((720.0f / h) - 720.0f) * 0.00125f);
          emoteCamera_.transform.position = worldPos;
        }
      }

      uiCamera_ = cameraTr.Find("UICamera").GetComponent<Camera>();
      uiCamera_.depth += depth_n;
      uiCamera_.rect = viewPort;

      // ユーティリティ
      StoryUtil.Init(screenWidth_, screenHeight_, charaCamera_);

      bgCanvasRect_ = transform.Find("BgCanvas").GetComponent<RectTransform>();
      Transform rectMaskTr = bgCanvasRect_.Find("RectMask");

      bg_ = new StoryBg();
      bg_.init(rectMaskTr.Find("Bg").gameObject);

      charaCanvasRect_ = transform.Find("CharaCanvas").GetComponent<RectTransform>();
      rectMaskTr = charaCanvasRect_.Find("RectMask");
      charaMgr_ = new StoryCharaMgr();
      charaMgr_.init(this, rectMaskTr.Find("CharaImage").gameObject, transform.Find("3D/CharaEmote").gameObject, emotePlayerPrefab_);

      // UIキャンバス
      uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
      uiCanvasScaler_ = uiCanvasRect_.GetComponent<CanvasScaler>();
      rectMaskTr = uiCanvasRect_.Find("RectMask");
      graphicRaycaster_ = uiCanvasRect_.GetComponent<GraphicRaycaster>();
      // The text-skip overlay stays hidden until a TEXT line that waits for the player shows it;
      // setEndScript hides it when the text finishes.
      textSkipObj_ = rectMaskTr.Find("TextSkip").gameObject;
      textSkipObj_.SetActive(false);
      // Next
      rectMaskTr.Find("Next").gameObject.SetActive(true);

      uioWindowRect_ = rectMaskTr.Find("UIO_Window").GetComponent<RectTransform>();
      uioMenuRect_   = rectMaskTr.Find("UIO_Menu").GetComponent<RectTransform>();
      uioLogRect_    = rectMaskTr.Find("UIO_Log").GetComponent<RectTransform>();

      uiSelect_ = new StoryUISelect();
      uiSelect_.init(rectMaskTr.Find("Select").gameObject, uiSelectPrefab_);

      // Every end-screen object starts hidden; the plain to-be-continued object is the default
      // choice until an EFFECT line selects another one or none.
      storyEndObj_ = rectMaskTr.Find("story_end").gameObject;
      storyEndObj_.SetActive(false);
      storyEndToBeContinueObj_            = storyEndObj_.transform.Find("to_be_continued").gameObject;
      storyEndToBeContinueChapterObj_     = storyEndObj_.transform.Find("to_be_continued_in_next_chapter").gameObject;
      storyEndToBeContinueSeasonObj_      = storyEndObj_.transform.Find("to_be_continued_in_next_season").gameObject;
      selectedContinueObj_                = storyEndToBeContinueObj_;
      storyEndToBeContinueObj_.SetActive(false);
      storyEndToBeContinueChapterObj_.SetActive(false);
      storyEndToBeContinueSeasonObj_.SetActive(false);

      debugObj_  = rectMaskTr.Find("Debug").gameObject;
      debugText_ = debugObj_.transform.Find("DebugText").GetComponent<Text>();
      debugObj_.SetActive(false);

      itemMgr_ = new StoryItemMgr();
      itemMgr_.init(transform.Find("2DFront/RectMask/ItemImage").gameObject, itemPlayerPrefab_);

      swf_ = new StorySwf();
      swf_.init(transform.Find("3D/Swf").gameObject, new List<GameObject>(swfPrefab_));

      Transform rectMaskBgTr = bgCanvasRect_.Find("RectMask");
      Transform rectMaskUiTr = uiCanvasRect_.Find("RectMask");
      effect_ = new StoryEffect();
      effect_.init(
        rectMaskUiTr.Find("Fade").gameObject,
        rectMaskBgTr.Find("Bg").gameObject,
        bgCamera_.gameObject,
        emoteCamera_.gameObject,
        rectMaskUiTr.Find("SlideFade"));

      storySound_ = new StorySound();
      storySound_.init();

      // The EmoteDevice component lives on a child object, so it is destroyed together with this
      // scene's object.
      GameObject tmpObj = new GameObject();
      tmpObj.transform.SetParent(transform);
      tmpObj.AddComponent<EmoteDevice>();
    }

    /// <summary>
    /// Runs each registered callback once per frame; the list is enumerated directly, so a callback
    /// must not add or remove entries while it runs.
    /// </summary>
    void Update()
    {
      foreach (SimpleFunc func in updateAction_)
      {
        func.Invoke();
      }
    }

    /// <summary>
    /// Undoes the scene: re-enables swipe, releases open dialogs, clears the StoryUtil statics,
    /// frees characters, items, background sprites and each recorded sound ID, restores volumes
    /// from the user config, ends any loading screen, starts the shop BGM unless it already plays,
    /// and finally frees the UIO layouts and the backlog.
    /// </summary>
    public override void Release()
    {
      Root.Get().SetSwipeActive(true);

      ReleaseSubScenes();

      // StoryUtil statics filled during this story are cleared so they do not outlive the scene.
      StoryUtil.JP_HYPHENATION_DATA = null;
      StoryUtil.MAIN_CAMERA = null;

      if (charaMgr_ != null)
      {
        charaMgr_.release();
      }
      if (itemMgr_ != null)
      {
        itemMgr_.release();
      }
      if (bg_img_ != null)
      {
        foreach (KeyValuePair<string, Sprite> pair in bg_img_)
        {
          Util.DestroySprite(pair.Value);
        }
      }
      foreach (string id in loadBgmID_)
      {
        sound_.ReleaseBgm(id);
      }
      foreach (string id in loadSeID_)
      {
        sound_.ReleaseSe(id);
      }
      foreach (string id in loadVoiceID_)
      {
        sound_.ReleaseVoice(id);
      }

      sound_.SetVolumeBgm(userData_.config.bgm_volume);
      sound_.SetVolumeSe(userData_.config.se_volume);
      sound_.SetVolumeVoice(userData_.config.voice_volume);

      root_.LoadingEnd();
      if (!sound_.IsPlayingBgm(userData_.shopBgm))
      {
        sound_.PlayBgm(userData_.shopBgm, true);
      }

      ReleaseUIO();
      ReleaseBackLogScroll();
    }

    /// <summary>
    /// Must run after Awake, since it uses master data, sound and the background objects, and
    /// before Drive, which reads the story kind and the background and eyecatch choice. startLine
    /// is a script line number and is only honoured in debug mode.
    /// </summary>
    public void SetStory(int storyType, int storyID, bool isDebug = false, int startLine = 0)
    {
      selectStoryType = storyType;
      selectStory     = storyID;
      isDebugMode_    = isDebug;
      startLine_      = startLine;

      // 背景使用のチェック
      if (ConstData.StoryType.SHORT == selectStoryType)
      {
        // A short story follows its master-data row: a background only when the row exists and has
        // use_bg, with the row's eyecatch settings; a missing row means no background and no
        // eyecatch.
        var shortOne = masterData_.mShortStory.Get(selectStory);
        if (null != shortOne && shortOne.use_bg)
        {
          useBg_ = true;
          useEyecahtch_ = shortOne.use_eyecatch;
          eyecatchTitle_ = shortOne.eyecatch_title;
        }
        else
        {
          useBg_ = false;
          useEyecahtch_ = false;
        }
      }
      else if (ConstData.StoryType.TUTORIAL == selectStoryType)
      {
        useBg_ = false;
        useEyecahtch_ = false;
        // Rounds the ID down to a multiple of 100, e.g. 1234 becomes 1200, so every ID in the same
        // hundred as PROLOGUE_1 or PROLOGUE_2 gets a background.
        int n = (storyID / 100) * 100;
        useBg_ = (n == TutorialStep.PROLOGUE_1) || (n == TutorialStep.PROLOGUE_2);
      }
      else
      {
        // Main, card and event stories stop the current BGM here and always use a background
        // without an eyecatch.
        sound_.StopBgm();
        useBg_ = true;
        useEyecahtch_ = false;
      }
      // Without a background the normal background is hidden and the fixed ShortBg image is shown
      // in its place.
      if (false == useBg_)
      {
        bg_.SetActive(false);
        bgCanvasRect_.Find("RectMask/ShortBg").gameObject.SetActive(true);
      }

    }

    /// <summary>
    /// Runs the whole story: layouts, downloads, playback, then the read mark. It returns early
    /// without playing when the layouts cannot be created or loading ends with NG. Swipe is turned
    /// off for playback and turned back on in Release.
    /// </summary>
    public override System.Collections.IEnumerator Drive()
    {
      // UIO読み込み
      if (!LoadUIO())
      {
        yield break;
      }
      // サーバーからデータ取得
      yield return LoadServerStory();
      if (SERVER_LOAD_STAT.OK != serverLoadStat_)
      {
        if (SERVER_LOAD_STAT.NG == serverLoadStat_) yield break;
      }

      Root.Get().SetSwipeActive(false);

      // ストーリー開始
      yield return PlayStep();

      if (!isDebugMode_)
      {
        // 既読マーク
        if (ConstData.StoryType.MAIN == selectStoryType)
        {
          // Only unread stories are reported, so replaying a read story makes no server call.
          if (!userData_.IsReadStory(selectStory))
          {
            yield return Save();
          }
        }
        else if (ConstData.StoryType.SHORT == selectStoryType)
        {
          if (!userData_.IsReadShortStory(selectStory))
          {
            userData_.ReadShortStory(selectStory);
            yield return Save();
          }
        }
      }
    }

    #region アイキャッチ
    /// <summary>
    /// Builds the eyecatch from the script archive, so LoadUIO must have run first. It reads the
    /// short-story row without a null check and relies on SetStory having found a row with use_bg.
    /// The title is shown only for character stories, the story text is filled, the background
    /// texture is loaded and kept for release, and the object is hidden until EyecatchFadeIn.
    /// </summary>
    private void InitEyecatch()
    {
      eyecatchObj_ = base.transform.Find("UICanvas/RectMask/Eyecatch").gameObject;
      eyecatchObj_.SetActive(true);

      RectTransform uioRect = eyecatchObj_.transform.Find("UIO_Eyecatch").GetComponent<RectTransform>();
      var uio_script_dict = uio_script_archive_.archive;
      var uio_script_tex_list = uio_script_archive_.textures;
      string uioEyecatch = "eyecatch.uio"; 
      uio_eyecatch_ = UIOHelper.LoadBinary(uioEyecatch, uio_script_dict[uioEyecatch],
        uiCanvasScaler_, uioRect, uioPrefab_);
      uio_eyecatch_.Setup(uio_script_tex_list);

      // UIOの中身の調整
      MShortStory.One shortOne = masterData_.mShortStory.Get(selectStory);
      if (0 < shortOne.chara_id) // キャラクターを使ったショートストーリーはタイトルを表示
      {
        uio_eyecatch_.ChangeSpotTag("name_onoff", 1);
        uio_eyecatch_.SetFontSize("txt_title", 48);
        uio_eyecatch_.SetText("txt_title", shortOne.eyecatch_title);
      }
      else // エリアイベントなど
      {
        uio_eyecatch_.ChangeSpotTag("name_onoff", 0);
      }
      uio_eyecatch_.SetText("txt_story", shortOne.eyecatch_story);

      Texture2D texBg = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Script)), FilterMode.Bilinear);
      var rawImgBg = eyecatchObj_.transform.Find("Bg").GetComponent<RawImage>();
      rawImgBg.texture = texBg;
      eyecatchBgTexture_.Add(texBg);

      eyecatchFade_ = eyecatchObj_.transform.Find("Fade").GetComponent<Image>();
      eyecatchObj_.SetActive(false);
    }
    /// <summary>
    /// Shows the eyecatch with a fully transparent black overlay, then yields one frame before
    /// loading continues.
    /// </summary>
    private System.Collections.IEnumerator EyecatchFadeIn()
    {
      eyecatchObj_.SetActive(true);
      eyecatchFade_.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
      yield return null;
    }
    /// <summary>
    /// Raises the overlay's alpha by Time.deltaTime each frame at speed 1, so it turns opaque after
    /// about one second; then hides the eyecatch and frees its layout and background textures.
    /// </summary>
    private System.Collections.IEnumerator EyecatchFadeOut()
    {
      float speed = 1.0f;
      float alpha = 0.0f;
      while (alpha < 1.0f)
      {
        eyecatchFade_.color = new Color(0.0f, 0.0f, 0.0f, alpha);
        alpha += Time.deltaTime * speed;
        yield return null;
      }
      alpha = 1.0f;
      eyecatchFade_.color = new Color(0.0f, 0.0f, 0.0f, alpha);
      eyecatchObj_.SetActive(false);
      UIOHelper.Release(ref uio_eyecatch_);
      UIHelper.ReleaseTextures(eyecatchBgTexture_);
    }
    #endregion // アイキャッチ

    /// <summary>
    /// Returns false only when the script archive cannot be created, which makes Drive end the
    /// story. Loads the normal and monologue text windows, both hidden until StoryUIWindow shows
    /// them, and for story kinds with a menu the menu and the backlog. Layouts are looked up by
    /// name in the archive dictionary, so a missing entry throws.
    /// </summary>
    private bool LoadUIO()
    {
      {
        // シナリオのUIO
        uio_script_archive_ = UIOZipDataHolder.CreateScript();
        if (null == uio_script_archive_)
        {
          return false;
        }
        var uio_script_dict = uio_script_archive_.archive;
        var uio_script_tex_list = uio_script_archive_.textures;

        uioPrefab_ = UIOHelper.UIOPrefab(); // 全てのUIOで共通のPrefab

        // 地の文の通常
        string uioMainnormal = "mainstory.uio";
        uio_mainstory_ = UIOHelper.LoadBinary(uioMainnormal, uio_script_dict[uioMainnormal],
          uiCanvasScaler_, uioWindowRect_, uioPrefab_);
        uio_mainstory_.Setup(uio_script_tex_list);
        {
          // 文字を縁取り
          Color colOutline = new Color(0.0f, 0.0f, 0.0f, 1.0f);
          // The same colour and offsets are used for the backlog rows in CreateBacklogScroll, so
          // both show matching outlines.
          float outlineX = 2.0f;
          float outlineY = -2.0f;
          uio_mainstory_.SetTextOutline("txt_charaname", colOutline, outlineX, outlineY);
          uio_mainstory_.SetTextOutline("txt_font1_1", colOutline, outlineX, outlineY);
          uio_mainstory_.SetTextOutline("txt_font1_2", colOutline, outlineX, outlineY);
          uio_mainstory_.SetTextOutline("txt_font1_3", colOutline, outlineX, outlineY);
          uio_mainstory_.SetTextOutline("txt_font2_1", colOutline, outlineX, outlineY);
          uio_mainstory_.SetTextOutline("txt_font2_2", colOutline, outlineX, outlineY);
        }
        uio_mainstory_.SetActive(false);

        // モノローグ
        string uioMonologue = "mainstory_monologue.uio";
        uio_mainstory_monologue_ = UIOHelper.LoadBinary(uioMonologue, uio_script_dict[uioMonologue],
          uiCanvasScaler_, uioWindowRect_, uioPrefab_);
        uio_mainstory_monologue_.Setup(uio_script_tex_list);
        uio_mainstory_monologue_.SetActive(false);

        // 地の文ウィンドウの管理
        uiWindow_ = new StoryUIWindow();
        uiWindow_.init(uioWindowRect_.gameObject, uio_mainstory_, uio_mainstory_monologue_);

        // Short and tutorial stories get no menu and therefore no backlog, skip, auto or hide
        // buttons; the tutorial debug flag turns the menu back on. Without a menu,
        // uio_mainstory_menu_ and uio_story_log_ stay null, and MenuExec checks the log layout
        // before opening it.
        bool isCreateMenu = ConstData.StoryType.SHORT != selectStoryType && ConstData.StoryType.TUTORIAL != selectStoryType;
        if (ConstData.StoryType.TUTORIAL == selectStoryType && DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE))
        {
          isCreateMenu = true;    // チュートリアルモードならメニューを作る。
        }
        if (isCreateMenu)
        {
          // メニューボタンのUIO☆
          string uioMainnormal2 = "mainstory_menu.uio";
          uio_mainstory_menu_ = UIOHelper.LoadBinary(uioMainnormal2, uio_script_dict[uioMainnormal2],
            uiCanvasScaler_, uioMenuRect_, uioPrefab_);
          uio_mainstory_menu_.Setup(uio_script_tex_list);

          InitMenu();                 // メニュー関係の初期化

          // バックログ
          CreateBacklogScroll();
        }
      }

      return true;
    }
    /// <summary>
    /// Releases every layout created here, including the eyecatch, which EyecatchFadeOut may
    /// already have released.
    /// </summary>
    private void ReleaseUIO()
    {
      UIOHelper.Release(ref uio_mainstory_);
      UIOHelper.Release(ref uio_mainstory_monologue_);
      UIOHelper.Release(ref uio_mainstory_menu_);
      UIOHelper.Release(ref uio_eyecatch_);
      UIHelper.ReleaseTextures(eyecatchBgTexture_);
    }

    #region メニュー
    /// <summary>
    /// Puts the menu in its closed state with the autoplay button in its not-auto tag and only the
    /// open button live. ReleaseSpotArea first drops existing spot objects so no button from an
    /// earlier state stays clickable.
    /// </summary>
    private void InitMenu()
    {
      uio_mainstory_menu_.ReleaseSpotArea();
      uio_mainstory_menu_.ChangeSpotTag("menu_anime2", 0);
      uio_mainstory_menu_.ChangeSpotTag("bt_autoplay", 1);

      Button btnOpenMenu = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_openmenu"));
      btnOpenMenu.onClick.AddListener(() => { StartCoroutine(OnMenuOpen()); });
    }
    /// <summary>
    /// Releases all spots so nothing can be pressed mid-animation, plays the opening animation (tag
    /// 1), waits for it to finish plus two frames, then creates the close, skip, autoplay, log and
    /// hide buttons. Those buttons only set click flags that MenuExec handles.
    /// </summary>
    private System.Collections.IEnumerator OnMenuOpen()
    {
      sound_.PlaySe(Sound.SeID.OPEN_MENU, userData_.config.se_volume);
      uio_mainstory_menu_.ReleaseSpotArea();
      uio_mainstory_menu_.ChangeSpotTag("menu_anime2", 1);
      yield return null;

      while (!uio_mainstory_menu_.IsFinishedAnimation("menu_anime2"))
      {
        yield return null;
      }
      // 1フレーム開けてからスポットエリアを貼る（1フレーム空けないとダメ）
      yield return null;
      yield return null;
      {
        // クローズメニュー
        Button btnCloseMenu = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_closemenu"));
        btnCloseMenu.onClick.AddListener(() => { StartCoroutine(OnMenuClose()); });
      }

      {
        // スキップ
        Button btnSkip = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_skip"));
        RectTransform rect = btnSkip.GetComponent<RectTransform>();
        btnSkip.onClick.AddListener(() => { onClickSkip(); });
      }

      {
        // オートプレイ
        Button btnAutoplay = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_autoplay"));
        RectTransform rect = btnAutoplay.GetComponent<RectTransform>();
        btnAutoplay.onClick.AddListener(() => { onClickAutoText(); });
      }

      {
        // ログ
        Button btnLog = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_log"));
        RectTransform rect = btnLog.GetComponent<RectTransform>();
        btnLog.onClick.AddListener(() => { onClickLog(); });
      }

      {
        // テキスト表示・非表示
        Button btnTextoff = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_textoff"));
        RectTransform rect = btnTextoff.GetComponent<RectTransform>();
        btnTextoff.onClick.AddListener(() => { onClickUIHide(); });
      }
    }
    /// <summary>
    /// Mirrors OnMenuOpen: plays the closing animation (tag 3), waits for it and one more frame,
    /// then recreates only the open button.
    /// </summary>
    private System.Collections.IEnumerator OnMenuClose()
    {
      sound_.PlaySe(Sound.SeID.OPEN_MENU, userData_.config.se_volume);
      uio_mainstory_menu_.ReleaseSpotArea();
      uio_mainstory_menu_.ChangeSpotTag("menu_anime2", 3);
      yield return null;

      while (!uio_mainstory_menu_.IsFinishedAnimation("menu_anime2"))
      {
        yield return null;
      }
      yield return null; // 1フレーム開けてからスポットエリアを貼る
      {
        // オープンメニュー
        Button btnOpenMenu = UIHelper.CreateButton(uio_mainstory_menu_.CreateSpotObject("bt_openmenu"));
        btnOpenMenu.onClick.AddListener(() => { StartCoroutine(OnMenuOpen()); });
      }

    }

    /// <summary>
    /// Tag 0 is used while auto mode is on and tag 1 while it is off, matching InitMenu's starting
    /// tag of 1.
    /// </summary>
    private void MenuAutoChange(bool isAuto)
    {
      uio_mainstory_menu_.ChangeSpotTag("bt_autoplay", isAuto ? 0 : 1);
    }
    #endregion // メニュー

    #region バックログ
    /// <summary>
    /// Builds the backlog viewer: a scroll area laid out from spots in the log layout, a scroll
    /// bar, a back button that only hides the log, and a pool of row layouts whose contents
    /// UpdateBackLogOne fills. MenuExec resizes the scroll to the number of entries whenever the
    /// log opens.
    /// </summary>
    private void CreateBacklogScroll()
    {
      // バックログのUIO
      var uio_script_dict = uio_script_archive_.archive;
      var uio_script_tex_list = uio_script_archive_.textures;
      string uioMainlog = "story_log_1.uio";
      uio_story_log_ = UIOHelper.LoadBinary(uioMainlog, uio_script_dict[uioMainlog],
        uiCanvasScaler_, uioLogRect_, uioPrefab_);
      uio_story_log_.Setup(uio_script_tex_list);

      {
        UIOButton btnBack = UIHelper.CreateUIOButton(uio_story_log_, "btn_back");
        btnBack.onClick.AddListener(() =>
        {
          sound_.PlaySe(Sound.SeID.CANCEL, userData_.config.se_volume);
          uioLogRect_.gameObject.SetActive(false);
        });
      }

      UIO.UIOSpot spotScrollArea  = uio_story_log_.FindSpot("scroll_area");
      UIO.UIOSpot spot_log_00001  = uio_story_log_.FindSpot("spot_log_1");
      UIO.UIOSpot spot_log_00002  = uio_story_log_.FindSpot("spot_log_2");
      backLogScrollObj_ = new SavingScrollObject(uioLogRect_,
        spotScrollArea.m_width, spotScrollArea.m_height);
      backLogScrollObj_.Position(spotScrollArea.m_x, -spotScrollArea.m_y);
      backLogScrollObj_.NormalizedPosition(0.0f);

      // Row spacing is taken from two sample spots: with spot_log_1 at y 100 and height 80 and
      // spot_log_2 at y 190, spacing is 190 - (100 + 80) = 10. Padding is the first row's offset
      // from the scroll area, applied on both sides.
      int padding = spot_log_00002.m_y - (spot_log_00001.m_y + spot_log_00001.m_height);
      backLogScrollObj_.Spacing(padding);
      int pad0 = spot_log_00001.m_x - spotScrollArea.m_x, pad1 = spot_log_00001.m_y - spotScrollArea.m_y;
      backLogScrollObj_.Padding(pad0, pad0, pad1, pad1);

      UIO.UIOSpot sbArea1 = uio_story_log_.FindSpot("img00009"); // ↑
      UIO.UIOSpot sbArea2 = uio_story_log_.FindSpot("img00010"); // ↑
      UIO.UIOSpot sbArea3 = uio_story_log_.FindSpot("img00011"); // ↑
      UIO.UIOSpot sbArea4 = uio_story_log_.FindSpot("img00012"); // ↑
      UIO.UIOSpot sbArea5 = uio_story_log_.FindSpot("img00013"); // ↑
      UIO.UIOSpot sbArea6 = uio_story_log_.FindSpot("img00014"); // ↑
      UIO.UIOSpot sbBack  = uio_story_log_.FindSpot("scroll_bar_area"); // ↑
      GameObject scrollBarObj = UIOHelper.SetScrollBarAuto(uioLogRect_, uio_story_log_.m_uioScene,
        sbArea1, sbArea2, sbArea3, sbArea4, sbArea5, sbArea6, sbBack, true);
      backLogScrollBar_ = scrollBarObj.transform.Find("ScrollBar").GetComponent<Scrollbar>();
      // The scroll-bar image spots are switched off once they have been handed to
      // SetScrollBarAuto.
      sbArea1.m_isEnable = sbArea2.m_isEnable = sbArea3.m_isEnable = sbArea4.m_isEnable =
        sbArea5.m_isEnable = sbArea6.m_isEnable = false;

      // バックログオブジェクトを作る
      string uioMainlog2 = "story_log_2.uio";
      Color colOutline = new Color(0.0f, 0.0f, 0.0f, 1.0f);
      float outlineX = 2.0f;
      float outlineY = -2.0f;
      // A fixed pool of eight rows; the scroll object passes a pool index and an entry index
      // separately to UpdateBackLogOne, so rows are reused across entries.
      const int count = 8; // 8個作っておけばいいやろ
      for (int i = 0; i < count; ++i)
      {
        GameObject go = new GameObject();
        RectTransform rect = go.AddComponent<RectTransform>();
        go.name = (i + 1).ToString();
        UIOHelper uio = UIOHelper.LoadBinary(uioMainlog2, uio_script_dict[uioMainlog2],
          uiCanvasScaler_, rect, uioPrefab_);
        uio.Setup(uio_script_tex_list);
        uio.SetScrollPosition(720.0f); // 予め画面外に出しておく。枠が出てるときがあるので。
        uio.ChangeSpotTag("voice_play", 1);

        // 文字を縁取り
        uio.SetTextOutline("txt_charaname", colOutline, outlineX, outlineY);
        uio.SetTextOutline("txt_font1_1", colOutline, outlineX, outlineY);
        uio.SetTextOutline("txt_font1_2", colOutline, outlineX, outlineY);
        uio.SetTextOutline("txt_font1_3", colOutline, outlineX, outlineY);
        uio.SetTextOutline("txt_font2_1", colOutline, outlineX, outlineY);
        uio.SetTextOutline("txt_font2_2", colOutline, outlineX, outlineY);

        // Each row's voice button is created once here; UpdateBackLogOne rebinds its click
        // listener whenever the row shows another entry.
        UIOButton btnVoice = UIHelper.CreateUIOButton(uio.CreateSpotObject("voice_play"));

        backLogScrollObj_.AddObject(go, uio.m_width, uio.m_height, UpdateBackLogOne);
        backLogUIOs_.Add(uio);
        backLogButtons_.Add(btnVoice);
      }
      backLogScrollObj_.ObjectCommit(0);

      backLogScrollObj_.SetScrollBar(backLogScrollBar_);
      backLogScrollObj_.NormalizedPosition(0.0f);
      uioLogRect_.gameObject.SetActive(false);
    }
    private void UpdateBackLogOne(int index, int count)
    {
      BackLogOne backLogOne = backLogList_[count];
      UIOHelper uio = backLogUIOs_[index];
      UIOButton btnVoice = backLogButtons_[index];

      // 名前
      uio.SetText("txt_charaname", backLogOne.name);
      // テキスト
      string[] splitArr = backLogOne.text.Split('|');
      int i = 0;
      const int lineMaxTall = 3;
      const int lineMaxLarge = 2;
      if (!backLogOne.isLarge)
      {
        uio.ChangeSpotTag("pattern_talk", 0);
        for (; i < splitArr.Length; ++i)
        {
          uio.SetText(string.Format("txt_font1_{0}", (i + 1)), splitArr[i]);
        }

        for (; i < lineMaxTall; ++i)
        {
          uio.SetText(string.Format("txt_font1_{0}", (i + 1)), string.Empty);
        }
      }
      else
      {
        uio.ChangeSpotTag("pattern_talk", 1);
        for (; i < splitArr.Length; ++i)
        {
          uio.SetText(string.Format("txt_font2_{0}", (i + 1)), splitArr[i]);
        }
        for (; i < lineMaxLarge; ++i)
        {
          uio.SetText(string.Format("txt_font2_{0}", (i + 1)), string.Empty);
        }
      }
      // Entries with a voice show the play button, swap its tag on pointer events and replace any
      // earlier listener so a click replays this entry's voice with chara -1 and no extra
      // characters; entries without a voice hide the button.
      if (string.Empty != backLogOne.voice_id)
      {
        if (!btnVoice.gameObject.activeSelf)
        {
          uio.ChangeSpotTag("voice_play", 1);
        }
        btnVoice.gameObject.SetActive(true);
        btnVoice.SetPointerFunc(() => uio.ChangeSpotTag("voice_play", 1),
                                () => uio.ChangeSpotTag("voice_play", 2));
        btnVoice.onClick.RemoveAllListeners();
        btnVoice.onClick.AddListener(() => playVoice(backLogOne.voice_id, -1, new List<int>()));
      }
      else
      {
        uio.ChangeSpotTag("voice_play", 0);
        btnVoice.gameObject.SetActive(false);
      }
    }
    /// <summary>
    /// Frees the scroll object and the pooled row layouts, then empties the backlog data and the
    /// button list.
    /// </summary>
    private void ReleaseBackLogScroll()
    {
      SavingScrollObject.Release(ref backLogScrollObj_);
      UIOHelper.Release(backLogUIOs_);
      backLogList_.Clear();
      backLogButtons_.Clear();
    }
    #endregion // バックログ

    /// <summary>
    /// Marks the chapter as read on the server. Only a result of 0 updates the local read state.
    /// Other results and failed connections only show a dialog: a short story still counts as read
    /// (Drive marks it first), a main story stays unread.
    /// </summary>
    private System.Collections.IEnumerator Save()
    {
      SvrConnect connect = SvrConnect.ReadStory(selectStoryType, selectStory);
      yield return connect.Connect();

      if (SvrConnect.Result.SUCCESSED == connect.result)
      {
        jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();
        int result = json.getInt("result");

        if (0 == result)
        {
          Util.Tr("READ STORY SUCCESSED");
          if (ConstData.StoryType.MAIN == selectStoryType)
          {
            userData_.ReadMainStory(selectStory);
          }
          else if (ConstData.StoryType.SHORT == selectStoryType)
          {
            userData_.ReadShortStory(selectStory);
          }
        }
        else
        {
          Util.Tr("READ STORY ERROR");
          yield return DialogStep(ConstText.ConnectError(result));
        }
      }
      else if (SvrConnect.Result.FAILED == connect.result)
      {
        Util.Tr("READ STORY FAILED");
        yield return DialogStep(ConstText.ConnectFailed());
      }
    }

    /// <summary>
    /// Resets every playback flag and clears all command flags; called once from Awake, before any
    /// script is loaded.
    /// </summary>
    private void SetInit()
    {
      for (int i = 0; i < isCommand_.Length; ++i)
      {
        isCommand_[i] = false;
      }

      result_     = RESULT.NONE;
      isFin_       = false;

      isNewLine_     = false;
      nowLine_       = 0;
      nextLine_      = 0;
      isScriptNext_  = false;
      isScriptStop_  = false;
      isScriptWait_  = false;
      isScriptTouch_ = false;
      isUserOpe_     = false;
      isUIHide_      = false;

      isScenarioSkip_     = false;
      isScenarioSkipStop_ = false;
      scenarioSkipBgm_    = string.Empty;

      isClickNext_       = false;
      isClickLog_        = false;
      isClickSkip_       = false;
      isClickAutoText_   = false;
      isClickTextSkip_   = false;
      isClickUIHide_     = false;

      isPlayVoice_     = false;
      isPlayTalk_      = false;
    }

    /// <summary>
    /// The downloader lives on its own GameObject, destroyed by ReleaseDownLoader on each exit path
    /// of LoadServerStory.
    /// </summary>
    private void CreateDownLoader()
    {
      GameObject go = new GameObject();
      fileDownloader_ = go.AddComponent<FileDownloader>();
    }
    private void ReleaseDownLoader()
    {
      if (null != fileDownloader_)
      {
        Util.DestroyGameObject(fileDownloader_.gameObject);
      }
    }

    /// <summary>
    /// Loads everything the story needs in two rounds: the script file first, then every asset the
    /// script references. Meanwhile the eyecatch is shown, or with a background but no eyecatch the
    /// long loading screen with a progress callback; stories without a background show neither.
    /// serverLoadStat_ becomes OK only after all assets are loaded; each failure sets NG, releases
    /// the downloader and returns.
    /// </summary>
    private System.Collections.IEnumerator LoadServerStory()
    {
      MaterialData materialData = MaterialData.Get();

      CreateDownLoader();
      SimpleFunc updateAction = null;
      // Start time for the eyecatch's three-second minimum display.
      float startTime = Time.time;

      // ロード開始
      if (useBg_)
      {
        if (useEyecahtch_)
        {
          InitEyecatch();
          yield return EyecatchFadeIn();
        }
        else
        {
          // 進捗更新メソッドの登録
          root_.LoadingStart(Loading.LoadingType.LONG);
          updateAction = () =>
          {
            root_.loadingScript.SetPercent((int)(fileDownloader_.progress * 100));
          };
          updateAction_.Add(updateAction);
        }
      }

      // ダウンロード・ファイル読込
      {
        List<string> filelist = new List<string>();
        // Each story kind maps to its own file name and material category; any kind other than
        // card, tutorial, short or event is loaded as a main story. A file is queued for download
        // only when IsRequestedMaterial returns false for it.
        if (ConstData.StoryType.CARD == selectStoryType)
        {
          // カードストーリー
          storyFilePath_ = FileName.CharaStory(selectStory);
          if(!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.CardStory, selectStory.ToString(), true))
          {
            filelist.Add(storyFilePath_);
          }
        }
        else if (ConstData.StoryType.TUTORIAL == selectStoryType)
        {
          // チュートリアル
          storyFilePath_ = FileName.TutorialStory(selectStory);
          if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.Tutorial, selectStory.ToString(), true))
          {
            filelist.Add(storyFilePath_);
          }
        }
        else if (ConstData.StoryType.SHORT == selectStoryType)
        {
          // ショートストーリー
          storyFilePath_ = FileName.ShortStory(selectStory);
          if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.ShortStory, selectStory.ToString(), true))
          {
            filelist.Add(storyFilePath_);
          }
        }
        else if (ConstData.StoryType.EVENT == selectStoryType)
        {
          // イベントストーリー
          storyFilePath_ = FileName.EventStory(selectStory);
          if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.EventStory, selectStory.ToString(), true))
          {
            filelist.Add(storyFilePath_);
          }
        }
        else
        {
          // メインストーリー
          storyFilePath_ = FileName.MainStory(selectStory);
          if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.MainStory, selectStory.ToString(), true))
          {
            filelist.Add(storyFilePath_);
          }
        }

        if (0 < filelist.Count)
        {
          yield return fileDownloader_.CheckFile(filelist);
          // A download failure shows a connection error and a storage error shows a storage
          // dialog; both end loading with NG, so Drive does not play the story.
          if (fileDownloader_.status == FileDownloader.Status.FAILED)
          {
            // 失敗
            updateAction_.Remove(updateAction);

            ReleaseDownLoader();
            root_.LoadingEnd();

            yield return DialogStep(ConstText.ConnectError(0));
            serverLoadStat_ = SERVER_LOAD_STAT.NG;
            yield break;
          }
          else if (fileDownloader_.status == FileDownloader.Status.STORAGE_ERROR)
          {
            // 空き容量エラー(ゲームは続行させる)
            updateAction_.Remove(updateAction);

            ReleaseDownLoader();
            root_.LoadingEnd();

            yield return DialogStep(ConstText.Storage());
            serverLoadStat_ = SERVER_LOAD_STAT.NG;
            yield break;
          }
        }
      }
      // メインストーリー読み込み
      {
        // Read from the local cache whether or not it was just downloaded; a null result ends
        // loading with NG and shows no dialog.
        byte[] storyFile = Util.LoadCacheFile(storyFilePath_);
        if (null == storyFile)
        {
          // 不正なファイル名
          serverLoadStat_ = SERVER_LOAD_STAT.NG;

          updateAction_.Remove(updateAction);
          ReleaseDownLoader();
          yield break;
        }

        // 地の文データ
        metaData_ = ScriptTextMeta.create();
        // 名前置き換え
        replaceName_ = ReplaceName.Create();
        // テキスト速度
        speedTable_ = SpeedTable.Create();
        // Together with the meta, name and speed tables built just above, the macros are lookup
        // data for SetNewScript; the macros are also passed to StoryScript.Create when the script
        // is parsed.
        scriptMacro_ = ScriptMacro.Create();

        // 読込
        scriptData_ = StoryScript.Create(storyFile, scriptMacro_);
        StoryUtil.JP_HYPHENATION_DATA = ScriptTextJPHyphenation.create();
      }


    //--------------------------------
    // ダウンロード・読込
    //--------------------------------
    // 使用データ
    List<int> charaList = new List<int>();
    // Distinct asset IDs referenced by the script, gathered in one pass over all lines; each list
    // keeps first-seen order.
    List<int> emoteList = new List<int>();
    List<string> bgList = new List<string>();
    List<int> itemList = new List<int>();
    List<string> bgmList = new List<string>();
    List<string> seList = new List<string>();
    Dictionary<int, List<int>> voiceList = new Dictionary<int, List<int>>();
      
      
    // 使用データリスト過程
    for (int i = 0; i < scriptData_.Count; ++i)
    {
      // Parameter 10 of a CHARA line picks the asset kind: 0 means an emote model, any other value
      // a character image, the same test SetNewScript uses. A character used both ways lands in
      // both lists.
      if ((int)StoryScript.Command.CHARA == scriptData_[i].command)
      {
        int charaID    = scriptData_[i].getInt(0);
        bool isUseEmote = 0 == scriptData_[i].getInt(10);
        
        if (isUseEmote)
        {
          if(!emoteList.Contains(charaID))
          {
            emoteList.Add(charaID);
          }
        }
        else
        {
          if(!charaList.Contains(charaID))
          {
            charaList.Add(charaID);
          }
        }
      }
      else if ((int)StoryScript.Command.ITEM == scriptData_[i].command)
      {
        int itemID    = scriptData_[i].getInt(0);
        if (!itemList.Contains(itemID))
        {
          itemList.Add(itemID);
        }
      }
      else if ((int)StoryScript.Command.BG == scriptData_[i].command)
      {
        // Background IDs starting with "#" are never preloaded; SetNewScript finds no sprite for
        // them and draws a white sprite tinted with the line's colour.
        if (useBg_) // 背景ありの場合
        {
          string bgID   = scriptData_[i].getStr(0);
          if (!bgID.StartsWith("#") && !bgList.Contains(bgID))
          {
            bgList.Add(bgID);
          }
        }
      }
      else if ((int)StoryScript.Command.BGM == scriptData_[i].command)
      {
        // BGM and SE lines read the raw first parameter and ignore empty IDs.
        string bgmID   = scriptData_[i].param[0];
        if (string.Empty != bgmID && (!bgmList.Contains(bgmID)))
        {
          bgmList.Add(bgmID);
        }
      }
      else if ((int)StoryScript.Command.TEXT == scriptData_[i].command)
      {
        int voiceCharaID    = scriptData_[i].getInt(6);
        int voiceNo         = scriptData_[i].getInt(7);
        // A voice is collected only when both the voice character and the voice number are
        // positive, grouped by character with duplicates skipped.
        if (0 < voiceCharaID && 0 < voiceNo)
        {
          if (!voiceList.ContainsKey(voiceCharaID))
          {
            voiceList[voiceCharaID] = new List<int>();
          }
          else
          {
            if (voiceList[voiceCharaID].Contains(voiceNo))
            {
              continue; // 既に調べ済みの場合、スルー
            }
          }
          voiceList[voiceCharaID].Add(voiceNo);
        }
      }
      else if ((int)StoryScript.Command.SE == scriptData_[i].command)
      {
        string seID    = scriptData_[i].param[0];
        if (string.Empty != seID && (false == seList.Contains(seID)))
        {
          seList.Add(seID);
        }
      }
    }

    //---------------------------------
    // 使用データロード
    //---------------------------------
    {
      // Second download round for the assets, queued by the same IsRequestedMaterial rule. Voices
      // are checked by their content name but downloaded by their asset name.
      List<string> filelist = new List<string>();

      // キャラ
      foreach (int id in charaList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.CharaImage, id.ToString(), true))
        {
          filelist.Add(FileName.StoryCharaZip(id));
        }
      }
      // エモート
      foreach (int id in emoteList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.Emote, id.ToString(), true))
        {
          filelist.Add(FileName.EmoteZip(id));
        }
      }
      // 背景
      foreach (string id in bgList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.BgImage, id, true))
        {
          filelist.Add(FileName.BgImg(id));
        }
      }
      // アイテム
      foreach (int id in itemList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.ItemIage, id.ToString(), true))
        {
          filelist.Add(FileName.StoryItemIcon(id));
        }
      }
      // BGM
      foreach (string id in bgmList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.Bgm, id, true))
        {
          filelist.Add(FileName.BgmAsset(id));
        }
      }
      // SE
      foreach (string id in seList)
      {
        if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.Se, id, true))
        {
          filelist.Add(FileName.SeAsset(id));
        }
      }
      // ボイス
      foreach (KeyValuePair<int, List<int>> charaListPair in voiceList)
      {
        foreach (int id in charaListPair.Value)
        {
          string filename_content = FileName.StoryVoiceAssetContent(charaListPair.Key, id);
          if (!materialData.IsRequestedMaterial(MaterialData.StoryMaterial.Voice, filename_content, true))
          {
            filelist.Add(FileName.StoryVoiceAsset(charaListPair.Key, id));
          }
        }
      }

      if (0 < filelist.Count)
      {
        yield return fileDownloader_.CheckFile(filelist);
        // Failures here are handled as in the first round: dialog, NG, downloader released,
        // loading screen closed.
        if (fileDownloader_.status == FileDownloader.Status.FAILED)
        {
          // 失敗
          updateAction_.Remove(updateAction);

          ReleaseDownLoader();
          root_.LoadingEnd();

          // コネクトエラー
          yield return DialogStep(ConstText.ConnectError(0));
          serverLoadStat_ = SERVER_LOAD_STAT.NG;
          yield break;
        }
        else if (fileDownloader_.status == FileDownloader.Status.STORAGE_ERROR)
        {
          // 空き容量エラー(ゲームは続行させる)
          updateAction_.Remove(updateAction);

          ReleaseDownLoader();
          root_.LoadingEnd();

          yield return DialogStep(ConstText.Storage());
          serverLoadStat_ = SERVER_LOAD_STAT.NG;
          yield break;
        }
      }

      // 背景テクスチャ
      foreach (string id in bgList)
      {
        // bgList holds no duplicates, so Add never meets an existing key. Sounds are then loaded
        // one at a time, and each ID is recorded only after its load has been awaited, so Release
        // frees what was loaded.
        bg_img_.Add(id, Util.CreateSpriteCache(FileName.BgImg(id), FilterMode.Bilinear));
      }
      // BGM
      foreach (string bgm_id in bgmList)
      {
        yield return sound_.LoadBgm(bgm_id);
        loadBgmID_.Add(bgm_id);
      }

      // SE
      foreach (string se_id in seList)
      {
        yield return sound_.LoadSe(se_id);
        loadSeID_.Add(se_id);
      }
      // ボイス
      foreach (KeyValuePair<int, List<int>> charaListPair in voiceList)
      {
        foreach (int id in charaListPair.Value)
        {
          yield return sound_.LoadStoryVoice(charaListPair.Key, id);
          loadVoiceID_.Add(FileName.StoryVoiceAssetContent(charaListPair.Key, id));
        }
      }
    }

    // ロード終了
    if (useBg_)
    {
      // With an eyecatch, waits until three seconds have passed since loading began, e.g. a 1.2 s
      // load waits another 1.8 s, then fades it out. Otherwise the progress callback is removed
      // and the bar is forced to 100 percent for 0.2 s before the loading screen closes.
      if (useEyecahtch_)
      {
        while (Time.time < startTime + 3.0f) // アイキャッチは最低３秒表示
        {
          yield return null;
        }
        yield return EyecatchFadeOut();
        ReleaseDownLoader();
      }
      else
      {
        updateAction_.Remove(updateAction);
        root_.loadingScript.SetPercent(100);
        yield return new WaitForSeconds(0.2f); // ローディングが100%の表示が出るように調整
        ReleaseDownLoader();
        root_.LoadingEnd();
      }
    }
    else
    {
      ReleaseDownLoader();
    }
    serverLoadStat_ = SERVER_LOAD_STAT.OK;
    yield break;
  }

    /// <summary>
    /// シンプルダイアログ
    /// </summary>
    /// <returns></returns>
  private System.Collections.IEnumerator DialogStep(ConstText.DialogText dialogText)
  {
    yield return DialogStep(dialogText.title, dialogText.texts);
  }
  /// <summary>
  /// Shows a SimpleDialog and waits until the player closes it. The dialog sits in subScenes_ while
  /// open, so Release can tear it down if the scene ends first, and it is released and removed once
  /// its Drive returns.
  /// </summary>
  private System.Collections.IEnumerator DialogStep(string title, List<string> texts)
  {
    GameObject obj = Create(Name.SimpleDialog);
    SimpleDialog script = obj.GetComponent<SimpleDialog>();
    subScenes_.Add(script);

    script.SetText(title, texts);
    yield return script.Drive();

    SubScene.ReleaseSubScene(script);
    subScenes_.Remove(script);
  }

  /// <summary>
  /// ストーリー再生
  /// </summary>
  /// <returns></returns>
  private System.Collections.IEnumerator PlayStep()
  {
    // Any loading screen still open is closed before playback. In debug mode playback starts at
    // the requested script line, or at the first line when that line number is not found;
    // isNewLine_ makes the first pass start the current line.
    root_.LoadingEnd();
    
    //-----------------------
    // デバッグ再生の設定
    //-----------------------
    if (isDebugMode_)
    {
      nowLine_ = getLine(startLine_);
      if (nowLine_ < 0)
      {
        nowLine_ = 0;
      }
      nextLine_     = nowLine_;
    }
    isNewLine_    = true;
    
    //-----------------------
    // 再生開始
    //-----------------------
    bool isPreSkip = false;
    // One pass per frame. The inner loop starts lines and moves through those that need no waiting
    // until a line stops or the story ends; the rest of the pass handles input, ticks all helpers,
    // retires finished commands and clears the frame's clicks.
    while (true)
    {
      // When skip was switched on during the previous frame, the story is marked finished here, so
      // the inner loop ends playback at once without the end screen.
      isPreSkip = isScenarioSkip_;
      if (isPreSkip)
      {
        // 終了トークまではスキップする
        setScenarioFin(RESULT.FIN);
      }
      // シナリオループ部
      while (true)
      {
        // 終了
        if (isFin_)
        {
          // The end screen only plays for main stories that were not skipped.
          if (!isScenarioSkip_ && ConstData.StoryType.MAIN == selectStoryType)
          {
            // エンドコール
            yield return FinishStep();
          }
          yield break;
        }
        //-----------------------
        // 次のシナリオに進む
        //-----------------------
        if (isNewLine_)
        {
          isNewLine_ = false;
          yield return SetNewScript();
        }
        //-----------------------
        // コマンドが全部終ったかチェック
        //-----------------------
        // シナリオストップ処理
        if (isScriptStop_)
        {
          // 全てのコマンドが止まっているかチェック
          if (checkWaitCommand())
          {
            // All commands have finished, so the line waits only for permission to go on. In auto
            // mode with the UI visible, the timer supplies it: it counts only while no voice plays
            // and the log is closed, and a playing voice resets it, so a voiced line advances
            // about one second after its voice ends.
            isScriptWait_ = true;

            // Auto再生のチェック
            if (isTextAuto_ && !isUIHide_)
            {
              if (!isPlayVoice_)
              {
                if (1.0f <= autoWait_)
                {
                  // shellの速度に追いつけるようにここで設定
                  isScriptTouch_ = true;
                }
                else
                {
                  if (false == uioLogRect_.gameObject.activeSelf)
                  {
                    autoWait_ += Time.deltaTime;
                  }
                }
              }
              else
              {
                autoWait_ = 0.0f;
              }
            }
          }
          // Moving on stops any voice still playing, so a touch cuts a voice short.
          if (true == isScriptWait_ && true == isScriptTouch_)
          {
            // 制御を戻す
            isScriptNext_ = true;
            // ボイスがあれば強制終了
            stopVoice();
          }
        }
        else
        {
          // Lines that do not stop advance at once, so several such lines can run in a single
          // frame.
          isScriptNext_ = true;
        }

        //-----------------------
        // シナリオを先に進める
        //-----------------------
        if (isScriptNext_)
        {
          // 次のシナリオがない場合は次の行に進める
          if (nextLine_ == nowLine_)
          {
            // With no jump pending the next line is the following index, or -1 past the end: with
            // 10 lines and nowLine_ 9, nextScript is 10, nextLine_ becomes -1 and setNextScript
            // finishes the story.
            int nextScript = nowLine_ + 1;
            if (scriptData_.Count <= nextScript)
            {
              nextLine_ = -1;
            }
            else
            {
              nextLine_ = nextScript;
            }
          }
          setNextScript(nextLine_);
          autoWait_ = 0.0f;
        }
        //-----------------------
        // メニュー操作
        //-----------------------
        MenuExec();
        //-----------------------
        // 操作
        //-----------------------
        if (isScriptStop_ || isFin_)
        {
          // The inner loop ends once a line must wait or the story has ended; the remaining steps
          // of the frame then run.
          break;
        }
      }

      // ストップしている場合、ユーザー操作チェック
      if (isUserOpe_ && checkWaitUserOpe())
      {
        // Player input is only processed for lines that asked for it, and only while no command
        // other than a choice is still running.
        procUserOpe();
      }

      // スクリプト更新
      updateScript();
      // 終了したスクリプトの処理
      setEndScript();

      // クリック情報を削除
      clearClick();

      // UI raycasts stay off while any command other than text or a choice is running, so clicks
      // are ignored during transitions.
      setTouchEnable(checkWaitTouch());


      {
        // The debug overlay text is refreshed every frame even while hidden; StoryUtil.DEBUG_TEXT
        // is consumed and emptied each frame.
        debugText_.text = string.Format("FPS:{0}\nLine{1}\nEmote:{2}\n{3}", Util.fps, nowLine_, isEmote_, StoryUtil.DEBUG_TEXT);
        StoryUtil.DEBUG_TEXT = string.Empty;
      }

      //-----------------------
      // 次のフレームへ
      //-----------------------
      if (!isPreSkip || isFin_)
      {
        // A frame is yielded unless the pass began in skip mode and the story is still running;
        // that other branch ends skipping when a choice line asked for it and forces a touch so
        // the next pass advances.
        yield return null;
      }
      else
      {
        if (isPreSkip && isScenarioSkipStop_)
        {
          endScenarioSkip();
        }
        isScriptTouch_ = true;
      }
    }
  }

  /// <summary>
  /// エンド表示
  /// </summary>
  /// <returns></returns>
  private System.Collections.IEnumerator FinishStep()
  {
    // Fades the end image in at one alpha unit per second, about one second. When an EFFECT line
    // chose no continue text it then waits half a second and returns; otherwise the chosen
    // continue image fades in, waits for a tap on the end image or for auto mode, and fades out
    // again while the end image stays visible.
    Image endImage = storyEndObj_.GetComponent<Image>();
    float speed = 1.0f;

    storyEndObj_.SetActive(true);
    {
      float alpha = 0.0f;
      Color color = endImage.color;
      color.a = alpha;
      // The do-while shows the starting alpha for one frame before adding Time.deltaTime, and the
      // value is then set to exactly 1 because the last step usually overshoots.
      do{
        endImage.color = color;
        yield return null;
        alpha += Time.deltaTime * speed;
        color.a = alpha;
      }while(color.a < 1.0f);
      color.a = 1.0f;
      endImage.color = color;
    }

    if (null == selectedContinueObj_)
    { // 続く表示はなし
      yield return new WaitForSeconds(0.5f);
      yield break; // 終了
    }

    // "To Be Continue"表示
    Image continueImage = selectedContinueObj_.GetComponent<Image>();
    selectedContinueObj_.SetActive(true);
    {
      float alpha = 0.0f;
      Color color = continueImage.color;
      color.a = alpha;
      do{
        continueImage.color = color;
        yield return null;
        alpha += Time.deltaTime * speed;
        color.a = alpha;
      }while(color.a < 1.0f);
      color.a = 1.0f;
      continueImage.color = color;
    }

    // ロゴを押すかストーリーを続けるまで停止
    {
      bool onPush = false;
      Button endButton = storyEndObj_.GetComponent<Button>();
      endButton.onClick.AddListener(()=>{ onPush = true;});
      // Auto mode skips this wait, including when it is switched on while waiting.
      while (!onPush && !isTextAuto_)
      {
        yield return null;
      }
    }

    {
      float alpha = 1.0f;
      Color color = continueImage.color;
      color.a = alpha;
      do{
        continueImage.color = color;
        yield return null;
        alpha -= Time.deltaTime * speed;
        color.a = alpha;
      }while(color.a > 0.0f);
      color.a = 0.0f;
      continueImage.color = color;
    }
  }

  /// <summary>
  /// Writes the raycaster's enabled state only when it actually changes.
  /// </summary>
  private void setTouchEnable(bool isEnable)
  {
    if (isEnable && !graphicRaycaster_.enabled)
    {
      graphicRaycaster_.enabled = true;
    }
    if (!isEnable && graphicRaycaster_.enabled)
    {
      graphicRaycaster_.enabled = false;
    }
  }

  /// <summary>
  /// While the UI is hidden a tap only asks to show it again; MenuExec then restores the UI instead
  /// of advancing.
  /// </summary>
  public void onClickNext()
  {
    if(isUIHide_)
    {
      isClickUIHide_ = true;
    }
    else
    {
      isClickNext_ = true;
    }
  }
  public void onClickLog()
  {
    isClickLog_ = true;
  }
  public void onClickSkip()
  {
    isClickSkip_ = true;
  }
  public void onClickAutoText()
  {
    isClickAutoText_ = true;
  }
  public void onClickTextSkip()
  {
    isClickTextSkip_ = true;
  }
  public void onClickUIHide()
  {
    isClickUIHide_     = true;
  }
  /// <summary>
  /// Flips the static emote flag that Awake seeded from the config.
  /// </summary>
  public void onClickEmoteChange()
  {
    isEmote_ = !isEmote_;
  }

  /// <summary>
  /// Linear search from the start: returns the index of the first line whose script line number
  /// equals id, or -1 when none does, which setNextScript treats as the end of the story.
  /// </summary>
  private int getLine(int id)
  {
    for (int i = 0; i < scriptData_.Count; ++i)
    {
      if (id == scriptData_[i].line)
      {
        return i;
      }
    }
    return -1;
  }

  /// <param name="line">次行の数値</param>
  private void setNextScript(int line)
  {
    // クリックのみ保持
    isScriptNext_  = false;
    // Every per-line wait flag is reset so the next line starts fresh, and pending clicks are
    // cleared so a click for the previous line does not carry over. An index outside scriptData_
    // ends the story instead of starting a line.
    isScriptStop_  = false;
    isScriptWait_  = false;
    isScriptTouch_ = false;
    isUserOpe_     = false;
    
    // イベント情報削除
    clearClick();
    // 次のストーリーを受信
    if (line < 0 || scriptData_.Count <= line)
    {
      // 最終行に来たので終了
      isNewLine_ = false;
      setScenarioFin(RESULT.FIN);
    }
    else
    {
      // 最終行でなければ読み直し
      nowLine_ = line;
      isNewLine_ = true;
    }
  }

  /// <summary>
  /// スキップ設定
  /// </summary>
  private void setScenarioSkip()
  {
    // Only the first call takes effect. Opens the short loading screen for the skip, remembers the
    // BGM playing now and silences BGM, SE and voice; while skipping, BGM lines only update the
    // remembered BGM and SE lines are dropped.
    if (!isScenarioSkip_)
    {
      isScenarioSkip_     = true;
      isScenarioSkipStop_ = false;

      
      root_.LoadingStart(Loading.LoadingType.SHORT);

      scenarioSkipBgm_    = storySound_.getPlayBgm();
      storySound_.setBgm();
      storySound_.setSe();
      storySound_.setVoice();
    }
  }

  /// <summary>
  /// スキップ終了
  /// </summary>
  private void endScenarioSkip()
  {
    // Closes the skip loading screen and resumes the last BGM recorded during the skip, if there
    // is one.
    if (isScenarioSkip_)
    {
      isScenarioSkip_     = false;
      isScenarioSkipStop_ = false;

      
      root_.LoadingEnd();

      if (string.Empty != scenarioSkipBgm_)
      {
        storySound_.setBgm(scenarioSkipBgm_);
      }
      scenarioSkipBgm_    = string.Empty;
    }
  }

  /// <summary>
  /// UI選択肢を表示
  /// </summary>
  private void setShowUI()
  {
    // The choice panel is reshown only while a SELECT is still pending; the window and menu are
    // always reshown.
    isUIHide_ = false;

    // Window
    uiWindow_.setShow();

    // Select
    if (isCommand_[(int)StoryScript.Command.SELECT])
    {
      uiSelect_.setShow();
    }

    uioMenuRect_.gameObject.SetActive(true);
  }

  /// <summary>
  /// UIを即時で非表示にする
  /// </summary>
  private void setHideUI()
  {
    // Hides window, choices and menu at once. While hidden, auto advance is paused and taps only
    // bring the UI back.
    isUIHide_ = true;

    // Window
    uiWindow_.setHide();

    // Select
    uiSelect_.setHide();

    uioMenuRect_.gameObject.SetActive(false);
  }

  /// <summary>
  /// 全部のコマンドが終了してるかチェック
  /// </summary>
  /// <returns></returns>
  private bool checkWaitCommand()
  {
    // True only when no command flag is set.
    for (int i = 0; i < isCommand_.Length; ++i)
    {
      if (isCommand_[i])
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// プレイヤーの操作不能時間がどうかをチェック
  /// </summary>
  /// <returns></returns>
  private bool checkWaitUserOpe()
  {
    // UI非表示中は、自動進行の場合と同じロジックを使う
    if (isUIHide_)
    {
      // With the UI hidden, input is always processed so a tap can reshow it. Otherwise a pending
      // choice does not block input, but any other running command does.
      return true;
    }

    // UI表示中は
    for(int i = 0; i < isCommand_.Length; ++i)
    {
      // 選択待ちはスルー
      if ((int)StoryScript.Command.SELECT == i) continue;

      if (isCommand_[i])
      {
        return false;
      }
    }
    return true;
  }
  /// <summary>
  /// タッチ
  /// </summary>
  /// <returns></returns>
  private bool checkWaitTouch()
  {
    // UI非表示中は、自動進行の場合と同じロジックを使う
    if (isUIHide_)
    {
      // Text and choice flags are ignored so the player can tap to finish typing or pick an option
      // while they run.
      return true;
    }

    // UI表示中は
    for(int i = 0; i < isCommand_.Length; ++i)
    {
      if ((int)StoryScript.Command.TEXT == i) continue; // ボイスのために切り離し
      if ((int)StoryScript.Command.SELECT == i) continue; // ボイスのために切り離し
      if (isCommand_[i])
      {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// メニュー実行
  /// </summary>
  private void MenuExec()
  {
    // Skip is refused while a choice is open, so a choice cannot be skipped past.
    if(isClickSkip_)
    {
      isClickSkip_ = false;
      if (!isCommand_[(int)StoryScript.Command.SELECT])
      {
        setScenarioSkip();
      }
    }
    if(isClickAutoText_)
    {
      isClickAutoText_ = false;
      sound_.PlaySe(Sound.SeID.BUTTON, userData_.config.se_volume);
      // Toggling auto restarts the timer and switches the menu button's tag to match.
      isTextAuto_ = !isTextAuto_;
      autoWait_       = 0.0f;
      MenuAutoChange(isTextAuto_);
    }
    if(isClickUIHide_)
    {
      isClickUIHide_ = false;
      sound_.PlaySe(Sound.SeID.BUTTON, userData_.config.se_volume);
      // Showing the UI again restarts the auto timer.
      if(isUIHide_)
      {
        setShowUI();
        autoWait_ = 0.0f;
      }
      else
      {
        setHideUI();
      }
    }
    if(isClickLog_)
    {
      isClickLog_ = false;
      // The log exists only when the menu was built; otherwise the click is dropped. Opening
      // resizes the scroll to the current number of entries and moves it to position 0.
      if (null != uio_story_log_)
      {
        sound_.PlaySe(Sound.SeID.BUTTON, userData_.config.se_volume);
        uioLogRect_.gameObject.SetActive(true);
        backLogScrollObj_.Resize(backLogList_.Count);
        backLogScrollObj_.NormalizedPosition(0.0f);
      }
    }
  }
  /// <summary>
  /// プレイヤーの操作に対する処理
  /// </summary>
  private void procUserOpe()
  {
    // ウィンドウ
    if (uiWindow_.checkNext())
    {
      // The window reports a tap to advance, which counts as the touch a stopped line waits for.
      isScriptTouch_ = true;
    }
    // Window用のボイス
    if (uiWindow_.checkPlayVoice())
    {
      // Replays the window's voice along with the speaking characters the window stored for it.
      playVoice(uiWindow_.getPlayVoiceId(), uiWindow_.getPlayVoiceChara(), uiWindow_.GetPlayVoiceAddCharas());
    }
  }

  public void playTalk(int chara, List<int> talk_chara_ids)
  {
    // Only a positive character ID starts a talk animation; any talk already running is ended
    // first.
    if(0 < chara)
    {
      stopTalk();
      isPlayTalk_ = true;

      charaMgr_.setTalkStart(chara, talk_chara_ids);
    }
  }
  public void stopTalk()
  {
    if(isPlayTalk_)
    {
      isPlayTalk_ = false;

      charaMgr_.setTalkEnd();
    }
  }

  public void playVoice(string voice, int chara, List<int> talk_chara_ids)
  {
    // An empty voice name does nothing; otherwise the previous voice is stopped first so only one
    // plays at a time.
    if (string.Empty != voice)
    {
      stopVoice();
      isPlayVoice_ = true;
      storySound_.setVoice(voice);
      charaMgr_.setTalkStart(chara, talk_chara_ids);
    }
  }
  public void stopVoice()
  {
    // Acts only when a voice was started, so repeated calls do nothing.
    if (isPlayVoice_)
    {
      isPlayVoice_ = false;
      
      storySound_.setVoice();
      charaMgr_.setTalkEnd();
    }
  }

  /// <summary>
  /// 終了設定
  /// </summary>
  private void setScenarioFin(RESULT res)
  {
    // Only marks the end; PlayStep's inner loop acts on it at its next check.
    isFin_     = true;
    result_     = res;
  }

  /// <summary>
  /// スクリプトを進める
  /// </summary>
  System.Collections.IEnumerator SetNewScript()
  {
    // Starts the command on nowLine_. Each case raises its command flag, EFFECT only for timed
    // effects and BG only when backgrounds are used, and may set isScriptStop_ so the loop waits;
    // setEndScript later clears the flag. Only CHARA cases yield, while a character is set up.
    StoryScript thisLine = scriptData_[nowLine_];

    switch ((StoryScript.Command)thisLine.command)
    {
    //--------------------------------
    // テキスト表示
    //--------------------------------
    case StoryScript.Command.TEXT:
      isCommand_[(int)StoryScript.Command.TEXT] = true;
      {
        // An empty text hides the window and leaves the TEXT flag for setEndScript to clear.
        string text     = thisLine.getStr(0);
        if (string.Empty == text)
        {
          uiWindow_.setHide();
          yield break;
        }

        int windowType  = thisLine.getInt(1);
        // Speeds are divided by 30: a parameter of 15 gives 0.5. A named entry in the speed table
        // overrides the parameter.
        float speed      = (thisLine.getInt(3) / 30.0f);
        string charaName = thisLine.getStr(4);
        int chara        = thisLine.getInt(5);
        int voiceChara   = thisLine.getInt(6);
        int voiceNo      = thisLine.getInt(7);
        string voice     = FileName.StoryVoiceAssetContent(voiceChara, voiceNo);
        bool isStop     = thisLine.getBool(8);
        if (string.Empty != thisLine.getStr(9) && speedTable_.ContainsKey(thisLine.getStr(9)))
        {
          speed = speedTable_[thisLine.getStr(9)] / 30.0f;
        }

        // トーク
        string addCharIdsStr = thisLine.getStr(10);
        List<int> talk_chara_ids = new List<int>();
        if (string.Empty != addCharIdsStr)
        {
          string[] addCharIdsSplit = addCharIdsStr.Split('/');
          foreach (string str in addCharIdsSplit)
          {
            int charId = Util.ParseInt(str);
            if (0 < charId)
            {
              talk_chara_ids.Add(charId);
            }
          }
        }

        if (string.Empty == charaName)
        {
          charaName = string.Empty;
        }
        else
        {
          // Every name replacement is applied in dictionary order, then the user-name placeholder
          // becomes the player's name.
          foreach (KeyValuePair<string, string> pair in replaceName_)
          {
            charaName = charaName.Replace(pair.Key, pair.Value);
          }
          charaName = charaName.Replace(mUtility_.replace_user_name, heroine_name_);
        }

        // メタ文字変換
        text = replaceMetaText(text);

        // During a skip the text appears at once and no voice or talk animation plays; otherwise a
        // voice takes priority over a silent talk animation.
        if (isScenarioSkip_)
        {
          speed = 0;
        }
        else if (string.Empty != voice)
        {
          playVoice(voice, voiceChara, talk_chara_ids);
        }
        else if (0 < voiceChara)
        {
          playTalk(voiceChara, talk_chara_ids);
        }

        // Window type 1 is logged as a large backlog entry, with the full text read back from the
        // window after setWindow.
        uiWindow_.setWindow(windowType, text, charaName, speed, voice, voiceChara, talk_chara_ids);

        // バックログ
        backLogList_.Add(new BackLogOne(1 == windowType, charaName, uiWindow_.ToTextAll(), voice));

        // isStop true lets the script continue without waiting for the player; otherwise the
        // text-skip overlay appears and the line waits for input.
        if (!isStop)
        {
          textSkipObj_.SetActive(true);

          isUserOpe_     = true;
          isScriptStop_   = true;
        }
        if (null != reserveWindowSwing_) // テキスト表示のUIが予約済みの場合、設定する
        {
          uiWindow_.SetSwingWindow(reserveWindowSwing_.distance, reserveWindowSwing_.sec);
          reserveWindowSwing_ = null;
        }
      }
      yield break;

    //--------------------------------
    // 背景
    //--------------------------------
    case StoryScript.Command.BG:
      // Without backgrounds the line is ignored entirely and the script moves on at once.
      if (!useBg_) // 背景不要の場合
      {
        yield break;
      }
      isCommand_[(int)StoryScript.Command.BG] = true;
      // 背景
      {
        Sprite bgImg = null;
        Color bgColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        // Backgrounds that were not preloaded, including "#" IDs, are drawn as a white sprite
        // tinted with the line's colour.
        if (bg_img_.ContainsKey(thisLine.param[0]))
        {
          bgImg = bg_img_[thisLine.param[0]];
        }
        else
        {
          bgImg = Util.LoadWhiteSprite();
          bgColor = thisLine.getColor(0);
        }
        int batchType = thisLine.getInt(1);
        float fadeSec = thisLine.getSec(2);
        string speedTable = thisLine.getStr(4);
        if (string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          fadeSec = thisLine.ChangeSec(speedTable_[speedTable]);
        }
        // The scale is a percentage: 150 gives 1.5, and zero or less falls back to 1.0. The line
        // always waits until the background reports it has finished.
        float canvasScaleBase = (float)(thisLine.getInt(3) / 100.0);
        if (canvasScaleBase <= 0.0f)
        {
          canvasScaleBase = 1.0f;
        }
        switch ((StoryBg.CMD)batchType)
        {
        case StoryBg.CMD.CHANGE:
          bg_.set(bgImg, bgColor, canvasScaleBase);
          break;
        case StoryBg.CMD.FADE_IN:
          bg_.setFadeIn(bgImg, bgColor, fadeSec, canvasScaleBase);
          break;
        case StoryBg.CMD.FADE_OUT:
          bg_.setFadeOut(bgImg, bgColor, fadeSec, canvasScaleBase);
          break;
        }
        isScriptStop_ = true;
      }
      yield break;

    //--------------------------------
    // BGM
    //--------------------------------
    case StoryScript.Command.BGM:
      isCommand_[(int)StoryScript.Command.BGM] = true;
      {
        string file       = thisLine.param[0];
        int batchType     = thisLine.getInt(1);
        float sec          = thisLine.getSec(2);
        string speedTable = thisLine.getStr(4);
        if (string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          sec = thisLine.ChangeSec(speedTable_[speedTable]);
        }


        // During a skip the BGM is not touched; only the BGM to resume afterwards is updated, so
        // the last one seen wins.
        if (isScenarioSkip_)
        {
          scenarioSkipBgm_ = file;
        }
        else
        {
          switch ((StorySound.CMD_BGM)batchType)
          {
          case StorySound.CMD_BGM.PLAY:
            storySound_.setBgm(file);
            break;
          case StorySound.CMD_BGM.STOP:
            storySound_.setBgm();
            break;
          case StorySound.CMD_BGM.FADE_IN:
            storySound_.setFadeInBgm(file, sec);
            break;
          case StorySound.CMD_BGM.FADE_OUT:
            storySound_.setFadeOutBgm(sec);
            break;
          case StorySound.CMD_BGM.CROSS_FADE:
            storySound_.setCrossFade(file, sec);
            break;
          }
        }
      }
      yield break;

    //--------------------------------
    // ジングル
    //--------------------------------
    case StoryScript.Command.EFFECT:
      {
        // Timed effects make the line wait; the cases listed in the second switch only change a
        // state or reserve something, so they neither raise the EFFECT flag nor stop the script.
        Color bgColor = thisLine.getColor(0);
        int batchType = thisLine.getInt(1);
        float sec      = thisLine.getSec(2);
        int distance  = thisLine.getInt(3);
        string speedTable = thisLine.getStr(4);
        if(string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          sec = thisLine.ChangeSec(speedTable_[speedTable]);
        }
        // Parameter 5 hides the text window before the effect starts.
        bool isHideUI = thisLine.getBool(5);
        if (isHideUI)
        {
          uiWindow_.setHide();
        }

        switch ((StoryEffect.CMD)batchType)
        {
        case StoryEffect.CMD.FADE_IN:
          effect_.setFadeIn(bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_OUT:
          effect_.setFadeOut(sec);
          break;
        case StoryEffect.CMD.SWING:
          effect_.setSwingBg(distance, sec);
          break;
        case StoryEffect.CMD.SWING_BG:
          effect_.setSwingBg(distance, sec);
          break;
        case StoryEffect.CMD.WAIT:
          effect_.setWait(sec);
          break;
        case StoryEffect.CMD.FILTER_NONE:
          effect_.setFilterNone();
          break;
        case StoryEffect.CMD.FILTER_SEPIA:
          effect_.setFilterSepia();
          break;
        case StoryEffect.CMD.FILTER_GRAYSCALE:
          effect_.setFilterGrayScale();
          break;
        case StoryEffect.CMD.FADE_IN_LEFT:
          effect_.SetSlideFadeIn(StoryEffect.SlideVector.LEFT, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_IN_RIGHT:
          effect_.SetSlideFadeIn(StoryEffect.SlideVector.RIGHT, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_IN_TOP:
          effect_.SetSlideFadeIn(StoryEffect.SlideVector.TOP, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_IN_BUTTOM:
          effect_.SetSlideFadeIn(StoryEffect.SlideVector.BUTTOM, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_OUT_LEFT:
          effect_.SetSlideFadeOut(StoryEffect.SlideVector.LEFT, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_OUT_RIGHT:
          effect_.SetSlideFadeOut(StoryEffect.SlideVector.RIGHT, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_OUT_TOP:
          effect_.SetSlideFadeOut(StoryEffect.SlideVector.TOP, bgColor, sec);
          break;
        case StoryEffect.CMD.FADE_OUT_BUTTOM:
          effect_.SetSlideFadeOut(StoryEffect.SlideVector.BUTTOM, bgColor, sec);
          break;
        case StoryEffect.CMD.SWING_WINDOW:
          // Stored and applied when the next TEXT line is shown, whereas SWING_WINDOW_AFTER swings
          // the current window right away.
          reserveWindowSwing_ = new ReserveWindowSwing(distance, sec);
          break;
        case StoryEffect.CMD.SWING_WINDOW_AFTER:
          effect_.SetSwingWindow(distance, sec, uiWindow_.GetWindowRect());
          break;
        // These only choose which continue text FinishStep shows; NONE makes it skip that stage.
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_NONE:
          selectedContinueObj_ = null;
          break;
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_CHAPTER:
          selectedContinueObj_ = storyEndToBeContinueChapterObj_;
          break;
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_SEASON:
          selectedContinueObj_ = storyEndToBeContinueSeasonObj_;
          break;
        case StoryEffect.CMD.BG_FILTER_NONE:
          effect_.SetBgFilterNone();
          break;
        case StoryEffect.CMD.BG_FILTER_SEPIA:
          effect_.SetBgFilterSepia();
          break;
        case StoryEffect.CMD.BG_FILTER_GRAYSCALE:
          effect_.SetBgFilterGrayScale();
          break;
        }
        switch ((StoryEffect.CMD)batchType)
        {
        case StoryEffect.CMD.SWING_WINDOW:
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_NONE:
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_CHAPTER:
        case StoryEffect.CMD.END_TEXT_TO_CONTINUED_SEASON:
        case StoryEffect.CMD.FILTER_NONE:
        case StoryEffect.CMD.FILTER_SEPIA:
        case StoryEffect.CMD.FILTER_GRAYSCALE:
          break;
        default:
          isCommand_[(int)StoryScript.Command.EFFECT] = true;
          isScriptStop_ = true;
          break;
        }
      }
      yield break;

    //--------------------------------
    // GOTO
    //--------------------------------
    case StoryScript.Command.GOTO:
      isCommand_[(int)StoryScript.Command.GOTO] = true;
      {
        // The target is a script line number; when it is not found nextLine_ becomes -1 and the
        // story ends. GOTO does not stop the script, so the jump happens in the same pass.
        int line = thisLine.getInt(0);
        nextLine_ = getLine(line);
      }
      yield break;

    //--------------------------------
    // STOP
    //--------------------------------
    case StoryScript.Command.BATCH:
      // Makes the script wait until every running command has finished; setEndScript grants the
      // touch itself, so no player input is needed.
      isCommand_[(int)StoryScript.Command.BATCH] = true;

      isScriptStop_ = true;
      yield break;

    //--------------------------------
    // SE
    //--------------------------------
    case StoryScript.Command.SE:
      isCommand_[(int)StoryScript.Command.SE] = true;
      {
        string file       = thisLine.param[0];
        int batchType     = thisLine.getInt(1);
        float sec          = thisLine.getSec(2);
        bool isLoop       = thisLine.getBool(3);
        string speedTable = thisLine.getStr(4);
        if (string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          sec = thisLine.ChangeSec(speedTable_[speedTable]);
        }

        // SE lines are dropped while skipping.
        if (isScenarioSkip_)
        {
          yield break;
        }
        switch ((StorySound.CMD_SE)batchType)
        {
        case StorySound.CMD_SE.PLAY:
          storySound_.setSe(file, isLoop);
          break;
        case StorySound.CMD_SE.STOP:
          storySound_.setSe();
          break;
        case StorySound.CMD_SE.FADE_OUT:
          storySound_.setFadeOutSe(sec);
          break;
        }
      }
      yield break;

    //--------------------------------
    // 選択肢
    //--------------------------------
    case StoryScript.Command.SELECT:
      // Up to three options: parameters 0-2 are texts, 3-5 target line numbers and 6-8 select IDs,
      // and an option appears only when its target is positive, e.g. targets 120, 0 and 140 give
      // two options. A choice also stops an active skip at the end of the frame.
      isCommand_[(int)StoryScript.Command.SELECT] = true;
      {
        List<string> textArr = new List<string>();
        List<int> lineArr = new List<int>();
        List<int> selectArr = new List<int>();

        string text1 = thisLine.getStr(0);
        int line1 = thisLine.getInt(3);
        int select1 = thisLine.getInt(6);
        if (0 < line1)
        {
          textArr.Add(text1);
          lineArr.Add(line1);
          selectArr.Add(select1);
        }
        string text2 = thisLine.getStr(1);
        int line2 = thisLine.getInt(4);
        int select2 = thisLine.getInt(7);
        if (0 < line2)
        {
          textArr.Add(text2);
          lineArr.Add(line2);
          selectArr.Add(select2);
        }
        string text3 = thisLine.getStr(2);
        int line3 = thisLine.getInt(5);
        int select3 = thisLine.getInt(8);
        if (0 < line3)
        {
          textArr.Add(text3);
          lineArr.Add(line3);
          selectArr.Add(select3);
        }
        uiSelect_.set(textArr, lineArr, selectArr);
      }
      // スキップ停止
      isScenarioSkipStop_ = true;
      isUserOpe_         = true;
      isScriptStop_       = true;
      yield break;

    //--------------------------------
    // キャラ表示
    //--------------------------------
    case StoryScript.Command.CHARA:
      isCommand_[(int)StoryScript.Command.CHARA] = true;
      {
        // Parameter 10 equal to 0 selects the emote variant, matching the preload pass. Commands
        // that show a character yield while it is set up and only then apply face and body.
        int chara      = thisLine.getInt(0);
        int cmd        = thisLine.getInt(1);
        int posId      = thisLine.getInt(2);
        float sec       = thisLine.getSec(3);
        int distance   = thisLine.getInt(4);
        int addChara   = thisLine.getInt(5);
        int moveId     = thisLine.getInt(6);
        int face       = thisLine.getInt(7);
        int body       = thisLine.getInt(8);
        int size       = thisLine.getInt(9);
        bool useEmote = (0 == thisLine.getInt(10)); // 二つの種類
        string speedTable = thisLine.getStr(11);
        if(string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          sec = thisLine.ChangeSec(speedTable_[speedTable]);
        }
        switch ((StoryCharaMgr.CMD)cmd)
        {
        case StoryCharaMgr.CMD.OFF:
          charaMgr_.Set(chara);         // キャラクターを非表示
          break;
        case StoryCharaMgr.CMD.ON:
          yield return charaMgr_.Set(chara, posId, size, useEmote);     // キャラクターを表示
          charaMgr_.setFace(chara, face, body);
          break;
        case StoryCharaMgr.CMD.MOVE:
          charaMgr_.SetMove(chara, moveId, sec);
          break;
        case StoryCharaMgr.CMD.MOVE_FADE_IN:
          yield return charaMgr_.SetMoveFadeIn(chara, posId, moveId, size, sec, useEmote); // 移動して表示
          charaMgr_.setFace(chara, face, body);
          break;
        case StoryCharaMgr.CMD.MOVE_FADE_OUT:
          charaMgr_.SetMoveFadeOut(chara, moveId, sec); // 移動して非表示
          break;
        case StoryCharaMgr.CMD.FADE_IN:
          yield return charaMgr_.SetFadeIn(chara, posId, size, sec, useEmote);
          charaMgr_.setFace(chara, face, body);
          break;
        case StoryCharaMgr.CMD.FADE_OUT:
          charaMgr_.setFadeOut(chara, sec);       // フェードアウト
          break;
        case StoryCharaMgr.CMD.CROSS_FADE:
          yield return charaMgr_.SetCrossFade(chara, addChara, sec, useEmote); // クロスフェードアウト
          charaMgr_.setFace(chara, face, body);
          break;
        case StoryCharaMgr.CMD.SWING_X:
          charaMgr_.setSwingX(chara, distance, sec);     // 揺らす（横）
          break;
        case StoryCharaMgr.CMD.SWING_Y:
          charaMgr_.setSwingY(chara, distance, sec);     // 揺らす（縦）
          break;
        case StoryCharaMgr.CMD.SWING_STOP:
          charaMgr_.setSwingStop(chara);  // 揺れを止める
          break;
        case StoryCharaMgr.CMD.JUMP:
          charaMgr_.setJump(chara, distance, sec);      // ジャンプ
          break;
        case StoryCharaMgr.CMD.FACE:
          charaMgr_.setFace(chara, face, body);       // 表情変更
          break;
        case StoryCharaMgr.CMD.SWING_RAND:
          charaMgr_.setSwingRand(chara, distance);      // 独特な震動
          break;
        case StoryCharaMgr.CMD.MOVE_CROSS_FADE:
          yield return charaMgr_.SetMoveCrossFade(chara, addChara, moveId, sec, useEmote); // 移動してクロスフェードアウト
          charaMgr_.setFace(chara, face, body);
          break;
        }
      }
      yield break;
      
    //--------------------------------
    // アイテム表示
    //--------------------------------
    case StoryScript.Command.ITEM:
      isCommand_[(int)StoryScript.Command.ITEM] = true;
      {
        // An unknown command reaches the default case and only leaves the ITEM flag for
        // setEndScript to clear.
        int itemNo      = thisLine.getInt(0);
        int cmd        = thisLine.getInt(1);
        int posId      = thisLine.getInt(2);
        float sec       = thisLine.getSec(3);
        int distance   = thisLine.getInt(4);
        int amount     = thisLine.getInt(5);
        int one_amount = thisLine.getInt(6);
        string speedTable = thisLine.getStr(7);
        if(string.Empty != speedTable && speedTable_.ContainsKey(speedTable))
        {
          sec = thisLine.ChangeSec(speedTable_[speedTable]);
        }
        switch ((StoryItemMgr.CMD)cmd)
        {
        case StoryItemMgr.CMD.OFF:
          itemMgr_.set(itemNo);       // 非表示
          break;
        case StoryItemMgr.CMD.ON:
          itemMgr_.set(itemNo, posId);    // 表示
          break;
        case StoryItemMgr.CMD.MOVE:
          itemMgr_.setMove(itemNo, one_amount, sec);
          break;
        case StoryItemMgr.CMD.MOVE_FADE_IN:
          itemMgr_.setMoveFadeIn(itemNo, posId, one_amount, sec);// 移動して表示
          break;
        case StoryItemMgr.CMD.MOVE_FADE_OUT:
          itemMgr_.setMoveFadeOut(itemNo, one_amount, sec); // 移動して非表示
          break;
        case StoryItemMgr.CMD.FADE_IN:
          itemMgr_.setFadeIn(itemNo, posId, sec);     // フェードイン_
          break;
        case StoryItemMgr.CMD.FADE_OUT:
          itemMgr_.setFadeOut(itemNo, sec);       // フェードアウト
          break;
        case StoryItemMgr.CMD.CROSS_FADE:
          itemMgr_.setCrossFade(itemNo, amount, sec); // クロスフェードアウト
          break;
        case StoryItemMgr.CMD.SWING_X:
          itemMgr_.setSwingX(itemNo, distance, sec);      // 揺らす（横）
          break;
        case StoryItemMgr.CMD.SWING_Y:
          itemMgr_.setSwingY(itemNo, distance, sec);      // 揺らす（縦）
          break;
        case StoryItemMgr.CMD.SWING_STOP:
          itemMgr_.setSwingStop(itemNo);  // 揺れを止める
          break;
        case StoryItemMgr.CMD.JUMP:
          itemMgr_.setJump(itemNo, distance, sec);        // ジャンプ
          break;
        case StoryItemMgr.CMD.SWING_RAND:
          itemMgr_.setSwingRand(itemNo, distance);      // 独特な震動
          break;
        case StoryItemMgr.CMD.MOVE_CROSS_FADE:
          itemMgr_.setMoveCrossFade(itemNo, amount, one_amount, sec); // 移動してクロスフェードアウト
          break;
        default:
          break;
        }
      }
      yield break;
      
    //--------------------------------
    // 特殊演出表示
    //--------------------------------
    case StoryScript.Command.SWF:
      isCommand_[(int)StoryScript.Command.SWF] = true;
      {
        int file      = thisLine.getInt(0);
        int batchType = thisLine.getInt(1);
        
        // While skipping, a PLAY only starts effects for which checkLoop is true; STOP is always
        // honoured.
        if (isScenarioSkip_)
        {
          // シナリオスキップモードの場合、ループがない場合は再生しない
          switch ((StorySwf.CMD)batchType)
          {
          case StorySwf.CMD.PLAY:
            if(swf_.checkLoop(file))
            {
              swf_.playSwf(file);        // 再生
            }
            break;
          case StorySwf.CMD.STOP:
            swf_.stopSwf(file);        // 停止
            break;
          }
        }
        else
        {
          switch ((StorySwf.CMD)batchType)
          {
          case StorySwf.CMD.PLAY:
            swf_.playSwf(file);        // 再生
            break;
          case StorySwf.CMD.STOP:
            swf_.stopSwf(file);        // 停止
            break;
          }
        }
      }
      yield break;
    }
  }

  /// <summary>
  /// Ticks every helper once per frame in a fixed order, then handles text follow-ups: a text-skip
  /// click completes the running text, a voice stops once the text has finished and the sound has
  /// ended, and a talk animation stops once the text has finished.
  /// </summary>
  private void updateScript()
  {
    bg_.update(); // 背景
    effect_.update(); // ジングル

    storySound_.update(); // サウンド
    
    //--------------------------------
    // 画像関係
    //--------------------------------
    charaMgr_.update(); // キャラ
    itemMgr_.update(); // アイテム
    swf_.update(); // 特殊演出
    
    //--------------------------------
    // UI
    //--------------------------------
    uiWindow_.update(); // テキスト
    uiSelect_.update(); // 選択肢表示

    // テキスト
    if (false == uiWindow_.checkEnd() && isClickTextSkip_)
    {
      // A text-skip click that arrives after the text ended stays set until clearClick drops it at
      // the end of the frame.
      isClickTextSkip_ = false;
      uiWindow_.setTextSkip();
    }

    if (true == isPlayVoice_ && true == uiWindow_.checkEnd() && (!storySound_.isPlayingVoice()))
    {
      stopVoice();
    }

    if (true == isPlayTalk_ && true == uiWindow_.checkEnd())
    {
      stopTalk();
    }
  }

  /// <summary>
  /// Clears the flag of each command whose helper reports completion. BG, EFFECT, BATCH and SELECT
  /// also set isScriptTouch_, so once everything is done the loop continues without a tap; instant
  /// commands are cleared on their first check.
  /// </summary>
  private void setEndScript()
  {
    StoryScript thisLine = scriptData_[nowLine_];
    // 終了したコマンドを適切に修正
    for (int i = 0; i < isCommand_.Length; ++i)
    {
      if (!isCommand_[i])
        continue;

      switch ((StoryScript.Command)i)
      {
      //--------------------------------
      // テキスト表示
      //--------------------------------
      case StoryScript.Command.TEXT:
        if (uiWindow_.checkEnd())
        {
          isCommand_[i] = false;
          textSkipObj_.SetActive(false);
        }
        break;

      //--------------------------------
      // 背景
      case StoryScript.Command.BG:
        if (bg_.checkEnd())
        {
          isCommand_[i] = false;
          isScriptTouch_ = true; // 次に進めてOK
        }
        break;

      //--------------------------------
      // ジングル
      //--------------------------------
      case StoryScript.Command.EFFECT:
        if (effect_.checkEnd())
        {
          isCommand_[i] = false;
          isScriptTouch_ = true; // 次に進めてOK
        }
        break;

      //--------------------------------
      // GOTO
      //--------------------------------
      case StoryScript.Command.GOTO:
        isCommand_[i] = false;
        break;

      //--------------------------------
      // STOP
      //--------------------------------
      case StoryScript.Command.BATCH:
        isCommand_[i] = false;
        isScriptTouch_ = true; // 次に進めてOK
        break;

      //--------------------------------
      // BGM
      //--------------------------------
      case StoryScript.Command.BGM:
        isCommand_[i] = false;
        break;

      //--------------------------------
      // SE
      //--------------------------------
      case StoryScript.Command.SE:
        isCommand_[i] = false;
        break;

      //--------------------------------
      // 選択肢
      //--------------------------------
      case StoryScript.Command.SELECT:
        // On a choice the select ID is recorded, the jump target is set from the chosen line
        // number and the option text is logged.
        if (uiSelect_.checkEnd())
        {
          isCommand_[i] = false;
          isScriptTouch_ = true; // 次に進める
          resultSelectId_.Add(uiSelect_.getSelectId());
          nextLine_ = getLine(uiSelect_.getSelectLine());

          // 選択肢はログに残す
          backLogList_.Add(new BackLogOne(false, base.name, uiSelect_.getSelectText(), string.Empty));
        }
        break;

      //--------------------------------
      // キャラ表示
      //--------------------------------
      case StoryScript.Command.CHARA:
        if (charaMgr_.checkEnd())
        {
          isCommand_[i] = false;
        }
        break;

      //--------------------------------
      // アイテム表示
      //--------------------------------
      case StoryScript.Command.ITEM:
        if (itemMgr_.checkEnd())
        {
          isCommand_[i] = false;
        }
        break;

      //--------------------------------
      // 特殊演出
      //--------------------------------
      case StoryScript.Command.SWF:
        if (swf_.checkEnd())
        {
          isCommand_[i] = false;
        }
        break;
      }
    }
  }

  /// <summary>
  /// Applies meta replacements until no label remains: each pass scans metaData_ in order, replaces
  /// every occurrence of the first label found and rescans from the start, so a replacement may
  /// itself contain labels. The user-name placeholder is replaced last, and empty text is returned
  /// unchanged.
  /// </summary>
  public string replaceMetaText(string text)
  {
    if (text == string.Empty)
    {
      return text;
    }
    string newText = text.Substring(0, text.Length);
    while (true)
    {
      bool isLoop = true;
      for (int scriptMeta = 0; scriptMeta < metaData_.Count; ++scriptMeta)
      {
        if (0 <= newText.IndexOf(metaData_[scriptMeta].label))
        {
          newText = newText.Replace(metaData_[scriptMeta].label, metaData_[scriptMeta].meta);
          isLoop = false;
          break;
        }
      }
      if (isLoop)
      {
        break;
      }
    }
    // ユーザー名置き換え
    newText = newText.Replace(mUtility_.replace_user_name, heroine_name_);

    return newText;
  }

  /// <summary>
  /// Drops every pending click; called after each line advance and at the end of every frame.
  /// </summary>
  private void clearClick()
  {
    isClickNext_       = false;
    isClickLog_        = false;
    isClickSkip_       = false;
    isClickAutoText_   = false;
    isClickTextSkip_   = false;
    isClickUIHide_     = false;
  }

  /// <summary>
  /// バックログ☆
  /// </summary>
  class BackLogOne
  {
    /// <summary>
    /// Backlog entry: isLarge selects the two-line layout, text holds lines separated by '|', and
    /// an empty voice_id means the row shows no replay button.
    /// </summary>
    public BackLogOne(bool _isLarge, string _name, string _text, string _voice_id)
    {
      isLarge = _isLarge;
      name = _name;
      text = _text;
      voice_id = _voice_id;
    }
    public bool isLarge { get; private set; }
    public string name { get; private set; }
    public string text { get; private set; }
    public string voice_id { get; private set; }
  }

  class ReserveWindowSwing
  {
    /// <summary>
    /// Holds the distance and seconds of a reserved window swing until SetNewScript applies it to
    /// the next text window.
    /// </summary>
    public ReserveWindowSwing(float _distance, float _sec)
    {
      distance = _distance;
      sec = _sec;
    }
    public float distance { get; private set; }
    public float sec { get; private set; }
  }
}
}
