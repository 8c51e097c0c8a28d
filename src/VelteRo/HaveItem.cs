/*
 * Pairs an item id with a count; only subclasses can change the id.
 */
namespace VelteRo {
public class HaveItem {
	public HaveItem() {
		this.item_id	= 0;
		this.num		= 0;
	}
	public HaveItem(int _item_id, int _num)
	{
		this.item_id	= _item_id;
		this.num		= _num;
	}
	public int item_id	{ get; protected set; }
	public int num		{ get; set; }
}
}
