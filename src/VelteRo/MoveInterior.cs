/*
 * Runs the interactive step that places a new interior piece or moves an existing one on an area
 * grid, then finishes by buying, committing, cancelling or undoing it. One of the InitObject,
 * InitObjectSet or InitObjectExist entry points must run first: it sets the mode, the grid
 * footprint, the preview object and its tile, and the helper tiles for occupied cells. Drive then
 * polls pointer flags set by the EventTrigger, drag-moves or rotates the piece, scrolls the camera
 * and waits for a button. The loop runs until MoveOk, CreateCancel or MoveCancel sets status away
 * from NONE. Release destroys whatever preview objects and dialogs are still held.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo {
	public class MoveInterior : SubScene {

		/// <summary>
		/// Singletons fetched in Awake; they stay null when Awake returns early to boot the root.
		/// </summary>
		private MasterData masterData_;
		private MaterialData materialData_;
		private UserData userData_;
		private Sound sound_;

		/// <summary>
		/// Full-screen pointer catcher whose EventTrigger feeds touchPoint_; it is shown only
		/// between Init and Hide.
		/// </summary>
		private GameObject touchPointer_;

		private Camera camera_;
		private CameraMove cameraMove_;
		/// <summary>
		/// Master-data id of the piece being placed, used for lookups, purchase checks and the
		/// final commit.
		/// </summary>
		private int interior_id_;
		/// <summary>
		/// Quarter-turn index; values 0 and 2 keep the footprint as loaded, 1 and 3 swap the X and
		/// Z extents.
		/// </summary>
		private int rotate_;

		private GameObject selectObject_;
		private GameObject selectObjectTile_;
		/// <summary>
		/// Set only for wall pieces, whose tile shows its enable and disable state through
		/// animation states instead of textures.
		/// </summary>
		private Animator tileAnimator_;

		private int interiorType_;
		/// <summary>
		/// Target area: it supplies the grid size, the local-coordinate conversions, the placement
		/// rules and the layer the previews are parented to.
		/// </summary>
		private AreaObject areaObject_;

		/// <summary>
		/// When false, IsTouchSelectObject always fails, so the piece cannot be picked up; stage
		/// pieces start with it false.
		/// </summary>
		private bool enableMove_ = false;
		/// <summary>
		/// Piece origin in area-local grid cells (its lowest X and Z corner), not world space.
		/// </summary>
		private Vector3 selectObjectPosition_;
		/// <summary>
		/// Footprint extents stored as cell count minus one, so a 2 by 3 piece holds 1 and 2.
		/// </summary>
		private int selectObjectSizeX_;
		private int selectObjectSizeZ_;
		/// <summary>
		/// Offset from the piece origin to the cell first touched, subtracted while dragging so the
		/// piece keeps its grip point instead of jumping its origin to the pointer.
		/// </summary>
		private Vector3 defaultPos_;

		/// <summary>
		/// Cell at which the tile colour was last evaluated; the colour is recomputed only when the
		/// cell or the rotation changes.
		/// </summary>
		private int back_x_;
		private int back_z_;

		/// <summary>
		/// Position and rotation passed at init, restored by MoveCancel on undo.
		/// </summary>
		private int default_pos_x_;
		private int default_pos_z_;
		private int default_rotate_;

		/// <summary>
		/// True when the piece should follow the pointer from the first frame without a fresh
		/// touch; every mode but CREATE sets it.
		/// </summary>
		private bool isHold_;

		private Camera uiCamera_;

		private RectTransform uiCanvasRect_;

		private RectTransform buttonsRect_;
		private GameObject okButton_;
		private GameObject cancelButton_;
		private GameObject rotateButton_;
		private GameObject releaseButton_;

		/// <summary>
		/// Textures for the two tile materials; index 0 takes the g texture and index 1 the w
		/// texture in each state.
		/// </summary>
		[SerializeField] private Texture enable_texture_g;
		[SerializeField] private Texture enable_texture_w;
		[SerializeField] private Texture disable_texture_g;
		[SerializeField] private Texture disable_texture_w;

		/// <summary>
		/// Helper tiles marking occupied cells; they are destroyed on commit, cancel, undo and
		/// Release.
		/// </summary>
		private List<GameObject> setTiles_ = new List<GameObject>();

		/// <summary>
		/// Dialogs and confirm scenes currently open, kept so Release can close them if this scene
		/// goes away mid-dialog.
		/// </summary>
		private List<SubScene> subScenes_ = new List<SubScene>();

		/// <summary>
		/// Closes every tracked subscene in one call.
		/// </summary>
		private void ReleaseSubScenes() {
			SubScene.ReleaseSubScene(subScenes_);
		}

		public enum Mode {
			CREATE,
			MOVE,
			CREATE_MOVE,
			BUY_MOVE,
			EXIST_MOVE,
		}
		/// <summary>
		/// Chosen by the init method; it decides the buttons, whether OK charges money, and which
		/// area refresh runs on commit or undo.
		/// </summary>
		private Mode mode_;

		/// <summary>
		/// Result read after Drive ends: OK after a commit, CANCEL after discarding, UNDO after a
		/// move is put back.
		/// </summary>
		public Status status { get; private set; }
		public enum Status {
			NONE,
			OK,
			CANCEL,
			UNDO,
		}

		private enum TouchPoint {
			NONE,
			UP,
			DOWN,
			MOVE,
		}
		/// <summary>
		/// Written by the pointer callbacks and consumed, then reset to NONE, by the Drive loop, so
		/// each press or release is handled once.
		/// </summary>
		private TouchPoint touchPoint_;

		/// <summary>
		/// Without a booted root it starts the boot and skips all setup, leaving every field unset.
		/// </summary>
		void Awake() {
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}

			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();
			sound_ = Sound.Get();

			Transform cameraTran = transform.Find("Camera");
			float largestDepth = Util.LargestCameraDepth();
			Rect view_port = Util.ScreenViewPort();
			uiCamera_ = cameraTran.Find("UICamera").GetComponent<Camera>();
			// Adds the largest existing camera depth so the UI camera draws above every other
			// camera.
			uiCamera_.depth += largestDepth;
			uiCamera_.rect = view_port;

			Transform uiTran = transform.Find("UICanvas");
			uiCanvasRect_ = uiTran.GetComponent<RectTransform>();

			Transform maskTran = uiTran.Find("RectMask");
			touchPointer_ = maskTran.Find("TouchPointer").gameObject;
			buttonsRect_ = maskTran.Find("Buttons").GetComponent<RectTransform>();
			okButton_ = buttonsRect_.Find("OkButton").gameObject;
			cancelButton_ = buttonsRect_.Find("CancelButton").gameObject;
			rotateButton_ = buttonsRect_.Find("RotateButton").gameObject;
			releaseButton_ = buttonsRect_.Find("ReleaseButton").gameObject;
			// The button panel stays hidden until Drive picks the pattern for the current mode.
			buttonsRect_.gameObject.SetActive(false);

			touchPointer_.SetActive(false);

			isHold_ = false;
		}

		/// <summary>
		/// Destroys the preview piece and tile only while they are still held; after a commit
		/// selectObject_ is null, so the placed piece survives.
		/// </summary>
		public override void Release() {
			Util.DestroyGameObject(selectObject_);
			Util.DestroyGameObject(selectObjectTile_);

			ReleaseSetTile();
			ReleaseSubScenes();
		}

		/// <summary>
		/// Keeps the button panel under the piece on screen; it stops once a commit or cancel nulls
		/// selectObject_.
		/// </summary>
		void LateUpdate() {
			if (null == selectObject_ || null == buttonsRect_) {
				return;
			}

			// UiCanvasの座標を更新する.
			Vector3 temp = selectObject_.transform.position;
			// Height is pinned, so the anchor ignores the piece's own height: 0.5 minus 1.5 puts
			// it at y = -1.
			Vector3 worldPosition = new Vector3(temp.x, 0.5f, temp.z);
			worldPosition.y -= 1.5f;
			Vector3 canvasPosition = Util.WorldToCanvas3D(worldPosition, camera_, uiCamera_, uiCanvasRect_);

			buttonsRect_.position = canvasPosition;
			// Scales the panel with the orthographic camera so the buttons keep their size
			// relative to the scene when zooming.
			buttonsRect_.localScale = Util.ScreenOrthoScaleVector(camera_);
		}

		private enum PushButton {
			NONE,
			OK,
			CANCEL,
			ROTATE,
			UNDO,
		}
		/// <summary>
		/// Each button only records its choice in pushButton; the choice is acted on inside the
		/// loop and then cleared, so a click costs at most one frame of delay.
		/// </summary>
		public override IEnumerator Drive() {
			PushButton pushButton = PushButton.NONE;
			bool isObjectMove = false;

			// 初期化.
			Init();

			// ボタン表示.
			buttonsRect_.gameObject.SetActive(true);
			// Bit 0x01 marks a wall and bit 0x02 a create-type mode; the sum indexes
			// buttonPattern, so a wall bought from the shop gives 3, "WallCreate".
			int pattern = 0; // All.
			okButton_.GetComponent<Button>().onClick.AddListener(() => { pushButton = PushButton.OK; });
			// Walls get no rotate listener, since their facing comes from the wall under the
			// pointer.
			if (MInterior.Type.WALL == interiorType_) {
				// Wall.
				pattern |= 0x01;

			} else {
				// 壁以外.
				rotateButton_.GetComponent<Button>().onClick.AddListener(() => { pushButton = PushButton.ROTATE; });
			}
			// New pieces can only be discarded, so cancel means CANCEL; existing pieces get UNDO
			// on cancel and a separate release button that discards them.
			if (Mode.CREATE == mode_ || Mode.CREATE_MOVE == mode_ || Mode.BUY_MOVE == mode_) {
				// Create.
				cancelButton_.GetComponent<Button>().onClick.AddListener(() => { pushButton = PushButton.CANCEL; });
				pattern |= 0x02;

			} else {
				cancelButton_.GetComponent<Button>().onClick.AddListener(() => { pushButton = PushButton.UNDO; });
				releaseButton_.GetComponent<Button>().onClick.AddListener(() => { pushButton = PushButton.CANCEL; });
			}

			// パターンに応じてベースを決める.
			string[] buttonPattern = { "All", "Wall", "Create", "WallCreate" };
			buttonsRect_.GetComponent<Animator>().Play(buttonPattern[pattern]);

			// Starts the drag straight away for the held modes.
			if (isHold_) {
				// 初回は常にオブジネクト移動.
				isObjectMove = true;
			}

			// Every finishing action sets status, so the loop ends in the frame a commit, cancel
			// or undo completes.
			while (Status.NONE == status) {
				// A press already held when the scene opened never fires a PointerUp here, so the
				// release is read from the raw touch state and turned into a synthetic pointer-up
				// once.
				if (isHold_ && !Util.IsTouch()) {
					// マウス・タッチを離していた時の対応.
					isHold_ = false;
					OnPointerUp();
				}

				// タッチ・マウス操作.
				if (TouchPoint.DOWN == touchPoint_) {
					// A press on the piece starts a drag; anywhere else it starts camera panning.
					touchPoint_ = TouchPoint.NONE;
					if (CheckTouchObject()) {
						isObjectMove = true;

					} else {
						cameraMove_.TouchStart();
					}
				}
				// The camera is told whether this release ended a pan, so a piece drag does not
				// count as one.
				if (TouchPoint.UP == touchPoint_) {
					touchPoint_ = TouchPoint.NONE;
					cameraMove_.TouchEnd(!isObjectMove);
					isObjectMove = false;
				}
				// Runs every frame while dragging so the piece follows the pointer and edge
				// scrolling keeps going.
				if (isObjectMove) {
					ObjectMove();
				}

				// Wheel and camera updates run every frame, also during drags.
				cameraMove_.WheelScroll();

				cameraMove_.Update();

				// ボタン操作.
				if (PushButton.NONE != pushButton) {
					if (PushButton.OK == pushButton) {
						// MoveOk may open dialogs, so the loop waits for it; if the spot is not
						// valid it returns without changing status and the loop keeps going.
						yield return MoveOk();

					} else if (PushButton.CANCEL == pushButton) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						CreateCancel();

					} else if (PushButton.ROTATE == pushButton) {
						sound_.PlaySe(Sound.SeID.COUNT);
						MoveRotate();

					} else if (PushButton.UNDO == pushButton) {
						sound_.PlaySe(Sound.SeID.CANCEL);
						MoveCancel();
					}

					pushButton = PushButton.NONE;
				}

				yield return null;
			}
		}

		////////////////////////////////////////////////////////////

		/// <summary>
		/// 初期化.
		/// </summary>
		private void Init() {
			// Rebuilds the pointer triggers from scratch so repeated runs do not stack listeners,
			// and resets status so the Drive loop starts.
			touchPoint_ = TouchPoint.NONE;
			touchPointer_.SetActive(true);

			EventTrigger trigger = touchPointer_.GetComponent<EventTrigger>();
			trigger.triggers.Clear();
			var entry_down = new EventTrigger.Entry();
			entry_down.eventID = EventTriggerType.PointerDown;
			entry_down.callback.AddListener((eventData) => { OnPointerDown(); });
			trigger.triggers.Add(entry_down);
			var entry_up = new EventTrigger.Entry();
			entry_up.eventID = EventTriggerType.PointerUp;
			entry_up.callback.AddListener((eventData) => { OnPointerUp(); });
			trigger.triggers.Add(entry_up);

			status = Status.NONE;
		}

		/// <summary>
		/// オブジネクトにタッチしてるかチェック.
		/// </summary>
		/// <returns>選択中のオブジェクトにタッチしていればtrue.</returns>
		private bool CheckTouchObject() {
			// Picks the touched cell and reports whether it lies on the piece; a hit also stores
			// the grip offset for dragging.
			Vector3 pos;
			if (MInterior.Type.WALL == interiorType_) {
				// 壁の場合はあたり判定を行います.
				Ray ray = camera_.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				// The ray is tested against the wall-collider layer only, and the wall's own grid
				// cell is used instead of the hit point.
				int layerMask = 1 << LayerMask.NameToLayer(ConstData.WallColliderLayerName);
				if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask)) {
					return false;
				}

				InteriorWall ownInteriorWall = hit.collider.gameObject.GetComponent<InteriorWall>();
				if (null == ownInteriorWall) {
					return false;
				}

				// Wall cells are area-local, so the area origin is added to match the world-space
				// coordinates IsTouchSelectObject converts back.
				pos = new Vector3(areaObject_.pos_x + ownInteriorWall.x, 0, areaObject_.pos_z + ownInteriorWall.z);

			} else {
				// 壁以外はそのまま.
				pos = Util.WorldPosition(camera_);
			}

			// Stores the offset in cells: touching cell (7, 5) of a piece whose origin is (6, 5)
			// stores (1, 0, 0).
			if (IsTouchSelectObject(pos)) {
				// 設定するオフセット.
				defaultPos_ = Util.Floor(pos) - selectObjectPosition_;

				return true;
			}

			return false;
		}

		/// <summary>
		/// オブジェクトの移動処理.
		/// </summary>
		private void ObjectMove() {
			// Works out the dragged target cell, keeps it legal, moves the preview, repaints the
			// tile only when the cell changes, and then edge-scrolls the camera.
			bool rotateChange = false;
			bool isUpdate = false;

			// 移動後の位置を決める.
			if (MInterior.Type.WALL == interiorType_) {
				Ray ray = camera_.ScreenPointToRay(Input.mousePosition);
				RaycastHit hit = new RaycastHit();
				int layerMask = 1 << LayerMask.NameToLayer(ConstData.WallColliderLayerName);
				InteriorWall ownInteriorWall = null;
				// If no wall is under the pointer, the piece stays where it was this frame.
				if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask)) {
					ownInteriorWall = hit.collider.gameObject.GetComponent<InteriorWall>();
				}

				if (null != ownInteriorWall) {
					// Walls snap to the cell and facing of the wall under the pointer, not to the
					// raw pointer position.
					selectObjectPosition_ = new Vector3(ownInteriorWall.x, 0, ownInteriorWall.z);

					// 回転している場合はサイズを入れ替える.
					if (ownInteriorWall.rotate != rotate_) {
						// Takes the facing of the hovered wall, swapping extents when its parity
						// differs, and forces a repaint.
						UpdateObjectRotate(ownInteriorWall.rotate);
						rotateChange = true;
					}

					// マップ内に収まるようにする.
					int pos_x = Util.Rounding(Util.Floor(selectObjectPosition_.x), 0, areaObject_.size_x - selectObjectSizeX_ - 1);
					// Bounds are 0 and the area size minus the extent minus one; with size_x 20
					// and extent 3 the X bound is 16.
					int pos_z = Util.Rounding(Util.Floor(selectObjectPosition_.z), 0, areaObject_.size_z - selectObjectSizeZ_ - 1);
					selectObjectPosition_ = new Vector3(pos_x, 0, pos_z);

					isUpdate = true;
				}

			} else {
				// The grip offset is removed before rounding so the piece keeps its place under
				// the finger.
				Vector3 position = Util.WorldPosition(camera_) - defaultPos_;
				Vector3 localPosition = LocalRounding(position);
				isUpdate = true;

				// Shop areas have a stage outline; its figure grid marks which cells can take
				// pieces, with THROUGH meaning usable.
				if (AreaSetting.AreaMode.SHOP == areaObject_.areaSetting.areaMode) {
					// 当たり判定設定.
					MInterior.One mInterior = masterData_.mInterior.Get(areaObject_.stage_id);
					MInteriorFigureType.One figureType = masterData_.mInteriorFigureType.Get(mInterior.figure_type);
					int sx = Util.Floor(localPosition.x);
					int sz = Util.Floor(localPosition.z);
					// The loop body always ends in a break, so it makes one pass: it keeps a
					// THROUGH cell, or else nudges the spot one cell right, or else one cell down,
					// when that cell is THROUGH or lies past the outline and the piece would still
					// fit. The condition skips the pass when the spot is already past the outline.
					while (sx < figureType.size_x && sz < figureType.size_z) {
						// Figure columns are read mirrored: with size_x 10, sx = 2 reads column 7.
						if (MInteriorFigureType.Type.THROUGH == figureType.type[sz, figureType.size_x - (sx) - 1]) {
							// 現在作成予定地点の判定.
							break;
						}
						if (sx + selectObjectSizeX_ + 1 < areaObject_.size_x) {
							// 右隣の判定.
							if (figureType.size_x <= sx + 1) {
								sx++;
								break;
							}
							if (sx + 1 < figureType.size_x && MInteriorFigureType.Type.THROUGH == figureType.type[sz, figureType.size_x - (sx + 1) - 1]) {
								// 右隣が移動可能なら進められる.
								sx++;
								break;
							}
						}
						if (sz + selectObjectSizeZ_ + 1 < areaObject_.size_z) {
							// 下側の判定.
							if (figureType.size_z <= sz + 1) {
								sz++;
								break;
							}
							if (sz + 1 < figureType.size_z && MInteriorFigureType.Type.THROUGH == figureType.type[sz + 1, figureType.size_x - (sx) - 1]) {
								// 下側が移動可能なら下げる.
								sz++;
								break;
							}
						}

						// 範囲外なら位置を更新しない.
						isUpdate = false;
						// With no usable nudge the drag is refused this frame and the piece keeps
						// its last legal cell.
						break;
					}
					// For a non-shop area the rounded position is used as is.
					localPosition.x = sx;
					localPosition.z = sz;
				}

				if (isUpdate) {
					selectObjectPosition_ = localPosition;
				}
			}

			// Every accepted target goes through here: the preview moves at once, and the tile
			// colour updates only when the cell or facing changes.
			if (isUpdate) {
				// 選択しているオブジェクトの位置を更新します.
				SetSelectObjectPosition(selectObjectPosition_);

				// 設定可能かどうかタイルの演出を行います.
				int pos_x = Util.Floor(selectObjectPosition_.x);
				int pos_z = Util.Floor(selectObjectPosition_.z);
				// Skipping the repaint when nothing changed avoids calling the placement check
				// every frame.
				if (back_x_ != pos_x || back_z_ != pos_z || rotateChange) {
					if (IsEnableSetSpace()) {
						UpdateSelectTileEnable();
					} else {
						UpdateSelectTileDisable();
					}
				}

				back_x_ = pos_x;
				back_z_ = pos_z;
			}

			// 移動できない範囲であれば移動させる.
			Vector2 screenPosition = Util.GetScreenPosition2D(Input.mousePosition);
			// The pointer position is shifted by 720 on y and then checked against fixed bands
			// near each screen edge.
			screenPosition.y += 720f;
			// The scroll speed is tied to frame time; at 0.02 s per frame each active edge adds
			// 0.1 per frame.
			float cameraMoveSpeed = 5 * Time.deltaTime;
			float moveX = 0;
			float moveZ = 0;
			// Each edge moves the camera along a diagonal of the grid, so in a corner the two
			// contributions add up or cancel out on each axis.
			if (1120f < screenPosition.x) {
				moveX -= cameraMoveSpeed;
				moveZ += cameraMoveSpeed;

			} else if (screenPosition.x < 160f) {
				moveX += cameraMoveSpeed;
				moveZ -= cameraMoveSpeed;
			}

			if (580f < screenPosition.y) {
				moveX -= cameraMoveSpeed;
				moveZ -= cameraMoveSpeed;

			} else if (screenPosition.y < 140f) {
				moveX += cameraMoveSpeed;
				moveZ += cameraMoveSpeed;
			}

			// Rounding after the move keeps the camera inside its allowed range.
			cameraMove_.Move(moveX, moveZ);
			cameraMove_.RoundingPosition();
		}

		/// <summary>
		/// Only sets a flag; the Drive loop reads and clears it on its next pass.
		/// </summary>
		public void OnPointerDown() {
			touchPoint_ = TouchPoint.DOWN;
		}

		public void OnPointerUp() {
			touchPoint_ = TouchPoint.UP;
		}

		/// <summary>
		/// Commits the piece when the spot is valid; in BUY_MOVE it first checks the purchase
		/// limit, the coins and a confirm dialog, and any failure discards the piece through
		/// CreateCancel.
		/// </summary>
		private IEnumerator MoveOk() {
			// An invalid spot ends the method at once, so status stays NONE and the user can keep
			// moving the piece.
			if (IsEnableSetSpace()) {
				MInterior.One mInterior = masterData_.mInterior.Get(interior_id_);
				// Only purchases are charged and confirmed; other modes just play the button
				// sound.
				if (Mode.BUY_MOVE == mode_) {
					{
						// 購入購入限界値に達しているか判定.
						int have = userData_.haveInterior.Count(interior_id_);
						// A buy_limit of zero or less means no limit; with a limit of 3 and 3
						// already owned, the purchase is refused.
						if (0 < mInterior.buy_limit && mInterior.buy_limit <= have) {
							// 購入限界値を超えています.
							yield return DialogStep(ConstText.InteriorBuyLimited());

							CreateCancel();
							yield break;
						}
					}

					// コイン確認.
					if (userData_.money < mInterior.money) {
						// Money is compared with the master price; the confirm scene is still
						// needed before anything is committed.
						yield return DialogStep(ConstText.NotEnoughCoinInterior());

						CreateCancel();
						yield break;
					}

					// 購入確認をします.
					GameObject confirmObj = SubScene.Create(SubScene.Name.InteriorBuyConfirm);
					// The confirm scene is tracked while it is open, so Release can close it if
					// this scene goes away first.
					InteriorBuyConfirm script = confirmObj.GetComponent<InteriorBuyConfirm>();
					subScenes_.Add(script);
					yield return script.BuyConfirm(interior_id_);
					// Anything but OK, including closing the dialog, discards the new piece.
					if (InteriorBuyConfirm.Result.OK != script.result) {
						SubScene.ReleaseSubScene(script);
						subScenes_.Remove(script);
						CreateCancel();

						yield break;

					} else {

						SubScene.ReleaseSubScene(script);
						subScenes_.Remove(script);
					}

				} else {
					sound_.PlaySe(Sound.SeID.BUTTON);
				}

				// Commits the piece at its integer origin and current rotation, handing over the
				// preview object itself.
				int pos_x = Util.Floor(selectObjectPosition_.x);
				int pos_z = Util.Floor(selectObjectPosition_.z);

				// オブジェクト-読み込み済み変数に登録.
				areaObject_.SetInteriorExistObj(interior_id_, pos_x, pos_z, rotate_, selectObject_);

				// 履歴に追加.
				userData_.AddInteriorHistory(interior_id_);

				// 表示更新.
				if (Mode.CREATE_MOVE == mode_ || Mode.BUY_MOVE == mode_ || Mode.EXIST_MOVE == mode_) {
					// The move modes refresh only the layer for the piece type, and area-wall,
					// area-floor and kitchen pieces need none; a plain CREATE refreshes the whole
					// area.
					if (MInterior.Type.WALL == mInterior.interior_type) {
						areaObject_.UpdateWallObject();

					} else if (MInterior.Type.FLOOR == mInterior.interior_type) {
						areaObject_.UpdateFloorObject();

					} else if (	MInterior.Type.AREA_WALL == mInterior.interior_type ||
								MInterior.Type.AREA_FLOOR == mInterior.interior_type ||
								MInterior.Type.KITCHEN_WALL == mInterior.interior_type ||
								MInterior.Type.KITCHEN_FLOOR == mInterior.interior_type) {
						// なにもしない
					} else {
						areaObject_.UpdateLandObject();
					}

				} else {
					areaObject_.UpdateAreaObject();
				}

				// selectObject_ is nulled without being destroyed, because the placed piece now
				// lives in the area; Release would otherwise destroy it.
				Util.DestroyGameObject(selectObjectTile_);
				ReleaseSetTile();
				selectObject_ = null;
				selectObjectTile_ = null;

				status = Status.OK;
			}
		}
		
		/// <summary>
		/// Discards the piece: the preview, tile and helper tiles are destroyed, and status becomes
		/// CANCEL.
		/// </summary>
		private void CreateCancel() {
			Util.DestroyGameObject(selectObject_);
			Util.DestroyGameObject(selectObjectTile_);

			ReleaseSetTile();
			selectObject_ = null;
			selectObjectTile_ = null;

			// ステージのイベント発生アイテムの場合、現在のイベントを復旧.
			MInterior.One mInterior = masterData_.mInterior.Get(interior_id_);
			// InitObject removed the current stage piece for a STAGE item, so a cancel sets it
			// back and refreshes the area.
			if (MInterior.Type.STAGE == mInterior.interior_type) {
				areaObject_.SetStageInterior();
				areaObject_.UpdateAreaObject();
			}

			// Returns the model with a count of 1 to materialData_.
			materialData_.ReleaseInterior(mInterior.model_id, 1);
			
			status = Status.CANCEL;
		}

		/// <summary>
		/// Puts the piece back at the position and rotation it had at init, refreshes the matching
		/// layer, and ends with status UNDO; the preview object is handed back to the area instead
		/// of being destroyed.
		/// </summary>
		private void MoveCancel() {
			// 元の位置に配置.
			areaObject_.SetInteriorExistObj(interior_id_, default_pos_x_, default_pos_z_, default_rotate_, selectObject_);

			// オブジェクトを初期位置で表示.
			MInterior.One mInterior = masterData_.mInterior.Get(interior_id_);
			if (Mode.EXIST_MOVE == mode_) {
				if (MInterior.Type.WALL == mInterior.interior_type) {
					areaObject_.UpdateWallObject();

				} else if (MInterior.Type.FLOOR == mInterior.interior_type) {
					areaObject_.UpdateFloorObject();

				} else if (MInterior.Type.AREA_WALL == mInterior.interior_type ||
					   MInterior.Type.AREA_FLOOR == mInterior.interior_type ||
					   MInterior.Type.KITCHEN_WALL == mInterior.interior_type ||
					   MInterior.Type.KITCHEN_FLOOR == mInterior.interior_type) {
					// なにもしない
				} else {
					areaObject_.UpdateLandObject();
				}

			} else {
				areaObject_.UpdateAreaObject();
			}

			// The tile and helper tiles are only previews, so they are destroyed here while the
			// piece itself is kept.
			Util.DestroyGameObject(selectObjectTile_);
			ReleaseSetTile();
			selectObject_ = null;
			selectObjectTile_ = null;

			status = Status.UNDO;
		}

		/// <summary>
		/// Turns the piece a quarter turn (3 wraps to 0), then rounds it back into the area,
		/// applies the same one-cell shop nudge as ObjectMove, moves the preview and always
		/// repaints the tile.
		/// </summary>
		private void MoveRotate() {
			// 回転.
			UpdateObjectRotate((rotate_ + 1) % 4);

			// 移動範囲充足のチェックを行いたいため、backXとbackZを更新する.
			back_x_ = Util.Floor(selectObjectPosition_.x);
			// Records the current cell so the next drag frame does not repaint for a cell that has
			// not changed.
			back_z_ = Util.Floor(selectObjectPosition_.z);

			// 移動範囲内に位置調整を行います.
			Vector3 position = LocalRounding(selectObjectPosition_);
			// Unlike in ObjectMove, a failed nudge does not block the rotation; the rounded
			// position is kept.
			if (AreaSetting.AreaMode.SHOP == areaObject_.areaSetting.areaMode) {
				// 当たり判定設定.
				MInterior.One mInterior = masterData_.mInterior.Get(areaObject_.stage_id);
				MInteriorFigureType.One figureType = masterData_.mInteriorFigureType.Get(mInterior.figure_type);
				int sx = Util.Floor(position.x);
				int sz = Util.Floor(position.z);
				// Same single pass as in ObjectMove: it ends after the first break, keeping the
				// cell, stepping one right or stepping one down.
				while (sx < figureType.size_x && sz < figureType.size_z) {
					if (MInteriorFigureType.Type.THROUGH == figureType.type[sz, figureType.size_x - (sx) - 1]) {
						// 現在作成予定地点の判定.
						break;
					}
					if (sx + selectObjectSizeX_ + 1 < areaObject_.size_x) {
						// 右隣の判定.
						if (figureType.size_x <= sx + 1) {
							sx++;
							break;
						}
						if (sx + 1 < figureType.size_x && MInteriorFigureType.Type.THROUGH == figureType.type[sz, figureType.size_x - (sx + 1) - 1]) {
							// 右隣が移動可能なら進められる.
							sx++;
							break;
						}
					}
					if (sz + selectObjectSizeZ_ + 1 < areaObject_.size_z) {
						// 下側の判定.
						if (figureType.size_z <= sz + 1) {
							sz++;
							break;
						}
						if (sz + 1 < figureType.size_z && MInteriorFigureType.Type.THROUGH == figureType.type[sz + 1, figureType.size_x - (sx) - 1]) {
							// 下側が移動可能なら下げる.
							sz++;
							break;
						}
					}
					break;
				}
				position.x = sx;
				position.z = sz;
			}
			// The new position is stored before the preview moves so the placement check reads the
			// rotated footprint.
			selectObjectPosition_ = position;

			// 選択しているオブジェクトの位置を更新します.
			SetSelectObjectPosition(selectObjectPosition_);

			// 設定可能かどうかタイルの演出を行います.
			if (IsEnableSetSpace()) {
				UpdateSelectTileEnable();
			} else {
				UpdateSelectTileDisable();
			}
		}

		/// <summary>
		/// オブジェクトの向き管理.
		/// </summary>
		/// <param name="rotate">新しい方向.</param>
		private void UpdateObjectRotate(int rotate) {
			// Changing the parity swaps the X and Z extents; for non-wall pieces the origin also
			// shifts by half the difference so the piece turns about its middle. Extents 3 and 1
			// at (5, 5) move the origin to (6, 4), and the extents become 1 and 3.
			if (rotate_ % 2 != rotate % 2) {
				// タイルを反転.
				if (MInterior.Type.WALL != interiorType_) {
					selectObjectPosition_.x = Util.Floor(selectObjectPosition_.x + (selectObjectSizeX_ - selectObjectSizeZ_) / 2f);
					selectObjectPosition_.z = Util.Floor(selectObjectPosition_.z + (selectObjectSizeZ_ - selectObjectSizeX_) / 2f);
				}
				// The swap must come after the shift, since the shift reads the old extents.
				int temp = selectObjectSizeX_;
				selectObjectSizeX_ = selectObjectSizeZ_;
				selectObjectSizeZ_ = temp;
			}
			rotate_ = rotate;

			// 回転角度を更新.
			Vector3 euler = new Vector3(0, rotate_ * 90, 0);

			// 対象の配置物
			if (null != selectObject_) {
				selectObject_.transform.eulerAngles = euler;
			}

			// タイル側.
			if (MInterior.Type.WALL == interiorType_) {
				// The wall tile lies tilted 90 degrees on X to stand against the wall, and turns
				// with the piece around Y.
				euler.x = 90;
				selectObjectTile_.transform.eulerAngles = euler;

			} else {
				selectObjectTile_.transform.eulerAngles = euler;
			}
		}

		/// <summary>
		/// オブジェクトが設定可能出来る状態にする.
		/// </summary>
		private void UpdateSelectTileEnable() {
			// Does nothing when there is no tile, or for a wall tile without an animator.
			if (null == selectObjectTile_) {
				return;
			}

			if (MInterior.Type.WALL == interiorType_) {
				if (null == tileAnimator_) {
					return;
				}

				tileAnimator_.Play("enable");

			} else {
				// Requires the tile child path "SelectTile/select_cube" and a mesh with at least
				// two materials.
				Material[] materials = selectObjectTile_.transform.Find("SelectTile/select_cube").GetComponent<MeshRenderer>().materials;
				materials[0].mainTexture = enable_texture_g;
				materials[1].mainTexture = enable_texture_w;
			}
		}

		/// <summary>
		/// オブジェクトが設定できない状態にする.
		/// </summary>
		private void UpdateSelectTileDisable() {
			// The mirror of UpdateSelectTileEnable, using the disable animation state and
			// textures.
			if (null == selectObjectTile_) {
				return;
			}

			if (MInterior.Type.WALL == interiorType_) {
				if (null == tileAnimator_) {
					return;
				}

				tileAnimator_.Play("disable");

			} else {
				Material[] materials = selectObjectTile_.transform.Find("SelectTile/select_cube").GetComponent<MeshRenderer>().materials;
				materials[0].mainTexture = disable_texture_g;
				materials[1].mainTexture = disable_texture_w;
			}
		}

		/// <summary>
		/// Shared setup: it stores the context, works out the footprint from the piece type, builds
		/// the preview tile, places and turns the piece, paints the tile, and for pieces placed on
		/// land it builds helper tiles over occupied cells. The three public init methods all end
		/// here.
		/// </summary>
		private void _InitObject(AreaObject areaObject, Camera camera, CameraMove cameraMove, Mode mode, int interior_id, int x, int z, int rotate, GameObject obj) {
			mode_ = mode;

			// 移動アイテムのサイズを決める.
			MInterior.One mInterior = masterData_.mInterior.Get(interior_id);
			interiorType_ = mInterior.interior_type;
			areaObject_ = areaObject;
			camera_ = camera;
			cameraMove_ = cameraMove;
			// Used as the grip offset until the first touch on the piece replaces it.
			defaultPos_ = new Vector3(areaObject_.pos_x, 0, areaObject_.pos_z);

			interior_id_ = interior_id;
			rotate_ = rotate;

			// 初期情報
			default_pos_x_ = x;
			default_pos_z_ = z;
			default_rotate_ = rotate;

			int data_x = 0;
			int data_z = 0;
			if (MInterior.Type.FLOOR == interiorType_) {
				data_x = mInterior.floor_size_x;
				data_z = mInterior.floor_size_z;

			} else if (MInterior.Type.WALL == interiorType_) {
				data_x = mInterior.wall_size;
				data_z = 1;

			} else if (MInterior.Type.AREA_FLOOR == interiorType_ ||
				MInterior.Type.AREA_WALL == interiorType_ ||
				MInterior.Type.DOOR == interiorType_ ||
				MInterior.Type.KITCHEN_FLOOR == interiorType_ ||
				MInterior.Type.KITCHEN_WALL == interiorType_) {
				// ベースは統一.
				data_x = 1;
				data_z = 1;

			} else {
				MInteriorFigureType.One figureType = masterData_.mInteriorFigureType.Get(mInterior.figure_type);
				data_x = figureType.size_x;
				data_z = figureType.size_z;
			}

			// Extents are stored minus one and swapped for odd rotations: a 2 by 3 floor at rotate
			// 1 gives X 2 and Z 1.
			selectObjectSizeX_ = (0 == (rotate % 2)) ? data_x - 1 : data_z - 1;
			selectObjectSizeZ_ = (0 == (rotate % 2)) ? data_z - 1 : data_x - 1;

			// タイルの読み込み.
			GameObject selectTileBase = materialData_.GetSelectTileBase();
			GameObject tileBase = materialData_.GetTileBase();

			// 表示する位置を決める.
			selectObjectPosition_ = LocalRounding(x - areaObject_.pos_x, z - areaObject_.pos_z);

			// 選択しているオブジェクトの更新.
			selectObject_ = obj;
			// A null piece is allowed; every later use of selectObject_ checks for null.
			if (null != selectObject_) {
				// Parenting to the temporary layer makes every localPosition below area-local.
				selectObject_.transform.SetParent(areaObject_.tempInteriorLayer);
			}

			if (MInterior.Type.WALL == interiorType_) {
				selectObjectTile_ = Util.InstantiateGameObject(tileBase);
				selectObjectTile_.name = "MainTile";
				selectObjectTile_.transform.SetParent(areaObject_.tempInteriorLayer);

				Vector3 scale = selectObjectTile_.transform.localScale;
				// Wall tiles stretch along the wall by its width plus 0.2, and their Z scale is
				// set, not multiplied, to the area height plus 0.2.
				scale.x *= data_x + 0.2f;
				// The area height sets the wall tile's size here and its centre height later in
				// SetSelectObjectPosition.
				scale.z = areaObject_.size_y + 0.2f;
				selectObjectTile_.transform.localScale = scale;

				tileAnimator_ = selectObjectTile_.GetComponent<Animator>();

			} else {
				selectObjectTile_ = Util.InstantiateGameObject(selectTileBase);
				selectObjectTile_.name = "MainTile";
				selectObjectTile_.transform.SetParent(areaObject_.tempInteriorLayer);

				Vector3 scale = selectObjectTile_.transform.localScale;
				scale.x *= data_x + 0.5f;
				scale.z *= data_z + 0.5f;
				selectObjectTile_.transform.localScale = scale;

				Material[] materials = selectObjectTile_.transform.Find("SelectTile/select_cube").GetComponent<MeshRenderer>().materials;
				// Tiles the texture once per cell, so a 2 by 3 footprint uses a scale of (2, 3).
				materials[0].mainTextureScale = new Vector2(selectObjectSizeX_ + 1, selectObjectSizeZ_ + 1);
			}

			// 配置物、タイルの方向やポジションを初期化.
			UpdateObjectRotate(rotate);
			// The rotation is applied before positioning because it can change the extents and the
			// origin.
			SetSelectObjectPosition(selectObjectPosition_);

			// 移動範囲充足のチェックを行いたいため、backXとbackZを更新する.
			back_x_ = Util.Floor(selectObjectPosition_.x);
			back_z_ = Util.Floor(selectObjectPosition_.z);

			// 設定範囲演出.
			if (IsEnableSetSpace()) {
				UpdateSelectTileEnable();
			} else {
				UpdateSelectTileDisable();
			}

			// 新規作成.
			isHold_ = (Mode.MOVE == mode_ || Mode.CREATE_MOVE == mode_ || Mode.BUY_MOVE == mode_ || Mode.EXIST_MOVE == mode_);

			// 周辺配置物のタイルを生成.
			if (MInterior.Type.FLOOR == interiorType_) {
				// 土台の場合, setTileは作成しない.
			} else if (MInterior.Type.WALL == interiorType_) {
				// 壁の場合も, setTileは作成しない.
			} else {
				// 配置予定のオブジェクトのタイルを表示.
				foreach (FieldObject f in areaObject_.objectStage) {
					// Each stage piece is outlined cell by cell from its own figure grid, skipping
					// THROUGH cells.
					MInterior.One mInterior2 = masterData_.mInterior.Get(f.interior_id);
					MInteriorFigureType.One figureType2 = masterData_.mInteriorFigureType.Get(mInterior2.figure_type);
					for (int tx = 0; tx <= f.size_x; tx++) {
						for (int tz = 0; tz <= f.size_z; tz++) {
							// The extent loops are inclusive, since the sizes are held as count
							// minus one.
							if (MInteriorFigureType.Type.THROUGH == figureType2.type[tz, tx]) {
								continue;
							}

							GameObject tileObj = Util.InstantiateGameObject(tileBase);
							tileObj.name = "SetTile";
							tileObj.transform.SetParent(areaObject_.tempInteriorLayer);
							// Stage columns are mirrored: tx = 0 lands on the far X edge, f.pos_x
							// + f.size_x + 0.5.
							tileObj.transform.localPosition = new Vector3(f.pos_x + f.size_x - tx + 0.5f, ConstData.HEIGHT_COLLIDER_TILE, f.pos_z + tz + 0.5f);
							tileObj.transform.localEulerAngles = new Vector3(0, 0, 0);
							tileObj.transform.localScale = new Vector3(1f, 1f, 1f);
							setTiles_.Add(tileObj);
						}
					}
				}
				// Land pieces have no figure check, so each of their cells gets a tile.
				foreach (FieldObject f in areaObject_.objectLand) {
					for (int tx = 0; tx <= f.size_x; tx++) {
						for (int tz = 0; tz <= f.size_z; tz++) {
							GameObject tileObj = Util.InstantiateGameObject(tileBase);
							tileObj.name = "SetTile";
							tileObj.transform.SetParent(areaObject_.tempInteriorLayer);
							tileObj.transform.localPosition = new Vector3(f.pos_x + tx + 0.5f, ConstData.HEIGHT_COLLIDER_TILE, f.pos_z + tz + 0.5f);
							tileObj.transform.localEulerAngles = new Vector3(0, 0, 0);
							tileObj.transform.localScale = new Vector3(1f, 1f, 1f);
							setTiles_.Add(tileObj);
						}
					}
				}
				
				// 出入口-タイル生成.
				if (AreaSetting.AreaMode.SHOP == areaObject_.areaSetting.areaMode && AreaObject.EnterSide.NONE != areaObject_.enterSide) {
					// In a shop with an entrance, one more tile marks the entrance cell on the
					// matching side.
					GameObject tileObj = Util.InstantiateGameObject(tileBase);
					tileObj.name = "SetTile";
					tileObj.transform.SetParent(areaObject_.tempInteriorLayer);
					// A LEFT entrance lies on the z = 0 row at enterX; any other side lies on the
					// x = 0 column at enterZ.
					if (AreaObject.EnterSide.LEFT == areaObject_.enterSide) {
						tileObj.transform.localPosition = new Vector3(areaObject_.enterX + 0.5f, ConstData.HEIGHT_COLLIDER_TILE, 0.5f);
					} else {
						tileObj.transform.localPosition = new Vector3(0.5f, ConstData.HEIGHT_COLLIDER_TILE, areaObject_.enterZ + 0.5f);
					}
					tileObj.transform.localEulerAngles = new Vector3(0, 0, 0);
					tileObj.transform.localScale = new Vector3(1f, 1f, 1f);
					setTiles_.Add(tileObj);
				}
			}
		}

		/// <summary>
		/// For a piece already in the world: the caller supplies its object, current cell and
		/// rotation, which also become the undo target.
		/// </summary>
		public void InitObjectExist(AreaObject areaObject, Camera camera, CameraMove cameraMove, Mode mode, int interior_id, int x, int z, int rotate, GameObject obj) {
			enableMove_ = true;
			_InitObject(areaObject, camera, cameraMove, mode, interior_id, x, z, rotate, obj);
		}
		
		/// <summary>
		/// Starts a new piece near the camera view: it loads the model if it is not cached, and
		/// ends without setting anything up if loading fails.
		/// </summary>
		public IEnumerator InitObject(AreaObject areaObject, Camera camera, CameraMove cameraMove, int interior_id) {
			enableMove_ = true;
			MInterior.One mInterior = masterData_.mInterior.Get(interior_id);

			// モデルの読み込み.
			int data_id = mInterior.model_id;
			GameObject baseObj = materialData_.GetInterior(data_id);
			if (null == baseObj) {
				// The cache is read again after loading; a second miss aborts silently and leaves
				// the scene unset.
				yield return materialData_.LoadInterior(data_id);
				baseObj = materialData_.GetInterior(data_id);
				if (null == baseObj) {
					yield break;
				}
			}

			GameObject obj = Util.InstantiateGameObject(baseObj);
			obj.name = mInterior.name;

			// A stage item replaces the area's current one at once; CreateCancel puts it back.
			if (MInterior.Type.STAGE == mInterior.interior_type) {
				// イベント発生アイテムは現在のイベントを削除する.
				areaObject.RemoveStageObject();
				areaObject.UpdateAreaObject();

				// 固定位置にオブジェクトを置く(この時点では設定可能とはしない).
				enableMove_ = false;
				// Stage items use the fixed "stage" position and rotation from master data and
				// cannot be dragged.
				MPosition.One position = masterData_.mPosition.Get("stage");
				_InitObject(areaObject, camera, cameraMove, Mode.CREATE, interior_id, (int)position.x, (int)position.z, (int)position.rotate, obj);
				yield break;
			}

			// The camera position is turned into area-local cells, and the start cell is offset 35
			// cells back on both axes from it.
			Vector3 pos = camera.transform.position;
			areaObject.LocalPosition(ref pos);
			int initX = Util.Floor(pos.x) - 35;
			int initZ = Util.Floor(pos.z) - 35;
			int rotate = 0; // 回転はなしで調整を行う.

			if (MInterior.Type.WALL == mInterior.interior_type) {
				// A wall goes on the front edge (z = 0, rotate 0) when the start lies more along
				// X, else on the side edge (x = 0, rotate 1); a start of (40, 12) gives the front
				// edge at x 40.
				if (initZ < initX) {
					// 手前側に配置する.
					initZ = 0;
					rotate = 0;
					int stage_size_x = masterData_.mUtility.stage_size_x;
					// The position along the wall is raised to at least the stage size.
					if (initX < stage_size_x) {
						initX = stage_size_x;
					}

				} else {
					// 奥行側に配置する.
					initX = 0;
					rotate = 1;
					int stage_size_z = masterData_.mUtility.stage_size_z;
					if (initZ < stage_size_z) {
						initZ = stage_size_z;
					}
				}

			} else if (MInterior.Type.CHAIR == mInterior.interior_type || MInterior.Type.TABLE == mInterior.interior_type ||
					   MInterior.Type.OBJECT == mInterior.interior_type || MInterior.Type.FLOOR == mInterior.interior_type) {
				// ステージの土地の仕様に合わせる.
				if (0 < areaObject.stage_id) {
					// 当たり判定設定.
					MInterior.One mInterior2 = masterData_.mInterior.Get(areaObject.stage_id);
					MInteriorFigureType.One figureType = masterData_.mInteriorFigureType.Get(mInterior2.figure_type);
					// In a staged area the start walks diagonally one cell at a time until it
					// meets a THROUGH cell or leaves the stage outline.
					while (initX < figureType.size_x && initZ < figureType.size_z) {
						// The column is mirrored as in ObjectMove: with size_x 10 and initX 0,
						// column 9 is read.
						if (MInteriorFigureType.Type.THROUGH == figureType.type[initZ, (figureType.size_x - initX) - 1]) {
							// 現在作成予定地点の判定.
							break;
						}
						initX++;
						initZ++;
					}
				}
			}

			// New pieces start in CREATE, the only mode in which the drag waits for a touch on the
			// piece.
			_InitObject(areaObject, camera, cameraMove, Mode.CREATE, interior_id, initX, initZ, rotate, obj);
		}

		/// <summary>
		/// Like InitObject, but it starts from the given cell, and isBuy chooses between BUY_MOVE,
		/// which charges on commit, and CREATE_MOVE.
		/// </summary>
		public IEnumerator InitObjectSet(AreaObject areaObject, Camera camera, CameraMove cameraMove, int interior_id, int x, int z, bool isBuy) {
			enableMove_ = true;
			MInterior.One mInterior = masterData_.mInterior.Get(interior_id);

			// モデルの読み込み.
			int data_id = mInterior.model_id;
			GameObject baseObj = materialData_.GetInterior(data_id);
			if (null == baseObj) {
				yield return materialData_.LoadInterior(data_id);
				baseObj = materialData_.GetInterior(data_id);
				if (null == baseObj) {
					yield break;
				}
			}

			GameObject obj = Util.InstantiateGameObject(baseObj);
			obj.name = mInterior.name;

			if (MInterior.Type.STAGE == mInterior.interior_type) {
				// イベント発生アイテムは現在のイベントを削除する.
				areaObject.RemoveStageObject();
				areaObject.UpdateAreaObject();

				// 固定位置にオブジェクトを置く(この時点では設定可能とはしない).
				enableMove_ = false;
				MPosition.One position = masterData_.mPosition.Get("stage");
				_InitObject(areaObject, camera, cameraMove, Mode.CREATE, interior_id, (int)position.x, (int)position.z, (int)position.rotate, obj);
				yield break;
			}

			Vector3 pos = camera.transform.position;
			areaObject.LocalPosition(ref pos);
			// The given cell is used as is, before the same wall-edge and stage-outline fixes as
			// in InitObject.
			int initX = x;
			int initZ = z;
			int rotate = 0; // 回転はなしで調整を行う.

			if (MInterior.Type.WALL == mInterior.interior_type) {
				if (initZ < initX) {
					// 手前側に配置する.
					initZ = 0;
					rotate = 0;
					int stage_size_x = masterData_.mUtility.stage_size_x;
					if (initX < stage_size_x) {
						initX = stage_size_x;
					}

				} else {
					// 奥行側に配置する.
					initX = 0;
					rotate = 1;
					int stage_size_z = masterData_.mUtility.stage_size_z;
					if (initZ < stage_size_z) {
						initZ = stage_size_z;
					}
				}

			} else if (MInterior.Type.CHAIR == mInterior.interior_type || MInterior.Type.TABLE == mInterior.interior_type ||
				   MInterior.Type.OBJECT == mInterior.interior_type || MInterior.Type.FLOOR == mInterior.interior_type) {
				// ステージの土地の仕様に合わせる.
				if (0 < areaObject.stage_id) {
					// 当たり判定設定.
					MInterior.One mInterior2 = masterData_.mInterior.Get(areaObject.stage_id);
					MInteriorFigureType.One figureType = masterData_.mInteriorFigureType.Get(mInterior2.figure_type);
					while (initX < figureType.size_x && initZ < figureType.size_z) {
						if (MInteriorFigureType.Type.THROUGH == figureType.type[initZ, (figureType.size_x - initX) - 1]) {
							// 現在作成予定地点の判定.
							break;
						}
						initX++;
						initZ++;
					}
				}
			}

			// Both modes begin already held, so the piece follows the pointer that opened this
			// scene.
			_InitObject(areaObject, camera, cameraMove, isBuy ? Mode.BUY_MOVE : Mode.CREATE_MOVE, interior_id, initX, initZ, rotate, obj);
		}

		/// <summary>
		/// Hides the pointer catcher and clears status back to NONE.
		/// </summary>
		public void Hide() {
			status = Status.NONE;
			touchPointer_.SetActive(false);
		}

		/// <summary>
		/// Both overloads hand the current extents to the area's rounding, so it works with the
		/// rotated footprint.
		/// </summary>
		private Vector3 LocalRounding(Vector3 pos) {
			return areaObject_.LocalRounding(pos, selectObjectSizeX_, selectObjectSizeZ_);
		}

		private Vector3 LocalRounding(float x, float z) {
			return areaObject_.LocalRounding(x, z, selectObjectSizeX_, selectObjectSizeZ_);
		}

		/// <summary>
		/// 選択しているオブジェクトの座標とタイルの座標を更新する.
		/// </summary>
		private void SetSelectObjectPosition(Vector3 pos) {
			// The piece and tile are placed at the footprint centre, origin plus 0.5 plus half the
			// extent, so an extent of 1 puts the centre 1.0 past the origin.
			pos.y = ConstData.HEIGHT_MOVE_OBJECT;// タイルにりめり込ませてしまい操作できなくしないため.

			// A wall is pinned to the x = 0 or z = 0 edge by its parity, and its tile is raised to
			// half the area height and set 0.01 off the wall so it stays visible.
			if (MInterior.Type.WALL == interiorType_) {
				if (0 == (rotate_ % 2)) {
					pos.x += 0.5f + (selectObjectSizeX_ / 2f);
					pos.z = 0;
					if (null != selectObject_) {
						selectObject_.transform.localPosition = pos;
					}
					selectObjectTile_.transform.localPosition = new Vector3(pos.x, areaObject_.size_y / 2f, pos.z + 0.01f);
				} else {
					pos.x = 0;
					pos.z += 0.5f + (selectObjectSizeZ_ / 2f);
					if (null != selectObject_) {
						selectObject_.transform.localPosition = pos;
					}
					selectObjectTile_.transform.localPosition = new Vector3(pos.x + 0.01f, areaObject_.size_y / 2f, pos.z);
				}

			} else {
				pos.x += 0.5f + (selectObjectSizeX_ / 2f);
				pos.y = ConstData.HEIGHT_MOVE_OBJECT;
				pos.z += 0.5f + (selectObjectSizeZ_ / 2f);
				if (null != selectObject_) {
					selectObject_.transform.localPosition = pos;
				}
				selectObjectTile_.transform.localPosition = new Vector3(pos.x, ConstData.HEIGHT_MOVE_TILE, pos.z);
			}
		}

		/// <summary>
		/// ターゲットポジションが選択しているポジション上にあるか判定を行う.
		/// </summary>
		private bool IsTouchSelectObject(Vector3 pos) { 
			// Checks the touched point against the footprint with a 0.5 margin around it.
			if (!enableMove_) {
				// 移動不可の場所.
				return false;
			}

			// The point is turned into area-local space here, so callers pass world-space values.
			areaObject_.LocalPosition(ref pos);

			float posX = pos.x;
			float posZ = pos.z;

			float selX = selectObjectPosition_.x;
			float selZ = selectObjectPosition_.z;

			// オブジェクトのサイズにある程度余裕を持たす.
			float caps = 0.5f;

			// Origin 4 with extent 1 covers 4 to 6; with the margin, touches from 3.5 to 6.5
			// count.
			return ((selX - caps <= posX) && (posX <= selX + (1 + selectObjectSizeX_) + caps)) && ((selZ - caps <= posZ) && (posZ <= selZ + (1 + selectObjectSizeZ_) + caps));
		}

		/// <summary>
		/// 親アイテム上に設定できるかどうか.
		/// </summary>
		private bool IsEnableSetSpace() {
			// Picks the area rule set by piece type; only the wall check also takes the rotation.
			int x = Util.Floor(selectObjectPosition_.x);
			int z = Util.Floor(selectObjectPosition_.z);
			if (MInterior.Type.FLOOR == interiorType_) {
				// 土台を設定しようとしてる.
				return areaObject_.areaSetting.IsEnableFloorSet(x, z, selectObjectSizeX_, selectObjectSizeZ_);

			} else if (MInterior.Type.WALL == interiorType_) {
				// 壁を設定しようとしてる.
				return areaObject_.areaSetting.IsEnableWallSet(x, z, selectObjectSizeX_, selectObjectSizeZ_, rotate_);

			} else {
				// 土台以外を設定しようとしてる.
				return areaObject_.areaSetting.IsEnableLandSet(x, z, selectObjectSizeX_, selectObjectSizeZ_);
			}
		}

		/// <summary>
		/// Destroys all helper tiles through Util.
		/// </summary>
		private void ReleaseSetTile() {
			Util.DestroyGameObjects(setTiles_);
		}

		/// <summary>
		/// ダイアログ生成し出力する.
		/// </summary>
		/// <param name="dialogText">ダイアログのタイトル・台詞テーブル.</param>
		private IEnumerator DialogStep(ConstText.DialogText dialogText) {
			// Shows the title and lines of a text table.
			yield return DialogStep(dialogText.title, dialogText.texts);
		}

		/// <summary>
		/// ダイアログ生成し出力する.
		/// </summary>
		private IEnumerator DialogStep(string title, List<string> texts) {
			// Opens a simple dialog, tracks it while it runs, and waits until it finishes before
			// closing it.
			GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog>();
			subScenes_.Add(script);
			script.SetText(title, texts, 17);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}
	}
}
