/*
 * Compiles MagML source through one helper and compares the rendered XHTML string exactly,
 * including Environment.NewLine line ends, so any change to spacing or escaping in the renderer
 * shows up here. The helper attaches a single picture, number 1, to a fixed item ID. It also loads
 * the output as XML before any test compares it.
 */
using System.Drawing;
using System.Xml;
using MagSiteLib;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// MagML: tokens, nesting, errors and what a body collects.
	/// </summary>
	public class MagMLTests
	{
		private static readonly string NL = System.Environment.NewLine;
		/// <summary>
		/// This fixed ID appears in the expected picture link and image path.
		/// </summary>
		private static readonly ItemID id = new ItemID("20090102000000");

		/// <summary>
		/// Compiles a body with one attached picture (number 1) and checks the output is well-formed XML.
		/// </summary>
		private static MagML compile(string src)
		{
			MagML ml = new MagML();
			ml.Compile(src, new MagAttachedFileInformations(id, new Item.AttachedFile[] {
				new Item.AttachedFile(1, "a.png", "写真", new Size(10, 10), false) }), false);
			// Wrapping the output in one div gives a single root element, so a body of several
			// paragraphs can be parsed. A LoadXml failure fails the test before any comparison.
			new XmlDocument().LoadXml("<div>" + ml.RenderedBody + "</div>");
			return ml;
		}

		[Fact]
		public void SpecialCharactersEscapingParagraphsAndRawXhtml()
		{
			// Traced from the expected output: "$$$" gives "$", "$$z" a full-width space, "$$h" a
			// no-break space and "$$y" a yen sign. A single newline becomes a br, and a blank line
			// ends the paragraph. Text between the two "$$xhtml" lines is copied out unescaped and
			// outside any paragraph.
			MagML ml = compile("1$$$2$$z3$$h4$$y5 <&>\"\nline2\n\n$$xhtml\n<i class=\"x\">raw&amp;</i>\n$$xhtml\nlast");
			Assert.False(ml.EncountedError);
			Assert.Equal("<p>1$2　3\u00a04¥5 &lt;&amp;&gt;&quot;<br />" + NL + "line2</p>" + NL
				+ "<i class=\"x\">raw&amp;</i>" + NL + "<p>last</p>" + NL, ml.RenderedBody);
		}

		[Fact]
		public void MarkupsNestUpToTheirEndOrTheLineEnd()
		{
			// "$$b" opens nested bold and "$$!" closes the innermost one. Marks still open at a
			// line end are closed there, inner first.
			MagML ml = compile("x $$b a $$b b$$! c$$! d\n$$b open $$b inner\nnext");
			Assert.False(ml.EncountedError);
			Assert.Equal("<p>x <b>a <b>b</b> c</b> d<br />" + NL + "<b>open <b>inner</b></b><br />" + NL + "next</p>" + NL, ml.RenderedBody);
		}

		[Fact]
		public void ErrorsAreMarkedAndShownEscaped()
		{
			// The four cases are: an unknown token, a close with nothing open, a picture number
			// that is not attached (only 1 is), and "$$xhtml" not alone on its line. Each case
			// sets EncountedError and shows the token escaped inside an error span.
			string[,] cases = {
				{ "$$<q> x$$! y", "<p><span class=\"error\">$$&lt;q&gt;</span>x y</p>" },
				{ "a$$!b", "<p>a<span class=\"error\">$$!</span>b</p>" },
				{ "$$pic 9", "<p><span class=\"error\">$$pic 9</span></p>" },
				{ "$$xhtml x", "<p><span class=\"error\">$$xhtml</span>x</p>" },
			};
			for (int i = 0; i < cases.GetLength(0); i++) {
				MagML ml = compile(cases[i, 0]);
				Assert.True(ml.EncountedError, cases[i, 0]);
				Assert.Equal(cases[i, 1] + NL, ml.RenderedBody);
			}
		}

		[Fact]
		public void CategoriesAsinsReferencesAndPictures()
		{
			// "$$," inside a category is a literal comma, so the first category is "a,b". "$$asin"
			// is collected as embedded and "$$asinr" as representative, and both render as asin
			// spans. The "$$ref" link text is escaped.
			MagML ml = compile("$$cat a$$,b,c$$! $$asin 4001$$! $$asinr 4002\n$$ref 20090101000000 前の<記事>\n$$pic 1");
			Assert.False(ml.EncountedError);
			Assert.Equal(new object[] { "a,b", "c" }, ml.Categories.ToArray());
			Assert.Equal(new[] { "4001" }, ml.EmbeddedAsins);
			Assert.Equal(new[] { "4002" }, ml.RepresentAsins);
			Assert.Equal("<p> <span class=\"asin\">4001</span> <span class=\"asin\">4002</span><br />" + NL
				+ "<a href=\"Content.modf?id=20090101000000\">前の&lt;記事&gt;</a><br />" + NL
				+ "<a href=\"Pic.aspx?id=20090102000000&amp;no=1\"><img src=\"attach/20090102000000/a.png\" alt=\"写真\" /></a></p>" + NL,
				ml.RenderedBody);
		}
	}
}
