/*
 * Component holding an item ID and a linked base GameObject.
 */
using UnityEngine;

namespace VelteRo{
	public class FieldItem : MonoBehaviour {

		public int itemID { get; set; }
		
		public GameObject baseGameObject { get; set; }
	
		public FieldItem(){
		}
	}
}
