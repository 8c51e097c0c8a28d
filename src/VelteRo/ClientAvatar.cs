/*
 * Drives one customer avatar in the shop through a door along a grid path to a reserved seat, or
 * through a brief visit and exit, or straight into the seat. LoopStart runs Drive, which steps
 * EnterStep and then Walk and ends in WAIT. LoopExitStart runs EnterExitStep, which ends in
 * FINISH, and LoopSittingStart runs SittingStep, which places the avatar seated. Before Walk,
 * SetSitSeat (which reserves the seat) and SetStatusMap (which creates the scratch map) must have
 * been called. Walk builds a cost map on a scratch copy of the shared status map, backtracks a
 * route from the seat, and drops corner waypoints whose diagonal is clear. Release gives the seat
 * reservation back.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class ClientAvatar : Avatar
	{
		/// <summary>
		/// Starts as INTO; Drive and SittingStep set WAIT, and EnterExitStep sets FINISH, so
		/// callers can poll this to see when a loop is done.
		/// </summary>
		public Status status = Status.INTO;
		public enum Status
		{
			INTO,		// 入ってくる(入場にもなってしまうのはなんなのでこの名前にしています)
			WAIT,		// 待機している
			FINISH,		// 終了
		}

		/// <summary>
		/// Shared occupancy map given by SetStatusMap; it is only read here, through the copy made
		/// in CreateMoveCostMap.
		/// </summary>
		private AreaStatusMap statusMap_;		// 本来の状態
		/// <summary>
		/// Scratch map rebuilt from statusMap_ on each route calculation, so freeing the seat cell
		/// for pathing never changes the shared map.
		/// </summary>
		private AreaStatusMap calcStatusMap_;	// 席検索用計算地図状態
		private const int ROOT_COST = 1;


		private void Init ()
		{
		}

		public void Init (AreaObject areaObject, ClientOrder.Order order)
		{
			// Base initialisation runs first; the ids copied from the order then choose between
			// greeting, voice and collider behaviour in the steps below.
			base.Init();
			areaObject_ = areaObject;
			client_id = order.client_id;
			chara_id = order.chara_id;
			user_id = order.user_id;
		}

		// 解放
		public override void Release ()
		{
			// Clears the reservation made in SetSitSeat so the seat can be handed to another
			// avatar.
			base.Release();
			if (sitSeat != null)
				sitSeat.reserve = false;
		}


		// 開始
		public void LoopStart ()
		{
			isInit = true;

			coroutine_ = Drive();
			StartCoroutine(coroutine_);
		}

		// 退店開始
		public void LoopExitStart ()
		{
			isInit = true;

			// The suffix marks exiting avatars in the scene hierarchy.
			this.gameObject.name += "_EXIT";

			coroutine_ = EnterExitStep();
			StartCoroutine(coroutine_);
		}

		// 座っている承認欲求開始
		public void LoopSittingStart ()
		{
			isInit = true;
			coroutine_ = SittingStep();
			StartCoroutine(coroutine_);
		}



		// 動きループ
		private IEnumerator Drive ()
		{
			// 入場
			{
				// The nested step is advanced by hand, one MoveNext per frame, so whatever the
				// inner step yields is not passed to Unity; each inner yield costs exactly one
				// frame here.
				IEnumerator step = EnterStep();
				while (step.MoveNext()) yield return null;
			}


			// 歩く
			{
				IEnumerator step = Walk();
				while (step.MoveNext()) yield return null;
			}


			// 完了
			status = Status.WAIT;
		}

		// 入場
		private IEnumerator EnterStep ()
		{
			//歩きモーション
			Play(ConstData.CHARA_MTN_WALK);

			moveSpeed_ = mUtility_.move_default;

			//ドア出現
			areaObject_.OpenDoor();
			// Walks in until half a cell past the entrance line, on x for a right-side door and on
			// z otherwise.
			while (true)
			{
				//前へ進む
				Forward(moveSpeed_ * Time.deltaTime);

				if (areaObject_.enterSide == AreaObject.EnterSide.RIGHT)
				{
					if (0.5f <= this.transform.localPosition.x) break;
				}
				else
				{
					if (0.5f <= this.transform.localPosition.z) break;
				}

				yield return null;
			}

			// Users greet with a name plate, a wave, a smile and their entry comment for about
			// five seconds; a character client only plays its arrival voice, and only when main is
			// active and the area object is visible.
			if (0<user_id) {
				//挨拶
				ClientUser clientUser = userData_.GetClientUser(user_id);
				CreateNamePlate(clientUser.name);
				CrossFade(ConstData.CHARA_MTN_WAVE_HAND, 0.1f);
				FacePlay(ConstData.CHARA_FACE_MTN_SMILE);
				CreateTextBalloon(clientUser.ImplodeComment(UserData.MessageType.IN));
				{
					// Counted down by frame time rather than WaitForSeconds, because Drive steps
					// this enumerator by hand and would not honour a wait object.
					float wait = 5f;
					while (0f < wait) {
						yield return null;
						wait -= Time.deltaTime;
					}
				}
				//挨拶終了

				ReleaseTextBalloon();
				CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
				FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
			}
			else if (0<chara_id && Main.Get().IsActiveMain) {
				//キャラだったらしゃべらせたり
				MClient.One mClient = masterData_.mClient.Get(client_id);
				if (0<mClient.chara_id && 0<mClient.come_voice && (null != areaObject_.gameObject && areaObject_.gameObject.activeInHierarchy)) {
					Sound.Get().PlayStoryVoice(mClient.chara_id, mClient.come_voice);
				}
			}
		}

		// 地図状態設定
		public void SetStatusMap (AreaStatusMap status_map)
		{
			// Keeps a reference to the shared map and makes a fresh scratch map for
			// CreateMoveCostMap to copy into.
			statusMap_ = status_map;
			calcStatusMap_ = new AreaStatusMap();
		}

		// 歩く
		public IEnumerator Walk ()
		{
			// Character clients get the Chara tag and a collider while walking.
			if (0 < chara_id) {
				tag = "Chara";
				SetCollider(true);
			}

			//航路作成
			int dst_x = sitSeat.x;
			int dst_z = sitSeat.z;
			int now_x = intPosX;
			int now_z = intPosZ;
			List<int[]> route = new List<int[]>();
			// Both maps are indexed [z, x], matching the route entries, which are stored as {z,
			// x}.
			int[,] cost_map_from_chara = new int[areaObject_.size_z, areaObject_.size_x];
			int[,] cost_map = new int[areaObject_.size_z, areaObject_.size_x];
			int max_cost = 0;
			{
				// The origin is clamped into the grid for both the cost map and the route.
				int from_x = now_x;
				int from_z = now_z;
				// Example: an avatar still in the doorway with intPosX of -1 starts its path from
				// column 0.
				if (from_x < 0) from_x = 0;
				if (from_x > areaObject_.size_x -1) from_x = areaObject_.size_x - 1;
				if (from_z < 0) from_z = 0;
				if (from_z > areaObject_.size_z -1) from_z = areaObject_.size_z - 1;
				max_cost = CreateMoveCostMap(cost_map, from_x, from_z);
				// Fills route with {z, x} cells ordered from the clamped origin to the seat.
				CreateRoute(route, cost_map, from_x, from_z, dst_x, dst_z);
			}

			//航路で移動
			bool motionChange = false;
			// Each pass walks one segment, from route[index] to route[index+1]; point0 is the
			// previous waypoint, or for the first segment a point one unit behind the current
			// heading, so the first turn is measured from the way the avatar faces.
			for (int index=0; index<route.Count - 1; index++)
			{
				Vector3 point0 = new Vector3();
				Vector3 point1 = new Vector3(route[index][1] + 0.5f, 0f, route[index][0] + 0.5f);			//中心あたりが現在いる所
				Vector3 point2 = new Vector3(route[index + 1][1] + 0.5f, 0f, route[index + 1][0] + 0.5f);	//中心あたりが目指す対象
				if (index == 0)
					point0 = point1 + Quaternion.AngleAxis(this.transform.localEulerAngles.y, Vector3.up) * Vector3.back * 1f;
				else
					point0.Set(route[index - 1][1] + 0.5f, 0f, route[index - 1][0] + 0.5f);

				Quaternion dir1 = Quaternion.LookRotation(Vector3Extensions.SetY(point1 - point0, 0f), Vector3.up);
				Quaternion dir2 = Quaternion.LookRotation(Vector3Extensions.SetY(point2 - point1, 0f), Vector3.up);
				Quaternion dir = dir1;
				// Maps the dot product of the incoming and outgoing headings from -1..1 to 0..1:
				// going straight gives 1, a right-angle turn 0.5, a reversal 0.
				float turn_var = Vector3.Dot(dir1 * Vector3.forward, dir2 * Vector3.forward) * 0.5f + 0.5f;

				int wait_count = (int)(0.25f/ Time.deltaTime);

				while (true)
				{
					float speed = moveSpeed_ * Time.deltaTime;

					//目標との距離
					Vector3 to_point2 = point2 - this.transform.localPosition;
					float to_point2_len = to_point2.magnitude;
					// Snaps onto point2 once it is less than one frame's step away, so the next
					// segment starts exactly on the waypoint.
					if (to_point2_len < speed)
					{
						//1歩以内に目標点に達したら終了
						this.transform.localPosition = point2;
						break;
					}

					//角に近くなると多少減速する。
					float min_speed_rate = turn_var * 0.9f + 0.1f;
					float move_speed = speed;
					Vector3 to_point1 = this.transform.localPosition - point1;
					float to_point1_len = to_point1.magnitude;
					if (to_point1_len < 0.5f)
					{
						float speed_rate = min_speed_rate + (1f - min_speed_rate) * (to_point1_len / 0.5f);
						move_speed *= speed_rate;
					}

					//移動する
					Vector3 move = (to_point2 / to_point2_len) * move_speed;
					Vector3 next_pos = this.transform.localPosition + move;
					this.transform.localPosition = next_pos;

					// The heading blends from dir1 to dir2 by distance from the corner over half a
					// cell, so it is fully along the new segment from 0.5 past the corner.
					if ((this.transform.localPosition - point1).magnitude < 0.5f) 
					{
						float len = (this.transform.localPosition - point1).magnitude;
						float var = len / 0.5f;
						dir = Quaternion.Slerp(dir1, dir2, var);
					}
					else
					{
						dir = dir2;
					}
					this.transform.localRotation = dir;

					//モーション変更
					if (!motionChange)
					{
						CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
						motionChange = true;
					}

					yield return null;
				}
			}

			//ちょい左右
			{
				// Turns slowly to the seat's facing, rotate times 90 degrees, before the sit
				// motion.
				IEnumerator lookat = LookAtSlow(sitSeat.rotate * 90, 1f);
				while (lookat.MoveNext()) yield return null;
			}

			//座った
			CrossFade(ConstData.CHARA_MTN_SIT_ST, 0.1f);
		}

		// 移動経路地図作成
		private int CreateMoveCostMap (int[,] cost_map, int x, int z)
		{
			// The copy is refreshed each time so the path reflects the current occupancy; the seat
			// cell is then set to 0, the value CreateRoute treats as passable, so the destination
			// itself is not blocked.
			calcStatusMap_.Copy(statusMap_);
			calcStatusMap_.Write(sitSeat.x, sitSeat.z, 0);	//座席をとる
			calcStatusMap_.CalculateMoveCostMap(cost_map, x, z, 1);

			//最大値検索
			int max_cost = 0;
			// Scans the whole grid for the largest cost written by CalculateMoveCostMap.
			for (int z1=0; z1<areaObject_.size_z; z1++)
			{
				for (int x1=0; x1<areaObject_.size_x; x1++)
				{
					if (max_cost < cost_map[z1, x1])
					{
						max_cost = cost_map[z1, x1];
					}
				}
			}
			return max_cost;
		}

		// 移動経路作成
		private bool CreateRoute (List<int[]> route, int[,] cost_map, int src_x, int src_z, int dst_x, int dst_z)
		{
			// Backtracks from the destination: each step moves to the 4-neighbour with a positive
			// cost strictly below the current one, checked in the order x-1, x+1, z-1, z+1, so on
			// a tie the first found wins; example: at cost 4 with neighbours x-1 and z+1 both at
			// 3, x-1 is chosen.
			route.Clear();
			int now_x = dst_x;
			int now_z = dst_z;
			int x;
			int z;
			// The source cell is not added inside the loop; it is appended after it.
			while (now_x != src_x || now_z != src_z)
			{
				int cost;
				cost = cost_map[now_z, now_x];
				x = now_x;
				z = now_z;

				//x--------
				int a=0, c=0;
				a = now_x-1;
				c = now_z;
				if (0<=a && 0<cost_map[c, a] && cost_map[c, a]<cost)
				{
					cost = cost_map[c, a];
					x = a;
					z = c;
				}
				//x++
				a = now_x+1;
				c = now_z;
				if (a<areaObject_.size_x && 0<cost_map[c, a] && cost_map[c, a]<cost)
				{
					cost = cost_map[c, a];
					x = a;
					z = c;
				}
				//z--
				a = now_x;
				c = now_z-1;
				if (0<=c && 0<cost_map[c, a] && cost_map[c, a]<cost)
				{
					cost = cost_map[c, a];
					x = a;
					z = c;
				}
				//z++
				a = now_x;
				c = now_z+1;
				if (c<areaObject_.size_z && 0<cost_map[c, a] && cost_map[c, a]<cost)
				{
					cost = cost_map[c, a];
					x = a;
					z = c;
				}

				// No strictly lower neighbour means the backtrack is stuck, such as when the
				// destination cell has cost 0, and false is returned with route holding only the
				// cells gathered so far.
				if (x == now_x && z == now_z)
				{
					//見つからなかった
					return false;
				}

				route.Add(new int[]{now_z, now_x});
				now_x = x;
				now_z = z;
			}
			route.Add(new int[]{src_z, src_x});
			// Reversed so the list runs origin first, as Walk expects.
			route.Reverse();

			//斜めに歩けるか試す
			for (int index=0; index<route.Count-2; index++)
			{
				int[] pos1 = route[index];
				int[] pos2 = route[index+2];

				//距離
				int len_x = pos2[1] - pos1[1];
				int len_z = pos2[0] - pos1[0];

				//進む向き
				int dir_x = len_x>0 ? 1 : (len_x<0 ? -1 : 0);
				int dir_z = len_z>0 ? 1 : (len_z<0 ? -1 : 0);

				//距離
				int dist_x = Mathf.Abs(len_x) + 1;
				int dist_z = Mathf.Abs(len_z) + 1;

				//判定用
				int cnt_max = dist_x;
				int cnt_x = dist_z;;

				//衝突判定
				int total_cnt_x = 0;
				int total_cnt_z = 0;
				// denom ends as the smaller of dist_x and dist_z; both are at least 1, so it is
				// always set.
				int denom = int.MaxValue;
				if (dist_x > 0 && denom > dist_x) denom = dist_x;
				if (dist_z > 0 && denom > dist_z) denom = dist_z;
				int pos_x = pos1[1];
				int pos_z = pos1[0];
				bool hit = false;
				// Steps a line from pos1 to pos2, checking the current cell and its neighbours one
				// step along x and along z so corners are not cut; example: a one-by-one diagonal
				// has dist 2 and 2, so both accumulators reach 4 on the second pass, exceed 2, and
				// x and z advance together.
				while (pos_x!=pos2[1] || pos_z!=pos2[0])
				{
					if (calcStatusMap_.GetStatus(pos_x, pos_z) != 0)
					{
						hit = true;
						break;
					}
					if (0<=pos_x+dir_x && pos_x+dir_x<areaObject_.size_x && calcStatusMap_.GetStatus(pos_x+dir_x, pos_z) != 0)
					{
						hit = true;
						break;
					}
					if (0<=pos_z+dir_z && pos_z+dir_z<areaObject_.size_z && calcStatusMap_.GetStatus(pos_x, pos_z+dir_z) != 0)
					{
						hit = true;
						break;
					}

					total_cnt_x += denom;
					total_cnt_z += denom;
					// x advances when its accumulator passes dist_z, and z when its accumulator
					// passes dist_x.
					if (total_cnt_x > cnt_x)
					{
						total_cnt_x -= cnt_x;
						pos_x += dir_x;
					}
					if (total_cnt_z > cnt_max)
					{
						total_cnt_z -= cnt_max;
						pos_z += dir_z;
					}
				}

				if (!hit)
				{
					//ヒットしなかったので削除
					route.RemoveAt(index+1);
				}
				else
				{
					index++;
				}
			}
			return true;
		}


		//座席情報
		public SitSeat sitSeat{ get; private set; }

		//座席設定
		public void SetSitSeat (SitSeat _sitSeat)
		{
			// Reserving here is paired with clearing the reservation in Release.
			sitSeat = _sitSeat;
			if (sitSeat != null)
				sitSeat.reserve = true;
		}

		// 退店
		public IEnumerator EnterExitStep ()
		{
			//歩きモーション
			Play(ConstData.CHARA_MTN_WALK);

			moveSpeed_ = mUtility_.move_default;

			//ドア出現
			areaObject_.OpenDoor();
			while (true)
			{
				//前へ進む
				Forward(moveSpeed_ * Time.deltaTime);

				if (areaObject_.enterSide == AreaObject.EnterSide.RIGHT)
				{
					if(0.5f <= this.transform.localPosition.x) break;
				}
				else
				{
					if (0.5f <= this.transform.localPosition.z) break;
				}

				yield return null;
			}

			if (0<user_id) {
				//退店
				ClientUser clientUser = userData_.GetClientUser(user_id);
				CreateNamePlate(clientUser.name);
				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
				CreateTextBalloon(clientUser.ImplodeComment(UserData.MessageType.FULL));
				// Unlike EnterStep, this step is started directly with StartCoroutine, so
				// WaitForSeconds is honoured.
				yield return new WaitForSeconds(5f);
				ReleaseTextBalloon();
				ReleaseNamePlate();
			}
			else {
				//主に満席の時、愛想を言う
				MClient.One mClient = masterData_.mClient.Get(client_id);
				int rand = Util.RandInt(0, 2);
				CrossFade(mClient.no_seat_anim[rand], 0.1f);
				FacePlay(mClient.no_seat_face_anim[rand]);
				// A '|' in the master text becomes a line break in the balloon.
				CreateTextBalloon(mClient.no_seat_text[rand].Replace('|', '\n'));
				yield return new WaitForSeconds(5f);
				ReleaseTextBalloon();
			}
			CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
			FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);

			//後ろ向き
			IEnumerator lookat;
			{
				// Turns to face the opposite way from the current world yaw before walking back
				// out.
				lookat = LookAtSlow(this.transform.eulerAngles.y + 180f, 1f);
				while (lookat.MoveNext()) yield return null;
			}

			//ドア出現
			areaObject_.OpenDoor();
			// Walks until 1.5 units beyond the entrance line on the door's axis, then reports
			// FINISH.
			while (true)
			{
				//前へ進む
				Forward(moveSpeed_ * Time.deltaTime);

				if (areaObject_.enterSide == AreaObject.EnterSide.RIGHT)
				{
					if(this.transform.localPosition.x <= -1.5f) break;
				}
				else
				{
					if (this.transform.localPosition.z <= -1.5f) break;
				}

				yield return null;
			}

			status = Status.FINISH;
		}

		IEnumerator SittingStep ()
		{
			//座席にマンタン
			this.transform.localPosition = new Vector3(sitSeat.x + 0.5f, 0, sitSeat.z + 0.5f);
			this.transform.eulerAngles = new Vector3(0, sitSeat.rotate * 90, 0);

			//座る
			Play(ConstData.CHARA_MTN_SIT_LOOP);

			if (0<user_id) {
				//ネームプレート
				ClientUser clientUser = userData_.GetClientUser(user_id);
				CreateNamePlate(clientUser.name);
			}

			// The character collider is not added during the tutorial.
			if (0<chara_id && !userData_.isTutorial) {
				//キャラだったらコライダー付ける
				tag = "Chara";
				SetCollider(true);
			}

			//待機
			status = Status.WAIT;
            yield break;
        }

		public IEnumerator LoadAvatar(MonoBehaviour mono, int avatar_id)
		{
            // Waits for the model to be built under the given MonoBehaviour before marking the
            // avatar initialised.
            yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, this.transform, new CharaModel.ModelSetting()));
			isInit = true;
		}
	}

}
