/*
 * Exception for a denied operation; it adds nothing beyond the message constructor.
 */
using System;

namespace MagSiteLib
{
	/// <summary>
	/// 操作の権限がないことを示す。Message は管理ページにそのまま表示される。
	/// </summary>
	public class NotPermittedException : ApplicationException
	{
		public NotPermittedException(string message) : base(message) { }
	}
}
