// Stand-in of the UnityChan spring-bone plug-in (SpringBone, SpringManager): hair physics is not simulated;
// the components keep the values they are given.
using UnityEngine;

namespace UnityChan
{
	public class SpringBone : MonoBehaviour
	{
		public Transform child;
		public Vector3 boneAxis = new Vector3(-1, 0, 0);
		public float radius = 0.05f;
		public float stiffnessForce = 0.01f;
		public float dragForce = 0.4f;
		public Vector3 springForce = new Vector3(0, -0.0001f, 0);
		public SpringCollider[] colliders;
	}

	public class SpringManager : MonoBehaviour
	{
		public float dynamicRatio = 1;
		public float stiffnessForce;
		public float dragForce;
		public SpringBone[] springBones;
	}
}
