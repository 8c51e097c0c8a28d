/*
 * Runs the options menu: volume levels for BGM, voice and sound effects, two notification toggles,
 * and buttons that open web pages. Drive copies the current notification settings, loads the menu
 * layout and a sample voice, and enters MainStep. InitMain wires each button either to change a
 * config value at once or to set mainExec_, and the main loop acts on mainExec_ once per frame,
 * opening pages through a child NoticeDialog. On close the config is saved, and if a toggle
 * differs from the stored setting, SetNotify sends it to the server and writes it back only on
 * success.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using jp_co_norterix_data;

namespace VelteRo {
	public class OptionMenu : SubScene {

		//各種マネージャ
		//-------------------------------------------------------------
		private MasterData masterData_;
		private MaterialData materialData_;
		private UserData userData_;
		private Sound sound_;

		//スケーラー
		//-------------------------------------------------------------
		private GameObject uioPrefab_;
		private CanvasScaler uiCanvasScaler_;			//UI用スケーラー
		private RectTransform uioOptionRect_;		//オプション用矩形

		//サブシーン
		//-------------------------------------------------------------
		private List<SubScene> subScenes_ = new List<SubScene>();
		/// <summary>
		/// Child dialogs opened from this menu stay in subScenes_ while they run, so this releases
		/// any that are still open when the menu itself is released.
		/// </summary>
		private void ReleaseSubScene() {
			SubScene.ReleaseSubScene(subScenes_);
		}

		//UIO
		//-------------------------------------------------------------
		private UIOZipArchive uio_menu_archive_;
		private UIOHelper uio_menu_option_;

		//通知フラグ
		//-------------------------------------------------------------
		private bool notice_event_;
		private bool notice_kitchen_;

		//サンプル音声
		//-------------------------------------------------------------
		private string sample_voice_;

		//メイン実行
		//-------------------------------------------------------------
		private enum MainExec {
			NONE,
			CLOSE,			//メニューを閉じる
			HELP,			//ヘルプ
			FAQ,			//よくある質問
			CONTACT,		//問い合わせ
			SERVICE,		//利用規約
			POLICY,			//プライバシーポリシー
			CREDIT,			//クレジット
		}
		/// <summary>
		/// Set by the button listeners and read by the MainStep loop, which handles one value per
		/// frame and then resets it to NONE.
		/// </summary>
		private MainExec mainExec_;


		//MonoBehaviour
		//-------------------------------------------------------------
		void Awake() {
			//ルートをブートする
			if(!Root.IsRootBoot()) {
				Root.RootBoot();
				return;			//ブート次第に破棄される
			}

			//各種マネージャ
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			//カメラデプスの調整
			var camera = this.transform.Find("Camera");
			float largest_depth = Util.LargestCameraDepth();
			var viewport = Util.ScreenViewPort();

			var ui_camera = camera.Find("UICamera").GetComponent<Camera>();
			ui_camera.depth += largest_depth;
			ui_camera.rect = viewport;

			//UI情報の抽出
			var ui_canvas = this.transform.Find("UICanvas");
			uiCanvasScaler_ = ui_canvas.GetComponent<CanvasScaler>();

			var rect_mask = ui_canvas.Find("RectMask");
			uioOptionRect_ = rect_mask.Find("UIO_Option").GetComponent<RectTransform>();
		}

		//Override SubScene
		//-------------------------------------------------------------
		public override void Release() {
			ReleaseUIO();
			ReleaseSubScene();

			// The field is cleared after release, so a second Release call does not release the
			// voice again.
			if(sample_voice_ != null) {
				sound_.ReleaseVoice(sample_voice_);
				sample_voice_ = null;
			}
		}

		public override IEnumerator Drive() {
			// Working copies of the notification settings, taken before InitMain draws the toggles
			// from them. The toggles edit only these copies, and userData_.config keeps the stored
			// values until SetNotify succeeds.
			notice_event_ = userData_.config.notice_event;
			notice_kitchen_ = userData_.config.notice_kitchen;

			LoadUIO();

			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			const string voice_id = "1_1";		//サンプル音声
			// The sample voice is loaded before MainStep so the voice volume buttons can play it.
			// Its id is kept in sample_voice_, which Release checks before freeing it.
			sound_.LoadVoiceRes(voice_id);
			sample_voice_ = voice_id;

			yield return MainStep();
		}

		//UIO
		//-------------------------------------------------------------
		bool LoadUIO() {
			uio_menu_archive_ = UIOZipDataHolder.CreateMenu();
			if(uio_menu_archive_ == null) {
				return false;
			}

			var archive = uio_menu_archive_.archive;
			var textures = uio_menu_archive_.textures;

			uioPrefab_ = UIOHelper.UIOPrefab(); 

			string menu_option = "menu_option.uio";
			uio_menu_option_ = UIOHelper.LoadBinary(menu_option, archive[menu_option],uiCanvasScaler_, uioOptionRect_, uioPrefab_);

			uio_menu_option_.Setup(textures);

			return true;
		}

		void ReleaseUIO() {
			UIOHelper.Release(ref uio_menu_option_);
		}

		//メイン
		//-------------------------------------------------------------
		IEnumerator MainStep() {
			InitMain();

			while(true) {
				//実行処理
				if(mainExec_ != MainExec.NONE) {
					// Closing leaves the loop, which leads on to saving the config and the
					// notification check below.
					if(mainExec_ == MainExec.CLOSE) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					else if(mainExec_ == MainExec.HELP) {
						yield return WebViewStep(WebURL.Help, "ヘルプ");
					}
					else if(mainExec_ == MainExec.FAQ) {
						yield return WebViewStep(WebURL.FAQ, "よくある質問");
					}
					else if(mainExec_ == MainExec.CONTACT) {
						// The user code is appended to the contact URL, so each user gets a
						// distinct contact address.
						yield return WebViewStep(WebURL.Contact + userData_.user_code, "問い合わせ");
					}
					else if(mainExec_ == MainExec.SERVICE) {
						yield return WebViewStep(WebURL.Rule, "利用規約");
					}
					else if(mainExec_ == MainExec.POLICY) {
						yield return WebViewStep(WebURL.Policy, "プライバシポリシー");
					}
					else if(mainExec_ == MainExec.CREDIT) {
						yield return WebViewStep(WebURL.Credit, "クレジット");
					}
					// While a web view runs, this loop is suspended, and this reset runs after the
					// view closes, so any mainExec_ value set in the meantime is dropped.
					mainExec_ = MainExec.NONE;
				}

				//フレーム待ち
				yield return null;
			}

			//コンフィグの保存
			LocalSave.SaveConfig();

			//通知設定が変わってるか
			if(userData_.config.notice_event != notice_event_ || userData_.config.notice_kitchen != notice_kitchen_) {
				// Reached only when a working flag differs from the stored one, so toggling a
				// notice on and back off skips the server call. The config saved just before this
				// keeps the volume changes, which the listeners wrote straight into
				// userData_.config.
				yield return SetNotify();
			}


		}

		//メイン初期化
		//-------------------------------------------------------------
		void InitMain() {
			//戻るボタン
			UIOButton left_close_button = UIHelper.CreateUIOButton(uio_menu_option_, "bt_leftclose");
			left_close_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.CLOSE;
			}); 
			UIOButton right_close_button = UIHelper.CreateUIOButton(uio_menu_option_, "bt_rightclose");
			right_close_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.CLOSE;
			}); 

			//ヘルプ
			UIOButton help_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_help");
			help_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.HELP;
			});

			//よくある質問
			UIOButton faq_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_faq");
			faq_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.FAQ;
			});

			//問い合わせ
			UIOButton contact_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_contact");
			contact_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.CONTACT;
			});

			//利用規約
			UIOButton service_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_service");
			service_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.SERVICE;
			});

			//プライバシーポリシー
			UIOButton policy_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_privacy");
			policy_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.POLICY;
			});

			//クレジット
			UIOButton credit_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_credit");
			credit_button.onClick.AddListener(()=>{
				mainExec_ = MainExec.CREDIT;
			});

			//BGM音量+
			UIOButton bgm_plus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_plus_1");
			bgm_plus_button.onClick.AddListener(()=>{
				// The scale moves in steps of one and is capped by taking the smaller of 10 and
				// the new value: 9 becomes 10, and 10 stays 10.
				userData_.config.bgm_volume_scale = Util.SmallOf<int>(10, userData_.config.bgm_volume_scale + 1);
				UpdateBgmVolume();
				sound_.PlaySe(Sound.SeID.COUNT);
			});

			//BGM音量-
			UIOButton bgm_minus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_minus_1");
			bgm_minus_button.onClick.AddListener(()=>{
				// The floor is set by taking the larger of 0 and the new value: 1 becomes 0, and 0
				// stays 0.
				userData_.config.bgm_volume_scale = Util.LargeOf<int>(0, userData_.config.bgm_volume_scale - 1);
				UpdateBgmVolume();
				sound_.PlaySe(Sound.SeID.COUNT);
			});

			//音声音量+
			UIOButton voice_plus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_plus_2");
			voice_plus_button.onClick.AddListener(()=>{
				userData_.config.voice_volume_scale = Util.SmallOf<int>(10, userData_.config.voice_volume_scale + 1);
				UpdateVoiceVolume();
				// The sample voice plays instead of a sound effect, so the new voice level can be
				// heard.
				sound_.PlayVoice(sample_voice_);
			});

			//音声音量-
			UIOButton voice_minus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_minus_2");
			voice_minus_button.onClick.AddListener(()=>{
				userData_.config.voice_volume_scale = Util.LargeOf<int>(0, userData_.config.voice_volume_scale - 1);
				UpdateVoiceVolume();
				sound_.PlayVoice(sample_voice_);
			});

			//ＳＥ音量+
			UIOButton se_plus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_plus_3");
			se_plus_button.onClick.AddListener(()=>{
				userData_.config.se_volume_scale = Util.SmallOf<int>(10, userData_.config.se_volume_scale + 1);
				UpdateSeVolume();
				sound_.PlaySe(Sound.SeID.COUNT);
			});

			//ＳＥ音量-
			UIOButton se_minus_button = UIHelper.CreateUIOButton(uio_menu_option_, "btn_minus_3");
			se_minus_button.onClick.AddListener(()=>{
				userData_.config.se_volume_scale = Util.LargeOf<int>(0, userData_.config.se_volume_scale - 1);
				UpdateSeVolume();
				sound_.PlaySe(Sound.SeID.COUNT);
			});

			// 重要なお知らせ
			var notice_event_button = UIHelper.CreateButton(uio_menu_option_.CreateSpotObject("onoff_check_1"));
			// The button sits on an object created at the layout's "onoff_check_1" spot, the same
			// spot whose tag UpdateNoticeEvent switches.
			notice_event_button.onClick.AddListener(()=>{
				// The sound is chosen from the state before the toggle: switching off plays
				// CANCEL, and switching on plays BUTTON.
				sound_.PlaySe(notice_event_ ? Sound.SeID.CANCEL : Sound.SeID.BUTTON);
				notice_event_ = !notice_event_;				
				UpdateNoticeEvent();
			});

			// キッチン終了間近
			var notice_kitchen_button = UIHelper.CreateButton(uio_menu_option_.CreateSpotObject("onoff_check_2"));
			notice_kitchen_button.onClick.AddListener(()=>{
				sound_.PlaySe(notice_kitchen_ ? Sound.SeID.CANCEL : Sound.SeID.BUTTON);
				notice_kitchen_ = !notice_kitchen_;
				UpdateNoticeKitchen();
			});

			// Brings the shown levels, the sound volumes and both toggles in line with the current
			// values before the loop starts.
			UpdateBgmVolume();
			UpdateVoiceVolume();
			UpdateSeVolume();
			UpdateNoticeEvent();
			UpdateNoticeKitchen();

			mainExec_ = MainExec.NONE;
		}

		//メイン-ステップ
		//-------------------------------------------------------------
		void UpdateBgmVolume() {
			// The 0 to 10 scale picks the stage tag and the number shown, while the sound system
			// receives config.bgm_volume rather than the scale itself.
			uio_menu_option_.ChangeSpotTag("stage_bgm", userData_.config.bgm_volume_scale);
			uio_menu_option_.SetNumber("num_stage_bgm", userData_.config.bgm_volume_scale);
			sound_.SetVolumeBgm(userData_.config.bgm_volume);
		}

		void UpdateVoiceVolume() {
			uio_menu_option_.ChangeSpotTag("stage_voice", userData_.config.voice_volume_scale);
			uio_menu_option_.SetNumber("num_stage_voice", userData_.config.voice_volume_scale);
			sound_.SetVolumeVoice(userData_.config.voice_volume);
		}

		void UpdateSeVolume() {
			uio_menu_option_.ChangeSpotTag("stage_se", userData_.config.se_volume_scale);
			uio_menu_option_.SetNumber("num_stage_se", userData_.config.se_volume_scale);
			sound_.SetVolumeSe(userData_.config.se_volume);
		}

		void UpdateNoticeEvent() {
			uio_menu_option_.ChangeSpotTag("onoff_check_1", notice_event_);
		}

		void UpdateNoticeKitchen() {
			uio_menu_option_.ChangeSpotTag("onoff_check_2", notice_kitchen_);
		}

		/// <summary>
		/// Opens one page in a child NoticeDialog and waits for it to close. The child is listed in
		/// subScenes_ while it runs, so a Release of this menu can free it, and it is released and
		/// removed here once its Drive finishes.
		/// </summary>
		IEnumerator WebViewStep(string url, string title) {
			GameObject obj = SubScene.Create(SubScene.Name.NoticeDialog);
			NoticeDialog script = obj.GetComponent<NoticeDialog>();
			subScenes_.Add(script);
			script.SetURL(url).SetTitle(title);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		//通知設定
		//-------------------------------------------------------------
		private IEnumerator SetNotify() {
			// Sends both working flags to the server and waits for the reply.
			SvrConnect connect = SvrConnect.SetNotify(notice_event_, notice_kitchen_);
				yield return connect.Connect();

			//通信が成功したか
			if(connect.result == SvrConnect.Result.SUCCESSED) {

				//返り値のＪＳＯＮを取得
				jp_co_norterix_data.JSON2Object json = connect.GetResponceJson();
				// A nonzero result counts as a refusal: an error dialog built from that code is
				// shown, and config keeps its old flags.
				int result = json.getInt("result");

				//通知設定ができない
				if(result != 0) {
					Util.Tr("SET NOTIFY ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
					yield break;
				}
				else {
					Util.Tr("SET NOTIFY SUCCESSED");
					// The stored config is updated only here, after the server has accepted the
					// change.
					userData_.config.notice_event = notice_event_;
					userData_.config.notice_kitchen = notice_kitchen_;
				}
					
					
			}
			else {
				// When the connection itself fails, a failure dialog is shown and config is left
				// unchanged.
				Util.Tr("SET NOTIFY FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
				yield break;
			}
		}

		//ダイアログステップ
		//-------------------------------------------------------------
		private IEnumerator DialogStep(ConstText.DialogText dialogText ) {
			yield return DialogStep(dialogText.title, dialogText.texts);
		}

		//ダイアログステップ
		//-------------------------------------------------------------
		private IEnumerator DialogStep(string title, List<string> texts) {
			// Follows the same create, track, drive, release and remove pattern as WebViewStep,
			// but with a SimpleDialog.
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);
			script.SetText(title, texts);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
