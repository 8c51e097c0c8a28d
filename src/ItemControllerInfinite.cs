/*
 * When the scroll view reports that its cells are set up, subscribes to its per-cell update event
 * and lets the view scroll freely; each update hands the cell's index to that cell's Item.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof(InfiniteScroll))]
public class ItemControllerInfinite : UIBehaviour, IInfiniteScrollSetup
{
	/// <summary>
	/// スクロールビューセル設定完了イベント
	/// </summary>
	public void OnPostSetupItems ()
	{
		InfiniteScroll scroll = GetComponent<InfiniteScroll> ();

		//セルの各オブジェクトに行程記載処理イベントを追加
		scroll.onUpdateItem.AddListener (OnUpdateItem);

		// Unrestricted removes the ScrollRect's bounds clamp, so dragging never stops at either
		// end.
		GetComponentInParent<ScrollRect> ().movementType = ScrollRect.MovementType.Unrestricted;
	}

	public void OnUpdateItem (int itemCount, UnityEngine.GameObject obj)
	{
		Item item = obj.GetComponentInChildren<Item> ();
		item.UpdateItem (itemCount);
	}
}
