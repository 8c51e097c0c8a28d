/*
 * Runs a Unity sub-scene that shows the player's card decks as a swipeable row of three panels,
 * shows the money and jewel counts, and opens a card growth screen or the trade and payment
 * dialogs. Awake caches the data singletons and offsets the cameras. Drive loads the UIO layouts
 * and then runs MainStep. The UI callbacks only store a command in mainExec_, plus the clicked
 * slot in selectDeckSlot_. The MainStep coroutine reads that command once per frame and does the
 * work, so scrolling and dialogs run inside the coroutine and not inside the event handlers.
 * Release frees the layouts, the cached card textures and any open child sub-scenes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace VelteRo
{
	public class CardGrowDeck : SubScene
	{
		// キャッシュ
		private MasterData masterData_;
		private MaterialData materialData_;
		private UserData userData_;
		private Sound sound_;

		// UIOプレファブ
		private GameObject uioPrefab_;

		// カード画像デフォルト
		private Sprite defaultSprite_;

		// キャンバススケーラー
		private CanvasScaler uiCanvasScaler_;

		// カードメインレイヤー
		private RectTransform cardMainLayer_;

		/// <summary>
		/// UIO
		/// </summary>
		private UIOZipArchive uio_cardGrow_archive_;
		private UIOHelper uio_card_party_;
		GameObject deckListMaskObj_;
		/// <summary>
		/// Holds three deck panels. UpdateCardImage fills index 0 with the previous deck, 1 with
		/// the selected deck and 2 with the next deck, wrapping around.
		/// </summary>
		private List<UIOHelper> uio_card_party_card_ = new List<UIOHelper>();

		/// <summary>
		/// 背景
		/// </summary>
		private Camera bgCamera_;
		private Camera bgEffectCamera_;
		private RectTransform bgRect_;
		private Transform bgEffectTf_;
		/// <summary>
		/// Textures created in LoadUIO are added here, and ReleaseUIO frees them.
		/// </summary>
		private List<Texture2D> bgTexture_ = new List<Texture2D>();

		/// <summary>
		/// メインステップ
		/// </summary>
		private enum MainExec
		{
			NONE,
			RETURN,
			ADD_MONEY,
			ADD_DIA,
			MOVE_LEFT,
			MOVE_RIGHT,
			CARD_CLICK,
		}
		/// <summary>
		/// Holds one pending command. A later event overwrites an earlier one that has not been
		/// handled yet, and MainStep resets it to NONE after each handling.
		/// </summary>
		private MainExec mainExec_;
		private int selectDeckSlot_;
		UnityEngine.UI.Button linkButton_;

		// サブシーン
		List<SubScene> subScenes_ = new List<SubScene>();
		void ReleaseSubScenes(){ SubScene.ReleaseSubScene(subScenes_); }

		/// <summary>
		/// カードイメージ
		/// </summary>
		Dictionary<int,Texture> cardImages_ = new Dictionary<int, Texture>();
		/// <summary>
		/// Both caches are keyed by card_id and filled lazily. Each id is loaded once here and
		/// released once in ReleaseCardImage.
		/// </summary>
		Dictionary<int,Texture> cardAfterImages_ = new Dictionary<int, Texture>();

		public CardGrowDeck(){}

		void Awake()
		{
			// Without a booted root, this starts the boot and returns early, so none of the fields
			// below get set.
			if(!Root.IsRootBoot()){
				Root.RootBoot();
				return;
			}
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			Transform cameraTf = transform.Find("Camera");

			// Each camera keeps its own depth plus the value from Util.LargestCameraDepth, so the
			// three keep their order relative to each other. All three share one viewport rect.
			float depth = Util.LargestCameraDepth();
			Rect rect = Util.ScreenViewPort();

			bgCamera_ = cameraTf.Find("BgCamera").GetComponent<Camera>();
			bgCamera_.depth = bgCamera_.depth+depth;
			bgCamera_.rect = rect;

			bgEffectCamera_ = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera_.depth = bgEffectCamera_.depth+depth;
			bgEffectCamera_.rect = rect;

			Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
			uiCamera.depth = uiCamera.depth+depth;
			uiCamera.rect = rect;

			bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
			bgEffectTf_ = transform.Find("BgEffect");

			Transform uiCanvas = transform.Find("UICanvas");
			uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();

			Transform uiRectMask = uiCanvas.Find("RectMask");
			cardMainLayer_ = uiRectMask.Find("Main").GetComponent<RectTransform>();
		}

		public override void Release()
		{
			ReleaseUIO();
			ReleaseCardImage();
			ReleaseSubScenes();
		}

		public override IEnumerator Drive()
		{
			LoadUIO();

			yield return MainStep();
		}

		/// <summary>
		/// Returns false only when the archive cannot be created. In that case the layouts and the
		/// background stay unloaded.
		/// </summary>
		private bool LoadUIO()
		{
			// uio
			uio_cardGrow_archive_ = UIOZipDataHolder.CreateCardGrow();
			if(uio_cardGrow_archive_ == null){
				return false;
			}
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			var archive = uio_cardGrow_archive_.archive;
			var texture = uio_cardGrow_archive_.textures;

			// カードデッキ
			var uioBinary = "runwayroad_list_1.uio";
			uio_card_party_ = UIOHelper.LoadBinary(uioBinary, archive[uioBinary], uiCanvasScaler_, cardMainLayer_, uioPrefab_, false);
			uio_card_party_.Setup(texture);
			{
				// The "move_party" spot becomes a clipping mask, using RawImage and RectMask2D.
				// The three deck panels are loaded as its children and anchored and pivoted at the
				// top-left.
				deckListMaskObj_ = uio_card_party_.CreateSpotObject("move_party", true);
				deckListMaskObj_.name = "Mask";
				RawImage image = deckListMaskObj_.AddComponent<RawImage>();
				image.texture = Util.LoadWhiteSprite().texture;
				RectMask2D mask = deckListMaskObj_.AddComponent<RectMask2D>();
				RectTransform rect = deckListMaskObj_.GetComponent<RectTransform>();
				var sizeDelta = rect.sizeDelta;
				var uioBinary_2 = "runwayroad_list_2.uio";
				for (int i = 0; i < 3; i++) {
					UIOHelper uio = UIOHelper.LoadBinary(uioBinary_2, archive[uioBinary_2], uiCanvasScaler_, rect, uioPrefab_, false);
					uio.Setup(texture);
					uio.Anchor(0, 1, 0, 1).Pivot(0, 1);
					uio_card_party_card_.Add(uio);
				}
				// The size captured before the panels were loaded is applied again, so the mask
				// keeps the spot's size.
				rect.sizeDelta = sizeDelta;
			}

			// 背景
			Texture2D bgTexture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_CardGrow)), FilterMode.Bilinear);
			RawImage bg_image = bgRect_.GetComponent<RawImage>();
			bg_image.texture = bgTexture;
			bgTexture_.Add(bgTexture);

			return true;
		}

		/// <summary>
		/// Hides or shows both background cameras and their objects. CardGrowStep hides them while
		/// the growth screen runs.
		/// </summary>
		private void SetActiveBgEffect(bool isActive)
		{
			bgCamera_.gameObject.SetActive(isActive);
			bgEffectCamera_.gameObject.SetActive(isActive);
			bgRect_.gameObject.SetActive(isActive);
			bgEffectTf_.gameObject.SetActive(isActive);
		}

		private void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_card_party_);
			UIOHelper.Release(uio_card_party_card_);

			UIHelper.ReleaseTextures(bgTexture_);
		}

		private IEnumerator MainStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);

			InitMainStep();

			UIOHelper main_uio = uio_card_party_;
			var scroll_spot = "move_party";

			// Runs once per frame and leaves only on RETURN. Awaited steps pause this loop until
			// they finish.
			while (true) {
				// 入力処理したら、処理して次のスパンへ
				if (mainExec_ != MainExec.NONE) {

					if (mainExec_ == MainExec.RETURN) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (mainExec_ == MainExec.ADD_MONEY) {
						yield return TradeDialogStep();
					} else if (mainExec_ == MainExec.ADD_DIA) {
						yield return PaymentDialogStep();
					} else if (mainExec_ == MainExec.MOVE_LEFT) {
						// デッキが増えたらリスト数だけ
						if (1 < userData_.cardDeckMax) {
							sound_.PlaySe(Sound.SeID.LIST_MOVE);
							// Moves the index forward with wraparound. For example, with
							// cardDeckMax 3, index 2 becomes 0.
							userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx+1) % userData_.cardDeckMax;
							// スクロールの開始
							UpdateStatus();
							// The name and page indicator update first. Spot tag 1 plays the
							// forward scroll, and the panel positions are recomputed every frame
							// until the animation ends.
							main_uio.ChangeSpotTag(scroll_spot, 1);	// 進む
							// 到達したらスクロールをやめる
							while (!main_uio.IsFinishedAnimation(scroll_spot)) {
								UpdateScrollPosition();
								yield return null;
							}
							// スクロールの終了
							main_uio.ChangeSpotTag(scroll_spot, 0);
							main_uio.Update();
							UpdateScrollPosition();
							UpdateCardImage();
						}
					} else if (mainExec_ == MainExec.MOVE_RIGHT) {
						// デッキが増えたらリスト数だけ
						if (1 < userData_.cardDeckMax) {
							sound_.PlaySe(Sound.SeID.LIST_MOVE);
							// Adds max-1 instead of subtracting 1 so the left side never goes
							// negative. For example, index 0 with max 3 gives (0+2)%3 = 2.
							userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx+(userData_.cardDeckMax-1)) % userData_.cardDeckMax;
							UpdateStatus();
							main_uio.ChangeSpotTag(scroll_spot, 2);	// 戻る
							// 到達したらスクロールをやめる
							while (!main_uio.IsFinishedAnimation(scroll_spot)) {
								UpdateScrollPosition();
								yield return null;
							}
							// スクロールの終了
							main_uio.ChangeSpotTag(scroll_spot, 0);
							main_uio.Update();
							UpdateScrollPosition();
							UpdateCardImage();
						}
					} else if (mainExec_ == MainExec.CARD_CLICK) {
						List<int> cards = userData_.NowDeck().AllCards(false);
						// Only a slot holding a card id above 0 opens the growth screen. A click
						// on an empty slot does nothing.
						if (0<cards[selectDeckSlot_]) {
							yield return CardGrowStep();
							UpdateStatus();
							UpdateCardImage();
						}
					}

					// Any input that arrives while a scroll or dialog is awaited is also cleared
					// here, so it is discarded.
					mainExec_ = MainExec.NONE;
				}

				yield return null;
			}

		}

		private void InitMainStep()
		{
			UIOButton btnQuest = UIHelper.CreateUIOButton(uio_card_party_, "btn_return");
			btnQuest.onClick.AddListener(()=>{mainExec_=MainExec.RETURN;});

			UIOButton tradeAct = UIHelper.CreateUIOButton(uio_card_party_, "bt_plus_01");
			tradeAct.onClick.AddListener(()=>{mainExec_=MainExec.ADD_MONEY;});

			UIOButton btnCoin = UIHelper.CreateUIOButton(uio_card_party_, "bt_plus_02");
			btnCoin.onClick.AddListener(()=>{mainExec_=MainExec.ADD_DIA;});

			// A single SlideArea is shared by the list mask and all six card triggers. This lets a
			// drag that starts on a card still scroll the list.
			SlideArea slideArea = new SlideArea();
			EventTrigger trigger_list = deckListMaskObj_.AddComponent<EventTrigger>();
			SetListScroll(trigger_list, slideArea);
			// Click targets are created only on the centre panel, so only the selected deck's
			// cards can be clicked.
			UIOHelper uio = uio_card_party_card_[1];
			EventTrigger trigger1 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card1", true));
			SetCardEvent(trigger1, slideArea, UserData.CardDeck.DeskSlot.LEFT);
			EventTrigger trigger2 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card2", true));
			SetCardEvent(trigger2, slideArea, UserData.CardDeck.DeskSlot.CENTER);
			EventTrigger trigger3 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card3", true));
			SetCardEvent(trigger3, slideArea, UserData.CardDeck.DeskSlot.RIGHT);
			EventTrigger trigger4 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card4", true));
			SetCardEvent(trigger4, slideArea, UserData.CardDeck.DeskSlot.SUPPORT1);
			EventTrigger trigger5 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card5", true));
			SetCardEvent(trigger5, slideArea, UserData.CardDeck.DeskSlot.SUPPORT2);
			EventTrigger trigger6 = UIHelper.CreateEventTrigger(uio.CreateSpotObject("pattern_card6", true));
			SetCardEvent(trigger6, slideArea, UserData.CardDeck.DeskSlot.SUPPORT3);

			UpdateStatus();
			UpdateCardImage();
			UpdateScrollPosition();

			mainExec_ = MainExec.NONE;
		}

		/// <summary>
		/// PointerDown starts tracking. PointerUp and EndDrag clear it. Drag checks for a swipe,
		/// turns it into MOVE_LEFT or MOVE_RIGHT, and clears the tracking once a swipe is detected.
		/// </summary>
		private void SetListScroll(EventTrigger trigger, SlideArea slideArea)
		{
			EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry ();
			pointerDownEntry.eventID = EventTriggerType.PointerDown;
			pointerDownEntry.callback.AddListener ((eventData) =>
				{
					slideArea.TouchStart();
				});
			trigger.triggers.Add(pointerDownEntry);

			EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry ();
			pointerUpEntry.eventID = EventTriggerType.PointerUp;
			pointerUpEntry.callback.AddListener ((eventData) =>
				{
					slideArea.Reset();
				});
			trigger.triggers.Add(pointerUpEntry);

			EventTrigger.Entry endDragEntry = new EventTrigger.Entry ();
			endDragEntry.eventID = EventTriggerType.EndDrag;
			endDragEntry.callback.AddListener ((eventData) =>
				{
					slideArea.Reset();
				});
			trigger.triggers.Add(endDragEntry);

			EventTrigger.Entry dragEntry = new EventTrigger.Entry ();
			dragEntry.eventID = EventTriggerType.Drag;
			dragEntry.callback.AddListener ((eventData) =>
				{
					slideArea.TouchMove();
					if(slideArea.SlideLeft()){
						mainExec_ = MainExec.MOVE_LEFT;
						slideArea.Reset();
					}
					else if(slideArea.SlideRight()){
						mainExec_ = MainExec.MOVE_RIGHT;
						slideArea.Reset();
					}
				});
			trigger.triggers.Add(dragEntry);
		}

		/// <summary>
		/// Card triggers also get the scroll entries, so dragging over a card still swipes. Each
		/// click closure captures its own slot constant.
		/// </summary>
		private void SetCardEvent(EventTrigger trigger, SlideArea slideArea, int cardSlot)
		{
			SetListScroll(trigger, slideArea);

			EventTrigger.Entry clickEntry = new EventTrigger.Entry ();
			clickEntry.eventID = EventTriggerType.PointerClick;
			clickEntry.callback.AddListener ((eventData) =>
				{
					mainExec_ = MainExec.CARD_CLICK;
					selectDeckSlot_ = cardSlot;
				});
			trigger.triggers.Add(clickEntry);
		}

		private void UpdateStatus()
		{
			UIOHelper main_uio = uio_card_party_;

			var deck = userData_.NowDeck();
			main_uio.SetText("txt_party_name", deck.name);

			UpdateMoney();

			main_uio.SetNumber("num_biju_big", userData_.haveJewel.JewelNum(1, 3));
			main_uio.SetNumber("num_biju_medium", userData_.haveJewel.JewelNum(1, 2));
			main_uio.SetNumber("num_biju_small", userData_.haveJewel.JewelNum(1, 1));

			// ページ表記
			for (int i = 0; i < userData_.cardDeckMax; i++) {
				// Turns on the page spot that matches the selected deck. For example, index 0 with
				// {0:00} turns on "pattern_page_01" and turns off the others.
				main_uio.ChangeSpotTag(string.Format("pattern_page_{0:00}", i+1), i==userData_.selectCardDeckIdx);
			}

			// コマンド画像の整合
			main_uio.Update();
		}

		private void UpdateMoney()
		{
			UIOHelper main_uio = uio_card_party_;
			main_uio.SetNumber("num_gamemoney", userData_.money);
			main_uio.SetNumber("num_realmoney", userData_.coin);
		}
		private void UpdateCardImage()
		{
			var deskTo = UserData.Get().OpenEventDanceID();
			for (int i = 0; i < 3; i++) {
				// Panel i shows deck (sel+max-1+i)%max. For example, sel 0 and max 3 give decks 2,
				// 0 and 1. With max 1, all three panels show deck 0.
				int idx = (userData_.selectCardDeckIdx+(userData_.cardDeckMax-1)+i) % userData_.cardDeckMax;
				var deck = userData_.cardDecks[idx];
				var cards = deck.AllCards(true);
				UIOHelper uio = uio_card_party_card_[i];
				for (int s = 0; s < UserData.CardDeck.DeskSlot.MAX; s++) {
					int spotNo = s+1;
					int haveCardID = cards[s];
					int grownum = 0;
					Texture cardImage = null;
					// An empty slot keeps pattern 2, the default image, no badge and a rate of 0.
					// A filled slot switches to pattern 1.
					int patternID = 2;
					int num_rate = 0;
					if (0 < haveCardID) {
						HaveCard haveCard = userData_.haveCard[haveCardID];
						MCardGrow masterCardGrow = MCardGrow.Create(haveCard.card_id);

						grownum = haveCard.GrowCount(masterCardGrow);
						// Cards with imageChange use the after image, and the others use the
						// normal small image. Each is loaded into its cache on first use.
						if(haveCard.imageChange){
							if(!cardAfterImages_.ContainsKey(haveCard.card_id)){
								cardAfterImages_[haveCard.card_id] = materialData_.GetCardImageSmallAfter(haveCard.card_id);
							}
							cardImage = cardAfterImages_[haveCard.card_id];
						}else{
							if(!cardImages_.ContainsKey(haveCard.card_id)){
								cardImages_[haveCard.card_id] = materialData_.GetCardImageSmall(haveCard.card_id);
							}
							cardImage = cardImages_[haveCard.card_id];
						}
						patternID = 1;
						if(0 < masterCardGrow.dict.Count){
							// Integer percent of grow entries obtained. For example, 3 of 8 gives
							// 300/8 = 37. Growth data with no entries skips this division by zero
							// and leaves 0.
							num_rate = 100*haveCard.grow_ids.Count/masterCardGrow.dict.Count;
						}
					}
					// Falls back to the default sprite when the slot is empty or the loader
					// returned null.
					if(null==cardImage){
						cardImage = defaultSprite_.texture;
					}
					uio.ChangeSpotTag(string.Format("onoff_badge_{0:00}", spotNo), grownum > 0);
					uio.SetNumber(string.Format("num_badge_{0:00}", spotNo), grownum, 99);

					uio.ChangeSpotTag(string.Format("pattern_card{0}", spotNo), patternID);
					uio.SetTexture(string.Format("dummy_cardthum{0}", spotNo), cardImage);
					// 他ページでのランクUP率の表示
					uio.SetNumber(string.Format("num_rate_{0}", spotNo), num_rate);
				}
				uio.Update();
			}
		}

		// 位置調整
		private void UpdateScrollPosition()
		{
			// Each panel's x is its marker spot's x minus the mask's current anchored x, and its y
			// is fixed at -720. For example, spot x 100 with the mask at 30 gives 70. MainStep
			// calls this every frame during a scroll.
			RectTransform rect = deckListMaskObj_.GetComponent<RectTransform>();
			var pos = rect.anchoredPosition;
			UIO.UIOSpot posSpot1 = uio_card_party_.FindSpot("dbg_party1");
			UIO.UIOSpot posSpot2 = uio_card_party_.FindSpot("dbg_party2");
			UIO.UIOSpot posSpot3 = uio_card_party_.FindSpot("dbg_party3");
			uio_card_party_card_[0].Position(posSpot1.m_x-pos.x, -720);
			uio_card_party_card_[1].Position(posSpot2.m_x-pos.x, -720);
			uio_card_party_card_[2].Position(posSpot3.m_x-pos.x, -720);
		}

		/// <summary>
		/// Releases each cached id with a count of 1, matching the single load per id in
		/// UpdateCardImage, then empties both caches.
		/// </summary>
		private void ReleaseCardImage()
		{
			foreach (var item in cardImages_) {
				materialData_.ReleaseCardImageSmall(item.Key, 1);
			}
			cardImages_.Clear();
			foreach (var item in cardAfterImages_) {
				materialData_.ReleaseCardImageSmallAfter(item.Key, 1);
			}
			cardAfterImages_.Clear();
		}

		private IEnumerator CardGrowStep()
		{
			SetActiveBgEffect(false);
			GameObject obj = SubScene.Create(SubScene.Name.CardGrow);
			CardGrow script = obj.GetComponent<CardGrow>();
			subScenes_.Add(script);

			// tempSelectCard is set before Drive so the growth screen can read the chosen card.
			// Adding the scene to subScenes_ lets Release free it if this scene is torn down
			// mid-run.
			userData_.tempSelectCard = userData_.NowDeck().GetCard(selectDeckSlot_);
			yield return script.Drive ();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
			SetActiveBgEffect(true);
		}

		/// <summary>
		/// お金を増やすステップ
		/// </summary>
		/// <returns>The dialog step.</returns>
		private IEnumerator TradeDialogStep()
		{
			// TradeDialog
			GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
			TradeDialog script = obj.GetComponent<TradeDialog>();
			subScenes_.Add(script);

			// Refreshes only the money display while the dialog runs, so purchases show up at
			// once.
			script.SetUpdateFunc(()=>{
				UpdateMoney();
			});

			yield return script.Drive ();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		/// <summary>
		/// コインを増やすステップ
		/// </summary>
		/// <returns>The dialog step.</returns>
		private IEnumerator PaymentDialogStep()
		{
			// PaymentDialog
			GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
			PaymentDialog script = obj.GetComponent<PaymentDialog>();
			subScenes_.Add(script);

			// Same refresh hook as the trade dialog, keeping the coin count current during
			// payment.
			script.SetUpdateFunc(()=>{
				UpdateMoney();
			});

			yield return script.Drive ();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
