/*
 * Holds the player's whole game state in one UserData instance. CreateInstance builds an empty
 * object and Get returns it. Either Init then fills it from the login JSON, or TutorialLoad fills
 * it from the master data's initial values. Both loaders set masterData_, which many methods read,
 * so one of them must run before those methods are used. The nested types model card decks, dance
 * clients, events and audio settings, while the class groups inventories, levels, story unlocking,
 * skill-dance state, dance clients, events, gifts and login bonuses. Level-ups and story reads
 * feed back into short-story unlocking, and skill factors summed from the dancing deck raise food
 * rewards during an effective dance and shorten material cooking times until they are reset.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;	// List
using System;
using System.Linq;
using jp_co_norterix_data;

namespace VelteRo {
	/// <summary>
	/// The constructor is private, so the only instance is the one CreateInstance stores in
	/// userData_; the nested types below are holders used by its members.
	/// </summary>
	public class UserData {
	//(public static readonly) begin
		public static class MessageType {
			/// <summary>
			/// String keys for user message types; UserMessage takes such a key, returns the user's
			/// own text if set, and otherwise falls back to the master default for that key.
			/// </summary>
			public static readonly string IN      = "comment_in";
			public static readonly string OUT     = "comment_out";
			public static readonly string WAIT    = "comment_wait";
			public static readonly string EAT     = "comment_eat";
			public static readonly string FULL    = "comment_full";
		}
	//(public static readonly) end
	//(public) begin
		public class AddFoodResult {
			/// <summary>
			/// Accumulates flat and percentage bonuses for money and experience. AddSkillFactor
			/// calls AddResult once per matching skill, so several cards aimed at the same food or
			/// group add up; for example, two skills with exp_rate 10 and 15 give exp_rate 25.
			/// </summary>
			public AddFoodResult() {
				money     = 0;
				money_rate= 0.0f;
				exp       = 0;
				exp_rate  = 0.0f;
			}
			public int   money     { get; private set; }
			public float money_rate{ get; private set; }
			public int   exp       { get; private set; }
			public float exp_rate  { get; private set; }
			public void AddResult(int _money, float _money_rate, int _exp, float _exp_rate) {
				money      += _money;
				money_rate += _money_rate ;
				exp        += _exp;
				exp_rate   += _exp_rate;
			}
		}
		/// <summary>
		/// Sums cooking-time cuts for one food material: second is a flat number of seconds and
		/// second_rate a percentage, both read by SkillEffectedFoodMaterialCreateTime.
		/// </summary>
		public class QuickFoodMat {
			public QuickFoodMat() {
				second      = 0;
				second_rate = 0.0f;
			}
			public int second     { get; private set; }
			public float second_rate { get; private set; }
			public void AddSecond(int _second, float _second_rate) {
				second      += _second;
				second_rate += _second_rate;
			}
		}
		/// <summary>
		/// Six card ids indexed by DeskSlot, where an id of 0 or less marks an empty slot. SetCard
		/// keeps each character at most once among the three main slots and at most once among the
		/// three support slots. The two groups are checked separately, so one character can sit in
		/// both.
		/// </summary>
		public class CardDeck {
			private int[]      cards;
			private int[]      supports;
			public CardDeck() {
				// Only cards is allocated, with DeskSlot.MAX entries that all start at 0, so every
				// slot starts empty.
				cards = new int[DeskSlot.MAX];
			}
			public string name { get; set; }
			/// <summary>
			/// Unlike SetCard this has no range check; a slot outside the array throws from the
			/// index.
			/// </summary>
			public int GetCard(int slot) {
				return cards[slot];
			}
			public int center {
				get {
					return GetCard(DeskSlot.CENTER);
				}
			}
			public int left{
				get {
					return GetCard(DeskSlot.LEFT);
				}
			}
			public int right{
				get {
					return GetCard(DeskSlot.RIGHT);
				}
			}
			public int support1{
				get {
					return GetCard(DeskSlot.SUPPORT1);
				}
			}
			public int support2{
				get {
					return GetCard(DeskSlot.SUPPORT2);
				}
			}
			public int support3{
				get {
					return GetCard(DeskSlot.SUPPORT3);
				}
			}
			/// <summary>
			/// Returns the three main cards in MainCards order followed by support1 to support3.
			/// With the default leftStart=false the list index equals the DeskSlot number (0
			/// center, 1 left, 2 right, 3 to 5 supports), and StartSkillDance relies on this when
			/// it uses the index as a danceDeck key.
			/// </summary>
			public List<int> AllCards(bool leftStart = false) {
				List<int> allCards = MainCards(leftStart);
				allCards.Add(support1);
				allCards.Add(support2);
				allCards.Add(support3);
				return allCards;
			}
			/// <summary>
			/// Builds a new list on each call, so callers may change it freely; leftStart swaps
			/// only the first two entries, giving left, center, right instead of center, left,
			/// right.
			/// </summary>
			public List<int> MainCards(bool leftStart = false) {
				List<int> mainCards = new List<int>();
				if (leftStart) {
					mainCards.Add(left);
					mainCards.Add(center);
					mainCards.Add(right);
				} else {
					mainCards.Add(center);
					mainCards.Add(left);
					mainCards.Add(right);
				}
				return mainCards;
			}
			public List<int> SupportCards() {
				List<int> suppCards = new List<int>();
				suppCards.Add(support1);
				suppCards.Add(support2);
				suppCards.Add(support3);
				return suppCards;
			}
			/// <summary>
			/// Places card_id into slot. If a card of the same character is already in the same
			/// group, the two cards are moved around instead of the character being duplicated.
			/// </summary>
			public void SetCard(int slot, int card_id) {
				// Slots outside 0 to MAX-1 are ignored without any change.
				if (slot < 0 || DeskSlot.MAX <= slot) {
					return;
				}
				// Setting the card already in the slot changes nothing, and the return also keeps
				// the swap search below from running against itself.
				if (cards[slot] == card_id) {
					return;
				}
				// An id of 0 or less skips the character search and falls through to the plain
				// assignment, which clears the slot.
				if (0 < card_id) {
					MCard mCard = MasterData.Get().mCard;
					int chara_id = mCard.Get(card_id).chara_id;

					// Slots below DANCER_MAX are main slots and the rest are support slots; only
					// the group of the target slot is searched for the same character.
					if (slot < DeskSlot.DANCER_MAX) {
						// メインスロットの中にいるかどうかです。
						for (int i = 0; i < DeskSlot.DANCER_MAX; i++) {
							if (cards[i] <= 0) { continue; }
							int have_chara_id = mCard.Get(cards[i]).chara_id;
							if (have_chara_id == chara_id) {
								// メインスロットにセットされているので入替えます
								// ただしセンターが空のときに入れ替えるのは禁止
								if (cards[slot] <= 0 && i == DeskSlot.CENTER) { return; }
								// Example: center holds card 11 of character 1 and left is empty.
								// SetCard(LEFT, 12), where card 12 is also character 1, returns on
								// the line above, so the center is never emptied. If left held
								// card 13 instead, this swap puts 13 in the center and 12 on the
								// left.
								cards[i] = cards[slot];
								cards[slot] = card_id;
								return;
							}
						}
					} else {
						// サポートスロットの中にいるかどうかです。
						for (int i = DeskSlot.SUPPORT1; i < DeskSlot.MAX; i++) {
							if (cards[i] <= 0) { continue; }
							int have_chara_id = mCard.Get(cards[i]).chara_id;
							if (have_chara_id == chara_id) {
								// Support slots swap without the center restriction; if the target
								// slot was empty, the other support slot becomes empty.
								cards[i] = cards[slot];
								cards[slot] = card_id;
								return;
							}
						}
					}
				}
				// Reached for empty ids and for characters not yet in the target group.
				cards[slot] = card_id;
			}
			public void SetCenter(int card_id) {
				SetCard(DeskSlot.CENTER, card_id); 
			}
			public void SetLeft(int card_id) {
				SetCard(DeskSlot.LEFT, card_id);
			}
			public void SetRight(int card_id) {
				SetCard(DeskSlot.RIGHT, card_id);
			}
			public void SetSupport1(int card_id) {
				SetCard(DeskSlot.SUPPORT1, card_id);
			}
			public void SetSupport2(int card_id) {
				SetCard(DeskSlot.SUPPORT2, card_id);
			}
			public void SetSupport3(int card_id) {
				SetCard(DeskSlot.SUPPORT3, card_id);
			}
			/// <summary>
			/// True when any of the six slots holds a card of this character, main or support.
			/// </summary>
			public bool IsSetChara(int chara_id) {
				return (0 < GetCharaCard(chara_id));
			}
			/// <summary>
			/// Scans slots in array order (center, left, right, then supports) and returns the
			/// first card of the character. Empty slots are skipped before the master lookup, and 0
			/// means none was found.
			/// </summary>
			public int GetCharaCard(int chara_id) {
				MCard mMCard = MasterData.Get().mCard;
				foreach (int card_id in cards) {
					if (0 < card_id) {
						if (mMCard.Get(card_id).chara_id == chara_id) {
							return card_id;
						}
					}
				}
				return 0;		// 無い場合は 0 を返しますので注意。
			}
		//(static) begin
			public static class DeskSlot {
				/// <summary>
				/// Slot indices into CardDeck.cards. DANCER_MAX is both the number of main slots
				/// and the first support index, and MAX is the total slot count and the array
				/// length.
				/// </summary>
				public static readonly int CENTER         = 0;
				/// <summary>
				/// For the defined values this matches slot &lt; DANCER_MAX; support slots and
				/// unknown numbers give false.
				/// </summary>
				public static bool IsMain(int slot) {
					if (slot == CENTER) { return true; }
					if (slot == LEFT)   { return true; }
					if (slot == RIGHT)  { return true; }
					return false;
				}
				public static readonly int LEFT           = 1;
				public static readonly int RIGHT          = 2;
				public static readonly int SUPPORT1       = 3;
				public static readonly int SUPPORT2       = 4;
				public static readonly int SUPPORT3       = 5;
				public static readonly int DANCER_MAX     = 3;
				public static readonly int MAX            = 6;
			}
		//(static) end
		}
		/// <summary>
		/// One client slot on the dance screen. A client_id of 0 means the slot is free, which
		/// UpdateDanceClient and AddDanceClient test for.
		/// </summary>
		public class DanceClient {
			public DanceClient(int _client_id, bool _is_apper = false) {
				client_id  = _client_id;
				is_apper   = _is_apper;
				is_touch   = false;
				is_drop    = false;
			}
		//(public) begin		
			public int  client_id  { get; private set; }
			public bool is_apper;
			public bool is_touch;
			public bool is_drop;
			/// <summary>
			/// Returns the slot to the free state with every flag off; otherwise client_id cannot
			/// change after construction because its setter is private.
			/// </summary>
			public void Clear() {
				client_id  = 0;
				is_apper   = false;
				is_touch   = false;
				is_drop    = false;
			}
		//(public) end
		}
		/// <summary>
		/// For each supporting character, holds the client id that stands for it and a countdown.
		/// AddDanceClient prefers this client once count reaches 0, and TapDanceClient resets or
		/// lowers count.
		/// </summary>
		public class ClientCharaCount {
			public ClientCharaCount(int _chara_id, int _client_id, int _count) {
				chara_id = _chara_id;
				client_id= _client_id;
				count    = _count;
			}
			public int  chara_id { get; private set; }
			public int  client_id { get; private set; }
			public int  count;
		}
		/// <summary>
		/// Tracks count pending clients of one kind for an event, of which apper_count have been
		/// shown; DisapperCount gives the number not yet shown.
		/// </summary>
		public class DanceEventClient {
			public DanceEventClient(int _count) {
				count = _count;
				apper_count = 0;
			}
			public int count { get; private set; }
			public int apper_count { get; private set; }
			public int DisapperCount() {
				return count - apper_count;
			}
			/// <summary>
			/// Replaces count with the server value and passes apper_count through Util.SmallOf
			/// with the new count.
			/// </summary>
			public void SetCount(int _count) {
				count = _count;
				apper_count = Util.SmallOf(count, apper_count);
			}
			/// <summary>
			/// Add raises only count; apper_count stays as it is, so the added clients start as not
			/// shown.
			/// </summary>
			public void Add(int _count = 1) {
				count += _count;
			}
			public void Apper(int _apper_count = 1) {
				// Marks clients as shown by raising apper_count, combined with count through
				// Util.SmallOf.
				apper_count = Util.SmallOf(count, apper_count + _apper_count);
			}
			/// <summary>
			/// Lowers both counters by the same amount, and each result goes through Util.LargeOf
			/// with 0.
			/// </summary>
			public void Erase(int _count = 1) {
				count = Util.LargeOf(0, count - _count);
				apper_count = Util.LargeOf(0, apper_count - _count);
			}
		}
		/// <summary>
		/// Shared state of a timed event: a point total plus the master record mEvent, whose start,
		/// end and trade-end dates decide availability. Subclasses set mEvent in their
		/// constructors, and IsOpen and IsTrade read it.
		/// </summary>
		public class EventBase {
		//(protected) begin		
			protected MEvent.One mEvent;
		//(protected) end
		//(public) begin		
			public EventBase() {
			}
			public int event_id  { get; protected set; }
			public int event_point  { get; protected set; }
			/// <summary>
			/// Points are not limited in either direction; SubEventPoint can take the total below
			/// zero.
			/// </summary>
			public void AddEventPoint(int point) {
				event_point += point;
			}
			public void SubEventPoint(int point) {
				event_point -= point;
			}
			/// <summary>
			/// Checks against new Date(), which the other overload then compares with the master
			/// dates.
			/// </summary>
			public bool IsOpen() {
				return IsOpen(new Date());
			}
			/// <summary>
			/// Passes unless date &lt; start_date or end_date &lt; date, so the window runs from
			/// start_date through end_date.
			/// </summary>
			public bool IsOpen(Date date){
				if (date < mEvent.start_date) { return false; }
				if (mEvent.end_date < date) { return false; }
				return true;
			}
			public bool IsTrade() {
				return IsTrade(new Date());
			}
			/// <summary>
			/// Same shape as IsOpen, but trade_end_date is the upper bound, so trading has its own
			/// closing time.
			/// </summary>
			public bool IsTrade(Date date){
				if (date < mEvent.start_date) { return false; }
				if (mEvent.trade_end_date < date) { return false; }
				return true;
			}
		//(public) end
		}
		/// <summary>
		/// Dance event progress: along with points it keeps the time of the last client sync and
		/// the pending clients per client id.
		/// </summary>
		public class EventDance : EventBase {
			//(public) begin		
			public EventDance(jp_co_norterix_data.JSON2Object json) {
				// Builds from a server JSON object. The event id is read first because the master
				// lookup needs it.
				event_id       = json.getInt("event_id");
				mEvent         = MasterData.Get().mEvent.Get(event_id);

				event_point    = json.getInt("event_point");
				last_date      = new Date(json.getString("last_date"));
				client         = new Dictionary<int, DanceEventClient>();

				var array = json.getJSON2Array("client");
				for (int i = 0; i < array.size(); i++) {
					var json_client = array.getJSON2Object(i);
					int client_id = json_client.getInt("client_id");
					int count     = json_client.getInt("count");

					// A repeated client_id in the array replaces the earlier entry rather than
					// adding to it.
					client[client_id] = new DanceEventClient(count);
				}
			}
			/// <summary>
			/// Fresh state for an event with no server record: zero points, no clients, and
			/// last_date set to now.
			/// </summary>
			public EventDance(int _event_id) {
				event_id       = _event_id;
				mEvent         = MasterData.Get().mEvent.Get(event_id);

				event_point    = 0;
				last_date      = new Date();
				client         = new Dictionary<int, DanceEventClient>();
			}
			public Date last_date { get; private set; }
			public Dictionary<int, DanceEventClient> client { get; private set; }
			public void UpdateDate(Date date) {
				last_date = date;
			}
			/// <summary>
			/// True once more than client_interval + 5 seconds have passed since last_date.
			/// Example: last_date at tick 1000 with client_interval 60 gives true when the current
			/// tick exceeds 1065.
			/// </summary>
			public bool IsUpdate() {
				return (last_date.TickSecond() + mEvent.client_interval + 5) < new Date().TickSecond();
			}
			/// <summary>
			/// Sums count over every client id, whether shown or not.
			/// </summary>
			public int Total() {
				int total = 0;
				foreach (var sclient in client) {
					total += sclient.Value.count;
				}
				return total;
			}
			/// <summary>
			/// Adds to an existing entry or creates one; Init uses this to merge login data into
			/// the events it pre-created from master data.
			/// </summary>
			public void AddDanceEventClient(int client_id, int count) {
				if (client.ContainsKey(client_id)) {
					client[client_id].Add(count);
				} else {
					client[client_id] = new DanceEventClient(count);
				}
			}
			/// <summary>
			/// A tap removes clients through Erase; unknown client ids are ignored instead of
			/// creating an entry.
			/// </summary>
			public void TapDanceEventClient(int client_id, int count = 1) {
				if (client.ContainsKey(client_id)) {
					client[client_id].Erase(count);
				}
			}
			/// <summary>
			/// Overwrites from the server: existing entries take the new count through SetCount,
			/// and missing ones are created.
			/// </summary>
			public void MatchDanceEventClient(int client_id, int count) {
				if (client.ContainsKey(client_id)) {
					client[client_id].SetCount(count);
				} else {
					client[client_id] = new DanceEventClient(count);
				}
			}
			//(public) end
		}
		/// <summary>
		/// Cooking event state: only points and the master dates, with no client tracking.
		/// </summary>
		public class EventCook : EventBase {
			//(public) begin		
			public EventCook(jp_co_norterix_data.JSON2Object json) {
				event_id       = json.getInt("event_id");
				mEvent         = MasterData.Get().mEvent.Get(event_id);
				event_point    = json.getInt("event_point");
			}
			public EventCook(int _event_id) {
				event_id       = _event_id;
				mEvent         = MasterData.Get().mEvent.Get(event_id);
				event_point    = 0;
			}
			//(public) end
		}
		/// <summary>
		/// User options. The *_scale fields are integer steps starting at 10, and the float
		/// properties below convert them for the sound mixer.
		/// </summary>
		public class Config {
			public bool notice_event;
			public bool notice_kitchen;
			public int bgm_volume_scale = 10;
			public int se_volume_scale = 10;
			public int voice_volume_scale = 10;
			public bool use_emote = true;
			public Config() { }
			/// <summary>
			/// BGM uses a smaller multiplier than SE and voice: scale 10 gives 25 here but 100 for
			/// se_volume and voice_volume.
			/// </summary>
			public float bgm_volume {
				get {
					return bgm_volume_scale * 2.5f;
				}
			}
			public float se_volume {
				get {
					// The integer product is converted to float on return, so scale 10 gives
					// 100.0.
					return se_volume_scale * 10;
				}
			}
			public float voice_volume {
				get {
					return voice_volume_scale * 10;
				}
			}
			/// <summary>
			/// Divides by 100, which at the default scales gives 0.25 for BGM and 1.0 for SE and
			/// voice.
			/// </summary>
			public float bgm_volume_rate {
				get {
					return bgm_volume / 100;
				}
			}
			public float se_volume_rate {
				get {
					return se_volume / 100;
				}
			}
			public float voice_volume_rate {
				get {
					return voice_volume / 100;
				}
			}
		}
	//(public) end
		private static UserData userData_ = null;
	//(private) begin
		private         MasterData		masterData_;
		/// <summary>
		/// Backing field of the profile property; when it is null or empty, the getter returns the
		/// master default.
		/// </summary>
		private string      profile_;		// ユーザのプロフィール
		/// <summary>
		/// Orders still needed before a skill dance is allowed. ResetSkillDanceGauge sets it to the
		/// level's maximum, AddSkillDanceGauge counts it down, and CanSkillDance requires it to be
		/// 0 or less.
		/// </summary>
		private int         danceOrderCount_;
		/// <summary>
		/// Seconds left before UpdateDanceClient fills a free dance-client slot;
		/// SetDanceClientTimer refills it with a random delay.
		/// </summary>
		private float       danceClientTimer_;
		
		// ユーザメッセージ(コメント)
		//   system.txt のコメントとして表示されます
		private Dictionary<string, string> userMessages_ = new Dictionary<string, string>();

			// アバターの選択履歴
		private List<int>	avatarHistory_   = new List<int>();

		// 作成回数(料理レシピごと)
		private Dictionary<int, int> foodCreateCount_ = new Dictionary<int, int>();	
		// 拡張料理レシピです。
		private List<int>	extendRecipe_ = new List<int>();
		// 料理レシピの選択履歴
		private List<int>	foodHistory_ = new List<int>();
		
		// 厨房ごとの在庫数
		private Dictionary<int, int> kitchenStock_ = new Dictionary<int, int>();

		// インテリア選択履歴
		private List<int>	interiorHistory_ = new List<int>();

		// スキルダンスの終了時刻
		private Date skillDancePlayEnd = new Date();
	#region キャラクター図鑑
		// メインストーリ識別番号のリスト
		private List<int> readMainStories_      = new List<int>();
		// オープン中のショートストーリ識別番号のリスト
		private List<int> openShortStories_     = new List<int>();
		// 既読のショートストーリ識別番号のリスト
		private List<int> readShortStories_     = new List<int>();
		// カードストーリーも同じ
		private List<int> openCardStories_      = new List<int>();
		/// <summary>
		/// Card and event stories each keep an open list and a read list; the Read methods take an
		/// id out of the open list when they add it to the read list.
		/// </summary>
		private List<int> readCardStories_      = new List<int>();
		// イベントストーリー
		private List<int> openEventStories_     = new List<int>();
		private List<int> readEventStories_     = new List<int>();
	#endregion
	#region クライアント
		// ユニーククライアントユーザ
		private Dictionary<int, ClientUser> clientUser_ = new Dictionary<int, ClientUser>();
	#endregion
		/// <summary>
		/// When false, UpdateDanceClient returns at once, pausing random client arrivals.
		/// </summary>
		public bool danceClientRun = true;
		
	#region ログインボーナス
		/// <summary>
		/// Queue of (login bonus id, day) pairs; IsExistLoginBonus reports the front entry and
		/// RemoveLoginBonus drops it.
		/// </summary>
		List<KeyValuePair<int,int>> loginBonus = new List<KeyValuePair<int, int>>();
	#endregion

		/// <summary>
		/// Only allocates empty containers and defaults. masterData_ stays unset here, so nothing
		/// that reads master data may run until Init or TutorialLoad.
		/// </summary>
		private UserData() {
			uid              = string.Empty;
			udid             = string.Empty;
			user_name        = string.Empty;
			heroine_name     = "由梨"; // テストコード
			profile          = string.Empty;
			birthday         = 101;
			user_code        = string.Empty;
			token            = string.Empty;
			issue_code       = string.Empty;


		// プレイヤーアバター番号が何つけているのか保持しているリスト。
			equipPlayerAvatar = new Dictionary<int, int>();
			// Every avatar type from MIN to MAX gets an entry of 0, because SetPlayerAvatar
			// rejects types that have no key.
			for (int i = MAvatar.Type.MIN; i <= MAvatar.Type.MAX; i++) {
				equipPlayerAvatar[i] = 0;
			}

			// プレイヤーがもっているアイテム。
			haveItem = new Dictionary<int, HaveItem>();

			// キャラクタの音声
			charaVoice      = new List<int>();
			// キャラクタの立ち絵
			charaStill      = new List<int>();
			// キャラクタのストーリー
			charaStory      = new List<int>();

			// giftItem is created only here; LoadGift clears and refills this same dictionary.
			giftItem             = new Dictionary<int, GiftItem>();

			// ユーザーの初期設定
		// ▼厨房▼
			selectKitchen        = 0;
			orderFood            = 0;
		// ▲厨房▲


			// ダンスに関する初期設定
			danceDeck            = new Dictionary<int, KeyValuePair<int, int>>();
			danceDeckCharaIDs    = new List<int>();
			VR_Position          = new Position(6, 6);
			config = new Config();
			// danceDeck and danceDeckCharaIDs are created just above, so the Clear calls in
			// FinishSkillDance and SetDanceResult have lists to work on. InitDanceDropJewel needs
			// no master data, so it can run here.
			InitDanceDropJewel();
		}

		/// <summary>
		/// Returns null until CreateInstance has run.
		/// </summary>
		public static UserData Get() {
			return UserData.userData_;
		}
		/// <summary>
		/// Replaces any previous instance, discarding all of its state.
		/// </summary>
		public static void CreateInstance() {
			UserData.userData_ = new UserData();
		}
		/// <summary>
		/// Rebuilds state from the login JSON, and the order matters. masterData_ is set first.
		/// Interiors load before the area settings that take haveInterior. The jewel and
		/// dance-client tables exist before the support counts are applied, and the event
		/// dictionaries and eventPrize exist before event and collection rows use them.
		/// captureTarget exists before the short-story checks, and charaLvupInfo is created last,
		/// so AddCharaExp cannot work before Init finishes.
		/// </summary>
		public void Init (jp_co_norterix_data.JSON2Object json) {
			masterData_            = MasterData.Get();

			user_name              = json.getString("name");
			heroine_name           = json.getString("sname");
			playerLv               = json.getInt("lv");
			playerExp              = json.getInt("exp");
			money                  = json.getInt("money");
			coin                   = json.getInt("dia");
			selectCardDeckIdx      = json.getInt("deck_slot");
			profile                = json.getString("profile");
			birthday               = json.getInt("birthday");
			user_code              = json.getString("user_code");

			// デフォルトの名前に対応します。
			// (文字列は system.txt にあります)
			if (string.Empty == user_name) {
				// The server sends empty strings for values the player never set; master defaults
				// then replace the name, the heroine name and the profile.
				user_name = masterData_.mMessageType.GetUserName().default_message;
			}
			// デフォルトの「ヒロイン」に対応します。
			if (string.Empty == heroine_name) {
				heroine_name =  masterData_.mMessageType.GetHeroineName().default_message;
			}
			// デフォルトのプロフに対応します。
			// (文字列は system.txt にあります)
			if (string.Empty == profile) {
				profile = masterData_.mMessageType.GetProfile().default_message;
			}


		// ▼料理▼
			// 作成回数
			haveFood         = new Dictionary<int, HaveItem>();
			favFood          = new List<int>();
			JSON2Array json_food_array = json.getJSON2Array("food");
			if (json_food_array != null) {
				for (int i = 0; i < json_food_array.size(); i++) {
					JSON2Object json_food     = json_food_array.getJSON2Object(i);
					int food_id   = json_food.getInt("food_id");
					int count     = json_food.getInt("count");
					// Only positive counts become owned entries, but creation counts and
					// favourites are still recorded for foods with no stock.
					if (0 < count) {
						haveFood[food_id] = new HaveItem(food_id, count);
					}
					int create_cnt= json_food.getInt("create_cnt");
					if (0 < create_cnt) {
						foodCreateCount_[food_id] = create_cnt;
					}
					// fav
					if (0 < json_food.getInt("fav")) {
						favFood.Add(food_id);
					}
				}
			}
		// ▲料理▲

			haveFoodMaterial     = new Dictionary<int, HaveItem>();
			JSON2Array json_array = json.getJSON2Array("food_mat");
			if (json_array != null) {
				for (int i = 0; i < json_array.size(); i++) {
					JSON2Object json_food_mat     = json_array.getJSON2Object(i);
					int food_mat_id   = json_food_mat.getInt("item_id");
					int count         = json_food_mat.getInt("count");
					if (0 < count) {
						haveFoodMaterial[food_mat_id] = new HaveItem(food_mat_id, count);
					}
				}
			}
			// インテリアもち初期化
			haveInterior = new HaveInterior();
			{
				// Owned interior counts are registered first; the room setup below then takes
				// pieces from this stock through haveInterior.Use.
				JSON2Array json_deck_interior = json.getJSON2Array("interior");
				if (json_deck_interior != null) {
					for (int r = 0; r < json_deck_interior.size(); ++r) {
						JSON2Object json_interior = json_deck_interior.getJSON2Object(r);

						// JSON パースしています。
						int interior_id = json_interior.getInt("item_id");
						int stock       = json_interior.getInt("count");

						// 所有インテリア情報を設定します。
						haveInterior.Add(interior_id, stock, false);
					}
				}
			}

			// 各エリアの初期化です。
			shopSetting = new AreaSetting(haveInterior, AreaSetting.AreaMode.SHOP);
			// Both areas share the same haveInterior, so pieces placed in the shop and in the
			// kitchen come from one pool.
			kitchenSetting = new AreaSetting(haveInterior, AreaSetting.AreaMode.KITCHEN);

			{
				MUtility mUtility       = masterData_.mUtility;
				JSON2Object json_room   = json.getJSON2Object("room");
				int stage_id            = (int)json_room.getInt("stage_id");
				int wall_id             = (int)json_room.getInt("wall_id");
				int floor_id            = (int)json_room.getInt("floor_id");
				int door_id             = (int)json_room.getInt("door_id");
				int size_max            = (int)json_room.getInt("size_max");
				int size_x              = (int)json_room.getInt("size_x");
				int size_z              = (int)json_room.getInt("size_z");
				int kitchen_wall_id     = (int)json_room.getInt("kitchen_wall_id");
				int kitchen_floor_id    = (int)json_room.getInt("kitchen_floor_id");
				shopBgInterior          = (int)json_room.getInt("background_id");
				// リソース補正。
				if (kitchen_wall_id <= 0) {
					// An id of 0 or less means the server sent no choice; the kitchen wall and
					// floor and the shop background then come from mUtility.
					kitchen_wall_id = mUtility.kitchen_wall_id;
				}
				if (kitchen_floor_id <= 0) {
					kitchen_floor_id = mUtility.kitchen_floor_id;
				}
				// リソース補正。
				if (shopBgInterior <= 0) {
					shopBgInterior = mUtility.shop_bg;
				}

				// The maximum size is set before the actual size. The kitchen size is not taken
				// from the server but from mUtility.
				shopSetting.ResizeMax(size_max).Resize(size_x, size_z);
				shopSetting.SetStageID(stage_id).SetAreaWallID(wall_id).SetAreaFloorID(floor_id).SetDoorID(door_id);
				kitchenSetting.Resize(mUtility.kitchen_size_x, mUtility.kitchen_size_z);
				kitchenSetting.SetAreaWallID(kitchen_wall_id).SetAreaFloorID(kitchen_floor_id);

				// 各インテリア初期値を設定しています。
				haveInterior.Use(stage_id, 1);
				// The stage, wall, floor and door each take one piece of owned stock, as does each
				// placed item below.
				haveInterior.Use(wall_id, 1);
				haveInterior.Use(floor_id, 1);
				haveInterior.Use(door_id, 1);
				JSON2Array json_shop_interior  = json_room.getJSON2Array("items");
				if (json_shop_interior != null) {
					for (int do_t = 0; do_t < json_shop_interior.size(); ++do_t) {
						JSON2Object json_item = json_shop_interior.getJSON2Object(do_t);

						// JSON パースしています。
						int item_id           = (int)json_item.getInt("item_id");	// 識別番号
						MInterior.One mItem = masterData_.mInterior.Get(item_id);
						// Items unknown to the master data are skipped entirely, including the Use
						// call, so they take no stock.
						if (mItem == null) { continue; }

						int xx            = (int)json_item.getInt("x");
						int zz            = (int)json_item.getInt("z");
						int r             = (int)json_item.getInt("r");

						// r が 100 以上なら厨房のインテリアです。
						if (r < 100) {
							// Rotation values of 100 and above mark kitchen placement. Example: r
							// = 102 puts the item in the kitchen with rotation 2, while r = 2 puts
							// it in the shop with rotation 2.
							shopSetting.SetInterior(item_id, xx, zz, r);
						} else {
							kitchenSetting.SetInterior(item_id, xx, zz, r - 100);
						}
						haveInterior.Use(item_id, 1);
					}
				}
			}

			// 攻略キャラの情報をセット。
			captureTarget        = new Dictionary<int, CaptureTarget>();
			{
				JSON2Array json_chara = json.getJSON2Array("chara");
				if (json_chara != null) {
					for (int i = 0; i < json_chara.size(); ++i) {
						JSON2Object json_one = json_chara.getJSON2Object(i);
						int chara_id   = (int)json_one.getInt("chara_id");
						// CaptureTarget parses its own JSON object; a repeated chara_id replaces
						// the earlier one.
						captureTarget[chara_id] = new CaptureTarget(json_one);
					}
				}
			}

			haveCard = new Dictionary<int, HaveCard>();
			JSON2Array json_array_deck_card = json.getJSON2Array("card");
			if (json_array_deck_card != null) {
				for (int i = 0; i < json_array_deck_card.size(); i++) {
					JSON2Object json_card     = json_array_deck_card.getJSON2Object(i);
					int card_id   = json_card.getInt("card_id");
					haveCard[card_id] = new HaveCard(json_card);
				}
			}

			// The deck count comes from master data. All decks are created empty first, so decks
			// missing from the JSON stay empty and unnamed.
			cardDeckMax = masterData_.mUtility.card_deck_max;

			// それぞれを ユーザーデータに登録していきます。
			cardDecks       = new List<CardDeck>();
			for (int i = 0; i < cardDeckMax; i++) {
				cardDecks.Add(new CardDeck());
			}

			json_array = json.getJSON2Array("deck");
			// Reads at most cardDeckMax entries, but places each one by its slot field rather than
			// by its array position.
			for (int i = 0; i < json_array.size() && i < cardDeckMax; i++) {
				JSON2Object json_one    = (JSON2Object)json_array.getJSON2Object(i);

				int deck_id         = json_one.getInt("slot");
				CardDeck deck       = cardDecks[deck_id];

				deck.name           = json_one.getString("name");
				// デフォルトの名前に対応します。
				// (文字列は system.txt にあります)
				if (string.Empty == deck.name) {
					// The default name is a format string filled with the 1-based slot number, so
					// slot 0 becomes deck 1.
					deck.name = string.Format(masterData_.mMessageType.GetDeckName().default_message, deck_id + 1);
				}

				// These calls go through SetCard, so its character rule applies while loading, in
				// the order center, left, right, then supports. Example: if center and left hold
				// cards of the same character, the left card is dropped because the center is set
				// first.
				deck.SetCenter(json_one.getInt("center"));
				deck.SetLeft(json_one.getInt("left"));
				deck.SetRight(json_one.getInt("right"));
				deck.SetSupport1(json_one.getInt("support1"));
				deck.SetSupport2(json_one.getInt("support2"));
				deck.SetSupport3(json_one.getInt("support3"));
			}

			// プレイヤーのアバター関連です。

			// アバターのリストを最初に作る。
			havePlayerAvatar = new List<int>();
			favAvatar        = new List<int>();
			JSON2Array json_ar = json.getJSON2Array("avatar");
			for (int i = 0; i < json_ar.size(); i++) {
				JSON2Object json_one    = (JSON2Object)json_ar.getJSON2Object(i);

				int item_id         = json_one.getInt("item_id");
				havePlayerAvatar.Add(item_id);

				// お気に入りの処理。
				if (0 < json_one.getInt("fav")) {
					favAvatar.Add(item_id);
				}
			}
			// 着ているアバター(プレイヤー)
			equipPlayerAvatar = new Dictionary<int, int>();
			// The dictionary is recreated with every type at 0, replacing the constructor's,
			// before the equipped set is applied.
			for (int i = MAvatar.Type.MIN; i <= MAvatar.Type.MAX; i++) {
				equipPlayerAvatar[i] = 0;
			}

			// JSON で読み込む。
			JSON2Object json_set = json.getJSON2Object("set_avatar");
			SetPlayerAvatar(MAvatar.Type.TOP, json_set.getInt("top"));
			SetPlayerAvatar(MAvatar.Type.BOTTOM, json_set.getInt("bottom"));
			SetPlayerAvatar(MAvatar.Type.HAIR, json_set.getInt("hair"));
			SetPlayerAvatar(MAvatar.Type.FACE, json_set.getInt("face"));
			SetPlayerAvatar(MAvatar.Type.EYE, json_set.getInt("eye"));

			// ジュエルを準備するところから
			{
				// InitDanceClientChara must run before SetupDanceSupportCnt and
				// SetupDanceClientCnt, which use danceClientCharaCount and danceClientList.
				haveJewel = new HaveJewel();
				InitDanceClientChara();

				JSON2Object json_jewel = json.getJSON2Object("jewel");
				if (json_jewel != null) {
					// AddJewel takes type then size. Types 1, 2 and 3 follow the da, vo and rh
					// keys, and sizes 1, 2 and 3 follow the s, m and l suffixes, the same layout
					// danceDropJewels uses.
					haveJewel.AddJewel(1, 1, json_jewel.getInt("da_s"));
					haveJewel.AddJewel(1, 2, json_jewel.getInt("da_m"));
					haveJewel.AddJewel(1, 3, json_jewel.getInt("da_l"));
					haveJewel.AddJewel(2, 1, json_jewel.getInt("vo_s"));
					haveJewel.AddJewel(2, 2, json_jewel.getInt("vo_m"));
					haveJewel.AddJewel(2, 3, json_jewel.getInt("vo_l"));
					haveJewel.AddJewel(3, 1, json_jewel.getInt("rh_s"));
					haveJewel.AddJewel(3, 2, json_jewel.getInt("rh_m"));
					haveJewel.AddJewel(3, 3, json_jewel.getInt("rh_l"));

					JSON2Array json_support = json_jewel.getJSON2Array("support");
					if (json_support != null) {
						for (int i = 0; i < json_support.size(); i++) {
							JSON2Object json_support_one = json_support.getJSON2Object(i);
							int chara_id = json_support_one.getInt("chara_id");
							int count    = json_support_one.getInt("count");
							SetupDanceSupportCnt(chara_id, count);
						}
					}
					// Fills the first client_cnt dance-client slots as visible; AddDanceClient
					// returns 0 for indices past the slot count.
					SetupDanceClientCnt(json_jewel.getInt("client_cnt"));
				}
			}

			// お客さんを準備します
			{
				// ClientOrder parses the regular shop clients from the client array and the
				// per-character counts from chara_client.
				clientOrder = new ClientOrder();
				clientOrder.SetOrder(json.getJSON2Array("client"));

				clientOrder.SetCharaCnt(json.getJSON2Array("chara_client"));

				// お客さんユーザを準備します
				SetClientUser(json.getJSON2Array("client_user"));
			}

			// 厨房アイテムを準備します
			kitchenItem         = new Dictionary<int, KitchenItem>();
			json_array          = json.getJSON2Array("kitchen");
			if (json_array != null) {
				for (int i = 0; i < json_array.size(); i++) {
					JSON2Object json_kitchen  = json_array.getJSON2Object(i);
					int kitchen_id = (int)json_kitchen.getInt("kitchen_id");
					// The stock limit from the server is stored directly, so KitchenStock will not
					// fall back to the master default for these kitchens.
					kitchenStock_[kitchen_id] = (int)json_kitchen.getInt("max_stock");
					KitchenItem kitchen       = new KitchenItem(kitchen_id);
					JSON2Array json_cook_array = json_kitchen.getJSON2Array("kitchen");
					for (int j = 0; j < json_cook_array.size(); j++) {
						JSON2Object json_cook     = json_cook_array.getJSON2Object(j);
						int food_mat_id= (int)json_cook.getInt("item");
						// Each cooking entry keeps its material id and the end value read as a
						// long, in array order.
						long timer     = (long)json_cook.getLong("end");
						kitchen.cookItem.Add(new CookItem(food_mat_id, timer));
					}
					kitchenItem[kitchen_id]   = kitchen;
				}
			}

			// スキルダンスを準備します
			ResetSkillDanceGauge();
			// Starts from a full countdown and a finished dance; SetDanceResult then overrides the
			// countdown, dance id, deck and drop counts when the JSON has a dance object.
			FinishSkillDance();
			SetDanceClientTimer();
			{
				JSON2Object json_dance = json.getJSON2Object("dance");
				if (json_dance != null) {
					SetDanceResult(json_dance);
				}
			}

			// Event
			eventDance = new Dictionary<int, EventDance>();
			eventCook  = new Dictionary<int, EventCook>();
			eventPrize = new Dictionary<int, int>();
			// Every master event first gets an empty record, so the server points below are added
			// to existing entries. An event flagged as neither dance nor cook gets no record.
			foreach (var evt in masterData_.mEvent.dict) {
				int event_id = evt.Value.event_id;
				if (evt.Value.is_dance) {
					eventDance[event_id] = new EventDance(event_id);
				} else if (evt.Value.is_cook) {
					eventCook[event_id] = new EventCook(event_id);
				}
			}
			
			JSON2Array json_event_array = json.getJSON2Array("event");
			if (json_event_array != null) {
				for (int i = 0; i < json_event_array.size(); i++) {
					JSON2Object json_event     = json_event_array.getJSON2Object(i);
					int event_id   = json_event.getInt("event_id");
					int event_point= json_event.getInt("point");

					MEvent.One mEvent = masterData_.mEvent.Get(event_id);
					// Events missing from the master data get no points, but their trade_prize
					// entries below are still counted.
					if (mEvent == null) {
					} else if (mEvent.is_dance) {
						EventDance evtdance = eventDance[event_id];
						evtdance.AddEventPoint(event_point);
						evtdance.UpdateDate(new Date(json_event.getString("last_date")));
					
						JSON2Array json_event_client = json_event.getJSON2Array("client");
						for (int j = 0; j < json_event_client.size(); j++) {
							JSON2Object json_one = json_event_client.getJSON2Object(j);
							int client_id = json_one.getInt("client_id");
							int count = json_one.getInt("count");
							evtdance.AddDanceEventClient(client_id, count);
						}
					} else  if (mEvent.is_cook) {
						EventCook evtcook = eventCook[event_id];
						evtcook.AddEventPoint(event_point);
					}
					JSON2Array json_event_trade = json_event.getJSON2Array("trade_prize");
					if (json_event_trade != null) {
						for (int j = 0; j < json_event_trade.size(); j++) {
							JSON2Object json_trade = json_event_trade.getJSON2Object(j);
							int prize_id  = json_trade.getInt("prize_id");
							int buy_count = json_trade.getInt("buy_count");
							// GetEventPrize adds buy_count to any count already held for that
							// prize.
							GetEventPrize(prize_id, buy_count);
						}
					}
				}
			}
			readMainStories_.Clear();
			openShortStories_.Clear();
			readShortStories_.Clear();
			charaStill.Clear();
			
			// Collection rows use value1 as the id and value2 as an argument. Main and short story
			// rows mark stories read, card-grow rows load a grow step the card does not have yet,
			// and dance trade rows set the prize count outright.
			JSON2Array json_collection_array = json.getJSON2Array("collection");
			if (json_collection_array != null) {
				for (int i = 0; i < json_collection_array.size(); i++) {
					JSON2Object json_collection = json_collection_array.getJSON2Object(i);
					int type = json_collection.getInt("type");
					int id   = json_collection.getInt("value1");
					int arg  = json_collection.getInt("value2");
					int num  = json_collection.getInt("value3");
					
					if (CollectionType.MAIN_STORY == type) {
						ReadMainStory(id);
					} else if (CollectionType.SHORT_STORY == type) {
						ReadShortStory(id);
					} else if (CollectionType.CARD_GROW == type) {
						// A value2 of 0 means no grow step, so nothing is loaded.
						if (0 < arg) {
							if (haveCard.ContainsKey(id) && !haveCard[id].grow_ids.Contains(arg)) {
								haveCard[id].LoadGrow(arg);
							}
						}
					} else if (CollectionType.EVENT_DANCE_TRADE == type) {
						SetEventPrize(id, arg);
					} else if (CollectionType.EVENT_COOK_TRADE == type) {
					}
				}
			}

			// ストーリ
			readMainStories_.Clear();
			openShortStories_.Clear();
			readShortStories_.Clear();
			openCardStories_.Clear();
			readCardStories_.Clear();
			openEventStories_.Clear();
			readEventStories_.Clear();
			
			// Each story row lists read ids and new ids for one type, and only card and event
			// stories use the new list. Reads are applied first, so OpenCardStory and
			// OpenEventStory skip ids already read.
			JSON2Array json_story_array = json.getJSON2Array("story");
			if (json_story_array != null) {
				for (int i = 0; i < json_story_array.size(); i++) {
					JSON2Object json_story = json_story_array.getJSON2Object(i);
					int type = json_story.getInt("type");
					JSON2Array json_read = json_story.getJSON2Array("read");
					if (ConstData.StoryType.MAIN == type) {
						for (int j = 0; j < json_read.size(); ++j) {
							ReadMainStory(json_read.getInt(j));
						}
					} else if (ConstData.StoryType.SHORT == type) {
						for (int j = 0; j < json_read.size(); ++j) {
							ReadShortStory(json_read.getInt(j));
						}
					} else if (ConstData.StoryType.CARD == type) {
						for (int j = 0; j < json_read.size(); ++j) {
							ReadCardStory(json_read.getInt(j));
						}
					} else if (ConstData.StoryType.EVENT == type) {
						for (int j = 0; j < json_read.size(); ++j) {
							ReadEventStory(json_read.getInt(j));
						}
					}

					JSON2Array json_new = json_story.getJSON2Array("new");
					if (ConstData.StoryType.MAIN == type) {
						// メインはオープンを持ちません。
					} else if (ConstData.StoryType.SHORT == type) {
						// ショートはオープンを持ちません。
					} else if (ConstData.StoryType.CARD == type) {
						for (int j = 0; j < json_new.size(); j++) {
							OpenCardStory(json_new.getInt(j));
						}
					} else if (ConstData.StoryType.EVENT == type) {
						for (int j = 0; j < json_new.size(); j++) {
							OpenEventStory(json_new.getInt(j));
						}
					}
				}
			}

			// カードの成長情報を登録。
			JSON2Array json_card_grow_array = json.getJSON2Array("card_grow");
			// Grow steps per owned card; entries whose card_id is not in haveCard are skipped.
			if (json_card_grow_array != null) {
				for (int i = 0; i < json_card_grow_array.size(); i++) {
					JSON2Object json_card_grow = json_card_grow_array.getJSON2Object(i);
					int chara_id = json_card_grow.getInt("card_id");

					if (!haveCard.ContainsKey(chara_id)) {
						continue;
					}

					JSON2Array json_grow = json_card_grow.getJSON2Array("grow");
					if (json_grow != null) {
						for (int j = 0; j < json_grow.size(); j++) {
							haveCard[chara_id].LoadGrow(json_grow.getInt(j));
						}
					}
				}
			}

			haveItem = new Dictionary<int, HaveItem>();
			JSON2Array json_item_array = json.getJSON2Array("item");
			if (json_item_array != null) {
				for (int i = 0; i < json_item_array.size(); i++) {
					JSON2Object json_one = json_item_array.getJSON2Object(i);
					int item_id = json_one.getInt("item_id");
					int num     = json_one.getInt("count");

					// GetItem adds to any existing stack, so repeated item ids add up.
					GetItem(item_id, num);
				}
			}

			userMessages_.Clear();
			JSON2Object json_comment = json.getJSON2Object("comment");
			if (json_comment != null) {
				// Only message types known to the master data are read from the comment object.
				// Each one is stored even when the server value is empty, and UserMessage then
				// falls back to the default.
				var message_type = masterData_.mMessageType.dict;
				foreach (var item in message_type) {
					string key = item.Value.message_type;
					SetUserMessage(key, json_comment.getString(key));
				}
			}

			JSON2Object json_notify = json.getJSON2Object("notify");
			if (json_notify != null) {
				// If the notify object is missing, both notices are turned off.
				config.notice_event = 0 < json_notify.getInt("event");
				config.notice_kitchen = 0 < json_notify.getInt("prepare");
			} else {
				config.notice_event = false;
				config.notice_kitchen = false;
			}

			// The area objects are refreshed only after every interior placement has been applied.
			shopSetting.UpdateAreaObject();
			kitchenSetting.UpdateAreaObject();

			List<MChara.One> templist = masterData_.mChara.GetTargetList();
			// The first target character becomes the initial selection; element 0 is indexed, so
			// the master data must list at least one target.
			tempSelectChara = templist[0].chara_id;
			// Rebuilds voices, stories and recipes from the card grow steps loaded above, then
			// clears any skill factors.
			CheckOpenCharaCollection();
			ResetSkillFactor();

			// ミキサーボリューム設定
			Sound sound = Sound.Get();
			// Pushes the config volumes to the mixer. Init never reads the volume scales from the
			// JSON, so these are the defaults or values already set on this instance.
			sound.SetVolumeBgm(config.bgm_volume);
			sound.SetVolumeSe(config.se_volume);
			sound.SetVolumeVoice(config.voice_volume);
			
			// ショートストーリはこの段階で生成します
			CheckShortStoryPlayerLv();
			// Together with the player-level check above, this opens short stories only now, after
			// levels and read lists are loaded.
			CheckShortStoryCharaLv();

			charaLvupInfo       = new Dictionary<int, LvupInfo>();
		}

		public string uid { get; set; }
		public string udid { get; set; }
		public int user_id { get; set; }

		public string user_name { get; set; }
		public string heroine_name { get; set; }
		public int birthday { get; set; }
		public string user_code { get; set; }
		public string token { get; set; }
		public string issue_code { get; set; }

		/// <summary>
		/// Falls back to the master default whenever the stored value is null or empty, so setting
		/// an empty string brings back the default.
		/// </summary>
		public string profile {
			get {
				if (profile_ != null && string.Empty != profile_) { return profile_; }
				return MasterData.Get().mMessageType.GetProfile().default_message;
			}
			set {
				profile_ = value;
			}
		}

		/// <summary>
		/// Three-step lookup: a non-empty user value, else the master default for the key, else an
		/// empty string when the key is unknown.
		/// </summary>
		public string UserMessage(string message_type) {
			if (userMessages_.ContainsKey(message_type) && string.Empty != userMessages_[message_type]) {
				return userMessages_[message_type];
			}
			MMessageType.One msg = masterData_.mMessageType.Get(message_type);
			if (msg == null) {
				return string.Empty;
			}
			return msg.default_message;
		}
		/// <summary>
		/// Stores the value as given, including empty strings, which UserMessage then treats as
		/// unset.
		/// </summary>
		public void SetUserMessage(string message_type, string comment) {
			userMessages_[message_type] = comment;
		}

	#region お金
		public int money {get; private set; }
		public int coin  {get; private set; }
		/// <summary>
		/// Add Money the specified add.
		/// </summary>
		/// <param name="add">Add money.</param>
		public int AddMoney(int add)
		{
			// Capped at 9999999: money 9999990 plus 20 becomes 9999999. A negative add is not
			// floored here.
			money += add;
			if ( 9999999 < money ) {
				money = 9999999;
			}
			return money;
		}
		/// <summary>
		/// Subs the money.
		/// </summary>
		/// <param name="sub">Sub money.</param>
		public int SubMoney(int sub)
		{
			// Floored at 0, so paying more than the balance empties it instead of failing; callers
			// must check affordability themselves.
			money -= sub;
			if (money < 0) {
				money = 0;
			}
			return money;
		}
		/// <summary>
		/// おかねをセットしなおす
		/// </summary>
		/// <param name="_money">Money.</param>
		public void SetMoney(int _money)
		{
			// Sets the value as given, without the cap or floor of AddMoney and SubMoney.
			money = _money;
		}
		/// <summary>
		/// Add Coin の説明
		/// </summary>
		/// <returns>The coin.</returns>
		/// <param name="add">Coin add .</param>
		public int AddCoin(int add)
		{
			// Coins cap at 999999, one digit fewer than money.
			coin += add;
			if ( 999999 < coin ) {
				coin = 999999;
			}
			return coin;
		}
		/// <summary>
		/// Sub Coin の説明
		/// </summary>
		/// <returns>The coin.</returns>
		/// <param name="sub">Coin sub .</param>
		public int SubCoin(int sub)
		{
			// Floored at 0 like SubMoney, with no failure signal.
			coin -= sub;
			if (coin < 0) {
				coin = 0;
			}
			return coin;
		}
	#endregion

	#region プレイヤーレベル
		/// <summary>
		/// Sums up level-ups since the last ClearPlayerLvupInfo: it is created on the first
		/// level-up and extended with LvUp on each further one.
		/// </summary>
		public LvupInfo playerLvupInfo { get; private set; }
		/// <summary>
		/// （プレイヤー）レベル
		/// </summary>
		public int playerLv { get; private set; }
		/// <summary>
		/// （プレイヤー）経験値
		/// </summary>
		public int playerExp { get; private set; }
		/// <summary>
		/// 経験値を増やす
		/// </summary>
		/// <param name="add">経験値</param>
		public int AddPlayerExp(int add) {
			// A threshold of 0 or less marks max level; the experience is then not added and 0 is
			// returned.
			int next_exp = PlayerNextFullExp();
			if (next_exp <= 0) {
				return 0;
			}
			playerExp += add;
			// Loops so that one large gain can raise several levels. Example: level 5 with 80 exp,
			// threshold 100, add 150 gives 230; that becomes level 6 with 130, and if level 6
			// needs 120, level 7 with 10.
			while (next_exp <= playerExp) {
				if (playerLvupInfo == null) {
					playerLvupInfo = new LvupInfo(playerLv, playerLv + 1);
				} else {
					playerLvupInfo.LvUp();
				}

				playerLv ++;
				playerExp -= next_exp;
				next_exp = PlayerNextFullExp();

				// Each new level may unlock short stories tied to player level.
				CheckShortStoryPlayerLv();

				// Reaching max level throws away the leftover experience.
				if (next_exp <= 0) {
					playerExp = 0;
					break;
				}
			}
			return playerExp;
		}
		/// <summary>
		/// 次のレベルまでの経験値
		/// </summary>
		public int PlayerNextExp() {
			// Remaining experience to the next level. It is never negative, and it is 0 at max
			// level as well.
			int full_exp = PlayerNextFullExp();
			if (full_exp <= playerExp) {
				return 0;
			}
			return full_exp - playerExp;
		}
		/// <summary>
		/// The threshold is the experience needed within the current level, since AddPlayerExp
		/// subtracts it on each level-up.
		/// </summary>
		public int PlayerNextFullExp() {
			return masterData_.mExp.Next(playerLv);
		}
		public void ClearPlayerLvupInfo() {
			playerLvupInfo = null;
		}
		/// <summary>
		/// プレイヤーののレベルを変更、Dev:
		/// </summary>
		/// <param name="lv">レベル</param>
		public void DebugSetPlayerLv(int lv) {
			// Clamps the level to 1 through maxLv. Experience is left as it is and is not compared
			// with the new level's threshold.
			int max = masterData_.mExp.maxLv;
			if (lv < 1) {
				lv = 1;
			} else if (max < lv) {
				lv = max;
			}
			this.playerLv = lv;
		}
		/// <summary>
		/// プレイヤーの経験値を変更、Dev:
		/// </summary>
		/// <param name="exp">経験値</param>
		public void DebugSetPlayerExp(int exp) {
			// Clamps experience to 0 through threshold-1 so the value never triggers a level-up;
			// at max level (threshold 0 or less) it becomes 0.
			int next = masterData_.mExp.Next(playerLv);
			if (exp < 0 || next <= 0) {
				exp = 0;
			} else if (next <= exp) {
				exp = next - 1;
			}
			this.playerExp = exp;
		}
	#endregion

	#region プレイヤーのアバター
		/// <summary>
		/// 着ている服のリスト(プレイヤー)
		/// </summary>
		/// <value>The avatars.</value>
		public Dictionary<int, int> equipPlayerAvatar { get; private set; }
		/// <summary>
		/// 所持しているアバターのリスト(プレイヤー)
		/// </summary>
		/// <value>The avatars.</value>
		public List<int> havePlayerAvatar { get; private set; }
		/// <summary>
		/// Returns true only when the type has a slot and the id actually changes. Unknown types
		/// and unchanged ids return false, and ownership of the avatar is not checked.
		/// </summary>
		public bool SetPlayerAvatar(int type, int avatar_id) {
			if (!equipPlayerAvatar.ContainsKey(type)) {
				return false;
			}
			if (equipPlayerAvatar[type] == avatar_id) {
				return false;
			}
			equipPlayerAvatar[type] = avatar_id;
			return true;
		}
		/// <summary>
		/// アバターを追加
		/// </summary>
		/// <param name="avatar_id">アバター ID</param>
		public void GetPlayerAvatar(int avatar_id) {
			// Duplicates are ignored; the list keeps acquisition order.
			if (havePlayerAvatar.Contains(avatar_id)) {
				return;
			}
			havePlayerAvatar.Add(avatar_id);
		}
		/// <summary>
		/// お気に入りアバター
		/// </summary>
		public List<int> favAvatar { get; private set; }
		public bool IsFavAvatar(int avatar_id) {
			return favAvatar.Contains(avatar_id);
		}
		/// <summary>
		/// Moves the id to the front or adds it there, so the list runs from the most recently
		/// favourited and has no duplicates.
		/// </summary>
		public void AddFavAvatar(int avatar_id) {
			RemoveFavAvatar(avatar_id);
			favAvatar.Insert(0, avatar_id);
		}
		public void RemoveFavAvatar(int avatar_id) {
			favAvatar.RemoveAll(delegate( int s ) { return s == avatar_id; } );
		}
		/// <summary>
		/// 直近の着衣した歴史
		/// </summary>
		/// <value>The avatars.</value>
		public List<int> avatarHistory { get { return avatarHistory_; } }
		/// <summary>
		/// Most recent first, no duplicates, trimmed to mUtility.food_history_max. Example with max
		/// 3: [5,3,8] plus 3 gives [3,5,8], and then plus 9 gives [9,3,5].
		/// </summary>
		public void AddAvatarHistory(int avatar_id) {
			RemoveAvatarHistory(avatar_id);
			avatarHistory_.Insert(0, avatar_id);
			int max = masterData_.mUtility.food_history_max;
			if (max < avatarHistory.Count) {
				avatarHistory_.RemoveRange(max, avatarHistory_.Count - max);
			}
		}
		public void RemoveAvatarHistory(int avatar_id) {
			avatarHistory_.RemoveAll(delegate( int s ) { return s == avatar_id; } );
		}
	#endregion

	#region 料理素材
		/// <summary>
		/// 所持している料理素材
		/// </summary>
		public Dictionary<int, HaveItem> haveFoodMaterial { get; private set; }
		/// <summary>
		/// 指定した料理の素材の数
		/// </summary>
		/// <param name="food_id">料理素材ID</param>
		/// <returns>所持している数</returns>
		public int HaveFoodMaterialNum(int food_id) {
			if (haveFoodMaterial.ContainsKey(food_id)) {
				return haveFoodMaterial[food_id].num;
			}
			return 0;
		}
		/// <summary>
		/// (ユーザ報酬あたり)
		/// </summary>
		public void GetFoodMaterial(int food_id, int num = 1) {
			// Adds to the stack or creates it, then caps it at 999: 995 plus 10 becomes 999.
			if (haveFoodMaterial.ContainsKey(food_id)) {
				haveFoodMaterial[food_id].num += num;
			} else {
				haveFoodMaterial[food_id] = new HaveItem(food_id, num);
			}
			if (999 <= haveFoodMaterial[food_id].num) {
				haveFoodMaterial[food_id].num = 999;
			}
		}
		/// <summary>
		/// 料理素材を減らす
		/// </summary>
		/// <param name="drop">減らす素材</param>
		/// <param name="isCheck">確認のみなら true</param>
		/// <returns>減らせるかどうか</returns>
		public bool DropFoodMaterial(List<HaveItem> drop, bool isCheck = false) {
			// With isCheck true nothing changes, and the result says whether every entry is
			// covered by stock. With isCheck false the amounts are subtracted without that check:
			// missing materials are skipped, stacks at 0 or below are removed, and true is
			// returned.
			if (isCheck) {
				foreach (var have in drop) {
					if (HaveFoodMaterialNum(have.item_id) < have.num) {
						return false;
					}
				}
				return true;
			} else {
				foreach (var have in drop) {
					if (!haveFoodMaterial.ContainsKey(have.item_id)) {
						continue;
					}
					var food = haveFoodMaterial[have.item_id];
					food.num -= have.num;
					if (food.num <= 0) {
						haveFoodMaterial.Remove(have.item_id);
					}
				}
				return true;
			}
		}
		/// <summary>
		/// Single-material form with the same split between checking and subtracting; removing a
		/// material that is not owned still returns true.
		/// </summary>
		public bool DropFoodMaterial(int food_id, int num = 1, bool isCheck = false) {
			if (isCheck) {
				if (HaveFoodMaterialNum(food_id) < num) {
					return false;
				}
				return true;
			} else {
				if (!haveFoodMaterial.ContainsKey(food_id)) {
					return true;
				}
				var food = haveFoodMaterial[food_id];
				food.num -= num;
				if (food.num <= 0) {
					haveFoodMaterial.Remove(food_id);
				}
				return true;
			}
		}
		/// <summary>
		/// Checks every material of the recipe against stock for one creation; unknown foods return
		/// false.
		/// </summary>
		public bool IsEnoughCreateFoodMaterial(int food_id) {
			var food = masterData_.mFood.Get(food_id);
			if (food == null) {
				return false;
			}
			foreach ( var material in food.materials) {
				if (HaveFoodMaterialNum(material.item_id) < material.num) {
					return false;
				}
			}
			return true;
		}
	#endregion

	#region 料理
		/// <summary>
		/// 所持している料理リスト
		/// </summary>
		public Dictionary<int, HaveItem> haveFood { get; private set; }
		/// <summary>
		/// 指定した料理の所持している数
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <returns>所持している数</returns>
		public int HaveFoodNum(int food_id) {
			if (haveFood.ContainsKey(food_id)) {
				return haveFood[food_id].num;
			}
			return 0;
		}
		/// <summary>
		/// Adds to the food stack and caps it at 999, the same as GetFoodMaterial.
		/// </summary>
		public void GetFood(int food_id, int num = 1) {
			if (haveFood.ContainsKey(food_id)) {
				haveFood[food_id].num += num;
			} else {
				haveFood[food_id] = new HaveItem(food_id, num);
			}
			if (999 <= haveFood[food_id].num) {
				haveFood[food_id].num = 999;
			}
		}
		/// <summary>
		/// 指定した料理を削除する
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <param name="num">削除する個数</param>
		/// <param name="isCheck">削除できるかどうか</param>
		/// <returns>削除可能かどうか、削除成功かどうか</returns>
		public bool DropFood(int food_id, int num = 1, bool isCheck = false) {
			// Same split as DropFoodMaterial: only the isCheck call compares with stock, so the
			// subtracting call relies on the caller having checked first.
			if (isCheck) {
				if (HaveFoodNum(food_id) < num) {
					return false;
				}
				return true;
			} else {
				if (!haveFood.ContainsKey(food_id)) {
					return true;
				}
				var food = haveFood[food_id];
				food.num -= num;
				if (food.num <= 0) {
					haveFood.Remove(food_id);
				}
				return true;
			}
		}
		/// <summary>
		/// 指定グループを含んでいる料理リスト
		/// </summary>
		/// <param name="group_id">グループ</param>
		/// <returns>料理リスト</returns>
		public List<MFood.One> GetFoodGroupList(int group_id){
			// Lists recipes in the group whose parent rule is met, meaning no parent or a parent
			// level of at least parent_lv. Example: parent_lv 3 with the parent at level 2 is left
			// out, and at level 3 it is included. Player level and materials are not considered.
			List<KeyValuePair<int, MFood.One>> all = new List<KeyValuePair<int, MFood.One>>(masterData_.mFood.dict);
			var list = all.Where(s =>
				s.Value.food_group.Contains(group_id) &&
				(s.Value.parent <= 0 || !(s.Value.parent_lv > FoodLv(s.Value.parent)))
			);
			List<MFood.One> resList = new List<MFood.One>();
			foreach (var kv in list) {
				resList.Add(kv.Value);
			}
			return resList;
		}
		/// <summary>
		/// 指定したグループで所持している料理リスト
		/// </summary>
		/// <param name="group_id">グループ</param>
		/// <returns>料理リスト</returns>
		public Dictionary<int, HaveItem> GetHaveFoodGroupList(int group_id){
			// Filters the owned foods by group; every owned id must exist in mFood, since its
			// food_group is read without a check.
			List<KeyValuePair<int, HaveItem>> all = new List<KeyValuePair<int, HaveItem>>(haveFood);
			var list = all.Where(s => masterData_.mFood.Get(s.Key).food_group.Contains(group_id));
			Dictionary<int, HaveItem> resList = new Dictionary<int, HaveItem>();
			foreach (var kv in list) {
				resList.Add(kv.Key, kv.Value);
			}
			return resList;
		}
		/// <summary>
		/// Counts pieces, not distinct foods: 3 of one food and 2 of another give 5.
		/// </summary>
		public int GetHaveFoodGroupListNum(int group_id){
			Dictionary<int, HaveItem> resList = GetHaveFoodGroupList(group_id);
			int res = 0;
			foreach (var kv in resList) {
				res += kv.Value.num;
			}
			return res;
		}
		/// <summary>
		/// タブリストの取得、条件:所持している材料から作成出来るもの
		/// </summary>
		/// <returns>取得したタブリスト</returns>
		public List<MFoodGroup.One> EnableFoodTab(){
			// Returns tabs in tab_sort order, skipping groups with tab_sort of 0 or less. The all,
			// enough, favourite and history tabs are always shown; any other tab appears only if
			// at least one food in it is a gifted recipe or passes CanCreateFood.
			var list = new List<KeyValuePair<int, MFoodGroup.One>>(masterData_.mFoodGroup.dict);
			var all = list.Where(s => 0 < s.Value.tab_sort).OrderBy(s => s.Value.tab_sort);
			List<MFoodGroup.One> resList = new List<MFoodGroup.One>();
			foreach (var kv in all) {
				MFoodGroup.One group = kv.Value;
				int food_group = group.food_group;
				if (masterData_.mUtility.cook_tab_all == food_group ||
				    masterData_.mUtility.cook_tab_enough == food_group ||
				    masterData_.mUtility.cook_tab_fav == food_group ||
				    masterData_.mUtility.cook_tab_history == food_group) {
					// PASS
				} else {
					bool enable = false;
					foreach (KeyValuePair<int, MFood.One> food_kv in masterData_.mFood.dict) {
						var food = food_kv.Value;
						if (!food.food_group.Contains(group.food_group)) {
							continue;
						}
						if (extendRecipe_.Contains(food_kv.Value.food_id)) {
							enable = true;
							break;
						}
						if (CanCreateFood(food_kv.Value.food_id)) {
							enable = true;
							break;
						}
					}
					if (!enable) {
						continue;
					}
				}
				resList.Add(group);
			}
			return resList;
		}
		/// <summary>
		/// 料理を作成
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <param name="count">作成回数</param>
		public void CreateFood(int food_id, int count = 1) {
			// Checks every material at material.num * count before dropping any, so a shortage
			// leaves stock untouched and nothing is created. Example: a recipe needing 2 of one
			// material with count 3 requires 6 owned.
			var food = masterData_.mFood.Get(food_id);
			foreach ( var material in food.materials) {
				if (!DropFoodMaterial(material.item_id, material.num * count, true)) {
					return;
				}
			}
			foreach ( var material in food.materials) {
				DropFoodMaterial(material.item_id, material.num * count);
			}
			// Each creation yields create_num foods. The creation count grows by count, which can
			// raise FoodLv, and the food moves to the front of the history.
			GetFood(food_id, food.create_num * count);
			foodCreateCount_[food_id] = FoodCreateCount(food_id) + count;
			AddFoodHistory(food_id);
		}
		/// <summary>
		/// 料理レベル取得
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <returns>レベル取得</returns>
		public int FoodLv(int food_id) {
			// Unknown foods report level 1; otherwise the grow table turns the creation count into
			// a level for the food's grow_type.
			var food = masterData_.mFood.Get(food_id);
			if (food == null) {
				return 1;
			}
			int create_count = FoodCreateCount(food_id);
			return masterData_.mFoodGrow.GetLv(food.grow_type, create_count);
		}
		/// <summary>
		/// 指定料理を作成成功した数
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <returns>作成成功した回数</returns>
		public int FoodCreateCount(int food_id) {
			if (foodCreateCount_.ContainsKey(food_id)) {
				return foodCreateCount_[food_id];
			}
			return 0;
		}
		/// <summary>
		/// Overwrites the creation count, which directly changes FoodLv.
		/// </summary>
		public void SetFoodCreateCount(int food_id, int count) {
			foodCreateCount_[food_id] = count;
		}
		/// <summary>
		/// 指定料理を次のレベルへ上げるには後何回成功させないといけないか
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <param name="now">次のレベルへ上げるのに成功した成功回数</param>
		/// <param name="next">次のレベルへ上げるのに必要な成功回数</param>
		public void FoodNext(int food_id, out int now, out int next) {
			// Reports progress within the current level. Example: level 2 starts at 10 creations
			// and level 3 at 25, so with 16 created now is 6 and next is 15. A next-level count of
			// 0 or less means max level, and both outputs are 0.
			int now_lv = FoodLv(food_id);
			int count = FoodCreateCount(food_id);
			var food = masterData_.mFood.Get(food_id);
			int next_lv_count = masterData_.mFoodGrow.GetLvCount(food.grow_type, now_lv + 1);
			if (next_lv_count <= 0) {
				now = 0;
				next = 0;
				return;
			}
			int now_lv_count =  masterData_.mFoodGrow.GetLvCount(food.grow_type, now_lv);
			now = count - now_lv_count;
			next = next_lv_count - now_lv_count;
		}
		/// <summary>
		/// 次のレベルまでの進捗(%)
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <returns>進捗率</returns>
		public int FoodNextLvPer(int food_id) {
			// Integer percentage: now 6 and next 15 give 40, and max level gives 100.
			int now, next;
			FoodNext(food_id, out now, out next);
			if (next <= 0) {
				return 100;
			}
			return 100 * now / next;
		}
		/// <summary>
		/// 料理が作れるかどうか
		/// </summary>
		/// <param name="food_id">料理ID</param>
		/// <returns>作れるかどうか</returns>
		public bool CanCreateFood(int food_id) {
			// Gifted recipes skip every other rule. Otherwise the food needs a positive limit_lv
			// no higher than the player level, and, if it has a parent, the parent's level from
			// its creation count must reach parent_lv. A limit_lv of 0 or less therefore leaves
			// the recipe available only as a gift.
			if (extendRecipe_.Contains(food_id)) {
				return true;
			}
			MFood.One mFood = masterData_.mFood.Get(food_id);
			if (mFood == null) {
				return false;
			}
			// 判定 1 level
			if (mFood.limit_lv <= 0 || playerLv < mFood.limit_lv) {
				return false;
			}
			// 判定 2 parent
			if (0 < mFood.parent) {
				var parentFood = masterData_.mFood.Get(mFood.parent);
				if (parentFood == null) {
					return false;
				}
				int parent_lv = masterData_.mFoodGrow.GetLv(parentFood.grow_type, FoodCreateCount( mFood.parent ));
				if (parent_lv < mFood.parent_lv) {
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// お気に入り料理
		/// </summary>
		public List<int> favFood { get; private set; }
		public bool IsFavFood(int food_id) {
			return favFood.Contains(food_id);
		}
		/// <summary>
		/// Same front-insert, no-duplicate ordering as AddFavAvatar.
		/// </summary>
		public void AddFavFood(int food_id) {
			RemoveFavFood(food_id);
			favFood.Insert(0, food_id);
		}
		public void RemoveFavFood(int food_id) {
			favFood.RemoveAll(delegate( int s ) { return s == food_id; } );
		}
		/// <summary>
		/// レシピプレゼント
		/// </summary>
		public List<int> extendRecipe { get { return extendRecipe_; } }
		/// <summary>
		/// レシピプレゼント
		/// </summary>
		public void GetRecipe(int food_id) {
			// Duplicates are ignored, and nothing in this class removes ids from this list.
			if (extendRecipe_.Contains(food_id)) {
				return;
			}
			extendRecipe_.Add(food_id);
		}
		/// <summary>
		/// 直近の料理の歴史
		/// </summary>
		public List<int> foodHistory { get { return foodHistory_; } }
		/// <summary>
		/// Same ordering and trim as AddAvatarHistory, using the same food_history_max.
		/// </summary>
		public void AddFoodHistory(int food_id) {
			RemoveFoodHistory(food_id);
			foodHistory_.Insert(0, food_id);
			int max = masterData_.mUtility.food_history_max;
			if (max < foodHistory.Count) {
				foodHistory_.RemoveRange(max, foodHistory_.Count - max);
			}
		}
		public void RemoveFoodHistory(int food_id) {
			foodHistory_.RemoveAll(delegate( int s ) { return s == food_id; } );
		}
	#endregion

	#region 厨房
		/// <summary>
		/// 厨房在庫数
		/// </summary>
		/// <param name="kitchen_id">厨房ID</param>
		/// <returns>在庫数</returns>
		public int KitchenStock(int kitchen_id) {
			// Seeds unknown kitchens with the master defaultStock on first use and stores it;
			// kitchens unknown to the master data return 0 and are not stored.
			if (!kitchenStock_.ContainsKey(kitchen_id)) {
				var kitchen = masterData_.mKitchen.Get(kitchen_id);
				if (kitchen == null) {
					return 0;
				}
				kitchenStock_[kitchen_id] = kitchen.defaultStock;
			}
			return kitchenStock_[kitchen_id];
		}
		/// <summary>
		/// 厨房在庫数+1 に必要なお金
		/// </summary>
		/// <param name="kitchen_id">厨房ID</param>
		/// <returns>あけるための金額</returns>
		public int OpenKitchenStockCost(int kitchen_id) {
			// Cost of the next stock slot, priced from the current stock; 0 for unknown kitchens.
			var kitchen = masterData_.mKitchen.Get(kitchen_id);
			if (kitchen == null) {
				return 0;
			}
			return kitchen.NextStockCost(KitchenStock(kitchen_id));
		}
		/// <summary>
		/// 厨房在庫数+1
		/// </summary>
		/// <param name="kitchen_id">厨房ID</param>
		public void OpenKitchenStock(int kitchen_id) {
			// Adds one slot without charging anything; for a kitchen unknown to the master data
			// this stores 1.
			kitchenStock_[kitchen_id] = KitchenStock(kitchen_id) + 1;
		}
	#endregion

	#region アイテム=宝箱、ガチャ
		/// <summary>
		/// 所持アイテム
		/// </summary>
		/// <value>The items.</value>
		public Dictionary<int, HaveItem> haveItem { get; private set; }
		public int HaveItemNum(int item_id) {
			if (haveItem.ContainsKey(item_id)) {
				return haveItem[item_id].num;
			}
			return 0;
		}
		/// <summary>
		/// Unlike food and materials, item stacks have no 999 cap.
		/// </summary>
		public void GetItem(int item_id, int num = 1) {
			if (haveItem.ContainsKey(item_id)) {
				haveItem[item_id].num += num;
			} else {
				haveItem[item_id] = new HaveItem(item_id, num);
			}
		}
		/// <summary>
		/// Checks every entry against stock before subtracting anything, so a shortage changes
		/// nothing; isCheck true stops right after the check.
		/// </summary>
		public bool DropItem(List<HaveItem> drop, bool isCheck = false) {
			foreach (var have in drop) {
				if (HaveItemNum(have.item_id) < have.num) {
					return false;
				}
			}
			if (isCheck) {
				return true;
			}
			foreach (var have in drop) {
				var item = haveItem[have.item_id];
				item.num -= have.num;
				if (item.num <= 0) {
					haveItem.Remove(have.item_id);
				}
			}
			return true;
		}
		/// <summary>
		/// Checks stock before subtracting, unlike DropFood, and removes stacks that reach 0 or
		/// below.
		/// </summary>
		public bool DropItem(int item_id, int num = 1, bool isCheck = false) {
			if (HaveItemNum(item_id) < num) {
				return false;
			}
			if (isCheck) {
				return true;
			}
			var item = haveItem[item_id];
			item.num -= num;
			if (item.num <= 0) {
				haveItem.Remove(item_id);
			}
			return true;
		}
		/// <summary>
		/// アイテムを使用する
		/// </summary>
		/// <param name="item_id">アイテムID</param>
		/// <returns>成功したかどうか</returns>
		public bool UseItem(int item_id, int num = 1) {
			// Requires the item to be owned in enough number and known to the master data, and
			// only then lowers the count. The item's effect is not applied here.
			if (!haveItem.ContainsKey(item_id)) {
				return false;
			}
			if (haveItem[item_id].num < num) {
				return false;
			}
			var item = masterData_.mItem.Get(haveItem[item_id].item_id);
			if (item == null) {
				return false;
			}
			DropItem(item_id, num);
			return true;
		}
	#endregion

	#region エリアと VR 座標
		/// <summary>
		/// 所持インテリア情報
		/// </summary>
		public HaveInterior haveInterior { get; private set; }
		/// <summary>
		/// 店内情報
		/// </summary>
		public AreaSetting shopSetting { get; private set; }
		/// <summary>
		/// 厨房情報
		/// </summary>
		public AreaSetting kitchenSetting { get; private set; }
		/// <summary>
		/// 現在のお店の背景です。
		/// </summary>
		public int shopBgInterior { get; private set; }
		/// <summary>
		/// バーチャル空間プレイヤー座標
		/// </summary>
		public Position VR_Position { get; private set; }
		/// <summary>
		/// 直近のインテリア編集歴史
		/// </summary>
		public List<int> interiorHistory { get { return interiorHistory_; } }
		/// <summary>
		/// Same most-recent-first history as the food and avatar ones, also capped by
		/// food_history_max.
		/// </summary>
		public void AddInteriorHistory(int interior_id) {
			RemoveInteriorHistory(interior_id);
			interiorHistory_.Insert(0, interior_id);
			int max = masterData_.mUtility.food_history_max;
			if (max < interiorHistory_.Count) {
				interiorHistory_.RemoveRange(max, interiorHistory_.Count - max);
			}
		}
		public void RemoveInteriorHistory(int interior_id) {
			interiorHistory_.RemoveAll(delegate( int s ) { return s == interior_id; } );
		}
	#endregion

	#region ダンス
		/// <summary>
		/// 指定のダンスIDの補正を考慮したジュエルタイプ
		/// </summary>
		/// <returns>ジュエルタイプ</returns>
		/// <param name="dance_id">ダンスID</param>
		public int GetRandomJewelType(int dance_id) {
			// Picks jewel type 1, 2 or 3 (dance, vocal, rhythm) with weights from the master dance
			// rates raised by the skill factors. Each weight is rate * (100 + bonus) + 99, divided
			// by 100, before Util.Floor; rate 31 with bonus 10 gives 3509 / 100 = 35.09. The
			// random value then falls into bands: with weights 50, 30 and 20, values below 50 give
			// 1, 50 to 79 give 2, and the rest give 3.
			var mDance = masterData_.mDance.Get(dance_id);
			
			int da_rate = Util.Floor((mDance.da_rate * (100 + skillFactorDanceJewelRate) + 99) / 100);
			int vo_rate = Util.Floor((mDance.vo_rate * (100 + skillFactorVocalJewelRate) + 99) / 100);
			int rh_rate = Util.Floor((mDance.rh_rate * (100 + skillFactorRhythmJewelRate) + 99) / 100);
			int sum_rate = da_rate + vo_rate + rh_rate;
			int rand = Util.RandInt(0, sum_rate - 1);

			if (rand < da_rate) {
				return 1;
			} else if (rand < da_rate + vo_rate) {
				return 2;
			} else {
				return 3;
			}
		}
		/// <summary>
		/// Nonzero while a skill dance is set; FinishSkillDance puts it back to 0.
		/// </summary>
		public int skillDancePlayID { get; private set; }

		/// <summary>
		/// 現在のお店 BGM
		/// </summary>
		public string shopBgm { get; set; }

		// スキルダンスゲージ
		public int skillDanceGauge {
			// Rises as danceOrderCount_ counts down: SkillDanceGaugeMax minus the remaining count,
			// passed through Util.LargeOf with 0. Example: a maximum of 20 with 15 remaining gives
			// 5.
			get {
				return Util.LargeOf(0, SkillDanceGaugeMax() - danceOrderCount_);
			}
		}

		/// <summary>
		/// Jewels dropped during the dance, indexed [type][size] with both running from 1 to 3.
		/// </summary>
		public Dictionary<int, Dictionary<int, int>>	danceDropJewels {	get;	private set;	}
		/// <summary>
		/// 再生中のダンスデッキ
		/// </summary>
		public Dictionary<int, KeyValuePair<int, int>> danceDeck { get; private set; }
		/// <summary>
		/// 再生中のダンスデッキに所属するキャラクター ID
		/// </summary>
		public List<int> danceDeckCharaIDs { get; private set; }
		/// <summary>
		/// 初期化処理
		/// </summary>
		public void InitDanceDropJewel() {
			// Creates all nine counters at 0 in new dictionaries rather than clearing the old
			// ones, so outside references to the old dictionaries keep their old values.
			danceDropJewels	= new Dictionary<int, Dictionary<int, int>>();
			for (int i = 1; i <= 3; i++) {
				danceDropJewels[i]	= new Dictionary<int,int>();
				for (int j = 1; j <= 3; j++) {
					danceDropJewels[i][j]	= 0;
				}
			}
		}
		/// <summary>
		/// ダンス結果の設定
		/// </summary>
		public void SetDanceResult(JSON2Object json) {
			// Restores a running dance from the server. danceDeck is keyed by DeskSlot, and each
			// value pairs the card id with over, which SetSkillFactor later uses as the skill
			// level. Slots missing from the JSON get no entry, and character ids are listed in
			// center, left, right, support order for cards with a positive id.
			skillDancePlayID                = json.getInt("dance_id");
			skillDancePlayEnd               = new Date(json.getString("end_date"));
			danceOrderCount_                = json.getInt("dance_interval");
			danceDeck.Clear();
			danceDeckCharaIDs.Clear();
			{
				var center = json.getJSON2Object("center");
				if (center != null) {
					int card_id = center.getInt("card_id");
					int over    = center.getInt("over");
					danceDeck[CardDeck.DeskSlot.CENTER]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			{
				var leftside = json.getJSON2Object("leftside");
				if (leftside != null) {
					int card_id   = leftside.getInt("card_id");
					int over      = leftside.getInt("over");
					danceDeck[CardDeck.DeskSlot.LEFT]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			{
				var rightside = json.getJSON2Object("rightside");
				if (rightside != null) {
					int card_id   = rightside.getInt("card_id");
					int over      = rightside.getInt("over");
					danceDeck[CardDeck.DeskSlot.RIGHT]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			{
				var support1 = json.getJSON2Object("support1");
				if (support1 != null) {
					int card_id   = support1.getInt("card_id");
					int over      = support1.getInt("over");
					danceDeck[CardDeck.DeskSlot.SUPPORT1]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			{
				var support2 = json.getJSON2Object("support2");
				if (support2 != null) {
					int card_id   = support2.getInt("card_id");
					int over      = support2.getInt("over");
					danceDeck[CardDeck.DeskSlot.SUPPORT2]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			{
				var support3 = json.getJSON2Object("support3");
				if (support3 != null) {
					int card_id   = support3.getInt("card_id");
					int over      = support3.getInt("over");
					danceDeck[CardDeck.DeskSlot.SUPPORT3]  = new KeyValuePair<int, int>(card_id, over);
					if (0 < card_id) {
						danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
					}
				}
			}
			var json_jewel                 = json.getJSON2Object("jewel");
			danceDropJewels[1][1]	= json_jewel.getInt("da_s");  // ダンスジュエル 小
			danceDropJewels[1][2]	= json_jewel.getInt("da_m");  // ダンスジュエル 中
			danceDropJewels[1][3]	= json_jewel.getInt("da_l");  // ダンスジュエル 大
			danceDropJewels[2][1]	= json_jewel.getInt("vo_s");  // ボーカルジュエル 小
			danceDropJewels[2][2]	= json_jewel.getInt("vo_m");  // ボーカルジュエル 中
			danceDropJewels[2][3]	= json_jewel.getInt("vo_l");  // ボーカルジュエル 大
			danceDropJewels[3][1]	= json_jewel.getInt("rh_s");  // リズムジュエル 小
			danceDropJewels[3][2]	= json_jewel.getInt("rh_m");  // リズムジュエル 中
			danceDropJewels[3][3]	= json_jewel.getInt("rh_l");  // リズムジュエル 大
		}
		/// <summary>
		/// ロジックを先行して実施する。
		/// </summary>
		public void StartSkillDance(int dance_id) {
			// Sets up the dance from the selected deck. Each card goes under its AllCards index,
			// which equals its DeskSlot with the default order, paired with the owned card's skill
			// level, and the skill factors are then recomputed. The end time is not set here, and
			// unknown dance ids change nothing.
			var mDance = masterData_.mDance.Get(dance_id);
			if (mDance != null) {
				skillDancePlayID = dance_id;
				danceDeck.Clear();
				danceDeckCharaIDs.Clear();

				var allcards = NowDeck().AllCards();
				for (int i = 0; i < allcards.Count; i++) {
					int card_id = allcards[i];
					if (card_id <= 0) { continue; }
					danceDeck[i] = new KeyValuePair<int, int>(card_id, haveCard[card_id].skillLv);
					danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
				}
				SetSkillFactor();
			}
		}
		/// <summary>
		/// ロジックをスキップしてダンス状態にする
		/// </summary>
		public void Debug_StartSkillDance(int dance_id, Date end) {
			// リリース版はスキップしない
			if (ConstData.appMode == ConstData.APP_MODE.RELEASE) {
				// Release builds stop here without changing anything.
				return;
			}
			// Drop counters are zeroed, and then the dance starts as in StartSkillDance but with
			// the given end time.
			InitDanceDropJewel();
			var mDance = masterData_.mDance.Get(dance_id);
			if (mDance != null) {
				skillDancePlayID = dance_id;
				skillDancePlayEnd = end;
				danceDeck.Clear();
				danceDeckCharaIDs.Clear();
				var allcards = NowDeck().AllCards();
				for (int i = 0; i < allcards.Count; i++) {
					int card_id = allcards[i];
					if (card_id <= 0) { continue; }
					danceDeck[i] = new KeyValuePair<int, int>(card_id, haveCard[card_id].skillLv);
					danceDeckCharaIDs.Add(masterData_.mCard.Get(card_id).chara_id);
				}
				SetSkillFactor();
			}
		}
		/// <summary>
		/// BGM をスキルダンスに変更
		/// </summary>
		/// <returns>The skill dance.</returns>
		public IEnumerator StartSkillDanceBgm(int bgm_id) {
			// ダンスBGM再生
			var mDanceMusic = masterData_.mDanceMusic.Get(bgm_id);
			// Coroutine: sets shopBgm, waits for LoadBgm, then plays the track. An unknown music
			// id changes nothing.
			if (mDanceMusic != null) {
				shopBgm = mDanceMusic.dance_bgm;
				Sound sound = Sound.Get();
				
				yield return sound.LoadBgm(shopBgm);
				sound.PlayBgm(shopBgm, true);
			}
		}
		/// <summary>
		/// BGM をショップに変更
		/// </summary>
		public void FinishSkillDanceBgm() {
            // Switches to the shop BGM only if the dance track is still playing, releases the
            // dance track when it differs from the shop track, and clears the skill factors.
            Sound sound = Sound.Get();
            // 何かのBGMを再生中ならショップBGMへ変更
            string shop_bgm = masterData_.mBgmList.GetName(Sound.BgmName.MAIN_SHOP.name).data_id;
            if (sound.IsPlayingBgm(shopBgm)) {
                sound.PlayBgm(shop_bgm, true);
            }
            if (shop_bgm != shopBgm) {
                sound.ReleaseBgm(shopBgm);
            }
            shopBgm = shop_bgm;
			ResetSkillFactor();
		}
		/// <summary>
		/// Clears the dance id, deck, character list and drop counts, and points shopBgm at the
		/// shop track without touching playback; the skill factors are left as they are.
		/// </summary>
		public void FinishSkillDance() {
			skillDancePlayID = 0;
            shopBgm = masterData_.mBgmList.GetName(Sound.BgmName.MAIN_SHOP.name).data_id;
			danceDeck.Clear();
			danceDeckCharaIDs.Clear();
			InitDanceDropJewel();
		}
		/// <summary>
		/// Seconds left until skillDancePlayEnd; 0 when no dance is set or the end has passed.
		/// </summary>
		public long SkillDanceLastTime() {
			if (skillDancePlayID <= 0) {
				return 0;
			}
			long tick = skillDancePlayEnd.TickSecond() - new Date().TickSecond();
			if (tick < 0) {
				tick = 0;
			}
			return tick;
		}
		public bool IsSkillDancePlay () {
			return (0 < skillDancePlayID);
		}
		/// <summary>
		/// Unlike IsSkillDancePlay, this turns false once the end time passes even if the dance id
		/// is still set, and the food bonuses use this check.
		/// </summary>
		public bool IsEffectedSkillDance () {
			return (0 < SkillDanceLastTime()); 
		}
		public bool CanSkillDance() {
			// A debug flag lets the dance start without a full gauge.
			if (DebugFlag.Value(DebugFlag.Type.DANCE_NO_COST)) {
				return true;
			}
			return (danceOrderCount_ <= 0);
		}
		/// <summary>
		/// Lowers the remaining count by value, passed through Util.LargeOf with 0.
		/// </summary>
		public void AddSkillDanceGauge( int value ) {
			danceOrderCount_ = Util.LargeOf( danceOrderCount_ - value, 0 );
		}
		/// <summary>
		/// The maximum depends on player level, so a level-up changes skillDanceGauge even without
		/// new orders.
		/// </summary>
		public int SkillDanceGaugeMax() {
			return masterData_.mExp.DanceOrderCount(playerLv);
		}
		public void ResetSkillDanceGauge() {
			danceOrderCount_ = SkillDanceGaugeMax();
		}
	#endregion

	#region スキル
		/// <summary>
		/// Totals of the skills of the cards in danceDeck, rebuilt by SetSkillFactor and zeroed by
		/// ResetSkillFactor.
		/// </summary>
		public int skillFactorJewelNum						{ get; private set; }
		public float skillFactorDanceJewelRate				{ get; private set; }
		public float skillFactorVocalJewelRate				{ get; private set; }
		public float skillFactorRhythmJewelRate				{ get; private set; }
		public float skillFactorDanceJewelMRate				{ get; private set; }
		public float skillFactorDanceJewelLRate				{ get; private set; }
		public float skillFactorVocalJewelMRate				{ get; private set; }
		public float skillFactorVocalJewelLRate				{ get; private set; }
		public float skillFactorRhythmJewelMRate			{ get; private set; }
		public float skillFactorRhythmJewelLRate			{ get; private set; }
		public Dictionary<int ,AddFoodResult> skillFactorAddFoodResult			{ get; private set; }
		public Dictionary<int ,AddFoodResult> skillFactorAddFoodGroupResult		{ get; private set; }
		public Dictionary<int ,QuickFoodMat> skillFactorQuickFoodMaterial		{ get; private set; }

		// ダンス中のデッキのカードのスキルをマスターデータから数値化して集計します。
		public void SetSkillFactor () {
			// Recomputes from zero so that repeated calls do not stack. Entries with a card id of
			// 0 or less are skipped, and each card's skill is taken at the level stored in
			// danceDeck.
			ResetSkillFactor();
			foreach (var deck in danceDeck) {
				if (deck.Value.Key <= 0) {
					continue;
				}
				var card = haveCard[deck.Value.Key];
				AddSkillFactor(card.skillID, deck.Value.Value);
			}
		}
		/// <summary>
		/// Adds one skill's values to the totals; an unknown skill and level pair adds nothing.
		/// Food, group and material bonuses are kept per target id, so several skills on one target
		/// add up.
		/// </summary>
		private void AddSkillFactor (int skill_id, int lv) {
			var skill = masterData_.mSkill.Get(skill_id, lv);
			if (skill == null) { return; }
			skillFactorJewelNum					+= skill.jewel_num;
			skillFactorDanceJewelRate			+= skill.dance_jewel_rate;
			skillFactorVocalJewelRate			+= skill.vocal_jewel_rate;
			skillFactorRhythmJewelRate			+= skill.rhythm_jewel_rate;
			skillFactorDanceJewelMRate			+= skill.dance_jewel_m_rate;
			skillFactorDanceJewelLRate			+= skill.dance_jewel_l_rate;
			skillFactorVocalJewelMRate			+= skill.vocal_jewel_m_rate;
			skillFactorVocalJewelLRate			+= skill.vocal_jewel_l_rate;
			skillFactorRhythmJewelMRate			+= skill.rhythm_jewel_m_rate;
			skillFactorRhythmJewelLRate			+= skill.rhythm_jewel_l_rate;
			if (0 < skill.food_id) {
				if (!skillFactorAddFoodResult.ContainsKey(skill.food_id)) {
					skillFactorAddFoodResult[skill.food_id] = new AddFoodResult();
				}
				skillFactorAddFoodResult[skill.food_id].AddResult(skill.money, skill.money_rate, skill.exp, skill.exp_rate);
			}
			if (0 < skill.food_group_id) {
				if (!skillFactorAddFoodGroupResult.ContainsKey(skill.food_group_id)) {
					skillFactorAddFoodGroupResult[skill.food_group_id] = new AddFoodResult();
				}
				skillFactorAddFoodGroupResult[skill.food_group_id].AddResult(skill.money, skill.money_rate, skill.exp, skill.exp_rate);
			}
			if (0 < skill.quick_food_material_id) {
				if (!skillFactorQuickFoodMaterial.ContainsKey(skill.quick_food_material_id)) {
					skillFactorQuickFoodMaterial[skill.quick_food_material_id] = new QuickFoodMat();
				}
				skillFactorQuickFoodMaterial[skill.quick_food_material_id].AddSecond(skill.quick_second, skill.quick_second_rate);
			}
		}
		/// <summary>
		/// Replaces the three dictionaries with new ones instead of clearing them.
		/// </summary>
		public void ResetSkillFactor () {
			skillFactorJewelNum						= 0;
			skillFactorDanceJewelRate				= 0.0f;
			skillFactorVocalJewelRate				= 0.0f;
			skillFactorRhythmJewelRate				= 0.0f;
			skillFactorDanceJewelMRate				= 0.0f;
			skillFactorDanceJewelLRate				= 0.0f;
			skillFactorVocalJewelMRate				= 0.0f;
			skillFactorVocalJewelLRate				= 0.0f;
			skillFactorRhythmJewelMRate				= 0.0f;
			skillFactorRhythmJewelLRate				= 0.0f;
			skillFactorAddFoodResult				= new Dictionary<int, AddFoodResult>();
			skillFactorAddFoodGroupResult			= new Dictionary<int, AddFoodResult>();
			skillFactorQuickFoodMaterial			= new Dictionary<int, QuickFoodMat>();
		}
		/// <summary>
		/// Applies the percentage cut first, then the flat cut, and passes the result through
		/// Util.LargeOf with 1. Example: create_time 600, second_rate 10 and second 30 give 600
		/// minus Util.Floor(60) = 540, then 510. Materials without a quick bonus keep their master
		/// time, and no dance-time check is made.
		/// </summary>
		public int SkillEffectedFoodMaterialCreateTime (int food_material_id) {
			var mFood = masterData_.mFoodMaterial.Get(food_material_id);
			if (mFood == null) { return 0; }
			int time = mFood.create_time;
			if (skillFactorQuickFoodMaterial.ContainsKey(food_material_id)) {
				var quick = skillFactorQuickFoodMaterial[food_material_id];
				if (0.0f < quick.second_rate) {
					time -= Util.Floor(mFood.create_time * quick.second_rate / 100);
				}
				time = Util.LargeOf(1, time - quick.second);
			}
			return time;
		}
		/// <summary>
		/// Starts from the base experience at the food's current level. During an effective skill
		/// dance, the percentage bonuses for the food and for each of its groups are added to 100,
		/// and the flat bonuses are added after scaling. Example: base 40, food exp_rate 20 and a
		/// group exp of 5 give Util.Floor(40 * 120 / 100) + 5 = 53.
		/// </summary>
		public int SkillEffectedFoodCreateExp (int food_id) {
			var mFood = masterData_.mFood.Get(food_id);
			if (mFood == null) { return 0; }
			int value = mFood.CreateExp(FoodLv(food_id));
			if (IsEffectedSkillDance()) {
				int    result		= 0;
				float  result_rate	= 100;
				if (skillFactorAddFoodResult.ContainsKey(food_id)) {
					result		+= skillFactorAddFoodResult[food_id].exp;
					result_rate	+= skillFactorAddFoodResult[food_id].exp_rate;
				}
				foreach (var group in mFood.food_group) {
					if (skillFactorAddFoodGroupResult.ContainsKey(group)) {
						result		+= skillFactorAddFoodGroupResult[group].exp;
						result_rate	+= skillFactorAddFoodGroupResult[group].exp_rate;
					}
				}
				value = Util.Floor(value * result_rate / 100) + result;
			}
			return value;
		}
		/// <summary>
		/// Same formula as SkillEffectedFoodCreateExp, but with the money bonuses and the food's
		/// order price.
		/// </summary>
		public int SkillEffectedFoodOrderMoney (int food_id) {
			var mFood = masterData_.mFood.Get(food_id);
			if (mFood == null) { return 0; }
			int value = mFood.OrderMoney(FoodLv(food_id));
			if (IsEffectedSkillDance()) {
				int    result		= 0;
				float  result_rate	= 100;
				if (skillFactorAddFoodResult.ContainsKey(food_id)) {
					result		+= skillFactorAddFoodResult[food_id].money;
					result_rate	+= skillFactorAddFoodResult[food_id].money_rate;
				}
				foreach (var group in mFood.food_group) {
					if (skillFactorAddFoodGroupResult.ContainsKey(group)) {
						result		+= skillFactorAddFoodGroupResult[group].money;
						result_rate	+= skillFactorAddFoodGroupResult[group].money_rate;
					}
				}
				value = Util.Floor(value * result_rate / 100) + result;
			}
			return value;
		}

		/// <summary>
		/// 厨房に配置した料理の進捗情報
		/// </summary>
		public Dictionary<int, KitchenItem> kitchenItem { get; private set; }
	#endregion

	#region キャラ図鑑
		/// <summary>
		/// メインストーリ章を読んだ
		/// </summary>
		/// <param name="story_id">メインストーリ章ID</param>
		public void ReadMainStory(int story_id) {
			// Marks a main story read once and grants every still linked to it; repeat calls do
			// nothing.
			if (readMainStories_.Contains(story_id)) {
				return;
			}
			readMainStories_.Add(story_id);
			var list = masterData_.mCharaStill.GetFromStoryID(story_id);
			foreach (var still in list) {
				GetCharaStill(still.chara_still_id);
			}
		}
		/// <summary>
		/// 読んでるかどうか
		/// </summary>
		public bool IsReadStory(int story_id) {
			return readMainStories_.Contains(story_id);
		}
		/// <summary>
		/// 解放されているかどうか
		/// </summary>
		public bool IsOpenedMainStory(int story_id) {
			// Open when every id in parent has been read and, if parent_or is not empty, at least
			// one of those too. Example: parent [1,2] and parent_or [5,6] need 1 and 2 read plus 5
			// or 6.
			MStory.One main_s = masterData_.mStory.Get(story_id);
			foreach (int id in main_s.parent) {
				if (!IsReadStory(id)) {
					return false;
				}
			}
			if (0 < main_s.parent_or.Count) {
				foreach (int id in main_s.parent_or) {
					if (IsReadStory(id)) {
						return true;
					}
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// ストーリー未読数
		/// </summary>
		/// <param name="chara_id">キャラクター ID</param>
		/// <returns>キャラ別ストーリ未読件数</returns>
		public int UnreadStoryCount(int chara_id) {
			// Counts the character's master stories at or below its current level that are not
			// read; characters not in captureTarget give 0.
			if (!captureTarget.ContainsKey(chara_id)) {
				return 0;
			}
			int res = 0;
			CaptureTarget target = captureTarget[chara_id];
			var list = masterData_.mStory.dict.Where(s => s.Value.chara_id == chara_id && !(s.Value.lv > target.lv));
			foreach (var kv in list) {
				MStory.One oneStory = kv.Value;
				if (IsReadStory(oneStory.story_id)) {
					continue;
				}
				res ++;
			}
			return res;
		}
		/// <summary>
		/// Debug用
		/// </summary>
		public void DebugResetStoryRead() {
			// Clears only the main story read list; stills already granted stay.
			readMainStories_.Clear();
		}

		/// <summary>
		/// ショートストーリをプレイヤーレベルから解放する
		/// </summary>
		public void CheckShortStoryPlayerLv() {
			// Opens short stories available at the player's level whose parents are all read,
			// skipping ones already open or read. New ids go to the end of the open list.
			var list = masterData_.mShortStory.GetPlayerLvList(playerLv);
			foreach (var story in list) {
				if (0 < story.parent.Count) {
					bool all = true;
					foreach (var parent_id in story.parent) {
						if (!readShortStories_.Contains(parent_id)) {
							all = false;
							break;
						}
					}
					if (!all) {
						continue;
					}
				}
				if (openShortStories_.Contains(story.story_id)) {
					continue;
				}
				if (readShortStories_.Contains(story.story_id)) {
					continue;
				}
				openShortStories_.Add(story.story_id);
			}
		}
		/// <summary>
		/// ショートストーリをキャラ別親密度から解放する
		/// </summary>
		public void CheckShortStoryCharaLv() {
			// Runs the per-character check for every capture target.
			foreach (var target in captureTarget) {
				CheckShortStoryCharaLv(target.Value.chara_id);
			}
		}
		/// <summary>
		/// ショートストーリをキャラ別親密度から解放する
		/// </summary>
		public void CheckShortStoryCharaLv(int chara_id) {
			// Same as the player-level check, but uses the master list for this character at its
			// current level; unknown characters are ignored.
			if (!captureTarget.ContainsKey(chara_id)) {
				return;
			}
			CaptureTarget target = captureTarget[chara_id];
			var list = masterData_.mShortStory.GetCharaLvList(chara_id, target.lv);
			foreach (var story in list) {
				if (0 < story.parent.Count) {
					bool all = true;
					foreach (var parent_id in story.parent) {
						if (!readShortStories_.Contains(parent_id)) {
							all = false;
							break;
						}
					}
					if (!all) {
						continue;
					}
				}
				if (openShortStories_.Contains(story.story_id)) {
					continue;
				}
				if (readShortStories_.Contains(story.story_id)) {
					continue;
				}
				openShortStories_.Add(story.story_id);
			}
		}
		/// <summary>
		/// ショートストーリを読んだ
		/// </summary>
		/// <param name="short_story_id">ショートストーリID</param>
		public void ReadShortStory(int short_story_id) {
			// Moves the story from open to read, then re-runs both unlock checks, because reading
			// a parent may unlock its children.
			openShortStories_.Remove(short_story_id);
			if (!IsReadShortStory(short_story_id)) {
				readShortStories_.Add(short_story_id);
			}
			CheckShortStoryPlayerLv();
			CheckShortStoryCharaLv();
		}
		public bool IsReadShortStory(int short_story_id) {
			return readShortStories_.Contains(short_story_id);
		}
		/// <summary>
		/// 解禁済みの一番前に入っているショートストーリです。
		/// </summary>
		public int ActiveShortStoryID() {
			// The front of the open list, i.e. the earliest opened story still unread; 0 when
			// there is none.
			if (0 < openShortStories_.Count) {
				return openShortStories_[0];
			}
			return 0;
		}

		/// <summary>
		/// カードストーリーをオープン予約に入れる。
		/// </summary>
		public void OpenCardStory(int card_story_id) {
			// Read stories are never reopened, and an open story is not added twice.
			if (IsReadCardStory(card_story_id)) { return; }
			if (!IsOpenCardStory(card_story_id)) {
				openCardStories_.Add(card_story_id);
			}
		}
		public bool IsOpenCardStory(int card_story_id) {
			return openCardStories_.Contains(card_story_id);
		}
		/// <summary>
		/// カードストーリーを読む。
		/// </summary>
		public void ReadCardStory(int card_story_id) {
			// オープンは既読した場合無条件で解除してください。
			openCardStories_.Remove(card_story_id);

			// Adds the story to the read list once; the open-list removal above happens even for
			// stories already read.
			if (!IsReadCardStory(card_story_id)) {
				readCardStories_.Add(card_story_id);
			}
		}
		public bool IsReadCardStory(int card_story_id) {
			return readCardStories_.Contains(card_story_id);
		}

		/// <summary>
		/// イベントストーリーをオープン予約に入れる。
		/// </summary>
		public void OpenEventStory(int event_story_id) {
			// Same open rules as OpenCardStory; gifts of type STORY also come through here.
			if (IsReadEventStory(event_story_id)) { return; }
			if (!IsOpenEventStory(event_story_id)) {
				openEventStories_.Add(event_story_id);
			}
		}
		public bool IsOpenEventStory(int event_story_id) {
			return openEventStories_.Contains(event_story_id);
		}
		/// <summary>
		/// イベントストーリーを読む。
		/// </summary>
		public void ReadEventStory(int event_story_id) {
			// オープンは既読した場合無条件で解除してください。
			openEventStories_.Remove(event_story_id);

			if (!IsReadEventStory(event_story_id)) {
				readEventStories_.Add(event_story_id);
			}
		}
		public bool IsReadEventStory(int event_story_id) {
			return readEventStories_.Contains(event_story_id);
		}
	#endregion
		/// <summary>
		/// Per-character affection progress; only characters in this dictionary can gain experience
		/// or unlock short stories by level.
		/// </summary>
		public Dictionary<int, CaptureTarget> captureTarget { get; private set; }
		public Dictionary<int, LvupInfo> charaLvupInfo{ get; private set; }
		/// <summary>
		/// 経験値を増やす
		/// </summary>
		/// <param name="add">経験値</param>
		public void AddCharaExp(int chara_id, int add) {
			// Same level-up loop as AddPlayerExp, but the level-up summary is kept per character
			// in charaLvupInfo, and each new level re-checks that character's short stories. At
			// max level (nextFullExp of 0 or less) the gain is ignored, and the character must be
			// in captureTarget.
			var target = captureTarget[chara_id];
			int next_exp = target.nextFullExp;
			if (next_exp <= 0) {
				return;
			}
			target.exp += add;
			while (next_exp <= target.exp) {
				if (charaLvupInfo.ContainsKey(chara_id)) {
					charaLvupInfo[chara_id].LvUp();
				} else {
					charaLvupInfo[chara_id] = new LvupInfo(target.lv, target.lv + 1);
				}

				target.lv ++;
				target.exp -= next_exp;
				next_exp = target.nextFullExp;

				CheckShortStoryCharaLv(chara_id);

				if (next_exp <= 0) {
					target.exp = 0;
					break;
				}
			}
		}
		/// <summary>
		/// Gives the same amount to every capture target whose master record has is_target set.
		/// </summary>
		public void AddCharaExpAll(int add) {
			foreach (var target in captureTarget) {
				MChara.One mChara = masterData_.mChara.Get(target.Value.chara_id);
				if (!mChara.is_target) {
					continue;
				}
				AddCharaExp(target.Value.chara_id, add);
			}
		}
		public int NextCharaExp(int chara_id) {
			return captureTarget[chara_id].nextExp;
		}
		public int NextCharaLvExp(int lv) {
			return masterData_.mCharaExp.GetNext(lv);
		}
		public void ClearCharaLvupInfo() {
			charaLvupInfo.Clear();
		}
		public void ClearCharaLvupInfo(int chara_id) {
			if (charaLvupInfo.ContainsKey(chara_id)) {
				charaLvupInfo.Remove(chara_id);
			}
		}

		public Dictionary<int, HaveCard> haveCard {get; private set;}
		public int cardAllParam { get; private set; }
		/// <summary>
		/// A second copy calls Add on the owned card instead of creating a new entry.
		/// </summary>
		public void GetCard(int card_id) {
			if (haveCard.ContainsKey(card_id)) {
				haveCard[card_id].Add();
			} else {
				haveCard[card_id] = new HaveCard(card_id);
			}
		}
		/// <summary>
		/// 編成中のデッキからキャラクターのアバターを取得する
		/// </summary>
		/// <returns>アバター ID</returns>
		public int CharaAvatar(int chara_id) {
			// Searches the selected deck in center, left, right, support order, and the first card
			// of the character decides. Its own avatar is used if positive; otherwise the
			// character's default avatar is used, even if a later card of the same character has
			// one.
			List<int> cardAll = NowDeck().AllCards();
			foreach (var card_id in cardAll) {
				if (0 < card_id) {
					var card = masterData_.mCard.Get(card_id);
					if (chara_id == card.chara_id) {
						if (0 < card.avatar_id) {
							return card.avatar_id;
						}
						break;
					}
				}
			}
			var chara = masterData_.mChara.Get(chara_id);
			return chara.default_avatar;
		}
	#region デッキ
		public int selectCardDeckIdx { get; set; }
		/// <summary>
		/// デッキ数
		/// </summary>
		public int cardDeckMax { get; private set; }
		public List<CardDeck> cardDecks { get; private set; }
		/// <summary>
		/// Indexes cardDecks with selectCardDeckIdx, which Init takes from deck_slot; the index
		/// must be below cardDeckMax.
		/// </summary>
		public CardDeck NowDeck() {
			return cardDecks[selectCardDeckIdx];
		}
		/// <summary>
		/// Character ids of the selected deck, read from the owned cards, so every card placed in
		/// the deck must be in haveCard.
		/// </summary>
		public List<int> NowDeckCharaIDs() {
			List<int> ids = new List<int>();
			var nowcards = NowDeck().AllCards();
			foreach (int card_id in nowcards) {
				if (card_id <= 0) {
					continue;
				}
				ids.Add(haveCard[card_id].chara_id);
			}
			return ids;
		}
		/// <summary>
		/// Same list built from danceDeck, in the dictionary's enumeration order.
		/// </summary>
		public List<int> DanceDeckCharaIDs() {
			List<int> ids = new List<int>();
			foreach (var kv in danceDeck) {
				if (kv.Value.Key <= 0) {
					continue;
				}
				ids.Add(haveCard[kv.Value.Key].chara_id);
			}
			return ids;
		}
	#endregion
		/// <summary>
		/// カードからストーリー、ボイス、レシピをゲットします。
		/// </summary>
		public void CheckOpenCharaCollection() {
			// Rebuilds voices and stories from scratch from each owned card's grow steps, while
			// recipes are only ever added. Cards whose master chara_id is 0 or less are skipped,
			// and a grow step grants at most one reward, checked as story first, then voice, then
			// recipe.
			ResetCharaGrowReward();
			var cards = new List<KeyValuePair<int, HaveCard>>(haveCard);
			foreach (var kv in cards) {
				HaveCard haveCard_ = kv.Value;
				var mCard = masterData_.mCard.Get(haveCard_.card_id);
				if (mCard.chara_id <= 0) {
					continue;
				}
				var mCardGrow = MCardGrow.Create(haveCard_.card_id);
				foreach (int grow_id in haveCard_.grow_ids) {
					var mGrow = mCardGrow.Get(grow_id);
					if (mGrow == null) {
						continue;
					}
					if (0 < mGrow.story) {
						GetCharaStory(mGrow.story);
					} else if (0 < mGrow.voice) {
						GetCharaVoice(mGrow.voice);
					} else if (0 < mGrow.recipe) {
						GetRecipe(mGrow.recipe);
					}
				}
			}
		}
		/// <summary>
		/// キャラクターの持っている音声のリスト
		/// </summary>
		public List<int> charaVoice { get; private set; }
		public bool IsHaveCharaVoice(int chara_voice_id) {
			return charaVoice.Contains(chara_voice_id);
		}
		public void GetCharaVoice(int chara_voice_id) {
			if (!IsHaveCharaVoice(chara_voice_id)) {
				charaVoice.Add(chara_voice_id);
			}
		}
		/// <summary>
		/// キャラクターの持っている立ち絵のリスト
		/// </summary>
		public List<int> charaStill { get; private set; }
		public bool IsHaveCharaStill(int chara_still_id) {
			return charaStill.Contains(chara_still_id);
		}
		public void GetCharaStill(int chara_still_id) {
			if (!IsHaveCharaStill(chara_still_id)) {
				charaStill.Add(chara_still_id);
			}
		}
		/// <summary>
		/// キャラクターの持っているストーリーのリスト
		/// </summary>
		public List<int> charaStory { get; private set; }
		public bool IsHaveCharaStory(int chara_story_id) {
			return charaStory.Contains(chara_story_id);
		}
		public void GetCharaStory(int chara_story_id) {
			if (!IsHaveCharaStory(chara_story_id)) {
				charaStory.Add(chara_story_id);
			}
		}
		/// <summary>
		/// キャラをもらった報酬をクリアします
		/// </summary>
		public void ResetCharaGrowReward() {
			// Clears voices and stories only; stills and recipes stay.
			charaVoice.Clear();
			charaStory.Clear();
		}
	#region ジュエル
		public HaveJewel haveJewel { get; private set; }
	#endregion
	#region tmp
		public int tempSelectChara { get; set; }
		public int tempSelectCard { get; set; }
		public int tempSelectInterior { get; set; }
		public int tempSelectFoodMaterial { get; set; }
		public FieldObject selectFieldObject { get; set; }
	
		/// <summary>
		/// 作業中の厨房
		/// </summary>
		public int selectKitchen { get; set; }
		/// <summary>
		/// 選択中の料理
		/// </summary>
		public int orderFood { get; set; }
	#endregion
	#region 他プレイヤー
		public int selectAnotherUser { get; set; }
		public string selectAnotherUserName { get; set; }
	#endregion
	#region チュートリアル
		public int tutorialStep { get; set; }
		/// <summary>
		/// True for any step other than TutorialStep.END.
		/// </summary>
		public bool isTutorial {
			get {
				return (TutorialStep.END != tutorialStep);
			}
		}
		/// <summary>
		/// Tutorial counterpart of Init: builds state from the master initial values (MInit) rather
		/// than server JSON, in much the same order, leaving events, stories, items and messages
		/// empty.
		/// </summary>
		public void TutorialLoad() {
			masterData_       = MasterData.Get();
			
			// 基本情報
			MInit mInit       = masterData_.mInit;
			
			playerLv          = mInit.lv;
			playerExp         = mInit.exp;
			money             = mInit.money;
			coin              = mInit.coin;
			selectCardDeckIdx = 0;
			profile           = masterData_.mMessageType.GetUserName().default_message;
			

		// ▼料理▼
			haveFood         = new Dictionary<int, HaveItem>();
			favFood          = new List<int>();
		// ▲料理▲


			haveFoodMaterial                = new Dictionary<int, HaveItem>();
			haveInterior		            = new HaveInterior();
			foreach (var interior in mInit.interior) {
				haveInterior.Add(interior.interior_id, 1, false);
			}
			shopSetting         = new AreaSetting(haveInterior, AreaSetting.AreaMode.SHOP);
			kitchenSetting      = new AreaSetting(haveInterior, AreaSetting.AreaMode.KITCHEN);

			{
				MUtility mUtility           = masterData_.mUtility;
				int stage_id                = mInit.stage;
				int wall_id                 = mInit.area_wall;
				int floor_id                = mInit.area_floor;
				int door_id                 = mInit.door;
				int size_max                = mInit.shop_size_max;
				int size_x                  = mInit.shop_size_x;
				int size_z                  = mInit.shop_size_z;
				int kitchen_wall_id         = mInit.kitchen_wall_id;
				int kitchen_floor_id        = mInit.kitchen_floor_id;
				shopBgInterior              = mInit.background_id;
				shopSetting.ResizeMax(size_max).Resize(size_x, size_z);
				shopSetting.SetStageID(stage_id).SetAreaWallID(wall_id).SetAreaFloorID(floor_id).SetDoorID(door_id);
				kitchenSetting.Resize(mUtility.kitchen_size_x, mUtility.kitchen_size_z);
				kitchenSetting.SetAreaWallID(kitchen_wall_id).SetAreaFloorID(kitchen_floor_id);

				haveInterior.Use(stage_id, 1);
				haveInterior.Use(wall_id, 1);
				haveInterior.Use(floor_id, 1);
				haveInterior.Use(door_id, 1);
				foreach (var item in mInit.interior) {
					int item_id       = item.interior_id;
					MInterior.One mItem = masterData_.mInterior.Get(item_id);
					if (mItem == null) { continue; }
					int xx            = item.x;
					int zz            = item.z;
					int r             = item.rotate;
					if (r < 100) {
						shopSetting.SetInterior(item_id, xx, zz, r);
					} else {
						kitchenSetting.SetInterior(item_id, xx, zz, r - 100);
					}
					haveInterior.Use(item_id, 1);
				}
			}

			captureTarget   = new Dictionary<int, CaptureTarget>();
			foreach (var mChara in masterData_.mChara.GetTargetList()) {
				captureTarget[mChara.chara_id] = new CaptureTarget(mChara.chara_id);
			}
			// Each entry's value holds the level at index 0 and the experience at index 1; a level
			// of 0 or less leaves the level unchanged.
			foreach (var target in mInit.chara_lv) {
				if (captureTarget.ContainsKey(target.Key)) {
					if (0 < target.Value[0]) {
						captureTarget[target.Key].DebugSetLv(target.Value[0]);
					}
					captureTarget[target.Key].DebugSetExp(target.Value[1]);
				}
			}

			haveCard        = new Dictionary<int, HaveCard>();
			foreach (int card_id in mInit.card) {
				haveCard[card_id] = new HaveCard(card_id);
			}
			cardDeckMax         = masterData_.mUtility.card_deck_max;
			// それぞれを ユーザーデータに登録していきます。
			cardDecks           = new List<CardDeck>();
			for (int i = 0; i < cardDeckMax; i++) {
				cardDecks.Add(new CardDeck());
			}
			// Every deck gets the same initial cards and a default name.
			for (int i = 0; i < cardDeckMax; i++) {
				int deck_id     = i;
				CardDeck deck   = cardDecks[deck_id];
				deck.name       = string.Format(masterData_.mMessageType.GetDeckName().default_message, deck_id + 1);

				deck.SetCenter(mInit.deck_center);
				deck.SetLeft(mInit.deck_left);
				deck.SetRight(mInit.deck_right);
				deck.SetSupport1(mInit.deck_support1);
				deck.SetSupport2(mInit.deck_support2);
				deck.SetSupport3(mInit.deck_support3);
			}

			// アバターのリストを最初に作る。
			havePlayerAvatar = new List<int>();
			favAvatar        = new List<int>();
			// The avatar map's values are the owned avatars, and its keys are the types they are
			// equipped in below.
			foreach (var item  in mInit.avatar) {
				havePlayerAvatar.Add(item.Value);
			}

			// 着ているアバター(プレイヤー)
			equipPlayerAvatar = new Dictionary<int, int>();
			for (int i = MAvatar.Type.MIN; i <= MAvatar.Type.MAX; i++) {
				equipPlayerAvatar[i] = 0;
			}
			foreach (var item  in mInit.avatar) {
				SetPlayerAvatar(item.Key, item.Value);
			}
			// ジュエルを準備するところから
			{
				haveJewel = new HaveJewel();
				
				InitDanceClientChara();
			}

			// お客さんを準備します
			{
				clientOrder = new ClientOrder();
			}

			// 厨房アイテムを準備します
			kitchenItem         = new Dictionary<int, KitchenItem>();
			// Kitchens come from initial interiors that link to a kitchen_id; each gets its master
			// default stock and an empty KitchenItem.
			foreach (var mInterior in mInit.interior) {
				var mItem = masterData_.mInterior.Get(mInterior.interior_id);
				if (mItem == null || mItem.interior_id <= 0) { continue; }
				int kitchen_id = mItem.kitchen_id;
				if (kitchen_id <= 0) { continue; }
				MKitchen.One mKitchen = masterData_.mKitchen.Get(kitchen_id);
				if (mKitchen == null) { continue; }
				kitchenStock_[kitchen_id] = mKitchen.defaultStock;
				kitchenItem[kitchen_id] = new KitchenItem(kitchen_id);
			}
			
			// スキルダンスを準備します
			ResetSkillDanceGauge();
			FinishSkillDance();

			SetDanceClientTimer();

			// Event
			eventDance = new Dictionary<int, EventDance>();
			eventCook  = new Dictionary<int, EventCook>();
			eventPrize = new Dictionary<int, int>();

			// キャラ図鑑
			readMainStories_.Clear();
			openShortStories_.Clear();
			readShortStories_.Clear();
			charaStill.Clear();

			// ストーリ
			readMainStories_.Clear();
			openShortStories_.Clear();
			readShortStories_.Clear();
			openCardStories_.Clear();
			readCardStories_.Clear();
			openEventStories_.Clear();
			readEventStories_.Clear();
			
			haveItem = new Dictionary<int, HaveItem>();

			userMessages_.Clear();
			
			config.notice_event   = false;
			config.notice_kitchen = false;
			shopSetting.UpdateAreaObject();
			kitchenSetting.UpdateAreaObject();

			List<MChara.One> templist = masterData_.mChara.GetTargetList();
			tempSelectChara = templist[0].chara_id;
			CheckOpenCharaCollection();
			ResetSkillFactor();

			// ミキサーボリューム設定
			Sound sound = Sound.Get();
			sound.SetVolumeBgm(config.bgm_volume);
			sound.SetVolumeSe(config.se_volume);
			sound.SetVolumeVoice(config.voice_volume);
			
			// ショートストーリはこの段階で生成します
			CheckShortStoryPlayerLv();
			CheckShortStoryCharaLv();

			charaLvupInfo       = new Dictionary<int, LvupInfo>();
		}
	#endregion
	// ▲ユーザーデータ▲

		// ▼クライアントマネージャ▼
		public ClientOrder clientOrder { get; private set; }
		/// <summary>
		/// A null array keeps the current users. Otherwise the dictionary is refilled, and a later
		/// entry with the same user_id wins.
		/// </summary>
		public void SetClientUser(JSON2Array jsonArray) {
			if (jsonArray == null) {
				return;
			}
			clientUser_.Clear();
			for (int i = 0; i < jsonArray.size(); i++) {
				ClientUser user = new ClientUser(jsonArray.getJSON2Object(i));
				clientUser_[user.user_id] = user;
			}
		}
		/// <summary>
		/// Returns null when the id is unknown.
		/// </summary>
		public ClientUser GetClientUser(int user_id) {
			return clientUser_.ContainsKey(user_id) ? clientUser_[user_id] : null;
		}

		public void RemoveClientUser(int user_id) {
			clientUser_.Remove(user_id);
		}
		public void ClearClientUser(int user_id) {
			clientUser_.Clear();
		}
		/// <summary>
		/// Client capacity is the usable seats plus one, combined with ConstData.MAX_CLIENT through
		/// Util.SmallOf; for example, 4 seats give 5 unless the limit is lower.
		/// </summary>
		public int ClientCount() {
			return Util.SmallOf(ConstData.MAX_CLIENT, shopSetting.EnableSitSeat().Count + 1);	// 厨房分は +1
		}
		
		/// <summary>
		/// ダンスクライアント
		/// </summary>
		public List<DanceClient> danceClientList { get; private set; }
		public Dictionary<int, ClientCharaCount> danceClientCharaCount { get; private set; }
		/// <summary>
		/// Creates client_dance_max empty dance slots and one support countdown per character
		/// client. Each starting count is support_count plus an offset drawn without replacement
		/// from 0, interval, 2 * interval and so on, so every character gets a different offset.
		/// Example: interval 5, count 10 and three characters give counts 10, 15 and 20, assigned
		/// at random.
		/// </summary>
		private void InitDanceClientChara() {
			List<MDanceClient.One> mDanceClients = masterData_.mDanceClient.GetCharaList();
			List<int> charaSupport = new List<int>();
			// 支援上限
			int support_interval = masterData_.mUtility.client_dance_support_interval;
			int support_count    = masterData_.mUtility.client_dance_support_count;

			danceClientList = new List<DanceClient>();
			for (int i = 0; i < masterData_.mUtility.client_dance_max; i++) {
				danceClientList.Add(new DanceClient(0, false));
			}

			danceClientCharaCount = new Dictionary<int, ClientCharaCount>();
			for (int i = 0; i < mDanceClients.Count; i++) {
				charaSupport.Add(support_interval * i);
			}
			// 支援カウントプール
			foreach (var sClient in mDanceClients) {
				// 支援カウントプールからランダムで数値を得る
				int cnt = Util.RandInt(0, charaSupport.Count - 1);
				int charaID = masterData_.mDanceClient.Get(sClient.client_id).chara_id;
				danceClientCharaCount[charaID] = new ClientCharaCount(
					charaID, sClient.client_id,
					support_count + charaSupport[cnt]
				);
				// プールから除去
				charaSupport.RemoveAt(cnt);
			}
		}
		/// <summary>
		/// ダンス画面からサーバーリクエスト及び、画面ログインに使用する
		/// </summary>
		/// <param name="chara_id">支援キャラのキャラクターID</param>
		/// <param name="count">残りカウント</param>
		public void SetupDanceSupportCnt(int chara_id, int count) {
			// Unknown characters are ignored; the server value replaces the random starting count.
			if (!danceClientCharaCount.ContainsKey(chara_id)) {
				return;
			}
			danceClientCharaCount[chara_id].count = count;
		}
		/// <summary>
		/// ログインした時に呼ばれる
		/// </summary>
		/// <param name="count"></param>
		public void SetupDanceClientCnt(int count) {
			for (int i = 0; i < count; i++) {
				AddDanceClient(i, true);
			}
		}
		/// <summary>
		/// ランダムで出現する処理
		/// </summary>
		public void UpdateDanceClient() {
			// Called per frame: finds the first free slot and counts the timer down only for it.
			// When the timer runs out, a random visible client fills that slot and the timer
			// restarts. The break means at most one slot is handled per call, and with no free
			// slot the timer does not move.
			if (!danceClientRun) {
				return;
			}
			for (int i = 0; i < danceClientList.Count; i++) {
				if (0 < danceClientList[i].client_id) {
					continue;
				}
				danceClientTimer_ -= UnityEngine.Time.deltaTime;
				if (danceClientTimer_ <= 0.0f) {
					danceClientList[i] = new DanceClient(masterData_.mDanceClient.Random(0).client_id, true);
					SetDanceClientTimer();
				}
				break;
			}
		}
		/// <summary>
		/// Random delay between client_normal_come_min and client_normal_come_max from mUtility.
		/// </summary>
		private void SetDanceClientTimer() {
			danceClientTimer_ = Util.RandFloat(
				masterData_.mUtility.client_normal_come_min,
				masterData_.mUtility.client_normal_come_max
			);
		}
		/// <summary>
		/// ダンスクライアントの追加
		/// </summary>
		/// <returns>顧客ID_mDanceClient</returns>
		public int AddDanceClient(int index, bool is_apper = false) {
			// Fills the slot at index. A supporting character in the current deck whose countdown
			// has reached 0 and whose client is not already shown takes priority, and that client
			// is created with is_apper false whatever the argument. Otherwise a random master
			// client is used. Returns the client id, or 0 for a bad index.
			if (index < 0 || danceClientList.Count <= index) {
				return 0;
			}
			List<int> nowClient = new List<int>();
			foreach (var nowClt in danceClientList) {
				nowClient.Add(nowClt.client_id);
			}

			// 支援優先
			CardDeck deck = NowDeck();
			foreach (var kv in danceClientCharaCount) {
				var nowCCC = kv.Value;
				if (!deck.IsSetChara(nowCCC.chara_id)) {
					continue;	// バトルメンバに入っていない場合はスルー
				}
				if (nowClient.Contains(nowCCC.client_id)) {
					continue;	// すでに現在出させている場合はスルー
				}
				if (nowCCC.count <= 0) {
					danceClientList[index] = new DanceClient(nowCCC.client_id);
					return nowCCC.client_id;
				}
			}
			int mMasterClientID = masterData_.mDanceClient.Random(0).client_id;
			danceClientList[index] = new DanceClient(mMasterClientID, is_apper);
			return mMasterClientID;
		}
		/// <summary>
		/// ダンスクライアントのタップ処理
		/// </summary>
		public void TapDanceClient(int index) {
			// Applies only to characters in the current deck. The tapped client's character resets
			// to the full support count, and every other character counts down by one, stopping at
			// 0.
			if (index < 0 || danceClientList.Count <= index) {
				return;
			}
			int mMasterClientID = danceClientList[index].client_id;
			List<int> nowClient = new List<int>();
			foreach (var nowClt in danceClientList) {
				nowClient.Add(nowClt.client_id);
			}
			
			CardDeck deck = NowDeck();
			foreach (var kv in danceClientCharaCount) {
				var nowCCC = kv.Value;
				if (!deck.IsSetChara(nowCCC.chara_id)) {
					continue;	// バトルメンバに入っていない場合はスルー
				}
				// 支援
				if (mMasterClientID == nowCCC.client_id) {
					nowCCC.count = masterData_.mUtility.client_dance_support_count;
				} else if (0 < nowCCC.count) {
					nowCCC.count --;
				}
			}
		}
		// ▲クライアントマネージャ▲
		// ▼Event▼
		public Dictionary<int, EventDance> eventDance { get;	private set; }
		/// <summary>
		/// 使用できるイベントIDを取得する
		/// </summary>
		public int OpenEventDanceID() {
			// Outside DEVELOP mode this returns 0 without checking any event; otherwise it returns
			// the first open dance event in dictionary order.
			if (ConstData.appMode != ConstData.APP_MODE.DEVELOP) {
				return 0;
			}
			foreach (var evt in eventDance) {
				if (evt.Value.IsOpen()) {
					return evt.Key;
				}
			}
			return 0;
		}
		/// <summary>
		/// 使用できるイベント交換所IDを取得する
		/// </summary>
		public int TradeEventDanceID() {
			// Same mode rule, checking the trade window instead of the event window.
			if (ConstData.appMode != ConstData.APP_MODE.DEVELOP) {
				return 0;
			}
			foreach (var evt in eventDance) {
				if (evt.Value.IsTrade()) {
					return evt.Key;
				}
			}
			return 0;
		}

		/// <summary>
		/// ダンスイベントポイント加算
		/// </summary>
		public void AddEventDancePoint(int event_id, int point) {
			// Applies the deck bonus with integer rounding up: (point * rate + 99) / 100. Example:
			// 37 points at rate 115 gives 4354 / 100 = 43.
			if (!eventDance.ContainsKey(event_id)) {
				return;
			}
			int _point = (point * EventDanceBonusRate(event_id) + 99) / 100;
			eventDance[event_id].AddEventPoint(_point);
		}
		/// <summary>
		/// ダンスイベントボーナスカードの補正％を求める
		/// </summary>
		public int EventDanceBonusRate(int event_id) {
			// Starts at 100 and adds each deck card's bonus for this event at its skill level;
			// cards unknown to mCard are skipped.
			int _rate = 100;
			List<int> nowDeck = NowDeck().AllCards();
			foreach (int card_id in nowDeck) {
				if (card_id <= 0) {
					continue;
				}
				var mCard = masterData_.mCard.Get(card_id);
				if (mCard == null) {
					continue;
				}
				_rate += masterData_.mEventBoostCard.GetBonusRate(event_id, card_id, haveCard[card_id].skillLv);
			}
			return _rate;
		}

		/// <summary>
		/// This and the wrappers below forward to the event's client table and ignore unknown event
		/// ids.
		/// </summary>
		public void AddDanceEventClient(int event_id, int client_id, int count) {
			if (!eventDance.ContainsKey(event_id)) {
				return;
			}
			eventDance[event_id].AddDanceEventClient(client_id, count);
		}
		public void TapDanceEventClient(int event_id, int client_id, int count = 1) {
			if (!eventDance.ContainsKey(event_id)) {
				return;
			}
			eventDance[event_id].TapDanceEventClient(client_id, count);
		}
		/// <summary>
		/// Applies each client id and count pair in turn.
		/// </summary>
		public void MatchDanceEventClient (int event_id, Dictionary<int, int> client) {
			if (!eventDance.ContainsKey(event_id)) {
				return;
			}
			foreach (var one in client) {
				eventDance[event_id].MatchDanceEventClient(one.Key, one.Value);
			}
		}
		public void MatchDanceEventClient (int event_id, int client_id, int count) {
			if (!eventDance.ContainsKey(event_id)) {
				return;
			}
			eventDance[event_id].MatchDanceEventClient(client_id, count);
		}

		public Dictionary<int, EventCook> eventCook { get;	private set; }
		/// <summary>
		/// 使用できるイベントIDを取得する
		/// </summary>
		public int OpenEventCookID() {
			// Same DEVELOP-only rule as the dance event lookup.
			if (ConstData.appMode != ConstData.APP_MODE.DEVELOP) {
				return 0;
			}
			foreach (var evt in eventCook) {
				if (evt.Value.IsOpen()) {
					return evt.Key;
				}
			}
			return 0;
		}
		/// <summary>
		/// 使用できるイベント交換所IDを取得する
		/// </summary>
		public int TradeEventCookID() {
			if (ConstData.appMode != ConstData.APP_MODE.DEVELOP) {
				return 0;
			}
			foreach (var evt in eventCook) {
				if (evt.Value.IsTrade()) {
					return evt.Key;
				}
			}
			return 0;
		}
		/// <summary>
		/// 料理イベントポイント加算
		/// </summary>
		public void AddEventCookPoint(int event_id, int point) {
			// Cooking points get no deck bonus, unlike AddEventDancePoint.
			if (!eventCook.ContainsKey(event_id)) {
				return;
			}
			eventCook[event_id].AddEventPoint(point);
		}
		public Dictionary<int, int>			eventPrize { get;	private set; }
		/// <summary>
		/// 特別報酬を交換した数(ログイン時に使用する)
		/// </summary>
		public void SetEventPrize(int prize_id, int count) {
			// Overwrites the count, whereas GetEventPrize adds to it.
			eventPrize[prize_id] = count;
		}
		/// <summary>
		/// 特別報酬を交換した数
		/// </summary>
		public void GetEventPrize(int prize_id, int count = 1) {
			if (!eventPrize.ContainsKey(prize_id)) {
				eventPrize[prize_id] = count;
			} else {
				eventPrize[prize_id] += count;
			}
		}
		/// <summary>
		/// 特別報酬を交換しているかどうか
		/// </summary>
		public int GetEventPrizeCount(int prize_id) {
			// Returns 0 for prizes never exchanged.
			if (!eventPrize.ContainsKey(prize_id)) {
				return 0;
			}
			return eventPrize[prize_id];
		}
		// ▲Event▲
		// ▼ギフト▼
		public Dictionary<int, GiftItem> giftItem { get;	private set; }
		/// <summary>
		/// Number of gifts. LoadGift and RemoveGift set it from the dictionary, while AddGiftCount
		/// changes it without adding entries.
		/// </summary>
		public int giftItemCount { get; private set; }
		/// <summary>
		/// Coroutine: requests the gift list, and only when both the transport result and the
		/// response result are 0 does it reload the gifts and invoke OkFunc. Other outcomes only
		/// log and leave the gifts unchanged.
		/// </summary>
		public IEnumerator GiftCheck(SimpleFunc OkFunc = null) {
			var connect = SvrConnect.GiftList();
			yield return connect.Connect(3);
			if (connect.result == 0) {
				var json_result = connect.GetResponceJson();
				int result = json_result.getInt("result");
				if (result == 0) {
					Util.Tr("UPDATE GIFT SUCCESSED");
					LoadGift(json_result);
					if (OkFunc != null) {
						OkFunc.Invoke();
					}
				} else {
					Util.Tr("UPDATE GIFT ERROR");
				}
			} else {
				Util.Tr("UPDATE GIFT FAILED");
			}
		}
		/// <summary>
		/// Replaces all gifts with the server list and sets the count to the number of entries
		/// actually stored.
		/// </summary>
		public void LoadGift(JSON2Object json) {
			giftItem.Clear();
			JSON2Array jsonArray = json.getJSON2Array("gift");
			for (int i = 0; i < jsonArray.size(); i++) {
				JSON2Object item = jsonArray.getJSON2Object(i);
				int id       = item.getInt("id");
				int type     = item.getInt("type");
				int item_id  = item.getInt("item_id");
				int num      = item.getInt("num");
				string comment = item.getString("comment");
				string limitdate= item.getString("limitdate");
				SetNewGift(id, type, item_id, num, comment, new Date(limitdate));
			}
			giftItemCount = giftItem.Count;
		}
		/// <summary>
		/// The first gift with a given id wins; later duplicates are ignored.
		/// </summary>
		public void SetNewGift(int gift_id, int type, int item_id, int num, string comment, Date limit)
		{
			if (giftItem.ContainsKey(gift_id)) {
				return;
			}
			giftItem[gift_id] = new GiftItem(type, item_id, num, comment, limit);
		}
		/// <summary>
		/// Grants the gift's contents but does not remove it, so RemoveGift must be called
		/// separately. COIN, DANCE_MUSIC and DANCER gifts grant nothing here, avatars, cards and
		/// recipes ignore num, and STORY opens an event story.
		/// </summary>
		public void ReciveGift(int gift_id)
		{
			if (!giftItem.ContainsKey(gift_id)) {
				return ;
			}
			var gift_item = giftItem[gift_id];
			switch(gift_item.type) {
				case GiftItem.Type.MONEY:
					AddMoney(gift_item.num);
					break;
				case GiftItem.Type.COIN:
					break;
				case GiftItem.Type.AVATAR:
					GetPlayerAvatar(gift_item.item_id);
					break;
				case GiftItem.Type.INTERIOR:
					haveInterior.Add(gift_item.item_id, gift_item.num, false);
					break;
				case GiftItem.Type.CARD:
					GetCard(gift_item.item_id);
					break;
				case GiftItem.Type.FOOD:
					GetFood(gift_item.item_id, gift_item.num);
					break;
				case GiftItem.Type.FOOD_MATERIAL:
					GetFoodMaterial(gift_item.item_id, gift_item.num);
					break;
				case GiftItem.Type.ITEM:
					GetItem(gift_item.item_id, gift_item.num);
					break;
				case GiftItem.Type.RECIPE:
					GetRecipe(gift_item.item_id);
					break;
				case GiftItem.Type.STORY:
					OpenEventStory(gift_item.item_id);
					break;
				case GiftItem.Type.DANCE_MUSIC:
					break;
				case GiftItem.Type.DANCER:
					break;
			}
		}
		/// <summary>
		/// Recounts from the dictionary, undoing any AddGiftCount adjustment.
		/// </summary>
		public void RemoveGift(int gift_id) {
			giftItem.Remove(gift_id);
			giftItemCount = giftItem.Count;
		}
		/// <summary>
		/// Changes only the counter, for example to show gifts not yet loaded.
		/// </summary>
		public void AddGiftCount(int count = 1) {
			giftItemCount += count;
		}
		// ▲ギフト▲
		// ▼ログインボーナス▼
		/// <summary>
		/// return ログインボーナスがあるかどうか
		/// </summary>
		public bool IsExistLoginBonus()
		{
			return 0 < loginBonus.Count;
		}
		/// <summary>
		/// return ログインボーナスがあるかどうか
		/// </summary>
		public bool IsExistLoginBonus(ref int loginbonus_id, ref int day)
		{
			// Reports the front entry without removing it.
			if (0 < loginBonus.Count) {
				var kvp = loginBonus[0];
				loginbonus_id	= kvp.Key;
				day				= kvp.Value;
				return true;
			}
			return false;
		}
		/// <summary>
		/// ログインボーナスを追加
		/// </summary>
		public void AddLoginBonus(int loginbonus_id, int day) {
			// Skips a pair whose id and day are both already queued; the same id with another day
			// is added.
			foreach (var kvp in loginBonus) {
				if (kvp.Key == loginbonus_id && kvp.Value == day) {
					return;
				}
			}
			loginBonus.Add(new KeyValuePair<int, int>(loginbonus_id, day));
		}
		/// <summary>
		/// Drops the front entry, and does nothing when the queue is empty.
		/// </summary>
		public void RemoveLoginBonus() {
			if (0 < loginBonus.Count) {
				loginBonus.RemoveAt(0);
			}
		}
		// ▲ログインボーナス▲
		// ▼オプション▼
		/// <summary>
		/// 設定
		/// </summary>
		public Config config { get; private set; }
		// ▲オプション▲
	}
}
