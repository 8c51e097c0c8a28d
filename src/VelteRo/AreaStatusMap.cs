/*
 * Holds a 2D grid of short status values indexed as [z, x], and searches it for movable cells.
 * Call Init or Copy first, because data_ stays null until one of them allocates the grid. Reads
 * and writes check bounds: an out-of-range Write does nothing, and an out-of-range GetStatus
 * returns MAX_VALUE. SearchMovablePosition fills a cost map through CalculateMoveCostMap, walking
 * only through cells whose value is 0, and lists every cell it reached.
 */
namespace VelteRo
{
	public class AreaStatusMap
	{
		public const short MAX_VALUE = 9099;
		public const short INITIAL_VALUE = 0;

		private short[ , ] data_ = null;
		private int sizeX_ = 0;
		private int sizeZ_ = 0;

		public AreaStatusMap()
		{
		}


		/// <summary>
		/// Reallocates data_ only when rhs has different dimensions, otherwise reuses the existing
		/// buffer, then copies every cell.
		/// </summary>
		public AreaStatusMap Copy( AreaStatusMap rhs )
		{
			// データサイズが異なる場合
			if ( ( sizeZ_ != rhs.sizeZ_ )
				|| ( sizeX_ != rhs.sizeX_ ) )
			{
				sizeZ_ = rhs.sizeZ_;
				sizeX_ = rhs.sizeX_;
				data_ = new short[ sizeZ_, sizeX_ ];
			}

			for( int z = 0; z < sizeZ_; ++z )
			{
				for( int x = 0; x < sizeX_; ++x )
				{
					data_[ z, x ] = rhs.data_[ z, x ];
				}
			}

			return this;
		}


		public AreaStatusMap Init( int size_x, int size_z )
		{
			sizeX_ = size_x;
			sizeZ_ = size_z;
			data_ = new short[ sizeZ_, sizeX_ ];

			for( int z = 0; z < sizeZ_; ++z )
			{
				for( int x = 0; x < sizeX_; ++x )
				{
					data_[ z, x ] = INITIAL_VALUE;
				}
			}
				
			return this;
		}


		public AreaStatusMap Write( int x, int z, short status )
		{
			// Coordinates outside the grid are ignored silently, so the grid is unchanged.
			if( ( x < 0 ) || ( sizeX_ <= x ) 
				|| ( z < 0 ) || ( sizeZ_ <= z ) )
			{
				return this;
			}

			data_[ z, x ] = status;

			return this;
		}


		public short GetStatus( int x, int z )
		{
			if( ( x < 0 ) || ( sizeX_ <= x ) 
				|| ( z < 0 ) || ( sizeZ_ <= z ) )
			{
				return MAX_VALUE;
			}

			return data_[ z, x ];
		}


		/// <summary>
		/// Arguments run target first: Replace(0, 5) turns every cell holding 5 into 0.
		/// </summary>
		public AreaStatusMap Replace( short dst, short src )
		{
			for( int z = 0; z < sizeZ_; ++z )
			{
				for( int x = 0; x < sizeX_; ++x )
				{
					if( data_[ z, x ] == src )
					{
						data_[ z, x ] = dst;
					}
				}
			}

			return this;
		}


		public System.Collections.Generic.List<int[]> SearchMovablePosition( int begin_x, int begin_z )
		{
			var cost_map = new int[ sizeZ_, sizeX_ ];
			var positions = new System.Collections.Generic.List<int[]>();

			// Clamps the start into the grid, so (-3, 99) on a 10x10 grid becomes (0, 9).
			if( begin_x < 0 )
			{
				begin_x = 0;
			}
			if( sizeX_ - 1 < begin_x )
			{
				begin_x = sizeX_ - 1;
			}
			if( begin_z < 0 )
			{
				begin_z = 0;
			}
			if( sizeZ_ - 1 < begin_z )
			{
				begin_z = sizeZ_ - 1;
			}

			// The start gets cost 1 because 0 in cost_map means unreached.
			CalculateMoveCostMap( cost_map, begin_x, begin_z, 1 );
				
			for( int z = 0; z < sizeZ_; ++z )
			{
				for( int x = 0; x < sizeX_; ++x )
				{
					// Cost above 1 selects every reached cell except the start, and each entry is
					// stored as {z, x}.
					if( 1 < cost_map[ z, x ] )
					{
						positions.Add( new int[]{ z, x } );
					}
				}
			}

			// 詰み状態になった場合用の回避
			if( positions.Count == 0 )
			{
				// When nothing is reachable, every cell with value 0 is returned instead.
				for( int z = 0; z < sizeZ_; ++ z )
				{
					for( int x = 0; x < sizeX_; ++ x )
					{
						if( data_[ z, x ] == 0 )
						{
							positions.Add( new int[]{ z, x } );
						}
					}
				}
			}

			return positions;
		}


		/// <summary>
		/// Recursive flood fill over the four neighbours. A neighbour is entered only if its data_
		/// value is 0 and it is unreached or this path is cheaper, so each cell ends with 1 plus
		/// its shortest step count. Example: from (2,2), (1,2) gets 2 and (0,2) gets 3. The start's
		/// own value is never checked.
		/// </summary>
		public void CalculateMoveCostMap( int[ , ] cost_map, int x, int z, int cost )
		{
			cost_map[ z, x ] = cost;

			int sx = 0;
			int sz = 0;
			int my_cost = cost + 1;

			// 左
			sx = x - 1;
			sz = z;
			if( ( 0 <= sx )
				&& ( data_[ sz, sx ] == 0 ) )
			{
				if( ( cost_map[ sz, sx ] == 0 ) || ( my_cost < cost_map[ sz, sx ] ) )
				{
					CalculateMoveCostMap( cost_map, sx, sz, my_cost );
				}
			}

			// 右
			sx = x + 1;
			sz = z;
			if( ( sx < sizeX_ )
				&& ( data_[ sz, sx ] == 0 ) )
			{
				if( ( cost_map[ sz, sx ] == 0 ) || ( my_cost < cost_map[ sz, sx ] ) )
				{
					CalculateMoveCostMap( cost_map, sx, sz, my_cost );
				}
			}

			// 上
			sx = x;
			sz = z - 1;
			if( ( 0 <= sz )
				&& ( data_[ sz, sx ] == 0 ) )
			{
				if( ( cost_map[ sz, sx ] == 0 ) || ( my_cost < cost_map[ sz, sx ] ) )
				{
					CalculateMoveCostMap( cost_map, sx, sz, my_cost );
				}
			}

			// 下
			sx = x;
			sz = z + 1;
			if( ( sz < sizeZ_ )
				&& ( data_[ sz, sx ] == 0 ) )
			{
				if( ( cost_map[ sz, sx ] == 0 ) || ( my_cost < cost_map[ sz, sx ] ) )
				{
					CalculateMoveCostMap( cost_map, sx, sz, my_cost );
				}
			}
		}
	}
}
