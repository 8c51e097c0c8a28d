/*
 * Keeps the layout of one interior area and the occupancy data built from it. SetInterior reads an
 * interior's master data and files it into the land, floor, wall or stage list. UpdateAreaObject
 * then rebuilds a land type grid with its seats, wait points and cost map, a floor grid, and two
 * wall arrays, all sized from size_x/size_z at that moment, so sizes must be set before it runs.
 * Grids are indexed [z, x]. CreateBackup snapshots the lists and ids, the IsChange* methods
 * compare against that snapshot, and ReturnBackup restores it and rebuilds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
	/// <summary>
	/// バックアップした内装状態の定義（同じインスタンスとオブジェクトはメモリを消費するため）
	/// </summary>
	public class AreaSetting
	{
		/// <summary>
		/// Reset returns one unit per placed object to this through Unuse(interior_id, 1).
		/// </summary>
		public HaveInterior haveInterior;
		/// <summary>
		/// Set only in UpdateAreaObject, so together with statusMapSizeZ_ it holds the dimensions
		/// the maps were last built with, even after Resize has changed size_x/size_z;
		/// IsEnableResizeX/Z scan up to these bounds.
		/// </summary>
		private int statusMapSizeX_;	// 建物外(壁含み)の２次元マップサイズ
		private int statusMapSizeZ_;
		/// <summary>
		/// True from CreateBackup until ReleaseBackup; while false every IsChange* returns false
		/// and ReturnBackup restores nothing.
		/// </summary>
		private bool backupMode_;
		/// <summary>
		/// Copies made by CreateBackup, with any scene object they hold deactivated; the stage list
		/// has no backup counterpart.
		/// </summary>
		private List<FieldObject> objectLandBackup_;
		private List<FieldObject> objectFloorBackup_;
		private List<FieldObject> objectWallBackup_;
		/// <summary>
		/// Ids captured by CreateBackup and compared by the IsChange* methods.
		/// </summary>
		private int stageBackup_;
		private int areaWallBackup_;
		private int areaFloorBackup_;
		private int doorBackup_;

		//--------------------
		// Properties
		//--------------------
		//! X方向エリアサイズ(壁含まず)
		public int size_x { get; private set; }
		//! Y方向エリアサイズ(壁の高さ)
		public int size_y { get; private set; }
		//! Z方向エリアサイズ(壁含まず)
		public int size_z { get; private set; }

		//! エリアXセンター
		public float center_x { get { return size_x / 2f; } }
		//! エリアZセンター
		public float center_z { get { return size_z / 2f; } }

		//! 外周の床と壁を含めたエリア最大サイズ
		public int max_size { get; private set; }
		//! ステージの種類
		public int stage_id { get; private set; }
		//! 壁紙の種類
		public int area_wall_id { get; private set; }
		//! 床の種類
		public int area_floor_id { get; private set; }
		//! ドアの種類
		public int door_id { get; private set; }

		//! 配置物(地面)管理
		public List<FieldObject> objectLand { get; private set; }
		//! 配置物(床)管理
		public List<FieldObject> objectFloor { get; private set; }
		//! 配置物(壁)管理
		public List<FieldObject> objectWall { get; private set; }
		//! 配置物(ステージ)管理
		public List<FieldObject> objectStage { get; private set; }

		//! 地面のステータスマップ
		public byte[,] statusMapLand { get; private set; }
		//! 床のステータスマップ
		public bool[,] statusMapFloor { get; private set; }
		//! 壁(左)のステータスマップ
		public bool[] statusMapWallLeft { get; private set; }
		//! 壁(右)のステータスマップ
		public bool[] statusMapWallRight { get; private set; }

		//! 入り口から到達できた全ての場所までの距離のマップ（地面より＋１してある）
		public CostMap costMap { get; private set; }

		//! 待機ポイント設定
		public List<WaitSeat> waitSeat { get; private set; }
		//! 座席設定
		public List<SitSeat> sitSeat { get; private set; }
		//! 座席の配置状態
		public bool isChairAligned { get; private set; }
		//! 座席がない
		public bool isChairNoWhere { get; private set; }

		//! エリアの種類
		public AreaMode areaMode { get; private set; }
		/// <summary>
		/// SHOP is the only mode that writes the entrance through cell, the stage outline on the
		/// floor grid and the wall reservations; VR adds a STOP cell at the saved VR position.
		/// </summary>
		public enum AreaMode {
			SHOP,	// ショップ
			DANCE,	// ダンス
			VR,		// VR
			KITCHEN,// キッチン
		}
			
		/// <summary>コンストラクタ</summary>
		public AreaSetting(HaveInterior _haveInterior, AreaMode _areaMode)
		{
			haveInterior = _haveInterior;
			areaMode = _areaMode;

			objectLand = new List<FieldObject>();
			objectFloor = new List<FieldObject>();
			objectWall = new List<FieldObject>();

			objectStage = new List<FieldObject>();

			objectLandBackup_ = new List<FieldObject>();
			objectFloorBackup_ = new List<FieldObject>();
			objectWallBackup_ = new List<FieldObject>();

			backupMode_ = false;

			// Only the height comes from master data here; size_x, size_z and max_size stay 0
			// until the Resize methods run, and the maps stay null until UpdateAreaObject.
			size_y = MasterData.Get().mUtility.area_wall_height;
		}

		/// <summary>初期化</summary>
		public void Reset()
		{
			// Floor, wall and land objects each give one unit back to haveInterior and release
			// their scene object, while objectStage keeps its entries, so the rebuilt land map
			// still holds stage, entrance and VR cells.
			foreach(FieldObject obj in objectFloor){
				haveInterior.Unuse(obj.interior_id, 1);
				obj.Release();
			}
			objectFloor.Clear();

			foreach(FieldObject obj in objectWall){
				haveInterior.Unuse(obj.interior_id, 1);
				obj.Release();
			}
			objectWall.Clear();

			foreach(FieldObject obj in objectLand){
				haveInterior.Unuse(obj.interior_id, 1);
				obj.Release();
			}
			objectLand.Clear();

			UpdateAreaObject();
		}

		/// <summary>サイズ変更</summary>
		public AreaSetting Resize(int _size_x, int _size_z)
		{
			// Only stores the new sizes; the maps keep their old dimensions until
			// UpdateAreaObject, and the IsEnableResize checks are not run here.
			size_x = _size_x;
			size_z = _size_z;
			return this;
		}

		/// <summary>サイズ変更Ｘ</summary>
		public AreaSetting ResizeX(int _size_x)
		{
			size_x = _size_x;
			return this;
		}

		/// <summary>サイズ変更Ｙ</summary>
		public AreaSetting ResizeY(int _size_y)
		{
			size_y = _size_y;
			return this;
		}

		/// <summary>サイズ変更Ｚ</summary>
		public AreaSetting ResizeZ(int _size_z)
		{
			size_z = _size_z;
			return this;
		}

		/// <summary>マップ外周サイズの設定</summary>
		public AreaSetting ResizeMax(int _max_size)
		{
			max_size = _max_size;
			return this;
		}

		/// <summary>X方向に縮小可能かどうかを返す</summary>
		public bool IsEnableResizeX(int _size_x)
		{
			// Zero or negative widths are refused outright.
			if(_size_x <= 0){
				return false;
			}
			// Keeping or growing the width removes no cells, so it is always allowed.
			if(statusMapSizeX_ <= _size_x){
				return true;
			}

			// 縮小する部分にオブジェクトが存在している場合は縮小不可
			for(int idx = _size_x; idx < statusMapSizeX_; ++idx){
				for(int idz = 0; idz < statusMapSizeZ_; ++idz){
					// Any nonzero land type in a dropped column blocks the shrink, as does a set
					// floor cell.
					if(0 != statusMapLand[idz, idx]){
						return false;
					}
					if(statusMapFloor[idz, idx]){
						return false;
					}
				}
			}
			// The left wall array runs along x, so only its entries at or beyond the new width
			// matter; the right wall array is untouched by a change in x.
			for(int idx = _size_x; idx < statusMapSizeX_; ++idx){
				if(statusMapWallLeft[idx]){
					return false;
				}
			}
			return true;
		}

		/// <summary>Z方向に縮小可能かどうかを返す</summary>
		public bool IsEnableResizeZ(int _size_z)
		{
			// Mirrors IsEnableResizeX with rows and the right wall array, which runs along z.
			if(_size_z <= 0){
				return false;
			}
			if(statusMapSizeZ_ <= _size_z){
				return true;
			}

			// 縮小する部分にオブジェクトが存在している場合は縮小不可
			for(int idx = 0; idx < statusMapSizeX_; ++idx){
				for(int idz = _size_z; idz < statusMapSizeZ_; ++idz){
					if(0 != statusMapLand[idz, idx]){
						return false;
					}
					if(statusMapFloor[idz, idx]){
						return false;
					}
				}
			}
			for(int idz = _size_z; idz < statusMapSizeZ_; ++idz){
				if(statusMapWallRight[idz]){
					return false;
				}
			}
			return true;
		}
		
		/// <summary>バックアップから、ステージの変更フラグを返す</summary>
		public bool IsChangeStage()
		{
			// Outside a backup session nothing counts as changed.
			if(!backupMode_){ 
				return false;
			}
			return (stageBackup_ != stage_id);
		}

		/// <summary>バックアップから、壁紙の変更フラグを返す</summary>
		public bool IsChangeAreaWall()
		{
			if(!backupMode_){ 
				return false;
			}
			return (areaWallBackup_ != area_wall_id);
		}

		/// <summary>バックアップから、床の変更フラグを返す</summary>
		public bool IsChangeAreaFloor()
		{
			if(!backupMode_){ 
				return false;
			}
			return (areaFloorBackup_ != area_floor_id);
		}

		/// <summary>バックアップから、扉の変更フラグを返す</summary>
		public bool IsChangeDoor()
		{
			if(!backupMode_){ 
				return false;
			}
			return (doorBackup_ != door_id);
		}

		/// <summary>ステージIDの設定</summary>
		public AreaSetting SetStageID(int _stage_id)
		{
			stage_id = _stage_id;
			return this;
		}

		/// <summary>壁紙IDの設定</summary>
		public AreaSetting SetAreaWallID(int _area_wall_id)
		{
			area_wall_id = _area_wall_id;
			return this;
		}

		/// <summary>床IDの設定</summary>
		public AreaSetting SetAreaFloorID(int _area_floor_id)
		{
			area_floor_id = _area_floor_id;
			return this;
		}

		/// <summary>扉IDの設定</summary>
		public AreaSetting SetDoorID(int _door_id)
		{
			door_id = _door_id;
			return this;
		}

		/// <summary>内装情報の設定</summary>
		public void SetInterior(int interior_id, int x, int z, int rotate)
		{
			// Only adds to a list; the status maps do not change until UpdateAreaObject or
			// UpdateLandObjectOne redraws them.
			MasterData mst = MasterData.Get();

			MInterior.One mst_inte = mst.mInterior.Get(interior_id);
			int type = mst_inte.interior_type;

			FieldObject obj = new FieldObject();
			obj.interior_id = interior_id;
			obj.pos_x = x;
			obj.pos_z = z;

			int _sx = 0;
			int _sz = 0;
			// The footprint source depends on type: floor items use their own floor size, walls
			// use wall_size by one cell, everything else uses its figure type.
			if(MInterior.Type.FLOOR == type){
				_sx = mst_inte.floor_size_x;
				_sz = mst_inte.floor_size_z;
			}else if(MInterior.Type.WALL == type){
				_sx = mst_inte.wall_size;
				_sz = 1;
			}else{
				var figure = mst.mInteriorFigureType.Get(mst_inte.figure_type);
				_sx = figure.size_x;
				_sz = figure.size_z;
			}
			// Odd rotations swap the axes and one is subtracted, so size_x/size_z are inclusive
			// extents; a 3x2 figure at rotate 1 gives size_x 1 and size_z 2, covering
			// pos_x..pos_x+1 and pos_z..pos_z+2, which is the inclusive test TouchObjectIndex
			// uses.
			obj.size_x = (rotate%2 == 0 ? _sx : _sz) - 1;
			obj.size_z = (rotate%2 == 0 ? _sz : _sx) - 1;
			obj.rotate = rotate;

			if(MInterior.Type.KITCHEN == type){
				obj.kitchen_id = mst_inte.kitchen_id;
			}else if(MInterior.Type.STAGE == type){
				// Stage entries carry their interior id as stage_id, and a positive stage_id makes
				// TouchObjectIndex skip them.
				obj.stage_id = interior_id;
			}

			// Area wallpaper and floor types, kitchen ones included, build an object but add it to
			// no list, so it is dropped.
			if(MInterior.Type.AREA_WALL == type || MInterior.Type.AREA_FLOOR == type
			|| MInterior.Type.KITCHEN_WALL == type || MInterior.Type.KITCHEN_FLOOR == type){
				// 壁紙、床はデータベースに保持してやるぅ
			}else if(MInterior.Type.STAGE == type){
				objectStage.Add(obj);
			}else if(MInterior.Type.FLOOR == type){
				objectFloor.Add(obj);
			}else if(MInterior.Type.WALL == type){
				objectWall.Add(obj);
			}else{
				if(string.Empty != mst_inte.action){
					obj.isAction = true;
				}
				objectLand.Add(obj);
			}
		}
			
		/// <summary>
		/// 建物サイズ、ステージ、素材、壁、床、配置物管理、
		/// ステータスマップ、コストマップ、座椅子管理等を初期化する
		/// </summary>
		public void UpdateAreaObject()
		{
			// Recorded before the rebuilds so later IsEnableResize calls scan exactly the
			// dimensions these maps are allocated with.
			statusMapSizeX_ = size_x;
			statusMapSizeZ_ = size_z;

			UpdateLandObject();
			UpdateFloorObject();
			UpdateWallObject();
		}

		//! 地面配置物と座席、待機場所を設定する
		public void UpdateLandObject()
		{
			MasterData mst = MasterData.Get();

			// The map and both seat lists are rebuilt from scratch, so everything here is derived
			// from the object lists.
			statusMapLand = new byte[size_z, size_x];

			waitSeat = new List<WaitSeat>();
			sitSeat = new List<SitSeat>();
			isChairAligned = true;	// 逆向きの座席が１つでもあれば false に変更

			isChairNoWhere = false;	// 使える座席数

			// A negative entrance coordinate places the entrance outside the map on that axis.
			MPosition.One pos = mst.mPosition.Get("enter");
			int _enterX = (int)pos.x;
			int _enterZ = (int)pos.z;

			// エリア移動できるように建物のセット配置データに入り口をセットする
			if((int)areaMode == (int)AreaMode.SHOP){
				if(_enterX < 0){
					SetMapStatus(MInteriorFigureType.Type.THROUGH, 0, _enterZ, 0);
				}else if(_enterZ < 0){
					SetMapStatus(MInteriorFigureType.Type.THROUGH, _enterX, 0, 0);
				}
			}

			// コストマップ計算場所の調整
			if(_enterX < 0){
				_enterX = 0;
			}else if(_enterZ < 0){
				_enterZ = 0;
			}

			// VR外部ボックスの生成位置をセットする
			if(areaMode == AreaMode.VR){
				Vector3 vrPos = UserData.Get().VR_Position.ToVector3D();
				int px = Util.Floor(vrPos.x);
				int pz = Util.Floor(vrPos.z);
				SetMapStatus(MInteriorFigureType.Type.STOP, px, pz, 0);
			}

			// Land objects are drawn before stage objects, so on overlapping cells the stage's
			// type wins.
			foreach(FieldObject mapObj in objectLand){
				UpdateInteriorOne(mapObj.interior_id, mapObj.pos_x, mapObj.pos_z, mapObj.rotate);
			}
			foreach(FieldObject mapObj in objectStage){
				UpdateInteriorOne(mapObj.interior_id, mapObj.pos_x, mapObj.pos_z, mapObj.rotate);
			}

			// 入り口（座標）を軸に移動可能コストマップの生成
			costMap = CreateCostMap(_enterX, _enterZ);

			// 逆方向にセットされている座席にも移動可能にしておく
			SetAllSeat();
		}

		/// <summary>地面配置物の更新</summary>
		public void UpdateLandObjectOne(int interior_id, int pos_x, int pos_z, int rotate)
		{
			// Draws one object onto the existing map and seat lists without reallocating them, so
			// UpdateLandObject must have built them first; SetAllSeat then re-checks every chair
			// not yet paired.
			MasterData mst = MasterData.Get();

			isChairAligned = true;	// 逆向きの座席が１つでもあれば false に変更
			isChairNoWhere = false;	// 使える座席数

			MPosition.One pos = mst.mPosition.Get("enter");
			int _enterX = (int)pos.x;
			int _enterZ = (int)pos.z;

			// エリア移動できるように建物のセット配置データに入り口をセットする
			if((int)areaMode == (int)AreaMode.SHOP){
				if(_enterX < 0){
					if(_enterZ < size_z){
						SetMapStatus(MInteriorFigureType.Type.THROUGH, 0, _enterZ, 0);
					}
				}else if(_enterZ < 0){
					if(_enterX < size_x){
						SetMapStatus(MInteriorFigureType.Type.THROUGH, _enterX, 0, 0);
					}
				}
			}

			if(_enterX < 0){
				_enterX = 0;
			}else if(_enterZ < 0){
				_enterZ = 0;
			}

			// Chairs and wait points in this object are appended to the existing seat lists.
			UpdateInteriorOne(interior_id, pos_x, pos_z, rotate);

			// 入り口（座標）を軸に移動可能コストマップの生成
			costMap = CreateCostMap(_enterX, _enterZ);
			// 逆方向にセットされている座席にも移動可能にしておく
			SetAllSeat();
		}

		/// <summary>１つの配置物からステータスマップを生成する</summary>
		private void UpdateInteriorOne(int interior_id, int pos_x, int pos_z, int rotate)
		{
			// Copies the figure grid type[idz, idx] onto the map according to rotate; any rotate
			// outside 0–3 draws nothing, and cells outside the map are dropped by SetMapStatus.
			MasterData mst = MasterData.Get();
			MInterior.One mst_int = mst.mInterior.Get(interior_id);
			MInteriorFigureType.One mst_fig = mst.mInteriorFigureType.Get(mst_int.figure_type);

			// ステージは常に左奥中心に配置されている
			if(MInterior.Type.STAGE == mst_int.interior_type){
				int ox = pos_x + (mst_fig.size_x-1);
				int oz = pos_z;
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int sp = mst_fig.type[idz, idx];
						if(MInteriorFigureType.Type.THROUGH == sp){
							continue;
						}
						int x = ox - idx;
						int z = oz + idz;
						SetMapStatus(sp, x, z, rotate);
					}
				}
			}
			else if(0 == rotate){
				// Example at rotate 0 with a 3-wide figure at pos_x 5: idx 0 lands on x 7 and idx
				// 2 on x 5, so figure columns run right to left while rows run up z.
				int ox = pos_x + (mst_fig.size_x-1);
				int oz = pos_z;
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox - idx;
						int z = oz + idz;
						SetMapStatus(mst_fig.type[idz, idx], x, z, rotate);
					}
				}
			}
			else if(1 == rotate){
				// Rotate 1 turns figure rows into x and columns into z, both increasing from the
				// anchor.
				int ox = pos_x;
				int oz = pos_z;
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox + idz;
						int z = oz + idx;
						SetMapStatus(mst_fig.type[idz, idx], x, z, rotate);
					}
				}
			}
			else if(2 == rotate){
				int ox = pos_x;
				// Rotate 2 runs x forward and z backward from pos_z+size_z-1, so the footprint
				// still starts at (pos_x, pos_z).
				int oz = pos_z + (mst_fig.size_z-1);
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox + idx;
						int z = oz - idz;
						SetMapStatus(mst_fig.type[idz, idx], x, z, rotate);
					}
				}
			}
			else if(3 == rotate){
				// Rotate 3 swaps the axes and reverses both, starting from the far corner of the
				// swapped footprint.
				int ox = pos_x + (mst_fig.size_z-1);
				int oz = pos_z + (mst_fig.size_x-1);
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox - idz;
						int z = oz - idx;
						SetMapStatus(mst_fig.type[idz, idx], x, z, rotate);
					}
				}
			}
		}

		/// <summary>配置されている座席の結果に基づき地面配置物情報をセットする</summary>
		private void SetAllSeat()
		{
			// Chairs already paired, including SET_CHAIR ones that start paired, are skipped, so
			// repeated calls only try the rest.
			foreach(SitSeat seat in sitSeat){
				if(seat.isTableSet){
					continue;
				}

				// A chair with an empty route from the cost map cannot be paired and clears
				// isChairAligned.
				List<int> walkRoot = costMap.WalkRoot(seat.x, seat.z);
				if(walkRoot.Count <= 0){
					isChairAligned = false;
					continue;
				}

				int x = seat.x;
				int z = seat.z;
				// seat.rotate already holds the chair type's offset (SetMapStatus).
				int rot = seat.rotate;
				// The chair faces +z, +x, −z or −x for rotations 0–3; any other value is skipped
				// without touching isChairAligned.
				if(0 == rot){
					++z;
				}else if(1 == rot){
					++x;
				}else if(2 == rot){
					--z;
				}else if(3 == rot){
					--x;
				}else{
					continue;
				}
				if(!IsInsideMap(x, z)){
					isChairAligned = false;
					continue;
				}
				// Pairing turns the TABLE into SET_TABLE, so a second chair facing the same table
				// finds SET_TABLE, stays unpaired and clears isChairAligned.
				if(MInteriorFigureType.Type.TABLE == statusMapLand[z, x]){
					statusMapLand[z, x] = MInteriorFigureType.Type.SET_TABLE;
					seat.isTableSet = true;
				}else{
					isChairAligned = false;
				}
			}
		}

		/// <summary>１つのステータスマップ更新情報と向きを地面配置物に設定する</summary>
		private void SetMapStatus(int type, int x, int z, int rotate)
		{
			// Writes outside the map are silently dropped, which clips objects that hang over the
			// edge.
			if(!IsInsideMap(x, z)){
				return;
			}
			statusMapLand[z, x] = (byte)type;
			// A plain CHAIR keeps the object's rotation unchanged.
			if(MInteriorFigureType.Type.CHAIR == type){
				sitSeat.Add(new SitSeat(x, z, rotate, false));
			}else if(MInteriorFigureType.Type.CHAIR_0 <= type
				  && type <= MInteriorFigureType.Type.CHAIR_270){
				// The type's offset from CHAIR_0 is added to the object rotation mod 4; for
				// example, object rotate 3 and a type two above CHAIR_0 give (3+2)%4 = 1.
				int newRotate = (rotate + (type - MInteriorFigureType.Type.CHAIR_0)) % 4;
				sitSeat.Add(new SitSeat(x, z, newRotate, false));
			}else if(MInteriorFigureType.Type.SET_CHAIR_0 <= type
				  && type <= MInteriorFigureType.Type.SET_CHAIR_270){
				// SET_CHAIR seats are created already paired, so SetAllSeat leaves them alone and
				// EnableSitSeat returns them without checking for a table.
				int newRotate = (rotate + (type - MInteriorFigureType.Type.SET_CHAIR_0)) % 4;
				sitSeat.Add(new SitSeat(x, z, newRotate, true));
			}else if(MInteriorFigureType.Type.WAIT_SPACE_0 <= type
				  && type <= MInteriorFigureType.Type.WAIT_SPACE_270){
				int newRotate = (rotate + (type - MInteriorFigureType.Type.WAIT_SPACE_0)) % 4;
				waitSeat.Add(new WaitSeat(x, z, newRotate));
			}
		}

		/// <summary>ステータスMapのタイプを返す</summary>
		public byte GetMapStatus(int x, int z)
		{
			// Out-of-range queries return STOP instead of throwing.
			if(0 <= x && x < size_x && 0 <= z && z < size_z){
				return statusMapLand[z, x];
			}
			return MInteriorFigureType.Type.STOP;
		}

		//! 床のステータスを設定する
		public void UpdateFloorObject()
		{
			MasterData mst = MasterData.Get();

			// Rebuilt from scratch on every call; true marks a cell that already has a floor item.
			statusMapFloor = new bool[size_z, size_x];

			// 設置エリアにより、境界を作る
			// この処理で設定するのは、ショップ用エリアのみ
			if((int)areaMode == (int)AreaMode.SHOP){
				MInterior.One mst_int = mst.mInterior.Get(stage_id);
				MInteriorFigureType.One mst_fig = mst.mInteriorFigureType.Get(mst_int.figure_type);
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int sp = mst_fig.type[idz, mst_fig.size_x - idx - 1];
						if(MInteriorFigureType.Type.THROUGH != sp){
							statusMapFloor[idz, idx] = true;
						}
					}
				}
			}

			// 設置されている床から
			foreach(FieldObject mapObj in objectFloor){
				MInterior.One mst_int = mst.mInterior.Get(mapObj.interior_id);
				int sx = mst_int.floor_size_x;
				int sz = mst_int.floor_size_z;
				if(0 == mapObj.rotate){
					int ox = mapObj.pos_x + (sx-1);
					int oz = mapObj.pos_z;
					for(int idz = 0; idz < sz; ++idz){
						for(int idx = 0; idx < sx; ++idx){
							int x = ox - idx;
							int z = oz + idz;
							if(!IsInsideMap(x, z)){
								return;
							}
							statusMapFloor[z, x] = true;
						}
					}
				}
				else if(1 == mapObj.rotate){
					int ox = mapObj.pos_x;
					int oz = mapObj.pos_z;
					for(int idz = 0; idz < sz; ++idz){
						for(int idx = 0; idx < sx; ++idx){
							int x = ox + idz;
							int z = oz + idx;
							if(!IsInsideMap(x, z)){
								return;
							}
							statusMapFloor[z, x] = true;
						}
					}
				}
				else if(2 == mapObj.rotate){
					int ox = mapObj.pos_x;
					int oz = mapObj.pos_z + (sz-1);
					for(int idz = 0; idz < sz; ++idz){
						for(int idx = 0; idx < sx; ++idx){
							int x = ox + idx;
							int z = oz - idz;
							if(!IsInsideMap(x, z)){
								return;
							}
							statusMapFloor[z, x] = true;
						}
					}
				}
				else if(3 == mapObj.rotate){
					int ox = mapObj.pos_x + (sz-1);
					int oz = mapObj.pos_z + (sx-1);
					for(int idz = 0; idz < sz; ++idz){
						for(int idx = 0; idx < sx; ++idx){
							int x = ox - idz;
							int z = oz - idx;
							if(!IsInsideMap(x, z)){
								return;
							}
							statusMapFloor[z, x] = true;
						}
					}
				}
			}
		}

		//! 壁のステータスを設定する
		public void UpdateWallObject()
		{
			MasterData mst = MasterData.Get();

			// Two walls: the left one is indexed by x and the right one by z.
			statusMapWallLeft = new bool[size_x];
			statusMapWallRight = new bool[size_z];

			// 設置エリアにより、境界を作る
			// この処理で設定するのは、ショップ用エリアのみ
			if((int)areaMode == (int)AreaMode.SHOP){
				// エリア移動できるように建物のセット配置データに入り口をセットする
				MPosition.One pos = mst.mPosition.Get("enter");
				int _enterX = (int)pos.x;
				int _enterZ = (int)pos.z;
				// The edge cell of an outside SHOP entrance is reserved on the wall it pierces.
				if(_enterX < 0 && 0 <= _enterZ && _enterZ < size_z){
					statusMapWallRight[_enterZ] = true;
				}
				else if(_enterZ < 0 && 0 <= _enterX && _enterX < size_x){
					statusMapWallLeft[_enterX] = true;
				}

				// ステージのサイズから壁が設置できない場所を作る
				int stage_size_x = mst.mUtility.stage_size_x;
				// The first stage_size_x left-wall cells and the first stage_size_z right-wall
				// cells are reserved for the stage.
				for(int idx = 0; idx < stage_size_x; ++idx){
					statusMapWallLeft[idx] = true;
				}
				int stage_size_z = mst.mUtility.stage_size_z;
				for(int idz = 0; idz < stage_size_z; ++idz){
					statusMapWallRight[idz] = true;
				}
			}

			// 設置されている壁から
			foreach(FieldObject mapObj in objectWall){
				MInterior.One mst_int = mst.mInterior.Get(mapObj.interior_id);
				int size = mst_int.wall_size;

				// Rotate 0 walls fill the left wall from pos_x+size−1 down to pos_x, rotate 1
				// walls fill the right wall upward from pos_z, and any other rotation marks
				// nothing.
				if(0 == mapObj.rotate){
					int ox = mapObj.pos_x + (size-1);
					for(int idx = 0; idx < size; ++idx){
						int x = ox - idx;
						// Passing 0 for the other coordinate makes IsInsideMap check only x,
						// assuming the map has at least one row.
						if(!IsInsideMap(x, 0)){
							return;
						}
						statusMapWallLeft[x] = true;
					}
				}
				else if(1 == mapObj.rotate){
					int oz = mapObj.pos_z;
					for(int idz = 0; idz < size; ++idz){
						int z = oz + idz;
						if(!IsInsideMap(0, z)){
							return;
						}
						statusMapWallRight[z] = true;
					}
				}
			}
		}

		//! 地面配置物を１つ削除し、座席、待機場所を調整する
		public void UpdateLandObjectRemoveOne(int interior_id, int pos_x, int pos_z, int rotate)
		{
			// Clears only the removed object's footprint to EMPTY; nothing beneath is redrawn, and
			// the SHOP through cell is not rewritten here.
			MasterData mst = MasterData.Get();

			isChairAligned = true;	// 逆向きの座席が１つでもあれば false に変更
			isChairNoWhere = false;	// 使える座席数

			MPosition.One pos = mst.mPosition.Get("enter");
			int _enterX = (int)pos.x;
			int _enterZ = (int)pos.z;

			if(_enterX < 0){
				_enterX = 0;
			}else if(_enterZ < 0){
				_enterZ = 0;
			}
		
			// The plain rotation layouts are used even for a stage, without its THROUGH skipping.
			MInterior.One mst_int = mst.mInterior.Get(interior_id);
			MInteriorFigureType.One mst_fig = mst.mInteriorFigureType.Get(mst_int.figure_type);

			// 指定の配置物を消す
			if(0 == rotate){
				int ox = pos_x + (mst_fig.size_x-1);
				int oz = pos_z;
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox - idx;
						int z = oz + idz;
						DeleteStatusMap(x, z);
					}
				}
			}
			else if(1 == rotate){
				int ox = pos_x;
				int oz = pos_z;
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox + idz;
						int z = oz + idx;
						DeleteStatusMap(x, z);
					}
				}
			}
			else if(2 == rotate){
				int ox = pos_x;
				int oz = pos_z + (mst_fig.size_z-1);
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox + idx;
						int z = oz - idz;
						DeleteStatusMap(x, z);
					}
				}
			}
			else if(3 == rotate){
				int ox = pos_x + (mst_fig.size_z-1);
				int oz = pos_z + (mst_fig.size_x-1);
				for(int idz = 0; idz < mst_fig.size_z; ++idz){
					for(int idx = 0; idx < mst_fig.size_x; ++idx){
						int x = ox - idz;
						int z = oz - idx;
						DeleteStatusMap(x, z);
					}
				}
			}

			// 何かの配置物で隠れている机に再配置する
			CheckEnableSeat();

			// 入り口（座標）を軸に移動可能コストマップの生成
			costMap = CreateCostMap(_enterX, _enterZ);
		}

		/// <summary>ステータスマップの削除</summary>
		private void DeleteStatusMap(int baseX, int baseZ)
		{
			// Out-of-map cells are ignored, matching how SetMapStatus clipped them.
			if(!IsInsideMap(baseX, baseZ)){
				return;
			}
			statusMapLand[baseZ, baseX] = MInteriorFigureType.Type.EMPTY;
		}

		/// <summary>隠れた机の可視化と、隠れた座席と待機場所の調整</summary>
		private void CheckEnableSeat()
		{
			// 座席
			List<SitSeat> sitRemove = new List<SitSeat>();
			// Removals are collected first because a List cannot change during foreach.
			foreach(SitSeat seat in sitSeat){
				int spotType = statusMapLand[seat.z, seat.x];
				int rotate = seat.rotate;
				// A chair whose cell is now EMPTY is dropped, and the table it faced goes back
				// from SET_TABLE to TABLE so another chair can pair with it later.
				if(MInteriorFigureType.Type.EMPTY == spotType){
					int x = seat.x;
					int z = seat.z;
					if(0 == rotate){
						++z;
					}else if(1 == rotate){
						++x;
					}else if(2 == rotate){
						--z;
					}else if(3 == rotate){
						--x;
					}
					if(IsInsideMap(x, z)){
						if(MInteriorFigureType.Type.SET_TABLE == statusMapLand[z, x]){
							statusMapLand[z, x] = MInteriorFigureType.Type.TABLE;
						}
					}
					sitRemove.Add(seat);
				}else{
					// A surviving chair is also dropped unless it faces a SET_TABLE inside the
					// map, so unpaired chairs leave the list here.
					int x = seat.x;
					int z = seat.z;
					if(0 == rotate){
						++z;
					}else if(1 == rotate){
						++x;
					}else if(2 == rotate){
						--z;
					}else if(3 == rotate){
						--x;
					}
					if(IsInsideMap(x, z)){
						if(MInteriorFigureType.Type.SET_TABLE != statusMapLand[z, x]){
							sitRemove.Add(seat);
						}
					}else{
						sitRemove.Add(seat);
					}
				}
			}
			foreach(SitSeat seat in sitRemove){
				sitSeat.Remove(seat);
			}

			// 待機ポイント
			List<WaitSeat> waitRemove = new List<WaitSeat>();
			// Wait points are dropped only when their cell has become EMPTY.
			foreach(WaitSeat seat in waitSeat){
				int spotType = statusMapLand[seat.z, seat.x];
				if(MInteriorFigureType.Type.EMPTY != spotType){
					continue;
				}
				waitRemove.Add(seat);
			}
			foreach(WaitSeat seat in waitRemove){
				waitSeat.Remove(seat);
			}
		}

		//! 到達ルートを逆さにして、１８０度回転する
		public static void ReverseWalkRoot(List<int> root)
		{
			// Directions 0–3 pair up under +2 mod 4, so [0, 1] reversed to [1, 0] becomes [2, 3];
			// the list is changed in place.
			root.Reverse();
			for(int i = 0; i < root.Count; ++i){
				root[i] = ((root[i] + 2) % 4);
			}
		}

		/// <summary>指定位置がマップ内であるか</summary>
		private bool IsInsideMap(int x, int z)
		{
			return (0 <= x && x < size_x && 0 <= z && z < size_z);
		}

		//! 指定位置を(0, 0)とした到達距離マップの生成
		public CostMap CreateCostMap(int x, int z)
		{
			// Filling starts at cost 1 so 0 marks an unreached cell; isBase lets the start cell be
			// filled even when it is blocked.
			CostMap costMap = new CostMap(size_x, size_z);
			costMap.maxCost = CheckRootCost(x, z, 1, costMap.costMap, true);
			return costMap;
		}

		//! 指定位置から行ける場所までの距離、最大値を調べる
		private int CheckRootCost(int x, int z, int cost, int[,] costMap, bool isBase = false)
		{
			// Off-map and blocked neighbours return the caller's already incremented cost, so the
			// result is one above the highest cell value; an isolated start cell gets 1 and yields
			// maxCost 2.
			if(x < 0 || size_x <= x || z < 0 || size_z <= z){
				return cost;
			}
			if(!isBase){
				// Any land type above THROUGH stops the fill.
				if(MInteriorFigureType.Type.THROUGH < statusMapLand[z, x]){
					return cost;
				}
			}
			// A cell is entered again only with a strictly smaller cost, so the final values are
			// shortest 4-neighbour step counts, though cells can be rewritten several times and
			// recursion depth grows with the open area.
			if(0 < costMap[z, x] && costMap[z, x] <= cost){
				return cost;
			}

			costMap[z, x] = cost++;
			int a = CheckRootCost(x, z - 1, cost, costMap);
			int b = CheckRootCost(x - 1, z, cost, costMap);
			int c = CheckRootCost(x, z + 1, cost, costMap);
			int d = CheckRootCost(x + 1, z, cost, costMap);

			if(a < b){
				a = b;
			}
			if(a < c){
				a = c;
			}
			if(a < d){
				a = d;
			}
			return a;
		}

		/// <summary>座る可能な場所を返す、座席データは除外する</summary>
		public List<SitSeat> EnableSitSeat()
		{
			// Returns only paired seats; the same rule applies to ExchangeSitSeat and
			// EnableEmptySitSeat.
			return sitSeat.Where(s => s.isTableSet).ToList();
		}

		/// <summary>座る可能な場所を返す、座席データは除外する、空いている場所のみ</summary>
		public List<SitSeat> EnableEmptySitSeat()
		{
			return sitSeat.Where(s => s.isTableSet && !s.reserve).ToList();
		}

		/// <summary>旧座席と同じ位置の座席を返す、もしなければ null を返す</summary>
		public SitSeat ExchangeSitSeat(SitSeat oldSeat)
		{
			if(null == oldSeat){
				return null;
			}
			// After a rebuild the seat objects are new instances, so this finds the paired one at
			// the old seat's cell and returns the first match.
			List<SitSeat> tables = sitSeat.Where(s => s.isTableSet).ToList();
			foreach(SitSeat table in tables){
				if(table.x == oldSeat.x && table.z == oldSeat.z){
					return table;
				}
			}
			return null;
		}

		/// <summary>マップセット配置物の設置可否検索</summary>
		public bool IsEnableLandSet(int x, int z, int sizeX, int sizeZ)
		{
			// sizeX/sizeZ are inclusive extents like FieldObject.size_x; x=2 and sizeX=1 check
			// columns 2 and 3 and need 3 < size_x.
			int lastX = x + sizeX;
			int lastZ = z + sizeZ;
			if(0 <= x && lastX < size_x && 0 <= z && lastZ < size_z){
				for(int idz = z; idz <= lastZ; ++idz){
					for(int idx = x; idx <= lastX; ++idx){
						// Any nonzero type blocks here, stricter than SearchRandomPosition, which
						// accepts types up to THROUGH.
						if(0 < statusMapLand[idz, idx]){
							return false;
						}
					}
				}
			}else{
				return false;
			}
			return true;
		}

		/// <summary>床配置物の設置可否検索</summary>
		public bool IsEnableFloorSet(int x, int z, int sizeX, int sizeZ)
		{
			int lastX = x + sizeX;
			int lastZ = z + sizeZ;
			if(0 <= x && lastX < size_x && 0 <= z && lastZ < size_z){
				for(int idz = z; idz <= lastZ; ++idz){
					for(int idx = x; idx <= lastX; ++idx){
						if(statusMapFloor[idz, idx]){
							return false;
						}
					}
				}
			}else{
				return false;
			}
			return true;
		}

		/// <summary>壁配置物の設置可否検索</summary>
		public bool IsEnableWallSet(int x, int z, int sizeX, int sizeZ, int rotate)
		{
			// Rotate 0 checks the left wall along x; every other rotation checks the right wall
			// along z.
			if(0 == rotate){
				int lastX = x + sizeX;
				if(0 <= x && lastX < size_x){
					for(int idx = x; idx <= lastX; ++idx){
						if(statusMapWallLeft[idx]){
							return false;
						}
					}
				}else{
					return false;
				}
			}else{
				int lastZ = z + sizeZ;
				if(0 <= z && lastZ < size_z){
					for(int idz = z; idz <= lastZ; ++idz){
						if(statusMapWallRight[idz]){
							return false;
						}
					}
				}else{
					return false;
				}
			}
			return true;
		}

		/// <summary>坐標位置からリストのインデックスを返す</summary>
		public int TouchObjectIndex(Vector3 pos, List<FieldObject> list)
		{
			// Negative positions are rejected before flooring, and cells beyond the map after
			// flooring return -1 too.
			if(pos.x < 0f || pos.z < 0f){
				return -1;
			}
			int x = Util.Floor(pos.x);
			int z = Util.Floor(pos.z);
			if(size_x <= x || size_z <= z){
				return -1;
			}
			for(int i = 0; i < list.Count; ++i){
				FieldObject obj = list[i];
				if(0 < obj.stage_id){
					continue;	// ステージは無視する
				}
				// The first list entry whose inclusive rectangle contains the cell wins.
				if(obj.pos_x <= x && x <= obj.pos_x + obj.size_x
				&& obj.pos_z <= z && z <= obj.pos_z + obj.size_z){
					return i;
				}
			}
			return -1;
		}

		/// <summary>指定の interior_id をリストから検索する</summary>
		public FieldObject SearchInterior(int interior_id)
		{
			MasterData mst = MasterData.Get();

			foreach(FieldObject mapObj in objectLand){
				if(mapObj.interior_id == interior_id){
					return mapObj;
				}
			}

			return null;
		}

		/// <summary>指定の kitchen_id をリストから検索する</summary>
		public FieldObject SearchKitchen(int kitchen_id)
		{
			MasterData mst = MasterData.Get();

			foreach(FieldObject mapObj in objectLand){
				if(mapObj.kitchen_id == kitchen_id){
					return mapObj;
				}
			}

			return null;
		}

		/// <summary>VR初期位置となるオブジェクトを検索する</summary>
		public FieldObject SearchVRPosition()
		{
			MasterData mst = MasterData.Get();

			foreach(FieldObject mapObj in objectLand){
				if(mapObj.isVRPos){
					return mapObj;
				}
			}
			return null;
		}

		/// <summary>設置可能な場所（配置物がない場所）を検索する</summary>
		public List<Position> SearchRandomPosition()
		{
			List<Position> posList = new List<Position>();
			for(int idx = 0; idx < size_x; ++idx){
				for(int idz = 0; idz < size_z; ++idz){
					// Cells whose type is at most THROUGH count as free; x is the outer loop, so
					// the list is ordered by column.
					if(statusMapLand[idz, idx] <= MInteriorFigureType.Type.THROUGH){
						posList.Add(new Position(idx, idz));
					}
				}
			}
			return posList;
		}
			
		/// <summary>設置可能な場所（配置物がない場所）の１箇所をランダムに返す</summary>
		public Position SearchRandomPositionOne()
		{
			List<Position> posList = SearchRandomPosition();
            if(0 < posList.Count){
                // When no cell is free, a default Position is returned.
                return posList[Util.RandInt(0, posList.Count - 1)];
            }
			return new Position();
		}

		/// <summary>バックアップ</summary>
		public void CreateBackup()
		{
			// 古いバックアップを削除する
			ReleaseBackup();

			foreach(FieldObject obj in objectLand){
				FieldObject backObj = new FieldObject(obj);
				// Any scene object the copy holds is deactivated while it sits in the backup.
				if(null != backObj.obj){
					backObj.obj.SetActive(false);
				}
				objectLandBackup_.Add(backObj);
			}
			foreach(FieldObject obj in objectFloor){
				FieldObject backObj = new FieldObject(obj);
				if(null != backObj.obj){
					backObj.obj.SetActive(false);
				}
				objectFloorBackup_.Add(backObj);
			}
			foreach(FieldObject obj in objectWall){
				FieldObject backObj = new FieldObject(obj);
				if(null != backObj.obj){
					backObj.obj.SetActive(false);
				}
				objectWallBackup_.Add(backObj);
			}

			stageBackup_ = stage_id;
			areaWallBackup_ = area_wall_id;
			areaFloorBackup_ = area_floor_id;
			doorBackup_ = door_id;

			backupMode_ = true;
		}

		/// <summary>バックアップから復帰</summary>
		public void ReturnBackup()
		{
			// Without a backup the restore is skipped, but the old backup is still released and
			// the maps are still rebuilt.
			if(backupMode_){
				foreach(FieldObject obj in objectLand){
					obj.Release();
				}
				objectLand.Clear();
				foreach(FieldObject obj in objectFloor){
					obj.Release();
				}
				objectFloor.Clear();
				foreach(FieldObject obj in objectWall){
					obj.Release();
				}
				objectWall.Clear();
				// Stage entries are released and cleared here; they are not restored, since there
				// is no stage backup.
				foreach(FieldObject obj in objectStage){
					obj.Release();
				}
				objectStage.Clear();

				// New copies are made from the backups, with their scene objects reactivated,
				// before ReleaseBackup releases the backup entries.
				foreach(FieldObject backObj in objectLandBackup_){
					FieldObject obj = new FieldObject(backObj);
					if(null != obj.obj){
						obj.obj.SetActive(true);
					}
					objectLand.Add(obj);
				}
				foreach(FieldObject backObj in objectFloorBackup_){
					FieldObject obj = new FieldObject(backObj);
					if(null != obj.obj){
						obj.obj.SetActive(true);
					}
					objectFloor.Add(obj);
				}
				foreach(FieldObject backObj in objectWallBackup_){
					FieldObject obj = new FieldObject(backObj);
					if(null != obj.obj){
						obj.obj.SetActive(true);
					}
					objectWall.Add(obj);
				}

				stage_id = stageBackup_;
				area_wall_id = areaWallBackup_;
				area_floor_id = areaFloorBackup_;
				door_id = doorBackup_;
			}

			ReleaseBackup();
			UpdateAreaObject();
		}

		/// <summary>バックアップ破棄</summary>
		public void ReleaseBackup()
		{
			foreach(FieldObject obj in objectLandBackup_){
				obj.Release();
			}
			objectLandBackup_.Clear();
			foreach(FieldObject obj in objectFloorBackup_){
				obj.Release();
			}
			objectFloorBackup_.Clear();
			foreach(FieldObject obj in objectWallBackup_){
				obj.Release();
			}
			objectWallBackup_.Clear();

			backupMode_ = false;
		}

		//! 配置した内装データの削除
		public void DeleteObject()
		{
			// Releases scene objects only; list entries stay and haveInterior is not adjusted,
			// unlike Reset.
			foreach(FieldObject obj in objectLand){
				obj.Release();
			}
			foreach(FieldObject obj in objectFloor){
				obj.Release();
			}
			foreach(FieldObject obj in objectWall){
				obj.Release();
			}
			foreach(FieldObject obj in objectStage){
				obj.Release();
			}
		}
	}
}
