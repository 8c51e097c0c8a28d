/*
 * Runs a chat room inside a user's shop. It builds the 3D room, places avatars, replays posted
 * messages one at a time as speech balloons, keeps a scrolling log, and lets the local user post,
 * walk, and send friend or team requests. Drive loads the UI archive, then MainStep waits for
 * InitMain to set up the room, walkability map, dancers and the first message fetch, and only then
 * starts UpdateMessage. Buttons and touch handlers only write mainExec_; MainStep's per-frame loop
 * runs that command and resets it, so commands never overlap. MessageGetList appends to the shared
 * messages_ queue, and UpdateMessage consumes it and feeds messageLog_ for the log view.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using jp_co_norterix_data;

namespace VelteRo
{
	/// <summary>
	/// Scene component for one room. SetUserID must run before Drive, because InitMain, the menu
	/// builder and the server calls all compare owner_user_id_ with the local user to choose
	/// between the own-room and visiting paths.
	/// </summary>
	public class MessageRoom : SubScene
	{
		/// <summary>
		/// Holds the dialog sub-scenes that DialogStep opens, so Release can free any that are
		/// still open.
		/// </summary>
		private List<SubScene> subScenes_ = new List<SubScene>();
		private void ReleaseSubScenes()
		{
			SubScene.ReleaseSubScene(subScenes_);
		}
			
		/// <summary>
		/// These singletons are cached in Awake and used everywhere below. They stay null if Awake
		/// returned early to boot the root.
		/// </summary>
		private UserData userData_;
		private MasterData masterData_;
		private MaterialData materialData_;
		private Sound sound_;

		/// <summary>
		/// owner_user_id_ is the room whose layout and messages are fetched. select_user_id_ is the
		/// target of friend and team requests. SetUserID sets both to the same value.
		/// </summary>
		private int owner_user_id_;
		private int select_user_id_;

		/// <summary>
		/// Scene objects are looked up by child path in Awake. InitMain and the UI builders then
		/// rely on them being present.
		/// </summary>
		private Camera mainCamera_;
		private Camera uiCamera_;
		private Transform main3dLayer_;
		private RectTransform uiCanvasRect_;
		private CanvasScaler uiCanvasScaler_;
		private GameObject uioPrefab_;
		private Sprite defaultSprite_;

		/// <summary>
		/// areaSetting_ describes the layout, shopObject_ is the 3D room built from it, and
		/// statusMap_ is the walkability grid that avatars and taps consult.
		/// </summary>
		private AreaSetting areaSetting_;
		private AreaObject shopObject_;
		private AreaStatusMap statusMap_;
		private int shopBg_;

		void Awake()
		{
			// When the root has not been booted yet, this boots it and returns with every field
			// left unset. The rest of the scene assumes a booted root.
			if (false == Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}

			userData_ = UserData.Get();
			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			sound_ = Sound.Get();

			// Each camera keeps its relative depth but is shifted by the largest depth already in
			// use. All of them share one screen viewport rect.
			float depth = Util.LargestCameraDepth();
			Rect rect = Util.ScreenViewPort();

			Transform cameraTrans = transform.Find("Camera");

			Camera bg = cameraTrans.Find("BgCamera").GetComponent<Camera>();
			bg.depth += depth;
			bg.rect = rect;

			mainCamera_ = cameraTrans.Find("MainCamera/MainCamera").GetComponent<Camera>();
			mainCamera_.depth += depth;
			mainCamera_.rect = rect;
			// The main camera stays off until InitMain has loaded the room and enables it.
			mainCamera_.enabled = false;

			uiCamera_ = cameraTrans.Find("UICamera").GetComponent<Camera>();
			uiCamera_.depth += depth;
			uiCamera_.rect = rect;

			Camera avatarCamera = cameraTrans.Find("LogAvatarCamera").GetComponent<Camera>();
			avatarCamera.depth += depth;
			avatarCamera.rect = rect;

			Camera ui2Camera = cameraTrans.Find("UICamera2").GetComponent<Camera>();
			ui2Camera.depth += depth;
			ui2Camera.rect = rect;

			Transform bgCanvas = transform.Find("BgCanvas");
			Transform bgMask = bgCanvas.Find("RectMask");
			shopBgImage_ = bgMask.Find("BgImage").GetComponent<Image>();

			main3dLayer_ = transform.Find("Main3D");

			Transform uiCanvas = transform.Find("UICanvas");
			uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
			uiCanvasRect_ = uiCanvas.GetComponent<RectTransform>();

			Transform uiMask = uiCanvas.Find("RectMask");
			balloonRect_ = uiMask.Find("BalloonRect").GetComponent<RectTransform>();
			uioMessageRect_ = uiMask.Find("UIO_Message").GetComponent<RectTransform>();

			dialogRect_ = uiMask.Find("Dialog").GetComponent<RectTransform>();
			// The shared confirmation dialog stays hidden until FriendStep or TeamStep shows it.
			dialogRect_.gameObject.SetActive(false);
		}

		public override void Release()
		{
			// Avatars and queues are freed before the room they were created under. The sub-scene
			// list is freed last, so dialogs still open at release are also freed.
			ReleaseMessage();
			ReleaseShopRoom();
			ReleaseScreenLogScroll();
			ReleaseDancer();
			ReleaseUIO();
			ReleaseShopBgImage();

			ReleaseSubScenes();
		}

		public void SetUserID(int user_id)
		{
			owner_user_id_ = user_id;
			select_user_id_ = user_id;
		}

		/// <summary>
		/// Buttons of the tool menu in its current state. OnMenuOpen and OnMenuClose destroy them
		/// all before building the next set.
		/// </summary>
		private List<GameObject> menuButtons_ = new List<GameObject>();

		/// <summary>
		/// deck_ is filled from the visited user's response in LoadPlayer and used for the dancers
		/// only when visiting. playerAvatar_ maps MAvatar.Type to that user's part ids.
		/// </summary>
		private UserData.CardDeck deck_ = new UserData.CardDeck();
		private Dictionary<int, int> playerAvatar_ = new Dictionary<int, int>();
		// 部屋読み込み

		public override IEnumerator Drive()
		{
			// If the message UI archive cannot be created, the scene ends without ever running
			// MainStep.
			if(LoadUIO() == false){
				yield break;
			}

			yield return MainStep();
		}

		private void Update()
		{
			// Camera input is processed only after InitMain has created cameraMove_. Before that,
			// Update does nothing.
			if (cameraMove_ != null) {
				cameraMove_.WheelScroll();
				cameraMove_.Update();
			}
		}

		private void LateUpdate()
		{
			// Runs the callbacks that the log window coroutines add while their slide animation
			// plays, after every Update, until each coroutine removes its own.
			foreach (var f in updateFuncs_) {
				f();
			}
		}

		private bool LoadUIO()
		{
			// Returns false when the archive cannot be created. Otherwise it loads message_1.uio
			// from the archive and keeps it hidden until InitMainUI activates it.
			uio_message_archive_ = UIOZipDataHolder.CreateMessage();
			if(uio_message_archive_ == null){
				return false;
			}

			Dictionary<string, byte[]> archive = uio_message_archive_.archive;
			Texture[] textures = uio_message_archive_.textures;
			uioPrefab_ = UIOHelper.UIOPrefab();

			defaultSprite_ = Util.LoadDefaultSprite();

			{
				string file = ("message_1.uio");
				uio_message_ = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, uioMessageRect_, uioPrefab_, false);
				uio_message_.Setup(textures);
				uio_message_.SetActive(false);
			}

			return true;
		}
		private void ReleaseUIO()
		{
			// Releases the UIO built from the archive before the archive itself.
			UIOHelper.Release(ref uio_message_);
			UIOZipDataHolder.ReleaseMessage();
		}



		public void OnPointerDown()
		{
			// Touches are ignored until InitMain creates cameraMove_. The start position is kept
			// so OnPointerUp can tell a tap from a drag.
			if (cameraMove_ == null) {
				return;
			}
			cameraMove_.TouchStart(); 
			isPointerHold_ = true;
			touchStartPosition_ = Util.GetTouchPosition2D();
		}

		public void OnPointerUp()
		{
			// A press that moved no more than TOUCH_COVER_LENGTH counts as a tap. The world point
			// under the pointer is stored and MOVE_CHARA is requested. For example, down at
			// (100,200) and up at (110,220) is about 22.4 apart and counts as a tap; up at
			// (100,240) is 40 apart and only drags the camera.
			if (isPointerHold_) {
					float dist = Vector2.Distance(touchStartPosition_, Util.GetTouchPosition2D());
					if( dist <= TOUCH_COVER_LENGTH){
						touchEndPosition_ = Util.WorldPosition(mainCamera_);
						mainExec_ = MainExec.MOVE_CHARA;
					}
			}
			isPointerHold_ = false;
			if (cameraMove_ != null) {
				// The camera touch always ends, whether or not the release counted as a tap.
				cameraMove_.TouchEnd(true);
			}
		}

		/// <summary>
		/// Pans the main camera toward the point offset by 35.5 on x and z, over count frames,
		/// leaving y unchanged. Each frame moves remaining distance divided by remaining frames, so
		/// the steps are equal. With count 10 and x 100 away, it moves 10, then 90/9 = 10, and so
		/// on; the last frame moves 10/1 and lands exactly.
		/// </summary>
		private IEnumerator UpdateAreaChangeMove(float x, float z, int count=10)
		{
			x += 35.5f;
			z += 35.5f;

			while (0<count) {
				Vector3 pos = mainCamera_.transform.position;
				float moveX = (x - pos.x) / count;
				float moveZ = (z - pos.z) / count;
				pos.x += moveX;
				pos.z += moveZ;

				mainCamera_.transform.position = pos;
				count--;
				yield return null;
			}
		}

		private bool isPointerHold_;
		private Vector2 touchStartPosition_;
		private Vector3 touchEndPosition_;
		/// <summary>
		/// TOUCH_COVER_LENGTH is the tap threshold, in the units returned by
		/// Util.GetTouchPosition2D.
		/// </summary>
		private readonly float TOUCH_COVER_TIME = 0.5f;
		private readonly float TOUCH_COVER_LENGTH = 30;

		/// <summary>
		/// Commands written by button and touch callbacks and executed one at a time by MainStep.
		/// </summary>
		private enum MainExec
		{
			NONE,
			BACK,
			UPDATE,
			INPUT,
			MESSAGE_PLAY,
			MESSAGE_STOP,
			MESSAGE_FAST,
			MOVE_CHARA,
			USER_MESSAGE,
			FRIEND,
			EVENT_TEAM,
		}
		private MainExec mainExec_;

		private IEnumerator MainStep()
		{
			yield return InitMain();


			// UpdateMessage runs as a separate coroutine, so playback continues while this loop
			// waits on network steps. It is stopped only after BACK leaves the loop.
			var updateMessage = UpdateMessage();
			StartCoroutine(updateMessage);


			while (true) {
				// At most one command is handled per frame. Long steps are awaited inline, so the
				// next command waits for them.
				if (mainExec_ != MainExec.NONE) {
					if (mainExec_ == MainExec.BACK) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if (mainExec_ == MainExec.UPDATE) {
						yield return MessageGetList();
					} else if (mainExec_ == MainExec.INPUT) {
						// An INPUT request with no confirmed text does nothing.
						if (string.Empty != inputText_) {
							sound_.PlaySe(Sound.SeID.BUTTON);
							yield return MessageSendStep();
						}
					} else if (mainExec_ == MainExec.MESSAGE_PLAY) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						SetMessageSpeed(1);
					} else if (mainExec_ == MainExec.MESSAGE_STOP) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						SetMessageSpeed(0);
					} else if (mainExec_ == MainExec.MESSAGE_FAST) {
						sound_.PlaySe(Sound.SeID.BUTTON);
						SetMessageSpeed(2);
					} else if (mainExec_ == MainExec.MOVE_CHARA) {
						// Taps are ignored while the own avatar is walking. isCharaMove is set by
						// MoveChara and while UpdateMessage replays the local user's own message.
						if (!isCharaMove) {
							sound_.PlaySe(Sound.SeID.BUTTON);
							// Flooring maps the tapped world point to a cell. For example, (3.7,
							// 5.2) becomes cell (3, 5). Cells that InitMain marked 9099 are
							// skipped, so no walk starts.
							int pos_x = Util.Floor(touchEndPosition_.x);
							int pos_z = Util.Floor(touchEndPosition_.z);

							if (statusMap_.GetStatus(pos_x, pos_z) != 9099) {
								StartCoroutine(MoveChara(avatars_[userData_.user_id], pos_x, pos_z));
							}
						}
					} else if (mainExec_ == MainExec.USER_MESSAGE) {
						// The camera pans to the speaker only while that speaker's avatar still
						// exists. Evicted speakers are ignored.
						if (avatars_.ContainsKey(selectMessage_.user_id)) {
							sound_.PlaySe(Sound.SeID.BUTTON);

							Vector3 pos = avatars_[selectMessage_.user_id].script.centerPos;
							yield return UpdateAreaChangeMove(pos.x, pos.z);
						}
					} else if (mainExec_ == MainExec.FRIEND) {
						yield return FriendStep();
					} else if (mainExec_ == MainExec.EVENT_TEAM) {
						yield return TeamStep();
					}

					// The reset runs after the step has finished. Any command a button wrote while
					// the step was still yielding is cleared here and never runs.
					mainExec_ = MainExec.NONE;
				}
				yield return null;
			}
			StopCoroutine(updateMessage);
		}

		private IEnumerator InitMain()
		{
			var root = Root.Get();
			// The loading indicator stays up until the end of InitMain.
			root.LoadingStart(Loading.LoadingType.SHORT);

			Sound.Get().PlayBgm(Sound.BgmName.MAIN_SHOP, true);

			// 本人のお店情報
			areaSetting_ = new AreaSetting(new HaveInterior(), AreaSetting.AreaMode.SHOP);
			// In the own room the layout comes from the local shop setting, with land, wall and
			// floor objects all placed through SetInterior. When visiting, LoadPlayer fills
			// areaSetting_, shopBgImageID_, deck_ and the owner's MessageUser from the server.
			if (userData_.user_id == owner_user_id_) {
				AreaSetting data = userData_.shopSetting;
				areaSetting_.SetStageID(data.stage_id).SetAreaFloorID(data.area_floor_id).SetAreaWallID(data.area_wall_id).SetDoorID(data.door_id).Resize(data.size_x, data.size_z);
				shopBgImageID_ = userData_.shopBgInterior;
				foreach (FieldObject fo in data.objectLand) {
					areaSetting_.SetInterior(fo.interior_id, fo.pos_x, fo.pos_z, fo.rotate);
				}
				foreach (FieldObject fo in data.objectWall) {
					areaSetting_.SetInterior(fo.interior_id, fo.pos_x, fo.pos_z, fo.rotate);
				}
				foreach (FieldObject fo in data.objectFloor) {
					areaSetting_.SetInterior(fo.interior_id, fo.pos_x, fo.pos_z, fo.rotate);
				}

			} else {
				yield return LoadPlayer();
			}

			{
				int size_x = areaSetting_.size_x;
				int size_z = areaSetting_.size_z;

				shopObject_ = AreaObject.Create(main3dLayer_, areaSetting_);
				shopObject_.Position(0, 0).Rotate(0).Resize(size_x, size_z).ResizeY(masterData_.mUtility.area_wall_height);
				shopObject_.SetStageInterior();
				shopObject_.UpdateAreaObject();

				// A background id of zero or below falls back to the master default before
				// loading.
				if (shopBgImageID_ <= 0) {
					shopBgImageID_ = masterData_.mUtility.shop_bg;
				}
				SetShopBgImage(shopBgImageID_);

				// Walls, floor and interiors load in sequence. The camera range is computed from
				// the loaded room afterwards.
				yield return StartCoroutine(shopObject_.LoadAreaWallFloorObject());
				yield return StartCoroutine(shopObject_.LoadInterior());
				shopObject_.SetStageFever(true);


				mainCamera_.enabled = true;
				cameraMove_ = new CameraMove();
				cameraMove_.Init(mainCamera_, shopObject_);
				cameraMove_.UpdateMoveRange(shopObject_);
				cameraMove_.SetCenter();
				cameraMove_.Update();


				statusMap_ = new AreaStatusMap();
				statusMap_.Init(size_x, size_z);

				// statusMapLand is indexed [z, x], while statusMap_ takes (x, z). Every cell whose
				// land byte is neither EMPTY nor THROUGH gets 9099. Avatar placement and tap
				// walking treat 9099 as blocked.
				for (int z = 0; z < size_z; z++) {
					for (int x = 0; x < size_x; x++) {
						byte d = shopObject_.statusMapLand[z, x];
						if (d != MInteriorFigureType.Type.EMPTY && d != MInteriorFigureType.Type.THROUGH) {
							statusMap_.Write(x, z, 9099);
						}
					}
				}
			}

			// MessageUser takes hair first and face second. The
			// same argument order is used at every call site.
			messageUsers_[userData_.user_id] = new MessageUser(userData_.user_id, userData_.user_name, userData_.equipPlayerAvatar[MAvatar.Type.HAIR],userData_.equipPlayerAvatar[MAvatar.Type.FACE],userData_.equipPlayerAvatar[MAvatar.Type.TOP],userData_.equipPlayerAvatar[MAvatar.Type.BOTTOM],userData_.equipPlayerAvatar[MAvatar.Type.EYE]);

			// Dancers come from the local current deck, or from deck_ when visiting. The first
			// message list is fetched before the UI is built, so UpdateMessage starts with a
			// filled queue.
			if (userData_.user_id == owner_user_id_) {
				yield return CreateDancer(userData_.NowDeck());
				yield return MessageGetList();
			} else {
				yield return CreateDancer(deck_);
				yield return MessageGetList();
			}

			InitMainUI();
			CreateScreenLogScroll();

			// Playback starts at index 1, which is a 3 second hold per message.
			SetMessageSpeed(1);

			root.LoadingEnd();

			mainExec_ = MainExec.NONE;
		}

		/// <summary>
		/// balloonRect_ parents avatar balloons; uioMessageRect_ parents the message UI and the log
		/// scroll.
		/// </summary>
		private RectTransform balloonRect_;
		private RectTransform uioMessageRect_;

		/// <summary>
		/// Id of the background currently loaded, or 0 when none is loaded. It keeps SetShopBgImage
		/// and ReleaseShopBgImage from loading or releasing twice.
		/// </summary>
		private int loadShopBgID_;


		private string player_name_;
		private int player_lv_;
		private int shopBgImageID_;
		private Image shopBgImage_;

		public void SetShopBgImage(int interior_id)
		{
			// Asking for the id already shown does nothing. Otherwise the old sprite is released
			// before the new one is loaded.
			if (loadShopBgID_ == interior_id) {
				return;
			}

			ReleaseShopBgImage();

			// An id of zero or below is replaced by the master init background, so loadShopBgID_
			// ends up holding the real loaded id.
			if (interior_id <= 0) {
				interior_id = masterData_.mInit.background_id;
			}

			shopBgImage_.sprite = materialData_.GetShopBgImage(interior_id);
			loadShopBgID_ = interior_id;
		}

		public void ReleaseShopBgImage()
		{
			// Releases one reference to the loaded background and resets the id, so a second call
			// is a no-op.
			if (0 < loadShopBgID_) {
				shopBgImage_.sprite = null;
				materialData_.ReleaseShopBgImage(loadShopBgID_, 1);
				loadShopBgID_ = 0;
			}
		}



		private void InitMainUI()
		{
			uio_message_.SetActive(true);

			// The friend toggle shows tag 0 in the own room and tag 1 when visiting. The team
			// toggle uses tag 1 only when visiting while OpenEventCookID is above zero, matching
			// the buttons built in CreateMenuOpenButton.
			if (owner_user_id_ == userData_.user_id) {
				uio_message_.ChangeSpotTag("friend_onoff", 0, 0, true);
			} else {
				uio_message_.ChangeSpotTag("friend_onoff", 1, 0, true);
			}

			if (owner_user_id_ == userData_.user_id || userData_.OpenEventCookID() <= 0) {
				uio_message_.ChangeSpotTag("team_onoff", 0, 0, true);
			} else {
				uio_message_.ChangeSpotTag("team_onoff", 1, 0, true);
			}

			InitMenuOpen();

			{
				// The master max_length serves both as the input limit and in the placeholder
				// text.
				MMessageType.One m = masterData_.mMessageType.Get("room_message");

				UIO.UIOSpot bg = uio_message_.FindSpot("area_message");
				UIO.UIOSpot sp = uio_message_.FindSpot("txt_message");

				UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
				// Text offsets are relative to the input area spot. For example, area at (100,600)
				// and text at (120,610) give an offset of (20,10).
				option.text_x = sp.m_x - bg.m_x;
				option.text_y = sp.m_y - bg.m_y;

				GameObject inputObj = uio_message_.CreateSpotObject("area_message", true);
				input_ = UIHelper.CreateInputField(inputObj, sp.m_height, m.max_length, string.Format("{0}文字以内", m.max_length), option);
				// The real input field stays hidden. A separate click overlay on the same spot
				// shows it on demand.
				inputObj.SetActive(false);


				// Confirming the edit stores the text, shows it in the UIO label and hides the
				// field again.
				input_.onEndEdit.AddListener((string message) => {
					inputText_ = message;
					uio_message_.SetText("txt_message", inputText_);
					uio_message_.Update();
					inputObj.SetActive(false);
				});


				GameObject clickObj = uio_message_.CreateSpotObject("area_message", true);
				Button button = UIHelper.CreateButton(clickObj);
				button.onClick.AddListener(() => {
					sound_.PlaySe(Sound.SeID.BUTTON);


					// The field is shown and focused with the last confirmed text. The label is
					// blanked so the text is not drawn twice while editing.
					inputObj.SetActive(true);
					input_.ActivateInputField();
					input_.text = inputText_;
					uio_message_.SetText("txt_message", string.Empty);
					uio_message_.Update();
				});
			}


			InputReset();

			{
				GameObject obj = uio_message_.CreateSpotObject("btn_trans", true);
				UIOButton uioButton = UIHelper.CreateUIOButton(obj);
				// The pointer callbacks switch the send button between tag 0 and tag 1 for its
				// pressed look. The click only requests INPUT, and MainStep decides whether
				// anything is sent.
				uioButton.SetPointerFunc(
					() => {
						uio_message_.ChangeSpotTag("btn_trans", 0, 0, true);
					},
					() => {
						uio_message_.ChangeSpotTag("btn_trans", 1, 0, true);
					}
				);
				uioButton.onClick.AddListener(() => {
					mainExec_ = MainExec.INPUT;
				});
			}

			uio_message_.Update();
		}

		/// <summary>
		/// Last confirmed input text. Empty means there is nothing to send.
		/// </summary>
		private string inputText_ = string.Empty;
		private InputField input_;

		/// <summary>
		/// Needs input_ to exist, so it works only after InitMainUI has created the field.
		/// MessageSend calls it after a successful post.
		/// </summary>
		private void InputReset()
		{
			inputText_ = string.Empty;
			input_.text = string.Empty;
			uio_message_.SetText("txt_message", inputText_);
		}

		private void InitMenuOpen()
		{
			// The menu starts expanded (tag 2) with its full button set.
			uio_message_.ChangeSpotTag("btn_tool", 2, 0, true);
			uio_message_.Update();

			CreateMenuOpenButton();
		}

		private void InitMenuClose()
		{
			// Sets the collapsed tag and builds only the tool button.
			uio_message_.ChangeSpotTag("btn_tool", 0, 0, true);

			CreateMenuCloseButton();
		}

		/// <summary>
		/// Builds the expanded menu's buttons: the tool button, whose click collapses the menu,
		/// then back, play, stop and fast. Friend is added only when visiting, and team only when
		/// visiting with an open event. Every object goes into menuButtons_ so a toggle can destroy
		/// them together.
		/// </summary>
		private void CreateMenuOpenButton()
		{
			GameObject obj = uio_message_.CreateSpotObject("btn_tool", false);
			Button button = UIHelper.CreateButton(obj);
			button.onClick.AddListener(() => {
				StartCoroutine(OnMenuClose());
			});
			menuButtons_.Add(obj);

			uio_message_.ChangeSpotTag("btn_back", 0, 0, true);
			UIOButton ubutton = UIHelper.CreateUIOButton(uio_message_, "btn_back", 3, 1, false);
			ubutton.onClick.AddListener(() => {
				mainExec_ = MainExec.BACK;
			});
			menuButtons_.Add(ubutton.gameObject);

			uio_message_.ChangeSpotTag("btn_play", 0, 0, true);
			UIOButton ubutton2 = UIHelper.CreateUIOButton(uio_message_, "btn_play", 3, 1, false);
			ubutton2.onClick.AddListener(() => {
				mainExec_ = MainExec.MESSAGE_PLAY;
			});
			menuButtons_.Add(ubutton2.gameObject);

			uio_message_.ChangeSpotTag("btn_stop", 0, 0, true);
			UIOButton ubutton3 = UIHelper.CreateUIOButton(uio_message_, "btn_stop", 3, 1, false);
			ubutton3.onClick.AddListener(() => {
				mainExec_ = MainExec.MESSAGE_STOP;
			});
			menuButtons_.Add(ubutton3.gameObject);

			uio_message_.ChangeSpotTag("btn_fast", 0, 0, true);
			UIOButton ubutton4 = UIHelper.CreateUIOButton(uio_message_, "btn_fast", 3, 1, false);
			ubutton4.onClick.AddListener(() => {
				mainExec_ = MainExec.MESSAGE_FAST;
			});
			menuButtons_.Add(ubutton4.gameObject);

			if (owner_user_id_ == userData_.user_id) {
				//自分のお部屋
			} else {
				uio_message_.ChangeSpotTag("btn_friend", 0, 0, true);
				UIOButton ubutton5 = UIHelper.CreateUIOButton(uio_message_, "btn_friend", 3, 1, false);
				ubutton5.onClick.AddListener(() => {
					mainExec_ = MainExec.FRIEND;
				});
				menuButtons_.Add(ubutton5.gameObject);
			}

			if (owner_user_id_ == userData_.user_id || userData_.OpenEventCookID() <= 0) {
				// Noting
			} else {
				uio_message_.ChangeSpotTag("btn_team", 0, 0, true);
				UIOButton ubutton5 = UIHelper.CreateUIOButton(uio_message_, "btn_team", 3, 1, false);
				ubutton5.onClick.AddListener(() => {
					mainExec_ = MainExec.EVENT_TEAM;
				});
				menuButtons_.Add(ubutton5.gameObject);
			}
		}

		/// <summary>
		/// While collapsed, only the tool button exists, and its click expands the menu.
		/// </summary>
		private void CreateMenuCloseButton()
		{
			GameObject obj = uio_message_.CreateSpotObject("btn_tool", false);
			Button button = UIHelper.CreateButton(obj);
			button.onClick.AddListener(() => {
				StartCoroutine(OnMenuOpen());
			});
			menuButtons_.Add(obj);
		}

		private IEnumerator OnMenuOpen()
		{
			sound_.PlaySe(Sound.SeID.OPEN_MENU);
			// Old buttons are destroyed before the animation starts, so nothing is clickable
			// during it. One frame passes before IsFinishedAnimation is polled, then the buttons
			// for the new state are built.
			Util.DestroyGameObjects(menuButtons_);
			uio_message_.ChangeSpotTag("btn_tool", 1, 0, true);
			yield return null;
			while (!uio_message_.IsFinishedAnimation("btn_tool")) {
				yield return null;
			}
			CreateMenuOpenButton();
		}

		private IEnumerator OnMenuClose()
		{
			sound_.PlaySe(Sound.SeID.OPEN_MENU);
			// Same sequence as OnMenuOpen, but it plays tag 3 and ends with only the expand
			// button.
			Util.DestroyGameObjects(menuButtons_);
			uio_message_.ChangeSpotTag("btn_tool", 3, 0, true);
			yield return null;
			while (!uio_message_.IsFinishedAnimation("btn_tool")) {
				yield return null;
			}
			CreateMenuCloseButton();
		}


		private void ReleaseShopRoom()
		{
			AreaObject.ReleaseArea(ref shopObject_);
		}


		private IEnumerator LoadPlayer()
		{
			// Fetches the visited user's profile, avatar, room and deck.
			SvrConnect connect = SvrConnect.VisitUser(owner_user_id_);
			yield return StartCoroutine(connect.Connect(3));
			// Only a FAILED result stops early and leaves these fields as they were. Any other
			// result goes on to parse the response.
			if (connect.result == SvrConnect.Result.SUCCESSED) {
				Util.Tr("SUCCESSED");
			} else if (connect.result == SvrConnect.Result.FAILED) {
				Util.Tr("FAILED");
				yield break;
			}
			JSON2Object json = connect.GetResponceJson();

			// プレイヤー情報を抜き出す

			{
				JSON2Object c = json.getJSON2Object("player");
				player_name_ = c.getString("name");
				player_lv_ = c.getInt("lv");
			}

			{
				JSON2Object c = json.getJSON2Object("set_avatar");
				playerAvatar_[MAvatar.Type.TOP] = c.getInt("top");
				playerAvatar_[MAvatar.Type.BOTTOM] = c.getInt("bottom");
				playerAvatar_[MAvatar.Type.HAIR] = c.getInt("hair");
				playerAvatar_[MAvatar.Type.FACE] = c.getInt("face");
				playerAvatar_[MAvatar.Type.EYE] = c.getInt("eye");
			}

			// In the visiting case, the owner's chat identity is built here from the fetched
			// avatar parts.
			messageUsers_[owner_user_id_] = new MessageUser(owner_user_id_, player_name_, playerAvatar_[MAvatar.Type.HAIR],playerAvatar_[MAvatar.Type.FACE],playerAvatar_[MAvatar.Type.TOP],playerAvatar_[MAvatar.Type.BOTTOM],playerAvatar_[MAvatar.Type.EYE]);


			// お店を抜き出す

			areaSetting_ = new AreaSetting(new HaveInterior(), AreaSetting.AreaMode.SHOP);
			{
				JSON2Object area = json.getJSON2Object("room");
				int stage_id = area.getInt("stage_id");
				int wall_id = area.getInt("wall_id");
				int floor_id = area.getInt("floor_id");
				int door_id = area.getInt("door_id");

				int size_max = area.getInt("size_max");

				int size_x = area.getInt("size_x");
				int size_z = area.getInt("size_z");

				shopBgImageID_ = area.getInt("background_id");

				areaSetting_.ResizeMax(size_max).Resize(size_x, size_z);
				areaSetting_.SetStageID(stage_id).SetAreaWallID(wall_id).SetAreaFloorID(floor_id).SetDoorID(door_id);

				JSON2Array items = area.getJSON2Array("items");
				if (items != null) {
					for (int j = 0; j < items.size(); j++) {
						JSON2Object item = items.getJSON2Object(j);
						int r = item.getInt("r");
						// Items whose r is 100 or more are skipped. The others are placed with r
						// as their rotation.
						if (100 <= r) {
							continue;
						}

						int item_id = item.getInt("item_id");

						int pos_x = item.getInt("x");
						int pos_z = item.getInt("z");

						areaSetting_.SetInterior(item_id, pos_x, pos_z, r);
					}
				}


			}

			{
				JSON2Object json_deck = json.getJSON2Object("deck");

				deck_.name = json_deck.getString("name");

				deck_.SetCenter(json_deck.getInt("center"));
				deck_.SetLeft(json_deck.getInt("leftside"));
				deck_.SetRight(json_deck.getInt("rightside"));
				deck_.SetSupport1(json_deck.getInt("support1"));
				deck_.SetSupport2(json_deck.getInt("support2"));
				deck_.SetSupport3(json_deck.getInt("support3"));
			}
		}

		private void SetMessageSpeed(int speed)
		{
			// Speed is an index: 0 shows the stop tag, 2 shows the fast tag, and 1 shows neither.
			// For example, index 2 gives a 0.1 second hold and avatar rate 100. The local user's
			// avatar is skipped, so its rate stays at whatever CreateAvatar gave it.
			uio_message_.ChangeSpotTag("stop_onoff", (0 == speed), 0, true);
			uio_message_.ChangeSpotTag("fast_onoff", (2 == speed), 0, true);

			message_speed_ = MESSAGE_SPEED[speed];
			avatar_speed_ = MESSAGE_SPEED_RATE[speed];
			foreach (var avatar in avatars_) {
				if (avatar.Key == userData_.user_id) {
					continue;
				}
				avatar.Value.script.SetSpeedRate(avatar_speed_);
			}
		}

		/// <summary>
		/// Both arrays are indexed by the SetMessageSpeed argument. A hold of 0 makes UpdateMessage
		/// wait until the speed changes.
		/// </summary>
		private readonly float[] MESSAGE_SPEED = new float[] { 0.0f, 3.0f, 0.1f, };
		private readonly float[] MESSAGE_SPEED_RATE = new float[] { 4.0f, 4.0f, 100.0f, };
		private float message_speed_ = 3.0f;
		private float avatar_speed_ = 4;

		/// <summary>
		/// messages_ is the pending queue. messageLog_ is the shown history, at most 30 entries.
		/// messageIDs_ records every id ever queued, so a refetch adds nothing twice.
		/// </summary>
		private List<MessageOne> messages_ = new List<MessageOne>();
		private List<MessageOne> messageLog_ = new List<MessageOne>();
		private List<int> messageIDs_ = new List<int>();
		/// <summary>
		/// messageUsers_ holds name and avatar parts per user and must contain every speaker before
		/// its message plays. avatars_ holds live avatars. avatarNow_ orders them by recent
		/// activity.
		/// </summary>
		private Dictionary<int, MessageUser> messageUsers_ = new Dictionary<int, MessageUser>();
		private Dictionary<int, MessageAvatarControl> avatars_ = new Dictionary<int, MessageAvatarControl>();
		private List<int> avatarNow_ = new List<int>();
		private IEnumerator UpdateMessage()
		{
			// 自分のアバターを配置する
			{
				// The local avatar, and the owner's avatar when visiting, start at random free
				// spots before any message plays.
				Position pos = shopObject_.SearchRandomPositionOne();
				yield return StartCoroutine(CreateAvatar(messageUsers_[userData_.user_id], pos.x, pos.z));
			}

			// オーナーのアバターを配置する
			if (userData_.user_id != owner_user_id_) {
				Position pos = shopObject_.SearchRandomPositionOne();
				yield return StartCoroutine(CreateAvatar(messageUsers_[owner_user_id_], pos.x, pos.z));
			}

			while (true) {
				// メッセージがあるか？
				if (0 < messages_.Count) {
					// The head of the queue is handled to completion before the next. It is
					// removed only after display begins, so MessageGetList appends land behind it.
					MessageOne message = messages_[0];

					// 送信者のアバターがあるか？
					if (!avatars_.ContainsKey(message.user_id)) {
						int pos_x = message.x;
						int pos_z = message.z;
						AroundAvatarPositon(ref pos_x, ref pos_z);
						yield return StartCoroutine(CreateAvatar(messageUsers_[message.user_id], pos_x, pos_z));
					}
					// The speaker moves to the end of the recency list, just before the local
					// user. The local id is always last, so it is never the one evicted.
					avatarNow_.Remove(message.user_id);		// 重複を取り除く
					avatarNow_.Remove(userData_.user_id);	// 重複を取り除く
					avatarNow_.Add(message.user_id);		// 発言者を登録
					avatarNow_.Add(userData_.user_id);		// 自分は後ろに並び直させる

					// With more than 11 entries, the oldest is dropped and its avatar released. So
					// the 12th distinct active user evicts the first.
					if (11 < avatarNow_.Count) {
						int user_id = avatarNow_[0];
						if (avatars_.ContainsKey(user_id)) {
							avatars_[user_id].Release();
							avatars_.Remove(user_id);
						}
						avatarNow_.RemoveAt(0);
					}

					MessageAvatar lastAvatar = avatars_[message.user_id].script;
					{
						int pos_x = message.x;
						int pos_z = message.z;
						// Server r becomes a yaw angle as (45 + r*8) % 360. For example, r = 3
						// gives 69, and r = 45 gives 405 % 360 = 45.
						int type_r = ((45 + (message.r * 8)) % 360);
						AroundAvatarPositon(ref pos_x, ref pos_z);

						// At speed 0 the avatar is placed and turned at once instead of walking.
						// Walking the local avatar sets isCharaMove, so taps do not start a
						// competing walk.
						if (0.0f < message_speed_) {
							if (message.user_id == userData_.user_id) {
								isCharaMove = true;
								yield return StartCoroutine(lastAvatar.Walk(pos_x, pos_z, type_r));
								isCharaMove = false;
							} else {
								yield return StartCoroutine(lastAvatar.Walk(pos_x, pos_z, type_r));
							}
						} else {
							avatars_[message.user_id].ObjectPosition(new Vector3(pos_x + 0.5f, ConstData.HEIGHT_CHARA, pos_z + 0.5f));
							avatars_[message.user_id].ObjectAngle(new Vector3(0.0f, (float)type_r, 0.0f));
						}
					}


					lastAvatar.CreateTextBalloon(message.message);
					lastAvatar.CrossFade(ConstData.CHARA_MTN_WAVE_HAND, 0.1f);
					lastAvatar.FacePlay(ConstData.CHARA_FACE_MTN_SMILE);

					// The speaking avatar's balloon is sorted after all others.
					BalloonSortOrder(lastAvatar);

					messageLog_.Add(message);
					if (30 < messageLog_.Count) {
						messageLog_.RemoveAt(0);
					}
					ResizeScreenLogScroll();

					messages_.RemoveAt(0);

					// The loop holds for message_speed_ seconds. While the speed is 0 it keeps
					// waiting, re-checking each frame, and resumes once play or fast is chosen.
					float start = Time.time;
					while ((Time.time <= start + message_speed_) || (message_speed_ <= 0)) {
						yield return null;
					}

					lastAvatar.StopBalloonAnim();

					// The wave and smile stay on when the next queued message is from the same
					// speaker.
					if (0 == messages_.Count || messages_[0].user_id != message.user_id) {
						lastAvatar.CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
						lastAvatar.FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);
					}
				} else {
					// With nothing queued, balloons are re-sorted every frame as avatars move.
					BalloonSortOrder();
					yield return null;
				}
			}
		}

		private IEnumerator CreateAvatar(MessageUser user, int x, int z)
		{
			// The avatar starts at the cell center facing 45 degrees. It is added to avatars_ only
			// after its parts finish loading, so ContainsKey stays false while it loads.
			MessageAvatarControl control = MessageAvatarControl.Create(main3dLayer_, shopObject_);
			MessageAvatar script = control.script;
			control.ObjectPosition(new Vector3(x + 0.5f, ConstData.HEIGHT_CHARA, z + 0.5f));
			control.ObjectRotate(new Vector3(0.0f, 45.0f, 0.0f));
			script.SetCamera(mainCamera_);
			// Balloon positions are mapped onto the UI canvas through ConverPositon every time the
			// avatar places them.
			script.SetBalloonParent(balloonRect_, ConverPositon);

			yield return control.LoadAvatar(this, user.avatar);

			script.CreateNamePlate(user.name);

			script.SetStatusMap(statusMap_);
			script.SetSpeedRate(avatar_speed_);

			avatars_[user.user_id] = control;
		}

		/// <summary>
		/// Maps a world point seen by the main camera to a position on the UI canvas, via the UI
		/// camera.
		/// </summary>
		private Vector3 ConverPositon(Vector3 worldPos)
		{
			return Util.WorldToCanvas3D(worldPos, mainCamera_, uiCamera_, uiCanvasRect_);
		}

		private void AroundAvatarPositon(ref int pos_x, ref int pos_z)
		{
			// A cell not marked 9099 is kept as is. Otherwise a search moves outward ring by ring,
			// and if no free cell is found the position stays unchanged.
			if (statusMap_.GetStatus(pos_x, pos_z) != 9099) {
				return;
			}

			int base_x = pos_x;
			int base_z = pos_z;
			// Index d pairs a step direction with a sideways offset. d 0 to 3 are the axis
			// directions (0,-1), (1,0), (0,1), (-1,0), and d 4 to 7 are the diagonals.
			int [] direciton_x = new int[]{ 0, 1, 0, -1, 1, 1, -1, -1 };
			int [] direciton_z = new int[]{ -1, 0, 1, 0, -1, 1, 1, -1 };
			int [] around_x = new int[]{ -1, 0, 1, 0, 0, 1, 0, -1 };
			int [] around_z = new int[]{ 0, 1, 0, -1, 1, 0, -1, 0 };

			int LIMIT = Util.LargeOf(shopObject_.size_x, shopObject_.size_z);

			// The radius r grows up to one less than the value Util.LargeOf returns for the room's
			// two sizes. At r = 1 only the eight neighbours are tested, because the inner p loop
			// needs r of at least 2.
			for (int r = 1; r < LIMIT; r++) {
				for (int d = 0; d < 8; d++) {
					int check_x = pos_x + direciton_x[d] * r;
					int check_z = pos_z + direciton_z[d] * r;
					if (statusMap_.GetStatus(check_x, check_z) != 9099) {
						pos_x = check_x;
						pos_z = check_z;
						return;
					}
				}
				// From r = 2, each direction cell is also shifted sideways by p steps. For
				// example, d = 0, r = 2, p = 1 tests (x-1, z-2). The first free cell found wins.
				for (int p = 1; p < r; p++) {
					for (int d = 0; d < 8; d++) {
						int check_x = pos_x + direciton_x[d] * r + around_x[d] * p;
						int check_z = pos_z + direciton_z[d] * r + around_z[d] * p;
						if (statusMap_.GetStatus(check_x, check_z) != 9099) {
							pos_x = check_x;
							pos_z = check_z;
							return;
						}
					}
				}
			}


		}
		private bool _AroundAvatarPositon(ref int pos_x, ref int pos_z)
		{
			return false;
		}

		/// <summary>
		/// Clears the queues and releases every live avatar. messageIDs_ and messageUsers_ are
		/// kept.
		/// </summary>
		private void ReleaseMessage()
		{
			messages_.Clear();
			messageLog_.Clear();

			foreach (KeyValuePair<int, MessageAvatarControl> data in avatars_) {
				data.Value.Release();
			}
			avatars_.Clear();

			avatarNow_.Clear();
		}

		private void BalloonSortOrder(MessageAvatar lastAvatar = null)
		{
			// Orders avatars by negative canvas y, so the one highest on screen goes first. For
			// example, y 300 (key -300) comes before y 100 (key -100). A shared counter is passed
			// by ref through each avatar's BalloonSortOrder.
			IOrderedEnumerable<KeyValuePair<int, MessageAvatarControl>> sorted = avatars_.OrderBy(s => {
				return -(int)ConverPositon(s.Value.script.transform.position).y;
			});

			int balloonOrder = 0;
			foreach (KeyValuePair<int, MessageAvatarControl> data in sorted) {
				data.Value.script.BalloonSortOrder(ref balloonOrder);
			}

			if (null != lastAvatar) {
				lastAvatar.BalloonSortLast();
			}

		}

		private UIOZipArchive uio_message_archive_;
		private UIOHelper uio_message_;

		/// <summary>
		/// One chat message as read from the server. x and z are a cell, r is the raw server value
		/// that UpdateMessage turns into an angle, and values are fixed after construction.
		/// </summary>
		public class MessageOne
		{
			public int user_id { get; private set; }

			public string message { get; private set; }

			public int x { get; private set; }

			public int z { get; private set; }

			public int r { get; private set; }

			public Date timeStamp { get; private set; }

			public MessageOne(int _user_id, string _message, int _x, int _z, int _r, Date _timeStamp)
			{
				this.user_id = _user_id;
				this.message = _message;
				this.x = _x;
				this.z = _z;
				this.r = _r;
				this.timeStamp = _timeStamp;
			}
		}

		/// <summary>
		/// Name and avatar parts for one chat user, stored in a map keyed by MAvatar.Type so it can
		/// be handed straight to LoadAvatar.
		/// </summary>
		public class MessageUser
		{
			public int user_id { get; private set; }
			public string name { get; private set; }
			public Dictionary<int, int> avatar { get; private set; }

			public MessageUser(int _user_id, string _name, int hair, int face, int top, int bottom, int eye)
			{
				this.user_id = _user_id;
				this.name = _name;
				this.avatar = new Dictionary<int, int>();
				this.avatar[MAvatar.Type.HAIR] = hair;
				this.avatar[MAvatar.Type.FACE] = face;
				this.avatar[MAvatar.Type.TOP] = top;
				this.avatar[MAvatar.Type.BOTTOM] = bottom;
				this.avatar[MAvatar.Type.EYE] = eye;
			}
		}

		/// <summary>
		/// Created in InitMain. Update and the pointer handlers check it for null so they skip work
		/// before then.
		/// </summary>
		private CameraMove cameraMove_;

		private void CreateScreenLogScroll()
		{
			UIO.UIOSpot b0 = uio_message_.FindSpot("scroll_area_02");
			UIO.UIOSpot s0 = uio_message_.FindSpot("spot_message_1");
			UIO.UIOSpot s1 = uio_message_.FindSpot("spot_message_2");

			// The log scroll is placed at the scroll_area_02 spot. The y value is negated because
			// UIO spot y grows downward.
			logScrollObj_ = new SavingScrollObject(uioMessageRect_, b0.m_width, b0.m_height);
			logScrollObj_.Position(b0.m_x, -b0.m_y);
			logScrollObj_.NormalizedPosition(0).MovementType(ScrollRect.MovementType.Clamped);

			// Row spacing is the gap between two sample rows. For example, the first at y 100 with
			// height 80 and the second at y 190 give 10.
			int pad_y = (s1.m_y - (s0.m_y + s0.m_height));
			logScrollObj_.Spacing(pad_y);

			// Padding comes from the first sample row's offset inside the scroll area. For
			// example, area x 40 and row x 60 give left 20, and left + 20 = 40 is passed as the
			// second value.
			int left = (s0.m_x - b0.m_x);
			int top = (s0.m_y - b0.m_y);
			logScrollObj_.Padding(left, (left + 20), top, top);

			UIO.UIOSpot s2 = uio_message_.FindSpot("img00029");
			UIO.UIOSpot s3 = uio_message_.FindSpot("img00030");
			UIO.UIOSpot s4 = uio_message_.FindSpot("img00031");
			UIO.UIOSpot s5 = uio_message_.FindSpot("img00032");
			UIO.UIOSpot s6 = uio_message_.FindSpot("img00033");
			UIO.UIOSpot s7 = uio_message_.FindSpot("img00034");
			UIO.UIOSpot r0 = uio_message_.FindSpot("scroll_area_01");

			// The scroll bar's starting spot is recorded, so later moves can be applied as offsets
			// from it.
			logScrollBasePos_ = new Vector2(r0.m_x, -r0.m_y);

			GameObject bar = UIOHelper.SetScrollBarAuto(uioMessageRect_, uio_message_.m_uioScene, s2, s3, s4, s5, s6, s7, r0, true);
			logScrollBar_ = bar.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			logScrollBarRect_ = bar.GetComponent<RectTransform>();

			// The bar images are disabled in the main UIO once SetScrollBarAuto has built the real
			// scroll bar from them.
			s2.m_isEnable = false;
			s3.m_isEnable = false;
			s4.m_isEnable = false;
			s5.m_isEnable = false;
			s6.m_isEnable = false;
			s7.m_isEnable = false;

			Dictionary<string, byte[]> archive = uio_message_archive_.archive;
			Texture[] textures = uio_message_archive_.textures;
			string file = ("message_2.uio");
			// Only eight row views are built. SavingScrollObject reuses them for every log entry
			// through UpdateScreenLogScrollOne.
			for (int i = 0; i < 8; i++) {
				GameObject obj = new GameObject();
				RectTransform rect = obj.AddComponent<RectTransform>();
				obj.name = (i + 1).ToString();
				UIOHelper bg = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, rect, uioPrefab_, false);
				bg.Setup(textures);
				bg.SetScrollPosition(720);

				UIOButton button = UIHelper.CreateUIOButton(bg.CreateSpotObject("pattern_speaker", true));

				logScrollObj_.AddObject(obj, bg.m_width, bg.m_height, UpdateScreenLogScrollOne);
				logScrollButtons_.Add(button);
				logScrollUIOs_.Add(bg);
			}
			logScrollObj_.ObjectCommit(0);
			logScrollObj_.SetScrollBar(logScrollBar_);

			InitLogWindow();
		}

		private void UpdateScreenLogScrollOne(int index, int count)
		{
			// index is the pooled row view and count is the messageLog_ entry it should now show.
			// The speaker must still be in messageUsers_.
			Button button = logScrollButtons_[index];
			UIOHelper uio = logScrollUIOs_[index];

			MessageOne message = messageLog_[count];
			MessageUser user = messageUsers_[message.user_id];

			// The local user's rows use pattern 0 with the _g spots, and everyone else uses
			// pattern 1 with the _w spots.
			if (message.user_id == userData_.user_id) {
				uio.ChangeSpotTag("pattern_speaker", 0, 0, true);

				uio.SetText("txt_name_g", user.name);
				uio.SetText("txt_message_g", message.message);
				uio.SetNumber("num_year_g", message.timeStamp.Year);
				uio.SetNumber("num_month_g", message.timeStamp.Month);
				uio.SetNumber("num_day_g", message.timeStamp.Day);
				uio.SetNumber("num_hour_g", message.timeStamp.Hour);
				uio.SetNumber("num_minut_g", message.timeStamp.Minute);
				uio.SetNumber("num_second_g", message.timeStamp.Second);
			} else {
				uio.ChangeSpotTag("pattern_speaker", 1, 0, true);

				uio.SetText("txt_name_w", user.name);
				uio.SetText("txt_message_w", message.message);
				uio.SetNumber("num_year_w", message.timeStamp.Year);
				uio.SetNumber("num_month_w", message.timeStamp.Month);
				uio.SetNumber("num_day_w", message.timeStamp.Day);
				uio.SetNumber("num_hour_w", message.timeStamp.Hour);
				uio.SetNumber("num_minut_w", message.timeStamp.Minute);
				uio.SetNumber("num_second_w", message.timeStamp.Second);
			}

			UpdateScreenLogButton(button, count);
		}

		private void UpdateScreenLogButton(Button button, int count)
		{
			MessageOne message = messageLog_[count];
			// Row views are reused, so the old listener is removed. The new one captures this
			// entry, sets it as the selected message and requests a camera pan to its speaker.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => {
				mainExec_ = MainExec.USER_MESSAGE;
				selectMessage_ = message;
			});

		}

		private void ResizeScreenLogScroll()
		{
			// After each new entry, the scroll is resized to the log length and jumped to
			// normalized position 0.
			logScrollObj_.Resize(messageLog_.Count, 0);
			logScrollObj_.NormalizedPosition(0);
		}

		/// <summary>
		/// Releases the scroll and destroys the row buttons.
		/// </summary>
		private void ReleaseScreenLogScroll()
		{
			SavingScrollObject.Release(ref logScrollObj_);
			foreach (Button b in logScrollButtons_) {
				Util.DestroyGameObject(b.gameObject);
			}
			logScrollButtons_.Clear();
		}
		private SavingScrollObject logScrollObj_;
		private Scrollbar logScrollBar_;
		private RectTransform logScrollBarRect_;

		private Vector2 logScrollBasePos_;

		private List<Button> logScrollButtons_ = new List<Button>();
		private List<UIOHelper> logScrollUIOs_ = new List<UIOHelper>();

		/// <summary>
		/// Holds the single toggle button for the current log window state.
		/// </summary>
		private List<Button> logWindowButtons_ = new List<Button>();

		private void InitLogWindow()
		{
			// Starts the window in tag 0 and moves the scroll and bar to match the spots in that
			// state. The bar moves by its offset from logScrollBasePos_.
			uio_message_.ChangeSpotTag("move_message", 0, 0, true);
			uio_message_.Update();

			UIO.UIOSpot b0 = uio_message_.FindSpot("scroll_area_02");
			logScrollObj_.Position(b0.m_x, -b0.m_y);

			UIO.UIOSpot r0 = uio_message_.FindSpot("scroll_area_01");
			Vector2 pos = new Vector2(r0.m_x, -r0.m_y) - logScrollBasePos_;
			logScrollBarRect_.anchoredPosition = pos;


			GameObject obj = uio_message_.CreateSpotObject("btn_message", false);
			Button button = UIHelper.CreateButton(obj);
			button.onClick.AddListener(() => {
				StartCoroutine(OnLogWindowOpen());
			});
			logWindowButtons_.Add(button);
		}

		private IEnumerator OnLogWindowOpen()
		{
			sound_.PlaySe(Sound.SeID.OPEN_MENU);

			// The toggle is removed so it cannot be pressed during the slide.
			foreach (var logButton in logWindowButtons_) {
				Util.DestroyGameObject(logButton.gameObject);
			}
			logWindowButtons_.Clear();

			// While the slide animation plays, LateUpdate runs this callback each frame so the
			// scroll and bar follow the moving spots. It is removed when the animation ends.
			var update = new SimpleFunc(() => {
				UIO.UIOSpot b0 = uio_message_.FindSpot("scroll_area_02");
				logScrollObj_.Position(b0.m_x, -b0.m_y);

				UIO.UIOSpot r0 = uio_message_.FindSpot("scroll_area_01");
				Vector2 pos = new Vector2(r0.m_x, -r0.m_y) - logScrollBasePos_;
				logScrollBarRect_.anchoredPosition = pos;
			
			});
			updateFuncs_.Add(update);

			uio_message_.ChangeSpotTag("move_message", 1, 0, true);
			yield return null;
			while (!uio_message_.IsFinishedAnimation("move_message")) {
				yield return null;
			}

			updateFuncs_.Remove(update);

			// Once the slide finishes, a new toggle is built that closes the window.
			GameObject obj = uio_message_.CreateSpotObject("btn_message", false);
			Button button = UIHelper.CreateButton(obj);
			button.onClick.AddListener(() => {
				StartCoroutine(OnLogWindowClose());
			});
			logWindowButtons_.Add(button);
		}

		private IEnumerator OnLogWindowClose()
		{
			// Mirror of OnLogWindowOpen: plays tag 3 and ends with a toggle that opens the window
			// again.
			sound_.PlaySe(Sound.SeID.OPEN_MENU);

			foreach (var logButton in logWindowButtons_) {
				Util.DestroyGameObject(logButton.gameObject);
			}
			logWindowButtons_.Clear();

			var update = new SimpleFunc(() => {
				UIO.UIOSpot b0 = uio_message_.FindSpot("scroll_area_02");
				logScrollObj_.Position(b0.m_x, -b0.m_y);

				UIO.UIOSpot r0 = uio_message_.FindSpot("scroll_area_01");
				Vector2 pos = new Vector2(r0.m_x, -r0.m_y) - logScrollBasePos_;
				logScrollBarRect_.anchoredPosition = pos;

			});
			updateFuncs_.Add(update);

			uio_message_.ChangeSpotTag("move_message", 3, 0, true);
			yield return null;
			while (!uio_message_.IsFinishedAnimation("move_message")) {
				yield return null;
			}

			updateFuncs_.Remove(update);

			GameObject obj = uio_message_.CreateSpotObject("btn_message", false);
			Button button = UIHelper.CreateButton(obj);
			button.onClick.AddListener(() => {
				StartCoroutine(OnLogWindowOpen());
			});
			logWindowButtons_.Add(button);
		}

		private IEnumerator MessageSendStep()
		{
			// The post carries the local avatar's current cell.
			int pos_x = avatars_[userData_.user_id].script.intPosX;
			int pos_z = avatars_[userData_.user_id].script.intPosZ;
			// The avatar's yaw becomes the posted r. For example, yaw 90 gives 90 + 720 - 35 =
			// 775, then 775 % 360 = 55, then 55 / 8 = 6 by integer division.
			int type_r = (Util.Floor(avatars_[userData_.user_id].script.transform.localEulerAngles.y) + 360 + 360 - 35) % 360 / 8;

			// ok is set only by the success callback, so the list is refetched only after a
			// successful post.
			bool ok = false;
			yield return MessageSend(owner_user_id_, inputText_, pos_x, pos_z, type_r, () => {
				ok = true;
			});

			if (ok) {
				yield return MessageGetList();
			}

		}



		/// <summary>
		/// True while the local avatar is walking. MainStep's tap handling reads it.
		/// </summary>
		private bool isCharaMove = false;
		private List<SimpleFunc> updateFuncs_ = new List<SimpleFunc>();

		private IEnumerator MoveChara(MessageAvatarControl avatar, int x, int z)
		{
			isCharaMove = true;
			IEnumerator move = avatar.script.Walk(x, z, -1);
			// Walk is stepped by hand once per frame. Whatever it yields is not passed to Unity,
			// so it advances one step per frame.
			while (move.MoveNext()) {
				yield return null;
			}
			avatar.script.CrossFade(ConstData.CHARA_MTN_STAND, 0.1f);
			avatar.script.FacePlay(ConstData.CHARA_FACE_MTN_NORMAL);

			isCharaMove = false;
		}

		/// <summary>
		/// Dance controllers by dance id, filled as the dancers are created.
		/// </summary>
		private Dictionary<int, RuntimeAnimatorController> danceAnims_ = new Dictionary<int, RuntimeAnimatorController>();
		/// <summary>
		/// Pairs a dancer model with the container object that CreateDancer made for it, so both
		/// are freed together.
		/// </summary>
		private class CharaModelObj
		{
			public CharaModel m_model { get; private set; }
			public GameObject m_obj { get; private set; }
			public CharaModelObj(CharaModel model, GameObject obj)
			{
				m_model = model;
				m_obj = obj;
			}
			public void Release()
			{
				m_model.Release();
				Util.DestroyGameObject(m_obj);
			}

		}
		/// <summary>
		/// Keyed by chara_id. A later card with the same chara_id replaces the entry.
		/// </summary>
		private Dictionary<int, CharaModelObj> dancerModel_ = new Dictionary<int, CharaModelObj>();
		public IEnumerator CreateDancer(UserData.CardDeck deck)
		{
			// Earlier dancers are released first, so calling this again rebuilds the whole set.
			ReleaseDancer();

			var card_list = deck.MainCards(false);
			for (int i = 0; i < card_list.Count; ++i) {
				int card_id = card_list[i];
				MCard.One mCard = masterData_.mCard.Get(card_id);
				if (mCard == null) {
					continue;
				}
				int chara_id = mCard.chara_id;
				int avatar_id = mCard.avatar_id;
				// A card without its own avatar uses its character's default avatar. Cards missing
				// from master data are skipped, but still use up a position slot.
				if (avatar_id <= 0) {
					avatar_id = masterData_.mChara.Get(chara_id).default_avatar;
				}
				// The position is looked up by slot number. For example, the first card uses
				// "dancer1".
				MPosition.One position = masterData_.mPosition.Get("dancer" + (i + 1));
				GameObject obj = new GameObject();
				obj.name = string.Format("dancer{0}", (i + 1));
				obj.transform.SetParent(shopObject_.dancerLayer);
				obj.transform.localPosition = position.Position();
				obj.transform.localEulerAngles = new Vector3(0, position.rotate, 0);

				CharaModel model = new CharaModel();
				CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting();
				modelSetting.shadow = true;
				modelSetting.springBone = true;
				int dance_id = mCard.dance_id;
				RuntimeAnimatorController danceAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);
				// A controller not yet loaded is loaded and then fetched again.
				if (null == danceAnim) {
					yield return materialData_.LoadCharaDanceAnimCtrl(dance_id);
					danceAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);
				}
				danceAnims_[dance_id] = danceAnim;
				modelSetting.baseAnim = danceAnim;
				modelSetting.faceAnim = danceAnim;
				modelSetting.motion = "Body";
				modelSetting.faceMotion = "Face";
				yield return model.CreateDancer(this, avatar_id, obj.transform, modelSetting);
				// No dancer plays until all are created. They are then set to speed 1 in the same
				// frame.
				model.AnimationSpeed(0f);

				dancerModel_[chara_id] = new CharaModelObj(model, obj);
			}
			foreach (var it in dancerModel_) {
				it.Value.m_model.AnimationSpeed(1);
			}
		}

		public void ReleaseDancer()
		{
			foreach (var it in dancerModel_) {
				it.Value.Release();
			}
			dancerModel_.Clear();
		}

		private enum FriendExec
		{
			NONE,
			CLOSE,
			OK,
		}

		private FriendExec friendExec_;

		/// <summary>
		/// Modal loop. It waits for a dialog button, runs FriendOrder on OK, and hides the dialog
		/// on any exit.
		/// </summary>
		private IEnumerator FriendStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			InitFriend();

			while (true) {
				if (friendExec_ != FriendExec.NONE) {
					if (friendExec_ == FriendExec.CLOSE) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					if (friendExec_ == FriendExec.OK) {
						yield return FriendOrder();
						break;
					}
					// States other than CLOSE and OK are reset and the loop keeps waiting.
					friendExec_ = FriendExec.NONE;
				}
				yield return null;
			}

			dialogRect_.gameObject.SetActive(false);
		}

		private RectTransform dialogRect_;

		private void InitFriend()
		{
			dialogRect_.gameObject.SetActive(true);

			// The dialog is shared with the team request, so its texts are rewritten on each open.
			// The target name comes from messageUsers_ for select_user_id_.
			Text text1 = ((Transform)dialogRect_).Find("Title/Text").GetComponent<Text>();
			Text text2 = ((Transform)dialogRect_).Find("Text").GetComponent<Text>();

			text1.text = "フレンド申請";
			text2.text = string.Format("{0}さんに\nフレンド申請しますか？", messageUsers_[select_user_id_].name);

			Button button1 = ((Transform)dialogRect_).Find("OkButton").GetComponent<Button>();
			// Each button's listeners are cleared before a new one is added, so reopening the
			// dialog does not stack callbacks.
			button1.onClick.RemoveAllListeners();
			button1.onClick.AddListener(() => {
				friendExec_ = FriendExec.OK;
			});

			Button button2 = ((Transform)dialogRect_).Find("NgButton").GetComponent<Button>();
			button2.onClick.RemoveAllListeners();
			button2.onClick.AddListener(() => {
				friendExec_ = FriendExec.CLOSE;
			});

			Button button3 = ((Transform)dialogRect_).Find("CloseButtonL").GetComponent<Button>();
			button3.onClick.RemoveAllListeners();
			button3.onClick.AddListener(() => {
				friendExec_ = FriendExec.CLOSE;
			});

			Button button4 = ((Transform)dialogRect_).Find("CloseButtonR").GetComponent<Button>();
			button4.onClick.RemoveAllListeners();
			button4.onClick.AddListener(() => {
				friendExec_ = FriendExec.CLOSE;
			});

			friendExec_ = FriendExec.NONE;
		}

		private enum TeamExec
		{
			NONE,
			CLOSE,
			OK,
		}

		private TeamExec teamExec_;

		/// <summary>
		/// Same modal loop as FriendStep, but it runs TeamOrder on OK.
		/// </summary>
		private IEnumerator TeamStep()
		{
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			InitTeam();

			while (true) {
				if (teamExec_ != TeamExec.NONE) {
					if (teamExec_ == TeamExec.CLOSE) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					if (teamExec_ == TeamExec.OK) {
						yield return TeamOrder();
						break;
					}
					teamExec_ = TeamExec.NONE;
				}
				yield return null;
			}

			dialogRect_.gameObject.SetActive(false);
		}

		private void InitTeam()
		{
			// Fills the shared dialog for a team request and rebinds its four buttons to
			// teamExec_.
			dialogRect_.gameObject.SetActive(true);

			Text text1 = ((Transform)dialogRect_).Find("Title/Text").GetComponent<Text>();
			Text text2 = ((Transform)dialogRect_).Find("Text").GetComponent<Text>();

			text1.text = "仲間申請";
			text2.text = string.Format("{0}さんに\n仲間申請しますか？", messageUsers_[select_user_id_].name);

			Button button1 = ((Transform)dialogRect_).Find("OkButton").GetComponent<Button>();
			button1.onClick.RemoveAllListeners();
			button1.onClick.AddListener(() => {
				teamExec_ = TeamExec.OK;
			});

			Button button2 = ((Transform)dialogRect_).Find("NgButton").GetComponent<Button>();
			button2.onClick.RemoveAllListeners();
			button2.onClick.AddListener(() => {
				teamExec_ = TeamExec.CLOSE;
			});

			Button button3 = ((Transform)dialogRect_).Find("CloseButtonL").GetComponent<Button>();
			button3.onClick.RemoveAllListeners();
			button3.onClick.AddListener(() => {
				teamExec_ = TeamExec.CLOSE;
			});

			Button button4 = ((Transform)dialogRect_).Find("CloseButtonR").GetComponent<Button>();
			button4.onClick.RemoveAllListeners();
			button4.onClick.AddListener(() => {
				teamExec_ = TeamExec.CLOSE;
			});

			teamExec_ = TeamExec.NONE;
		}

		/// <summary>
		/// Posts a message to the owner's room. OKFunc runs only when the server result is 0, after
		/// the input is cleared. NG word, NG user, other codes and connection failure each show
		/// their own dialog.
		/// </summary>
		private IEnumerator MessageSend(int to_user_id, string message, int x, int z, int r, SimpleFunc OKFunc)
		{
			SvrConnect connect = SvrConnect.MessageSend(to_user_id, message, x, z, r);
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("MESSAGE SEND SUCCESSED");
					InputReset();
					OKFunc();
				} else if (result == SvrConnect.MessageSendResult.NG_WORD) {
					Util.Tr("MESSAGE SEND NG_WORD");
					yield return DialogStep(ConstText.NGWord());
				} else if (result == SvrConnect.MessageSendResult.NG_USER) {
					Util.Tr("MESSAGE SEND NG_USER");
					yield return DialogStep(ConstText.MessageSendError());
				} else {
					Util.Tr("MESSAGE SEND ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("MESSAGE SEND FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Requests the sent-message list. It reports errors by dialog and keeps no data from the
		/// response.
		/// </summary>
		private IEnumerator MessageGetSendList()
		{
			SvrConnect connect = SvrConnect.MessageGetSendList();
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("MESSAGE GET SEND LIST SUCCESSED");
				} else {
					Util.Tr("MESSAGE GET SEND LIST ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("MESSAGE GET SEND LIST FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		private IEnumerator MessageGetList()
		{
			// Fetches the owner's room messages and the speakers' avatar data.
			SvrConnect connect = SvrConnect.MessageGetList(owner_user_id_);
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("MESSAGE GET SUCCESSED");

					JSON2Array messages = json.getJSON2Array("messages");
					for (int j = 0; j < messages.size(); j++) {
						JSON2Object message = messages.getJSON2Object(j);

						int message_id = message.getInt("id");
						// Ids already seen are skipped, so repeated fetches queue only new
						// messages.
						if (messageIDs_.Contains(message_id)) {
							continue;
						}
						messageIDs_.Add(message_id);

						int user_id = message.getInt("user_id");
						string message_text = message.getString("message");
						int pos_x = message.getInt("x");
						int pos_z = message.getInt("z");
						int type_r = message.getInt("r");
						bool isNew = (0 < message.getInt("is_new")) ? true : false;

						Date timeStamp = new Date(message.getString("registed"));

						messages_.Add(new MessageOne(user_id, message_text, pos_x, pos_z, type_r, timeStamp));
					}

					JSON2Array avatar = json.getJSON2Array("avatar");
					for (int j = 0; j < avatar.size(); j++) {
						JSON2Object each = avatar.getJSON2Object(j);

						int user_id = each.getInt("user_id");
						// The local user's own entry is skipped. InitMain already built it from
						// local equipment.
						if (userData_.user_id == user_id) {
							continue;
						}

						int top = each.getInt("top");
						int bottom = each.getInt("bottom");
						int hair = each.getInt("hair");
						int face = each.getInt("face");
						int eye = each.getInt("eye");
						string name = each.getString("name");

						messageUsers_[user_id] = new MessageUser(user_id, name, hair, face, top, bottom, eye);
					}
				} else {
					Util.Tr("MESSAGE GET ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("MESSAGE GET FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Deletes one message on the server and reports errors by dialog. No local list is
		/// changed.
		/// </summary>
		private IEnumerator MessageDel(int message_id)
		{
			SvrConnect connect = SvrConnect.MessageDel(message_id);
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("MESSAGE DEL SUCCESSED");
				} else {
					Util.Tr("MESSAGE DEL ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("MESSAGE DEL FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		private IEnumerator FriendOrder()
		{
			// The confirmation dialog is hidden before the request, so result dialogs do not stack
			// on it.
			dialogRect_.gameObject.SetActive(false);

			SvrConnect connect = SvrConnect.FriendOrder(select_user_id_);
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("FRIEND ORDER SUCCESSED");
					yield return DialogStep(ConstText.FriendOrder());
				} else if (result == SvrConnect.FriendOrderResult.ALREADY) {
					Util.Tr("FRIEND ORDER ALREADY");
					yield return DialogStep(ConstText.FriendOrderAlready());
				} else if (result == SvrConnect.FriendOrderResult.BOTH) {
					Util.Tr("FRIEND ORDER BOTH");
					yield return DialogStep(ConstText.FriendOrderFollower());
				} else if (result == SvrConnect.FriendOrderResult.FRIEND) {
					Util.Tr("FRIEND ORDER FRIEND");
					yield return DialogStep(ConstText.FriendOrderFriend());
				} else if (result == SvrConnect.FriendOrderResult.MY_LIMIT || result == SvrConnect.FriendOrderResult.MY_LIMIT2) {
					Util.Tr("FRIEND ORDER MY LIMIT");
					yield return DialogStep(ConstText.FriendOrderMyLimit());
				} else if (result == SvrConnect.FriendOrderResult.TARGET_LIMIT || result == SvrConnect.FriendOrderResult.TARGET_LIMIT2) {
					Util.Tr("FRIEND ORDER MY TARGET LIMIT");
					yield return DialogStep(ConstText.FriendOrderTargetLimit());
				} else {
					Util.Tr("FRIEND ORDER ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else {
				Util.Tr("FRIEND ORDER FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}


		private IEnumerator TeamOrder()
		{
			int event_id = userData_.OpenEventCookID();
			// Without an open event it returns before sending. TeamStep still hides the dialog
			// afterwards.
			if (event_id <= 0) {
				yield break;
			}

			dialogRect_.gameObject.SetActive(false);

			SvrConnect connect = SvrConnect.NakamaRequest(event_id, select_user_id_);
			yield return connect.Connect(3);

			if (connect.result == SvrConnect.Result.SUCCESSED) {
				JSON2Object json = connect.GetResponceJson();

				int result = json.getInt("result");

				if (0 == result) {
					Util.Tr("MEMBER SUCCESSED");
					yield return DialogStep(ConstText.TeamOrder());
				} else if (result == SvrConnect.NakamaRequestResult.ALREADY) {
					Util.Tr("MEMBER ALREADY");
					yield return DialogStep(ConstText.TeamOrderAlready());
				} else if (result == SvrConnect.NakamaRequestResult.BOTH) {
					Util.Tr("MEMBER FOLLOWER");
					yield return DialogStep(ConstText.TeamOrderFollower());
				} else if (result == SvrConnect.NakamaRequestResult.MEMBER) {
					Util.Tr("MEMBER FRIEND");
					yield return DialogStep(ConstText.TeamOrderFriend());
				} else if (result == SvrConnect.NakamaRequestResult.MY_LIMIT || result == SvrConnect.NakamaRequestResult.MY_LIMIT2) {
					Util.Tr("MEMBER MY LIMIT");
					yield return DialogStep(ConstText.TeamOrderMyLimit());
				} else if (result == SvrConnect.NakamaRequestResult.TARGET_LIMIT || result == SvrConnect.NakamaRequestResult.TARGET_LIMIT2) {
					Util.Tr("MEMBER MY TARGET LIMIT");
					yield return DialogStep(ConstText.TeamOrderTargetLimit());
				} else {
					Util.Tr("MEMBER ERROR");
					yield return DialogStep(ConstText.ConnectError(result));
				}
			} else if (connect.result == SvrConnect.Result.FAILED) {
				Util.Tr("MEMBER FAILED");
				yield return DialogStep(ConstText.ConnectFailed());
			}
		}

		/// <summary>
		/// Log entry chosen from the scroll, read by MainStep's USER_MESSAGE branch.
		/// </summary>
		MessageOne selectMessage_;

		private IEnumerator DialogStep(ConstText.DialogText dialogText)
		{
			// Unpacks a predefined title and text lines into the general overload.
			yield return DialogStep(dialogText.title, dialogText.texts);
		}

		private IEnumerator DialogStep(string title, List<string> texts)
		{
			// Opens a SimpleDialog sub-scene and waits until it finishes. The sub-scene list is
			// released and this entry removed from it.
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);
			script.SetText(title, texts, 18);

			yield return script.Drive();
			SubScene.ReleaseSubScene(subScenes_);
			subScenes_.Remove(script);
		}


	}
}
