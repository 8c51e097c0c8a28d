/*
 * Tracks one capturable character's level and experience, and both constructors look up its master
 * record by chara_id. A new target starts at level 1 with no exp or fans, while the JSON
 * constructor reads lv and exp and leaves fan at its default. nextExp works out the exp still
 * needed from the master threshold for the current level.
 */
namespace VelteRo {
public class CaptureTarget {
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public CaptureTarget(int _chara_id)
	{
		this.chara_id	= _chara_id;
		this.lv			= 1;
		this.exp		= 0;
		this.fan		= 0;

		this.mChara	= MasterData.Get().mChara.Get(chara_id);
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public CaptureTarget(jp_co_norterix_data.JSON2Object json)
	{
		this.chara_id	= json.getInt("chara_id");
		this.lv			= json.getInt("lv");
		this.exp		= json.getInt("exp");

		this.mChara	= MasterData.Get().mChara.Get(chara_id);
	}

	public int chara_id	{ get; private set; }
	public int lv		{ get; set; }
	public int exp		{ get; set; }
	public int fan		{ get; set; }

	public MChara.One mChara{ get; set; }

	/// <summary>
	/// 必要経験値
	/// </summary>
	public int nextExp {
		get {
			int ne = nextFullExp;
			// Zero is returned when the threshold is not positive or exp already meets it; for
			// example, a threshold of 100 and exp of 30 give 70.
			if( ne <= 0 || ne <= exp ) {
				return 0;
			}
			return ne - exp;
		}
	}
	public int nextFullExp {
		get {
			return MasterData.Get().mCharaExp.GetNext(lv);
		}
	}

	public void DebugSetLv(int _lv) {
		int max_lv = MasterData.Get ().mCharaExp.maxLv;
		// The level is clamped to the range 1 to maxLv.
		if ( _lv < 1 ) {
			_lv	= 1;
		} else if ( max_lv < _lv ) {
			_lv	= max_lv;
		}
		this.lv	= _lv;
	}
	public void DebugSetExp( int _exp ) {
		int nf	= nextFullExp;
		// Exp is clamped to the range 0 to threshold-1; for example, a threshold of 100 and an
		// input of 250 give 99, and a zero threshold forces 0.
		if ( nf == 0 || _exp < 0 ) {
			_exp = 0;
		} else if ( nf <= _exp ) {
			_exp = nf-1;
		}
		this.exp	= _exp;
	}
}
}
