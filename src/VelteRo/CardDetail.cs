/*
 * Shows the details of one owned card, chosen through `userData_.tempSelectCard`, and runs its
 * menu actions: zoom, selling copies, growth, stories and switching the artwork. `Awake` places
 * the scene's cameras above those already present and finds the layers. `Drive` loads the UIO
 * layouts, then runs `DetailStep` until the return button is pressed. If the card's image-change
 * flag differs from its value at `Awake`, `Drive` then reports the flag to the server. Button
 * callbacks only store a request in `detailExec_` or `saleExec_`, and a coroutine polls that field
 * each frame, runs the matching step, then resets it to `NONE`. `Release` tears down the avatar,
 * any open sub-scenes, the cached card textures and the UIO layouts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using jp_co_norterix_data;

namespace VelteRo
{
	public class CardDetail : SubScene
	{
		/// <summary>
		/// Requests written by button and drag callbacks and read once per frame by `DetailStep`.
		/// `NONE` means nothing is pending.
		/// </summary>
		enum DetailExec
		{
			NONE,
			RETURN,
			ADD_MONEY,
			ADD_DIA,
			SALE,
			GROW,
			STORY,
			SLIDE,
			ZOOM,
		};

		MasterData masterData_;

		MaterialData materialData_;

		UserData userData_;

		Sound sound_;

		/// <summary>
		/// Card id copied from `userData_.tempSelectCard` in `Awake`. It is the key into
		/// `haveCard`, the card master and both texture caches.
		/// </summary>
		int selectCard_;

		/// <summary>
		/// The card's `imageChange` flag as it was at `Awake`. `Drive` compares it with the live
		/// flag after the menu closes, so the server call is made only when the shown artwork was
		/// switched.
		/// </summary>
		bool isChangeImage_;
	
		//=========
		// UIObject
		//=========
		
		// Prefab
		GameObject uioPrefab_;
		Sprite defaultSprite_;

		// UICanvas
		CanvasScaler	uiCanvasScaler_;
		RectTransform	uioCardDetailLayer_;

		// ZoomCanvas
		CanvasScaler uiZoomCanvasScaler_;

		RectTransform	uioZoomLayer_;

		RectTransform	zoomCardLayer_;

		RectTransform	uioDialogLayer_;
		
		// UIO

		UIOZipArchive					uio_cardList_archive_;
		/// <summary>
		/// Textures created in `LoadUIO`, freed together in `ReleaseUIO`.
		/// </summary>
		List<Texture2D>					bgTexture_ = new List<Texture2D>();
		UIOHelper						uio_cardDetail_;
		UIOHelper						uio_cardDetail2_;

		UIOHelper						uio_cardLimitover_;
		UIOHelper						uio_sale_dialog_1_;
		UIOHelper						uio_sale_dialog_2_;
		
		//=========
		// Avatar
		//=========

		// カメラ
		Camera							avatarCamera_;

		// レイヤ
		Transform						avatarLayer_;

		GameObject						avatarObj_;
		CharaModel						avatar_;
		/// <summary>
		/// The avatar-building coroutine while it runs. `CreateAvatar` clears it when it finishes,
		/// so `ReleaseAvatar` stops only a coroutine that is still in progress.
		/// </summary>
		System.Collections.IEnumerator	avatarLoad_;

		// Camera
		Camera							bgCamera_;
		Camera							bgEffectCamera_;
		RectTransform					bgRect_;
		Transform						bgEffectTf_;

		// Scene
		List<SubScene>					subScenes_ = new List<SubScene>();

		/// <summary>
		/// Story entries unlocked for this card, then all story entries for it. `UpdateDetail`
		/// recomputes both, and the `STORY` branch of `DetailStep` chooses between the story screen
		/// and the two dialogs from them.
		/// </summary>
		int								cardStoryCount_;
		int								cardStoryTotalCount_;

		/// <summary>
		/// Large card images cached per card id, for the base and the after artwork. Each key
		/// stored here is handed back to `materialData_` in `ReleaseCardSprite`.
		/// </summary>
		Dictionary<int, Texture>		cardLargeSpriteDict_ = new Dictionary<int, Texture>();
		Dictionary<int, Texture>		cardLargeAfterSpriteDict_ = new Dictionary<int, Texture>();

		DetailExec		detailExec_ = DetailExec.NONE;
		
		/// <summary>
		/// Releases every sub-scene still listed in `subScenes_`.
		/// </summary>
		void ReleaseSubScene()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}

		/// <summary>
		/// If the root has not booted, this starts the boot and returns before any field is set.
		/// The lookups below run only once the root reports booted.
		/// </summary>
		void Awake()
		{
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}

			// Data
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			selectCard_ = userData_.tempSelectCard;
			// Reads the selected card from the owned cards. This assumes `tempSelectCard` names a
			// card the user has.
			HaveCard haveCard = userData_.haveCard [selectCard_];

			// 画像切り替えフラグ
			isChangeImage_ = haveCard.imageChange;
			
			Transform cameraTf = transform.Find("Camera");

			// Each of the five cameras gets this offset added to its depth and the same viewport
			// rect.
			float depthOffset = Util.LargestCameraDepth();

			Rect viewport = Util.ScreenViewPort();

			// ======
			// Camera
			// ======

			bgCamera_ = cameraTf.Find("BgCamera").GetComponent<Camera> ();
			bgCamera_.depth += depthOffset;
			bgCamera_.rect = viewport;

			bgEffectCamera_ = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera_.depth += depthOffset;
			bgEffectCamera_.rect = viewport;

			// UIカメラ
			Camera uiCamera = cameraTf.Find ("UICamera").GetComponent<Camera>();
			uiCamera.depth += depthOffset;
			uiCamera.rect = viewport;

			// アバター表示用カメラ
			avatarCamera_ = cameraTf.Find ("AvatarCamera").GetComponent<Camera>();
			avatarCamera_.depth += depthOffset;
			avatarCamera_.rect = viewport;

			Camera uiZoomCamera = cameraTf.Find ("ZoomCamera").GetComponent<Camera>();
			uiZoomCamera.depth += depthOffset;
			uiZoomCamera.rect = viewport;

			// UI背景
			bgRect_ = transform.Find ("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();

			// UI背景エフェクト
			bgEffectTf_ = transform.Find ("BgEffect");
			
			// UIカンバス
			Transform uiCanvas = transform.Find ("UICanvas");
			
			uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler> ();

			Transform uiRectMask = uiCanvas.Find("RectMask");
			
			uioCardDetailLayer_ = uiRectMask.Find("UIO_Detail").GetComponent<RectTransform>();

			// アバターレイヤー
			avatarLayer_ = transform.Find ("Avatar3D/Scroll");
			
			Transform uiZoomCanvas = transform.Find("ZoomCanvas");

			uiZoomCanvasScaler_ = uiZoomCanvas.GetComponent<CanvasScaler>();

			Transform uiZoomRectMask = uiZoomCanvas.Find("RectMask");

			uioZoomLayer_ = uiZoomRectMask.Find("UIO_Zoom").GetComponent<RectTransform>();

			zoomCardLayer_ = uiZoomRectMask.Find ("ZoomCard").GetComponent<RectTransform>();

			uioDialogLayer_ = uiZoomRectMask.Find ("UIO_Dialog").GetComponent<RectTransform>();
		}

		/// <summary>
		/// Stops the avatar first, then closes open sub-scenes, returns cached card images and
		/// frees UIO layouts and background textures.
		/// </summary>
		public override void Release()
		{
			ReleaseAvatar();

			ReleaseSubScene();

			ReleaseCardSprite();

			ReleaseUIO();
		}

		/// <summary>
		/// `LoadUIO` must run before `DetailStep`, whose `InitDetail` wires buttons on the loaded
		/// layouts. `CardEv` runs only after the user leaves, and only if the flag changed.
		/// </summary>
		public override System.Collections.IEnumerator Drive()
		{
			LoadUIO();

			yield return DetailStep();

			HaveCard haveCard = userData_.haveCard[selectCard_];

			if (isChangeImage_ != haveCard.imageChange) {
				yield return CardEv();
			}
		}

		public override void SetActive(bool isActive)
		{
			uiCanvasScaler_.gameObject.SetActive (isActive);
		}

		/// <summary>
		/// Returns `false` at once when no archive is available, leaving every layout unset. Each
		/// layout is looked up by file name in the archive dictionary. The detail and limit-over
		/// layouts go on the UI canvas, and the zoom and both sale dialogs on the zoom canvas. All
		/// except the main detail start hidden.
		/// </summary>
		bool LoadUIO()
		{
			// UIOアーカイブ
			uio_cardList_archive_ = UIOZipDataHolder.CreateCardDetail ();
			if (uio_cardList_archive_ == null) {
				return false;
			}

			Dictionary<string, byte[]> archive = uio_cardList_archive_.archive;
			Texture[] textures = uio_cardList_archive_.textures;
			
			// Prefab
			uioPrefab_ = UIOHelper.UIOPrefab ();

			// デフォルトスプライト
			defaultSprite_ = Util.LoadDefaultSprite ();
			
			// カード詳細


			string detailUio = "card_detail_1.uio";

			uio_cardDetail_ = UIOHelper.LoadBinary (detailUio, archive[detailUio], uiCanvasScaler_, uioCardDetailLayer_, uioPrefab_, false);
			
			uio_cardDetail_.Setup (textures);

			// Needs `uio_cardDetail_` already set up, because it writes the money numbers into
			// that layout.
			UpdateMoney();

			string genkaitoppa = "card_genkaitoppa.uio";
			uio_cardLimitover_ = UIOHelper.LoadBinary ( genkaitoppa, archive[genkaitoppa], uiCanvasScaler_, uioCardDetailLayer_, uioPrefab_, false);
			uio_cardLimitover_.Setup (textures);
			uio_cardLimitover_.SetActive(false);

			string detailUio2 = "card_detail_2.uio";
			uio_cardDetail2_ = UIOHelper.LoadBinary (detailUio2, archive[detailUio2], uiZoomCanvasScaler_, uioZoomLayer_, uioPrefab_, false);

			uio_cardDetail2_.Setup (textures);

			// 拡大
			uio_cardDetail2_.SetActive (false);

			string saleDialog1 = "sale_dialog_1.uio";
			uio_sale_dialog_1_ = UIOHelper.LoadBinary (saleDialog1, archive[saleDialog1], uiZoomCanvasScaler_, uioDialogLayer_, uioPrefab_, false);
			uio_sale_dialog_1_.Setup (textures);
			uio_sale_dialog_1_.SetActive(false);

			string saleDialog2 = "sale_dialog_2.uio";
			uio_sale_dialog_2_ = UIOHelper.LoadBinary (saleDialog2, archive[saleDialog2], uiZoomCanvasScaler_, uioDialogLayer_, uioPrefab_, false);
			uio_sale_dialog_2_.Setup (textures);
			uio_sale_dialog_2_.SetActive(false);

			// 壁紙
			Texture2D bgTexture = Util.CreateTexture2D (Util.LoadCacheFile (FileName.UIOBg (FileName.UIO_Event)), FilterMode.Bilinear);

			RawImage bgImage = bgRect_.GetComponent<RawImage> ();
			bgImage.texture = bgTexture;
			bgTexture_.Add(bgTexture);

			return true;
		}

		/// <summary>
		/// Hides or shows both background cameras, the background image and the effect object
		/// together. Sub-scene steps use it to pause the background.
		/// </summary>
		void SetActiveBgEffect(bool isActive)
		{
			bgCamera_.gameObject.SetActive(isActive);
			bgEffectCamera_.gameObject.SetActive(isActive);
			bgRect_.gameObject.SetActive(isActive);
			bgEffectTf_.gameObject.SetActive(isActive);
		}

		/// <summary>
		/// Releases the layouts by reference, then the background textures.
		/// </summary>
		void ReleaseUIO()
		{
			UIOHelper.Release (ref uio_cardDetail_);
			UIOHelper.Release (ref uio_cardLimitover_);
			UIOHelper.Release (ref uio_cardDetail2_);
			UIOHelper.Release (ref uio_sale_dialog_1_);
			UIOHelper.Release (ref uio_sale_dialog_2_);

			UIHelper.ReleaseTextures (bgTexture_);
		}

		/// <summary>
		/// Main menu loop. Each frame it handles at most one pending request, waiting for that step
		/// to finish, then clears the request. Only `RETURN` leaves the loop.
		/// </summary>
		System.Collections.IEnumerator DetailStep()
		{
			// 開くSE
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);

			InitDetail ();

			// Fetched once. The `SLIDE` and `GROW` branches read and change this same object.
			HaveCard haveCard = userData_.haveCard[selectCard_];

			while (true) {
				if (detailExec_ != DetailExec.NONE) {
					if (detailExec_ == DetailExec.RETURN) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (detailExec_ == DetailExec.ADD_MONEY) {
						yield return TradeDialogStep ();
					} else if (detailExec_ == DetailExec.ADD_DIA) {
						yield return PaymentDialogStep ();
					} else if (detailExec_ == DetailExec.ZOOM) {
						yield return ZoomStep ();
					} else if (detailExec_ == DetailExec.SLIDE) {
						sound_.PlaySe ( Sound.SeID.LIST_MOVE );
						// Plays the transition toward the other artwork, which is 1 while the
						// after image shows and 2 otherwise. After the flag toggles below, this
						// tag matches the resting value `UpdateDetail` would set.
						uio_cardDetail_.ChangeSpotTag ("pattern_awak", haveCard.imageChange ? 1 : 2, 0, true);

						while( ! uio_cardDetail_.IsFinishedAnimation("pattern_awak") ) {
							yield return null;
						}

						// The flag flips only after the animation ends, so a drag during the
						// animation cannot see a half-switched state.
						haveCard.ImageChange(! haveCard.imageChange);
					} else if (detailExec_ == DetailExec.SALE) {
						// 売りに出せるか判定
						if (1 < userData_.haveCard [selectCard_].count) {
							yield return SaleStep();

							UpdateMoney ();
							UpdateDetail ();
						} else {
							yield return DialogStep(ConstText.CardCannotSale(), 18);
						}
					} else if (detailExec_ == DetailExec.GROW) {
						yield return GrowStep();

						// Growth may have changed `exceed`, so the artwork pattern is set again.
						// That is 0 without it, otherwise 2 for after art and 1 for base art.
						if (haveCard.exceed) {
							uio_cardDetail_.ChangeSpotTag ("pattern_awak", haveCard.imageChange ? 2 : 1, 0, true);
						} else {
							uio_cardDetail_.ChangeSpotTag ("pattern_awak", 0, 0, true);
						}
					} else if (detailExec_ == DetailExec.STORY) {
						// With unlocked stories it opens the story menu. If stories exist but none
						// is unlocked it shows the limited message, and if the card has none it
						// shows the nothing message.
						if( 0 < cardStoryCount_ ) {
							yield return StoryStep ();
						}
						else if( 0 < cardStoryTotalCount_ ) {
							yield return DialogStep (ConstText.CardStoryLimited(), 18);
						}
						else {
							yield return DialogStep(ConstText.CardStoryNothing(), 18);
						}
					}

					// Cleared after the step ends, so clicks made during a step are overwritten
					// and not queued.
					detailExec_ = DetailExec.NONE;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Resets the count and the layout tags, wires every button to a `detailExec_` request,
		/// sets up the swipe area, then builds the avatar and fills in the card data.
		/// </summary>
		void InitDetail()
		{
			UIOHelper uio = uio_cardDetail_;
			HaveCard haveCard = userData_.haveCard[selectCard_];

			// ストーリーカウント
			cardStoryCount_ = 0;
			cardStoryTotalCount_ = 0;

			// スキルレベルUP演出の初期化
			uio.ChangeSpotTag("ctl_gentotsu", 2, 0, true);

			// カードレベル演出を初期化
			uio.ChangeSpotTag("road_clear", 6, 0, true);

			// 超えられるボタンの状態を初期化
			uio.ChangeSpotTag("btn_levelup", 3, 0, true);

			// 戻るボタン
			UIOButton returnButton = UIHelper.CreateUIOButton (uio, "btn_return", 0);

			// Existing listeners are removed first so a button never sends its request twice.
			returnButton.onClick.RemoveAllListeners ();
			returnButton.onClick.AddListener ( () => { 
				detailExec_ = DetailExec.RETURN;
			});
			
			// 円マーク追加 
			Button plus1 = UIHelper.CreateButton ( uio.CreateSpotObject("bt_plus_01") ); 
			plus1.onClick.RemoveAllListeners ();
			plus1.onClick.AddListener ( () => { 
				detailExec_ = DetailExec.ADD_MONEY;
			});

			// ダイヤマーク追加
			Button plus2 = UIHelper.CreateButton ( uio.CreateSpotObject("bt_plus_02") ); 
			plus2.onClick.RemoveAllListeners ();
			plus2.onClick.AddListener ( () => { 
				detailExec_ = DetailExec.ADD_DIA;
			});

			// スライド処理
			SlideArea slideArea = new SlideArea();

			GameObject slide = uio.CreateSpotObject ("pattern_awak");

			EventTrigger trigger = UIHelper.CreateEventTrigger (slide);

			EventTrigger.Entry entryTouchStart = new EventTrigger.Entry();
			entryTouchStart.eventID = EventTriggerType.PointerDown;
			entryTouchStart.callback.AddListener ( ( eventData ) => { slideArea.TouchStart (); } );
			trigger.triggers.Add (entryTouchStart);

			EventTrigger.Entry entryTouchEnd = new EventTrigger.Entry();
			entryTouchEnd.eventID = EventTriggerType.PointerUp;
			entryTouchEnd.callback.AddListener ( ( eventData ) => { slideArea.Reset (); } );
			trigger.triggers.Add (entryTouchEnd);

			EventTrigger.Entry entryTouchExit = new EventTrigger.Entry();
			entryTouchExit.eventID = EventTriggerType.PointerExit;
			entryTouchExit.callback.AddListener ( ( eventData ) => { slideArea.Reset (); } );
			trigger.triggers.Add (entryTouchExit);

			EventTrigger.Entry entryTouchMove = new EventTrigger.Entry ();
			entryTouchMove.eventID = EventTriggerType.Drag;
			entryTouchMove.callback.AddListener ((eventData) => {
				// Swiping is ignored until the card has `exceed`. A left swipe asks to switch only
				// while the base art shows, and a right swipe only while the after art shows. The
				// area is reset after a request so one drag yields one switch.
				if( haveCard.exceed )
				{
					slideArea.TouchMove ();

					if (slideArea.SlideLeft ()) {
						if (!haveCard.imageChange) {
							detailExec_ = DetailExec.SLIDE;
							slideArea.Reset ();
						}
					}
					else if (slideArea.SlideRight ()) {
						if (haveCard.imageChange) {
							detailExec_ = DetailExec.SLIDE;
							slideArea.Reset ();
						}
					}
				}
			});
			trigger.triggers.Add (entryTouchMove);

			// 拡大
			Button enlarge = UIHelper.CreateButton( uio.CreateSpotObject("btn_enlarge") );
			enlarge.onClick.RemoveAllListeners ();
			enlarge.onClick.AddListener ( () => { detailExec_ = DetailExec.ZOOM; });

			// 売りにだす
			// 状態を初期化
			uio.ChangeSpotTag ("ctl_sale", 0, 0, true);
			UIOButton sale = UIHelper.CreateUIOButton(uio, "ctl_sale", 0);
			sale.onClick.RemoveAllListeners ();
			sale.onClick.AddListener ( () => { detailExec_ = DetailExec.SALE; });

			// スキル
			if (0 < haveCard.master.chara_id) {
				UIOButton grow = UIHelper.CreateUIOButton(uio, "btn_ability", 0);
				grow.onClick.RemoveAllListeners ();
				grow.onClick.AddListener (() => { detailExec_ = DetailExec.GROW; });
			}

			// ストーリー
			UIOButton story = UIHelper.CreateUIOButton(uio, "btn_story", 0);
			story.onClick.RemoveAllListeners ();
			story.onClick.AddListener ( () => { detailExec_ = DetailExec.STORY; });


			// アバター初期化
			InitAvatar();

			// 詳細表示
			UpdateDetail();
		}

		void UpdateMoney()
		{
			uio_cardDetail_.SetNumber ("num_gamemoney", userData_.money);
			uio_cardDetail_.SetNumber ("num_realmoney", userData_.coin);
		}

		/// <summary>
		/// Rebuilds every detail field from the current card state. It runs after init, after a
		/// sale, after growth and after stories.
		/// </summary>
		void UpdateDetail()
		{
			// 詳細を更新
			UIOHelper			uio = uio_cardDetail_;
			HaveCard haveCard = userData_.haveCard [selectCard_];

			MCardGrow mCardGrow = MCardGrow.Create (selectCard_);

			// Loads the image only on first use for this id, so repeated refreshes reuse the
			// cached texture.
			if (!cardLargeSpriteDict_.ContainsKey (selectCard_)) {
				cardLargeSpriteDict_ [selectCard_] = materialData_.GetCardImageLarge (selectCard_);
			}
			uio.SetTexture ("dummy_card_bef", cardLargeSpriteDict_ [selectCard_]);

			// The after image is loaded and the awake pattern used only when the card allows image
			// change. Otherwise the pattern is forced to 0.
			if (haveCard.enableImageChange) {
				// 限界突破
				if (!cardLargeAfterSpriteDict_.ContainsKey (selectCard_)) {
					cardLargeAfterSpriteDict_ [selectCard_] = materialData_.GetCardImageLargeAfter (selectCard_);
				}

				uio.SetTexture ("dummy_card_aft", cardLargeAfterSpriteDict_ [selectCard_]);

				if (haveCard.exceed) {
					uio.ChangeSpotTag ("pattern_awak", haveCard.imageChange ? 2 : 1, 0, true);
				} else {
					uio.ChangeSpotTag ("pattern_awak", 0, 0, true);
				}
			} else {
				// 画像なし
				uio.ChangeSpotTag ("pattern_awak", 0, 0, true);
			}
			
			// タイトル
			uio.SetText ("txt_cerd_title", haveCard.master.Name());

			// クロスフェード
			uio.ChangeSpotTag ("pattern_name", haveCard.chara_id - 1, 0, true);

			// 所持枚数
			uio.SetText ("txt00003", "×" + haveCard.count);

			// 経験値
			int grow_rate = 0;
			// Growth percentage uses integer math, multiplying before dividing. With 3 of 8
			// entries owned, 100*3/8 = 37. The guard avoids dividing by zero when the card has no
			// growth table.
			if ( 0 < haveCard.master.chara_id && 0 < mCardGrow.dict.Count ) {
				grow_rate = 100 * haveCard.grow_ids.Count / mCardGrow.dict.Count;
			}
			uio.SetNumber ("num00001", grow_rate);
			
			// LvUP残り回数
			int growCount = haveCard.GrowCount (mCardGrow);
			// The badge shows only when `GrowCount` is above zero.
			if (growCount > 0) {
				// 赤数表示
				uio.ChangeSpotTag ("onoff_bage", 1);

				uio.SetNumber("num00002", growCount, 9);
			} else {
				// 非表示
				uio.ChangeSpotTag ("onoff_bage", 0);
			}

			// ストーリカウント
			cardStoryCount_ = 0;
			cardStoryTotalCount_ = 0;
			// Only growth entries with a positive `story` count. An entry counts as unlocked when
			// its id is among the card's `grow_ids`.
			foreach (var elem in mCardGrow.dict) {
				int id = elem.Key;
				MCardGrow.One masterOne = elem.Value;

				if (masterOne.story > 0) {
					cardStoryTotalCount_++;

					if (haveCard.grow_ids.Contains (id)) {
						cardStoryCount_++;
					}
				}
			}

			// ストーリー開放数
			uio.SetNumber("num_story_1", cardStoryCount_, 9);
			uio.SetNumber("num_story_2", cardStoryTotalCount_, 9);

			// スペシャルスキル表示
			uio.SetText ("txt_specialskil", haveCard.skillName);
			// The level is shown one above the stored value, so a stored 0 displays as 1.
			uio.SetNumber ("num_skill_level", haveCard.skillLv  + 1);
			uio.SetText ("txt_content_02", haveCard.skillFactorText);

			uio.Update ();
		}

		/// <summary>
		/// Returns every cached image by id before clearing, for both caches.
		/// </summary>
		void ReleaseCardSprite()
		{
			foreach (KeyValuePair<int, Texture> pair in cardLargeSpriteDict_) {
				materialData_.ReleaseCardImageLarge(pair.Key);
			}
			cardLargeSpriteDict_.Clear ();

			foreach (KeyValuePair<int, Texture> pair in cardLargeAfterSpriteDict_) {
				materialData_.ReleaseCardImageLargeAfter(pair.Key);
			}
			cardLargeAfterSpriteDict_.Clear ();
		}


		// アバター表示
		void InitAvatar()
		{
			// A card with no avatar id of its own, that is 0 or below, uses its character's
			// default avatar.
			MCard.One mCardOne = masterData_.mCard.Get (selectCard_);
			
			int avatar_id = mCardOne.avatar_id;
			
			// ファン衣装がない場合はデフォルトアバター選択
			if (avatar_id <= 0) {
				avatar_id = masterData_.mChara.Get (mCardOne.chara_id).default_avatar;
			}
			
			RequestCreatingAvatar (avatar_id);
		}

		/// <summary>
		/// Any earlier avatar or load is torn down first, so only one exists at a time. An id of 0
		/// or less leaves no avatar.
		/// </summary>
		void RequestCreatingAvatar (int avatar_id)
		{
			ReleaseAvatar ();
			
			if ( avatar_id <= 0 ) {
				return;
			}
			
			avatarLoad_ = CreateAvatar (avatar_id);
			StartCoroutine (avatarLoad_);
		}
		
		/// <summary>
		/// Parents a new object under the avatar layer, builds the model without a shadow, and
		/// moves it to the layer drawn after 2D effects. It then plays a random motion and sets the
		/// pose. `avatarLoad_` is cleared at the end to mark loading done.
		/// </summary>
		System.Collections.IEnumerator CreateAvatar (int avatar_id)
		{
			// アバターオブジェクトを作成
			avatarObj_ = new GameObject ();
			avatarObj_.name = "PickupAvatar";
			avatarObj_.transform.SetParent (avatarLayer_);
			
			// 作成モデルの設定
			CharaModel.ModelSetting setting = new CharaModel.ModelSetting ();
			setting.shadow = false;
			
			// アバター作成
			avatar_ = new CharaModel ();
			yield return avatar_.CreateDancer (this, avatar_id, avatarObj_.transform, setting);
			
			// レイヤ設定
			avatar_.SetLayer (ConstData.After2DEffectLayerName);
			
			string[] motions = {
				ConstData.CHARA_MTN_STAND,
				ConstData.CHARA_MTN_STAND,
				ConstData.CHARA_MTN_WALK,
				ConstData.CHARA_MTN_SEARCH
			};
			string[] faceMotions = {
				ConstData.CHARA_FACE_MTN_NORMAL,
				ConstData.CHARA_FACE_MTN_SMILE,
				ConstData.CHARA_FACE_MTN_NORMAL,
				ConstData.CHARA_FACE_MTN_NORMAL
			};
			// The two arrays are parallel, so one index picks a body motion and its face together.
			// Index 1 pairs standing with a smile.
			int rand = Util.RandInt (0, motions.Length - 1);
			
			// モーション再生
			avatar_.Play (motions[rand]);
			avatar_.FacePlay (faceMotions[rand]);
			
			// 表示調整
			avatarObj_.transform.position = Vector3.zero;
			avatarObj_.transform.eulerAngles = new Vector3 (10f, 0f, 0f);
			avatarObj_.transform.localScale = Vector3.one;
			
			avatarLoad_ = null;
		}
		
		/// <summary>
		/// Each part is released only if present and then set to null, so repeated calls are
		/// harmless.
		/// </summary>
		void ReleaseAvatar ()
		{
			if (null != avatarLoad_) {
				StopCoroutine (avatarLoad_);
				avatarLoad_ = null;
			}
			
			if (null != avatar_) {
				avatar_.Release ();
				avatar_ = null;
			}
			
			if (null != avatarObj_) {
				Util.DestroyGameObject (avatarObj_);
				avatarObj_ = null;
			}
		}

		/// <summary>
		/// Copies the card spot onto the zoom layer with the artwork now shown, turns it 90 degrees
		/// and scales it to fill the screen. It waits for the return tap, then animates back and
		/// destroys the copy.
		/// </summary>
		System.Collections.IEnumerator ZoomStep()
		{
			sound_.PlaySe(Sound.SeID.BUTTON);

			HaveCard haveCard = userData_.haveCard[selectCard_];

			// 生成
			GameObject imageObj = uio_cardDetail_.CreateSpotObject ("dummy_card_bef", zoomCardLayer_, false);
			{
				RawImage rawImage = imageObj.AddComponent<RawImage> ();

				Texture tex = null;

				if (haveCard.imageChange) {
					if (!cardLargeAfterSpriteDict_.ContainsKey (selectCard_)) {
						cardLargeAfterSpriteDict_ [selectCard_] = materialData_.GetCardImageLargeAfter (selectCard_);  
					}
					tex = cardLargeAfterSpriteDict_ [selectCard_];
				} else {
					if (!cardLargeSpriteDict_.ContainsKey (selectCard_)) {
						cardLargeSpriteDict_ [selectCard_] = materialData_.GetCardImageLarge (selectCard_);
					}
					tex = cardLargeSpriteDict_ [selectCard_];
				}
				rawImage.texture = tex;
				rawImage.raycastTarget = false;
			}
			
			uio_cardDetail2_.SetActive (true);

			RectTransform rectTf = imageObj.GetComponent<RectTransform> ();
			
			Vector2 defaultPos = rectTf.anchoredPosition;

			// The card is turned 90 degrees, so its height must fit 1280 and its width 720, and
			// the smaller ratio keeps it all visible. A 400x600 card gives min(1280/600 = 2.13,
			// 720/400 = 1.8) = 1.8.
			float scale = Util.SmallOf ( 1280f / rectTf.sizeDelta.y, 720f / rectTf.sizeDelta.x );
			
			// Continuing that example, the target is x = 640 - 600*1.8/2 = 100 and y = -400*1.8 =
			// -720.
			Vector2 targetPos = new Vector2 ( 640f - rectTf.sizeDelta.y * scale / 2f, - rectTf.sizeDelta.x * scale);
			
			uio_cardDetail_.ChangeSpotTag ("move_zoom", 1, 0, true);

			// The card's own turn and the layout's `move_zoom` animation run at once. The loop
			// below then waits for whichever is still going.
			yield return RotateZoomCard (rectTf, targetPos, 90f, scale);
			
			while (!uio_cardDetail_.IsFinishedAnimation("move_zoom")) {
				yield return null;
			}
			
			uio_cardDetail_.ChangeSpotTag ("move_zoom", 2, 0, true);

			//==========
			// 戻るボタン
			//==========
			{
				bool push = false;


				// A full-screen box in the zoom layout acts as the close button, and the flag
				// captured by its listener ends the wait.
				GameObject returnButton = uio_cardDetail2_.CreateSpotObject ("box00000", false);

				Button returnButtonComp = UIHelper.CreateButton (returnButton);
				returnButtonComp.onClick.AddListener (() =>
				{
					push = true;
				});

				while (!push) {
					yield return null;
				}


				// 解放
				sound_.PlaySe ( Sound.SeID.CANCEL );

				Util.DestroyGameObject (returnButton);
			}


			
			// Plays the return animation and turns the card back to its original position, angle 0
			// and scale 1.
			uio_cardDetail_.ChangeSpotTag ("move_zoom", 3, 0, true);
			yield return RotateZoomCard (rectTf, defaultPos, 0f, 1f);
			
			while (!uio_cardDetail_.IsFinishedAnimation("move_zoom")) {
				yield return null;
			}
			
			uio_cardDetail_.ChangeSpotTag ("move_zoom", 0, 0, true);
			
			// カードオブジェクト削除
			Util.DestroyGameObject (imageObj);
			uio_cardDetail2_.SetActive (false);
		}
		
		/// <summary>
		/// Moves, turns and scales linearly over 0.2 seconds. The full change is measured once from
		/// the start, and each frame adds the share `deltaTime/0.2` of it. For a 90-degree turn at
		/// 0.05-second frames that is 22.5 degrees per frame. The final assignments snap to the
		/// exact target, removing any overshoot from the last frame.
		/// </summary>
		System.Collections.IEnumerator RotateZoomCard( RectTransform rect, Vector2 position, float angle, float scale )
		{
			Vector2 subPosition = position - rect.anchoredPosition;
			float subAngle = angle - rect.localEulerAngles.z;
			float subScale = scale - rect.localScale.x;
			
			float maxTime = 0.2f;
			float time = maxTime;
			
			while( 0f < time ) {
				yield return null;
				
				float delta = Time.deltaTime;
				float rate = delta / maxTime;
				
				rect.anchoredPosition += subPosition * rate;
				rect.localEulerAngles += new Vector3 (0f, 0f, subAngle) * rate;
				rect.localScale += new Vector3 (subScale, subScale, subScale) * rate;
				
				time -= delta;
			}
			
			rect.anchoredPosition = position;
			rect.localEulerAngles = new Vector3 (0f, 0f, angle);
			rect.localScale = new Vector3 (scale, scale, scale);
		}

		/// <summary>
		/// Hides this scene's UI, background and 2D renderers while the growth scene runs, then
		/// restores them. It refreshes money and details, since growth can change both.
		/// </summary>
		System.Collections.IEnumerator GrowStep()
		{
			uiCanvasScaler_.gameObject.SetActive(false);

			// 背景も停止
			SetActiveBgEffect(false);

			GameObject obj = SubScene.Create(SubScene.Name.CardGrow);

			CardGrow script = obj.GetComponent<CardGrow>();
			subScenes_.Add(script);

			Util.ControlRenderer2D(gameObject, false);

			script.SetParent ( this );

			yield return script.Drive();

			Util.ControlRenderer2D(gameObject, true);

			UpdateMoney();

			// Removed from `subScenes_` once released, so `Release` does not release it again.
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			uiCanvasScaler_.gameObject.SetActive(true);

			// 背景も再生
			SetActiveBgEffect(true);

			// カード情報を再表示
			UpdateDetail();
		}

		/// <summary>
		/// Like `GrowStep`, but the story menu opens straight on this card's character and card,
		/// and the background stays active.
		/// </summary>
		System.Collections.IEnumerator StoryStep()
		{
			HaveCard haveCard = userData_.haveCard [selectCard_];

			uiCanvasScaler_.gameObject.SetActive(false);

			GameObject obj = SubScene.Create(SubScene.Name.StoryMenu);

			StoryMenu script = obj.GetComponent<StoryMenu>();
			subScenes_.Add(script);
			script.DiarectCharaCardID (haveCard.chara_id, selectCard_);

			Util.ControlRenderer2D(gameObject, false);

			script.SetParent (this);

			yield return script.Drive();

			Util.ControlRenderer2D(gameObject, true);

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			uiCanvasScaler_.gameObject.SetActive(true);

			// カード情報を再表示
			UpdateDetail();
		}

		// 売却フロー
		enum SaleExec
		{
			NONE,
			CLOSE,
			SALE,
			PLUS,
			MINUS,
		};

		SaleExec saleExec_;

		/// <summary>
		/// Number of copies to sell. It stays between 1 and count minus 1, wrapping at both ends.
		/// </summary>
		int sale_cnt_;

		/// <summary>
		/// Shows the quantity dialog and polls `saleExec_` each frame. Close ends with no sale.
		/// Confirming runs `CardSale` and then ends whatever the server answers.
		/// </summary>
		System.Collections.IEnumerator SaleStep()
		{
			// 開くSE
			sound_.PlaySe (Sound.SeID.OPEN_DIALOG);

			InitSale ();
			
			while (true) {
				if (saleExec_ != SaleExec.NONE) {
					if( saleExec_ == SaleExec.CLOSE ) {
						sound_.PlaySe ( Sound.SeID.CANCEL );
						break;
					} 
					else if( saleExec_ == SaleExec.PLUS ) {
						sound_.PlaySe ( Sound.SeID.COUNT );
						int had = userData_.haveCard[selectCard_].count;
						// Counting up past the limit wraps to 1. With 4 copies, 3 becomes 1.
						// Nothing changes when only one copy is held.
						if( 1 < had ) {
							sale_cnt_ ++;

							// 繰り返し
							if( had <= sale_cnt_ ) {
								sale_cnt_ = 1;
							}

							UpdateSaleWindow ();
						}
					}
					else if( saleExec_ == SaleExec.MINUS ) {
						sound_.PlaySe ( Sound.SeID.COUNT );
						int had = userData_.haveCard[selectCard_].count;
						if( 1 < had ) {
							sale_cnt_ --;

							// 繰り返し
							if( sale_cnt_ < 1 ) {
								// Counting down below 1 wraps to the highest sellable count. With
								// 4 copies, 1 becomes 3.
								sale_cnt_ = had - 1;
							}

							UpdateSaleWindow ();
						}
					}
					else if( saleExec_ == SaleExec.SALE && 0 < sale_cnt_ ) {
						yield return CardSale();
						break;
					}

					saleExec_ = SaleExec.NONE;
				}
				yield return null;
			}

			// 終了
			uio_sale_dialog_1_.ReleaseSpotArea();
			uio_sale_dialog_1_.SetActive(false);
		}

		/// <summary>
		/// Shows the first sale dialog, connects all three close controls and the minus, plus and
		/// confirm buttons, and starts the count at 1. The text pattern switches to 1 for rarity 2
		/// and above.
		/// </summary>
		void InitSale()
		{
			UIOHelper uio = uio_sale_dialog_1_;

			MCard.One mCard = masterData_.mCard.Get (selectCard_);

			uio.SetActive (true);

			// バツボタン
			uio.ChangeSpotTag ("bt_leftclose", 0);
			UIOButton bt_leftclose = UIHelper.CreateUIOButton(uio, "bt_leftclose", 0);
			bt_leftclose.onClick.AddListener ( () => { saleExec_ = SaleExec.CLOSE; });

			uio.ChangeSpotTag ("bt_rightclose", 0);
			UIOButton bt_rightclose = UIHelper.CreateUIOButton(uio, "bt_rightclose", 0);
			bt_rightclose.onClick.AddListener ( () => { saleExec_ = SaleExec.CLOSE; });

			// いいえボタン
			uio.ChangeSpotTag ("ctl_btn_no", 0);
			UIOButton ctl_btn_no = UIHelper.CreateUIOButton(uio, "ctl_btn_no", 0);
			ctl_btn_no.onClick.AddListener ( () => { saleExec_ = SaleExec.CLOSE; });

			// 減らす
			uio.ChangeSpotTag ("ctl_-", 0);
			UIOButton ctl_minus = UIHelper.CreateUIOButton(uio, "ctl_-", 0);
			ctl_minus.onClick.AddListener ( () => { saleExec_ = SaleExec.MINUS; });

			// 増やす
			uio.ChangeSpotTag ("ctl_+", 0);
			UIOButton ctl_plus = UIHelper.CreateUIOButton(uio, "ctl_+", 0);
			ctl_plus.onClick.AddListener ( () => { saleExec_ = SaleExec.PLUS; });

			// OKボタン
			uio.ChangeSpotTag ("btn_ctl_yes", 0);
			UIOButton btn_ctl_yes = UIHelper.CreateUIOButton(uio, "btn_ctl_yes", 0);
			btn_ctl_yes.onClick.AddListener ( () => { saleExec_ = SaleExec.SALE; });

			// 売る枚数
			sale_cnt_ = 1;

			// 売る文言見せ方
			uio.ChangeSpotTag ("ctl_txt_change", 2 <= mCard.rarity ? 1 : 0);

			UpdateSaleWindow ();
			uio.Update ();

			// 実行なし
			saleExec_ = SaleExec.NONE;
		}

		/// <summary>
		/// The preview is the current money plus the sale price times the count, capped at the
		/// master maximum. For example, 900 + 50*3 = 1050, unless the maximum is lower.
		/// </summary>
		void UpdateSaleWindow()
		{
			UIOHelper uio = uio_sale_dialog_1_;

			MCard.One mCard = masterData_.mCard.Get (selectCard_);

			uio.SetNumber("num00000", sale_cnt_);
			uio.SetNumber("num_sold_coin", Util.SmallOf(userData_.money + mCard.sale_money * sale_cnt_, masterData_.mUtility.money_max));
		}

		/// <summary>
		/// Sends the sale to the server under a short loading screen. On success with result 0, it
		/// stores the money and remaining count the server returns and shows the result dialog.
		/// Other outcomes go to the connection error handler.
		/// </summary>
		System.Collections.IEnumerator CardSale()
		{
			Root root = Root.Get ();
			
			root.LoadingStart (Loading.LoadingType.SHORT);
			
			SvrConnect s = SvrConnect.CardSell (selectCard_, sale_cnt_);
			yield return s.Connect (1);
			
			if (s.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object res = s.GetResponceJson ();
				
				int result = res.getInt ("result");
				
				
				if (result == 0) {
					Util.Tr ("CARD SELL SUCCESSED");
					
					root.LoadingEnd ();
					
					// 獲得金額
					int money = res.getInt ( "money" );

					// 余り
					int	over = res.getInt ( "over" );

					// Money and card count are taken from the server response, not computed
					// locally.
					userData_.SetMoney (money);

					// 数更新
					userData_.haveCard[selectCard_].Count (over);

					// 売却結果
					yield return SaleResultStep();
				}
				else {
					// CARD SELL ERROR
					Util.Tr ("CARD SELL ERROR");
					
					yield return ServerFlag.ConnectError (result);
				}
			}
			else {
				// 通信失敗
				Util.Tr ("CARD SELL FAILED");
				
				// Transport failure is reported with code 0, while server-side errors pass their
				// own result code.
				yield return ServerFlag.ConnectError (0);
			}
		}

		/// <summary>
		/// Hides the quantity dialog, then shows the result dialog with the new money until any of
		/// its three close controls is tapped.
		/// </summary>
		System.Collections.IEnumerator SaleResultStep()
		{
			// 獲得SE
			sound_.PlaySe(Sound.SeName.GET_COIN);

			// 円表示
			UpdateMoney ();

			//========
			// 完了表示
			//========

			//　売却ダイアログウィンドウ消去
			uio_sale_dialog_1_.ReleaseSpotArea();
			uio_sale_dialog_1_.SetActive(false);

			UIOHelper uio = uio_sale_dialog_2_;

			MCard.One mCard = masterData_.mCard.Get(selectCard_);
			
			bool push = false;
			
			// ダイアログ表示
			uio.SetActive (true);

			uio.ChangeSpotTag ("bt_leftclose", 0);
			{
				UIOButton button = UIHelper.CreateUIOButton(uio, "bt_leftclose", 0);
				button.onClick.AddListener ( () => { push = true; } );
			}

			uio.ChangeSpotTag ("bt_rightclose", 0);
			{
				UIOButton button = UIHelper.CreateUIOButton(uio, "bt_rightclose", 0);
				button.onClick.AddListener ( () => { push = true; } );
			}

			uio.ChangeSpotTag ("ctl_btn_close", 0);
			{
				UIOButton button = UIHelper.CreateUIOButton(uio, "ctl_btn_close", 0);
				button.onClick.AddListener ( () => { push = true; } );
			}

			uio.SetNumber ("num_have_coin", userData_.money);

			uio.Update ();

			while (!push) {
				yield return null;
			}

			sound_.PlaySe ( Sound.SeID.CANCEL );

			uio.ReleaseSpotArea();
			uio.SetActive(false);
		}

		/// <summary>
		/// Sends the card's current image-change flag to the server. Every outcome is only logged
		/// and leaves local data unchanged.
		/// </summary>
		System.Collections.IEnumerator CardEv()
		{
			HaveCard haveCard = userData_.haveCard [selectCard_];

			SvrConnect s = SvrConnect.CardEv (selectCard_, haveCard.imageChange);
			yield return s.Connect (3);
			
			if (s.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object res = s.GetResponceJson ();

				int result = res.getInt ("result");

				if (result == 0) {
					Util.Tr ("CARD EV SUCCESSED");
				} else {
					Util.Tr ("CARD EV ERROR");
				}
			} else {
				Util.Tr ("CARD EV FAILED");
			}
		}

		/// <summary>
		/// Unpacks a predefined dialog text into the title and lines overload.
		/// </summary>
		System.Collections.IEnumerator DialogStep(ConstText.DialogText dialogText, int pattern = 18)
		{
			yield return DialogStep (dialogText.title, dialogText.texts, pattern);
		}

		/// <summary>
		/// Opens a simple dialog sub-scene and waits for it to close. It stays listed in
		/// `subScenes_` while open, so `Release` can close it.
		/// </summary>
		System.Collections.IEnumerator DialogStep(string title, List<string> texts, int pattern = 18)
		{
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			
			SimpleDialog script = obj.GetComponent<SimpleDialog>();

			subScenes_.Add(script);
			
			script.SetText (title, texts, pattern);

			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script);

			subScenes_.Remove(script);
		}

		/// <summary>
		/// Opens the trade dialog and waits for it.
		/// </summary>
		System.Collections.IEnumerator TradeDialogStep()
		{
			GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
			
			TradeDialog script = obj.GetComponent<TradeDialog>();

			subScenes_.Add(script);

			// Gives the dialog a callback that rewrites this scene's money numbers.
			script.SetUpdateFunc(() => { UpdateMoney (); });
			
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script);

			subScenes_.Remove(script);
		}

		/// <summary>
		/// Opens the payment dialog in the same way as the trade dialog. Its callback updates the
		/// money display.
		/// </summary>
		System.Collections.IEnumerator PaymentDialogStep()
		{
			GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
			
			PaymentDialog script = obj.GetComponent<PaymentDialog>();

			subScenes_.Add(script);

			script.SetUpdateFunc(() => { UpdateMoney (); });
			
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script);

			subScenes_.Remove(script);
		}
	}
}
