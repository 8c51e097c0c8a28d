/*
 * Runs a room scene in VR or AR. It rebuilds the room from the user's saved shop layout, then
 * places the player avatar and the staff characters in it. After that it moves through three
 * steps. In the main step, gazing at markers or characters triggers actions. In the event step, a
 * CSV script plays out around a chosen interior object. In the door step, a yes/no prompt asks
 * whether to leave. Drive is the only sequencer: it starts each step's coroutine from
 * requestStep_, and LateUpdate runs that step's per-frame gaze checks. Marker callbacks and
 * coroutines switch steps only through RequestStep. Sounds and dance controllers loaded for an
 * event are recorded so ReleaseLoadMaterial can free them after each event and on Release.
 */
using Norterix.VR;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	/// <summary>
	/// Scene controller for the room. Awake wires up references, Drive runs the step loop and
	/// Release tears everything down. Fields are grouped by step, and the MS, ES and DR suffixes
	/// mark the main, event and door step that creates and mostly uses them.
	/// hasGotoMypageRequestMS_ is the exception: all three steps poll it.
	/// </summary>
	public class RoomVR : SubScene
	{
		/// <summary>
		/// AR draws through one full-screen camera. VR splits the screen between baseCamera_ on the
		/// left half and sideCamera_ on the right half. mode_ starts as VR.
		/// </summary>
		private enum Mode
		{
			AR,
			VR
		}
		/// <summary>
		/// step_ starts at INIT, the enum's zero value, so LateUpdate does nothing until Drive
		/// copies a requested step into it. Only MAIN, EVENT and DOOR have a coroutine and a
		/// per-frame update. FINISH only ends Drive's loop.
		/// </summary>
		private enum Step
		{
			INIT,
			MAIN,
			EVENT,
			DOOR,
			FINISH,
		}
		/// <summary>
		/// One row of an event script: its line number, its command id and eight raw string
		/// parameters. Each command interprets the parameters itself through the typed getters.
		/// </summary>
		public class VRScript
		{
			/// <summary>
			/// コマンド
			/// </summary>
			public enum Command
			{
				/// <summary>
				/// The number stored in the script's command column; EventStep compares it against
				/// these values cast to int.
				/// </summary>
				CHANGE_USER_VIEW = 1,	// 視点切り替え
				TRANSFER_CHARACTOR = 2,	// 再配置
				PLAY_MOTION = 3,		// モーション再生
				PLAY_OBJECT_ANIMATION = 4,	// オブジェクトアニメーション再生
				PLAY_SE = 5,			// SE再生
				PLAY_BGM = 6,			// BGM再生
				PLAY_VOICE = 7,			// キャラクター発言
				FADEOUT = 8,			// フェードアウト
				FADEIN = 9,				// フェードイン
				WAIT = 10,				// ウェイト
				/// <summary>
				/// Has no explicit value, so it takes 11 after WAIT = 10. SHOW_MARKER,
				/// PLAYER_MOTION and PLAYER_SCALE follow as 12, 13 and 14, and MAX is 15. Inserting
				/// a member here would renumber every later command.
				/// </summary>
				CHANGE_CONTROLLER,		// キャラアニメーターの切り替え
				SHOW_MARKER,			// マーカー表示
				PLAYER_MOTION,			// プレイヤーのモーション再生
				PLAYER_SCALE,			// プレイヤーのサイズ変化
				MAX
			};
			/// <summary>
			/// Parses the CSV bytes through CsvLeader and builds one VRScript per row, in row
			/// order. EventStep runs the commands in exactly this list order. Each row reads the
			/// columns "line", "command" and "value1" to "value8".
			/// </summary>
			public static List<VRScript> Create(byte[] data)
			{
				CsvLeader leader = CsvLeader.Create(data);
				List<VRScript> list = new List<VRScript>();
				for (int i = 0; i < leader.Count(); i++)
				{
					VRScript row = new VRScript();
					row.line = leader.GetInt(i, "line");
					row.param = new string[PARAM_MAX];
					row.command = leader.GetInt(i, "command");
					for (int j = 0; j < PARAM_MAX; j++)
					{
						// Column names are 1-based while the array is 0-based, so param[0] holds
						// value1 and param[7] holds value8.
						row.param[j] = leader.GetString(i, string.Format("value{0}", j + 1));
					}

					list.Add(row);
				}
				return list;
			}

			/// <summary>
			/// Private so that rows can only be created by Create, which always fills param with
			/// PARAM_MAX entries.
			/// </summary>
			private VRScript()
			{
			}
			public int line
			{
				get;
				private set;
			}
            public int command
            {
                get;
                private set;
            }
			public string[] param
			{
				get;
				private set;
			}
			/// <summary>
			/// All getters parse param[i] again on every call. i must be between 0 and PARAM_MAX -
			/// 1, or the array access throws.
			/// </summary>
			public int getInt(int i)
			{
				return Util.ParseInt(param[i]);
			}
			public float getFloat(int i)
			{
				return Util.ParseFloat(param[i]);
			}
			public string getStr(int i)
			{
				return param[i];
			}
			/// <summary>
			/// True only when the parsed integer is greater than zero, so "0" and negative values
			/// both read as false.
			/// </summary>
			public bool getBool(int i)
			{
				return 0 < Util.ParseInt(param[i]);
			}
            public Color getColor(int i)
            {
                return StoryUtil.hex2ToColor(param[i]);
            }
            /// <summary>
            /// Script times are stored as integers in hundredths of a second. For example, "150"
            /// parses to 150 and becomes 1.5 seconds.
            /// </summary>
            public float getSec(int i)
            {
                return ChangeSec(Util.ParseInt(param[i]));
            }
            /// <summary>
            /// Converts hundredths to seconds: 250 becomes 2.5.
            /// </summary>
            public float ChangeSec(float value)
            {
                return value / 100f;
            }
			/// <summary>
			/// The number of value columns read per row, which is also the length of every param
			/// array.
			/// </summary>
			public const int PARAM_MAX = 8;
		}
		/// <summary>
		/// Polled by SleepFragmentally between short sleeps; returning true ends the sleep early.
		/// </summary>
		delegate bool Awakening();

		/// <summary>
		/// If the app was not started through the root scene, the ROOT scene is loaded and all
		/// setup is skipped. None of the references are wired in that case.
		/// </summary>
		void Awake()
		{
			if (false == Root.IsRootBoot())
			{
				Util.LoadLevel(Scene.ROOT);
				return;
			}
			this.OnAwakeForGlobal();
			this.OnAwakeForCommon();
		}
		/// <summary>
		/// Runs after the frame's Update calls and dispatches on step_, which Drive sets only when
		/// a step's coroutine starts. During INIT and FINISH nothing is monitored.
		/// </summary>
		void LateUpdate()
		{
			switch (this.step_)
			{
				case Step.MAIN:
					this.UpdateMainStep();
					break;
				case Step.EVENT:
					this.UpdateEventStep();
					break;
				case Step.DOOR:
					this.UpdateDoorStep();
					break;
			}
		}


		/// <summary>
		/// Destroys the scene objects first, then calls the three Final methods, then returns
		/// loaded sounds and dance controllers to their owners. ReleaseLoadMaterial clears its
		/// lists, so anything already freed at the end of an event is not released twice.
		/// </summary>
		public override void Release()
		{
			this.ReleaseForCommon();
			this.FinalDoorStep();
            this.FinalEventStep();
			this.FinalMainStep();

            this.ReleaseLoadMaterial();
		}
		/// <summary>
		/// Init must finish before the first step, because every step uses the area, the avatar,
		/// the characters and the markers it creates. The white fade covering the loading is
		/// removed only after that.
		/// </summary>
		public override System.Collections.IEnumerator Drive()
		{
			yield return this.Init();
			requestStep_ = Step.MAIN;
			isChangeStep_ = false;
			// フェードイン
			{
				// Thirty steps of 1/30 s each, about one second. The white overlay's alpha goes
				// 29/30, 28/30 and so on down to 0, and then the overlay is deactivated.
				int count = 30;
				while (0 < count)
				{
					count--;
					fade_.color = new Color(1, 1, 1, (float)count/(float) 30);
					yield return new WaitForSeconds(1.0f/30.0f);
				}
			}
			fade_.gameObject.SetActive(false);
			// Each pass copies requestStep_ into step_ and runs that step's coroutine to
			// completion. A step hands over by calling RequestStep before it returns. If a step
			// returned without a request, the same step would simply restart.
			while (requestStep_ != Step.FINISH)
			{
				step_ = requestStep_;
				isChangeStep_ = false;
				System.Collections.IEnumerator coroutine = null;
				switch (step_)
				{
					case Step.MAIN:
						coroutine = this.MainStep();
						break;
					case Step.EVENT:
						coroutine = this.EventStep();
						break;
					case Step.DOOR:
						coroutine = this.DoorStep();
						break;
				}
				// Yielding an IEnumerator makes Unity run it as a nested coroutine, so Drive
				// resumes only after the step has finished.
				yield return coroutine;
			}

			// フェードアウト
			{
				// The mirror of the opening fade: alpha rises 1/30, 2/30 up to 30/30, leaving the
				// screen white when Drive returns.
				int count = 0;
				fade_.color = new Color(1, 1, 1, 0);
				fade_.gameObject.SetActive(true);
				while (count < 30)
				{
					count++;
					fade_.color = new Color(1, 1, 1, (float)count / (float)30);
					yield return new WaitForSeconds(1.0f / 30.0f);
				}
			}
		}


		/// <summary>
		/// Order matters. SetupArea creates areaObject_ and statusMap_, which SetupPlayer and
		/// SetupStaff both use, and SetupStaff hands avatarControl_ to every character. The Init
		/// step methods come last because InitMainStep reads the placed area objects and
		/// InitEventStep sizes the finder for the current mode_.
		/// </summary>
		private System.Collections.IEnumerator Init()
		{
			this.SetupGUI();
			yield return this.SetupArea();
			yield return this.SetupPlayer();
			yield return this.SetupStaff();
			foreach ( var elem in charaControl_ )
			{
				elem.LoopStart();
			}
			this.InitMainStep();
			this.InitEventStep();
			this.InitDoorStep();
		}
		/// <summary>
		/// Caches the shared singletons that the rest of the scene uses without re-fetching them.
		/// </summary>
		private void OnAwakeForGlobal()
		{
			this.masterData_ = MasterData.Get();
			this.userData_ = UserData.Get();
			this.materialData_ = MaterialData.Get();
			this.sound_ = Sound.Get();
		}
		/// <summary>
		/// InitEventStep lays out the finder frames for whatever mode_ is at Init time. Switching
		/// mode after Init changes the cameras but leaves the finder and the capture rectangle's
		/// layout for the old mode, while Capture itself reads mode_ at capture time.
		/// </summary>
		public void SetVRMode()
		{
			baseCamera_.rect = new Rect( 0, 0, 0.5f, 1 );
			sideCamera_.gameObject.SetActive(true);
            sideCamera_.rect = new Rect(0.5f, 0, 0.5f, 1);
            vrFrame_.SetActive(true);
            mode_ = Mode.VR;
		}
		/// <summary>
		/// Restores a single full-screen camera and hides the VR frame overlay.
		/// </summary>
		public void SetARMode()
		{
			baseCamera_.rect = new Rect( 0, 0, 1, 1 );
			sideCamera_.gameObject.SetActive(false);
            vrFrame_.SetActive(false);
			mode_ = Mode.AR;
		}

		/// <summary>
		/// Only records the request. Drive acts on it after the running step's coroutine returns,
		/// so the caller must also make that coroutine finish, for example by clearing isRunningMS_
		/// in the main step.
		/// </summary>
		void RequestStep(Step step)
		{
			this.requestStep_ = step;
			this.isChangeStep_ = true;
		}

        /// <summary>
        /// ロード素材の一括開放
        /// </summary>
        void ReleaseLoadMaterial()
        {
            // Each dance controller id enters loadDanceAnimDict_ only once, when it is loaded in
            // EventStep, so one release per key balances it.
            foreach (var elem in loadDanceAnimDict_)
            {
                materialData_.ReleaseCharaDanceAnimCtrl(elem.Key, 1);
            }
            loadDanceAnimDict_.Clear();

            // The BGM and SE lists hold each id once because EventStep checks Contains before
            // loading, so each id is released exactly once.
            foreach (var path in loadBgmList_)
            {
                sound_.ReleaseBgm(path);
            }
            loadBgmList_.Clear();

            foreach (var path in loadSeList_)
            {
                sound_.ReleaseSe(path);
            }
            loadSeList_.Clear();

            // Voices are keyed by character id, each with the list of voice ids loaded for that
            // character.
            foreach (var pair in loadVoiceList_)
            {
                foreach (var voiceId in pair.Value)
                {
                    sound_.ReleaseStoryVoice(pair.Key, voiceId);
                }
            }
            loadVoiceList_.Clear();
        }

		/// <summary>
		/// Every lookup uses a fixed child path. Transform.Find returns null when a path is
		/// missing, and the chained GetComponent or gameObject access then throws, so renaming a
		/// child in the prefab breaks Awake.
		/// </summary>
		void OnAwakeForCommon()
		{
			this.main_ = this.transform.Find("Main").gameObject;
			this.rear2D_ = this.transform.Find("Main/Rear2D").GetComponent<RectTransform>();
			this.main3D_ = this.transform.Find("Main/Main3D");
			this.front2D_ = this.transform.Find("Main/Front2D").GetComponent<RectTransform>();
			this.sub3D_ = this.transform.Find("Main/Sub3D");
			this.overlay2D_ = this.transform.Find("Main/Overlay2D").GetComponent<RectTransform>();
			this.bgLayer_ = this.rear2D_.Find("BgLayer").GetComponent<RectTransform>();
			this.uioLayer_ = this.front2D_.Find("UioLayer").GetComponent<RectTransform>();
			this.markerLayer_ = this.sub3D_.Find("Maker");
			this.fade_ = this.overlay2D_.Find("Fade").GetComponent<Image>();
			this.blackoutCurtain_ = this.overlay2D_.Find("BlackoutCurtain").GetComponent<Image>();
			// ファインダー
			finder_[0] = this.overlay2D_.Find("FinderT").GetComponent<Image>();
			// Indices 0 to 4 are the top, bottom, left, right and centre bars. InitEventStep
			// anchors them in that order.
			finder_[1] = this.overlay2D_.Find("FinderB").GetComponent<Image>();
			finder_[2] = this.overlay2D_.Find("FinderL").GetComponent<Image>();
			finder_[3] = this.overlay2D_.Find("FinderR").GetComponent<Image>();
			finder_[4] = this.overlay2D_.Find("FinderC").GetComponent<Image>();

            // キャプチャ画像
            GameObject capture_image_root = null;
            // Each capture preview has an outer object that is switched on and off, and an inner
            // child of the same name that carries the RawImage, the Animator and the animation
            // listener.
            this.captureImage1Object_ = this.overlay2D_.Find("CaptureImage1").gameObject;
            capture_image_root = captureImage1Object_.transform.Find("CaptureImage1").gameObject;
            this.captureImage1_ = capture_image_root.GetComponent<RawImage>();
            this.captureImage1Animator_ = capture_image_root.GetComponent<Animator>();
            this.captureImage1AnimationListener_ = capture_image_root.GetComponent<AnimationEventListener>();

            captureImage2Object_[0] = this.overlay2D_.Find("CaptureImage2L").gameObject;
            capture_image_root = captureImage2Object_[0].transform.Find("CaptureImage2").gameObject;
            captureImage2_[0] = capture_image_root.GetComponent<RawImage>();
            captureImage2Animator_[0] = capture_image_root.GetComponent<Animator>();
            // Only the left VR preview's listener is kept. Capture uses its animation event to
            // stop both sides together.
            this.captureImage2AnimationListener_ = capture_image_root.GetComponent<AnimationEventListener>();

            captureImage2Object_[1] = this.overlay2D_.Find("CaptureImage2R").gameObject;
            capture_image_root = this.captureImage2Object_[1].transform.Find("CaptureImage2").gameObject;
            captureImage2_[1] = capture_image_root.GetComponent<RawImage>();
            captureImage2Animator_[1] = capture_image_root.GetComponent<Animator>();

            this.allTouch_ = this.overlay2D_.Find("AllTouch").gameObject;
            this.vrFrame_ = this.overlay2D_.Find("VRFrame").gameObject;
            this.camera_ = this.main3D_.Find("Camera").GetComponent<CameraSensorReceiver>();
			this.cameraSensor_ = this.main3D_.Find("CameraSensor/Head");
            this.baseCamera_ = this.main3D_.Find("Camera/Main Camera L").GetComponent<Camera>() ;
            this.sideCamera_ = this.main3D_.Find("Camera/Main Camera R").GetComponent<Camera> ();
			// カメラセンサー
			camera_.sensor = cameraSensor_;
            // 画面全域をタッチした場合はマイルームに戻る
            var button = allTouch_.GetComponent<Button>();
            // The full-screen button only raises a flag. MainStep, EventStep and DoorStep each
            // poll it and turn it into a FINISH request, or an end request in the door step.
            button.onClick.AddListener(() => hasGotoMypageRequestMS_ = true);

            // The scene starts under an opaque white fade so setup is not visible. The blackout
            // curtain and all finder bars are 75% opaque black.
            fade_.gameObject.SetActive(true);
            fade_.color = new Color(1, 1, 1, 1);
            blackoutCurtain_.color = new Color(0, 0, 0, 0.75f);
            foreach ( var elem in finder_ )
            {
                elem.color = new Color(0, 0, 0, 0.75f);
            }
		}
		/// <summary>
		/// After each destroy, the reference is nulled or the list is cleared, so a second call
		/// finds nothing left to destroy.
		/// </summary>
		void ReleaseForCommon()
		{
			// エリア
			if (null != this.areaObject_)
			{
				this.areaObject_.ReleaseArea();
				this.areaObject_ = null;
			}

            if ( null != avatarControl_ )
            {
                avatarControl_.Release();
                avatarControl_ = null;
            }

			foreach (var elem in charaControl_)
			{
				elem.Release();
			}
			charaControl_.Clear();

            if (null != coverImages_)
            {
                foreach (var elem in coverImages_)
                {
                    Util.DestroyGameObject(elem.gameObject);
                }
                coverImages_ = null;
            }

			foreach (var elem in markersMS_)
			{
				Util.DestroyGameObject(elem.gameObject);
			}
			markersMS_.Clear();

			foreach (var elem in markersES_)
			{
				Util.DestroyGameObject(elem.gameObject);
			}
			markersES_.Clear();

            if (null != countdownES_)
            {
                Util.DestroyGameObject(countdownES_.gameObject);
                countdownES_ = null;
            }

			if (null != messageWindowDR_)
			{
				Util.DestroyGameObject(messageWindowDR_.gameObject);
				messageWindowDR_ = null;
			}
			if (null != choiceDR_)
			{
				Util.DestroyGameObject(choiceDR_.gameObject);
				choiceDR_ = null;
			}
			if (null != yesButtonDR_)
			{
				Util.DestroyGameObject(yesButtonDR_.gameObject);
				yesButtonDR_ = null;
			}
			if (null != noButtonDR_)
			{
				Util.DestroyGameObject(noButtonDR_.gameObject);
				noButtonDR_ = null;
			}
		}
		/// <summary>
		/// Builds two opaque black covers, each the overlay's size multiplied by its scale. "Up" is
		/// parked at y = +360 and "Down" at y = -360. FadeOutVR and FadeInVR slide and fade them.
		/// They are not raycast targets, so they never block the AllTouch button.
		/// </summary>
		void SetupGUI()
		{
            coverImages_ = new RawImage[2];
            coverImages_[0] = new GameObject("VR Cover Up").AddComponent<RawImage>();
            coverImages_[0].transform.SetParent(overlay2D_.transform);
            coverImages_[0].rectTransform.sizeDelta = new Vector2(overlay2D_.sizeDelta.x * overlay2D_.transform.localScale.x, overlay2D_.sizeDelta.y * overlay2D_.transform.localScale.y);
            coverImages_[0].rectTransform.anchoredPosition = new Vector2(0, 360);
            coverImages_[0].color = new Color(0, 0, 0, 1);
            coverImages_[0].raycastTarget = false;
            coverImages_[0].gameObject.SetActive(false);

            coverImages_[1] = new GameObject("VR Cover Down").AddComponent<RawImage>();
            coverImages_[1].transform.SetParent(overlay2D_.transform);
            coverImages_[1].rectTransform.sizeDelta = new Vector2(overlay2D_.sizeDelta.x * overlay2D_.transform.localScale.x, overlay2D_.sizeDelta.y * overlay2D_.transform.localScale.y);
            coverImages_[1].rectTransform.anchoredPosition = new Vector2(0, -360);
            coverImages_[1].color = new Color(0, 0, 0, 1);
            coverImages_[1].raycastTarget = false;
            coverImages_[1].gameObject.SetActive(false);
		}
		/// <summary>
		/// Copies the stage, floor, wall and door ids and every land, wall and floor interior from
		/// the user's saved shop setting into a new VR-mode setting. It then builds the area at the
		/// origin with the saved x, z and height sizes.
		/// </summary>
		System.Collections.IEnumerator SetupArea()
		{
			AreaSetting baseAreaSetting = this.userData_.shopSetting;
			AreaSetting shopSetting = new AreaSetting(new HaveInterior(), AreaSetting.AreaMode.VR);
			shopSetting
				.SetStageID(baseAreaSetting.stage_id)
				.SetAreaFloorID(baseAreaSetting.area_floor_id)
				.SetAreaWallID(baseAreaSetting.area_wall_id)
				.SetDoorID(baseAreaSetting.door_id);
			foreach (var elem in baseAreaSetting.objectLand)
			{
				shopSetting.SetInterior(elem.interior_id, elem.pos_x, elem.pos_z, elem.rotate);
			}
			foreach (var elem in baseAreaSetting.objectWall)
			{
				shopSetting.SetInterior(elem.interior_id, elem.pos_x, elem.pos_z, elem.rotate);
			}
			foreach (var elem in baseAreaSetting.objectFloor)
			{
				shopSetting.SetInterior(elem.interior_id, elem.pos_x, elem.pos_z, elem.rotate);
			}
			int size_x = baseAreaSetting.size_x;
			int size_z = baseAreaSetting.size_z;
			this.areaObject_ = AreaObject.Create(this.main3D_, shopSetting, AreaSetting.AreaMode.VR);
			this.areaObject_.Position(0, 0).Rotate(0).Resize(size_x, size_z).ResizeY(baseAreaSetting.size_y);
			this.areaObject_.SetStageInterior();

			// ※登録情報をそのまま使うため、REFORMはしない

			this.areaObject_.UpdateAreaObject();

			// ステータスマップ
			this.statusMap_ = new AreaStatusMap();
			// statusMapLand is indexed [z, x] while Write takes (x, z), which is why the loop
			// order and the argument order differ.
			this.statusMap_.Init(size_x, size_z);
			for (int iy = 0; iy < size_z; iy++)
			{
				for (int ix = 0; ix < size_x; ix++)
				{
					byte type = this.areaObject_.statusMapLand[iy, ix];
					// Cells that are empty or pass-through stay as Init left them. Any other
					// occupied land cell is written with 9099.
					if (MInteriorFigureType.Type.EMPTY == type
						|| MInteriorFigureType.Type.THROUGH == type)
					{
						continue;
					}
					this.statusMap_.Write(ix, iy, 9099);
				}
			}
			// Starts empty. SetupPlayer adds the player first and SetupStaff then adds each staff
			// character.
			this.charaMap_ = new List<Avatar>();
			yield return this.areaObject_.LoadAll();
		}
		System.Collections.IEnumerator SetupPlayer()
		{
            // ユーザーの作成したログでプレイヤーの位置と向きを決定する
            var vrPosition = this.userData_.VR_Position.ToVector3D();
            // The camera takes x and z from the user's saved VR position and sits at the fixed
            // idle height of 1.3.
            this.camera_.transform.position = new Vector3(vrPosition.x, CAMERA_HEIGHT_AT_IDLE, vrPosition.z);
            this.areaObject_.SetVRPosition(this.camera_.transform.position);

			this.avatarControl_ = AvatarControl.Create(this.areaObject_.playerLayer);
			{
				// Hair, face and eye are forced to 0, while top and bottom come from the user's
				// equipped player avatar.
				Dictionary<int, int> avatar = new Dictionary<int, int>();
				avatar[MAvatar.Type.HAIR] = 0;
				avatar[MAvatar.Type.FACE] = 0;
				avatar[MAvatar.Type.TOP] = userData_.equipPlayerAvatar[MAvatar.Type.TOP];
				avatar[MAvatar.Type.BOTTOM] = userData_.equipPlayerAvatar[MAvatar.Type.BOTTOM];
				avatar[MAvatar.Type.EYE] = 0;
				yield return avatarControl_.LoadAvatar(this, avatar);
			}
			this.avatarControl_.ObjectPosition(vrPosition);
			this.avatarControl_.ObjectScale(PLAYER_DEFAULT_SCALE);

			// イベントで使用するので、退避しておく
			this.defaultPlayerPosition_ = this.avatarControl_.script.gameObject.transform.position;
			// EventStep moves the player and camera, so these values are what it restores when the
			// event ends.
			this.defaultPlayerRotation_ = this.avatarControl_.script.gameObject.transform.rotation;
			this.defaultCameraPosition_ = this.camera_.transform.position;

			// The value written into statusMap_ for the player's cell whenever the player is moved
			// during or after an event.
			this.playerStatusId_ = 9098;
			this.charaMap_.Add(this.avatarControl_.script);
		}
		/// <summary>
		/// Loads one RoomCharaControl per staff entry in master data, one after another. All of
		/// them start at a single random position and are spread out afterwards.
		/// </summary>
		System.Collections.IEnumerator SetupStaff()
		{
			UnityEngine.Vector3 pos = this.areaObject_.areaSetting.SearchRandomPositionOne().ToVector3D();
			List<MChara.One> charaList = this.masterData_.mChara.GetStaffList();
			foreach (MChara.One one in charaList)
			{
				int avatar_id = this.userData_.CharaAvatar(one.chara_id) ;
				RoomCharaControl ctrl = RoomCharaControl.Create(one.chara_id, this.areaObject_, this.areaObject_.dancerLayer, pos);
				yield return ctrl.LoadModel(this, avatar_id);
				this.charaControl_.Add(ctrl);
			}
			foreach (RoomCharaControl ctrl in this.charaControl_)
			{
				ctrl.roomChara.SetStatusMap(this.statusMap_);
			}

			// ランダマイズして重複しないように配置する
			{
				// Lists the movable cells reachable from the spawn cell and shuffles their indices
				// by ordering on fresh GUIDs. Characters take cells in that shuffled order. With
				// more characters than cells, the modulo wraps and cells are reused from the start
				// of the shuffle.
				List<int[]> movable_pos_list = this.statusMap_.SearchMovablePosition(Util.Floor(pos.x), Util.Floor(pos.z));
				int[] index_list = new int[movable_pos_list.Count];
				for (int i = 0; i < index_list.Length; i++)
				{
					index_list[i] = i;
				}
				index_list = index_list.OrderBy(i => System.Guid.NewGuid()).ToArray();
				int count = 0;
				foreach (var elem in charaControl_)
				{
					int i = index_list[count++ % index_list.Length];
					int[] p = movable_pos_list[i];
					// The cell array's second entry is used as x and its first as z, each plus 0.5
					// to stand in the cell's centre. For example, {3, 5} becomes (5.5, 0, 3.5).
					elem.roomChara.Transfer(new Vector3(p[1] + 0.5f, 0, p[0] + 0.5f));
				}
			}

			foreach (RoomCharaControl ctrl in this.charaControl_)
			{
				// Players are assigned only after placement, once every character exists.
				ctrl.roomChara.SetPlayer(this.avatarControl_.script);
			}
			foreach (RoomCharaControl ctrl in this.charaControl_)
			{
				// Every character receives the same List instance, so after this loop each one
				// sees the player and all staff.
				this.charaMap_.Add(ctrl.roomChara);
				ctrl.roomChara.SetCharaMap(this.charaMap_);
			}
		}
        /// <summary>
        /// Fifteen steps of 1/30 s, about half a second. The rate goes 1/15 up to 1, and both alpha
        /// and position follow it. "Up" moves from 720 - 24 = 696 down to 360 and "Down" from -696
        /// up to -360. It leaves both covers active and opaque.
        /// </summary>
        IEnumerator FadeOutVR()
        {
            int count = 0;
            coverImages_[0].gameObject.SetActive(true);
            coverImages_[1].gameObject.SetActive(true);
            while ( count < VR_COVER_MOVE_FRAMES )
            {
                count++;
                float rate = count / (float)VR_COVER_MOVE_FRAMES;
                Color color = new Color(0, 0, 0, rate);
                coverImages_[0].color = color;
                coverImages_[1].color = color;
                coverImages_[0].rectTransform.anchoredPosition = new Vector2(0, 360 * 2 - 360 * rate);
                coverImages_[1].rectTransform.anchoredPosition = new Vector2(0, -360 * 2 + 360 * rate);
                yield return new WaitForSeconds(1.0f / 30.0f);
            }
        }
        /// <summary>
        /// The reverse of FadeOutVR: the rate goes 14/15 down to 0, moving the covers back to ±720
        /// at alpha 0 before hiding them. It never activates the covers, so it only shows anything
        /// after a FadeOutVR.
        /// </summary>
        IEnumerator FadeInVR()
        {
            int count = VR_COVER_MOVE_FRAMES;
            while ( count > 0 )
            {
                count--;
                float rate = count / (float)VR_COVER_MOVE_FRAMES;
                Color color = new Color(0, 0, 0, rate);
                coverImages_[0].color = color;
                coverImages_[1].color = color;
                coverImages_[0].rectTransform.anchoredPosition = new Vector2(0, 360 * 2 - 360 * rate);
                coverImages_[1].rectTransform.anchoredPosition = new Vector2(0, -360 * 2 + 360 * rate);
                yield return new WaitForSeconds(1.0f / 30.0f);
            }
            coverImages_[0].gameObject.SetActive(false);
            coverImages_[1].gameObject.SetActive(false);
        }

        /// <summary>
        /// Puts a marker 1.5 above every stage and land object that has a scene object and a master
        /// interior with a positive script_id. It then adds one door marker at the master position
        /// "vr_enter_maker". All of these go into markersMS_, which the main step shows,
        /// gaze-checks and hides as a group.
        /// </summary>
        void InitMainStep()
        {
            MasterData master_data = MasterData.Get();
            GameObject marker_prefab = Resources.Load<GameObject>("3D/Markers/Attention/Prefabs/Marker");

            List<FieldObject> pos_list = new List<FieldObject>();
            pos_list.AddRange(this.areaObject_.areaSetting.objectStage);
            pos_list.AddRange(this.areaObject_.areaSetting.objectLand);
            foreach (FieldObject field_obj in pos_list)
            {
                if ( null == field_obj.obj )
                {
                    continue;
                }
                MInterior.One interior = master_data.mInterior.Get(field_obj.interior_id);
                if ( null == interior )
                {
                    continue;
                }
                if (interior.script_id <= 0)
                {
                    continue;
                }
                GameObject marker = Util.InstantiateGameObject(marker_prefab);
                // Only x and z come from the object, so markers float at a fixed height of 1.5
                // whatever the object's size.
                Vector3 pos = new Vector3(field_obj.obj.transform.position.x, 1.5f, field_obj.obj.transform.position.z);
                marker.transform.SetParent(this.markerLayer_);
                marker.transform.position = pos;
                Marker marker_obj = marker.GetComponent<Marker>();
                // Acts only when called with id 2 while the main step is running, so calls during
                // events or the door step are ignored. The foreach variable field_obj is fresh for
                // each iteration in C# 5 and later, so each marker's closure keeps its own object.
                marker_obj.receiver = delegate (Marker markerObject, int id) {
                    if (id != 2)
                    {
                        return;
                    }
                    if (step_ != Step.MAIN)
                    {
                        return;
                    }
                    // eventTriggerES_ must be set before the step request, because EventStep reads
                    // it immediately. Clearing isRunningMS_ is what lets MainStep return so that
                    // Drive can start the event.
                    AbortCharaApproachMS();
                    HideMarkersMS();
                    isRunningMS_ = false;
                    this.eventTriggerES_ = field_obj;
                    RequestStep(Step.EVENT);
                };
                markersMS_.Add(marker_obj);
            }
            MPosition.One door_position = MasterData.Get().mPosition.Get("vr_enter_maker");
            {
                GameObject marker = Util.InstantiateGameObject(marker_prefab);
                // Also stored in doorPosition_, because DoorStep turns the confirmation window to
                // face this point.
                this.doorPosition_.Set(door_position.x, door_position.y, door_position.z);
                marker.transform.SetParent(this.markerLayer_);
                marker.transform.position = this.doorPosition_;
                
                Marker marker_obj = marker.GetComponent<Marker>();
                marker_obj.receiver = delegate (Marker markerObject, int id) {
                    if (id != 2)
                    {
                        return;
                    }
                    if (step_ != Step.MAIN)
                    {
                        return;
                    }
                    this.HideMarkersMS();
                    this.isRunningMS_ = false;
                    // Unlike the interior markers, this one does not abort character approaches
                    // before leaving the main step.
                    RequestStep(Step.DOOR);
                };
                markersMS_.Add(marker_obj);
            }
        }
		void FinalMainStep()
		{
		}
		/// <summary>
		/// Clears any stale home request, shows the markers and resets the gaze state, then idles
		/// until a marker callback or a home tap clears isRunningMS_. The per-frame gaze work
		/// happens in UpdateMainStep through LateUpdate.
		/// </summary>
		System.Collections.IEnumerator MainStep()
		{
            this.hasGotoMypageRequestMS_ = false;
			this.isRunningMS_ = true;
			this.InitLookAtMarkersMS();
			this.InitLookAtCharactersMS();
            while (this.isRunningMS_)
			{
                if ( hasGotoMypageRequestMS_ )
                {
                    isRunningMS_ = false;
                    RequestStep( Step.FINISH );
                }
				yield return null;
			}
			this.FinalLookAtCharactersMS();
			this.FinalLookAtMarkersMS();
		}
		void UpdateMainStep()
		{
			this.SyncUserControlMS();// ユーザ操作でキャラクターを回転する
			this.MonitorLookAtMarkersMS();
			this.MonitorLookAtCharactersMS();
		}
		/// <summary>
		/// Only the camera's yaw is copied, so the avatar turns with the user's head but never
		/// tilts.
		/// </summary>
		void SyncUserControlMS()
		{
			if ( null == this.avatarControl_ )
			{
				return;
			}
			// キャラクターを回転
			Vector3 angles = new Vector3(0, this.camera_.transform.localEulerAngles.y, 0);
			this.avatarControl_.ObjectAngle(angles);
		}
		/// <summary>
		/// ResetMarkersMS already clears the gaze fields. Setting them again here keeps this method
		/// correct even if that reset changes.
		/// </summary>
		void InitLookAtMarkersMS()
		{
			this.ResetMarkersMS().ShowMarkersMS();
			this.isGazingMarkerMS_ = false;
			this.gazedMarkerMS_ = null;
		}
		void FinalLookAtMarkersMS()
		{
		}
        /// <summary>
        /// Markers are rotated to the camera's angles, and the nearest active marker that
        /// Util.IsGazingObject accepts within range 15 is the gazed one. Once a marker reaches
        /// Decide, isGazingMarkerMS_ blocks all further checks until ResetMarkersMS runs again at
        /// the next MainStep start.
        /// </summary>
        void MonitorLookAtMarkersMS()
        {
            // 向きをアイコンに合わせる
            foreach (var elem in this.markersMS_)
            {
                elem.transform.eulerAngles = this.camera_.transform.eulerAngles;
            }

            if (this.isGazingMarkerMS_)
            {
                return;
            }
            // カメラとアイコンの距離が近い順にソートする
            bool is_gazing = false;
            // Inactive markers are skipped, so nothing can be chosen while HideMarkersMS has them
            // switched off.
            List<KeyValuePair<Marker, float>> MarkerDistList = new List<KeyValuePair<Marker, float>>();
            foreach (Marker marker_ctrl in this.markersMS_)
            {
                if (!marker_ctrl.gameObject.activeSelf)
                {
                    continue;
                }
                float dist = Vector3.Distance(marker_ctrl.transform.position, this.camera_.transform.position);
                MarkerDistList.Add(new KeyValuePair<Marker, float>(marker_ctrl, dist));
            }
            // Sorts by ascending distance so the first match in the loop below is the closest
            // gazed marker.
            MarkerDistList.Sort((KeyValuePair<Marker, float> lhs, KeyValuePair<Marker, float> rhs) => { return (lhs.Value - rhs.Value) > 0 ? 1 : -1; });

            Marker gazed_marker = null;
            foreach (var elem in MarkerDistList)
            {
                Marker marker_ctr = elem.Key;
                if (Util.IsGazingObject(marker_ctr.transform.position, this.camera_.transform, MARKER_LOOK_AT_RANGE_MS))
                {
                    is_gazing = true;
                    gazed_marker = marker_ctr;
                    break;
                }
            }
            // The stopwatch keeps counting only while the same marker stays gazed on consecutive
            // frames. Losing the gaze or switching markers resets it, so IsPassed(2.0f) needs an
            // unbroken two-second gaze on one marker.
            if (is_gazing && this.gazedMarkerMS_ == gazed_marker)
            {
                this.markersStopWatchMS_.Update();
            }
            else
            {
                this.markersStopWatchMS_.Reset();
            }
            this.gazedMarkerMS_ = gazed_marker;
            foreach (var elem in MarkerDistList)
            {
                Marker marker_ctr = elem.Key;
                if (gazed_marker == marker_ctr )
                {
                    if (this.markersStopWatchMS_.IsPassed(2.0f))
                    {
                        this.isGazingMarkerMS_ = true;
                        // The chosen marker shows Decide, the one being gazed but not yet chosen
                        // shows Active, and every other active marker returns to Static each
                        // frame.
                        marker_ctr.ActionState = Marker.Action.Decide;
                    }
                    else
                    {
                        marker_ctr.ActionState = Marker.Action.Active;
                    }
                }
                else
                {
                    marker_ctr.ActionState = Marker.Action.Static;
                }
            }
        }
		void InitLookAtCharactersMS()
		{
		}
		void FinalLookAtCharactersMS()
		{
		}
        /// <summary>
        /// The gaze and distance target is 1.5 above the character's root, roughly the upper body
        /// rather than the feet.
        /// </summary>
        static readonly Vector3 CHARA_CENTER_POS_MS = new Vector3(0, 1.5f, 0);
        /// <summary>
        /// The same nearest-gazed, two-second scheme as the markers, with range 30, but it triggers
        /// an approach request. Characters that are already approaching are left out of the search.
        /// </summary>
        void MonitorLookAtCharactersMS()
        {
            // プレイヤーの向きをバルーンに合わせる
            foreach (var elem in charaControl_)
            {
                elem.roomChara.UpdateApproachBalloon(this.camera_.transform.eulerAngles);
            }

            // isGazingCharaMS_ holds seconds of grace, not a flag. While it is above zero, no
            // character can be chosen. When it runs out, the stopwatch is reset, so the same
            // character needs another full two seconds.
            if (0.0f < this.isGazingCharaMS_)
            {
                this.isGazingCharaMS_ -= Time.deltaTime;
                if (0 < this.isGazingCharaMS_)
                {
                    return;
                }
                this.charasStopWatchMS_.Reset();
            }
            // カメラとアイコンの距離が近い順にソートする
            bool is_gazing = false;
            List<KeyValuePair<RoomCharaControl, float>> object_dist_list = new List<KeyValuePair<RoomCharaControl, float>>();
            foreach (RoomCharaControl chara_control in this.charaControl_)
            {
                if ( chara_control.roomChara.IsApproaching() )
                {
                    continue;
                }
                Vector3 chara_center_pos = chara_control.roomChara.transform.position + CHARA_CENTER_POS_MS;
                float dist = Vector3.Distance(chara_center_pos, this.camera_.transform.position);
                object_dist_list.Add(new KeyValuePair<RoomCharaControl, float>(chara_control, dist));
            }
            object_dist_list.Sort((KeyValuePair<RoomCharaControl, float> lhs, KeyValuePair<RoomCharaControl, float> rhs) => { return (lhs.Value - rhs.Value) > 0 ? 1 : -1; });

            RoomCharaControl gazed_object = null;
            foreach (var elem in object_dist_list)
            {
                RoomCharaControl chara_control = elem.Key;
                Vector3 chara_center_pos = chara_control.roomChara.transform.position + CHARA_CENTER_POS_MS;
                if (Util.IsGazingObject(chara_center_pos, this.camera_.transform, CHARA_LOOK_AT_RANGE_MS))
                {
                    is_gazing = true;
                    gazed_object = chara_control;
                    break;
                }
            }
            if (is_gazing && this.gazedCharaMS_ == gazed_object)
            {
                this.charasStopWatchMS_.Update();
            }
            else
            {
                this.charasStopWatchMS_.Reset();
            }
            this.gazedCharaMS_ = gazed_object;
            foreach (var elem in object_dist_list)
            {
                RoomCharaControl chara_control = elem.Key;
                if (gazed_object == chara_control)
                {
                    if (this.charasStopWatchMS_.IsPassed(2.0f))
                    {
                        this.isGazingCharaMS_ = 1.0f;   // ブザー抑止のためグレイス時間を導入
                        chara_control.roomChara.RequestApproach();
                    }
                }
            }
        }
		/// <summary>
		/// Returns this so calls can be chained, as in InitLookAtMarkersMS.
		/// </summary>
		RoomVR ShowMarkersMS()
		{
            foreach (var elem in markersMS_)
            {
                elem.gameObject.SetActive(true);
            }
			return this;
		}
		RoomVR HideMarkersMS()
		{
            foreach (var elem in markersMS_)
            {
                elem.gameObject.SetActive(false);
            }
			return this;
		}
		/// <summary>
		/// Returns every marker to Static and clears the decision, so gazing can choose again.
		/// </summary>
		RoomVR ResetMarkersMS()
		{
			foreach (var elem in markersMS_)
			{
				elem.ActionState = Marker.Action.Static;
			}
			this.isGazingMarkerMS_ = false;
			this.gazedMarkerMS_ = null;
			this.markersStopWatchMS_.Reset();
			return this;
		}
        /// <summary>
        /// Called before entering an event, so no character keeps walking toward the player while
        /// the script takes control.
        /// </summary>
        void AbortCharaApproachMS()
        {
            foreach (var elem in charaControl_)
            {
                elem.roomChara.RequestAbortApproach();
            }
        }


        /// <summary>
        /// Creates the back marker, the capture marker and the countdown, all hidden. The two
        /// markers start at (5.5, 1.5, 5.5) until EventStep moves them next to the trigger object.
        /// It also sizes the finder bars once for the current mode. eventEnableTimeES_ stops event
        /// markers from reacting to gaze for the first two seconds.
        /// </summary>
        void InitEventStep()
        {
            this.eventEnableTimeES_ = Time.realtimeSinceStartup + EVENT_STRAT_ENABLE_WAIT;

            GameObject prefab = Resources.Load<GameObject>("3D/Markers/button/Prefabs/button_back");
            GameObject gameObject = Util.InstantiateGameObject(prefab);
            Vector3 pos = new Vector3(5.5f, 1.5f, 5.5f);
            gameObject.transform.SetParent(this.markerLayer_);
            gameObject.transform.position = pos;
            Marker returnMarker = gameObject.GetComponent<Marker>();
            // Hides both markers, sets the terminate flag and requests MAIN. The flag stops the
            // script loop and the wait loop in EventStep, and the MAIN request takes effect once
            // EventStep returns.
            returnMarker.receiver = delegate (Marker marker_obj, int anim_id) {
                if (2 != anim_id) { return; }
                // マーカー起動(タッチ・凝視)の上書きを防ぐために2段階にしている。
                HideEscapeMarkersES().HideCaptureMarkersES();
                this.hasTerminateEventRequestES_ = true;
                RequestStep(Step.MAIN);
            };
            this.escapeMarkerES_ = returnMarker;
            this.markersES_.Add(returnMarker);
            this.escapeMarkerES_.gameObject.SetActive(false);

            prefab = Resources.Load<GameObject>("3D/Markers/button/Prefabs/button_sc");
            gameObject = Util.InstantiateGameObject(prefab);
            pos = new Vector3(5.5f, 1.5f, 5.5f);
            gameObject.transform.SetParent(this.markerLayer_);
            gameObject.transform.position = pos;
            Marker cameraMarker = gameObject.GetComponent<Marker>();
            // Marks a capture as running and hides both markers. It shows the finder bars, and in
            // VR mode also hides the VR frame so it is not in the shot. Then it starts the
            // countdown, whose animation event performs the capture.
            cameraMarker.receiver = delegate (Marker marker_obj, int anim_id) {
                if (2 != anim_id) { return; }
                this.isCapturing_ = true;
                escapeMarkerES_.gameObject.SetActive( false );
                captureMarkerES_.gameObject.SetActive( false );
                foreach (var elem in finder_)
                {
                    elem.gameObject.SetActive(true);
                }
                if (Mode.VR == this.mode_)
                {
                    vrFrame_.SetActive(false);
                }
                countdownES_.gameObject.SetActive(true);
            };
            this.captureMarkerES_ = cameraMarker;
            this.markersES_.Add(cameraMarker);
            this.captureMarkerES_.gameObject.SetActive(false);

            prefab = Resources.Load<GameObject>("2D/Ui/VRUi/count_down");
            gameObject = Util.InstantiateGameObject(prefab);
            gameObject.transform.SetParent(this.markerLayer_);
            this.countdownES_ = gameObject.GetComponent<AnimationEventListener>();
            // The countdown's animation event hides the countdown and starts Capture. When Capture
            // ends, it restores the markers, hides the finder, resets marker gaze state and clears
            // isCapturing_, which EventStep waits on.
            this.countdownES_.onAnimationEvent = delegate (GameObject listener_object)
            {
                countdownES_.gameObject.SetActive(false);

                UnityEngine.Events.UnityAction endAction = () =>
                {
                    escapeMarkerES_.gameObject.SetActive(true);
                    captureMarkerES_.gameObject.SetActive(true);
                    foreach (var elem in finder_)
                    {
                        elem.gameObject.SetActive(false);
                    }
                    ResetMarkersES();
                    isCapturing_ = false;
                };
                StartCoroutine(Capture(endAction));
            };
            this.countdownES_.gameObject.SetActive(false);

            // The capture area has a 640:720 aspect, fitted to the screen height or to the screen
            // width if the screen is too narrow. pos_x and pos_y are the margins on each side in
            // pixels, divided by the overlay scale to convert them to overlay units. For example,
            // on 1920x1080 the width is 1080*640/720 = 960, so pos_x = 480 and pos_y = 0: the side
            // bars are 480 px wide and the top and bottom bars have no height.
            if (Mode.AR == this.mode_)
            {
                int screen_height = Screen.height;
                int screen_width = screen_height * 640 / 720;
                if (Screen.width < screen_width)
                {
                    float rate = (float)Screen.width / (float)screen_width;
                    screen_width = Screen.width;
                    screen_height = (int)((float)screen_height * rate);
                }
                float pos_x = (Screen.width - screen_width) / 2.0f;
                float pos_y = (Screen.height - screen_height) / 2.0f;

                this.finder_[0].rectTransform.anchorMin = new Vector2(0, 1);
                this.finder_[0].rectTransform.anchorMax = new Vector2(1, 1);
                this.finder_[0].rectTransform.offsetMin = new Vector2(0, -pos_y / this.overlay2D_.transform.localScale.y);
                this.finder_[0].rectTransform.offsetMax = new Vector2(0, 0);
                this.finder_[1].rectTransform.anchorMin = new Vector2(0, 0);
                this.finder_[1].rectTransform.anchorMax = new Vector2(1, 0);
                this.finder_[1].rectTransform.offsetMin = new Vector2(0, 0);
                this.finder_[1].rectTransform.offsetMax = new Vector2(0, pos_y / this.overlay2D_.transform.localScale.y);
                this.finder_[2].rectTransform.anchorMin = new Vector2(0, 0);
                this.finder_[2].rectTransform.anchorMax = new Vector2(0, 1);
                this.finder_[2].rectTransform.offsetMin = new Vector2(0, 0);
                this.finder_[2].rectTransform.offsetMax = new Vector2(pos_x / this.overlay2D_.transform.localScale.x, 0);
                this.finder_[3].rectTransform.anchorMin = new Vector2(1, 0);
                this.finder_[3].rectTransform.anchorMax = new Vector2(1, 1);
                this.finder_[3].rectTransform.offsetMin = new Vector2(-pos_x / this.overlay2D_.transform.localScale.x, 0);
                this.finder_[3].rectTransform.offsetMax = new Vector2(0, 0);
                this.finder_[4].rectTransform.anchorMin = new Vector2(0, 0);
                this.finder_[4].rectTransform.anchorMax = new Vector2(0, 0);
                this.finder_[4].rectTransform.offsetMin = new Vector2(0, 0);
                this.finder_[4].rectTransform.offsetMax = new Vector2(0, 0);
            }
            else if ( Mode.VR == this.mode_ )
            {
                // The same fit applied to one eye, half the screen width. For example, on
                // 2400x1080 the half width is 1200 and the area is 960 wide, so pos_x = 120. The
                // centre bar, anchored at the screen's middle, spans pos_x in total, 60 px on each
                // side of the middle.
                int screen_height = Screen.height;
                int screen_width = screen_height * 640 / 720;
                if (Screen.width/2 < screen_width)
                {
                    float rate = (float)(Screen.width/2) / (float)screen_width;
                    screen_width = Screen.width/2;
                    screen_height = (int)((float)screen_height * rate);
                }
                float pos_x = (Screen.width/2 - screen_width) / 2.0f;
                float pos_y = (Screen.height - screen_height) / 2.0f;

                this.finder_[0].rectTransform.anchorMin = new Vector2(0, 1);
                this.finder_[0].rectTransform.anchorMax = new Vector2(1, 1);
                this.finder_[0].rectTransform.offsetMin = new Vector2(0, -pos_y / this.overlay2D_.transform.localScale.y);
                this.finder_[0].rectTransform.offsetMax = new Vector2(0, 0);
                this.finder_[1].rectTransform.anchorMin = new Vector2(0, 0);
                this.finder_[1].rectTransform.anchorMax = new Vector2(1, 0);
                this.finder_[1].rectTransform.offsetMin = new Vector2(0, 0);
                this.finder_[1].rectTransform.offsetMax = new Vector2(0, pos_y / this.overlay2D_.transform.localScale.y);
                this.finder_[2].rectTransform.anchorMin = new Vector2(0, 0);
                this.finder_[2].rectTransform.anchorMax = new Vector2(0, 1);
                this.finder_[2].rectTransform.offsetMin = new Vector2(0, 0);
                this.finder_[2].rectTransform.offsetMax = new Vector2(pos_x / this.overlay2D_.transform.localScale.x, 0);
                this.finder_[3].rectTransform.anchorMin = new Vector2(1, 0);
                this.finder_[3].rectTransform.anchorMax = new Vector2(1, 1);
                this.finder_[3].rectTransform.offsetMin = new Vector2(-pos_x / this.overlay2D_.transform.localScale.x, 0);
                this.finder_[3].rectTransform.offsetMax = new Vector2(0, 0);

                this.finder_[4].rectTransform.anchorMin = new Vector2(0.5f, 0);
                this.finder_[4].rectTransform.anchorMax = new Vector2(0.5f, 1);
                this.finder_[4].rectTransform.offsetMin = new Vector2(-pos_x / 2.0f / this.overlay2D_.transform.localScale.x, 0);
                this.finder_[4].rectTransform.offsetMax = new Vector2(pos_x / 2.0f / this.overlay2D_.transform.localScale.x, 0);
            }
        }
        void FinalEventStep()
        {
        }
        /// <summary>
        /// Passed to SleepFragmentally so that script waits end once the user leaves the event.
        /// </summary>
        bool HasTerminateEventRequestES()
        {
            return this.hasTerminateEventRequestES_;
        }
        /// <summary>
        /// Loads the script for the trigger object's interior and preloads the sounds it needs. It
        /// then places the markers and runs the commands in order. After that it shows both markers
        /// and waits until the user leaves, waits for any running capture, and restores the player,
        /// camera, BGM, object animations and characters under the VR covers.
        /// </summary>
        System.Collections.IEnumerator EventStep()
        {
            this.hasTerminateEventRequestES_ = false;
            this.InitLookAtMarkersES();

            // Remembered so the BGM can be switched back if the script changed it.
            string playing_bgm_id_at_start = sound_.GetPlayBgm();
            string playing_bgm_id = playing_bgm_id_at_start;
            var common_animator_controller = materialData_.GetCharaCommonAnimCtrl();
            // Holds the pre-event state of animators changed by PLAY_OBJECT_ANIMATION without a
            // duration. Only the first snapshot per animator is kept, so the revert at the end
            // returns to the state before the event.
            Dictionary<Animator, ObjectAnimtorSet> object_animator_backup = new Dictionary<Animator, ObjectAnimtorSet>();
            // シナリオ
            {
                MasterData master_data = MasterData.Get();
                MInterior.One interior = master_data.mInterior.Get(this.eventTriggerES_.interior_id);
                // With no interior or no script file, the whole script block is skipped. The event
                // then only shows the markers, which stay wherever they were last placed.
                int script_id = (interior != null) ? interior.script_id : 0;
                byte[] story_file = null;
                if ( 0 != script_id )
                {
                    string script_file_path = FileName.VRScript(script_id);
                    story_file = Util.LoadCacheFile(script_file_path);
                }
                if (story_file != null )
                {
                    this.scriptDataES_ = VRScript.Create(story_file);

                    // シナリオで使用する音声ファイルをオンデマンドロード
                    for (int i = 0; i < scriptDataES_.Count; i++)
                    {
                        // Each distinct SE and BGM id is loaded once and recorded, so
                        // ReleaseLoadMaterial frees it once. Voices are recorded per character id
                        // with their voice ids.
                        VRScript script = scriptDataES_[i];
                        if (script.command == (int)VRScript.Command.PLAY_SE)
                        {
                            string seId = script.getStr(0);
                            if ( false == this.loadSeList_.Contains(seId))
                            {
                                yield return sound_.LoadSe(seId);
                                this.loadSeList_.Add(seId);
                            }
                        }
                        else if (script.command == (int)VRScript.Command.PLAY_BGM)
                        {
                            string bgmId = script.getStr(0);
                            if (false == this.loadBgmList_.Contains(bgmId))
                            {
                                yield return sound_.LoadBgm(bgmId);
                                this.loadBgmList_.Add(bgmId);
                            }
                        }
                        else if (script.command == (int)VRScript.Command.PLAY_VOICE)
                        {
                            int charaId = script.getInt(0);
                            int voiceId = script.getInt(1);
                            if (false == this.loadVoiceList_.ContainsKey(charaId))
                            {
                                yield return sound_.LoadStoryVoice(charaId, voiceId);
                                List<int> list = new List<int>();
                                list.Add(voiceId);
                                this.loadVoiceList_[charaId] = list;
                            }
                            else if (false == this.loadVoiceList_[charaId].Contains(voiceId))
                            {
                                yield return sound_.LoadStoryVoice(charaId, voiceId);
                                this.loadVoiceList_[charaId].Add(voiceId);
                            }
                        }
                    }

                    // マーカー配置
                    var figure_type = master_data.mInteriorFigureType.Get(interior.figure_type);
                    // The figure type's icon offset is rotated by the object's quarter turns about
                    // Y and added to the object's position. For example, with rotate = 1, an
                    // offset of (1, 0, 0) becomes (0, 0, -1).
                    Vector3 escape_marker_position = this.eventTriggerES_.obj.transform.position + Quaternion.AngleAxis(this.eventTriggerES_.rotate * 90.0f, Vector3.up) * new Vector3(figure_type.return_icon_position[0], figure_type.return_icon_position[1], figure_type.return_icon_position[2]);
                    this.escapeMarkerES_.transform.position = escape_marker_position;
                    Vector3 capture_marker_position = this.eventTriggerES_.obj.transform.position + Quaternion.AngleAxis(this.eventTriggerES_.rotate * 90.0f, Vector3.up) * new Vector3(figure_type.picture_icon_position[0], figure_type.picture_icon_position[1], figure_type.picture_icon_position[2]);
                    this.captureMarkerES_.transform.position = capture_marker_position;

                    // シナリオを実行する
                    for (int i = 0; i < scriptDataES_.Count; i++)
                    {
                        // The home and back requests are checked before each command, so a long
                        // script stops at the next command boundary. A home tap becomes FINISH.
                        VRScript script = scriptDataES_[i];
                        if (this.hasGotoMypageRequestMS_)
                        {
                            this.hasTerminateEventRequestES_ = true;
                            RequestStep(Step.FINISH);
                        }
                        if (this.hasTerminateEventRequestES_)
                        {
                            break;
                        }

                        // 視点切り替え - CHANGE_USER_VIEW
                        if (script.command == (int)VRScript.Command.CHANGE_USER_VIEW)
                        {
                            // Parameters 0-2 are the camera offset and 3 its yaw, and 4-6 are the
                            // player offset and 7 its yaw. Both offsets are relative to the
                            // interior origin plus half a cell, rotated with the object.
                            Vector3 cameraPosition = new Vector3(script.getFloat(0), script.getFloat(1), script.getFloat(2));
                            float cameraAngle = script.getFloat(3);
                            Vector3 playerPosition = new Vector3(script.getFloat(4), script.getFloat(5), script.getFloat(6));
                            float playerAngle = script.getFloat(7);

                            // For example, an object with rotate = 1 at pos (4, 2) with size_z 2
                            // has origin (4, 0, 4), which becomes (4.5, 0, 4.5) here.
                            Vector3 origin = CalcInteriorOrigin(this.eventTriggerES_);
                            float rot_y = this.eventTriggerES_.rotate * 90.0f;
                            origin.x += 0.5f;
                            origin.z += 0.5f;

                            cameraPosition = Quaternion.AngleAxis(rot_y, Vector3.up) * cameraPosition;
                            this.camera_.transform.position = origin + cameraPosition;
                            this.camera_.offset = Quaternion.AngleAxis(rot_y + cameraAngle, Vector3.up);
                            this.camera_.Reset();

                            playerPosition = Quaternion.AngleAxis(rot_y, Vector3.up) * playerPosition;
                            this.avatarControl_.script.gameObject.transform.localPosition = origin + playerPosition;
                            this.avatarControl_.script.gameObject.transform.rotation = Quaternion.AngleAxis(rot_y + playerAngle, Vector3.up);

                            // After the Replace call on the player's id, the id is written at the
                            // floored x and z of the player's new position.
                            int ix = Util.Floor(this.avatarControl_.script.gameObject.transform.localPosition.x);
                            int iy = Util.Floor(this.avatarControl_.script.gameObject.transform.localPosition.z);
                            this.statusMap_.Replace(0, playerStatusId_);
                            this.statusMap_.Write(ix, iy, this.playerStatusId_);
                        }
                        // 再配置(アニメなし) - TRANSFER_CHARACTOR
                        else if (script.command == (int)VRScript.Command.TRANSFER_CHARACTOR)
                        {
                            // Parameter 0 is the slot id used by later commands, 1 the character
                            // id (0 means the staff character nearest the trigger object), 2-4 the
                            // position, 5 the yaw, and 6 and 7 the body and face motions.
                            int location_id = script.getInt(0);
                            int target = script.getInt(1);
                            float x = script.getFloat(2);
                            float y = script.getFloat(3);
                            float z = script.getFloat(4);
                            float rotY = script.getFloat(5);
                            String motion_name = script.getStr(6);
                            String faceMotion_name = script.getStr(7);

                            // ターゲットキャラを探す
                            RoomChara chara = null;
                            if (target == 0)
                            {
                                List<KeyValuePair<RoomChara, float>> distList = new List<KeyValuePair<RoomChara, float>>();
                                foreach (RoomCharaControl charaControl in charaControl_)
                                {
                                    RoomChara c = charaControl.roomChara;
                                    float dist = Vector3.Distance(this.eventTriggerES_.obj.transform.position, c.transform.position);
                                    distList.Add(new KeyValuePair<RoomChara, float>(c, dist));
                                }
                                if ( 0 < distList.Count )
                                {
                                    // Ascending distance, so the first element taken is the
                                    // nearest character.
                                    var sort = distList.OrderBy(n => n.Value);
                                    foreach (var last in sort)
                                    {
                                        chara = last.Key;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                foreach (RoomCharaControl charaControl in charaControl_)
                                {
                                    if (charaControl.charaId == target)
                                    {
                                        chara = charaControl.roomChara;
                                        break;
                                    }
                                }
                            }
                            // A target that matches no loaded character skips this command
                            // silently.
                            if ( null == chara )
                            {
                                continue;
                            }

                            // event_chara is a new object, so the stored entry never equals it.
                            // Any character already in this slot is handed back to autonomous
                            // control before the slot is reassigned.
                            EventCharaProperty event_chara = new EventCharaProperty();
                            if ( eventCharaTableES_.ContainsKey(location_id))
                            {
                                if ( eventCharaTableES_[location_id] != event_chara )
                                {
                                    eventCharaTableES_[location_id].chara.RequestAutonomy();
                                }
                            }
                            {
                                Transform avatar = chara.transform.GetChild(0);
                                event_chara.chara = chara;
                                // The animator is looked up on the child named "chara" under the
                                // character's first child.
                                event_chara.animator = (null != avatar) ? avatar.Find("chara").GetComponent<Animator>() : null;
                                event_chara.animatorType = 0;
                                event_chara.motion = string.Empty;
                                event_chara.faceMotion = string.Empty;
                                event_chara.chara.RequestHeteronomy();
                                // Waits frame by frame until the character reports script control,
                                // so that the transfer and motions below are not overridden by its
                                // own behaviour.
                                while ( !event_chara.chara.IsHeteronomy() )
                                {
                                    yield return null;
                                }
                            }
                            // The stored motion and face motion become the resting pose that
                            // PLAY_MOTION returns to after a timed motion.
                            eventCharaTableES_[location_id] = event_chara;

                            {
                                Vector3 origin = CalcInteriorOrigin(this.eventTriggerES_);
                                Vector3 position = new Vector3(x, y, z);
                                float rot_y = this.eventTriggerES_.rotate * 90.0f;
                                position = Quaternion.AngleAxis(rot_y, Vector3.up) * position;
                                // The script's y is used directly, while x and z are rotated with
                                // the object and offset from its origin plus half a cell.
                                event_chara.chara.Transfer(new Vector3(origin.x + 0.5f + position.x, position.y, origin.z + 0.5f + position.z));
                                event_chara.chara.gameObject.transform.rotation = Quaternion.AngleAxis(rot_y + rotY, Vector3.up);
                            }

                            event_chara.motion = motion_name;
                            event_chara.chara.CrossFade(event_chara.motion, 0.1f);

                            event_chara.faceMotion = faceMotion_name;
                            event_chara.chara.FacePlay(event_chara.faceMotion);
                        }
                        // モーション再生 - PLAY_MOTION
                        else if (script.command == (int)VRScript.Command.PLAY_MOTION)
                        {
                            // Parameters: 0 is the slot, 1 the start wait and 2 the duration (both
                            // in hundredths of a second), 3 the body motion and 4 the face motion.
                            // An empty name leaves that part unchanged. With a duration of 0, the
                            // motion keeps playing.
                            int location_id = script.getInt(0);
                            float wait_sec = script.getSec(1);
                            float duration_sec = script.getSec(2);
                            string motion_name = script.getStr(3);
                            string faceMotion_name = script.getStr(4);

                            // 有効なキャラか判定
                            if (!eventCharaTableES_.ContainsKey(location_id)) { continue; }
                            EventCharaProperty eventChara = eventCharaTableES_[location_id];
                            if (eventChara == null) { continue; }

                            // 開始待ち
                            if ( 0 < wait_sec )
                            {
                                // A wait that can be interrupted: a back request ends it within
                                // about half a second.
                                yield return SleepFragmentally( wait_sec, new Awakening( HasTerminateEventRequestES ) );
                            }

                            // モーション再生開始
                            if ( motion_name != string.Empty )
                            {
                                eventChara.chara.CrossFade(motion_name, 0.1f);
                            }
                            if (faceMotion_name != string.Empty)
                            {
                                eventChara.chara.FacePlay(faceMotion_name);
                            }

                            // 終了待ち
                            if (0 < duration_sec)
                            {
                                // After the duration, only the parts that were changed return to
                                // the slot's stored motion and face.
                                yield return SleepFragmentally(duration_sec, new Awakening(HasTerminateEventRequestES));

                                // 退避ポイントまで戻す
                                if (motion_name != string.Empty)
                                {
                                    eventChara.chara.CrossFade(eventChara.motion, 0.1f);
                                }
                                if (faceMotion_name != string.Empty)
                                {
                                    eventChara.chara.FacePlay(eventChara.faceMotion);
                                }
                            }
                        }
                        // オブジェクトアニメーション再生 - PLAY_OBJECT_ANIMATION
                        else if (script.command == (int)VRScript.Command.PLAY_OBJECT_ANIMATION)
                        {
                            // Plays the named state on every Animator under the trigger object,
                            // including inactive ones. With a duration, each animator is
                            // snapshotted and reverted afterwards. Without one, the first snapshot
                            // per animator goes into object_animator_backup so it can be reverted
                            // when the event ends.
                            float wait_sec = script.getSec(0);
                            float duration_sec = script.getSec(1);
                            string motion_name = script.getStr(2);

                            // 開始待ち
                            if (0 < wait_sec)
                            {
                                yield return SleepFragmentally(wait_sec, new Awakening(HasTerminateEventRequestES));
                            }

                            // モーション再生開始
                            var duration_object_animator_backup = new List<ObjectAnimtorSet>();
                            if ( string.Empty != motion_name )
                            {
                                Animator[] animators = this.eventTriggerES_.obj.transform.GetComponentsInChildren<Animator>(true);
                                if (null != animators)
                                {
                                    foreach ( var animator in animators)
                                    {
                                        if ( 0 < duration_sec )
                                        {
                                            duration_object_animator_backup.Add(new ObjectAnimtorSet(animator));
                                        }
                                        else if ( false == object_animator_backup.ContainsKey(animator) )
                                        {
                                            object_animator_backup[animator] = new ObjectAnimtorSet(animator);
                                        }
                                        animator.Play(motion_name);
                                    }
                                }
                            }

                            // 終了待ち
                            if (0 < duration_sec)
                            {
                                yield return SleepFragmentally(duration_sec, new Awakening(HasTerminateEventRequestES));
                                foreach ( var elem in duration_object_animator_backup )
                                {
                                    elem.Revert();
                                }
                                duration_object_animator_backup.Clear();
                            }
                        }
                        // Se再生 - PLAY_SE
                        else if (script.command == (int)VRScript.Command.PLAY_SE)
                        {
                            // Plays immediately; the sound was loaded in the preload pass.
                            string seId = script.getStr(0);
                            float wait_sec = script.getSec(1);

                            sound_.PlaySe( seId );
                        }
                        // Bgm再生 - PLAY_BGM
                        else if (script.command == (int)VRScript.Command.PLAY_BGM)
                        {
                            string bgmId = script.getStr(0);
                            float wait_sec = script.getSec(1);

                            // Recording the new id is what makes the end of the event switch back
                            // to the starting BGM.
                            playing_bgm_id = bgmId;
                            sound_.StopBgm();
                            sound_.PlayBgm(playing_bgm_id, true);
                        }
                        // キャラクター発言 - PLAY_VOICE
                        else if (script.command == (int)VRScript.Command.PLAY_VOICE)
                        {
                            string voiceId = script.getStr(0);
                            float wait_sec = script.getSec(1);

                            sound_.PlayVoice(voiceId);
                        }
                        // フェードアウト - FADEOUT
                        else if (script.command == (int)VRScript.Command.FADEOUT )
                        {
                            // Both fades use the sliding VR covers and take about half a second.
                            yield return FadeOutVR();
                        }
                        // フェードイン - FADEIN
                        else if (script.command == (int)VRScript.Command.FADEIN )
                        {
                            yield return FadeInVR();
                        }
                        // 待機 - WAIT
                        else if (script.command == (int)VRScript.Command.WAIT )
                        {
                            // A plain wait that a back request cannot shorten, unlike the waits in
                            // PLAY_MOTION.
                            float wait_sec = script.getSec(0);
                            {
                                yield return new WaitForSeconds(wait_sec);
                            }
                        }
                        // キャラアニメーターの切り替え - CHANGE_CONTROLLER
                        else if (script.command == (int)VRScript.Command.CHANGE_CONTROLLER)
                        {
                            // Parameter 0 is the slot and 1 the controller type, 0 for the common
                            // controller and 1 for a dance controller. Slots whose character is
                            // not a loaded staff character, or that have no animator, are skipped.
                            int location_id = script.getInt(0);
                            int controller_type = script.getInt(1);

                            // 有効なキャラか判定
                            if (!eventCharaTableES_.ContainsKey(location_id)) { continue; }
                            EventCharaProperty eventChara = eventCharaTableES_[location_id];
                            RoomCharaControl charaControl = charaControl_.Find(itr => (itr.roomChara == eventChara.chara));
                            if ( null == charaControl )
                            {
                                continue;
                            }
                            // アニメーター未設定は抜ける
                            if (null == eventChara.animator)
                            {
                                continue;
                            }
                            // 要望によりAnimatorは下記の通り切り替える
                            // 　メンバに含まれる場合
                            //  　通常 : 共通キャラコン
                            //  　ダンス : 所持しているキャラコンを転用
                            // 　メンバに含ない場合
                            //  　通常 : 共通キャラコン
                            //  　ダンス : 既定のダンス用キャラコン
                            UnityEngine.RuntimeAnimatorController animatorController = null;
                            {
                                // The first non-zero main card whose character matches decides the
                                // controller. Each dance id's controller is loaded once and cached
                                // in loadDanceAnimDict_, and ReleaseLoadMaterial frees it when the
                                // event ends.
                                var nowDeck = userData_.NowDeck();
                                List<int> deckList = nowDeck.MainCards(false);
                                bool isInDeck = false;
                                for (int j = 0; j < deckList.Count; ++j)
                                {
                                    int card_id = deckList[j];
                                    if (card_id == 0)
                                    {
                                        continue;
                                    }
                                    MCard.One card = this.masterData_.mCard.Get(card_id);
                                    if (card.chara_id != charaControl.charaId)
                                    {
                                        continue;
                                    }
                                    if ( controller_type == 0 )
                                    {
                                        animatorController = common_animator_controller;
                                    }
                                    else if (controller_type == 1)
                                    {
                                        int avatar_id = this.userData_.CharaAvatar(card.chara_id);
                                        int dance_id = card.dance_id;
                                        if (!this.loadDanceAnimDict_.ContainsKey(dance_id))
                                        {
                                            yield return this.materialData_.LoadCharaDanceAnimCtrl(dance_id);
                                            loadDanceAnimDict_[dance_id] = this.materialData_.GetCharaDanceAnimCtrl(dance_id);
                                        }
                                        animatorController = loadDanceAnimDict_[dance_id];
                                    }
                                    isInDeck = true;
                                    break;
                                }
                                if (!isInDeck)
                                {
                                    if (controller_type == 0)
                                    {
                                        animatorController = common_animator_controller;
                                    }
                                    else if (controller_type == 1)
                                    {
                                        int dance_id = 0;
                                        if (!this.loadDanceAnimDict_.ContainsKey(dance_id))
                                        {
                                            yield return this.materialData_.LoadCharaDanceAnimCtrl(dance_id);
                                            loadDanceAnimDict_[dance_id] = this.materialData_.GetCharaDanceAnimCtrl(dance_id);
                                        }
                                        animatorController = loadDanceAnimDict_[dance_id];
                                    }
                                }
                            }
                            // Recording the type lets the end of the event restore the common
                            // controller only on slots that were switched away from type 0.
                            eventChara.animatorType = controller_type;
                            eventChara.animator.runtimeAnimatorController = animatorController;
                        }
                        // マーカー表示 - SHOW_MARKER
                        else if (script.command == (int)VRScript.Command.SHOW_MARKER)
                        {
                            // Parameter 0 selects the marker, 1 for back and 2 for capture.
                            // Parameter 1 hides it on 0 and shows it on 1. Other values are
                            // ignored.
                            int marker_type = script.getInt(0);
                            int state = script.getInt(1);

                            if ( 1 == marker_type )
                            {
                                if ( 0 == state )
                                {
                                    HideEscapeMarkersES();
                                }
                                else if ( 1 == state )
                                {
                                    ShowEscapeMarkersES();
                                }
                            }
                            else if (2 == marker_type)
                            {
                                if (0 == state)
                                {
                                    this.HideCaptureMarkersES();
                                }
                                else if ( 1 == state )
                                {
                                    ShowCaptureMarkersES();
                                }
                            }
                        }
                        // プレイヤーがモーションを再生 - PLAYER_MOTION
                        else if (script.command == (int)VRScript.Command.PLAYER_MOTION)
                        {
                            // An empty motion id leaves the avatar's current motion playing.
                            string motionId = script.getStr(0);
                            if ( string.Empty != motionId )
                            {
                                this.avatarControl_.script.Play(motionId);
                            }
                        }
                        // プレイヤーのサイズを変更 - PLAYER_SCALE
                        else if ( script.command == (int)VRScript.Command.PLAYER_SCALE )
                        {
                            // A uniform scale; the event end restores PLAYER_DEFAULT_SCALE.
                            float scale = script.getFloat(0);
                            this.avatarControl_.ObjectScale(new Vector3(scale, scale, scale));
                        }
                    }
                }
            }

            // イベント終了 - システムメッセージ
            this.ShowEscapeMarkersES();
            this.ShowCaptureMarkersES();

            // With the script done, both markers are visible. This loop waits for the back marker
            // or a home tap.
            while (!this.hasTerminateEventRequestES_)
            {
                if ( hasGotoMypageRequestMS_ )
                {
                    this.hasTerminateEventRequestES_ = true;
                    RequestStep( Step.FINISH );
                }
                yield return null;
            }
            // Leaving before isCapturing_ clears would let the capture's end action show the
            // markers again after HideMarkersES below.
            while ( isCapturing_ )
            {
                yield return null;
            }

            // プレイヤーとカメラを戻す
            yield return FadeOutVR();
            // Everything below runs while the black covers hide the scene.
            this.HideMarkersES();
            this.avatarControl_.script.gameObject.transform.localPosition = this.defaultPlayerPosition_;
            this.avatarControl_.script.gameObject.transform.rotation = this.defaultPlayerRotation_;
            foreach ( var elem in object_animator_backup )
            {
                elem.Value.Revert();
            }
            object_animator_backup.Clear();
            {
                // The restored position is written back into statusMap_ the same way
                // CHANGE_USER_VIEW does it.
                int ix = Util.Floor(this.avatarControl_.script.gameObject.transform.localPosition.x);
                int iy = Util.Floor(this.avatarControl_.script.gameObject.transform.localPosition.z);
                this.statusMap_.Replace(0, playerStatusId_);
                this.statusMap_.Write(ix, iy, this.playerStatusId_);
            }
            this.avatarControl_.script.Play(ConstData.CHARA_MTN_STAND);
            this.avatarControl_.ObjectScale(PLAYER_DEFAULT_SCALE);
            // The camera offset goes back to identity, undoing the yaw that CHANGE_USER_VIEW set.
            this.camera_.transform.position = this.defaultCameraPosition_;
            this.camera_.offset = Quaternion.identity;
            this.camera_.Reset();

            // Bgm再生位置を戻す
            if (playing_bgm_id_at_start != playing_bgm_id)
            {
                // Only called when a PLAY_BGM command changed the track.
                sound_.PlayBgm(playing_bgm_id_at_start, true);
            }

            // キャラクターを通常状態に戻す
            foreach (var elem in eventCharaTableES_)
            {
                // Each character used in the event moves to a random position, gets the common
                // controller back if a dance controller was set, resets its face and is handed
                // back to autonomous control. The next loop waits until every one of them has left
                // script control before the table is cleared.
                elem.Value.chara.Transfer(areaObject_.areaSetting.SearchRandomPositionOne().ToVector3D());
                if (elem.Value.animatorType != 0)
                {
                    elem.Value.animator.runtimeAnimatorController = common_animator_controller;
                }
                elem.Value.chara.FacePlay("Normal");
                elem.Value.chara.RequestAutonomy();
            }
            foreach ( var itr in eventCharaTableES_)
            {
                while ( itr.Value.chara.IsHeteronomy() )
                {
                    yield return null;
                }
            }
            eventCharaTableES_.Clear();

            // Frees the sounds and controllers loaded for this event, so the next event loads them
            // again.
            this.FinalLookAtMarkersES();
            // When leaving to the home screen, the covers stay down and Drive's white fade
            // follows.
            if ( ! hasGotoMypageRequestMS_ )
            {
                yield return new WaitForSeconds(1.0f);
                yield return FadeInVR();
            }
        }
        /// <summary>
        /// The enable time blocks marker gaze for two seconds after InitEventStep and after each
        /// capture.
        /// </summary>
        void UpdateEventStep()
        {
            bool enableEventTime = (Time.realtimeSinceStartup >= this.eventEnableTimeES_);
            this.MonitorLookAtMarkersES(enableEventTime);
            this.UpdateCountDownAnimationES();
        }
        void InitLookAtMarkersES()
        {
            this.ResetMarkersES().HideMarkersES();
        }
        void FinalLookAtMarkersES()
        {
            this.ReleaseLoadMaterial();
        }
        /// <summary>
        /// Unlike the main step, the first active marker in list order that is gazed wins, with the
        /// back marker checked before the capture marker. The stopwatch advances every frame and
        /// resets only when no marker is gazed, so moving the gaze straight from one marker to the
        /// other keeps the time already counted.
        /// </summary>
        void MonitorLookAtMarkersES(bool enableEventTime)
        {
            // 向きをアイコンに合わせる
            foreach ( var elem in this.markersES_ )
            {
                elem.transform.eulerAngles = this.camera_.transform.eulerAngles;
            }
            if ( false == enableEventTime )
            {
                return;
            }
            if ( this.isGazingES_ )
            {
                return;
            }
            this.stopWatchES_.Update();
            bool is_gazing = false;
            foreach ( var elem in this.markersES_)
            {
                if ( !elem.gameObject.activeSelf)
                {
                    continue;
                }
                // !is_gazing makes sure only one marker per frame becomes Active or Decide.
                if (!is_gazing && Util.IsGazingObject( elem.transform.position, this.camera_.transform, MARKER_LOOK_AT_RANGE_MS ) )
                {
                    is_gazing = true;
                    if ( this.stopWatchES_.IsPassed(2.0f) )
                    {
                        isGazingES_ = true;
                        elem.ActionState = Marker.Action.Decide;
                    }
                    else
                    {
                        elem.ActionState = Marker.Action.Active;
                    }
                }
                else
                {
                    elem.ActionState = Marker.Action.Static;
                }
            }
            if ( !is_gazing )
            {
                this.stopWatchES_.Reset();
            }
        }
        RoomVR ShowEscapeMarkersES()
        {
            this.escapeMarkerES_.gameObject.SetActive( true );
            return this;
        }
        RoomVR HideEscapeMarkersES()
        {
            this.escapeMarkerES_.gameObject.SetActive( false );
            return this;
        }
        RoomVR ShowCaptureMarkersES()
        {
            this.captureMarkerES_.gameObject.SetActive( true );
            return this;
        }
        RoomVR HideCaptureMarkersES()
        {
            this.captureMarkerES_.gameObject.SetActive( false );
            return this;
        }
        /// <summary>
        /// Also resets the two markers directly and clears the decision, so gazing works again
        /// after a capture.
        /// </summary>
        RoomVR ResetMarkersES()
        {
            foreach (var elem in this.markersES_)
            {
                elem.ActionState = Marker.Action.Static;
            }
            this.escapeMarkerES_.ActionState = Marker.Action.Static;
            this.captureMarkerES_.ActionState = Marker.Action.Static;
            this.isGazingES_ = false;
            this.stopWatchES_.Reset();
            return this;
        }
        RoomVR ShowMarkersES()
        {
            return this.ShowEscapeMarkersES().ShowCaptureMarkersES();
        }
        RoomVR HideMarkersES()
        {
            return this.HideEscapeMarkersES().HideCaptureMarkersES();
        }
        void UpdateCountDownAnimationES()
        {
            if (!this.countdownES_.gameObject.activeSelf)
            {
                return;
            }
            // Keeps the countdown 0.5 in front of the camera and facing the same way while it
            // plays.
            Vector3 pos = this.camera_.transform.position + this.camera_.transform.rotation * Vector3.forward * 0.5f;
            this.countdownES_.gameObject.transform.position = pos;
            this.countdownES_.gameObject.transform.rotation = this.camera_.transform.rotation;
        }

        /// <summary>
        /// Builds the exit confirmation window and a yes/no choice under the marker layer, then
        /// hides both. Build is called only after both buttons are parented and scaled.
        /// </summary>
        void InitDoorStep()
        {
            GameObject prefab = Resources.Load<GameObject>("3D/Choice/Prefabs/VRMessageWindow");
            this.messageWindowDR_ = Util.InstantiateGameObject(prefab).GetComponent<MessageWindow>();
            this.messageWindowDR_.gameObject.transform.SetParent(this.markerLayer_, false);
            this.messageWindowDR_.TextMesh.text = "ＶＲ体験を終了します。\nよろしいですか？";
            this.messageWindowDR_.Window.transform.localScale = new Vector3(2.5f,1.0f,1.0f);

            prefab = Resources.Load<GameObject>("3D/Choice/Prefabs/VRChoice");
            this.choiceDR_ = Util.InstantiateGameObject(prefab).GetComponent<Norterix.VR.Choice>();
            prefab = Resources.Load<GameObject>("3D/Choice/Prefabs/VRButton");
            this.yesButtonDR_ = Util.InstantiateGameObject(prefab).GetComponent<ChoiceButton>();
            this.noButtonDR_ = Util.InstantiateGameObject(prefab).GetComponent<ChoiceButton>();
            this.choiceDR_.gameObject.transform.SetParent(this.markerLayer_, false);
            this.yesButtonDR_.gameObject.transform.SetParent(this.choiceDR_.gameObject.transform, false);
            this.noButtonDR_.gameObject.transform.SetParent(this.choiceDR_.gameObject.transform, false);
            this.yesButtonDR_.TextMesh.text = "は\u3000い";
            this.yesButtonDR_.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            this.noButtonDR_.TextMesh.text = "いいえ";
            this.noButtonDR_.gameObject.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            this.choiceDR_.Build();             // 配置情報集計

            this.messageWindowDR_.gameObject.SetActive(false);
            this.choiceDR_.gameObject.SetActive(false);
        }
        void FinalDoorStep()
        {
        }
        /// <summary>
        /// Fades out, hides the dancers and turns the window and buttons to face the door marker
        /// from the camera. It then fades in and waits for a choice. Yes, or a home tap, requests
        /// FINISH with the covers still down. No restores the room and returns to MAIN.
        /// </summary>
        System.Collections.IEnumerator DoorStep()
        {
            this.hasEndRequestDR_ = false;
            bool is_running = true;
            yield return FadeOutVR();
            this.areaObject_.dancerLayer.gameObject.SetActive(false);

            // 向きを登艦ポイントに合わせる
            Vector3 view_ray = this.doorPosition_ - this.baseCamera_.transform.position;
            // The yaw toward the door on the horizontal plane. For example, a view ray of (1, 0,
            // 1) gives atan2(1, 1) = 45 degrees.
            float rot_y = (Mathf.Atan2(view_ray.x, view_ray.z) * Mathf.Rad2Deg);
            // The window sits 2 ahead and 0.25 up from the camera along that yaw. The yes button
            // is 1 to its left and the no button 1 to its right, both 0.5 down.
            this.messageWindowDR_.gameObject.transform.position = this.baseCamera_.transform.position
            + (Quaternion.AngleAxis(rot_y, Vector3.up) * new Vector3(0, 0.25f, 2.0f));
            this.messageWindowDR_.transform.eulerAngles = new Vector3(0, rot_y, 0);

            // ボタン
            this.choiceDR_.OnSelectEvent = delegate (int index)
            {
                // Index 0 is the first button, yes, which ends the experience. Any selection stops
                // the wait.
                if ( index == 0 )
                {
                    this.hasEndRequestDR_ = true;
                }
                else if ( index == 1 )
                {
                }
                is_running = false;
            };
            this.yesButtonDR_.gameObject.transform.position = this.baseCamera_.transform.position
            + (Quaternion.AngleAxis(rot_y, Vector3.up) * new Vector3(-1.0f, -0.5f, 2.0f));
            this.noButtonDR_.gameObject.transform.position = this.baseCamera_.transform.position
            + (Quaternion.AngleAxis(rot_y, Vector3.up) * new Vector3(1.0f, -0.5f, 2.0f));
            this.noButtonDR_.transform.eulerAngles = new Vector3(0, rot_y, 0);
            this.yesButtonDR_.transform.eulerAngles = new Vector3(0, rot_y, 0);

            this.messageWindowDR_.gameObject.SetActive(true);
            this.choiceDR_.gameObject.SetActive(true);
            yield return new WaitForSeconds(1.0f);
            yield return FadeInVR();

            while ( is_running )
            {
                if ( this.hasGotoMypageRequestMS_ )
                {
                    is_running = false;
                    this.hasEndRequestDR_ = true;
                }
                yield return null;
            }
            if (this.hasEndRequestDR_)
            {
                RequestStep(Step.FINISH);
            }
            else
            {
                yield return FadeOutVR();
                this.areaObject_.dancerLayer.gameObject.SetActive(true);
                this.messageWindowDR_.gameObject.SetActive(false);
                this.choiceDR_.gameObject.SetActive(false);
                yield return new WaitForSeconds(1.0f);
                yield return FadeInVR();

                RequestStep(Step.MAIN);
            }
        }
        /// <summary>
        /// Passes the camera's position and forward direction to the choice every frame with range
        /// 15, and stops once the end has been decided.
        /// </summary>
        void UpdateDoorStep()
        {
            if (!this.hasEndRequestDR_ && null != this.choiceDR_)
            {
                this.choiceDR_.LookAt(this.baseCamera_.transform.position, this.baseCamera_.transform.rotation * Vector3.forward, MARKER_LOOK_AT_RANGE_MS);
            }
        }

        /// <summary>
        /// Sleeps in chunks of at most ShortSleepTime (0.5 s) and checks the callback after each
        /// chunk. For example, 1.2 s becomes 0.5 + 0.5 + 0.2. The callback is first checked after
        /// one chunk, so there is always at least one short sleep.
        /// </summary>
        System.Collections.IEnumerator SleepFragmentally(float time, Awakening awakening_event)
        {
            float end_time = Time.realtimeSinceStartup + time;
            for (; ; )
            {
                float sleep_time = (end_time - Time.realtimeSinceStartup);
                if (ShortSleepTime < sleep_time)
                {
                    sleep_time = ShortSleepTime;
                }
                yield return new WaitForSeconds(sleep_time);
                if (awakening_event() || end_time <= Time.realtimeSinceStartup)
                {
                    yield break;
                }
            }
        }
        System.Collections.IEnumerator Capture(UnityEngine.Events.UnityAction onAfter)
        {
            Texture2D texture = null;
            // Reading pixels is done after the frame has finished rendering, so the captured image
            // matches what is on screen.
            yield return new WaitForEndOfFrame();
            {
                if (Mode.AR == mode_)
                {
                    int screen_height = Screen.height;
                    int screen_width = screen_height * 640 / 720;
                    if (Screen.width < screen_width)
                    {
                        float rate = (float)Screen.width / (float)screen_width;
                        screen_width = Screen.width;
                        screen_height = (int)((float)screen_height * rate);
                    }
                    texture = new Texture2D(screen_width, screen_height);
                    // Reads the same centred 640:720 rectangle that the AR finder leaves open. In
                    // VR mode the next branch reads it from the left eye's half of the screen.
                    texture.ReadPixels(new Rect((Screen.width - screen_width) / 2, (Screen.height - screen_height) / 2, screen_width, screen_height), 0, 0);
                    texture.Apply();
                }
                else if (Mode.VR == this.mode_)
                {
                    int screen_height = Screen.height;
                    int screen_width = screen_height * 640 / 720;
                    if (Screen.width / 2 < screen_width)
                    {
                        float rate = (float)(Screen.width / 2) / (float)screen_width;
                        screen_width = Screen.width / 2;
                        screen_height = (int)((float)screen_height * rate);
                    }
                    texture = new Texture2D(screen_width, screen_height);
                    texture.ReadPixels(new Rect((Screen.width / 2 - screen_width) / 2, (Screen.height - screen_height) / 2, screen_width, screen_height), 0, 0);
                    texture.Apply();
                }
            }

            // 過剰保存ならば削除
            {
                FileInfo[] infos = CaptureUtil.GetCaptureImageFileList();
                // At 15 or more saved images, the oldest files are deleted so that 14 remain
                // before the new one is written. For example, 17 files leads to deleting 3.
                if (15 <= infos.Length)   // <に書き換えるとデバイスに表示されるのがファイル数と一致しない
                {
                    int delete_count = infos.Length - 15 + 1;
                    FileInfo[] delete_targets = infos.OrderBy(n => n.LastWriteTimeUtc).ToArray();
                    for (int i = 0; i < delete_count; i++)
                    {
                        File.Delete(delete_targets[i].FullName);
                    }
                }
            }

            // PNG保存
            DateTime now = DateTime.Now;
            // The name has a resolution of one second, and File.WriteAllBytes overwrites an
            // existing file, so two captures in the same second leave only one image.
            String fileName = now.ToString("yyyy_MM_dd_HH_mm_ss") + ".png";
            String path = CaptureUtil.CaptureDirectlyPath();
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The directory path is concatenated without a separator, so CaptureDirectlyPath must
            // end with one.
            path += fileName;
            // 保存と読み込みチェック
            {
                byte[] bytes = texture.EncodeToPNG();
                File.WriteAllBytes(path, bytes);
                FileInfo info = new FileInfo(path);
                // When the file's size on disk differs from the PNG byte count, the file is
                // deleted and no preview is shown, but onAfter still runs below.
                if (info.Length != bytes.Length)
                {
                    File.Delete(path);
                }
                else
                {
                    blackoutCurtain_.gameObject.SetActive(true);

                    if (Mode.AR == this.mode_)
                    {
                        // Fits the preview inside 560x630 while keeping its aspect. For example, a
                        // 960x1080 capture gives min(560/960, 630/1080) = 0.583, which is exactly
                        // 560x630, because both shapes are 8:9.
                        Vector2 ratio = new Vector2(texture.width, texture.height);
                        Vector2 splite_ratio = new Vector2(560f / ratio.x, 630f / ratio.y);
                        float scale = (splite_ratio.x < splite_ratio.y) ? splite_ratio.x : splite_ratio.y;
                        captureImage1_.rectTransform.sizeDelta = ratio * scale;
                        this.captureImage1Object_.gameObject.SetActive(true);
                        this.captureImage1_.texture = texture;
                        this.captureImage1Animator_.Play("Capture");
                    }
                    else if (Mode.VR == this.mode_)
                    {
                        Vector2 ratio = new Vector2(texture.width, texture.height);
                        Vector2 splite_ratio = new Vector2(560f / ratio.x, 630f / ratio.y);
                        float scale = (splite_ratio.x < splite_ratio.y) ? splite_ratio.x : splite_ratio.y;
                        this.captureImage2_[0].rectTransform.sizeDelta = ratio * scale;
                        this.captureImage2_[1].rectTransform.sizeDelta = ratio * scale;
                        this.captureImage2Object_[0].gameObject.SetActive(true);
                        this.captureImage2Object_[1].gameObject.SetActive(true);
                        this.captureImage2_[0].texture = texture;
                        this.captureImage2_[1].texture = texture;
                        this.captureImage2Animator_[0].Play("Capture");
                        this.captureImage2Animator_[1].Play("Capture");
                    }

                    // The preview stays up for three seconds, then plays "CaptureEnd". That
                    // animation's event freezes the animator and releases the wait below, and half
                    // a second later the preview is hidden.
                    yield return new WaitForSeconds(3.0f);
                    bool isRunning = true;
                    if (Mode.AR == this.mode_)
                    {
                        this.captureImage1AnimationListener_.onAnimationEvent = delegate (GameObject gameObject)
                        {
                            this.captureImage1Animator_.speed = 0;
                            isRunning = false;
                        };
                        this.captureImage1Animator_.Play("CaptureEnd");
                        this.captureImage1Animator_.speed = 1;
                    }
                    else if (Mode.VR == this.mode_)
                    {
                        // Only the left preview's listener is hooked, and its event freezes both
                        // sides at once.
                        this.captureImage2AnimationListener_.onAnimationEvent = delegate (GameObject gameObject)
                        {
                            this.captureImage2Animator_[0].speed = 0;
                            this.captureImage2Animator_[1].speed = 0;
                            isRunning = false;
                        };
                        this.captureImage2Animator_[0].Play("CaptureEnd");
                        this.captureImage2Animator_[1].Play("CaptureEnd");
                        this.captureImage2Animator_[0].speed = 1;
                        this.captureImage2Animator_[1].speed = 1;
                    }
                    while (isRunning)
                    {
                        yield return null;
                    }
                    yield return new WaitForSeconds(0.5f);

                    if (Mode.AR == this.mode_)
                    {
                        this.captureImage1Object_.gameObject.SetActive(false);
                    }
                    else if (Mode.VR == this.mode_)
                    {
                        this.captureImage2Object_[0].gameObject.SetActive(false);
                        this.captureImage2Object_[1].gameObject.SetActive(false);
                    }
                    blackoutCurtain_.gameObject.SetActive(false);
                    Util.DestroyAny(texture);

                    // Brings back the VR frame hidden when the capture started.
                    if (Mode.VR == mode_)
                    {
                        this.vrFrame_.SetActive(true);
                    }
                }
            }
			// Re-arms the two-second gaze delay, so the markers that onAfter shows again cannot be
			// triggered straight away.
			this.eventEnableTimeES_ = Time.realtimeSinceStartup + EVENT_STRAT_ENABLE_WAIT;
            onAfter();
        }

        /// <summary>
        /// Picks the corner of the object's footprint that becomes its local origin after rotate
        /// quarter turns. For example, rotate 2 at pos (3, 4) with size (2, 1) gives (5, 0, 5). Any
        /// rotate outside 0 to 3 leaves (0, 0, 0).
        /// </summary>
        private static Vector3 CalcInteriorOrigin(FieldObject fieldObject)
        {
            Vector3 origin = new Vector3();
            if (fieldObject.rotate == 0)
            {
                origin.Set(fieldObject.pos_x, 0, fieldObject.pos_z);
            }
            else if (fieldObject.rotate == 1)
            {
                origin.Set(fieldObject.pos_x, 0, fieldObject.pos_z + fieldObject.size_z);
            }
            else if (fieldObject.rotate == 2)
            {
                origin.Set(fieldObject.pos_x + fieldObject.size_x, 0, fieldObject.pos_z + fieldObject.size_z);
            }
            else if (fieldObject.rotate == 3)
            {
                origin.Set(fieldObject.pos_x + fieldObject.size_x, 0, fieldObject.pos_z);
            }
            return origin;
        }

		// エージェント
		private MasterData masterData_ ;
		private UserData userData_ ;
		private MaterialData materialData_ ;
		private Sound sound_;
		/// <summary>
		/// step_ is the step whose coroutine is running; requestStep_ is the step Drive will start
		/// next.
		/// </summary>
		private Step step_;
        private Step requestStep_;
		private bool isChangeStep_;
        /// <summary>
        /// Read by the event layout and capture code to choose between one full-screen area and the
        /// left-eye half.
        /// </summary>
        private Mode mode_ = Mode.VR;
        private GameObject main_;
		private RectTransform rear2D_;
		private Transform main3D_;
		private RectTransform front2D_;
		private Transform sub3D_;
		private RectTransform overlay2D_;
        private RectTransform bgLayer_;
        private RectTransform uioLayer_;
        private Transform markerLayer_;
		private Image fade_;
        /// <summary>
        /// Top, bottom, left, right and centre bars around the capture area. They are shown only
        /// during a capture.
        /// </summary>
        private UnityEngine.UI.Image[] finder_ = new UnityEngine.UI.Image[5];
        private Image blackoutCurtain_;
        private GameObject captureImage1Object_;
        private RawImage captureImage1_;
        private Animator captureImage1Animator_;
        private AnimationEventListener captureImage1AnimationListener_;
        private AnimationEventListener captureImage2AnimationListener_;
        private GameObject allTouch_;
        private GameObject vrFrame_;
		private CameraSensorReceiver camera_;
		private Transform cameraSensor_;
        private Camera baseCamera_ ;
        private Camera sideCamera_ ;
        private GameObject[] captureImage2Object_ = new GameObject[2];
        private UnityEngine.UI.RawImage[] captureImage2_ = new UnityEngine.UI.RawImage[2];
        private UnityEngine.Animator[] captureImage2Animator_ = new UnityEngine.Animator[2];
        private RawImage[] coverImages_;
        /// <summary>
        /// Fifteen frames at 1/30 s, so each VR cover fade lasts about half a second.
        /// </summary>
        const int VR_COVER_MOVE_FRAMES = 15;

        // データ
        private AreaObject areaObject_;
		/// <summary>
		/// Grid of cell states shared with every character through SetStatusMap; the player's cell
		/// is rewritten whenever the player moves.
		/// </summary>
		private AreaStatusMap statusMap_ ;
		/// <summary>
		/// The one list instance every character receives through SetCharaMap.
		/// </summary>
		private List<Avatar> charaMap_;
        private List<RoomCharaControl> charaControl_ = new List<RoomCharaControl>();
        /// <summary>
        /// Caches of everything loaded for the current event. ReleaseLoadMaterial empties them.
        /// </summary>
        private Dictionary<int, RuntimeAnimatorController> loadDanceAnimDict_ = new Dictionary<int, RuntimeAnimatorController>();
        private List<string> loadBgmList_ = new List<string>();
        private List<string> loadSeList_ = new List<string>();
        private Dictionary<int, List<int>> loadVoiceList_ = new Dictionary<int, List<int>>();

		// プレイヤー
		short playerStatusId_;
		private AvatarControl avatarControl_ ;
		private Vector3 defaultPlayerPosition_;
		private Quaternion defaultPlayerRotation_;
		private Vector3 defaultCameraPosition_;
        /// <summary>
        /// Both the avatar's default scale and the camera's idle height are 1.3.
        /// </summary>
        readonly static Vector3 PLAYER_DEFAULT_SCALE = new Vector3(1.3f, 1.3f, 1.3f);
        const float CAMERA_HEIGHT_AT_IDLE = 1.3f;

        // ステップ：メイン
        List<Marker> markersMS_ = new List<Marker>();
		/// <summary>
		/// Set from master data in InitMainStep and used by DoorStep to aim the confirmation
		/// window.
		/// </summary>
		private Vector3 doorPosition_ ;
        private StopWatch markersStopWatchMS_ = new StopWatch();
        private StopWatch charasStopWatchMS_ = new StopWatch();
		/// <summary>
		/// Set by the full-screen button and cleared at the start of each MainStep. Every step's
		/// wait loop checks it.
		/// </summary>
		private bool hasGotoMypageRequestMS_ ;
		private bool isRunningMS_ ;
        /// <summary>
        /// The ranges passed to Util.IsGazingObject: 15 for markers and choices, 30 for characters.
        /// </summary>
        const float MARKER_LOOK_AT_RANGE_MS = 15;
        bool isGazingMarkerMS_;
        Marker gazedMarkerMS_;
        const float CHARA_LOOK_AT_RANGE_MS = 30;
        /// <summary>
        /// Remaining grace time in seconds after an approach request, not a flag.
        /// </summary>
        float isGazingCharaMS_;
        RoomCharaControl gazedCharaMS_;

        // ステップ：イベント
        List<Marker> markersES_ = new List<Marker>();
        /// <summary>
        /// realtimeSinceStartup value before which event markers ignore gaze.
        /// </summary>
        private float eventEnableTimeES_;
        private FieldObject eventTriggerES_;
        /// <summary>
        /// The delay that eventEnableTimeES_ adds after init and after each capture.
        /// </summary>
        const float EVENT_STRAT_ENABLE_WAIT = 2.0f;
        /// <summary>
        /// What a script slot controls: the character, its animator, the controller type last set,
        /// and the resting body and face motions that timed motions return to.
        /// </summary>
        class EventCharaProperty
        {
            public RoomChara chara;
            public Animator animator;
            public int animatorType;
            public string motion;
            public string faceMotion;
        }
        /// <summary>
        /// Script slots keyed by location id. It is filled by TRANSFER_CHARACTOR and cleared at the
        /// end of every event.
        /// </summary>
        Dictionary<int, EventCharaProperty> eventCharaTableES_ = new Dictionary<int, EventCharaProperty>();
        List<VRScript> scriptDataES_;
        private bool hasTerminateEventRequestES_;
		bool isGazingES_;
		StopWatch stopWatchES_ = new StopWatch();
		private Marker escapeMarkerES_;
        private Marker captureMarkerES_;
        AnimationEventListener countdownES_;
        bool isCapturing_;

		// ステップ：ドア
		MessageWindow messageWindowDR_;
		/// <summary>
		/// Gaze-driven yes/no choice shown by the door step.
		/// </summary>
		Choice choiceDR_;
		ChoiceButton yesButtonDR_;
		ChoiceButton noButtonDR_;
		bool hasEndRequestDR_ ;
        /// <summary>
        /// The longest single sleep in SleepFragmentally, which bounds how late an interrupted wait
        /// can end.
        /// </summary>
        const float ShortSleepTime = 0.5f;
	    /// <summary>
	    /// Snapshot of an animator's layer 0 state, as its full path hash and normalized time.
	    /// Revert plays that state again from the saved time, so a looping state resumes where the
	    /// snapshot was taken.
	    /// </summary>
	    public class ObjectAnimtorSet
        {
            public ObjectAnimtorSet( Animator animator )
            {
                animator_ = animator;
                AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
                nameHash_ = stateInfo.fullPathHash;
                normalizedTime_ = stateInfo.normalizedTime;
            }
            public void Revert()
            {
                animator_.Play(nameHash_, 0, normalizedTime_);
            }

            private Animator animator_;
            private int nameHash_;
            private float normalizedTime_;
        }
	};
}
