using System;

namespace MagSiteLib
{
	/// <summary>
	/// 利用期間の確認
	/// </summary>
	public class DateLimitChecker
	{
		/// <summary>
		/// now が limit より後なら例外を投げる
		/// </summary>
		public static void Check(DateTime now, DateTime limit)
		{
			if (now > limit)
				throw new ApplicationException("利用期間が終了しています。この操作は行えません。");
		}
	}
}
