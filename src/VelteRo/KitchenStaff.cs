/*
 * Runs a kitchen-staff avatar as a small state machine of WAIT, WALK and COOK. Loop runs a
 * coroutine for the current step each frame. A pending request in requestStep_ replaces the step
 * and throws away the running coroutine, and isSuspend_ pauses everything. Steps queue their next
 * step through RequestStep. OnRequestCook adds kitchen ids to a queue and asks for COOK. CookStep
 * runs to each kitchen's cook spot in order, reports to MainField, and then asks for WAIT.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{

	/*
	 * 厨房フロアスタッフクラス
	 */
	public class KitchenStaff : Avatar 
	{
		// スタッフの状態
		private enum Step
		{
			NONE,
			WAIT,			// 待つ
			WALK,			// 歩き
			COOK,			// 調理
		}
		// 現在状態
		private Step step_;
		// 要求状態
		private Step requestStep_;
		// 前の状態
		private Step prevStep_;

		// 連続的にぶつかった回数
		int buttingCount_;

		// 待ち時間
		float waitTime_;

		// 移動型アバター
		List<Avatar> walkingAvatars_;

		/*
		 * 状態の設定をする
		 */
		private void RequestStep(Step step)
		{
			// Only records the request. Loop switches step at its next check, so a step can call
			// this and then end.
			requestStep_ = step;
		}

		/*
		 * 初期化
		 */
		public void Init(AreaObject areaObject)
		{
			Init();

			areaObject_ = areaObject;

			// Starts in WAIT.
			step_ = Step.WAIT;
			requestStep_ = Step.NONE;
			prevStep_ = Step.NONE;
			
			// あたり判定に必要なタグとレイヤー
			tag = "Chara";
			SetCollider(true);

			buttingCount_ = 0;
		}

		/*
		 * 動き開始
		 */
		public void LoopStart()
		{
			coroutine_ = Loop();
			StartCoroutine(coroutine_);
			isInit = true;
		}

		/*
		 * 動作ループメソッド
		 */
		IEnumerator Loop()
		{
			while (true)
			{
				IEnumerator coroutine = null;
				switch (step_)
				{
				case Step.WAIT: coroutine = WaitStep(); break;
				case Step.WALK: coroutine = WalkStep(); break;
				case Step.COOK: coroutine = CookStep(); break;
				}
				// A NONE step has no coroutine, so the loop just waits a frame.
				if (coroutine == null)
				{
					yield return null;
					continue;
				}
				
				while (true)
				{
					// 中断状態なら
					if (isSuspend_)
					{
						yield return null;
						continue;
					}
					
					// 要求状態があれば
					if (requestStep_ != Step.NONE)
					{
						// The running step's coroutine is abandoned, and the outer loop starts the
						// requested step from the beginning.
						prevStep_ = step_;
						step_ = requestStep_;
						requestStep_ = Step.NONE;
						break;
					}
					
					// 次の行動をする
					if (!coroutine.MoveNext())
					{
						// A step that ends without a request is started again from the beginning
						// on the next pass.
						yield return null;
						break;
					}
					yield return null;
				}
			}
		}

		/*
		 * 待つ
		 */
		IEnumerator WaitStep()
		{
			waitTime_ = Util.RandFloat(2, 5);
			// 連続的にぶつかっていたら、待機時間を減らして離れるようにする
			waitTime_ /= buttingCount_ + 5 + 1;
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			while (true)
			{
				waitTime_ -= Time.deltaTime;
				if (waitTime_ <= 0)
				{
					// A wait that has run out leads to a walk.
					RequestStep(Step.WALK);
					break;
				}
				yield return null;
			}
		}

		/*
		 * 歩き
		 */
		IEnumerator WalkStep()
		{
			walkRootStep_ = 0;
			targetPosition_ = centerPos;
			// With no route, the step goes back to WAIT.
			if (!CheckWalkRandomRoot() || NextWalkRoot())
			{
				RequestStep(Step.WAIT);
				yield break;
			}
			
			// 目標を向く
			{
				IEnumerator coroutine = LookAtSlow(targetPosition_, 1);
				while (coroutine.MoveNext())
				{
					yield return null;
				}
			}
			
			bool isWalk = false;
			float startTime = Time.time;
			
			while(true)
			{
				// 2秒たってたらバンプカウントを0にして、
				// また自分の方向に歩いてこられるようにする
				if ((startTime + 2) <= Time.time)
				{
					// Walking for at least two seconds clears the near-collision count.
					buttingCount_ = 0;
				}
				
				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				if (dist < speed)
				{
					SetPosition(targetPosition_);
					if (NextWalkRoot())
					{
						// A completed route returns to WAIT and clears the count.
						RequestStep(Step.WAIT);
						buttingCount_ = 0;
						break;
					}
					
					// 目標を向く
					IEnumerator coroutine = LookAtSlow(targetPosition_, 1);
					while (coroutine.MoveNext())
					{
						yield return null;
					}
					
				} else
				{	
					// 移動型アバターの周囲にいたら立ち止まる
					if (walkingAvatars_ != null)
					{
						// これから移動する位置
						Vector3 fowardPos = MoveFowardPosition(speed);
						foreach(var item in walkingAvatars_)
						{
							if(this == item) continue;
							
							// Same blocking test as for floor staff. Here a block requests WAIT,
							// and WaitStep plays the stand animation.
							if (Vector3.Distance(fowardPos, item.transform.position) <= 0.8
								&& 0.8 < Vector3.Distance(transform.position, item.transform.position))
							{	
								RequestStep(Step.WAIT);
								buttingCount_ = Util.SmallOf(buttingCount_ + 1, 5);							
								yield break;
							}
						}
					}

					// 歩いてなかったら歩くモーションに再生
					if(!isWalk)
					{
						// Walk speed and animation are set only on the first moving frame of the
						// step.
						moveSpeed_ = mUtility_.move_default;
						CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
						isWalk = true;
					}
					
					Forward(speed);
				}
				
				yield return null;
			}
		}

		/*
		 * 移動型アバター設定
		 */
		public void SetWalkingAvatar(List<Avatar> avatars)
		{
			walkingAvatars_ = avatars;
		}


		/*
		 * 調理
		 */
		List<int> requestKitchens_ = new List<int>();
		/// <summary>
		/// The kitchen's facing in quarter turns, set by CheckWalkCookRoot and used when the staff
		/// arrives.
		/// </summary>
		int cookRotate_;
		IEnumerator CookStep()
		{
			MainField mainFiled = MainField.Get();
			while (0 < requestKitchens_.Count)
			{
				// The first queued kitchen is processed and stays queued until it is reached or
				// given up, so OnRequestCook can add more while this runs.
				int requestKitchen = requestKitchens_[0];

				walkRootStep_ = 0;
				targetPosition_ = centerPos;
				if (!CheckWalkCookRoot(requestKitchen))
				{
					// An unreachable kitchen is still reported to MainField with true, then
					// dropped.
					mainFiled.OnChangeKitchen(requestKitchen, true);
					requestKitchens_.RemoveAt(0);
					yield return null;
					continue;
				}

				NextWalkRoot();
				
				// The staff runs there at the cook speed instead of walking.
				moveSpeed_ = mUtility_.move_cook;
				CrossFade(ConstData.CHARA_MTN_RUN, 0.1f);
				while (true)
				{
					// 中断状態なら
					if (isSuspend_)
					{
						// Suspension pauses the run here as well, because this inner loop does not
						// return to Loop's check.
						yield return null;
						continue;
					}

					float speed = moveSpeed_ * Time.deltaTime;
					float dist = Distance(targetPosition_);
					if (dist < speed)
					{
						SetPosition(targetPosition_);
						if (NextWalkRoot())
						{
							// On arrival the staff turns to the kitchen's facing.
							transform.localEulerAngles = new Vector3(0, cookRotate_ * 90, 0);
							break;
						}

						//--- 目標を向く ---//
						LookAt(targetPosition_);
					}
					else
					{
						//--- 目標を向く ---//
						LookAt(targetPosition_);
						
						Forward(speed);
					}
					
					yield return null;
				}
				
				mainFiled.OnChangeKitchen(requestKitchen, true);
				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				requestKitchens_.RemoveAt(0);

				// 調理したら、一定時間ウロウロしない
				int wait = 30;
				// A pause of 30 frames, not seconds, before the next queued kitchen.
				while (0 < wait)
				{
					yield return null;
					wait -= 1;
				}
			}
			
			// Once the queue is empty, the step returns to WAIT.
			RequestStep(Step.WAIT);

		}

		/*
		 * 歩いて調理ルート作成
		 */
		bool CheckWalkCookRoot(int kitchen_id)
		{
			// 厨房出力位置取得
			int actionRoomX = 0;
			int actionRoomZ = 0;
			int actionRotate = 0;
			if (!areaObject_.SearchCookPosition(kitchen_id, ref actionRoomX, ref actionRoomZ, ref actionRotate)) 
			{
				return false;
			}

			// The cost map is built from the staff's own cell. WalkRoot then traces from the
			// kitchen, so the route comes out kitchen-first and is reversed below.
			CostMap costMap = areaObject_.CreateCostMap(intPosX, intPosZ);
			int maxCost = costMap.maxCost;
			if (maxCost <= 1)
			{
				return false;
			}
			targetLastPosition_ = new Vector3(actionRoomX + 0.5f, 0, actionRoomZ + 0.5f);
			cookRotate_ = actionRotate;
			walkRoot_ = costMap.WalkRoot(actionRoomX, actionRoomZ);

			// A route of one entry or none means the staff is already at the spot. It only turns,
			// and the false result makes CookStep report and drop the kitchen.
			if (walkRoot_.Count <= 1)
			{
				transform.localEulerAngles = new Vector3(0, actionRotate * 90, 0);
				return false;
			}
			// ２次配列を逆開始地点が最初なるようにして格納
			AreaSetting.ReverseWalkRoot(walkRoot_);
			return true;
		}
		/*
		 * 調理を要求する
		 */
		public void OnRequestCook(int kitchen_id)
		{
			// If COOK is already running, the running CookStep loop will also handle the new id.
			requestKitchens_.Add(kitchen_id);
			if (step_ != Step.COOK)
			{
				requestStep_ = Step.COOK;
			}
		}

		/*
		 * 調理要求をすべてクリア
		 */
		public void OnRequestCookReset()
		{
			// Empties the queue and asks for WAIT, which makes Loop abandon a running CookStep at
			// its next check.
			requestKitchens_.Clear();
			requestStep_ = Step.WAIT;
		}

		/*
		 * 調理中なら
		 */
		public bool IsRequestCook()
		{
			// Also true while COOK is only requested and has not started yet.
			return step_ == Step.COOK || requestStep_ == Step.COOK;
		}

		
		/*
		 * モデルの読み込み
		 */
		public IEnumerator LoadModel(MonoBehaviour mono, int _chara_id, int avatar_id)
		{
			// Stores chara_id before loading the model.
			chara_id = _chara_id;
			CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
			modelSetting.shadow = true;
			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, modelSetting));
		}
	}

}
