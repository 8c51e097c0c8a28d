/*
 * Builds and runs one rectangular grid area in the scene: a root object with interior,
 * temporary-interior and character layer children, plus wall, floor and door models fetched by
 * master-data id through the material cache. Static Create attaches the component, sets grid
 * position and rotation, and builds the empty layer hierarchy. The coroutines
 * LoadAreaWallFloorObject and LoadInterior, or LoadAll which runs both in that order, must then
 * run to instantiate models. The load_*_id_ fields record which model each slot currently holds,
 * so a reload replaces only slots whose id changed and releases their cache references. Most data
 * queries and edits are forwarded to the shared AreaSetting, and Update closes an opened door two
 * seconds after OpenDoor.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

namespace VelteRo
{
	public class AreaObject : MonoBehaviour {

		/// <summary>
		/// Wall that holds the entrance. LoadAreaWallFloorObject picks LEFT when the master "enter"
		/// position has a negative z, RIGHT when it has a negative x, and NONE for kitchens or when
		/// neither is negative.
		/// </summary>
		public enum EnterSide
		{
			NONE,
			LEFT,
			RIGHT,
		}

		/// <summary>
		/// Each load id is the master id of the model now instantiated for that slot, or 0 for
		/// none. ResetAreaObject compares it with the matching areaSetting id to decide what to
		/// destroy, and uses it to release one cache reference.
		/// </summary>
		private int load_stage_id_ = 0;
		private int load_area_wall_id_ = 0;
		private int load_area_floor_id_ = 0;
		private int load_door_id_ = 0;

		private GameObject areaObj_ = null;
		private Transform interiorLayer_ = null;

		/// <summary>
		/// Parent of the six character layers; SetActiveChara toggles it and isCharaActive reads
		/// it.
		/// </summary>
		private GameObject	charaLayerObj_	= null;

		private GameObject stageObj_ = null;
		private GameObject areaFloorObj_ = null;
		private GameObject areaWallObj_ = null;
		/// <summary>
		/// The "Left" and "Right" children of the wall model, found at load time and stretched by
		/// UpdateAreaSize; both are cleared together with areaWallObj_.
		/// </summary>
		private Transform areaLeftWallTf_ = null;
		private Transform areaRightWallTf_ = null;

		private GameObject doorObj_ = null;
		private Animator doorAnim_ = null;
		/// <summary>
		/// doorOpen_ and doorOpenTime_ arm the automatic close in Update; the two suspend fields
		/// hold the layer-0 state hash and normalized time that DoorSuspend captures for
		/// DoorResume.
		/// </summary>
		private bool doorOpen_ = false;
		private float doorOpenTime_ = 0f;
		private int doorSuspendAnimNameHash_ = 0;
		private float doorSuspendAnimTime_ = 0f;

		/// <summary>
		/// Fixed at creation. It decides whether there is an entrance (not in KITCHEN), whether the
		/// back walls are shown (VR), whether UpdateAreaSize rebuilds colliders (SHOP), and whether
		/// loaded interiors keep their colliders (disabled in VR).
		/// </summary>
		private AreaSetting.AreaMode	areaMode_;

		public AreaSetting	areaSetting		{ get; private set; }
		public int pos_x							{ get; private set; }
		public int pos_z							{ get; private set; }
		public int size_x							{ get { return areaSetting.size_x; } }
		public int size_y							{ get { return areaSetting.size_y; } }
		public int size_z							{ get { return areaSetting.size_z; } }
		/// <summary>
		/// The division is done in float so odd sizes keep the half cell: pos_x 4 and size_x 5 give
		/// 6.5.
		/// </summary>
		public float center_x						{ get { return pos_x + size_x / 2.0f; } }
		public float center_z						{ get { return pos_z + size_z / 2.0f; } }
		public int max_size							{ get { return areaSetting.max_size; } }
		public int rotate							{ get; private set; }

		public int stage_id							{ get { return areaSetting.stage_id; } }
		public int area_wall_id						{ get { return areaSetting.area_wall_id; } }
		public int area_floor_id					{ get { return areaSetting.area_floor_id; } }
		public int door_id							{ get { return areaSetting.door_id; } }
		public List<FieldObject> objectStage		{ get { return areaSetting.objectStage; } }
		public List<FieldObject> objectLand			{ get { return areaSetting.objectLand; } }
		public List<FieldObject> objectFloor		{ get { return areaSetting.objectFloor; } }
		public List<FieldObject> objectWall			{ get { return areaSetting.objectWall; } }
		public List<WaitSeat> waitSeat				{ get { return areaSetting.waitSeat; } }
		public List<SitSeat> sitSeat				{ get { return areaSetting.sitSeat; } }
		public byte[,] statusMapLand				{ get { return areaSetting.statusMapLand; } }
		public bool[,] statusMapFloor				{ get { return areaSetting.statusMapFloor; } }
		public bool[] statusMapWallLeft				{ get { return areaSetting.statusMapWallLeft; } }
		public bool[] statusMapWallRight			{ get { return areaSetting.statusMapWallRight; } }
		/// <summary>
		/// Parent of the wall and floor colliders that CreateCollider builds.
		/// </summary>
		public Transform	tempInteriorLayer		{ get; private set; }

		public GameObject areaFloorObj				{ get { return areaFloorObj_; } }

		/// <summary>
		/// The entrance cell index along its wall. The other axis is always -1: LEFT sets enterZ to
		/// -1, RIGHT sets enterX to -1, and NONE sets both to -1.
		/// </summary>
		public EnterSide enterSide					{ get; private set; }
		public int enterX							{ get; private set; }
		public int enterZ							{ get; private set; }

		/// <summary>
		/// Every collider object made by CreateCollider is added here so ReleaseCollider can
		/// destroy them as a group.
		/// </summary>
		private List<GameObject> colliders_ = new List<GameObject>();
		private readonly string WALL_COLLIDER_LEFT_NAME = "WallColliderLeft";
		private readonly string WALL_COLLIDER__RIGHT_NAME = "WallColliderRight";
		private readonly string FLOOR_COLLIDER_NAME = "FloorCollider";
		/// <summary>
		/// False before the root exists and after ReleaseArea has cleared it.
		/// </summary>
		public bool isActive						{ get { return (null != areaObj_ && areaObj_.activeInHierarchy); } }
		public Transform	clientLayer				{ get; private set; }
		public Transform	staffLayer				{ get; private set; }
		public Transform	dancerLayer				{ get; private set; }
		public Transform	playerLayer				{ get; private set; }
		public Transform	foodLayer				{ get; private set; }
		public Transform	effectLayer				{ get; private set; }
		public bool isCharaActive					{ get { return (null != charaLayerObj_ && charaLayerObj_.activeInHierarchy); } }

		/// <summary>
		/// VRPosition starts as the zero vector.
		/// </summary>
		private void Awake()
		{
			VRPosition = new Vector3();
		}

		// Update is called once per frame
		void Update () {

			// Polled every frame: once more than two seconds have passed since OpenDoor, the door
			// is closed.
			if (doorOpen_) {
				if (doorOpenTime_ + 2.0f < Time.time) {
					CloseDoor();
				}
			}
		}

		/// <summary>
		/// Uses the mode stored in the setting itself.
		/// </summary>
		public static AreaObject Create(Transform parent, AreaSetting setting)
		{
			return AreaObject.Create(parent, setting, setting.areaMode);
		}

		public static AreaObject Create(Transform parent, AreaSetting setting, AreaSetting.AreaMode areaMode)
		{
			// Parenting with worldPositionStays false leaves the new object at the parent's local
			// origin.
			GameObject areaBaseObj = new GameObject();
			areaBaseObj.transform.SetParent(parent, false);

			AreaObject areaObj = areaBaseObj.AddComponent<AreaObject>();
			areaObj.areaSetting = setting;
			areaObj.areaMode_ = areaMode;
			// areaObj_ is still null here, so Position and Rotate only store the values;
			// CreateAreaObject then writes them into the transform.
			areaObj.Position(0, 0).Rotate(0);
			areaObj.CreateAreaObject();

			return areaObj;
		}

		/// <summary>
		/// Each resize changes the setting first, then re-stretches walls and floor. UpdateAreaSize
		/// does nothing until both the wall and floor models have been loaded.
		/// </summary>
		public AreaObject Resize(int size_x, int size_z )
		{
			areaSetting.Resize(size_x, size_z);

			UpdateAreaSize();

			return this;
		}

		public AreaObject ResizeX( int size_x )
		{
			areaSetting.ResizeX(size_x);

			UpdateAreaSize();

			return this;
		}

		public AreaObject ResizeY( int size_y )
		{
			areaSetting.ResizeY(size_y);

			UpdateAreaSize();

			return this;
		}

		public AreaObject ResizeZ( int size_z )
		{
			areaSetting.ResizeZ(size_z);

			UpdateAreaSize();

			return this;
		}

		/// <summary>
		/// Grid origin of the area in its parent's space; the transform is updated only once the
		/// root exists.
		/// </summary>
		public AreaObject Position( int _pos_x, int _pos_z)
		{
			pos_x = _pos_x;
			pos_z = _pos_z;

			UpdatePosition();

			return this;
		}

		public AreaObject PositionX( int _pos_x)
		{
			pos_x = _pos_x;

			UpdatePosition();

			return this;
		}

		public AreaObject PositionZ( int _pos_z)
		{
			pos_z = _pos_z;

			UpdatePosition();

			return this;
		}

		private void UpdatePosition()
		{
			if (null != areaObj_) {
				areaObj_.transform.localPosition = new Vector3(
					(float)pos_x,
					0.0f,
					(float)pos_z
				);
			}
		}

		/// <summary>
		/// areaObj_ must exist, which holds between Create and ReleaseArea.
		/// </summary>
		public Vector3 LocalPosition()
		{
			return areaObj_.transform.localPosition;
		}

		/// <summary>
		/// Here rotate is applied directly as degrees about y, unlike FieldObject.rotate, which
		/// counts quarter turns and is multiplied by 90.
		/// </summary>
		public AreaObject Rotate( int _rotate)
		{
			rotate = _rotate;
			UpdateRotate();

			return this;
		}

		private void UpdateRotate()
		{
			if (null != areaObj_) {
				areaObj_.transform.localEulerAngles = new Vector3(0.0f, (float)rotate, 0.0f );
			}
		}

		/// <summary>
		/// Uses the component's own GameObject as the area root. ReleaseArea runs first so any
		/// earlier state is cleared. Every layer object created below gets an identity local
		/// transform.
		/// </summary>
		private void CreateAreaObject()
		{
			ReleaseArea();

			areaObj_ = this.gameObject;
			areaObj_.name = "Area";
			areaObj_.transform.SetParent(this.transform);
			areaObj_.transform.localPosition = new Vector3(pos_x, 0.0f, pos_z);
			areaObj_.transform.localEulerAngles = new Vector3(0.0f, rotate, 0.0f);
			areaObj_.transform.localScale = new Vector3(1.0f,1.0f,1.0f);

			// Interior models built by _SetInterior and LoadInterior are parented here.
			GameObject interiorLayerObj = new GameObject(); 
			interiorLayerObj.name = "Interior";
			interiorLayerObj.transform.SetParent(areaObj_.transform);
			interiorLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			interiorLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			interiorLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			interiorLayer_ = interiorLayerObj.transform; 

			// The temporary interior layer; CreateCollider returns early while it is null.
			GameObject temp_interior_layer_object = new GameObject(); 
			temp_interior_layer_object.name = "TempInterior";
			temp_interior_layer_object.transform.SetParent(areaObj_.transform);
			temp_interior_layer_object.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			temp_interior_layer_object.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			temp_interior_layer_object.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			tempInteriorLayer = temp_interior_layer_object.transform; 

			// The character group; the client, staff, dancer, player, food and effect layers below
			// are its children, so SetActiveChara hides all of them at once.
			charaLayerObj_	= new GameObject(); 
			charaLayerObj_.name = "Chara";
			charaLayerObj_.transform.SetParent(areaObj_.transform);
			charaLayerObj_.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			charaLayerObj_.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			charaLayerObj_.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			GameObject clientLayerObj = new GameObject(); 
			clientLayerObj.name = "Client";
			clientLayerObj.transform.SetParent(charaLayerObj_.transform);
			clientLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			clientLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			clientLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			clientLayer = clientLayerObj.transform; 

			GameObject staffLayerObj = new GameObject(); 
			staffLayerObj.name = "Staff";
			staffLayerObj.transform.SetParent(charaLayerObj_.transform);
			staffLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			staffLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			staffLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			staffLayer = staffLayerObj.transform; 

			GameObject dancerLayerObj = new GameObject(); 
			dancerLayerObj.name = "Dancer";
			dancerLayerObj.transform.SetParent(charaLayerObj_.transform);
			dancerLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			dancerLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			dancerLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			dancerLayer = dancerLayerObj.transform; 

			GameObject playerLayerObj = new GameObject(); 
			playerLayerObj.name = "Player";
			playerLayerObj.transform.SetParent(charaLayerObj_.transform);
			playerLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			playerLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			playerLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			playerLayer = playerLayerObj.transform; 

			GameObject foodLayerObj = new GameObject(); 
			foodLayerObj.name = "Food";
			foodLayerObj.transform.SetParent(charaLayerObj_.transform);
			foodLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			foodLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			foodLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			foodLayer = foodLayerObj.transform; 

			GameObject effectLayerObj = new GameObject(); 
			effectLayerObj.name = "Effect";
			effectLayerObj.transform.SetParent(charaLayerObj_.transform);
			effectLayerObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			effectLayerObj.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
			effectLayerObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			effectLayer = effectLayerObj.transform; 
		}

		/// <summary>
		/// A coroutine. ResetAreaObject(false) first destroys only the wall, floor and door
		/// instances whose id changed. Each changed slot is then taken from the material cache or
		/// loaded, and then instantiated. The stage is not handled here.
		/// </summary>
		public IEnumerator LoadAreaWallFloorObject()
		{
			ResetAreaObject(false);

			MasterData masterData = MasterData.Get();
			MaterialData materialData = MaterialData.Get();

			int area_wall_id = areaSetting.area_wall_id;
			int area_floor_id = areaSetting.area_floor_id;
			int door_id = areaSetting.door_id;

			// Kitchens have no entrance, so all entrance walls and the door stay unplaced.
			if (areaMode_ == AreaSetting.AreaMode.KITCHEN) {
				enterX = -1;
				enterZ = -1;
				enterSide = EnterSide.NONE;
			} else {
				// Example: enter x 3, z -2 gives LEFT with enterX 3 and enterZ -1. Enter x -2, z 5
				// gives RIGHT with enterX -1 and enterZ 5. When both are non-negative the result
				// is NONE.
				MPosition.One mPosEnter = masterData.mPosition.Get("enter");
				enterX = (int)mPosEnter.x;
				enterZ = (int)mPosEnter.z;
				if (enterZ < 0) {
					enterZ = -1;
					enterSide = EnterSide.LEFT;
				} else if (enterX < 0) {
					enterX = -1;
					enterSide = EnterSide.RIGHT;
				} else {
					enterX = -1;
					enterZ = -1;
					enterSide = EnterSide.NONE;
				}
			}

			// The load id is recorded even when no model could be obtained, so a later call does
			// not try the same id again.
			if (area_wall_id != load_area_wall_id_) {
				MInterior.One mInterior = masterData.mInterior.Get(area_wall_id);
				int data_id = mInterior.model_id;
				GameObject baseObj = materialData.GetInterior(data_id);
				if (null == baseObj) {
					// StartCoroutine waits for the cache load to finish before the lookup is
					// retried.
					yield return StartCoroutine( materialData.LoadInterior(data_id));
					baseObj = materialData.GetInterior(data_id);
				}
				load_area_wall_id_ = area_wall_id;
				if (null != baseObj) {
					areaWallObj_ = Util.InstantiateGameObject(baseObj);
					areaWallObj_.name = "AreaWall";
					areaWallObj_.transform.SetParent(areaObj_.transform);
					// The wall model sits half a unit above the area origin.
					areaWallObj_.transform.localPosition = new Vector3(0.0f, 0.5f, 0.0f);
					areaWallObj_.transform.localEulerAngles = new Vector3(0.0f,0.0f,0.0f);
					areaWallObj_.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

					// UpdateAreaSize needs both of these children; Find returns null if the model
					// lacks them.
					areaLeftWallTf_ = areaWallObj_.transform.Find("Left");
					areaRightWallTf_ = areaWallObj_.transform.Find("Right");
				}
			}
			if (area_floor_id != load_area_floor_id_) {
				MInterior.One mInterior = masterData.mInterior.Get(area_floor_id);
				int data_id = mInterior.model_id;
				GameObject baseObj = materialData.GetInterior(data_id);
				if (null == baseObj) {
					yield return StartCoroutine( materialData.LoadInterior(data_id));
					baseObj = materialData.GetInterior(data_id);
				}
				load_area_floor_id_ = area_floor_id;
				if (null != baseObj) {
					areaFloorObj_ = Util.InstantiateGameObject(baseObj);
					areaFloorObj_.name = "AreaFloor";
					// The floor's position and scale are set later by UpdateAreaSize.
					areaFloorObj_.transform.SetParent(areaObj_.transform);
				}
			}

			// This must come after the entrance fields are set and both models are loaded, because
			// it ends with UpdateAreaSize, which needs the wall and the floor.
			UpdateAreaWallBase();

			// The door model must have an "Obj" child with an Animator; the door methods do
			// nothing while doorAnim_ is null.
			if (door_id != load_door_id_) {
				MInterior.One mInterior = masterData.mInterior.Get(door_id);
				int data_id = mInterior.model_id;
				GameObject baseObj = materialData.GetInterior(data_id);
				if (null == baseObj) {
					yield return StartCoroutine( materialData.LoadInterior(data_id));
					baseObj = materialData.GetInterior(data_id);
				}
				load_door_id_ = door_id;
				if (null != baseObj) {
					doorObj_ = Util.InstantiateGameObject(baseObj);
					doorObj_.name = "Door";
					doorObj_.transform.SetParent(areaObj_.transform);
					doorAnim_ = doorObj_.transform.Find("Obj").GetComponent<Animator>();

					// On LEFT the door sits on the x axis at the centre of cell enterX, turned 270
					// degrees. On RIGHT it sits on the z axis at the centre of cell enterZ, with
					// no turn. With NONE no position or rotation is set.
					if (enterSide == EnterSide.LEFT) {
						doorObj_.transform.localPosition = new Vector3((float)enterX + 0.5f, ConstData.HEIGHT_FLOOR, 0.0f);
						doorObj_.transform.localEulerAngles = new Vector3(0.0f, 270.0f,0.0f);
					} else if (enterSide == EnterSide.RIGHT) {
						doorObj_.transform.localPosition = new Vector3(0.0f, ConstData.HEIGHT_FLOOR, (float)enterZ + 0.5f);
						doorObj_.transform.localEulerAngles = new Vector3(0.0f, 0.0f,0.0f);
					}
				}
			}
		}

		/// <summary>
		/// Sizes the wall section between the stage and the entrance on the entrance side, moves
		/// the entrance piece to the entrance cell, and hides the pieces of the other side. It then
		/// re-stretches everything through UpdateAreaSize.
		/// </summary>
		public void UpdateAreaWallBase()
		{
			if (null == areaWallObj_) {
				return;
			}

			// Without a stage, or without its master row, the stage wall width is 0.
			int stageWallX = 0;
			int stageWallZ = 0;
			if (0 < stage_id) {
				MInterior.One mInterior = MasterData.Get().mInterior.Get(stage_id);
				if (null != mInterior) {
					stageWallX = mInterior.stage_wall_x;
					stageWallZ = mInterior.stage_wall_z;
				}
			}

			// The wall model must contain all four of these children; a missing one leaves a null
			// that the SetActive calls below would dereference.
			Transform leftBaseTf = areaWallObj_.transform.Find("LeftBase");
			Transform rightBaseTf = areaWallObj_.transform.Find("RightBase");
			Transform leftEnterTf = areaWallObj_.transform.Find("LeftEnter");
			Transform rightEnterTf = areaWallObj_.transform.Find("RightEnter");

			// One wall-height unit is three size_y steps: size_y 3 gives 1.0 and size_y 6 gives
			// 2.0.
			float wallHeight = areaSetting.size_y / 3.0f;

			if (enterSide == EnterSide.LEFT) {

				rightBaseTf.gameObject.SetActive(false);
				rightEnterTf.gameObject.SetActive(false);

				//ベース
				int wall_x = enterX - stageWallX;
				if (0 < wall_x) {
					leftBaseTf.localPosition = new Vector3(stageWallX + wall_x * 0.5f, 0.0f,0.0f );
					leftBaseTf.localScale = new Vector3(wall_x, wallHeight, 1.0f);

					foreach (Transform childTF in leftBaseTf) {
						Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
						foreach (Material childMaterial in childMaterials) {
							// Materials whose name starts with "Side" keep their tiling; the
							// others tile along x by the wall length in cells. Reading
							// renderer.materials gives this renderer its own material instances,
							// so other objects are not affected.
							if (!childMaterial.name.StartsWith("Side")) {
								childMaterial.mainTextureScale = new Vector2(wall_x, childMaterial.mainTextureScale.y);
							}
						}
					}
				} else {
					leftBaseTf.gameObject.SetActive(false);
				}

				//左の入口
				leftEnterTf.localPosition = new Vector3((float)enterX + 0.5f, 0.0f,0.0f);
				
			} else if (enterSide == EnterSide.RIGHT) {

				leftBaseTf.gameObject.SetActive(false);
				leftEnterTf.gameObject.SetActive(false);

				//ベース
				int wall_z = enterZ - stageWallZ;
				if (0 < wall_z) {
					rightBaseTf.localPosition = new Vector3(0.0f, 0.0f, stageWallZ + wall_z * 0.5f);
					rightBaseTf.localScale = new Vector3(1.0f, wallHeight, wall_z);

					foreach (Transform childTF in rightBaseTf) {
						Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
						foreach (Material childMaterial in childMaterials) {
							if (!childMaterial.name.StartsWith("Side")) {
								childMaterial.mainTextureScale = new Vector2(wall_z, childMaterial.mainTextureScale.y);
							}
						}
					}
				} else {
					rightBaseTf.gameObject.SetActive(false);
				}

				//右の入口
				rightEnterTf.localPosition = new Vector3(0.0f, 0.0f, (float)enterZ + 0.5f);
				
			} else {

				// Without an entrance every base and entrance piece is hidden.
				rightBaseTf.gameObject.SetActive(false);
				rightEnterTf.gameObject.SetActive(false);

				//ベース
				leftBaseTf.gameObject.SetActive(false);
				
				//左の入口
				leftEnterTf.gameObject.SetActive(false);

			}

			UpdateAreaSize();
		}

		/// <summary>
		/// Stretches the Left and Right walls, the VR back walls and the floor to the current size.
		/// It does nothing until both the wall and floor objects exist. Colliders are rebuilt only
		/// in AreaMode SHOP.
		/// </summary>
		public void UpdateAreaSize()
		{
			if (null == areaWallObj_) {
				return;
			}

			if (null == areaFloorObj_) {
				return;
			}

			int stageWallX = 0;
			int stageWallZ = 0;
			if (0 < stage_id) {
				MInterior.One mInterior = MasterData.Get().mInterior.Get(stage_id);
				if (null != mInterior) {
					stageWallX = mInterior.stage_wall_x;
					stageWallZ = mInterior.stage_wall_z;
				}
			}

			// On LEFT, the stage's x wall width becomes the offset for the right wall's start. On
			// RIGHT, the stage's z wall width becomes the offset for the left wall's start.
			int enterWallX = 0;
			int enterWallZ = 0;
			if (enterSide == EnterSide.LEFT) {
				enterWallZ = stageWallX;
			} else if (enterSide == EnterSide.RIGHT) {
				enterWallX = stageWallZ;
			}

			int size_x = areaSetting.size_x;
			int size_y = areaSetting.size_y;
			int size_z = areaSetting.size_z;

			if (null != areaWallObj_) {

				float wallHeight = size_y / 3.0f;
				// Keeps the bottom edge in place as the height grows: height 1 gives offset 0, and
				// height 2 gives offset 0.5.
				float wallHeightOffset = ( wallHeight - 1.0f) * 0.5f;

				//左の壁
				int leftWallX = size_x - enterWallX - (enterX + 1);

				areaLeftWallTf_.localPosition = new Vector3(
					(float)(enterWallX + (enterX + 1) + leftWallX * 0.5f),
					wallHeightOffset,
					0.0f
				);
				areaLeftWallTf_.localScale = new Vector3((float)leftWallX, wallHeight, 1.0f);

				foreach (Transform childTF in areaLeftWallTf_) {
					Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
					foreach (Material childMaterial in childMaterials) {
						if (!childMaterial.name.StartsWith("Side")) {
							childMaterial.mainTextureScale = new Vector2(leftWallX, childMaterial.mainTextureScale.y);
						}
					}
				}

				//右の壁
				int rightWallZ = size_z - enterWallZ - (enterZ + 1);

				areaRightWallTf_.localPosition = new Vector3(
					0.0f,
					wallHeightOffset,
					(float)(enterWallZ + (enterZ + 1) + rightWallZ * 0.5f)
				);
				areaRightWallTf_.localScale = new Vector3(1.0f, wallHeight, (float)rightWallZ );

				foreach (Transform childTF in areaRightWallTf_) {
					Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
					foreach (Material childMaterial in childMaterials) {
						if (!childMaterial.name.StartsWith("Side")) {
							childMaterial.mainTextureScale = new Vector2(rightWallZ, childMaterial.mainTextureScale.y);
						}
					}
				}

				// Both back walls must exist in the wall model. They are shown only in VR, placed
				// along the far edges at z = size_z and x = size_x and spanning the full area.
				GameObject leftBack = areaWallObj_.transform.Find("LeftBack").gameObject;
				GameObject rightBack = areaWallObj_.transform.Find("RightBack").gameObject;
				if (areaMode_ == AreaSetting.AreaMode.VR) {
					leftBack.SetActive(true);
					rightBack.SetActive(true);

					Transform leftTF = leftBack.transform;

					leftTF.localPosition = new Vector3(
						(float)(size_x * 0.5f),
						wallHeightOffset,
						(float)(size_z)
					);
					leftTF.localScale = new Vector3((float)size_x, wallHeight, 1.0f);

					foreach (Transform childTF in leftTF) {
						Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
						foreach (Material childMaterial in childMaterials) {
							if (!childMaterial.name.StartsWith("Side")) {
								childMaterial.mainTextureScale = new Vector2(size_x, childMaterial.mainTextureScale.y);
							}
						}
					}

					Transform rightTF = rightBack.transform;

					rightTF.localPosition = new Vector3(
						(float)(size_x),
						wallHeightOffset,
						(float)(size_z * 0.5f)
					);
					rightTF.localScale = new Vector3(1.0f, wallHeight, (float)size_z );

					foreach (Transform childTF in rightTF) {
						Material[] childMaterials = childTF.GetComponent<MeshRenderer>().materials;
						foreach (Material childMaterial in childMaterials) {
							if (!childMaterial.name.StartsWith("Side")) {
								childMaterial.mainTextureScale = new Vector2(size_z, childMaterial.mainTextureScale.y);
							}
						}
					}
				} else {
					leftBack.SetActive(false);
					rightBack.SetActive(false);
				}
			}

			if (null != areaFloorObj_) {
				// The floor is centred on the area and scaled to size_x by size_z. Its "Tile"
				// child's textures tile once per cell in each direction, again except "Side"
				// materials.
				areaFloorObj_.transform.localPosition = new Vector3((float)size_x * 0.5f, 0.0f, (float)size_z * 0.5f);
				areaFloorObj_.transform.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
				areaFloorObj_.transform.localScale = new Vector3((float)size_x, 1.0f, (float)size_z);

				Material[] materials = areaFloorObj_.transform.Find("Tile").GetComponent<MeshRenderer>().materials;
				foreach (Material material in materials) {
					if (!material.name.StartsWith("Side")) {
						material.mainTextureScale = new Vector2((float)size_x, (float)size_z);
					}
				}
			}

			// Colliders are built only in AreaMode SHOP. The KITCHEN branch in CreateCollider is
			// only reached through direct calls.
			if (AreaSetting.AreaMode.SHOP == areaMode_) {
				CreateCollider();
			}
		}
		
		//エリアを解放
		public static void ReleaseArea(ref AreaObject areaObject)
		{
			if (null == areaObject) {
				return;
			}
			areaObject.ReleaseArea();
			areaObject = null;
		}

		//エリアを解放
		public void ReleaseArea()
		{
			// The order of release: the setting's placed objects first, then every loaded slot
			// (isAll), then the colliders, and last the root. Because the root is this component's
			// own GameObject, the component goes with it.
			areaSetting.DeleteObject();

			ResetAreaObject(true);

			ReleaseCollider();

			Util.DestroyGameObject(areaObj_);
			areaObj_ = null;
		}

		//エリアのオブジェクトをリセット
		public void ResetAreaObject(bool isAll = true)
		{
			MasterData masterData = MasterData.Get();
			MaterialData materialData = MaterialData.Get();

			if (isAll || stage_id != load_stage_id_) {
				if (0 < load_stage_id_) {
					MInterior.One mInterior = masterData.mInterior.Get(load_stage_id_);
					int data_id = mInterior.model_id;
					materialData.ReleaseInterior(data_id, 1);
					load_stage_id_ = 0;
				}
				Util.DestroyGameObject(stageObj_);
				stageObj_ = null;
			}
			if (isAll || areaSetting.area_wall_id != load_area_wall_id_) {
				if (0 < load_area_wall_id_) {
					MInterior.One mInterior = masterData.mInterior.Get(load_area_wall_id_);
					int data_id = mInterior.model_id;
					materialData.ReleaseInterior(data_id, 1);
					load_area_wall_id_ = 0;
				}
				Util.DestroyGameObject(areaWallObj_);
				areaWallObj_ = null;
				areaLeftWallTf_ = null;
				areaRightWallTf_ = null;
			}
			if (isAll || areaSetting.area_floor_id != load_area_floor_id_) {
				if (0 < load_area_floor_id_) {
					MInterior.One mInterior = masterData.mInterior.Get(load_area_floor_id_);
					int data_id = mInterior.model_id;
					materialData.ReleaseInterior(data_id, 1);
					load_area_floor_id_ = 0;
				}
				Util.DestroyGameObject(areaFloorObj_);
				areaFloorObj_ = null;
			}
			if (isAll || areaSetting.door_id != load_door_id_) {
				if (0 < load_door_id_) {
					MInterior.One mInterior = masterData.mInterior.Get(load_door_id_);
					int data_id = mInterior.model_id;
					materialData.ReleaseInterior(data_id, 1);
					load_door_id_ = 0;
				}
				Util.DestroyGameObject(doorObj_);
				doorObj_ = null;
				doorAnim_ = null;
			}
		}

		/// <summary>
		/// Without a door animator nothing plays and the auto-close timer is not armed.
		/// </summary>
		public void OpenDoor()
		{
			if (null != doorAnim_) {
				doorAnim_.Play("Open");
				doorOpen_ = true;
				doorOpenTime_ = Time.time;
			}
		}
		/// <summary>
		/// The flag is cleared even without an animator, which stops Update from calling this
		/// again.
		/// </summary>
		public void CloseDoor()
		{
			doorOpen_ = false;
			if (null != doorAnim_) {
				doorAnim_.Play("Close");
			}
		}

		public void ResetDoor()
		{
			if (null != doorAnim_) {
				doorAnim_.Play("Default");
			}
		}

		/// <summary>
		/// Captures the current layer-0 state so DoorResume can replay it from the same normalized
		/// time. Before any suspend, the stored hash and time are both 0.
		/// </summary>
		public void DoorSuspend()
		{
			if (null != doorAnim_) {
				AnimatorStateInfo state = doorAnim_.GetCurrentAnimatorStateInfo(0);
				doorSuspendAnimNameHash_ = state.nameHash;
				doorSuspendAnimTime_ = state.normalizedTime;
			}
		}
		public void DoorResume()
		{
			if (null != doorAnim_) {
				doorAnim_.Play(doorSuspendAnimNameHash_, 0, doorSuspendAnimTime_);
			}
		}
		
		/// <summary>
		/// Both SetActive methods need the area to be built; they dereference the objects without
		/// checks.
		/// </summary>
		public void SetActive( bool _isActive)
		{
			areaObj_.SetActive(_isActive);
		}

		public void SetActiveChara( bool _isActive)
		{
			charaLayerObj_.SetActive(_isActive);
        }

		// ============================================
		// ステージ
		// ============================================

		public void SetStageInterior()
		{
			// Synchronous variant: it removes every stage object at once and registers the new
			// stage at the master "stage" position, without instantiating a model. LoadInterior
			// has to build it later.
			if (stage_id != load_stage_id_) {
				RemoveStageObject();
				UpdateAreaWallBase();
				MPosition.One mPosStage = MasterData.Get().mPosition.Get("stage");
				SetInterior(stage_id, (int)mPosStage.x, (int)mPosStage.z, (int)mPosStage.rotate);
				load_stage_id_ = stage_id;
			}
		}

		public IEnumerator SetStageInteriorLoad()
		{
			if (stage_id != load_stage_id_) {
				// The old stage objects are collected before SetInterior adds the new one, so the
				// new entry is not removed. The old models stay visible until the new one is
				// loaded.
				List<FieldObject> removeList = new List<FieldObject>();
				foreach (FieldObject obj in objectStage) {
					if (0 < obj.stage_id) {
						removeList.Add(obj);
					}
				}

				MPosition.One mPosStage = MasterData.Get().mPosition.Get("stage");
				SetInterior(stage_id, (int)mPosStage.x, (int)mPosStage.z, (int)mPosStage.rotate);
				load_stage_id_ = stage_id;

				// LoadInterior builds every registered object that has no model, the new stage
				// included.
				yield return StartCoroutine( LoadInterior() );

				UpdateAreaWallBase();

				foreach (FieldObject obj in removeList) {
					obj.Release();
					objectStage.Remove(obj);
				}
			}
		}

		/// <summary>
		/// Releases each stage object, then empties the list.
		/// </summary>
		public void RemoveStageObject()
		{
			foreach (FieldObject obj in objectStage) {
				obj.Release();
			}
			objectStage.Clear();
		}

		/// <summary>
		/// Releases only the land objects flagged isVRPos, then removes those same entries with the
		/// same test.
		/// </summary>
		public void RemoveVRObject()
		{

			foreach (FieldObject obj in objectLand) {
				if (obj.isVRPos) {
					obj.Release();
				}
			}
			objectLand.RemoveAll(s => s.isVRPos );
		}

		/// <summary>
		/// Converts area-grid coordinates in parent space to area-local coordinates by subtracting
		/// the origin; y is untouched. Example: with pos_x 4, x 6 becomes 2. GlobalPosition below
		/// is the inverse.
		/// </summary>
		public void LocalPosition(ref Vector3 pos )
		{
			pos.x -= pos_x;
			pos.z -= pos_z;
		}

		public void LocalPosition(ref int x, ref int z)
		{
			x = x - pos_x;
			z = z - pos_z;
		}

		public void GlobalPosition(ref Vector3 pos)
		{
			pos.x += pos_x;
			pos.z += pos_z;
		}
		public void GlobalPosition(ref int x, ref int z)
		{
			x = x + pos_x;
			z = z + pos_z;
		}

		public Vector3 Rounding(Vector3 pos, int size_x, int size_z)
		{
			return Rounding( pos.x, pos.z, size_x, size_z );
		}

		/// <summary>
		/// Floors the position to a cell, makes it area-local, bounds it with Util.Rounding between
		/// 0 and the area size minus the given size minus 1, then converts it back. Example: area
		/// size_x 10 and size_x 2 give an upper bound of 7. The size_x and size_z parameters hide
		/// the properties of the same name inside this method.
		/// </summary>
		public Vector3 Rounding( float pos_x, float pos_z, int size_x, int size_z )
		{
			int x = Util.Floor( pos_x );
			int z = Util.Floor( pos_z );

			LocalPosition(ref x, ref z);

			x = Util.Rounding( x, 0, areaSetting.size_x - size_x - 1 );
			z = Util.Rounding( z, 0, areaSetting.size_z - size_z - 1 );

			GlobalPosition( ref x, ref z );

			return new Vector3( (float)x, 0, (float)z );
		}

		public Vector3 LocalRounding(Vector3 pos, int _size_x, int _size_z)
		{
			return LocalRounding(pos.x, pos.z, _size_x, _size_z);
		}
		/// <summary>
		/// Same as Rounding, but the input is already area-local, so no origin shift is applied.
		/// </summary>
		public Vector3 LocalRounding(float pos_x, float pos_z, int _size_x, int _size_z)
		{
			int x = Util.Floor(pos_x);
			int z = Util.Floor(pos_z);
            x = Util.Rounding(x, 0, areaSetting.size_x - _size_x - 1);
			z = Util.Rounding(z, 0, areaSetting.size_z - _size_z - 1);

			return new Vector3((float)x, 0, (float)z);
		}

		// ============================================
		// ステージを探す
		// ============================================
		public void SetStageFever(bool isFever)
		{
			FieldObject fieldObj = SearchStage();
			if (null == fieldObj || null == fieldObj.obj) {
				return;
			}

			Transform stageTf = fieldObj.obj.transform.Find("Obj");
			if (null == stageTf) {
				return;
			}

			Animator anim = stageTf.GetComponent<Animator>();
			if (null == anim) {
				return;
			}

			if (isFever) {
				anim.Play("Fever");
			} else {
				anim.Play("Default");
			}
		}

		/// <summary>
		/// The first stage entry, or null when there is none.
		/// </summary>
		public FieldObject SearchStage( )
		{
			return (0 < objectStage.Count ? objectStage[0] : null);
		}

		public FieldObject SearchKitchen(int kitchen_id)
		{
			return areaSetting.SearchKitchen(kitchen_id);
		}

		/// <summary>
		/// Scans every cell of the kitchen's footprint; the &lt;= bounds cover it exactly because
		/// FieldObject sizes are stored minus one. A cell marked COOK_0 to COOK_270 gives a
		/// direction offset, to which the kitchen's quarter-turn rotate is added modulo 4. The
		/// returned cell is the neighbour in that direction, facing back toward the kitchen.
		/// Neighbours outside the area are skipped. The first match in x-then-z order wins; on
		/// false the ref outputs are unchanged.
		/// </summary>
		public bool SearchCookPosition( int kitchen_id, ref int _pos_x, ref int _pos_z, ref int _rotate )
		{
			FieldObject fieldObj_k = SearchKitchen(kitchen_id);
			if( null == fieldObj_k ) {
				return false;
			}
			int end_x = fieldObj_k.pos_x + fieldObj_k.size_x;
			int end_z = fieldObj_k.pos_z + fieldObj_k.size_z;
			for (int x = fieldObj_k.pos_x; x <= end_x; x++) {
				for (int z = fieldObj_k.pos_z; z <= end_z; z++) {
					// statusMapLand is indexed [z, x].
					byte status = areaSetting.statusMapLand[z,x];
					if (MInteriorFigureType.Type.COOK_0 <= status && status <= MInteriorFigureType.Type.COOK_270) {
						int dir = status - MInteriorFigureType.Type.COOK_0;

						// キッチン台の回転を加味
						dir = (dir + fieldObj_k.rotate) % 4;
						if( dir == 0 ) {
							if( size_z <= z + 1) {
								continue;
							}
							_pos_x = x;
							_pos_z = z + 1;
							_rotate = 2;
							return true;

						} else if (dir == 1) {
							if (size_x <= x + 1) {
								continue;
							}
							_pos_x = x + 1;
							_pos_z = z;
							_rotate = 3;
							return true;

						} else if (dir == 2) {
							if (z - 1 < 0) {
								continue;
							}
							_pos_x = x;
							_pos_z = z - 1;
							_rotate = 0;
							return true;

						} else if (dir == 3) {
							if (x - 1 < 0) {
								continue;
							}
							_pos_x = x - 1;
							_pos_z = z;
							_rotate = 1;
							return true;
						}
					}
				}
			}
			return false;
		}

		public FieldObject SearchInterior(int interior_id)
		{
			return areaSetting.SearchInterior(interior_id);
		}

		// ============================================
		// インテリアの設置
		// ============================================
		public void SetInterior(int interior_id, int x, int z, int rotate )
		{
			_SetInterior(interior_id, x, z, rotate, null);
		}

		public void SetInteriorExistObj(int interior_id, int x, int z, int rotate, GameObject obj)
		{
			_SetInterior(interior_id, x, z, rotate, obj);
		}

		/// <summary>
		/// Registers a placed interior as a FieldObject in the list that matches its master type.
		/// When a model is passed in, it is also positioned and tagged; when obj is null, the entry
		/// waits for LoadInterior.
		/// </summary>
		private void _SetInterior(int interior_id, int x, int z, int rotate, GameObject obj)
		{
			MasterData masterData = MasterData.Get();

			MInterior.One mInterior = masterData.mInterior.Get(interior_id);

			int data_interiorType = mInterior.interior_type;

			FieldObject fieldObj = new FieldObject();
			fieldObj.interior_id = interior_id;
			fieldObj.pos_x = x;
			fieldObj.pos_z = z;
			int size_x = 0;
			int size_z = 0;
			// Footprint source by type: FLOOR uses the floor size, WALL uses wall_size by 1, and
			// everything else uses the figure-type size.
			if (MInterior.Type.FLOOR == data_interiorType) {
				size_x = mInterior.floor_size_x;
				size_z = mInterior.floor_size_z;
			} else if (MInterior.Type.WALL == data_interiorType) {
				size_x = mInterior.wall_size;
				size_z = 1;
			} else {
				MInteriorFigureType.One mInteriorFigureType = masterData.mInteriorFigureType.Get(mInterior.figure_type);
				size_x = mInteriorFigureType.size_x;
				size_z = mInteriorFigureType.size_z;
			}
			// An odd quarter turn swaps the axes, and one is subtracted. Example: a 3 by 2 figure
			// with rotate 1 is stored as size_x 1 and size_z 2.
			fieldObj.size_x = ((rotate % 2 == 0) ? size_x : size_z) - 1;
			fieldObj.size_z = ((rotate % 2 == 0) ? size_z : size_x) - 1;
			fieldObj.rotate = rotate;
			if (null != obj) {
				obj.transform.SetParent(interiorLayer_);
				// The centre is pos + size / 2 + 0.5. Example: pos_x 4 and size_x 1 give 5.0, the
				// shared edge of cells 4 and 5. Walls get the half-cell only along their own axis
				// and stay at height 0; floors use HEIGHT_FLOOR and other objects use
				// HEIGHT_OBJECT.
				float position_x = fieldObj.pos_x + fieldObj.size_x / 2.0f;
				float position_y = 0.0f;
				float position_z = fieldObj.pos_z + fieldObj.size_z / 2.0f;

				if (MInterior.Type.WALL == data_interiorType) {
					if (fieldObj.rotate % 2 == 0) {
						position_x += 0.5f;
					} else {
						position_z += 0.5f;
					}
				} else {
					if (MInterior.Type.FLOOR == data_interiorType) {
						position_y = ConstData.HEIGHT_FLOOR;
					} else {
						position_y = ConstData.HEIGHT_OBJECT;
					}
					position_x += 0.5f;
					position_z += 0.5f;
				}
				obj.transform.localPosition = new Vector3(position_x,
														  position_y,
														  position_z);
				obj.transform.localEulerAngles = new Vector3(0.0f,
															 (float)(fieldObj.rotate * 90),
															 0.0f);

				// Tags the model's "Collider" child: Kitchen with a FieldItem holding kitchen_id,
				// Stage, or Object with a FieldItem pointing back to the model. An existing
				// FieldItem is reused here, whereas LoadInterior always adds a new one.
				if (MInterior.Type.KITCHEN == data_interiorType) {
					Transform colliderTF = obj.transform.Find("Collider");
					if (null != colliderTF) {
						Util.SetTag(colliderTF.gameObject, "Kitchen");
						FieldItem fieldItem = colliderTF.gameObject.GetComponent<FieldItem>();
						if (null == fieldItem) {
							fieldItem = colliderTF.gameObject.AddComponent<FieldItem>();
						}
						fieldItem.itemID = mInterior.kitchen_id;
					}
				} else if (MInterior.Type.STAGE == data_interiorType) {
					Transform colliderTF = obj.transform.Find("Collider");
					if (null != colliderTF) {
						Util.SetTag(colliderTF.gameObject, "Stage");
					}
				} else if (string.Empty != mInterior.action) {
					Transform objectTF = obj.transform.Find("Collider");
					if (null != objectTF) {
						Util.SetTag(objectTF.gameObject, "Object");
						FieldItem objectItem = objectTF.gameObject.GetComponent<FieldItem>();
						if (null == objectItem) {
							objectItem = objectTF.gameObject.AddComponent<FieldItem>();
						}
						objectItem.baseGameObject = obj;
					}
				}

				fieldObj.obj = obj;
			}

			// kitchen_id and stage_id are set whether or not a model was supplied.
			if (MInterior.Type.KITCHEN == data_interiorType) {
				fieldObj.kitchen_id = mInterior.kitchen_id;
			} else if (MInterior.Type.STAGE == data_interiorType) {
				fieldObj.stage_id = interior_id;
			}

			// Area and kitchen wall and floor types are not stored in any list. Anything not
			// STAGE, FLOOR or WALL goes to objectLand, flagged isAction when it has an action.
			if (MInterior.Type.AREA_WALL == data_interiorType ||
				MInterior.Type.AREA_FLOOR == data_interiorType ||
				MInterior.Type.KITCHEN_WALL == data_interiorType ||
				MInterior.Type.KITCHEN_FLOOR == data_interiorType) {
					// 除外
			} else if( MInterior.Type.STAGE == data_interiorType) {
				areaSetting.objectStage.Add(fieldObj);
			} else if (MInterior.Type.FLOOR == data_interiorType) {
				areaSetting.objectFloor.Add(fieldObj);
			} else if (MInterior.Type.WALL == data_interiorType) {
				areaSetting.objectWall.Add(fieldObj);
			} else {
				if( string.Empty != mInterior.action ) {
					fieldObj.isAction = true;
				}
				areaSetting.objectLand.Add(fieldObj);
			}
		}

		public IEnumerator LoadInterior()
		{
			MaterialData materialData = MaterialData.Get();
			MasterData masterData = MasterData.Get();

			// A snapshot in the order stage, floor, wall, land, so the lists can change while the
			// coroutine waits.
			List<FieldObject> fieldObjList = new List<FieldObject>();
			fieldObjList.AddRange(areaSetting.objectStage);
			fieldObjList.AddRange(areaSetting.objectFloor);
			fieldObjList.AddRange(areaSetting.objectWall);
			fieldObjList.AddRange(areaSetting.objectLand);

			foreach (FieldObject fieldObj in fieldObjList) {

				// VR-positioned entries and entries that already have a model are skipped.
				if (fieldObj.isVRPos) {
					continue;
				}

				if (null == fieldObj.obj) {
					int interior_id = fieldObj.interior_id;
					MInterior.One mInterior = masterData.mInterior.Get(interior_id);
					int data_id = mInterior.model_id;
					int dboInteriorType = mInterior.interior_type;
					GameObject baseObj = materialData.GetInterior(data_id);
					if( null == baseObj ) {
						// Yielding the enumerator runs the cache load as a nested coroutine and
						// waits for it.
						yield return materialData.LoadInterior(data_id);
						baseObj = materialData.GetInterior(data_id);
					}
					if (null == baseObj) {
						// If the model is still missing, the loop ends, and every later entry
						// stays without a model.
						break;
					}
					GameObject obj = Util.InstantiateGameObject(baseObj);
					obj.name = mInterior.Name();
					obj.transform.SetParent(interiorLayer_);
					float obj_pos_x = fieldObj.pos_x + fieldObj.size_x / 2.0f;
					float obj_pos_y = 0.0f;
					float obj_pos_z = fieldObj.pos_z + fieldObj.size_z / 2.0f;
					if (MInterior.Type.WALL == dboInteriorType) {
						if (fieldObj.rotate % 2 == 0) {
							obj_pos_x += 0.5f;
						} else {
							obj_pos_z += 0.5f;
						}
					} else {
						if (MInterior.Type.FLOOR == dboInteriorType) {
							obj_pos_y = ConstData.HEIGHT_FLOOR;
						} else {
							obj_pos_y = ConstData.HEIGHT_OBJECT;
						}
						obj_pos_x += 0.5f;
						obj_pos_z += 0.5f;
					}
					obj.transform.localPosition = new Vector3(obj_pos_x, obj_pos_y, obj_pos_z);
					obj.transform.localEulerAngles = new Vector3(0.0f, (float)(fieldObj.rotate * 90), 0.0f);
					// In VR the collider child is disabled, and no tag, FieldItem, kitchen_id or
					// stage_id is set.
					if (areaMode_ == AreaSetting.AreaMode.VR) {
						Transform colliderTF = obj.transform.Find("Collider");
						if (null != colliderTF) {
							colliderTF.gameObject.SetActive(false);
						}
					}else if (MInterior.Type.KITCHEN == dboInteriorType) {
						Transform colliderTF = obj.transform.Find("Collider");
						if (null != colliderTF) {
							Util.SetTag(colliderTF.gameObject, "Kitchen");
							colliderTF.gameObject.AddComponent<FieldItem>().itemID = mInterior.kitchen_id;
						}
						fieldObj.kitchen_id = mInterior.kitchen_id;
					} else if (MInterior.Type.STAGE == dboInteriorType) {
						Transform colliderTF = obj.transform.Find("Collider");
						if (null != colliderTF) {
							Util.SetTag(colliderTF.gameObject, "Stage");
						}
						fieldObj.stage_id = interior_id;
					} else if (string.Empty != mInterior.action) {
						Transform collider = obj.transform.Find("Collider");
						if(null != collider) {
							Util.SetTag(collider.gameObject, "Object");
							collider.gameObject.AddComponent<FieldItem>().baseGameObject = obj;
						}
					}
					fieldObj.obj = obj;
				}
			}
		}

		/// <summary>
		/// Builds one FieldObject's model with the same steps as a single LoadInterior iteration.
		/// It ends without effect when the model cannot be loaded, and it does not check isVRPos or
		/// an existing obj.
		/// </summary>
		private IEnumerator _LoadInteriorOne(FieldObject fieldObj)
		{
			MaterialData materialData = MaterialData.Get();

			int interior_id = fieldObj.interior_id;

			MInterior.One mInterior = MasterData.Get().mInterior.Get(interior_id);
			
			int data_id = mInterior.model_id;
			int dboInteriorType = mInterior.interior_type;
			GameObject baseObj = materialData.GetInterior(data_id);
			if (null == baseObj) {
				yield return materialData.LoadInterior(data_id);
				baseObj = materialData.GetInterior(data_id);
			}
			if (null == baseObj) {
				yield break;
			}
			GameObject obj = Util.InstantiateGameObject(baseObj);
			obj.name = mInterior.Name();
			obj.transform.SetParent(interiorLayer_);
			float obj_pos_x = fieldObj.pos_x + fieldObj.size_x / 2.0f;
			float obj_pos_y = 0.0f;
			float obj_pos_z = fieldObj.pos_z + fieldObj.size_z / 2.0f;
			if (MInterior.Type.WALL == dboInteriorType) {
				if (fieldObj.rotate % 2 == 0) {
					obj_pos_x += 0.5f;
				} else {
					obj_pos_z += 0.5f;
				}
			} else {
				if (MInterior.Type.FLOOR == dboInteriorType) {
					obj_pos_y = ConstData.HEIGHT_FLOOR;
				} else {
					obj_pos_y = ConstData.HEIGHT_OBJECT;
				}
				obj_pos_x += 0.5f;
				obj_pos_z += 0.5f;
			}
			obj.transform.localPosition = new Vector3(obj_pos_x, obj_pos_y, obj_pos_z);
			obj.transform.localEulerAngles = new Vector3(0.0f, (float)(fieldObj.rotate * 90), 0.0f);
			if (areaMode_ == AreaSetting.AreaMode.VR) {
				Transform colliderTF = obj.transform.Find("Collider");
				if (null != colliderTF) {
					colliderTF.gameObject.SetActive(false);
				}
			}else if (MInterior.Type.KITCHEN == dboInteriorType) {
				Transform colliderTF = obj.transform.Find("Collider");
				if (null != colliderTF) {
					Util.SetTag(colliderTF.gameObject, "Kitchen");
					colliderTF.gameObject.AddComponent<FieldItem>().itemID = mInterior.kitchen_id;
				}
				fieldObj.kitchen_id = mInterior.kitchen_id;
			} else if (MInterior.Type.STAGE == dboInteriorType) {
				Transform colliderTF = obj.transform.Find("Collider");
				if (null != colliderTF) {
					Util.SetTag(colliderTF.gameObject, "Stage");
				}
				fieldObj.stage_id= interior_id;
			} else if (string.Empty != mInterior.action) {
				Transform collider = obj.transform.Find("Collider");
				if (null != collider) {
					Util.SetTag(collider.gameObject, "Object");
					collider.gameObject.AddComponent<FieldItem>().baseGameObject = obj;
				}
			}
			fieldObj.obj = obj;
		}

		/// <summary>
		/// Wall, floor and door come first, then all registered interiors.
		/// </summary>
		public IEnumerator LoadAll()
		{
			yield return LoadAreaWallFloorObject();
			yield return LoadInterior();
		}

		// コリジョンの作成
		public void CreateCollider()
		{
			// Existing colliders are destroyed before new ones are built. Nothing is built while
			// the temporary layer is missing.
			ReleaseCollider();

			if (null == tempInteriorLayer) {
				return;
			}

			MasterData masterData = MasterData.Get();

			int wallColliderLayer =  LayerMask.NameToLayer(ConstData.WallColliderLayerName );

			int offset_x = 0;
			int offset_z = 0;
			// Outside KITCHEN, the first stage_size cells on each axis get no wall colliders.
			if (areaMode_ == AreaSetting.AreaMode.KITCHEN) {
			} else {
				offset_x = masterData.mUtility.stage_size_x;
				offset_z = masterData.mUtility.stage_size_z;
			}

			// One thin box per cell along the z = 0 wall, named with a 1-based index. Example:
			// size_x 8 with offset_x 3 gives WallColliderLeft4 through WallColliderLeft8. Each box
			// is 1 wide, size_y tall and 0.1 thick, and InteriorWall receives the cell and side 0.
			for (int x = offset_x; x < size_x; x++) {
				GameObject colliderObj = new GameObject();
				colliderObj.name = WALL_COLLIDER_LEFT_NAME + (x+1);
				colliderObj.layer = wallColliderLayer;
				colliderObj.transform.SetParent(tempInteriorLayer);
				colliderObj.transform.localPosition = new Vector3((float)x + 0.5f, (float)size_y / 2.0f, 0);
				colliderObj.transform.localEulerAngles = new Vector3(0, 0, 0);
				colliderObj.transform.localScale = new Vector3(1.0f, (float)size_y, 0.1f);
				colliderObj.AddComponent<InteriorWall>().Init( x, 0, 0 );
				colliderObj.AddComponent<BoxCollider>();
				colliders_.Add(colliderObj);
			}

			// The same for the x = 0 wall along z. The 90-degree turn puts the 0.1 thickness along
			// x, and InteriorWall receives side 1.
			for (int z = offset_z; z < size_z; z++) {
				GameObject colliderObj = new GameObject();
				colliderObj.name = WALL_COLLIDER__RIGHT_NAME + (z + 1);
				colliderObj.layer = wallColliderLayer;
				colliderObj.transform.SetParent(tempInteriorLayer);
				colliderObj.transform.localPosition = new Vector3(0, (float)size_y / 2.0f, (float)z + 0.5f);
				colliderObj.transform.localEulerAngles = new Vector3(0, 90.0f, 0);
				colliderObj.transform.localScale = new Vector3(1.0f, (float)size_y, 0.1f);
				colliderObj.AddComponent<InteriorWall>().Init( 0, z, 1 );
				colliderObj.AddComponent<BoxCollider>();
				colliders_.Add(colliderObj);
			}

			// A single box filling the whole area volume, on the floor collider layer.
			GameObject floorObj = new GameObject();
			floorObj.name = FLOOR_COLLIDER_NAME;
			floorObj.layer = LayerMask.NameToLayer(ConstData.FloorColliderLayerName);
			floorObj.transform.SetParent(tempInteriorLayer);
			floorObj.transform.localPosition = new Vector3((float)size_x / 2.0f, (float)size_y / 2.0f, (float)size_z / 2.0f);
			floorObj.transform.localEulerAngles = new Vector3(0, 0, 0);
			floorObj.transform.localScale = new Vector3((float)size_x, (float)size_y, (float)size_z);
			floorObj.AddComponent<BoxCollider>();
			colliders_.Add(floorObj);
		}

		public void ReleaseCollider()
		{
			Util.DestroyGameObjects(colliders_);
		}

		/// <summary>
		/// From here to DeleteObject each method forwards unchanged to areaSetting; none of them
		/// touches the scene objects.
		/// </summary>
		public void UpdateAreaObject()
		{
			areaSetting.UpdateAreaObject();
		}

		public void UpdateLandObject()
		{
			areaSetting.UpdateLandObject();
		}

		public void UpdateLandObjectOne(int interior_id, int x, int z, int rotate)
		{
			areaSetting.UpdateLandObjectOne( interior_id, x, z, rotate );
		}

		public void UpdateFloorObject()
		{
			areaSetting.UpdateFloorObject();
		}

		public void UpdateWallObject()
		{
			areaSetting.UpdateWallObject();
		}

		public void UpdateLandObjectRemoveOne( int interior_id, int x, int z, int rotate )
		{
			areaSetting.UpdateLandObjectRemoveOne( interior_id, x, z, rotate );
		}

		/// <summary>
		/// The four id setters change only the setting. LoadAreaWallFloorObject and the
		/// SetStageInterior methods notice the difference from the load ids and rebuild the changed
		/// slots.
		/// </summary>
		public void SetStageID(int _stage_id)
		{
			areaSetting.SetStageID(_stage_id);
		}

		public void SetAreaWallID(int _area_wall_id)
		{
			areaSetting.SetAreaWallID(_area_wall_id);
		}

		public void SetAreaFloorID(int _area_floor_id)
		{
			areaSetting.SetAreaFloorID(_area_floor_id);
		}
		public void SetDoorID(int _door_id)
		{
			areaSetting.SetDoorID(_door_id);
		}

		public CostMap CreateCostMap(int x, int z)
		{
			return areaSetting.CreateCostMap(x, z);
		}
		public byte GetMapStatus(int x, int z)
		{
			return areaSetting.GetMapStatus(x, z);
		}
		public List<Position> SearchRandomPosition()
		{
			return areaSetting.SearchRandomPosition();
		}

		public Position SearchRandomPositionOne()
		{
			return areaSetting.SearchRandomPositionOne();
		}

		public List<SitSeat> EnableSitSeat()
		{
			return areaSetting.EnableSitSeat();
		}

		public List<SitSeat> EnableEmptySitSeat()
		{
			return areaSetting.EnableEmptySitSeat();
		}

		public SitSeat ExchangeSitSeat(SitSeat oldSeat)
		{
			return areaSetting.ExchangeSitSeat(oldSeat);
		}
		public bool IsEnableLandSet(int x, int z, int sizeX, int sizeZ )
		{
			return areaSetting.IsEnableLandSet( x, z, sizeX, sizeZ );
		}
		public bool IsEnableFloorSet(int x, int z, int sizeX, int sizeZ)
		{
			return areaSetting.IsEnableFloorSet(x, z, sizeX, sizeZ);
		}
		public bool IsEnableWallSet(int x, int z, int sizeX, int sizeZ, int rotate)
		{
			return areaSetting.IsEnableWallSet( x, z, sizeX, sizeZ, rotate );
		}

		public int TouchObjectIndex( Vector3 pos, List<FieldObject> list )
		{
			return areaSetting.TouchObjectIndex( pos, list );
		}

		public bool IsChangeStage()
		{
			return areaSetting.IsChangeStage();
		}

		public bool IsChangeAreaWall()
		{
			return areaSetting.IsChangeAreaWall();
		}

		public bool IsChangeAreaFloor()
		{
			return areaSetting.IsChangeAreaFloor();
		}

		public bool IsChangeDoor()
		{
			return areaSetting.IsChangeDoor();
		}

		/// <summary>
		/// The backup calls act on the setting's data only; instantiated models are not rebuilt
		/// here.
		/// </summary>
		public void CreateBackup()
		{
			areaSetting.CreateBackup();
		}

		public void ReturnBackup()
		{
			areaSetting.ReturnBackup();
		}

		public void ReleaseBackup()
		{
			areaSetting.ReleaseBackup();
		}

		public void DeleteObject()
		{
			areaSetting.DeleteObject();
		}

		/// <summary>
		/// Stored for other code; nothing in this class reads it.
		/// </summary>
		public Vector3 VRPosition	{ get; private set; }
		public void SetVRPosition(float x, float y, float z)
		{
			SetVRPosition(new Vector3(x, y, z));
		}

		public void SetVRPosition(Vector3 pos)
		{
			VRPosition = pos;
		}
	}
}
