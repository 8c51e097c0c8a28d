/*
 * Replaces ScrollRect's EventSystem-driven dragging with its own polling of Input touches, run
 * from Update or FixedUpdate as chosen by updateMode. Each poll either looks for a new touch whose
 * topmost raycast hit lies under the viewport, or keeps following the finger already being
 * tracked. It then turns that touch's phase into base OnBeginDrag, OnDrag or OnEndDrag calls with
 * a newly built PointerEventData. touchFingure holds the tracked finger between frames, and
 * ResetDrag clears it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

    public class SmoothScrollRect : ScrollRect
    {
        public enum UpdateMode
        {
            Update,
            FixedUpdate,
        }

        /// <summary>
        /// Picks which Unity callback polls touches; the other callback does nothing.
        /// </summary>
        public UpdateMode updateMode = UpdateMode.FixedUpdate;

        private RectTransform rectTransform;
        /// <summary>
        /// -1 means no finger is tracked; any other value is the fingerId whose movement drives the
        /// scroll.
        /// </summary>
        private int touchFingure = -1;

        private void Awake()
        {
            this.rectTransform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            if (this.rectTransform == null) {
                this.rectTransform = GetComponent<RectTransform>();
            }
        }

        private void Update()
        {
            if (this.updateMode == UpdateMode.Update) {
                UpdateTouchInfo();
            }
        }

        private void FixedUpdate()
        {
            if (this.updateMode == UpdateMode.FixedUpdate) {
                UpdateTouchInfo();
            }
        }

        /// <summary>
        /// Left empty so that pointer events from the EventSystem never start, move or end a drag;
        /// only UpdateTouchInfo calls the base handlers.
        /// </summary>
        override public void OnBeginDrag(PointerEventData eventData)
        {
        }

        override public void OnDrag(PointerEventData data)
        {
        }

        override public void OnEndDrag(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Forgets the tracked finger without calling OnEndDrag, so the base ScrollRect gets no
        /// end-of-drag notice.
        /// </summary>
        public void ResetDrag()
        {
            this.touchFingure = -1;
        }

        private void UpdateTouchInfo()
        {
			// Touches count only if they hit the viewport or one of its children, or the scroll
			// rect itself when no viewport is set.
			RectTransform check = this.viewport != null ? this.viewport : this.rectTransform;
			int fingerId = -1;
			if (this.touchFingure == -1) {
				// Takes the first Began or Moved touch whose topmost raycast hit is inside the
				// check area; later touches are not examined.
				for (int i = 0; i < Input.touchCount; ++i) {
					Touch touch = Input.GetTouch(i);
					if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved) {
						PointerEventData pos_event = new PointerEventData(EventSystem.current);
						pos_event.position = touch.position;

						List<RaycastResult> raycastResults = new List<RaycastResult>();
						EventSystem.current.RaycastAll(pos_event, raycastResults);
						if (0 < raycastResults.Count) {
							RaycastResult result = raycastResults[0];
							if (this.IsAncestorOrSelf(check, result.gameObject.transform)) {
								fingerId = touch.fingerId;
								break;
							}
						}
					}
				}
			}
			else {
				fingerId = touchFingure;
			}

			if (-1 != fingerId) {
				int touchIndex = -1;
				for (int i = 0; i < Input.touchCount; ++i) {
					// Finger ids stay fixed while touch indices can shift between frames, so the
					// index is found again on every poll.
					if (fingerId == Input.GetTouch(i).fingerId) {
						touchIndex = i;
						break;
					}
				}
				if (0 <= touchIndex) {
					Touch touch = Input.GetTouch(touchIndex);
					if (touch.phase == TouchPhase.Began) {
						// Only a Began phase starts tracking. A candidate found while it is Moved
						// stays untracked, and the two branches below skip it because touchFingure
						// is still -1.
						if (-1 == this.touchFingure) {
							this.touchFingure = fingerId;
							var pos_event = new PointerEventData(EventSystem.current);
							pos_event.dragging = true;
							pos_event.position = touch.position;
							base.OnBeginDrag(pos_event);
						}
					}
					else if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary) {
						if (0 <= this.touchFingure) {
							var pos_event = new PointerEventData(EventSystem.current);
							pos_event.dragging = true;
							pos_event.position = touch.position;
							base.OnDrag(pos_event);
						}
					}
					else {
						// Ended, Canceled or any other phase ends the drag. For example, finger 2
						// Began over the viewport, then Moved, then Ended gives Begin, Drag, End,
						// and tracking resets to -1.
						if (0 <= this.touchFingure) {
							var pos_event = new PointerEventData(EventSystem.current);
							pos_event.dragging = false;
							pos_event.position = touch.position;
							base.OnEndDrag(pos_event);
							this.touchFingure = -1;
						}
					}
				}
				else if (0 <= this.touchFingure) {
					// The tracked touch is gone although no Ended phase was seen.
					var pos_event = new PointerEventData(EventSystem.current);
					pos_event.dragging = false;
					base.OnEndDrag(pos_event);
					this.touchFingure = -1;
				}
			}
        }
        /// <summary>
        /// Walks up from descendant through its parents and returns true when it reaches ancestor;
        /// a null start returns false.
        /// </summary>
        private bool IsAncestorOrSelf(Transform ancestor, Transform descendant)
        {
            while (descendant != null) {
                if (descendant == ancestor) {
                    return true;
                }
                descendant = descendant.parent;
            }
            return false;
        }
    }
