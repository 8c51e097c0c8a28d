/*
 * Shows a story background on two stacked UI images, Front and Rear, under one root object, and
 * cross-fades between sprites. Each layer's sprite, color, scale and fade progress live in a
 * StoryBgCtl; the setters fill these and copy them into the layer's Image and RectTransform, and
 * update, called per frame, advances fades by Time.deltaTime and writes the new alpha back. When
 * both layers stop, the picture settles on Front and Rear is cleared and hidden, so each
 * transition starts from that state. init must run first; until then, and while the root is
 * inactive, setters do nothing and checkEnd reports finished.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	public class StoryBg {

		public enum CMD : int {
			CHANGE,
			FADE_IN,
			FADE_OUT,
		};

		public enum PARAM : int {
			RES,
			CMD,
			SEC,
			SCALE,
			SPEED_TABLE,
		};

		/// <summary>
		/// True from the start of a fade until update sees both layers finished.
		/// </summary>
		private bool isAct_;

		private GameObject mainObj_;
		private GameObject frontObj_;
		private GameObject rearObj_;

		private StoryBgCtl frontCtl = new StoryBgCtl();
		private StoryBgCtl rearCtl = new StoryBgCtl();

		/// <summary>
		/// effectNow_ is the current alpha, moving toward effectTarget_ by effectVal_ per
		/// effectSec_ seconds; isDraw_ says whether the layer still shows a picture.
		/// </summary>
		private class StoryBgCtl
		{
			public bool isAct_;
			public bool isDraw_;
			public Sprite sprite_;
			public Color color_ = new Color();
			public float scale_;
			public float effectNow_;
			public float effectTarget_;
			public float effectSec_;
			public float effectVal_;

			public StoryBgCtl()
			{
			}

			public void set()
			{
				// Empties the layer; scale_ keeps its last value.
				isAct_ = false;
				isDraw_ = false;
				color_.r = 0.0f;
				color_.g = 0.0f;
				color_.b = 0.0f;
				color_.a = 0.0f;
				sprite_ = null;
				effectNow_ = 0.0f;
				effectTarget_ = 0.0f;
				effectSec_ = 0.0f;
				effectVal_ = 0.0f;
			}

			public void set(Sprite s, Color c, float sc)
			{
				// Shows s at full alpha with no fade running.
				isAct_ = false;
				isDraw_ = true;
				color_.r = c.r;
				color_.g = c.g;
				color_.b = c.b;
				color_.a = 1.0f;
				sprite_ = s;
				scale_ = sc;
				effectNow_ = 1.0f;
				effectTarget_ = 1.0f;
				effectSec_ = 0.0f;
				effectVal_ = 0.0f;
			}

			public void setFadeIn(Sprite s, Color c, float sec, float sc)
			{
				isAct_ = true;
				isDraw_ = true;
				color_.r = c.r;
				color_.g = c.g;
				color_.b = c.b;
				color_.a = 0.0f;
				sprite_ = s;
				scale_ = sc;
				effectNow_ = 0.0f;
				effectTarget_ = 1.0f;
				effectSec_ = sec;
				// getFpsVal(0, 1) is 1, so alpha climbs by deltaTime/sec per frame and the fade
				// lasts sec seconds.
				effectVal_ = StoryUtil.getFpsVal(effectNow_, effectTarget_);
			}

			public void setFadeOut(float sec)
			{
				isAct_ = true;
				isDraw_ = true;
				// Keeps the layer's sprite and color and fades its alpha from 1 to 0.
				effectNow_ = 1.0f;
				effectTarget_ = 0.0f;
				effectSec_ = sec;
				effectVal_ = StoryUtil.getFpsVal(effectNow_, effectTarget_);
			}

			public bool update()
			{
				if (!isAct_) { return false; }
				// Rising when at or below target; a zero or negative sec jumps straight there.
				// Example: sec 0.5 at 60 fps adds about 0.033 per frame and reaches 1 after about
				// 30 frames.
				if (effectNow_ <= effectTarget_)
				{
					if (0.0f < effectSec_) {
						effectNow_ += effectVal_ * Time.deltaTime / effectSec_;
					} else {
						effectNow_ = effectTarget_;
					}
					if (effectTarget_ <= effectNow_) {
						isAct_ = false;
						effectNow_ = effectTarget_;
					}
				} else
				{
					if (0.0f < effectSec_) {
						effectNow_ -= effectVal_ * Time.deltaTime / effectSec_;
					} else {
						effectNow_ = effectTarget_;
					}
					if (effectNow_ <= effectTarget_) {
						isAct_ = false;
						effectNow_ = effectTarget_;
						// A finished fade-out stops drawing the layer, which StoryBg.update uses
						// to move Rear's picture to Front.
						isDraw_ = false;
					}
				}
				color_.a = effectNow_;
				// Returns true on every active step, including the finishing one, so the caller
				// writes the final alpha.
				return true;
			}
		}

		public StoryBg()
		{
		}

		public void init(GameObject obj1)
		{
			mainObj_ = obj1;
			// Needs children named Front and Rear; transform.Find returns null otherwise and
			// .gameObject throws.
			frontObj_ = mainObj_.transform.Find("Front").gameObject;
			rearObj_ = mainObj_.transform.Find("Rear").gameObject;
			mainObj_.SetActive(true);
			isAct_ = false;
			frontCtl.set();
			rearCtl.set();
		}

		public void SetActive(bool isActive)
		{
			mainObj_.SetActive(isActive);
		}

		public void set(Sprite s, Color c, float scale)
		{
			// Instant change: Front shows s fully opaque, Rear is emptied and hidden, and any
			// running fade is dropped.
			if ((null == mainObj_) || (!mainObj_.activeSelf)) { return; }

			// フロント設定
			frontCtl.set(s, c, scale);
			Image frontImg = frontObj_.GetComponent<Image>();
			frontImg.sprite = frontCtl.sprite_;
			frontImg.color = frontCtl.color_;
			RectTransform frontRectTrans = frontObj_.GetComponent<RectTransform>();
			frontRectTrans.localScale = new Vector3(frontCtl.scale_, frontCtl.scale_, 1.0f);

			// リア設定
			rearCtl.set();
			Image rearImg = rearObj_.GetComponent<Image>();
			rearImg.sprite = rearCtl.sprite_;
			rearImg.color = rearCtl.color_;
			RectTransform rearRectTrans = rearObj_.GetComponent<RectTransform>();
			rearRectTrans.localScale = new Vector3(rearCtl.scale_, rearCtl.scale_, 1.0f);
			rearObj_.SetActive(false);
			isAct_ = false;
		}

		// 演出フェードインセット 現状のスプライトを次に持ってきて、sから作ったスプライトをfrontに
		public void setFadeIn(Sprite s, Color c, float sec, float scale)
		{
			if ((null == mainObj_) || (!mainObj_.activeSelf)) { return; }

			// リア設定
			rearCtl.set(frontCtl.sprite_, frontCtl.color_, frontCtl.scale_);
			// Rear has just taken Front's current picture at full alpha, before frontCtl is
			// overwritten, so the old background stays under the new one as it fades in; reversing
			// these steps would copy the new sprite instead.
			Image rearImg = rearObj_.GetComponent<Image>();
			rearImg.sprite = rearCtl.sprite_;
			rearImg.color = rearCtl.color_;
			RectTransform rearRectTrans = rearObj_.GetComponent<RectTransform>();
			rearRectTrans.localScale = new Vector3(rearCtl.scale_, rearCtl.scale_, 1.0f);
			rearObj_.SetActive(true);

			// フロント設定
			frontCtl.setFadeIn(s, c, sec, scale);
			Image frontImg = frontObj_.GetComponent<Image>();
			frontImg.sprite = frontCtl.sprite_;
			frontImg.color = frontCtl.color_;
			RectTransform frontRectTrans = frontObj_.GetComponent<RectTransform>();
			frontRectTrans.localScale = new Vector3(frontCtl.scale_, frontCtl.scale_, 1.0f);

			isAct_ = true;
		}

		// 演出フェードアウトセット フロントを上にフェードアウト、リアをsにセット
		public void setFadeOut(Sprite s, Color c, float sec, float scale)
		{
			// Front keeps its current picture and fades out over sec seconds, uncovering s, which
			// Rear shows at full alpha at once.
			if ((null == mainObj_) || (!mainObj_.activeSelf)) { return; }

			// フロント設定
			frontCtl.setFadeOut(sec);

			// リア設定
			rearCtl.set(s, c, scale);
			Image rearImg = rearObj_.GetComponent<Image>();
			rearImg.sprite = rearCtl.sprite_;
			rearImg.color = rearCtl.color_;
			RectTransform rearRectTrans = rearObj_.GetComponent<RectTransform>();
			rearRectTrans.localScale = new Vector3(rearCtl.scale_, rearCtl.scale_, 1.0f);
			rearObj_.SetActive(true);

			isAct_ = true;
		}

		public void update()
		{
			// 未初期化・非表示の場合はスルー
			if ((null == mainObj_) || (!mainObj_.activeSelf)) { return; }

			// A debug line for each drawn layer is appended every frame, even with no fade
			// running.
			if (rearCtl.isDraw_) { StoryUtil.drawDebugText("BgRear:" + string.Format("{0:0.00}", rearCtl.effectNow_) + " Scale:" + string.Format("{0:0.00}", rearCtl.scale_)); }
			if (frontCtl.isDraw_) { StoryUtil.drawDebugText("BgFront:" + string.Format("{0:0.00}", frontCtl.effectNow_) + " Scale:" + string.Format("{0:0.00}", frontCtl.scale_)); }

			if (!isAct_) { return; }

			// 更新
			if (frontCtl.isAct_)
			{
				bool isUpdate = frontCtl.update();
				if (isUpdate)
				{
					Image frontImg = frontObj_.GetComponent<Image>();
					frontImg.color = frontCtl.color_;
				}
			}
			if (rearCtl.isAct_)
			{
				bool isUpdate = rearCtl.update();
				if (isUpdate)
				{
					Image rearImg = rearObj_.GetComponent<Image>();
					rearImg.color = rearCtl.color_;
				}
			}

			// 終了チェック
			if (!frontCtl.isAct_ && !rearCtl.isAct_)
			{
				// After a fade-out Front no longer draws, so Rear's picture moves up to Front at
				// full alpha; after a fade-in Front already shows the new picture and Rear is just
				// cleared.
				if (!frontCtl.isDraw_ && rearCtl.isDraw_)
				{
					frontCtl.set(rearCtl.sprite_, rearCtl.color_, rearCtl.scale_);
					Image frontImg = frontObj_.GetComponent<Image>();
					frontImg.sprite = frontCtl.sprite_;
					frontImg.color = frontCtl.color_;
					RectTransform frontRectTrans = frontObj_.GetComponent<RectTransform>();
					frontRectTrans.localScale = new Vector3(frontCtl.scale_, frontCtl.scale_, 1.0f);
				}
				rearCtl.set();
				Image rearImg = rearObj_.GetComponent<Image>();
				rearImg.sprite = rearCtl.sprite_;
				rearImg.color = rearCtl.color_;
				rearObj_.SetActive(false);
				isAct_ = false;
			}
		}

		public bool checkEnd()
		{
			// Reports finished when uninitialized or hidden, since setters ignore requests then
			// and no fade would ever start.
			if ((null == mainObj_) || (!mainObj_.activeSelf)) { return true; }
			return !isAct_;
		}
	}
}
