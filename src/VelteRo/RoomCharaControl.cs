/*
 * Creates a RoomChara on a new GameObject under a parent and wraps it for id-based control,
 * forwarding model loading and loop start to it.
 */
using UnityEngine;
using System.Collections;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace VelteRo 
{
	public class RoomCharaControl : AvatarControl
	{
		public int charaId { get; set; }
		public RoomChara roomChara { get; private set; }

		//---
		public static RoomCharaControl Create(int charaId, AreaObject areaObject, Transform parent, Vector3 pos)
		{
			// Init runs here; the caller still supplies maps and player, loads the model and calls
			// LoopStart.
			var roomChara_control = new RoomCharaControl();
			//---
			GameObject obj = new GameObject();
			obj.name = "RoomChara";
			obj.tag = "Chara";
			obj.layer = parent.gameObject.layer;
			obj.transform.SetParent(parent);
			obj.transform.localPosition = pos;
			obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			//---
			roomChara_control.roomChara = obj.AddComponent<RoomChara>() as RoomChara;
			roomChara_control.charaId = charaId;
			roomChara_control.script_ = roomChara_control.roomChara;
			roomChara_control.gameObject_ = obj;
			//---
			roomChara_control.roomChara.Init(areaObject);
			return roomChara_control;
		}

		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			// Runs the model load on mono and waits for it to finish.
			yield return mono.StartCoroutine(roomChara.LoadModel(mono, avatar_id));
		}

		public void LoopStart()
		{
			roomChara.LoopStart();
		}
	}
}
