/*
 * Pairs a value with a public use count, starting at one.
 */
namespace VelteRo
{
	// 使用数付きのデータ
	public class CountData<Type>
	{
		public int count;

		// コンストラクタ
		public CountData( Type _data, int _count = 1 )
		{
			data  = _data;
			count = _count;
		}

		// 値
		public Type data { get; private set; }
	}
}
