/*
 * Each frame after Update, copies the DummyBalloon child's size to this RectTransform, passing the
 * width through Util.LargeOf with 140.
 */
using UnityEngine;

namespace VelteRo
{
    public class TextBalloon : MonoBehaviour
    {
        RectTransform rect;
        RectTransform childRect;
        void Awake()
        {
            rect = GetComponent<RectTransform>();
            // Needs a child named DummyBalloon with a RectTransform when Awake runs.
            childRect = transform.Find("DummyBalloon").GetComponent<RectTransform>();
        }
        void LateUpdate()
        {
            var size= childRect.sizeDelta;
            size.x = Util.LargeOf(size.x, 140f);
            rect.sizeDelta = size;

        }

    }
}
