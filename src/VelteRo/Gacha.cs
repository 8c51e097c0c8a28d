/*
 * Runs the gacha screen: Awake sets up cameras and canvases, LoadUIO builds layouts from a zip
 * archive, and Drive runs a coroutine loop until the user backs out. Buttons and swipes only set
 * an exec enum field. The step coroutines read that field each frame, act on it and reset it, so
 * input is handled one frame after it happens. The select carousel shows the previous, current and
 * next open gacha, rotates pickup cards every five seconds and spawns a dancing avatar for the
 * shown card. Playing confirms the coin cost, calls the server in two phases (ready, then lot with
 * a transaction id), applies the drops to local user data, plays a per-card animation and opens a
 * result dialog that can draw again. Textures, layouts, sub-scenes and the avatar are cached in
 * id-keyed collections and freed by the release methods that Release calls.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using jp_co_norterix_data;

namespace VelteRo
{
    /// <summary>
    /// Sub-scene for the gacha screen. Drive blocks until the user presses back, and Release must
    /// run afterwards to free every texture, layout, sub-scene and avatar the screen loaded.
    /// </summary>
    public class Gacha : SubScene
    {
        private MasterData masterData_ = null;
        private MaterialData materialData_ = null;
        private UserData userData_ = null;
        private Sound sound_ = null;
        /// <summary>
        /// Sub-scenes that are open right now, such as dialogs and the deck menu. Each step adds
        /// its sub-scene before driving it and removes it afterwards, so ReleaseSubScenes can still
        /// free one left open if the screen is torn down during that step.
        /// </summary>
        private List<SubScene> subScenes_ = new List<SubScene>();

        /// <summary>
        /// Three carousel panels loaded from the same layout. Index 0 shows the previous gacha, 1
        /// the selected one and 2 the next one, as computed in UpdateGachaImage; only index 1 gets
        /// the lineup and play buttons.
        /// </summary>
        private List<UIOHelper> uio_gacha_top_2_ = new List<UIOHelper>();
        /// <summary>
        /// Pickup-card panels that pair with uio_gacha_top_2_ by index. UpdateGachaScrollPosition
        /// moves each one onto its partner's card window spot.
        /// </summary>
        private List<UIOHelper> uio_gacha_top_3_ = new List<UIOHelper>();
        private CanvasScaler uiCanvasScaler_ = null;
        private RectTransform uioTopLayer_ = null;
        private CanvasScaler cardCanvasScaler_ = null;
        private RectTransform uioCardLayer_ = null;
        private GameObject cardEffectObj_ = null;
        private CanvasScaler zoomCanvasScaler_ = null;
        private RectTransform uioZoomLayer_ = null;
        private RectTransform zoomCardLayer_ = null;
        private CanvasScaler dialogCanvasScaler_ = null;
        private RectTransform uioCardListLayer_ = null;
        private RectTransform uioHistoryListLayer_ = null;
        private RectTransform uioResultLayer_ = null;
        private CanvasScaler confirmCanvasScaler_ = null;
        private RectTransform uioConfirmRect_ = null;
        /// <summary>
        /// Root of the draw animation. Its Animator plays the rarity clips, and it stays inactive
        /// except while EffectStep runs.
        /// </summary>
        private GameObject gacha_ = null;
        private Animator gachaAnim_ = null;
        private GameObject gachaUIObj_ = null;
        /// <summary>
        /// Camera that renders the 3D result effects. It is switched on in InitResult and off in
        /// FinishResult.
        /// </summary>
        private Camera resultCamara_ = null;
        private GameObject result3D_ = null;

        private SpriteRenderer cardImage_ = null;
        private Text cardNameText_ = null;

        private GameObject uioPrefab_ = null;
        private Sprite defaultSprite_ = null;
        private List<Texture2D> bgTexture_ = new List<Texture2D>();
        private UIOZipArchive uio_gacha_archive_ = null;
        private UIOHelper uio_gacha_top_1_ = null;
        private UIOHelper uio_gacha_top_4_ = null;
        private UIOHelper uio_gacha_providespercentage_1_ = null;
        private UIOHelper uio_gatcha_history_1_ = null;
        private UIOHelper uio_gatcha_history_2_ = null;
        private UIOHelper uio_gacha_result_ = null;
        private UIOHelper uio_gacha_reset_dialog_ = null;
        private UIOHelper uio_gacha_confirm_1_ = null;
        private UIOHelper uio_gacha_confirm_2_ = null;
        /// <summary>
        /// Clipping mask for the carousel, created from the move_gacha spot. It also carries the
        /// EventTrigger that turns swipes into MOVE_LEFT and MOVE_RIGHT.
        /// </summary>
        private GameObject gachaListMaskObj_ = null;
        /// <summary>
        /// Second mask on the card canvas, cut from the same spot so pickup panels clip to the same
        /// window. Its raycasts are off so touches fall through to the carousel mask.
        /// </summary>
        private GameObject gachaCardMaskObj_ = null;
        private Camera avatarCamera_ = null;
        private Transform avatarLayer_ = null;
        private Camera bgCamera_ = null;
        private Camera bgEffectCamera_ = null;
        private RectTransform bgRect_ = null;
        private Transform bgEffectTf_ = null;

        /// <summary>
        /// Ids of the gachas that are open, in the order of their first goods id. selectGachaIdx_
        /// indexes this list, and gachaPickupList_ runs parallel to it.
        /// </summary>
        private List<int> gachaIDList_ = new List<int>();
        /// <summary>
        /// Maps a gacha id to its goods ids in ascending goods id order. Element 0 is used for
        /// single play, prices and lineup; element 1, when present, is used for PLAY_MANY.
        /// </summary>
        private Dictionary<int, List<int>> gachaGoodsIDDict_ = new Dictionary<int, List<int>>();
        /// <summary>
        /// Requests from the select screen's callbacks. GachaSelectStep handles at most one per
        /// frame, so if two callbacks fire in one frame only the last one set is acted on.
        /// </summary>
        enum GachaSelectExec
        {
            NONE,
            BACK,
            ADD_MONEY,
            ADD_DIA,
            HISTORY,
            DETAIL,
            LINEUP,
            ENLARGE,
            PLAY,
            PLAY_MANY,
            MOVE_LEFT,
            MOVE_RIGHT,
            PICKUP_MOVE_LEFT,
            PICKUP_MOVE_RIGHT,
        };
        private GachaSelectExec gachaSelectExec_ = GachaSelectExec.NONE;
        /// <summary>
        /// Pickup card ids for each entry of gachaIDList_, at the same index. A list may be empty,
        /// and then the panels fall back to the default sprite.
        /// </summary>
        private List<List<int>> gachaPickupList_ = new List<List<int>>();
        private Dictionary<int, GachaTextures> gachaTextures_ = new Dictionary<int, GachaTextures>();
        private Dictionary<int, Texture> gachaTextTextures_ = new Dictionary<int, Texture>();
        private Dictionary<int, Texture> gachaCardTextures_ = new Dictionary<int, Texture>();
        private GameObject pickupAvatarObj_ = null;
        private CharaModel pickupAvatar_ = null;
        /// <summary>
        /// Dance animator controllers keyed by dance id. ReleasePickupAvatar clears the whole
        /// dictionary, so each new avatar loads its controller again.
        /// </summary>
        private Dictionary<int, RuntimeAnimatorController> danceAnims_ = new Dictionary<int, RuntimeAnimatorController>();
        private int selectGachaIdx_ = 0;
        private int selectGachaGoodsID_ = 0;
        /// <summary>
        /// Position in the centre gacha's pickup list. UpdateGachaImage resets it to 0, and
        /// UpdateGachaPickup advances it with wrap-around.
        /// </summary>
        private int pickupIndex_ = 0;
        private readonly float pickupChangeTime = 5f;
        /// <summary>
        /// Counts down by frame time. When it reaches zero the centre pickup advances and the timer
        /// is set back to pickupChangeTime.
        /// </summary>
        private float pickupChangeTimer_ = 0f;
        /// <summary>
        /// Set by the result dialog's "once more" path after the user confirms; it makes PlayStep's
        /// do-while loop draw again.
        /// </summary>
        private bool gachaReplay_ = false;
        /// <summary>
        /// Coroutine that is loading the pickup avatar, kept so ReleasePickupAvatar can stop it. It
        /// is null once the load finishes or is stopped.
        /// </summary>
        private IEnumerator pickupAvatarLoad_ = null;

        /// <summary>
        /// Drop rows listed in the lineup dialog: pickup cards first, then the rest, each group in
        /// master-data order.
        /// </summary>
        private List<MGachaDrop.One> cardListOnes_ = new List<MGachaDrop.One>();
        private List<UIOHelper> cardListUIOs_ = new List<UIOHelper>();
        private Dictionary<int, Texture> cardListTextures_ = new Dictionary<int, Texture>();
        private enum CardListExec
        {
            NONE,
            CLOSE,
        };
        private CardListExec cardListExec_ = CardListExec.NONE;
        /// <summary>
        /// Sum of the rates of the listed drops, clamped to at least 1. It is the divisor for every
        /// displayed percentage.
        /// </summary>
        private int totalGachaRate_ = 0;
        private SavingScrollObject gachaScrollObj_ = null;
        private GameObject cardListScrollBarObj_ = null;
        private Scrollbar cardListScrollBar_ = null;

        /// <summary>
        /// Cut-in sprites for drawn cards keyed by card id. EffectStep reads them, and
        /// ReleaseCardDropTexture releases them.
        /// </summary>
        private Dictionary<int, Sprite> cardCutinTextures_ = new Dictionary<int, Sprite>();
        private Dictionary<int, Texture> cardIconTextures_ = new Dictionary<int, Texture>();
        private Dictionary<int, Texture> cardLargeTextures_ = new Dictionary<int, Texture>();
        private List<UIOHelper> resultUIOs_ = new List<UIOHelper>();
        /// <summary>
        /// Effect objects spawned on the result screen; FinishResult destroys them all.
        /// </summary>
        private List<GameObject> resultEffectObjs_ = new List<GameObject>();
        private ResultExec resultExec_ = ResultExec.NONE;
        private SavingScrollObject resultScrollObj_ = null;
        [SerializeField] GameObject result_sr_effect = null;
        [SerializeField] GameObject result_ssr_effect = null;
        [SerializeField] GameObject result_new_effect = null;
        enum ResultExec
        {
            NONE,
            CLOSE,
            DECK,
            ONCE_MORE,
        };

        private List<UIOHelper> historyListUIOs_ = new List<UIOHelper>();
        private Dictionary<int, Texture> historyListTextures_ = new Dictionary<int, Texture>();
        private enum HistoryListExec
        {
            NONE,
            CLOSE,
            SELECT,
        };
        private HistoryListExec historyListExec_ = HistoryListExec.NONE;
        private int selectViewGachaResult_ = 0;

        private enum GachaResult
        {
            FAILED,
            SUCCESSED,
            RELOAD,
        };
        private GachaResult gachaResult_ = GachaResult.FAILED;

        private List<GachaCard> resultCards_ = new List<GachaCard>();

        /// <summary>
        /// Bundles the seven per-gacha textures loaded through MaterialData. The constructor loads
        /// all seven for one id, and Release releases the same seven by that id, so each instance
        /// needs exactly one Release.
        /// </summary>
        private class GachaTextures
        {
            public int gacha_id { get; private set; }
            public Texture bg { get; private set; }
            public Texture chara1 { get; private set; }
            public Texture chara2 { get; private set; }
            public Texture chara3 { get; private set; }
            public Texture effect { get; private set; }
            public Texture logo { get; private set; }
            public Texture SR { get; private set; }

            public GachaTextures(int _gacha_id)
            {
                MaterialData md = MaterialData.Get();
                gacha_id = _gacha_id;
                bg = md.GetGachaBg(gacha_id);
                chara1 = md.GetGachaChara1(gacha_id);
                chara2 = md.GetGachaChara2(gacha_id);
                chara3 = md.GetGachaChara3(gacha_id);
                effect = md.GetGachaEffect(gacha_id);
                logo = md.GetGachaLogo(gacha_id);
                SR = md.GetGachaSR(gacha_id);
            }
            public void Release()
            {
                MaterialData md = MaterialData.Get();
                md.ReleaseGachaBg(gacha_id);
                md.ReleaseGachaChara1(gacha_id);
                md.ReleaseGachaChara2(gacha_id);
                md.ReleaseGachaChara3(gacha_id);
                md.ReleaseGachaEffect(gacha_id);
                md.ReleaseGachaLogo(gacha_id);
                md.ReleaseGachaSR(gacha_id);
            }
        };
        /// <summary>
        /// Static, so it outlives this component. When the screen is opened again, CreateGachaList
        /// starts the carousel on this gacha if it is still open.
        /// </summary>
        private static int selectGachaID_ = 0;

        private class MGachaDropTable
        {
            public int rate = 0;
            public int probability = 0;
            public List<MGachaDrop.One> list = new List<MGachaDrop.One>();
        };

        /// <summary>
        /// One past draw from the server's history response: the goods used, when it was drawn and
        /// the card ids it dropped.
        /// </summary>
        private class History
        {
            public class Drop
            {
                public int card_id { get; private set; }

                public Drop(JSON2Object json)
                {
                    card_id = json.getInt("card_id");
                }
            };

            public int gacha_goods_id { get; private set; }
            public Date lot_date { get; private set; }
            public List<Drop> drop { get; private set; }

            /// <summary>
            /// Reads gacha_goods_id, lot_date and the "drop" array. Each array element becomes a
            /// Drop holding only its card_id.
            /// </summary>
            public History(JSON2Object json)
            {
                gacha_goods_id = json.getInt("gacha_goods_id");
                lot_date = new Date(json.getString("lot_date"));
                drop = new List<Drop>();
                JSON2Array js = json.getJSON2Array("drop");
                for (int i = 0; i < js.size(); ++i)
                {
                    drop.Add(new Drop(js.getJSON2Object(i)));
                }
            }
        };
        private List<History> history = new List<History>();

        /// <summary>
        /// One card from a draw. The flags come from integer fields where any value above zero
        /// means true.
        /// </summary>
        private class GachaCard
        {
            public int card_id { get; private set; }
            public bool is_new { get; private set; }
            public bool bild { get; private set; }
            public int item_id { get; private set; }

            public GachaCard(JSON2Object json)
            {
                card_id = json.getInt("card_id");
                is_new = 0 < json.getInt("is_new");
                bild = 0 < json.getInt("bild");
                item_id = json.getInt("item_id");
            }

            /// <summary>
            /// Used by the tutorial, which draws locally: the card is always marked new, with no
            /// item and the bild flag off.
            /// </summary>
            public GachaCard(int _card_id)
            {
                card_id = _card_id;
                is_new = true;
                bild = false;
                item_id = 0;
            }
        };

        // 呼び出し用
        private void ReleaseSubScenes()
        {
            SubScene.ReleaseSubScene(subScenes_);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake()
        {
            // When the root has not been booted yet, the boot is triggered and the method returns
            // before any field is set. Nothing else on this object is usable after that pass.
            if (!Root.IsRootBoot())
            {
                Root.RootBoot();
                return;
            }

            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();

            Transform cameraTf = transform.Find("Camera");
            Transform subTf = transform.Find("Gacha");
            // Each camera's prefab depth is raised by the largest depth already in the scene, so
            // these cameras draw above the existing ones while keeping their order relative to
            // each other. All of them share the same viewport rect.
            float startDepth = Util.LargestCameraDepth();
            Rect rect = Util.ScreenViewPort();

            bgCamera_ = cameraTf.Find("BgCamera").GetComponent<Camera>();
            bgCamera_.depth += startDepth;
            bgCamera_.rect = rect;

            bgEffectCamera_ = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
            bgEffectCamera_.depth += startDepth;
            bgEffectCamera_.rect = rect;

            Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
            uiCamera.depth += startDepth;
            uiCamera.rect = rect;

            avatarCamera_ = cameraTf.Find("AvatarCamera").GetComponent<Camera>();
            avatarCamera_.depth += startDepth;
            avatarCamera_.rect = rect;

            Camera cardCamera = cameraTf.Find("CardCamera").GetComponent<Camera>();
            cardCamera.depth += startDepth;
            cardCamera.rect = rect;

            Camera effectCamera = cameraTf.Find("EffectCamera").GetComponent<Camera>();
            effectCamera.depth += startDepth;
            effectCamera.rect = rect;

            Camera subCamera = subTf.Find("SubCamera").GetComponent<Camera>();
            subCamera.depth += startDepth;
            subCamera.rect = rect;

            Camera zoomCamera = cameraTf.Find("ZoomCamera").GetComponent<Camera>();
            zoomCamera.depth += startDepth;
            zoomCamera.rect = rect;

            Camera dialogCamera = cameraTf.Find("DialogCamera").GetComponent<Camera>();
            dialogCamera.depth += startDepth;
            dialogCamera.rect = rect;

            resultCamara_ = cameraTf.Find("ResultCamera").GetComponent<Camera>();
            resultCamara_.depth += startDepth;
            resultCamara_.rect = rect;
            // The result camera starts off; only InitResult turns it on.
            resultCamara_.gameObject.SetActive(false);

            Camera confirmCamera = cameraTf.Find("ConfirmCamera").GetComponent<Camera>();
            confirmCamera.depth += startDepth;
            confirmCamera.rect = rect;

            gacha_ = transform.Find("Gacha").gameObject;
            gachaAnim_ = gacha_.GetComponent<Animator>();
            cardNameText_ = gacha_.transform.Find("Canvas/Name/Text").GetComponent<Text>();
            cardImage_ = gacha_.transform.Find("chara").GetComponent<SpriteRenderer>();
            // The draw animation root stays hidden until EffectStep.
            gacha_.SetActive(false);

            bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
            bgEffectTf_ = transform.Find("BgEffect");

            Transform uiCanvasTf = transform.Find("UICanvas");
            uiCanvasTf.gameObject.SetActive(true);
            uiCanvasScaler_ = uiCanvasTf.GetComponent<CanvasScaler>();
            Transform uiRectTf = uiCanvasTf.Find("RectMask");
            uioTopLayer_ = uiRectTf.Find("UIO_Top").GetComponent<RectTransform>();
            // The draw overlay, which holds the touch and skip buttons, is hidden until
            // EffectStep.
            gachaUIObj_ = uiRectTf.transform.Find("Gacha").gameObject;
            gachaUIObj_.SetActive(false);
            avatarLayer_ = transform.Find("Avatar3D/Scroll");

            Transform cardCanvasTf = transform.Find("CardCanvas");
            cardCanvasScaler_ = cardCanvasTf.GetComponent<CanvasScaler>();
            Transform cardRectTf = cardCanvasTf.Find("RectMask");
            uioCardLayer_ = cardRectTf.Find("UIO_Card").GetComponent<RectTransform>();
            cardEffectObj_ = transform.Find("CardEffect").gameObject;
            // The pickup card effect starts off. CardEffectChange and SetCardLayerActive turn it
            // on.
            cardEffectObj_.SetActive(false);

            Transform zoomCanvasTf = transform.Find("ZoomCanvas");
            zoomCanvasScaler_ = zoomCanvasTf.GetComponent<CanvasScaler>();
            Transform zoomRectTf = zoomCanvasTf.Find("RectMask");
            uioZoomLayer_ = zoomRectTf.Find("UIO_Zoom").GetComponent<RectTransform>();
            zoomCardLayer_ = zoomRectTf.Find("ZoomCard").GetComponent<RectTransform>();

            Transform dialogCanvasTf = transform.Find("DialogCanvas");
            dialogCanvasScaler_ = dialogCanvasTf.GetComponent<CanvasScaler>();
            Transform dialogRectTf = dialogCanvasTf.Find("RectMask");
            uioCardListLayer_ = dialogRectTf.Find("UIO_CardList").GetComponent<RectTransform>();
            uioHistoryListLayer_ = dialogRectTf.Find("UIO_History").GetComponent<RectTransform>();
            uioResultLayer_ = dialogRectTf.Find("UIO_Result").GetComponent<RectTransform>();
            result3D_ = transform.Find("Result3D").gameObject;
            // The 3D result effects root is hidden until InitResult.
            result3D_.SetActive(false);
            
            Transform confirmCanvasTf = transform.Find("ConfirmCanvas");
            confirmCanvasScaler_ = confirmCanvasTf.GetComponent<CanvasScaler>();
            Transform confirmRectTf = confirmCanvasTf.Find("RectMask");
            uioConfirmRect_ = confirmRectTf.Find("UIO_Confirm").GetComponent<RectTransform>();
        }

        /// <summary>
        /// Frees everything in dependency order. Layouts and gacha textures go first, then list,
        /// result and drop textures, the avatar and any sub-scene still open. Finally the shop BGM
        /// is restarted in place of the gacha BGM.
        /// </summary>
        public override void Release()
        {
            ReleaseUIO();
            ReleaseCardList();
            ReleaseResult();
            ReleaseCardDropTexture();
            ReleasePickupAvatar();
            ReleaseSubScenes();
            sound_.PlayBgm(userData_.shopBgm, true);
        }

        /// <summary>
        /// When the layout archive cannot be created, the coroutine ends at once without changing
        /// the BGM. Otherwise it plays the gacha BGM and stays in GachaSelectStep until back is
        /// pressed.
        /// </summary>
        public override IEnumerator Drive()
        {
            if (!LoadUIO())
            {
                yield break;
            }
            sound_.PlayBgm(Sound.BgmName.GACHA, true);
            yield return GachaSelectStep();
        }

        /// <summary>
        /// Creates every layout the screen needs from the gacha archive and attaches each one to
        /// its canvas layer. It returns false only when the archive cannot be created. Each archive
        /// lookup by file name throws KeyNotFoundException when the archive has no entry for that
        /// name.
        /// </summary>
        private bool LoadUIO()
        {
            uio_gacha_archive_ = UIOZipDataHolder.CreateGacha();
            if (uio_gacha_archive_ == null)
            {
                return false;
            }
            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();
            Dictionary<string, byte[]> archive = uio_gacha_archive_.archive;
            Texture[] textures = uio_gacha_archive_.textures;

            string file_name = string.Empty;
            file_name = "gacha_top_1.uio";
            uio_gacha_top_1_ = UIOHelper.LoadBinary(file_name, archive[file_name], uiCanvasScaler_, uioTopLayer_, uioPrefab_);
            uio_gacha_top_1_.Setup(textures);
            // The move_gacha spot becomes a RectMask2D object, so the three carousel panels loaded
            // under it are clipped to that window.
            gachaListMaskObj_ = uio_gacha_top_1_.CreateSpotObject("move_gacha", false);
            gachaListMaskObj_.name = "Mask";

            RawImage ri = gachaListMaskObj_.AddComponent<RawImage>();
            ri.texture = defaultSprite_.texture;
            RectMask2D rm = gachaListMaskObj_.AddComponent<RectMask2D>();
            RectTransform rt = gachaListMaskObj_.GetComponent<RectTransform>();
            // The mask size is read before the panels are attached and written back after them, so
            // the clip area keeps the spot's size whatever the loads do to it.
            Vector2 pos = rt.sizeDelta;

            file_name = "gacha_top_2.uio";
            // Three copies of the same panel layout, anchored and pivoted at the top-left of the
            // mask so that Position can place them by offset.
            for (int i = 0; i < 3; ++i)
            {
                UIOHelper newUio = UIOHelper.LoadBinary(file_name, archive[file_name], uiCanvasScaler_, rt, uioPrefab_);
                newUio.Setup(textures);
                newUio.Anchor(0, 1, 0, 1).Pivot(0, 1);
                uio_gacha_top_2_.Add(newUio);
            }
            rt.sizeDelta = pos;
            // An empty EventTrigger is added here; InitGachaSelect fills in its swipe entries.
            gachaListMaskObj_.AddComponent<EventTrigger>();

            // The same spot is cut again on the card canvas, so the pickup panels clip to the same
            // rectangle on their own canvas.
            gachaCardMaskObj_ = uio_gacha_top_1_.CreateSpotObject("move_gacha", uioCardLayer_, false);
            gachaCardMaskObj_.name = "Mask";

            RawImage ri2 = gachaCardMaskObj_.AddComponent<RawImage>();
            ri2.texture = defaultSprite_.texture;
            // Raycasts are off so that pointer events reach the carousel mask below, which drives
            // the swipes.
            ri2.raycastTarget = false;
            RectMask2D rm2 = gachaCardMaskObj_.AddComponent<RectMask2D>();
            RectTransform rt2 = gachaCardMaskObj_.GetComponent<RectTransform>();
            Vector2 pos2 = rt2.sizeDelta;

            file_name = "gacha_top_3.uio";
            for (int i = 0; i < 3; ++i)
            {
                UIOHelper newUio = UIOHelper.LoadBinary(file_name, archive[file_name], cardCanvasScaler_, rt2, uioPrefab_);
                newUio.Setup(textures);
                newUio.Anchor(0, 1, 0, 1).Pivot(0, 1);
                uio_gacha_top_3_.Add(newUio);
            }
            rt2.sizeDelta = pos2;

            file_name = "gatcha_providespercentage_1_2.uio";
            uio_gacha_providespercentage_1_ = UIOHelper.LoadBinary(file_name, archive[file_name], dialogCanvasScaler_, uioCardListLayer_, uioPrefab_);
            uio_gacha_providespercentage_1_.Setup(textures);

            file_name = "gatcha_history_1.uio";
            uio_gatcha_history_1_ = UIOHelper.LoadBinary(file_name, archive[file_name], dialogCanvasScaler_, uioHistoryListLayer_, uioPrefab_);
            uio_gatcha_history_1_.Setup(textures);
            // The history, zoom and confirm layouts are loaded now but stay hidden until their
            // steps activate them.
            uio_gatcha_history_1_.SetActive(false);
            file_name = "gatcha_history_2.uio";
            uio_gatcha_history_2_ = UIOHelper.LoadBinary(file_name, archive[file_name], dialogCanvasScaler_, uioHistoryListLayer_, uioPrefab_);
            uio_gatcha_history_2_.Setup(textures);
            uio_gatcha_history_2_.SetActive(false);

            file_name = "gatcha_result.uio";
            uio_gacha_result_ = UIOHelper.LoadBinary(file_name, archive[file_name], dialogCanvasScaler_, uioResultLayer_, uioPrefab_);
            uio_gacha_result_.Setup(textures);

            file_name = "gacha_top_4.uio";
            uio_gacha_top_4_ = UIOHelper.LoadBinary(file_name, archive[file_name], zoomCanvasScaler_, uioZoomLayer_, uioPrefab_);
            uio_gacha_top_4_.Setup(textures);
            uio_gacha_top_4_.SetActive(false);

            file_name = "gatcha_confirmation.uio";
            uio_gacha_confirm_1_ = UIOHelper.LoadBinary(file_name, archive[file_name], confirmCanvasScaler_, uioConfirmRect_, uioPrefab_);
            uio_gacha_confirm_1_.Setup(textures);
            uio_gacha_confirm_1_.SetActive(false);
            file_name = "gatcha_confirmation_2.uio";
            uio_gacha_confirm_2_ = UIOHelper.LoadBinary(file_name, archive[file_name], confirmCanvasScaler_, uioConfirmRect_, uioPrefab_);
            uio_gacha_confirm_2_.Setup(textures);
            uio_gacha_confirm_2_.SetActive(false);

            // The screen background is decoded from the local cache file and stored in bgTexture_,
            // which ReleaseUIO frees.
            Texture2D bgTex = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_Gacha)), FilterMode.Bilinear);
            RawImage bgRi = bgRect_.GetComponent<RawImage>();
            bgRi.texture = bgTex;
            bgTexture_.Add(bgTex);

            // All dialog layers start hidden; each step shows its own layer while it runs.
            uioCardListLayer_.gameObject.SetActive(false);
            uioHistoryListLayer_.gameObject.SetActive(false);
            uioResultLayer_.gameObject.SetActive(false);
            uioConfirmRect_.gameObject.SetActive(false);
            return true;
        }

        /// <summary>
        /// Shows or hides the background cameras and objects together. EffectStep hides them while
        /// the draw animation covers the screen, and PlayEffectHide shows them again.
        /// </summary>
        private void SetActiveBgEffect(bool isActive)
        {
            bgCamera_.gameObject.SetActive(isActive);
            bgEffectCamera_.gameObject.SetActive(isActive);
            bgRect_.gameObject.SetActive(isActive);
            bgEffectTf_.gameObject.SetActive(isActive);
        }

        /// <summary>
        /// Releases every layout helper, then the gacha textures and the pickup avatar through
        /// ReleaseGachaTexture, then the archive and the background texture. The archive field is
        /// nulled so a second call skips the release.
        /// </summary>
        private void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_gacha_top_1_);
            UIOHelper.Release(uio_gacha_top_2_);
            UIOHelper.Release(uio_gacha_top_3_);
            UIOHelper.Release(ref uio_gacha_providespercentage_1_);
            UIOHelper.Release(ref uio_gatcha_history_1_);
            UIOHelper.Release(ref uio_gatcha_history_2_);
            UIOHelper.Release(ref uio_gacha_result_);
            UIOHelper.Release(ref uio_gacha_reset_dialog_);
            UIOHelper.Release(ref uio_gacha_confirm_1_);
            UIOHelper.Release(ref uio_gacha_confirm_2_);
            ReleaseGachaTexture();
            if (uio_gacha_archive_ != null)
            {
                UIOZipDataHolder.Get().ReleaseArchive(ref uio_gacha_archive_);
                uio_gacha_archive_ = null;
            }
            UIHelper.ReleaseTextures(bgTexture_);
        }

        /// <summary>
        /// ガチャ選択
        /// </summary>
        private IEnumerator GachaSelectStep()
        {
            InitGachaSelect();

            UIOHelper main_uio = uio_gacha_top_1_;
            string scroll_spot = "move_gacha";
            while (true)
            {
                if (gachaSelectExec_ != GachaSelectExec.NONE)
                {
                    if (gachaSelectExec_ == GachaSelectExec.BACK)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.ADD_MONEY)
                    {
                        yield return TradeDialogStep();
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.ADD_DIA)
                    {
                        yield return PaymentDialogStep();
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.HISTORY)
                    {
                        // The avatar camera is turned off while the history dialog is open so the
                        // 3D pickup model does not draw over it, and turned back on afterwards.
                        avatarCamera_.gameObject.SetActive(false);
                        yield return HistoryListStep();
                        avatarCamera_.gameObject.SetActive(true);
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.DETAIL)
                    {
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.ENLARGE)
                    {
                        // Zooms the pickup card that is on show. This needs the selected gacha to
                        // have at least one pickup card, because the lists are indexed directly.
                        yield return ZoomStep(gachaPickupList_[selectGachaIdx_][pickupIndex_]);
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.LINEUP)
                    {
                        // The lineup dialog uses the first goods of the selected gacha;
                        // InitGachaList reads selectGachaID_.
                        selectGachaID_ = gachaIDList_[selectGachaIdx_];
                        selectGachaGoodsID_ = gachaGoodsIDDict_[selectGachaID_][0];
                        avatarCamera_.gameObject.SetActive(false);
                        yield return CardListStep();
                        avatarCamera_.gameObject.SetActive(true);
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.PLAY)
                    {
                        selectGachaID_ = gachaIDList_[selectGachaIdx_];
                        selectGachaGoodsID_ = gachaGoodsIDDict_[selectGachaID_][0];
                        // The flag is set only when the user confirms with enough coin. Cancelling
                        // or only buying coin leaves it false, and nothing is drawn.
                        bool play = false;
                        yield return GachaConfirmStep(() =>
                        {
                            play = true;
                        });
                        if (play)
                        {
                            yield return PlayStep();
                            // After the draw, the avatar camera and card layer that EffectStep and
                            // the result screen hid are shown again.
                            avatarCamera_.gameObject.SetActive(true);
                            SetCardLayerActive(true);
                        }
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.PLAY_MANY)
                    {
                        selectGachaID_ = gachaIDList_[selectGachaIdx_];
                        // A gacha with a single goods entry has no bundle, so PLAY_MANY does
                        // nothing for it.
                        if (1 < gachaGoodsIDDict_[selectGachaID_].Count)
                        {
                            selectGachaGoodsID_ = gachaGoodsIDDict_[selectGachaID_][1];
                            bool play = false;
                            yield return GachaConfirmStep(() =>
                            {
                                play = true;
                            });
                            if (play)
                            {
                                yield return PlayStep();
                                avatarCamera_.gameObject.SetActive(true);
                                SetCardLayerActive(true);
                            }
                        }
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.MOVE_LEFT)
                    {
                        // With one gacha there is nothing to scroll to, so the swipe is ignored.
                        if (1 < gachaIDList_.Count)
                        {
                            sound_.PlaySe(Sound.SeID.LIST_MOVE);
                            cardEffectObj_.SetActive(false);
                            ReleasePickupAvatar();
                            // Moves to the next gacha with wrap-around. For example, with 3
                            // gachas, index 2 becomes (2+1)%3 = 0.
                            selectGachaIdx_ = (selectGachaIdx_ + 1) % gachaIDList_.Count;
                            selectGachaID_ = gachaIDList_[selectGachaIdx_];
                            UpdateGachaStatus();
                            // Tag 3 on the left panel and a rebuild through Update prepare it
                            // before the scroll animation starts.
                            uio_gacha_top_2_[0].ChangeSpotTag("ctl_gachatop", 3);
                            uio_gacha_top_2_[0].Update();
                            // Tag 0 starts the left scroll animation on the mask. While it runs,
                            // the panels are repositioned every frame to follow the mask. Tag 1
                            // then puts the mask back, and the panels are placed and redrawn for
                            // the new index.
                            main_uio.ChangeSpotTag(scroll_spot, 0);
                            while (!main_uio.IsFinishedAnimation(scroll_spot))
                            {
                                UpdateGachaScrollPositionLeft();
                                yield return null;
                            }
                            main_uio.ChangeSpotTag(scroll_spot, 1);
                            main_uio.Update();
                            UpdateGachaScrollPosition();
                            UpdateGachaImage();
                        }
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.MOVE_RIGHT)
                    {
                        if (1 < gachaIDList_.Count)
                        {
                            sound_.PlaySe(Sound.SeID.LIST_MOVE);
                            cardEffectObj_.SetActive(false);
                            ReleasePickupAvatar();
                            // Adding Count-1 steps back one place without a negative modulo. For
                            // example, with 3 gachas, index 0 becomes (0+2)%3 = 2.
                            selectGachaIdx_ = (selectGachaIdx_ + (gachaIDList_.Count - 1)) % gachaIDList_.Count;
                            selectGachaID_ = gachaIDList_[selectGachaIdx_];
                            UpdateGachaStatus();
                            uio_gacha_top_2_[0].ChangeSpotTag("ctl_gachatop", 3);
                            uio_gacha_top_2_[0].Update();
                            // Tag 2 is the right-hand scroll animation; it is polled the same way
                            // as the left one.
                            main_uio.ChangeSpotTag(scroll_spot, 2);
                            while (!main_uio.IsFinishedAnimation(scroll_spot))
                            {
                                UpdateGachaScrollPosition();
                                yield return null;
                            }
                            main_uio.ChangeSpotTag(scroll_spot, 1);
                            main_uio.Update();
                            UpdateGachaScrollPosition();
                            UpdateGachaImage();
                        }
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.PICKUP_MOVE_LEFT)
                    {
                        sound_.PlaySe(Sound.SeID.LIST_MOVE);
                        // Setting the timer to zero makes this UpdateGachaPickup call advance at
                        // once. The per-frame call below then sees the freshly reset timer and
                        // does nothing this frame.
                        pickupChangeTimer_ = 0.0f;
                        UpdateGachaPickup();
                    }
                    else if (gachaSelectExec_ == GachaSelectExec.PICKUP_MOVE_RIGHT)
                    {
                        sound_.PlaySe(Sound.SeID.LIST_MOVE);
                        pickupChangeTimer_ = 0.0f;
                        UpdateGachaPickup(true);
                    }
                    // Reset after every handled request. A request set by a callback while an
                    // awaited step was running is dropped here.
                    gachaSelectExec_ = GachaSelectExec.NONE;
                }
                // Runs every frame so that the pickup card changes by itself once the timer runs
                // out.
                UpdateGachaPickup();
                yield return null;
            }
        }
        /// <summary>
        /// ガチャセレクト初期化
        /// </summary>
        private void InitGachaSelect()
        {
            UIOButton returnButton = UIHelper.CreateUIOButton(uio_gacha_top_1_, "btn_return");
            returnButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.BACK;
            });
            Button dia_button = UIHelper.CreateButton(uio_gacha_top_1_.CreateSpotObject("bt_plus_01"));
            dia_button.onClick.AddListener(() =>
            {
                // The bt_plus_01 button requests ADD_MONEY, which opens TradeDialogStep.
                gachaSelectExec_ = GachaSelectExec.ADD_MONEY;
            });
            Button money_button = UIHelper.CreateButton(uio_gacha_top_1_.CreateSpotObject("bt_plus_02"));
            money_button.onClick.AddListener(() =>
            {
                // The bt_plus_02 button requests ADD_DIA, which opens PaymentDialogStep.
                gachaSelectExec_ = GachaSelectExec.ADD_DIA;
            });
            UIOButton historyButton = UIHelper.CreateUIOButton(uio_gacha_top_1_, "btn_history");
            historyButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.HISTORY;
            });

            UIO.UIOSpot lt_move = uio_gacha_top_1_.FindSpot("move_gacha");
            UIO.UIOSpot lt_spot = uio_gacha_top_1_.FindSpot("anime_gacha1");
            // Offset from the mask's corner to the centre panel's spot. Panel 1's buttons are
            // created in panel space and moved by this amount so they sit on the centre panel. The
            // y terms are subtracted in the opposite order, matching the negated spot y used for
            // positions throughout this class.
            Vector2 pos = new Vector2(lt_spot.m_x - lt_move.m_x, lt_move.m_y - lt_spot.m_y);
            UIOButton lineupButton = UIHelper.CreateUIOButton(uio_gacha_top_2_[1], "btn_lineup");
            lineupButton.GetComponent<RectTransform>().anchoredPosition += pos;
            lineupButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.LINEUP;
            });
            UIOButton playButton = UIHelper.CreateUIOButton(uio_gacha_top_2_[1], "btn_gacha_01");
            playButton.GetComponent<RectTransform>().anchoredPosition += pos;
            playButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.PLAY;
            });
            UIOButton playManyButton = UIHelper.CreateUIOButton(uio_gacha_top_2_[1], "btn_gacha_02");
            playManyButton.GetComponent<RectTransform>().anchoredPosition += pos;
            playManyButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.PLAY_MANY;
            });
            EventTrigger gachaListMask = gachaListMaskObj_.GetComponent<EventTrigger>();
            
            SetGachaScroll(gachaListMask);

            UIO.UIOSpot p_spot = uio_gacha_top_1_.FindSpot("move_gacha");
            UIO.UIOSpot p_spot_anime = uio_gacha_top_1_.FindSpot("anime_gacha1");
            UIO.UIOSpot j_spot = uio_gacha_top_2_[1].FindSpot("win00000");
            // The card-window spot inside panel 1 is added to the mask-to-centre offset, giving
            // where the pickup swipe area and the enlarge button must sit.
            Vector2 p_pos = new Vector2(p_spot_anime.m_x - p_spot.m_x + j_spot.m_x, p_spot.m_y - p_spot_anime.m_y - j_spot.m_y);

            EventTrigger gachaCardMask = UIHelper.CreateEventTrigger(uio_gacha_top_3_[1].CreateSpotObject("pattern_card"));
            SetPickupScroll(gachaCardMask);
            // The pickup swipe area is moved only after its triggers are registered; its position
            // does not affect the registration.
            gachaCardMask.GetComponent<RectTransform>().anchoredPosition += p_pos;
            GameObject delete_obj = uio_gacha_top_3_[1].CreateSpotObject("btn_enlarge");
            Button detailButton = UIHelper.CreateButton(delete_obj);
            detailButton.onClick.AddListener(() =>
            {
                gachaSelectExec_ = GachaSelectExec.ENLARGE;
            });
            detailButton.GetComponent<RectTransform>().anchoredPosition += p_pos;

            // The tutorial uses one gacha with id 0 and goods id 0, and takes its pickup cards
            // from the tutorial drop table instead of master data.
            if (userData_.isTutorial)
            {
                // チュートリアル専用
                gachaIDList_.Add(0);
                selectGachaIdx_ = 0;
                gachaGoodsIDDict_[0] = new List<int>();
                gachaGoodsIDDict_[0].Add(0);
                foreach (int id in gachaIDList_)
                {
                    if (gachaTextures_.ContainsKey(id))
                    {
                        continue;
                    }
                    gachaTextures_[id] = new GachaTextures(id);
                }

                List<MTutorialGachaDrop.One> drops = MTutorialGachaDrop.Create().list;
                List<int> list = new List<int>();
                foreach (MTutorialGachaDrop.One drop in drops)
                {
                    if (!drop.pickup)
                    {
                        continue;
                    }
                    int card_id = drop.card_id;
                    list.Add(card_id);
                    // Card images and gacha text textures are cached together, so a card already
                    // in gachaCardTextures_ skips both loads. A missing text texture falls back to
                    // the default sprite.
                    if (gachaCardTextures_.ContainsKey(card_id))
                    {
                        continue;
                    }
                    gachaCardTextures_[card_id] = materialData_.GetCardImageLarge(card_id);
                    if (!gachaTextTextures_.ContainsKey(card_id))
                    {
                        Texture2D texture = materialData_.GetGachaText(card_id);
                        if (null == texture)
                        {
                            texture = defaultSprite_.texture;
                        }
                        gachaTextTextures_[card_id] = texture;
                    }
                }
                gachaPickupList_.Add(list);
            }
            else
            {
                CreateGachaList();
            }

            // Resets the page indicator and all four page dots to their base tags.
            // UpdateGachaStatus then sets them for the real gacha count.
            uio_gacha_top_1_.ChangeSpotTag("spot_page", 1, 0, false);
            for (int i = 0; i < 4; ++i)
            {
                uio_gacha_top_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), 2);
            }

            UpdateGachaStatus();
            UpdateGachaImage();
            UpdateGachaScrollPosition();
            gachaSelectExec_ = GachaSelectExec.NONE;
        }
        /// <summary>
        /// Rebuilds the gacha list from goods that are open now. It first releases all gacha
        /// textures and the avatar, then fills the id list, the goods map, the per-gacha textures
        /// and the pickup lists. The selection falls back to index 0 unless the static
        /// selectGachaID_ is still among the open gachas.
        /// </summary>
        private void CreateGachaList()
        {
            selectGachaIdx_ = 0;
            gachaIDList_.Clear();
            gachaGoodsIDDict_.Clear();
            gachaPickupList_.Clear();
            ReleaseGachaTexture();

            Date now = new Date();
            // Sorting by goods id fixes the order of the gacha ids and of each goods list. Element
            // 0 of a list is therefore the lowest goods id of that gacha.
            List<KeyValuePair<int, MGachaGoods.One>> s = masterData_.mGachaGoods.dict.OrderBy(item => item.Key).ToList();
            for (int i = 0; i < s.Count; ++i)
            {
                MGachaGoods.One gachaData = s[i].Value;
                if (!gachaData.IsOpen(now))
                {
                    continue;
                }
                if (!gachaIDList_.Contains(gachaData.gacha_id))
                {
                    gachaIDList_.Add(gachaData.gacha_id);
                    // Restores the last selected gacha. The index is the position it was just
                    // appended at.
                    if (gachaData.gacha_id == selectGachaID_)
                    {
                        selectGachaIdx_ = gachaIDList_.Count - 1;
                    }
                }
                if (!gachaGoodsIDDict_.ContainsKey(gachaData.gacha_id))
                {
                    gachaGoodsIDDict_[gachaData.gacha_id] = new List<int>();
                }
                gachaGoodsIDDict_[gachaData.gacha_id].Add(gachaData.goods_id);
            }

            // One GachaTextures per open gacha. The ContainsKey check skips ids already loaded,
            // although ReleaseGachaTexture has just emptied the dictionary.
            foreach (int id in gachaIDList_)
            {
                if (gachaTextures_.ContainsKey(id))
                {
                    continue;
                }
                gachaTextures_[id] = new GachaTextures(id);
            }

            // Collects each gacha's pickup card ids in drop-table order and loads their large
            // images and text textures into the shared caches, where each card is loaded only
            // once.
            foreach (int id in gachaIDList_)
            {
                List<MGachaDrop.One> drops = masterData_.mGachaDrop.GetList(id);
                List<int> list = new List<int>();
                foreach (MGachaDrop.One drop in drops)
                {
                    if (!drop.pickup)
                    {
                        continue;
                    }
                    int card_id = drop.card_id;
                    list.Add(card_id);
                    if (gachaCardTextures_.ContainsKey(card_id))
                    {
                        continue;
                    }
                    gachaCardTextures_[card_id] = materialData_.GetCardImageLarge(card_id);
                    if (!gachaTextTextures_.ContainsKey(card_id))
                    {
                        Texture2D texture = materialData_.GetGachaText(card_id);
                        if (null == texture)
                        {
                            texture = defaultSprite_.texture;
                        }
                        gachaTextTextures_[card_id] = texture;
                    }
                }
                gachaPickupList_.Add(list);
            }
        }
        /// <summary>
        /// スクロールイベント登録
        /// </summary>
        private void SetGachaScroll(EventTrigger trigger)
        {
            SlideArea slideArea = new SlideArea();
            EventTrigger.Entry enter = new EventTrigger.Entry();
            enter.eventID = EventTriggerType.PointerDown;
            enter.callback.AddListener((eventData) =>
            {
                slideArea.TouchStart();
            });
            trigger.triggers.Add(enter);
            EventTrigger.Entry exit = new EventTrigger.Entry();
            exit.eventID = EventTriggerType.PointerUp;
            exit.callback.AddListener((eventData) =>
            {
                slideArea.Reset();
            });
            trigger.triggers.Add(exit);
            EventTrigger.Entry monitor = new EventTrigger.Entry();
            monitor.eventID = EventTriggerType.EndDrag;
            monitor.callback.AddListener((eventData) =>
            {
                slideArea.Reset();
            });
            trigger.triggers.Add(monitor);

            EventTrigger.Entry drag = new EventTrigger.Entry();
            drag.eventID = EventTriggerType.Drag;
            drag.callback.AddListener((eventData) =>
            {
                slideArea.TouchMove();

                if (slideArea.SlideLeft())
                {
                    gachaSelectExec_ = GachaSelectExec.MOVE_LEFT;
                    slideArea.Reset();
                }
                else if (slideArea.SlideRight())
                {
                    gachaSelectExec_ = GachaSelectExec.MOVE_RIGHT;
                    slideArea.Reset();
                }
            });
            trigger.triggers.Add(drag);
        }
        /// <summary>
        /// Same swipe logic as SetGachaScroll, but it requests pickup moves on the card panel
        /// instead of gacha moves.
        /// </summary>
        private void SetPickupScroll(EventTrigger trigger)
        {
            SlideArea slideArea = new SlideArea();
            EventTrigger.Entry enter = new EventTrigger.Entry();
            enter.eventID = EventTriggerType.PointerDown;
            enter.callback.AddListener((eventData) =>
            {
                slideArea.TouchStart();
            });
            trigger.triggers.Add(enter);
            EventTrigger.Entry exit = new EventTrigger.Entry();
            exit.eventID = EventTriggerType.PointerUp;
            exit.callback.AddListener((eventData) =>
            {
                slideArea.Reset();
            });
            trigger.triggers.Add(exit);
            EventTrigger.Entry monitor = new EventTrigger.Entry();
            monitor.eventID = EventTriggerType.EndDrag;
            monitor.callback.AddListener((eventData) =>
            {
                slideArea.Reset();
            });
            trigger.triggers.Add(monitor);

            EventTrigger.Entry drag = new EventTrigger.Entry();
            drag.eventID = EventTriggerType.Drag;
            drag.callback.AddListener((eventData) =>
            {
                slideArea.TouchMove();

                if (slideArea.SlideLeft())
                {
                    gachaSelectExec_ = GachaSelectExec.PICKUP_MOVE_LEFT;
                    slideArea.Reset();
                }
                else if (slideArea.SlideRight())
                {
                    gachaSelectExec_ = GachaSelectExec.PICKUP_MOVE_RIGHT;
                    slideArea.Reset();
                }
            });
            trigger.triggers.Add(drag);
        }
        /// <summary>
        /// ガチャ選択の更新
        /// </summary>
        private void UpdateGachaStatus()
        {
            uio_gacha_top_1_.SetNumber("num_gamemoney", userData_.money);
            uio_gacha_top_1_.SetNumber("num_realmoney", userData_.coin);
            uio_gacha_top_1_.ChangeSpotTag("spot_page", gachaIDList_.Count - 1, 0);
            for (int i = 0; i < gachaIDList_.Count; ++i)
            {
                uio_gacha_top_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), (i == selectGachaIdx_), 0);
            }
        }
        /// <summary>
        /// ガチャセレクト画像の更新
        /// </summary>
        private void UpdateGachaImage()
        {
            // 1この場合は現在のガチャのみを配置（ループしています）
            int start = 0;
            int finish = 3;
            if (gachaIDList_.Count < 2)
            {
                start = 1;
                finish = 2;
            }
            for (int i = start; i < finish; ++i)
            {
                // Slot i shows the gacha at selected index + i - 1 with wrap-around. For example,
                // with 3 gachas and index 0, the slots show indices 2, 0 and 1. With one gacha
                // only slot 1 is drawn, and (0+1+0)%1 = 0.
                int rel = (selectGachaIdx_ + i + gachaIDList_.Count - 1) % gachaIDList_.Count;
                int id = gachaIDList_[rel];
                int goodsId = gachaGoodsIDDict_[id][0];
                UIOHelper gachaHelper = uio_gacha_top_2_[i];
                UIOHelper pickupHelper = uio_gacha_top_3_[i];
                gachaHelper.SetActive(true);
                pickupHelper.SetActive(true);
                pickupHelper.ChangeSpotTag("pattern_card", 0);
                pickupHelper.ChangeSpotTag("pattern_line", 0);

                List<int> pickup = gachaPickupList_[rel];
                Texture card_1 = null;
                Texture card_2 = null;
                Texture text_1 = null;
                Texture text_2 = null;
                // The two card and text spots need two textures. With one pickup card it is used
                // on both sides; with none, the default sprite fills all four.
                if (0 < pickup.Count)
                {
                    card_1 = gachaCardTextures_[pickup[0]];
                    text_1 = gachaTextTextures_[pickup[0]];
                    if (1 < pickup.Count)
                    {
                        card_2 = gachaCardTextures_[pickup[1]];
                        text_2 = gachaTextTextures_[pickup[1]];
                    }
                    else
                    {
                        card_2 = card_1;
                        text_2 = text_1;
                    }
                }
                else
                {
                    card_1 = defaultSprite_.texture;
                    card_2 = defaultSprite_.texture;
                    text_1 = defaultSprite_.texture;
                    text_2 = defaultSprite_.texture;
                }
                pickupHelper.SetTexture("dummy_card_1", card_1);
                pickupHelper.SetTexture("dummy_card_2", card_2);
                pickupHelper.SetTexture("dummy_line_1", text_1);
                pickupHelper.SetTexture("dummy_line_2", text_2);
                // Only the centre slot spawns an avatar, and only when its gacha has a pickup
                // card.
                if (i == 1 && 0 < pickup.Count)
                {
                    CreatePickupAvatar(pickup[0]);
                }

                gachaHelper.ChangeSpotTag("onoff_badge", 0);
                GachaTextures texs = gachaTextures_[id];
                gachaHelper.SetTexture("gacha_BG", texs.bg);
                gachaHelper.SetTexture("gacha_chara_1", texs.chara1);
                gachaHelper.SetTexture("gacha_chara_2", texs.chara2);
                gachaHelper.SetTexture("gacha_chara_3", texs.chara3);
                gachaHelper.SetTexture("gacha_logo", texs.logo);
                gachaHelper.SetTexture("gacha_SR", texs.SR);
                // All sixteen effect spots share the single effect texture of that gacha.
                for (int j = 1; j <= 16; ++j)
                {
                    gachaHelper.SetTexture(string.Format("gacha_ef_{0:00}", j), texs.effect);
                }

                // The tutorial gacha has no goods in master data, so it shows no time limit and
                // fixed price numbers.
                if (userData_.isTutorial)
                {
                    gachaHelper.ChangeSpotTag("onoff_limit", 0);
                    gachaHelper.ChangeSpotTag("ctrl_countdown", 3, 0);
                    gachaHelper.ChangeSpotTag("pattern_price_1", 0, 0);
                    gachaHelper.SetNumber("num_1price_03", 0);
                    gachaHelper.ChangeSpotTag("pattern_price_2", 1, 0);
                    gachaHelper.SetNumber("num_11price_01", 150);
                    gachaHelper.SetNumber("num_11price_02", 135);
                }
                else
                {
                    MGachaGoods.One goods = masterData_.mGachaGoods.Get(goodsId);
                    // 終了日時
                    Date end = goods.end_date;
                    // Goods without an end date hide the limit and switch the countdown to tag 3.
                    if (null == end)
                    {
                        gachaHelper.ChangeSpotTag("onoff_limit", 0);
                        gachaHelper.ChangeSpotTag("ctrl_countdown", 3, 0);
                    }
                    else
                    {
                        Date now = new Date();
                        gachaHelper.ChangeSpotTag("onoff_limit", 1);
                        gachaHelper.SetNumber("num_year", end.Year);
                        gachaHelper.SetNumber("num_month", end.Month);
                        gachaHelper.SetNumber("num_day", end.Day);
                        gachaHelper.SetNumber("num_hour", end.Hour);
                        gachaHelper.SetNumber("num_minut", end.Minute);
                        // The remaining time picks a countdown unit: minutes when under one
                        // Date.HOUR, hours when under one Date.DAY, otherwise days. Each value is
                        // floored by integer division; for example, a gap of two and a half hours
                        // shows 2 with the hour tag.
                        int diffTime = end.SubSecond(now);
                        if (diffTime < Date.HOUR)
                        {
                            gachaHelper.ChangeSpotTag("ctrl_countdown", 2, 0);
                            gachaHelper.SetNumber("num_limitday", diffTime / Date.MINUTE);
                        }
                        else if (diffTime < Date.DAY)
                        {
                            gachaHelper.ChangeSpotTag("ctrl_countdown", 1, 0);
                            gachaHelper.SetNumber("num_limitday", diffTime / Date.HOUR);
                        }
                        else
                        {
                            gachaHelper.ChangeSpotTag("ctrl_countdown", 0, 0);
                            gachaHelper.SetNumber("num_limitday", diffTime / Date.DAY);
                        }
                    }

                    gachaHelper.ChangeSpotTag("pattern_price_1", 0, 0);
                    gachaHelper.SetNumber("num_1price_03", goods.price);
                    // When the gacha has no bundle goods, the single goods is used for both price
                    // lines.
                    int goods2Id = 1 < gachaGoodsIDDict_[id].Count ? gachaGoodsIDDict_[id][1] : goodsId;
                    MGachaGoods.One goods2 = masterData_.mGachaGoods.Get(goods2Id);
                    gachaHelper.ChangeSpotTag("pattern_price_2", 1, 0);
                    // The first bundle number is the single price times the bundle's lot count,
                    // shown next to the bundle's own price. For example, a price of 15 with a lot
                    // count of 10 shows 150 beside goods2.price.
                    gachaHelper.SetNumber("num_11price_01", goods.price * goods2.lot_count);
                    gachaHelper.SetNumber("num_11price_02", goods2.price);
                }
            }
            // A redraw restarts the pickup rotation at the first card, with the full interval
            // before the first automatic change.
            pickupIndex_ = 0;
            pickupChangeTimer_ = pickupChangeTime;
            CardEffectChange();
            // With one gacha the side panels would repeat it, so they are hidden; otherwise they
            // get tag 3 and are rebuilt.
            if (gachaIDList_.Count < 2)
            {
                uio_gacha_top_2_[0].SetActive(false);
                uio_gacha_top_2_[2].SetActive(false);
            }
            else
            {
                uio_gacha_top_2_[0].ChangeSpotTag("ctl_gachatop", 3);
                // 再構築
                uio_gacha_top_2_[0].Update();
                uio_gacha_top_2_[2].ChangeSpotTag("ctl_gachatop", 3);
                // 再構築
                uio_gacha_top_2_[2].Update();
            }
            uio_gacha_top_2_[1].ChangeSpotTag("ctl_gachatop", 0);
            // 再構築
            uio_gacha_top_2_[1].Update();
        }
        /// <summary>
        /// ピックアップ移動
        /// </summary>
        private void UpdateGachaPickup(bool reverse = false)
        {
            // With no gachas there is no centre panel to update.
            if (gachaIDList_.Count <= 0)
            {
                return;
            }
            pickupChangeTimer_ -= Time.deltaTime;
            if (0 < pickupChangeTimer_)
            {
                return;
            }
            pickupChangeTimer_ = pickupChangeTime;
            int offset = 1;
            int rel = (selectGachaIdx_ + offset + gachaIDList_.Count - 1) % gachaIDList_.Count;
            int id = gachaIDList_[rel];
            int goodsId = gachaGoodsIDDict_[id][0];
            MGachaGoods.One goods = masterData_.mGachaGoods.Get(goodsId);
            UIOHelper gachaHelper = uio_gacha_top_2_[offset];
            UIOHelper pickupHelper = uio_gacha_top_3_[offset];
            // The card panel switches to tag 1, with the old card placed on dummy_card_1 and the
            // new one on dummy_card_2.
            pickupHelper.ChangeSpotTag("pattern_card", 1);
            pickupHelper.ChangeSpotTag("pattern_line", 0);
            List<int> pickup = gachaPickupList_[rel];
            Texture card_1 = null;
            Texture card_2 = null;
            Texture text_1 = null;
            Texture text_2 = null;
            if (1 < pickup.Count)
            {
                // The old card is read before the index changes so it can be shown on the outgoing
                // side.
                int old = pickup[pickupIndex_];
                if (reverse)
                {
                    pickupIndex_ = (pickupIndex_ + (pickup.Count - 1)) % pickup.Count;
                }
                else
                {
                    pickupIndex_ = (pickupIndex_ + 1) % pickup.Count;
                }
                card_2 = gachaCardTextures_[pickup[pickupIndex_]];
                text_2 = gachaTextTextures_[pickup[pickupIndex_]];
                card_1 = gachaCardTextures_[old];
                text_1 = gachaTextTextures_[old];
            }
            else if (0 < pickup.Count)
            {
                pickupIndex_ = 0;
                card_2 = gachaCardTextures_[pickup[pickupIndex_]];
                text_2 = gachaTextTextures_[pickup[pickupIndex_]];
                card_1 = card_2;
                text_1 = text_2;
            }
            else
            {
                pickupIndex_ = 0;
                card_2 = defaultSprite_.texture;
                card_1 = defaultSprite_.texture;
                text_1 = defaultSprite_.texture;
                text_2 = defaultSprite_.texture;
            }
            pickupHelper.SetTexture("dummy_card_1", card_1);
            pickupHelper.SetTexture("dummy_card_2", card_2);
            pickupHelper.SetTexture("dummy_line_1", text_2);
            pickupHelper.SetTexture("dummy_line_2", text_1);
            gachaHelper.ChangeSpotTag("onoff_badge", 0);
            // One page dot per pickup card, with only the current card's dot on.
            for (int i = 0; i < pickup.Count; ++i)
            {
                gachaHelper.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), (i == pickupIndex_), 0);
            }
            // A new avatar is created only when there is a card, and the card effect is restarted
            // with it.
            if (0 < pickup.Count)
            {
                CreatePickupAvatar(pickup[pickupIndex_]);
                CardEffectChange();
            }
        }
        /// <summary>
        /// スクロール
        /// </summary>
        private void UpdateGachaScrollPosition()
        {
            // 座標移動
            RectTransform ms_rect = gachaListMaskObj_.GetComponent<RectTransform>();
            Vector2 ms_pos = ms_rect.anchoredPosition;
            UIO.UIOSpot anim_spot_0 = uio_gacha_top_1_.FindSpot("anime_gacha2");
            UIO.UIOSpot anim_spot_1 = uio_gacha_top_1_.FindSpot("anime_gacha1");
            UIO.UIOSpot anim_spot_2 = uio_gacha_top_1_.FindSpot("anime_gacha3");
            uio_gacha_top_2_[0].Position(
                anim_spot_0.m_x - ms_pos.x,
                -720);
            uio_gacha_top_2_[1].Position(
                anim_spot_1.m_x - ms_pos.x,
                -720);
            uio_gacha_top_2_[2].Position(
                anim_spot_2.m_x - ms_pos.x,
                -720);

            UIO.UIOSpot chara_0 = uio_gacha_top_2_[0].FindSpot("win00000");
            UIO.UIOSpot chara_1 = uio_gacha_top_2_[1].FindSpot("win00000");
            UIO.UIOSpot chara_2 = uio_gacha_top_2_[2].FindSpot("win00000");
            uio_gacha_top_3_[0].Position(
                uio_gacha_top_2_[0].Position() + new Vector2(chara_0.m_x, -chara_0.m_y));
            uio_gacha_top_3_[1].Position(
                uio_gacha_top_2_[1].Position() + new Vector2(chara_1.m_x, -chara_1.m_y));
            uio_gacha_top_3_[2].Position(
                uio_gacha_top_2_[2].Position() + new Vector2(chara_2.m_x, -chara_2.m_y));
        }
        /// <summary>
        /// Variant used every frame during the left scroll animation. It places the panels from the
        /// spots read below and then aligns the pickup panels the same way as
        /// UpdateGachaScrollPosition.
        /// </summary>
        private void UpdateGachaScrollPositionLeft()
        {
            // 座標移動
            RectTransform ms_rect = gachaListMaskObj_.GetComponent<RectTransform>();
            Vector2 ms_pos = ms_rect.anchoredPosition;
            UIO.UIOSpot anim_spot_0 = uio_gacha_top_1_.FindSpot("anime_gacha3");
            UIO.UIOSpot anim_spot_1 = uio_gacha_top_1_.FindSpot("anime_gacha1");
            UIO.UIOSpot anim_spot_2 = uio_gacha_top_1_.FindSpot("anime_gacha3");
            uio_gacha_top_2_[0].Position(
                anim_spot_0.m_x - ms_pos.x,
                -720);
            uio_gacha_top_2_[1].Position(
                anim_spot_1.m_x - ms_pos.x,
                -720);
            uio_gacha_top_2_[2].Position(
                anim_spot_2.m_x - ms_pos.x,
                -720);

            UIO.UIOSpot chara_0 = uio_gacha_top_2_[0].FindSpot("win00000");
            UIO.UIOSpot chara_1 = uio_gacha_top_2_[1].FindSpot("win00000");
            UIO.UIOSpot chara_2 = uio_gacha_top_2_[2].FindSpot("win00000");
            uio_gacha_top_3_[0].Position(
                uio_gacha_top_2_[0].Position() + new Vector2(chara_0.m_x, -chara_0.m_y));
            uio_gacha_top_3_[1].Position(
                uio_gacha_top_2_[1].Position() + new Vector2(chara_1.m_x, -chara_1.m_y));
            uio_gacha_top_3_[2].Position(
                uio_gacha_top_2_[2].Position() + new Vector2(chara_2.m_x, -chara_2.m_y));
        }
        /// <summary>
        /// ピックアップエフェクトの更新
        /// </summary>
        private void CardEffectChange()
        {
            cardEffectObj_.SetActive(false);
            cardEffectObj_.SetActive(true);
        }
        /// <summary>
        /// Shows or hides the pickup card canvas together with its effect. Dialog and draw steps
        /// hide it, and their callers show it again.
        /// </summary>
        private void SetCardLayerActive(bool isActive)
        {
            uioCardLayer_.gameObject.SetActive(isActive);
            cardEffectObj_.SetActive(isActive);
        }
        /// <summary>
        /// Releases the per-gacha textures, the gacha text textures and the large card images
        /// through MaterialData by id, empties each cache and releases the pickup avatar.
        /// CreateGachaList calls it before a rebuild, and ReleaseUIO calls it at the end.
        /// </summary>
        private void ReleaseGachaTexture()
        {
            foreach (var item in gachaTextures_)
            {
                item.Value.Release();
            }
            gachaTextures_.Clear();
            foreach (var item in gachaTextTextures_)
            {
                materialData_.ReleaseGachaText(item.Key);
            }
            gachaTextTextures_.Clear();
            foreach (var item in gachaCardTextures_)
            {
                materialData_.ReleaseCardImageLarge(item.Key);
            }
            gachaCardTextures_.Clear();
            ReleasePickupAvatar();
        }

        /// <summary>
        /// Replaces the pickup avatar. The old one is always released first, and a card id of 0 or
        /// below leaves no avatar, which covers the placeholder ids.
        /// </summary>
        private void CreatePickupAvatar(int card_id)
        {
            ReleasePickupAvatar();
            if (card_id <= 0)
            {
                return;
            }
            pickupAvatarLoad_ = _CreatePickupAvatar(card_id);
            StartCoroutine(pickupAvatarLoad_);
        }
        /// <summary>
        /// Loads the card's dance controller when it has one, builds the model under the avatar
        /// layer and starts an animation. With a controller it plays the Body and Face states;
        /// without one it plays a random pair of stand, walk or search motions.
        /// </summary>
        private IEnumerator _CreatePickupAvatar(int card_id)
        {
            pickupAvatarObj_ = new GameObject();
            pickupAvatarObj_.name = "PickupAvatar";
            pickupAvatarObj_.transform.SetParent(avatarLayer_);
            MCard.One mCard = masterData_.mCard.Get(card_id);
            int avatar_id = mCard.avatar_id;
            int dance_id = mCard.dance_id;
            
            RuntimeAnimatorController anim = null;
            // A dance id of 0 or below is never loaded. danceAnims_ then has no entry for it, anim
            // stays null and the random motion branch runs.
            if (0 < dance_id && !danceAnims_.ContainsKey(dance_id))
            {
                yield return materialData_.LoadCharaDanceAnimCtrl(dance_id);
                danceAnims_[dance_id] = materialData_.GetCharaDanceAnimCtrl(dance_id);
            }
            if (danceAnims_.ContainsKey(dance_id))
            {
                anim = danceAnims_[dance_id];
            }

            CharaModel.ModelSetting setting = new CharaModel.ModelSetting();
            setting.shadow = false;
            setting.springBone = true;
            if (null != anim)
            {
                setting.baseAnim = anim;
                setting.faceAnim = anim;
            }
            pickupAvatar_ = new CharaModel();
            yield return pickupAvatar_.CreateDancer(this, avatar_id, pickupAvatarObj_.transform, setting);
            pickupAvatar_.SetLayer(ConstData.AvatarEditLayerName);
            if (null != anim)
            {
                pickupAvatar_.Play("Body");
                pickupAvatar_.FacePlay("Face");
            }
            else
            {
                string[] anims = {
                    ConstData.CHARA_MTN_STAND,
                    ConstData.CHARA_MTN_STAND,
                    ConstData.CHARA_MTN_WALK,
                    ConstData.CHARA_MTN_SEARCH
                };
                string[] faces = {
                    ConstData.CHARA_FACE_MTN_NORMAL,
                    ConstData.CHARA_FACE_MTN_SMILE,
                    ConstData.CHARA_FACE_MTN_NORMAL,
                    ConstData.CHARA_FACE_MTN_NORMAL
                };
                // One random index picks both the body motion and the face motion, so each pair
                // stays matched.
                int iconType = Util.RandInt(0, anims.Length - 1);
                pickupAvatar_.Play(anims[iconType]);
                pickupAvatar_.FacePlay(faces[iconType]);
            }
            // The avatar is placed at the origin, tilted 10 degrees about x, at unit scale. These
            // values are set after creation, which completes inside CreateDancer.
            pickupAvatarObj_.transform.position = Vector3.zero;
            pickupAvatarObj_.transform.eulerAngles = new Vector3(10.0f, 0.0f, 0.0f);
            pickupAvatarObj_.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            // Marks the load finished so that ReleasePickupAvatar does not stop a coroutine that
            // is already done.
            pickupAvatarLoad_ = null;
        }
        /// <summary>
        /// Stops any pending load first, so a half-loaded avatar cannot finish and create objects
        /// after release. It then releases the model and the dance controllers and destroys the
        /// container object.
        /// </summary>
        private void ReleasePickupAvatar()
        {
            if (null != pickupAvatarLoad_)
            {
                StopCoroutine(pickupAvatarLoad_);
                pickupAvatarLoad_ = null;
            }
            if (null != pickupAvatar_)
            {
                pickupAvatar_.Release();
                pickupAvatar_ = null;
            }
            foreach (var item in danceAnims_)
            {
                materialData_.ReleaseCharaDanceAnimCtrl(item.Key);
            }
            danceAnims_.Clear();
            if (null != pickupAvatarObj_)
            {
                Util.DestroyGameObject(pickupAvatarObj_);
                pickupAvatarObj_ = null;
            }
        }

        /// <summary>
        /// カード一覧表示
        /// </summary>
        private IEnumerator CardListStep()
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            cardListExec_ = CardListExec.NONE;
            InitCardList();
            while (true)
            {
                if (cardListExec_ != CardListExec.NONE)
                {
                    if (cardListExec_ == CardListExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    cardListExec_ = CardListExec.NONE;
                }
                yield return null;
            }
            FinishCardList();
        }
        /// <summary>
        /// カード一覧初期化
        /// </summary>
        private void InitCardList()
        {
            uioCardListLayer_.gameObject.SetActive(true);
            SetCardLayerActive(false);
            UIOButton leftClose = UIHelper.CreateUIOButton(uio_gacha_providespercentage_1_, "bt_leftclose");
            leftClose.onClick.AddListener(() =>
            {
                cardListExec_ = CardListExec.CLOSE;
            });
            UIOButton rightClose = UIHelper.CreateUIOButton(uio_gacha_providespercentage_1_, "bt_rightclose");
            rightClose.onClick.AddListener(() =>
            {
                cardListExec_ = CardListExec.CLOSE;
            });

            InitGachaList();

            uio_gacha_providespercentage_1_.Update();
            cardListExec_ = CardListExec.NONE;
        }
        /// <summary>
        /// カード一覧を削除
        /// </summary>
        private void FinishCardList()
        {
            uioCardListLayer_.gameObject.SetActive(false);
            SetCardLayerActive(true);
            uio_gacha_providespercentage_1_.ReleaseSpotArea();
            FinishGachaList();
        }
        /// <summary>
        /// 破棄
        /// </summary>
        private void ReleaseCardList()
        {
            // Runs from Release. It does the same cleanup as FinishGachaList, which tolerates
            // being called when nothing is open.
            FinishGachaList();
        }

        /// <summary>
        /// ガチャ一覧初期化
        /// </summary>
        private void InitGachaList()
        {
            List<MGachaDrop.One> dd1 = masterData_.mGachaDrop.GetList(selectGachaID_);
            cardListOnes_.Clear();
            totalGachaRate_ = 0;
            foreach (MGachaDrop.One card in dd1)
            {
                if (!card.pickup)
                {
                    continue;
                }
                cardListOnes_.Add(card);
                totalGachaRate_ += card.rate;
            }
            foreach (MGachaDrop.One card in dd1)
            {
                if (card.pickup)
                {
                    continue;
                }
                cardListOnes_.Add(card);
                totalGachaRate_ += card.rate;
            }
            // Clamping to 1 prevents a division by zero when every rate is zero or the table is
            // empty.
            if (1 > totalGachaRate_)
            {
                totalGachaRate_ = 1;
            }

            UIOHelper dialog = uio_gacha_providespercentage_1_;
            UIO.UIOSpot area = dialog.FindSpot("area_scroll_2");
            UIO.UIOSpot oneSpot = dialog.FindSpot("spot_card_1");
            UIO.UIOSpot twoSpot = dialog.FindSpot("spot_card_2");

            gachaScrollObj_ = new SavingScrollObject(uioCardListLayer_, area.m_width, area.m_height);
            gachaScrollObj_.Position(area.m_x, -area.m_y);
            gachaScrollObj_.NormalizedPosition(0.0f);
            // The spacing is the gap between the bottom of the first sample spot and the top of
            // the second; the horizontal padding is how far the second spot is shifted in x.
            int spacing = twoSpot.m_y - (oneSpot.m_y + oneSpot.m_height);
            gachaScrollObj_.Spacing(spacing);
            int paddingX = twoSpot.m_x - oneSpot.m_x;
            int paddingY = twoSpot.m_y - (oneSpot.m_y + oneSpot.m_height);
            gachaScrollObj_.Padding(paddingX, paddingX, paddingY, paddingY);

            UIO.UIOSpot ssLeftButtonSpot = dialog.FindSpot("img00004");
            UIO.UIOSpot ssRightButtonSpot = dialog.FindSpot("img00005");
            UIO.UIOSpot ssHandleButtonSpot = dialog.FindSpot("img00006");
            UIO.UIOSpot ssScrollBarSpot = dialog.FindSpot("img00007");
            UIO.UIOSpot ssUpButtonSpot = dialog.FindSpot("img00008");
            UIO.UIOSpot ssDownButtonSpot = dialog.FindSpot("img00009");
            // The scroll bar is built from six image spots in the layout. Those spots are then
            // marked disabled, because the generated scroll bar takes their place.
            cardListScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioCardListLayer_, dialog.m_uioScene,
                ssLeftButtonSpot, ssRightButtonSpot, ssHandleButtonSpot, ssScrollBarSpot, ssUpButtonSpot, ssDownButtonSpot);
            cardListScrollBar_ = cardListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
            ssLeftButtonSpot.m_isEnable = false;
            ssRightButtonSpot.m_isEnable = false;
            ssHandleButtonSpot.m_isEnable = false;
            ssScrollBarSpot.m_isEnable = false;
            ssUpButtonSpot.m_isEnable = false;
            ssDownButtonSpot.m_isEnable = false;

            Dictionary<string, byte[]> archive = uio_gacha_archive_.archive;
            Texture[] textures = uio_gacha_archive_.textures;
            string file_name = "gatcha_providespercentage_4.uio";
            // Only eight row objects are created. ObjectCommit receives the real row count, and
            // the scroll object reuses the rows, calling UpdateGachaListOne with a row index and a
            // data index.
            for (int i = 0; i < 8; ++i)
            {
                GameObject obj = new GameObject();
                RectTransform rect = obj.AddComponent<RectTransform>();
                obj.name = (i + 1).ToString();
                UIOHelper uio = UIOHelper.LoadBinary(file_name, archive[file_name], uiCanvasScaler_, rect, uioPrefab_);
                uio.Setup(textures);
                uio.SetScrollPosition(720);
                rect.sizeDelta = new Vector2(uio.m_width, uio.m_height);
                gachaScrollObj_.AddObject(obj, uio.m_width, uio.m_height, UpdateGachaListOne);
                cardListUIOs_.Add(uio);
            }
            gachaScrollObj_.ObjectCommit(cardListOnes_.Count);
            gachaScrollObj_.SetScrollBar(cardListScrollBar_);
        }
        /// <summary>
        /// ガチャ一覧の更新
        /// </summary>
        private void UpdateGachaListOne(int index, int count)
        {
            UIOHelper uio = cardListUIOs_[index];
            MGachaDrop.One ddc1 = cardListOnes_[count];
            int card_id = ddc1.card_id;
            MCard.One card = masterData_.mCard.Get(card_id);
            if (!cardListTextures_.ContainsKey(card_id))
            {
                Texture2D texture = materialData_.GetCardIcon(card_id);
                if (null == texture)
                {
                    texture = defaultSprite_.texture;
                }
                cardListTextures_[card_id] = texture;
            }
            int before_pont = 10000 * ddc1.rate / totalGachaRate_;
            int int_pont = before_pont / 100;
            int dec_pont = before_pont % 100;
            uio.SetTexture("dummy_thum", cardListTextures_[card_id]);
            uio.SetText("txt_subtitle", card.Name());
            uio.ChangeSpotTag("pattern_rare", card.rarity);
            uio.SetNumber("num_int", int_pont);
            uio.SetNumber("num_dec", dec_pont);
        }
        /// <summary>
        /// ガチャ一覧終了
        /// </summary>
        private void FinishGachaList()
        {
            SavingScrollObject.Release(ref gachaScrollObj_);
            if (null != cardListScrollBarObj_)
            {
                Util.DestroyGameObject(cardListScrollBarObj_.gameObject);
                cardListScrollBarObj_ = null;
                cardListScrollBar_ = null;
            }
            cardListOnes_.Clear();
            foreach (var item in cardListTextures_)
            {
                materialData_.ReleaseCardIcon(item.Key);
            }
            cardListTextures_.Clear();
            UIOHelper.Release(cardListUIOs_);
            if (uio_gacha_providespercentage_1_ != null)
            {
                uio_gacha_providespercentage_1_.ReleaseSpotArea();
            }
        }
        /// <summary>
        /// カード拡大
        /// </summary>
        private IEnumerator ZoomStep(int card_id)
        {
            sound_.PlaySe(Sound.SeID.BUTTON);
            GameObject imageObj = uio_gacha_top_3_[0].CreateSpotObject("dummy_card_1", zoomCardLayer_, false);
            {
                RawImage ri = imageObj.AddComponent<RawImage>();
                if (!gachaCardTextures_.ContainsKey(card_id))
                {
                    gachaCardTextures_[card_id] = materialData_.GetCardImageLarge(card_id);
                }
                ri.texture = gachaCardTextures_[card_id];
                ri.raycastTarget = false;
            }
            uio_gacha_top_4_.SetActive(true);
            RectTransform rectTf = imageObj.GetComponent<RectTransform>();
            UIO.UIOSpot spot1 = uio_gacha_top_1_.FindSpot("anime_gacha1");
            UIO.UIOSpot spot2 = uio_gacha_top_2_[0].FindSpot("win00000");
            // The copy is moved by the centre panel's offset plus the card window spot, so it
            // starts where the card is shown on the carousel.
            rectTf.position += new Vector3(spot1.m_x + spot2.m_x, -spot1.m_y - spot2.m_y, 0.0f);
            Vector2 defaultPos = rectTf.anchoredPosition;
            // Because the card turns 90 degrees, its height is compared with the 1280 width and
            // its width with the 720 height; Util.SmallOf chooses the scale from these two ratios.
            float scale = Util.SmallOf<float>(1280.0f / rectTf.sizeDelta.y, 720.0f / rectTf.sizeDelta.x);
            // The target centres the turned card horizontally on 640, and the y is set by the
            // scaled width, which becomes the vertical size after the turn.
            Vector2 targetPos = new Vector2(640 - rectTf.sizeDelta.y * scale / 2, -rectTf.sizeDelta.x * scale);
            
            yield return RotateZoomCard(rectTf, targetPos, 90.0f, scale);
            {
                GameObject obj;
                {
                    bool push = false;
                    obj = uio_gacha_top_4_.CreateSpotObject("box00000", false);
                    Button button = UIHelper.CreateButton(obj);
                    button.onClick.AddListener(() =>
                    {
                        push = true;
                    });
                    // The box spot acts as a full-screen close button. The loop ends only when it
                    // is tapped.
                    while (!push)
                    {
                        yield return null;
                    }
                }
                sound_.PlaySe(Sound.SeID.CANCEL);
                Util.DestroyGameObject(obj);
            }

            yield return RotateZoomCard(rectTf, defaultPos, 0.0f, 1.0f);
            Util.DestroyGameObject(imageObj);
            uio_gacha_top_4_.SetActive(false);
        }
        /// <summary>
        /// Moves, turns and scales the rect linearly over 0.2 seconds. Each frame adds the share
        /// delta/0.2 of the total change. The final assignments snap to the exact target, because
        /// the summed frame shares rarely add up to exactly one.
        /// </summary>
        private IEnumerator RotateZoomCard(RectTransform rect, Vector2 position, float angle, float scale)
        {
            Vector2 subPosition = position - rect.anchoredPosition;
            float subAngle = angle - rect.localEulerAngles.z;
            float subScale = scale - rect.localScale.x;
            float maxTime = 0.2f;
            float time = maxTime;

            while (0.0f < time)
            {
                yield return null;
                float delta = Time.deltaTime;
                float rate = delta / maxTime;
                rect.anchoredPosition += (subPosition * rate);
                rect.localEulerAngles += new Vector3(0.0f, 0.0f, subAngle) * rate;
                rect.localScale += new Vector3(subScale, subScale, subScale) * rate;
                time -= delta;
            }
            rect.anchoredPosition = position;
            rect.localEulerAngles = new Vector3(0.0f, 0.0f, angle);
            rect.localScale = new Vector3(scale, scale, scale);
        }

        /// <summary>
        /// 抽選確認
        /// </summary>
        private IEnumerator GachaConfirmStep(SimpleFunc OkFunc)
        {
            sound_.PlaySe(Sound.SeID.BUTTON);
            uioConfirmRect_.gameObject.SetActive(true);
            bool retry = true;
            while (retry)
            {
                retry = false;
                MGachaGoods.One mGachaGoods = masterData_.mGachaGoods.Get(selectGachaGoodsID_);
                // With enough coin the dialog shows the balance before and after, for example 100
                // before and 70 after for a price of 30.
                if (mGachaGoods.price <= userData_.coin)
                {
                    UIOHelper uio = uio_gacha_confirm_1_;
                    uio.SetActive(true);
                    bool cancel = false;
                    bool ok = false;
                    {
                        UIOButton leftClose = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                        leftClose.onClick.AddListener(() =>
                        {
                            cancel = true;
                        });
                    }
                    {
                        UIOButton rightClose = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                        rightClose.onClick.AddListener(() =>
                        {
                            cancel = true;
                        });
                    }
                    {
                        UIOButton okButton = UIHelper.CreateUIOButton(uio, "btn_ok");
                        okButton.onClick.AddListener(() =>
                        {
                            ok = true;
                        });
                    }
                    uio.SetText("txt_content", string.Format("ダイヤを{0}個使用して{1}回ガチャを引きますか？", mGachaGoods.price, mGachaGoods.lot_count));
                    uio.SetNumber("num_before", userData_.coin);
                    uio.SetNumber("num_after", userData_.coin - mGachaGoods.price);
                    uio.Update();
                    while (true)
                    {
                        if (cancel)
                        {
                            sound_.PlaySe(Sound.SeID.CANCEL);
                            break;
                        }
                        else if (ok)
                        {
                            // OkFunc runs before the sound and the break, so the caller's flag is
                            // set before this coroutine returns.
                            OkFunc();
                            sound_.PlaySe(Sound.SeID.OK);
                            break;
                        }
                        yield return null;
                    }
                    uio.ReleaseSpotArea();
                    uio.SetActive(false);
                }
                else
                {
                    UIOHelper uio = uio_gacha_confirm_2_;
                    uio.SetActive(true);
                    bool cancel = false;
                    bool buy = false;
                    {
                        UIOButton leftClose = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                        leftClose.onClick.AddListener(() =>
                        {
                            cancel = true;
                        });
                    }
                    {
                        UIOButton rightClose = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                        rightClose.onClick.AddListener(() =>
                        {
                            cancel = true;
                        });
                    }
                    {
                        UIOButton okButton = UIHelper.CreateUIOButton(uio, "btn_kounyuu");
                        okButton.onClick.AddListener(() =>
                        {
                            buy = true;
                        });
                    }
                    uio.SetText("txt_content", string.Format("ダイヤを{0}個使用して{1}回ガチャを引きますか？", mGachaGoods.price, mGachaGoods.lot_count));
                    uio.SetNumber("num_before", userData_.coin);
                    uio.Update();
                    while (true)
                    {
                        if (cancel)
                        {
                            sound_.PlaySe(Sound.SeID.CANCEL);
                            break;
                        }
                        else if (buy)
                        {
                            break;
                        }
                        yield return null;
                    }
                    uio.ReleaseSpotArea();
                    uio.SetActive(false);
                    // After buying coin the outer loop runs again, reading the goods and the coin
                    // anew, and shows whichever dialog now applies.
                    if (buy)
                    {
                        yield return PaymentDialogStep();
                        retry = true;
                    }
                }
            }
            uioConfirmRect_.gameObject.SetActive(false);
        }
        /// <summary>
        /// Loads the cut-in sprite and icon of each drawn card. Duplicates in one draw are loaded
        /// once thanks to the id-keyed caches.
        /// </summary>
        private void LoadCardDropTexture()
        {
            foreach (GachaCard one in resultCards_)
            {
                int card_id = one.card_id;
                if (!cardCutinTextures_.ContainsKey(card_id))
                {
                    cardCutinTextures_[card_id] = Util.Texture2DToSprite(materialData_.GetCardCutin(card_id));
                }
                if (!cardIconTextures_.ContainsKey(card_id))
                {
                    cardIconTextures_[card_id] = materialData_.GetCardIcon(card_id);
                }
            }
        }
        /// <summary>
        /// Releases every cached cut-in, icon and large card image by id and empties the caches.
        /// Release and the tutorial reload call it.
        /// </summary>
        private void ReleaseCardDropTexture()
        {
            foreach (var item in cardCutinTextures_)
            {
                materialData_.ReleaseCardCutin(item.Key);
            }
            cardCutinTextures_.Clear();
            foreach (var item in cardIconTextures_)
            {
                materialData_.ReleaseCardIcon(item.Key);
            }
            cardIconTextures_.Clear();
            foreach (var item in cardLargeTextures_)
            {
                materialData_.ReleaseCardImageLarge(item.Key);
            }
            cardLargeTextures_.Clear();
        }
        /// <summary>
        /// 抽選
        /// </summary>
        private IEnumerator PlayStep()
        {
            Root root = Root.Get();
            do
            {
                gachaReplay_ = false;
                root.LoadingStart(Loading.LoadingType.SHORT);
                yield return GachaReady();
                // On a replay this closes the previous result dialog before the new draw's result
                // is shown.
                FinishResult();
                root.LoadingEnd();

                // An out-of-sale answer shows a notice and rebuilds the whole gacha list from
                // master data, with the same resets InitGachaSelect applies, then returns without
                // an effect.
                if (gachaResult_ == GachaResult.RELOAD)
                {
                    yield return DialogStep(ConstText.OutOfSale());
                    CreateGachaList();
                    uio_gacha_top_1_.ChangeSpotTag("spot_page", 1, 0, false);
                    for (int i = 0; i < 4; ++i)
                    {
                        uio_gacha_top_1_.ChangeSpotTag(string.Format("pattern_page_{0:00}", i + 1), 2);
                    }

                    UpdateGachaStatus();
                    UpdateGachaImage();
                    UpdateGachaScrollPosition();
                    PlayEffectHide();
                    yield break;
                }
                else if (GachaResult.FAILED == gachaResult_)
                {
                    PlayEffectHide();
                    yield break;
                }

                // After a successful draw, the coin and money counters on this screen and on the
                // main field are refreshed from the values GachaLot changed.
                UpdateGachaStatus();
                // メインの更新
                MainField.Get().UpdateMoney();
                // カードのロード
                LoadCardDropTexture();

                yield return EffectStep();
                yield return ResultStep();
            } while (gachaReplay_);

            FinishResult();
        }
        /// <summary>
        /// Plays the draw animation for each drawn card in order. The first card gets the full clip
        /// and a 7-second wait; later cards get the short _10 clips. Each card then waits 4.5 s,
        /// 0.5 s, a tap and 0.6 s for its end clip. Skip ends the whole sequence at the next check,
        /// so the remaining cards are not shown.
        /// </summary>
        private IEnumerator EffectStep()
        {
            avatarCamera_.gameObject.SetActive(false);

            uioTopLayer_.gameObject.SetActive(false);
            SetCardLayerActive(false);
            gacha_.SetActive(true);
            gachaUIObj_.SetActive(true);
            SetActiveBgEffect(false);

            // One frame passes after activation before the buttons are looked up and the animator
            // is played.
            yield return null;

            // タッチパネル
            bool touch = false;
            {
                Button bt = gachaUIObj_.transform.Find("TouchScreen").GetComponent<Button>();
                // Removing earlier listeners keeps each run from stacking handlers whose captured
                // flags belong to earlier runs.
                bt.onClick.RemoveAllListeners();
                bt.onClick.AddListener(() =>
                {
                    touch = true;
                });
            }
            // スキップ
            bool skip = false;
            {
                Button bt = gachaUIObj_.transform.Find("SkipButton").GetComponent<Button>();
                bt.onClick.RemoveAllListeners();
                bt.onClick.AddListener(() =>
                {
                    skip = true;
                    sound_.PlaySe(Sound.SeID.CANCEL);
                });
            }

            for (int i = 0; i < resultCards_.Count; ++i)
            {
                GachaCard one = resultCards_[i];
                int card_id = one.card_id;
                MCard.One mCard = masterData_.mCard.Get(card_id);

                cardImage_.sprite = cardCutinTextures_[card_id];
                cardNameText_.text = mCard.Name();
                if (0 == i)
                {
                    // The clip is chosen by rarity: 2 plays the SR clip, 3 the SSR clip and any
                    // other value the normal one.
                    if (2 == mCard.rarity)
                    {
                        // SR
                        gachaAnim_.Play("2_Gacha_SR");
                    }
                    else if (3 == mCard.rarity)
                    {
                        // SSR
                        gachaAnim_.Play("3_Gacha_SSR");
                    }
                    else
                    {
                        // その他
                        gachaAnim_.Play("1_Gacha_R");
                    }
                    // One frame is yielded after starting the clip, before the music and move
                    // sound start.
                    yield return null;
                    sound_.PlayBgm(Sound.BgmName.GACHA_PLAY, false);

                    sound_.PlaySe(Sound.SeName.GACHA_MOVE);
                    float wait = 7.0f;
                    while (0.0f < wait)
                    {
                        if (skip)
                        {
                            break;
                        }
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                    if (skip)
                    {
                        break;
                    }
                    sound_.StopSe(Sound.SeName.GACHA_MOVE);
                }
                else
                {
                    if (2 == mCard.rarity)
                    {
                        // SR
                        gachaAnim_.Play("2_Gacha_SR_10");
                    }
                    else if (3 == mCard.rarity)
                    {
                        // SSR
                        gachaAnim_.Play("3_Gacha_SSR_10");
                    }
                    else
                    {
                        // その他
                        gachaAnim_.Play("1_Gacha_R_10");
                    }
                }
                sound_.PlaySe(Sound.SeName.GACHA_WAIT);
                {
                    float wait = 4.5f;
                    while (0.0f < wait)
                    {
                        if (skip)
                        {
                            break;
                        }
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                }
                if (skip)
                {
                    break;
                }
                sound_.PlaySe(Sound.SeName.GET_CARD);
                {
                    float wait = 0.5f;
                    while (0.0f < wait)
                    {
                        if (skip)
                        {
                            break;
                        }
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                }
                if (skip)
                {
                    break;
                }

                // タッチ待ち
                touch = false;
                while (!touch)
                {
                    if (skip)
                    {
                        break;
                    }
                    yield return null;
                }
                if (skip)
                {
                    break;
                }
                if (2 == mCard.rarity)
                {
                    // SR
                    gachaAnim_.Play("2_Gacha_SR_End");
                }
                else if (3 == mCard.rarity)
                {
                    // SSR
                    gachaAnim_.Play("3_Gacha_SSR_End");
                }
                else
                {
                    // その他
                    gachaAnim_.Play("1_Gacha_R_End");
                }
                {
                    float wait = 0.6f;
                    while (0.0f < wait)
                    {
                        if (skip)
                        {
                            break;
                        }
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                }
                if (skip)
                {
                    break;
                }
            }
            // All sound effects are stopped, since a skip can leave one playing, and the looping
            // gacha BGM comes back.
            sound_.StopSe();
            sound_.PlayBgm(Sound.BgmName.GACHA, true);

            PlayEffectHide();
        }
        /// <summary>
        /// Undoes EffectStep's visual changes, except that the avatar camera and the card layer are
        /// left to the caller.
        /// </summary>
        private void PlayEffectHide()
        {
            gacha_.SetActive(false);
            gachaUIObj_.SetActive(false);
            uioTopLayer_.gameObject.SetActive(true);
            SetActiveBgEffect(true);
        }
        /// <summary>
        /// Shows the result dialog and waits for a choice. Close ends the step, and deck runs the
        /// deck menu and refreshes the counters. "Once more" asks for confirmation; on OK it sets
        /// gachaReplay_ and returns so PlayStep draws again.
        /// </summary>
        private IEnumerator ResultStep()
        {
            InitResult();

            while (true)
            {
                if (resultExec_ != ResultExec.NONE)
                {
                    if (resultExec_ == ResultExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (resultExec_ == ResultExec.DECK)
                    {
                        yield return DeckStep();
                        UpdateGachaStatus();
                    }
                    else if (resultExec_ == ResultExec.ONCE_MORE)
                    {
                        MGachaGoods.One mGachaGoods = masterData_.mGachaGoods.Get(selectGachaGoodsID_);
                        bool play = false;
                        yield return GachaConfirmStep(() =>
                        {
                            play = true;
                        });
                        if (play)
                        {
                            gachaReplay_ = true;
                            break;
                        }
                    }
                    resultExec_ = ResultExec.NONE;
                }
                yield return null;
            }
        }

        /// <summary>
        /// Fills the result dialog: the layout pattern by card count, the buttons, one thumbnail
        /// per drawn card with effects for new, SR and SSR cards, blanks for the unused slots and
        /// the price line.
        /// </summary>
        private void InitResult()
        {
            uioResultLayer_.gameObject.SetActive(true);
            resultCamara_.gameObject.SetActive(true);

            result3D_.SetActive(true);

            MGachaGoods.One goods = masterData_.mGachaGoods.Get(selectGachaGoodsID_);
            // A single card uses pattern 0; any other count uses the multi-card pattern 1.
            int pattern_type = 1 == resultCards_.Count ? 0 : 1;
            uio_gacha_result_.ChangeSpotTag("pattern_type", pattern_type);

            {
                Button leftClose = UIHelper.CreateButton(uio_gacha_result_.CreateSpotObject("bt_leftclose"));
                leftClose.onClick.AddListener(() =>
                {
                    resultExec_ = ResultExec.CLOSE;
                });
                Button rightClose = UIHelper.CreateButton(uio_gacha_result_.CreateSpotObject("bt_rightclose"));
                rightClose.onClick.AddListener(() =>
                {
                    resultExec_ = ResultExec.CLOSE;
                });
                UIOButton ok = UIHelper.CreateUIOButton(uio_gacha_result_, "bt_ok");
                ok.onClick.AddListener(() =>
                {
                    resultExec_ = ResultExec.CLOSE;
                });
                UIOButton deckButton = UIHelper.CreateUIOButton(uio_gacha_result_, "bt_form");
                deckButton.onClick.AddListener(() =>
                {
                    resultExec_ = ResultExec.DECK;
                });
                UIOButton replay = UIHelper.CreateUIOButton(uio_gacha_result_, "bt_again");
                replay.onClick.AddListener(() =>
                {
                    resultExec_ = ResultExec.ONCE_MORE;
                });
            }

            // World positions for the result effects in two rows of five, matching the card slots.
            // The index selects the position by draw order.
            Vector3[] effectPositions = {
                new Vector3(-53.8f, 0.0f, 0.0f),
                new Vector3(-26.6f, 0.0f, 0.0f),
                new Vector3(0.0f, 0.0f, 0.0f),
                new Vector3(27.0f, 0.0f, 0.0f),
                new Vector3(54.0f, 0.0f, 0.0f),
                new Vector3(-53.8f, -32.4f, 0.0f),
                new Vector3(-26.6f, -32.4f, 0.0f),
                new Vector3(0.0f, -32.4f, 0.0f),
                new Vector3(27.0f, -32.4f, 0.0f),
                new Vector3(54.0f, -32.4f, 0.0f)
            };
            int index = 0;
            for (; index < resultCards_.Count; ++index)
            {
                GachaCard drop = resultCards_[index];
                int card_id = drop.card_id;
                MCard.One mCard = masterData_.mCard.Get(card_id);

                int no = index + 1;
                uio_gacha_result_.SetTexture(string.Format("dummy_tham{0:00}", no), cardIconTextures_[card_id]);
                uio_gacha_result_.ChangeSpotTag(string.Format("onoff_sd{0:00}", no), (0 < mCard.avatar_id));
                // Tag 3 is set on every pattern_times spot, both for drawn cards and for empty
                // slots.
                const int ONE_TIME = 3;

                if (drop.is_new)
                {
                    GameObject new_eff = Util.InstantiateGameObject(result_new_effect);
                    new_eff.transform.SetParent(result3D_.transform, false);
                    new_eff.transform.eulerAngles = new Vector3(1.0f, 1.0f, 1.0f);
                    new_eff.transform.position = effectPositions[index];
                    Util.SetLayer(new_eff, ConstData.After2DEffectLayerName);
                    resultEffectObjs_.Add(new_eff);
                }

                // 1:R, 2:SR, 3:SSR
                if (2 == mCard.rarity)
                {
                    GameObject ef = Util.InstantiateGameObject(result_sr_effect);
                    ef.transform.SetParent(result3D_.transform, false);
                    ef.transform.eulerAngles = new Vector3(1.0f, 1.0f, 1.0f);
                    ef.transform.position = effectPositions[index];
                    Util.SetLayer(ef, ConstData.After2DEffectLayerName);
                    resultEffectObjs_.Add(ef);
                }
                else if (3 == mCard.rarity)
                {
                    GameObject eff = Util.InstantiateGameObject(result_ssr_effect);
                    eff.transform.SetParent(result3D_.transform, false);
                    eff.transform.eulerAngles = new Vector3(1.0f, 1.0f, 1.0f);
                    eff.transform.position = effectPositions[index];
                    Util.SetLayer(eff, ConstData.After2DEffectLayerName);
                    resultEffectObjs_.Add(eff);
                }
                uio_gacha_result_.ChangeSpotTag(string.Format("pattern_times{0:00}", no), ONE_TIME);
            }
            // The rest of the numbered slots get no texture, no avatar mark and tag 3.
            for (; index <= 10; ++index)
            {
                int no = index + 1;
                uio_gacha_result_.SetTexture(string.Format("dummy_tham{0:00}", no), null);
                uio_gacha_result_.ChangeSpotTag(string.Format("onoff_sd{0:00}", no), 0);
                uio_gacha_result_.ChangeSpotTag(string.Format("pattern_times{0:00}", no), 3);
            }
            // A single-draw goods shows only its price. Otherwise the first goods' price times the
            // lot count is shown beside the bundle price, as on the carousel.
            if (goods.lot_count == 1)
            {
                uio_gacha_result_.ChangeSpotTag("pattern_price", 1, 0);
                uio_gacha_result_.SetNumber("num_price_3", goods.price);
            }
            else
            {
                uio_gacha_result_.ChangeSpotTag("pattern_price", 0, 0);
                int gachaID = gachaGoodsIDDict_[selectGachaID_][0];
                MGachaGoods.One goods2 = masterData_.mGachaGoods.Get(gachaID);
                uio_gacha_result_.SetNumber("num_price_1", goods2.price * goods.lot_count);
                uio_gacha_result_.SetNumber("num_price_2", goods.price);
            }
            uio_gacha_result_.Update();
            resultExec_ = ResultExec.NONE;
        }
        /// <summary>
        /// Destroys the result effects, hides the result camera, 3D root and dialog, and frees its
        /// spot areas.
        /// </summary>
        private void FinishResult()
        {
            Util.DestroyGameObjects(resultEffectObjs_);
            resultCamara_.gameObject.SetActive(false);
            result3D_.SetActive(false);
            uioResultLayer_.gameObject.SetActive(false);
            uio_gacha_result_.ReleaseSpotArea();
            ReleaseResult();
        }
        private void ReleaseResult()
        {
            UIOHelper.Release(resultUIOs_);
            SavingScrollObject.Release(ref resultScrollObj_);
        }

        /// <summary>
        /// 抽選履歴
        /// </summary>
        private IEnumerator HistoryListStep()
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            yield return GachaHistory();
            InitHistoryList();
            while (true)
            {
                if (historyListExec_ != HistoryListExec.NONE)
                {
                    if (historyListExec_ == HistoryListExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (historyListExec_ == HistoryListExec.SELECT)
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        yield return ShowGachaResult(selectViewGachaResult_);
                    }
                    historyListExec_ = HistoryListExec.NONE;
                }
                yield return null;
            }
            FinishHistoryList();
        }
        /// <summary>
        /// 履歴一覧初期化
        /// </summary>
        private void InitHistoryList()
        {
            uioHistoryListLayer_.gameObject.SetActive(true);
            uio_gatcha_history_1_.SetActive(true);
            SetCardLayerActive(false);
            UIOButton leftClose = UIHelper.CreateUIOButton(uio_gatcha_history_1_, "bt_leftclose");
            leftClose.onClick.AddListener(() =>
            {
                historyListExec_ = HistoryListExec.CLOSE;
            });
            UIOButton rightClose = UIHelper.CreateUIOButton(uio_gatcha_history_1_, "bt_rightclose");
            rightClose.onClick.AddListener(() =>
            {
                historyListExec_ = HistoryListExec.CLOSE;
            });

            for (int i = 0; i < 5; ++i)
            {
                // A per-iteration copy is captured by the click lambda, so each button selects its
                // own row.
                int index = i;
                int no = i + 1;
                string spot_name = string.Format("btn_history_{0}", no);
                if (index < history.Count)
                {
                    uio_gatcha_history_1_.ChangeSpotTag(spot_name, 0);

                    History his = history[index];
                    MGachaGoods.One goods = masterData_.mGachaGoods.Get(his.gacha_goods_id);

                    GameObject buttonObj = uio_gatcha_history_1_.CreateSpotObject(spot_name);
                    UIOButton button = UIHelper.CreateUIOButton(buttonObj);
                    // The two pointer callbacks switch the row spot between tags 0 and 1.
                    button.SetPointerFunc(
                    () =>
                    {
                        uio_gatcha_history_1_.ChangeSpotTag(spot_name, 0);
                    },
                    () =>
                    {
                        uio_gatcha_history_1_.ChangeSpotTag(spot_name, 1);
                    });
                    button.onClick.AddListener(() =>
                    {
                        selectViewGachaResult_ = index;
                        historyListExec_ = HistoryListExec.SELECT;
                    });

                    uio_gatcha_history_1_.SetNumber(string.Format("num_year_{0}", no), his.lot_date.Year, 9999);
                    uio_gatcha_history_1_.SetNumber(string.Format("num_month_{0}", no), his.lot_date.Month, 99);
                    uio_gatcha_history_1_.SetNumber(string.Format("num_day_{0}", no), his.lot_date.Day, 99);
                    uio_gatcha_history_1_.SetNumber(string.Format("num_hour_{0}", no), his.lot_date.Hour, 99);
                    uio_gatcha_history_1_.SetNumber(string.Format("num_minute_{0}", no), his.lot_date.Minute, 99);
                    uio_gatcha_history_1_.SetNumber(string.Format("num_second_{0}", no), his.lot_date.Second, 99);

                    uio_gatcha_history_1_.SetText(string.Format("txt_gachaname_{0}", no), goods.name);
                }
                else
                {
                    uio_gatcha_history_1_.ChangeSpotTag(spot_name, 2);
                }
            }

            uio_gatcha_history_1_.Update();
            historyListExec_ = HistoryListExec.NONE;
        }
        /// <summary>
        /// 履歴一覧を削除
        /// </summary>
        private void FinishHistoryList()
        {
            uioHistoryListLayer_.gameObject.SetActive(false);
            uio_gatcha_history_1_.ReleaseSpotArea();
            uio_gatcha_history_1_.SetActive(false);
            SetCardLayerActive(true);
            ReleaseHistoryList();
        }
        /// <summary>
        /// 破棄
        /// </summary>
        private void ReleaseHistoryList()
        {
            cardListOnes_.Clear();
            foreach (var item in historyListTextures_)
            {
                materialData_.ReleaseCardIcon(item.Key);
            }
            historyListTextures_.Clear();
            UIOHelper.Release(historyListUIOs_);
        }

        /// <summary>
        /// １回分のガチャ結果
        /// </summary>
        private IEnumerator ShowGachaResult(int selectViewGachaResult)
        {
            uio_gatcha_history_2_.SetActive(true);
            uio_gatcha_history_1_.SetActive(false);
            bool isRunning = true;
            {
                UIOButton leftClose = UIHelper.CreateUIOButton(uio_gatcha_history_2_, "bt_leftclose");
                leftClose.onClick.AddListener(() =>
                {
                    isRunning = false;
                });
            }
            {
                UIOButton rightClose = UIHelper.CreateUIOButton(uio_gatcha_history_2_, "bt_rightclose");
                rightClose.onClick.AddListener(() =>
                {
                    isRunning = false;
                });
            }

            History one = history[selectViewGachaResult];
            MGachaGoods.One mGachaGoods = masterData_.mGachaGoods.Get(one.gacha_goods_id);
            uio_gatcha_history_2_.SetNumber("num_year", one.lot_date.Year, 9999);
            uio_gatcha_history_2_.SetNumber("num_month", one.lot_date.Month, 99);
            uio_gatcha_history_2_.SetNumber("num_day", one.lot_date.Day, 99);
            uio_gatcha_history_2_.SetNumber("num_hour", one.lot_date.Hour, 99);
            uio_gatcha_history_2_.SetNumber("num_minute", one.lot_date.Minute, 99);
            uio_gatcha_history_2_.SetNumber("num_second", one.lot_date.Second, 99);
            uio_gatcha_history_2_.SetText("txt_gachaname", mGachaGoods.name);

            List<int> autoListIDs_ = new List<int>();
            List<GameObject> autoListObjs_ = new List<GameObject>();
            List<UIOHelper> autoListUIOs_ = new List<UIOHelper>();

            autoListIDs_.Clear();
            autoListObjs_.Clear();
            autoListUIOs_.Clear();
            foreach (History.Drop d in one.drop)
            {
                autoListIDs_.Add(d.card_id);
            }

            UIOHelper dialog = uio_gatcha_history_2_;
            UIO.UIOSpot area = dialog.FindSpot("area_scroll_2");
            UIO.UIOSpot oneSpot = dialog.FindSpot("spot_card_1");
            UIO.UIOSpot twoSpot = dialog.FindSpot("spot_card_2");

            SavingScrollObject autoScrollObj_ = new SavingScrollObject(uioHistoryListLayer_, area.m_width, area.m_height);
            autoScrollObj_.Position(area.m_x, -area.m_y);
            autoScrollObj_.NormalizedPosition(1.0f);
            // The padding is the first card spot's offset inside the scroll area; two extra units
            // are added vertically.
            int paddingX = oneSpot.m_x - area.m_x;
            int paddingY = oneSpot.m_y - area.m_y;
            int spacing = twoSpot.m_y - (oneSpot.m_y + oneSpot.m_height);
            autoScrollObj_.Padding(paddingX, paddingX, paddingY + 2, paddingY + 2);
            autoScrollObj_.Spacing(spacing);

            UIO.UIOSpot ssLeftButtonSpot = dialog.FindSpot("img00004");
            UIO.UIOSpot ssRightButtonSpot = dialog.FindSpot("img00005");
            UIO.UIOSpot ssHandleButtonSpot = dialog.FindSpot("img00006");
            UIO.UIOSpot ssScrollBarSpot = dialog.FindSpot("img00007");
            UIO.UIOSpot ssUpButtonSpot = dialog.FindSpot("img00008");
            UIO.UIOSpot ssDownButtonSpot = dialog.FindSpot("img00009");
            GameObject autoListScrollBarObj_ = UIOHelper.SetScrollBarAuto(uioHistoryListLayer_, dialog.m_uioScene,
                ssLeftButtonSpot, ssRightButtonSpot, ssHandleButtonSpot, ssScrollBarSpot, ssUpButtonSpot, ssDownButtonSpot);
            Scrollbar autoistScrollBar_ = autoListScrollBarObj_.transform.Find("ScrollBar").GetComponent<Scrollbar>();
            ssLeftButtonSpot.m_isEnable = false;
            ssRightButtonSpot.m_isEnable = false;
            ssHandleButtonSpot.m_isEnable = false;
            ssScrollBarSpot.m_isEnable = false;
            ssUpButtonSpot.m_isEnable = false;
            ssDownButtonSpot.m_isEnable = false;

            Dictionary<string, byte[]> archive = uio_gacha_archive_.archive;
            Texture[] textures = uio_gacha_archive_.textures;
            string file_name = "gatcha_history_3.uio";

            // Fills a reused row. index is the row object and count the position in the dropped
            // card list; the name pattern tag is the card's chara_id minus 1.
            SavingScrollItem.SavingScrollItemFunc func = (int index, int count) =>
            {
                GameObject obj = autoListObjs_[index];
                UIOHelper uio = autoListUIOs_[index];
                int listID = autoListIDs_[count];
                MCard.One mCard = masterData_.mCard.Get(listID);
                Texture2D texture = materialData_.GetCardIcon(mCard.card_id);
                uio.SetTexture("dummy_thum", texture);
                uio.SetText("txt_subtitle", mCard.Name());
                uio.ChangeSpotTag("pattern_name", mCard.chara_id - 1);
                uio.SetText("onoff_gachaname", mGachaGoods.name);
            };
            // Seven reused rows serve the whole list; ObjectCommit receives the real number of
            // drops.
            for (int i = 0; i < 7; ++i)
            {
                GameObject obj = new GameObject();
                RectTransform rect = obj.AddComponent<RectTransform>();
                obj.name = (i + 1).ToString();
                UIOHelper uio = UIOHelper.LoadBinary(file_name, archive[file_name], uiCanvasScaler_, rect, uioPrefab_);
                uio.Setup(textures);
                uio.SetScrollPosition(720);
                autoScrollObj_.AddObject(obj, uio.m_width, uio.m_height, func);
                autoListObjs_.Add(obj);
                autoListUIOs_.Add(uio);
            }
            autoScrollObj_.SetScrollBar(autoistScrollBar_);
            autoScrollObj_.ObjectCommit(autoListIDs_.Count());
            uio_gatcha_history_2_.Update();

            while (isRunning)
            {
                yield return null;
            }

            sound_.PlaySe(Sound.SeID.CANCEL);

            uio_gatcha_history_1_.SetActive(true);
            uio_gatcha_history_2_.SetActive(false);
            SavingScrollObject.Release(ref autoScrollObj_);
            autoScrollObj_ = null;
            Util.DestroyGameObject(autoListScrollBarObj_);
            autoListScrollBarObj_ = null;

            UIOHelper.Release(autoListUIOs_);
            yield break;
        }

        /// <summary>
        /// 新しいガチャで得たカードをデッキに入れるかどうか
        /// </summary>
        private IEnumerator DeckStep()
        {
            GameObject obj = SubScene.Create(SubScene.Name.CardDeckMenu);
            CardDeckMenu script = obj.GetComponent<CardDeckMenu>();
            subScenes_.Add(script);

            Util.ControlRenderer2D(gameObject, false);
            yield return script.Drive();
            Util.ControlRenderer2D(gameObject, true);

            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// First phase of a draw. It asks the server to prepare the selected goods, and on success
        /// runs GachaLot with the returned transaction id. gachaResult_ starts as FAILED and
        /// resultCards_ empty, so every error path leaves the draw failed with no cards.
        /// </summary>
        private IEnumerator GachaReady()
        {
            gachaResult_ = GachaResult.FAILED;
            resultCards_.Clear();
            SvrConnect connect = SvrConnect.GachaReady(selectGachaGoodsID_);
            yield return connect.Connect();
            if (SvrConnect.Result.SUCCESSED == connect.result)
            {
                // 成功
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result)
                {
                    Util.Tr("GACHA READY SUCCESSED");
                    string transaction_id = json.getString("transaction_id");
                    yield return GachaLot(transaction_id);
                }
                else if (SvrConnect.GachaResult.OUT_OF_SALE == result)
                {
                    Util.Tr("GACHA READY OUT_OF_SALE");
                    gachaResult_ = GachaResult.RELOAD;
                }
                else
                {
                    // エラー
                    Util.Tr("GACHA READY ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                }
            }
            else
            {
                // エラー
                Util.Tr("GACHA READY FAILED");
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }

        /// <summary>
        /// Second phase of a draw. It sends the goods and transaction id and turns each dropped
        /// card into a GachaCard. For each drop it updates local data: the card is added, any money
        /// bonus is added, and once per draw the goods price is taken from the coin.
        /// </summary>
        private IEnumerator GachaLot(string transaction_id)
        {
            SvrConnect connect = SvrConnect.GachaLot(selectGachaGoodsID_, transaction_id);
            yield return connect.Connect(1);
            if (SvrConnect.Result.SUCCESSED == connect.result)
            {
                // 成功
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result)
                {
                    Util.Tr("GACHA LOT SUCCESSED");
                    JSON2Array jsonArray = json.getJSON2Array("drop_cards");
                    for (int i = 0; i < jsonArray.size(); ++i)
                    {
                        JSON2Object js = jsonArray.getJSON2Object(i);
                        GachaCard add = new GachaCard(js);
                        resultCards_.Add(add);
                        userData_.GetCard(add.card_id);
                        int add_money = js.getInt("money");
                        if (0 < add_money)
                        {
                            userData_.AddMoney(add_money);
                        }
                    }
                    MGachaGoods.One mGachaGoods = masterData_.mGachaGoods.Get(selectGachaGoodsID_);
                    // The coin is reduced by the goods price once for the whole draw, after all
                    // drops are applied, not once per card.
                    userData_.SubCoin(mGachaGoods.price);
                    gachaResult_ = GachaResult.SUCCESSED;
                }
                else if (SvrConnect.GachaResult.OUT_OF_SALE == result)
                {
                    Util.Tr("GACHA LOT OUT_OF_SALE");
                    gachaResult_ = GachaResult.RELOAD;
                }
                else
                {
                    // エラー
                    Util.Tr("GACHA LOT ERROR");
                    // Error codes here are handled by ServerFlag.ConnectError instead of the
                    // dialog used in GachaReady; the result stays FAILED.
                    yield return ServerFlag.ConnectError(result);
                }
            }
            else
            {
                // エラー
                Util.Tr("GACHA LOT FAILED");
                yield return ServerFlag.ConnectError(0);
            }
        }

        /// <summary>
        /// Fetches the draw history. The list is cleared and refilled only on success, so after an
        /// error the history from an earlier fetch is kept.
        /// </summary>
        private IEnumerator GachaHistory()
        {
            SvrConnect connect = SvrConnect.GachaHistory();
            yield return StartCoroutine(connect.Connect());
            if (SvrConnect.Result.SUCCESSED == connect.result)
            {
                // 成功
                JSON2Object json = connect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result)
                {
                    Util.Tr("GACHA HISTORY SUCCESSED");
                    history.Clear();
                    JSON2Array jsonArray = json.getJSON2Array("history");
                    for (int i = 0; i < jsonArray.size(); ++i)
                    {
                        history.Add(new History(jsonArray.getJSON2Object(i)));
                    }
                }
                else
                {
                    // エラー
                    Util.Tr("GACHA HISTORY ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                }
            }
            else
            {
                // エラー
                Util.Tr("GACHA HISTORY FAILED");
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }

        /// <summary>
        /// ダイアログ
        /// </summary>
        private IEnumerator DialogStep(ConstText.DialogText dialogText)
        {
            yield return DialogStep(dialogText.title, dialogText.texts);
        }
        private IEnumerator DialogStep(string title, List<string> texts)
        {
            // Any loading screen is ended first, so the dialog is not hidden behind the loading
            // screen PlayStep starts.
            Root.Get().LoadingEnd();
            GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
            SimpleDialog script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);

            script.SetText(title, texts);
            yield return script.Drive();

            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// Opens the trade dialog and waits for it. Its update callback refreshes the counters on
        /// this screen after each trade.
        /// </summary>
        private IEnumerator TradeDialogStep()
        {
            GameObject obj = SubScene.Create(SubScene.Name.TradeDialog);
            TradeDialog script = obj.GetComponent<TradeDialog>();
            subScenes_.Add(script);
            script.SetUpdateFunc(() =>
            {
                UpdateGachaStatus();
            });

            yield return script.Drive();

            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// Opens the payment dialog. Both the add button and the confirm step use it, and the
        /// counters refresh through the callback.
        /// </summary>
        private IEnumerator PaymentDialogStep()
        {
            GameObject obj = SubScene.Create(SubScene.Name.PaymentDialog);
            PaymentDialog script = obj.GetComponent<PaymentDialog>();
            subScenes_.Add(script);
            script.SetUpdateFunc(() =>
            {
                UpdateGachaStatus();
            });

            yield return script.Drive();

            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        /// <summary>
        /// 廃墟チュートリアル：ガチャ起動イベント
        /// </summary>
        public IEnumerator Tutorial_step_900_1_0()
        {
            LoadUIO();
            // 追加UIO
            uioResultLayer_.gameObject.SetActive(true);
            Dictionary<string, byte[]> archive = uio_gacha_archive_.archive;
            Texture[] textures = uio_gacha_archive_.textures;
            string file_name = "gacha_reset_dialog.uio";
            uio_gacha_reset_dialog_ = UIOHelper.LoadBinary(file_name, archive[file_name], dialogCanvasScaler_, uioResultLayer_, uioPrefab_);
            uio_gacha_reset_dialog_.Setup(textures);
            uioResultLayer_.gameObject.SetActive(false);

            // 廃墟表示設定
            InitGachaSelect();
            uio_gacha_top_1_.ReleaseSpotArea();
            foreach (UIOHelper u in uio_gacha_top_2_)
            {
                u.ReleaseSpotArea();
            }
            foreach (UIOHelper u in uio_gacha_top_3_)
            {
                u.ReleaseSpotArea();
            }
            uio_gacha_top_4_.ReleaseSpotArea();
            uio_gacha_result_.SetActive(false);
            sound_.PlayBgm(Sound.BgmName.GACHA, true);
            yield break;
        }

        /// <summary>
        /// 廃墟チュートリアル：ガチャリセット押下
        /// </summary>
        public IEnumerator Tutorial_step_900_1_1()
        {
            bool isPush = false;
            UIO.UIOSpot spot1 = uio_gacha_top_1_.FindSpot("move_gacha");
            UIO.UIOSpot spot2 = uio_gacha_top_1_.FindSpot("anime_gacha1");
            Vector2 pos = new Vector2(spot2.m_x - spot1.m_x, spot1.m_y - spot2.m_y);
            UIOButton button = UIHelper.CreateUIOButton(uio_gacha_top_2_[1], "btn_gacha_01", 0, 1, false);
            button.GetComponent<RectTransform>().anchoredPosition += pos;
            button.onClick.AddListener(() =>
            {
                isPush = true;
            });
            while (!isPush)
            {
                yield return null;
            }
            sound_.PlaySe(Sound.SeID.OK);
            Util.DestroyGameObject(button.gameObject);
        }

        /// <summary>
        /// カード結果画面
        /// </summary>
        public IEnumerator Tutorial_step_900_2_0(Tutorial.GachaResultCard func)
        {
            MTutorialGachaDrop mGachaDrop = MTutorialGachaDrop.Create();
            int card_id = 0;
            while (true)
            {
                card_id = mGachaDrop.GetRandomCard();
                resultCards_.Clear();
                resultCards_.Add(new GachaCard(card_id));

                Tutorial_LoadCardDropTexture();

                yield return EffectStep();

                // EffectStep leaves the avatar camera and card layer hidden, so they are shown
                // again before the dialog.
                avatarCamera_.gameObject.SetActive(true);
                SetCardLayerActive(true);

                bool isOk = false;
                yield return Tutorial_ResultStep(card_id, () => {
                    isOk = true;
                });
                if (isOk)
                {
                    break;
                }
            }
            func(card_id);
        }
        /// <summary>
        /// Releases the previous roll's textures first, because the loop can roll many times. It
        /// then loads the cut-in and large image for the drawn card.
        /// </summary>
        private void Tutorial_LoadCardDropTexture()
        {
            ReleaseCardDropTexture();
            foreach (GachaCard one in resultCards_)
            {
                int card_id = one.card_id;
                if (!cardCutinTextures_.ContainsKey(card_id))
                {
                    cardCutinTextures_[card_id] = Util.Texture2DToSprite(materialData_.GetCardCutin(card_id));
                }
                if (!cardLargeTextures_.ContainsKey(card_id))
                {
                    cardLargeTextures_[card_id] = materialData_.GetCardImageLarge(card_id);
                }
            }
        }
        /// <summary>
        /// Shows the drawn card's large image and name with two buttons. Both end the wait, but
        /// only OK calls ok, so "one more" leaves the caller's flag false and it rolls again.
        /// </summary>
        private IEnumerator Tutorial_ResultStep(int card_id, SimpleFunc ok)
        {
            UIOHelper uio = uio_gacha_reset_dialog_;
            uioResultLayer_.gameObject.SetActive(true);

            MCard.One mCard = masterData_.mCard.Get(card_id);
            uio.SetTexture("dummy_thumbnail", cardLargeTextures_[card_id]);
            uio.SetText("txt_card_name", mCard.Name());

            bool push = false;

            uio.ChangeSpotTag("btn_ctl_onemore", 0);
            {
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_onemore");
                button.onClick.AddListener(() =>
                {
                    push = true;
                });
            }

            uio.ChangeSpotTag("btn_ctl_ok", 0);
            {
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_ok");
                button.onClick.AddListener(() =>
                {
                    push = true;
                    ok();
                });
            }

            uio.Update();
            while (!push)
            {
                yield return null;
            }
            sound_.PlaySe(Sound.SeID.BUTTON);
            uio.ReleaseSpotArea();
            uioResultLayer_.gameObject.SetActive(false);
        }
    }
}
