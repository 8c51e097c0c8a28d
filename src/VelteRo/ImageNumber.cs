/*
 * Shows a non-negative integer as a row of digit images. Awake collects the child objects named
 * "1", "2", … in order until one is missing, hides them, and caches their Image components.
 * SetNumber splits the number into decimal digits, ones digit first, and sets each visible slot's
 * sprite from the Images array indexed by digit; the mode decides which slots show. Awake has to
 * run before SetNumber, because the slot lists are empty until then.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace VelteRo
{
    public class ImageNumber : MonoBehaviour
    {
        private void Awake()
        {
            this.count = 0;
            while(true)
            {
                // The search stops at the first missing name, so children named "1", "2" and "4"
                // give a count of 2.
                Transform trans = this.transform.Find("" + (count + 1));
                if(null == trans)
                {
                    break;
                }
                GameObject obj = trans.gameObject;
                obj.SetActive(false);
                this.objs.Add(obj);
                this.images.Add(obj.GetComponent<Image>());
                ++count;
            }
        }

        public enum Mode
        {
            LEFT = 0,
            RIGHT_SPACE = 1,
            RIGHT_ZERO = 2,
            CANTER = 3,
        }
        [SerializeField]
        private Mode mode = Mode.LEFT;
        private int count;
        private List<GameObject> objs = new List<GameObject>();
        private List<Image> images = new List<Image>();
        [SerializeField]
        private Sprite[] Images;
        [SerializeField]
        private float distance = 20;
        public void SetNumber(int number)
        {
            int number2 = number;
            int num_count_by_10 = 0;
            List<int> numbers = new List<int>();
            // At least one digit is always produced, so 0 shows as "0". High digits beyond count
            // are dropped: with 3 slots, 12345 shows 345.
            while((0 < number2 || num_count_by_10 == 0) && num_count_by_10 < count)
            {
                numbers.Add(number2 % 10);
                number2 /= 10;
                num_count_by_10 += 1;
            }
            if(mode == Mode.LEFT)
            {
                // LEFT fills the last slots. With 4 slots and 25, slots 0 and 1 are hidden, slot 2
                // gets 5 and slot 3 gets 2.
                for(int i = 0 ; i < count - num_count_by_10 ; ++i)
                {
                    this.objs[i].SetActive(false);
                }
                int index = 0;
                for(int i = count - num_count_by_10 ; i < count ; ++i)
                {
                    this.objs[i].SetActive(true);
                    this.images[i].sprite = Images[numbers[index]];
                    index += 1;
                }

            }
            else if(mode == Mode.CANTER)
            {
                float start = 0;
                if(0 < count)
                {
                    // Slot i sits at x = start − distance·i. With two digits and a distance of 20,
                    // the ones digit goes to x = 10 and the tens digit to x = −10, centred on 0.
                    start = (num_count_by_10 - 1) * distance * 0.5f;
                }
                for(int i = 0 ; i < count ; ++i)
                {
                    if(i < num_count_by_10)
                    {
                        this.objs[i].SetActive(true);
                        this.images[i].sprite = Images[numbers[i]];
                        RectTransform rect = this.objs[i].GetComponent<RectTransform>();
                        Vector2 pos = rect.anchoredPosition;
                        pos.x = start - distance * i;
                        rect.anchoredPosition = pos;
                    }
                    else
                    {
                        this.objs[i].SetActive(false);
                    }
                }
            }
            else
            {
                // In the right-side modes, slot i gets digit i. RIGHT_ZERO shows zeros in the
                // unused slots (25 in 4 slots shows 5, 2, 0, 0), while RIGHT_SPACE hides them.
                for(int i = 0 ; i < count ; ++i)
                {
                    if(i < num_count_by_10)
                    {
                        this.objs[i].SetActive(true);
                        this.images[i].sprite = Images[numbers[i]];
                    }
                    else if(mode == Mode.RIGHT_ZERO)
                    {
                        this.objs[i].SetActive(true);
                        this.images[i].sprite = Images[0];
                    }
                    else
                    {
                        this.objs[i].SetActive(false);
                    }
                }
            }
        }
	    public void SetActive(bool isActive)
	    {
			this.gameObject.SetActive(isActive);
	    }
        public ImageNumber()
        {

        }
    }
}
