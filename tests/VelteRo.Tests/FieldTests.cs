/*
 * Builds a camera looking down on a kitchen collider, with a staff capsule, a wall and a wide
 * floor collider on their named layers, plans one tap at the kitchen's screen point and runs a
 * frame. It then calls MainField's private Tutorial_IsTouchKitchen by reflection, expecting true
 * for item 1 and false for item 2.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The rule the taps on the 3D field rest on, through the game's own tap handling.</summary>
	public class FieldTests
	{
		[Fact]
		public void ATapFindsTheKitchenBehindStaffAndThroughTheFloorAndWallColliders ()
		{
			Engine.Reset ();
			GameObject camera = new GameObject ("Main Camera", typeof (Camera)) { tag = "MainCamera" };
			camera.transform.position = new Vector3 (20, 20, 20);
			camera.transform.eulerAngles = new Vector3 (30, 225, 0);
			GameObject kitchen = new GameObject ("Collider", typeof (BoxCollider)) { tag = "Kitchen" };
			kitchen.AddComponent<FieldItem> ().itemID = 1;
			// A unit vector pointing back along the camera's view axis, so multiples of it put the
			// staff at 3 and the wall at 6 units from the kitchen, on the camera's side.
			Vector3 toCamera = -(camera.transform.rotation * Vector3.forward);
			// Between the camera and the kitchen: a staff member, a wall and the floor collider that spans the room.
			GameObject staff = new GameObject ("AvatarChara0", typeof (CapsuleCollider)) { tag = "Chara", layer = LayerMask.NameToLayer (ConstData.staffLayerName) };
			staff.transform.position = toCamera * 3;
			GameObject wall = new GameObject ("WallColliderLeft1", typeof (BoxCollider)) { layer = LayerMask.NameToLayer (ConstData.WallColliderLayerName) };
			wall.transform.position = toCamera * 6;
			GameObject floor = new GameObject ("FloorCollider", typeof (BoxCollider)) { layer = LayerMask.NameToLayer (ConstData.FloorColliderLayerName) };
			floor.transform.localScale = new Vector3 (16, 16, 16);
			Input.Plan (camera.GetComponent<Camera> ().WorldToScreenPoint (kitchen.transform.position));
			Engine.Frame ();

			// No MainField constructor or field initializer runs here, so every field of this
			// instance keeps its default value during the call.
			MainField field = (MainField)RuntimeHelpers.GetUninitializedObject (typeof (MainField));
			MethodInfo isTouchKitchen = typeof (MainField).GetMethod ("Tutorial_IsTouchKitchen", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.True ((bool)isTouchKitchen.Invoke (field, new object[] { 1 }));
			Assert.False ((bool)isTouchKitchen.Invoke (field, new object[] { 2 }));
		}
	}
}
