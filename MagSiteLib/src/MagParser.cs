using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// Builds a Root of LogicalLines, one per source line, from the tokens. A markup holds what
	/// follows it up to its "$$!", or to the end of its line when none comes.
	/// </summary>
	public class MagParser
	{
		private static readonly string[] markupNames = { "b", "cat", "ref", "asin", "asinr", "pic" };

		public readonly MagNode MagTree;

		private MagTokenizer tokenizer;
		private MagToken token;

		public MagParser(MagTokenizer tokenizer)
		{
			this.tokenizer = tokenizer;
			token = tokenizer.GetNextToken();

			ArrayList lines = new ArrayList();
			while (token.Type != EMagTokenType.EOF)
			{
				lines.Add(new MagNode(EMagNodeType.LogicalLine, parseNodes(false)));
				if (token.Type == EMagTokenType.Newline)
					token = tokenizer.GetNextToken();
			}
			MagTree = new MagNode(EMagNodeType.Root, lines);
		}

		/// <summary>
		/// Reads nodes up to the end of the line (not consumed) or, inside a markup, up to its "$$!".
		/// An unknown markup becomes ErrorText "$$name" holding its content.
		/// </summary>
		private ArrayList parseNodes(bool inMarkup)
		{
			ArrayList nodes = new ArrayList();
			while (token.Type != EMagTokenType.EOF && token.Type != EMagTokenType.Newline)
			{
				MagToken t = token;
				token = tokenizer.GetNextToken();
				switch (t.Type)
				{
					case EMagTokenType.MarkupEnd:
						if (inMarkup)
							return nodes;
						nodes.Add(new MagNode(EMagNodeType.ErrorText, new ArrayList(), "$$!"));
						break;
					case EMagTokenType.MarkupStart:
						bool known = Array.IndexOf(markupNames, t.Value) >= 0;
						nodes.Add(new MagNode(known ? EMagNodeType.InlineMarkup : EMagNodeType.ErrorText,
							parseNodes(true), known ? t.Value : "$$" + t.Value));
						break;
					case EMagTokenType.NoCookText:
						nodes.Add(new MagNode(EMagNodeType.NoCookText, new ArrayList(), t.Value));
						break;
					case EMagTokenType.XhtmlFragment:
						nodes.Add(new MagNode(EMagNodeType.XhtmlFragment, new ArrayList(), t.Value));
						break;
					default:
						nodes.Add(new MagNode(EMagNodeType.Text, new ArrayList(), t.Value));
						break;
				}
			}
			return nodes;
		}
	}
}
