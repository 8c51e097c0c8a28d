using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// ランウェイロード（カード成長）画面
	/// The card is read from userData_.tempSelectCard when Drive starts, because CardGrowDeck
	/// stores it only after Create. Drive returns when the player backs out; the caller releases
	/// the scene.
	/// </summary>
	public class CardGrow : SubScene
	{
		enum GrowExec
		{
			NONE,
			RETURN,
			ADD_MONEY,
			ADD_DIA,
			SELECT,
		};

		/// <summary>
		/// 成長マスの状態。Each value is also the tag of the row's "pattern_state" spot.
		/// </summary>
		static class NodeState
		{
			public const int GROWN = 0;		// 解放済み
			public const int OPEN = 1;		// 解放可能
			public const int LOCKED = 2;	// 前提のマスが未解放
			public const int LIMIT = 3;		// 限界突破の枚数不足
		}

		// レイアウト（カード成長アーカイブ内）
		const string UIO_ROAD = "runwayroad_1.uio";
		const string UIO_ROAD_NODE = "runwayroad_2.uio";

		const string GROW_REASON = "ランウェイロードを進めました";
		const string DIALOG_TITLE = "ランウェイロード";
		// Row objects made for the list; the scroll object reuses them for every node.
		const int LIST_POOL = 7;

		MasterData masterData_;
		MaterialData materialData_;
		UserData userData_;
		Sound sound_;

		int selectCard_;
		HaveCard haveCard_;
		MCardGrow mCardGrow_;

		// 表示順に並べた成長マス
		List<MCardGrow.One> nodeList_ = new List<MCardGrow.One>();

		// UIO
		GameObject uioPrefab_;
		Sprite defaultSprite_;
		CanvasScaler uiCanvasScaler_;
		RectTransform roadLayer_;
		UIOZipArchive uio_cardGrow_archive_;
		UIOHelper uio_road_;
		List<UIOHelper> nodeListUIOs_ = new List<UIOHelper>();
		List<UIOButton> nodeListButtons_ = new List<UIOButton>();
		SavingScrollObject nodeScrollObj_;

		// 背景
		RectTransform bgRect_;
		List<Texture2D> bgTexture_ = new List<Texture2D>();

		// カード画像
		Texture cardImage_;
		bool isCardImageAfter_;

		GrowExec growExec_ = GrowExec.NONE;
		int selectGrowID_;
		SimpleDialog.Result dialogResult_;

		// サブシーン
		List<SubScene> subScenes_ = new List<SubScene>();

		void Awake()
		{
			// Without a booted Root none of the data singletons exist: boot it and stop here.
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			Transform cameraTf = transform.Find("Camera");

			// Every camera is pushed above the deepest existing one, so this screen draws over
			// the screen it was opened from.
			float depth = Util.LargestCameraDepth();
			Rect rect = Util.ScreenViewPort();

			Camera bgCamera = cameraTf.Find("BgCamera").GetComponent<Camera>();
			bgCamera.depth = bgCamera.depth+depth;
			bgCamera.rect = rect;

			Camera bgEffectCamera = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera.depth = bgEffectCamera.depth+depth;
			bgEffectCamera.rect = rect;

			Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
			uiCamera.depth = uiCamera.depth+depth;
			uiCamera.rect = rect;

			bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();

			Transform uiCanvas = transform.Find("UICanvas");
			uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
			roadLayer_ = uiCanvas.Find("RectMask/Main").GetComponent<RectTransform>();
		}

		public override void Release()
		{
			SubScene.ReleaseSubScene(subScenes_);
			ReleaseNodeList();
			ReleaseUIO();
			ReleaseCardImage();
		}

		public override IEnumerator Drive()
		{
			selectCard_ = userData_.tempSelectCard;
			if (!userData_.haveCard.ContainsKey(selectCard_)) {
				Util.Err("CardGrow: card_id = " + selectCard_ + " is not owned");
				yield break;
			}
			haveCard_ = userData_.haveCard[selectCard_];
			mCardGrow_ = MCardGrow.Create(selectCard_);

			// 系統順、同じ系統の中は成長ID順
			nodeList_ = mCardGrow_.dict.Values.OrderBy(s => s.line).ThenBy(s => s.grow_id).ToList();

			if (!LoadUIO()) {
				yield break;
			}

			yield return GrowStep();
		}

		bool LoadUIO()
		{
			uio_cardGrow_archive_ = UIOZipDataHolder.CreateCardGrow();
			if (uio_cardGrow_archive_ == null) {
				return false;
			}
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			var archive = uio_cardGrow_archive_.archive;
			var textures = uio_cardGrow_archive_.textures;

			// ランウェイロード本体
			uio_road_ = UIOHelper.LoadBinary(UIO_ROAD, archive[UIO_ROAD], uiCanvasScaler_, roadLayer_, uioPrefab_, false);
			uio_road_.Setup(textures);

			// 背景
			Texture2D bgTexture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_CardGrow)), FilterMode.Bilinear);
			RawImage bgImage = bgRect_.GetComponent<RawImage>();
			bgImage.texture = bgTexture;
			bgTexture_.Add(bgTexture);

			return true;
		}

		void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_road_);
			UIHelper.ReleaseTextures(bgTexture_);
		}

		IEnumerator GrowStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);

			InitGrow();

			// Buttons only set growExec_; one request is handled per frame and run to the end.
			// A tap made while a step runs is dropped by the reset to NONE below.
			while (true) {
				if (growExec_ != GrowExec.NONE) {
					if (growExec_ == GrowExec.RETURN) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (growExec_ == GrowExec.ADD_MONEY) {
						yield return TradeDialogStep();
					} else if (growExec_ == GrowExec.ADD_DIA) {
						yield return PaymentDialogStep();
					} else if (growExec_ == GrowExec.SELECT) {
						yield return SelectStep(mCardGrow_.Get(selectGrowID_));
					}

					growExec_ = GrowExec.NONE;
				}
				yield return null;
			}
		}

		void InitGrow()
		{
			UIOHelper uio = uio_road_;

			// 戻る・円追加・ダイヤ追加
			UIHelper.CreateUIOButton(uio, "btn_return", 0, 1).onClick.AddListener(() => { growExec_ = GrowExec.RETURN; });
			UIHelper.CreateUIOButton(uio, "bt_plus_01", 0, 1).onClick.AddListener(() => { growExec_ = GrowExec.ADD_MONEY; });
			UIHelper.CreateUIOButton(uio, "bt_plus_02", 0, 1).onClick.AddListener(() => { growExec_ = GrowExec.ADD_DIA; });

			UpdateStatus();
			CreateNodeList();

			growExec_ = GrowExec.NONE;
		}

		void UpdateMoney()
		{
			uio_road_.SetNumber("num_gamemoney", userData_.money);
			uio_road_.SetNumber("num_realmoney", userData_.coin);
		}

		void UpdateStatus()
		{
			UIOHelper uio = uio_road_;

			UpdateMoney();

			// ダンス宝石の所持数
			uio.SetNumber("num_biju_big", userData_.haveJewel.JewelNum(ConstData.JewelSize.LARGE));
			uio.SetNumber("num_biju_medium", userData_.haveJewel.JewelNum(ConstData.JewelSize.MEDIUM));
			uio.SetNumber("num_biju_small", userData_.haveJewel.JewelNum(ConstData.JewelSize.SMALL));

			// カード
			uio.SetText("txt_card_name", haveCard_.master.Name());
			uio.SetTexture("dummy_cardthum", CardImage());

			// 進行率 (integer percent, as on the deck screen; 0 for a card without grow rows)
			int rate = 0;
			if (0 < mCardGrow_.dict.Count) {
				rate = 100*haveCard_.grow_ids.Count/mCardGrow_.dict.Count;
			}
			uio.SetNumber("num_rate", rate);

			// 解放できるマスの数
			int growCount = haveCard_.GrowCount(mCardGrow_);
			uio.ChangeSpotTag("onoff_badge", growCount > 0);
			uio.SetNumber("num_badge", growCount, 99);

			uio.Update();
		}

		/// <summary>
		/// The picture follows the card's before/after choice; it is loaded again only when that
		/// choice changed, for example after the grow that makes the card exceed.
		/// </summary>
		Texture CardImage()
		{
			bool isAfter = haveCard_.exceed && haveCard_.imageChange;
			if (null != cardImage_ && isAfter == isCardImageAfter_) {
				return cardImage_;
			}
			ReleaseCardImage();
			isCardImageAfter_ = isAfter;
			cardImage_ = isAfter ? materialData_.GetCardImageSmallAfter(selectCard_) : materialData_.GetCardImageSmall(selectCard_);
			if (null == cardImage_) {
				return defaultSprite_.texture;
			}
			return cardImage_;
		}

		void ReleaseCardImage()
		{
			if (null == cardImage_) {
				return;
			}
			if (isCardImageAfter_) {
				materialData_.ReleaseCardImageSmallAfter(selectCard_);
			} else {
				materialData_.ReleaseCardImageSmall(selectCard_);
			}
			cardImage_ = null;
		}

		//-------------------------------------------------------------
		// 成長マスのリスト
		//-------------------------------------------------------------

		void CreateNodeList()
		{
			// The list is rebuilt after every grow; the scroll position is carried over.
			float position = (null == nodeScrollObj_) ? 1f : nodeScrollObj_.NormalizedPosition();
			ReleaseNodeList();

			UIO.UIOSpot spot_area = uio_road_.FindSpot("area_road");
			UIO.UIOSpot spot_01 = uio_road_.FindSpot("spot_road_01");
			UIO.UIOSpot spot_02 = uio_road_.FindSpot("spot_road_02");

			nodeScrollObj_ = new SavingScrollObject(roadLayer_, spot_area.m_width, spot_area.m_height);
			// UIO y points down and RectTransform y points up, hence the negation.
			nodeScrollObj_.Position(spot_area.m_x, -spot_area.m_y);

			// Spacing and padding are measured from the two sample rows of the layout.
			int spacing = spot_02.m_y - (spot_01.m_y + spot_01.m_height);
			int padding_left = spot_01.m_x - spot_area.m_x;
			int padding_top = spot_01.m_y - spot_area.m_y;
			nodeScrollObj_.Padding(padding_left, padding_left, padding_top, padding_top).Spacing(spacing);

			var archive = uio_cardGrow_archive_.archive;
			var textures = uio_cardGrow_archive_.textures;

			for (int i = 0; i < LIST_POOL; i++) {
				GameObject obj = new GameObject();
				RectTransform obj_rt = obj.AddComponent<RectTransform>();
				obj.name = (i+1).ToString();

				UIOHelper item_uio = UIOHelper.LoadBinary(UIO_ROAD_NODE, archive[UIO_ROAD_NODE], uiCanvasScaler_, obj_rt, uioPrefab_, false);
				item_uio.Setup(textures);
				item_uio.SetScrollPosition(720);
				UIOButton button = UIHelper.CreateUIOButton(item_uio, "btn_road", 0, 1);

				nodeScrollObj_.AddObject(obj, item_uio.m_width, item_uio.m_height, UpdateNodeListOne);
				nodeListUIOs_.Add(item_uio);
				nodeListButtons_.Add(button);
			}
			nodeScrollObj_.ObjectCommit(nodeList_.Count);
			nodeScrollObj_.NormalizedPosition(position);

			// 空表示
			uio_road_.ChangeSpotTag("pattern_display", 0 == nodeList_.Count);
			uio_road_.Update();
		}

		/// <summary>
		/// index is the pooled row object, count the position in nodeList_.
		/// </summary>
		void UpdateNodeListOne(int index, int count)
		{
			UIOHelper item_uio = nodeListUIOs_[index];
			MCardGrow.One one = nodeList_[count];
			int state = NodeStateOf(one);

			item_uio.ChangeSpotTag("pattern_line", 0 < one.line ? one.line - 1 : 0);
			item_uio.ChangeSpotTag("pattern_state", state);
			item_uio.SetText("txt_name", RewardText(one));

			// コスト：ダンス宝石 [S][M][L] と、宝石の代わりに払うダイヤ
			item_uio.SetNumber("num_biju_small", one.jewel[0]);
			item_uio.SetNumber("num_biju_medium", one.jewel[1]);
			item_uio.SetNumber("num_biju_large", one.jewel[2]);
			item_uio.SetNumber("num_cost", one.cost);
			item_uio.Update();

			// Rows are reused while scrolling, so the old row's listener is always removed. A
			// grown node gets none.
			int grow_id = one.grow_id;
			UIOButton button = nodeListButtons_[index];
			button.onClick.RemoveAllListeners();
			if (NodeState.GROWN != state) {
				button.onClick.AddListener(() => {
					selectGrowID_ = grow_id;
					growExec_ = GrowExec.SELECT;
				});
			}
		}

		void ReleaseNodeList()
		{
			UIOHelper.Release(nodeListUIOs_);
			nodeListButtons_.Clear();
			SavingScrollObject.Release(ref nodeScrollObj_);
		}

		int NodeStateOf(MCardGrow.One one)
		{
			if (haveCard_.grow_ids.Contains(one.grow_id)) {
				return NodeState.GROWN;
			}
			if (0 < one.parent && !haveCard_.grow_ids.Contains(one.parent)) {
				return NodeState.LOCKED;
			}
			if (haveCard_.count < one.limitover) {
				return NodeState.LIMIT;
			}
			return NodeState.OPEN;
		}

		/// <summary>
		/// A node gives one reward, the first positive field in the order HaveCard.Grow applies.
		/// </summary>
		string RewardText(MCardGrow.One one)
		{
			MUtility mUtility = masterData_.mUtility;
			if (0 < one.money) {
				return string.Format("{0}{1}", one.money, mUtility.money_unit_text);
			} else if (0 < one.dia) {
				return string.Format("{0}×{1}", mUtility.dia_unit_text, one.dia);
			} else if (0 < one.story) {
				MCharaStory.One story = masterData_.mCharaStory.Get(one.story);
				return null == story ? string.Empty : story.name;
			} else if (0 < one.voice) {
				MCharaVoice.One voice = masterData_.mCharaVoice.Get(one.voice);
				return null == voice ? string.Empty : voice.name;
			} else if (0 < one.recipe) {
				MFood.One food = masterData_.mFood.Get(one.recipe);
				return null == food ? string.Empty : food.Name() + "のレシピ";
			} else if (0 < one.exceed) {
				return "才能開花";
			}
			return string.Empty;
		}

		bool IsNeedJewel(MCardGrow.One one)
		{
			return 0 < one.jewel[0] || 0 < one.jewel[1] || 0 < one.jewel[2];
		}

		// Same check as HaveCard.Grow: every size must be in stock.
		bool IsEnoughJewel(MCardGrow.One one)
		{
			for (int i = 0; i < 3; i++) {
				if (userData_.haveJewel.JewelNum(i+1) < one.jewel[i]) {
					return false;
				}
			}
			return true;
		}

		//-------------------------------------------------------------
		// マス選択 → 確認 → 成長
		//-------------------------------------------------------------

		/// <summary>
		/// Jewels are used when the node asks for them and they are in stock; otherwise the
		/// node's cost is paid in dia. A node that asks for neither is opened for free.
		/// </summary>
		IEnumerator SelectStep(MCardGrow.One one)
		{
			if (null == one) {
				yield break;
			}
			int state = NodeStateOf(one);
			if (NodeState.GROWN == state) {
				yield break;
			}
			if (NodeState.LOCKED == state) {
				yield return DialogStep(new ConstText.DialogText(DIALOG_TITLE, "前のマスを解放すると", "選べるようになります。"), SimpleDialog.Pattern.GREEN_OK);
				yield break;
			} else if (NodeState.LIMIT == state) {
				yield return DialogStep(new ConstText.DialogText(DIALOG_TITLE, "このマスの解放には", string.Format("カードが{0}枚必要です。", one.limitover)), SimpleDialog.Pattern.GREEN_OK);
				yield break;
			}

			MUtility mUtility = masterData_.mUtility;
			bool isJewel;
			string costText;
			if (IsNeedJewel(one) && IsEnoughJewel(one)) {
				isJewel = true;
				costText = string.Format("{0} [S]×{1} [M]×{2} [L]×{3}を使用します", mUtility.jewel_unit_text, one.jewel[0], one.jewel[1], one.jewel[2]);
			} else if (0 < one.cost) {
				isJewel = false;
				if (userData_.coin < one.cost) {
					yield return DialogStep(ConstText.NotEnoughDia(), SimpleDialog.Pattern.GREEN_OK);
					yield break;
				}
				costText = string.Format("{0}を{1}個使用します", mUtility.dia_unit_text, one.cost);
			} else if (!IsNeedJewel(one)) {
				isJewel = true;
				costText = "無償で解放できます";
			} else {
				yield return DialogStep(new ConstText.DialogText(DIALOG_TITLE, string.Format("{0}が不足しています", mUtility.jewel_unit_text)), SimpleDialog.Pattern.GREEN_OK);
				yield break;
			}

			// 確認
			yield return DialogStep(new ConstText.DialogText(DIALOG_TITLE, string.Format("「{0}」を解放します。", RewardText(one)), costText, "よろしいですか？"), SimpleDialog.Pattern.GREEN_YES);
			if (SimpleDialog.Result.OK != dialogResult_) {
				yield break;
			}

			yield return CardGrowConnect(one, isJewel);
		}

		IEnumerator CardGrowConnect(MCardGrow.One one, bool isJewel)
		{
			Root root = Root.Get();
			root.LoadingStart(Loading.LoadingType.SHORT);

			// Growing is not repeatable, so the request is sent once.
			SvrConnect s = SvrConnect.CardGrow(selectCard_, one.grow_id, isJewel);
			yield return s.Connect(1);
			root.LoadingEnd();

			if (SvrConnect.Result.SUCCESSED == s.result) {
				JSON2Object res = s.GetResponceJson();
				int result = res.getInt("result");

				if (result == 0) {
					Util.Tr("CARD GROW SUCCESSED");

					// The server answers only with the result code, so the grow is applied
					// locally: HaveCard.Grow takes the jewels or dia and gives the reward.
					if (!haveCard_.Grow(one.grow_id, isJewel, one)) {
						Util.Err("CardGrow: local grow failed, grow_id = " + one.grow_id);
					}
					// A new card story shows as unread in the story menu.
					if (0 < one.story) {
						userData_.OpenCardStory(one.story);
					}
					// Exceed raises the skill level, so the skill factors are worked out again.
					if (0 < one.exceed) {
						userData_.ResetSkillFactor();
					}

					yield return GrowResultStep(one);
				} else {
					Util.Tr("CARD GROW ERROR");
					// Local jewels, dia and grow ids are left untouched.
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("CARD GROW FAILED");
				yield return ServerFlag.ConnectError(0);
			}
		}

		IEnumerator GrowResultStep(MCardGrow.One one)
		{
			sound_.PlaySe(Sound.SeName.CARD_GROW);

			UpdateStatus();
			CreateNodeList();

			// 獲得演出 (only for a node whose reward is known to the master data)
			if (string.Empty != RewardText(one)) {
				GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
				GetItemEffect script = obj.GetComponent<GetItemEffect>();
				subScenes_.Add(script);

				if (0 < one.money) {
					script.GetMoney(GROW_REASON, one.money);
				} else if (0 < one.dia) {
					script.GetDia(GROW_REASON, one.dia);
				} else if (0 < one.story) {
					script.GetCardStory(GROW_REASON, one.story);
				} else if (0 < one.voice) {
					script.GetVoice(GROW_REASON, one.voice);
				} else if (0 < one.recipe) {
					script.GetRecipe(GROW_REASON, one.recipe);
				} else {
					script.GetExceed(GROW_REASON, selectCard_);
				}

				yield return script.Drive();
				SubScene.ReleaseSubScene(script);
				subScenes_.Remove(script);
			}
			// The reward may have been money or dia.
			UpdateStatus();
		}

		//-------------------------------------------------------------
		// ダイアログ
		//-------------------------------------------------------------

		/// <summary>
		/// The button the player chose is kept in dialogResult_.
		/// </summary>
		IEnumerator DialogStep(ConstText.DialogText dialogText, int pattern)
		{
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);

			script.SetText(dialogText, pattern);
			yield return script.Drive();
			dialogResult_ = script.result;

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		IEnumerator TradeDialogStep()
		{
			GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
			TradeDialog script = obj.GetComponent<TradeDialog>();
			subScenes_.Add(script);

			// Money and dia are refreshed while the dialog is open.
			script.SetUpdateFunc(() => { UpdateMoney(); });

			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		IEnumerator PaymentDialogStep()
		{
			GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
			PaymentDialog script = obj.GetComponent<PaymentDialog>();
			subScenes_.Add(script);

			script.SetUpdateFunc(() => { UpdateMoney(); });

			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
