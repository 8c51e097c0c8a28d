/*
 * Shows the daily login-bonus screen on top of whatever cameras are already present. Drive first
 * runs Check, which reads the pending bonus id and day from user data and accepts it only for a
 * day from 1 to 5 with master prizes for all five days. It then builds the layout through LoadUIO
 * and runs TopStep. TopStep calls InitTop, which fills the five day slots, today's character,
 * event art, background and voice, plays the stamp effect and arms the touch layer, then waits
 * until a touch sets topExec_ to CLOSE. The pending bonus is removed once Check fails or the
 * screen closes. Every icon, texture and voice acquired is recorded so that ReleaseMaterial can
 * return it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
    public class LoginBonus : SubScene
    {
        /// <summary>
        /// Set by the touch-layer listener and polled by TopStep.
        /// </summary>
        enum TopExec
        {
            NONE,
            CLOSE,
        }

        private MasterData masterData_;
        private MaterialData materialData_;
        private UserData userData_;
        private Sound sound_;

        /// <summary>
        /// Both are filled by IsExistLoginBonus through ref parameters; day_ is the 1-based day
        /// being rewarded today.
        /// </summary>
        private int loginbonus_id_ = 0;
        private int day_ = 0;
        /// <summary>
        /// Prizes keyed by day number, 1 to 5, for the current bonus id.
        /// </summary>
        private Dictionary<int, MLoginBonusPrize.One> loginbonusItems_;
        private MLoginBonusPrize.One todayItem_;

        private UnityEngine.UI.CanvasScaler uiCanvasScaler_;
        private RectTransform uioTopLayer_;
        private RectTransform touchLayer_;
        private Transform effectTf_;
        private GameObject uioPrefab_;
        private Sprite defaultSprite_;
        private UIOZipArchive uio_loginbonus_archive_;
        private UIOHelper uio_loginbonus_;
        private Camera bgCamera_;
        private Camera bgEffectCamera_;
        private RectTransform bgRect_;
        private Transform bgEffectTf_;
        private TopExec topExec_;
        /// <summary>
        /// Each (material type, id) pair fetched through materialData_, so ReleaseMaterial can hand
        /// them back with ReleaseTypeValue; fallback default-sprite textures are not added.
        /// </summary>
        private List<KeyValuePair<MaterialData.Type, int>> stampIocns_ = new List<KeyValuePair<MaterialData.Type, int>>();
        /// <summary>
        /// Textures made for the UIO dummy_bg spot; bgTexture_ holds those made for the background
        /// RawImage.
        /// </summary>
        private List<Texture> uioBgTexture_ = new List<Texture>();
        /// <summary>
        /// Character and voice id of the loaded story voice; (0, 0) means none was loaded, so
        /// playback and release are skipped.
        /// </summary>
        private KeyValuePair<int, int> voicePair_ = new KeyValuePair<int, int>(0, 0);
        private List<Texture2D> bgTexture_ = new List<Texture2D>();

        //============================================================
        // Unity Default
        //============================================================
        private void Awake()
        {
            if (false == Root.IsRootBoot())
            {
                Root.RootBoot();
                return;
            }

            masterData_ = MasterData.Get();
            materialData_ = MaterialData.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();

            Transform cameraTf = transform.Find("Camera");
            // Every camera's depth is shifted by the same value from Util.LargestCameraDepth,
            // which keeps the prefab's order among these four cameras.
            float cameraDepth = Util.LargestCameraDepth();
            Rect viewPort = Util.ScreenViewPort();

            bgCamera_ = cameraTf.Find("BgCamera").GetComponent<Camera>();
            bgCamera_.depth += cameraDepth;
            bgCamera_.rect = viewPort;
            bgEffectCamera_ = cameraTf.Find("BgEffectCamera").GetComponent<Camera>();
            bgEffectCamera_.depth += cameraDepth;
            bgEffectCamera_.rect = viewPort;

            Camera uiCamera = cameraTf.Find("UICamera").GetComponent<Camera>();
            uiCamera.depth += cameraDepth;
            uiCamera.rect = viewPort;
            Camera effectCamera = cameraTf.Find("EffectCamera").GetComponent<Camera>();
            effectCamera.depth += cameraDepth;
            effectCamera.rect = viewPort;

            bgRect_ = transform.Find("BgCanvas/RectMask/Bg").GetComponent<RectTransform>();
            bgEffectTf_ = transform.Find("BgEffect");
            // Hidden until InitTop falls back to the default background, the only case that
            // enables it.
            bgEffectTf_.gameObject.SetActive(false);

            Transform uiCanvasTf = transform.Find("UICanvas");
            uiCanvasScaler_ = uiCanvasTf.GetComponent<UnityEngine.UI.CanvasScaler>();
            Transform uiMaskTf = uiCanvasTf.Find("RectMask");
            uioTopLayer_ = uiMaskTf.Find("UIOTopLayer").GetComponent<RectTransform>();
            touchLayer_ = uiMaskTf.Find("TouchLayer").GetComponent<RectTransform>();

            effectTf_ = transform.Find("Effect");
            effectTf_.gameObject.SetActive(false);
        }

        public override void Release()
        {
            ReleaseUIO();
            ReleaseMaterial();
        }

        public override IEnumerator Drive()
        {
            // When Check fails nothing is loaded or shown, and the pending bonus is still removed
            // below.
            if (Check())
            {
                if (LoadUIO() == false)
                {
                    yield break;
                }
                yield return TopStep();
            }
            // Reached after the screen is closed or when Check fails.
            userData_.RemoveLoginBonus();
        }

        private bool Check()
        {
            if (userData_.IsExistLoginBonus(ref loginbonus_id_, ref day_) == false)
            {
                return false;
            }

            // Days outside 1 to 5 are rejected because the screen has five slots and InitTop
            // indexes its five-entry position table with day_ - 1.
            if (day_ < 1 || 5 < day_)
            {
                return false;
            }
            loginbonusItems_ = masterData_.mLoginBonusPrize.Items(loginbonus_id_);
            if (loginbonusItems_ == null)
            {
                return false;
            }

            // All five days must be present because InitTop reads every one of them, not just
            // today's.
            for (int index = 1; index <= 5; index++)
            {
                if (loginbonusItems_.ContainsKey(index) == false)
                {
                    return false;
                }
            }

            todayItem_ = loginbonusItems_[day_]; 
            return true;
        }

        private bool LoadUIO()
        {
            uio_loginbonus_archive_ = UIOZipDataHolder.CreateLoginBonus();
            Dictionary<string, byte[]> archive = uio_loginbonus_archive_.archive;
            Texture[] textures = uio_loginbonus_archive_.textures;
            uioPrefab_ = UIOHelper.UIOPrefab();
            defaultSprite_ = Util.LoadDefaultSprite();

            string name = "loginbounus.uio";
            // The Dictionary indexer throws KeyNotFoundException if the archive lacks this file
            // name.
            uio_loginbonus_ = UIOHelper.LoadBinary(name, archive[name], uiCanvasScaler_, uioTopLayer_, uioPrefab_, false);
            uio_loginbonus_.Setup(textures);
            uio_loginbonus_.ChangeSpotTag("move_bounus", 1, 0, true);
            // Applies the tag change just made to the move_bounus spot.
            uio_loginbonus_.Update();

            return true;
        }

        private void SetActiveBgEffect(bool isActive)
        {
            bgCamera_.gameObject.SetActive(isActive);
            bgEffectCamera_.gameObject.SetActive(isActive);
            bgRect_.gameObject.SetActive(isActive);
            bgEffectTf_.gameObject.SetActive(isActive);
        }

        private void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_loginbonus_);
        }

        /// <summary>
        /// Polls topExec_ once per frame: CLOSE ends the step, and any other non-NONE value is
        /// reset to NONE.
        /// </summary>
        IEnumerator TopStep()
        {
            yield return InitTop();
            while (true)
            {
                if (topExec_ != TopExec.NONE)
                {
                    if (topExec_ == TopExec.CLOSE)
                    {
                        break;
                    }
                    topExec_ = TopExec.NONE;
                }
                yield return null;
            }

            yield break;
        }

        IEnumerator InitTop()
        {
            //============================================================
            // スポット変更
            if(string.Empty != todayItem_.bg_id)
            {
                Texture2D bgTexture = Util.CreateTexture2DCache(FileName.BgImg(todayItem_.bg_id), FilterMode.Bilinear);
                uio_loginbonus_.SetTexture("dummy_bg", bgTexture);
                uioBgTexture_.Add(bgTexture);
            }
            else
            {
                Texture2D texture = Util.CreateTexture2D(Util.LoadCacheFile(FileName.UIOBg(FileName.UIO_LoginBonus)), FilterMode.Bilinear);
                UnityEngine.UI.RawImage srcImage = bgRect_.GetComponent<UnityEngine.UI.RawImage>();
                srcImage.texture = texture;
                bgTexture_.Add(texture);
                bgEffectTf_.gameObject.SetActive(true);
            }
            // Icon spots for days 1 to 5, in day order.
            string[] item_texture_spot = {
                "img00003",
                "img00008",
                "img00010",
                "img00012",
                "img00014", };
            //============================================================
            // 各日の配置物
            for (int i = 0; i < 5; i++)
            {
                int index = i + 1;
                MLoginBonusPrize.One item = loginbonusItems_[index];
                Texture itemTexture = null;
                // お金
                if (0 < item.money)
                {
                    itemTexture = materialData_.GetCommonIcon(masterData_.mUtility.money_icon);
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CommonIcon, masterData_.mUtility.money_icon));
                }
                else if (0 < item.dia)
                {
                    itemTexture = materialData_.GetCommonIcon(masterData_.mUtility.dia_icon);
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CommonIcon, masterData_.mUtility.dia_icon));
                }
                else if (0 < item.interior_id)
                {
                    MInterior.One interiorOne = masterData_.mInterior.Get(item.interior_id);
                    // The interior icon is looked up by the interior's model id, not the interior
                    // id.
                    int icon = interiorOne.model_id;
                    itemTexture = materialData_.GetInteriorIcon(icon);
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.InteriorIcon, icon));
                }
                else if (0 < item.card_id)
                {
                    itemTexture = materialData_.GetCardIcon(item.card_id);
                    // A missing card icon falls back to the default sprite, which is not recorded
                    // so it is not released later.
                    if (null != itemTexture)
                    {
                        stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CardIcon, item.card_id));
                    }
                    else
                    {
                        itemTexture = defaultSprite_.texture;
                    }
                }
                else if (0 < item.avatar_id)
                {
                    itemTexture = materialData_.GetAvatarIcon(item.avatar_id);
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.AvatarIcon, item.avatar_id));
                }
                uio_loginbonus_.SetTexture(item_texture_spot[i], itemTexture);
                uio_loginbonus_.ChangeSpotTag(string.Format("pattern_bounu_{0}", index), 0, 0, true);
                // Days before today get tag 2 and the rest 0; e.g. with day_ = 3, days 1 and 2 get
                // 2, day 3 is set to 1 after the effect, and days 4 and 5 stay 0.
                uio_loginbonus_.ChangeSpotTag(string.Format("pattern_get_{0}", index), index < day_ ? 2 : 0, 0, true);
            }

            // 本日のカードカットイン
            {
                Texture texture = materialData_.GetCardCutin(todayItem_.chara_card_id);
                if (null != texture)
                {
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.CardCutin, todayItem_.chara_card_id));
                }
                else
                {
                    texture = defaultSprite_.texture;
                }
                uio_loginbonus_.SetTexture("dummy_chara", texture);
            }
            // 本日の演出
            {
                Texture texture = materialData_.GetLoginBonusEvent(todayItem_.event_id);
                if (null != texture)
                {
                    stampIocns_.Add(new KeyValuePair<MaterialData.Type, int>(MaterialData.Type.LoginBonusEvent, todayItem_.event_id));
                }
                else
                {
                    texture = defaultSprite_.texture;
                }
                uio_loginbonus_.SetTexture("dummy_event", texture);
            }
            // The layout stays hidden while the voice loads and is shown again after.
            uio_loginbonus_.SetActive(false);

            //============================================================
            // ボイス
            if (0 < todayItem_.voice_chara_id && 0 < todayItem_.voice_id)
            {
                yield return StartCoroutine(sound_.LoadStoryVoice(todayItem_.voice_chara_id, todayItem_.voice_id));
                // Recorded only after loading finishes, so release and playback apply only to a
                // voice that was loaded.
                voicePair_ = new KeyValuePair<int, int>(todayItem_.voice_chara_id, todayItem_.voice_id);
            }

            uio_loginbonus_.SetActive(true);
            uio_loginbonus_.ChangeSpotTag(string.Format("pattern_bounu_{0}", day_), 1, 0, true);

            // 演出開始
            float[] pos_x = { -6.2f, -3.1f, 0.0f, 3.25f, 6.5f, };
            // day_ picks the effect's x position, e.g. day 1 gives -6.2 and day 5 gives 6.5; Check
            // keeps day_ within 1 to 5, so the index is 0 to 4.
            effectTf_.position = new Vector3(pos_x[day_ - 1], 0, 0);
            effectTf_.gameObject.SetActive(true);
            // The stamp tag, sound effect and voice follow the effect after half a second.
            yield return new WaitForSeconds(0.5f);

            uio_loginbonus_.ChangeSpotTag(string.Format("pattern_get_{0}", day_), 1, 0, true);
            sound_.PlaySe(Sound.SeName.LVUP);
            if (0 < voicePair_.Key && 0 < voicePair_.Value)
            {
                sound_.PlayStoryVoice(voicePair_.Key, voicePair_.Value);
            }

            // ログインボーナスを閉じる
            UnityEngine.UI.Button onTouch = touchLayer_.GetComponent<UnityEngine.UI.Button>();
            // Clearing first keeps listeners from stacking on the same button if InitTop runs
            // again.
            onTouch.onClick.RemoveAllListeners();
            onTouch.onClick.AddListener(() =>
            {
                topExec_ = TopExec.CLOSE;
            });

            // Reset after the listener is attached, so only a touch from here on closes the
            // screen.
            topExec_ = TopExec.NONE;
        }


        //============================================================
        // 解放
        //============================================================
        private void ReleaseMaterial()
        {
            // Returns everything recorded while building the screen; the voice is released only if
            // voicePair_ was set after loading.
            materialData_.ReleaseTypeValue(stampIocns_);
            UIHelper.ReleaseTextures(uioBgTexture_);
            UIHelper.ReleaseTextures(bgTexture_);
            if(0 < voicePair_.Key && 0 < voicePair_.Value)
            {
                sound_.ReleaseStoryVoice(voicePair_.Key, voicePair_.Value);
            }
        }

    }
}
