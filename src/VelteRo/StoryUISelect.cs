/*
 * Shows story choices as buttons under a scroll view and reports which one the player confirms.
 * set copies the choice data and builds one prefab instance per choice. Button clicks only record
 * an index. update, called every frame, turns a first click into a highlight and a second click on
 * the same choice into confirmation. Once checkEnd returns true, the getSelect methods return the
 * confirmed choice's data.
 */
using System.Collections.Generic;

namespace VelteRo
{
// +----------------------------------------------------------------------------
// StoryUISelect
// ストーリー　選択肢
// +----------------------------------------------------------------------------
public class StoryUISelect {

  public enum PARAM {
    TEXT1,
    TEXT2,
    TEXT3,
    ID1,
    ID2,
    ID3,
    LINE1,
    LINE2,
    LINE3,
  }

  private bool  isAct_        = false;
  private bool  isClickSelect_ = false;
  /// <summary>
  /// preIndex_ is the highlighted choice and nowIndex_ the click update has not yet handled; -1
  /// means none. update puts nowIndex_ back to -1 after a first click, so the getters return data
  /// only after confirmation.
  /// </summary>
  private int   preIndex_     = -1;
  private int   nowIndex_     = -1;

  private UnityEngine.GameObject mainOobj_ = null;
  private UnityEngine.GameObject selectPrefabObj_    = null;// テキスト描写コントロールUIウィンドウPrefab
  private UnityEngine.GameObject scrollContentObj_   = null;// スクロールビュー内のコンテントオブジェクト
  private List<UnityEngine.GameObject> selectListObj_       = new List<UnityEngine.GameObject>();// 選択肢のオブジェクトリスト
  private List<UnityEngine.GameObject> selectListNormalObj_ = new List<UnityEngine.GameObject>();// 選択肢の普段オブジェクトリスト
  private List<UnityEngine.GameObject> selectListPushObj_   = new List<UnityEngine.GameObject>();// 選択肢の押したオブジェクトリスト

  private class StoryUISelectData
  {
    public string text_;
    public int    id_;
    public int    line_;
    public StoryUISelectData(string text, int id, int line) {
      // Substring over the full length keeps the whole text; a null text throws here.
      text_ = text.Substring(0, text.Length);
      id_   = id;
      line_ = line;
    }
  }
  private List<StoryUISelectData> selectListData_ = new List<StoryUISelectData>();

  public StoryUISelect() {
  }

  // 初期設定
  public void init( UnityEngine.GameObject obj1, UnityEngine.GameObject obj2 ) {
    mainOobj_    = obj1;
    selectPrefabObj_   = obj2;
    // Choice buttons are parented to the child at this path, so the main object must contain it.
    scrollContentObj_  = obj1.transform.Find("Scroll/ScrollContent").gameObject;

    mainOobj_.SetActive(false);

    isAct_        = false;
    isClickSelect_ = false;
    preIndex_     = -1;
    nowIndex_     = -1;
  }

  // 設定
  public void set( List<string> text, List<int> id, List<int> line ) {
    isAct_        = true;
    isClickSelect_ = false;
    preIndex_     = -1;
    nowIndex_     = -1;
    mainOobj_.SetActive(true);

    // 選択肢データクリア
    selectListData_.Clear();
    // The count comes from id, so text and line need at least as many entries or indexing throws.
    for( int i = 0; i < id.Count; ++i) {
      selectListData_.Add( new StoryUISelectData( text[i], id[i], line[i] ) );
    }

    //リスト整理
    Util.DestroyGameObjects( selectListObj_ );
    // The background lists are rebuilt below, so update can index them in step with the new
    // buttons.
    selectListNormalObj_.Clear();
    selectListPushObj_.Clear();

    for( int i = 0; i < selectListData_.Count; ++i)
    {
      UnityEngine.GameObject obj = Util.InstantiateGameObject(selectPrefabObj_);
      obj.transform.SetParent( scrollContentObj_.transform );
      obj.transform.localScale = new UnityEngine.Vector3(1.0f,1.0f,1.0f);
      obj.transform.name = selectPrefabObj_.name + i.ToString();

      // Copying i gives each listener its own value; capturing i itself would make every button
      // report the loop's final value.
      int index = i;
      obj.transform.Find("Button").GetComponent<UnityEngine.UI.Button>().onClick.AddListener(()=>{ onClickSelect(index); });
      obj.transform.Find("Button/Text").GetComponent<UnityEngine.UI.Text>().text = selectListData_[i].text_;
      obj.transform.Find ("Button/BgPush").gameObject.SetActive (false);

      selectListObj_.Add( obj );
      selectListNormalObj_.Add( obj.transform.Find ("Button/BgNormal").gameObject );
      selectListPushObj_.Add( obj.transform.Find ("Button/BgPush").gameObject );
    }
  }

  public void Release() {
    Util.DestroyGameObjects( selectListObj_ );
    isAct_ = false;
    if (null != mainOobj_) {
      mainOobj_.SetActive(false);
    }
  }

  public void setHide() {
    mainOobj_.SetActive(false);
  }

  public void setShow() {
    mainOobj_.SetActive(true);
  }

  public void update() {
    if (! isAct_) {
      return;
    }

    if (isClickSelect_) {
      isClickSelect_ = false;
      // A second click on the highlighted choice confirms it, and Release leaves nowIndex_ set so
      // the getters return that choice. Example: clicks on 1 then 1 confirm choice 1; clicks on 1
      // then 2 move the highlight to 2.
      if (preIndex_ == nowIndex_) {
        Release();
      }
      else {
        preIndex_ = nowIndex_;
        nowIndex_ = -1;

        // ボタンの表示切替
        for( int i = 0; i < selectListObj_.Count; i++) {
          // Only the highlighted choice shows its pushed background; all others show the normal
          // one.
          selectListNormalObj_[i].SetActive( i != preIndex_ );
          selectListPushObj_[i].SetActive( i == preIndex_ );
        }
      }
    }
  }

  public bool checkEnd() {
    return ! isAct_;
  }

  public string getSelectText() {
    if (0 <= nowIndex_) {
      return selectListData_[nowIndex_].text_;
    }
    return string.Empty;
  }

  public int getSelectId() {
    if (0 <= nowIndex_) {
      return selectListData_[nowIndex_].id_;
    }
    return -1;
  }

  public int getSelectLine() {
    if (0 <= nowIndex_) {
      return selectListData_[nowIndex_].line_;
    }
    return -1;
  }

  public void onClickSelect(int index) {
    // Only records the click for the next update; a second click before then replaces the index.
    isClickSelect_ = true;
    nowIndex_  = index;
  }
}
}
