namespace MagSiteLib
{
	public enum EBodyType : int
	{
		/// <summary>
		/// Body content already written as an XHTML fragment, as opposed to plain text or markup
		/// needing parsing.
		/// </summary>
		XhtmlFragment,
		/// <summary>
		/// Plane Text that has not markup or has a markup but do not treat it
		/// </summary>
		PlaneText,
		/// <summary>
		/// Text that contains Xhtml segment.
		/// Example: fugafuga &lt;b&gt;hogehoge&lt;/b&gt; piyopiyo.
		/// In this example, the B element is treated as xhtml fragment.
		/// </summary>
		XhtmlByText,
		/// <summary>
		/// MagMarkup Language
		/// </summary>
		MagML
	}
}
