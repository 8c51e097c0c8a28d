/*
 * Moves a uniform floor-staff avatar through an endless cycle of waiting, walking a random route
 * and sometimes talking. buttingCount_ counts stops caused by nearly running into other walking
 * avatars. It shortens waits, lowers the chance of talking, and is reset after two seconds of
 * walking or when a route is completed. A separate set of members handles furniture actions.
 * CheckActionMove finds an action cell in a furniture footprint and plans a route to it.
 * ActionMoveStep follows that route, and ActionStep plays the character and furniture animations
 * together until both finish.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using VelteRo;

namespace VelteRo
{

	/*
	 * 制服フロアスタッフクラス
	 */
	public class FreeStaff : Avatar 
	{
	
		// 連続的にぶつかった回数
		int buttingCount_;

		// 待ち時間
		float waitTime_;

		// 移動型アバター
		List<Avatar> walkingAvatars_;

		// アクション予約場所
		FieldObject targetFiledObj_;
		// アクション予約場所到達時の角度
		int actionRotate_;
		// アクションキャラクターモーション名
		string actionName_;
		// モーション中継
		ObjectAction objectAction_;

		/*
		 * 初期化
		 */
		public void Init(AreaObject areaObject)
		{
			Init();

			areaObject_ = areaObject;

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
				// 待つ
				IEnumerator wait = WaitStep();
				// Each sub-step is advanced by hand with MoveNext, and each advance costs one
				// frame.
				while (wait.MoveNext())
				{
					yield return null;
				}

				// 歩き
				IEnumerator walk = WalkStep();
				while (walk.MoveNext())
				{
					yield return null;
				}

				// チュートリアル中は喋らない
				if(userData_.isTutorial)continue;

				// ぶつかった回数に応じて喋る確率を下げる
				if (Util.RandInt(0, 4 + buttingCount_ * 2) == 0)
				{
					// 話す
					IEnumerator talk = TalkStep();
					while (talk.MoveNext())
					{
						yield return null;
					}
				}
			}
		}

		/*
		 * 待つ
		 */
		IEnumerator WaitStep()
		{
			// The base wait is 2 to 5 s.
			waitTime_ = Util.RandFloat(2, 5);
			// 連続的にぶつかっていたら、待機時間を減らして離れるようにする
			waitTime_ /= buttingCount_ * 5 + 1;
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			while (0 < waitTime_)
			{
				yield return null;
				waitTime_ -= Time.deltaTime;
			}
		}

		/*
		 * 待ちの終了通知
		 */
		public void OnWaitEnd()
		{
			// The running WaitStep ends at its next check.
			waitTime_ = 0;
		}

		/*
		 * 歩き
		 */
		IEnumerator WalkStep()
		{
			walkRootStep_ = 0;
			targetPosition_ = centerPos;
			// Ends at once if no random route exists or if NextWalkRoot already reports the route
			// as finished.
			if (!CheckWalkRandomRoot() || NextWalkRoot())
			{
				yield break;
			}

			// 目標を向く
			{
				// The avatar turns gradually toward the first waypoint before it starts walking.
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
				// When the remaining distance is less than one step, the avatar snaps to the
				// waypoint instead of overshooting it.
				if (dist < speed)
				{
					SetPosition(targetPosition_);
					if (NextWalkRoot())
					{
						// A completed route also clears the near-collision count.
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
						
							// The step is blocked if it would end within 0.8 of another avatar
							// that is still more than 0.8 away. An avatar already within 0.8 is
							// ignored, so two overlapping avatars can still separate.
							if (Vector3.Distance(fowardPos, item.transform.position) <= 0.8
								&& 0.8 < Vector3.Distance(transform.position, item.transform.position))
							{	
								// 歩いて止まった時は立ち止まるモーションに再生
								if(isWalk) CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
								// The count grows by one per block, limited through SmallOf
								// against 5.
								buttingCount_ = Util.SmallOf(buttingCount_ + 1, 5);							
								yield break;
							}
						}
					}

					// 歩いてなかったら歩くモーションに再生
					if(!isWalk)
					{
						// Walk speed and animation are set only on the first moving frame of this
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
		 * アクション管理
		 */
		public bool CheckActionMove(FieldObject filedObj)
		{
			int actionRoomX = 0;
			int actionRoomZ = 0;
			int actionRotate = 0;
			bool isFound = false;

			int tempX = filedObj.pos_x;
			int tempZ = filedObj.pos_z;
			// The footprint is scanned with one extra cell on each axis. statusMapLand is indexed
			// [z, x].
			int width = filedObj.size_x + 1;
			int height = filedObj.size_z + 1;
			for(int i=tempZ; i<(tempZ+height) && !isFound; i++){
				for(int j=tempX; j<(tempX+width); j++){
					int actionNum = areaObject_.statusMapLand[i,j];
					// The first cell holding an ACTION_0–ACTION_270 value is chosen. Its offset
					// from ACTION_0 is the quarter-turn count, and isFound stops the outer loop.
					if(MInteriorFigureType.Type.ACTION_0 <= actionNum && actionNum <= MInteriorFigureType.Type.ACTION_270){
						actionRoomX = j;
						actionRoomZ = i;
						actionRotate = actionNum - MInteriorFigureType.Type.ACTION_0;
						isFound = true;
						break;
					}
				}
			}
			if(!isFound) return false;

			if(CheckActionRoot(actionRoomX,actionRoomZ)){
				targetFiledObj_ = filedObj;
				// Adding 0.5 puts the target at the centre of the action cell.
				targetLastPosition_.x = actionRoomX + 0.5f;
				targetLastPosition_.z = actionRoomZ + 0.5f;
				// The furniture's rotation and the cell's rotation add up modulo 4. For example, 3
				// + 2 gives 1, which is 90 degrees in ActionStep.
				actionRotate_ = (filedObj.rotate + actionRotate) % 4;
				// The character animation name comes from the furniture's master data.
				actionName_ = masterData_.mInterior.Get(filedObj.interior_id).action;
				return true;
			}
			return false;
		}

		/*
		 * ルート作成
		 */
		bool CheckActionRoot(int targetX, int targetZ)
		{
			// 座標取得
			int tempPosX = (int)transform.localPosition.x;
			int tempPosZ = (int)transform.localPosition.z;

			// 向かう場所
			if(tempPosX==targetX && tempPosZ==targetZ){
				// When already on the target cell the route is empty and the check still succeeds.
				walkRoot_.Clear();
				return true;
			}
			else{
				// The cost map is built from the target, and a maxCost of 1 or less counts as
				// unreachable. WalkRoot then traces a route from the current cell.
				CostMap costMap = areaObject_.CreateCostMap(targetX, targetZ);
				int maxCost = costMap.maxCost;
				if (maxCost <= 1)
				{
					return false;
				}
				walkRoot_ = costMap.WalkRoot(tempPosX, tempPosZ);
				return true;
			}
		}

		/*
		 * アクションまで移動
		 */
		IEnumerator ActionMoveStep()
		{
			walkRootStep_ = 0;
			targetPosition_ = centerPos;
			// Loads the first waypoint into targetPosition_.
			NextWalkRoot();
			
			moveSpeed_ = mUtility_.move_default;
			CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
			while (true)
			{
				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				if (dist < speed)
				{
					SetPosition(targetPosition_);
					if (NextWalkRoot())
					{
						break;
					}

					//--- 目標を向く ---//
					LookAt(targetPosition_);
				}
				else
				{
					//--- 目標を向く（キャラがゆっくり回りながら目標に向かう他の関数LookAtSlowは目標設定のタイミングが合わないため別の関数を使用） ---//
					LookAt(targetPosition_);
					
					Forward(speed);
				}

				yield return null;
			}
		}
		
		
		/*
		 * ObjectActionシーンセット
		 */
		public void onObjectActionSceneSet (ObjectAction objectAction)
		{
			objectAction_ = objectAction;
		}
		
		
		/*
		 * 対象家具の座標へとき
		 */
		IEnumerator ActionStep()
		{	
			//--- キャラクターアクション開始 ---//
			Play(actionName_);
			//--- 家具アクション開始 ---//
			var objAnims = targetFiledObj_.obj.transform.GetComponentsInChildren<Animator>(true);
			// Starts the "Play" state on every Animator under the furniture, including inactive
			// ones.
			if(objAnims!=null){
				foreach(var a in objAnims){
					a.Play("Play");
				}
			}
			
			//--- キャラクター設定 ---//
			transform.localPosition = targetLastPosition_;
			transform.localEulerAngles = new Vector3 (0, actionRotate_ * 90, 0);

			//--- 終了判定用ループ処理開始 ---//
			float waitLimit = 10;
			// Waits until both the character and the furniture animations have finished, for 10 s
			// at most.
			while (0 < waitLimit)
			{
				bool isAnimEnd = true;

				//--- キャラクターアニメの判定 ---//
				if(!IsMotionName(actionName_) || !IsMotionEnd()){
					isAnimEnd = false;
				}
				
				//--- 家具の判定 ---//
				if(isAnimEnd && objAnims!=null){
					foreach(var a in objAnims){
						var info = a.GetCurrentAnimatorStateInfo(0);
						// A furniture animator counts as done only when it is in "Play" and
						// normalizedTime has reached 1.
						if(!info.IsName("Play") || info.normalizedTime < 1){
							isAnimEnd = false;
							break;
						}
					}
				}
				
				if(isAnimEnd){
					break;
				}
				
				yield return null;
				waitLimit -= Time.deltaTime;
			}
			
			// Clears the reserved furniture, and every furniture animator goes back to "Wait".
			targetFiledObj_ = null;
			if(objAnims!=null){
				foreach(var a in objAnims){
					a.Play("Wait");
				}
			}
		}
		
		
		/*
		 * ObjectActionシーンクリア
		 */
		public void OnObjectActionClear ()
		{
		}
		

		/*
		 * 会話
		 */
		IEnumerator TalkStep()
		{
			// 会話リスト
			var list = masterData_.mCharaFreeTalk.Get(chara_id, MCharaFreeTalk.TalkType.FREE_STAFF);
			// With no talk lines for this character, the step falls back to one more wait.
			if (list.Count <= 0)
			{
				IEnumerator waitStep = WaitStep();
				while (waitStep.MoveNext())
				{
					yield return null;
				}
				yield break;
			}

			// Picks a random talk line. The balloon stays up for that line's second value, in
			// seconds.
			MCharaFreeTalk.One talkOne = list[Util.RandInt(0, list.Count-1)];
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			CreateTextBalloon(talkOne.talk);

			{
				float wait = (float)talkOne.second;
				while (0 < wait)
				{
					yield return null;
					wait -= Time.deltaTime;
				}
			}

			// The text balloon is removed once the display time has passed.
			ReleaseTextBalloon();
		}

		/*
		 * モデルの読み込み
		 */
		public IEnumerator LoadModel(MonoBehaviour mono, int _chara_id, int avatar_id)
		{
			// Stores chara_id, which TalkStep uses to look up talk lines.
			chara_id = _chara_id;
			CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
			modelSetting.shadow = true;
			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, modelSetting));
		}

	}

}
