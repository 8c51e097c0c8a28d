/*
 * Drives an autonomous room character on a grid as a per-frame state machine: Loop runs one
 * coroutine per step, and steps hand over by setting a requested step that Loop applies on a later
 * frame. Waiting leads to walking to a random reachable cell, walking leads back to waiting, and
 * an approach request sends the character next to the player to turn, wave and smile for a few
 * seconds. Both walks build a cost map from the character's cell with other characters blocked,
 * trace a route back down the costs, trim it to straight segments and follow it with smoothed
 * turns and corner slowdowns. Outside code sets one-shot flags to move the character into
 * HETERONOMY and back, or to abort an approach.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using VelteRo;
namespace VelteRo
{
	/// <summary>
	/// Init, SetStatusMap, SetCharaMap and SetPlayer supply what the steps read, and LoopStart
	/// starts the state machine.
	/// </summary>
	public class RoomChara : Avatar
	{
		/// <summary>
		/// Called by Walk before each segment and each frame; returning false ends the whole walk,
		/// and the callers' versions also consume request flags and pick the next step.
		/// </summary>
		private delegate bool CheckContinue();
		public delegate  void OnApproachEvent();

		/// <summary>
		/// NONE only marks that no request is pending; it has no step coroutine, so Loop would just
		/// yield in it until a request arrives.
		/// </summary>
		private enum Step
		{
			NONE,
			WAIT,
			WALK,
			APPROACH,
			HETERONOMY,
		}

		private Step step_;
		/// <summary>
		/// Next step to switch to, or NONE; written by RequestStep and consumed by Loop, and a
		/// later request made before consumption replaces an earlier one.
		/// </summary>
		private Step requestStep_;
		/// <summary>
		/// Step that was active before the latest switch; only Loop sets it.
		/// </summary>
		private Step prevStep_;
		/// <summary>
		/// One-shot flags: each is cleared by the step that acts on it, and LoopStart clears both.
		/// </summary>
		private bool hasRequestAutonomy_;
		private bool hasRequestHeteronomy_;
		/// <summary>
		/// statusMap_ is the area status handed in; calcStatusMap_ is a scratch copy that
		/// CreateMoveCostMap refills with other characters added and that CreateRoute reads
		/// afterwards.
		/// </summary>
		private AreaStatusMap statusMap_;
		private AreaStatusMap calcStatusMap_;
		private Avatar player_;
		/// <summary>
		/// May contain this character; every loop over it skips this instance.
		/// </summary>
		private List<Avatar> charaMap_;
		private float waitTime_;
		private GameObject approachBalloon_;
		/// <summary>
		/// Seconds left before UpdateApproachBalloon removes the balloon.
		/// </summary>
		private float approachBalloonTimer_;
		/// <summary>
		/// Passed to CalculateMoveCostMap as its cost argument.
		/// </summary>
		private const int ROOT_COST = 1;

		/// <summary>
		/// Set by RequestAbortApproach and cleared only when an approach's walk check or hold loop
		/// reads it.
		/// </summary>
		private bool hasRequestAbortApproach_;

		public RoomChara()
		{
		}

		/// <summary>
		/// Starts in WAIT with no pending request; nothing runs until LoopStart.
		/// </summary>
		public void Init(AreaObject areaObject)
		{
			base.Init();
			areaObject_ = areaObject;
			step_ = Step.WAIT;
			requestStep_ = Step.NONE;
			prevStep_ = Step.NONE;
		}

		/// <summary>
		/// Also destroys any approach balloon still shown.
		/// </summary>
		public override void Release()
		{
			base.Release();
			ReleaseApproachBalloon();
		}

		/// <summary>
		/// Drops any autonomy or heteronomy request made before the start, then runs Loop as a
		/// coroutine on this component and keeps it in coroutine_.
		/// </summary>
		public void LoopStart()
		{
			hasRequestAutonomy_ = false;
			hasRequestHeteronomy_ = false;
			coroutine_ = Loop();
			StartCoroutine(coroutine_);
			isInit = true;
		}

		/// <summary>
		/// Does not change step_ itself; Loop applies it on its next unsuspended frame, cutting off
		/// the running step.
		/// </summary>
		private void RequestStep(Step step)
		{
			requestStep_ = step;
		}

		public void RequestAutonomy()
		{
			hasRequestAutonomy_ = true;
		}

		public void RequestHeteronomy()
		{
			hasRequestHeteronomy_ = true;
		}

		/// <summary>
		/// Turns true only once Loop applies the HETERONOMY request that a step makes from the
		/// flag, so it lags RequestHeteronomy by frames.
		/// </summary>
		public bool IsHeteronomy()
		{
			return (step_ == Step.HETERONOMY);
		}

		public bool IsApproaching()
		{
			return (step_ == Step.APPROACH);
		}

		/// <summary>
		/// Works from any step, HETERONOMY included, because Loop takes requests before advancing
		/// the running step.
		/// </summary>
		public void RequestApproach()
		{
			RequestStep(Step.APPROACH);
		}

		public void RequestAbortApproach()
		{
			hasRequestAbortApproach_ = true;
		}

		/// <summary>
		/// Each outer pass creates the coroutine for step_; the inner pass advances it one MoveNext
		/// per unsuspended frame and ignores what it yields. A pending request is taken before
		/// advancing, so it stops the running step at once and code after its current yield does
		/// not run. A finishing step has normally made its request already: the next outer pass
		/// creates a coroutine for the old step, but the inner pass switches before advancing it.
		/// </summary>
		private IEnumerator Loop()
		{
			for (; ; )
			{
				IEnumerator coroutine = null;

				switch (step_)
				{
					case Step.WAIT:
						{
							coroutine = WaitStep();
							break;
						}
					case Step.WALK:
						{
							coroutine = WalkStep();
							break;
						}					
					case Step.APPROACH:
						{
							coroutine = ApproachStep();
							break;
						}
					case Step.HETERONOMY:
						{
							coroutine = HeteronomyStep();
							break;
						}
				}

				for (; ; )
				{
					// While suspended nothing advances and requests stay pending.
					if (isSuspend_ == true)
					{
						yield return null;
						continue;
					}
					if (requestStep_ != Step.NONE)
					{
						prevStep_ = step_;
						step_ = requestStep_;
						requestStep_ = Step.NONE;
						break;
					}
					// Finished step: yield once, then pick the coroutine for step_ again.
					if ((coroutine != null) && (coroutine.MoveNext() == false))
					{
						yield return null;
						break;
					}
					yield return null;
				}
			}
		}

		/// <summary>
		/// Waits for the model build started on mono before enabling the collider.
		/// </summary>
		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{ 
			CharaModel.ModelSetting setting = new CharaModel.ModelSetting();
			setting.shadow = true;
			setting.springBone = true;
			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, setting));
			SetCollider(true);
		}

		public void Transfer(Vector3 position)
		{
			transform.localPosition = position;
		}

		/// <summary>
		/// Also allocates the scratch map that CreateMoveCostMap copies into, so this must run
		/// before the first walk or approach.
		/// </summary>
		public void SetStatusMap(AreaStatusMap status_map)
		{
			statusMap_ = status_map;
			calcStatusMap_ = new AreaStatusMap();
		}

		public void SetCharaMap(List<Avatar> chara_map)
		{
			charaMap_ =  chara_map;
		}

		public void SetPlayer(Avatar player)
		{
			player_ = player;
		}

		/// <summary>
		/// Stands for a time drawn by Util.RandFloat(5, 10), then requests WALK; a heteronomy
		/// request, checked each frame, leads to HETERONOMY instead.
		/// </summary>
		private IEnumerator WaitStep()
		{
			waitTime_ = Util.RandFloat(5.0f, 10.0f);
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);

			for (; ; )
			{
				if (hasRequestHeteronomy_ == true)
				{
					hasRequestHeteronomy_ = false;
					RequestStep(Step.HETERONOMY);
					break;
				}
				waitTime_ -= Time.deltaTime;
				if (waitTime_ <= 0.0f)
				{
					RequestStep(Step.WALK);
					break;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Picks a random cell within a path-cost band around the character and walks there; with
		/// no speed or no cell in the band it goes straight back to WAIT. The check closure
		/// captures next_step and switches it to HETERONOMY if that request arrives mid-walk.
		/// </summary>
		private IEnumerator WalkStep()
		{
			Step next_step = Step.WAIT;

			moveSpeed_ = mUtility_.move_default;
			if (moveSpeed_ <= 0.0f)
			{
				RequestStep(next_step);
				yield break;
			}

			//---
			int now_x = intPosX;
			int now_z = intPosZ;
			int dst_x = 0;
			int dst_z = 0;
			List<int[]> route = new List<int[]>();
			// Indexed [z, x], like every grid here; route entries are {z, x} pairs.
			int[,] cost_map = new int[areaObject_.size_z, areaObject_.size_x];
			int max_cost = 0;

			//---
			{
				// Clamps the position into the grid so the cost map origin and the route start are
				// valid cells; the route starts from the clamped cell.
				int x = now_x;
				int z = now_z;

				if (x < 0)
				{
					x = 0;
				}
				if (x > (areaObject_.size_x - 1))
				{
					x = (areaObject_.size_x - 1);
				}
				if (z < 0)
				{
					z = 0;
				}
				if (z > (areaObject_.size_z - 1))
				{
					z = (areaObject_.size_z - 1);
				}
				
				max_cost = CreateMoveCostMap(cost_map, x, z);
				now_x = x;
				now_z = z;
			}

			int min_walk_cost = 0;
			int max_walk_cost = 0;
			// The target band scales with the farthest reachable cost: max_cost 15 gives cells
			// costing 4 to 6, while max_cost 8 gives 2 to 8.
			if (max_cost > 20)
			{
				min_walk_cost = 6;
				max_walk_cost = 8;
			}
			else if (max_cost > 10)
			{
				min_walk_cost = 4;
				max_walk_cost = 6;
			}
			else
			{
				min_walk_cost = 2;
				max_walk_cost = max_cost;
			}

			{
				List<int[]> dst_list = new List<int[]>();
				for (int z = 0; z < areaObject_.size_z; ++z)
				{
					for (int x = 0; x < areaObject_.size_x; ++x)
					{
						if((min_walk_cost <= cost_map[z, x]) && (cost_map[z, x] <= max_walk_cost))
						{
							dst_list.Add(new int[]{ z, x});
						}
					}
				}
				// An empty band, e.g. max_cost below 2, means staying put.
				if(dst_list.Count <= 0)
				{
					RequestStep(next_step);
					yield break;
				}

				// Entries are {z, x}, hence index 1 is x.
				int[] dst_pos = dst_list[(Util.RandInt(0, (dst_list.Count - 1)))];
				dst_x = dst_pos[1];
				dst_z = dst_pos[0];
			}

			// Relies on calcStatusMap_ as just filled by CreateMoveCostMap above.
			CreateRoute(route, cost_map, now_x, now_z, dst_x, dst_z);

			CheckContinue check = delegate ()
				{
					bool ret = true;
					if (hasRequestHeteronomy_ == true)
					{
						hasRequestHeteronomy_ = false;
						next_step = Step.HETERONOMY;
						ret = false;
					}
					return ret;
				};

			//---
			var co = Walk(route, check);
			// Runs Walk inline one MoveNext per frame, so Loop's suspend and request checks still
			// apply between frames.
			while(co.MoveNext())
			{
				yield return null;
			}
			//---
			RequestStep(next_step);
		}

		/// <summary>
		/// Invoked once per approach, just as the wave motion starts, when set.
		/// </summary>
		public OnApproachEvent OnApproach { get; set;}


		/// <summary>
		/// Shows the balloon, walks to the cell nearest the player among cells near this character,
		/// turns to the player, waves and smiles for up to 5 seconds, then returns to WAIT. A
		/// heteronomy request ends it toward HETERONOMY and an abort toward WAIT; its own exits
		/// restore the normal face and remove the balloon.
		/// </summary>
		private IEnumerator ApproachStep()
		{
			Step next_step = Step.WAIT;
			CreateApproachBalloon();

			moveSpeed_ = mUtility_.move_default;
			if(moveSpeed_ <= 0.0f)
			{
				FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
				ReleaseApproachBalloon();

				RequestStep(next_step);
				yield break;
			}

			//---
			int now_x = intPosX;
			int now_z = intPosZ;
			int dst_x = 0;
			int dst_z = 0;
			List<int[]> route = new List<int[]>();
			int[,] cost_map_from_chara = new int[areaObject_.size_z, areaObject_.size_x];
			{
				// chara
				{
					int x = now_x;
					int z = now_z;
					if (x < 0)
					{
						x = 0;
					}
					if (x > (areaObject_.size_x - 1))
					{
						x = (areaObject_.size_x - 1);
					}
					if (z < 0)
					{
						z = 0;
					}
					if (z > (areaObject_.size_z - 1))
					{
						z = (areaObject_.size_z - 1);
					}
					
					CreateMoveCostMap(cost_map_from_chara, x, z);
					now_x = x;
					now_z = z;
				}

			}
			{
				//---
				int[] dst_pos = new int[2];
				float player_dist = float.MaxValue;
				{
					for (int z = 0; z < areaObject_.size_z; ++z)
					{
						for (int x = 0; x < areaObject_.size_x; ++x)
						{
							// Only cost 2 qualifies; the candidate nearest the player by squared
							// distance from its grid index to the player's local position wins,
							// ties keeping the first in z-then-x order.
							if(	(1 < cost_map_from_chara[z, x]) && (cost_map_from_chara[z, x] <= 2))
							{
								// 2マス以内
								float dx = x - player_.transform.localPosition.x;
								float dz = z - player_.transform.localPosition.z;
								float dist = (dx * dx + dz * dz);
								if (dist < player_dist)
								{
									player_dist = dist;
									dst_pos[1] = x;
									dst_pos[0] = z;
								}
							}
						}
					}
				}

				//---
				if (player_dist != float.MaxValue)
				{
					//---
					{
						dst_x = dst_pos[1];
						dst_z = dst_pos[0];
					}

					//---
					CreateRoute(route, cost_map_from_chara, now_x, now_z, dst_x, dst_z);

					// Set by either request inside the check so the step can tell an interrupted
					// walk from an arrival; Walk giving up because it is blocked does not set it.
					bool interrupted = false;
					CheckContinue check = delegate ()
						{
							bool ret = true;
							if (hasRequestHeteronomy_ == true)
							{
								hasRequestHeteronomy_ = false;
								next_step = Step.HETERONOMY;	
								ret = false;
								interrupted = true;
							}
							if(hasRequestAbortApproach_ == true)
							{
								hasRequestAbortApproach_ = false;
								ret = false;
								interrupted = true;
							}
							return ret;
						};

					//---
					var co = Walk(route, check);
					while(co.MoveNext())
					{
						yield return null;
					}

					if (interrupted == true)
					{
						FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
						ReleaseApproachBalloon();

						RequestStep(next_step);
						yield break;
					}
				}
			}

			//---
			{
				float approach_time = 5.0f;

				{
					// 対象を向く
					Quaternion chara_dir = transform.rotation;
					Quaternion chara_to_player_dir = Quaternion.LookRotation((player_.transform.localPosition - transform.localPosition).SetY(0.0f), Vector3.up);
					float angle = Mathf.Acos(Vector3.Dot((chara_dir * Vector3.forward), (chara_to_player_dir * Vector3.forward)));
					// wait_time is the turn angle as a fraction of a half turn, so 0.25 is 45
					// degrees and smaller turns just snap. A 90 degree turn gives 0.5, about 30
					// frames at 60 fps, as count is that time in frames at the current frame time,
					// at least one.
					float wait_time = angle / Mathf.PI;
					if (wait_time >=  0.25f)
					{
						yield return new WaitForSeconds(0.5f);
						Play(ConstData.CHARA_MTN_WALK);
						float count = wait_time / Time.deltaTime;
						if (count < 1.0f)
						{
							count = 1.0f;
						}
						for (int i = 0; i < count; ++i)
						{
							float rate = i / count;
							Quaternion dir = Quaternion.Slerp(chara_dir, chara_to_player_dir, rate);
							transform.localRotation = dir;
							yield return null;
						}
					}
					// Ends exactly on the target direction, since the slerp stops short of rate 1.
					transform.localRotation = chara_to_player_dir;
				}

				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				yield return new WaitForSeconds(0.5f);
				CrossFade(ConstData.CHARA_MTN_WAVE_HAND, 0.1f);
				if(OnApproach != null) { OnApproach(); }
				FacePlay(ConstData.CHARA_FACE_MTN_SMILE);

				// Holds the wave until 5 seconds pass or a heteronomy or abort request arrives.
				while(0.0f < approach_time)
				{
					if (hasRequestHeteronomy_ == true)
					{
						hasRequestHeteronomy_ = false;
						next_step = Step.HETERONOMY;	
						break;
					}
					if(hasRequestAbortApproach_ == true)
					{
						hasRequestAbortApproach_ = false;
						break;
					}
					approach_time -= Time.deltaTime;
					yield return null;
				}
			}
			FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
			ReleaseApproachBalloon();
			
			//---
			RequestStep(next_step);
		}

		/// <summary>
		/// Replaces any existing balloon with a sprite child 1.6 units above the character's
		/// origin, shown for 2 seconds of UpdateApproachBalloon calls.
		/// </summary>
		void CreateApproachBalloon()
		{
			ReleaseApproachBalloon();
            approachBalloon_ = new GameObject();
			approachBalloon_.transform.SetParent(transform, false);
			approachBalloon_.transform.localPosition = new Vector3(0.0f, 1.6f, 0.0f);
			approachBalloon_.transform.localScale = new Vector3(0.15f, 0.15f, 0.15f);
			var spriteRenderer = approachBalloon_.AddComponent<SpriteRenderer>();
			spriteRenderer.sprite = Resources.Load<Sprite>("2D/Emotion/Balloon/end_balloon");
			approachBalloonTimer_ = 2.0f;
		}

		/// <summary>
		/// Meant to be called every frame from outside: sets the balloon's world rotation and
		/// counts down its timer, removing it at zero. Without these calls the balloon stays until
		/// the approach ends.
		/// </summary>
		public void UpdateApproachBalloon(Vector3 eulerAngles)
		{
			if(approachBalloon_ == null)
			{
				return;
			}
			if (approachBalloonTimer_ <= 0.0f)
			{
				ReleaseApproachBalloon();
				return;
			}
			approachBalloon_.transform.eulerAngles = eulerAngles;
			approachBalloonTimer_ -= Time.deltaTime;
		}

		/// <summary>
		/// Does nothing when no balloon exists, so every approach exit can call it.
		/// </summary>
		void ReleaseApproachBalloon()
		{
			if(approachBalloon_ == null)
			{
				return;
			}
			Util.DestroyGameObject(approachBalloon_);
			approachBalloon_ = null;
		}

		/// <summary>
		/// Idles until RequestAutonomy, then resumes with WALK rather than WAIT.
		/// </summary>
		private IEnumerator HeteronomyStep()
		{
			for (; ; )
			{
				if (hasRequestAutonomy_ == true)
				{
					hasRequestAutonomy_ = false;
					break;
				}
				yield return null;
			}

			RequestStep(Step.WALK);
		}

		//---
		private int CreateMoveCostMap(int[,] cost_map, int x, int z)
		{
			// Rebuilds calcStatusMap_ from statusMap_ with each other in-grid character's cell set
			// to 9099, fills cost_map, sized [size_z, size_x], from (x, z), and returns its
			// largest value, 0 if all cells are 0. Callers clamp (x, z) into the grid first.
			calcStatusMap_.Copy(statusMap_);
			//---
			foreach(var chara in charaMap_)
			{
				if(chara == this)
				{
					continue;
				}

				int cx = chara.intPosX;
				int cz = chara.intPosZ;
				if(0 <= cx && cx < areaObject_.size_x && 0 <= cz && cz < areaObject_.size_z)
				{
					calcStatusMap_.Write(cx, cz, 9099);		
				}
			}
			//---
			calcStatusMap_.CalculateMoveCostMap(cost_map, x, z, ROOT_COST);

			int max_cost = 0;
			for(int z_ = 0; z_ < areaObject_.size_z; ++z_)
			{
				for(int x_ = 0; x_ < areaObject_.size_x; ++x_)
				{
					if(max_cost < cost_map[z_, x_])
					{
						max_cost = cost_map[z_, x_];
					}
				}
			}
			return max_cost;
		}

		/// <summary>
		/// Traces back from the destination, each time moving to the neighbour at x-1, x+1, z-1 or
		/// z+1 with the lowest cost that is positive and below the current cell's, earlier ones
		/// winning ties. With no such neighbour it returns false and leaves the partial trace in
		/// route. Otherwise it appends the source and reverses, so route runs from source to
		/// destination, then trims it.
		/// </summary>
		private bool CreateRoute(List<int[]> route, int[,] cost_map, int src_x, int src_z, int dst_x, int dst_z)
		{
			route.Clear();
			{
				int x = dst_x;
				int z = dst_z;
				while((x != src_x) || (z != src_z))
				{
					int cost = cost_map[z, x];
					int min_cost_x = x;
					int min_cost_z = z;

					int cx = 0;
					int cz = 0;

					cx = (x - 1);
					cz = z;
					if ((0 <= cx) && (0 < cost_map[cz, cx]) && (cost_map[cz, cx] < cost))
					{
						cost = cost_map[cz, cx];
						min_cost_x = cx;
						min_cost_z = cz;
					}
					cx = (x + 1);
					cz = z;
					if ((cx < areaObject_.size_x) && (0 < cost_map[cz, cx]) && (cost_map[cz, cx] < cost))
					{
						cost = cost_map[cz, cx];
						min_cost_x = cx;
						min_cost_z = cz;
					}
					cx = x;
					cz = (z - 1);
					if ((0 <= cz) && (0 < cost_map[cz, cx]) && (cost_map[cz, cx] < cost))
					{
						cost = cost_map[cz, cx];
						min_cost_x = cx;
						min_cost_z = cz;
					}
					cx = x;
					cz = (z + 1);
					if ((cz < areaObject_.size_z) && (0 < cost_map[cz, cx]) && (cost_map[cz, cx] < cost))
					{
						cost = cost_map[cz, cx];
						min_cost_x = cx;
						min_cost_z = cz;
					}

					if ((min_cost_x == x) && (min_cost_z == z))
					{
						return false;
					}
					route.Add(new int[] { z, x});

					x = min_cost_x;
					z = min_cost_z;
				}
			}
			route.Add(new int[] { src_z, src_x});
			route.Reverse();

			// 直線削り
			for (int i = 0; i < (route.Count - 2); )
			{
				// Drops route[i+1] when the line from route[i] to route[i+2] passes only cells
				// whose status is 0, checking each traced cell and its neighbours one step along x
				// and along z; otherwise keeps it and moves on. After a drop the same i is
				// retried, so straight runs collapse to their ends.
				int[] ptA = route[i];
				int[] ptB = route[i + 2];

				int dx = ptB[1] - ptA[1];
				int dz = ptB[0] - ptA[0];
				int stepx = (dx > 0) ? 1 : ((dx < 0) ? -1 : 0);
				int stepz = (dz > 0) ? 1 : ((dz < 0) ? -1 : 0);
				// Two counters step x and z: each gains count, min(|dx|,|dz|)+1, per pass and
				// moves once it exceeds the other axis's span. From (0,0) to (2,1): fx 3, fz 2,
				// count 2; passes check (0,0) twice, then (1,1), then stop at (2,1), which itself
				// is not checked.
				int fx = Mathf.Abs(dx) + 1;
				int fz = Mathf.Abs(dz) + 1;
				int ofsx = fz;
				int ofsz = fx;
				int ofx = 0;
				int ofz = 0;
				int count = int.MaxValue;
				if ((fx > 0) && (count > fx))
				{
					count = fx;
				}
				if ((fz > 0) && (count > fz))
				{
					count = fz;
				}
				int tx = ptA[1];
				int tz = ptA[0];
				bool isCrash = false;
				while ((tx != ptB[1]) || (tz != ptB[0]))
				{
					// calcStatusMap_ still holds the last CreateMoveCostMap result, so other
					// characters block shortcuts too.
					if (calcStatusMap_.GetStatus(tx, tz) != 0)
					{
						isCrash = true;
						break;
					}
					if (((0 <= (tx + stepx)) && ((tx + stepx) < areaObject_.size_x)) &&
						(calcStatusMap_.GetStatus((tx + stepx), tz) != 0))
					{
						isCrash = true;
						break;
					}
					if (((0 <= (tz + stepz)) && ((tz + stepz) < areaObject_.size_z)) &&
						(calcStatusMap_.GetStatus(tx, (tz + stepz)) != 0))
					{
						isCrash = true;
						break;
					}

					ofx += count;
					ofz += count;
					if (ofx > ofsx)
					{
						ofx -= ofsx;
						tx += stepx;
					}
					if (ofz > ofsz)
					{
						ofz -= ofsz;
						tz += stepz;
					}
				}

				if (isCrash == false)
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

		/// <summary>
		/// Follows route segment by segment with cell centres at +0.5; fewer than two entries means
		/// no movement. The first segment's previous point lies one unit behind the character's
		/// facing, so the first turn starts from its current heading. A false check_continue or
		/// staying blocked too long ends the whole walk, and the stand motion is played either way.
		/// </summary>
		private IEnumerator Walk(List<int[]> route, CheckContinue check_continue)
		{
			//---
			Play(ConstData.CHARA_MTN_WALK);

			//---
			for (int i = 0; i < (route.Count - 1); ++i)
			{
				if(check_continue() == false)
				{
					break;
				}
				// Per-frame distance, fixed for the segment from the frame time at its start.
				float speed = moveSpeed_ * Time.deltaTime;

				Vector3 point0 = new Vector3();
				Vector3 point1 = new Vector3(route[i][1] + 0.5f, 0.0f, route[i][0] + 0.5f);
				Vector3 point2 = new Vector3(route[i + 1][1] + 0.5f, 0.0f, route[i + 1][0] + 0.5f);
				if(i == 0)
				{
					point0 = point1 + (Quaternion.AngleAxis(transform.localEulerAngles.y, Vector3.up) * Vector3.back * 1.0f);
				}
				else
				{
					point0.Set(route[i - 1][1] + 0.5f, 0.0f, route[i - 1][0] + 0.5f);
				}
				Quaternion dir1 = Quaternion.LookRotation((point1 - point0).SetY(0.0f), Vector3.up);
				Quaternion dir2 = Quaternion.LookRotation((point2 - point1).SetY(0.0f), Vector3.up);
				Quaternion dir = dir1;
				// 1 for straight on, 0.5 for a right angle, 0 for a reversal.
				float turn_var = Vector3.Dot((dir1 * Vector3.forward), (dir2 * Vector3.forward)) * 0.5f + 0.5f;
				// Frames the character may stay blocked during this segment, about 15 at 60 fps;
				// the count is not restored once the way clears.
				int wait_count = (int)(0.25f / Time.deltaTime);

				for (; ; )
				{
					if (check_continue() == false)
					{
						i = (route.Count - 1);
						break;
					}
					//---
					Vector3 to_point2 = (point2 - transform.localPosition);
					float to_point2_len = to_point2.magnitude;

					// Snaps onto point2 when it is within one frame's move, ending the segment.
					if (to_point2_len < speed)
					{
						transform.localPosition = point2;
						break;
					}

					float min_speed_rate = (turn_var * 0.9f) + 0.1f;
					float move_speed = speed;
					//急にトップスピードしない。ターンして加速してく
					Vector3 to_point1 = (transform.localPosition - point1);
					float to_point1_len = to_point1.magnitude;
					if(to_point1_len < 0.5f)
					{
						// Speed rises linearly from min_speed_rate at point1 to full at 0.5 away:
						// for a right angle min_speed_rate is 0.55, so 0.25 past the corner moves
						// at 0.775 of speed.
						float move_speed_rate = (min_speed_rate + ((1.0f - min_speed_rate)) * (to_point1_len / 0.5f));
						move_speed *= move_speed_rate;
					}

					Vector3 move = ((to_point2 / to_point2_len) * move_speed);

					Vector3 next_pos = transform.localPosition + move;
					bool hit = false;
					foreach (var chara in charaMap_)
					{
						if(chara == this)
						{
							continue;
						}

						Vector3 distA = chara.transform.localPosition - transform.localPosition;
						Vector3 distB = chara.transform.localPosition - next_pos;
						// Blocked only when the next position is within 0.8 of another character
						// and closer to it than now, so moving away from a character is never
						// stopped by it.
						if(((0.8f) > distB.magnitude) && (distA.magnitude > distB.magnitude))
						{
							hit = true;
							break;
						}
					}
					if(hit == true)
					{
						if((wait_count--) <= 0)
						{
							i = (route.Count - 1);
							break;
						}
					}
					else
					{
						transform.localPosition = next_pos;
					}

					Vector3 distC = transform.localPosition - point1;
					float distC_len = distC.magnitude;
					// Within 0.5 of point1 the heading slerps from dir1 at the corner to dir2 at
					// 0.5 away, giving a rounded turn.
					if ((distC_len) < 0.5f)
					{
						float rate = distC_len / 0.5f;
						dir = Quaternion.Slerp(dir1, dir2, rate);
					}
					else
					{
						dir = dir2;
					}
					transform.localRotation = dir;

					yield return null;
				}
			}

			//---
			Play(ConstData.CHARA_MTN_STAND);
		}
	}
}
