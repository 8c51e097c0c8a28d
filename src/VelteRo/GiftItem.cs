namespace VelteRo {
/// <summary>
/// Adds a gift type, a message and an expiry date to the item id and count held by HaveItem.
/// </summary>
public class GiftItem : HaveItem {
	public GiftItem() {
		this.type	= 0;
		this.item_id= 0;
		this.num	= 0;
		// Both fields get non-null defaults so readers never have to check for null.
		comment		= string.Empty;
		limit		= new Date();
	}
	public GiftItem(int _type, int _item_id, int _num, string _comment, Date _limit)
	{
		this.type	= _type;
		this.item_id= _item_id;
		this.num	= _num;
		comment		= _comment;
		limit		= _limit;
	}
	public int type { get; private set; }
	public string comment { get; private set; }
	public Date limit { get; private set; }
}
}
