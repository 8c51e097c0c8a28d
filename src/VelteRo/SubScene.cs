/*
 * Base for overlay screens created from prefabs and removed through the static helpers. Create
 * builds a Resources path from the enum member name, so each Name must match a prefab;
 * ReleaseSubScene calls the Release hook, destroys the object and unloads unused assets, with
 * overloads that also null the caller's variable or clear a list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class SubScene : MonoBehaviour
	{
		public enum Name{
			CardDeckMenu,
			CardDetail,
			CardGacha,
			CardStepGacha,
			CardGrow,
			CardGrowDeck,
			CharaDetail,
			Closet,
			CookMenu,
			Dance,
			DanceMenu,
			DebugCharaCheck,
			DebugMenu,
			EventDetail,
			EventShop,
			FriendMenu,
			Gacha,
			GetItemEffect,
			Gift,
			InteriorBuyConfirm,
			InteriorShop,
			KitchenMenu,
			Loading,
			LoginBonus,
			LevelupEffect,
			MaintenanceDialog,
			MessageRoom,
			MessageSend,
			MissionClear,
			MissionMenu,
			MoveInterior,
			Mypage,
			NoticeDialog,
			ObjectAction,
			OptionMenu,
			OrderMenu,
			PaymentDialog,
			RoomVR,
			Shop,
			SimpleDialog,
			StorageMenu,
			Story,
			StoryMenu,
			TradeDialog,
			Tutorial,
		};

		public SubScene parent{ get; private set; }

		public virtual void Release(){}
		public virtual IEnumerator Drive(){ yield break; }
		public virtual void SetActive( bool isActive ){}

		public void SetParent( SubScene parentScene )
		{
			parent = parentScene;
		}

		public static GameObject Create( SubScene.Name sceneName )
		{
			Util.Tr( "SubScene::Create " + sceneName );
      string path = "Prefab/SubScene/" + sceneName;
			// Resources.Load returns null when no prefab exists at this path.
			GameObject prefab = Resources.Load<GameObject>( path );
			GameObject obj = Util.InstantiateGameObject( prefab );
			return obj;
		}

		public static void ReleaseSubScene( SubScene subScene )
		{
			// Null entries are skipped, so list and ref callers may pass empty slots.
			if ( null != subScene ){
				subScene.Release();
				Util.DestroyGameObject( subScene.gameObject );
				Resources.UnloadUnusedAssets();
			}
		}

		public static void ReleaseSubScene( ref SubScene subScene )
		{
			ReleaseSubScene( subScene );
			subScene = null;
		}

		public static void ReleaseSubScene( List<SubScene> subScenes )
		{
			foreach( var scene in subScenes ){
				ReleaseSubScene( scene );
			}
			subScenes.Clear();
		}
	}
}
