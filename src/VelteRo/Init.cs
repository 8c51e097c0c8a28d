/*
 * Runs the game's startup scene. It downloads the master CSVs and every asset the master tables
 * refer to, loads them into shared singletons, then checks the player's save data with the server.
 * On success it moves to the main scene; on any failure it moves to the title scene. Start
 * launches CoroDrive, which runs LoadCsv and then CheckSaveData (or a tutorial load in tutorial
 * debug mode). Both steps report success only by calling a callback that sets a local flag, so
 * returning without calling it counts as failure. LoadCsv downloads in ordered batches, because
 * each later file list is built from tables parsed out of an earlier batch, and errors show a
 * dialog through DialogStep before the scene changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// All work happens in the coroutine started from Start. RequestScene, updateActions_ and
	/// subScenes_ are inherited members used to change scene, run the gauge update and track open
	/// dialogs.
	/// </summary>
	public class Init : SceneBase
	{
		/// <summary>
		/// The four singleton references are cached in Awake and stay null if Awake takes the boot
		/// branch instead.
		/// </summary>
		private Root root_;
		private MasterData masterData_;
		private UserData userData_;
		private MaterialData materialData_;
		/// <summary>
		/// Non-null only from CreateDownLoader at the start of LoadCsv until ReleaseDownLoader in
		/// CoroDrive. The gauge closure in LoadCsv reads its progress, so that closure is removed
		/// from updateActions_ on every path before CoroDrive releases it.
		/// </summary>
		private FileDownloader fileDownloader_;

		private void Awake()
		{
			// If the root has not been booted, RootBoot is called and Awake returns at once, so
			// neither the singleton fields nor the camera below are set up here.
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}
			root_ = Root.Get();
			masterData_ = MasterData.Get();
			userData_ = UserData.Get();
			materialData_ = MaterialData.Get();

			// Camera深度
			Transform tr = transform.Find("Camera");
			// The largest depth in use is added to MainCamera's own depth. For example, a depth of
			// 1 with a largest of 5 becomes 6, so it draws after cameras of lower depth.
			float depth = Util.LargestCameraDepth();

			// Screen表示領域設定
			Rect pr = Util.ScreenViewPort();

			// Expects a child named "Camera" holding a child named "MainCamera"; if either is
			// missing, Find returns null and this line throws.
			Camera cam = tr.Find("MainCamera").GetComponent<Camera>();
			cam.depth += depth;
			cam.rect = pr;
		}

		private void Start()
		{
			// The whole load and login sequence runs in this coroutine rather than in Start
			// itself.
			StartCoroutine(CoroDrive());
		}

		protected override void Release()
		{
			base.Release();
		}

		private IEnumerator CoroDrive()
		{
			// CSVファイルロード
			{
				bool ok = false;
				// ok becomes true only when LoadCsv reaches its final line. Every error branch
				// inside it ends early, leaving ok false.
				yield return LoadCsv(() => { ok = true; });
				// The downloader is destroyed and the loading display ended whether loading
				// succeeded or not, before the scene is chosen.
				ReleaseDownLoader();
				root_.LoadingEnd();

				if (!ok) {
					RequestScene(Scene.TITLE);
					yield break;
				}
			}

			// In tutorial debug mode the server save-data check is skipped and
			// userData_.TutorialLoad is used instead.
			if (DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				// チュートリアルモード
				userData_.TutorialLoad();
			} else {
				// 通信処理用Loading表示
				root_.LoadingStart(Loading.LoadingType.SHORT);

				// セーブデータ確認
				bool ok = false;
				// CheckSaveData calls back only when the server reply arrives and its result field
				// is 0; every other outcome sends the player to the title scene.
				yield return CheckSaveData(() => { ok = true; });
				if (!ok) {
					RequestScene(Scene.TITLE);
					yield break;
				}
			}

			// Reached only after the CSV and asset load and the save-data step have both
			// succeeded.
			RequestScene(Scene.MAIN);
		}

		// FileDownloader
		private void CreateDownLoader()
		{
			GameObject obj = new GameObject();
			fileDownloader_ = obj.AddComponent<FileDownloader>();
		}
		private void ReleaseDownLoader()
		{
			// The null check and the reset to null make a second call harmless.
			if (null != fileDownloader_) {
				Util.DestroyGameObject(fileDownloader_.gameObject);
				fileDownloader_ = null;
			}
		}

		private IEnumerator LoadCsv(SimpleFunc OkFunc)
		{
			// Must run first, because every CheckFile call in this coroutine goes through
			// fileDownloader_.
			CreateDownLoader();

			// 先にロード必須CSV確保
			{
				// Loading開始時間
				float loading_start_time = Time.realtimeSinceStartup;

				// ロード用ゲージ表示
				root_.LoadingStart(Loading.LoadingType.SHORT);

				// ゲージ用CSVダウンロード
				{
					List<string> filelist = new List<string>();
					filelist.Add(FileName.uioCsv);
					filelist.Add(FileName.loadingCsv);
					// This first batch is the only CheckFile call in this coroutine that passes
					// true as its second argument.
					yield return fileDownloader_.CheckFile(filelist, true);
				}
				// After each CheckFile the status is tested in the same way. FAILED shows a
				// connection error and STORAGE_ERROR shows a storage error; both end the coroutine
				// without calling OkFunc.
				if (FileDownloader.Status.FAILED == fileDownloader_.status) {
					yield return LoadErrorStep(ConstText.ConnectError(0));
					yield break;
				} else if (FileDownloader.Status.STORAGE_ERROR == fileDownloader_.status) {
					yield return LoadErrorStep(ConstText.Storage());
					yield break;
				}

				// ゲージ用CSV読み込み
				masterData_.LoadCsvUIO();

				// 画像ファイルダウンロード
				{
					List<string> filelist = new List<string>();

					List<int> loadingImageList = new List<int>();
					// Several mLoading rows can share one image id. The seen-list ensures each
					// LoadingImage file is requested only once.
					foreach (MLoading.One one in masterData_.mLoading.list) {
						if (loadingImageList.Contains(one.image)) {
							continue;
						}
						filelist.Add(FileName.LoadingImage(one.image));
						loadingImageList.Add(one.image);
					}

					yield return fileDownloader_.CheckFile(filelist, false);
				}
				if (FileDownloader.Status.FAILED == fileDownloader_.status) {
					yield return LoadErrorStep(ConstText.ConnectError(0));
					yield break;
				} else if (FileDownloader.Status.STORAGE_ERROR == fileDownloader_.status) {
					yield return LoadErrorStep(ConstText.Storage());
					yield break;
				}

				{
					// 時間差し引きして残り時間で無理矢理Loading
					float loading_wait_time = loading_start_time + 1.0f - Time.realtimeSinceStartup;
					// Pads the short loading display to at least one second in total, and always
					// waits at least 0.5 s. If 0.3 s has passed, the wait is 1.0 − 0.3 = 0.7 s. If
					// 0.8 s has passed, the computed 0.2 s is raised to 0.5 s.
					if (loading_wait_time < 0.5f) {
						loading_wait_time = 0.5f;
					}
					yield return new WaitForSeconds(loading_wait_time);
				}

				// The SHORT loading display is ended before the UPDATE type is started below.
				root_.LoadingEnd();
			}

			// 表示開始
			float update_start_time = Time.realtimeSinceStartup;
			root_.LoadingStart(Loading.LoadingType.UPDATE);

			// 汎用ゲージ表示こうしん
			SimpleFunc updateAction = delegate() {
				// Converts the downloader's progress fraction to a whole percent, truncating
				// toward zero, so a progress of 0.426 shows 42.
				root_.loadingScript.SetPercent((int)(fileDownloader_.progress * 100.0f));
			};
			// From here on, every exit path removes updateAction again before showing a dialog or
			// calling OkFunc.
			updateActions_.Add(updateAction);

			// CSV DL
			{
				List<string> filelist = new List<string>();
				filelist.Add(FileName.utilityCsv);
				filelist.Add(FileName.positionCsv);
				filelist.Add(FileName.initCsv);
				filelist.Add(FileName.avatarCsv);
				filelist.Add(FileName.avatarGroupCsv);
				filelist.Add(FileName.bgmListCsv);
				filelist.Add(FileName.charaCsv);
				filelist.Add(FileName.charaVoiceCsv);
				filelist.Add(FileName.charaStillCsv);
				filelist.Add(FileName.charaStoryCsv);
				filelist.Add(FileName.cardCsv);
				filelist.Add(FileName.cardAutoCsv);
				filelist.Add(FileName.cardLimitOverCsv);
				filelist.Add(FileName.cardOverItemCsv);
				filelist.Add(FileName.cardUnitCsv);
				filelist.Add(FileName.charaExpCsv);
				filelist.Add(FileName.charaModelCsv);
				filelist.Add(FileName.clientCsv);
				filelist.Add(FileName.commonIconCsv);
				filelist.Add(FileName.danceCsv);
				filelist.Add(FileName.danceClientCsv);
				filelist.Add(FileName.danceMusicCsv);
				filelist.Add(FileName.danceVoiceCsv);
				filelist.Add(FileName.eventCsv);
				filelist.Add(FileName.eventBoostCardCsv);
				filelist.Add(FileName.eventFoodCsv);
				filelist.Add(FileName.eventRewardCsv);
				filelist.Add(FileName.eventShopCsv);
				filelist.Add(FileName.eventStoryCsv);
				filelist.Add(FileName.expCsv);
				filelist.Add(FileName.foodCsv);
				filelist.Add(FileName.foodCutleryCsv);
				filelist.Add(FileName.foodGroupCsv);
				filelist.Add(FileName.foodGrowCsv);
				filelist.Add(FileName.foodMaterialCsv);
				filelist.Add(FileName.foodOrderCsv);
				filelist.Add(FileName.friendTabCsv);
				filelist.Add(FileName.gachaDetailCsv);
				filelist.Add(FileName.gachaGoodsCsv);
				filelist.Add(FileName.gachaDropCsv);
				filelist.Add(FileName.interiorCsv);
				filelist.Add(FileName.interiorGroupCsv);
				filelist.Add(FileName.itemCsv);
				filelist.Add(FileName.jitanCsv);
				filelist.Add(FileName.loginBonusPrizeCsv);
				filelist.Add(FileName.kitchenCsv);
				filelist.Add(FileName.messageTypeCsv);
				filelist.Add(FileName.missionCsv);
				filelist.Add(FileName.missionRewardCsv);
				filelist.Add(FileName.paymentCsv);
				filelist.Add(FileName.paymentOmakeCsv);
				filelist.Add(FileName.seListCsv);
				filelist.Add(FileName.skillCsv);
				filelist.Add(FileName.shopSizeCsv);
				filelist.Add(FileName.shortStoryCsv);
				filelist.Add(FileName.shortStoryMaterialCsv);
				filelist.Add(FileName.storageGroupCsv);
				filelist.Add(FileName.storyCsv);
				filelist.Add(FileName.tradeCsv);
				filelist.Add(FileName.tutorialGachaDropCsv);
				filelist.Add(FileName.uioCsv);
				filelist.Add(FileName.uioBgCsv);
				filelist.Add(FileName.storyCharaPosCsv);
				filelist.Add(FileName.storyCharaSizeCsv);
				filelist.Add(FileName.storyEmoteTextureCsv);
				filelist.Add(FileName.storyItemPosCsv);
				filelist.Add(FileName.storyItemSizeCsv);
				filelist.Add(FileName.storyTextMetaCsv);
				filelist.Add(FileName.storySwfInfoCsv);
				filelist.Add(FileName.storyUiWindowInfoCsv);
				filelist.Add(FileName.storyUiBackLogInfoCsv);
				filelist.Add(FileName.storyScriptTextJpHyphenationCsv);
				filelist.Add(FileName.replace_name);
				filelist.Add(FileName.speed_table);
				filelist.Add(FileName.script_macro);

				// These are the tables that LoadCsvMain parses. That must happen before filelist_2
				// is built, because filelist_2 is built from their contents.
				yield return fileDownloader_.CheckFile(filelist, false);
			}

			if (FileDownloader.Status.FAILED == fileDownloader_.status) {
				// 汎用ゲージ表示削除
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.ConnectError(0));
				yield break;
			} else if (FileDownloader.Status.STORAGE_ERROR == fileDownloader_.status) {
				// 汎用ゲージ表示削除
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.Storage());
				yield break;
			}

			// 汎用ゲージ表示100%
			root_.loadingScript.SetPercent(100);

			// 時間差で表示切り替え
			{
				// Uses the same timing rule as the first stage: at least one second from the start
				// of the UPDATE display, and never less than 0.5 s of waiting.
				float wait_time = update_start_time + 1.0f - Time.realtimeSinceStartup;
				if (wait_time < 0.5f) {
					wait_time = 0.5f;
				}
				yield return new WaitForSeconds(wait_time);
			}

			// CSV読み込み
			masterData_.LoadCsvMain();

			// ファイルダウンロード
			List<string> filelist_2 = new List<string>();
			// BGMリスト
			List<string> bgmList = new List<string>();
			// SEリスト
			List<string> seList = new List<string>();
			// 追加ボイスリスト
			Dictionary<int, List<int>> voiceDict = new Dictionary<int, List<int>>();

			// Bgm
			bgmList.Add(Sound.BgmID.RES_TITLE.data_id);

			// キャラ
			{
				// From here, filelist_2 is filled from tables loaded by LoadCsvMain, and bgmList,
				// seList and voiceDict only serve to skip duplicates. RES_TITLE's id is put
				// straight into bgmList, so any later SetBgmList call with that id returns early,
				// and this code never adds that asset to filelist_2.
				Dictionary<int, MChara.One> values = masterData_.mChara.GetAll();
				foreach (KeyValuePair<int, MChara.One> pair in values) {
					MChara.One one = pair.Value;

					int id = one.chara_id;
					
					// ミニキャラ画像
					filelist_2.Add(FileName.CharaSmall(id));
					
					// ボイス
					if (one.is_target) {
						// Only characters with is_target get dance voices, taken from every voice
						// type from MIN to MAX inclusive. SetVoiceList drops repeats across types.
						for (int i = MDanceVoice.Type.MIN; i <= MDanceVoice.Type.MAX; i++) {
							List<int> voice = masterData_.mDanceVoice.GetVoice(id, i);
							foreach (int voice_id in voice) {
								SetVoiceList(filelist_2, voiceDict, id, voice_id);
							}
						}
					}

					// フリートーク
					filelist_2.Add(FileName.CharaFreeTalkCsv(id));

					// プロフエモーション
					filelist_2.Add(FileName.EmoteZip(one.prof_emote));
				}
			}
			
			// カード
			{
				List<int> list = new List<int>();

				foreach (KeyValuePair<int, MCard.One> pair in masterData_.mCard.dict) {
					MCard.One one = pair.Value;

					int id = one.card_id;
					
					// カード画像
					filelist_2.Add(FileName.CardSmall(id));
					filelist_2.Add(FileName.CardLarge(id));
					filelist_2.Add(FileName.CardCutin(id));
					filelist_2.Add(FileName.CardIcon(id));
					filelist_2.Add(FileName.CardGrowCsv(id));

					// 再生DNAダウンロード
					int danceId = one.dance_id;
					// Cards that share a dance_id request the dance animation asset only once; the
					// per-card images are added for every card.
					if (!list.Contains(danceId)) {
						list.Add(danceId);
						// 再生DNA
						filelist_2.Add(FileName.DanceAnimAsset(danceId));
					}

					// 限界突破カード
					if (one.image_change) {
						// Cards with image_change also get the four "After" image variants, on top
						// of the five files every card gets.
						filelist_2.Add(FileName.CardSmallAfter(id));
						filelist_2.Add(FileName.CardLargeAfter(id));
						filelist_2.Add(FileName.CardCutinAfter(id));
						filelist_2.Add(FileName.CardIconAfter(id));
					}
				}
			}

			// モデルデータ
			List<int> interiorFigureTypes = new List<int>();
			// Shop-background interiors fetch only a background image. Every other interior type
			// gets an icon and a model asset.
			foreach (KeyValuePair<int, MInterior.One> pair in masterData_.mInterior.dict) {
				MInterior.One one = pair.Value;

				// Each figure type above zero is recorded once. After the filelist_2 download,
				// interiorFigureTypes drives mInteriorFigureType.Load, so its CSV must be in this
				// batch.
				if(0<one.figure_type && !interiorFigureTypes.Contains(one.figure_type)){
					interiorFigureTypes.Add(one.figure_type);
					// モデル切り替え情報CSV
					filelist_2.Add(FileName.InteriorFigureTypeCsv(one.figure_type));
				}

				// ショップ背景
				if (MInterior.Type.SHOP_BG == one.interior_type) {
					// 背景画像のみ
					filelist_2.Add(FileName.ShopBgImage(one.model_id));
				} else {
					// アイコン画像
					filelist_2.Add(FileName.InteriorIcon(one.model_id));

					// モデル
					filelist_2.Add(FileName.InteriorAsset(one.model_id));
				}

				// VR備品
				if(0 < one.script_id){
					// VR script files are requested only for interiors with a positive script_id.
					filelist_2.Add(FileName.VRScript(one.script_id));
				}
			}

			// インテリアグループ
			foreach (KeyValuePair<int, MInteriorGroup.One> pair in masterData_.mInteriorGroup.dict) {
				MInteriorGroup.One one = pair.Value;
				// is_image and is_icon are independent, so a group may get the on/off images, the
				// single icon, both, or nothing.
				if (one.is_image) {
					// 画像
					filelist_2.Add(FileName.InteriorGroupOnIcon(one.group));
					filelist_2.Add(FileName.InteriorGroupOffIcon(one.group));
				}
				if (one.is_icon) {
					// アイコン
					filelist_2.Add(FileName.InteriorGroupIcon(one.group));
				}
			}

			// 料理
			foreach (KeyValuePair<int, MFood.One> pair in masterData_.mFood.dict) {
				// アイコン画像
				filelist_2.Add(FileName.FoodIcon(pair.Key));
			}

			// 料理材料
			foreach (KeyValuePair<int, MFoodMaterial.One> pair in masterData_.mFoodMaterial.dict) {
				// Material icons are named by food_material_id, whereas food icons above use the
				// dictionary key.
				MFoodMaterial.One one = pair.Value;

				// Before画像
				filelist_2.Add(FileName.FoodBeforeIcon(one.food_material_id));
				// After 画像
				filelist_2.Add(FileName.FoodAfterIcon(one.food_material_id));
			}

			// 料理グループ
			{
				List<MFoodGroup.One> tabList = masterData_.mFoodGroup.GetTabList();
				foreach (MFoodGroup.One one in tabList) {
					// A food group needs both a positive tab_sort and is_image before its on/off
					// tab images are requested.
					if (0 < one.tab_sort && one.is_image) {
						// 画像
						filelist_2.Add(FileName.FoodGroupOnIcon(one.food_group));
						filelist_2.Add(FileName.FoodGroupOffIcon(one.food_group));
					}
				}
			}

			// アバター＆キャラモデル
			{
				List<int> bodyIds = new List<int>();
				List<int> hairIds = new List<int>();
				List<int> faceIds = new List<int>();
				List<int> hairCsvId = new List<int>();

				// Body, hair and face ids each have their own seen-list, and only ids above zero
				// count. The bone CSV list is separate from hairIds. So if hair 7 first appears on
				// a model without springbone and later on one with it, the asset is added once and
				// the bone CSV is added at the later model.
				foreach (KeyValuePair<int, MCharaModel.One> pair in masterData_.mCharaModel.dict) {
					MCharaModel.One one = pair.Value;
					int chara_id = one.chara_id;

					// ボディ
					int body = one.body_id;
					if (0 < body && !bodyIds.Contains(body)) {
						filelist_2.Add(FileName.CharaBodyAsset(body));
						bodyIds.Add(body);
					}
					// 髪
					int hair = one.hair_id;
					if (0 < hair) {
						if (!hairIds.Contains(hair)) {
							filelist_2.Add(FileName.CharaHairAsset(hair));
							hairIds.Add(hair);
						}
						if (one.use_springbone && !hairCsvId.Contains(hair)) {
							// 髪ボーンテーブル
							filelist_2.Add(FileName.CharaHairBoneCsv(hair));
							hairCsvId.Add(hair);
						}
					}
					// 顔
					int face = one.face_id;
					if (0 < face && !faceIds.Contains(face)) {
						filelist_2.Add(FileName.CharaFaceAsset(face));
						faceIds.Add(face);
					}
				}
			}

			foreach (KeyValuePair<int, MAvatar.One> pair in masterData_.mAvatar.dict) {
				int avater_id = pair.Value.avatar_id;
				// アイコン
				filelist_2.Add(FileName.AvatarIcon(avater_id));
				// アセット
				filelist_2.Add(FileName.AvaterAsset(avater_id));
			}
			foreach (KeyValuePair<int, MAvatarGroup.One> pair in masterData_.mAvatarGroup.dict) {
				MAvatarGroup.One one = pair.Value;
				if (one.is_image) {
					// 画像
					filelist_2.Add(FileName.AvatarGroupIconOn(one.group));
					filelist_2.Add(FileName.AvatarGroupIconOff(one.group));
				}
			}

			// カトラリー
			foreach (KeyValuePair<int,MFoodCutlery.One> pair in masterData_.mFoodCutlery.dict) {
				// This is_model test is repeated after the download to call LoadCutlery. The two
				// loops must select the same entries, or a load would be attempted for a file
				// never fetched.
				if (pair.Value.is_model) {
					// モデル
					filelist_2.Add(FileName.CutleryAsset(pair.Key));
				}
			}

			// キャラ共通アニメ
			filelist_2.Add(FileName.CharaCommonAnimAsset());
			// キャラ共通表情アニメ
			filelist_2.Add(FileName.CharaFaceAnimAsset());
			// 衣装室
			filelist_2.Add(FileName.ClosetFieldAsset());
			// 料理風景
			filelist_2.Add(FileName.CookingDishAsset());

			// キャラスチルとボイスと背景
			{
				List<string> addedBgImg = new List<string>();
				foreach (KeyValuePair<int, MCharaStill.One> pair in masterData_.mCharaStill.dict) {
					MCharaStill.One one = pair.Value;
					// Every still gets a thumbnail. Background images are added only for stills
					// that name a file, and only once per name, because several stills may share a
					// background.
					string string_file_name = one.file_name;

					// スチル一覧用のサムネイル
					filelist_2.Add(FileName.CharaStillThumbnail(pair.Key));

					// ゲーム背景
					if (string.Empty == string_file_name) {
						continue;
					}

					if (addedBgImg.Contains(string_file_name)) {
						continue;
					}
					filelist_2.Add(FileName.BgImg(string_file_name));
					addedBgImg.Add(string_file_name);
				}
			}
			
			// Goes through SetVoiceList, so voices already added for characters are not requested
			// twice.
			foreach (KeyValuePair<int, MCharaVoice.One> pair in masterData_.mCharaVoice.dict) {
				SetVoiceList(filelist_2, voiceDict, pair.Value.chara_id, pair.Value.voice_id);
			}


			// BGM & SEリスト追加
			foreach (KeyValuePair<string, MSoundList.One> pair in masterData_.mBgmList.dict) {
				// Only BGM and SE entries flagged is_init are fetched at startup; the shared lists
				// drop ids already added.
				if (pair.Value.is_init) {
					SetBgmList(filelist_2, bgmList, pair.Value.data_id);
				}
			}
			foreach (KeyValuePair<string, MSoundList.One> pair in masterData_.mSeList.dict) {
				if (pair.Value.is_init) {
					SetSeList(filelist_2, seList, pair.Value.data_id);
				}
			}

			// UIO
			{
				List<string> checked_uio_file = new List<string>();
				// Several UIO entries can point at one zip; the name list makes each zip appear
				// once.
				foreach (KeyValuePair<string, MUIOFileList.Info> pair in masterData_.mUIOFileList.dict) {
					var one = pair.Value;
					string uioFile = one.uio_file;
					if(checked_uio_file.Contains(uioFile)){
						// チェック済みならスキップ
						continue;
					}
					filelist_2.Add(FileName.UIOZip(uioFile));
					checked_uio_file.Add(uioFile);
				}
			}
			{
				List<int> checked_uio_bg = new List<int>();
				foreach (KeyValuePair<int, string> pair in masterData_.mUIOBgList.dict) {
					int imageId = pair.Key;
					if(checked_uio_bg.Contains(imageId)){
						// チェック済みならスキップ
						continue;
					}
					filelist_2.Add(FileName.UIOBg(pair.Key));
					checked_uio_bg.Add(imageId);
				}
			}


			// ガチャ
			{
				// 既にロードされたガチャ背景
				List<int> checked_gacha = new List<int>();
				// Many goods rows can belong to one gacha, but its seven image and effect files
				// are added only the first time its gacha_id is seen.
				foreach (KeyValuePair<int, MGachaGoods.One> pair in masterData_.mGachaGoods.dict) {
					if (checked_gacha.Contains(pair.Value.gacha_id)) {
						continue;
					}

					filelist_2.Add(FileName.GachaBg(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaChara1(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaChara2(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaChara3(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaEffect(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaLogo(pair.Value.gacha_id));
					filelist_2.Add(FileName.GachaSR(pair.Value.gacha_id));
					checked_gacha.Add(pair.Value.gacha_id);
				}
			}
			// アイテム
			foreach (KeyValuePair<int, MItem.One> pair in masterData_.mItem.dict) {
				filelist_2.Add(FileName.ItemIcon(pair.Value.item_id));
			}

			// ダンス曲
			foreach (KeyValuePair<int, MDanceMusic.One> pair in masterData_.mDanceMusic.dict) {
				SetBgmList(filelist_2, bgmList, pair.Value.dance_bgm);
			}

			// 客
			foreach (KeyValuePair<int, MClient.One> pair in masterData_.mClient.dict) {
				MClient.One one = pair.Value;
				filelist_2.Add(FileName.ClientWaitIcon(one.client_id));

				// Every client gets a wait icon, but voices are added only for clients whose
				// chara_id is positive.
				if (one.chara_id <= 0) {
					continue;
				}
				SetVoiceList(filelist_2, voiceDict, one.chara_id, one.come_voice);
				foreach (int voice_id in one.reaction) {
					SetVoiceList(filelist_2, voiceDict, one.chara_id, voice_id);
				}
			}

			// キッチン
			foreach (KeyValuePair<int, MKitchen.One> pair in masterData_.mKitchen.dict) {
				filelist_2.Add(FileName.KitchenIcon(pair.Value.kitchen_id));
				// SetSeList ignores an empty create_se and any id already requested.
				SetSeList(filelist_2, seList, pair.Value.create_se);
			}

			// ストレージグループアイコン
			{
				List<MStorageGroup.One> groups = masterData_.mStorageGroup.GetAllList();
				foreach (MStorageGroup.One one in groups) {
					filelist_2.Add(FileName.storageGroupIcon(one.group));
				}
			}

			// フレンド・ドレッサー
			{
				List<MFriendTab.One> list = masterData_.mFriendTab.GetAllList();
				foreach (MFriendTab.One one in list) {
					filelist_2.Add(FileName.friendTabIcon(one.tab_id));
				}
			}

			// ミッション
			{
				List<int> checked_mission = new List<int>();
				// Mission reward icons are first collected as unique positive ids, in the order
				// first seen, and then one file is added per id.
				foreach (KeyValuePair<int, List<MMissionReward.One>> pair in masterData_.mMissionReward.dict) {
					foreach (MMissionReward.One one in pair.Value) {
						if (one.icon <= 0) {
							continue;
						}
						if (checked_mission.Contains(one.icon)) {
							continue;
						}
						checked_mission.Add(one.icon);
					}
				}
				foreach (int mission_icon in checked_mission) {
					filelist_2.Add(FileName.MissionIcon(mission_icon));
				}
			}

			// 共通アイコン
			foreach (KeyValuePair<int, string> pair in masterData_.mCommonIcon.dict) {
				filelist_2.Add(FileName.CommonIcon(pair.Key));
			}

			// ログインボーナス
			{
				List<string> checked_loginbonus_bg = new List<string>();
				List<int> checked_loginbonus_image = new List<int>();
				foreach (KeyValuePair<int, Dictionary<int, MLoginBonusPrize.One>> pair in masterData_.mLoginBonusPrize.dict) {
					foreach (KeyValuePair<int, MLoginBonusPrize.One> pair2 in pair.Value) {
						MLoginBonusPrize.One one = pair2.Value;

						string bgImageId = one.bg_id;
						int eventId = one.event_id;

						// Backgrounds are skipped when unnamed or already added. The event image
						// is added once per event_id. The voice goes through SetVoiceList, which
						// drops non-positive ids.
						if (string.Empty != bgImageId && !checked_loginbonus_bg.Contains(bgImageId)) {
							filelist_2.Add(FileName.BgImg(bgImageId));
							checked_loginbonus_bg.Add(bgImageId);
						}
						if (!checked_loginbonus_image.Contains(eventId)) {
							filelist_2.Add(FileName.LoginBonusEvent(eventId));
							checked_loginbonus_image.Add(eventId);
						}
						SetVoiceList(filelist_2, voiceDict, one.voice_chara_id, one.voice_id);
					}
				}
			}

			// ショートストーリー
			foreach (KeyValuePair<int, MShortStory.One> pair in masterData_.mShortStory.dict) {
				// Short stories for which IsRequestedMaterial returns true are not added. Story
				// character images apply the same check, and also require chara_image to be above
				// zero.
				if (materialData_.IsRequestedMaterial(MaterialData.StoryMaterial.ShortStory, pair.Key.ToString(), true)) {
					continue;
				}
				filelist_2.Add(FileName.ShortStory(pair.Key));
			}

			foreach (MShortStoryMaterial.One one in masterData_.mShortStoryMaterial.list) {
				if(0 < one.chara_image){
					if(! materialData_.IsRequestedMaterial(MaterialData.StoryMaterial.CharaImage,one.chara_image.ToString(), true)){
						filelist_2.Add(FileName.StoryCharaZip(one.chara_image));
					}
				}
			}

			// Event and event-story images are requested only when the app runs in DEVELOP mode.
			if (ConstData.appMode == ConstData.APP_MODE.DEVELOP) {
				// イベント
				foreach (KeyValuePair<int, MEvent.One> pair in masterData_.mEvent.dict) {
					int id = pair.Value.event_id;

					filelist_2.Add(FileName.EventTop(id));
					filelist_2.Add(FileName.EventStoryImage(id));
					filelist_2.Add(FileName.EventBanner(id));
					if (pair.Value.is_dance) {
						filelist_2.Add(FileName.EventDrop(id));
					}
					if (pair.Value.is_cook) {
						filelist_2.Add(FileName.EventIcon(id));
					}
				}

				// イベントストーリー
				foreach (KeyValuePair<int, MEventStory.One> pair in masterData_.mEventStory.dict) {
					int id = pair.Value.story_id;
					filelist_2.Add(FileName.EventStoryIcon(id));
				}
			}

			// チュートリアル
			if (userData_.isTutorial) {
				foreach (KeyValuePair<int, int> pair in TutorialStep.tutorial_chapter){
					// Each tutorial_chapter entry maps a first story number to a count. For
					// example, key 100 with value 3 adds stories 100, 101 and 102.
					for (int idx = 0; idx < pair.Value; ++idx){
						filelist_2.Add(FileName.TutorialStory(pair.Key + idx));
					}
				}

				// The tutorial uses gacha id 0, so its seven gacha files are fetched only when the
				// user is in the tutorial.
				filelist_2.Add(FileName.GachaBg(0));
				filelist_2.Add(FileName.GachaChara1(0));
				filelist_2.Add(FileName.GachaChara2(0));
				filelist_2.Add(FileName.GachaChara3(0));
				filelist_2.Add(FileName.GachaEffect(0));
				filelist_2.Add(FileName.GachaLogo(0));
				filelist_2.Add(FileName.GachaSR(0));
			}

			// ダウンロード開始（重いので分割）
			yield return fileDownloader_.CheckFile(filelist_2, false);

			// A failure here ends the coroutine before any of the loads below run.
			if (FileDownloader.Status.FAILED == fileDownloader_.status) {
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.ConnectError(0));
				yield break;
			} else if (FileDownloader.Status.STORAGE_ERROR == fileDownloader_.status) {
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.Storage());
				yield break;
			}

			// フリートーク読み込み
			masterData_.LoadCsvFreeTalk();

			//各データの読み込み
			foreach (int interior_figure_type in interiorFigureTypes){
				// Runs only after the download above, which contains each InteriorFigureTypeCsv
				// collected earlier.
				masterData_.mInteriorFigureType.Load(interior_figure_type);
			}

			foreach (KeyValuePair<int, MFoodCutlery.One> pair in masterData_.mFoodCutlery.dict) {
				if(pair.Value.is_model){
					// モデル
					yield return materialData_.LoadCutlery(pair.Key);
				}
			}
			// The cutlery models and the shared character animation controller are loaded in
			// order, each awaited before the next.
			yield return materialData_.LoadCharaCommonAnimCtrl();

			// ステージ内で使うSEがロードされてるかのチェック、ロードされていなかったら強制ロード
			yield return Sound.Get().LoadDefaultSound();

			// ダウンロード開始（モデルなど ↑を使うのでここ
			{
				List<string> filelist = new List<string>();

				// テキストデータ
				{
					List<int> textTags = new List<int>();
					// Gacha text is fetched only for pickup drops, once per card_id, even when a
					// card appears in several drops.
					foreach (KeyValuePair<int, MGachaDrop.One> pair in masterData_.mGachaDrop.dict) {
						MGachaDrop.One one = pair.Value;
						if (!one.pickup) {
							// ピックアップじゃない
							continue;
						}
						if (textTags.Contains(one.card_id)) {
							continue;
						}
						filelist.Add(FileName.GachaText(one.card_id));
						textTags.Add(one.card_id);
					}
				}

				// The last batch is downloaded after the loads above. A failure at this point
				// still leaves the earlier loaded data in place.
				yield return fileDownloader_.CheckFile(filelist, false);
			}

			if (FileDownloader.Status.FAILED == fileDownloader_.status) {
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.ConnectError(0));
				yield break;
			} else if (FileDownloader.Status.STORAGE_ERROR == fileDownloader_.status) {
				updateActions_.Remove(updateAction);
				yield return LoadErrorStep(ConstText.Storage());
				yield break;
			}

			// 汎用ゲージ表示削除
			updateActions_.Remove(updateAction);

			// 汎用ゲージ表示100%見せる
			root_.loadingScript.SetPercent(100);
			// Holds the gauge at 100% for 0.2 s before reporting success.
			yield return new WaitForSeconds(0.2f);

			// OK時の処理に移行
			OkFunc();
		}

		/// <summary>
		/// Ends the loading display and shows the error dialog, returning only after the player
		/// closes it. The caller then stops, and CoroDrive sends the player to the title scene.
		/// </summary>
		private IEnumerator LoadErrorStep(ConstText.DialogText dialogText)
		{
			// LoadingEnd
			root_.LoadingEnd();

			// エラー表示してタイトルへ
			yield return DialogStep(dialogText);
		}
		
		private void SetBgmList(List<string> filelist, List<string> list, string data_id)
		{
			// Null or empty ids are ignored. The list lookup is a linear search that keeps each
			// BGM asset to a single entry in filelist.
			if (string.IsNullOrEmpty(data_id)) {
				return;
			}

			if (list.Contains(data_id)) {
				return;
			}
			list.Add(data_id);

			filelist.Add(FileName.BgmAsset(data_id));
		}
		private void SetSeList(List<string> filelist, List<string> list, string data_id)
		{
			if (string.IsNullOrEmpty(data_id)) {
				return;
			}

			if (list.Contains(data_id)) {
				return;
			}
			list.Add(data_id);

			filelist.Add(FileName.SeAsset(data_id));
		}
		
		/// <summary>
		/// Both ids must be positive. Voices are deduplicated per character, so if chara 5 with
		/// voice 12 arrives twice, the second call returns early. The same voice id under another
		/// character is still added.
		/// </summary>
		private void SetVoiceList(List<string> filelist, Dictionary<int, List<int>> dict, int chara_id, int voice_id)
		{
			if (chara_id <= 0 || voice_id <= 0) {
				return;
			}

			if (dict.ContainsKey(chara_id)) {
				if (dict[chara_id].Contains(voice_id)) {
					return;
				}
			} else {
				dict[chara_id] = new List<int>();
			}
			dict[chara_id].Add(voice_id);

			// ボイス
			filelist.Add(FileName.StoryVoiceAsset(chara_id, voice_id));
		}

		private IEnumerator CheckSaveData(SimpleFunc OkFunc)
		{
			// ログイン
			SvrConnect connect = SvrConnect.LoadUserdata();
			// The coroutine waits until the connection attempt has produced a result.
			yield return connect.Connect(3);

			// Three outcomes follow. On success, the server result decides whether to proceed. On
			// FAILED, a connection-failed dialog is shown. Any other result shows nothing and does
			// not call OkFunc, so CoroDrive goes to the title scene.
			if (SvrConnect.Result.SUCCESSED == connect.result) {
				// 結果取得
				JSON2Object json = connect.GetResponceJson();
				int result = json.getInt("result");

				// A server result of 0 initialises userData_ from the response and reports
				// success; any other value is passed to ConnectError to choose the dialog text.
				if (result == 0) {
					Util.Tr("LOAD SUCCESSED");
					// 初期化
					userData_.Init(json);
					OkFunc();
				} else {
					Util.Tr("LOAD ERROR : " + json.ToString());
					yield return DialogStep(ConstText.ConnectError(result));
				}
			}
			// 通信失敗したとき
			else if(connect.result == SvrConnect.Result.FAILED){
				Util.Tr("LOAD FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		private IEnumerator DialogStep(ConstText.DialogText dialogText)
		{
			// Unpacks the prepared title and text lines into the overload that actually runs the
			// dialog.
			yield return DialogStep(dialogText.title, dialogText.texts);
		}

		private IEnumerator DialogStep(string title, List<string> texts)
		{
			// SimpleDialogを開く
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			// The dialog is listed in the inherited subScenes_ while it is open and removed once
			// it has been released.
			subScenes_.Add(script);

			// Ending the loading display here also covers the SHORT loading display that CoroDrive
			// starts before CheckSaveData.
			root_.LoadingEnd();

			// テキスト設定
			script.SetText(title, texts);

			// ダイアログを開く
			yield return script.Drive();

			// SimpleDialogを閉じる
			SubScene.ReleaseSubScene(script);
			// Removed only after ReleaseSubScene, once the dialog's Drive coroutine has finished.
			subScenes_.Remove(script);
		}
	}
}
