/*
 * Screen for choosing a server and user id before the title. Drive restores the last choice from
 * LocalSave, waits until a handler sets a start flag, then saves the choice, sets the server and
 * requests the title. Handlers only change fields Drive polls.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	public class SelectUser : SceneBase
	{
		private UserData userData_;
		private Toggle[]	toggle_ = new Toggle[ 3 ];
		private Text[]		userNumber_ = new Text[ 6 ];
		private Text	udid_ = null;

		private	int		serverType_ = 0;
		private	int		user_id_ = 0;
		private	bool	isStart_ = false;
		private	bool	isUDIDStart_ = false;

		private void Awake()
		{
			// Without the root this boots the root scene, whose Start picks the next scene.
			if ( ! Root.IsRootBoot() ){
				Root.RootBoot();
				return;
			}

			userData_ = UserData.Get();
			Transform	canvas = transform.Find( "Canvas" );

			Transform	window = canvas.Find( "SelectUser/Window" );

			GameObject	server = window.Find( "Server" ).gameObject;
			for ( int i = 0 ; i < 3 ; i++ )
			{
				toggle_[ i ] = server.transform.Find( string.Format( "Toggle{0}" , i + 1 ) ).GetComponent<Toggle>();
			}
			server.SetActive( ConstData.APP_MODE.DEVELOP == ConstData.appMode );

			GameObject	test_server = window.Find( "Test1Server" ).gameObject;
			test_server.SetActive( ConstData.APP_MODE.TEST == ConstData.appMode );

			Transform	number = window.Find( "Number" );
			int		num = 1;
			for ( int i = 0 ; i < userNumber_.Length ; i++ )
			{
				// Labels are named "1", "10" up to "100000", so slot i holds the 10^i place.
				userNumber_[ i ] = number.Find( num.ToString() ).GetComponent<Text>();
				num *= 10;
			}

			udid_ = window.Find( "UDID" ).GetComponent<Text>();
		}

		private void Start()
		{
			StartCoroutine( Drive() );
		}

		protected override void Release()
		{
			base.Release();
		}

		private IEnumerator Drive()
		{
		
			LocalSave.Load();
			serverType_ = LocalSave.server;
			user_id_ = LocalSave.user_id;
			isStart_ = false;
			isUDIDStart_ = false;

			// Saved values are 1-based; 2 and 3 pick the second and third toggle, anything else
			// the first.
			if ( 2 == serverType_ ){
				toggle_[ 0 ].isOn = false;
				toggle_[ 1 ].isOn = true;
				toggle_[ 2 ].isOn = false;
			}
			else if ( 3 == serverType_ ){
				toggle_[ 0 ].isOn = false;
				toggle_[ 1 ].isOn = false;
				toggle_[ 2 ].isOn = true;
			}
			else{
				toggle_[ 0 ].isOn = true;
				toggle_[ 1 ].isOn = false;
				toggle_[ 2 ].isOn = false;
			}
		
			udid_.text = string.Format( "UDID : {0}" , Norterix.YT.Account.Udid.GetUdid() );
			UpdateUserNumber();


			while ( true ){
				// Checked first, so it wins if both flags are set in one frame; it logs in by user
				// id, while the UDID path sets the device UDID.
				if ( isStart_ ){
					userData_.uid = user_id_.ToString();
					break;
				}

				if ( isUDIDStart_ ){
					userData_.udid = Norterix.YT.Account.Udid.GetUdid();
					if ( DebugFlag.Value( DebugFlag.Type.TUTORIAL_MODE ) ){
						userData_.user_name = "チュートリアル";
					}
					break;
				}
				yield return null;
			}
		
			// serverType_ is 1-based, so toggle 1 maps to server index 0.
			ConstData.SetServer( serverType_ - 1 );
			LocalSave.server = serverType_;
			LocalSave.user_id = user_id_;
			LocalSave.Save();

			RequestScene( Scene.TITLE );
		}

		public void onServerType( int value )
		{
			// The call for a toggle turning off is ignored, so only the newly selected one sets
			// serverType_.
			if ( toggle_[ value - 1 ].isOn ){
				serverType_ = value;
			}
		}

		public void onUserNumberPlus( int value )
		{
			user_id_ += value;

			// Keeps six digits, e.g. 999990 plus 100 gives 1000090, stored as 999999.
			if ( 1 > user_id_ ){
				user_id_ = 1;
			}
			else if ( 999999 < user_id_ ){
				user_id_ = 999999;
			}
			UpdateUserNumber();
		}

		public void onStart()
		{
			isStart_ = true;
		}

		public void OnUDIDStart()
		{
			isUDIDStart_ = true;
		}

		public void OnTutorialStart()
		{
			DebugFlag.On( DebugFlag.Type.TUTORIAL_MODE );
			isUDIDStart_ = true;
		}

		// ユーザーナンバー更新
		private void UpdateUserNumber()
		{
			int		num = 1;
			for ( int i = 0 ; i < userNumber_.Length ; i++ )
			{
				// Places above the id stay blank, e.g. 305 shows 5, 0, 3 then three empty labels.
				if ( num <= user_id_ ){
					userNumber_[ i ].text = ( ( user_id_ / num ) % 10 ).ToString();
				}
				else{
					userNumber_[ i ].text = string.Empty;
				}
				num *= 10;
			}
		}
	}
}
