using UnityEngine;
using System.Runtime.CompilerServices;

public class Native
{
	//--------------------------------------------------------------------------
	private const string TwitterAndroidPackage = "com.twitter.android";
	private const string TwitterIOSScheme = "twitter://";
	//--------------------------------------------------------------------------
	public Native ()
	{
	}
	//--------------------------------------------------------------------------
	public static bool IsInstalledApp (string _keyword)
	{
	#if UNITY_EDITOR
		return false;
	#elif UNITY_IOS
		return false;
	#elif UNITY_ANDROID
		AndroidJavaClass cls_plugin = new AndroidJavaClass("jp.co.norterix.ralverix.RalveRix");
		return cls_plugin.CallStatic<bool>("isInstalledApp", _keyword);
	#else
		return false;
	#endif

	}
	//--------------------------------------------------------------------------
	public static bool IsInstalledTwitterApp ()
	{
		return IsInstalledApp (TwitterAndroidPackage);
	}
}
