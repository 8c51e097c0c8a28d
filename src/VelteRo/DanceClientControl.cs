/*
 * Builds one live-show audience GameObject at a given position, adds a capsule collider and a
 * Rigidbody without gravity and with rotation and height frozen, and attaches DanceClient.
 * Position is set before Init because Init stores the current position as the walk-out point; the
 * camera and balloon parent are passed next. LoadModel, LoopStart and IsFinish forward to the
 * script, IsFinish comparing its status with FINISH.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	// ライブ用
	public class DanceClientControl : AvatarControl
	{
		static public DanceClientControl Create (AreaObject areaObject, Transform parent, Vector3 pos, Vector3 targetPos, RectTransform balloonRect, Camera camera, Avatar.ConvertPosition convertPosition, int index)
		{
			DanceClientControl avatarControl = new DanceClientControl();
			GameObject gameObject = new GameObject();
			gameObject.name = "DanceClient";
			gameObject.layer = parent.gameObject.layer;
			gameObject.transform.SetParent(parent);
			gameObject.transform.position = pos;
			gameObject.transform.localScale = new Vector3(1f, 1f, 1f);

			CapsuleCollider damageCollider = gameObject.AddComponent<CapsuleCollider>();
			damageCollider.center = new Vector3(0, 0.7f, 0);
			damageCollider.radius = 0.5f;
			damageCollider.height = 1.4f;

			Rigidbody rigidBody = gameObject.AddComponent<Rigidbody>();
			rigidBody.useGravity = false;
			rigidBody.isKinematic = false;
			rigidBody.mass = 50f;
			rigidBody.drag = float.PositiveInfinity;
			rigidBody.angularDrag = float.PositiveInfinity;
			// Freezing all rotations and the Y position keeps the body upright on its plane when
			// physics pushes it.
			rigidBody.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezePositionY;


			DanceClient script = gameObject.AddComponent<DanceClient>();
			avatarControl.script_ = script;
			avatarControl.gameObject_ = gameObject;

			// Init must come after the position is set, since it reads it as the start position.
			script.Init(areaObject, targetPos, index);
			script.SetCamera(camera);
			script.SetBalloonParent(balloonRect, convertPosition);

			return avatarControl;
		}


		// ロード
		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			yield return mono.StartCoroutine(script.LoadModel(mono, avatar_id));
		}

		public void LoopStart ()
		{
			script.LoopStart();
		}

		public DanceClient script { get { return script_ as DanceClient;} }

		/// <summary>
		/// True once the client's Loop has finished its whole sequence.
		/// </summary>
		public bool IsFinish { get { return DanceClient.Status.FINISH == script.status; } }


	}
}
