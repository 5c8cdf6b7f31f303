/*
 * Sends the browser from an .aspx page to its .modf counterpart.
 */
using System.IO;
using System.Web;

namespace MagSiteLib
{
	/// <summary>
	/// .aspx のページから、同じ名前の .modf のページへリダイレクトする。クエリ文字列はそのまま渡す。
	/// </summary>
	public class ModulaFRedirector
	{
		public static void Redirect(HttpResponse response, HttpRequest request)
		{
			// Only the file name is kept, so the target is relative to the current folder:
			// /a/Pic.aspx?id=1 becomes Pic.modf?id=1.
			response.Redirect(Path.GetFileNameWithoutExtension(request.FilePath) + ".modf" + request.Url.Query);
		}
	}
}
