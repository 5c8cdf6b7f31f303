// AWebProcedureFramework: a stand-in written for this project. It replaces the
// outside web procedure framework, which is not available, and has only the
// members that MagSite calls (AdminFn's fn=proc, MagSiteLib's TrackBackProcedure
// and WriteLib.BuildUrlToSendingTrackBackProcedure). It is not the original library.
//
// A procedure is a subclass of WebProcItem. Its Name is its type's name with its
// assembly's name, so that ProcessProcedurePage can load and run it in any
// process, without a list of procedures to fill first. The request names the
// procedure with `proc` (= Name) and the item with `id`; the procedure reads `id`.

using System;
using System.IO;
using System.Web;
using System.Web.UI;

namespace AWebProcedureFramework
{
	/// <summary>
	/// Adds a header to the HTTP response (HttpResponse.AppendHeader).
	/// </summary>
	public delegate void AppendHttpResponseHeader(string name, string value);

	/// <summary>
	/// A procedure run by WebProcedure.ProcessProcedurePage.
	/// </summary>
	public abstract class WebProcItem
	{
		/// <summary>
		/// The name that the `proc` parameter carries.
		/// </summary>
		public string Name
		{
			get { return GetType().FullName + ", " + GetType().Assembly.GetName().Name; }
		}

		/// <summary>
		/// Runs the procedure for the request and writes its page to output.
		/// </summary>
		protected internal abstract void Process(HttpRequest request, AppendHttpResponseHeader appendHeader, TextWriter output, Page page);
	}

	public class WebProcedure
	{
		/// <summary>
		/// Runs the procedure that the request's `proc` parameter names.
		/// </summary>
		public static void ProcessProcedurePage(HttpRequest request, AppendHttpResponseHeader appendHeader, TextWriter output, Page page)
		{
			Type type = Type.GetType(request.Params["proc"] ?? "", false);
			if (type == null || !type.IsSubclassOf(typeof(WebProcItem)))
				throw new HttpException(404, "Unknown procedure: " + request.Params["proc"]);
			((WebProcItem)Activator.CreateInstance(type, true)).Process(request, appendHeader, output, page);
		}
	}
}
