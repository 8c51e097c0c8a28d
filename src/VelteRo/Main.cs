/*
 * Runs the main shop scene as a state machine. The Drive coroutine runs one step coroutine at a
 * time, chosen by step_; almost every step opens a sub-scene, waits for its Drive, releases it and
 * asks NextStep for the next step. UI callbacks and touch handling call RequestStep, which sets
 * step_ and isChangeStep_, and the per-frame loop in MainStep exits when it sees that flag.
 * Kitchen pickups and dance jewels are counted in dictionaries and sent to the server in batches,
 * either by two polling coroutines or between steps, and saveConnect_ keeps those two kinds of
 * request one at a time. NextStep shows pending popups (login bonus, mission clear, notice, level
 * up, short story) one after another before returning to MAIN.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;
using jp_co_norterix_data;

namespace VelteRo
{
public class Main : SceneBase
{
    /// <summary>
    /// A touch counts as a tap only if it is released within this many seconds of Time.time from
    /// touch start. IsTouchAction and OnCreatedFoodTouchUp both use it.
    /// </summary>
    public static readonly float TOUCH_COVER_TIME = 0.5f;
    /// <summary>
    /// Maximum distance, in Util.GetTouchPosition2D units, between the touch start and the current
    /// position for a tap. MainTouch uses the same value, 30, as a literal to cancel a long press.
    /// </summary>
    public static readonly float TOUCH_COVER_LENGTH = 30f;

    // 自分のインスタンス
    private static Main main_;

	// カメラ
	public CameraMove cameraMove
	{
		get;
		private set;
	}

	// データ
	private MasterData masterData_;
	private UserData userData_;

	// サウンド
	private Sound sound_;

	// マップ
	private MainField mainField_;

	/// <summary>
	/// The step the Drive loop runs next. RequestStep, NextStep and the init routines write it, and
	/// RoomVRStep reads it again to tell VR from AR.
	/// </summary>
	private Step step_;
	/// <summary>
	/// Set by RequestStep so that MainStep's loop breaks at the end of its frame. Drive clears it
	/// after each step returns, so a request made inside a non-MAIN step only changes step_.
	/// </summary>
	private bool isChangeStep_;

	/// <summary>
	/// Each value maps to one case in Drive. BUY_MONEY runs TradeDialogStep, BUY_DIA runs
	/// PaymentDialogStep, and ROOM_VR and ROOM_AR share RoomVRStep.
	/// </summary>
	public enum Step
	{
		MAIN, LEVEL_UP,
		KITCHEN_MENU, KITCHEN_MENU_MOVE, KITCHEN_MOVE, COOK_MENU, ORDER_MENU,
		STORAGE_MENU,
		INTERIOR_SHOP,
		DANCE_MENU,
		STORY_MENU, STORY,
		CHARA_DETAIL, DECK, GROW_DECK, GACHA,
		ROOM_VR, ROOM_AR,
		GIFT,
		LOGIN_BONUS, MISSION, MISSION_CLEAR,
		MYPAGE, AVATAR,
		FRIEND, MESSAGE,
		EVENT_DETAIL,
		OPTION, NOTICE,
		BUY_MONEY, BUY_DIA,
        DEBUG_MENU
	}

	/// <summary>
	/// Extra work that MainStep does at the top of its next frame. Outside code sets AREA_CHANGE
	/// through OnChangeArea.
	/// </summary>
	private enum MainExec { NONE, AREA_CHANGE }

	private MainExec mainExec_;

    /// <summary>
    /// Time.time when the current touch began. It is compared with TOUCH_COVER_TIME to tell taps
    /// from long presses.
    /// </summary>
    private float touchStartTime_;
    /// <summary>
    /// Raised by onScreenPointerDown or OnCreatedFoodTouchDown and consumed by the next MainTouch,
    /// so the press is handled on the coroutine's frame rather than inside the callback.
    /// </summary>
    private bool pointerDown_;
    private bool pointerUp_;
    /// <summary>
    /// True while a single-finger touch stays within 30 units of where it started. A long press can
    /// pick up an interior only while this is true.
    /// </summary>
    private bool pointerHold_;
    private Vector2 touchStartPosition_;

    /// <summary>
    /// Becomes true when a press lands on a jewel. Until the pointer is released, MainStep raycasts
    /// every frame to collect jewels under the finger and skips normal touch handling.
    /// </summary>
    private bool jewelGetMode_;

    /// <summary>
    /// Returns null until a root-booted Awake has run, and again after Release.
    /// </summary>
    public static Main Get()
    {
        return main_;
    }

	/// <summary>
	/// Only records the step. Drive starts it once the current step coroutine returns, and MainStep
	/// notices isChangeStep_ at the end of its frame.
	/// </summary>
	private void RequestStep(Step step)
	{
		step_ = step;
		isChangeStep_ = true;
	}

	private void Awake()
	{
        // If the root has not booted, RootBoot runs and nothing else is set up, so main_ and the
        // cached fields stay unset.
        if (!Root.IsRootBoot())
        {
            Root.RootBoot();
            return;
        }
        // GetComponent<Main>() on this object returns this component.
        main_ = GetComponent<Main>();

        mainField_ = GetComponent<MainField>();

        masterData_ = MasterData.Get();
        userData_ = UserData.Get();
        sound_ = Sound.Get();

        cameraMove = new CameraMove();

        // Snapshot of the main camera at scene start. onResetCamera puts the camera back to
        // exactly these three values.
        cameraPosBack_ = Camera.main.transform.position;
        cameraAngBack_ = Camera.main.transform.eulerAngles;
        cameraSizeBack_ = Camera.main.orthographicSize;
	}

	private void Start()
	{
		// Voices are released before the step loop starts. CheckInterrapt runs as a second
		// coroutine next to Drive.
		sound_.ReleaseAllVoice();
		StartCoroutine(Drive());
		StartCoroutine(CheckInterrapt());
	}

	/// <summary>
	/// main_ is cleared after the field and sound are released, so Get returns null once teardown
	/// is done.
	/// </summary>
	protected override void Release()
	{
		base.Release();

		mainField_.Release();
		sound_.ReleaseAll();

		main_ = null;
	}

	/// <summary>
	/// Runs the first setup, either the tutorial or InitStep, then loops one step coroutine per
	/// pass until isChangeScene is set. Steps choose what follows through RequestStep, so the
	/// switch reads step_ again on each pass. A step that returns without changing step_ runs
	/// again.
	/// </summary>
	private IEnumerator Drive()
	{
        if (userData_.isTutorial)
        {
            yield return TutorialDrive();
        }
        else
        {
            yield return InitStep();
        }
		// Clears any request made during setup so the first MainStep does not exit on its first
		// frame.
		isChangeStep_ = false;

		while (true)
		{
			switch (step_)
			{
				case Step.MAIN:
					yield return MainStep();
					break;

                case Step.LEVEL_UP:
                    yield return LevelupStep();
                    break;

                case Step.KITCHEN_MENU:
                    yield return KitchenMenuStep();
                    break;

                case Step.KITCHEN_MENU_MOVE:
                    yield return KitchenMenuMoveStep();
                    break;

                case Step.KITCHEN_MOVE:
                    yield return KitchenMoveStep();
                    break;

                case Step.COOK_MENU:
                    yield return CookMenuStep();
                    break;

                case Step.ORDER_MENU:
                    yield return OrderMenuStep();
                    break;

                case Step.STORAGE_MENU:
                    yield return StorageMenuStep();
                    break;

                case Step.INTERIOR_SHOP:
                    yield return InteriorShopStep();
                    break;

                case Step.DANCE_MENU:
                    yield return DanceMenuStep();
                    break;

                case Step.STORY_MENU:
                    yield return StoryMenuStep();
                    break;

                case Step.STORY:
                    yield return StoryStep();
                    break;

                case Step.CHARA_DETAIL:
                    yield return CharaDetailStep();
                    break;

                case Step.DECK:
                    yield return DeckStep();
                    break;

                case Step.GROW_DECK:
                    yield return GrowDeckStep();
                    break;

                case Step.GACHA:
                    yield return GachaStep();
                    break;

                case Step.ROOM_VR:
                    yield return RoomVRStep();
                    break;

                case Step.ROOM_AR:
                    yield return RoomVRStep();
                    break;

                case Step.GIFT:
                    yield return GiftStep();
                    break;

                case Step.LOGIN_BONUS:
                    yield return LoginBonusStep();
                    break;

                case Step.MISSION:
                    yield return MissionStep();
                    break;

                case Step.MISSION_CLEAR:
                    yield return MissionClearsStep();
                    break;

                case Step.MYPAGE:
                    yield return MypageStep();
                    break;

                case Step.AVATAR:
                    yield return AvatarStep();
                    break;

                case Step.FRIEND:
                    yield return FriendStep();
                    break;

                case Step.MESSAGE:
                    yield return MessageStep();
                    break;

                case Step.EVENT_DETAIL:
                    yield return EventDetailStep();
                    break;

                case Step.OPTION:
                    yield return OptionStep();
                    break;

                case Step.NOTICE:
                    yield return NoticeStep();
                    break;

                case Step.BUY_MONEY:
                    yield return TradeDialogStep();
                    break;

                case Step.BUY_DIA:
                    yield return PaymentDialogStep();
                    break;

                case Step.DEBUG_MENU:
                    yield return DebugMenuStep();
                    break;

            }

            // Flushes queued kitchen pickups and jewels between steps. Items gathered during a
            // step are sent before the next one opens, without waiting for the polling coroutines'
            // delay.
            if (0 < getKitchenItems_.Count)
            {
                yield return GetKitchenConnect();
            }

            if (0 < getJewels_.Count)
            {
                yield return GetJewelConnect();
            }

            // Cleared here so a request made by the step that just finished does not make the next
            // MainStep quit at once.
            isChangeStep_ = false;
			if (isChangeScene)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Order matters here. LoginCheck loads login bonuses and UpdateClientCount reconciles client
	/// orders before NextStep reads that data to choose the first step.
	/// </summary>
	private IEnumerator InitStep()
	{
        yield return LoginCheck();
        yield return UpdateClientCount();

		yield return userData_.GiftCheck();

        yield return mainField_.LoadInit();

        // 裏でごそっと獲得対策
        StartCoroutine(CheckGetKitchenConnect());

        // Both polling coroutines run for the rest of the scene. Each one sends its queue once the
        // queue has been non-empty for 10 Util.DateTimeSecond units.
        StartCoroutine(CheckGetJewelConnect());

		mainField_.StartUpdateClientOrderModel();

        // Assigned directly rather than through RequestStep, because Drive clears isChangeStep_
        // right after this returns.
        step_ = NextStep();
	}
    /// <summary>
    /// Returns the first pending screen in this priority order: login bonus, mission clear, notice,
    /// level up, active short story, then MAIN. It has side effects: choosing NOTICE clears the
    /// server notice flag, and choosing STORY writes selectStoryType_ and selectStory_. Every
    /// sub-scene step calls it on exit, so pending popups run back to back before MAIN comes back.
    /// </summary>
    private Step NextStep()
    {
        if (userData_.IsExistLoginBonus())
        {
            return Step.LOGIN_BONUS;
        }

        if (ServerFlag.IsMissionClear())
        {
            return Step.MISSION_CLEAR;
        }

        if (ServerFlag.is_notice)
        {
            // Cleared before returning so the notice shows once. Later calls fall through to the
            // lower checks.
            ServerFlag.Notice(false);
            return Step.NOTICE;
        }

        if (userData_.playerLvupInfo != null || 0 < userData_.charaLvupInfo.Count)
        {
            return Step.LEVEL_UP;
        }

        // A positive ID means a short story is waiting. Zero or less means none.
        var storyID = userData_.ActiveShortStoryID();
        if (0 < storyID)
        {
            selectStoryType_ = ConstData.StoryType.SHORT;
            selectStory_ = storyID;
            return Step.STORY;
        }

        return Step.MAIN;
    }

	/// <summary>
	/// Resets all touch, jewel and hold state, then runs a per-frame loop. Each frame handles an
	/// area change, jewel dragging, taps and long presses, and the loop ends when a step change is
	/// requested or an interior move finishes. After an interior move, step_ is still MAIN, so
	/// Drive runs MainStep again and the state is reset once more.
	/// </summary>
	private IEnumerator MainStep()
	{
		mainField_.SetActive3D(true);
		mainField_.SetActive2D(true);

        sound_.PlayBgm(userData_.shopBgm);

        pointerDown_ = false;
        pointerUp_ = false;
        pointerHold_ = false;
        touchStartTime_ = 0f;

        jewelGetMode_ = false;

        holdInteriorType_ = InteriorType.NONE;
        holdInteriorIndex_ = 0;
        holdInteriorTime_ = 0f;

        mainField_.UpdateCookBadge();

        mainExec_ = MainExec.NONE;

		while (true)
		{
            switch (mainExec_)
            {
                // Queued pickups and jewels are sent before mainField_.OnChangeArea runs.
                // Afterwards all pointer, jewel and hold state is dropped, so a touch that began
                // before the switch does nothing after it.
                case MainExec.AREA_CHANGE:
                    // 裏でごそっと獲得対策
                    if (0 < getKitchenItems_.Count)
                    {
                        yield return GetKitchenConnect();
                    }

                    if (0 < getJewels_.Count)
                    {
                        yield return GetJewelConnect();
                    }

                    yield return mainField_.OnChangeArea();

                    // The mission clear popup runs inline here. Its RequestStep sets isChangeStep_
                    // even when NextStep returns MAIN, so this frame ends MainStep and Drive
                    // restarts whichever step was chosen.
                    if (ServerFlag.IsMissionClear())
                    {
                        yield return MissionClearsStep();
                    }

                    pointerUp_ = false;
                    pointerHold_ = false;
                    jewelGetMode_ = false;
                    holdInteriorType_ = InteriorType.NONE;
                    holdInteriorIndex_ = 0;
                    holdInteriorTime_ = 0f;

                    break;
            }
            // Reset every frame so that each OnChangeArea call is handled once.
            mainExec_ = MainExec.NONE;

            // Jewel mode skips MainTouch completely, so cameraMove is not updated or scrolled
            // while the finger collects jewels.
            if (jewelGetMode_)
            {
                if (pointerUp_)
                {
                    pointerUp_ = false;
                    pointerHold_ = false;
                    jewelGetMode_ = false;

                    yield return null;
                    continue;
                }

                Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
                RaycastHit hit = new RaycastHit();
                // NameToLayer gives a layer index, and shifting 1 by that index builds a mask that
                // contains only the jewel layer.
                var jewelLayer = 1 << LayerMask.NameToLayer(ConstData.jewelLayerName);

                if (Physics.Raycast(ray, out hit, float.PositiveInfinity, jewelLayer))
                {
                    mainField_.TouchDanceJewelDrop(hit.transform.gameObject);
                }

                yield return null;
                continue;
            }

            // MainTouch returns true only when a press starts on a jewel. The rest of this frame
            // is skipped and the next frame enters jewel mode.
            if (MainTouch())
            {
                yield return null;
                continue;
            }

            // Long press on an interior. Each frame the touch is tested against walls, then land
            // objects, then floors, and the first hit wins because || short-circuits.
            if (pointerHold_)
            {
                Vector3 touchPos = Util.WorldPosition();

                FieldObject retFieldObj = null;

                AreaObject areaObject = mainField_.MainAreaObject();
                if (IsTouchInterior(ref retFieldObj, touchPos, InteriorType.SHOP_WALL, areaObject.objectWall) ||
                    IsTouchInterior(ref retFieldObj, touchPos, InteriorType.SHOP_INTERIOR, areaObject.objectLand) ||
                    IsTouchInterior(ref retFieldObj, touchPos, InteriorType.SHOP_FLOOR, areaObject.objectFloor))
                {
                    // IsTouchInterior returns true as long as the finger stays on an object, but
                    // fills retFieldObj only after one second of holding. Until then this block
                    // does nothing.
                    if (retFieldObj != null)
                    {
                        if (0 < retFieldObj.kitchen_id)
                        {
                            mainField_.HideKitchenQuickEffect(retFieldObj.kitchen_id);
                        }

                        // false is the value MainTouch passes when a tap triggered an action. The
                        // camera touch ends here before the move editor takes over the camera.
                        cameraMove.TouchEnd(false);
                        int x = retFieldObj.pos_x;
                        int z = retFieldObj.pos_z;
                        int rotate = retFieldObj.rotate;
                        yield return MoveInteriorExec(x, z, rotate, retFieldObj.obj);
                        mainField_.UpdateKitchenQuickEffect();

                        // Leaves MainStep after the move. step_ is unchanged, so Drive enters
                        // MainStep again and that clears the hold state.
                        break;
                    }
                }
                else
                {
                    // The finger is off every interior, so the hold timer starts over.
                    holdInteriorType_ = InteriorType.NONE;
                    holdInteriorIndex_ = 0;
                    holdInteriorTime_ = 0f;
                }
            }

			// Set by RequestStep from any callback or helper that ran during this frame.
			if (isChangeStep_)
			{
				break;
			}

			yield return null;
		}

		// 正常抜け
	}

    /// <summary>
    /// Only flags the change. MainStep does the work on its next frame, and IsAreaMove reports true
    /// until then.
    /// </summary>
    public void OnChangeArea()
    {
        mainExec_ = MainExec.AREA_CHANGE;
    }

    /// <summary>
    /// Consumes this frame's pointer flags. A press on a jewel starts jewel mode and returns true.
    /// Any other press starts a hold: it records time and position and starts the camera touch. Two
    /// or more touches cancel the hold, and moving more than 30 units also cancels it. A release
    /// ends the camera touch using the result of IsTouchAction. Wheel scroll and camera update run
    /// on every call that does not return early.
    /// </summary>
    private bool MainTouch()
    {
        if (pointerDown_)
        {
            pointerDown_ = false;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();

            var jewelLayer = 1 << LayerMask.NameToLayer(ConstData.jewelLayerName);

            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, jewelLayer))
            {
                mainField_.TouchDanceJewelDrop(hit.transform.gameObject);
                jewelGetMode_ = true;
                return true;
            }

                pointerHold_ = true;
                touchStartTime_ = Time.time;
                holdInteriorType_ = InteriorType.NONE;
                holdInteriorIndex_ = 0;
                holdInteriorTime_ = 0f;
                touchStartPosition_ = Util.GetTouchPosition2D();
                cameraMove.TouchStart();
        }

        // Multi-touch never counts as a tap or long press, because the hold and its start time are
        // cleared.
        if (2 <= Input.touchCount)
        {
            pointerHold_ = false;
            touchStartTime_ = 0f;
        }

        if (pointerUp_)
        {
            pointerUp_ = false;
            pointerHold_ = false;
            // TouchEnd receives true when the release triggered no tap action.
            cameraMove.TouchEnd(!IsTouchAction());
        }

        if (pointerHold_)
        {
            float distance = Vector2.Distance(touchStartPosition_, Util.GetTouchPosition2D());
            if (30f < distance)
            {
                pointerHold_ = false;
            }
        }

        cameraMove.WheelScroll();
        cameraMove.Update();

        return false;
    }

    /// <summary>
    /// Drops every pending pointer flag and jewel mode, so MainTouch does not process a food pickup
    /// touch a second time.
    /// </summary>
    private void ScreenTouchReset()
    {
        pointerUp_ = false;
        pointerDown_ = false;
        pointerHold_ = false;
        jewelGetMode_ = false;
    }

    /// <summary>
    /// UI callbacks only set flags. MainTouch, or the update action registered by MoveInteriorExec,
    /// consumes them on the coroutine side.
    /// </summary>
    public void onScreenPointerDown()
    {
        pointerDown_ = true;
    }

    public void onScreenPointerUp()
    {
        pointerUp_ = true;
    }

    /// <summary>
    /// Touching created food starts a hold exactly like a screen press, so MainTouch records the
    /// start time and position that OnCreatedFoodTouchUp later checks.
    /// </summary>
    public void OnCreatedFoodTouchDown()
    {
        pointerDown_ = true;
    }

    /// <summary>
    /// A release farther than TOUCH_COVER_LENGTH from the start, or later than TOUCH_COVER_TIME
    /// after it, counts as a camera drag and stops there. Example: a release 0.3 seconds after the
    /// start and 12 units away is a tap. The finished item at kitchen_id is then released and
    /// queued for the server.
    /// </summary>
    public void OnCreatedFoodTouchUp(int kitchen_id)
    {
        float distance = Vector2.Distance(touchStartPosition_, Util.GetTouchPosition2D());
        if (TOUCH_COVER_LENGTH < distance || TOUCH_COVER_TIME < Time.time - touchStartTime_)
        {
            cameraMove.TouchEnd(true);
            return;
        }

        if (mainField_.ReleaseFinishedItem(kitchen_id))
        {
            GetKitchenItem(kitchen_id);

            // Anything NextStep finds pending, such as a level up, is requested right away. MAIN
            // needs no request because MainStep is already running.
            var nextStepId = NextStep();
            if (nextStepId != Step.MAIN)
            {
                RequestStep(nextStepId);
            }

            cameraMove.TouchEnd(false);
            ScreenTouchReset();
        }

        cameraMove.TouchEnd(true);
    }

    /// <summary>
    /// Returns true when a short, quick tap triggered an action. The first raycast ignores staff,
    /// wall and floor colliders and acts on the tag of the object it hits. A second raycast,
    /// against the staff layer only, handles characters. A touch past TOUCH_COVER_LENGTH or
    /// TOUCH_COVER_TIME is never an action.
    /// </summary>
    private bool IsTouchAction()
    {
        float distance = Vector2.Distance(touchStartPosition_, Util.GetTouchPosition2D());
        if (TOUCH_COVER_LENGTH < distance)
        {
            return false;
        }

        if (Time.time - touchStartTime_ <= TOUCH_COVER_TIME)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            var layerMask = 0;
            layerMask |= 1 << LayerMask.NameToLayer(ConstData.staffLayerName);
            layerMask |= 1 << LayerMask.NameToLayer(ConstData.WallColliderLayerName);
            layerMask |= 1 << LayerMask.NameToLayer(ConstData.FloorColliderLayerName);
            // Inverting the mask gives every layer except those three.
            layerMask = ~layerMask;

            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
            {
                var obj = hit.collider.gameObject;
                switch (obj.tag)
                {
                    case "Stage":
                        // While a jewel drop exists, a stage tap does nothing here and falls
                        // through to the staff raycast below.
                        if (mainField_.IsExistDanceJewelDrop())
                        {
                            break;
                        }

                        // If a dance skill is playing and has not yet taken effect, tapping the
                        // stage triggers the jewel appearance. It returns false, so the camera
                        // treats the touch as having no action.
                        if (userData_.IsSkillDancePlay() && !userData_.IsEffectedSkillDance())
                        {
                            sound_.PlaySe(Sound.SeID.DANCE_FINISH);
                            // ジュエル出現のトリガー起動
                            mainField_.OnDanceFinishJewel();
                            return false;
                        }

                        return IsTouchStageObject(obj);
                    case "Kitchen":
                        return IsTouchKitchenObject(obj);
                }
            }

            layerMask = 1 << LayerMask.NameToLayer(ConstData.staffLayerName);
            if (Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
            {
                var obj = hit.collider.gameObject;
                switch (obj.tag)
                {
                    case "Chara":
                        return IsTouchChara(obj);
                }
            }

        }

        return false;
    }

    /// <summary>
    /// On a matching birthday, the first unread birthday short story for the character opens.
    /// Otherwise a talk story is picked at random, weighted by each entry's weight, from the list
    /// for the character's level. The level is 1 when the character is not in captureTarget.
    /// Returns false when the object has no Avatar component or the talk list is empty.
    /// </summary>
    private bool IsTouchChara(GameObject obj)
    {
        var script = obj.GetComponent<Avatar>();
        if (null == script)
        {
            return false;
        }

        var charaID = script.chara_id;

        var nowDate = new Date();
        // userData_.birthday is read as month*100+day. For example, 1225 gives month 12 and day
        // 25.
        if (nowDate.Month == userData_.birthday / 100 && nowDate.Day == userData_.birthday % 100)
        {
            // キャラの誕生日
            var birthdayList = masterData_.mShortStory.GetBirthdayList(charaID);
            foreach (var one in birthdayList)
            {
                var storyID = one.story_id;
                if (!userData_.IsReadShortStory(storyID))
                {
                    selectStoryType_ = ConstData.StoryType.SHORT;
                    selectStory_ = storyID;
                    RequestStep(Step.STORY);
                    return true;
                }
            }
        }

        var lv = 1;
        if (userData_.captureTarget.ContainsKey(charaID))
        {
            lv = userData_.captureTarget[charaID].lv;
        }

        var talkList = masterData_.mShortStory.GetTalkList(charaID, lv);
        if (0 < talkList.Count)
        {
            var weightSum = 0;
            foreach (var one in talkList)
            {
                weightSum += one.weight;
            }

            // Weighted pick example: with weights 3, 5 and 2 the sum is 10. A draw of 6 is not
            // below 3, so it becomes 3, which is below 5, and the second entry is chosen.
            var rnd = Util.RandInt(0, weightSum - 1);
            // Fallback used if the walk below ends without a hit.
            var selectID = talkList[0].story_id;

            foreach (var one in talkList)
            {
                if (rnd < one.weight)
                {
                    selectID = one.story_id;
                    break;
                }
                rnd -= one.weight;
            }

            selectStoryType_ = ConstData.StoryType.SHORT;
            selectStory_ = selectID;
            RequestStep(Step.STORY);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Moves the camera target next to the stage, offset by 1 on x and z, then opens the dance
    /// menu. It always reports an action.
    /// </summary>
    private bool IsTouchStageObject(GameObject obj)
    {
        var pos = obj.transform.position;
        mainField_.SetCameraTargetMove(pos.x + 1f, pos.z + 1f, 10);
        RequestStep(Step.DANCE_MENU);

        return true;
    }

    /// <summary>
    /// If the kitchen has a finished item, the item is picked up and queued. A step is requested
    /// only when NextStep finds something other than MAIN; otherwise it returns false and MainStep
    /// keeps running. If nothing is finished, KITCHEN_MENU opens for that kitchen with the camera
    /// moved next to it. Returns false when the object has no FieldItem.
    /// </summary>
    private bool IsTouchKitchenObject(GameObject obj)
    {
        var script = obj.GetComponent<FieldItem>();
        if (null == script)
        {
            return false;
        }

        var kitchenID = script.itemID;
        if (mainField_.ReleaseFinishedItem(kitchenID))
        {
            GetKitchenItem(kitchenID);

            var nextStepId = NextStep();
            if (nextStepId != Step.MAIN)
            {
                RequestStep(nextStepId);
                return true;
            }
        }
        else
        {
            userData_.selectKitchen = kitchenID;
            // Zero means no food material was chosen in advance. OnKitchenOpen, by contrast, sets
            // one.
            userData_.tempSelectFoodMaterial = 0;
            var pos = obj.transform.position;
            mainField_.SetCameraTargetMove(pos.x + 1f, pos.z + 1f, 10);
            sound_.PlaySe(Sound.SeID.OPEN_SCENE);
            RequestStep(Main.Step.KITCHEN_MENU);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tells which object list a long press is tested against.
    /// </summary>
    private enum InteriorType { NONE, SHOP_INTERIOR, SHOP_FLOOR, SHOP_WALL, KITCHEN }
    /// <summary>
    /// The object currently under a long press, given by list type and index, and how long it has
    /// been held. All three reset whenever the press leaves it.
    /// </summary>
    private InteriorType holdInteriorType_;
    private int holdInteriorIndex_;
    private float holdInteriorTime_;

    /// <summary>
    /// Tests the touch against one object list and returns true while a non-stage object is under
    /// it. Holding the same type and index adds Time.deltaTime each frame. Once the total reaches 1
    /// second, the object is removed from the list, its area visuals are rebuilt,
    /// selectInteriorItem_ is set and retFieldObj receives the object. Stage interiors never count
    /// as touched.
    /// </summary>
    private bool IsTouchInterior(ref FieldObject retFieldObj, Vector3 pos, InteriorType type, List<FieldObject> list)
    {
        AreaObject areaObject = mainField_.MainAreaObject();
        // Walls are found by raycasting against the wall collider layer and taking the
        // InteriorWall x and z. The other types convert the world touch position into area-local
        // coordinates instead.
        if (type == InteriorType.SHOP_WALL)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            int layerMask = 1 << LayerMask.NameToLayer(ConstData.WallColliderLayerName);

            if (!Physics.Raycast(ray, out hit, float.PositiveInfinity, layerMask))
            {
                return false;
            }

            var script = hit.collider.gameObject.GetComponent<InteriorWall>();
            if (null == script)
            {
                return false;
            }

            pos = new Vector3(script.x, 0f, script.z);
        }
        else
        {
            areaObject.LocalPosition(ref pos);
        }

        int index = areaObject.TouchObjectIndex(pos, list);
        if (0 <= index)
        {
            var obj = list[index];
            var mInterior = masterData_.mInterior.Get(obj.interior_id);
            if (MInterior.Type.STAGE != mInterior.interior_type)
            {
                // Time counts up only while the same object stays under the finger, and switching
                // objects restarts it at zero. At 60 frames per second, about 60 frames in a row
                // reach the 1 second threshold.
                if (type == holdInteriorType_ && index == holdInteriorIndex_)
                {
                    holdInteriorTime_ += Time.deltaTime;
                }
                else
                {
                    holdInteriorTime_ = 0f;
                }

                holdInteriorType_ = type;
                holdInteriorIndex_ = index;

                if (1f <= holdInteriorTime_)
                {
                    selectInteriorItem_ = obj.interior_id;
                    var temp = obj.obj;
                    var x = obj.pos_x;
                    var z = obj.pos_z;
                    var rotation = obj.rotate;

                    // The object is removed before the area objects are refreshed, so it
                    // disappears from the field while the move editor holds it.
                    list.RemoveAt(index);

                    if (type == InteriorType.SHOP_INTERIOR)
                    {
                        areaObject.UpdateLandObjectRemoveOne(obj.interior_id, x, z, rotation);
                    }
                    else if (type == InteriorType.SHOP_WALL)
                    {
                        areaObject.UpdateWallObject();
                    }
                    else if (type == InteriorType.SHOP_FLOOR)
                    {
                        areaObject.UpdateFloorObject();
                    }

                    retFieldObj = obj;
                }
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs the MoveInterior editor for an object lifted by IsTouchInterior, starting from its old
    /// x, z and rotation. Unless the editor ends with UNDO, the new layout is sent with
    /// UpdateInteriorSet. On success, the returned client orders and client users replace the local
    /// ones, and on error the connect error handler runs.
    /// </summary>
    private IEnumerator MoveInteriorExec(int x, int z, int rotate, GameObject obj)
    {
        // Paused while the layout changes. StartUpdateClientOrderModel below resumes it after
        // seating has been recomputed.
        mainField_.StopUpdateClientOrderModel();

        mainField_.SetActive2D(false);
        AreaObject areaObject = mainField_.MainAreaObject();

        MInterior.One mInterior = masterData_.mInterior.Get(selectInteriorItem_);

        GameObject baseObj = SubScene.Create(SubScene.Name.MoveInterior);
        MoveInterior script = baseObj.GetComponent<MoveInterior>();
        subScenes_.Add(script);

        script.InitObjectExist(areaObject, Camera.main, cameraMove,
            MoveInterior.Mode.EXIST_MOVE, selectInteriorItem_, x, z, rotate, obj);


        // Forwards this scene's pointer-up to the editor on each update while the editor runs. It
        // is removed as soon as the editor's Drive ends.
        SimpleFunc func = () =>
            {
                if (pointerUp_)
                {
                    pointerUp_ = false;
                    script.OnPointerUp();
                }
            };
        updateActions_.Add(func);

        yield return script.Drive();

        updateActions_.Remove(func);

        var status = script.status;
        if((status == MoveInterior.Status.OK))
        {
        }
        else if (status == MoveInterior.Status.CANCEL)
        {
            userData_.haveInterior.Unuse(selectInteriorItem_, 1);
        }

        // The layout may have changed, so the status map is rebuilt and clients' seats are
        // exchanged. Any clients returned in removeList are removed before order updates resume.
        mainField_.CreateStatusMap();
        var removeList = mainField_.ExchangeClientSitSeat();
        if (0 < removeList.Count)
        {
            yield return mainField_.RemoveClient(removeList);
        }
        mainField_.StartUpdateClientOrderModel();


        script.Hide();
        ReleaseSubScene(script);

        if (status != MoveInterior.Status.UNDO)
        {
            SvrConnect connect = SvrConnect.UpdateInteriorSet();
            // Connect(3) allows three retries, as LoginCheck does.
            yield return connect.Connect(3);

            if (connect.result == SvrConnect.Result.SUCCESSED)
            {
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (result == 0)
                {
                    Util.Tr("UPDATE INTERIOR SUCCESSED");

                    userData_.clientOrder.SetOrder(json.getJSON2Array("client"));
                    userData_.SetClientUser(json.getJSON2Array("client_user"));
                }
                else
                {
                    Util.Tr("UPDATE INTERIOR ERROR");
                    Util.Err(string.Format("ms_if result={0}", result));
                    yield return ServerFlag.ConnectError(0);
                }
            }
            else if (connect.result == SvrConnect.Result.FAILED)
            {
                Util.Tr("UPDATE INTERIOR FAILED");
                yield return ServerFlag.ConnectError(0);
            }
        }
        mainField_.SetActive2D(true);
    }

    private int selectInteriorItem_;

    /// <summary>
    /// Follows the same pattern as the other sub-scene steps: create the sub-scene, register it in
    /// subScenes_, wait for its Drive, release it, then let NextStep choose what follows.
    /// </summary>
    private IEnumerator LevelupStep()
    {
        mainField_.SetActive3D(true);
        mainField_.SetActive2D(false);

        GameObject obj = SubScene.Create(SubScene.Name.LevelupEffect);
        LevelupEffect script = obj.GetComponent<LevelupEffect>();
        subScenes_.Add(script);

		yield return script.Drive();
		ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    private IEnumerator DebugMenuStep()
    {
        mainField_.SetActive2D(false);

        GameObject obj = SubScene.Create(SubScene.Name.DebugMenu);
        DebugMenu script = obj.GetComponent<DebugMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void onDebugMenuOpen()
    {
        RequestStep(Step.DEBUG_MENU);
    }

    /// <summary>
    /// The status window and icon scroll are hidden while the menu is open and shown again
    /// afterwards. RequestStep only records the next step, so calling it before restoring them does
    /// not change what runs next.
    /// </summary>
    private IEnumerator KitchenMenuStep()
    {
        mainField_.SetActive2D(true);
        mainField_.SetStatusWindowActive(false);
        mainField_.SetActiveListIconScroll(false);
        mainField_.UpdateCookBadge();

        GameObject obj = SubScene.Create(SubScene.Name.KitchenMenu);
        KitchenMenu script = obj.GetComponent<KitchenMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());

        mainField_.SetStatusWindowActive(true);
        mainField_.SetActiveListIconScroll(true);
    }

    /// <summary>
    /// Used when a kitchen is reached from a food material. The camera moves to the placed kitchen.
    /// If the kitchen's first cook item is already finished, the menu is skipped; otherwise it
    /// opens inline. When the interior is not placed, only the next step is requested.
    /// </summary>
    private IEnumerator KitchenMenuMoveStep()
    {
        var fieldObj = userData_.kitchenSetting.SearchInterior(userData_.tempSelectInterior);
        if (fieldObj == null)
        {
            RequestStep(NextStep());
            yield break;
        }

        // The kitchen's field position is its local position plus the kitchen area's offset. The
        // camera aims 1 unit further on x and z.
        Vector3 pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();

        if (mainField_.isShopSide)
        {
            // From the shop side, the camera moves over to the kitchen area and this step waits
            // for it. Inside the kitchen area, it only retargets.
            yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1f, pos.z + 1f, 1);
        }
        else
        {
            mainField_.SetCameraTargetMove(pos.x + 1f, pos.z + 1f, 10);
        }

        var kitchenID = fieldObj.kitchen_id;

        if (userData_.kitchenItem.ContainsKey(kitchenID))
        {
            // 終了済みがある場合はピックアップが優先
            var cookItem = userData_.kitchenItem[kitchenID].cookItem;

            if (0 < cookItem.Count)
            {
                if (cookItem[0].finished)
                {
                    RequestStep(NextStep());
                    yield break;
                }
            }
        }

        // The menu runs inside this step, so step_ stays KITCHEN_MENU_MOVE while it is open and
        // IsActiveMain returns false.
        yield return KitchenMenuStep();
    }

    /// <summary>
    /// Looks through the kitchens listed for the food material. The first one already placed is
    /// selected and KITCHEN_MENU_MOVE is requested. If none are placed, the first kitchen's
    /// interior is preselected and the interior shop opens. If the material lists no kitchens,
    /// NextStep decides.
    /// </summary>
    public void OnKitchenOpen(int food_material_id)
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        var mFoodMaterial = masterData_.mFoodMaterial.Get(food_material_id);
        // Stays true only when kitchen_ids is empty, because the first loop pass that finds no
        // placed kitchen sets it to false.
        bool isEmptyKitchens = true;
        foreach (var kitchenID in mFoodMaterial.kitchen_ids)
        {
            var mInterior = masterData_.mInterior.SearchKitchen(kitchenID);
            var fieldObj = userData_.kitchenSetting.SearchInterior(mInterior.interior_id);
            if (fieldObj != null)
            {
                userData_.selectKitchen = kitchenID;
                userData_.tempSelectFoodMaterial = food_material_id;
                userData_.tempSelectInterior = mInterior.interior_id;

                RequestStep(Step.KITCHEN_MENU_MOVE);
                return;
            }

            if (isEmptyKitchens)
            {
                userData_.tempSelectInterior = mInterior.interior_id;
                isEmptyKitchens = false;
            }
        }

        if (isEmptyKitchens == false)
        {
            RequestStep(Step.INTERIOR_SHOP);
        } else {
            RequestStep(NextStep());
        }
    }

    /// <summary>
    /// Moves the camera to the selected kitchen without opening a menu. If the kitchen is not
    /// placed, it only requests the next step.
    /// </summary>
    private IEnumerator KitchenMoveStep()
    {
        var kitchenID = userData_.selectKitchen;
        var fieldObj = userData_.kitchenSetting.SearchKitchen(kitchenID);
        if (fieldObj == null)
        {
            RequestStep(NextStep());
            yield break;
        }

        Vector3 pos = fieldObj.LocalPosition() + mainField_.kitchenObject.LocalPosition();

        if (mainField_.isShopSide)
        {
            yield return mainField_.OnCameraMoveInitKitchen(pos.x + 1f, pos.z + 1f, 1);
        }
        else
        {
            mainField_.SetCameraTargetMove(pos.x + 1f, pos.z + 1f, 10);
        }

        RequestStep(NextStep());
    }

    public void OnKitchenMove(int kitchen_id)
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);
        userData_.selectKitchen = kitchen_id;
        RequestStep(Step.KITCHEN_MOVE);
    }

    /// <summary>
    /// The cook menu can hand off to the kitchen move step or the interior shop. Any other status
    /// goes back to NextStep.
    /// </summary>
    private IEnumerator CookMenuStep()
    {
        mainField_.SetActive2D(false);

        GameObject obj = SubScene.Create(SubScene.Name.CookMenu);
        CookMenu script = obj.GetComponent<CookMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        var ResultStatus = script.status;
        ReleaseSubScene(script);

        if (ResultStatus == CookMenu.Status.JUMP_KITCHEN)
        {
            RequestStep(Step.KITCHEN_MENU_MOVE);
        }
        else if (ResultStatus == CookMenu.Status.JUMP_SETTING)
        {
            RequestStep(Step.INTERIOR_SHOP);
        }
        else
        {
            RequestStep(NextStep());
        }
    }

    public void OnCookMenuOpen()
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        userData_.selectFieldObject = null;
        RequestStep(Step.COOK_MENU);
    }

    /// <summary>
    /// -1 means the order menu opens without a specific slot. OnOrderMenuOpen(int) sets a slot
    /// instead.
    /// </summary>
    private int orderSlot_ = -1;

    private IEnumerator OrderMenuStep()
    {
        mainField_.SetActiveTopUI(false);

        bool isShopSide = mainField_.isShopSide;
        if (!isShopSide)
        {
            // 現カメラ座標保存
            mainField_.CameraPositionBackup();
        }

        GameObject obj = SubScene.Create(SubScene.Name.OrderMenu);
        OrderMenu script = obj.GetComponent<OrderMenu>();
        subScenes_.Add(script);
        script.SetOrderSlot(orderSlot_);

        // Started through StartCoroutine, so the menu runs as its own coroutine while this one
        // waits for it to finish.
        yield return StartCoroutine(script.Drive());

        var resultStatus = script.status;
        // The selected user ID is read before the sub-scene is released. JUMP_USER then opens that
        // user's message room through OnMessageOpen.
        int selectUserID = script.selectUserID;

        ReleaseSubScene(script);

        mainField_.SetActiveTopUI(true);

        if (!isShopSide)
        {
            // 注文受は営業中だけの機能はずなので店舗フィールドのカメラ座標に戻して
            // 呼び出し元のKitchenから始まっている場合はKitchenから帰る
            yield return mainField_.OnCameraMoveInitKitchenRestore();
        }

        if (script.status == OrderMenu.Status.JUMP_COOK)
        {
            RequestStep(Step.COOK_MENU);
        }
        else if (script.status == OrderMenu.Status.JUMP_USER)
        {
            OnMessageOpen(selectUserID);
        }
        else
        {
            RequestStep(NextStep());
        }
    }

    public void OnOrderMenuOpen()
    {
        orderSlot_ = -1;
        RequestStep(Step.ORDER_MENU);
    }

    public void OnOrderMenuOpen(int slot)
    {
        orderSlot_ = slot;
        RequestStep(Step.ORDER_MENU);
    }

    private IEnumerator StorageMenuStep()
    {
        mainField_.SetActiveStorage(false);

        GameObject obj = SubScene.Create(SubScene.Name.StorageMenu);
        StorageMenu script = obj.GetComponent<StorageMenu>();
        subScenes_.Add(script);

        yield return script.Drive();

        // The freezer Animator reference is dropped when the storage menu closes. Storage is shown
        // again after the next step is recorded.
        freezerAnim_ = null;

        ReleaseSubScene(script);

        RequestStep(NextStep());
        mainField_.SetActiveStorage(true);
    }

    public void OnStorageMenuOpen()
    {
        RequestStep(Step.STORAGE_MENU);
    }

    /// <summary>
    /// Hides the main UI for the shop. After the shop closes, seating is rebuilt the same way
    /// MoveInteriorExec does it, and clients without seats are removed. The UI is then restored,
    /// and storage is shown again only when not on the shop side.
    /// </summary>
    private IEnumerator InteriorShopStep()
    {
        mainField_.OnCloseMainMenu();
        mainField_.SetActiveStorage(false);
        mainField_.SetTopUIActive(false);
        mainField_.SetStatusWindowActive(false);
        mainField_.SetActiveListIconScroll(false);

        GameObject obj = SubScene.Create(SubScene.Name.InteriorShop);
        InteriorShop script = obj.GetComponent<InteriorShop>();
        subScenes_.Add(script);

        script.SetInit(Camera.main, cameraMove);
        yield return script.Drive();
        ReleaseSubScene(script);

        mainField_.CreateStatusMap();
        var removeList = mainField_.ExchangeClientSitSeat();
        if (0 < removeList.Count)
        {
            yield return StartCoroutine(mainField_.RemoveClient(removeList));
        }
        if(!mainField_.isShopSide) mainField_.SetActiveStorage(true);

        mainField_.SetTopUIActive(true);
        mainField_.SetStatusWindowActive(true);
        mainField_.SetActiveListIconScroll(true);

        RequestStep(NextStep());
    }

    public void OnInteriorShopOpen()
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        // 0 means no interior is preselected, unlike OnKitchenOpen, which preselects a kitchen's
        // interior.
        userData_.tempSelectInterior = 0;
        RequestStep(Step.INTERIOR_SHOP);
    }

    private IEnumerator DanceMenuStep()
    {
        mainField_.SetActive2D(false);

        GameObject obj = SubScene.Create(SubScene.Name.DanceMenu);
        DanceMenu script = obj.GetComponent<DanceMenu>();
        subScenes_.Add(script);

        yield return script.Drive();

        ReleaseSubScene(script);

        mainField_.UpdateUI();
        mainField_.SetActive3D(true);

        RequestStep(NextStep());
    }

    public void onDanceMenuOpen()
    {
        RequestStep(Step.DANCE_MENU);
    }

    /// <summary>
    /// A story_chara_id_ of 0 opens the story menu without a preset character. NextStep or
    /// IsTouchChara fill selectStoryType_ and selectStory_ before STORY runs.
    /// </summary>
    private int story_chara_id_ = 0;
    private int selectStoryType_;
    private int selectStory_;

    private IEnumerator StoryMenuStep()
    {
        mainField_.SetActive3D(true);
        mainField_.SetActive2D(false);

        GameObject obj;
        StoryMenu script;

        obj = SubScene.Create(SubScene.Name.StoryMenu);
        script = obj.GetComponent<StoryMenu>();
        subScenes_.Add(script);

        // ストーリーの調理メニュー非表示
        mainField_.ControlMainMenuDrawing(false);
        script.DiarectCharaID(story_chara_id_);
        yield return script.Drive();
        mainField_.ControlMainMenuDrawing(true);
        ReleaseSubScene(script);
        RequestStep(NextStep());
    }

    public void OnStoryMenuPush()
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        story_chara_id_ = 0;
        RequestStep(Step.STORY_MENU);
    }

    public void OnStoryOpen(int chara_id)
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        story_chara_id_ = chara_id;
        RequestStep(Step.STORY_MENU);
    }

    /// <summary>
    /// use_bg starts as true, so non-short stories and short story IDs not found in the master data
    /// turn the main field camera off. A short story whose use_bg is false keeps the camera on.
    /// </summary>
    private IEnumerator StoryStep()
    {
        bool use_bg = true;

        if (ConstData.StoryType.SHORT == selectStoryType_)
        {
            var one = masterData_.mShortStory.Get(selectStory_);
            if (one != null)
            {
                use_bg = one.use_bg;
            }
        }

        if (use_bg)
        {
            mainField_.SetMainFieldCameraActive(false);
        }

        GameObject obj = SubScene.Create(SubScene.Name.Story);
        Story script = obj.GetComponent<Story>();
        subScenes_.Add(script);

        script.SetStory(selectStoryType_, selectStory_);
        yield return script.Drive();

        ReleaseSubScene(script);

        RequestStep(NextStep());

        if (use_bg)
        {
            mainField_.SetMainFieldCameraActive(true);
        }
    }

    private IEnumerator CharaDetailStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.CharaDetail);
        CharaDetail script = obj.GetComponent<CharaDetail>();
        subScenes_.Add(script);

        mainField_.SetActive3D(false);
        mainField_.SetActive2D(false);

        yield return script.Drive();

        ReleaseSubScene(script);

        // Staff models are rebuilt with CreateStaff before the 3D and 2D field are shown again.
        yield return mainField_.CreateStaff();

        mainField_.SetActive3D(true);
        mainField_.SetActive2D(true);

        RequestStep(NextStep());
    }

    public void OnCharaDetail()
    {
        RequestStep(Step.CHARA_DETAIL);
    }

    private IEnumerator DeckStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.CardDeckMenu);
        CardDeckMenu script = obj.GetComponent<CardDeckMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);
        
        yield return mainField_.CreateStaff();

        RequestStep(NextStep());
    }

    public void OnDeckOpen()
    {
        RequestStep(Step.DECK);
    }

    private IEnumerator GrowDeckStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.CardGrowDeck);
        CardGrowDeck script = obj.GetComponent<CardGrowDeck>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        yield return mainField_.CreateStaff();

        RequestStep(NextStep());
    }

    public void OnGrowDeckOpen()
    {
        RequestStep(Step.GROW_DECK);
    }

    private IEnumerator GachaStep()
    {
        // Waits one frame before the gacha sub-scene is created.
        yield return null;
        GameObject obj = SubScene.Create(SubScene.Name.Gacha);
        Gacha script = obj.GetComponent<Gacha>();
        subScenes_.Add(script);

        mainField_.SetMainFieldCameraActive(false);
        yield return script.Drive();
        mainField_.SetMainFieldCameraActive(true);

        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnCardGachaOpen()
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        RequestStep(Step.GACHA);
    }

    /// <summary>
    /// Serves both ROOM_VR and ROOM_AR and tells them apart by step_. The shop and kitchen objects
    /// are deleted before the room opens and are reloaded afterwards with LoadAfterAnotherShop.
    /// </summary>
    private IEnumerator RoomVRStep()
    {
        mainField_.ResetAllArea();
        mainField_.shopObject.DeleteObject();
        mainField_.kitchenObject.DeleteObject();

        mainField_.SetActive2D(false);
        mainField_.SetActive3D(false);

        GameObject obj = SubScene.Create(SubScene.Name.RoomVR);
        RoomVR script = obj.GetComponent<RoomVR>();
        subScenes_.Add(script);

        if (step_ == Step.ROOM_AR)
        {
            script.SetARMode();
        }

        yield return script.Drive();

        ReleaseSubScene(script);

        mainField_.OnCloseMainMenu();
        mainField_.SetActive3D(true);

        yield return StartCoroutine(mainField_.LoadAfterAnotherShop());

        RequestStep(NextStep());
    }

    public void OnRoomVROpen()
    {
        RequestStep(Step.ROOM_VR);
    }

    public void OnRoomAROpen()
    {
        RequestStep(Step.ROOM_AR);
    }

    private IEnumerator GiftStep()
    {
    	GameObject obj = SubScene.Create(SubScene.Name.Gift);
    	Gift script = obj.GetComponent<Gift>();
    	subScenes_.Add(script);

    	yield return script.Drive();
    	ReleaseSubScene(script);
    	
    	mainField_.UpdateUI();

    	RequestStep(NextStep());
    }

    public void OnGiftOpen()
    {
    	RequestStep(Step.GIFT);
    }

    private IEnumerator LoginBonusStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.LoginBonus);
        LoginBonus script = obj.GetComponent<LoginBonus>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnLoginBonusOpen()
    {
        RequestStep(Step.LOGIN_BONUS);
    }

    private IEnumerator MissionStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.MissionMenu);
        MissionMenu script = obj.GetComponent<MissionMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnMissionOpen()
    {
        RequestStep(Step.MISSION);
    }

    private IEnumerator MissionClearsStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.MissionClear);
        MissionClear script = obj.GetComponent<MissionClear>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    private IEnumerator MypageStep()
    {
        // A copy of the equipped avatar map taken before the screen opens. The player model is
        // rebuilt once if any equipped value differs afterwards.
        var before = new Dictionary<int, int>(userData_.equipPlayerAvatar);

        mainField_.SetMainFieldCameraActive(false);

        GameObject obj = SubScene.Create(SubScene.Name.Mypage);
        Mypage script = obj.GetComponent<Mypage>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        mainField_.SetMainFieldCameraActive(true);

        foreach (var iter in userData_.equipPlayerAvatar)
        {
            if (before[iter.Key] != iter.Value)
            {
                mainField_.ReleasePlayer();
                yield return mainField_.CreatePlayer();
                break;
            }
        }

        RequestStep(NextStep());
    }

    public void OnMypageOpen()
    {
        RequestStep(Step.MYPAGE);
    }

    private IEnumerator AvatarStep()
    {
        // Same check as MypageStep: the copy is compared after the closet closes, and one changed
        // value is enough to recreate the player.
        var before = new Dictionary<int, int>(userData_.equipPlayerAvatar);

        mainField_.SetMainFieldCameraActive(false);

        GameObject obj = SubScene.Create(SubScene.Name.Closet);
        var script = obj.GetComponent<Closet>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        mainField_.SetMainFieldCameraActive(true);

        foreach (var iter in userData_.equipPlayerAvatar)
        {
            if (before[iter.Key] != iter.Value)
            {
                mainField_.ReleasePlayer();
                yield return mainField_.CreatePlayer();
                break;
            }
        }

        RequestStep(NextStep());
    }

    public void OnAvatarOpen()
    {
        RequestStep(Step.AVATAR);
    }

    private IEnumerator FriendStep()
    {
        mainField_.SetActive2D(false);

        GameObject obj = SubScene.Create(SubScene.Name.FriendMenu);
        FriendMenu script = obj.GetComponent<FriendMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnFriendOpen()
    {
        RequestStep(Step.FRIEND);
    }

    /// <summary>
    /// OnMessageOpen() sets this to the player's own user_id, and the overload sets it to another
    /// user's.
    /// </summary>
    private int messageRoomUserID_ = 0;

    /// <summary>
    /// Tears down the shop the same way RoomVRStep does, then reloads it with LoadAfterAnotherShop
    /// after the message room closes.
    /// </summary>
    private IEnumerator MessageStep()
    {
        mainField_.SetActive2D(false);
        mainField_.SetActive3D(false);
        mainField_.ResetAllArea();
        mainField_.shopObject.DeleteObject();
        mainField_.kitchenObject.DeleteObject();

        GameObject obj = SubScene.Create(SubScene.Name.MessageRoom);
        MessageRoom script = obj.GetComponent<MessageRoom>();
        subScenes_.Add(script);

        mainField_.SetMainFieldCameraActive(false);

        script.SetUserID(messageRoomUserID_);
        yield return script.Drive();

        mainField_.SetMainFieldCameraActive(true);

        ReleaseSubScene(script);

        mainField_.SetActive3D(true);

        yield return mainField_.LoadAfterAnotherShop();

        RequestStep(NextStep());
    }

    public void OnMessageOpen()
    {
        sound_.PlaySe(Sound.SeID.OPEN_SCENE);

        messageRoomUserID_ = userData_.user_id;
        RequestStep(Step.MESSAGE);
    }

    public void OnMessageOpen(int user_id)
    {
        messageRoomUserID_ = user_id;
        RequestStep(Step.MESSAGE);
    }

    private IEnumerator EventDetailStep()
    {
        mainField_.SetMainFieldCameraActive(false);

        GameObject obj = SubScene.Create(SubScene.Name.EventDetail);
        EventDetail script = obj.GetComponent<EventDetail>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        mainField_.SetMainFieldCameraActive(true);

        mainField_.SetActive3D(true);
        // After the event screen, the 3D field is switched back on, staff are rebuilt and the UI
        // is refreshed.
        yield return mainField_.CreateStaff();

        mainField_.UpdateUI();

        RequestStep(NextStep());
    }

    public void OnEventDetailOpen()
    {
        RequestStep(Step.EVENT_DETAIL);
    }

    private IEnumerator OptionStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.OptionMenu);
        OptionMenu script = obj.GetComponent<OptionMenu>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnOptionOpen()
    {
        RequestStep(Step.OPTION);
    }

    private IEnumerator TradeDialogStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
        TradeDialog script = obj.GetComponent<TradeDialog>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnTradeDialogOpen()
    {
        RequestStep(Step.BUY_MONEY);
    }

    private IEnumerator PaymentDialogStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
        PaymentDialog script = obj.GetComponent<PaymentDialog>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnPaymentDialogOpen()
    {
        RequestStep(Step.BUY_DIA);
    }

    private IEnumerator NoticeStep()
    {
        GameObject obj = SubScene.Create(SubScene.Name.NoticeDialog);
        NoticeDialog script = obj.GetComponent<NoticeDialog>();
        subScenes_.Add(script);

        yield return script.Drive();
        ReleaseSubScene(script);

        RequestStep(NextStep());
    }

    public void OnNoticeOpen()
    {
        RequestStep(Step.NOTICE);
    }

    /// <summary>
    /// Pending pickups, mapping kitchen id to count. GetKitchenConnect sends and clears them.
    /// </summary>
    private Dictionary<int, int> getKitchenItems_ = new Dictionary<int, int>();

    /// <summary>
    /// Picking up the same kitchen twice before a send gives that kitchen a count of 2.
    /// </summary>
    private void GetKitchenItem(int kitchen_id)
    {
        if (getKitchenItems_.ContainsKey(kitchen_id))
        {
            getKitchenItems_[kitchen_id]++;
        }
        else
        {
            getKitchenItems_[kitchen_id] = 1;
        }
    }

    /// <summary>
    /// This timestamp is refreshed every frame while the queue is empty, so the send waits until 10
    /// Util.DateTimeSecond units have passed since the last empty frame. Example: the queue is
    /// empty at 100 and an item arrives at 101; nothing is sent until now reaches 110, and items
    /// added meanwhile join the same batch.
    /// </summary>
    private long kitchneConnectWait_ = 0;
    private IEnumerator CheckGetKitchenConnect()
    {
        while (true)
        {
            if (0 < getKitchenItems_.Count)
            {
                long now = Util.DateTimeSecond();
                if (now < kitchneConnectWait_ + 10L)
                {
                    yield return null;
                    continue;
                }

                yield return GetKitchenConnect();
            }
            kitchneConnectWait_ = Util.DateTimeSecond();
            yield return null;
        }
    }

    /// <summary>
    /// A lock shared by GetKitchenConnect and GetJewelConnect so that only one of their requests is
    /// in flight. Each one waits a frame at a time until the lock is free.
    /// </summary>
    private bool saveConnect_ = false;

    private IEnumerator GetKitchenConnect()
    {
        // An empty queue sends nothing and does not take the lock.
        if(getKitchenItems_.Count == 0)
        {
            yield break;
        }

        while (saveConnect_)
        {
            yield return null;
        }
        saveConnect_ = true;

        SvrConnect connect = SvrConnect.GetFoodMat(getKitchenItems_);
        // Cleared as soon as the request is built and before it is sent, so pickups made while it
        // is pending go into the next batch.
        getKitchenItems_.Clear();

        yield return connect.Connect();

        if (connect.result == SvrConnect.Result.SUCCESSED)
        {
            JSON2Object json = connect.GetResponceJson();
            int result = json.getInt("result");
            if (result == 0)
            {
                Util.Tr("GET FOOD MAT SUCCESSED");

                // On success, the server's client orders and client users replace the local data,
                // and then CheckEmpty runs on the new orders.
                userData_.clientOrder.SetOrder(json.getJSON2Array("client"));
                userData_.SetClientUser(json.getJSON2Array("client_user"));
                userData_.clientOrder.CheckEmpty();
            }
            else
            {
                Util.Tr("GET FOOD MAT ERROR");
                Util.Err(string.Format("ms_if result={0}", result));
                yield return ServerFlag.ConnectError(0);
            }
        }
        else
        {
            Util.Tr("GET FOOD MAT FAILED");
            yield return ServerFlag.ConnectError(0);
        }
        saveConnect_ = false;
    }

    /// <summary>
    /// Pending jewels keyed by ConstData.JewelString(1, size), with a count per key.
    /// </summary>
    private Dictionary<string, int> getJewels_ = new Dictionary<string, int>();

    public void GetJewel(int size)
    {
        var jewel = ConstData.JewelString(1, size);

        if (getJewels_.ContainsKey(jewel))
        {
            getJewels_[jewel]++;
        }
        else
        {
            getJewels_[jewel] = 1;
        }
    }

    /// <summary>
    /// Same timing rule as kitchneConnectWait_, applied to the jewel queue.
    /// </summary>
    private long jewelConnectWait_ = 0;
    private IEnumerator CheckGetJewelConnect()
    {
        while (true)
        {
            if (0 < getJewels_.Count)
            {
                long now = Util.DateTimeSecond();
                if (now < jewelConnectWait_ + 10L)
                {
                    yield return null;
                    continue;
                }

                yield return GetJewelConnect();
            }
            jewelConnectWait_ = Util.DateTimeSecond();
            yield return null;
        }
    }

    private IEnumerator GetJewelConnect()
    {
        if (getJewels_.Count == 0)
        {
            yield break;
        }

        while (saveConnect_)
        {
            yield return null;
        }
        saveConnect_ = true;

        SvrConnect connect = SvrConnect.DanceCollect(getJewels_);
        // Cleared before the request is sent, as in GetKitchenConnect, so jewels touched during
        // the request wait for the next batch.
        getJewels_.Clear();

        yield return connect.Connect();

        if (connect.result == SvrConnect.Result.SUCCESSED)
        {
            JSON2Object json = connect.GetResponceJson();
            int result = json.getInt("result");
            if (result == 0)
            {
                Util.Tr("GET JEWEL SUCCESSED");
            }
            else
            {
                Util.Tr("GET JEWEL ERROR");
                Util.Err(string.Format("ms_if result={0}", result));
                yield return ServerFlag.ConnectError(0);
            }
        }
        else
        {
            Util.Tr("GET JEWEL FAILED");
            yield return ServerFlag.ConnectError(0);
        }
        saveConnect_ = false;
    }

    /// <summary>
    /// Each loginbonus entry's id and day are added to userData_, which NextStep then checks
    /// through IsExistLoginBonus. If the array is missing, nothing is added.
    /// </summary>
    private IEnumerator LoginCheck()
    {
        SvrConnect connect = SvrConnect.MypageCheck();
        yield return connect.Connect(3);			// リトライ3

        if (connect.result == SvrConnect.Result.SUCCESSED)
        {
            JSON2Object json = connect.GetResponceJson();
            int result = json.getInt("result");
            if (result == 0)
            {
                Util.Tr("MYPAGE CHECK SUCCESSED");
                JSON2Array loginbonus = json.getJSON2Array("loginbonus");
                if(loginbonus != null)
                {
                    for (int i = 0; i < loginbonus.size(); i++)
                    {
                        JSON2Object itr = loginbonus.getJSON2Object(i);
                        int loginbonus_id = itr.getInt("loginbonus_id");
                        int day = itr.getInt("day");
                        userData_.AddLoginBonus(loginbonus_id, day);
                    }
                }
            }
            else
            {
                Util.Tr("MYPAGE CHECK ERROR");
                Util.Err(string.Format("ms_if result={0}", result));
                yield return ServerFlag.ConnectError(0);
            }
        }
        else
        {
            Util.Tr("MYPAGE CHECK FAILED");
            yield return ServerFlag.ConnectError(0);
        }
    }

    /// <summary>
    /// Runs only when the number of orders differs from ClientCount. It first sends the interior
    /// settings and stores the returned orders, then cancels every order at index client_count or
    /// above. Example: with client_count 3 and 5 orders, the slots of orders[3] and orders[4] are
    /// cancelled. With fewer orders than client_count, no slots are listed and it ends after the
    /// settings update.
    /// </summary>
    private IEnumerator UpdateClientCount()
    {
        int client_count = userData_.ClientCount();
        if(userData_.clientOrder.orders.Count == client_count)
        {
            yield break;
        }

        // 設定変更だけ
        {
            SvrConnect connect = SvrConnect.UpdateInteriorSet();
            yield return connect.Connect(3);

            if (connect.result == SvrConnect.Result.SUCCESSED)
            {
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (result == 0)
                {
                    Util.Tr("UPDATE INTERIOR SET SUCCESSED");

                    userData_.clientOrder.SetOrder(json.getJSON2Array("client"));
                    userData_.SetClientUser(json.getJSON2Array("client_user"));
                }
                else
                {
                    Util.Tr("UPDATE INTERIOR SET ERROR");
                    Util.Err(string.Format("ms_if result={0}", result));
                    yield return ServerFlag.ConnectError(0);
                }
            }
            else
            {
                Util.Tr("UPDATE INTERIOR SET FAILED");
                yield return ServerFlag.ConnectError(0);
            }
        }
        // 注文キャンセルするためにスロットをリスト化
        {
            List<int> slots = new List<int>();
            // Reads the order list as refreshed by the settings response above.
            for (int i = client_count; i < userData_.clientOrder.orders.Count; i++)
            {
                slots.Add(userData_.clientOrder.orders[i].slot);
            }

            if (slots.Count <= 0)
            {
                yield break;
            }

            SvrConnect connect = SvrConnect.OrderCancel(slots);
            yield return connect.Connect();

            if (connect.result == SvrConnect.Result.SUCCESSED)
            {
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (result == 0)
                {
                    Util.Tr("ORDER CANCEL SUCCESSED");

                    userData_.clientOrder.SetOrder(json.getJSON2Array("client"));
                    userData_.SetClientUser(json.getJSON2Array("client_user"));
                }
                else
                {
                    Util.Tr("ORDER CANCEL ERROR");
                    Util.Err(string.Format("ms_if result={0}", result));
                    yield return ServerFlag.ConnectError(0);
                }
            }
            else
            {
                Util.Tr("ORDER CANCEL FAILED");
                yield return ServerFlag.ConnectError(0);
            }
        }
        
    }

    private Animator freezerAnim_;

    private Vector3 cameraPosBack_;
    private Vector3 cameraAngBack_;
    private float cameraSizeBack_;

    /// <summary>
    /// Restores the camera snapshot taken in Awake.
    /// </summary>
    public void onResetCamera()
    {
        Camera.main.transform.position = cameraPosBack_;
        Camera.main.transform.eulerAngles = cameraAngBack_;
        Camera.main.orthographicSize = cameraSizeBack_;
    }

    /// <summary>
    /// True while the main field's 3D layer is active.
    /// </summary>
    public bool isActClient
    {
        get
        {
            return mainField_.IsActive3D();
        }
    }

    /// <summary>
    /// The steps counted as the main screen are MAIN, KITCHEN_MENU, INTERIOR_SHOP and STORAGE_MENU.
    /// KITCHEN_MENU_MOVE is not one of them, even while it shows the kitchen menu.
    /// </summary>
    public bool IsActiveMain
    {
        get
        {
            return step_ == Step.MAIN || step_ == Step.KITCHEN_MENU ||
                step_ == Step.INTERIOR_SHOP || Step.STORAGE_MENU == step_;
        }
    }

    public bool IsAreaMove()
    {
        return MainExec.AREA_CHANGE == mainExec_;
    }

    /// <summary>
    /// Only resuming does anything. A version check starts unless one is already running, which
    /// isVersionCheck tracks.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
        }
        else if (!isVersionCheck)
        {
            StartCoroutine(VersionCheck());
        }
    }

    private bool isVersionCheck;

    /// <summary>
    /// Retries every 0.5 seconds until the server answers with result 0, then sets the Date base
    /// time from server_time. Any other outcome, including a failed connection, loops again.
    /// </summary>
    private IEnumerator VersionCheck()
    {
        isVersionCheck = true;
        while (true)
        {
            SvrConnect connect = SvrConnect.VersionCheck();
            yield return connect.Connect(3);
            if (connect.result == SvrConnect.Result.SUCCESSED)
            {
                JSON2Object json = connect.GetResponceJson();
                var result = json.getInt("result");
                if (result == 0)
                {
                    Util.Tr("VERSION CHECK SUCCESSED");

                    string server_time = json.getString("server_time");
                    Date.SetBaseTime(server_time);

                    break;
                }
            }

            yield return new WaitForSeconds(0.5f);
        }
        isVersionCheck = false;
    }

    /// <summary>
    /// Runs the tutorial sub-scene, then the same login, client count and gift setup that InitStep
    /// runs. In tutorial debug mode it shows a dialog, requests the title scene and then yields
    /// forever, so nothing after it runs before the scene changes.
    /// </summary>
    private IEnumerator TutorialDrive()
    {
        {
            GameObject obj = SubScene.Create(SubScene.Name.Tutorial);
            Tutorial script = obj.GetComponent<Tutorial>();
            subScenes_.Add(script);

            yield return script.Drive();
            ReleaseSubScene(script);
        }

        if (DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE))
        {
            GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
            SimpleDialog script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);
            script.SetText("チュートリアル終了", new string[] { "デバッグはここまでです", "タイトルに戻ります" });

            yield return script.Drive();
            ReleaseSubScene(script);
            main_.RequestScene(Scene.TITLE);

            while (true)
            {
                yield return null;
            }

        }

        // Same order as InitStep, so NextStep sees loaded login bonuses and reconciled orders when
        // it picks the first step.
        yield return LoginCheck();
        yield return UpdateClientCount();
        yield return userData_.GiftCheck();

        // 裏でごそっと獲得対策
        StartCoroutine(CheckGetKitchenConnect());

        StartCoroutine(CheckGetJewelConnect());

        mainField_.StartUpdateClientOrderModel();

        step_ = NextStep();

    }

}
}
