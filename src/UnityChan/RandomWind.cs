/*
 * Each frame sets the spring force of every spring bone from the SpringManager on the same object:
 * a sideways push that varies with Perlin noise over time, or zero when wind is off.
 */
using UnityEngine;

namespace UnityChan
{
	public class RandomWind : MonoBehaviour
		{
				//
				// Members
				//
				private SpringBone[] springBones;

				public bool isWindActive = true;
				// Use this for initialization
				void Start ()
		{
						springBones = GetComponent<SpringManager> ().springBones;
				}
		
				// Update is called once per frame
				void Update ()
		{
						Vector3 dir = Vector3.zero;
			
						if (isWindActive) {
								// PerlinNoise gives roughly 0 to 1, so the x force stays within
								// about 0 to 0.005.
								dir = new Vector3 (Mathf.PerlinNoise(Time.time,0) * 0.005f, 0, 0);
						}
						for (int i = 0; i < springBones.Length; i++) {
								springBones [i].springForce = dir;
						}
				}
		}
}
