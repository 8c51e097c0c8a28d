/*
 * Holds app-wide constants: build mode, server addresses, character motion and face names,
 * colours, tags, layer names, height offsets, small id groups and the jewel key builder. The
 * server addresses are filled in at runtime in two steps. SetServer picks the web and resource
 * hosts, then SetServerVersion adds the version to form apiServer and dlServer, so it must run
 * after SetServer. Apart from SvrVersion and those address properties, every value is read-only.
 */
using UnityEngine;

namespace VelteRo {
	public static class ConstData {
		public enum APP_MODE {
			RELEASE = 0,
			TEST = 1,
			DEVELOP = 2,
		}

		public static readonly APP_MODE appMode = APP_MODE.RELEASE;

		public static readonly int AppVersion = 18030801;
		public static readonly string SecretKey = "YOUR_SECRET_KEY";
		public static readonly string Md5ListPath = "YOUR_MD5_LIST_PATH";

		public static readonly string BOM = System.Text.Encoding.UTF8.GetString(new byte[] { 0xef, 0xbb, 0xbf });
		public static readonly string REPLACE_OLD = "|";
		public static readonly string REPLACE_NEW = "\n";

		/// <summary>
		/// A mutable default that stays "100" until SetServerVersion overwrites it.
		/// </summary>
		public static string SvrVersion = "100";
		public static readonly int MAX_CLIENT = 20;
		public static string webServer { private set; get; }
		public static string webServerRes { private set; get; }
		public static string apiServer { private set; get; }
		public static string dlServer { private set; get; }
		public static string CacheListPath { get { return "dllist/dllist.zip"; } }

		public static void SetServer(int index) {
			// The setting VELTERO_SERVER (e.g. "http://127.0.0.1:8080/") points both hosts at another server.
			string server = System.Environment.GetEnvironmentVariable("VELTERO_SERVER");
			webServer = string.IsNullOrEmpty(server) ? "https://app.game-server.example/" : server;
			webServerRes = string.IsNullOrEmpty(server) ? "https://res.game-server.example/" : server;
			Util.Tr("web : " + webServer);
			Util.Tr("res : " + webServerRes);
		}

		public static void SetServerVersion(string version) {
			SvrVersion = version;
			// Example: with webServer W and version "100", apiServer becomes W followed by "100/".
			// The trailing slash on each host keeps the path segments apart. If SetServer has not
			// run yet, webServer is null, which string.Format renders as empty, so the result is
			// just "100/".
			apiServer = string.Format("{0}{1}/", webServer, SvrVersion);
			dlServer = string.Format("{0}{1}/", webServerRes, SvrVersion);
			Util.Tr("api : " + apiServer);
			Util.Tr("dl  : " + dlServer);
		}

		/// <summary>
		/// Case-sensitive strings. "EatSit", "VR_SitSt2", "VR_SitLoop2" and "OrderWaitDance" also
		/// appear with the same text among the face constants below.
		/// </summary>
		public static readonly string CHARA_MTN_STAND = "Stand";
		public static readonly string CHARA_MTN_STAND_REAR = "StandRear";
		public static readonly string CHARA_MTN_STAND_FRONT = "StandFront";
		public static readonly string CHARA_MTN_WALK = "Walk";
		public static readonly string CHARA_MTN_RUN = "Run";
		public static readonly string CHARA_MTN_SKIP = "Skip";
		public static readonly string CHARA_MTN_SEARCH = "Search";
		public static readonly string CHARA_MTN_SIT_ST = "SitSt";
		public static readonly string CHARA_MTN_SIT_LOOP = "SitLoop";
		public static readonly string CHARA_MTN_SIT_ED = "SitEd";
		public static readonly string CHARA_MTN_EAT_SIT = "EatSit";
		public static readonly string CHARA_MTN_JOY = "Joy";
		public static readonly string CHARA_MTN_STAND_LIVE1 = "StandLive1";
		public static readonly string CHARA_MTN_STAND_LIVE2 = "StandLive2";
		public static readonly string CHARA_MTN_STAND_LIVE3 = "StandLive3";
		public static readonly string CHARA_MTN_DARTS = "Darts";
		public static readonly string CHARA_MTN_BILLIARD = "Billiard";
		public static readonly string CHARA_MTN_VR_SIT_ST = "VR_SitSt";
		public static readonly string CHARA_MTN_VR_SIT_LOOP = "VR_SitLoop";
		public static readonly string CHARA_MTN_VR_SIT_ED = "VR_SitEd";
		public static readonly string CHARA_MTN_VR_SIT_ST2 = "VR_SitSt2";
		public static readonly string CHARA_MTN_VR_SIT_LOOP2 = "VR_SitLoop2";
		public static readonly string CHARA_MTN_VR_SIT_ED2 = "VR_SitEd2";
		public static readonly string CHARA_MTN_WAVE_HAND = "WaveHand";
		public static readonly string CHARA_MTN_AUDIENCE = "Audience";
        public static readonly string CHARA_MTN_COOKING1 = "Cooking1";
        public static readonly string CHARA_MTN_COOKING2 = "Cooking2";
        public static readonly string CHARA_MTN_COOKING3 = "Cooking3";
        public static readonly string CHARA_MTN_ORDER_WAIT_DANCE = "OrderWaitDance";

		public static readonly string CHARA_FACE_MTN_NORMAL = "Normal";
		public static readonly string CHARA_FACE_MTN_SURPRISED = "Surprised";
		public static readonly string CHARA_FACE_MTN_SMILE = "Smile";
		public static readonly string CHARA_FACE_MTN_SHY = "Shy";
		public static readonly string CHARA_FACE_MTN_ANGRY = "Angry";
		public static readonly string CHARA_FACE_MTN_EAT_SIT = "EatSit";
		public static readonly string CHARA_FACE_MTN_VR_SIT_ST2 = "VR_SitSt2";
		public static readonly string CHARA_FACE_MTN_VR_SIT_LOOP2 = "VR_SitLoop2";
        public static readonly string CHARA_FACE_MTN_ORDER_WAIT_DANCE = "OrderWaitDance";


		/// <summary>
		/// Each component is a value from 0 to 255. COLOR_BLACK is a dark grey (50, 50, 50), and
		/// COLOR_RED also has 50 in green and blue.
		/// </summary>
		public static readonly Color COLOR_BLACK = Util.GetColor(50, 50, 50, 255);
		public static readonly Color COLOR_WHITE = Util.GetColor(255, 255, 255, 255);
		public static readonly Color COLOR_RED = Util.GetColor(255, 50, 50, 255);
		public static readonly Color COLOR_PINK = Util.GetColor(255, 131, 167, 255);
		public static readonly Color COLOR_PINK_LIGHT = Util.GetColor(255, 181, 204, 255);
        


		/// <summary>
		/// These are const rather than readonly, so they can be used as switch case labels.
		/// "Untagged" is Unity's built-in default tag.
		/// </summary>
		public const string TAG_NONE = "Untagged";
		public const string TAG_CHARA = "Chara";
		public const string TAG_OBJECT = "Object";
		public const string TAG_KITCHEN = "Kitchen";
		public const string TAG_STAGE = "Stage";
		public const string TAG_CLIENT = "Client";
		public const string TAG_EVENT_CLIENT = "EventClient";

		/// <summary>
		/// "Default" and "UI" match Unity's built-in layer names.
		/// </summary>
		public static readonly string defaultLayerName = "Default";
		public static readonly string WorldEffectLayerName = "WorldEffect";
		public static readonly string WallColliderLayerName = "WallCollider";
		public static readonly string FloorColliderLayerName = "FloorCollider";
		public static readonly string After2DEffectLayerName = "After2DEffect";
		public static readonly string AvatarEditLayerName = "AvatarEdit";
		public static readonly string clientLayerName = "Client";
		public static readonly string storyLayerName = "Story";
		public static readonly string emoteLayerName = "Emote";
		public static readonly string orderLayerName = "Order";
		public static readonly string swipeLayerName = "Swipe";
		public static readonly string staffLayerName = "Staff";
		public static readonly string effectLayerName = "Effect";
		public static readonly string uiLayerName = "UI";
		public static readonly string jewelLayerName = "Jewel";
		public static readonly string profileLayerName = "Profile";

		/// <summary>
		/// Heights rise in this order: base, floor, object, chara and shadow (both 0.015), collider
		/// tile, move tile, move object.
		/// </summary>
		public static readonly float HEIGHT_BASE = 0f;
		public static readonly float HEIGHT_FLOOR = 0.005f;
		public static readonly float HEIGHT_OBJECT = 0.01f;
		public static readonly float HEIGHT_CHARA = 0.015f;
		public static readonly float HEIGHT_SHADOW = 0.015f;

		public static readonly float HEIGHT_COLLIDER_TILE = 0.02f;
		public static readonly float HEIGHT_MOVE_TILE = 0.025f;
		public static readonly float HEIGHT_MOVE_OBJECT = 0.03f;

		/// <summary>
		/// Unlike ArtType and JewelSize, these are static readonly rather than const, so they
		/// cannot be used as switch case labels.
		/// </summary>
		public static class StoryType {
			public static readonly int MAIN = 1;
			public static readonly int SHORT = 2;
			public static readonly int CARD = 3;
			public static readonly int EVENT = 4;
			public static readonly int TUTORIAL = 5;
		}

		public static class ArtType {
			public const int DANCE = 1;
			public const int VOCAL = 2;
			public const int RHYTHM = 3;

			/// <summary>
			/// MIN and MAX bound the three values above and set the range JewelString checks.
			/// Adding a type means raising MAX and adding an entry to JEWEL_TYPE_STRING.
			/// </summary>
			public const int MIN = 1;
			public const int MAX = 3;
		}

		public static class JewelSize {
			public const int SMALL = 1;
			public const int MEDIUM = 2;
			public const int LARGE = 3;

			public const int MIN = 1;
			public const int MAX = 3;
		}

		/// <summary>
		/// Both arrays are indexed by value minus 1, so position 0 belongs to DANCE and to SMALL.
		/// Their order must match the constants.
		/// </summary>
		private static readonly string[] JEWEL_TYPE_STRING = { "da", "vo", "rh" };
		private static readonly string[] JEWEL_SIZE_STRING = { "s", "m", "l" };
		/// <summary>
		/// An out-of-range type or size returns an empty string instead of throwing. Example: VOCAL
		/// (2) with LARGE (3) gives "vo_l", while type 0 gives "".
		/// </summary>
		public static string JewelString(int type, int size) {
			if (type < ArtType.MIN || ArtType.MAX < type) {
				return string.Empty;
			}
			if (size < JewelSize.MIN || JewelSize.MAX < size) {
				return string.Empty;
			}
			return string.Format("{0}_{1}", JEWEL_TYPE_STRING[type-1], JEWEL_SIZE_STRING[size - 1]);
		}

		public static readonly string CAPTURE_DIRECTLY_NAME = "VRCapture";
		public const int MAX_CAPTURE_COUNT = 15;
	}
}
