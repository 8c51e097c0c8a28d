/*
 * Holds a callback and the pool index given by SetFunc; UpdateItem calls it with that index and
 * the data index it receives. Until SetFunc is called, UpdateItem does nothing.
 */
using UnityEngine;

namespace VelteRo
{
    public class SavingScrollItem : UnityEngine.EventSystems.UIBehaviour
    {
        public delegate void SavingScrollItemFunc(int index, int count );
        private SavingScrollItemFunc updateFunc;

        private int index;

        /// <summary>
        /// 更新関数の設定
        /// </summary>
        public void SetFunc(SavingScrollItemFunc _func, int _index)
        {
            updateFunc = _func;
            index = _index;
        }

        /// <summary>
        /// データ更新
        /// </summary>
        public void UpdateItem( int count )
        {
            if (null != updateFunc)
            {
                updateFunc(index, count);
            }
        }

    }
}
