/*
 * A message window whose "Text" and "Button" children are looked up by name on first access, then
 * cached for later calls.
 */
using UnityEngine;
using UnityEngine.UI;



namespace Norterix.Test01
{
    public class MessageWindow : MonoBehaviour
    {
        private Text message_;
        public Text Message
        {
            get
            {
                // Unity's overloaded null check is also true for a destroyed object, so a
                // destroyed child is looked up again by name.
                if(message_ == null)
                {
                    message_ = transform.Find("Text").GetComponent<Text>();
                }
                return message_;
            }
        }

        private Button button_;
        public Button Button
        {
            get
            {
                if(button_ == null)
                {
                    button_ = transform.Find("Button").GetComponent<Button>();
                }
                return button_;
            }
        }
    }
}
