using System;

namespace MagSiteLib
{
	public class Isbn
	{
		/// <summary>
		/// ISBN-13 (978で始まる13桁) を ISBN-10 に直す (チェックディジットは計算し直し、10 は X)。それ以外のコードはそのまま返す。
		/// </summary>
		public static string ConvertTo10(string code)
		{
			if (code.Length != 13 || !code.StartsWith("978"))
				return code;
			int sum = 0;
			for (int i = 0; i < 13; i++)
			{
				if (code[i] < '0' || code[i] > '9')
					return code;
				if (i >= 3 && i < 12)
					sum += (code[i] - '0') * (13 - i);	// 重みは 10 から 2
			}
			int check = (11 - sum % 11) % 11;
			return code.Substring(3, 9) + (check == 10 ? "X" : check.ToString());
		}
	}
}
