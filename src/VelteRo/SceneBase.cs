/*
 * Base for full scenes. Subclasses call RequestScene, and the following LateUpdate releases
 * coroutines, sub scenes and the web view before loading that scene. CheckInterrapt, started as a
 * coroutine, turns server flags into a blocking dialog that leads to the title.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class SceneBase : MonoBehaviour
	{
		private	Scene	_requestScene = Scene.NONE;
		protected List<SubScene> subScenes_ = new List<SubScene>();
		protected List<SimpleFunc> updateActions_ = new List<SimpleFunc>();

		protected virtual void Release()
		{
			StopAllCoroutines();
			ReleaseSubScenes();
			Util.ReleaseWebView();
		}


		public Scene requestScene{
			get{ return _requestScene; }
		}

		public bool isChangeScene{
			get{ return ( Scene.NONE != requestScene ); }
		}

		protected void RequestScene( Scene scene )
		{
			_requestScene = scene;
		}

		protected void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene( subScenes_ );
			subScenes_.Clear();
		}

		protected void ReleaseSubScene( SubScene script )
		{
			SubScene.ReleaseSubScene( script );
			subScenes_.Remove( script );
		}

		protected virtual void Update()
		{
			UpdateActions();
		}

		protected void UpdateActions()
		{
			foreach ( var action in updateActions_ )
			{
				// Delegates must not add to or remove from updateActions_, since changing a List
				// during foreach throws.
				action();
			}
		}

		protected virtual void LateUpdate()
		{
			CheckNextScene();
		}

		protected void CheckNextScene()
		{
			if ( Scene.NONE != requestScene ){
				// Releasing first stops coroutines and destroys sub scene objects before the level
				// load.
				Release();

				Util.LoadLevel( requestScene );
			}
		}

		protected IEnumerator CheckInterrapt()
		{
			// Polled each frame; only the first set flag is shown, in the order maintenance,
			// session out, date change, connection error, and then the loop ends.
			while( true ){
				if ( ServerFlag.is_mainte ){
					yield return CreateInterruptDialog( ConstText.Mainte() );
					break;
				}

				if ( ServerFlag.is_session_out ){
					yield return CreateInterruptDialog( ConstText.SessionOut( SvrConnect.ResultCode.SESSION_OUT ) );
					break;
				}

				if ( ServerFlag.is_himatagi ){
					yield return CreateInterruptDialog( ConstText.ChangeDate() );
					break;
				}

				if ( ServerFlag.connect_error ){
					yield return CreateInterruptDialog( ConstText.SessionOut( ServerFlag.connect_error_result ) );
					break;
				}

				yield return null;
			}
		}

		private IEnumerator CreateInterruptDialog( ConstText.DialogText dialogText  )
		{
			string title = dialogText.title;
			List<string> texts = dialogText.texts;
        
			GameObject obj = SubScene.Create( SubScene.Name.SimpleDialog );
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			// Tracked in subScenes_ so a scene change during the dialog still releases it.
			subScenes_.Add( script );

			Root.Get().LoadingEnd();
			script.SetText( title, texts, 18 );
			yield return script.Drive();

			ReleaseSubScene( script );

			RequestScene( Scene.TITLE );
		}
	}
}
