/*
 * Keeps a download cache for one key. Register parses a list of path, size and FNV-1 hash.
 * VerifyAll checks the cached files against that list on worker tasks and collects the failures in
 * needs_. Download fetches those files with WWW, checks each one and writes it under root_.
 * Register also bumps generation_, so a Download still running stops as Interrupted on its next
 * frame. Callers poll the results: needs_ through HasNeedToDownload, and state_ and rate_ through
 * GetDownloadState.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace VelteRo.FileCache
{
	/// <summary>
	/// ひとつのキャッシュフォルダ: ダウンロードリスト、検査の結果、ダウンロードの状態。
	/// リストは 1 行 1 ファイルの UTF-8 テキスト「パス TAB サイズ TAB FNV1(16進)」で、zip に入っていてもよい。
	/// </summary>
	public class Workspace
	{
		public enum DownloadState
		{
			/// <summary>成功(実行中はまだ失敗していない)</summary>
			Success,
			/// <summary>通信エラー</summary>
			NetworkError,
			/// <summary>保存できなかった</summary>
			StorageError,
			/// <summary>実行中にリストが登録し直された</summary>
			Interrupted,
			/// <summary>リストにないファイルがある、または届いたファイルがリストと合わない</summary>
			NeedUpdateDLList,
		}

		private class Entry
		{
			public string path;
			public int size;
			public uint hash;
		}

		private readonly string root_;
		private string url_ = string.Empty;
		private int limit_ = 4;
		private Dictionary<string, Entry> entries_ = new Dictionary<string, Entry>();
		private bool registered_;
		/// <summary>
		/// Bumped by every Register; Download keeps the value it started with and compares it each
		/// frame.
		/// </summary>
		private int generation_;
		private List<string> needs_ = new List<string>();
		private DownloadState state_ = DownloadState.Success;
		private float rate_;

		public Workspace(string key) {
			// A null key counts as empty; the folder name is the key's FNV-1 hash in eight
			// lowercase hex digits, so each key gets its own folder.
			uint id = Norterix.YT.Security.FNV1.Compute(Encoding.UTF8.GetBytes(key ?? string.Empty));
			root_ = "cdn/" + id.ToString("x8") + "/";
		}

		public void SetDownloadLimit(int limit) {
			limit_ = limit < 1 ? 1 : limit;
		}

		public void SetUrl(string url) {
			url_ = url ?? string.Empty;
		}

		public string CachePath(string path) {
			return root_ + Normalize(path);
		}

		public bool IsRegistered() {
			return registered_;
		}

		public bool HasNeedToDownload() {
			return needs_.Count > 0;
		}

		public DownloadState GetDownloadState(out float rate) {
			rate = rate_;
			return state_;
		}

		/// <summary>
		/// リストを読み込む。先頭が zip の署名なら中の全エントリを、そうでなければそのままテキストとして読む。
		/// 形の合わない行は飛ばす。
		/// </summary>
		public void Register(byte[] data) {
			// The reset comes before the null check, so null data leaves the workspace empty and
			// unregistered.
			generation_++;
			entries_ = new Dictionary<string, Entry>();
			needs_ = new List<string>();
			registered_ = false;
			if(data == null) {
				return;
			}

			StringBuilder text = new StringBuilder();
			// "PK" followed by bytes 3 and 4 is the zip local file header; each entry gets a
			// trailing newline so its last line cannot join the next entry's first.
			if(data.Length >= 4 && data[0] == 'P' && data[1] == 'K' && data[2] == 3 && data[3] == 4) {
				Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();
				if(!Utils.Zip.Load(files, data, Encoding.UTF8)) {
					Debug.Log("FileCache: broken list zip.");
					return;
				}
				foreach(byte[] file in files.Values) {
					text.Append(Encoding.UTF8.GetString(file)).Append('\n');
				}
			} else {
				text.Append(Encoding.UTF8.GetString(data));
			}

			foreach(string raw in text.ToString().Split('\n')) {
				string[] f = raw.Trim('\r', '\uFEFF').Split('\t');
				int size;
				uint hash;
				// NumberStyles.None accepts digits only, so a sign or spaces in the size skip the
				// line; the hash is bare hex. "img/a.png\t1024\t1a2b3c4d" gives size 1024, hash
				// 0x1A2B3C4D.
				if(f.Length != 3 || f[0].Length == 0
					|| !int.TryParse(f[1], NumberStyles.None, CultureInfo.InvariantCulture, out size)
					|| !uint.TryParse(f[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out hash)) {
					continue;
				}
				Entry e = new Entry { path = Normalize(f[0]), size = size, hash = hash };
				entries_[e.path] = e;
			}
			registered_ = true;
		}

		/// <summary>
		/// files を threadNum 本のタスクで検査し、合わなかったもの(リストにないものも)をダウンロード対象にする。
		/// </summary>
		public IEnumerator VerifyAll(List<string> files, CheckSumMethod method, int threadNum) {
			string[] names = new string[files.Count];
			for(int i = 0; i < names.Length; ++i) {
				names[i] = Normalize(files[i]);
			}
			Dictionary<string, Entry> entries = entries_;
			bool[] ok = new bool[names.Length];
			// Starting at -1 makes the first Increment return 0; each index goes to exactly one
			// task, so every slot of ok is written once without a lock.
			int next = -1;

			Task[] workers = new Task[threadNum < 1 ? 1 : threadNum];
			for(int i = 0; i < workers.Length; ++i) {
				workers[i] = Task.Run(() => {
					int n;
					while((n = Interlocked.Increment(ref next)) < names.Length) {
						Entry e;
						// A name missing from the list, a missing file (null data) or a size or
						// hash mismatch all leave the slot false.
						ok[n] = entries.TryGetValue(names[n], out e) && IsValid(Utils.File.Load(CachePath(e.path)), e);
					}
				});
			}
			Task all = Task.WhenAll(workers);
			while(!all.IsCompleted) {
				yield return null;
			}

			needs_ = new List<string>();
			for(int i = 0; i < names.Length; ++i) {
				if(!ok[i] && !needs_.Contains(names[i])) {
					needs_.Add(names[i]);
				}
			}
		}

		/// <summary>
		/// ダウンロード対象を limit_ 本まで同時に取り、検査して保存する。
		/// 最初のエラーで新しい取得をやめ、取得中のものを待って終わる。
		/// </summary>
		public IEnumerator Download(CheckSumMethod method) {
			int generation = generation_;
			state_ = DownloadState.Success;
			rate_ = 0;

			List<Entry> queue = new List<Entry>();
			long total = 0;
			foreach(string name in needs_) {
				Entry e;
				// Checked for every name before any request starts, so an unknown path fails the
				// run with nothing downloaded.
				if(!entries_.TryGetValue(name, out e)) {
					state_ = DownloadState.NeedUpdateDLList;
					yield break;
				}
				queue.Add(e);
				total += e.size;
			}

			long done = 0;
			int next = 0;
			List<KeyValuePair<Entry, WWW>> running = new List<KeyValuePair<Entry, WWW>>();
			while(true) {
				// After the first failure state_ is no longer Success, so no new request starts;
				// the loop only drains running requests and breaks once none remain.
				while(state_ == DownloadState.Success && next < queue.Count && running.Count < limit_) {
					running.Add(new KeyValuePair<Entry, WWW>(queue[next], new WWW(url_ + queue[next].path)));
					++next;
				}
				if(running.Count == 0) {
					break;
				}
				yield return null;

				if(generation != generation_) {
					state_ = DownloadState.Interrupted;
					yield break;
				}
				// Walking backwards lets RemoveAt drop a finished request without skipping the
				// next one.
				for(int i = running.Count - 1; i >= 0; --i) {
					if(!running[i].Value.isDone) {
						continue;
					}
					DownloadState result = Save(running[i].Key, running[i].Value);
					if(result == DownloadState.Success) {
						done += running[i].Key.size;
						needs_.Remove(running[i].Key.path);
					} else if(state_ == DownloadState.Success) {
						state_ = result;
					}
					running.RemoveAt(i);
				}
				// Progress is counted in list sizes: with files of 300 and 700 bytes, saving the
				// first gives 0.3.
				rate_ = total > 0 ? (float)((double)done / total) : 0;
			}
			if(state_ == DownloadState.Success) {
				rate_ = 1;
			}
		}

		private DownloadState Save(Entry e, WWW www) {
			if(!string.IsNullOrEmpty(www.error)) {
				Debug.Log("FileCache: " + www.url + " : " + www.error);
				return DownloadState.NetworkError;
			}
			if(!IsValid(www.bytes, e)) {
				Debug.Log("FileCache: " + e.path + " does not match the list.");
				return DownloadState.NeedUpdateDLList;
			}
			// 届いたままのバイト列を保存する(復号は Util.LoadCacheFile)
			if(!Utils.File.Save(CachePath(e.path), www.bytes, true)) {
				return DownloadState.StorageError;
			}
			return DownloadState.Success;
		}

		private static bool IsValid(byte[] data, Entry e) {
			return data != null && data.Length == e.size && Norterix.YT.Security.FNV1.Compute(data) == e.hash;
		}

		/// <summary>「./」や先頭の「/」を取り、区切りを「/」にそろえる</summary>
		private static string Normalize(string path) {
			// Backslashes become slashes, then leading "./" and leading slashes are removed:
			// "./img\a.png" becomes "img/a.png".
			string p = (path ?? string.Empty).Replace('\\', '/');
			while(p.StartsWith("./", System.StringComparison.Ordinal)) {
				p = p.Substring(2);
			}
			return p.TrimStart('/');
		}
	}
} //namespace VelteRo.FileCache
