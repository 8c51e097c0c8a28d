/*
 * Keeps a list of resource files current in the CDN file cache, using a coroutine on a
 * MonoBehaviour. CheckFile sets status to CONNECTING. If a download is forced or no download list
 * is registered, it first fetches the server's list (MainNode); otherwise it goes straight to
 * verifying the files (FunctionTestNode). Verification checks checksums, downloads what is needed
 * and retries up to three times. It fetches the list again when the cache asks for it. Callers
 * poll status and progress. Init sets the cache's key, base URL and a download limit of 300.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;

namespace VelteRo
{
	using Thread = System.Threading.Thread;  

	public class FileDownloader : MonoBehaviour
	{
		public enum Status
		{
			FREE,
			CONNECTING,
			SUCCESSED,
			FAILED,
			STORAGE_ERROR,
		}
		
		private List<string> filelist_;
		
		/// <summary>
		/// FREE after Awake and CONNECTING during CheckFile; the coroutine ends at SUCCESSED,
		/// FAILED or STORAGE_ERROR.
		/// </summary>
		public Status status { get; private set; }

		/// <summary>
		/// Reset to 0 by CheckFile, updated every frame during a download from the cache's rate,
		/// and set to 1 on success.
		/// </summary>
		public float progress { get; private set; }

		private delegate void UpdateAction();
		/// <summary>
		/// Run every frame by Update. DownloadActionNode adds one delegate only for the length of a
		/// download.
		/// </summary>
		private List<UpdateAction> updateActions = new List<UpdateAction>();
		
		private void Awake() {
			this.status = Status.FREE;
			updateDLListActionResult = UpdateDLListActionResult.Error;
		}
		
		private void Update() {
			foreach(var action in updateActions) {
				action.Invoke();
			}
		}

		public static void Init() {
			VelteRo.FileCache.FileCache3.CDN.Init(ConstData.SecretKey);
			SetApiURL();
			VelteRo.FileCache.FileCache3.CDN.SetDownloadLimit(300);
		}

		public static string CachePath(string path) {
			return VelteRo.FileCache.FileCache3.CDN.CachePath(path);
		}

		public static void SetApiURL() {
			VelteRo.FileCache.FileCache3.CDN.SetUrl(ConstData.dlServer + "game_resources/");
		}

		public void ResetProgress() {
			this.progress = 0;
		}
		
		public IEnumerator CheckFile(List<string> filelist, bool forceDL = false)
		{
			this.status = Status.CONNECTING;
			this.filelist_ = filelist;
			this.ResetProgress();
			
			if(forceDL || !VelteRo.FileCache.FileCache3.CDN.IsRegisteredDLs()) {
				yield return MainNode();
			} else {
				yield return FunctionTestNode();
			}
		}
		
		#region MainNode
		private IEnumerator MainNode() {
			
			bool ok = false;
			// UpdateDLListNode calls the callback only on success, so ok stays false on failure.
			yield return UpdateDLListNode(() => { ok = true; });
			if(!ok) {
				this.status = Status.FAILED;
				yield break;
			}
			
			yield return FunctionTestNode();
		}
		
		private IEnumerator UpdateDLListNode(SimpleFunc OkFunc) {
			yield return UpdateDLListActionNode();
			
			if(updateDLListActionResult == UpdateDLListActionResult.Success) {
				OkFunc();
			}
		}
		
		enum UpdateDLListActionResult {
			Success,
			Error,
		}
		
		private UpdateDLListActionResult updateDLListActionResult;
		
		private IEnumerator UpdateDLListActionNode() {
			
			// Starts as Error, so three attempts that never reach the success branch end as a
			// failure.
			this.updateDLListActionResult = UpdateDLListActionResult.Error;
			float beginTime = Time.realtimeSinceStartup;
			
			byte[] localListFile = Utils.File.Load(ConstData.Md5ListPath);
			string url = string.Empty;
			
			// With a local list, its MD5 goes into fsign0; without one, the parameter is left
			// empty.
			if( null != localListFile ) {
				string sign = Utils.Md5.Compute(localListFile);
				url = ConstData.apiServer + "cgi-bin/file_loader.php?fnum=1&fname0=" + ConstData.CacheListPath + "&fsign0=" + sign;
			}
			else {
				url = ConstData.apiServer + "cgi-bin/file_loader.php?fnum=1&fname0=" + ConstData.CacheListPath + "&fsign0=";
			}
			
			// Up to three attempts, with a 0.5 s wait between attempts but none after the last.
			for(int loop=0; loop<3; ++loop) {
				Util.Tr("Connect : " + url);
				WWW www = new WWW(url);
				yield return www;
				
				if( !string.IsNullOrEmpty(www.error) ) {
					Debug.Log("server error.");
				}
				else {
					// The response is a 4-byte big-endian signed size followed by that many bytes
					// of list data. For example, 00 00 01 00 gives 256 and needs at least 260
					// bytes, and FF FF FF FE gives -2.
					byte[] resp = www.bytes;
					// 読み込み位置
					int p = 0;
					if(resp.Length < p + 4) {
						Debug.Log("buffer error 1.");
					}
					else {
						// ファイルサイズ
						int fsize = resp[p]<<24 | resp[p+1]<<16 | resp[p+2]<<8 | resp[p+3]<<0;
						p += 4;
						
						// A negative size passes this check and is handled by the branches below.
						if(p + fsize > resp.Length) {
							Debug.Log("buffer error 2.");
						}
						else {
							
							byte[] data = null;
							bool valid = true;
							// A positive size is copied out and saved as the local list. A failed
							// save is only logged, and the data is still registered.
							if(0 < fsize) {
								data = new byte[fsize];
								System.Array.Copy(resp, p, data, 0, fsize);
								p += fsize;
								
								if(!Utils.File.Save( ConstData.Md5ListPath, data, false )) {
									Debug.Log("FileUtils.Save error. Md5ListPath = " + ConstData.Md5ListPath);
								}
							} 
							else if(fsize == -2) {
								// A size of -2 reuses the local list bytes unchanged.
								data = localListFile;
							}
							else {
								// 何かしらのエラーが発生したのでリトライ
								Debug.Log("response error.");
								// A size of 0 or any negative other than -2 leaves valid false, so
								// the loop retries.
								valid = false;
							}
							
							if(valid) {
								VelteRo.FileCache.FileCache3.CDN.RegisterDLs(data);
								this.updateDLListActionResult = UpdateDLListActionResult.Success;
								break;
							}
						}
					}
				}
				
				if(loop + 1 < 3) {
					yield return new WaitForSeconds(0.5f);
				}
			}
		}
		
		private IEnumerator UpdateDLListErrorNode() {
			yield break;
		}
		
		#endregion
		
		#region FunctionTestNode
		private IEnumerator FunctionTestNode() {
			for(int loop=0; loop<3; ++loop) {
				// Every name gets a "./" prefix. The verify thread count is the file count capped
				// at 12, for example 5 files use 5 threads.
				List<string> fileList = new List<string>(filelist_.Count);
				foreach(var file in filelist_) {
					fileList.Add("./" + file);
				}

				int threadNum = 12;
				if(threadNum > filelist_.Count) {
					threadNum = filelist_.Count;
				}
				
				yield return VelteRo.FileCache.FileCache3.CDN.VerifyAllAsync(fileList, FileCache.CheckSumMethod.FNV1, threadNum);

				if(VelteRo.FileCache.FileCache3.CDN.HasNeedToDownload()) {
					// Success and storage errors end the coroutine. Network errors and
					// interruptions retry after 0.5 s. NeedUpdateDL fetches the list again and
					// then retries. Any other result fails.
					yield return DownloadActionNode();
					
					if(downloadActionResult == DownloadActionResult.Success) {
						this.status = Status.SUCCESSED;
						yield break;
					}
					else if(downloadActionResult == DownloadActionResult.NetworkError) {
						// Do nothing
					}
					else if(downloadActionResult == DownloadActionResult.StorageError) {
						this.status = Status.STORAGE_ERROR;
						yield break;
					}
					else if(downloadActionResult == DownloadActionResult.Interrupted) {
						// Do nothing
					}
					else if(downloadActionResult == DownloadActionResult.NeedUpdateDL ) {
						bool ok = false;
						yield return UpdateDLListNode(() => { ok = true; });
						if(!ok) {
							this.status = Status.FAILED;
							yield break;
						}
					}
					else {
						this.status = Status.FAILED;
						yield break;
					}
				}
				else {
					// Nothing needs downloading, so the files are already current.
					this.status = Status.SUCCESSED;
					yield break;
				}
				
				if(loop + 1 < 3) {
					yield return new WaitForSeconds(0.5f);
				}
			}
			
			// Reached only after three tries without success.
			this.status = Status.FAILED;
		}
		
		enum DownloadActionResult {
			Yet = -1,
			Success = 0,
			Error,
			NetworkError,
			StorageError,
			Interrupted,
			NeedUpdateDL,
		}
		
		DownloadActionResult downloadActionResult;
		
		private IEnumerator DownloadActionNode() {
			
			this.downloadActionResult = DownloadActionResult.Yet;
			float beginTime = Time.realtimeSinceStartup;
			
			VelteRo.FileCache.Workspace.DownloadState state;
			{
				float rate = 0.0f;
				// The delegate copies the cache's rate into progress once a frame while
				// StartDownload runs.
				var action = new UpdateAction(() => {
					VelteRo.FileCache.FileCache3.CDN.GetDownloadState(out rate);
					this.progress = rate;
				});
				updateActions.Add(action);
				yield return VelteRo.FileCache.FileCache3.CDN.StartDownload(VelteRo.FileCache.CheckSumMethod.FNV1);
				updateActions.Remove(action);
				// After the download finishes, the final state is read once and mapped onto
				// DownloadActionResult.
				state = VelteRo.FileCache.FileCache3.CDN.GetDownloadState(out rate);
			}
			
			if(state == VelteRo.FileCache.Workspace.DownloadState.Success) {
				this.progress = 1;
				this.downloadActionResult = DownloadActionResult.Success;
			}
			else if(state == VelteRo.FileCache.Workspace.DownloadState.NetworkError) {
				this.downloadActionResult = DownloadActionResult.NetworkError;
			}
			else if(state == VelteRo.FileCache.Workspace.DownloadState.StorageError) {
				this.downloadActionResult = DownloadActionResult.StorageError;
			}
			else if(state == VelteRo.FileCache.Workspace.DownloadState.Interrupted) {
				this.downloadActionResult = DownloadActionResult.Interrupted;
			}
			else if(state == VelteRo.FileCache.Workspace.DownloadState.NeedUpdateDLList) {
				this.downloadActionResult = DownloadActionResult.NeedUpdateDL;
			}
			else {
				this.downloadActionResult = DownloadActionResult.Error;
			}
			
			float endTime = Time.realtimeSinceStartup;
			float cost = endTime - beginTime;
			// Pads the step to at least 2 s; a download taking 0.5 s waits a further 1.5 s.
			if(cost < 2f) {
				yield return new WaitForSeconds(2f - cost);
			}
		}
		#endregion
	}

} //namespace VelteRo
