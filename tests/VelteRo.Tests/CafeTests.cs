/*
 * Drives the game end to end through a scripted player and checks the café, kitchen, interior,
 * cards, stories, friends and shop flows. Each test gets its own temporary run directory and its
 * own server, built in the constructor, and the client finds them through process environment
 * variables. Tests then feed command lines to the player in order and assert on three things:
 * `UserData`, scene objects found by path, and the server's log of API calls that returned result
 * 0. Helpers build command sequences (`ToMain`, `Materials`, `Sandwich`, `StartDance`), so a test
 * reads as a chain of them. `Start` reloads Root on the same player, so calling it again acts as a
 * restart that reads back whatever was saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameServer;
using jp_co_norterix_data;
using Xunit;

namespace VelteRo.Tests
{
	/// <summary>The café and its interior, and the client rules they rest on, read off the game's own state after a run from
	/// Root in this process, against the server stand-in on a free loopback port.</summary>
	public class CafeTests : IDisposable
	{
		/// <summary>
		/// The run directory holds the server's state file, the `android_id` file, and anything a
		/// test writes under `cache`; `Dispose` deletes it with everything in it.
		/// </summary>
		readonly string dir = Directory.CreateTempSubdirectory ("velte-cafe").FullName;
		/// <summary>
		/// Started on port 0 in the constructor; its `Log` is the `StringWriter` that `Served` and
		/// the gacha and message counts search.
		/// </summary>
		readonly Server server;
		/// <summary>
		/// One player serves the whole test; each `Start` loads Root on it again rather than making
		/// a new player.
		/// </summary>
		readonly UnityPlayer.Player player = new UnityPlayer.Player ();

		public CafeTests ()
		{
			// Climbs from the test binaries' folder, one parent at a time, until it reaches the
			// folder holding VelteRo.sln, whose `data` folder the server reads.
			string data = AppContext.BaseDirectory;
			while (!File.Exists (Path.Combine (data, "VelteRo.sln"))) data = Path.GetDirectoryName (data);
			// The log goes to a `StringWriter` so every API line stays in memory for the whole
			// test.
			server = new Server (0, Path.Combine (data, "data"), Path.Combine (dir, "server-state.json")) { Log = new StringWriter () }.Start ();
			UnityEngine.Debug.Quiet = true;
			// The game reads these variables when Root loads, so they must be set before the first
			// `Start`.
			Environment.SetEnvironmentVariable ("VELTERO_RUN_DIR", dir);
			Environment.SetEnvironmentVariable ("VELTERO_SERVER", server.Url);
		}
		/// <summary>
		/// Environment variables are shared by the whole process, so both server variables are
		/// cleared here; otherwise a day change one test sets would carry into the next. The next
		/// test's constructor sets the run directory variable again.
		/// </summary>
		public void Dispose ()
		{
			server.Stop ();
			Environment.SetEnvironmentVariable ("VELTERO_SERVER", null);
			Environment.SetEnvironmentVariable ("VELTERO_SERVER_DAY_CHANGE", null);
			Directory.Delete (dir, true);
		}

		JSON2Object Api (string json) { return StartTests.Api (server, json); }
		/// <summary>
		/// Lines run one at a time in order. After each line the player's failure flag is checked,
		/// so the first failing line ends the test with that line's output as the message.
		/// </summary>
		void Run (params string[] lines)
		{
			foreach (string l in lines) {
				string output = player.Run (l);
				Assert.False (player.Failed, output);
			}
		}

		/// <summary>
		/// Path prefixes of the main UI, the kitchen menu and the cook menu; the tests append child
		/// names to them.
		/// </summary>
		const string UI = "Main/UICanvas/RectMask/UIO_UI/", Kitchen = "KitchenMenu(Clone)/UICanvas/RectMask/", Cook = "CookMenu(Clone)/UICanvas/RectMask/";
		const string Orders = "OrderMenu(Clone)/OrderListCanvas/RectMask/TopMenu/", Made = "GetItemEffect(Clone)/UICanvas/RectMask/UIO_Effect/box00001";
		const string Finished = "Main/EmotionCanvas/RectMask/FinishedCook/cooked_item(Clone)/Image";
		/// <summary>
		/// Matches anywhere in the whole log, so it turns true once any call of that operation has
		/// returned 0 during the test. It cannot show how many times the call was made, and calls
		/// that returned another result do not count.
		/// </summary>
		bool Served (string ope) { return server.Log.ToString ().Contains ("API " + ope + " -> result 0"); }
		/// <summary>The wait the order list's first card shows, in seconds (its number spots).</summary>
		int Wait ()
		{
			// Reads the first row of the open order list. For example, 1 on the minute spot and 30
			// on the second spot gives 90.
			UIO.UIOScene card = player.Find (Orders + "Scroll/Content/1/order_2.uio").GetComponent<UIO.UIOScene> ();
			return card.FindSpot ("num_minute").m_number * 60 + card.FindSpot ("num_second").m_number;
		}
		int Held (int material) { return UserData.Get ().HaveFoodMaterialNum (material); }

		/// <summary>A user registered and through the tutorial as the client does it: its reply (sess, user_id, user_code).</summary>
		JSON2Object Register (string udid, string name = "みお") { return StartTests.Register (server, udid, name); }
		/// <summary>A user through the tutorial, on this device, at the main screen.</summary>
		void ToMain (string udid, int frames = 1000)
		{
			Register (udid);
			OnDevice (udid, frames);
		}
		/// <summary>The game started on the device of a registered user, at the main screen.</summary>
		void OnDevice (string udid, int frames = 1000)
		{
			// The device id the game reads from this file decides which registered user it logs in
			// as; `OnDevice` with another id switches users between starts.
			File.WriteAllText (Path.Combine (dir, "android_id"), udid);
			Start (frames);
			// The day's first start shows the login bonus over the main screen.
			Run ("click LoginBonus(Clone)/UICanvas/RectMask/TouchLayer", "frames 30");
		}
		/// <summary>The game started; frames run on from when the main screen shows its dance gauge (orders served of 3).</summary>
		void Start (int frames = 1000)
		{
			// Loading Root again starts the game over on the saved and server state, which is how
			// later `Start` calls check what was kept.
			player.Load ("Root");
			// After the title is clicked, the `until` waits for the dance gauge's "/ 3" text to
			// show, within 3000 frames; the caller's frames then let the main screen settle.
			Run ("frames 200", "click Title/UICanvas/RectMask/UIO_Title/box00000", "until / 3 3000", "frames " + frames);
		}
		/// <summary>パン and たまご made in the kitchen and taken on the field, on the kitchen side (meanwhile run as they are made, back on that side).</summary>
		void Materials (Action meanwhile = null)
		{
			// Opens the kitchen side, taps the kitchen in Area[1], queues the two materials one
			// after the other, then leaves the kitchen menu.
			Run ("click " + UI + "bt_chouri", "frames 200", "tap Main/Main3D/Area[1]/Interior/キッチン/Collider", "frames 60", "click " + Kitchen + "UIO_top/bt_thumb_food1",
				"frames 10", "click " + Kitchen + "UIO_top/bt_thumb_food2", "frames 10", "click " + Kitchen + "Back");
			// Runs while both materials are queued and not yet finished, which is when the kitchen
			// icon shows its partial state.
			meanwhile?.Invoke ();
			// One click on the finished-item image per material, two in all, then enough frames
			// for both to reach the held stock.
			Run ("frames 600", "click " + Finished, "frames 30", "click " + Finished, "frames 330");
		}
		/// <summary>A sandwich cooked from them and served to the first order, on the shop side.</summary>
		void Sandwich ()
		{
			// Cooks the sandwich from the first recipe row, waits for its made message, and closes
			// the effect and the cook menu (the filter is clicked twice). It then opens the order
			// list and offers the dish to the first order's card.
			Run ("click " + UI + "bt_chouri", "frames 200", "click " + UI + "bt_cooking", "frames 60", "click " + Cook + "UIO_top/Scroll/Content/1/bt_choicefood", "frames 60",
				"click " + Cook + "UIO_makefood/btn_ryouri_03", "until サンドイッチを1個作りました 600", "frames 60", "click " + Made, "frames 60",
				"click CookMenu(Clone)/FilterCanvas/Filter", "frames 30", "click CookMenu(Clone)/FilterCanvas/Filter", "frames 120",
				"click " + UI + "bt_order", "frames 120", "click " + Orders + "Scroll/Content/1/btn_offer", "frames 60",
				"click OrderMenu(Clone)/UICanvas/RectMask/OfferMenu/Scroll/Content/1/bt_choicefood", "frames 600");
		}

		[Fact]
		public void CustomersAreCalledEarlySitAndLeaveWhenTheirOrderIsCancelled ()
		{
			// Just after the start the orders are still to come: one is called now for a diamond.
			ToMain ("device-c", 60);
			// The list left open counts the card's wait down.
			Run ("click " + UI + "bt_order", "frames 60");
			// Read while the list is open, then again 90 frames later; the second reading must be
			// lower.
			int wait = Wait ();
			Run ("frames 90");
			Assert.True (Wait () < wait, wait + " then " + Wait ());
			// Calls the customer in at once; the 1800 frames give the customer time to walk in and
			// sit.
			Run ("click " + Orders + "Scroll/Content/1/btn_comesoon", "frames 30", "click OrderMenu(Clone)/UICanvas/RectMask/UIO_Dialog/btn_immediately", "frames 1800");
			Assert.True (Served ("Food/Yobikomi"));
			// `coin` holds diamonds, as the 100 a user starts with shows elsewhere, so the
			// immediate call cost one.
			Assert.Equal (99, UserData.Get ().coin);
			// Still open, the card is redrawn once the customer sits: its order can be cancelled.
			Assert.True (player.Find (Orders + "Scroll/Content/1/btn_cancel").activeInHierarchy);
			Run ("click " + Orders + "bt_back", "frames 60");
			// A customer has walked in and sits: the kitchen side lists the seated one.
			Run ("click " + UI + "bt_chouri", "frames 200");
			// The kitchen side's first row has a seated-customer icon only once someone sits.
			Assert.NotNull (player.Find (UI + "Scroll/Content/1/spot_icon"));
			// Clicking the kitchen-side button a second time returns to the shop side before the
			// order list is opened again.
			Run ("click " + UI + "bt_chouri", "frames 200", "click " + UI + "bt_order", "frames 60");
			Run ("click " + Orders + "Scroll/Content/1/btn_cancel", "frames 60");
			Assert.True (Served ("Food/OrderCancel"));
		}

		[Fact]
		public void MaterialsAreMadeTakenOnTheFieldAndStoredAndASlotIsBought ()
		{
			ToMain ("device-m");
			// The shop side's icon of the kitchen follows it: the count done while one of the two is, a check once both are.
			Materials (() => {
				Run ("frames 10", "click " + UI + "bt_chouri", "frames 200");
				UIO.UIOScene icon = player.Find (UI + "Scroll/Content/1/kitchen_icon.uio").GetComponent<UIO.UIOScene> ();
				// While one of the two materials is done, the check spot's tag is 2 and the notice
				// number is 1; 150 frames later both are done and the tag is 1.
				Assert.Equal (new[] { 2, 1 }, new[] { icon.FindSpot ("onoff_check").m_spotTagID, icon.FindSpot ("num_notice").m_number });
				Run ("frames 150");
				Assert.Equal (1, icon.FindSpot ("onoff_check").m_spotTagID);
				Run ("click " + UI + "bt_chouri", "frames 200");
			});
			Assert.True (Served ("Food/CreateFoodMaterial") && Served ("Food/GetFoodMaterial"));
			// 5011 is the id the cancel test shows for パン; one of each material is held.
			Assert.Equal (new[] { 1, 1 }, new[] { Held (5011), Held (13007) });
			// The storage lists them; an item opens its detail.
			Run ("click Main/UICanvas/RectMask/UIO_Storage/bt_open", "frames 60", "click StorageMenu(Clone)/UICanvas/RectMask/UIO/Scroll[1]/Content/1/1/dummy_thum", "frames 10",
				"until パン 10", "click StorageMenu(Clone)/UICanvas/RectMask/BackButton", "frames 60");
			// A fourth slot for the 100 diamonds it costs; then a material made at once is refused for want of diamonds.
			Run ("tap Main/Main3D/Area[1]/Interior/キッチン/Collider", "frames 60", "click " + Kitchen + "UIO_top/makefood3/bt_buydia", "frames 30",
				"click " + Kitchen + "UIO_dialog/bt_yes", "frames 60", "click " + Kitchen + "UIO_top/bt_thumb_food1", "frames 10",
				"click " + Kitchen + "UIO_top/bt_makefood1", "frames 10", "click " + Kitchen + "UIO_dialog/btn_shortening", "until が不足しています 30");
			// The stock of kitchen 1 is now 4 slots, and the 100 diamonds are spent to 0, which is
			// why the immediate make is refused.
			Assert.True (Served ("Food/AddKitchenStock"));
			Assert.Equal (new[] { 4, 0 }, new[] { UserData.Get ().KitchenStock (1), UserData.Get ().coin });
		}

		[Fact]
		public void DishesAreCookedAndServedAndTheLevelUpShowsWhatItOpensAndPlaysItsShortStoryOnce ()
		{
			ToMain ("device-d");
			// With no materials the sandwich cannot be made.
			Run ("click " + UI + "bt_cooking", "frames 60", "click " + Cook + "UIO_top/Scroll/Content/1/bt_choicefood", "frames 60");
			// Without materials the make button for the sandwich is not created at all.
			Assert.Null (player.Find (Cook + "UIO_makefood/btn_ryouri_03"));
			// Clicking the filter twice closes the cook menu; the favourite toggle is saved
			// through `Food/fav`.
			Run ("click " + Cook + "UIO_top/Scroll/Content/1/favorite_onoff", "frames 10", "click CookMenu(Clone)/FilterCanvas/Filter", "frames 30",
				"click CookMenu(Clone)/FilterCanvas/Filter", "frames 120");
			Assert.True (Served ("Food/fav"));
			int money = UserData.Get ().money;
			Materials ();
			Sandwich ();
			Assert.True (Served ("Food/CreateFood") && Served ("Food/OrderComplete"));
			// The list left open draws its card (the first order by open time) as things stand: served or cancelled only once that order's customer sits.
			bool sits = player.Find ("Main").GetComponent<MainField> ().IsExistClient (UserData.Get ().clientOrder.orders[0].slot);
			Assert.Equal (sits, player.Find (Orders + "Scroll/Content/1/btn_offer").activeInHierarchy || player.Find (Orders + "Scroll/Content/1/btn_cancel").activeInHierarchy);
			// One serve leaves level 1 with 50 exp and adds 4 and then 8 coins to the money held
			// before.
			Assert.Equal (new[] { 1, 50, money + 4 + 8 }, new[] { UserData.Get ().playerLv, UserData.Get ().playerExp, UserData.Get ().money });
			// The second order served passes level 1's 100 exp: the level-up opens ゆでたまご (limit_lv 2).
			Run ("click " + Orders + "bt_back", "frames 120");
			Materials ();
			Sandwich ();
			// Closes the level-up dialog; the `until` checks that the newly opened dish is named
			// on it.
			Run ("click LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/box00001", "frames 60", "until ゆでたまご 10", "click LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/btn_ok");
			// Level 2 opens a short story, which plays at once, then the one it opens (Hiyori's at her level 1), each once:
			// the next start plays nothing.
			Run (new[] { "until 新しいメニューを考えよう 900" }.Concat (Pages ("絵を描いている。", "考えてくれますか？", "紅茶を飲んでいる。", "いちばん好きなんです。"))
				.Concat (new[] { "frames 60" }).ToArray ());
			Assert.True (Served ("Player/ReadStory"));
			// On a restart an already read story does not play again, so no Story object exists.
			Start ();
			Assert.Equal (2, UserData.Get ().playerLv);
			Assert.Null (player.Find ("Story(Clone)"));
		}

		[Fact]
		public void TheKitchenQueueStaysChainedAfterACancelAndAPurchaseAndRefusesPastItsStock ()
		{
			// Same value as the class's `Kitchen` constant, declared again here.
			const string Kitchen = "KitchenMenu(Clone)/UICanvas/RectMask/";
			ToMain ("device-k");
			Run ("click Main/UICanvas/RectMask/UIO_UI/bt_chouri", "frames 200", "tap Main/Main3D/Area[1]/Interior/キッチン/Collider", "frames 60");
			// パン, たまご, パン (5 s each) fill the three free slots, each ending after the one before; a fourth is refused.
			Run ("click " + Kitchen + "UIO_top/bt_thumb_food1", "frames 10", "click " + Kitchen + "UIO_top/bt_thumb_food2", "frames 10", "click " + Kitchen + "UIO_top/bt_thumb_food1", "frames 10");
			List<CookItem> queue = UserData.Get ().kitchenItem [1].cookItem;
			// Each new item ends 5 s after the one queued before it, so the end times step by 5.
			Assert.Equal (new long[] { 5, 5 }, new[] { queue [1].finish_time - queue [0].finish_time, queue [2].finish_time - queue [1].finish_time });
			// The three free slots are full; the dialog about reserve slots is closed and the
			// queue keeps three items.
			Run ("click " + Kitchen + "UIO_top/bt_thumb_food2", "until 予約枠 60", "click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_ok", "frames 10");
			Assert.Equal (3, queue.Count);

			// Cancelling the second moves the third up by the time the second had: it ends 5 s after the first.
			long first = queue [0].finish_time;
			Run ("click " + Kitchen + "UIO_top/makefood1/btn_cancel", "frames 60");
			Assert.Equal (new[] { 5011, 5011 }, queue.Select (c => c.item_id));
			// With the middle item removed, the last item now ends where the middle one did: 5 s
			// after the first.
			Assert.Equal (new[] { first, first + 5 }, queue.Select (c => c.finish_time));
			// Buying the one in the making at once moves the next up by the time it had left: it ends 5 s after the purchase.
			long before = Util.DateTimeSecond ();
			Run ("click " + Kitchen + "UIO_top/bt_makefood1", "frames 10", "click " + Kitchen + "UIO_dialog/btn_shortening", "frames 60");
			Assert.Single (queue);
			// The remaining item was moved to start at the purchase, so its end time minus 5 falls
			// between the two clock readings.
			Assert.InRange (queue [0].finish_time - 5, before, Util.DateTimeSecond ());
			// Finishing the item at once cost one of the 100 diamonds.
			Assert.Equal (99, UserData.Get ().coin);
		}

		[Fact]
		public void ExpLevelsUpByExpCsvAndStopsAtItsTopLevel ()
		{
			ToMain ("device-l");
			UserData user = UserData.Get ();
			// exp.csv: next 100 at level 1, 200 at 2, 300 at 3, and no level 4 row.
			user.AddPlayerExp (350);
			Assert.Equal (new[] { 3, 50 }, new[] { user.playerLv, user.playerExp });
			Assert.Equal (new[] { 1, 3 }, new[] { user.playerLvupInfo.beforeLv, user.playerLvupInfo.afterLv });
			// 50 plus 300 passes level 3's 300 to level 4. With no level 4 row, the level stops
			// there and the exp shows 0.
			user.AddPlayerExp (300);
			Assert.Equal (new[] { 4, 0 }, new[] { user.playerLv, user.playerExp });
			// At the top level a further gain returns 0.
			Assert.Equal (0, user.AddPlayerExp (10));
		}

		const string Shop = "InteriorShop(Clone)/UICanvas/RectMask/UIO_top/", Move = "MoveInterior(Clone)/UICanvas/RectMask/Buttons/";
		const string Buy = "click InteriorBuyConfirm(Clone)/UICanvas/RectMask/UIO_Dialog/btn_buy", Close = "click InteriorShop(Clone)/UICanvas/RectMask/MapScroll";
		const string Floor = "Main/Main3D/Area[0]/TempInterior/FloorCollider", Wall = "Main/Main3D/Area[0]/TempInterior/WallColliderLeft6";
		/// <summary>The interior shop opened at a tab (1 すべて, 2 テーブル, 3 かべかざり, 4 かべがみ, 5 ゆか).</summary>
		static string[] Tab (int tab) { return new[] { "click " + UI + "bt_layout", "frames 60", "click " + Shop + "Scroll[0]/Content/" + tab + "/bt_cate_all", "frames 10" }; }
		/// <summary>
		/// Drags an item row of the shop's item list onto a scene collider, which is where the item
		/// is put.
		/// </summary>
		static string Drop (int item, string on) { return "dragto " + Shop + "Scroll[1]/Content/" + item + "/bt_interior " + on; }
		AreaSetting Room { get { return UserData.Get ().shopSetting; } }
		/// <summary>
		/// Looks in the land objects first, then the wall objects; null when nothing with that
		/// interior id is placed.
		/// </summary>
		FieldObject Placed (int interior) { return Room.objectLand.Concat (Room.objectWall).FirstOrDefault (o => o.interior_id == interior); }

		[Fact]
		public void AnItemIsBoughtAndPlacedWhereItWasPutAndOneTheMoneyDoesNotCoverIsRefused ()
		{
			ToMain ("device-i");
			// Two seats before the purchase give two orders.
			Assert.Equal (2, UserData.Get ().ClientCount ());
			// The sofa set (3000) is more than the 1000 held; the café table (100) is put on the floor, turned and bought.
			Run (Tab (2).Concat (new[] { Drop (3, Floor), "frames 10", "click " + Move + "OkButton", "until 所持コイン不足 30",
				"click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_ok", "frames 30", Drop (2, Floor), "frames 10", "click " + Move + "RotateButton", "frames 5",
				"click " + Move + "OkButton", "frames 30", Buy, "frames 60", Close, "frames 60" }).ToArray ());
			Assert.True (Served ("Room/BuyInterior"));
			FieldObject table = Placed (4);
			// 1000 minus the 100 paid, and one turn leaves rotate at 1.
			Assert.Equal (new[] { 900, 1 }, new[] { UserData.Get ().money, table.rotate });
			// Its two chairs are two more seats, so two more orders.
			Assert.Equal (4, UserData.Get ().ClientCount ());
			Start ();
			// After a restart the table is at the same cell with the same turn, so the placement
			// was saved.
			Assert.Equal (new[] { table.pos_x, table.pos_z, 1 }, new[] { Placed (4).pos_x, Placed (4).pos_z, Placed (4).rotate });
		}

		[Fact]
		public void APlacedItemIsLiftedByALongPressMovedAndPutBackInStorage ()
		{
			ToMain ("device-j");
			FieldObject before = Placed (2);
			// A long drag starting on the placed item lifts it, moves it down the screen, turns it
			// once and confirms.
			Run ("drag 375 490 375 650 40", "frames 10", "click " + Move + "RotateButton", "frames 2", "click " + Move + "OkButton", "frames 60");
			Assert.NotEqual (new[] { before.pos_x, before.pos_z, before.rotate }, new[] { Placed (2).pos_x, Placed (2).pos_z, Placed (2).rotate });
			Start ();
			// The turn survives a restart; while the item is placed none of it is left in storage.
			Assert.Equal (1, Placed (2).rotate);
			Assert.Equal (0, UserData.Get ().haveInterior.Stock (2));
			// A long press where the item now stands lifts it again, and the release button
			// returns it to storage.
			Run ("drag 375 650 375 650 40", "frames 10", "click " + Move + "ReleaseButton", "frames 60");
			Assert.Null (Placed (2));
			Assert.Equal (1, UserData.Get ().haveInterior.Stock (2));
		}

		[Fact]
		public void AnotherFloorAndWallAreBoughtAFloorHeldIsChosenAgainAndAClockHangsOnAWall ()
		{
			ToMain ("device-w");
			// 木の床 is bought; the list shows the old フローリング as held once its tab is chosen again after another, and it is laid back.
			Run (Tab (5).Concat (new[] { Drop (1, Floor), "frames 30", Buy, "frames 60" }).ToArray ());
			Assert.Equal (8, Room.area_floor_id);
			// Choosing tab 4 and then tab 5 again lists the held floor as row 2; dropping it lays
			// it without a purchase, through `Room/UpdateRoom`.
			Run ("click " + Shop + "Scroll[0]/Content/4/bt_cate_all", "frames 10", "click " + Shop + "Scroll[0]/Content/5/bt_cate_all", "frames 10", Drop (2, Floor), "frames 60",
				Close, "frames 60");
			Assert.True (Served ("Room/BuyRoomInterior") && Served ("Room/UpdateRoom"));
			// The walls are off the start camera: a pan first.
			Run (new[] { "drag 300 700 414 616", "frames 30" }.Concat (Tab (4)).Concat (new[] { Drop (1, Wall), "frames 30", Buy, "frames 60",
				"click " + Shop + "Scroll[0]/Content/3/bt_cate_all", "frames 10", Drop (1, Wall), "frames 10", "click " + Move + "OkButton", "frames 30", Buy, "frames 60", Close }).ToArray ());
			Start ();
			// Read after a restart: the floor and wall ids, and the money left after the
			// purchases.
			Assert.Equal (new[] { 11, 7, 700 }, new[] { Room.area_floor_id, Room.area_wall_id, UserData.Get ().money });
			Assert.NotNull (Placed (6));
		}

		[Fact]
		public void TheShopGrowsAStepAndNotToAStepAboveThePlayersLevel ()
		{
			const string Extension = "InteriorShop(Clone)/UICanvas/RectMask/UIO_Extension/";
			ToMain ("device-s");
			// z+ twice: 9 costs 200 at level 1, 10 needs level 5 and stays out.
			Run ("click " + UI + "bt_layout", "frames 60", "click " + Shop + "btn_extension", "frames 10", "click " + Extension + "btn_ctl_04", "frames 5",
				"click " + Extension + "btn_ctl_04", "frames 5", "click " + Extension + "btn_ctl_ok", "frames 30", Buy, "frames 60", Close, "frames 60");
			Start ();
			// The room is now 8 by 9, and 200 was paid from 1000.
			Assert.Equal (new[] { 8, 9, 800 }, new[] { Room.size_x, Room.size_z, UserData.Get ().money });
		}

		[Fact]
		public void ARecipeWhoseKitchenIsNotPlacedOpensTheShopForItAndPlacingItMakesTheKitchenWork ()
		{
			ToMain ("device-o");
			// ホットミルク's 牛乳 is made in the オーブン (kitchen 2), which is not placed: its recipe opens the shop with it alone.
			Run ("click " + UI + "bt_cooking", "frames 60", "click " + Cook + "UIO_top/Scroll/Content/2/bt_choicefood", "frames 60",
				"click " + Cook + "UIO_makefood/bt_recipe_1", "frames 200", Drop (1, "Main/Main3D/Area[1]/TempInterior/WallColliderLeft5"), "frames 10",
				"click " + Move + "OkButton", "frames 30", Buy, "frames 200", "tap Main/Main3D/Area[1]/Interior/オーブン/Collider", "frames 60",
				"click " + Kitchen + "UIO_top/bt_thumb_food1", "frames 10", "click " + Kitchen + "Back", "frames 120");
			// Kitchen 2's queue holds exactly one item, and `Single` also fails if it holds none
			// or more.
			Assert.Equal (5012, UserData.Get ().kitchenItem [2].cookItem.Single ().item_id);
			Assert.True (Served ("Food/CreateFoodMaterial"));
		}

		[Fact]
		public void PlacementIsRefusedOnATakenCellOrOffTheFloorAndATurnTurnsTheFigure ()
		{
			ToMain ("device-p");
			// The 8 x 8 shop holds the table set (2 x 1) at 4, 4.
			Assert.False (Room.IsEnableLandSet (4, 4, 0, 0));
			Assert.False (Room.IsEnableLandSet (5, 4, 0, 0));
			Assert.True (Room.IsEnableLandSet (6, 4, 0, 0));
			Assert.False (Room.IsEnableLandSet (7, 6, 1, 0));
			// Turned, the café table's 3 x 1 figure runs along z.
			Room.SetInterior (4, 0, 5, 1);
			Room.UpdateAreaObject ();
			// Cells (0, 5), (0, 6) and (0, 7) are taken by the turned figure, while (1, 5) beside
			// it stays free.
			Assert.Equal (new[] { false, false, false, true }, new[] { Room.IsEnableLandSet (0, 5, 0, 0), Room.IsEnableLandSet (0, 6, 0, 0),
				Room.IsEnableLandSet (0, 7, 0, 0), Room.IsEnableLandSet (1, 5, 0, 0) });
		}

		const string Deck = "CardDeckMenu(Clone)/UICanvas/RectMask/", Gacha = "Gacha(Clone)/UICanvas/RectMask/", Ok = "click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_ok";
		const string Stage = "tap Main/Main3D/Area[0]/Interior/ステージ/Collider", Dance = "DanceMenu(Clone)/UICanvas/RectMask/";
		/// <summary>
		/// Opens the menu and its card deck entry, the start of every deck flow below.
		/// </summary>
		static readonly string[] DeckMenu = { "click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/bt_card", "frames 60" };
		UserData.CardDeck NowDeck { get { return UserData.Get ().NowDeck (); } }
		int Copies (int card) { return UserData.Get ().haveCard [card].count; }

		[Fact]
		public void ADeckIsRenamedChangedAndSavedASecondIsChosenAndAnUnsavedChangeIsDropped ()
		{
			ToMain ("device-deck");
			// Renames the deck by typing into its name box, replaces the card in slot 2 with list
			// row 2, and saves with the decision button.
			Run (DeckMenu.Concat (new[] { "click " + Deck + "Main/ctl_btn_edit", "frames 10", "type " + Deck + "Main/win00000 ゆかたデッキ", "frames 10",
				"click " + Deck + "Main/Mask/pattern_card2", "frames 30", "click " + Deck + "Card/Scroll/Content/2/pattern_card", "frames 30",
				"click " + Deck + "Main/btn_decision", "frames 120" }).ToArray ());
			Assert.True (Served ("Card/UpdateDeck"));
			// Changed and left without saving: the saved deck stays. Back from the card list, the name can be edited again.
			Run (DeckMenu.Concat (new[] { "click " + Deck + "Main/Mask/pattern_card2", "frames 30", "click " + Deck + "Card/Scroll/Content/1/pattern_card", "frames 30",
				"click " + Deck + "Main/ctl_btn_edit", "frames 10", "click " + Deck + "Main/btn_return", "frames 120" }).ToArray ());
			// The saved centre card, 4, is still the one in the deck.
			Assert.Equal (4, NowDeck.center);
			// Dragging one slot onto another and saving is sent as `Card/UpdateDeckSlot`.
			Run (DeckMenu.Concat (new[] { "dragto " + Deck + "Main/Mask/pattern_card3 " + Deck + "Main/Mask/pattern_card1", "frames 30", "click " + Deck + "Main/btn_decision", "frames 120" }).ToArray ());
			Assert.True (Served ("Card/UpdateDeckSlot"));
			Start ();
			// After the restart the second deck is selected, and the first still has the name and
			// centre saved earlier.
			Assert.Equal (1, UserData.Get ().selectCardDeckIdx);
			Assert.Equal (new object[] { "ゆかたデッキ", 4 }, new object[] { UserData.Get ().cardDecks [0].name, UserData.Get ().cardDecks [0].center });
		}

		[Fact]
		public void ACopyOfACardHeldTwiceIsSoldAndTheLastCopyIsNot ()
		{
			const string Detail = "CardDetail(Clone)/";
			ToMain ("device-sell");
			int money = UserData.Get ().money;
			Run (DeckMenu.Concat (new[] { "click " + Deck + "Main/btn_unit", "frames 30", "click " + Deck + "Card/Scroll/Content/2/pattern_card", "frames 60",
				"click " + Detail + "UICanvas/RectMask/UIO_Detail/ctl_sale", "frames 30", "click " + Detail + "ZoomCanvas/RectMask/UIO_Dialog/btn_ctl_yes", "frames 60" }).ToArray ());
			// Selling one of two copies of card 4 pays 300 and leaves one copy.
			Assert.Equal (new[] { money + 300, 1 }, new[] { UserData.Get ().money, Copies (4) });
			// The last copy cannot be sold; the refusal dialog is closed and the copy count stays
			// 1.
			Run ("click " + Detail + "ZoomCanvas/RectMask/UIO_Dialog/ctl_btn_close", "frames 30", "click " + Detail + "UICanvas/RectMask/UIO_Detail/ctl_sale",
				"until 売却することができません 30", Ok, "frames 30");
			Assert.Equal (1, Copies (4));
		}

		[Fact]
		public void ACardGrowsANodeItsCostCoversAndNotOneItDoesNot ()
		{
			const string Grow = "CardGrow(Clone)/UICanvas/RectMask/Main/Scroll/Content/";
			ToMain ("device-grow");
			int money = UserData.Get ().money;
			// Node 2 asks 150 diamonds of the 100 held; node 1 asks 10 and gives 300 coins.
			Run ("click " + UI + "btn_runway", "frames 60", "click CardGrowDeck(Clone)/UICanvas/RectMask/Main/Mask/pattern_card2", "frames 60",
				"click " + Grow + "2/btn_road", "until ダイヤが不足しています 30", Ok, "frames 30", "click " + Grow + "1/btn_road", "frames 30",
				"click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_yes", "until 300コイン獲得しました 200", "click " + Made, "frames 60");
			Assert.True (Served ("Card/CardGrow"));
			// 100 diamonds minus node 1's 10 leaves 90, and the reward adds 300 to the money.
			Assert.Equal (new[] { 90, money + 300 }, new[] { UserData.Get ().coin, UserData.Get ().money });
			Assert.Contains (1, UserData.Get ().haveCard [1].grow_ids);
		}

		[Fact]
		public void TheGachaDrawsWithBothGoodsAndAsksForDiamondsItCannotPay ()
		{
			const string Top = "Gacha(Clone)/UICanvas/RectMask/UIO_Top/", Confirm = "Gacha(Clone)/ConfirmCanvas/RectMask/UIO_Confirm/";
			// One draw: pick the goods, confirm, then one touch per card drawn to reveal it, then
			// close the result.
			string[] Draw (int goods, int cards) {
				return new[] { "click " + Top + "Mask/btn_gacha_0" + goods, "frames 30", "click " + Confirm + "btn_ok", "frames 390" }
					.Concat (Enumerable.Range (0, cards).SelectMany (i => new[] { "click " + Gacha + "Gacha/TouchScreen", "frames 180" }))
					.Concat (new[] { "click Gacha(Clone)/DialogCanvas/RectMask/UIO_Result/bt_ok", "frames 30" }).ToArray ();
			}
			ToMain ("device-gacha");
			// Copies summed over all cards held, so duplicates of a card count too.
			int held = UserData.Get ().haveCard.Values.Sum (c => c.count);
			// 100 diamonds: the 3-card goods (60), then the 1-card goods (20); the 3-card goods again asks to buy diamonds.
			Run (new[] { "click " + UI + "btn_gacha", "frames 120" }.Concat (Draw (2, 3)).Concat (Draw (1, 1)).ToArray ());
			// 100 minus 60 minus 20 leaves 20 diamonds, and 3 plus 1 cards were added.
			Assert.Equal (new[] { 20, held + 4 }, new[] { UserData.Get ().coin, UserData.Get ().haveCard.Values.Sum (c => c.count) });
			// The number of pieces is one more than the number of `Gacha/ready` calls; comparing
			// it afterwards shows no new call was made.
			int ready = server.Log.ToString ().Split ("API Gacha/ready").Length;
			// With 20 diamonds the 3-card goods asks for 60 diamonds instead of drawing; the
			// dialog is closed and the history opened.
			Run ("click " + Top + "Mask/btn_gacha_02", "frames 30", "until ダイヤを60個 10", "click " + Confirm + "bt_leftclose", "frames 30",
				"click " + Top + "btn_history", "frames 60");
			Assert.Equal (ready, server.Log.ToString ().Split ("API Gacha/ready").Length);
			Assert.NotNull (player.Find ("Gacha(Clone)/DialogCanvas/RectMask/UIO_History/btn_history_2"));
		}

		/// <summary>Three orders served (the second one's level-up closed), which fills the dance gauge; the skill dance started.</summary>
		void StartDance ()
		{
			// Each pass makes the materials, cooks and serves a sandwich, so three passes serve
			// three orders.
			for (int i = 1; i <= 3; i++) {
				Materials ();
				Sandwich ();
				// The second one passes level 1: the level-up, then the short story level 2 opens and the one that follows it.
				if (i == 2) Run (new[] { "click LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/box00001", "frames 60", "click LevelupEffect(Clone)/UICanvas/RectMask/UIO_dia/btn_ok",
					"until 絵を描いている。 900", Window }.Concat (Pages ("考えてくれますか？", "紅茶を飲んでいる。", "いちばん好きなんです。")).Concat (new[] { "frames 60" }).ToArray ());
				Run ("click " + Orders + "bt_back", "frames 120");
			}
			// The filled gauge lets a tap on the stage open the dance menu, where the start button
			// begins the dance.
			Run ("frames 300", Stage, "frames 60", "click " + Dance + "UIO_SelectDeck/btn_start", "frames 320");
			Assert.True (Served ("Dance/start"));
		}

		[Fact]
		public void ARunningDanceIsCancelledAndTheGaugeStartsAgain ()
		{
			ToMain ("device-cancel");
			StartDance ();
			// Tapping the stage during the dance offers the stop button; afterwards the dance is
			// no longer playing.
			Run ("frames 100", Stage, "frames 60", "click " + Dance + "UIO_Dialog/btn_chuusi", "frames 60");
			Assert.True (Served ("Dance/cancel"));
			Assert.False (UserData.Get ().IsSkillDancePlay ());
			// A new tap shows the gauge dialog again rather than the running-dance dialog.
			Run (Stage, "frames 60");
			Assert.NotNull (player.Find (Dance + "UIO_Dialog/dance_gauge_dialog.uio"));
		}

		[Fact]
		public void TheDanceEndsDropsItsJewelsAndTheyAreCollectedByTouch ()
		{
			ToMain ("device-dance");
			StartDance ();
			// dance.csv: 600 s; then a tap on the stage drops its three jewels.
			Run ("frames 18000", Stage, "frames 60");
			// Three taps two frames apart, each on the first jewel clone still there, then frames
			// for the collection to finish.
			Run (Enumerable.Repeat (new[] { "tap Main/Main3D/DropJewel/jewel_1(Clone)", "frames 2" }, 3).SelectMany (x => x).Concat (new[] { "frames 400" }).ToArray ());
			Assert.True (Served ("Dance/collect"));
			// Counts jewels of sizes 1, 2 and 3 together; three were collected.
			Assert.Equal (3, Enumerable.Range (1, 3).Sum (size => UserData.Get ().haveJewel.JewelNum (size)));
		}

		[Fact]
		public void AGrowIsPaidInJewelsOrDiamondsAndGivesItsFirstReward ()
		{
			ToMain ("device-rule");
			UserData user = UserData.Get ();
			HaveCard card = user.haveCard [1];
			int money = user.money;
			// card_grow_1: node 1 costs 2 small jewels or 10 diamonds and gives 300 coins; node 2 costs 1 medium jewel or 150 diamonds.
			Assert.False (card.Grow (1, true));
			user.haveJewel.AddJewel (1, 2);
			// The two small jewels pay for node 1: none are left, diamonds stay at 100, and 300 is
			// added to the money.
			Assert.True (card.Grow (1, true));
			Assert.Equal (new[] { 0, 100, money + 300 }, new[] { user.haveJewel.JewelNum (1), user.coin, user.money });
			// Node 2 paid in diamonds needs 150 of the 100 held, so it fails and nothing is taken.
			Assert.False (card.Grow (2, false));
			Assert.Equal (100, user.coin);
		}

		[Fact]
		public void ACharacterStandsInOneMainSlotAndOneSupportSlotOnly ()
		{
			ToMain ("device-slots");
			UserData.CardDeck deck = new UserData.CardDeck ();
			deck.SetCenter (1);
			// Card 2 on the left beside card 1 in the centre; the next line puts card 4 on the
			// left.
			deck.SetLeft (2);
			// Card 4 is Hiyori's as card 1 is: set on the left it swaps with her centre card.
			deck.SetLeft (4);
			Assert.Equal (new[] { 2, 4 }, new[] { deck.center, deck.left });
			// Into an empty slot no swap takes her from the centre, which would leave it empty.
			UserData.CardDeck empty = new UserData.CardDeck ();
			empty.SetCenter (1);
			empty.SetLeft (4);
			// Card 4 is not set, the left stays 0 and card 1 keeps the centre.
			Assert.Equal (new[] { 1, 0 }, new[] { empty.center, empty.left });
			deck.SetSupport1 (5);
			deck.SetSupport2 (5);
			// Setting card 5 in the second support slot takes it out of the first.
			Assert.Equal (new[] { 0, 5 }, new[] { deck.support1, deck.support2 });
		}

		const string Window = "click Story(Clone)/UICanvas/RectMask/UIO_Window", Stories = "StoryMenu(Clone)/UICanvas/RectMask/UIO_Story/Scroll/Content/";
		static readonly string[] StoryMenu = { "click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/bt_story", "frames 60" };
		/// <summary>Story pages read one after another: each shown to its end, then a tap.</summary>
		static string[] Pages (params string[] pages) { return pages.SelectMany (p => new[] { "until " + p + " 300", "frames 10", Window }).ToArray (); }

		[Fact]
		public void AMainStoryIsReadToItsEndOrSkippedAndALockedOneIsNotOpened ()
		{
			ToMain ("device-story");
			// Hiyori's second story waits for her affection level 2.
			Run (StoryMenu.Concat (new[] { "click " + Stories + "1/btn_story", "frames 30", "click " + Stories + "2/btn_story", "until ストーリー未解放 30", Ok, "frames 30",
				"click " + Stories + "1/btn_story", "frames 60" }).Concat (Pages ("ひよりがやってきた。", "働かせてください！", "毎日がはじまった。"))
				.Concat (new[] { "frames 240", "click Story(Clone)/UICanvas/RectMask/story_end", "until ダイヤを5個獲得しました 120", "frames 60", "click " + Made, "frames 60" }).ToArray ());
			Assert.True (Served ("Player/ReadStory"));
			// Akane's story: a page, the log holds it, then skipped to its end.
			Run (new[] { "click StoryMenu(Clone)/UICanvas/RectMask/UIO_Story/btn_return", "frames 30", "click " + Stories + "2/btn_story", "frames 30",
				"click " + Stories + "1/btn_story", "frames 60" }.Concat (Pages ("あかねが店に入ってきた。")).Concat (new[] { "frames 30", "click Story(Clone)/UICanvas/RectMask/UIO_Menu/bt_openmenu",
				"frames 10", "click Story(Clone)/UICanvas/RectMask/UIO_Menu/bt_log", "frames 30" }).ToArray ());
			Assert.NotNull (player.Find ("Story(Clone)/UICanvas/RectMask/UIO_Log/Scroll/Content/1"));
			// Skip jumps to the story's end, which still gives its 5-diamond reward.
			Run ("click Story(Clone)/UICanvas/RectMask/UIO_Log/btn_back", "frames 10", "click Story(Clone)/UICanvas/RectMask/UIO_Menu/bt_skip", "until ダイヤを5個獲得しました 300",
				"frames 60", "click " + Made, "frames 60");
			Start ();
			// After a restart stories 1 and 3 are read; story 2, the locked one, is not.
			Assert.True (UserData.Get ().IsReadStory (1) && UserData.Get ().IsReadStory (3));
			Assert.False (UserData.Get ().IsReadStory (2));
		}

		[Fact]
		public void ACardsStoryOpensFromItsDetailOnceItsGrowNodeIsOpen ()
		{
			const string Detail = "CardDetail(Clone)/UICanvas/RectMask/UIO_Detail/";
			ToMain ("device-cardstory");
			// The story button first reports no card story open. Grow node 3 of the card is then
			// confirmed, and the story button opens the card's story list.
			Run (DeckMenu.Concat (new[] { "click " + Deck + "Main/btn_unit", "frames 30", "click " + Deck + "Card/Scroll/Content/1/pattern_card", "frames 60",
				"click " + Detail + "btn_story", "until 解放されているカードストーリーはありません 30", Ok, "frames 30", "click " + Detail + "btn_ability", "frames 60",
				"click CardGrow(Clone)/UICanvas/RectMask/Main/Scroll/Content/3/btn_road", "frames 30", "click SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/btn_yes",
				"frames 200", "click " + Made, "frames 60", "click CardGrow(Clone)/UICanvas/RectMask/Main/btn_return", "frames 60", "click " + Detail + "btn_story", "frames 60",
				"click " + Stories + "1/btn_story", "frames 60" }).ToArray ());
			Run (Pages ("大事そうに抱えている。", "レシピ帳なんです。").Concat (new[] { "frames 120" }).ToArray ());
			// The card story is saved as read through `Player/ReadStory`.
			Assert.True (Served ("Player/ReadStory"));
			Assert.True (UserData.Get ().IsReadCardStory (1));
		}

		[Fact]
		public void ACharactersPageShowsHerProfileAndListsOpensHerShortStoryAndGoesBackToTheMenu ()
		{
			const string Chara = "CharaDetail(Clone)/UICanvas/RectMask/", Back = "click CharaDetail(Clone)/BgUICanvas/RectMask/UIO_BgUI/btn_return";
			ToMain ("device-chara");
			// The `until` waits for the profile text to show before her short story list is
			// opened.
			Run ("click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/bt_chara", "frames 120", "click " + Chara + "UIO_Select/btn_hyuuga",
				"until 4/12 60", "click " + Chara + "UIO_Prof/btn_shortstory", "frames 30");
			// Her short stories: the one at her level 1 opens and is read; the one at level 3 shows locked and opens nothing.
			Assert.Equal (2, Rows (Chara + "UIO_Story/Scroll/Content"));
			Run ("click " + Chara + "UIO_Story/Scroll/Content/2/btn_story", "frames 60");
			Assert.Null (player.Find ("Story(Clone)"));
			// Row 1 plays its two pages and is then read, saved as short story 2.
			Run (new[] { "click " + Chara + "UIO_Story/Scroll/Content/1/btn_story" }.Concat (Pages ("紅茶を飲んでいる。", "いちばん好きなんです。")).Concat (new[] { "frames 120" }).ToArray ());
			Assert.True (Served ("Player/ReadStory") && UserData.Get ().IsReadShortStory (2));
			// Goes through the still, voice and card pages of the character screen and back out
			// each time; at the end the character screen is gone and the main menu button is there
			// again.
			Run (Back, "frames 30", "click " + Chara + "UIO_Prof/btn_still", "frames 30",
				"click " + Chara + "UIO_Still/btn_return", "frames 30", "click " + Chara + "UIO_Prof/btn_voice", "frames 30", Back, "frames 30",
				"click " + Chara + "UIO_Prof/btn_card", "frames 30", "click " + Chara + "UIO_Card/Scroll/Content/2/pattern_card", "until ゆかたのひより 60",
				"click CardDetail(Clone)/UICanvas/RectMask/UIO_Detail/btn_return", "frames 60", "click " + Chara + "UIO_Card/btn_return", "frames 30", Back, "frames 30",
				"click " + Chara + "UIO_Select/btn_return", "frames 60");
			Assert.Null (player.Find ("CharaDetail(Clone)"));
			Assert.NotNull (player.Find (UI + "bt_menu"));
		}

		[Fact]
		public void TheVrRoomsDoorAsksAndLeavesAndTheArRoomOpensAndLeaves ()
		{
			const string Maker = "RoomVR(Clone)/Main/Sub3D/Maker/";
			ToMain ("device-vr");
			// The door marker straight ahead decides (its animation's event); "いいえ" stays, "は　い" leaves.
			Run ("click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/btn_vr", "frames 150", "send " + Maker + "Marker(Clone) OnAnimationEvent 2",
				"until ＶＲ体験を終了します 120", "send " + Maker + "VRChoice(Clone)/VRButton(Clone)[1]/idle OnSelectAnimation", "frames 120");
			Assert.NotNull (player.Find ("RoomVR(Clone)"));
			// Button [0] leaves the VR room and the main scene's objects are there again.
			Run ("send " + Maker + "Marker(Clone) OnAnimationEvent 2", "frames 120", "send " + Maker + "VRChoice(Clone)/VRButton(Clone)[0]/idle OnSelectAnimation", "frames 120");
			Assert.Null (player.Find ("RoomVR(Clone)"));
			Assert.NotNull (player.Find ("Main/Main3D/Area[0]/Interior/テーブルセット"));
			// A touch anywhere on the AR overlay leaves the AR room.
			Run ("send Main OnRoomAROpen", "frames 150", "click RoomVR(Clone)/Main/Overlay2D/AllTouch", "frames 120");
			Assert.Null (player.Find ("RoomVR(Clone)"));
		}

		[Fact]
		public void AShortStoryOpensAtItsPlayerLevelAndNotOnceRead ()
		{
			ToMain ("device-short");
			UserData user = UserData.Get ();
			// No short story is open before any exp.
			Assert.Equal (0, user.ActiveShortStoryID ());
			// short_story.csv: story 1 at player level 2; story 2, at Hiyori's level 1, once its parent 1 is read.
			user.AddPlayerExp (100);
			Assert.Equal (1, user.ActiveShortStoryID ());
			user.ReadShortStory (1);
			// After story 1 is read, the level check opens story 2. Once story 2 is read nothing
			// is open and the ID returns to 0.
			user.CheckShortStoryPlayerLv ();
			Assert.Equal (2, user.ActiveShortStoryID ());
			user.ReadShortStory (2);
			Assert.Equal (0, user.ActiveShortStoryID ());
		}

		[Fact]
		public void AScriptLineTakesItsMacrosCommandAndBlankParametersAndTimesAreHundredths ()
		{
			// The macro is made through its non-public constructor and its properties set by
			// reflection: a BG command with parameters "bg001", "1", "100" and nine blanks.
			ScriptMacro fade = (ScriptMacro)Activator.CreateInstance (typeof (ScriptMacro), true);
			typeof (ScriptMacro).GetProperty ("command").SetValue (fade, (int)StoryScript.Command.BG);
			typeof (ScriptMacro).GetProperty ("param").SetValue (fade, new[] { "bg001", "1", "100", "", "", "", "", "", "", "", "", "" });
			// Row 1 has attr 0 and row 3 has attr 21; row 2 names the macro and fills only param3
			// with 50.
			byte[] csv = System.Text.Encoding.UTF8.GetBytes ("id,attr,param1,param2,param3,param4,param5,param6,param7,param8,param9,param10,param11,param12\n"
				+ "1,0,こんにちは,,,,,,,,,,,\n2,fade,,,50,,,,,,,,,\n3,21,9,,,,,,,,,,,\n");
			List<StoryScript> lines = StoryScript.Create (csv, new Dictionary<string, ScriptMacro> { ["fade"] = fade });
			Assert.Equal (new[] { (int)StoryScript.Command.TEXT, (int)StoryScript.Command.BG, (int)StoryScript.Command.GOTO }, lines.Select (l => l.command));
			// Row 2 takes the macro's command and its blank params from the macro, so param 0 is
			// "bg001". Its own 50 replaces the macro's 100, and 50 hundredths reads as 0.5 s.
			Assert.Equal (new object[] { "bg001", 0.5f, 9 }, new object[] { lines [1].getStr (0), lines [1].getSec (2), lines [2].getInt (0) });
		}

		[Fact]
		public void AFigureWhoseLoadHasNotEndedTakesATalkAndAFace ()
		{
			// Has no assertions: it passes when neither call throws on a figure whose load has not
			// finished.
			CharaPlayer figure = new UnityEngine.GameObject ().AddComponent<CharaPlayer> ();
			figure.SetTalk (true);
			figure.SetFace (2);
		}

		const string GiftBox = "Gift(Clone)/UICanvas/";
		static readonly string[] OpenGiftBox = { "click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/btn_present", "frames 60" };

		[Fact]
		public void TheLoginBonusShowsOnceADayAndItsPrizeWaitsInTheGiftBox ()
		{
			// ToMain closes the first day's bonus (day 1: 300 coins); a second start that day shows none.
			ToMain ("device-bonus");
			// A second start on the same day shows no bonus object.
			Start ();
			Assert.Null (player.Find ("LoginBonus(Clone)"));
			// The server reads this day offset; 1 moves it one day on, so the next start shows day
			// 2's bonus.
			Environment.SetEnvironmentVariable ("VELTERO_SERVER_DAY_CHANGE", "1");
			Start ();
			Run ("click LoginBonus(Clone)/UICanvas/RectMask/TouchLayer", "frames 30");
			// The gift box lists the bonus prizes, and row 2 can be received.
			Run (OpenGiftBox.Concat (new[] { "until ログインボーナス 30" }).ToArray ());
			Assert.NotNull (player.Find (GiftBox + "UIOTopLayer/Scroll/Content/2/btn_receive"));
		}

		[Fact]
		public void GiftsAreReceivedOneAndAllListedInTheHistoryAndAnExpiredOneIsRefused ()
		{
			ToMain ("device-gift");
			Environment.SetEnvironmentVariable ("VELTERO_SERVER_DAY_CHANGE", "1");
			Start ();
			Run ("click LoginBonus(Clone)/UICanvas/RectMask/TouchLayer", "frames 30");
			// Read after the day-2 bonus closes, so the gifts are measured from here.
			int money = UserData.Get ().money, dia = UserData.Get ().coin;
			// Day 1's 300 coins, then day 2's 5 diamonds with all.
			Run (OpenGiftBox.Concat (new[] { "click " + GiftBox + "UIOTopLayer/Scroll/Content/1/btn_receive", "frames 60", "click " + GiftBox + "UIODialogLayer/btn_ok", "frames 30",
				"click " + GiftBox + "UIOTopLayer/btn_recei_all", "frames 60", "click " + GiftBox + "UIODialogLayer/btn_ok", "frames 30",
				"click " + GiftBox + "UIOTopLayer/btn_recei_his", "frames 60" }).ToArray ());
			// Receiving row 1 gives 300 coins and receiving all gives 5 diamonds; the history then
			// has at least two rows.
			Assert.Equal (new[] { money + 300, dia + 5 }, new[] { UserData.Get ().money, UserData.Get ().coin });
			Assert.NotNull (player.Find (GiftBox + "UIOTraceLayer/Scroll/Content/2"));
			// Day 3's prize taken 40 days on, past its 30 days: refused.
			Run ("click " + GiftBox + "UIOTraceLayer/btn_presentbox", "frames 30", "click " + GiftBox + "UIOTopLayer/bt_leftclose", "frames 30");
			// Offset 2 is day 3, and its bonus is put in the gift box.
			Environment.SetEnvironmentVariable ("VELTERO_SERVER_DAY_CHANGE", "2");
			Start ();
			Run (new[] { "click LoginBonus(Clone)/UICanvas/RectMask/TouchLayer", "frames 30" }.Concat (OpenGiftBox).ToArray ());
			// With the box already open, the offset jumps to 42, 40 days after day 3, so receiving
			// the prize is refused.
			Environment.SetEnvironmentVariable ("VELTERO_SERVER_DAY_CHANGE", "42");
			Run ("click " + GiftBox + "UIOTopLayer/Scroll/Content/1/btn_receive", "until 受け取れなかったプレゼントがあります 60");
		}

		[Fact]
		public void AMissionIsClearedByItsTaskItsRewardWaitsAndItStaysCleared ()
		{
			const string Missions = "MissionMenu(Clone)/UICanvas/RectMask/UIO_Top/";
			ToMain ("device-mission");
			// Each mission tab shows its mission text before the menu is closed.
			Run ("click " + UI + "bt_menu", "frames 30", "click Main/UICanvas/RectMask/UIO_menu/bt_mission", "frames 60", "until 注文に5回応えよう 10",
				"click " + Missions + "tub_02", "frames 10", "until ガチャを1回引こう 10", "click " + Missions + "tub_03", "frames 10", "until はじめてのガチャ 10",
				"click " + Missions + "bt_leftclose", "frames 60");
			// A gacha draw clears the daily and the beginner's mission: their effects play once the gacha closes.
			Run ("click " + UI + "btn_gacha", "frames 120", "click Gacha(Clone)/UICanvas/RectMask/UIO_Top/Mask/btn_gacha_01", "frames 30",
				"click Gacha(Clone)/ConfirmCanvas/RectMask/UIO_Confirm/btn_ok", "frames 390", "click " + Gacha + "Gacha/TouchScreen", "frames 180",
				"click Gacha(Clone)/DialogCanvas/RectMask/UIO_Result/bt_ok", "frames 30", "click Gacha(Clone)/UICanvas/RectMask/UIO_Top/btn_return", "frames 120",
				"until を達成しました 120", "frames 60", "click " + Made, "frames 120", "until を達成しました 120", "frames 60", "click " + Made, "frames 60");
			// At the next start the rewards wait in the gift box, and the beginner's tab lists the mission the cleared one opens.
			Start ();
			// After the restart the gift box holds the gacha mission's reward, and the beginner's
			// tab lists the next mission.
			Run (OpenGiftBox.Concat (new[] { "until ガチャを1回引こう 30", "click " + GiftBox + "UIOTopLayer/bt_leftclose", "frames 30", "click " + UI + "bt_menu", "frames 30",
				"click Main/UICanvas/RectMask/UIO_menu/bt_mission", "frames 60", "click " + Missions + "tub_03", "frames 10", "until 注文に3回応えよう 10" }).ToArray ());
		}

		const string MyPage = "Mypage(Clone)/UICanvas/RectMask/UIO_Profile/", Names = MyPage + "Mask/New Game Object[0]/";
		static readonly string[] Menu = { "click " + UI + "bt_menu", "frames 30" };

		[Fact]
		public void MyPageKeepsTheNamesAndProfileRefusesAnEmptyNameIssuesTheCodeCopiesAndShares ()
		{
			const string Dialog = "Mypage(Clone)/DialogCanvas/RectMask/";
			ToMain ("device-mypage");
			// A one-pixel PNG is put in the run directory's VR capture cache before My Page opens.
			Directory.CreateDirectory (Path.Combine (dir, "cache", "VRCapture"));
			File.WriteAllBytes (Path.Combine (dir, "cache", "VRCapture", "2025_01_01_12_00_00.png"), new UnityEngine.Texture2D (1, 1).EncodeToPNG ());
			// The first name is typed, then a second edit types nothing, which is refused, so the
			// first name stays. The heroine name and the profile are then set and the code issued.
			Run (Menu.Concat (new[] { "click Main/UICanvas/RectMask/UIO_menu/btn_mypage", "frames 60",
				"click " + Names + "btn_editing_1", "type " + Names + "box00003 はるか", "frames 30", "click " + Names + "btn_editing_1", "type " + Names + "box00003", "frames 30",
				"click " + Names + "btn_editing_2", "type " + Names + "box00005 さくら", "frames 30", "click " + Names + "btn_editing_3", "type " + Names + "box00009 カフェ好きです", "frames 30",
				"click " + MyPage + "btn_code", "frames 60" }).ToArray ());
			Assert.True (Served ("Player/setName") && Served ("Player/setSname") && Served ("Player/Profile") && Served ("Player/getTakeoverCode"));
			// Some text in the code dialog contains the issued code.
			Assert.Contains (player.Find (Dialog + "UIO_Dialog").GetComponentsInChildren<UnityEngine.UI.Text> (), t => t.text.Contains (UserData.Get ().issue_code));
			// The copy shows its done dialog; the share button shows up in the engine log as a
			// `SocialConnector.Share` line.
			Run ("click " + Dialog + "UIO_Dialog/btn_ctl_cancel", "frames 30", "click " + Names + "btn_copy", "until コピー完了 30", Ok, "frames 30", "click " + Names + "btn_tweet", "frames 30");
			Assert.Contains (UnityEngine.Engine.Log, l => l.StartsWith ("SocialConnector.Share"));
			Start ();
			// The names and profile are read back after a restart.
			Assert.Equal (new[] { "はるか", "さくら", "カフェ好きです" }, new[] { UserData.Get ().user_name, UserData.Get ().heroine_name, UserData.Get ().profile });
		}

		[Fact]
		public void TheClosetBuysAndPutsOnAnItemKeepsAFavouriteAndShowsWhatMoneyLacks ()
		{
			const string Closet = "Closet(Clone)/UICanvas/RectMask/", Items = Closet + "UIO_Window/Scroll[1]/Content/", Avatar = Closet + "AvatarTouchLayer";
			ToMain ("device-closet");
			int money = UserData.Get ().money;
			// Tops: ボーダーシャツ (affordable) and ドレス (3000, more than held).
			Run (Menu.Concat (new[] { "click Main/UICanvas/RectMask/UIO_menu/bt_avatar", "frames 60", "click " + Closet + "UIO_Window/Scroll[0]/Content/2/bt_cate_all", "frames 30",
				"click " + Items + "1/favorite_onoff", "frames 10", "dragto " + Items + "3/bt_choicecloth " + Avatar, "frames 30", "click " + Closet + "UIO_Top/btn_ok", "frames 30",
				"click " + Closet + "UIO_Dialog/btn_ok", "frames 30", "dragto " + Items + "2/bt_choicecloth " + Avatar, "frames 30", "click " + Closet + "UIO_Top/btn_ok", "frames 30",
				"click " + Closet + "UIO_Dialog/btn_buy", "frames 120", "click " + Closet + "UIO_Top/bt_back", "frames 60" }).ToArray ());
			Assert.True (Served ("Player/UpdateAvatar") && Served ("Player/favAvatar"));
			Start ();
			// After a restart the top worn is item 10, and money is lower than before the
			// purchase.
			Assert.Equal (10, UserData.Get ().equipPlayerAvatar [MAvatar.Type.TOP]);
			Assert.True (UserData.Get ().money < money);
		}

		[Fact]
		public void OptionsSaveTheVolumesAndTheNoticeSwitchAndOpenTheHelpAndNoticePages ()
		{
			const string Option = "OptionMenu(Clone)/UICanvas/RectMask/UIO_Option/", Close = "click NoticeDialog(Clone)/UICanvas/RectMask/UIO_Dialog/bt_leftclose";
			ToMain ("device-option");
			// Volume 1 is lowered twice and volume 3 once, and the notice switch is toggled. The
			// help page and then the notice page are opened, each from its own menu.
			Run (Menu.Concat (new[] { "click Main/UICanvas/RectMask/UIO_menu/bt_option", "frames 60", "click " + Option + "btn_minus_1", "click " + Option + "btn_minus_1",
				"click " + Option + "btn_minus_3", "click " + Option + "onoff_check_1", "click " + Option + "btn_help", "frames 30", Close, "frames 30",
				"click " + Option + "bt_leftclose", "frames 60" }).Concat (Menu).Concat (new[] { "click Main/UICanvas/RectMask/UIO_menu/btn_notice", "frames 30", Close, "frames 30" }).ToArray ());
			Assert.True (Served ("Player/setNotify"));
			// The pages opened show up in the engine log by their URLs.
			Assert.Contains (UnityEngine.Engine.Log, l => l.Contains ("help.html"));
			Assert.Contains (UnityEngine.Engine.Log, l => l.Contains ("app/info_top.php"));
			Start ();
			UserData.Config config = UserData.Get ().config;
			// From 10, two steps give bgm 8. One of se and voice is 9, so their sum minus 10 is 9
			// whichever slot 3 is.
			Assert.Equal (new[] { 8, 9 }, new[] { config.bgm_volume_scale, config.se_volume_scale + config.voice_volume_scale - 10 });
			Assert.False (config.notice_event);
		}

		[Fact]
		public void TheConfigSavedIsTheConfigLoaded ()
		{
			ToMain ("device-config");
			UserData.Config config = UserData.Get ().config;
			config.bgm_volume_scale = 3;
			config.se_volume_scale = 4;
			config.voice_volume_scale = 5;
			// Saves 3, 4 and 5, overwrites them all with 10 in memory, then loads; the saved
			// values must come back.
			LocalSave.SaveConfig ();
			config.bgm_volume_scale = config.se_volume_scale = config.voice_volume_scale = 10;
			LocalSave.LoadConfig ();
			Assert.Equal (new[] { 3, 4, 5 }, new[] { config.bgm_volume_scale, config.se_volume_scale, config.voice_volume_scale });
		}

		[Fact]
		public void ALoginBonusMissingADayOrPastItsFifthIsNotShown ()
		{
			ToMain ("device-days");
			// Made without running its constructor; only the two private data fields that `Check`
			// uses are set.
			LoginBonus bonus = (LoginBonus)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject (typeof (LoginBonus));
			foreach (var f in new[] { ("userData_", (object)UserData.Get ()), ("masterData_", MasterData.Get ()) })
				typeof (LoginBonus).GetField (f.Item1, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue (bonus, f.Item2);
			// Clears the user's bonus, gives bonus 1 at the given day, and returns the private
			// `Check` result.
			bool Shown (int day) {
				UserData.Get ().RemoveLoginBonus ();
				UserData.Get ().AddLoginBonus (1, day);
				return (bool)typeof (LoginBonus).GetMethod ("Check", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke (bonus, null);
			}
			// Day 3 is shown and day 6 is not, being past the fifth day.
			Assert.Equal (new[] { true, false }, new[] { Shown (3), Shown (6) });
			// Without its fourth day's prize the whole bonus is dropped.
			var days = MasterData.Get ().mLoginBonusPrize.Items (1);
			var fourth = days [4];
			days.Remove (4);
			try {
				Assert.False (Shown (3));
			} finally {
				days [4] = fourth;
			}
		}
	
		const string Friends = "FriendMenu(Clone)/UICanvas/RectMask/", FriendDialog = "FriendMenu(Clone)/DialogCanvas/RectMask/UIO_Dialog/";
		const string Messages = "MessageRoom(Clone)/UICanvas/RectMask/UIO_Message/", Dialog = "SimpleDialog(Clone)/UICanvas/RectMask/UIO_Dialog/";
		/// <summary>
		/// Picks a friend menu tab and gives the list 120 frames to fill from the server.
		/// </summary>
		static string[] FriendTab (int tab) { return new[] { "click " + Friends + "UIO_Top/Scroll[0]/Content/" + tab + "/bt_cate_all", "frames 120" }; }
		/// <summary>The tab's Nth user tapped and the dialog's button.</summary>
		static string[] OnUser (int row, string button) { return new[] { "click " + Friends + "UIO_Top/Scroll[1]/Content/" + row + "/bt_friend", "frames 60", "click " + FriendDialog + button, "frames 60" }; }
		/// <summary>
		/// Types a user code into the search box and searches; `Apply` then sends the request.
		/// </summary>
		static string[] Search (string code) { return new[] { "type " + Friends + "UIO_Search/win00000 " + code, "click " + Friends + "UIO_Search/btn_search", "frames 60" }; }
		static readonly string[] Apply = { "click " + Friends + "UIO_Search/btn_application", "frames 60" }, FriendOk = { "click " + FriendDialog + "btn_ok", "frames 30" };
		(int, int) Tile (string path) { UnityEngine.Vector3 p = player.Find (path).transform.position; return ((int)p.x, (int)p.z); }
		/// <summary>
		/// Only active children count, so rows hidden for reuse are left out.
		/// </summary>
		int Rows (string scroll) { return player.Find (scroll).transform.Cast<UnityEngine.Transform> ().Count (t => t.gameObject.activeSelf); }
		/// <summary>
		/// Sends a request with the given user's session and extra fields, and returns the result
		/// code as a string ("0" when served).
		/// </summary>
		string Api (JSON2Object user, string ope, string fields) { return Api ("{\"ope\":\"" + ope + "\",\"sess\":\"" + user.getString ("sess") + "\"," + fields + "}").getInt ("result").ToString (); }

		[Fact]
		public void FriendsAreFoundByCodeAskedAgreedRejectedCancelledAndRemovedAndASecondRequestIsRefused ()
		{
			// B, C and D are registered first so their codes exist before A's game starts.
			JSON2Object b = Register ("device-friend-b", "はるか"), c = Register ("device-friend-c"), d = Register ("device-friend-d");
			ToMain ("device-friend-a");
			// C's request to A is sent straight to the server, so A has an incoming request to
			// reject.
			Assert.Equal ("0", Api (c, "Friend/FriendOrder", "\"friend_id\":" + UserData.Get ().user_id));
			// A asks B, asks again, asks D; cancels the request to D and rejects C's.
			Run (new[] { "click " + UI + "bt_friend", "frames 120" }.Concat (FriendTab (5)).Concat (Search (b.getString ("user_code"))).Concat (Apply).Concat (FriendOk)
				.Concat (Search (b.getString ("user_code"))).Concat (Apply).Concat (new[] { "until 既にフレンド申請を送っています。 10" }).Concat (FriendOk)
				.Concat (Search (d.getString ("user_code"))).Concat (Apply).Concat (FriendOk).Concat (FriendTab (3)).Concat (OnUser (2, "bt_release"))
				.Concat (new[] { "until フレンド申請をキャンセルしました。 10" }).Concat (FriendOk).Concat (FriendTab (2)).Concat (OnUser (1, "bt_cancel"))
				.Concat (new[] { "until フレンド申請を断りました。 10" }).Concat (FriendOk).Concat (FriendTab (3)).ToArray ());
			// Tab 3 still lists one user, the request to B.
			Assert.Equal (1, Rows (Friends + "UIO_Top/Scroll[1]/Content"));
			// On B's device A's request is listed; agreed, each lists the other; then B removes A.
			OnDevice ("device-friend-b");
			// On B's device A's request is agreed, and tab 1 lists one friend.
			Run (new[] { "click " + UI + "bt_friend", "frames 120" }.Concat (FriendTab (2)).Concat (OnUser (1, "bt_approval")).Concat (new[] { "until みおさんと 10" })
				.Concat (FriendOk).Concat (FriendTab (1)).ToArray ());
			Assert.Equal (1, Rows (Friends + "UIO_Top/Scroll[1]/Content"));
			// Logs A in by device id over the API, and A's friend list contains B's name.
			Assert.Contains ("はるか", Api ("{\"ope\":\"Friend/GetFriend\",\"sess\":\"" + Api ("{\"ope\":\"Login/login\",\"sess\":\"\",\"udid\":\"device-friend-a\"}").getString ("sess") + "\"}").ToString ());
			// B removes A, and B's friend tab lists no one.
			Run (OnUser (1, "bt_release").Concat (new[] { "until フレンドを解除しました。 10" }).Concat (FriendOk).Concat (FriendTab (1)).ToArray ());
			Assert.Equal (0, Rows (Friends + "UIO_Top/Scroll[1]/Content"));
			Assert.True (Served ("Friend/FriendOrderCancel") && Served ("Friend/FriendReject") && Served ("Friend/FriendRemove"));
		}

		[Fact]
		public void ACursorAddedInMainSnapsToTheFloorCellClampedInsideTheShop ()
		{
			ToMain ("device-cursor");
			// Adds the cursor component to the effect object by type name; its position is read
			// after each touch.
			Run ("add Main/Main3D/UIEffect VelteRo.Cursor");
			UnityEngine.Transform cursor = player.Find ("Main/Main3D/UIEffect").transform;
			Run ("touch 375 500");  // on the floor at (4.39, 4.39) of the 8×8 shop: the centre of its cell
			Assert.Equal (new UnityEngine.Vector3 (4.5f, 0, 4.5f), cursor.position);
			Run ("touch 0 0");      // (8.71, 6.33): x past its 8 cells
			// Each coordinate goes to its cell's centre, the floor plus 0.5, held within the room:
			// 8.71 clamps to 7.5, and 6.33 gives 6.5.
			Assert.Equal (new UnityEngine.Vector3 (7.5f, 0, 6.5f), cursor.position);
			Run ("touch 0 1334");   // (0.37, -2.01): z before its first cell
			// A z before the first cell clamps to 0.5.
			Assert.Equal (new UnityEngine.Vector3 (0.5f, 0, 0.5f), cursor.position);
		}

		[Fact]
		public void TheTabAMenuOpensAtIsChosenAgainOnceAnotherWasInTheFriendsAndTheInteriorShop ()
		{
			JSON2Object c = Register ("device-tabs-c");
			ToMain ("device-tabs");
			// C's request to the new user gives the requests-to-me tab one row.
			Api (c, "Friend/FriendOrder", "\"friend_id\":" + UserData.Get ().user_id);
			// Each menu opens at the tab last chosen: the requests to me (one) and the wall items (the clock alone).
			Run (new[] { "click " + UI + "bt_friend", "frames 120" }.Concat (FriendTab (2)).Concat (new[] { "click " + Friends + "Back", "frames 60", "click " + UI + "bt_friend",
				"frames 120" }).Concat (FriendTab (3)).Concat (FriendTab (2)).ToArray ());
			Assert.Equal (1, Rows (Friends + "UIO_Top/Scroll[1]/Content"));
			// The shop is closed on tab 3 and reopened with tab 2, then tab 3 is chosen again and
			// lists the clock alone.
			Run (new[] { "click " + Friends + "Back", "frames 60" }.Concat (Tab (3)).Concat (new[] { Close, "frames 60" }).Concat (Tab (2))
				.Concat (new[] { "click " + Shop + "Scroll[0]/Content/3/bt_cate_all", "frames 10" }).ToArray ());
			Assert.Equal (1, Rows (Shop + "Scroll[1]/Content"));
		}

		[Fact]
		public void AFriendsRoomIsVisitedAMessageLeftThereIsListedInTheOwnersRoomAndAnEmptyOneIsNotSent ()
		{
			JSON2Object b = Register ("device-room-b", "はるか");
			ToMain ("device-room-a");
			// B's request is sent over the API and agreed in A's friends menu, then B's room is
			// visited.
			Api (b, "Friend/FriendOrder", "\"friend_id\":" + UserData.Get ().user_id);
			// The first send is tried with the message box empty. A touch then walks the visitor,
			// the message is typed, and it is sent.
			Run (new[] { "click " + UI + "bt_friend", "frames 120" }.Concat (FriendTab (2)).Concat (OnUser (1, "bt_approval")).Concat (FriendOk)
				.Concat (FriendTab (1)).Concat (OnUser (1, "bt_visit")).Concat (new[] { "frames 300", "click " + Messages + "btn_trans", "frames 30", "touch 300 800", "frames 200",
				"click " + Messages + "area_message", "frames 10", "type " + Messages + "area_message[0] また来ますね", "click " + Messages + "btn_trans", "frames 90" }).ToArray ());
			// One piece more than the number of sends, so exactly one `Message/send` was made, the
			// one with text.
			Assert.Equal (1, server.Log.ToString ().Split ("API Message/send").Length - 1);
			// A balloon in the visited room shows B's name.
			Assert.Contains (player.Find ("MessageRoom(Clone)/UICanvas/RectMask/BalloonRect").GetComponentsInChildren<UnityEngine.UI.Text> (), t => t.text == "はるか");
			// The touch walked the visitor (the room's first avatar) to the floor tile under it, where the message is left.
			Assert.Equal ((2, 2), Tile ("MessageRoom(Clone)/Main3D/MessageAvatar[0]"));
			OnDevice ("device-room-b");
			// On B's device the message room lists the one message left.
			Run ("click " + UI + "btn_message", "frames 300", "until また来ますね 10");
			Assert.Equal (1, Rows (Messages + "Scroll/Content"));
			// The owner's room shows the visitor (after the owner) at the message's tile.
			Assert.Equal ((2, 2), Tile ("MessageRoom(Clone)/Main3D/MessageAvatar[1]"));
		}

		[Fact]
		public void CoinsAreBoughtWithDiamondsAndAPackTheyDoNotCoverShowsTheLack ()
		{
			const string Trade = "TradeDialog(Clone)/UICanvas/RectMask/UIO_List/Scroll/Content/";
			ToMain ("device-trade");
			int money = UserData.Get ().money, dia = UserData.Get ().coin;
			// Pack 1 buys 1000 coins for diamonds; pack 2 is refused with the diamond-shortage
			// message.
			Run ("click " + UI + "bt_plus_01", "frames 60", "click " + Trade + "1/btn_buy", "frames 60", "click " + Dialog + "btn_yes", "until 1000コイン購入しました。 90",
				"click " + Dialog + "btn_ok", "frames 60", "click " + Trade + "2/btn_buy", "frames 60", "click " + Dialog + "btn_yes", "until ダイヤが不足しています 60");
			Start ();
			// After the restart money has 1000 more and diamonds 10 fewer.
			Assert.Equal (new[] { money + 1000, dia - 10 }, new[] { UserData.Get ().money, UserData.Get ().coin });
		}

		[Fact]
		public void ADiamondPackTheStoreDoesNotPayForAddsNothingAndAPaidOneIsCreditedUpToItsLimit ()
		{
			const string Packs = "PaymentDialog(Clone)/UICanvas/RectMask/UIO_List/Scroll/Content";
			ToMain ("device-payment");
			int dia = UserData.Get ().coin;
			// The list comes from the server, the 50-dia pack last with its bonus and its limit of one.
			Run ("click " + UI + "bt_plus_02", "frames 90", "until まで1回限り 10", "click " + Packs + "/4/btn_buy", "frames 60", "click " + Dialog + "btn_yes",
				"until 購入処理に失敗しました。 120", "click " + Dialog + "btn_ok", "frames 30");
			Assert.Equal (dia, UserData.Get ().coin);
			// The store's paying switch is static, so `finally` turns it off again even if the run
			// fails.
			UnityEngine.Purchasing.FakeStore.SetPaying (true);
			try {
				Run ("click " + Packs + "/4/btn_buy", "frames 60", "click " + Dialog + "btn_yes", "frames 300");
			} finally {
				UnityEngine.Purchasing.FakeStore.SetPaying (false);
			}
			Start ();
			// The paid pack adds its 50 diamonds, read after a restart.
			Assert.Equal (dia + 50, UserData.Get ().coin);
			Run ("click " + UI + "bt_plus_02", "frames 90");
			// The pack with a limit of one is no longer listed once bought.
			Assert.Equal (3, Rows (Packs));
		}

		[Fact]
		public void TheDebugMenuSetsMoneyDiaExpAndAnItemKeptAtTheNextStartAndTheCharaCheckShowsAModel ()
		{
			const string Debug = "DebugMenu(Clone)/UICanvas/RectMask/", Row = Debug + "TopMenu/Window/Scroll/Content/TopMenuScrollOne(Clone)";
			const string Chara = "DebugCharaCheck(Clone)/UICanvas/RectMask/";
			ToMain ("device-debug");
			int money = UserData.Get ().money, dia = UserData.Get ().coin, copies = UserData.Get ().haveCard [1].count;
			// From the debug menu: money +1000, diamonds +10, exp +10, one item taken, then the
			// character check loads a model and steps its motion.
			Run ("send Main onDebugMenuOpen", "frames 30", "click " + Row + "[0]/Button1", "frames 10", "click " + Debug + "MoneyEdit/Window/Plus1000Button", "frames 10",
				"click " + Debug + "MoneyEdit/BackButton", "frames 60", "click " + Row + "[0]/Button2", "frames 10", "click " + Debug + "MoneyEdit/Window/Plus10Button", "frames 10",
				"click " + Debug + "MoneyEdit/BackButton", "frames 60", "click " + Row + "[1]/Button1", "frames 10", "click " + Debug + "ExpEdit/Window/Plus10Button", "frames 10",
				"click " + Debug + "ExpEdit/BackButton", "frames 60", "click " + Row + "[4]/Button1", "frames 10", "send DebugMenu(Clone) OnItemGet", "frames 60",
				"click " + Debug + "ItemGet/BackButton", "frames 30", "click " + Row + "[5]/Button4", "frames 60", "click " + Chara + "MainScreen/MenuButton", "frames 10",
				"click " + Chara + "MainMenu/Window/Scroll/Content/MainMenuButton(Clone)[0]", "frames 30", "click " + Chara + "CharaModelMenu/HideMenu/LoadButton", "frames 60",
				"click " + Chara + "CharaModelMenu/Motion/PlusButton", "frames 10");
			// The loaded model has an animator under the main object.
			Assert.NotNull (player.Find ("DebugCharaCheck(Clone)/3DLayer/MainObject").GetComponentInChildren<UnityEngine.Animator> ());
			Start ();
			// After the restart the debug changes are kept, and card 1 has one more copy.
			Assert.Equal (new[] { money + 1000, dia + 10, 10, copies + 1 }, new[] { UserData.Get ().money, UserData.Get ().coin, UserData.Get ().playerExp, UserData.Get ().haveCard [1].count });
		}
}
}
