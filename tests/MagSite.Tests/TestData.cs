using System;
using System.IO;
using MagSiteLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagSite.Tests
{
	/// <summary>
	/// The data folder of the whole test run, a new temporary folder. The library's default data folder
	/// is the application's folder (HttpRuntime.AppDomainAppPath): in the test process, this folder.
	/// </summary>
	public static class TestData
	{
		public static readonly string Root;

		static TestData()
		{
			Root = Path.Combine(Path.GetTempPath(), "magsite-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Root);
			AppDomain.CurrentDomain.SetData(".appPath", Root);
		}

		private static int counter;

		/// <summary>
		/// A keyword of its own for one test, registered under the root: [name + n].
		/// </summary>
		public static FullKeyword NewKeyword(string name)
		{
			FullKeyword keyword = new FullKeyword(new string[] { name + (++counter) });
			SectionDefManager.AddKeyword(keyword).Update();
			return keyword;
		}

		public static FullKeyword Child(FullKeyword parent, string name)
		{
			string[] parts = new string[parent.Keywords.Length + 1];
			parent.Keywords.CopyTo(parts, 0);
			parts[parts.Length - 1] = name;
			FullKeyword keyword = new FullKeyword(parts);
			SectionDefManager.AddKeyword(keyword).Update();
			return keyword;
		}

		/// <summary>
		/// Publishes an item through ItemList.AddItem, the path that does not pass the expiry check.
		/// </summary>
		public static ItemID Publish(DateTime date, FullKeyword keyword, string subject, EBodyType type, string body)
		{
			ItemID id = new ItemID(date);
			ItemListManager.ContentList.AddItem(id, subject, type, body, keyword);
			return id;
		}
	}
}
