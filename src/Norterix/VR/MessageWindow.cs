/*
 * Caches the child named Window and the first TextMesh in Awake; without a Window child, Awake
 * throws.
 */
using UnityEngine;

namespace Norterix.VR
{
	public class MessageWindow : MonoBehaviour
	{
		private TextMesh textMesh_;
		private GameObject window_;

		public TextMesh TextMesh
		{
			get{ return textMesh_; }
		}

		public GameObject Window
		{
			get{ return window_; }
		}

		void Awake()
		{
			window_ = transform.Find( "Window" ).gameObject;
			textMesh_ = this.transform.GetComponentInChildren<TextMesh>();
		}
	}
}
