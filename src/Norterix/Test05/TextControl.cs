/*
 * A UI wrapper whose child "Text" component is looked up by name on first access and cached for
 * later calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Norterix.Test05
{
    public class TextControl : MonoBehaviour
    {
        private Text text_;
        public Text Text
        {
            get
            {
                if(text_ == null)
                {
                    text_ = transform.Find("Text").GetComponent<Text>();
                }
                return text_;
            }
        }
    }
}
