/*
 * Runs the first-play tutorial as one coroutine that resumes from the saved
 * `userData_.tutorialStep`. `Drive` first takes back money, experience and a level-up for stages
 * still ahead. It then checks the step against each stage in a fixed order and runs the matching
 * step coroutine. Every step coroutine ends by saving a new step, so the next equality check in
 * `Drive` matches and a single run carries on to the end. Steps open sub scenes, record them in
 * `subScenes_` so `Release` can free them, and point at tap targets through the single arrow
 * overlay held in `uio_arrow_`. Each save goes through the server unless the tutorial debug flag
 * is on, and the step only advances when the server returns a zero result.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace VelteRo
{
	public class Tutorial : SubScene
	{
		/// <summary>
		/// Singletons cached in `Awake`. They stay null when `Awake` returns early to boot the
		/// root.
		/// </summary>
		Root root_;
		UserData userData_;
		MasterData masterData_;
		Sound sound_;
		Main main_;
		MainField mainField_;

		/// <summary>
		/// Canvas scaler and the arrow's parent rect. Both are fixed in `Awake` and passed to every
		/// arrow load in `CreateArrawUIO`.
		/// </summary>
		CanvasScaler uiCanvasScaler_;
		RectTransform uioArrowRect_;
		/// <summary>
		/// The one arrow overlay on screen. `CreateArrawUIO` replaces it and `ReleaseTapTarget`
		/// clears it.
		/// </summary>
		UIOHelper uio_arrow_;
		GameObject uioPrefab_;

		/// <summary>
		/// Sub scenes that are open right now. Each step adds a scene before waiting on it and
		/// removes it after freeing it, so `Release` only frees what is still open if the tutorial
		/// is torn down part way through.
		/// </summary>
		List<SubScene> subScenes_ = new List<SubScene>();

		/// <summary>
		/// Base names of the overlay files in the arrow archive. `CreateArrawUIO` appends ".uio" to
		/// form the lookup key, for example "order" becomes "order.uio".
		/// </summary>
		readonly string UIO_ARROW_TOP = "versatile";
		readonly string UIO_ARROW_ORDER = "order";
		readonly string UIO_ARROW_COOK = "makefood_interior";
		readonly string UIO_ARROW_KITCHEN = "cooking";
		readonly string UIO_ARROW_GACHA = "gacha";
		readonly string UIO_ARROW_DANCE_MENU = "dance_start";

		/// <summary>
		/// Callback types that carry a chosen value out of the gacha and dance menus into a local
		/// variable of the waiting step coroutine.
		/// </summary>
		public delegate void GachaResultCard(int card_id);
		public delegate void SelectDance(int select_dance_id);

		void Awake()
		{
			// If the root has not booted yet, start the boot and return before any field is set.
			if(!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}

			root_ = Root.Get();
			userData_ = UserData.Get();
			masterData_ = MasterData.Get();
			sound_ = Sound.Get();
			main_ = Main.Get();
			mainField_ = MainField.Get();

			Transform tCamera = transform.Find("Camera");
			float largestDepth = Util.LargestCameraDepth();
			Rect viewPort = Util.ScreenViewPort();

			Camera uiCamera = tCamera.Find("UICamera").GetComponent<Camera>();
			// The UI camera's depth is raised by the largest camera depth found, so its order sits
			// above the cameras already in the scene. Its viewport is set to the screen viewport
			// rectangle.
			uiCamera.depth += largestDepth;
			uiCamera.rect = viewPort;

			Transform tCanvas2D = transform.Find("UICanvas");
			uiCanvasScaler_ = tCanvas2D.GetComponent<CanvasScaler>();

			Transform tRectMask = tCanvas2D.Find("RectMask");
			// The arrow overlay is parented under the canvas's `RectMask` child.
			uioArrowRect_ = tRectMask.Find("UIO_Arrow").GetComponent<RectTransform>();
		}

		public override void Release()
		{
			// Frees the open sub scenes first, then the arrow overlay, then the arrow archive
			// data.
			SubScene.ReleaseSubScene(subScenes_);
			ReleaseTapTarget();
			UIOZipDataHolder.ReleaseArrow();
		}

		public override IEnumerator Drive()
		{
			// The overlay prefab is fetched and the arrow archive created before any step can call
			// `CreateArrawUIO`.
			uioPrefab_ = UIOHelper.UIOPrefab();
			UIOZipDataHolder.CreateArrow();

			// Each block below subtracts the money and experience of a stage the player has not
			// yet passed. Later stages are tested with a larger bound, so an earlier saved step
			// triggers more blocks.
			if(userData_.tutorialStep <= TutorialStep.COOK) {
				userData_.SubMoney(TutorialStep.ORDER_FOOD_CREATE_MONEY_1);
				userData_.AddPlayerExp(-TutorialStep.ORDER_FOOD_CREATE_EXP_1);
			}
			if(userData_.tutorialStep <= TutorialStep.ORDER) {
				userData_.SubMoney(TutorialStep.ORDER_FOOD_COMPLETE_MONEY_1);
			}
			if(userData_.tutorialStep <= TutorialStep.CHARA_ORDER) {
				userData_.SubMoney(TutorialStep.ORDER_FOOD_CREATE_MONEY_2);
				userData_.AddPlayerExp(-TutorialStep.ORDER_FOOD_CREATE_EXP_2);
				userData_.SubMoney(TutorialStep.ORDER_FOOD_COMPLETE_MONEY_2);
			}
			// The level-up of this capture target happens inside CHARA_ORDER, so its level and
			// experience are reset while that stage or an earlier one is still ahead.
			if(userData_.tutorialStep <= TutorialStep.CHARA_ORDER) {
				// Indexed by `ORDER_CLIENT_CHARA_ID_2`.
				userData_.captureTarget[TutorialStep.ORDER_CLIENT_CHARA_ID_2].DebugSetLv(1);
				userData_.captureTarget[TutorialStep.ORDER_CLIENT_CHARA_ID_2].DebugSetExp(0);
			}

			// 開始画面はロードなし
			if(TutorialStep.PROLOGUE_1 == userData_.tutorialStep) {
				// The prologue runs before `LoadInit`, and `TutotiralStep_100` ends by starting a
				// short loading screen.
				sound_.StopBgm();
				yield return TutotiralStep_100();
			}

			// The field loads here for every resume point, after the prologue if it ran.
			yield return mainField_.LoadInit();

			// Menu buttons stay disabled for the whole tutorial and are turned back on only at the
			// end of `Drive`.
			mainField_.AllMenuButtonActive(false);

			// First-order chain. Each stage check reads the step that the previous stage just
			// saved.
			if(userData_.tutorialStep <= TutorialStep.ORDER) {
				// 似顔絵注文チュートリアル（はじめてのおつかい）
				if(TutorialStep.CEHCK_ORDER == userData_.tutorialStep) {
					// 似顔絵さんがいる位置に移動
					yield return TutotiralStep_200();
				} else {
					// When resuming past `CEHCK_ORDER`, the client that `TutotiralStep_200` would
					// have placed is placed here instead.
					yield return mainField_.Tutorial_clientSet(TutorialStep.ORDER_ID_1, TutorialStep.ORDER_CLIENT_ID_1);
				}

				if(TutorialStep.KITCHEN_1 == userData_.tutorialStep) {
					// 厨房来訪の案内
					yield return TutotiralStep_300();
				}
				// Materials and food are granted whether or not the stage before them ran. A
				// resume at a later stage therefore still has the items earlier stages would have
				// produced.
				userData_.GetFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1, 1);
				if(TutorialStep.KITCHEN_2 == userData_.tutorialStep) {
					// 厨房調理の案内
					yield return TutotiralStep_400();
				}
				userData_.GetFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2, 1);
				if(TutorialStep.COOK == userData_.tutorialStep) {
					// 調理画面へ遷移
					yield return TutotiralStep_500();
				}

				// After cooking, both materials are dropped and replaced by one unit of the
				// finished food. That food and the client are removed once the order stage is
				// past.
				mainField_.ReleaseGetRewardEffect();

				userData_.DropFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1);
				userData_.DropFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2);
				userData_.GetFood(TutorialStep.ORDER_FOOD_ID_1, 1);
				if(TutorialStep.ORDER == userData_.tutorialStep) {
					yield return TutotiralStep_600();
				}
				mainField_.ReleaseClientAvatar();
				userData_.DropFood(TutorialStep.ORDER_FOOD_ID_1);
			}
			// Reached after `TutotiralStep_600` saves `PROLOGUE_2`, or directly when resuming
			// there.
			if(TutorialStep.PROLOGUE_2 == userData_.tutorialStep) {
				// 注文画面へ遷移
				yield return TutotiralStep_700();
			}
			// 似顔絵注文
			if(TutorialStep.CHARA_ORDER == userData_.tutorialStep) {
				yield return TutotiralStep_800();
			}

			// ガチャチュートリアル
			if(TutorialStep.GACHA == userData_.tutorialStep) {
				yield return TutotiralStep_900();
			}
			// デッキ編成画面案内
			if(TutorialStep.DECK == userData_.tutorialStep) {
				yield return TutotiralStep_1000();
			}
			// 踊り案内
			if(TutorialStep.DANCE == userData_.tutorialStep) {
				yield return TutotiralStep_1100();
			}
			// チュートリアル踊り結果
			if(TutorialStep.DANCE_STARTED == userData_.tutorialStep) {
				yield return TutotiralStep_1200();
			}

			// Level-up info is cleared only after every stage that can run has run.
			userData_.ClearPlayerLvupInfo();
			userData_.ClearCharaLvupInfo();

			mainField_.AllMenuButtonActive(true);
		}

		IEnumerator TutotiralStep_100()
		{
			// Saves the next step before the loading screen starts. If the save fails the step
			// stays at `PROLOGUE_1`, and the later checks in `Drive` do not match it.
			yield return TutorialStory(TutorialStep.PROLOGUE_1);

			yield return TutorialStepSave(TutorialStep.CEHCK_ORDER);

			root_.LoadingStart(Loading.LoadingType.SHORT);
		}

		IEnumerator TutotiralStep_200()
		{
			// The camera targets one unit past the shop entrance. On the shop side it moves there
			// with argument 10. Otherwise the shop view is set up around that point and the
			// area-change move is updated.
			int enter_x = mainField_.shopObject.enterX;
			int enter_z = mainField_.shopObject.enterZ;
			if(mainField_.isShopSide) {
				mainField_.SetCameraTargetMove(enter_x + 1, enter_z + 1, 10);
			} else {
				yield return mainField_.OnCameraMoveInitShop(enter_x + 1, enter_z + 1, 1);

				mainField_.UpdateAreaChangeMove();
			}
			yield return new WaitForSeconds(0.2f);

			// Third argument false here. `TutotiralStep_800` passes false at first, then
			// re-creates the client with true.
			yield return mainField_.Tutorial_clientSet(TutorialStep.ORDER_ID_1, TutorialStep.ORDER_CLIENT_ID_1, false);
			yield return new WaitForSeconds(2f);

			yield return TutorialStory(TutorialStep.CEHCK_ORDER);

			// 似顔絵を押す
			CreateArrawUIO(UIO_ARROW_TOP, 1);
			yield return mainField_.Tutorial_step_200_0_0();
			ReleaseTapTarget();
			mainField_.SetActiveTopUI(false);

			// The order menu is created after the top UI is hidden, and the top UI is shown again
			// only after the menu is freed.
			GameObject obj = SubScene.Create(SubScene.Name.OrderMenu);
			OrderMenu script = obj.GetComponent<OrderMenu>();
			subScenes_.Add(script);
			yield return script.Tutorial_step_200_1_0();

			yield return TutorialStory(TutorialStep.CEHCK_ORDER, 1);

			// 注文ボタンを押す
			CreateArrawUIO(UIO_ARROW_ORDER, 1);
			yield return script.Tutorial_step_200_1_1();
			ReleaseTapTarget();

			// A sub scene is freed and dropped from `subScenes_` before the next one is created,
			// so `Release` never frees it twice.
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			mainField_.SetActiveTopUI(true);
			// The 2D layer is hidden while the cook menu is open and restored after it is freed.
			mainField_.SetActive2D(false);

			obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script2 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script2);
			yield return script2.Tutorial_step_200_2_0();

			yield return TutorialStory(TutorialStep.CEHCK_ORDER, 2);

			// 調理器具から調理画面へすすむ
			CreateArrawUIO(UIO_ARROW_COOK, 1);
			yield return script2.Tutorial_step_200_2_1();
			ReleaseTapTarget();

			SubScene.ReleaseSubScene(script2);
			subScenes_.Remove(script2);

			mainField_.SetActive2D(true);

			// Step 200 leaves the tutorial at `KITCHEN_1`.
			yield return TutorialStepSave(TutorialStep.KITCHEN_1);
		}

		IEnumerator TutotiralStep_300()
		{
			// 厨房で作成を押す
			int kitchen_id = masterData_.mFoodMaterial.Get(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_1).kitchen_ids[0];
			FieldObject fieldObj = userData_.kitchenSetting.SearchKitchen(kitchen_id);
			Vector3 pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();
			yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1, pos.z + 1, 1);
			mainField_.SetStatusWindowActive(false);

			GameObject obj = SubScene.Create(SubScene.Name.KitchenMenu);
			KitchenMenu script = obj.GetComponent<KitchenMenu>();
			subScenes_.Add(script);
			yield return script.Tutorial_step_300_0_0();

			yield return TutorialStory(TutorialStep.KITCHEN_1);

			// 作成ボタンを押す
			CreateArrawUIO(UIO_ARROW_KITCHEN, 4);
			yield return script.Tutorial_step_300_0_1();
			ReleaseTapTarget();

			// 調理が終わるまで待つ
			while(!mainField_.IsCookEndKitchenStaff()) yield return null;

			yield return TutorialStory(TutorialStep.KITCHEN_1, 1);

			// The kitchen menu is freed only after the follow-up story, so it stays on screen
			// while that story plays.
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			mainField_.SetStatusWindowActive(true);

			// 素材受け取りを押す
			CreateArrawUIO(UIO_ARROW_TOP, 3);
			yield return mainField_.Tutorial_step_300_1_0();
			ReleaseTapTarget();

			yield return TutorialStepSave(TutorialStep.KITCHEN_2);
		}

		IEnumerator TutotiralStep_400()
		{
			yield return TutorialStory(TutorialStep.KITCHEN_2);

			// 調理ボタンを押す
			CreateArrawUIO(UIO_ARROW_TOP, 2);
			yield return mainField_.Tutorial_step_400_0_0();
			ReleaseTapTarget();

			mainField_.SetActive2D(false);

			// 調理メニューを開く
			GameObject obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script2 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script2);
			// The arrow is created inside a callback handed to the cook menu's coroutine, so the
			// menu's own coroutine decides when it appears.
			yield return script2.Tutorial_step_400_1_0(() => {
				// 調理器具を押すように変更
				CreateArrawUIO(UIO_ARROW_COOK, 2);
			});
			ReleaseTapTarget();

			SubScene.ReleaseSubScene(script2);
			subScenes_.Remove(script2);

			mainField_.SetActive2D(true);

			// 厨房で作成を押す
			int kitchen_id = masterData_.mFoodMaterial.Get(TutorialStep.ORDER_FOOD_MATERIAL_ID_1_2).kitchen_ids[0];
			FieldObject fieldObj = userData_.kitchenSetting.SearchKitchen(kitchen_id);
			Vector3 pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();
			// The camera branch here is the reverse of `TutotiralStep_200`. On the shop side the
			// kitchen view is set up; otherwise the camera target moves with argument 5.
			if(mainField_.isShopSide) {
				yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1, pos.z + 1, 1);
			} else {
				mainField_.SetCameraTargetMove(pos.x + 1, pos.z + 1, 5);
			}
			mainField_.SetStatusWindowActive(false);

			obj = SubScene.Create(SubScene.Name.KitchenMenu);
			KitchenMenu script = obj.GetComponent<KitchenMenu>();
			subScenes_.Add(script);
			// 作成ボタンを押すように変更
			yield return script.Tutorial_step_400_2_0(() => {
				CreateArrawUIO(UIO_ARROW_KITCHEN, 4);
			});
			ReleaseTapTarget();

			// 調理が終わるまで待つ
			while(!mainField_.IsCookEndKitchenStaff()) yield return null;

			yield return TutorialStory(TutorialStep.KITCHEN_2, 1);

			// Spot tags 5 and 6 on the kitchen overlay mark the two taps after cooking. Each hook
			// that follows the arrow wait runs with no arrow shown.
			CreateArrawUIO(UIO_ARROW_KITCHEN, 5);
			yield return script.Tutorial_step_400_2_2();
			ReleaseTapTarget();

			yield return script.Tutorial_step_400_2_3();

			CreateArrawUIO(UIO_ARROW_KITCHEN, 6);
			yield return script.Tutorial_step_400_2_4();
			ReleaseTapTarget();

			yield return script.Tutorial_step_400_2_5();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			mainField_.SetStatusWindowActive(true);

			// Step 400 leaves the tutorial at `COOK`.
			yield return TutorialStepSave(TutorialStep.COOK);
		}

		IEnumerator TutotiralStep_500()
		{
			yield return TutorialStory(TutorialStep.COOK);

			// 調理ボタンを押す
			CreateArrawUIO(UIO_ARROW_TOP, 2);
			yield return mainField_.Tutorial_step_500_0_0();
			ReleaseTapTarget();

			mainField_.SetActive2D(false);

			GameObject obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script2 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script2);
			// Spot tag 3 of the cook overlay is used at this stage, while steps 200 and 400 use
			// tags 1 and 2.
			yield return script2.Tutorial_step_500_1_0(() => {
				// 調理器具を押すように変更
				CreateArrawUIO(UIO_ARROW_COOK, 3);
			});
			ReleaseTapTarget();

			yield return TutorialStory(TutorialStep.COOK, 1);

			yield return script2.Tutorial_step_500_1_1();

			SubScene.ReleaseSubScene(script2);
			subScenes_.Remove(script2);

			mainField_.SetActive2D(true);

			// Saving `ORDER` lets the `ORDER` check in `Drive` run `TutotiralStep_600` next.
			yield return TutorialStepSave(TutorialStep.ORDER);
		}

		IEnumerator TutotiralStep_600()
		{
			yield return TutorialStory(TutorialStep.ORDER);

			// 注文メニュー光らせる
			CreateArrawUIO(UIO_ARROW_TOP, 1);
			yield return mainField_.Tutorial_step_600_0_0();
			ReleaseTapTarget();
			mainField_.SetActiveTopUI(false);

			GameObject obj = SubScene.Create(SubScene.Name.OrderMenu);
			OrderMenu script2 = obj.GetComponent<OrderMenu>();
			subScenes_.Add(script2);
			yield return script2.Tutorial_step_600_1_0();

			yield return TutorialStory(TutorialStep.ORDER, 1);

			// 注文ボタンを押す
			CreateArrawUIO(UIO_ARROW_ORDER, 2);
			yield return script2.Tutorial_step_600_1_1();
			ReleaseTapTarget();

			yield return script2.Tutorial_step_600_2_0();

			yield return TutorialStory(TutorialStep.ORDER, 2);

			// 売るボタンを押す
			CreateArrawUIO(UIO_ARROW_ORDER, 5);
			// Here the arrow is removed from a callback rather than after the wait. The menu
			// decides when the sell arrow goes away, and the story that follows waits until it is
			// done.
			yield return script2.Tutorial_step_600_2_1(() => {
				ReleaseTapTarget();
			});

			yield return TutorialStory(TutorialStep.ORDER, 3);

			SubScene.ReleaseSubScene(script2);
			subScenes_.Remove(script2);

			mainField_.SetActiveTopUI(true);

			// Saving `PROLOGUE_2` ends the first-order chain in `Drive`.
			yield return TutorialStepSave(TutorialStep.PROLOGUE_2);
		}

		IEnumerator TutotiralStep_700()
		{
			// ゲーム本編開始とシナリオに移行
			yield return TutorialStory(TutorialStep.PROLOGUE_2);

			// Advances to `CHARA_ORDER`, which `Drive` checks next.
			yield return TutorialStepSave(TutorialStep.CHARA_ORDER);
		}

		IEnumerator TutotiralStep_800()
		{
			// The same camera move as `TutotiralStep_200`, this time for the second order.
			int enter_x = mainField_.shopObject.enterX;
			int enter_z = mainField_.shopObject.enterZ;
			if(mainField_.isShopSide) {
				mainField_.SetCameraTargetMove(enter_x + 1, enter_z + 1, 10);
			} else {
				yield return mainField_.OnCameraMoveInitShop(enter_x + 1, enter_z + 1, 1);

				mainField_.UpdateAreaChangeMove();
			}
			yield return new WaitForSeconds(0.2f);

			yield return mainField_.Tutorial_clientSet(TutorialStep.ORDER_ID_2, TutorialStep.ORDER_CLIENT_ID_2, false);

			yield return TutorialStory(TutorialStep.CHARA_ORDER);

			yield return TutorialStory(TutorialStep.CHARA_ORDER, 1);

			// 注文メニュー光らせる
			CreateArrawUIO(UIO_ARROW_TOP, 1);
			yield return mainField_.Tutorial_step_800_1_0();
			ReleaseTapTarget();

			// The client avatar is freed and placed again with a third argument of true before the
			// order menu opens.
			mainField_.ReleaseClientAvatar();
			yield return mainField_.Tutorial_clientSet(TutorialStep.ORDER_ID_2, TutorialStep.ORDER_CLIENT_ID_2, true);

			mainField_.SetActiveTopUI(false);

			GameObject obj = SubScene.Create(SubScene.Name.OrderMenu);
			OrderMenu script3 = obj.GetComponent<OrderMenu>();
			subScenes_.Add(script3);
			yield return script3.Tutorial_step_800_2_0();

			yield return TutorialStory(TutorialStep.CHARA_ORDER, 2);

			// 注文ボタンを押す
			CreateArrawUIO(UIO_ARROW_ORDER, 1);
			yield return script3.Tutorial_step_800_2_1();
			ReleaseTapTarget();

			SubScene.ReleaseSubScene(script3);
			subScenes_.Remove(script3);

			mainField_.SetActiveTopUI(true);
			mainField_.SetActive2D(false);

			obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script4 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script4);
			// This step repeats the first order's kitchen-and-cook loop once per material. Each
			// loop collects its material with `GetFoodMaterial` after the collect tap.
			yield return script4.Tutorial_step_800_3_0(() => {
				// 調理器具を押すように変更
				CreateArrawUIO(UIO_ARROW_COOK, 1);
			});
			ReleaseTapTarget();

			SubScene.ReleaseSubScene(script4);
			subScenes_.Remove(script4);

			mainField_.SetActive2D(true);

			// 厨房で作成を押す
			int kitchen_id = masterData_.mFoodMaterial.Get(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1).kitchen_ids[0];
			FieldObject fieldObj = userData_.kitchenSetting.SearchKitchen(kitchen_id);
			Vector3 pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();
			yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1, pos.z + 1, 1);
			mainField_.SetStatusWindowActive(false);

			obj = SubScene.Create(SubScene.Name.KitchenMenu);
			KitchenMenu script5 = obj.GetComponent<KitchenMenu>();
			subScenes_.Add(script5);
			// 作成ボタンを押すように変更
			yield return script5.Tutorial_step_800_4_0(() => {
				CreateArrawUIO(UIO_ARROW_KITCHEN, 4);
			});
			ReleaseTapTarget();

			// 調理が終わるまで待つ
			while(!mainField_.IsCookEndKitchenStaff()) yield return null;

			SubScene.ReleaseSubScene(script5);
			subScenes_.Remove(script5);

			mainField_.SetStatusWindowActive(true);

			// 素材受け取りを押す
			CreateArrawUIO(UIO_ARROW_TOP, 3);
			yield return mainField_.Tutorial_step_800_5_0();
			ReleaseTapTarget();

			// Unlike the first order, each material here is granted inside the step, right after
			// its collect tap.
			userData_.GetFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1, 1);

			// 調理ボタンを押す
			CreateArrawUIO(UIO_ARROW_TOP, 2);
			yield return mainField_.Tutorial_step_800_6_0();
			ReleaseTapTarget();

			mainField_.SetActive2D(false);

			obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script6 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script6);
			yield return script6.Tutorial_step_800_7_0(() => {
				// 調理器具を押すように変更
				CreateArrawUIO(UIO_ARROW_COOK, 2);
			});
			ReleaseTapTarget();

			SubScene.ReleaseSubScene(script6);
			subScenes_.Remove(script6);

			mainField_.SetActive2D(true);

			// 厨房で作成を押す
			kitchen_id = masterData_.mFoodMaterial.Get(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2).kitchen_ids[0];
			fieldObj = userData_.kitchenSetting.SearchKitchen(kitchen_id);
			pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();
			if(mainField_.isShopSide) {
				yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1, pos.z + 1, 1);
			} else {
				mainField_.SetCameraTargetMove(pos.x + 1, pos.z + 1, 5);
			}
			mainField_.SetStatusWindowActive(false);

			obj = SubScene.Create(SubScene.Name.KitchenMenu);
			KitchenMenu script7 = obj.GetComponent<KitchenMenu>();
			subScenes_.Add(script7);
			// 作成ボタンを押すように変更
			yield return script7.Tutorial_step_800_8_0(() => {
				CreateArrawUIO(UIO_ARROW_KITCHEN, 4);
			});
			ReleaseTapTarget();

			// 調理が終わるまで待つ
			while(!mainField_.IsCookEndKitchenStaff()) yield return null;

			SubScene.ReleaseSubScene(script7);
			subScenes_.Remove(script7);

			mainField_.SetStatusWindowActive(true);

			// 素材受け取りを押す
			CreateArrawUIO(UIO_ARROW_TOP, 3);
			yield return mainField_.Tutorial_step_800_9_0();
			ReleaseTapTarget();

			userData_.GetFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2, 1);

			// 調理ボタンを押す
			CreateArrawUIO(UIO_ARROW_TOP, 2);
			yield return mainField_.Tutorial_step_800_10_0();
			ReleaseTapTarget();

			mainField_.SetActive2D(false);

			obj = SubScene.Create(SubScene.Name.CookMenu);
			CookMenu script8 = obj.GetComponent<CookMenu>();
			subScenes_.Add(script8);
			// Two callbacks: the first shows the cook arrow and the second removes it, both called
			// from inside the cook menu's coroutine.
			yield return script8.Tutorial_step_800_11_0(() =>
			{
				// 調理器具を押すように変更
				CreateArrawUIO(UIO_ARROW_COOK, 3);
			},
			() => {
				ReleaseTapTarget();
			});

			SubScene.ReleaseSubScene(script8);
			subScenes_.Remove(script8);

			mainField_.SetActive2D(true);

			// Both materials are swapped for one unit of the second order's food before the order
			// menu opens.
			mainField_.ReleaseGetRewardEffect();
			userData_.DropFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_1);
			userData_.DropFoodMaterial(TutorialStep.ORDER_FOOD_MATERIAL_ID_2_2);
			userData_.GetFood(TutorialStep.ORDER_FOOD_ID_2, 1);

			// 注文メニュー光らせる
			CreateArrawUIO(UIO_ARROW_TOP, 1);
			yield return mainField_.Tutorial_step_800_12_0();
			ReleaseTapTarget();

			mainField_.SetActiveTopUI(false);

			obj = SubScene.Create(SubScene.Name.OrderMenu);
			OrderMenu script9 = obj.GetComponent<OrderMenu>();
			subScenes_.Add(script9);
			// Four callbacks handed to the order menu: show the order arrow, hide it, show the
			// sell arrow (spot tag 5), hide it.
			yield return script9.Tutorial_step_800_13_0(() => {
				// 注文ボタンを押すように変更
				CreateArrawUIO(UIO_ARROW_ORDER, 2);
			},
			() => {
				ReleaseTapTarget();
			},
			() => {
				CreateArrawUIO(UIO_ARROW_ORDER, 5);
			},
			() => {
				ReleaseTapTarget();
			});

			// The level-up effect runs as its own sub scene while the order menu stays open. It is
			// tracked in `subScenes_` until it is freed.
			GameObject lvup_obj = SubScene.Create(SubScene.Name.LevelupEffect);
			LevelupEffect lvup_script = lvup_obj.GetComponent<LevelupEffect>();
			subScenes_.Add(lvup_script);
			yield return lvup_script.Tutorial_step_800_14_0(() =>
			{
				CreateArrawUIO(UIO_ARROW_ORDER, 6);
			},
			() => {
				ReleaseTapTarget();
			});
			// Called without waiting, unlike the other hooks. `UpdateUI` then refreshes the field
			// before the effect is freed.
			script9.Tutorial_step_800_14_0();
			mainField_.UpdateUI();
			SubScene.ReleaseSubScene(lvup_script);
			subScenes_.Remove(lvup_script);

			yield return TutorialStory(TutorialStep.CHARA_ORDER, 3);

			yield return TutorialStory(TutorialStep.CHARA_ORDER, 4);

			SubScene.ReleaseSubScene(script9);
			subScenes_.Remove(script9);

			mainField_.SetActiveTopUI(true);

			// The food and client are removed only after the order menu is freed.
			userData_.DropFood(TutorialStep.ORDER_FOOD_ID_2);
			mainField_.ReleaseClientAvatar();

			yield return TutorialStepSave(TutorialStep.GACHA);
		}

		IEnumerator TutotiralStep_900()
		{
			// ガチャチュートリアル
			yield return TutorialStory(TutorialStep.GACHA);

			// 広場に移動案内
			CreateArrawUIO(UIO_ARROW_TOP, 4);
			// Spot tag 4 of the top overlay. A button sound plays before the arrow is removed.
			yield return mainField_.Tutorial_step_900_0_0();
			sound_.PlaySe(Sound.SeID.BUTTON);
			ReleaseTapTarget();

			// The shop BGM setting switches to the gacha track's data id for the gacha scene and
			// is set back to the main shop track at the end.
			userData_.shopBgm = masterData_.mBgmList.GetName(Sound.BgmName.GACHA.name).data_id;

			// Filled by the `GachaResultCard` callback. It stays 0 if the gacha coroutine never
			// calls it.
			int result_card_id = 0;
			mainField_.SetMainFieldCameraActive(false);
			GameObject obj = SubScene.Create(SubScene.Name.Gacha);
			Gacha script = obj.GetComponent<Gacha>();
			subScenes_.Add(script);
			yield return script.Tutorial_step_900_1_0();

			yield return TutorialStory(TutorialStep.GACHA, 1);

			// ガチャ選択
			CreateArrawUIO(UIO_ARROW_GACHA, 1);
			yield return script.Tutorial_step_900_1_1();
			ReleaseTapTarget();

			GachaResultCard func = new GachaResultCard((card_id) => result_card_id = card_id);
			yield return script.Tutorial_step_900_2_0(func);

			// The drawn card and the `DECK` step are saved together in one request. The card is
			// added locally only after the story, at `GetCard`.
			yield return TutorialGacha(result_card_id, TutorialStep.DECK);

			yield return TutorialStory(TutorialStep.GACHA, 2);

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
			// The main field camera is turned off while the gacha scene is open.
			mainField_.SetMainFieldCameraActive(true);

			userData_.GetCard(result_card_id);

			userData_.shopBgm = masterData_.mBgmList.GetName(Sound.BgmName.MAIN_SHOP.name).data_id;
			sound_.PlayBgm(userData_.shopBgm, true);
		}

		IEnumerator TutotiralStep_1000()
		{
			// 広場に移動（踊らせるチュートリアル開始）
			float enter_x = 3.2f;
			float enter_z = 3.5f;
			if(mainField_.isShopSide) {
				mainField_.SetCameraTargetMove(enter_x, enter_z, 10);
			} else {
				yield return mainField_.OnCameraMoveInitShop(enter_x, enter_z, 1);

				mainField_.UpdateAreaChangeMove();
			}
			yield return new WaitForSeconds(0.2f);

			yield return TutorialStory(TutorialStep.DECK);

			// 編成画面移動
			CreateArrawUIO(UIO_ARROW_TOP, 3);
			yield return mainField_.Tutorial_step_1000_0_0();
			ReleaseTapTarget();

			mainField_.SetActive2D(false);

			// The dance menu is not added to `subScenes_`. This step frees it itself through
			// `script.Release` and destroys its object at the end.
			GameObject obj = SubScene.Create(SubScene.Name.DanceMenu);
			DanceMenu script = obj.GetComponent<DanceMenu>();
			yield return script.Tutorial_step_1000_2_0();

			yield return TutorialStory(TutorialStep.DECK, 2);

			// 編成画面進む
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 2);
			yield return script.Tutorial_step_1000_2_1();
			ReleaseTapTarget();

			// カードデッキ画面へ移動
			GameObject objDeck = SubScene.Create(SubScene.Name.CardDeckMenu);
			CardDeckMenu scriptDeck = objDeck.GetComponent<CardDeckMenu>();
			yield return scriptDeck.Tutorial_step_1000_3_0();

			yield return TutorialStory(TutorialStep.DECK, 3);

			// もくじボタン
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 3);
			yield return scriptDeck.Tutorial_step_1000_3_1();
			ReleaseTapTarget();

			yield return TutorialStory(TutorialStep.DECK, 4);

			// シナリオボスボタン
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 4);
			yield return scriptDeck.Tutorial_step_1000_4_0();
			ReleaseTapTarget();

			yield return TutorialStory(TutorialStep.DECK, 5);

			// 編成ボタン
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 5);
			yield return scriptDeck.Tutorial_step_1000_5_0();
			ReleaseTapTarget();

			// Saves the current deck and advances to `DANCE`. The rest of this step repeats
			// `TutotiralStep_1100` on the already open menu.
			yield return TutorialDeck(TutorialStep.DANCE);

			Util.DestroyGameObject(objDeck);

			yield return script.Tutorial_step_1000_5_1();

			// Filled by the `SelectDance` callback. It stays 0 if no dance is chosen.
			int dance_id = 0;

			yield return TutorialStory(TutorialStep.DANCE);

			// 編成画面ボタン
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 6);
			SelectDance selectDance = new SelectDance((select_dance_id) => dance_id = select_dance_id);
			yield return script.Tutorial_step_1100_0_1(selectDance);
			ReleaseTapTarget();

			// Once this succeeds the step is `DANCE_STARTED`. `Drive` then skips its `DANCE` check
			// and runs `TutotiralStep_1200`, so `TutotiralStep_1100` only runs when resuming at
			// `DANCE`.
			yield return TutorialDance(dance_id, TutorialStep.DANCE_STARTED);

			// The dance is started locally, the dancer created and its BGM started, all only after
			// the server call.
			userData_.StartSkillDance(dance_id);
			yield return mainField_.CreateDancer();
			yield return userData_.StartSkillDanceBgm(dance_id);

			yield return script.Tutorial_step_1100_0_2();

			script.Release();
			Util.DestroyGameObject(obj);

			mainField_.UpdateUI();
			mainField_.SetActive2D(true);
		}

		IEnumerator TutotiralStep_1100()
		{
			// Entry point for a resume at `DANCE`. It opens the dance menu fresh with the
			// `1100_0_0` hook, then follows the same sequence as the end of `TutotiralStep_1000`.
			mainField_.SetActive2D(false);

			GameObject obj = SubScene.Create(SubScene.Name.DanceMenu);
			DanceMenu script = obj.GetComponent<DanceMenu>();
			int dance_id = 0;
			yield return script.Tutorial_step_1100_0_0();

			yield return TutorialStory(TutorialStep.DANCE);

			// 編成画面ボタン
			CreateArrawUIO(UIO_ARROW_DANCE_MENU, 6);
			SelectDance selectDance = new SelectDance((select_dance_id) => dance_id = select_dance_id);
			yield return script.Tutorial_step_1100_0_1(selectDance);
			ReleaseTapTarget();

			yield return TutorialDance(dance_id, TutorialStep.DANCE_STARTED);

			userData_.StartSkillDance(dance_id);
			yield return mainField_.CreateDancer();
			yield return userData_.StartSkillDanceBgm(dance_id);

			yield return script.Tutorial_step_1100_0_2();

			script.Release();
			Util.DestroyGameObject(obj);

			mainField_.UpdateUI();
			mainField_.SetActive2D(true);
		}

		IEnumerator TutotiralStep_1200()
		{
			// 結果表示チュートリアル
			yield return TutorialStory(TutorialStep.DANCE_STARTED);

			// The final save, which sets the step to `END`.
			yield return TutorialEndSave();
		}

		IEnumerator TutorialStory(int step, int chapter = 0)
		{
			// Only the two prologue stories hide the main field camera, and they turn it back on
			// after the story.
			bool use_bg = TutorialStep.PROLOGUE_1 == step
				|| TutorialStep.PROLOGUE_2 == step;
			if(use_bg) {
				mainField_.SetMainFieldCameraActive(false);
			}

			GameObject obj = SubScene.Create(SubScene.Name.Story);
			Story script = obj.GetComponent<Story>();
			subScenes_.Add(script);

			// The story id is the stage plus the chapter. For example, `CEHCK_ORDER` with chapter
			// 2 plays story `CEHCK_ORDER + 2`.
			script.SetStory(ConstData.StoryType.TUTORIAL, step + chapter, false, 0);
			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);

			if(use_bg) {
				mainField_.SetMainFieldCameraActive(true);
			}
		}

		IEnumerator TutorialStepSave(int nextStep)
		{
			// In tutorial debug mode the step advances at once with no server request. Every save
			// coroutine below starts the same way.
			if(DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				userData_.tutorialStep = nextStep;
				yield break;
			}

			SvrConnect svrConnect = SvrConnect.TutorialStep(nextStep);

			yield return svrConnect.Connect();
			// Both failure paths leave `tutorialStep` unchanged, so none of the later stage checks
			// in `Drive` match. A zero `result` field means success.
			if(SvrConnect.Result.SUCCESSED == svrConnect.result) {
				jp_co_norterix_data.JSON2Object json = svrConnect.GetResponceJson();
				int result = json.getInt("result");
				if(0 == result) {
					Util.Tr("TUTORIAL STEP SUCCESSED");
					userData_.tutorialStep = nextStep;
				} else {
					Util.Tr("TUTORIAL STEP ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("TUTORIAL STEP FAILED");
				yield return ServerFlag.ConnectError();
			}
		}

		IEnumerator TutorialGacha(int card_id, int nextStep)
		{
			if(DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				userData_.tutorialStep = nextStep;
				yield break;
			}

			// The drawn card id is sent together with the next step.
			SvrConnect svrConnect = SvrConnect.TutorialGacha(card_id, nextStep);

			yield return svrConnect.Connect();
			if(SvrConnect.Result.SUCCESSED == svrConnect.result) {
				jp_co_norterix_data.JSON2Object json = svrConnect.GetResponceJson();
				int result = json.getInt("result");
				if(0 == result) {
					Util.Tr("TUTORIAL GACHA SUCCESSED");
					userData_.tutorialStep = nextStep;
				} else {
					Util.Tr("TUTORIAL GACHA ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("TUTORIAL GACHA FAILED");
				yield return ServerFlag.ConnectError();
			}
		}

		IEnumerator TutorialDeck(int nextStep)
		{
			if(DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				userData_.tutorialStep = nextStep;
				yield break;
			}

			// Sends the current deck as a one-element array in slot 0, with its name, the centre,
			// left and right cards and three supports.
			jp_co_norterix_data.JSON2Array jsonArray = new jp_co_norterix_data.JSON2Array();
			jp_co_norterix_data.JSON2Object jsonDeckElem = new jp_co_norterix_data.JSON2Object();
			UserData.CardDeck nowDeck = userData_.NowDeck();
			jsonDeckElem.putInt("slot", 0);
			jsonDeckElem.putString("name", nowDeck.name);
			jsonDeckElem.putInt("center", nowDeck.center);
			jsonDeckElem.putInt("left", nowDeck.left);
			jsonDeckElem.putInt("right", nowDeck.right);
			jsonDeckElem.putInt("support1", nowDeck.support1);
			jsonDeckElem.putInt("support2", nowDeck.support2);
			jsonDeckElem.putInt("support3", nowDeck.support3);
			jsonArray.putJSON2Object(jsonDeckElem);

			SvrConnect svrConnect = SvrConnect.TutorialUpdateDeck(jsonArray, nextStep);

			yield return svrConnect.Connect();
			if(SvrConnect.Result.SUCCESSED == svrConnect.result) {
				jp_co_norterix_data.JSON2Object json = svrConnect.GetResponceJson();
				int result = json.getInt("result");
				if(0 == result) {
					Util.Tr("TUTORIAL DECK SUCCESSED");
					userData_.tutorialStep = nextStep;
				} else {
					Util.Tr("TUTORIAL DECK ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("TUTORIAL DECK FAILED");
				yield return ServerFlag.ConnectError();
			}
		}

		IEnumerator TutorialDance(int dance_id, int nextStep)
		{
			if(DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				userData_.tutorialStep = nextStep;
				yield break;
			}

			SvrConnect svrConnect = SvrConnect.TutorialDance(dance_id, nextStep);

			yield return svrConnect.Connect();
			if(SvrConnect.Result.SUCCESSED == svrConnect.result) {
				jp_co_norterix_data.JSON2Object json = svrConnect.GetResponceJson();
				int result = json.getInt("result");
				if(0 == result) {
					Util.Tr("TUTORIAL DANCE SUCCESSED");
					userData_.tutorialStep = nextStep;
					// On success the response is also stored as the dance result, after the step
					// advances.
					userData_.SetDanceResult(json);
				} else {
					Util.Tr("TUTORIAL DANCE ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("TUTORIAL DANCE FAILED");
				yield return ServerFlag.ConnectError();
			}
		}

		IEnumerator TutorialEndSave()
		{
			if(DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE)) {
				userData_.tutorialStep = TutorialStep.END;
				yield break;
			}

			// A success here sets the step to `END` rather than to a passed value.
			SvrConnect svrConnect = SvrConnect.TutorialEnd();

			yield return svrConnect.Connect();
			if(SvrConnect.Result.SUCCESSED == svrConnect.result) {
				jp_co_norterix_data.JSON2Object json = svrConnect.GetResponceJson();
				int result = json.getInt("result");
				if(0 == result) {
					Util.Tr("TUTORIAL END SUCCESSED");
					userData_.tutorialStep = TutorialStep.END;
				} else {
					Util.Tr("TUTORIAL END ERROR");
					yield return ServerFlag.ConnectError(result);
				}
			} else {
				Util.Tr("TUTORIAL END FAILED");
				yield return ServerFlag.ConnectError();
			}
		}

		/* UIO */
		private void CreateArrawUIO(string uio_name, int step)
		{
			// Any arrow already shown is freed first, so at most one arrow exists at a time.
			UIOHelper.Release(ref uio_arrow_);

			UIOZipArchive archive = UIOZipDataHolder.CreateArrow();

			string uioName = uio_name + ".uio";
			Dictionary<string, byte[]> archiveDic = archive.archive;
			Texture[] textures = archive.textures;
			// The file is looked up by name plus ".uio". A name missing from the archive makes the
			// dictionary indexer throw.
			uio_arrow_ = UIOHelper.LoadBinary(uioName, archiveDic[uioName], uiCanvasScaler_, uioArrowRect_, uioPrefab_, false);
			uio_arrow_.Setup(textures);
			// The spot tag step chooses which arrow position of the overlay is shown. For example,
			// `("order", 5)` shows spot 5 of "order.uio".
			uio_arrow_.ChangeSpotTag("ctl_arrow", step, 0, true);
		}

		private void ReleaseTapTarget()
		{
			// Frees the current arrow through the shared release helper, the same call
			// `CreateArrawUIO` makes first.
			UIOHelper.Release(ref uio_arrow_);
		}
	}
}
