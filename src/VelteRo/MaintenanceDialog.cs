/*
 * Shows a modal notice for maintenance or a required version update. A caller sets the mode and
 * text through SetInit before running Drive. Drive loads the layout, and MainStep plays the open
 * sound and calls InitMain, which fills up to ten text lines and wires the buttons for the mode.
 * MainStep then polls main_exec_ every frame: close and title end the dialog, the store button
 * opens the store URL, and the Twitter button runs a NoticeDialog web view and waits for it.
 * Release drops the layout and releases the sub-scenes in subScenes_.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace VelteRo
{
    public class MaintenanceDialog : SubScene
    {
        public enum Mode
        {
            MAINTENAUNCE,
            VERSION_UP,
        }

        /// <summary>
        /// Written by the button listeners and read, then reset to NONE, by MainStep.
        /// </summary>
        private enum MainExec
        {
            NONE,
            CLOSE,
            JUMP_STORE,
            JUMP_TITLE,
            JUMP_TWITTER,
        }

        private List<SubScene> subScenes_ = new List<SubScene>();
        private Sound sound_;

        private UnityEngine.UI.CanvasScaler ui_canvas_scaler_;
        private RectTransform uio_dialog_rect_;
        private UIOZipArchive uio_maintenance_archive_;
        private UIOHelper uio_maintenance_;

        private Mode mode_;
        /// <summary>
        /// Lines shown in the text spots txt00001 to txt00010; any beyond ten are not shown.
        /// </summary>
        private List<string> texts_ = new List<string>();
        private MainExec main_exec_;

        private void ReleaseSubScenes()
        {
            SubScene.ReleaseSubScene(subScenes_);
        }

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

            sound_ = Sound.Get();
            
            Transform camera_tf = transform.Find("Camera");
            float camera_depth = Util.LargestCameraDepth();
            Rect viewport = Util.ScreenViewPort();
            Camera ui_camera = camera_tf.Find("UICamera").GetComponent<Camera>();
            ui_camera.depth += camera_depth;
            ui_camera.rect = viewport;

            Transform ui_canvas_tf = transform.Find("UICanvas");
            ui_canvas_scaler_ = ui_canvas_tf.GetComponent<UnityEngine.UI.CanvasScaler>();
            Transform ui_mask_tf = ui_canvas_tf.Find("RectMask");
            uio_dialog_rect_ = ui_mask_tf.Find("UIO_Dialog").GetComponent<RectTransform>();
        }

        public override void Release()
        {
            ReleaseUIO();
            ReleaseSubScenes();
        }

        public override IEnumerator Drive()
        {
            // If the maintenance archive cannot be created, Drive ends without showing anything.
            if (LoadUIO() == false)
            {
                yield break;
            }
            yield return MainStep();
        }

        /// <summary>
        /// Must run before Drive, since InitMain reads mode_ and texts_; without it mode_ is
        /// MAINTENAUNCE, the enum's zero value. The string is split on '|', so "A|B|C" becomes
        /// three lines.
        /// </summary>
        public void SetInit(Mode mode, string texts)
        {
            mode_ = mode;
            texts_ = new List<string>(texts.Split(new char[] { '|' }));
        }
        public void SetInit(Mode mode, List<string> texts)
        {
            mode_ = mode;
            // The list is kept by reference, so caller changes made before InitMain runs are
            // shown.
            texts_ = texts;
        }
        private bool LoadUIO()
        {
            uio_maintenance_archive_ = UIOZipDataHolder.CreateMaintenance();
            if (uio_maintenance_archive_ == null)
            {
                return false;
            }
            Dictionary<string, byte[]> archive = uio_maintenance_archive_.archive;
            Texture[] textures = uio_maintenance_archive_.textures;
            GameObject uioPrefab = UIOHelper.UIOPrefab();

            string name = "maintenance.uio";
            uio_maintenance_ = UIOHelper.LoadBinary(name, archive[name], ui_canvas_scaler_, uio_dialog_rect_, uioPrefab, false);
            uio_maintenance_.Setup(textures);

            return true;
        }

        private void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_maintenance_);
        }

        IEnumerator MainStep()
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            InitMain();

            while (true)
            {
                if (main_exec_ != MainExec.NONE)
                {
                    if (main_exec_ == MainExec.CLOSE)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    // JUMP_STORE opens the store and keeps the dialog open, while JUMP_TITLE ends
                    // the loop like CLOSE but with the button sound.
                    if (main_exec_ == MainExec.JUMP_STORE)
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        Util.OpenURL(WebURL.Store);
                    }
                    else if (main_exec_ == MainExec.JUMP_TITLE)
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        break;
                    }
                    else if (main_exec_ == MainExec.JUMP_TWITTER)
                    {
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        // The web view is run to completion inside the loop, and main_exec_ is
                        // reset afterward, so a button pressed while it is open is dropped.
                        yield return WebViewStep("公式Twitter", WebURL.OfficialTwitter);
                    }
                    main_exec_ = MainExec.NONE;
                }
                yield return null;
            }
        }

        private void InitMain()
        {
            uio_maintenance_.ChangeSpotTag("btn_ctl_title", 0, 0, true);
            int i = 0;
            // The first loop fills up to ten lines; the second clears the remaining spots, e.g.
            // two texts fill txt00001 and txt00002 and blank txt00003 to txt00010.
            for (; i < texts_.Count && i < 10; i++)
            {
                uio_maintenance_.SetText(string.Format("txt{0:00000}", i + 1), texts_[i]);
            }
            for (; i < 10; i++)
            {
                uio_maintenance_.SetText(string.Format("txt{0:00000}", i + 1), string.Empty);
            }

            // Both the left and right close buttons end the dialog the same way.
            UIOButton close1 = UIHelper.CreateUIOButton(uio_maintenance_, "bt_leftclose", 0, 1, true);
            close1.onClick.AddListener(() =>
            {
                main_exec_ = MainExec.CLOSE;
            });
            UIOButton close2 = UIHelper.CreateUIOButton(uio_maintenance_, "bt_rightclose", 0, 1, true);
            close2.onClick.AddListener(() =>
            {
                main_exec_ = MainExec.CLOSE;
            });

            // Version-up mode shows the store button and wires it to JUMP_STORE; maintenance mode
            // wires the title button to JUMP_TITLE.
            if (mode_ == Mode.VERSION_UP)
            {
                uio_maintenance_.ChangeSpotTag("title_ctl", 1, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl", 0, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl_store", 0, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl_title", 2, 0, true);
                UIOButton btn_ctl_store = UIHelper.CreateUIOButton(uio_maintenance_, "btn_ctl_store", 0, 1, true);
                btn_ctl_store.onClick.AddListener(() =>
                {
                    main_exec_ = MainExec.JUMP_STORE;
                });
            }
            else
            {
                uio_maintenance_.ChangeSpotTag("title_ctl", 0, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl", 1, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl_store", 2, 0, true);
                uio_maintenance_.ChangeSpotTag("btn_ctl_title", 0, 0, true);
                UIOButton btn_ctl_title = UIHelper.CreateUIOButton(uio_maintenance_, "btn_ctl_title", 0, 1, true);
                btn_ctl_title.onClick.AddListener(() =>
                {
                    main_exec_ = MainExec.JUMP_TITLE;
                });
            }

            uio_maintenance_.ChangeSpotTag("btn_ctl_r", 0, 0, true);
            UIOButton btn_ctl_r = UIHelper.CreateUIOButton(uio_maintenance_, "btn_ctl_r", 0, 1, true);
            btn_ctl_r.onClick.AddListener(() =>
            {
                main_exec_ = MainExec.JUMP_TWITTER;
            });

            // Applies all the tag and text changes made above to the layout.
            uio_maintenance_.Update();
            // Clears any value left from before, so the loop starts with no pending action.
            main_exec_ = MainExec.NONE;
        }

        private IEnumerator WebViewStep(string title, string url)
        {
            // A NoticeDialog is created with the given title and URL, driven until it finishes,
            // then released.
            GameObject obj = Create(Name.NoticeDialog);
            NoticeDialog script = obj.GetComponent<NoticeDialog>();
            script.SetTitle(title).SetURL(url);
            yield return script.Drive();
            ReleaseSubScene(script);
            subScenes_.Remove(script);
        }
    }
}
