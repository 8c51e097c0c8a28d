/*
 * Plays an affection-gain effect in two stages. First, a particle object loaded from Resources
 * travels from a start point to a target over 0.8 seconds. Then a finish effect plays at the
 * target for 1.5 seconds. SetInit must set both points before Drive is run as a coroutine. Drive
 * ends by calling Release, which stops the coroutines, destroys any effect objects that still
 * exist and sets isFinish. Once isFinish is true, Release does nothing.
 */
using UnityEngine;
using System.Collections;

namespace VelteRo
{
	/**
	 * @brief 好感度獲得演出
	 */
	public class GetAffectionEffect : MonoBehaviour
	{
		Vector3 pos_;	//!< 開始位置
		Vector3 target_;	//!< 終了位置

		GameObject moveEffectObj_;	//!< エフェクト制御オブジェクト
		GameObject getEffectObj_;	//!< エフェクト制御オブジェクト

		//! 終了したかどうか
		public bool isFinish{get;private set;}
		
		//! 初期化
		void Awake ()
		{
			isFinish = false;
		}
		
		/**
		 * @brief 初期化
		 * @param pos 開始位置
		 * @param target 終了位置
		 */
		public void SetInit(Vector3 pos, Vector3 target)
		{
			pos_ = pos;
			target_ = target;
		}
		
		/**
		 * @brief リリース
		 */
		public void Release()
		{
			if(isFinish)
			{
				return;
			}
			StopAllCoroutines();
			ReleaseMoveEffectObj();
			ReleaseGetEffectObj();
			isFinish = true;
		}
		
		/**
		 * @brief エフェクト駆動
		 */
		public IEnumerator Drive()
		{
			yield return StartCoroutine(MoveEffect());
			yield return StartCoroutine(GetEffect());
			Release();
		}
		
		/**
		 * @brief 動作エフェクト
		 */
		IEnumerator MoveEffect()
		{
			//移動エフェクト生成
			{
				GameObject res = Resources.Load<GameObject>("Prefab/Effect/food_send/affection");
				moveEffectObj_ = Util.InstantiateGameObject(res);
			}
			moveEffectObj_.transform.SetParent(transform, false);
			moveEffectObj_.transform.position = pos_;
			Util.SetLayer(moveEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更
			
			float rand = 0.8f;
			float past = 0.0f;
			// Each frame moves pos_ by the remaining gap divided by the number of 60 fps frames
			// left, so it closes on target_ as time runs out. For example, with 0.5 s left rate is
			// 30 and the step is one thirtieth of the gap. When less than 1/60 s remains, rate is
			// clamped to 1, so the last frame lands on target_ before the small y nudge is added.
			while(past < rand)
			{
				float deltaTime = Time.deltaTime;
				past += deltaTime;
				//1フレーム何分で終了になるのか
				int rate = (int)((rand - past) * 60);
				if(rate <= 0)
				{
					rate = 1;
				}
				pos_ += (target_ - pos_) / rate;
				//彼女に飛ぶ為、y軸に少し補正
				pos_.y += 0.02f;
				moveEffectObj_.transform.position = pos_;
				yield return null;
			}
			// Emission is switched off but the object is kept, so particles already emitted stay
			// visible until Release destroys it at the end of Drive.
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
		
		/**
		 * @brief 獲得エフェクト
		 */
		IEnumerator GetEffect()
		{
			//生成
			{
				GameObject res = Resources.Load<GameObject>("Prefab/Effect/food_send/affection_finish");
				getEffectObj_ = Util.InstantiateGameObject(res);
			}
			getEffectObj_.transform.SetParent(transform, false);
			getEffectObj_.transform.position = target_;
			Util.SetLayer(getEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更
			
			float wait = 1.5f;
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
	}
}
