/*
 * Holds the data types for placed furniture and its inventory. FieldObject is one placed item with
 * its grid position, size and scene object. WaitSeat and SitSeat are seat positions with a
 * reservation flag. CostMap walks a grid of costs outward from a target. HaveInterior counts owned
 * and still-unused furniture per ID. FieldObject's copy constructor and Release keep
 * MaterialData's per-model use count in step: a cloned scene object adds 1, and each destroyed one
 * takes 1 away.
 */
using UnityEngine;
using System.Collections.Generic;

namespace VelteRo
{
	//! 家具所持クラス
	public class FieldObject
	{
		public FieldObject()
		{
			interior_id = 0;
			kitchen_id = 0;
			stage_id = 0;
			pos_x = 0;
			pos_z = 0;
			size_x = 0;
			size_z = 0;
			rotate = 0;
			obj = null;
			isAction = false;
			isActionUse = false;
			isVRPos = false;
		}

		/// <summary>
		/// Copies the fields but always resets isAction to false. Unless isVRPos is set, it clones
		/// backup's scene object under the same parent with the same local transform. It then
		/// points the clone's Collider FieldItem at the clone, so the copy owns a separate object
		/// that its own Release destroys.
		/// </summary>
		public FieldObject(FieldObject backup)
		{
			interior_id = backup.interior_id;
			kitchen_id = backup.kitchen_id;
			stage_id = backup.stage_id;
			pos_x = backup.pos_x;
			pos_z = backup.pos_z;
			size_x = backup.size_x;
			size_z = backup.size_z;
			rotate = backup.rotate;
			isAction = false;
			isActionUse = backup.isActionUse;
			isVRPos = backup.isVRPos;

			if(!isVRPos)
			{
				//複製して新調
				obj = Util.InstantiateGameObject(backup.obj);
				obj.name = backup.obj.name;
				obj.transform.SetParent(backup.obj.transform.parent);
				obj.transform.localPosition = backup.obj.transform.localPosition;
				obj.transform.localEulerAngles = backup.obj.transform.localEulerAngles;
				obj.transform.localScale = backup.obj.transform.localScale;
				Transform collider = obj.transform.Find("Collider");
				if(null != collider)
				{
					FieldItem item = collider.gameObject.GetComponent<FieldItem>();
					if(null != item)
					{
						// kitchen_id is copied into the FieldItem only when it is positive; 0
						// means there is no dish.
						if(0 < kitchen_id)
						{
							item.itemID = kitchen_id;
						}
						item.baseGameObject = obj;
					}
				}
				//MaterialDataで使用カウントを加算
				MInterior.One mInterior = MasterData.Get().mInterior.Get(interior_id);
				int modelID = mInterior.model_id;
				MaterialData.Get().UseInterior(modelID, 1);
			}
		}

		//! 置物ID
		public int interior_id {get;set;}
		//! 料理ID 無ければ0
		public int kitchen_id {get;set;}
		//! ステージID
		public int stage_id {get;set;}
		//! 置物初期位置 x座標
		public int pos_x {get;set;}
		//! 置物初期位置 z座標
		public int pos_z {get;set;}
		//! サイズ x軸
		public int size_x {get;set;}
		//! サイズ z軸
		public int size_z {get;set;}
		//! 回転度数
		public int rotate {get;set;}
		//! 家具のゲームオブジェクト
		public GameObject obj {get;set;}
		//! アクション可能かどうか
		public bool isAction {get;set;}
		//! アクション使用中
		public bool isActionUse {get;set;}
		//! 背景用フラグ
		public bool isVRPos {get;set;}

		//! 擬似領域判定
		public bool IsRange(int x, int z)
		{
			// Bounds are inclusive at both ends. An item at pos_x 2 with size_x 3 matches x from 2
			// to 5, which is one cell more than its size.
			if(pos_x <= x && x <= pos_x + size_x && pos_z <= z && z <= pos_z + size_z)
			{
				return true;
			}
			return false;
		}

		//! 解放
		public void Release()
		{
			// The model use count is decremented only when an object existed. A second Release, or
			// Release on an isVRPos copy that has no cloned object, therefore leaves MaterialData
			// unchanged.
			if(null != obj)
			{
				Util.DestroyGameObject(obj);
				obj = null;
				//MaterialDataで使用カウントを減算
				MInterior.One mInterior = MasterData.Get().mInterior.Get(interior_id);
				int modelID = mInterior.model_id;
				MaterialData.Get().ReleaseInterior(modelID, 1);
			}
		}

		//! ローカル座標
		public Vector3 LocalPosition()
		{
			var interior = MasterData.Get().mInterior.Get(interior_id);
			if(interior == null)
			{
				return new Vector3();
			}
			var interiorType = MasterData.Get().mInteriorFigureType.Get(interior.figure_type);
			if(interiorType == null)
			{
				return new Vector3();
			}

			// Returns the centre of the footprint, using the size from the figure-type master
			// rather than size_x and size_z. For example, pos_x 2 with a type size_x of 3 gives x
			// 3.5. A missing master row gives the zero vector.
			return new Vector3(
				pos_x + interiorType.size_x / 2.0f, 
				0, 
				pos_z + interiorType.size_z / 2.0f);
		}
	}

	//! 待つ場所
	public class WaitSeat
	{
		public WaitSeat(int _x, int _z, int _rotate)
		{
			x = _x;
			z = _z;
			rotate = _rotate;
			reserve = false;
		}

		//! x座標
		public int x {get;private set;}
		//! z座標
		public int z {get;private set;}
		//! 回転度数
		public int rotate {get;private set;}

		//! 予約
		public bool reserve {get;set;}
	}

	//! 座る場所
	public class SitSeat : WaitSeat
	{
		public SitSeat(int _x, int _z, int _rotate, bool isSet = false) : base(_x, _z, _rotate)
		{
			isTableSet = isSet;
		}

		//! テーブルのセットのみ
		public bool isTableSet {get;set;}
	}

	//! 経路探索用コストマップ
	public class CostMap
	{
		public CostMap(int x, int z)
		{
			size_x = x;
			size_z = z;
			// Indexed as [z, x]. GetCost returns 0 for anything outside the grid, the same value
			// WalkRoot treats as not usable.
			costMap = new int[z,x];
		}

		//! 幅
		public int size_x {get;private set;}
		//! 奥行
		public int size_z {get;private set;}
		//! コストマップ
		public int[,] costMap {get;private set;}
		//! 歩ける最大値
		public int maxCost {get;internal set;}

		public int GetCost(int x, int z)
		{
			if(x < 0 || size_x <= x || z < 0 || size_z <= z)
			{
				return 0;
			}
			return costMap[z, x];
		}

		//! 歩く規則
		public List<int> WalkRoot(int target_x, int target_z)
		{
			//!< walkRoot 上から下、左から右に歩くことにして目的地を基準にユニットが歩く方向を割り当てる。
			List<int> walkRoot = new List<int>();
			// Directions 0 to 3 are -z, -x, +z and +x. Starting at the target, each step moves to
			// the neighbour with the lowest positive cost, with ties going to the lower index, and
			// records that direction. The walk stops when no neighbour is positive, or right after
			// stepping onto a cell of cost 1 or less.
			int[] dx = new int[]{0, -1, 0, 1};
			int[] dz = new int[]{-1, 0, 1, 0};
			int pos_x = target_x;
			int pos_z = target_z;
			while(true)
			{
				int min_dir = 0;
				int min = GetCost(pos_x + dx[0], pos_z + dz[0]);
				for(int i = 1; i < 4; i++)
				{
					int dir_cost = GetCost(pos_x + dx[i], pos_z + dz[i]);
					if(0 < dir_cost)
					{
						if(min <= 0 || dir_cost < min)
						{
							min = dir_cost;
							min_dir = i;
						}
					}
				}
				if(min <= 0)
				{
					break;
				}
				walkRoot.Add(min_dir);
				pos_x += dx[min_dir];
				pos_z += dz[min_dir];
				if(min <= 1)
				{
					break;
				}
			}
			// A walk that ends where it began returns an empty list.
			if(target_x == pos_x && target_z == pos_z)
			{
				return new List<int>();
			}
			return walkRoot;
		}
	}

	//! アイテム所持クラス
	public class HaveInterior
	{
		public HaveInterior()
		{
			this.items = new Dictionary<int, One>();
		}

		public Dictionary<int, One> items {get;private set;}

		//! 所有数
		public int Count(int item_id)
		{
			if(!items.ContainsKey(item_id))
			{
				return 0;
			}
			return items[item_id].m_count;
		}

		//! 残数
		public int Stock(int item_id)
		{
			if(!items.ContainsKey(item_id))
			{
				return 0;
			}
			return items[item_id].m_stock;
		}

		//! 追加
		public void Add(int item_id, int count = 1, bool isSet = false)
		{
			if(items.ContainsKey(item_id))
			{
				items[item_id].Add(count);
			}
			else
			{
				items[item_id] = new One(count);
			}
			if(isSet)
			{
				items[item_id].Use(count);
			}
		}

		//! 減らす
		public bool Drop(int item_id, int count = 1)
		{
			if(items.ContainsKey(item_id))
			{
				return items[item_id].Drop(count);
			}
			return false;
		}

		//! 使用する
		public bool Use(int item_id, int count = 1)
		{
			if(!items.ContainsKey(item_id))
			{
				return false;
			}
			return items[item_id].Use(count);
		}

		//! 使用を止める
		public bool Unuse(int item_id, int count = 1)
		{
			if(!items.ContainsKey(item_id))
			{
				return false;
			}
			return items[item_id].Unuse(count);
		}



		/// <summary>
		/// m_count is how many are owned and m_stock how many are not in use. Use and Unuse change
		/// only the stock. Drop removes from both and fails unless enough are unused. Unuse fails
		/// if stock would exceed count: with count 3 and stock 2, Unuse(1) succeeds but Unuse(2)
		/// fails.
		/// </summary>
		public class One
		{
			public One(){m_count = 0; m_stock = 0;}
			public One(int count){m_count = count; m_stock = count;}

			public int m_count {get;private set;}
			public int m_stock {get;private set;}

			public void Add(int count)
			{
				m_count += count;
				m_stock += count;
			}

			public bool Drop(int count)
			{
				if(m_stock < count)
				{
					return false;
				}
				m_count -= count;
				m_stock -= count;
				return true;
			}

			public bool Use(int count)
			{
				if(m_stock < count)
				{
					return false;
				}
				m_stock -= count;
				return true;
			}

			public bool Unuse(int count)
			{
				if(m_count < m_stock + count)
				{
					return false;
				}
				m_stock += count;
				return true;
			}
		}
	}
}
