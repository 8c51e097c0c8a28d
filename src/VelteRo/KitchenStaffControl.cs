/*
 * Builds a KitchenStaff avatar in the scene and returns a KitchenStaffControl wrapping it, and the
 * other methods only forward to that component. Create must run first, because the control's
 * script and game object are set only there, and the component's Init runs after both are stored.
 */
using UnityEngine;
using System.Collections;

namespace VelteRo
{
	/// <summary>
	/// 配膳ロボ
	/// </summary>
	[RequireComponent(typeof(CapsuleCollider))]
	public class KitchenStaffControl : AvatarControl
	{
		public KitchenStaff script { get { return script_ as KitchenStaff; } }

		public KitchenStaffControl() : base(){
		}

		static public KitchenStaffControl Create( AreaObject areaObject, Transform parent, Vector3 pos ){
			KitchenStaffControl ret = new KitchenStaffControl();
			GameObject obj = new GameObject();
			obj.name = "KitchenStaff";
			obj.layer = parent.gameObject.layer;
			obj.transform.SetParent( parent );
			obj.transform.localPosition = pos;
			obj.transform.localScale = new Vector3( 1f, 1f, 1f );
			// 配置するとカーソル判定にかかって邪魔なのでレイヤーを変える
			obj.layer = LayerMask.NameToLayer(ConstData.staffLayerName);
			// The capsule is 1.4 tall with its center at 0.7 and a 0.5 radius, so it spans from
			// the object's origin up to 1.4 units.
			var collider = obj.AddComponent<CapsuleCollider>();
			collider.center = new Vector3( 0 , 0.7f , 0 );
			collider.radius = 0.5f;
			collider.height = 1.4f;
			var instance = obj.AddComponent<KitchenStaff>();
			ret.script_ = instance;
			ret.gameObject_ = obj;
			instance.Init(areaObject);
			return ret;
		}

		public IEnumerator LoadModel( MonoBehaviour mono, int chara_id , int avatar_id ){
			yield return mono.StartCoroutine( script.LoadModel( mono , chara_id , avatar_id ) );
		}

		public void LoopStart(){
			script.LoopStart();
		}

		public void SetWalkingAvatar( System.Collections.Generic.List<Avatar> avatars ){
			script.SetWalkingAvatar(avatars);
		}
	}
}
