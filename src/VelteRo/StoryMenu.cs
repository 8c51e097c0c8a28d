using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// ストーリーメニュー
	/// Lists the characters, then a character's main stories (MStory) and card stories
	/// (MCharaStory), and plays the chosen one in the Story sub scene. DiarectCharaID and
	/// DiarectCharaCardID, called before Drive, open it straight on a character or on the card
	/// stories of one card; backing out of that list then closes the menu.
	/// </summary>
	public class StoryMenu : SubScene
	{
		enum MenuExec
		{
			NONE,
			RETURN,
			SELECT,
		};

		/// <summary>
		/// One row of the story list: the Story type (ConstData.StoryType.MAIN or CARD) and its id.
		/// </summary>
		class StoryItem
		{
			public StoryItem(int _type, int _id)
			{
				type = _type;
				id = _id;
			}
			public int type { get; private set; }
			public int id { get; private set; }
		}

		// レイアウト（ストーリーメニューアーカイブ内）
		const string UIO_MENU = "story_menu_1.uio";
		const string UIO_MENU_LIST = "story_menu_2.uio";

		const string MAIN_STORY_NAME = "メインストーリー";
		const string CARD_STORY_TITLE = "カードストーリー";

		// Row objects made for the list; the scroll object reuses them for every row.
		const int LIST_POOL = 7;

		MasterData masterData_;
		UserData userData_;
		Sound sound_;

		// 直接開くキャラ・カード（0 ならキャラ選択から）
		int directCharaID_;
		int directCardID_;
		int selectChara_;

		// リスト内容：キャラ選択ではキャラID、ストーリー選択ではストーリー
		bool isCharaList_;
		List<int> charaIDs_ = new List<int>();
		List<StoryItem> storyItems_ = new List<StoryItem>();
		int selectIndex_;

		// UIO
		GameObject uioPrefab_;
		CanvasScaler uiCanvasScaler_;
		RectTransform storyLayer_;
		UIOZipArchive uio_story_archive_;
		UIOHelper uio_story_menu_;
		List<UIOHelper> listUIOs_ = new List<UIOHelper>();
		List<UIOButton> listButtons_ = new List<UIOButton>();
		SavingScrollObject listScrollObj_;

		// 背景
		Camera bgCamera_;
		Camera bgEffectCamera_;
		RectTransform bgRect_;
		Transform bgEffectTf_;
		List<Texture2D> bgTexture_ = new List<Texture2D>();

		MenuExec menuExec_ = MenuExec.NONE;

		// サブシーン
		List<SubScene> subScenes_ = new List<SubScene>();

		void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		/// <summary>
		/// キャラを指定して開く。0 はキャラ選択から。
		/// </summary>
		public void DiarectCharaID(int chara_id)
		{
			directCharaID_ = chara_id;
			directCardID_ = 0;
		}

		/// <summary>
		/// カードを指定して開く。そのカードのランウェイロードで解放されるストーリーだけを並べる。
		/// </summary>
		public void DiarectCharaCardID(int chara_id, int card_id)
		{
			directCharaID_ = chara_id;
			directCardID_ = card_id;
		}

		void Awake()
		{
			// Without a booted Root none of the data singletons exist: boot it and stop here.
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}
			masterData_ = MasterData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			Transform cameraTf = transform.Find("Camera");

			// Every camera is pushed above the deepest existing one, so the menu draws over the
			// screen it was opened from.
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
			storyLayer_ = uiCanvas.Find("RectMask/UIO_Story").GetComponent<RectTransform>();
		}

		public override void Release()
		{
			ReleaseSubScenes();
			ReleaseList();
			ReleaseUIO();
		}

		public override IEnumerator Drive()
		{
			if (!LoadUIO()) {
				yield break;
			}

			if (0 < directCharaID_) {
				selectChara_ = directCharaID_;
				yield return StoryListStep();
			} else {
				yield return CharaListStep();
			}
		}

		public override void SetActive(bool isActive)
		{
			uiCanvasScaler_.gameObject.SetActive(isActive);
		}

		bool LoadUIO()
		{
			uio_story_archive_ = UIOZipDataHolder.CreateStoryMenu();
			if (uio_story_archive_ == null) {
				return false;
			}
			uioPrefab_ = UIOHelper.UIOPrefab();

			var archive = uio_story_archive_.archive;
			var textures = uio_story_archive_.textures;

			uio_story_menu_ = UIOHelper.LoadBinary(UIO_MENU, archive[UIO_MENU], uiCanvasScaler_, storyLayer_, uioPrefab_, false);
			uio_story_menu_.Setup(textures);

			// 背景
			Texture2D bgTexture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Story)), FilterMode.Bilinear);
			RawImage bgImage = bgRect_.GetComponent<RawImage>();
			bgImage.texture = bgTexture;
			bgTexture_.Add(bgTexture);

			return true;
		}

		void SetActiveBgEffect(bool isActive)
		{
			bgCamera_.gameObject.SetActive(isActive);
			bgEffectCamera_.gameObject.SetActive(isActive);
			bgRect_.gameObject.SetActive(isActive);
			bgEffectTf_.gameObject.SetActive(isActive);
		}

		void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_story_menu_);
			UIHelper.ReleaseTextures(bgTexture_);

			// The story menu archive is used by this screen only, so its textures go with it.
			UIOZipDataHolder.ReelaseStoryMenu();
			uio_story_archive_ = null;
		}

		//-------------------------------------------------------------
		// キャラ選択
		//-------------------------------------------------------------

		IEnumerator CharaListStep()
		{
			InitCharaList();

			while (true) {
				if (menuExec_ != MenuExec.NONE) {
					if (menuExec_ == MenuExec.RETURN) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (menuExec_ == MenuExec.SELECT) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						selectChara_ = charaIDs_[selectIndex_];
						yield return StoryListStep();
						// Read marks may have changed the unread counts.
						InitCharaList();
					}
					menuExec_ = MenuExec.NONE;
				}
				yield return null;
			}
		}

		void InitCharaList()
		{
			isCharaList_ = true;

			// Main stories that belong to no character come first, under their own row.
			charaIDs_.Clear();
			if (masterData_.mStory.dict.Values.Any(s => s.chara_id <= 0)) {
				charaIDs_.Add(0);
			}
			foreach (MChara.One chara in masterData_.mChara.GetTargetList()) {
				charaIDs_.Add(chara.chara_id);
			}

			InitMenu("ストーリー");
			CreateList(charaIDs_.Count);
		}

		string CharaName(int chara_id)
		{
			if (chara_id <= 0) {
				return MAIN_STORY_NAME;
			}
			MChara.One chara = masterData_.mChara.Get(chara_id);
			return null == chara ? string.Empty : chara.name;
		}

		//-------------------------------------------------------------
		// ストーリー選択
		//-------------------------------------------------------------

		IEnumerator StoryListStep()
		{
			InitStoryList();

			while (true) {
				if (menuExec_ != MenuExec.NONE) {
					if (menuExec_ == MenuExec.RETURN) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (menuExec_ == MenuExec.SELECT) {
						StoryItem item = storyItems_[selectIndex_];
						string lockText = LockText(item);
						if (string.Empty != lockText) {
							yield return DialogStep(new ConstText.DialogText("ストーリー未解放", lockText));
						} else {
							sound_.PlaySe(Sound.SeID.OK);
							yield return PlayStep(item);
							InitStoryList();
						}
					}
					menuExec_ = MenuExec.NONE;
				}
				yield return null;
			}
		}

		void InitStoryList()
		{
			isCharaList_ = false;
			storyItems_ = StoryItems(selectChara_, directCardID_);

			string title = CharaName(selectChara_);
			if (0 < directCardID_) {
				MCard.One card = masterData_.mCard.Get(directCardID_);
				title = null == card ? CARD_STORY_TITLE : card.Name();
			}
			InitMenu(title);
			CreateList(storyItems_.Count);
		}

		/// <summary>
		/// A card id gives only the stories that card's runway road opens, in grow order.
		/// Otherwise the character's main stories come first, by act and scene, then its card
		/// stories.
		/// </summary>
		List<StoryItem> StoryItems(int chara_id, int card_id)
		{
			List<StoryItem> items = new List<StoryItem>();
			if (0 < card_id) {
				var grows = MCardGrow.Create(card_id).dict.Values
					.Where(s => 0 < s.story)
					.OrderBy(s => s.grow_id);
				foreach (MCardGrow.One grow in grows) {
					if (!items.Any(s => s.id == grow.story)) {
						items.Add(new StoryItem(ConstData.StoryType.CARD, grow.story));
					}
				}
				return items;
			}

			var mains = masterData_.mStory.dict.Values
				.Where(s => (chara_id <= 0 ? s.chara_id <= 0 : s.chara_id == chara_id))
				.OrderBy(s => s.episode).ThenBy(s => s.chapter).ThenBy(s => s.story_id);
			foreach (MStory.One story in mains) {
				items.Add(new StoryItem(ConstData.StoryType.MAIN, story.story_id));
			}
			if (0 < chara_id) {
				var cards = masterData_.mCharaStory.dict.Values
					.Where(s => s.chara_id == chara_id)
					.OrderBy(s => s.chara_story_id);
				foreach (MCharaStory.One story in cards) {
					items.Add(new StoryItem(ConstData.StoryType.CARD, story.chara_story_id));
				}
			}
			return items;
		}

		/// <summary>
		/// Why a story cannot be read yet, or an empty string when it can. A main story needs its
		/// parent stories read (UserData.IsOpenedMainStory), the player level and the character
		/// level; a card story needs to have been opened on the runway road.
		/// </summary>
		string LockText(StoryItem item)
		{
			if (ConstData.StoryType.MAIN == item.type) {
				MStory.One story = masterData_.mStory.Get(item.id);
				if (null == story) {
					return string.Empty;
				}
				if (!userData_.IsOpenedMainStory(item.id)) {
					return "前のストーリーを読むと解放されます";
				}
				if (userData_.playerLv < story.player_lv) {
					return string.Format("プレイヤーLv{0}で解放されます", story.player_lv);
				}
				if (CharaLv(story.chara_id) < story.lv) {
					return string.Format("仲良し度{0}で解放されます", story.lv);
				}
				return string.Empty;
			}
			if (!userData_.IsHaveCharaStory(item.id)) {
				return "ランウェイロードで解放されます";
			}
			return string.Empty;
		}

		// A character without capture data counts as level 0.
		int CharaLv(int chara_id)
		{
			if (userData_.captureTarget.ContainsKey(chara_id)) {
				return userData_.captureTarget[chara_id].lv;
			}
			return 0;
		}

		bool IsRead(StoryItem item)
		{
			if (ConstData.StoryType.MAIN == item.type) {
				return userData_.IsReadStory(item.id);
			}
			return userData_.IsReadCardStory(item.id);
		}

		// 読めるけど未読の数
		int UnreadCount(int chara_id)
		{
			return StoryItems(chara_id, 0).Count(s => string.Empty == LockText(s) && !IsRead(s));
		}

		//-------------------------------------------------------------
		// リスト（キャラ・ストーリー共通）
		//-------------------------------------------------------------

		void InitMenu(string title)
		{
			UIOHelper uio = uio_story_menu_;
			uio.ReleaseSpotArea();

			// 戻るボタン
			UIOButton returnButton = UIHelper.CreateUIOButton(uio, "btn_return", 0, 1);
			returnButton.onClick.AddListener(() => { menuExec_ = MenuExec.RETURN; });

			uio.SetText("txt_title", title);
			uio.Update();

			menuExec_ = MenuExec.NONE;
		}

		void CreateList(int count)
		{
			ReleaseList();

			UIO.UIOSpot spot_area = uio_story_menu_.FindSpot("area_story");
			UIO.UIOSpot spot_01 = uio_story_menu_.FindSpot("spot_story_01");
			UIO.UIOSpot spot_02 = uio_story_menu_.FindSpot("spot_story_02");

			listScrollObj_ = new SavingScrollObject(storyLayer_, spot_area.m_width, spot_area.m_height);
			// UIO y points down and RectTransform y points up, hence the negation.
			listScrollObj_.Position(spot_area.m_x, -spot_area.m_y);
			listScrollObj_.NormalizedPosition(1);

			// Spacing and padding are measured from the two sample rows of the layout.
			int spacing = spot_02.m_y - (spot_01.m_y + spot_01.m_height);
			int padding_left = spot_01.m_x - spot_area.m_x;
			int padding_top = spot_01.m_y - spot_area.m_y;
			listScrollObj_.Padding(padding_left, padding_left, padding_top, padding_top).Spacing(spacing);

			var archive = uio_story_archive_.archive;
			var textures = uio_story_archive_.textures;

			for (int i = 0; i < LIST_POOL; i++) {
				GameObject obj = new GameObject();
				RectTransform obj_rt = obj.AddComponent<RectTransform>();
				obj.name = (i+1).ToString();

				UIOHelper item_uio = UIOHelper.LoadBinary(UIO_MENU_LIST, archive[UIO_MENU_LIST], uiCanvasScaler_, obj_rt, uioPrefab_, false);
				item_uio.Setup(textures);
				item_uio.SetScrollPosition(720);
				UIOButton button = UIHelper.CreateUIOButton(item_uio, "btn_story", 0, 1);

				listScrollObj_.AddObject(obj, item_uio.m_width, item_uio.m_height, UpdateListOne);
				listUIOs_.Add(item_uio);
				listButtons_.Add(button);
			}
			listScrollObj_.ObjectCommit(count);

			// 空表示
			uio_story_menu_.ChangeSpotTag("pattern_display", 0 == count);
			uio_story_menu_.Update();
		}

		/// <summary>
		/// index is the pooled row object, count the position in the shown list.
		/// </summary>
		void UpdateListOne(int index, int count)
		{
			UIOHelper item_uio = listUIOs_[index];
			UIOButton button = listButtons_[index];

			if (isCharaList_) {
				int chara_id = charaIDs_[count];
				int unread = UnreadCount(chara_id);
				item_uio.SetText("txt_name", CharaName(chara_id));
				item_uio.SetText("txt_title", string.Empty);
				item_uio.SetText("txt_conditi", string.Empty);
				item_uio.ChangeSpotTag("pattern_conditi", 0);
				item_uio.ChangeSpotTag("onoff_new", 0 < unread);
				item_uio.SetNumber("num_badge", unread, 99);
			} else {
				StoryItem item = storyItems_[count];
				string lockText = LockText(item);
				if (ConstData.StoryType.MAIN == item.type) {
					MStory.One story = masterData_.mStory.Get(item.id);
					item_uio.SetText("txt_name", string.Format("Act{0} Scene{1}", story.episode, story.chapter));
					item_uio.SetText("txt_title", story.chapter_title);
				} else {
					MCharaStory.One story = masterData_.mCharaStory.Get(item.id);
					item_uio.SetText("txt_name", null == story ? string.Empty : story.name);
					item_uio.SetText("txt_title", CARD_STORY_TITLE);
				}
				// A locked row shows why; tapping it explains the same in a dialog.
				item_uio.SetText("txt_conditi", lockText);
				item_uio.ChangeSpotTag("pattern_conditi", string.Empty == lockText ? 0 : 1);
				item_uio.ChangeSpotTag("onoff_new", string.Empty == lockText && !IsRead(item));
				item_uio.SetNumber("num_badge", 0, 99);
			}
			item_uio.Update();

			// Rows are reused while scrolling, so the old row's listener is always removed.
			int selectIndex = count;
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				selectIndex_ = selectIndex;
				menuExec_ = MenuExec.SELECT;
			});
		}

		void ReleaseList()
		{
			UIOHelper.Release(listUIOs_);
			listButtons_.Clear();
			SavingScrollObject.Release(ref listScrollObj_);
		}

		//-------------------------------------------------------------
		// ストーリー再生
		//-------------------------------------------------------------

		/// <summary>
		/// The menu is hidden while the story plays. The Story scene marks main stories read; a
		/// card story is marked read here, and a main story read for the first time gives its dia
		/// reward effect, as on the level-up screen.
		/// </summary>
		IEnumerator PlayStep(StoryItem item)
		{
			bool isRead = IsRead(item);

			uiCanvasScaler_.gameObject.SetActive(false);
			SetActiveBgEffect(false);

			GameObject obj = SubScene.Create(SubScene.Name.Story);
			Story script = obj.GetComponent<Story>();
			subScenes_.Add(script);

			script.SetStory(item.type, item.id);
			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			SetActiveBgEffect(true);
			uiCanvasScaler_.gameObject.SetActive(true);

			if (ConstData.StoryType.MAIN == item.type) {
				// Read only when the story played to the end and the server took the read (Story.Save).
				if (!isRead && userData_.IsReadStory(item.id)) {
					MStory.One story = masterData_.mStory.Get(item.id);
					if (0 < story.dia) {
						yield return DiaGetStep(story.dia);
						userData_.AddGiftCount(1);
					}
				}
			} else if (!isRead) {
				yield return ReadCardStoryStep(item.id);
			}
		}

		/// <summary>
		/// Marks a card story read on the server; only a result of 0 changes the local state.
		/// </summary>
		IEnumerator ReadCardStoryStep(int card_story_id)
		{
			SvrConnect connect = SvrConnect.ReadStory(ConstData.StoryType.CARD, card_story_id);
			yield return connect.Connect();

			if (SvrConnect.Result.SUCCESSED == connect.result) {
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");
				if (0 == result) {
					Util.Tr("READ CARD STORY SUCCESSED");
					userData_.ReadCardStory(card_story_id);
				} else {
					Util.Tr("READ CARD STORY ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("READ CARD STORY FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		IEnumerator DiaGetStep(int dia)
		{
			GameObject obj = SubScene.Create(SubScene.Name.GetItemEffect);
			GetItemEffect script = obj.GetComponent<GetItemEffect>();
			subScenes_.Add(script);

			script.GetStoryDia(dia);
			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		IEnumerator DialogStep(ConstText.DialogText dialogText)
		{
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);

			script.SetText(dialogText, SimpleDialog.Pattern.GREEN_OK);
			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
