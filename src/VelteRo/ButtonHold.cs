/*
 * Measures how long a UI pointer stays pressed on this object and calls a registered SimpleFunc
 * once the hold reaches callBackTime seconds. Pointer down starts the timer from zero, and pointer
 * up or leaving the object stops it. Update adds each frame's deltaTime while the object is
 * pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace VelteRo
{
    /// <summary>
    /// Buttonのホールドを判定
    /// ホールドがcallBackTime秒を超えたら登録Methodを実行する
    /// </summary>
    public class ButtonHold : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        [SerializeField]
        public float callBackTime = 1.0f;

        private bool isPressed_;
        private float pressTime_;
        
        /// <summary>
        /// While this is null the timer still runs, but nothing is called.
        /// </summary>
        private SimpleFunc callBack;
        private bool isOnce_;

        public void SetCallBack(SimpleFunc method, bool isOnce = true)
        {
            callBack = method;
            isOnce_ = isOnce;
        }
  
        void Start()
        {

        }

        void Update()
        {
            if (isPressed_)
            {
                // Time keeps adding up until the pointer is released, so with isOnce false the
                // callback fires on every frame once the threshold is passed; with callBackTime
                // 1.0 it starts on the first frame at or after one second.
                pressTime_ += Time.deltaTime;
                if (callBackTime <= pressTime_ && callBack != null)
                {
                    callBack();
                    if (isOnce_)
                    {
                        // OnReset clears only the pressed flag, so a new pointer down is needed;
                        // that event also sets pressTime_ back to zero.
                        OnReset();
                    }
                }
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            isPressed_ = true;
            pressTime_ = 0.0f;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            isPressed_ = false;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            isPressed_ = false;
        }

        public void OnReset()
        {
            isPressed_ = false;
        }

    }
}
