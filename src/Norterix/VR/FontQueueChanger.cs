/*
 * On Start, sets the render queue of this TextMesh's font material, if a TextMesh is present.
 */
using UnityEngine;

namespace Norterix.VR
{
	public class FontQueueChanger : MonoBehaviour {
		void Start () 
		{
			TextMesh mesh = this.transform.GetComponent< TextMesh >();
			if ( mesh != null )
			{
				mesh.font.material.renderQueue = 5000;
			}
		}
	}
}
