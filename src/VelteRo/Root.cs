/*
 * Persistent boot object from the root scene. Awake stores this component as the static instance,
 * creates the data singletons and the sound prefab, and Start loads the title in release mode or
 * the user selection screen otherwise. Scenes that start without it call RootBoot. Each LateUpdate
 * refreshes the debug overlay, which exists only outside release mode, and moves the touch
 * particles. LoadingStart and LoadingEnd bracket one loading screen that outlives scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	public class Root : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and never cleared here, so IsRootBoot stays true once the root scene has
		/// loaded.
		/// </summary>
		private	static Root root_ = null;

		[SerializeField]
		private GameObject	soundPrefab = null;

		private	Camera		swipeCamera_ = null;
		private	Transform	swipeEffectTf_ = null;
		private	bool		swipeEffectActive_ = true;
		private	ParticleSystem[]	swipeEffects_ = null;

		private	GameObject	debugCanvasObj_ = null;
		private	GameObject	fpsObject_ = null;
		private	Text		fpsText_ = null;
		private	GameObject	clockObject_ = null;
		private	Text		clockBaseText_ = null;
		private	Text		clockGameText_ = null;

		public Loading loadingScript{ get; private set; }
		public bool isLoading{
			get{ return null != loadingScript; }
		}

		public static Root Get()
		{
			return root_;
		}

		public static bool IsRootBoot()
		{
			return null != root_;
		}

		public static void RootBoot()
		{
			Util.LoadLevel( Scene.ROOT );
		}

		private void Awake()
		{
			root_ = transform.GetComponent<Root>();
			// The swipe children must be found before OnSwipeActive below, which iterates
			// swipeEffects_.
			swipeCamera_ = transform.Find( "SwipeCamera" ).GetComponent<Camera>();
			swipeEffectTf_ = transform.Find( "SwipeEffect" );
			swipeEffects_ = swipeEffectTf_.GetComponentsInChildren<ParticleSystem>();
			OnSwipeActive( false );

			UserData.CreateInstance();
			MasterData.CreateInstance();
			UIOZipDataHolder.CreateInstance();

			// 効果音関連
			GameObject soundObj = Util.InstantiateGameObject( soundPrefab );
			// Passing false keeps the prefab's local transform, and parenting ties the sound
			// object's lifetime to the root.
			soundObj.transform.SetParent( transform, false );
			// The prefab carries the sound and material managers that Sound.Get and MaterialData.Get return;
			// the root carries Util, whose Awake readies its number filter and frame count.
			soundObj.GetComponent<Sound>();
			soundObj.GetComponent<MaterialData>();
			GetComponent<Util>();

			Util.DontDestroyOnLoad( this );

			Utils.File.Init();

			Norterix.YT.Account.Udid.Init( "udid" , "DanceTrips" , "XXXXXXXXXX.DanceTrips" );
			Util.Tr( "UDID : " + Norterix.YT.Account.Udid.GetUdid() );

		Partytrack.start( 0 , "PARTYTRACK_APP_KEY" );

			if ( ConstData.APP_MODE.RELEASE != ConstData.appMode ){
				InitDebug();
			}
		}

		private void Start()
		{
			if ( ConstData.APP_MODE.RELEASE == ConstData.appMode ){
				UserData.Get().udid = Norterix.YT.Account.Udid.GetUdid();
				// Release builds skip the user selection screen, so the stored UDID and server
				// index 0 are set here before the title loads.
				ConstData.SetServer( 0 );
				Util.LoadLevel( Scene.TITLE );
			}

			else{
				Util.LoadLevel( Scene.SELECT_USER );
			}
		}

		private void LateUpdate()
		{
			DebugUpdate();
			UpdateSwipeEffect();
		}

		private void OnSwipeActive( bool isActive )
		{
			foreach ( var effect in swipeEffects_ ){
				var emmision = effect.emission;
				emmision.enabled = isActive && swipeEffectActive_;
			}
		}

		private void UpdateSwipeEffect()
		{
			if (  Util.IsTouch() ){
				// A depth of 500 puts the point in front of the swipe camera; z is then flattened
				// to 0 so the effect stays on one plane.
				Vector3	pos = swipeCamera_.ScreenToWorldPoint( Input.mousePosition + new Vector3( 0 , 0 , 500 ) );
				pos.z = 0;
				swipeEffectTf_.position = pos;
				OnSwipeActive( true );
			}
			else{
				OnSwipeActive( false );
			}
		}

		public void SetSwipeActive( bool isActive )
		{
			swipeEffectActive_ = isActive;
			// Emission stops at once; the next UpdateSwipeEffect turns it back on only if the
			// switch is true and a touch is held.
			OnSwipeActive( false );
		}


		//	ローディング関連
		public bool LoadingStart( Loading.LoadingType type )
		{
			// ローディング中は無効
			if ( isLoading ) return false;
	
			// Only one loading screen can exist: calls return false while loadingScript is set,
			// and only LoadingEnd clears it.
			GameObject obj = SubScene.Create( SubScene.Name.Loading );
			loadingScript = obj.GetComponent<Loading>();
			loadingScript.StartLoading( type );
			loadingScript.SetPercent( 0 );
			Util.DontDestroyOnLoad( obj );
			return true;
		}

		public void LoadingEnd()
		{
			// With no loading screen this is a no-op, so CreateInterruptDialog can call it
			// unconditionally.
			if ( isLoading ){
				loadingScript.Release();
				Util.DestroyGameObject( loadingScript.gameObject );
				loadingScript = null;
			}
		}



		private void InitDebug()
		{
			debugCanvasObj_ = Util.InstantiateGameObject( Resources.Load<GameObject>( "Prefab/DebugMenu/DebugCanvas" ) );
			debugCanvasObj_.transform.SetParent( transform );
			Transform	rectMask = debugCanvasObj_.transform.Find( "RectMask" );

			fpsObject_ = rectMask.Find( "fps" ).gameObject;
			fpsText_ = fpsObject_.transform.Find( "fps" ).GetComponent<Text>();

			clockObject_ = rectMask.Find( "clock" ).gameObject;
			clockBaseText_ = clockObject_.transform.Find( "base" ).GetComponent<Text>();
			clockGameText_ = clockObject_.transform.Find( "game" ).GetComponent<Text>();

			fpsObject_.SetActive( false );
			clockObject_.SetActive( false );
		}

		private void DebugUpdate()
		{
			// The canvas exists only outside release mode, so every debug method checks it for
			// null first.
			if ( null == debugCanvasObj_ ) return;

			if ( fpsObject_.activeSelf ){
				fpsText_.text = string.Format( "fps:{0}" , Util.fps );
			}

			if ( clockObject_.activeSelf ){
				// The first line shows device time from DateTime.Now; the second shows a Date
				// built with no argument, labeled as in-game time.
				clockBaseText_.text = string.Format( "本体 {0}" , new Date( System.DateTime.Now ).ToString() );
				clockGameText_.text = string.Format( "ゲーム内 {0}" , new Date().ToString() );
			}
		}

		public void SetActiveFps( bool isActive )
		{
			if ( null == debugCanvasObj_ ) return;
			fpsObject_.SetActive( isActive );
		}

		public void SetActiveClock( bool isActive )
		{
			if ( null == debugCanvasObj_ ) return;
			clockObject_.SetActive( isActive );
		}
	}
}
