/*
 * Runs an interior shop screen where the player picks items from tabbed, scrollable lists, drags
 * one onto the shop's floor or walls, places or buys it through a server request, and can resize
 * the shop. Drive calls Init to build and filter the tab list, then Init2 to load the UIO layouts,
 * build the tab strip, start the slide-in animation and the item-list coroutine, and hook map
 * touches. MainStep then polls mainButton_, which UI callbacks set, and hands off to the drag,
 * resize or dialog coroutines. itemIDs_ is rebuilt by CreateItemList and read by the scroll
 * callbacks. selectInterior_ and interiorType_ carry the current choice through placement, saving
 * and rollback, and subScenes_ tracks dialogs that are still open so Release can free them.
 */
using jp_co_norterix_data;
using Ionic.Zlib;
using System.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;

namespace VelteRo
{
	public class InteriorShop : SubScene
	{
		/// <summary>
		/// A pending request written by button and touch callbacks. MainStep handles at most one
		/// per frame and then sets it back to NONE.
		/// </summary>
		enum MainButton
		{
			NONE = 0,
			BACK,
			CATEGORY,
			INTERIOR,
			SIZE,
			ADD_MONEY,
			ADD_DIA,
		}

		/// <summary>
		/// A pending request for ResizeStep, using the same pattern as MainButton. The resize
		/// buttons write it, and the loop handles it once and clears it.
		/// </summary>
		enum ResizeExec
		{
			NONE = 0,
			CANCEL,
			OK,
			ADD_COIN,
			X_PLUS,
			X_MINUS,
			Z_PLUS,
			Z_MINUS,
		}

		/// <summary>
		/// Stays CANCEL until a placement is saved through Save. MainStep and ReleaseInteriorDrag
		/// read it after a drag to decide whether to leave the screen or show the list again.
		/// </summary>
		enum SettingStatus
		{
			CANCEL = 0,
			SET,
		}

		/// <summary>
		/// Holds the sub-scenes (dialogs and the MoveInterior placer) that are open. Each step adds
		/// its sub-scene before driving it and removes it afterwards, so Release only frees the
		/// ones left open by an interrupted coroutine.
		/// </summary>
		private List<SubScene> subScenes_ = new List<SubScene> ();
		private MasterData masterData_ = null;
		private MaterialData materialData_ = null;
		private UserData userData_ = null;
		private MainField mainField_ = null;
		private Sound sound_ = null;

		private GameObject uioPrefab_ = null;
		private Sprite defaultSprite_ = null;

		private CanvasScaler uiCanvasScaler_ = null;
		private RectTransform uiCanvasRect_ = null;
		private RectTransform uio_top_layer_ = null;
		private RectTransform uio_extension_rect_ = null;
		private RectTransform statusRect_ = null;

		private UIOZipArchive uio_top_archive_ = null;
		private UIOHelper uio_top_ = null;
		private UIOHelper uio_extension_ = null;

		private RectTransform moveItemTf_ = null;
		private RawImage moveItemImage_ = null;

		private Camera camera_ = null;
		private CameraMove cameraMove_ = null;
		private AreaObject areaObject_ = null;

		private StatusWindow statusWindow_ = null;

		/// <summary>
		/// Icon textures keyed by interior group id, with plain icons here and on/off pairs in the
		/// next two maps. Missing icons fall back to the default sprite's texture. ReleaseTab gives
		/// back one reference per key.
		/// </summary>
		private Dictionary<int, Texture> groupTextures_ = new Dictionary<int, Texture> ();
		private Dictionary<int, Texture> groupOnTextures_ = new Dictionary<int, Texture> ();
		private Dictionary<int, Texture> groupOffTextures_ = new Dictionary<int, Texture> ();

		/// <summary>
		/// The visible tabs in display order. An index into this list is the tab index used by
		/// selectTabIndex_, tempTabIndex_, CreateItemList and UpdateScrollTab.
		/// </summary>
		private List<MInteriorGroup.One> tabGroup_ = new List<MInteriorGroup.One> ();
		private List<UIOHelper> tabUIOs_ = new List<UIOHelper> ();
		private List<Button> tabButtons_ = new List<Button> ();
		private SavingScrollObject tabScrollObj_ = null;

		private Vector2 mapScrollBeginPos_;
		private float mapScrollBeginTime_;
		private bool isMapScrollTouch_ = false;

		/// <summary>
		/// Static, so the chosen group survives into the next instance of this screen. A value of
		/// -1 means none has been chosen yet, and Init then takes the default tab from master data.
		/// It holds a group id, not a tab index.
		/// </summary>
		private static int selectCategory_ = -1;
		private MainButton mainButton_ = MainButton.NONE;
		private SettingStatus settingStatus_ = SettingStatus.CANCEL;

		/// <summary>
		/// The select* fields hold the committed choice. The temp* fields are written by click
		/// callbacks and copied into the select* fields by MainStep when it handles the request.
		/// </summary>
		private int selectTabIndex_;
		private int tempTabIndex_;
		private int selectIndex_;
		private int tempIndex_;
		private int selectInterior_;

		/// <summary>
		/// The interior ids shown in the current tab, in display order. UpdateInteriorListOne
		/// indexes it by the logical row the scroll asks for.
		/// </summary>
		private List<int> itemIDs_ = new List<int> ();
		/// <summary>
		/// These are parallel lists of the pooled list cells. The same position in itemObjs_ and
		/// itemUIOs_ is the same cell.
		/// </summary>
		private List<GameObject> itemObjs_ = new List<GameObject> ();
		private List<UIOHelper> itemUIOs_ = new List<UIOHelper> ();
		/// <summary>
		/// Item thumbnails keyed by model id, loaded lazily when a cell is bound and released in
		/// ReleaseScroll. InitInteriorDrag reads the dragged item's thumbnail from here.
		/// </summary>
		private Dictionary<int, Texture> itemTextures_ = new Dictionary<int, Texture>();

		private SavingScrollObject scrollObj_ = null;
		/// <summary>
		/// The handle of the running CreateInteriorList coroutine, kept so it can be stopped. The
		/// coroutine sets it back to null when it finishes.
		/// </summary>
		private IEnumerator createInteriorList_ = null;

		private Vector3 touchStartPosition_;
		private Vector3 touchPosition_;
		/// <summary>
		/// Becomes true once the drag image has been shown during an item drag.
		/// </summary>
		private bool showDrugImage_;

		/// <summary>
		/// interiorType_ is the selected item's type, which picks the placement and save path.
		/// changeInterior_ is the id that ChangeInterior replaced, and 0 means nothing was
		/// replaced. It is used for rollback and for returning the old item to stock.
		/// </summary>
		private int interiorType_ = 0;
		private int changeInterior_ = 0;

		/// <summary>
		/// The shop size when resizing began, used to restore the shop on cancel or server failure.
		/// A successful save updates it.
		/// </summary>
		private int shopSizeBackX_ = 0;
		private int shopSizeBackZ_ = 0;
		/// <summary>
		/// consumeMoney_ is the cost of growing beyond the largest size already paid for. costType_
		/// tracks which cost panel is shown: 0 is none, 1 is the price panel and 2 is the
		/// not-enough-money panel.
		/// </summary>
		private int consumeMoney_ = 0;
		private int costType_ = 0;
		private ResizeExec resizeExec_ = ResizeExec.NONE;
		/// <summary>
		/// Keeps ResizeStep looping. It is set in InitResize and cleared only by a successful
		/// UpdateShopSize.
		/// </summary>
		private bool resizeLoop_;

		public InteriorShop ()
		{
		}

		void ReleaseSubScenes ()
		{
			SubScene.ReleaseSubScene (subScenes_);
		}

		/// <summary>
		/// If the root has not been booted, it boots the root and returns at once, leaving every
		/// field null. Otherwise it caches the singletons and finds the UI parts by fixed child
		/// paths, so the prefab hierarchy must keep these names.
		/// </summary>
		void Awake ()
		{
			if (!Root.IsRootBoot ()) {
				Root.RootBoot ();
				return;
			}

			masterData_ = MasterData.Get ();
			materialData_ = MaterialData.Get ();
			userData_ = UserData.Get ();
			mainField_ = MainField.Get ();
			sound_ = Sound.Get ();

			Transform cameraTransform = transform.Find ("Camera");
			float largestDepth = Util.LargestCameraDepth ();

			Rect viewPort = Util.ScreenViewPort ();
			Camera uiCamera = cameraTransform.Find ("UICamera").GetComponent<Camera> ();
			// Adds the largest existing camera depth so this UI camera draws above the others, and
			// fits it to the screen viewport.
			uiCamera.depth += largestDepth;
			uiCamera.rect = viewPort;

			Transform uiCanvasTransform = transform.Find ("UICanvas");
			uiCanvasScaler_ = uiCanvasTransform.GetComponent<CanvasScaler> ();
			uiCanvasRect_ = uiCanvasTransform.GetComponent<RectTransform> ();

			Transform animeMask = uiCanvasTransform.Find ("RectMask");
			uio_top_layer_ = animeMask.Find ("UIO_top").GetComponent<RectTransform> ();
			uio_extension_rect_ = animeMask.Find ("UIO_Extension").GetComponent<RectTransform> ();
			statusRect_ = animeMask.Find ("Status").GetComponent<RectTransform> ();

			moveItemTf_ = animeMask.Find ("InteriorDrag").GetComponent<RectTransform> ();
			moveItemImage_ = moveItemTf_.Find ("Image").GetComponent<RawImage> ();
		}

		/// <summary>
		/// Stops the list-building coroutine first so it cannot touch the scroll after it has been
		/// freed. ReleaseUIO also releases the tab scroll, and any sub-scenes still open are freed
		/// last, before the status window.
		/// </summary>
		public override void Release ()
		{
			ReleaseCreateInterior ();
			ReleaseScroll ();
			ReleaseUIO ();
			ReleaseSubScenes ();
			if (statusWindow_ != null) {
				statusWindow_.Release ();
				statusWindow_ = null;
			}
		}

		/// <summary>
		/// SetInit must have run before this, because Init2 and MainStep use cameraMove_, camera_
		/// and areaObject_. Init runs before Init2 because the layouts and lists need tabGroup_ and
		/// selectTabIndex_. When the area changes here, areaObject_ is fetched again so later steps
		/// edit the new area.
		/// </summary>
		public override IEnumerator Drive ()
		{
			Init ();
			if (selectCategory_ == 4 && mainField_.isShopSide) {
				yield return mainField_.OnChangeArea ();
				areaObject_ = mainField_.MainAreaObject ();
			}
			Init2 ();
			yield return MainStep ();

		}

		//---------------------------------------------------------------------
		void Update ()
		{
			// Runs every frame, even while coroutines wait, so the camera keeps responding to the
			// wheel and drags. It needs cameraMove_ to have been set by SetInit.
			cameraMove_.WheelScroll ();
			cameraMove_.Update ();
		}

		//---------------------------------------------------------------------
		public void SetInit (Camera camera, CameraMove cameraMove)
		{
			// Supplies the camera and camera controller owned by the caller and takes the current
			// area from the main field.
			camera_ = camera;
			cameraMove_ = cameraMove;
			areaObject_ = mainField_.MainAreaObject ();
		}

		//---------------------------------------------------------------------
		private void Init ()
		{
			// When a single item is being placed (tempSelectInterior above 0), only one tab is
			// built, from that item's first group. Otherwise the shop-side or kitchen tab list is
			// used and tabs that would list nothing are dropped.
			if (0 < userData_.tempSelectInterior) {
				MInterior.One mInterior = masterData_.mInterior.Get (userData_.tempSelectInterior);
				tabGroup_ = new List<MInteriorGroup.One> ();
				tabGroup_.Add (masterData_.mInteriorGroup.Get (mInterior.interior_group [0]));
			} else {
				if (mainField_.isShopSide) {
					tabGroup_ = masterData_.mInteriorGroup.GetTabList ();
				} else {
					tabGroup_ = masterData_.mInteriorGroup.GetTabKitchenList ();
				}
				List<MInteriorGroup.One> notExistsList = new List<MInteriorGroup.One> ();
				// アイテムが存在しないTABを表示させない
				MUtility mUtility = masterData_.mUtility;
				// Removal is deferred to after the loop because CreateItemList reads tabGroup_ by
				// index. The all and history tabs are always kept. A favorites tab, if listed,
				// always yields an empty list and is dropped.
				for (int i = 0; i < tabGroup_.Count; i++) {
					if (mUtility.cook_tab_all == tabGroup_ [i].group || mUtility.cook_tab_history == tabGroup_ [i].group) {
						continue;
					}
					CreateItemList (i);
					if (itemIDs_.Count <= 0) {
						notExistsList.Add (tabGroup_ [i]);
					}
				}

				foreach (MInteriorGroup.One notExistsItem in notExistsList) {
					tabGroup_.Remove (notExistsItem);
				}
				// CreateItemList overwrote itemIDs_ for each tab, so it is cleared here.
				// CreateInteriorList rebuilds it for the chosen tab.
				itemIDs_.Clear ();
			}

			// デフォルトで表示するTAB指定
			if (selectCategory_ < 0) {
				selectCategory_ = masterData_.mUtility.default_interior_tab;
			}

			// Looks up the tab whose group matches selectCategory_ and falls back to the first tab
			// if none matches. The category is then rewritten to the group actually chosen. An
			// empty tab list would throw at that lookup.
			selectTabIndex_ = 0;
			for (int i = 0; i < tabGroup_.Count; i++) {
				if (selectCategory_ == tabGroup_ [i].group) {
					selectTabIndex_ = i;
					break;
				}
			}
			selectCategory_ = tabGroup_ [selectTabIndex_].group;
		}

		private void Init2 ()
		{
			LoadUIO ();
			CreateTabScroll ();
			StartCoroutine (ShowListWindow ());
			StartCreateInterior ();
			SetMapScrollTrigger ();
			ResetMapScroll ();
		}

		//---------------------------------------------------------------------
		// UIOの読み込み
		//---------------------------------------------------------------------
		private bool LoadUIO ()
		{
			// Returns false without loading anything when the archive is missing. Every layout
			// used by this screen comes from this one archive.
			uio_top_archive_ = UIOZipDataHolder.CreateMakefoodInterior ();
			if (uio_top_archive_ == null) {
				return false;
			}
			var files = uio_top_archive_.archive;
			var textures = uio_top_archive_.textures;
			uioPrefab_ = UIOHelper.UIOPrefab ();
			defaultSprite_ = Util.LoadDefaultSprite ();

			const string baseUioName = "01_restaurant_top.uio";
			uio_top_ = UIOHelper.LoadBinary (baseUioName, files [baseUioName], uiCanvasScaler_, uio_top_layer_, uioPrefab_, false);
			uio_top_.Setup (textures);
			// Help and extension start in states 0 and 2. MainStep switches them once the slide-in
			// finishes and restores them before hiding.
			uio_top_.ChangeSpotTag ("help_on_off", 0, 0, true);
			uio_top_.ChangeSpotTag ("btn_extension", 2, 0, true);

			const string uioName_extension = "03_interior_extension.uio";
			uio_extension_ = UIOHelper.LoadBinary (uioName_extension, files [uioName_extension], uiCanvasScaler_, uio_extension_rect_, uioPrefab_, true);
			uio_extension_.Setup (textures);
			uio_extension_.SetActive (false);

			statusWindow_ = new StatusWindow (statusRect_, uiCanvasScaler_);
			// The status window's plus buttons only raise requests, and MainStep opens the dialogs
			// on its next frame.
			statusWindow_.SetButtonFunc (StatusWindow.ButtonNo.MONEY_PLUS, () => {
				mainButton_ = MainButton.ADD_MONEY;
			});
			statusWindow_.SetButtonFunc (StatusWindow.ButtonNo.DIA_PLUS, () => {
				mainButton_ = MainButton.ADD_DIA;
			});
			statusWindow_.Update ();

			return true;
		}

		private void ReleaseUIO ()
		{
			// Also releases the tab scroll, so the tab UIOs and buttons are freed together with
			// the top layout.
			UIOHelper.Release (ref uio_top_);
			UIOHelper.Release (ref uio_extension_);
			ReleaseTabScroll ();
		}

		//---------------------------------------------------------------------
		// タブ関連
		//---------------------------------------------------------------------
		private void ReleaseTab ()
		{
			// Gives back one reference per cached group icon, matching the one Get call
			// CreateTabScroll made for each key.
			foreach (KeyValuePair<int, Texture> item in groupTextures_) {
				materialData_.ReleaseInteriorGroupIcon (item.Key, 1);
			}
			groupTextures_.Clear ();

			foreach (KeyValuePair<int, Texture> item in groupOnTextures_) {
				materialData_.ReleaseInteriorGroupOnIcon (item.Key, 1);
			}
			groupOnTextures_.Clear ();

			foreach (KeyValuePair<int, Texture> item in groupOffTextures_) {
				materialData_.ReleaseInteriorGroupOffIcon (item.Key, 1);
			}
			groupOffTextures_.Clear ();
		}

		//---------------------------------------------------------------------
		private void CreateTabScroll ()
		{
			// The tab strip geometry comes from three layout spots. tab_area_1 gives the cell
			// size, the gap between its right edge and tab_area_2 gives the spacing, and its
			// offset from scroll_area_1 gives the padding. For example, spot1.m_x 20, width 100
			// and spot2.m_x 130 give a spacing of 10, and with the scroll area at x 0 the left and
			// right padding is 20.
			Rect scrollRect;
			scrollRect = new Rect ();
			UIO.UIOSpot spotScroll = uio_top_.FindSpot ("scroll_area_1");
			UIO.UIOSpot spot1 = uio_top_.FindSpot ("tab_area_1");
			UIO.UIOSpot spot2 = uio_top_.FindSpot ("tab_area_2");
			scrollRect.x = spot1.m_x;
			scrollRect.y = spot1.m_y;
			scrollRect.width = spot1.m_width;
			scrollRect.height = spot1.m_height;

			tabScrollObj_ = new SavingScrollObject (uio_top_layer_, spotScroll.m_width, spotScroll.m_height, false);
			tabScrollObj_.Position (spotScroll.m_x, -spotScroll.m_y);
			tabScrollObj_.MovementType (UnityEngine.UI.ScrollRect.MovementType.Clamped);
			tabScrollObj_.NormalizedPosition (0f);

			int padding = spot2.m_x - (spot1.m_x + spot1.m_width);
			tabScrollObj_.Spacing (padding);
			int left = spot1.m_x - spotScroll.m_x;
			int top = spot1.m_y - spotScroll.m_y;
			tabScrollObj_.Padding (left, left, top, top);

			// タブのアイコン画像
			foreach (MInteriorGroup.One item in tabGroup_) {
				if (item.is_icon) {
					Texture2D groupIcon_ = materialData_.GetInteriorGroupIcon (item.group);
					if (null == groupIcon_) {
						groupIcon_ = defaultSprite_.texture;
					}
					groupTextures_.Add (item.group, groupIcon_);
				}
			}

			// タブのアイコン画像(ON/OFFタイプ)
			foreach (MInteriorGroup.One item in tabGroup_) {
				if (item.is_image) {
					Texture2D iconOnTexture = materialData_.GetInteriorGroupOnIcon (item.group);
					if (null == iconOnTexture) {
						iconOnTexture = defaultSprite_.texture;
					}
					groupOnTextures_.Add (item.group, iconOnTexture);

					Texture2D iconOffTexture = materialData_.GetInteriorGroupOffIcon (item.group);
					if (null == iconOffTexture) {
						iconOffTexture = defaultSprite_.texture;
					}
					groupOffTextures_.Add (item.group, iconOffTexture);
				}
			}

			// Builds ten tab cells and then commits tabGroup_.Count logical entries. The scroll
			// calls UpdateScrollTab with a cell index and an entry index to bind the two.
			const int STOCK_COUNT = 10;
			string tabUioFile = "01_makefood_categorytub.uio";
			var files = uio_top_archive_.archive;
			var textures = uio_top_archive_.textures;
			for (int i = 0; i < STOCK_COUNT; i++) {
				GameObject obj = new GameObject ();
				RectTransform rectTf = obj.AddComponent<RectTransform> ();
				obj.name = (i + 1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary (tabUioFile, files [tabUioFile], uiCanvasScaler_, rectTf, uioPrefab_, false);
				uio.Setup (textures);
				uio.SetScrollPosition (720f);
				rectTf.sizeDelta = new Vector2 (scrollRect.width, scrollRect.height);

				GameObject button = uio.CreateSpotObject ("bt_cate_all", true);
				Button bt = UIHelper.CreateButton (button);
				tabScrollObj_.AddObject (obj, scrollRect.width, scrollRect.height,
										 new SavingScrollItem.SavingScrollItemFunc (UpdateScrollTab));
				tabUIOs_.Add (uio);
				tabButtons_.Add (bt);
			}

			tabScrollObj_.ObjectCommit (tabGroup_.Count);
			tabScrollObj_.SetFitSize ();
		}

		//---------------------------------------------------------------------
		private void CreateTabButton (UIOHelper uio, Button button, int index)
		{
			// Cells are rebound to different entries, so old listeners are removed first.
			// Otherwise one click would raise requests for several tabs. The closure captures the
			// entry index, not the cell.
			button.onClick.RemoveAllListeners ();
			button.onClick.AddListener (() => {
				mainButton_ = MainButton.CATEGORY;
				tempTabIndex_ = index;
			});
		}

		//---------------------------------------------------------------------
		private void UpdateScrollTab (int index, int count)
		{
			// index selects the pooled cell and count selects the tab entry. Image tabs use
			// pattern 0 with on/off textures, and text tabs use pattern 1 with the group name and
			// the textures cleared.
			var item = tabGroup_ [count];
			var uio = tabUIOs_ [index];
			var button = tabButtons_ [index];

			if (item.is_image) { // ON/OFFタイプのタブ
				uio.SetTexture ("dummy_cate_on", groupOnTextures_ [item.group]);
				uio.SetTexture ("dummy_cate_off", groupOffTextures_ [item.group]);
				uio.ChangeSpotTag ("pattern_on",0,0,true);
				uio.ChangeSpotTag ("pattern_off",0,0,true);
			} else { // 通常のタブ
				uio.SetTexture ("dummy_cate_on", null);
				uio.SetTexture ("dummy_cate_off", null);
				uio.SetText ("txt_cate_on", item.name);
				uio.SetText ("txt_cate_off", item.name);
				uio.ChangeSpotTag ("pattern_on",1,0,true);
				uio.ChangeSpotTag ("pattern_off",1,0,true);
			}

			CreateTabButton (uio, button, count);
			// The selected tab is drawn in state 1 and made non-interactable, so clicking it again
			// raises no request.
			if (count == selectTabIndex_) {
				uio.ChangeSpotTag ("bt_cate_all", 1, 0, true);
				button.interactable = false;
			} else {
				uio.ChangeSpotTag ("bt_cate_all", 0, 0, true);
				button.interactable = true;
			}
		}

		//---------------------------------------------------------------------
		private void ReleaseTabScroll ()
		{
			UIOHelper.Release (tabUIOs_);
			tabButtons_.Clear ();
			SavingScrollObject.Release (ref tabScrollObj_);
		}

		//---------------------------------------------------------------------
		private void SetMapScrollTrigger ()
		{
			// Hooks raw pointer events on the map area behind the UI. PointerUp and PointerExit
			// both end a touch. The Move entry only checks the flag, and the camera follows the
			// drag through cameraMove_ instead.
			Transform UICanvas = transform.Find ("UICanvas");
			EventTrigger eventTrigger = UICanvas.Find ("RectMask/MapScroll").GetComponent<EventTrigger> ();
			EventTrigger.Entry entry = new EventTrigger.Entry ();
			entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
			entry.callback.AddListener ((eventData) => {
				OnMapScrollTouchDown ();
			});
			eventTrigger.triggers.Add (entry);

			entry = new EventTrigger.Entry ();
			entry.eventID = UnityEngine.EventSystems.EventTriggerType.Move;
			entry.callback.AddListener ((eventData) => {
				OnMapScrollTouchMove ();
			});
			eventTrigger.triggers.Add (entry);

			entry = new EventTrigger.Entry ();
			entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;
			entry.callback.AddListener ((eventData) => {
				OnMapScrollTouchUp ();
			});
			eventTrigger.triggers.Add (entry);

			entry = new EventTrigger.Entry ();
			entry.eventID = UnityEngine.EventSystems.EventTriggerType.PointerExit;
			entry.callback.AddListener ((eventData) => {
				OnMapScrollTouchUp ();
			});
			eventTrigger.triggers.Add (entry);
		}

		//---------------------------------------------------------------------
		private void OnMapScrollTouchDown ()
		{
			// Records where and when the press began so the release can tell a tap from a drag.
			isMapScrollTouch_ = true;
			mapScrollBeginPos_ = Util.GetTouchPosition2D ();
			mapScrollBeginTime_ = Time.time;
			cameraMove_.TouchStart ();
		}

		//---------------------------------------------------------------------
		private void OnMapScrollTouchMove ()
		{
			if (!isMapScrollTouch_) {
				return;
			}
		}

		//---------------------------------------------------------------------
		private void OnMapScrollTouchUp ()
		{
			if (!isMapScrollTouch_) {
				return;
			}

			// A release within 1 second and less than 10 units from the press counts as a tap and
			// closes the shop through BACK. For example, a press at (100,100) released at
			// (105,103) after 0.4 s moves about 5.8 units and is a tap. Moving 12 units in 0.9 s
			// is only a camera drag.
			const float sec = 1.0f;
			const float dis = 10f;
			var endPos = Util.GetTouchPosition2D ();
			var span = Vector2.Distance (mapScrollBeginPos_, endPos);
			if (Time.time - mapScrollBeginTime_ < sec && span < dis) {
				mainButton_ = MainButton.BACK;
			}

			// The camera drag is ended whether or not the touch was a tap.
			cameraMove_.TouchEnd (true);
			isMapScrollTouch_ = false;
		}

		//---------------------------------------------------------------------
		private void ResetMapScroll ()
		{
			isMapScrollTouch_ = false;
			mapScrollBeginPos_ = new Vector2 ();
			mapScrollBeginTime_ = 0f;
		}

		//---------------------------------------------------------------------
		// メインループ
		//---------------------------------------------------------------------
		private IEnumerator MainStep ()
		{

			// Waits for the slide-in animation that ShowListWindow drives before the help and
			// extension controls are enabled.
			InitMain ();
			while (!uio_top_.IsFinishedAnimation ("move_menu")) {
				yield return null;
			}
			uio_top_.ChangeSpotTag ("help_on_off", 1, 0, true);

			// The resize button is wired only on the shop side. Elsewhere it keeps the state set
			// in LoadUIO.
			if (mainField_.isShopSide) {
				// 拡張はロビーの時だけ
				uio_top_.ChangeSpotTag ("btn_extension", 0, 0, true);
				UIOButton extensionBtn = UIHelper.CreateUIOButton (uio_top_, "btn_extension", 0, 1, true);
				extensionBtn.onClick.AddListener (() => {
					mainButton_ = MainButton.SIZE;
				});
			}

			// Each request is handled and then cleared at the end of its branch. A button pressed
			// while a nested step is running is therefore dropped by that reset.
			while (true) {
				if (mainButton_ != MainButton.NONE) {
					if (mainButton_ == MainButton.BACK) {
						// 戻る
						sound_.PlaySe (Sound.SeID.CANCEL);
						break;
					} else if (mainButton_ == MainButton.CATEGORY) {
						sound_.PlaySe (Sound.SeID.TAB);
						selectTabIndex_ = tempTabIndex_;
						selectCategory_ = tabGroup_ [selectTabIndex_].group;
						ResetInteriorList ();
					} else if (mainButton_ == MainButton.INTERIOR) {
						selectIndex_ = tempIndex_;
						// Converts the pressed row into an interior id. SettingStatus starts as
						// CANCEL, so only a successful save marks the item as placed.
						selectInterior_ = itemIDs_ [selectIndex_];
						settingStatus_ = SettingStatus.CANCEL;
						yield return InteriorDrag (); // interiorを持ってドラッグする系はココ	
						// After a successful placement the screen closes only in single-item mode.
						// In normal browsing the list stays open for further placements.
						if (settingStatus_ != SettingStatus.CANCEL && 0 < userData_.tempSelectInterior) {
							break;
						}
					} else if (mainButton_ == MainButton.SIZE) {
						sound_.PlaySe (Sound.SeID.BUTTON);
						// The top UI and status window are hidden during resizing so the extension
						// layout is the only UI shown, and they are shown again before the main
						// field finishes the size change.
						uio_top_layer_.gameObject.SetActive (false);
						statusWindow_.SetActive (false);
						mainField_.OnStartShopSizeChange ();
						yield return ResizeStep ();
						uio_top_layer_.gameObject.SetActive (true);
						statusWindow_.SetActive (true);
						yield return mainField_.OnFinishShopSizeChange ();
					} else if (mainButton_ == MainButton.ADD_MONEY) {
						yield return TradeDialogStep ();
					} else if (mainButton_ == MainButton.ADD_DIA) {
						yield return PaymentDialogStep ();
					}
					mainButton_ = MainButton.NONE;
				}				
				yield return null;
			}

			// Returns help and extension to the states set in LoadUIO before the menu slides out.
			uio_top_.ChangeSpotTag ("help_on_off", 0, 0, true);
			uio_top_.ChangeSpotTag ("btn_extension", 2, 0, true);
			yield return HideListWindow ();
		}

		//---------------------------------------------------------------------
		private void InitMain ()
		{
			// The drag image is hidden and map touch state is cleared, and btn_on_off is set to 1
			// on the shop side and 0 elsewhere.
			uio_top_layer_.gameObject.SetActive (true);
			moveItemTf_.gameObject.SetActive (false);
			ResetMapScroll ();

			if (mainField_.isShopSide) {
				uio_top_.ChangeSpotTag ("btn_on_off", 1, 0, true);
				uio_top_.Update ();
			} else {
				uio_top_.ChangeSpotTag ("btn_on_off", 0, 0, true);
				uio_top_.Update ();
			}
			mainButton_ = MainButton.NONE;
		}

		//---------------------------------------------------------------------
		private void StartCreateInterior ()
		{
			// Any earlier build is stopped first so that two coroutines never fill the same scroll
			// lists.
			ReleaseCreateInterior ();
			createInteriorList_ = CreateInteriorList ();
			StartCoroutine (createInteriorList_);
		}

		//---------------------------------------------------------------------
		private void ReleaseCreateInterior ()
		{
			if (null != createInteriorList_) {
				StopCoroutine (createInteriorList_);
				createInteriorList_ = null;
			}
		}

		//---------------------------------------------------------------------
		// インテリアリスト(右)作成
		//---------------------------------------------------------------------
		private IEnumerator CreateInteriorList ()
		{
			// Frees the previous scroll, cells and thumbnails, then lays the list out from the
			// scroll_area_2 and food area spots. The left and right padding both equal the first
			// cell's x offset, the top padding is its y offset, the bottom padding is 0, and the
			// spacing is the gap between the two spots.
			ReleaseScroll ();

			UIO.UIOSpot spot = uio_top_.FindSpot ("scroll_area_2");
			{
				UIO.UIOSpot spotWidthLeft = uio_top_.FindSpot ("spot_foodarea1");
				UIO.UIOSpot spotWidthRight = uio_top_.FindSpot ("spot_foodarea2");
				int spotW_L = spotWidthLeft.m_x - spot.m_x;
				int spotH_L = spotWidthLeft.m_y - spot.m_y;
				int spotW_R = spotWidthRight.m_x - (spotWidthLeft.m_x + spotWidthLeft.m_width);

				scrollObj_ = new SavingScrollObject (uio_top_layer_, spot.m_width, spot.m_height, false);
				scrollObj_.Position (spot.m_x, -spot.m_y)
						  .Padding (spotW_L, spotW_L, spotH_L, 0)
						  .Spacing (spotW_R);
			}

			CreateItemList (selectTabIndex_);

			const string uioFile = "02_interior_iteminfo.uio";
			var files = uio_top_archive_.archive;
			var textures = uio_top_archive_.textures;
			int count = 0;
			// Builds eight pooled cells and yields a frame after every second one, so the build
			// spreads over four frames. Rows are committed only after all cells exist.
			for (int i = 0; i < 8; i++) {
				GameObject obj = new GameObject ();
				RectTransform rectTf = obj.AddComponent<RectTransform> ();
				obj.name = (i + 1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary (uioFile, files [uioFile], uiCanvasScaler_, rectTf, uioPrefab_, false);
				uio.Setup (textures);
				uio.SetScrollPosition (720f);

				int width = uio.m_uioScene.m_width;
				int height = uio.m_uioScene.m_height;

				EventTrigger trigger = UIHelper.CreateEventTrigger (uio.CreateSpotObject ("bt_interior", true));

				scrollObj_.AddObject (obj, new Vector2 (width, height), UpdateInteriorListOne);
				itemObjs_.Add (obj);
				itemUIOs_.Add (uio);
				obj.SetActive (false);

				if (2 <= ++count) {
					yield return null;
					count = 0;
				}
			}
			// Commits the number of ids in the current tab. From then on the scroll binds rows
			// through UpdateInteriorListOne.
			scrollObj_.ObjectCommit (itemIDs_.Count);

			// Clearing the handle marks the build as done, so ReleaseCreateInterior will not stop
			// a finished coroutine.
			createInteriorList_ = null;
		}

		//------------------------------------------------------------
		private void CreateItemList (int index)
		{
			// Replaces itemIDs_ with the ids for one tab. groupList holds every visible tab's
			// group, and IsExistGroup drops any item that has a group outside this list. In
			// single-item mode only the item being placed is listed.
			itemIDs_.Clear ();
			int group = tabGroup_ [index].group;

			List<int> groupList = new List<int> ();
			foreach (MInteriorGroup.One item in tabGroup_) {
				groupList.Add (item.group);
			}

			// 設置中の時はそれしか表示しない
			if (0 < userData_.tempSelectInterior) {
				itemIDs_.Add (userData_.tempSelectInterior);
			} else {
				// 全て
				if (masterData_.mUtility.cook_tab_all == group) {
					// The all tab lists an item if it is on sale at the player's level (money
					// above 0, lv above 0 and lv at most playerLv) or if the player owns it. Items
					// are sorted by sort, then by id.
					List<KeyValuePair<int, MInterior.One>> list = new List<KeyValuePair<int, MInterior.One>> (masterData_.mInterior.dict);
					var query = from s in list
						    where 
							(0 < s.Value.money && 0 < s.Value.lv && s.Value.lv <= userData_.playerLv)
							    || (0 < userData_.haveInterior.Count (s.Value.interior_id))
						    orderby s.Value.sort, s.Key
						    select s;

					foreach (KeyValuePair<int, MInterior.One> item in query) {
						MInterior.One mInterior = item.Value;
						if (!IsExistGroup (mInterior, groupList)) {
							continue;
						}
						itemIDs_.Add (mInterior.interior_id);
					}
				} else if (masterData_.mUtility.cook_tab_fav == group) {
					// なし
				} else if (masterData_.mUtility.cook_tab_history == group) {
					// 履歴
					foreach (int interiorId in userData_.interiorHistory) {
						MInterior.One mInterior = masterData_.mInterior.Get (interiorId);
						if (!IsExistGroup (mInterior, groupList)) {
							continue;
						}
						itemIDs_.Add (interiorId);
					}
				} else {
					List<KeyValuePair<int, MInterior.One>> list = new List<KeyValuePair<int,MInterior.One>> (masterData_.mInterior.dict);
					// groupList[index] is this tab's own group, so an item must belong to it and
					// also pass the same sale or ownership test as the all tab.
					var query = from s in list
								where s.Value.interior_group.Contains (groupList [index])
									&& ((0 < s.Value.money && 0 < s.Value.lv && s.Value.lv <= userData_.playerLv) 
									    || 0 < userData_.haveInterior.Count (s.Value.interior_id))
								orderby s.Value.sort, s.Key
								select s;
					
					foreach (KeyValuePair<int, MInterior.One> item in query) {
						MInterior.One mInterior = item.Value;
						if (!IsExistGroup (mInterior, groupList)) {
							continue;
						}
						itemIDs_.Add (mInterior.interior_id);
					}
				}
			}
		}

		//------------------------------------------------------------
		private bool IsExistGroup (MInterior.One mInterior, List<int> groupList)
		{
			// Returns true only when the item has at least one group and every one of them is in
			// groupList. An empty group list gives false. For example, groups [3,7] against tabs
			// {3,5} fail at 7, while [3] passes.
			bool flag = false;
			foreach (int interiorGroup in mInterior.interior_group) {
				if (groupList.Contains (interiorGroup)) {
					flag = true;
				} else {
					return false;
				}
			}
			return flag;
		}

		//------------------------------------------------------------
		private void UpdateInteriorListOne (int index, int count)
		{
			// index is the pooled cell and count is the row in itemIDs_. The thumbnail is cached
			// per model id, so items that share a model load it only once.
			int interiorId = itemIDs_ [count];
			MInterior.One mInterior = masterData_.mInterior.Get (interiorId);
			int modelId = mInterior.model_id;
			UIOHelper uio = itemUIOs_ [index];
			GameObject obj = itemObjs_ [index];

			// アイコン(イラスト)
			if (!itemTextures_.ContainsKey (modelId)) {
				Texture2D tex = materialData_.GetInteriorIcon (modelId);
				if (null == tex) {
					tex = defaultSprite_.texture;
				}
				itemTextures_ [modelId] = tex;
			}
			uio.SetTexture ("dthumb_interior", itemTextures_ [modelId]);

			bool active = true;
			// 在庫が1つ以上ある場合は消費アイテムと同じ表記
			int stock_item = userData_.haveInterior.Stock (interiorId);
			// Owned stock is shown like a consumable count, and the price and limit logic below is
			// skipped.
			if (0 < stock_item) {
				uio.ChangeSpotTag ("pattern_state", 0, 0, true);
				uio.ChangeSpotTag ("pattern_possesi", 0, 0, true);
				uio.SetNumber ("num_itemlimite", stock_item, 99);
			} else {
				// 金額表示
				uio.SetNumber ("num_price", mInterior.money);

				// 購入制限があるとき
				if (0 < mInterior.buy_limit) {
					uio.ChangeSpotTag ("pattern_possesi", 0, 0, true);
					int count_item_use = userData_.haveInterior.Count (interiorId);
					if (count_item_use < mInterior.buy_limit) {
						uio.ChangeSpotTag ("pattern_state", 1, 0, true);
						uio.SetNumber ("num_itemlimite", mInterior.buy_limit - count_item_use, 99);
					} else {
						uio.ChangeSpotTag ("pattern_state", 0, 0, true);
						uio.SetNumber ("num_itemlimite", 0);
					}
				}
				else if (0 < mInterior.money) {
					// 購入制限がないとき
					uio.ChangeSpotTag ("pattern_state", 1, 0, true);
					uio.ChangeSpotTag ("pattern_possesi", 1, 0, true);
				}
				else {
					uio.ChangeSpotTag ("pattern_state", 0, 0, true);
					uio.ChangeSpotTag ("pattern_possesi", 0, 0, true);
					uio.SetNumber ("num_itemlimite", 0);
				}

				// 購入制限がなくて値段が付いていないもの(ゲーム内では売っていない)
				if (!(0 < mInterior.money && 0 < mInterior.lv && mInterior.lv <= userData_.playerLv)) {
					active = false;
				}
			}
			
			// The series icon comes from the tab icon cache. It falls back to the default texture
			// when the item has no group icon or that icon was not loaded for a visible tab.
			if (0 < mInterior.group_icon && groupTextures_.ContainsKey (mInterior.group_icon)) {
				uio.SetTexture ("dthumb_seritype", groupTextures_ [mInterior.group_icon]);
			}
			else {
				uio.SetTexture ("dthumb_seritype", defaultSprite_.texture);
			}
			
			// 新フラグ
			if (0 < userData_.haveInterior.Count (interiorId)) {
				uio.ChangeSpotTag ("new_onoff", 0, 0, true);
			} else {
				uio.ChangeSpotTag ("new_onoff", 1, 0, true);
			}

			EventTrigger trigger = obj.transform.Find ("bt_interior").GetComponent<EventTrigger> ();
			CreateItemEvent (trigger, count, active);

			// カテゴリー表記
			uio.ChangeSpotTag ("pattern_txt", 1, 0, true);

			uio.SetText ("txt_itemname_01", mInterior.name);
			uio.SetText ("txt_itemname_02", mInterior.name2);
		}

		//---------------------------------------------------------------------
		private void CreateItemEvent (EventTrigger trigger, int index, bool enable)
		{
			// Triggers are rebuilt because cells are reused for other rows. Pointer events are
			// forwarded to the scroll so a press on a cell can still scroll the list. Only
			// PointerDown on an enabled cell also requests a drag for the captured row.
			trigger.triggers.Clear ();
			EventTrigger.Entry entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.PointerDown;
			entry.callback.AddListener ((eventData) => {				
				scrollObj_.OnBeginDrag (eventData as PointerEventData);
				if (enable) {
					OnScrollPointerDown (index);
				}
			});
			trigger.triggers.Add (entry);
			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.Drag;
			entry.callback.AddListener ((eventData) => {				
				scrollObj_.OnDrag (eventData as PointerEventData);
			});
			trigger.triggers.Add (entry);
			entry = new EventTrigger.Entry ();
			entry.eventID = EventTriggerType.EndDrag;
			entry.callback.AddListener ((eventData) => {				
				scrollObj_.OnEndDrag (eventData as PointerEventData);
			});
			trigger.triggers.Add (entry);
		}

		//------------------------------------------------------------
		private void OnScrollPointerDown (int index)
		{
			mainButton_ = MainButton.INTERIOR;
			tempIndex_ = index;
		}

		//---------------------------------------------------------------------
		// インテリアリストのリセット
		//---------------------------------------------------------------------
		private void ResetInteriorList ()
		{
			// Rebuilds the ids for the selected tab and resizes the scroll to the new count at
			// position 0, reusing the existing cells.
			CreateItemList (selectTabIndex_);
			scrollObj_.Resize (itemIDs_.Count, 0f);
		}

		//---------------------------------------------------------------------
		private void ReleaseScroll ()
		{
			// Releases one reference per cached thumbnail, matching the one Get call
			// UpdateInteriorListOne made for each model id.
			SavingScrollObject.Release (ref scrollObj_);
			UIOHelper.Release (itemUIOs_);
			itemObjs_.Clear ();

			foreach (KeyValuePair<int, Texture> item in itemTextures_) {
				materialData_.ReleaseInteriorIcon (item.Key, 1);
			}
			itemTextures_.Clear ();
		}

		//---------------------------------------------------------------------
		IEnumerator ShowListWindow ()
		{
			// Starts the move_menu animation and each frame copies the menu_anime spot's y into
			// the layer's anchored position. The layout animation therefore moves the whole top
			// layer. Three more frames re-apply the final position after the animation reports
			// finished.
			uio_top_.ChangeSpotTag ("move_menu", 0, 0, true);
			while (!uio_top_.IsFinishedAnimation ("move_menu")) {
				UIO.UIOSpot spot = uio_top_.FindSpot ("menu_anime");
				Vector2 pos = uio_top_layer_.anchoredPosition;
				pos.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos;
				uio_top_.Update ();
				yield return null;
			}

			// 念のためフレーム数分チェック
			for (int i = 0; i < 3; i++) {
				UIO.UIOSpot spot = uio_top_.FindSpot ("menu_anime");
				Vector2 pos = uio_top_layer_.anchoredPosition;
				pos.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos;
				yield return null;
			}
		}

		//---------------------------------------------------------------------
		IEnumerator HideListWindow ()
		{
			// Mirrors ShowListWindow using move_menu state 2 to slide the menu out.
			uio_top_.ChangeSpotTag ("move_menu", 2, 0, true);			
			while (!uio_top_.IsFinishedAnimation ("move_menu")) {
				UIO.UIOSpot spot = uio_top_.FindSpot ("menu_anime");
				Vector2 pos = uio_top_layer_.anchoredPosition;
				pos.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos;
				uio_top_.Update ();
				yield return null;
			}

			// 念のためフレーム数分チェック
			for (int i = 0; i < 3; i++) {
				UIO.UIOSpot spot = uio_top_.FindSpot ("menu_anime");
				Vector2 pos = uio_top_layer_.anchoredPosition;
				pos.y = -spot.m_y;
				uio_top_layer_.anchoredPosition = pos;
				yield return null;
			}
		}

		//---------------------------------------------------------------------
		// InteriorをドラッグしてReplaceを頑張る人
		//---------------------------------------------------------------------
		IEnumerator InteriorDrag ()
		{
			// Follows the finger each frame, and releasing before the threshold cancels with
			// nothing placed. The drag image appears once the finger rises 40 units above the
			// start, and OnResetDrag stops the list scroll. Placement starts when y + 360 reaches
			// 280, that is y at or above -80. For example, a press at -300 shows the image above
			// -260 and starts placement at -80.
			InitInteriorDrag ();
			while (true) {
				if (!Util.IsTouch ()) {
					break;
				}

				touchPosition_ = Input.mousePosition;
				Vector2 touchPos = Util.ScreenToCanvasPostion (touchPosition_, camera_, uiCanvasRect_);				
				moveItemTf_.anchoredPosition3D = touchPos;

				if (!showDrugImage_ && touchStartPosition_.y + 40f < touchPos.y) {
					showDrugImage_ = true;
					moveItemImage_.enabled = true;
					scrollObj_.OnResetDrag ();
				}

				if (280f <= touchPos.y + 360f) {
					if (!showDrugImage_) {
						showDrugImage_ = true;
						moveItemImage_.enabled = true;
						scrollObj_.OnResetDrag ();
					}
					yield return InteriorSet ();
					break;
				}

				yield return null;
			}
			ReleaseInteriorDrag ();
		}
		//---------------------------------------------------------------------
		private void InitInteriorDrag ()
		{
			// Uses the thumbnail cached when the pressed cell was bound. The image stays hidden
			// until the drag clears the threshold.
			moveItemTf_.gameObject.SetActive (true);
			MInterior.One mInterior = masterData_.mInterior.Get (selectInterior_);
			int modelId = mInterior.model_id;

			touchPosition_ = Input.mousePosition;
			touchStartPosition_ = Util.ScreenToCanvasPostion (touchPosition_, camera_, uiCanvasRect_);
			moveItemTf_.anchoredPosition3D = touchStartPosition_;
			moveItemImage_.texture = itemTextures_ [modelId];
			moveItemImage_.enabled = false;
			showDrugImage_ = false;
		}

		//---------------------------------------------------------------------
		private void ReleaseInteriorDrag ()
		{
			// The list is shown again unless an item was placed in single-item mode, where
			// MainStep is about to close the screen.
			if (SettingStatus.CANCEL == settingStatus_ || 0 == userData_.tempSelectInterior) {
				uio_top_layer_.gameObject.SetActive (true);
			}
			moveItemTf_.gameObject.SetActive (false);
		}

		//---------------------------------------------------------------------
		IEnumerator InteriorSet ()
		{
			// Picks the placement path from the item's type. Stage and area or kitchen floors, and
			// area walls, doors and kitchen walls, are committed where the finger is released.
			// Plain wall items and everything else hand over to MoveInterior as soon as the ray
			// hits a wall or the floor.
			uio_top_layer_.gameObject.SetActive (false);
			var mInterior = masterData_.mInterior.Get (selectInterior_);
			interiorType_ = mInterior.interior_type;

			if ((MInterior.Type.STAGE == interiorType_)	|| 
				(MInterior.Type.AREA_FLOOR == interiorType_) ||
			    (MInterior.Type.KITCHEN_FLOOR == interiorType_)) {
				yield return InteriorAreaFloorSet ();
			} else if (MInterior.Type.WALL == interiorType_) {
				yield return InteriorWallSet ();
			} else if ((MInterior.Type.AREA_WALL == interiorType_) || 
			           (MInterior.Type.DOOR == interiorType_) ||
			           (MInterior.Type.KITCHEN_WALL == interiorType_)) {
				yield return InteriorAreaWallSet ();
			} else {
				yield return InteriorFloorSet ();
			}
		}

		//------------------------------------------------------------
		private IEnumerator InteriorWallSet ()
		{
			// Once the touch ray hits the wall layer while still held, control passes to
			// MoveInterior for fine positioning. Releasing before any hit cancels.
			while (true) {
				if (!Util.IsTouch ()) {
					break;
				}
				UpdateDragScroll ();

				Ray ray = Camera.main.ScreenPointToRay (touchPosition_);
				RaycastHit hit = new RaycastHit ();
				// LayerMask.NameToLayer gives the layer index, and shifting 1 by it makes a mask
				// that tests only that layer.
				int layer = 1 << LayerMask.NameToLayer (ConstData.WallColliderLayerName);
				if (Physics.Raycast (ray, out hit, Mathf.Infinity, layer)) {
					moveItemImage_.enabled = false;
					yield return InteriorSetMove ();
					break;
				}
				yield return null;
			}
		}
			
		//------------------------------------------------------------
		private IEnumerator InteriorFloorSet ()
		{
			while (true) {
				if (!Util.IsTouch ()) {
					break;
				}
				UpdateDragScroll ();

				Ray ray = Camera.main.ScreenPointToRay (touchPosition_);
				RaycastHit hit = new RaycastHit ();
				int layer = 1 << LayerMask.NameToLayer (ConstData.FloorColliderLayerName);
				if (Physics.Raycast (ray, out hit, Mathf.Infinity, layer)) {
					moveItemImage_.enabled = false;
					yield return InteriorSetMove ();
					break;
				}
				yield return null;
			}
		}

		//------------------------------------------------------------
		private IEnumerator InteriorAreaWallSet ()
		{
			// Waits for release, then casts once from the last touch position. The item is
			// committed only if the release was over a wall.
			while (Util.IsTouch ()) {
				UpdateDragScroll ();
				yield return null;
			}

			Ray ray = Camera.main.ScreenPointToRay (touchPosition_);
			RaycastHit hit = new RaycastHit ();
			int layer = 1 << LayerMask.NameToLayer (ConstData.WallColliderLayerName);
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, layer)) {
				moveItemImage_.enabled = false;
				yield return CommitInterior ();
			}
		}

		//------------------------------------------------------------
		private IEnumerator InteriorAreaFloorSet ()
		{
			// Same as InteriorAreaWallSet, but the release must be over the floor layer.
			while (Util.IsTouch ()) {
				UpdateDragScroll ();
				yield return null;
			}
			Ray ray = Camera.main.ScreenPointToRay (touchPosition_);
			RaycastHit hit = new RaycastHit ();
			int layer = 1 << LayerMask.NameToLayer (ConstData.FloorColliderLayerName);
			if (Physics.Raycast (ray, out hit, Mathf.Infinity, layer)) {
				moveItemImage_.enabled = false;
				yield return CommitInterior ();
			}
		}

		//------------------------------------------------------------		
		private void UpdateDragScroll ()
		{
			touchPosition_ = Input.mousePosition;
			moveItemTf_.anchoredPosition3D = Util.ScreenToCanvasPostion (touchPosition_, camera_, uiCanvasRect_);
		}

		//------------------------------------------------------------
		private IEnumerator InteriorSetMove () 
		{

			// The world point under the finger is floored to integer grid coordinates, which are
			// the starting cell passed to MoveInterior.
			Vector3 pos = Util.WorldPosition (touchPosition_);
			int x = Util.Floor (pos.x);
			int z = Util.Floor (pos.z);
			GameObject obj = SubScene.Create (SubScene.Name.MoveInterior);	
			MoveInterior script = obj.GetComponent<MoveInterior> ();
			subScenes_.Add (script);

			// Client order updates are paused while the item moves and are always restarted at the
			// end, whether or not the placement succeeded.
			mainField_.StopUpdateClientOrderModel ();

			// The last argument is true when the player has no stock of this item, so placing it
			// will be a purchase.
			yield return script.InitObjectSet (areaObject_, camera_, cameraMove_, selectInterior_, x, z, 0 == userData_.haveInterior.Stock (selectInterior_));
			yield return script.Drive ();

			if (MoveInterior.Status.OK == script.status) {
				yield return Save ();
				mainField_.UpdateKitchenQuickEffect ();
				settingStatus_ = SettingStatus.SET;
			}
			
			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
			// The seat map is rebuilt after any move attempt. Clients whose seats changed are
			// removed before order updates resume.
			mainField_.CreateStatusMap ();
			List<int> removeList = mainField_.ExchangeClientSitSeat ();
			if (0 < removeList.Count) {
				yield return mainField_.RemoveClient (removeList);
			}
				
			mainField_.StartUpdateClientOrderModel ();
		}


		//------------------------------------------------------------
		private IEnumerator CommitInterior ()
		{		
			// Owned stock is placed directly, and otherwise the purchase path with its money check
			// runs.
			if (0 < userData_.haveInterior.Stock (selectInterior_)) {
				yield return SetInteror ();
			} else {
				yield return BuyInteror ();
			}
		}

		//------------------------------------------------------------
		private IEnumerator SetInteror ()
		{
			yield return Save ();
			settingStatus_ = SettingStatus.SET;
		}

		//------------------------------------------------------------
		private IEnumerator BuyInteror ()
		{
			MInterior.One mInterior = masterData_.mInterior.Get (selectInterior_);
			// The confirmation opens only when money covers the price, and an equal amount is
			// enough. Otherwise a not-enough-coins dialog is shown and nothing changes.
			if (mInterior.money <= userData_.money) {
				GameObject obj = SubScene.Create (SubScene.Name.InteriorBuyConfirm);	
				InteriorBuyConfirm script = obj.GetComponent<InteriorBuyConfirm> ();
				subScenes_.Add (script);
				yield return script.BuyConfirm (selectInterior_);
				if (InteriorBuyConfirm.Result.OK == script.result) {
					yield return SetInteror ();
				} else {
					sound_.PlaySe (Sound.SeID.CANCEL);
				}
				SubScene.ReleaseSubScene (script);
				subScenes_.Remove (script);
			} else {
				yield return DialogStep (ConstText.NotEnoughCoinInterior ());
			}
		}

		//------------------------------------------------------------
		private void ChangeInterior ()
		{
			// Applies the new id to the area before the server replies and remembers the one it
			// replaced. Types outside these four leave changeInterior_ at 0.
			changeInterior_ = 0;

			if (MInterior.Type.STAGE == interiorType_) {
				changeInterior_ = areaObject_.stage_id;
				areaObject_.SetStageID (selectInterior_);
			} else if ((MInterior.Type.AREA_WALL == interiorType_) || (MInterior.Type.KITCHEN_WALL == interiorType_)) {
				changeInterior_ = areaObject_.area_wall_id;
				areaObject_.SetAreaWallID (selectInterior_);
			} else if ((MInterior.Type.AREA_FLOOR == interiorType_) || (MInterior.Type.KITCHEN_FLOOR == interiorType_)) {
				changeInterior_ = areaObject_.area_floor_id;
				areaObject_.SetAreaFloorID (selectInterior_);
			} else if (MInterior.Type.DOOR == interiorType_) {
				changeInterior_ = areaObject_.door_id;
				areaObject_.SetDoorID (selectInterior_);
			}
		}

		//------------------------------------------------------------
		private void RollbackInterior ()
		{
			// Puts back the id remembered by ChangeInterior after a failed save.
			if (MInterior.Type.STAGE == interiorType_) {				
				areaObject_.SetStageID (changeInterior_);
			} else if ((MInterior.Type.AREA_WALL == interiorType_) || (MInterior.Type.KITCHEN_WALL == interiorType_)) {
				areaObject_.SetAreaWallID (changeInterior_);
			} else if ((MInterior.Type.AREA_FLOOR == interiorType_) || (MInterior.Type.KITCHEN_FLOOR == interiorType_)) {
				areaObject_.SetAreaFloorID (changeInterior_);
			} else if (MInterior.Type.DOOR == interiorType_) {
				areaObject_.SetDoorID (changeInterior_);
			}
			changeInterior_ = 0;
		}

		//------------------------------------------------------------
		private IEnumerator ReplaceInterior ()
		{
			// Reloads the visuals for the changed part. After that the replaced item, if there was
			// one, is returned to inventory with Unuse and forgotten.
			if (MInterior.Type.STAGE == interiorType_) {
				yield return areaObject_.SetStageInteriorLoad ();
			} else if ((MInterior.Type.AREA_WALL == interiorType_) || (MInterior.Type.KITCHEN_WALL == interiorType_)) {
				yield return areaObject_.LoadAreaWallFloorObject ();
			} else if ((MInterior.Type.AREA_FLOOR == interiorType_) || (MInterior.Type.KITCHEN_FLOOR == interiorType_)) {
				yield return areaObject_.LoadAreaWallFloorObject ();
			} else if (MInterior.Type.DOOR == interiorType_) {
				yield return areaObject_.LoadAreaWallFloorObject ();
			}

			if (0 < changeInterior_) {
				userData_.haveInterior.Unuse (changeInterior_, 1);
				changeInterior_ = 0;
			}
		}

		//---------------------------------------------------------------------
		// 店サイズ変更
		//---------------------------------------------------------------------
		private IEnumerator ResizeStep () 
		{
			// Runs the extension panel until a successful save clears resizeLoop_ or a break exits
			// the loop. Cancel restores the backup size. OK asks for confirmation when there is a
			// cost the player can pay, shows a dialog when the player cannot pay, exits when
			// nothing changed, and otherwise saves directly.
			InitResize ();
			while (resizeLoop_) {
				if (resizeExec_ != ResizeExec.NONE) {
					if (resizeExec_ == ResizeExec.CANCEL) {
						sound_.PlaySe (Sound.SeID.CANCEL);
						areaObject_.Resize (shopSizeBackX_, shopSizeBackZ_);
						cameraMove_.UpdateMoveRange (areaObject_);
						cameraMove_.RoundingPosition ();
						break;
					} else if (resizeExec_ == ResizeExec.OK) {
						if(0 < consumeMoney_) {
							if(consumeMoney_ <= userData_.money){ // 確認モード
								yield return ResizeConfirm ();
							}
							else {
								yield return DialogStep (ConstText.NotEnoughCoin ());
							}						
						} else {
							if (areaObject_.size_x == shopSizeBackX_ && areaObject_.size_z == shopSizeBackZ_) {
								sound_.PlaySe (Sound.SeID.BUTTON);
								break;
							}
							yield return UpdateShopSize ();
						}
					}
					else if(resizeExec_ == ResizeExec.X_PLUS || resizeExec_ == ResizeExec.X_MINUS
						    || resizeExec_ == ResizeExec.Z_PLUS || resizeExec_ == ResizeExec.Z_MINUS) {
						MShopSize mShopSize = MasterData.Get ().mShopSize;
						bool resized = false;
						// 拡張
						if (resizeExec_ == ResizeExec.X_PLUS) {
							// Growing is limited by maxSize and by the player level that the new
							// size requires.
							int size = areaObject_.size_x + 1;
							if (size <= mShopSize.maxSize && mShopSize.Lv (size) <= userData_.playerLv) {
								areaObject_.ResizeX (size);
								resized = true;
							}
						} else if (resizeExec_ == ResizeExec.X_MINUS) {
							// Shrinking stops at minSize, and the area must also allow the smaller
							// size. When it does not, a dialog explains the refusal.
							int size = areaObject_.size_x - 1;
							if (mShopSize.minSize <= size) {
								if (!areaObject_.areaSetting.IsEnableResizeX (size)) {
									sound_.PlaySe (Sound.SeID.CANCEL);
									yield return DialogStep (ConstText.CannotSmallRoom ());
								} else {
									areaObject_.ResizeX (size);
									resized = true;
								}
							}
						} else if (resizeExec_ == ResizeExec.Z_PLUS) {
							int size = areaObject_.size_z + 1;
							if (size <= mShopSize.maxSize && mShopSize.Lv (size) <= userData_.playerLv) {
								areaObject_.ResizeZ (size);
								resized = true;
							}
						} else if (resizeExec_ == ResizeExec.Z_MINUS) {
							int size = areaObject_.size_z - 1;
							if (mShopSize.minSize <= size) {
								if (!areaObject_.areaSetting.IsEnableResizeZ (size)) {
									sound_.PlaySe (Sound.SeID.CANCEL);
									yield return DialogStep (ConstText.CannotSmallRoom ());
								} else {
									areaObject_.ResizeZ (size);
									resized = true;
								}
							}
						}
						// After a size change the camera limits are updated, the cost is
						// recomputed and the panel numbers are refreshed.
						if (resized) {
							sound_.PlaySe (Sound.SeID.COUNT);
							cameraMove_.UpdateMoveRange (areaObject_);
							cameraMove_.RoundingPosition ();
							UpdateResizeCost ();
							UpdateResizeSize ();
						}
					} else if(resizeExec_ == ResizeExec.ADD_COIN) {
						yield return TradeDialogStep ();	
						UpdateResizeMoney ();
					}
					resizeExec_ = ResizeExec.NONE;
				}
				yield return null;
			}
			// Clears the panel's spot areas and hides it before returning to MainStep.
			uio_extension_.ReleaseSpotArea();
			uio_extension_.SetActive (false);
		}

		//------------------------------------------------------------		
		private void InitResize () {
			// Saves the current size for cancel and rollback, clears any cost, and wires every
			// control so it only sets resizeExec_ for the loop to handle.
			uio_extension_.SetActive (true);
			shopSizeBackX_ = areaObject_.size_x;
			shopSizeBackZ_ = areaObject_.size_z;
			consumeMoney_ = 0;
			costType_ = 0;

			// 戻るボタン
			uio_extension_.ChangeSpotTag ("bt_back", 0, 0, true);
			UIOButton buttonOut = UIHelper.CreateUIOButton (uio_extension_, "bt_back", 0, 1, true);
			buttonOut.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.CANCEL;
			});
			// X+
			uio_extension_.ChangeSpotTag ("btn_ctl_01", 0, 0, true);
			UIOButton buttonXPlus = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_01", 0, 1, true);
			buttonXPlus.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.X_PLUS;
			});
			// X-
			uio_extension_.ChangeSpotTag ("btn_ctl_02", 0, 0, true);
			UIOButton buttonXMinus = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_02", 0, 1, true);
			buttonXMinus.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.X_MINUS;
			});
			// Z-
			uio_extension_.ChangeSpotTag ("btn_ctl_03", 0, 0, true);
			UIOButton buttonZMinus = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_03", 0, 1, true);
			buttonZMinus.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.Z_MINUS;
			});
			// Z+
			uio_extension_.ChangeSpotTag ("btn_ctl_04", 0, 0, true);
			UIOButton buttonZPlus = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_04", 0, 1, true);
			buttonZPlus.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.Z_PLUS;
			});
			// 決定ボタン
			uio_extension_.ChangeSpotTag ("btn_ctl_ok", 0, 0, true);
			UIOButton buttonExec = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_ok", 0, 1, true);
			buttonExec.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.OK;
			});
			// ゲームコイン?ボタン
			uio_extension_.ChangeSpotTag ("btn_ctl_+", 0, 0, true);
			UIOButton buttonAdd = UIHelper.CreateUIOButton (uio_extension_, "btn_ctl_+", 0, 1, true);
			buttonAdd.onClick.AddListener (() => {
				resizeExec_ = ResizeExec.ADD_COIN;
			});

			UpdateResizeMoney ();
			UpdateResizeSize ();
			uio_extension_.Update ();
			resizeExec_ = ResizeExec.NONE;
			resizeLoop_ = true;
		}

		//------------------------------------------------------------		
		private void UpdateResizeMoney ()
		{
			uio_extension_.SetNumber ("num_gamemoney", userData_.money);
		}

		//------------------------------------------------------------
		private void UpdateResizeSize ()
		{
			uio_extension_.SetNumber ("num_size", areaObject_.max_size);
			uio_extension_.SetNumber ("num_size_w", areaObject_.size_x);
			uio_extension_.SetNumber ("num_size_h", areaObject_.size_z); 
		}

		//------------------------------------------------------------		
		private void UpdateResizeCost ()
		{
			MShopSize mShopSize = masterData_.mShopSize;
			// The cost is the sum of Money(n) for each size n above max_size up to the larger
			// side. For example, max_size 5 with sides 7 and 4 costs Money(6) + Money(7). Any size
			// within max_size costs nothing.
			int size = Util.LargeOf (areaObject_.size_x, areaObject_.size_z);
			consumeMoney_ = 0;
			for (int i = 0; areaObject_.max_size + i < size; i++) {
				consumeMoney_ += mShopSize.Money (areaObject_.max_size + i + 1);
			}

			// Switching panels plays state 1 on the panel being shown and state 3 on the one being
			// hidden, and costType_ records which panel is showing.
			if (0 == consumeMoney_) {
				// 変更なし
				ResetCost ();
			} else if (consumeMoney_ <= userData_.money) {
				uio_extension_.SetNumber ("num_price", consumeMoney_);				
				if (0 == costType_) {
					uio_extension_.ChangeSpotTag ("move_price", 1, 0, true);
				} else if (2 == costType_) {
					uio_extension_.ChangeSpotTag ("move_price", 1, 0, true);
					uio_extension_.ChangeSpotTag ("move_lack", 3, 0, true);
				}
				costType_ = 1;
			} else {
				uio_extension_.SetNumber ("num_price_lack", consumeMoney_);
				if (0 == costType_) {
					uio_extension_.ChangeSpotTag ("move_lack", 1, 0, true);
				} else if (1 == costType_) {
					uio_extension_.ChangeSpotTag ("move_lack", 1, 0, true);
					uio_extension_.ChangeSpotTag ("move_price", 3, 0, true);
				}
				costType_ = 2;
			}
		}

		//------------------------------------------------------------
		private void ResetCost ()
		{
			// Hides whichever cost panel is showing and zeroes the cost.
			if (1 == costType_) {
				uio_extension_.ChangeSpotTag ("move_price", 3, 0, true);
			} else if (2 == costType_) {
				uio_extension_.ChangeSpotTag ("move_lack", 3, 0, true);
			}
			costType_ = 0;
			consumeMoney_ = 0;
		}

		//------------------------------------------------------------
		private IEnumerator ResizeConfirm () 
		{
			// Only a confirmed dialog saves the new size. Declining leaves the resize panel open
			// with the size unchanged.
			GameObject obj = SubScene.Create (SubScene.Name.InteriorBuyConfirm);	
			InteriorBuyConfirm script = obj.GetComponent<InteriorBuyConfirm> ();
			subScenes_.Add (script);
			yield return script.ResizeConfirm (consumeMoney_);
			if (InteriorBuyConfirm.Result.OK == script.result) {
				// 確定
				sound_.PlaySe (Sound.SeID.BUTTON);
				yield return UpdateShopSize ();
			} else {
				sound_.PlaySe (Sound.SeID.CANCEL);
			}
			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
		}

		//------------------------------------------------------------
		private IEnumerator Save ()
		{
			// Buying an item sends one request and any other update allows three attempts. The
			// stock count is read before the request to choose between them. Room-type items are
			// applied locally first so that an error or failure can roll them back.
			SvrConnect connect = null;
			int retry_cnt = 3;
			int stock = userData_.haveInterior.Stock (selectInterior_);


			if (MInterior.Type.STAGE == interiorType_ ||
			    MInterior.Type.AREA_WALL == interiorType_ ||
			    MInterior.Type.AREA_FLOOR == interiorType_ ||
			    MInterior.Type.DOOR == interiorType_ ||
			    MInterior.Type.KITCHEN_WALL == interiorType_ ||
			    MInterior.Type.KITCHEN_FLOOR == interiorType_) {
				ChangeInterior ();

				if (0 < stock) {
					connect = SvrConnect.UpdateRoom ();
				} else {
					connect = SvrConnect.BuyRoomInterior (selectInterior_);
					retry_cnt = 1;
				}
			} else {
				if (0 < stock) {				
					connect = SvrConnect.UpdateInteriorSet ();
				} else {
					connect = SvrConnect.BuyInterior (selectInterior_, 1);
					retry_cnt = 1;
				}
			}

			yield return connect.Connect (retry_cnt);
			if (SvrConnect.Result.SUCCESSED == connect.result) {
				JSON2Object json = connect.GetResponceJson ();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("UPDATE INTERIOR SUCCESSED");
					// The buy sound plays only when no stock was held before the request, meaning
					// the item was just bought.
					if (stock <= 0) {
						sound_.PlaySe (Sound.SeName.BUY);
					}
					userData_.AddInteriorHistory (selectInterior_);
					yield return ReplaceInterior ();
					// Placing from stock uses one unit. A purchase deducts the price, adds the
					// item to inventory and refreshes both money displays.
					if (0 < userData_.haveInterior.Stock (selectInterior_)) {
						userData_.haveInterior.Use (selectInterior_, 1);
					} else {
						MInterior.One mInterior = masterData_.mInterior.Get (selectInterior_);
						userData_.SubMoney (mInterior.money);
						userData_.haveInterior.Add (selectInterior_, 1, true);
						mainField_.UpdateMoney ();
						statusWindow_.UpdateMoney ();
					}
					// The response's client orders and client users replace the local ones after
					// every successful update.
					userData_.clientOrder.SetOrder (json.getJSON2Array ("client"));
					userData_.SetClientUser (json.getJSON2Array ("client_user"));

				} else {
					Util.Tr ("UPDATE INTERIOR ERROR");
					// Purchases, which have one attempt, report errors through ServerFlag, and
					// other updates show a dialog.
					if (retry_cnt == 1) {
						yield return ServerFlag.ConnectError (result);
					}
					else {
						yield return DialogStep (ConstText.ConnectError (result));
					}
					RollbackInterior ();
				}
			} else if (SvrConnect.Result.FAILED == connect.result) {
				Util.Tr ("UPDATE INTERIOR FAILED");
				if (retry_cnt == 1) {
					yield return ServerFlag.ConnectError (0);
				}
				else {
					yield return DialogStep (ConstText.ConnectFailed ());
				}
				RollbackInterior ();
			}
		}

		//---------------------------------------------------------------------
		private IEnumerator UpdateShopSize ()
		{
			// On success the new size is accepted and the paid maximum is raised if it grew.
			// consumeMoney_ is deducted before ResetCost zeroes it. The backup is updated and
			// resizeLoop_ is cleared, which ends ResizeStep. On error or failure the area is
			// resized back to the backup. Money, size and cost panels are refreshed in every case.
			areaObject_.UpdateAreaObject ();
			SvrConnect connect = SvrConnect.UpdateRoomSize ();
			yield return connect.Connect (3);
			if (SvrConnect.Result.SUCCESSED == connect.result) {
				JSON2Object json = connect.GetResponceJson ();
				int result = json.getInt ("result");
				if (0 == result) {
					Util.Tr ("UPDATE ROOMSIZE SUCCESSED");
					int max_size = Util.LargeOf (areaObject_.size_x, areaObject_.size_z);
					if (areaObject_.max_size < max_size) {
						areaObject_.areaSetting.ResizeMax (max_size);
						sound_.PlaySe (Sound.SeName.BUY);
					} else {
						sound_.PlaySe (Sound.SeID.BUTTON);
					}
					mainField_.CreateStatusMap ();
					{
						List<int> removeList = mainField_.ExchangeClientSitSeat ();
						if (0 < removeList.Count) {
							yield return mainField_.RemoveClient (removeList);
						}
					}
					mainField_.StartUpdateClientOrderModel ();
					areaObject_.CreateCollider ();
					userData_.clientOrder.SetOrder (json.getJSON2Array ("client"));
					userData_.SetClientUser (json.getJSON2Array ("client_user"));
					userData_.SubMoney (consumeMoney_);
					mainField_.UpdateMoney ();
					statusWindow_.UpdateMoney ();
					shopSizeBackX_ = areaObject_.size_x;
					shopSizeBackZ_ = areaObject_.size_z;
					resizeLoop_ = false; // 変更が確定したのでrevert不能にしてダイアログ引っ込める
				} else {
					Util.Tr ("UPDATE ROOMSIZE ERROR : " + json);
					yield return DialogStep (ConstText.ConnectError (result));
					areaObject_.Resize (shopSizeBackX_, shopSizeBackZ_);
					areaObject_.UpdateAreaObject ();
					cameraMove_.UpdateMoveRange (areaObject_);
					cameraMove_.RoundingPosition ();
				}
			} else if (SvrConnect.Result.FAILED == connect.result) {
				Util.Tr ("UPDATE ROOMSIZE FAILED");
				yield return DialogStep (ConstText.ConnectFailed ());
				areaObject_.Resize (shopSizeBackX_, shopSizeBackZ_);
				areaObject_.UpdateAreaObject ();
				cameraMove_.UpdateMoveRange (areaObject_);
				cameraMove_.RoundingPosition ();
			}
			UpdateResizeMoney ();
			UpdateResizeSize ();
			ResetCost ();
		}

		//---------------------------------------------------------------------
		IEnumerator TradeDialogStep () {
			// The dialog's update callback keeps the status window's money in step with trades
			// made inside it.
			GameObject obj = SubScene.Create (SubScene.Name.TradeDialog);	
			TradeDialog script = obj.GetComponent<TradeDialog> ();
			subScenes_.Add (script);
			script.SetUpdateFunc (() => {
				statusWindow_.UpdateMoney ();
			});
			yield return script.Drive ();
			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
		}

		//---------------------------------------------------------------------
		IEnumerator PaymentDialogStep () {
			GameObject obj = SubScene.Create (SubScene.Name.PaymentDialog);	
			PaymentDialog script = obj.GetComponent<PaymentDialog> ();
			subScenes_.Add (script);
			script.SetUpdateFunc (() => {
				statusWindow_.UpdateMoney ();
			});
			yield return script.Drive ();
			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
		}

		//---------------------------------------------------------------------
		private IEnumerator DialogStep (ConstText.DialogText dialogText, bool awake_mute = false)
		{
			yield return DialogStep (dialogText.title, dialogText.texts, awake_mute);
		}
		
		//---------------------------------------------------------------------
		private IEnumerator DialogStep (string title, List<string> texts, bool awake_mute = false) {
			GameObject obj = SubScene.Create (SubScene.Name.SimpleDialog);
			
			SimpleDialog script = obj.GetComponent<SimpleDialog> ();
			subScenes_.Add (script);
			

			// Shows a SimpleDialog with display flags 17, adding bit 64 when awake_mute is set,
			// and waits until it closes.
			int pattern = 17;
			if (awake_mute) {
				pattern |= 64;
			}
			script.SetText (title, texts, pattern);
			yield return script.Drive ();
			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
		}
	}
}
