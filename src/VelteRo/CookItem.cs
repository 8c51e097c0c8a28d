/*
 * Records one dish being cooked, with its item id and finish time, and starts it as not finished.
 */
namespace VelteRo {
public class CookItem {
	public CookItem( int _item_id, long _finish_time ) {
		item_id = _item_id;
		finish_time = _finish_time;
		finished = false;
	}
	
	public int item_id { get; private set; }
	public long finish_time { get; set; }
	public bool finished { get; set; }
}
}
