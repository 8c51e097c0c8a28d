using System.Collections;
using System.Collections.Generic;

namespace VelteRo.FileCache
{
	/// <summary>
	/// キャッシュファイルの検査方法
	/// </summary>
	public enum CheckSumMethod
	{
		/// <summary>32bit FNV-1 (Norterix.YT.Security.FNV1)</summary>
		FNV1,
	}

	/// <summary>
	/// ダウンロードキャッシュの入口
	/// </summary>
	public static class FileCache3
	{
		/// <summary>
		/// CDN のキャッシュ。ひとつの Workspace に処理をまかせる。
		/// </summary>
		public static class CDN
		{
			private static Workspace workspace_ = new Workspace(string.Empty);

			/// <summary>
			/// key ごとのキャッシュフォルダで作り直す(登録済みリスト、URL、同時数は初期化される)
			/// </summary>
			public static void Init(string key) {
				workspace_ = new Workspace(key);
			}

			/// <summary>同時ダウンロード数の上限(1 未満は 1)</summary>
			public static void SetDownloadLimit(int limit) {
				workspace_.SetDownloadLimit(limit);
			}

			/// <summary>ファイルのキャッシュ上のパス(Utils.File のルートからの相対)</summary>
			public static string CachePath(string path) {
				return workspace_.CachePath(path);
			}

			/// <summary>ダウンロード元の URL(リストのパスをそのまま後ろにつなぐ)</summary>
			public static void SetUrl(string url) {
				workspace_.SetUrl(url);
			}

			/// <summary>ダウンロードリストが登録済みか</summary>
			public static bool IsRegisteredDLs() {
				return workspace_.IsRegistered();
			}

			/// <summary>サーバーから届いたダウンロードリスト(zip かテキスト)を登録する</summary>
			public static void RegisterDLs(byte[] data) {
				workspace_.Register(data);
			}

			/// <summary>
			/// files を threadNum 本のスレッドで検査する(コルーチンで待つ)。
			/// 合わなかったファイルがダウンロード対象になる。
			/// </summary>
			public static IEnumerator VerifyAllAsync(List<string> files, CheckSumMethod method, int threadNum) {
				return workspace_.VerifyAll(files, method, threadNum);
			}

			/// <summary>直前の検査でダウンロード対象が残っているか</summary>
			public static bool HasNeedToDownload() {
				return workspace_.HasNeedToDownload();
			}

			/// <summary>ダウンロードの状態と進捗(0～1)</summary>
			public static Workspace.DownloadState GetDownloadState(out float rate) {
				return workspace_.GetDownloadState(out rate);
			}

			/// <summary>ダウンロード対象を取ってくる(コルーチンで待つ)</summary>
			public static IEnumerator StartDownload(CheckSumMethod method) {
				return workspace_.Download(method);
			}
		}
	}
} //namespace VelteRo.FileCache
