/*
 * Runs a character gallery scene as a tree of coroutines: Drive loads every layout once, then a
 * character picker leads into a per-character detail view, which opens story, voice, still and
 * card lists as well as two money dialogs. Each screen loop polls an exec field that its button
 * listeners set, runs the matching nested step with yield return, then resets the field to NONE.
 * Input is therefore read once per frame, and only the innermost running loop acts on it. Layouts
 * are toggled active per screen, and long lists are drawn by a few pooled rows that are rebound by
 * position. Textures, voices, sub-scenes and the emote object are cached in fields, and Release
 * frees them together.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using UIO;

namespace VelteRo
{
	/// <summary>
	/// Fields are shared by all nested steps. selectChara_ holds a 1-based character id, used as a
	/// master key and, minus one, as a pattern index. selectCollection_ carries the id picked in
	/// whichever list is open.
	/// </summary>
	public class CharaDetail : SubScene
	{
		/// <summary>
		/// Set by the picker's listeners and consumed by CharaSelectStep. NONE means no command is
		/// pending.
		/// </summary>
		private enum CharaSelectExec
		{
			NONE,
			BACK,
			SELECT,
			ADD_MONEY,
			ADD_DIA,
		};

		/// <summary>
		/// Shared by DetailStep, StoryListStep and VoiceListStep. While a list step runs, the
		/// detail loop is suspended, so this one field carries the list's commands. The detail
		/// loop's reset after the nested step returns keeps a list's BACK from also closing the
		/// detail view.
		/// </summary>
		private enum DetailExec
		{
			NONE,
			BACK,
			ADD_MONEY,
			ADD_DIA,
			VOICE,
			STILL,
			STORY,
			CARD,
			VOICE_PLAY,
			STORY_PLAY,
			STILL_PLAY,
		};

		/// <summary>
		/// Set just before InitCollectionUIO. CreateCollectionScroll branches on it to choose the
		/// id source, the row layout file and the row binder.
		/// </summary>
		private enum CollectionType
		{
			STORY,
			VOICE,
			STILL,
		};

		private enum StillExec
		{
			NONE,
			BACK,
			PREVIEW,
			ADD_MONEY,
			ADD_DIA,
		};

		/// <summary>
		/// MAX is the number of real orders and serves as the modulo when the sort toggle cycles
		/// the value.
		/// </summary>
		private enum CardOrder
		{
			ASCENDING,	// 昇順
			DESCENDING,	// 降順
			
			MAX
		}

		private enum CardExec
		{
			NONE,
			BACK,
			SHOW_CARD_DETAIL,
			ADD_MONEY,
			ADD_DIA,
		};

		private MasterData				masterData_;
		private MaterialData			materialData_;
		private UserData				userData_;
		private Sound					sound_;
		private List<Texture2D>			bgTexture_ = new List<Texture2D>();
		/// <summary>
		/// Set by a picker button to i + 1, so ids run from 1 to 6 there. Code that indexes
		/// per-character tables subtracts one, so id 1 maps to entry 0.
		/// </summary>
		private int						selectChara_;
		private List<SubScene>			subScenes_ = new List<SubScene>();
		/// <summary>
		/// Small character images keyed by chara id. InitCharaSelect acquires each id once, and
		/// ReleaseCharaTexture releases each key once.
		/// </summary>
		private Dictionary<int, Texture> charaTextures_ = new Dictionary<int, Texture>();
		private CharaSelectExec			charaSelectExec_;
		private Camera					emoteCamera_;
		private Transform				emoteLayer_;
		private GameObject				emoteObject_;
		private DetailExec				detailExec_ = DetailExec.NONE;
		private CollectionType			collectionType_;
		/// <summary>
		/// Data ids for the collection list. The pooled rows are held at matching slots of
		/// collectionListObjs_ and collectionListUIOs_, so slot k of both lists is the same row.
		/// </summary>
		private List<int>				collectionListIDs_ = new List<int>();
		private List<GameObject>		collectionListObjs_ = new List<GameObject>();
		private List<UIOHelper>			collectionListUIOs_ = new List<UIOHelper>();
		private SavingScrollObject		collectionScrollObj_;
		/// <summary>
		/// The id picked in the open list: a story, voice, still or card id, depending on which
		/// listener set it.
		/// </summary>
		private int						selectCollection_;
		private EmotePlayer				emotePlayer_;
		private RectTransform			uiCanvasRect_;
		private CanvasScaler			bgUICanvasScaler_;
		private CanvasScaler			uiCanvasScaler_;
		private GameObject				uioPrefab_;
		private Sprite					defaultSprite_;
		private RectTransform			uioBgUILayer_ = null;
		private RectTransform			uioSelectLayer_ = null;
		private RectTransform			uioProfLayer_ = null;
		private RectTransform			uioStoryLayer_ = null;
		private RectTransform			uioStillLayer_ = null;
		private RectTransform			uioCardLayer_ = null;
		private bool					isPlay_;
		/// <summary>
		/// Id of the voice whose audio is loaded, or 0 for none. ReleaseVoice releases audio only
		/// when the value is above zero, then sets it back to 0.
		/// </summary>
		private int						lastPlayVoice_;
		/// <summary>
		/// The watcher started by VoicePlay, or null. It is kept so that a new play or ReleaseVoice
		/// can stop it before it changes the emote.
		/// </summary>
		private IEnumerator				voiceStopCoroutine;
		private SavingScrollObject		stillScrollObj_;
		private	List<int>				stillListIDs_ = new List<int>();
		private List<GameObject>		stillListObjs_ = new List<GameObject>();
		private List<UIOHelper>			stillListUIOs_ = new List<UIOHelper>();
		private GameObject				stillListScrollBarObj_;
		private Scrollbar				stillListScrollBar_;
		private GameObject				stillObj_;
		private Sprite					loadStill_;
		/// <summary>
		/// File name behind loadStill_. Previewing the same still again reuses the sprite instead
		/// of loading it again.
		/// </summary>
		private string					lastLoadStill = string.Empty;
		private StillExec				stillExec_ = StillExec.NONE;
		private UIOZipArchive uio_chara_prof_archive_ = null;
		private UIOHelper uio_chara_select_ = null;
		private UIOHelper uio_chara_bg_ = null;
		private UIOHelper uio_chara_prof_ = null;
		private UIOHelper uio_chara_story_ = null;
		private UIOHelper uio_chara_card_1_ = null;
		private UIOHelper uio_chara_still_1_ = null;
		private Camera		bgCamera_;
		private Camera		bgEffectCamera_;
		private RectTransform	bgRect_;
		private Transform		bgEffectTf_;
		private List<int>				cardListIDs_ = new List<int>();
		private List<GameObject>		cardListObjs_ = new List<GameObject>();
		private List<UIOHelper>			cardListUIOs_ = new List<UIOHelper>();
		private SavingScrollObject		cardScrollObj_;
		private GameObject				cardListScrollBarObj_;
		private Scrollbar				cardListScrollBar_;
		private CardOrder				cardOrder_;
		private CardExec				cardExec_;
		/// <summary>
		/// Card thumbnails cached by card id. The two dictionaries are split by whether the owned
		/// card has imageChange set, and ReleaseCard releases each key once.
		/// </summary>
		private Dictionary<int, Texture> cardImages_ = new Dictionary<int, Texture>();
		private Dictionary<int, Texture> cardAfterImages_ = new Dictionary<int, Texture>();

		// 解放
		private void ReleaseSubScenes()
		{
			// Frees any sub-scene still listed. Each step removes its sub-scene from the list only
			// after that sub-scene's Drive has finished.
			SubScene.ReleaseSubScene( subScenes_ );
		}

		//-------------------------------------------------------------
		// Unityからの呼び出し
		//-------------------------------------------------------------

		// イニシャライズ
		private void Awake()
		{
			// If the root is not booted, this boots it and returns, leaving every field below
			// unset.
			if (!Root.IsRootBoot()) {
				Root.RootBoot();
				return;
			}
			
			masterData_		= MasterData.Get();
			materialData_	= MaterialData.Get();
			userData_		= UserData.Get();
			sound_			= Sound.Get();

			Transform camera = transform.Find("Camera");

			// BGカメラ初期化
			Rect viewPort   = Util.ScreenViewPort();
			// Every camera gets the same viewport and has the same amount added to its prefab
			// depth, so their draw order relative to each other stays as authored.
			float depth		= Util.LargestCameraDepth();
			bgCamera_		= camera.Find("BgCamera").GetComponent<Camera>();
			bgCamera_.rect  = viewPort;
			bgCamera_.depth += depth;

			// BGエフェクトカメラ初期化
			bgEffectCamera_		 = camera.Find("BgEffectCamera").GetComponent<Camera>();
			bgEffectCamera_.rect = viewPort;
			bgEffectCamera_.depth += depth;

			// 背景UIカメラ初期化
			Camera bgUICamera	= camera.Find("BgUICamera").GetComponent<Camera>();
			bgUICamera.rect		= viewPort;
			bgUICamera.depth	+= depth;

			// Emoteカメラ初期化
		    emoteCamera_ = camera.Find("EmoteCamera").GetComponent<Camera>();
		    emoteCamera_.rect = viewPort;
		    emoteCamera_.depth += depth;

			// UIカメラ初期化
		    Camera uiCamera = camera.Find("UICamera").GetComponent<Camera>();
		    uiCamera.rect = viewPort;
		    uiCamera.depth += depth;

			bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
			bgEffectTf_ = transform.Find("BgEffect");

			// BGUIキャンバス初期化
			Transform bgUICanvasTf = transform.Find("BgUICanvas");
		    bgUICanvasScaler_ = bgUICanvasTf.GetComponent<CanvasScaler>();
		    uioBgUILayer_ = bgUICanvasTf.Find("RectMask/UIO_BgUI").GetComponent<RectTransform>();

		    emoteLayer_ = transform.Find("Emote");

		    // UIキャンバス初期化
		    uiCanvasRect_ 		= transform.Find("UICanvas").GetComponent<RectTransform>();
		    uiCanvasScaler_ 	= uiCanvasRect_.GetComponent<CanvasScaler>();

			Transform rectMask = uiCanvasRect_.Find("RectMask");
		    uioSelectLayer_ 	= rectMask.Find("UIO_Select").GetComponent<RectTransform>();
		    uioProfLayer_		= rectMask.Find("UIO_Prof").GetComponent<RectTransform>();
		    uioStoryLayer_ 		= rectMask.Find("UIO_Story").GetComponent<RectTransform>();
		    uioStillLayer_		= rectMask.Find("UIO_Still").GetComponent<RectTransform>();
		    uioCardLayer_		= rectMask.Find("UIO_Card").GetComponent<RectTransform>();

		    stillObj_			= rectMask.Find("Still").gameObject;
		    // The full-screen still preview starts hidden; PreviewStillStep shows it and hides it
		    // again.
		    stillObj_.SetActive(false);
		}
	
		// 完全に解放する
		public override void Release()
		{
			// Frees everything this scene may hold at any step, starting with the voice so that
			// its watcher is stopped before the emote object is destroyed last.
			ReleaseVoice();
			ReleaseStillResources();
			ReleaseCard();
			ReleaseCollectionScroll();
			ReleaseUIO();
			ReleaseSubScenes();
			ReleaseCharaTexture();
		    ReleaseEmote();
		}
		
		// メインループコルーチン
		public override IEnumerator Drive()
		{
			// LoadUIO runs before any step because every screen uses the layout helpers it fills
			// in.
			LoadUIO();
			yield return CharaSelectStep();
		}

		//-------------------------------------------------------------
		// UIO読み込み
		//-------------------------------------------------------------
		// UIO読み込み
		private bool LoadUIO()
		{
			uioPrefab_ = UIOHelper.UIOPrefab();
			defaultSprite_ = Util.LoadDefaultSprite();

			// A null archive makes this return false before any helper is created, so every uio_
			// field stays null.
			uio_chara_prof_archive_ = UIOZipDataHolder.CreateCharaDetail();
			if(uio_chara_prof_archive_ == null)
			{
				return false;
			}

			// All layout files and their shared textures come from this one archive. Each lookup
			// by file name throws KeyNotFoundException if the name is missing.
			Dictionary <string, byte []>	archive_ = uio_chara_prof_archive_.archive;
			Texture[]						textures = uio_chara_prof_archive_.textures;

			// キャラ選択
			string uio_chara_select_name = "chara_select.uio";
		    uio_chara_select_ = UIOHelper.LoadBinary(
		    	uio_chara_select_name, archive_[uio_chara_select_name], bgUICanvasScaler_, uioSelectLayer_, uioPrefab_, false);
		    uio_chara_select_.Setup(textures);

			// 背景
			string uio_chara_bg_name = "chara_bg.uio";
		    uio_chara_bg_ = UIOHelper.LoadBinary(uio_chara_bg_name, archive_[uio_chara_bg_name], bgUICanvasScaler_, uioBgUILayer_, uioPrefab_, false);
		    uio_chara_bg_.Setup(textures);
		    UIOSpot spot = uio_chara_bg_.FindSpot("box00000");
		    // Turns the box00000 spot into the emote camera's viewport, so the character renders
		    // only inside that box. The y measured from the top becomes one measured from the
		    // bottom: y 100 with height 400 gives 720 - 500 = 220.
		    Rect emoteRect = Util.ScreenViewPort(spot.m_x, 720 - (spot.m_y + spot.m_height) ,spot.m_width, spot.m_height);
		    emoteCamera_.rect = emoteRect;
		    // The background layout is built now but stays hidden until InitDetail shows it.
		    uio_chara_bg_.SetActive(false);

		    // プロフィール
		    string uio_chara_prof_name = "chara_prof_window.uio";
		    uio_chara_prof_ = UIOHelper.LoadBinary(uio_chara_prof_name, archive_[uio_chara_prof_name], uiCanvasScaler_, uioProfLayer_, uioPrefab_, false);
		    uio_chara_prof_.Setup(textures);
		    uio_chara_prof_.SetActive(false);

		    // ストーリー
		    string uio_chara_story_name = "chara_story_1.uio";
		    uio_chara_story_ = UIOHelper.LoadBinary(uio_chara_story_name, archive_[uio_chara_story_name], uiCanvasScaler_, uioStoryLayer_, uioPrefab_, false);
		    uio_chara_story_.Setup(textures);
		    uio_chara_story_.SetActive(false);
		   
		    // カード
		    string uio_chara_card_1 = "chara_card_1.uio";
		    uio_chara_card_1_ = UIOHelper.LoadBinary(uio_chara_card_1, archive_[uio_chara_card_1], uiCanvasScaler_, uioCardLayer_, uioPrefab_, false);
		    uio_chara_card_1_.Setup(textures);
		    uio_chara_card_1_.SetActive(false);

		    // 静止絵
		    string uio_chara_still_1 = "chara_still_1.uio";
		    uio_chara_still_1_ = UIOHelper.LoadBinary(uio_chara_still_1, archive_[uio_chara_still_1], uiCanvasScaler_, uioStillLayer_, uioPrefab_, false);
		    uio_chara_still_1_.Setup(textures);
		    uio_chara_still_1_.SetActive(false);


			// BG
			Texture2D bgTexture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_CharaProfile)), FilterMode.Bilinear);
			RawImage image		     = bgRect_.GetComponent<RawImage>();
			image.texture     	= bgTexture;
			bgTexture_.Add(bgTexture);
			
			return true;
		}

		// ボカシ周りアクティブ設定
		private void SetActiveBgEffect(bool isActive)
		{
			// Switches both background cameras and the objects they show as one unit. StoryStep
			// turns them off around stories that set use_bg.
			bgCamera_.gameObject.SetActive(isActive);	
			bgEffectCamera_.gameObject.SetActive(isActive);
			bgRect_.gameObject.SetActive(isActive);
			bgEffectTf_.gameObject.SetActive(isActive);
		}

	    // UIO解放
		private void ReleaseUIO()
		{
		    UIOHelper.Release(ref uio_chara_select_);		    
		    UIOHelper.Release(ref uio_chara_bg_);
		    UIOHelper.Release(ref uio_chara_prof_);
		    UIOHelper.Release(ref uio_chara_story_);
		    UIOHelper.Release(ref uio_chara_card_1_);
		    UIOHelper.Release(ref uio_chara_still_1_);
		    UIHelper.ReleaseTextures(bgTexture_);
		}

		//-------------------------------------------------------------
		// キャラ選択画面
		//-------------------------------------------------------------

		// キャラ選択画面ステップ
		private IEnumerator CharaSelectStep()
		{
			// Loops until BACK. SELECT hides the picker for the whole detail step and shows it
			// again afterwards. Each handled command is reset to NONE, so one click acts once.
			sound_.PlaySe(Sound.SeID.OPEN_SCENE);
			// Waiting for InitCharaSelect keeps the loop from reading commands before the picker's
			// buttons exist.
			yield return InitCharaSelect();
			while (true) 
			{
				if (charaSelectExec_ != CharaSelectExec.NONE) 
				{
					if (charaSelectExec_ == CharaSelectExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} 
					else if (charaSelectExec_ == CharaSelectExec.SELECT) 
					{
						uio_chara_select_.SetActive(false);
						yield return DetailStep();
						uio_chara_select_.SetActive(true);		
					}
					else if (charaSelectExec_ == CharaSelectExec.ADD_MONEY)
					{
						yield return TradeDialogStep();
					}
					else if (charaSelectExec_ == CharaSelectExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					charaSelectExec_ = CharaSelectExec.NONE;
				}
				yield return null;
			}
		}

		// キャラ選択画面初期化
		private	IEnumerator InitCharaSelect()
		{
			UIOHelper uio = uio_chara_select_;

			// テクスチャ読み込み
			foreach (var kv in masterData_.mChara.GetAll()) 
			{
				MChara.One chara = kv.Value;
				if(charaTextures_.ContainsKey(chara.chara_id))
				{
					continue;
				}
				charaTextures_[chara.chara_id] = materialData_.GetCharaImageSmall(chara.chara_id);
			}

			// Entry i of each of these three tables belongs to chara id i + 1. The names are not
			// in numeric order, so the tables must stay aligned when edited.
			string[] imageNames = new string[] {
				"img00003", "img00004", "img00005", "img00006", "img00008", "img00007"
			};
			string[] imageNames2 = new string[] {
				"dummy_chara_01", "dummy_chara_02", "dummy_chara_03", "dummy_chara_05", "dummy_chara_04", "dummy_chara_06"
			};
			string[] buttunNames = new string[] 
			{
				"btn_hyuuga", "btn_yuzu", "btn_sakuma", "btn_natu", "btn_kiritani", "btn_oranju"
			};
			// Expects chara ids 1 to 6 to be present in charaTextures_; the dictionary indexer
			// throws for an id the master table lacked.
			for (int i = 0; i < 6; i++) 
			{
				int chara_id = i + 1;
				uio.SetTexture(imageNames[i], charaTextures_[chara_id]);
				uio.SetTexture(imageNames2[i], charaTextures_[chara_id]);
				uio.ChangeSpotTag(buttunNames[i], 4, 0, true);
			}
			UpdateMoney();
			uio.Update();

			// 一時的にタッチ不可
			uio.ChangeSpotTag("ctl_changeover", 1, 0, true);	// タッチ不可
			yield return null;

			// チェンジオーバーが終わったら有効にする
			while (!uio.IsFinishedAnimation("ctl_changeover"))
			{
				yield return null;
			}
			for (int i = 0; i < 6; i++) 
			{
				// chara_id is declared inside the loop body, so each listener captures its own
				// value. Capturing i instead would give every button 7, because i is 6 when the
				// loop ends.
				int chara_id = i + 1;
				uio.ChangeSpotTag(buttunNames[i], 0, 0, true);		// タッチ可能
				var button = UIHelper.CreateUIOButton(uio.CreateSpotObject(buttunNames[i], true));
				SetCharaTouchButton(button, uio, buttunNames[i]);
				button.onClick.AddListener(()=>{
					selectChara_ = chara_id;
					charaSelectExec_ = CharaSelectExec.SELECT;
				});
			}
			{
				// Unlike the character buttons, which are built only after the changeover
				// animation, these buttons are wired after that wait too, so nothing responds
				// mid-transition.
				var button = UIHelper.CreateUIOButton(uio, "btn_return", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					charaSelectExec_ = CharaSelectExec.BACK;
				});
			}
			{
                Button trade_button = UIHelper.CreateButton(uio.CreateSpotObject("bt_plus_01", true));
                trade_button.onClick.AddListener(() => {
					charaSelectExec_ = CharaSelectExec.ADD_MONEY;
				});
			}
			{
                Button trade_button = UIHelper.CreateButton(uio.CreateSpotObject("bt_plus_02", true));
                trade_button.onClick.AddListener(() => {
					charaSelectExec_ = CharaSelectExec.ADD_DIA;
				});
			}

			// Clears any leftover command, so the caller's loop starts idle.
			charaSelectExec_ = CharaSelectExec.NONE;
		}

		// キャラボタンの押下表示設定
		private void SetCharaTouchButton(UIOButton button, UIOHelper uio, string spotName)
		{
			// The first callback puts tag 3 on the button's spot and the second puts tag 1. When
			// each one runs is decided by UIOButton.SetPointerFunc.
			button.SetPointerFunc(()=>{
				uio.ChangeSpotTag(spotName, 3, 0, true);
			}
			, ()=>{
				uio.ChangeSpotTag(spotName, 1, 0, true);
			});
		}

		// マネー表示更新
		private void UpdateMoney()
		{
			// Writes the same two balances into the four layouts that display them. The dialogs
			// call this through their update function, and the card step calls it after card
			// detail returns.
			uio_chara_select_.SetNumber("num_gamemoney", userData_.money);
			uio_chara_select_.SetNumber("num_realmoney", userData_.coin);
			uio_chara_select_.Update();

			uio_chara_bg_.SetNumber("num_gamemoney", userData_.money);
			uio_chara_bg_.SetNumber("num_realmoney", userData_.coin);
			uio_chara_bg_.Update();

			uio_chara_still_1_.SetNumber("num_gamemoney", userData_.money);
			uio_chara_still_1_.SetNumber("num_realmoney", userData_.coin);
			uio_chara_still_1_.Update();
			
			uio_chara_card_1_.SetNumber("num_gamemoney", userData_.money);
			uio_chara_card_1_.SetNumber("num_realmoney", userData_.coin);
			uio_chara_card_1_.Update();
		}

		// キャラテクスチャ解放
		private void ReleaseCharaTexture()
		{
			foreach(var kv in charaTextures_) {
				// Releases each cached id with a count of 1, matching the single acquire per id in
				// InitCharaSelect; the cache is then cleared so a new load starts empty.
				materialData_.ReleaseCharaImageSmall(kv.Key, 1);
			}
			charaTextures_.Clear();
		}

		// Emote読み込み
	    private void LoadEmote()
	    {
			// Loads the chosen character's emote zip from the cache. If unpacking fails, it
			// returns without creating the emote object, and later EmotePlay calls return early
			// while emotePlayer_ is null.
			MChara.One    			chara       = masterData_.mChara.Get(selectChara_);
			byte[]					emoteBin    = Util.LoadCacheFile(FileName.EmoteZip(chara.prof_emote));
			Dictionary<string, byte[]>		emoteData	= new Dictionary<string, byte[]>();

			if (!Utils.Zip.Load(emoteData, emoteBin, System.Text.Encoding.UTF8))
			{
				return;
			}
			
			emoteObject_	      = Util.InstantiateGameObject(Resources.Load<GameObject>("Story/Prefab/EmotePlayer"));
			emoteObject_.transform.SetParent(emoteLayer_);
			emoteObject_.transform.position                = new Vector3(chara.emote_x, chara.emote_y, 0f);
			emoteObject_.transform.localScale              = new Vector3(chara.emote_scale, chara.emote_scale, chara.emote_scale);
			emotePlayer_					          = emoteObject_.GetComponent<EmotePlayer>();
			// The player receives only the zip entry named by FileName.EmoteBin; if the zip lacks
			// that entry, the indexer throws.
			emotePlayer_.LoadData(emoteData[FileName.EmoteBin(chara.prof_emote)]);
			
			Util.SetLayer(emoteObject_, ConstData.emoteLayerName);
			
			List<StoryCharaMgr.StoryCharaEmoteUVData> storyCharaEmoteUVDataList = StoryCharaMgr.StoryCharaEmoteUVData.create();
			StoryCharaMgr.StoryCharaEmoteUVData       data                      = StoryCharaMgr.StoryCharaEmoteUVData.get(chara.prof_emote, storyCharaEmoteUVDataList);

			// The per-emote scale and coord overrides apply only when the table has an entry for
			// this emote; otherwise the prefab's values stay.
			if(data != null) {
				emotePlayer_.scale = data.scale;
				emotePlayer_.coord = data.coord;
			}

            // Starts the same looping motion 1 that VoiceListStep returns to on exit.
            EmotePlay(1 );	// 初期状態ループ再生
	    }

	    // Emote再生
	    private void EmotePlay(int mtn_no, bool isLoop = true )
	    {
    	    // Builds the timeline name from a two-digit motion number. With isLoop, 1 gives
    	    // motion_01_loop; without it, 12 gives motion_12.
    	    if (null == emotePlayer_) 
    	    {
    	        return;
    	    }
		
			if (isLoop) 
			{
				emotePlayer_.PlayTimeline(string.Format("motion_{0:00}_loop", mtn_no), 0);
			} 
			else
			{
				emotePlayer_.PlayTimeline(string.Format("motion_{0:00}", mtn_no), 0);
			}
	    }

	    // Emote解放
	    private void ReleaseEmote()
	    {
		    // Clears the player reference together with destroying its object, so EmotePlay's null
		    // check stops calls that would reach a destroyed component.
		    emotePlayer_ = null;
		    if (null != emoteObject_) {
  		        Util.DestroyGameObject(emoteObject_);
  		        emoteObject_ = null;
		    }
	    }

		//-------------------------------------------------------------
		// 詳細画面
		//-------------------------------------------------------------

		// 詳細画面ステップ
		private	IEnumerator DetailStep()
		{
			// 詳細画面初期化
			sound_.PlaySe(Sound.SeID.BUTTON);
		    // Builds fresh buttons and loads the emote each time a character is opened. The
		    // cleanup after the loop undoes the layouts and the emote.
		    InitDetail();

			// 詳細画面処理
			while (true) 
			{
				if (detailExec_ != DetailExec.NONE) 
				{
					if (detailExec_ == DetailExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					}
					else if (detailExec_ == DetailExec.ADD_MONEY)
					{
						yield return TradeDialogStep();
					}
					else if (detailExec_ == DetailExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					else if (detailExec_ == DetailExec.VOICE)
					{
						yield return VoiceListStep();
					} 
					else if (detailExec_ == DetailExec.STILL)
					{
						yield return StillListStep();
					} 
					else if (detailExec_ == DetailExec.STORY) 
					{
						yield return StoryListStep();
					} 
					else if (detailExec_ == DetailExec.CARD) 
					{
						yield return CardListStep();
					}
					// This reset runs after the nested step returns. It also discards the BACK
					// that the nested list used to exit, so only this loop's own BACK closes the
					// detail view.
					detailExec_ = DetailExec.NONE;
				}
				yield return null;
			}

			// 解放
			uio_chara_bg_.ReleaseSpotArea();
		    uio_chara_prof_.ReleaseSpotArea();
		    uio_chara_bg_.SetActive(false);
		    uio_chara_prof_.SetActive(false);
		    ReleaseEmote();
		}

		// 詳細画面初期化
		private	void InitDetail()
		{
			MChara.One    chara       = masterData_.mChara.Get(selectChara_);

			uio_chara_bg_.SetActive(true);
			uio_chara_prof_.SetActive(true);

			// ボタン
			{
				var button = UIHelper.CreateUIOButton(uio_chara_bg_, "btn_return", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.BACK;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_bg_, "bt_plus_01", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.ADD_MONEY;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_bg_, "bt_plus_02", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.ADD_DIA;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_prof_, "btn_shortstory", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.STORY;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_prof_, "btn_still", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.STILL;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_prof_, "btn_voice", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.VOICE;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_prof_, "btn_card", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					detailExec_ = DetailExec.CARD;
				});
			}

			// 共通プロフィール
			int[] pattern_table = new int[] {0,1,2,4,3,5};
			uio_chara_prof_.ChangeSpotTag("pattern_name", pattern_table[selectChara_-1], 0, true);
		    uio_chara_prof_.SetText("txt_prof_01", chara.profile1);
		    uio_chara_prof_.SetText("txt_prof_02", chara.profile2);
		    uio_chara_prof_.SetText("txt_prof_03", chara.profile3);

		    uio_chara_prof_.SetNumber("num_height", chara.height);
		    uio_chara_prof_.SetText("txt00001", chara.birthday);
		    uio_chara_prof_.SetText("txt_spek", chara.blood_type);
		    uio_chara_prof_.SetText("txt_hobby", chara.skill);
		    if(chara.is_target)
		    {//仲良し度
		    	// Only target characters read a friendliness entry; non-targets get the fixed off
		    	// patterns in the else branch.
		    	CaptureTarget target = userData_.captureTarget[selectChara_];
		    	uio_chara_prof_.ChangeSpotTag("onoff_friendly", 1, 0, true);
		    	uio_chara_prof_.ChangeSpotTag("pattern_chara", selectChara_-1, 0, true);
		    	uio_chara_prof_.SetNumber("num_friendly", target.lv);
		    	if(0 < target.nextFullExp)
		    	{
			    	// exp * 1.0f forces float division, so exp 30 of 120 gives 0.25 where integer
			    	// division would give 0. The 0 < nextFullExp check keeps a zero denominator
			    	// out and shows a full bar instead.
			    	uio_chara_prof_.SetImageRangeY("img00007", Util.SmallOf(1.0f, (target.exp*1.0f) / target.nextFullExp));
		    	}
		    	else
		    	{
			    	uio_chara_prof_.SetImageRangeY("img00007", 1.0f);
		    	}
		    }
		    else
		    {
		    	uio_chara_prof_.ChangeSpotTag("onoff_friendly", 0, 0, true);
		    	uio_chara_prof_.ChangeSpotTag("pattern_chara", 3, 0, true);
		    }

		    uio_chara_bg_.Update();
    		uio_chara_prof_.Update();
		    LoadEmote();

		    // Required because DetailStep leaves detailExec_ at BACK when it breaks. Without this,
		    // the second character opened would close at once.
		    detailExec_ = DetailExec.NONE;
		}

		//-------------------------------------------------------------
		// コレクションリスト
		//-------------------------------------------------------------

		// ストーリーリスト作成
		private void CreateStoryList()
		{
			// Appends to collectionListIDs_, which CreateCollectionScroll has just cleared.
			// Stories are sorted by required level, then by id. Every story at or below the
			// current level is kept, plus only the first one above it, which shows as locked. With
			// levels 1, 2, 3 and 5 and a current level of 2, the list holds the stories at 1, 2
			// and 3. Non-target characters get an empty list.
			MChara.One		    chara       = masterData_.mChara.Get(selectChara_);
			if(chara.is_target)
			{
				var     story_mgr = masterData_.mShortStory.dict
					.Where(s => s.Value.chara_id == selectChara_ && 0 < s.Value.chara_lv)
					.OrderBy(s => s.Value.chara_lv)
					.ThenBy(s => s.Value.story_id);
				CaptureTarget target = userData_.captureTarget[selectChara_];
				bool isSkip = true;
				foreach (var kv in story_mgr) 
				{
					var data = kv.Value;
					if(data.chara_lv <= target.lv)
					{
						collectionListIDs_.Add(data.story_id);
					}
					else if(isSkip)
					{
						collectionListIDs_.Add(data.story_id);
						isSkip = false;
					}
				}
			}
		}

		// ボイスリスト作成
		private void CreateVoiceList()
		{
			// Keeps only the voices of this character that the user owns, sorted by voice_id. It
			// stores chara_voice_id, the key that the row binder and VoicePlay look up.
			var voice_mgr = masterData_.mCharaVoice.dict
				.Where(s => s.Value.chara_id == selectChara_ && userData_.IsHaveCharaVoice(s.Value.chara_voice_id))
				.OrderBy(s => s.Value.voice_id);
			foreach (var kv in voice_mgr) 
			{
				var data = kv.Value;
				collectionListIDs_.Add (data.chara_voice_id);
			}
		}

		// スチルリスト作成
		private void CreateStillList()
		{
			var still_mgr = masterData_.mCharaStill.dict
				.Where(s => s.Value.chara_id == selectChara_ && userData_.IsHaveCharaStill(s.Value.chara_still_id))
				.OrderBy(s => s.Value.chara_still_id);
			foreach (var kv in still_mgr) 
			{
				MCharaStill.One data = kv.Value;
				collectionListIDs_.Add(data.chara_still_id);
			}
		}

		// コレクションリスト作成
		private void CreateCollectionScroll()
		{
			// Clears the previous pool and ids first, so rows from another list type never mix in.
			ReleaseCollectionScroll();
			if (collectionType_ == CollectionType.STORY) 
			{
				CreateStoryList();
				uio_chara_story_.ChangeSpotTag("pattern_display", 0, 0, true);		// 表示アクティブ
			} 
			else if (collectionType_ == CollectionType.VOICE) 
			{
				CreateVoiceList();
				// Passes a bool that is true only when no voice is owned, which switches the
				// layout to its empty display.
				uio_chara_story_.ChangeSpotTag("pattern_display", 0 == collectionListIDs_.Count, 0, true);		// 非表示アクティブ
			} 
			else if (collectionType_ == CollectionType.STILL) 
			{
				CreateStillList();
			}
			else
			{
				return;
			}
			
			UIO.UIOSpot spot_scroll_area = uio_chara_story_.FindSpot("area_story");
			UIO.UIOSpot spot_story_01    = uio_chara_story_.FindSpot("spot_story_01");
			UIO.UIOSpot spot_story_02    = uio_chara_story_.FindSpot("spot_story_02");

			// The scroll view is sized and placed from the area_story spot, with the spot's y
			// negated when it is positioned.
			collectionScrollObj_ = new SavingScrollObject(uioStoryLayer_, spot_scroll_area.m_width, spot_scroll_area.m_height);
			collectionScrollObj_.Position(spot_scroll_area.m_x, -spot_scroll_area.m_y);
			collectionScrollObj_.NormalizedPosition(1);
			
			// The row gap comes from two sample spots. With spot_story_01 at y 100 and height 80,
			// and spot_story_02 at y 200, spacing is 20. Left padding is used on both sides, and
			// top padding plus 2 is used at top and bottom.
			int spacing				= spot_story_02.m_y - (spot_story_01.m_y + spot_story_01.m_height);
			
			int padding_left		= spot_story_01.m_x - spot_scroll_area.m_x;
			int padding_top			= spot_story_01.m_y - spot_scroll_area.m_y;
			collectionScrollObj_.Padding(padding_left, padding_left, padding_top + 2, padding_top + 2).Spacing(spacing);
			
			Dictionary <string, byte []>	archive_ = uio_chara_prof_archive_.archive;
			Texture[]						textures = uio_chara_prof_archive_.textures;
			
			string	uioFile         = null;
			string	btnName         = null;
			SavingScrollItem.SavingScrollItemFunc item_func  = null;
			if (collectionType_ == CollectionType.STORY) 
			{
				uioFile	    = "chara_story_2.uio";
				btnName     = "btn_story";
				item_func   = UpdateStoryListOne;
			} 
			else if (collectionType_ == CollectionType.VOICE) 
			{
				uioFile	    = "chara_voice_2.uio";
				btnName     = "btn_voice";
				item_func   = UpdateVoiceListOne;
			} 
			else if (collectionType_ == CollectionType.STILL) 
			{
				uioFile	    = "chara_story_2.uio";
				btnName     = "btn_story";
				item_func   = UpdateStillListOne;
			}

			// Only seven row objects are built, whatever the list length. The binders take a pool
			// slot and a data position, so these rows stand in for every entry, and ObjectCommit
			// receives the real entry count.
			for (int i = 0; i < 7; i++)
			{
				GameObject	    obj				= new GameObject();
				RectTransform   obj_rt			= obj.AddComponent<RectTransform>();
				obj.name			            = (i+1).ToString();
								
				UIOHelper		item_uio		= UIOHelper.LoadBinary(uioFile, archive_[uioFile], uiCanvasScaler_, obj_rt, uioPrefab_, false);
				item_uio.Setup(textures);
				item_uio.SetScrollPosition(720);
				UIHelper.CreateUIOButton(item_uio.CreateSpotObject(btnName, true));

				collectionScrollObj_.AddObject(obj, item_uio.m_width, item_uio.m_height, item_func);
				collectionListObjs_.Add(obj);
				collectionListUIOs_.Add(item_uio);
			}
			collectionScrollObj_.ObjectCommit(collectionListIDs_.Count());
		}

		// ストーリー・リスト更新
		private void UpdateStoryListOne(int index, int count)
		{
			// index picks one of the pooled rows, and count picks the entry in collectionListIDs_.
			// A row can be rebound to another story, so both branches clear its click listeners
			// before any new one is added.
			GameObject	obj			= collectionListObjs_[index];
			UIOHelper	item_uio	= collectionListUIOs_[index];
			int			item_id		= collectionListIDs_[count];
			MShortStory.One		mstory   = masterData_.mShortStory.Get(item_id);
			CaptureTarget  target      = userData_.captureTarget[selectChara_];

			item_uio.SetText("txt_name", mstory.name);
			UIOButton	button	= obj.transform.Find("btn_story").GetComponent<UIOButton>();
			
			// Uses the same level rule as CreateStoryList. The one story above the current level
			// lands in the else branch, which shows its required level and gives no click.
			if (mstory.chara_lv <= target.lv) 
			{
				item_uio.ChangeSpotTag("pattern_conditi", 0, 0, true);
				
				// ボタンを有効にする
				button.SetPointerFunc(()=>{
					item_uio.ChangeSpotTag("btn_story", 0, 0, true);
				}
				, ()=>{
					item_uio.ChangeSpotTag("btn_story", 1, 0, true);
				}
				);
				button.onClick.RemoveAllListeners();
				button.onClick.AddListener(()=>{
					detailExec_ = DetailExec.STORY_PLAY;
					selectCollection_	= item_id;
				});
			}
			else
			{
				item_uio.ChangeSpotTag("pattern_conditi", 1, 0, true);
				item_uio.SetNumber("num_friendly", mstory.chara_lv);
				item_uio.ChangeSpotTag("btn_story", 0, 0, true);
				button.onClick.RemoveAllListeners();
			}
		}

		private void UpdateVoiceListOne(int index, int count)
		{
			GameObject	obj			= collectionListObjs_[index];
			UIOHelper	item_uio	= collectionListUIOs_[index];
			int			item_id		= collectionListIDs_[count];
			
			MCharaVoice.One    master  = masterData_.mCharaVoice.Get(item_id);
			item_uio.SetText("txt_name", master.name);

			item_uio.ChangeSpotTag("pattern_conditi", 0, 0, true);
			// The playing marker goes only on the row of the voice that is currently sounding.
			if(sound_.IsPlayingVoice() && lastPlayVoice_ == item_id)
			{
				item_uio.ChangeSpotTag("pattern_voice", 1, 0, true);
			}
			else
			{
				item_uio.ChangeSpotTag("pattern_voice", 0, 0, true);
			}
			
			// ボタンを有効にする
			UIOButton	button	= obj.transform.Find("btn_voice").GetComponent<UIOButton>();
			button.SetPointerFunc(()=>{
				item_uio.ChangeSpotTag("btn_voice", 0, 0, true);
			}
			, ()=>{
				item_uio.ChangeSpotTag("btn_voice", 1, 0, true);
			}
			);
			// Cleared on every bind, since the row may still hold the click of the voice it showed
			// before.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(()=>{
				detailExec_	= DetailExec.VOICE_PLAY;
				selectCollection_ = item_id;
			});
		}

		private void UpdateStillListOne(int index, int count)
		{
			GameObject	            obj			= collectionListObjs_[index];
			UIOHelper	            item_uio	= collectionListUIOs_[index];
			int						item_id		= collectionListIDs_[count];
			MCharaStill.One         master      = masterData_.mCharaStill.Get(item_id);
			item_uio.SetText("txt_name", master.name);
			item_uio.ChangeSpotTag("pattern_conditi", 0, 0, true);
			
			// ボタンを有効にする
			UIOButton	button	    = obj.transform.Find("btn_story").GetComponent<UIOButton>();
			button.SetPointerFunc(()=>{
				item_uio.ChangeSpotTag("btn_story", 0, 0, true);
			}
			, ()=>{
				item_uio.ChangeSpotTag("btn_story", 1, 0, true);
			}
			);
			// Rebinds the click to this row's still id after clearing the previous one, like the
			// other row binders.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(()=>{
				detailExec_			= DetailExec.STILL_PLAY;
				selectCollection_	= item_id;
			});
		}

		// スクロール・リスト解放
		private void ReleaseCollectionScroll()
		{
			collectionListIDs_.Clear();
		    UIOHelper.Release(collectionListUIOs_);
			collectionListObjs_.Clear();
			SavingScrollObject.Release(ref collectionScrollObj_);
		}

		// コレクションUIO初期化
		private	void InitCollectionUIO()
		{								
			uio_chara_prof_.SetActive(false);
			uio_chara_story_.SetActive(true);
			MChara.One	           chara       = masterData_.mChara.Get(selectChara_);
			int[] pattern_table = new int[] {0,1,2,4,3,5};
			uio_chara_story_.ChangeSpotTag("pattern_name", pattern_table[selectChara_-1], 0, true);
			if(chara.is_target)
			{//仲良し度
		    	CaptureTarget target = userData_.captureTarget[selectChara_];
		    	int[] heart_pattern = new int[] {0,2,1};
		    	string[] img_name = new string[] {"img00007", "img00005", "img00002"};
				int c_index = selectChara_ - 1;
		    	uio_chara_story_.ChangeSpotTag("pattern_chara", 1, 0, true);
		    	uio_chara_story_.ChangeSpotTag("pattern_friend", heart_pattern[c_index], 0, true);
		    	uio_chara_story_.SetNumber("num_friendly", target.lv);
		    	if(0 < target.nextFullExp)
		    	{
			    	uio_chara_story_.SetImageRangeY(img_name[c_index] , Util.SmallOf(1.0f, (target.exp*1.0f) / target.nextFullExp));
		    	}
		    	else
		    	{
			    	uio_chara_story_.SetImageRangeY(img_name[c_index] , 1.0f);
		    	}
			}
			else
			{
		    	uio_chara_story_.ChangeSpotTag("pattern_chara", 0, 0, true);
		    	uio_chara_story_.ChangeSpotTag("pattern_friend", 3, 0, true);
			}
		    uio_chara_story_.Update();
			CreateCollectionScroll();
			detailExec_ = DetailExec.NONE;
		}

		// コレクションリスト画面
		private	IEnumerator StoryListStep()
		{			
			// ストーリーリスト画面初期化
			sound_.PlaySe(Sound.SeID.BUTTON);
			collectionType_ = CollectionType.STORY;
			InitCollectionUIO();

			// ストーリーリスト画面処理
			while (true)
			{
				if (detailExec_ != DetailExec.NONE) 
				{
					if (detailExec_ == DetailExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} 
					else if (detailExec_ == DetailExec.STORY_PLAY) 
					{
						sound_.PlaySe(Sound.SeID.OK);
						yield return StoryStep();
					} 
					else if (detailExec_ == DetailExec.ADD_MONEY) 
					{
						yield return TradeDialogStep();
					}
					else if (detailExec_ == DetailExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					detailExec_ = DetailExec.NONE;
				}
				yield return null;
			}

			ReleaseVoice();
			ReleaseCollectionScroll();
			uio_chara_prof_.SetActive(true);
			uio_chara_story_.SetActive(false);
		}

		private IEnumerator StoryStep()
		{
			// For stories that set use_bg, the gallery's background, list, emote and blur are
			// hidden while the story plays, and the same flag restores them afterwards.
			MShortStory.One     shortStory  = masterData_.mShortStory.Get(selectCollection_);
			// 背景解放
			if (shortStory.use_bg) 
			{
				uioBgUILayer_.gameObject.SetActive(false);
				uioStoryLayer_.gameObject.SetActive(false);
				emoteLayer_.gameObject.SetActive(false);
				SetActiveBgEffect(false);
			}
			var obj = SubScene.Create(SubScene.Name.Story);
			Story script = obj.GetComponent<Story>();
			// The sub-scene stays in subScenes_ while it runs, so Release can still free it if
			// this scene is torn down during the story.
			subScenes_.Add(script as SubScene);
			
			script.SetStory(ConstData.StoryType.SHORT, selectCollection_, false, 0);
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script as SubScene);
			subScenes_.Remove(script as SubScene);
			
			// 背景復帰
			if (shortStory.use_bg) 
			{
				uioBgUILayer_.gameObject.SetActive(true);
				uioStoryLayer_.gameObject.SetActive(true);
				emoteLayer_.gameObject.SetActive(true);
				SetActiveBgEffect(true);
			}
		}

		// ボイスリスト画面
		private	IEnumerator VoiceListStep()
		{
			// ボイスリスト画面初期化
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
		    collectionType_ = CollectionType.VOICE;
			InitCollectionUIO();

			// ボイスリスト画面処理
			while (true) 
			{
				if (detailExec_ != DetailExec.NONE) 
				{
					if (detailExec_ == DetailExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} 
					else if (detailExec_ == DetailExec.VOICE_PLAY) 
					{
						// VoicePlay is awaited, so list input is not handled while a new voice
						// loads. A click made during the load is cleared by the reset below.
						yield return VoicePlay(selectCollection_);
					} 
					else if (detailExec_ == DetailExec.ADD_MONEY) 
					{
						yield return TradeDialogStep();
					}
					else if (detailExec_ == DetailExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					detailExec_ = DetailExec.NONE;
				}
				yield return null;
			}

			ReleaseVoice();
			ReleaseCollectionScroll();
			// VoicePlay muted the BGM. Leaving the list restores the configured volume and the
			// idle emote loop.
			sound_.SetVolumeBgm(userData_.config.bgm_volume);
			EmotePlay(1, true);
			uio_chara_prof_.SetActive(true);
			uio_chara_story_.SetActive(false);
		}

	    //ボイス再生
	    private IEnumerator VoicePlay(int voice_id)
		{
			// The BGM is muted before playback. Audio is reloaded only when the id differs from
			// lastPlayVoice_: the old voice is released first, and lastPlayVoice_ is set after
			// loading finishes, so replaying the same voice skips the load.
			isPlay_	= true;
			sound_.SetVolumeBgm(0.0f);
			
			MCharaVoice.One    mCharaVoice  = masterData_.mCharaVoice.Get(voice_id);
			if (lastPlayVoice_ != voice_id) 
			{
				ReleaseVoice();						
				yield return StartCoroutine(sound_.LoadStoryVoice(mCharaVoice.chara_id, mCharaVoice.voice_id));
				lastPlayVoice_ = voice_id;
			}
			sound_.PlayStoryVoice(mCharaVoice.chara_id, mCharaVoice.voice_id);
			EmotePlay(mCharaVoice.face, false);
			
			// Only one watcher runs at a time. An older watcher is stopped before the new one
			// starts, so it cannot switch the face after this voice's motion begins.
			if (null != voiceStopCoroutine)
			{
				StopCoroutine(voiceStopCoroutine);
			}
			voiceStopCoroutine = VoiceStopCoroutine();
			StartCoroutine(voiceStopCoroutine);
			isPlay_ = false;
		}
	    
		// ボイス停止取得
		private IEnumerator VoiceStopCoroutine()
		{
			// Waits frame by frame until no voice is playing. It then clears its own field and
			// switches the last voice's face motion to its loop version.
			while (sound_.IsPlayingVoice()) 
			{
				yield return null;
			}
			voiceStopCoroutine = null;
			MCharaVoice.One    mCharaVoice  = masterData_.mCharaVoice.Get(lastPlayVoice_);
			EmotePlay(mCharaVoice.face, true);
		}
		
		// ボイス解放
		private void ReleaseVoice()
		{
			// The watcher is stopped first, so it cannot restart a face loop after the voice is
			// cut. The loaded audio is then released through its master entry, and lastPlayVoice_
			// goes back to 0.
			if (null != voiceStopCoroutine)
			{
				StopCoroutine(voiceStopCoroutine);
				voiceStopCoroutine = null;
			}
			
			sound_.StopVoice();
			if (0 < lastPlayVoice_) 
			{
				MCharaVoice.One    mCharaVoice  = masterData_.mCharaVoice.Get(lastPlayVoice_);
				sound_.ReleaseStoryVoice(mCharaVoice.chara_id, mCharaVoice.voice_id);
				lastPlayVoice_ = 0;
			}
		}

		// 静止絵リスト画面
		private IEnumerator StillListStep()
		{
			// 静止絵リスト画面初期化
			sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
		    // Reset because the BACK from the previous visit is still in the field when that loop
		    // breaks.
		    stillExec_	= StillExec.NONE;
			InitStillStep();

			// 静止絵リスト画面処理
			while (true)
			{
				if (stillExec_ != StillExec.NONE) 
				{
					if (stillExec_ == StillExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} 
					else if (stillExec_ == StillExec.PREVIEW) 
					{
						yield return PreviewStillStep();
					} 
					else if (stillExec_ == StillExec.ADD_MONEY) 
					{
						yield return TradeDialogStep();
					}
					else if (stillExec_ == StillExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					stillExec_ = StillExec.NONE;
				}
				yield return null;
			}
			ReleaseStillStep();
		}

		// 静止絵リスト画面初期化
		private void InitStillStep()
		{
			uio_chara_still_1_.SetActive(true);
			uio_chara_bg_.SetActive(false);					
			uio_chara_prof_.SetActive(false);	
			emoteLayer_.gameObject.SetActive(false);
			// Thumbnails from the previous visit are released, one count per id, before the id
			// list is rebuilt.
			foreach(var item_id in stillListIDs_) 
			{
				MaterialData.Get().ReleaseCharaStillThumbnail(item_id, 1);
			}
			stillListIDs_.Clear();
			stillListObjs_.Clear();
			stillListUIOs_.Clear();

			// スチルリスト作成
			MCharaStill			mcStill			= masterData_.mCharaStill;
			var					stillList	    = userData_.charaStill;
			// Ids follow the order of userData_.charaStill. Each owned id is looked up in the
			// master table and kept when its chara_id matches the open character.
			foreach (var still_id in stillList) 
			{
		        MCharaStill.One		master = mcStill.Get(still_id);
		        if(master.chara_id == selectChara_) 
		        {
		        	stillListIDs_.Add(still_id);
		        }
			}
			// Passes true only when this character has no owned still, which switches the layout
			// to its empty display.
			uio_chara_still_1_.ChangeSpotTag("pattern_display", 0 == stillListIDs_.Count, 0, true);		// 表示設定

			// ボタン
			{
				var button = UIHelper.CreateUIOButton(uio_chara_still_1_, "btn_return", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					stillExec_ = StillExec.BACK;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_still_1_, "bt_plus_01", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					stillExec_ = StillExec.ADD_MONEY;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_still_1_, "bt_plus_02", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					stillExec_ = StillExec.ADD_DIA;
				});
			}

			// スクロール初期化
			UIO.UIOSpot spot_scroll_area = uio_chara_still_1_.FindSpot("scroll_area");
			UIO.UIOSpot spot_item01    = uio_chara_still_1_.FindSpot("spot_stillarea1");
			UIO.UIOSpot spot_item02    = uio_chara_still_1_.FindSpot("spot_stillarea2");

			stillScrollObj_          = new SavingScrollObject(uioStillLayer_, spot_scroll_area.m_width, spot_scroll_area.m_height, false);
			stillScrollObj_.Position(spot_scroll_area.m_x, -spot_scroll_area.m_y);
			stillScrollObj_.NormalizedPosition(1);
			
			// Spacing here comes from the x gap between two sample spots. spot_stillarea1 at x 40
			// with width 200 and spot_stillarea2 at x 260 give 20.
			int spacing				= spot_item02   .m_x - (spot_item01.m_x + spot_item01.m_width);
			int padding_left		= spot_item01.m_x - spot_scroll_area.m_x;
			int padding_top			= spot_item01.m_y - spot_scroll_area.m_y;
			stillScrollObj_.Padding(padding_left, padding_left, padding_top + 2, padding_top + 2).Spacing(spacing);

			// バー初期化
			UIO.UIOSpot	spotbar_up     = uio_chara_still_1_.FindSpot("img00017");
			UIO.UIOSpot	spotbar_down   = uio_chara_still_1_.FindSpot("img00018");
			UIO.UIOSpot	spotbar_bar    = uio_chara_still_1_.FindSpot("img00019");
			UIO.UIOSpot	spotbar_bg     = uio_chara_still_1_.FindSpot("img00021");
			UIO.UIOSpot	spotbar_left   = uio_chara_still_1_.FindSpot("img00022");
			UIO.UIOSpot	spotbar_right  = uio_chara_still_1_.FindSpot("img00024");
			// The scroll bar is built from six spots of the still layout and kept in
			// stillListScrollBarObj_, so ReleaseStillStep can destroy it.
			stillListScrollBarObj_  = UIOHelper.SetScrollBarAuto(uioStillLayer_, uio_chara_still_1_.m_uioScene, spotbar_up, spotbar_down, spotbar_bar, spotbar_bg, spotbar_left, spotbar_right, false);
			stillListScrollBar_     = stillListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();

			// スクロールアイテムスポット描画用更新だけする。
			spotbar_up   .m_isEnable = false;
			spotbar_down .m_isEnable = false;
			spotbar_bar  .m_isEnable = false;
			spotbar_bg   .m_isEnable = false;
			spotbar_left .m_isEnable = false;
			spotbar_right.m_isEnable = false;
					
			//スクロールアイテム初期化
			//スクロールアイテム元
			Dictionary <string, byte []>	archive_ = uio_chara_prof_archive_.archive;
			Texture[]						textures = uio_chara_prof_archive_.textures;
			string	uioFile	    = null;
			string	btnName     = null;
			SavingScrollItem.SavingScrollItemFunc   item_func   = null;
			uioFile	    = "chara_still_2.uio";
			btnName     = "btn_still";
			item_func   = UpdateStillListOne2;
		
			// Six pooled rows serve the whole still list and are bound by UpdateStillListOne2.
			for (int i = 0; i < 6; i++)
			{
				GameObject	    obj				= new GameObject();
				RectTransform   obj_rt			= obj.AddComponent<RectTransform>();
				obj.name			            = (i+1).ToString();
				
				UIOHelper		item_uio		= UIOHelper.LoadBinary(uioFile, archive_[uioFile], uiCanvasScaler_, obj_rt, uioPrefab_, false);
				item_uio.Setup(textures);
				item_uio.SetScrollPosition(720);
				UIHelper.CreateUIOButton(item_uio.CreateSpotObject(btnName, true));
				stillScrollObj_.AddObject(obj, item_uio.m_width, item_uio.m_height, item_func);
				stillListObjs_.Add(obj);
				stillListUIOs_.Add(item_uio);
			}
			
			//スクロールバーをセット
			stillScrollObj_.SetScrollBar(stillListScrollBar_);
			stillScrollObj_.ObjectCommit(stillListIDs_.Count());
			uio_chara_still_1_.Update();
		}

		// 静止絵リスト画面解放
		private void ReleaseStillStep()
		{
			// Undoes the scroll view and bar that InitStillStep built, then shows the detail
			// layouts and the emote again. The thumbnails stay held until the next InitStillStep
			// or ReleaseStillResources.
			SavingScrollObject.Release(ref stillScrollObj_);
			stillScrollObj_ = null;
			Util.DestroyGameObject(stillListScrollBarObj_);
			stillListScrollBarObj_ = null;
			uio_chara_still_1_.SetActive(false);
			uio_chara_bg_.SetActive(true);
			uio_chara_prof_.SetActive(true);
			emoteLayer_.gameObject.SetActive(true);
		}

		// スチルリスト更新
		private void UpdateStillListOne2(int index, int count)
		{
			GameObject	obj			= stillListObjs_[index];
			UIOHelper	item_uio	= stillListUIOs_[index];
			int			item_id		= stillListIDs_[count];
			// Each bind fetches this row's thumbnail from MaterialData and sets it on the
			// dummy_still spot.
			Texture2D	thumbnail	= MaterialData.Get().GetCharaStillThumbnail(item_id);
			item_uio.SetTexture("dummy_still", thumbnail);

			// ボタンを有効にする
			UIOButton	button	= obj.transform.Find("btn_still").GetComponent<UIOButton>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(()=>{
				stillExec_		 = StillExec.PREVIEW;
				selectCollection_= item_id;
			});
		}

		// プレビュー画面ステップ
		private IEnumerator PreviewStillStep()
		{
			// プレビュー画面初期化
			sound_.PlaySe(Sound.SeID.BUTTON);
			// isTouch is captured by the click listener, so the loop below ends on the first tap
			// on the still.
			bool		isTouch		= false;
			
			//初回のみ読み込む奴
			MCharaStill.One			master	= masterData_.mCharaStill.Get(selectCollection_);
			// A different file releases the held sprite first, so at most one full still stays
			// loaded.
			if(master.file_name != lastLoadStill) 
			{
				ReleaseStillImage();
				loadStill_ 		    = Util.CreateSpriteCache(FileName.BgImg(master.file_name), FilterMode.Bilinear);
				lastLoadStill = master.file_name;
			}
			Image		image   	= stillObj_.transform.GetComponent<Image>();
			image.sprite			= loadStill_;
			Button		button		= stillObj_.transform.GetComponent<Button>();
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(()=>
			{
				isTouch = true;
			});
			stillObj_.SetActive(true);

			// プレビュー画面処理
			while (!isTouch)
			{
				yield return null;
			}
			sound_.PlaySe(Sound.SeID.CANCEL);
			stillObj_.SetActive(false);
		}

		// スチル画像解放
		private void ReleaseStillImage()
		{
			// Clears the name along with the sprite, so the next preview loads its file again.
			if(null != loadStill_)
			{
				Util.DestroySprite(loadStill_);
				lastLoadStill = string.Empty;
				loadStill_ = null;
			}
		}

		// スチルリソース解放
		private void ReleaseStillResources()
		{
			// Releases the thumbnails of the last still list and the preview sprite; Release calls
			// this.
			foreach(var item_id in stillListIDs_) 
			{
				MaterialData.Get().ReleaseCharaStillThumbnail(item_id, 1);
			}
			ReleaseStillImage();
		}

		// カードリスト画面
		private	IEnumerator CardListStep()
		{
			// カードリスト画面初期化
			sound_.PlaySe(Sound.SeID.BUTTON);
			// Both are reset on entry. cardExec_ may still hold the BACK that ended the previous
			// visit, and each visit starts in ascending order.
			cardExec_ = CardExec.NONE;
			cardOrder_ = CardOrder.ASCENDING;
			InitCardStep();

			// カードリスト画面処理
			while (true)
			{
				if (cardExec_ != CardExec.NONE) 
				{
					if (cardExec_ == CardExec.BACK) 
					{
						sound_.PlaySe(Sound.SeID.CANCEL);
						break;
					} 
					else if (cardExec_ == CardExec.SHOW_CARD_DETAIL)
					{
						uioBgUILayer_.gameObject.SetActive(false);
						uioProfLayer_.gameObject.SetActive(false);

						// CardDetail reads the chosen card through userData_.tempSelectCard, so it
						// is set before the sub-scene is created.
						userData_.tempSelectCard = selectCollection_;
						
						var obj = SubScene.Create(SubScene.Name.CardDetail);
						CardDetail script = obj.GetComponent<CardDetail>();
						subScenes_.Add(script as SubScene);
						
						// This scene's 2D renderers are turned off while card detail runs and back
						// on afterwards, with the balances refreshed in between.
						Util.ControlRenderer2D(this.gameObject, false);
						yield return script.Drive();
						UpdateMoney();
						Util.ControlRenderer2D(this.gameObject, true);
						
						SubScene.ReleaseSubScene(script as SubScene);
						subScenes_.Remove(script as SubScene);
				
						uioBgUILayer_.gameObject.SetActive(true);
						uioProfLayer_.gameObject.SetActive(true);
					}
					else if (cardExec_ == CardExec.ADD_MONEY)
					{
						yield return TradeDialogStep();
					}
					else if (cardExec_ == CardExec.ADD_DIA)
					{
						yield return PaymentDialogStep();
					}
					cardExec_ = CardExec.NONE;
				}
				yield return null;
			}
			ReleaseCardStep();
		}

		// カードリスト画面初期化
		private void InitCardStep()
		{
			uio_chara_card_1_.SetActive(true);
			uio_chara_bg_.SetActive(false);					
			uio_chara_prof_.SetActive(false);	
			emoteLayer_.gameObject.SetActive(false);
			cardListIDs_.Clear();
			cardListObjs_.Clear();
			cardListUIOs_.Clear();

			// カードリスト作成
			foreach (var kv in userData_.haveCard) 
			{
		        HaveCard	haveCard	= kv.Value;
		        int			masterCharaId  = haveCard.master.chara_id;
		        if(masterCharaId == selectChara_ ) 
		        {
		        	cardListIDs_.Add(haveCard.master.card_id);
		        }
			}
			uio_chara_card_1_.ChangeSpotTag("pattern_cate", selectChara_-1, 0, true);

			// ボタン
			{
				var button = UIHelper.CreateUIOButton(uio_chara_card_1_, "btn_return", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					cardExec_ = CardExec.BACK;
				});
			}

			// ボタン追加＆ソートボタン初期化
			uio_chara_card_1_.ChangeSpotTag("btn_order", (int)cardOrder_, 0, true);
			if(cardOrder_ == CardOrder.ASCENDING) 
			{
				uio_chara_card_1_.ChangeSpotTag("btn_asc", 0, 0, true);
			}
			else if(cardOrder_ == CardOrder.DESCENDING) 
			{
				uio_chara_card_1_.ChangeSpotTag("btn_desc", 0, 0, true);
			}
			UIOButton btn_order = UIHelper.CreateUIOButton(uio_chara_card_1_.CreateSpotObject("btn_order", true));
			btn_order.SetPointerFunc(()=>{
				if(cardOrder_ == CardOrder.ASCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_asc", 0, 0, true);
				}
				else if(cardOrder_ == CardOrder.DESCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_desc", 0, 0, true);
				}
			}
			, ()=>{
				if(cardOrder_ == CardOrder.ASCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_asc", 1, 0, true);
				}
				else if(cardOrder_ == CardOrder.DESCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_desc", 1, 0, true);
				}
			});
			btn_order.onClick.AddListener(()=>{
				// Cycles between the two orders. ASCENDING (0) gives (0+1) % 2 = 1, and DESCENDING
				// gives (1+1) % 2 = 0.
				cardOrder_ = (CardOrder)(((int)cardOrder_ + 1) % (int)CardOrder.MAX);
				uio_chara_card_1_.ChangeSpotTag("btn_order", (int)cardOrder_, 0, true);

				if(cardOrder_ == CardOrder.ASCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_asc", 0, 0, true);
				}
				else if(cardOrder_ == CardOrder.DESCENDING) 
				{
					uio_chara_card_1_.ChangeSpotTag("btn_desc", 0, 0, true);
				}
				
				// Resets the scroll position. Rows show the new order as they are rebound, because
				// UpdateCardListOne2 reads cardOrder_ at bind time.
				cardScrollObj_.ScrollValue(0.0f);
			});			

			{
				var button = UIHelper.CreateUIOButton(uio_chara_card_1_, "bt_plus_01", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					cardExec_ = CardExec.ADD_MONEY;
				});
			}
			{
				var button = UIHelper.CreateUIOButton(uio_chara_card_1_, "bt_plus_02", 0, 1, true);
				button.onClick.AddListener(()=>
				{
					cardExec_ = CardExec.ADD_DIA;
				});
			}

			// UIOの座標指定
			UIO.UIOSpot spot_scroll_area       = uio_chara_card_1_.FindSpot("scroll_area");
			UIO.UIOSpot spot_item01            = uio_chara_card_1_.FindSpot("spot_cardarea1");
			UIO.UIOSpot spot_item02            = uio_chara_card_1_.FindSpot("spot_cardarea2");
				
			// 自作ScrollObject作成
			cardScrollObj_                     = new SavingScrollObject(uioCardLayer_, spot_scroll_area.m_width, spot_scroll_area.m_height, false);
			cardScrollObj_.Position(spot_scroll_area.m_x, -spot_scroll_area.m_y);
			cardScrollObj_.NormalizedPosition(1);
		
			// 自作ScrollObjectに余白と間隔を指定
			int spacing                        = spot_item02.m_x - (spot_item01.m_x + spot_item01.m_width);
			int padding_left                   = spot_item01.m_x - spot_scroll_area.m_x;
			int padding_top                    = spot_item01.m_y - spot_scroll_area.m_y;
			cardScrollObj_.Padding(padding_left, padding_left, padding_top + 2, padding_top + 2).Spacing(spacing);
			
			// バー初期化
			UIO.UIOSpot	spotbar_up     = uio_chara_card_1_.FindSpot("img00012");
			UIO.UIOSpot	spotbar_down   = uio_chara_card_1_.FindSpot("img00013");
			UIO.UIOSpot	spotbar_bar    = uio_chara_card_1_.FindSpot("img00014");
			UIO.UIOSpot	spotbar_bg     = uio_chara_card_1_.FindSpot("img00015");
			UIO.UIOSpot	spotbar_left   = uio_chara_card_1_.FindSpot("img00016");
			UIO.UIOSpot	spotbar_right  = uio_chara_card_1_.FindSpot("img00017");
			cardListScrollBarObj_  = UIOHelper.SetScrollBarAuto(uioCardLayer_, uio_chara_card_1_.m_uioScene, spotbar_up, spotbar_down, spotbar_bar, spotbar_bg, spotbar_left, spotbar_right, false);
			cardListScrollBar_     = cardListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
			// スクロールアイテムスポット描画用更新だけする。
			spotbar_up   .m_isEnable = false;
			spotbar_down .m_isEnable = false;
			spotbar_bar  .m_isEnable = false;
			spotbar_bg   .m_isEnable = false;
			spotbar_left .m_isEnable = false;
			spotbar_right.m_isEnable = false;
			// カードリスト
			Dictionary <string, byte []>	archive_ = uio_chara_prof_archive_.archive;
			Texture[]						textures = uio_chara_prof_archive_.textures;
			string	uioFile	    = null;
			string	btnName     = null;
			SavingScrollItem.SavingScrollItemFunc   item_func   = null;
			uioFile	    = "chara_card_2.uio";
			btnName     = "pattern_card";
			item_func   = UpdateCardListOne2;
			// Eleven pooled rows cover the whole card list.
			for (int i = 0; i < 11; i++)
			{
				GameObject	    obj				= new GameObject();
				RectTransform   obj_rt			= obj.AddComponent<RectTransform>();
				obj.name			            = (i+1).ToString();

				UIOHelper		item_uio		= UIOHelper.LoadBinary(uioFile, archive_[uioFile], uiCanvasScaler_, obj_rt, uioPrefab_, false);
				item_uio.Setup(textures);
				item_uio.SetScrollPosition(720);
				UIHelper.CreateUIOButton(item_uio.CreateSpotObject(btnName, true));
				cardScrollObj_.AddObject(obj, item_uio.m_width, item_uio.m_height, item_func);
				cardListObjs_.Add(obj);
				cardListUIOs_.Add(item_uio);
			}
			cardScrollObj_.SetScrollBar(cardListScrollBar_);
			cardScrollObj_.ObjectCommit(cardListIDs_.Count());
			uio_chara_card_1_.Update();
		}

		// カードリスト画面解放
		private void ReleaseCardStep()
		{
			// The textures in cardImages_ and cardAfterImages_ survive this and are reused on the
			// next visit, until ReleaseCard runs from Release.
			SavingScrollObject.Release(ref cardScrollObj_);
			cardScrollObj_ = null;

			Util.DestroyGameObject(cardListScrollBarObj_);
			cardListScrollBarObj_ = null;
			uio_chara_card_1_.ReleaseSpotArea();
			uio_chara_card_1_.SetActive(false);
			uio_chara_bg_.SetActive(true);	
			uio_chara_prof_.SetActive(true);	
			emoteLayer_.gameObject.SetActive(true);
		}

		// カードリスト更新
		private void UpdateCardListOne2(int index, int count)
		{
			GameObject	    obj		   = cardListObjs_[index];
			UIOHelper	    item_uio   = cardListUIOs_[index];
			
			// ソートオーダー反映
			int card_id = 0;
			if(cardOrder_ == CardOrder.ASCENDING) 
			{
				card_id = cardListIDs_[count];
			}
			else if(cardOrder_ == CardOrder.DESCENDING) 
			{
				card_id = cardListIDs_[cardListIDs_.Count - 1 - count];
			}

			// カード画像
			Texture image;
			// Cards marked imageChange use the after image. Each variant is loaded once per id and
			// cached in its own dictionary.
			if (userData_.haveCard.ContainsKey (card_id) && userData_.haveCard [card_id].imageChange)
			{
				if(!cardAfterImages_.ContainsKey(card_id))
				{
					cardAfterImages_[card_id] = materialData_.GetCardImageSmallAfter(card_id);
				}
				image = cardAfterImages_ [card_id];
			}
			else
			{
				if(!cardImages_.ContainsKey(card_id))
				{
					cardImages_[card_id] = materialData_.GetCardImageSmall(card_id);
				}
				image = cardImages_ [card_id];
			}
			item_uio.SetTexture("dummy_card", image);

			// ボタンを有効にする
			UIOButton	btn   = obj.transform.Find("pattern_card").GetComponent<UIOButton>();
			// Cleared on every bind because rows are reused. The new listener captures this bind's
			// card_id.
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(()=>{
				cardExec_			 = CardExec.SHOW_CARD_DETAIL;
				selectCollection_	 = card_id;
			});
		}

		// カード解放
		private void ReleaseCard()
		{
			// カードテクスチャ解放
			foreach(var kv in cardImages_) 
			{
				// Each cached id is released with a count of 1, matching the one load per id in
				// UpdateCardListOne2.
				materialData_.ReleaseCardImageSmall(kv.Key, 1);
			}
			cardImages_.Clear();

			foreach(var kv in cardAfterImages_) 
			{
				materialData_.ReleaseCardImageSmallAfter(kv.Key, 1);
			}
			cardAfterImages_.Clear();
		}

		//-------------------------------------------------------------
		// ダイアログ
		//-------------------------------------------------------------

		// チケット消費ダイアログステップ
		private IEnumerator TradeDialogStep()
		{
			// The dialog's update function refreshes the balances in every layout. The sub-scene
			// is listed in subScenes_ only while its Drive runs.
			var obj = SubScene.Create(SubScene.Name.TradeDialog);
			TradeDialog script = obj.GetComponent<TradeDialog>();
			subScenes_.Add(script as SubScene);
			script.SetUpdateFunc(()=>{
				UpdateMoney();
			});
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script as SubScene);
			subScenes_.Remove(script as SubScene);
		}

		// チケット購入ダイアログステップ
		private IEnumerator PaymentDialogStep()
		{
			var obj = SubScene.Create(SubScene.Name.PaymentDialog);
			PaymentDialog script = obj.GetComponent<PaymentDialog>();
			subScenes_.Add(script as SubScene);
			// Same pattern as TradeDialogStep: balances refresh through UpdateMoney, and the
			// sub-scene is released and unlisted once Drive finishes.
			script.SetUpdateFunc(()=>{
				UpdateMoney();
			});
			yield return script.Drive();
			
			SubScene.ReleaseSubScene(script as SubScene);
			subScenes_.Remove(script as SubScene);
		}
	}
}
