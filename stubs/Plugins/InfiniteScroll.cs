// Stand-in of the uGUI InfiniteScroll plug-in (InfiniteScroll, IInfiniteScrollSetup, Item): on Start it makes
// its items from the prototype, lets each IInfiniteScrollSetup finish its setup, then updates every item by
// index. Nothing is drawn and items are not recycled while scrolling.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public interface IInfiniteScrollSetup
{
	void OnPostSetupItems();
	void OnUpdateItem(int itemCount, GameObject obj);
}

public class InfiniteScroll : UIBehaviour
{
	[Serializable] public class OnItemPositionChange : UnityEvent<int, GameObject> { }
	[SerializeField] private RectTransform itemPrototype = null;
	[SerializeField, Range(0, 30)] private int instantateItemCount = 9;
	public float itemScale = 100;
	public OnItemPositionChange onUpdateItem = new OnItemPositionChange();

	void Start()
	{
		GameObject[] items = new GameObject[itemPrototype == null ? 0 : instantateItemCount];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = Instantiate(itemPrototype.gameObject, transform, false);
			((RectTransform)items[i].transform).anchoredPosition = new Vector2(0, -itemScale * i);
		}
		if (itemPrototype != null) itemPrototype.gameObject.SetActive(false);
		foreach (IInfiniteScrollSetup setup in GetComponents<IInfiniteScrollSetup>()) setup.OnPostSetupItems();
		for (int i = 0; i < items.Length; i++) onUpdateItem.Invoke(i, items[i]);
	}
}

public class Item : UIBehaviour
{
	public int index { get; private set; }
	public void UpdateItem(int count) { index = count; }
}
