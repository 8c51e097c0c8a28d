using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// アバター制御クラス
	/// </summary>
	public class AvatarControl
	{
		protected GameObject gameObject_;	// ゲームオブジェクト
		protected Avatar script_;		// アバター(アタッチ先)

		/// <summary>
		/// コンストラクタ
		/// </summary>
		protected AvatarControl()
		{
			// 終了フラグ初期化
			isFinish = false;
		}

		/// <summary>
		/// 終了フラグ
		/// </summary>
		public bool isFinish { get; protected set; }

		/// <summary>
		/// 生成
		/// </summary>
		/// <param name="parent">親Transform</param>
		/// <returns>生成インスタンス</returns>
		public static AvatarControl Create(Transform parent)
		{
			// インスタンス生成
			AvatarControl control = new AvatarControl();

			// ゲームオブジェクト生成
			GameObject obj = new GameObject();
			// Every avatar object gets the same name, so code that looks one up by name cannot
			// tell two of them apart.
			obj.name = "Avatar";
			// The child takes the parent's layer so cameras and raycasts that filter by layer
			// treat it like its parent.
			obj.layer = parent.gameObject.layer;

			// 位置調整
			obj.transform.SetParent(parent);
			// Reset the local transform after parenting so the avatar sits exactly on the parent
			// with no leftover offset, rotation or scale.
			obj.transform.localPosition = new Vector3();
			obj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			// アバターアタッチ
			var avatar = obj.AddComponent<VelteRo.Avatar>();
			// The script reference is stored before Init runs so the control is already wired up
			// while the avatar initialises.
			control.script_ = avatar;

			// アタッチ先を親にもたせておく
			control.gameObject_ = obj;

			// アバターの初期化
			avatar.Init();

			return control;
		}

		/// <summary>
		/// アバターを読み込む
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="avatar">アバター構成情報</param>
		/// <returns></returns>
		public IEnumerator LoadAvatar(MonoBehaviour mono, Dictionary<int, int> avatar)
		{
			// Loads with a default ModelSetting; use the three-argument overload when shadow or
			// spring-bone options are needed.
			yield return mono.StartCoroutine (LoadAvatar (mono, avatar, new CharaModel.ModelSetting ()));
		}

		/// <summary>
		/// アバターを読み込む
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="avatar">アバター構成情報</param>
		/// <param name="setting">モデル設定</param>
		/// <returns></returns>
		public IEnumerator LoadAvatar(MonoBehaviour mono, Dictionary<int, int> avatar, CharaModel.ModelSetting setting)
		{
			yield return mono.StartCoroutine(script_.LoadAvatar(mono, avatar, setting));
		}

		/// <summary>
		/// 初期化済みかどうか
		/// </summary>
		public bool isInit
		{
			get
			{
				// Before Create has attached a script, or after Release has cleared it, this
				// reports not initialised instead of throwing.
				if(null == script_)
				{
					return false;
				}
				return script_.isInit;
			}
		}

		/// <summary>
		/// 開放
		/// </summary>
		public void Release()
		{
			// アバター開放
			if(null != script_)
			{
				// The script is released before its game object is destroyed, and both references
				// are cleared, so calling Release twice is harmless.
				script_.Release();
				script_ = null;
			}

			// ゲームオブジェクト開放
			if(null != gameObject_)
			{
				Util.DestroyGameObject(gameObject_);
				gameObject_ = null;
			}

			// isFinish is set even if nothing was held, so callers polling it can always drop this
			// control after Release.
			isFinish = true;
		}

		/// <summary>
		/// アタッチされているクラス
		/// </summary>
		public Avatar script {
			get {
				return script_;
			}
		}

		/// <summary>
		/// サスペンド
		/// </summary>
		public void Suspend()
		{
			if (null != script_) {
				script_.Suspend ();
			}
		}

		/// <summary>
		/// サスペンド解除
		/// </summary>
		public void Resume()
		{
			if (null != script_) {
				script_.Resume ();
			}
		}

		/// <summary>
		/// オブジェクト座標
		/// </summary>
		/// <param name="pos">座標</param>
		public void ObjectPosition(Vector3 pos)
		{
			// These transform helpers assume Create has run and Release has not; after Release
			// gameObject_ is null and they throw.
			gameObject_.transform.localPosition = pos;
		}

		/// <summary>
		/// オブジェクト前進
		/// </summary>
		/// <param name="move">前進距離</param>
		public void ObjectForward(float move)
		{
			// Moves in world space along the object's own forward axis, unlike ObjectPosition,
			// which sets a local position.
			gameObject_.transform.position += gameObject_.transform.forward * move;
		}

		/// <summary>
		/// オブジェクト回転(角度)
		/// </summary>
		/// <param name="angle">回転角度</param>
		public void ObjectAngle(Vector3 angle)
		{
			gameObject_.transform.localEulerAngles = angle;
		}

		/// <summary>
		/// オブジェクト回転(加算)
		/// </summary>
		/// <param name="angle">回転角度</param>
		public void ObjectRotate(Vector3 angle)
		{
			gameObject_.transform.Rotate(angle);
		}

		/// <summary>
		/// オブジェクト拡縮
		/// </summary>
		/// <param name="scale">拡縮幅</param>
		public void ObjectScale(Vector3 scale)
		{
			gameObject_.transform.localScale = scale;
		}
	}
}
