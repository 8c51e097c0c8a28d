/*
 * Builds a scroll view in code. The view is a top-left-anchored "Scroll" object with an Image, a
 * RectMask2D and a SmoothScrollRect, holding a child "Content" that carries SavingScroll and
 * SavingScrollController. Callers register pooled item objects with AddObject, then ObjectCommit
 * passes the direction, the object list and the padding to SavingScroll and the data count to the
 * controller. Resize later changes only the count and the scroll position. Padding and Spacing
 * only store values, which reach the scroll on the next ObjectCommit or Resize. Most setters
 * return this so calls can be chained.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VelteRo
{
    using SavingScrollItemFunc = VelteRo.SavingScrollItem.SavingScrollItemFunc;
    using RectTransformList = List<UnityEngine.RectTransform>;

    /// <summary>
    /// 軽量スクロール ユーティリティ
    /// </summary>
    public class SavingScrollObject
    {
        /// <summary>
        /// Defaults to vertical scrolling.
        /// </summary>
        public SavingScrollObject(Transform parent, float width, float height)
           : this(parent, width, height, true)
        {
        }

        public SavingScrollObject(Transform parent, float width, float height, bool isVertical)
        {
            isVertical_ = isVertical;
            baseWidth_ = width;
            baseHeight_ = height;

            thisObject_ = new GameObject();
            thisObject_.name = "Scroll";
            rectTransform_ = thisObject_.AddComponent<RectTransform>();
            // Anchors and pivot at the top-left corner make anchoredPosition an offset from the
            // parent's top-left corner.
            rectTransform_.anchorMin = new Vector2(0f, 1f);
            rectTransform_.anchorMax = new Vector2(0f, 1f);
            rectTransform_.pivot = new Vector2(0f, 1f);
            rectTransform_.sizeDelta = new Vector2(width, height);

            // worldPositionStays false keeps the local size and anchors set above instead of
            // keeping the world placement.
            thisObject_.transform.SetParent(parent, false);

            // The Image gives the rect a graphic that can receive pointer events, and RectMask2D
            // clips the content to the viewport.
            UnityEngine.UI.Image image = thisObject_.AddComponent<UnityEngine.UI.Image>();
            image.sprite = Util.LoadDefaultSprite();
            thisObject_.AddComponent<UnityEngine.UI.RectMask2D>();

            scrollRect_ = thisObject_.AddComponent<SmoothScrollRect>();
            scrollRect_.vertical = isVertical_;
            scrollRect_.horizontal = !isVertical_;
            // These starting values can be changed later through DecelerationRate and
            // ScrollSensitivity.
            scrollRect_.decelerationRate = 0.5f;
            scrollRect_.scrollSensitivity = 1.5f;

            GameObject contentObject = new GameObject();
            contentObject.name = "Content";
            contentRectTransform_ = contentObject.AddComponent<RectTransform>();
            contentRectTransform_.anchorMin = new Vector2(0f, 1f);
            contentRectTransform_.anchorMax = new Vector2(0f, 1f);
            contentRectTransform_.pivot = new Vector2(0f, 1f);
            // Content starts at the viewport size; SavingScrollController later resets its length
            // along the scroll axis.
            contentRectTransform_.sizeDelta = rectTransform_.sizeDelta;
            contentRectTransform_.SetParent(rectTransform_, false);

            scrollRect_.content = contentRectTransform_;
            // SavingScroll is added before the controller, which declares
            // RequireComponent(typeof(SavingScroll)).
            savingScroll_ = contentObject.AddComponent<VelteRo.SavingScroll>();
            savingScrollController_ = contentObject.AddComponent<VelteRo.SavingScrollController>();

            if (isVertical_)
            {
                // Vertical gives left 0, right 0, top 15, bottom 15; horizontal gives left 15,
                // right 15, top 0, bottom 0; then 30 between items.
                Padding(0, 15);
            }
            else
            {
                Padding(15, 0);
            }
            Spacing(30);
        }

        #region Scroll
        /// <summary>
        /// These forward drag events so another handler can pass drags to this scroll rect.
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
        #endregion

        #region Position
        public SavingScrollObject Position(float x, float y)
        {
            return Position(new Vector2(x, y));
        }

        /// <summary>
        /// Moves the whole viewport, not the content; the offset is measured from the parent's
        /// top-left corner.
        /// </summary>
        public SavingScrollObject Position(Vector2 position)
        {
            rectTransform_.anchoredPosition = position;
            return this;
        }

        public Vector2 Position()
        {
            return rectTransform_.anchoredPosition;
        }
        #endregion

        #region Size
        public SavingScrollObject Size(float width, float height)
        {
            return Size(new Vector2(width, height));
        }

        public SavingScrollObject Size(Vector2 size)
        {
            // The base size is kept as the limit that SetFitSize applies.
            baseWidth_ = size.x;
            baseHeight_ = size.y;
            rectTransform_.sizeDelta = size;
            return this;
        }

        public Vector2 Size()
        {
            return rectTransform_.sizeDelta;
        }

        /// <summary>
        /// Per axis, SetFitSize combines the stored base size with the current content size through
        /// Util.SmallOf. It writes only sizeDelta, so repeated calls still start from the base set
        /// by the constructor or by Size.
        /// </summary>
        public SavingScrollObject SetFitSize()
        {
            Vector2 newSize = new Vector2();
            Vector2 content = ContentSize();
            newSize.x = Util.SmallOf(baseWidth_, content.x);
            newSize.y = Util.SmallOf(baseHeight_, content.y);
            rectTransform_.sizeDelta = newSize;

            return this;
        }
        #endregion

        #region Padding
        /// <summary>
        /// The two-value form mirrors along the scroll axis. Vertical Padding(10, 20) gives left
        /// 10, right 0, top 20, bottom 20. Horizontal Padding(10, 20) gives left 10, right 10, top
        /// 20, bottom 0.
        /// </summary>
        public SavingScrollObject Padding(int left, int top)
        {
            if (isVertical_)
            {
                return Padding(left, 0, top, top);
            }
            else
            {
                return Padding(left, left, top, 0);
            }
        }

        public SavingScrollObject Padding(int left, int right, int top, int bottom)
        {
            padding_.left = left;
            padding_.right = right;
            padding_.top = top;
            padding_.bottom = bottom;
            return this;
        }

        /// <summary>
        /// The space shares the padding value; the controller subtracts one space from the content
        /// length.
        /// </summary>
        public SavingScrollObject Spacing(float space)
        {
            padding_.space = space;
            return this;
        }
        #endregion

        #region ScrollRect Interface
        public SavingScrollObject MovementType(UnityEngine.UI.ScrollRect.MovementType value)
        {
            scrollRect_.movementType = value;
            return this;
        }

        public SavingScrollObject Elasticity(float value)
        {
            scrollRect_.elasticity = value;
            return this;
        }

        public SavingScrollObject DecelerationRate(float value)
        {
            scrollRect_.decelerationRate = value;
            return this;
        }

        public SavingScrollObject ScrollSensitivity(float value)
        {
            scrollRect_.scrollSensitivity = value;
            return this;
        }

        public void StopMovement()
        {
            scrollRect_.StopMovement();
        }
        #endregion

        #region GameObject Interface
        /// <summary>
        /// SavingScrollObject is not a component, so Unity never calls these; they toggle only the
        /// scroll rect, not the GameObject.
        /// </summary>
        public void OnEable()
        {
            scrollRect_.enabled = true;
        }

        public void OnDisable()
        {
            scrollRect_.enabled = false;
        }

        /// <summary>
        /// Returns null after Release.
        /// </summary>
        public GameObject gameObject
        {
            get { return thisObject_; }
        }
        #endregion

        #region Scroll NormalizedPosition
        /// <summary>
        /// Only the axis that matches the scroll direction is written.
        /// </summary>
        public SavingScrollObject NormalizedPosition(float pos)
        {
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

        public float NormalizedPosition()
        {
            return isVertical_ ? scrollRect_.verticalNormalizedPosition : scrollRect_.horizontalNormalizedPosition;
        }

        /// <summary>
        /// World-space position of the content; ScrollLocalPosition gives it relative to the
        /// viewport.
        /// </summary>
        public Vector3 ScrollPosition()
        {
            return scrollRect_.content.position;
        }

        public Vector3 ScrollLocalPosition()
        {
            return scrollRect_.content.localPosition;
        }
        #endregion

        #region SavingScroll Interface
        /// <summary>
        /// Forces a top-left anchor and pivot and the given size, then attaches a SavingScrollItem
        /// whose pool index is the object's position in the list.
        /// </summary>
        public void AddObject(GameObject obj, float width, float height, SavingScrollItemFunc func)
        {
            RectTransform rectTransform = obj.GetComponent<RectTransform>();
            if (null == rectTransform)
            {
                rectTransform = obj.AddComponent<RectTransform>();
            }
            rectTransform.anchorMin = new Vector2(0f, 1f);
            rectTransform.anchorMax = new Vector2(0f, 1f);
            rectTransform.pivot = new Vector2(0f, 1f);
            rectTransform.sizeDelta = new Vector2(width, height);

            VelteRo.SavingScrollItem item = obj.AddComponent<VelteRo.SavingScrollItem>();
            // The index is read before Add, so the first object gets 0, the second 1, and so on.
            item.SetFunc(func, scrollRectTransforms_.Count);
            scrollRectTransforms_.Add(rectTransform);
        }

        public void AddObject(GameObject obj, Vector2 size, SavingScrollItemFunc func)
        {
            AddObject(obj, size.x, size.y, func);
        }

        public void ObjectCommit(int max)
        {
            // The controller gets the count and padding before SavingScroll is initialised, so the
            // values read by OnPostSetupItems and OnUpdateItem are already set.
            savingScrollController_.Init(max, padding_);
            savingScroll_.Init((isVertical_ ? VelteRo.SavingScroll.Direction.Vertical : VelteRo.SavingScroll.Direction.Horizon), scrollRectTransforms_, padding_);
        }

        /// <summary>
        /// Keeps the pooled objects and changes only the data count. The scrollbar is set to
        /// normalizedPosition, measured from the start.
        /// </summary>
        public void Resize(int max, float normalizedPosition = 0.0f)
        {
            // Only the count changes here; the registered objects stay and Realignment lays them
            // out again.
            savingScrollController_.Init(max, padding_);
            savingScroll_.Realignment();
            NormalizedPosition(normalizedPosition);
            // The scroll rect and the scrollbar are both moved, so they agree on the new position.
            ScrollBarPosition(normalizedPosition);
        }

        /// <summary>
        /// With isDestory false, the objects stay in the scene but are no longer tracked. Both
        /// normalized positions are reset whatever the direction.
        /// </summary>
        public void ResetScrollObjects(bool isDestory = true)
        {
            if (isDestory)
            {
                foreach (RectTransform rectTransform in scrollRectTransforms_)
                {
                    Util.DestroyGameObject(rectTransform.gameObject);
                }
            }
            scrollRectTransforms_.Clear();
            scrollRect_.verticalNormalizedPosition = 0.0f;
            scrollRect_.horizontalNormalizedPosition = 0.0f;
        }

        public Vector2 ContentPosition()
        {
            return contentRectTransform_.anchoredPosition;
        }

        public Vector2 ContentSize()
        {
            return contentRectTransform_.sizeDelta;
        }

        /// <summary>
        /// Reads or writes the content's anchoredPosition only on the scroll axis.
        /// </summary>
        public float ScrollValue()
        {
            return isVertical_ ? contentRectTransform_.anchoredPosition.y : contentRectTransform_.anchoredPosition.x;
        }

        public void ScrollValue(float value)
        {
            Vector2 newPosition = contentRectTransform_.anchoredPosition;
            if (isVertical_)
            {
                newPosition.y = value;
            }
            else
            {
                newPosition.x = value;
            }
            contentRectTransform_.anchoredPosition = newPosition;
        }
        #endregion

        #region ScrollBar
        /// <summary>
        /// The prefab is only loaded here; the caller instantiates it and passes its Scrollbar to
        /// SetScrollBar.
        /// </summary>
        public static GameObject VerticalScrollBarPrefab()
        {
            return Resources.Load<GameObject>("Prefab/Scroll/VerticalScrollBar");
        }

        public static GameObject HorizontalScrollBarPrefab()
        {
            return Resources.Load<GameObject>("Prefab/Scroll/HorizontalScrollBar");
        }

        public void SetScrollBar(UnityEngine.UI.Scrollbar scrollBar)
        {
            // The scrollbar's parent object is activated, and SetActive toggles the same object
            // later.
            scrollBar.transform.parent.gameObject.SetActive(true);
            if (isVertical_)
            {
                scrollRect_.verticalScrollbar = scrollBar;
            }
            else
            {
                scrollRect_.horizontalScrollbar = scrollBar;
            }
        }

        public void ScrollBarPosition(float value)
        {
            if (isVertical_)
            {
                if (null != scrollRect_.verticalScrollbar)
                {
                    // The vertical scrollbar gets 1 - value, so 0.25 becomes 0.75; the horizontal
                    // one takes the value unchanged.
                    scrollRect_.verticalScrollbar.value = 1.0f - value;
                }
            }
            else
            {
                if (null != scrollRect_.horizontalScrollbar)
                {
                    scrollRect_.horizontalScrollbar.value = value;
                }
            }
        }
        #endregion

        #region Util
        public void RemoveAt(int index, bool deleteObject = true)
        {
            // An index out of range is ignored without error.
            if (index < 0 || scrollRectTransforms_.Count <= index)
            {
                return;
            }

            GameObject gameObject = scrollRectTransforms_[index].gameObject;
            // Later entries shift down, but the pool indexes their SavingScrollItems got from
            // AddObject stay the same. SavingScroll is not told of the change until the next
            // ObjectCommit.
            scrollRectTransforms_.RemoveAt(index);

            if (deleteObject)
            {
                Util.DestroyGameObject(gameObject);
            }
        }

        /// <summary>
        /// 全部削除
        /// </summary>
        public void RemoveAll(bool deleteObject = true)
        {
            // Unlike ResetScrollObjects, this leaves the scroll positions where they are.
            if (deleteObject)
            {
                foreach (var obj in scrollRectTransforms_)
                {
                    Util.DestroyGameObject(obj.gameObject);
                }
            }
            scrollRectTransforms_.Clear();
        }

        // Activeの状態を設定
        public void SetActive(bool isActive)
        {
            thisObject_.SetActive(isActive);
            // Hides or shows the scrollbar's parent along with the view, only for the axis this
            // view scrolls on.
            if (isVertical_)
            {
                if (null != scrollRect_.verticalScrollbar)
                {
                    scrollRect_.verticalScrollbar.transform.parent.gameObject.SetActive(isActive);
                }
            }
            else
            {
                if (null != scrollRect_.horizontalScrollbar)
                {
                    scrollRect_.horizontalScrollbar.transform.parent.gameObject.SetActive(isActive);
                }
            }
        }

        public void Release()
        {
            if (null != thisObject_)
            {
                // Destroying the root also removes the Content child and its scroll components;
                // setting the field to null makes a second Release do nothing.
                Util.DestroyGameObject(thisObject_);
                thisObject_ = null;
            }
        }

        public static void Release(ref SavingScrollObject p)
        {
            if (p != null)
            {
                p.Release();
                // Also clears the caller's variable.
                p = null;
            }
        }
        #endregion

        #region Vaiable
        bool isVertical_;
        GameObject thisObject_ = null;
        SmoothScrollRect scrollRect_ = null;
        RectTransform rectTransform_ = null;
        RectTransform contentRectTransform_ = null;
        VelteRo.SavingScroll savingScroll_ = null;
        VelteRo.SavingScrollController savingScrollController_ = null;
        /// <summary>
        /// The order of this list sets the pool index of each object.
        /// </summary>
        RectTransformList scrollRectTransforms_ = new RectTransformList();
        VelteRo.SavingScroll.Padding padding_ = new VelteRo.SavingScroll.Padding();
        float baseWidth_;
        float baseHeight_;
        #endregion
    }

}
