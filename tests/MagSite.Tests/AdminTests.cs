using Xunit;

namespace MagSite.Tests
{
	[Collection("site")]
	public class AdminTests
	{
		/// <summary>
		/// Makes this class's data before the site starts.
		/// </summary>
		public static void Prepare()
		{
		}
	}
}
