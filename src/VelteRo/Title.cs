/*
 * Runs the title scene as one chain of coroutines. Awake sets up the cameras and scene objects,
 * and Start applies the audio volumes and launches Drive. Drive then waits for a push token and
 * the splash screen, checks the version and logs in, and shows the title menu. When the account
 * needs it, it also runs the first-time terms and name-entry dialogs before it fades out and
 * requests the next scene. Each step reports its outcome through callbacks that flip local bools,
 * and the caller uses those bools to retry through goto labels. Button listeners talk to the
 * waiting loops through captured locals or the cacheExec_ and inheritingExec_ fields, which are
 * polled once per frame, and server replies are written into the shared UserData, whose
 * tutorialStep decides whether name entry runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System.IO;
using Firebase.Messaging;
using jp_co_norterix_data;
using UIOSpot = UIO.UIOSpot;

namespace VelteRo
{
    /// <summary>
    /// The UIO helpers and the archive loaded here belong to this scene and are freed in Release.
    /// The three tutorial helpers exist only after LoadTutorialUIO has run at least once.
    /// </summary>
    public class Title : SceneBase
    {
        enum CONNECT_STAT
        {
            SUCCESSED,
            FAILED,
            ERROR,
        }

        /// <summary>
        /// These cached singletons are set in Awake, and only after the root boot check passes;
        /// Start and Drive use them without null checks.
        /// </summary>
        Root root_;
        UserData userData_;
        Sound sound_;

        GameObject swfObj_;
        GameObject effectObj_;
        Image fadeImage_;

        RectTransform uioTitleRect_;
        RectTransform uioDialogRect_;
        RectTransform uioTutorialDialogRect_;
        CanvasScaler uiCanvasScaler_;
        /// <summary>
        /// Holds the named .uio entries and the texture set that every helper here is built from,
        /// so LoadUIO must fill it before LoadTutorialUIO reads it.
        /// </summary>
        UIOZipArchive uio_TitleArchive_;
        UIOHelper uio_Title_;
        UIOHelper uio_ClearCache_;
        UIOHelper uio_Inheriting_;
        UIOHelper uio_terms_of_service_1_;
        UIOHelper uio_terms_of_service_2_;
        UIOHelper uio_name_input_;
        Button dialogBackButton_;
        /// <summary>
        /// Set once the three tutorial dialogs are built, so later calls to LoadTutorialUIO only
        /// show the container again.
        /// </summary>
        bool isLoadTutorialUIO_;

        CONNECT_STAT connectStatus_;
        /// <summary>
        /// Written by the clear-cache dialog's button listeners and polled each frame by
        /// ClearCacheStep. It is reset to NONE before polling starts and after each handled value.
        /// </summary>
        Title.CacheExec cacheExec_;
        /// <summary>
        /// Written by the inheriting dialog's listeners and polled by InheritingStep.
        /// InitInheriting sets it to NONE as its last step.
        /// </summary>
        Title.InheritingExec inheritingExec_;
        /// <summary>
        /// Holds the last non-empty issue code typed in. It is cleared each time the inheriting
        /// dialog opens, and InheritingStep refuses to send while it is empty.
        /// </summary>
        string issue_code_;
        /// <summary>
        /// Holds the last non-empty password typed in. Like the issue code, it is cleared on every
        /// open and must be non-empty before LoginMove is sent.
        /// </summary>
        string password_;

        void Awake()
        {
            // ルートブートシーンから起動していなければルートブートシーンから立ち上げる
            if (false == Root.IsRootBoot())
            {
                // The early return skips all of the setup below, so in this instance the cached
                // references and UI fields stay unset.
                Root.RootBoot();
                return;
            }

            root_ = Root.Get();
            userData_ = UserData.Get();
            sound_ = Sound.Get();

            // The lookups below assume children named exactly as in these paths. Transform.Find
            // returns null otherwise, and the GetComponent call chained on it would then throw.
            Transform cameras = transform.Find("Camera");

            // 最大深度
            float largestCameraDepth = Util.LargestCameraDepth();
            // 表示領域
            Rect viewport = Util.ScreenViewPort();
            // 3Dカメラ
            Camera mainCamera = cameras.Find("Main Camera").GetComponent<Camera>();
            // Adding the largest existing depth puts each camera after those already present,
            // because Unity draws higher depths later. For example, a largest depth of 5 turns a
            // camera depth of 1 into 6. The order among these three cameras is kept, since all
            // three get the same offset.
            mainCamera.depth += largestCameraDepth;
            // All three cameras share one viewport rect, so the 3D, effect and UI layers cover the
            // same screen area.
            mainCamera.rect = viewport;
            // エフェクトカメラ
            Camera effectCamera = cameras.Find("EffectCamera").GetComponent<Camera>();
            effectCamera.depth += largestCameraDepth;
            effectCamera.rect = viewport;
            // UIカメラ
            Camera uiCamera = cameras.Find("UICamera").GetComponent<Camera>();
            uiCamera.depth += largestCameraDepth;
            uiCamera.rect = viewport;

            swfObj_ = transform.Find("SwfCanvas/RectMask/Swf").gameObject;
            // The animation and effect objects start hidden; Drive switches them on only when the
            // title appears after the first login.
            swfObj_.SetActive(false);
            effectObj_ = transform.Find("Effect").gameObject;
            effectObj_.SetActive(false);

            Transform uiCanvas = transform.Find("UICanvas");
            uiCanvasScaler_ = uiCanvas.GetComponent<CanvasScaler>();
            Transform rectMask = uiCanvas.Find("RectMask");

            uioTitleRect_ = rectMask.Find("UIO_Title").GetComponent<RectTransform>();
            uioDialogRect_ = rectMask.Find("UIO_Dialog").GetComponent<RectTransform>();
            dialogBackButton_ = uioDialogRect_.Find("Button").GetComponent<Button>();
            // The back button behind the dialogs stays hidden until a dialog opens, and each
            // dialog replaces its listeners before using it.
            dialogBackButton_.gameObject.SetActive(false);
            uioTutorialDialogRect_ = rectMask.Find("UIO_Tutorial_Dialog").GetComponent<RectTransform>();
            // The tutorial container stays hidden until LoadTutorialUIO activates it, and Drive
            // hides it again every time it passes the Start label.
            uioTutorialDialogRect_.gameObject.SetActive(false);
            fadeImage_ = rectMask.Find("Fade").GetComponent<Image>();
            // The fade overlay is shown only for the final fade-to-black in Drive.
            fadeImage_.gameObject.SetActive(false);

            // ストーリーリクエストログ
            MaterialData.Get().StoryRequestReset();
        }

        void Start()
        {
            // The downloader is initialised and the config is loaded before the volumes are
            // applied, so the three volume calls read the values present after LoadConfig.
            FileDownloader.Init();
            LocalSave.LoadConfig();

            sound_.SetVolumeBgm(userData_.config.bgm_volume);
            sound_.SetVolumeSe(userData_.config.se_volume);
            sound_.SetVolumeVoice(userData_.config.voice_volume);

            // Drive runs as a coroutine on this component, so it stops if this GameObject is
            // deactivated or destroyed.
            StartCoroutine(Drive());
        }

        protected override void Release()
        {
            // The base class is released first, then every UIO helper and the title archive.
            base.Release();
            ReleaseUIO();
        }

        /// <summary>
        /// Returns false without building any helper when CreateTitle gives null; otherwise it
        /// builds the title and the two title-menu dialogs and returns true.
        /// </summary>
        bool LoadUIO()
        {
            uio_TitleArchive_ = UIOZipDataHolder.CreateTitle();
            if (null == uio_TitleArchive_)
            {
                return false;
            }

            // Each layout is looked up in the archive by its file name, and all of them share the
            // archive's texture set.
            var archive = uio_TitleArchive_.archive;
            var textures = uio_TitleArchive_.textures;
            GameObject uioPrefab = UIOHelper.UIOPrefab();
            
            string uio_title_name = "title_top.uio";
            // The title helper is parented to the title rect. The two dialogs below go under the
            // dialog rect, which also holds the shared back button.
            uio_Title_ = UIOHelper.LoadBinary(uio_title_name, archive[uio_title_name], uiCanvasScaler_, uioTitleRect_, uioPrefab);
            uio_Title_.Setup(textures);
            // Every helper is hidden right after Setup; Drive and the dialog steps show them only
            // while they are in use.
            uio_Title_.SetActive(false);

            string uio_clear_cache_name = "clear_cache.uio";
            uio_ClearCache_ = UIOHelper.LoadBinary(uio_clear_cache_name, archive[uio_clear_cache_name], uiCanvasScaler_, uioDialogRect_, uioPrefab);
            uio_ClearCache_.Setup(textures);
            uio_ClearCache_.SetActive(false);
            
            string uio_inheriting_name = "data_inheriting.uio";
            uio_Inheriting_ = UIOHelper.LoadBinary(uio_inheriting_name, archive[uio_inheriting_name], uiCanvasScaler_, uioDialogRect_, uioPrefab);
            uio_Inheriting_.Setup(textures);
            uio_Inheriting_.SetActive(false);

            return true;
        }

        /// <summary>
        /// Activates the tutorial container on every call but builds the three helpers only once.
        /// It relies on LoadUIO having filled uio_TitleArchive_ first.
        /// </summary>
        bool LoadTutorialUIO()
        {
            uioTutorialDialogRect_.gameObject.SetActive(true);
            if (isLoadTutorialUIO_)
            {
                return true;
            }

            var archive = uio_TitleArchive_.archive;
            var textures = uio_TitleArchive_.textures;
            GameObject uioPrefab = UIOHelper.UIOPrefab();

            string uio_terms_of_service_1 = "terms of service_1.uio";
            uio_terms_of_service_1_ = UIOHelper.LoadBinary(uio_terms_of_service_1, archive[uio_terms_of_service_1], uiCanvasScaler_, uioTutorialDialogRect_, uioPrefab);
            uio_terms_of_service_1_.Setup(textures);
            uio_terms_of_service_1_.SetActive(false);

            string uio_terms_of_service_2 = "terms of service_2.uio";
            uio_terms_of_service_2_ = UIOHelper.LoadBinary(uio_terms_of_service_2, archive[uio_terms_of_service_2], uiCanvasScaler_, uioTutorialDialogRect_, uioPrefab);
            uio_terms_of_service_2_.Setup(textures);
            uio_terms_of_service_2_.SetActive(false);

            string uio_name_input = "name input.uio";
            uio_name_input_ = UIOHelper.LoadBinary(uio_name_input, archive[uio_name_input], uiCanvasScaler_, uioTutorialDialogRect_, uioPrefab);
            uio_name_input_.Setup(textures);
            uio_name_input_.SetActive(false);

            // The flag is set only after all three helpers are built and hidden, and from then on
            // the early return above applies.
            isLoadTutorialUIO_ = true;
            return true;
        }

        /// <summary>
        /// Releases all six helpers, including the tutorial ones, before the archive that supplied
        /// their layouts and textures.
        /// </summary>
        void ReleaseUIO()
        {
            UIOHelper.Release(ref uio_Title_);
            UIOHelper.Release(ref uio_ClearCache_);
            UIOHelper.Release(ref uio_Inheriting_);
            UIOHelper.Release(ref uio_terms_of_service_1_);
            UIOHelper.Release(ref uio_terms_of_service_2_);
            UIOHelper.Release(ref uio_name_input_);
            UIOZipDataHolder.ReleaseTitle();
        }

        IEnumerator Drive()
        {
            // This loading overlay stays up through the token wait and the first login until
            // LoadingEnd below. Any dialog shown during login ends it itself, through DialogStep
            // or MainteDialogStep.
            root_.LoadingStart(Loading.LoadingType.SHORT);
            // The title BGM and every SE used by the title dialogs are loaded up front.
            sound_.LoadBgmRes(Sound.BgmID.RES_TITLE);
            sound_.LoadSeRes(Sound.SeID.BUTTON);
            sound_.LoadSeRes(Sound.SeID.OK);
            sound_.LoadSeRes(Sound.SeID.CANCEL);
            sound_.LoadSeRes(Sound.SeID.TAB);
            sound_.LoadSeRes(Sound.SeID.OPEN_MENU);
            sound_.LoadSeRes(Sound.SeID.OPEN_DIALOG);
            sound_.LoadSeRes(Sound.SeID.OPEN_SCENE);

            // Waits only when no push token is stored. The loop polls once per frame with no
            // timeout, and the event handler sets the token and ends the loop.
            if (string.Empty == userData_.token)
            {
                // token取得待ち
                bool wait = true;
                // The handler is added here and not removed, so any later token event also
                // overwrites userData_.token.
                FirebaseMessaging.TokenReceived += (object sender, TokenReceivedEventArgs token) =>
                {
                    Util.Tr("TokenReceived = " + token.Token);
                    userData_.token = token.Token;
                    wait = false;
                };
                while (wait)
                {
                    yield return null;
                }
            }

            // スプラッシュ終了待ち
            yield return new WaitWhile(() => !UnityEngine.Rendering.SplashScreen.isFinished);

            // UIOロード
            LoadUIO();

            // ログイン処理
            yield return LoginStep(false);

            // ランダムでキャラクター音声を選択する
            int rand = Util.RandInt(0, 99);
            // The default of 6 covers the top of the range. Traced through the chain: rand 0–19
            // gives 1, 20–39 gives 2, 40–59 gives 3, 60–74 gives 4, 75–89 gives 5, and anything
            // higher gives 6. For example, rand 67 picks character 4.
            int chara_id = 6;
            if (rand < 20) { chara_id = 1; }
            else if (rand < 40) { chara_id = 2; }
            else if (rand < 60) { chara_id = 3; }
            else if (rand < 75) { chara_id = 4; }
            else if (rand < 90) { chara_id = 5; }
            // Each voice id is the character id plus "_1" for the opening line or "_2" for the
            // start line, so character 4 gives "4_1" and "4_2". Both are loaded while the loading
            // overlay is still up.
            string opening_voice_id = string.Format("{0}_1", chara_id);
            string start_voice_id = string.Format("{0}_2", chara_id);
            sound_.LoadVoiceRes(opening_voice_id);
            sound_.LoadVoiceRes(start_voice_id);

            // This ends the overlay left by LoginStep, which does not end it on its success path.
            root_.LoadingEnd();

            // タイトル表示
            uio_Title_.SetActive(true);
            // Puts the three side buttons in state (0, 0) before the title is first drawn. Update
            // follows, as it does after every spot or text change in this file.
            uio_Title_.ChangeSpotTag("btn_cache", 0, 0, true);
            uio_Title_.ChangeSpotTag("btn_inheriting", 0, 0, true);
            uio_Title_.ChangeSpotTag("btn_contact", 0, 0, true);
            uio_Title_.Update();
            swfObj_.SetActive(true);
            effectObj_.SetActive(true);
            sound_.PlayBgm(Sound.BgmID.RES_TITLE, true);

            // 音声再生
            sound_.PlayVoice(opening_voice_id);

            // マスク入力
            Button startButton = UIHelper.CreateButton(uio_Title_.CreateSpotObject("box00000", true));
            {
                // Tapping the mask spot sets ctl_changeover to state 1 and sets skip, which ends
                // the wait early. Otherwise the wait ends after 2 seconds of frame time, about 120
                // frames at 60 fps.
                bool skip = false;
                startButton.onClick.AddListener(() =>
                {
                    uio_Title_.ChangeSpotTag("ctl_changeover", 1, 0, true);
                    skip = true;
                });
                float wait = 2.0f;
                while (false == skip && 0.0f < wait)
                {
                    yield return null;
                    // deltaTime is subtracted after the yield, so the countdown measures the
                    // frames actually waited.
                    wait -= Time.deltaTime;
                }
            }

        // Execution reaches this label once after the intro, and again whenever the terms are
        // declined during first-time setup. Each pass resets the server flags, hides the tutorial
        // container, reruns the title menu and performs the registering login again.
        Start:
            ServerFlag.Reset();

            // ダイアログ非表示にする
            uioTutorialDialogRect_.gameObject.SetActive(false);

            // タイトル
            yield return TitleStep();

            // ログイン処理
            yield return LoginStep(true);

            // tutorialStep comes from Login, LoginRegist or the debug flag. Only NAME_ENTRY enters
            // the first-time flow; every other value falls through to the fade. The when guard
            // compares against TutorialStep.NAME_ENTRY without requiring it to be a constant.
            switch (userData_.tutorialStep)
            {
                case int step when step == TutorialStep.NAME_ENTRY:
                    // The tutorial helpers are built on first need, and LoadingEnd removes the
                    // overlay that the registering LoginStep left up before any dialog is shown.
                    LoadTutorialUIO();
                    root_.LoadingEnd();

                    // 利用規約
                    {
                        bool isOk = false;
                        yield return ServiceStep1(() =>
                        {
                            isOk = true;
                        });
                        // Declining the terms, whether by the close or no buttons, jumps back to
                        // Start and shows the title menu again.
                        if (false == isOk)
                        {
                            goto Start;
                        }
                    }

                    // ユーザー名登録
                    {
                        bool isOk = false;
                        // InputNameStep returns only after the name is accepted, or after the
                        // debug flag skips the server, and it calls the callback just before
                        // returning.
                        yield return InputNameStep(() =>
                        {
                            isOk = true;
                        });
                        if (false == isOk)
                        {
                            goto Start;
                        }
                    }
                    break;
            }

            // 音声再生
            sound_.PlayVoice(start_voice_id);

            // 暗転
            fadeImage_.gameObject.SetActive(true);
            {
                // Alpha rises by 0.02 per frame from 0 and is clamped at 1, so the black overlay
                // darkens over about fifty frames before the scene request.
                float alpha = 0.0f;
                while (alpha < 1.0f)
                {
                    fadeImage_.color = new Color(0, 0, 0, alpha);
                    yield return null;
                    alpha += 0.02f;
                    if (1.0f < alpha)
                    {
                        alpha = 1.0f;
                    }
                }
            }

            // タイトルを終了
            RequestScene(Scene.INIT);
        }

        /// <summary>
        /// ログイン処理
        /// </summary>
        IEnumerator LoginStep(bool regist)
        {
            // バージョンチェック
        VersionCheck:
            root_.LoadingStart(Loading.LoadingType.SHORT);
            {
                // Repeats until VersionCheck calls back. VersionCheck calls back only when the app
                // version is current, so a failed connection, an error code or the update dialog
                // each rerun the check once the dialog closes.
                bool ok = false;
                yield return VersionCheck(() =>
                {
                    ok = true;
                });
                if (false == ok)
                {
                    goto VersionCheck;
                }
            }

        Login:
            root_.LoadingStart(Loading.LoadingType.SHORT);
            // The debug tutorial flag skips the login request and forces name entry, so Drive
            // always runs the first-time flow in that mode.
            if (DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE))
            {
                userData_.tutorialStep = TutorialStep.NAME_ENTRY;
            }
            else
            {
                bool ok = false;
                bool error = false;
                // Login reports ok, error or neither. Error covers server refusals such as ban,
                // penalty, maintenance or other result codes, and sends control back to the
                // version check. Neither means a failed connection or an unrecognised transport
                // result, and retries only the login.
                yield return Login(regist, () =>
                {
                    ok = true;
                },
                () =>
                {
                    error = true;
                });
                if (error)
                {
                    goto VersionCheck;
                }
                else if (false == ok)
                {
                    goto Login;
                }
            }
        }


        /// <summary>
        /// バージョンチェック
        /// </summary>
        IEnumerator VersionCheck(SimpleFunc OkFunc)
        {
            // 通信
            SvrConnect svrConnect = SvrConnect.VersionCheck();
            yield return svrConnect.Connect();

            // Anything other than SUCCESSED counts as a failed connection here and shows the
            // generic failure dialog.
            if (SvrConnect.Result.SUCCESSED == svrConnect.result)
            {
                var json = svrConnect.GetResponceJson();
                int result = json.getInt("result");
                // A result of 0 is success; every other code goes to the connect-error dialog with
                // that code.
                if (0 == result)
                {
                    Util.Tr("VERSION CHECK SUCCESSED");
                    int version = json.getInt("version");
                    string versioninfo = json.getString("versioninfo");
                    string svrver = json.getString("svrver");
                    string server_time = json.getString("server_time");
                    // The base time is set from server_time before the version comparison, so it
                    // is recorded even when an update is required.
                    Date.SetBaseTime(server_time);

                    // The app proceeds when the server's version is not newer than
                    // ConstData.AppVersion. A server version of 3 passes with app version 3 or 4,
                    // while a server version of 4 against app version 3 shows the update dialog.
                    if (version <= ConstData.AppVersion)
                    {
                        // 通信先設定
                        ConstData.SetServerVersion(svrver);
                        // The server version and API URL are set only on this path, so later
                        // requests use them only after a passing check.
                        FileDownloader.SetApiURL();

                        // アプリケーションバージョンが一致しているので次へ
                        OkFunc();
                    }
                    else
                    {
                        Util.Tr("UPDATE APPLICATION");
                        // versioninfo is split at '|' into the dialog's lines, so "a|b" becomes
                        // two lines. No callback is made, so LoginStep repeats the check after the
                        // dialog closes.
                        yield return MainteDialogStep(MaintenanceDialog.Mode.VERSION_UP, new List<string>(versioninfo.Split('|')));
                    }
                }
                else
                {
                    Util.Tr("VERSION CHECK ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                }
            }
            else
            {
                Util.Tr("VERSION CHECK FAILED");
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }


        /// <summary>
        /// ログイン
        /// </summary>
        IEnumerator Login(bool regist, SimpleFunc OkFunc, SimpleFunc NGFunc)
        {
            // A non-empty udid sends LoginLogin, and the server returns uid and tutorial progress.
            // An empty udid sends Login with the stored uid, and that path marks the tutorial as
            // finished.
            if (string.Empty != userData_.udid)
            {
                // 通信
                SvrConnect svrConnect = SvrConnect.LoginLogin();
                yield return svrConnect.Connect();

                if (SvrConnect.Result.SUCCESSED == svrConnect.result)
                {
                    var json = svrConnect.GetResponceJson();
                    int result = json.getInt("result");
                    if (0 == result)
                    {
                        Util.Tr("LOGIN SUCCESSED");
                        // On success the server fills user_id, uid, tutorial step and user_code;
                        // Drive reads tutorialStep to decide whether name entry runs.
                        userData_.user_id = json.getInt("user_id");
                        userData_.uid = json.getString("uid");
                        userData_.tutorialStep = json.getInt("tutorial");
                        userData_.user_code = json.getString("user_code");
                        OkFunc();
                    }
                    else if (SvrConnect.LoginResult.NO_EXIST == result)
                    {
                        Util.Tr("LOGIN NO EXIST");

                        // With regist true a missing account is registered now. With false the
                        // callback reports ok without changing user data, which is what the first
                        // LoginStep before the title does.
                        if (regist)
                        {
                            yield return LoginRegist(OkFunc, NGFunc);
                        }
                        else
                        {
                            OkFunc();
                        }
                    }
                    else if (SvrConnect.LoginResult.BAN == result)
                    {
                        Util.Tr("LOGIN BAN");
                        // BAN and PENALY show the same ban text and report error, so LoginStep
                        // starts over at the version check.
                        yield return DialogStep(ConstText.Ban());
                        NGFunc();
                    }
                    else if (SvrConnect.LoginResult.PENALY == result)
                    {
                        Util.Tr("LOGIN PENALY");
                        yield return DialogStep(ConstText.Ban());
                        NGFunc();
                    }
                    else if (SvrConnect.ResultCode.MAINTE == result)
                    {
                        Util.Tr("LOGIN MAINTE");
                        string info = json.getString("mainte_info");
                        // The maintenance text is split at '|' into dialog lines, then error is
                        // reported so the flow restarts at the version check.
                        List<string> texts = new List<string>(info.Split('|'));
                        yield return MainteDialogStep(MaintenanceDialog.Mode.MAINTENAUNCE, texts);
                        NGFunc();
                    }
                    else
                    {
                        Util.Tr("LOGIN ERROR");
                        yield return DialogStep(ConstText.ConnectError(result));
                        NGFunc();
                    }
                }
                else
                {
                    Util.Tr("LOGIN FAILED");
                    // A failed connection shows a dialog but reports neither callback, so
                    // LoginStep retries the login without a new version check.
                    yield return DialogStep(ConstText.ConnectFailed());
                }
            }
            else
            {
                // 通信
                SvrConnect svrConnect = SvrConnect.Login(userData_.uid);
                yield return svrConnect.Connect();

                if (SvrConnect.Result.SUCCESSED == svrConnect.result)
                {
                    var json = svrConnect.GetResponceJson();
                    int result = json.getInt("result");
                    if (0 == result)
                    {
                        Util.Tr("LOGIN SUCCESSED");
                        userData_.user_id = json.getInt("user_id");
                        // This path always sets the tutorial step to END, so Drive skips name
                        // entry after it.
                        userData_.tutorialStep = TutorialStep.END;
                        userData_.user_code = json.getString("user_code");
                        OkFunc();
                    }
                    else if (SvrConnect.ResultCode.MAINTE == result)
                    {
                        Util.Tr("LOGIN MAINTE");
                        string info = json.getString("mainte_info");
                        List<string> texts = new List<string>(info.Split('|'));
                        yield return MainteDialogStep(MaintenanceDialog.Mode.MAINTENAUNCE, texts);
                        NGFunc();
                    }
                    else
                    {
                        // The whole JSON reply is traced here before the error dialog.
                        Util.Tr("LOGIN ERROR : " + json.ToString());
                        yield return DialogStep(ConstText.ConnectError(result));
                        NGFunc();
                    }
                }
                else if (SvrConnect.Result.FAILED == svrConnect.result)
                {
                    Util.Tr("LOGIN FAILED");
                    yield return DialogStep(ConstText.ConnectFailed());
                }
            }
        }


        /// <summary>
        /// ログイン時の新規登録
        /// </summary>
        IEnumerator LoginRegist(SimpleFunc OkFunc, SimpleFunc NGFunc)
        {
            // 通信
            SvrConnect svrConnect = SvrConnect.LoginRegist();
            yield return svrConnect.Connect();

            if (SvrConnect.Result.SUCCESSED == svrConnect.result)
            {
                var json = svrConnect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result)
                {
                    Util.Tr("REGIST SUCCESSED");
                    userData_.user_id = json.getInt("user_id");
                    userData_.uid = json.getString("uid");
                    // Setting NAME_ENTRY makes Drive run the terms and name-entry dialogs after
                    // this login.
                    userData_.tutorialStep = TutorialStep.NAME_ENTRY;
                    userData_.user_code = json.getString("user_code");
                    OkFunc();
                }
                else if (SvrConnect.ResultCode.MAINTE == result)
                {
                    Util.Tr("LOGIN MAINTE");
                    string info = json.getString("mainte_info");
                    List<string> texts = new List<string>(info.Split('|'));
                    yield return MainteDialogStep(MaintenanceDialog.Mode.MAINTENAUNCE, texts);
                    NGFunc();
                }
                else
                {
                    Util.Tr("REGIST ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                    NGFunc();
                }
            }
            else
            {
                Util.Tr("REGIST FAILED");
                // A failed connection reports neither callback, so LoginStep retries Login, which
                // registers again if the account still does not exist.
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }


        enum TitleExec
        {
            NONE,
            START,
            CLEAR_CACHE,
            INHERITING,
            CONTENT,
        }

        IEnumerator TitleStep()
        {
            // This local is captured by the four listeners below and polled by the loop; START
            // ends the step and the other values open a sub-dialog.
            Title.TitleExec exec = TitleExec.NONE;

            // スタートボタン
            {
                Button button = UIHelper.CreateButton(uio_Title_.CreateSpotObject("box00000", true));
                // Any earlier listener is cleared so only this call's handler remains. Drive
                // attached its skip handler to a button made from the same spot.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() =>
                {
                    exec = TitleExec.START;
                });
            }

            // キャッシュクリアボタン
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_Title_, "btn_cache");
                button.onClick.AddListener(() =>
                {
                    exec = TitleExec.CLEAR_CACHE;
                });
            }

            // 引継ぎナンバー
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_Title_, "btn_inheriting");
                button.onClick.AddListener(() =>
                {
                    exec = TitleExec.INHERITING;
                });
            }

            // お問い合わせ
            {
                UIOButton button = UIHelper.CreateUIOButton(uio_Title_, "btn_contact");
                button.onClick.AddListener(() =>
                {
                    exec = TitleExec.CONTENT;
                });
            }

            // Polls once per frame. Each sub-dialog runs to completion before exec is reset, so a
            // title button tapped while a sub-dialog is open is overwritten and dropped.
            for (; ; )
            {
                if (TitleExec.NONE != exec)
                {
                    if (TitleExec.START == exec)
                    {
                        // START leaves the loop with exec unchanged, and Drive continues with the
                        // registering login.
                        break;
                    }
                    else if (TitleExec.CLEAR_CACHE == exec)
                    {
                        yield return ClearCacheStep();
                    }
                    else if (TitleExec.INHERITING == exec)
                    {
                        yield return InheritingStep();
                    }
                    else if (TitleExec.CONTENT == exec)
                    {
                        yield return ContentStep();
                    }
                    exec = TitleExec.NONE;
                }
                yield return null;
            }
        }


        enum CacheExec
        {
            NONE,
            CLOSE,
            DONE,
        }

        IEnumerator ClearCacheStep()
        {
            // Each open sets the four dialog buttons to state 0, shows the back button, and
            // rebuilds the button listeners.
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            UIOHelper uio = uio_ClearCache_;
            uio.SetActive(true);
            uio.ChangeSpotTag("bt_leftclose", 0, 0, true);
            uio.ChangeSpotTag("bt_rightclose", 0, 0, true);
            uio.ChangeSpotTag("btn_ctl_no", 0, 0, true);
            uio.ChangeSpotTag("btn_ctl_yes", 0, 0, true);
            dialogBackButton_.gameObject.SetActive(true);

            // The back button is shared with the inheriting dialog, so its listeners are replaced
            // before they point at this dialog's state.
            dialogBackButton_.onClick.RemoveAllListeners();
            dialogBackButton_.onClick.AddListener(() =>
            {
                cacheExec_ = CacheExec.CLOSE;
            });

            // 閉じる
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                closeButton.onClick.AddListener(() =>
                {
                    cacheExec_ = CacheExec.CLOSE;
                });
            }
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                closeButton.onClick.AddListener(() =>
                {
                    cacheExec_ = CacheExec.CLOSE;
                });
            }

            // 戻る
            {
                UIOButton noButton = UIHelper.CreateUIOButton(uio, "btn_ctl_no");
                noButton.onClick.AddListener(() =>
                {
                    cacheExec_ = CacheExec.CLOSE;
                });
            }

            // 修正
            {
                // Only the yes button chooses DONE; the back button, both close buttons and the no
                // button all choose CLOSE.
                UIOButton closeButton = UIHelper.CreateUIOButton(uio, "btn_ctl_yes");
                closeButton.onClick.AddListener(() =>
                {
                    cacheExec_ = CacheExec.DONE;
                });
            }

            uio.Update();

            // Reset after wiring and before the loop, so a value left from an earlier open cannot
            // close the dialog at once.
            cacheExec_ = CacheExec.NONE;
            for (; ; )
            {
                if (CacheExec.NONE != cacheExec_)
                {
                    if (CacheExec.CLOSE == cacheExec_)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (CacheExec.DONE == cacheExec_)
                    {
                        // DONE removes the cache directory, shows a confirmation dialog and
                        // closes; no server request is made.
                        sound_.PlaySe(Sound.SeID.BUTTON);
                        // 全てのキャッシュファイルを削除する
                        Util.RemoveDirectory();

                        {
                            yield return DialogStep(ConstText.CacheClear());
                        }
                        break;
                    }
                    cacheExec_ = CacheExec.NONE;
                }
                yield return null;
            }

            // Spot areas are released and the dialog and back button hidden before control returns
            // to the title loop; the buttons are rebuilt on the next open.
            uio.ReleaseSpotArea();
            uio.SetActive(false);
            dialogBackButton_.gameObject.SetActive(false);
        }


        enum InheritingExec
        {
            NONE,
            CLOSE,
            DONE,
        }

        IEnumerator InheritingStep()
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            // InitInheriting rebuilds the buttons and input fields and clears the stored code and
            // password on every open.
            InitInheriting();

            for (; ; )
            {
                if (InheritingExec.NONE != inheritingExec_)
                {
                    if (InheritingExec.CLOSE == inheritingExec_)
                    {
                        sound_.PlaySe(Sound.SeID.CANCEL);
                        break;
                    }
                    else if (InheritingExec.DONE == inheritingExec_)
                    {
                        // Checked in order: a missing udid first, then an empty code or password.
                        // Each case shows a dialog and leaves this dialog open.
                        if (string.Empty == userData_.udid)
                        {
                            yield return DialogStep(ConstText.IssueEmptyUDID());
                        }
                        else if (string.Empty == issue_code_ || string.Empty == password_)
                        {
                            yield return DialogStep(ConstText.IssueEmpty());
                        }
                        else
                        {
                            sound_.PlaySe(Sound.SeID.OK);

                            // 通信
                            SvrConnect connect = SvrConnect.LoginMove(issue_code_, password_);
                            // LoginMove sends the entered issue code and password.
                            yield return connect.Connect();

                            if (SvrConnect.Result.SUCCESSED == connect.result)
                            {
                                var json = connect.GetResponceJson();
                                int result = json.getInt("result");
                                if (0 == result)
                                {
                                    Util.Tr("GET LOGIN MOVE SUCCESSED");
                                    yield return DialogStep(ConstText.Issue());
                                    // On success the confirmation dialog is shown and the loop
                                    // ends, which closes this dialog.
                                    break;
                                }
                                else if (SvrConnect.LoginMoveResult.MISTAKE == result)
                                {
                                    Util.Tr("GET LOGIN MOVE MISTAKE");
                                    // A MISTAKE result shows the input-error dialog and keeps this
                                    // dialog open for another try.
                                    yield return DialogStep(ConstText.IssueError());
                                }
                                else
                                {
                                    Util.Tr("GET LOGIN MOVE ERROR");
                                    yield return DialogStep(ConstText.ConnectError(result));
                                }
                            }
                            else
                            {
                                Util.Tr("GET LOGIN MOVE FAILED");
                                yield return DialogStep(ConstText.ConnectFailed());
                            }
                        }
                    }
                    // Reached after any DONE that did not end the loop, so a new tap is needed
                    // before the next attempt.
                    inheritingExec_ = InheritingExec.NONE;
                }
                yield return null;
            }

            uio_Inheriting_.ReleaseSpotArea();
            uio_Inheriting_.SetActive(false);
            dialogBackButton_.gameObject.SetActive(false);
        }

        void InitInheriting()
        {
            UIOHelper uio = uio_Inheriting_;
            uio.SetActive(true);
            uio.ChangeSpotTag("bt_leftclose", 0, 0, true);
            uio.ChangeSpotTag("bt_rightclose", 0, 0, true);
            uio.ChangeSpotTag("btn_ctl_no", 0, 0, true);
            uio.ChangeSpotTag("btn_ctl_yes", 0, 0, true);
            // All six dialog buttons are put in state 0 before their listeners are attached.
            uio.ChangeSpotTag("btn_ctl_edit_01", 0, 0, true);
            uio.ChangeSpotTag("btn_ctl_edit_02", 0, 0, true);
            dialogBackButton_.gameObject.SetActive(true);

            // The shared back button gets only this dialog's close handler.
            dialogBackButton_.onClick.RemoveAllListeners();
            dialogBackButton_.onClick.AddListener(() =>
            {
                inheritingExec_ = InheritingExec.CLOSE;
            });

            // 閉じる
            uio.ChangeSpotTag("bt_leftclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio, "bt_leftclose");
                closeButton.onClick.AddListener(() =>
                {
                    inheritingExec_ = InheritingExec.CLOSE;
                });
            }
            uio.ChangeSpotTag("bt_rightclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio, "bt_rightclose");
                closeButton.onClick.AddListener(() =>
                {
                    inheritingExec_ = InheritingExec.CLOSE;
                });
            }

            // 戻る
            uio.ChangeSpotTag("btn_ctl_no", 0, 0, true);
            {
                UIOButton noButton = UIHelper.CreateUIOButton(uio, "btn_ctl_no");
                noButton.onClick.AddListener(() =>
                {
                    inheritingExec_ = InheritingExec.CLOSE;
                });
            }

            // 実行
            uio.ChangeSpotTag("btn_ctl_yes", 0, 0, true);
            {
                UIOButton yesButton = UIHelper.CreateUIOButton(uio, "btn_ctl_yes");
                yesButton.onClick.AddListener(() =>
                {
                    inheritingExec_ = InheritingExec.DONE;
                });
            }

            // 引継ぎナンバー入力
            {
                // The stored code is cleared on each open, which matches the blank display text
                // set at the end of this method.
                issue_code_ = string.Empty;

                UIOSpot graphSpot = uio.FindSpot("win00002");
                UIOSpot textSpot = uio.FindSpot("txt00004");

                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.contentType = InputField.ContentType.Alphanumeric;
                // The text is offset from the input window's origin. A window at x 100 with its
                // text spot at x 112 gives text_x 12, and y works the same way.
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00002", true);
                // The field is built on the window spot and kept inactive until its edit button is
                // tapped.
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 20, string.Empty, option);
                inputObj.SetActive(false);

                // An empty submission keeps the previous code. The display text is then restored
                // from issue_code_ and the field hidden either way.
                input.onEndEdit.AddListener((string issue_code) =>
                {
                    if (string.Empty != issue_code)
                    {
                        issue_code_ = issue_code;
                    }
                    uio.SetText("txt00004", issue_code_);
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_01", 0, 0, true);
                UIOButton button = UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_ctl_edit_01", true));
                // The two pointer callbacks switch the edit button's spot between state 0 and
                // state 1.
                button.SetPointerFunc(() =>
                {
                    uio.ChangeSpotTag("btn_ctl_edit_01", 0, 0, true);
                }, () =>
                {
                    uio.ChangeSpotTag("btn_ctl_edit_01", 1, 0, true);
                });
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    // The field is shown, focused and prefilled with the stored code, and the
                    // static text is blanked so it does not show beneath the field.
                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = issue_code_;
                    uio.SetText("txt00004", string.Empty);
                    uio.Update();
                });
            }

            // パスワード入力
            {
                password_ = string.Empty;

                UIOSpot graphSpot = uio.FindSpot("win00003");
                UIOSpot textSpot = uio.FindSpot("txt00005");

                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.contentType = InputField.ContentType.Alphanumeric;
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00003", true);
                // The password field uses the same layout scheme as the issue-code field; it
                // differs only in its spots and in passing 10 where that field passes 20.
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 10, string.Empty, option);
                inputObj.SetActive(false);

                // As with the issue code, an empty entry keeps the previous password.
                input.onEndEdit.AddListener((string password) =>
                {
                    if (string.Empty != password)
                    {
                        password_ = password;
                    }
                    uio.SetText("txt00005", password_);
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_02", 0, 0, true);
                UIOButton button = UIHelper.CreateUIOButton(uio.CreateSpotObject("btn_ctl_edit_02", true));
                button.SetPointerFunc(() =>
                {
                    uio.ChangeSpotTag("btn_ctl_edit_02", 0, 0, true);
                }, () =>
                {
                    uio.ChangeSpotTag("btn_ctl_edit_02", 1, 0, true);
                });
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = password_;
                    uio.SetText("txt00005", string.Empty);
                    uio.Update();
                });
            }
            // Both displayed texts start empty, matching the stored values cleared above.
            uio.SetText("txt00004", string.Empty);
            uio.SetText("txt00005", string.Empty);
            uio.Update();

            // Set last so a value written during an earlier open cannot trigger an action when the
            // loop starts.
            inheritingExec_ = InheritingExec.NONE;
        }

        IEnumerator ContentStep()
        {
            // Opens the notice dialog on the contact URL with user_code appended. It is tracked in
            // subScenes_ while it runs and removed after it is released.
            GameObject obj = SubScene.Create(SubScene.Name.NoticeDialog);
            var script = obj.GetComponent<NoticeDialog>();
            subScenes_.Add(script);
            script.SetTitle("お問い合わせ").SetURL(WebURL.Contact + userData_.user_code);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        IEnumerator MainteDialogStep(MaintenanceDialog.Mode mode, List<string> texts)
        {
            // LoadingEnd runs first so the loading overlay does not cover the maintenance dialog.
            root_.LoadingEnd();
            GameObject obj = SubScene.Create(SubScene.Name.MaintenanceDialog);
            var script = obj.GetComponent<MaintenanceDialog>();
            subScenes_.Add(script);
            script.SetInit(mode, texts);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        IEnumerator DialogStep(ConstText.DialogText dialogText)
        {
            // Unwraps the dialog text into its title and lines and forwards them to the overload
            // below.
            yield return DialogStep(dialogText.title, dialogText.texts);
        }

        IEnumerator DialogStep(string title, List<string> texts)
        {
            // LoadingEnd runs first so that a dialog shown mid-request is not hidden behind the
            // loading overlay.
            root_.LoadingEnd();
            GameObject obj = SubScene.Create(SubScene.Name.SimpleDialog);
            var script = obj.GetComponent<SimpleDialog>();
            subScenes_.Add(script);
            script.SetText(title, texts);
            yield return script.Drive();
            SubScene.ReleaseSubScene(script);
            subScenes_.Remove(script);
        }

        IEnumerator ServiceStep1(SimpleFunc OKFunc)
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            uio_terms_of_service_1_.SetActive(true);
            // isOk comes from the yes button, isNg from either close button or no, and isService
            // from the view-terms button.
            bool isOk = false;
            bool isNg = false;
            bool isService = false;

            // 閉じる
            uio_terms_of_service_1_.ChangeSpotTag("bt_leftclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio_terms_of_service_1_, "bt_leftclose");
                closeButton.onClick.AddListener(() =>
                {
                    isNg = true;
                });
            }
            uio_terms_of_service_1_.ChangeSpotTag("bt_rightclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio_terms_of_service_1_, "bt_rightclose");
                closeButton.onClick.AddListener(() =>
                {
                    isNg = true;
                });
            }

            // 戻る
            uio_terms_of_service_1_.ChangeSpotTag("btn_ctl_no", 0, 0, true);
            {
                UIOButton noButton = UIHelper.CreateUIOButton(uio_terms_of_service_1_, "btn_ctl_no");
                noButton.onClick.AddListener(() =>
                {
                    isNg = true;
                });
            }

            // 進む
            uio_terms_of_service_1_.ChangeSpotTag("btn_ctl_yes", 0, 0, true);
            {
                UIOButton yesButton = UIHelper.CreateUIOButton(uio_terms_of_service_1_, "btn_ctl_yes");
                yesButton.onClick.AddListener(() =>
                {
                    isOk = true;
                });
            }

            // 規約内容閲覧
            uio_terms_of_service_1_.ChangeSpotTag("btn_ctl_rule", 0, 0, true);
            {
                UIOButton ruleButton = UIHelper.CreateUIOButton(uio_terms_of_service_1_, "btn_ctl_rule");
                ruleButton.onClick.AddListener(() =>
                {
                    isService = true;
                });
            }

            while (true)
            {
                // Checked in order yes, decline, view terms, so if several flags are set in the
                // same frame yes wins; only yes calls OKFunc.
                if (isOk)
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);
                    OKFunc();
                    break;
                }
                else if (isNg)
                {
                    sound_.PlaySe(Sound.SeID.CANCEL);
                    break;
                }
                else if (isService)
                {
                    // This dialog is hidden while the terms view is open, shown again afterwards,
                    // and the flag is cleared so the view opens once per tap.
                    uio_terms_of_service_1_.SetActive(false);
                    yield return ServiceStep2();
                    uio_terms_of_service_1_.SetActive(true);
                    isService = false;
                }

                yield return null;
            }

            uio_terms_of_service_1_.ReleaseSpotArea();
            uio_terms_of_service_1_.SetActive(false);
        }

        IEnumerator ServiceStep2()
        {
            sound_.PlaySe(Sound.SeID.OPEN_DIALOG);
            uio_terms_of_service_2_.SetActive(true);
            bool isPush = false;

            // 閉じる
            uio_terms_of_service_2_.ChangeSpotTag("bt_leftclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio_terms_of_service_2_, "bt_leftclose");
                closeButton.onClick.AddListener(() =>
                {
                    isPush = true;
                });
            }
            uio_terms_of_service_2_.ChangeSpotTag("bt_rightclose", 0, 0, true);
            {
                UIOButton closeButton = UIHelper.CreateUIOButton(uio_terms_of_service_2_, "bt_rightclose");
                closeButton.onClick.AddListener(() =>
                {
                    isPush = true;
                });
            }

            UIOSpot spot = uio_terms_of_service_2_.FindSpot("spot_web");
            // The web view is placed on the spot_web rectangle and stays up until either close
            // button is tapped, then it is released.
            Util.CreateWebView(WebURL.Rule, spot.m_x, spot.m_y, spot.m_width, spot.m_height);
            while (false == isPush)
            {
                yield return null;
            }
            sound_.PlaySe(Sound.SeID.CANCEL);
            Util.ReleaseWebView();

            uio_terms_of_service_2_.ReleaseSpotArea();
            uio_terms_of_service_2_.SetActive(false);
        }

        IEnumerator InputNameStep(SimpleFunc OKFunc)
        {
            UIOHelper uio = uio_name_input_;
            uio.SetActive(true);
            bool isPush = false;

            // プレイヤーの名前
            {
                UIOSpot graphSpot = uio.FindSpot("win00001");
                UIOSpot textSpot = uio.FindSpot("txt_user");

                // No content type is set for the name fields, so they keep UIHelper's default
                // option.
                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00001", true);
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 8, "8文字以内", option);
                inputObj.SetActive(false);

                input.onEndEdit.AddListener((string user_name) =>
                {
                    // Any entry, empty included, is stored. The OK check below is what rejects
                    // empty names.
                    userData_.user_name = user_name;
                    uio.SetText("txt_user", userData_.user_name);
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_01", 0, 0, true);
                // The current stored name is shown before any editing, so values from an earlier
                // pass appear again.
                uio.SetText("txt_user", userData_.user_name);
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_edit_01");
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = userData_.user_name;
                    uio.SetText("txt_user", string.Empty);
                    uio.Update();
                });
            }

            // 主人公の名前
            {
                UIOSpot graphSpot = uio.FindSpot("win00002");
                UIOSpot textSpot = uio.FindSpot("txt_mainchara");

                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00002", true);
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 8, "8文字以内", option);
                inputObj.SetActive(false);

                input.onEndEdit.AddListener((string heroine_name) =>
                {
                    userData_.heroine_name = heroine_name;
                    uio.SetText("txt_mainchara", userData_.heroine_name);
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_02", 0, 0, true);
                uio.SetText("txt_mainchara", userData_.heroine_name);
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_edit_02");
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = userData_.heroine_name;
                    uio.SetText("txt_mainchara", string.Empty);
                    uio.Update();
                });
            }

            // 誕生日（月）
            {
                UIOSpot graphSpot = uio.FindSpot("win00003");
                UIOSpot textSpot = uio.FindSpot("txt_month");

                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.contentType = InputField.ContentType.IntegerNumber;
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00003", true);
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 2, string.Empty, option);
                inputObj.SetActive(false);

                input.onEndEdit.AddListener((string month_str) =>
                {
                    int month = Util.ParseInt(month_str);
                    // birthday is stored as month * 100 + day, so 1231 means 31 December and the
                    // day here is 31.
                    int day = userData_.birthday % 100;
                    int maxday = 31;
                    // The month is clamped to 1–12, so "0" becomes 1 and "15" becomes 12.
                    if (month < 1)
                    {
                        month = 1;
                    }
                    else if (12 < month)
                    {
                        month = 12;
                    }
                    // February is allowed 29 days regardless of year.
                    if (2 == month)
                    {
                        maxday = 29;
                    }
                    else if (4 == month || 6 == month || 9 == month || 11 == month)
                    {
                        maxday = 30;
                    }
                    // The stored day is reduced to fit the new month. With birthday 531, entering
                    // "4" gives month 4 and day 30, stored as 430.
                    if (maxday < day)
                    {
                        day = maxday;
                    }
                    userData_.birthday = month * 100 + day;
                    // Both texts are redrawn because changing the month can also change the day.
                    uio.SetText("txt_month", userData_.birthday / 100);
                    uio.SetText("txt_day", userData_.birthday % 100);
                    uio.Update();
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_03", 0, 0, true);
                uio.SetText("txt_month", userData_.birthday / 100);
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_edit_03");
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = (userData_.birthday / 100).ToString();
                    uio.SetText("txt_month", string.Empty);
                    uio.Update();
                });
            }

            // 誕生日（日）
            {
                UIOSpot graphSpot = uio.FindSpot("win00004");
                UIOSpot textSpot = uio.FindSpot("txt_day");

                UIHelper.InputFieldOption option = new UIHelper.InputFieldOption();
                option.contentType = InputField.ContentType.IntegerNumber;
                option.text_x = textSpot.m_x - graphSpot.m_x;
                option.text_y = textSpot.m_y - graphSpot.m_y;

                GameObject inputObj = uio.CreateSpotObject("win00004", true);
                InputField input = UIHelper.CreateInputField(inputObj, textSpot.m_height, 2, string.Empty, option);
                inputObj.SetActive(false);

                input.onEndEdit.AddListener((string day_str) =>
                {
                    // The month comes from the stored birthday. If it is still 0, the else branch
                    // allows up to 31 days.
                    int month = userData_.birthday / 100;
                    int day = Util.ParseInt(day_str);
                    // A day below 1 becomes 1 without a month check; otherwise it is clamped to
                    // the month's length, so 31 entered in February gives 229.
                    if (day < 1)
                    {
                        day = 1;
                    }
                    else
                    {
                        int maxday = 31;
                        if (2 == month)
                        {
                            maxday = 29;
                        }
                        else if (4 == month || 6 == month || 9 == month || 11 == month)
                        {
                            maxday = 30;
                        }
                        if (maxday < day)
                        {
                            day = maxday;
                        }
                    }
                    userData_.birthday = month * 100 + day;
                    uio.SetText("txt_day", userData_.birthday % 100);
                    uio.Update();
                    inputObj.SetActive(false);
                });
                uio.ChangeSpotTag("btn_ctl_edit_04", 0, 0, true);
                uio.SetText("txt_day", userData_.birthday % 100);
                UIOButton button = UIHelper.CreateUIOButton(uio, "btn_ctl_edit_04");
                button.onClick.AddListener(() =>
                {
                    sound_.PlaySe(Sound.SeID.BUTTON);

                    inputObj.SetActive(true);
                    input.ActivateInputField();
                    input.text = (userData_.birthday % 100).ToString();
                    uio.SetText("txt_day", string.Empty);
                    uio.Update();
                });
            }

            // OK
            {
                // OK only raises a flag; the polling loop below does the validation.
                UIOButton okButton = UIHelper.CreateUIOButton(uio, "btn_ctl_ok");
                okButton.onClick.AddListener(() =>
                {
                    isPush = true;
                });
            }

            uio.Update();

        // Execution returns here after a server attempt that did not succeed. The edit fields and
        // buttons stay as built, so the entered values are kept.
        Init:
            isPush = false;
            while (true)
            {
                if (isPush)
                {
                    // Both names must be non-empty; the birthday is not checked. An empty name
                    // shows a dialog and waits for the next OK.
                    if (string.Empty == userData_.user_name || string.Empty == userData_.heroine_name)
                    {
                        yield return DialogStep(ConstText.NameEmpty());
                    }
                    else
                    {
                        break;
                    }
                    isPush = false;
                }
                yield return null;
            }

            // The loading overlay covers the server request; any dialog shown by NameEntry ends
            // it.
            root_.LoadingStart(Loading.LoadingType.SHORT);
            // The debug tutorial flag skips the server and moves straight to the first prologue
            // step.
            if (DebugFlag.Value(DebugFlag.Type.TUTORIAL_MODE))
            {
                userData_.tutorialStep = TutorialStep.PROLOGUE_1;
            }
            else
            {
                bool ok = false;
                bool ng = false;
                yield return NameEntry(() =>
                {
                    ok = true;
                },
                () =>
                {
                    ng = true;
                });
                // Any outcome that did not call the ok callback, including maintenance, NG words
                // or a failed connection, returns to Init to wait for OK again.
                if (false == ok)
                {
                    goto Init;
                }
            }

            // Spot areas are released and the dialog hidden only after success, just before the
            // caller is told.
            uio.ReleaseSpotArea();
            uio.SetActive(false);
            OKFunc();
        }


        /// <summary>
        /// 名前登録
        /// </summary>
        IEnumerator NameEntry(SimpleFunc OKFunc, SimpleFunc NGFunc)
        {
            // 通信
            SvrConnect svrConnect = SvrConnect.TutorialSetName(userData_.user_name, userData_.heroine_name, userData_.birthday, TutorialStep.PROLOGUE_1);
            // Sends both names, the encoded birthday and PROLOGUE_1 as the step to move to.
            yield return svrConnect.Connect();

            if (SvrConnect.Result.SUCCESSED == svrConnect.result)
            {
                var json = svrConnect.GetResponceJson();
                int result = json.getInt("result");
                if (0 == result)
                {
                    Util.Tr("NAME ENTRY SUCCESSED");
                    // The local tutorial step is advanced to the value that was sent.
                    userData_.tutorialStep = TutorialStep.PROLOGUE_1;

                    // 次の処理へ
                    OKFunc();
                }
                else if (SvrConnect.ResultCode.MAINTE == result)
                {
                    Util.Tr("NAME ENTRY MAINTE");
                    string info = json.getString("mainte_info");
                    List<string> texts = new List<string>(info.Split('|'));
                    // Maintenance shows its dialog but calls neither callback, so InputNameStep
                    // returns to Init.
                    yield return MainteDialogStep(MaintenanceDialog.Mode.MAINTENAUNCE, texts);
                }
                else if (SvrConnect.TutorialSetNameResult.CANNOT_CREATE == result)
                {
                    Util.Tr("NAME ENTRY CANNOT_CREATE");
                    yield return DialogStep(ConstText.CannotCreate());
                }
                else if (SvrConnect.TutorialSetNameResult.ALREADY_CREATE == result)
                {
                    Util.Tr("NAME ENTRY ALREADY_CREATE");
                    // When the character already exists, a non-registering Login runs with the
                    // same callbacks. Its success sets tutorialStep from the server and reports
                    // ok.
                    yield return Login(false, OKFunc, NGFunc);
                }
                else if (SvrConnect.PlayerNameResult.NG_WORD == result)
                {
                    Util.Tr("NAME ENTRY NG_WORD");
                    // An NG-word result shows a dialog only, so the player edits the names and
                    // presses OK again.
                    yield return DialogStep(ConstText.NGWord());
                }
                else
                {
                    Util.Tr("NAME ENTRY ERROR");
                    yield return DialogStep(ConstText.ConnectError(result));
                }
            }
            else
            {
                Util.Tr("NAME ENTRY FAILED");
                // A failed connection shows a dialog and calls no callback, which sends
                // InputNameStep back to Init.
                yield return DialogStep(ConstText.ConnectFailed());
            }
        }
    }
}
