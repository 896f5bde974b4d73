/*
 * A transition that answers one configured trigger name. It snaps its RectTransform to state A,
 * then tweens position and scale to state B. Scales are relative to the object's scale at the
 * moment target is first read.
 */
using System;
using UnityEngine;

namespace Fenvaria
{
    public class UiTransitionAB : UiTransition
    {
        [Serializable]
        public class State
        {
            public Vector2 pos;
            public Vector2 scale = Vector2.one;
            public float alpha = 1.0f;
        }

        public State A;
        public State B;
        public float duration = 1.0f;
        public LeanTweenType ease = LeanTweenType.easeInOutQuad;
        public string trigger;
        public float delay;

        public bool disableOnComplete;

        float presetScaleX = 0.0f;
        float presetScaleY = 0.0f;

        RectTransform _target;
        /// <summary>
        /// First access caches the component and records its current scale as the base that A and B
        /// multiply; for example, base 2 with A.scale 0.5 starts at 1.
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

        public override LTDescr Trigger(string what)
        {
            // Other triggers return null, so UiAnimation does not wait on this object.
            if (what != trigger)
            {
                // Do nothing
                return null;
            }

            gameObject.SetActive(true);
            target.anchoredPosition = A.pos;
            target.localScale = new Vector3(presetScaleX * A.scale.x, presetScaleY * A.scale.y, 1);

            LeanTween.scale(target, new Vector3(presetScaleX * B.scale.x, presetScaleY * B.scale.y, 1), duration).setEase(ease).setDelay(delay);
            // Only the move tween is returned. The scale tween uses the same duration, ease and
            // delay, so both finish together.
            var move = LeanTween.move(target, B.pos, duration).setEase(ease).setDelay(delay);
            move.setOnComplete(() => {

                if (disableOnComplete)
                {
                    gameObject.SetActive(false);
                }
            });
            return move;
        }
    }
}
