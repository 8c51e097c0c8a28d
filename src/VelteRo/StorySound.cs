/*
 * Plays story BGM, voice and sound effects through a shared Sound object and fades their volumes
 * over time. Each channel has a StorySoundCtl that remembers the playing id and steps a volume
 * toward a target. update pushes the stepped volume to Sound, and when a fade-out reaches 0 it
 * stops that sound and clears the controller. BGM uses two controllers, main and sub, so a
 * cross-fade can fade one track out while the other fades in, with the roles swapping on each
 * cross-fade. init must run first to obtain the Sound object.
 */
using UnityEngine;

namespace VelteRo {
public class StorySound{
	public enum CMD_BGM{
		PLAY,
		STOP,
		FADE_IN,
		FADE_OUT,
		CROSS_FADE,
	}

	public enum CMD_SE{
		PLAY,
		STOP,
		/// <summary>
		/// FADE_OUT is pinned to 3, so no member has the value 2.
		/// </summary>
		FADE_OUT = 3,
	}

	//リソース用のパラメータ位置.
	public enum PARAM {
		/// <summary>
		/// Implicit values 0 to 4 follow declaration order, so each member's number is the position
		/// it names.
		/// </summary>
		RES,
		CMD,
		SEC,
		LOOP,
		SPEED_TABLE,
	}

	//================================================================
	//変数.
	//================================================================
	//サウンドクラス.
	private Sound sound_						= null;

	/// <summary>
	/// The two BGM slots. Whichever slot holds an id is treated as current, and a cross-fade puts
	/// the new track into the other slot.
	/// </summary>
	private StorySoundCtl bgmMainCtl_		= new StorySoundCtl();
	private StorySoundCtl bgmSubCtl_		= new StorySoundCtl();

	private StorySoundCtl voiceCtl_			= new StorySoundCtl();

	private StorySoundCtl seCtl_			= new StorySoundCtl();


	class StorySoundCtl {
		/// <summary>
		/// Volume state. isSoundEnd_ is raised only when a fade-out reaches 0, telling
		/// StorySound.update to stop the sound.
		/// </summary>
		public bool isAct_				= false;
		public bool isSoundEnd_			= false; //サウンドエンドかどうか.
		public float effectNow_			= 0.0f;
		public float effectTarget_		= 0.0f;
		public float effectSec_			= 0.0f;
		public float effectVal_			= 0.0f;

		public string playId_			= string.Empty;
		
		public StorySoundCtl() {
		}
		
		public void set() {
			isAct_				= false;
			isSoundEnd_			= false;
			playId_				= string.Empty;
			effectNow_			= 0.0f;
			effectTarget_		= 0.0f;
			effectSec_			= 0.0f;
			effectVal_			= 0.0f;
		}

		/// <summary>
		/// Records a sound started at full volume with no fade. isAct_ stays false, so update never
		/// touches its volume.
		/// </summary>
		public void set(string id, float vol) {
			isAct_				= false;
			isSoundEnd_			= false;
			playId_				= id;
			effectNow_			= vol;
			effectTarget_		= vol;
			effectSec_			= 0.0f;
			effectVal_			= 0.0f;
		}

		/// <summary>
		/// Fades from 0 up to vol.
		/// </summary>
		public void setFadeIn(string id, float vol, float sec) {
			isAct_				= true;
			isSoundEnd_			= false;
			playId_				= id;
			effectNow_			= 0.0f;
			effectTarget_		= vol;
			effectSec_			= sec;
			effectVal_			= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		/// <summary>
		/// Fades from the current effectNow_ down to 0 and keeps playId_, so update knows which
		/// track to stop.
		/// </summary>
		public void setFadeOut(float sec) {
			isAct_				= true;
			isSoundEnd_			= false;
			effectTarget_		= 0.0f;
			effectSec_			= sec;
			effectVal_			= StoryUtil.getFpsVal(effectNow_, effectTarget_);
		}

		//戻り値.
		//false:停止.
		//true:動作中.
		public bool update() {
			if(!isAct_) {
				return false;
			}

			if(effectNow_ <= effectTarget_) {
				//上昇方向(フェードイン).

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ += effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectTarget_ <= effectNow_) {
					effectNow_ = effectTarget_;
					isAct_ = false;
				}
			} else { 
				//下降方向(フェードアウト).

				//補完.
				if(0.0f < effectSec_) {
					effectNow_ -= effectVal_ * Time.deltaTime / effectSec_; 
				}
				else {
					effectNow_ = effectTarget_;
				}

				//終了.
				if(effectNow_ <= 0.0f) {
					// The fall ends at 0 rather than at effectTarget_, and only this branch raises
					// isSoundEnd_.
					effectNow_ = 0.0f;
					isAct_ = false;

					//サウンド終了.
					isSoundEnd_ = true;
				}
			}
					
			return true;
		}
	};

	//================================================================
	//基本.
	//================================================================
	public StorySound() {
	}

	/// <summary>
	/// Must run before the other methods, since every one of them uses sound_. All controllers
	/// start empty.
	/// </summary>
	public void init() {
		sound_ = Sound.Get();

		bgmMainCtl_.set();
		bgmSubCtl_.set();

		voiceCtl_.set();

		seCtl_.set();
	}

	/// <summary>
	/// Main is checked first. During a cross-fade from A in main to B in sub, this returns A until
	/// A's fade-out ends and update clears main, then it returns B.
	/// </summary>
	public string getPlayBgm() {
		if(bgmMainCtl_.playId_ != string.Empty) {
			return bgmMainCtl_.playId_;
		}
		else if(bgmSubCtl_.playId_ != string.Empty) {
				return bgmSubCtl_.playId_;
		}
		else {
			return string.Empty;
		}
	}

	public void setBgm() {
		sound_.StopBgm();
		bgmMainCtl_.set();
		bgmSubCtl_.set();
	}

	/// <summary>
	/// An id equal to main's is a no-op, so that track is not restarted. Only main is compared, so
	/// an id playing in sub is restarted in main.
	/// </summary>
	public void setBgm(string id) {
		if(bgmMainCtl_.playId_ == id) {
			return;
		}

		sound_.StopBgm();
		sound_.PlayBgm(id, Story.volBgm_, true);

		bgmMainCtl_.set(id, Story.volBgm_);
		bgmSubCtl_.set();
	}

	/// <summary>
	/// Stops all BGM, starts the track silent, and lets update raise its volume through main.
	/// </summary>
	public void setFadeInBgm(string id, float sec) {
		sound_.StopBgm();

		sound_.PlayBgm(id, 0.0f, true);

		bgmMainCtl_.setFadeIn(id, Story.volBgm_, sec);
		bgmSubCtl_.set();
	}

	/// <summary>
	/// Both slots may hold tracks during a cross-fade, so each one is faded. The fade itself starts
	/// from the controller's effectNow_.
	/// </summary>
	public void setFadeOutBgm(float sec) {
		//mainかsubはどっちになっているかわからないのでチェック.
		if(bgmMainCtl_.playId_ != string.Empty) {
			sound_.SetVolumeBgm(bgmMainCtl_.playId_, Story.volBgm_);
			bgmMainCtl_.setFadeOut(sec);

		}

		if(bgmSubCtl_.playId_ != string.Empty) {
			sound_.SetVolumeBgm(bgmSubCtl_.playId_, Story.volBgm_);
			bgmSubCtl_.setFadeOut(sec);
		}
	}

	/// <summary>
	/// Whichever slot holds a track fades out while the other slot fades the new track in. Example:
	/// A in main, then a cross-fade to B puts B into sub; a later cross-fade to C fades B out of
	/// sub and C into main. With neither slot holding a track, it behaves like setFadeInBgm.
	/// </summary>
	public void setCrossFade(string id, float sec) {
		if(bgmMainCtl_.playId_ != string.Empty) {
			sound_.PlayBgm(id, 0.0f, true); 
			bgmMainCtl_.setFadeOut(sec);
			bgmSubCtl_.setFadeIn(id, Story.volBgm_, sec);

		} else if(bgmSubCtl_.playId_ != string.Empty) {
			sound_.PlayBgm(id, 0.0f, true);
			bgmMainCtl_.setFadeIn(id, Story.volBgm_, sec);
			bgmSubCtl_.setFadeOut(sec);

		} else {
			sound_.StopBgm();
			sound_.PlayBgm(id, 0.0f, true);
			bgmMainCtl_.setFadeIn(id, Story.volBgm_, sec);
			bgmSubCtl_.set();
		}

	}

	public void setVoice() {
		sound_.StopVoice();
		voiceCtl_.set();
	}

	/// <summary>
	/// Plays once at the voice volume with no fade.
	/// </summary>
	public void setVoice(string id) {
		sound_.PlayVoice(id, Story.volVoice_, false);
		voiceCtl_.set(id, Story.volVoice_);
	}

	public void setSe() {
		sound_.StopSe();
		seCtl_.set();
	}

	public void setSe(string id, bool isLoop) {
		sound_.PlaySe(id, Story.volSe_, isLoop);
		seCtl_.set(id, Story.volSe_);
	}

	/// <summary>
	/// The fade starts from seCtl_.effectNow_, the volume recorded by setSe.
	/// </summary>
	public void setFadeOutSe(float sec) {
		sound_.SetVolumeSe(Story.volSe_);
		seCtl_.setFadeOut(sec);
	}

	/// <summary>
	/// Call once per frame. Steps each active channel; a finished fade-out stops that sound and
	/// empties its controller, so getPlayBgm no longer reports it.
	/// </summary>
	public void update() {
		//BGM(メイン).
		if(bgmMainCtl_.isAct_) {
			bool isChange = bgmMainCtl_.update();
			if(isChange) {
				sound_.SetVolumeBgm(bgmMainCtl_.playId_, bgmMainCtl_.effectNow_);

			}

			//サウンド終了.
			if(bgmMainCtl_.isSoundEnd_) {
				// Stops only this slot's track by id, so the other slot's cross-fade keeps
				// playing.
				sound_.StopBgm(bgmMainCtl_.playId_);
				bgmMainCtl_.set();
			}
		}

		//BGM(サブ).
		if(bgmSubCtl_.isAct_) {
			bool isChange = bgmSubCtl_.update();
			if(isChange) {
				sound_.SetVolumeBgm(bgmSubCtl_.playId_, bgmSubCtl_.effectNow_);
			}

			//サウンド終了.
			if(bgmSubCtl_.isSoundEnd_) {
				sound_.StopBgm(bgmSubCtl_.playId_);
				bgmSubCtl_.set();
			}
		}

		//ボイス.
		if(voiceCtl_.isAct_) {
			bool isChange = voiceCtl_.update();
			if(isChange) {
				sound_.SetVolumeVoice(voiceCtl_.effectNow_);
			}

			//サウンド終了.
			if(voiceCtl_.isSoundEnd_) {
				// The voice and SE stops take no id, so they stop whatever is playing on that
				// channel.
				sound_.StopVoice();
				voiceCtl_.set();
			}
		}

		//SE.
		if(seCtl_.isAct_) {
			bool isChange = seCtl_.update();
			if(isChange) {
				sound_.SetVolumeSe(seCtl_.effectNow_);
			}

			//サウンド終了.
			if(seCtl_.isSoundEnd_) {
				sound_.StopSe();
				seCtl_.set();
			}
		}

		//以下、デバッグコード.
		//----------------
		//BGM(メイン).
		if(bgmMainCtl_.playId_ != string.Empty
			&& sound_.IsPlayingBgm()) {
			// Debug display: the volume is shown divided by 100, and the IsPlayingBgm check does
			// not tell the two slots apart.
			StoryUtil.drawDebugText(string.Format("BgmMain:Id:{0} Vol:{1:0.00}",
				bgmMainCtl_.playId_, bgmMainCtl_.effectNow_ / 100.0f));
		}

		//BGM(サブ).
		if(bgmSubCtl_.playId_ != string.Empty
			&& sound_.IsPlayingBgm()) {
			StoryUtil.drawDebugText(string.Format("BgmSub:Id:{0} Vol:{1:0.00}",
				bgmSubCtl_.playId_, bgmSubCtl_.effectNow_ / 100.0f));
		}

		//ボイス.
		if(voiceCtl_.playId_ != string.Empty
			&& sound_.IsPlayingVoice()) {
			StoryUtil.drawDebugText(string.Format("Voice:Id:{0} Vol:{1:0.00}",
				voiceCtl_.playId_, voiceCtl_.effectNow_ / 100.0f));
		}

		//SE.
		if(seCtl_.playId_ != string.Empty
			&& sound_.IsPlayingSe()) {
			StoryUtil.drawDebugText(string.Format("Se:Id:{0} Vol:{1:0.00}",
				seCtl_.playId_, seCtl_.effectNow_ / 100.0f));
		}
	}

	//----------------
	//サウンドがなっているかどうか.
	public bool isPlayingBgm() {
		// Pass-through queries to the Sound object.
		return sound_.IsPlayingBgm();
	}

	public bool isPlayingVoice() {
		return sound_.IsPlayingVoice();
	}

	public bool isPlayingSe() {
		return sound_.IsPlayingSe();
	}
} 	//StorySound.

}	//VelteRo.
