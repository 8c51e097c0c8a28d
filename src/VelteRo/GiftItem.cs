/*
 * A HaveItem that also carries a gift type, a comment and an expiry Date. The parameterless
 * constructor gives a gift whose type, id and count are all zero, with an empty comment and a
 * default Date.
 */
namespace VelteRo {
public class GiftItem : HaveItem {
	public GiftItem() {
		this.type	= 0;
		this.item_id= 0;
		this.num	= 0;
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

	/// <summary>The gift types, under the names UserData uses; the shared ones are ConstValue's.</summary>
	public static class Type {
		public const int MONEY = jp_co_norterix_data.ConstValue.GIFT_TYPE_MONEY;
		/// <summary>
		/// COIN maps to the shared DIA type, which matches the dia rewards that HaveCard pays out
		/// through AddCoin.
		/// </summary>
		public const int COIN = jp_co_norterix_data.ConstValue.GIFT_TYPE_DIA;
		public const int CARD = jp_co_norterix_data.ConstValue.GIFT_TYPE_CARD;
		public const int AVATAR = jp_co_norterix_data.ConstValue.GIFT_TYPE_AVATAR;
		public const int INTERIOR = jp_co_norterix_data.ConstValue.GIFT_TYPE_INTERIOR;
		public const int FOOD = jp_co_norterix_data.ConstValue.GIFT_TYPE_FOOD;
		public const int FOOD_MATERIAL = jp_co_norterix_data.ConstValue.GIFT_TYPE_FOOD_MATERIAL;
		public const int ITEM = jp_co_norterix_data.ConstValue.GIFT_TYPE_ITEM;
		public const int RECIPE = jp_co_norterix_data.ConstValue.GIFT_TYPE_FOOD_RECIPE;
		public const int STORY = jp_co_norterix_data.ConstValue.GIFT_TYPE_EVENT_STORY;
		/// <summary>
		/// These two types are plain literals rather than ConstValue entries, so a change in
		/// ConstValue does not move them.
		/// </summary>
		public const int DANCE_MUSIC = 13;
		public const int DANCER = 14;
	}
}
}
