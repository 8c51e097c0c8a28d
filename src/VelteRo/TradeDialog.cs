/*
 * Runs a trade dialog as a sub-scene: Drive loads the shop layout from a zip archive, builds a
 * recycled scroll list of the trades in master data, then loops in MainStep until a close button
 * is pressed. Eight row layouts are built once and refilled by UpdateScrollOne whenever the scroll
 * object shows a different trade in a row. Button listeners only set mainExec_, and the per-frame
 * loop acts on it. A purchase runs a confirm dialog, checks the held coin count against the price,
 * calls the server and, on a zero result, updates user data and the optional update callback.
 */
using jp_co_norterix_data;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;


namespace VelteRo
{
	public class TradeDialog : SubScene
	{
		// Field //----------------------------------------//
		MasterData masterData_;
		UserData userData_;
		Sound sound_;

		CanvasScaler uiCanvasScaler_;
		RectTransform uioListRect_;
		GameObject uioPrefab_;
		Sprite defaultSprite_;

		UIOZipArchive uio_shop_archive_;
		UIOHelper uio_shop_;

		// アップデート処理の実体
		SimpleFunc updateFunc;

		// メインループの中身
		enum MainExec
		{
			NONE, CLOSE, BUY
		};

		/// <summary>
		/// Holds the dialogs currently open so that Release can free any still open if the dialog
		/// is torn down in the middle of a step.
		/// </summary>
		List<SubScene> subScenes_ = new List<SubScene>();

		SavingScrollObject tradeScrollObj_;
		Scrollbar tradeScrollBar_;
		List<int> tradeListIDs_ = new List<int>();
		List<UIOHelper> tradeListUIOs_ = new List<UIOHelper>();
		List<UIOButton> tradeListButtons_ = new List<UIOButton>();

		/// <summary>
		/// Written by button listeners and read once per frame by MainStep, which sets it back to
		/// NONE after handling it.
		/// </summary>
		MainExec mainExec_;
		// 購入するトレードＩＤ
		int selectTradeID_;
		// 仮に購入するトレードＩＤ
		int tempSelectTradeID_;
		// 購入する数
		int selectTradeNum_ = 1;


		void ReleaseSubScene()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}


		// Unityイベント //----------------------------------------//
		void Awake()
		{
			// ゲームの初期化が済んでいない場合はブートシーンへ
			if (!Root.IsRootBoot())
			{
				Root.RootBoot();
				// Returns before any field is set, so the rest of Awake runs only once the root
				// boot has completed.
				return;
			}

			masterData_ = MasterData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			// 操作対象のカメラを表示領域いっぱいに広げる
			Transform cameraTrans = transform.Find("Camera");
			Rect rect = Util.ScreenViewPort();
			float depth = Util.LargestCameraDepth();

			// Uiカメラ
			Camera uiCamera = cameraTrans.Find("UICamera").GetComponent<Camera>();
			uiCamera.rect = rect;
			// Adding the largest existing camera depth to this camera's own depth places it in
			// draw order relative to the cameras already present.
			uiCamera.depth += depth;

			RectTransform uiCanvasTrans = transform.Find("UICanvas").GetComponent<RectTransform>();
			uiCanvasScaler_ = uiCanvasTrans.GetComponent<CanvasScaler>();
			// フルスクリーンレクトマスクオブジェクト
			Transform rectMaskTrans = uiCanvasTrans.Find("RectMask");
			// UIO描画エリアオブジェクト
			uioListRect_ = rectMaskTrans.Find("UIO_List").GetComponent<RectTransform>();
		}


		//--------------------------------------------------//
		// ゲーム終了時の解放処理
		public override void Release()
		{
			ReleaseUIO();
			ReleaseScroll();
		}

		// アップデート処理をセットする
		public void SetUpdateFunc(SimpleFunc func)
		{
			updateFunc = func;
		}


		//--------------------------------------------------//
		public override IEnumerator Drive()
		{
			// If the shop archive cannot be created, Drive ends without building the list or
			// showing anything.
			if (!LoadUIO())
			{
				yield break;
			}
			CreateTradeList();

			yield return MainStep();
		}

		// UIOJSONファイルの読み込み
		bool LoadUIO()
		{
			uio_shop_archive_ = UIOZipDataHolder.CreateShop();
			if (uio_shop_archive_ == null)
			{
				return false;
			}

			var archive = uio_shop_archive_.archive;
			var textures = uio_shop_archive_.textures;

			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();
			string key = "shop_3.uio";
			uio_shop_ = UIOHelper.LoadBinary(key, archive[key], uiCanvasScaler_, uioListRect_, uioPrefab_, false);
			uio_shop_.Setup(textures);

			return true;
		}

		// UIOの解放処理
		void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_shop_);
			ReleaseSubScene();
		}


		//--------------------------------------------------//
		void CreateTradeList()
		{
			foreach (var one in masterData_.mTrade.GetList())
			{
				tradeListIDs_.Add(one.trade_id);
			}

			// スクロール配置情報の取得
			var scrollSpot = uio_shop_.FindSpot("scroll_area");
			var lt = uio_shop_.FindSpot("spot_present_1");
			var rt = uio_shop_.FindSpot("spot_present_2");
			tradeScrollObj_ = new SavingScrollObject(uioListRect_, scrollSpot.m_width, scrollSpot.m_height);
			// The y value is negated to turn the layout spot position into the list rect's
			// coordinate direction.
			tradeScrollObj_.Position(scrollSpot.m_x, -scrollSpot.m_y);
			tradeScrollObj_.NormalizedPosition(0.0f);
			// 縦の空白 右上座標の差分
			int spacing = rt.m_y - (lt.m_y + lt.m_height);
			tradeScrollObj_.Spacing(spacing);
			// パディングの取得
			// 横　左側
			int paddingLeft = lt.m_x - scrollSpot.m_x;
			// Right padding is the left inset plus 20, e.g. spot x 40 inside an area at x 30 gives
			// left 10 and right 30. Bottom padding reuses the top inset.
			int paddingRight = paddingLeft + 20;
			// 縦　上側
			int paddingTop = lt.m_y - scrollSpot.m_y;
			int paddingBottom = paddingTop;
			tradeScrollObj_.Padding(paddingLeft, paddingRight, paddingTop, paddingBottom);

			// スクロールバー配置情報
			var sp1 = uio_shop_.FindSpot("img00004");
			var sp2 = uio_shop_.FindSpot("img00005");
			var sp3 = uio_shop_.FindSpot("img00006");
			var sp4 = uio_shop_.FindSpot("img00007");
			var sp5 = uio_shop_.FindSpot("img00008");
			var sp6 = uio_shop_.FindSpot("img00009");
			var scrollBarArea = uio_shop_.FindSpot("scroll_bar_area");
			GameObject tradeScrollCtrlObj = UIOHelper.SetScrollBarAuto(uioListRect_, uio_shop_.m_uioScene, sp1, sp2, sp3, sp4, sp5, sp6, scrollBarArea, true);
			tradeScrollBar_ = tradeScrollCtrlObj.transform.Find("ScrollBar").GetComponent<Scrollbar>();

			// 配置情報だけの消灯設定をしたスクロールバー配置情報
			sp1.m_isEnable = false;
			sp2.m_isEnable = false;
			sp3.m_isEnable = false;
			sp4.m_isEnable = false;
			sp5.m_isEnable = false;
			sp6.m_isEnable = false;

			// アーカイブと作成に必要な情報
			var archive = uio_shop_archive_.archive;
			var textures = uio_shop_archive_.textures;
			string key = "shop_4.uio";

			// スクロールに渡すオブジェクトの作成
			for (int i = 0; i < 8; i++)
			{
				GameObject scrollOne = new GameObject();
				RectTransform one = scrollOne.AddComponent<RectTransform>();
				scrollOne.name = (i + 1).ToString();
				// UIOの作成
				var uio = UIOHelper.LoadBinary(key, archive[key], uiCanvasScaler_, one, uioPrefab_, false);
				uio.Setup(textures);
				uio.SetScrollPosition(720.0f);
				var btn = UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_buy", true));
				// スクロールにオブジェクト情報とオブジェクトを登録
				tradeScrollObj_.AddObject(scrollOne, uio.m_width, uio.m_height, UpdateScrollOne);

				tradeListButtons_.Add(btn);
				tradeListUIOs_.Add(uio);
			}
			tradeScrollObj_.ObjectCommit(tradeListIDs_.Count);
			tradeScrollObj_.SetScrollBar(tradeScrollBar_);
			tradeScrollObj_.NormalizedPosition(1.0f);
		}

		// Update時コールバック
		void UpdateScrollOne(int index, int count)
		{
			// index picks one of the eight row slots, count picks the position in tradeListIDs_,
			// e.g. slot 2 can show the tenth trade.
			var uio = tradeListUIOs_[index];
			var btn = tradeListButtons_[index];
			int tradeId = tradeListIDs_[count];
			var data = masterData_.mTrade.Get(tradeId);

			uio.SetNumber("num_coin", data.money);
			uio.SetNumber("num_price", data.price_dia);
			// The two pointer callbacks switch the btn_buy spot between tag 0 and tag 1.
			btn.SetPointerFunc(
				() => { uio.ChangeSpotTag("btn_buy", 0, 0, true); },
				() => { uio.ChangeSpotTag("btn_buy", 1, 0, true); });

			// Rows are reused for different trades, so old listeners must go; otherwise a click
			// would also set the trade ids this row showed before.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(() =>
			{
				// tradeId is captured per refill, so the listener carries the trade the row shows
				// now.
				tempSelectTradeID_ = tradeId;
				mainExec_ = MainExec.BUY;
			});
		}


		// リストの解放処理
		void ReleaseScroll()
		{
			SavingScrollObject.Release(ref tradeScrollObj_);
			// The row layouts are freed through the helper, but the buttons are only dropped from
			// the list.
			UIOHelper.Release(tradeListUIOs_);
			tradeListButtons_.Clear();
		}


		//--------------------------------------------------//
		// メインループ
		IEnumerator MainStep()
		{
			// ダイアログ出現のSE
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			InitMain();
			for (;;)
			{
				// Clicks are acted on once per frame. The reset to NONE after BuyConfirmStep
				// discards any close or buy click made while the confirm flow was running.
				if (mainExec_ != MainExec.NONE)
				{
					// ダイアログ終了
					if (mainExec_ == MainExec.CLOSE)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					// 購入確認へ
					if (mainExec_ == MainExec.BUY)
					{
						// The chosen id is copied here, so clicks during the confirm flow only
						// change tempSelectTradeID_ and not the trade being bought.
						selectTradeID_ = tempSelectTradeID_;
						yield return BuyConfirmStep();
					}
					mainExec_ = MainExec.NONE;
				}
				yield return null;
			}
		}

		// メインループの初期化
		void InitMain()
		{
			// ダイアログを閉じる
			UIOButton closeLeftBtn = UIHelper.CreateUIOButton(uio_shop_, "bt_leftclose", 0, 1, true);
			closeLeftBtn.onClick.AddListener(() =>
			{
				mainExec_ = MainExec.CLOSE;
			});
			UIOButton closeRightBtn = UIHelper.CreateUIOButton(uio_shop_, "bt_rightclose", 0, 1, true);
			closeRightBtn.onClick.AddListener(() =>
			{
				mainExec_ = MainExec.CLOSE;
			});
			uio_shop_.Update();

			// Reset after the listeners exist, so the loop starts with no pending action.
			mainExec_ = MainExec.NONE;
		}

		// 購入確認ダイアログを表示する
		IEnumerator BuyConfirmStep()
		{
			GameObject obj = SubScene.Create(Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			// Listed so that Release also frees this dialog if the trade dialog is torn down while
			// it is waiting.
			subScenes_.Add(script);

			var tradeInfo = masterData_.mTrade.Get(selectTradeID_);
			script.SetText(ConstText.Trade(tradeInfo.price_dia, tradeInfo.money), SimpleDialog.Pattern.PINK_YES);
			yield return script.Drive();
			if (script.result == SimpleDialog.Result.OK)
			{
				// 所持ダイヤモンド数が少ない場合は注釈する
				if (tradeInfo.price_dia <= userData_.coin)
				{
					// A price equal to the held coin count is enough, e.g. price 50 with 50 held
					// goes on to the server call.
					yield return TradeConnect();
				}
				else
				{
					yield return SetDialogText(ConstText.NotEnoughDia());
				}
			}
			else
			{
				sound_.PlaySe(Sound.SeID.CANCEL);
			}
			// Runs after any follow-up message dialog has closed.
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}


		//--------------------------------------------------//
		// TradeAPIを接続する
		IEnumerator TradeConnect()
		{
			// selectTradeNum_ stays 1 because nothing in this class changes it.
			SvrConnect connect = SvrConnect.ShopBuy(selectTradeID_, selectTradeNum_);
			yield return connect.Connect(1);
			if (connect.result == SvrConnect.Result.SUCCESSED)
			{
				var json = connect.GetResponceJson();
				int result = json.getInt("result");
				// Only a result of 0 counts as a purchase. Any other value is shown through
				// ConnectError.
				if (result == 0)
				{
					Util.Tr("SHOP BUY SUCCESSED");
					sound_.PlaySe(Sound.SeName.GET_COIN);

					// 購入処理
					var tradeInfo = masterData_.mTrade.Get(selectTradeID_);
					// Local totals change only after the server reports success, e.g. money 1000
					// and price 50 at count 1 add 1000 money and take 50 coin.
					userData_.AddMoney(tradeInfo.money * selectTradeNum_);
					userData_.SubCoin(tradeInfo.price_dia * selectTradeNum_);
					MainField mainField = MainField.Get();
					mainField.UpdateMoney();
					// 更新処理の呼び出し
					if (updateFunc != null)
					{
						updateFunc();
					}
					// mute adds AWAKE_MUTE to the dialog pattern, right after the GET_COIN sound
					// has played.
					yield return SetDialogText(ConstText.TradeSucceed(tradeInfo.money * selectTradeNum_, masterData_.mUtility.money_unit_text), true);
				}
				else
				{
					Util.Tr("SHOP BUY ERROR");
					yield return SetDialogText(ConstText.ConnectError(result));
				}
			}
			else
			{
				Util.Tr("SHOP BUY FAILED");
				yield return SetDialogText(ConstText.ConnectFailed());
			}
		}


		//--------------------------------------------------//
		// テキストダイアログを表示する
		IEnumerator SetDialogText(ConstText.DialogText dialogText, bool mute = false)
		{
			yield return SetDialogText(dialogText.title, dialogText.texts, mute);
		}

		// テキストダイアログを表示する
		IEnumerator SetDialogText(string title, List<string> texts, bool mute = false)
		{
			// Releases every sub-scene still listed, including the open confirm dialog, before the
			// message dialog is created.
			ReleaseSubScene();

			GameObject obj = SubScene.Create(Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);

			int pattern = SimpleDialog.Pattern.PINK_OK;
			if (mute)
			{
				// Pattern values are bit flags, so the mute flag is OR-ed onto PINK_OK.
				pattern |= SimpleDialog.Pattern.AWAKE_MUTE;
			}
			script.SetText(title, texts, pattern);
			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
