/*
 * Turns the parser's tree of logical lines into one XHTML fragment string and, along the way,
 * collects category names, two lists of ASIN codes and an error flag. The constructor walks each
 * LogicalLine and renders its nodes through render. render sends inline markups to markup and
 * renders the children of error nodes recursively. The constructor then places the rendered text
 * inside or outside a paragraph. Every public result is filled during construction, so all of them
 * are complete once the constructor returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Web;

namespace MagSiteLib
{
	/// <summary>
	/// Writes a MagML tree as an XHTML fragment, one output line per logical line. Consecutive
	/// lines form a paragraph joined by br; a line that renders blank ends it, and a line holding
	/// an XhtmlFragment is written outside paragraphs.
	/// </summary>
	public class MagXHTMLGenerator
	{
		/// <summary>
		/// Set once in the constructor; it includes the closing tag of the last paragraph.
		/// </summary>
		public readonly string XhtmlFragmentString;
		/// <summary>
		/// Becomes true the first time error() runs and is never reset.
		/// </summary>
		public bool EncountedError;
		public readonly ArrayList Categories = new ArrayList();
		public readonly List<string> EmbeddedAsins = new List<string>();
		public readonly List<string> RepresentAsins = new List<string>();

		/// <summary>
		/// Read only by the pic markup, to find the attached files and the item's ID.
		/// </summary>
		private MagAttachedFileInformations info;

		public MagXHTMLGenerator(MagNode tree, MagAttachedFileInformations info, bool modulafMode, bool preview)
		{
			this.info = info;

			StringBuilder sb = new StringBuilder();
			bool inParagraph = false;
			foreach (MagNode line in tree.Children)
			{
				// One XhtmlFragment anywhere in the line makes the whole line a block, even when
				// text surrounds it.
				bool block = false;
				foreach (MagNode node in line.Children)
					block |= node.Type == EMagNodeType.XhtmlFragment;

				string xhtml = render(line.Children);
				// Blankness is judged after rendering, so a line holding only a cat markup, which
				// renders to "", also ends the paragraph; full-width spaces and tabs count as
				// blank.
				if (block || xhtml.Trim(' ', '　', '\t').Length == 0)
				{
					if (inParagraph)
						sb.AppendLine("</p>");
					inParagraph = false;
					if (block)
						sb.AppendLine(xhtml.TrimEnd('\r', '\n'));
					continue;
				}
				// Lines A, B and then a blank line give "<p>A<br />" + newline + "B</p>": the
				// first line opens the paragraph and each later line is preceded by a br.
				sb.Append(inParagraph ? "<br />" + Environment.NewLine : "<p>");
				sb.Append(xhtml);
				inParagraph = true;
			}
			if (inParagraph)
				sb.AppendLine("</p>");
			XhtmlFragmentString = sb.ToString();
		}

		private static string escape(string s)
		{
			// The ampersand is replaced first, so the entities added by the later replaces are not
			// escaped a second time.
			return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		private string error(string text)
		{
			EncountedError = true;
			return "<span class=\"error\">" + escape(text) + "</span>";
		}

		private string render(MagNode[] nodes)
		{
			StringBuilder sb = new StringBuilder();
			foreach (MagNode node in nodes)
			{
				switch (node.Type)
				{
					case EMagNodeType.InlineMarkup:
						sb.Append(markup(node));
						break;
					case EMagNodeType.ErrorText:
						// The error marker is written first, and the content the unknown markup
						// held is still rendered after it.
						sb.Append(error(node.Value) + render(node.Children));
						break;
					case EMagNodeType.XhtmlFragment:
						// Fragment text goes out unescaped.
						sb.Append(node.Value);
						break;
					default:
						sb.Append(escape(node.Value));
						break;
				}
			}
			return sb.ToString();
		}

		private string markup(MagNode node)
		{
			if (node.Value == "b")
				return "<b>" + render(node.Children) + "</b>";

			// The other markups take plain text only; plain commas separate arguments and "$$,"
			// (NoCookText) is a literal comma.
			List<string> args = new List<string>();
			string arg = "";
			// Example: the children Text "a,b", NoCookText ",", Text "c" give the args ["a",
			// "b,c"]; Text without commas is appended to the current argument.
			foreach (MagNode child in node.Children)
			{
				if (child.Type == EMagNodeType.NoCookText)
				{
					arg += child.Value;
					continue;
				}
				// Any nested markup, error node or fragment inside a non-b markup makes the whole
				// markup an error, and its content is rendered after the marker.
				if (child.Type != EMagNodeType.Text)
					return error("$$" + node.Value) + render(node.Children);
				string[] parts = child.Value.Split(',');
				arg += parts[0];
				for (int i = 1; i < parts.Length; i++)
				{
					args.Add(arg);
					arg = parts[i];
				}
			}
			args.Add(arg);

			// cat writes nothing into the output; it records each trimmed, non-empty argument,
			// duplicates included.
			if (node.Value == "cat")
			{
				foreach (string name in args)
				{
					if (name.Trim().Length > 0)
						Categories.Add(name.Trim());
				}
				return "";
			}

			// The other markups rejoin the arguments with commas and trim only the ends, so the
			// whole text counts as one value; "$$asin X, Y" yields "X, Y".
			string all = String.Join(",", args.ToArray()).Trim();
			if (all.Length == 0)
				return error("$$" + node.Value);

			switch (node.Value)
			{
				case "asin":
					EmbeddedAsins.Add(all);
					return "<span class=\"asin\">" + escape(all) + "</span>";
				case "asinr":
					RepresentAsins.Add(all);
					return "<span class=\"asin\">" + escape(all) + "</span>";
				case "ref":
					// "$$ref <item ID> <link text>"; the ID is the link text when none follows.
					int space = all.IndexOfAny(new char[] { ' ', '　', '\t' });
					string id = space < 0 ? all : all.Substring(0, space);
					return "<a href=\"Content.modf?id=" + HttpUtility.UrlEncode(id) + "\">"
						+ escape(space < 0 ? id : all.Substring(space).Trim()) + "</a>";
				case "pic":
					// "$$pic <number>" shows the item's attached file of that number.
					foreach (Item.AttachedFile file in info.AttachedFiles)
					{
						// The number's string form is compared with the argument, so "01" does not
						// match file 1.
						if (file.Number.ToString() != all)
							continue;
						string uri = escape(WriteLib.CreateAttachedFileURI(info.ItemID, file.FileName, 0));
						// A positive pixel width marks an image, which links to Pic.aspx around
						// the full-size picture; any other file gets a plain link showing its
						// name.
						if (file.PixelSize.Width > 0)
							return "<a href=\"Pic.aspx?id=" + HttpUtility.UrlEncode(info.ItemID.ID) + "&amp;no=" + file.Number
								+ "\"><img src=\"" + uri + "\" alt=\"" + escape(file.Name) + "\" /></a>";
						return "<a href=\"" + uri + "\">" + escape(file.Name) + "</a>";
					}
					// A pic number that matches no file falls through to the error below.
					break;
			}
			return error("$$" + node.Value + " " + all);
		}
	}
}
