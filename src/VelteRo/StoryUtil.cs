/*
 * Holds shared story settings in static fields plus small helpers used by the parsing and display
 * classes: screen scaling, fade step size, hex colors, hyphenation lookups and coordinate
 * conversion. Init must run before screenToWorld, since it sets the scale factors and the camera.
 */
namespace VelteRo
{
	using System.Collections.Generic;
	using UnityEngine;

	public class StoryUtil
	{
		public static string DEBUG_TEXT = string.Empty;

		public static int SCREEN_WIDTH;
		public static int SCREEN_HEIGHT;
		public static float SCREEN_SCALE_X;
		public static float SCREEN_SCALE_Y;
		public static Camera MAIN_CAMERA;

		public static float EMOTE_POS_Z;
		public static float EMOTE_POS_Z_OFFSET;
		public static float SWF_POS_Z;

		public static int CHARA_NUM;
		public static int ITEM_NUM;
		public static int SWF_NUM;

		public static List<ScriptTextJPHyphenation> JP_HYPHENATION_DATA;

		public static void Init(int width, int height, Camera camera)
		{
			SCREEN_WIDTH = width;
			SCREEN_HEIGHT = height;
			// Ratio of real screen to logical size: logical width 1280 on a 2560 pixel screen
			// gives 2.
			SCREEN_SCALE_X = (float)Screen.width / (float)width;
			SCREEN_SCALE_Y = (float)Screen.height / (float)height;
			MAIN_CAMERA = camera;
			EMOTE_POS_Z = 5f;
			EMOTE_POS_Z_OFFSET = 0.01f;
			SWF_POS_Z = -8f;
			CHARA_NUM = 6;
			ITEM_NUM = 6;
			SWF_NUM = 5;
		}

		public static void drawDebugText(string text)
		{
			// Appends one line; nothing in this class clears DEBUG_TEXT.
			DEBUG_TEXT += text + "\n";
		}

		public static float getFpsVal(float val1, float val2)
		{
			float tmp = 0.0f;
			// Absolute difference, or 1 when the values are equal, so a fade never gets a zero
			// step.
			if (val1 < val2) {
				tmp = val2 - val1;
			} else
			{
				tmp = val1 - val2;
			}
			if (tmp <= 0.0f) {
				return 1.0f;
			}
			return tmp;
		}

		/**
		 * 16進数カラー文字列("#00FF00"など)を内部データのColorに変換(値は0～1.0)
		 */
		public static Color hex2ToColor(string hex)
		{
			// Skips the first character and reads three two-digit hex pairs: "#00FF00" gives (0,
			// 1, 0). Shorter strings or bad hex give white; characters after the seventh are
			// ignored.
			if (hex.Length < 7)
			{
				return new Color(1, 1, 1);
			}
			float rate = 1.0f / 255.0f;
			try
			{
				float r = rate * System.Convert.ToInt32(hex.Substring(1, 2), 16);
				float g = rate * System.Convert.ToInt32(hex.Substring(3, 2), 16);
				float b = rate * System.Convert.ToInt32(hex.Substring(5, 2), 16);
				return new Color(r, g, b);
			}
			catch (System.Exception)
			{
			}
			return new Color(1, 1, 1);
		}

		// 日本語ハイフネーション
		public static bool checkJPHyphenationTop(string str) {
			// False until a list is stored in JP_HYPHENATION_DATA; matches whole labels by a
			// linear scan.
			if (JP_HYPHENATION_DATA == null) { return false; }
			foreach (ScriptTextJPHyphenation data in JP_HYPHENATION_DATA) {
				if ((data.top) && (str == data.label)) { return true; }
			}
			return false;
		}

		public static bool checkJPHyphenationBottom(string str) {
			if (JP_HYPHENATION_DATA == null) { return false; }
			foreach (ScriptTextJPHyphenation data in JP_HYPHENATION_DATA) {
				if ((data.bottom) && (str == data.label)) { return true; }
			}
			return false;
		}

		// 画面サイズ座標からワールド座標に変換
		public static Vector3 screenToWorld(Vector2 pos, float z)
		{
			if (MAIN_CAMERA == null) { return new Vector3(); }
			// Scales logical coordinates to pixels before asking the camera, then replaces the
			// depth with z; with no camera set it returns the zero vector.
			Vector2 tmp = new Vector2(pos.x * SCREEN_SCALE_X, pos.y * SCREEN_SCALE_Y);
			Vector3 result = MAIN_CAMERA.ScreenToWorldPoint(new Vector3(tmp.x, tmp.y));
			result.z = z;
			return result;
		}

		public static Vector2 getHeightInverse(Vector2 pos)
		{
			Vector2 result = new Vector2(pos.x, pos.y);
			// Flips y between top-down and bottom-up: height 720 and y 100 give 620.
			result.y = (float)SCREEN_HEIGHT - result.y;
			return result;
		}
	}
}
