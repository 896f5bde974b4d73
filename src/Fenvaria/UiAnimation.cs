/*
 * Plays a named trigger on every UiTransition under a GameObject and reports when all the tweens
 * it started have ended. The constructor gathers the transitions, triggers each one, and wraps the
 * completion of every returned tween. It calls andThen once the last tween finishes, or at once if
 * none start. A static counter shared by all instances tracks animations still in progress.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace Fenvaria
{
    public class UiAnimation
    {

        static int numberOfAnimationsPlaying = 0;

        UiAnimation(GameObject g, string trigger, Action andThen = null)
        {
            // Animate nested elements - but only those that are 
            // not a part of another presenter
            List<UiTransition> transitions = new List<UiTransition>();
            // The root's own transitions are included even if the root has a UiPresenter; only
            // descendants that have one are skipped.
            GatherTransitions(g, trigger, transitions);

            if (transitions.Count == 0)
            {
                // No animations to play
                if (andThen != null)
                {
                    andThen();
                }
                return;
            }

            // At least one animated UI element is changing state
            numberOfAnimationsPlaying += 1;

            g.SetActive(true);
            foreach (var transition in transitions)
            {
                var tween = transition.Trigger(trigger);
                if (tween != null)
                {
                    tweens.Add(tween);

                    var orig_onComplete = tween.onComplete;
                    // The transition's own completion runs first, then this tween is dropped. When
                    // the last tween ends, the shared counter falls and andThen runs; for example,
                    // if two of three transitions answer, andThen waits for the second tween.
                    tween.setOnComplete(() => {
                        orig_onComplete();
                        tweens.Remove(tween);

                        if (tweens.Count == 0)
                        {
                            numberOfAnimationsPlaying -= 1;
                            if (andThen != null)
                            {
                                andThen();
                            }
                        }
                    });
                }
            }

            // When no tween started, the counter is lowered and andThen runs synchronously, before
            // Play returns.
            if (tweens.Count == 0)
            {
                // No transition answered the trigger
                numberOfAnimationsPlaying -= 1;
                if (andThen != null)
                {
                    andThen();
                }
            }
        }

        /// <summary>
        /// True while any animation still has unfinished tweens.
        /// </summary>
        public static bool AreAnimationsPlaying()
        {
            return numberOfAnimationsPlaying > 0;
        }

        public bool running
        {
            get { return tweens.Count > 0; }
        }

        void GatherTransitions(GameObject g, string trigger, List<UiTransition> transitions)
        {
            // Gathers every UiTransition on this object whatever its trigger; transitions that
            // don't match return null when triggered.
            foreach (var t in g.GetComponents<UiTransition>())
            {
                transitions.Add(t);
            }

            foreach (Transform child in g.transform)
            {
                // A child holding a UiPresenter is skipped together with its whole subtree.
                var presenter = child.gameObject.GetComponent<UiPresenter>();
                if (presenter != null)
                {
                    continue;
                }

                GatherTransitions(child.gameObject, trigger, transitions);
            }
        }

        public static UiAnimation Play(GameObject g, string what, Action andThen = null)
        {
            return new UiAnimation(g, what, andThen);
        }

        Action andThen;
        List<LTDescr> tweens = new List<LTDescr>();
    }
}
