/*
 * Shows a long list with a small pool of item RectTransforms. The component's own RectTransform is
 * the scrolled content, and its anchoredPosition gives the first data index. Each item is moved to
 * index × itemScale and reported through onUpdateItem. Init sets the pool, the padding and the
 * step. Realignment places every item from the current offset. Update rotates items_ so that
 * items_[i] always shows data index firstIndex_ + i. The step comes from the first item's size
 * alone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace VelteRo
{
    /// <summary>
    /// 軽量スクロール本体
    /// 少数の項目を使い回し、スクロール位置に合わせて並べ替え、表示中は毎フレーム onUpdateItem で表示するデータ番号を知らせる
    /// </summary>
    public class SavingScroll : UnityEngine.EventSystems.UIBehaviour
    {
        public enum Direction
        {
            Vertical,
            Horizon,
        }

        /// <summary>
        /// 余白と項目の間隔. 値で渡すので、渡した後の変更は次の Init まで反映されない
        /// </summary>
        [Serializable]
        public struct Padding
        {
            public float left;
            public float right;
            public float top;
            public float bottom;
            public float space;
        }

        [Serializable]
        public class OnItemPositionChange : UnityEvent<int, GameObject> { }

        public Direction direction = Direction.Vertical;
        /// <summary>項目一つ分の送り幅(項目の大きさ + 間隔)</summary>
        public float itemScale = 0.0f;
        public OnItemPositionChange onUpdateItem = new OnItemPositionChange();

        private List<RectTransform> items_ = new List<RectTransform>();
        private Padding padding_;
        private int firstIndex_ = 0;
        private bool realign_ = false;

        /// <summary>
        /// 使い回す項目を受け取り、コンテンツの子にして並べる
        /// </summary>
        public void Init(Direction _direction, List<RectTransform> _items, Padding _padding)
        {
            direction = _direction;
            padding_ = _padding;
            // A copy, so the reordering in Update does not touch the caller's list.
            items_ = new List<RectTransform>(_items);
            foreach (RectTransform item in items_)
            {
                item.SetParent(transform, false);
            }
            itemScale = 0.0f;
            if (0 < items_.Count)
            {
                // Vertical with an item height of 100 and space 10 gives a step of 110; an empty
                // pool leaves 0, and Update then does nothing.
                itemScale = (direction == Direction.Vertical ? items_[0].sizeDelta.y : items_[0].sizeDelta.x) + padding_.space;
            }
            Realignment();
        }

        /// <summary>
        /// 設定をやり直し、今のスクロール位置から全項目を並べ直して更新する
        /// 非表示の間は並べ直さず、次に表示されたときの Update で行う
        /// </summary>
        public void Realignment()
        {
            // While inactive the flag stays set, and Update repeats the call on the first active
            // frame.
            realign_ = !isActiveAndEnabled;
            if (realign_)
            {
                return;
            }
            // Setup components on the same GameObject run before any item is placed.
            foreach (IInfiniteScrollSetup setup in GetComponents<IInfiniteScrollSetup>())
            {
                setup.OnPostSetupItems();
            }
            firstIndex_ = FirstIndex();
            for (int i = 0; i < items_.Count; i++)
            {
                Place(items_[i], firstIndex_ + i);
            }
        }

        private void Update()
        {
            if (realign_)
            {
                Realignment();
            }
            if (0 == items_.Count || itemScale <= 0.0f)
            {
                return;
            }
            int first = FirstIndex();
            // 先頭が見えなくなった項目を末尾へ、末尾の項目を先頭へ回す
            while (firstIndex_ < first)
            {
                RectTransform item = items_[0];
                items_.RemoveAt(0);
                items_.Add(item);
                firstIndex_++;
            }
            while (firstIndex_ > first)
            {
                RectTransform item = items_[items_.Count - 1];
                items_.RemoveAt(items_.Count - 1);
                items_.Insert(0, item);
                firstIndex_--;
            }
            // 表示中は毎フレーム、全項目に表示するデータ番号を知らせ、中身を今の状態に合わせる
            for (int i = 0; i < items_.Count; i++)
            {
                Place(items_[i], firstIndex_ + i);
            }
        }

        /// <summary>
        /// コンテンツのスクロール量から、先頭に来る項目のデータ番号
        /// </summary>
        private int FirstIndex()
        {
            if (itemScale <= 0.0f)
            {
                return 0;
            }
            Vector2 pos = ((RectTransform)transform).anchoredPosition;
            // Vertical scrolling raises the content's y, while horizontal scrolling makes x
            // negative, hence the sign. With y 350, top 20 and step 110, (350 - 20) / 110 floors
            // to 3.
            float offset = (direction == Direction.Vertical) ? pos.y - padding_.top : -pos.x - padding_.left;
            // Offsets above the first row clamp to 0; there is no upper clamp, so indices past the
            // data's end reach onUpdateItem.
            return Mathf.Max(0, Mathf.FloorToInt(offset / itemScale));
        }

        private void Place(RectTransform item, int index)
        {
            // Index 3 with step 110, left 10 and top 20 puts a vertical item at (10, -350); y is
            // negative because rows run down from the top.
            float pos = index * itemScale;
            item.anchoredPosition = (direction == Direction.Vertical)
                ? new Vector2(padding_.left, -(padding_.top + pos))
                : new Vector2(padding_.left + pos, -padding_.top);
            onUpdateItem.Invoke(index, item.gameObject);
        }
    }
}
