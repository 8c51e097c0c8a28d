/*
 * Shows a scrolling list of payment packs fetched from the game server and runs purchases of them
 * through a store purchasing manager. Drive runs the flow: GetListStep fills paymentListItems_,
 * then LoadUIO and CreateTradeList build the shop layout and a pool of eight row views, and
 * MainStep polls mainExec_ once per frame. Button listeners set mainExec_, and the loop resets it
 * to NONE after handling each request. A purchase goes through a confirmation dialog, a server
 * reservation and a store purchase request, and the store's result arrives later through the
 * onPurchased callback set in OnIAPInitialize. coverObject_ blocks the list while a step is
 * pending, and sub dialogs are tracked in subScenes_ so Release can free any that are still open.
 */
namespace VelteRo
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.Purchasing;
	using UnityEngine.Purchasing.Extension;
	using Norterix.YT;
	using Norterix.YT.Iap;

	public class PaymentDialog : SubScene
	{
		/// <summary>
		/// One entry of the server's payment_list, holding per-user purchase data for a payment id;
		/// the pack's name, price and bonuses are looked up separately in master data by
		/// payment_id.
		/// </summary>
		private class PaymentItem
		{
			public PaymentItem(jp_co_norterix_data.JSON2Object json)
			{
				buy_limit = json.getInt("buy_limit");
				payment_id = json.getString("payment_id");
				end_date = Date.DateOrNull(json.getString("end_date"));
				buy_count = json.getInt("buy_count");
			}
			public string payment_id
			{
				get;
				private set;
			}
			public Date end_date
			{
				get;
				private set;
			}
			public int buy_count
			{
				get;
				private set;
			}
			public int buy_limit
			{
				get;
				private set;
			}
		}

		/// <summary>
		/// Request codes written by button listeners and consumed by the MainStep loop; only one is
		/// held at a time, so a second click before the loop reads the field replaces the first.
		/// </summary>
		private enum MainExec
		{
			NONE,
			CLOSE,
			BUY,
			SETTLEMENT,
			TRANSACTION
		}

		// Data
		private MasterData masterData_ = null;
		/// <summary>
		/// Loads icon textures on demand; every icon cached in commonIcons_ or cardIcons_ is handed
		/// back through it in ReleaseScroll.
		/// </summary>
		private MaterialData materialDate_ = null;
		private UserData userData_ = null;
		private Sound sound_ = null;

		// Scene
		private List<SubScene> subScenes_ = new List<SubScene>();

		// UIO
		private CanvasScaler uiCanvasScaler_ = null;
		private RectTransform uioListRect_ = null;
		/// <summary>
		/// Input-blocking cover, active from Awake until the list is shown, and switched on again
		/// for the length of each purchase attempt.
		/// </summary>
		private GameObject coverObject_ = null;
		private GameObject uioPrefab_ = null;
		private Sprite defaultSprite_ = null;

		private UIOZipArchive uio_shop_archive_ = null;
		private UIOHelper uio_shop_ = null;

		// Exec
		private SimpleFunc updateFunc = null;

		// ScrollObject
		private List<PaymentItem> paymentListItems_ = new List<PaymentItem>();
		/// <summary>
		/// Parallel lists for the eight pooled rows, indexed by scroll slot, while
		/// paymentListItems_ is indexed by data position.
		/// </summary>
		private List<UIOHelper> paymentListUIOs_ = new List<UIOHelper>();
		private List<UIOButton> paymentListButtons_ = new List<UIOButton>();

		private SavingScrollObject paymentScrollObj_ = null;
		private GameObject paymentScrollBarObj_ = null;
		private Scrollbar paymentScrollBar_ = null;

		// Icon
		private Dictionary<int, Texture> commonIcons_ = new Dictionary<int, Texture>();
		/// <summary>
		/// Caches keyed by icon or card id so each texture is fetched once however many times rows
		/// are refilled.
		/// </summary>
		private Dictionary<int, Texture> cardIcons_ = new Dictionary<int, Texture>();

		// MainPhase
		private string selectPaymentID_ = null;
		/// <summary>
		/// A row click writes only the temp id; MainStep copies it into selectPaymentID_ when it
		/// handles BUY, and the reservation, purchase and success steps all read selectPaymentID_.
		/// </summary>
		private string tempSelectPaymentID_ = null;
		private MainExec mainExec_ = MainExec.NONE;

		// IAP
		private IAPManager iapManager_ = null;

		private void ReleaseSubScene()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		void Awake()
		{
			// When the root has not booted, this boots it and returns with every field still null.
			if (!Root.IsRootBoot())
			{
				Root.RootBoot();
				return;
			}
			masterData_ = MasterData.Get();
			materialDate_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			Transform cameraTransform = transform.Find("Camera");
			Rect rect = Util.ScreenViewPort();
			float largestDepth = Util.LargestCameraDepth();
			Camera uiCamera = cameraTransform.Find("UICamera").GetComponent<Camera>();
			uiCamera.rect = rect;
			// The UI camera's depth is raised by the largest depth among existing cameras so this
			// dialog draws above them.
			uiCamera.depth += largestDepth;

			RectTransform uiCanvasRect = transform.Find("UICanvas").GetComponent<RectTransform>();
			uiCanvasScaler_ = uiCanvasRect.GetComponent<CanvasScaler>();
			Transform uiMask = uiCanvasRect.Find("RectMask");
			uioListRect_ = uiMask.Find("UIO_List").GetComponent<RectTransform>();
			coverObject_ = uiMask.Find("Cover").gameObject;
			// Covered from the start; it is cleared in CreateTradeList in develop mode, or when
			// store initialization succeeds otherwise.
			coverObject_.SetActive(true);

			// The purchasing manager is expected on the same GameObject as this dialog.
			iapManager_ = GetComponent<IAPManager>();
		}

		public override void Release()
		{
			// UIO release also frees any sub dialogs still in subScenes_, then the scroll rows and
			// cached icons are freed.
			ReleaseUIO();
			ReleaseScroll();
		}

		/// <summary>
		/// インターフェースを設定する
		/// </summary>
		/// <param name="func">購入が完了したときに呼び出されるインターフェース</param>
		public void SetUpdateFunc(SimpleFunc func)
		{
			updateFunc = func;
		}

		/// <summary>
		/// SubSceneの実行ルーチン
		/// </summary>
		/// <returns></returns>
		public override IEnumerator Drive()
		{
			// On a server error GetListStep shows its own dialog and leaves the list empty, so the
			// empty branch below then shows a second dialog with PaymentEmpty.
			yield return GetListStep();
			if (0 < paymentListItems_.Count)
			{
				if (!LoadUIO())
				{
					// If the shop archive is unavailable, Drive ends with nothing built and no
					// message shown.
					yield break;
				}
				CreateTradeList();
				// メイン処理
				yield return MainStep();
			}
			else
			{
				yield return SetDialogText(ConstText.PaymentEmpty());
			}
		}

		/// <summary>
		/// UIOの読み込み
		/// </summary>
		private bool LoadUIO()
		{
			uio_shop_archive_ = UIOZipDataHolder.CreateShop();
			if (null == uio_shop_archive_)
			{
				return false;
			}
			Dictionary<string, byte[]> archive = uio_shop_archive_.archive;
			Texture[] textures = uio_shop_archive_.textures;
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			string file = "shop_1.uio";
			uio_shop_ = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, uioListRect_, uioPrefab_, false);
			uio_shop_.Setup(textures);
			return true;
		}

		/// <summary>
		/// UIOの解放
		/// </summary>
		private void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_shop_);
			ReleaseSubScene();
		}

		/// <summary>
		/// 購入リストを作成
		/// </summary>
		private void CreateTradeList()
		{
			UIO.UIOSpot spot_list = uio_shop_.FindSpot("scroll_area");
			UIO.UIOSpot spot_present_1 = uio_shop_.FindSpot("spot_present_1");
			UIO.UIOSpot spot_present_2 = uio_shop_.FindSpot("spot_present_2");

			paymentScrollObj_ = new SavingScrollObject(uioListRect_, spot_list.m_width, spot_list.m_height);
			paymentScrollObj_.Position(spot_list.m_x, -spot_list.m_y);
			paymentScrollObj_.NormalizedPosition(0.0f);
			// Row spacing is the vertical gap between the two sample rows, e.g. spot_present_1 at
			// y 100 with height 150 and spot_present_2 at y 270 give a spacing of 20.
			int padding_between = spot_present_2.m_y - (spot_present_1.m_y + spot_present_1.m_height);
			paymentScrollObj_.Spacing(padding_between);
			int aro_x = spot_present_1.m_x - spot_list.m_x;
			int aro_y = spot_present_1.m_y - spot_list.m_y;
			// Padding is the first sample row's offset inside the scroll area, with 20 added on
			// the right, e.g. list x 40 and row x 56 give left 16 and right 36.
			paymentScrollObj_.Padding(aro_x, aro_x + 20, aro_y, aro_y);

			UIO.UIOSpot spot_bar_1 = uio_shop_.FindSpot("img00004");
			UIO.UIOSpot spot_bar_2 = uio_shop_.FindSpot("img00005");
			UIO.UIOSpot spot_bar_3 = uio_shop_.FindSpot("img00006");
			UIO.UIOSpot spot_bar_4 = uio_shop_.FindSpot("img00007");
			UIO.UIOSpot spot_bar_5 = uio_shop_.FindSpot("img00008");
			UIO.UIOSpot spot_bar_6 = uio_shop_.FindSpot("img00009");
			UIO.UIOSpot spot_bar_area = uio_shop_.FindSpot("scroll_bar_area");
			// The bar is generated from six image spots plus the bar area; it is hidden here and
			// the source spots are disabled after use.
			paymentScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioListRect_, uio_shop_.m_uioScene, spot_bar_1, spot_bar_2, spot_bar_3, spot_bar_4, spot_bar_5, spot_bar_6, spot_bar_area);
			paymentScrollBar_ = paymentScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			paymentScrollBarObj_.SetActive(false);
			spot_bar_1.m_isEnable = false;
			spot_bar_2.m_isEnable = false;
			spot_bar_3.m_isEnable = false;
			spot_bar_4.m_isEnable = false;
			spot_bar_5.m_isEnable = false;
			spot_bar_6.m_isEnable = false;

			Dictionary<string, byte[]> archive = uio_shop_archive_.archive;
			Texture[] textures = uio_shop_archive_.textures;
			string file = "shop_2.uio";
			
			// A fixed pool of eight row views is created; the scroll object reuses them and calls
			// UpdateScrollOne to fill a slot with a given item.
			int count = 8;
			for (int i = 0; i < count; ++i)
			{
				GameObject obj = new GameObject();
				RectTransform rect = obj.AddComponent<RectTransform>();
				obj.name = (i + 1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, rect, uioPrefab_, false);
				uio.Setup(textures);
				uio.SetScrollPosition(720.0f);
				UIOButton button = UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_buy"));
				paymentScrollObj_.AddObject(obj, uio.m_width, uio.m_height, UpdateScrollOne);
				paymentListButtons_.Add(button);
				paymentListUIOs_.Add(uio);
			}

			// Develop mode shows every item at once and uncovers the list; otherwise nothing is
			// committed until store initialization succeeds and OnIAPInitialize resizes to the
			// item count, so no row can be pressed before the store is ready.
			if (ConstData.appMode == ConstData.APP_MODE.DEVELOP)
			{
				paymentScrollObj_.ObjectCommit(paymentListItems_.Count);
				paymentScrollObj_.SetScrollBar(paymentScrollBar_);
				paymentScrollObj_.NormalizedPosition(1.0f);
				coverObject_.SetActive(false);
			}
			else
			{
				paymentScrollObj_.ObjectCommit(0);
			}
		}

		/// <summary>
		/// ボタンをアップデート
		/// </summary>
		private void UpdateScrollOne(int index, int count)
		{
			// index selects the pooled slot and count selects the data item, so slot 3 can be
			// showing item 11 after scrolling.
			UIOHelper uio = paymentListUIOs_[index];
			UIOButton button = paymentListButtons_[index];
			PaymentItem paymentItem = paymentListItems_[count];
			MPayment.One paymentData = masterData_.mPayment.Get(paymentItem.payment_id);
			List<MPaymentOmake.One> paymentOmakeDataList = masterData_.mPaymentOmake.Get(paymentItem.payment_id);

			uio.SetText("txt_shop_title", paymentData.name);
			uio.SetNumber("num_price", paymentData.price);
			int dia_icon = masterData_.mUtility.dia_icon;
			if (!commonIcons_.ContainsKey(dia_icon))
			{
				commonIcons_[dia_icon] = materialDate_.GetCommonIcon(dia_icon);
			}
			uio.SetTexture("dummy_dia", commonIcons_[dia_icon]);

			// Pattern tags follow the branches below: 0 for a coin bonus, 1 for a diamond bonus, 2
			// for a card bonus, and 3 for no bonus.
			if (null == paymentOmakeDataList)
			{
				// なし
				uio.ChangeSpotTag("pattern_omake", 3, 0, true);
			}
			else
			{
				// Only the first bonus entry is shown; money is checked first, then dia, then
				// card_id.
				MPaymentOmake.One paymentOmakeData = paymentOmakeDataList[0];
				if (0 < paymentOmakeData.money)
				{
					// コインがもらえる
					uio.ChangeSpotTag("pattern_omake", 0, 0, true);
					if (null != paymentData.end_date)
					{
						uio.SetNumber("num_year_1", paymentData.end_date.Year);
						uio.SetNumber("num_month_1", paymentData.end_date.Month);
						uio.SetNumber("num_day_1", paymentData.end_date.Day);
					}
					// The limit text shows buy_limit; buy_count is not displayed.
					uio.SetText("txt00002", string.Format("まで{0}回限り", paymentItem.buy_limit));
					uio.SetText("txt_coin_omake", string.Format("さらにコイン{0}枚のおまけつき", paymentOmakeData.money));
				}
				else if (0 < paymentOmakeData.dia)
				{
					// ダイヤがもらえる
					uio.ChangeSpotTag("pattern_omake", 1, 0, true);
					if (null != paymentData.end_date)
					{
						uio.SetNumber("num_year_1", paymentData.end_date.Year);
						uio.SetNumber("num_month_1", paymentData.end_date.Month);
						uio.SetNumber("num_day_1", paymentData.end_date.Day);
					}
					uio.SetText("txt00002", string.Format("まで{0}回限り", paymentItem.buy_limit));
					uio.SetText("txt_dia_omake", string.Format("さらにダイヤ{0}個のおまけつき", paymentOmakeData.dia));
				}
				else if (0 < paymentOmakeData.card_id)
				{
					// カードがもらえる
					MCard.One cardData = masterData_.mCard.Get(paymentOmakeData.card_id);
					if (null != cardData)
					{
						uio.ChangeSpotTag("pattern_omake", 2, 0, true);
						if (null != paymentData.end_date)
						{
							uio.SetNumber("num_year_2", paymentData.end_date.Year);
							uio.SetNumber("num_month_2", paymentData.end_date.Month);
							uio.SetNumber("num_day_2", paymentData.end_date.Day);
						}
						uio.SetText("txt00007", string.Format("まで{0}回限り", paymentItem.buy_limit));
						uio.SetTexture("img00010", null);
						uio.SetText("txt_card_1", "さらにカードのおまけつき");
						uio.SetText("txt_card_2", cardData.Name());
						if (!cardIcons_.ContainsKey(paymentOmakeData.card_id))
						{
							cardIcons_[paymentOmakeData.card_id] = materialDate_.GetCardIcon(paymentOmakeData.card_id);
						}
						uio.SetTexture("img00010", cardIcons_[paymentOmakeData.card_id]);
					}
					else
					{
						// A card id missing from card master data falls back to the no-bonus
						// pattern.
						uio.ChangeSpotTag("pattern_omake", 3, 0, true);
					}
				}
				else
				{
					uio.ChangeSpotTag("pattern_omake", 3, 0, true);
				}
			}

			// 押下時のパターン変更
			button.SetPointerFunc(() => { uio.ChangeSpotTag("btn_buy", 0, 0, true); }, () => { uio.ChangeSpotTag("btn_buy", 1, 0, true); }); ;
			// Slots are refilled many times, so earlier listeners are removed; without this, one
			// click would also fire the handlers for items the slot showed before. The closure
			// captures the item for this fill.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() =>
			{
				tempSelectPaymentID_ = paymentItem.payment_id;
				mainExec_ = MainExec.BUY;
			});
		}

		/// <summary>
		/// スクロールの解放
		/// </summary>
		private void ReleaseScroll()
		{
			SavingScrollObject.Release(ref paymentScrollObj_);
			UIOHelper.Release(paymentListUIOs_);
			paymentListButtons_.Clear();

			// Each cached icon id is released back to materialDate_ before the caches are cleared.
			foreach (KeyValuePair<int, Texture> kvp in commonIcons_)
			{
				materialDate_.ReleaseCommonIcon(kvp.Key);
			}
			commonIcons_.Clear();

			foreach (KeyValuePair<int, Texture> kvp in cardIcons_)
			{
				materialDate_.ReleaseCardIcon(kvp.Key);
			}
			cardIcons_.Clear();
		}


		/// <summary>
		// 購入可能なコインパックのリストを取得
		/// </summary>
		private IEnumerator GetListStep()
		{
			// The list is cleared first, so every failure path below leaves it empty.
			paymentListItems_.Clear();

			// VelteroSvrAPIからリスト取得
			SvrConnect connect = SvrConnect.ShopPaymentList();
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result)
			{
				// 成功
				jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				// A result of 0 means success; any other value is passed to ConnectError for the
				// message.
				if (0 == result)
				{
					// 処理成功
					Util.Tr("PAYMENT LIST SUCCESSED");
					jp_co_norterix_data.JSON2Array paymentList = json.getJSON2Array("payment_list");
					// A response without payment_list leaves the list empty.
					if (null != paymentList)
					{
						for (int i = 0; i < paymentList.size(); ++i)
						{
							PaymentItem paymentItem = new PaymentItem(paymentList.getJSON2Object(i));
							paymentListItems_.Add(paymentItem);
						}
					}
				}
				else
				{
					// エラー
					Util.Tr("PAYMENT LIST ERROR");
					yield return SetDialogText(ConstText.ConnectError(result));
				}
			}
			else
			{
				// 失敗
				Util.Tr("PAYMENT LIST FAILED");
				yield return SetDialogText(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// SubSceneのメイン処理
		/// </summary>
		/// <returns></returns>
		private IEnumerator MainStep()
		{
			// Init
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			// InitMain also starts store initialization, which reports back asynchronously while
			// this loop runs.
			InitMain();
			// Main
			while (true)
			{
				// A handled step runs to completion before the loop continues; clicks made during
				// it overwrite mainExec_ but are cleared at the reset below.
				if (MainExec.NONE != mainExec_)
				{
					if (mainExec_ == MainExec.CLOSE)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						// CLOSE leaves the loop and ends Drive, so the dialog finishes.
						break;
					}
					if (MainExec.BUY == mainExec_)
					{
						selectPaymentID_ = tempSelectPaymentID_;
						yield return BuyConfirmStep();
					}
					else if (MainExec.SETTLEMENT == mainExec_)
					{
						yield return WebViewStep(WebURL.Settlement, "資金決済法に基づく表示");
					}
					else if (MainExec.TRANSACTION == mainExec_)
					{
						yield return WebViewStep(WebURL.Transaction, "特定商取引についての表示");
					}
					mainExec_ = MainExec.NONE;
				}
				yield return null;
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		private void InitMain()
		{
			UIOButton buttonClose = UIHelper.CreateUIOButton(uio_shop_, "bt_leftclose");
			buttonClose.onClick.AddListener(() => { mainExec_ = MainExec.CLOSE; });
			UIOButton buttonClose2 = UIHelper.CreateUIOButton(uio_shop_, "bt_rightclose");
			buttonClose2.onClick.AddListener(() => { mainExec_ = MainExec.CLOSE; });

			UIOButton buttonSettlement = UIHelper.CreateUIOButton(uio_shop_, "btn_recei_his");
			buttonSettlement.onClick.AddListener(() => { mainExec_ = MainExec.SETTLEMENT; });

			UIOButton buttonTransaction = UIHelper.CreateUIOButton(uio_shop_, "btn_recei_all");
			buttonTransaction.onClick.AddListener(() => { mainExec_ = MainExec.TRANSACTION; });

			uio_shop_.Update();

			// グローバル課金の初期化
			if (ConstData.appMode != ConstData.APP_MODE.DEVELOP)
			{
				OnIAPInitialize();
			}
			// Discards any request set before the loop starts, such as a row click in develop
			// mode.
			mainExec_ = MainExec.NONE;
		}

		/// <summary>
		/// グローバル課金の初期化処理
		/// </summary>
		private void OnIAPInitialize()
		{
			// The manager and both callbacks are set before RequestInitialize at the end, so they
			// are in place when it reports back.
			iapManager_.Uid = userData_.uid;
			iapManager_.SecurityKey = System.Text.Encoding.UTF8.GetBytes("YOUR_IAP_SECURITY_KEY");
			// The path is appended directly to apiServer, so apiServer is expected to end with a
			// slash.
			iapManager_.Url = string.Format("{0}if/iab.php", ConstData.apiServer);
			iapManager_.onIAPInitialize = (bool isSucceeded) =>
			{
				if (isSucceeded)
				{
					Util.Tr("onIAPInitialize SUCCEEDED");
					paymentScrollObj_.Resize(paymentListItems_.Count);
					paymentScrollObj_.SetScrollBar(paymentScrollBar_);
					paymentScrollObj_.NormalizedPosition(1.0f);
					coverObject_.SetActive(false);
				}
				else
				{
					Util.Tr("onIAPInitialize FAILEED");
					// After the error dialog the shop closes through mainExec_; the list stays
					// empty and covered.
					StartCoroutine(SetDialogText(ConstText.PaymentError1(), () => { mainExec_ = MainExec.CLOSE; }));
				}
			};

			iapManager_.onPurchased = (IAPManager.PurchaseResult result, int money, int worth) =>
			{
				if (IAPManager.PurchaseResult.Succeeded == result)
				{
					Util.Tr("onPurchased SUCCEEDED");
					StartCoroutine(SucceedDialog());
				}
				else
				{
					Util.Tr("onPurchased FAILEED");
					// A failed purchase uncovers the list once the error dialog is dismissed.
					StartCoroutine(SetDialogText(ConstText.PaymentError2((int)result), () => { coverObject_.SetActive(false); }));
				}
			};

			StandardPurchasingModule module = StandardPurchasingModule.Instance();
			module.useFakeStoreUIMode = FakeStoreUIMode.StandardUser;
			ConfigurationBuilder builder = ConfigurationBuilder.Instance(module);
			// Each listed item becomes one consumable product keyed by its payment_id string, the
			// same key TradeConnect passes to RequestPurchase, mapped to separate App Store and
			// Google Play ids.
			foreach (PaymentItem paymentItem in paymentListItems_)
			{
				MPayment.One paymentData = masterData_.mPayment.Get(paymentItem.payment_id);
				builder.AddProduct(paymentData.payment_id.ToString(), ProductType.Consumable, new IDs()
				{
					{ paymentData.product_id_ios, AppleAppStore.Name },
					{ paymentData.product_id, GooglePlay.Name }
				});
			}
			iapManager_.RequestInitialize(builder);
		}

		/// <summary>
		/// 確認ダイアログを表示
		/// </summary>
		/// <returns></returns>
		private IEnumerator BuyConfirmStep()
		{
			// The cover stays on for the whole attempt; each end path below clears it.
			coverObject_.SetActive(true);
			GameObject obj = Create(Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);

			MPayment.One mPayment = masterData_.mPayment.Get(selectPaymentID_);
			MUtility mUtility = masterData_.mUtility;
			// The price and name come from master data for the id chosen when BUY was handled.
			script.SetText(ConstText.Payment(mPayment.price, mPayment.name), 161);
			yield return script.Drive();

			SimpleDialog.Result result = script.result;
			if (SimpleDialog.Result.OK == result)
			{
				// 本課金を実行
				// 開発モードの場合は通信しない
				if (ConstData.appMode == ConstData.APP_MODE.DEVELOP)
				{
					yield return SetDialogText(ConstText.PaymentErrorDevelop());
					coverObject_.SetActive(false);
				}
				else
				{
					yield return TradeConnect();
				}
			}
			else
			{
				// キャンセル
				sound_.PlaySe(Sound.SeID.CANCEL);
				coverObject_.SetActive(false);
			}
			// The confirmation dialog is freed on every outcome, after TradeConnect has returned.
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		/// <summary>
		/// 仮課金通信
		/// </summary>
		/// <returns></returns>
		private IEnumerator TradeConnect()
		{
			// Mstar通信を実行
			SvrConnect connect = SvrConnect.ShopPaymentReserve(selectPaymentID_);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result)
			{
				// 成功
				jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				if (0 == result)
				{
					Util.Tr("SHOP BUY SUCCESSED");
					MPayment.One mPayment = masterData_.mPayment.Get(selectPaymentID_);
					// リクエスト
					yield return RequestPurchase(mPayment.payment_id.ToString());
				}
				else
				{
					Util.Tr("SHOP BUY ERROR");
					yield return SetDialogText(ConstText.ConnectError(result));
					coverObject_.SetActive(false);
				}
			}
			else
			{
				Util.Tr("SHOP BUY FAILED");
				yield return SetDialogText(ConstText.ConnectFailed());
				coverObject_.SetActive(false);
			}
		}

		/// <summary>
		/// 本課金をリクエスト
		/// </summary>
		/// <returns></returns>
		private IEnumerator RequestPurchase(string productID)
		{
			// リクエスト
			IAPManager.RequestPurchaseResult result = iapManager_.RequestPurchase(productID);
			if (IAPManager.RequestPurchaseResult.Succeeded == result)
			{
				Util.Tr("RequestPurchase SUCCEEDED : " + productID);
			}
			else
			{
				Util.Tr("RequestPurchase FAILED : " + productID);
				yield return SetDialogText(ConstText.PaymentError2((int)result));
				coverObject_.SetActive(false);
			}
		}

		/// <summary>
		/// 完了ダイアログを表示
		/// </summary>
		/// <returns></returns>
		private IEnumerator SucceedDialog()
		{
			// Runs from the onPurchased callback, so it reads the selectPaymentID_ fixed when BUY
			// was handled.
			sound_.PlaySe(Sound.SeName.GET_COIN);
			// 再表示準備
			MPayment.One mPayment = masterData_.mPayment.Get(selectPaymentID_);
			List<MPaymentOmake.One> mPaymentOmake = masterData_.mPaymentOmake.Get(selectPaymentID_);
			// The pack's dia value is credited through AddCoin and the money display refreshed
			// before the success dialog appears.
			userData_.AddCoin(mPayment.dia);
			MainField.Get().UpdateMoney();
			if (null != updateFunc)
			{
				updateFunc();
			}
			{
				GameObject obj = Create(Name.SimpleDialog);
				SimpleDialog script = obj.GetComponent<SimpleDialog>();
				subScenes_.Add(script);
				// The second argument is true when the pack has any bonus entries.
				script.SetText(ConstText.PaymentSucceed(mPayment.name, null != mPaymentOmake), 81);
				yield return script.Drive();
				// 再表示
				paymentScrollObj_.Resize(0);
				yield return GetListStep();
				paymentScrollObj_.Resize(paymentListItems_.Count);
				SubScene.ReleaseSubScene(script);
				subScenes_.Remove(script);
			}
			coverObject_.SetActive(false);
		}

		/// <summary>
		/// ダイアログを表示
		/// </summary>
		/// <param name="dialogText"></param>
		/// <param name="func"></param>
		/// <returns></returns>
		private IEnumerator SetDialogText(ConstText.DialogText dialogText, SimpleFunc func = null)
		{
			// Forwards the title and lines of a prepared text to the overload below.
			yield return SetDialogText(dialogText.title, dialogText.texts, func);
		}

		/// <summary>
		/// ダイアログを表示
		/// </summary>
		/// <param name="title"></param>
		/// <param name="texts"></param>
		/// <param name="func"></param>
		/// <returns></returns>
		private IEnumerator SetDialogText(string title, List<string> texts, SimpleFunc func = null)
		{
			// The dialog is listed in subScenes_ while open so a Release during it frees the
			// dialog too; func runs only after the dialog has closed.
			GameObject obj = Create(Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);

			script.SetText(title, texts, 17);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			if (null != func)
			{
				func();
			}
		}

		/// <summary>
		/// ローカルブラウザを開く
		/// </summary>
		/// <param name="url"></param>
		/// <param name="title"></param>
		/// <returns></returns>
		private IEnumerator WebViewStep(string url, string title)
		{
			// Follows the same open, drive, release pattern as the dialogs, using a notice dialog
			// that shows the given page with a title.
			GameObject obj = SubScene.Create(SubScene.Name.NoticeDialog);
			NoticeDialog script = obj.GetComponent<NoticeDialog>();
			subScenes_.Add(script);
			script.SetURL(url).SetTitle(title);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
