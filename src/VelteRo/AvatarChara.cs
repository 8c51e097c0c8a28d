/*
 * Runs a grid-walking non-player character as a step machine. Loop drives one iterator per step
 * and switches step only through requestStep_: each step ends by requesting its successor, and
 * RequestApproach can request one from outside. Outside callers steer it with flags that the
 * running step polls. Walk and approach steps build a cost map from the shared status map plus the
 * other avatars' cells, choose a target, trace and straighten a route, then hand it to Walk.
 * SetStatusMap, SetCharaMap and, for approaching, SetPlayer must be called before those steps
 * first run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	/// <summary>
	/// キャラアバタークラス
	/// </summary>
	public class AvatarChara : Avatar
	{
		// @summary ステップ
		private enum Step
		{
			/// <summary>
			/// NONE marks "no pending request" in requestStep_. Loop creates no iterator for NONE
			/// or COOK, so in those states the character idles until a step is requested.
			/// </summary>
			NONE,		// 無し
			WAIT,		// 待機
			WALK,		// 歩行
			APPROACH,	// 接近
			HETERONOMY,	// 受動
			TALK,		// 会話
			COOK		// 調理
		}

		private	Step	step_;
		/// <summary>
		/// A pending transition, applied by Loop at the start of its next frame. An outside
		/// RequestApproach therefore abandons the running step wherever it is paused, and that
		/// step's remaining code does not run.
		/// </summary>
		private	Step	requestStep_;
		private	Step	prevStep_;
		/// <summary>
		/// The heteronomy flag is consumed only by whichever step is polling it (wait, walk,
		/// approach). The autonomy flag is consumed only by HeteronomyStep, so a flag set in
		/// another step stays set until such a step runs.
		/// </summary>
		private bool	hasRequestAutonomy_;
		private bool	hasRequestHeteronomy_;
		private bool	hasRequestAbortApproach_;

		private AreaStatusMap	statusMap_;
		private AreaStatusMap	calcStatusMap_;
		private Avatar			player_;

		private List<Avatar> charaMap_;

		private float			waitTime_;
		/// <summary>
		/// Counts consecutive walks aborted by bumping into another avatar, capped at 5. It is
		/// cleared by Init, by a walk stopped through its check callback, and by any walk that has
		/// lasted 2 seconds. It shortens the next wait and makes talking rarer.
		/// </summary>
		private int				buttingCount_;

		private GameObject		approachBalloon_;
		private float			approachBalloonTimer_;

		/// <summary>
		/// The cost given to the start cell when building cost maps. Approach targets are cells
		/// costing exactly ROOT_COST + 1, and CreateRoute treats cells with a cost of zero or less
		/// as impassable.
		/// </summary>
		private const int ROOT_COST = 1;

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="areaObject">エリアオブジェクト</param>
		public void Init(AreaObject areaObject)
		{
			Init();
			areaObject_ = areaObject;
			step_ = Step.WAIT;
			requestStep_ = Step.NONE;
			prevStep_ = Step.NONE;
			buttingCount_ = 0;
		}

		/// <summary>
		/// 解放
		/// </summary>
		public override void Release()
		{
			ReleaseApproachBalloon();

			base.Release();
		}

		/// <summary>
		/// ループ開始
		/// </summary>
		public void LoopStart()
		{
			hasRequestAutonomy_ = false;
			hasRequestHeteronomy_ = false;

			coroutine_ = Loop();
			StartCoroutine(coroutine_);

			// AvatarControl.isInit reports this flag, so a control reads as initialised only once
			// the loop has started.
			isInit = true;
		}

		/// <summary>
		/// ステップ要求
		/// </summary>
		/// <param name="step">ステップ</param>
		private void RequestStep(Step step)
		{
			requestStep_ = step;
		}

		/// <summary>
		/// 自律要求
		/// </summary>
		public void RequestAutonomy()
		{
			hasRequestAutonomy_ = true;
		}

		/// <summary>
		/// 受動要求
		/// </summary>
		public void RequestHeteronomy()
		{
			hasRequestHeteronomy_ = true;
		}

		/// <summary>
		/// 受動状態か
		/// </summary>
		public bool IsHeteronomy()
		{
			return (step_ == Step.HETERONOMY);
		}

		/// <summary>
		/// 接近中か
		/// </summary>
		public bool IsApproaching()
		{
			return (step_ == Step.APPROACH);
		}

		/// <summary>
		/// 接近要求
		/// </summary>
		public void RequestApproach()
		{
			RequestStep(Step.APPROACH);
		}

		/// <summary>
		/// 接近中断要求
		/// </summary>
		public void RequestAbortApproach()
		{
			hasRequestAbortApproach_ = true;
		}

		/// <summary>
		/// ループ
		/// </summary>
		/// <returns>コルーチン</returns>
		private IEnumerator Loop()
		{
			// After a step finishes, the outer loop builds an iterator for the unchanged step_.
			// That iterator never runs, because the pending request is applied and the loop breaks
			// before MoveNext, and an iterator's body executes only on MoveNext.
			while (true)
			{
				IEnumerator coroutine = null;

				if (step_ == Step.WAIT) { coroutine = WaitStep();}
				if (step_ == Step.WALK) { coroutine = WalkStep();}
				if (step_ == Step.APPROACH) { coroutine = ApproachStep();}
				if (step_ == Step.HETERONOMY) { coroutine = HeteronomyStep();}
				if (step_ == Step.TALK) { coroutine = TalkStep();}

				while(true)
				{
					// While suspended, neither requests nor the step iterator advance. Step timers
					// that subtract Time.deltaTime therefore pause with it.
					if(isSuspend_)
					{
						// サスペンド
						yield return null;
						continue;
					}

					// 要求の実行
					if (requestStep_ != Step.NONE)
					{
						prevStep_ = step_;
						step_ = requestStep_;
						requestStep_ = Step.NONE;
						break;
					}

					// Each MoveNext runs the step iterator up to its next yield, so a step
					// advances one frame per Loop frame.
					if (coroutine != null)
					{
						// コルーチン実行(終了したら次へ)
						if (!coroutine.MoveNext())
						{
							// The extra yield delays the transition the finished step requested
							// until the following frame.
							yield return null;
							break;
						}
					}
					yield return null;
				}
			}
		}

		/// <summary>
		/// モデル作成
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="_chara_id">キャラID</param>
		/// <param name="avatar_id">アバターID</param>
		/// <returns></returns>
		public IEnumerator LoadModel(MonoBehaviour mono, int _chara_id, int avatar_id)
		{
			chara_id = _chara_id;

			CharaModel.ModelSetting setting = new CharaModel.ModelSetting ();
			setting.shadow = true;
			setting.springBone = true;

			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, setting));

			SetCollider(true);
		}

		/// <summary>
		/// モデル作成
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="avatar">アバター構成情報</param>
		/// <returns></returns>
		public IEnumerator LoadModel(MonoBehaviour mono, Dictionary<int, int> avatar)
		{
			// Zero marks a model built from avatar parts; WalkStep lets only a positive chara_id
			// start a talk.
			chara_id = 0;

			CharaModel.ModelSetting setting = new CharaModel.ModelSetting ();
			setting.shadow = true;
			setting.springBone = true;

			yield return mono.StartCoroutine(model_.CreatePlayer(mono, avatar, transform, setting));

			SetCollider(true);
		}

		/// <summary>
		/// 位置を決める
		/// </summary>
		/// <param name="position">位置</param>
		public void Transfer(Vector3 position)
		{
			transform.localPosition = position;
		}

		/// <summary>
		/// エリアのステータスマップを設定する
		/// </summary>
		/// <param name="status_map">ステータスマップ</param>
		public void SetStatusMap(AreaStatusMap status_map)
		{
			statusMap_ = status_map;
			// A scratch map that CreateMoveCostMap overwrites on every call. CreateRoute's
			// straightening reads it, so it must run right after the matching cost-map build.
			calcStatusMap_ = new AreaStatusMap();
		}

		/// <summary>
		/// キャラのマップを設定する
		/// </summary>
		/// <param name="chara_map">キャラのマップ</param>
		public void SetCharaMap(List<Avatar> chara_map)
		{
			charaMap_ = chara_map;
		}

		/// <summary>
		/// プレイヤーの情報を設定する
		/// </summary>
		/// <param name="player">プレイヤー</param>
		public void SetPlayer(Avatar player)
		{
			player_ = player;
		}

		/// <summary>
		/// 待機ステップ
		/// </summary>
		private IEnumerator WaitStep()
		{
			waitTime_ = Util.RandFloat(5.0f, 10.0f);
			// More bumps mean shorter waits. For example, a draw of 8.0 with buttingCount_ 2 is
			// divided by 11, giving about 0.73 s; at the cap of 5 the divisor is 26.
			waitTime_ /= (float)(buttingCount_ * 5 + 1);

			CrossFade (ConstData.CHARA_MTN_STAND, 0.1f);

			while (true)
			{
				// 受動リクエストが着たらそのまま受動に遷移する
				if (hasRequestHeteronomy_) {
					hasRequestHeteronomy_ = false;
					RequestStep (Step.HETERONOMY);
					break;
				}

				// 時間経過を待つ
				waitTime_ -= Time.deltaTime;
				if (waitTime_ <= 0.0f) {
					RequestStep (Step.WALK);
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// 移動ステップ
		/// </summary>
		private IEnumerator WalkStep()
		{
			Step next_step = Step.WAIT;

			moveSpeed_ = mUtility_.move_default;
			// A zero or negative speed skips movement entirely, and the step still ends with WAIT
			// or TALK.
			if(moveSpeed_ <= 0.0f)
			{
			}
			else
			{
				// Clamps the position into the grid. For example, intPosX -1 becomes 0, and 12
				// becomes 9 when size_x is 10.
				int now_x = Util.SmallOf(Util.LargeOf(intPosX, 0), areaObject_.size_x - 1);
				int now_z = Util.SmallOf(Util.LargeOf(intPosZ, 0), areaObject_.size_z - 1);
				int dst_x = 0;
				int dst_z = 0;

				List<int[]> route = new List<int[]>();

				// コストマップの作成
				int[,] cost_map = new int[areaObject_.size_z, areaObject_.size_x];
				int max_cost = CreateMoveCostMap(cost_map, now_x, now_z);
				
				int min_walk_cost = 0;
				int max_walk_cost = 0;

				// エリアの広さに応じて歩くことになる距離（コスト）を決める
				if(20 < max_cost)
				{
					min_walk_cost = 6;
					max_walk_cost = 8;
				}
				else if(10 < max_cost)
				{
					min_walk_cost = 4;
					max_walk_cost = 6;
				}
				else
				{
					min_walk_cost = 2;
					max_walk_cost = max_cost;
				}

				// 歩くことが出来るマスを探す
				List<int[]> walk_list = new List<int[]>();
				for(int i = 0; i < areaObject_.size_z; ++i)
				{
					for(int j = 0; j < areaObject_.size_x; ++j)
					{
						if(min_walk_cost <= cost_map[i, j] && cost_map[i, j] <= max_walk_cost)
						{
							// The cost map is indexed [z, x], and route points are stored as {z,
							// x} to match.
							walk_list.Add(new int[]{i, j});
						}
					}
				}

				// 移動できるマスがなければ移動はしない
				if (0 < walk_list.Count)
				{
					int[] walk_point = walk_list[Util.RandInt(0, walk_list.Count - 1)];
					dst_x = walk_point[1];
					dst_z = walk_point[0];

					// ルートを作成
					CreateRoute(route, cost_map, now_x, now_z, dst_x, dst_z);

					// The lambda writes next_step through its closure, so a heteronomy request
					// during the walk changes the step requested at the end.
					CheckContinue check_continue = () =>
					{
						bool ret = true;
						
						// 受動リクエストが来ていたら移動を中止する
						if(hasRequestHeteronomy_)
						{
							hasRequestHeteronomy_ = false;
							next_step = Step.HETERONOMY;
							ret = false;
						}
						
						return ret;
					};

					// ルートに沿って移動する
					var walk_coroutine = Walk(route, check_continue);
					// Walk is advanced by hand, one frame per yield, so it runs inside this step's
					// iterator under Loop.
					while(walk_coroutine.MoveNext())
					{
						yield return null;
					}
				}
			}

			// チュートリアル済みならキャラは一定確率で会話する
			if (!userData_.isTutorial && 0 < chara_id && next_step == Step.WAIT && Util.RandInt(0, 10 + buttingCount_ * 2) == 0) {
				next_step = Step.TALK;
			}

			RequestStep(next_step);
		}

		///<summary>
		///接近時に呼ばれるイベントハンドラ
		///</summary>
		public OnApproachEvent OnApproach { get; set; }

		/// <summary>
		/// 接近ステップ
		/// </summary>
		/// <returns></returns>
		private IEnumerator ApproachStep()
		{
			Step next_step = Step.WAIT;

			// The balloon is created before the speed check, so it appears even when the character
			// cannot move. UpdateApproachBalloon removes it after 2 s.
			CreateApproachBalloon ();

			moveSpeed_ = mUtility_.move_default;
			if(moveSpeed_ <= 0.0f)
			{
			}
			else
			{
				int now_x = Util.SmallOf(Util.LargeOf(intPosX, 0), areaObject_.size_x - 1);
				int now_z = Util.SmallOf(Util.LargeOf(intPosZ, 0), areaObject_.size_z - 1);
				int dst_x = 0;
				int dst_z = 0;

				List<int[]> route = new List<int[]>();

				// キャラ視点でプレイヤーへのコストマップの作成
				int[,] cost_map_from_chara = new int[areaObject_.size_z, areaObject_.size_x];
				CreateMoveCostMap(cost_map_from_chara, now_x, now_z);

				// プレイヤーから一番近いコストを探す
				int[] nearest_pos = new int[2];
				float distance = float.MaxValue;
				for(int i = 0; i < areaObject_.size_z; ++i)
				{
					for(int j = 0; j < areaObject_.size_x; ++j)
					{
						// キャラ視点のコスト情報からプレイヤー位置を判断、近い場所に移動する
						if(ROOT_COST < cost_map_from_chara[i, j] && cost_map_from_chara[i, j] <= (ROOT_COST + 1))
						{
							float dx = j - player_.transform.localPosition.x;
							float dz = i - player_.transform.localPosition.z;
							float dis2 = dx * dx + dz * dz;
							if(dis2 < distance)
							{
								distance = dis2;
								nearest_pos[1] = j;
								nearest_pos[0] = i;
							}
						}
					}
				}

				// ルートに沿って移動する
				bool interrupted = false;

				// 距離が変更されなかった場合は移動できないということなので、移動はスキップ
				if (distance != float.MaxValue)
				{
					// 移動目的地が決定
					{
						dst_x = nearest_pos[1];
						dst_z = nearest_pos[0];
					}

					// ルートを作成
					CreateRoute(route, cost_map_from_chara, now_x, now_z, dst_x, dst_z);

					CheckContinue check_continue = () =>
					{
						bool ret = true;

						// 受動リクエストが来ていたら移動を中止する
						if(hasRequestHeteronomy_)
						{
							hasRequestHeteronomy_ = false;
							next_step = Step.HETERONOMY;
							ret = false;
							interrupted = true;
						}

						if(hasRequestAbortApproach_)
						{
							hasRequestAbortApproach_ = false;
							ret = false;
							interrupted = true;
						}

						return ret;
					};

					var walk_coroutine = Walk(route, check_continue);
					while(walk_coroutine.MoveNext())
					{
						yield return null;
					}
				}

				// プレイヤーを見ながら待機
				if (!interrupted)
				{
					float approach_time = 5.0f;

					// プレイヤーの方を向く
					{
						Quaternion chara_dir = transform.rotation;
						Quaternion chara_to_player_dir = Quaternion.LookRotation(
							(player_.transform.localPosition - transform.localPosition).SetY(0.0f),
							Vector3.up);

						// The angle between facing and the direction to the player, 0 to π, maps
						// to a turn time of 0 to 1 second. The turn is animated only from 45°
						// upward. For example, 90° gives 0.5 s, which is about 30 frames at 60
						// fps.
						float angle = Mathf.Acos(Vector3.Dot(chara_dir * Vector3.forward, chara_to_player_dir * Vector3.forward));
						float wait_time = angle / Mathf.PI;
						if (0.25f <= wait_time)
						{
							yield return new WaitForSeconds(0.5f);
							Play(ConstData.CHARA_MTN_WALK);

							// The frame count is fixed from the deltaTime at this moment, so
							// frame-rate changes during the turn do not rescale it.
							float count = wait_time / Time.deltaTime;
							if (count < 1.0f) { count = 1.0f;}
							for (int t = 0; t < count; ++t)
							{
								float rate = (float)t / count;
								Quaternion dir = Quaternion.Slerp(chara_dir, chara_to_player_dir, rate);
								transform.localRotation = dir;

								yield return null;
							}
						}

						// The last blend frame stops short of a rate of 1, so the final rotation
						// is set exactly here.
						transform.localRotation = chara_to_player_dir;
					}

					CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);

					yield return new WaitForSeconds(0.5f);

					CrossFade(ConstData.CHARA_MTN_WAVE_HAND, 0.1f);

					if (OnApproach != null) { OnApproach(); }

					FacePlay(ConstData.CHARA_FACE_MTN_SMILE);

					// Looks at the player for up to 5 s. A heteronomy or abort request ends this
					// early.
					while (0.0f < approach_time)
					{
						// 受動リクエストが着たらそのまま受動に遷移する
						if (hasRequestHeteronomy_)
						{
							hasRequestHeteronomy_ = false;
							next_step = Step.HETERONOMY;
							break;
						}
						// 接近終了リクエスト
						if (hasRequestAbortApproach_)
						{
							hasRequestAbortApproach_ = false;
							break;
						}

						// 指定時間、プレイヤーを見て待機
						approach_time -= Time.deltaTime;
						yield return null;
					}
				}
			}

			// Every path that reaches the end of this step restores the face and removes the
			// balloon.
			FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);

			ReleaseApproachBalloon();

			RequestStep(next_step);
		}

		private void CreateApproachBalloon()
		{
			// ふきだし用オブジェクトを子にしてしまう
			{
				// Releasing first keeps at most one balloon per character.
				ReleaseApproachBalloon();

				approachBalloon_ = new GameObject();
				approachBalloon_.transform.SetParent(transform, false);
				approachBalloon_.transform.localPosition = new Vector3(0, 1.6f, 0);
				approachBalloon_.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);

				SpriteRenderer renderer = approachBalloon_.AddComponent<SpriteRenderer>();
				renderer.sprite = Resources.Load<Sprite>("2D/Emotion/Balloon/end_balloon");
			}

			approachBalloonTimer_ = 2.0f;
		}

		/// <summary>
		/// Turns the balloon to the given world angles and counts down its 2 s lifetime. The
		/// countdown advances only here, so without calls the balloon lasts until the approach ends
		/// or Release runs.
		/// </summary>
		public void UpdateApproachBalloon(Vector3 eulerAngles)
		{
			// 子オブジェクトになっているふきだしを指定の角度に向けさせる
			if (approachBalloon_ == null) { return; }

			if (approachBalloonTimer_ <= 0.0f)
			{
				ReleaseApproachBalloon();
				return;
			}

			approachBalloon_.transform.eulerAngles = eulerAngles;

			approachBalloonTimer_ -= Time.deltaTime;
		}

		private void ReleaseApproachBalloon()
		{
			if(approachBalloon_ == null) { return;}

			Util.DestroyGameObject(approachBalloon_);
			approachBalloon_ = null;
		}

		/// <summary>
		/// 受動ステップ
		/// </summary>
		private IEnumerator HeteronomyStep()
		{
			// Waits without limit for an autonomy request, then resumes with a walk rather than a
			// wait.
			while (true)
			{
				if (hasRequestAutonomy_) {
					hasRequestAutonomy_ = false;
					break;
				}
				
				yield return null;
			}

			RequestStep(Step.WALK);
		}

		/// <summary>
		/// 移動コストマップを作る
		/// </summary>
		/// <param name="cost_map">コストマップ</param>
		/// <param name="x">X座標</param>
		/// <param name="z">Z座標</param>
		/// <returns>最大コスト</returns>
		private int CreateMoveCostMap(int[,] cost_map, int x, int z)
		{
			// エリア内の障害物を作成
			calcStatusMap_.Copy(statusMap_);

			// キャラクターがいる場所にも障害物を配置
			foreach(Avatar avatar in charaMap_)
			{
				if(avatar == this) { continue;}
				int avatar_x = avatar.intPosX;
				int avatar_z = avatar.intPosZ;
				if(0 <= avatar_x && avatar_x < areaObject_.size_x
				&& 0 <= avatar_z && avatar_z < areaObject_.size_z)
				{
					// Other avatars' in-bounds cells get a nonzero status, which the straightening
					// pass in CreateRoute treats as blocked.
					calcStatusMap_.Write(avatar_x, avatar_z, 9099);
				}
			}

			// コストマップを作成
			calcStatusMap_.CalculateMoveCostMap(cost_map, x, z, ROOT_COST);

			int max_cost = 0;
			for(int i = 0; i < areaObject_.size_z; ++i)
			{
				for(int j = 0; j < areaObject_.size_x; ++j)
				{
					if(max_cost < cost_map[i, j])
					{
						max_cost = cost_map[i, j];
					}
				}
			}

			return max_cost;
		}

		/// <summary>
		/// ルートを作成する
		/// </summary>
		/// <param name="route">ルートの格納先</param>
		/// <param name="cost_map">コストマップ</param>
		/// <param name="src_x">移動元X座標</param>
		/// <param name="src_z">移動元Z座標</param>
		/// <param name="dst_x">移動先X座標</param>
		/// <param name="dst_z">移動先Z座標</param>
		/// <returns>結果</returns>
		private bool CreateRoute(List<int[]> route, int[,] cost_map, int src_x, int src_z, int dst_x, int dst_z)
		{
			// Traces backwards from dst, each time moving to the 4-neighbour with the lowest
			// positive cost below the current cell's. On equal costs, the earlier direction in
			// left, right, down, up order wins.
			route.Clear();

			// 到着点からコストを減らしながらルートを逆算する
			{
				int x = dst_x;
				int z = dst_z;
				while(x != src_x || z != src_z)
				{
					int before_cost = cost_map[z, x];
					int next_x = x;
					int next_z = z;
					int tmp_x = 0;
					int tmp_z = 0;

					// 左
					tmp_x = x - 1;
					tmp_z = z;
					if(0 <= tmp_x
					&& 0 < cost_map[tmp_z, tmp_x]
					&& cost_map[tmp_z, tmp_x] < before_cost)
					{
						before_cost = cost_map[tmp_z, tmp_x];
						next_x = tmp_x;
						next_z = tmp_z;
					}

					// 右
					tmp_x = x + 1;
					tmp_z = z;
					if(tmp_x < areaObject_.size_x
					&& 0 < cost_map[tmp_z, tmp_x]
					&& cost_map[tmp_z, tmp_x] < before_cost)
					{
						before_cost = cost_map[tmp_z, tmp_x];
						next_x = tmp_x;
						next_z = tmp_z;
					}

					// 下
					tmp_x = x;
					tmp_z = z - 1;
					if(0 <= tmp_z
					&& 0 < cost_map[tmp_z, tmp_x]
					&& cost_map[tmp_z, tmp_x] < before_cost)
					{
						before_cost = cost_map[tmp_z, tmp_x];
						next_x = tmp_x;
						next_z = tmp_z;
					}

					// 上
					tmp_x = x;
					tmp_z = z + 1;
					if(tmp_z < areaObject_.size_z
					&& 0 < cost_map[tmp_z, tmp_x]
					&& cost_map[tmp_z, tmp_x] < before_cost)
					{
						before_cost = cost_map[tmp_z, tmp_x];
						next_x = tmp_x;
						next_z = tmp_z;
					}

					// 移動もとが到達出来ない可能性があるのでチェック
					if(next_x == x && next_z == z)
					{
						return false;
					}

					route.Add(new int[]{z, x});

					x = next_x;
					z = next_z;
				}
			}
			// Adds the source and reverses, giving src-to-dst order.
			route.Add(new int[]{src_z, src_x});
			route.Reverse();

			// ルートに直進できる角を減らす
			for(int i = 0; i < route.Count - 2;)
			{
				int[] src = route[i];
				int[] dst = route[i + 2];

				int diff_x = dst[1] - src[1];
				int diff_z = dst[0] - src[0];
				int dir_x = (diff_x > 0) ? 1 : (diff_x < 0) ? -1 : 0;
				int dir_z = (diff_z > 0) ? 1 : (diff_z < 0) ? -1 : 0;
				int abs_diff_x = Mathf.Abs(diff_x) + 1;
				int abs_diff_z = Mathf.Abs(diff_z) + 1;

				int width_x = abs_diff_z;
				int width_z = abs_diff_x;

				int x = 0;
				int z = 0;
				int add = int.MaxValue;
				if(abs_diff_x > 0 && add > abs_diff_x) { add = abs_diff_x;}
				if(abs_diff_z > 0 && add > abs_diff_z) { add = abs_diff_z;}

				int chk_x = src[1];
				int chk_z = src[0];

				bool is_hit = false;
				while(chk_x != dst[1] || chk_z != dst[0])
				{
					if(calcStatusMap_.GetStatus(chk_x, chk_z) != 0)
					{
						is_hit = true;
						break;
					}
					if(0 <= (chk_x + dir_x) && (chk_x + dir_x) < areaObject_.size_x
					&& calcStatusMap_.GetStatus(chk_x + dir_x, chk_z) != 0)
					{
						is_hit = true;
						break;
					}
					if(0 <= (chk_z + dir_z) && (chk_z + dir_z) < areaObject_.size_z
					&& calcStatusMap_.GetStatus(chk_x, chk_z + dir_z) != 0)
					{
						is_hit = true;
						break;
					}

					x += add;
					z += add;

					if(x > width_x)
					{
						x -= width_x;
						chk_x += dir_x;
					}

					if(z > width_z)
					{
						z -= width_z;
						chk_z += dir_z;
					}
				}

				if (!is_hit)
				{
					route.RemoveAt(i + 1);
				}
				else
				{
					++i;
				}
			}

			return true;
		}

		// 歩行チェックのデリゲート
		private delegate bool CheckContinue();

		// 接近時イベントのデリゲート
		public delegate void OnApproachEvent();

		// 移動処理
		private IEnumerator Walk(List<int[]> route, CheckContinue check_continue)
		{
			// Marks the start time for the 2-second reset of buttingCount_.
			float startTime = Time.time;

			Play(ConstData.CHARA_MTN_WALK);

			bool is_abort = false;

			// Each pass moves from route[i] to route[i+1], so a single-cell route produces no
			// movement.
			for(int i = 0; i < route.Count - 1; ++i)
			{
				// 移動終了リクエストが来ていたら終了する
				if(!check_continue())
				{
					break;
				}

				float speed = moveSpeed_ * Time.deltaTime;

				// ルートで使う座標
				Vector3 point0 = new Vector3();
				Vector3 point1 = new Vector3(route[i + 0][1] + 0.5f, 0.0f, route[i + 0][0] + 0.5f);
				Vector3 point2 = new Vector3(route[i + 1][1] + 0.5f, 0.0f, route[i + 1][0] + 0.5f);
				if (i == 0)
				{
					// On the first segment, point0 is placed one unit behind the current facing,
					// so dir1 equals the current facing.
					point0 = point1 + Quaternion.AngleAxis(transform.localEulerAngles.y, Vector3.up) * (Vector3.back * 1.0f);
				}
				else
				{
					// 前回の進行方向
					point0.Set(route[i - 1][1] + 0.5f, 0.0f, route[i - 1][0] + 0.5f);
				}

				// 角度決め
				Quaternion dir1 = Quaternion.LookRotation((point1 - point0).SetY(0.0f), Vector3.up);	// 現在の角度
				Quaternion dir2 = Quaternion.LookRotation((point2 - point1).SetY(0.0f), Vector3.up);	// 次の角度
				Quaternion dir = dir1;

				// 曲がると歩幅が小さくなるのを表現するための変数の計算
				float turn_var = Vector3.Dot(dir1 * Vector3.forward, dir2 * Vector3.forward) * 0.5f + 0.5f;

				// About 0.25 s worth of frames at the current rate; for example, 15 at 60 fps.
				int wait_count = (int)(0.25f /*sec*/ / Time.deltaTime);
				while(true)
				{
					// 実行開始地点から2秒経過したら、ぶつかったときのカウントをリセットする
					if(startTime + 2.0f <= Time.time)
					{
						buttingCount_ = 0;
					}

					// 移動終了リクエストが来ていたら終了する
					if(!check_continue())
					{
						buttingCount_ = 0;
						is_abort = true;
						break;
					}

					// 残移動距離が設定された移動量より短かったら終わり
					Vector3 to_point2 = point2 - transform.localPosition;
					float to_point2_len = to_point2.magnitude;
					if(to_point2_len < speed)
					{
						transform.localPosition = point2;
						break;
					}

					// 曲がるときは直線で進むときに比べて歩幅が小さくなるようにする
					float min_speed_rate = turn_var * 0.9f + 0.1f;
					float move_speed = speed;
					Vector3 to_point1 = transform.localPosition - point1;
					float to_point1_len = to_point1.magnitude;
					if(to_point1_len < 0.5f)
					{
						float rate = min_speed_rate + (1.0f - min_speed_rate) * to_point1_len / 0.5f;
						move_speed *= rate;
					}

					// 歩幅調整して実際に移動したら次にあったっている場所を計算
					Vector3 move = to_point2 / to_point2_len * move_speed;
					Vector3 next_pos = transform.localPosition + move;

					// 他キャラとの当たり判定
					bool hit = false;
					foreach(Avatar avatar in charaMap_)
					{
						if(avatar == this) { continue;}
						Vector3 to_pos = avatar.transform.localPosition - transform.localPosition;
						Vector3 to_next = avatar.transform.localPosition - next_pos;
						// A blocking hit needs the next position to be within 0.8 of another
						// avatar and closer than now, so stepping away is always allowed.
						if(0.8f > to_next.magnitude
						&& to_pos.magnitude > to_next.magnitude)
						{
							hit = true;
							break;
						}
					}

					// 他キャラと当たっていたら移動しない
					if(hit)
					{
						// The post-decrement allows wait_count + 1 blocked frames, for example 16
						// at 60 fps, before the whole walk aborts and the bump count rises.
						if(wait_count-- <= 0)
						{
							buttingCount_ = Util.SmallOf(buttingCount_ + 1, 5);
							is_abort = true;
							break;
						}
					}
					else
					{
						transform.localPosition = (next_pos);
					}

					// 角度
					Vector3 vec = transform.localPosition - point1;
					float v_len = vec.magnitude;
					// The facing blends from dir1 to dir2 over the first 0.5 units past point1.
					if(v_len < 0.5f)
					{
						float rate = v_len / 0.5f;
						dir = Quaternion.Slerp(dir1, dir2, rate);
					}
					else
					{
						dir = dir2;
					}

					transform.localRotation = dir;

					yield return null;
				}

				if (is_abort)
				{
					break;
				}
			}

			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
		}

		/// <summary>
		/// 会話ステップ
		/// </summary>
		private IEnumerator TalkStep()
		{
			// キャラフリートークマスターを作成
			List<MCharaFreeTalk.One> talkList = masterData_.mCharaFreeTalk.Get(chara_id, MCharaFreeTalk.TalkType.FREE_STAFF);

			// トーク用マスターがない場合は、終了する
			// 静かに登場、静かに退場とならないように、キャラ登場文言は邪魔になる可能性があるので、ここでは表示しない
			if (talkList.Count <= 0) {
				RequestStep(Step.WAIT);
				yield break;
			}
			
			// ランダムで表示する文言を抽出する
			MCharaFreeTalk.One talkOne = talkList[Util.RandInt(0, talkList.Count - 1)];

			// 会話準備
			// キャラクターの動きを整えておく
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			// Yielding before subtracting keeps the balloon up for at least one frame, even when
			// second is zero.
			CreateTextBalloon(talkOne.talk);

			// 会話表示を実施
			// 時間待ち
			float wait = talkOne.second;
			while (wait > 0.0f) {
				yield return null;
				wait -= Time.deltaTime;
			}
			
			// ふきだし開放
			// キャラの動きは待機する
			ReleaseTextBalloon();
			RequestStep(Step.WAIT);
		}
	}
}
