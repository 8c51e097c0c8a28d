using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace VelteRo
{
	//==========================================================================
	// Class GetItemEffect
	//==========================================================================
	public class GetItemEffect : SubScene
	{
		//----------------------------------------------------------------------
		// Enum
		private enum Type
		{
			/// <summary>
			/// Each value selects a branch in LoadUIO. DIA and LOGIN share dia_effect.uio but set
			/// ctl00000 to different states (0 and 2). LIMIT_OVER is the only value that shows
			/// limitover_obj_ instead of effect_obj_ in EffectStep.
			/// </summary>
			DIA = 0,
			FOOD_CREATE,
			LOGIN,
			RUNWAY,
			LIMIT_OVER,
		}

		//----------------------------------------------------------------------
		// Field
		private Sound				sound_ = null;
		private CanvasScaler		UICanvasScaler_ = null;
		private RectTransform		uio_effect_rect_ = null;
		private GameObject			effect_obj_ = null;
		private Material			effect_material_ = null;
		private GameObject			limitover_obj_ = null;
		private UIOZipArchive		uio_archive_ = null;
		private UIOHelper			uio_ = null;
		/// <summary>
		/// before_ and after_ are read only by the FOOD_CREATE and LIMIT_OVER layouts. For
		/// LIMIT_OVER, after_ is also the state index for the road_clear spot tag.
		/// </summary>
		private int					before_ = 0;
		private int					after_ = 0;
		/// <summary>
		/// Set by every setter and placed on effect_material_ in LoadUIO.
		/// </summary>
		private Texture				texture_ = null;
		private Type				type_ = Type.DIA;
		/// <summary>
		/// Records each icon obtained through MaterialData so ReleaseIcon can return them. The
		/// setters that take their texture from MainField (GetCreateFood, GetFoodMaterial, GetFood,
		/// GetRecipe) add nothing. Each setter call appends, so calling setters twice leaves two
		/// entries.
		/// </summary>
		private List<KeyValuePair<MaterialData.Type, int>> materialList_ = new List<KeyValuePair<MaterialData.Type, int>>();
		private string				message1_ = string.Empty;
		private string				message2_ = string.Empty;
		private string				message3_ = string.Empty;


		//----------------------------------------------------------------------
		// Method

		//----------------------------------------------------------------------
		// 初期化
		private void Awake()
		{
			// When the root is not booted, the method returns before caching anything, so every
			// reference below stays null in that case.
			if ( Root.IsRootBoot() == false ) { Root.RootBoot();	return; }

			sound_ = Sound.Get();

			//------------------------------------------------------------------
			Transform camera = transform.Find( "Camera" );
			Rect viewport = Util.ScreenViewPort();
			// Both cameras are clipped to Util.ScreenViewPort and have this value added to their
			// own prefab depth. This places them relative to the cameras already in the scene.
			float largest_depth = Util.LargestCameraDepth();

			Camera ui_camera = camera.Find( "UICamera" ).GetComponent<Camera>() as Camera;
			ui_camera.rect = viewport;
			ui_camera.depth += largest_depth;

			Camera effect_camera = camera.Find( "EffectCamera" ).GetComponent<Camera>() as Camera;
			effect_camera.rect = viewport;
			effect_camera.depth += largest_depth;

			//------------------------------------------------------------------
			RectTransform canvas = transform.Find( "UICanvas" ).GetComponent<RectTransform>() as RectTransform;
			UICanvasScaler_ = canvas.GetComponent<CanvasScaler>() as CanvasScaler;

			Transform rect_game = canvas.Find( "RectMask" );

			uio_effect_rect_ = rect_game.Find( "UIO_Effect" ).GetComponent<RectTransform>() as RectTransform;

			//------------------------------------------------------------------
			effect_obj_ = transform.Find( "DiaEffect" ).gameObject as GameObject;
			Transform effect_obj = effect_obj_.transform;
			// Reading MeshRenderer.material gives this renderer its own material instance, so the
			// texture set in LoadUIO changes only this mesh.
			effect_material_ = effect_obj.Find( "dia_null/diamond/Item" ).GetComponent<MeshRenderer>().material as Material;
			// Both 3D effects start hidden. EffectStep activates exactly one of them, chosen by
			// type_.
			effect_obj_.SetActive( false );

			//------------------------------------------------------------------
			limitover_obj_ = transform.Find( "LimitoverEffect" ).gameObject as GameObject;
			limitover_obj_.SetActive( false );
		}

		//----------------------------------------------------------------------
		// 解放
		public override void Release()
		{
			ReleaseUIO();

			ReleaseIcon();
		}

		//----------------------------------------------------------------------
		// 駆動
		public override IEnumerator Drive()
		{
			// If the performance archive cannot be created, Drive ends at once: no layout is built
			// and no effect or sound plays.
			if( LoadUIO() == false ) { yield break; }
			yield return EffectStep();
		}

		//----------------------------------------------------------------------
		// UIロード
		private bool LoadUIO()
		{
			uio_archive_ = UIOZipDataHolder.CreatePerformance();
			if( uio_archive_ == null ) { return false; }

			// Layouts are looked up by file name. A name missing from the archive makes the
			// indexer throw KeyNotFoundException.
			Dictionary<string, byte[]> archive = uio_archive_.archive;
			Texture []textures = uio_archive_.textures;
			GameObject uio_prefab = UIOHelper.UIOPrefab();

			// The five branches cover every Type value, so uio_ is always assigned before
			// uio_.Update below.
			if( type_ == Type.DIA ) {
				string uio_name = "dia_effect.uio";
				uio_ = UIOHelper.LoadBinary( uio_name, archive[uio_name], UICanvasScaler_, uio_effect_rect_, uio_prefab,false );
				uio_.Setup( textures );

				// State 0 is the DIA appearance. The LOGIN branch sets state 2 on the same tag and
				// fills only txt00002.
				uio_.ChangeSpotTag( "ctl00000", 0, 0, true );
				uio_.SetText( "txt00000", message1_ );
				uio_.SetText( "txt00002", message2_ );
			} else if( type_ == Type.FOOD_CREATE ) {
				string uio_name = "ryouri_effect.uio";
				uio_ = UIOHelper.LoadBinary( uio_name, archive[uio_name], UICanvasScaler_, uio_effect_rect_, uio_prefab,false );
				uio_.Setup( textures );

				uio_.SetText( "txt00000", message1_ );
				uio_.SetNumber( "num_level_befor", before_ );
				uio_.SetNumber( "num_level_after", after_ );
			} else if( type_ == Type.LOGIN ) {
				string uio_name = "dia_effect.uio";
				uio_ = UIOHelper.LoadBinary( uio_name, archive[uio_name], UICanvasScaler_, uio_effect_rect_, uio_prefab,false );
				uio_.Setup( textures );

				uio_.ChangeSpotTag( "ctl00000", 2, 0, true );
				uio_.SetText( "txt00002", message1_ );
			} else if( type_ == Type.RUNWAY ) {
				// The file name contains a space, and it must match the archive key exactly.
				string uio_name = "runway lord_effect.uio";
				uio_ = UIOHelper.LoadBinary( uio_name, archive[uio_name], UICanvasScaler_, uio_effect_rect_, uio_prefab,false );
				uio_.Setup( textures );

				uio_.SetText( "txt00000", message1_ );
				uio_.SetText( "txt00002", message2_ );
			} else if( type_ == Type.LIMIT_OVER ) {
				string uio_name = "limit_effect.uio";
				uio_ = UIOHelper.LoadBinary( uio_name, archive[uio_name], UICanvasScaler_, uio_effect_rect_, uio_prefab,false );
				uio_.Setup( textures );

				// The spot tag state comes straight from after_. For example, LimitOver(id, 2, 3)
				// shows state 3 with the numbers 2 and 3.
				uio_.ChangeSpotTag( "road_clear", after_, 0, true );
				uio_.SetNumber( "num_origin", before_ );
				uio_.SetNumber( "num_result", after_ );
			}

			uio_.Update();

			// The texture is applied for every type, including LIMIT_OVER, even though the diamond
			// object then stays hidden.
			effect_material_.mainTexture = texture_;

			return true;
		}

		//----------------------------------------------------------------------
		// UIリリース
		private void ReleaseUIO()
		{
			// Passed by ref so the helper can clear the field along with the layout.
			UIOHelper.Release( ref uio_ );
		}
		
		//----------------------------------------------------------------------
		// エフェクト演出
		private IEnumerator EffectStep()
		{
			// The same LVUP sound plays for every type.
			sound_.PlaySe( Sound.SeName.LVUP );
			if( type_ == Type.LIMIT_OVER ) { 
				limitover_obj_.SetActive( true );
			}else{
				effect_obj_.SetActive( true );
			}
			
			bool isTouch = false;

			// A button is created over the box00001 spot. The lambda captures the local isTouch,
			// so the loop below sees clicks made through it.
			Button button = UIHelper.CreateButton( uio_.CreateSpotObject( "box00001", true ) );
			button.onClick.AddListener( delegate() { isTouch = true; } );

			yield return new WaitForSeconds( 1.0f );

			// The flag is reset after the one-second delay, so a tap made during that second is
			// discarded. The effect therefore lasts at least one second and then waits for a fresh
			// tap.
			isTouch = false;
			while( isTouch==false ) {
				yield return null;
			}
			// Only the spot area is released here. The button's listener is not removed
			// explicitly.
			uio_.ReleaseSpotArea();
		}
		

		//----------------------------------------------------------------------
		// Dia取得
		public void GetCookDia( int count )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			type_ = Type.DIA;
			message1_ = "料理の評価が上がりました";
			// With count 5, this produces dia_unit_text followed by "を5個獲得しました". GetStoryDia
			// differs only in message1_.
			message2_ = string.Format( "{0}を{1}個獲得しました", m_utility.dia_unit_text,count );
			int icon_id = m_utility.dia_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}

		//----------------------------------------------------------------------
		// 料理作成
		public void GetCreateFood( int food_id,int before_cnt,int after_cnt )
		{
			MasterData m_master = MasterData.Get();
			MUtility m_utility = m_master.mUtility;
			MFood.One food = m_master.mFood.Get( food_id );  

			type_ = Type.FOOD_CREATE;
			// The shown count is the difference between the two totals. For example, before_cnt 3
			// and after_cnt 7 give 4, while the layout shows 3 and 7 as the level numbers.
			message1_ = string.Format( "{0}を{1}個作りました", food.Name(),( after_cnt-before_cnt ) );
			before_ = before_cnt;
			after_ = after_cnt;
			texture_ = MainField.Get().GetFoodIcon( food_id );
		}

		//----------------------------------------------------------------------
		// ストーリー進展報酬
		public void GetStoryDia( int count )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			type_ = Type.DIA;
			message1_ = "ストーリーが進展しました";
			message2_ = string.Format( "{0}を{1}個獲得しました", m_utility.dia_unit_text,count );
			int icon_id = m_utility.dia_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}

		//---------------------------------------------------------------------- 
		// ログインボーナス
		public void GetLoginBonus( int count )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			type_ = Type.LOGIN;
			// LOGIN puts the gain line in message1_, which LoadUIO writes to txt00002. There is no
			// headline text in this case.
			message1_ = string.Format( "{0}を{1}個獲得しました", m_utility.dia_unit_text,count );
			int icon_id = m_utility.dia_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}
		
		/// <summary>
		/// Every setter that takes a reason uses the RUNWAY layout, with reason as the headline
		/// (txt00000) and message2_ as the gain line (txt00002). Here the count comes before the
		/// money unit text with no "を" or "個". For example, count 100 gives "100", then the unit,
		/// then "獲得しました".
		/// </summary>
		public void GetMoney( string reason, int count )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}{1}獲得しました", count, m_utility.money_unit_text );
			int icon_id = m_utility.money_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}
		
		public void GetDia( string reason, int count )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}を{1}個獲得しました", m_utility.dia_unit_text,count );
			int icon_id = m_utility.dia_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}
		public void GetCard( string reason, int card_id )
		{
			MCard.One card = MasterData.Get().mCard.Get( card_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}を獲得しました", card.Name());
			texture_ = MaterialData.Get().GetCardIcon( card_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CardIcon, card_id ) );
		}
		
		public void GetAvatar( string reason, int avatar_id )
		{
			MAvatar.One avatar = MasterData.Get().mAvatar.Get( avatar_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}を獲得しました", avatar.Name());
			texture_ = MaterialData.Get().GetAvatarIcon( avatar_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.AvatarIcon, avatar_id ) );
		}
		
		public void GetInterior( string reason, int interior_id,int count )
		{
			MInterior.One interior = MasterData.Get().mInterior.Get( interior_id );
			type_ = Type.RUNWAY;
			message1_ = reason;

			// Only counts above 1 are shown. A count of 1, 0 or a negative value gives the text
			// without a number.
			if(1 < count){
				message2_ = string.Format( "{0}を{1}個獲得しました", interior.Name(), count );
                 
			}else{ 
				message2_ = string.Format( "{0}を獲得しました", interior.Name()); 
			}
			 
			texture_ = MaterialData.Get().GetInteriorIcon( interior_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.InteriorIcon, interior_id ) );
		}
		
		public void GetItem( string reason, int item_id,int count )
		{
			MItem.One item = MasterData.Get().mItem.Get( item_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			if(1 < count){
				message2_ = string.Format( "{0}を{1}個獲得しました", item.Name(),count);
			}else{ 
				message2_ = string.Format( "{0}を獲得しました", item.Name());
			}

			texture_ = MaterialData.Get().GetItemIcon( item_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.ItemIcon, item_id ) );
		}
		
		public void GetFoodMaterial( string reason, int food_material_id,int count )
		{
			MFoodMaterial.One food_material = MasterData.Get().mFoodMaterial.Get( food_material_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			if(1 < count){
				message2_ = string.Format( "{0}を{1}個獲得しました", food_material.Name(),count);
			}else{ 
				message2_ = string.Format( "{0}を獲得しました", food_material.Name());
			}
			// The texture comes from the sprite MainField returns. No materialList_ entry is
			// added, so ReleaseIcon does not touch it.
			Sprite sprite = MainField.Get().GetFoodAfterIcon( food_material_id );
			texture_ = sprite.texture;
		}
		
		public void GetFood( string reason, int food_id,int count )
		{
			MFood.One food = MasterData.Get().mFood.Get( food_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			if(1 < count){
				message2_ = string.Format( "{0}を{1}個獲得しました", food.Name(),count);
			}else{ 
				message2_ = string.Format( "{0}を獲得しました", food.Name());
			}
			
			texture_ = MainField.Get().GetFoodIcon( food_id );
		}
		
		public void GetRecipe( string reason, int food_id )
		{
			MFood.One food = MasterData.Get().mFood.Get( food_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}のレシピを獲得しました", food.Name() );
			texture_ = MainField.Get().GetFoodIcon( food_id );
		}
		
		public void GetCardStory( string reason, int card_story_id )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			MCharaStory.One card_story = MasterData.Get().mCharaStory.Get( card_story_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			// The display text uses the record's name field rather than a Name() call. The icon is
			// the common story icon, not one specific to the story.
			message2_ = string.Format( "{0}が解放されました", card_story.name );
			int icon_id = m_utility.story_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}
		
		public void GetVoice( string reason, int chara_voice_id )
		{
			MUtility m_utility = MasterData.Get().mUtility;
			MCharaVoice.One chara_voice = MasterData.Get().mCharaVoice.Get( chara_voice_id );
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = string.Format( "{0}が解放されました", chara_voice.name );
			int icon_id = m_utility.voice_icon;
			texture_ = MaterialData.Get().GetCommonIcon( icon_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CommonIcon, icon_id ) );
		}
		
		public void GetExceed( string reason, int card_id )
		{
			type_ = Type.RUNWAY;
			message1_ = reason;
			message2_ = "才能開花しました";
			// Uses the post-bloom card icon, and records it under CardIconAfter so it is released
			// with the matching type.
			texture_ = MaterialData.Get().GetCardIconAfter( card_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CardIconAfter, card_id ) );
		}

		/// <summary>
		/// The message fields are left untouched because the LIMIT_OVER layout shows only the two
		/// numbers and the spot tag state.
		/// </summary>
		public void LimitOver( int card_id, int before, int after )
		{
			type_ = Type.LIMIT_OVER;
			before_ = before;
			after_ = after;
			texture_ = MaterialData.Get().GetCardIcon( card_id );
			materialList_.Add( new KeyValuePair<MaterialData.Type, int>( MaterialData.Type.CardIcon, card_id ) );
		}
		
		//----------------------------------------------------------------------
		// アイコンのリリース
		private void ReleaseIcon()
		{
			// The whole list is passed in one call. The list is not cleared here, so its entries
			// stay in materialList_ after the release.
			MaterialData.Get().ReleaseTypeValue( materialList_ );
		}
	}
}
