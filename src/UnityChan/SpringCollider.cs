/*
 * Holds a radius and draws it as a green wire sphere while the object is selected.
 */
using UnityEngine;
namespace UnityChan
{
	public class SpringCollider : MonoBehaviour
		{
	//
	// Members
	//
    public float radius = 0.5f; // collider radius
				void OnDrawGizmosSelected(){
						Gizmos.color=Color.green;
						Gizmos.DrawWireSphere (transform.position, radius);
		}

}
}
