using System;

namespace MagSiteLib
{
	/// <summary>
	/// 配布ごとの設定
	/// </summary>
	public class Customize
	{
		/// <summary>
		/// 利用期限。利用期間は与えられていない。
		/// </summary>
		public static readonly DateTime DateTimeToUse = DateTime.MinValue;
	}
}
