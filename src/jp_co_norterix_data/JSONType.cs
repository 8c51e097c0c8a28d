namespace jp_co_norterix_data
{
	/// <summary>
	/// The kind of value a JSON2Node holds.
	/// </summary>
	public enum JSONType
	{
		JTString,
		JTInteger,
		JTFloat,
		JTBoolean,
		JTObject,
		JTArray,
		JTNull,
	}
}
