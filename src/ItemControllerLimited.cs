/*
 * Runs a scroll view with a fixed number of entries, set by max. After setup it subscribes to cell
 * updates, uses elastic bounds, and sizes the content to hold exactly max cells. It hides cells
 * whose index falls outside the list and fills the rest through their Item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof(InfiniteScroll))]
public class ItemControllerLimited : UIBehaviour, IInfiniteScrollSetup
{
	/// <summary>
	/// 項目最大数
	/// </summary>
	// inspector で入力
	[SerializeField, Range (1, 999)]
	private int max = 30;

	/// <summary>
	/// スクロールビューセル設定完了イベント
	/// </summary>
	public void OnPostSetupItems ()
	{
		InfiniteScroll scroll = GetComponent<InfiniteScroll> ();

		//セルの各オブジェクトに行程記載処理イベントを追加
		scroll.onUpdateItem.AddListener (OnUpdateItem);

		GetComponentInParent<ScrollRect> ().movementType = ScrollRect.MovementType.Elastic;

		RectTransform tf = GetComponent<RectTransform> ();
		Vector2 sizeDelta = tf.sizeDelta;
		// Content height is one cell height per entry; for example, itemScale 100 and max 30 give
		// 3000.
		sizeDelta.y = scroll.itemScale * max;
		tf.sizeDelta = sizeDelta;
	}

	public void OnUpdateItem (int itemCount, UnityEngine.GameObject obj)
	{
		// Valid indices are 0 to max-1: with max 30, index -1 or 30 hides the cell, and index 29
		// shows it.
		if (itemCount < 0 || itemCount >= max) {
			obj.SetActive (false);
			return;
		} else {
			obj.SetActive (true);
		}

		Item item = obj.GetComponentInChildren<Item> ();
		item.UpdateItem (itemCount);
	}
}
