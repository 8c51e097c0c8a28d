// Stands in for the game's API server (<svrver>/if/ms_if.php) and its receipt check (<svrver>/if/iab.php): each
// operation the client sends, answered from the users' state (made at registration, kept in memory, written to the
// state file after each call) and from the master CSVs the client downloads. Fields of a user that start with "_"
// are the server's own; the friendships, visits, messages and receipts between users are kept beside the users.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using jp_co_norterix_data;

namespace GameServer
{
	public class Api
	{
		// Result codes the client knows (SvrConnect).
		public const int OK = 0, Mainte = 1, SessionOut = 1001001, NoUser = 1100101, MoveMistake = 1100301,
			CannotCreate = 1100201, AlreadyCreate = 1100202, OutOfSale = 1080002,
			FriendOrderAlready = 1070101, FriendOrderBoth = 1070102, FriendOrderFriend = 1070103, FriendOrderNotExist = 1070104,
			FriendAgreeNotExist = 1070201, FriendRejectNotExist = 1070301, FriendOrderCancelNotExist = 1070401, FriendRemoveNotExist = 1070501,
			MessageNgUser = 1150102;
		// The stand-in's own code for a request it refuses: an unknown id, or an operation it does not make
		// (the client shows its connect-error dialog with the code).
		public const int Refused = 9;
		const int NameEntry = 1, TutorialEnd = 10000;	// TutorialStep
		static readonly string[] Jewels = { "da_s", "da_m", "da_l", "vo_s", "vo_m", "vo_l", "rh_s", "rh_m", "rh_l" };
		// The deck's slots and the fields of a dance result that carry them (UserData.SetDanceResult).
		static readonly string[][] DanceSlots = { new[] { "center", "center" }, new[] { "leftside", "left" }, new[] { "rightside", "right" },
			new[] { "support1", "support1" }, new[] { "support2", "support2" }, new[] { "support3", "support3" } };

		class Session { public JsonObject user; public string day; }

		readonly Master master;
		readonly string stateFile;
		readonly JsonObject state;
		readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();
		readonly Random random = new Random();
		readonly List<int> cleared = new List<int>();	// the missions the current call cleared (Advance)
		string sessionOutSeen;

		public Api(string csvDir, string stateFile)
		{
			master = new Master(csvDir);
			this.stateFile = stateFile;
			state = File.Exists(stateFile) ? JsonNode.Parse(File.ReadAllText(stateFile)).AsObject()
				: new JsonObject { ["next_id"] = 1, ["users"] = new JsonArray() };
		}

		JsonArray Users { get { return state["users"].AsArray(); } }
		JsonObject Find(string key, string value) { return value == "" ? null : Users.OfType<JsonObject>().FirstOrDefault(u => S(u[key]) == value); }

		void Save()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(stateFile)));
			File.WriteAllText(stateFile + ".tmp", state.ToJsonString(new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
			File.Move(stateFile + ".tmp", stateFile, true);
		}

		// One API call. Maintenance answers result 1 with mainte_info. VELTERO_SERVER_SESSION_OUT, when it
		// turns on or takes a new value, ends every session given so far, so the next call answers 1001001 and
		// the client logs in again; set to an operation ("Gift/GiftList"), it ends them when that operation is
		// called. A session begun on an earlier server day (see VELTERO_SERVER_DAY_CHANGE) gets is_himatagi 1,
		// which the client reads as the day change.
		public JsonObject Call(JSON2Object q)
		{
			string mainte = Server.Maintenance();
			if (mainte != null) return new JsonObject { ["result"] = Mainte, ["mainte_info"] = mainte };
			string ope = q.getString("ope");
			string sessionOut = Server.Setting("VELTERO_SERVER_SESSION_OUT");
			if (sessionOut != null && (sessionOut.Contains('/') ? sessionOut == ope : sessionOut != sessionOutSeen)) sessions.Clear();
			sessionOutSeen = sessionOut;
			if (Server.Setting("VELTERO_SERVER_DAY_CHANGE") == ope) Server.DaysPassed = 1;
			JsonObject reply;
			if (ope.StartsWith("Login/", StringComparison.Ordinal)) reply = Login(ope, q);
			else if (!sessions.TryGetValue(q.getString("sess"), out Session s)) return Result(SessionOut);
			else
			{
				cleared.Clear();
				reply = Op(ope, q, s.user);
				if (cleared.Count > 0) reply["clear_mission"] = new JsonArray(cleared.Select(m => (JsonNode)m).ToArray());	// ServerFlag.Set reads it from any reply
				if (ope.StartsWith("Tutorial/") && q.has("step") && L(reply["result"]) == OK) s.user["_tutorial"] = q.getInt("step");	// the step the tutorial reports, kept once its operation succeeded
				if (s.day != Server.Today()) reply["is_himatagi"] = 1;
				s.user["_updated"] = Server.Time(Server.Now());	// the last play, shown to the other users (updated)
			}
			Save();
			return reply;
		}

		static JsonObject Result(int result) { return new JsonObject { ["result"] = result }; }

		JsonObject Login(string ope, JSON2Object q)
		{
			JsonObject u;
			string udid = q.getString("udid");
			switch (ope)
			{
				case "Login/login":	// by udid; an unknown one answers "no user", so the client registers
					u = Find("_udid", udid);
					return u == null ? Result(NoUser) : NewSession(u, "user_id", "uid", "tutorial", "user_code");
				case "Login/Login":	// by uid, from a device with no udid
					u = Find("_uid", q.getString("uid"));
					return u == null ? Result(NoUser) : NewSession(u, "user_id", "user_code");
				case "Login/regist":
					if (udid == "") return Result(Refused);
					Detach(udid);
					u = NewUser(udid);
					Users.Add(u);
					return NewSession(u, "user_id", "uid", "user_code");
				case "Login/move":	// the takeover code and password move that user to this device
					u = Find("_code", q.getString("code"));
					if (u == null || udid == "" || S(u["_password"]) == "" || S(u["_password"]) != q.getString("password"))
						return Result(MoveMistake);
					Detach(udid);
					u["_udid"] = udid;
					u["_password"] = "";
					return Result(OK);
			}
			return Result(Refused);
		}

		void Detach(string udid) { foreach (JsonObject other in Users.OfType<JsonObject>().Where(o => S(o["_udid"]) == udid)) other["_udid"] = ""; }

		// A login's answer. A user without a name goes to name entry; a named one gets the tutorial step
		// kept from the tutorial's reports (TutorialStep.END once it has ended), from which the client goes on.
		JsonObject NewSession(JsonObject u, params string[] keys)
		{
			string sess = Guid.NewGuid().ToString("N");
			sessions[sess] = new Session { user = u, day = Server.Today() };
			JsonObject r = Result(OK);
			r["sess"] = sess;
			foreach (string k in keys)
				r[k] = k == "uid" ? S(u["_uid"]) : k == "tutorial" ? (S(u["name"]) == "" ? NameEntry : L(u["_tutorial"])) : u[k].DeepClone();
			return r;
		}

		// A new user from the master data: init.csv (key/value rows, as MInit reads them for the local
		// tutorial), the default avatars of avatar.csv, the target characters of chara.csv, the kitchens of the
		// placed interiors (interior.csv kitchen_id; max_stock: kitchen.csv's free stock slots, MKitchen's
		// defaultStock) and card_deck_max decks (utility.csv).
		JsonObject NewUser(string udid)
		{
			int id = (int)L(state["next_id"]);
			state["next_id"] = id + 1;
			List<Dictionary<string, string>> init = master.Rows("init");
			IEnumerable<Dictionary<string, string>> Init(string key) { return init.Where(r => Get(r, "key") == key); }
			int V(string key) { return Init(key).Select(r => N(r, "value1")).LastOrDefault(); }
			JsonObject u = new JsonObject
			{
				["user_id"] = id, ["user_code"] = (100000000 + id * 7919 % 900000000).ToString(), ["name"] = "", ["sname"] = "", ["profile"] = "",
				["birthday"] = 0, ["lv"] = Math.Max(1, V("lv")), ["exp"] = V("exp"), ["money"] = V("money"), ["dia"] = V("coin"), ["deck_slot"] = 0,
				["room"] = new JsonObject
				{
					["stage_id"] = V("stage"), ["wall_id"] = V("area_wall"), ["floor_id"] = V("area_floor"), ["door_id"] = V("door"),
					["size_max"] = V("shop_size_max"), ["size_x"] = V("shop_size_x"), ["size_z"] = V("shop_size_z"), ["kitchen_wall_id"] = V("kitchen_wall_id"),
					["kitchen_floor_id"] = V("kitchen_floor_id"), ["background_id"] = V("background_id"),
					["items"] = new JsonArray(Init("interior_set").Select(r => (JsonNode)new JsonObject { ["item_id"] = N(r, "value1"), ["x"] = N(r, "value2"), ["z"] = N(r, "value3"), ["r"] = N(r, "value4") }).ToArray()),
				},
				["comment"] = new JsonObject(), ["notify"] = new JsonObject { ["event"] = 1, ["prepare"] = 1 }, ["set_avatar"] = new JsonObject(),
				["jewel"] = new JsonObject { ["support"] = new JsonArray(), ["client_cnt"] = 0 }, ["_bonus"] = new JsonObject(),
				["_udid"] = udid, ["_uid"] = Guid.NewGuid().ToString("N"), ["_code"] = "", ["_password"] = "", ["_gift_next"] = 1, ["_bonus_day"] = "", ["_max_client"] = 0,
			};
			foreach (string list in "interior kitchen card deck avatar chara food food_mat item client chara_client client_user story collection event card_grow _gift".Split(' '))
				u[list] = new JsonArray();
			foreach (string j in Jewels) u["jewel"][j] = 0;
			// owned interiors: the placed ones and the room's stage, wall, floor and door; a kitchen for each placed kitchen interior
			List<int> owned = Init("interior_set").Select(r => N(r, "value1")).Concat(new[] { V("stage"), V("area_wall"), V("area_floor"), V("door") }.Where(i => i > 0)).ToList();
			foreach (IGrouping<int, int> g in owned.GroupBy(i => i)) A(u, "interior").Add(new JsonObject { ["item_id"] = g.Key, ["count"] = g.Count() });
			Kitchens(u);
			foreach (int card in Init("card").Select(r => N(r, "value1"))) GetCard(u, card);	// a card listed twice is held twice
			for (int slot = 0; slot < Math.Max(1, N(master.Utility(), "card_deck_max")); slot++)
			{
				JsonObject deck = new JsonObject { ["slot"] = slot, ["name"] = "" };
				foreach (string[] p in DanceSlots) deck[p[1]] = V("deck_" + p[1]);
				A(u, "deck").Add(deck);
			}
			// avatars: the is_default ones of avatar.csv; worn: init's player_avatar of each type, else the type's first default
			List<Dictionary<string, string>> defaults = master.Rows("avatar").Where(r => N(r, "is_default") != 0).ToList();
			List<int> have = defaults.Select(r => N(r, "avatar_id")).ToList();
			for (int type = 1; type <= 5; type++)
			{
				int avatar = Init("player_avatar").Where(r => N(r, "value1") == type).Select(r => N(r, "value2")).LastOrDefault();
				if (avatar <= 0) avatar = defaults.Where(r => N(r, "type") == type).Select(r => N(r, "avatar_id")).FirstOrDefault();
				u["set_avatar"][AvatarParts[type]] = avatar;
				if (avatar > 0) have.Add(avatar);
			}
			foreach (int avatar in have.Distinct()) A(u, "avatar").Add(new JsonObject { ["item_id"] = avatar, ["fav"] = 0 });
			foreach (Dictionary<string, string> c in master.Rows("chara").Where(r => N(r, "is_target") != 0))
			{
				Dictionary<string, string> lv = Init("chara").LastOrDefault(r => N(r, "value1") == N(c, "chara_id"));
				A(u, "chara").Add(new JsonObject { ["chara_id"] = N(c, "chara_id"), ["lv"] = Math.Max(1, N(lv, "value2")), ["exp"] = N(lv, "value3") });
			}
			return u;
		}

		// The worn avatar's fields of set_avatar by MAvatar.Type (1..5).
		static readonly string[] AvatarParts = { "", "hair", "face", "top", "bottom", "eye" };

		// A card as held (HaveCard): over is the count held, 1 for a new one.
		static JsonObject NewCard(int card) { return new JsonObject { ["card_id"] = card, ["over"] = 1, ["skill"] = 1, ["fav"] = 0, ["ev"] = 0 }; }

		JsonObject Op(string ope, JSON2Object q, JsonObject u)
		{
			JsonObject r = Result(OK);
			switch (ope)
			{
				case "Tutorial/setName":
					if (S(u["name"]) != "") return Result(AlreadyCreate);
					if (q.getString("name") == "" || q.getString("sname") == "") return Result(CannotCreate);
					Copy(u, q, "name", "sname", "birthday");
					return r;
				case "Player/LoadUser":
					foreach (KeyValuePair<string, JsonNode> kv in u.Where(kv => !kv.Key.StartsWith("_"))) r[kv.Key] = kv.Value?.DeepClone();
					return r;
				case "MyPage/check": r["loginbonus"] = LoginBonus(u); return r;
				case "Gift/GiftList":	// the gifts not past their limit
					r["gift"] = new JsonArray(A(u, "_gift").Where(g => !Past(g)).Select(g => g.DeepClone()).ToArray());
					return r;
				case "Gift/ReceiveGift": return ReceiveGift(u, q);
				case "Gift/giftHistory": r["gift"] = A(u, "_gift_history").DeepClone(); return r;	// newest first
				case "MyPage/getMission":	// each mission of mission.csv as MissionMenu.MissionProgress reads it
					r["mission"] = new JsonArray(master.Rows("mission").Select(m => Mission(u, N(m, "mission_id"))).Select(m => (JsonNode)new JsonObject { ["mission_id"] = L(m["mission_id"]),
						["progress"] = L(m["progress"]), ["is_clear"] = L(m["is_clear"]), ["clear_date"] = S(m["clear_date"]) }).ToArray());
					return r;
				case "Player/setName":	// name, sname, profile: kept when not empty (the client sends none empty: Mypage's onEndEdit)
				case "Player/setSname":
				case "Player/Profile":
					string key = ope == "Player/setName" ? "name" : ope == "Player/setSname" ? "sname" : "profile";
					if (q.getString(key) == "") return Result(Refused);
					Copy(u, q, key);
					return r;
				case "Player/setComment":	// {<message_type>: text}: kept in comment, which UserData reads by message_type.csv's keys
					List<string> keys = q.nodes.Keys.Where(k => k != "ope" && k != "sess").ToList();
					if (keys.Count == 0 || keys.Any(k => q.getString(k) == "" || !master.Rows("message_type").Any(m => Get(m, "message_type") == k))) return Result(Refused);
					foreach (string k in keys) u["comment"][k] = q.getString(k);
					return r;
				case "Player/UpdateAvatar": return UpdateAvatar(u, q);
				case "Player/favAvatar":	// the fav flags of held avatars (the closet offers it on those alone)
					if (Array(q, "on").Concat(Array(q, "off")).Any(a => Avatar(u, (int)L(a)) == null)) return Result(Refused);
					foreach (JsonNode a in Array(q, "on")) Avatar(u, (int)L(a))["fav"] = 1;
					foreach (JsonNode a in Array(q, "off")) Avatar(u, (int)L(a))["fav"] = 0;
					return r;
				case "Player/setNotify": u["notify"] = new JsonObject { ["event"] = q.getInt("event"), ["prepare"] = q.getInt("prepare") }; return r;
				case "Player/getTakeoverCode":	// issued once, unique among the users
					while (S(u["_code"]) == "" || Users.Count(o => S(o["_code"]) == S(u["_code"])) > 1)
						u["_code"] = new string(Enumerable.Range(0, 10).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[random.Next(32)]).ToArray());
					r["code"] = S(u["_code"]);
					return r;
				case "Player/setMovePassword":
					if (q.getString("password") == "") return Result(Refused);
					u["_password"] = q.getString("password");
					return r;
				case "Tutorial/UpdateDeck":	// the decks sent, each kept in its slot
					Copy(u, q, "deck_slot");
					foreach (JsonObject deck in Array(q, "deck").OfType<JsonObject>())
					{
						A(u, "deck").Remove(A(u, "deck").FirstOrDefault(o => L(o["slot"]) == L(deck["slot"])));
						A(u, "deck").Add(deck.DeepClone());
					}
					return r;
				case "Room/UpdateInteriorSet": return SetInterior(u, q);
				case "Room/BuyInterior": return Buy(u, q.getInt("buy_interior_id"), q.getInt("buy_count")) ? SetInterior(u, q) : Result(Refused);
				case "Room/UpdateRoom": return Room(u, q, false);
				case "Room/BuyRoomInterior": return Room(u, q, true);
				case "Room/UpdateRoomSize": return RoomSize(u, q);
				case "Tutorial/dance":	// kept on the user as "dance", which Player/LoadUser answers; the orders toward the next one counted from 0
					JsonObject dance = Dance(u, q.getInt("dance_id"), q.getInt("deck_no"));
					if (dance == null) return Result(Refused);
					u["dance"] = dance;
					u["_dance_orders"] = 0;
					foreach (KeyValuePair<string, JsonNode> kv in dance) r[kv.Key] = kv.Value.DeepClone();
					return r;
				case "Card/UpdateDeck":	// as the tutorial's, for decks the client's deck menu can make
					if (!Decks(u, q)) return Result(Refused);
					goto case "Tutorial/UpdateDeck";
				case "Card/UpdateDeckSlot":
					if (q.getInt("deck_slot") < 0 || DeckMax() <= q.getInt("deck_slot")) return Result(Refused);
					Copy(u, q, "deck_slot");
					return r;
				case "Card/sell": return Sell(u, q);
				case "Card/ev":	// the art shown (CardDetail.CardEv)
					if (Card(u, q.getInt("card_id")) == null) return Result(Refused);
					Card(u, q.getInt("card_id"))["ev"] = q.getInt("ev");
					return r;
				case "Card/CardGrow": return CardGrow(u, q);
				case "Player/ReadStory": return ReadStory(u, q);
				case "Gacha/ready":	// a transaction for goods on sale, which Gacha/lot sends back (Gacha.GachaReady)
					Dictionary<string, string> goods = Row("gacha_goods", "id", q.getInt("gacha_goods_id"));
					if (goods == null) return Result(Refused);
					if (!OnSale(goods)) return Result(OutOfSale);
					u["_gacha_ready"] = new JsonObject { ["id"] = Guid.NewGuid().ToString("N"), ["goods"] = q.getInt("gacha_goods_id") };
					r["transaction_id"] = S(u["_gacha_ready"]["id"]);
					return r;
				case "Gacha/lot": return GachaLot(u, q);
				case "Gacha/history": r["history"] = A(u, "_gacha_history").DeepClone(); return r;	// newest first
				case "Dance/start":	// as the tutorial's dance, once the gauge is full and no dance runs (DanceMenu.Drive); use_rm is always 0.
					// The gauge: the orders served since the last dance began (the client counts only those after it ends).
					if (Dancing(u) || L(u["_dance_orders"]) < N(Row("exp", "lv", (int)L(u["lv"])), "dance_order_count")
						|| !A(u, "deck").Any(d => L(d["slot"]) == q.getInt("deck_no"))) return Result(Refused);
					goto case "Tutorial/dance";
				case "Dance/cancel":	// the running dance dropped, its jewels with it
					if (u["dance"] == null) return Result(Refused);
					u.Remove("dance");
					return r;
				case "Dance/collect": return Collect(u, q);
				case "Tutorial/gacha":	// the tutorial card the client drew, if tutorial_gacha_drop.csv holds it
					if (Row("tutorial_gacha_drop", "card_id", q.getInt("card_id")) == null) return Result(Refused);
					GetCard(u, q.getInt("card_id"));
					return r;
				case "Tutorial/step": return r;
				case "Tutorial/end": u["_tutorial"] = TutorialEnd; return r;
				case "Food/CreateFoodMaterial": return CreateFoodMaterial(u, q);
				case "Food/CancelFoodMaterial":	// the queued item dropped, the later ones moved up
					JsonObject kitchen = Kitchen(u, q.getInt("kitchen_id"));
					if (kitchen == null || q.getInt("cancel_slot") < 0 || A(kitchen, "kitchen").Count <= q.getInt("cancel_slot")) return Result(Refused);
					Drop(A(kitchen, "kitchen"), q.getInt("cancel_slot"));
					return r;
				case "Food/PurchaseFoodMaterial": return PurchaseFoodMaterial(u, q);
				case "Food/AddKitchenStock": return AddKitchenStock(u, q);
				case "Food/GetFoodMaterial": return GetFoodMaterial(u, q);
				case "Food/CreateFood": return CreateFood(u, q);
				case "Food/fav":	// the dishes' fav flags
					if (Array(q, "on").Concat(Array(q, "off")).Any(f => Row("food", "food_id", (int)L(f)) == null)) return Result(Refused);
					foreach (JsonNode f in Array(q, "on")) Have(u, "food", "food_id", (int)L(f))["fav"] = 1;
					foreach (JsonNode f in Array(q, "off")) Have(u, "food", "food_id", (int)L(f))["fav"] = 0;
					return r;
				case "Food/OrderComplete": return OrderComplete(u, q);
				case "Food/OrderCancel":	// {slot} or {slots[]}: those orders dropped (refused for a slot with none), the slots filled again
					List<JsonObject> cancel = (q.has("slots") ? Array(q, "slots").Select(s => (int)L(s)) : new[] { q.getInt("slot") }).Select(s => Order(u, s)).ToList();
					if (cancel.Contains(null)) return Result(Refused);
					foreach (JsonObject o in cancel) A(u, "client").Remove(o);
					return Orders(u, r);
				case "Food/Yobikomi": return Yobikomi(u, q);
				case "Friend/GetFriend": return GetFriend(u);
				case "Friend/FriendOrder":
				case "Friend/FriendAgree":
				case "Friend/FriendReject":
				case "Friend/FriendOrderCancel":
				case "Friend/FriendRemove": return Friend(ope, u, q.getInt("friend_id"));
				case "Friend/getOther":	// the user of a user code (FriendMenu and EventDetail's search)
					JsonObject other = Find("user_code", q.getString("user_code"));
					if (other == null) return Result(Refused);
					r["player"] = Player(other);
					r["set_avatar"] = other["set_avatar"].DeepClone();
					return r;
				case "Friend/VisitUser": return Visit(u, q.getInt("visit_user_id"));
				case "Message/getList": return Messages(u, q.getInt("user_id"));
				case "Message/send": return SendMessage(u, q);
				case "Shop/buy":	// trade.csv's money for its price_dia, amt times (TradeDialog.TradeConnect); refused for short dia
					Dictionary<string, string> trade = Row("trade", "id", q.getInt("trade_id"));
					long price = (long)N(trade, "price_dia") * q.getInt("amt");
					if (trade == null || q.getInt("amt") <= 0 || L(u["dia"]) < price) return Result(Refused);
					Add(u, "dia", -price);
					AddMoney(u, (long)N(trade, "money") * q.getInt("amt"));
					return r;
				case "Shop/paymentList":	// the packs on sale, higher priority first (PaymentDialog.GetListStep)
					r["payment_list"] = new JsonArray(Payments(u).OrderByDescending(p => N(p, "priority")).Select(p => (JsonNode)new JsonObject { ["payment_id"] = Get(p, "id"),
						["buy_limit"] = N(p, "buy_limit"), ["end_date"] = Get(p, "end_date"), ["buy_count"] = Bought(u, Get(p, "id")) }).ToArray());
					return r;
				case "Shop/paymentReserve":	// the pack the store is asked for next (PaymentDialog.TradeConnect); its receipt is then checked against it
					Dictionary<string, string> pack = Payments(u).FirstOrDefault(p => Get(p, "id") == q.getString("payment_item_id"));
					if (pack == null) return Result(Refused);
					u["_payment_reserve"] = Get(pack, "id");
					return r;
				// The debug menu's setters (DebugMenu), each what the menu has just set on the client.
				case "Debug/SetMoney": u["money"] = q.getInt("money"); return r;	// the amount shown (MoneyEditStep)
				case "Debug/SetRealMoney": u["dia"] = Math.Clamp(L(u["dia"]) + q.getInt("dia"), 0, 999999); return r;	// the change made (DiaEditStep; AddCoin, SubCoin)
				case "Debug/SetPlayerExp": Copy(u, q, "lv", "exp"); return r;
				case "Debug/SetCharaExp":	// chara[{chara_id, lv, exp}] of the characters held (captureTarget)
					if (Array(q, "chara").Any(c => Chara(u, L(c["chara_id"])) == null)) return Result(Refused);
					foreach (JsonNode c in Array(q, "chara")) { Chara(u, L(c["chara_id"]))["lv"] = L(c["lv"]); Chara(u, L(c["chara_id"]))["exp"] = L(c["exp"]); }
					return r;
				case "Debug/GetItem": return DebugItem(u, q.getInt("item_type"), q.getInt("item_id"), q.getInt("item_num"));
				case "Debug/GetItemSum":	// add_num more of every dish (6) or material (7) of its table
					int type = q.getInt("item_type");
					if (type != ConstValue.GIFT_TYPE_FOOD && type != ConstValue.GIFT_TYPE_FOOD_MATERIAL) return Result(Refused);
					string[] t = DebugItems[type - ConstValue.GIFT_TYPE_CARD];
					foreach (Dictionary<string, string> row in master.Rows(t[0])) Give(Have(u, t[2], t[3], N(row, t[1])), q.getInt("add_num"));
					return r;
				case "Debug/FoodCreateCount":	// a dish's create count, which its level follows
					if (Row("food", "food_id", q.getInt("item_id")) == null) return Result(Refused);
					Have(u, "food", "food_id", q.getInt("item_id"))["create_cnt"] = q.getInt("create_count");
					return r;
				case "Debug/JewelCount": foreach (string j in Jewels) u["jewel"][j] = q.getInt(j); return r;	// every count held
				case "Debug/danceCoolDown":	// the dance gauge full (AddSkillDanceGauge): the orders toward the next dance reached, the running dance's interval 0
					u["_dance_orders"] = Math.Max(L(u["_dance_orders"]), N(Row("exp", "lv", (int)L(u["lv"])), "dance_order_count"));
					if (u["dance"] is JsonObject running) running["dance_interval"] = 0;
					return r;
			}
			return Result(Refused);
		}

		// Room/UpdateInteriorSet: the placed interiors (r of 100 and up in the kitchen; a kitchen interior placed
		// for the first time brings its kitchen), the client count the shop now seats, and the orders that follow from it.
		JsonObject SetInterior(JsonObject u, JSON2Object q)
		{
			if (q.has("interior_set")) u["room"]["items"] = Field(q, "interior_set");
			if (q.has("max_client")) u["_max_client"] = q.getInt("max_client");
			Kitchens(u);
			return Orders(u, Result(OK));
		}

		// A kitchen for each placed kitchen interior (interior.csv kitchen_id) that has none; max_stock: kitchen.csv's
		// free stock slots, stock1..stock9 of cost 0 or less (MKitchen's defaultStock).
		void Kitchens(JsonObject u)
		{
			foreach (int kitchen in A(u["room"].AsObject(), "items").Select(i => N(Row("interior", "interior_id", (int)L(i["item_id"])), "kitchen_id")).Where(k => k > 0 && Kitchen(u, k) == null).Distinct().ToList())
			{
				Dictionary<string, string> k = Row("kitchen", "kitchen_id", kitchen);
				A(u, "kitchen").Add(new JsonObject { ["kitchen_id"] = kitchen, ["max_stock"] = k == null ? 0 : Enumerable.Range(1, 9).Count(i => N(k, "stock" + i) <= 0), ["kitchen"] = new JsonArray() });
			}
		}

		// Interiors bought as the shop sells them (InteriorShop.UpdateInteriorListOne, MoveInterior.MoveOk): an interior.csv
		// row on sale (money and lv above 0, lv not above the user's), count more held (placed or not: UserData's interior
		// count) staying within its buy_limit (0: none), its money × count covered by the user's; the money taken.
		bool Buy(JsonObject u, int id, int count)
		{
			Dictionary<string, string> row = Row("interior", "interior_id", id);
			long cost = (long)N(row, "money") * count;
			if (row == null || count <= 0 || N(row, "money") <= 0 || N(row, "lv") <= 0 || L(u["lv"]) < N(row, "lv")
				|| (0 < N(row, "buy_limit") && N(row, "buy_limit") < Held(u, id) + count) || L(u["money"]) < cost) return false;
			AddMoney(u, -cost);
			Add(Have(u, "interior", "item_id", id), "count", count);
			return true;
		}
		long Held(JsonObject u, int id) { return L(A(u, "interior").OfType<JsonObject>().FirstOrDefault(h => L(h["item_id"]) == id)?["count"]); }

		// The room's fields, and the utility.csv value UserData reads for one of 0 (none: the 0 itself).
		static readonly string[][] RoomFields = { new[] { "stage_id", "" }, new[] { "floor_id", "" }, new[] { "wall_id", "" }, new[] { "door_id", "" },
			new[] { "kitchen_wall_id", "kitchen_wall_id" }, new[] { "kitchen_floor_id", "kitchen_floor_id" }, new[] { "background_id", "shop_bg" } };

		// Room/UpdateRoom {stage_id, floor_id, wall_id, door_id, kitchen_wall_id, kitchen_floor_id, background_id} and
		// Room/BuyRoomInterior (the same, buy_interior_id, interior_set, max_client): each field the one the room has (as
		// UserData reads it), one the user holds, or the one bought (one, as Room/BuyInterior buys it, the placed set and
		// seats then kept as Room/UpdateInteriorSet keeps them); else refused with nothing changed.
		JsonObject Room(JsonObject u, JSON2Object q, bool buy)
		{
			JsonObject room = u["room"].AsObject();
			Dictionary<string, string> util = master.Utility();
			int bought = q.getInt("buy_interior_id");
			bool Kept(string[] f) { long v = L(room[f[0]]); return q.getInt(f[0]) == (v <= 0 && f[1] != "" ? N(util, f[1]) : v); }
			if (RoomFields.Any(f => !Kept(f) && !(buy && q.getInt(f[0]) == bought) && Held(u, q.getInt(f[0])) <= 0) || (buy && !Buy(u, bought, 1))) return Result(Refused);
			foreach (string[] f in RoomFields) room[f[0]] = q.getInt(f[0]);
			Advance(u, "Room:change", 1);
			return buy ? SetInterior(u, q) : Result(OK);
		}

		// Room/UpdateRoomSize {size_x, size_z, max_client}: the shop's size as InteriorShop.ResizeStep sets it: a side grown
		// passes each size up to it at a shop_size.csv lv the user has reached, up to the last row's size; a side shrunk
		// stays at the first row's size at least. Each size past size_max (the largest bought) costs its row's money
		// (UpdateResizeCost), covered by the user's; size_max is then the larger side, and the seats and orders follow.
		JsonObject RoomSize(JsonObject u, JSON2Object q)
		{
			JsonObject room = u["room"].AsObject();
			List<int> sizes = master.Rows("shop_size").Select(s => N(s, "size")).ToList();
			int x = q.getInt("size_x"), z = q.getInt("size_z"), max = (int)L(room["size_max"]);
			bool Fits(int to, int from)
			{
				if (to <= from) return to == from || (sizes.Count > 0 && sizes[0] <= to);
				return sizes.Count > 0 && to <= sizes[^1] && Enumerable.Range(from + 1, to - from).All(s => N(Row("shop_size", "size", s), "lv") <= L(u["lv"]));
			}
			long cost = Enumerable.Range(max + 1, Math.Max(0, Math.Max(x, z) - max)).Sum(s => (long)N(Row("shop_size", "size", s), "money"));
			if (!Fits(x, (int)L(room["size_x"])) || !Fits(z, (int)L(room["size_z"])) || L(u["money"]) < cost) return Result(Refused);
			AddMoney(u, -cost);
			room["size_x"] = x;
			room["size_z"] = z;
			room["size_max"] = Math.Max(max, Math.Max(x, z));
			return SetInterior(u, q);
		}

		// Fills the order slots up to the client count: each new order is a food_order.csv row whose lv_min..lv_max
		// holds the user's level and whose client is not cooling down (chara_client), its client_id (or, for 0, a
		// client.csv client with no character), arriving client_normal_come_min..max seconds (utility.csv) from now.
		// No other players visit (client_user is empty).
		JsonObject Orders(JsonObject u, JsonObject r)
		{
			JsonArray orders = A(u, "client");
			int lv = (int)L(u["lv"]);
			List<Dictionary<string, string>> rows = master.Rows("food_order").Where(o => N(o, "lv_min") <= lv && lv <= N(o, "lv_max")
				&& !A(u, "chara_client").Any(c => L(c["chara_id"]) == N(o, "client_id") && L(c["cooldown"]) > 0)).ToList();
			List<Dictionary<string, string>> clients = master.Rows("client").Where(c => N(c, "chara_id") <= 0).ToList();
			Dictionary<string, string> util = master.Utility();
			double min = F(util, "client_normal_come_min"), max = Math.Max(min, F(util, "client_normal_come_max"));
			for (int slot = 0; orders.Count < L(u["_max_client"]) && rows.Count > 0 && slot < 1000; slot++)
			{
				if (orders.Any(o => L(o["slot"]) == slot)) continue;
				Dictionary<string, string> row = rows[random.Next(rows.Count)];
				int client = N(row, "client_id");
				if (client <= 0 && clients.Count > 0) client = N(clients[random.Next(clients.Count)], "client_id");
				orders.Add(new JsonObject { ["slot"] = slot, ["order"] = N(row, "order_id"), ["client"] = client, ["user"] = 0,
					["open"] = Server.UnixNow() + (long)(min + random.NextDouble() * (max - min)) });
			}
			r["client"] = orders.DeepClone();
			r["client_user"] = new JsonArray();
			return r;
		}

		// MyPage/check: the first check of a server day gives the next day of each login bonus of
		// loginbonus_prize.csv (after its last day it starts again at day 1), the day's prizes to the gift box,
		// and counts a login for the missions (Login:login).
		JsonArray LoginBonus(JsonObject u)
		{
			JsonArray given = new JsonArray();
			if (S(u["_bonus_day"]) == Server.Today()) return given;
			u["_bonus_day"] = Server.Today();
			foreach (IGrouping<int, Dictionary<string, string>> bonus in master.Rows("loginbonus_prize").GroupBy(p => N(p, "loginbonus_id")).OrderBy(g => g.Key))
			{
				int day = (int)(L(u["_bonus"][bonus.Key.ToString()]) % Math.Max(1, bonus.Max(p => N(p, "day")))) + 1;
				u["_bonus"][bonus.Key.ToString()] = day;
				Gifts(u, bonus.LastOrDefault(x => N(x, "day") == day), "ログインボーナス");
				given.Add(new JsonObject { ["loginbonus_id"] = bonus.Key, ["day"] = day });
			}
			Advance(u, "Login:login", 1);
			return given;
		}

		// ---- rewards: the gift box and what it gives ----

		// The reward columns of loginbonus_prize.csv and mission_reward.csv: gift type (ConstValue.GIFT_TYPE_*), id column,
		// count column ("1": one). A chara_story_id (a card story) has no gift type and is not given.
		static readonly string[][] Rewards = { new[] { "1", "", "money" }, new[] { "2", "", "dia" }, new[] { "3", "card_id", "1" }, new[] { "4", "avatar_id", "1" },
			new[] { "5", "interior_id", "interior_num" }, new[] { "6", "food_id", "food_num" }, new[] { "7", "food_material_id", "food_material_num" },
			new[] { "8", "item_id", "item_num" }, new[] { "11", "chara_voice_id", "1" }, new[] { "12", "chara_still_id", "1" } };

		// A row's rewards, each a gift in the box.
		void Gifts(JsonObject u, Dictionary<string, string> row, string comment)
		{
			foreach (string[] c in Rewards) AddGift(u, int.Parse(c[0]), N(row, c[1]), c[2] == "1" ? 1 : N(row, c[2]), comment);
		}

		// A reward for the user goes to the gift box (Gift/GiftList), to be given when received (Grant); it can be
		// received until its limitdate, 30 days on.
		void AddGift(JsonObject u, int type, int item, int num, string comment)
		{
			if (num <= 0 || (item <= 0 && type > ConstValue.GIFT_TYPE_DIA)) return;
			int id = (int)L(u["_gift_next"]);
			u["_gift_next"] = id + 1;
			A(u, "_gift").Add(new JsonObject { ["id"] = id, ["type"] = type, ["item_id"] = item, ["num"] = num,
				["comment"] = comment, ["limitdate"] = Server.Time(Server.Now().AddDays(30)) });
		}
		static bool Past(JsonNode gift) { return string.CompareOrdinal(S(gift["limitdate"]), Server.Time(Server.Now())) < 0; }

		// Gift/ReceiveGift {receive_ids[]}: each gift still in the box and not past its limit is given and moves to the
		// history (Gift/giftHistory: newest first, recved the server's time) and answers in receive; one received before
		// answers in already, one past its limit in past (it stays, unlisted). An id never in the box is refused. The dia
		// given is answered as add_dia, which the client adds; it adds the rest itself (UserData.ReciveGift).
		JsonObject ReceiveGift(JsonObject u, JSON2Object q)
		{
			List<long> ids = Array(q, "receive_ids").Select(L).Distinct().ToList();
			JsonArray box = A(u, "_gift"), history = A(u, "_gift_history"), receive = new JsonArray(), already = new JsonArray(), past = new JsonArray();
			if (ids.Any(id => !box.Concat(history).Any(g => L(g["id"]) == id))) return Result(Refused);
			long dia = 0;
			foreach (long id in ids)
			{
				JsonObject gift = box.OfType<JsonObject>().FirstOrDefault(g => L(g["id"]) == id);
				if (gift == null) already.Add(id);
				else if (Past(gift)) past.Add(id);
				else
				{
					box.Remove(gift);
					gift.Remove("limitdate");
					gift["recved"] = Server.Time(Server.Now());
					history.Insert(0, gift);
					Grant(u, (int)L(gift["type"]), (int)L(gift["item_id"]), (int)L(gift["num"]));
					if (L(gift["type"]) == ConstValue.GIFT_TYPE_DIA) dia += L(gift["num"]);
					receive.Add(id);
				}
			}
			JsonObject r = Result(OK);
			r["already"] = already;
			r["past"] = past;
			r["receive"] = receive;
			r["add_dia"] = dia;
			return r;
		}

		// A reward given, into what Player/LoadUser answers as UserData.Init reads it (and as UserData.ReciveGift adds it):
		// money, dia (999999 at most, UserData.AddCoin), a card (one more copy), an avatar (held, not fav), interiors
		// (count, unplaced), foods and materials (999 at most), items (count), an event story (story type 4 new).
		// UserData reads no list of recipes, voices or stills (it makes them from card_grow and the main stories read):
		// those given are kept in the server's own _recipe, _voice and _still.
		void Grant(JsonObject u, int type, int item, int num)
		{
			switch (type)
			{
				case ConstValue.GIFT_TYPE_MONEY: AddMoney(u, num); break;
				case ConstValue.GIFT_TYPE_DIA: u["dia"] = Math.Min(999999, L(u["dia"]) + num); break;
				case ConstValue.GIFT_TYPE_CARD: GetCard(u, item); break;
				case ConstValue.GIFT_TYPE_AVATAR: if (Avatar(u, item) == null) A(u, "avatar").Add(new JsonObject { ["item_id"] = item, ["fav"] = 0 }); break;
				case ConstValue.GIFT_TYPE_INTERIOR: Add(Have(u, "interior", "item_id", item), "count", num); break;
				case ConstValue.GIFT_TYPE_FOOD: Give(Have(u, "food", "food_id", item), num); break;
				case ConstValue.GIFT_TYPE_FOOD_MATERIAL: Give(Have(u, "food_mat", "item_id", item), num); break;
				case ConstValue.GIFT_TYPE_ITEM: Add(Have(u, "item", "item_id", item), "count", num); break;
				case ConstValue.GIFT_TYPE_EVENT_STORY: if (!Listed(u, 4, "read", item) && !Listed(u, 4, "new", item)) A(Stories(u, 4), "new").Add(item); break;
				default:
					string list = type == ConstValue.GIFT_TYPE_FOOD_RECIPE ? "_recipe" : type == ConstValue.GIFT_TYPE_VOICE ? "_voice" : "_still";
					if (!A(u, list).Any(i => L(i) == item)) A(u, list).Add(item);
					break;
			}
		}

		// ---- missions ----

		// A task of mission.csv (its task column, as MMission names them) done n times. The operations count: Food/GetFoodMaterial
		// the materials taken (Kitchen:prepare), Food/PurchaseFoodMaterial (Kitchen:buy), Food/OrderComplete (Character:order),
		// Dance/collect the dance ended (Dance:total) and the jewels of each kind sent (Jewel:da_total, vo_total, rh_total),
		// Gacha/lot (Gacha:lot), Player/ReadStory a story read for the first time (Story:read), Player/UpdateAvatar (Avatar:change),
		// Room/UpdateRoom and Room/BuyRoomInterior (Room:change), the first MyPage/check of a server day (Login:login),
		// Friend/FriendOrder a request made (Social:friend_request), Message/send (Social:message_send).
		// Each mission of the task not cleared, whose parent was cleared before, gains n; one reaching its count is cleared:
		// its mission_reward.csv rows go to the gift box and its id is answered in the call's clear_mission. target is unread.
		void Advance(JsonObject u, string task, long n)
		{
			if (n <= 0) return;
			List<Dictionary<string, string>> open = master.Rows("mission").Where(m => Get(m, "task") == task && L(Mission(u, N(m, "mission_id"))["is_clear"]) == 0
				&& (N(m, "parent") <= 0 || L(Mission(u, N(m, "parent"))["is_clear"]) != 0)).ToList();
			foreach (Dictionary<string, string> m in open)
			{
				JsonObject state = Mission(u, N(m, "mission_id"));
				Add(state, "progress", n);
				if (L(state["progress"]) < N(m, "count")) continue;
				state["is_clear"] = 1;
				state["clear_date"] = Server.Time(Server.Now());
				foreach (Dictionary<string, string> reward in master.Rows("mission_reward").Where(x => N(x, "mission_id") == N(m, "mission_id"))) Gifts(u, reward, "ミッション達成|" + Get(m, "name"));
				cleared.Add(N(m, "mission_id"));
			}
		}

		// The user's state of a mission {mission_id, progress, is_clear, clear_date, day}, made when missing; a daily one
		// (is_daily) starts again on a new server day.
		JsonObject Mission(JsonObject u, int id)
		{
			JsonArray missions = A(u, "_mission");
			JsonObject state = missions.OfType<JsonObject>().FirstOrDefault(m => L(m["mission_id"]) == id);
			if (state != null && N(Row("mission", "mission_id", id), "is_daily") > 0 && S(state["day"]) != Server.Today()) missions.Remove(state);
			else if (state != null) return state;
			missions.Add(state = new JsonObject { ["mission_id"] = id, ["progress"] = 0, ["is_clear"] = 0, ["clear_date"] = "", ["day"] = Server.Today() });
			return state;
		}

		// ---- the player: avatars ----

		JsonObject Avatar(JsonObject u, int id) { return A(u, "avatar").OfType<JsonObject>().FirstOrDefault(a => L(a["item_id"]) == id); }

		// Player/UpdateAvatar {hair, face, top, bottom, eye}: the set worn, as the closet sends it (Closet.SaveAvatar): each
		// the one worn, or an avatar.csv row of that type held or on sale (money above 0); those not held are bought for
		// their money, refused when the user's money does not cover them all (Closet.CheckHaveAvatarBuy).
		JsonObject UpdateAvatar(JsonObject u, JSON2Object q)
		{
			List<int> buy = new List<int>();
			for (int type = 1; type <= 5; type++)
			{
				int id = q.getInt(AvatarParts[type]);
				Dictionary<string, string> row = Row("avatar", "avatar_id", id);
				if (id == L(u["set_avatar"][AvatarParts[type]]) || (Avatar(u, id) != null && N(row, "type") == type)) continue;
				if (row == null || N(row, "type") != type || N(row, "money") <= 0) return Result(Refused);
				buy.Add(id);
			}
			long cost = buy.Sum(id => (long)N(Row("avatar", "avatar_id", id), "money"));
			if (L(u["money"]) < cost) return Result(Refused);
			AddMoney(u, -cost);
			foreach (int id in buy) A(u, "avatar").Add(new JsonObject { ["item_id"] = id, ["fav"] = 0 });
			for (int type = 1; type <= 5; type++) u["set_avatar"][AvatarParts[type]] = q.getInt(AvatarParts[type]);
			Advance(u, "Avatar:change", 1);
			return Result(OK);
		}

		// A dance of dance.csv with the deck of slot deck_no, as UserData.SetDanceResult reads it: it ends dance_time
		// seconds from now, the next one may start after exp.csv dance_order_count orders, and it drops drop_count
		// small jewels, each of a kind drawn by da_rate/vo_rate/rh_rate. A slot's over is its card's skill level, which
		// the client takes for the dance's skills (UserData.SetSkillFactor, as StartSkillDance fills it).
		JsonObject Dance(JsonObject u, int danceId, int deckNo)
		{
			Dictionary<string, string> d = Row("dance", "dance_id", danceId);
			if (d == null) return null;
			JsonObject deck = A(u, "deck").OfType<JsonObject>().FirstOrDefault(o => L(o["slot"]) == deckNo) ?? new JsonObject();
			JsonObject jewel = new JsonObject();
			foreach (string j in Jewels) jewel[j] = 0;
			int[] rate = { N(d, "da_rate"), N(d, "vo_rate"), N(d, "rh_rate") };
			for (int i = 0; i < N(d, "drop_count") && rate.Sum() > 0; i++) Add(jewel, Jewels[Pick(rate) * 3], 1);
			JsonObject r = new JsonObject
			{
				["dance_id"] = danceId, ["end_date"] = Server.Time(Server.Now().AddSeconds(N(d, "dance_time"))),
				["dance_interval"] = N(Row("exp", "lv", (int)L(u["lv"])), "dance_order_count"), ["jewel"] = jewel,
			};
			foreach (string[] p in DanceSlots)
				r[p[0]] = new JsonObject { ["card_id"] = L(deck[p[1]]), ["over"] = L(Card(u, (int)L(deck[p[1]]))?["skill"]) };
			return r;
		}

		// A dance runs from Dance/start (or Tutorial/dance) until its jewels are collected or it is cancelled; one that
		// dropped none, which the client never collects, until its end_date on the server's clock.
		static bool Dancing(JsonObject u)
		{
			return u["dance"] is JsonObject d && (Jewels.Any(j => L(d["jewel"]?[j]) > 0) || string.CompareOrdinal(Server.Time(Server.Now()), S(d["end_date"])) < 0);
		}

		// Dance/collect {jewel{da_s…rh_l}}: the jewels picked up, added to the user's. The client drops each jewel of
		// the dance by its size and sends it as a dance one (MainField.OnDanceFinishJewel, Main.GetJewel), so each size
		// is covered by the dance's jewels of that size, of any kind. The first collect ends the dance; what it has left
		// stays to be collected by the later ones (the client sends what is picked up in batches).
		JsonObject Collect(JsonObject u, JSON2Object q)
		{
			JsonObject sent = Field(q, "jewel") as JsonObject ?? new JsonObject();
			JsonObject left = u["_jewel_left"]?.DeepClone() as JsonObject ?? new JsonObject();
			foreach (string j in Jewels) Add(left, j.Substring(3), L(u["dance"]?["jewel"]?[j]) - L(sent[j]));
			if (Jewels.Any(j => L(sent[j]) < 0) || left.Any(kv => L(kv.Value) < 0)) return Result(Refused);
			foreach (string j in Jewels) Add(u["jewel"].AsObject(), j, L(sent[j]));
			u["_jewel_left"] = left;
			Advance(u, "Dance:total", u["dance"] == null ? 0 : 1);
			foreach (string kind in new[] { "da", "vo", "rh" }) Advance(u, "Jewel:" + kind + "_total", Jewels.Where(j => j.StartsWith(kind)).Sum(j => L(sent[j])));
			u.Remove("dance");
			return Result(OK);
		}

		// ---- cards and the gacha ----

		int DeckMax() { return Math.Max(1, N(master.Utility(), "card_deck_max")); }

		// Card/UpdateDeck: decks the client's deck menu can make (CardDeckMenu.ChangeCardStep's tabs, CardDeck.SetCard):
		// a slot below card_deck_max, the cards held, center/left/right of characters 1-3 and the supports of the others,
		// a character once among each.
		bool Decks(JsonObject u, JSON2Object q)
		{
			bool Group(JsonObject deck, bool main)
			{
				List<int> charas = DanceSlots.Skip(main ? 0 : 3).Take(3).Select(p => (int)L(deck[p[1]])).Where(c => c > 0)
					.Select(c => Card(u, c) == null ? 0 : N(Row("card", "card_id", c), "chara_id")).ToList();
				return charas.All(c => 0 < c && main == (c <= 3)) && charas.Distinct().Count() == charas.Count;
			}
			return 0 <= q.getInt("deck_slot") && q.getInt("deck_slot") < DeckMax() && Array(q, "deck").All(d => d is JsonObject deck
				&& 0 <= L(deck["slot"]) && L(deck["slot"]) < DeckMax() && Group(deck, true) && Group(deck, false));
		}

		// Card/sell {card_id, over}: over copies sold for card.csv sale_money each, one kept at least (CardDetail.SaleStep);
		// answers the new money and the copies left, which the client takes as they are (CardDetail.CardSale).
		JsonObject Sell(JsonObject u, JSON2Object q)
		{
			JsonObject card = Card(u, q.getInt("card_id"));
			int n = q.getInt("over");
			if (card == null || n <= 0 || L(card["over"]) <= n) return Result(Refused);
			Add(card, "over", -n);
			AddMoney(u, (long)N(Row("card", "card_id", q.getInt("card_id")), "sale_money") * n);
			JsonObject r = Result(OK);
			r["money"] = L(u["money"]);
			r["over"] = L(card["over"]);
			return r;
		}

		// Card/CardGrow {card_id, grow_id, is_jewel}: a node of csv/card_grow_<card_id>.csv opened as CardGrow.SelectStep
		// offers it and HaveCard.Grow applies it: not open yet, its parent open, limitover copies held; paid in jewels
		// (dance_jewel_small/medium/large of da_s/da_m/da_l, HaveJewel's type 1; a free node is sent so) or in its cost
		// dia (sent only for a cost above 0), refused when short. It gives the first of its money, dia, story (a card
		// story opened: story type 3 new), voice, recipe, exceed (the card's skill up); voice and recipe the client takes
		// again from card_grow at each load. The node is kept there.
		JsonObject CardGrow(JsonObject u, JSON2Object q)
		{
			int id = q.getInt("card_id"), grow = q.getInt("grow_id");
			JsonObject card = Card(u, id);
			Dictionary<string, string> row = Row("card_grow_" + id, "grow_id", grow);
			JsonObject have = A(u, "card_grow").OfType<JsonObject>().FirstOrDefault(g => L(g["card_id"]) == id);
			List<long> open = have == null ? new List<long>() : A(have, "grow").Select(L).ToList();
			string[] cost = { "dance_jewel_small", "dance_jewel_medium", "dance_jewel_large" };
			bool jewel = q.getInt("is_jewel") != 0;
			if (card == null || row == null || open.Contains(grow) || (0 < N(row, "parent") && !open.Contains(N(row, "parent"))) || L(card["over"]) < N(row, "limitover")
				|| (jewel ? Enumerable.Range(0, 3).Any(i => L(u["jewel"][Jewels[i]]) < N(row, cost[i])) : N(row, "cost") <= 0 || L(u["dia"]) < N(row, "cost"))) return Result(Refused);
			if (jewel) for (int i = 0; i < 3; i++) Add(u["jewel"].AsObject(), Jewels[i], -Math.Max(0, N(row, cost[i])));
			else Add(u, "dia", -N(row, "cost"));
			if (0 < N(row, "money")) AddMoney(u, N(row, "money"));
			else if (0 < N(row, "dia")) u["dia"] = Math.Min(999999, L(u["dia"]) + N(row, "dia"));	// UserData.AddCoin
			else if (0 < N(row, "story"))
			{
				JsonObject story = Stories(u, 3);
				if (!A(story, "read").Concat(A(story, "new")).Any(s => L(s) == N(row, "story"))) A(story, "new").Add(N(row, "story"));
			}
			else if (N(row, "voice") <= 0 && N(row, "recipe") <= 0 && 0 < N(row, "exceed")) Add(card, "skill", N(row, "exceed"));
			if (have == null) A(u, "card_grow").Add(have = new JsonObject { ["card_id"] = id, ["grow"] = new JsonArray() });
			A(have, "grow").Add(grow);
			return Result(OK);
		}

		// ---- stories ----

		// Player/ReadStory {story_type, story_id}: the story moved to read in the user's story list (Stories), when the
		// client could have played it (it sends types 1-3):
		// - main (story.csv): its parents read (all of parent, one of parent_or: UserData.IsOpenedMainStory) and player_lv
		//   reached; its lv (the character's affection) is the client's to check, as the tutorial raises Hiyori's on the
		//   client alone (OrderMenu.Tutorial_step_800_13_0) and LevelupEffect then plays her story;
		// - short (short_story.csv), by one of the client's ways: a birthday story (Main.IsTouchChara), one with neither
		//   chara_lv nor player_lv (the tutorial's), a chara_lv its character has reached (1 without one: the talk list,
		//   CharaDetail's list), a talk story (weight) with no chara_lv, or a player_lv reached with its parents read
		//   (UserData.CheckShortStoryPlayerLv);
		// - card: one made new by Card/CardGrow.
		// Else refused. A main story's dia goes to the gift box (the client shows it and counts one more gift:
		// StoryMenu.PlayStep, LevelupEffect.StoryStep); no other story carries a reward. A story read again changes
		// nothing. Nothing is opened: the client opens the next main and short stories from those read.
		JsonObject ReadStory(JsonObject u, JSON2Object q)
		{
			int type = q.getInt("story_type"), id = q.getInt("story_id");
			Dictionary<string, string> row = Row(type == 1 ? "story" : "short_story", "story_id", id);
			int pl = N(row, "player_lv"), cl = N(row, "chara_lv");
			long chara = L(A(u, "chara").OfType<JsonObject>().FirstOrDefault(c => L(c["chara_id"]) == N(row, "chara_id"))?["lv"]);
			bool Read(int p) { return Listed(u, type, "read", p); }
			bool open = type == 1 ? row != null && Ids(row, "parent").All(Read) && (!Ids(row, "parent_or").Any() || Ids(row, "parent_or").Any(Read))
					&& pl <= L(u["lv"])
				: type == 2 ? row != null && (N(row, "birthday") != 0 || (0 < cl ? cl <= Math.Max(1, chara) : pl <= 0 || 0 < N(row, "weight"))
					|| (0 < pl && pl <= L(u["lv"]) && Ids(row, "parent").All(Read)))
				: type == 3 && Listed(u, 3, "new", id);
			if (Read(id)) return Result(OK);
			if (!open) return Result(Refused);
			JsonObject stories = Stories(u, type);
			A(stories, "new").Remove(A(stories, "new").FirstOrDefault(n => L(n) == id));
			A(stories, "read").Add(id);
			if (type == 1) AddGift(u, ConstValue.GIFT_TYPE_DIA, 0, N(row, "dia"), "ストーリー");
			Advance(u, "Story:read", 1);
			return Result(OK);
		}

		// The user's stories of a type as UserData reads them: {type, read[], new[]} (new: opened, unread; required for
		// card and event stories, empty for the others), made when missing.
		static JsonObject Stories(JsonObject u, int type)
		{
			JsonObject s = A(u, "story").OfType<JsonObject>().FirstOrDefault(o => L(o["type"]) == type);
			if (s == null) A(u, "story").Add(s = new JsonObject { ["type"] = type, ["read"] = new JsonArray(), ["new"] = new JsonArray() });
			return s;
		}
		static bool Listed(JsonObject u, int type, string list, int id) { return A(u, "story").OfType<JsonObject>().Any(s => L(s["type"]) == type && A(s, list).Any(n => L(n) == id)); }
		// A slash list of ids ("12/15"), the blank and non-positive ones dropped (MStory, MShortStory parent).
		static IEnumerable<int> Ids(Dictionary<string, string> r, string key) { return Get(r, key).Split('/').Select(p => int.TryParse(p, out int v) ? v : 0).Where(v => v > 0); }

		// gacha_goods.csv goods on sale on the server's clock: start_date to end_date, both included, a blank or 0 one no
		// bound (MGachaGoods.IsOpen); a shorter date read as Date.Parse reads it (the time it lacks 0).
		static bool OnSale(Dictionary<string, string> goods)
		{
			string now = Server.Time(Server.Now()), start = Get(goods, "start_date"), end = Get(goods, "end_date");
			string When(string d) { return d.Length < 10 ? "2000/01/01 00:00:00" : d + "2000/01/01 00:00:00".Substring(Math.Min(19, d.Length)); }
			return (start == "" || start == "0" || string.CompareOrdinal(When(start), now) <= 0) && (end == "" || end == "0" || string.CompareOrdinal(now, When(end)) <= 0);
		}

		// Gacha/lot {gacha_goods_id, transaction_id}: the goods' lot_count cards drawn from the gacha_drop.csv rows of its
		// gacha_id by rate, each given as one more copy (UserData.GetCard, as Gacha.GachaLot adds them), for price_mc dia;
		// refused for another transaction or short dia, 1080002 once out of sale. drop_cards[{card_id, is_new (not held
		// before), bild, item_id, money}]: the client keeps bild and item_id unread and adds money; no card here brings
		// an item or money (it adds each card drawn), so they are 0. Kept for Gacha/history.
		JsonObject GachaLot(JsonObject u, JSON2Object q)
		{
			int id = q.getInt("gacha_goods_id");
			Dictionary<string, string> goods = Row("gacha_goods", "id", id);
			List<Dictionary<string, string>> drops = master.Rows("gacha_drop").Where(d => N(d, "gacha_id") == N(goods, "gacha_id") && 0 < N(d, "rate")).ToList();
			if (goods == null || S(u["_gacha_ready"]?["id"]) == "" || S(u["_gacha_ready"]["id"]) != q.getString("transaction_id") || L(u["_gacha_ready"]["goods"]) != id
				|| drops.Count == 0 || N(goods, "lot_count") <= 0) return Result(Refused);
			if (!OnSale(goods)) return Result(OutOfSale);
			if (L(u["dia"]) < N(goods, "price_mc")) return Result(Refused);
			u.Remove("_gacha_ready");
			Add(u, "dia", -N(goods, "price_mc"));
			JsonArray cards = new JsonArray(), drop = new JsonArray();
			int[] rates = drops.Select(d => N(d, "rate")).ToArray();
			for (int i = 0; i < N(goods, "lot_count"); i++)
			{
				int card = N(drops[Pick(rates)], "card_id");
				cards.Add(new JsonObject { ["card_id"] = card, ["is_new"] = Card(u, card) == null ? 1 : 0, ["bild"] = 0, ["item_id"] = 0, ["money"] = 0 });
				drop.Add(new JsonObject { ["card_id"] = card });
				GetCard(u, card);
			}
			A(u, "_gacha_history").Insert(0, new JsonObject { ["gacha_goods_id"] = id, ["lot_date"] = Server.Time(Server.Now()), ["drop"] = drop });
			Advance(u, "Gacha:lot", 1);
			JsonObject r = Result(OK);
			r["drop_cards"] = cards;
			return r;
		}

		// ---- the café: kitchens, materials, dishes and orders, as the client reckons them ----

		// Food/CreateFoodMaterial: the materials queued in the kitchen, each ending its create_time (food_material.csv)
		// after the end of the last one, or after now when that one is done (KitchenMenu.CreateFood); refused as the
		// client refuses them: a queue at max_stock, or held and queued of a material reaching food_material_max.
		JsonObject CreateFoodMaterial(JsonObject u, JSON2Object q)
		{
			JsonObject kitchen = Kitchen(u, q.getInt("kitchen_id"));
			if (kitchen == null) return Result(Refused);
			List<JsonObject> queue = A(kitchen, "kitchen").OfType<JsonObject>().ToList();
			foreach (int item in Array(q, "items").Select(i => (int)L(i)))
			{
				Dictionary<string, string> m = Row("food_material", "food_material_id", item);
				if (m == null || L(kitchen["max_stock"]) <= queue.Count
					|| N(master.Utility(), "food_material_max") <= L(Have(u, "food_mat", "item_id", item)["count"]) + queue.Count(c => L(c["item"]) == item)) return Result(Refused);
				long end = Math.Max(queue.Count == 0 ? 0 : L(queue[queue.Count - 1]["end"]), Server.UnixNow()) + N(m, "create_time");
				queue.Add(new JsonObject { ["item"] = item, ["end"] = end });
			}
			foreach (JsonObject c in queue.Skip(A(kitchen, "kitchen").Count)) A(kitchen, "kitchen").Add(c);
			return Result(OK);
		}

		// The time an item of a kitchen's queue has left (KitchenMenu.UpdateDialogTime): from the end of the one
		// before while that one is not done, else from now.
		static long Left(JsonArray queue, int slot)
		{
			long now = Server.UnixNow(), from = slot > 0 && L(queue[slot - 1]["end"]) >= now ? L(queue[slot - 1]["end"]) : now;
			return Math.Max(0, L(queue[slot]["end"]) - from);
		}

		// An item taken out of the queue: the ones after it end that much sooner (KitchenMenu.CancelConnect).
		static void Drop(JsonArray queue, int slot)
		{
			long left = Left(queue, slot);
			queue.RemoveAt(slot);
			for (int i = slot; i < queue.Count; i++) Add(queue[i].AsObject(), "end", -left);
		}

		// Food/PurchaseFoodMaterial: a queued item made at once for the dia of its time left (jitan.csv, 1 at least,
		// as the client's dialog shows it); the material and its exp go to the user as KitchenMenu adds them (no money).
		JsonObject PurchaseFoodMaterial(JsonObject u, JSON2Object q)
		{
			JsonObject kitchen = Kitchen(u, q.getInt("kitchen_id"));
			int slot = q.getInt("slot");
			if (kitchen == null || slot < 0 || A(kitchen, "kitchen").Count <= slot) return Result(Refused);
			JsonArray queue = A(kitchen, "kitchen");
			int item = (int)L(queue[slot]["item"]);
			int cost = Math.Max(1, Jitan(Left(queue, slot)));
			if (L(u["dia"]) < cost) return Result(Refused);
			Add(u, "dia", -cost);
			Drop(queue, slot);
			Give(Have(u, "food_mat", "item_id", item), 1);
			AddExp(u, N(Row("food_material", "food_material_id", item), "exp"), "exp");
			Advance(u, "Kitchen:buy", 1);
			JsonObject r = Orders(u, Result(OK));
			r["cost"] = cost;
			return r;
		}

		// Food/AddKitchenStock: one more queue slot for its dia (kitchen.csv stockN, the N-th slot, as
		// UserData.OpenKitchenStockCost gives it), up to max_kitchen_stock (utility.csv).
		JsonObject AddKitchenStock(JsonObject u, JSON2Object q)
		{
			JsonObject kitchen = Kitchen(u, q.getInt("kitchen_id"));
			long stock = L(kitchen?["max_stock"]);
			int cost = stock < 9 ? N(Row("kitchen", "kitchen_id", q.getInt("kitchen_id")), "stock" + (stock + 1)) : 0;
			if (kitchen == null || N(master.Utility(), "max_kitchen_stock") <= stock || L(u["dia"]) < cost) return Result(Refused);
			Add(u, "dia", -cost);
			Add(kitchen, "max_stock", 1);
			return Result(OK);
		}

		// Food/GetFoodMaterial {get_items[{kitchen_id, count}]}: of each kitchen, the first count items of its queue go to
		// food_mat with their exp and money (food_material.csv), as MainField.ReleaseFinishedItem adds them. Which are done
		// is the client's reckoning: its clock runs on the player's simulated time, ahead of this server's.
		JsonObject GetFoodMaterial(JsonObject u, JSON2Object q)
		{
			JsonArray items = Array(q, "get_items");
			if (items.Any(g => Kitchen(u, (int)L(g["kitchen_id"])) is not JsonObject k || A(k, "kitchen").Count < L(g["count"]))) return Result(Refused);
			foreach (JsonNode g in items)
			{
				JsonArray queue = A(Kitchen(u, (int)L(g["kitchen_id"])), "kitchen");
				for (int n = 0; n < L(g["count"]); n++)
				{
					Dictionary<string, string> m = Row("food_material", "food_material_id", (int)L(queue[0]["item"]));
					Give(Have(u, "food_mat", "item_id", (int)L(queue[0]["item"])), 1);
					AddExp(u, N(m, "exp"), "exp");
					AddMoney(u, N(m, "money"));
					queue.RemoveAt(0);
				}
			}
			Advance(u, "Kitchen:prepare", items.Sum(g => L(g["count"])));
			return Orders(u, Result(OK));
		}

		// Food/CreateFood: food_num times the dish's materials (food.csv material1-5 × num1-5) make create_num dishes
		// each; refused when materials are short or food_num passes what the cook menu allows (food_max less those
		// held). The reward is what the client adds: create_exp at the dish's level and create_money, each × food_num;
		// each level the dish reaches with a dia_get_lvN gives that dia to the gift box (a mission {lv, dia}).
		JsonObject CreateFood(JsonObject u, JSON2Object q)
		{
			Dictionary<string, string> food = Row("food", "food_id", q.getInt("food_id"));
			int num = q.getInt("food_num");
			if (food == null || num <= 0) return Result(Refused);
			JsonObject have = Have(u, "food", "food_id", q.getInt("food_id"));
			List<int> used = Enumerable.Range(1, 5).Where(i => N(food, "material" + i) > 0 && N(food, "num" + i) > 0).ToList();
			if (N(master.Utility(), "food_max") - L(have["count"]) < num
				|| used.Any(i => L(Have(u, "food_mat", "item_id", N(food, "material" + i))["count"]) < N(food, "num" + i) * num)) return Result(Refused);
			foreach (int i in used) Add(Have(u, "food_mat", "item_id", N(food, "material" + i)), "count", -N(food, "num" + i) * num);
			int before = FoodLv(food, have);
			JsonObject reward = new JsonObject { ["exp"] = LvColumn(food, "create_exp", before) * num, ["money"] = N(food, "create_money") * num, ["mission"] = new JsonArray() };
			Give(have, N(food, "create_num") * num);
			Add(have, "create_cnt", num);
			for (int lv = before + 1; lv <= FoodLv(food, have); lv++)
			{
				if (N(food, "dia_get_lv" + lv) <= 0) continue;
				reward["mission"].AsArray().Add(new JsonObject { ["lv"] = lv, ["dia"] = N(food, "dia_get_lv" + lv) });
				AddGift(u, ConstValue.GIFT_TYPE_DIA, 0, N(food, "dia_get_lv" + lv), "料理レベルアップ");
			}
			AddExp(u, L(reward["exp"]), "exp");
			AddMoney(u, L(reward["money"]));
			JsonObject r = Orders(u, Result(OK));
			r["reward"] = reward;
			return r;
		}

		// Food/OrderComplete: an order served from the foods held (food_order.csv food1-4 × num1-4) and paid as
		// ClientOrder.Order.ResetOffer reckons it: sp_money, else each food's money at its level × num; sp_exp, else
		// each food's exp × num. The client's character (client.csv chara_id) gains the order's affection at the
		// highest food level (chara_exp.csv levels); a client counted for orders (order_count) cools down for exp.csv's
		// chara{id}_span (+ up to _rand) orders, and each order served brings every cooldown nearer. The food answered
		// is each served food's new count; the slot is filled again.
		JsonObject OrderComplete(JsonObject u, JSON2Object q)
		{
			JsonObject order = Order(u, q.getInt("slot"));
			Dictionary<string, string> row = Row("food_order", "order_id", (int)L(order?["order"]));
			List<int> items = Enumerable.Range(1, 4).TakeWhile(i => N(row, "food" + i) > 0).ToList();
			if (order == null || row == null || items.Any(i => L(Have(u, "food", "food_id", N(row, "food" + i))["count"]) < N(row, "num" + i))) return Result(Refused);
			long money = 0, exp = 0;
			int top = 1;
			JsonArray foods = new JsonArray();
			foreach (int i in items)
			{
				Dictionary<string, string> food = Row("food", "food_id", N(row, "food" + i));
				JsonObject have = Have(u, "food", "food_id", N(row, "food" + i));
				int lv = FoodLv(food, have);
				money += LvColumn(food, "money", lv) * N(row, "num" + i);
				exp += N(food, "exp") * N(row, "num" + i);
				top = Math.Max(top, lv);
				Add(have, "count", -N(row, "num" + i));
				foods.Add(new JsonObject { ["food"] = N(row, "food" + i), ["count"] = L(have["count"]) });
			}
			if (N(row, "sp_money") != 0) money = N(row, "sp_money");
			if (N(row, "sp_exp") != 0) exp = N(row, "sp_exp");
			AddExp(u, exp, "exp");
			AddMoney(u, money);
			Dictionary<string, string> client = Row("client", "client_id", (int)L(order["client"]));
			JsonObject chara = L(order["user"]) > 0 ? null : A(u, "chara").OfType<JsonObject>().FirstOrDefault(c => N(client, "chara_id") > 0 && L(c["chara_id"]) == N(client, "chara_id"));
			int affection = LvColumn(row, "affection", top);
			if (chara != null) AddExp(chara, affection, "chara_exp");
			JsonObject reward = new JsonObject { ["add_exp"] = exp, ["add_money"] = money, ["chara_id"] = L(chara?["chara_id"]),
				["chara_lv"] = L(chara?["lv"]), ["chara_exp"] = L(chara?["exp"]), ["chara_add_exp"] = chara == null ? 0 : affection };
			foreach (JsonObject c in A(u, "chara_client").OfType<JsonObject>()) c["cooldown"] = Math.Max(0, L(c["cooldown"]) - 1);
			if (N(client, "order_count") != 0)
			{
				A(u, "chara_client").Remove(A(u, "chara_client").FirstOrDefault(c => L(c["chara_id"]) == L(order["client"])));
				Dictionary<string, string> span = Row("exp", "lv", (int)L(u["lv"]));
				string key = "chara" + L(order["client"]) + "_span";
				A(u, "chara_client").Add(new JsonObject { ["chara_id"] = L(order["client"]), ["cooldown"] = N(span, key) + random.Next(Math.Max(0, N(span, key + "_rand")) + 1) });
			}
			A(u, "client").Remove(order);
			Add(u, "_dance_orders", 1);	// toward the next dance (Dance/start)
			Advance(u, "Character:order", 1);
			JsonObject r = Orders(u, Result(OK));
			r["reward"] = reward;
			r["food"] = foods;
			r["chara_client"] = u["chara_client"].DeepClone();
			return r;
		}

		// Food/Yobikomi: an order still to come brought in now for the dia jitan.csv asks for its wait
		// (OrderMenu.QuickStep), refused with no wait or short dia; the orders are answered with index for slot.
		JsonObject Yobikomi(JsonObject u, JSON2Object q)
		{
			JsonObject order = Order(u, q.getInt("slot"));
			long wait = L(order?["open"]) - Server.UnixNow();
			int cost = Jitan(wait);
			if (order == null || wait <= 0 || cost <= 0 || L(u["dia"]) < cost) return Result(Refused);
			Add(u, "dia", -cost);
			order["open"] = Server.UnixNow();
			JsonObject r = Result(OK);
			r["client"] = new JsonArray(A(u, "client").OfType<JsonObject>().Select(o => (JsonNode)new JsonObject { ["index"] = L(o["slot"]),
				["order"] = L(o["order"]), ["client"] = L(o["client"]), ["user"] = L(o["user"]), ["open"] = L(o["open"]) }).ToArray());
			r["cost"] = cost;
			return r;
		}

		JsonObject Kitchen(JsonObject u, int id) { return A(u, "kitchen").OfType<JsonObject>().FirstOrDefault(k => L(k["kitchen_id"]) == id); }
		JsonObject Order(JsonObject u, int slot) { return A(u, "client").OfType<JsonObject>().FirstOrDefault(o => L(o["slot"]) == slot); }

		// What the user holds of a food (food: food_id, count, create_cnt, fav) or material (food_mat: item_id,
		// count); a count of 0 is held as nothing.
		static JsonObject Have(JsonObject u, string list, string key, int id)
		{
			JsonObject have = A(u, list).OfType<JsonObject>().FirstOrDefault(h => L(h[key]) == id);
			if (have == null) A(u, list).Add(have = new JsonObject { [key] = id, ["count"] = 0 });
			return have;
		}
		// More held, 999 at most (UserData.GetFood, GetFoodMaterial).
		static void Give(JsonObject have, long n) { have["count"] = Math.Min(999, L(have["count"]) + n); }
		static void AddMoney(JsonObject u, long n) { u["money"] = Math.Min(9999999, L(u["money"]) + n); }

		// Exp added as UserData.AddPlayerExp / AddCharaExp add it, with the levels' next of exp.csv or chara_exp.csv:
		// at a level with no next nothing is added; each next reached is a level up; at the top the rest is dropped.
		void AddExp(JsonObject o, long add, string csv)
		{
			long next = N(Row(csv, "lv", (int)L(o["lv"])), "next");
			if (next <= 0) return;
			Add(o, "exp", add);
			while (next <= L(o["exp"]))
			{
				Add(o, "lv", 1);
				Add(o, "exp", -next);
				next = N(Row(csv, "lv", (int)L(o["lv"])), "next");
				if (next <= 0) { o["exp"] = 0; break; }
			}
		}

		// A dish's level from its create_cnt (food_grow.csv lvN of its grow_type, up to food_lv_max; MFoodGrow.GetLv).
		int FoodLv(Dictionary<string, string> food, JsonObject have)
		{
			Dictionary<string, string> grow = master.Rows("food_grow").LastOrDefault(g => N(g, "grow_type") == N(food, "grow_type"));
			for (int lv = N(master.Utility(), "food_lv_max"); grow != null && 1 < lv; lv--)
				if (N(grow, "lv" + lv) <= L(have["create_cnt"])) return lv;
			return 1;
		}
		// A column by food level (MFood, MFoodOrder): the plain column at level 1, column_lvN at level N.
		static int LvColumn(Dictionary<string, string> row, string column, int lv) { return N(row, lv == 1 ? column : column + "_lv" + lv); }

		// jitan.csv: the cost of the highest min_sec the time reaches, 0 below them all (MJitan.GetCost).
		int Jitan(long sec) { return master.Rows("jitan").Where(j => N(j, "min_sec") <= sec).OrderBy(j => N(j, "min_sec")).Select(j => N(j, "cost")).LastOrDefault(); }

		// ---- friends, visits and messages between the users ----

		JsonObject User(long id) { return Users.OfType<JsonObject>().FirstOrDefault(o => L(o["user_id"]) == id); }
		JsonObject Chara(JsonObject u, long id) { return A(u, "chara").OfType<JsonObject>().FirstOrDefault(c => L(c["chara_id"]) == id); }
		// Another user as FriendMenu, EventDetail and MessageRoom read one (AnotherPlayer.SetStatus); updated: the last play.
		static JsonObject Player(JsonObject o) { return new JsonObject { ["user_id"] = L(o["user_id"]), ["name"] = S(o["name"]), ["lv"] = L(o["lv"]), ["profile"] = S(o["profile"]), ["updated"] = S(o["_updated"]) }; }
		// A user's worn avatar with its user_id (FriendMenu's avatar[], MessageRoom's with the name).
		static JsonObject Look(JsonObject o)
		{
			JsonObject a = new JsonObject { ["user_id"] = L(o["user_id"]) };
			foreach (string part in AvatarParts.Skip(1)) a[part] = L(o["set_avatar"]?[part]);
			return a;
		}

		// Friendships, kept as links {from_user_id, for_user_id, status} (0: asked by from_user_id, 1: friends).
		JsonArray Links { get { return A(state, "friends"); } }
		JsonObject Link(JsonObject u, long other)
		{
			long me = L(u["user_id"]);
			return Links.OfType<JsonObject>().FirstOrDefault(f => (L(f["from_user_id"]) == me && L(f["for_user_id"]) == other) || (L(f["for_user_id"]) == me && L(f["from_user_id"]) == other));
		}

		// Friend/GetFriend, as FriendMenu.UpdateFriendConnect reads it: friend[] the user's links (friends, requests both ways),
		// recommend[] the other named users with no link, newest play first, visitor[{user, date}] who visited the user and
		// visit[{user, date}] whom the user visited (oldest first, the client puts the newest last), player[] the users of
		// the links and visits, avatar[] of all of them.
		JsonObject GetFriend(JsonObject u)
		{
			long me = L(u["user_id"]);
			List<JsonObject> links = Links.OfType<JsonObject>().Where(f => L(f["from_user_id"]) == me || L(f["for_user_id"]) == me).ToList();
			List<JsonObject> visitor = A(state, "visits").OfType<JsonObject>().Where(v => L(v["visited"]) == me).ToList();
			List<JsonObject> visit = A(state, "visits").OfType<JsonObject>().Where(v => L(v["user"]) == me).ToList();
			List<JsonObject> players = links.Select(f => L(f["from_user_id"]) + L(f["for_user_id"]) - me).Concat(visitor.Select(v => L(v["user"]))).Concat(visit.Select(v => L(v["visited"])))
				.Distinct().Select(User).Where(o => o != null).ToList();
			List<JsonObject> recommend = Users.OfType<JsonObject>().Where(o => L(o["user_id"]) != me && S(o["name"]) != "" && Link(u, L(o["user_id"])) == null).OrderByDescending(o => S(o["_updated"]), StringComparer.Ordinal).ToList();
			JsonObject r = Result(OK);
			r["friend"] = new JsonArray(links.Select(f => f.DeepClone()).ToArray());
			r["recommend"] = new JsonArray(recommend.Select(o => (JsonNode)Player(o)).ToArray());
			r["avatar"] = new JsonArray(recommend.Concat(players).Distinct().Select(o => (JsonNode)Look(o)).ToArray());
			r["visitor"] = new JsonArray(visitor.Select(v => (JsonNode)new JsonObject { ["user"] = L(v["user"]), ["date"] = S(v["date"]) }).ToArray());
			r["visit"] = new JsonArray(visit.Select(v => (JsonNode)new JsonObject { ["user"] = L(v["visited"]), ["date"] = S(v["date"]) }).ToArray());
			r["player"] = new JsonArray(players.Select(o => (JsonNode)Player(o)).ToArray());
			return r;
		}

		// Friend/FriendOrder, FriendAgree, FriendReject, FriendOrderCancel, FriendRemove {friend_id}, refused with the client's
		// codes (SvrConnect.FriendOrderResult and the others): a request to a user there is (not oneself) with no link (a request
		// of one's own pending: already; theirs: both; friends: friend); agreeing to or rejecting a request of theirs, cancelling
		// one's own, removing a friend (none: not exist). No master table holds a friend limit, so none is applied.
		JsonObject Friend(string ope, JsonObject u, int id)
		{
			JsonObject link = Link(u, id);
			bool mine = L(link?["from_user_id"]) == L(u["user_id"]), asked = link != null && L(link["status"]) == 0;
			switch (ope)
			{
				case "Friend/FriendOrder":
					if (User(id) == null || id == L(u["user_id"])) return Result(FriendOrderNotExist);
					if (link != null) return Result(!asked ? FriendOrderFriend : mine ? FriendOrderAlready : FriendOrderBoth);
					Links.Add(new JsonObject { ["from_user_id"] = L(u["user_id"]), ["for_user_id"] = id, ["status"] = 0 });
					Advance(u, "Social:friend_request", 1);
					break;
				case "Friend/FriendAgree":
					if (!asked || mine) return Result(FriendAgreeNotExist);
					link["status"] = 1;
					break;
				case "Friend/FriendReject":
				case "Friend/FriendOrderCancel":
					if (!asked || mine != (ope == "Friend/FriendOrderCancel")) return Result(ope == "Friend/FriendReject" ? FriendRejectNotExist : FriendOrderCancelNotExist);
					Links.Remove(link);
					break;
				default:
					if (link == null || asked) return Result(FriendRemoveNotExist);
					Links.Remove(link);
					break;
			}
			return Result(OK);
		}

		// Friend/VisitUser {visit_user_id}: the other user's shop as MessageRoom.LoadPlayer builds it (player, set_avatar, room,
		// the selected deck with the slots' card ids), the visit kept for both users' lists (once a pair, its latest date).
		JsonObject Visit(JsonObject u, int id)
		{
			JsonObject o = User(id);
			if (o == null || o == u) return Result(Refused);
			JsonArray visits = A(state, "visits");
			visits.Remove(visits.FirstOrDefault(v => L(v["user"]) == L(u["user_id"]) && L(v["visited"]) == id));
			visits.Add(new JsonObject { ["user"] = L(u["user_id"]), ["visited"] = id, ["date"] = Server.Time(Server.Now()) });
			JsonObject deck = A(o, "deck").OfType<JsonObject>().FirstOrDefault(d => L(d["slot"]) == L(o["deck_slot"])) ?? new JsonObject();
			JsonObject r = Result(OK), shown = new JsonObject { ["name"] = S(deck["name"]) };
			foreach (string[] p in DanceSlots) shown[p[0]] = L(deck[p[1]]);
			r["player"] = Player(o);
			r["set_avatar"] = o["set_avatar"].DeepClone();
			r["room"] = o["room"].DeepClone();
			r["deck"] = shown;
			return r;
		}

		// Message/send {to_user_id, message, x, z, r}: a message left at a spot of that user's room (MessageRoom.MessageSendStep),
		// new to the room's owner until the owner reads the room's list; 1150102 for no such user, an empty text refused.
		JsonObject SendMessage(JsonObject u, JSON2Object q)
		{
			if (User(q.getInt("to_user_id")) == null) return Result(MessageNgUser);
			if (q.getString("message") == "") return Result(Refused);
			int id = (int)L(state["next_message"]) + 1;
			state["next_message"] = id;
			A(state, "messages").Add(new JsonObject { ["id"] = id, ["to_user_id"] = q.getInt("to_user_id"), ["user_id"] = L(u["user_id"]), ["message"] = q.getString("message"),
				["x"] = q.getInt("x"), ["z"] = q.getInt("z"), ["r"] = q.getInt("r"), ["is_new"] = 1, ["registed"] = Server.Time(Server.Now()) });
			Advance(u, "Social:message_send", 1);
			return Result(OK);
		}

		// Message/getList {user_id}: the messages left in that user's room, oldest first, and the avatar and name of each
		// sender (MessageRoom.MessageGetList).
		JsonObject Messages(JsonObject u, int owner)
		{
			if (User(owner) == null) return Result(Refused);
			List<JsonObject> list = A(state, "messages").OfType<JsonObject>().Where(m => L(m["to_user_id"]) == owner).ToList();
			JsonObject r = Result(OK);
			r["messages"] = new JsonArray(list.Select(m => (JsonNode)new JsonObject { ["id"] = L(m["id"]), ["user_id"] = L(m["user_id"]), ["message"] = S(m["message"]),
				["x"] = L(m["x"]), ["z"] = L(m["z"]), ["r"] = L(m["r"]), ["is_new"] = L(m["is_new"]), ["registed"] = S(m["registed"]) }).ToArray());
			r["avatar"] = new JsonArray(list.Select(m => User(L(m["user_id"]))).Where(o => o != null).Distinct().Select(o => { JsonObject a = Look(o); a["name"] = S(o["name"]); return (JsonNode)a; }).ToArray());
			if (owner == L(u["user_id"])) foreach (JsonObject m in list) m["is_new"] = 0;
			return r;
		}

		// ---- diamonds bought: payment.csv packs, reserved, then paid in the store ----

		// The packs the user can buy: on sale on the server's clock (start_date..end_date, as gacha goods) and bought fewer
		// times than their buy_limit (0: no limit).
		IEnumerable<Dictionary<string, string>> Payments(JsonObject u) { return master.Rows("payment").Where(p => OnSale(p) && (N(p, "buy_limit") <= 0 || Bought(u, Get(p, "id")) < N(p, "buy_limit"))); }
		static long Bought(JsonObject u, string id) { return L(u["_payment_count"]?[id]); }

		// The key the client signs a receipt's request with (PaymentDialog.OnIAPInitialize).
		static readonly byte[] IapKey = Encoding.UTF8.GetBytes("YOUR_IAP_SECURITY_KEY");

		// <svrver>/if/iab.php {uid, receipt, sign} (IAPManager.Verify): a store's receipt ({Store, TransactionID, Payload: the
		// product's store id}) for the pack the user of uid reserved last (Shop/paymentReserve), signed as IAPManager signs it,
		// each TransactionID once. It credits the pack's dia (999999 at most, UserData.AddCoin, which the client also adds
		// itself) and counts the buy; the pack's payment_omake.csv rows go to the gift box; answers money (the dia) and worth
		// (the price). Anything else answers result 9 and credits nothing.
		public JsonObject Receipt(string uid, string receipt, string sign)
		{
			JsonObject u = Find("_uid", uid ?? "");
			JSON2Object paid = JSON2Parser.parseObject(receipt ?? "");
			Dictionary<string, string> pack = master.Rows("payment").FirstOrDefault(p => Get(p, "id") == S(u?["_payment_reserve"]));
			string tx = paid.getString("TransactionID");
			if (u == null || sign != Convert.ToHexStringLower(HMACSHA256.HashData(IapKey, Encoding.UTF8.GetBytes(uid + receipt))) || pack == null || paid.getString("Store") != "GooglePlay"
				|| paid.getString("Payload") != Get(pack, "product_id") || tx == "" || A(state, "receipts").Any(t => S(t) == tx)) return Result(Refused);
			A(state, "receipts").Add(tx);
			u.Remove("_payment_reserve");
			if (!(u["_payment_count"] is JsonObject count)) u["_payment_count"] = count = new JsonObject();
			Add(count, Get(pack, "id"), 1);
			u["dia"] = Math.Min(999999, L(u["dia"]) + N(pack, "dia"));
			foreach (Dictionary<string, string> omake in master.Rows("payment_omake").Where(o => Get(o, "payment_id") == Get(pack, "id")))
			{
				AddGift(u, ConstValue.GIFT_TYPE_MONEY, 0, N(omake, "money"), "購入特典|" + Get(pack, "name"));
				AddGift(u, ConstValue.GIFT_TYPE_DIA, 0, N(omake, "dia"), "購入特典|" + Get(pack, "name"));
				AddGift(u, ConstValue.GIFT_TYPE_CARD, N(omake, "card_id"), 1, "購入特典|" + Get(pack, "name"));
			}
			Save();
			JsonObject r = Result(OK);
			r["money"] = N(pack, "dia");
			r["worth"] = N(pack, "price");
			return r;
		}

		// ---- the debug menu ----

		// Debug/GetItem's item types from 3 (ConstValue.GIFT_TYPE_*): the table and id column, and for the counted ones the user's list and its key.
		static readonly string[][] DebugItems = { new[] { "card", "card_id" }, new[] { "avatar", "avatar_id" }, new[] { "interior", "interior_id", "interior", "item_id" },
			new[] { "food", "food_id", "food", "food_id" }, new[] { "food_material", "food_material_id", "food_mat", "item_id" }, new[] { "item", "item_id", "item", "item_id" } };

		// Debug/GetItem {item_type, item_id, item_num}, as DebugMenu sends it: a card or an avatar given (ItemGetCoroutine, one
		// more copy), or the count held set of an interior, a dish, a material or an item (the count the menu now shows); an
		// id missing from its table refused.
		JsonObject DebugItem(JsonObject u, int type, int id, int num)
		{
			string[] t = ConstValue.GIFT_TYPE_CARD <= type && type <= ConstValue.GIFT_TYPE_ITEM ? DebugItems[type - ConstValue.GIFT_TYPE_CARD] : null;
			if (t == null || Row(t[0], t[1], id) == null) return Result(Refused);
			if (t.Length == 2) Grant(u, type, id, num);
			else Have(u, t[2], t[3], id)["count"] = num;
			return Result(OK);
		}

		// ---- helpers ----

		// An index drawn by the weights.
		int Pick(int[] weights)
		{
			int pick = random.Next(weights.Sum()), n = 0;
			while (pick >= weights[n]) pick -= weights[n++];
			return n;
		}

		JsonObject Card(JsonObject u, int card) { return A(u, "card").OfType<JsonObject>().FirstOrDefault(o => L(o["card_id"]) == card); }

		// A card drawn or given: a new one, or one more held (over) of one already held (UserData.GetCard).
		void GetCard(JsonObject u, int card)
		{
			JsonObject have = Card(u, card);
			if (have != null) Add(have, "over", 1);
			else A(u, "card").Add(NewCard(card));
		}

		static JsonArray A(JsonObject o, string key)
		{
			if (!(o[key] is JsonArray a)) o[key] = a = new JsonArray();
			return a;
		}
		static void Add(JsonObject o, string key, long n) { o[key] = L(o[key]) + n; }
		static long L(JsonNode n) { return n != null && n.GetValueKind() == JsonValueKind.Number ? (long)double.Parse(n.ToJsonString(), CultureInfo.InvariantCulture) : 0; }
		static string S(JsonNode n) { return n != null && n.GetValueKind() == JsonValueKind.String ? n.GetValue<string>() : ""; }

		// Request fields (JSON2, as the client writes them) as JSON.
		static JsonNode Field(JSON2Object q, string key) { return q.has(key) ? Conv(q.nodes[key]) : null; }
		static JsonArray Array(JSON2Object q, string key) { return Field(q, key) as JsonArray ?? new JsonArray(); }
		static void Copy(JsonObject o, JSON2Object q, params string[] keys) { foreach (string key in keys.Where(q.has)) o[key] = Conv(q.nodes[key]); }
		static JsonNode Conv(JSON2Node n)
		{
			switch (n.type)
			{
				case JSONType.JTObject: return new JsonObject(n.oVal.nodes.Select(kv => KeyValuePair.Create(kv.Key, Conv(kv.Value))));
				case JSONType.JTArray: return new JsonArray(n.aAry.nodes.Select(Conv).ToArray());
				case JSONType.JTInteger: return JsonValue.Create(long.TryParse(n.sVal, out long l) ? l : 0);
				case JSONType.JTFloat: return JsonValue.Create(double.TryParse(n.sVal, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0);
				case JSONType.JTBoolean: return JsonValue.Create(n.sVal == "true" ? 1 : 0);
				default: return JsonValue.Create(n.sVal);
			}
		}

		// ---- helpers over the master rows ----

		Dictionary<string, string> Row(string csv, string key, int id) { return master.Rows(csv).FirstOrDefault(r => N(r, key) == id); }
		static string Get(Dictionary<string, string> r, string key) { return r != null && r.TryGetValue(key, out string v) ? v.Trim() : ""; }
		static int N(Dictionary<string, string> r, string key) { return int.TryParse(Get(r, key), out int v) ? v : 0; }
		static double F(Dictionary<string, string> r, string key) { return double.TryParse(Get(r, key), NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : 0; }
	}

	// The master CSVs as the client reads them (CsvLeader: a header line, plain commas, "//" comment
	// rows), read at each use so that new data takes effect at once.
	public class Master
	{
		readonly string dir;
		public Master(string dir) { this.dir = dir; }

		List<string[]> Lines(string name)
		{
			string path = Path.Combine(dir, name + ".csv");
			if (!File.Exists(path)) return new List<string[]> { new string[0] };
			return File.ReadAllText(path).Replace("\r", "").Split('\n')
				.Where((line, i) => i == 0 || (line != "" && !line.StartsWith("//"))).Select(line => line.Split(',')).ToList();
		}

		public List<Dictionary<string, string>> Rows(string name)
		{
			List<string[]> lines = Lines(name);
			return lines.Skip(1).Select(f => Enumerable.Range(0, Math.Min(f.Length, lines[0].Length))
				.GroupBy(i => lines[0][i]).ToDictionary(g => g.Key, g => f[g.Last()])).ToList();
		}

		// utility.csv: key,value rows under a header line (MUtility).
		public Dictionary<string, string> Utility()
		{
			Dictionary<string, string> values = new Dictionary<string, string>();
			foreach (string[] f in Lines("utility").Skip(1).Where(f => f.Length >= 2 && f[0] != "")) values[f[0]] = f[1];
			return values;
		}
	}
}
