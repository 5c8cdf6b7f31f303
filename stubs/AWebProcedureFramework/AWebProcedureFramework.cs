// SKELETON: to be replaced by the real stand-in
using System.IO;
using System.Web;
using System.Web.UI;

namespace AWebProcedureFramework
{
	public delegate void AppendHttpResponseHeader(string name, string value);

	public class WebProcItem
	{
	}

	public class WebProcedure
	{
		public static void ProcessProcedurePage(HttpRequest request, AppendHttpResponseHeader appendHeader, TextWriter output, Page page)
		{
			throw new System.NotImplementedException();
		}
	}
}
