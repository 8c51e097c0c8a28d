/*
 * Runs the gift box screen as a coroutine-driven sub-scene. It loads UI layouts from a gift
 * archive, asks user data to refresh the gift list, then loops on a top screen whose buttons write
 * a command field that the loop reads once per frame. Receiving sends the chosen ids to the server
 * and shows a confirmation dialog built from the ids the server returned; those gifts are then
 * dropped from user data and the list is rebuilt. The history view fetches past gifts and shows
 * them on its own layer. Each list reuses a fixed pool of row objects, whose fill callback maps a
 * data index onto a pooled row, and icons come through a per-type texture cache that Release
 * empties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UIO;
using ConstValue = jp_co_norterix_data.ConstValue;
using JSON2Array = jp_co_norterix_data.JSON2Array;
using JSON2Object = jp_co_norterix_data.JSON2Object;

namespace VelteRo
{
	public class Gift : SubScene
	{
		//
		//	Master Data
		//
		private MasterData masterData_ = null;

		//
		//	Material Data
		//
		private MaterialData materialData_ = null;

		//
		//	User Data
		//
		private UserData userData_ = null;

		//
		//	Private Member
		//
		private enum TextureType {
			/// <summary>
			/// Each value indexes one inner dictionary of cacheTextures_. MAX is only the count
			/// that Awake loops to, so a new type has to sit before it.
			/// </summary>
			MONEY = 0,
			DIA,
			CARD,
			AVATAR,
			INTERIOR,
			FOOD,
			FOOD_MATERIAL,
			ITEM,
			EVENT_STORY,
			VOICE,
			STILL,

			MAX
		}
		/// <summary>
		/// The outer key is a TextureType value. The inner key is the id handed to the icon loader:
		/// a master icon index for money, dia and voice, an interior model id, or otherwise the
		/// gift's item id. GetGiftIcon fills it lazily.
		/// </summary>
		private Dictionary<int, Dictionary<int, Texture>> cacheTextures_ = new Dictionary<int, Dictionary<int, Texture>>();

		//
		//	Sound
		//
		private Sound sound_ = null;

		//
		//	Member
		//
		private List<SubScene> subScenes_ = new List<SubScene>();
		/// <summary>
		/// Frees any sub-scene still registered, such as the tutorial story if the screen is
		/// released while that story plays.
		/// </summary>
		private void ReleaseSubScenes()
		{
            SubScene.ReleaseSubScene(subScenes_);
		}

		//
		//	General
		//
		private GameObject	canvas_ = null;

		private CanvasScaler	uiCanvasScaler_ = null;
		private RectTransform	uioTopLayer_ = null;
		private RectTransform	uioDialogLayer_ = null;
		private RectTransform	uioTraceLayer_ = null;
		private GameObject		uioPrefab_ = null;
		private Sprite			defaultSprite_ = null;

		/// <summary>
		/// Holds the .uio binaries keyed by file name together with the shared texture set; every
		/// LoadBinary and Setup call in this class reads from it.
		/// </summary>
		private UIOZipArchive	uio_gift_archive_ = null;
		private UIOHelper		uio_gift_top_ = null;
		private UIOHelper		uio_gift_dialog_1_ = null;
		private UIOHelper		uio_gift_dialog_2_ = null;
		private UIOHelper		uio_gift_trace_ = null;

		/// <summary>
		/// Each connect coroutine invokes its callback exactly once on every path, success or
		/// failure, so the wait loops that depend on these callbacks always end.
		/// </summary>
		private delegate void GiftListCallback(bool isSucceeded);
		private delegate void ReceiveGiftCallback(bool isSucceeded, List<int> receive_ids);
		private delegate void ReceiveGiftHistoryCallback(bool isSucceeded, Dictionary<int, GiftItem> gift_histories);

		//
		//	Variable
		//
		private class GiftInfo
		{
			public int id;
			public string name;
			public Texture texture;
			public int number;
			/// <summary>
			/// On top-list rows, a year of 2038 or later switches the row to the layout without
			/// date numbers; history rows always print this date.
			/// </summary>
			public Date limit;
			/// <summary>
			/// describe1 and describe2 are the first two parts of the gift comment split at '|'.
			/// </summary>
			public string describe1;
			public string describe2;
		};

		//
		//	Step : Top
		//
		private enum TopExec {
			/// <summary>
			/// Button listeners write this value and TopStep consumes it on its next frame; NONE
			/// means there is no pending command.
			/// </summary>
			NONE = 0,

			BACK,
			TRACE,
			RECIEVE,
		}
		private TopExec topExec_ = TopExec.NONE;

		/// <summary>
		/// Ids the server confirmed in the latest receive. The ReceiveGift callback fills it,
		/// InitConfirmRecieveGift reads it, and TopStep clears it after removing those gifts.
		/// </summary>
		private List<int>		receivedIds_ = new List<int>();
		/// <summary>
		/// -1 means receive every listed gift; otherwise it is an index into giftBoxListInfos_,
		/// captured by the row button that was clicked.
		/// </summary>
		private int				receiveGiftIndex_ = -1;
		private SavingScrollObject giftBoxScrollObj_ = null;
		private GameObject giftBoxListScrollBarObj_ = null;
		private Scrollbar giftBoxScrollBar_ = null;
		private List<GameObject> giftBoxListObjs_ = new List<GameObject>();
		private List<UIOHelper> giftBoxListUIOs_ = new List<UIOHelper>();
		private List<GiftInfo> giftBoxListInfos_ = new List<GiftInfo>();
		private List<Button> giftReciveButtons_ = new List<Button>();
		private List<Button> giftReciveButtons2_ = new List<Button>();
		/// <summary>
		/// Layout state per pooled row: -1 unknown, 0 dated layout, 1 undated layout. The fill
		/// callback only calls ChangeSpotTag when the wanted state differs.
		/// </summary>
		private List<int> giftPattern_ = new List<int> ();

		//
		//	Step : Confirm Recieve Gift
		//
		private enum ConfirmReceivedGiftExec {
			NONE = 0,

			CLOSE,
		};
		/// <summary>
		/// The dialog's two close buttons and its OK button all set CLOSE; ConfirmRecieveGiftStep
		/// polls the value.
		/// </summary>
		private ConfirmReceivedGiftExec		confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.NONE;

		private SavingScrollObject receivedGiftListScrollObj_ = null;
		private GameObject receivedGiftListScrollBarObj_ = null;
		private Scrollbar receivedGiftListScrollBar_ = null;
		private List<GameObject> receivedGiftListObjs_ = new List<GameObject>();
		private List<UIOHelper> receivedGiftListUIOs_ = new List<UIOHelper>();
		private List<GiftInfo> receivedGiftListInfos_ = new List<GiftInfo>();

		/// <summary>
		/// Whichever of dialog 1 or dialog 2 is currently shown, or null when no dialog is open;
		/// FinishConfirmRecieveGift checks it before releasing spots.
		/// </summary>
		private UIOHelper uio_gift_dialog_ = null;

		//
		//	Step : Trace
		//
		private enum TraceExec {
			NONE = 0,

			CLOSE,
		};
		private TraceExec		traceExec_ = TraceExec.NONE;

		/// <summary>
		/// Filled by the history callback in TraceStep, then turned into traceListInfos_ by
		/// InitTrace.
		/// </summary>
		private Dictionary<int, GiftItem> traceGiftHistories_ = new Dictionary<int, GiftItem>();
		private SavingScrollObject traceListScrollObj_ = null;
		private GameObject traceListScrollBarObj_ = null;
		private Scrollbar traceListScrollBar_ = null;
		private List<GameObject> traceListObjs_ = new List<GameObject>();
		private List<UIOHelper> traceListUIOs_ = new List<UIOHelper>();
		private List<GiftInfo> traceListInfos_ = new List<GiftInfo>();

		new private void Awake()
		{
			// If the root is not booted, this only starts the boot and returns, so every data
			// field stays null.
			if( Root.IsRootBoot() == false ){
				Root.RootBoot();
				return;
			}

			masterData_ = MasterData.Get();
			materialData_ = MaterialData.Get();
			userData_ = UserData.Get();

			sound_ = Sound.Get();

			//
			//	Set Cameras
			//
			Transform camera = transform.Find("Camera");

			// Unity draws cameras in ascending depth order, so adding the largest existing depth
			// to this camera's own depth makes the UI camera draw after those cameras.
			float fDepth = Util.LargestCameraDepth();
			Rect fPortRect = Util.ScreenViewPort();

			Camera UICamera = camera.Find("UICamera").GetComponent<Camera>();
			UICamera.depth = UICamera.depth + fDepth;
			UICamera.rect = fPortRect;

			canvas_ = transform.Find("UICanvas").gameObject;

			uiCanvasScaler_ = canvas_.GetComponent<CanvasScaler>();
			uioTopLayer_ = canvas_.transform.Find("UIOTopLayer").GetComponent<RectTransform>();
			uioDialogLayer_ = canvas_.transform.Find("UIODialogLayer").GetComponent<RectTransform>();
			uioTraceLayer_ = canvas_.transform.Find("UIOTraceLayer").GetComponent<RectTransform>();

			// Creates one inner dictionary per TextureType below MAX. GetGiftIcon and Release
			// index these without checks, so this has to run before either of them.
			for( int i = 0; i < (int)TextureType.MAX; ++ i ){
				cacheTextures_[i] = new Dictionary<int, Texture>();
			}
		}

		/// <summary>
		/// Teardown order: sub-scenes first, then any open dialog, then the UIO helpers. Cached
		/// icons are handed back by key to the MaterialData release method that matches their type.
		/// The object is deactivated, not destroyed.
		/// </summary>
		public override void Release()
		{
			ReleaseSubScenes();
			FinishConfirmRecieveGift();
			ReleaseUIO();

			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.MONEY] ) {
				materialData_.ReleaseCommonIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.DIA] ) {
				materialData_.ReleaseCommonIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.CARD] ) {
				materialData_.ReleaseCardIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.AVATAR] ) {
				materialData_.ReleaseAvatarIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.INTERIOR] ) {
				materialData_.ReleaseInteriorIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.FOOD_MATERIAL] ) {
				materialData_.ReleaseFoodAfterIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.ITEM] ) {
				materialData_.ReleaseItemIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.EVENT_STORY] ) {
				materialData_.ReleaseEventStoryIcon(item.Key);
			}
			foreach( KeyValuePair<int, Texture> item in cacheTextures_[(int)TextureType.STILL] ) {
				materialData_.ReleaseCharaStillThumbnail(item.Key);
			}

			// Clearing after the release drops the references, so a later GetGiftIcon loads the
			// icon again instead of returning a texture that was already released.
			foreach( KeyValuePair<int, Dictionary<int, Texture>> item in cacheTextures_ ) {
				item.Value.Clear();
			}

            gameObject.SetActive(false);
        }

		/// <summary>
		/// Plays the gift tutorial story to its end and then frees it.
		/// </summary>
		private IEnumerator Tutorial_Gift()
		{
			GameObject obj = SubScene.Create(SubScene.Name.Story);
			Story script = obj.GetComponent<Story>();
			// The story stays in subScenes_ while it plays so that ReleaseSubScenes can free it if
			// the screen goes away mid-story; it is removed here once Drive completes and it has
			// been released.
			subScenes_.Add(script);
			script.SetStory(ConstData.StoryType.SHORT, masterData_.mUtility.tutorial_gift_story, false, 0);
			yield return script.Drive();
			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		/// <summary>
		/// Returns false only when the archive cannot be created. A file name missing from the
		/// archive makes the dictionary indexer throw KeyNotFoundException. The top layer stays
		/// visible; the dialog and trace layers stay hidden until their steps turn them on.
		/// </summary>
		private bool LoadUIO() {
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();
			uio_gift_archive_ = UIOZipDataHolder.CreateGiftUI();
			if (uio_gift_archive_ == null)
				return false;

			string scriptName = "";

			Dictionary<string, byte[]> archive = uio_gift_archive_.archive;
			Texture[] textures = uio_gift_archive_.textures;

			scriptName = "gift_top.uio";
			uio_gift_top_ = UIOHelper.LoadBinary(scriptName, archive[scriptName], uiCanvasScaler_, uioTopLayer_, uioPrefab_, false);
			uio_gift_top_.Setup(textures);

			scriptName = "gift_dialog_1.uio";
			uio_gift_dialog_1_ = UIOHelper.LoadBinary(scriptName, archive[scriptName], uiCanvasScaler_, uioDialogLayer_, uioPrefab_, false);
			uio_gift_dialog_1_.Setup(textures);

			scriptName = "gift_dialog_2.uio";
			uio_gift_dialog_2_ = UIOHelper.LoadBinary(scriptName, archive[scriptName], uiCanvasScaler_, uioDialogLayer_, uioPrefab_, false);
			uio_gift_dialog_2_.Setup(textures);

			scriptName = "gift_trace.uio";
			uio_gift_trace_ = UIOHelper.LoadBinary(scriptName, archive[scriptName], uiCanvasScaler_, uioTraceLayer_, uioPrefab_, false);
			uio_gift_trace_.Setup(textures);

			uioDialogLayer_.gameObject.SetActive(false);
			uioTraceLayer_.gameObject.SetActive(false);

			return true;
		}

		private void ReleaseUIO() {
			UIOHelper.Release(ref uio_gift_top_);
			UIOHelper.Release(ref uio_gift_dialog_1_);
			UIOHelper.Release(ref uio_gift_dialog_2_);
			UIOHelper.Release(ref uio_gift_trace_);
		}

		/// <summary>
		/// Stops with no UI if LoadUIO fails. Otherwise it waits for the gift list refresh and then
		/// runs TopStep until the user closes the screen.
		/// </summary>
		override public IEnumerator Drive()
		{
			if (LoadUIO() == false)
				yield break;

			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);

			// The callback clears the flag whether or not the refresh succeeded, so a failed
			// refresh still reaches TopStep, which then shows whatever userData_.giftItem already
			// holds.
			bool _is_running = true;
			yield return GiftList(
				delegate(bool isSucceeded) {
					_is_running = false;
				}
			);

			while( _is_running ){ yield return null; }

			yield return TopStep();
		}

		//
		//	Step : Top
		//
		private IEnumerator TopStep()
		{
			// Resets the command before InitTop attaches the listeners, so a value left over from
			// an earlier run cannot fire at once.
			topExec_ = TopExec.NONE;
			InitTop();

			// The tutorial plays only when its story id is positive and the user has not read it
			// yet, so it appears once per user.
			int gift_story = masterData_.mUtility.tutorial_gift_story;
			if( 0 < gift_story && userData_.IsReadShortStory(gift_story) == false ){
				yield return Tutorial_Gift();
			}

			// Polls once per frame. BACK ends the step; TRACE and RECIEVE run nested coroutines,
			// so the top list ignores further commands until those coroutines return.
			while( true ){
				if( topExec_ != TopExec.NONE ){
					if( topExec_ == TopExec.BACK ){
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} else if( topExec_ == TopExec.TRACE ){
						yield return TraceStep();

					} else if( topExec_ == TopExec.RECIEVE ){
						sound_.PlaySe(Sound.SeID.BUTTON);

						bool		_is_running = true;
						bool		_is_succeeded = true;
						List<int>	request_receive_ids = new List<int>();

						// -1 requests every listed id. An index within range requests that single
						// gift. An index past the end leaves the request empty.
						if( receiveGiftIndex_ == -1 ){
							foreach( GiftInfo item in giftBoxListInfos_ ){
								request_receive_ids.Add(item.id);
							}
						} else if( receiveGiftIndex_  < giftBoxListInfos_.Count ){
							request_receive_ids.Add(giftBoxListInfos_[receiveGiftIndex_].id);
						}

						// Cleared before the request so that the callback's AddRange holds only
						// this response's ids.
						receivedIds_.Clear();
						yield return ReceiveGift(
							request_receive_ids,
							delegate(bool isSucceeded, List<int> receive_ids) {
								_is_succeeded = isSucceeded;
								receivedIds_.AddRange(receive_ids);
								_is_running = false;
							}
						);

						while( _is_running ){ yield return null; }

						if( _is_succeeded == true ){
							// Runs before RemoveGift because InitConfirmRecieveGift looks the ids
							// up in giftBoxListInfos_ and userData_.giftItem. The flag chooses the
							// dialog: 5 requested and 5 returned shows dialog 1, while 5 requested
							// and 3 returned shows dialog 2. A failed receive skips the dialog and
							// leaves the list as it was.
							yield return ConfirmRecieveGiftStep(request_receive_ids.Count == receivedIds_.Count);

							foreach( int receivedId in receivedIds_ ){
								userData_.RemoveGift(receivedId);
							}
							receivedIds_.Clear();
							RebuildGiftList();
						}
					}
					// Reset after every handled command so the same command does not run again on
					// the next frame.
					topExec_ = TopExec.NONE;
				}
				yield return null;
			}

			FinishTop();
		}

		/// <summary>
		/// Builds the top screen: two close buttons, history and receive-all buttons, the sorted
		/// gift data, the scroll view with its bar, and a pool of row objects. giftBoxListInfos_ is
		/// appended to here, not cleared, so this relies on FinishTop having emptied it.
		/// </summary>
		private void InitTop()
		{
			Button button;
			button = UIHelper.CreateButton(uio_gift_top_.CreateSpotObject("bt_leftclose"));
			button.onClick.AddListener(delegate() {
				topExec_ = TopExec.BACK;
			});
			button = UIHelper.CreateButton(uio_gift_top_.CreateSpotObject("bt_rightclose"));
			button.onClick.AddListener(delegate() {
				topExec_ = TopExec.BACK;
			});

			UIOButton trace_button;
			trace_button = UIHelper.CreateUIOButton(uio_gift_top_, "btn_recei_his", 0, 1);
			trace_button.onClick.AddListener(delegate() {
				topExec_ = TopExec.TRACE;
			});
			UIOButton receive_all = UIHelper.CreateUIOButton(uio_gift_top_, "btn_recei_all", 0, 1);
			receive_all.onClick.AddListener(delegate() {
				receiveGiftIndex_ = -1;
				topExec_ = TopExec.RECIEVE;
			});

			foreach( KeyValuePair<int, GiftItem> item in userData_.giftItem ){
				giftBoxListInfos_.Add(CreateGiftInfo(item.Key, item.Value));
			}
			// Sorting by ascending id gives a stable row order whatever order the user-data
			// dictionary enumerates in.
			giftBoxListInfos_.Sort((GiftInfo lhs, GiftInfo rhs) => {
				return lhs.id - rhs.id;
			});

			// The scroll area spot sets the view size and position. The first two row spots give
			// the padding and spacing between rows.
			UIOSpot uioGiftBox_Area = uio_gift_top_.FindSpot("scroll_area");
			UIOSpot uioGiftBox_1 = uio_gift_top_.FindSpot("spot_present_1");
			UIOSpot uioGiftBox_2 = uio_gift_top_.FindSpot("spot_present_2");
			giftBoxScrollObj_ = new SavingScrollObject(uioTopLayer_, (float)uioGiftBox_Area.m_width, (float)uioGiftBox_Area.m_height);
			giftBoxScrollObj_.Position(uioGiftBox_Area.m_x, -uioGiftBox_Area.m_y);
			giftBoxScrollObj_.NormalizedPosition(1.0f);

			// Padding is the first row's offset inside the area, and spacing is the gap from the
			// bottom of row 1 to the top of row 2. For example, with the area at y=100, row 1 at
			// y=120 with height 80 and row 2 at y=210, padding_y is 20 (22 once the 2 is added)
			// and spacingY is 210 - 200 = 10.
			int padding_x = uioGiftBox_1.m_x - uioGiftBox_Area.m_x;
			int padding_y = uioGiftBox_1.m_y - uioGiftBox_Area.m_y;
			int spacingY = uioGiftBox_2.m_y - (uioGiftBox_1.m_y + uioGiftBox_1.m_height);
			giftBoxScrollObj_
				.Padding(padding_x, padding_x, padding_y + 2, padding_y + 2)
				.Spacing(spacingY);

			// These six spots only supply geometry to SetScrollBarAuto; disabling them afterwards
			// leaves the built Scrollbar as the bar that is shown.
			UIOSpot bar_body = uio_gift_top_.FindSpot("img00004");
			UIOSpot bar_body_handle = uio_gift_top_.FindSpot("img00005");
			UIOSpot bar_body_tag_xc = uio_gift_top_.FindSpot("img00006");
			UIOSpot bar_body_tag_xs = uio_gift_top_.FindSpot("img00007");
			UIOSpot bar_body_tag_yc = uio_gift_top_.FindSpot("img00008");
			UIOSpot bar_body_tag_ys = uio_gift_top_.FindSpot("img00009");
			giftBoxListScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioTopLayer_, uio_gift_top_.m_uioScene, bar_body, bar_body_handle, bar_body_tag_xc, bar_body_tag_xs, bar_body_tag_yc, bar_body_tag_ys);
			giftBoxScrollBar_ = giftBoxListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			bar_body.m_isEnable = false;
			bar_body_handle.m_isEnable = false;
			bar_body_tag_xc.m_isEnable = false;
			bar_body_tag_xs.m_isEnable = false;
			bar_body_tag_yc.m_isEnable = false;
			bar_body_tag_ys.m_isEnable = false;

			Dictionary<string, byte[]> archive = uio_gift_archive_.archive;
			Texture[] textures = uio_gift_archive_.textures;

			string file = string.Empty;
			SavingScrollItem.SavingScrollItemFunc func = null;
			file = "gift_top_2.uio";
			// Row fill callback: index selects one of the pooled rows and its buttons, and count
			// selects the gift in giftBoxListInfos_.
			func = delegate(int index, int count) {
				GameObject obj = giftBoxListObjs_[index];
				UIOHelper uio = giftBoxListUIOs_[index];
				GiftInfo info = giftBoxListInfos_[count];
                Button receive_button = giftReciveButtons_[index];
                Button receive_button_2 = giftReciveButtons2_[index];

				uio.SetTexture("dummy_dia", info.texture);
				uio.SetText("txt_pres_title", info.name);
				// Shows at least 1: a gift whose number is 0 displays as 1.
				uio.SetNumber("num_exist", Util.LargeOf<int>(1, info.number), 99999);
				uio.SetText("txt_pres_desc_1", info.describe1);
				uio.SetText("txt_pres_desc_2", info.describe2);

				// Gifts with a limit year of 2038 or later use the layout that hides the date and
				// the second receive button, and dated gifts use the other layout. Each row
				// carries both buttons, and only the one in use is enabled.
				if( (2038 <= info.limit.Year) == true ) {
					if( giftPattern_[index] != 1 )
					{
						uio.ChangeSpotTag("ctl_receive", 1);
						uio.ChangeSpotTag("btn_receive", 3);
						uio.ChangeSpotTag("btn_receive_2", 0);
						giftPattern_[index] = 1;
					}

                    receive_button.enabled = false;
					receive_button_2.enabled = true;
					// Pooled rows are refilled with different gifts, so old listeners are removed
					// first; otherwise one click would also fire the previous gift's handler.
					receive_button_2.onClick.RemoveAllListeners();
					receive_button_2.onClick.AddListener(delegate() {
						// count is captured when the row is filled, so the click receives the gift
						// the row shows at that moment.
						receiveGiftIndex_ = count;
						topExec_ = TopExec.RECIEVE;
					});
				} else {
					if( giftPattern_[index] != 0 )
					{
						uio.ChangeSpotTag("ctl_receive", 0);
						uio.ChangeSpotTag("btn_receive", 0);
						uio.ChangeSpotTag("btn_receive_2", 3);
						giftPattern_[index] = 0;
					}

					uio.SetNumber("num_year", info.limit.Year, 9999);
					uio.SetNumber("num_month", info.limit.Month, 99);
					uio.SetNumber("num_day", info.limit.Day, 99);
                    receive_button_2.enabled = false;
					receive_button.enabled = true;
					receive_button.onClick.RemoveAllListeners();
					receive_button.onClick.AddListener(delegate() {
						receiveGiftIndex_ = count;
						topExec_ = TopExec.RECIEVE;
					});
				}
			};
			// A fixed pool of seven row objects, named "1" to "7", whatever the number of gifts;
			// the scroll object refills them through func.
			for( int i = 0; i < 7; ++ i ){
				GameObject newItem = new GameObject();
				RectTransform newItemRectTransform = newItem.AddComponent<RectTransform>();
				newItem.name = (i + 1).ToString();

				UIOHelper newItemUIO = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, newItemRectTransform, uioPrefab_, false);

				newItemUIO.Setup(textures);
				newItemUIO.SetScrollPosition(720.0f);

				giftReciveButtons_.Add(UIHelper.CreateUIOButton(newItemUIO, "btn_receive", 0, 1));
				giftReciveButtons2_.Add(UIHelper.CreateUIOButton(newItemUIO, "btn_receive_2", 0, 1));

				giftBoxScrollObj_.AddObject(newItem, newItemUIO.m_width, newItemUIO.m_height, func);

				giftBoxListObjs_.Add(newItem);
				giftBoxListUIOs_.Add(newItemUIO);
				giftPattern_.Add (-1);
			}

			giftBoxScrollObj_.SetScrollBar(giftBoxScrollBar_);
			// Passes the number of gift records; the pooled row count above does not depend on it.
			giftBoxScrollObj_.ObjectCommit(giftBoxListInfos_.Count);

			uio_gift_top_.Update();
		}

		/// <summary>
		/// Destroys the rows and clears every pooled list and pattern entry. InitTop appends to
		/// these lists and the fill callback indexes them by position, so leftovers would misalign
		/// the next build.
		/// </summary>
		private void FinishTop()
		{
			SavingScrollObject.Release(ref giftBoxScrollObj_);
			foreach( GameObject item in giftBoxListObjs_ ) {
				Util.DestroyGameObject(item);
			}
			giftBoxListObjs_.Clear();
			UIOHelper.Release(giftBoxListUIOs_);
			giftBoxListInfos_.Clear();
			giftReciveButtons_.Clear();
			giftReciveButtons2_.Clear();
			giftPattern_.Clear();

			Util.DestroyGameObject(giftBoxListScrollBarObj_);
			giftBoxListScrollBarObj_ = null;
			giftBoxScrollBar_ = null;

			uio_gift_top_.ReleaseSpotArea();
		}

		/// <summary>
		/// Rereads user data after gifts are removed and keeps the same sort. The scroll value is
		/// saved before Resize and restored after it, so the view stays where the user left it.
		/// </summary>
		private void RebuildGiftList()
		{
			giftBoxListInfos_.Clear();
			foreach( KeyValuePair<int, GiftItem> item in userData_.giftItem ){
				giftBoxListInfos_.Add(CreateGiftInfo(item.Key, item.Value));
			}
			giftBoxListInfos_.Sort((GiftInfo lhs, GiftInfo rhs) => {
				return lhs.id - rhs.id;
			});

			float value = giftBoxScrollObj_.ScrollValue();
			giftBoxScrollObj_.Resize(giftBoxListInfos_.Count, 0.0f);
			giftBoxScrollObj_.ScrollValue(value);
			// Rows may now show different gifts, so every pattern is marked unknown to force each
			// row to apply its tags again on the next fill.
			for (int i = 0; i < giftPattern_.Count; i++)
				giftPattern_ [i] = -1;
		}

		//
		//	Step : Confirm Recieve Gift
		//
		private IEnumerator ConfirmRecieveGiftStep(bool isAllReceived)
		{
			// Same polling pattern as TopStep; only CLOSE ends the step, and teardown follows at
			// once.
			confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.NONE;
			InitConfirmRecieveGift(isAllReceived);

			while( true ){
				if( confirmReceivedGiftExec_ != ConfirmReceivedGiftExec.NONE ){
					if( confirmReceivedGiftExec_ == ConfirmReceivedGiftExec.CLOSE ){
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.NONE;
				}
				yield return null;
			}

			FinishConfirmRecieveGift();
		}

		/// <summary>
		/// Shows dialog 1 when every requested gift was received and dialog 2 otherwise, and builds
		/// a scrolling list of the received gifts inside the chosen dialog.
		/// </summary>
		private void InitConfirmRecieveGift(bool isAllReceived)
		{
			{
				if( isAllReceived == true ){
					uio_gift_dialog_1_.SetActive(true);
					uio_gift_dialog_2_.SetActive(false);
				} else {
					uio_gift_dialog_1_.SetActive(false);
					uio_gift_dialog_2_.SetActive(true);
				}
			}
			uioDialogLayer_.gameObject.SetActive(true);
			uio_gift_dialog_ = isAllReceived == true ? uio_gift_dialog_1_ : uio_gift_dialog_2_;

			Button button;
			button = UIHelper.CreateButton(uio_gift_dialog_.CreateSpotObject("bt_leftclose"));
			button.onClick.AddListener(delegate() {
				confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.CLOSE;
			});
			button = UIHelper.CreateButton(uio_gift_dialog_.CreateSpotObject("bt_rightclose"));
			button.onClick.AddListener(delegate() {
				confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.CLOSE;
			});

			// Each received id is first looked up among the listed gifts. If it is not listed, it
			// is rebuilt from userData_.giftItem; an id found in neither is only logged and left
			// out of the dialog.
			foreach( int id in receivedIds_ ){
				GiftInfo giftInfo = giftBoxListInfos_.Find((GiftInfo arg) => {
					return arg.id == id;
				});

				if( giftInfo != null ){
					receivedGiftListInfos_.Add(giftInfo);
				} else {
					Debug.Log("@@@@@ [ InitConfirmRecieveGift ] Unexpected Gift Received. id = " + id);

					if( userData_.giftItem.ContainsKey(id) == true ){
						GiftItem gift_item = userData_.giftItem[id];
						receivedGiftListInfos_.Add(CreateGiftInfo(id, gift_item));
					}
				}
			}
			receivedGiftListInfos_.Sort((GiftInfo lhs, GiftInfo rhs) => {
				return lhs.id - rhs.id;
			});

			// Same layout derivation as the top list, but using the active dialog's own spots and
			// the dialog layer.
			UIOSpot uioGiftBox_Area = uio_gift_dialog_.FindSpot("scroll_area");
			UIOSpot uioGiftBox_1 = uio_gift_dialog_.FindSpot("spot_present_1");
			UIOSpot uioGiftBox_2 = uio_gift_dialog_.FindSpot("spot_present_2");
			receivedGiftListScrollObj_ = new SavingScrollObject(uioDialogLayer_, (float)uioGiftBox_Area.m_width, (float)uioGiftBox_Area.m_height);
			receivedGiftListScrollObj_.Position(uioGiftBox_Area.m_x, -uioGiftBox_Area.m_y);
			receivedGiftListScrollObj_.NormalizedPosition(1.0f);

			int padding_x = uioGiftBox_1.m_x - uioGiftBox_Area.m_x;
			int padding_y = uioGiftBox_1.m_y - uioGiftBox_Area.m_y;
			int spacingY = uioGiftBox_2.m_y - (uioGiftBox_1.m_y + uioGiftBox_1.m_height);
			receivedGiftListScrollObj_
				.Padding(padding_x, padding_x, padding_y + 2, padding_y + 2)
				.Spacing(spacingY);

			UIOSpot bar_body = uio_gift_dialog_.FindSpot("img00010");
			UIOSpot bar_body_handle = uio_gift_dialog_.FindSpot("img00011");
			UIOSpot bar_body_tag_xc = uio_gift_dialog_.FindSpot("img00012");
			UIOSpot bar_body_tag_xs = uio_gift_dialog_.FindSpot("img00013");
			UIOSpot bar_body_tag_yc = uio_gift_dialog_.FindSpot("img00014");
			UIOSpot bar_body_tag_ys = uio_gift_dialog_.FindSpot("img00015");
			receivedGiftListScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioDialogLayer_, uio_gift_dialog_.m_uioScene, bar_body, bar_body_handle, bar_body_tag_xc, bar_body_tag_xs, bar_body_tag_yc, bar_body_tag_ys);
			receivedGiftListScrollBar_ = receivedGiftListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			bar_body.m_isEnable = false;
			bar_body_handle.m_isEnable = false;
			bar_body_tag_xc.m_isEnable = false;
			bar_body_tag_xs.m_isEnable = false;
			bar_body_tag_yc.m_isEnable = false;
			bar_body_tag_ys.m_isEnable = false;

			Dictionary<string, byte[]> archive = uio_gift_archive_.archive;
			Texture[] textures = uio_gift_archive_.textures;

			string file = string.Empty;
			SavingScrollItem.SavingScrollItemFunc func = null;
			file = "gift_dialog_3.uio";
			// Dialog rows show only the name and the count; the count shows at least 1, as on the
			// top list.
			func = delegate(int index, int count) {
				GameObject obj = receivedGiftListObjs_[index];
				UIOHelper uio = receivedGiftListUIOs_[index];
				GiftInfo info = receivedGiftListInfos_[count];

				uio.SetText("txt_present", info.name);
				uio.SetNumber("num_present", Util.LargeOf<int>(1, info.number), 99999);
			};
			// A pool of eight rows for the dialog list.
			for( int i = 0; i < 8; ++ i ){
				GameObject newItem = new GameObject();
				RectTransform newItemRectTransform = newItem.AddComponent<RectTransform>();
				newItem.name = (i + 1).ToString();

				UIOHelper newItemUIO = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, newItemRectTransform, uioPrefab_, false);

				newItemUIO.Setup(textures);
				newItemUIO.SetScrollPosition(720.0f);

				receivedGiftListScrollObj_.AddObject(newItem, newItemUIO.m_width, newItemUIO.m_height, func);

				receivedGiftListObjs_.Add(newItem);
				receivedGiftListUIOs_.Add(newItemUIO);
			}

			receivedGiftListScrollObj_.SetScrollBar(receivedGiftListScrollBar_);
			receivedGiftListScrollObj_.ObjectCommit(receivedGiftListInfos_.Count);

			// The OK button closes the dialog in the same way as the two close buttons.
			GameObject closeButton = uio_gift_dialog_.CreateSpotObject("btn_ok");
			Button okButton = UIHelper.CreateButton(closeButton);
			okButton.onClick.AddListener(delegate() {
				confirmReceivedGiftExec_ = ConfirmReceivedGiftExec.CLOSE;
			});

			uio_gift_dialog_.Update();
		}

		/// <summary>
		/// Also runs from Release when no dialog is open; the null check skips ReleaseSpotArea in
		/// that case. The dialog layer is hidden again on exit.
		/// </summary>
		private void FinishConfirmRecieveGift()
		{
			SavingScrollObject.Release(ref receivedGiftListScrollObj_);
			foreach( GameObject item in receivedGiftListObjs_ ) {
				Util.DestroyGameObject(item);
			}
			receivedGiftListObjs_.Clear();
			UIOHelper.Release(receivedGiftListUIOs_);
			receivedGiftListInfos_.Clear();

			Util.DestroyGameObject(receivedGiftListScrollBarObj_);
			receivedGiftListScrollBarObj_ = null;
			receivedGiftListScrollBar_ = null;

			if( uio_gift_dialog_ != null ){
				uio_gift_dialog_.ReleaseSpotArea();
			}
			uio_gift_dialog_ = null;
			uioDialogLayer_.gameObject.SetActive(false);
		}

		//
		//	Step : Trace
		//
		private IEnumerator TraceStep()
		{
			// Fetches the history on every open, shows it on the trace layer, and polls until a
			// close button sets CLOSE.
			sound_.PlaySe(Sound.SeID.BUTTON);

			traceExec_ = TraceExec.NONE;
			traceListInfos_.Clear();
			// Cleared so each open shows only the latest fetch.
			traceGiftHistories_.Clear();

			// The callback ignores isSucceeded: a failed request hands back an empty dictionary,
			// so the list opens with no rows. Dictionary.Add throws if an id repeats.
			yield return ReceiveGiftHistory(
				0,
				10,
				delegate(bool isSucceeded, Dictionary<int, GiftItem> gift_histories) {
					foreach( KeyValuePair<int, GiftItem> item in gift_histories ){
						traceGiftHistories_.Add(item.Key, item.Value);
					}
				}
			);

			InitTrace();

			while( true ){
				if( traceExec_ != TraceExec.NONE ){
					if( traceExec_ == TraceExec.CLOSE ){
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					traceExec_ = TraceExec.NONE;
				}
				yield return null;
			}

			FinishTrace();
		}

		/// <summary>
		/// Builds the history view in the same way as the top list but on the trace layer. The rows
		/// follow the enumeration order of traceGiftHistories_, with no sort. Three buttons close
		/// it: two close spots and btn_presentbox.
		/// </summary>
		private void InitTrace()
		{
			uioTraceLayer_.gameObject.SetActive(true);

			Button button;
			button = UIHelper.CreateButton(uio_gift_trace_.CreateSpotObject("bt_leftclose"));
			button.onClick.AddListener(delegate() {
				traceExec_ = TraceExec.CLOSE;
			});
			button = UIHelper.CreateButton(uio_gift_trace_.CreateSpotObject("bt_rightclose"));
			button.onClick.AddListener(delegate() {
				traceExec_ = TraceExec.CLOSE;
			});

			foreach( KeyValuePair<int, GiftItem> item in traceGiftHistories_ ){
				traceListInfos_.Add(CreateGiftInfo(item.Key, item.Value));
			}

			UIOSpot uioTraceListArea = uio_gift_trace_.FindSpot("scroll_area");
			UIOSpot uioTraceList_1 = uio_gift_trace_.FindSpot("spot_present_1");
			UIOSpot uioTraceList_2 = uio_gift_trace_.FindSpot("spot_present_2");
			traceListScrollObj_ = new SavingScrollObject(uioTraceLayer_, (float)uioTraceListArea.m_width, (float)uioTraceListArea.m_height);
			traceListScrollObj_.Position(uioTraceListArea.m_x, -uioTraceListArea.m_y);
			traceListScrollObj_.NormalizedPosition(1.0f);

			int padding_x = uioTraceList_1.m_x - uioTraceListArea.m_x;
			int padding_y = uioTraceList_1.m_y - uioTraceListArea.m_y;
			int spacingY = uioTraceList_2.m_y - (uioTraceList_1.m_y + uioTraceList_1.m_height);
			traceListScrollObj_
				.Padding(padding_x, padding_x, padding_y + 2, padding_y + 2)
				.Spacing(spacingY);

			UIOSpot bar_body = uio_gift_trace_.FindSpot("img00004");
			UIOSpot bar_body_handle = uio_gift_trace_.FindSpot("img00005");
			UIOSpot bar_body_tag_xc = uio_gift_trace_.FindSpot("img00006");
			UIOSpot bar_body_tag_xs = uio_gift_trace_.FindSpot("img00007");
			UIOSpot bar_body_tag_yc = uio_gift_trace_.FindSpot("img00008");
			UIOSpot bar_body_tag_ys = uio_gift_trace_.FindSpot("img00009");
			traceListScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioTraceLayer_, uio_gift_trace_.m_uioScene, bar_body, bar_body_handle, bar_body_tag_xc, bar_body_tag_xs, bar_body_tag_yc, bar_body_tag_ys);
			traceListScrollBar_ = traceListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			bar_body.m_isEnable = false;
			bar_body_handle.m_isEnable = false;
			bar_body_tag_xc.m_isEnable = false;
			bar_body_tag_xs.m_isEnable = false;
			bar_body_tag_yc.m_isEnable = false;
			bar_body_tag_ys.m_isEnable = false;

			Dictionary<string, byte[]> archive = uio_gift_archive_.archive;
			Texture[] textures = uio_gift_archive_.textures;

			string file = string.Empty;
			SavingScrollItem.SavingScrollItemFunc func = null;
			file = "gift_trace_2.uio";
			// History rows print the raw number, with no minimum of 1, and always print the date
			// fields.
			func = delegate(int index, int count) {
				GameObject obj = traceListObjs_[index];
				UIOHelper uio = traceListUIOs_[index];
				GiftInfo info = traceListInfos_[count];

				uio.SetTexture("dummy_dia", info.texture);
				uio.SetText("txt_pres_title", info.name);
				uio.SetNumber("num_exist", info.number, 99999);
				uio.SetNumber("num_year", info.limit.Year, 9999);
				uio.SetNumber("num_month", info.limit.Month, 99);
				uio.SetNumber("num_day", info.limit.Day, 99);
				uio.SetText("txt_pres_desc_1", info.describe1);
				uio.SetText("txt_pres_desc_2", info.describe2);
			};
			for( int i = 0; i < 8; ++ i ){
				GameObject newItem = new GameObject();
				RectTransform newItemRectTransform = newItem.AddComponent<RectTransform>();
				newItem.name = (i + 1).ToString();

				UIOHelper newItemUIO = UIOHelper.LoadBinary(file, archive[file], uiCanvasScaler_, newItemRectTransform, uioPrefab_, false);

				newItemUIO.Setup(textures);
				newItemUIO.SetScrollPosition(720.0f);

				traceListScrollObj_.AddObject(newItem, newItemUIO.m_width, newItemUIO.m_height, func);

				traceListObjs_.Add(newItem);
				traceListUIOs_.Add(newItemUIO);
			}

			traceListScrollObj_.SetScrollBar(traceListScrollBar_);
			traceListScrollObj_.ObjectCommit(traceListInfos_.Count);

			UIOButton close_button = UIHelper.CreateUIOButton(uio_gift_trace_, "btn_presentbox", 0, 1);
			close_button.onClick.AddListener(delegate() {
				traceExec_ = TraceExec.CLOSE;
			});
		}

		/// <summary>
		/// Tears down what InitTrace built and hides the trace layer; the history dictionary is
		/// cleared on the next TraceStep instead.
		/// </summary>
		private void FinishTrace()
		{
			SavingScrollObject.Release(ref traceListScrollObj_);
			foreach( GameObject item in traceListObjs_ ) {
				Util.DestroyGameObject(item);
			}
			traceListObjs_.Clear();
			UIOHelper.Release(traceListUIOs_);
			traceListInfos_.Clear();

			Util.DestroyGameObject(traceListScrollBarObj_);
			traceListScrollBarObj_ = null;
			traceListScrollBar_ = null;
			uioTraceLayer_.gameObject.SetActive(false);
		}

		//
		//	Connect
		//
		private IEnumerator GiftList(GiftListCallback callback)
		{
			// ok becomes true only if GiftCheck invokes the delegate during the wait; otherwise
			// the callback receives false.
			bool ok = false;

			yield return userData_.GiftCheck(delegate() {
				ok = true;
			});

			callback(ok);
		}

		private IEnumerator ReceiveGift(List<int> request_receive_ids, ReceiveGiftCallback callback)
		{
			// The list starts empty so that failure paths still pass a non-null list, which the
			// TopStep callback's AddRange needs.
			List<int> receive_ids = new List<int>();

			SvrConnect connect = SvrConnect.ReceiveGift(request_receive_ids);
			yield return connect.Connect();
			// There are three outcomes: a connection failure, a server result other than 0, and
			// success. Only success changes user data.
			if( connect.result == SvrConnect.Result.SUCCESSED ){
				JSON2Object responce = connect.GetResponceJson();
				int result = responce.getInt("result");

				if( result == 0 ){
					Util.Tr("GIFT LIST SUCCESSED");
					JSON2Array already = responce.getJSON2Array("already");
					JSON2Array past = responce.getJSON2Array("past");
					JSON2Array receive = responce.getJSON2Array("receive");
					// Dia is credited through AddCoin only when add_dia is positive.
					int add_dia = responce.getInt("add_dia");
					if( 0 < add_dia ){
						userData_.AddCoin(add_dia);
					}

					// Each id in "receive" is passed to ReciveGift and collected. These
					// server-confirmed ids, not the requested ones, drive the dialog and the
					// removal in TopStep.
					for( int i = 0; i < receive.size(); ++ i ){
						int id = receive.getInt(i);
						userData_.ReciveGift(id);
						receive_ids.Add(id);
					}

					callback(true, receive_ids);
				} else {
					Util.Tr("GIFT LISTL ERROR");
					callback(false, receive_ids);
				}
			} else {
				Util.Tr("GIFT LIST FAILED");
				callback(false, receive_ids);
			}
		}

		private IEnumerator ReceiveGiftHistory(int offset, int number, ReceiveGiftHistoryCallback callback)
		{
			// Returned empty on failure, so callers can iterate it without a null check.
			Dictionary<int, GiftItem>	gift_histories = new Dictionary<int, GiftItem>();

			SvrConnect connect = SvrConnect.GiftHistory();
			yield return connect.Connect();
			if( connect.result == SvrConnect.Result.SUCCESSED ){
				JSON2Object responce = connect.GetResponceJson();
				int result = responce.getInt("result");

				if( result == 0 ){
					Util.Tr("GIFT HISTORY SUCCESSED");
					JSON2Array gifts = responce.getJSON2Array("gift");

					for( int i = 0; i < gifts.size(); ++ i ){
						JSON2Object gift = gifts.getJSON2Object(i);
						int id = gift.getInt("id");
						int type = gift.getInt("type");
						int item_id = gift.getInt("item_id");
						int num = gift.getInt("num");
						string comment = gift.getString("comment");
						string recved = gift.getString("recved");

						// Each entry's "recved" string is parsed into a Date for the GiftItem.
						// Dictionary.Add throws ArgumentException if the response repeats an id.
						gift_histories.Add(
							id, new GiftItem(type, item_id, num, comment, new Date(recved))
						);
					}

					callback(true, gift_histories);
				} else {
					Util.Tr("GIFT HISTORY ERROR");
					callback(false, gift_histories);
				}
			} else {
				Util.Tr("GIFT HISTORY FAILED");
				callback(false, gift_histories);
			}
		}

		//
		//	Misc
		//
		private GiftInfo CreateGiftInfo(int id, GiftItem gift_item)
		{
			// Builds one display record from a gift: the icon comes from the cache, and the name
			// comes from master data chosen by gift type.
			GiftInfo newInfo = new GiftInfo();

			// A comment "A|B" gives describe1 "A" and describe2 "B". A comment with no '|' gives
			// describe2 empty, and parts after the second are ignored.
			string[] desc = gift_item.comment.Split('|');

			newInfo.id = id;
			newInfo.texture = GetGiftIcon(gift_item);
			newInfo.number = gift_item.num;
			newInfo.limit = gift_item.limit;
			newInfo.describe1 = 0 < desc.Length ? desc[0] : string.Empty;
			newInfo.describe2 = 1 < desc.Length ? desc[1] : string.Empty;

			// A missing master record gives an empty name. A type that matches no case leaves name
			// null. The recipe case appends a fixed suffix to the food name, so a missing recipe
			// yields the suffix alone.
			switch( gift_item.type ){
			case ConstValue.GIFT_TYPE_MONEY:
				newInfo.name = masterData_.mUtility.money_unit_text;
				break;
			case ConstValue.GIFT_TYPE_DIA:
				newInfo.name = masterData_.mUtility.dia_unit_text;
				break;
			case ConstValue.GIFT_TYPE_CARD:
				MCard.One card = masterData_.mCard.Get(gift_item.item_id);
				newInfo.name = null != card ? card.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_AVATAR:
				MAvatar.One avatar = masterData_.mAvatar.Get(gift_item.item_id);
				newInfo.name = null != avatar ? avatar.name : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_INTERIOR:
				MInterior.One interior = masterData_.mInterior.Get(gift_item.item_id);
				newInfo.name = null != interior ? interior.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_FOOD:
				MFood.One food = masterData_.mFood.Get(gift_item.item_id);
				newInfo.name = null != food ? food.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_FOOD_RECIPE:
				MFood.One recipe = masterData_.mFood.Get(gift_item.item_id);
				newInfo.name = (null != recipe ? recipe.Name() : string.Empty) + "のレシピ";
				break;
			case ConstValue.GIFT_TYPE_FOOD_MATERIAL:
				MFoodMaterial.One foodMaterial = masterData_.mFoodMaterial.Get(gift_item.item_id);
				newInfo.name = null != foodMaterial ? foodMaterial.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_ITEM:
				MItem.One item = masterData_.mItem.Get(gift_item.item_id);
				newInfo.name = null != item ? item.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_EVENT_STORY:
				MEventStory.One eventStory = masterData_.mEventStory.Get(gift_item.item_id);
				newInfo.name = null != eventStory ? eventStory.Name() : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_VOICE:
				MCharaVoice.One charaVoice = masterData_.mCharaVoice.Get(gift_item.item_id);
				newInfo.name = null != charaVoice ? charaVoice.name : string.Empty;
				break;
			case ConstValue.GIFT_TYPE_CHARASTILL:
				MCharaStill.One charaStill = masterData_.mCharaStill.Get(gift_item.item_id);
				newInfo.name = null != charaStill ? charaStill.name : string.Empty;
				break;
			}

			return newInfo;
		}

		private Texture GetGiftIcon(GiftItem gift_item)
		{
			// Each branch loads an icon on first use and then serves it from the matching cache.
			// Any null result falls back to the default sprite's texture.
			Texture ret = null;
			switch( gift_item.type ){
			// Money, dia and voice use one icon index from master utility data, so every gift of
			// such a type shares a single cached texture.
			case ConstValue.GIFT_TYPE_MONEY:
				{
					MUtility utility = masterData_.mUtility;
					int index = utility.money_icon;
					if( cacheTextures_[(int)TextureType.MONEY].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.MONEY][index] = materialData_.GetCommonIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.MONEY][index];
				}
				break;
			case ConstValue.GIFT_TYPE_DIA:
				{
					MUtility utility = masterData_.mUtility;
					int index = utility.dia_icon;
					if( cacheTextures_[(int)TextureType.DIA].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.DIA][index] = materialData_.GetCommonIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.DIA][index];
				}
				break;
			case ConstValue.GIFT_TYPE_CARD:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.CARD].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.CARD][index] = materialData_.GetCardIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.CARD][index];
				}
				break;
			case ConstValue.GIFT_TYPE_AVATAR:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.AVATAR].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.AVATAR][index] = materialData_.GetAvatarIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.AVATAR][index];
				}
				break;
			case ConstValue.GIFT_TYPE_INTERIOR:
				{
					// Interior icons are keyed by the master record's model_id, not the item id. A
					// missing master record leaves ret null, so the default texture is used.
					MInterior.One interior = masterData_.mInterior.Get(gift_item.item_id);
					if( null != interior ){
						int index = interior.model_id;
						if( cacheTextures_[(int)TextureType.INTERIOR].ContainsKey(index) == false ){
							cacheTextures_[(int)TextureType.INTERIOR][index] = materialData_.GetInteriorIcon(index);
						}
						ret = cacheTextures_[(int)TextureType.INTERIOR][index];
					}
				}
				break;
			case ConstValue.GIFT_TYPE_FOOD:
			// Food and recipe gifts share the FOOD cache keyed by item id and are loaded through
			// MainField, not MaterialData.
			case ConstValue.GIFT_TYPE_FOOD_RECIPE:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.FOOD].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.FOOD][index] = MainField.Get().GetFoodIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.FOOD][index];
				}
				break;
			case ConstValue.GIFT_TYPE_FOOD_MATERIAL:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.FOOD_MATERIAL].ContainsKey(index) == false ){
                        // Only a non-null sprite is cached, so a missing icon is tried again on
                        // the next call. TryGetValue leaves ret null when nothing was stored.
                        Sprite load = MainField.Get().GetFoodAfterIcon(index);
                        if (null != load)
                        {
                            cacheTextures_[(int)TextureType.FOOD_MATERIAL][index] = load.texture;
                        }
					}
					cacheTextures_[(int)TextureType.FOOD_MATERIAL].TryGetValue(index, out ret);
				}
				break;
			case ConstValue.GIFT_TYPE_ITEM:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.ITEM].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.ITEM][index] = materialData_.GetItemIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.ITEM][index];
				}
				break;
			case ConstValue.GIFT_TYPE_EVENT_STORY:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.EVENT_STORY].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.EVENT_STORY][index] = materialData_.GetEventStoryIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.EVENT_STORY][index];
				}
				break;
			case ConstValue.GIFT_TYPE_VOICE:
				{
					MUtility utility = masterData_.mUtility;
					int index = utility.voice_icon;
					if( cacheTextures_[(int)TextureType.VOICE].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.VOICE][index] = materialData_.GetCommonIcon(index);
					}
					ret = cacheTextures_[(int)TextureType.VOICE][index];
				}
				break;
			case ConstValue.GIFT_TYPE_CHARASTILL:
				{
					int index = gift_item.item_id;
					if( cacheTextures_[(int)TextureType.STILL].ContainsKey(index) == false ){
						cacheTextures_[(int)TextureType.STILL][index] = materialData_.GetCharaStillThumbnail(index);
					}
					ret = cacheTextures_[(int)TextureType.STILL][index];
				}
				break;
			}

			// Also covers a null stored in a cache by an earlier load, so the row never gets a
			// null texture.
			if( null == ret ){
				ret = defaultSprite_.texture;
			}
			return ret;
		}
	}
}
