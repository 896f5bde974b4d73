/*
 * Slides between sibling pages of a UI panel using LeanTween. Start collects each direct child
 * that has a RectTransform as a page and shows only the first one. Show picks a page by index or
 * by reference. Transition slides the current page off one screen edge while the new page slides
 * in from the opposite edge, both over 0.5 seconds. Only the incoming tween's completion updates
 * the current page and clears the busy flag.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fenvaria
{
    public class PageSwitcher : MonoBehaviour
    {
        public int pageCount
        {
            get { return _pages.Count; }
        }

        public int currentPageIndex
        {
            // Returns -1 until Start has chosen a page.
            get { return _currentPage == null ? -1 : _pages.IndexOf(_currentPage); }
        }

        public void Show(int pageIndex, bool forward = true, Action onComplete = null)
        {
            // Out-of-range indexes are logged and ignored; for example, index 3 with three pages
            // is rejected.
            if (pageIndex < 0 || pageIndex >= _pages.Count)
            {
                Debug.LogError("Wrong page index " + pageIndex + ", page switcher has " + _pages.Count + " pages, ignoring");
                return;
            }

            Show(_pages[pageIndex], forward, onComplete);
        }

        public void Show(RectTransform page, bool forward = true, Action onComplete = null)
        {
            RectTransform A = _currentPage;
            RectTransform B = page;

            // Showing the page that is already current does nothing and never calls onComplete.
            if (A == B)
            {
                return;
            }

            Transition(A, B, forward, onComplete);
        }

        void Transition(RectTransform A, RectTransform B, bool forward, Action onComplete)
        {
            // A request that arrives mid-transition is dropped, and its onComplete is never
            // called.
            if (_transitioning)
            {
                return;
            }

            // Ignore clicks while transitioning
            _transitioning = true;

            // In some cases both A and B could be disable - make sure they are active
            A.gameObject.SetActive(true);
            B.gameObject.SetActive(true);

            LTDescr move = null;

            // Forward moves pages up or to the left; backward reverses both edges.
            if (direction == TransitionDirection.Vertical)
            {
                MoveToEdge(A, forward ? ScreenEdge.Top : ScreenEdge.Bottom);
                move = MoveFromEdge(B, forward ? ScreenEdge.Bottom : ScreenEdge.Top);
            }
            else
            {
                MoveToEdge(A, forward ? ScreenEdge.Left : ScreenEdge.Right);
                move = MoveFromEdge(B, forward ? ScreenEdge.Right : ScreenEdge.Left);
            }

            // Completion is attached only to B's tween. A's tween has the same 0.5 second length
            // and ease, so both end together.
            move.onComplete = delegate {
                A.gameObject.SetActive(false);
                _transitioning = false;

                _currentPage = B;
                if (onComplete != null)
                {
                    onComplete();
                }
            };
        }

        LTDescr MoveToEdge(RectTransform page, ScreenEdge edge)
        {
            // Offsets by one full page size toward the edge; for example, Top maps to (0, 1), so
            // an 800x600 page ends at (0, 600).
            var width = page.rect.width * _moveDirections[(int)edge].x;
            var height = page.rect.height * _moveDirections[(int)edge].y;
            var dest = new Vector2(width, height);

            return LeanTween.move(page, dest, 0.5f).setEase(LeanTweenType.easeInOutQuad);
        }

        LTDescr MoveFromEdge(RectTransform page, ScreenEdge edge)
        {
            var width = page.rect.width * _moveDirections[(int)edge].x;
            var height = page.rect.height * _moveDirections[(int)edge].y;

            var src = new Vector2(width, height);
            // Places the page just past the edge, then tweens it back to anchored position zero,
            // where pages rest.
            page.anchoredPosition = src;

            return LeanTween.move(page, Vector3.zero, 0.5f).setEase(LeanTweenType.easeInOutQuad);
        }

        void Start()
        {
            foreach (Transform child in this.transform)
            {
                var rectTransform = child.GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    _pages.Add(rectTransform);
                }
            }

            foreach (var rectTransform in _pages)
            {
                rectTransform.gameObject.SetActive(false);
            }

            // Needs at least one child page; the first child in hierarchy order starts visible.
            _currentPage = _pages[0];
            _currentPage.gameObject.SetActive(true);
        }

        enum ScreenEdge
        {
            Top,
            Right,
            Bottom,
            Left
        }

        [Header("Transition")]
        public TransitionDirection direction;

        public enum TransitionDirection
        {
            Horizontal,
            Vertical
        }

        List<RectTransform> _pages = new List<RectTransform>();
        RectTransform _currentPage;
        bool _transitioning;

        /// <summary>
        /// Indexed by ScreenEdge, so the order must stay Top, Right, Bottom, Left.
        /// </summary>
        Vector2[] _moveDirections = {
            new Vector2(0, 1),
            new Vector2(1, 0),
            new Vector2(0, -1),
            new Vector2(-1, 0)
        };
    }
}
