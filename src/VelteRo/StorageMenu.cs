/*
 * Runs a storage menu that shows the items the player owns, one category tab at a time, in
 * recycled scroll lists built from UIO layouts. Drive runs Init, which builds the UI through
 * LoadUIO and plays the slide-in, and then MainStep, which polls mainButton_ once per frame.
 * Button listeners never act directly; they only set mainButton_ (and tempCategoryIndex_ for
 * tabs), and MainStep applies the change on its next frame. Both scroll lists keep a fixed pool of
 * row objects, and a callback refills a pooled slot (index) with the data row (count) it currently
 * shows. selectCategory_ is static, so the last chosen category survives into the next time the
 * menu opens.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using OpenCategory = VelteRo.MStorageGroup.Category;

namespace VelteRo {
public class StorageMenu : SubScene {

	/// <summary>
	/// Tab data rows; its Count, not the pool size, is the number of tabs committed to the tab
	/// scroll.
	/// </summary>
	List<MStorageGroup.One> tabGroup_ = new List<MStorageGroup.One>();
	/// <summary>
	/// Pooled tab UIOs, kept in step with tabButtons_ by slot index.
	/// </summary>
	List<UIOHelper> tabUIOs_ = new List<UIOHelper>();
	List<UnityEngine.UI.Button> tabButtons_ = new List<UnityEngine.UI.Button>();

	/// <summary>
	/// IDs of the owned items in the current category, in display order; the item rows are derived
	/// from this.
	/// </summary>
	List<int> itemListIDs_ = new List<int>();
	List<UIOHelper> itemListUIO_Lines_ = new List<UIOHelper>();
	/// <summary>
	/// Flat pool of item cells: the cell in pooled line L at column p is stored at L *
	/// ITEM_PAR_LINE + p.
	/// </summary>
	List<GameObject> itemListObj_Ones_ = new List<GameObject>();
	List<UIOHelper> itemListUIO_Ones_ = new List<UIOHelper>();
	List<ButtonHold> itemListHolButtons_ = new List<ButtonHold>();

	/// <summary>
	/// Number of item cells in each list row; the row-count and cell-index arithmetic below all
	/// depend on it.
	/// </summary>
	private readonly int ITEM_PAR_LINE = 3;

	enum MainButton {
		NONE = 0,
		CLOSE,
		CATEGORY,
	}

	MasterData masterData_;
	MaterialData materialData_;
	UserData userData_;
	MainField mainField_;
	Sound sound_;

	CanvasScaler canvasScaler_;
	GameObject uioPrefab_;
	Sprite defaultSprite_;

	RectTransform uio_storage_layer_;
	UIOZipArchive uio_storage_archive_;
	UIOHelper uio_storage_;
	GameObject storageScrollBarObj_;
	Scrollbar storageScrollBar_;

	SavingScrollObject tabScrollObj_;
	SavingScrollObject scrollObj_;

	MainButton mainButton_;
	/// <summary>
	/// Category group ID, not a tab index; -1 matches no group, so the first opening falls back to
	/// tab 0.
	/// </summary>
	static int selectCategory_ = -1;
	int selectCategoryIndex_;
	/// <summary>
	/// Tab index set by a tab click and copied into selectCategoryIndex_ only when MainStep handles
	/// CATEGORY.
	/// </summary>
	int tempCategoryIndex_;

//***************************************

	void Awake() {
		// Without a root boot this object only starts the boot and returns, so none of the fields
		// below are set.
		if ( ! Root.IsRootBoot()) { Root.RootBoot(); return; }

		masterData_ = MasterData.Get();
		materialData_ = MaterialData.Get();
		userData_	= UserData.Get();
		mainField_	= MainField.Get();
		sound_ = Sound.Get();

		Transform trCamera = transform.Find("Camera");
		float adjust = Util.LargestCameraDepth();
		{ //カメラ
			Rect viewport = Util.ScreenViewPort();
			Camera cam = trCamera.Find("UICamera").GetComponent<Camera>();
			// Raises the UI camera above the deepest camera found and limits it to the screen
			// viewport.
			cam.depth += adjust;
			cam.rect = viewport;
		}

		Transform trCanvas = transform.Find("UICanvas");
		{ //キャンバス
			Canvas canvas = trCanvas.GetComponent<Canvas>();
			// One above the largest sorting order, so this canvas draws over every other canvas.
			canvas.sortingOrder = Util.LargestSortingOrder() + 1;
			canvasScaler_ = trCanvas.GetComponent<CanvasScaler>();
		}

		Transform trMask = trCanvas.Find("RectMask");
		uio_storage_layer_ = trMask.Find("UIO").GetComponent<RectTransform>();

		{ //BACK

			Button bt_back = trMask.Find("BackButton").GetComponent<Button>();
			bt_back.onClick.AddListener(() => {
				// Only raises the flag; MainStep plays the sound and closes.
				mainButton_ = MainButton.CLOSE;
			});
		}
	}

	override public void Release() {
		ReleaseUIO();
		ReleaseTabScroll();
		ReleaseItemList();
	}

	/// <summary>
	/// Init finishes (including the slide-in) before MainStep starts polling input.
	/// </summary>
	override public IEnumerator Drive() {
		yield return Init();
		yield return MainStep();
	}

	IEnumerator Init() {
		LoadUIO();
		sound_.PlaySe(Sound.SeID.OPEN_MENU);
		yield return ShowListWindow();
	}

	/// <summary>
	/// Always returns true. CreateTabScroll must run before CreateItemScroll, because it settles
	/// selectCategory_, which CreateItemList reads.
	/// </summary>
	bool LoadUIO() {
		uioPrefab_ = UIOHelper.UIOPrefab();
		defaultSprite_ = Util.LoadDefaultSprite();
		uio_storage_archive_ = UIOZipDataHolder.CreateStorage();

		{ //メインUIO作成
			Dictionary<string, byte[]> ArchiveTable = uio_storage_archive_.archive;
			Texture[] textures = uio_storage_archive_.textures;

			string uio_name = "confirmation_top.uio";
			uio_storage_ = UIOHelper.LoadBinary( uio_name, ArchiveTable[uio_name], canvasScaler_, uio_storage_layer_, uioPrefab_, false );
			uio_storage_.Setup(textures);

			// 閉じる
			UIOButton bt_close = UIHelper.CreateUIOButton(uio_storage_, "bt_open");
			bt_close.onClick.AddListener(()=>{	mainButton_ = MainButton.CLOSE; });
		}

		{ //ScrollBarの取得
			UIO.UIOSpot spSB_S = uio_storage_.FindSpot("img00013");//bar_base_top
			UIO.UIOSpot spSB_B = uio_storage_.FindSpot("img00014");//bar_base_bottom
			UIO.UIOSpot spSB_H = uio_storage_.FindSpot("img00015");//bar_base
			UIO.UIOSpot spSB_I = uio_storage_.FindSpot("img00016");//bar_gauge
			UIO.UIOSpot spSB_LS = uio_storage_.FindSpot("img00017");//bar_light_top
			UIO.UIOSpot spSB_LB = uio_storage_.FindSpot("img00018");//bar_light_bottom
			UIO.UIOSpot spAREA = uio_storage_.FindSpot("scroll_area_01");
			storageScrollBarObj_ = UIOHelper.SetScrollBarAuto( uio_storage_layer_,
				uio_storage_.m_uioScene, spSB_S, spSB_B, spSB_H, spSB_I, spSB_LS, spSB_LB, spAREA );
			// The Unity Scrollbar built from the spots is later bound to the item scroll; the six
			// spots are then disabled so the UIO does not also draw them.
			storageScrollBar_ = storageScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			spSB_S.m_isEnable = false;
			spSB_B.m_isEnable = false;
			spSB_H.m_isEnable = false;
			spSB_I.m_isEnable = false;
			spSB_LS.m_isEnable = false;
			spSB_LB.m_isEnable = false;
		}

		  // Sets the slide tag to its first state and updates once, so the layer starts at the
		  // animated spot's position rather than at the origin.
		  uio_storage_.ChangeSpotTag( "move_storehouse", 0 );
		  uio_storage_.Update();
		UIO.UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
		uio_storage_layer_.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );

		CreateTabScroll();
		CreateItemScroll();

		return true;
	}

	void ReleaseUIO() {
		UIOHelper.Release( ref uio_storage_ );
	}

	/// <summary>
	/// Each frame copies the animated spot's position onto the layer (y negated, since spot y grows
	/// downward) until the tag-0 animation ends, then holds the final position for three more
	/// frames without updating the UIO.
	/// </summary>
	IEnumerator ShowListWindow() {
		  uio_storage_.ChangeSpotTag( "move_storehouse", 0 );

		while( ! uio_storage_.IsFinishedAnimation( "move_storehouse" ) ) {
			  UIO.UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
			  uio_storage_layer_.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );
			  uio_storage_.Update();
			yield return null;
		}

		for( int i = 0; i < 3; ++ i ) {
			  UIO.UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
			  uio_storage_layer_.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );
			yield return null;
		}
	}

	/// <summary>
	/// Same loop as ShowListWindow but with tag 2, the slide-out.
	/// </summary>
	IEnumerator HideListWindow() {
		  uio_storage_.ChangeSpotTag( "move_storehouse", 2 );

		while( ! uio_storage_.IsFinishedAnimation( "move_storehouse" ) ) {
			  UIO.UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
			  uio_storage_layer_.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );
			  uio_storage_.Update();
			yield return null;
		}

		for( int i = 0; i < 3; ++ i ) {
			  UIO.UIOSpot spot = uio_storage_.FindSpot( "storehous_anime" );
			  uio_storage_layer_.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );
			yield return null;
		}
	}

	/// <summary>
	/// Tab cells are sized from tub_01; spacing is the gap from tub_01's right edge to tub_02's
	/// left edge. Example: tub_01 x=20, width=100 and tub_02 x=130 give spacing 10.
	/// </summary>
	void CreateTabScroll() {
		Rect rect = new Rect();
		UIO.UIOSpot spTUB_A = uio_storage_.FindSpot( "tub_area" );
		UIO.UIOSpot spTUB_1 = uio_storage_.FindSpot( "tub_01" );
		UIO.UIOSpot spTUB_2 = uio_storage_.FindSpot( "tub_02" );
		rect.x = spTUB_1.m_x;
		rect.y = spTUB_1.m_y;
		rect.width = spTUB_1.m_width;
		rect.height = spTUB_1.m_height;

		// リストの作成
		tabScrollObj_ = new SavingScrollObject( uio_storage_layer_.transform, spTUB_A.m_width, spTUB_A.m_height, false );
		tabScrollObj_.Position( spTUB_A.m_x, -spTUB_A.m_y );
		tabScrollObj_.MovementType( ScrollRect.MovementType.Clamped );
		tabScrollObj_.NormalizedPosition( 0.0f );
		int nSpace = spTUB_2.m_x - (spTUB_1.m_x + spTUB_1.m_width);
		tabScrollObj_.Spacing( nSpace );
		// Padding is tub_01's offset inside tub_area, used on both sides of each axis.
		int nPadX = spTUB_1.m_x - spTUB_A.m_x;
		int nPadY = spTUB_1.m_y - spTUB_A.m_y;
		tabScrollObj_.Padding( nPadX, nPadX, nPadY, nPadY );

		tabGroup_ = masterData_.mStorageGroup.GetAllList();
		// Restores the stored category's tab if it is still listed, otherwise tab 0;
		// tabGroup_[selectCategoryIndex_] is then read, so the group list must not be empty.
		selectCategoryIndex_ = 0;
		for( int i = 0; i < tabGroup_.Count; i ++ ) {
			if( selectCategory_ == tabGroup_[i].group ) {
				selectCategoryIndex_ = i;
				break;
			}
		}
		selectCategory_ = tabGroup_[selectCategoryIndex_].group;

		{ // 使用するものだけテクスチャ参照を取る
			Dictionary<string, byte[]> ArchiveTable = uio_storage_archive_.archive;
			string uio_tub_name = "confirmation_tub.uio";
			int maxCategoryNum = 5;// AR外のカテゴリは内包しない
			// Builds a fixed pool of five tab objects; ObjectCommit below sets how many data rows
			// are scrolled through them.
			for( int i = 0; i < maxCategoryNum; ++ i ) {
				GameObject obj = new GameObject();
				RectTransform rectTransform = obj.AddComponent<RectTransform>();
				obj.name = (i+1).ToString();
				UIOHelper uio = UIOHelper.LoadBinary( uio_tub_name, ArchiveTable[uio_tub_name], canvasScaler_, rectTransform, uioPrefab_, false );
				uio.Setup(uio_storage_archive_.textures);
				// Uses the same 720 scroll position as the item rows and cells.
				uio.SetScrollPosition(720.0f);

				rectTransform.sizeDelta = new Vector2( rect.width, rect.height );

				GameObject spotObj = uio.CreateSpotObject("pattern_tub");
				Button button = UIHelper.CreateButton(spotObj);

				tabScrollObj_.AddObject( obj, rect.width, rect.height, UpdateScrollTab );

				tabUIOs_.Add(uio);
				tabButtons_.Add(button);
			}
		}

		tabScrollObj_.ObjectCommit( tabGroup_.Count );

	}

	/// <summary>
	/// Pooled buttons are reused for different tabs, so old listeners are removed and the lambda
	/// captures this tab's data index.
	/// </summary>
	void CreateTabButton(UIOHelper uio, Button button, int index){
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener( ()=>{
			mainButton_ = MainButton.CATEGORY;
			tempCategoryIndex_ = index;
			UpdateTab(uio, button);
		} );
	}

	/// <summary>
	/// index picks the pooled slot, count the tabGroup_ row it now shows.
	/// </summary>
	void UpdateScrollTab( int index, int count ) {
		MStorageGroup.One one = tabGroup_[count];
		UIOHelper uio = tabUIOs_[index];
		Button button = tabButtons_[index];

		// アイコン
		Texture2D tex = (Texture2D)materialData_.GetStorageGroupIcon( one.group );
		if( null == tex ) {
			// Groups without an icon show the default sprite's texture.
			tex = defaultSprite_.texture;
		}
		uio.SetTexture( "dummy_tub", tex );
		CreateTabButton(uio, button, count);

		// The selected tab shows the pressed pattern (1) and cannot be clicked again.
		if( count == selectCategoryIndex_ ) {
			// 押されている
			uio.ChangeSpotTag( "pattern_tub", 1 );
			button.interactable = false;
		} else {
			// でてます
			uio.ChangeSpotTag( "pattern_tub", 0 );
			button.interactable = true;
		}
	}

	/// <summary>
	/// Runs at click time, so the pressed look changes before MainStep switches the list; it resets
	/// every pooled tab, then presses the clicked one.
	/// </summary>
	void UpdateTab(UIOHelper uio, Button button){
		for( int i = 0; i < tabUIOs_.Count; i ++ ) {
			tabUIOs_[i].ChangeSpotTag( "pattern_tub", 0 );
			tabButtons_[i].interactable = true;
		}
		uio.ChangeSpotTag( "pattern_tub", 1 );
		button.interactable = false;
	}

	void ReleaseTabScroll() {
		UIOHelper.Release(tabUIOs_);
		tabButtons_.Clear();

		// リストの解放
		SavingScrollObject.Release( ref tabScrollObj_ );
	}

	/// <summary>
	/// Row spacing is the vertical gap from thum_01's bottom to thum_02's top; the right padding is
	/// 0.
	/// </summary>
	void CreateItemScroll() {
		UIO.UIOSpot spAREA = uio_storage_.FindSpot( "scroll_area_02" );
		{ // List作成
			UIO.UIOSpot spTH_1 = uio_storage_.FindSpot( "thum_01" );
			UIO.UIOSpot spTH_2 = uio_storage_.FindSpot( "thum_02" );
			int nPadX = spTH_1.m_x - spAREA.m_x;
			int nPadY = spTH_1.m_y - spAREA.m_y;
			int nSpace = spTH_2.m_y - (spTH_1.m_y + spTH_1.m_height);

			scrollObj_ = new SavingScrollObject( uio_storage_layer_.transform, (float)spAREA.m_width, (float)spAREA.m_height );
			scrollObj_.Position( spAREA.m_x, -spAREA.m_y ).Padding( nPadX, 0, nPadY, nPadY ).Spacing( nSpace );
		}

		{ //リストに使う行を作る
			Dictionary<string, byte[]> ArchiveTable = uio_storage_archive_.archive;
			string uio_line_name = "confirmation_item_01.uio";
			string uio_one_name = "confirmation_item_02.uio";

			int maxItems = 7;
			// Pools seven lines of ITEM_PAR_LINE cells each, 21 cells in all; each cell is placed
			// at its line's thum_NN spot.
			for( int i = 0; i < maxItems; ++ i ) {
				GameObject objLine = new GameObject();
				RectTransform rectTransformLine = objLine.AddComponent<RectTransform>();
				objLine.name = (i+1).ToString();
				UIOHelper uioLine = UIOHelper.LoadBinary( uio_line_name, ArchiveTable[uio_line_name], canvasScaler_, rectTransformLine, uioPrefab_, false );
				uioLine.Setup(uio_storage_archive_.textures);
				uioLine.SetScrollPosition(720.0f);

				// 行ごとに作る
				for( int p = 0; p < ITEM_PAR_LINE; ++ p ) {
					GameObject objOne = new GameObject();
					RectTransform rectTransformOne = objOne.AddComponent<RectTransform>();
					objOne.name = (p+1).ToString();
					UIOHelper uioOne = UIOHelper.LoadBinary( uio_one_name, ArchiveTable[uio_one_name], canvasScaler_, rectTransformOne, uioPrefab_, false );
					uioOne.Setup(uio_storage_archive_.textures);
					uioOne.SetScrollPosition(720.0f);

					UIO.UIOSpot spot = uioLine.FindSpot( string.Format( "thum_{0:00}", p + 1 ));

					int width = uioOne.m_uioScene.m_width;
					int height = uioOne.m_uioScene.m_height;
					rectTransformOne.anchorMin = new Vector2( 0.0f, 1.0f );
					rectTransformOne.anchorMax = new Vector2( 0.0f, 1.0f );
					rectTransformOne.pivot = new Vector2( 0.0f, 1.0f );
					// Cells are anchored and pivoted at the top-left corner, so the thum_NN spot
					// coordinates map to their place in the row, with y negated as spot y grows downward.
					rectTransformOne.anchoredPosition = new Vector2( spot.m_x, -spot.m_y );
					rectTransformOne.sizeDelta = new Vector2( width, height );

					// 行に追加
					rectTransformOne.SetParent(rectTransformLine, false);

					GameObject spotObj = uioOne.CreateSpotObject("dummy_thum");
					UIHelper.CreateButton(spotObj);

					itemListObj_Ones_.Add( objOne );
					itemListUIO_Ones_.Add( uioOne );
					// Cells and lines start hidden; UpdateScrollOne shows the cells that have
					// data.
					uioOne.SetActive(false);
				}

				int lineWidth = uioLine.m_uioScene.m_width;
				int lineHeight = uioLine.m_uioScene.m_height;
				scrollObj_.AddObject( objLine, new Vector2( lineWidth, lineHeight ), UpdateScrollOne );

				// 行リストに登録
				itemListUIO_Lines_.Add( uioLine );
				objLine.SetActive( false );
			}
		}

		// リストの中身を作る
		CreateItemList();
		// 行数確定(スクロール部分のサイズも確定する)
		if( 0 < itemListIDs_.Count ) {
			// Rounds the item count up to whole rows: 7 items give (7-1)/3+1 = 3 rows, 3 items
			// give 1. Zero is handled separately, since (0-1)/3+1 would give 1.
			scrollObj_.ObjectCommit( ( itemListIDs_.Count - 1 ) / ITEM_PAR_LINE + 1 );
		} else {
			scrollObj_.ObjectCommit( 0 );
		}

		scrollObj_.SetScrollBar( storageScrollBar_ );
		// Starts the list at the 1.0 end of its scroll range, which ItemListResize resets to after
		// each category switch.
		scrollObj_.NormalizedPosition( 1.0f );
		uio_storage_.Update();
	}

	/// <summary>
	/// Lists only entries the user has in the matching have-dictionary, ordered by the master sort
	/// value with the ID as tiebreaker. Categories other than the two food ones leave the list
	/// empty.
	/// </summary>
	void CreateItemList() {
		itemListIDs_.Clear();

		if( OpenCategory.FOOD_MATERIAL == selectCategory_ ) {
			var list = masterData_.mFoodMaterial.dict
				.Where(s=>userData_.haveFoodMaterial.ContainsKey(s.Key) == true)
				.OrderBy((s)=>s.Value.sort)
				.ThenBy((s)=>s.Key)
				.ToList();
			foreach(var one in list) {
				itemListIDs_.Add(one.Key);
			}
		}
		else if( OpenCategory.FOOD == selectCategory_ ) {
			var list = masterData_.mFood.dict
				.Where(s=>userData_.haveFood.ContainsKey(s.Key) == true)
				.OrderBy((s)=>s.Value.sort)
				.ThenBy((s)=>s.Key)
				.ToList();
			foreach(var one in list) {
				itemListIDs_.Add(one.Key);
			}
		}

	}

	/// <summary>
	/// Recomputes the row count with the same rounding as CreateItemScroll and resets the scroll
	/// position after the category changes.
	/// </summary>
	void ItemListResize() {
		if( 0 < itemListIDs_.Count ) {
			scrollObj_.Resize( ( itemListIDs_.Count - 1 ) / ITEM_PAR_LINE + 1, 0.0f );
			scrollObj_.NormalizedPosition( 1.0f );
		} else {
			scrollObj_.Resize( 0, 0.0f );
			scrollObj_.NormalizedPosition( 1.0f );
		}
	}

	void UpdateScrollOne( int index, int count ) {
		UIOHelper uioLine = itemListUIO_Lines_[index];
		for( int i = 0; i < ITEM_PAR_LINE; ++ i ) {
			int uio_id = index * ITEM_PAR_LINE + i;
			UIOHelper uioOne = itemListUIO_Ones_[uio_id];
			int item_id = count * ITEM_PAR_LINE + i;

			// Positions past the end of the list hide their cell, so a last row with 1 or 2 items
			// shows only those cells.
			if( itemListIDs_.Count <= item_id ) {
				uioOne.SetActive( false );
				continue;
			}
			uioOne.SetActive( true );
			var obj = itemListObj_Ones_[uio_id];

			// item_id now holds the item ID, not the list position; it is declared inside the
			// loop, so each cell's click lambda keeps its own value.
			item_id = itemListIDs_[item_id];
			int num = 0;
			Texture tex = null;

			if( OpenCategory.FOOD_MATERIAL == selectCategory_ ) {
				var food = mainField_.GetFoodAfterIcon(item_id);
				tex = food.texture;
				num = userData_.HaveFoodMaterialNum(item_id);
			}
			else if( OpenCategory.FOOD == selectCategory_ ) {
				tex = mainField_.GetFoodIcon(item_id);
				num = userData_.HaveFoodNum(item_id);
			}

			uioOne.SetTexture( "dummy_thum", tex );
			uioOne.SetNumber( "num_have", num );

			//ボタン設定
			var button = obj.transform.Find("dummy_thum").GetComponent<Button>();
			// The pooled cell's button is rebound on every refill, so it only ever selects the
			// item it currently shows.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener( () => {
				OnItemSelect( item_id );
			} );
		}
	}

	void ReleaseItemList() {
		UIOHelper.Release(itemListUIO_Lines_);
		UIOHelper.Release(itemListUIO_Ones_);

		// リストの解放
		SavingScrollObject.Release( ref scrollObj_ );
	}

	/// <summary>
	/// Opens the detail window over the list. If the master entry is missing, both name texts stay
	/// empty but the icon and count are still set.
	/// </summary>
	void OnItemSelect( int item_id ) {

		sound_.PlaySe(Sound.SeID.BUTTON);

		{ // ウインドウON
			uio_storage_.ChangeSpotTag( "onoff_window", 1 );

			Texture		tex	= null;
			string		txt1	= string.Empty;
			string		txt2	= string.Empty;
			int			num		= 0;

			if( OpenCategory.FOOD_MATERIAL == selectCategory_ ) {
				var food = mainField_.GetFoodAfterIcon(item_id);
				tex = food.texture;
				var m = masterData_.mFoodMaterial.Get(item_id);
				if(m!=null){
					txt1 = m.name;
					txt2 = m.name2;
				}
				num = userData_.HaveFoodMaterialNum(item_id);
			}
			else if( OpenCategory.FOOD == selectCategory_ ) {
				tex = mainField_.GetFoodIcon(item_id);
				var f = masterData_.mFood.Get(item_id);
				if(f!=null){
					txt1 = f.name;
					txt2 = f.name2;
				}
				num = userData_.HaveFoodNum(item_id);
			}

			uio_storage_.SetTexture( "img00020", tex );
			uio_storage_.SetText( "txt00000", txt1 );
			uio_storage_.SetText( "txt_name_2", txt2 );
			uio_storage_.SetNumber( "num00000", num );
		}
	}

	/// <summary>
	/// Handles at most one button action per frame and then clears it. CLOSE closes the detail
	/// window and leaves the loop, after which the slide-out runs.
	/// </summary>
	IEnumerator MainStep() {

		InitMain();

		while(true) {

			if (MainButton.NONE != mainButton_){
				if(mainButton_ == MainButton.CLOSE){
					sound_.PlaySe(Sound.SeID.OPEN_MENU);
					uio_storage_.ChangeSpotTag("onoff_window", 0);
					break;
				}
				// Switching category rebuilds and resizes the item list and closes any open detail
				// window.
				if(mainButton_ == MainButton.CATEGORY){
					sound_.PlaySe(Sound.SeID.TAB);
					selectCategoryIndex_ = tempCategoryIndex_;
					selectCategory_ = tabGroup_[selectCategoryIndex_].group;
					CreateItemList();
					ItemListResize();
					uio_storage_.ChangeSpotTag( "onoff_window", 0 );
				}
				mainButton_ = MainButton.NONE;
			}

			yield return null;
		}

		yield return StartCoroutine( HideListWindow() );
	}

	/// <summary>
	/// Drops any button pressed during the slide-in, so it has no effect once polling starts.
	/// </summary>
	void InitMain() {
		mainButton_ = MainButton.NONE;
	}
}
}
