using System.Collections.Generic;

namespace VelteRo {
public class KitchenItem {
	public KitchenItem( int _kitchen_id ) {
		kitchen_id = _kitchen_id;
		// Starts empty so callers can add cooking entries without a null check.
		cookItem = new List<CookItem>();
	}
	
	public int kitchen_id { get; private set; }
	public List<CookItem> cookItem { get; set; }
}
}
