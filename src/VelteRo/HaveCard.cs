/*
 * Represents one owned card: its master record, duplicate count, skill level and the growth nodes
 * already applied. Grow pays for a node with jewels or coin from the UserData singleton, grants
 * one reward and records the node. LoadGrow replays an applied node while restoring data, with no
 * payment, no money or coin reward and no skill_lv change. GrowCount counts the nodes that are not
 * yet applied, whose parent is applied and whose jewel needs the user can cover.
 */
using System.Collections.Generic;

namespace VelteRo {
public class HaveCard {
	/// <summary>
	/// コンストラクタ
	/// </summary>
	public HaveCard(int _card_id)
	{
		this.card_id = _card_id;

		MasterData md = MasterData.Get();
		this.master = md.mCard.Get(card_id);

		this.count = 1;
		this.skill_lv = 1;
		this.favorite = false;
		this.exceed = false;
		this.imageChange = false;
		
		grow_ids = new List<int>();
	}

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public HaveCard(jp_co_norterix_data.JSON2Object json)
	{
		this.card_id = json.getInt("card_id");

		MasterData md = MasterData.Get();
		this.master = md.mCard.Get(card_id);

		// The duplicate count comes from the "over" field.
		this.count = json.getInt("over");
		this.skill_lv = json.getInt("skill");
		// Flags arrive as ints, and any positive value counts as true. exceed is not read here; it
		// is set only when LoadGrow replays an exceed node.
		this.favorite = 0 < json.getInt("fav");
		this.exceed = false;
		this.imageChange = 0 < json.getInt("ev");

		grow_ids = new List<int>();
	}

	public int card_id		{ get; private set; }
	public int count		{ get; private set; }
	public int skill_lv		{ get; private set; }
	public bool favorite	{ get; private set; }
	public bool exceed		{ get; private set; }
	public bool imageChange	{ get; private set; }

	public MCard.One master { get; private set; }
	public List<int> grow_ids { get; private set; }


	public void Add(int value = 1) {
		this.count += value;
	}

	public void Count(int value) {
		this.count = value;
	}

	public int chara_id { get { return master.chara_id; } }
	public int skillID { get { return master.skill_id; } }
	public string skillName {
		get {
			// After an exceed growth, the card shows the alternate skill name.
			if ( exceed ) {
				return master.skill_name2;
			}
			return master.skill_name;
		}
	}
	public int skillLv { get { return skill_lv; } }
	public string skillFactorText {
		get {
			MSkill.One skill = MasterData.Get().mSkill.Get(skillID, skillLv);
			// Returns empty text when the master has no skill row for this id and level.
			if (skill == null) {
				return string.Empty;
			}
			return skill.SkillFactorText();
		}
	}
	public List<string> skillFactorTexts {
		get {
			MSkill.One skill = MasterData.Get().mSkill.Get(skillID, skillLv);
			if (skill == null) {
				return new List<string>();
			}
			return skill.SkillFactorTexts();
		}
	}
	public bool enableImageChange { get { return master.image_change; } }

	public void ImageChange(bool value) {
		imageChange = value;
	}

	public bool Grow(int grow_id, bool is_jewel, MCardGrow.One grow = null) {
		// A caller can pass in grow to skip the lookup; otherwise it is fetched from the card's
		// growth table, and an unknown id makes the call fail.
		if (grow == null) {
			grow = MCardGrow.Create(card_id).Get(grow_id);
			if (grow == null) {
				return false;
			}
		}

		UserData ud = UserData.Get();
		if ( is_jewel ) {
			HaveJewel j = ud.haveJewel;
			// Every jewel need is checked before any jewel is subtracted, so a shortfall leaves
			// the stock unchanged; index i holds the need for size i+1 of the default jewel type.
			for( int i = 0; i < 3; ++i ) {
				if ( 0 < grow.jewel[i] && j.JewelNum(i+1) < grow.jewel[i] ) {
					return false;
				}
			}
			for ( int i = 0; i < 3; ++i ) {
				if ( 0 < grow.jewel[i] ) {
					j.SubJewel(i+1, grow.jewel[i]);
				}
			}
		} else {
			if ( ud.coin < grow.cost ) {
				return false;
			}
			ud.SubCoin(grow.cost);
		}

		// Only the first positive reward field in this order is granted, so a node with both money
		// and story gives only money. An exceed reward also adds grow.exceed to skill_lv.
		if ( 0 < grow.money ) {
			ud.AddMoney(grow.money);
		} else if ( 0 < grow.dia ) {
			ud.AddCoin(grow.dia);
		} else if ( 0 < grow.story ) {
			ud.GetCharaStory(grow.story);
		} else if ( 0 < grow.voice ) {
			ud.GetCharaVoice(grow.voice);
		} else if ( 0 < grow.recipe ) {
			ud.GetRecipe(grow.recipe);
		} else if ( 0 < grow.exceed ) {
			exceed = true;
			skill_lv += grow.exceed;
		}
		// The id is recorded after payment, which makes GrowCount treat this node as done.
		grow_ids.Add( grow_id );

		return true;
	}

	public void LoadGrow(int grow_id, MCardGrow.One grow = null) {
		if (grow == null) {
			grow = MCardGrow.Create(card_id).Get(grow_id);
			if (grow == null) {
				return ;
			}
		}
		UserData ud = UserData.Get();

		// The exceed reward sets the flag but leaves skill_lv as loaded.
		if ( 0 < grow.story ) {
			ud.GetCharaStory(grow.story);
		} else if ( 0 < grow.voice ) {
			ud.GetCharaVoice(grow.voice);
		} else if ( 0 < grow.recipe ) {
			ud.GetRecipe(grow.recipe);
		} else if ( 0 < grow.exceed ) {
			exceed = true;
		}
		grow_ids.Add( grow_id );
	}

	/// <summary>
	/// 強化可能な個数
	/// </summary>
	public int GrowCount(MCardGrow mCardGrow = null){
		if( mCardGrow == null ){
			mCardGrow = MCardGrow.Create( card_id );
		}
		UserData ud = UserData.Get();

		int count = 0;
		foreach( var pair in mCardGrow.dict ){
			MCardGrow.One one = pair.Value;

			if( grow_ids.Contains( one.grow_id ) ){
				continue;
			}
			// A node that has a parent is counted only once that parent is in grow_ids.
			if( 0 < one.parent && !grow_ids.Contains( one.parent ) ){
				continue;
			}
			bool flag = true;
			// All three sizes are checked, and a zero need passes whenever the stock is not
			// negative; coin cost is not considered here.
			for (int i = 1; i <= 3; i++) {
				if (ud.haveJewel.JewelNum (i) < one.jewel [i - 1]) {
					flag = false;
					break;
				}
			}
			if( flag ){
				count++;
			}
		}
		return count;
	}
}
}
