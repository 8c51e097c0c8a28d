/*
 * キャラモデル共通処理
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
	public class CharaModel
	{
		public CharaModel ()
		{
			isInit = false;
		}
		/// <summary>
		/// Set to true only as the last step of a successful CreatePlayer or CreateDancer; an early
		/// exit from either coroutine leaves it false.
		/// </summary>
		public bool isInit { get; protected set;}
		/// <summary>
		/// Options for model creation. The defaults give a shadow, no spring bones, and the stand
		/// body and normal face motions. Only CreateDancer reads faceAnim and rightHand;
		/// CreatePlayer always takes the face controller from MaterialData.
		/// </summary>
		public class ModelSetting
		{
			public bool				shadow = true;
			public bool				springBone = false;
			public string			motion = ConstData.CHARA_MTN_STAND;
			public string			faceMotion = ConstData.CHARA_FACE_MTN_NORMAL;
			public RuntimeAnimatorController	baseAnim = null;
			public RuntimeAnimatorController	faceAnim = null;
			public Transform		rightHand = null;
		}

		private delegate void ReleaseMethod();
		/// <summary>
		/// Ids loaded by CreatePlayer, one per created object. ReleasePlayer hands each one back to
		/// MaterialData.
		/// </summary>
		private List<int>					avatar_ids_ = new List<int>();
		private List<GameObject>			gameObjects_ = new List<GameObject>();
		private List<Animator>				anims_ = new List<Animator>();
		/// <summary>
		/// Ids loaded by CreateDancer. ReleaseDancer releases body, hair and face ids through the
		/// matching MaterialData calls.
		/// </summary>
		private List<int>					body_ids_ = new List<int>();
		private List<int>					hair_ids_ = new List<int>();
		private List<int>					face_ids_ = new List<int>();
		private List<GameObject>			hair_gameObjects_ = new List<GameObject>();
		private List<GameObject>			face_gameObjects_ = new List<GameObject>();
		private List<Animator>				face_anims_ = new List<Animator>();
		/// <summary>
		/// The four suspend lists run parallel to anims_ and face_anims_ by index. Every Add to an
		/// animator list is paired with an Add(0) here, so Suspend can write by index without
		/// growing the list.
		/// </summary>
		private List<int>					suspendAnimNameHash_ = new List<int>();
		private List<float>					suspendAnimTime_ = new List<float>();
		private List<int>					suspendFaceAnimNameHash_ = new List<int>();
		private List<float>					suspendFaceAnimTime_ = new List<float>();
		private GameObject					shadowObj_;
		private bool						isSuspend_;
		/// <summary>
		/// Chosen by whichever Create coroutine finished, so that Release frees the right set of
		/// objects and asset ids.
		/// </summary>
		private ReleaseMethod				ReleaseMethod_;
		/// <summary>
		/// Does nothing until a Create coroutine has completed, because the release method is
		/// assigned only at its end.
		/// </summary>
		public  void Release ()
		{
			if(null != ReleaseMethod_){
				ReleaseMethod_();
			}
		}
		/// <summary>
		/// Destroys the instances first, then releases each recorded avatar id with a count of 1.
		/// This matches the single load made for each id in CreatePlayer.
		/// </summary>
		public  void ReleasePlayer ()
		{
			Util.DestroyGameObjects(gameObjects_);
			MaterialData material_data = MaterialData.Get();
			foreach(int avatar_id in avatar_ids_){
				material_data.ReleaseAvatar(avatar_id, 1);
			}
		}
		/// <summary>
		/// Hair and face instances are destroyed before the body objects, because CreateDancer
		/// parents them under the body's head bone.
		/// </summary>
		public  void ReleaseDancer ()
		{
			Util.DestroyGameObjects(hair_gameObjects_);
			Util.DestroyGameObjects(face_gameObjects_);
			Util.DestroyGameObjects(gameObjects_);
			MaterialData material_data = MaterialData.Get();
			foreach(int body_id in body_ids_){
				material_data.ReleaseCharaBody(body_id, 1);
			}
			foreach(int hair_id in hair_ids_){
				material_data.ReleaseCharaHair(hair_id, 1);
			}
			foreach(int face_id in face_ids_){
				material_data.ReleaseCharaFace(face_id, 1);
			}
		}
		// 休止する時に呼ぶ
		public  void Suspend()
		{
			// A second call is ignored, so the snapshot from the first call is not overwritten
			// while suspended.
			if(isSuspend_) return;
			for(int i=0; i<anims_.Count; ++i){
				Animator	anim = anims_[i];
				// Records the layer-0 state hash and normalized time of each animator. For
				// example, 2.5 means a looping state is halfway through its third pass.
				AnimatorStateInfo	info = anim.GetCurrentAnimatorStateInfo(0);
				suspendAnimNameHash_[i] = info.fullPathHash;
				suspendAnimTime_[i] = info.normalizedTime;
			}
			for(int i=0; i<face_anims_.Count; ++i){
				Animator	anim = face_anims_[i];
				AnimatorStateInfo	info = anim.GetCurrentAnimatorStateInfo(0);
				suspendFaceAnimNameHash_[i] = info.fullPathHash;
				suspendFaceAnimTime_[i] = info.normalizedTime;
			}
			isSuspend_ = true;
		}
		// 休止から復活させるときに呼ぶ
		public  void Resume()
		{
			// Replays each saved state hash from its saved normalized time, so motion continues
			// where Suspend captured it. It does nothing if Suspend was not called first.
			if(!isSuspend_) return;
			for(int i=0; i<anims_.Count; ++i){
				Animator	anim = anims_[i];
				anim.Play(suspendAnimNameHash_[i], 0, suspendAnimTime_[i]);
			}
			for(int i=0; i<face_anims_.Count; ++i){
				Animator	anim = face_anims_[i];
				anim.Play(suspendFaceAnimNameHash_[i], 0, suspendFaceAnimTime_[i]);
			}
			isSuspend_ = false;
		}
		public	Animator	animator
		{
			// Returns the first body animator, or null before any animator has been created.
			get{ return 0<anims_.Count ? anims_[0] : null; }
		}
		/// <summary>
		/// Body commands are sent to every animator in anims_. This keeps separate avatar parts on
		/// the same motion.
		/// </summary>
		public void Play(string motion)
		{
			foreach(Animator anim in anims_){
				anim.Play(motion);
			}
		}
		public void CrossFade(string motion, float transitionDuration = 0.1f)
		{
			foreach(Animator anim in anims_){
				anim.CrossFade(motion, transitionDuration);
			}
		}
		public	void	PlayStartTime ( string motion, float normalizedTime = 0.0f )
		{
			foreach(Animator anim in anims_){
				anim.Play(motion, 0, normalizedTime);
			}
		}
		public	bool	IsMotionName ( string motion_name )
		{
			// Reads only the first body animator. The list must be non-empty, or indexing throws.
			return anims_[0].GetCurrentAnimatorStateInfo(0).IsName(motion_name);
		}
		public	bool	IsMotionEnd ()
		{
			// Returns true once the first animator's layer-0 normalized time reaches 1.0. A
			// looping state at 1.3 therefore also counts as ended.
			AnimatorStateInfo	info = anims_[0].GetCurrentAnimatorStateInfo(0);
			return 1.0f <= info.normalizedTime;
		}
		public void AnimationSpeed(float speed)
		{
			foreach(Animator anim in anims_){
				anim.speed = speed;
			}
		}
		/// <summary>
		/// Swaps the controller on every body animator. A following Play call is needed to pick a
		/// state in the new controller.
		/// </summary>
		public	void	ChangeAnimation ( RuntimeAnimatorController animation )
		{
			foreach(Animator anim in anims_){
				anim.runtimeAnimatorController = animation;
			}
		}
		/// <summary>
		/// Face commands go to face_anims_, which holds the face and eye animators.
		/// </summary>
		public void FacePlay(string motion)
		{
			foreach(Animator anim in face_anims_){
				anim.Play(motion);
			}
		}
		public	void	FacePlayStartTime ( string motion, float normalizedTime = 0.0f )
		{
			foreach(Animator anim in face_anims_){
				anim.Play(motion, 0, normalizedTime);
			}
		}
		public	bool	IsFaceMotionName ( string motion_name )
		{
			// Like IsMotionName, this needs at least one face animator.
			return face_anims_[0].GetCurrentAnimatorStateInfo(0).IsName(motion_name);
		}
		public	bool	IsFaceMotionEnd ()
		{
			AnimatorStateInfo	info = face_anims_[0].GetCurrentAnimatorStateInfo(0);
			return 1.0f <= info.normalizedTime;
		}
		public void FaceAnimationSpeed(float speed)
		{
			foreach(Animator anim in face_anims_){
				anim.speed = speed;
			}
		}
		public	void	ChangeFaceAnimation ( RuntimeAnimatorController animation )
		{
			foreach(Animator anim in face_anims_){
				anim.runtimeAnimatorController = animation;
			}
		}
		// ゲームオブジェクトのレイヤー設定
		public void SetLayer(string layer)
		{
			// The shadow gets the same layer as the body objects. For a dancer, hair and face
			// objects sit under the head bone, so Util.SetLayer may reach them through the body
			// object.
			if(null != gameObjects_){
				foreach(GameObject go in gameObjects_){
					Util.SetLayer(go, layer);
				}
				if(null!=shadowObj_){
					Util.SetLayer(shadowObj_, layer);
				}
			}
		}
		public void SetLayer(int layer)
		{
			if(null != gameObjects_){
				foreach(GameObject go in gameObjects_){
					Util.SetLayer(go, layer);
				}
				if(null!=shadowObj_){
					Util.SetLayer(shadowObj_, layer);
				}
			}
		}
		//プレイヤーのキャラモデルを作る
		public IEnumerator CreatePlayer(MonoBehaviour mono, Dictionary<int, int> avatar, Transform parent)
		{
			// Runs the full overload with a default ModelSetting and waits for it to finish.
			yield return mono.StartCoroutine( CreatePlayer( mono, avatar, parent, new ModelSetting() ) );
		}
		public IEnumerator CreatePlayer(MonoBehaviour mono, Dictionary<int, int> avatar, Transform parent, ModelSetting setting)
		{
			MaterialData		materialData = MaterialData.Get();
			RuntimeAnimatorController	baseAnim = setting.baseAnim;
			// The shared common controller is used only when the setting supplies none, and is
			// loaded when not yet available.
			if(null == baseAnim) {
				baseAnim = materialData.GetCharaCommonAnimCtrl();
				if(null == baseAnim) {
					yield return mono.StartCoroutine(materialData.LoadCharaCommonAnimCtrl());
					baseAnim = materialData.GetCharaCommonAnimCtrl();
				}
			}
			// Gives up before creating anything if no body controller could be obtained. isInit
			// and the release method then stay unset.
			if(null == baseAnim){
				yield break;
			}

			// The face controller always comes from MaterialData here, loaded on first use;
			// setting.faceAnim is not consulted.
			RuntimeAnimatorController	faceAnim = materialData.GetCharaFaceAnimCtrl();
			if(null == faceAnim){
				yield return mono.StartCoroutine(materialData.LoadCharaFaceAnimCtrl());
				faceAnim = materialData.GetCharaFaceAnimCtrl();
			}
			if(null == faceAnim){
				yield break;
			}

			MasterData			masterData = MasterData.Get();

			Transform			neck_ = null;
			Transform			eye_ = null;

			// Only the dictionary values are used as avatar ids. For example, {0:12, 1:0} builds
			// only avatar 12, because ids of 0 or below are skipped.
			foreach(KeyValuePair<int, int> pair in avatar){
				int	avatar_id = pair.Value;

				if(avatar_id <= 0) {
					continue;
				}

				MAvatar.One		avatar1 = masterData.mAvatar.Get(avatar_id);
				if(avatar1 == null) {
					continue;
				}

				// A cached avatar prefab is reused; otherwise it is loaded asynchronously and
				// fetched again. A failed load skips this part.
				GameObject		baseObj = materialData.GetAvatar(avatar_id);
				if(null == baseObj) {
					var	coroutine = materialData.LoadAvatar(avatar_id);
					yield return mono.StartCoroutine(coroutine);
					while(coroutine.MoveNext()) yield return mono.StartCoroutine(coroutine);
					baseObj = materialData.GetAvatar(avatar_id);
				}
				if(null == baseObj){
					continue;
				}

				// Each part is placed at HEIGHT_CHARA under the parent, with zero rotation and
				// unit scale, so all parts line up at the same origin.
				GameObject		obj = Util.InstantiateGameObject(baseObj);
				Animator 		anim = obj.transform.Find("chara").GetComponent<Animator>();
				obj.transform.SetParent(parent);
				obj.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_CHARA, 0.0f);
				obj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
				obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

				// A FACE part drives its face child under the head bone with the face controller.
				// Its own body animator still gets the base controller in the else branch below.
				if(MAvatar.Type.FACE==avatar1.type){
					neck_ = obj.transform.Find("chara/chara/bank/root/spine1/spine2/neck/head");
					Transform		t = neck_.Find("face");
					Animator		a = t.GetComponent<Animator>();
					if(null!=a){
						a.runtimeAnimatorController = faceAnim;
						face_anims_.Add(a);
						suspendFaceAnimNameHash_.Add(0);
						suspendFaceAnimTime_.Add(0.0f);
					}
				}

				// An EYE part is animated entirely by the face controller. It is remembered so it
				// can be moved under the head afterwards.
				if(MAvatar.Type.EYE==avatar1.type){
					eye_ = obj.transform;
					anim.runtimeAnimatorController = faceAnim;
					face_anims_.Add(anim);
					suspendFaceAnimNameHash_.Add(0);
					suspendFaceAnimTime_.Add(0.0f);
				}else{
					anim.runtimeAnimatorController = baseAnim;
					anims_.Add(anim);
					suspendAnimNameHash_.Add(0);
					suspendAnimTime_.Add(0.0f);
				}

				// Parts stay inactive while the coroutine keeps yielding for further loads. This
				// keeps a half-built model hidden until every part is ready.
				obj.SetActive(false);
				avatar_ids_.Add(avatar_id);
				gameObjects_.Add(obj);
			}
			// The eye is attached to the head only when both a FACE and an EYE part were built, so
			// it follows head motion.
			if(null != neck_ && null!=eye_){
				eye_.SetParent(neck_);
			}
			if(setting.shadow){
				shadowObj_ = CreateCharaShadow(parent);
			}
			foreach(GameObject go in gameObjects_){
				go.SetActive(true);
			}
			// Adopts the parent's layer so the model renders with the camera set-up of its parent.
			SetLayer(parent.gameObject.layer);
			Play(setting.motion);
			FacePlay(setting.faceMotion);

			// Assigned only after everything is built, which ties Release to the objects that
			// actually exist.
			ReleaseMethod_ = ReleasePlayer;
			isInit = true;
		}
		//ダンサーのキャラモデルを作る
		public IEnumerator CreateDancer(MonoBehaviour mono, int avatar_id, Transform parent)
		{
			yield return mono.StartCoroutine( CreateDancer( mono, avatar_id, parent, new ModelSetting() ) );
		}
		public IEnumerator CreateDancer(MonoBehaviour mono, int avatar_id, Transform parent, ModelSetting setting)
		{
			MaterialData		materialData = MaterialData.Get();
			RuntimeAnimatorController	baseAnim = setting.baseAnim;
			if(null == baseAnim){
				baseAnim = materialData.GetCharaCommonAnimCtrl();
				if(null == baseAnim){
					yield return mono.StartCoroutine(materialData.LoadCharaCommonAnimCtrl());
					baseAnim = materialData.GetCharaCommonAnimCtrl();
				}
			}
			if(null == baseAnim){
				yield break;
			}

			// Unlike CreatePlayer, a face controller supplied in the setting takes priority over
			// the shared one.
			RuntimeAnimatorController	faceAnim = setting.faceAnim;
			if(null == faceAnim){
				faceAnim = materialData.GetCharaFaceAnimCtrl();
				if(null == faceAnim){
					yield return mono.StartCoroutine(materialData.LoadCharaFaceAnimCtrl());
					faceAnim = materialData.GetCharaFaceAnimCtrl();
				}
			}
			if(null == faceAnim){
				yield break;
			}

			MasterData		masterData = MasterData.Get();
			// The avatar id selects a master model entry that supplies separate body, hair and
			// face ids.
			MCharaModel.One	model1 = masterData.mCharaModel.Get(avatar_id);

			Transform		head = null;
			{
				int		body_id = model1.body_id;

				GameObject		baseObj = materialData.GetCharaBody(body_id);
				if(null == baseObj){
					yield return mono.StartCoroutine(materialData.LoadCharaBody(body_id));
					baseObj = materialData.GetCharaBody(body_id);
				}
				if(null == baseObj){
					yield break;
				}

				GameObject		obj = Util.InstantiateGameObject(baseObj);
				Animator		anim = obj.transform.Find("chara").GetComponent<Animator>();
				obj.transform.SetParent(parent);
				obj.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_CHARA, 0.0f);
				obj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
				obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				// The head bone found here is where hair and face are attached later. If it is
				// missing, neither is built.
				head = obj.transform.Find("chara/chara/bank/root/spine1/spine2/neck/head");
				anim.runtimeAnimatorController = baseAnim;
				obj.SetActive(false);

				body_ids_.Add(body_id);
				gameObjects_.Add(obj);
				anims_.Add(anim);
				suspendAnimNameHash_.Add(0);
				suspendAnimTime_.Add(0.0f);

				// The shadow is moved under the bank bone, so it follows the body's movement
				// instead of staying fixed to the parent.
				if(setting.shadow){
					shadowObj_ = CreateCharaShadow(parent);
					shadowObj_.transform.SetParent( obj.transform.Find("chara/chara/bank") );
				}
				// An object supplied by the caller is parented to the right-hand bone if that bone
				// exists. The object is not tracked or released here.
				if(null != setting.rightHand){
					Transform	t = obj.transform.Find("chara/chara/bank/root/spine1/spine2/null1/r_shoulder/r_arm/r_forearm/r_hand");
					if(null!=t){
						setting.rightHand.SetParent(t);
					}
				}
			}
			if(null != head){
				int		hair_id = model1.hair_id;
				// A hair or face id of 0 or below means that part is absent.
				if( 0 < hair_id ){
					GameObject		baseObj = materialData.GetCharaHair(hair_id);
					if(null == baseObj){
						yield return mono.StartCoroutine(materialData.LoadCharaHair(hair_id));
						baseObj = materialData.GetCharaHair(hair_id);
					}
					if(null != baseObj){
						GameObject		obj = Util.InstantiateGameObject(baseObj);
						obj.transform.SetParent(parent);
						obj.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_CHARA, 0.0f);
						obj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
						obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						// SetParent keeps the world position by default. The pose set relative to
						// parent is therefore kept while the hair moves under the head.
						obj.transform.SetParent(head);
						// Spring bones are set up only when both the master entry and the caller's
						// setting ask for them.
						if(model1.use_springbone && setting.springBone){
							MHairBone		hair_bone = MHairBone.Create(hair_id);
							if(null!=hair_bone){
								hair_bone.SetSpringBone(obj);
							}
						}
						obj.SetActive(false);

						hair_ids_.Add(hair_id);
						hair_gameObjects_.Add(obj);
					}
				}

				int		face_id = model1.face_id;
				if( 0 < face_id ){
					GameObject		baseObj = materialData.GetCharaFace(face_id);
					if(null == baseObj){
						yield return mono.StartCoroutine(materialData.LoadCharaFace(face_id));
						baseObj = materialData.GetCharaFace(face_id);
					}
					if(null != baseObj){
						GameObject		obj = Util.InstantiateGameObject(baseObj);
						Animator		anim = obj.transform.Find("chara").GetComponent<Animator>();
						obj.transform.SetParent(parent);
						obj.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_CHARA, 0.0f);
						obj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
						obj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						obj.transform.SetParent(head);
						anim.runtimeAnimatorController = faceAnim;
						obj.SetActive(false);

						face_ids_.Add(face_id);
						face_gameObjects_.Add(obj);
						face_anims_.Add(anim);
						suspendFaceAnimNameHash_.Add(0);
						suspendFaceAnimTime_.Add(0.0f);
					}
				}
			}
			// All three object lists are activated together, only after every load has finished.
			foreach(GameObject go in gameObjects_){
				go.SetActive(true);
			}
			foreach(GameObject go in hair_gameObjects_){
				go.SetActive(true);
			}
			foreach(GameObject go in face_gameObjects_){
				go.SetActive(true);
			}
			SetLayer(parent.gameObject.layer);
			Play(setting.motion);
			FacePlay(setting.faceMotion);

			// Dancer objects were created from body, hair and face assets, so they need the dancer
			// release path.
			ReleaseMethod_ = ReleaseDancer;
			isInit = true;
		}

		// キャラの影を作る
		public GameObject CreateCharaShadow(Transform parent)
		{
			GameObject	baseObj = MaterialData.Get().GetCharaShadowBase();
			GameObject	obj = Util.InstantiateGameObject(baseObj);
			// Passing false keeps the prefab's local transform values relative to the new parent.
			// Only the height is then set to HEIGHT_SHADOW.
			obj.transform.SetParent(parent, false);
			obj.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_SHADOW, 0.0f);
			return obj;
		}
		// 影のActive設定
		public void SetShadowActive(bool isActive)
		{
			// No shadow exists when ModelSetting.shadow was false or creation did not reach that
			// step, so the call is then ignored.
			if(null != shadowObj_){
				shadowObj_.SetActive(isActive);
			}
		}
	}
}
