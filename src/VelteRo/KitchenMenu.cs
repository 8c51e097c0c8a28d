/*
 * Runs a kitchen menu sub-scene where the player queues food materials for cooking in one kitchen,
 * watches the queue's timers, and pays diamonds to finish an item, to cancel it or to open another
 * queue slot. Drive calls Init, which loads the UIO layouts and builds the paged material list,
 * and then runs MainStep. MainStep polls the mainButton_ value that button callbacks set, and runs
 * one coroutine step per press. Every frame, Update calls UpdateStockFood to redraw the queue.
 * Create requests are buffered in createItems_, and the CheckCreateConnect coroutine sends them in
 * batches; MainStep waits for that coroutine to finish before it returns. The public Tutorial_
 * methods reuse the same setup and drag handling without running MainStep.
 */
using jp_co_norterix_data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteRo
{
  /// <summary>
  /// Button callbacks never do any work themselves: they only store a request in mainButton_,
  /// quickExec_ or addStockExec_, together with tempIndex_. The running coroutine reads that
  /// request on its next frame and resets it, so only one request is pending at a time.
  /// </summary>
  public class KitchenMenu : SubScene
  {
    // コンストラクタ
    public KitchenMenu()
    {
    }

    // サブシーンのリセット
    private void ReleaseSubScene()
    {
      // subScenes_ holds the dialog scripts opened by DialogStep, TradeDialogStep and
      // PaymentDialogStep while they run, so this releases any dialog that is still open.
      SubScene.ReleaseSubScene( subScenes_ );
    }

    // 初期化関数
    private void Awake()
    {
      // If the root has not booted, this starts the boot and returns before any field below is
      // set, so none of the cached references exist on that path.
      if( !Root.IsRootBoot() ) {
        Root.RootBoot();
        return;
      }

      mainField_ = MainField.Get();
      masterData_ = MasterData.Get();
      materialData_ = MaterialData.Get();
      userData_ = UserData.Get();
      sound_ = Sound.Get();

      // カメラの参照
      var camera = base.transform.Find( "Camera" );
      // Adding the largest existing camera depth places both UI cameras at or after every other
      // camera in Unity's draw order, which renders higher depths later. Both UI cameras share the
      // viewport rect from Util.ScreenViewPort.
      float largestDepth = Util.LargestCameraDepth();
      Rect vp_rect = Util.ScreenViewPort();
      {
        var ui_camera = camera.Find( "UICamera" ).GetComponent<Camera>();
        ui_camera.depth += largestDepth;
        ui_camera.rect = vp_rect;
      }
      {
        var ui_effect_camera = camera.Find( "UIEffectCamera" ).GetComponent<Camera>();
        ui_effect_camera.depth += largestDepth;
        ui_effect_camera.rect = vp_rect;
      }
      var effectPosition = camera.Find( "EffectPosition" );
      // This world position is the end point of every GetFoodEffect flight, and GetFoodEffect adds
      // a small random offset to it.
      getFoodTarget_ = effectPosition.Find( "FoodEffectTarget" ).position;

      // UI描画の参照
      var uiCanvas = base.transform.Find( "UICanvas" );
      uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
      uiCanvasRect_ = uiCanvas.GetComponent<RectTransform>();
      var rectMask = uiCanvas.Find( "RectMask" );
      uio_top_layer_ = rectMask.Find( "UIO_top" ).GetComponent<RectTransform>();
      uio_statusRect_ = rectMask.Find( "Status" ).GetComponent<RectTransform>();
      uio_detail_layer_ = rectMask.Find( "UIO_detail" ).GetComponent<RectTransform>();
      uio_dialog_layer_ = rectMask.Find( "UIO_dialog" ).GetComponent<RectTransform>();
      // This rect holds the icon that follows the pointer while a material is dragged. InitMain
      // hides it, and it is shown only between InitFoodDrag and ReleaseFoodDrag.
      moveItemRect_ = rectMask.Find( "FoodDrag" ).GetComponent<RectTransform>();

      // Each GetFoodEffect object is parented under this transform.
      uiEffectLayer_ = base.transform.Find( "Effect" );

      // The list opens on the first page, unless CreateMaterialList moves it to the page of
      // userData_.tempSelectFoodMaterial.
      list_page_ = 0;
    }

    // 解放
    public override void Release()
    {
      // This stops the watcher that CheckDanceSkillFactor runs. The watcher clears the field
      // itself when it ends, so a watcher that has already finished is not stopped twice.
      if ( checkDanceSkillFactor_ != null ) {
        StopCoroutine( checkDanceSkillFactor_ );
        checkDanceSkillFactor_ = null;
      }

      // The UIO layouts are released first, then the material icons and slot clones, and then any
      // reward effects still flying.
      ReleaseUIO();
      ReleaseMaterialList();
      ReleaseGetRewardEffect();
    }

    // 更新
    public override IEnumerator Drive()
    {
      // MainStep returns only after the player closes the menu and the pending create requests
      // have been sent.
      Init();
      yield return MainStep();
    }

    // 更新関数
    private void Update()
    {
      // Init adds UpdateStockFood to this list, so from then on the queue timers and slots are
      // redrawn every frame. Before Init the list is empty and nothing runs here.
      foreach( SimpleFunc func in updateFuncs_ ) {
        func();
      }
      // This removes finished reward effects every frame, which lets the waits on
      // getFoodEffect.Count reach zero.
      UpdateGetRewardEffect();
    }

    // 初期設定
    private void Init()
    {
      // The tutorial path sets selectKitchen_ from master data instead of reading it from user
      // data.
      selectKitchen_ = userData_.selectKitchen;
      camera_ = mainField_.mainCamera;

      // LoadUIO must run first, because CreateMaterialList creates spot objects on uio_main_ and
      // clones uio_select_.
      LoadUIO();
      CreateMaterialList();

      // The per-frame refresh is registered only after the slot lists have been filled, because it
      // indexes stockObjs_ and the button lists.
      updateFuncs_.Add( UpdateStockFood );
    }

    // UIOの読込
    private bool LoadUIO()
    {
      // If the archive cannot be created, this returns false and leaves every UIO field null.
      uio_archive_ = UIOZipDataHolder.CreateCooking();
      if ( uio_archive_ == null ) {
        return false;
      }

      var archive = uio_archive_.archive;
      var textures = uio_archive_.textures;

      // サンプルプレハブ作成
      uioPrefab_ = UIOHelper.UIOPrefab();
      defaultSprite_ = Util.LoadDefaultSprite();

      {
        // メイン画面
        string fileName = "cooking_main.uio";
        // Each layout is looked up by file name in the archive and placed under its own layer, so
        // the detail and dialog layers can sit above the main screen.
        uio_main_ = UIOHelper.LoadBinary(
          fileName,
          archive[fileName],
          uiCanvasScaler_,
          uio_top_layer_,
          uioPrefab_
        );
        uio_main_.Setup( textures );
        // The time bar starts empty. The outline loops format their names with zero padding, which
        // gives txt_cond_01 to txt_cond_05 and txt00000 to txt00007.
        uio_main_.SetSpotBar( "bar_time", 0, false );
        for( int i = 1; i <= 5; ++i ) {
          uio_main_.SetTextOutline( string.Format( "txt_cond_{0:00}", i ), ConstData.COLOR_WHITE, 1, 1 );
        }
        for( int i = 0; i <= 7; ++i ) {
          uio_main_.SetTextOutline( string.Format( "txt{0:00000}", i ), ConstData.COLOR_WHITE, 1, 1 );
        }
      }
      {
        // 食材選択画面
        string fileName = "cooking_select.uio";
        // uio_select_ is loaded with the extra true argument and never set up or shown. Only its
        // clones, made per slot in CreateMaterialList, appear on screen.
        uio_select_ = UIOHelper.LoadBinary(
          fileName,
          archive[fileName],
          uiCanvasScaler_,
          uio_top_layer_,
          uioPrefab_,
          true
        );
        uio_select_.SetActive( false );
        // 食材詳細
        fileName = "cooking_detail.uio";
        uio_detail_ = UIOHelper.LoadBinary(
          fileName,
          archive[fileName],
          uiCanvasScaler_,
          uio_detail_layer_,
          uioPrefab_
        );
        uio_detail_.Setup( textures );
        uio_detail_.SetActive( false );
      }
      {
        // 各種確認
        string fileName = "cooking_dialog.uio";
        uio_dialog_ = UIOHelper.LoadBinary(
          fileName,
          archive[fileName],
          uiCanvasScaler_,
          uio_dialog_layer_,
          uioPrefab_
        );
        uio_dialog_.Setup( textures );
        uio_dialog_.SetActive( false );
      }
      {
        // ステータス
        statusWindow_ = new StatusWindow( uio_statusRect_, uiCanvasScaler_ );
        // The plus buttons only store a request; MainStep handles ADD_MONEY and ADD_DIA by sending
        // pending creates and then opening the trade or payment dialog.
        statusWindow_.SetButtonFunc(
          StatusWindow.ButtonNo.MONEY_PLUS,
          () => {
            mainButton_ = MainButton.ADD_MONEY;
          } );
        statusWindow_.SetButtonFunc(
          StatusWindow.ButtonNo.DIA_PLUS,
          () => {
            mainButton_ = MainButton.ADD_DIA;
          } );
        statusWindow_.Update();
      }
      return true;
    }

    // UIOの解放
    private void ReleaseUIO()
    {
      UIOHelper.Release( ref uio_main_ );
      UIOHelper.Release( ref uio_select_ );
      UIOHelper.Release( ref uio_detail_ );
      UIOHelper.Release( ref uio_dialog_ );
      // The status window is released separately because it is not a UIOHelper.
      if ( statusWindow_ != null ) {
        statusWindow_.Release();
        statusWindow_ = null;
      }
    }

    /// <summary>
    /// Builds itemIDs_ for the selected kitchen, sorted by unlock level and then by id. The list
    /// keeps every unlocked material plus the first locked one. For example, at player level 10
    /// with materials at levels 5, 8, 12 and 15, it keeps 5, 8 and 12. The method then creates the
    /// queue slots, the paging button and the first page.
    /// </summary>
    private void CreateMaterialList()
    {
      // ソートする
      int user_lv = userData_.playerLv;
      // The dictionary is copied into a list so it can be sorted with LINQ.
      List<KeyValuePair<int, MFoodMaterial.One>> itemMap = new List<KeyValuePair<int, MFoodMaterial.One>>( masterData_.mFoodMaterial.dict );
      // 制限レベルの昇順
      // レベル制限が同じで食材IDが若い順
      var items = itemMap.OrderBy( n => n.Value.limit_lv ).ThenBy( n => n.Value.food_material_id );
      // Because the items are sorted by ascending limit_lv, the one locked entry that is kept is
      // the locked material with the lowest level requirement.
      bool isFirstLock = false;
      foreach ( var item in items ) {
        MFoodMaterial.One one = item.Value;
        // キッチン一致
        if ( !one.kitchen_ids.Contains( selectKitchen_ ) ) {
          continue;
        }
        if ( user_lv < one.limit_lv ) {
          // ロックは一つだけ
          if ( isFirstLock ) {
            continue;
          }
          isFirstLock = true;
        }
        // リストに追加
        itemIDs_.Add( one.food_material_id );
        // Each icon loaded here is released once per id in ReleaseMaterialList.
        itemTextrues_.Add( one.food_material_id, materialData_.GetFoodBeforeIcon( one.food_material_id ) );
      }

      // 調理ボタン
      quickButton_ = uio_main_.CreateSpotObject( "bt_makefood1", true );
      // ボタン設定
      {
        // tempIndex_ 0 points at the first unfinished cook item, which is the one cooking now, so
        // this button asks MainStep to speed up the current item.
        Button button = UIHelper.CreateButton( quickButton_ );
        button.onClick.AddListener( () => {
          tempIndex_ = 0;
          mainButton_ = MainButton.QUICK;
        } );
      }

      // maxStockNow_ is the number of queue slots the kitchen has open. UpdateStockFood uses it to
      // choose between an open slot, the expansion button and a hidden slot.
      maxStockNow_ = userData_.KitchenStock( selectKitchen_ );
      // キッチンの食材詳細
      for( int i = 1; i <= 8; ++i ) {
        // シーン作成タイミングが違うので強制動的に呼ぶ
        GameObject uioObj = uio_main_.CreateSpotObject( "makefood" + i, true );
        RectTransform uioLayer = uioObj.GetComponent<RectTransform>();
        // The eight spots makefood1 to makefood8 each receive a clone of uio_select_.
        // SetStockButton registers that clone's buttons with the 1-based slot number, so
        // stockObjs_, stockButtons_, quickButtons_ and cancelButtons_ all line up at position i-1.
        var uio = uio_select_.Clone( uiCanvasScaler_, uioLayer, uioPrefab_ );
        uio.Setup( uio_archive_.textures );
        SetStockButton( uio, i );
        stockObjs_.Add( uio );
      }
      // 食材一覧のページ数
      list_page_max_ = ( itemIDs_.Count - 1 ) / 5;
      // The spot_page tag receives the page count, which is list_page_max_ + 1.
      uio_main_.ChangeSpotTag( "spot_page", list_page_max_ + 1, 0, true );
      // ボタン作成
      if ( 0 < list_page_max_ ) {
        var pageNextButtonObj = uio_main_.CreateSpotObject( "bt_goleft", true );
        var pageNextButton = UIHelper.CreateUIOButton( pageNextButtonObj );
        // 押下状態
        pageNextButton.SetPointerFunc( () => {
          uio_main_.ChangeSpotTag( "bt_goleft", 0, 0, true );
        }, () => {
          uio_main_.ChangeSpotTag( "bt_goleft", 1, 0, true );
        } );
        // ボタンの動作
        pageNextButton.onClick.AddListener( () => {
          mainButton_ = MainButton.PAGE_NEXT;
        } );
        uio_main_.ChangeSpotTag( "bt_goleft", 0, 0, true );
      }
      else {
        uio_main_.ChangeSpotTag( "bt_goleft", 2, 0, true );
      }

      // 最優先の食材
      if ( 0 < userData_.tempSelectFoodMaterial ) {
        for ( int i = 0; i < itemIDs_.Count; ++i )  {
          if ( itemIDs_[i] == userData_.tempSelectFoodMaterial ) {
            list_page_ = i / 5;
            break;
          }
        }
        // 一回使ったら消去
        userData_.tempSelectFoodMaterial = 0;
      }

      // 食材一覧の詳細設定
      SetMaterialPage();
      // 食材情報更新
      UpdateStockFood();
    }

    // 食材一覧の解放
    private void ReleaseMaterialList()
    {
      // Each id's icon is released with a count of 1, which matches the single GetFoodBeforeIcon
      // call per id in CreateMaterialList.
      foreach ( int id in itemIDs_ ) {
        materialData_.ReleaseFoodBeforeIcon( id, 1 );
      }
      itemIDs_.Clear();
      itemTextrues_.Clear();
      UIOHelper.Release( stockObjs_ );
      // The material buttons are destroyed here as well, because SetMaterialPage creates them
      // outside the slot clones.
      ReleaseMaterialButton();
    }

    // 制作スペースのボタン設定
    private void SetStockButton( UIOHelper uio, int index )
    {
      {
        // お金で製作ボタン
        var moneyButtonObj = uio.CreateSpotObject( "bt_buydia", true );
        // The expansion button stores no index: UpdateStockFood shows it only on the slot numbered
        // maxStockNow_, so there is only ever one to press.
        var moneyButton = UIHelper.CreateButton( moneyButtonObj );
        moneyButton.onClick.AddListener( () => {
          mainButton_ = MainButton.ADD_STOCK;
        } );
        stockButtons_.Add( moneyButtonObj );
      }
      {
        // 優先調理ボタン
        var quickButtonObj = uio.CreateSpotObject( "pattern_button", true );
        var quickButton = UIHelper.CreateButton( quickButtonObj );
        quickButton.onClick.AddListener( () => {
          // index is the slot's 1-based number, and MainStep reads it as a position among the
          // unfinished cook items. Position 0, the item cooking now, belongs to quickButton_
          // instead.
          tempIndex_ = index;
          mainButton_ = MainButton.QUICK;
        } );
        quickButtons_.Add( quickButtonObj );
      }
      {
        // 調理キャンセルボタン
        var cancelButtonObj = uio.CreateSpotObject( "btn_cancel", true );
        var cancelButton = UIHelper.CreateButton( cancelButtonObj );
        cancelButton.onClick.AddListener( () => {
          tempIndex_ = index;
          mainButton_ = MainButton.CANCEL;
        } );
        cancelButtons_.Add( cancelButtonObj );
      }
    }

    // メイン処理
    private IEnumerator MainStep()
    {
      InitMain();
      // The skill state is sampled once here. When a later frame sees that the dance skill has
      // ended, any pending create requests are sent once, before buttons are handled.
      bool isSkillEffect = userData_.IsEffectedSkillDance();
      while ( true ) {
        if ( isSkillEffect && !userData_.IsEffectedSkillDance() ) {
          isSkillEffect = false;
          if ( 0 < createItems_.Count ) {
            yield return CreateConnect();
          }
        }

        // Each handled request is reset to NONE only after its step has finished. A press made
        // while a step is running overwrites mainButton_ and is then discarded by that reset.
        if ( mainButton_ != MainButton.NONE ) {
          if ( mainButton_ == MainButton.CLOSE ) {
            sound_.PlaySe( Sound.SeID.CANCEL );
            break;
          }
          else if( mainButton_ == MainButton.PAGE_NEXT ) {
            sound_.PlaySe( Sound.SeID.LIST_MOVE );
            // The page wraps around. With list_page_max_ 2, pressing moves from page 0 to 1, then
            // to 2, then back to 0.
            list_page_ = ( list_page_ + 1 ) % ( list_page_max_ + 1 );
            SetMaterialPage();
          }
          else if( mainButton_ == MainButton.FOOD ) {
            // For FOOD, tempIndex_ is the absolute index into itemIDs_ set by
            // CreateMaterialTrigger, not the button position on the page.
            selectIndex_ = tempIndex_;
            selectFoodMaterial_ = itemIDs_[selectIndex_];
            yield return FoodDrag();
          }
          else if ( mainButton_ == MainButton.QUICK ) {
            // 有効なリストを作る
            List<KeyValuePair<int, CookItem>> cookItemList = new List<KeyValuePair<int, CookItem>>();
            // This collects (raw index, item) pairs for the unfinished items only, so the slot
            // position in tempIndex_ can be turned back into a raw index. For example, with
            // [finished, A, B] and tempIndex_ 1, B is chosen and selectIndex_ becomes 2.
            if ( userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
              List<CookItem> tmpCookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
              for ( int i = 0; i < tmpCookItemList.Count; ++i ) {
                CookItem item = tmpCookItemList[i];
                if ( item.finished ) {
                  continue;
                }
                cookItemList.Add( new KeyValuePair<int, CookItem>( i, item ) );
              }
            }
            // 0 番目が現在調理中なので処理を分ける
            if ( tempIndex_ < cookItemList.Count ) {
              selectIndex_ = cookItemList[tempIndex_].Key;
              yield return QuickStep();
            }
          }
          else if ( mainButton_ == MainButton.CANCEL ) {
            // 有効なリストを作る
            List<KeyValuePair<int, CookItem>> cookItemList = new List<KeyValuePair<int, CookItem>>();
            // The position is mapped to a raw index the same way as for QUICK. CancelConnect
            // receives that raw index as the slot to cancel.
            if ( userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
              List<CookItem> tmpCookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
              for ( int i = 0; i < tmpCookItemList.Count; ++i ) {
                CookItem item = tmpCookItemList[i];
                if ( item.finished ) {
                  continue;
                }
                cookItemList.Add( new KeyValuePair<int, CookItem>( i, item ) );
              }
            }
            // 0 番目が現在調理中なので処理を分ける
            if ( tempIndex_ < cookItemList.Count ) {
              selectIndex_ = cookItemList[tempIndex_].Key;
              yield return CancelConnect( selectIndex_ );
            }
          }
          else if ( mainButton_ == MainButton.ADD_STOCK ) {
            yield return AddStockStep();
          }
          else if ( mainButton_ == MainButton.ADD_MONEY ) {
            // Pending create requests are sent before the trade dialog opens, and the same happens
            // before the payment dialog below.
            if ( 0 < createItems_.Count ) {
              yield return CreateConnect();
            }
            yield return TradeDialogStep();
          }
          else if ( mainButton_ == MainButton.ADD_DIA ) {
            if ( 0 < createItems_.Count ) {
              yield return CreateConnect();
            }
            yield return PaymentDialogStep();
          }
          mainButton_ = MainButton.NONE;
        }
        yield return null;
      }
      // Clearing connectLoop_ makes CheckCreateConnect leave its loop, send any remaining creates
      // and set connectEnd_. Until then, this keeps MainStep from returning.
      connectLoop_ = false;
      while ( !connectEnd_ ) {
        yield return null;
      }
    }

    // 画面設定
    private void InitMain()
    {
      moveItemRect_.gameObject.SetActive( false );
      {
        // The existing triggers are cleared before one click entry is added, so tapping the
        // backdrop closes the menu and no earlier entries remain.
        var back = base.transform.Find( "UICanvas/RectMask/Back" ).GetComponent<EventTrigger>();
        back.triggers.Clear();
        {
          EventTrigger.Entry tapDown = new EventTrigger.Entry();
          tapDown.eventID = EventTriggerType.PointerClick;
          tapDown.callback.AddListener( ( eventData ) => {
            mainButton_ = MainButton.CLOSE;
          } );
          back.triggers.Add( tapDown );
        }
      }
      // 在庫チェック
      StartCoroutine( CheckCreateConnect() );
      // Any press made during setup is dropped before the loop starts.
      mainButton_ = MainButton.NONE;
    }

    // 料理一覧設定
    private void SetMaterialPage()
    {
      // 食材ボタン設定
      ReleaseMaterialButton();
      // 料理の型を設定
      int index = list_page_ * 5;
      int index_max = Util.SmallOf( index + 5, itemIDs_.Count );
      int foodNum = index_max - index;
      int buttonNum = 1;
      int user_lv = userData_.playerLv;
      uio_main_.ChangeSpotTag( "pattern_block_1", foodNum - 1, 0, true );
      for ( int i = index; i < index_max; ++i ) {
        int food_id = itemIDs_[i];
        // buttonNum is the 1-based position on the page, and it chooses the spot names, such as
        // dthumb_materia1 and cond_onoff_01.
        MFoodMaterial.One one = masterData_.mFoodMaterial.Get( food_id );

        // 画像設定
        uio_main_.SetTexture( "dthumb_materia" + buttonNum, itemTextrues_[food_id] );
        // 所持数
        uio_main_.SetNumber( "num_need_" + buttonNum, userData_.HaveFoodMaterialNum( food_id ) );
        // 開放しているか
        if ( one.limit_lv <= user_lv ) {
          // Only unlocked materials get a click trigger, which stores the absolute index i. A
          // locked entry shows tag 1 and its unlock level text, and it cannot start a drag.
          uio_main_.ChangeSpotTag( string.Format( "cond_onoff_{0:00}", buttonNum ), 0, 0, true );
          {
            // 食材ボタン設定
            GameObject materialObj = uio_main_.CreateSpotObject( "bt_thumb_food" + buttonNum, false );
            EventTrigger trigger = UIHelper.CreateEventTrigger( materialObj );
            CreateMaterialTrigger( trigger, i );
            materialButtonObjs_.Add( materialObj );
          }
        }
        else {
          uio_main_.ChangeSpotTag( string.Format( "cond_onoff_{0:00}", buttonNum ), 1, 0, true );
          uio_main_.SetText( string.Format( "txt_cond_{0:00}", buttonNum ), string.Format( "Lv.{0}で解放", one.limit_lv ) ) ;
        }
        buttonNum++;
      }
      // Positions left empty on a short last page have their cond_onoff tag reset to 0.
      for ( int i = buttonNum; i <= 5; ++i ) {
        uio_main_.ChangeSpotTag( string.Format( "cond_onoff_{0:00}", i ), 0, 0, true );
      }

      // ページ数はplaceHolderのスポット切り替え
      if ( list_page_max_ == 0 ) {
        for ( int i = 1; i <= 6; ++i ) {
          uio_main_.ChangeSpotTag( string.Format( "pattern_page_{0:00}", i ), 2, 0, true );
        }
      }
      else {
        for ( int i = 1; i <= 6; ++i ) {
          if ( list_page_max_ + 1 < i ) {
            uio_main_.ChangeSpotTag( string.Format( "pattern_page_{0:00}", i ), 2, 0, true );
          }
          else if ( i == list_page_ + 1 ) {
            uio_main_.ChangeSpotTag( string.Format( "pattern_page_{0:00}", i ), 1, 0, true );
          }
          else {
            uio_main_.ChangeSpotTag( string.Format( "pattern_page_{0:00}", i ), 0, 0, true );
          }
        }
      }

      // スキル設定
      UpdateSkillFactor();
      // 最速調理の時間チェック
      if ( userData_.IsEffectedSkillDance() ) {
        // While the dance skill is active, a watcher is started that redraws the skill labels once
        // the effect ends.
        checkDanceSkillFactor_ = CheckDanceSkillFactor();
        StartCoroutine( checkDanceSkillFactor_ );
      }
    }

    // スキル設定
    private void UpdateSkillFactor()
    {
      var uio = uio_main_;

      // スキルが発動していない
      if ( !userData_.IsEffectedSkillDance() ) {
        for ( int i = 1; i <= 5; ++i ) {
          uio.ChangeSpotTag( string.Format( "ctl_number_{0}", i ), 0, 0, true );
          uio.ChangeSpotTag( string.Format( "short_onoff_{0}", i ), 0, 0, true );
        }
        return;
      }

      // Each entry is the number spot for one page position, and numberStrs[buttonNum - 1] selects
      // it.
      string[] numberStrs = new string[] {
        "num_short_1",
        "num_short_2",
        "num00000",
        "num00001",
        "num00002"
      };

      // The same page range as in SetMaterialPage is used here, so buttonNum matches the material
      // buttons on screen.
      int index = list_page_ * 5;
      int index_max = Util.SmallOf( index + 5, itemIDs_.Count );
      int foodNum = index_max - index;
      int buttonNum = 1;
      int user_lv = userData_.playerLv;
      for ( int i = index; i < index_max; ++i ) {
        int food_id = itemIDs_[i];
        MFoodMaterial.One one = masterData_.mFoodMaterial.Get( food_id );
        // 開放している
        if ( one.limit_lv <= user_lv
          && userData_.skillFactorQuickFoodMaterial.ContainsKey( food_id ) ) {
          // 短縮量
          UserData.QuickFoodMat quickFoodMat = userData_.skillFactorQuickFoodMaterial[food_id];

          // 秒数
          if ( 0 < quickFoodMat.second ) {
            // ON/Off
            uio.ChangeSpotTag( string.Format( "short_onoff_{0}", buttonNum ), 1, 0, true );
            // 数値の切り替え
            uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 2, 0, true );

            // 1 hour 以上
            if ( Date.HOUR <= quickFoodMat.second ) {
              // 時間
              uio.ChangeSpotTag( string.Format( "ctl_time_{0}", buttonNum ), 3, 0, true );
              uio.SetNumber( numberStrs[buttonNum - 1], quickFoodMat.second / Date.HOUR );
            }
            // 1 min 以上
            else if ( Date.MINUTE <= quickFoodMat.second ) {
              // 分
              uio.ChangeSpotTag( string.Format( "ctl_time_{0}", buttonNum ), 2, 0, true );
              uio.SetNumber( numberStrs[buttonNum - 1], quickFoodMat.second / Date.MINUTE );
            }
            else {
              // 秒
              uio.ChangeSpotTag( string.Format( "ctl_time_{0}", buttonNum ),1, 0, true );
              uio.SetNumber( numberStrs[buttonNum - 1], quickFoodMat.second );
            }
            buttonNum++;
          }
          else if ( 0 < quickFoodMat.second_rate ) {
            // ON/Off
            uio.ChangeSpotTag( string.Format( "short_onoff_{0}", buttonNum ), 1, 0, true );
            // パーセント
            uio.ChangeSpotTag( string.Format( "ctl_time_{0}", buttonNum ), 0, 0, true );
            // For a rate, ctl_time uses tag 0 and ctl_number is chosen by how many digits the rate
            // has before the decimal point. For example, 25.7 falls in the 10 to 99 range and gets
            // tag 2, while 100 or more gets tag 3.
            uio.SetNumber( numberStrs[buttonNum - 1], Util.Floor( quickFoodMat.second_rate ) );
            // 数値の切り替え
            if ( 100 <= quickFoodMat.second_rate ) {
              uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 3, 0, true );
            }
            else if ( 10 <= quickFoodMat.second_rate ) {
              uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 2, 0, true );
            }
            else {
              uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 1, 0, true );
            }
            buttonNum++;
          }
          else {
            uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 0, 0, true );
            uio.ChangeSpotTag( string.Format( "short_onoff_{0}", buttonNum ), 0, 0, true );
            buttonNum++;
          }
        }
        else {
          uio.ChangeSpotTag( string.Format( "ctl_number_{0}", buttonNum ), 0, 0, true );
          uio.ChangeSpotTag( string.Format( "short_onoff_{0}", buttonNum ), 0, 0, true );
          buttonNum++;
        }
      }
      // Positions past the last material on the page are turned off.
      for ( int i = buttonNum; i <= 5; ++i ) {
        uio.ChangeSpotTag( string.Format( "ctl_number_{0}", i ), 0, 0, true );
        uio.ChangeSpotTag( string.Format( "short_onoff_{0}", i ), 0, 0, true );
      }
    }

    // スキル効果が無くなった段階で更新
    private IEnumerator CheckDanceSkillFactor()
    {
      while ( true ) {
        if ( !userData_.IsEffectedSkillDance() ) {
          // The labels are redrawn once, on the first frame the skill has ended, and the watcher
          // then stops and clears its own field.
          UpdateSkillFactor();
          break;
        }
        yield return null;
      }
      checkDanceSkillFactor_ = null;
    }

    /// <summary>
    /// Registers a click entry that asks MainStep to start a drag for the material at absolute
    /// index `index` in itemIDs_.
    /// </summary>
    private void CreateMaterialTrigger( EventTrigger trigger, int index )
    {
      EventTrigger.Entry tapDown = new EventTrigger.Entry();
      tapDown.eventID = EventTriggerType.PointerClick;
      tapDown.callback.AddListener(
        (eventData) => {
          tempIndex_ = index;
          mainButton_ = MainButton.FOOD;
        } );
      trigger.triggers.Add( tapDown );
    }

    // 食材一覧の解放
    private void ReleaseMaterialButton()
    {
      // Buttons from the previous page are destroyed before SetMaterialPage builds the new page.
      Util.DestroyGameObjects( materialButtonObjs_ );
    }

    // 食材情報更新
    private void UpdateStockFood()
    {
      // UIO が読込まれていない場合はスルー
      if ( uio_main_ != null ) {
        // 有効なリストを作る
        cookItemList_.Clear();
        // cookItemList_ is rebuilt every frame from user data, keeping only unfinished items with
        // their raw indices. Its first entry is drawn in the main block, and the rest go to the
        // slot clones.
        if ( userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
          List<CookItem> tmpCookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
          for ( int j = 0; j < tmpCookItemList.Count; ++j ) {
            CookItem item = tmpCookItemList[j];
            if ( item.finished ) {
              continue;
            }
            cookItemList_.Add( new KeyValuePair<int, CookItem>( j, item ) );
          }
        }

        // 1 つ目の作成アイテム
        if ( 0 < cookItemList_.Count ) {
          int index = cookItemList_[0].Key;
          CookItem goingCookItem = cookItemList_[0].Value;
          int item_id = goingCookItem.item_id;
          MFoodMaterial.One one = masterData_.mFoodMaterial.Get( item_id );

          // 可視化
          int last_time = (int)( goingCookItem.finish_time - Util.DateTimeSecond() );
          if ( last_time < 0 ) {
            last_time = 0;
          }

          uio_main_.ChangeSpotTag( "pattern_block_2", 0, 0, true );
          uio_main_.SetTexture( "dthumb_food1", itemTextrues_[item_id] );
          uio_main_.SetNumber( "num_cuttimedia", one.time_crunch_cost );
          // The bar shows the elapsed share of create_time. For example, with create_time 600 and
          // 150 seconds left, it shows 75. Values above 100 are capped.
          float timeRate = 100f * ( one.create_time - last_time ) / one.create_time;
          if ( timeRate > 100 ) {
            timeRate = 100;
          }
          uio_main_.SetSpotBar( "bar_time", timeRate, false );
          int tmp1, hour, min, sec;
          // The first output of TimeSeparate is discarded, so only hours, minutes and seconds are
          // shown.
          Util.TimeSeparate( last_time, out tmp1, out hour, out min, out sec );
          uio_main_.SetNumber( "num_hour", hour );
          uio_main_.SetNumber( "num_minut", min );
          uio_main_.SetNumber( "num_second", sec );

          // The speed-up button for the current item is visible only while an unfinished item
          // exists.
          quickButton_.SetActive( true );
        }
        else {
          uio_main_.ChangeSpotTag( "pattern_block_2", 1, 0, true );
          uio_main_.SetSpotBar( "bar_time", 0, false );
          uio_main_.SetNumber( "num_hour", 0 );
          uio_main_.SetNumber( "num_minut", 0 );
          uio_main_.SetNumber( "num_second", 0 );

          quickButton_.SetActive( false );
        }
        int i;
        // 2 つ目以降の食材
        for ( i = 1; i < cookItemList_.Count; ++i ) {
          // The unfinished item at position i is drawn in slot clone i-1. Its expansion button is
          // hidden, and its speed-up and cancel buttons are shown.
          int index = cookItemList_[i].Key;
          CookItem stayingCookItem = cookItemList_[i].Value;
          int item_id = stayingCookItem.item_id;
          MFoodMaterial.One one = masterData_.mFoodMaterial.Get( item_id );
          int stayingIndex = i - 1;

          var uio = stockObjs_[stayingIndex];
          uio.ChangeSpotTag( "pattern_button", 1, 0, true );
          uio.SetTexture( "dthumb_food", itemTextrues_[item_id] );
          uio.SetNumber( "num_cuttime2", one.time_crunch_cost );

          // 終了はボタンを消す
          stockButtons_[stayingIndex].SetActive( false );
          quickButtons_[stayingIndex].SetActive( !stayingCookItem.finished );
          cancelButtons_[stayingIndex].SetActive( !stayingCookItem.finished );
        }
        // The loop goes on from the first empty position up to max_kitchen_stock - 1. The slot
        // numbered maxStockNow_ shows the expansion button with its diamond cost, lower slots show
        // as open and empty, and higher slots are hidden. For example, with 2 unfinished items and
        // maxStockNow_ 4, slots 2 and 3 are open, slot 4 offers expansion and the later slots are
        // hidden.
        for ( int stayingMax = masterData_.mUtility.max_kitchen_stock; i < stayingMax; ++i ) {
          int stayingIndex = i - 1;
          var uio = stockObjs_[stayingIndex];

          // 拡張ボタン
          if ( maxStockNow_ == i ) {
            uio.SetActive( true );
            uio.ChangeSpotTag( "pattern_button", 2, 0, true );
            int cost = userData_.OpenKitchenStockCost( selectKitchen_ );
            uio.SetNumber( "num_cuttime2", cost );

            stockButtons_[stayingIndex].SetActive( true );
            quickButtons_[stayingIndex].SetActive( false );
            cancelButtons_[stayingIndex].SetActive( false );
          }
          // 拡張済み
          else if ( i < maxStockNow_ ) {
            uio.SetActive( true );
            uio.ChangeSpotTag( "pattern_button", 0, 0, true );

            stockButtons_[stayingIndex].SetActive( false );
            quickButtons_[stayingIndex].SetActive( true );
            cancelButtons_[stayingIndex].SetActive( true );
          }
          // 非表示
          else {
            uio.SetActive( false );

            stockButtons_[stayingIndex].SetActive( false );
            quickButtons_[stayingIndex].SetActive( false );
            cancelButtons_[stayingIndex].SetActive( false );
          }
        }
      }
    }

    // 画面設定
    private IEnumerator FoodDrag()
    {
      // The drag continues while mouse button 0 is held. If the dance skill ends during the drag,
      // the drag is cancelled without creating anything. On release, CreateFood runs only if the
      // pointer is inside area_fooddrag.
      InitFoodDrag();
      bool isSkillEffect = userData_.IsEffectedSkillDance();
      while( Input.GetMouseButton( 0 ) ) {
        if ( isSkillEffect && !userData_.IsEffectedSkillDance() ) {
          HideDetail();
          ReleaseFoodDrag();
          yield break;
        }
        UpdateDragIcon();
        UpdateDetailPosition();
        yield return null;
      }
      if ( IsFoodInArea() ) {
        yield return CreateFood();
      }
      HideDetail();
      ReleaseFoodDrag();
    }

    // 作成可能エリア内かのチェック
    private bool IsFoodInArea()
    {
      // touchPosition_ is measured from the canvas centre with y pointing up, while IsTouchSpot
      // works from the top left with y pointing down. The conversion adds half the reference width
      // to x and subtracts y from half the reference height. So a touch at (0, 0) maps to the
      // centre of the reference resolution.
      float touchX = uiCanvasScaler_.referenceResolution.x / 2 + touchPosition_.x;
      float touchY = uiCanvasScaler_.referenceResolution.y / 2 - touchPosition_.y;
      return uio_main_.IsTouchSpot( "area_fooddrag", touchX, touchY );
    }

    // 料理ドラッグ初期化
    private void InitFoodDrag()
    {
      // The drag icon is shown and placed before its texture is set, so it starts at the pointer
      // position rather than wherever it last was.
      moveItemRect_.gameObject.SetActive( true );
      // 詳細
      ShowDetail();
      // アイコン更新
      UpdateDragIcon();
      var moveImage = moveItemRect_.GetComponent<RawImage>();
      moveImage.texture = itemTextrues_[selectFoodMaterial_];
    }

    private void ReleaseFoodDrag()
    {
      // Restores the top layer as active and hides the drag icon.
      uio_top_layer_.gameObject.SetActive( true );
      moveItemRect_.gameObject.SetActive( false );
    }

    // ドラッグアイコン更新
    private void UpdateDragIcon()
    {
      // タップ座標
      touchPosition_ = Util.ScreenToCanvasPostion( Input.mousePosition, camera_, uiCanvasRect_ );
      // 補正
      moveItemRect_.anchoredPosition3D = touchPosition_ + new Vector2( 0, 80 );
    }

    // 食材作成
    private IEnumerator CreateFood()
    {
      var master = masterData_.mFoodMaterial.Get( selectFoodMaterial_ );
      // 更新がかかる作成済みのリストを作る
      if ( !userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
        // A KitchenItem is created on first use, so the cook list always exists from here on.
        userData_.kitchenItem[selectKitchen_] = new KitchenItem( selectKitchen_ );
      }
      List<CookItem> cookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
      // データ確認
      {
        // 調理スロット確認
        int max = userData_.KitchenStock( selectKitchen_ );
        // The slot limit counts every entry in the list, finished ones included. If the list is
        // full, a dialog is shown and nothing is queued.
        if ( max <= cookItemList.Count ) {
          yield return DialogStep( ConstText.FoodMaterialSlotLimit() );
          yield break;
        }
        // ストレージ容量確認
        int haveNum = userData_.HaveFoodMaterialNum( selectFoodMaterial_ );
        foreach ( CookItem item in cookItemList ) {
          if ( item.item_id == selectFoodMaterial_ ) {
            haveNum++;
          }
        }
        if ( masterData_.mUtility.food_material_max <= haveNum ) {
          yield return DialogStep( ConstText.FoodMaterialStragetLimit() );
          yield break;
        }
      }

      // 作成時間を決める
      long finish_time = 0;
      // A new item starts when the last queued item ends, or now if the queue is empty or its last
      // item is finished. For example, if the last item ends at T+300 and create_time is 120, the
      // new item ends at T+420.
      if ( 0 < cookItemList.Count ) {
        // すでに終了している場合は比較対象から削除
        if ( cookItemList[cookItemList.Count - 1].finished ) {
          finish_time = Util.DateTimeSecond();
        }
        else {
          finish_time = cookItemList[cookItemList.Count - 1].finish_time;
        }
      }
      else {
        finish_time = Util.DateTimeSecond();
      }
      int create_time = userData_.SkillEffectedFoodMaterialCreateTime( selectFoodMaterial_ );
      finish_time += create_time;

      // 反映
      cookItemList.Add( new CookItem( selectFoodMaterial_, finish_time ) );
      UpdateStockFood();
      // キッチンの作成開始
      mainField_.CookStartKitchenStaff( selectKitchen_ );
      // サーバに投げる場所に追加
      CreateSetItem( selectFoodMaterial_ );
      sound_.PlaySe( Sound.SeID.FOOD_MAT_CREATE );
    }

    // 料理詳細の描画
    private void ShowDetail()
    {
      uio_detail_.SetActive( true );
      var one = masterData_.mFoodMaterial.Get( selectFoodMaterial_ );
      uio_detail_.SetTexture( "dummy_food", mainField_.GetFoodAfterIcon( selectFoodMaterial_ ).texture );
      uio_detail_.SetText( "txt_menu", one.name );
      uio_detail_.SetText( "txt_menu_02", one.name2 );
      uio_detail_.SetNumber( "num_possession", userData_.HaveFoodMaterialNum( selectFoodMaterial_ ) );

      // Placement always starts again from TOP each time the detail panel opens, and
      // UpdateDetailPosition may change it to LEFT or RIGHT.
      detailPositionType_ = DetailPositionType.TOP;
      // 詳細と位置調整
      UpdateDetailPosition();
    }

    // ドラッグに合わせて食材詳細の位置調整
    private void UpdateDetailPosition()
    {
      // The detail panel shows the create time after skill effects, and it is refreshed every
      // frame during a drag.
      int tmp = userData_.SkillEffectedFoodMaterialCreateTime( selectFoodMaterial_ );
      int day, hour, min, sec;
      Util.TimeSeparate( tmp, out day, out hour, out min, out sec );
      uio_detail_.SetNumber( "num_hour", hour );
      uio_detail_.SetNumber( "num_minut", min );
      uio_detail_.SetNumber( "num_second", sec );
      uio_detail_.Update();
      float width = uio_detail_.m_width;
      float height = uio_detail_.m_height;
      // The first estimate centres the panel horizontally on the touch point. The loop then picks
      // a placement: TOP moves it up by 200 unless 200 + y > 0, in which case it switches to LEFT
      // or RIGHT depending on x. LEFT or RIGHT shift it sideways by 100 + width/2 and up by 40,
      // and fall back to TOP when the panel does not fit. For example, with a touch at (0, 0) and
      // a 200 by 100 panel, x = 540 and y = -270, TOP applies, and y becomes -70.
      float detailDirPosX = touchPosition_.x - width * 0.5f + 640;
      float detailDirPosY = touchPosition_.y + height * 0.5f - 320;

      while( true ) {
        if ( detailPositionType_ == DetailPositionType.TOP ) {
          // はみ出ている場合
          if ( 0 < 200 + detailDirPosY ) {
            // 右寄り左寄りに応じて表示位置を変更
            if ( 100 + width * 0.5f <= detailDirPosX ) {
              detailPositionType_ = DetailPositionType.LEFT;
            }
            else {
              detailPositionType_ = DetailPositionType.RIGHT;
            }
          }
          else {
            detailDirPosY += 200;
            break;
          }
        }
        else if( detailPositionType_ == DetailPositionType.LEFT ) {
          // 左に収まり切らない場合
          if ( detailDirPosX < 100 + width * 0.5f ) {
            detailPositionType_ = DetailPositionType.TOP;
          }
          else {
            detailDirPosX -= 100 + width * 0.5f;
            detailDirPosY += 40;
            break;
          }
        }
        else if( detailPositionType_ == DetailPositionType.RIGHT ) {
          // 右に収まりきらない場合
          if ( 1280 < detailDirPosX + width * 1.5f + 100 ) {
            detailPositionType_ = DetailPositionType.TOP;
          }
          else {
            detailDirPosX += 100 + width * 0.5f;
            detailDirPosY += 40;
            break;
          }
        }
      }
      // UIO が左上座標起点なのでオフセット
      detailDirPosX = Util.Range( detailDirPosX, 0, 1280 - width );
      detailDirPosY = Util.Range( detailDirPosY, -720 + height, 0 );
      uio_detail_.Position( detailDirPosX, detailDirPosY );
    }

    // 料理詳細を消す
    private void HideDetail()
    {
      uio_detail_.SetActive( false );
    }

    // 優先調理メイン
    private IEnumerator QuickStep()
    {
      sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

      // 作成確認
      if ( 0 < createItems_.Count ) {
        yield return CreateConnect();
      }
      yield return InitQuick();
      while ( true ) {
        // ダイヤログ時間の切れ目に閉じる
        if ( !UpdateDialogTime() ) {
          sound_.PlaySe( Sound.SeID.CANCEL );
          break;
        }
        else if ( quickExec_ != QuickExec.NONE ) {
          if ( quickExec_ == QuickExec.CLOSE ) {
            sound_.PlaySe( Sound.SeID.CANCEL );
            break;
          }
          else if ( quickExec_ == QuickExec.YES ) {
            // userData_.coin is compared with the cost in diamonds. A failed purchase leaves the
            // dialog open and resets quickExec_ for another try. Too few diamonds shows a notice
            // and closes the dialog.
            if ( diaCost_ <= userData_.coin ) {
              bool ok = false;
              SimpleFunc func = () => {
                ok = true;
              };
              yield return PurchaseFoodMaterial( func );
              // スキップ
              if ( ok ) {
                break;
              }
            }
            else {
              yield return DialogStep( ConstText.NotEnoughDia() );
              break;
            }
          }
          quickExec_ = QuickExec.NONE;
        }
        yield return null;
      }
      // Tap areas are released and the dialog is hidden on every exit path of the loop.
      uio_dialog_.ReleaseSpotArea();
      uio_dialog_.SetActive( false );
    }

    // 優先調理設定
    private IEnumerator InitQuick()
    {
      var uio = uio_dialog_;
      uio.SetActive( true );
      uio.ReleaseSpotArea();
      // 表示
      {
        // The buttons of both dialog variants are set to tag 2 and both controls are reset. Only
        // dialog_ctl_2 is then faded in with tag 1, and its buttons get listeners only after the
        // animation ends.
        uio.ChangeSpotTag( "bt_leftclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_yes", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_1", 0, 0, true );
      }
      {
        uio.ChangeSpotTag( "bt_leftclose_2", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose_2", 2, 0, true );
        uio.ChangeSpotTag( "btn_shortening", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_2", 0, 0, true );
      }
      uio.Update();
      // フェードイン開始
      uio.ChangeSpotTag( "dialog_ctl_2", 1, 0, true );
      yield return null;

      // アニメーションが終わるまで待機
      while( !uio.IsFinishedAnimation( "dialog_ctl_2" ) ) {
        yield return null;
      }

      uio.ChangeSpotTag( "bt_leftclose_2", 0, 0, true );
      {
        UIOButton button = UIHelper.CreateUIOButton( uio, "bt_leftclose_2", 0, 1, true );
        button.onClick.AddListener(
          () => {
            quickExec_ = QuickExec.CLOSE;
          } );
      }
      uio.ChangeSpotTag( "bt_rightclose_2", 0, 0, true );
      {
        UIOButton button = UIHelper.CreateUIOButton( uio, "bt_rightclose_2", 0, 1, true );
        button.onClick.AddListener(
          () => {
            quickExec_ = QuickExec.CLOSE;
          } );
      }
      uio.ChangeSpotTag( "btn_shortening", 0, 0, true );
      {
        UIOButton button = UIHelper.CreateUIOButton( uio, "btn_shortening", 0, 1, true );
        button.onClick.AddListener(
          () => {
            quickExec_ = QuickExec.YES;
          } );
      }

      // 時間が進んでいたら即座に終了
      if ( !UpdateDialogTime() ) {
        uio_dialog_.ReleaseSpotArea();
        uio_dialog_.SetActive( false );
      }

      uio.Update();
      // Presses made during the fade are discarded.
      quickExec_ = QuickExec.NONE;
    }

    // ダイヤログの時間更新
    private bool UpdateDialogTime()
    {
      // 有効なリストを作る
      if ( !userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
        return false;
      }
      List<CookItem> cookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
      // 無効な場合は終了
      if ( cookItemList.Count <= selectIndex_ || cookItemList[selectIndex_].finished ) {
        return false;
      }

      int item_id = cookItemList[selectIndex_].item_id;
      var one = masterData_.mFoodMaterial.Get( item_id );
      int createTime = one.create_time;
      int leftTime = 0;
      // Behind an unfinished predecessor, the time left is this item's own span: its finish time
      // minus the predecessor's. For example, 1600 - 1000 = 600. Otherwise it is the finish time
      // minus now. Negative results become 0.
      if ( 0 < selectIndex_ && !cookItemList[selectIndex_ - 1].finished ) {
        leftTime = (int)( cookItemList[selectIndex_].finish_time - cookItemList[selectIndex_ - 1].finish_time );
      }
      else {
        leftTime = (int)( cookItemList[selectIndex_].finish_time - Util.DateTimeSecond() );
      }
      leftTime = Util.LargeOf( 0, leftTime );
      // The cost comes from mJitan for the time left and is never below 1.
      diaCost_ = Util.LargeOf( 1, masterData_.mJitan.GetCost( leftTime ) );

      var uio = uio_dialog_;
      uio.ChangeSpotTag( "pattern_content", 1, 0, true );
      uio.SetText( "txt_content2", string.Format( "ダイヤを{0}個消費して食材の調理時間を短縮しますか？", diaCost_ ) );
      uio.SetTexture( "dthumb_food1", itemTextrues_[item_id] );
      // For example, with create_time 900 and 600 seconds left, the bar shows 100 - 600*100/900 =
      // 33.3. A zero create_time shows an empty bar instead of dividing by zero.
      if ( 0 < createTime ) {
        uio.SetSpotBar( "bar_time", 100f - leftTime * 100f / createTime, false );
      }
      else {
        uio.SetSpotBar( "bar_time", 0, false );
      }
      // For example, 3725 seconds shows as 1 h, 2 min and 5 s.
      uio.SetNumber( "num_hour", leftTime / 3600, 99 );
      uio.SetNumber( "num_minut", ( leftTime / 60 ) % 60 );
      uio.SetNumber( "num_second", leftTime % 60 );
      return true;
    }

    // 食材購入
    private IEnumerator PurchaseFoodMaterial( SimpleFunc ok )
    {
      // The request names the kitchen and the raw slot index. On success, the coin deduction uses
      // the cost returned by the server, which replaces the diaCost_ value shown in the dialog.
      var connect = SvrConnect.PurchaseFoodMaterial( selectKitchen_, selectIndex_ );
      yield return connect.Connect( 3 );
      if ( connect.result == SvrConnect.Result.SUCCESSED ) {
        var response = connect.GetResponceJson();
        int result = response.getInt( "result" );
        if ( result == SvrConnect.ResultCode.OK ) {
          Util.Tr( "KITCHEN QUICK SUCCESSED" );
          sound_.PlaySe( Sound.SeID.BUTTON );
          // データ更新
          userData_.clientOrder.SetOrder( response.getJSON2Array( "client" ) );
          userData_.SetClientUser( response.getJSON2Array( "client_user" ) );
          diaCost_ = response.getInt( "cost" );
          userData_.SubCoin( diaCost_ );
          mainField_.UpdateMoney();
          statusWindow_.UpdateMoney();
          if ( userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
            List<CookItem> cookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
            if ( selectIndex_ < cookItemList.Count ) {
              // 食材の種類と作成完了時間を保存
              int food_id = cookItemList[selectIndex_].item_id;
              long create_time = cookItemList[selectIndex_].finish_time;
              {
                var one = masterData_.mFoodMaterial.Get( food_id );
                // The material and its experience are granted locally before the item is removed
                // from the queue.
                userData_.GetFoodMaterial( cookItemList[selectIndex_].item_id, 1 );
                userData_.AddPlayerExp( one.exp );
              }
              cookItemList.Remove( cookItemList[selectIndex_] );
              // 1 番目以降の場合
              if ( 0 < selectIndex_ && !cookItemList[selectIndex_ - 1].finished ) {
                create_time -= cookItemList[selectIndex_ - 1].finish_time;
              }
              else {
                create_time -= Util.DateTimeSecond();
              }
              // 時間がずれていた場合は補正
              create_time = Util.LargeOf( 0L, create_time );
              // 後続の完了時間を補正
              for ( int i = selectIndex_; i < cookItemList.Count; ++i ) {
                cookItemList[i].finish_time -= create_time;
              }
              // ダイアログを閉じる
              uio_dialog_.ReleaseSpotArea();
              uio_dialog_.SetActive( false);
              var foodMat = masterData_.mFoodMaterial.Get( food_id );
              // The effect starts from the screen position of the first kitchen listed for the
              // material, and the coroutine waits until UpdateGetRewardEffect has removed every
              // effect.
              FieldObject kitchen = mainField_.kitchenObject.SearchKitchen( foodMat.kitchen_ids[0] );
              Vector3 pos = mainField_.FieldPosition( kitchen.obj.transform.position );
              // 炎を投げる
              GetFoodEffect( pos, food_id );
              // 炎が全部消えるまで待機
              while ( 0 < getFoodEffect.Count ) {
                yield return null;
              }
            }
          }
          // 結果通知
          ok();
        }
        else {
          Util.Tr( "KITCHEN QUICK ERROR" );
        }
      }
      else {
        Util.Tr( "KITCHEN QUICK FAILED" );
      }
    }

    // 作成アイテムの追加
    private IEnumerator AddStockStep()
    {
      sound_.PlaySe( Sound.SeID.OPEN_DIALOG );

      // 作成確認
      if ( 0 < createItems_.Count ) {
        yield return CreateConnect();
      }
      // Unlike InitQuick, this variant shows dialog_ctl_1 with tag 2 and gives its buttons
      // listeners at once, without waiting for an animation.
      InitAddStock();
      while ( true ) {
        if ( addStockExec_ != AddStockExec.NONE ) {
          if ( addStockExec_ == AddStockExec.CLOSE ) {
            sound_.PlaySe( Sound.SeID.CANCEL );
            break;
          }
          else if ( addStockExec_ == AddStockExec.YES ) {
            if ( diaCost_ <= userData_.coin ) {
              sound_.PlaySe( Sound.SeID.BUTTON );
              bool ok = false;
              SimpleFunc func = () => {
                ok = true;
              };
              yield return AddKitchenStock( func );
              // スキップ
              if ( ok ) {
                break;
              }
            }
            else {
              yield return DialogStep( ConstText.NotEnoughDia() );
              break;
            }
          }
          addStockExec_ = AddStockExec.NONE;
        }
        yield return null;
      }
      uio_dialog_.ReleaseSpotArea();
      uio_dialog_.SetActive( false );
    }

    // 作成アイテム追加設定
    private void InitAddStock()
    {
      var uio = uio_dialog_;
      uio.SetActive( true );
      uio.ReleaseSpotArea();
      // 表示
      {
        uio.ChangeSpotTag( "bt_leftclose_2", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose_2", 2, 0, true );
        uio.ChangeSpotTag( "btn_shortening", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_2", 0, 0, true );
      }
      {
        uio.ChangeSpotTag( "bt_leftclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_yes", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_1", 0, 0, true );
      }
      uio.Update();
      uio.ChangeSpotTag( "dialog_ctl_1", 2, 0, true );

      // The cost is read once when the dialog opens. AddKitchenStock deducts this same value
      // locally.
      diaCost_ = userData_.OpenKitchenStockCost( selectKitchen_ );
      uio.ChangeSpotTag( "pattern_content", 0, 0, true );
      uio.SetText( "txt_content1", string.Format( "ダイヤを{0}個つかって予約の枠を増やしますか？", diaCost_ ) );
      uio.Update();

      uio.ChangeSpotTag( "bt_leftclose", 0, 0, true );
      {
        var button = UIHelper.CreateUIOButton( uio, "bt_leftclose", 0, 1, true );
        button.onClick.AddListener(
          () => {
            addStockExec_ = AddStockExec.CLOSE;
          } );
      }
      uio.ChangeSpotTag( "bt_rightclose", 0, 0, true );
      {
        var button = UIHelper.CreateUIOButton( uio, "bt_rightclose", 0, 1, true );
        button.onClick.AddListener(
          () => {
            addStockExec_ = AddStockExec.CLOSE;
          } );
      }
      uio.ChangeSpotTag( "bt_yes", 0, 0, true );
      {
        var button = UIHelper.CreateUIOButton( uio, "bt_yes", 0, 1, true );
        button.onClick.AddListener(
          () => {
            addStockExec_ = AddStockExec.YES;
          } );
      }
      addStockExec_ = AddStockExec.NONE;
    }

    // 制作スペースの拡張
    private IEnumerator AddKitchenStock( SimpleFunc ok )
    {
      var connect = SvrConnect.AddKitchenStock( selectKitchen_ );
      yield return connect.Connect( 1 );
      if ( connect.result == SvrConnect.Result.SUCCESSED ) {
        var response = connect.GetResponceJson();
        int result = response.getInt( "result" );
        if ( result == SvrConnect.ResultCode.OK ) {
          Util.Tr( "ADD KITCHEN STOCK SUCCESSED" );
          sound_.PlaySe( Sound.SeID.OK );
          // After the slot is opened, maxStockNow_ is reloaded, so on the next frame
          // UpdateStockFood shows the new open slot and moves the expansion button one slot to the
          // right.
          userData_.OpenKitchenStock( selectKitchen_ );
          userData_.SubCoin( diaCost_ );
          mainField_.UpdateMoney();
          statusWindow_.UpdateMoney();
          maxStockNow_ = userData_.KitchenStock( selectKitchen_ );
          // 結果通知
          ok();
        }
        else {
          Util.Tr( "ADD KITCHEN STOCK ERROR" );
          yield return ServerFlag.ConnectError( result );
        }
      }
      else {
        Util.Tr( "ADD KITCHEN STOCK FAILED" );
        yield return ServerFlag.ConnectError( 0 );
      }
    }

    // 作成の追加
    private void CreateSetItem( int item_id )
    {
      // The id is only buffered here; CheckCreateConnect or a step that sends pending creates
      // passes the buffer to the server.
      createItems_.Add( item_id );
    }

    // 作成確認
    private IEnumerator CheckCreateConnect()
    {
      // 画面描画
      while ( connectLoop_ ) {
        // While the menu is open, a non-empty buffer is sent only after 10 seconds have passed
        // since connectWait_. connectWait_ is updated on every frame that does not wait, so an
        // item added at t=100 goes out at about t=110, together with anything added before then.
        if ( 0 < createItems_.Count ) {
          // 間隔の挿入
          long now = Util.DateTimeSecond();
          if ( now < connectWait_ + 10 ) {
            yield return null;
            continue;
          }
          yield return CreateConnect();
        }
        connectWait_ = Util.DateTimeSecond();
        yield return null;
      }

      // シーン切る前にバッファが残っていたら通信
      if( 0 < createItems_.Count ) {
        // After MainStep clears connectLoop_, whatever is still buffered is sent without the
        // delay, and connectEnd_ is then set so MainStep can return.
        yield return CreateConnect();
      }
      connectEnd_ = true;
    }

    // 作成コネクト
    private IEnumerator CreateConnect()
    {
      // The buffer is cleared right after the request object is built and before the connection is
      // awaited.
      var connect = SvrConnect.CreateFoodMat( selectKitchen_, createItems_ );
      // 一度バッファをクリアしておく
      createItems_.Clear();

      yield return connect.Connect( 1 );
      if ( connect.result == SvrConnect.Result.SUCCESSED ) {
        var response = connect.GetResponceJson();
        int result = response.getInt( "result" );
        if ( result == SvrConnect.ResultCode.OK ) {
          Util.Tr( "CREATE FOOD MAT SUCCESSED" );
          // 食材の作成は行わない
        }
        else {
          Util.Tr( "CREATE FOOD MAT ERROR" );
          yield return ServerFlag.ConnectError( result );
        }
      }
      else {
        Util.Tr( "CREATE FOOD MAT FAILED" );
        yield return ServerFlag.ConnectError( 0 );
      }
    }

    // 作成キャンセルコネクト
    private IEnumerator CancelConnect( int slot )
    {
      // 今の状態を反映しておく
      if ( 0 < createItems_.Count ) {
        // Pending create requests go out first, so the slot index refers to the same queue on both
        // sides.
        yield return CreateConnect();
      }

      var connect = SvrConnect.CancelFoodMat( selectKitchen_, slot );
      yield return connect.Connect( 1 );
      if ( connect.result == SvrConnect.Result.SUCCESSED ) {
        var response = connect.GetResponceJson();
        int result = response.getInt( "result" );
        if ( result == SvrConnect.ResultCode.OK ) {
          Util.Tr( "CANCEL FOOD MAT SUCCESSED" );
          sound_.PlaySe( Sound.SeID.CANCEL );
          // 食材データ
          {
            // 有効なリストを作る
            if ( userData_.kitchenItem.ContainsKey( selectKitchen_ ) ) {
              List<CookItem> cookItemList = userData_.kitchenItem[selectKitchen_].cookItem;
              if ( slot < cookItemList.Count ) {
                // The queue is shifted the same way as after a purchase: the cancelled item's
                // span, measured from its predecessor's finish or from now, is subtracted from
                // every later item's finish time, and clamped at 0 first.
                long create_time = cookItemList[slot].finish_time;
                cookItemList.Remove( cookItemList[slot] );
                // 1 番目以降の場合
                if ( 0 < slot && !cookItemList[selectIndex_ - 1].finished ) {
                  create_time -= cookItemList[slot - 1].finish_time;
                }
                else {
                  create_time -= Util.DateTimeSecond();
                }
                // 時間がずれていた場合は補正
                create_time = Util.LargeOf( 0L, create_time );
                // 後続の完了時間を補正
                for ( int i = slot; i < cookItemList.Count; ++i ) {
                  cookItemList[i].finish_time -= create_time;
                }
              }
            }
          }
        }
        else {
          Util.Tr( "CANCEL FOOD MAT ERROR" );
          yield return ServerFlag.ConnectError( result );
        }
      }
      else {
        Util.Tr( "CANCEL FOOD MAT FAILED" );
        yield return ServerFlag.ConnectError( 0 );
      }
    }

    // ダイアログ表示
    private IEnumerator DialogStep(ConstText.DialogText dialogText)
    {
      // This overload passes the title and text lines of a prepared dialog text to the version
      // below.
      yield return DialogStep( dialogText.title, dialogText.texts );
    }
    private IEnumerator DialogStep( string title, List<string> texts )
    {
      // The dialog is listed in subScenes_ while it runs, so ReleaseSubScene also covers it if the
      // menu is released during the dialog.
      GameObject obj = Create( Name.SimpleDialog );
      var script = obj.GetComponent<SimpleDialog>();
      subScenes_.Add( script );
      script.SetText( title, texts );
      yield return script.Drive();
      SubScene.ReleaseSubScene( script );
      subScenes_.Remove( script );
    }

    // お金とダイヤの交換
    private IEnumerator TradeDialogStep()
    {
      GameObject obj = Create( Name.TradeDialog );
      var script = obj.GetComponent<TradeDialog>();
      subScenes_.Add( script );
      // The status window's money display is refreshed each time the trade dialog reports a
      // change.
      script.SetUpdateFunc(
        () => {
          statusWindow_.UpdateMoney();
        } );
      yield return script.Drive();
      SubScene.ReleaseSubScene( script );
      subScenes_.Remove( script );
    }

    // 支払いダイアログ
    private IEnumerator PaymentDialogStep()
    {
      GameObject obj = Create( Name.PaymentDialog );
      var script = obj.GetComponent<PaymentDialog>();
      subScenes_.Add( script );
      // This works like the trade dialog, with the payment dialog refreshing the status money
      // through the same callback.
      script.SetUpdateFunc(
        () => {
          statusWindow_.UpdateMoney();
        } );
      yield return script.Drive();
      SubScene.ReleaseSubScene( script );
      subScenes_.Remove( script );
    }

    // 炎を投げる
    private void GetFoodEffect( Vector3 pos, int food_id )
    {
      // 報酬の画像取得
      Sprite icon = mainField_.GetFoodAfterIcon( food_id );

      // ゲームオブジェクトを作って背景に張り付ける
      {
        // Each effect flies from pos to getFoodTarget_, shifted by up to 0.1 on x and y. It
        // receives the main camera's orthographic size and plays the storage sound through its
        // callback. Its coroutine runs on this component, and it is tracked in getFoodEffect until
        // UpdateGetRewardEffect removes it.
        GameObject obj = new GameObject();
        obj.name = "GetFoodEffect";
        obj.transform.SetParent( uiEffectLayer_, false );
        var script = obj.AddComponent<GetFoodEffect>();
        script.SetInit(
          pos,
          getFoodTarget_ + new Vector3( Util.RandFloat( -0.1f, 0.1f), Util.RandFloat( -0.1f, 0.1f ), 0 ),
          Camera.main.orthographicSize,
          icon,
          () => {
            sound_.PlaySe( Sound.SeName.STORAGE );
          }
        );
        StartCoroutine( script.Drive() );
        getFoodEffect.Add( script );
      }
    }

    // 状態更新
    private void UpdateGetRewardEffect()
    {
      // Finished effects have their objects destroyed first and are then dropped from the list in
      // one RemoveAll.
      foreach ( var effect in getFoodEffect ) {
        if ( effect.isFinish ) {
          Util.DestroyGameObject( effect.gameObject );
        }
      }
      getFoodEffect.RemoveAll( ( GetFoodEffect s ) => { return s.isFinish; } );
    }

    // リソース開放
    private void ReleaseGetRewardEffect()
    {
      foreach ( var effect in getFoodEffect ) {
        // Effects still in flight are released with false rather than waited for.
        effect.Release( false );
      }
      getFoodEffect.Clear();
    }

    // チュートリアル：キッチンメニュー開放
    public IEnumerator Tutorial_step_300_0_0()
    {
      // The tutorial entry sets up the menu for the tutorial material, but it does not run Init or
      // MainStep.
      Tutorial_Init( TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1 );
      yield break;
    }

    private void Tutorial_Init( int food_material_id )
    {
      // The kitchen comes from the first kitchen id of the tutorial material. Because Init is
      // skipped, UpdateStockFood is never added to updateFuncs_ and CheckCreateConnect never
      // starts.
      selectKitchen_ = masterData_.mFoodMaterial.Get( food_material_id ).kitchen_ids[0];

      camera_ = mainField_.mainCamera;

      LoadUIO();
      CreateMaterialList();

      // Every queue button and the status window buttons are turned off, so the only input left is
      // the material list.
      moveItemRect_.gameObject.SetActive( false );
      foreach ( var stockButton in stockButtons_ ) {
        stockButton.SetActive( false );
      }
      quickButton_.SetActive( false );
      foreach ( var quickButton in quickButtons_ ) {
        quickButton.SetActive( false );
      }
      foreach ( var cancelButton in cancelButtons_ ) {
        cancelButton.SetActive( false );
      }
      statusWindow_.SetButtonActive( false );
    }

    // チュートリアル：アイスを調理開始
    public IEnumerator Tutorial_step_300_0_1()
    {
      yield return Tutorial_CreateFoodMaterial( TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1 );
    }

    /// <summary>
    /// Waits until the given material is dragged and released inside area_fooddrag. A press on any
    /// other material is cleared and ignored. No CookItem is added and no request is buffered; only
    /// the main block is drawn by hand with an empty bar and the full create time.
    /// </summary>
    private IEnumerator Tutorial_CreateFoodMaterial( int food_material_id )
    {
      mainButton_ = MainButton.NONE;
      // 食材作成
      while ( true ) {
        if ( mainButton_ == MainButton.FOOD ) {
          selectIndex_ = tempIndex_;
          selectFoodMaterial_ = itemIDs_[selectIndex_];
          // チュートリアル用の食材以外は無効
          if ( selectFoodMaterial_ == food_material_id ) {
            InitFoodDrag();
            while ( Input.GetMouseButton( 0 ) ) {
              UpdateDragIcon();
              UpdateDetailPosition();
              yield return null;
            }
            bool isCreate = IsFoodInArea();
            HideDetail();
            ReleaseFoodDrag();
            if ( isCreate ) {
              sound_.PlaySe( Sound.SeID.FOOD_MAT_CREATE );
              break;
            }
          }
          mainButton_ = MainButton.NONE;
        }
        yield return null;
      }
      {
        var foodMat = masterData_.mFoodMaterial.Get( food_material_id );
        int createTime = foodMat.create_time;
        uio_main_.ChangeSpotTag( "pattern_block_2", 0, 0, true );
        uio_main_.SetTexture( "dthumb_food1", itemTextrues_[food_material_id] );
        uio_main_.SetNumber( "num_cuttimedia", foodMat.time_crunch_cost );
        uio_main_.SetSpotBar( "bar_time", 0, false );
        int tmp1, hour, min, sec;
        Util.TimeSeparate( createTime, out tmp1, out hour, out min, out sec );
        uio_main_.SetNumber( "num_hour", hour );
        uio_main_.SetNumber( "num_minut", min );
        uio_main_.SetNumber( "num_second", sec );
      }
      // Kitchen staff start cooking here just as they do after a real CreateFood.
      mainField_.CookStartKitchenStaff( selectKitchen_ );
    }

    // チュートリアル：料理短縮スキル解禁
    public IEnumerator Tutorial_step_400_2_0( SimpleFunc StartFunc )
    {
      // StartFunc runs after the menu is built and before the material drag is awaited.
      Tutorial_Init( TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2 );
      StartFunc();

      yield return Tutorial_CreateFoodMaterial( TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2 );
    }

    public IEnumerator Tutorial_step_400_2_2()
    {
      bool push = false;
      // A new button is created on the bt_makefood1 spot, and the coroutine waits for one press
      // before destroying it.
      Button button = UIHelper.CreateButton( uio_main_.CreateSpotObject( "bt_makefood1", false ) );
      var obj = button.gameObject;
      button.onClick.AddListener(
        () => {
          push = true;
        } );
      while ( !push ) {
        yield return null;
      }
      Util.DestroyGameObject( obj );
    }

    public IEnumerator Tutorial_step_400_2_3()
    {
      sound_.PlaySe( Sound.SeID.OPEN_DIALOG );
      // selectIndex_ is set to 0, the first queued item, before the tutorial dialog opens.
      selectIndex_ = 0;
      yield return Tutorial_InitQuick();
    }

    private IEnumerator Tutorial_InitQuick()
    {
      // This builds the same dialog as InitQuick, but with a cost of 0 and the full create time of
      // the tutorial material. It enables the buttons without adding listeners;
      // Tutorial_step_400_2_4 adds one afterwards.
      var uio = uio_dialog_;
      uio.SetActive( true );
      uio.ReleaseSpotArea();
      // 表示
      {
        uio.ChangeSpotTag( "bt_leftclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose", 2, 0, true );
        uio.ChangeSpotTag( "bt_yes", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_1", 0, 0, true );
      }
      {
        uio.ChangeSpotTag( "bt_leftclose_2", 2, 0, true );
        uio.ChangeSpotTag( "bt_rightclose_2", 2, 0, true );
        uio.ChangeSpotTag( "btn_shortening", 2, 0, true );
        uio.ChangeSpotTag( "dialog_ctl_2", 0, 0, true );
      }
      uio.Update();
      // フェードイン開始
      uio.ChangeSpotTag( "dialog_ctl_2", 1, 0, true );
      yield return null;

      // アニメーションが終わるまで待機
      while( !uio.IsFinishedAnimation( "dialog_ctl_2" ) ) {
        yield return null;
      }

      int food_id = TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2;
      var one = masterData_.mFoodMaterial.Get( food_id );
      int lastTime = one.create_time;
      uio.ChangeSpotTag( "pattern_content", 1, 0, true );
      uio.SetText( "txt_content2", string.Format( "ダイヤを{0}個消費して食材の調理時間を短縮しますか？", 0 ) );
      uio.SetTexture( "dthumb_food1", itemTextrues_[food_id] );
      uio.SetSpotBar( "bar_time", 0, false );
      uio.SetNumber( "num_hour", lastTime / 3600, 99 );
      uio.SetNumber( "num_minut", ( lastTime / 60 ) % 60 );
      uio.SetNumber( "num_second", lastTime % 60 );
      uio.ChangeSpotTag( "bt_leftclose_2", 0, 0, true );
      uio.ChangeSpotTag( "bt_rightclose_2", 0, 0, true );
      uio.ChangeSpotTag( "btn_shortening", 0, 0, true );
      uio.Update();
    }

    public IEnumerator Tutorial_step_400_2_4()
    {
      bool push = false;
      // Only the shortening button gets a listener. After one press, the dialog closes and the
      // main block is drawn as an empty queue.
      var button = UIHelper.CreateUIOButton( uio_dialog_, "btn_shortening", 0, 1, true );
      var obj = button.gameObject;
      button.onClick.AddListener(
        () => {
          push = true;
        } );
      while ( !push ) {
        yield return null;
      }
      sound_.PlaySe( Sound.SeID.BUTTON );

      uio_dialog_.ReleaseSpotArea();
      uio_dialog_.SetActive( false );
      uio_main_.ChangeSpotTag( "pattern_block_2", 1, 0, true );
      uio_main_.SetSpotBar( "bar_time", 0, false );
      uio_main_.SetNumber( "num_hour", 0 );
      uio_main_.SetNumber( "num_minut", 0 );
      uio_main_.SetNumber( "num_second", 0 );
    }

    public IEnumerator Tutorial_step_400_2_5()
    {
      // The effect starts from the first kitchen listed for the tutorial material, and the step
      // ends once every effect has been removed.
      int food_material_id = TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2;
      var one = masterData_.mFoodMaterial.Get( food_material_id );
      FieldObject kitchen = mainField_.kitchenObject.SearchKitchen( one.kitchen_ids[0] );
      Vector3 pos = mainField_.FieldPosition( kitchen.obj.transform.position );
      // 炎を投げる
      GetFoodEffect( pos, food_material_id );
      // 炎が全部消えるまで待機
      while ( 0 < getFoodEffect.Count ) {
        yield return null;
      }
    }

    public IEnumerator Tutorial_step_800_4_0( SimpleFunc StartFunc )
    {
      // This works like Tutorial_step_400_2_0, with a different tutorial material.
      Tutorial_Init( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1 );
      StartFunc();

      yield return Tutorial_CreateFoodMaterial( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1 );
    }

    public IEnumerator Tutorial_step_800_8_0( SimpleFunc StartFunc )
    {
      // This is the same sequence again with another tutorial material.
      Tutorial_Init( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2 );
      StartFunc();

      yield return Tutorial_CreateFoodMaterial( TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2 );
    }

    private MainField mainField_;
    private MasterData masterData_;
    private MaterialData materialData_;
    private UserData userData_;
    private Sound sound_;
    /// <summary>
    /// Dialog scripts are kept here only while they run, so ReleaseSubScene can reach them.
    /// </summary>
    private List<SubScene> subScenes_ = new List<SubScene>();
    private List<SimpleFunc> updateFuncs_ = new List<SimpleFunc>();
    private int selectKitchen_;

    private Camera camera_;
    private RectTransform uiCanvasRect_;
    private Transform uiEffectLayer_;
    private CanvasScaler uiCanvasScaler_;
    private GameObject uioPrefab_;
    private Sprite defaultSprite_;
    private RectTransform uio_top_layer_;
    private RectTransform uio_statusRect_;
    private RectTransform uio_detail_layer_;
    private RectTransform uio_dialog_layer_;
    private UIOZipArchive uio_archive_;
    private UIOHelper uio_main_;
    // 食材選択画面
    private UIOHelper uio_select_;
    private UIOHelper uio_detail_;
    private UIOHelper uio_dialog_;
    private RectTransform moveItemRect_;
    private StatusWindow statusWindow_;

    /// <summary>
    /// Sorted ids for the selected kitchen. Absolute indices into this list are what material
    /// buttons store in tempIndex_.
    /// </summary>
    private List<int> itemIDs_ = new List<int>();
    /// <summary>
    /// Icon textures keyed by food material id. Both the list and the queue views look up textures
    /// here.
    /// </summary>
    private Dictionary<int, Texture2D> itemTextrues_ = new Dictionary<int, Texture2D>();
    private List<UIOHelper> stockObjs_ = new List<UIOHelper>();
    private List<GameObject> stockButtons_ = new List<GameObject>();
    private List<GameObject> quickButtons_ = new List<GameObject>();
    private List<GameObject> cancelButtons_ = new List<GameObject>();
    private int list_page_;
    /// <summary>
    /// This is the index of the last page, so the page count is this value plus one.
    /// </summary>
    private int list_page_max_;
    private GameObject quickButton_;
    private List<GameObject> materialButtonObjs_ = new List<GameObject>();
    private int maxStockNow_;
    /// <summary>
    /// The unfinished items of the kitchen queue, paired with their raw indices. UpdateStockFood
    /// rebuilds this every frame.
    /// </summary>
    private List<KeyValuePair<int, CookItem>> cookItemList_ = new List<KeyValuePair<int, CookItem>>();
    private MainButton mainButton_;
    /// <summary>
    /// Holds a raw index into the kitchen's cook list for speed-up and cancel, but an index into
    /// itemIDs_ during a food drag.
    /// </summary>
    private int selectIndex_;
    /// <summary>
    /// Set by callbacks: an itemIDs_ index for FOOD, and a position among the unfinished items for
    /// QUICK and CANCEL.
    /// </summary>
    private int tempIndex_;
    private int selectFoodMaterial_;
    private IEnumerator checkDanceSkillFactor_;
    private Vector2 touchPosition_;
    private DetailPositionType detailPositionType_;
    private QuickExec quickExec_;
    /// <summary>
    /// Diamond cost currently shown in the speed-up or expansion dialog, and checked against
    /// userData_.coin when YES is pressed.
    /// </summary>
    private int diaCost_;
    private AddStockExec addStockExec_;
    /// <summary>
    /// Food material ids created locally but not yet sent to the server.
    /// </summary>
    private List<int> createItems_ = new List<int>();
    /// <summary>
    /// Cleared by MainStep on close, which makes CheckCreateConnect send what remains and then
    /// finish.
    /// </summary>
    private bool connectLoop_ = true;
    /// <summary>
    /// Time of the last frame without a delayed send, which is the start of the 10-second wait
    /// before a batch goes out.
    /// </summary>
    private long connectWait_;
    // まとめて呼ぶ場合に終了時期の検査用
    private bool connectEnd_;
    private List<GetFoodEffect> getFoodEffect = new List<GetFoodEffect>();
    private Vector3 getFoodTarget_;

    /// <summary>
    /// Requests that button callbacks store for MainStep. NONE means nothing is pending.
    /// </summary>
    private enum MainButton {
      NONE,
      CLOSE,
      PAGE_NEXT,
      FOOD,
      QUICK,
      CANCEL,
      ADD_STOCK,
      ADD_MONEY,
      ADD_DIA,
    }

    /// <summary>
    /// Where the detail panel sits relative to the touch point, kept between frames so a drag keeps
    /// its side until it no longer fits.
    /// </summary>
    private enum DetailPositionType {
      TOP,
      LEFT,
      RIGHT,
    }

    /// <summary>
    /// The request stored by the speed-up dialog's buttons, which QuickStep reads and resets.
    /// </summary>
    private enum QuickExec {
      NONE,
      CLOSE,
      YES,
    }

    // 作成スロット追加
    private enum AddStockExec {
      NONE,
      CLOSE,
      YES,
    }
  }
}
