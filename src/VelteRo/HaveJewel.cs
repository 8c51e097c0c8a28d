/*
 * Counts jewels in a two-level map keyed first by jewel type and then by size, and the size-only
 * overloads act on type 1. Reading an unknown type or size gives 0, adding creates entries as
 * needed, and subtracting from an unknown entry does nothing.
 */
using System.Collections.Generic;

namespace VelteRo {

public class HaveJewel {
	private Dictionary<int, Dictionary<int, int> > jewelNum_ = new Dictionary<int, Dictionary<int, int> >();

	public HaveJewel() {
	}

	public int JewelNum( int jewelSize ) { return JewelNum( 1, jewelSize ); }
	public void AddJewel( int jewelSize, int num=1 ) { AddJewel( 1, jewelSize, num ); }
	public void SubJewel( int jewelSize, int num=1 ) { SubJewel( 1, jewelSize, num ); }

	public int JewelNum( int jewelType, int jewelSize ) {
		if ( !jewelNum_.ContainsKey( jewelType ) ) {
			return 0;
		}
		if ( !jewelNum_[ jewelType ].ContainsKey( jewelSize ) ) {
			return 0;
		}
		return jewelNum_[ jewelType ][ jewelSize ];
	}
	public void AddJewel( int jewelType, int jewelSize, int num ) {
		if ( jewelNum_.ContainsKey( jewelType ) ) {
			if ( jewelNum_[ jewelType ].ContainsKey( jewelSize ) ) {
				// Adding to an existing entry accumulates, and a negative num is not rejected.
				jewelNum_[ jewelType ][ jewelSize ] += num;
			} else {
				jewelNum_[ jewelType ][ jewelSize ] = num;
			}
		} else {
			jewelNum_[ jewelType ] = new Dictionary<int, int>();
			jewelNum_[ jewelType ][ jewelSize ] = num;
		} 
	}
	public void SubJewel( int jewelType, int jewelSize, int num ) {
		if ( !jewelNum_.ContainsKey( jewelType ) ) {
			return ;
		}
		if ( !jewelNum_[ jewelType ].ContainsKey( jewelSize ) ) {
			return ;
		}
		// Subtraction stops at zero; for example, 3 held minus 5 leaves 0, not -2.
		jewelNum_[ jewelType ][ jewelSize ] -= num;
		if ( jewelNum_[ jewelType ][ jewelSize ] < 0 ) {
			jewelNum_[ jewelType ][ jewelSize ] = 0;
		}
	}
}
}
