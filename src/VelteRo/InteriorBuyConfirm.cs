/*
 * Shows a purchase confirmation dialog as a sub-scene and reports the player's answer through the
 * public result field. Awake waits for the root boot, stacks the UI camera above the existing
 * cameras, and finds the canvas and the dialog rectangle. BuyConfirm or ResizeConfirm then loads
 * the dialog from a zip archive, wires its buttons, and yields each frame until a button sets
 * result. Callers run one of these coroutines and read result once it ends; Release frees the
 * dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class InteriorBuyConfirm : SubScene
	{
		/// <summary>
		/// NONE means the answer is still pending; the coroutines keep looping while result holds
		/// it.
		/// </summary>
		public enum Result
		{
			NONE,
			NG,
			OK,
		}

		private Sound				sound_;
		private UnityEngine.UI.CanvasScaler ui_canvas_scaler_;
		private RectTransform		uio_dialog_rect_;
		public InteriorBuyConfirm.Result	result;

		private	UIOZipArchive	   uio_archive_;

		private UIOHelper uio_dialog_;


		// Use this for initialization
		void Awake()
		{
			// 根底のロードが終わるまで待て
			if(!Root.IsRootBoot())
			{
				// Returns right after starting the root boot, so none of the fields below are set
				// in that case.
				Root.RootBoot();
				return;
			}
			
			// 取る
			sound_ = Sound.Get();
            
			// カメラを見る
			Transform cameraTf = transform.Find("Camera");
			// カメラ階層を一番上にしておく
			float depth = Util.LargestCameraDepth();
			// 比率を取る
			Rect viewport = Util.ScreenViewPort();
			// UIカメラ
			Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
			// Adding the largest existing depth puts this dialog's camera in front of the others.
			uiCamera.depth += depth;
			uiCamera.rect = viewport;
            
			// キャンバスを見る
			Transform canvasTf = transform.Find ("UICanvas");
			ui_canvas_scaler_ = canvasTf.GetComponent<global::UnityEngine.UI.CanvasScaler> ();
			// ダイアログんとこ
			Transform uiRectMask = canvasTf.Find("RectMask");
			Transform uiDialogTransform = uiRectMask.Find("UIO_Dialog");
			uio_dialog_rect_ = uiDialogTransform.GetComponent<RectTransform>();

			// Default answer, and also what callers see if LoadUIO fails and a coroutine ends at
			// once.
			result = Result.NG;
		}

		// 破棄
		public override void Release()
		{
			ReleaseUIO();
		}

		private bool LoadUIO()
		{
			// A null archive makes this return false, which lets the coroutines stop without
			// waiting.
			uio_archive_ = UIOZipDataHolder.CreateMakefoodInterior();
			if( uio_archive_ == null ){
				//ここでエラー。
				return false;
			}
			Dictionary<string, byte[]> archive = uio_archive_.archive;
			Texture[] textures = uio_archive_.textures;
			// プレハブ
			GameObject uio_prefab = UIOHelper.UIOPrefab();
			// トップ
			string filename;
			filename = "02_interior_dialog_confirmation.uio";
			// The dialog binary is looked up by file name in the archive dictionary, then set up
			// with the archive's textures.
			uio_dialog_ = UIOHelper.LoadBinary(filename, archive[filename], ui_canvas_scaler_,  uio_dialog_rect_, uio_prefab, false );
			uio_dialog_.Setup(textures);

			return true;
		}
		
		// UIO解放
		private void ReleaseUIO()
		{
			UIOHelper.Release(ref uio_dialog_);
		}

		//これはインテリアページへの出現の确认
		public IEnumerator BuyConfirm(int interior_id)
		{
			if(!LoadUIO())
			{
				yield break;
			}
			
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
			
			// The price comes from the interior master record for interior_id.
			MInterior.One data = MasterData.Get().mInterior.Get(interior_id);

			// Set only after loading, so the wait below holds until a button handler changes it.
			result = Result.NONE;
			
			
			// 左のXないよ
			uio_dialog_.ChangeSpotTag("bt_leftclose");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "bt_leftclose");
				// Both close buttons answer NG; only btn_buy answers OK.
				uio.onClick.AddListener(() =>
				{
					result = Result.NG;
				});
			}


			// 右のXないよ
			uio_dialog_.ChangeSpotTag("bt_rightclose");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "bt_rightclose");
				uio.onClick.AddListener(() =>
				{
					result = Result.NG;
				});
			}
			
			// 購入するボタン
			uio_dialog_.ChangeSpotTag("btn_buy");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "btn_buy");
				uio.onClick.AddListener(() =>
				{
					result = Result.OK;
				});
			}
			
			//value
			uio_dialog_.SetNumber("num_price", data.money);
			
			// 更新
			uio_dialog_.Update();
			
			// Polls once per frame, so the coroutine finishes in the frame after a click sets
			// result.
			while(Result.NONE == result){
				yield return null;
			}
		}

		//インテリア配置初期のときはこっち
		public IEnumerator ResizeConfirm(int money)
		{
			// Same dialog and buttons as BuyConfirm, but with no open sound, a different message,
			// and the price passed in rather than read from master data.
			if(!LoadUIO())
			{
				yield break;
			}

			result = Result.NONE;


			// 左のXないよ
			uio_dialog_.ChangeSpotTag("bt_leftclose");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "bt_leftclose");
				uio.onClick.AddListener(() =>
				                        {
					result = Result.NG;
				});
			}
			
			
			// 右のXないよ
			uio_dialog_.ChangeSpotTag("bt_rightclose");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "bt_rightclose");
				uio.onClick.AddListener(() =>
				                        {
					result = Result.NG;
				});
			}
			
			// 購入するボタン
			uio_dialog_.ChangeSpotTag("btn_buy");
			{
				UIOButton uio = UIHelper.CreateUIOButton(uio_dialog_, "btn_buy");
				uio.onClick.AddListener(() =>
				                        {
					result = Result.OK;
				});
			}
			
			uio_dialog_.SetText ("txt_content_2", "お店を拡張しますか？");
			//value
			uio_dialog_.SetNumber("num_price", money);
			
			// 更新
			uio_dialog_.Update();
			
			while(Result.NONE == result){
				yield return null;
			}
		}
		
		
		
	}
}
