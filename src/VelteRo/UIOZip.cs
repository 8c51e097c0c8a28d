/*
 * Caches unzipped UI archives by name and turns their image entries into textures.
 * UIOZipDataHolder keeps a single static instance that CreateInstance sets and Release clears.
 * While it is null, Get returns null and every static Create or Release helper returns null or
 * does nothing. Each Create helper passes a fixed archive name and a texture-name pattern to
 * GetArchive, which reads a cache file, or to GetArchiveRes, which reads a Resources TextAsset.
 * The first successful load is stored in the dictionary and returned on later calls until
 * ReleaseArchive removes it. UIOZipArchive holds the unzipped entries, decodes matching ones into
 * textures and removes those entries from its map.
 */
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo {
	// 1つのZipから1つのUIデータを扱う
	// Archiveの ZipFileの解凍とUnityEngine.Textureの管理を行う
	public class UIOZipDataHolder {
		/// <summary>
		/// The shared instance. It is null until CreateInstance runs and again after Release.
		/// </summary>
		private static UIOZipDataHolder instance_ = null;

		// キャッシュされたUIOZipArchive
		private Dictionary<string, UIOZipArchive> zipArchives = new Dictionary<string, UIOZipArchive>();

		public UIOZipDataHolder() {}

		//------------------------------------------------

		public static UIOZipDataHolder Get() {
			return instance_;
		}

		public static void CreateInstance() {
			// Any earlier instance is replaced as it is. Release is the method that frees
			// archives.
			instance_ = new UIOZipDataHolder ();
		}

		public static void Release() {
			if (instance_ != null) {
				// Releases each cached archive's entries and textures before dropping the
				// instance.
				foreach (var i in instance_.zipArchives) {
					i.Value.Release ();
				}
				
				instance_ = null;
			}
		}

		//------------------------------------------------

		// ファイル名でアーカイブを取得する。
		// ファイルから読み込んだアーカイブは最初に読み込んだものを返し続ける。
		private UIOZipArchive GetArchive( string filename, string[] texture_names ) {
			// すでにアーカイブにキャッシュされていれば新たに読み込まない
			if( zipArchives.ContainsKey( filename ) ) {
				// The cache is keyed by file name only. A later call with a different texture
				// pattern still gets the archive built by the first call.
				return zipArchives[ filename ];
			}

			// 存在しないので読み込む
			Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
			byte[] bin = Util.LoadCacheFile( filename );
			// A missing file is logged and returns null without caching anything, so the next call
			// tries to load it again.
			if( null == bin ) {
				Util.Tr( "File Not Found : " + filename );
				return null;
			}
			// A failed unzip also returns null without caching anything.
			if( false == Utils.Zip.Load( data, bin, Encoding.UTF8 ) ) {
				return null;
			}

			// ZipArchiveの生成
			UIOZipArchive archive = new UIOZipArchive( filename, data, texture_names );
			// The archive is cached only after a successful unzip and texture build.
			zipArchives.Add( filename, archive );

			return archive;
		}

		/// <summary>
		/// Same flow as above, but uses the pattern constructor, which counts textures from index
		/// 0.
		/// </summary>
		private UIOZipArchive GetArchive( string filename, string texture_name ) {
			// すでにアーカイブにキャッシュされていれば新たに読み込まない
			if( zipArchives.ContainsKey( filename ) ) {
				return zipArchives[ filename ];
			}

			// 存在しないので読み込む
			Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
			byte[] bin = Util.LoadCacheFile( filename );
			if( null == bin ) {
				Util.Tr( "File Not Found : " + filename );
				return null;
			}
			if( false == Utils.Zip.Load( data, bin, Encoding.UTF8 ) ) {
				return null;
			}

			// ZipArchiveの生成
			UIOZipArchive archive = new UIOZipArchive( filename, data, texture_name );
			zipArchives.Add( filename, archive );

			return archive;
		}

		/// <summary>
		/// Same caching as GetArchive, but the bytes come from a Resources TextAsset and the cache
		/// key is the resource path.
		/// </summary>
		private UIOZipArchive GetArchiveRes( string resource_path, string texture_name ) {
			// すでにアーカイブにキャッシュされていれば新たに読み込まない
			if( zipArchives.ContainsKey( resource_path ) ) {
				return zipArchives[ resource_path ];
			}

			// 存在しないので読み込む
			Dictionary<string, byte[]> data = new Dictionary<string, byte[]>();
			TextAsset resource = Resources.Load<TextAsset>( resource_path );
			// A missing resource is logged and nothing is cached.
			if( null == resource ) {
				Util.Tr( "resource Not Found : " + resource_path );
				return null;
			}
			if( false == Utils.Zip.Load( data, resource.bytes, Encoding.UTF8 ) ) {
				return null;
			}

			// ZipArchiveの生成
			UIOZipArchive archive = new UIOZipArchive( resource_path, data, texture_name );
			zipArchives.Add( resource_path, archive );

			return archive;
		}

		public void ReleaseArchive( string filename ) {
			if( zipArchives.ContainsKey( filename ) ) {
				// The archive is released before its key is removed, so its textures are freed
				// even though the map no longer holds it.
				zipArchives[ filename ].Release();
				zipArchives.Remove( filename );
			}
		}

		public void ReleaseArchive( ref UIOZipArchive archive ) {
			if( null == archive ) {
				return;
			}

			// Releases by the archive's stored filename, which is the resource path for archives
			// from GetArchiveRes. The caller's variable is then set to null.
			ReleaseArchive( archive.filename );
			archive = null;
		}

		// 矢印用のアーカイブデータ展開
		public static UIOZipArchive CreateArrow() {
			// Every static Create and Release helper below starts with this check and returns null
			// or does nothing without an instance.
			if( null == instance_ ) {
				return null;
			}

			// The {0} in each pattern is filled with 0, 1, 2 and so on by UIOZipArchive until an
			// index is missing.
			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Arrow ), "arrow_{0}.tga" );
		}

		// 矢印用の展開したアーカイブデータ解放
		public static void ReleaseArrow() {
			if( null == instance_ ) {
				return;
			}

			instance_.ReleaseArchive( FileName.UIOZip( FileName.UIO_Arrow ) );
		}

		// カード成長展開アーカイブデータ
		public static UIOZipArchive CreateCardGrow() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_CardGrow ), "runwayroad_{0}.tga" );
		}

		// CharaList展開アーカイブデータ
		public static UIOZipArchive CreateCharaList() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_ChararterList ), "chararterlist_{0}.tga" );
		}

		// Chara Profile展開用アーカイブデータ
		public static UIOZipArchive CreateCharaDetail() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_CharaProfile ), "chara_prof_{0}.tga" );
		}

		// cooking展開アーカイブデータ
		public static UIOZipArchive CreateCooking() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Cooking ), "cooking_{0}.tga" );
		}

		// ステージ選択展開アーカイブデータ
		public static UIOZipArchive CreateDanceStart() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_DanceStart ), "dance_start_{0}.tga" );
		}

		// Dance中UI展開アーカイブデータ
		public static UIOZipArchive CreateDanceUI() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_DanceUI ), "dance_{0}.tga" );
		}

		// パフォーマンス展開アーカイブデータ
		public static UIOZipArchive CreatePerformance() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Performance ), "performance_{0}.tga" );
		}

		// ガチャ表示用アーカイブ作成
		public static UIOZipArchive CreateGacha() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Gacha ), "gacha_{0}.tga" );
		}

		// イベント表示用アーカイブ作成
		public static UIOZipArchive CreateEvent() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Event ), "gacha_{0}.tga" );
		}

		// イベント表示用アーカイブ解放
		public static void ReleaseEvent() {
			if( null == instance_ ) {
				return;
			}

			instance_.ReleaseArchive( FileName.UIOZip( FileName.UIO_Event ) );
		}

		// 衣装展開アーカイブデータ
		public static UIOZipArchive CreateFashion() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Fashion ), "fashion_{0}.tga" );
		}

		// フレンド要請展開アーカイブデータ
		public static UIOZipArchive CreateFriend() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Friend ), "friend_{0}.tga" );
		}

		// レベルアップ展開アーカイブデータ
		public static UIOZipArchive CreateLevelup() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Levelup ), "dialog_{0}.tga" );
		}

		// ログイン展開アーカイブデータ
		public static UIOZipArchive CreateLoginBonus() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_LoginBonus ), "login bonus_{0}.tga" );
		}

		// makefood_interior展開アーカイブデータ
		public static UIOZipArchive CreateMakefoodInterior() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_MakefoodInterior ), "makefood_interior_{0}.tga" );
		}

		// メニュー展開アーカイブデータ
		public static UIOZipArchive CreateMenu() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Menu ), "menu_{0}.tga" );
		}

		// ミッション展開アーカイブデータ
		public static UIOZipArchive CreateMission() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Mission ), "mission_{0}.tga" );
		}

		// Mission展開アーカイブ解放
		public static void RelaseMission() {
			if( null == instance_ ) {
				return;
			}

			instance_.ReleaseArchive( FileName.UIOZip( FileName.UIO_Mission ) );
		}

		// メッセージ展開アーカイブデータ
		public static UIOZipArchive CreateMessage() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Message ), "message_{0}.tga" );
		}

		// Message展開用の展開したアーカイブデータ解放
		public static void ReleaseMessage() {
			if( null == instance_ ) {
				return;
			}

			instance_.ReleaseArchive( FileName.UIOZip( FileName.UIO_Message ) );
		}

		// 注文展開アーカイブデータ
		public static UIOZipArchive CreateOrder() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Order ), "order_{0}.tga" );
		}

		// パーティ詳細展開アーカイブデータ
		public static UIOZipArchive CreateCardDetail() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Party ), "party_{0}.tga" );
		}

		// プレイヤー情報展開アーカイブデータ
		public static UIOZipArchive CreateProfile() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Profile ), "profile_{0}.tga" );
		}

		// スクリプト展開アーカイブデータ
		public static UIOZipArchive CreateScript() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Script ), "script_{0}.tga" );
		}

		// ショップ展開アーカイブデータ
		public static UIOZipArchive CreateShop() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Shop ), "giftbox_{0}.tga" );
		}

		// 倉庫展開アーカイブデータ
		public static UIOZipArchive CreateStorage() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Storage ), "storehouse_{0}.tga" );
		}

		// ストーリーメニュー展開アーカイブデータ
		public static UIOZipArchive CreateStoryMenu() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Story ), "story_{0}.tga" );
		}

		// ストーリー用の展開したアーカイブデータ解放
		public static void ReelaseStoryMenu() {
			if( null == instance_ ) {
				return;
			}

			instance_.ReleaseArchive( FileName.UIOZip( FileName.UIO_Story ) );
		}

		// TopMenu展開アーカイブデータ
		public static UIOZipArchive CreateTopUI() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_TopUI ), "versatile_{0}.tga" );
		}

		// ギフトUI展開アーカイブデータ
		public static UIOZipArchive CreateGiftUI() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchive( FileName.UIOZip( FileName.UIO_Gift ), "giftbox_{0}.tga" );
		}

		// ダイアログ展開アーカイブデータ
		public static UIOZipArchive CreateDialog() {
			if( null == instance_ ) {
				return null;
			}

			// Resource-backed archives are cached under paths such as "UIO/dialog". Releasing one
			// needs that same path as the key.
			return instance_.GetArchiveRes( "UIO/dialog", "dialog_{0}.tga" );
		}

		// Loadingの予備データ(展開済みのUIOSceneデータ)から生成する
		public static UIOZipArchive CreateLoading() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchiveRes( "UIO/loading", "loading_{0}.tga" );
		}

		// MaintenanceのUIOSceneデータから生成する
		public static UIOZipArchive CreateMaintenance() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchiveRes( "UIO/maintenance", "dialog_{0}.tga" );
		}

		// NoticeのUIOSceneデータから生成する
		public static UIOZipArchive CreateNotice() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchiveRes( "UIO/notice", "notice_{0}.tga" );
		}

		// ロゴUI展開アーカイブデータ
		public static UIOZipArchive CreateTitle() {
			if( null == instance_ ) {
				return null;
			}

			return instance_.GetArchiveRes( "UIO/title", "title_{0}.tga" );
		}

		// ロゴUI展開したアーカイブデータ解放
		public static void ReleaseTitle() {
			if( null == instance_ ) {
				return;
			}

			// This literal must match the path used in CreateTitle for the cache lookup to find
			// the archive.
			instance_.ReleaseArchive( "UIO/title" );
		}
	}

	// 1つのZipデータを管理する
	public class UIOZipArchive {
		/// <summary>
		/// The key the holder cached this archive under. ReleaseArchive with a ref argument uses it
		/// to find the entry.
		/// </summary>
		public string filename;

		// UIOZipにある1つのアーカイブを取得する。
		public Dictionary< string, byte[] > archive;

		// アーカイブ内のTextureを管理(Chunkの中にあるTexture名と合致する物は自動で張り付ける)
		public Texture[] textures;

		public UIOZipArchive( string _filename, Dictionary< string, byte[]> data, string[] texture_names ) {
			filename = _filename;
			archive = data;

			// Null or empty names leave textures null, not an empty array.
			if( null == texture_names || 0 == texture_names.Length ) {
				// Textureを使用しないのであればそのまま帰る
				return;
			}

			// Textureの生成
			textures = new Texture[ texture_names.Length ];
			for (int i = 0; i < texture_names.Length; i++) {
				if( archive.ContainsKey( texture_names[ i ] ) ) {
					// A name with no entry leaves a null slot, so indexes stay aligned with
					// texture_names.
					textures[ i ] = Util.CreateTexture2D( archive [texture_names [i]], FilterMode.Bilinear );
					// Removing the entry after decoding drops the raw image bytes from the map, so
					// only non-texture entries remain.
					archive.Remove( texture_names[ i ] );// 2重張りを防ぐ
				}
			}
		}

		// Textureの数が定かではない場合に{0}を利用した数打ち切りで終了するやり方をとる
		public UIOZipArchive( string _filename, Dictionary< string, byte[]> data, string texture_name ) {
			filename = _filename;
			archive = data;

			int arrayMax = 0;
			// Counts consecutive names from 0. With menu_0.tga, menu_1.tga and menu_3.tga present,
			// counting stops at 2, so menu_3.tga is neither decoded nor removed.
			while( true ) {
				string name = string.Format( texture_name, arrayMax );
				if( !archive.ContainsKey( name ) ) {
					break;
				}
				arrayMax++;
			}

			// Textureの生成
			textures = new Texture[ arrayMax ];
			// Each index below the count was just found, so every slot gets a texture.
			for (int i = 0; i < arrayMax; i++) {
				string name = string.Format( texture_name, i );
				if( archive.ContainsKey( name ) ) {
					textures[ i ] = Util.CreateTexture2D( archive [name], FilterMode.Bilinear );
					archive.Remove( name );// 2重張りを防ぐ
				}
			}
		}

		public void Release () {
			// Clears the entries, frees the textures through UIHelper.ReleaseTextures and sets
			// textures to null.
			archive.Clear ();

			UIHelper.ReleaseTextures( textures );
			textures = null;
		}
	}
}
