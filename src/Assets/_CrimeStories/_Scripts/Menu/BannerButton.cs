/*
 * Shows a book's promo banner in a menu list, picking the phone or wide artwork by screen shape,
 * and stays hidden until the sprite has loaded.
 */
using System;
using Assets._CrimeStories._Scripts.Model;
using Assets._CrimeStories._Scripts.Observers.Events;
using Assets._CrimeStories._Scripts.Observers.Methods;
using Assets._CrimeStories._Scripts.Socials;
using UnityEngine;

namespace Assets._CrimeStories._Scripts.Menu
{
	class BannerButton : BaseCategoryButton
	{
		[SerializeField]
		private UnityEngine.UI.Image Image;

		public override void Set(BookConfig book, Action<BookConfig> onClick, float width = 0)
		{
			base.gameObject.SetActive(false);

			// Height divided by width. A screen 1080 wide and 2340 tall gives about 2.17, which is
			// above the threshold, so it gets the phone banner and ratio 1.415. A landscape 1920
			// by 1080 screen gives 0.5625 and keeps 2.11.
			var currentResolution = (float)Screen.height / Screen.width;
			var aspectRatio = 2.11f;
			var isModile = false;
			if (currentResolution > 1.4545455f)
			{
				aspectRatio = 1.415f;
				isModile = true;
			}

			base.gameObject.GetComponent<UnityEngine.UI.AspectRatioFitter>().aspectRatio = aspectRatio;
			ResourceManager.Instance.LoadPromoArtImage(book.PromoArt, isModile ? book.BannerForPhone : book.Banner, s =>
			{
				if (Image)
				{
					Image.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
					Image.sprite = s;
				}

				gameObject.SetActive(true);
			});

			base.Set(book, onClick);
		}

		public override void Clear()
		{
			Image.sprite = null;
			base.Clear();
		}

		public override void UpdateUI()
		{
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
