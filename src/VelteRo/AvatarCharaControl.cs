using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
	/// <summary>
	/// キャラアバター制御クラス
	/// </summary>
	public class AvatarCharaControl : AvatarControl
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AvatarCharaControl()
		{
		}

		/// <summary>
		/// 生成
		/// </summary>
		/// <param name="charaId">キャラID</param>
		/// <param name="areaObject">エリアオブジェクト</param>
		/// <param name="parent">親Transform</param>
		/// <param name="pos">位置</param>
		/// <param name="layer">レイヤー</param>
		/// <returns>生成インスタンス</returns>
		public static AvatarCharaControl Create(int charaId, AreaObject areaObject, Transform parent, Vector3 pos, int layer = 0)
		{
			// インスタンス生成
			AvatarCharaControl control = new AvatarCharaControl();

			// ゲームオブジェクト生成
			GameObject obj = new GameObject();
			// The id is added to the name so each character's object can be told apart.
			obj.name = "AvatarChara" + charaId;
			// Tagged "Chara" so other code can find character objects by tag.
			obj.tag = "Chara";

			// レイヤー調整
			obj.layer = parent.gameObject.layer;

			// 位置調整
			obj.transform.SetParent(parent);
			obj.transform.localPosition = pos;
			obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			// 当たり判定
			if(0 < layer)
			{
				CapsuleCollider col = obj.AddComponent<CapsuleCollider>();
				// A capsule 1.4 tall, with its centre at 0.7, so it runs from the feet at y = 0 to
				// 1.4.
				col.center = new Vector3(0.0f, 0.7f, 0.0f);
				col.radius = 0.5f;
				col.height = 1.4f;
				obj.layer = layer;
			}

			// アバターアタッチ
			var avatar = obj.AddComponent<VelteRo.AvatarChara>();
			control.script_ = avatar;

			// 初期化
			control.charaId = charaId;
			control.gameObject_ = obj;
			avatar.Init(areaObject);

			return control;
		}

		/// <summary>
		/// キャラID
		/// </summary>
		public int charaId { get; set; }

		/// <summary>
		/// モデルを読み込む
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="avatar_id">アバターID</param>
		/// <returns></returns>
		public IEnumerator LoadModel(MonoBehaviour mono, int avatar_id)
		{
			// These wrappers use script, which is null if the attached script is not an
			// AvatarChara or after Release.
			yield return mono.StartCoroutine(script.LoadModel(mono, charaId, avatar_id));
		}
		/// <summary>
		/// モデルを読み込む
		/// </summary>
		/// <param name="mono">MonoBehaviourを継承したクラス</param>
		/// <param name="avatar">アバター構成情報</param>
		/// <returns></returns>
		public IEnumerator LoadModel(MonoBehaviour mono, Dictionary<int, int> avatar)
		{
			yield return mono.StartCoroutine(script.LoadModel(mono, avatar));
		}
		
		/// <summary>
		/// ループ開始
		/// </summary>
		public void LoopStart()
		{
			script.LoopStart();
		}
		
		/// <summary>
		/// アタッチされているクラス
		/// </summary>
		public AvatarChara script {
			get {
				// Cast with as, so this is null when script_ holds some other Avatar or has been
				// released.
				return script_ as AvatarChara;
			}
		}
	}
}
