namespace VelteRo
{
	/// <summary>
	/// 引数も戻り値もない処理.
	/// </summary>
	public delegate void SimpleFunc();
}
