/*
 * Runs the cooking menu as a sub-scene. Awake lifts its cameras by a shared depth offset and
 * gathers the effect layers, and Drive then loads the UIO layouts, builds a pooled category tab
 * strip and a pooled food list, and sets up the 3D cook and dish. MainStep polls the mainButton_
 * field once per frame; button and event callbacks only set that field, so every user action runs
 * in order inside one loop. Cooking a food sends a server request while the cook animation plays,
 * applies the rewards to UserData, and then chains the result, level-up, unlock, player level-up
 * and story sub-scenes. When the menu closes, favourite changes made since entry are diffed
 * against a snapshot and sent in one request, and the tutorial entry points reuse the same init
 * and cook steps.
 */
namespace VelteRo
{
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;
  using UnityEngine.UI;
  using UnityEngine.EventSystems;

  /// <summary>
  /// クッキングメニュー
  /// </summary>
  public class CookMenu : SubScene
  {
    /// <summary>
    /// マスタデータ
    /// </summary>
    private MasterData masterData_;
    /// <summary>
    /// マテリアルデータ
    /// </summary>
    private MaterialData materialData_;
    /// <summary>
    /// ユーザーデータ
    /// </summary>
    private UserData userData_;
    /// <summary>
    /// メインフィールド
    /// </summary>
    private MainField mainField_;
    /// <summary>
    /// サウンド
    /// </summary>
    private Sound sound_;

    /// <summary>
    /// エフェクトカメラ1
    /// </summary>
    private Camera effectCamera1_;
    /// <summary>
    /// エフェクトカメラ2
    /// </summary>
    private Camera effectCamera2_;
    /// <summary>
    /// 3Dキャラレイヤー
    /// </summary>
    private Transform chara3DLayer_;
    /// <summary>
    /// 3Dエフェクトレイヤー
    /// </summary>
    private Transform effect3DLayer_;
    /// <summary>
    /// 経験値エフェクトレイヤー
    /// </summary>
    private Transform expEffectLayer_;
    /// <summary>
    /// フードレベルアップのエフェクトレイヤー
    /// </summary>
    private Transform foodLvupEffectLayer_;

    /// <summary>
    /// UIキャンバス
    /// </summary>
    private RectTransform uiCanvas_;
    /// <summary>
    /// ダイアログキャンバス
    /// </summary>
    private RectTransform dialogCanvas_;
    /// <summary>
    /// UIキャンバスのスケーラ
    /// </summary>
    private CanvasScaler uiCanvasScaler_;
    /// <summary>
    /// ダイアログキャンバスのスケーラ
    /// </summary>
    private CanvasScaler dialogCanvasScaler_;
    /// <summary>
    /// UIO再生用
    /// </summary>
    private GameObject uioPrefab_;
    /// <summary>
    /// 汎用白画像
    /// </summary>
    private Sprite defaultSprite_;
    /// <summary>
    /// ステータスウィンドウ
    /// </summary>
    private StatusWindow statusWindow_;

    /// <summary>
    /// UIOトップレイヤー
    /// </summary>
    private RectTransform uio_top_layer_;
    /// <summary>
    /// UIO料理作成レイヤー
    /// </summary>
    private RectTransform uio_makefood_layer_;
    /// <summary>
    /// UIOステータスウィンドウレイヤー
    /// </summary>
    private RectTransform uio_status_layer_;
    /// <summary>
    /// タッチマスク
    /// </summary>
    private GameObject touchMask_;

    /// <summary>
    /// UIO トップアーカイブ
    /// </summary>
    private UIOZipArchive uio_top_archive_;
    /// <summary>
    /// UIO トップ
    /// </summary>
    private UIOHelper uio_top_;
    /// <summary>
    /// UIO タブ
    /// </summary>
    private UIOHelper uio_tab_;
    /// <summary>
    /// UIO アイテム
    /// </summary>
    private UIOHelper uio_item_;
    /// <summary>
    /// UIO 料理の依頼画面
    /// </summary>
    private UIOHelper uio_makefood_;
    /// <summary>
    /// UIO 解放予定の料理画面
    /// </summary>
    private UIOHelper uio_makefood_conditions_;

    /// <summary>
    /// タブスクロール
    /// </summary>
    private SavingScrollObject tabScrollObj_;

    /// <summary>
    /// メインボタン
    /// </summary>
    private MainButton mainButton_;
    /// <summary>
    /// メインボタン
    /// </summary>
    private enum MainButton
    {
      /// <summary>
      /// NONE means no action is pending. MainStep resets the field to NONE after each handled
      /// action, including after actions that yield a whole coroutine, so any press stored while
      /// that coroutine ran is dropped at the reset.
      /// </summary>
      NONE,
      BACK,
      CATEGORY,
      FOOD,
      FAVORITE,
      /// <summary>
      /// Set by the make button in UpdateFoodWindow; MainStep answers it by running CreateFood to
      /// completion before it polls again.
      /// </summary>
      CREATE,
      /// <summary>
      /// Set by a material jump button after CreateJumpButton has written status and the UserData
      /// jump targets; MainStep then leaves its loop.
      /// </summary>
      JUMP,
      LIMITED,
      /// <summary>
      /// BUY_MONEY and BUY_DIA come from the status window's plus buttons and open the trade and
      /// payment dialogs from inside MainStep, not from inside the callback.
      /// </summary>
      BUY_MONEY,
      BUY_DIA,
    }

    /// <summary>
    /// ステータス
    /// </summary>
    public Status status { get; private set; }

    /// <summary>
    /// ステータス
    /// </summary>
    public enum Status
    {
      /// <summary>
      /// The status stays NORMAL unless a material jump button sets one of the two jump values just
      /// before MainButton.JUMP ends MainStep.
      /// </summary>
      NORMAL,
      /// <summary>
      /// Chosen when one of the material's kitchens is already placed in the user's kitchen
      /// setting; UserData then holds the kitchen, the food material and the interior id.
      /// </summary>
      JUMP_KITCHEN,
      /// <summary>
      /// Chosen when none of the material's kitchens is placed; only the interior of the first
      /// listed kitchen is stored as the target.
      /// </summary>
      JUMP_SETTING,
    }

    /// <summary>
    /// 選ばれているタブ
    /// </summary>
    private static int selectCategory_ = -1;
    /// <summary>
    /// 選ばれているタブインデックス
    /// </summary>
    private int selectCategoryIndex_;
    /// <summary>
    /// 選ばれているタブインデックス 一時バッファ
    /// </summary>
    private int tempCategoryIndex_;
    /// <summary>
    /// 選ばれている料理のインデックス
    /// </summary>
    private int selectIndex_;
    /// <summary>
    /// 選ばれている料理のインデックス 一時バッファ
    /// </summary>
    private int tempIndex_;
    /// <summary>
    /// 選ばれているアイテムのアイテムid
    /// </summary>
    private int selectFood_;
    /// <summary>
    /// 作成個数
    /// </summary>
    private int createNum_;

    /// <summary>
    /// タブグループ
    /// </summary>
    private System.Collections.Generic.List<MFoodGroup.One> tabGroup_ = new System.Collections.Generic.List<MFoodGroup.One>();

    /// <summary>
    /// タブのUIO
    /// </summary>
    private System.Collections.Generic.List<UIOHelper> tabUIOs_ = new System.Collections.Generic.List<UIOHelper>();
    /// <summary>
    /// タブのボタン
    /// </summary>
    private System.Collections.Generic.List<Button> tabButtons_ = new System.Collections.Generic.List<Button>();

    /// 選択される一時料理のオブジェクト
    private GameObject tempFoodObj_;
    /// <summary>
    /// 選択される料理のオブジェクト
    /// </summary>
    private GameObject selectFoodObj_;
    /// <summary>
    /// カレントカテゴリに表示されるアイテムidのリスト
    /// </summary>
    private System.Collections.Generic.List<int> itemIDs_ = new System.Collections.Generic.List<int>();
    /// <summary>
    /// カレントカテゴリに表示されるアイテムオブジェクトのリスト
    /// </summary>
    private System.Collections.Generic.List<GameObject> itemObjs_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// カレントカテゴリに表示されるアイテムのUIO管理
    /// </summary>
    private System.Collections.Generic.List<UIOHelper> itemUIOs_ = new System.Collections.Generic.List<UIOHelper>();
    /// <summary>
    /// スクロールオブジェクト
    /// </summary>
    private SavingScrollObject scrollObj_;
    /// <summary>
    /// アイテムリスト作成
    /// </summary>
    private IEnumerator createFoodList_;
    /// <summary>
    /// スクロールアイテムを押したか
    /// </summary>
    private bool isItemTouch_;

    /// <summary>
    /// ダイヤ アイコンマップ
    /// </summary>
    private System.Collections.Generic.Dictionary<int, Texture> diaIcons_ = new Dictionary<int, Texture>();

    /// <summary>
    /// クッキングキャラ
    /// </summary>
    private CharaModel cookingChara_;

    /// <summary>
    /// クッキングキャラのアニメーター
    /// </summary>
    private Animator cookingCharaAnim_;

    /// <summary>
    /// 料理皿のオブジェクト
    /// </summary>
    private GameObject cookingDishObj_;

    /// <summary>
    /// 料理皿のアニメーター
    /// </summary>
    private Animator cookingDishAnim_;

    /// <summary>
    /// 料理皿の料理表示マテリアル
    /// </summary>
    private Material cookingDishMaterial_;

    /// <summary>
    /// 食材1個用のクッキングエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffect1_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 食材2個用のクッキングエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffect2_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 食材3個用のクッキングエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffect3_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 食材4個用のクッキングエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffect4_ = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// 食材1個用の食材表示レンダラー
    /// </summary>
    private System.Collections.Generic.Dictionary<int, MeshRenderer> cookingEffectRenderer1_ = new System.Collections.Generic.Dictionary<int, MeshRenderer>();
    /// <summary>
    /// 食材2個用の食材表示レンダラー
    /// </summary>
    private System.Collections.Generic.Dictionary<int, MeshRenderer> cookingEffectRenderer2_ = new System.Collections.Generic.Dictionary<int, MeshRenderer>();
    /// <summary>
    /// 食材3個用の食材表示レンダラー
    /// </summary>
    private System.Collections.Generic.Dictionary<int, MeshRenderer> cookingEffectRenderer3_ = new System.Collections.Generic.Dictionary<int, MeshRenderer>();
    /// <summary>
    /// 食材4個用の食材表示レンダラー
    /// </summary>
    private System.Collections.Generic.Dictionary<int, MeshRenderer> cookingEffectRenderer4_ = new System.Collections.Generic.Dictionary<int, MeshRenderer>();

    /// <summary>
    /// 全てのクッキングエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffectAll_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 煙のエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffectSmoke_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 完成のエフェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> cookingEffectFinish_ = new System.Collections.Generic.List<GameObject>();
    /// <summary>
    /// 料理を作る演出が終わったか
    /// </summary>
    private bool endCookingCharaAction_ = false;

    /// <summary>
    /// サブシーンリスト
    /// </summary>
    private System.Collections.Generic.List<SubScene> subScenes_ = new System.Collections.Generic.List<SubScene>();

    /// <summary>
    /// ストーリー表示時に非表示にするオブジェクト
    /// </summary>
    private System.Collections.Generic.List<GameObject> activeObjects_ = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// 解放条件ウィンドウ位置更新コルーチン
    /// </summary>
    private IEnumerator updateFoodParentPosition;

    /// <summary>
    /// お金獲得エフェクト
    /// </summary>
    private System.Collections.Generic.List<GetParticleEffect> getMoneyEffect = new System.Collections.Generic.List<GetParticleEffect>();
    /// <summary>
    /// EXP獲得エフェクト
    /// </summary>
    private System.Collections.Generic.List<GetParticleEffect> getExpEffect = new System.Collections.Generic.List<GetParticleEffect>();
    /// <summary>
    /// リザルト画面のマネー要素着弾位置
    /// </summary>
    private Vector3 getMoneyTarget_;
    /// <summary>
    /// リザルト画面のExp要素発射位置
    /// </summary>
    private Vector3 getExpStart_;
    /// <summary>
    /// リザルト画面のExp要素着弾位置
    /// </summary>
    private Vector3 getExpTarget_;

    /// <summary>
    /// AWAKE
    /// </summary>
    private void Awake()
    {
      // Until the root is booted, this call starts the boot and returns, so no field is filled in;
      // none of the setup below runs on that pass.
      if (Root.IsRootBoot() == false)
      {
        Root.RootBoot();
        return;
      }
      // The singletons are cached once here and are used by every later step, including callbacks
      // that run long after Awake.
      masterData_ = MasterData.Get();
      materialData_ = MaterialData.Get();
      userData_ = UserData.Get();
      mainField_ = MainField.Get();
      sound_ = Sound.Get();

      Transform camera = this.transform.Find("Camera");
      // The value from Util.LargestCameraDepth is added to each camera's own depth, so the five
      // cameras keep their order among themselves while being shifted together; all of them share
      // the same viewport rect.
      float depth = Util.LargestCameraDepth();
      Rect rect = Util.ScreenViewPort();
      Camera tempCamera;

      tempCamera = camera.Find("FilterCamera").GetComponent<Camera>();
      tempCamera.depth += depth;
      tempCamera.rect = rect;

      tempCamera = camera.Find("CharaCamera").GetComponent<Camera>();
      tempCamera.depth += depth;
      tempCamera.rect = rect;

      tempCamera = camera.Find("UICamera").GetComponent<Camera>();
      tempCamera.depth += depth;
      tempCamera.rect = rect;

      effectCamera1_ = camera.Find("EffectCamera").GetComponent<Camera>();
      effectCamera1_.depth += depth;
      effectCamera1_.rect = rect;

      effectCamera2_ = camera.Find("EffectCamera2").GetComponent<Camera>();
      effectCamera2_.depth += depth;
      effectCamera2_.rect = rect;

      // These world positions are read once here. The reward particles fly from getExpStart_ to
      // the exp or money target, so moving EffectPosition at runtime would not change them.
      Transform effectPosition = camera.Find("EffectPosition");
      getMoneyTarget_ = effectPosition.Find("MoneyEffectTarget").position;
      getExpStart_ = effectPosition.Find("ExpEffectStart").position;
      getExpTarget_ = effectPosition.Find("ExpEffectTarget").position;


      // activeObjects_ collects the character layer, the UI canvas and the cooking and exp effect
      // layers; ShortStoryStep hides exactly these while a story with its own background plays,
      // and then restores them.
      this.chara3DLayer_ = this.transform.Find("3DChara/Chara");
      this.activeObjects_.Add(this.chara3DLayer_.gameObject);

      this.uiCanvas_ = this.transform.Find("UICanvas").GetComponent<RectTransform>();
      this.uiCanvasScaler_ = this.uiCanvas_.GetComponent<CanvasScaler>();
      this.activeObjects_.Add(this.uiCanvas_.gameObject);

      Transform rectMask = this.uiCanvas_.Find("RectMask");
      this.uio_top_layer_ = rectMask.Find("UIO_top").GetComponent<RectTransform>();
      this.uio_makefood_layer_ = rectMask.Find("UIO_makefood").GetComponent<RectTransform>();
      this.uio_status_layer_ = rectMask.Find("UIO_status").GetComponent<RectTransform>();

      // The touch mask starts hidden; CreateFood shows it so the list cannot be touched during
      // cooking, and the same object's Button acts as the skip control.
      this.touchMask_ = rectMask.Find("TouchMask").gameObject;
      this.touchMask_.SetActive(false);

      Transform view3DEffectLayerTransform = this.transform.Find("3DEffect");
      effect3DLayer_ = view3DEffectLayerTransform.Find("CookingEffect");
      activeObjects_.Add(effect3DLayer_.gameObject);

      expEffectLayer_ = view3DEffectLayerTransform.Find("ExpEffect");
      activeObjects_.Add(expEffectLayer_.gameObject);

      foodLvupEffectLayer_ = view3DEffectLayerTransform.Find("FoodLvup");
      // The food level-up layer stays hidden until CreateFood shows it for a level 2 or level 3
      // gain.
      foodLvupEffectLayer_.gameObject.SetActive(false);

      GameObject effectFood;
      MeshRenderer effectFoodRenderer;

      // The seven star objects are shared between the ingredient-count groups: one ingredient uses
      // object 1; two use 2 and 3; three use 1, 4 and 5; four use 2, 3, 6 and 7. The renderer
      // tables map the ingredient index to the Item renderer. For three ingredients, index 0 goes
      // to object 5, index 1 to object 1 and index 2 to object 4, so each table holds keys 0 to
      // n-1 for its count.
      effectFood = effect3DLayer_.Find("1").gameObject;
      cookingEffect1_.Add(effectFood);
      cookingEffect3_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_1_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer1_[0] = effectFoodRenderer;
      cookingEffectRenderer3_[1] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("2").gameObject;
      cookingEffect2_.Add(effectFood);
      cookingEffect4_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_2_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer2_[1] = effectFoodRenderer;
      cookingEffectRenderer4_[2] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("3").gameObject;
      cookingEffect2_.Add(effectFood);
      cookingEffect4_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_3_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer2_[0] = effectFoodRenderer;
      cookingEffectRenderer4_[1] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("4").gameObject;
      cookingEffect3_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_4_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer3_[2] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("5").gameObject;
      cookingEffect3_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_5_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer3_[0] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("6").gameObject;
      cookingEffect4_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_6_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer4_[3] = effectFoodRenderer;

      effectFood = effect3DLayer_.Find("7").gameObject;
      cookingEffect4_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);
      effectFoodRenderer = effectFood.transform.Find("star_7_1/Item").GetComponent<MeshRenderer>();
      cookingEffectRenderer4_[0] = effectFoodRenderer;

      // The smoke and finish effects belong to no count group and are switched on separately
      // during the cooking animation.
      effectFood = effect3DLayer_.Find("Smoke").gameObject;
      cookingEffectSmoke_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);

      effectFood = effect3DLayer_.Find("Finish").gameObject;
      cookingEffectFinish_.Add(effectFood);
      cookingEffectAll_.Add(effectFood);

      // Every effect starts hidden; CookingCharaAction turns on the pieces it needs, and
      // HideCookingChara or FinishCookAnimation turns them off again.
      foreach (GameObject objectCookingEffect in cookingEffectAll_)
      {
        objectCookingEffect.SetActive(false);
      }
    }

    /// <summary>
    /// 開放処理
    /// </summary>
    public override void Release()
    {
      // The list-building coroutine is stopped before the scroll is released because it adds rows
      // to scrollObj_. Reward effects are released with the default funcExec of false, so their
      // callbacks do not run on teardown.
      this.ReleaseCreateFood();
      this.ReleaseScroll();
      this.ReleaseUIO();

      this.ReleaseSubScenes();
      this.ReleaseRewardIcon();
      this.ReleaseCookObjects();
      this.ReleaseGetRewardEffect();

      if (this.statusWindow_ != null)
      {
        this.statusWindow_.Release();
        this.statusWindow_ = null;
      }
    }

    /// <summary>
    /// サブシーンの開放処理
    /// </summary>
    private void ReleaseSubScenes()
    {
      // Frees any dialog or effect sub-scene that is still registered, which covers a menu torn
      // down while one of the step coroutines is waiting on a sub-scene.
      SubScene.ReleaseSubScene(this.subScenes_);
    }

    /// <summary>
    /// メインコルーチン
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    public override IEnumerator Drive()
    {
      // 初期化
      yield return Init();

      // ユーザー操作
      yield return MainStep();

      // 料理のお気に入りで変更があれば更新する
      if (CheckUpdateFoodFav())
      {
        // The diff runs only after MainStep has returned, so every favourite toggle made during
        // the visit goes out as one request on exit; its outcome does not change what Drive does
        // next.
        yield return FoodFav();
      }
    }

    /// <summary>
    /// Runs after the frame's Update calls and prunes finished reward effects. CreateFood's wait
    /// for both effect lists to empty depends on this pruning.
    /// </summary>
    private void LateUpdate()
    {
      UpdateGetRewardEffect();
    }

    #region 初期化

    /// <summary>
    /// 初期化
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator Init()
    {
      // The snapshot must be taken before any user action, because CheckUpdateFoodFav compares the
      // favourites at exit against this copy.
      FoodFavBackup();

      // UIO読み込み
      if (!this.LoadUIO())
      {
        // When the archive cannot be loaded, Init ends here, so no list, cook character or dish is
        // created; Drive still goes on to MainStep afterwards.
        yield break;
      }

      // The slide-in animation runs as its own coroutine and is not awaited, so it plays while the
      // food list and the cook objects are being prepared.
      StartCoroutine(this.ShowListWindow());

      // 料理リスト作成(途中)
      this.StartCreateFood();

      // Chara描画準備
      yield return CreateCookObjects();
    }

    #endregion

    #region UIO

    /// <summary>
    /// UIO読み込み
    /// </summary>
    /// <returns>成功ならtrue</returns>
    private bool LoadUIO()
    {
      // The prefab and the default sprite are loaded before the layouts because the UIO loaders
      // and several fallbacks use them.
      this.uioPrefab_ = UIOHelper.UIOPrefab();
      this.defaultSprite_ = Util.LoadDefaultSprite();

      // The tab scroll is built only after the layouts exist, since its geometry comes from spots
      // in uio_top_ and its clones use the archive's textures.
      if (!this.LoadUIOMakefood())
      {
        return false;
      }

      CreateTabScroll();
      return true;
    }

    /// <summary>
    /// UIOクッキング読み込み
    /// </summary>
    /// <returns>成功ならtrue</returns>
    private bool LoadUIOMakefood()
    {
      // Archive読み込み
      this.uio_top_archive_ = UIOZipDataHolder.CreateMakefoodInterior();
      // A null archive makes LoadUIO and then Init stop early.
      if (this.uio_top_archive_ == null)
      {
        return false;
      }
      // 3D描画などなく同じテクスチャなのでまとめる
      UIOZipArchive archive = this.uio_top_archive_;
      // All five layouts are read from one archive dictionary by file name. The Dictionary indexer
      // throws KeyNotFoundException if a name is not in the archive.
      System.Collections.Generic.Dictionary<string, byte[]> dictionary = archive.archive;
      Texture[] textures = archive.textures;

      // トップレイヤー
      string uio_top_file = "01_restaurant_top.uio";
      this.uio_top_ = UIOHelper.LoadBinary(uio_top_file, dictionary[uio_top_file], this.uiCanvasScaler_, this.uio_top_layer_, this.uioPrefab_, false);
      this.uio_top_.Setup(textures);
      this.uio_top_.ChangeSpotTag("help_on_off", 0, 0, true);

      string uio_tab_file = "01_makefood_categorytub.uio";
      // The tab and item layouts are loaded with true as the last argument, are never given Setup
      // here and are hidden; they serve only as templates that CreateTabScroll and CreateFoodList
      // clone for each pooled tab and row.
      this.uio_tab_ = UIOHelper.LoadBinary(uio_tab_file, dictionary[uio_tab_file], this.uiCanvasScaler_, this.uio_top_layer_, this.uioPrefab_, true);
      this.uio_tab_.SetActive(false);

      string uio_item_file = "01_makefood_iteminfo.uio";
      this.uio_item_ = UIOHelper.LoadBinary(uio_item_file, dictionary[uio_item_file], this.uiCanvasScaler_, this.uio_top_layer_, this.uioPrefab_, true);
      this.uio_item_.SetActive(false);

      string uio_makefood_file = "01_foodmission_window_1.uio";
      // The order window and the unlock-condition window share uio_makefood_layer_ and both start
      // hidden; IsOpenFoodMission treats either being active as "a food window is open".
      this.uio_makefood_ = UIOHelper.LoadBinary(uio_makefood_file, dictionary[uio_makefood_file], this.uiCanvasScaler_, this.uio_makefood_layer_, this.uioPrefab_, false);
      this.uio_makefood_.Setup(textures);
      this.uio_makefood_.SetActive(false);

      string uio_cooking_file = "01_makefood_conditions.uio";
      this.uio_makefood_conditions_ = UIOHelper.LoadBinary(uio_cooking_file, dictionary[uio_cooking_file], this.uiCanvasScaler_, this.uio_makefood_layer_, this.uioPrefab_, false);
      this.uio_makefood_conditions_.Setup(textures);
      this.uio_makefood_conditions_.SetActive(false);

      this.statusWindow_ = new StatusWindow(this.uio_status_layer_, this.uiCanvasScaler_);
      // The status window callbacks only record the request; MainStep opens the dialog on its next
      // poll.
      this.statusWindow_.SetButtonFunc(StatusWindow.ButtonNo.MONEY_PLUS, () =>
      {
        this.mainButton_ = MainButton.BUY_MONEY;
      });
      this.statusWindow_.SetButtonFunc(StatusWindow.ButtonNo.DIA_PLUS, () =>
      {
        this.mainButton_ = MainButton.BUY_DIA;
      });
      this.statusWindow_.Update();

      return true;
    }

    /// <summary>
    /// UIO開放処理
    /// </summary>
    private void ReleaseUIO()
    {
      // The tab template is released here, and ReleaseTabScroll then releases the per-tab clones
      // and the scroll that holds them.
      UIOHelper.Release(ref this.uio_top_);
      UIOHelper.Release(ref this.uio_tab_);
      UIOHelper.Release(ref this.uio_item_);
      this.ReleaseTabScroll();

      UIOHelper.Release(ref this.uio_makefood_);
      UIOHelper.Release(ref this.uio_makefood_conditions_);
    }
    #endregion

    #region タブ

    /// <summary>
    /// Sizes come from layout spots. Spacing is the gap between the first tab's right edge and the
    /// second tab's left edge; if tab_area_1 has x 20 and width 100 and tab_area_2 has x 130, the
    /// spacing is 10. Padding is the first tab's offset inside scroll_area_1 and is used for both
    /// sides.
    /// </summary>
    private void CreateTabScroll()
    {
      // エリア生成
      Rect tabArea;
      tabArea = new Rect();
      UIO.UIOSpot scrollArea = this.uio_top_.FindSpot("scroll_area_1");
      UIO.UIOSpot tabFirst = this.uio_top_.FindSpot("tab_area_1");
      UIO.UIOSpot tabSecond = this.uio_top_.FindSpot("tab_area_2");
      tabArea.x = tabFirst.m_x;
      tabArea.y = tabFirst.m_y;
      tabArea.width = tabFirst.m_width;
      tabArea.height = tabFirst.m_height;

      // スクロール生成
      this.tabScrollObj_ = new SavingScrollObject(this.uio_top_layer_, scrollArea.m_width, scrollArea.m_height, false);
      // The spot's y is negated when it is passed to the scroll position, as the same spot values
      // are negated for the food list and for the slide animation.
      this.tabScrollObj_.Position(scrollArea.m_x, -scrollArea.m_y);
      this.tabScrollObj_.MovementType(ScrollRect.MovementType.Clamped);
      this.tabScrollObj_.NormalizedPosition(0);
      // 引き算
      int space = tabSecond.m_x - (tabFirst.m_x + tabFirst.m_width);
      this.tabScrollObj_.Spacing(space);
      // 引き算
      int padW = tabFirst.m_x - scrollArea.m_x;
      int padH = tabFirst.m_y - scrollArea.m_y;
      this.tabScrollObj_.Padding(padW, padW, padH, padH);

      // 有効なタブを取得
      this.tabGroup_ = userData_.EnableFoodTab();

      // タブ保持前にアクセスされた場合
      if (selectCategory_ < 0)
      {
        // selectCategory_ is static, so the chosen tab carries over to the next time the menu
        // opens; the -1 start value sends the first opening to the master default tab.
        selectCategory_ = masterData_.mUtility.default_food_tab;
      }

      // 選択タブIDからインデックスを得る
      this.selectCategoryIndex_ = 0;
      // When the stored tab id is not among the enabled tabs, the index stays 0. The id is then
      // reset from the index, so this step needs at least one enabled tab.
      for (int i = 0; i < this.tabGroup_.Count; i++)
      {
        if (selectCategory_ == tabGroup_[i].food_group)
        {
          this.selectCategoryIndex_ = i;
          break;
        }
      }

      // 見つからなかった場合に備えて選択タブIDをインデックスに合わせる
      selectCategory_ = this.tabGroup_[this.selectCategoryIndex_].food_group;

      // Ten tab objects are built whatever the number of tabs. ObjectCommit sets the logical
      // count, and UpdateScrollTab binds a pooled object index to a tab data index each time an
      // entry comes into view.
      for (int i = 0; i < 10; ++i)
      {
        GameObject tabObject = new GameObject();
        RectTransform rectTf = tabObject.AddComponent<RectTransform>();
        tabObject.name = (i + 1).ToString();

        // Each clone gets the archive textures and a button on its bt_cate_all spot; the button's
        // listener is attached later, in UpdateScrollTab, because the tab index it serves changes
        // as the strip scrolls.
        UIOHelper tabUio = this.uio_tab_.Clone(this.uiCanvasScaler_, rectTf, this.uioPrefab_, false);
        tabUio.Setup(this.uio_top_archive_.textures);
        tabUio.SetScrollPosition(720);
        rectTf.sizeDelta = new Vector2(tabArea.width, tabArea.height);

        GameObject buttonObject = tabUio.CreateSpotObject("bt_cate_all", true);
        Button tabButton = UIHelper.CreateButton(buttonObject);

        this.tabScrollObj_.AddObject(tabObject, tabArea.width, tabArea.height, UpdateScrollTab);

        this.tabUIOs_.Add(tabUio);
        this.tabButtons_.Add(tabButton);
      }

      this.tabScrollObj_.ObjectCommit(this.tabGroup_.Count);
      this.tabScrollObj_.SetFitSize();
    }
    /// <summary>
    /// タブをリサイズする
    /// CreateTabScrollを参照
    /// </summary>
    private void TabResize()
    {
      // Only the tab count is compared. When enabling a new tab changes the count, the stored list
      // is replaced and the scroll is resized to fit it.
      System.Collections.Generic.List<MFoodGroup.One> tabGroup = this.userData_.EnableFoodTab();
      if (tabGroup.Count != this.tabGroup_.Count)
      {
        this.tabGroup_ = tabGroup;
        this.tabScrollObj_.Resize(this.tabGroup_.Count);
        this.tabScrollObj_.SetFitSize();
      }
    }

    private void CreateTabButton(UIOHelper uio, Button button, int index)
    {
      // Pooled buttons are rebound whenever they show another tab, so the old listener is removed
      // first; otherwise one click would also fire the earlier tabs' handlers.
      button.onClick.RemoveAllListeners();
      button.onClick.AddListener(() => 
      {
        // The closure stores the data index for MainStep and updates the highlight straight away,
        // so the tab looks selected before the list is rebuilt on the next frame.
        this.mainButton_ = MainButton.CATEGORY;

        this.tempCategoryIndex_ = index;

        UpdateTab(uio, button);
      });
    }

    private void UpdateScrollTab(int index, int count)
    {
      MFoodGroup.One food_group = this.tabGroup_[count];
      UIOHelper uio = this.tabUIOs_[index];
      Button button = this.tabButtons_[index];

      // Image tabs get the group's On icon on dummy_cate_on and its Off icon on dummy_cate_off,
      // each falling back to the default sprite's texture when MainField returns null. Text tabs
      // clear both textures and show the group name, using pattern state 1 instead of 0.
      if (food_group.is_image)
      {
        Texture2D off_img = this.mainField_.GetFoodGroupOnIcon(food_group.food_group);
        if (null == off_img)
        {
          off_img = this.defaultSprite_.texture;
        }

        uio.SetTexture("dummy_cate_on", off_img);

        Texture2D on_img = this.mainField_.GetFoodGroupOffIcon(food_group.food_group);
        if (null == on_img)
        {
          on_img = this.defaultSprite_.texture;
        }
        uio.SetTexture("dummy_cate_off", on_img);

        uio.ChangeSpotTag("pattern_on", 0, 0, true);
        uio.ChangeSpotTag("pattern_off", 0, 0, true);
      }
      else
      {
        uio.SetTexture("dummy_cate_on", null);
        uio.SetTexture("dummy_cate_off", null);
        uio.SetText("txt_cate_on", food_group.name);
        uio.SetText("txt_cate_off", food_group.name);

        uio.ChangeSpotTag("pattern_on", 1, 0, true);
        uio.ChangeSpotTag("pattern_off", 1, 0, true);
      }

      this.CreateTabButton(uio, button, count);
      // The tab at selectCategoryIndex_ is drawn in state 1 and is made non-interactable so it
      // cannot be pressed again; every other tab is reset to state 0 and can be clicked.
      if (count == this.selectCategoryIndex_)
      {
        uio.ChangeSpotTag("bt_cate_all", 1, 0, true);
        button.interactable = false;
      }
      else
      {
        uio.ChangeSpotTag("bt_cate_all", 0, 0, true);
        button.interactable = true;
      }
    }

    private void UpdateTab(UIOHelper uio, Button button)
    {
      // カテゴリを操作可能にする
      for (int i = 0; i < this.tabUIOs_.Count; i++)
      {
        // Every pooled tab is reset first, because the previously selected tab may sit in any
        // pooled slot.
        this.tabUIOs_[i].ChangeSpotTag("bt_cate_all", 0, 0, true);
        this.tabButtons_[i].interactable = true;
      }

      // カレントカテゴリを操作不能にする
      uio.ChangeSpotTag("bt_cate_all", 1, 0, true);
      button.interactable = false;
    }

    private void ReleaseTabScroll()
    {
      // The tab clones are released through the list, the button references are dropped, and then
      // the scroll object holding the tab GameObjects is released.
      UIOHelper.Release(this.tabUIOs_);
      this.tabButtons_.Clear();
      SavingScrollObject.Release(ref this.tabScrollObj_);
    }
    #endregion

    #region Scroll
    /// <summary>
    /// メインの制御
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator MainStep()
    {
      // InitMain may already queue a FOOD action for a requested food, and the loop handles it on
      // its first pass.
      InitMain();
      // 最初の初期化
      while (true)
      {
        // メインボタンが押された
        if (this.mainButton_ != MainButton.NONE)
        {
          // BACK first closes an open food window and stays in the loop; only a BACK with no
          // window open leaves the menu.
          if (this.mainButton_ == MainButton.BACK)
          {
            this.sound_.PlaySe(Sound.SeID.CANCEL);

            if (this.IsOpenFoodMission())
            {
              this.HideFoodMission();
            }
            else
            {
              break;
            }
          }
          // カテゴリボタンが押された
          else if (this.mainButton_ == MainButton.CATEGORY)
          {
            this.sound_.PlaySe(Sound.SeID.TAB);
            // カテゴリ入替
            this.selectCategoryIndex_ = this.tempCategoryIndex_;
            selectCategory_ = this.tabGroup_[this.selectCategoryIndex_].food_group;

            this.ResetFoodList();

            this.HideFoodMission();
          }
          // フードボタンが押された
          else if (this.mainButton_ == MainButton.FOOD)
          {
            // プッシュしたら強制依頼リセット
            if (0 < this.userData_.orderFood)
            {
              this.userData_.orderFood = 0;
            }
            else
            {
              this.sound_.PlaySe(Sound.SeID.BUTTON);
            }

            // フードのUIO更新
            this.selectIndex_ = this.tempIndex_;
            // tempIndex_ is a position in itemIDs_, and tempFoodObj_ is the pooled row that was
            // pressed; the row is kept so the unlock popup can follow it on screen.
            this.selectFood_ = this.itemIDs_[this.selectIndex_];
            this.selectFoodObj_ = this.tempFoodObj_;
            // A food that can be made opens the order and recipe-unlock windows; otherwise only
            // the parent-unlock popup is shown, and only if the food has a parent.
            if (this.userData_.CanCreateFood(this.selectFood_))
            {
              this.UpdateFoodWindow();
              this.UpdateFoodMissionWindow();
            }
            // 作成不可能
            else
            {
              this.UpdateFoodParent();
            }
          }
          // フードのお気に入りが押された
          else if (this.mainButton_ == MainButton.FAVORITE)
          {
            // 選択したお気に入りボタンからアイテムidを求める
            int favItemId = this.itemIDs_[this.tempIndex_];
            if (this.userData_.IsFavFood(favItemId))
            {
              this.sound_.PlaySe(Sound.SeID.CANCEL);
              this.userData_.RemoveFavFood(favItemId);
            }
            else
            {
              this.sound_.PlaySe(Sound.SeID.BUTTON);
              this.userData_.AddFavFood(favItemId);
            }
          }
          // 料理作成ボタンが押された yield returnで待つためupdateの外でやる
          else if (this.mainButton_ == MainButton.CREATE)
          {
            yield return this.CreateFood();
          }
          // 食材のキッチンへ
          else if (this.mainButton_ == MainButton.JUMP)
          {
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            this.HideFoodMission();
            break;
          }
          // 限定のボタンが押された
          else if (this.mainButton_ == MainButton.LIMITED)
          {
            // Shown when a material's level limit is above the player's level; 17 is the dialog
            // pattern passed on unchanged.
            yield return DialogStep(ConstText.LimitedFoodMaterial(), 17);
          }
          // 通貨変換
          else if (this.mainButton_ == MainButton.BUY_MONEY)
          {
            yield return this.TradeDialogStep();
          }
          // 課金
          else if (this.mainButton_ == MainButton.BUY_DIA)
          {
            yield return this.PaymentDialogStep();
          }
          this.mainButton_ = MainButton.NONE;
        }
        yield return null;
      }
      // After the loop ends by BACK or JUMP, the list slides out before MainStep returns.
      yield return this.HideListWindow();
    }

    /// <summary>
    /// 画面初変更
    /// </summary>
    private void InitMain()
    {
      // The top layer is switched on here; CreateFood also switches it back on at its end and on
      // its error paths.
      this.uio_top_layer_.gameObject.SetActive(true);

      // フィルター
      Button button = this.transform.Find("FilterCanvas/Filter").GetComponent<Button>();
      // The full-screen filter acts as a back button by queueing BACK.
      button.onClick.AddListener(() =>
      {
        this.mainButton_ = MainButton.BACK;
      });

      this.mainButton_ = MainButton.NONE;

      // 常に料理見れるルートの場合はそれを表示してあげる
      if (0 < userData_.orderFood && this.itemIDs_.Contains(userData_.orderFood))
      {
        this.tempIndex_ = this.itemIDs_.IndexOf(userData_.orderFood);
        this.tempFoodObj_ = this.itemObjs_[this.tempIndex_ % this.itemObjs_.Count];

        this.mainButton_ = MainButton.FOOD;
      }
    }

    /// <summary>
    /// 料理リスト作成
    /// </summary>
    private void StartCreateFood()
    {
      // Any earlier builder is stopped first, so two coroutines never add rows to the list at the
      // same time.
      this.ReleaseCreateFood();
      this.createFoodList_ = this.CreateFoodList();

      StartCoroutine(this.createFoodList_);
    }

    /// <summary>
    /// 料理リスト作成終了
    /// </summary>
    private void ReleaseCreateFood()
    {
      if (createFoodList_ != null)
      {
        StopCoroutine(this.createFoodList_);
        this.createFoodList_ = null;
      }

    }

    /// <summary>
    /// 料理リスト作成
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator CreateFoodList()
    {
      // The old scroll and its rows are released before a new scroll is created in the same layer.
      this.ReleaseScroll();

      // エリア生成
      UIO.UIOSpot spot = this.uio_top_.FindSpot("scroll_area_2");
      {
        // エリア生成
        // 分配
        UIO.UIOSpot area1 = this.uio_top_.FindSpot("spot_foodarea1");
        UIO.UIOSpot area2 = this.uio_top_.FindSpot("spot_foodarea2");
        // The padding and spacing are worked out as for the tabs, but the bottom padding is 0; if
        // spot_foodarea1 is 16 units right of scroll_area_2, both side paddings are 16.
        int padW = area1.m_x - spot.m_x;
        int padH = area1.m_y - spot.m_y;
        int space = area2.m_x - (area1.m_x + area1.m_width);

        this.scrollObj_ = new SavingScrollObject(this.uio_top_layer_, spot.m_width, spot.m_height, false);
        this.scrollObj_.Position(spot.m_x, -spot.m_y).Padding(padW, padW, padH, 0).Spacing(space);
      }

      // アイテムリスト作成
      this.CreateItemList();

      // 白作る
      Sprite whiteSprit = Util.LoadWhiteSprite();
      Font textFont = this.materialData_.GetTextFont(0);

      int obj_count = 0;
      // Eight pooled rows serve any number of foods, and UpdateFoodListOne rebinds them to data
      // entries as the list scrolls.
      for (int i = 0; i < 8; ++i)
      {
        GameObject obj = new GameObject();
        RectTransform rectTf = obj.AddComponent<RectTransform>();
        obj.name = (i + 1).ToString();

        // 初期化をしてスクロールに追加
        UIOHelper uio = this.uio_item_.Clone(this.uiCanvasScaler_, rectTf, this.uioPrefab_, false);
        uio.Setup(this.uio_top_archive_.textures);
        uio.SetScrollPosition(720);

        int width = uio.m_uioScene.m_width;
        int height = uio.m_uioScene.m_height;

        // The click and favourite spot objects are created once per row; UpdateFoodListOne finds
        // them later by their spot names and replaces their handlers.
        GameObject clickObj = uio.CreateSpotObject("bt_choicefood", true);
        EventTrigger clickTrigger = UIHelper.CreateEventTrigger(clickObj);
        GameObject favObj = uio.CreateSpotObject("favorite_onoff", true);
        Button favButton = UIHelper.CreateButton(favObj);

        this.scrollObj_.AddObject(obj, new Vector2(width, height), UpdateFoodListOne);

        this.itemObjs_.Add(obj);
        this.itemUIOs_.Add(uio);
        obj.SetActive(false);

        // 2つ読む度に折る
        if (++obj_count == 2)
        {
          yield return null;
          obj_count = 0;
        }
      }

      // 最後に減らすコミット
      this.scrollObj_.ObjectCommit(this.itemIDs_.Count);
      // The field is cleared once the work is done, so a later ReleaseCreateFood has no finished
      // coroutine to stop.
      this.createFoodList_ = null;
    }
    /// <summary>
    /// アイテムリスト作成
    /// </summary>
    private void CreateItemList()
    {
      this.itemIDs_.Clear();

      // isAll stays true only for an ordinary category tab when there is no requested food. It
      // lets the first recipe whose parent level is not met into the list and then turns itself
      // off, so later locked recipes are skipped.
      bool isAll = true;

      // 依頼された料理がある場合はそのタブを選ぶ
      if (0 < this.userData_.orderFood)
      {
        MFood.One food = this.masterData_.mFood.Get(this.userData_.orderFood);
        for (int i = 0; i < this.tabGroup_.Count; ++i)
        {
          if (food.food_group.Contains(this.tabGroup_[i].food_group))
          {
            this.selectCategoryIndex_ = i;
            break;
          }
        }

        // そのためにタブは全てを見せることができない
        isAll = false;
      }

      int category = this.tabGroup_[this.selectCategoryIndex_].food_group;
      System.Collections.Generic.List<int> recipes = new System.Collections.Generic.List<int>();
      // 全てなら全部いれなきゃダメ
      if (this.masterData_.mUtility.cook_tab_all == category)
      {
        var temp = 
          new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, MFood.One>>(masterData_.mFood.dict);
          
        foreach (var i in temp.OrderBy((s) => s.Value.sort).ThenBy((s) => s.Key))
        {
          recipes.Add(i.Value.food_id);
        }

        isAll = false;
      }
      // 作れる料理だけ
      else if (this.masterData_.mUtility.cook_tab_enough == category)
      {
        var temp = 
          new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, MFood.One>>(this.masterData_.mFood.dict);
          
        foreach (var i in temp.OrderBy((s) => s.Value.sort).ThenBy((s) => s.Key))
        {
          if (this.userData_.IsEnoughCreateFoodMaterial(i.Value.food_id))
          {
            recipes.Add(i.Value.food_id);
          }
        }

        isAll = false;
      }
      // お気に入りタブ (タブタイプから見る)
      else if (this.masterData_.mUtility.cook_tab_fav == category)
      {
        foreach (var i in this.userData_.favFood)
        {
          recipes.Add(i);
        }

        isAll = false;
      }
      // 履歴タブ (タブタイプから見る)
      else if (this.masterData_.mUtility.cook_tab_history == category)
      {
        recipes.AddRange(this.userData_.foodHistory);

        isAll = false;
      }
      else
      {
        var temp = 
          new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int, MFood.One>>(this.masterData_.mFood.dict);
          
        foreach (var val in temp.OrderBy((s) => s.Value.sort).ThenBy((s) => s.Key))
        {
          MFood.One master = val.Value;
          // An ordinary tab lists each food whose group list contains the tab id, so a food in
          // several groups appears under each of those tabs.
          if (!master.food_group.Contains(category))
          {
            continue;
          }

          recipes.Add(master.food_id);
        }
      }

      // リストに格納
      foreach (System.Int32 recipe in recipes)
      {
        // 拡張レシピは条件を見ずに格納
        if (!this.userData_.extendRecipe.Contains(recipe))
        {
          // 料理は条件付きのものがある
          MFood.One master = this.masterData_.mFood.Get(recipe);
          // A recipe is skipped when its limit_lv is 0 or less, or when the player's level is
          // below it. With limit_lv 5, a level 4 player does not see it, and a limit of 0 hides it
          // for everyone.
          if (master.limit_lv <= 0 || this.userData_.playerLv < master.limit_lv)
          {
            continue;
          }

          // For a recipe whose parent is below parent_lv: with isAll true the first such recipe is
          // kept and the flag is cleared; once the flag is false, every other one is skipped.
          if (0 < master.parent && userData_.FoodLv(master.parent) < master.parent_lv)
          {
            if (!isAll)
            {
              continue;
            }
            else
            {
              isAll = false;
            }
          }
        }

        // リストに格納
        this.itemIDs_.Add(recipe);
      }
    }

    /// <summary>
    /// 料理のリスト更新
    /// </summary>
    /// <param name="index">何番目のオブジェクトか</param>
    /// <param name="count">何番目の料理か</param>
    private void UpdateFoodListOne(int index, int count)
    {
      // itemIDsをアイテムユニークでつかってるので正しい値
      int item_id = this.itemIDs_[count];
      // index picks the pooled row and its UIO; count picks the food in itemIDs_.
      MFood.One item = this.masterData_.mFood.Get(item_id);
      // アイテム作成ぶんをもらう
      GameObject obj = this.itemObjs_[index];
      UIOHelper uio = this.itemUIOs_[index];

      int item_lv = this.userData_.FoodLv(item_id);

      // 製作条件を満たしてるか
      bool enableCreate = true;
      // A locked food shows its parent's name, using the two-line pattern when name2 is not empty,
      // and the star level that unlocks it.
      if (0 < item.parent && this.userData_.FoodLv(item.parent) < item.parent_lv)
      {
        enableCreate = false;
        MFood.One parent = this.masterData_.mFood.Get(item.parent);
        uio.ChangeSpotTag("pattern_name", string.Empty != parent.name2 ? 1 : 0, 0, true);
        uio.SetText("txt_name_01", parent.name);
        uio.SetText("txt_name_02", parent.name2);
        uio.SetText("txt00000", string.Format("★{0}で解放", item.parent_lv));
      }
      uio.ChangeSpotTag("pattern_ryouri", enableCreate ? 0 : 1, 0, true);

      // クリックイベント
      EventTrigger clickTrigger = obj.transform.Find("bt_choicefood").GetComponent<EventTrigger>();
      // The handlers are rebuilt on every bind because the captured index and count change
      // whenever the row is reused.
      this.CreateItemEvent(clickTrigger, index, count);

      // お気に入り
      Button favButton = obj.transform.Find("favorite_onoff").GetComponent<Button>();
      // Locked foods get a favourite button with no listener, and their favourite mark is set to
      // the hidden state 2 further down.
      this.CreateFavButton(favButton, count, enableCreate);

      // アイコン
      uio.SetTexture("dthumb_menu", this.mainField_.GetFoodIcon(item_id));

      if (enableCreate)
      {
        // For makeable foods the first title pattern shows the name and the second is set to 2;
        // locked foods use the opposite pair, and their name goes into the _3 and _4 text fields.
        uio.ChangeSpotTag("pattern_title", string.Empty != item.name2 ? 1 : 0,
                          0, true);
        uio.ChangeSpotTag("pattern_title_2", 2, 0, true);

        uio.SetText("txt_foodname", item.name);
        uio.SetText("txt_foodname_2", item.name2);
        uio.SetNumber("num_gamemoney", item.create_money);
        uio.SetNumber("num_exp", this.userData_.SkillEffectedFoodCreateExp(item_id));
        uio.ChangeSpotTag("favorite_onoff", this.userData_.IsFavFood(item_id) ? 1 : 0,
                          0, true);
        // The new mark shows while the create count is 0, and the check mark shows when the user
        // has enough materials for one batch.
        uio.ChangeSpotTag("new_onoff", 0 == this.userData_.FoodCreateCount(item_id) ? 1 : 0,
                          0, true);
        uio.ChangeSpotTag("onoff_check", this.userData_.IsEnoughCreateFoodMaterial(item_id) ? 1 : 0,
                          0, true);
      }
      else
      {
        uio.ChangeSpotTag("pattern_title", 2, 0, true);
        uio.ChangeSpotTag("pattern_title_2", string.Empty != item.name2 ? 1 : 0,
                          0, true);                

        uio.SetText("txt_foodname_3", item.name);
        uio.SetText("txt_foodname_4", item.name2);
        uio.ChangeSpotTag("favorite_onoff", 2, 0, true);
        uio.ChangeSpotTag("new_onoff", 0, 0, true);
        uio.ChangeSpotTag("onoff_check", 0, 0, true);
      }

      int itemNum = this.userData_.HaveFoodNum(item_id);
      // The owned count is capped for display: 150 owned shows 99 with pattern 2, and 12 owned
      // shows 12 with pattern 1.
      if (99 < itemNum)
      {
        uio.ChangeSpotTag("pattern_possess", 2, 0, true);
        uio.SetNumber("num_possession", 99);
      }
      else
      {
        uio.ChangeSpotTag("pattern_possess", 1, 0, true);
        uio.SetNumber("num_possession", itemNum);
      }

      // スキル効果による貢献度アップ表示
      if (userData_.IsEffectedSkillDance())
      {
        if (userData_.skillFactorAddFoodResult.ContainsKey(item_id))
        {
          var res = userData_.skillFactorAddFoodResult[item_id];
          if (0 < res.exp || 0 < res.exp_rate)
          {
            uio.ChangeSpotTag("onoff_up", 1, 0, true);
            return;
          }
        }
        foreach (var foodGroup in item.food_group)
        {
          if (userData_.skillFactorAddFoodGroupResult.ContainsKey(foodGroup))
          {
            var res = userData_.skillFactorAddFoodGroupResult[foodGroup];
            if (0 < res.exp || 0 < res.exp_rate)
            {
              uio.ChangeSpotTag("onoff_up", 1, 0, true);
              return;
            }
          }
        }
      }
      // どちらでもない場合
      uio.ChangeSpotTag("onoff_up", 0, 0, true);
    }

    /// <summary>
    /// 料理リストの操作イベント作成
    /// </summary>
    /// <param name="trigger">イベントトリガー</param>
    /// <param name="index">何番目のオブジェクトか</param>
    /// <param name="count">何番目の料理か</param>
    private void CreateItemEvent(EventTrigger trigger, int index, int count)
    {
      // The row's EventTrigger is cleared before rebinding so the earlier entries with stale
      // indexes are removed.
      trigger.triggers.Clear();

      EventTrigger.Entry pointerDown = new EventTrigger.Entry();
      pointerDown.eventID = EventTriggerType.PointerDown;
      // Pointer-down forwards a begin-drag to the scroll, so a drag that starts on a row still
      // scrolls the list; the flag marks a possible tap.
      pointerDown.callback.AddListener((eventData) =>
      {
        isItemTouch_ = true;
        scrollObj_.OnBeginDrag(eventData as PointerEventData);
      });
      trigger.triggers.Add(pointerDown);

      EventTrigger.Entry dragBeginDrag = new EventTrigger.Entry();
      dragBeginDrag.eventID = EventTriggerType.Drag;
      // Any drag cancels the tap and closes the food window, which also stops the popup from
      // following a row that is moving.
      dragBeginDrag.callback.AddListener((eventData) =>
      {
        scrollObj_.OnDrag(eventData as PointerEventData);
        isItemTouch_ = false;
        this.HideFoodMission();
      });
      trigger.triggers.Add(dragBeginDrag);

      EventTrigger.Entry endDrag = new EventTrigger.Entry();
      endDrag.eventID = EventTriggerType.EndDrag;
      endDrag.callback.AddListener((eventData) =>
      {
        scrollObj_.OnEndDrag(eventData as PointerEventData);
      });
      trigger.triggers.Add(endDrag);

      EventTrigger.Entry pointerClick = new EventTrigger.Entry();
      pointerClick.eventID = EventTriggerType.PointerClick;
      // A click counts as a selection only when no drag happened between pointer-down and release.
      pointerClick.callback.AddListener((eventData) =>
      {
        if (isItemTouch_)
        {
          OnScrollPointerDown(index, count);
        }
      });
      trigger.triggers.Add(pointerClick);
    }

    /// <summary>
    /// 料理リストのお気に入りボタンのクリックイベント作成
    /// </summary>
    /// <param name="button">ボタン</param>
    /// <param name="count">何番目の料理か</param>
    /// <param name="enableCreate">料理を作成可能か</param>
    private void CreateFavButton(Button button, int count, bool enableCreate)
    {
      // Old listeners are removed first, and a new one is added only for makeable foods, so a
      // locked row's heart does nothing.
      button.onClick.RemoveAllListeners();
      if (enableCreate)
      {
        button.onClick.AddListener(() =>
        {
          OnFavPush(count);
        });
      }
    }

    private void OnScrollPointerDown(int index, int count)
    {
      // This is called from the click handler; it stores the pressed row and the food's list
      // position for MainStep's FOOD branch.
      this.mainButton_ = MainButton.FOOD;
      this.tempFoodObj_ = this.itemObjs_[index];
      this.tempIndex_ = count;
    }

    private void OnFavPush(int count)
    {
      this.mainButton_ = MainButton.FAVORITE;
      this.tempIndex_ = count;
    }

    /// <summary>
    /// 料理リストリセット
    /// </summary>
    private void ResetFoodList()
    {
      // The rows are not recreated; the id list is rebuilt and the existing scroll is resized to
      // the new count, so scrollObj_ must already exist.
      this.CreateItemList();
      this.scrollObj_.Resize(this.itemIDs_.Count);
    }

    /// <summary>
    /// スクロール開放
    /// </summary>
    private void ReleaseScroll()
    {
      // The scroll is released before the row UIOs, and the row list is then cleared so
      // CreateFoodList can refill it.
      SavingScrollObject.Release(ref this.scrollObj_);
      UIOHelper.Release(this.itemUIOs_);
      this.itemObjs_.Clear();
    }
    #endregion
    #region ウィンドウの表示
    /// <summary>
    /// 一覧画面表示
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator ShowListWindow()
    {
      // 表示
      uio_top_.ChangeSpotTag("move_menu", 0, 0, true);
      // The slide is driven by hand: each frame the animated menu_anime spot's y is copied onto
      // the layer's anchored position, and then the UIO is stepped.
      while (!uio_top_.IsFinishedAnimation("move_menu"))
      {
        UIO.UIOSpot spot = uio_top_.FindSpot("menu_anime");
        Vector2 pos = uio_top_layer_.anchoredPosition;
        pos.y = -spot.m_y;
        uio_top_layer_.anchoredPosition = pos;
        uio_top_.Update();
        yield return null;
      }

      // After the animation reports finished, the spot's position is applied for three more frames
      // without stepping the UIO, so the layer rests on the final frame's value.
      for (int i = 0; i < 3; ++i)
      {
        UIO.UIOSpot spot = uio_top_.FindSpot("menu_anime");
        Vector2 pos = uio_top_layer_.anchoredPosition;
        pos.y = -spot.m_y;
        uio_top_layer_.anchoredPosition = pos;
        yield return null;
      }
    }

    /// <summary>
    /// 一覧画面隠し
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator HideListWindow()
    {
      // 消去
      uio_top_.ChangeSpotTag("move_menu", 2, 0, true);
      // Runs the same loop as ShowListWindow, using state 2 of move_menu to play the exit
      // movement.
      while (!uio_top_.IsFinishedAnimation("move_menu"))
      {
        UIO.UIOSpot spot = uio_top_.FindSpot("menu_anime");
        Vector2 pos = uio_top_layer_.anchoredPosition;
        pos.y = -spot.m_y;
        uio_top_layer_.anchoredPosition = pos;
        uio_top_.Update();
        yield return null;
      }
      for (int i = 0; i < 3; ++i)
      {
        UIO.UIOSpot spot = uio_top_.FindSpot("menu_anime");
        Vector2 pos = uio_top_layer_.anchoredPosition;
        pos.y = -spot.m_y;
        uio_top_layer_.anchoredPosition = pos;
        yield return null;
      }
    }

    #endregion

    #region クッキング外観
    /// <summary>
    /// クッキング画面見た目作成
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator CreateCookObjects()
    {
      // The Animator on the character layer moves the whole layer, and the Into and Spin states
      // are played on it during cooking.
      this.cookingCharaAnim_ = this.chara3DLayer_.GetComponent<Animator>();

      // 料理皿
      GameObject baseObj = this.materialData_.GetCookingDish();
      // 料理皿ファイル読み込み
      if (null == baseObj)
      {
        // The dish model is loaded on demand; if it is still missing afterwards, no cook character
        // is created and the method ends.
        yield return StartCoroutine(this.materialData_.LoadCookingDish());
        baseObj = this.materialData_.GetCookingDish();
      }
      if (null == baseObj)
      {
        ReleaseCookObjects();
        yield break;
      }
      // The dish copy is placed under the character layer with its local transform reset, so it
      // follows the layer's animation.
      this.cookingDishObj_ = Util.InstantiateGameObject(baseObj);

      this.cookingDishObj_.transform.SetParent(this.chara3DLayer_);
      this.cookingDishObj_.transform.localPosition = Vector3.zero;
      this.cookingDishObj_.transform.localEulerAngles = Vector3.zero;
      this.cookingDishObj_.transform.localScale = new Vector3(1, 1, 1);

      Util.SetLayer(this.cookingDishObj_, ConstData.WorldEffectLayerName);
      this.cookingDishObj_.SetActive(false);

      this.cookingChara_ = new CharaModel();
      CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
      // The kitchen character from the master is built with the user's avatar for that character
      // and is moved to the world effect layer like the dish.
      yield return this.cookingChara_.CreateDancer(this, userData_.CharaAvatar(masterData_.mChara.KitchenChara()), this.chara3DLayer_, modelSetting);
      this.cookingChara_.SetLayer(ConstData.WorldEffectLayerName);


      this.cookingDishAnim_ = this.cookingDishObj_.transform.Find("Obj").GetComponent<Animator>();

      // Renderer.materials returns this renderer's own material instances, so changing the "dummy"
      // material's texture later affects only this dish. If no material matches,
      // cookingDishMaterial_ stays null and the icon step is skipped.
      Material[] materials = this.cookingDishObj_.transform.Find("Obj/cooking_dish").GetComponent<SkinnedMeshRenderer>().materials;
      foreach (Material mat  in materials)
      {
        if (mat.name.StartsWith("dummy"))
        {
          this.cookingDishMaterial_ = mat;
          break;
        }
      }

      this.cookingDishObj_.SetActive(true);
      this.cookingCharaAnim_.Play("Wait");
      this.cookingDishAnim_.Play("Wait");
    }

    /// <summary>
    /// クッキング画面見た目開放
    /// </summary>
    private void ReleaseCookObjects()
    {
      // The dish instance and the character are destroyed or released, and the dish animator
      // reference is cleared.
      if (null != this.cookingDishObj_)
      {
        Util.DestroyGameObject(this.cookingDishObj_);
        this.cookingDishObj_ = null;
      }

      if (this.cookingChara_ != null)
      {
        this.cookingChara_.Release();
        this.cookingChara_ = null;
      }

      this.cookingDishAnim_ = null;
    }

    /// <summary>
    /// クッキング画面見た目非表示
    /// </summary>
    private void HideCookingChara()
    {
      // Every cooking effect is turned off and both animators go back to Wait; the character's own
      // motion is not changed here.
      foreach (GameObject objectCookingEffect in cookingEffectAll_)
      {
        objectCookingEffect.SetActive(false);
      }

      this.cookingCharaAnim_.Play("Wait");
      this.cookingDishAnim_.Play("Wait");
    }

    /// <summary>
    /// 料理を作る演出
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator CookingCharaAction()
    {
      // The flag is cleared first, because CreateFood and Tutorial_CreateFood poll it to know when
      // the animation has ended.
      this.endCookingCharaAction_ = false;

      if (null != this.cookingDishMaterial_)
      {
        this.cookingDishMaterial_.mainTexture = mainField_.GetFoodIcon(selectFood_);
      }
      this.cookingCharaAnim_.Play("Into");
      this.cookingChara_.Play(ConstData.CHARA_MTN_COOKING1);
      this.cookingChara_.FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);

      // The timeline waits 0.8, 0.8, 0.2, 1.3, 0.65 and 1.2 seconds, about 4.95 seconds in all,
      // before the flag is set.
      yield return new WaitForSeconds(0.8f);

      this.cookingDishAnim_.Play("Sure");
      this.cookingChara_.Play(ConstData.CHARA_MTN_COOKING2);

      yield return new WaitForSeconds(0.8f);

      foreach (GameObject objectCookingEffect in cookingEffectFinish_)
      {
        objectCookingEffect.SetActive(true);
      }
      yield return new WaitForSeconds(0.2f);

      MFood.One mFood = this.masterData_.mFood.Get(this.selectFood_);
      int matCnt = mFood.materials.Count;

      // The effect group follows the recipe's ingredient count; any count other than 2, 3 or 4
      // uses the single-ingredient group. The loop below reads renderer keys 0 to matCnt-1, which
      // the Awake tables provide for counts 1 to 4.
      List<GameObject> effect;
      System.Collections.Generic.Dictionary<int, MeshRenderer> renderer;
      if (matCnt == 4)
      {
        effect = this.cookingEffect4_;
        renderer = this.cookingEffectRenderer4_;
      }
      else if (matCnt == 3)
      {
        effect = this.cookingEffect3_;
        renderer = this.cookingEffectRenderer3_;
      }
      else if (matCnt == 2)
      {
        effect = this.cookingEffect2_;
        renderer = this.cookingEffectRenderer2_;
      }
      else
      {
        effect = this.cookingEffect1_;
        renderer = this.cookingEffectRenderer1_;
      }

      for (int i = 0; i < matCnt; ++i)
      {
        // Each star shows the icon of one ingredient of the recipe.
        renderer[i].material.mainTexture = mainField_.GetFoodAfterIcon(mFood.materials[i].item_id).texture;
        renderer[i].gameObject.SetActive(true);
      }

      foreach (GameObject objectCookingEffect in effect)
      {
        objectCookingEffect.SetActive(true);
      }
      foreach (GameObject objCookingEffectSmoke in cookingEffectSmoke_)
      {
        objCookingEffectSmoke.SetActive(true);
      }

      yield return new WaitForSeconds(1.3f);

      // The ingredient icons are hidden before the spin, while the star, smoke and finish effects
      // stay on until HideCookingChara runs.
      foreach (var rend in renderer)
      {
        rend.Value.gameObject.SetActive(false);
      }

      this.cookingChara_.Play(ConstData.CHARA_MTN_COOKING3);

      this.cookingDishAnim_.Play("Move");
      this.cookingCharaAnim_.Play("Spin");

      yield return new WaitForSeconds(0.65f);

      this.cookingChara_.FacePlay(ConstData.CHARA_FACE_MTN_SMILE);

      this.sound_.PlaySe(Sound.SeName.COOKING);

      yield return new WaitForSeconds(1.2f);


      this.endCookingCharaAction_ = true;
    }

    /// <summary>
    /// 料理を作る演出の終了状態にする
    /// </summary>
    private void FinishCookAnimation()
    {
      // Puts everything into the state the full animation ends in: the dish shows the food icon,
      // Move and Spin jump to normalized time 1, and the character motion and face start at 1.0.
      if (null != this.cookingDishMaterial_)
      {
        this.cookingDishMaterial_.mainTexture = mainField_.GetFoodIcon(selectFood_);
      }

      MFood.One mFood = masterData_.mFood.Get(selectFood_);
      int matCnt = mFood.materials.Count;

      // The group is picked the same way as in CookingCharaAction so the same objects are switched
      // off.
      List<GameObject> effect;
      System.Collections.Generic.Dictionary<int, MeshRenderer> renderer;
      if (matCnt == 4)
      {
        effect = this.cookingEffect4_;
        renderer = this.cookingEffectRenderer4_;
      }
      else if (matCnt == 3)
      {
        effect = this.cookingEffect3_;
        renderer = this.cookingEffectRenderer3_;
      }
      else if (matCnt == 2)
      {
        effect = this.cookingEffect2_;
        renderer = this.cookingEffectRenderer2_;
      }
      else
      {
        effect = this.cookingEffect1_;
        renderer = this.cookingEffectRenderer1_;
      }

      foreach (var rend in renderer)
      {
        rend.Value.gameObject.SetActive(false);
      }

      this.cookingDishAnim_.Play("Move", 0, 1);
      this.cookingCharaAnim_.Play("Spin", 0, 1);

      this.cookingChara_.PlayStartTime(ConstData.CHARA_MTN_COOKING3, 1.0f);
      this.cookingChara_.FacePlayStartTime(ConstData.CHARA_FACE_MTN_SMILE, 1.0f);

      foreach (GameObject objectCookingEffect in effect)
      {
        objectCookingEffect.SetActive(false);
      }

      foreach (GameObject objCookingEffectSmoke in cookingEffectSmoke_)
      {
        objCookingEffectSmoke.SetActive(false);
      }
      foreach (GameObject objCookingEffectFinish in cookingEffectFinish_)
      {
        objCookingEffectFinish.SetActive(false);
      }

      // Setting the flag lets CreateFood's wait loop end even though the animation coroutine is
      // stopped right after.
      endCookingCharaAction_ = true;
    }

    #endregion クッキング外観
    
    #region 料理ウィンドウの更新
    /// <summary>
    /// 報酬アイコン開放
    /// </summary>
    private void ReleaseRewardIcon()
    {
      // Each cached icon is released with a count of 1, matching the single GetCommonIcon call
      // made per key in UpdateFoodMissionWindow.
      foreach (var data in this.diaIcons_)
      {
        this.materialData_.ReleaseCommonIcon(data.Key, 1);
      }
      this.diaIcons_.Clear();
    }

    /// <summary>
    /// 料理のウィンドウ更新
    /// </summary>
    private void UpdateFoodWindow()
    {
      UIOHelper uio = this.uio_makefood_;

      // まず料理の条件を隠す
      this.HideFoodMission();

      MFood.One item = this.masterData_.mFood.Get(this.selectFood_);
      if (item == null)
      {
        return;
      }

      // 99 is the starting cap before the material and room limits lower it.
      int maxCreateCount = 99;

      int itemLv = userData_.FoodLv(selectFood_);
      int itemLvMax = this.masterData_.mUtility.food_lv_max;

      uio.SetActive(true);

      uio.SetText("txt_menu", item.Name());

      uio.SetText("txt_content", item.content);

      int progress, nextRequire;
      userData_.FoodNext(selectFood_, out progress, out nextRequire);

      uio.SetNumber("num_remain", progress);
      uio.SetNumber("num_require", nextRequire);

      // The three gauge images stand for successive levels. With itemLv 1, a 40 percent progress
      // value and food_lv_max 3, the first is full, the second is filled to 0.4 and the third is
      // empty.
      string[] rangeImgs = new string[] { "img00002", "img00014", "img00018" };

      // 満たしているイメージ修正
      for (int lv = 0; lv < itemLv; lv++)
      {
        uio.SetImageRangeX(rangeImgs[lv], 1);
      }

      // 現在レベルゲージイメージ
      if (itemLv < itemLvMax)
      {
        int per = userData_.FoodNextLvPer(selectFood_);
        uio.SetImageRangeX(rangeImgs[itemLv], per / 100.0f);
      }

      // まだ
      for (int lv = itemLv + 1; lv < itemLvMax; lv++)
      {
        uio.SetImageRangeX(rangeImgs[lv], 0.0f);
      }

      // 余らせたアイコンを隠す
      for (int i = 1; i <= item.materials.Count; ++i)
      {
        uio.ChangeSpotTag("bt_recipe_" + i, 0, 0, true);
      }
      for (int i = item.materials.Count + 1; i <= 5; ++i)
      {
        uio.SetTexture("dthumb_mate" + i, defaultSprite_.texture);
        uio.ChangeSpotTag("bt_recipe_" + i, 1, 0, true);
      }

      uio.ChangeSpotTag("need_material", item.materials.Count, 0, true);
      uio.Update();  // 一回反映させる 

      for (int i = 0; i < item.materials.Count; ++i)
      {
        int index = i + 1;  // UIOは1始まりのID

        MFood.Pair pair = item.materials[i];
        uio.SetTexture(string.Format("dthumb_mate{0}", index), this.mainField_.GetFoodAfterIcon(pair.item_id).texture);

        int useNum = pair.num;
        int havedNum = userData_.HaveFoodMaterialNum(pair.item_id);
        if (useNum <= havedNum)
        {
          // The craftable count is the smallest value of owned divided by needed across all
          // ingredients. Needing 2 of A with 7 owned and 3 of B with 10 owned gives min(99, 3, 3)
          // = 3; a single short ingredient makes it 0.
          maxCreateCount = Util.SmallOf(maxCreateCount, havedNum / useNum);
        }
        else
        {
          maxCreateCount = 0;
        }

        // 食材のボタンにリンク
        Button materialButton = UIHelper.CreateButton(uio.CreateSpotObject(string.Format("bt_recipe_{0}", index), true));
        this.CreateJumpButton(materialButton, pair.item_id);
      }

      // 現在の所持でのMAXまで作成可能だったら減らす
      int haveRoom = this.masterData_.mUtility.food_max - this.userData_.HaveFoodNum(this.selectFood_);
      maxCreateCount = Util.SmallOf(maxCreateCount, haveRoom);

      // 作成ボタンを消さないため制約するだけ入れる
      createNum_ = Util.SmallOf(1, maxCreateCount);

      this.UpdateUseFoodMaterialNum();

      // プッシュ不可に
      uio.ChangeSpotTag("btn_minus", 0, 0, true);
      uio.ChangeSpotTag("btn_plus", 0, 0, true);

      // With the no-cost debug flag, the limits are replaced by 99 and a count of 1, so the make
      // button is enabled.
      if (DebugFlag.Value(DebugFlag.Type.COOK_NO_COST))
      {
        maxCreateCount = 99;
        createNum_ = 1;
      }

      // 作成可能個数が0
      if (maxCreateCount == 0)
      {
        uio.ChangeSpotTag("btn_ryouri_03", 2, 0, true);
      }
      else
      {
        uio.ChangeSpotTag("btn_ryouri_03", 0, 0, true);

        // クリック
        UIOButton decreaseButton = UIHelper.CreateUIOButton(uio, "btn_minus", 0);
        // Minus steps down and wraps: with a cap of 3, (1 + 3) % 4 = 0 becomes 3, and (3 + 3) % 4
        // = 2. The buttons do nothing when the cap is 1.
        decreaseButton.onClick.AddListener(() =>
        {
          if (1 < maxCreateCount)
          {
            this.sound_.PlaySe(Sound.SeID.COUNT);
            createNum_ = (createNum_ + maxCreateCount) % (maxCreateCount + 1);
            if (0 == this.createNum_)
            {
              this.createNum_ = maxCreateCount;
            }
            uio.SetNumber("num_cuisine", createNum_);
          }
        });
        UIOButton increaseButton = UIHelper.CreateUIOButton(uio, "btn_plus", 0);
        increaseButton.onClick.AddListener(() =>
        {
          if (1 < maxCreateCount)
          {
            this.sound_.PlaySe(Sound.SeID.COUNT);
            // Plus steps up and wraps: with a cap of 3, (3 + 1) % 4 = 0 becomes 1.
            createNum_ = (createNum_ + 1) % (maxCreateCount + 1);
            if (0 == this.createNum_)
            {
              this.createNum_ = 1;
            }
            uio.SetNumber("num_cuisine", createNum_);
          }
        });

        UIOButton makeButton = UIHelper.CreateUIOButton(uio, "btn_ryouri_03", 0);
        makeButton.onClick.AddListener(() =>
        {
          mainButton_ = MainButton.CREATE;
        });
      }

      uio.Update();
    }

    /// <summary>
    /// 解放予定料理の更新
    /// </summary>
    private void UpdateFoodMissionWindow()
    {
      MFood.One item = this.masterData_.mFood.Get(this.selectFood_);
      if (item == null)
      {
        return;
      }
      UIOHelper uio = this.uio_makefood_;
      int itemLv = userData_.FoodLv(selectFood_);

      // The scan looks at every food whose parent is the selected food. lastParentFood keeps the
      // child with the highest parent_lv, the first one seen on a tie; parentRelicId keeps the
      // locked child with the lowest parent_lv.
      int parentRelicId = 0;      //! 候補に挙がる親依頼ID
      int parentRelicLv = 0;      //! ↑用の必要レベル
      int lastParentFood = 0;     //! 最終的表示する親依頼
      int lastParentFoodLv = 0;   //! ↑用の必要レベル
      foreach (KeyValuePair<int, MFood.One> pair in this.masterData_.mFood.dict)
      {
        MFood.One master = pair.Value;
        if (master.parent != selectFood_)
        {
          continue;
        }
        if (lastParentFoodLv < master.parent_lv)
        {
          lastParentFood = master.food_id;
          lastParentFoodLv = master.parent_lv;
        }
        if (itemLv >= master.parent_lv)
        {
          continue;
        }
        // 未解放のうち必要Lvが最も低いもの
        if (master.parent_lv < parentRelicLv || 0 == parentRelicId)
        {
          parentRelicId = master.food_id;
          parentRelicLv = master.parent_lv;
        }
      }

      // 料理名解放済みチェック
      if (0 < parentRelicId)
      {
        uio.SetText("txt_title_02", string.Format("★{0}で解放されるレシピ", parentRelicLv));
        uio.ChangeSpotTag("open_recipe", 0, 0, true);
        uio.SetTexture("dthumb_mateopen", this.mainField_.GetFoodIcon(parentRelicId));
      }
      else
      {
        if (0 < lastParentFood)
        {
          uio.SetText("txt_title_02", "レシピは全て解放済みです");
          uio.ChangeSpotTag("open_recipe", 1, 0, true);
          uio.SetTexture("dthumb_mateopen", this.mainField_.GetFoodIcon(lastParentFood));
        }
        else
        {
          uio.SetText("txt_title_02", "解放されるレシピはありません");
          uio.ChangeSpotTag("open_recipe", 2, 0, true);
          uio.SetTexture("dthumb_mateopen", this.defaultSprite_.texture);
        }
      }
      // クリア報酬
      
      // ダイヤの獲得時L.V
      int lectPoint = 0;
      // Entry i of dia_get belongs to reaching level i + 2, which matches CreateFood reading
      // dia_get[alv - 1] when moving from alv to alv + 1. dia_get [0, 5] gives lectPoint 3.
      for (int i = 0; i < item.dia_get.Count; i++)
      {
        if (0 < item.dia_get[i])
        {
          lectPoint = i + 2;
          break;
        }
      }
      
      if (0 < lectPoint)
      {
        uio.SetText("txt_title_03", string.Format("★{0}でダイヤGET!", lectPoint));
        uio.ChangeSpotTag("onoff_get_02", (lectPoint <= itemLv) ? 1 : 0,
                          0, true);
        int diaNo = this.masterData_.mUtility.dia_icon;
        if (!this.diaIcons_.ContainsKey(diaNo))
        {
          // The diamond icon is fetched once per id and cached, so ReleaseRewardIcon can release
          // each id exactly once.
          this.diaIcons_[diaNo] = this.materialData_.GetCommonIcon(diaNo);
        }
        uio.SetTexture("img00007", this.diaIcons_[diaNo]);                    
      }
      else
      {
        uio.SetText("txt_title_03", string.Empty);
        uio.ChangeSpotTag("onoff_get_02", 0, 0, true);
        uio.SetTexture("img00007", null);           
      }
    }

    /// <summary>
    /// 使う食材の表記の更新
    /// </summary>
    private void UpdateUseFoodMaterialNum()
    {
      MFood.One item = this.masterData_.mFood.Get(this.selectFood_);

      UIOHelper uio = this.uio_makefood_;

      // UIOの構造上の違いは横長の有無
      string[] sports = new string[] { "pattern_need_01", "pattern_need_02", "ctl00001", "ctl00002", "ctl00003" };
      // The display uses at least one batch, so a count of 0 still shows the needs of a single
      // make.
      int createNum = Util.LargeOf(1, createNum_);

      for (int i = 0; i < item.materials.Count; ++i)
      {
        int index = i + 1;

        MFood.Pair pair = item.materials[i];
        // Needing 2 per batch for 3 batches gives 6; with 4 owned, the check state is 0, which is
        // the partial state between 1 (enough) and 2 (none owned).
        int useNum = pair.num * createNum;
        int havedNum = userData_.HaveFoodMaterialNum(pair.item_id);

        // Owned counts above 99 use the second pattern of that slot and show 99 in its _2 number
        // field; lower counts use the _1 field.
        if (99 < havedNum)
        {
          uio.ChangeSpotTag(sports[i], 1, 0, true);
          uio.SetNumber(string.Format("num_needmate_{0}2", index), 99);
        }
        else
        {
          uio.ChangeSpotTag(sports[i], 0, 0, true);
          uio.SetNumber(string.Format("num_needmate_{0}1", index), havedNum);
        }
        uio.SetNumber(string.Format("num_havemate_{0:00}", index), useNum);

        if (useNum <= havedNum)
        {
          uio.ChangeSpotTag(string.Format("check_mate{0}", index), 1, 0, true);
        }
        else if (havedNum <= 0)
        {
          uio.ChangeSpotTag(string.Format("check_mate{0}", index), 2, 0, true);
        }
        else
        {
          uio.ChangeSpotTag(string.Format("check_mate{0}", index), 0, 0, true);
        }
      }

      uio.SetNumber("num_cuisine", createNum_);
    }

    /// <summary>
    /// ジャンプボタン作成
    /// </summary>
    /// <param name="button">ボタン</param>
    /// <param name="food_material_id">食材id</param>
    private void CreateJumpButton(Button button, int food_material_id)
    {
      // Old listeners are removed first; when the material is not in the master, the button is
      // left with no handler.
      button.onClick.RemoveAllListeners();
      MFoodMaterial.One mFoodMaterial = this.masterData_.mFoodMaterial.Get(food_material_id);
      if (mFoodMaterial == null)
      {
        return;
      }

      button.onClick.AddListener(() =>
      {
        // レベル以下
        if (this.userData_.playerLv < mFoodMaterial.limit_lv)
        {
          this.mainButton_ = MainButton.LIMITED;
        }
        else
        {
          // ジャンプ先
          bool isSetting = true;
          // The kitchens are tried in order. The first one whose interior is placed wins and ends
          // the loop; until then, only the first unplaced kitchen's interior is stored as a
          // setting target. With no kitchen ids, the status is not changed, but JUMP is still
          // queued.
          foreach (int kitchenId in mFoodMaterial.kitchen_ids)
          {
            MInterior.One mInterior = this.masterData_.mInterior.SearchKitchen(kitchenId);
            FieldObject obj = userData_.kitchenSetting.SearchInterior(mInterior.interior_id);
            if (obj != null)
            {
              this.status = Status.JUMP_KITCHEN;
              this.userData_.selectKitchen = kitchenId;
              this.userData_.tempSelectFoodMaterial = food_material_id;
              this.userData_.tempSelectInterior = mInterior.interior_id;
              isSetting = false;

              break;
            }
            else if (isSetting)
            {
              this.status = Status.JUMP_SETTING;
              this.userData_.tempSelectInterior = mInterior.interior_id;
              isSetting = false;
            }
          }
          this.mainButton_ = MainButton.JUMP;
        }
      });

    }
    #endregion

    #region 料理の条件表示
    /// <summary>
    /// 料理確認表示しているか
    /// </summary>
    /// <returns>表記している場合はtrue</returns>
    private bool IsOpenFoodMission()
    {
      // The order window and the unlock popup are both checked, since BACK must close whichever of
      // them is open.
      return this.uio_makefood_.IsActive() || this.uio_makefood_conditions_.IsActive();
    }
    /// <summary>
    /// 料理の条件確認画面非表示
    /// </summary>
    private void HideFoodMission()
    {
      // チュートリアル中は戻らない
      if (this.userData_.isTutorial)
      {
        return;
      }

      // ステップ受け取りが返したボタンのための消去不可
      this.uio_makefood_.SetActive(false);
      // The spot area of the order window is released along with hiding it; UpdateFoodWindow
      // creates new spot buttons the next time it runs.
      this.uio_makefood_.ReleaseSpotArea();

      this.uio_makefood_conditions_.SetActive(false);

      // The popup-follow coroutine is stopped here, so every way of closing the windows also ends
      // the tracking.
      if (this.updateFoodParentPosition != null)
      {
        StopCoroutine(this.updateFoodParentPosition);
        this.updateFoodParentPosition = null;
      }
    }

    /// <summary>
    /// 親の料理を出す
    /// </summary>
    private void UpdateFoodParent()
    {
      this.HideFoodMission();

      MFood.One food = masterData_.mFood.Get(this.selectFood_);
      // The popup is shown only for a food with a parent and a parent_lv above 1.
      if (food == null || 0 >= food.parent || 1 >= food.parent_lv)
      {
        return;
      }

      MFood.One parent = this.masterData_.mFood.Get(food.parent);
      if (parent == null)
      {
        return;
      }

      this.uio_makefood_conditions_.SetActive(true);
      this.uio_makefood_conditions_.ChangeSpotTag("pattern_name", string.Empty != parent.name2 ? 1 : 0,
                                                  0, true);
      this.uio_makefood_conditions_.SetText("txt_name_01", parent.name);
      this.uio_makefood_conditions_.SetText("txt_name_2", parent.name2);
      this.uio_makefood_conditions_.SetText("txt_conditions", string.Format("★{0}で解放", food.parent_lv));
      this.uio_makefood_conditions_.SetTexture("dthumb_menu", this.mainField_.GetFoodIcon(food.parent));
      this.uio_makefood_conditions_.Update();

      // The coroutine is kept in a field so HideFoodMission can stop it.
      this.updateFoodParentPosition = this.UpdateFoodParentPosition();
      StartCoroutine(this.updateFoodParentPosition);
    }

    private IEnumerator UpdateFoodParentPosition()
    {
      while (true)
      {
        // Each frame the popup's x is the scroll position plus the content offset plus the row's
        // anchored x, minus half the row width; its y is the scroll's y plus the row height, so it
        // follows the row while the list moves.
        RectTransform rect = this.selectFoodObj_.transform.GetComponent<RectTransform>();
        Vector2 position = this.scrollObj_.Position();
        Vector2 content = this.scrollObj_.ContentPosition();
        this.uio_makefood_conditions_.Position(position.x + content.x + rect.anchoredPosition.x - rect.sizeDelta.x / 2,
                                               position.y + rect.sizeDelta.y);
        yield return null;
      }
    }
    #endregion

    #region クッキング処理
    /// <summary>
    /// 料理を作成する
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator CreateFood()
    {
      this.sound_.PlaySe(Sound.SeID.OK);

      // The touch mask blocks the menu while cooking, and its button is the skip control for the
      // whole sequence.
      this.touchMask_.SetActive(true);

      // 演出スキップ
      bool skip = false;
      Button skipButton = this.touchMask_.GetComponent<Button>();
      skipButton.onClick.RemoveAllListeners();
      skipButton.onClick.AddListener(() =>
      {
        skip = true;
        // A skip sets the flag and releases the running reward effects with funcExec true.
        ReleaseGetRewardEffect(true);
      });

      // クッキングキャラ演出
      IEnumerator coroutine = this.CookingCharaAction();
      StartCoroutine(coroutine);
      int add_exp = 0;
      int add_money = 0;
      int add_dia = 0;
      // コスト無しデバッグ時は通信しない
      if (!DebugFlag.Value(DebugFlag.Type.COOK_NO_COST))
      {
        SvrConnect connect = SvrConnect.CreateFood(this.selectFood_, this.createNum_);
        // Retried up to three times here, while the favourites sync tries once.
        yield return connect.Connect();

        if (connect.result == SvrConnect.Result.SUCCESSED)
        {
          jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();

          // A result of 0 is success. Exp and money come from the reward object, diamonds from the
          // mission entries are added up, and the client orders and client users are refreshed
          // from the same response.
          int result = json.getInt("result");
          // リザルト
          if (result == 0)
          {
            Util.Tr("CREATE FOOD SUCCESSED");

            // 報酬部分は完了していてもしてなくても処理
            jp_co_norterix_data.JSON2Object reward = json.getJSON2Object("reward");
            if (reward != null)
            {
              add_exp = reward.getInt("exp");
              add_money = reward.getInt("money");
              jp_co_norterix_data.JSON2Array missions = reward.getJSON2Array("mission");
              if (missions != null)
              {
                for (int i = 0; i < missions.size(); ++i)
                {
                  jp_co_norterix_data.JSON2Object elem = missions.getJSON2Object(i);
                  int lv = elem.getInt("lv");
                  int dia = elem.getInt("dia");
                  add_dia += dia;
                }
              }

              // クライアントオーダーの更新
              this.userData_.clientOrder.SetOrder(json.getJSON2Array("client"));
              this.userData_.SetClientUser(json.getJSON2Array("client_user"));
            }
          }
          else
          {
            // On a server error code or a failed connection, the cooking view is reset, the menu
            // is made touchable again, and the error handling of ServerFlag runs.
            Util.Tr("CREATE FOOD ERROR");
            HideCookingChara();
            this.uio_top_layer_.gameObject.SetActive(true);
            this.touchMask_.SetActive(false);
            yield return ServerFlag.ConnectError(result);
          }
        }
        else
        {
          Util.Tr("CREATE FOOD FAILED");
          HideCookingChara();
          this.uio_top_layer_.gameObject.SetActive(true);
          this.touchMask_.SetActive(false);
          yield return ServerFlag.ConnectError(0);
        }
      }

      // awaitから戻ったらmaster引き直し
      MFood.One mFood = this.masterData_.mFood.Get(this.selectFood_);


      // 作成前所持数
      int beforeCount = this.userData_.HaveFoodNum(this.selectFood_);
      int beforeLv = this.userData_.FoodLv(this.selectFood_);

      // Exp and money go into UserData straight away, while the matching particles update the
      // status window display later.
      this.userData_.AddPlayerExp(add_exp);
      this.userData_.AddMoney(add_money);

      // イベントポイント増加処理
      int event_id = this.userData_.OpenEventCookID();
      // The event food table's point is used when it has one, and otherwise the master's
      // event_point; it is added once per make, whatever createNum_ is.
      if (0 < event_id)
      {
        int event_food_point = 0;
        if (!this.masterData_.mEventFood.GetEventFoodPoint(event_id, selectFood_, ref event_food_point))
        {
          event_food_point = mFood.event_point;
        }
        this.userData_.eventCook[event_id].AddEventPoint(event_food_point);
      }

      // クッキングキャラ演出が終わるまで待つ
      while (!this.endCookingCharaAction_)
      {
        // スキップ
        if (skip)
        {
          FinishCookAnimation();
          StopCoroutine(coroutine);
          break;
        }

        yield return null;
      }

      // コスト無しデバッグ時は報酬をマスタから計算
      if (DebugFlag.Value(DebugFlag.Type.COOK_NO_COST))
      {
        // 報酬経験値
        add_exp = mFood.CreateExp(beforeLv) * createNum_;
        // 報酬お金
        add_money = mFood.create_money * createNum_;
      }

      // 報酬の演出
      if (0 < add_exp || 0 < add_money)
      {
        // The exp particles start first and the money particles after up to 1.5 seconds; then the
        // code waits until LateUpdate has pruned every effect. A skip cuts each wait short.
        if (0 < add_exp)
        {
          this.GetExpEffect(add_exp);
          float wait = 1.5f;
          while (!skip && 0.0f < wait)
          {
            yield return null;
            wait -= Time.deltaTime;
          }
        }

        if (0 < add_money)
        {
          this.GetMoneyEffect(add_money);
          float wait = 1.5f;
          while (!skip && 0.0f < wait)
          {
            yield return null;
            wait -= Time.deltaTime;
          }
        }

        while (!skip && (0 < this.getExpEffect.Count || 0 < this.getMoneyEffect.Count))
        {
          yield return null;
        }
      }
      else
      {
        float wait = 1.0f;
        while (!skip && 0.0f < wait)
        {
          yield return null;
          wait -= Time.deltaTime;
        }
      }
      // Whatever effects are still running are released with funcExec true.
      ReleaseGetRewardEffect(true);

      // 引くことはなくなったのでそのまま足す
      if (!DebugFlag.Value(DebugFlag.Type.COOK_NO_COST))
      {
        // The no-cost debug path only sets the create count instead of calling CreateFood on
        // UserData.
        userData_.CreateFood(selectFood_, createNum_);
      }
      else
      {
        userData_.SetFoodCreateCount(selectFood_, createNum_);
      }

      // アイテム獲得結果
      int afterCount = this.userData_.HaveFoodNum(this.selectFood_);
      yield return Result(beforeCount, afterCount);
      
      // 最後の料理が消えてからにする
      HideCookingChara();

      int afterLv = this.userData_.FoodLv(this.selectFood_);
      bool isFoodLvup = (beforeLv < afterLv);

      // レベルアップ演出
      if (isFoodLvup)
      {
        // Lv2
        if (beforeLv == 1)
        {
          this.foodLvupEffectLayer_.gameObject.SetActive(true);
          Vector3 pos = this.foodLvupEffectLayer_.transform.position;
          pos.x = 0.5f;
          this.foodLvupEffectLayer_.transform.position = pos;
          yield return new WaitForSeconds(2.0f);
          uio_makefood_.SetImageRangeX("img00014", 1);
          this.sound_.PlaySe(Sound.SeName.LVUP);
          yield return new WaitForSeconds(1.6f);
          foodLvupEffectLayer_.gameObject.SetActive(false);
        }
        // Lv3
        if (afterLv == 3)
        {
          this.foodLvupEffectLayer_.gameObject.SetActive(true);
          Vector3 pos = this.foodLvupEffectLayer_.transform.position;
          pos.x = 0.9f;
          this.foodLvupEffectLayer_.transform.position = pos;
          yield return new WaitForSeconds(2.0f);
          uio_makefood_.SetImageRangeX("img00018", 1);
          this.sound_.PlaySe(Sound.SeName.LVUP);
          yield return new WaitForSeconds(1.6f);
          foodLvupEffectLayer_.gameObject.SetActive(false);
        }

        bool isDiaGet = false;
        // Every level crossed is checked for diamonds; going from 1 to 3 reads dia_get[0] for
        // level 2 and dia_get[1] for level 3. The level-up dialog is shown only when none of them
        // gave diamonds.
        for (int alv = beforeLv; alv < afterLv; ++alv)
        {
          int useDia = mFood.dia_get[alv - 1];
          if (0 < useDia)
          {
            yield return DiaGetStep(alv + 1, useDia);
            this.userData_.AddGiftCount(1);
            isDiaGet = true;
          }
        }
        if (!isDiaGet)
        {
          yield return FoodLvup();
        }

        bool isUpdate = false;
        // Every food whose parent is the selected food and whose parent_lv lies in the range from
        // beforeLv + 1 to afterLv gets an unlock dialog.
        foreach (KeyValuePair<int, MFood.One> pair in this.masterData_.mFood.dict)
        {
          MFood.One master = pair.Value;
          for (int lv = beforeLv + 1; lv <= afterLv; ++lv)
          {
            if (master.parent == selectFood_ && master.parent_lv == lv)
            {
              yield return OpenFood(master.food_id);
              isUpdate = true;
            }
          }
        }

        // 新しい料理が開放されたらタブと料理リストを更新
        if (isUpdate)
        {
          // Unlocks can add tabs or list entries, so the tab strip and the list are refreshed.
          TabResize();
          ResetFoodList();
        }
      }

      // UIOを更新して消さないようにする
      UpdateFoodWindow();
      UpdateFoodMissionWindow();

      // A pending player level-up plays its effect, and the tabs and list are refreshed, because
      // some recipes are gated by player level.
      if (this.userData_.playerLvupInfo != null)
      {
        yield return PlayerLvup();
        // タブと料理リストを更新
        TabResize();
        ResetFoodList();
      }

      int storyId = this.userData_.ActiveShortStoryID();
      // Stories are played one after another until ActiveShortStoryID returns 0 or less.
      while (0 < storyId)
      {
        yield return ShortStoryStep(storyId);
        storyId = this.userData_.ActiveShortStoryID();
      }
      this.uio_top_layer_.gameObject.SetActive(true);
      this.touchMask_.SetActive(false);
    }
    #endregion

    #region 料理作成リザルト
    /// <summary>
    /// リザルトダイアログ
    /// </summary>
    /// <param name="beforeCount">作成前個数</param>
    /// <param name="afterCount">作成後個数</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator Result(int beforeCount, int afterCount)
    {
      // Every sub-scene step follows the same pattern: create it, register it in subScenes_ so
      // Release can free it if the menu is torn down mid-step, drive it, then release and
      // unregister it.
      GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
      GetItemEffect script = obj.GetComponent<GetItemEffect>();
      this.subScenes_.Add(script);

      // The before and after counts let the result effect show the change in owned count.
      script.GetCreateFood(this.selectFood_, beforeCount, afterCount);
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }
    #endregion

    #region 各種ダイアログ

    /// <summary>
    /// 料理レベルアップダイアログ
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator FoodLvup()
    {
      sound_.PlaySe(Sound.SeName.LVUP);

      MFood.One item = masterData_.mFood.Get(selectFood_);
      int itemLv = userData_.FoodLv(selectFood_);
      int itemLvMax = masterData_.mUtility.food_lv_max;

      // The dialog gets the food name, its current level and the max level; 81 is the dialog
      // pattern passed on unchanged.
      yield return DialogStep(ConstText.FoodLvup(item.Name(), itemLv, itemLvMax), 81);
    }

    /// <summary>
    /// 新料理開放
    /// </summary>
    /// <param name="food_id">料理id</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator OpenFood(int food_id)
    {
      sound_.PlaySe(Sound.SeName.LVUP);

      MFood.One item = this.masterData_.mFood.Get(food_id);

      // The unlocked food's display name is placed into the new-food dialog text.
      yield return DialogStep(ConstText.OpenNewFood(item.Name()), 81);
    }

    /// <summary>
    /// ダイヤ獲得演出
    /// </summary>
    /// <param name="lv">料理LV</param>
    /// <param name="dia">獲得数</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator DiaGetStep(int lv, int dia)
    {
      GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
      GetItemEffect script = obj.GetComponent<GetItemEffect>();
      this.subScenes_.Add(script);

      // Only the diamond count is handed to the effect.
      script.GetCookDia(dia);
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }
    /// <summary>
    /// 依頼クリア演出
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator MissionClear()
    {
      GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
      GetItemEffect script = obj.GetComponent<GetItemEffect>();
      this.subScenes_.Add(script);

      // The effect is driven without any setter being called first.
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }

    /// <summary>
    /// プレイヤーレベルアップ
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator PlayerLvup()
    {
      GameObject obj = SubScene.Create(SubScene.Name.LevelupEffect);
      LevelupEffect script = obj.GetComponent<LevelupEffect>();
      this.subScenes_.Add(script);

      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);

    }

    /// <summary>
    /// ショートストーリー
    /// </summary>
    /// <param name="story_id">ショートストーリーid</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator ShortStoryStep(int story_id)
    {
      // With no master entry, use_bg stays false and nothing is hidden.
      MShortStory.One mShortStory = masterData_.mShortStory.Get(story_id);
      System.Collections.Generic.List<bool> onoff = new System.Collections.Generic.List<bool>();
      bool use_bg = false;
      if (mShortStory != null)
      {
        use_bg = mShortStory.use_bg;
      }

      // メニューのレイヤーをいじることによって、背景位置を移動させたくないのでssの場合は消す
      if (use_bg)
      {
        // Each object's own active flag is saved before it is hidden, so the restore loop by index
        // brings back exactly the earlier state.
        foreach (GameObject activeObject in activeObjects_)
        {
          onoff.Add(activeObject.activeSelf);
          activeObject.SetActive(false);
        }
      }

      GameObject obj = SubScene.Create(SubScene.Name.Story);
      Story script = obj.GetComponent<Story>();
      this.subScenes_.Add(script);

      script.SetStory(ConstData.StoryType.SHORT, story_id);
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);

      // 背景のレイヤーを戻す
      if (use_bg)
      {
        for (int i = 0; i < this.activeObjects_.Count; ++i)
        {
          activeObjects_[i].SetActive(onoff[i]);
        }
      }
    }

    private void FoodFavBackup()
    {
      // Copies the current favourite ids rather than keeping a reference to the live list.
      foodFavBackup_.Clear();
      foodFavBackup_.AddRange(userData_.favFood);
    }

    /// <summary>
    /// foodFavBackup_ holds the favourites at entry; foodFavOn_ and foodFavOff_ hold the ids added
    /// and removed since then and are passed to the server in FoodFav.
    /// </summary>
    private System.Collections.Generic.List<int> foodFavBackup_ = new System.Collections.Generic.List<int>();
    private System.Collections.Generic.List<int> foodFavOn_ = new System.Collections.Generic.List<int>();
    private System.Collections.Generic.List<int> foodFavOff_ = new System.Collections.Generic.List<int>();
    
    // 料理のお気に入りの変化を調べる
    private bool CheckUpdateFoodFav()
    {
      // With a backup of {1, 2} and current favourites of {2, 3}, On becomes {3} and Off becomes
      // {1}. Adding and then removing the same food during the visit adds nothing to either list.
      this.foodFavOn_.Clear();
      this.foodFavOff_.Clear();

      // 開始時のコピーと比較する
      System.Collections.Generic.List<int> beforeFav = this.foodFavBackup_;
      
      foreach (var item in userData_.favFood)
      {
        if (!beforeFav.Contains(item))
        {
          this.foodFavOn_.Add(item);
        }
      }
      foreach (var item in beforeFav)
      {
        if (!userData_.favFood.Contains(item))
        {
          this.foodFavOff_.Add(item);
        }
      }

      return (0 < foodFavOn_.Count || 0 < foodFavOff_.Count);
    }

    /// <summary>
    /// 料理のお気に入りの変化を通知する
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator FoodFav()
    {
      // Both lists come from the last CheckUpdateFoodFav call, which Drive makes just before this.
      SvrConnect connect = SvrConnect.FoodFav(this.foodFavOn_, this.foodFavOff_);
      // Favourite sync tries once. The result is only logged, and nothing is rolled back
      // locally.
      yield return connect.Connect(1);

      if (connect.result == SvrConnect.Result.SUCCESSED)
      {
        jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();

        int result = json.getInt("result");
        // リザルト
        if (result == 0)
        {
          Util.Tr("FOOD FAV SUCCESSED");
        }
        else
        {
          Util.Tr("FOOD FAV ERROR");
        }
      }
      else
      {
        Util.Tr("FOOD FAV FAILED");
      }
    }
    #endregion

    #region リワード獲得
    /// <summary>
    /// お金獲得演出
    /// </summary>
    /// <param name="money">獲得お金</param>
    public void GetMoneyEffect(int money)
    {
      // The callback updates the status window and the field money display and plays the coin
      // sound; it is handed to the particle effect, and ReleaseGetRewardEffect passes funcExec to
      // that effect's Release.
      SimpleFunc func = () =>
      {
        statusWindow_.GetMoney(money);
        statusWindow_.UpdateMoney();
        mainField_.UpdateMoney();
        sound_.PlaySe(Sound.SeName.GET_COIN);
      };

      // The money particles start from the same point as the exp particles and fly to the money
      // target.
      GetParticleEffect effect = GetParticleEffect.CreateGetMoney(expEffectLayer_, getExpStart_, getMoneyTarget_, func);
      effect.StartDrive();
      // Effects are tracked so LateUpdate can prune them and CreateFood can wait until they are
      // gone.
      this.getMoneyEffect.Add(effect);
    }
    /// <summary>
    /// 経験値獲得演出
    /// </summary>
    /// <param name="exp">獲得経験値</param>
    public void GetExpEffect(int exp)
    {
      SimpleFunc func = () =>
      {
        statusWindow_.GetExp(exp);
        statusWindow_.UpdatePlayer();
        mainField_.UpdateUI();
        sound_.PlaySe(Sound.SeName.GET_EXP);
      };

      // Same setup as the money effect, but it flies to the exp target and refreshes the player
      // display and the field UI.
      GetParticleEffect effect = GetParticleEffect.CreateGetExp(expEffectLayer_, getExpStart_, getExpTarget_, func);
      effect.StartDrive();
      this.getExpEffect.Add(effect);
    }

    #endregion

    #region リワード獲得演出更新
    /// <summary>
    /// 演出更新
    /// </summary>
    private void UpdateGetRewardEffect()
    {
      // Finished effects are destroyed before they are removed, since the objects can no longer be
      // reached once RemoveAll drops them.
      getMoneyEffect.ForEach((s) => { if (s.isFinish) { Util.DestroyGameObject(s.gameObject); } });
      getMoneyEffect.RemoveAll(s => s.isFinish);
      getExpEffect.ForEach((s) => { if (s.isFinish) { Util.DestroyGameObject(s.gameObject); } });
      getExpEffect.RemoveAll(s => s.isFinish);
    }
    /// <summary>
    /// 演出開放
    /// </summary>
    private void ReleaseGetRewardEffect(bool funcExec = false)
    {
      // funcExec is false on menu release and true when cooking ends or is skipped.
      foreach (var effect in getMoneyEffect)
      {
        effect.Release(funcExec);
      }
      getMoneyEffect.Clear();

      foreach (var effect in getExpEffect)
      {
        effect.Release(funcExec);
      }
      getExpEffect.Clear();
    }
    #endregion

    /// <summary>
    /// ダイアログステップ
    /// </summary>
    /// <param name="dialogText">ダイアログデータ</param>
    /// <param name="pattern">ダイアログパターン</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator DialogStep(ConstText.DialogText dialogText, int pattern = 17)
    {
      // Unpacks the DialogText and forwards its title, lines and pattern.
      yield return DialogStep(dialogText.title, dialogText.texts, pattern);
    }

    /// <summary>
    /// ダイアログステップ
    /// </summary>
    /// <param name="title">ダイアログタイトル</param>
    /// <param name="texts">ダイアログ</param>
    /// <param name="pattern">ダイアログパターン</param>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator DialogStep(string title, System.Collections.Generic.List<string> texts, int pattern = 17)
    {
      // A simple dialog follows the same create, drive and release pattern as the effect steps.
      GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
      SimpleDialog script = obj.GetComponent<SimpleDialog>();
      this.subScenes_.Add(script);

      script.SetText(title, texts, pattern);
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }

    /// <summary>
    /// 取引ダイアログステップ
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator TradeDialogStep()
    {
      GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
      TradeDialog script = obj.GetComponent<TradeDialog>();
      this.subScenes_.Add(script);

      // The update callback refreshes the status window's money while the trade dialog is open.
      script.SetUpdateFunc(() =>
      {
        this.statusWindow_.UpdateMoney();
      });
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }

    /// <summary>
    /// 課金ダイアログステップ
    /// </summary>
    /// <returns>コルーチンワーク</returns>
    private IEnumerator PaymentDialogStep()
    {
      GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
      PaymentDialog script = obj.GetComponent<PaymentDialog>();
      this.subScenes_.Add(script);

      // Same as the trade dialog, but opens the payment dialog.
      script.SetUpdateFunc(() =>
      {
        this.statusWindow_.UpdateMoney();
      });
      yield return script.Drive();

      SubScene.ReleaseSubScene(script);
      this.subScenes_.Remove(script);
    }

    #region チュートリアル
    public IEnumerator Tutorial_step_200_2_0()
    {
      // The tutorial food is the first food of the first tutorial order.
      yield return Tutorial_InitCook(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_1).order[0].food_id);
    }

    private IEnumerator Tutorial_InitCook(int food_id)
    {
      // Runs the full Init, then selects the food directly instead of going through MainStep,
      // mapping its list index to a pooled row by modulo.
      yield return Init();

      uio_top_layer_.gameObject.SetActive(true);
      scrollObj_.MovementType(ScrollRect.MovementType.Clamped);

      this.selectFood_ = food_id;
      this.selectIndex_ = this.itemIDs_.IndexOf(selectFood_);
      this.selectFoodObj_ = this.itemObjs_[selectIndex_ % itemObjs_.Count];

      UpdateFoodWindow();
      UpdateFoodMissionWindow();

      // The order window's spot area is released and the status window buttons are turned off.
      uio_makefood_.ReleaseSpotArea();
      statusWindow_.SetButtonActive(false);
    }

    public IEnumerator Tutorial_step_200_2_1()
    {
      yield return Tutorial_WaitFoodJump("bt_recipe_1");
    }

    private IEnumerator Tutorial_WaitFoodJump(string spotName)
    {
      // クリックを受け付ける
      bool isPush = false;
      // A separate button is made on the named recipe spot; the code waits for a press, plays a
      // sound and destroys the button without jumping anywhere.
      Button button = UIHelper.CreateButton(uio_makefood_.CreateSpotObject(spotName, false));
      GameObject obj = button.gameObject;
      button.onClick.AddListener(() =>
      {
        isPush = true;
      });
      while (!isPush)
      {
        yield return null;
      }

      sound_.PlaySe(Sound.SeID.BUTTON);

      Util.DestroyGameObject(obj);
    }

    /// <summary>
    /// Sets up the same food as the earlier step, runs the caller's start callback once the window
    /// is ready, and waits on the second recipe slot.
    /// </summary>
    public IEnumerator Tutorial_step_400_1_0(SimpleFunc StartFunc)
    {
      //ユーザーデータのみのセットアップ
      yield return Tutorial_InitCook(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_1).order[0].food_id);

      //図形の表示実行
      StartFunc();

      yield return Tutorial_WaitFoodJump("bt_recipe_2");
    }

    public IEnumerator Tutorial_step_500_1_0(SimpleFunc StartFunc)
    {
      //ユーザーデータのみのセットアップ
      yield return Tutorial_InitCookStart(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_1).order[0].food_id);

      //図形の表示実行
      StartFunc();

      yield return Tutorial_CookStart();
    }
    /// <summary>
    /// Runs the same steps as Tutorial_InitCook.
    /// </summary>
    private IEnumerator Tutorial_InitCookStart(int food_id)
    {
      yield return Init();

      uio_top_layer_.gameObject.SetActive(true);
      scrollObj_.MovementType(ScrollRect.MovementType.Clamped);

      this.selectFood_ = food_id;
      this.selectIndex_ = this.itemIDs_.IndexOf(selectFood_);
      this.selectFoodObj_ = this.itemObjs_[selectIndex_ % itemObjs_.Count];

      UpdateFoodWindow();
      UpdateFoodMissionWindow();

      uio_makefood_.ReleaseSpotArea();
      statusWindow_.SetButtonActive(false);
    }

    private IEnumerator Tutorial_CookStart()
    {
      // クリックを受け付ける
      bool push = false;
      // The tutorial attaches its own listener to the make button and waits for a press rather
      // than queuing CREATE.
      UIOButton button = UIHelper.CreateUIOButton(uio_makefood_, "btn_ryouri_03", 0);
      button.onClick.AddListener(() =>
      {
        push = true;
      });
      while (!push)
      {
        yield return null;
      }

      sound_.PlaySe(Sound.SeID.OK);

      uio_makefood_.ReleaseSpotArea();
    }

    public IEnumerator Tutorial_step_500_1_1()
    {
      yield return Tutorial_CreateFood(TutorialStep.ORDER_FOOD_CREATE_EXP_1, TutorialStep.ORDER_FOOD_CREATE_MONEY_1);
    }

    /// <summary>
    /// There is no server request, no skip and no change to owned counts. Rewards come from the
    /// passed constants, fixed waits replace the skippable ones, and the result shows a count going
    /// from 0 to 1.
    /// </summary>
    private IEnumerator Tutorial_CreateFood(int add_exp, int add_money)
    {
      //エフェクトスキップ等は無し

      // クッキングキャラ演出
      IEnumerator coroutine = this.CookingCharaAction();
      StartCoroutine(coroutine);

      // ユーザーデータに報酬をセット
      userData_.AddPlayerExp(add_exp);
      userData_.AddMoney(add_money);

      // クッキングキャラ演出が終わるまで待つ
      while (!this.endCookingCharaAction_)
      {
        yield return null;
      }

      {
        // 報酬の演出
        if (0 < add_exp || 0 < add_money)
        {
          if (0 < add_exp)
          {
            this.GetExpEffect(add_exp);
            yield return new WaitForSeconds(1.5f);
          }

          if (0 < add_money)
          {
            this.GetMoneyEffect(add_money);
            yield return new WaitForSeconds(1.5f);
          }

          while (0 < this.getExpEffect.Count || 0 < this.getMoneyEffect.Count)
          {
            yield return null;
          }
        }
        else
        {
          yield return new WaitForSeconds(1.0f);
        }
        // Any remaining effects are released with funcExec true, as at the end of CreateFood.
        ReleaseGetRewardEffect(true);
      }

      // アイテム獲得演出
      yield return Result(0, 1);

      // クッキングキャラ演出を隠す
      HideCookingChara();

      // ウィンドウの状態表示更新
      UpdateFoodWindow();
      UpdateFoodMissionWindow();
    }

    /// <summary>
    /// Uses the second tutorial order's first food and waits on the first recipe slot.
    /// </summary>
    public IEnumerator Tutorial_step_800_3_0(SimpleFunc StartFunc)
    {
      //ユーザーデータのみのセットアップ
      yield return Tutorial_InitCook(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_2).order[0].food_id);

      //図形の表示実行
      StartFunc();

      yield return Tutorial_WaitFoodJump("bt_recipe_1");
    }
    /// <summary>
    /// Same as the previous step, but waits on the second recipe slot.
    /// </summary>
    public IEnumerator Tutorial_step_800_7_0(SimpleFunc StartFunc)
    {
      //ユーザーデータのみのセットアップ
      yield return Tutorial_InitCook(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_2).order[0].food_id);

      //図形の表示実行
      StartFunc();

      yield return Tutorial_WaitFoodJump("bt_recipe_2");
    }
    /// <summary>
    /// Runs the full tutorial cook: it waits for the make press, calls the end callback, then plays
    /// the scripted cooking with the second order's fixed rewards.
    /// </summary>
    public IEnumerator Tutorial_step_800_11_0(SimpleFunc StartFunc, SimpleFunc EndFunc)
    {
      //ユーザーデータのみのセットアップ
      yield return Tutorial_InitCookStart(masterData_.mFoodOrder.Get(TutorialStep.ORDER_ID_2).order[0].food_id);

      //図形の表示実行
      StartFunc();

      yield return Tutorial_CookStart();
      EndFunc();

      yield return Tutorial_CreateFood(TutorialStep.ORDER_FOOD_CREATE_EXP_2, TutorialStep.ORDER_FOOD_CREATE_MONEY_2);
    }
    #endregion
  }
}
