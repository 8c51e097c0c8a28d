/*
 * Shows a loading overlay whose UIO layout and visible parts depend on the requested loading type.
 * Awake resolves the cameras, canvases and layers and hides the background and effect objects.
 * StartLoading records the type and rebuilds the layout through LoadUIO, which turns on only the
 * objects that type needs. Callers then push progress and advice text through SetPercent and
 * SetText. In UPDATE mode, Update counts down time_ and calls SetUpdateImage to show a new random
 * master-data entry, whose image textures are cached in loadingImage_ until Release returns them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
    public class Loading : SubScene
    {
        /// <summary>
        /// SHORT and LONG show the foreground effect layer; UPDATE shows the background, background
        /// effect and their cameras and rotates images over time.
        /// </summary>
        public enum LoadingType
        {
            SHORT,
            LONG,
            UPDATE,
        }
        private MasterData masterData_;
        private MaterialData materialData_;
        private Camera bgCamera_;
        private Camera bgEffectCamera_;
        private UnityEngine.UI.CanvasScaler uiCanvasScaler_;
        private GameObject uioPrefab_;
        private Sprite defaultSprite_;
        private RectTransform uio_loading_layer_;
        private UIOZipArchive uio_loading_archive_;
        private UIOHelper uio_loading_;
        private Texture[] uio_textures_;
        /// <summary>
        /// Seconds left before UPDATE mode shows the next image; SetUpdateImage sets it from the
        /// entry's second value.
        /// </summary>
        private float time_;
        /// <summary>
        /// Set true only at the end of a successful LoadUIO and false by Release; Update does
        /// nothing while it is false.
        /// </summary>
        private bool isExist_;
        private RectTransform bgRect_;
        private GameObject bgEffectObj_;
        private GameObject effectObj_;
        private LoadingType loadingType_;
        /// <summary>
        /// Loading image textures keyed by image id, fetched once per id so repeated picks reuse
        /// the same texture.
        /// </summary>
        private Dictionary<int, Texture> loadingImage_ = new Dictionary<int, Texture>();

        /// <summary>
        /// Entry shown last; its image id is passed to Random when picking the next entry.
        /// </summary>
        private MLoading.One lastLoading_;

        private void Awake()
        {
            // Without a booted root, the boot is started and every field stays unassigned.
            if (false == Root.IsRootBoot())
            {
                Root.RootBoot();
                return;
            }

            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();

            Transform cameraTf = transform.Find("Camera");
            // All four cameras share the same viewport rect.
            Rect viewPort = Util.ScreenViewPort();
            bgCamera_ = cameraTf.Find("BgCamera").GetComponent<Camera>();
            bgCamera_.rect = viewPort;
            bgEffectCamera_ = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
            bgEffectCamera_.rect = viewPort;
            Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
            uiCamera.rect = viewPort;
            Camera effectCamera = cameraTf.Find("EffectCamera").GetComponent<Camera>();
            effectCamera.rect = viewPort;

            Transform bgCanvasTf = transform.Find("BgCanvas");
            Transform bgMaskTf = bgCanvasTf.Find("RectMask");
            bgRect_ = bgMaskTf.Find("Bg").GetComponent<RectTransform>();
            bgEffectObj_ = transform.Find("BgEffect").gameObject;
            Transform uiCanvasTf = transform.Find("UICanvas");
            uiCanvasScaler_ = uiCanvasTf.GetComponent<UnityEngine.UI.CanvasScaler>();
            Transform uiMaskTf = uiCanvasTf.Find("RectMask");
            uio_loading_layer_ = uiMaskTf.Find("UIO_Loading").GetComponent<RectTransform>();
            effectObj_ = transform.Find("Effect").gameObject;

            // Everything type-specific starts hidden; LoadUIO enables only what the chosen type
            // uses.
            bgCamera_.gameObject.SetActive(false);
            bgEffectCamera_.gameObject.SetActive(false);
            bgRect_.gameObject.SetActive(false);
            bgEffectObj_.SetActive(false);
            effectObj_.SetActive(false);

            isExist_ = false;
        }

        public override void Release()
        {
            isExist_ = false;

            ReleaseUIO();
            ReleaseLoadingImage();
        }

        /// <summary>
        /// Ends at once; the display is driven by StartLoading, SetPercent, SetText and Update
        /// instead.
        /// </summary>
        IEnumerator Drive()
        {
            yield break;
        }

        public void StartLoading(LoadingType type)
        {
            loadingType_ = type;
            LoadUIO();
        }

        private void LoadUIO()
        {
            // Releasing first lets StartLoading be called again: the old layout is dropped and the
            // background and effect objects turned on by the previous type are hidden.
            ReleaseUIO();

            uio_loading_archive_ = UIOZipDataHolder.CreateLoading();
            Dictionary<string, byte[]> archive = uio_loading_archive_.archive;
            Texture[] textures = uio_loading_archive_.textures;
            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();

            string name;
            if (loadingType_ == LoadingType.SHORT)
            {
                name = "loading_1.uio";
                effectObj_.SetActive(true);
            }
            else if (loadingType_ == LoadingType.LONG)
            {
                name = "loading_2.uio";
                effectObj_.SetActive(true);
            }
            else if (loadingType_ == LoadingType.UPDATE)
            {
                name = "loading_3.uio";
                bgRect_.gameObject.SetActive(true);
                bgEffectObj_.SetActive(true);
                bgCamera_.gameObject.SetActive(true);
                bgEffectCamera_.gameObject.SetActive(true);
            }
            else
            {
                // For an unknown type no layout is built and isExist_ is left unchanged.
                return;
            }
            // The Dictionary indexer throws KeyNotFoundException if the archive has no entry with
            // this file name.
            uio_loading_ = UIOHelper.LoadBinary(name, archive[name], uiCanvasScaler_, uio_loading_layer_, uioPrefab_, false);
            uio_loading_.Setup(textures);
            SetPercent(0);

            if (loadingType_ == LoadingType.UPDATE)
            {
                // Only UPDATE mode picks its first image here; Update picks the later ones as
                // time_ runs out.
                SetUpdateImage();
            }

            isExist_ = true;
        }

        private void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_loading_);
            if (uio_loading_archive_ == null && uio_textures_ != null)
            {
                UIHelper.ReleaseTextures(ref uio_textures_);
                uio_textures_ = null;
            }

            bgRect_.gameObject.SetActive(false);
            bgEffectObj_.SetActive(false);
            effectObj_.SetActive(false);
        }

        private void ReleaseLoadingImage()
        {
            foreach(var icon in loadingImage_)
            {
                // Each cached id was fetched once in SetUpdateImage, so each is released with a
                // count of 1.
                materialData_.ReleaseLoadingImage(icon.Key, 1);
            }
            loadingImage_.Clear();
        }

        public void SetPercent(int per)
        {
            // Ignored until StartLoading has built a layout.
            if (uio_loading_ == null)
            {
                return;
            }
            
            uio_loading_.SetNumber("num_loading_per", per);
            UIO.UIOSpot spot = uio_loading_.FindSpot("download_bar");
            if (spot != null)
            {
                // The percentage is used directly as the bar's animation frame, e.g. 40 shows
                // frame 40, and animation is stopped so that frame stays.
                spot.m_frame = per;
                spot.m_isAnimation = false;
            }
        }

        public void SetText(string text)
        {
            // Text is split on '|': "A|B" puts A in txt_advice_02 and B in txt_advice_01, parts
            // after the second are dropped, and text without '|' goes wholly to txt_advice_02 with
            // txt_advice_01 cleared.
            string[] res = text.Split(new char[]{ '|' });
            if (1 < res.Length)
            {
                uio_loading_.SetText("txt_advice_02", res[0]);
                uio_loading_.SetText("txt_advice_01", res[1]);
            }
            else if (0 < res.Length)
            {
                uio_loading_.SetText("txt_advice_02", res[0]);
                uio_loading_.SetText("txt_advice_01", string.Empty);
            }
            else
            {
                uio_loading_.SetText("txt_advice_02", text);
                uio_loading_.SetText("txt_advice_01", string.Empty);
            }
        }

        private void SetUpdateImage()
        {
            MLoading.One one = null;
            if (lastLoading_ != null)
            {
                one = masterData_.mLoading.Random(lastLoading_.image);
            }
            else
            {
                one = masterData_.mLoading.Random();
            }
            // With no entry, the current image stays and time_ is unchanged, so while time_ is at
            // or below zero Update retries every frame.
            if (one == null)
            {
                return;
            }
            if (loadingImage_.ContainsKey(one.image) == false)
            {
                Texture2D texture = materialData_.GetLoadingImage(one.image);
                loadingImage_[one.image] = texture;
            }
            uio_loading_.SetTexture("dummy_3d", loadingImage_[one.image]);
            SetText(one.text);
            // The entry's second value sets how long this image stays before Update picks the next
            // one.
            time_ = one.second;

            lastLoading_ = one;
        }

        private void Update()
        {
            if (isExist_ && loadingType_ == LoadingType.UPDATE)
            {
                // Counts down by frame time; once it reaches zero the next image is shown and
                // time_ is refilled.
                time_ -= Time.deltaTime;
                if (time_ <= 0.0f)
                {
                    SetUpdateImage();
                }
            }
        }
    }
}
