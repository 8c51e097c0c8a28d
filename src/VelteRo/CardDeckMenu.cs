/*
 * Runs the card deck editing screen as a coroutine sub-scene. Awake sets up cameras and layers,
 * and Drive loads every UIO layout from one archive before entering MainStep, which acts on the
 * mainExec_ command that button and swipe callbacks write. Swipes cycle the selected deck while
 * three party views show the previous, current and next deck. Tapping a slot runs CardListStep,
 * whose own cardExec_ loop reports the chosen card through a callback. Decks are snapshotted on
 * entry: the return button restores the snapshot, and the decide button sends only the differences
 * to the server.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// Drive owns the whole screen until the return or decide button ends it. Release must run
	/// afterwards to free the UIO objects, the cached thumbnails and any nested sub-scenes still
	/// listed.
	/// </summary>
	public class CardDeckMenu : SubScene
	{
		MasterData masterData_;
		MaterialData materialData_;
		UserData userData_;
		Sound sound_;
		/// <summary>
		/// Character tab shown when UnitListStep opens the list. It starts at 1 in Awake, and
		/// ReleaseCardStep sets it to the tab that was open when the list closed.
		/// </summary>
		int lastSelectChara_;
		int selectCard_;
		GameObject uioPrefab_;
		Sprite defaultSprite_;
		CanvasScaler uiCanvasScaler_;
		RectTransform cardMainLayer_;
		RectTransform cardListLayer_;
		RectTransform cardSkillLayer_;
		RectTransform cardAutoLayer_;
		UIOZipArchive uio_cardDeck_archive_;
		UIOHelper uio_card_party_;
		/// <summary>
		/// Three copies of the party-card layout. UpdateCardImage fills index 0, 1 and 2 with the
		/// decks before, at and after the selected index, and only index 1, the centred view, gets
		/// tap targets.
		/// </summary>
		List<UIOHelper> uio_card_party_card_ = new List<UIOHelper>();
		UIOHelper uio_card_list_;
		UIOHelper uio_card_skill_;
		UIOHelper uio_card_auto_;
		/// <summary>
		/// Container made from the 'move_party' spot. It parents the three party views and carries
		/// the swipe trigger, and its anchoredPosition is read every frame while the slide
		/// animation plays.
		/// </summary>
		GameObject deckListMaskObj_;
		Camera bgCamera_;
		Camera bgEffectCamera_;
		RectTransform bgRect_;
		Transform bgEffectTf_;
		/// <summary>
		/// Textures created by LoadUIO, kept here so ReleaseUIO can free them.
		/// </summary>
		List<Texture2D> bgTexture_ = new List<Texture2D>();
		/// <summary>
		/// Nested sub-scenes that are currently running. Each is added before its Drive and removed
		/// after, so Release can free any that are still open when the menu is torn down.
		/// </summary>
		List<SubScene> subScenes_ = new List<SubScene>();

		/// <summary>
		/// Pending main-screen command. UI callbacks write it, and MainStep handles it on its next
		/// frame and then sets it back to NONE.
		/// </summary>
		MainExec mainExec_;
		/// <summary>
		/// Slot that was last tapped on the middle party view. ChangeCardStep reads it to choose
		/// the filter, and CardListStep passes it back through onCardSelect.
		/// </summary>
		int selectDeckSlot_;
		Button linkButton_;
		/// <summary>
		/// Deck name input field and its edit button. UpdateDeckNameInput destroys and rebuilds
		/// both for the deck that is current at the time of the call.
		/// </summary>
		GameObject inputObj_;
		GameObject inputButtonObj_;

		/// <summary>
		/// List entry added first when the slot may be emptied. Picking it stores card id 0, which
		/// every check in this class treats as an empty slot because they all test 0 &lt; card_id.
		/// </summary>
		const int REMOVE_CARD_ID = 0;

		/// <summary>
		/// One auto-pick candidate for AutoCard. Candidates are ranked by max_value descending,
		/// then skill_lv descending, then card_id ascending.
		/// </summary>
		class AutoCardOne
		{
			public AutoCardOne(int _card_id, float _max_value, int _skill_lv)
			{
				card_id = _card_id;
				max_value = _max_value;
				skill_lv = _skill_lv;
			}
			public int card_id { get; private set; }
			public float max_value { get; private set; }
			public int skill_lv { get; private set; }
		}

		/// <summary>
		/// Small card thumbnails, keyed by card id and loaded on first use from materialData_.
		/// cardAfterImages_ holds the variant used when a card's imageChange is true, and each map
		/// is freed with its matching release call.
		/// </summary>
		Dictionary<int, Texture> cardImages_ = new Dictionary<int, Texture>();
		Dictionary<int, Texture> cardAfterImages_ = new Dictionary<int, Texture>();
		/// <summary>
		/// Snapshot of every deck's name and slot card ids, taken by CreateBackup and indexed like
		/// userData_.cardDecks. SaveDeck compares the live decks against it, and RollbackDeck
		/// copies it back.
		/// </summary>
		List<string> deckNameBackup_ = new List<string>();
		List<List<int>> deckCardBackup_ = new List<List<int>>();

		/// <summary>
		/// Selected deck index at the time of the last snapshot. SaveDeck uses it to see whether
		/// only the selection changed.
		/// </summary>
		int deckSlotBackup_;


		// カード一覧用
		int selectChara_;
		/// <summary>
		/// Card id of the list item that was tapped last, set by the item button bound in
		/// UpdateCardListOne.
		/// </summary>
		int selectCardId_;
		SavingScrollObject cardScrollObj_;
		/// <summary>
		/// Card ids for the current tab, with the remove entry first when allowed and owned cards
		/// after it in haveCard enumeration order. Descending display reads this list from its end.
		/// </summary>
		List<int> cardListIDs_ = new List<int>();
		List<GameObject> cardListObjs_ = new List<GameObject>();
		List<UIOHelper> cardListUIOs_ = new List<UIOHelper>();
		/// <summary>
		/// Card id currently drawn in each pooled list item, kept parallel to cardListUIOs_. The
		/// value -1 means nothing is drawn yet, so the first bind always redraws.
		/// </summary>
		List<int> cardListUIOBoundIDs_ = new List<int>();
		GameObject cardListScrollBarObj_;
		Scrollbar cardListScrollBar_;
		CardOrder cardOrder_;
		CardExec cardExec_;
		CardCharaFilter cardCharaFilter_;
		bool isRemovableCard_;
		/// <summary>
		/// List scroll position kept between openings within UnitListStep. It is saved on
		/// DECIDE_CARD and reset to 0 when the tab or sort order changes and when UnitListStep
		/// starts.
		/// </summary>
		float cardScrollValue_;

		private void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		private void Awake()
		{
			// Without a booted root this only starts the boot and returns, leaving every field
			// unset.
			if (!Root.IsRootBoot())
			{
				Root.RootBoot();
				return;
			}

			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			// カード一覧用
			lastSelectChara_ = 1;

			// カード選択後遷移先用
			selectCard_ = userData_.tempSelectCard;


			// Cameras and layers are found by fixed child paths. If a path is renamed, Find
			// returns null and the following GetComponent throws.
			var camera_transform = transform.Find("Camera");

			// Every camera gets the same depth offset added, so the background, effect and UI
			// cameras keep their relative order while moving above the offset. All three share the
			// same viewport rect.
			var camera_depth_offset = Util.LargestCameraDepth();
			var camera_rect = Util.ScreenViewPort();

			bgCamera_ = camera_transform.Find("BgCamera").GetComponent<Camera>();
			bgCamera_.depth += camera_depth_offset;
			bgCamera_.rect = camera_rect;

			bgEffectCamera_ = camera_transform.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera_.depth += camera_depth_offset;
			bgEffectCamera_.rect = camera_rect;

			var ui_camera = camera_transform.Find("UICamera").GetComponent<Camera>();
			ui_camera.depth += camera_depth_offset;
			ui_camera.rect = camera_rect;

			bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
			bgEffectTf_ = transform.Find("BgEffect");

			var ui_canvas = transform.Find("UICanvas");
			uiCanvasScaler_ = ui_canvas.GetComponent<CanvasScaler>();

			var rectMask = ui_canvas.Find("RectMask");
			cardMainLayer_ = rectMask.Find("Main").GetComponent<RectTransform>();
			// カードスキル詳細
			cardSkillLayer_ = rectMask.Find("Skill").GetComponent<RectTransform>();
			// カードおまかせ
			cardAutoLayer_ = rectMask.Find("Auto").GetComponent<RectTransform>();
			// カードリスト面
			cardListLayer_ = rectMask.Find("Card").GetComponent<RectTransform>();
		}

		/// <summary>
		/// Frees the layouts and background textures first, then the cached thumbnails, then any
		/// nested sub-scenes.
		/// </summary>
		public override void Release()
		{
			ReleaseUIO();
			ReleaseCardImage();
			ReleaseSubScenes();
		}

		/// <summary>
		/// The sub-scene finishes when MainStep breaks, which happens only on RETURN or DECIDE.
		/// </summary>
		public override IEnumerator Drive()
		{
			LoadUIO();

			yield return MainStep();
		}

		/// <summary>
		/// Returns false only when the archive can't be created, and nothing is loaded in that
		/// case. Every layout below is built from that one archive and its shared texture set.
		/// </summary>
		bool LoadUIO()
		{
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			uio_cardDeck_archive_ = UIOZipDataHolder.CreateCardDetail();
			if (uio_cardDeck_archive_ == null) return false;

			var archive = uio_cardDeck_archive_.archive;
			var textures = uio_cardDeck_archive_.textures;

			var card_party_name = "card_party.uio";
			uio_card_party_ = UIOHelper.LoadBinary(card_party_name, archive[card_party_name], uiCanvasScaler_, cardMainLayer_, uioPrefab_);
			uio_card_party_.Setup(textures);
			// The 'move_party' spot becomes a RectMask2D container, so the three party views that
			// slide inside it are clipped to its area. The white RawImage gives the container a
			// graphic for the swipe EventTrigger added in InitMainStep.
			deckListMaskObj_ = uio_card_party_.CreateSpotObject("move_party", true);
			deckListMaskObj_.name = "Mask";
			var rawImage = deckListMaskObj_.AddComponent<RawImage>();
			rawImage.texture = Util.LoadWhiteSprite().texture;
			deckListMaskObj_.AddComponent<RectMask2D>();

			var deckListMaskRect = deckListMaskObj_.GetComponent<RectTransform>();
			var deckListMaskSizeDelta = deckListMaskRect.sizeDelta;

			var card_party_card_name = "card_party_card.uio";
			// Three views are loaded so a swipe can reveal the neighbouring deck on either side of
			// the centred one.
			for (int slot = 0; slot < 3; ++slot)
			{
				var uio = UIOHelper.LoadBinary(card_party_card_name, archive[card_party_card_name], uiCanvasScaler_, deckListMaskRect, uioPrefab_);
				uio.Setup(textures);
				// With a top-left anchor and pivot, the Position calls in UpdateScrollPosition
				// place each view by its top-left corner.
				uio.Anchor(0, 1, 0, 1).Pivot(0, 1);
				uio_card_party_card_.Add(uio);
			}
			deckListMaskRect.sizeDelta = deckListMaskSizeDelta;  // サイズが(100,100)に書き変わってしまうので保存したのをセット


			// カード一覧面
			var card_chara_card_1 = "chara_card_1.uio";
			uio_card_list_ = UIOHelper.LoadBinary(card_chara_card_1, archive[card_chara_card_1], uiCanvasScaler_, cardListLayer_, uioPrefab_);
			uio_card_list_.Setup(textures);
			// The list, skill and auto layouts start hidden. Each is shown only while its step
			// runs.
			uio_card_list_.SetActive(false);	

			// カードスキル詳細
			var card_skill_name = "card_skill.uio";
			uio_card_skill_ = UIOHelper.LoadBinary(card_skill_name, archive[card_skill_name], uiCanvasScaler_, cardSkillLayer_, uioPrefab_);
			uio_card_skill_.Setup(textures);
			uio_card_skill_.SetActive(false);	

			// カードおまかせ
			var card_auto_name = "card_party_auto.uio";
			uio_card_auto_ = UIOHelper.LoadBinary(card_auto_name, archive[card_auto_name], uiCanvasScaler_, cardAutoLayer_, uioPrefab_);
			uio_card_auto_.Setup(textures);
			uio_card_auto_.SetActive(false);	
			
			// The background image is read from a cached file. Its texture goes into bgTexture_ so
			// ReleaseUIO frees it.
			var tex = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Event)), FilterMode.Bilinear);
			var uio_bg_image = bgRect_.GetComponent<RawImage>();
			uio_bg_image.texture = tex;
			bgTexture_.Add(tex);


			return true;
		}

		private void SetActiveBgEffect(bool isActive)
		{
			bgCamera_.gameObject.SetActive(isActive);
			bgEffectCamera_.gameObject.SetActive(isActive);
			bgRect_.gameObject.SetActive(isActive);
			bgEffectTf_.gameObject.SetActive(isActive);
		}


		void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_card_party_);
			UIOHelper.Release(uio_card_party_card_);
			UIOHelper.Release(ref uio_card_list_);
			UIOHelper.Release(ref uio_card_skill_);
			UIOHelper.Release(ref uio_card_auto_);

			UIHelper.ReleaseTextures(bgTexture_);
		}

		/// <summary>
		/// Polls mainExec_ once per frame. Nested steps are awaited with yield return, so no other
		/// command is handled until they end, and the NONE reset that follows each branch drops any
		/// command set in the meantime.
		/// </summary>
		IEnumerator MainStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);

			InitMainStep();

			var main_uio = uio_card_party_;
			var scroll_spot = "move_party";

			while (true)
			{
				if (mainExec_ != MainExec.NONE)
				{
					if (mainExec_ == MainExec.RETURN)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						// Undoes every change made to userData_ decks and the selected index since
						// the last snapshot before the screen closes.
						RollbackDeck();
						break;
					}
					else if (mainExec_ == MainExec.ADD_MONEY)
					{
						yield return TradeDialogStep();
					}
					else if (mainExec_ == MainExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					else if (mainExec_ == MainExec.MOVE_LEFT)
					{
						// With a single deck a swipe does nothing.
						if (1 < userData_.cardDeckMax)
						{
							sound_.PlaySe(Sound.SeID.LIST_MOVE);
							
							// Wraps forward. For example, with cardDeckMax 3 and index 2, (2 + 1)
							// % 3 = 0.
							userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx + 1) % userData_.cardDeckMax;

							UpdateStatus();
							
							// Tag 1 plays the slide on 'move_party', and the views follow the
							// mask's moving position every frame. Tag 0 then snaps the mask back
							// and UpdateCardImage refills all three views, so the recentred middle
							// view shows the new deck.
							main_uio.ChangeSpotTag(scroll_spot, 1);
							while (!main_uio.IsFinishedAnimation(scroll_spot))
							{
								UpdateScrollPosition();
								yield return null;
							}
							main_uio.ChangeSpotTag(scroll_spot, 0);
							main_uio.Update();
							UpdateScrollPosition();

							UpdateCardImage();
							UpdateDeckNameInput();
						}
					}
					else if (mainExec_ == MainExec.MOVE_RIGHT)
					{
						if (1 < userData_.cardDeckMax)
						{
							sound_.PlaySe(Sound.SeID.LIST_MOVE);
							
							// Adding cardDeckMax - 1 instead of subtracting 1 keeps the value
							// non-negative before %. For example, with max 3 and index 0, (0 + 2)
							// % 3 = 2.
							userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx + ((int)userData_.cardDeckMax - 1)) % userData_.cardDeckMax;
							
							UpdateStatus();

							main_uio.ChangeSpotTag(scroll_spot, 2);
							while (!main_uio.IsFinishedAnimation(scroll_spot))
							{
								UpdateScrollPosition();
								yield return null;
							}
							main_uio.ChangeSpotTag(scroll_spot, 0);
							main_uio.Update();
							UpdateScrollPosition();
	
							UpdateCardImage();
							UpdateDeckNameInput();
						}
					}
					else if (mainExec_ == MainExec.CARD_CLICK)
					{
						yield return ChangeCardStep();
					}
					else if (mainExec_ == MainExec.SKILL)
					{
						yield return CardSkillDialog();
					}
					else if (mainExec_ == MainExec.AUTO)
					{
						yield return AutoStep();
					}
					else if (mainExec_ == MainExec.UNIT_LIST)
					{
						sound_.PlaySe(Sound.SeID.OPEN_SCENE);
						
						yield return UnitListStep();
					}
					else if (mainExec_ == MainExec.DECIDE)
					{
						sound_.PlaySe(Sound.SeID.OK);
						
						// The screen closes after SaveDeck whatever the server outcome. On an
						// error, ServerFlag.ConnectError is awaited inside SaveDeck first.
						yield return SaveDeck();
						break;
					}
					mainExec_ = MainExec.NONE;
				}

				yield return null;
			}
		}

		/// <summary>
		/// Binds the main buttons to commands, adds swipe and tap triggers, and draws the first
		/// state. CreateBackup runs last, so the snapshot holds the decks exactly as they were when
		/// the screen opened.
		/// </summary>
		void InitMainStep()
		{
			var btn_return = UIHelper.CreateUIOButton(uio_card_party_, "btn_return");
			btn_return.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.RETURN;
			});
			var btn_add_money = UIHelper.CreateUIOButton(uio_card_party_, "bt_plus_01");
			btn_add_money.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.ADD_MONEY;
			});
			var btn_add_dia = UIHelper.CreateUIOButton(uio_card_party_, "bt_plus_02");
			btn_add_dia.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.ADD_DIA;
			});
			UpdateDeckNameInput();
			var btn_skill = UIHelper.CreateUIOButton(uio_card_party_, "btn_skill");
			btn_skill.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.SKILL;
			});
			var btm_auto = UIHelper.CreateUIOButton(uio_card_party_, "btm_auto");
			btm_auto.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.AUTO;
			});
			var btn_unit = UIHelper.CreateUIOButton(uio_card_party_, "btn_unit");
			btn_unit.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.UNIT_LIST;
			});
			var btn_decision = UIHelper.CreateUIOButton(uio_card_party_, "btn_decision");
			btn_decision.onClick.AddListener(() => 
			{
				mainExec_ = MainExec.DECIDE;
			});

			// スライドエリア
			var slide_area = new SlideArea();
			var deck_list_trigger = deckListMaskObj_.AddComponent<EventTrigger>();
			SetListScroll(deck_list_trigger, slide_area);


			// Only the middle view, which shows the selected deck, gets tap targets. The spots
			// pattern_card1 to pattern_card6 map in order to LEFT, CENTER, RIGHT, SUPPORT1,
			// SUPPORT2 and SUPPORT3.
			var pattern_card1 = uio_card_party_card_[1].CreateSpotObject("pattern_card1", true);
			var card_trigger1 = UIHelper.CreateEventTrigger(pattern_card1);
			SetCardEvent(card_trigger1, slide_area, UserData.CardDeck.DeskSlot.LEFT);
			var pattern_card2 = uio_card_party_card_[1].CreateSpotObject("pattern_card2", true);
			var card_trigger2 = UIHelper.CreateEventTrigger(pattern_card2);
			SetCardEvent(card_trigger2, slide_area, UserData.CardDeck.DeskSlot.CENTER);
			var pattern_card3 = uio_card_party_card_[1].CreateSpotObject("pattern_card3", true);
			var card_trigger3 = UIHelper.CreateEventTrigger(pattern_card3);
			SetCardEvent(card_trigger3, slide_area, UserData.CardDeck.DeskSlot.RIGHT);
			var pattern_card4 = uio_card_party_card_[1].CreateSpotObject("pattern_card4", true);
			var card_trigger4 = UIHelper.CreateEventTrigger(pattern_card4);
			SetCardEvent(card_trigger4, slide_area, UserData.CardDeck.DeskSlot.SUPPORT1);
			var pattern_card5 = uio_card_party_card_[1].CreateSpotObject("pattern_card5", true);
			var card_trigger5 = UIHelper.CreateEventTrigger(pattern_card5);
			SetCardEvent(card_trigger5, slide_area, UserData.CardDeck.DeskSlot.SUPPORT2);
			var pattern_card6 = uio_card_party_card_[1].CreateSpotObject("pattern_card6", true);
			var card_trigger6 = UIHelper.CreateEventTrigger(pattern_card6);
			SetCardEvent(card_trigger6, slide_area, UserData.CardDeck.DeskSlot.SUPPORT3);

			UpdateStatus();
			UpdateCardImage();
			UpdateScrollPosition();

			mainExec_ = MainExec.NONE;

			CreateBackup();
		}

		/// <summary>
		/// Rebuilds the name field for NowDeck() as it is at call time, because the listeners
		/// capture that deck object. For that reason it runs again after every deck change.
		/// </summary>
		void UpdateDeckNameInput()
		{
			if (null != inputObj_)
			{
				Util.DestroyGameObject(inputObj_);
				inputObj_ = null;
			}
			if (null != inputButtonObj_)
			{
				Util.DestroyGameObject(inputButtonObj_);
				inputButtonObj_ = null;
			}

			var deck_name_mmsg = masterData_.mMessageType.GetDeckName();
			var select_deck = userData_.NowDeck();
			var txt_area_uio = uio_card_party_.FindSpot("win00000");
			var txt_party_name_uio = uio_card_party_.FindSpot("txt_party_name");
			var input_option = new UIHelper.InputFieldOption();
			// Places the input text at the name label's offset inside the window spot.
			input_option.text_x = txt_party_name_uio.m_x - txt_area_uio.m_x;
			input_option.text_y = txt_party_name_uio.m_y - txt_area_uio.m_y;
			inputObj_ = uio_card_party_.CreateSpotObject("win00000", false);

			var input = UIHelper.CreateInputField(inputObj_, txt_party_name_uio.m_height, 
				deck_name_mmsg.max_length, string.Format("{0}文字以内", deck_name_mmsg.max_length),
				input_option);
			inputObj_.SetActive(false);
			// An empty entry keeps the old name. Either way the label is restored and the field is
			// hidden.
			input.onEndEdit.AddListener((string deck_name) =>
			{
				if (string.Empty != deck_name)
				{
					select_deck.name = deck_name;
				}
				uio_card_party_.SetText("txt_party_name", select_deck.name);
				inputObj_.SetActive(false);
			});

			// The edit button hides the label while the field is open, so the name isn't drawn
			// twice.
			var ctl_btn_edit = UIHelper.CreateUIOButton(uio_card_party_, "ctl_btn_edit", 0, 1, false);
			inputButtonObj_ = ctl_btn_edit.gameObject;
			ctl_btn_edit.onClick.AddListener(() =>
			{
				sound_.PlaySe(Sound.SeID.BUTTON);
				inputObj_.SetActive(true);
				input.ActivateInputField();
				input.text = select_deck.name;
				uio_card_party_.SetText("txt_party_name", string.Empty);
				uio_card_party_.Update();
			});
		}

		/// <summary>
		/// PointerDown starts tracking, and PointerUp and EndDrag reset it. Each Drag step updates
		/// the slide and, once it crosses into a left or right slide, sets the move command and
		/// resets, so one drag yields at most one move until tracking restarts.
		/// </summary>
		void SetListScroll(EventTrigger trigger, SlideArea slideArea)
		{
			var entry1 = new EventTrigger.Entry();
			entry1.eventID = EventTriggerType.PointerDown;
			entry1.callback.AddListener((BaseEventData eventData) =>
			{
				slideArea.TouchStart();
			});
			trigger.triggers.Add(entry1);

			var entry2 = new EventTrigger.Entry();
			entry2.eventID = EventTriggerType.PointerUp;
			entry2.callback.AddListener((BaseEventData eventData) =>
			{
				slideArea.Reset();
			});
			trigger.triggers.Add(entry2);

			var entry3 = new EventTrigger.Entry();
			entry3.eventID = EventTriggerType.EndDrag;
			entry3.callback.AddListener((BaseEventData eventData) =>
			{
				slideArea.Reset();
			});
			trigger.triggers.Add(entry3);

			var entry4 = new EventTrigger.Entry();
			entry4.eventID = EventTriggerType.Drag;
			entry4.callback.AddListener((BaseEventData eventData) =>
			{
				slideArea.TouchMove();
				if (slideArea.SlideLeft())
				{
					mainExec_ = MainExec.MOVE_LEFT;
					slideArea.Reset();
				}
				else if (slideArea.SlideRight())
				{
					mainExec_ = MainExec.MOVE_RIGHT;
					slideArea.Reset();
				}
			});
			trigger.triggers.Add(entry4);
		}


		/// <summary>
		/// Adds a click on top of the swipe entries. cardSlot is captured separately for each
		/// trigger, so each spot reports its own slot.
		/// </summary>
		void SetCardEvent(EventTrigger trigger, SlideArea slideArea, int cardSlot)
		{
			SetListScroll(trigger, slideArea);

			var entry5 = new EventTrigger.Entry();
			entry5.eventID = EventTriggerType.PointerClick;
			entry5.callback.AddListener((BaseEventData eventData) =>
			{
				mainExec_ = MainExec.CARD_CLICK;
				selectDeckSlot_ = cardSlot;
			});
			trigger.triggers.Add(entry5);
		}

		/// <summary>
		/// The skill text comes from the center card's entry in haveCard. The center slot can't be
		/// emptied in ChangeCardStep.
		/// </summary>
		void UpdateStatus()
		{
			var uio = uio_card_party_;

			var userDeck = userData_.NowDeck();
			uio.SetText("txt_party_name", userDeck.name);
			UpdateMoney();

			var haveCard= userData_.haveCard[userDeck.center];
			uio.SetText("txt_skill2", haveCard.skillName);

			// One page indicator per deck, lit only for the selected one. For example, with 3
			// decks and index 1, pattern_page_02 is on and the other two are off.
			for(int i = 0; i < userData_.cardDeckMax; ++ i)
			{
				uio.ChangeSpotTag(
					string.Format("pattern_page_{0:00}", i + 1), i == (int)userData_.selectCardDeckIdx);
			}
			uio.Update();
		}

		/// <summary>
		/// Writes the currency to both the party and list layouts, so the values are current
		/// whichever is visible. It also serves as the refresh callback for the trade and payment
		/// dialogs.
		/// </summary>
		void UpdateMoney()
		{
			uio_card_party_.SetNumber("num_gamemoney", userData_.money);
			uio_card_party_.SetNumber("num_realmoney", userData_.coin);
			uio_card_party_.Update();

			uio_card_list_.SetNumber("num_gamemoney", userData_.money);
			uio_card_list_.SetNumber("num_realmoney", userData_.coin);
			uio_card_list_.Update();
		}
		

		/// <summary>
		/// View idx shows deck (selected + max - 1 + idx) % max. For example, with max 3 and
		/// selected 0, views 0, 1 and 2 show decks 2, 0 and 1. With a single deck all three views
		/// show deck 0.
		/// </summary>
		void UpdateCardImage()
		{
			int event_dance_id = UserData.Get().OpenEventDanceID();
			for (int idx = 0; idx < 3; ++ idx)
			{
				int index = ((int)userData_.selectCardDeckIdx + ((int)userData_.cardDeckMax - 1) + idx) % (int)userData_.cardDeckMax;
				var deck = userData_.cardDecks[index];
				var all_cards = deck.AllCards();
				var uio = uio_card_party_card_[idx];
				
				for (int i = 0; i < UserData.CardDeck.DeskSlot.MAX; ++ i)
				{
					var slot = i;
					var card_id = all_cards[slot];
					HaveCard haveCard = null;
					// Card id 0 marks an empty slot, so no haveCard lookup is made for it.
					if (0 < card_id)
						haveCard = userData_.haveCard[card_id];

					uio.ChangeSpotTag(string.Format("onoff_badge_{0:00}", slot + 1), 0);

					Texture image = null;
					if (haveCard != null) 
					{
						if (haveCard.imageChange == true) 
						{
							if (!cardAfterImages_.ContainsKey(haveCard.card_id))
							{
								cardAfterImages_[haveCard.card_id] = materialData_.GetCardImageSmallAfter(haveCard.card_id);
							}
							image = cardAfterImages_[haveCard.card_id];
						} 
						else 
						{
							if (!cardImages_.ContainsKey(haveCard.card_id))
							{
								cardImages_[haveCard.card_id] = materialData_.GetCardImageSmall(haveCard.card_id);
							}
							image = cardImages_[haveCard.card_id];
						}
					}

					// Falls back to the default sprite's texture for an empty slot or when no
					// image was returned.
					if (null == image)
					{
						image = defaultSprite_.texture;
					}

					// Pattern 2 draws a filled slot and pattern 1 an empty one.
					int pattern_num = 0;
					if (0 < card_id)
						pattern_num = 2;
					else
						pattern_num = 1;
					uio.ChangeSpotTag(string.Format("pattern_card{0}", slot + 1), pattern_num);

					uio.SetTexture(string.Format("dummy_cardthum{0}", slot + 1), image);

					// A bonus rate is looked up only when an event is open (id above 0). The spot
					// is shown only for a positive rate.
					int suicide_rate = 0;
					if ( null != haveCard && 0 < event_dance_id)
					{
						suicide_rate = masterData_.mEventBoostCard.GetBonusRate(event_dance_id, haveCard.card_id, haveCard.skillLv);
					}
					uio.ChangeSpotTag(string.Format("onoff_suicide_{0}", slot + 1), (suicide_rate > 0));
					uio.SetNumber(string.Format("num_suicide_{0:00}", slot + 1), suicide_rate);
				}	
				uio.Update();
			}
		}

		/// <summary>
		/// Each view sits at its spot's x minus the mask's current x, at a fixed y of -720. For
		/// example, a spot at x 300 with the mask shifted to 100 puts that view at 200, so the
		/// views follow the slide.
		/// </summary>
		void UpdateScrollPosition()
		{
			var mask_rect = deckListMaskObj_.GetComponent<RectTransform>();
			var pos = mask_rect.anchoredPosition;
			var spot1 = uio_card_party_.FindSpot("dbg_party1");
			var spot2 = uio_card_party_.FindSpot("dbg_party2");
			var spot3 = uio_card_party_.FindSpot("dbg_party3");
			uio_card_party_card_[0].Position(spot1.m_x - pos.x, -720);
			uio_card_party_card_[1].Position(spot2.m_x - pos.x, -720);
			uio_card_party_card_[2].Position(spot3.m_x - pos.x, -720);
		}

		void ReleaseCardImage()
		{
			foreach(var item in cardImages_)
			{
				materialData_.ReleaseCardImageSmall(item.Key);
			}	
			cardImages_.Clear();

			foreach(var item in cardAfterImages_)
			{
				materialData_.ReleaseCardImageSmallAfter(item.Key);
			}	
			cardAfterImages_.Clear();
		}

		/// <summary>
		/// Collects every card id used by any deck and then frees the small thumbnails for all
		/// other ids, so the party views keep theirs. Entries in cardAfterImages_ are left as they
		/// are.
		/// </summary>
		void ReleaseCardImageNoUseInDeck()
		{
			var card_id_list_useindeck = new HashSet<int>();
			foreach(var deck in userData_.cardDecks)
			{
				foreach(var card_id in deck.AllCards(false))
				{
					card_id_list_useindeck.Add(card_id);
				}
			}

			var release_card_id_list = new HashSet<int>();
			foreach(var item in cardImages_)
			{
				if (! card_id_list_useindeck.Contains(item.Key))
				{
					release_card_id_list.Add(item.Key);
				}
			}
			foreach(var card_id in release_card_id_list)
			{
				materialData_.ReleaseCardImageSmall(card_id);
				cardImages_.Remove(card_id);
			}
		}

		// カード選択処理 //
		IEnumerator ChangeCardStep()
		{
			sound_.PlaySe(Sound.SeID.BUTTON);

			// The pick is written straight into the live deck, and the views are redrawn. The
			// return button's rollback can still undo it.
			var onSelect = new OnCardSelect((slot, card_id) => 
			{
				userData_.NowDeck().SetCard(slot, card_id);
				UpdateStatus();
				UpdateCardImage();
			});
			var onCancel = new OnCardCancel(() => 
			{
			});

			// Main slots show only characters 1 to 3 and support slots only 4 to 6, as enforced by
			// IsChangableCharaTab. The center slot gets no remove entry.
			bool is_mainslot = UserData.CardDeck.DeskSlot.IsMain(selectDeckSlot_);
			bool is_remobable = true;
			CardCharaFilter filter = CardCharaFilter.NONE;
			if (is_mainslot)
			{
				// センターはセットしていないと機能しないので
				if (selectDeckSlot_ == UserData.CardDeck.DeskSlot.CENTER)
				{
					is_remobable = false;
				}

				// メインのみ
				filter = CardCharaFilter.MAIN_ONLY;
			}
			else
			{
				// サポートのみ
				filter = CardCharaFilter.SUPPORT_ONLY;
			}

			// The initial tab is the character of the card already in the slot. Otherwise it is
			// the first character of the group that no slot in that group uses. For example,
			// center chara 2, left chara 1 and right empty leaves [3], so tab 3 opens.
			int chara_id = is_mainslot ? 1 : 4;
			var select_deck = userData_.NowDeck();
			var select_card_id = select_deck.GetCard(selectDeckSlot_);
			if (0 < select_card_id)
			{
				// セットしているキャラから
				HaveCard haveCard = userData_.haveCard[select_card_id];
				chara_id = haveCard.chara_id;
			}
			else if (is_mainslot)
			{
				var main_card_ids = new int[] {select_deck.center, select_deck.left, select_deck.right};
				var chara_id_list = new List<int>();
				chara_id_list.Add(1);
				chara_id_list.Add(2);
				chara_id_list.Add(3);
				foreach(var card_id in main_card_ids)
				{
					if (0 < card_id)
					{
						HaveCard haveCard = userData_.haveCard[card_id];
						chara_id_list.Remove(haveCard.chara_id);
					}
				}
				if (0 < chara_id_list.Count)
				{
					// セットしていないメインキャラを初期表示
					chara_id = chara_id_list[0];
				}
				else
				{
					// 3キャラ使ってたら1
					chara_id = 1;
				}
			}
			else
			{
				var support_card_ids = new int[] {select_deck.support1, select_deck.support2, select_deck.support3};
				var chara_id_list = new List<int>();
				chara_id_list.Add(4);
				chara_id_list.Add(5);
				chara_id_list.Add(6);
				foreach(var card_id in support_card_ids)
				{
					if (0 < card_id)
					{
						HaveCard haveCard = userData_.haveCard[card_id];
						chara_id_list.Remove(haveCard.chara_id);
					}
				}
				if (0 < chara_id_list.Count)
				{
					// セットしていないサポートキャラを初期表示
					chara_id = chara_id_list[0];
				}
				else
				{
					// 3キャラ使ってたら4
					chara_id = 4;
				}
			}

			yield return CardListStep(is_remobable, filter, chara_id, onSelect, onCancel);
		}
	
		/// <summary>
		/// Lists the filled slots in the order center, left, right, support1, support2, support3,
		/// packed into the first rows, and hides the rest. For example, center plus support2 fills
		/// rows 1 and 2 and turns off rows 3 to 6.
		/// </summary>
		IEnumerator CardSkillDialog()
		{
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			
			var is_running = true;

			uio_card_skill_.SetActive(true);
			{
				var btn_close_left = UIHelper.CreateUIOButton(uio_card_skill_, "bt_leftclose");
				btn_close_left.onClick.RemoveAllListeners();
				btn_close_left.onClick.AddListener(() => 
				{
					is_running = false;
				});
			}
			{
				var btn_close_right = UIHelper.CreateUIOButton(uio_card_skill_, "bt_rightclose");
				btn_close_right.onClick.RemoveAllListeners();
				btn_close_right.onClick.AddListener(() => 
				{
					is_running = false;
				});
			}

			var deck = userData_.NowDeck();
			var slot_index = 0;
			for (int i = 0; i < 6; ++ i)
			{
				var j = i + 1;
				int card_id = 0;
				if (null != deck)
				{
					// 表示順番の変更
					if (i == 0)
					{
						card_id = deck.center;
					}
					else if (i == 1)
					{
						card_id = deck.left;
					}
					else if (i == 2)
					{
						card_id = deck.right;
					}
					else if (i == 3)
					{
						card_id = deck.support1;
					}
					else if (i == 4)
					{
						card_id = deck.support2;
					}
					else if (i == 5)
					{
						card_id = deck.support3;
					}
				}

				if (0 < card_id)
				{
					int k = slot_index + 1;
					var haveCard = userData_.haveCard[card_id];
					var masterCard = haveCard.master;
					uio_card_skill_.ChangeSpotTag(string.Format("onoff_skill_{0}", k), 1);
					uio_card_skill_.SetText(string.Format("txt_cardtitle_{0}", k), haveCard.skillName);
					uio_card_skill_.SetText(string.Format("txt_name_{0}", k), string.Empty);
					uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_onoff_{0}", k), 0);
					uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_{0}", k), 6);
					uio_card_skill_.SetText(string.Format("txt_skill_{0}", k), haveCard.skillFactorText);

					++ slot_index;
				}
			}
			while (slot_index < 6)
			{
				var k = slot_index + 1;
				uio_card_skill_.ChangeSpotTag(string.Format("onoff_skill_{0}", k), 0);
				uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_onoff_{0}", k), 0);
				uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_{0}", k), 6);

				++ slot_index;
			}

			// Waits until either close button clears is_running.
			while (is_running)
			{
				yield return null;
			}

			sound_.PlaySe(Sound.SeID.CANCEL);

			uio_card_skill_.SetActive(false);
			// Spot areas are released after hiding, so the buttons created for this opening are
			// discarded.
			uio_card_skill_.ReleaseSpotArea();
		}

		enum AutoExec
		{
			NONE,
			CLOSE,
		};

		/// <summary>
		/// Builds the list of auto-pick options, runs it until a close button or an option is
		/// pressed, and then destroys the local scroll objects. Pressing an option applies
		/// SetAutoDeck to the current deck and redraws the party views.
		/// </summary>
		IEnumerator AutoStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			var exec = AutoExec.NONE;

			uio_card_auto_.SetActive(true);
			{
				var btn_close_left = UIHelper.CreateUIOButton(uio_card_auto_, "bt_leftclose");
				btn_close_left.onClick.RemoveAllListeners();
				btn_close_left.onClick.AddListener(() => 
				{
					exec = AutoExec.CLOSE;
					sound_.PlaySe(Sound.SeID.CANCEL);
				});
			}
			{
				var btn_close_right = UIHelper.CreateUIOButton(uio_card_auto_, "bt_rightclose");
				btn_close_right.onClick.RemoveAllListeners();
				btn_close_right.onClick.AddListener(() => 
				{
					exec = AutoExec.CLOSE;
					sound_.PlaySe(Sound.SeID.CANCEL);
				});
			}

			int event_dance_id = userData_.OpenEventDanceID();
			var autoListIDs_ = new List<int>();
			var autoListObjs_ = new List<GameObject>();
			var autoListUIOs_ = new List<UIOHelper>();
			autoListIDs_.Clear();
			autoListObjs_.Clear();
			autoListUIOs_.Clear();
			// Options with is_exist false are always listed, and event_boost options only while an
			// event is open. Every other option is listed if at least one owned card's skill meets
			// its first set flag, checked in the same order AutoCard uses. An option with none of
			// these flags is never listed.
			foreach (var auto in masterData_.mCardAuto.GetList())
			{
				if (! auto.is_exist)
				{
					autoListIDs_.Add(auto.auto_id);
				}
				else if (auto.event_boost)
				{
					if (0 < event_dance_id)
					{
						autoListIDs_.Add(auto.auto_id);
					}
					continue;
				}
				else
				{
					foreach (var item in userData_.haveCard)
					{
						var card = item.Value;
						var skill = masterData_.mSkill.Get(card.master.skill_id, card.skillLv);
						if (auto.jewel_num)
						{
							if (0 < skill.jewel_num)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (auto.jewel_medium)
						{
							if (0.0f < skill.dance_jewel_m_rate)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (auto.jewel_large)
						{
							if (0.0f < skill.dance_jewel_l_rate)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (auto.quick_create)
						{
							if (0 < skill.quick_second ||0.0f < skill.quick_second_rate)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (auto.exp)
						{
							if (0 < skill.exp ||0.0f < skill.exp_rate)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (auto.money)
						{
							if (0 < skill.money ||0.0f < skill.money_rate)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
						else if (0 < auto.food_group)
						{
							if (auto.food_group == skill.food_group_id)
							{
								autoListIDs_.Add(auto.auto_id);
								break;
							}
							continue;
						}
					}
				}
			}
			var listarea = uio_card_auto_.FindSpot("area_scroll_2");
			var spot_card = uio_card_auto_.FindSpot("spot_content_1");
			var spot_card_next = uio_card_auto_.FindSpot("spot_content_2");
			GameObject autoListScrollBarObj_;
			Scrollbar autoistScrollBar_;
			// The list area and the first two content spots give the padding, and the vertical gap
			// between spot 1's bottom and spot 2's top gives the row spacing.
			var autoScrollObj_ = new SavingScrollObject(cardAutoLayer_, listarea.m_width, listarea.m_height);
			autoScrollObj_.Position(listarea.m_x, -listarea.m_y);
			autoScrollObj_.NormalizedPosition(1);
			int padding_x = spot_card.m_x - listarea.m_x;
			int padding_y = spot_card.m_y - listarea.m_y;
			int spacing_y = spot_card_next.m_y - (spot_card.m_y + spot_card.m_height);
			autoScrollObj_.Padding(padding_x, padding_x, padding_y + 2, padding_y + 2).Spacing(spacing_y);
			
			var scrollBar_area = uio_card_auto_.FindSpot("img00001");
			var btn_top = uio_card_auto_.FindSpot("img00004");
			var btn_bottom = uio_card_auto_.FindSpot("img00005");
			var btn_page_top = uio_card_auto_.FindSpot("img00015");
			var btn_page_bottom = uio_card_auto_.FindSpot("img00018");
			var scrollBar = uio_card_auto_.FindSpot("img00017");
			autoListScrollBarObj_ = UIOHelper.SetScrollBarAuto(cardAutoLayer_, uio_card_auto_.m_uioScene, scrollBar_area,
				btn_top, btn_bottom, btn_page_top, btn_page_bottom, scrollBar, true);
			autoistScrollBar_ = autoListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			// The layout's own scroll bar spots are turned off, because SetScrollBarAuto has built
			// a working scroll bar from them.
			scrollBar_area.m_isEnable = false;
			btn_top.m_isEnable = false;
			btn_bottom.m_isEnable = false;
			btn_page_top.m_isEnable = false;
			btn_page_bottom.m_isEnable = false;
			scrollBar.m_isEnable = false;
			var archive = uio_cardDeck_archive_.archive;
			var textures = uio_cardDeck_archive_.textures;
			string chara_card_name = string.Empty;
			SavingScrollItem.SavingScrollItemFunc func = null;

			chara_card_name = "card_party_auto_2.uio";
			string buttonSpot = "win00000";
			// Fills pooled row index with the option at data position count, and rebinds its
			// button to that option.
			func = (index, count) =>
			{
				var target = autoListObjs_[index];
				var uio = autoListUIOs_[index];
				var auto_id = autoListIDs_[count];
				var auto = masterData_.mCardAuto.Get(auto_id);
				uio.SetText("txt_desc_1", auto.text1);
				uio.SetText("txt_desc_2", auto.text2);
				var button = target.transform.Find(buttonSpot).GetComponent<UIOButton>();
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => 
				{
					sound_.PlaySe(Sound.SeID.BUTTON);
					SetAutoDeck(auto_id, event_dance_id);
					UpdateCardImage();
					exec = AutoExec.CLOSE;
				});
			};
			// Only eight row objects are made, while ObjectCommit below receives the full option
			// count.
			for (int j = 0; j < 8; j++)
			{	
				var listobject = new GameObject();
				var recttrans = listobject.AddComponent<RectTransform>();
				listobject.name = (j+1).ToString();
				var uio = UIOHelper.LoadBinary(chara_card_name, archive[chara_card_name], uiCanvasScaler_, recttrans, uioPrefab_);
				uio.Setup(textures);
				uio.SetScrollPosition(720f);
				var button = UIHelper.CreateUIOButton(uio, buttonSpot);
				autoScrollObj_.AddObject(listobject, uio.m_width, uio.m_height, func);
				autoListObjs_.Add(listobject);
				autoListUIOs_.Add(uio);
			}

			autoScrollObj_.SetScrollBar(autoistScrollBar_);

			autoScrollObj_.ObjectCommit(autoListIDs_.Count());

			// Only CLOSE ends the loop, and both the close buttons and the option buttons set it.
			while (true)
			{
				if (exec != AutoExec.NONE)
				{
					if (exec == AutoExec.CLOSE)
					{
						break;
					}

					exec = AutoExec.NONE;
				}

				yield return null;
			}

			uio_card_auto_.SetActive(false);
			uio_card_auto_.ReleaseSpotArea();
			SavingScrollObject.Release(ref autoScrollObj_);
			Util.DestroyGameObject(autoListScrollBarObj_);
			autoListScrollBarObj_ = null;
			autoistScrollBar_ = null;
		}


		/// <summary>
		/// おまかせ構成にして
		/// </summary>
		/// <param name="auto_id"></param>
		void SetAutoDeck(int auto_id, int event_dance_id)
		{
			// Slots that hold a card keep that card's character. An empty slot takes the first
			// group character not used by another slot, from 1 to 3 for main and 4 to 6 for
			// support, and AutoCard's pick for that character is stored. For example, main cards
			// chara 2, empty, chara 1 give the empty slot chara 3. When AutoCard returns 0 the
			// slot is left unchanged.
			var deck = userData_.NowDeck();

			var remaining_chara_ids = new List<int>();
			remaining_chara_ids.Add(1);
			remaining_chara_ids.Add(2);
			remaining_chara_ids.Add(3);

			var current_main_card_ids = deck.MainCards(false); // 指定がないなら空になっている
			for (int i = 0; i < current_main_card_ids.Count; ++ i)
			{
				var card_id = current_main_card_ids[i];
				if (0 < card_id)
				{
					var haveCard = userData_.haveCard[card_id];
					remaining_chara_ids.Remove(haveCard.chara_id);
				}
			}

			// センターから
			for (int i = 0; i < current_main_card_ids.Count; ++ i)
			{
				var card_id = current_main_card_ids[i];
				var card_chara_id = 0;
				if (0 < card_id) // 指定があれば指定を維持
				{
					var haveCard = userData_.haveCard[card_id];
					card_chara_id = haveCard.chara_id;
				}
				else // 指定がなければ残った中で最初に
				{
					card_chara_id = remaining_chara_ids[0];
					remaining_chara_ids.Remove(card_chara_id);
				}

				// Position i in the MainCards list is passed straight to SetCard as the slot,
				// while supports use SUPPORT1 + i.
				var auto_card_id = AutoCard(auto_id, card_chara_id, event_dance_id);
				if (0 < auto_card_id)
				{
					deck.SetCard(i, auto_card_id);
				}
			}

			// サポート
			remaining_chara_ids = new List<int>();
			remaining_chara_ids.Add(4);
			remaining_chara_ids.Add(5);
			remaining_chara_ids.Add(6);

			var current_support_card_ids = deck.SupportCards(); // 指定がないなら空になっている
			for (int i = 0; i < current_support_card_ids.Count; ++ i)
			{
				var card_id = current_support_card_ids[i];
				if (0 < card_id)
				{
					var haveCard = userData_.haveCard[card_id];
					remaining_chara_ids.Remove(haveCard.chara_id);
				}
			}

			for (int i = 0; i < current_support_card_ids.Count; ++ i)
			{
				var card_id = current_support_card_ids[i];
				var card_chara_id = 0;
				if (0 < card_id) // 指定があれば指定を維持
				{
					var haveCard = userData_.haveCard[card_id];
					card_chara_id = haveCard.chara_id;
				}
				else // 指定がなければ残った中で最初に
				{
					card_chara_id = remaining_chara_ids[0];
					remaining_chara_ids.Remove(card_chara_id);
				}

				var auto_card_id = AutoCard(auto_id, card_chara_id, event_dance_id);
				if (0 < auto_card_id)
				{
					deck.SetCard(UserData.CardDeck.DeskSlot.SUPPORT1 + i, auto_card_id);
				}
			}
		}
		// （キャラ指定した）おまかせロジック
		int AutoCard(int auto_id, int chara_id, int event_id)
		{
			// Looks only at owned cards of chara_id. Rate-based values go into ranking2values and
			// flat values into ranking4values, and any rate candidate beats every flat one.
			// event_boost ranks by bonus rate with skill level 0. Returns 0 when nothing
			// qualifies.
			var auto = masterData_.mCardAuto.Get(auto_id);

			var ranking2values = new List<AutoCardOne>();
			var ranking4values = new List<AutoCardOne>();
			foreach (var item in userData_.haveCard)
			{
				var haveCard = item.Value;
				if (haveCard.chara_id != chara_id)
				{
					continue;
				}
				var card_id = haveCard.card_id;

				if (auto.event_boost)
				{
					int rate = masterData_.mEventBoostCard.GetBonusRate(event_id, haveCard.card_id, haveCard.skillLv);
					if (0 < rate)
					{
						ranking4values.Add(new AutoCardOne(card_id, rate, 0));
					}
					continue;
				}
				
				var skill_lv = haveCard.skillLv;
				var skill = masterData_.mSkill.Get(haveCard.skillID, skill_lv);
				if (auto.jewel_num)
				{
					if (0 < skill.jewel_num)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.jewel_num, skill_lv));
					}
					continue;
				}
				if (auto.jewel_medium)
				{
					if (0.0f < skill.dance_jewel_m_rate)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.dance_jewel_m_rate, skill_lv));
					}
					continue;
				}
				if (auto.jewel_large)
				{
					if (0.0f < skill.dance_jewel_l_rate)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.dance_jewel_l_rate, skill_lv));
					}
					continue;
				}
				if (auto.quick_create)
				{
					if (0.0f < skill.quick_second_rate)
					{
						ranking2values.Add(new AutoCardOne(card_id, skill.quick_second_rate, skill_lv));
					}
					// Once any card has offered a rate, later cards skip their flat value, since
					// the rate list wins anyway.
					if (0 < ranking2values.Count)
					{
						continue;
					}
					if (0 < skill.quick_second)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.quick_second, skill_lv));
					}
					continue;
				}
				if (auto.exp)
				{
					if (0.0f < skill.exp_rate)
					{
						ranking2values.Add(new AutoCardOne(card_id, skill.exp_rate, skill_lv));
					}
					if (0 < ranking2values.Count)
					{
						continue;
					}
					if (0 < skill.exp)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.exp, skill_lv));
					}
					continue;
				}
				if (auto.money)
				{
					if (0.0f < skill.money_rate)
					{
						ranking2values.Add(new AutoCardOne(card_id, skill.money_rate, skill_lv));
					}
					if (0 < ranking2values.Count)
					{
						continue;
					}
					if (0 < skill.money)
					{
						ranking4values.Add(new AutoCardOne(card_id, skill.money, skill_lv));
					}
					continue;
				}
				if (0 < auto.food_group)
				{
					if (auto.food_group == skill.food_group_id)
					{
						if (0.0f < skill.exp_rate)
						{
							ranking2values.Add(new AutoCardOne(card_id, skill.exp_rate, skill_lv));
						}
						if (0.0f < skill.money_rate)
						{
							ranking2values.Add(new AutoCardOne(card_id, skill.money_rate, skill_lv));
						}
						if (0 < ranking2values.Count)
						{
							continue;
						}
						if (0 < skill.exp)
						{
							ranking4values.Add(new AutoCardOne(card_id, skill.exp, skill_lv));
						}
						if (0 < skill.money)
						{
							ranking4values.Add(new AutoCardOne(card_id, skill.money, skill_lv));
						}
					}
					continue;
				}
			}
			
			if (0 < ranking2values.Count)
			{
				// Negated keys sort in descending order. For example, rates 0.2 at lv3 id 10 and
				// 0.2 at lv5 id 12 give id 12, because the higher level wins the tie.
				var sorted = ranking2values.OrderBy(s => -s.max_value).ThenBy(s => -s.skill_lv).ThenBy(s => s.card_id).ToList();
				return sorted[0].card_id;
			}
			if (0 < ranking4values.Count)
			{
				var sorted = ranking4values.OrderBy(s => -s.max_value).ThenBy(s => -s.skill_lv).ThenBy(s => s.card_id).ToList();
				return sorted[0].card_id;
			}
			return 0;
		}

		/// <summary>
		/// Copies the selected index and every deck's name and cards with AllCards(false), the same
		/// form SaveDeck compares against.
		/// </summary>
		void CreateBackup()
		{
			deckSlotBackup_ = (int)userData_.selectCardDeckIdx;

			deckNameBackup_.Clear();
			deckCardBackup_.Clear();
			foreach(var deck in userData_.cardDecks)
			{
				var card_id_list = new List<int>();
				foreach(var card_id in deck.AllCards(false)) // ビット演算より簡単な方法を思いつかなかったので、論理フラグもOFFにして比較
				{
					card_id_list.Add(card_id);
				}
				deckNameBackup_.Add(deck.name);
				deckCardBackup_.Add(card_id_list);
			}
		}

		/// <summary>
		/// A deck counts as changed when its name or any slot card differs from the snapshot. All
		/// changed decks are sent in one UpdateDeck request, each tagged with its slot index. When
		/// no deck changed but the selected index did, only UpdateDeckSlot is sent, and when
		/// neither changed nothing is sent. A result of 0 refreshes the snapshot.
		/// </summary>
		IEnumerator SaveDeck()
		{
			var jsonArray = new JSON2Array();
			var slot = 0;
			foreach(var deck in userData_.cardDecks)
			{
				// Stops comparing if there are more decks than snapshot entries.
				if (deckNameBackup_.Count <= slot)
				{
					Debug.Log(string.Format("@@@@@ [ SaveDeck ] slot = {0}, deckNameBackup_.Count = {1}", slot, deckNameBackup_.Count));
					break;
				}
				
				bool diff = deckNameBackup_[slot] != deck.name;
				if (! diff)
				{
					var deck_card_list = deckCardBackup_[slot];
					var curr_card_list = deck.AllCards(false); // ビット演算より簡単な方法を思いつかなかったので、論理フラグもOFFにして比較
					var card_slot = 0;
					// Compares slot by slot against the snapshot in the same order, and the first
					// mismatch marks the deck as changed.
					foreach(var card_id in curr_card_list)
					{
						if (deck_card_list[card_slot ++] != card_id)
						{
							diff = true;
							break;
						}
					}
				}
				
				if (diff)
				{
					var json = new JSON2Object();
					json.putInt("slot", slot);
					json.putString("name", deck.name);
					json.putInt("center", deck.center);
					json.putInt("left", deck.left);
					json.putInt("right", deck.right);
					json.putInt("support1", deck.support1);
					json.putInt("support2", deck.support2);
					json.putInt("support3", deck.support3);
					jsonArray.putJSON2Object(json);
				}
				++ slot;
			}

			if (0 < jsonArray.size())
			{
				var connect = SvrConnect.UpdateDeck(jsonArray);
				yield return connect.Connect(3);
				if (connect.result == SvrConnect.Result.SUCCESSED)
				{
					var responceJson = connect.GetResponceJson();
					var result = responceJson.getInt("result");
					if (result == 0)
					{
						Util.Tr("UPDATE_DECK SUCCESSED");

						CreateBackup();
					}
					else
					{
						Util.Tr("UPDATE_DECK ERROR");

						yield return ServerFlag.ConnectError(result);
					}
				}
				else
				{
					Util.Tr("UPDATE_DECK FAILED");

					yield return ServerFlag.ConnectError(0);
				}
			}
			else if (deckSlotBackup_ != userData_.selectCardDeckIdx)
			{
				var connect = SvrConnect.UpdateDeckSlot();
				yield return connect.Connect(3);
				if (connect.result == SvrConnect.Result.SUCCESSED)
				{
					var responceJson = connect.GetResponceJson();
					var result = responceJson.getInt("result");
					if (result == 0)
					{
						Util.Tr("UPDATE_DECK SLOT SUCCESSED");

						CreateBackup();
					}
					else
					{
						Util.Tr("UPDATE_DECK SLOT ERROR");

						yield return ServerFlag.ConnectError(result);
					}
				}
				else
				{
					Util.Tr("UPDATE_DECK SLOT FAILED");

					yield return ServerFlag.ConnectError(0);
				}
			}
		}
	
		/// <summary>
		/// Restores the selected index and each deck's name and slot cards from the snapshot. Index
		/// i of the snapshot goes to deck i and slot j.
		/// </summary>
		void RollbackDeck()
		{
			userData_.selectCardDeckIdx = deckSlotBackup_;
			for (var i = 0; i < userData_.cardDecks.Count; ++ i)
			{
				var deck = userData_.cardDecks[i];
				deck.name = deckNameBackup_[i];
				var card_list = deckCardBackup_[i];
				for (var j = 0; j < card_list.Count; ++ j)
				{
					deck.SetCard(j, card_list[j]);
				}
			}
		}

		// カード詳細 //
		IEnumerator UnitListStep()
		{
			// Repeats the list and detail pair until the list is cancelled. The chosen id goes to
			// the detail sub-scene through userData_.tempSelectCard, and the next list opens on
			// the chosen card's character.
			var is_running = true;
			cardScrollValue_ = 0;
			int chara_id = lastSelectChara_;
			while (true)
			{
				int selected_card_id = -1;
				var onSelect = new OnCardSelect((slot, card_id) => 
				{
					selected_card_id = card_id;
					var haveCard = userData_.haveCard[selected_card_id];
					chara_id = haveCard.chara_id;
				});
				var onCancel = new OnCardCancel(() => 
				{
					is_running = false;
				});

				bool is_remobable = false;
				// No remove entry and no character filter are used here. The slot argument of the
				// callback is ignored.
				yield return CardListStep(is_remobable, CardCharaFilter.NONE, chara_id, onSelect, onCancel);

				if (! is_running)
				{
					break;
				}

				// The main layer is hidden and this object's 2D renderers are switched off while
				// the detail runs. After it ends, the currency labels are refreshed before the
				// main layer is shown again.
				cardMainLayer_.gameObject.SetActive(false);
				userData_.tempSelectCard = selected_card_id;

				var obj = SubScene.Create(SubScene.Name.CardDetail);
				var script = obj.GetComponent<CardDetail>();
				subScenes_.Add(script);

				Util.ControlRenderer2D(gameObject, false);
				yield return script.Drive();
				UpdateMoney();
				Util.ControlRenderer2D(gameObject, true);
				
				SubScene.ReleaseSubScene(script);
				subScenes_.Remove(script);

				cardMainLayer_.gameObject.SetActive(true);
			}
		}

		enum MainExec
		{
			NONE,
			RETURN,
			ADD_MONEY,
			ADD_DIA,
			MOVE_LEFT,
			MOVE_RIGHT,
			CARD_CLICK,
			SKILL,
			AUTO,
			UNIT_LIST,
			DECIDE
		}

		/// <summary>
		/// MAX is used only as the count for cycling the sort order.
		/// </summary>
		enum CardOrder
		{
			ASCENDING,
			DESCENDING,
			MAX
		}

		enum CardExec
		{
			NONE,
			BACK,
			DECIDE_CARD,
			ADD_MONEY,
			ADD_DIA
		}

		enum CardCharaFilter
		{
			NONE,
			MAIN_ONLY,
			SUPPORT_ONLY
		}

		delegate void OnCardSelect(int slot, int card_id);
		delegate void OnCardCancel();


		/// <summary>
		/// Both exits, cancel and card chosen, run ReleaseCardStep after their callback, so the
		/// party screen is always restored. The trade and payment dialogs keep the list open.
		/// </summary>
		IEnumerator CardListStep(bool is_removable, CardCharaFilter cardCharaFilter, int initial_chara_id, OnCardSelect onCardSelect, OnCardCancel onCardCancel)
		{
			cardExec_ = CardExec.NONE;
			cardOrder_ = CardOrder.ASCENDING;
			isRemovableCard_ = is_removable;
			cardCharaFilter_ = cardCharaFilter;
			InitCardStep(initial_chara_id);

			while (true)
			{
				if (cardExec_ != CardExec.NONE)
				{
					if (cardExec_ == CardExec.BACK)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						
						onCardCancel();
						break;
					}
					else if (cardExec_ == CardExec.DECIDE_CARD)
					{
						// Keeps the scroll position so the next list opening in UnitListStep
						// returns to the same place.
						cardScrollValue_ = cardScrollObj_.ScrollValue();
						onCardSelect(selectDeckSlot_, selectCardId_);
						break;
					}
					else if (cardExec_ == CardExec.ADD_MONEY)
					{
						yield return TradeDialogStep();
					}
					else if (cardExec_ == CardExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					
					cardExec_ = CardExec.NONE;
				}

				yield return null;
			}

			ReleaseCardStep();
		}

		void InitCardStep(int initial_chara_id)
		{
			// 選択キャラ
			selectChara_ = 0;
			// カード一覧UI
			uio_card_list_.SetActive(true);
			// Switches from the party layout to the list layout and clears the item pools, which
			// are rebuilt below.
			uio_card_party_.SetActive(false);
			cardListIDs_.Clear();
			cardListObjs_.Clear();
			cardListUIOs_.Clear();
			cardListUIOBoundIDs_.Clear();
			// キャラ初期
			uio_card_list_.ChangeSpotTag("pattern_cate", initial_chara_id - 1);
			
			// 戻る
			var btn_return = UIHelper.CreateUIOButton(uio_card_list_, "btn_return");
			btn_return.onClick.AddListener(() => 
			{
				cardExec_ = CardExec.BACK;
			});

			// 並び
			uio_card_list_.ChangeSpotTag("btn_order", (int)cardOrder_);
			if (cardOrder_ == CardOrder.ASCENDING)
			{
				uio_card_list_.ChangeSpotTag("btn_asc", 0);
			}
			else if (cardOrder_ == CardOrder.DESCENDING)
			{
				uio_card_list_.ChangeSpotTag("btn_desc", 0);
			}

			// The two pointer callbacks switch the current order's asc or desc graphic between
			// tags 0 and 1.
			var btn_card_order = UIHelper.CreateUIOButton(uio_card_list_.CreateSpotObject("btn_order", true));
			btn_card_order.SetPointerFunc(() => 
			{
				if (cardOrder_ == CardOrder.ASCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_asc", 0);
				}
				else if (cardOrder_ == CardOrder.DESCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_desc", 0);
				}
			}, () => 
			{
				if (cardOrder_ == CardOrder.ASCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_asc", 1);
				}
				else if (cardOrder_ == CardOrder.DESCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_desc", 1);
				}
			});
			btn_card_order.onClick.AddListener(() => 
			{
				sound_.PlaySe(Sound.SeID.TAB);
				// Cycles ascending, descending, ascending through % MAX, then scrolls back to the
				// top.
				cardOrder_ = (CardOrder)(((int)cardOrder_ + 1) % (int)CardOrder.MAX);
				uio_card_list_.ChangeSpotTag("btn_order", (int)cardOrder_);
				if(cardOrder_ == CardOrder.ASCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_asc", 0);
				}
				else if (cardOrder_ == CardOrder.DESCENDING)
				{
					uio_card_list_.ChangeSpotTag("btn_desc", 0);
				}
				cardScrollValue_ = 0;
				cardScrollObj_.ScrollValue(cardScrollValue_);
			});

			var btn_add_money = UIHelper.CreateUIOButton(uio_card_list_, "bt_plus_01");
			btn_add_money.onClick.AddListener(() => 
			{
				cardExec_ = CardExec.ADD_MONEY;
			});
			var btn_add_dia = UIHelper.CreateUIOButton(uio_card_list_, "bt_plus_02");
			btn_add_dia.onClick.AddListener(() => 
			{
				cardExec_ = CardExec.ADD_DIA;
			});

			// The six tabs map to characters 1 to 6. Taps on tabs outside the current filter are
			// ignored without a sound.
			var buttonNames = new string[] { "tub_01", "tub_02", "tub_03", "tub_04", "tub_05", "tub_06"};
			var charaIDs = new int[] {1, 2, 3, 4, 5, 6};
			for (int i = 0; i < buttonNames.Length; i++)
			{
				int chara_id = charaIDs[i];
				var btn_tub = UIHelper.CreateButton(uio_card_list_.CreateSpotObject(buttonNames[i], true));
				btn_tub.onClick.RemoveAllListeners();
				btn_tub.onClick.AddListener(() => 
				{
					if (IsChangableCharaTab(chara_id))
					{
						sound_.PlaySe(Sound.SeID.TAB);
						cardScrollValue_ = 0;
						UpdateCharaTab(chara_id);
					}
				});

			}

			// スクロールエリアを登録
			var listarea = uio_card_list_.FindSpot("scroll_area");
			var spot_card = uio_card_list_.FindSpot("spot_cardarea1");
			var spot_card_next = uio_card_list_.FindSpot("spot_cardarea2");
			cardScrollObj_ = new SavingScrollObject(cardListLayer_, listarea.m_width, listarea.m_height, false);
			cardScrollObj_.Position(listarea.m_x, -listarea.m_y);
			cardScrollObj_.NormalizedPosition(1);
			int padding_x = spot_card.m_x - listarea.m_x;
			int padding_y = spot_card.m_y - listarea.m_y;
			int spacing_y = spot_card_next.m_x - (spot_card.m_x + spot_card.m_width);
			cardScrollObj_.Padding(padding_x, padding_x, padding_y + 2, padding_y + 2).Spacing(spacing_y);

			var scrollBar_area = uio_card_list_.FindSpot("img00012");
			var btn_top = uio_card_list_.FindSpot("img00013");
			var btn_bottom = uio_card_list_.FindSpot("img00014");
			var btn_page_top = uio_card_list_.FindSpot("img00015");
			var btn_page_bottom = uio_card_list_.FindSpot("img00016");
			var scrollBar = uio_card_list_.FindSpot("img00017");
			cardListScrollBarObj_ = UIOHelper.SetScrollBarAuto(cardListLayer_, uio_card_list_.m_uioScene, scrollBar_area,
				btn_top, btn_bottom, btn_page_top, btn_page_bottom, scrollBar, false);
			cardListScrollBar_ = cardListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			scrollBar_area.m_isEnable = false;
			btn_top.m_isEnable = false;
			btn_bottom.m_isEnable = false;
			btn_page_top.m_isEnable = false;
			btn_page_bottom.m_isEnable = false;
			scrollBar.m_isEnable = false;

			var archive = uio_cardDeck_archive_.archive;
			var textures = uio_cardDeck_archive_.textures;
			string chara_card_name = string.Empty;
			string spotName = string.Empty;
			SavingScrollItem.SavingScrollItemFunc func = null;

			chara_card_name = "chara_card_2.uio";
			spotName = "pattern_card";
			func = UpdateCardListOne;
			// Eleven pooled items are created, each marked -1 so its first bind redraws.
			for (int j = 0; j < 11; j++)
			{	
				var listobject = new GameObject();
				var recttrans = listobject.AddComponent<RectTransform>();
				listobject.name = (j+1).ToString();
				var uio = UIOHelper.LoadBinary(chara_card_name, archive[chara_card_name], uiCanvasScaler_, recttrans, uioPrefab_);
				uio.Setup(textures);
				uio.SetScrollPosition(720f);
				var button = UIHelper.CreateUIOButton(uio.CreateSpotObject(spotName, true));
				cardScrollObj_.AddObject(listobject, uio.m_width, uio.m_height, func);
				cardListObjs_.Add(listobject);
				cardListUIOs_.Add(uio);
				cardListUIOBoundIDs_.Add(-1); // 無効な値	
			}
			
			cardScrollObj_.SetScrollBar(cardListScrollBar_);

			// selectChara_ was set to 0 above, so this call never hits UpdateCharaTab's same-tab
			// early return. isFirst makes it commit the pool rather than resize it.
			UpdateCharaTab(initial_chara_id, true);
			uio_card_list_.Update();
		}

		/// <summary>
		/// Frees the thumbnails that no deck uses, destroys the scroll list and swaps back to the
		/// party layout. It also re-shows the name edit button and records the open tab for the
		/// next UnitListStep.
		/// </summary>
		void ReleaseCardStep()
		{
			ReleaseCardImageNoUseInDeck();

			SavingScrollObject.Release(ref cardScrollObj_);
			cardScrollObj_ = null;
			Util.DestroyGameObject(cardListScrollBarObj_);
			cardListScrollBarObj_ = null;
			uio_card_list_.ReleaseSpotArea();
			uio_card_list_.SetActive(false);
			uio_card_party_.SetActive(true);

			if (null != inputObj_)
			{
				inputObj_.SetActive(false);
			}
			if (null != inputButtonObj_)
			{
				inputButtonObj_.SetActive(true);
			}
			lastSelectChara_ = selectChara_;
		}

		/// <summary>
		/// Choosing the tab that is already open does nothing. Tab tags are true for the tabs that
		/// are not selected, so chara 3 sets tub_03 false and the other five true.
		/// </summary>
		void UpdateCharaTab(int selectCharaTab, bool isFirst = false)
		{
			if (selectChara_ == selectCharaTab)
			{
				return;
			}

			selectChara_ = selectCharaTab;
			uio_card_list_.ChangeSpotTag("tub_01", ! (selectChara_ - 1 == 0));	
			uio_card_list_.ChangeSpotTag("tub_02", ! (selectChara_ - 1 == 1));	
			uio_card_list_.ChangeSpotTag("tub_03", ! (selectChara_ - 1 == 2));	
			uio_card_list_.ChangeSpotTag("tub_04", ! (selectChara_ - 1 == 3));	
			uio_card_list_.ChangeSpotTag("tub_05", ! (selectChara_ - 1 == 4));	
			uio_card_list_.ChangeSpotTag("tub_06", ! (selectChara_ - 1 == 5));	

			cardListIDs_.Clear();
			if (isRemovableCard_)
			{
				// カードを解除
				cardListIDs_.Add(REMOVE_CARD_ID);
			}

			foreach (var item in userData_.haveCard)
			{
				var haveCard = item.Value;
				var chara_id = haveCard.master.chara_id;
				if (chara_id == selectChara_)
				{
					cardListIDs_.Add(haveCard.master.card_id);
				}
			}

			if (isFirst)
			{
				// The first fill commits the item count, and later tab changes resize it. Both
				// then restore cardScrollValue_.
				cardScrollObj_.ObjectCommit(cardListIDs_.Count());
			}
			else
			{
				cardScrollObj_.Resize(cardListIDs_.Count());
			}
			cardScrollObj_.ScrollValue(cardScrollValue_);
		}


		/// <summary>
		/// Maps data position count to a card id by sort order. For example, with 5 ids in
		/// descending order, count 0 reads index 4. When this item already shows that id, the item
		/// is left as it is, including the listener bound earlier for the same id.
		/// </summary>
		void UpdateCardListOne(int index, int count)
		{
			var target = cardListObjs_[index];
			var uio = cardListUIOs_[index];
			int card_id = 0;
			if (cardOrder_ == CardOrder.ASCENDING)
			{
				card_id = cardListIDs_[count];
			}
			else if (cardOrder_ == CardOrder.DESCENDING)
			{
				card_id = cardListIDs_[cardListIDs_.Count - 1 - count];
			}

			if (cardListUIOBoundIDs_[index] == card_id)
			{
				// 最後と同じカード、変更なし
				return;
			}
			// 変更あり
			cardListUIOBoundIDs_[index] = card_id;
			
			HaveCard haveCard = null;
			if (0 < card_id)
			{
				haveCard = userData_.haveCard[card_id];
			}
			
			int sabage_count = 0;
			if (haveCard != null)
			{
				var grow = MCardGrow.Create(haveCard.card_id);
				sabage_count = haveCard.GrowCount(grow);
			}

			// The badge shows only for a positive GrowCount, and the number spot receives 99 as
			// its third argument.
			uio.ChangeSpotTag("onoff_badge", (sabage_count > 0));
			uio.SetNumber("num00000", sabage_count, 99);
			
			if (haveCard != null)
			{
				Texture image;
				if (haveCard.imageChange == true) 
				{
					if (!cardAfterImages_.ContainsKey(haveCard.card_id))
					{
						cardAfterImages_[haveCard.card_id] = materialData_.GetCardImageSmallAfter(haveCard.card_id);
					}
					image = cardAfterImages_[haveCard.card_id];
				} 
				else 
				{
					if (!cardImages_.ContainsKey(haveCard.card_id))
					{
						cardImages_[haveCard.card_id] = materialData_.GetCardImageSmall(haveCard.card_id);
					}
					image = cardImages_[haveCard.card_id];
				}

				uio.ChangeSpotTag("pattern_card", 0);
				uio.SetTexture("dummy_card", image);
			}
			else
			{
				uio.ChangeSpotTag("pattern_card", 1);
			}

			int suicide_rate = 0;
			if (haveCard != null)
			{
				int event_dance_id = UserData.Get().OpenEventDanceID();
				if (0 < event_dance_id)
				{
					suicide_rate = masterData_.mEventBoostCard.GetBonusRate(event_dance_id, haveCard.card_id, haveCard.skillLv);
				}
			}
			uio.ChangeSpotTag("onoff_suicide", (suicide_rate > 0));
			uio.SetNumber("num00001", suicide_rate);

			var uiobtn_card = target.transform.Find("pattern_card").GetComponent<UIOButton>();
			uiobtn_card.onClick.RemoveAllListeners();
			// card_id is a local captured per bind, so each item reports the card it currently
			// shows.
			uiobtn_card.onClick.AddListener(() => 
			{
				cardExec_ = CardExec.DECIDE_CARD;
				selectCardId_ = card_id;
			});
		}

		/// <summary>
		/// MAIN_ONLY accepts characters 1 to 3 and SUPPORT_ONLY rejects them, while NONE accepts
		/// any id.
		/// </summary>
		bool IsChangableCharaTab(int chara_id)
		{
			if (cardCharaFilter_ == CardCharaFilter.MAIN_ONLY)
			{
				if (1 > chara_id || chara_id > 3)
				{
					return false; // 変更不可
				}
			}
			else if (cardCharaFilter_ == CardCharaFilter.SUPPORT_ONLY)
			{
				if (1 <= chara_id && chara_id <= 3)
				{
					return false; // 変更不可
				}
			}

			return true;
		}

		IEnumerator TradeDialogStep()
		{
			// The dialog is listed in subScenes_ while it runs, so Release can free it if needed.
			// Its update callback refreshes the currency labels on both layouts.
			var obj = SubScene.Create(SubScene.Name.TradeDialog);
			var script = obj.GetComponent<TradeDialog>();
			subScenes_.Add(script);
			script.SetUpdateFunc(() => 
			{
				UpdateMoney();
			});
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		IEnumerator PaymentDialogStep()
		{
			// Works the same way as TradeDialogStep, but for the payment dialog.
			var obj = SubScene.Create(SubScene.Name.PaymentDialog);
			var script = obj.GetComponent<PaymentDialog>();
			subScenes_.Add(script);
			script.SetUpdateFunc(() => 
			{
				UpdateMoney();
			});
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}


		/////////////
		// チュートリアル //
		/////////////
		public IEnumerator Tutorial_step_1000_3_0()
		{
			// Draws the party screen without InitMainStep, so no command buttons, swipe triggers
			// or snapshot exist. The following tutorial steps add only the controls they wait on.
			LoadUIO();
	
			UpdateStatus();
			UpdateCardImage();
			UpdateScrollPosition();
			yield break;
		}

		public IEnumerator Tutorial_step_1000_3_1()
		{
			// センターカード変更開始待ち
			{
				var push = false;
				var uio = uio_card_party_card_[1];
				// A one-off button on the middle view's center spot is awaited and then destroyed.
				var button = UIHelper.CreateButton(uio.CreateSpotObject("pattern_card2", true));
				button.onClick.AddListener(() => 
				{
					push = true;
				});
				while (!push)
				{
					yield return null;
				}
				
				sound_.PlaySe(Sound.SeID.BUTTON);

				Util.DestroyGameObject(button.gameObject);
			}
			
			// カード一覧画面に飛ぶ
			var deckCards = userData_.NowDeck().AllCards(false); // ビット演算より簡単な方法を思いつかなかったので、論理フラグもOFFにして比較
			// Opens the list on the character of the first owned card not in the current deck, in
			// haveCard enumeration order. chara_id stays 0 when every owned card is already in the
			// deck.
			var chara_id = 0;
			// デッキにいない一番上のキャラ
			foreach(var hvc in userData_.haveCard)
			{
				if (! deckCards.Contains(hvc.Key))
				{
					chara_id = hvc.Value.chara_id;
					break;
				}
			}

			InitCardStep(chara_id);
			// The list's spot areas are released right after setup, and the scroll is clamped.
			uio_card_list_.ReleaseSpotArea();
			cardScrollObj_.MovementType(ScrollRect.MovementType.Clamped);

		}

		public IEnumerator Tutorial_step_1000_4_0()
		{
			var nowDeck = userData_.NowDeck();
			var deckCards = nowDeck.AllCards(false); // ビット演算より簡単な方法を思いつかなかったので、論理フラグもOFFにして比較
			// Targets the first owned card not in the current deck, in haveCard order. A tap on
			// any other card is ignored.
			var card_id = 0;
			// デッキにいない一番上のキャラ
			foreach(var hvc in userData_.haveCard)
			{
				if (! deckCards.Contains(hvc.Key))
				{
					card_id = hvc.Value.card_id;
					break;
				}
			}

			while (true)
			{
				if (cardExec_ == CardExec.DECIDE_CARD)
				{
					if (card_id == selectCardId_)
					{
						sound_.PlaySe(Sound.SeID.BUTTON);

						break;
					}
				}
				
				yield return null;
			}

			// The chosen card goes straight into the center slot, then the views are redrawn and
			// the list is closed.
			nowDeck.SetCenter(selectCardId_);
			UpdateStatus();
			UpdateCardImage();
			ReleaseCardStep();
		}
	
		public IEnumerator Tutorial_step_1000_5_0() {
			// 決定開始待ち
			{
				// Waits for the decide button and plays the OK sound. No deck is sent to the
				// server in this step.
				var push = false;
				var uio = uio_card_party_;
				var button = UIHelper.CreateUIOButton(uio, "btn_decision");
				button.onClick.AddListener(() => 
				{
					push = true;
				});
				while (!push)
				{
					yield return null;
				}
				
				sound_.PlaySe(Sound.SeID.OK);

				Util.DestroyGameObject(button.gameObject);
			}

		}
	}	
}
