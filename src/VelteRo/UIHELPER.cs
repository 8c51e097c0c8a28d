/*
 * Builds and configures uGUI components on existing GameObjects and frees textures held in single
 * references, arrays, lists and dictionaries. Each Create method reuses a component the object
 * already has and otherwise adds it, so a second call on the same object returns the same
 * component instead of stacking a new one. The stream overload of CreateUIOButton ties a
 * UIOButton's press and release callbacks to spot-tag switches on a UIOHelper, and UIOButton
 * tracks press and hover state to decide when those callbacks fire. SlideArea turns pointer
 * movement since a touch start into an offset relative to screen width and tests it against a
 * fixed threshold.
 */
namespace VelteRo {
    using UnityEngine;
    using UnityEngine.UI;
    using UnityEngine.EventSystems;
    using System.Collections.Generic;

    public static class UIHelper {
        /// <summary>
        /// Settings for CreateInputField; a fresh instance leaves mode and contentType at their
        /// enum zero values and both text offsets at 0.
        /// </summary>
        public class InputFieldOption {
            public UnityEngine.UI.Navigation.Mode mode;
            public UnityEngine.UI.InputField.ContentType contentType;
            /// <summary>
            /// Offset of the placeholder and input text from the field's top-left corner; text_y is
            /// negated when applied, so a positive value moves the text down.
            /// </summary>
            public float text_x;
            public float text_y;
        }

        /// <summary>
        /// Returns null for a null object, and returns an existing Button after clearing its
        /// onClick listeners without touching its Image. Otherwise it makes sure an Image exists,
        /// sets its sprite, then adds a Button that shows no transition.
        /// </summary>
        public static Button CreateButton(GameObject obj) {
            // NULL
            if (null == obj) {
                return null;
            }

            // Button
            Button button = obj.GetComponent<Button>();
            // Clearing here lets the caller register new click handlers on reuse without the old
            // ones also firing.
            if (null != button) {
                // 全てのリスナーを削除
                button.onClick.RemoveAllListeners();

                return button;
            }

            // Imageチェック
            Image image = obj.GetComponent<Image>();
            if (null == image) {
                // Imageを生成
                image = obj.AddComponent<Image>();
            }

            // With the debug flag on, the button area is drawn as half-transparent white so it can
            // be seen; otherwise only the sprite changes and the Image colour is left as it was.
            if (DebugFlag.Value(DebugFlag.Type.BUTTON_VISIBLE)) {
                image.sprite = Util.LoadWhiteSprite();
                image.color = new Color(1, 1, 1, 0.5f);
            } else {
                // Imageを変更
                image.sprite = Util.LoadDefaultSprite();
            }

            // Buttonを生成
            button = obj.AddComponent<Button>();

            // 変化無し
            button.transition = Selectable.Transition.None;

            return button;
        }

        /// <summary>
        /// Same steps as CreateButton, but looks for and adds a UIOButton; on reuse only onClick is
        /// cleared, and any callbacks set through SetPointerFunc stay in place.
        /// </summary>
        public static UIOButton CreateUIOButton(GameObject obj) {
            // NULL
            if (null == obj) {
                return null;
            }

            // Button
            UIOButton button = obj.GetComponent<UIOButton>();
            if (null != button) {
                // 全てのリスナーを削除
                button.onClick.RemoveAllListeners();

                return button;
            }

            // Imageチェック
            Image image = obj.GetComponent<Image>();
            if (null == image) {
                // Imageを生成
                image = obj.AddComponent<Image>();
            }

            if (DebugFlag.Value(DebugFlag.Type.BUTTON_VISIBLE)) {
                image.sprite = Util.LoadWhiteSprite();
                image.color = new Color(1, 1, 1, 0.5f);
            } else {
                // Imageを変更
                image.sprite = Util.LoadDefaultSprite();
            }

            // Buttonを生成
            button = obj.AddComponent<UIOButton>();

            // 変化無し
            button.transition = Selectable.Transition.None;

            return button;
        }

        // ストリーム便利関数
        public static UIOButton CreateUIOButton(UIOHelper uio, string spot, int off = 0, int on = 1, bool isListIn = true)
        {
            UIOButton button = CreateUIOButton(uio.CreateSpotObject(spot, isListIn));

            // The first delegate is the release callback and the second the press callback, so
            // pressing switches the spot's tag to on (1 by default) and releasing or leaving
            // switches it back to off (0 by default).
            button.SetPointerFunc(() => {
                uio.ChangeSpotTag(spot, off, 0, true);
            }, () => {
                uio.ChangeSpotTag(spot, on, 0, true);
            });

            return button;
        }

        /// <summary>
        /// Unlike the other Create methods, an existing ButtonHold is returned with nothing
        /// cleared, and no transition is set on a new one.
        /// </summary>
        public static ButtonHold CreateButtonHold(GameObject obj) {
            // NULL
            if (null == obj) {
                return null;
            }

            //ButtonHold
            ButtonHold holdButton = obj.GetComponent<ButtonHold>();
            if (null != holdButton) {
                return holdButton;
            }

            // Imageチェック
            Image image = obj.GetComponent<Image>();
            if (null == image) {
                image = obj.AddComponent<Image>();
            }
            if (DebugFlag.Value(DebugFlag.Type.BUTTON_VISIBLE)) {
                image.sprite = Util.LoadWhiteSprite();
                image.color = new Color(1, 1, 1, 0.5f);
            } else {
                // Imageを変更
                image.sprite = Util.LoadDefaultSprite();
            }

            // ButtonHoldを生成
            holdButton = obj.AddComponent<ButtonHold>();

            return holdButton;
        }

        public static InputField CreateInputField(GameObject obj, int fontSize, int limit, string emptyText) {
            // A default option gives navigation mode and content type their zero values and no
            // text offset.
            return CreateInputField(obj, fontSize, limit, emptyText, new InputFieldOption());
        }

        /// <summary>
        /// An existing InputField is returned untouched. Otherwise it adds an Image, a RectMask2D
        /// and the InputField, then builds two child Text objects, a placeholder and the input
        /// text, that share font, size, position and offset and differ only in alpha.
        /// </summary>
        public static InputField CreateInputField(GameObject obj, int fontSize, int limit, string emptyText, InputFieldOption option) {
            // NULL
            if (null == obj) {
                return null;
            }

            InputField inputField = obj.GetComponent<InputField>();

            // すでにあるInputField
            if (null != inputField) {
                return inputField;
            }

            // Imageチェック
            Image image = obj.GetComponent<Image>();
            if (null == image) {
                // Imageを生成
                image = obj.AddComponent<Image>();
            }

            // Imageを変更
            image.sprite = Util.LoadDefaultSprite();

            // mask チェック
            RectMask2D mask = obj.GetComponent<RectMask2D>();
            // The mask clips the child texts to the field's rect, since both are set to overflow
            // rather than wrap.
            if (null == mask) {
                obj.AddComponent<RectMask2D>();
            }

            // InputFieldを生成
            inputField = obj.AddComponent<InputField>();

            //「2」入力の際に再入力を求められない件の対応 (2024.02.21)
            inputField.contentType = option.contentType;

            // 文字制限リミッター有効化
            inputField.characterLimit = limit;

            //選択優先度を一番下に
            Navigation nav = inputField.navigation;
            // Navigation is a struct, so the copy has to be written back for the mode change to
            // take effect.
            nav.mode = option.mode;
            inputField.navigation = nav;


            // Used both as the children's parent and as their size; sizeDelta equals the field's
            // real size only when its anchors coincide.
            RectTransform rectImage = obj.GetComponent<RectTransform>();

            // 使用フォント
            Font font = MaterialData.Get().GetTextFont(0);

            //======================================================================
            // 初期テキストオブジェクト生成
            //======================================================================
            GameObject objPlaceholder = new GameObject();
            // Adding a Text gives the new object a RectTransform, which the next line relies on.
            Text placeholder = objPlaceholder.AddComponent<Text>();
            RectTransform rectPlaceholder = objPlaceholder.GetComponent<RectTransform>();


            // 名前
            objPlaceholder.name = "Placeholder";


            // 親に追加
            rectPlaceholder.SetParent(rectImage);

            // アンカー
            rectPlaceholder.anchorMin = new Vector2(0, 1);
            rectPlaceholder.anchorMax = new Vector2(0, 1);

            // ピボット
            rectPlaceholder.pivot = new Vector2(0, 1);

            // ポジション
            rectPlaceholder.anchoredPosition3D = new Vector3(0, 0, 0);

            // 大きさ
            rectPlaceholder.sizeDelta = rectImage.sizeDelta;

            // スケール
            rectPlaceholder.localScale = new Vector3(1, 1, 1);

            // Position
            rectPlaceholder.anchoredPosition = new Vector2(option.text_x, -option.text_y);


            // フォント
            placeholder.font = font;


            // サイズ
            placeholder.fontSize = fontSize;


            // テキスト
            placeholder.text = emptyText;


            // rich text
            placeholder.supportRichText = false;


            // 透明度 表示128
            placeholder.color = new Color32(50, 50, 50, 128);


            // 。。ですとなるのを防ぐ為
            placeholder.horizontalOverflow = HorizontalWrapMode.Overflow;
            // With both overflow modes set, the text is neither wrapped nor cut off by its own
            // rect, and the RectMask2D does the clipping.
            placeholder.verticalOverflow = VerticalWrapMode.Overflow;

            // InputFieldに設定
            inputField.placeholder = placeholder;


            //======================================================================
            // テキストオブジェクト生成
            //======================================================================
            GameObject objText = new GameObject();
            // Built exactly like the placeholder except that its text is left empty and its colour
            // is fully opaque.
            Text text = objText.AddComponent<Text>();
            RectTransform rectText = objText.GetComponent<RectTransform>();


            // 名前
            objText.name = "Text";


            // 親に追加
            rectText.SetParent(rectImage);

            // アンカー
            rectText.anchorMin = new Vector2(0, 1);
            rectText.anchorMax = new Vector2(0, 1);

            // ピボット
            rectText.pivot = new Vector2(0, 1);

            // ポジション
            rectText.anchoredPosition3D = new Vector3(0, 0, 0);

            // 大きさ
            rectText.sizeDelta = rectImage.sizeDelta;

            // スケール
            rectText.localScale = new Vector3(1, 1, 1);

            // Position
            rectText.anchoredPosition = new Vector2(option.text_x, -option.text_y);
            
            // フォント
            text.font = font;


            // サイズ
            text.fontSize = fontSize;


            // rich text
            text.supportRichText = false;


            // 透明度 表示255
            text.color = new Color32(50, 50, 50, 255);


            // 。。ですとなるのを防ぐ為
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
            text.verticalOverflow = VerticalWrapMode.Overflow;


            // InputFieldに設定
            inputField.textComponent = text;

            return inputField;
        }

        /// <summary>
        /// Returns null for a null object, and clears every entry of an existing EventTrigger
        /// before returning it. A new trigger gets the default sprite with no debug-flag branch.
        /// </summary>
        public static EventTrigger CreateEventTrigger(GameObject obj) {
            // NULL
            if (null == obj) {
                return null;
            }

            // EventTrigger
            EventTrigger trigger = obj.GetComponent<EventTrigger>();
            if (null != trigger) {
                // 全てのトリガーをクリア
                trigger.triggers.Clear();

                return trigger;
            }

            // Imageチェック
            Image image = obj.GetComponent<Image>();
            if (null == image) {
                // Imageを生成
                image = obj.AddComponent<Image>();
            }

            // Imageを変更
            image.sprite = Util.LoadDefaultSprite();

            // EventTriggerを生成
            trigger = obj.AddComponent<EventTrigger>();

            return trigger;
        }

        // ScrollViewにEventTriggerを追加する時に使用する
        // 特定イベント時に、ScrollRectのイベントを呼び出す
        public static void EventTriggerToScrollRect(ScrollRect parent, EventTrigger trigger) {
            // An EventTrigger handles drag events itself, so a child carrying one inside a
            // ScrollRect would stop the view from scrolling; these entries pass begin, drag and
            // end on to the ScrollRect. Each call adds three more entries, so calling it twice
            // forwards every event twice.
            EventTriggerToScrollRect_OnBeginDrag(parent, trigger);
            EventTriggerToScrollRect_OnEndDragp(parent, trigger);
            EventTriggerToScrollRect_OnDrag(parent, trigger);
        }

        public static void EventTriggerToScrollRect_OnBeginDrag(ScrollRect parent, EventTrigger trigger) {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.BeginDrag;
            entry.callback.AddListener((eventData) => {
                // The cast gives null if the event data is not pointer data; the standard input
                // modules send PointerEventData for drag events.
                parent.OnBeginDrag(eventData as PointerEventData);
            });

            // 登録
            trigger.triggers.Add(entry);
        }

        public static void EventTriggerToScrollRect_OnEndDragp(ScrollRect parent, EventTrigger trigger) {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.EndDrag;
            entry.callback.AddListener((eventData) => {
                parent.OnEndDrag(eventData as PointerEventData);
            });

            // 登録
            trigger.triggers.Add(entry);
        }

        public static void EventTriggerToScrollRect_OnDrag(ScrollRect parent, EventTrigger trigger) {
            EventTrigger.Entry entry = new EventTrigger.Entry();
            entry.eventID = EventTriggerType.Drag;
            entry.callback.AddListener((eventData) => {
                parent.OnDrag(eventData as PointerEventData);
            });

            // 登録
            trigger.triggers.Add(entry);
        }

        // テクスチャ解放
        public static void ReleaseTexture(ref Texture texture) {
            // Taking the reference lets the caller's variable be set to null after the texture is
            // destroyed.
            if (null == texture) {
                return;
            }

            Util.DestroyAny(texture);

            texture = null;
        }

        // テクスチャ解放
        public static void ReleaseTextures(Texture[] textures) {
            if (null == textures) {
                return;
            }

            // Leaves the array and its elements as they are; the ref overload below also sets the
            // caller's array to null.
            foreach (Texture texture in textures) {
                Util.DestroyAny(texture);
            }
        }

        // テクスチャ解放
        public static void ReleaseTextures(List<Texture> list) {
            if (null == list) {
                return;
            }

            foreach (Texture texture in list) {
                Util.DestroyAny(texture);
            }

            // Clearing drops the references to the destroyed textures so the list can be refilled.
            list.Clear();
        }

        // テクスチャ解放
        public static void ReleaseTextures(List<Texture2D> list) {
            if (null == list) {
                return;
            }

            foreach (Texture2D texture in list) {
                Util.DestroyAny(texture);
            }

            list.Clear();
        }

        // テクスチャ解放
        public static void ReleaseTextures(Dictionary<int, Texture> dict) {
            if (null == dict) {
                return;
            }

            // Only the values are destroyed; the int keys are discarded by Clear.
            foreach (var pair in dict) {
                Util.DestroyAny(pair.Value);
            }

            dict.Clear();
        }

        // テクスチャ解放
        public static void ReleaseTextures(ref Texture[] list) {
            if (null == list) {
                return;
            }

            foreach (Texture texture in list) {
                Util.DestroyAny(texture);
            }

            // Sets the caller's array to null, so a later call returns at the null check.
            list = null;
        }
    }


    /// <summary>
    /// Intended order is TouchStart on press, TouchMove while the pointer moves, the Slide queries,
    /// then Reset on release. Offsets are divided by screen width on both axes, so MOVE_VALUE 0.05
    /// is 5% of the width: on a 1000-pixel-wide screen, a drag from x 500 to x 400 gives movePos.x
    /// 0.1 and SlideLeft returns true.
    /// </summary>
    public class SlideArea
    {
        private readonly float MOVE_VALUE = 0.05f;

        public SlideArea()
        {
            startPos = new Vector3();
            movePos = new Vector3();
            onTouch = false;
        }

        public Vector3 movePos { get; private set; }
        public bool onTouch { get; private set; }

        public void TouchStart()
        {
            startPos = Input.mousePosition;
            onTouch = true;
        }

        public void TouchMove()
        {
            if (onTouch)
            {
                // Start minus current: moving up or right gives negative components, because
                // screen y grows upward.
                movePos = (startPos - Input.mousePosition) / Screen.width;
            }
        }

        /// <summary>
        /// Only onTouch is cleared; movePos keeps its last value, and only TouchMove overwrites it.
        /// </summary>
        public void Reset()
        {
            onTouch = false;
        }

        public bool SlideUp()
        {
            // Every query returns false while no touch is active, whatever movePos holds.
            return onTouch ? (movePos.y < -MOVE_VALUE) : false;
        }

        public bool SlideDown()
        {
            return onTouch ? (movePos.y > MOVE_VALUE) : false;
        }

        public bool SlideLeft()
        {
            return onTouch ? (movePos.x > MOVE_VALUE) : false;
        }

        public bool SlideRight()
        {
            return onTouch ? (movePos.x < -MOVE_VALUE) : false;
        }
        private Vector3 startPos;
    }

    /// <summary>
    /// Adds press and release callbacks to Button. isOn_ means a press has not yet been released,
    /// and isEnter_ means the pointer is over the button during that press. Pressing calls the down
    /// callback. Dragging out calls the up callback, and dragging back in calls the down callback
    /// again. Releasing over the button calls the up callback, so down and up calls stay paired.
    /// </summary>
    public class UIOButton : Button
    {
        public delegate void OnPonterFunc();

        private OnPonterFunc onPonterUpFunc_;
        private OnPonterFunc onPonterDownFunc_;

        private bool isOn_;

        private bool isEnter_;

        public void SetPointerFunc(OnPonterFunc onPonterUpFunc, OnPonterFunc onPonterDownFunc)
        {
            onPonterUpFunc_ = onPonterUpFunc;
            onPonterDownFunc_ = onPonterDownFunc;
        }

        public void ResetPointerFunc()
        {
            // Fires the release callback once more before both callbacks are dropped, so anything
            // switched on by a press is switched back off.
            ResetPointer();
            SetPointerFunc(null, null);
        }

        /// <summary>
        /// Calls the release callback whatever the current state is, and clears isOn_ but not
        /// isEnter_.
        /// </summary>
        public void ResetPointer()
        {
            isOn_ = false;

            if (null != onPonterUpFunc_)
            {
                onPonterUpFunc_();
            }
        }

        // オーバーライド

        public override void OnPointerDown(PointerEventData eventData)
        {
            base.OnPointerDown(eventData);

            if (null != onPonterDownFunc_)
            {
                onPonterDownFunc_();
            }

            isOn_ = true;

            isEnter_ = true;
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            base.OnPointerUp(eventData);

            // If the pointer already left, OnPointerExit has sent the release, so it is not sent
            // twice. For example, press, exit, enter and release give down, up, down, up.
            if (isEnter_)
            {
                if (null != onPonterUpFunc_)
                {
                    onPonterUpFunc_();
                }
            }

            isOn_ = false;

            isEnter_ = false;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            // A pointer that only hovers and leaves fires nothing, because isOn_ is false without
            // a press.
            if (isOn_ && isEnter_)
            {
                if (null != onPonterUpFunc_)
                {
                    onPonterUpFunc_();
                }
            }

            isEnter_ = false;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // Re-entering while the press is still held restores the pressed state through the
            // down callback.
            if (isOn_)
            {
                if (null != onPonterDownFunc_)
                {
                    onPonterDownFunc_();
                }
            }

            isEnter_ = true;
        }
    }
}
