/*
 * Holds a value with its source asset bundle; Release unloads the bundle and every asset loaded
 * from it.
 */
using UnityEngine;

namespace VelteRo
{
	// アセットバンドル付きのデータ
	public class AssetData<Type>
	{
		private AssetBundle asset_;

		// コンストラクタ
		public AssetData( AssetBundle asset, Type _data )
		{
			asset_ = asset;
			data   = _data;
		}

		// 値
		public Type data { get; private set; }

		// 解放
		public void Release()
		{
			asset_.Unload( true );
		}
	}
}
