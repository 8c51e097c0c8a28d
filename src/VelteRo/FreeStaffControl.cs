/*
 * Builds a floor-staff GameObject with a capsule collider and a FreeStaff script, and initialises
 * it. The control then forwards model loading, LoopStart and the walking-avatar list to that
 * script.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	/*
	 * 制服フロアスタッフのコントロールクラス
	 */
	public class FreeStaffControl : AvatarControl
	{
		/*
		 * 作成
		 */
		public static FreeStaffControl Create(AreaObject areaObject, Transform parent, Vector3 pos)
		{
			FreeStaffControl control = new FreeStaffControl();
			
			// ゲームオブジェクト作成
			GameObject go = new GameObject();
			go.name = "FreeStaff";
			go.layer = parent.gameObject.layer;
			go.transform.SetParent(parent);
			// A local position is set, relative to the parent.
			go.transform.localPosition = pos;
			go.transform.localScale = new Vector3(1, 1, 1);
			// Replaces the parent layer given two lines above with the staff layer.
			go.layer = LayerMask.NameToLayer(ConstData.staffLayerName);

			// あたり判定
			CapsuleCollider col = go.AddComponent<CapsuleCollider>();
			col.center = new Vector3(0f, 0.7f, 0f);
			col.radius = 0.5f;
			col.height = 1.4f;
			
			FreeStaff script = go.AddComponent<FreeStaff>();
			
			// script_ is assigned here so the script property can cast it back to FreeStaff.
			control.script_ = script;
			control.gameObject_ = go;
			
			// スクリプト初期化
			script.Init(areaObject);

			return control;
		}

		/*
		 * モデルの読み込み
		 */
		public IEnumerator LoadModel(MonoBehaviour mono, int chara_id, int avatar_id)
		{
			yield return mono.StartCoroutine(script.LoadModel(mono, chara_id, avatar_id));
		}
		
		
		/*
		 * 動き開始
		 */
		public void LoopStart()
		{
			script.LoopStart();
		}
		
		
		/*
		 * 移動型アバター設定
		 */
		public void SetWalkingAvatar(List<Avatar> avatars)
		{
			script.SetWalkingAvatar(avatars);
		}
		
		
		/*
		 * 固有プロパティ
		 */
		public FreeStaff script
		{
			// Casts the shared base field to FreeStaff.
			get { return script_ as FreeStaff; }
		}

	}

}
