/*
 * Builds one audience client: a GameObject with a capsule collider, a physics body and a
 * DanceEventClient, initialised and wrapped in a control. Callers then load the model, call
 * LoopStart and poll IsFinish.
 */
using UnityEngine;
using System.Collections;

namespace VelteRo
{
	/*
	 * ダンスイベント用観客コントロールクラス
	 */
	public class DanceEventClientControl : AvatarControl
	{
		/*
		 * 作成
		 */
		public static DanceEventClientControl Create(AreaObject areaObject, Transform parent, Vector3 pos, Vector3 targetPos, RectTransform balloonRect, Camera camera, Avatar.ConvertPosition convertPosition, int envent_id, int client_id, int index)
		{
			DanceEventClientControl control = new DanceEventClientControl();
			
			// ゲームオブジェクト作成
			GameObject go = new GameObject();
			go.name = "DanceEventClient";
			// The object takes the parent's layer first. Init then moves it to the client layer.
			go.layer = parent.gameObject.layer;
			go.transform.SetParent(parent);
			// A world position is set here, and Init reads it back as the avatar's return point.
			go.transform.position = pos;
			go.transform.localScale = new Vector3(1, 1, 1);
			
			// あたり判定
			CapsuleCollider col = go.AddComponent<CapsuleCollider>();
			col.center = new Vector3(0f, 0.7f, 0f);
			col.radius = 0.5f;
			col.height = 1.4f;
			
			// 物理演算
			Rigidbody rb = go.AddComponent<Rigidbody>();
			rb.useGravity = false;
			// The body is non-kinematic so that it still collides with others. Gravity is off,
			// infinite drag stops drift after pushes, and freezing Y and rotation keeps it upright
			// on the floor plane.
			rb.isKinematic = false;
			rb.mass = 50;
			rb.drag =  Mathf.Infinity;
			rb.angularDrag =  Mathf.Infinity;
			rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
			
			DanceEventClient script = go.AddComponent<DanceEventClient>();
			
			// These fields are filled before Init, so the control already holds the script when
			// Init runs.
			control.script_ = script;
			control.gameObject_ = go;
			
			// スクリプト初期化
			script.Init(areaObject, targetPos, envent_id, client_id, index);
			// カメラ参照を渡す
			script.SetCamera(camera);
			// バルーン親参照を渡す
			script.SetBalloonParent(balloonRect, convertPosition);
			
			return control;
		}
		
		/*
		 * モデルの読み込み
		 */
		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			yield return mono.StartCoroutine(script.LoadModel(mono, avatar_id));
		}
		
		
		/*
		 * 動き開始
		 */
		public void LoopStart()
		{
			script.LoopStart();
		}
		
		
		/*
		 * 固有プロパティ
		 */
		public DanceEventClient script
		{
			// The base script_ field is cast back to the concrete client type.
			get { return script_ as DanceEventClient; }
		}
		
		public bool IsFinish
		{
			// IsFinish turns true once Loop has finished walk-in, fever and walk-out.
			get { return script.status == DanceEventClient.Status.FINISH; }
		}
	}
	
}
