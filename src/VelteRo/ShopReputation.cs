/*
 * Shows a reputation level by setting this object's Image sprite to the Images entry at that
 * index.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	public class ShopReputation : MonoBehaviour
	{
		[SerializeField] private Sprite[] Images;		

		private Image image;

		// Use this for initialization
		private void Awake()
		{
			image = transform.GetComponent<Image>();
		}

		public void SetReputation(int value)
		{
			image.sprite = Images[value];
		}
	}
}
