/*
 * Runs a horizontal promo strip with one button per book that pages through the books by itself.
 * AddBook and RemoveBook keep a count of books and derive from it the normalized distance one page
 * covers. The looping Animation coroutine, restarted by OnEnable, moves the ScrollRectEx by that
 * distance every six seconds and reverses at either end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets._CrimeStories._Scripts.Managers.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets._CrimeStories._Scripts.Menu
{
    class BannerCategory : BaseCategoryPanel
    {
        public GameObject viewPort;
        private Coroutine animation;
        public ScrollRectEx scroll;
        private float bookCounter;
        private float actualPosition;
        /// <summary>
        /// Normalized scroll distance of one page, and its sign is the paging direction. It stays 0
        /// until a second book arrives, so a single book never moves.
        /// </summary>
        private float offset;

        public override void AddBook(AddBookData data)
        {
            if (!this.Exists(data.BookConfig.ID))
            {
                BaseCategoryButton book = this.CreateEmpty();
                book.Set(data.BookConfig, data.OnClick, (viewPort.transform as RectTransform).rect.width);
                this.Add(book, data.BookConfig.ID, data.Order);
                bookCounter++;
                if(bookCounter > 1)
                {
                    // Example: with 3 books offset is 1 / 2 = 0.5, so the pages sit at 0, 0.5 and
                    // 1.
                    offset = 1 / (bookCounter - 1);
                }
            }

            // This runs for new and known books alike, so calling AddBook again with a known ID
            // only updates that book's order and UI.
            var controller = this.Get(data.BookConfig.ID);
            controller.SetPosition(data.Order);
            controller.UpdateUI();
            this.Sort();
        }

        public override void ResizeToScreenSize(float x)
        {
            (this.transform as RectTransform).sizeDelta = new Vector2(x, (this.transform as RectTransform).sizeDelta.y);
            // Height over width decides the ratio. For example, 1920 by 1080 gives 1.78, which is
            // over the threshold, so the modifier is 1.35; 1024 by 768 gives 1.33 and keeps 2.
            var screenrate = (float)Screen.height / (float)Screen.width;
            var modifier = 2f;
            if (screenrate > 1.4545454545454545454545454f)
            {
                modifier = 1.35f;
            }
            gameObject.GetComponent<AspectRatioFitter>().aspectRatio = modifier;
            this.StartCoroutine(_LateUpdate());
        }

        public override void RemoveBook(string id)
        {
            // The page step follows the remaining books, keeping its direction, as AddBook sets it.
            if (this.Exists(id) && --bookCounter > 1)
            {
                offset = (offset < 0 ? -1 : 1) / (bookCounter - 1);
            }
            this.Remove(id);
        }

        IEnumerator _LateUpdate()
        {
            yield return null;
        }

        private void OnEnable()
        {

            actualPosition = 0;
            // Each enable starts from the first page. Any earlier animation run is stopped, so
            // only one coroutine moves the strip.
            scroll.horizontalNormalizedPosition = 0;
            scroll.scrollSensitivity = 0;
            {
                if (animation != null)
                {
                    StopCoroutine(animation);
                }
                animation = StartCoroutine(Animation());
            }
        }

        IEnumerator Animation()
        {
            while (true)
            {
                yield return new WaitForSeconds(6);
                actualPosition = scroll.horizontalNormalizedPosition;
                var destination = actualPosition + offset;
                // This is a ping-pong. With offset 0.5 the stops are 0, 0.5 and 1, then 1.5 is out
                // of range and the step flips to -0.5. The 1.01 bound leaves a small margin above
                // 1.
                if (destination > 1.01 || destination < 0)
                {
                    offset = -offset;
                }

                destination = actualPosition + offset;
                float rateInit = 1.0f;
                float ti = 0.0f;
                // ti grows by deltaTime, so each glide lasts about one second.
                while (ti < 1.0f)
                {
                    ti += Time.deltaTime * rateInit;
                    scroll.horizontalNormalizedPosition = Mathf.Lerp (actualPosition, destination, ti);
                    yield return null;
                }
            }


        }

        public override void Show(Action onShow)
        {
            onShow();
        }

        public override void Hide(Action onHide)
        {
            onHide();
        }
    }



}
