/*
 * Builds a customer avatar's GameObject just outside the area entrance, turned according to the
 * door side, attaches ClientAvatar and wraps both in a control object. The object name reflects
 * whether the order is a user, a character or neither, and character orders also get a capsule
 * collider and the staff layer. Init runs last, after all components exist, and LoopStart simply
 * forwards to the script.
 */
using UnityEngine;


namespace VelteRo
{
	// 店内演出用
	public class ClientAvatarControl : AvatarControl
	{
		static public ClientAvatarControl Create (Transform parent, AreaObject areaObject, ClientOrder.Order order)
		{
			ClientAvatarControl avatarControl = new ClientAvatarControl();
			GameObject gameObject = new GameObject();
			if (0 < order.user_id) gameObject.name = "ClientAvatar_USER";
			else if (0 < order.chara_id) gameObject.name = "ClientAvatar_CHARA";
			else gameObject.name = "ClientAvatar";
			gameObject.layer = parent.gameObject.layer;
			gameObject.transform.SetParent(parent);
			// A left-side door offsets half a cell +x and -z and faces 270 degrees; otherwise the
			// offset is -x and +z facing 90 degrees.
			if (areaObject.enterSide == AreaObject.EnterSide.LEFT)
			{
				gameObject.transform.localPosition = new Vector3(areaObject.enterX+.5f, 0f, areaObject.enterZ-.5f);
				gameObject.transform.eulerAngles = new Vector3(0f, 270f, 0f);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}
			else
			{
				gameObject.transform.localPosition = new Vector3(areaObject.enterX-.5f, 0f, areaObject.enterZ+.5f);
				gameObject.transform.eulerAngles = new Vector3(0f, 90f, 0f);
				gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}

			ClientAvatar script = gameObject.AddComponent(typeof(ClientAvatar)) as ClientAvatar;
			avatarControl.script_ = script;
			avatarControl.gameObject_ = gameObject;

			//担当キャラのコライダーのセット
			if (0 < order.chara_id) {
				CapsuleCollider charaCollider = gameObject.AddComponent<CapsuleCollider>();
				charaCollider.center = new Vector3(0, 0.7f, 0);
				charaCollider.radius = 0.5f;
				charaCollider.height = 1.4f;

				// Overrides the parent's layer set earlier, so character avatars end up on the
				// staff layer.
				gameObject.layer = LayerMask.NameToLayer(ConstData.staffLayerName);
			}

			// Runs after AddComponent so base Init sees the finished GameObject.
			script.Init(areaObject, order);
			return avatarControl;
		}


		/// <summary>
		/// Casts the base control's script_ back to ClientAvatar.
		/// </summary>
		public ClientAvatar script { get { return script_ as ClientAvatar; } }


		public void LoopStart ()
		{
			script.LoopStart();
		}

	}
}
