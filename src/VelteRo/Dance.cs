/*
 * Runs a dance play session as a SubScene. Setup stores the chosen dance and music and looks up
 * the event id. Drive then loads the UI archive and runs DanceStep, which builds the stage,
 * dancers, event clients, cut-in textures and voices, then loops in DancePlay until the back
 * button is pressed. While play runs, an action registered with Update handles drop effects, taps,
 * kitchen icons and cut-ins, and two coroutines spawn, show and retire clients. Taps and rewards
 * gather in counters that DanceResult sends and resets; DanceResult and DanceFever share the
 * connect_ flag so each waits for the other. Release frees dialogs, the UI and every loaded asset.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using jp_co_norterix_data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VelteRo
{
    /// <summary>
    /// Awake must run before Setup, because Setup reads masterData_, which Awake assigns.
    /// </summary>
    public class Dance : SubScene
    {

        //データ
        private MasterData masterData_ = null;
        private MaterialData materialData_ = null;
        private UserData userData_ = null;
        private Sound sound_ = null;
        private Main main_ = null;
		private MainField mainField_ = null;

        /// <summary>
        /// Callbacks that Update runs once per frame, in insertion order. DancePlay adds its
        /// per-frame handler here and removes it once the back button ends play.
        /// </summary>
        private List<SimpleFunc> updateActions_ = new List<SimpleFunc>();
		/// <summary>
		/// Dialog sub-scenes that are open right now. Each dialog step adds its script, and removes
		/// it again after Drive returns. Release frees any that are still listed.
		/// </summary>
		private List<SubScene> subScenes_ = new List<SubScene>();


        //環境
        private GameObject main3d_ = null;
        private Transform cameraPosition_ = null;
        /// <summary>
        /// Set in Setup from the dance master record. Drive does nothing while it is zero or less.
        /// It is the key for eventDance, eventPointTexture_ and tapCount_ throughout.
        /// </summary>
        private int event_id_ = 0;
        private Camera camera_ = null;
        private Camera effectCamera_ = null;
        private Camera uiCamera_ = null;
		private Transform areaLayer_ = null;
		private Transform clientLayer_ = null;
        private Transform particleLayer_ = null;
		private RectTransform emotionLayer_ = null;
        private RectTransform uiCanvasRect_ = null;
        private CanvasScaler uiCanvasScaler_ = null;
        private RectTransform dialogCanvasRect_ = null;
        private CanvasScaler dialogCanvasScaler_ = null;
		/// <summary>
		/// Full-screen black Image whose alpha FadeIn and FadeOut animate. Awake leaves it active,
		/// and InitDance's FadeIn is what hides it.
		/// </summary>
		private GameObject fade_ = null;
        /// <summary>
        /// Fever visuals found in Awake and hidden until FeverStart shows them in stages. FeverEnd
        /// hides all five again.
        /// </summary>
        private GameObject feverMaskObj_ = null;
        private GameObject feverEffectObj_ = null;
        private GameObject feverStartEffectObj_ = null;
        private GameObject feverParticleObj_ = null;
        private GameObject feverStartParticleObj_ = null;


        //UIO
        private GameObject uioPrefab_ = null;
        private Sprite defaultSprite_ = null;
        private RectTransform uioUILayer_ = null;
        private RectTransform uioFeverConfirmLayer_ = null;
        /// <summary>
        /// Holds the name-to-bytes map and the shared textures that LoadUIO passes to UIOHelper.
        /// </summary>
        private UIOZipArchive uio_dance_ui_archive_ = null;
        /// <summary>
        /// Helper for the single "dance_1.uio" layout. Buttons, numbers and textures are set on it
        /// by spot name.
        /// </summary>
        private UIOHelper uio_dance_ui_ = null;

		public delegate void DanceStartFunc ();
		/// <summary>
		/// Optional callback, fired once near the end of InitDance. By then the stage, dancers,
		/// clients, BGM and voices are ready, but the UI is not yet shown and the fade-in has not
		/// started.
		/// </summary>
		private DanceStartFunc DanceStartFunc_ = null;


		//ゲーム側パラメータ
        private int selectDanceID_ = 0;
        private int selectDanceMusicID_ = 0;
        private MDance.One mDance_ = null;
		private MDanceMusic.One mDanceMusic_ = null;
        private AreaObject areaObject_ = null;
        /// <summary>
        /// Passed as the character id when InitDance plays the start voice.
        /// </summary>
        private int centerCharaID_ = 0;
		private Animator cutinAnim_ = null;
        private RawImage cutinImage_ = null;
        /// <summary>
        /// True from when UpdateCutin starts a cut-in animation until the animator is seen back in
        /// its Default state.
        /// </summary>
        private bool isCutinPlay_ = false;
        /// <summary>
        /// Dancer models keyed by character id. If two deck cards share a character, the later one
        /// overwrites the earlier entry.
        /// </summary>
        private Dictionary<int, CharaModelObj> dancerModel_ = new Dictionary<int, CharaModelObj>();
        /// <summary>
        /// Animator controllers keyed by the card's dance id, so ReleaseDance releases each
        /// distinct id once.
        /// </summary>
        private Dictionary<int, RuntimeAnimatorController> danceAnims_ = new Dictionary<int, RuntimeAnimatorController>();
        private GameObject eventPointBaseObj_ = null;
        /// <summary>
        /// Seconds left before another normal client may be added. ClientWait draws it from the
        /// master min/max range, and UpdateClient counts it down.
        /// </summary>
        private float clientWait_ = 0f;
        /// <summary>
        /// Request set by the UI buttons. DancePlay's loop handles at most one per frame, then
        /// resets it to NONE.
        /// </summary>
        private enum DanceExec
        {
            NONE,
            BACK,
            ADD_DIA,
            FEVER
        };
        private DanceExec danceExec_ = DanceExec.NONE;
        /// <summary>
        /// Queue of character ids waiting for a cut-in. Index 0 is the one playing or next to play;
        /// it is removed when its animation returns to Default.
        /// </summary>
        private List<int> cutinReserve_ = new List<int> {};
        /// <summary>
        /// Cut-in textures keyed by card id. A card goes into the After dictionary when its owned
        /// card has imageChange set, and into this one otherwise. Add throws if the deck lists the
        /// same card twice.
        /// </summary>
        private Dictionary<int, Texture> cardCutinTexDict_ = new Dictionary<int, Texture> {};
        private Dictionary<int, Texture> cardCutinAfterTexDict_ = new Dictionary<int, Texture> { };
        /// <summary>
        /// Loaded voice ids, keyed by character id and then by voice type. LoadDanceVoice fills it;
        /// it is used both to pick a voice to play and to release every loaded voice.
        /// </summary>
        private Dictionary<int, Dictionary<int, List<int>>> danceVoice_ = new Dictionary<int, Dictionary<int, List<int>>>();
        private Dictionary<int, Texture> eventPointTexture_ = new Dictionary<int, Texture>();
        /// <summary>
        /// Normal client controllers by slot index. CreateClient and ClientApper index it in step
        /// with userData_.danceClientList.
        /// </summary>
        private List<DanceClientControl> clientCtrl_ = new List<DanceClientControl> {};
        /// <summary>
        /// Event client slots. InitClientData fills the list with client_dance_max nulls; a null
        /// entry marks a free slot, and UpdateClient sets finished slots back to null.
        /// </summary>
        private List<EventClient> eventClientCtrl_ = new List<EventClient> {};
        /// <summary>
        /// Walk targets on the area grid, used by every event client and by normal clients without
        /// a character. Each chosen target gets up to half a unit of random offset on x and z.
        /// </summary>
        private Vector3[] targetPosition = new Vector3[] {
            new Vector3 (9f,0f,3f),new Vector3 (9f,0f,4f),new Vector3 (9f,0f,5f),new Vector3 (9f,0f,6f),new Vector3 (8f,0f,4f),
            new Vector3 (8f,0f,5f),new Vector3 (8f,0f,6f),new Vector3 (7f,0f,6f),new Vector3 (7f,0f,7f),new Vector3 (6f,0f,7f),
            new Vector3 (6f,0f,8f),new Vector3 (5f,0f,8f),new Vector3 (4f,0f,8f)};
        /// <summary>
        /// Smaller target set, used for normal clients whose master record has a positive character
        /// id.
        /// </summary>
        private Vector3[] charaTargetPosition = new Vector3[] {
            new Vector3 (9f,0f,5f),new Vector3 (9f,0f,6f),new Vector3 (8f,0f,4f),new Vector3 (8f,0f,5f),new Vector3 (8f,0f,6f),
            new Vector3 (7f,0f,6f),new Vector3 (7f,0f,7f),new Vector3 (6f,0f,7f),new Vector3 (6f,0f,8f)};
        /// <summary>
        /// Timed drop particles spawned by TouchReward. The per-frame handler ages them and removes
        /// the ones that are no longer shown.
        /// </summary>
        private List<DropEffect> dropEffect_ = new List<DropEffect>();
        /// <summary>
        /// Jewel counts gathered since the last DanceResult, which writes them into the request and
        /// resets them.
        /// </summary>
        private JewelNum dropJewels_ = new JewelNum();
        /// <summary>
        /// Running jewel total for the session. RewardJewel adds to it together with dropJewels_,
        /// but unlike dropJewels_ it is not reset by DanceResult.
        /// </summary>
        private JewelNum dropJewelsAll_ = new JewelNum();
        /// <summary>
        /// Affection gained per character since the last report. InitReward seeds every target
        /// character with 0, and RewardAffection ignores ids that are not keys here.
        /// </summary>
        private Dictionary<int, int> affections_ = new Dictionary<int, int>();
        /// <summary>
        /// Event client taps not yet reported, keyed by event id and client id. DanceResult sends
        /// them, applies them to user data, then clears the counter and re-adds the current event.
        /// </summary>
        private TapCount tapCount_ = new TapCount();

        /// <summary>
        /// Kitchen icon textures by kitchen id, loaded in CreateFinishKitchen for every kitchen in
        /// the master data.
        /// </summary>
        private Dictionary<int, Texture> kitchenIconTextures_ = new Dictionary<int, Texture> { };
        /// <summary>
        /// Recycling scroll list that shows kitchen progress using 12 pooled icon objects.
        /// </summary>
        private SavingScrollObject kitchenScrollObj_ = null;
        private List<GameObject> kitchenIconObjs_ = new List<GameObject> {};
        /// <summary>
        /// Finished and total cook counts for each kitchen that has at least one cook item.
        /// UpdateKitchenFinish refreshes it every frame, and UpdateKitchnIcon reads it by position.
        /// </summary>
        private Dictionary<int, KitchenItemPair> kitchenFinishDict_ = new Dictionary<int, KitchenItemPair> { };


        /// <summary>
        /// Choice made in the fever confirm dialog, handled and reset by FeverStep.
        /// </summary>
        private enum FeverExec
        {
            NONE,
            BACK,
            DIA_FEVER,
            TICKET_FEVER
        };
        private FeverExec feverExec_ = FeverExec.NONE;

        /// <summary>
        /// Becomes true when a DanceFever request succeeds and false when FeverEnd finishes. While
        /// it is set, DancePlay drops button requests, and UpdateClient neither reports results nor
        /// adds normal clients.
        /// </summary>
        private bool isFever_ = false;

        //通信
        private bool connect_ = false;

        // Awake
        private void Awake ()
        {
			// If the root has not booted, this boots it and returns before any field is assigned,
			// so nothing else on this object is usable after that pass.
			if (!Root.IsRootBoot ()) {
				Root.RootBoot ();
				return;
			}

            // Singletons fetched once. All later methods use these cached references.
            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
			sound_ = Sound.Get ();
			main_ = Main.Get ();
			mainField_ = MainField.Get ();

            // The 3D root is looked up by child name and hidden at the end of Awake until
            // InitDance shows it.
            main3d_ = transform.Find("3D").gameObject;

            Transform cameraBase = transform.Find("Camera");
            // Each of the six cameras has the largest existing camera depth added to its own
            // depth, which keeps their relative order. All six share the same viewport rect.
            float depth = Util.LargestCameraDepth();
            Rect viewport = Util.ScreenViewPort();

			cameraPosition_ = cameraBase.Find("Position");

			// Main 3D camera, also used for tap raycasts and for mapping client positions onto the
			// UI canvas.
			camera_ = cameraPosition_.Find("Rotation/Camera").GetComponent<Camera>();
            camera_.depth += depth;
            camera_.rect = viewport;
            effectCamera_ = cameraPosition_.Find("Rotation/EffectCamera").GetComponent<Camera>();
            effectCamera_.depth += depth;
            effectCamera_.rect = viewport;

            uiCamera_ = cameraBase.Find("UICamera").GetComponent<Camera>();
            uiCamera_.depth += depth;
            uiCamera_.rect = viewport;

			Camera uiEffectCamera = cameraBase.Find("UIEffectCamera").GetComponent<Camera>();
			uiEffectCamera.depth += depth;
			uiEffectCamera.rect = viewport;

			Camera dialogCamera = cameraBase.Find("DialogCamera").GetComponent<Camera>();
			dialogCamera.depth += depth;
			dialogCamera.rect = viewport;

			Camera fadeCamera = cameraBase.Find("FadeCamera").GetComponent<Camera>();
			fadeCamera.depth += depth;
			fadeCamera.rect = viewport;

			// Area is the parent of the stage, dancers and clients. Client and Particle are child
			// layers for spawned clients and for drop particles.
			areaLayer_ = main3d_.transform.Find("Area");
            clientLayer_ = areaLayer_.Find("Client");


            particleLayer_ = areaLayer_.Find("Particle");
			// Fever particle systems start hidden; FeverStart turns them on in stages.
			feverParticleObj_ = particleLayer_.Find("FeverEffect").gameObject;
			feverParticleObj_.SetActive(false);
			feverStartParticleObj_ = particleLayer_.Find("FeverStart").gameObject;
			feverStartParticleObj_.SetActive(false);


			// Under the UI canvas's RectMask sit the dance UIO layout, the emotion icon layer and
			// the fever overlays, each looked up by name.
			uiCanvasRect_ = transform.Find("UICanvas").GetComponent<RectTransform>();
            uiCanvasScaler_ = uiCanvasRect_.GetComponent<CanvasScaler>();
            Transform rectMask = uiCanvasRect_.Find("RectMask");
            uioUILayer_ = rectMask.Find("UIO_UI").GetComponent<RectTransform>();
            emotionLayer_ = rectMask.Find("EmotionLayer").GetComponent<RectTransform>();
            feverMaskObj_ = rectMask.Find("FeverMask").gameObject;
            feverMaskObj_.SetActive(false);
            feverEffectObj_ = rectMask.Find("FeverEffect").gameObject;
            feverEffectObj_.SetActive(false);

            dialogCanvasRect_ = transform.Find("DialogCanvas").GetComponent<RectTransform>();
            dialogCanvasScaler_ = dialogCanvasRect_.GetComponent<CanvasScaler>();
			Transform dialogRectMask = dialogCanvasRect_.Find("RectMask");
			// This confirm layer is active only while the fever dialog is open. ClientProc checks
			// it to ignore taps during that time.
			uioFeverConfirmLayer_ = dialogRectMask.Find("UIO_FeverConfirm").GetComponent<RectTransform>();
			feverStartEffectObj_ = dialogRectMask.Find("FeverStart").gameObject;
			feverStartEffectObj_.SetActive(false);


			Transform fadeBase = transform.Find("FadeCanvas");
            Transform fadeRectMask = fadeBase.Find("RectMask");
			fade_ = fadeRectMask.transform.Find("Fade").gameObject;
			// Left active so it stays in front until InitDance's FadeIn clears it and hides it.
			fade_.SetActive(true);


            // Hides 3D Models At First
            main3d_.SetActive(false);
        }

		// Release
		public override void Release ()
        {
			// Frees open dialogs first, then the UI layout and the event drop textures, then all
			// dance assets, clients and the area.
			ReleaseSubScenes ();
            ReleaseUIO ();
            ReleaseDance ();
        }

		// Drive
		public override IEnumerator Drive ()
        {
            // With no positive event id there is nothing to run, so Setup must be called before
            // Drive.
            if (event_id_ <= 0) {
                yield break;
            }

			// If the UI archive cannot be created, Drive stops without building the scene.
			if (!LoadUIO ()) {
				yield break;
			}

			// Tap counts start empty but with an entry for this event, so Count and the report
			// include it before any tap.
			tapCount_.Clear ();
			if (0 < event_id_) {
				tapCount_.AddEvent (event_id_);
			}

			// Drive finishes only after the player leaves and the final result request has run.
			yield return DanceStep ();
        }

		//---------- Foundation Methods

		private void Update ()
		{
			// Runs each registered per-frame action. Only DancePlay adds one, so the list is empty
			// outside play.
			foreach (SimpleFunc atcion in updateActions_) {
				atcion ();
			}
		}

		private void ReleaseSubScenes ()
		{
			SubScene.ReleaseSubScene (subScenes_);
		}

		/// <summary>
		/// ダンスを準備する
		/// </summary>
		/// <param name="selectDanceID">選択中のダンスID</param>
		/// <param name="selectDanceMusicID">選択中のダンスの楽曲ID</param>
		public void Setup (int selectDanceID, int selectDanceMusicID, DanceStartFunc _DanceStartFunc)
        {
            // Stores the choices and the start callback. The event id is read from the dance
            // master record.
            selectDanceID_ = selectDanceID;
            selectDanceMusicID_ = selectDanceMusicID;
			DanceStartFunc_ = _DanceStartFunc;

			event_id_ = masterData_.mDance.Get(selectDanceID_).event_id;
        }

		/// <summary>
		/// UIO読込
		/// </summary>
		/// <returns>読込した場合はtrue</returns>
		private bool LoadUIO ()
		{
			// A null archive makes LoadUIO return false, and Drive then stops.
			uio_dance_ui_archive_ = UIOZipDataHolder.CreateDanceUI ();
			if (uio_dance_ui_archive_ == null) {
				return false;
			}

			Dictionary<string, byte[]> archive = uio_dance_ui_archive_.archive;
			Texture[] textures = uio_dance_ui_archive_.textures;

			// The shared UIO prefab and the default sprite are cached alongside the archive.
			uioPrefab_ = UIOHelper.UIOPrefab ();
			defaultSprite_ = Util.LoadDefaultSprite ();

			//ダンスUIを分解して作る
			{
				// Only the "dance_1.uio" entry is built. Its layout goes under uioUILayer_, scaled
				// by the UI canvas scaler, then receives the archive textures and stays hidden
				// until InitDance ends.
				const string key = "dance_1.uio";
				uio_dance_ui_ = UIOHelper.LoadBinary (key, archive [key], uiCanvasScaler_, uioUILayer_, uioPrefab_);
				uio_dance_ui_.Setup (textures);
				uio_dance_ui_.SetActive (false);
			}

			return true;
		}

		/// <summary>
		/// UIO解放
		/// </summary>
		private void ReleaseUIO ()
		{
			// UIOHelper.Release takes the helper by ref. ReleaseEffect then frees the event drop
			// textures.
			UIOHelper.Release (ref uio_dance_ui_);

			ReleaseEffect ();
		}

		//---------- Common Methods

		/// <summary>
		/// 全体ステップ
		/// </summary>
        private IEnumerator DanceStep() {
			// danceClientRun stays false while the scene builds and plays, and is set back to true
			// only after DancePlay returns.
			userData_.danceClientRun = false;

			yield return InitDance ();

            yield return DancePlay ();

			userData_.danceClientRun = true;
		}

		/// <summary>
		/// Fades to black. Alpha rises from 0 toward 1 while wait falls by three times deltaTime
		/// each frame, so at 60 fps it takes about 20 frames. Afterwards alpha is pinned to exactly
		/// 1.
		/// </summary>
		private IEnumerator FadeOut()
		{
			fade_.SetActive(true);

			Image image = fade_.GetComponent<Image>();

			float wait = 1f;
            while (0f < wait)
            {
				image.color = new Color(0f, 0f, 0f, 1f - wait);
                yield return null;
                wait -= Time.deltaTime * 3f;
            }
            image.color = new Color(0f, 0f, 0f, 1f );
            yield return null;

		}

		/// <summary>
		/// Mirror of FadeOut: alpha falls from 1 toward 0 in about a third of a second, is then set
		/// to 0, and the fade object is hidden so it no longer covers the screen.
		/// </summary>
		private IEnumerator FadeIn()
		{
			Image image = fade_.GetComponent<Image>();

			float wait = 1f;
			while (0f < wait)
			{
				image.color = new Color(0f, 0f, 0f, wait );
				yield return null;
				wait -= Time.deltaTime * 3f;
			}
			image.color = new Color(0f, 0f, 0f, 0f);
			fade_.SetActive(false);
			yield return null;
		}

		/// <summary>
		/// ダンス初期化
		/// </summary>
		private IEnumerator InitDance ()
		{
			//サウンドの停止
			sound_.StopBgm ();

			// Hides the main field's 3D and 2D views and shows this scene's 3D root, which Awake
			// had hidden.
			mainField_.SetActive3D (false);
			mainField_.SetActive2D (false);
			main3d_.SetActive (true);

            //レイヤーを表示する
            uioUILayer_.gameObject.SetActive(true);



            //ダンスの読込
            mDance_ = masterData_.mDance.Get (selectDanceID_);
			// Dance and music records are read again here. The music record supplies the BGM name.
			mDanceMusic_ = masterData_.mDanceMusic.Get (selectDanceMusicID_);


			// 戻るボタンを作る
			{
                // These buttons only set danceExec_; DancePlay's loop acts on the request on its
                // next frame. The money label is filled right after.
                UIOButton button = UIHelper.CreateUIOButton(uio_dance_ui_, "btn_back");
				button.onClick.AddListener (()=>{ danceExec_ = DanceExec.BACK; });
			}

            // Diaプラスボタンを作る
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_dance_ui_, "btn_plus");
                button.onClick.AddListener(() => { danceExec_ = DanceExec.ADD_DIA; });
            }
            UpdateMoney();

            // FEVERボタンを作る
            uio_dance_ui_.ChangeSpotTag("btn_fever", 0, 0, true);
			{
                UIOButton button = UIHelper.CreateUIOButton(uio_dance_ui_, "btn_fever");
                button.onClick.AddListener(() => { danceExec_ = DanceExec.FEVER; });
			}

            // イベントレーベル作成
            {
                // Loads the event drop texture once and shows it on the point label. TouchReward
                // reuses it for drop particles, and ReleaseEffect frees it.
                eventPointTexture_[event_id_] = materialData_.GetEventDrop( event_id_ );
                uio_dance_ui_.SetTexture("img00035", eventPointTexture_[event_id_]);
			}

            //報酬を初期化する
            InitReward ();
			UpdateUI();



			//エフェクトオブジェクトをシーンよりパラメータから生成する
            List<GameObject> effectObjs_ = new List<GameObject>();
            // The event drop prefab is kept for TouchReward. It and three other effect prefabs are
            // also instantiated once here, and those copies are destroyed at the end of InitDance.
            eventPointBaseObj_ = Resources.Load<GameObject>("Prefab/Dance/CharaTap/EventDrop/EventDrop");
			effectObjs_.Add (Util.InstantiateGameObject (eventPointBaseObj_));
            effectObjs_.Add(Util.InstantiateGameObject(Resources.Load<GameObject>(FileName.Resource_DanceTouchReaction)));
            effectObjs_.Add(Util.InstantiateGameObject(Resources.Load<GameObject>(FileName.Resource_DanceLively)));
            effectObjs_.Add(Util.InstantiateGameObject(Resources.Load<GameObject>(FileName.Resource_DanceWalkOut)));

            LoadCutinTexture();

			//エリアオブジェクトの作成
            {
				// The stage id comes from the dance record, falling back to the user's shop stage
				// when it is zero or less. Floor, wall and door always come from the shop setting,
				// on an empty interior in DANCE mode.
				AreaSetting baseAreaSetting = userData_.shopSetting;

                AreaSetting shopSetting = new AreaSetting(new HaveInterior(), AreaSetting.AreaMode.DANCE);
                int stageID = mDance_.stage_id;
                if (stageID <= 0) {
                    stageID = baseAreaSetting.stage_id;
                }
                shopSetting.SetStageID(stageID)
                    .SetAreaFloorID(baseAreaSetting.area_floor_id)
                    .SetAreaWallID(baseAreaSetting.area_wall_id)
                    .SetDoorID(baseAreaSetting.door_id);

                // The area sits at the origin with a 20 by 20 footprint and a height of 3. LoadAll
                // is awaited before any dancer is placed in it.
                areaObject_ = AreaObject.Create(areaLayer_, shopSetting);

                areaObject_.Position(0, 0)
                            .Resize(20, 20)
                            .ResizeY(3);

				areaObject_.SetStageInterior();
                yield return areaObject_.LoadAll();
            }

			//カード作成
			yield return CreateDancer ();

            //クライアント表示処理
            yield return InitClientData();

			// The BGM is loaded before the voices and starts only once both are ready, followed by
			// the start voice and the fever stage look.
			string dancBgm = mDanceMusic_.dance_bgm;
            yield return sound_.LoadBgm(dancBgm);

            //ボイス表示処理
			yield return LoadDanceVoice();

			//BGMの再生
			sound_.PlayBgm (dancBgm, true);

			//ボイス
			PlayDanceVoice(centerCharaID_, MDanceVoice.Type.START);

            //ステージをフィーバー状態に合わせる
            areaObject_.SetStageFever(true);

            //キッチン処理
            CreateFinishKitchen();

			// ダンスの開始通知
			if (DanceStartFunc_ != null) {
				// Fires before the UI is shown and before the fade-in.
				DanceStartFunc_ ();
			}

			// The layout built hidden in LoadUIO becomes visible only here, after every button,
			// number and texture has been set.
			uio_dance_ui_.SetActive(true);


            //初期エフェクトを消去する
            Util.DestroyGameObjects(effectObjs_);

			// The fade-in finishes before any dancer moves. CreateDancer left every model at
			// animation speed 0, and the loop below sets speed 1 so they all start together.
			yield return FadeIn();

			foreach( var pair in dancerModel_ ) {
				pair.Value.m_model.AnimationSpeed(1f);
			}
		}

        /// <summary>
        /// Shows the user's coin on the money number. The payment and trade dialogs receive it as a
        /// callback, so purchases refresh the label.
        /// </summary>
        private void UpdateMoney() {
            uio_dance_ui_.SetNumber( "num_realmoney", userData_.coin );
        }

		/// <summary>
		/// ダンサーを作る
		/// </summary>
        private IEnumerator CreateDancer() {
            //カードIDの取得
            UserData.CardDeck nowDeck = userData_.NowDeck();
            // Main cards of the current deck. Zero ids mark empty slots and are skipped, but the
            // slot index still picks the "dancerN" position record, so positions stay tied to deck
            // slots.
            List<int> deckList = nowDeck.MainCards(false);

            for (int i = 0; i < deckList.Count; i++) {
                int card_id = deckList[i];
                if (card_id == 0) {
                    continue;
                }
                // The avatar comes from the card's character, so two cards for one character share
                // a look.
                MCard.One mCard = masterData_.mCard.Get(card_id);
                int chara_id = mCard.chara_id;

                int avatar_id = userData_.CharaAvatar(chara_id);

                //ポジションの取得
                MPosition.One position = masterData_.mPosition.Get("dancer" + (i+1));

                //Obj作成
                GameObject obj = new GameObject();
                // Each dancer gets a bare GameObject under the area, placed and turned on y by its
                // position record.
                obj.name = string.Format ("dancer{0}", i + 1);
                obj.transform.SetParent ( areaLayer_ );
                obj.transform.localPosition = position.Position();
                obj.transform.localEulerAngles = new Vector3(0f, position.rotate, 0f);

                CharaModel model = new CharaModel();
                CharaModel.ModelSetting modelSetting = new CharaModel.ModelSetting ();
                modelSetting.shadow = true;
                modelSetting.springBone = true;
                int dance_id = mCard.dance_id;
                // The controller is loaded only when it is not cached yet, then stored by dance id
                // so ReleaseDance can release it.
                RuntimeAnimatorController danceAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);
                if (null == danceAnim) {
                    yield return materialData_.LoadCharaDanceAnimCtrl(dance_id);
                    danceAnim = materialData_.GetCharaDanceAnimCtrl(dance_id);

                }
                danceAnims_[dance_id] = danceAnim;
                modelSetting.baseAnim = danceAnim;
                modelSetting.faceAnim = danceAnim;
                modelSetting.motion ="Body";
                modelSetting.faceMotion = "Face";

                // The model is built under the new object, using the same controller for the Body
                // and Face motions.
                yield return model.CreateDancer( this, avatar_id, obj.transform, modelSetting );

                //アニメーションの停止
                model.AnimationSpeed(0f);


                //ステータス
                dancerModel_ [chara_id] = new CharaModelObj (model, obj);

            }
        }
		/// <summary>
		/// カットイン看板表示テクスチャ初期読込
		/// </summary>
		private void LoadCutinTexture () {
			// Caches the cut-in animator and image, then loads one cut-in texture for each
			// non-empty deck card.
			Transform cutinBase = uiCanvasRect_.Find("RectMask/Cutin");
			cutinAnim_ = cutinBase.GetComponent<Animator>();
			cutinImage_ = cutinBase.Find("Cutin").GetComponent<RawImage>();
			isCutinPlay_ = false;

			UserData.CardDeck nowDeck = userData_.NowDeck();
			List<int> deckList = nowDeck.MainCards(false);

			foreach (int card_id in deckList) {
				if (card_id <= 0) {
					continue;
				}
				// Cards with imageChange set use the after texture instead of the normal one.
				if (userData_.haveCard[card_id].imageChange) {
					cardCutinAfterTexDict_.Add(card_id, materialData_.GetCardCutinAfter(card_id));
					continue;
				}
				cardCutinTexDict_.Add(card_id, materialData_.GetCardCutin(card_id));
			}
		}

		/// <summary>
		/// Releases each loaded cut-in by its card id from both dictionaries, then empties them.
		/// </summary>
		private void ReleaseCutinTexture () {
			foreach (var cardCutinTex in cardCutinTexDict_) {
				materialData_.ReleaseCardCutin(cardCutinTex.Key);
			}
			cardCutinTexDict_.Clear();
			foreach (var cardCutinTex in cardCutinAfterTexDict_) {
				materialData_.ReleaseCardCutinAfter(cardCutinTex.Key);
			}
			cardCutinAfterTexDict_.Clear();
		}

		/// <summary>
		/// ダンスボイスロード
		/// </summary>
		private IEnumerator LoadDanceVoice () {
			// Rebuilds the voice table from empty. Every target character gets all of its CUTIN
			// voices loaded. Only the center card's character also gets one START, one END and one
			// FEVER voice, each chosen by Util.RandInt over the list indices.
			danceVoice_.Clear();

			UserData.CardDeck nowDeck = userData_.NowDeck();
			int center_card = nowDeck.center;
			int center_chara = masterData_.mCard.Get(center_card).chara_id;

			List<MChara.One> charaList = masterData_.mChara.GetTargetList();
			foreach (MChara.One one in charaList) {
				int chara_id = one.chara_id;
				danceVoice_.Add(chara_id, new Dictionary<int, List<int>>());

				{
					// Voices load one at a time, and each id is recorded only after its load has
					// been awaited.
					int type = MDanceVoice.Type.CUTIN;
					danceVoice_[chara_id].Add(type, new List<int>() { });
					List<int> voiceList = masterData_.mDanceVoice.GetVoice(chara_id, type);
					foreach (int voice_id in voiceList) {
						yield return sound_.LoadStoryVoice(chara_id, voice_id);
						danceVoice_[chara_id][type].Add(voice_id);
					}
				}
				// For a center character with, say, 3 START voices, one index is drawn and only
				// that voice is loaded. Its list then holds a single id, so playback always uses
				// it.
				if (chara_id == center_chara) {
					{
						int type = MDanceVoice.Type.START;
						danceVoice_[chara_id].Add(type, new List<int>() { });

						List<int> voiceList = masterData_.mDanceVoice.GetVoice(chara_id, type);
						if (0 < voiceList.Count) {
							int voice_id = voiceList[Util.RandInt(0, voiceList.Count-1)];
							yield return sound_.LoadStoryVoice(chara_id, voice_id);
							danceVoice_[chara_id][type].Add(voice_id);
						}
					}
					{
						int type = MDanceVoice.Type.END;
						danceVoice_[chara_id].Add(type, new List<int>() { });
						List<int> voiceList = masterData_.mDanceVoice.GetVoice(chara_id, type);
						if (0 < voiceList.Count) {
							int voice_id = voiceList[Util.RandInt(0, voiceList.Count-1)];
							yield return sound_.LoadStoryVoice(chara_id, voice_id);
							danceVoice_[chara_id][type].Add(voice_id);
						}
					}
					{
						int type = MDanceVoice.Type.FEVER;
						danceVoice_[chara_id].Add(type, new List<int>() { });
						List<int> voiceList = masterData_.mDanceVoice.GetVoice(chara_id, type);
						if (0 < voiceList.Count) {
							int voice_id = voiceList[Util.RandInt(0, voiceList.Count-1)];
							yield return sound_.LoadStoryVoice(chara_id, voice_id);
							danceVoice_[chara_id][type].Add(voice_id);
						}
					}
				}
			}
		}

		/// <summary>
		/// ダンスボイスを再生
		/// </summary>
		private void PlayDanceVoice (int chara_id, int type) {
			// Returns quietly when the character, the type or any loaded voice is missing. Calls
			// for characters outside the table, or for START, END or FEVER of a non-center
			// character, do nothing.
			if (!danceVoice_.ContainsKey(chara_id)) {
				return;
			}
			if (!danceVoice_[chara_id].ContainsKey(type)) {
				return;
			}
			if (danceVoice_[chara_id][type].Count <= 0) {
				return;
			}

			// Picks one of the loaded ids for that type; for START, END and FEVER there is at most
			// one.
			int voice_index = Util.RandInt(0, danceVoice_[chara_id][type].Count-1);
			sound_.PlayStoryVoice(chara_id, danceVoice_[chara_id][type][voice_index]);
		}

		/// ダンスボイスを解放
		private void ReleaseDanceVoice () {
			// Releases every loaded voice by character and id, across all types, then clears the
			// table.
			foreach (var pair in danceVoice_) {
				int chara_id = pair.Key;
				foreach (var v in danceVoice_[chara_id]) {
					foreach (int voice_id in v.Value) {
						sound_.ReleaseStoryVoice(chara_id, voice_id);
					}
				}
			}
			danceVoice_.Clear();
		}

		/// <summary>
		/// ダンス利用資源解放
		/// </summary>
		private void ReleaseDance() {
			// Frees everything built for play. It runs at the end of DancePlay and again from
			// Release. Each part clears its collection after freeing, and the area is set to null,
			// so the second call finds nothing left to free.
			ReleaseDanceEffect ();

            foreach( var pair in danceAnims_ ) {
                materialData_.ReleaseCharaDanceAnimCtrl(pair.Key);
            }
            danceAnims_.Clear();

			// Null entries are skipped because slots can be empty.
			foreach( var clinetCtrl in clientCtrl_ ) {
				if( clinetCtrl == null ) {
					continue;
				}
				clinetCtrl.Release();
			}
			clientCtrl_.Clear();
			// Event slots hold EventClient wrappers, so release goes through their ctrl.
			foreach( var arg in eventClientCtrl_ ) {
				if( arg == null ) {
					continue;
				}
				arg.ctrl.Release();
			}
			eventClientCtrl_.Clear();

			foreach( var dancerModel in dancerModel_ ) {
				dancerModel.Value.Release();
			}
			dancerModel_.Clear();

			ReleaseCutinTexture();
			ReleaseDanceVoice();

            if (null != areaObject_) {
                areaObject_.DeleteObject();
                areaObject_ = null;
            }

			ReleaseKitchenIcon();
		}

		/// <summary>
		/// Returns the first null slot in eventClientCtrl_, or -1 when every slot is taken.
		/// </summary>
		private int EmptyEventClientIndex () {
			for( int i = 0; i < eventClientCtrl_ .Count; i++ ) {
				if( eventClientCtrl_ [i] == null ) {
					return i;
				}
			}
			return -1;
		}

		private IEnumerator InitClientData () {
            // The slot count comes from client_dance_max, and the list is refilled with that many
            // nulls.
            int empty_clinet_count = masterData_.mUtility.client_dance_max;

			// Two passes over the event's clients. The first recreates the apper_count clients
			// already shown; the second adds the rest up to count and marks each with Apper(1).
			// Both passes stop for a client when no slot is free. Example: count 5, apper_count 2
			// and 4 slots gives 2 in pass one, then 2 of the remaining 3.
			UserData.EventDance eventDance = userData_.eventDance[event_id_];
			MEvent.One mEventDance = masterData_.mEvent.Get (event_id_);
			eventClientCtrl_.Clear ();
			for( int i = 0; i < empty_clinet_count; i++ ) {
				eventClientCtrl_.Add( null );
			}

			foreach (var pair in eventDance.client) {
				UserData.DanceEventClient client_one = pair.Value;
				// Passing true places these clients straight away through InstantSet, instead of
				// walking them in.
				int loop = client_one.apper_count;
				for( int i = 0; i < loop; i++ ) {
					int client_index = EmptyEventClientIndex ();
					if (0 <= client_index) {
						yield return CreateEventClient (pair.Key, event_id_, client_index, true);
						empty_clinet_count--;
					} else {
						break;
					}
				}
			}

			foreach (var pair in eventDance.client) {
				UserData.DanceEventClient client_one = pair.Value;
				int loop = client_one.count - client_one.apper_count;
				for( int i = 0; i < loop; i++ ) {
					int client_index = EmptyEventClientIndex ();
					if (0 <= client_index) {
						yield return CreateEventClient (pair.Key, event_id_, client_index, true);
						client_one.Apper (1);
						empty_clinet_count--;
					} else {
						break;
					}
				}
			}

			// Draws the first wait before a normal client may be added.
			ClientWait ();
		}

		/// <summary>
		/// イベントで出現するまでの待機時間を計算する
		/// </summary>
		private void ClientWait ()
		{
			//最短時間から最長時間の間で出現する
			clientWait_ = Util.RandFloat ( masterData_.mUtility.client_dance_come_min, masterData_.mUtility.client_dance_come_max );
		}

		/// <summary>
		/// Per-frame tap handling. Taps are ignored while the fever confirm dialog is open.
		/// </summary>
		private void ClientProc() {
			if (uioFeverConfirmLayer_.gameObject.activeSelf) {
				return;
			}

			if (Util.IsTouch ()) {
				Ray ray = camera_.ScreenPointToRay (Input.mousePosition);
				RaycastHit hit = new RaycastHit ();
				// The ray tests only the client layer, so taps on the stage or on dancers are
				// never hit.
				int layerMask = 1 << LayerMask.NameToLayer (ConstData.clientLayerName);
				if (Physics.Raycast (ray, out hit, Mathf.Infinity, layerMask)) {

					GameObject hitObj = hit.collider.gameObject;
					// Only objects tagged EventClient that carry a DanceEventClient react. The tap
					// is counted and its points are added at once; the drop effect is passed to
					// Touch as a callback at the client's position.
					if( "EventClient" == hitObj.tag ) {
						DanceEventClient hitCtrl = hitObj.GetComponent<DanceEventClient> ();
						if (null != hitCtrl) {
							hitCtrl.Touch (()=>{
								TouchReward( hitObj.transform.position, true );
							});
							EventTap( hitCtrl.event_id, hitCtrl.client_id );
							sound_.PlaySe(Sound.SeID.CLIENT_TAP);
						}
					}


				}
			}
		}

        /// <summary>
        /// Endless loop that DancePlay starts and stops. Each frame it frees finished event clients
        /// back to null slots and counts the free ones, where free means client_dance_max minus
        /// clients still running. Outside fever it may send a report and add a normal client. It
        /// then fills free slots with event clients not yet shown.
        /// </summary>
        private IEnumerator UpdateClient() {
			while (true) {
                int empty_clinet_count = masterData_.mUtility.client_dance_max;
                for (int i = 0; i < eventClientCtrl_.Count; ++i) {
                    if (eventClientCtrl_[i] == null) {
                        continue;
                    }
					if (!eventClientCtrl_[i].ctrl.IsFinish) {
						empty_clinet_count--;
						continue;
					}
                    eventClientCtrl_[i].ctrl.Release();
                    eventClientCtrl_[i] = null;
                }


				MEvent.One mEventDance = masterData_.mEvent.Get (event_id_);
				UserData.EventDance eventDance = userData_.eventDance [event_id_];

				//フィーバー中はノーマルクライアントが離れない
				if (!isFever_) {
					//一定以下なら再抽選してクライアントを消す
					bool update = (eventDance.Total () - tapCount_.Count (event_id_) < mEventDance.client_max && eventDance.IsUpdate ());
					// A report is sent when the event's remaining clients (total minus taps not
					// yet reported) fall below client_max and the event allows an update. Example:
					// total 10, 4 taps and client_max 8 gives 6 < 8.
					if (update) {
						yield return DanceResult ();
					}


					//ノーマルクライアント生成
					for (int i = 0; i < clientCtrl_.Count; ++i) {
						// The wait timer counts down only while some normal slot is empty. At the
						// first empty slot it either keeps waiting, or, once the wait has run out,
						// asks user data to add a client for that slot and draws a new wait.
						if (clientCtrl_ [i] != null) {
							continue;
						}
						clientWait_ -= Time.deltaTime;
						if (0f < clientWait_) {
							break;
						}
						userData_.AddDanceClient( i, false );
						ClientWait ();
						break;
					}
				}

				// Event clients still hidden (DisapperCount) go into free slots, each marked shown
				// with Apper(1), until free slots run out.
				if (0 < empty_clinet_count) {
					foreach (var pair in eventDance.client) {
						UserData.DanceEventClient client_one = pair.Value;
						int loop = client_one.DisapperCount ();
						for( int i = 0; i < loop && 0 < empty_clinet_count; i++ ) {
							int client_index = EmptyEventClientIndex ();
							if (0 <= client_index) {
								yield return CreateEventClient (pair.Key, event_id_, client_index);
								client_one.Apper (1);
								empty_clinet_count--;
							} else {
								break;
							}
						}
					}
				}

                yield return null;
			}
		}

        /// <summary>
        /// Does nothing if the slot is already taken. Otherwise the client starts on one of two
        /// edges (x = 13, or z = 13) with the other axis between 2 and 7, and walks to a target
        /// with a small random offset.
        /// </summary>
        private IEnumerator CreateClient( int client_id, int index, bool instant = false ) {
			if( clientCtrl_ [index] != null ) {
				yield break;
			}

			// The master record is looked up from the slot's entry in danceClientList.
			MDanceClient.One mClient = masterData_.mDanceClient.Get(userData_.danceClientList[index].client_id);

			//初期位置を決める
			Vector3 pos;
			if( 0 < Util.RandInt(0, 1) ) {
				pos = new Vector3 (13, 0, Util.RandFloat(2f, 7f) );

			} else {
				pos = new Vector3 ( Util.RandFloat(2f, 7f), 0, 13 );
			}

			//移動先
			Vector3 targetPos;
			// Clients that have a character use the smaller charaTargetPosition set; the rest use
			// targetPosition.
			if( 0 < mClient.chara_id ) {
				targetPos = charaTargetPosition[Util.RandInt (0, charaTargetPosition.Length - 1)];
			} else {
				targetPos = targetPosition[Util.RandInt (0, targetPosition.Length - 1)];
			}
			targetPos.x += Util.RandFloat (-0.5f, 0.5f);
			targetPos.z += Util.RandFloat (-0.5f, 0.5f);
			// The controller is stored in its slot before the model loads, so the slot counts as
			// taken during the load. It also receives ConverPositon for mapping world positions to
			// the canvas.
			DanceClientControl clientCtrl = DanceClientControl.Create( areaObject_, clientLayer_, pos, targetPos, emotionLayer_, camera_, ConverPositon, index );
			clientCtrl_ [index] = clientCtrl;

			// A character client uses the user's avatar for that character; any other client uses
			// the master avatar id.
			if( 0 < mClient.chara_id ) {
				yield return clientCtrl.LoadModel (this, userData_.CharaAvatar( mClient.chara_id ) );
			} else {
				yield return clientCtrl.LoadModel (this, mClient.avatar_id);
			}

            // Instant clients call InstantSet after loading, and every client then starts its
            // loop.
            if (instant) {
                clientCtrl.script.InstantSet();
            }

			clientCtrl.LoopStart ();
        }

		/// <summary>
		/// Same spawn rule as CreateClient, but every event client uses targetPosition, and the
		/// controller is wrapped in an EventClient before its model loads.
		/// </summary>
		private IEnumerator CreateEventClient( int client_id, int event_id, int index, bool instant = false ) {
			if( eventClientCtrl_ [index] != null ) {
				yield break;
			}

			//初期位置を決める
			Vector3 pos;
			if( 0 < Util.RandInt(0, 1) ) {
				pos = new Vector3 (13, 0, Util.RandFloat(2f, 7f) );

			} else {
				pos = new Vector3 ( Util.RandFloat(2f, 7f), 0, 13 );
			}

			//移動先
			Vector3 targetPos = targetPosition[Util.RandInt (0, targetPosition.Length - 1)];
			// The same half-unit random offset is applied on x and z.
			targetPos.x += Util.RandFloat (-0.5f, 0.5f);
			targetPos.z += Util.RandFloat (-0.5f, 0.5f);

			// The master record comes from the client_id argument and decides between the
			// character avatar and the master avatar.
			MDanceClient.One mClient = masterData_.mDanceClient.Get (client_id);
			DanceEventClientControl clientCtrl = DanceEventClientControl.Create( areaObject_, clientLayer_, pos, targetPos, emotionLayer_, camera_, ConverPositon, event_id, client_id, index );
			eventClientCtrl_ [index] = new EventClient (clientCtrl);

			if( 0 < mClient.chara_id ) {
				yield return clientCtrl.LoadModel (this, userData_.CharaAvatar (mClient.chara_id));
			} else {
				yield return clientCtrl.LoadModel (this, mClient.avatar_id);
			}

			if (instant) {
				clientCtrl.script.InstantSet ();
			}

			clientCtrl.LoopStart ();
		}

		/// <summary>
		/// Maps a world point through the main camera to a position on the UI canvas, using the UI
		/// camera.
		/// </summary>
		private Vector3 ConverPositon( Vector3 worldPos ) {
			return Util.WorldToCanvas3D (worldPos, camera_, uiCamera_, uiCanvasRect_);
		}

		/// <summary>
		/// Endless loop running beside UpdateClient. Each frame it looks for the first live normal
		/// client whose slot entry has a positive id, is not yet shown, and whose script waits in
		/// APPER_WAIT. It then awaits that client's ApperStep, so only one client appears per pass.
		/// </summary>
		private IEnumerator ClientApper( ) {
			while (true) {
				List<UserData.DanceClient> client = userData_.danceClientList;
				for (int i = 0; i < clientCtrl_.Count; i++) {
					DanceClientControl ctrl = clientCtrl_ [i];
					if (ctrl == null || ctrl.IsFinish) {
						continue;
					}

					// danceClientList is indexed by the same slot index as clientCtrl_, so it must
					// have at least as many entries.
					UserData.DanceClient danceClient = client[i];
					if( danceClient.client_id <= 0 || danceClient.is_apper ) {
						continue;
					}

					if( ctrl.script.status != DanceClient.Status.APPER_WAIT ) {
						continue;
					}
					yield return ctrl.script.ApperStep ();
					break;
				}

				yield return null;
			}
		}

        /// <summary>
        /// ダンスを再生する
        /// </summary>
        private IEnumerator DancePlay() {

            InitDancePlay();

			// Per-frame handler: ages drop effects and drops the finished ones, then handles taps,
			// kitchen icons and cut-ins.
			SimpleFunc updateAction = () => {

					//クライアントが捨てたエフェクトはそれ自身が消えるまで消さない
					if( 0 < dropEffect_.Count ) {
						foreach( var effect in dropEffect_ ) {
							effect.Update();
						}
						// Removal happens after the foreach, so the list is not changed while it
						// is being iterated.
						dropEffect_.RemoveAll((DropEffect s) => { return (s.m_isView == false); });
					}

					ClientProc();
					UpdateKitchenFinish();
                UpdateCutin();
            };
			updateActions_.Add (updateAction);

            //クライアントの生成
            IEnumerator updateClient = UpdateClient();
            // Both client coroutines run for the whole play loop and are stopped explicitly when
            // the loop exits.
            StartCoroutine(updateClient);
            IEnumerator clientApper = ClientApper();
            StartCoroutine(clientApper);

            //更新処理
            while( true ) {

                // Requests are handled one at a time. During fever they are dropped, so BACK can
                // end play only outside fever.
                if (danceExec_ != DanceExec.NONE) {
                    if (!isFever_ ) {
						if (danceExec_ == DanceExec.BACK) {
                            sound_.PlaySe(Sound.SeID.CANCEL);
                            break;
						} else if (danceExec_ == DanceExec.ADD_DIA) {
                            // The payment and fever steps are awaited here, so no other button
                            // request is handled until they finish.
                            yield return PaymentDialogStep();
						} else if (danceExec_ == DanceExec.FEVER) {
                            yield return FeverStep();
						}
					}
					// Reset after handling, so each click is acted on once.
					danceExec_ = DanceExec.NONE;
                }
                yield return null;
            }


			// Per-frame work and both client coroutines stop before the fade-out and ReleaseDance,
			// so nothing touches released objects.
			updateActions_.Remove (updateAction);
            StopCoroutine(updateClient);
            StopCoroutine(clientApper);

			yield return FadeOut ();

			ReleaseDance ();

			//タッチし実際には落としていないJewelも追加
			for (int i = 0; i < userData_.danceClientList.Count; i++) {
				// Touched normal clients that never dropped are rewarded without an effect and
				// recorded with TapDanceClient. Every touched slot is then cleared.
				UserData.DanceClient danceClient = userData_.danceClientList [i];
				if( danceClient.client_id <= 0 ){
					continue;
				}
				if ( danceClient.is_touch ) {
					//ドロップさせているものはessentialData側で処理している
					if( !danceClient.is_drop ) {
						TouchReward(default(Vector3), false, false);
						userData_.TapDanceClient (i);
					}
					danceClient.Clear ();
				}
			}

			// The final report carries everything gathered since the last one, including the taps
			// recorded just above.
			yield return DanceResult();
		}

        /// <summary>
        /// ダンスのハンドルを生成する
        /// </summary>
		private void InitDancePlay() {

			// Clears leftover drop effects and queues a cut-in for the center card's character, so
			// one plays as play begins. Any pending button request is cleared.
			ReleaseDanceEffect ();
			cutinReserve_.Clear();
			cutinReserve_.Add( masterData_.mCard.Get(userData_.NowDeck().center).chara_id );

			danceExec_ = DanceExec.NONE;

		}

		/// <summary>
		/// クライアントを叩いた時の処理
		/// </summary>
		private void TouchReward( Vector3 pos, bool isEvent, bool effectOn = true ) {

			// A jewel type is drawn for the selected dance. With effectOn set, the effect and
			// sound below play as well.
			int jewelType = userData_.GetRandomJewelType(selectDanceID_);

			//イベントなら値が決まっている
			if (effectOn) {

                //イベントコインエフェクトを再生する
                GameObject obj = Util.InstantiateGameObject(eventPointBaseObj_);
                // Drop particles show the event texture and collide with a plane at the particle
                // layer. The object is parented to that layer at the tapped world position.
                Renderer r = obj.transform.Find("drops").GetComponent<Renderer>();
                r.material.mainTexture = eventPointTexture_[event_id_];

                obj.name = "EventPoint";
                obj.transform.SetParent(particleLayer_);
                obj.transform.position = pos;
                obj.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
				Util.SetLayer( obj, ConstData.WorldEffectLayerName );
                ParticleSystem particle = obj.transform.Find("drops").GetComponent<ParticleSystem>();
                particle.collision.SetPlane(0, particleLayer_);

				// DropEffect.Update destroys it about 2 seconds later.
				dropEffect_.Add ( new DropEffect (obj, 2f) );

				// Refreshes the point number, which EventTap has already raised for event taps.
				UpdateUI();
				sound_.PlaySe(Sound.SeName.DANCE_POINT);
			}
		}
		/// <summary>
		/// カットイン看板表示
		/// </summary>
		private void UpdateCutin () {
			// A Cutin or Cutin2 state whose normalizedTime has reached 1 is sent back to Default.
			// When the animator is next seen in Default, the play flag clears and the head of the
			// queue is removed.
			if (isCutinPlay_) {
				AnimatorStateInfo asi = cutinAnim_.GetCurrentAnimatorStateInfo(0);
				if (asi.IsName("Cutin") || asi.IsName("Cutin2")) {
					if (1.0f <= asi.normalizedTime) {
						cutinAnim_.Play("Default");
					}
				} else if (asi.IsName("Default")) {
					isCutinPlay_ = false;
					if (0 < cutinReserve_.Count) {
						cutinReserve_.RemoveAt(0);
					}
				}
			}

			// Starts the next queued cut-in. It looks for the deck card for that character,
			// falling back to the center card when none matches; if several cards share the
			// character, the last one wins.
			if (!isCutinPlay_ && 0 < cutinReserve_.Count) {
				int chara_id = cutinReserve_[0];
				UserData.CardDeck nowDeck = userData_.NowDeck();
				List<int> deckList = nowDeck.MainCards(false);
				int card_id = nowDeck.center;
				foreach (int card in deckList) {
					if (card <= 0) {
						continue;
					}
					if (chara_id == masterData_.mCard.Get(card).chara_id) {
						card_id = card;
					}
				}
				// The after texture wins when present. The card must be in one of the two
				// dictionaries, or the indexer throws.
				cutinImage_.texture = cardCutinAfterTexDict_.ContainsKey(card_id) ? cardCutinAfterTexDict_[card_id] : cardCutinTexDict_[card_id];
				// Chooses one of the two cut-in animation states at random.
				if (0 < Util.RandInt(0, 1)) {
					cutinAnim_.Play("Cutin2");
				} else {
					cutinAnim_.Play("Cutin");
				}
				isCutinPlay_ = true;

				// The cut-in voice plays only if that character has CUTIN voices loaded.
				PlayDanceVoice(chara_id, MDanceVoice.Type.CUTIN);
			}
		}

		/// <summary>
		/// ダンス処理中のエフェクトを解放
		/// </summary>
		private void ReleaseDanceEffect()
		{
			// Destroys every drop effect at once, whatever time it has left.
			foreach (var obj in dropEffect_)
			{
				obj.Release();
			}
			dropEffect_.Clear();
		}

        /// <summary>
        /// Counts the tap for the next report and adds the client's master event_point to the
        /// event's points right away.
        /// </summary>
        private void EventTap(int event_id, int client_id) {
            tapCount_.EventTap(event_id, client_id);

            MDanceClient.One mdanceClient = masterData_.mDanceClient.Get(client_id);
			userData_.AddEventDancePoint (event_id, mdanceClient.event_point);
        }

        // クライアントタップポイント初期化
        private void InitReward()
        {
            // Clears the per-report jewel counts and sets affection to 0 for every target
            // character. It runs when the UI is built and after each report.
            dropJewels_.Reset();

            List<MChara.One> charaList = masterData_.mChara.GetTargetList();

			foreach (MChara.One arg in charaList)
            {
				affections_[arg.chara_id] = 0;
            }
        }

        // クライアントタップ時の処理 宝石
        private void RewardJewel(int type, int size, int jewelNum)
        {
            // One call adds the same amount to the per-report count, the session count and the
            // user's held jewels.
            dropJewels_.AddNum(type, size, jewelNum);
            dropJewelsAll_.AddNum(type, size, jewelNum);
            userData_.haveJewel.AddJewel(type, size, jewelNum);
        }

        // クライアントタップ時の処理 キャラクター好感度
        private void RewardAffection(int chara_id, int affection)
        {
            // Ids that are not target characters are ignored, so they get neither a counter nor
            // experience.
            if (!affections_.ContainsKey(chara_id)) { return; }

            affections_[chara_id] += affection;
            userData_.AddCharaExp(chara_id, affection);
        }

		/// <summary>
		/// UIOを操作してパラメータを表示させる(イベントポイントなど)
		/// </summary>
		private void UpdateUI()
        {
            // Shows the event's stored point total. eventDance must have an entry for event_id_.
            uio_dance_ui_.SetNumber("num_point", userData_.eventDance[event_id_].event_point);
        }

		// エフェクト解放
		private void ReleaseEffect()
		{
            // Releases the drop texture for every event id loaded in InitDance.
            foreach (var effectImg in eventPointTexture_)
            {
                materialData_.ReleaseEventDrop(effectImg.Key);
            }
        }

        private void CreateFinishKitchen() {
            // Loads an icon texture for every kitchen in the master data, not only kitchens the
            // user has.
            foreach (var pair in masterData_.mKitchen.dict) {
                int kitchen_id = pair.Value.kitchen_id;
                kitchenIconTextures_[kitchen_id] = materialData_.GetKitchenIcon(kitchen_id);
            }

            // スクロール初期化
            Transform layer = uiCanvasRect_.Find("RectMask/KitchenIcon");
            // The scroll area is 900 by 80, placed at (140, 2), with clamped movement.
            kitchenScrollObj_ = new SavingScrollObject(layer, 900f, 80f, false);
            kitchenScrollObj_.Position(140f, 2f).Padding(0, 15).Spacing(6f)
                .MovementType(ScrollRect.MovementType.Clamped);

            GameObject prefab = Resources.Load<GameObject>("Prefab/Dance/KitchenIcon/KitchenIcon");
            // 束を作る
            for (int i = 0; i < 12; ++i) {
                // Twelve pooled icons are created once. The scroll object calls UpdateKitchnIcon
                // to fill a pooled object for a given data position.
                GameObject obj = Util.InstantiateGameObject(prefab);
                RectTransform rectTransform = obj.GetComponent<RectTransform>();
                kitchenScrollObj_.AddObject(obj, rectTransform.sizeDelta, UpdateKitchnIcon);
                kitchenIconObjs_.Add(obj);
            }
            // The data count is usually 0 at this point. UpdateKitchenFinish commits again when
            // the number of kitchens changes.
            kitchenScrollObj_.ObjectCommit(kitchenFinishDict_.Count);
        }

        /// <summary>
        /// index selects the pooled object and count selects the data position. ElementAt walks the
        /// dictionary in its enumeration order on each call.
        /// </summary>
        private void UpdateKitchnIcon(int index, int count) {
            GameObject obj = kitchenIconObjs_[index];

            KeyValuePair<int, KitchenItemPair> kitchenItem = kitchenFinishDict_.ElementAt(count);
            int kitchenID = kitchenItem.Key;
            int finish = kitchenItem.Value.finish;
            int all = kitchenItem.Value.all;


            RawImage iconImage = obj.transform.Find("Image").GetComponent<RawImage>();
            GameObject badgeObj = obj.transform.Find("Badge").gameObject;
            GameObject checkObj = obj.transform.Find("Check").gameObject;
            iconImage.texture = kitchenIconTextures_[kitchenID];

            // 表示切り替え
            if (all <= finish) {
                // All done shows the check, some done shows the badge with the finished count, and
                // none done shows neither. Example: 2 of 3 finished shows a badge reading 2.
                badgeObj.SetActive(false);
                checkObj.SetActive(true);
            }
            else if (0 < finish) {
                UnityEngine.UI.Text numberText = obj.transform.Find("Badge/Number").GetComponent<UnityEngine.UI.Text>();
                numberText.text = finish.ToString();
                badgeObj.SetActive(true);
                checkObj.SetActive(false);
            } else {
                badgeObj.SetActive(false);
                checkObj.SetActive(false);
            }
        }

        /// <summary>
        /// Rebuilds per-kitchen counts from user data every frame, counting only cook items with a
        /// positive item id. The scroll list is committed again only when the number of kitchens
        /// changes, not when counts change.
        /// </summary>
        private void UpdateKitchenFinish() {
            int count = kitchenFinishDict_.Count;
            foreach (var pair in userData_.kitchenItem) {
                KitchenItem kitchenItem = pair.Value;
                int finish = 0;
                int all = 0;
                foreach (CookItem cookItem in kitchenItem.cookItem) {
                    if (0 < cookItem.item_id) {
                        ++all;
                        if (cookItem.finished) {
                            ++finish;
                        }
                    }
                }
                if (0 < all) {
                    kitchenFinishDict_[kitchenItem.kitchen_id] = new KitchenItemPair( finish, all);
                }
            }
            if (count != kitchenFinishDict_.Count) {
                kitchenScrollObj_.ObjectCommit(kitchenFinishDict_.Count);
            }
        }

        private void ReleaseKitchenIcon() {
            // Releases icon textures by kitchen id, releases the scroll object by ref, and empties
            // the pooled icon list and the count table.
            foreach (var pair in kitchenIconTextures_) {
                materialData_.ReleaseKitchenIcon(pair.Key);
            }
            kitchenIconTextures_.Clear();
            SavingScrollObject.Release(ref kitchenScrollObj_);
            kitchenIconObjs_.Clear();
            kitchenFinishDict_.Clear();
        }

        // フィーバー開始前ステップ
        private IEnumerator FeverStep() {
            // Shows the confirm dialog and waits for a choice. A failed fever request leaves the
            // loop running, so the player can choose again.
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            InitFeverStep();

            while (true) {
                if (feverExec_ != FeverExec.NONE) {
                    if (feverExec_ == FeverExec.BACK) {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (feverExec_ == FeverExec.DIA_FEVER) {
                        // The Dia path needs coin of at least fever_cost. With too little coin, a
                        // message dialog is shown and the confirm dialog stays open.
                        MEvent.One mEvent = masterData_.mEvent.Get(event_id_);
                        int diaCost = mEvent.fever_cost;
                        if (diaCost <= userData_.coin) {
                            sound_.PlaySe(Sound.SeID.OK);
                            // Pending rewards and taps are reported before fever is requested. The
                            // cost is subtracted only after the request has set isFever_.
                            yield return DanceResult();
                            yield return DanceFever(false);
                            if (isFever_) {
                                userData_.SubCoin(mEvent.fever_cost);
                                yield return FeverStart();
                                break;
                            }
                        } else {
                            yield return DialogStep(ConstText.NotEnoughDia());
                        }
                    }
                    else if (feverExec_ == FeverExec.TICKET_FEVER) {
                        sound_.PlaySe(Sound.SeID.OK);
                        yield return DanceResult();
                        // The ticket path does the same, but spends one fever_item_id instead of
                        // coin.
                        yield return DanceFever(true);
                        if (isFever_) {
                            MEvent.One mEvent = masterData_.mEvent.Get(event_id_);
                            userData_.UseItem(mEvent.fever_item_id, 1);
                            yield return FeverStart();
                            break;
                        }
                    }
                    feverExec_ = FeverExec.NONE;
                }
                yield return null;
            }

            // Hides the dialog on BACK. On success FeverStart has already hidden it.
            uioFeverConfirmLayer_.gameObject.SetActive(false);
        }

        // フィーバー開始前初期化
        private void InitFeverStep() {
            // Each button has its listeners removed before a new one is added, so opening the
            // dialog again does not stack handlers.
            uioFeverConfirmLayer_.gameObject.SetActive(true);

            // 戻るボタン作成
            UnityEngine.UI.Button backButton = uioFeverConfirmLayer_.Find("BackButton")
                .GetComponent<UnityEngine.UI.Button>();
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(() => { feverExec_ = FeverExec.BACK; });

            Transform window = uioFeverConfirmLayer_.Find("Window");
            MEvent.One mEvent = masterData_.mEvent.Get( event_id_ );
            int diaCost = mEvent.fever_cost;
            int ticketID = mEvent.fever_item_id;

            // FEVERダイアログボタン作成
            UnityEngine.UI.Button diaFeverButton = window.Find("DiaFeverButton")
                .GetComponent<UnityEngine.UI.Button>();
            diaFeverButton.onClick.RemoveAllListeners();
			diaFeverButton.onClick.AddListener(() => { feverExec_ = FeverExec.DIA_FEVER; });

			UnityEngine.UI.Text diaFeverText = diaFeverButton.transform.Find("DiaText")
                .GetComponent<UnityEngine.UI.Text>();
			// Labels show the cost and the current coin, each prefixed with the master
			// dia_unit_text.
			diaFeverText.text = "" + masterData_.mUtility.dia_unit_text + diaCost + "で";

			UnityEngine.UI.Text diaNumText = diaFeverButton.transform.Find("LastText")
				.GetComponent<UnityEngine.UI.Text>();
			diaNumText.text = "(残り" + masterData_.mUtility.dia_unit_text + userData_.coin + ")";

			// チケットFEVERボタン作成
			UnityEngine.UI.Button ticketFeverButton = window.Find("TicketFeverButton")
                .GetComponent<UnityEngine.UI.Button>();
            ticketFeverButton.onClick.RemoveAllListeners();
            // The ticket button gets a handler only when the event has a positive ticket item id;
            // otherwise clicks do nothing.
            if (0 < ticketID) {
				ticketFeverButton.onClick.AddListener(() => { feverExec_ = FeverExec.TICKET_FEVER; });
			}

			UnityEngine.UI.Text ticketNumText = ticketFeverButton.transform.Find("LastText")
				.GetComponent<UnityEngine.UI.Text>();
			// Shows how many of the ticket item the user holds.
			ticketNumText.text = "(残りチケット" + userData_.HaveItemNum( ticketID ) + ")";

            feverExec_ = FeverExec.NONE;
        }

        // フィーバー開始ステップ
        private IEnumerator FeverStart() {
            // Starts fever visuals in stages. The mask, start banner and start particles appear
            // first; the fever overlay follows 1.5 s later.
            isFever_ = true;

            uioFeverConfirmLayer_.gameObject.SetActive(false);
            feverMaskObj_.SetActive(true);
            feverStartEffectObj_.SetActive(true);
            feverStartParticleObj_.SetActive(true);

            // After another 0.6 s, the looping fever particles replace the start effects.
            yield return new WaitForSeconds(1.5f);
            feverEffectObj_.SetActive(true);

            yield return new WaitForSeconds(0.6f);

            feverParticleObj_.SetActive(true);
            feverStartEffectObj_.SetActive(false);
            feverStartParticleObj_.SetActive(false);

            // FeverEnd runs as its own coroutine, so FeverStep and the play loop carry on while
            // fever lasts.
            StartCoroutine(FeverEnd());
        }

        // フィーバー終了待ち
        private IEnumerator FeverEnd() {
            // ダンス回数の消化を待つ
            while( 0 < userData_.eventDance[event_id_].Total () - tapCount_.Count(event_id_) ) {
				// Waits until taps since the last report reach the event's total; for example a
				// total of 12 needs 12 taps.
				yield return null;
            }

            // フィーバークライアント表示待ち
            while(true) {
                // Then waits until every event client slot is null, which happens once
                // UpdateClient has freed each finished client.
                bool loop = false;
                foreach (var client in eventClientCtrl_) {
                    if (client != null) {
                        loop = true;
                        break;
                    }
                }
                if (!loop) {
                    break;
                }
                yield return null;
            }

			// Sends a final fever report, then clears the fever flag and hides all five fever
			// visuals.
			yield return DanceResult();

            isFever_ = false;

            feverMaskObj_.SetActive(false);
            feverEffectObj_.SetActive(false);
            feverParticleObj_.SetActive(false);
            feverStartEffectObj_.SetActive(false);
            feverStartParticleObj_.SetActive(false);
        }

		private IEnumerator DanceResult()
        {
            // Waits while another request holds connect_, then holds it until this request ends,
            // including after errors.
            while (connect_) {
                yield return null;
            }
            connect_ = true;
            //通信をする
            JSON2Object jewel = new JSON2Object();
            // Writes the jewel counts for types 1 to 3 and sizes 1 to 3 under nine keys. The
            // counter resets right after, so later drops go into the next report.
            jewel.putInt("da_s", dropJewels_.GetNum(1, 1));
            jewel.putInt("da_m", dropJewels_.GetNum(1, 2));
            jewel.putInt("da_l", dropJewels_.GetNum(1, 3));
            jewel.putInt("vo_s", dropJewels_.GetNum(2, 1));
            jewel.putInt("vo_m", dropJewels_.GetNum(2, 2));
            jewel.putInt("vo_l", dropJewels_.GetNum(2, 3));
            jewel.putInt("rh_s", dropJewels_.GetNum(3, 1));
            jewel.putInt("rh_m", dropJewels_.GetNum(3, 2));
            jewel.putInt("rh_l", dropJewels_.GetNum(3, 3));
            dropJewels_.Reset();

			// One entry per character with the affection gathered. InitReward then zeroes every
			// entry.
			JSON2Array chara = new JSON2Array();
			foreach (var pair in affections_)
			{
				JSON2Object json = new JSON2Object();
				json.putInt("chara_id", pair.Key);
				json.putInt("affection", pair.Value);
				chara.putJSON2Object(json);
			}
			InitReward();

            // clientCnt is the number of normal client slots that have a positive id and have not
            // been touched.
            int clientCnt = 0;
            foreach (var client in userData_.danceClientList) {
                if (0 < client.client_id && !client.is_touch) {
                    ++clientCnt;
                }
            }

			JSON2Array support = new JSON2Array ();
			// One entry per character with its count, taken from danceClientCharaCount as it is.
			foreach (var pair in userData_.danceClientCharaCount) {
				UserData.ClientCharaCount one = pair.Value;
				JSON2Object json = new JSON2Object ();
				json.putInt ("chara_id", one.chara_id);
				json.putInt ("count", one.count);
				support.putJSON2Object (json);
			}
            //タップ数
            JSON2Object tapObjects = new JSON2Object();
            // The "tap" field is always 0. Per-event taps go under "event", and each client count
            // is applied to user data as it is written.
            tapObjects.putInt("tap", 0);
            JSON2Array tapArray = new JSON2Array();
            foreach (var eventTap in tapCount_.eventTap) {
                JSON2Object eventTapObject = new JSON2Object();
                eventTapObject.putInt("event_id", eventTap.Key);
                JSON2Array clientTapArray = new JSON2Array();
                foreach (var clientTap in eventTap.Value) {
                    JSON2Object clientTapObject = new JSON2Object();
                    clientTapObject.putInt("client_id", clientTap.Key);
                    clientTapObject.putInt("count", clientTap.Value);
                    clientTapArray.putJSON2Object(clientTapObject);
                    userData_.TapDanceEventClient(eventTap.Key, clientTap.Key, clientTap.Value);
                }
                eventTapObject.putJSON2Array("client_tap", clientTapArray);
                tapArray.putJSON2Object(eventTapObject);
            }
            tapObjects.putJSON2Array("event", tapArray);
            // Taps are cleared after packing, and the current event is added back so Count still
            // sees it.
            tapCount_.Clear();
            tapCount_.AddEvent(event_id_);

            SvrConnect connect = SvrConnect.DanceResult( jewel, chara, clientCnt, support, tapObjects );
            // Connect is awaited with argument 1; the result is then read from connect.result.
            yield return connect.Connect( 1 );

            SvrConnect.Result result = connect.result;
			// Success with result 0 syncs the event's client counts and last date from
			// event_status. A non-zero result or a failed connection yields
			// ServerFlag.ConnectError instead.
			if( SvrConnect.Result.SUCCESSED == result ) {
				JSON2Object responce = connect.GetResponceJson ();
				int ret = responce.getInt ("result");
                if (0 == ret) {
                    Util.Tr("DANCE RESULT SUCCESSED");
                    JSON2Object event_status = responce.getJSON2Object("event_status");
                    if (event_status != null) {
                        int event_id = event_status.getInt("event_id");
                        if (0 < event_id) {
                            // Creates the user's event entry if it is missing, so the updates
                            // below have a target.
                            if (!userData_.eventDance.ContainsKey(event_id)) {
                                userData_.eventDance[event_id] = new UserData.EventDance(event_id);
                            }
                            JSON2Array client = event_status.getJSON2Array("client");
                            for (int i = 0; i < client.size(); i++) {
                                JSON2Object one = client.getJSON2Object(i);
                                int client_id = one.getInt("client_id");
                                int count = one.getInt("count");
                                // Each client's count from the response is matched into user data.
                                userData_.MatchDanceEventClient(event_id, client_id, count);
                            }
                            Date last_date = new Date(event_status.getString("last_date"));
                            userData_.eventDance[event_id].UpdateDate(last_date);
                        }
                    }
                }
                else {
					Util.Tr( "DANCE RESULT ERROR" );
					yield return ServerFlag.ConnectError( ret );
				}
			} else {
				Util.Tr( "DANCE RESULT FAILED" );
                yield return ServerFlag.ConnectError(0);
            }
            connect_ = false;
        }

        /// <summary>
        /// Requests fever, optionally paying with a ticket. It waits for and holds connect_ in the
        /// same way as DanceResult.
        /// </summary>
        private IEnumerator DanceFever(bool use_ticket)
        {
            while (connect_) {
                yield return null;
            }
            connect_ = true;
            //通信をする
            SvrConnect connect = SvrConnect.DanceFever( use_ticket );
            yield return connect.Connect( 1 );

            SvrConnect.Result result = connect.result;
            if( SvrConnect.Result.SUCCESSED == result ) {
                JSON2Object responce = connect.GetResponceJson ();
                int ret = responce.getInt ("result");
                // isFever_ is set only when the result is 0. FeverStep reads it to decide whether
                // to charge and start fever.
                if( 0 == ret ) {
					Util.Tr( "DANCE FEVER SUCCESSED" );
                    isFever_ = true;

                    JSON2Object event_status = responce.getJSON2Object("event_status");
                    if (event_status != null) {
                        int event_id = event_status.getInt("event_id");
                        JSON2Array client = event_status.getJSON2Array("client");
                        for (int i = 0; i < client.size(); i++) {
                            JSON2Object one = client.getJSON2Object(i);
                            int client_id = one.getInt("client_id");
                            int count = one.getInt("count");
                            userData_.MatchDanceEventClient(event_id, client_id, count);
                        }
                        Date last_date = new Date(event_status.getString("last_date"));
                        userData_.eventDance[event_id].UpdateDate(last_date);
                    }
                }
                else {
					Util.Tr( "DANCE FEVER ERROR" );
					yield return ServerFlag.ConnectError( ret );
				}
			} else {
				Util.Tr( "DANCE FEVER FAILED" );
                yield return ServerFlag.ConnectError(0);
            }
            connect_ = false;
        }

		/// <summary>
		/// Unpacks the dialog text into its title and lines and runs the general overload.
		/// </summary>
		private IEnumerator DialogStep( ConstText.DialogText dialogText ) {
			yield return DialogStep (dialogText.title, dialogText.texts);
		}

		/// <summary>
		/// Creates a SimpleDialog sub-scene and tracks it in subScenes_ while it runs, then
		/// releases it and removes it from the list.
		/// </summary>
		private IEnumerator DialogStep( string title, List<string> texts ) {
			GameObject obj = SubScene.Create (SubScene.Name.SimpleDialog);
			SimpleDialog script = obj.GetComponent<SimpleDialog> ();
			subScenes_.Add (script);

			script.SetText (title, texts);

			yield return script.Drive ();

			SubScene.ReleaseSubScene (script);
			subScenes_.Remove (script);
		}

		private IEnumerator TradeDialogStep()
		{
			// Same create, track, drive and release pattern, using TradeDialog with UpdateMoney as
			// its refresh callback.
			GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
			TradeDialog script = obj.GetComponent<TradeDialog> ();
			subScenes_.Add(script);

			script.SetUpdateFunc( () => { UpdateMoney (); } );

			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		/// <summary>
		/// ダイア購入ダイアログ
		/// </summary>
		private IEnumerator PaymentDialogStep()
		{
			// Same pattern with PaymentDialog, which refreshes the money label through
			// UpdateMoney.
			GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
			PaymentDialog script = obj.GetComponent<PaymentDialog> ();
			subScenes_.Add(script);

			script.SetUpdateFunc(() => { UpdateMoney(); });

			yield return script.Drive();

			SubScene.ReleaseSubScene(script);
			subScenes_.Remove(script);
		}

		/// <summary>
		/// Pairs a dancer's model with the GameObject it sits under, so both are freed together.
		/// </summary>
		private class CharaModelObj {
			public CharaModelObj( CharaModel model, GameObject obj ) {
				m_model = model;
				m_obj = obj;
			}
			public CharaModel m_model { get; private set; }
			public GameObject m_obj { get; private set; }

			public void Release() {
				m_model.Release ();
				Util.DestroyGameObject (m_obj);
			}
		}

		/// <summary>
		/// Wraps an event client controller stored in a slot of eventClientCtrl_. isTouch starts
		/// false.
		/// </summary>
		private class EventClient {
			public EventClient( DanceEventClientControl _ctrl ) {
				ctrl = _ctrl;
				isTouch = false;
			}
			public DanceEventClientControl ctrl { get; private set; }
			public bool isTouch { get; private set; }
			private void Touch() {
				isTouch = true;
			}
		}

		/// ---------- ドロップエフェクト ----------
		/// <summary>
		/// ドロップエフェクト
		/// </summary>
		private class DropEffect
		{
			/// <summary>
			/// Lifetime is stored as an absolute Time.time deadline; for example, created at 10.0
			/// with time 2 gives 12.0.
			/// </summary>
			public DropEffect(GameObject obj, float time)
			{
				m_obj = obj;
				m_time = Time.time + time;
				m_isView = true;
			}

			private GameObject m_obj;
			private float m_time;
			public bool m_isView { get; private set; }

			public void Release()
			{
				m_isView = false;
				Util.DestroyGameObject(m_obj);
			}

			/// <summary>
			/// Destroys the object once the deadline has passed. The false m_isView that follows
			/// lets the owner remove the effect. Release can also be called early and clears the
			/// flag too.
			/// </summary>
			public void Update()
			{
				if (m_isView && m_time <= Time.time)
				{
					Release();
				}
			}
		}

		/// ---------- 獲得宝石 ----------
		private class JewelNum {

			/// <summary>
			/// Counts for types 1 to 3 and sizes 1 to 3, all zero after Reset. Any other type or
			/// size throws from the dictionary indexer.
			/// </summary>
			public JewelNum() {
				Reset ();
			}

			private Dictionary<int, Dictionary<int, int>> jewels = new Dictionary<int, Dictionary<int, int>>();

			public void Reset() {
				// Reset replaces each inner dictionary instead of zeroing it in place.
				for (int type = 1; type <= 3; ++type) {
					jewels[type] = new Dictionary<int, int>();
					for (int size = 1; size <= 3; ++size) {
						jewels[type][size] = 0;
					}
				}
			}

			/// <summary>
			/// 宝石追加
			/// </summary>
			public void AddNum( int jewelType, int jewelSize, int num )
			{
				jewels[jewelType][jewelSize] += num;
			}

			public int GetNum( int jewelType, int jewelSize )
			{
				return jewels[jewelType][jewelSize];
			}
		}

        /// ---------- タップ数 ----------
        private class TapCount {
            /// <summary>
            /// Tap counts per event id, then per client id. Clear replaces the whole map.
            /// </summary>
            public Dictionary<int, Dictionary<int, int>> eventTap { get; private set; }

            public TapCount() {
                Clear();
            }

            /// <summary>
            /// The first tap for a pair stores 1, and later taps add 1.
            /// </summary>
            public void EventTap(int event_id, int client_id) {
                if (eventTap.ContainsKey(event_id)) {
                    if (eventTap[event_id].ContainsKey(client_id)) {
                        eventTap[event_id][client_id] += 1;
                    }
                    else {
                        eventTap[event_id][client_id] = 1;
                    }
                } else {
                    eventTap[event_id] = new Dictionary<int, int>();
                    eventTap[event_id][client_id] = 1;
                }
            }

            public void Clear() {
                eventTap = new Dictionary<int, Dictionary<int, int>>();
            }

            /// <summary>
            /// Adds an empty entry only if the event is absent, so existing counts are kept.
            /// </summary>
            public void AddEvent(int event_id) {
                if (eventTap.ContainsKey(event_id)) {
                    return;
                }
                eventTap[event_id] = new Dictionary<int, int>();
            }

            /// <summary>
            /// Returns 0 for an unknown event or client instead of throwing.
            /// </summary>
            public int EventClientCount(int event_id, int client_id) {
                if (!eventTap.ContainsKey(event_id)) {
                    return 0;
                }
                if (!eventTap[event_id].ContainsKey(client_id)) {
                    return 0;
                }
                return eventTap[event_id][client_id];
            }

            /// <summary>
            /// Sums all client counts for the event; for example, client 3 with 2 taps and client 5
            /// with 1 tap gives 3. An unknown event gives 0.
            /// </summary>
            public int Count(int event_id) {
                if (!eventTap.ContainsKey(event_id)) {
                    return 0;
                }
                int result = 0;
                foreach(var pair in eventTap[event_id]) {
                    result += pair.Value;
                }
                return result;
            }
        }

        /// <summary>
        /// Finished and total cook item counts for one kitchen, fixed when created.
        /// </summary>
        private class KitchenItemPair {
            public KitchenItemPair (int _finish, int _all ) {
                finish = _finish;
                all = _all;
            }
            public int finish { get; private set; }
            public int all { get; private set; }
        }
    }

}
