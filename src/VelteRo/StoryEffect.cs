/*
 * Drives timed story presentation effects frame by frame: a full-screen colour fade, four
 * directional slide panels, a horizontal shake of the background or the text window, a plain wait,
 * and grayscale or sepia filters on two cameras. Each effect has a small controller class that
 * moves a value toward a target using Time.deltaTime and reports whether it is still running.
 * StoryEffect starts those controllers through its set methods, and in update it copies their
 * current values onto an Image colour or a RectTransform position. init must run first, because it
 * captures the objects and components every other method uses. The shared isAct_ flag lets update
 * skip all work when idle, and checkEnd reports it.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;

namespace VelteRo {

public class StoryEffect{

	/// <summary>
	/// Members take implicit values 0 to 23 in declaration order, so inserting or reordering a
	/// member changes the number of every member after it.
	/// </summary>
	public enum CMD {
		FADE_IN,
		FADE_OUT,
		SWING,
		SWING_BG,
		WAIT,
		FILTER_NONE,
		FILTER_SEPIA,
		FILTER_GRAYSCALE,
		FADE_IN_LEFT,
		FADE_OUT_LEFT,
		FADE_IN_RIGHT,
		FADE_OUT_RIGHT,
		FADE_IN_TOP,
		FADE_OUT_TOP,
		FADE_IN_BUTTOM,
		FADE_OUT_BUTTOM,
		SWING_WINDOW,
		SWING_WINDOW_AFTER,
		END_TEXT_TO_CONTINUED_NONE,
		END_TEXT_TO_CONTINUED_CHAPTER,
		END_TEXT_TO_CONTINUED_SEASON,
		BG_FILTER_NONE,
		BG_FILTER_SEPIA,
		BG_FILTER_GRAYSCALE,
	}

	//リソース用のパラメータ位置
	public enum PARAM {
		/// <summary>
		/// Implicit values 0 to 5 follow declaration order, so each member's number is the position
		/// it names; reordering shifts every later position.
		/// </summary>
		RES,
		CMD,
		SEC,
		SWING,
		SPEED_TABLE,
		IS_HIDE_WINDOW,
	}

	public static class SlideVector{
		/// <summary>
		/// These values index both slideFadeTfs_ and slideFadeCtrls_, so they must match the order
		/// in which init adds the Left, Right, Top and Buttom panels. MAX is the panel count and
		/// the loop bound.
		/// </summary>
		public static readonly int LEFT = 0;
		public static readonly int RIGHT = 1;
		public static readonly int TOP = 2;
		public static readonly int BUTTOM = 3;
		public static readonly int MAX = 4;
	}

	//================================================================
	//変数.
	//================================================================
	//フラグ.
	private bool isAct_ = false;

	//フェード.
	private GameObject fadeObj_ = null;
	private StoryEffectFadeCtl fadeCtl_ = new StoryEffectFadeCtl();

	//背景スイング.
	private GameObject bgObj_ = null;
	private StoryEffectSwingCtl swingBgCtl_ = new StoryEffectSwingCtl();

	//背景フィルター.
	private Grayscale	bgGrayscale_ = null;
	private SepiaTone	bgSepiaTone_ = null;

	//疑似演出フィルター.
	private Grayscale	grayscale_ = null;
	private SepiaTone	sepiaTone_ = null;

	//文章ウィンドウスイング.
	private RectTransform windowRect_ = null;
	private StoryEffectSwingCtl swingWindowCtl_ = new StoryEffectSwingCtl();

	//スライドフェード.
	private readonly float SLIDE_X_LEFT = -1792.0f;
	/// <summary>
	/// Each panel's anchoredPosition is its constant times its controller's effectNow_, so power 0
	/// puts it at (0,0), and the Right panel at power 0.5 sits at x = 896.
	/// </summary>
	private readonly float SLIDE_X_RIGHT = 1792.0f;
	private readonly float SLIDE_Y_TOP = 1232.0f;
	private readonly float SLIDE_Y_BUTTOM = -1232.0f;
	/// <summary>
	/// Parallel lists indexed by SlideVector: entry i of each list belongs to the same panel.
	/// </summary>
	private List<RectTransform> slideFadeTfs_ = new List<RectTransform>();
	private List<StoryEffectSlideFadeCtl> slideFadeCtrls_ = new List<StoryEffectSlideFadeCtl>();

	//ウエイト.
	private StoryEffectWaitCtl waitCtl_ = new StoryEffectWaitCtl();

	//================================================================
	//スイングクラス.
	//================================================================
	public class StoryEffectSwingCtl {
		/// <summary>
		/// Shake state. The value swings between origin - offset_ and origin + offset_ for cnt_
		/// legs, then isReturn_ brings it back to origin.
		/// </summary>
		public bool isAct_		= false;
		public bool isReturn_		= false;	//戻り状態か.
		public int cnt_				= 0;
		public float offset_		= 0.0f;		//スイング開始位置からの距離.
		public float origin			;			//原点位置.
		public float effectNow_		= 0.0f;
		public float effectTarget_	= 0.0f;
		public float effectSec_		= 0.0f;
		public float effectVal_		= 0.0f;

		public StoryEffectSwingCtl() {
		}

		/// <summary>
		/// Clears the controller to idle with origin 0, so update returns false until set(distance,
		/// pos, sec) is called.
		/// </summary>
		public void set() {
			isAct_ 			= false;
			isReturn_		= false;
			cnt_			= 0;
			offset_			= 0.0f;
			origin			= 0.0f;
			effectNow_		= 0.0f;
			effectTarget_	= 0.0f;
			effectSec_		= 0.0f;
			effectVal_		= 0.0f;
		}

		/// <summary>
		/// Starts a shake around pos: offset_ is half the distance, the first target lies offset_
		/// below origin, and five legs run before the return. Example: distance 20 and pos 100 give
		/// offset_ 10 and the path 100→90→110→90→110→90, then back to 100. update scales effectVal_
		/// by Time.deltaTime / effectSec_ each frame.
		/// </summary>
		public void set(float distance, float pos, float sec) {
			isAct_			= true;
			isReturn_		= false;
			cnt_			= 5;
			offset_			= distance / 2.0f;
			origin			= pos;
			effectNow_		= origin;
			effectTarget_	= -offset_ + origin;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(0.0f, distance);
		}

		//戻り値.
		//false:停止.
		//true:動作中.
		public bool update() {
			// An idle controller reports false, which callers use to skip writing positions.
			if(!isAct_) {
				return false;
			}

			// Return phase: the value moves back toward origin from whichever side the last leg
			// ended on, then stops exactly at origin.
			if(isReturn_) {
				//リターン.

				if(effectNow_ < origin) {
					//マイナス方向から働きかける.

					//補完.
					if(0.0f < effectSec_) {
						effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
					}
					else {
						// With effectSec_ 0 the value jumps to effectTarget_, which the last leg
						// left at origin + offset_. The check below then snaps it to origin in the
						// same frame.
						effectNow_ = effectTarget_;
					}

					//終了.
					if(origin <= effectNow_) {
						effectNow_ = origin;
						isAct_ = false;
					}
				}else{
					//プラス方向から働きかける.

					//補完.
					if(0.0f < effectSec_) {
						effectNow_ -= effectVal_ * Time.deltaTime / effectSec_; 
					}
					else {
						effectNow_ = effectTarget_;
					}

					//終了.
					if(effectNow_ <= origin) {
						effectNow_ = origin;
						isAct_ = false;
					}
				}
			}else{
				//スイング.

				//推移中.
				if(effectNow_ <= effectTarget_) {
					//マイナスに動かす.

					//補完.
					if(0.0f < effectSec_) {
						effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
					}
					else {
						effectNow_ = effectTarget_;
					}

					//リバースチェック.
					if(effectTarget_ <= effectNow_)  {
						// Clamp onto the turning point, aim at the opposite side and count one
						// leg. After the fifth leg (cnt_ going from 5 to 0), the return phase
						// begins.
						effectNow_		= effectTarget_;
						effectTarget_	= -offset_ + origin;
						cnt_--;
						if(cnt_ <= 0) {
							isReturn_ = true;
						}

					} 
				} else {
					//プラスに動かす.

					//補完.
					if(0.0f < effectSec_) {
						// The value is above the target, so it falls; reaching the target flips
						// the next target to offset_ above origin.
						effectNow_ -= effectVal_ * Time.deltaTime / effectSec_; 
					}
					else {
						effectNow_ = effectTarget_;
					}

					//リバースチェック.
					if(effectNow_ <= effectTarget_) {
						effectNow_		= effectTarget_;
						effectTarget_	= offset_ + origin;
						cnt_--;
						if(cnt_ <= 0) {
							isReturn_ = true;
						}
					} 
				}
			}

			// True is also returned on the frame the controller stops, so the caller still writes
			// the final clamped position.
			return true;
		}
	};

	//================================================================
	//フェードクラス.
	//================================================================
	class StoryEffectFadeCtl {
		/// <summary>
		/// Overlay fade state. The alpha of color_ tracks effectNow_ between 0 and 1, and isDraw_
		/// says whether the overlay should stay visible.
		/// </summary>
		public bool isAct_			= false;
		public bool isDraw_			= false;
		public Color color_			= new Color();
		public float effectNow_		= 0.0f;
		public float effectTarget_	= 0.0f;
		public float effectSec_		= 0.0f;
		public float effectVal_		= 0.0f;

		public StoryEffectFadeCtl() {
		}

		/// <summary>
		/// Resets to idle with transparent black. A later setFadeOut keeps this black, since it
		/// does not touch the colour channels.
		/// </summary>
		public void set() {
			isAct_ 			= false;
			isDraw_			= false;
			color_			= new Color();
			color_.r		= 0.0f;
			color_.g		= 0.0f;
			color_.b		= 0.0f;
			color_.a		= 0.0f;
			effectNow_		= 0.0f;
			effectTarget_	= 0.0f;
			effectSec_		= 0.0f;
			effectVal_		= 0.0f;
		}

		/// <summary>
		/// Alpha rises from 0 to 1 in colour c. At the end isDraw_ stays true, so the overlay
		/// remains shown at full alpha.
		/// </summary>
		public void setFadeIn(Color c, float sec) {
			isAct_ 			= true;
			isDraw_			= true;
			color_			= new Color();
			color_.r		= c.r;
			color_.g		= c.g;
			color_.b		= c.b;
			color_.a		= 0.0f;
			effectNow_		= 0.0f;
			effectTarget_	= 1.0f;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		/// <summary>
		/// Alpha falls from 1 to 0 using whatever RGB the last setFadeIn or set left in color_. At
		/// the end isDraw_ turns false, so the caller hides the overlay.
		/// </summary>
		public void setFadeOut(float sec) { 
			isAct_			= true;
			isDraw_			= true;
			effectNow_		= 1.0f;
			effectTarget_	= 0.0f;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		//戻り値.
		//false:停止.
		//true:動作中.
		public bool update() {
			if(!isAct_) {
				return false;
			}

			// effectNow_ at or below the target means a rising fade; the else branch handles a
			// falling one.
			if(effectNow_ <= effectTarget_) {
				//推移中.

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectTarget_ <= effectNow_) {
					isAct_ = false;
					effectNow_ = effectTarget_;
				}

			} else { 
				//推移中.

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ -= effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectNow_ <= effectTarget_) {
					isAct_ = false;
					effectNow_ = effectTarget_;
					isDraw_ = false;
				}
			}
					
			// Written on every active frame, including the last one, so the final alpha is exactly
			// the target.
			color_.a = effectNow_;

			return true;
		}
	};

	/// <summary>
	/// Drives one slide panel with the same 0-to-1 stepping as the overlay fade but opposite
	/// visibility. After SetFadeIn (0 to 1) the panel is hidden at the end; after SetFadeOut (1 to
	/// 0) it stays shown. effectNow_ is the multiplier for the panel's SLIDE offset.
	/// </summary>
	class StoryEffectSlideFadeCtl {
		public bool isAct_			= false;
		public bool isDraw_			= false;
		public float effectNow_		= 0.0f;
		public float effectTarget_	= 0.0f;
		public float effectSec_		= 0.0f;
		public float effectVal_		= 0.0f;

		public StoryEffectSlideFadeCtl() {
		}

		public void Set() {
			isAct_			= false;
			isDraw_			= false;
		}

		public void SetFadeIn(float sec) {
			isAct_			= true;
			isDraw_			= true;
			effectNow_		= 0.0f;
			effectTarget_	= 1.0f;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		public void SetFadeOut(float sec) { 
			isAct_			= true;
			isDraw_			= true;
			effectNow_		= 1.0f;
			effectTarget_	= 0.0f;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}
 
		//戻り値.
		//false:停止.
		//true:動作中.
		public bool Update() {
			if(!isAct_) {
				return false;
			}

			if(effectNow_ <= effectTarget_) {
				//推移中.

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectTarget_ <= effectNow_) {
					// A finished rise hides the panel; a finished fall leaves it drawn at (0,0).
					isAct_ = false;
					effectNow_ = effectTarget_;
					isDraw_ = false;
				}
			} else { 
				//推移中.

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ -= effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectNow_ <= effectTarget_) {
					isAct_ = false;
					effectNow_ = effectTarget_;
				}
			}
			return true;
		}
	};
	//================================================================
	//ウエイトクラス.
	//================================================================
	class StoryEffectWaitCtl {
		/// <summary>
		/// Wait timer: effectNow_ counts from 0 to 1 with no visible output. Being active only
		/// keeps StoryEffect busy, so checkEnd stays false.
		/// </summary>
		public bool isAct_			= false;
		public float effectNow_		= 0.0f;
		public float effectTarget_	= 0.0f;
		public float effectSec_		= 0.0f;
		public float effectVal_		= 0.0f;

		public StoryEffectWaitCtl() {
		}

		public void set() {
			isAct_ 			= false;
			effectNow_		= 0.0f;
			effectTarget_	= 0.0f;
			effectSec_		= 0.0f;
			effectVal_		= 0.0f;
		}

		public void set(float sec) {
			isAct_			= true;
			effectNow_		= 0.0f;
			effectTarget_	= 1.0f;
			effectSec_		= sec;
			effectVal_		= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		/// <summary>
		/// On reaching the target this calls set(), which zeroes every value, so effectNow_ reads 0
		/// once the wait ends.
		/// </summary>
		public void update() {
			if(!isAct_) {
				return ;
			}

			//推移中.
			//補完.
			if(0.0f < effectSec_) {
				effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
			}
			else {
				effectNow_ = effectTarget_;
			}

			//終了.
			if(effectTarget_ <= effectNow_) {
				set();
			}
		}
	};

	//================================================================
	//基本.
	//================================================================
	public StoryEffect() {
	}

	/// <summary>
	/// Must run before any other method: it stores the objects, fetches the Grayscale and SepiaTone
	/// components from both camera objects, and builds the slide panels. The children must be named
	/// Left, Right, Top and Buttom, and they are added in SlideVector order. The lists are appended
	/// rather than cleared, so indices line up with SlideVector only after a single call.
	/// </summary>
	public void init(GameObject fadeObj, GameObject bgObj,
		GameObject bgCameraObj, GameObject emoteCameraObj, Transform slideFedeRect) {
		fadeObj_ = fadeObj;
		bgObj_ = bgObj;

		bgGrayscale_ = bgCameraObj.GetComponent<Grayscale>();
		bgSepiaTone_ = bgCameraObj.GetComponent<SepiaTone>();
		// Both background filters start off; this relies on the two components fetched just above.
		SetBgFilterNone();

		grayscale_ = emoteCameraObj.GetComponent<Grayscale>();
		sepiaTone_ = emoteCameraObj.GetComponent<SepiaTone>();
		setFilterNone();

		// The overlay starts hidden; only the two overlay fade setters show it.
		fadeObj_.SetActive(false);

		// 疑似スライドフェード.
		slideFadeTfs_.Add(slideFedeRect.Find("Left").GetComponent<RectTransform>());
		slideFadeTfs_.Add(slideFedeRect.Find("Right").GetComponent<RectTransform>());
		slideFadeTfs_.Add(slideFedeRect.Find("Top").GetComponent<RectTransform>());
		slideFadeTfs_.Add(slideFedeRect.Find("Buttom").GetComponent<RectTransform>());

		foreach (RectTransform tf in slideFadeTfs_) {
			tf.gameObject.SetActive(false);
		}

		for (int i = 0; i < SlideVector.MAX; i++) {
			slideFadeCtrls_.Add(new StoryEffectSlideFadeCtl());
		}

		// Everything starts idle, so checkEnd returns true until an effect is started.
		isAct_ = false;
		swingBgCtl_.set();
		swingWindowCtl_.set();
		waitCtl_.set();
	}

	/// <summary>
	/// Stops and hides every slide panel first, so the two kinds of fade never run together, then
	/// starts the overlay fade. The colour is applied at once, so the overlay appears at alpha 0
	/// rather than in an earlier colour until the next update.
	/// </summary>
	public void setFadeIn(Color c, float sec) {
		for (int i = 0; i < SlideVector.MAX; i++) {
			slideFadeCtrls_[i].isAct_ = false;
			slideFadeTfs_[i].gameObject.SetActive(false);
		}

		// フェード.
		fadeCtl_.setFadeIn(c, sec);
		Image image = fadeObj_.GetComponent<Image>();
		image.color = fadeCtl_.color_;
		fadeObj_.SetActive(true);

		isAct_ = true;
	}

	/// <summary>
	/// Same steps as setFadeIn, but alpha runs from 1 to 0 in the colour left in the controller.
	/// update hides the overlay once isDraw_ turns false.
	/// </summary>
	public void setFadeOut(float sec) {
		for (int i = 0; i < SlideVector.MAX; i++) {
			slideFadeCtrls_[i].isAct_ = false;
			slideFadeTfs_[i].gameObject.SetActive(false);
		}
		fadeCtl_.setFadeOut(sec);
		Image image = fadeObj_.GetComponent<Image>();
		image.color = fadeCtl_.color_;
		fadeObj_.SetActive(true);

		isAct_ = true;
	}

	/// <summary>
	/// Stops the overlay fade and starts only the panel at index vector, hiding the others. That
	/// panel and every Image under it take colour c, start at (0,0) and move outward to the full
	/// SLIDE offset as power rises to 1. A vector outside 0 to 3 matches no panel, so all panels
	/// are stopped and nothing starts.
	/// </summary>
	public void SetSlideFadeIn(int vector, Color c, float sec) {
		// 他のエフェクトを止める.
		fadeCtl_.set();
		fadeObj_.SetActive(false);

		for (int i = 0; i < SlideVector.MAX; i++) {
			if (i == vector) {
				slideFadeCtrls_[i].SetFadeIn(sec);

				// 色.
				Image[] images = slideFadeTfs_[i].GetComponentsInChildren<Image>();
				foreach (Image image in images) {
					image.color = c;
				}

				slideFadeTfs_[i].gameObject.SetActive(true);

				// スライド.
				if (SlideVector.LEFT == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, 0.0f);
				} else if (SlideVector.RIGHT == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, 0.0f);
				} else if (SlideVector.TOP == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, 0.0f);
				} else if (SlideVector.BUTTOM == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, 0.0f);
				}

				isAct_ = true;
			} else {
				slideFadeCtrls_[i].isAct_ = false;
				slideFadeTfs_[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Counterpart of SetSlideFadeIn: the chosen panel starts at its full SLIDE offset (power 1)
	/// and moves in to (0,0), where it stays shown. Example: Right starts at x = 1792 and is at x =
	/// 896 halfway.
	/// </summary>
	public void SetSlideFadeOut(int vector, Color c, float sec) {
		// 他のエフェクトを止める.
		fadeCtl_.set();
		fadeObj_.SetActive(false);

		for (int i = 0; i < SlideVector.MAX; i++) {
			if (i == vector) {
				slideFadeCtrls_[i].SetFadeOut(sec);

				// 色.
				Image[] images = slideFadeTfs_[i].GetComponentsInChildren<Image>();
				foreach (Image image in images) {
					image.color = c;
				}

				slideFadeTfs_[i].gameObject.SetActive(true);

				// 開始位置.
				if (SlideVector.LEFT == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(SLIDE_X_LEFT, 0.0f);
				} else if (SlideVector.RIGHT == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(SLIDE_X_RIGHT, 0.0f);
				} else if (SlideVector.TOP == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, SLIDE_Y_TOP);
				} else if (SlideVector.BUTTOM == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, SLIDE_Y_BUTTOM);
				}

				isAct_ = true;
			} else {
				slideFadeCtrls_[i].isAct_ = false;
				slideFadeTfs_[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The background's current x becomes the swing origin, so a swing started while another is
	/// running centres on wherever the background is at that moment.
	/// </summary>
	public void setSwingBg(float distance, float sec) {
		//swing値をセット.
		Vector2 vec = bgObj_.GetComponent<RectTransform>().anchoredPosition;
		swingBgCtl_.set(distance, vec.x, sec);
		isAct_ = true;
	}

	/// <summary>
	/// A null window is ignored and leaves any running window swing unchanged. Otherwise the
	/// rectangle is kept so update can move it.
	/// </summary>
	public void SetSwingWindow(float distance, float sec, RectTransform windowRect) {
		if (null == windowRect) {
			return;
		}

		windowRect_ = windowRect;

		//swing値をセット.
		Vector2 vec = windowRect_.anchoredPosition;
		swingWindowCtl_.set(distance, vec.x, sec);
		isAct_ = true;
	}

	public void setWait(float sec) {
		waitCtl_.set(sec);
		isAct_ = true;
	}

	/// <summary>
	/// Background camera filters: each of these three methods leaves at most one of the two filters
	/// enabled.
	/// </summary>
	public void SetBgFilterNone() {
		bgGrayscale_.enabled = false;
		bgSepiaTone_.enabled = false;
	}

	public void SetBgFilterSepia() {
		bgGrayscale_.enabled = false;
		bgSepiaTone_.enabled = true;
	}

	public void SetBgFilterGrayScale() {
		bgGrayscale_.enabled = true;
		bgSepiaTone_.enabled = false;
	}

	/// <summary>
	/// The same three settings for the emote camera's filters. End resets only these, not the
	/// background camera's.
	/// </summary>
	public void setFilterNone() {
		grayscale_.enabled = false;
		sepiaTone_.enabled = false;
	}

	public void setFilterSepia() {
		grayscale_.enabled = false;
		sepiaTone_.enabled = true;
	}

	public void setFilterGrayScale() {
		grayscale_.enabled = true;
		sepiaTone_.enabled = false;
	}

	/// <summary>
	/// Call once per frame. Steps every running controller, writes the results to the scene, then
	/// recomputes isAct_ from all of them. An effect that finishes this frame makes checkEnd true
	/// only if every other effect is also done.
	/// </summary>
	public void update() {
		//以下、全て機能処理.
		if(!isAct_) {
			return;
		}

		//----------------
		//フェードエフェクト.
		if(fadeCtl_.isAct_) {
			// isChange is also true on the last active frame, so the final alpha is written before
			// the overlay is hidden.
			bool isChange = fadeCtl_.update();
			if(isChange) {
				Image image = fadeObj_.GetComponent<Image>();
				image.color = fadeCtl_.color_;
			}
			//描画終了かどうか.
			if(!fadeCtl_.isDraw_) {
				// Hidden only after a fade-out. A finished fade-in keeps isDraw_ true, so the
				// overlay stays up.
				fadeObj_.SetActive(false);
			}
			StoryUtil.drawDebugText(string.Format("EffectFade:{0:0.00}", fadeCtl_.effectNow_));
		}

		//----------------
		// 疑似スライドフェードエフェクト.
		bool isSlideFadeAct = false;
		// Every panel's controller is stepped, idle ones included. Update returns false for idle
		// ones, so only running panels move.
		for (int i = 0; i < slideFadeCtrls_.Count; i++) {
			StoryEffectSlideFadeCtl ctl = slideFadeCtrls_[i];

			bool isChange = ctl.Update();
			if (isChange) {
				float power = ctl.effectNow_;
				if (SlideVector.LEFT == i) {
					// Example: the Left panel at power 0.25 sits at x = -448.
					slideFadeTfs_[i].anchoredPosition = new Vector2(SLIDE_X_LEFT * power, 0.0f);
				} else if (SlideVector.RIGHT == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(SLIDE_X_RIGHT * power, 0.0f);
				} else if (SlideVector.TOP == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, SLIDE_Y_TOP * power);
				} else if (SlideVector.BUTTOM == i) {
					slideFadeTfs_[i].anchoredPosition = new Vector2(0.0f, SLIDE_Y_BUTTOM * power);
				}
			}

			// 描画終了かどうか.
			if (!ctl.isDraw_) {
				// This runs for idle controllers too, so any panel whose controller is not drawing
				// stays hidden.
				slideFadeTfs_[i].gameObject.SetActive(false);
			}

			if (ctl.isAct_) {
				isSlideFadeAct = true;
			}
		}

		//----------------
		//スイングエフェクト.
		if(swingBgCtl_.isAct_) {
			bool isChange = swingBgCtl_.update();
			if(isChange) {
				//位置指定で書き換え.
				RectTransform rectTr = bgObj_.GetComponent<RectTransform>();
				Vector2 vec = rectTr.anchoredPosition;
				// Only x is replaced; y keeps its current value.
				vec.x = swingBgCtl_.effectNow_;
				rectTr.anchoredPosition = vec;
			}

			StoryUtil.drawDebugText(string.Format("EffectBgSwing:"));
		}

		//----------------
		//ウィンドウスイング・エフェクト.
		if (swingWindowCtl_.isAct_) {
			if (swingWindowCtl_.update()) {
				Vector2 vec = windowRect_.anchoredPosition;
				// Folds the swing onto one side, so the window only moves toward smaller x.
				// Example: with origin 100, effectNow_ 110 gives x = 90, the same result as
				// effectNow_ 90.
				vec.x = swingWindowCtl_.origin - System.Math.Abs(swingWindowCtl_.effectNow_ - swingWindowCtl_.origin);
				windowRect_.anchoredPosition = vec;
			} else {
				Vector2 vec = windowRect_.anchoredPosition;
				vec.x = swingWindowCtl_.origin;
				windowRect_.anchoredPosition = vec;
			}
		}

		//----------------
		//ウェイトエフェクト.
		if(waitCtl_.isAct_) {
			waitCtl_.update();
			StoryUtil.drawDebugText(string.Format("EffectWait:{0:0.00}", waitCtl_.effectNow_));
		}

		//----------------
		//チェック.
		isAct_ = fadeCtl_.isAct_ || swingBgCtl_.isAct_ || swingWindowCtl_.isAct_ || waitCtl_.isAct_
				|| isSlideFadeAct;
	}

	/// <summary>
	/// True once the last update found no controller running. Any set method called since then
	/// makes it false again without waiting for update.
	/// </summary>
	public bool checkEnd() {
		return !isAct_;
	}
	
	/// <summary>
	/// Stops every controller, hides the overlay and panels at once, and turns off the emote camera
	/// filters. Positions are not restored, so an interrupted swing leaves the background or window
	/// where it was.
	/// </summary>
	public void End() {
		//全て停止.
		fadeObj_.SetActive(false);
		setFilterNone();

		fadeCtl_.isAct_ = false;
		swingBgCtl_.isAct_ = false;
		swingWindowCtl_.isAct_ = false;
		waitCtl_.isAct_ = false;

		for (int i = 0; i < slideFadeTfs_.Count; i++) {
			slideFadeTfs_[i].gameObject.SetActive(false);
			slideFadeCtrls_[i].isAct_ = false;
		}

		isAct_ = false;
	}
}

}	//VelteRo.
