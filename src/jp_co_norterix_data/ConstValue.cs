namespace jp_co_norterix_data
{
	/// <summary>
	/// Gift types as the server sends them; the item types the debug grants send (3 card to 8 item) are
	/// the same numbers.
	/// </summary>
	public static class ConstValue
	{
		public const int GIFT_TYPE_MONEY = 1;
		public const int GIFT_TYPE_DIA = 2;
		public const int GIFT_TYPE_CARD = 3;
		public const int GIFT_TYPE_AVATAR = 4;
		public const int GIFT_TYPE_INTERIOR = 5;
		public const int GIFT_TYPE_FOOD = 6;
		public const int GIFT_TYPE_FOOD_MATERIAL = 7;
		public const int GIFT_TYPE_ITEM = 8;
		public const int GIFT_TYPE_FOOD_RECIPE = 9;
		public const int GIFT_TYPE_EVENT_STORY = 10;
		public const int GIFT_TYPE_VOICE = 11;
		public const int GIFT_TYPE_CHARASTILL = 12;
	}
}
