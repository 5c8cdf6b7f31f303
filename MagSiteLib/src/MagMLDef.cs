/*
 * Declares two int-backed enums listing node kinds and token kinds, including an EOF token.
 */
namespace MagSiteLib
{
	public enum EMagNodeType : int
	{
		Root,
		LogicalLine,
		InlineMarkup,
		BlockMarkup,
		Text,
		NoCookText,
		ErrorText,
		XhtmlFragment
	}

	public enum EMagTokenType : int
	{
		MarkupStart,
		MarkupEnd,
		Text,
		NoCookText,
		Newline,
		EOF,
		XhtmlFragment
	}
}
