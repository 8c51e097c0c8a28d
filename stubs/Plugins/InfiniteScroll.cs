// Stand-in of the uGUI InfiniteScroll plug-in (InfiniteScroll, IInfiniteScrollSetup) and its sample Item: on Start it
// makes its items from the prototype down the content, lets each IInfiniteScrollSetup update every item by index and
// then finish its setup; as the content scrolls up (or down), the item that leaves the top moves to the bottom (or back)
// and onUpdateItem gives it the next index. Vertical only; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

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
	readonly List<RectTransform> items = new List<RectTransform>();
	float diffPreFramePositionY;
	int currentItemNo;

	void Start()
	{
		IInfiniteScrollSetup[] setups = GetComponents<IInfiniteScrollSetup>();
		for (int i = 0; itemPrototype != null && i < instantateItemCount; i++)
		{
			RectTransform item = (RectTransform)Instantiate(itemPrototype.gameObject, transform, false).transform;
			item.anchoredPosition = new Vector2(0, -itemScale * i);
			items.Add(item);
			foreach (IInfiniteScrollSetup setup in setups) setup.OnUpdateItem(i, item.gameObject);
		}
		if (itemPrototype != null) itemPrototype.gameObject.SetActive(false);
		foreach (IInfiniteScrollSetup setup in setups) setup.OnPostSetupItems();
	}

	void Update()
	{
		if (items.Count == 0) return;
		float position = -((RectTransform)transform).anchoredPosition.y;
		while (position - diffPreFramePositionY < -itemScale * 2)
		{
			diffPreFramePositionY -= itemScale;
			RectTransform item = items[0];
			items.RemoveAt(0);
			items.Add(item);
			item.anchoredPosition = new Vector2(0, -itemScale * (items.Count + currentItemNo));
			onUpdateItem.Invoke(currentItemNo + items.Count, item.gameObject);
			currentItemNo++;
		}
		while (position - diffPreFramePositionY > 0)
		{
			diffPreFramePositionY += itemScale;
			RectTransform item = items[items.Count - 1];
			items.RemoveAt(items.Count - 1);
			items.Insert(0, item);
			currentItemNo--;
			item.anchoredPosition = new Vector2(0, -itemScale * currentItemNo);
			onUpdateItem.Invoke(currentItemNo, item.gameObject);
		}
	}
}

public class Item : UIBehaviour
{
	[SerializeField] Text uiText = null;
	public void UpdateItem(int count) { uiText.text = count.ToString(); }
}
