/*
 * Drives one dance-event audience avatar from arrival to exit. Init records the spawn point and
 * the spot to walk to, and LoopStart runs Loop as a coroutine. The avatar walks in and then mills
 * around that spot. A Touch call switches status to TOUCH, and the walking loops check for that
 * every frame. The avatar then reacts, runs toward the stage, cheers, credits points and skips
 * back to where it started, after which Loop sets FINISH. LateUpdate keeps the single emotion
 * balloon placed over the avatar, and each Create…Balloon call replaces the previous balloon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using VelteRo;

namespace VelteRo
{
	/*
	 * ダンスイベント用観客クラス
	 */
	public class DanceEventClient : Avatar
	{
		// 状態
		public enum Status
		{
			WALK_IN,		// 歩いて入ってきた状態
			TOUCH,			// タッチされた状態
			WALK_OUT,		// 歩いて出ていく状態
			FINISH,			// 終了した状態
		}
		// プロパティ
		public Status status { get ; private set; }
		public int event_id { get; private set; }
		public int clientIndex { get; private set; }

		// 開始地点
		private Vector3 startPos_;
		// 移動目標地点
		private Vector3 targetPos_;
		// タッチエフェクトデリゲート
		public delegate void TouchEffect();
		private TouchEffect touchEffect_;
		// アップデート内アクションデリゲート
		private delegate void UpdateAction();
		private List<UpdateAction> updateActions_ = new List<UpdateAction>();
		// 感情バルーン
		private RectTransform emotionBalloonRect_;
		private Vector3 emotionPos_;

		/*
		 * 初期化 
		 */
		public void Init(AreaObject areaObject, Vector3 targetPos, int _event_id, int _client_id, int index)
		{
			// Base initialisation runs first so the fields below are not overwritten by it.
			Init();

			status = Status.WALK_IN;

			areaObject_ = areaObject;
			// The current transform position becomes the return point for WalkOutStep, so the
			// object must already be placed before Init is called.
			startPos_ = transform.position;
			targetPos_ = targetPos;
			event_id = _event_id;
			client_id = _client_id;
			clientIndex = index;

			// Cleared here so that the first Touch call after Init is accepted.
			isTouch = false;

			// あたり判定に必要なタグとレイヤー
			tag = "EventClient";
			// The client layer and the "EventClient" tag together make the avatar hittable by the
			// touch check. Touch later moves it to layer 0.
			Util.SetLayer(gameObject, ConstData.clientLayerName);
			// Enables the collider that the touch hit test relies on.
			SetCollider(true);
		}

		/*
		 * 解放
		 */
		public override void Release()
		{
			// Base cleanup runs before the balloon is destroyed, so no emotion balloon object is
			// left behind when the avatar is released.
			base.Release();

			ReleaseEmotionBalloon();
		}

		/*
		 * 動き開始
		 */
		public void LoopStart()
		{
			// The coroutine is kept in coroutine_ so the base class can refer to the running loop.
			coroutine_ = Loop();
			StartCoroutine(coroutine_);
			isInit = true;
		}

		/*
		 * 毎Update事に呼ばれる
		 */
		void LateUpdate()
		{
			// LateUpdate runs after this frame's coroutine steps have moved the avatar. The
			// balloon placement below therefore uses the position reached in this frame.
			foreach (var action in updateActions_)
			{
				action();
			}

			// 感情バルーン更新
			UpdateEmotionBalloon();
		}

		/*
		 * 動作ループメソッド
		 */
		IEnumerator Loop()
		{
			// 歩いてくる
			yield return StartCoroutine(WalkInStep());

			// 状態を終了にする
			status = Status.FINISH;
		}

		/*
		 * 歩いてくる
		 */
		IEnumerator WalkInStep()
		{	
			// 指定位置まで動く
			targetPosition_ = targetPos_;
			// Walk speed comes from master data, which gives every client the same pace.
			moveSpeed_ = mUtility_.move_default;
			CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
			// Sets up the walk-in rigidbody settings before the avatar starts moving.
			SetRigidBodyWalkIn();

			// The loop ends either when a touch changes status or when the avatar arrives.
			while (true)
			{	
				// 状態が変更待ち状態なら
				if (status != Status.WALK_IN) break;

				// Per-frame step length. At a speed of 2 and deltaTime 0.02, the step is 0.04, so
				// arrival counts once the avatar is within 0.08.
				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				// Twice the step is used as the threshold so that the last step cannot carry the
				// avatar past the target.
				if (dist < speed * 2) break;

				// The avatar turns toward the target every frame, so it keeps heading toward the
				// spot while stepping forward.
				LookAt(targetPosition_);
				Forward(speed);
				yield return null;
			}

			// タッチされたか
			if (status == Status.TOUCH)
			{
				// A touch during the walk-in goes straight to the fever sequence and skips idling.
				yield return StartCoroutine(FeverStep());
			}
			else
			{
				// 離れた場所をうろうろする
				yield return StartCoroutine(RandomWalkStep());
			}
		}

		/*
		 * その場でうろうろする
		 */
		IEnumerator RandomWalkStep()
		{
			// Alternates standing for 1.5 to 3 s with walking for 1 to 2 s. Leaving WALK_IN at any
			// point sets isExit, which ends both inner loops and the outer loop.
			bool isExit = false;
			while (!isExit)
			{
				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				SetRigidBodyDefault();

				// The stand phase ends at an absolute Time.time deadline.
				float wait = Time.time + Util.RandFloat(1.5f, 3);
				while (Time.time < wait)
				{
					// 状態が変更待ち状態なら
					if (status != Status.WALK_IN)
					{
						isExit = true;
						break;
					}
					yield return null;
				}
				// Stops here so the avatar does not start another walk after a touch.
				if (isExit) break;

				// ランダムな場所へ移動する
				targetPosition_ = new Vector3(targetPos_.x, 0, targetPos_.z);
				targetPosition_.x += Util.RandFloat(-1, 1);
				targetPosition_.z += Util.RandFloat(-1, 1);
				moveSpeed_ = mUtility_.move_default;
				CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
				SetRigidBodyWalk();
				// The heading is set once. The walk then lasts walkTime seconds rather than ending
				// on arrival at the point.
				LookAt(targetPosition_);

				float walkTime = Util.RandFloat(1, 2);
				while (0 < walkTime)
				{
					// 状態が変更待ち状態なら
					if (status != Status.WALK_IN)
					{
						isExit = true;
						break;
					}

					walkTime -= Time.deltaTime;
					float speed = moveSpeed_ * Time.deltaTime;
					float dist = Distance(targetPosition_);

					Forward(speed);

					yield return null;
				}
			}

			// タッチされたか
			if (status == Status.TOUCH)
			{
				// Only a touch continues into FeverStep. Otherwise the coroutine ends and Loop
				// marks the client FINISH.
				yield return StartCoroutine(FeverStep());
			}
		}

		/*
		 * タッチ
		 */
		public bool isTouch { get; private set; }
		/// <summary>
		/// Only the first call takes effect, guarded by isTouch. The status change is picked up by
		/// the running walk loop on its next frame, and the effect delegate is kept until FeverStep
		/// arrives at the stage.
		/// </summary>
		public void Touch(TouchEffect touchEffect)
		{
			if (!isTouch)
			{
				isTouch = true;

				// ダンスイベント中は移動可能エリア取得時に対象外レイヤー
				SetLayer(0);
				status = Status.TOUCH;
				touchEffect_ = touchEffect;
			}
		}
		/*
		 * フィーバー
		 */
		IEnumerator FeverStep()
		{
			MDanceClient.One mDanceClient = masterData_.mDanceClient.Get(client_id);

			// 反応バルーンをだす
			CreateTouchBalloon();

			// 反応させる
			Play(ConstData.CHARA_MTN_AUDIENCE);
			// The reaction balloon and animation last 0.6 s before the run begins.
			yield return new WaitForSeconds(0.6f);

			// バルーンリソースの解放
			ReleaseEmotionBalloon();

			// タッチしたら場所まで走る
			targetPosition_ = new Vector3(0, 0, 0);
			// The avatar runs at the fever speed toward the world origin, using the dash rigidbody
			// settings.
			moveSpeed_ = mUtility_.move_fever;
			CrossFade(ConstData.CHARA_MTN_RUN, 0.1f);
			SetRigidBodyDash();

			while (true)
			{
				LookAt(targetPosition_);

				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				// The avatar stops 8 units short of the origin, so touched clients gather around
				// the centre at that distance instead of on one point.
				if (dist < 8) break;	// 8の位置で止まる
				
				Forward(speed);
				yield return null;
			}

			// 興奮バルーン生成
			CreateLiveBalloon();

			// 興奮させる
			CrossFade(ConstData.CHARA_MTN_STAND_LIVE3, 0.1f);
			// The no-move rigidbody setting holds the avatar still while it cheers.
			SetRigidBodyNoMove();

			// 終わり時エフェクトを出す
			if (touchEffect_ != null) touchEffect_();

			// 応援ポイントの加算
			userData_.TapDanceClient(clientIndex);

			// The cheer lasts 2.5 s, after which the avatar walks out.
			yield return new WaitForSeconds(2.5f);
			
			yield return StartCoroutine(WalkOutStep());
		}

		/*
		 * 歩いて帰る
		 */
		IEnumerator WalkOutStep()
		{
			// Until Loop sets FINISH after this step, IsFinish stays false while the avatar walks
			// out.
			status = Status.WALK_OUT;

			CreateWalkoutBalloon();

			// 開始地点まで帰る
			moveSpeed_ = mUtility_.move_walkout;
			CrossFade(ConstData.CHARA_MTN_SKIP, 0.1f);
			FacePlay(ConstData.CHARA_FACE_MTN_SMILE);
			SetRigidBodyDash();
			targetPosition_ = startPos_;

			// Returns to startPos_ but gives up after 10 s, so a blocked avatar still reaches
			// FINISH.
			float wait = 10f;
			while (0 < wait)
			{
				wait -= Time.deltaTime;
				LookAt(targetPosition_);

				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				// Arrival is tested against one frame's step, so the avatar stops within one step
				// of the start point.
				if (dist < speed) break;
				
				Forward(speed);
				yield return null;
			}
		}

		//------ 位置調整 ------
		/*
		 * 立ち位置を強制的に目標位置にする
		 */
		public void InstantSet()
		{
			// Places the avatar directly on the walk-in target without walking.
			SetPosition(targetPos_);
		}

		/*
		 * タッチバルーン生成
		 */
		void CreateTouchBalloon()
		{
			// Any existing balloon is destroyed first, so at most one emotion balloon exists at a
			// time.
			ReleaseEmotionBalloon();
			GameObject prefab = Resources.Load<GameObject>(FileName.Resource_DanceTouchReaction);
			GameObject go = Util.InstantiateGameObject(prefab);
			emotionBalloonRect_ = go.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			// Offset from the avatar's position, used each frame by UpdateEmotionBalloon to place
			// the balloon up and to the side of the head.
			emotionPos_ = new Vector3(0.5f, 2, 0);
		}

		/*
		 * 興奮バルーン生成
		 */
		void CreateLiveBalloon()
		{
			ReleaseEmotionBalloon();
			GameObject prefab = Resources.Load<GameObject>(FileName.Resource_DanceLively);
			GameObject go = Util.InstantiateGameObject(prefab);
			emotionBalloonRect_ = go.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			emotionPos_ = new Vector3(0, 1.5f, 0);
		}

		/*
		 * 退散バルーン生成
		 */
		void CreateWalkoutBalloon()
		{
			ReleaseEmotionBalloon();
			GameObject prefab = Resources.Load<GameObject>(FileName.Resource_DanceWalkOut);
			GameObject go = Util.InstantiateGameObject(prefab);
			emotionBalloonRect_ = go.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			emotionPos_ = new Vector3(0.5f, 2, 0);
		}

		/*
		 * バルーン更新
		 */
		void UpdateEmotionBalloon()
		{
			// Returns early when no balloon exists, for example after ReleaseEmotionBalloon or
			// before the first Create call.
			if (null == emotionBalloonRect_) return;

			// The world point above the avatar goes through convertPosition, the delegate set with
			// SetBalloonParent, to get a position in the balloon parent's space.
			emotionBalloonRect_.position = convertPosition(transform.position + emotionPos_);
			// The scale follows the camera each frame, so the balloon's size keeps up with camera
			// zoom.
			emotionBalloonRect_.localScale = Util.ScreenOrthoScaleVector(camera_);
		}
		/*
		 * バルーン解放
		 */
		void ReleaseEmotionBalloon()
		{
			if (null != emotionBalloonRect_)
			{
				Util.DestroyGameObject(emotionBalloonRect_.gameObject);
				// The field is cleared so that UpdateEmotionBalloon stops and a second release
				// does nothing.
				emotionBalloonRect_ = null;
			}
		}

		/*
		 * モデルの読み込み
		 */
		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
			// Loads the avatar model with shadows enabled, as a child of this transform.
			modelSetting.shadow = true;
			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, transform, modelSetting));
		}
	}

}
