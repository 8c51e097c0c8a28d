/*
 * Builds and drives the top status panel, a UIO layout loaded from the top-UI zip archive.
 * StatusWindow fills in level, experience, money, character friendship, badges and runway values,
 * and creates spot buttons whose click handlers come from buttonFuncs. Open and Close run as
 * coroutines on the supplied MonoBehaviour: each destroys the current buttons, plays the panel
 * animation, then rebuilds the buttons that fit the new state. StatusWindowUpdater, added to the
 * UIO object, steps UpdateGetEffect once per frame; that coroutine shows queued experience, money
 * and heart gains one at a time in a balloon.
 */
namespace VelteRo
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Supplies the per-frame driver for the gain-effect queue, since StatusWindow itself is not a
    /// MonoBehaviour.
    /// </summary>
    public class StatusWindowUpdater: MonoBehaviour
    {
        private StatusWindow statusWindow;
        private IEnumerator updateGetEffect;

        public void SetStatusWindow(StatusWindow _statusWindow)
        {
            statusWindow = _statusWindow;
            // Calling the iterator method only creates the enumerator; its body first runs on the
            // first MoveNext in Update.
            updateGetEffect = statusWindow.UpdateGetEffect();
        }

        private void Update()
        {
            if (statusWindow == null) return;
            // Advances the never-ending coroutine by exactly one step per frame while this
            // component is enabled.
            updateGetEffect.MoveNext();
        }
    }

    public class StatusWindow
    {
        // スポットボタンの呼び出し用ドメイン
        public enum ButtonNo
        {
            CHARA_1   = 0,
            CHARA_2   = 1,
            CHARA_3   = 2,
            RUNWAY    = 3,
            MONEY_PLUS= 4, // ゲーム内通貨購入
            DIA_PLUS  = 5, // ゲーム内通貨購入
        }

        private UserData userData;
        private MasterData masterData;
        private Sound sound_;

        private UIOHelper uio;
        private UIOHelper uio_effect;
        private MonoBehaviour mono;

        private GameObject openButtonObj;
        private GameObject closeButtonObj;

        Dictionary<ButtonNo, SimpleFunc> buttonFuncs = new Dictionary<ButtonNo, SimpleFunc>();
        Dictionary<ButtonNo, Button> buttons = new Dictionary<ButtonNo, Button>();

        public StatusWindow(RectTransform parent, CanvasScaler canvasScaler, 
                            MonoBehaviour _mono, bool defaultOpen = true)
        {
            userData = UserData.Get();
            masterData = MasterData.Get();
            sound_ = Sound.Get();

            // Both constructors read restaurant_para.uio from the same archive, and its textures
            // are applied through Setup.
            UIOZipArchive zip= UIOZipDataHolder.CreateTopUI();
            var binaryDictionary = zip.archive;
            var textures= zip.textures;

            var uioObject = UIOHelper.UIOPrefab();
            // ベース
            string fileName = "restaurant_para.uio";
            uio = UIOHelper.LoadBinary(fileName, binaryDictionary[fileName],
                                       canvasScaler, parent, uioObject);
            uio.Setup(textures);

            mono = _mono;

            // デフォルトで開くかどうか
            if (defaultOpen)
            {
                // The open layout also gets every spot button and the close button; the closed
                // layout at 580 gets only the open button.
                uio.ChangeSpotTag("pattern_para", 2, 0);
                uio.ChangeSpotTag("ctl_baloon", 0, 0);    // ベースが終わるまでは見えてほしくない
                uio.ChangeSpotTag("ctl_para", 5, 0);
                uio.Update();

                CreateButton();
                CreateCloseButton();
            }
            else{
                uio.ChangeSpotTag("pattern_para", 0, 0);
                uio.ChangeSpotTag("ctl_baloon", 0, 0);    // ベースが終わるまでは見えてほしくない
                uio.ChangeSpotTag("ctl_para", 5, 0);
                uio.Update();

                CreateOpenButton();
            }

            // Adding the updater here starts the gain-effect coroutine for this window.
            var updater= uio.m_uioObject.AddComponent<StatusWindowUpdater>();
            updater.SetStatusWindow(this);
        }

        /// <summary>
        /// This overload loads restaurant_top_2.uio as well and always starts open without open or
        /// close buttons, and it leaves sound_ and mono unset; those fields are read only by the
        /// Open and Close coroutines.
        /// </summary>
        public StatusWindow(RectTransform parent, CanvasScaler canvasScaler)
        {
            userData = UserData.Get();
            masterData = MasterData.Get();

            UIOZipArchive zip = UIOZipDataHolder.CreateTopUI();
            var binaryDictionary = zip.archive;
            var textures = zip.textures;

            var uioObject = UIOHelper.UIOPrefab();
            // ベース
            string fileName = "restaurant_para.uio";
            uio = UIOHelper.LoadBinary(fileName, binaryDictionary[fileName],
                                       canvasScaler, parent, uioObject);
            uio.Setup(textures);

            string fileName2 = "restaurant_top_2.uio";
            uio_effect = UIOHelper.LoadBinary(fileName2, binaryDictionary[fileName2],
                                              canvasScaler, parent, uioObject);
            uio_effect.Setup(textures);


            uio.ChangeSpotTag("pattern_para", 2, 0);
            uio.ChangeSpotTag("ctl_baloon", 0, 0);    // ベースが終わるまでは見えてほしくない
            uio.ChangeSpotTag("ctl_para", 5, 0);
            uio.Update();
            

            CreateButton();

            var updater = uio.m_uioObject.AddComponent<StatusWindowUpdater>();
            updater.SetStatusWindow(this);
        }

        /// <summary>
        /// 使用していた各種資源を解放する
        ///  この処理の後は使用できない
        /// </summary>
        public void Release()
        {
            // Buttons are destroyed before the UIO is released; afterwards uio is null, so Update
            // and its helpers that check uio return immediately.
            ReleaseButtons();
            UIOHelper.Release(ref uio);
            uio= null;
        }

        /// <summary>
        /// ボタンが押された時の動作の設定
        /// </summary>
        /// <param name="no">スポットボタン番号</param>
        /// <param name="func">処理</param>
        public void SetButtonFunc(ButtonNo no, SimpleFunc func)
        {
            // Stored even when no button exists yet, so buttons created later pick it up. Null
            // clears the existing listener and removes the entry, so later buttons get no
            // handler.
            if (func != null)
                buttonFuncs[no] = func;
            else
                buttonFuncs.Remove(no);
            // A live button is rebound immediately: all old listeners go, and the new lambda
            // captures func directly instead of looking it up in buttonFuncs.
            if (buttons.ContainsKey(no))
            {
                buttons[no].onClick.RemoveAllListeners();
                if (func != null)
                {
                    buttons[no].onClick.AddListener(() => {
                        func();
                    });
                }
            }
        }

        public void SetActive( bool isActive )
        {
            uio.SetActive( isActive );
        }

        /// <summary>
        /// マスターデータをもとに画面の情報を更新する
        /// </summary>
        public void Update()
        {
            // Each helper below sets values on the UIO, and the single uio.Update at the end
            // applies them together.
            if (uio == null)
                return;

            UpdatePlayer();
            UpdateMoney();
            UpdateChara();
            UpdateRunway();

            uio.Update();
        }

        /// <summary>
        /// プレイヤー情報のUI更新
        /// </summary>
        public void UpdatePlayer()
        {
            if (uio == null)
                return;

            // 経験値
            int exp= userData.playerExp;
            // 経験値のMAXはレベルアップに必要な経験値の量にしてほしいとのこと
            int nextFullExp = userData.PlayerNextFullExp();
            float barPercent = 0f;
            // A zero or negative requirement leaves the bar at 0 instead of dividing by it; for
            // example exp 30 and nextFullExp 120 give 100f * 30 / 120 = 25.
            if (0 < nextFullExp)
                barPercent = 100f * exp / nextFullExp;

            // UI更新
            uio.SetNumber("num_level", userData.playerLv);
            uio.SetSpotBar("bar_level", barPercent);

            // The stamina tags are reused to show current and required experience.
            uio.SetNumber("num_stamina", exp);
            uio.SetNumber("num_stamina_max", nextFullExp);
        }

        /// <summary>
        /// コインの情報更新
        /// </summary>
        public void UpdateMoney()
        {
            if (uio == null)
                return;
            
            // コインとダイヤ
            uio.SetNumber("num_gamemoney", userData.money);
            uio.SetNumber("num_realmoney", userData.coin);
        }

        /// <summary>
        /// キャラ情報の更新
        /// </summary>
        public void UpdateChara()
        {
            if (uio == null)
                return;

            MainField main= MainField.Get();

            // キャラのタグ
            string [] charaNumberTag = new string[]
            {
                "num_friendly_1", "num_friendly_2", "num_friendly_3",
            };
            string [] charaGaugeTag = new string[]
            {
                "friendly_gage01", "friendly_gage03", "friendly_gage02",
            };
            string[] charaIndicatoreTag = new string[]
            {
                "onoff_come_01", "onoff_come_02", "onoff_come_03",
            };

            // Used below as the upper limit of a character's order count for the "coming soon"
            // indicator.
            int comingSoonCnt = masterData.mUtility.client_coming_soon; // 予約なしで登場してくる人数 

            // Tags are paired by index, so charaID 2 uses friendly_gage03 and charaID 3 uses
            // friendly_gage02.
            for (int i = 0; i < 3; i++)
            {
                string gaugeName = charaGaugeTag[i];    // ゲージ
                int charaID = i + 1;

                CaptureTarget captureTarget = userData.captureTarget[charaID];

                uio.SetNumber(charaNumberTag[i], captureTarget.lv);
                // The ratio goes through Util.SmallOf with 1; for example exp 50 of 200 passes
                // 0.25, and a requirement of 0 or less sets 1 directly.
                if(0 < captureTarget.nextFullExp)
                    uio.SetImageRangeY(gaugeName, Util.SmallOf<float>(1f, (float)captureTarget.exp / captureTarget.nextFullExp));
                else
                    uio.SetImageRangeY(gaugeName, 1f);

                // 接客中かどうか
                int indicator = 0;
                // Orders with a positive user_id are skipped, and the first remaining order whose
                // client belongs to this character decides the indicator: 2 if its slot is
                // visited, otherwise 1.
                foreach( ClientOrder.Order order in userData.clientOrder.orders )
                {
                    if (0 < order.user_id)
                        continue;

                    MClient.One c= masterData.mClient.Get(order.client_id);
                    if (charaID == c.chara_id)
                    {
                        if ( main.IsVisitedClient(order.slot))
                            indicator = 2;
                        else
                            indicator = 1;
                        break;
                    }
                }
                // With no matching order, 1 is still shown when the experience span is positive
                // and the character's order count is at most comingSoonCnt, e.g. a count of 2 with
                // a limit of 3; a character missing from chara_cnt stays at 0.
                if ( 0 == indicator && 0 < masterData.mExp.Span(userData.playerLv, charaID))
                {
                    // "coming soon"
                    if (userData.clientOrder.chara_cnt.ContainsKey(charaID) &&
                        userData.clientOrder.chara_cnt[charaID] <= comingSoonCnt)
                    {
                        indicator = 1;
                    }
                }

                uio.ChangeSpotTag(charaIndicatoreTag[i], indicator);
            }

            // チャット「ヘルプ」バッジ
            ButtonNo[] charaButtonsNo= 
            {
                ButtonNo.CHARA_1, ButtonNo.CHARA_2, ButtonNo.CHARA_3,
            };
            // A character button is shown only while it has unread stories; a button not yet
            // created is skipped.
            for (int i= 0; i < 3; ++i)
            {
                int charaNo= i + 1;
                string badgSpotTagName= string.Format("bage_onoff_{0}", i + 1);
                string badgeCountTagName = string.Format("num_badge_{0}", i + 1);

                int unreadCount= userData.UnreadStoryCount(charaNo);
                if (0 < unreadCount)
                {
                    uio.ChangeSpotTag(badgSpotTagName, 1);
                    uio.SetNumber(badgeCountTagName, unreadCount);
                    if (buttons.ContainsKey(charaButtonsNo[i]))
                        buttons[charaButtonsNo[i]].gameObject.SetActive(true);
                }
                else{
                    uio.ChangeSpotTag(badgSpotTagName, 0);
                    if (buttons.ContainsKey(charaButtonsNo[i]))
                        buttons[charaButtonsNo[i]].gameObject.SetActive(false);
                }
            }
        }

        public void UpdateRunway()
        {
            int growCount= 0;
            // Sums GrowCount over the current deck's cards, skipping IDs not in haveCard; an ID
            // listed twice is counted twice.
            List<int> allCards= userData.NowDeck().AllCards(false);
            foreach( int cardUniqueId in allCards)
            {
                if (!userData.haveCard.ContainsKey(cardUniqueId))
                    continue;
                HaveCard haveCard= userData.haveCard[cardUniqueId];
                growCount += haveCard.GrowCount();
            }
            // Badge 4 is the runway badge, shown only for a positive total.
            if (0 < growCount)
            {
                uio.ChangeSpotTag("bage_onoff_4", 1);
                uio.SetNumber("num_badge_4", growCount, 99);
            }
            else
                uio.ChangeSpotTag("bage_onoff_4", 0);
        }

        /// <summary>
        /// 開くボタンを生成する
        /// </summary>
        private void CreateOpenButton()
        {
            // The open button covers the whole pattern_para spot.
            openButtonObj= uio.CreateSpotObject("pattern_para");
            var button= UIHelper.CreateButton(openButtonObj);
            button.onClick.AddListener(() => {
                // Runs on the supplied MonoBehaviour, so the animation stops if that behaviour is
                // disabled or destroyed.
                mono.StartCoroutine(Open());
            });
        }

        /// <summary>
        /// 閉じるボタンを生成する
        /// </summary>
        private void CreateCloseButton()
        {
            closeButtonObj = uio.CreateSpotObject("pattern_para");
            var button = UIHelper.CreateButton(closeButtonObj);
            button.onClick.AddListener(() => {
                mono.StartCoroutine(Close());
            });
        }

        /// <summary>
        /// 開く処理
        /// </summary>
        /// <returns>IEnumerator</returns>
        private IEnumerator Open()
        {
            sound_.PlaySe(Sound.SeID.OPEN_MENU);

            //ボタンの非表示
            ReleaseButtons();
            
            uio.ChangeSpotTag("pattern_para", 1);

            // One frame passes after the tag change before IsFinishedAnimation is polled, and two
            // more pass after it reports done.
            yield return null;
            while (!uio.IsFinishedAnimation("pattern_para"))
                yield return null;
            yield return null;
            yield return null;


            // The open state gets the close button and all spot buttons back; CreateButton ends by
            // calling Update.
            CreateCloseButton();
            CreateButton();
        }

        /// <summary>
        /// 閉じる処理
        /// </summary>
        /// <returns>IEnumerator</returns>
        private IEnumerator Close()
        {
            sound_.PlaySe(Sound.SeID.OPEN_MENU);

            //ボタンの非表示
            ReleaseButtons();
            // キャラ友好度タブをとじきるまでは
            // キャラ友好度ボタンは、みえないように

            uio.ChangeSpotTag("pattern_para", 3);

            yield return null;
            while (!uio.IsFinishedAnimation("pattern_para"))
                yield return null;
            yield return null;
            yield return null;

            // Only the open button is recreated, so spot buttons stay absent while the panel is
            // closed.
            CreateOpenButton();
        }

        /// <summary>
        /// ボタン生成
        /// </summary>
        private void CreateButton()
        {
            // 右上にボタン
            UIOButton upMoneyBtn= UIHelper.CreateUIOButton(uio, "bt_plus_01", 0, 1, false);
            buttons[ButtonNo.MONEY_PLUS] = upMoneyBtn;
            // The listener is attached only if a handler is stored at creation time, and it reads
            // buttonFuncs when clicked rather than capturing the delegate.
            if (buttonFuncs.ContainsKey(ButtonNo.MONEY_PLUS))
            {
                upMoneyBtn.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.MONEY_PLUS]();
                });
            }
            UIOButton upDiaBtn = UIHelper.CreateUIOButton(uio, "bt_plus_02", 0, 1, false);
            buttons[ButtonNo.DIA_PLUS] = upDiaBtn;
            if (buttonFuncs.ContainsKey(ButtonNo.DIA_PLUS))
            {
                upDiaBtn.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.DIA_PLUS]();
                });
            }

            // キャラ友好度 ボタン
            Button charaButton1 = UIHelper.CreateButton( uio.CreateSpotObject( "img00013" ) );
            buttons[ButtonNo.CHARA_1] = charaButton1;
            if (buttonFuncs.ContainsKey(ButtonNo.CHARA_1))
            {
                charaButton1.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.CHARA_1]();
                });
            }
            Button charaButton2 = UIHelper.CreateButton( uio.CreateSpotObject( "img00015" ) );
            buttons[ButtonNo.CHARA_2] = charaButton2;
            if (buttonFuncs.ContainsKey(ButtonNo.CHARA_2))
            {
                charaButton2.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.CHARA_2]();
                });
            }
            Button charaButton3 = UIHelper.CreateButton( uio.CreateSpotObject( "img00014" ) );
            buttons[ButtonNo.CHARA_3] = charaButton3;
            if (buttonFuncs.ContainsKey(ButtonNo.CHARA_3))
            {
                charaButton3.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.CHARA_3]();
                });
            }

            Button runwayButton= UIHelper.CreateButton( uio.CreateSpotObject( "btn_runway" ) );
            buttons[ButtonNo.RUNWAY] = runwayButton;
            if (buttonFuncs.ContainsKey(ButtonNo.RUNWAY))
            {
                runwayButton.onClick.AddListener(() => {
                    buttonFuncs[ButtonNo.RUNWAY]();
                });
            }

            // ボタンの表示状態を更新させる
            Update();
        }

        /// <summary>
        /// ボタン解放
        /// </summary>
        private void ReleaseButtons()
        {
            // Clears all three groups, so SetButtonFunc afterwards only stores handlers until
            // CreateButton runs again.
            if (null != openButtonObj)
            {
                Util.DestroyGameObject(openButtonObj);
                openButtonObj = null;
            }
            if (null != closeButtonObj)
            {
                Util.DestroyGameObject(closeButtonObj);
                closeButtonObj = null;
            }

            foreach( var it in buttons )
            {
                Util.DestroyGameObject(it.Value.gameObject);
            }
            buttons.Clear();
        }

        /// <summary>
        /// Each instance carries one kind of gain, set by its factory, with the other fields left
        /// at 0.
        /// </summary>
        private class GetEffect
        {
            public int exp { get; private set; }
            public int money { get; private set; }
            public int chara_id { get; private set; }
            public int heart { get; private set; }

            private GetEffect()
            {
                exp = money = chara_id = heart = 0;
            }

            public static GetEffect Exp(int exp)
            {
                var getEffect= new GetEffect();
                getEffect.exp = exp;
                return getEffect;
            }
            public static GetEffect Money(int money)
            {
                var getEffect = new GetEffect();
                getEffect.money = money;
                return getEffect;
            }
            public static GetEffect Heart(int chara_id, int heart)
            {
                var getEffect = new GetEffect();
                getEffect.chara_id = chara_id;
                getEffect.heart = heart;
                return getEffect;
            }
        }
        /// <summary>
        /// A first-in, first-out queue read only by UpdateGetEffect; the Get methods just append to
        /// it.
        /// </summary>
        List<GetEffect> getEffects = new List<GetEffect>();
        public bool ExistGetEffect()
        {
            return 0 < getEffects.Count;
        }
        public void GetExp(int exp)
        {
            getEffects.Add( GetEffect.Exp( exp ) );
        }
        public void GetMoney(int money)
        {
            getEffects.Add(GetEffect.Money(money));
        }
        public void GetHeart(int chara_id, int heart)
        {
            getEffects.Add(GetEffect.Heart(chara_id, heart));
        }

        public IEnumerator UpdateGetEffect()
        {
            while(true)
            {
                // Only the head of the queue is shown; effects queued meanwhile wait until it is
                // removed.
                if( 0 < getEffects.Count )
                {
                    var one= getEffects[0];

                    int value= 0;
                    // Checked in the order exp, money, heart; an entry whose value is 0 leaves
                    // ctl_para unchanged and shows 0.
                    if( 0 < one.exp )
                    {
                        uio.ChangeSpotTag("ctl_para", 0);
                        value = one.exp;
                    }
                    else if(0 < one.money )
                    {
                        uio.ChangeSpotTag("ctl_para", 1);
                        value= one.money;
                    }
                    else if( 0 < one.heart )
                    {
                        // The pattern index is offset by the character ID, e.g. chara_id 2 selects
                        // 3.
                        uio.ChangeSpotTag("ctl_para", 1 + one.chara_id);
                        value = one.heart;
                    }
                    // 桁数に応じて画像を切り替える
                    if (10000 <= value)
                        uio.ChangeSpotTag("ctl_number", 5);
                    else if (1000 <= value)
                        uio.ChangeSpotTag("ctl_number", 4);
                    else if (100 <= value)
                        uio.ChangeSpotTag("ctl_number", 3);
                    else if (10 <= value)
                        uio.ChangeSpotTag("ctl_number", 2);
                    else
                        uio.ChangeSpotTag("ctl_number", 1);

                    // The text receives the value after Util.SmallOf with 9999.
                    uio.SetText("txt_para_up", Util.SmallOf(value, 9999));
                    uio.Update();

                    uio.ChangeSpotTag("ctl_baloon", 1);
                    {
                        // Counts down two seconds of frame time, one frame per step.
                        float wait = 2f;
                        while (0f < wait)
                        {
                            yield return null;
                            wait -= Time.deltaTime;
                        }
                    }

                    uio.ChangeSpotTag("ctl_para", 5);
                    uio.ChangeSpotTag("ctl_baloon", 4);

                    yield return null;
                    while (!uio.IsFinishedAnimation("ctl_baloon"))
                        yield return null;

                    // The entry is removed only after the closing balloon animation finishes, so
                    // the next gain cannot overlap it.
                    getEffects.RemoveAt(0);
                }

                yield return null;
            }
        }

        public void SetButtonActive(bool isActive)
        {
            if (null != openButtonObj)
                openButtonObj.SetActive(isActive);
            if (null != closeButtonObj)
                closeButtonObj.SetActive(isActive);

            // Toggles every current button; a later UpdateChara shows or hides the character
            // buttons again based on unread counts.
            foreach (var it in buttons)
            {
                it.Value.gameObject.SetActive(isActive);
            }
        }
    }
}
