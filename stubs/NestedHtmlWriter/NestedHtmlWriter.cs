// NestedHtmlWriter: a stand-in written for this project. It replaces the outside
// nested XHTML writer library, which is not available, and has only the members
// the MagSite pages call (Admin, AdminFn, AdminWrite, Pic and MagSiteLib's
// MyOutputDocument). It is not the original library.
//
// Every element writes to the TextWriter as it goes; nothing is buffered. An
// element's start tag stays open ("<a") so that attributes can be added until
// the first text, child element or close, which writes ">" (or " />" for the
// empty elements img and input). Creating a child or writing text in an element
// first closes any child of it that is still open. Dispose closes the element.

using System;
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>
	/// The kind of document NhQuickDocument writes.
	/// </summary>
	public enum NhDocumentType
	{
		Xhtml10_Transitional
	}

	/// <summary>
	/// A whole XHTML document: writes the prologue and the head at once, and
	/// closes the body and the document on Dispose.
	/// </summary>
	public class NhQuickDocument : IDisposable
	{
		private readonly TextWriter writer;
		private readonly NhBlock body;
		private bool closed;

		public NhQuickDocument(TextWriter writer, string title, string cssHref, string cssType, string lang, NhDocumentType type)
		{
			this.writer = writer;
			// Xhtml10_Transitional is the only type.
			writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
			writer.Write("<html xmlns=\"http://www.w3.org/1999/xhtml\" xml:lang=\"");
			NhElement.WriteEscaped(writer, lang, true);
			writer.Write("\" lang=\"");
			NhElement.WriteEscaped(writer, lang, true);
			writer.WriteLine("\">");
			writer.WriteLine("<head>");
			writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
			writer.Write("<title>");
			NhElement.WriteEscaped(writer, title, false);
			writer.WriteLine("</title>");
			writer.Write("<link rel=\"stylesheet\" type=\"");
			NhElement.WriteEscaped(writer, cssType, true);
			writer.Write("\" href=\"");
			NhElement.WriteEscaped(writer, cssHref, true);
			writer.WriteLine("\" />");
			writer.WriteLine("</head>");
			body = new NhBlock(writer, null, "body");
		}

		/// <summary>
		/// The body of the document.
		/// </summary>
		public NhBlock B
		{
			get { return body; }
		}

		public void Dispose()
		{
			if (closed)
			{
				return;
			}
			closed = true;
			body.Dispose();
			writer.WriteLine("</html>");
		}
	}

	/// <summary>
	/// The common part of all elements: the open start tag, attributes, the
	/// open child and closing.
	/// </summary>
	public abstract class NhElement : IDisposable
	{
		internal enum Layout
		{
			Inline,		// no line breaks
			Block,		// line break after the end tag
			Container	// line breaks after the start tag and after the end tag
		}

		internal readonly TextWriter Writer;
		private readonly NhElement parent;
		private readonly string name;
		private readonly Layout layout;
		private readonly bool isEmpty;
		private NhElement openChild;
		private bool startTagOpen;
		private bool closed;

		internal NhElement(TextWriter writer, NhElement parent, string name, Layout layout, bool isEmpty)
		{
			this.Writer = writer;
			this.parent = parent;
			this.name = name;
			this.layout = layout;
			this.isEmpty = isEmpty;
			if (parent != null)
			{
				parent.BeginContent();
				parent.openChild = this;
			}
			writer.Write("<");
			writer.Write(name);
			startTagOpen = true;
		}

		/// <summary>
		/// Writes an attribute; only before any content of the element.
		/// </summary>
		public void WriteAttribute(string name, string value)
		{
			if (closed)
			{
				throw new ObjectDisposedException(this.name);
			}
			if (!startTagOpen)
			{
				throw new InvalidOperationException("An attribute of <" + this.name + "> must be written before its content.");
			}
			Writer.Write(" ");
			Writer.Write(name);
			Writer.Write("=\"");
			WriteEscaped(Writer, value, true);
			Writer.Write("\"");
		}

		/// <summary>
		/// Writes the class attribute.
		/// </summary>
		public void WriteClassAttr(string className)
		{
			WriteAttribute("class", className);
		}

		/// <summary>
		/// Makes the element ready for content: closes its open child and its start tag.
		/// </summary>
		internal void BeginContent()
		{
			if (closed)
			{
				throw new ObjectDisposedException(name);
			}
			if (openChild != null)
			{
				openChild.Dispose();
			}
			if (startTagOpen)
			{
				Writer.Write(">");
				if (layout == Layout.Container)
				{
					Writer.WriteLine();
				}
				startTagOpen = false;
			}
		}

		internal void WriteContentText(string text)
		{
			BeginContent();
			WriteEscaped(Writer, text, false);
		}

		public void Dispose()
		{
			if (closed)
			{
				return;
			}
			if (openChild != null)
			{
				openChild.Dispose();
			}
			if (startTagOpen && isEmpty)
			{
				Writer.Write(" />");
			}
			else
			{
				if (startTagOpen)
				{
					Writer.Write(">");
				}
				Writer.Write("</");
				Writer.Write(name);
				Writer.Write(">");
			}
			if (layout != Layout.Inline)
			{
				Writer.WriteLine();
			}
			startTagOpen = false;
			closed = true;
			if (parent != null && parent.openChild == this)
			{
				parent.openChild = null;
			}
		}

		/// <summary>
		/// Writes text escaped for XHTML (the double quote too in attributes);
		/// characters that XML does not allow are left out.
		/// </summary>
		internal static void WriteEscaped(TextWriter writer, string s, bool attribute)
		{
			if (s == null)
			{
				return;
			}
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				switch (c)
				{
					case '&': writer.Write("&amp;"); break;
					case '<': writer.Write("&lt;"); break;
					case '>': writer.Write("&gt;"); break;
					case '"':
						if (attribute)
						{
							writer.Write("&quot;");
						}
						else
						{
							writer.Write(c);
						}
						break;
					default:
						if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
						{
							writer.Write(c);
							writer.Write(s[i + 1]);
							i++;
						}
						else if ((c < 0x20 && c != '\t' && c != '\n' && c != '\r')
							|| char.IsSurrogate(c) || c == '\uFFFE' || c == '\uFFFF')
						{
							// not allowed in XML
						}
						else
						{
							writer.Write(c);
						}
						break;
				}
			}
		}
	}

	/// <summary>
	/// An element holding block elements: the body, a form or a div.
	/// </summary>
	public class NhBlock : NhElement
	{
		internal NhBlock(TextWriter writer, NhElement parent, string name)
			: base(writer, parent, name, Layout.Container, false)
		{ }

		public NhP CreateP()
		{
			return new NhP(this);
		}

		public NhHx CreateHx(int level)
		{
			return new NhHx(this, level);
		}

		public NhTable CreateTable()
		{
			return new NhTable(this);
		}

		public NhForm CreateForm(string action)
		{
			return new NhForm(this, action);
		}

		public void WriteHxText(int level, string text)
		{
			using (NhHx hx = CreateHx(level))
			{
				hx.WriteText(text);
			}
		}

		public void WritePText(string text)
		{
			using (NhP p = CreateP())
			{
				p.WriteText(text);
			}
		}
	}

	/// <summary>
	/// A form element; the action attribute is written at creation.
	/// </summary>
	public class NhForm : NhBlock
	{
		internal NhForm(NhElement parent, string action)
			: base(parent.Writer, parent, "form")
		{
			WriteAttribute("action", action);
		}

		public void WriteGetMethod()
		{
			WriteAttribute("method", "get");
		}
	}

	/// <summary>
	/// A div element; with a null parent it is written on its own, with no document around it.
	/// </summary>
	public class NhDiv : NhBlock
	{
		public NhDiv(TextWriter writer, NhElement parent)
			: base(writer, parent, "div")
		{ }
	}

	/// <summary>
	/// An element holding text and inline elements: p, h1-h6, th and td.
	/// </summary>
	public abstract class NhInline : NhElement
	{
		internal NhInline(NhElement parent, string name)
			: base(parent.Writer, parent, name, Layout.Block, false)
		{ }

		public void WriteText(string text)
		{
			WriteContentText(text);
		}

		public void WriteAText(string href, string text)
		{
			using (NhA a = CreateA())
			{
				a.WriteAttribute("href", href);
				a.WriteText(text);
			}
		}

		public NhA CreateA()
		{
			return new NhA(this);
		}

		public NhImg CreateImg()
		{
			return new NhImg(this);
		}

		public NhInput CreateInput()
		{
			return new NhInput(this);
		}

		public void WriteBr()
		{
			BeginContent();
			Writer.Write("<br />");
		}
	}

	public class NhP : NhInline
	{
		internal NhP(NhElement parent) : base(parent, "p") { }
	}

	public class NhHx : NhInline
	{
		internal NhHx(NhElement parent, int level) : base(parent, HeadingName(level)) { }

		private static string HeadingName(int level)
		{
			if (level < 1 || level > 6)
			{
				throw new ArgumentOutOfRangeException("level", level, "The heading level must be 1 to 6.");
			}
			return "h" + level.ToString();
		}
	}

	public class NhThInline : NhInline
	{
		internal NhThInline(NhElement parent) : base(parent, "th") { }
	}

	public class NhTdInline : NhInline
	{
		internal NhTdInline(NhElement parent) : base(parent, "td") { }
	}

	public class NhA : NhElement
	{
		internal NhA(NhElement parent) : base(parent.Writer, parent, "a", Layout.Inline, false) { }

		public void WriteText(string text)
		{
			WriteContentText(text);
		}
	}

	public class NhImg : NhElement
	{
		internal NhImg(NhElement parent) : base(parent.Writer, parent, "img", Layout.Inline, true) { }
	}

	public class NhInput : NhElement
	{
		internal NhInput(NhElement parent) : base(parent.Writer, parent, "input", Layout.Inline, true) { }
	}

	public class NhTable : NhElement
	{
		internal NhTable(NhElement parent) : base(parent.Writer, parent, "table", Layout.Container, false) { }

		public NhTr CreateTr()
		{
			return new NhTr(this);
		}
	}

	public class NhTr : NhElement
	{
		internal NhTr(NhElement parent) : base(parent.Writer, parent, "tr", Layout.Container, false) { }

		public NhThInline CreateThInline()
		{
			return new NhThInline(this);
		}

		public NhTdInline CreateTdInline()
		{
			return new NhTdInline(this);
		}
	}
}
