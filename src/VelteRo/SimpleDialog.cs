/*
 * Shows a modal dialog as a subscene and reports whether the user confirmed or cancelled. Awake
 * places the UI camera and finds the canvas and dialog rect. A SetText overload stores the title,
 * the text lines and a pattern bitmask. Drive runs as a coroutine and reads those stored fields,
 * so SetText must be called before Drive. Drive loads the dialog archive, builds the pink or green
 * layout, wires the buttons to set result, then polls once per frame until result changes, playing
 * sounds as the pattern bits allow.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace VelteRo {
	public class SimpleDialog : SubScene {
		/// <summary>
		/// A pattern combines one color bit (1 pink, 2 green) with one button bit (16 OK, 32 YES).
		/// For example, GREEN_YES is 2 | 32 = 34. The mute flags can be OR'd in, so PINK_OK |
		/// AWAKE_MUTE = 81 opens the dialog without the open sound.
		/// </summary>
		public static class Pattern {
			public const int PINK_OK = 17;
			public const int PINK_YES = 33;
			public const int GREEN_OK = 18;
			public const int GREEN_YES = 34;
			public const int AWAKE_MUTE = 64;
			public const int BUTTON_MUTE = 0x80;
		}

		private const int COLOR_PINK = 1;
		private const int COLOR_GREEN = 2;
		private const int BUTTON_OK = 16;
		private const int BUTTON_YES = 32;
		/// <summary>
		/// These repeat the Pattern values privately so Drive can test single bits with a mask.
		/// </summary>
		private const int AWAKE_MUTE = 0x40; //64
		private const int BUTTON_MUTE = 0x80;

		public enum Result {
			NONE,
			OK,
			NG,
		}


		private CanvasScaler uiCanvasScaler_;
		private RectTransform uioDialogRect_;

		/// <summary>
		/// Listeners set this to OK or NG, and Drive ends once it is no longer NONE.
		/// </summary>
		public Result	result;
		private int		pattern_ = Pattern.PINK_OK;
		private string title_ = string.Empty;
		List<string> texts_ = new List<string>();

		private UIOZipArchive uioDialogArchive_;
		private UIOHelper uioDialog_;

		public SimpleDialog() {
		}

		private void Awake() {
			// When the root is not booted, this boots it and returns early, so the camera, scaler
			// and dialog rect are left unset.
			if(Root.IsRootBoot() == false) {
				Root.RootBoot();
				return;
			}

			Transform uiHolder = this.transform.Find("Camera");
			float adjustDepth = Util.LargestCameraDepth();
			Rect adjustRect = Util.ScreenViewPort();
			Camera uiCamera = uiHolder.Find("UICamera").GetComponent<Camera>();
			// Adding the largest existing camera depth keeps this camera drawing above the others.
			uiCamera.depth += adjustDepth;
			uiCamera.rect = adjustRect;
			Transform canvasHolder = this.transform.Find("UICanvas");
			this.uiCanvasScaler_ = canvasHolder.GetComponent<CanvasScaler>();

			Transform rectMask = canvasHolder.Find("RectMask");
			this.uioDialogRect_ = rectMask.Find("UIO_Dialog").GetComponent<RectTransform>();
		}

		public override void Release() {
			UIOHelper.Release(ref this.uioDialog_);
		}

		public void SetText(string title, string[] texts) {
			this.SetText(title, texts, Pattern.PINK_OK);
		}

		public void SetText(string title, string[] texts, int pattern) {
			this.title_ = title;
			// This overload copies the array into its own list. The List and DialogText overloads
			// keep a reference to the caller's list, so changes made to that list before Drive
			// will show up.
			this.texts_.Clear();
			if(texts != null) {
				foreach(string s in texts) {
					this.texts_.Add(s);
				}
			}
			this.pattern_ = pattern;
		}

		public void SetText(string title, List<string> texts) {
			this.SetText(title, texts, Pattern.PINK_OK);
		}

		public void SetText(string title, List<string> texts, int pattern) {
			this.title_ = title;
			this.texts_ = texts;
			this.pattern_ = pattern;
		}

		public void SetText(ConstText.DialogText constText) {
			this.SetText(constText, Pattern.PINK_OK);
		}

		public void SetText(ConstText.DialogText constText, int pattern) {
			this.title_ = constText.title;
			this.texts_ = constText.texts;
			this.pattern_ = pattern;
		}

		public override IEnumerator Drive() {
			// load.
			{
				this.uioDialogArchive_ = UIOZipDataHolder.CreateDialog();
				// When loading fails, Drive ends at once and result keeps its previous value.
				if(this.uioDialogArchive_ == null) {
					yield break;
				}
			}

			// setup.
			{
				Dictionary<string, byte[]> files = this.uioDialogArchive_.archive;
				Texture[] textures = this.uioDialogArchive_.textures;

				GameObject uioPrefab = UIOHelper.UIOPrefab();
				Sprite defaultSprite = Util.LoadDefaultSprite();

				{
					string file;
					// Only the green bit picks the green file, so a pattern with neither color bit
					// uses pink.
					if((this.pattern_ & COLOR_GREEN) > 0) {
						file = "dialog_green.uio";
					} else {
						file = "dialog_pink.uio";
					}
					this.uioDialog_ = UIOHelper.LoadBinary(file, files[file], this.uiCanvasScaler_, this.uioDialogRect_, uioPrefab, false);
				}
				this.uioDialog_.Setup(textures);
				this.uioDialog_.SetText("txt_title", this.title_);
				int no = 0;
				// At most three lines are shown and any unused slots are blanked. With two texts,
				// txt_content_1 and txt_content_2 are filled and txt_content_3 is set empty.
				while(no < this.texts_.Count && no < 3) {
					this.uioDialog_.SetText(string.Format("txt_content_{0}", no + 1), this.texts_[no]);
					no++;
				}
				while(no < 3) {
					this.uioDialog_.SetText(string.Format("txt_content_{0}", no + 1), string.Empty);
					no++;
				}

				{
					// bg close.
					Button bgClose = UIHelper.CreateButton(this.uioDialog_.CreateSpotObject("box00000", true));
					// A tap on the background counts as a cancel, the same as the close buttons.
					bgClose.onClick.AddListener(()=> {
						this.result = Result.NG;
					});
				}

				// The green layout puts images on box00001 and box00002, while pink uses box00002
				// and box00003.
				if((this.pattern_ & COLOR_GREEN) > 0) {
					// content base.
					GameObject baseObj = this.uioDialog_.CreateSpotObject("box00001", true);
					Image baseImage = baseObj.AddComponent<Image>();
					baseImage.sprite = defaultSprite;
					// button group base.
					GameObject groupObj = this.uioDialog_.CreateSpotObject("box00002", true);
					Image groupImage = groupObj.AddComponent<Image>();
					groupImage.sprite = defaultSprite;
				} else {
					// button group base.
					GameObject groupObj = this.uioDialog_.CreateSpotObject("box00002", true);
					Image groupImage = groupObj.AddComponent<Image>();
					groupImage.sprite = defaultSprite;
					// button base.
					GameObject btnObj = this.uioDialog_.CreateSpotObject("box00003", true);
					Image btnImage = btnObj.AddComponent<Image>();
					btnImage.sprite = defaultSprite;
				}

				// close button.
				this.uioDialog_.ChangeSpotTag("bt_leftclose", 0, 0, true);
				{
					UIOButton close = UIHelper.CreateUIOButton(this.uioDialog_, "bt_leftclose", 0, 1, true);
					close.onClick.AddListener(()=> {
						this.result = Result.NG;
					});
				}
				this.uioDialog_.ChangeSpotTag("bt_rightclose", 0, 0, true);
				{
					UIOButton close = UIHelper.CreateUIOButton(this.uioDialog_, "bt_rightclose", 0, 1, true);
					close.onClick.AddListener(()=> {
						this.result = Result.NG;
					});
				}

				// ok/yes
				if((this.pattern_ & BUTTON_YES) > 0) {
					this.uioDialog_.ChangeSpotTag("pattern_dialog", 1, 0, true);

					this.uioDialog_.ChangeSpotTag("btn_yes", 0, 0, true);
					UIOButton ok = UIHelper.CreateUIOButton(this.uioDialog_, "btn_yes", 0, 1, true);
					ok.onClick.AddListener(()=> {
						this.result = Result.OK;
					});
				} else {
					this.uioDialog_.ChangeSpotTag("pattern_dialog", 0, 0, true);

					this.uioDialog_.ChangeSpotTag("btn_ok", 0, 0, true);
					UIOButton ok = UIHelper.CreateUIOButton(this.uioDialog_, "btn_ok", 0, 1, true);
					ok.onClick.AddListener(()=> {
						this.result = Result.OK;
					});
				}

				// go.
				this.uioDialog_.Update();
			}


			// Resetting here, just before polling, clears a result left over from an earlier run.
			this.result = Result.NONE;

			Sound sound = Sound.Get();
			if((this.pattern_ & AWAKE_MUTE) == 0) {
				sound.PlaySe(Sound.SeID.OPEN_DIALOG);
			}

			// On OK, the OK sound plays for the yes pattern and the BUTTON sound otherwise, unless
			// BUTTON_MUTE is set. On NG, the cancel sound always plays, because BUTTON_MUTE is not
			// checked there.
			while(true) {
				if(this.result == Result.OK) {
					if((this.pattern_ & BUTTON_YES) > 0) {
						if((this.pattern_ & BUTTON_MUTE) == 0) {
							sound.PlaySe(Sound.SeID.OK);
						}
					} else {
						if((this.pattern_ & BUTTON_MUTE) == 0) {
							sound.PlaySe(Sound.SeID.BUTTON);
						}
					}
					break;
				}
				if(this.result == Result.NG) {
					sound.PlaySe(Sound.SeID.CANCEL);
					break;
				}

				yield return null;
			}
		}
	}
}
