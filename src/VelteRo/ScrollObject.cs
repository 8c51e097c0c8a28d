/*
 * Builds a scroll view entirely in code and wraps it in a fluent configuration API. The
 * constructor creates a masked "Scroll" root carrying a SmoothScrollRect and a child "Content"
 * that holds either a VerticalLayoutGroup or a HorizontalLayoutGroup, chosen once by the direction
 * flag, plus a ContentSizeFitter. Every padding, spacing, alignment and normalized-position call
 * is routed to the one axis and layout group picked at construction. Items passed to AddObject
 * become children of Content and are tracked in a list, so they can later be removed by index or
 * all together. Release destroys the root, and with it Content and every child still attached.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

namespace VelteRo
{
    /// <summary>
    /// スクロールするオブジェクトを管理するクラス
    /// </summary>
    public class ScrollObject
    {
        /// <summary>
        /// スクロールする方向 縦がtrue 横がfalse
        /// </summary>
        private bool isVertical_ = false;

        /// <summary>
        /// スクロールの箱としての機能を持つオブジェクト
        /// Imageはマスク用
        /// </summary>
        private GameObject thisObject_ = null;

        /// <summary>
        /// ScrollRect
        /// </summary>
        private SmoothScrollRect scrollRect_ = null;

        /// <summary>
        /// thisObject_ についているRectTransform
        /// </summary>
        private RectTransform rectTransform_ = null;

        /// <summary>
        /// スクロールする中身のオブジェクトの親オブジェクトのRectTransform
        /// </summary>
        private RectTransform contentRectTransform_ = null;

        /// <summary>
        /// Contentの子オブジェクトを縦に並べるコンポーネント
        /// </summary>
        private VerticalLayoutGroup verticalLayout_ = null;

        /// <summary>
        /// Contentの子オブジェクトを横に並べるコンポーネント
        /// </summary>
        private HorizontalLayoutGroup horizontalLayout_ = null;

        /// <summary>
        /// スクロールするオブジェクトリスト
        /// </summary>
        private List<GameObject> scrollObjects_ = new List<GameObject>();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="parent">親オブジェクトのTransform</param>
        /// <param name="width">サイズ</param>
        /// <param name="height">サイズ</param>
        /// <param name="isVertical">スクロールする方向 縦がtrue 横がfalse</param>
        public ScrollObject(Transform parent, float width, float height, bool isVertical = true)
        {
            // The flag is fixed here; every later method branches on it, and only the matching
            // layout group is ever created, so the other one stays null.
            isVertical_ = isVertical;

            thisObject_ = new GameObject();
            thisObject_.name = "Scroll";
            rectTransform_ = thisObject_.AddComponent<RectTransform>();
            // Anchors and pivot at the top-left corner (0,1), so Position moves the view's
            // top-left corner relative to the parent's top-left.
            rectTransform_.anchorMin = new Vector2(0, 1);
            rectTransform_.anchorMax = new Vector2(0, 1);
            rectTransform_.pivot = new Vector2(0, 1);
            rectTransform_.sizeDelta = new Vector2(width, height);
            // worldPositionStays false keeps the anchor, pivot and size set above as local values
            // under the new parent.
            thisObject_.transform.SetParent( parent, false );

            thisObject_.AddComponent<RectMask2D>();
            Image image = thisObject_.AddComponent<Image>();
            // Alpha 0 leaves the Image on the root but draws nothing visible.
            image.color = new Color(0, 0, 0, 0);

            // Inertia and wheel settings set here are only defaults; DecelerationRate and
            // ScrollSensitivity overwrite them later.
            scrollRect_ = thisObject_.AddComponent<SmoothScrollRect>();
            scrollRect_.vertical = isVertical_;
            scrollRect_.horizontal = !isVertical_;
            scrollRect_.decelerationRate = 0.5f;
            scrollRect_.scrollSensitivity = 1.5f;

            GameObject contentObject = new GameObject();
            contentObject.name = "Content";
            contentRectTransform_ = contentObject.AddComponent<RectTransform>();
            // Starts Content at the view's size; the ContentSizeFitter added below then resizes it
            // along the scroll axis only.
            contentRectTransform_.sizeDelta = rectTransform_.sizeDelta;
            contentRectTransform_.SetParent(rectTransform_, false);

            scrollRect_.content = contentRectTransform_;

            if (isVertical_)
            {
                verticalLayout_ = contentObject.AddComponent<VerticalLayoutGroup>();
                verticalLayout_.childForceExpandWidth = false;
                verticalLayout_.childForceExpandHeight = false;
                verticalLayout_.childAlignment = TextAnchor.UpperLeft;

                // A pivot at the top edge keeps the first item at the top while the fitter grows
                // Content downward as items are added.
                contentRectTransform_.pivot = new Vector2(0.5f, 1f);

                // Must follow the AddComponent above, because Padding writes to verticalLayout_
                // and would hit null before it exists; gives left 0, top 15, right and bottom 0.
                Padding(0, 15);
            }
            else
            {
                horizontalLayout_ = contentObject.AddComponent<HorizontalLayoutGroup>();
                horizontalLayout_.childForceExpandWidth = false;
                horizontalLayout_.childForceExpandHeight = false;
                horizontalLayout_.childAlignment = TextAnchor.UpperLeft;

                // A pivot at the left edge lets Content grow to the right while its left side
                // stays in place.
                contentRectTransform_.pivot = new Vector2(0, 0.5f);

                Padding(15, 0);
            }
            // Runs after either branch, so exactly one layout group exists by the time the spacing
            // is written.
            Spacing( 30f );

            // Preferred size is used only along the scroll axis; the cross axis stays
            // Unconstrained and keeps the size copied from the root.
            ContentSizeFitter ccsf = contentObject.AddComponent<ContentSizeFitter>();
            if ( isVertical_ )
            {
                ccsf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
                ccsf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            }
            else
            {
                ccsf.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
                ccsf.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            }
        }

        /// <summary>
        /// These four methods forward pointer events or a drag reset to the SmoothScrollRect, so
        /// another handler can pass along drags that did not start on this view.
        /// </summary>
        public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData e)
        {
            scrollRect_.OnBeginDrag(e);
        }

        public void OnDrag(UnityEngine.EventSystems.PointerEventData e)
        {
            scrollRect_.OnDrag(e);
        }

        public void OnEndDrag(UnityEngine.EventSystems.PointerEventData e)
        {
            scrollRect_.OnEndDrag(e);
        }

        public void OnResetDrag()
        {
            scrollRect_.ResetDrag();
        }

        /// <summary>
        /// オブジェクト位置の設定
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Position(float x, float y)
        {
            // The Vector3 converts implicitly to Vector2 when the other overload is called, so the
            // z of 0 is dropped.
            return this.Position(new Vector3(x, y, 0f));
        }

        /// <summary>
        /// オブジェクト位置の設定
        /// </summary>
        /// <param name="position">X, Y座標</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Position(Vector2 position)
        {
            // The offset is measured from the top-left anchor set in the constructor.
            rectTransform_.anchoredPosition = position;
            return this;
        }

        /// <summary>
        /// Contentのピボットを設定
        /// </summary>
        /// <param name="size">ピボット</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Pivot(Vector2 size)
        {
            // Changes the pivot of Content, not of the root, replacing the axis-based pivot chosen
            // in the constructor.
            contentRectTransform_.pivot = size;
            return this;
        }

        /// <summary>
        /// 左と上のパディングを設定
        /// 上下左右を設定する場合は、Padding(int left, int right, int top, int bottom)
        /// </summary>
        /// <param name="left">左パディング</param>
        /// <param name="top">上パディング</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Padding(int left, int top)
        {
            // Right and bottom are reset to 0; for example Padding(10, 20) leaves left 10, top 20,
            // right 0, bottom 0.
            return Padding(left, 0, top, 0);
        }

        /// <summary>
        /// 上下左右のパディングを設定
        /// </summary>
        /// <param name="left">左パディング</param>
        /// <param name="right">右パディング</param>
        /// <param name="top">上パディング</param>
        /// <param name="bottom">下パディング</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Padding(int left, int right, int top, int bottom)
        {
            // Writes into the layout group's existing padding object field by field.
            if (isVertical_)
            {
                verticalLayout_.padding.left = left;
                verticalLayout_.padding.right = right;
                verticalLayout_.padding.top = top;
                verticalLayout_.padding.bottom = bottom;
            }
            else
            {
                horizontalLayout_.padding.left = left;
                horizontalLayout_.padding.right = right;
                horizontalLayout_.padding.top = top;
                horizontalLayout_.padding.bottom = bottom;
            }
            return this;
        }

        /// <summary>
        /// 子オブジェクト同士の距離を取る
        /// </summary>
        /// <param name="space">スペース</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Spacing(float space)
        {
            if (isVertical_)
            {
                verticalLayout_.spacing = space;
            }
            else
            {
                horizontalLayout_.spacing = space;
            }
            return this;
        }

        /// <summary>
        /// 子オブジェクトの配置を設定
        /// </summary>
        /// <param name="anchor">アンカー</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Anchor(TextAnchor anchor)
        {
            if (isVertical_)
            {
                verticalLayout_.childAlignment = anchor;
            }
            else
            {
                horizontalLayout_.childAlignment = anchor;
            }
            return this;
        }

        /// <summary>
        /// 慣性時のスクロール効果の設定
        /// </summary>
        /// <param name="value">MovementType</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject MovementType(ScrollRect.MovementType value)
        {
            // These setters write straight to the SmoothScrollRect and return this, so calls can
            // be chained after construction.
            scrollRect_.movementType = value;
            return this;
        }

        /// <summary>
        /// エラスティック値設定
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject Elasticity(float value)
        {
            scrollRect_.elasticity = value;
            return this;
        }

        /// <summary>
        /// 慣性の強弱
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject DecelerationRate(float value)
        {
            scrollRect_.decelerationRate = value;
            return this;
        }

        /// <summary>
        /// マウスホイール回転時の移動距離調整
        /// </summary>
        /// <param name="value">値</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject ScrollSensitivity(float value)
        {
            scrollRect_.scrollSensitivity = value;
            return this;
        }

        /// <summary>
        /// スクロールを停止する
        /// </summary>
        public void StopMovement()
        {
            scrollRect_.StopMovement();
        }

        /// <summary>
        /// スクロールの位置を設定
        /// </summary>
        /// <param name="pos">スクロール位置</param>
        /// <returns>ScrollObject</returns>
        public ScrollObject NormalizedPosition(float pos)
        {
            // The value is a normalized ScrollRect position, usually 0 to 1 along the active axis;
            // on the vertical axis 1 is the top and 0 the bottom.
            if (isVertical_)
            {
                scrollRect_.verticalNormalizedPosition = pos;
            }
            else
            {
                scrollRect_.horizontalNormalizedPosition = pos;
            }
            return this;
        }

        /// <summary>
        /// スクロールの位置を取得
        /// </summary>
        /// <returns>スクロールの位置</returns>
        public float NormalizedPosition()
        {
            if (isVertical_)
            {
                return scrollRect_.verticalNormalizedPosition;
            }
            return scrollRect_.horizontalNormalizedPosition;
        }

        /// <summary>
        /// スクロールするオブジェクトを追加
        /// </summary>
        /// <param name="obj">GameObject</param>
        /// <param name="width">スクロールオブジェクトに対する追加するオブジェクトの幅</param>
        /// <param name="height">スクロールオブジェクトに対する追加するオブジェクトの高さ</param>
        public void AddObject(GameObject obj, float width, float height)
        {
            // The layout group reads these minimums when sizing the item along both axes.
            LayoutElement le = obj.AddComponent<UnityEngine.UI.LayoutElement>();
            le.minWidth = width;
            le.minHeight = height;

            // false keeps the object's local layout values when it moves under Content.
            obj.transform.SetParent(contentRectTransform_, false);

            // The list order matches the order of AddObject calls, which is what RemoveAt indexes
            // by.
            scrollObjects_.Add(obj);
        }

        /// <summary>
        /// スクロールするオブジェクトを追加
        /// </summary>
        /// <param name="obj">GameObject</param>
        /// <param name="size">スクロールオブジェクトに対する追加するオブジェクトのサイズ</param>
        public void AddObject(GameObject obj, Vector2 size)
        {
            this.AddObject(obj, size.x, size.y);
        }

        /// <summary>
        /// シーンが変更されるなど、ScrollObjectを開放するタイミングで呼ばれるべき
        /// スクロールするオブジェクトをリセット
        /// </summary>
        /// <param name="isDestory">スクロールオブジェクトを破棄するかどうか true 破棄する false 破棄しない</param>
        public void ResetScrollObjects( bool isDestory = true )
        {
            // With false the objects are only forgotten: they stay under Content and are no longer
            // reachable through this class.
            if ( isDestory )
                Util.DestroyGameObjects( scrollObjects_ );
            scrollObjects_.Clear();
            // Both axes are set to 0, moving a vertical view to its bottom end and a horizontal
            // view to its left end.
            scrollRect_.verticalNormalizedPosition = 0f;
            scrollRect_.horizontalNormalizedPosition = 0f;
        }

        /// <summary>
        /// 縦スクロールバーのプレハブを取得
        /// </summary>
        /// <returns>縦スクロールバーのプレハブ</returns>
        public static GameObject VerticalScrollBarPrefab()
        {
            // Resources.Load returns null when no prefab exists at this path.
            return Resources.Load<GameObject>("Prefab/Scroll/VerticalScrollBar");
        }

        /// <summary>
        /// 横スクロールバーのプレハブを取得
        /// </summary>
        /// <returns>横スクロールバーのプレハブ</returns>
        public static GameObject HorizontalScrollBarPrefab()
        {
            return Resources.Load<GameObject>("Prefab/Scroll/HorizontalScrollBar");
        }

        /// <summary>
        /// スクロールバー設定
        /// </summary>
        /// <param name="scrollBar">Scrollbar</param>
        public void SetScrollBar(Scrollbar scrollBar)
        {
            // Attaches the bar only to the active axis; the other scrollbar property is left
            // unchanged.
            if (isVertical_)
            {
                scrollRect_.verticalScrollbar = scrollBar;
            }
            else
            {
                scrollRect_.horizontalScrollbar = scrollBar;
            }
        }

        /// <summary>
        /// スクロールするオブジェクトの削除
        /// </summary>
        /// <param name="index">削除するオブジェクトのインデックス</param>
        /// <param name="deleteObject">オブジェクトを削除するかどうか</param>
        public void RemoveAt(int index, bool deleteObject = true)
        {
            // An out-of-range index, including any index into an empty list, returns without doing
            // anything.
            if (index < 0 || scrollObjects_.Count <= index)
                return;

            GameObject removeObject = scrollObjects_[index];
            // The entry leaves the list first; with deleteObject false the object stays parented
            // under Content.
            scrollObjects_.RemoveAt(index);

            if (deleteObject)
            {
                Util.DestroyGameObject(removeObject);
            }
        }

        /// <summary>
        /// スクロールするオブジェクトを全て削除
        /// </summary>
        /// <param name="deleteObject">オブジェクトを削除するかどうか</param>
        public void RemoveAll(bool deleteObject = true)
        {
            // Unlike ResetScrollObjects, the scroll position is left where it is.
            if (deleteObject)
                Util.DestroyGameObjects(scrollObjects_);
            scrollObjects_.Clear();
        }
        /// <summary>
        /// ScrollObjectを開放する
        /// 関連付けていたGameObjectは破棄する
        /// </summary>
        public void Release()
        {
            // Destroying the root also destroys Content and every item still under it; the null
            // check makes a second call do nothing.
            if (null != thisObject_)
            {
                Util.DestroyGameObject(thisObject_);
                thisObject_ = null;
            }
        }
        /// <summary>
        /// ScrollObjectを開放する
        /// 関連付けていたGameObjectは破棄する
        /// </summary>
        /// <param name="p">ScrollObject</param>
        public static void Release(ref ScrollObject p)
        {
            // Releases the view and clears the caller's variable; a null reference is ignored.
            if (null != p)
            {
                p.Release();
                p = null;
            }
        }
    }
}
