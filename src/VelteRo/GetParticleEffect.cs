/*
 * Flies a particle effect from a start point to a slightly jittered target, then shows a finish
 * effect there for afterTime_ seconds and releases itself. The Create* factories instantiate a
 * prefab from MaterialData, parent it, call SetInit and set afterTime_. That time is 1.0 s for
 * experience, money and jewel, and 1.5 s for hearts. The caller then calls StartDrive. The
 * optional callback runs when the finish effect spawns, or from Release(true) if the effect is cut
 * short before that. Release stops only the coroutine begun by StartDrive, destroys both effect
 * objects and sets isFinish; after that, further calls return at once.
 */
using UnityEngine;
using System.Collections;

namespace VelteRo
{
	/**
	 * @brief パーティクル演出
	 * @detail 指定した位置から対象にパーティクルを飛ばしてエフェクトを表示する
	 */
	public class GetParticleEffect : MonoBehaviour
	{
		Vector3 pos_;	//!< 開始位置
		Vector3 target_;	//!< 終了位置
		float time_;	//!< 飛ばす時間
		float afterTime_;	//!< 飛び終わった後の演出の時間
		//!< 飛んでる途中に演出したい場合に使用
		SimpleFunc func_;	
		/// <summary>
		/// Kept so that Release can stop just the Drive coroutine started by StartDrive, instead of
		/// every coroutine on this component.
		/// </summary>
		IEnumerator coroutine_;
		
		[SerializeField]
		GameObject moveEffectObject;	//!< 動作エフェクトオブジェクト
		GameObject moveEffectObj_;	//!< エフェクト制御オブジェクト
		
		[SerializeField]
		GameObject getEffectObject;	//!< 獲得エフェクトオブジェクト
		GameObject getEffectObj_;	//!< エフェクト制御オブジェクト
		
		//! 獲得処理の呼び出し有無
		public bool isFuncExec{get;private set;}
		
		//! 終了したかどうか
		public bool isFinish{get;private set;}

		//! 初期化
		void Awake ()
		{
			isFinish = false;
		}
		
		#region 初期化

		//飛ぶ時間をランダムにする
		//パーティクルが一所に固まることを防ぐ
		//(パーティクルの表示順は飛ぶ時間で変わるのでそこら辺の指定が面倒になる為)
		static float DefaultTime()
		{
			return Util.RandFloat(0.7f, 0.9f);
		}

		/**
		 * @brief 初期化
		 * @param pos 開始位置
		 * @param target 終了位置
		 * @param func 演出の途中で行う処理
		 */
		public void SetInit(Vector3 pos, Vector3 target, SimpleFunc func)
		{
			SetInit(pos, target, func, DefaultTime());
		}

		/**
		 * @brief 初期化
		 * @param pos 開始位置
		 * @param target 終了位置
		 * @param func 演出の途中で行う処理
		 * @param time 飛ばす時間
		 */
		public void SetInit(Vector3 pos, Vector3 target, SimpleFunc func, float time)
		{
			pos_ = pos;
			// Each target gets a random offset of up to 0.1 in x and in y. Several effects sent to
			// the same target therefore do not all land on one point.
			target_ = target + new Vector3(Util.RandFloat(-0.1f, 0.1f), Util.RandFloat(-0.1f, 0.1f), 0.0f);
			func_ = func;
			time_ = time;
		}
		#endregion
		
		#region 解放処理
		/**
		 * @brief リリース
		 */
		public void Release(bool funcExec = false)
		{
			if(isFinish)
			{
				return;
			}
			if(coroutine_ != null) StopCoroutine(coroutine_);
			ReleaseMoveEffectObj();
			ReleaseGetEffectObj();
			if(!isFuncExec && funcExec && func_ != null)
			{
				func_();
			}
			isFinish = true;
		}
		#endregion
		
		/**
		 * @brief エフェクト駆動
		 */
		public void StartDrive()
		{
			coroutine_ = Drive();
			StartCoroutine(coroutine_);
		}
		
		IEnumerator Drive()
		{
			yield return MoveEffect();
			yield return GetEffect();
			Release();
		}

		#region 飛行エフェクト
		/**
		 * @brief 動作エフェクト
		 */
		IEnumerator MoveEffect()
		{
			//移動エフェクト生成
			moveEffectObj_ = Util.InstantiateGameObject(moveEffectObject);
			moveEffectObj_.transform.SetParent(transform, false);
			moveEffectObj_.transform.position = pos_;
			Util.SetLayer(moveEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更

			//0より大きければ飛んでいく
			if(0.0f < time_)
			{
				float past = 0.0f;
				while(past < time_)
				{
					float deltaTime = Time.deltaTime;
					past += deltaTime;
					//1フレーム何分で終了になるのか
					int rate = (int)((time_ - past) * 60);
					if(rate <= 0)
					{
						rate = 1;
					}
					pos_ += (target_ - pos_) / rate;
					pos_.y -= 0.075f; //下げ
					moveEffectObj_.transform.position = pos_;
					yield return null;
				}
			}
			else
			{
				//とんとん
				moveEffectObj_.transform.position = target_;
			}
			//エフェクト停止
			ParticleSystem[] particles = moveEffectObj_.transform.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem particle in particles)
			{
				ParticleSystem.EmissionModule emission = particle.emission;
				emission.enabled = false;
			}

		}
		
		/**
		 * @brief エフェクト制御オブジェクト解放
		 */
		void ReleaseMoveEffectObj()
		{
			if(null != moveEffectObj_)
			{
				Util.DestroyGameObject(moveEffectObj_);
				moveEffectObj_ = null;
			}
		}
		#endregion

		#region 獲得エフェクト
		/**
		 * @brief 獲得エフェクト
		 */
		IEnumerator GetEffect()
		{
			//生成
			getEffectObj_ = Util.InstantiateGameObject(getEffectObject);
			getEffectObj_.transform.SetParent(transform, false);
			getEffectObj_.transform.position = target_;
			Util.SetLayer(getEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更

			if(func_ != null)
			{
				func_();
				isFuncExec = true;
			}
			
			// afterTime_ is set only by the Create* factories. On an instance set up only through
			// SetInit it stays 0, so the loop does not run and the finish effect is destroyed at
			// once.
			float wait = afterTime_;
			while(0.0f < wait)
			{
				yield return null;
				wait -= Time.deltaTime;
			}
			ReleaseGetEffectObj();
		}
		
		/**
		 * @brief エフェクト制御オブジェクト解放
		 */
		void ReleaseGetEffectObj()
		{
			if(null != getEffectObj_)
			{
				Util.DestroyGameObject(getEffectObj_);
				getEffectObj_ = null;
			}
		}
		#endregion
#region 生成関数
		/// <summary>
		/// The instantiated prefab must carry a GetParticleEffect with moveEffectObject and
		/// getEffectObject assigned, since MoveEffect and GetEffect instantiate those fields.
		/// </summary>
		public static GetParticleEffect CreateGetExp(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func)
		{
			return CreateGetExp(parent, pos, target, func, DefaultTime());
		}
		public static GetParticleEffect CreateGetExp(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func, float time)
		{
			GameObject obj = Util.InstantiateGameObject(MaterialData.Get().GetExpEffect());
			GetParticleEffect getParticle = obj.GetComponent<GetParticleEffect>();
			obj.transform.SetParent(parent, false);
			getParticle.SetInit(pos, target, func, time);
			getParticle.afterTime_ = 1.0f;
			return getParticle;
		}
		public static GetParticleEffect CreateGetMoney(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func)
		{
			return CreateGetMoney(parent, pos, target, func, DefaultTime());
		}
		public static GetParticleEffect CreateGetMoney(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func, float time)
		{
			GameObject obj = Util.InstantiateGameObject(MaterialData.Get().GetMoneyEffect());
			GetParticleEffect getParticle = obj.GetComponent<GetParticleEffect>();
			obj.transform.SetParent(parent, false);
			getParticle.SetInit(pos, target, func, time);
			getParticle.afterTime_ = 1.0f;
			return getParticle;
		}
		public static GetParticleEffect CreateGetJewel(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func)
		{
			return CreateGetJewel(parent, pos, target, func, DefaultTime());
		}
		public static GetParticleEffect CreateGetJewel(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func, float time)
		{
			GameObject obj = Util.InstantiateGameObject(MaterialData.Get().GetJewelEffect());
			GetParticleEffect getParticle = obj.GetComponent<GetParticleEffect>();
			obj.transform.SetParent(parent, false);
			getParticle.SetInit(pos, target, func, time);
			getParticle.afterTime_ = 1.0f;
			return getParticle;
		}
		public static GetParticleEffect CreateGetHeart(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func)
		{
			return CreateGetHeart(parent, pos, target, func, DefaultTime());
		}
		/// <summary>
		/// Hearts keep the finish effect for 1.5 seconds; the other factories use 1.0.
		/// </summary>
		public static GetParticleEffect CreateGetHeart(Transform parent, Vector3 pos, Vector3 target, SimpleFunc func, float time)
		{
			GameObject obj = Util.InstantiateGameObject(MaterialData.Get().GetHeartEffect());
			GetParticleEffect getParticle = obj.GetComponent<GetParticleEffect>();
			obj.transform.SetParent(parent, false);
			getParticle.SetInit(pos, target, func, time);
			getParticle.afterTime_ = 1.5f;
			return getParticle;
		}
#endregion
	}
}
