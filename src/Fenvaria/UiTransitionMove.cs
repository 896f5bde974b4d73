/*
 * A transition that answers "open" and "close" triggers by tweening its RectTransform between a
 * closed and an open position and scale. Open snaps to the closed pose and tweens to the open one;
 * close does the reverse and may deactivate the object at the end. Scales multiply the object's
 * scale captured when target is first read. Both triggers return the move tween for UiAnimation to
 * wait on.
 */
using UnityEngine;

namespace Fenvaria
{
    public class UiTransitionMove : UiTransition
    {
        [Header("Open")]
        public Vector2 openPosition;
        public Vector2 openScale = Vector2.one;
        public float openDuration = 1.0f;
        public LeanTweenType openEase = LeanTweenType.easeInOutQuad;
        public float openDelay;

        [Header("Close")]
        public Vector2 closePosition;
        public Vector2 closeScale = Vector2.one;
        public float closeDuration = 1.0f;
        public LeanTweenType closeEase = LeanTweenType.easeInOutQuad;
        public float closeDelay;
        public bool closeDisable = true;

        float presetScaleX = 0.0f;
        float presetScaleY = 0.0f;

        RectTransform _target;
        /// <summary>
        /// Caches the component and base scale on first access, from whichever member reads it
        /// first, including the position property.
        /// </summary>
        RectTransform target
        {
            get
            {
                if (_target == null)
                {
                    _target = GetComponent<RectTransform>();
                    presetScaleX = _target.transform.localScale.x;
                    presetScaleY = _target.transform.localScale.y;
                }
                return _target;
            }
        }

        /// <summary>
        /// Snaps only the position back to closePosition and leaves scale unchanged; reading target
        /// here can be what records the base scale.
        /// </summary>
        public void UiTransitionRewind()
        {
            position = closePosition;
        }

        public override LTDescr Trigger(string what)
        {
            if (what == "open")
            {
                // Only open activates the object; close does not.
                gameObject.SetActive(true);
                target.anchoredPosition = closePosition;
                // For example, with base scale 1 and closeScale (0.5, 0.5), the object starts at
                // half size and then grows to openScale.
                target.localScale = new Vector3(presetScaleX * closeScale.x, presetScaleY * closeScale.y, 1);
                LeanTween.scale(target, new Vector3(presetScaleX * openScale.x, presetScaleY * openScale.y, 1), openDuration).setEase(openEase).setDelay(openDelay);

                // Returned so that UiAnimation waits for it; the scale tween shares the same
                // duration, ease and delay.
                var move = LeanTween.move(target, openPosition, openDuration).setEase(openEase).setDelay(openDelay);
                move.setOnComplete(() => {
                });
                return move;
            }
            else if (what == "close")
            {
                target.anchoredPosition = openPosition;
                target.localScale = new Vector3(presetScaleX * openScale.x, presetScaleY * openScale.y, 1);
                LeanTween.scale(target, new Vector3(presetScaleX * closeScale.x, presetScaleY * closeScale.y, 1), closeDuration).setEase(closeEase).setDelay(closeDelay);

                var move = LeanTween.move(target, closePosition, closeDuration).setEase(closeEase).setDelay(closeDelay);
                move.setOnComplete(() => {
                    // Deactivates the object once closed, unless closeDisable is cleared.
                    if (closeDisable)
                    {
                        gameObject.SetActive(false);
                    }
                });
                return move;
            }
            else
            {
                // Any other trigger name returns null, so UiAnimation ignores this component for
                // that trigger.
                return null;
            }
        }

        /// <summary>
        /// Tweens only the position from closed to open and returns nothing; scale is left as it
        /// is.
        /// </summary>
        void UiTransitionOpen()
        {
            gameObject.SetActive(true);
            target.anchoredPosition = closePosition;

            LeanTween.move(target, openPosition, openDuration).setEase(openEase).setDelay(openDelay).setOnComplete(() => {

            });
        }

        /// <summary>
        /// Mirror of UiTransitionOpen: moves only the position from open to closed, without
        /// deactivating.
        /// </summary>
        void UiTransitionClose()
        {
            target.anchoredPosition = openPosition;
            LeanTween.move(target, closePosition, closeDuration).setEase(closeEase).setDelay(closeDelay).setOnComplete(() => {

            });
        }

        /// <summary>
        /// Reads and writes the anchored position directly, with no tween.
        /// </summary>
        public Vector2 position
        {
            get
            {
                return target.anchoredPosition;
            }
            set
            {
                target.anchoredPosition = value;
            }
        }

        void Start()
        {
        }

        void Update()
        {
        }
    }
}
