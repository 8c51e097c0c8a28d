/*
 * Shows a dialog with a title and an embedded web page, and waits until the user closes it. Awake
 * places the UI camera, reads the canvas parts, and sets a default page and title, which SetURL
 * and SetTitle can replace before Drive runs. Drive loads the dialog layout from a UIO archive,
 * then MainStep sets the title, opens a web view over the layout's "spot_web" area and checks each
 * frame whether either close button was pressed. Release frees the layout and the web view, which
 * also covers a release while the page is still open.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VelteRo {
	public class NoticeDialog : SubScene {

		//スケーラー
		//-------------------------------------------------------------
		private CanvasScaler ui_canvas_scaler_;		//UI用スケーラー
		private RectTransform uio_dialog_rect_;		//ダイアログ用矩形

		//URL
		//-------------------------------------------------------------
		private string url_;
		private string title_;

		//UIO
		//-------------------------------------------------------------
		private UIOZipArchive uio_notice_archive_;
		private UIOHelper uio_notice2_;

		//MonoBehaviour
		//-------------------------------------------------------------
		void Awake() {
			//ルートをブートする
			if(!Root.IsRootBoot()) {
				Root.RootBoot();
				// Nothing below runs in this case, so the scaler, the rect and the default URL and
				// title stay unset.
				return;			//ブート次第に破棄される
			}

			//カメラデプスの調整
			var camera = this.transform.Find("Camera");
			float largest_depth = Util.LargestCameraDepth();
			var viewport = Util.ScreenViewPort();

			var ui_camera = camera.Find("UICamera").GetComponent<Camera>();
			// The UI camera's depth is raised by the value from Util.LargestCameraDepth, so a
			// depth of 1 with a returned value of 5 becomes 6.
			ui_camera.depth += largest_depth;
			ui_camera.rect = viewport;

			//UI情報の抽出
			var ui_canvas = this.transform.Find("UICanvas");
			ui_canvas_scaler_ = ui_canvas.GetComponent<CanvasScaler>();

			var rect_mask = ui_canvas.Find("RectMask");
			uio_dialog_rect_ = rect_mask.Find("UIO_Dialog").GetComponent<RectTransform>();

			// These defaults are written in Awake, so SetURL and SetTitle only take effect when
			// called after Awake has run, as OptionMenu.WebViewStep does.
			url_ = WebURL.Notice;
			title_ = "お知らせ";
		}

		//Override SubScene
		//-------------------------------------------------------------
		public override void Release() {
			ReleaseUIO();
			Util.ReleaseWebView();
		}

		public override IEnumerator Drive() {
			// If the notice archive cannot be created, the coroutine ends without showing
			// anything.
			if(!LoadUIO()) {
				yield break;
			}

			yield return MainStep();
		}

		//サブ-セット
		//-------------------------------------------------------------
		public NoticeDialog SetURL(string url) {
			url_ = url;
			return this;
		}

		public NoticeDialog SetTitle(string title) {
			title_ = title;
			return this;
		}

		//読み込み
		//-------------------------------------------------------------
		bool LoadUIO() {
			uio_notice_archive_ = UIOZipDataHolder.CreateNotice();
			if(uio_notice_archive_ == null) {
				return false;
			}

			var archive = uio_notice_archive_.archive;
			var textures = uio_notice_archive_.textures;

			var prefab = UIOHelper.UIOPrefab();

			string notice2 = "02_info.uio";
			uio_notice2_ = UIOHelper.LoadBinary(notice2, archive[notice2], ui_canvas_scaler_, uio_dialog_rect_, prefab);
			uio_notice2_.Setup(textures);

			return true;
		}

		//解放
		//-------------------------------------------------------------
		void ReleaseUIO() {
			UIOHelper.Release(ref uio_notice2_);
		}

		//通知
		//-------------------------------------------------------------
		IEnumerator MainStep() {
			bool isPush = false;

			var se = Sound.Get();
			se.PlaySe(Sound.SeID.OPEN_DIALOG);

			UIOButton left_close_button = UIHelper.CreateUIOButton(uio_notice2_, "bt_leftclose");
			left_close_button.onClick.AddListener(()=>{
				isPush = true;
			}); 

			UIOButton right_close_button = UIHelper.CreateUIOButton(uio_notice2_, "bt_rightclose");
			right_close_button.onClick.AddListener(()=>{
				isPush = true;
			});



			uio_notice2_.SetText("txt00000", title_);
			uio_notice2_.Update();

			UIO.UIOSpot spot = uio_notice2_.FindSpot("spot_web");
			Util.CreateWebView(url_, spot.m_x, spot.m_y, spot.m_width, spot.m_height);			

			// Both close buttons set the captured isPush flag, and this loop checks it once per
			// frame.
			while(!isPush) {
				yield return null;
			}

			Util.ReleaseWebView();

			se.PlaySe(Sound.SeID.CANCEL);
		}
	}
}
