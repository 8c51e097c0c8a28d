/*
 * Runs a profile screen as a subscene. Awake sets up five cameras and the canvas roots. Drive
 * loads every layout from one in-memory archive, then hands control to ProfileStep, a coroutine
 * that loops once per frame. Buttons, input fields and swipe triggers mostly just store a request
 * in profileExec_ (or issueExec_ in the transfer dialog); the loop carries it out, waits for any
 * server call, dialog or nested subscene, then resets the request to NONE. Two swipeable pages sit
 * under one masked parent and follow an animated spot of the first layout, and the 3D avatar moves
 * with them. Two pooled scroll lists, screenshots and messages, reuse seven row layouts each;
 * screenshot textures load lazily into a cache that is trimmed around the rows currently bound.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// Nearly all state here is read and written from the ProfileStep coroutine. UI callbacks run
	/// between its frames and pass work to it mostly through profileExec_ and the edited-value
	/// fields such as name_, heroine_name_, profile_, message_type_ and message_.
	/// </summary>
	public class Mypage : SubScene
	{
        // バックグラウンドのテクスチャ.
        List<Texture2D> bgTexture_ = new List<Texture2D>();

		// ユーザーデータ.
		UserData userData_;
		// マスタデータ.
		MasterData masterData_;
		// マテリアルデータ.
		MaterialData materialData_;

		// サウンド.
		Sound sound_;



		// バックグラウンドキャンバス.
		CanvasScaler bgCanvasScaler_;
		// ユーザインタフェースキャンバス.
		CanvasScaler uiCanvasScaler_;
		// ダイアログキャンバス.
		CanvasScaler dialogCanvasScaler_;

		// カメラ.
		Camera avatar3DCamera_;
		// アバターの親.
		Transform avatar3DLayer_;

		/// <summary>
		/// Turns the slide spot's horizontal movement into avatar local-space units in
		/// UpdatePagePosition; a 500-unit slide gives 500 * 0.0064 = 3.2. The field is serialized,
		/// so a value set on the prefab replaces this default.
		/// </summary>
		[SerializeField]
		float client_model_scroll_scale = 0.0064f;
        // UIOの接頭辞。エディタ上でPrefabが見つからない場合の強制ロード用.
        GameObject uioPrefab_;
        // デフォルトで使うスプライト。マスク用にImageを追加するため必要.
        Sprite defaultSprite_;
        // プロフィールUIOの親.
        RectTransform uioProfileRect_;
        // 親にまとめるスクロールオブジェクト.
        GameObject uioProfileScrollMaskObj_;
        // ２ページ目の親.
        RectTransform uioProfile2Rect_;
        // ３ページ目の親.
        RectTransform uioProfile3Rect_;
        // ダイアログUIOの親.
        RectTransform uioDialogRect_;
        // ダイアログUIOの親.
        RectTransform uioDialog2Rect_;
        // ダイアログUIOの親.
        RectTransform uioDialog3Rect_;

        // UIOファイルをまとめたアーカイブ.
        UIOZipArchive uio_profile_archive_;
        // UIOヘルパー.
        UIOHelper uio_profile_1_;
		// UIOヘルパー.
		UIOHelper uio_profile_2_;
		// UIOヘルパー.
		UIOHelper uio_profile_3_;
        // UIOヘルパー(機種移行ダイアログ１).
        UIOHelper uio_inheriting_issue_;
        // UIOヘルパー(機種移行ダイアログ２).
        UIOHelper uio_inheriting_issue_2_;
		// UIOヘルパー(マイページダイアログ１).
		UIOHelper uio_profile_dialog_1_;

		// カメラ.
		Camera bgCamera_;
		// カメラ.
		Camera bgEffectCamera_;
		// 背景.
		RectTransform bgRect_;
		// 背景エフェクト.
		Transform bgEffectTf_;

		// サブシーン.
		SubScene subScene_;

        // プロフィールの処理.
        enum ProfileExec
        {
            NONE,       // 何も行っていない.

            BACK,       // 戻る.
			BUY_MONEY,	// ゲームマネー購入.
			BUY_DIA,	// リアルマネー購入.
			CODE,		// 機種移行のコードを発行.
			MOVE_LEFT,  // 左ページへ移動.
			MOVE_RIGHT, // 右ページへ移動.
			UPDATE_USER_NAME,	// ユーザー名を変更.
			UPDATE_HEROINE_NAME,// 彼女名を変更.
			UPDATE_PROFILE,		// プロフィールを更新.
			UPDATE_MESSAGE,		// メッセージを更新.
			COPY_USER_CODE,		// ユーザーコードのコピー.
			CHANGE_AVATAR,		// アバターの着せ替え.
			TWEET,				// ツイート.
			DELETE_SCREENSHOT,	// スクリーンショットの削除.
        }

        // プロフィール処理.
        ProfileExec profileExec_;

		// 編集中の名前.
		string name_;
		// 編集中の彼女名.
		string heroine_name_;
		// 編集中のプロフィール.
		string profile_;
		// 編集中の誕生日.
		int birthday_;
		// 編集中のメッセージ種類.
		string message_type_;
		// 編集中のメッセージ.
		string message_;

		// ページの最大数(将来２ページ目が追加されるかもしれないので).
		readonly int profilePageMax_ = 2;
        // 現在のページ.
        int profilePage_;
        // ページが表示された時の関数.
        List<SimpleFunc> pageEnableFuncs_ = new List<SimpleFunc>();
        // ページが非表示になった時の関数.
        List<SimpleFunc> pageDisableFuncs_ = new List<SimpleFunc>();
        // スライド処理.
        SlideArea slideArea_ = new SlideArea();
        // スライドの基準となるX座標.
        float baseSlideX_;

        // スクリーンショット一覧のスクロールオブジェクト.
        SavingScrollObject screenShotScrollObj_;
        // スクリーンショット一覧のスクロールバーオブジェクト.
        GameObject screenShotScrollBarObj_;
		// スクリーンショット一覧のスクロールバー.
		Scrollbar screenShotScrollBar_;
        // スクリーンショット一覧のデータ.
        List<ScreenShotOne> screenShotScrollDatas_ = new List<ScreenShotOne>();
        // スクリーンショット一覧のUIO.
        List<UIOHelper> screenShotScrollUIOs_ = new List<UIOHelper>();
        // スクリーンショット一覧のUIOボタン.
        List<UIOButton> screenShotScrollButtons_ = new List<UIOButton>();
        // スクリーンショット一覧で選択中のインデックス.
        int selectScreenShotIndex_ = -1;
        // スクリーンショット一覧のインデックス.
        List<int> screenShotScrollIndices_ = new List<int>();
        // ファイル名をキーにしたテクスチャの辞書.
        Dictionary<int, Texture2D> screenShotScrollImages_ = new Dictionary<int, Texture2D>();
        // 追加直後は前クリエイトタイミングで取れなかった画像を再取得指示.
        bool isLoadScreenShotScrollImages_;
        // 再取得指示のタイミングでバッファ数以内に画像が含まれている画像は保持しっぱなしにする.
        const int ScreenShotScrollImageBufferCount = 3;
        // 初期位置のuio開始位置とサイズ.
        int[] screenShotOriginUIOSpot_ = new int[4];

        // プロフィールスクロールオブジェクト.
        SavingScrollObject profileScrollObj_;
        // プロフィールスクロールバーオブジェクト.
        GameObject profileScrollBarObj_;
		// プロフィールスクロールバー.
		Scrollbar profileScrollBar_;
        // プロフィールスクロールに乗るUIO.
        List<UIOHelper> profileScrollUIOs_ = new List<UIOHelper>();
        // プロフィールスクロールのUIOボタン.
        List<UIOButton> profileScrollButtons_ = new List<UIOButton>();
        // プロフィールスクロールのインプットフィールド.
        List<InputField> profileScrollInputs_ = new List<InputField>();
        // プロフィールスクロールのプレイスホルダー.
        List<Text> profileScrollPlaceholders_ = new List<Text>();
        // プロフィールスクロールの種類一覧.
        List<string> profileScrollTypes_ = new List<string>();
        // プロフィールスクロールのいずれかの欄を編集中かどうか.
        List<bool> profileScrollIsEdits_ = new List<bool>();

		// アバター制御.
		AvatarControl avatarControl_;

        // 機種移行ダイアログの処理.
        enum IssueExec
        {
            NONE,       // 何も行っていない.

            CLOSE,      // 閉じる.
            OK,         // 決定.
        }

        // 機種移行ダイアログ処理.
        IssueExec issueExec_;

        // 機種移行のパスワード.
        string password_;

        /// <summary>
        /// Releases whichever nested subscene (simple dialog, closet, payment or trade dialog) is
        /// held in subScene_. Each step that creates one calls this after its Drive returns, and
        /// Release calls it first during teardown.
        /// </summary>
        void ReleaseSubScene()
		{
			SubScene.ReleaseSubScene (ref subScene_);
		}

		/// <summary>
		/// Finds scene objects by fixed hierarchy paths; if a child is renamed, Find returns null
		/// and the next GetComponent throws. If the root has not booted yet, it starts the boot and
		/// returns at once, leaving every field unset.
		/// </summary>
		void Awake () {
			if (!Root.IsRootBoot ()) {
				Root.RootBoot ();
				return;
			}

			userData_ = UserData.Get();
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();

			sound_ = Sound.Get();

			// カメラのルート.
			Transform root_camera = transform.Find("Camera");

			// Each camera keeps its prefab depth plus this offset, so the five cameras keep their
			// order relative to one another.
			float depth = Util.LargestCameraDepth();

			// All five cameras get the same viewport rectangle, so the background, effect, UI,
			// avatar and dialog layers cover the same screen area.
			Rect viewPort = Util.ScreenViewPort();

			// カメラ.
			bgCamera_ = root_camera.Find("BgCamera").GetComponent<Camera>();
			bgCamera_.depth += depth;
			bgCamera_.rect = viewPort;

			// カメラ.
			bgEffectCamera_ = root_camera.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera_.depth += depth;
			bgEffectCamera_.rect = viewPort;

			// カメラ.
			Camera uiCamera = root_camera.Find("UICamera").GetComponent<Camera>();
			uiCamera.depth += depth;
			uiCamera.rect = viewPort;

			// カメラ.
			avatar3DCamera_ = root_camera.Find("AvatarCamera").GetComponent<Camera>();
			avatar3DCamera_.depth += depth;
			avatar3DCamera_.rect = viewPort;

			// ダイアログカメラ.
			Camera dialogCamera = root_camera.Find("DialogCamera").GetComponent<Camera>();
			dialogCamera.depth += depth;
			dialogCamera.rect = viewPort;

			// 背景.
			bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();

			// 背景エフェクト.
			bgEffectTf_ = transform.Find("BgEffect");

			// UIキャンバス.
			RectTransform root_rect = transform.Find("UICanvas").GetComponent<RectTransform>();
			// キャンバススケーラー
			uiCanvasScaler_ = root_rect.GetComponent<CanvasScaler>();

			// Awake only finds the layout roots under this mask; LoadUIO later loads the page
			// layouts into them.
			Transform ui_rect_mask = root_rect.Find("RectMask");

			// プロフィールUIO.
			uioProfileRect_ = ui_rect_mask.Find("UIO_Profile").GetComponent<RectTransform>();

			// Parent of the 3D avatar. LoadAvatar builds the model under it, and
			// UpdatePagePosition moves it horizontally as the pages slide.
			avatar3DLayer_ = transform.Find("Avatar3D");

            // ダイアログキャンバス.
            RectTransform dialog_rect = transform.Find("DialogCanvas").GetComponent<RectTransform>();
            // キャンバススケーラー
            dialogCanvasScaler_ = dialog_rect.GetComponent<CanvasScaler>();

			// ダイアログUIO.
			Transform dialog_rect_mask = dialog_rect.Find("RectMask");

			// ダイアログUIO.
			uioDialogRect_ = dialog_rect_mask.Find("UIO_Dialog").GetComponent<RectTransform>();
			// ダイアログUIO.
			uioDialog2Rect_ = dialog_rect_mask.Find("UIO_Dialog2").GetComponent<RectTransform>();
			// ダイアログUIO.
			uioDialog3Rect_ = dialog_rect_mask.Find("UIO_Dialog3").GetComponent<RectTransform>();
		}

        /// <summary>
        /// Teardown runs in this order: the nested subscene, then the three page layouts and the
        /// background texture, then both scroll lists with their cached screenshot textures, and
        /// last the avatar.
        /// </summary>
        public override void Release()
        {
			ReleaseSubScene ();

            ReleaseUIO();
            ReleaseScreenShotScroll ();
            ReleaseProfileScroll ();
			ReleaseAvatar ();
        }

        // 処理.
        public override IEnumerator Drive()
        {
            // UIOの生成をして…
            if (!LoadUIO()) { yield break; }

            // Reached only after LoadUIO succeeded; if the archive is missing, Drive ends with no
            // sound and no profile loop.
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);

            // Drive completes only when ProfileStep ends, which happens on the back request.
            yield return ProfileStep();
        }

        // 初期化.
        bool LoadUIO()
        {
            // メモリにロードしたアーカイブデータを生成する.
            uio_profile_archive_ = UIOZipDataHolder.CreateProfile();
            // A null archive stops loading before any layout is built. Every later
            // archive[file_name] lookup throws KeyNotFoundException if that entry is missing.
            if (uio_profile_archive_ == null) { return false; }
            Dictionary<string, byte[]> archive = uio_profile_archive_.archive;
            Texture[] textures = uio_profile_archive_.textures;

			// This prefab and sprite are shared by every LoadBinary call below and by the blocker
			// images made in CreateProfileButton_2 and CreateProfileScroll.
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

            // ページ１にスクロールオブジェクトを乗せるため、親にマスクをかけて子に乗せられるように設定.
            {
                // The page 1 layout holds the frame, the buttons and the animated move_gacha spot.
                // Pages 2 and 3 load under intermediate parents inside that spot, so the mask
                // clips them and their position can track the spot.
                string file_name = "user_profile_1.uio";
                uio_profile_1_ = UIOHelper.LoadBinary(
                    file_name, archive[file_name],
                    uiCanvasScaler_, uioProfileRect_, uioPrefab_);
                uio_profile_1_.Setup(textures);

                UIO.UIOSpot spot = uio_profile_1_.FindSpot("anime_gacha1");
                // Stores the spot's resting x. UpdatePagePosition measures the avatar offset from
                // this value, so the offset is 0 until the slide animation moves the spot.
                baseSlideX_ = spot.m_x;

                // 親オブジェクトに画像をマスクするコンポーネントをくっつける.
                uioProfileScrollMaskObj_ = uio_profile_1_.CreateSpotObject("move_gacha", false);
                // Turns the spot object into a clipping parent. The Image gives it a graphic and,
                // being a raycast target by default, a surface that the swipe EventTrigger added
                // below can receive pointer events on; RectMask2D clips pages 2 and 3 to its
                // rectangle.
                uioProfileScrollMaskObj_.name = "Mask";
                Image image = uioProfileScrollMaskObj_.AddComponent<Image>();
                image.sprite = defaultSprite_;
                RectMask2D mask = uioProfileScrollMaskObj_.AddComponent<RectMask2D>();

                // マスク用のRectTransformを取得.
                RectTransform maskRT = uioProfileScrollMaskObj_.GetComponent<RectTransform>();
                Vector2 maskSize = maskRT.sizeDelta;

                // 子の座標基準を左下にしたいため、中間的な親を生成.
                GameObject uio_profile_2_obj = new GameObject();
                // Anchored to the mask's top-left corner with a bottom-left pivot;
                // UpdatePagePosition then sets its y to -720 and its x from a page 1 spot.
                uioProfile2Rect_ = uio_profile_2_obj.AddComponent<RectTransform>();
                // 親子関係をセット.
                uioProfile2Rect_.SetParent(maskRT, false);
                // 画面左上を基準に.
                uioProfile2Rect_.anchorMin = new Vector2(0f, 1f);
                uioProfile2Rect_.anchorMax = new Vector2(0f, 1f);
                // 画面左下を中心に.
                uioProfile2Rect_.pivot = new Vector2(0f, 0f);

                // Page 2 holds the profile fields, the screenshot list and their buttons;
                // InitProfile wires its controls later.
                string file_name2 = "user_profile_2_1.uio";
                uio_profile_2_ = UIOHelper.LoadBinary(
                    file_name2, archive[file_name2],
                    uiCanvasScaler_, uioProfile2Rect_, uioPrefab_);
                uio_profile_2_.Setup(textures);

                // 子の座標基準を左下にしたいため、中間的な親を生成.
                GameObject uio_profile_3_obj = new GameObject();
                uioProfile3Rect_ = uio_profile_3_obj.AddComponent<RectTransform>();
                // 親子関係をセット.
                uioProfile3Rect_.SetParent(maskRT, false);
                // 画面左上を基準に.
                uioProfile3Rect_.anchorMin = new Vector2(0f, 1f);
                uioProfile3Rect_.anchorMax = new Vector2(0f, 1f);
                // 画面左下を中心に.
                uioProfile3Rect_.pivot = new Vector2(0f, 0f);

                // Page 3 holds the per-type message list built by CreateProfileScroll.
                string file_name3 = "user_profile_3.uio";
                uio_profile_3_ = UIOHelper.LoadBinary(
                    file_name3, archive[file_name3],
                    uiCanvasScaler_, uioProfile3Rect_, uioPrefab_);
                uio_profile_3_.Setup(textures);

                // マスクのサイズが子に反映されてしまうので、元の大きさに戻してからページの配置更新.
                maskRT.sizeDelta = maskSize;

                // 適切な位置を設定.
                UpdatePagePosition();

                // マスクにEventTriggerコンポーネントをアタッチしておく.
                uioProfileScrollMaskObj_.AddComponent<EventTrigger>();
            }
            // (機種移行ダイアログ１)
            {
				// Transfer-code dialog. Its root stays hidden until InitIssue activates it for
				// each IssueStep.
				string file_name = "data_inheriting_issue.uio";
                uio_inheriting_issue_ = UIOHelper.LoadBinary(
                    file_name, archive[file_name],
                    dialogCanvasScaler_, uioDialogRect_, uioPrefab_);
                uio_inheriting_issue_.Setup(textures);

                // ルートの大元が有効なときは無効にする.
                uioDialogRect_.gameObject.SetActive(false);
            }
            // (機種移行ダイアログ２)
			{
				// Result dialog; PasswordResultDialog shows it after the server accepts the
				// password.
				string file_name = "data_inheriting_issue_2.uio";
				uio_inheriting_issue_2_ = UIOHelper.LoadBinary(
					file_name, archive[file_name],
					dialogCanvasScaler_, uioDialog2Rect_, uioPrefab_);
				uio_inheriting_issue_2_.Setup(textures);

				// ルートの大元が有効なときは無効にする.
				uioDialog2Rect_.gameObject.SetActive(false);
			}
			// (マイページダイアログ１)
			{
				// Shared message and confirmation dialog for the tweet and delete requests, driven
				// by TweetDialogStep.
				string file_name = "user_profile_dialog_1.uio";
				uio_profile_dialog_1_ = UIOHelper.LoadBinary(
					file_name, archive[file_name],
					dialogCanvasScaler_, uioDialog3Rect_, uioPrefab_);
				uio_profile_dialog_1_.Setup(textures);

				// ルートの大元が有効なときは無効にする.
				uioDialog3Rect_.gameObject.SetActive(false);
			}

			// 背景テクスチャ.
			Texture2D tex = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Profile)), FilterMode.Bilinear);
			// 背景設定
			RawImage bg = bgRect_.GetComponent<RawImage>();
			// pageのbgにアサイン
			bg.texture = tex;
			// テクスチャを保持しておく
			bgTexture_.Add(tex);

            // On success every layout exists, every dialog root is inactive, and the background
            // texture is kept in bgTexture_ so that ReleaseUIO can destroy it.
            return true;
        }

        // ページの位置を更新.
        void UpdatePagePosition()
        {
            // 親の座標を取得.
            RectTransform uio_profile_parent_rt = uioProfileScrollMaskObj_.GetComponent<RectTransform>();
            // The mask's anchored position is subtracted below, so pages are placed in the mask's
            // local space while the spot values stay in layout coordinates.
            Vector2 uio_profile_parent_pos = uio_profile_parent_rt.anchoredPosition;

            // 各uioの基準値.
            UIO.UIOSpot spot_1 = uio_profile_1_.FindSpot("anime_gacha1");
            // Both spots are read on every call, so pages 2 and 3 follow them while move_gacha
            // animates. For example, with the mask at x=40 and anime_gacha1 at x=40, page 2 sits
            // at local x 0.
            UIO.UIOSpot spot_2 = uio_profile_1_.FindSpot("anime_gacha3");

            // 親の座標分データの表示位置を調整する.
            uioProfile2Rect_.anchoredPosition = new Vector2(spot_1.m_x - uio_profile_parent_pos.x, -720);
            uioProfile3Rect_.anchoredPosition = new Vector2(spot_2.m_x - uio_profile_parent_pos.x, -720);

			// アバター.
			Vector3 pos = avatar3DLayer_.localPosition;
			// The avatar moves by how far the spot is from its resting x, scaled by
			// client_model_scroll_scale. With base 100 and a current x of -1180: (100 - -1180) *
			// 0.0064 = 8.192.
			pos.x = (baseSlideX_ - spot_1.m_x) * client_model_scroll_scale;
			avatar3DLayer_.localPosition = pos;
        }

		// エフェクト限定でシーン有効無効.
		void SetActiveBgEffect(bool isActive)
		{
			bgCamera_.gameObject.SetActive (isActive);
			bgEffectCamera_.gameObject.SetActive (isActive);
			bgRect_.gameObject.SetActive (isActive);
			bgEffectTf_.gameObject.SetActive (isActive);
		}

        // 解放.
        void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_profile_1_);
            UIOHelper.Release(ref uio_profile_2_);
            UIOHelper.Release(ref uio_profile_3_);

			UIHelper.ReleaseTextures(bgTexture_);
        }

        /// <summary>
        /// Main loop. Each frame it handles at most one request from profileExec_ and waits for the
        /// whole nested step (dialog, server call, page animation) to finish before resetting the
        /// request to NONE. So a request set while a step is running is discarded when that step
        /// ends, and of several requests set in one frame only the last is seen.
        /// </summary>
        IEnumerator ProfileStep()
        {
            InitProfile();

			// This page 1 spot carries both pages: tag 0 plays when moving to page index 1, and
			// tag 2 plays when returning to index 0.
			string scroll_spot = "move_gacha";
            while (true)
            {
                // プロフィール処理.
                switch (profileExec_)
                {
                    case ProfileExec.BACK:
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        yield break;
					case ProfileExec.BUY_MONEY:
						yield return TradeDialogStep();
						break;
					case ProfileExec.BUY_DIA:
						yield return PaymentDialogStep();
						break;
					case ProfileExec.CODE:
						yield return IssueStep();
						break;
					case ProfileExec.MOVE_LEFT:
                        // Pages are 0-based. With profilePageMax_ at 2, a left swipe only acts on
                        // page 0, moving to page 1; on page 1 it is ignored.
                        if (profilePage_+1 < profilePageMax_)
                        {
                            sound_.PlaySe(Sound.SeID.LIST_MOVE);
                            // The outgoing page's disable hook runs before the slide, and the
                            // incoming page's enable hook runs only after the animation ends, so
                            // both blockers stay up during the slide.
                            pageDisableFuncs_ [profilePage_] ();

                            ++profilePage_;
                            // Updates the page-indicator tags right away, so they show the target
                            // page while the slide plays.
                            UpdateProfile_1 ();

                            uio_profile_1_.ChangeSpotTag (scroll_spot, 0, 0, true);
                            // Pages and avatar are repositioned every frame until the animation
                            // finishes, because their positions come from the spot's current x.
                            while (!uio_profile_1_.IsFinishedAnimation (scroll_spot)) {
                                // 動かしている途中もページの表示位置調整.
                                UpdatePagePosition ();
                                yield return null;
                            }

							// 動かし終わった後もページの表示位置調整.
							UpdatePagePosition();

                            pageEnableFuncs_ [profilePage_] ();
                        }
                        break;
                    case ProfileExec.MOVE_RIGHT:
                        // Mirror of MOVE_LEFT: goes from page 1 back to page 0 and is ignored on
                        // page 0.
                        if (0 < profilePage_)
                        {
                            sound_.PlaySe(Sound.SeID.LIST_MOVE);
                            pageDisableFuncs_ [profilePage_] ();

                            --profilePage_;
                            UpdateProfile_1 ();

                            uio_profile_1_.ChangeSpotTag (scroll_spot, 2, 0, true);
                            while (!uio_profile_1_.IsFinishedAnimation (scroll_spot)) {
                                // 動かしている途中もページの表示位置調整.
                                UpdatePagePosition ();
                                yield return null;
                            }

							// 動かし終わった後もページの表示位置調整.
							UpdatePagePosition();

                            pageEnableFuncs_ [profilePage_] ();
                        }
                        break;
					case ProfileExec.UPDATE_USER_NAME:
						// After the server step the label is reset from userData_. NameChange
						// updates userData_ only on success, so a rejected name goes back to the
						// old one on screen.
						yield return NameChange ();
						uio_profile_2_.SetText ("txt_user_name", userData_.user_name);
						break;
					case ProfileExec.UPDATE_HEROINE_NAME:
						yield return SNameChange ();
						uio_profile_2_.SetText ("txt_heroin_name", userData_.heroine_name);
						break;
					case ProfileExec.UPDATE_PROFILE:
						yield return ProfileChange ();
						uio_profile_2_.SetText ("txt_message_1", userData_.profile);
						break;
					case ProfileExec.UPDATE_MESSAGE:
						yield return CommentChange (message_type_, message_);
						break;
					case ProfileExec.COPY_USER_CODE:
						sound_.PlaySe (Sound.SeID.BUTTON);
						// Copies the user code, then blocks on a simple dialog built from
						// ConstText.CopyString().
						Util.CopyString(userData_.user_code);
						yield return DialogStep(ConstText.CopyString());
						break;
					case ProfileExec.CHANGE_AVATAR:
						yield return ClosetStep();
						break;
					case ProfileExec.TWEET:
						// A negative index means nothing is selected. CreateScreenShotList sets -1
						// for an empty list and otherwise selects the last entry.
						if (0 <= selectScreenShotIndex_) {
							sound_.PlaySe (Sound.SeID.BUTTON);
							// Shares the selected file through SocialConnector with a fixed title
							// and link; the path is the capture directory joined with the file
							// name stored in ScreenShotOne.
							string path = CaptureUtil.CaptureDirectlyPath () + screenShotScrollDatas_[selectScreenShotIndex_].fname;
							string title = "ダンストリップス";
							string url = "http://www.publisher.example/smp/dance_trips/";
							SocialConnector.SocialConnector.Share(title, url, path);
						} else {
							yield return TweetDialogStep(TweetDialogType.TWEET_NO_EXIST_SCREENSHOT, null, null);
						}
						break;
					case ProfileExec.DELETE_SCREENSHOT:
						if (0 <= selectScreenShotIndex_) {
							bool isDelete = false;
							// The OK callback only sets the local flag. No NG callback is passed,
							// so closing with either close button leaves it false and plays the
							// cancel sound.
							yield return TweetDialogStep(TweetDialogType.DELETE_CONFIRM, () => {isDelete = true;}, null);
							if (isDelete) {
								sound_.PlaySe (Sound.SeID.BUTTON);
								string path = CaptureUtil.CaptureDirectlyPath () + screenShotScrollDatas_[selectScreenShotIndex_].fname;
								// Once the file is gone, every cached texture is destroyed,
								// because cache keys are list indices and rebuilding the list
								// shifts them. The list is then rebuilt, the last entry selected,
								// and the date labels and scrollbar state refreshed.
								File.Delete (path);
								foreach (var kv in screenShotScrollImages_) {
									Util.DestroyAny (kv.Value);
								}
								screenShotScrollImages_.Clear ();
								CreateScreenShotList (false);
								UpdateVRScreenShot ();
								UpdateScreenShotScrollBar ();
							} else {
								sound_.PlaySe (Sound.SeID.CANCEL);
							}
						} else {
							yield return TweetDialogStep (TweetDialogType.DELETE_NO_EXIST_SCREENSHOT, null, null);
						}
						break;
					default:
						break;
                }
                profileExec_ = ProfileExec.NONE;

                // スクリーンショット一覧の管理.
                UpdateScreenShotArea();

                // One pass per frame. UpdateScreenShotArea runs even on frames with no request, so
                // the cache is trimmed after rows load new images during scrolling.
                yield return null;
            }
        }

        /// <summary>
        /// Wires page 1 buttons and the swipe trigger, fills pages 2 and 3, and builds the page
        /// hooks. CreateProfileButton_2 must run before CreateProfileScroll: each appends one
        /// enable/disable pair, and a pair's list index must equal its page number (index 0 is page
        /// 2's blocker, index 1 the message scroll).
        /// </summary>
        void InitProfile()
        {
            // 戻る.
            UIOButton uio_button_return = UIHelper.CreateUIOButton(uio_profile_1_, "btn_return");
            uio_button_return.onClick.AddListener(() =>
                {
                    profileExec_ = ProfileExec.BACK;
                });

			// 機種移行.
			UIOButton uio_button_issue = UIHelper.CreateUIOButton(uio_profile_1_, "btn_code");
			uio_button_issue.onClick.AddListener(() =>
				{
                    profileExec_ = ProfileExec.CODE;
				});

			// 貴り石購入.
			UIOButton uio_button_pay_dia = UIHelper.CreateUIOButton(uio_profile_1_, "bt_plus_01");
			uio_button_pay_dia.onClick.AddListener(() =>
				{
					profileExec_ = ProfileExec.BUY_DIA;
				});

			// ゲームマネー購入.
			UIOButton uio_button_pay_money = UIHelper.CreateUIOButton(uio_profile_1_, "bt_plus_02");
			uio_button_pay_money.onClick.AddListener(() =>
				{
					profileExec_ = ProfileExec.BUY_MONEY;
				});

            // スクロールオブジェクトにタッチイベントを紐づけ.
            EventTrigger trigger = uioProfileScrollMaskObj_.GetComponent<EventTrigger>();
            // 既存のイベントを削除しておく.
            trigger.triggers.Clear();
            // The trigger's list is cleared first, so only the four entries added by SetScroll
            // remain on the mask.
            SetScroll(trigger, slideArea_);

            UpdateProfile_1();
            UpdateProfile_2();
            // CreateScreenShotScroll loads the screenshot list and selection that
            // UpdateVRScreenShot reads, so it has to come first.
            CreateScreenShotScroll();
            CreateProfileButton_2();
            UpdateVRScreenShot();
            CreateProfileScroll();

            // Runs each page's hook once, so only the current page (0 at start) accepts input.
            for (int i = 0; i < profilePageMax_; ++i)
            {
                if (i == profilePage_) pageEnableFuncs_[i]();
                else pageDisableFuncs_[i]();
            }

			// The avatar loads in its own coroutine; the profile loop starts without waiting for
			// it.
			StartCoroutine (LoadAvatar ());

            profileExec_ = ProfileExec.NONE;
        }

        void UpdateProfile_1()
        {
            // Money and coin totals are re-read from userData_ on every call; shop dialogs and the
            // closet step call this to refresh them.
            uio_profile_1_.SetNumber("num_gamemoney", userData_.money);
            uio_profile_1_.SetNumber("num_realmoney", userData_.coin);

            for (int i = 0; i < profilePageMax_; ++i)
            {
                // For page 0 this sets pattern_page_01 to true and pattern_page_02 to false; the
                // format pads the 1-based number to two digits.
                uio_profile_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), i == profilePage_, 0, true);
            }

            uio_profile_1_.Update();
        }

        void UpdateProfile_2()
        {
			uio_profile_2_.SetText ("txt_user_name", userData_.user_name);
			uio_profile_2_.SetText ("txt_heroin_name", userData_.heroine_name);
			uio_profile_2_.SetText ("txt_user_id", userData_.user_code);
			uio_profile_2_.SetText ("txt_message_1", userData_.profile);
			uio_profile_2_.SetNumber ("num_birth_year", 2017);
			// Splits the packed birthday. For 19990523, dividing by 100 gives 199905, and % 100 of
			// that gives month 5; % 100 of the whole value gives day 23.
			uio_profile_2_.SetNumber ("num_birth_month", userData_.birthday / 100 % 100);
			uio_profile_2_.SetNumber ("num_birth_day", userData_.birthday % 100);
            uio_profile_2_.Update();
        }

		/// <summary>
		/// Every editable field follows the same pattern. A hidden InputField sits over the box
		/// spot, with its text placed where the label is. A change button shows it, and its
		/// end-edit handler hides it again and either queues a server update or restores the label.
		/// </summary>
		void CreateProfileButton_2()
		{
			// ====== ユーザー名 ======
			MMessageType.One mt_user_name = masterData_.mMessageType.GetUserName();

			UIO.UIOSpot spot_user_name_box = uio_profile_2_.FindSpot ("box00003");
			UIO.UIOSpot spot_user_name_text = uio_profile_2_.FindSpot ("txt_user_name");

			UIHelper.InputFieldOption option_user_name = new UIHelper.InputFieldOption ();
			// The text offset is the label's position relative to the box: a box at (100,200) and
			// a label at (112,206) give (12,6), so typed text appears where the label was drawn.
			option_user_name.text_x = spot_user_name_text.m_x - spot_user_name_box.m_x;
			option_user_name.text_y = spot_user_name_text.m_y - spot_user_name_box.m_y;

			GameObject obj_input_user_name = uio_profile_2_.CreateSpotObject ("box00003");

			// The character limit and the placeholder come from the master entry; a max_length of
			// 10 gives the placeholder 10文字以内.
			InputField input_user_name = UIHelper.CreateInputField (
				obj_input_user_name,
				spot_user_name_text.m_height,
				mt_user_name.max_length,
				string.Format("{0}文字以内", mt_user_name.max_length),
				option_user_name);
			obj_input_user_name.SetActive (false);

			// 入力が完了した時.
			input_user_name.onEndEdit.AddListener ((name) => {
				// Empty or unchanged input queues nothing and puts back the stored name. Otherwise
				// the value is kept in name_ for NameChange and the main loop is told to act on
				// it.
				if(string.Empty != name && name != userData_.user_name) {
					name_ = name;
					profileExec_ = ProfileExec.UPDATE_USER_NAME;
				} else {
					uio_profile_2_.SetText ("txt_user_name", userData_.user_name);
				}
				obj_input_user_name.SetActive (false);
			});

			// 変更ボタン.
			GameObject obj_change_user_name = uio_profile_2_.CreateSpotObject ("btn_editing_1");
			UIOButton btn_change_user_name = UIHelper.CreateUIOButton (obj_change_user_name);
			// The pointer handlers switch the button's look between tag 0 and tag 1.
			btn_change_user_name.SetPointerFunc (() => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_1", 0, 0, true);
			}, () => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_1", 1, 0, true);
			});
			btn_change_user_name.onClick.AddListener (() => {
				sound_.PlaySe (Sound.SeID.BUTTON);
				// Shows the field, fills it with the stored name and blanks the label, so only the
				// editable text is visible while typing.
				obj_input_user_name.SetActive (true);
				input_user_name.ActivateInputField ();
				input_user_name.text = userData_.user_name;
				uio_profile_2_.SetText ("txt_user_name", string.Empty);
				uio_profile_2_.Update ();
			});

			// ====== 彼女名 ======
			MMessageType.One mt_heroin_name = masterData_.mMessageType.GetHeroineName();

			UIO.UIOSpot spot_heroin_name_box = uio_profile_2_.FindSpot ("box00005");
			UIO.UIOSpot spot_heroin_name_text = uio_profile_2_.FindSpot ("txt_heroin_name");

			UIHelper.InputFieldOption option_heroin_name = new UIHelper.InputFieldOption ();
			option_heroin_name.text_x = spot_heroin_name_text.m_x - spot_heroin_name_box.m_x;
			option_heroin_name.text_y = spot_heroin_name_text.m_y - spot_heroin_name_box.m_y;

			GameObject obj_input_heroin_name = uio_profile_2_.CreateSpotObject ("box00005");

			InputField input_heroin_name = UIHelper.CreateInputField (
				obj_input_heroin_name,
				spot_heroin_name_text.m_height,
				mt_heroin_name.max_length,
				string.Format("{0}文字以内", mt_heroin_name.max_length),
				option_heroin_name);
			obj_input_heroin_name.SetActive (false);

			// 入力が完了した時.
			input_heroin_name.onEndEdit.AddListener ((heroine_name) => {
				// Same rules as the user name; the value is kept in heroine_name_ for SNameChange.
				if(string.Empty != heroine_name && heroine_name != userData_.heroine_name) {
					heroine_name_ = heroine_name;
					profileExec_ = ProfileExec.UPDATE_HEROINE_NAME;
				} else {
					uio_profile_2_.SetText ("txt_heroin_name", userData_.heroine_name);
				}
				obj_input_heroin_name.SetActive (false);
			});

			// 変更ボタン.
			GameObject obj_change_heroin_name = uio_profile_2_.CreateSpotObject ("btn_editing_2");
			UIOButton btn_change_heroin_name = UIHelper.CreateUIOButton (obj_change_heroin_name);
			btn_change_heroin_name.SetPointerFunc (() => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_2", 0, 0, true);
			}, () => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_2", 1, 0, true);
			});
			btn_change_heroin_name.onClick.AddListener (() => {
				sound_.PlaySe (Sound.SeID.BUTTON);
				obj_input_heroin_name.SetActive (true);
				input_heroin_name.ActivateInputField ();
				input_heroin_name.text = userData_.heroine_name;
				uio_profile_2_.SetText ("txt_heroin_name", string.Empty);
				uio_profile_2_.Update ();
			});

			// ====== プロフィール ======
			MMessageType.One mt_profile = masterData_.mMessageType.GetProfile();

			UIO.UIOSpot spot_profile_box = uio_profile_2_.FindSpot ("box00009");
			UIO.UIOSpot spot_profile_text = uio_profile_2_.FindSpot ("txt_message_1");

			UIHelper.InputFieldOption option_profile = new UIHelper.InputFieldOption ();
			option_profile.text_x = spot_profile_text.m_x - spot_profile_box.m_x;
			option_profile.text_y = spot_profile_text.m_y - spot_profile_box.m_y;

			GameObject obj_input_profile = uio_profile_2_.CreateSpotObject ("box00009");

			InputField input_profile = UIHelper.CreateInputField (
				obj_input_profile,
				spot_profile_text.m_height,
				mt_profile.max_length,
				string.Format("{0}文字以内", mt_profile.max_length),
				option_profile);
			obj_input_profile.SetActive (false);

			// 入力が完了した時.
			input_profile.onEndEdit.AddListener ((profile) => {
				// Same rules again; the value is kept in profile_ for ProfileChange.
				if(string.Empty != profile && profile != userData_.profile) {
					profile_ = profile;
					profileExec_ = ProfileExec.UPDATE_PROFILE;
				}
				else {
					uio_profile_2_.SetText ("txt_message_1", userData_.profile);
				}
				obj_input_profile.SetActive (false);
			});

			// 変更ボタン.
			GameObject obj_change_message = uio_profile_2_.CreateSpotObject ("btn_editing_3");
			UIOButton btn_change_message = UIHelper.CreateUIOButton (obj_change_message);
			btn_change_message.SetPointerFunc (() => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_3", 0, 0, true);
			}, () => {
				uio_profile_2_.ChangeSpotTag ("btn_editing_3", 1, 0, true);
			});
			btn_change_message.onClick.AddListener (() => {
				sound_.PlaySe (Sound.SeID.BUTTON);
				obj_input_profile.SetActive (true);
				input_profile.ActivateInputField ();
				input_profile.text = userData_.profile;
				uio_profile_2_.SetText ("txt_message_1", string.Empty);
				uio_profile_2_.Update ();
			});

			// ユーザーコードをコピー.
			UIOButton button_copy = UIHelper.CreateUIOButton (uio_profile_2_, "btn_copy");
			// These four buttons only set a request for ProfileStep, so a press made while another
			// step is running is dropped when that step finishes.
			button_copy.onClick.AddListener (() => {
				profileExec_ = ProfileExec.COPY_USER_CODE;
			});

			// 着せ替え.
			UIOButton button_closet = UIHelper.CreateUIOButton (uio_profile_2_, "btn_dress");
			button_closet.onClick.AddListener (() => {
				profileExec_ = ProfileExec.CHANGE_AVATAR;
			});

			// Twitterアプリに移行.
			UIOButton button_tweet = UIHelper.CreateUIOButton (uio_profile_2_, "btn_tweet");
			button_tweet.onClick.AddListener (() => {
				profileExec_ = ProfileExec.TWEET;
			});

			// 削除ボタン.
			UIOButton button_delete = UIHelper.CreateUIOButton (uio_profile_2_, "btn_delete");
			button_delete.onClick.AddListener (() => {
				profileExec_ = ProfileExec.DELETE_SCREENSHOT;
			});

			// ボタンを全部消しちゃうと操作出来なくなっちゃうので、ダミーボタン用オブジェクトを生成.
			{
				// Blocker image over page 2, forming hook index 0. The disable hook shows it, so
				// its Image catches pointer input for the inactive page; the enable hook hides it.
				GameObject dummy = uio_profile_2_.CreateSpotObject("box00000");
				Image image = dummy.AddComponent<Image>();
				image.sprite = defaultSprite_;
				pageEnableFuncs_.Add(() => dummy.SetActive(false));
				pageDisableFuncs_.Add(() => dummy.SetActive(true));
			}
		}

        void UpdateVRScreenShot()
        {
            // Shows the selected screenshot's file time, or 2000-01-01 00:00:00 when nothing is
            // selected.
            if (0 <= selectScreenShotIndex_)
            {
                var date = screenShotScrollDatas_[selectScreenShotIndex_].date;

                uio_profile_2_.SetNumber("num_Shoot_year"  , date.Year  );
                uio_profile_2_.SetNumber("num_Shoot_month" , date.Month );
                uio_profile_2_.SetNumber("num_Shoot_day"   , date.Day   );
                uio_profile_2_.SetNumber("num_Shoot_hour"  , date.Hour  );
                uio_profile_2_.SetNumber("num_Shoot_minut" , date.Minute);
                uio_profile_2_.SetNumber("num_Shoot_secon" , date.Second);
            }
            else
            {
                uio_profile_2_.SetNumber("num_Shoot_year"  , 2000);
                uio_profile_2_.SetNumber("num_Shoot_month" , 1   );
                uio_profile_2_.SetNumber("num_Shoot_day"   , 1   );
                uio_profile_2_.SetNumber("num_Shoot_hour"  , 0   );
                uio_profile_2_.SetNumber("num_Shoot_minut" , 0   );
                uio_profile_2_.SetNumber("num_Shoot_secon" , 0   );
            }

            uio_profile_2_.Update();
        }

		// スクロール設定.
		void SetScroll(EventTrigger trigger, SlideArea slideArea)
        {
            // タッチした場合.
            EventTrigger.Entry entry_pointer_down = new EventTrigger.Entry();
            // Pointer down starts tracking in the given SlideArea, and pointer up or drag end
            // reset it, so a swipe has to be detected within a single press.
            entry_pointer_down.eventID = EventTriggerType.PointerDown;
            entry_pointer_down.callback.AddListener((eventData) => {
                slideArea.TouchStart();
            });
            trigger.triggers.Add(entry_pointer_down);

            // タッチが無くなった場合.
            EventTrigger.Entry entry_pointer_up = new EventTrigger.Entry();
            entry_pointer_up.eventID = EventTriggerType.PointerUp;
            entry_pointer_up.callback.AddListener((eventData) => {
                slideArea.Reset();
            });
            trigger.triggers.Add(entry_pointer_up);

            // ドラッグが終了した場合.
            EventTrigger.Entry entry_end_drag = new EventTrigger.Entry();
            entry_end_drag.eventID = EventTriggerType.EndDrag;
            entry_end_drag.callback.AddListener((eventData) => {
                slideArea.Reset();
            });
            trigger.triggers.Add(entry_end_drag);

            // 前回のフレームからスワイプしている場合.
            EventTrigger.Entry entry_pointer_drag = new EventTrigger.Entry();
            entry_pointer_drag.eventID = EventTriggerType.Drag;
            entry_pointer_drag.callback.AddListener((eventData) => {
                slideArea.TouchMove();

                // Each drag event checks the movement so far. Once a direction is detected, the
                // request is set and the area reset, so one swipe causes at most one page move.
                // The mask and the message list share slideArea_, so a swipe over either one moves
                // the page.
                if (slideArea.SlideLeft())
                {
                    profileExec_ = ProfileExec.MOVE_LEFT;
                    slideArea.Reset();
                }
                else if (slideArea.SlideRight())
                {
                    profileExec_ = ProfileExec.MOVE_RIGHT;
                    slideArea.Reset();
                }
            });
            trigger.triggers.Add(entry_pointer_drag);
        }

        /// <summary>
        /// Builds a pooled list whose rows are spaced by x distances. Seven row layouts are created
        /// once and rebound through UpdateScreenShotOne as the scroll object asks; ObjectCommit
        /// sets how many data items it scrolls over.
        /// </summary>
        void CreateScreenShotScroll()
        {
            // スクロール範囲情報.
            UIO.UIOSpot scroll_spot = uio_profile_2_.FindSpot("area_scroll");
            // スクリーンショットのスポット.
            UIO.UIOSpot photo_spot_1 = uio_profile_2_.FindSpot("spot_photo_1");
            // Padding and spacing come from the photo spots. With the area at x=100, photo 1 at
            // x=120 with width 200 and photo 2 at x=340, the horizontal padding is 20 and the
            // spacing is 340 - (120 + 200) = 20.
            UIO.UIOSpot photo_spot_2 = uio_profile_2_.FindSpot("spot_photo_2");

            // スクロールオブジェクトにテンプレートを指定しつつ追加.
            screenShotScrollObj_ = new SavingScrollObject(uioProfile2Rect_, scroll_spot.m_width, scroll_spot.m_height, false);
            // 表示位置はスクロール範囲の左上基準に.
            screenShotScrollObj_.Position(scroll_spot.m_x, -scroll_spot.m_y);

            // スクロールオブジェクトのパディング.
            // 画像の横座標差より算出.
            int hor_padding = photo_spot_1.m_x - scroll_spot.m_x;
            // 画像の縱座標差より算出.
            int ver_padding = photo_spot_1.m_y - scroll_spot.m_y;
            // スクロールオブジェクトのスペース.
            int spacing      = photo_spot_2.m_x - (photo_spot_1.m_x + photo_spot_1.m_width);
            // 指定.
            screenShotScrollObj_.Padding(hor_padding, hor_padding, ver_padding, ver_padding).Spacing(spacing);

            // 現在のスクリーンショット一覧を取り出しておく.
            CreateScreenShotList(true);

            // スクロールアイテムを追加.
            string file_name = "user_profile_2_2.uio";
            // The data list was loaded just above with isFirst true, which skips Resize; the count
            // is applied by ObjectCommit below instead.
            Dictionary<string, byte[]> archive = uio_profile_archive_.archive;
            Texture[] textures = uio_profile_archive_.textures;

            // とりあえず7アイテムほどオブジェクト生成しとく.
            const int num = 7;
            // Seven pooled rows. The scroll object binds data index count to pool slot index
            // through UpdateScreenShotOne.
            for (int i = 0; i < num; ++i)
            {
                GameObject obj = new GameObject();
                RectTransform rt = obj.AddComponent<RectTransform>();
                UIOHelper uio = UIOHelper.LoadBinary(
                    file_name, archive[file_name],
                    uiCanvasScaler_, rt, uioPrefab_);
                uio.Setup(textures);

				// 初期スクロール位置を移動させてよろしく.
				uio.SetScrollPosition(720);

                // ※uioにスプライト上にカーソルが乗るとタッチイベントが発火して、
                // スクロールとタッチイベントが干渉権が発生するのを防ぐため、
                // 専用のボタンを付けて、スプライトにヒットしてもタッチイベントが発火しない仕組みを作る.
                UIOButton uiobtn = UIHelper.CreateUIOButton(uio.CreateSpotObject("img00000"));

                // screenShotScrollUIOs_, screenShotScrollButtons_ and screenShotScrollIndices_ are
                // all indexed by pool slot, so they are appended together here.
                screenShotScrollObj_.AddObject(obj, uio.m_width, uio.m_height, UpdateScreenShotOne);
                screenShotScrollUIOs_.Add(uio);
                screenShotScrollButtons_.Add(uiobtn);
                // とりあえずuioが画像を順序正しく持ってるはずの前提で、インデックスは管理する.
                screenShotScrollIndices_.Add(i);

                // 初期位置再設定指示用.
                if (0 == i)
                {
                    UIO.UIOSpot spot = uio.FindSpot("img00000");
                    if (null != spot)
                    {
                        // The first row's image rectangle (x, y, width, height) is the box that
                        // later textures are fitted into; all rows load the same layout file, so
                        // this one record serves every slot.
                        screenShotOriginUIOSpot_[0] = spot.m_x;
                        screenShotOriginUIOSpot_[1] = spot.m_y;
                        screenShotOriginUIOSpot_[2] = spot.m_width;
                        screenShotOriginUIOSpot_[3] = spot.m_height;
                    }
                }
            }

            // 各ラインのスポットを取得.
            UIO.UIOSpot img_000 = uio_profile_2_.FindSpot("img00000");
            UIO.UIOSpot img_001 = uio_profile_2_.FindSpot("img00001");
            UIO.UIOSpot img_002 = uio_profile_2_.FindSpot("img00002");
            UIO.UIOSpot img_003 = uio_profile_2_.FindSpot("img00003");
            UIO.UIOSpot img_004 = uio_profile_2_.FindSpot("img00004");
            UIO.UIOSpot img_005 = uio_profile_2_.FindSpot("img00005");

			// The six img spots and this area are handed to SetScrollBarAuto to build a real
			// Scrollbar; the spots are then disabled so the layout no longer draws them itself.
			UIO.UIOSpot scroll_bar_area = uio_profile_2_.FindSpot("scroll_bar_area");

            // スクリーンショットのスクロールバー.
            screenShotScrollBarObj_ = UIOHelper.SetScrollBarAuto(
                uioProfile2Rect_, uio_profile_2_.m_uioScene,
                img_000, img_001, img_002, img_003, img_004, img_005,
				scroll_bar_area, false);
            // スクロールバーを取得しておく.
            screenShotScrollBar_ = screenShotScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
            // 簡易スクロールバーは使わないスポットなので無効化.
            img_000.m_isEnable = false;
            img_001.m_isEnable = false;
            img_002.m_isEnable = false;
            img_003.m_isEnable = false;
            img_004.m_isEnable = false;
            img_005.m_isEnable = false;

            // スクロールバーをスクロールオブジェクトにセット.
            screenShotScrollObj_.SetScrollBar(screenShotScrollBar_);

            // 表示項目の数を取得する.
            int count     = screenShotScrollDatas_.Count;
            // オブジェクトを配置する.
            screenShotScrollObj_.ObjectCommit(count);

            // 正規化された位置で任意のスクロール位置を指定.
            screenShotScrollObj_.NormalizedPosition(1.0f);

            // The count is already committed, so the more-than-five rule can choose the movement
            // type.
            UpdateScreenShotScrollBar();
        }

        /// <summary>
        /// Rebuilds the data list in the order GetCaptureImageFileList returns. On later calls it
        /// also resizes the scroll object and goes back to normalized position 1. The ctl_photo tag
        /// becomes true for an empty list, and the selection moves to the last entry, or -1 when
        /// the list is empty.
        /// </summary>
        void CreateScreenShotList(bool isFirst = false)
        {
            FileInfo[] fileInfos = CaptureUtil.GetCaptureImageFileList();
            screenShotScrollDatas_.Clear();
            foreach (var info in fileInfos)
            {
                screenShotScrollDatas_.Add (new ScreenShotOne (info.Name, new Date (info.LastWriteTime)));
            }

            if(false == isFirst) {
                screenShotScrollObj_.Resize(screenShotScrollDatas_.Count, 0);
                screenShotScrollObj_.NormalizedPosition(1.0f);
            }

            uio_profile_2_.ChangeSpotTag ("ctl_photo", 0 == screenShotScrollDatas_.Count);
            uio_profile_2_.Update ();

            // 選択位置はとりあえず最新.
            if (0 < screenShotScrollDatas_.Count) {
                selectScreenShotIndex_ = screenShotScrollDatas_.Count - 1;
            } else {
                selectScreenShotIndex_ = -1;
            }
        }

        /// <summary>
        /// Runs every frame but only does work after a row has loaded a new texture. It finds the
        /// lowest and highest data index bound to the slots and destroys cached textures more than
        /// three indices outside that range; with 4..10 bound, keys 1..13 are kept.
        /// </summary>
        void UpdateScreenShotArea()
        {
            // リソース管理.
            if (isLoadScreenShotScrollImages_)
            {
                isLoadScreenShotScrollImages_ = false;

                // スクロールしたアイテムをキャッシュして、
                int min = int.MaxValue;
                int max = int.MinValue;

                foreach (int index in screenShotScrollIndices_)
                {
                    if (index < min) {
                        min = index;
                    }
                    if (max < index) {
                        max = index;
                    }
                }

                // キャッシュから逸れた場合はキャッシュから除外して.
                List<int> buf = new List<int> ();
                // Keys are collected first and removed afterwards, because changing a Dictionary
                // while enumerating it throws.
                foreach (var kv in screenShotScrollImages_)
                {
                    if (kv.Key < ( min - ScreenShotScrollImageBufferCount ) ||
                        (max + ScreenShotScrollImageBufferCount) < kv.Key) {
                        buf.Add (kv.Key);
                    }
                }
                foreach (var idx in buf) {
                    Util.DestroyAny (screenShotScrollImages_[idx]);
                    screenShotScrollImages_.Remove (idx);
                }
            }
        }

        /// <summary>
        /// Bind callback: index is the pool slot and count the data index. It records the mapping,
        /// and if the entry has no texture it reads the file into the cache (or reuses the cached
        /// one). It then fits the image into the original spot box and rewires the slot's click to
        /// select this entry.
        /// </summary>
        void UpdateScreenShotOne(int index, int count)
        {
            UIOHelper uio = screenShotScrollUIOs_[index];
			UIOButton uiobtn = screenShotScrollButtons_[index];
            ScreenShotOne data = screenShotScrollDatas_[count];

            screenShotScrollIndices_[index] = count;

            // 空き容量のキャッシュポールから画像を展開する.
            if (!data.HasTexture())
            {
                // A newly loaded texture also sets isLoadScreenShotScrollImages_, so the next
                // frame's UpdateScreenShotArea trims the cache.
                if (!screenShotScrollImages_.ContainsKey (count))
                {
					byte[] file = File.ReadAllBytes (CaptureUtil.CaptureDirectlyPath () + data.fname);
					Texture2D t = null;
					if (null != file) {
						t = Util.CreateTexture2D (file);
					}
                    if (null != t)
                    {
                        screenShotScrollImages_ [count] = t;
                        isLoadScreenShotScrollImages_ = true;
                    }
                }
                if (screenShotScrollImages_.ContainsKey (count))
                {
                    // アイテムとテクスチャを紐づける.
                    Texture2D tex = screenShotScrollImages_[count];
                    data.SetTexture (tex);
                }
            }

            // テクスチャがあればスポットのサイズを修正.
            if (null != data.texture) {
                UIO.UIOSpot spot = uio.FindSpot ("img00000");
                if (null != spot) {
                    // Fits the image by aspect ratio: the smaller scale keeps the whole image
                    // inside the box, and the spot is then centered. A 200x150 box and a 1280x720
                    // image give 0.15625 and 0.2083; using 0.15625, the spot becomes 200x112 with
                    // offset 0 in x and (150 - 112) / 2 = 19 in y.
                    float factor_x = (float)screenShotOriginUIOSpot_ [2] / (float)data.texture.width;
                    float factor_y = (float)screenShotOriginUIOSpot_ [3] / (float)data.texture.height;

                    float factor = factor_x < factor_y ? factor_x : factor_y; // 小さい方の倍率を基準に拡縮調整.

                    spot.m_width = (int)(data.texture.width  * factor);
                    spot.m_height = (int)(data.texture.height * factor);
                    spot.m_x = screenShotOriginUIOSpot_[0] + ((screenShotOriginUIOSpot_[2] - spot.m_width) / 2);
                    spot.m_y = screenShotOriginUIOSpot_[1] + ((screenShotOriginUIOSpot_[3] - spot.m_height) / 2);
                }
            }

            // 画像のセット.
            uio.SetTexture ("img00000", data.texture);

            // 選択中の場合は選択中のスポットに変更しておく.
            uio.ChangeSpotTag ("pattern_photo", selectScreenShotIndex_ == count, 0, true);

            // タッチイベント.
            screenShotScrollButtons_ [index].onClick.RemoveAllListeners ();
			// Listeners are cleared first because slots are reused; otherwise a click would also
			// run the handlers of entries bound to this slot earlier.
			uiobtn.onClick.AddListener (() => {
                selectScreenShotIndex_ = count;
                UpdateVRScreenShot ();
            });
        }

        void UpdateScreenShotScrollBar()
        {
            // Six or more entries switch on elastic movement and show the scrollbar; five or fewer
            // are clamped and the bar is hidden.
            if (5 < screenShotScrollDatas_.Count)
            {
                screenShotScrollObj_.MovementType(ScrollRect.MovementType.Elastic);
                screenShotScrollBarObj_.SetActive(true);
            }
            else
            {
                screenShotScrollObj_.MovementType(ScrollRect.MovementType.Clamped);
                screenShotScrollBarObj_.SetActive(false);
            }
        }

        /// <summary>
        /// Releases the scroll object, the seven row layouts and every cached screenshot texture,
        /// then empties the data list.
        /// </summary>
        void ReleaseScreenShotScroll()
        {
            SavingScrollObject.Release(ref screenShotScrollObj_);
            UIOHelper.Release(screenShotScrollUIOs_);

            // テクスチャ解放.
            foreach (var kv in screenShotScrollImages_) {
                Util.DestroyAny (kv.Value);
            }
            screenShotScrollImages_.Clear ();

            screenShotScrollDatas_.Clear();
        }

        /// <summary>
        /// Same pooled-list pattern as the screenshot list, but spacing uses y distances and each
        /// row carries its own input field. The item count is the number of message types in master
        /// data, and this method appends hook pair index 1.
        /// </summary>
        void CreateProfileScroll()
        {
            // スクロール範囲情報.
            UIO.UIOSpot scroll_spot = uio_profile_3_.FindSpot("area_scroll");
            // コメントのスポット.
            UIO.UIOSpot comment_spot_1 = uio_profile_3_.FindSpot("spot_comment_1");
            UIO.UIOSpot comment_spot_2 = uio_profile_3_.FindSpot("spot_comment_2");

            // スクロールオブジェクトにテンプレートを指定しつつ追加.
            profileScrollObj_ = new SavingScrollObject(uioProfile3Rect_, scroll_spot.m_width, scroll_spot.m_height);
            // 表示位置はスクロール範囲の左上基準に.
            profileScrollObj_.Position(scroll_spot.m_x, -scroll_spot.m_y);
            // スクロールオブジェクトのパディング.
            // 画像の横座標差より算出.
            int hor_padding = comment_spot_1.m_x - scroll_spot.m_x;
            int ver_padding = comment_spot_1.m_y - scroll_spot.m_y;
            // スクロールオブジェクトのスペース.
            int spacing = comment_spot_2.m_y - (comment_spot_1.m_y + comment_spot_1.m_height);
            // 指定.
            profileScrollObj_.Padding(hor_padding, hor_padding, ver_padding, ver_padding).Spacing(spacing);

            // スクロールオブジェクトにタッチイベントを紐づけ.
            EventTrigger trigger = UIHelper.CreateEventTrigger(profileScrollObj_.gameObject);
            // Uses the same SlideArea as the page mask, so a swipe detected over the message list
            // also changes page.
            SetScroll(trigger, slideArea_);

            // メッセージ種類の一覧を作成.
            CreateTypeList();

            // スクロールアイテムを追加.
            string file_name = "user_profile_3_2.uio";
            Dictionary<string, byte[]> archive = uio_profile_archive_.archive;
            Texture[] textures = uio_profile_archive_.textures;

            // とりあえず7アイテムほどオブジェクト生成しとく.
            const int num = 7;
            for (int i = 0; i < num; ++i)
            {
                GameObject obj = new GameObject();
                RectTransform rt = obj.AddComponent<RectTransform>();
                UIOHelper uio = UIOHelper.LoadBinary(
                    file_name, archive[file_name],
                    uiCanvasScaler_, rt, uioPrefab_);
                uio.Setup(textures);

				// 初期スクロール位置を移動させてよろしく.
				uio.SetScrollPosition(720);

                // ※uioにスプライト上にカーソルが乗るとタッチイベントが発火して、
                // スクロールとタッチイベントが干渉権が発生するのを防ぐため、
                // 専用のボタンを付けて、スプライトにヒットしてもタッチイベントが発火しない仕組みを作る.
                UIOButton uiobtn = UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_editing"));

                UIO.UIOSpot s0 = uio.FindSpot("box00001");
                UIO.UIOSpot s1 = uio.FindSpot("txt_comment");
                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.text_x = s1.m_x - s0.m_x;
                option.text_y = s1.m_y - s0.m_y;

                GameObject obj0 = uio.CreateSpotObject("box00001");
                // A limit of 20 is only the starting value; UpdateMessageOne replaces both the
                // limit and the placeholder from each row's message type.
                InputField input = UIHelper.CreateInputField(obj0, s1.m_height, 20, "20文字以内", option);
                // The placeholder is found by the child name Placeholder, so the object
                // CreateInputField builds must contain that child.
                Text placeholder = input.transform.Find ("Placeholder").GetComponent<Text> ();
                obj0.SetActive(false);

                profileScrollObj_.AddObject(obj, uio.m_width, uio.m_height, UpdateMessageOne);
                profileScrollUIOs_.Add(uio);
                profileScrollButtons_.Add(uiobtn);
                profileScrollInputs_.Add(input);
                profileScrollPlaceholders_.Add (placeholder);
                // The row layout, button, input, placeholder and edit flag lists are all indexed
                // by pool slot and are appended together.
                profileScrollIsEdits_.Add (false);
            }

            // 各ラインのスポットを取得.
            UIO.UIOSpot img_000 = uio_profile_3_.FindSpot("img00000");
            UIO.UIOSpot img_001 = uio_profile_3_.FindSpot("img00001");
            UIO.UIOSpot img_002 = uio_profile_3_.FindSpot("img00002");
            UIO.UIOSpot img_003 = uio_profile_3_.FindSpot("img00003");
            UIO.UIOSpot img_004 = uio_profile_3_.FindSpot("img00004");
            UIO.UIOSpot img_005 = uio_profile_3_.FindSpot("img00005");

			UIO.UIOSpot scroll_bar_area = uio_profile_3_.FindSpot("scroll_bar_area");

            // プロフィールのスクロールバー.
            profileScrollBarObj_ = UIOHelper.SetScrollBarAuto(
                uioProfile3Rect_, uio_profile_3_.m_uioScene,
                img_000, img_001, img_002, img_003, img_004, img_005,
				scroll_bar_area, true);
            // スクロールバーを取得しておく.
            profileScrollBar_ = profileScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
            // 簡易スクロールバーは使わないスポットなので無効化.
            img_000.m_isEnable = false;
            img_001.m_isEnable = false;
            img_002.m_isEnable = false;
            img_003.m_isEnable = false;
            img_004.m_isEnable = false;
            img_005.m_isEnable = false;

            // スクロールバーをスクロールオブジェクトにセット.
            profileScrollObj_.SetScrollBar(profileScrollBar_);

            // 表示項目の数を取得する.
            int count = profileScrollTypes_.Count;
            // オブジェクトを配置する.
            profileScrollObj_.ObjectCommit(count);

            // 正規化された位置で任意のスクロール位置を指定.
            profileScrollObj_.NormalizedPosition(1.0f);

            UpdateProfileScrollBar();

            // 解放時も無効化しないと意味がないので、ダミー.
            {
                // Blocker over the message area, hook index 1. Disabling page 1 shows it and turns
                // the scroll object off; enabling hides it and turns scrolling back on.
                GameObject obj = uio_profile_3_.CreateSpotObject("area_scroll");
                Image image = obj.AddComponent<Image>();
                image.sprite = defaultSprite_;
                pageEnableFuncs_.Add(() => 
                        {
                        obj.SetActive(false); 
                        profileScrollObj_.OnEable();
                        });
                pageDisableFuncs_.Add(() => 
                        {
                        obj.SetActive(true); 
                        profileScrollObj_.OnDisable();
                        });
            }
        }

		/// <summary>
		/// Rows follow master data order. Types are appended rather than replaced, so the list must
		/// be built only once.
		/// </summary>
		void CreateTypeList()
		{
			List<MMessageType.One> list = masterData_.mMessageType.GetList();
			foreach(var one in list) {
				profileScrollTypes_.Add (one.message_type);
			}
		}

        /// <summary>
        /// Bind callback for message rows: index is the pool slot and count the position in
        /// profileScrollTypes_. The title, limit and placeholder come from the type's master entry,
        /// and the stored message is shown unless this slot is being edited.
        /// </summary>
        void UpdateMessageOne(int index, int count)
        {
			UIOHelper uio = profileScrollUIOs_[index];
			UIOButton uiobtn = profileScrollButtons_ [index];
			InputField input = profileScrollInputs_ [index];
			Text placeholder = profileScrollPlaceholders_ [index];

			string message_type = profileScrollTypes_ [count];
			MMessageType.One mt = masterData_.mMessageType.Get (message_type);

			uio.SetText ("txt_case", mt.situation);
			input.characterLimit = mt.max_length;
			placeholder.text = string.Format ("{0}文字以内", mt.max_length);

			// baseMessage is captured by the closures below, so comparisons and restores use the
			// value from bind time.
			string baseMessage = userData_.UserMessage (message_type);
			if (!profileScrollIsEdits_ [index]) {
				uio.SetText ("txt_comment", baseMessage);
			}

			// Handlers are cleared because scrolling rebinds this slot to other message types.
			input.onEndEdit.RemoveAllListeners ();
			input.onEndEdit.AddListener ((message) => {
				// Empty or unchanged text puts back the stored message. Otherwise the type and
				// text are kept for CommentChange and the main loop is told to act on them. In
				// both cases the field hides and the slot's edit flag clears.
				if(string.Empty != message && message != baseMessage) {
					message_type_ = message_type;
					message_ = message;
					profileExec_ = ProfileExec.UPDATE_MESSAGE;
				}
				else {
					uio.SetText ("txt_comment", baseMessage);
				}
				input.gameObject.SetActive (false);
				profileScrollIsEdits_ [index] = false;
			});

			// アイテムの変更ボタン.
			uiobtn.SetPointerFunc (() => {
				uio.ChangeSpotTag ("btn_editing", 0, 0, true);
			}, () => {
				uio.ChangeSpotTag ("btn_editing", 1, 0, true);
			});
			uiobtn.onClick.RemoveAllListeners ();
			uiobtn.onClick.AddListener (() => {
				sound_.PlaySe (Sound.SeID.BUTTON);
				profileScrollObj_.OnDisable(); // コメント編集中はスクロールしないように、押したら一旦無効にする.
				profileScrollObj_.OnEable();
				input.gameObject.SetActive (true);
				input.ActivateInputField ();
				input.text = baseMessage;
				uio.SetText ("txt_comment", string.Empty);
				// While this flag is set, rebinding the slot leaves its label blank instead of
				// writing the stored message over the open field.
				profileScrollIsEdits_ [index] = true;
			});
        }

        void UpdateProfileScrollBar()
        {
            if (5 < profileScrollTypes_.Count)
            {
                profileScrollObj_.MovementType(ScrollRect.MovementType.Elastic);
                profileScrollBarObj_.SetActive(true);
            }
            else
            {
                profileScrollObj_.MovementType(ScrollRect.MovementType.Clamped);
                profileScrollBarObj_.SetActive(false);
            }
        }

        void ReleaseProfileScroll()
        {
            SavingScrollObject.Release(ref profileScrollObj_);
            UIOHelper.Release(profileScrollUIOs_);
        }

		/// <summary>
		/// Releases any current avatar first, then creates a controller under avatar3DLayer_ and
		/// loads the equipped parts with the front standing motion.
		/// </summary>
		IEnumerator LoadAvatar()
		{
			ReleaseAvatar ();

			CharaModel.ModelSetting setting = new CharaModel.ModelSetting ();
			setting.motion = ConstData.CHARA_MTN_STAND_FRONT;
			avatarControl_ = AvatarControl.Create (avatar3DLayer_);
			yield return avatarControl_.LoadAvatar (this, userData_.equipPlayerAvatar, setting);
		}

		void ReleaseAvatar()
		{
			if (avatarControl_ != null) {
				avatarControl_.Release ();
				avatarControl_ = null;
			}
		}

		/// <summary>
		/// Copies the equipment map before the closet runs so changes can be detected. The avatar
		/// controller, its object and the avatar camera are suspended while the closet subscene
		/// runs and restored afterwards; a reload starts only if some slot's value differs from the
		/// copy.
		/// </summary>
		IEnumerator ClosetStep()
		{
			var before = new Dictionary<int, int> (userData_.equipPlayerAvatar);
			avatar3DCamera_.enabled = false;
			avatarControl_.Suspend ();
			avatarControl_.script.gameObject.SetActive (false);

			GameObject obj = SubScene.Create (SubScene.Name.Closet);
			Closet script = obj.GetComponent<Closet> ();
			subScene_ = script;

			yield return script.Drive ();

			// The currency labels on page 1 are refreshed once the closet returns.
			UpdateProfile_1 ();

			ReleaseSubScene ();

			avatarControl_.script.gameObject.SetActive (true);
			avatarControl_.Resume ();
			avatar3DCamera_.enabled = true;
			foreach (var kvp in userData_.equipPlayerAvatar) {
				if (before [kvp.Key] != kvp.Value) {
					StartCoroutine (LoadAvatar ());
					break;
				}
			}
		}

		/// <summary>
		/// Sends name_ with up to three attempts. A transport failure shows the connection-failed
		/// dialog. A result of 0 stores the name in userData_, NG_WORD shows the banned-word
		/// dialog, and any other code is shown in an error dialog; only result 0 changes userData_.
		/// </summary>
		IEnumerator NameChange()
		{
			SvrConnect connect = SvrConnect.PlayerName (name_);
			// 最大三回通信試行.
			yield return connect.Connect (3);
			if(SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("NAME CHANGE SUCCESSED");
					userData_.user_name = name_;
				} else if (SvrConnect.PlayerNameResult.NG_WORD == result) {
					Util.Tr ("NAME CHANGE NG_WORD");
					yield return DialogStep (ConstText.NGWord ());
				} else {
					Util.Tr ("NAME CHANGE ERROR");
					yield return DialogStep (ConstText.ConnectError (result));
				}
			}
			else
			{
				Util.Tr ("NAME CHANGE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Same flow as NameChange for heroine_name_, including the PlayerNameResult.NG_WORD check.
		/// </summary>
		IEnumerator SNameChange()
		{
			SvrConnect connect = SvrConnect.HeroineName(heroine_name_);
			// 最大三回通信試行.
			yield return connect.Connect(3);
			if(SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("HEROINE NAME CHANGE SUCCESSED");
					userData_.heroine_name = heroine_name_;
				} else if (SvrConnect.PlayerNameResult.NG_WORD == result) {
					Util.Tr ("HEROINE CHANGE NG_WORD");
					yield return DialogStep (ConstText.NGWord ());
				} else {
					Util.Tr ("HEROINE NAME CHANGE ERROR");
					yield return DialogStep (ConstText.ConnectError (result));
				}
			}
			else
			{
				Util.Tr ("HEROINE NAME CHANGE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Same flow as NameChange for profile_.
		/// </summary>
		IEnumerator ProfileChange()
		{
			SvrConnect connect = SvrConnect.Profile(profile_);
			// 最大三回通信試行.
			yield return connect.Connect(3);
			if(SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("PROFILE CHANGE SUCCESSED");
					userData_.profile = profile_;
				} else if (SvrConnect.PlayerNameResult.NG_WORD == result) {
					Util.Tr ("PROFILE CHANGE NG_WORD");
					yield return DialogStep (ConstText.NGWord ());
				} else {
					Util.Tr ("PROFILE CHANGE ERROR");
					yield return DialogStep (ConstText.ConnectError (result));
				}
			}
			else
			{
				Util.Tr ("PROFILE CHANGE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Same flow for one type/comment pair, checked against SetCommentResult.NG_WORD; on
		/// success only that type's stored message changes.
		/// </summary>
		IEnumerator CommentChange(string type, string comment)
		{
			var list = new List<KeyValuePair<string, string>>();
			list.Add(new KeyValuePair<string, string>(type, comment));
			SvrConnect connect = SvrConnect.SetComment(list);
			// 最大三回通信試行.
			yield return connect.Connect(3);
			if(SvrConnect.Result.SUCCESSED == connect.result)
			{
				var json = connect.GetResponceJson();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("COMMENT CHANGE SUCCESSED");
					userData_.SetUserMessage (type, comment);
				} else if (SvrConnect.SetCommentResult.NG_WORD == result) {
					Util.Tr ("COMMENT CHANGE NG_WORD");
					yield return DialogStep (ConstText.NGWord ());
				} else {
					Util.Tr ("COMMENT CHANGE ERROR");
					yield return DialogStep (ConstText.ConnectError (result));
				}
			}
			else
			{
				Util.Tr ("COMMENT CHANGE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Runs the PaymentDialog subscene for the game-money request with UpdateProfile_1 as its
		/// update callback, and releases it after its Drive returns.
		/// </summary>
		IEnumerator TradeDialogStep()
		{
			GameObject obj = SubScene.Create (SubScene.Name.PaymentDialog);
			PaymentDialog script = obj.GetComponent<PaymentDialog> ();
            subScene_ = script;
			script.SetUpdateFunc(() => UpdateProfile_1() );
			yield return script.Drive ();

			ReleaseSubScene();
		}

		/// <summary>
		/// Runs the TradeDialog subscene for the BUY_DIA request with the same callback and release
		/// as TradeDialogStep.
		/// </summary>
		IEnumerator PaymentDialogStep()
		{
			GameObject obj = SubScene.Create (SubScene.Name.TradeDialog);
			TradeDialog script = obj.GetComponent<TradeDialog> ();
            subScene_ = script;
			script.SetUpdateFunc(() => UpdateProfile_1() );
			yield return script.Drive ();

			ReleaseSubScene();
		}

        /// <summary>
        /// If no transfer code is stored, one is fetched first, and the step stops if the fetch
        /// fails to set it. Then the dialog opens and the loop runs per frame: close ends it, OK
        /// with an empty password shows a prompt, and OK with a password sends it; the request
        /// resets to NONE after each pass.
        /// </summary>
        IEnumerator IssueStep()
        {
            if (string.Empty == userData_.issue_code)
            {
                yield return GetTakeoverCode();
                if (string.Empty == userData_.issue_code) {
					yield break;
				}
            }

            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

            InitIssue();

            while (true)
            {
                // 閉じる.
                if (IssueExec.CLOSE == issueExec_)
                {
                    sound_.PlaySe(Sound.SeID.CANCEL);
                    break;
                }

                // ダイアログ処理.
                switch (issueExec_)
                {
                    case IssueExec.OK:
						// An empty password never reaches the server.
						if (string.Empty == password_) {
							string title = "入力内容に誤りがあります";
							List<string> texts = new List<string> ();
							texts.Add (string.Empty);
							texts.Add ("パスワードを入力してください");
							yield return DialogStep (title, texts);
						} else {
							sound_.PlaySe (Sound.SeID.BUTTON);
							yield return SetMovePassword ();
						}
						break;
					default:
						break;
                }
                issueExec_ = IssueExec.NONE;

                yield return null;
            }

            // Calls ReleaseSpotArea on the dialog layout and hides its root, so the next IssueStep
            // starts from a hidden dialog.
            uio_inheriting_issue_.ReleaseSpotArea();

            // ルートの大元が有効なときは無効にする.
            uioDialogRect_.gameObject.SetActive(false);
        }

        /// <summary>
        /// Rebuilds the dialog's controls each time it opens: three close buttons, a password field
        /// that starts empty, a button that opens it, an OK button and the current transfer code.
        /// </summary>
        void InitIssue()
        {
            // ルートの大元を有効にする.
            uioDialogRect_.gameObject.SetActive(true);

            UIOHelper uio = uio_inheriting_issue_;

            // 閉じるボタン.
            uio.ChangeSpotTag("bt_leftclose");
            UIOButton uio_button_close_left = UIHelper.CreateUIOButton(uio, "bt_leftclose");
            uio_button_close_left.onClick.AddListener(() =>
                {
                    issueExec_ = IssueExec.CLOSE;
                });

            // 閉じるボタン.
            uio.ChangeSpotTag("bt_rightclose");
            UIOButton uio_button_close_right = UIHelper.CreateUIOButton(uio, "bt_rightclose");
            uio_button_close_right.onClick.AddListener(() =>
                {
                    issueExec_ = IssueExec.CLOSE;
                });

            // 閉じるボタン.
            uio.ChangeSpotTag("btn_ctl_cancel");
            UIOButton uio_button_close = UIHelper.CreateUIOButton(uio, "btn_ctl_cancel");
            uio_button_close.onClick.AddListener(() =>
                {
                    issueExec_ = IssueExec.CLOSE;
                });

			// パスワード.
			{
				password_ = string.Empty;

				MMessageType.One mt = masterData_.mMessageType.GetIssuePassword ();

				UIO.UIOSpot spot_box = uio.FindSpot ("win00002");
				UIO.UIOSpot spot_txt = uio.FindSpot ("txt_password");

				UIHelper.InputFieldOption option_user_name = new UIHelper.InputFieldOption ();
				option_user_name.contentType = InputField.ContentType.Password;
				option_user_name.text_x = spot_txt.m_x - spot_box.m_x;
				option_user_name.text_y = spot_txt.m_y - spot_box.m_y;

				GameObject box_obj0 = uio.CreateSpotObject ("win00002");
				InputField input = UIHelper.CreateInputField (
					box_obj0,
					spot_txt.m_height,
					mt.max_length,
					string.Format("{0}文字以内", mt.max_length),
					option_user_name);

				box_obj0.SetActive (false);

				input.onEndEdit.AddListener ((password) => {
					// An empty entry keeps the previous password; after editing, the label always
					// shows password_.
					if(string.Empty != password) {
						password_ = password;
					}
					// 末尾セットして終了.
					uio.SetText("txt_password", password_);
					box_obj0.SetActive(false);
				});

				// パスワード入力ボタン.
				uio.ChangeSpotTag ("ctl00002");
				GameObject ctl_obj0 = uio.CreateSpotObject ("ctl00002");
				UIOButton ctl_btn0 = UIHelper.CreateUIOButton (ctl_obj0);
				ctl_btn0.SetPointerFunc (() => {
					uio.ChangeSpotTag ("ctl00002", 0, 0, true);
				}, () => {
					uio.ChangeSpotTag ("ctl00002", 1, 0, true);
				});
				ctl_btn0.onClick.AddListener (() => {
					sound_.PlaySe (Sound.SeID.BUTTON);
					box_obj0.SetActive(true);
					input.ActivateInputField();
					input.text = password_;
					uio.SetText ("txt_password", string.Empty);
					uio.Update();
				});
			}

            // 決定ボタン.
            uio.ChangeSpotTag("btn_ctl_OK");
            GameObject obj0 = uio.CreateSpotObject("btn_ctl_OK");
            UIOButton btn0 = UIHelper.CreateUIOButton(obj0);
            btn0.SetPointerFunc(() =>
                {
                    uio.ChangeSpotTag("btn_ctl_OK");
                },
                () =>
                {
                    uio.ChangeSpotTag("btn_ctl_OK", 1);
                });
            btn0.onClick.AddListener(() =>
                {
                    issueExec_ = IssueExec.OK;
                });

			// 引き継ぎコード.
			uio.SetText ("txt_code", userData_.issue_code);

			// パスワード.
			uio.SetText ("txt_password", string.Empty);

            uio.Update();

			issueExec_ = IssueExec.NONE;
        }

		/// <summary>
		/// On result 0 the response's code field goes into userData_.issue_code; on any failure the
		/// code stays as it was, which IssueStep checks afterwards.
		/// </summary>
		IEnumerator GetTakeoverCode()
		{
			SvrConnect connect = SvrConnect.GetTakeoverCode ();
			// 最大三回通信試行.
			yield return connect.Connect (3);
			if (SvrConnect.Result.SUCCESSED == connect.result) {
				JSON2Object json = connect.GetResponceJson ();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("GET TAKEOVER CODE SUCCESSED");
					userData_.issue_code = json.getString("code");
				} else {
					Util.Tr ("GET TAKEOVER CODE ERROR");
					yield return DialogStep (ConstText.ConnectError (result));
				}
			} else {
				Util.Tr ("GET TAKEOVER CODE FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Sends password_ with up to three attempts; on result 0 the result dialog runs to
		/// completion before control returns to the issue loop.
		/// </summary>
		IEnumerator SetMovePassword()
		{
			SvrConnect connect = SvrConnect.SetMovePassword (password_);
			// 最大三回通信試行.
			yield return connect.Connect (3);
			if (SvrConnect.Result.SUCCESSED == connect.result) {
				JSON2Object json = connect.GetResponceJson ();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("GET MOVE PASSWORD SUCCESSED");
					yield return PasswordResultDialog ();
				} else {
					Util.Tr ("GET MOVE PASSWORD ERROR");
					yield return DialogStep (ConstText.ConnectError(result));
				}
			} else {
				Util.Tr ("GET MOVE PASSWORD FAILED");
				yield return DialogStep (ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Shows the second dialog and waits until one of its three buttons sets the local close
		/// flag, then plays a sound and hides it.
		/// </summary>
		IEnumerator PasswordResultDialog()
		{
			sound_.PlaySe (Sound.SeID.OPEN_DIALOG);
			uioDialog2Rect_.gameObject.SetActive (true);

			UIOHelper uio = uio_inheriting_issue_2_;

			bool close = false;

			// 閉じるボタン.
			{
				uio.ChangeSpotTag ("btn_ctl_OK");
				UIOButton uio_button_close = UIHelper.CreateUIOButton (uio, "btn_ctl_OK");
				uio_button_close.onClick.AddListener (() => {
					close = true;
				});
			}
			{
				uio.ChangeSpotTag ("bt_leftclose");
				UIOButton uio_button_close = UIHelper.CreateUIOButton (uio, "bt_leftclose");
				uio_button_close.onClick.AddListener (() => {
					close = true;
				});
			}
			{
				uio.ChangeSpotTag ("bt_rightclose");
				UIOButton uio_button_close = UIHelper.CreateUIOButton (uio, "bt_rightclose");
				uio_button_close.onClick.AddListener (() => {
					close = true;
				});
			}

			while (!close) {
				yield return null;
			}
			sound_.PlaySe (Sound.SeID.BUTTON);

			uio.ReleaseSpotArea();
			uioDialog2Rect_.gameObject.SetActive (false);
		}

		/// <summary>
		/// Values start at 1 and are passed directly as the ctl_title tag in TweetDialogStep, so
		/// DELETE_CONFIRM selects tag 4.
		/// </summary>
		enum TweetDialogType
		{
			TWEET_NO_EXIST_SCREENSHOT = 1,
			TWEET_NO_EXIST_TWITTER_APP,
			DELETE_NO_EXIST_SCREENSHOT,
			DELETE_CONFIRM,
		}

		/// <summary>
		/// Close buttons call NGFunc and the OK button calls OKFunc; the coroutine waits until one
		/// of them sets close. DELETE_CONFIRM uses ctl_btn_2 as OK and sets ctl_btn_01 to tag 2,
		/// while every other type swaps the two.
		/// </summary>
		IEnumerator TweetDialogStep(TweetDialogType type, SimpleFunc OKFunc, SimpleFunc NGFunc)
		{
			sound_.PlaySe (Sound.SeID.OPEN_DIALOG);
			uioDialog3Rect_.gameObject.SetActive (true);

			UIOHelper uio = uio_profile_dialog_1_;


			bool close = false;

			uio.ChangeSpotTag ("ctl_title", (int)type);

			uio.ChangeSpotTag ("bt_leftclose");
			{
				UIOButton button = UIHelper.CreateUIOButton (uio, "bt_leftclose");
				button.onClick.AddListener (() => {
					close = true;
					if(null != NGFunc) NGFunc();
				});
			}

			uio.ChangeSpotTag ("bt_rightclose");
			{
				UIOButton button = UIHelper.CreateUIOButton (uio, "bt_rightclose");
				button.onClick.AddListener (() => {
					close = true;
					if(null != NGFunc) NGFunc();
				});
			}

			switch (type) {
			case TweetDialogType.DELETE_CONFIRM:
				uio.ChangeSpotTag ("ctl_btn_01", 2);
				uio.ChangeSpotTag ("ctl_btn_2", 0);
				{
					UIOButton ok = UIHelper.CreateUIOButton (uio, "ctl_btn_2");
					ok.onClick.AddListener (() => {
						close = true;
						if(null != OKFunc) OKFunc();
					});
				}
				break;
			default:
				uio.ChangeSpotTag ("ctl_btn_01", 0);
				uio.ChangeSpotTag ("ctl_btn_2", 2);
				{
					UIOButton ok = UIHelper.CreateUIOButton (uio, "ctl_btn_01");
					ok.onClick.AddListener (() => {
						close = true;
						if(null != OKFunc) OKFunc();
					});
				}
				break;
			}

			uio.Update();

			while (!close) {
				yield return null;
			}

			uio.ReleaseSpotArea();
			uioDialog3Rect_.gameObject.SetActive (false);
		}

		/// <summary>
		/// Passes a ConstText dialog's title and lines to the string-list overload.
		/// </summary>
		IEnumerator DialogStep(ConstText.DialogText dialogText)
		{
			yield return DialogStep (dialogText.title, dialogText.texts);
		}

		/// <summary>
		/// Runs a SimpleDialog subscene to completion, keeping it in subScene_ so that Release's
		/// ReleaseSubScene call covers it too, then releases it.
		/// </summary>
		IEnumerator DialogStep(string title, List<string> texts)
		{
			GameObject obj = SubScene.Create (SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog> ();
			subScene_ = script;

			script.SetText (title, texts, 18);

			yield return script.Drive ();

			ReleaseSubScene ();
		}

        /// <summary>
        /// One capture file: its name and write time from the directory listing, plus a texture
        /// that UpdateScreenShotOne attaches from the shared cache. The cache, not this object,
        /// destroys that texture.
        /// </summary>
        private class ScreenShotOne
        {
            public ScreenShotOne(string _fname, Date _date)
            {
                fname   = _fname;
                texture = null;
                date    = _date;
            }

            public string  fname   { get; private set; }
            public Texture texture { get; private set; }
            public Date    date    { get; private set; }

            public bool HasTexture()
            {
                return null != texture;
            }

            public void SetTexture(Texture _texture)
            {
                texture = _texture;
            }
        }
	}
}
