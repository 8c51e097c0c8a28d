/*
 * Runs the dance menu sub-scene. Drive chooses one of three flows from the user's skill-dance
 * state: a countdown dialog with a cancel button while a dance is running, a gauge dialog when no
 * dance can be started, or the deck menu, which can start a dance and then play the skill cut-in
 * sequence. UIO layouts come from zip archives and are parented to layer RectTransforms found in
 * Awake. Each step loop polls an exec enum field that button and drag callbacks set, and resets it
 * to NONE after handling it. The selected dance and deck indexes are shared by list building,
 * sliding, rendering and the server calls, and Release frees layouts, cached textures, child
 * sub-scenes and cut-in materials.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{

	//--------------------------------------------------------------------------
	// ダンスメニュー
	//--------------------------------------------------------------------------
	public class DanceMenu : SubScene
	{
		/// <summary>
		/// Singleton managers cached in Awake. They stay unset when Awake returns early after
		/// booting the root.
		/// </summary>
		MasterData			masterData_;
		UserData			userData_;
		Sound				sound_;
		MaterialData		materialData_;
		Main				main_;
		MainField			mainField_;

		//--------------------------------------------------------------------------
		// キャンバスとか
		GameObject			canvas_;
		/// <summary>
		/// Scaler passed to every UIOHelper.LoadBinary call so layouts match the canvas scaling.
		/// </summary>
		CanvasScaler		uiCanvasScaler_;
		GameObject			uioPrefab_;
		/// <summary>
		/// Used as the raycast-only image on both list masks, and as the fallback thumbnail when a
		/// card has no small image.
		/// </summary>
		Sprite				defaultSprite_;
		/// <summary>
		/// Parent layers for each layout group. LoadUIO hides the dance, deck and card-skill layers
		/// until a step turns them on.
		/// </summary>
		RectTransform		uioSelectDanceLayer_;
		RectTransform		uioSelectDeckLayer_;
		RectTransform		uioCardSkillLayer_;
		RectTransform		uioDialogLayer_;
		RectTransform		uioSkillEffectLayer_;
		/// <summary>
		/// Full-screen Image that FadeOut and FadeIn animate around the dance sub-scene.
		/// </summary>
		GameObject			fade_;
		/// <summary>
		/// Object created over the "move_top" spot. The five jacket panels are parented under its
		/// rect, clipped by its RectMask2D and positioned relative to its anchored position.
		/// </summary>
		GameObject			danceListMaskObj_;
		RectTransform		danceListMaskRect_;
		/// <summary>
		/// Same arrangement as the dance mask, built over the "move_paty" spot for the three deck
		/// panels.
		/// </summary>
		GameObject			deckListMaskObj_;
		RectTransform		deckListMaskRect_;

		//--------------------------------------------------------------------------
		// UIOアーカイブ
		UIOZipArchive		uio_dance_start_archive_;
		// UIOスクリプト
		UIOHelper			uio_dance_choice_1_;
		/// <summary>
		/// Five jacket panels, laid out left to right. Panel 1 shows the selected dance, and its
		/// neighbours show the surrounding entries of danceIDs_.
		/// </summary>
		List<UIOHelper>		uio_dance_choice_2_ = new List<UIOHelper>();
		UIOHelper			uio_party_choice_1_;
		/// <summary>
		/// Three deck panels showing the previous, current and next deck. Only panel 1 gets
		/// clickable card slots.
		/// </summary>
		List<UIOHelper>		uio_party_choice_2_ = new List<UIOHelper>();
		UIOHelper			uio_card_skill_;
		UIOHelper			uio_skill_activate_;
		/// <summary>
		/// Created only by DanceGaugeStep.
		/// </summary>
		UIOHelper			uio_dance_gauge_dialog_;

		//--------------------------------------------------------------------------
		// カードサムネイル
		Dictionary<int, Texture> cardImages_ = new Dictionary<int, Texture>();
		/// <summary>
		/// Same cache for the after-change variant, used when a card's imageChange is set.
		/// </summary>
		Dictionary<int, Texture> cardAfterImages_ = new Dictionary<int, Texture>();
		/// <summary>
		/// Returns each cached texture to MaterialData with a count of 1, matching the single Get
		/// made when it was cached, then empties both caches.
		/// </summary>
		void ReleaseCardImage()
		{
			foreach (var data in cardImages_)
			{
				materialData_.ReleaseCardImageSmall(data.Key, 1);
			}
			cardImages_.Clear();
			//
			foreach (var data in cardAfterImages_)
			{
				materialData_.ReleaseCardImageSmallAfter(data.Key, 1);
			}
			cardAfterImages_.Clear();
		}

		//--------------------------------------------------------------------------
		// サブシーン
		List<SubScene> subScenes_ = new List<SubScene>();
		/// <summary>
		/// Frees any child sub-scene still listed, which covers a menu torn down while a card
		/// detail, deck edit or dance sub-scene is open.
		/// </summary>
		void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		//--------------------------------------------------------------------------
		// ダンス中フラグ
		bool dancePlay_;
		/// <summary>
		/// Effect objects shown beside the cut-ins. They are hidden here, and SkillEffectStep turns
		/// each one off and on again per card so the effect starts over.
		/// </summary>
		GameObject skillEffectObj_L_;
		GameObject skillEffectObj_R_;

		//--------------------------------------------------------------------------
		// Awake 関数
		void Awake()
		{
			// Without a booted root, RootBoot is started and Awake returns. Managers and UI
			// references are then left unset.
			if (!Root.IsRootBoot())
			{
				Root.RootBoot();
				return;
			}
			
            // マネージャ取得
			masterData_ = MasterData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();
			materialData_ = MaterialData.Get();
			main_ = Main.Get();
			mainField_ = MainField.Get();

			// カメラの設定
			var cameras = transform.Find("Camera");
			// Both cameras take the screen viewport, and their depth is raised by the largest
			// existing depth so they draw above cameras already present. For example, a depth of 1
			// with a largest depth of 3 becomes 4.
			var screenRect = Util.ScreenViewPort();
			var depth = Util.LargestCameraDepth();
			//
			var uiCamera = cameras.Find("UICamera").GetComponent<Camera>();
			uiCamera.rect = screenRect;
			uiCamera.depth += depth;
			//
			var effectCamera = cameras.Find("EffectCamera").GetComponent<Camera>();
			effectCamera.rect = screenRect;
			effectCamera.depth += depth;

			//--------------------------------------------------------------------------
            // キャンバスとか
			canvas_ = transform.Find("UICanvas").gameObject;
			uiCanvasScaler_ = canvas_.transform.GetComponent<CanvasScaler>();
			// The fade overlay and every UIO layer live under the "RectMask" child of the canvas.
			var mask = canvas_.transform.Find("RectMask");
			fade_ = mask.Find("Fade").gameObject;
			//
			uioSelectDanceLayer_ = mask.Find("UIO_SelectDance").GetComponent<RectTransform>();
			uioSelectDeckLayer_ = mask.Find("UIO_SelectDeck").GetComponent<RectTransform>();
			uioCardSkillLayer_ = mask.Find("UIO_Skill").GetComponent<RectTransform>();
			uioDialogLayer_ = mask.Find("UIO_Dialog").GetComponent<RectTransform>();
			uioSkillEffectLayer_ = mask.Find("UIO_SkillEffect").GetComponent<RectTransform>();
			skillEffectObj_L_ = transform.Find("SkillEffectL").gameObject;
			skillEffectObj_R_ = transform.Find("SkillEffectR").gameObject;
			skillEffectObj_L_.SetActive(false);
			skillEffectObj_R_.SetActive(false);
			dancePlay_ = false;
		}

		//--------------------------------------------------------------------------
		// 開放
		public override void Release()
		{
			// Tears down in this order: layouts, cached thumbnails, dance textures, child
			// sub-scenes, then cut-in materials.
			ReleaseUIO();
			ReleaseCardImage();
			ReleaseDanceTexture();
			ReleaseSubScenes();
			ReleaseSkillEffect();
		}

		//--------------------------------------------------------------------------
		// ドライブ
		public override IEnumerator Drive()
		{
			// A running dance takes priority over everything else. Next, if no dance can be
			// started, only the gauge dialog opens. The deck menu is reached only when a dance can
			// be started.
			if (userData_.IsSkillDancePlay())
			{
				yield return DancePlayedStep();
			}
			else if (!userData_.CanSkillDance())
			{
				yield return DanceGaugeStep();
			}
			else
			{
				//--------------------------------------------------------------------------
				// 初期化
				var success = Init(false);
				// Init fails only when the dance-start archive can't be created. The drive then
				// ends without showing any UI.
				if (!success)
				{
					yield break;
				}
				//--------------------------------------------------------------------------
				// 出撃メニュー
				yield return SelectDeckStep();
				//--------------------------------------------------------------------------
				// スキルエフェクト
				if (dancePlay_)
				{
					// dancePlay_ is set only when a dance actually started, through the server or
					// the debug path, so cut-ins are skipped after a back press or a failed start.
					yield return SkillEffectStep();
				}
			}
		}

		//--------------------------------------------------------------------------
		// ドライブ
		public IEnumerator EventDrive()
		{
			//--------------------------------------------------------------------------
			// 初期化
			var success = Init(true);
			// Event entry point. Init(true) keeps only unlocked event dances and skips loading the
			// skill-activate layout, and no cut-in sequence follows the deck menu.
			if (!success)
			{
				yield break;
			}
			//--------------------------------------------------------------------------
			// 出撃メニュー
			yield return SelectDeckStep();
		}

		//--------------------------------------------------------------------------
		// 選択中のダンスリセット
		static int selectDanceID = -1;
		/// <summary>
		/// The selection is static, so it is shared across menu instances. A value of -1 means no
		/// dance is chosen.
		/// </summary>
		public static void ResetSelectDance()
		{
			selectDanceID = -1;
		}

		//--------------------------------------------------------------------------
		// ダンス選択
		enum SelectDanceExec
		{
			/// <summary>
			/// Commands written by button and drag callbacks and consumed once per frame by
			/// SelectDanceStep.
			/// </summary>
			NONE,
			BACK,
			DANCE_MOVE_LEFT,
			DANCE_MOVE_RIGHT,
			SELECT_UNIT,
		}
		/// <summary>
		/// Index of selectDanceID inside danceIDs_. The slide code keeps both in step.
		/// </summary>
		int selectDanceIndex_;
		/// <summary>
		/// IDs of the dances that passed the filters in UpdateDanceList, in ascending dance_id
		/// order.
		/// </summary>
		List<int> danceIDs_ = new List<int>();

		//--------------------------------------------------------------------------
		// 初期化
		bool Init(bool isEventDance)
		{
			// UIOのロード
			var success = LoadUIO(isEventDance);
			// The layouts must exist before UpdateDanceList runs, because the list is later drawn
			// into them.
			if (!success)
			{
				return false;
			}
			// 開ける（ライブ）楽曲とカードデッキの更新
			UpdateDanceList(isEventDance);
			return true;
		}

        /// <summary>
        /// Music ID passed to StartSkillDanceBgm when a non-event dance starts.
        /// </summary>
        static int danceMusicId_ = 1;
		/// <summary>
		/// Music ID handed to the Dance sub-scene in DanceStep.
		/// </summary>
		static int selectDanceMusicID = 1;

		// UIOの読み込み
		bool LoadUIO(bool isEventDance = false)
		{
			// ダンス選択
			uioPrefab_ = UIOHelper.UIOPrefab();
			// Prefab and default sprite are fetched here. InitDancePlayed and DanceGaugeStep fetch
			// them again because they run without LoadUIO.
			defaultSprite_ = Util.LoadDefaultSprite();
			uio_dance_start_archive_ = UIOZipDataHolder.CreateDanceStart();
			// Nothing has been loaded yet when this returns false, so Init stops before any layout
			// exists.
			if (uio_dance_start_archive_ == null)
			{
				return false;
			}
			var files = uio_dance_start_archive_.archive;
			var textures = uio_dance_start_archive_.textures;
			// 楽曲チョイス【１段目】
			var dance_choice_1_name = "dance_choice_1.uio";
			// Each layout is looked up by file name in the archive dictionary, built under its
			// layer, then given the archive textures through Setup.
			uio_dance_choice_1_ =
				UIOHelper.LoadBinary(dance_choice_1_name, files[dance_choice_1_name], uiCanvasScaler_, uioSelectDanceLayer_, uioPrefab_);
			uio_dance_choice_1_.Setup(textures);
			// The Image only gives the mask a raycast target for drag events. The RectMask2D clips
			// the jacket panels to the spot.
			danceListMaskObj_ = uio_dance_choice_1_.CreateSpotObject("move_top");
			danceListMaskObj_.name = "Mask";
			danceListMaskObj_.AddComponent<Image>().sprite = defaultSprite_; // あたり判定しか利用しない為
			danceListMaskObj_.AddComponent<RectMask2D>();
			danceListMaskRect_ = danceListMaskObj_.GetComponent<RectTransform>();
			// The size is kept and written back after the loop, so the mask keeps the spot's size
			// once five panels are parented under it.
			var danceListSize = danceListMaskRect_.sizeDelta;
			// 楽曲チョイス【２段目】(左端から右端まで５つ、UpdateDanceScrollPositionで並べる）
			var dance_choice_2_name = "dance_choice_2.uio";
			// All five copies are anchored and pivoted top-left. UpdateDanceScrollPosition places
			// them afterwards.
			for (int i = 0; i < 5; ++i)
			{
				var uio = UIOHelper.LoadBinary(dance_choice_2_name, files[dance_choice_2_name], uiCanvasScaler_, danceListMaskRect_, uioPrefab_);
				uio.Setup(textures);
				uio.Anchor(0, 1, 0, 1).Pivot(0, 1);
				uio_dance_choice_2_.Add(uio);
			}
			danceListMaskRect_.sizeDelta = danceListSize;
			// ＤＡＮＣＥチョイス【１段目】
			var party_choice_1_name = "paty_choice_1.uio";
			uio_party_choice_1_ =
				UIOHelper.LoadBinary(party_choice_1_name, files[party_choice_1_name], uiCanvasScaler_, uioSelectDeckLayer_, uioPrefab_);
			uio_party_choice_1_.Setup(textures);
			deckListMaskObj_ = uio_party_choice_1_.CreateSpotObject("move_paty");
			deckListMaskObj_.name = "Mask";
			//
			var deckListMaskImage = deckListMaskObj_.AddComponent<Image>();
			deckListMaskImage.sprite = defaultSprite_; // あたり判定しか利用しない為
			var deckListMask = deckListMaskObj_.AddComponent<RectMask2D>();
			// マスク動いたときに親サイズ直すんでメモ
			deckListMaskRect_ = deckListMaskObj_.GetComponent<RectTransform>();
			var size = deckListMaskRect_.sizeDelta;
			// ＤＡＮＣＥチョイス【２段目】(左端、中央、右端）
			var paty_choice_2_name = "paty_choice_2.uio";
			// Three copies, for the previous, current and next deck.
			for (int i = 0; i < 3; ++i)
			{
				var uio = UIOHelper.LoadBinary(paty_choice_2_name, files[paty_choice_2_name], uiCanvasScaler_, deckListMaskRect_, uioPrefab_);
				uio.Setup(textures);
				uio.Anchor(0, 1, 0, 1).Pivot(0, 1);
				uio_party_choice_2_.Add(uio);
			}
			// Right after this, an EventTrigger is added to the deck mask. InitSelectDeck fetches
			// it with GetComponent and clears its entries before adding slide handlers, so
			// reopening the menu doesn't stack handlers.
			deckListMaskRect_.sizeDelta = size;
			// 当たり判定追加
			var deckListMaskTrigger = deckListMaskObj_.AddComponent<EventTrigger>();
			// カードスキル確認【スキル一覧】
			var card_skill_dialog_name = "card_skill.uio";
			uio_card_skill_ =
				UIOHelper.LoadBinary(card_skill_dialog_name, files[card_skill_dialog_name], uiCanvasScaler_ , uioCardSkillLayer_, uioPrefab_);
			uio_card_skill_.Setup(textures);
			uio_card_skill_.SetActive(false);
			//
			if (!isEventDance)
			{
				// Loaded only for the non-event path, which is the only path in Drive that reaches
				// SkillEffectStep.
				var skill_activate_name = "skill_activate.uio";
				uio_skill_activate_ =
					UIOHelper.LoadBinary(skill_activate_name, files[skill_activate_name], uiCanvasScaler_, uioSkillEffectLayer_, uioPrefab_);
				uio_skill_activate_.Setup(textures);
				uio_skill_activate_.SetActive(false);
			}
			//
			uioSelectDanceLayer_.gameObject.SetActive(false);
			uioSelectDeckLayer_.gameObject.SetActive(false);
			uioCardSkillLayer_.gameObject.SetActive(false);
			return true;
		}
		void ReleaseUIO()
		{
			// Single layouts are released by ref, and the panel lists through the list overload.
			UIOHelper.Release(ref uio_dance_choice_1_);
			UIOHelper.Release(uio_dance_choice_2_);
			UIOHelper.Release(ref uio_party_choice_1_);
			UIOHelper.Release(uio_party_choice_2_);
			UIOHelper.Release(ref uio_card_skill_);
			UIOHelper.Release(ref uio_dance_ui_);
			UIOHelper.Release(ref uio_dance_gauge_dialog_);
		}

		// 開ける（ライブ）楽曲の更新
		void UpdateDanceList(bool isEventDance)
		{
			// 選択中のダンスリセット
			selectDanceID = -1;
			selectDanceIndex_ = 0;
			danceIDs_.Clear();

			// Day and hour are read once, so every dance is tested against the same moment.
			var now = new Date();
			var nowDay = now.ToDayInt();
			var nowHour = now.ToHourInt();
			var eventDances = userData_.eventDance;
			var mDances = masterData_.mDance.dict.OrderBy((s) => s.Value.dance_id).ToList();
			for (int i = 0; i < mDances.Count; ++i)
			{
				// 期限
				var one = mDances[i].Value;
				// In event mode a dance needs a positive event_id that is also a key in
				// userData_.eventDance. In normal mode any dance with a positive event_id is
				// dropped.
				if (isEventDance)
				{
					if (0 < one.event_id)
					{
						if (!eventDances.ContainsKey(one.event_id))
						{
							continue;
						}
					}
					else
					{
						continue;
					}
				}
				else
				{
					if (0 < one.event_id)
					{
						continue; // イベントダンス除外
					}
				}
				// 曜日指定
				if (0 < one.week)
				{
					// A positive week must equal now.Week. Week 7 is also accepted when now.Week
					// is 0.
					if (one.week == 7 && now.Week == 0)
					{
						// 7指定は日曜日として扱う
					}
					else if (one.week != now.Week)
					{
						continue; // 他は除外
					}
				}
				// 開始日
				if (0 < one.start_day)
				{
					// A dance is hidden before a positive start_day. Whether or not start_day is
					// set, a positive start_hour hides it while nowHour is below that hour.
					if (nowDay < one.start_day)
					{
						continue;
					}
					else
					{
						if (0 < one.start_hour && nowHour < one.start_hour)
						{
							continue;
						}
					}
				}
				else
				{
					if (0 < one.start_hour && nowHour < one.start_hour)
					{
						continue;
					}
				}
				// 終了日
				if (0 < one.end_day)
				{
					// A dance is hidden after a positive end_day. Whether or not end_day is set, a
					// positive end_hour hides it once nowHour is past that hour.
					if (one.end_day < nowDay)
					{
						continue;
					}
					else
					{
						if (0 < one.end_hour && one.end_hour < nowHour)
						{
							continue;
						}
					}
				}
				else
				{
					if (0 < one.end_hour && one.end_hour < nowHour)
					{
						continue;
					}
				}
				//--------------------------------------------------------------------------
				var danceId = one.dance_id;
				danceIDs_.Add(danceId);
				// 選択中ダンスを挿入
				if (selectDanceID < 0 && (0 < one.event_id))
				{
					// selectDanceID is -1 for the whole loop, so each event dance that passes the
					// filters takes the selection. The last one in dance_id order wins. With no
					// event dances the index stays at 0.
					selectDanceIndex_ = danceIDs_.Count - 1;
				}
				else if (danceId == selectDanceID)
				{
					selectDanceIndex_ = danceIDs_.Count - 1;
				}
			}
			// With an empty list the ID becomes 0 and the index stays 0.
			if (0 < danceIDs_.Count)
			{
				selectDanceID = danceIDs_[selectDanceIndex_];
			}
			else
			{
				selectDanceID = 0;
			}
            var mDanceMusic = masterData_.mDanceMusic.dict.OrderBy((s) => s.Value.dance_music_id).ToList();
		}

		// ダンス選択シーン
		IEnumerator SelectDanceStep()
		{
			// Polls the command every frame. BACK leaves the loop. SELECT_UNIT runs the deck menu
			// nested inside this step, and the step also ends if that menu started a dance.
			InitSelectDance();
			while (true)
			{
				if (SelectDanceExec.NONE != selectDanceExec)
				{
					if (SelectDanceExec.BACK == selectDanceExec)
					{
						break;
					}
					else if (SelectDanceExec.DANCE_MOVE_LEFT == selectDanceExec)
					{
						yield return SlideSelectDance(-1);
					}
					else if (SelectDanceExec.DANCE_MOVE_RIGHT == selectDanceExec)
					{
						yield return SlideSelectDance(1);
					}
					else if (SelectDanceExec.SELECT_UNIT == selectDanceExec)
					{
						yield return SelectDeckStep();
						if (dancePlay_)
						{
							break;
						}
					}
					// Cleared after each handled command so that one tap or slide is acted on only
					// once.
					selectDanceExec = SelectDanceExec.NONE;
				}
				yield return null;
			}
			FinishSelectDance();
		}

		// ダンス選択初期化
		void InitSelectDance()
		{
			// Close buttons set BACK, and the next button opens the deck menu.
			uioSelectDanceLayer_.gameObject.SetActive(true);
			// 左端閉じるボタン更新
			var left_close_button = UIHelper.CreateUIOButton(uio_dance_choice_1_, "bt_leftclose");
			left_close_button.onClick.AddListener(() => {
				selectDanceExec = SelectDanceExec.BACK;
			});
			// 右端閉じるボタン更新
			var right_close_button = UIHelper.CreateUIOButton(uio_dance_choice_1_, "bt_rightclose");
			right_close_button.onClick.AddListener(() => {
				selectDanceExec = SelectDanceExec.BACK;
			});
			// 次へボタン更新
			var next_button = UIHelper.CreateUIOButton(uio_dance_choice_1_, "bt_next");
			next_button.onClick.AddListener(() => {
				selectDanceExec = SelectDanceExec.SELECT_UNIT;
			});
			// 楽曲リストスライド
			var slideArea = new SlideArea();
			// 楽曲リストスライド【機能追加】
			var danceListMaskTrigger = danceListMaskObj_.AddComponent<EventTrigger>();
			// Adds a new EventTrigger to the dance mask and maps drag gestures on it to slide
			// commands.
			SetupDanceSlide(danceListMaskTrigger, slideArea);
			// 楽曲情報更新
			UpdateDanceInfo(false);
			// 楽曲詳細更新
			UpdateDanceJacket();
			// スクロール位置のリセット
			UpdateDanceScrollPosition();
			// ここまで来てもう一回
			uio_dance_choice_1_.Update();
			// Starts the loop idle, whatever was written to the field before.
			selectDanceExec = SelectDanceExec.NONE;
		}

		// ダンス選択終了
		void FinishSelectDance()
		{
			uio_dance_choice_1_.ReleaseSpotArea();
			uioSelectDanceLayer_.gameObject.SetActive(false);
		}

		// ダンス選択の操作
		SelectDanceExec selectDanceExec = SelectDanceExec.NONE;

		// スライド処理
		void SetupDanceSlide(EventTrigger trigger, SlideArea slideArea)
		{
			// タッチスタート
			var start = new EventTrigger.Entry();
			// PointerDown starts tracking. PointerUp and EndDrag reset it. Drag checks for a left
			// or right slide.
			start.eventID = EventTriggerType.PointerDown;
			start.callback.AddListener((BaseEventData eventData) => {
				slideArea.TouchStart();
			});
			trigger.triggers.Add(start);
			// タッチエンド
			var end = new EventTrigger.Entry();
			end.eventID = EventTriggerType.PointerUp;
			end.callback.AddListener((BaseEventData eventData) => {
				slideArea.Reset();
			});
			trigger.triggers.Add(end);
			// ドラッグ終了
			var decision = new EventTrigger.Entry();
			decision.eventID = EventTriggerType.EndDrag;
			decision.callback.AddListener((BaseEventData eventData) => {
				slideArea.Reset();
			});
			trigger.triggers.Add(decision);
			// ドラッグ
			var drag = new EventTrigger.Entry();
			drag.eventID = EventTriggerType.Drag;
			drag.callback.AddListener((BaseEventData eventData) => {
				slideArea.TouchMove();
				if (slideArea.SlideLeft())
				{
					// SlideArea is reset after a detected slide, before the next Drag event is
					// checked.
					selectDanceExec = SelectDanceExec.DANCE_MOVE_LEFT;
					slideArea.Reset();
				}
				else if (slideArea.SlideRight())
				{
					selectDanceExec = SelectDanceExec.DANCE_MOVE_RIGHT;
					slideArea.Reset();
				}
			});
			trigger.triggers.Add(drag);
		}

		// テクスチャ解放（ダンスの背景）
		void ReleaseDanceTexture()
		{

		}

		// 楽曲切り替え
		IEnumerator SlideSelectDance(int direction)
		{
			// With fewer than two dances there is nothing to slide to.
			if (2 > danceIDs_.Count)
			{
				yield break;
			}
			if (-1 == direction)
			{
				// Direction -1 moves to the next index with wrap-around. For example, with 3
				// dances, index 2 goes to 0.
				selectDanceIndex_ = (selectDanceIndex_ + 1) % danceIDs_.Count;
				selectDanceID = danceIDs_[selectDanceIndex_];
				UpdateDanceInfo();
				// Tag state 0 plays the move animation. The panels are repositioned every frame so
				// they follow the moving spots.
				uio_dance_choice_1_.ChangeSpotTag("move_top", 0, 0);
				while (!uio_dance_choice_1_.IsFinishedAnimation("move_top"))
				{
					UpdateDanceScrollPosition();
					yield return null;
				}
			}
			else if (1 == direction)
			{
				// Direction 1 moves to the previous index. Adding Count before subtracting keeps
				// the value non-negative: with 3 dances, index 0 gives (0+3-1)%3 = 2.
				selectDanceIndex_ = (selectDanceIndex_ + danceIDs_.Count - 1) % danceIDs_.Count;
				selectDanceID = danceIDs_[selectDanceIndex_];
				UpdateDanceInfo();
				uio_dance_choice_1_.ChangeSpotTag("move_top", 2, 0);
				while (!uio_dance_choice_1_.IsFinishedAnimation("move_top"))
				{
					UpdateDanceScrollPosition();
					yield return null;
				}
			}
			// Tag state 1 puts the list back at rest. Positions and jackets are then rebuilt
			// around the new selection, so the centre panel shows it.
			uio_dance_choice_1_.ChangeSpotTag("move_top", 1, 0);
			uio_dance_choice_1_.Update();
			UpdateDanceScrollPosition();
			UpdateDanceJacket();
		}

		// 楽曲情報の更新
		void UpdateDanceInfo(bool isUpdate = true)
		{
			// The page and title UI is left untouched when the selected ID has no master entry,
			// which includes the empty-list ID 0.
			var mDance = masterData_.mDance.Get(selectDanceID);
			if (mDance == null){
				return;
			}

			uio_dance_choice_1_.SetText("txt_stagechoice", mDance.name);
			int danceSize = danceIDs_.Count;
			// The page indicator state is the dance count minus one, capped at 4. For example, 3
			// dances give state 2 and 8 dances give 4.
			int stageScore = Mathf.Min(danceSize - 1, 4);
			uio_dance_choice_1_.ChangeSpotTag("spot_page", stageScore, 0, true);
			int stageNum = 0;
			int pos = selectDanceIndex_;
			// With more than five dances the index is scaled onto five dots. For example, index 6
			// of 8 gives 5*6/8 = 3, the fourth dot.
			if (danceIDs_.Count > 5)
			{
				pos = 5 * selectDanceIndex_ / danceIDs_.Count;
			}
			// Each dance's dot gets true for the current position and false otherwise, through the
			// bool overload of ChangeSpotTag.
			for (stageNum = 0; stageNum < danceSize; ++stageNum)
			{
				uio_dance_choice_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", stageNum + 1), (stageNum == pos), 0, true);
			}
			// Dot slots past the dance count, up to five, get state 2.
			for (; stageNum < 5; ++stageNum)
			{
				uio_dance_choice_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", stageNum + 1), 2, 0, true);
			}
			// InitSelectDance passes false because it calls Update itself after also positioning
			// the panels.
			if (isUpdate)
			{
				uio_dance_choice_1_.Update();
			}
		}

		// 楽曲詳細更新
		void UpdateDanceJacket()
		{
			// With no dances the jacket panels keep their previous content.
			if (0 >= danceIDs_.Count)
			{
				return;
			}
			for (int i = 0; i < 5; ++i)
			{
				// Panel i shows entry selected-1+i with wrap-around. For example, with 4 dances
				// and index 0, the panels show entries 3, 0, 1, 2 and 3, so the selection sits on
				// panel 1.
				var index = (selectDanceIndex_ + danceIDs_.Count - 1 + i) % danceIDs_.Count;
				var danceID = danceIDs_[index];
				var mDance = masterData_.mDance.Get(danceID);
				var uio = uio_dance_choice_2_[i];
				// The limit display is hidden when either end_day or end_hour is zero, so both
				// must be set for it to show.
				if (mDance.end_day == 0 || mDance.end_hour == 0)
				{
					uio.ChangeSpotTag("onoff_limit", 0, 0, true);
				}
				else
				{
					// end_day is split as year*10000 + month*100 + day, and end_hour as hour*10000
					// + minute*100. For example, end_hour 153000 gives hour 15 and minute 30.
					var year = mDance.end_day / 10000;
					var month = ((mDance.end_day / 100) % 100);
					var day = (mDance.end_day % 100);
					var hour = mDance.end_hour / 10000;
					var min = ((mDance.end_hour / 100) % 100);
					uio.ChangeSpotTag("onoff_limit", 1, 0, true);
					uio.SetNumber("num_year", year);
					uio.SetNumber("num_month", month);
					uio.SetNumber("num_day", day);
					uio.SetNumber("num_hour", hour);
					uio.SetNumber("num_minute", min);
				}
				uio.Update();
			}
		}

		// スクロール位置の調整
		void UpdateDanceScrollPosition()
		{
			// Spot x positions are in layout space, and subtracting the mask's anchored x turns
			// them into mask-local x. Every panel sits at y = -720.
			var mask = danceListMaskRect_.anchoredPosition;
			var spot1 = uio_dance_choice_1_.FindSpot("ctl00004");
			var spot2 = uio_dance_choice_1_.FindSpot("music_1");
			var spot3 = uio_dance_choice_1_.FindSpot("music_2");
            var spot4 = uio_dance_choice_1_.FindSpot("music_4");
            var spot5 = uio_dance_choice_1_.FindSpot("music_5");
			uio_dance_choice_2_[0].Position(spot1.m_x - mask.x, -720); // left
			uio_dance_choice_2_[1].Position(spot2.m_x - mask.x, -720); // center
			uio_dance_choice_2_[2].Position(spot3.m_x - mask.x, -720); // right
			uio_dance_choice_2_[3].Position(spot4.m_x - mask.x, -720);
			uio_dance_choice_2_[4].Position(spot5.m_x - mask.x, -720);
		}

		//--------------------------------------------------------------------------
		enum SelectDeckExec
		{
			/// <summary>
			/// Commands written by deck-menu callbacks and consumed by SelectDeckStep.
			/// </summary>
			NONE,
			BACK,
			MOVE_LEFT,
			MOVE_RIGHT,
			START,
			SKILL,
			CARD_DETAIL,
			EDIT_DECK,
		}
		SelectDeckExec selectDeckExec_;

		// 出撃メニュー
		IEnumerator SelectDeckStep()
		{
			// The command is cleared before InitSelectDeck wires new listeners, so the loop starts
			// idle.
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);
			selectDeckExec_ = SelectDeckExec.NONE;
			InitSelectDeck();
			//--------------------------------------------------------------------------
			while (true)
			{
				if (SelectDeckExec.NONE != selectDeckExec_)
				{
					if (SelectDeckExec.BACK == selectDeckExec_)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					else if (SelectDeckExec.MOVE_LEFT == selectDeckExec_)
					{
						sound_.PlaySe(Sound.SeID.LIST_MOVE);
						yield return SlideSelectDeck(-1);
					}
					else if (SelectDeckExec.MOVE_RIGHT == selectDeckExec_)
					{
						sound_.PlaySe(Sound.SeID.LIST_MOVE);
						yield return SlideSelectDeck(1);
					}
					else if (SelectDeckExec.START == selectDeckExec_)
					{
						sound_.PlaySe(Sound.SeID.OK);
						// The dance is looked up by selectDanceID; with no match it is treated as
						// a non-event dance.
						var startDance = masterData_.mDance.Get(selectDanceID);
						// Event dances run the Dance sub-scene directly, and do not go through the
						// server start or the local skill-dance state.
						if (startDance != null && 0 < startDance.event_id)
						{
							// イベントダンス
							yield return DanceStep();
						}
						else if (DebugFlag.Value(DebugFlag.Type.DANCE_NO_COST))
						{
							// デバッグ
							dancePlay_ = true;
							// The debug flag starts the skill dance locally, with no server call,
							// using an end time of new Date() + 30.
							userData_.Debug_StartSkillDance(selectDanceID, new Date() + 30);
							yield return mainField_.CreateDancer();
							yield return userData_.StartSkillDanceBgm(danceMusicId_);
						}
						else
						{
							// For a normal start, DanceStart contacts the server. Only when that
							// sets dancePlay_ are the local dance state, the dancer and the BGM
							// started.
							yield return DanceStart();
							if (dancePlay_)
							{
								userData_.StartSkillDance(selectDanceID);
								yield return mainField_.CreateDancer();
								yield return userData_.StartSkillDanceBgm(danceMusicId_);
							}
						}
						// START leaves the deck menu whether or not a dance started.
						break;
					}
					else if (SelectDeckExec.SKILL == selectDeckExec_)
					{
						yield return CardSkillDialog();
					}
					else if (SelectDeckExec.CARD_DETAIL == selectDeckExec_)
					{
						yield return CardDetailStep();
					}
					else if (SelectDeckExec.EDIT_DECK == selectDeckExec_)
					{
						// Deck info and thumbnails are redrawn because the edit may have changed
						// deck contents.
						yield return EditDeckStep();
						UpdateDeckInfo();
						UpdateDeckImage();
					}
					// Cleared after each handled command so that one tap or slide is acted on only
					// once.
					selectDeckExec_ = SelectDeckExec.NONE;
				}
				yield return null;
			}
			FinishSelectDeck();
		}

		// UIO初期化
		void InitSelectDeck()
		{
			// Close buttons set BACK. The start, edit and skill buttons set their own commands.
			uioSelectDeckLayer_.gameObject.SetActive(true);
			// 左端閉じるボタン更新
			var left_close_button = UIHelper.CreateUIOButton(uio_party_choice_1_, "bt_leftclose");
			left_close_button.onClick.AddListener(() => {
				selectDeckExec_ = SelectDeckExec.BACK;
			});
			// 右端閉じるボタン更新
			var right_close_button = UIHelper.CreateUIOButton(uio_party_choice_1_, "bt_rightclose");
			right_close_button.onClick.AddListener(() => {
				selectDeckExec_ = SelectDeckExec.BACK;
			});
			// スタートボタン更新
			var start_button = UIHelper.CreateUIOButton(uio_party_choice_1_, "btn_start");
			start_button.onClick.AddListener(() => {
				selectDeckExec_ = SelectDeckExec.START;
			});
			// 編成ボタン更新
			var edit_button = UIHelper.CreateUIOButton(uio_party_choice_1_, "btn_form");
			edit_button.onClick.AddListener(() => {
				selectDeckExec_ = SelectDeckExec.EDIT_DECK;
			});
			// スキルボタン更新
			var skill_button = UIHelper.CreateUIOButton(uio_party_choice_1_, "btn_skill");
			skill_button.onClick.AddListener(() => {
				selectDeckExec_ = SelectDeckExec.SKILL;
			});
			// カードリストのスライド
			var slideArea = new SlideArea();
			// カードリストのスライド【左】
			var onLeft = new UnityEngine.Events.UnityAction(() => {
				selectDeckExec_ = SelectDeckExec.MOVE_LEFT;
			});
			// カードリストのスライド【右】
			var onRight = new UnityEngine.Events.UnityAction(() => {
				selectDeckExec_ = SelectDeckExec.MOVE_RIGHT;
			});
			// カードリストのスライド【機能追加】
			var deckListMaskTrigger = deckListMaskObj_.GetComponent<EventTrigger>();
			// Entries left from an earlier opening are removed, so each gesture fires one handler.
			deckListMaskTrigger.triggers.Clear();
			EnableSlideEvent(deckListMaskTrigger, slideArea, onLeft, onRight);
			// カードごとのスライドとクリック
			for (int i = 0; i < UserData.CardDeck.DeskSlot.MAX; ++i)
			{
				// The loop variable is copied so that each click closure keeps its own slot index
				// rather than the final loop value.
				var index = i;
				var slot = index + 1;
				var cardSpot = string.Format("pattern_card{0}", slot);
				// カード機能追加
				var cardObj = uio_party_choice_2_[1].CreateSpotObject(cardSpot, true);
				var trigger = UIHelper.CreateEventTrigger(cardObj);
				EnableSlideAndClickEvent(trigger, slideArea, onLeft, onRight, () => {
					// Slot index maps to deck position: 0 left, 1 centre, 2 right, 3 to 5
					// supports. Any other index leaves card_id at 0.
					var deck = userData_.NowDeck();
					int card_id = 0;
					if (index == 0)
					{
						card_id = deck.left; // 左
					}
					else if (index == 1)
					{
						card_id = deck.center; // 中
					}
					else if (index == 2)
					{
						card_id = deck.right; // 右
					}
					else if (index == 3)
					{
						card_id = deck.support1;
					}
					else if (index == 4)
					{
						card_id = deck.support2;
					}
					else if (index == 5)
					{
						card_id = deck.support3;
					}
					// カードがある時だけ詳細へ
					if (0 < card_id)
					{
						// The card ID is handed to the detail sub-scene through
						// userData_.tempSelectCard.
						selectDeckExec_ = SelectDeckExec.CARD_DETAIL;
						userData_.tempSelectCard = card_id;
					}
				});
			}
			// 情報更新
			UpdateDeckInfo();
			// Info first, then positions, then thumbnails, which depend on the deck index.
			UpdateDeckScrollPosition();
			UpdateDeckImage();
		}

		// 出撃メニュー終了
		void FinishSelectDeck()
		{
			// Spot areas are released before the layer is hidden.
			uio_party_choice_1_.ReleaseSpotArea();
			uioSelectDeckLayer_.gameObject.SetActive(false);
		}

		// 使用デッキの切り替え
		IEnumerator SlideSelectDeck(int direction)
		{
			// With fewer than two decks, sliding does nothing.
			if (2 > userData_.cardDeckMax)
			{
				yield break;
			}
			if (-1 == direction)
			{
				// Same wrap-around as the dance list, applied to the deck index stored in user
				// data, so the choice outlasts this menu. For example, with 3 decks, direction 1
				// from index 0 gives 2.
				userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx + 1) % userData_.cardDeckMax;
				UpdateDeckInfo();
				// For this list the rest state is 0, and states 1 and 2 play the two slide
				// directions.
				uio_party_choice_1_.ChangeSpotTag("move_paty", 1, 0);
				while (!uio_party_choice_1_.IsFinishedAnimation("move_paty"))
				{
					UpdateDeckScrollPosition();
					yield return null;
				}
			}
			else if (1 == direction)
			{
				userData_.selectCardDeckIdx = (userData_.selectCardDeckIdx + userData_.cardDeckMax - 1) % userData_.cardDeckMax;
				UpdateDeckInfo();
				uio_party_choice_1_.ChangeSpotTag("move_paty", 2, 0);
				while (!uio_party_choice_1_.IsFinishedAnimation("move_paty"))
				{
					UpdateDeckScrollPosition();
					yield return null;
				}
			}
			// Returns to rest, then rebuilds positions and thumbnails around the new current deck.
			uio_party_choice_1_.ChangeSpotTag("move_paty", 0, 0);
			uio_party_choice_1_.Update();
			UpdateDeckScrollPosition();
            UpdateDeckImage();
		}

		// 情報更新
		void UpdateDeckInfo()
		{
			// The centre card's skill name is shown only when the centre slot holds a card present
			// in haveCard. Otherwise the text is cleared.
			var deck = userData_.NowDeck();
            uio_party_choice_1_.SetText("txt_paty_name", deck.name);
			// アタッカースキルの取得
            var skillName = string.Empty;
            if (0 < deck.center && userData_.haveCard.ContainsKey(deck.center))
            {
				skillName = userData_.haveCard[deck.center].skillName;
			}
            uio_party_choice_1_.SetText("txt_centerskill", skillName);
			// 選択中デッキの更新
			for (int i = 0; i < userData_.cardDeckMax; ++i)
			{
				// One page dot per deck, lit only for the selected index.
				uio_party_choice_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), (i == userData_.selectCardDeckIdx), 0, true);
			}
			uio_party_choice_1_.Update();
		}

		// 画像の更新
		void UpdateDeckImage()
		{
			// A missing master entry gives event ID 0, which turns off the bonus display for every
			// card.
			var selectDance = masterData_.mDance.Get(selectDanceID);
			var eventDanceId = (selectDance != null) ? selectDance.event_id : 0;
			for (int i = 0; i < 3; ++i)
			{
				// Panel i shows deck selected-1+i with wrap-around, as with the jackets. With a
				// single deck, all three panels show deck 0.
				var index = (userData_.selectCardDeckIdx + userData_.cardDeckMax - 1 + i) % userData_.cardDeckMax;
				var deck = userData_.cardDecks[index];
				var cardIDs = deck.AllCards(true);
				var uio = uio_party_choice_2_[i];
				// まずは配置情報更新
				for (int j = 0; j < UserData.CardDeck.DeskSlot.MAX; ++j)
				{
					var slot = j + 1;
					var card_id = cardIDs[j];
					// 所持してない場合null扱い
					HaveCard card = null;
					if (0 < card_id)
					{
						// Positive IDs are read straight from haveCard, so the card must be
						// present there.
						card = userData_.haveCard[card_id];
					}
					// 編成バッチ
					uio.ChangeSpotTag(string.Format("onoff_badge_{0:00}", slot), 0, 0, true);
					// サムネ画像
					Texture image = null;
					if (card != null)
					{
						if (card.imageChange)
						{
							// A texture is fetched only on the first use of a card ID and reused
							// from the cache afterwards.
							if (!cardAfterImages_.ContainsKey(card.card_id))
							{
								cardAfterImages_[card.card_id] = materialData_.GetCardImageSmallAfter(card.card_id);
							}
							image = cardAfterImages_[card.card_id];
						}
						else
						{
							if (!cardImages_.ContainsKey(card.card_id))
							{
								cardImages_[card.card_id] = materialData_.GetCardImageSmall(card.card_id);
							}
							image = cardImages_[card.card_id];
						}
					}
					// 画像が無い時はデフォルト画像
					if (null == image)
					{
						// Cards with no texture and empty slots both fall back to the default
						// sprite's texture.
						image = defaultSprite_.texture;
					}
					// 切り替え
					var state = 0;
					// The slot state depends only on the ID: 2 for a card, 1 for an empty slot,
					// even when the thumbnail fell back.
					if (0 < card_id)
					{
						state = 2; // カードあり
					}
					else
					{
						state = 1; // 空き枠
					}
					uio.ChangeSpotTag(string.Format("pattern_card{0}", slot), state, 0, true);
					uio.SetTexture(string.Format("dummy_cardthum{0}", slot), image);
					var bonus_rate_ = 0;
					if (card != null && 0 < eventDanceId)
					{
						// A bonus rate is looked up only for owned cards when the selected dance
						// belongs to an event.
						bonus_rate_ = masterData_.mEventBoostCard.GetBonusRate(eventDanceId, card.card_id, card.skillLv);
					}
					// The bonus badge shows only for a positive rate. The number is written every
					// time, including 0.
					uio.ChangeSpotTag(string.Format("onoff_suicide_{0}", slot), bonus_rate_ > 0, 0, true);
					uio.SetNumber(string.Format("num_suicide_{0:00}", slot), bonus_rate_);
				}
				uio.Update();
			}
		}

		// スクロール位置の調整
		void UpdateDeckScrollPosition()
		{
			// ani_paty_02 places the left panel, 01 the centre and 03 the right.
			var mask = deckListMaskRect_.anchoredPosition;
			var spot1 = uio_party_choice_1_.FindSpot("ani_paty_02");
			var spot2 = uio_party_choice_1_.FindSpot("ani_paty_01");
			var spot3 = uio_party_choice_1_.FindSpot("ani_paty_03");
			uio_party_choice_2_[0].Position(spot1.m_x - mask.x, -720); // left
			uio_party_choice_2_[1].Position(spot2.m_x - mask.x, -720); // center
			uio_party_choice_2_[2].Position(spot3.m_x - mask.x, -720); // right
		}

		//--------------------------------------------------------------------------
		// スキル
		IEnumerator CardSkillDialog()
		{
			// Either close button clears the local flag. RemoveAllListeners keeps listeners from
			// piling up over repeated openings.
			bool is_running = true;
			uioCardSkillLayer_.gameObject.SetActive(true);
			uio_card_skill_.SetActive(true);
			{
				var button = UIHelper.CreateUIOButton(uio_card_skill_, "bt_leftclose");
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => {
					is_running = false;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_card_skill_, "bt_rightclose");
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(() => {
					is_running = false;
				});
			}
			// Reads the deck at selectCardDeckIdx.
			var deck = userData_.cardDecks[userData_.selectCardDeckIdx];
			int slot_index = 0;
			// Rows follow the order centre, left, right, support1 to 3, which differs from the
			// slot order used in InitSelectDeck.
			for (int i = 0; i < 6; ++i)
			{
				var index = i + 1;
				int card_id = 0;
				if (deck != null)
				{
					if (i == 0)
					{
						card_id = deck.center; // 中
					}
					else if (i == 1)
					{
						card_id = deck.left; // 左
					}
					else if (i == 2)
					{
						card_id = deck.right; // 右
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
				//
				if (0 < card_id)
				{
					// Filled positions are packed upward. For example, a deck with only centre and
					// right cards fills rows 1 and 2.
					int slot = slot_index + 1;
					var card = userData_.haveCard[card_id];
					var card_data = card.master;
					//
					uio_card_skill_.ChangeSpotTag(string.Format("onoff_skill_{0}", slot), 1, 0, true);
					//
					uio_card_skill_.SetText(string.Format("txt_cardtitle_{0}", slot), card.skillName);
					uio_card_skill_.SetText(string.Format("txt_name_{0}", slot), string.Empty);
					//
					uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_onoff_{0}", slot), 0, 0, true);
					uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_{0}", slot), 6, 0, true); // 常に最大Lv表示
					//
					uio_card_skill_.SetText(string.Format("txt_skill_{0}", slot), card.skillFactorText);
					//
					slot_index += 1;
				}
			}
			// Rows not filled, up to 6, are switched off.
			while (slot_index < 6)
			{
				int slot = slot_index + 1;
				uio_card_skill_.ChangeSpotTag(string.Format("onoff_skill_{0}", slot), 0, 0, true);
				uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_onoff_{0}", slot), 0, 0, true);
				uio_card_skill_.ChangeSpotTag(string.Format("ctl_lv_{0}", slot), 6, 0, true);
				slot_index += 1;
			}
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			while (is_running)
			{
				yield return null;
			}
			sound_.PlaySe(Sound.SeID.CANCEL);
			uio_card_skill_.SetActive(false);
			// The dialog is hidden and its spot areas released before the layer is turned off.
			uio_card_skill_.ReleaseSpotArea();
			uioCardSkillLayer_.gameObject.SetActive(false);
		}

		//--------------------------------------------------------------------------
		// カード詳細
		IEnumerator CardDetailStep()
		{
			// The child is listed in subScenes_ while it runs, so Release can free it if the menu
			// is torn down mid-step, and it is removed once freed.
			var obj = SubScene.Create(SubScene.Name.CardDetail);
			var script = obj.GetComponent<CardDetail>();
			subScenes_.Add(script);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
		//--------------------------------------------------------------------------
		// カード編成
		IEnumerator EditDeckStep()
		{
			// Same lifecycle as CardDetailStep, with the deck editor.
			var obj = SubScene.Create(SubScene.Name.CardDeckMenu);
			var script = obj.GetComponent<CardDeckMenu>();
			subScenes_.Add(script);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		// ダンス開始演出処理
		public delegate void VoidReturnDalegate();
		/// <summary>
		/// Optional callbacks from SetDanceStartFunc. The start one runs when the Dance sub-scene
		/// calls DanceStartFunc, and the end one runs after that sub-scene is released.
		/// </summary>
		VoidReturnDalegate danceStartFunc;
		VoidReturnDalegate danceEndFunc;
		public void SetDanceStartFunc(VoidReturnDalegate startFunc, VoidReturnDalegate endFunc)
		{
			danceStartFunc = startFunc;
			danceEndFunc = endFunc;
		}

		// ダンスステップ
		IEnumerator DanceStep()
		{
			// Fades to black first, then hands the Dance sub-scene the selected dance and music
			// IDs plus DanceStartFunc.
			yield return FadeOut();
			//
			var obj = SubScene.Create(SubScene.Name.Dance);
			var script = obj.GetComponent<Dance>();
			subScenes_.Add(script);
			script.Setup(selectDanceID, selectDanceMusicID, DanceStartFunc);
			yield return script.Drive();
			// FadeOut left the overlay at full alpha and DanceStartFunc hid it. Turning it back on
			// covers the screen while the field is restored, until FadeIn runs.
			fade_.SetActive(true);
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
			//
			mainField_.SetActive3D(true);
			mainField_.SetActive2D(true);
			mainField_.SetMainFieldCameraActive(true);
			sound_.PlayBgm(userData_.shopBgm, true);
			if (danceEndFunc != null)
			{
				danceEndFunc();
			}
			// The gift check runs while the screen is still black.
			yield return userData_.GiftCheck(null);
			//
			yield return FadeIn();
		}
		void DanceStartFunc()
		{
			// Called from the Dance sub-scene. It hides the main field camera, the fade overlay
			// and the deck layer so the dance is visible.
			if (danceStartFunc != null)
			{
				danceStartFunc();
			}
			//
			mainField_.SetMainFieldCameraActive(false);
			fade_.SetActive(false);
			uioSelectDeckLayer_.gameObject.SetActive(false);
		}

		IEnumerator FadeOut()
		{
			// wait starts at 1 and drops by three times deltaTime each frame, so alpha rises from
			// 0 to 1 in about a third of a second. At 60 fps that is about 0.05 per frame, roughly
			// 20 frames.
			fade_.SetActive(true);
			var iamge = fade_.GetComponent<Image>();
			var wait = 1.0f;
			while (0 < wait)
			{
				iamge.color = new Color(0, 0, 0, 1.0f - wait);
				yield return null;
				wait -= Time.deltaTime * 3;
			}
			// Set explicitly because the loop's last frame leaves alpha just short of 1.
			iamge.color = new Color(0, 0, 0, 1.0f);
			yield return null;
		}
		IEnumerator FadeIn()
		{
			// Reverse of FadeOut: alpha falls from 1 to 0 over about a third of a second, then the
			// overlay is hidden.
			var image = fade_.GetComponent<Image>();
			var wait = 1.0f;
			while (0 < wait)
			{
				image.color = new Color(0, 0, 0, wait);
				yield return null;
				wait -= Time.deltaTime * 3;
			}
			image.color = new Color(0, 0, 0, 0.0f);
			fade_.SetActive(false);
			yield return null;
		}

		// USING API
		IEnumerator DanceStart()
		{
			// Sends the selected dance ID and deck index. Connect is given 3.
			var connect = SvrConnect.DanceStart(selectDanceID, userData_.selectCardDeckIdx, 0);
			yield return connect.Connect(3);

			// dancePlay_ is set only for a transport success with a JSON result of 0. A server
			// error is reported with its code and a transport failure with 0. In both failure
			// cases dancePlay_ is left as it was.
			if (SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				var result = json.getInt("result");
				if (0 == result)
				{
					Util.Tr("DANCE START SUCCESSED");
					userData_.SetDanceResult(json);
					dancePlay_ = true;
				}
				else
				{
					Util.Tr("DANCE START ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			}
			else
			{
				Util.Tr("DANCE START FAILED");
				yield return ServerFlag.ConnectError(0);
			}
		}

		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		enum DancePlayedExec
		{
			/// <summary>
			/// Commands for the running-dance dialog.
			/// </summary>
			NONE,
			BACK,
			CANCEL,
		}
		DancePlayedExec dancePlayedExec_;
		UIOZipArchive uio_dance_ui_archive_;
		/// <summary>
		/// Built by InitDancePlayed and released in ReleaseUIO.
		/// </summary>
		UIOHelper uio_dance_ui_;

		//--------------------------------------------------------------------------
		// ダンス中止
		IEnumerator DancePlayedStep()
		{
			// Leaves at once if the dialog layout could not be built.
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			InitDancePlayed();
			if (uio_dance_ui_ == null)
			{
				yield break;
			}
			while (true)
			{
				// The remaining time is redrawn every frame. The loop ends by itself once the
				// skill dance is no longer in effect.
				UpdateDancePlayed();
				if (!userData_.IsEffectedSkillDance())
				{
					break;
				}
				if (DancePlayedExec.NONE != dancePlayedExec_)
				{
					if (DancePlayedExec.BACK == dancePlayedExec_)
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					else if (DancePlayedExec.CANCEL == dancePlayedExec_)
					{
						sound_.PlaySe(Sound.SeID.BUTTON);
						// After the cancel request the dialog closes whatever the server answered.
						yield return DanceCancel();
						break;
					}
					dancePlayedExec_ = DancePlayedExec.NONE;
				}
				yield return null;
			}
			FinishDancePlayed();
		}

		// UIO初期化
		void InitDancePlayed()
		{
			// If the archive cannot be made, uio_dance_ui_ stays unset and DancePlayedStep
			// leaves before its loop.
			uio_dance_ui_archive_ = UIOZipDataHolder.CreateDanceUI();
			if (uio_dance_ui_archive_ == null)
			{
				return;
			}
			var files = uio_dance_ui_archive_.archive;
			var textures = uio_dance_ui_archive_.textures;
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();
			var name = "dance_dialog.uio";
			uio_dance_ui_ = UIOHelper.LoadBinary(name, files[name], uiCanvasScaler_, uioDialogLayer_, uioPrefab_);
			uio_dance_ui_.Setup(textures);
			// Draws the remaining time once before the first frame of the loop.
			UpdateDancePlayed();
			//--------------------------------------------------------------------------
			// 左端閉じるボタン更新
			var left_close_button = UIHelper.CreateUIOButton(uio_dance_ui_, "bt_leftclose");
			left_close_button.onClick.AddListener(() => {
				dancePlayedExec_ = DancePlayedExec.BACK;
			});
			// 右端閉じるボタン更新
			var right_close_button = UIHelper.CreateUIOButton(uio_dance_ui_, "bt_rightclose");
			right_close_button.onClick.AddListener(() => {
				dancePlayedExec_ = DancePlayedExec.BACK;
			});
			// 中止ボタン更新
			var cancel_button = UIHelper.CreateUIOButton(uio_dance_ui_, "btn_chuusi");
			cancel_button.onClick.AddListener(() => {
				dancePlayedExec_ = DancePlayedExec.CANCEL;
			});
			//--------------------------------------------------------------------------
			dancePlayedExec_ = DancePlayedExec.NONE;
		}

		// ダンス中ダイアログ終了
		void FinishDancePlayed()
		{
		}

		// 残り時間の更新
		void UpdateDancePlayed()
		{
			// 残り時間
			int seconds = (int)userData_.SkillDanceLastTime();
			// The remaining time is cast to whole seconds. For example, 125 seconds shows 2
			// minutes and 5 seconds.
			uio_dance_ui_.SetNumber("num_minut", seconds / 60);
			uio_dance_ui_.SetNumber("num_second", seconds % 60);
		}

		// USING API
		IEnumerator DanceCancel()
		{
			// Only a transport success with a JSON result of 0 cancels the dance on the main
			// field. Other outcomes go through ServerFlag.ConnectError.
			var connect = SvrConnect.DanceCancel();
			yield return connect.Connect(3);

			if (SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				var result = json.getInt("result");
				if (0 == result)
				{
					Util.Tr("DANCE CANCEL SUCCESSED");
					mainField_.DanceCancel();
				}
				else
				{
					Util.Tr("DANCE CANCEL ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			}
			else
			{
				Util.Tr("DANCE CANCEL FAILED");
				yield return ServerFlag.ConnectError(0);
			}
		}

		//--------------------------------------------------------------------------
		// ダンスゲージ
		IEnumerator DanceGaugeStep()
		{
			// Builds only the gauge dialog from the dance-start archive, and returns without UI if
			// the archive can't be created.
			uio_dance_start_archive_ = UIOZipDataHolder.CreateDanceStart();
			if (uio_dance_start_archive_ == null)
			{
				yield break;
			}
			var files = uio_dance_start_archive_.archive;
			var textures = uio_dance_start_archive_.textures;
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();
			//--------------------------------------------------------------------------
			// ダンスゲージダイアログ
			var dance_gauge_dialog_name = "dance_gauge_dialog.uio";
			uio_dance_gauge_dialog_ =
				UIOHelper.LoadBinary(dance_gauge_dialog_name, files[dance_gauge_dialog_name], uiCanvasScaler_, uioDialogLayer_, uioPrefab_);
			uio_dance_gauge_dialog_.Setup(textures);
			//--------------------------------------------------------------------------
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			// Any of the three buttons sets this local flag, which ends the wait.
			var close = false;
			var uio = uio_dance_gauge_dialog_;
			// 左端閉じるボタン更新
			var left_button = UIHelper.CreateUIOButton(uio, "bt_leftclose");
			left_button.onClick.AddListener(() => {
				close = true;
			});
			// 右端閉じるボタン更新
			var right_button = UIHelper.CreateUIOButton(uio, "bt_rightclose");
			right_button.onClick.AddListener(() => {
				close = true;
			});
			// もどるボタン更新
			var back_button = UIHelper.CreateUIOButton(uio, "bt_close");
			back_button.onClick.AddListener(() => {
				close = true;
			});
			while (!close)
			{
				yield return null;
			}
			sound_.PlaySe(Sound.SeID.CANCEL);
		}

		//--------------------------------------------------------------------------
		// スライド処理
		void EnableSlideAndClickEvent(EventTrigger trigger, SlideArea slideArea, UnityEngine.Events.UnityAction onLeftSlide, UnityEngine.Events.UnityAction onRightSlide, UnityEngine.Events.UnityAction onClick)
		{
			// スライド機能
			EnableSlideEvent(trigger, slideArea, onLeftSlide, onRightSlide);
			// クリック機能
			var click = new EventTrigger.Entry();
			// The click entry is added after the slide entries on the same trigger, so a card slot
			// can both slide decks and open card details.
			click.eventID = EventTriggerType.PointerClick;
			click.callback.AddListener((BaseEventData eventData) => {
				onClick();
			});
			trigger.triggers.Add(click);
		}
		void EnableSlideEvent(EventTrigger trigger, SlideArea slideArea, UnityEngine.Events.UnityAction onLeftSlide, UnityEngine.Events.UnityAction onRightSlide)
		{
			// タッチスタート
			var start = new EventTrigger.Entry();
			// Same gesture handling as SetupDanceSlide, but it calls the given actions instead of
			// writing a command field.
			start.eventID = EventTriggerType.PointerDown;
			start.callback.AddListener((BaseEventData eventData) => {
				slideArea.TouchStart();
			});
			trigger.triggers.Add(start);
			// タッチエンド
			var end = new EventTrigger.Entry();
			end.eventID = EventTriggerType.PointerUp;
			end.callback.AddListener((BaseEventData eventData) => {
				slideArea.Reset();
			});
			trigger.triggers.Add(end);
			// ドラッグ終了
			var decision = new EventTrigger.Entry();
			decision.eventID = EventTriggerType.EndDrag;
			decision.callback.AddListener((BaseEventData eventData) => {
				slideArea.Reset();
			});
			trigger.triggers.Add(decision);
			// ドラッグ
			var drag = new EventTrigger.Entry();
			drag.eventID = EventTriggerType.Drag;
			drag.callback.AddListener((BaseEventData eventData) => {
				slideArea.TouchMove();
				if (slideArea.SlideLeft())
				{
					onLeftSlide();
					slideArea.Reset();
				}
				else if (slideArea.SlideRight())
				{
					onRightSlide();
					slideArea.Reset();
				}
			});
			trigger.triggers.Add(drag);
		}

		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		// スキルエフェクト
		List<KeyValuePair<MaterialData.Type, int>> skillEffectTexture_ = new List<KeyValuePair<MaterialData.Type, int>>();
		/// <summary>
		/// skillEffectTexture_ records the type and card ID of each cut-in fetched here, so
		/// ReleaseSkillEffect can return them all.
		/// </summary>
		IEnumerator SkillEffectStep()
		{
			// スキル有効カードの取得
			var deck = userData_.NowDeck().AllCards(false);
			// A cut-in texture is loaded up front for each positive card ID in the current deck,
			// using the after variant when imageChange is set.
			var cardImages = new Dictionary<int, Texture2D>();
			foreach (var cardID in deck)
			{
				if (0 >= cardID)
				{
					continue;
				}
				// カットイン画像
				var card = userData_.haveCard[cardID];
				Texture2D image;
				if (card.imageChange)
				{
					image = materialData_.GetCardCutinAfter(cardID);
					skillEffectTexture_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CardCutinAfter, cardID));
				}
				else
				{
					image = materialData_.GetCardCutin(cardID);
					skillEffectTexture_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CardCutin, cardID));
				}
				cardImages[cardID] = image;
			}
			// 編成ウィンドウは非表示
			uioSelectDanceLayer_.gameObject.SetActive(false);
			// Hides the menus and both effect objects before the background intro, tag state 1,
			// plays.
			uioSelectDeckLayer_.gameObject.SetActive(false);
			skillEffectObj_L_.SetActive(false);
			skillEffectObj_R_.SetActive(false);
			var uio = uio_skill_activate_;
			uio.SetActive(true);
			// One frame is yielded before the intro animation is polled for completion.
			uio.ChangeSpotTag("ctl_background", 1, 0, true);
			uio.SetTextOutline("txt_skill_L", ConstData.COLOR_PINK, 2, 2);
			uio.SetTextOutline("txt_skill_R", ConstData.COLOR_PINK, 2, 2);
			yield return null;
			// アニメーション終了待ち
			while (!uio.IsFinishedAnimation("ctl_background"))
			{
				yield return null;
			}
			var skill_cnt = 0;
			// スキル演出
			foreach (var card_id in deck)
			{
				if (0 >= card_id)
				{
					continue;
				}
				var haveCard = userData_.haveCard[card_id];
				var texture = cardImages[card_id];
				// Cards alternate sides: the first, third and fifth skill cards show on the left
				// and the others on the right.
				if ((skill_cnt % 2) == 0)
				{
					// 左側に表示
					sound_.PlaySe(Sound.SeName.SKILL);
					uio.SetFontSize("txt_skill_L", 48);
					uio.SetText("txt_skill_L", haveCard.skillName);
					int i_l = 0;
					var left_texts = haveCard.skillFactorTexts;
					// Each skill-factor text fills a content row in turn, and rows below 2 left
					// unfilled are cleared.
					while (i_l < left_texts.Count)
					{
						uio.SetText(string.Format("txt_content_{0}_L", i_l + 1), left_texts[i_l]);
						++i_l;
					}
					while (i_l < 2)
					{
						uio.SetText(string.Format("txt_content_{0}_L", i_l + 1), string.Empty);
						++i_l;
					}
					uio.SetTexture("dummy_cutin_1_L", texture);
					uio.SetTexture("dummy_cutin_2_L", texture);
					uio.Update();
					uio.ChangeSpotTag("ctl_chara_L", 1, 0, true);
					//--------------------------------------------------------------------------
					skillEffectObj_L_.SetActive(false);
					// Turning the object off and on restarts the effect for each card on this
					// side.
					skillEffectObj_L_.SetActive(true);
					// 指定フレームまでか最大3秒待つ
					var wait = 3.0f;
					// The next card waits until the animation reaches frame 35 or 3 seconds pass,
					// whichever comes first.
					var frame = uio.FrameCount("ctl_chara_L");
					while (frame < 35 && 0 < wait)
					{
						yield return null;
						frame = uio.FrameCount("ctl_chara_L");
						wait -= Time.deltaTime;
					}
				}
				else
				{
					// 右側に表示
					sound_.PlaySe(Sound.SeName.SKILL);
					uio.SetFontSize("txt_skill_R", 48);
					uio.SetText("txt_skill_R", haveCard.skillName);
					int i_m = 0;
					var right_texts = haveCard.skillFactorTexts;
					while (i_m < right_texts.Count)
					{
						uio.SetText(string.Format("txt_content_{0}_R", i_m + 1), right_texts[i_m]);
						++i_m;
					}
					while (i_m < 2)
					{
						uio.SetText(string.Format("txt_content_{0}_R", i_m + 1), string.Empty);
						++i_m;
					}
					uio.SetTexture("dummy_cutin_1_R", texture);
					uio.SetTexture("dummy_cutin_2_R", texture);
					uio.Update();
					uio.ChangeSpotTag("ctl_chara_R", 1, 0, true);
					//--------------------------------------------------------------------------
					skillEffectObj_R_.SetActive(false);
					skillEffectObj_R_.SetActive(true);
					// 指定フレームまでか最大3秒待つ
					var wait = 3.0f;
					var frame = uio.FrameCount("ctl_chara_R");
					// Same frame-35 or 3-second wait as the left side.
					while (frame < 35 && 0 < wait)
					{
						yield return null;
						frame = uio.FrameCount("ctl_chara_R");
						wait -= Time.deltaTime;
					}
				}
				++skill_cnt;
			}
			// After a short pause, background tag state 3 plays the outro, which is awaited in the
			// same way as the intro.
			yield return new WaitForSeconds(0.1f);
			uio.ChangeSpotTag("ctl_background", 3, 0, true);
			yield return null;
			// アニメーション終了待ち
			while (!uio_skill_activate_.IsFinishedAnimation("ctl_background"))
			{
				yield return null;
			}
		}

		//--------------------------------------------------------------------------
		// カードマテリアル解放
		void ReleaseSkillEffect()
		{
			// Returns every cut-in texture recorded by SkillEffectStep to MaterialData.
			materialData_.ReleaseTypeValue(skillEffectTexture_);
		}

		//--------------------------------------------------------------------------
		//--------------------------------------------------------------------------
		// チュートリアルステップ 1000_2_0
		public IEnumerator Tutorial_step_1000_2_0()
		{
			// Builds the deck menu as Drive would, then calls ReleaseSpotArea on the deck layouts,
			// the same call FinishSelectDeck uses.
			var success = Init(false);
			if (!success)
			{
				yield break;
			}
			//--------------------------------------------------------------------------
			// 出撃メニュー
			InitSelectDeck();
			uio_party_choice_1_.ReleaseSpotArea();
			foreach (var uio in uio_party_choice_2_)
			{
				uio.ReleaseSpotArea();
			}
		}

		// チュートリアルステップ 1000_2_1
		public IEnumerator Tutorial_step_1000_2_1()
		{
			bool push = false;
			// Waits for a press on a freshly created edit button, then destroys that button.
			var button = UIHelper.CreateUIOButton(uio_party_choice_1_, "btn_form");
			button.onClick.AddListener(() => {
				push = true;
			});
			while (!push)
			{
				yield return null;
			}
			sound_.PlaySe(Sound.SeID.BUTTON);
			Util.DestroyGameObject(button.gameObject);
		}

		// チュートリアルステップ 1000_5_1
		public IEnumerator Tutorial_step_1000_5_1()
		{
			// Redraws deck info and thumbnails.
			UpdateDeckInfo();
			UpdateDeckImage();
			yield break;
		}

		// チュートリアルステップ 1100_0_0
		public IEnumerator Tutorial_step_1100_0_0()
		{
			// Sets up both the dance list and the deck menu, then calls ReleaseSpotArea on the
			// deck layouts as in step 1000_2_0.
			var success = Init(false);
			if (!success)
			{
				yield break;
			}
			//--------------------------------------------------------------------------
			// ダンス
			InitSelectDance();
			// 出撃メニュー
			InitSelectDeck();
			uio_party_choice_1_.ReleaseSpotArea();
			foreach (var uio in uio_party_choice_2_)
			{
				uio.ReleaseSpotArea();
			}
		}

		// チュートリアルステップ 1100_0_1
		public IEnumerator Tutorial_step_1100_0_1(Tutorial.SelectDance func)
		{
			bool push = false;
			var button = UIHelper.CreateUIOButton(uio_party_choice_1_, "btn_start");
			button.onClick.AddListener(() => {
				push = true;
			});
			while (!push)
			{
				yield return null;
			}
			sound_.PlaySe(Sound.SeID.OK);
			Util.DestroyGameObject(button.gameObject);

			// Passes the dance chosen by UpdateDanceList to the tutorial callback.
			func(selectDanceID);
		}

		// チュートリアルステップ 1100_0_2
		public IEnumerator Tutorial_step_1100_0_2()
		{
			// Plays the cut-in sequence for the current deck.
			yield return SkillEffectStep();
		}
	}
}
