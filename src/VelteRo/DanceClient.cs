/*
 * Runs one audience avatar at a live show: it walks toward its target, may be revealed in costume,
 * idles and wanders nearby, and when touched runs toward the world origin, fires a fever effect,
 * records the tap and walks back out. The Status property is shared across coroutines and outside
 * calls: ApperStep and Touch change it, and WalkInStep and RandomWalkStep poll it each frame to
 * pause or break. Loop waits on WalkInStep, which chains into RandomWalkStep or FeverStep and on
 * to WalkOutStep, before setting FINISH. The per-client UserData.DanceClient record carries the
 * is_apper, is_touch and is_drop flags. LateUpdate runs registered per-frame actions and keeps the
 * emotion balloon placed over the avatar.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	// ライブ用
	public class DanceClient : Avatar
	{
		public enum Status
		{
			WALK_IN,	// 歩いてくる
			APPER_WAIT,
			APPER,		// 衣装登場演出
			TOUCH,		// タッチされた
			WALK_OUT,	// 歩いて去る
			FINISH,		// 完了
		}
		public Status status { get; private set; }
		/// <summary>
		/// Index into userData_.danceClientList; Init, Touch, FeverStep and ApperStep all read the
		/// record at this index.
		/// </summary>
		public int clientIndex { get; private set; }	//何番目のダンスクライアントか

		/// <summary>
		/// Position at Init, used later as the walk-out destination.
		/// </summary>
		private Vector3 startPos_;
		private Vector3 targetPos_;

        /// <summary>
        /// Non-null only for a character that has not yet appeared; WalkInStep uses this to decide
        /// whether to run the appearance, and Apper destroys it.
        /// </summary>
        private MeshRenderer mesh_;

        //touch
        private TouchEffect touchEffect_;

        //emotion
        private RectTransform emotionBalloonRect_;
		private Vector3 emotionPos_;

		public void Init (AreaObject areaObject, Vector3 targetPos, int index)
		{
			// Runs the base Init before any of this object's state is set.
			Init();

			status = Status.WALK_IN;
			areaObject_ = areaObject;

			startPos_ = this.transform.position;
			targetPos_ = targetPos;
			clientIndex = index;


			UserData.DanceClient data = userData_.danceClientList[clientIndex];

			//クライアントの設定
			client_id = data.client_id;
			chara_id = masterData_.mDanceClient.Get(client_id).chara_id;
			// Marks the shared record so non-character clients can be touched straight away.
			if (chara_id <= 0) data.is_apper = true;	//キャラじゃなかったら最初から服を着てる

			//キャラだったら
            if (0 < chara_id && !data.is_apper)
            {
            	mesh_ = this.gameObject.AddComponent<MeshRenderer>();
            }

            //touch反応を受け付けるようにしておく
            tag = "Client";
            Util.SetLayer(this.gameObject, ConstData.clientLayerName);
			SetCollider(true);
		}

		public override void Release ()
		{
			base.Release();
			// The emotion balloon is not covered by the base release, so it is destroyed here.
			ReleaseEmotionBalloon();
		}


		// ループ開始
		public void LoopStart ()
		{
			coroutine_ = Loop();
			StartCoroutine(coroutine_);
			isInit = true;
		}

		// 更新終了後
		private void LateUpdate ()
		{
			// Actions registered by ApperStep run here each frame, after movement has been
			// applied.
			foreach (UpdateAction action in updateActions_)
			{
				action();
			}

			UpdateEmotionBalloon();
		}

		// ループ
		private IEnumerator Loop ()
		{
			// 入ってくる
			yield return StartCoroutine(WalkInStep());


			// Set only once the whole walk-in chain, including any fever and walk-out, has
			// returned.
			status = Status.FINISH;
		}

        // appar(chara)
        private void Apper ()
        {   
			// APPER_WAIT holds WalkInStep in its wait loop until ApperStep sets APPER and then
			// WALK_IN, or another status change occurs.
			status = Status.APPER_WAIT;
			Util.DestroyAny(mesh_);
			mesh_ = null;
        }

        // 入ってくる
        private IEnumerator WalkInStep ()
		{
			targetPosition_ = targetPos_;
			moveSpeed_ = mUtility_.move_default;
			
			//待機中
			CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
			SetRigidBodyWalkIn();

			while (true)
			{
				// Walking pauses while ApperStep plays, then resumes.
				while (status == Status.APPER)
				{
					yield return null;
				}

				//服が出る前にタッチされたら
				if (status != Status.WALK_IN && status != Status.APPER_WAIT)
				{
					break;
				}

				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				// Stops once within two frames' step of the target.
				if ( dist < speed * 2f ) break;
				LookAt(targetPosition_);
				Forward(speed);

				yield return null;
			}

			//現れる場合
			if (mesh_ != null)
			{
				//立ち
				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				Apper();
			}

			//服を切るまで待ち
			while (status == Status.APPER_WAIT || status == Status.APPER)
				yield return null;

			//ランダムに歩く
			if (status == Status.TOUCH)
				yield return StartCoroutine(FeverStep());
			else
				yield return StartCoroutine(RandomWalkStep());
		}

        // ランダムに歩く
        private IEnumerator RandomWalkStep ()
		{
			while (true)
			{
				//立ち
				CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
				SetRigidBodyDefault();

				//待つ
				{
					// Idles for 1.5 to 3 seconds; if the status leaves WALK_IN during the wait,
					// the loop ends early.
					float wait = Time.time + Util.RandFloat(1.5f, 3f);
					while (Time.time < wait && status == Status.WALK_IN)
						yield return null;
					if (Time.time < wait) break;
				}


				//少し歩き移動目標を決める
				targetPosition_ = new Vector3(targetPos_.x, 0, targetPos_.z);
				targetPosition_.x += Util.RandFloat(-1f, 1f);
				targetPosition_.z += Util.RandFloat(-1f, 1f);
				moveSpeed_ = mUtility_.move_default;

				//向く
				CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
				SetRigidBodyWalk();
				LookAt(targetPosition_);

				//歩く
				float walkTime = Util.RandFloat(1f, 2f);
				while (0f < walkTime && status == Status.WALK_IN)
				{
					walkTime -= Time.deltaTime;
					float speed = moveSpeed_ * Time.deltaTime;
					float dist = Distance(targetPosition_);
					Forward(speed);

					yield return null;
				}
				// A walk cut short by a status change ends the wandering.
				if (0f < walkTime) break;
			}

			//タッチに上書きされたら
			if (status == Status.TOUCH)
				yield return StartCoroutine(FeverStep());
		}

		//呼ばれたらfeverStepに移行
		public void Touch (TouchEffect touchEffect)
		{
			// Only the first touch on an appeared client counts; it marks the record and moves the
			// avatar off the client layer to layer 0.
			UserData.DanceClient data = userData_.danceClientList[clientIndex];

			//すでにタッチされていたかどうか

			if (data.is_apper && !data.is_touch)
			{
				//タッチ属性に変更
				data.is_touch = true;
				SetLayer(0);

				status = Status.TOUCH;
				touchEffect_ = touchEffect;
			}
		}

		// フィーバー
		private IEnumerator FeverStep ()
		{
			//タッチデータ取得
			UserData.DanceClient data = userData_.danceClientList[clientIndex];

			//クライアントデータ取得
			MDanceClient.One mClient = masterData_.mDanceClient.Get(client_id);

			//exml
			CreateTouchBalloon();

			Play(ConstData.CHARA_MTN_AUDIENCE);

			yield return new WaitForSeconds(0.6f);

			//exml kwsk
			ReleaseEmotionBalloon();

			// Runs at fever speed toward the world origin until within 8 units.
			targetPosition_ = new Vector3(0, 0, 0);
			moveSpeed_ = mUtility_.move_fever;
			CrossFade(ConstData.CHARA_MTN_RUN, 0.1f);
			SetRigidBodyDash();

			while (true)
			{
				//向く
				LookAt(targetPosition_);

				//歩く
				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				if (dist < 8f) break;

				Forward(speed);

				yield return null;
			}

			//ライブモーション
			CreateLiveBalloon();
			CrossFade(ConstData.CHARA_MTN_STAND_LIVE3, 0.1f);
			SetRigidBodyNoMove();

			//フィーバーエフェクト再生
			if(touchEffect_ != null)
			{
				// The effect is the callback passed to Touch, if any.
				touchEffect_.Invoke();
			}

			//ここでQTEに加算
			userData_.TapDanceClient(this.clientIndex);
			//クライアント状態を更新
			data.is_drop = true;
			yield return new WaitForSeconds(2.5f);	//モーション用

			yield return StartCoroutine(WalkOutStep());
		}

		// 離れる
		private IEnumerator WalkOutStep ()
		{
			status = Status.WALK_OUT;

			//退店
			CreateWalkoutBalloon();
			moveSpeed_ = mUtility_.move_walkout;
			CrossFade(ConstData.CHARA_MTN_SKIP, 0.1f);
			FacePlay(ConstData.CHARA_FACE_MTN_SMILE);
			SetRigidBodyDash();

			// Heads back to the start for up to 10 seconds, stopping early within one step.
			targetPosition_ = startPos_;

			float wait = 10f;
			while (0f < wait)
			{
				wait -= Time.deltaTime;

				//向く
				LookAt(targetPosition_);

				//歩く
				float speed = moveSpeed_ * Time.deltaTime;
				float dist = Distance(targetPosition_);
				if (dist < speed)
					break;
				Forward(speed);

				yield return null;
			}
		}

		public void InstantSet ()
		{
			// Puts the client straight at its target position.
			SetPosition(targetPos_);
		}
		
		// 衣装登場演出
		public IEnumerator ApperStep ()
		{
			// Stops the client, turns it to the camera, shows a random appearance line for 3
			// seconds, turns it back toward its target and then resumes the walk-in by setting
			// WALK_IN.
			status = Status.APPER;
			SetRigidBodyNoMove();

			MDanceClient.One mClient = masterData_.mDanceClient.Get(client_id);
			List<string> texts = mClient.apper_texts;

			UserData.DanceClient data = userData_.danceClientList[clientIndex];

			//モーションはこれ使う
			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			yield return StartCoroutine(LookAtSlow(camera_.transform.position, 1f));

			CrossFade(ConstData.CHARA_MTN_STAND_LIVE3, 0.1f);
			CreateTextBalloon(texts[Util.RandInt(0, texts.Count-1)]);
			// Registered so the text balloon follows the avatar in LateUpdate during the 3
			// seconds, then removed.
			UpdateAction updateAction = () => {
				UpdateTextBalloon();
			};
			updateActions_.Add(updateAction);
			yield return new WaitForSeconds(3f);
			updateActions_.Remove(updateAction);
			ReleaseTextBalloon();

			CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			yield return StartCoroutine(LookAtSlow(targetPosition_, 1f));

			CrossFade(ConstData.CHARA_MTN_WALK, 0.1f);
			SetRigidBodyWalkIn();

			// Marking the record lets later touches register.
			data.is_apper = true;
			status = Status.WALK_IN;
		}

		//タッチエモーション
		private void CreateTouchBalloon()
		{
			//今出しているものを消下
			ReleaseEmotionBalloon();

			GameObject touchReactionPrefab = Resources.Load<GameObject>(FileName.Resource_DanceTouchReaction);
			//吹き出し作成
			GameObject touchReaction = Util.InstantiateGameObject(touchReactionPrefab);
			emotionBalloonRect_ = touchReaction.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			// Each balloon type keeps its own offset above the avatar, applied in
			// UpdateEmotionBalloon.
			emotionPos_ = new Vector3(0.5f, 2f, 0f);
		}

		//ライブエモーション
		private void CreateLiveBalloon()
		{
			//今出しているものを消下
			ReleaseEmotionBalloon();

			GameObject liveReactionPrefab = Resources.Load<GameObject>(FileName.Resource_DanceLively);
			//吹き出し作成
			GameObject touchReaction = Util.InstantiateGameObject(liveReactionPrefab);
			emotionBalloonRect_ = touchReaction.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			emotionPos_ = new Vector3(0.0f, 1.5f, 0f);
		}

		//退場エモーション
		private void CreateWalkoutBalloon()
		{
			//今出しているものを消下
			ReleaseEmotionBalloon();

			GameObject walkoutReactionPrefab = Resources.Load<GameObject>(FileName.Resource_DanceWalkOut);
			//吹き出し作成
			GameObject walkoutReaction = Util.InstantiateGameObject(walkoutReactionPrefab);
			emotionBalloonRect_ = walkoutReaction.GetComponent<RectTransform>();
			emotionBalloonRect_.SetParent(balloonParent_);
			emotionPos_ = new Vector3(0.5f, 2f, 0f);
		}

		// 感情吹き出し更新
		private void UpdateEmotionBalloon ()
		{
			if (null == emotionBalloonRect_) return;
			// The convertPosition delegate given at creation maps the world point into the balloon
			// parent's space, and the scale follows the camera each frame.
			emotionBalloonRect_.position = convertPosition(transform.position + emotionPos_);
			emotionBalloonRect_.localScale = Util.ScreenOrthoScaleVector(camera_);
		}

		// 感情吹き出し解放
		private void ReleaseEmotionBalloon ()
		{
			if (null != emotionBalloonRect_)
			{
				Util.DestroyGameObject(emotionBalloonRect_.gameObject);
				emotionBalloonRect_ = null;
			}
		}

		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
			// Dance models are created with shadows on.
			modelSetting.shadow = true;

			yield return mono.StartCoroutine(model_.CreateDancer(mono, avatar_id, this.transform, modelSetting));
		}

		//delegate　関数登録
		public delegate void TouchEffect();
		private delegate void UpdateAction ();
		/// <summary>
		/// Per-frame actions run in LateUpdate; ApperStep adds and removes its entry.
		/// </summary>
		private List<UpdateAction> updateActions_ = new List<UpdateAction>();
	}
}
