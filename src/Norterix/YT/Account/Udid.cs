/*
 * Keeps a small per-device record on Android and decides from it whether a takeover code should be
 * issued. Init reads the current API level through JNI and loads the record from UTF-8 JSON in a
 * file under Application.persistentDataPath. When no record can be loaded, it writes a fresh one.
 * The record lives in the static deviceConfigure_, so Init must run before the other calls, which
 * only read or update that state.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Norterix.YT.Account
{
	/// <summary>
	/// Udid クラス.
	/// </summary>
	public class Udid
	{
		private const int	AndroidOreoApiLevel	= 26;

		/// <summary>
		/// Stored record. JsonUtility maps its public fields to JSON keys, so a renamed field stays
		/// at its default when an older file is loaded.
		/// </summary>
		private class DeviceConfigure
		{
			public int		FirstApiLevel;
			public bool		HasTakeoverCode;

			public DeviceConfigure()
			{
			}

			public void		Copy( DeviceConfigure rhs )
			{
				FirstApiLevel   = rhs.FirstApiLevel;
				HasTakeoverCode = rhs.HasTakeoverCode;
			}
		}

		private static string			deviceConfigurePath_ = string.Empty;
		private static readonly string	DeviceConfigureFileName = "d.c";

		private static int				currentApiLevel_			= 0;
		private static DeviceConfigure	deviceConfigure_			= new DeviceConfigure();

		/// <summary>コンストラクタ.static メンバだけでクラスを構成しているのでプライベートにしてインスタンスを作らせない</summary>
		private Udid()
		{
		}

		///	<summary>
		/// 初期化
		///	</summary>
		///	<param name="item">Keychainの項目.Android では未使用</param>
		///	<param name="serviceName">Keychainのサービス名.Android では未使用</param>
		///	<param name="accessGroup">オーソライズされたアクセスグループ.Android では未使用</param>
		public static void		Init( string item, string serviceName, string accessGroup )
		{
			// The Keychain arguments are ignored and only the Android setup runs.
			InitAndroid();
		}

		///	<summary>
		/// 現在管理しているデータを無効します。
		///	</summary>
		public static void		Dispose()
		{
		}

		///	<summary>
		/// UDIDを取得する
		///	</summary>
		/// <returns>Android の場合は ANDROID_ID が返る</returns>
		public static string	GetUdid()
		{
			return GetAndroidUdid();
		}

		/// <summary>
		/// 端末の引き継ぎコードを発行すべきかどうか
		/// </summary>
		/// <returns>true なら発行が必要、false なら発行は不要</returns>
		public static bool		NeedToIssueTakeoverCode()
		{
			return NeedToIssueAndroidTakeoverCode();
		}

		/// <summary>
		/// 端末の引き継ぎコードを発行済みであることを記録する
		/// </summary>
		/// <returns>true 記録成功、false 記録失敗</returns>
		public static bool		IssuedTakeoverCode()
		{
			return IssuedAndroidTakeoverCode();
		}

		private static void		InitAndroid()
		{
			currentApiLevel_	= GetAndroidAPILevel();
			deviceConfigurePath_	= Application.persistentDataPath + "/" + DeviceConfigureFileName;
			// On a first run, or when the file cannot be read or parsed, the record restarts from
			// the current API level with no code issued and is written back. If that write fails,
			// the same reset happens again on the next launch.
			if( !LoadDeviceConfigure() ) {
				deviceConfigure_.FirstApiLevel = currentApiLevel_;
				deviceConfigure_.HasTakeoverCode = false;
				SaveDeviceConfigure();
			}
		}

		private static bool		LoadDeviceConfigure()
		{
			byte[]	ba = ReadFile( deviceConfigurePath_ );
			if( ba == null ) {
				return false;
			}
			string	json = Encoding.UTF8.GetString( ba );
			DeviceConfigure	newDeviceConfigure = null;
			try {
				newDeviceConfigure = JsonUtility.FromJson<DeviceConfigure>( json );
			}
			catch( Exception ) {
			}
			// Handles both a parse exception and a null result, and leaves the in-memory record
			// untouched in either case.
			if( newDeviceConfigure == null ) {
				return false;
			}
			deviceConfigure_.Copy( newDeviceConfigure );
			return true;
		}

		private static bool		SaveDeviceConfigure()
		{
			string	json = JsonUtility.ToJson( deviceConfigure_ );
			byte[]	ba = Encoding.UTF8.GetBytes( json );
			return WriteFile( deviceConfigurePath_, ba );
		}

		private static bool		NeedToIssueAndroidTakeoverCode()
		{
			// True only for a device first recorded below API 26 that now runs 26 or later and has
			// not issued a code yet. For example, first 25, current 28 and flag false gives true,
			// while first 26, or a flag already set, gives false.
			return deviceConfigure_.FirstApiLevel < AndroidOreoApiLevel && currentApiLevel_ >= AndroidOreoApiLevel && !deviceConfigure_.HasTakeoverCode;
		}

		private static bool		IssuedAndroidTakeoverCode()
		{
			// The flag is set in memory before saving, so a failed write still stops prompts for
			// this session but not after a restart.
			deviceConfigure_.HasTakeoverCode = true;
			return SaveDeviceConfigure();
		}

		private static string	GetAndroidUdid()
		{
			return GetAndroidID();
		}

		private static string	GetAndroidID()
		{
			// Reads Settings.Secure android_id through the ContentResolver of the current Unity
			// activity via JNI.
			AndroidJavaClass activityClass = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
			AndroidJavaObject activity = activityClass.GetStatic<AndroidJavaObject>( "currentActivity" );
			AndroidJavaObject cr = activity.Call<AndroidJavaObject>( "getContentResolver" );
			AndroidJavaClass settings_secure = new AndroidJavaClass( "android.provider.Settings$Secure" );
			return settings_secure.CallStatic<string>( "getString", cr, "android_id" );
		}

		private static int		GetAndroidAPILevel()
		{
			AndroidJavaClass version = new AndroidJavaClass( "android.os.Build$VERSION" );
			return version.GetStatic<int>( "SDK_INT" );
		}

		private static byte[]	ReadFile( string path )
		{
			byte[]	ba = null;
			try {
				FileInfo	info  = new System.IO.FileInfo( path );

				using( FileStream	fs = new FileStream( path, FileMode.Open, FileAccess.Read ) ) {
					byte[] buf = new byte[info.Length];
					int size = fs.Read( buf, 0, buf.Length );
					// The whole file is read in one call. A short read leaves ba null, and so does
					// any exception such as a missing file.
					if( size == buf.Length ) {
						ba = buf;
					}
				}
			}
			catch( Exception ) {
			}
			return ba;
		}

		private static bool		WriteFile( string path, byte[] data )
		{
			bool		result = false;
			try {
				// FileMode.Create replaces any existing file, and any exception leaves result
				// false.
				using( FileStream fs = new FileStream( path, FileMode.Create, FileAccess.Write ) ) {
					fs.Write( data, 0, data.Length );
					fs.Close();
					result = true;
				}
			}
			catch( Exception ) {
			}
			return result;
		}
	}
}
