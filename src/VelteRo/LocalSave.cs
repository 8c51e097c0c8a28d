/*
 * Saves two small JSON files in the cache: one holds the chosen server and user id, the other the
 * sound volumes kept in UserData's config. Load must run before server and user_id are read.
 */
using jp_co_norterix_data;

namespace VelteRo {

public static class LocalSave {
	private static readonly string FILE_PATH = "local_save.dat";
	private static readonly string CONFIG_FILE_PATH = "game_config.dat";

	public static int server;
	public static int user_id;

	public static void Load() {
		byte[] data = Util.LoadCacheFile( FILE_PATH );
		if ( data == null ) {
			// With no saved file, both the server and the user id default to 1.
			server = 1;
			user_id = 1;
			return ;
		}

		JSON2Object json = JSON2Object.loadJSON2Object( Util.BytesToUTF8( data ) );
		server = json.getInt( "server" );
		user_id = json.getInt( "user_id" );
	}

	public static void Save() {
		JSON2Object json = new JSON2Object();
		json.putInt( "server", server );
		json.putInt( "user_id", user_id );
		Util.SaveCacheFile( FILE_PATH, Util.UTF8ToBytes( json.ToString() ), false, true );
	}

	public static void LoadConfig() {
		byte[] data = Util.LoadCacheFile( CONFIG_FILE_PATH );
		// With no config file, UserData's current volume settings stay as they are.
		if ( data == null ) {
			return ;
		}

		JSON2Object json = JSON2Object.loadJSON2Object( Util.BytesToUTF8( data ) );
		UserData.Config c = UserData.Get().config;

		int ver = json.getInt ("version");
		// Volumes are applied only when the stored version is positive, and SaveConfig always
		// writes 1.
		if ( 0 < ver ) {
			c.bgm_volume_scale = json.getInt ("bgm_vol");
			c.voice_volume_scale = json.getInt ("voice_vol");
			c.se_volume_scale = json.getInt ("se_vol");
		}
	}

	public static void SaveConfig() {
		JSON2Object json = new JSON2Object();
		UserData.Config c = UserData.Get().config;

		json.putInt( "version", 1 );
		json.putInt( "bgm_vol", c.bgm_volume_scale );
		json.putInt( "voice_vol", c.voice_volume_scale );
		json.putInt( "se_vol", c.se_volume_scale );

		Util.SaveCacheFile( CONFIG_FILE_PATH, Util.UTF8ToBytes( json.ToString() ), false, true );
	}
}
}
