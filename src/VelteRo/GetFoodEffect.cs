/*
 * Plays an item-gain effect. The item's sprite, placed in a loaded particle object, spins, shrinks
 * and travels from the start point to the target over a random 0.8 to 1.0 seconds. A finish effect
 * is then shown at the target for 1.0 second. The callback given to SetInit runs when the finish
 * effect appears, and isFuncExec records that it ran. If Release(true) cuts the effect short
 * before then, Release runs the callback instead, so the callback is not skipped. Release returns
 * at once after isFinish is set.
 */
using UnityEngine;
using System.Collections;

namespace VelteRo
{
	/**
	 * @brief アイテム獲得演出
	 */
	public class GetFoodEffect : MonoBehaviour
	{
		Vector3 pos_;	//!< 開始位置
		Vector3 target_;	//!< 終了位置
		float orthographicSize_;	//!< カメラより大きさ
		Sprite icon_;	//!< アイコン
		SimpleFunc func_;	//!< 演出の途中に挟む処理

		GameObject moveEffectObj_;	//!< エフェクト制御オブジェクト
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
		
		/**
		 * @brief 初期化
		 * @param pos 開始位置
		 * @param target 終了位置
		 * @param orthographicSize カメラより大きさ
		 * @param icon アイコン
		 * @param func 演出の途中に挟む処理
		 */
		public void SetInit(Vector3 pos, Vector3 target, float orthographicSize, Sprite icon, SimpleFunc func)
		{
			pos_ = pos;
			target_ = target;
			orthographicSize_ = orthographicSize;
			icon_ = icon;
			func_ = func;
		}
		
		/**
		 * @brief リリース
		 */
		public void Release(bool funcExec = false)
		{
			if(isFinish)
			{
				return;
			}
			StopAllCoroutines();
			ReleaseMoveEffectObj();
			ReleaseGetEffectObj();
			if(!isFuncExec && funcExec && func_ != null)
			{
				func_();
			}
			isFinish = true;
		}
		
		/**
		 * @brief エフェクト駆動
		 */
		public IEnumerator Drive()
		{
			yield return MoveEffect();
			yield return GetEffect();
			Release();
		}
		
		/**
		 * @brief 動作エフェクト
		 */
		IEnumerator MoveEffect()
		{
			//移動エフェクト生成
			{
				GameObject res = Resources.Load<GameObject>("Prefab/Effect/food_send/food_send");
				moveEffectObj_ = Util.InstantiateGameObject(res);
			}
			moveEffectObj_.transform.SetParent(transform, false);
			moveEffectObj_.transform.position = pos_;
			Util.SetLayer(moveEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更
			Transform itemIcon = moveEffectObj_.transform.Find("ItemIcon");
			//アイコンの大きさ補正
			float iconScale = 128 / icon_.rect.width;
			float firstScale = ((5.0f / (orthographicSize_ + 0.1f)) * iconScale);
			Vector3 scale = new Vector3(firstScale, firstScale, firstScale);
			//終了時の大きさ
			float endScale = 0.9f * iconScale;
			Vector3 targetScale = new Vector3(endScale, endScale, endScale);
			itemIcon.localScale = scale;
			SpriteRenderer sprite = itemIcon.GetComponent<SpriteRenderer>();
			//新規なので元アイコンは存在しない
			sprite.sprite = icon_;
			
			float rand = Util.RandFloat(0.8f, 1.0f);
			float past = 0.0f;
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
				//吸い込まれる為、y軸に少し補正
				pos_.y += 0.125f;
				scale += (targetScale - scale) / rate;
				itemIcon.localScale = scale;
				itemIcon.transform.eulerAngles += new Vector3(0, 0, 900) * deltaTime;
				moveEffectObj_.transform.position = pos_;
				yield return null;
			}
			ParticleSystem[] particles = moveEffectObj_.transform.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem particle in particles)
			{
				ParticleSystem.EmissionModule emission = particle.emission;
				emission.enabled = false;
			}

			//着弾直前にテクスチャをなくす（シーン上テクスチャの残留確認用）
			sprite.sprite = null;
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
				GameObject res = Resources.Load<GameObject>("Prefab/Effect/food_send/food_finish");
				getEffectObj_ = Util.InstantiateGameObject(res);
			}
			getEffectObj_.transform.SetParent(transform, false);
			getEffectObj_.transform.position = target_;
			Util.SetLayer(getEffectObj_, ConstData.After2DEffectLayerName);	//タッピング演出用Layerへ変更
			
			// Runs as soon as the finish effect is spawned, before the 1-second wait. Setting
			// isFuncExec here stops a later Release(true) from running the callback a second time.
			if(func_ != null)
			{
				func_();
				isFuncExec = true;
			}

			float wait = 1.0f;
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
