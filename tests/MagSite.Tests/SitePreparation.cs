/*
 * Builds the shared content that the site tests read: a fresh root keyword with a child,
 * plain-text items on successive dates, a picture item, and a MagML item whose category is set
 * after publishing. It also writes an attached HTML page under Older that links to Pinged. It then
 * runs the Prepare methods of AdminTests, WriteTests and SendingTests so that their data exists as
 * well.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using MagSiteLib;

namespace MagSite.Tests
{
	/// <summary>
	/// The published items the site tests read, made through ItemList.AddItem before the site starts.
	/// </summary>
	public static class SitePreparation
	{
		public static FullKeyword Keyword;
		public static ItemID Older, Picture, Message, Pinged, Categorized;

		public static void Prepare()
		{
			Keyword = TestData.NewKeyword("site");
			Older = TestData.Publish(new DateTime(2011, 1, 1, 9, 0, 0), Keyword, "古い記事", EBodyType.PlaneText, "古い本文");
			TestData.Publish(new DateTime(2011, 1, 2, 9, 0, 0), TestData.Child(Keyword, "child"), "新しい記事", EBodyType.PlaneText, "新しい本文");
			Message = TestData.Publish(new DateTime(2011, 1, 3, 9, 0, 0), Keyword, "著者宛", EBodyType.PlaneText, "本文");
			Pinged = TestData.Publish(new DateTime(2011, 1, 6, 9, 0, 0), Keyword, "TB対象", EBodyType.PlaneText, "TB本文");

			// The ID is made by hand rather than through TestData.Publish. This lets the PNG and
			// its resized copies be written under this ID before AddItem receives the matching
			// AttachedFile entry.
			Picture = new ItemID(new DateTime(2011, 1, 7, 9, 0, 0));
			using (Bitmap bitmap = new Bitmap(800, 600))
				bitmap.Save(FileLayout.GetAttachedFileName(Picture, "photo.png"), ImageFormat.Png);
			ResizeManager.GenerateResizedPictures(Picture, "photo.png", 800);
			ItemListManager.ContentList.AddItem(Picture, "写真の記事", EBodyType.PlaneText, "写真", Keyword,
				new Item.AttachedFile[] { new Item.AttachedFile(1, "photo.png", "写真1", new Size(800, 600), false) });

			Categorized = TestData.Publish(new DateTime(2011, 1, 8, 9, 0, 0), Keyword, "分類した記事", EBodyType.MagML, "$$cat 猫");
			Item item = ItemListManager.ContentList.GetItem(Categorized);
			item.SetCategoryNames(new System.Collections.ArrayList { "猫" });
			item.Update();

			// tb.aspx が送信元として読むページ: 対象記事のIDを含む (nginx が attach/ を配る)
			File.WriteAllText(FileLayout.GetAttachedFileName(Older, "source.html"), "<a href=\"Content.modf?id=" + Pinged + "\">ref</a>");

			AdminTests.Prepare();
			WriteTests.Prepare();
			SendingTests.Prepare();
		}
	}
}
