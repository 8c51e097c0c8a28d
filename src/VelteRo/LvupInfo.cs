/*
 * Holds the level before and after an upgrade; LvUp raises only the after level, by one each call.
 */
namespace VelteRo {
public class LvupInfo{
	/// <summary>
	/// イベントポイント施設用アップ情報
	/// </summary>
	public LvupInfo(int _beforeLv, int _afterLv)
	{
		beforeLv	= _beforeLv;
		afterLv	= _afterLv;
	}

	public int beforeLv { get; private set; }
	public int afterLv { get; private set; }

	public void LvUp(){
		this.afterLv++;
	}
}
}
