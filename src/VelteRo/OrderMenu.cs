/*
 * Runs the order screen of the game as a sub-scene. It lists waiting customer orders in a
 * scrolling list with 3D client models, lets the player open an order and drag owned food onto it,
 * and sends cancel, complete and wait-reduction requests to the server. It also plays the eating,
 * reward, level-up and short-story sequences that follow a completed order. Drive calls LoadUIO
 * and then MainStep, which polls a button code written by UI listeners once per frame and
 * dispatches to OfferStep, OrderCancel or QuickStep, or exits with status set. A background
 * LoadClientModel coroutine keeps models for the visible list entries, and it is stopped before
 * any step that rebuilds the order data. The Tutorial_ methods reuse the same UI with a fixed
 * local order instead of the user's real orders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIO;
using JSON2Object = jp_co_norterix_data.JSON2Object;
using JSON2Array = jp_co_norterix_data.JSON2Array;

namespace VelteRo
{
    /// <summary>
    /// Awake must finish before Drive, because every later method uses the cameras, layers and
    /// singletons it caches. Callers may call SetOrderSlot before Drive to open one order directly.
    /// After Drive returns they can read status and selectUserID to choose the next screen.
    /// </summary>
    public class OrderMenu : SubScene
    {
        // 遷移ステータス
        public enum Status
        {
            NORMAL,     // 通常
            JUMP_COOK,  // 調理
            JUMP_USER,  // ユーザー情報
        }
        /// <summary>
        /// Stays NORMAL unless MainStep leaves its loop through the cook-jump or user-jump buttons.
        /// A back press also leaves it at NORMAL, so a caller cannot tell a back press apart from
        /// leaving after an offer by this value alone.
        /// </summary>
        public Status status { get; private set; }
        /// <summary>
        /// Set only on the JUMP_USER path, to the user_id of the order in the chosen slot. On every
        /// other exit it keeps its previous value, which is 0 when it was never set.
        /// </summary>
        public int selectUserID { get; private set; }

        // 各マスターデータ
        private MasterData masterData_;
        private MaterialData materialData_;
        private UserData userData_;
        private MainField mainField_;
        private Sound sound_;

        // カメラムーブ
        private CameraMove cameraMove_;

        // オーダー選択カメラ
        private Camera orderListBgCamare_;
        // オーダー選択背景エフェクトカメラ
        private Camera orderListBgEffectCamare_;
        // オーダーオブジェクトカメラ
        private Camera orderList3DCamare_;
        // エフェクトオブジェクトカメラ
        private Camera effect3DCamera_;
        // エフェクトUIカメラ
        private Camera uiCamera_;

        // オーダーオブジェクトレイヤー
        private Transform main3DLayer_;
        // オーダーアイテムオブジェクト
        private Transform orderFoodTf_;
        // オーダー一覧のキャンバス
        private RectTransform orderListLayer_;
        // オーダー一覧のオブジェクト
        private Transform orderList3DLayer_;
        // ドラッグエフェクト
        private Transform moveEffectTf_;
        // 料理提供effect
        private Transform flowerEffectTf_;
        // 通常提供effect
        private Transform supplyNormalEffectTf_;
        // 得意料理提供effect
        private Transform supplyBonusEffectTf_;
        // キャラハート
        private Transform charaHeartTf_;
        // ハートエフェクト
        private Transform heartEffectTf_;
        // メニューキャンバス
        private RectTransform topLayer_;
        // 商品ドラッグスクロールのレイヤー
        private RectTransform offerScrollLayer_;
        // 注文のレイヤー
        private RectTransform offerLayer_;
        // ステータス表示のレイヤー
        private RectTransform statusLayer_;
        // ダイアログのレイヤー
        private RectTransform dialogRect_;

        // UIOプレハブ
        private GameObject uioPrefab_;
        // デフォルト画像
        private Sprite defaultSprite_;
        // オーダー一覧のキャンバススケーラー
        private CanvasScaler orderListCanvasScaler_;
        // UIOのキャンバススケーラー
        private CanvasScaler uiCanvasScaler_;
        // UIOのキャンバス
        private RectTransform uiCanvasRect_;
        // ステータスウィンドウ
        private StatusWindow statusWindow_;

        // uio
        private UIOZipArchive uio_order_archive_;
        /// <summary>
        /// Four UIO screens come from one archive. order_1 is the list screen and order_catering is
        /// the food-offer screen. The two dialogs serve QuickStep: InitQuick shows dialog_2 when
        /// the player has enough coin and dialog_1 when they do not.
        /// </summary>
        private UIOHelper uio_order_1_;
        private UIOHelper uio_order_catering_;
        private UIOHelper uio_order_dialog_1_;
        private UIOHelper uio_order_dialog_2_;

        // オーダーリストスクロールバーオブジェクト
        private GameObject orderListScrollBarObj_;
        // オーダーリストスクロールバー
        private Scrollbar orderListScrollBar_;
        // ドラッグアイテムの位置
        private RectTransform moveItemTf_;
        // ドラッグアイテムのテクスチャ
        private RawImage moveItemImage_;
        // スキップボタン
        private Button skipButton_;
        // 終了吹き出し
        private GameObject finishBalloon_;
        // 終了吹き出しのテキスト
        private Text finishBalloonText_;

        // 注文料理の表示
        private List<GameObject> orderFoodGameObjects_ = new List<GameObject>();
        /// <summary>
        /// These parallel the four Food1..Food4 objects found in Awake. FoodDrag uses an order
        /// item's index to pick the matching image and count text, so order items beyond the fourth
        /// have no slot here.
        /// </summary>
        private List<RawImage> orderFoodRawImages_ = new List<RawImage>();
        private List<Text> orderFoodTexts_ = new List<Text>();

        // アンロックストーリーを読んだフラグ
        private bool isStoryRead_ = false;

        // エフェクト用カメラ
        private Camera effectCamera_;
        // メインカメラ
        private Camera mainCamera_;

        // 背景
        private RectTransform bgRect_;
        /// <summary>
        /// The effect root is toggled together with the background by SetActiveOrderView.
        /// </summary>
        private Transform bgEffectTf_;
        /// <summary>
        /// Each LoadUIO call appends one newly created background texture, and ReleaseUIO frees all
        /// of them through UIHelper.ReleaseTextures.
        /// </summary>
        private List<Texture2D> bgTexture_ = new List<Texture2D>();

        // 起動中のシーン
        private List<SubScene> subScenes_ = new List<SubScene>();

        // オブジェクト初期化
        void Awake()
        {
            // When the root system has not booted yet, only RootBoot is called and no field of
            // this component is assigned in this Awake.
            if (!Root.IsRootBoot())
            {
                Root.RootBoot();
            }
            else
            {
                // The singletons are cached once, so later methods use these fields rather than
                // calling Get each time.
                masterData_ = MasterData.Get();
                materialData_ = MaterialData.Get();
                userData_ = UserData.Get();
                mainField_ = MainField.Get();
                sound_ = Sound.Get();

                mainCamera_ = mainField_.mainCamera;
                cameraMove_ = Main.Get().cameraMove;

                Transform cameraTf = transform.Find("Camera");
                Rect viewRect = Util.ScreenViewPort();
                // Each camera gets the same viewport rect and the same depth offset added to its
                // prefab depth. Because the offset is equal for all of them, their depth order
                // relative to each other stays as it was in the prefab.
                float largestCameraDepth = Util.LargestCameraDepth();
                orderListBgCamare_ = cameraTf.Find("OrderListBgCamera").GetComponent<Camera>();
                orderListBgCamare_.rect = viewRect;
                orderListBgCamare_.depth += largestCameraDepth;
                orderListBgEffectCamare_ = cameraTf.Find("OrderListBgEffectCamera").GetComponent<Camera>();
                orderListBgEffectCamare_.rect = viewRect;
                orderListBgEffectCamare_.depth += largestCameraDepth;
                Camera orderListUICamera = cameraTf.Find("OrderListUICamera").GetComponent<Camera>();
                orderListUICamera.rect = viewRect;
                orderListUICamera.depth += largestCameraDepth;
                orderList3DCamare_ = cameraTf.Find("OrderList3DCamera").GetComponent<Camera>();
                orderList3DCamare_.rect = viewRect;
                orderList3DCamare_.depth += largestCameraDepth;
                effect3DCamera_ = cameraTf.Find("Effect3DCamera").GetComponent<Camera>();
                effect3DCamera_.rect = viewRect;
                effect3DCamera_.depth += largestCameraDepth;
                uiCamera_ = cameraTf.Find("UICamera").GetComponent<Camera>();
                uiCamera_.rect = viewRect;
                uiCamera_.depth += largestCameraDepth;
                effectCamera_ = cameraTf.Find("EffectCamera").GetComponent<Camera>();
                effectCamera_.rect = viewRect;
                effectCamera_.depth += largestCameraDepth;
                Transform effectPositionTf = cameraTf.Find("EffectPosition");
                // The target points for the money and heart fly-to effects are read once from
                // child transforms. GetMoneyEffect and GetHeartEffect use them as the end
                // positions.
                getMoneyTarget_ = effectPositionTf.Find("MoneyEffectTarget").position;
                getHeartTarget1_ = effectPositionTf.Find("HeartEffectTarget1").position;
                getHeartTarget2_ = effectPositionTf.Find("HeartEffectTarget2").position;
                getHeartTarget3_ = effectPositionTf.Find("HeartEffectTarget3").position;

                bgRect_ = transform.Find("OrderListBgCanvas/RectMask/Bg").GetComponent<RectTransform>();
                bgEffectTf_ = transform.Find("OrderListBgEffect");
                main3DLayer_ = transform.Find("Main3D");
                // activeObjects_ ends up holding exactly three roots: Main3D, OrderListCanvas and
                // UICanvas. ShortStoryStep hides them and restores them in the same order, so it
                // relies on this list not changing during a story.
                activeObjects_.Add(main3DLayer_.gameObject);
                orderFoodTf_ = main3DLayer_.transform.Find("FoodIcon");
                moveEffectTf_ = main3DLayer_.transform.Find("move");
                flowerEffectTf_ = main3DLayer_.transform.Find("flower");
                supplyNormalEffectTf_ = main3DLayer_.transform.Find("supply_normal");
                supplyBonusEffectTf_ = main3DLayer_.transform.Find("supply_bonus");
                charaHeartTf_ = main3DLayer_.transform.Find("CharaHeart");
                heartEffectTf_ = main3DLayer_.transform.Find("HeartEffect");
                // The effect objects start inactive. FoodDrag and EatAnimation restart them later
                // by activating them again.
                moveEffectTf_.gameObject.SetActive(false);
                flowerEffectTf_.gameObject.SetActive(false);
                supplyNormalEffectTf_.gameObject.SetActive(false);
                supplyBonusEffectTf_.gameObject.SetActive(false);
                charaHeartTf_.gameObject.SetActive(false);

                orderList3DLayer_ = transform.Find("OrderList3D");

                Transform orderListCanvas = transform.Find("OrderListCanvas");
                orderListCanvasScaler_ = orderListCanvas.GetComponent<CanvasScaler>();
                orderListLayer_ = orderListCanvas.GetComponent<RectTransform>();
                activeObjects_.Add(orderListCanvas.gameObject);
                Transform rectMask = orderListCanvas.Find("RectMask");
                topLayer_ = rectMask.Find("TopMenu").GetComponent<RectTransform>();

                Transform uiCanvas = transform.Find("UICanvas");
                uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
                uiCanvasRect_ = uiCanvas.GetComponent<RectTransform>();
                activeObjects_.Add(uiCanvas.gameObject);
                Transform uiRectMask = uiCanvas.Find("RectMask");
                offerScrollLayer_ = uiRectMask.Find("OfferScroll").GetComponent<RectTransform>();
                offerLayer_ = uiRectMask.Find("OfferMenu").GetComponent<RectTransform>();
                statusLayer_ = uiRectMask.Find("UIO_status").GetComponent<RectTransform>();
                moveItemTf_ = uiRectMask.Find("FoodDrag").GetComponent<RectTransform>();
                moveItemImage_ = moveItemTf_.Find("Image").GetComponent<RawImage>();
                skipButton_ = uiRectMask.Find("Skip").GetComponent<Button>();

                // The loop runs from 1 to 4 so the names match Food1..Food4. List entries 0..3
                // therefore line up with order item indexes 0..3.
                for (int i = 1; i <= 4; i++)
                {
                    Transform food = uiRectMask.Find(string.Format("OrderFood/Food{0}", i));
                    orderFoodGameObjects_.Add(food.gameObject);
                    orderFoodRawImages_.Add(food.GetComponent<RawImage>());
                    orderFoodTexts_.Add(food.Find("Text").GetComponent<Text>());
                }

                finishBalloon_ = uiRectMask.Find("FinishBalloon").gameObject;
                finishBalloonText_ = finishBalloon_.transform.Find("Text").GetComponent<Text>();
                // The finish balloon is hidden here, and EatAnimation hides it again at its end.
                finishBalloon_.SetActive(false);
                dialogRect_ = uiRectMask.Find("UIO_Dialog").GetComponent<RectTransform>();

                // The initial layout shows the order list (top menu, 2D canvas and 3D model layer)
                // and hides the 3D offer layer, the food scroll, the offer menu and the skip
                // button.
                main3DLayer_.gameObject.SetActive(false);
                topLayer_.gameObject.SetActive(true);
                orderListLayer_.gameObject.SetActive(true);
                orderList3DLayer_.gameObject.SetActive(true);
                offerScrollLayer_.gameObject.SetActive(false);
                offerLayer_.gameObject.SetActive(false);
                skipButton_.gameObject.SetActive(false);

                status = Status.NORMAL;
            }
        }

        // 解放
        public override void Release()
        {
            // The model loader is stopped first, so it cannot create new client models after
            // ReleaseClientModel has emptied the dictionary below.
            StopLoadClientModel();
            ReleaseSubScenes();
            ReleaseUIO();
            ReleaseOrderList();
            ReleaseOfferList();
            ReleaseOfferObject();
            ReleaseClientObject();
            RelaseVoice();
            ReleaseClientModel();
            // Effects still in flight are released with funcExec false, unlike the skip button
            // path, which passes true.
            ReleaseGetRewardEffect(false);

            if (statusWindow_ != null)
            {
                statusWindow_.Release();
                statusWindow_ = null;
            }
        }

        // 駆動
        public override IEnumerator Drive()
        {
            // 料理お気に入りの差分処理
            FoodFavBackup();

            //	UIO読み込み
            LoadUIO();

            // シーン開始アニメーション
            if (setOrderSlot_ < 0)
            {
                // The open-scene sound plays only when Drive was entered without a preset slot.
                // With a slot set, InitMain selects that order at once and MainStep leaves after
                // its offer finishes. FoodFavBackup above takes its snapshot before any favourite
                // can be toggled, so the later comparison sees every change made on this screen.
                sound_.PlaySe(Sound.SeID.OPEN_SCENE);
            }

            // メイン処理
            yield return MainStep();

            // 料理お気に入りの差分更新
            if (CheckUpdateFoodFav())
            {
                // After the main loop, the favourites are compared with the snapshot taken at
                // entry. A request is sent only when at least one food was added or removed.
                // FoodFav only logs the outcome.
                yield return FoodFav ();
            }
        }

        // 毎フレーム後処理
        void LateUpdate()
        {
            // オーダーリストのスクロールにクライアントモデルを合わせる
            if (orderScrollObj_ != null)
            {
                // This moves the 3D model layer with the 2D list. The scroll x offset is
                // multiplied by client_model_scroll_scale. For example, a scroll offset of -500
                // with the default 0.0064 gives x = -3.2, so the models slide along with their
                // list entries. Nothing happens while orderScrollObj_ is null, which is before
                // CreateOrderList and after ReleaseOrderList.
                Vector3 position = orderList3DLayer_.localPosition;
                position.x = orderScrollObj_.ScrollLocalPosition().x * client_model_scroll_scale;
                orderList3DLayer_.localPosition = position;
            }

            // ゲットエフェクトの状態を更新
            UpdateGetRewardEffect();
        }

        // UIO読み込み
        private bool LoadUIO()
        {
            // When the archive cannot be created, the method returns false before any UIO field is
            // set. Drive and the tutorial steps do not check this return value.
            uio_order_archive_ = UIOZipDataHolder.CreateOrder();
            if (uio_order_archive_ == null)
            {
                return false;
            }

            var archive = uio_order_archive_.archive;
            var textures = uio_order_archive_.textures;

            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();

            // オーダー一覧
            string pathOrder1 = "order_1.uio";
            // Each .uio file is looked up in the archive by its own file name. The list screen is
            // laid out under topLayer_ using the order-list canvas scaler, while the other screens
            // use the UI canvas scaler.
            uio_order_1_ = UIOHelper.LoadBinary(pathOrder1, archive[pathOrder1], orderListCanvasScaler_, topLayer_, uioPrefab_);
            uio_order_1_.Setup(textures);

            // ステータスウィンドウ
            statusWindow_ = new StatusWindow(statusLayer_, uiCanvasScaler_);
            // A new StatusWindow is built on each LoadUIO call. It is drawn once and then hidden
            // until InitOffer shows the status layer.
            statusWindow_.Update();
            statusLayer_.gameObject.SetActive(false);

            // スクロールバー
            var barSpot1 = uio_order_1_.FindSpot("img00030");
            var barSpot2 = uio_order_1_.FindSpot("img00031");
            var barSpot3 = uio_order_1_.FindSpot("img00032");
            var barSpot4 = uio_order_1_.FindSpot("img00033");
            var barSpot5 = uio_order_1_.FindSpot("img00034");
            var barSpot6 = uio_order_1_.FindSpot("img00035");
            var barAreaSpot = uio_order_1_.FindSpot("scroll_bar_area");
            // The six image spots and the area spot are passed to SetScrollBarAuto to build a
            // scroll bar object under topLayer_. The Scrollbar component is then taken from its
            // "ScrollBar" child, and CreateOrderList connects it to the list.
            orderListScrollBarObj_ = UIOHelper.SetScrollBarAuto(topLayer_, uio_order_1_.m_uioScene, barSpot1, barSpot2, barSpot3, barSpot4, barSpot5, barSpot6, barAreaSpot, false);
            orderListScrollBar_ = orderListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
            // After the bar has been built from them, the source image spots are turned off,
            // leaving the generated bar object in their place.
            barSpot1.m_isEnable = false;
            barSpot2.m_isEnable = false;
            barSpot3.m_isEnable = false;
            barSpot4.m_isEnable = false;
            barSpot5.m_isEnable = false;
            barSpot6.m_isEnable = false;

            // 料理提供
            string pathCatering = "order_catering.uio";
            // The catering screen is placed under offerLayer_, which stays hidden until InitOffer.
            uio_order_catering_ = UIOHelper.LoadBinary(pathCatering, archive[pathCatering], uiCanvasScaler_, offerLayer_, uioPrefab_);
            uio_order_catering_.Setup(textures);

            // ダイアログ
            string pathDialog1 = "order_dialog_1.uio";
            uio_order_dialog_1_ = UIOHelper.LoadBinary(pathDialog1, archive[pathDialog1], uiCanvasScaler_, dialogRect_, uioPrefab_);
            uio_order_dialog_1_.Setup(textures);
            // Both dialogs share dialogRect_ and start hidden. InitQuick activates one of them at
            // a time.
            uio_order_dialog_1_.SetActive(false);

            string pathDialog2 = "order_dialog_2.uio";
            uio_order_dialog_2_ = UIOHelper.LoadBinary(pathDialog2, archive[pathDialog2], uiCanvasScaler_, dialogRect_, uioPrefab_);
            uio_order_dialog_2_.Setup(textures);
            uio_order_dialog_2_.SetActive(false);

            // 背景
            Texture2D bgTexture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Order)), FilterMode.Bilinear);
            // The background texture is assigned to the RawImage and also recorded in bgTexture_,
            // so ReleaseUIO can free it.
            RawImage bgImage = bgRect_.GetComponent<RawImage>();
            bgImage.texture = bgTexture;
            bgTexture_.Add(bgTexture);

            return true;
        }

        // UIO解放
        private void ReleaseUIO()
        {
            // The four screen helpers are released by reference. The per-entry helpers of the
            // order list and offer list are released separately in ReleaseOrderList and
            // ReleaseOfferList.
            UIOHelper.Release(ref uio_order_1_);
            UIOHelper.Release(ref uio_order_catering_);
            UIOHelper.Release(ref uio_order_dialog_1_);
            UIOHelper.Release(ref uio_order_dialog_2_);
            UIHelper.ReleaseTextures(bgTexture_);
        }

        //----- Main -----

        // ボタン選択結果
        private enum MainButton
        {
            NONE,
            BACK,           // 戻る
            ADD_MONEY,      // お金を足す
            ADD_DIA,        // ダイヤを足す
            SELECT_ORDER,   // 注文回答
            CANCEL_ORDER,   // 注文キャンセル
            COME_SOON,      // すぐ来店
            JUMP_COOK,      // 調理
            JUMP_USER,      // ユーザー
        }
        /// <summary>
        /// This acts as a one-slot command buffer. Button listeners write it, and MainStep reads it
        /// once per frame and sets it back to NONE after handling. If two buttons fire in the same
        /// frame, the later write wins. Paths that break out of the loop leave it unchanged.
        /// </summary>
        private MainButton mainButton_;

        // 選択中リスト
        private ClientOrder.Order selectOrder_;
        /// <summary>
        /// Assigned only when the selected order belongs to a user (user_id &gt; 0). EatAnimation
        /// uses it for that user's eat comment, and for client orders it keeps whatever user was
        /// selected before.
        /// </summary>
        private ClientUser selectClientUser_;

        // 一時的に選択中のオーダー
        private int tempSelectOrderSlot_;
        // 調理へジャンプ
        private int tempJumpFoodID_;

        // スクロールリスト
        private SavingScrollObject orderScrollObj_;

        // オーダー
        private enum OfferExec
        {
            NONE,       // なし
            BACK,       // 戻る
            DRAG,       // ドラッグ
        }
        /// <summary>
        /// Written by the back button and by OnScrollPointerDown. OfferStep and Tutorial_orderStep
        /// consume it once per frame.
        /// </summary>
        private OfferExec offerExec_;
        /// <summary>
        /// Holds the horizontal list of ordered foods. InitOffer creates it and ReleaseOfferList
        /// disposes of it.
        /// </summary>
        private ScrollObject offerScrollObj_;

        // 起動済みのシーン
        private List<UnityEngine.GameObject> activeObjects_ = new List<GameObject>();

        // メインループ
        private IEnumerator MainStep()
        {
            // 初期化
            InitMain();
            // The loop runs until a branch breaks. On BACK, JUMP_COOK, JUMP_USER, or SELECT_ORDER
            // when a story was read or a preset slot was used, it falls through to stop the loader
            // and release the list. For SELECT_ORDER the loader is stopped, the order in the
            // chosen slot is fetched, user data is loaded for user orders, and OfferStep runs.
            // When OfferStep returns without an exit condition, the loader is restarted.
            while (true)
            {
                // Only one command is handled per frame. Branches that yield to a sub-step, such
                // as a dialog, server call or offer, fully finish that step before the command is
                // cleared below.
                if (mainButton_ != MainButton.NONE)
                {
                    if (mainButton_ == MainButton.BACK)
                    {
                        // 戻る
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (mainButton_ == MainButton.ADD_MONEY)
                    {
                        // お金交換
                        yield return TradeDialogStep();
                    }
                    else if (mainButton_ == MainButton.ADD_DIA)
                    {
                        // 課金
                        yield return PaymentDialogStep();
                    }
                    else if (mainButton_ == MainButton.SELECT_ORDER)
                    {
                        // ロード中のクライアントモデルをストップさせる
                        // 調理中にくる可能性があるため
                        StopLoadClientModel();

                        // オーダーリストを選択
                        selectOrder_ = userData_.clientOrder.GetOrder(tempSelectOrderSlot_);

                        // ユーザーの注文なら
                        if (0 < selectOrder_.user_id)
                        { 
                            // ユーザー情報を取得
                            selectClientUser_ = userData_.GetClientUser(selectOrder_.user_id);
                        }

                        // オーダー入力
                        yield return OfferStep();

                        // オーダー入力終了
                        if (isStoryRead_ || 0 <= setOrderSlot_)
                        {
                            // ストーリー読んだらメインメニューに戻る
                            break;
                        }

                        // オーダー一覧再開
                        StartLoadClientModel();
                    }
                    else if (mainButton_ == MainButton.CANCEL_ORDER)
                    {
                        // オーダーキャンセル
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        // The order is looked up again by slot, because the list entry stores only
                        // a slot number in the button listener. OrderCancel then receives that
                        // slot back from the order.
                        selectOrder_ = userData_.clientOrder.GetOrder(tempSelectOrderSlot_);
                        yield return OrderCancel(selectOrder_.slot);
                    }
                    else if (mainButton_ == MainButton.COME_SOON)
                    {
                        // すぐ来店
                        selectOrder_ = userData_.clientOrder.GetOrder(tempSelectOrderSlot_);
                        // QuickStep reads selectOrder_ directly, so it must be assigned before the
                        // call.
                        yield return QuickStep();
                    }
                    else if (mainButton_ == MainButton.JUMP_COOK)
                    {
                        // 調理へジャンプ
                        if (userData_.CanCreateFood(tempJumpFoodID_)) {
                            // A cook jump leaves the loop only when the food can currently be
                            // made. Otherwise a limited-food dialog is shown and the list stays
                            // open.
                            sound_.PlaySe(Sound.SeID.BUTTON);
                            userData_.orderFood = tempJumpFoodID_;
                            status = Status.JUMP_COOK;
                            break;
                        } else {
                            // 期間限定メニューのダイアログ表示
                            yield return DialogStep(ConstText.LimitedFood ());
                        }
                    }
                    else if (mainButton_ == MainButton.JUMP_USER)
                    {
                        // ユーザージャンプ
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        // The user id is taken from the order in the slot saved by the jump
                        // button. For a client-only order this would be its user_id of 0 or less.
                        selectOrder_ = userData_.clientOrder.GetOrder(tempSelectOrderSlot_);
                        selectUserID = selectOrder_.user_id;
                        status = Status.JUMP_USER;
                        break;
                    }

                    // ボタンの入力終了
                    mainButton_ = MainButton.NONE;
                }
                // Waits one frame between polls, so button listeners that run during UI event
                // processing are seen on the next pass.
                yield return null;
            }

            // ロード中のクライアントモデルをストップさせる
            StopLoadClientModel();

            // オーダーリスト解放
            ReleaseOrderList();
        }

        // 初期化
        private void InitMain()
        {
            // ボタン管理
            UIOButton backButton = UIHelper.CreateUIOButton(uio_order_1_, "bt_back", 0, 1);
            // The back button is created from the UIO spot. The two plus buttons come from spot
            // objects and open the money-trade and payment dialogs.
            backButton.onClick.AddListener(() => { mainButton_ = MainButton.BACK; });
            Button addMoneyButton = UIHelper.CreateButton(uio_order_1_.CreateSpotObject("bt_plus_01"));
            addMoneyButton.onClick.AddListener(() => { mainButton_ = MainButton.ADD_MONEY; });
            Button addDiaButton = UIHelper.CreateButton(uio_order_1_.CreateSpotObject("bt_plus_02"));
            addDiaButton.onClick.AddListener(() => { mainButton_ = MainButton.ADD_DIA; });

            // ボタン監視
            SetActiveOrderView(true);

            // お金のレンダ
            UpdateMoney();

            // オーダーリスト作成
            CreateOrderList();

            // 注文一覧が開かれたときに指定された注文が残っていれば
            // 調理を開始するために注文スロットを指定
            if (0 <= setOrderSlot_)
            {
                // 指定された注文スロットを選択する
                tempSelectOrderSlot_ = setOrderSlot_;
                // 注文選択モードに以降させて調理へ移行させる
                mainButton_ = MainButton.SELECT_ORDER;
            }
            else
            {
                // オーダー一覧開始
                StartLoadClientModel();
            }
        }

        // オーダービューをアクティブにするかどうか
        private void SetActiveOrderView(bool isActive)
        {
            // The two background cameras, top menu, background image and background effect switch
            // together. InitOffer turns them off and ReleaseOfferStep turns them back on.
            orderListBgCamare_.gameObject.SetActive(isActive);
            orderListBgEffectCamare_.gameObject.SetActive(isActive);
            topLayer_.gameObject.SetActive(isActive);
            bgRect_.gameObject.SetActive(isActive);
            bgEffectTf_.gameObject.SetActive(isActive);
        }

        // お金のレンダ
        private void UpdateMoney()
        {
            // Game money and the coin balance are redrawn from user data. TradeDialog and
            // PaymentDialog call this through their update callbacks.
            uio_order_1_.SetNumber("num_gamemoney", userData_.money);
            uio_order_1_.SetNumber("num_realmoney", userData_.coin);
        }

        // リストを作成
        private void CreateOrderList()
        {
            // Offer state on the order collection is reset before the list is built, so items
            // offered in an earlier visit are not counted.
            userData_.clientOrder.ResetOffer();

            // 一つのオブジェクトサイズ
            Rect baseRect = new Rect();
            {
                // The cell size comes from the first order spot, and spot order_02 is used only to
                // measure the gap between two cells.
                var scrollAreaSpot = uio_order_1_.FindSpot("scroll_area");
                var spot_1 = uio_order_1_.FindSpot("order_01");
                var spot_2 = uio_order_1_.FindSpot("order_02");
                baseRect.x = spot_1.m_x;
                baseRect.y = spot_1.m_y;
                baseRect.width = spot_1.m_width;
                baseRect.height = spot_1.m_height;

                orderScrollObj_ = new SavingScrollObject(topLayer_, scrollAreaSpot.m_width, scrollAreaSpot.m_height);
                orderScrollObj_.Position(scrollAreaSpot.m_x, -scrollAreaSpot.m_y);
                orderScrollObj_.MovementType(ScrollRect.MovementType.Clamped);

                // スクロール位置を初期位置にリセット
                orderScrollObj_.NormalizedPosition(0f);

                // 伸縮イベントで余白なしに調整するため０
                int spacing = spot_2.m_x - (spot_1.m_x + spot_1.m_width);
                // The spacing is the distance between the two cells. For example, order_01 at x
                // 100 with width 300 and order_02 at x 420 give a spacing of 20.
                orderScrollObj_.Spacing(spacing);

                int paddingX = spot_1.m_x - scrollAreaSpot.m_x;
                int paddingY = spot_1.m_y - scrollAreaSpot.m_y;
                // The left and right padding are both taken from the offset of the first cell
                // inside the scroll area, and the right side gets an extra 20. The top and bottom
                // padding use the vertical offset.
                orderScrollObj_.Padding(paddingX, paddingX + 20, paddingY, paddingY);
            }
            {
                // ビューポートサイズ
                var scrollAreaSpot = uio_order_1_.FindSpot("scroll_area");
                var rect = orderList3DCamare_.rect;
                // The y passed is 720 minus the spot's bottom edge. For example, y 500 with height
                // 200 gives 20. Only x and width are copied into the 3D camera rect, so the
                // camera's vertical extent stays as Awake set it.
                var viewport = Util.ScreenViewPort(scrollAreaSpot.m_x, 720 - (scrollAreaSpot.m_y + scrollAreaSpot.m_height), scrollAreaSpot.m_width, scrollAreaSpot.m_height);
                rect.x = viewport.x;
                rect.width = viewport.width;
                orderList3DCamare_.rect = rect;
            }

            // オーダーの上にかぶせる画像を作成
            // オーダー
            {
                var archive = uio_order_archive_.archive;
                var textures = uio_order_archive_.textures;

                string pathUio = string.Format("order_2.uio");
                // These four spot names are the food icon slots of one list entry. UpdateOrderOne
                // uses the same array to address them by item index.
                string[] imageName = new string[] { "img00002", "img00006", "img00010", "img00014" };

                // 見える個数より１つ多く
                for (int i = 0; i < 6; ++i)
                {
                    // Six list objects are created once and recycled by the scroll object. The
                    // callback receives the pool index and the order index it currently shows. The
                    // four parallel lists below gain one entry per object, so one pool index
                    // addresses the same object, UIO, pattern and bound order in each.
                    GameObject listObj = new GameObject();
                    RectTransform listRectTransform = listObj.AddComponent<RectTransform>();
                    listObj.name = (i + 1).ToString();

                    // UIHelper バイナリ
                    UIOHelper uio = UIOHelper.LoadBinary(pathUio, archive[pathUio], orderListCanvasScaler_, listRectTransform, uioPrefab_);
                    uio.Setup(textures);
                    // The entry's spots are offset with the same 720 value that the offer item
                    // entries use.
                    uio.SetScrollPosition(720f);
                    uio.ChangeSpotTag("btn_offer", 1, 0);

                    // ボタン配置
                    UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_offer"));
                    UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_cancel"));
                    UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_comesoon"));
                    // The buttons are created without listeners here. UpdateOrderOne attaches or
                    // replaces the listeners each time an entry is bound to an order.
                    UIHelper.CreateUIOButton(uio.CreateSpotObject("ctl00000"));// ユーザーの名前

                    // 料理一覧
                    for (int j = 0; j < 4; ++j)
                    {
                        UIHelper.CreateButton(uio.CreateSpotObject(imageName[j]));
                    }

                    // UpdateOrderOne is registered as the per-entry update callback, so any change
                    // to what an entry shows goes through that method.
                    orderScrollObj_.AddObject(listObj, (int)baseRect.width, (int)baseRect.height, UpdateOrderOne);
                    orderListObjs_.Add(listObj);
                    orderListUIOs_.Add(uio);
                    // Each entry starts as NONE with bound order -1, so the first UpdateOrderOne
                    // call writes all of its tags.
                    orderPatterns_.Add( OrderPattern.NONE );
                    orderIndexs_.Add(-1);
                }
                // The list shows the smaller of the order count and the usable seat count. For
                // example, 8 orders with 5 usable seats gives 5 entries.
                orderScrollObj_.ObjectCommit(Util.SmallOf (userData_.clientOrder.orders.Count (), mainField_.EnableSitSeatCount()));
                orderScrollObj_.SetScrollBar(orderListScrollBar_);
            }
            uio_order_1_.Update();

            mainButton_ = MainButton.NONE;
        }

        /// <summary>
        /// This is a cached display state for each pooled entry. UpdateOrderOne rewrites some
        /// button tags only when the pattern or the bound order changes, and ReleaseClientModel
        /// resets every entry to NONE to force a full redraw.
        /// </summary>
        private enum OrderPattern
        {
            NONE,       // 未指定
            ENABLE,     // 提供可能
            WAIT,       // 待ち
            COME_SOON,  // 代金で時間短縮
            DANCE,      // スキル
        }

        /// <summary>
        /// For each pooled entry, this holds the order index it last displayed, with -1 for none.
        /// Comparing it with the incoming count detects when a recycled entry now shows a different
        /// order.
        /// </summary>
        private List<int> orderIndexs_ = new List<int>();

        // 1つのオーダー更新
        private void UpdateOrderOne(int index, int count)
        {
            // order
            GameObject targetObj = orderListObjs_[index];
            // index is the pool slot and count is the position in userData_.clientOrder.orders.
            // There are three display cases. An existing order with a seated client becomes an
            // offerable entry. Otherwise the entry shows either a dance-wait countdown or the
            // remaining wait time with a come-soon button.
            UIOHelper uio = orderListUIOs_[index];

            // ゾーンを初期化するか
            var order = userData_.clientOrder.orders[count];
            // The shown price starts as the order's base money and may be raised by the dance
            // skill bonus below.
            int money = order.money;
            string[] spotOrder = new string[] { "img00002", "img00006", "img00010", "img00014" };
            // 初期化
            if (order.isExist && mainField_.IsExistClient(order.slot))
            {
                // 設置済み
                uio.ChangeSpotTag("pattern_order", 0, 0);
                // This branch is for an order that exists and whose client is seated in the field,
                // so it can be served.
                uio.ChangeSpotTag("pattern_state", 2, 0);
                // 代金
                bool isEnable = true;
                // スキル効果による増減
                bool useMoneyUpIcon = false;
                int addMoney = 0;
                // The rate is a percentage starting at 100, so bonuses add percentage points.
                // addMoney collects flat bonuses.
                float addMoneyRate = 100f;
                bool isEffectedSkillDance = userData_.IsEffectedSkillDance ();
                // オーダー
                for( int i = 0; i < 4 && i < order.orders.Count; i++ )
                {
                    // At most four items are drawn, because the entry has only four icon slots.
                    var item = order.orders[i];
                    // 所持数
                    int possession = userData_.HaveFoodNum(item.food_id);
                    // オーダーチェック
                    uio.ChangeSpotTag(string.Format("onoff_order{0:00}", i+1), 1, 0);
                    // テクスチャ
                    uio.SetTexture (spotOrder[i], mainField_.GetFoodIcon(item.food_id));
                    // 数値
                    uio.SetNumber(string.Format("num_order{0}", i + 1), item.order_num);
                    // The icon button offers a jump to cooking only when the player holds fewer
                    // than the ordered count. With enough food it is hidden, and the check mark is
                    // shown instead of the question-mark tag.
                    var button = orderListObjs_[index].transform.Find(spotOrder[i]).GetComponent<Button>();
                    // 所持数
                    if (item.order_num <= possession)
                    {
                        // 状態が変わっているなら変更
                        if (orderIndexs_[index] != count || orderPatterns_[index] != OrderPattern.ENABLE)
                        {
                            // The check and question-mark tags are rewritten only when the entry
                            // has been rebound or is leaving a non-ENABLE pattern. This keeps the
                            // tags from being rewritten every frame.
                            uio.ChangeSpotTag(string.Format("onoff_check{0:00}", i + 1), 1, 0);
                            uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 0, 0);
                        }
                        // 料理提供中はjump先がないので教えてくれない方がよいと。これは提供に必要な数がある状態でのみ有効。不足分を調理でジャンプは出来ます
                        button.gameObject.SetActive(false);
                    }
                    else
                    {
                        // 状態が変わっているなら変更
                        if (orderIndexs_[index] != count || orderPatterns_[index] != OrderPattern.ENABLE)
                        {
                            uio.ChangeSpotTag(string.Format("onoff_check{0:00}", i + 1), 0, 0);
                            uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 1, 0);
                        }
                        // 調理へのボタン
                        button.gameObject.SetActive(true);
                        // One missing item is enough to disable the offer button for the whole
                        // order.
                        CreateCookJumpButton (button, item.food_id);
                        // 一部足りない
                        isEnable = false;
                    }

                    // スキル代金バフ
                    if (isEffectedSkillDance == true) {
                        // With the dance skill active, bonuses are added from the per-food table
                        // and from every group table the food belongs to. useMoneyUpIcon is set
                        // only after this loop, so the group lookup runs for every item.
                        int foodID = item.food_id;
                        if (userData_.skillFactorAddFoodResult.ContainsKey (foodID) == true) {
                            var addResult = userData_.skillFactorAddFoodResult [foodID];
                            addMoney += addResult.money;
                            addMoneyRate += addResult.money_rate;
                        }
                        if (useMoneyUpIcon == false) {
                            var foodInfo =masterData_.mFood.Get (foodID);
                            foreach (var food_group in foodInfo.food_group) {
                                if (userData_.skillFactorAddFoodGroupResult.ContainsKey (food_group) == true) {
                                    var addResult = userData_.skillFactorAddFoodGroupResult [food_group];
                                    addMoney += addResult.money;
                                    addMoneyRate += addResult.money_rate;
                                }
                            }
                        }
                    }
                }
                // 代金バフが効いている
                if (0 < addMoney || 100f < addMoneyRate) {
                    // The bonus is applied only when it raises the price. For example, money 200,
                    // rate 110 and addMoney 5 give Floor(200 × 110 / 100) + 5 = 225. A rate of 100
                    // or less with addMoney 0 or less leaves the base price.
                    useMoneyUpIcon = true;
                    money = Util.Floor(money * addMoneyRate / 100f) + addMoney;
                }
                // デバッグ
                if( DebugFlag.Value( DebugFlag.Type.ORDER_NO_COST ) )
                {
                    // This debug flag makes any order offerable, whether or not the food is held.
                    isEnable = true;
                }

                // 空きのものは非表示
                for( int i = order.orders.Count; i < 4; i++ )
                {
                    // Icon slots beyond the item count are hidden, and their buttons are
                    // deactivated.
                    uio.ChangeSpotTag(string.Format("onoff_order{0:00}", i + 1), 0, 0);
                    uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 0, 0);
                    var button = orderListObjs_[index].transform.Find(spotOrder[i]).GetComponent<Button>();
                    button.gameObject.SetActive(false);
                }

                // ユーザーの注文
                if ( 0 < order.user_id )
                {
                    // A user order shows the user's name and the first two lines of the user's
                    // wait comment. It also activates the button that jumps to that user.
                    var user = userData_.GetClientUser (order.user_id);
                    // 名前
                    uio.SetText("txt_username", string.Format("{0}さんからの注文", user.name));
                    // 特別注文 （ユーザー）
                    uio.ChangeSpotTag ("onoff_friendly", 2, 0);
                    // 吹き出し （ユーザー）
                    uio.ChangeSpotTag ("onoff_lines", 2, 0);
                    // 吹き出し分割
                    var words = user.SeparateComment (UserData.MessageType.WAIT);
                    // Up to two comment lines are written, and any unused line is blanked. For
                    // example, three parts show the first two, and one part shows one line plus an
                    // empty line.
                    int wordi;
                    for (wordi = 0; wordi < words.Count && wordi < 2; wordi++) {
                        uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), words [wordi]);
                    }
                    for (; wordi < 2; wordi++) {
                        uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), string.Empty);
                    }

                    // ユーザー情報へのジャンプボタン
                    var jumpButton = orderListObjs_ [index].transform.Find ("ctl00000").GetComponent<UIOButton> ();
                    jumpButton.gameObject.SetActive (true);
                    // The jump button's listener is replaced on each rebind, so it always refers
                    // to the slot of the order shown now.
                    CreateJumpUserButton (jumpButton, order.slot, uio);
                }
                else
                {
                    // ユーザー情報へのジャンプボタン非アクティブ
                    uio.SetText("txt_username", string.Empty);
                    // A non-user order clears the user name and hides the jump button. A client
                    // with a chara_id shows the special-order tag only when that chara is in
                    // captureTarget.
                    orderListObjs_[index].transform.Find("ctl00000").gameObject.SetActive(false);

                    // クライアントの注文
                    if (0 < order.chara_id)
                    {
                        // 特別注文 （クライアント）
                        if (userData_.captureTarget.ContainsKey(order.chara_id)) {
                            uio.ChangeSpotTag("onoff_friendly", 1, 0);
                        } else {
                            uio.ChangeSpotTag("onoff_friendly", 0, 0);
                        }
                        // 吹き出し （クライアント）
                        uio.ChangeSpotTag("onoff_lines", 2, 0);
                        var client = masterData_.mClient.Get(order.client_id);
                        // The wait text chosen by the order's text index is split on '|'. For
                        // example, "a|b|c" shows a and b, and "a" shows a and an empty second
                        // line.
                        var words = client.order_wait_text[order.order_wait_text_index].Split(new char[] { '|' });
                        int wordi;
                        for (wordi = 0; wordi < words.Length && wordi < 2; wordi++)
                        {
                            uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), words [wordi]);
                        }
                        for (; wordi < 2; wordi++) {
                            uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), string.Empty);
                        }
                    }
                    else
                    {
                        // 特別注文 （クライアント）非アクティブ
                        uio.ChangeSpotTag("onoff_friendly", 0, 0);
                        // 吹き出し （クライアント）非アクティブ
                        uio.ChangeSpotTag("onoff_lines", 0, 0);
                    }
                }

                // アイテム表示
                uio.ChangeSpotTag("pattern_item_1", 0, 0);
                // Both item patterns are forced off in this branch.
                uio.ChangeSpotTag("pattern_item_2", 0, 0);
                // 代金上昇中
                uio.ChangeSpotTag("onoff_up", useMoneyUpIcon? 1: 0, 0);
                // 代金
                uio.SetNumber("num_needmoney", money);

                // 状態が変わっているなら変更
                if (orderPatterns_[index] != OrderPattern.ENABLE)
                {
                    // 提供ボタン
                    uio.ChangeSpotTag( "btn_offer", ( isEnable ? 1 : 0 ), 0 );
                    // キャンセルボタン
                    uio.ChangeSpotTag("btn_cancel", 0, 0);

                    // The offer and cancel tags are set only on the switch into ENABLE. Afterwards
                    // pointer callbacks manage them, so they are not reset while the button is
                    // held.
                    orderPatterns_[index] = OrderPattern.ENABLE;
                }
                // 提供ボタンアクティブ
                var offerButton = orderListObjs_[index].transform.Find("btn_offer").GetComponent<UIOButton>();
                // The offer button is shown only when every item is held, or when the debug flag
                // is on. Its listener stores this order's slot for SELECT_ORDER.
                if (isEnable)
                {
                    offerButton.gameObject.SetActive(true);
                    CreateOrderButton(offerButton, order.slot, uio);
                }
                else
                {
                    offerButton.gameObject.SetActive(false);
                }
                // キャンセルボタンアクティブ
                var cancelButton = orderListObjs_[index].transform.Find("btn_cancel").GetComponent<UIOButton>();
                {
                    cancelButton.gameObject.SetActive(true);
                    // CreateCancelButton does not clear old listeners itself, so they are removed
                    // here first. Without this, a recycled entry would gain one more cancel
                    // listener on every update.
                    cancelButton.onClick.RemoveAllListeners();
                    CreateCancelButton(cancelButton, order.slot, uio);
                }
                // いそげボタン非アクティブ
                orderListObjs_[index].transform.Find("btn_comesoon").gameObject.SetActive(false);

                // クライアントモデル表示
                if (loadClientModel_.ContainsKey(order.slot))
                {
                    // A loaded but hidden model is shown once, and its wait motion starts at that
                    // moment. Later updates leave a visible model as it is.
                    ModelPair pair = loadClientModel_[order.slot];
                    if (!pair.obj.activeSelf)
                    {
                        pair.obj.SetActive(true);
                        OrderWaitMotionPaly(pair.model, order);
                    }
                }
            }
            else
            {
  
                // ダンス待機かどうか見る
                bool isDanceWait = false;
                // The entry's order is not servable now. Only client orders can show the dance
                // wait: the client's chara must be in the dance deck while the dance skill is
                // playing. User orders go straight to the wait display.
                if (0 < order.user_id)
                {
                    // ユーザーはダンス待機しない
                }
                else
                {
                    // クライアント
                    var client = masterData_.mClient.Get(order.client_id);
                    var danceCarIDs = userData_.DanceDeckCharaIDs ();
                    isDanceWait = (0 < client.chara_id && userData_.IsSkillDancePlay () && danceCarIDs.Contains(client.chara_id));
                }

                if (isDanceWait)
                {
                    // ダンス待受中
                    uio.ChangeSpotTag("pattern_order", 2, 0);

                    // キャンセルボタン
                    var cancel_button = orderListObjs_[index].transform.Find("btn_cancel").GetComponent<UIOButton>();
                    // The cancel button stays usable during the dance wait. Its listeners are
                    // cleared and rebound each update, like in the servable branch.
                    cancel_button.onClick.RemoveAllListeners();
                    CreateCancelButton(cancel_button, order.slot, uio);
                    if (orderPatterns_[index] != OrderPattern.DANCE)
                    {
                        uio.ChangeSpotTag( "btn_cancel", 0, 0);
                        orderPatterns_[index] = OrderPattern.DANCE;
                    }

                    // 提供ボタン非アクティブ
                    orderListObjs_[index].transform.Find("btn_offer").gameObject.SetActive(false);
                    // ユーザーボタン非アクティブ
                    orderListObjs_[index].transform.Find("ctl00000").gameObject.SetActive(false);
                    // いそげボタン非アクティブ
                    orderListObjs_[index].transform.Find("btn_comesoon").gameObject.SetActive(false);

                    // ダンス時間
                    var danceMasterData = masterData_.mDance.Get(userData_.skillDancePlayID);
                    // The remaining dance time is shown as minutes and seconds, and as a bar
                    // capped at 100. For example, 125 s shows 2:05 and, with a dance_time of 300,
                    // a bar of 41.7. A dance_time of 0 or less leaves the bar at 0.
                    long danceeTime = userData_.SkillDanceLastTime ();
                    uio.SetNumber("num_minute", (int)((danceeTime / 60) % 60));
                    uio.SetNumber("num_second", (int)(danceeTime % 60));
                    float danceTimePer = 0;
                    if (0 < danceMasterData.dance_time) {
                        danceTimePer = Util.SmallOf (100f, danceeTime * 100f / danceMasterData.dance_time);
                    }
                    uio.SetSpotBar ("bar00000", danceTimePer, false);

                    // ダンス時間表示
                    uio.ChangeSpotTag("pattern_state", 2, 0);
                }
                else
                {
                    // 提供すみ
                    uio.ChangeSpotTag("pattern_order", 1, 0);

                    // キャンセルボタン非アクティブ
                    uio.ChangeSpotTag("btn_cancel", 2, 0);

                    // 提供ボタン非アクティブ
                    orderListObjs_[index].transform.Find("btn_offer").gameObject.SetActive(false);
                    // キャンセルボタン非アクティブ
                    orderListObjs_[index].transform.Find("btn_cancel").gameObject.SetActive(false);
                    // ユーザーボタン非アクティブ
                    orderListObjs_[index].transform.Find("ctl00000").gameObject.SetActive(false);

                    // 残り時間
                    uio.SetNumber("num_minute", (int)((order.wait / 60) % 60));
                    // The order wait time is shown the same way, against the order cancel time
                    // from the utility master data. A cancel time of 0 or less gives an empty bar.
                    uio.SetNumber("num_second", (int)(order.wait % 60));
                    float waitTimePer = 0;
                    if (0 < masterData_.mUtility.order_cancel_time) {
                        waitTimePer = Util.SmallOf (100f, order.wait * 100f / masterData_.mUtility.order_cancel_time);
                    }
                    uio.SetSpotBar ("bar00000", waitTimePer, false);
                    // While wait time remains, the come-soon button is shown and bound to this
                    // slot. Once the wait reaches 0, the button is hidden and the expired state
                    // tag is set.
                    if (0 < order.wait)
                    {
                        // 制限時間中
                        uio.ChangeSpotTag("pattern_state", 0, 0);

                        // いそげボタンアクティブ
                        var comeSoonButton = orderListObjs_[index].transform.Find("btn_comesoon").GetComponent<UIOButton>();
                        comeSoonButton.gameObject.SetActive(true);
                        CreateComeSoonButton(comeSoonButton, order.slot, uio);
                        if (orderPatterns_[index] != OrderPattern.WAIT)
                        {
                            uio.ChangeSpotTag("btn_comesoon", 0, 0);
                            orderPatterns_[index] = OrderPattern.WAIT;
                        }
                    }
                    else
                    {
                        // 制限時間過ぎた
                        uio.ChangeSpotTag("pattern_state", 1, 0);

                        // いそげボタン非アクティブ
                        orderListObjs_[index].transform.Find("btn_comesoon").gameObject.SetActive(false);

                        // The come-soon tag is written only when entering the COME_SOON pattern,
                        // so repeated updates of an expired entry do not rewrite it.
                        if (orderPatterns_[index] != OrderPattern.COME_SOON)
                        {
                            uio.ChangeSpotTag("btn_comesoon", 2, 0);
                            orderPatterns_[index] = OrderPattern.COME_SOON;
                        }
                    }
                }

                // アイテム表示
                uio.ChangeSpotTag("btn_offer", 3, 0);
                // None of the non-servable states show the offer, special, comment, bonus or item
                // tags, or any of the four food icons.
                uio.ChangeSpotTag("onoff_friendly", 0, 0);
                uio.ChangeSpotTag("onoff_lines", 0, 0);
                uio.ChangeSpotTag("onoff_up", 0, 0);
                uio.ChangeSpotTag("pattern_item_1", 0, 0);
                uio.ChangeSpotTag("pattern_item_2", 0, 0);
                for( int i = 0; i < 4; ++i )
                {
                    // オーダー画像
                    orderListObjs_[index].transform.Find(spotOrder[i]).gameObject.SetActive(false);
                    uio.ChangeSpotTag(string.Format("onoff_order{0:00}", i + 1), 0, 0);
                    uio.ChangeSpotTag(string.Format("onoff_check{0:00}", i + 1), 0, 0);
                    uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 0, 0);
                    orderListObjs_[index].transform.Find(spotOrder[i]).gameObject.SetActive(false);
                }

                // クライアントモデル非表示
                if (loadClientModel_.ContainsKey(order.slot))
                {
                    // In the non-servable branch, a user order's model is hidden. A client model
                    // stays visible only during the dance wait and is hidden otherwise.
                    if (0 < order.user_id)
                    {
                        // ユーザーなら非表示
                        loadClientModel_[order.slot].obj.SetActive(false);
                    }
                    else
                    {
                        // クライアント
                        // ダンス先行注文中？
                        if ( isDanceWait )
                        { 
                            ModelPair pair = loadClientModel_[order.slot];
                            if (!pair.obj.activeSelf)
                            {
                                pair.obj.SetActive(true);
                                OrderWaitMotionPaly(pair.model, order);
                            }
                        }
                        else
                        {
                            // 非表示
                            loadClientModel_[order.slot].obj.SetActive(false);
                        }
                    }
                }
            }

            // Records which order this pool entry now shows. The next call compares this value to
            // decide whether the tags need a full rewrite.
            orderIndexs_[index] = count;
        }

        /// <summary>
        /// Clears listeners before binding, so a recycled entry jumps only to the food it shows
        /// now. The click just records the food id, and MainStep checks CanCreateFood before
        /// leaving.
        /// </summary>
        private void CreateCookJumpButton(UnityEngine.UI.Button button, int food_id)
        {
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
                {
                    mainButton_ = MainButton.JUMP_COOK;
                    tempJumpFoodID_ = food_id;
                });
        }

        // 提供ボタン作成
        private void CreateOrderButton(UIOButton button, int slot, UIOHelper uio)
        {
            // The offer button's listeners are replaced on each rebind. The two pointer callbacks
            // set the btn_offer tag to 1 and to 2, and the click stores this slot for
            // SELECT_ORDER.
            button.onClick.RemoveAllListeners();
            button.SetPointerFunc
                (
                 () => { uio.ChangeSpotTag("btn_offer", 1, 0); },
                 () => { uio.ChangeSpotTag("btn_offer", 2, 0); }
                );
            button.onClick.AddListener(() =>
                {
                    mainButton_ = MainButton.SELECT_ORDER;
                    tempSelectOrderSlot_ = slot;

                });
        }

        // キャンセルボタン作成
        private void CreateCancelButton(UIOButton button, int slot, UIOHelper uio)
        {
            // Unlike the other Create*Button helpers, this one does not remove existing listeners,
            // so both of its callers clear them before calling it.
            button.SetPointerFunc
                (
                 () => { uio.ChangeSpotTag("btn_cancel", 0, 0); },
                 () => { uio.ChangeSpotTag("btn_cancel", 1, 0); }
                );
            button.onClick.AddListener(() =>
                {
                    mainButton_ = MainButton.CANCEL_ORDER;
                    tempSelectOrderSlot_ = slot;
                });
        }

        // コムスーンボタン作成
        private void CreateComeSoonButton(UIOButton button, int slot, UIOHelper uio)
        {
            // The come-soon button sets COME_SOON with this slot. QuickStep then looks up the
            // order again and checks its wait time.
            button.onClick.RemoveAllListeners();
            button.SetPointerFunc
                (
                 () => { uio.ChangeSpotTag("btn_comesoon", 0, 0); },
                 () => { uio.ChangeSpotTag("btn_comesoon", 1, 0); }
                );
            button.onClick.AddListener(() =>
                {
                    mainButton_ = MainButton.COME_SOON;
                    tempSelectOrderSlot_ = slot;
                });
        }

        /// <summary>
        /// The user-name spot acts as the button. Its pointer callbacks set the ctl00000 tag to 0
        /// and to 1, and the click stores the slot for JUMP_USER.
        /// </summary>
        private void CreateJumpUserButton(UIOButton button, int slot, UIOHelper uio)
        {
            button.onClick.RemoveAllListeners();
            button.SetPointerFunc
                (
                 () => { uio.ChangeSpotTag("ctl00000", 0, 0); },
                 () => { uio.ChangeSpotTag("ctl00000", 1, 0); }
                );
            button.onClick.AddListener(() =>
                {
                    mainButton_ = MainButton.JUMP_USER;
                    tempSelectOrderSlot_ = slot;
                });
        }

        // 解放
        private void ReleaseOrderList()
        {
            // The pooled list objects, their UIO helpers and the scroll object are dropped
            // together. Setting the scroll object to null also stops LateUpdate from moving the 3D
            // layer.
            orderListObjs_.Clear();
            UIOHelper.Release(orderListUIOs_);
            SavingScrollObject.Release(ref orderScrollObj_);
        }

        // オーダーキャンセル
        private IEnumerator OrderCancel( int slot )
        {
            // ロード中のクライアントモデルをストップさせる
            StopLoadClientModel();

            // The loader is stopped above before this request, because a successful reply replaces
            // the order data and clears the models it is iterating over. A transport result of 0
            // leads to reading the reply, and a reply result of 0 is the success case.
            SvrConnect connect = SvrConnect.OrderCancel( slot );
            yield return connect.Connect(1);
            if ( connect.result == 0 )
            {
                JSON2Object responce = connect.GetResponceJson();
                int result = responce.getInt("result");
                if( result == 0 )
                {
                    Util.Tr( "ORDER CANCEL SUCCESSED" );

                    // 解放
                    ReleaseClientModel ();

                    // On success, all loaded models are released before the orders and client
                    // users are replaced from the reply. Empty slots are then refilled, and the
                    // avatar in the cancelled slot is removed from the field.
                    userData_.clientOrder.SetOrder( responce.getJSON2Array("client") );
                    userData_.SetClientUser( responce.getJSON2Array("client_user") );
                    // 空欄を埋める
                    userData_.clientOrder.CheckEmpty();

                    // クライアント削除
                    mainField_.ReleaseClientAvatar( slot );
                }
                else
                {
                    // A reply error and a transport failure both go to ServerFlag.ConnectError,
                    // with the reply code or 0. In every case the model loader is restarted at the
                    // end.
                    Util.Tr( "ORDER CANCEL ERROR" );
                    // エラー再接続
                    yield return ServerFlag.ConnectError( result );
                }
            }
            else
            {
                Util.Tr( "ORDER CANCEL FAILED" );
                // エラー再接続
                yield return ServerFlag.ConnectError( 0 );
            }

            // オーダー一覧再開
            StartLoadClientModel();
        }

        // オーダー完了
        private IEnumerator OrderComplete( int slot )
        {
            // This is called from OfferStep after every ordered item has been dropped. The caller
            // has stopped the loader when the order was selected.
            SvrConnect connect = SvrConnect.OrderComplete( slot );
            yield return connect.Connect(1);
            if ( connect.result == 0 )
            {
                JSON2Object responce = connect.GetResponceJson();
                int result = responce.getInt("result");
                if( result == 0 )
                {
                    Util.Tr( "ORDER COMPLETE SUCCESSED" );

                    // オーダー数カウンタ
                    int beforeOrderCnt = userData_.clientOrder.orders.Count ();

                    // クライアント削除
                    ReleaseClientModel ();

                    // クライアント再設定
                    userData_.clientOrder.SetOrder( responce.getJSON2Array("client") );
                    // Models are released before the order data is replaced, because
                    // loadClientModel_ is keyed by slot and the slots may now hold different
                    // orders.
                    userData_.SetClientUser( responce.getJSON2Array("client_user") );
                    // 空欄を埋める
                    userData_.clientOrder.CheckEmpty();

                    // オーダー数変更カウンタ
                    int afterOrderCnt = userData_.clientOrder.orders.Count ();

                    // スクロールオブジェクトの描画位置更新
                    if (beforeOrderCnt != afterOrderCnt) {
                        // The list is resized only when the order count changed. The size is still
                        // capped by usable seats: for example, 6 orders becoming 5 with 4 seats
                        // resizes to 4.
                        orderScrollObj_.Resize (
                            Util.SmallOf (afterOrderCnt, mainField_.EnableSitSeatCount ()));
                    }

                    // キャラ情報
                    userData_.clientOrder.SetCharaCnt ( responce.getJSON2Array ("chara_client") );

                    // 演出開始
                    yield return EatStep( selectOrder_, responce );

                    // クライアント削除
                    mainField_.ReleaseClientAvatar( slot );
                }
                else
                {
                    Util.Tr( "ORDER COMPLETE ERROR" );
                    // エラー再接続
                    yield return ServerFlag.ConnectError( result );
                }
            }
            else
            {
                Util.Tr( "ORDER COMPLETE FAILED" );
                // エラー再接続
                yield return ServerFlag.ConnectError( 0 );
            }
        }

        // オファー
        private IEnumerator OfferStep()
        {
            // 注文ボタンの入力終了
            sound_.PlaySe(Sound.SeID.BUTTON);

            // オファー
            yield return InitOffer();
            // The camera is updated every frame of the offer so the player can rotate the view.
            // The commands set by the back button and by food pointer-down are handled inside the
            // loop.
            while (true)
            {
                // ドラッグでは正しくメインたんが回転しないので
                // ホイールスクロールでは操作できるようにしておく
                cameraMove_.WheelScroll();

                // カーソル操作
                cameraMove_.Update();

                if (offerExec_ != OfferExec.NONE)
                {
                    if (offerExec_ == OfferExec.BACK)
                    {
                        // 戻る
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        // 提供リストをリセット
                        selectOrder_.ResetOffer();
                        // On back, the items dropped so far are cleared from the order, and the
                        // list is shown again with no server call.
                        break;
                    }
                    else if (offerExec_ == OfferExec.DRAG)
                    {
                        // ドラッグ
                        selectIndex_ = tempIndex_;

                        // ドラッグ開始
                        selectFood_ = offerItemIDs_[selectIndex_];
                        // The chosen item index is fixed here from tempIndex_, so a pointer-down
                        // event during the drag cannot change which food is being offered.
                        yield return FoodDrag();

                        // 注文が完了したか
                        bool complate = true;
                        // The order is complete when every item has at least its ordered count.
                        // For example, 2×A and 1×B need two A drops and one B drop.
                        foreach (var order in selectOrder_.orders)
                        {
                            if (order.offer_items.Count < order.order_num)
                            {
                                complate = false;
                                break;
                            }
                        }
                        if (complate)
                        {
                            // クライアント側を向く
                            yield return FocusClient ();

                            // 完了処理
                            if ( DebugFlag.Value( DebugFlag.Type.ORDER_NO_COST ) )
                            {
                                // In debug mode the eat sequence plays with a fixed 10 money and
                                // 10 heart, and the offer is reset locally instead of being sent
                                // to the server.
                                yield return EatAnimation( selectOrder_, 10, 10 );
                                selectOrder_.ResetOffer ();
                            }
                            else
                            {
                                // The real completion goes to the server, and the menu money
                                // display is redrawn afterwards. Leaving the loop then runs
                                // ReleaseOfferStep.
                                yield return OrderComplete( selectOrder_.slot );
                                // お金のレンダ
                                UpdateMoney();
                            }

                            // 戻る
                            break;
                        }
                    }
                    // ボタンの入力終了
                    offerExec_ = OfferExec.NONE;
                }

                // Waits one frame so input events can set offerExec_ before the next poll.
                yield return null;
            }

            // オファー解放
            ReleaseOfferStep();
        }

        // オファー初期化
        private IEnumerator InitOffer()
        {
            // クライアント非表示
            // 隠さないと回転したとき左上に表示される
            foreach (var pair in loadClientModel_)
            {
                // All list models are hidden before the camera turns toward the client. They are
                // shown again by UpdateOrderOne once the list is visible.
                pair.Value.obj.SetActive(false);
            }

            // 非表示化
            SetActiveOrderView(false);
            // This switches from the list view to the offer view: the 2D and 3D list layers go
            // off, and the offer menu and the 3D food layer come on. All effect objects start off.
            offerLayer_.gameObject.SetActive(true);
            orderListLayer_.gameObject.SetActive(false);
            orderList3DLayer_.gameObject.SetActive(false);
            main3DLayer_.gameObject.SetActive(true);
            orderFoodTf_.gameObject.SetActive(true);
            moveEffectTf_.gameObject.SetActive(false);
            flowerEffectTf_.gameObject.SetActive(false);
            supplyNormalEffectTf_.gameObject.SetActive(false);
            supplyBonusEffectTf_.gameObject.SetActive(false);
            charaHeartTf_.gameObject.SetActive(false);

            // ステータス表示
            statusLayer_.gameObject.SetActive(true);

            // クライアント側に目線
            yield return StartCoroutine (FocusClient ());

            // クライアントの元のモデルを座標に配置 注文補助
            {
                // テーブル情報
                var clientAvatar = mainField_.GetClientAvatar(selectOrder_.slot);
                // The food marker is placed one cell from the seat, in the seat's facing
                // direction. Rotation 0 gives z+1, 1 gives x+1, 2 gives z−1 and 3 gives x−1. For
                // example, seat (4,6) with rotation 1 becomes (5,6), and the marker goes to (6, 1,
                // 7). Any other rotation value adds no offset.
                var sitSeat = clientAvatar.sitSeat;
                // テーブルから椅子までの方向にオブジェクト配置
                var table_x = sitSeat.x;
                var table_z = sitSeat.z;
                if (sitSeat.rotate == 0) {
                    table_z++;
                } else if(sitSeat.rotate == 1) {
                    table_x++;
                } else if(sitSeat.rotate == 2) {
                    table_z--;
                } else if(sitSeat.rotate == 3) {
                    table_x--;
                }

                orderFoodTf_.position = new Vector3((float)(table_x + 1), 1f, (float)(table_z + 1));
            }

            // 受け皿オブジェクトのテクスチャを作成
            {
                var meshRenderer = orderFoodTf_.GetComponent<MeshRenderer>();
                // The marker shows the icon of the first ordered food, with a tint at alpha 0.25.
                // FoodDrag raises the alpha to 0.5 when an item is filled.
                meshRenderer.material.mainTexture = mainField_.GetFoodIcon(selectOrder_.orders[0].food_id);
                meshRenderer.material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.25f));
            }

            // 注文UIO
            {
                // The catering screen's spot objects are cleared first, so a second visit does not
                // create a duplicate back button.
                uio_order_catering_.ReleaseSpotArea();

                // 戻るボタン
                UIOButton backButton = UIHelper.CreateUIOButton (uio_order_catering_, "bt_back", 0, 1);
                backButton.onClick.AddListener (() => {
                    offerExec_ = OfferExec.BACK;
                });
            }

            // 商品一覧スクロールビュー作成
            Rect baseRect = new Rect();
            {
                // The item cell size and spacing come from the two food-area spots, the same way
                // as for the order list.
                var scrollSpot = uio_order_catering_.FindSpot("box00000");
                var spotFood1 = uio_order_catering_.FindSpot("spot_foodarea1");
                var spotFood2 = uio_order_catering_.FindSpot("spot_foodarea2");

                baseRect.x = spotFood1.m_x;
                baseRect.y = spotFood1.m_y;
                baseRect.width = spotFood1.m_width;
                baseRect.height = spotFood1.m_height;

                offerScrollObj_ = new ScrollObject( offerLayer_, scrollSpot.m_width, scrollSpot.m_height );
                offerScrollObj_.Position( scrollSpot.m_x, -scrollSpot.m_y );
                offerScrollObj_.MovementType( ScrollRect.MovementType.Clamped );

                // スクロール位置を初期位置にリセット
                offerScrollObj_.NormalizedPosition(0f);

                // 伸縮イベントで余白なしに調整するため０
                int spacing = spotFood2.m_x - (spotFood1.m_x + spotFood1.m_width);
                offerScrollObj_.Spacing(spacing);

                int paddingX = spotFood1.m_x - scrollSpot.m_x;
                int paddingY = spotFood1.m_y - scrollSpot.m_y;
                // The padding is symmetric here, unlike the order list's extra 20 on the right.
                offerScrollObj_.Padding(paddingX, paddingX, paddingY, paddingY);
            }

            // 注文された料理を作成
            {
                var archive = uio_order_archive_.archive;
                var textures = uio_order_archive_.textures;

                string pathUio = string.Format("order_iteminfo.uio");

                // One entry is made per ordered item, with no cap at four. Its index i becomes the
                // position in offerItemIDs_ and offerItemUIOs_ that the item's event and favourite
                // listeners capture.
                for( int i = 0; i < selectOrder_.orders.Count; ++i )
                {
                    var one = selectOrder_.orders[i];
                    var food = masterData_.mFood.Get (one.food_id);

                    GameObject listObj = new GameObject();
                    RectTransform listRectTransform = listObj.AddComponent<RectTransform>();
                    listObj.name = (i + 1).ToString();

                    // UIHelper バイナリ
                    UIOHelper uio = UIOHelper.LoadBinary(pathUio, archive[pathUio], uiCanvasScaler_, listRectTransform, uioPrefab_);
                    uio.Setup(textures);
                    uio.SetScrollPosition(720f);
                    uio.SetTexture("dthumb_menu", mainField_.GetFoodIcon (one.food_id));
                    uio.ChangeSpotTag("pattern_txt", 1);
                    uio.SetText("txt_foodname", food.name);
                    uio.SetText("txt_foodname_2", food.name2);
                    // During the tutorial the fixed tutorial payout is shown. Otherwise the price
                    // for one food comes from the skill-adjusted money in user data.
                    if (userData_.isTutorial) {
                        uio.SetNumber("num_gamemoney", tutorial_order_money_);
                    } else {
                        uio.SetNumber("num_gamemoney", userData_.SkillEffectedFoodOrderMoney (one.food_id));
                    }
                    uio.ChangeSpotTag("favorite_onoff", userData_.IsFavFood(one.food_id));
                    uio.ChangeSpotTag("new_onoff", 0);
                    // The held count shown already subtracts any of this food dropped on the order
                    // before.
                    UpdateFoodNum(one.food_id, uio);
                    uio.Update();

                    // 料理選択イベント
                    var eventTrigger = UIHelper.CreateEventTrigger(uio.CreateSpotObject("bt_choicefood"));
                    // The food entry gets drag-forwarding events rather than a click, so pressing
                    // an item can both scroll the list and start a drag.
                    CreateItemEvent(eventTrigger, i);

                    // チュートリアル中はお気に入りなし
                    if (!userData_.isTutorial) {
                        var favButton = UIHelper.CreateButton(uio.CreateSpotObject("favorite_onoff"));
                        CreateItemFavButton(favButton, uio, i);
                    }

                    // All three registries get one entry per item in the same order, which keeps
                    // the index i valid across them.
                    offerScrollObj_.AddObject(listObj, (int)baseRect.width, (int)baseRect.height);
                    offerItemIDs_.Add(one.food_id);
                    offerItemUIOs_.Add(uio);
                }
            }

            // UIOHelperの更新を終了させスポット情報を更新
            uio_order_catering_.Update();

            // 表示改善
            uio_order_catering_.ChangeSpotTag("move_menu", 0, 0);

            // 固有入力セットアップ
            offerScrollLayer_.gameObject.SetActive(true);
            {
                // The camera touch handlers on the drag layer are cleared and added again on each
                // InitOffer, so repeated offers do not stack handlers.
                var eventTrigger = offerScrollLayer_.GetComponent<EventTrigger>();
                eventTrigger.triggers.Clear();

                // 1. 新たに生成します
                EventTrigger.Entry entry = new EventTrigger.Entry();
                // 2. EventTriggerTypeを生成します（OnPointerDown）
                entry.eventID = EventTriggerType.PointerDown;
                // 3. 実行内容となるEventイベントにコードを登録していきます
                // 押したときにカメラ操作を開始
                entry.callback.AddListener((eventData) => {
                    cameraMove_.TouchStart();
                });
                // 4. トリガーにイベントを紐づけます
                eventTrigger.triggers.Add(entry);

                // 新たに生成
                var entry_ = new EventTrigger.Entry();
                // EventTriggerTypeを生成（OnPointerUp）
                entry_.eventID = EventTriggerType.PointerUp;

                // 離したときにカメラ操作を終了
                entry_.callback.AddListener((eventData) => {
                    cameraMove_.TouchEnd(true);
                });
                eventTrigger.triggers.Add(entry_);
            }

            // 入力コマンド
            offerExec_ = OfferExec.NONE;
        }

        /// <summary>
        /// This uses the same seat-to-cell offset as InitOffer. The camera target is shifted by
        /// 0.9/1.0 in the tutorial and 1.6/1.6 otherwise. On the shop side it only sets a camera
        /// target at speed 10 and returns at once. Otherwise it waits for OnCameraMoveInitShop and
        /// then calls UpdateAreaChangeMove.
        /// </summary>
        private IEnumerator FocusClient()
        {
            // テーブルから椅子までの方向にオブジェクト配置
            var clientAvatar = mainField_.GetClientAvatar(selectOrder_.slot);
            var sitSeat = clientAvatar.sitSeat;
            var table_x = sitSeat.x;
            var table_z = sitSeat.z;
            if (sitSeat.rotate == 0) {
                table_z++;
            } else if(sitSeat.rotate == 1) {
                table_x++;
            } else if(sitSeat.rotate == 2) {
                table_z--;
            } else if(sitSeat.rotate == 3) {
                table_x--;
            }

            if (userData_.isTutorial)
            {
                // 店舗ターン？
                if (mainField_.isShopSide)
                {
                    // リソース開放しない
                    mainField_.SetCameraTargetMove((float)table_x + 0.9f, (float)table_z + 1f, 10);
                }
                else
                {
                    // リソース開放する
                    yield return mainField_.OnCameraMoveInitShop((float)table_x + 0.9f, (float)table_z + 1f, 1);
                    mainField_.UpdateAreaChangeMove ();
                }
            }
            else
            {
                // 店舗ターン？
                if (mainField_.isShopSide)
                {
                    // リソース開放しない
                    mainField_.SetCameraTargetMove((float)table_x + 1.6f, (float)table_z + 1.6f, 10);
                }
                else
                {
                    // リソース開放する
                    yield return mainField_.OnCameraMoveInitShop((float)table_x + 1.6f, (float)table_z + 1.6f, 1);
                    mainField_.UpdateAreaChangeMove ();
                }
            }
        }

        // オファー解放
        private void ReleaseOfferStep()
        {
            // The offer list is released before the list view is restored. The touch is ended with
            // false and any cutlery and food markers are cleared, so the list view starts clean.
            ReleaseOfferList();

            // オファー処理終了

            // 表示改善
            SetActiveOrderView(true);
            offerScrollLayer_.gameObject.SetActive(false);
            offerLayer_.gameObject.SetActive(false);
            orderListLayer_.gameObject.SetActive(true);
            orderList3DLayer_.gameObject.SetActive(true);
            main3DLayer_.gameObject.SetActive(false);

            // ステータス非表示化
            statusLayer_.gameObject.SetActive(false);

            // カメラムーブ_タッチ終了
            cameraMove_.TouchEnd (false);

            // 注文品リセット
            ResetOrderFood ();

            // リソース開放
            uio_order_catering_.ReleaseSpotArea ();
        }

        // お気に入りボタンにイベント作成
        private void CreateItemFavButton(Button button, UIOHelper uio, int index)
        {
            // A favourite is toggled in user data at once, with the matching sound and tag. The
            // server is updated only when Drive ends, through the diff against the entry snapshot.
            button.onClick.AddListener(() =>
                {
                    int foodID = offerItemIDs_[index];
                    if (userData_.IsFavFood(foodID))
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        userData_.RemoveFavFood(foodID);
                        uio.ChangeSpotTag("favorite_onoff", 0);
                    }
                    else
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        userData_.AddFavFood(foodID);
                        uio.ChangeSpotTag("favorite_onoff", 1);
                    }
                });
        }

        // 商品スクロールビューにイベント作成
        private void CreateItemEvent(EventTrigger trigger, int index)
        {
            // Pointer-down starts the scroll drag and may also start a food drag. Drag and EndDrag
            // are forwarded to the scroll object, so touching an item still scrolls the list.
            trigger.triggers.Clear();

            // 1. 新たに生成します
            EventTrigger.Entry entry = new EventTrigger.Entry();
            // 2. EventTriggerTypeを生成します（OnPointerDown）
            entry.eventID = EventTriggerType.PointerDown;
            // 3. 実行内容となるEventイベントにコードを登録していきます
            //ボタンが押されたときの登録
            entry.callback.AddListener((eventData) => {
                   offerScrollObj_.OnBeginDrag(eventData as PointerEventData);
                    OnScrollPointerDown(index);
                });
            // 4. トリガーにイベントを紐づけます
            trigger.triggers.Add(entry);

            // 何をするかを定義
            var entryDrag = new EventTrigger.Entry();
            // EventTriggerTypeを生成（OnDrag）
            entryDrag.eventID = EventTriggerType.Drag;
            entryDrag.callback.AddListener((eventData) => {
                offerScrollObj_.OnDrag(eventData as PointerEventData);
            });
            trigger.triggers.Add(entryDrag);

            // 何をするかを定義
            var entry_ = new EventTrigger.Entry();
            // EventTriggerTypeを生成（OnEndDrag）
            entry_.eventID = EventTriggerType.EndDrag;
            //ドラッグが終わったときの登録
            entry_.callback.AddListener((eventData) => {
                    offerScrollObj_.OnEndDrag(eventData as PointerEventData);
                });
            trigger.triggers.Add(entry_);
        }

        // すでに配置されている料理を配置可能数からひく
        private void UpdateFoodNum(int food_id, UIOHelper uio)
        {
            // The held count is shown up to 99. Above that, pattern_possess is switched to 1 and
            // 99 is shown: for example, 150 held shows 99 with pattern 1, and 40 shows 40 with
            // pattern 0.
            int fNum = FoodNum(food_id);
            if (fNum > 99)
            {
                uio.ChangeSpotTag("pattern_possess", 1, 0);
                uio.SetNumber("num_possession", 99, 99);
            }
            else
            {
                uio.ChangeSpotTag("pattern_possess", 0, 0);
                uio.SetNumber("num_possession", fNum, 99);
            }
        }

        // 料理の残り数を計算
        private int FoodNum(int food_id)
        {
            // 所持数セット
            int fNum = userData_.HaveFoodNum(food_id);
            // The remaining count is the held count minus the items already dropped on the first
            // order line for this food. For example, 5 held with 2 dropped gives 3. A held count
            // of 0 or less is returned unchanged.
            if (0 < fNum)
            {
                MFood.One food = masterData_.mFood.Get(food_id);

                // すでに設置されている料理を所持数からひく
                // オーダー
                for( int i = 0; i < selectOrder_.orders.Count; ++i )
                {
                    var o = selectOrder_.orders[i];

                    // 料理が違うなら無視
                    if( o.food_id != food_id )
                    {
                        continue;
                    }

                    fNum -= o.offer_items.Count;
                    break;
                }
            }

            return fNum;
        }

        // スクロールリストクリック
        private void OnScrollPointerDown(int index)
        {
            // A drag starts only when at least one of this food remains (or the debug flag is on)
            // and some order line for this food is still short. Otherwise the press only scrolls.
            int foodID = offerItemIDs_[index];
            // 所持数を見て配置できるかを見る
            if (!DebugFlag.Value(DebugFlag.Type.ORDER_NO_COST) && FoodNum(foodID) <= 0)
            { 
                return;
            }

            // 追加可能か調べる
            for( int i = 0; i < selectOrder_.orders.Count; ++i )
            {
                var o = selectOrder_.orders[i];

                // 料理が違うなら無視
                if( o.food_id != foodID )
                {
                    continue;
                }

                // 提供完了済み
                if( o.order_num <= o.offer_items.Count )
                {
                    continue;
                }

                // ドラッグ開始
                offerExec_ = OfferExec.DRAG;
                tempIndex_ = index;
                break;
            }
        }

        // 解放
        private void ReleaseOfferList()
        {
            // The per-item helpers and the scroll object are released, and the id list is cleared,
            // so the next InitOffer starts from index 0.
            UIOHelper.Release(offerItemUIOs_);
            ScrollObject.Release(ref offerScrollObj_);

            offerItemIDs_.Clear();
        }

        // クライアントオブジェクト解放
        private void ReleaseClientObject()
        {
            // The model is released before its object is destroyed, and both fields are set to
            // null so a second call does nothing.
            if (clientModel_ != null)
            {
                clientModel_.Release();
                clientModel_ = null;
            }
            if (null != clientObj_)
            {
                Util.DestroyGameObject(clientObj_);
                clientObj_ = null;
            }
        }

        // オーダーオブジェクト解放
        private void ReleaseOfferObject()
        {
            // Nothing is torn down unless exsitOrderObject_ is set.
            if (!exsitOrderObject_)
            {
                return;
            }

            Util.DestroyGameObjects(orderInteriorObjs_);
            if (playerModel_ != null)
            {
                playerModel_.Release();
                playerModel_ = null;
            }
            if (null != playerObj_)
            {
                Util.DestroyGameObject(playerObj_);
                playerObj_ = null;
            }
        }

        // 料理ドラッグ
        private IEnumerator FoodDrag()
        {
            // The drag lasts while the pointer is held. Each frame moves the drag image and the
            // trail effect to the pointer. On release, the drop is checked once and the loop ends
            // whether or not it landed.
            InitFoodDrag();
            while (true)
            {
                if (!Util.IsTouch())
                {
                    // 離した位置が提供エリアなら提供
                    Vector2 dropPosition = moveItemTf_.anchoredPosition;
                    // A drop counts when the anchored y plus 360 is at least 202, that is, when
                    // anchored y ≥ −158. For example, y −100 gives 260 and counts, while y −200
                    // gives 160 and is ignored.
                    if (202f <= dropPosition.y + 360f)
                    {
                        // The food goes to the first order line with this food id that is still
                        // short, and only that line gets one item per drop.
                        for (int i = 0; i < selectOrder_.orders.Count; ++i)
                        {
                            var o = selectOrder_.orders[i];

                            // 料理が違うなら無視
                            if (o.food_id != selectFood_)
                            {
                                continue;
                            }

                            // 提供完了済み
                            if (o.order_num <= o.offer_items.Count)
                            {
                                continue;
                            }

                            // 提供
                            o.offer_items.Add(selectFood_);
                            // rest is the number still needed on this line. At 0 the matching food
                            // slot turns opaque, its count clears and the marker tint rises to
                            // alpha 0.5. Otherwise the slot shows the remaining count.
                            int rest = o.order_num - o.offer_items.Count;
                            if (rest <= 0)
                            {
                                orderFoodRawImages_[i].color = new Color(1f, 1f, 1f, 1f);
                                orderFoodTexts_[i].text = string.Empty;
                                var meshRenderer = orderFoodTf_.GetComponent<MeshRenderer>();
                                meshRenderer.material.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f));
                            }
                            else
                            {
                                orderFoodTexts_[i].text = rest.ToString();
                            }
                            // The held count on the dragged item is redrawn, because FoodNum now
                            // subtracts the item just dropped.
                            UpdateFoodNum(selectFood_, offerItemUIOs_[selectIndex_]);

                            // スキル代金バフが効いているか
                            bool isBonus = false;
                            // A bonus effect plays when the dance skill is active and the food, or
                            // any of its groups, has a positive flat or rate bonus.
                            if (userData_.IsEffectedSkillDance())
                            {
                                if (userData_.skillFactorAddFoodResult.ContainsKey(selectFood_))
                                {
                                    var addResult = userData_.skillFactorAddFoodResult[selectFood_];
                                    if (0 < addResult.money || 0f < addResult.money_rate)
                                    {
                                        isBonus = true;
                                    }
                                }
                                if (!isBonus)
                                {
                                    var foodInfo = masterData_.mFood.Get(selectFood_);
                                    foreach (var food_group in foodInfo.food_group)
                                    {
                                        if (userData_.skillFactorAddFoodGroupResult.ContainsKey(food_group))
                                        {
                                            var addResult = userData_.skillFactorAddFoodGroupResult[food_group];
                                            if (0 < addResult.money || 0f < addResult.money_rate)
                                            {
                                                isBonus = true;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // 提供エフェクト
                            if (isBonus)
                            {
                                // The effect is turned off, moved and turned on again, so it
                                // restarts at the marker even when it is still playing.
                                supplyBonusEffectTf_.gameObject.SetActive(false);
                                supplyBonusEffectTf_.position = orderFoodTf_.position;
                                supplyBonusEffectTf_.gameObject.SetActive(true);
                            }
                            else
                            {
                                supplyNormalEffectTf_.gameObject.SetActive(false);
                                supplyNormalEffectTf_.position = orderFoodTf_.position;
                                supplyNormalEffectTf_.gameObject.SetActive(true);
                            }
                            sound_.PlaySe(Sound.SeName.ORDER);
                            break;
                        }
                    }
                    break;
                }

                // 上に動かしたらドラッグ画像を表示
                Vector3 nextPosition = Input.mousePosition;
                // The drag image appears only after the pointer first moves upward between frames,
                // so a press that does not move up shows only the trail effect.
                if (!showDrugImage_ && touchPosition_.y < nextPosition.y)
                {
                    showDrugImage_ = true;
                    moveItemImage_.enabled = true;
                }
                touchPosition_ = nextPosition;
                moveItemTf_.anchoredPosition3D = Util.ScreenToCanvasPostion3D(touchPosition_, mainCamera_, uiCanvasRect_);
                UpdateMoveEffect();
                yield return null;
            }
            ReleaseFoodDrag();
        }

        // 料理ドラッグ初期化
        private void InitFoodDrag()
        {
            // The drag image starts hidden and placed at the press point. The trail effect is
            // turned on and placed there at once.
            moveItemTf_.gameObject.SetActive(true);
            touchPosition_ = Input.mousePosition;
            moveItemTf_.anchoredPosition3D = Util.ScreenToCanvasPostion3D(touchPosition_, mainCamera_, uiCanvasRect_);
            moveItemImage_.texture = mainField_.GetFoodIcon(selectFood_);
            moveItemImage_.enabled = false;
            showDrugImage_ = false;
            moveEffectTf_.gameObject.SetActive(true);
            UpdateMoveEffect();
        }

        // 料理ドラッグ解放
        private void ReleaseFoodDrag()
        {
            moveItemTf_.gameObject.SetActive(false);
            moveEffectTf_.gameObject.SetActive(false);
        }

        // ドラッグエフェクトの位置更新
        private void UpdateMoveEffect()
        {
            // The pointer is converted to world space through the effect camera at a depth of 500,
            // and z is then set to 0.
            Vector3 position = effectCamera_.ScreenToWorldPoint(Input.mousePosition + new Vector3(0f, 0f, 500f));
            position.z = 0f;
            moveEffectTf_.position = position;
        }

        // モデルデータ
        private class ModelPair
        {
            /// <summary>
            /// Pairs a client model's root object with its CharaModel, so both can be released
            /// together through Release.
            /// </summary>
            public ModelPair(GameObject _obj, CharaModel _model)
            {
                obj = _obj;
                model = _model;
            }

            public GameObject obj { get; private set; }
            public CharaModel model { get; private set; }

            /// <summary>
            /// The model is released before its root object is destroyed. Both are then set to
            /// null, so calling Release again does nothing.
            /// </summary>
            public void Release()
            {
                if (model != null)
                {
                    model.Release();
                    model = null;
                }
                if (null != obj)
                {
                    Util.DestroyGameObject(obj);
                    obj = null;
                }
            }
        }

        // 選択中の料理
        private int tempIndex_;
        /// <summary>
        /// tempIndex_ is set by pointer-down and copied here when OfferStep takes the drag.
        /// selectFood_ is the food id at that index and is the value every drop adds.
        /// </summary>
        private int selectIndex_;
        private int selectFood_;

        // ドラッグ向け
        private Vector3 touchPosition_;
        /// <summary>
        /// Tracks whether the drag image has been shown in the current drag. InitFoodDrag resets
        /// it.
        /// </summary>
        private bool showDrugImage_;

        // プレイヤーオブジェクト
        private GameObject playerObj_;
        private CharaModel playerModel_;
        private int interiorType_;

        // オーダーメニュー家具
        private List<GameObject> orderInteriorObjs_ = new List<GameObject>();
        // オーダーオブジェクトが存在するか
        private bool exsitOrderObject_;

        // クライアントオブジェクト
        private int loadClientID_ = 0;
        private GameObject clientObj_;
        private CharaModel clientModel_;

        // 食器
        private GameObject cutleryObj_ = null;

        //	客の音声
        private KeyValuePair<int, int> foodVoice_ = new KeyValuePair<int, int>();

        // 料理提供処理中にロードされた食器の管理
        private List<KeyValuePair<MaterialData.Type, int>> cutleryObjList = new List<KeyValuePair<MaterialData.Type, int>>();

        // ロード中のクライアント管理
        private Dictionary<int, ModelPair> loadClientModel_ = new Dictionary<int, ModelPair>();
        // ロード中のクライアント開始
        private IEnumerator loadClientModelCroutine_;
        // ロード中のクライアントモデル位置初期値
        [SerializeField]
        private float client_model_scroll_scale = 0.0064f;
        /// <summary>
        /// A list model at position i is placed at local x = client_model_x + i ×
        /// client_model_span_x. With the defaults, i = 3 gives −2 + 7.11 = 5.11.
        /// </summary>
        [SerializeField]
        private float client_model_x = -2;
        [SerializeField]
        private float client_model_span_x = 2.37f;

        // オーダーリスト
        private List<GameObject> orderListObjs_ = new List<GameObject>();
        /// <summary>
        /// Parallel to orderPatterns_ and orderIndexs_, and indexed by pool slot, not by order
        /// index.
        /// </summary>
        private List<UIOHelper> orderListUIOs_ = new List<UIOHelper>();
        // オーダー状態
        private List<OrderPattern> orderPatterns_ = new List<OrderPattern>();

        // 提供中のアイテム
        private List<int> offerItemIDs_ = new List<int>();
        /// <summary>
        /// Index-aligned with the offer scroll entries. Both lists are filled in InitOffer and
        /// emptied in ReleaseOfferList.
        /// </summary>
        private List<UIOHelper> offerItemUIOs_ = new List<UIOHelper>();

        // 指定しているオーダースロットがセットされているか
        // 選ばれているメニューを検査
        private int setOrderSlot_ = -1;
        /// <summary>
        /// Must be called before Drive. A value of 0 or more skips the open sound, makes InitMain
        /// select that slot at once, and makes MainStep exit after the offer finishes.
        /// </summary>
        public void SetOrderSlot(int slot)
        {
            setOrderSlot_ = slot;
        }

        // 獲得エフェクト座標
        private Vector3 getMoneyTarget_;
        /// <summary>
        /// Heart targets 2 and 3 are used for chara ids 2 and 3, and target 1 for any other id.
        /// </summary>
        private Vector3 getHeartTarget1_;
        private Vector3 getHeartTarget2_;
        private Vector3 getHeartTarget3_;

        /// <summary>
        /// Any running loader is stopped first, so at most one LoadClientModel coroutine is active
        /// at a time.
        /// </summary>
        private void StartLoadClientModel()
        {
            StopLoadClientModel();
            loadClientModelCroutine_ = LoadClientModel();
            StartCoroutine(loadClientModelCroutine_);
        }

        /// <summary>
        /// Clearing the field after stopping lets StartLoadClientModel and Release call this safely
        /// when no loader is running.
        /// </summary>
        private void StopLoadClientModel()
        {
            if (loadClientModelCroutine_ != null)
            {
                StopCoroutine(loadClientModelCroutine_);
                loadClientModelCroutine_ = null;
            }
        }

        /// <summary>
        /// Each pass first releases the models whose list position falls outside x −5..5. It then
        /// loads missing models for positions inside that range, one at a time, and places them.
        /// For example, with the layer at x −3, index 0 gives −5 and is kept, while index 5 gives
        /// 6.85 and is released.
        /// </summary>
        private IEnumerator LoadClientModel()
        {
            while (true)
            {
                // ロード中。クライアント解放処理
                {
                    for (int i = 0; i < userData_.clientOrder.orders.Count; ++i)
                    {
                        // オーダーリストの位置を起点にオブジェクトの位置から見切れているなら削除
                        float pos_x = orderList3DLayer_.position.x + client_model_x + i * client_model_span_x;
                        if (pos_x < -5f || 5f < pos_x)
                        {
                            var order = userData_.clientOrder.orders[i];
                            ReleaseClientModel(order.slot);
                        }
                    }
                }

                // ロード中。クライアント表示
                for (int i = 0; i < userData_.clientOrder.orders.Count; ++i)
                {
                    float pos_x = orderList3DLayer_.position.x + client_model_x + i * client_model_span_x;
                    if (pos_x < -5f || 5f < pos_x)
                    {
                        continue;
                    }

                    var order = userData_.clientOrder.orders[i];
                    if (!loadClientModel_.ContainsKey(order.slot))
                    {
                        yield return LoadClientModelOne(order, i);
                    }
                    // This runs even for a model that was already loaded, so positions follow any
                    // change in an order's index.
                    var transform = loadClientModel_[order.slot].obj.transform;
                    transform.localPosition = new Vector3(client_model_x + i * client_model_span_x, 0, 0);
                }

                // リストをロード
                yield return null;
            }
        }
        /// <summary>
        /// The object is parented and turned 180° before the model is built, so the model is
        /// created in its final orientation. Users get their player avatar. Clients get the chara's
        /// avatar when they have a chara_id, or their own avatar otherwise.
        /// </summary>
        private IEnumerator LoadClientModelOne(ClientOrder.Order order, int index)
        {
            // 初期化前に配置しないとモーションに spine がある場合一瞬回転が挟まる
            var obj = new GameObject();
            obj.name = "client" + order.slot;
            obj.transform.SetParent(orderList3DLayer_, false);
            obj.transform.eulerAngles = new Vector3(0, 180, 0);
            obj.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);

            var model = new CharaModel();
            var setting = new CharaModel.ModelSetting();
            setting.shadow = false;
            if (0 < order.user_id)
            {
                // ユーザー
                var clientUser = userData_.GetClientUser(order.user_id);
                yield return model.CreatePlayer(this, clientUser.avatar, obj.transform, setting);
            }
            else
            {
                // クライアント
                var client = masterData_.mClient.Get(order.client_id);
                if (0 < client.chara_id)
                {
                    // キャラを取得できるならキャラの見た目
                    yield return model.CreateDancer(this, userData_.CharaAvatar(client.chara_id), obj.transform, setting);
                }
                else
                {
                    yield return model.CreateDancer(this, client.avatar_id, obj.transform, setting);
                }
            }
            // All list models are put on the client layer, which the list's 3D camera is expected
            // to draw.
            model.SetLayer(ConstData.clientLayerName);

            // ロードが重くならない内に追加前チェックで削除しておくのが一番効果的
            ReleaseClientModel(order.slot);

            // Any model already stored for this slot is released first, so replacing an entry does
            // not leave an orphaned object.
            loadClientModel_[order.slot] = new ModelPair(obj, model);

            // 表示されるまでは表示しない
            // 影があるので透明には出来ない
            obj.SetActive(false);
        }

        /// <summary>
        /// Users use the utility wait motions. A client with a chara uses the dance-wait motions
        /// when that chara is a target, the dance skill is playing and the chara is in the dance
        /// deck, and its own wait motions otherwise.
        /// </summary>
        private void OrderWaitMotionPaly (CharaModel model, ClientOrder.Order order)
        {
            string anim_name;
            string face_anim_name;
            if (0 < order.user_id) {
                // ユーザー
                var clientUser = userData_.GetClientUser (order.user_id);
                anim_name = masterData_.mUtility.client_user_eat_wait;
                face_anim_name = masterData_.mUtility.client_user_eat_wait_face;
            } else {
                // クライアント
                var client = masterData_.mClient.Get (order.client_id);
                if (0 < client.chara_id) {
                    // キャラのダンス待機
                    var charaMaster = masterData_.mChara.Get (client.chara_id);
                    if (charaMaster.is_target && userData_.IsSkillDancePlay () && userData_.DanceDeckCharaIDs().Contains(client.chara_id)) {
                        anim_name = ConstData.CHARA_MTN_ORDER_WAIT_DANCE;
                        face_anim_name = ConstData.CHARA_FACE_MTN_ORDER_WAIT_DANCE;
                    } else {
                        anim_name = client.order_wait_anim;
                        face_anim_name = client.order_wait_face_anim;
                    }
                } else {
                    anim_name = client.order_wait_anim;
                    face_anim_name = client.order_wait_face_anim;
                }
            }

            // Body and face start at the same random fraction, which keeps them in step while
            // varying the start point between models.
            var timeFrame = Util.RandFloat (0f, 1f);
            model.PlayStartTime (anim_name, timeFrame);
            model.FacePlayStartTime (face_anim_name, timeFrame);
        }

        /// <summary>
        /// Besides freeing one slot's model, every list entry is set back to NONE and −1, so the
        /// next updates redraw all entries and show any newly loaded model.
        /// </summary>
        private void ReleaseClientModel(int index)
        {
            if (!loadClientModel_.ContainsKey(index))
            {
                return;
            }

            loadClientModel_[index].Release();
            loadClientModel_.Remove(index);

            // リストの状態を未指定に戻す
            // 指定しているクライアントだけ解放されて、減っている場合などに再描画する必要がある
            for (int i = 0; i < orderPatterns_.Count; ++i)
            {
                orderPatterns_[i] = OrderPattern.NONE;
            }
            for (int i = 0; i < orderIndexs_.Count; ++i)
            {
                orderIndexs_[i] = -1;
            }
        }

        // ロード中のクライアントを解放
        private void ReleaseClientModel()
        {
            // Releases every model, then clears the dictionary after the loop, because it cannot
            // be changed during the foreach. All entries are then marked for a full redraw.
            foreach (var pair in loadClientModel_)
            {
                pair.Value.Release();
            }
            loadClientModel_.Clear();

            // リストの状態を未指定に戻す
            // 指定しているクライアントだけ解放されて、減っている場合などに再描画する必要がある
            for (int i = 0; i < orderPatterns_.Count; ++i)
            {
                orderPatterns_[i] = OrderPattern.NONE;
            }
            for (int i = 0; i < orderIndexs_.Count; ++i)
            {
                orderIndexs_[i] = -1;
            }
        }

        // 食事
        private IEnumerator EatStep( ClientOrder.Order order, JSON2Object json )
        {
            // 報酬情報
            JSON2Object reward = json.getJSON2Object("reward");
            // The reply parts are read before any state changes. Player exp and money are always
            // added. One dance gauge point is added only while no dance is playing.
            JSON2Array food = json.getJSON2Array("food");
            JSON2Array status = json.getJSON2Array("status");

            // 描画に使用する情報
            int add_exp = reward.getInt( "add_exp" );
            int add_money = reward.getInt( "add_money" );
            int add_heart = 0;

            // レベルデータ処理
            userData_.AddPlayerExp (add_exp);
            userData_.AddMoney (add_money);
            if (!userData_.IsSkillDancePlay ()) {
                userData_.AddSkillDanceGauge (1);
            }

            // キャラの経験値取得
            if (0 < reward.getInt ("chara_id")) {

                // Chara exp goes to whichever chara the reward names. The heart effect amount is
                // set only when that chara is the one on this order.
                int chara_id = reward.getInt ("chara_id");
                int chara_lv = reward.getInt ("chara_lv");
                int chara_exp = reward.getInt ("chara_exp");
                int chara_add_exp = reward.getInt ("chara_add_exp");

                userData_.AddCharaExp(chara_id, chara_add_exp);

                if( order.chara_id == chara_id ) {
                    add_heart = chara_add_exp;
                }
            }

            // 料理の獲得データ処理
            for (int i = 0; i < food.size(); i++)
            {
                // Each returned food count overwrites the held amount. A count of 0 or less
                // removes the food from the held table.
                JSON2Object have_food = food.getJSON2Object(i);

                int food_id = have_food.getInt("food");
                int food_cnt = have_food.getInt("count");
                if (0 < food_cnt)
                {
                    userData_.haveFood[food_id].num = food_cnt;
                }
                else
                {
                    userData_.haveFood.Remove(food_id);
                }
            }


            yield return EatAnimation (order, add_money, add_heart);
        }

        // 食事エフェクト
        private IEnumerator EatAnimation (ClientOrder.Order order, int add_money, int add_heart)
        {
            // クライアント情報
            MClient.One mClient = null;

            // クライアントオブジェクトを取得
            ClientAvatar clientAvatar = mainField_.GetClientAvatar(order.slot);

            // クライアントリソース取得
            if (order.user_id <= 0)
            {
                // mClient stays null for user orders. Later steps treat null as the user case for
                // motions, and the voice block runs only when chara_id is positive.
                mClient = masterData_.mClient.Get(order.client_id);
            }

            // 食事
            if (mClient == null)
            {
                // ユーザ
                clientAvatar.Play(masterData_.mUtility.client_user_eat_start);
                clientAvatar.FacePlay(masterData_.mUtility.client_user_eat_start_face);
            }
            else
            {
                // クライアント
                clientAvatar.Play(mClient.eat_start_anim);
                clientAvatar.FacePlay(mClient.eat_start_face_anim);
            }

            // 最大料理レベルを取得
            int max_food_lv = 1;
            // The reaction is chosen by the highest food level on the order. For example, levels 2
            // and 3 give lv_index 2. With no level above 1 the index is 0.
            foreach (var one in order.orders)
            {
                int food_lv = userData_.FoodLv(one.food_id);
                if (max_food_lv < food_lv)
                {
                    max_food_lv = food_lv;
                }
            }
            int lv_index = max_food_lv - 1;

            // アニメーション再生
            string anim_name; // アニメーション名
            string face_anim_name; // フェイスアニメーション名
            if (mClient == null)
            {
                // ユーザ
                anim_name = masterData_.mUtility.client_user_eat_reaction;
                face_anim_name = masterData_.mUtility.client_user_eat_reaction_face;
            }
            else
            {
                // クライアント
                anim_name = mClient.reaction_anim[lv_index];
                face_anim_name = mClient.reaction_face_anim[lv_index];
            }

            // 反応ボイス
            int voice_id = 0;
            string voice_text = string.Empty;
            // The reaction voice is loaded only when it differs from the one kept in foodVoice_.
            // In that case the old voice is released first, and the new pair is recorded so the
            // next order with the same voice reuses it.
            if (0 < order.chara_id)
            {
                // 反応
                voice_id = mClient.reaction[lv_index];
                voice_text = mClient.reaction_text[lv_index];

                // 同じIDなら解放しないで再生
                if (foodVoice_.Key == order.chara_id && foodVoice_.Value == voice_id)
                {
                    // 読み込み済みなのでここでは何もしない
                }
                else if (0 < voice_id)
                {
                    // 前の音声を解放
                    RelaseVoice();

                    // 音声を読み込む
                    yield return sound_.LoadStoryVoice(order.chara_id, voice_id);

                    // 現在の音声を追加
                    foodVoice_ = new KeyValuePair<int, int>(order.chara_id, voice_id);
                }
            }

            // スキップ
            bool skip = false;
            // The skip button exists only outside the tutorial. Its click sets a flag that every
            // wait loop below checks, and it releases flying effects with funcExec true.
            if (!userData_.isTutorial)
            {
                skipButton_.gameObject.SetActive(true);
                skipButton_.onClick.RemoveAllListeners();
                skipButton_.onClick.AddListener(() =>
                {
                    skip = true;
                    ReleaseGetRewardEffect(true);
                });
            }

            // 食事
            yield return null;

            // 食事アニメーション終了待ち
            while (!clientAvatar.IsMotionEnd())
            {
                // Waits for the eat-start motion to end, or for a skip.
                if (skip)
                {
                    break;
                }
                yield return null;
            }

            // 食べ物をキャラクターのモーションに応じて出したり消したりする
            if (!skip)
            {
                RuntimeAnimatorController commonAnim = materialData_.GetCharaCommonAnimCtrl ();

				// For each ordered item, any cutlery model is shown and the client plays that
				// cutlery's motion. Each item waits up to 10 seconds or until the motion ends. A
				// skip ends the whole loop.
				int i = 0;
				while (true) {
					// リストの数を超えたら終了
					if (order.orders.Count <= i) {
						break;
					}

					// リストを取得
					var one = order.orders [i];

					// 食器データ取得
					MFood.One mFood = masterData_.mFood.Get(one.food_id);
					MFoodCutlery.One mFoodCutlery = masterData_.mFoodCutlery.Get(mFood.cutlery_id);

					// 食器モーション開始
					if (mFoodCutlery != null)
					{
						// 食器モデルを使うか
						if (mFoodCutlery.is_model)
						{
							// Cutlery not yet cached is loaded and looked up again. A failed load
							// leaves baseObj null, and the previous cutlery object is destroyed
							// instead.
							GameObject baseObj = materialData_.GetCutlery(mFood.cutlery_id);
							if( null == baseObj )
							{
								// 食器のリソースロード
								yield return StartCoroutine(materialData_.LoadCutlery(mFood.cutlery_id));
								baseObj = materialData_.GetCutlery(mFood.cutlery_id);
							}

							// 食器モデルを作成
							if ( null != baseObj )
							{
								// 後始末リストに入れておく
								cutleryObjList.Add( new KeyValuePair<MaterialData.Type,int>( MaterialData.Type.CutleryModel, mFood.cutlery_id) );

								// 食器モデルを作成
								DestroyCutleryObject();
								// The previous cutlery is destroyed first, so only one cutlery
								// object exists at a time. It copies the client's parent,
								// position, rotation and scale so it moves with the client.
								cutleryObj_ = Util.InstantiateGameObject(baseObj);
								// クライアントの親子付をおこない　いっしょに回転するように
								cutleryObj_.transform.SetParent( clientAvatar.transform.parent );
								cutleryObj_.transform.position = clientAvatar.transform.position;
								cutleryObj_.transform.eulerAngles = clientAvatar.transform.eulerAngles;
								cutleryObj_.transform.localScale = clientAvatar.transform.localScale;

								// モーション付け
								// 食器にはバインドポーズがないのでキャラのコントローラに変更
								Animator animator = cutleryObj_.transform.Find("chara").GetComponent<Animator>();
								// The cutlery animator is given the common chara controller and
								// plays the same motion name as the client.
								animator.runtimeAnimatorController = commonAnim;
								animator.Play(mFoodCutlery.motion_name);
							}
							else
							{
								// 食器削除
								DestroyCutleryObject();
							}
						}
						else
						{
							// 食器削除
							DestroyCutleryObject();
						}

						// クライアントモーション
						clientAvatar.PlayStartTime(mFoodCutlery.motion_name, 0);
						// Both motions restart from time 0 for each item, even when the cutlery
						// has no model.
						clientAvatar.FacePlayStartTime(mFoodCutlery.face_motion_name, 0);
					}

					yield return null;

					// 食器モーションの終了待ち
					for (float wait = 10f; 0 < wait; wait -= Time.deltaTime)
					{
						// Waits up to 10 seconds, counted down by frame time, or until the client
						// motion ends, or until skipped.
						if (skip)
						{
							break;
						}
						if (clientAvatar.IsMotionEnd())
						{
							break;
						}
						yield return null;
					}

					if (skip)
					{
						break;
					}
					++i;
				}
            }

            // ご馳走様！SE
            sound_.PlaySe(Sound.SeName.EAT_FINISH);

            // エフェクトカメラをメインカメラと位置を合わせる
            effect3DCamera_.transform.position = mainCamera_.transform.position;
            // The effect camera copies the main camera's position, rotation and orthographic size,
            // so 3D effects line up with the field view.
            effect3DCamera_.transform.eulerAngles = mainCamera_.transform.eulerAngles;
            effect3DCamera_.orthographicSize = mainCamera_.orthographicSize;

            // 料理非表示
            orderFoodTf_.gameObject.SetActive(false);

            // 料理設置リセット
            ResetOrderFood();

            // 反応
            clientAvatar.Play(anim_name);
            // The reaction chosen earlier by food level plays now, after the food and cutlery have
            // been cleared.
            clientAvatar.FacePlay(face_anim_name);

            // ポジション
            Vector3 effectPosition = clientAvatar.transform.position + new Vector3 (0, 1f, 0);

            // スキップ関連
            if (skip == false) {
                // ボイス再生
                if( 0 < order.chara_id && 0 < voice_id )
                {
                    // A chara order with a loaded voice plays it and shows its text, with each '|'
                    // turned into a line break. A user order instead shows the selected user's eat
                    // comment.
                    sound_.PlayStoryVoice( order.chara_id, voice_id );
                    clientAvatar.CreateTextBalloon( voice_text.Replace( "|", "\n" ) );
                }
                else if( 0 < order.user_id )
                {
                    clientAvatar.CreateTextBalloon (selectClientUser_.ImplodeComment (UserData.MessageType.EAT));
                }

                // 花エフェクト
                flowerEffectTf_.position = clientAvatar.transform.position + new Vector3( 0, 0.8f, 0 );
                flowerEffectTf_.gameObject.SetActive(true);

                // ボイスの終了待ち
                for( float wait = 2.5f; 0 < wait || sound_.IsPlayingVoice(); wait -= Time.deltaTime )
                {
                    // Waits at least 2.5 seconds and keeps waiting while a voice is still playing.
                    // A skip hides the flower effect and stops waiting.
                    if( skip )
                    {
                        flowerEffectTf_.gameObject.SetActive(false);
                        break;
                    }
                    yield return null;
                }

                // お金
                if( 0 < add_money )
                {
                    // The money effect starts here, and the coin total is updated by its callback,
                    // not at this point.
                    GetMoneyEffect( effectPosition, add_money );
                }
                // 親密度
                if( 0 < add_heart )
                {
                    // 少し待ってから発射
                    for ( float wait = 0.5f; !skip && 0 < wait; wait -= Time.deltaTime )
                    {
                        // The heart waits 0.5 seconds, then is shown for 1.8 seconds before its
                        // fly-to effect starts. A skip cuts either wait short.
                        yield return null;
                    }

                    // ハートの気持ち
                    charaHeartTf_.position = clientAvatar.transform.position + new Vector3( 0, 0.5f, 0 );
                    charaHeartTf_.gameObject.SetActive(true);

                    // ハート表示待ち
                    for( float wait = 1.8f; 0 < wait; wait -= Time.deltaTime )
                    {
                        if( skip )
                        {
                            charaHeartTf_.gameObject.SetActive(false);
                            break;
                        }
                        yield return null;
                    }

                    // ハート
                    GetHeartEffect( effectPosition, order.chara_id, add_heart );
                }

                // アニメーション終了まで1s待つ
                for (float wait = 1; !skip && 0 < wait; wait -= Time.deltaTime)
                {
                    // Holds for one more second unless skipped.
                    yield return null;
                }
            }
            else {
                // お金
                if( 0 < add_money )
                {
                    // When skipped, both reward effects start at once with no waits. The skip
                    // listener has already released earlier effects with funcExec true.
                    GetMoneyEffect( effectPosition, add_money );
                }
                // 親密度
                if( 0 < add_heart )
                {
                    GetHeartEffect( effectPosition, order.chara_id, add_heart );
                }                  
            }

            // 食べたので座ったモーションに変更

            // 後始末
            clientAvatar.ReleaseTextBalloon();
            // The client cross-fades to the sitting pose, and any balloon is removed.
            clientAvatar.CrossFade(ConstData.CHARA_MTN_EAT_SIT, 0.1f);
            clientAvatar.FacePlay(ConstData.CHARA_FACE_MTN_EAT_SIT);

            // エフェクト終了
            while (!skip && (0 < getMoneyEffect.Count || 0 < getHeartEffect.Count || statusWindow_.ExistGetEffect () ) )
            {
                // Waits until every money and heart effect has finished and been pruned by
                // LateUpdate, and the status window has no effect left, unless skipped.
                yield return null;
            }
            // 次の食事アニメーションができるように今の獲得エフェクトを解放
            ReleaseGetRewardEffect(true);

            // 獲得報酬を見せるので待ち
            if (0 < add_money || 0 < add_heart) {
                // When there was any reward, one second is held before the level-up and story
                // steps.
                for (float wait = 1f; 0f < wait; wait -= Time.deltaTime) {
                    yield return null;
                }
            }

            // スキップ非表示化
            skipButton_.gameObject.SetActive(false);

            // 終了吹き出し非表示
            finishBalloon_.SetActive(false);

            // 終了演出

            if (!userData_.isTutorial)
            {
                // レベルアップ演出
                if ( userData_.playerLvupInfo != null || 0 < userData_.charaLvupInfo.Count )
                {
                    // Outside the tutorial, a pending player or chara level-up runs LevelupStep,
                    // which can set isStoryRead_.
                    yield return LevelupStep();
                }

                // ショートストーリー開放演出
                int shortStoryID = userData_.ActiveShortStoryID();
                // Short stories play one after another until ActiveShortStoryID returns 0 or less.
                while (0 < shortStoryID)
                {
                    yield return ShortStoryStep(shortStoryID);
                    shortStoryID = userData_.ActiveShortStoryID();
                }
            }

            // 画面に表示される前にUI更新
            MainField.Get ().UpdateUI ();
        }

        // 食器削除
        private void DestroyCutleryObject()
        {
            // Destroys the single cutlery object and sets the field to null, so repeated calls do
            // nothing.
            if( null != cutleryObj_ )
            {
                Util.DestroyGameObject( cutleryObj_ );
                cutleryObj_ = null;
            }
        }

        // 料理設置リセット
        private void ResetOrderFood()
        {
            // 食器削除
            if( null != cutleryObj_ )
            {
                // Besides destroying the cutlery object, this frees every cutlery resource
                // recorded during EatAnimation and hides the four food slots.
                Util.DestroyGameObject( cutleryObj_ );
                cutleryObj_ = null;
            }
            // 食器リソース解放
            materialData_.ReleaseTypeValue(cutleryObjList);
            cutleryObjList.Clear();

            foreach (GameObject obj in orderFoodGameObjects_)
            {
                obj.SetActive(false);
            }
        }

        //	音声リソース解放
        private void RelaseVoice()
        {
            // Releases the voice only when a chara id was recorded. The pair is reset to (0, 0)
            // either way, so the next EatAnimation loads its voice again.
            if( 0 < foodVoice_.Key )
            {
                sound_.ReleaseStoryVoice( foodVoice_.Key, foodVoice_.Value );
            }
            foodVoice_ = new KeyValuePair<int, int>();
        }

        // すぐ来店
        private enum QuickExec
        {
            NONE,       // なし
            CANCEL,     // キャンセル
            DONE,       // 実行
            ADD_DIA,    // ダイヤを足す
        }
        private QuickExec quickExec_;

        private IEnumerator QuickStep()
        {
            // オーダー残り時間が無いなら見せない
            // 制限時間が過ぎていたら見せない
            bool constEnough = false;
            // Nothing is shown when the order has no wait left, or when the master cost for the
            // remaining wait is 0 or less.
            if (selectOrder_.wait <= 0)
            {
                yield break;
            }
            // 時短料金を照会
            {
                int cost = masterData_.mJitan.GetCost(selectOrder_.wait);
                if (cost <= 0)
                {
                    // すでに時間切れ
                    yield break;
                }

                // The enough flag picks the dialog. It is re-checked every frame, so a payment
                // that raises the coin balance swaps the dialog to the one with the confirm
                // button.
                constEnough = cost <= userData_.coin;
                InitQuick(constEnough, cost);
            }

            // ダイアログ開始
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            while (true)
            {
                // 時短料金を照会
                if (selectOrder_.wait <= 0)
                {
                    // すでに時間切れ
                    sound_.PlaySe(Sound.SeID.CANCEL);
                    // The dialog closes by itself once the order's wait reaches 0.
                    break;
                }
                else
                {
                    int cost = masterData_.mJitan.GetCost(selectOrder_.wait);
                    if (cost <= 0)
                    {
                        // A cost of 0 or less only plays the cancel sound here. The loop keeps
                        // running until the wait is 0 or the player cancels.
                        sound_.PlaySe(Sound.SeID.CANCEL);
                    }
                    bool enough = cost <= userData_.coin;
                    if (constEnough != enough)
                    {
                        constEnough = enough;
                        InitQuick(enough, cost);
                    }
                }

                if (quickExec_ != QuickExec.NONE)
                {
                    if (quickExec_ == QuickExec.CANCEL)
                    {
                        // キャンセル
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (quickExec_ == QuickExec.ADD_DIA)
                    {
                        // 課金
                        yield return PaymentDialogStep();
                    }
                    else if (quickExec_ == QuickExec.DONE)
                    {
                        // 実行
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        bool ok = false;
                        var func = new SimpleFunc(() => { ok = true; });
                        // The callback sets ok only on a server success. On failure the dialog
                        // stays open for another try.
                        yield return ReduceOrderWaitTime(selectOrder_.slot, func);
                        if (ok)
                        {
                            break;
                        }
                    }

                    // ボタンの入力終了
                    quickExec_ = QuickExec.NONE;
                }

                yield return null;
            }

            // Both dialogs are hidden and cleared on every exit path, so InitQuick starts fresh
            // next time.
            uio_order_dialog_1_.ReleaseSpotArea();
            uio_order_dialog_1_.SetActive(false);

            uio_order_dialog_2_.ReleaseSpotArea();
            uio_order_dialog_2_.SetActive(false);
        }

        // 即時利用初期化
        private void InitQuick(bool enough, int cost)
        {
            // Both dialogs are cleared first, so only the chosen one is active and has fresh
            // buttons.
            uio_order_dialog_1_.ReleaseSpotArea();
            uio_order_dialog_1_.SetActive(false);

            uio_order_dialog_2_.ReleaseSpotArea();
            uio_order_dialog_2_.SetActive(false);

            UIOHelper uio = enough ? uio_order_dialog_2_ : uio_order_dialog_1_;
            uio.SetActive(true);

            // Each button's tag is reset before its button is created. Both close buttons cancel.
            uio.ChangeSpotTag("bt_leftclose", 0, 0, true);
            UIOButton lCloseButton = UIHelper.CreateUIOButton(uio, "bt_leftclose", 0, 1, true);
            lCloseButton.onClick.AddListener(() => { quickExec_ = QuickExec.CANCEL; });

            uio.ChangeSpotTag("bt_rightclose", 0, 0, true);
            UIOButton rCloseButton = UIHelper.CreateUIOButton(uio, "bt_rightclose", 0, 1, true);
            rCloseButton.onClick.AddListener(() => { quickExec_ = QuickExec.CANCEL; });

            // With enough coin the confirm button runs the reduction. Otherwise the buy button
            // opens the payment dialog.
            if (enough)
            {
                // お金足りる
                uio.ChangeSpotTag("btn_immediately", 0, 0, true);
                UIOButton doneButton = UIHelper.CreateUIOButton(uio, "btn_immediately", 0, 1, true);
                doneButton.onClick.AddListener(() => { quickExec_ = QuickExec.DONE; });
            }
            else
            {
                // お金足りない
                uio.ChangeSpotTag("btn_kounyuu", 0, 0, true);
                UIOButton doneButton = UIHelper.CreateUIOButton(uio, "btn_kounyuu", 0, 1, true);
                doneButton.onClick.AddListener(() => { quickExec_ = QuickExec.ADD_DIA; });
            }

            // The message shows the cost in diamonds for the current remaining wait.
            uio.SetText("txt_contents", string.Format("お客さんを呼ぶためにダイヤを{0}個消費します", cost));

            uio.Update();

            // Any command from the previous dialog is dropped, so a click made before the rebuild
            // is not applied.
            quickExec_ = QuickExec.NONE;
        }

        // 注文の待ち時間を減らす
        private IEnumerator ReduceOrderWaitTime(int order_index, SimpleFunc ok)
        {
            // ロード中のクライアントモデルをストップさせる
            StopLoadClientModel();

            // The argument is the order's slot, as passed by QuickStep. The loader is stopped
            // before this point because a success replaces the order data.
            SvrConnect connect = SvrConnect.ReduceOrderWaitTime(order_index);
            yield return connect.Connect(1);
            if (connect.result == 0)
            {
                JSON2Object responce = connect.GetResponceJson();
                int result = responce.getInt("result");
                if (result == 0)
                {
                    Util.Tr("ORDER QUICK SUCCESSED");

                    // 解放
                    ReleaseClientModel();

                    // The orders are cleared and rebuilt from the reply array. Each element gives
                    // index, order, client, user and open time, and empty slots are then filled.
                    userData_.clientOrder.Reset();

                    var clientArray = responce.getJSON2Array("client");
                    for (int i = 0; i < clientArray.size(); i++)
                    {
                        var jsonClient = clientArray.getJSON2Object(i);

                        int index = jsonClient.getInt("index");
                        int order = jsonClient.getInt("order");
                        int client = jsonClient.getInt("client");
                        int user = jsonClient.getInt("user");
                        long open = jsonClient.getLong("open");

                        // Each element is applied with the same five-argument SetOrder that the
                        // tutorial uses for its single order.
                        userData_.clientOrder.SetOrder(index, order, client, user, open);
                    }

                    // 空欄を埋める
                    userData_.clientOrder.CheckEmpty();

                    // 料金の更新
                    userData_.SubCoin(responce.getInt("cost"));
                    // 画面反映
                    UpdateMoney();
                    // メインフィールド反映
                    MainField.Get().UpdateMoney();

                    // 継続処理
                    ok();
                }
                else
                {
                    Util.Tr("ORDER QUICK ERROR");
                    // エラー再接続
                    yield return ServerFlag.ConnectError(result);
                }
            }
            else
            {
                Util.Tr("ORDER QUICK FAILED");
                // エラー再接続
                yield return ServerFlag.ConnectError(0);
            }

            // オーダー一覧再開
            StartLoadClientModel();
        }

        // レベルアップ演出
        private IEnumerator LevelupStep()
        {
            // The level-up effect runs as a tracked sub-scene. If it returns the STORY status,
            // isStoryRead_ is set, and MainStep leaves after the current offer.
            GameObject obj = Create(Name.LevelupEffect);
            var script = obj.GetComponent<LevelupEffect>();
            subScenes_.Add(script);
            yield return script.Drive();

            // ストーリーへ移動するなら
            if (script.status == LevelupEffect.Status.STORY)
            { 
                isStoryRead_ = true;
            }
            ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        // ショートストーリー開放
        private IEnumerator ShortStoryStep( int story_id )
        {
            // When the story uses a background, the field camera and the three recorded roots are
            // hidden, and each one's prior active state is kept in onoff by index. A missing
            // master entry means nothing is hidden.
            var mShortStory = masterData_.mShortStory.Get(story_id);

            // 背景を使うなら自分を非表示にする
            List<bool> onoff = new List<bool>();
            bool use_bg = false;
            if( mShortStory != null )
            {
                use_bg = mShortStory.use_bg;
            }
            if (use_bg) {
                mainField_.SetMainFieldCameraActive (false);
                foreach (GameObject gameObject in activeObjects_) {
                    onoff.Add (gameObject.activeSelf);
                    gameObject.SetActive (false);
                }
            }

            GameObject obj = Create(Name.Story);
            var script = obj.GetComponent<Story>();
            subScenes_.Add(script);
            script.SetStory(ConstData.StoryType.SHORT, story_id, false);
            yield return script.Drive();
            ReleaseSubScene(script);
            subScenes_.Remove(script);

            // 表示を戻す
            if (use_bg) {
                mainField_.SetMainFieldCameraActive (true);
                // States are restored by the same index used when saving, so activeObjects_ must
                // not change while the story runs.
                for (int i = 0; i < activeObjects_.Count; ++i) {
                    activeObjects_[i].SetActive(onoff[i]);
                }
            }
        }

        // 強制隠蔽
        private void HideFunc()
        {
            // Hides the 3D offer layer and the offer menu together. ShowFunc reverses this.
            main3DLayer_.gameObject.SetActive(false);
            offerLayer_.gameObject.SetActive(false);
        }

        // 強制表示
        private void ShowFunc()
        {
            main3DLayer_.gameObject.SetActive(true);
            offerLayer_.gameObject.SetActive(true);
        }

        // ゲットエフェクト
        private List<GetParticleEffect> getMoneyEffect = new List<GetParticleEffect>();
        /// <summary>
        /// Effects stay in these lists until LateUpdate finds them finished and destroys them.
        /// EatAnimation waits on the list counts.
        /// </summary>
        private List<GetParticleEffect> getHeartEffect = new List<GetParticleEffect>();

        // ゲットエフェクト
        public void GetMoneyEffect(Vector3 pos, int money)
        {
            // 渡され座標をスクリーン座標に変換してエフェクト座標へ再変換
            SimpleFunc func = () => {

                // The callback handed to the effect adds the money to the status window unless the
                // debug flag is set. It then redraws the status window and the field money and
                // plays the coin sound.
                if( !DebugFlag.Value( DebugFlag.Type.ORDER_NO_COST ) )
                {
                    // 料理提供画面では報酬獲得は加算のみ行う。料理提供完了処理とのタイミングズレ防止。
                    statusWindow_.GetMoney (money); // お金計算
                }

                statusWindow_.UpdateMoney (); // お金表示
                mainField_.UpdateMoney(); // メインフィールドのお金表示
                sound_.PlaySe(Sound.SeName.GET_COIN);
            };
            // The world point is converted to screen space through the main camera, then back to
            // world space through the effect camera, so the effect starts where the client appears
            // on screen.
            Vector3 screenPos = effectCamera_.ScreenToWorldPoint(Util.ScreenPosition(pos, mainCamera_));
            var effect = GetParticleEffect.CreateGetMoney(heartEffectTf_, screenPos, getMoneyTarget_, func);
            effect.StartDrive();
            getMoneyEffect.Add(effect);
        }

        // ゲットエフェクト
        public void GetHeartEffect(Vector3 pos, int chara_id, int heart)
        {
            // 渡され座標をスクリーン座標に変換してエフェクト座標へ再変換
            SimpleFunc func = () => {
                if( !DebugFlag.Value( DebugFlag.Type.ORDER_NO_COST ) )
                {
                    // 料理提供画面では報酬獲得は加算のみ行う。料理提供完了処理とのタイミングズレ防止。
                    statusWindow_.GetHeart(chara_id, heart); // キャラクター数値計算
                }

                statusWindow_.UpdateChara (); // キャラクター数値表示
                mainField_.UpdateUI (); // メインフィールドのキャラクター数値
                sound_.PlaySe(Sound.SeName.GET_HEART);
            };
            Vector3 screenPos = effectCamera_.ScreenToWorldPoint(Util.ScreenPosition(pos, mainCamera_));
            GetParticleEffect effect;
            // The heart target depends on chara id: 2 and 3 have their own targets, and any other
            // id uses target 1.
            if (chara_id == 2)   effect = GetParticleEffect.CreateGetHeart(heartEffectTf_, screenPos, getHeartTarget2_, func);
            else if(chara_id == 3)effect = GetParticleEffect.CreateGetHeart(heartEffectTf_, screenPos, getHeartTarget3_, func);
            else                 effect = GetParticleEffect.CreateGetHeart(heartEffectTf_, screenPos, getHeartTarget1_, func);
            effect.StartDrive();
            getHeartEffect.Add(effect);
        }

        // ゲットエフェクトの状態を更新
        private void UpdateGetRewardEffect()
        {

            // Finished effects are destroyed in the loop and removed from the list afterwards,
            // because the list cannot be changed inside its own foreach.
            foreach (var effect in getMoneyEffect)
            {
                if( effect.isFinish )
                {
                    Util.DestroyGameObject( effect.gameObject );
                }
            }
            getMoneyEffect.RemoveAll( s => s.isFinish );

            foreach (var effect in getHeartEffect)
            {
                if( effect.isFinish )
                {
                    Util.DestroyGameObject( effect.gameObject );
                }
            }
            getHeartEffect.RemoveAll( s => s.isFinish );
        }

        // ゲットエフェクト解放
        private void ReleaseGetRewardEffect(bool funcExec = false)
        {
            // Every effect is released with the given flag, and both lists are emptied.
            foreach (var effect in getMoneyEffect)
            {
                effect.Release( funcExec );
            }
            getMoneyEffect.Clear();

            foreach (var effect in getHeartEffect)
            {
                effect.Release( funcExec );
            }
            getHeartEffect.Clear();
        }

        // ----- お気に入り料理 -------

        // お気に入り料理の差分処理
        // ログアウトを想定し料理画面に入った最初の時点のお気に入り料理リストを保持
        private List<int> foodFavBackup_ = new List<int> ();
        /// <summary>
        /// Snapshots the favourites at entry. CheckUpdateFoodFav compares the current list with
        /// this snapshot.
        /// </summary>
        private void FoodFavBackup() {
            foodFavBackup_.Clear ();
            foodFavBackup_.AddRange (userData_.favFood);
        }

        // お気に入り料理の差分更新
        // 戻る処理からのアクセスを想定し、戻る処理時点でのお気に入り料理リストに変更があるかを更新処理時に判定
        private List<int> foodFavOn_ = new List<int>();
        private List<int> foodFavOff_ = new List<int>();
        /// <summary>
        /// Builds the added and removed sets. For example, snapshot {1,2} and current {2,3} give on
        /// {3} and off {1}. The result is true when either set is non-empty.
        /// </summary>
        private bool CheckUpdateFoodFav() {
            foodFavOn_.Clear ();
            foodFavOff_.Clear ();

            // 新規を判定
            foreach (int foodID in userData_.favFood) {
                if (foodFavBackup_.Contains (foodID) == false) {
                    foodFavOn_.Add (foodID);
                }
            }

            // 削除を判定
            foreach (int foodID in foodFavBackup_) {
                if (userData_.favFood.Contains (foodID) == false) {
                    foodFavOff_.Add (foodID);
                }
            }

            return 0 < foodFavOn_.Count || 0 < foodFavOff_.Count;
        }
        private IEnumerator FoodFav()
        {
            // Sends both sets in one request. Success, a server error and a transport failure are
            // only logged, with no retry and no state change.
            SvrConnect connect = SvrConnect.FoodFav(foodFavOn_, foodFavOff_);
            yield return connect.Connect (3);
            if (connect.result == 0)
            {
                var responce = connect.GetResponceJson();
                int result = responce.getInt ("result");
                if (result == 0) {
                    Util.Tr("FOOD FAV SUCCESSED");
                }
                else {
                    Util.Tr("FOOD FAV ERROR");
                }
            }
            else
            {
                Util.Tr("FOOD FAV FAILED");
            }
        }

        // ------------ dialog ------------
        private IEnumerator DialogStep(ConstText.DialogText dialogText)
        {
            // Shows the dialog text's title and lines through the generic dialog step.
            yield return DialogStep(dialogText.title, dialogText.texts);
        }

        private IEnumerator DialogStep(string title, List<string> texts)
        {
            // Each dialog is added to subScenes_ while it runs, so Release can free it if the menu
            // is torn down mid-dialog, and it is removed after Drive finishes.
            GameObject obj = Create(Name.SimpleDialog);
            var script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);
            script.SetText(title, texts);
            yield return script.Drive();
            ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        private IEnumerator TradeDialogStep()
        {
            GameObject obj = Create(Name.TradeDialog);
            var script = obj.GetComponent<TradeDialog>();
            subScenes_.Add(script);
            // While the trade dialog is open, its update callback redraws the menu money and the
            // status window money.
            script.SetUpdateFunc(() => { UpdateMoney(); statusWindow_.UpdateMoney(); });
            yield return script.Drive();
            ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        private IEnumerator PaymentDialogStep ()
        {
            GameObject obj = Create(Name.PaymentDialog);
            var script = obj.GetComponent<PaymentDialog>();
            subScenes_.Add(script);
            // Same as the trade dialog, so coin bought here shows at once. QuickStep depends on
            // this to swap its dialog.
            script.SetUpdateFunc(() => { UpdateMoney (); statusWindow_.UpdateMoney (); });
            yield return script.Drive();
            ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        private void ReleaseSubScenes()
        {
            // Frees any sub-scenes still registered, such as a dialog, level-up or story that was
            // running when Release was called.
            SubScene.ReleaseSubScene(subScenes_);
        }

        // ----- tutorial -----

        private ClientOrder tutorialOrder_;
        /// <summary>
        /// These flags are set by tutorial button listeners and polled by the tutorial wait steps.
        /// tutorial_order_money_ is the fixed payout shown and paid during the tutorial.
        /// </summary>
        private bool tutorial_material_push_;
        private bool tutorial_offer_push_;
        private int tutorial_order_money_;

        // チュートリアル対象オーダー
        public IEnumerator Tutorial_step_200_1_0()
        {
            // A local single-order collection replaces the user's orders: slot 0, tutorial order
            // 1, no user and 0 for the last argument.
            tutorialOrder_ = new ClientOrder();
            // 条件注文１
            tutorialOrder_.SetOrder (0, TutorialStep.ORDER_ID_1, TutorialStep.ORDER_CLIENT_ID_1, 0, 0);
            tutorial_order_money_ = TutorialStep.ORDER_FOOD_COMPLETE_MONEY_1;

            // Loads the UI on its own, because the tutorial steps run instead of Drive.
            LoadUIO();
            // 表示改善

            SetActiveOrderView(true);

            // お金のレンダ
            UpdateMoney();

            // オーダーリスト作成
            Tutorial_CreateOrderList();

            // クライアントモデル

            // オーダー一覧開始
            yield return Tutorial_LoadClientModel();
        }

        // プレイヤーの操作まで初期化
        public IEnumerator Tutorial_step_200_1_1()
        {
            // 材料取得ボタンを押す

            tutorial_material_push_ = false;
            // Waits until a food icon button in Tutorial_UpdateOrderOne sets the flag.
            while (!tutorial_material_push_)
            {
                yield return null;
            }

            // ボタンの入力終了
            sound_.PlaySe(Sound.SeID.BUTTON);
        }

        // クライアントモデル ロード
        private IEnumerator Tutorial_LoadClientModel()
        {
            {
                // Loads a model for every tutorial order with no on-screen check, and places it
                // like the real loader does.
                for (int i = 0; i < tutorialOrder_.orders.Count; ++i)
                {
                    var order = tutorialOrder_.orders[i];
                    if (!loadClientModel_.ContainsKey(order.slot))
                    {
                        yield return LoadClientModelOne(order, i);
                    }
                    var transform = loadClientModel_[order.slot].obj.transform;
                    transform.localPosition = new Vector3(client_model_x + i * client_model_span_x, 0, 0);
                }
            }
        }

        // オーダーリスト作成
        private void Tutorial_CreateOrderList()
        {
            // 一つのオブジェクトサイズ
            Rect baseRect = new Rect();
            {
                // Same layout as CreateOrderList, except it does not reset offers and only the
                // offer button and food icons are created, with no cancel, come-soon or user
                // buttons.
                var scrollAreaSpot = uio_order_1_.FindSpot("scroll_area");
                var spot_1 = uio_order_1_.FindSpot("order_01");
                var spot_2 = uio_order_1_.FindSpot("order_02");
                baseRect.x = spot_1.m_x;
                baseRect.y = spot_1.m_y;
                baseRect.width = spot_1.m_width;
                baseRect.height = spot_1.m_height;

                orderScrollObj_ = new SavingScrollObject(topLayer_, scrollAreaSpot.m_width, scrollAreaSpot.m_height);
                orderScrollObj_.Position(scrollAreaSpot.m_x, -scrollAreaSpot.m_y);
                orderScrollObj_.MovementType(ScrollRect.MovementType.Clamped);

                // スクロール位置を初期位置にリセット
                orderScrollObj_.NormalizedPosition(0f);

                // 伸縮イベントで余白なしに調整するため０
                int spacing = spot_2.m_x - (spot_1.m_x + spot_1.m_width);
                orderScrollObj_.Spacing(spacing);

                int paddingX = spot_1.m_x - scrollAreaSpot.m_x;
                int paddingY = spot_1.m_y - scrollAreaSpot.m_y;
                orderScrollObj_.Padding(paddingX, paddingX + 20, paddingY, paddingY);
            }
            {
                // ビューポートサイズ
                var scrollAreaSpot = uio_order_1_.FindSpot("scroll_area");
                var rect = orderList3DCamare_.rect;
                // Here the 3D camera rect is set by dividing the spot x and width by 1280
                // directly, instead of using Util.ScreenViewPort. For example, x 100 gives 0.078.
                rect.x = scrollAreaSpot.m_x / 1280f;
                rect.width = scrollAreaSpot.m_width / 1280f;
                orderList3DCamare_.rect = rect;
            }

            // オーダーの上にかぶせる画像を作成
            // オーダー
            {
                var archive = uio_order_archive_.archive;
                var textures = uio_order_archive_.textures;

                string pathUio = string.Format("order_2.uio");
                string[] imageName = new string[] { "img00002", "img00006", "img00010", "img00014" };

                // 見える個数より１つ多く
                for (int i = 0; i < 6; ++i)
                {
                    GameObject listObj = new GameObject();
                    RectTransform listRectTransform = listObj.AddComponent<RectTransform>();
                    listObj.name = (i + 1).ToString();

                    // UIHelper バイナリ
                    UIOHelper uio = UIOHelper.LoadBinary(pathUio, archive[pathUio], orderListCanvasScaler_, listRectTransform, uioPrefab_);
                    uio.Setup(textures);
                    uio.SetScrollPosition(720f);
                    uio.ChangeSpotTag("btn_offer", 1, 0);

                    // ボタン配置
                    UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_offer"));

                    // 料理一覧
                    for (int j = 0; j < 4; ++j)
                    {
                        UIHelper.CreateButton(uio.CreateSpotObject(imageName[j]));
                    }

                    orderScrollObj_.AddObject(listObj, (int)baseRect.width, (int)baseRect.height, Tutorial_UpdateOrderOne);
                    orderListObjs_.Add(listObj);
                    orderListUIOs_.Add(uio);
                    orderPatterns_.Add(OrderPattern.NONE);
                    orderIndexs_.Add(-1);
                }
                // The entry count is the tutorial order count, with no seat cap.
                orderScrollObj_.ObjectCommit(tutorialOrder_.orders.Count);
                orderScrollObj_.SetScrollBar(orderListScrollBar_);
            }
            uio_order_1_.Update();

            mainButton_ = MainButton.NONE;
        }

        // 1つのオーダー更新
        private void Tutorial_UpdateOrderOne(int index, int count)
        {
            // order
            GameObject targetObj = orderListObjs_[index];
            // A cut-down UpdateOrderOne: no existence or seat check, no skill bonus, and the fixed
            // tutorial price. The food icons signal the tutorial instead of jumping to cooking.
            UIOHelper uio =orderListUIOs_[index];

            var order = tutorialOrder_.orders[count];
            // 初期化
            string[] spotOrder = new string[] { "img00002", "img00006", "img00010", "img00014" };
            uio.ChangeSpotTag("pattern_order", 0);
            uio.ChangeSpotTag("pattern_state", 2);
            // 代金
            bool isEnable = true;
            // スキル効果による増減
            bool useMoneyUpIcon = false;
            // オーダー
            for( int i = 0; i < 4 && i < order.orders.Count; i++ )
            {
                var item = order.orders[i];
                // 所持数
                int possession = userData_.HaveFoodNum(item.food_id);
                // オーダーチェック
                uio.ChangeSpotTag(string.Format("onoff_order{0:00}", i+1), 1);
                // テクスチャ
                uio.SetTexture (spotOrder[i], mainField_.GetFoodIcon(item.food_id));
                // 数値
                uio.SetNumber(string.Format("num_order{0}", i + 1), item.order_num);
                var button = targetObj.transform.Find(spotOrder[i]).GetComponent<Button>();
                // The icon button's listeners are cleared each update, and a listener is added
                // back only when the food is short, so only short items react.
                button.enabled = true;
                button.onClick.RemoveAllListeners();
                // 所持数
                if (item.order_num <= possession)
                {
                    // 状態が変わっているなら変更
                    if( orderIndexs_[index] != count || orderPatterns_[index] != OrderPattern.ENABLE )
                    {
                        uio.ChangeSpotTag(string.Format("onoff_check{0:00}", i + 1), 1);
                        uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 0);
                    }
                }
                else
                {
                    // 状態が変わっているなら変更
                    if( orderIndexs_[index] != count || orderPatterns_[index] != OrderPattern.ENABLE )
                    {
                        uio.ChangeSpotTag(string.Format("onoff_check{0:00}", i + 1), 0);
                        uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 1);
                    }
                    // 調理へのボタン
                    button.onClick.AddListener(() =>
                    {
                        // Pressing a short item sets the flag that step 200_1_1 and step 800_2_1
                        // wait on.
                        tutorial_material_push_ = true;
                    });
                    isEnable = false;
                }
            }

            // 空きのものは非表示
            for( int i = order.orders.Count; i < 4; i++ )
            {
                uio.ChangeSpotTag(string.Format("onoff_order{0:00}", i + 1), 0);
                uio.ChangeSpotTag(string.Format("ctl_hatena_{0}", i + 1), 0);
                var button = targetObj.transform.Find(spotOrder[i]).GetComponent<Button>();
                button.gameObject.SetActive(false);
            }

            // クライアントメイン
            uio.SetText("txt_username", string.Empty);
            // 特別注文 （クライアント）
            if (0 < order.chara_id)
            {
                if (userData_.captureTarget.ContainsKey(order.chara_id)) {
                    uio.ChangeSpotTag("onoff_friendly", 1);
                } else {
                    uio.ChangeSpotTag("onoff_friendly", 0);
                }
                // 吹き出し （クライアント）
                uio.ChangeSpotTag("onoff_lines", 2);
                var client = masterData_.mClient.Get(order.client_id);
                var words = client.order_wait_text[order.order_wait_text_index].Split(new char[] { '|' });
                int wordi;
                for (wordi = 0; wordi < words.Length && wordi < 2; wordi++)
                {
                    uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), words [wordi]);
                }
                for (; wordi < 2; wordi++) {
                    uio.SetText (string.Format ("txt_word{0:00}", wordi + 1), string.Empty);
                }
            }
            else
            {
                // 特別注文 （クライアント）非アクティブ
                uio.ChangeSpotTag("onoff_friendly", 0);
                // 吹き出し （クライアント）非アクティブ
                uio.ChangeSpotTag("onoff_lines", 0);
            }

            // アイテム表示　最低材料数だけど画面に出さない
            uio.ChangeSpotTag("pattern_item_1", 0);
            uio.ChangeSpotTag("pattern_item_2", 0);

            // 代金上昇中
            uio.ChangeSpotTag("onoff_up", useMoneyUpIcon ? 1 : 0);
            // 代金
            uio.SetNumber("num_needmoney", tutorial_order_money_);

            // 状態が変わっているなら変更
            if (orderPatterns_[index] != OrderPattern.ENABLE)
            {
                // 提供ボタン
                uio.ChangeSpotTag("btn_offer", (isEnable ? 1 : 0));
                // キャンセルボタン
                uio.ChangeSpotTag("btn_cancel", 0);
                orderPatterns_[index] = OrderPattern.ENABLE;
            }
            // 提供ボタンアクティブ
            var offerButton = targetObj.transform.Find("btn_offer").GetComponent<UIOButton>();
            if (isEnable)
            {
                offerButton.gameObject.SetActive(true);
                offerButton.SetPointerFunc
                    (
                     () => { uio.ChangeSpotTag("btn_offer", 1, 0); },
                     () => { uio.ChangeSpotTag("btn_offer", 2, 0); }
                    );
                offerButton.onClick.RemoveAllListeners();
                // The offer click sets the tutorial flag, not SELECT_ORDER, so MainStep never runs
                // during these steps.
                offerButton.onClick.AddListener(() =>
                    {
                        tutorial_offer_push_ = true;
                    });
            }
            else
            {
                offerButton.gameObject.SetActive(false);
            }

            // クライアントモデル表示
            if (loadClientModel_.ContainsKey(order.slot))
            {
                ModelPair pair = loadClientModel_[order.slot];
                if (!pair.obj.activeSelf)
                {
                    pair.obj.SetActive(true);
                    OrderWaitMotionPaly(pair.model, order);
                }
            }

            orderIndexs_[index] = count;
        }

        // 調理開始
        public IEnumerator Tutorial_step_600_1_0()
        {
            // Same setup as step 200_1_0, plus the open-scene sound.
            tutorialOrder_ = new ClientOrder();
            // クライアント1
            tutorialOrder_.SetOrder(0, TutorialStep.ORDER_ID_1, TutorialStep.ORDER_CLIENT_ID_1, 0, 0);
            tutorial_order_money_ = TutorialStep.ORDER_FOOD_COMPLETE_MONEY_1;

            // オーダー画面に入りたて
            LoadUIO();

            // シーン開始モーション
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            // 表示改善
            SetActiveOrderView(true);

            // お金のレンダ
            UpdateMoney();

            // オーダーリスト作成
            Tutorial_CreateOrderList();

            // クライアントモデル

            // オーダー一覧開始
            yield return Tutorial_LoadClientModel();
        }

        // プレイヤーの操作まで初期化
        public IEnumerator Tutorial_step_600_1_1()
        {
            // 調理開始ボタンを押す

            tutorial_offer_push_ = false;
            // Waits until the offer button in Tutorial_UpdateOrderOne sets the flag.
            while (!tutorial_offer_push_)
            {
                yield return null;
            }

            // ボタンの入力終了
            sound_.PlaySe(Sound.SeID.BUTTON);
        }

        // プレイヤーの操作まで初期化
        public IEnumerator Tutorial_step_600_2_0()
        {
            // 注文条件を割り当てる

            selectOrder_ = tutorialOrder_.GetOrder (0);

            // オーダーステップへ
            yield return InitOffer();

            // オブジェクトを隠す
            uio_order_catering_.ReleaseSpotArea();

            // 視点を客に
            yield return FocusClient ();
        }

        // チュートリアル 材料のドラッグ操作までのステップ
        public IEnumerator Tutorial_step_600_2_1(SimpleFunc StartFunc)
        {
            // OFFER step

            // オーダーステップ
            yield return Tutorial_orderStep (TutorialStep.ORDER_ID_1);

            // オーダー可ステップ
            StartFunc ();

            // 視点を客に
            yield return FocusClient ();

            // 内部情報の更新
            userData_.AddMoney (tutorial_order_money_);

            // レポートデータを流し込んだ前提で描画
            yield return EatAnimation (selectOrder_, tutorial_order_money_, 0);
        }

        // チュートリアル 材料のドラッグ操作までのステップ
        private IEnumerator Tutorial_orderStep(int order_id)
        {
            // A drag loop without the back button, camera input or server call. It returns once
            // every line is filled, and the caller then plays the eat sequence.
            offerExec_ = OfferExec.NONE;
            while (true)
            {
                // Only DRAG is acted on. Any other command stays set and is ignored by this loop.
                if (offerExec_ == OfferExec.DRAG)
                {
                    // ドラッグ
                    selectIndex_ = tempIndex_;

                    // ドラッグ開始
                    selectFood_ = offerItemIDs_[selectIndex_];
                    yield return FoodDrag();

                    // 注文が完了したか
                    bool complate = true;
                    foreach (var order in selectOrder_.orders)
                    {
                        if (order.offer_items.Count < order.order_num)
                        {
                            complate = false;
                            break;
                        }
                    }
                    // After a drop that does not complete the order, the command is cleared so the
                    // next press can start another drag.
                    if (complate)
                    {
                        // 戻る
                        break;
                    }
                    else
                    {
                        // ボタンの入力終了
                        offerExec_ = OfferExec.NONE;
                    }
                }
                yield return null;
            }
        }

        // ステータスフェイズ_初期化
        public IEnumerator Tutorial_step_800_2_0 ()
        {
            // 注文2
            tutorialOrder_ = new ClientOrder();
            // Uses the second tutorial order and its payout.
            tutorialOrder_.SetOrder(0, TutorialStep.ORDER_ID_2, TutorialStep.ORDER_CLIENT_ID_2, 0, 0);
            tutorial_order_money_ = TutorialStep.ORDER_FOOD_COMPLETE_MONEY_2;

            LoadUIO();
            // シーン開始モーション
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            // 表示改善

            SetActiveOrderView(true);

            // お金のレンダ
            UpdateMoney();

            // オーダーリスト作成
            Tutorial_CreateOrderList();

            // クライアントモデル

            // オーダー一覧開始
            yield return Tutorial_LoadClientModel();
        }

        // プレイヤーの操作まで初期化
        public IEnumerator Tutorial_step_800_2_1()
        {
            // 状態確認ボタンを押す

            tutorial_material_push_ = false;
            // Waits on the same material flag as step 200_1_1.
            while (!tutorial_material_push_)
            {
                yield return null;
            }

            // ボタンの入力終了
            sound_.PlaySe(Sound.SeID.BUTTON);
        }

        // ステータスフェーズ_ステータス情報説明
        public IEnumerator Tutorial_step_800_13_0(SimpleFunc FirstFunc, SimpleFunc SecondFunc, SimpleFunc ThirdFunc, SimpleFunc EndFunc)
        {
            // 注文2
            tutorialOrder_ = new ClientOrder();
            // Runs the whole second tutorial order in one coroutine, calling the four callbacks
            // between its stages.
            tutorialOrder_.SetOrder(0, TutorialStep.ORDER_ID_2, TutorialStep.ORDER_CLIENT_ID_2, 0, 0);
            tutorial_order_money_ = TutorialStep.ORDER_FOOD_COMPLETE_MONEY_2;

            LoadUIO();
            // シーン開始モーション
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            // 表示改善

            SetActiveOrderView(true);

            // お金のレンダ
            UpdateMoney();

            // オーダーリスト作成
            Tutorial_CreateOrderList();

            // クライアントモデル

            // オーダー一覧開始
            yield return Tutorial_LoadClientModel();

            // FirstFunc runs after the list and model are ready and before the offer press.
            FirstFunc();

            // offer待機
            tutorial_offer_push_ = false;
            while (!tutorial_offer_push_)
            {
                yield return null;
            }

            // ボタンの入力終了
            sound_.PlaySe(Sound.SeID.BUTTON);

            // The tutorial order in slot 0 becomes the selected order, which InitOffer and the
            // drag steps read.
            selectOrder_ = tutorialOrder_.GetOrder (0);

            SecondFunc();

            // オーダーステップへ
            yield return InitOffer();

            // オブジェクトを隠す
            uio_order_catering_.ReleaseSpotArea();

            // 視点を客に
            yield return FocusClient ();

            // ThirdFunc runs once the camera faces the client, before dragging starts.
            ThirdFunc();

            // OFFER step

            // オーダーステップ
            yield return Tutorial_orderStep (TutorialStep.ORDER_ID_2);

            // EndFunc runs after every item has been dropped, before the camera turns back to the
            // client.
            EndFunc();

            // 視点を客に
            yield return FocusClient ();

            // 内部情報の更新
            {
                // Adds exactly the exp the tutorial chara needs for its next level, and passes the
                // same amount as the heart shown, together with the tutorial payout.
                int charaId = TutorialStep.ORDER_CLIENT_CHARA_ID_2;
                int affection = userData_.NextCharaExp (charaId);
                userData_.AddCharaExp (charaId, affection);
                userData_.AddMoney (tutorial_order_money_);

                // レポートデータを流し込んだ前提で描画
                yield return EatAnimation (selectOrder_, tutorial_order_money_, affection);
            }
        }

        // ステータスフェーズ_食事直後の確認画面
        public void Tutorial_step_800_14_0 ()
        {
            // ステータスウィンドウの描画を更新
            statusWindow_.UpdateChara ();
        }
    }
}
