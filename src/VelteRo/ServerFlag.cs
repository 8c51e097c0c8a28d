/*
 * Collects status flags from server responses in static state for other code to poll. Reset must
 * run first, because it is the only place clear_mission is created. After that, Set can only turn
 * is_mainte and is_session_out on, so they stay set until the next Reset.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using jp_co_norterix_data;

namespace VelteRo {
	public static class ServerFlag {
		public static bool is_mainte { get; private set; }
		public static bool is_session_out { get; private set; }
		public static bool is_himatagi { get; private set; }
		public static bool is_notice { get; private set; }
		public static List<int> clear_mission { get; private set; }

		public static bool connect_error { get; private set; }
		public static int connect_error_result { get; private set; }

		public static void Set(JSON2Object json) {
			int result = json.getInt("result");
			if (SvrConnect.ResultCode.MAINTE == result) {
				is_mainte = true;
			}
			if (SvrConnect.ResultCode.SESSION_OUT == result) {
				is_session_out = true;
			}
			is_himatagi = 0 < json.getInt("is_himatagi");

			// Each mission id is added only once, but the gift count rises by the full size of the
			// array, repeats included.
			JSON2Array missions = json.getJSON2Array("clear_mission");
			if (null != missions) {
				for (int i = 0; i < missions.size(); i++) {
					int mission_id = missions.getInt(i);
					if (clear_mission.Contains(mission_id)) {
						continue;
					}
					clear_mission.Add(mission_id);
					Util.Tr("clear_mission : " + mission_id);
				}
				UserData.Get().AddGiftCount(missions.size());
			}
		}

		public static void Reset() {
			is_mainte = false;
			is_session_out = false;
			is_himatagi = false;
			is_notice = false;
			clear_mission = new List<int>();
			connect_error = false;
			connect_error_result = 0;
		}

		public static bool IsMissionClear() {
			return 0 < clear_mission.Count();
		}

		public static void Notice(bool is_active) {
			is_notice = is_active;
		}

		/// <summary>
		/// Records the error, then yields null forever, so a coroutine running this never finishes
		/// on its own.
		/// </summary>
		public static IEnumerator ConnectError(int result = 0) {
			connect_error = true;
			connect_error_result = result;
			while (true) {
				yield return null;
			}
		}
	}
}
