/*
 * Drives the story message window. It types out a line of text unit by unit, picks a normal talk
 * layout or a monologue layout, offers an optional voice button and can shake the window sideways.
 * setWindow starts a line. update, called every frame, advances the nested StoryWindowTextCtl,
 * redraws the text and runs the swing until both are idle, and then checkEnd turns true. Clicks
 * only raise flags that checkNext and checkPlayVoice each hand out once. Layout rows come from a
 * CSV loaded in init, so init must run before setWindow.
 */
using System.Collections.Generic;

namespace VelteRo
{
// +----------------------------------------------------------------------------
// StoryUIWindow
// ストーリー　ウィンドウ
// +----------------------------------------------------------------------------
public class StoryUIWindow {

  public enum PARAM {
    TEXT     = 0,
    TYPE     = 1,
    NONE     = 2,
    SPEED    = 3,
    NAME     = 4,
    CHARA    = 5,
    VOICE_CHARA = 6,
    VOICE    = 7,
    DONT_STOP = 8,
    SPEED_TABLE = 9,
    ADD_TALK_CHARA = 10,
  }
  private bool isAct_ = false;
  private bool isClickPlayVoice_ = false;
  private bool isClickNext_      = false;
  private string playVoiceId_ = string.Empty;
  private int playVoiceChara_ = -1;
  private List<int> talk_chara_ids_ = new List<int>();
  private int windowType_ = 0;
  private UnityEngine.GameObject mainObj_ = null;
  private UnityEngine.RectTransform mainRect_ = null;
  private UIOHelper uio_normal_ = null;
  private UIOHelper uio_monologue_ = null;
  private bool isTextEnd_ = false;
  StoryWindowTextCtl textCtl_ = new StoryWindowTextCtl();
  private List<StoryUIWindowInfo> infoData_ = new List<StoryUIWindowInfo>();
  StoryEffect.StoryEffectSwingCtl swingWindowCtl_ = new StoryEffect.StoryEffectSwingCtl();

  public StoryUIWindow() {
  }

  // 初期設定
  public void init( UnityEngine.GameObject mainObj, UIOHelper uio_normal, UIOHelper uio_monologue ) {

    mainObj_ = mainObj;
    mainObj_.SetActive( true );
    mainRect_ = mainObj.GetComponent< UnityEngine.RectTransform >();
    uio_normal_ = uio_normal;
    uio_monologue_ = uio_monologue;

    isAct_          = false;
    isClickPlayVoice_ = false;
    isClickNext_      = false;
    playVoiceId_      = string.Empty;
    playVoiceChara_   = -1;
    talk_chara_ids_.Clear();
    windowType_     = 0;

    textCtl_.set();

    mainObj_.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=> {
      onClickNext();
    });

    // Rows are keyed by the CSV type column, which setWindow matches against its type argument.
    infoData_ = StoryUIWindowInfo.create();
  }

  public void setHide() {
    mainObj_.SetActive( false );
  }

  public void setShow() {
    mainObj_.SetActive( true );
  }

  public void setWindow( int type, string text, string name, float sec, string voice, int voiceChara, List<int> talk_chara_ids ) {

    // Negative types fall back to type 0. A type with no info row returns early and leaves the
    // window and its state untouched.
    if (type < 0) {
      type = 0;
    }
    StoryUIWindowInfo info_now = StoryUIWindowInfo.get(type, infoData_);
    if (info_now == null) {
      return;
    }

    setShow();
    isAct_          = true;
    isClickPlayVoice_ = false;
    isClickNext_      = false;
    playVoiceId_      = voice;
    playVoiceChara_   = voiceChara;
    // The caller's list is kept by reference and is what GetPlayVoiceAddCharas returns.
    talk_chara_ids_   = talk_chara_ids;
    windowType_     = type;
    textCtl_.set( text, info_now.text_num, sec );

    uio_normal_.ReleaseSpotArea();
    uio_monologue_.ReleaseSpotArea();

    // ウィンドウ用
    if (windowType_ == 2)
    { // 心情描写
      uio_normal_.SetActive( false );
      uio_monologue_.SetActive( true );
      uio_monologue_.SetText( "txt_mono_1", string.Empty );
      uio_monologue_.SetText( "txt_mono_2", string.Empty );
      uio_monologue_.SetText( "txt_mono_3", string.Empty );
      uio_monologue_.ChangeSpotTag( "onoff_section", 0 );
      uio_monologue_.Update();
    }
    else
    { // 通常
      uio_monologue_.SetActive( false );
      uio_normal_.SetActive( true );
      uio_normal_.SetText( "txt_font1_1", string.Empty );
      uio_normal_.SetText( "txt_font1_2", string.Empty );
      uio_normal_.SetText( "txt_font1_3", string.Empty );
      uio_normal_.SetText( "txt_font2_1", string.Empty );
      uio_normal_.SetText( "txt_font2_2", string.Empty );
      uio_normal_.ChangeSpotTag( "onoff_section", 0 );
      uio_normal_.ChangeSpotTag( "onoff_charaname", (string.Empty != name) );
      uio_normal_.SetText( "txt_charaname", name );
      uio_normal_.Update();

      // 音声再生のために、スポット動的生成＋ボタン設定
      if (string.Empty != voice)
      {
        uio_normal_.ChangeSpotTag( "voice_play", 1 );
        UIOButton uioBtn = UIHelper.CreateUIOButton(uio_normal_.CreateSpotObject( "voice_play", true ));
        // The pointer callbacks switch the voice_play tag between states 1 and 2. A click only
        // raises the flag that checkPlayVoice consumes.
        uioBtn.SetPointerFunc(()=>{ uio_normal_.ChangeSpotTag( "voice_play", 1 ); }, ()=>{ uio_normal_.ChangeSpotTag( "voice_play", 2 ); });
        uioBtn.onClick.AddListener(()=>{ onClickPlayVoice(); });
      }
      else
      {
        uio_normal_.ChangeSpotTag( "voice_play", 0 );
      }
    }
    isTextEnd_ = false;
    // Draws the first frame at once. When sec is 0 or less the controller has already ended, so
    // the full text is drawn and the controller is then reset.
    UpdateText();

    if (textCtl_.isStop) {
      textCtl_.set();
    }

    swingWindowCtl_.set();
  }

  private void UpdateText()
  {
    // Each newline-separated segment goes to the next numbered label, and labels past the last
    // segment are blanked. Example: "A\nB" in type 1 fills txt_font2_1 and txt_font2_2; in type 0
    // it also clears txt_font1_3.
    string[] txts = textCtl_.getDrawText().Split('\n');
    int cnt = 0;
    if (windowType_ == 2)
    { // 心情描写
      for( ; cnt < txts.Length; cnt++) {
        uio_monologue_.SetText( string.Format( "txt_mono_{0}", cnt + 1 ), txts[cnt] );
      }
      for( ; cnt < 3; cnt++) {
        uio_monologue_.SetText( string.Format( "txt_mono_{0}", cnt + 1 ), string.Empty );
      }
      // isTextEnd_ latches. Once the text has stopped with a nonempty script, the section marker
      // turns on and stays on until the next setWindow.
      if (! isTextEnd_)
      {
        isTextEnd_ = textCtl_.isStop && 0 < textCtl_.scriptText_.length();
        uio_monologue_.ChangeSpotTag( "onoff_section", isTextEnd_ );
      }
    }
    else
    {
      if (windowType_ == 1)
      { // ２段表示(パターン２)
        uio_normal_.ChangeSpotTag( "pattern_talk", 1 );
        for( ; cnt < txts.Length; cnt++) {
          uio_normal_.SetText( string.Format( "txt_font2_{0}", cnt + 1 ), txts[cnt] );
        }
        for( ; cnt < 2; cnt++) {
          uio_normal_.SetText( string.Format( "txt_font2_{0}", cnt + 1 ), string.Empty );
        }
      }
      else
      { // ３段表示(パターン１)
        uio_normal_.ChangeSpotTag( "pattern_talk", 0 );
        for( ; cnt < txts.Length; cnt++) {
          uio_normal_.SetText( string.Format( "txt_font1_{0}", cnt + 1 ), txts[cnt] );
        }
        for( ; cnt < 3; cnt++) {
          uio_normal_.SetText( string.Format( "txt_font1_{0}", cnt + 1 ), string.Empty );
        }
      }
      if (! isTextEnd_)
      {
        isTextEnd_ = textCtl_.isStop && 0 < textCtl_.scriptText_.length();
        uio_normal_.ChangeSpotTag( "onoff_section", isTextEnd_ );
      }
    }
  }

  // テキスト更新
  public void update() {
    if (! isAct_) {
      return;
    }

    if (textCtl_.isAct_) {
      textCtl_.update();

      // UpdateText must run before the reset below. set() empties the script, so the nonempty
      // check for the end marker would otherwise never pass.
      UpdateText();

      if (textCtl_.isStop) {
        textCtl_.set();
      }
    }

    if (swingWindowCtl_.isAct_) {
      UnityEngine.Vector2 pos = mainRect_.anchoredPosition;
      if (swingWindowCtl_.update()) {
        // While swinging, the window moves only left of the origin, by the effect's magnitude.
        // Once the swing reports finished, it snaps back to the origin.
        pos.x = swingWindowCtl_.origin - System.Math.Abs(swingWindowCtl_.effectNow_);
        mainRect_.anchoredPosition = pos;
      }
      else {
        pos.x = swingWindowCtl_.origin;
        mainRect_.anchoredPosition = pos;
      }
    }

    // The window counts as ended only when both the text and the swing are idle.
    if ((! textCtl_.isAct_) && (! swingWindowCtl_.isAct_)) {
      isAct_ = false;
    }
  }

  // ボイス再生
  public void onClickPlayVoice() {
    isClickPlayVoice_ = true;
  }

  // 次へ
  public void onClickNext() {
    isClickNext_      = true;

    // A click cancels a running swing and puts the window back at its origin. It does not finish
    // the text; setTextSkip does that.
    if (swingWindowCtl_.isAct_) {
      UnityEngine.Vector2 pos = mainRect_.anchoredPosition;
      pos.x = swingWindowCtl_.origin;
      mainRect_.anchoredPosition = pos;
      swingWindowCtl_.isAct_ = false;
    }
  }

  // ボイス
  public string getPlayVoiceId() {
    return playVoiceId_;
  }

  // ボイスキャラ
  public int getPlayVoiceChara() {
    return playVoiceChara_;
  }
  public List<int> GetPlayVoiceAddCharas()
  {
    return this.talk_chara_ids_;
  }

  // ボイス再生チェック
  public bool checkPlayVoice() {
    // Each flag is consumed on read, so one click yields true only once.
    if (isClickPlayVoice_) {
      isClickPlayVoice_ = false;
      return true;
    }
    return false;
  }

  // 次へ進めるかチェック
  public bool checkNext() {
    if (isClickNext_) {
      isClickNext_ = false;
      return true;
    }
    return false;
  }

  // テキストスキップ
  public void setTextSkip() {
    textCtl_.setSkip();
  }

  // エンドチェック
  public bool checkEnd() {
    return ! isAct_;
  }

  // 全て表示する
  public string ToTextAll() {
    return textCtl_.scriptText_.toTextAll();
  }

  // RectTransform
  public UnityEngine.RectTransform GetWindowRect() {
    return mainRect_;
  }

  // ウィンドウスィング
  public void SetSwingWindow(float distance, float sec) {
    UnityEngine.Vector2 now = mainRect_.anchoredPosition;
    // The current x becomes the swing origin, and the window becomes active again even if its text
    // has finished.
    swingWindowCtl_.set(distance, now.x, sec);
    isAct_ = true;
  }

  // +------------------------------
  // StoryWindowTextCtl
  // 文字送りクラス
  // +------------------------------
  public class StoryWindowTextCtl {
    public ScriptText scriptText_ = new ScriptText(string.Empty, -1);
    public bool isAct_ = false;
    public bool isStop = false;
    /// <summary>
    /// num_ is how many units of scriptText_ are shown. Each time effectNow_ reaches effectTarget_,
    /// one more unit is revealed.
    /// </summary>
    public int num_ = 0;
    public float effectNow_ = 0; //今のエフェクト状態
    public float effectTarget_ = 0; //最終的なエフェクト着地点
    public float effectSec_ = 0; //エフェクトする秒数
    public float effectVal_ = 0; //エフェクトする量(一定)

    public StoryWindowTextCtl() {
    }

    // 初期状態の設定
    public void set() {
      isAct_ = false;
      isStop = false;
      scriptText_ = new ScriptText(string.Empty, -1);
      num_ = 0;
      effectNow_ = 0;
      effectTarget_ = 0;
      effectSec_ = 0;
      effectVal_ = 0;
    }
    public void set( string text, int textNum, float sec ) {
      scriptText_ = new ScriptText( text, textNum );
      effectNow_ = 0;
      effectTarget_ = 1;
      effectSec_ = sec;
      effectVal_ = StoryUtil.getFpsVal( effectNow_, effectTarget_ );
      isAct_ = true;
      isStop = false;
      num_ = 0;
      // A zero or negative time shows the whole text immediately.
      if ( sec <= 0 ) {
        setEnd();
      }
    }
    // テキストの更新処理
    public void update(){
      if (!isAct_) {
        return;
      }
      if (0 < effectSec_) {
        // The step scales with frame time, so the pace is set in seconds. effectNow_ is reset to 0
        // rather than reduced, so at most one unit is revealed per frame.
        effectNow_ += effectVal_ * UnityEngine.Time.deltaTime / effectSec_;
      }else{
        effectNow_ = effectTarget_;
      }
      if (effectTarget_ <= effectNow_) {
        effectNow_ = 0.0f;
        ++num_;
        if (scriptText_.length() <= num_) {
          setEnd();
        }
      }
    }
    // 描写テキスト取得
    public string getDrawText() {
      return scriptText_.toText( num_ );
    }
    // テキスト完了
    public void setSkip() {
      // isAct_ stays true. On the next update effectNow_ is already at the target, num_ passes the
      // length, and setEnd stops the controller.
      effectNow_ = effectTarget_;
      num_ = scriptText_.length();
    }
    // テキストエンド
    public void setEnd() {
      isAct_ = false;
      isStop = true;
      num_ = scriptText_.length();
      effectNow_ = 0;
      effectTarget_ = 0;
      effectSec_ = 0;
      effectVal_ = 0;
    }
  };

  public class StoryUIWindowInfo {//ここに最大文字数とかのパラメータを記述
    public int window_id { get; private set; }
    public int text_num { get; private set;}

    private StoryUIWindowInfo() {
    }

    public static List<StoryUIWindowInfo> create() {
      // Each CSV row becomes one entry from its type and text_num columns. text_num becomes the
      // second ScriptText argument in setWindow.
      CsvLeader csv = CsvLeader.Create( Util.LoadCacheFile( FileName.storyUiWindowInfoCsv ) );
      List<StoryUIWindowInfo> ret = new List<StoryUIWindowInfo>();

      for( int i = 0; i < csv.Count(); i++) {
        StoryUIWindowInfo info = new StoryUIWindowInfo();
        info.window_id = csv.GetInt( i, "type" );
        info.text_num = csv.GetInt( i, "text_num" );
        ret.Add( info );
      }
      return ret;
    }

    public static StoryUIWindowInfo get( int window_id, List<StoryUIWindowInfo> data ) {
      // Linear search that returns the first entry with a matching id, or null when none matches.
      for( int i = 0; i < data.Count; i++) {
        if (data[i].window_id == window_id) {
          return data[i];
        }
      }
      return null;
    }
  };
}
}
