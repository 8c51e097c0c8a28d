/*
 * Sets the size of a SavingScroll's content rect to hold a given number of items, and decides for
 * each pooled object whether it shows data. Init stores the count and padding that both other
 * methods read, so it has to run first. OnPostSetupItems hooks OnUpdateItem onto
 * SavingScroll.onUpdateItem and stretches the rect along the scroll axis. OnUpdateItem hides
 * objects whose index is out of range and passes valid indexes on to the object's
 * SavingScrollItem.
 */
using UnityEngine;

namespace VelteRo
{
    /// <summary>
    /// 軽量版スクロールコントローラ
    /// </summary>
    [RequireComponent(typeof(SavingScroll))]
    public class SavingScrollController : UnityEngine.EventSystems.UIBehaviour
                                        , IInfiniteScrollSetup
    {
        private int max;
        private SavingScroll.Padding padding;

        /// <summary>
        /// パラメータ設定
        /// </summary>
        public void Init(int _max, SavingScroll.Padding _padding)
        {
            max = _max;
            padding = _padding;
        }

        /// <summary>
        /// 初期化処理
        /// </summary>
        public void OnPostSetupItems()
        {
            SavingScroll savingScroll = GetComponent<SavingScroll>();
            // Listeners are cleared before the handler is added, so repeated setup leaves exactly
            // one subscription.
            savingScroll.onUpdateItem.RemoveAllListeners();
            savingScroll.onUpdateItem.AddListener(OnUpdateItem);

            //サイズ設定
            RectTransform rectTransform = GetComponent<RectTransform>();
            Vector2 newSize = rectTransform.sizeDelta;
            if (savingScroll.direction == SavingScroll.Direction.Vertical)
            {
                // Example: itemScale 100, max 10, top 15, bottom 15, space 30 gives 1000 + 30 - 30
                // = 1000; with max 0, no space is subtracted and the length is top + bottom.
                newSize.y = savingScroll.itemScale * max + padding.top + padding.bottom - ((0 < max)? padding.space: 0.0f);
            }
            else 
            {
                newSize.x = savingScroll.itemScale * max + padding.left + padding.right - ((0 < max) ? padding.space : 0.0f);
            }
            rectTransform.sizeDelta = newSize;
        }

        /// <summary>
        /// データ更新コールバック
        /// </summary>
        public void OnUpdateItem(int itemCount, GameObject obj)
        {
            // Indexes below 0 or at max and above have no data, so their pooled objects are hidden
            // instead of updated.
            if ((itemCount >= max) || (0 > itemCount))
            {
                obj.SetActive(false);
            }
            else {
                obj.SetActive(true);
                // GetComponentInChildren also searches obj itself.
                SavingScrollItem item = obj.GetComponentInChildren<SavingScrollItem>();
                item.UpdateItem(itemCount);
            }
        }

    }
}
