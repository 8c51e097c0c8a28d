/*
 * Plays and caches the game's audio: BGM on two channels, sound effects on four channels used in
 * turn, and voice on one channel, all reached through the instance stored in Awake. Clips enter
 * three reference-counted caches, either from asset bundle files through the coroutine loaders or
 * from Resources through the Res loaders. A clip must be loaded before it can play, since every
 * play method only looks the id up in its cache and does nothing when it is absent. Loading an id
 * that is already cached raises its count, each Release lowers it and the clip is unloaded at
 * zero, while the ReleaseAll methods stop playback and then unload everything. Volumes are kept on
 * a 0 to 100 scale and divided by 100 when set on a source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class Sound : MonoBehaviour
	{
		//-------------------------------------------------------------------
		// 公開メソッド
		//-------------------------------------------------------------------

		// Statics
		public static Sound Get()
		{
			// Returns whichever instance ran Awake last, or null before any has.
			return instance_;
		}
		/// <summary>
		/// Needs child objects Bgm/Bgm1 to Bgm/Bgm2, Se/Se1 to Se/Se4 and Voice, each with an
		/// AudioSource; the counts come from MAX_BGM_CHANNEL and MAX_SE_CHANNEL, so changing them
		/// needs matching children, or Find returns null and the GetComponent call throws.
		/// </summary>
		void Awake()
		{
			instance_ = this;

			for ( int i = 0;i < MAX_BGM_CHANNEL;++i )
			{
				bgmCtrl_[i] = new AudioSourceCtrl( transform.Find( "Bgm/Bgm" + ( i + 1 ) ).GetComponent<AudioSource>() );
			}
			for ( int i = 0;i < MAX_SE_CHANNEL;++i )
			{
				seCtrl_[i] = new AudioSourceCtrl( transform.Find( "Se/Se" + ( i + 1 ) ).GetComponent<AudioSource>() );
			}
			voiceCtrl_ = new AudioSourceCtrl( transform.Find( "Voice" ).GetComponent<AudioSource>() );

			seChannel_ = 0;	// seは順番に鳴らしていく

			// Defaults of 100 become a source volume of 1.0 in AudioSourceCtrl.SetVolume.
			bgmVolume   = 100f;
			seVolume    = 100f;
			voiceVolume = 100f;
		}

		// 音量
		public float bgmVolume   { get; set; }
		public float seVolume    { get; set; }
		public float voiceVolume { get; set; }

		//-------------------------------------------------------------------

		// 音声の登録と解放
		public IEnumerator LoadDefaultSound()
		{
			MasterData master_data = MasterData.Get();
			// Only entries with both is_init and is_default set are loaded, and each yield waits
			// for that id to finish before the next one starts.
			foreach ( KeyValuePair<string,MSoundList.One> data in master_data.mBgmList.dict )
			{
				MSoundList.One one = data.Value;
				if ( one.is_init == false ) continue;
				if ( one.is_default == false ) continue;
				yield return LoadBgm( one.data_id );
			}
			foreach ( KeyValuePair<string,MSoundList.One> data in master_data.mSeList.dict )
			{
				MSoundList.One one = data.Value;
				if ( one.is_init == false ) continue;
				if ( one.is_default == false ) continue;
				yield return LoadSe( one.data_id );
			}
			// Several kitchen entries can name the same SE, or one already loaded above; each
			// repeat takes the cached path in LoadSe and adds one reference, so each needs its own
			// release before the clip is unloaded.
			foreach ( KeyValuePair<int,MKitchen.One> data in master_data.mKitchen.dict )
			{
				string se_id = data.Value.create_se;
				if ( string.IsNullOrEmpty( se_id ) ) continue;
				yield return LoadSe( se_id );
			}
		}

		/// <summary>
		/// Coroutine: an id already cached only gains a reference; otherwise the bundle file is
		/// read, the clip is loaded from it and cached with a count of one.
		/// </summary>
		public IEnumerator LoadBgm( string bgm_id )
		{
			if ( bgm_.IsLoaded( bgm_id ) )
			{
				bgm_.Use( bgm_id );
				yield break;
			}

			AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync( FileName.BgmAssetCache( bgm_id ) );
			yield return ab;
			AssetBundle asset_bundle = ab.assetBundle;
			if ( asset_bundle != null )
			{
				AssetBundleRequest request = asset_bundle.LoadAssetAsync( FileName.BgmAssetContent( bgm_id ), typeof( AudioClip ) );
				yield return request;
				bgm_.Add( bgm_id, request.asset as AudioClip );

				// Unload(false) frees the bundle but keeps the loaded clip, which the cache now
				// holds.
				asset_bundle.Unload( false );
			}
			else
			{
				// A missing bundle is only logged; nothing is cached, so later plays of this id do
				// nothing.
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.BgmAssetCache( bgm_id ), "file not found" ) );
			}
		}
		/// <summary>
		/// Same flow as LoadBgm, filling the SE cache.
		/// </summary>
		public IEnumerator LoadSe( string se_id )
		{
			if ( se_.IsLoaded( se_id ) )
			{
				se_.Use( se_id );
				yield break;
			}
			AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync( FileName.SeAssetCache( se_id ) );
			yield return ab;
			AssetBundle asset_bundle = ab.assetBundle;
			if ( asset_bundle != null )
			{
				AssetBundleRequest request = asset_bundle.LoadAssetAsync( FileName.SeAssetContent( se_id ), typeof( AudioClip ) );
				yield return request;
				se_.Add( se_id, request.asset as AudioClip );
				
				asset_bundle.Unload( false );
			}
			else
			{
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.SeAssetCache( se_id ), "file not found" ) );
			}
		}
		public IEnumerator LoadStoryVoice( int chara_id, int voice_id )
		{
			// The content name doubles as the cache key, so PlayStoryVoice and ReleaseStoryVoice
			// must receive the same chara_id and voice_id pair to find this clip.
			string story_voice_id = FileName.StoryVoiceAssetContent( chara_id, voice_id );
			if ( voice_.IsLoaded( story_voice_id ) )
			{
				voice_.Use( story_voice_id );
				yield break;
			}
			AssetBundleCreateRequest ab = AssetBundle.LoadFromFileAsync( FileName.StoryVoiceAssetCache( chara_id, voice_id ) );
			yield return ab;
			AssetBundle asset_bundle = ab.assetBundle;
			if ( asset_bundle != null )
			{
				AssetBundleRequest request = asset_bundle.LoadAssetAsync( FileName.StoryVoiceAssetContent( chara_id, voice_id ), typeof( AudioClip ) );
				yield return request;
				voice_.Add( story_voice_id, request.asset as AudioClip );

				asset_bundle.Unload( false );
			}
			else
			{
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.StoryVoiceAssetCache( chara_id, voice_id ), "file not found" ) );
			}
		}

		/// <summary>
		/// Synchronous variant that reads the clip from Resources instead of a bundle, with the
		/// same reference counting as the bundle loaders.
		/// </summary>
		public void LoadBgmRes( BgmID bgm )
		{
			string bgm_id = bgm.data_id;
			if ( bgm_.IsLoaded( bgm_id ) )
			{
				bgm_.Use( bgm_id );
				return;
			}
			AudioClip audio = Resources.Load<AudioClip>( FileName.BgmResource( bgm_id ) );
			if ( audio != null )
			{
				bgm_.Add( bgm_id, audio );
			}
			else
			{
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.BgmResource( bgm_id ), "resource not found" ) );
			}
		}
		public void LoadSeRes( SeID se )
		{
			string se_id = se.data_id;
			if ( se_.IsLoaded( se_id ) )
			{
				se_.Use( se_id );
				return;
			}
			AudioClip audio = Resources.Load<AudioClip>( FileName.SeResource( se_id ) );
			if ( audio != null )
			{
				se_.Add( se_id, audio );
			}
			else
			{
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.SeResource( se_id ), "resource not found" ) );
			}
		}
		/// <summary>
		/// Here the voice_id itself is the cache key, unlike the story voice loaders.
		/// </summary>
		public void LoadVoiceRes( string voice_id )
		{
			if ( voice_.IsLoaded( voice_id ) )
			{
				voice_.Use( voice_id );
				return;
			}
			AudioClip audio = Resources.Load<AudioClip>( FileName.VoiceResource( voice_id ) );
			if ( audio != null )
			{
				voice_.Add( voice_id, audio );
			}
			else
			{
				Util.Tr( string.Format( "{0} is empty : {1}", FileName.VoiceResource( voice_id ), "resource not found" ) );
			}
		}

		/// <summary>
		/// Drops one reference; the clip is unloaded only when its count reaches zero, and ids not
		/// in the cache are ignored.
		/// </summary>
		public void ReleaseBgm( string bgm_id )
		{
			bgm_.Release( bgm_id );
		}
		public void ReleaseSe( string se_id )
		{
			se_.Release( se_id );
		}
		public void ReleaseVoice( string voice_id )
		{
			voice_.Release( voice_id );
		}
		public void ReleaseStoryVoice( int chara_id, int voice_id )
		{
			// Rebuilds the same key that LoadStoryVoice cached under.
			ReleaseVoice( FileName.StoryVoiceAssetContent( chara_id, voice_id ) );
		}

		public void ReleaseAll()
		{
			ReleaseAllBgm();
			ReleaseAllSe();
			ReleaseAllVoice();
		}

		public void ReleaseAllBgm()
		{
			// Stopping first clears the ids held by the channels before every cached clip is
			// unloaded, whatever its count.
			StopBgm();
			bgm_.ReleaseAll();
		}
		public void ReleaseAllSe()
		{
			StopSe();
			se_.ReleaseAll();
		}
		public void ReleaseAllVoice()
		{
			StopVoice();
			voice_.ReleaseAll();
		}

		//-------------------------------------------------------------------

		// BGM
		public void PlayBgm( BgmID bgm_id, bool isLoop = true )
		{
			PlayBgm( bgm_id.data_id, true );
			PlayBgmChannel( bgm_id.data_id, 0, bgmVolume, isLoop );
		}
		public void PlayBgm( BgmName bgm_name, bool isLoop = true )
		{
			// The name is resolved to an id through the master BGM list; an unknown name returns
			// without playing.
			MSoundList.One data = MasterData.Get().mBgmList.GetName( bgm_name.name );
			if ( data == null ) return;
			PlayBgmChannel( data.data_id, 0, bgmVolume, isLoop );
		}
		public void PlayBgm( string bgm_id, bool isLoop = true )
		{
			// Always uses channel 0 with the stored bgmVolume.
			PlayBgmChannel( bgm_id, 0, bgmVolume, isLoop );
		}
		/// <summary>
		/// Tries channels in order, skipping any that IsPlaying reports busy, and stops at the
		/// first that starts playing; with channel 0 busy and channel 1 idle the track goes to
		/// channel 1, and with both busy nothing plays.
		/// </summary>
		public void PlayBgm( string bgm_id, float volume, bool isLoop = true )
		{
			for ( int idx = 0;idx < MAX_BGM_CHANNEL;++idx )
			{
				if ( bgmCtrl_[idx].IsPlaying() )
				{
					continue;
				}
				// An idle channel still holding this id with the same loop flag returns false
				// after only setting the volume, so the loop moves on to the next channel.
				if ( PlayBgmChannel( bgm_id, idx, volume, isLoop ) == true )
				{
					break;
				}
			}
		}
		public bool PlayBgmChannel( string bgm_id, int channel, float volume, bool isLoop = true )
		{
			// An empty id, an out-of-range channel or an id missing from the cache all return
			// false without touching any source.
			if ( string.IsNullOrEmpty( bgm_id ) == true ) return false;
			if ( channel < 0 || bgmCtrl_.Length <= channel ) return false;
			AudioClip audio = bgm_.Audio( bgm_id );
			if ( null != audio )
			{
				// alwaysPlay is false here, so asking a channel for the id it already holds with
				// the same loop setting updates the volume instead of restarting the track.
				return bgmCtrl_[channel].Play( bgm_id, audio, volume, isLoop, false );
			}
			return false;
		}

		public void StopBgm( BgmID bgm_id )
		{
			StopBgm( bgm_id.data_id );
		}
		public void StopBgm( BgmName bgm_name )
		{
			MSoundList.One data = MasterData.Get().mBgmList.GetName( bgm_name.name );
			if ( data == null ) return;
			StopBgm( data.data_id );
		}
		public void StopBgm( string bgm_id )
		{
			// Stops every channel holding this id; Stop also clears that channel's id.
			for ( int idx = 0;idx < MAX_BGM_CHANNEL;++idx )
			{
				if ( bgmCtrl_[idx].sound_id == bgm_id )
				{
					bgmCtrl_[idx].Stop();
				}
			}
		}
		public void StopBgm()
		{
			foreach ( AudioSourceCtrl data in bgmCtrl_ )
			{
				data.Stop();
			}
		}

		/// <summary>
		/// Changes only channels holding this id and leaves bgmVolume as it was.
		/// </summary>
		public void SetVolumeBgm( string bgm_id, float volume )
		{
			for ( int idx = 0;idx < MAX_BGM_CHANNEL;++idx )
			{
				if ( bgmCtrl_[idx].sound_id == bgm_id )
				{
					bgmCtrl_[idx].SetVolume( volume );
				}
			}
		}
		/// <summary>
		/// Sets the default used by later plays as well as every channel, idle ones included.
		/// </summary>
		public void SetVolumeBgm( float volume )
		{
			bgmVolume = volume;
			foreach ( AudioSourceCtrl ctrl in bgmCtrl_ )
			{
				ctrl.SetVolume( volume );
			}
		}

		/// <summary>
		/// Returns the id of the first channel that holds one, even if its clip has ended, since
		/// ids are cleared only by Stop; returns an empty string when no channel holds an id.
		/// </summary>
		public string GetPlayBgm()
		{
			foreach ( AudioSourceCtrl ctrl in bgmCtrl_ )
			{
				if ( string.Empty == ctrl.sound_id ) continue;
				return ctrl.sound_id;
			}
			return string.Empty;
		}
		public bool IsPlayingBgm()
		{
			// A channel counts only when it holds an id and its source is playing.
			foreach ( AudioSourceCtrl ctrl in bgmCtrl_ )
			{
				if ( ctrl.IsPlaying() )
				{
					return true;
				}
			}
			return false;
		}
		public bool IsPlayingBgm( string bgm_id )
		{
			foreach ( AudioSourceCtrl ctrl in bgmCtrl_ )
			{
				if ( ctrl.IsPlaying() && ctrl.sound_id == bgm_id )
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------------------

		// SE
		public void PlaySe( SeID se_id )
		{
			// Overloads without a volume argument fall back to seVolume.
			PlaySe( se_id, seVolume );
		}
		public void PlaySe( SeID se_id, float valume )
		{
			PlaySe( se_id.data_id, valume, false );
		}
		public void PlaySe( SeName se_name )
		{
			PlaySe( se_name, seVolume );
		}
		public void PlaySe( SeName se_name, float valume )
		{
			// Several SeName constants are the same instance, so they resolve to the same master
			// entry.
			MSoundList.One data = MasterData.Get().mSeList.GetName( se_name.name );
			if ( data == null ) return;
			PlaySe( data.data_id, valume, false );
		}
		public void PlaySe( string se_id )
		{
			PlaySe( se_id, seVolume, false );
		}
		/// <summary>
		/// Round robin: the channel index advances only when the clip was found and started, so
		/// with four channels it runs 0, 1, 2, 3, 0; the chosen channel is reused even while still
		/// sounding, cutting off its previous effect.
		/// </summary>
		public void PlaySe( string se_id, float volume, bool isLoop = false )
		{
			if ( PlaySeChannel( se_id, seChannel_, volume, isLoop ) == true  )
			{
				seChannel_ = ( seChannel_ + 1 ) % MAX_SE_CHANNEL;
			}
		}

		public bool PlaySeChannel( string se_id, int channel, float volume, bool isLoop = false )
		{
			if ( string.IsNullOrEmpty( se_id ) == true ) return false;
			if ( channel < 0 || seCtrl_.Length <= channel ) return false;
			AudioClip audio = se_.Audio( se_id );
			if ( null != audio )
			{
				// alwaysPlay is true here, so repeating an id restarts it instead of being
				// skipped.
				return seCtrl_[channel].Play( se_id, audio, volume, isLoop, true );
			}
			return false;
		}

		public void StopSe( SeID se_id )
		{
			StopSe( se_id.data_id );
		}
		public void StopSe( SeName se_name )
		{
			MSoundList.One data = MasterData.Get().mSeList.GetName( se_name.name );
			if ( data == null ) return;
			StopSe( data.data_id );
		}
		public void StopSe( string se_id )
		{
			// Stops every SE channel holding this id and clears its id.
			for ( int idx = 0;idx < MAX_SE_CHANNEL;++idx )
			{
				if ( seCtrl_[idx].sound_id == se_id )
				{
					seCtrl_[idx].Stop();
				}
			}
		}
		public void StopSe()
		{
			foreach ( AudioSourceCtrl ctrl in seCtrl_ )
			{
				ctrl.Stop();
			}
		}

		public void SetVolumeSe( string se_id, float volume )
		{
			// Changes only channels holding this id and leaves seVolume as it was.
			for ( int idx = 0;idx < MAX_SE_CHANNEL;++idx )
			{
				if ( seCtrl_[idx].sound_id == se_id )
				{
					seCtrl_[idx].SetVolume( volume );
				}
			}
		}
		public void SetVolumeSe( float volume )
		{
			// Sets the default for later effects and every channel, idle ones included.
			seVolume = volume;
			foreach ( AudioSourceCtrl ctrl in seCtrl_ )
			{
				ctrl.SetVolume( volume );
			}
		}

		public bool IsPlayingSe()
		{
			foreach ( AudioSourceCtrl ctrl in seCtrl_ )
			{
				if ( ctrl.IsPlaying() )
				{
					return true;
				}
			}
			return false;
		}

		//-------------------------------------------------------------------

		// Voice
		public void PlayVoice( string voice_id )
		{
			PlayVoice( voice_id, voiceVolume, false );
		}
		public void PlayVoice( string voice_id, float volume, bool isLoop = false )
		{
			// There is one voice channel, so a new voice replaces any voice still playing; an id
			// missing from the cache is ignored.
			AudioClip audio = voice_.Audio( voice_id );
			if ( null != audio )
			{
				voiceCtrl_.Play( voice_id, audio, volume, isLoop, true );
			}
		}
		public void PlayStoryVoice(int chara_id, int voice_id)
		{
			PlayStoryVoice( chara_id, voice_id, voiceVolume, false );
		}
		public void PlayStoryVoice( int chara_id, int voice_id, float volume, bool isLoop = false )
		{
			// The key is built the same way as in LoadStoryVoice.
			string story_voice_id = FileName.StoryVoiceAssetContent( chara_id, voice_id );
			AudioClip audio = voice_.Audio( story_voice_id );
			if ( null != audio )
			{
				voiceCtrl_.Play( story_voice_id, audio, volume, isLoop, true );
			}
		}

		public void StopVoice()
		{
			voiceCtrl_.Stop();
		}
		public void SetVolumeVoice( float volume )
		{
			voiceVolume = volume;
			voiceCtrl_.SetVolume( volume );
		}
		public bool IsPlayingVoice()
		{
			return voiceCtrl_.IsPlaying();
		}

		//-------------------------------------------------------------------

		// BGM, SEすべて停止
		public void Stop()
		{
			// Halts all three kinds of playback but keeps every cached clip and its count.
			StopBgm();
			StopSe();
			StopVoice();
		}

		//-------------------------------------------------------------------
		// 定数
		//-------------------------------------------------------------------

		// Bgm 名前
		public class BgmName
		{
			// コンストラクタ
			private BgmName( string _name )
			{
				name    = _name;
			}

			// 値
			public string name { get; private set; }

			/// <summary>
			/// These names are looked up in the master BGM list by the overloads taking BgmName.
			/// </summary>
			public static readonly BgmName MAIN_SHOP = new BgmName( "shop" );
			public static readonly BgmName GACHA     = new BgmName( "gacha" );
			public static readonly BgmName GACHA_PLAY= new BgmName( "gacha_play" );
		}

		// Bgm ID
		public class BgmID
		{
			// コンストラクタ
			private BgmID( string _data_id )
			{
				data_id = _data_id;
			}

			// 値
			public string data_id { get; private set; }

			/// <summary>
			/// Used directly as a cache key, with no master lookup, unlike BgmName.
			/// </summary>
			public static readonly BgmID RES_TITLE = new BgmID( "100" );
		}

		// SE 名前
		public class SeName
		{
			// コンストラクタ
			private SeName( string _name )
			{
				name    = _name;
			}

			// 値
			public string name { get; private set; }

			public static readonly SeName EAT_FINISH     = new SeName( "eat_finish" );
			public static readonly SeName EXP_CHARGE     = new SeName( "exp_charge" );
			public static readonly SeName GACHA_MOVE     = new SeName( "gacha_move" );
			public static readonly SeName GACHA_WAIT     = new SeName( "gacha_wait" );
			public static readonly SeName GET_CARD       = new SeName( "get_card" );
			public static readonly SeName GET_COIN       = new SeName( "get_coin" );
			public static readonly SeName LVUP           = new SeName( "lvup" );
			public static readonly SeName ORDER          = new SeName( "order" );
			public static readonly SeName SKILL          = new SeName( "skill" );
			public static readonly SeName STORAGE        = new SeName( "storage" );
			/// <summary>
			/// Each alias is the same instance as the constant it names, so it plays that
			/// constant's master entry.
			/// </summary>
			public static readonly SeName COOKING        = EAT_FINISH;
			public static readonly SeName ITEM_GET       = EAT_FINISH;
			public static readonly SeName CARD_GROW      = EXP_CHARGE;
			public static readonly SeName GET_EXP        = EXP_CHARGE;
			public static readonly SeName GET_HEART      = EXP_CHARGE;
			public static readonly SeName BUY            = GET_COIN;
			public static readonly SeName GET_JEWEL      = GET_COIN;
			public static readonly SeName DANCE_POINT    = GET_COIN;
			public static readonly SeName FOOD_MAT_FINISH= new SeName( string.Empty );
		}

		// SE ID
		public class SeID
		{
			// コンストラクタ
			private SeID( string _data_id )
			{
				data_id = _data_id;
			}

			// 値
			public string data_id { get; private set; }

			/// <summary>
			/// These ids are used directly as SE cache keys, with no master lookup.
			/// </summary>
			public static readonly SeID BUTTON      = new SeID( "res_button" );
			public static readonly SeID CANCEL      = new SeID( "res_cancel" );
			public static readonly SeID OK          = new SeID( "res_ok" );
			public static readonly SeID TAB         = new SeID( "res_tab" );
			/// <summary>
			/// Aliases from here share the BUTTON or TAB instance and play the same clip.
			/// </summary>
			public static readonly SeID DANCE_FINISH= BUTTON;
			public static readonly SeID OPEN_DIALOG = BUTTON;
			public static readonly SeID OPEN_SCENE  = BUTTON;
			public static readonly SeID KITCHEN_TAP = BUTTON;
			public static readonly SeID AVATAR_CHANGE=BUTTON;
			public static readonly SeID CLIENT_TAP  = BUTTON;
			public static readonly SeID FOOD_MAT_CREATE=BUTTON;
			public static readonly SeID OPEN_MENU   = TAB;
			public static readonly SeID LIST_MOVE   = TAB;
			public static readonly SeID COUNT       = TAB;
		}

		//-------------------------------------------------------------------
		// 非公開フィールド
		//-------------------------------------------------------------------
		static private Sound instance_;

		// 音源ソースのコントロール
		private class AudioSourceCtrl
		{
			/// <summary>
			/// Owned by one channel; every change of clip, volume and loop goes through this
			/// wrapper.
			/// </summary>
			private AudioSource audioSource;						// UnityのAudioSource

			// コンストラクタ
			public AudioSourceCtrl( AudioSource _audioSource )
			{
				audioSource = _audioSource;
				sound_id    = string.Empty;
			}

			// 音声のID
			public string sound_id { get; private set; }

			// 再生開始
			public bool  Play( string _sound_id, AudioClip audioClip, float volume, bool isLoop, bool alwaysPlay = true )
			{
				// Taken only when the caller passes alwaysPlay false: it compares just the stored
				// id and the loop flag, sets the volume and reports that no new play began.
				if ( alwaysPlay == false && sound_id == _sound_id && audioSource.loop == isLoop )
				{
					SetVolume( volume );
					return false;
				}
				// In every other case the clip is replaced and played from the start, and true
				// tells callers a new play began.
				sound_id                       = _sound_id;
				audioSource.clip               = audioClip;
				SetVolume( volume );
				audioSource.loop               = isLoop;
				audioSource.Play();
				return true;
			}

			// 停止
			public void Stop()
			{
				// Clearing the id makes IsPlaying false and lets a later Play of the same id
				// restart it.
				sound_id = string.Empty;
				audioSource.Stop();
			}

			// 音量調整
			public void SetVolume( float volume )
			{
				// For example, a volume of 50 gives 0.5 on the source.
				audioSource.volume = volume / 100f;	// AudioSourceの音量は0～1
			}

			// 再生中かどうか
			public bool   IsPlaying()
			{
				// A source that ended on its own keeps its id but reports false here.
				return ( string.Empty != sound_id && audioSource.isPlaying );
			}
		}

		// 音声の管理
		private class AudioControl
		{
			//-------------------------------------------------------------------

			// コンストラクタ
			public AudioControl()
			{
			}

			/// 判定
			public bool IsLoaded( string data_id )
			{
				return dict.ContainsKey( data_id );
			}

			// 取得
			private AudioCount Data( string data_id )
			{
				if ( IsLoaded( data_id ) )
				{
					return dict[data_id];
				}
				return null;
			}
			public AudioClip Audio( string data_id )
			{
				if ( IsLoaded( data_id ) )
				{
					return dict[data_id].audio;
				}
				return null;
			}

			// 登録
			public void Add( string data_id, AudioClip audio )
			{
				// A second Add of an id already cached is ignored and does not raise the count;
				// the load paths call Use for that instead.
				if ( IsLoaded( data_id ) == false )
				{
					dict[data_id] = new AudioCount( audio );
				}
			}
			public void Use( string data_id )
			{
				AudioCount count = Data( data_id );
				if ( count != null )
				{
					count.Use();
				}
			}

			// 解放
			public void Release( string data_id )
			{
				// Ids not in the cache are ignored; at zero the clip is unloaded through Resources
				// and its entry removed.
				AudioCount count = Data( data_id );
				if ( count != null )
				{
					count.Release();
					if ( count.count <= 0 )
					{
						Resources.UnloadAsset( count.audio );
						dict.Remove( data_id );
					}
				}
			}
			/// <summary>
			/// Unloads every cached clip regardless of its count, then empties the cache.
			/// </summary>
			public void ReleaseAll()
			{
				foreach ( KeyValuePair<string,AudioCount> pair in dict )
				{
					Resources.UnloadAsset( pair.Value.audio );
				}
				dict.Clear();
			}

			// 音声の使用数
			private class AudioCount
			{
				// コンストラクタ
				public AudioCount( AudioClip _audio )
				{
					audio = _audio;
					// Starts at one for the load that created the entry.
					count = 1;
				}

				public AudioClip   audio { get; private set; }
				public int         count { get; private set; }

				// 使用数加算
				public void Use()
				{
					++count;
				}
				// 使用数減算
				public void Release()
				{
					--count;
				}
			}

			//-------------------------------------------------------------------
			// プライベートプロパティ
			//-------------------------------------------------------------------

			// データ群は辞書で管理
			private Dictionary<string,AudioCount> dict = new Dictionary<string, AudioCount>();
		}

		//-------------------------------------------------------------------
		// プライベートプロパティ
		//-------------------------------------------------------------------

		// チャンネル数
		static private readonly int MAX_BGM_CHANNEL = 2;
		/// <summary>
		/// These counts set how many child sources Awake looks for, and MAX_SE_CHANNEL is also the
		/// modulus of the SE rotation in PlaySe.
		/// </summary>
		static private readonly int MAX_SE_CHANNEL  = 4;

		// 音声ソース
		private AudioSourceCtrl[] bgmCtrl_ = new AudioSourceCtrl[MAX_BGM_CHANNEL];
		/// <summary>
		/// Filled in Awake, one wrapper for each child source.
		/// </summary>
		private AudioSourceCtrl[] seCtrl_  = new AudioSourceCtrl[MAX_SE_CHANNEL];
		private AudioSourceCtrl   voiceCtrl_;

		// 音声
		private AudioControl bgm_   = new AudioControl();
		/// <summary>
		/// Separate caches, so an id may appear among BGM, SE and voice at once without clashing.
		/// </summary>
		private AudioControl se_    = new AudioControl();
		private AudioControl voice_ = new AudioControl();

		// SE用
		private int seChannel_;
	}
}
