/*
 * Snaps this object to the centre of the shop grid cell under the mouse each frame. Start caches
 * UserData, and Update reads the shop's size from it.
 */
using UnityEngine;

using VelteRo;


namespace VelteRo
{
	public class Cursor : MonoBehaviour {

		const int FIELD_UNIT = 1;

		UserData userData_;

		public Cursor()
			:base()
		{
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		void Start()
		{
			this.userData_ = UserData.Get();
		}

		/// <summary>
		/// Update this instance.
		/// </summary>
		void Update()
		{
			Vector3 mouse = Util.WorldPosition();
			int sizeX = this.userData_.shopSetting.size_x;
			int sizeZ = this.userData_.shopSetting.size_z;
			
			// The cast truncates toward zero, and the result is clamped to the range 0 to size-1,
			// then offset by 0.5. For example, with sizeX 5, an x of 3.7 gives 3.5 and an x of 7.2
			// gives 4.5.
			mouse.x = (int)(mouse.x/FIELD_UNIT);
			if(sizeX <= mouse.x) {
				mouse.x = sizeX -1;
			} else if (mouse.x < 0) {
				mouse.x = 0;
			}
			mouse.x *= FIELD_UNIT;
			mouse.x += 0.5f;
			
			mouse.z = (int)(mouse.z/FIELD_UNIT);
			if(sizeZ <= mouse.z) {
				mouse.z = sizeZ-1;
			} else if (mouse.z < 0) {
				mouse.z = 0;
			}
			mouse.z *= FIELD_UNIT;
			mouse.z += 0.5f;
			
			this.transform.position = new Vector3(mouse.x,0,mouse.z);	
		}

	}
}
