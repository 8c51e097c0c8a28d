/*
 * On setup completion, switches the parent ScrollRect to unrestricted movement and raises a flag;
 * cell updates reach the Item only while that flag is still false.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent (typeof(InfiniteScroll))]
public class ItemControllerLoop : UIBehaviour, IInfiniteScrollSetup
{
	private bool isSetuped;

	/// <summary>
	/// スクロールビューセル設定完了イベント
	/// </summary>
	public void OnPostSetupItems ()
	{
		GetComponentInParent<ScrollRect> ().movementType = ScrollRect.MovementType.Unrestricted;
		isSetuped = true;
	}

	public void OnUpdateItem (int itemCount, UnityEngine.GameObject obj)
	{
		// Once OnPostSetupItems has run, every later call returns here and leaves the cell
		// unchanged.
		if (isSetuped) {
			return;
		}

		Item item = obj.GetComponentInChildren<Item> ();
		item.UpdateItem (itemCount);
	}
}
