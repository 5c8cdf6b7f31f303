/*
 * Splits markup text into tokens, one per GetNextToken call, advancing position p until it returns
 * EOF. "$$" begins markup: fixed three-character escapes give single characters, "$$!" ends
 * markup, and any other "$$name" starts markup. "$$xhtml" followed by a line break opens a block
 * that is returned as one fragment up to a closing "$$xhtml" line. Line breaks become Newline
 * tokens, and everything else is Text up to the next break or "$$".
 */
using System;
using System.Text;

namespace MagSiteLib
{
	public class MagToken
	{
		public readonly EMagTokenType Type;
		public readonly string Value;

		public MagToken(EMagTokenType type, string val)
		{
			Type = type;
			Value = val;
		}

		public MagToken(EMagTokenType type)
		{
			Type = type;
			Value = String.Empty;
		}
	}

	public class MagTokenizer
	{
		private const string dollerDoller = "$$";

		private struct pair
		{
			public string Markup;
			public char Target;

			public pair(string markup, char target)
			{
				Markup = markup;
				Target = target;
			}
		}

		/// <summary>
		/// These are checked before the exception table and before "$$!", so "$$$" yields text even
		/// though it starts with "$$".
		/// </summary>
		private pair[] specialCharcters =
			new pair[]
			{
				new pair("$$$", '$'),
				new pair("$$z", '　'),
				new pair("$$h", '\u00a0'),
				new pair("$$y", '¥')
			};

		private pair[] exceptCharcters =
			new pair[]
			{
				new pair("$$,", ',')
			};

		private string src;
		private int p;

		public static bool IsSpaceCharacter(char ch)
		{
			switch (ch)
			{
				case ' ':
				case '　':
				case '\t':
					return true;
				default:
					return false;
			}
		}

		char checkCharacter(string src, pair[] tableCharacters)
		{
			foreach (pair pr in tableCharacters)
			{
				if (src.StartsWith(pr.Markup))
					return pr.Target;
			}

			// '\0' means no match, and callers compare the result with default(char).
			return '\0';
		}

		public MagToken GetNextToken()
		{
			if (p >= src.Length)
				return new MagToken(EMagTokenType.EOF);

			MagToken rt;

			string tail = src.Substring(p);
			int advance = tail.Length;

			// The length check makes sure tail[7] exists; "$$xhtml" that is not followed by a
			// break falls through to ordinary markup handling.
			if (advance >= 8 && tail.StartsWith("$$xhtml"))
			{
				if (tail[7] == '\r' || tail[7] == '\n')
				{
					StringBuilder result = new StringBuilder();

					// Skips "$$xhtml" and one break character, and one more when the break is
					// CRLF.
					p += 8;

					if (advance >= 9 && tail[7] == '\r' && tail[8] == '\n')
						p++;

					int oldp = p;

					while (true)
					{
						if (p >= src.Length)
						{
							break;
						}

						StringBuilder sb = new StringBuilder();

						// Reads one line and consumes its CR, LF or CRLF ending.
						while (true)
						{
							oldp = p;

							if (p >= src.Length)
							{
								break;
							}

							if (src.Length > p + 1 && src[p] == '\r' && src[p + 1] == '\n')
							{
								p += 2;
								break;
							}

							if (src[p] == '\r' || src[p] == '\n')
							{
								p++;
								break;
							}

							sb.Append(src[p++]);
						}

						// A line that equals "$$xhtml" closes the block; earlier lines are joined
						// with AppendLine.
						if (sb.ToString() == "$$xhtml")
						{
							break;
						}
						else
						{
							result.AppendLine(sb.ToString());
						}
					}

					// oldp points at the break that ended the last line read, so that break comes
					// back as a Newline token on the next call.
					p = oldp;

					return new MagToken(EMagTokenType.XhtmlFragment, result.ToString());
				}
			}

			char special = checkCharacter(tail, specialCharcters);
			char except = checkCharacter(tail, exceptCharcters);

			if (special != default(char))
			{
				advance = 3;
				rt = new MagToken(EMagTokenType.Text, special.ToString());
			}
			else if (except != default(char))
			{
				advance = 3;
				rt = new MagToken(EMagTokenType.NoCookText, except.ToString());
			}
			else
				if (tail.StartsWith("$$!"))
				{
					advance = 3;
					rt = new MagToken(EMagTokenType.MarkupEnd);
				}
				else
					if (tail.StartsWith(dollerDoller))
					{
						// The markup name runs from index 2 up to a break, another "$$", a space
						// character or the end of the text, and any spaces after it are consumed
						// too. For example, "$$b text" gives MarkupStart "b" and advance 4.
						int i = 2;

						while (true)
						{
							if (i >= tail.Length
								|| tail[i] == '\r' || tail[i] == '\n'
								|| tail.Substring(i).StartsWith(dollerDoller) || IsSpaceCharacter(tail[i]))
								break;

							i++;
						}

						rt = new MagToken(EMagTokenType.MarkupStart, tail.Substring(2, i - 2));

						while (true)
						{
							if (i >= tail.Length
								|| ! IsSpaceCharacter(tail[i]))
								break;

							i++;
						}

						advance = i;
					}
					else
						if (tail.StartsWith("\r") || tail.StartsWith("\n"))
						{
							advance = 1;
							rt = new MagToken(EMagTokenType.Newline);

							// CRLF is consumed as one Newline.
							if (tail.Length >= 2 && tail[0] == '\r' && tail[1] == '\n')
								advance ++;
						}
						else
						{
							// The text here is never empty, because tail starts with neither a
							// break nor "$$".
							int i = 0;

							while (true)
							{
								if (i >= tail.Length
									|| tail[i] == '\r' || tail[i] == '\n'
								    || tail.Substring(i).StartsWith(dollerDoller))
									break;

								i++;
							}

							advance = i;
							rt = new MagToken(EMagTokenType.Text, tail.Substring(0, advance));
						}

			p += advance;

			return rt;
		}

		public MagTokenizer(string src)
		{
			this.src = src;
		}
	}
}
