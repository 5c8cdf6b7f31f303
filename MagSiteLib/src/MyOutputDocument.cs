using NestedHtmlWriter;
using System.IO;

namespace MagSiteLib
{
    /// <summary>
    /// Represents the whole outut site to generate.
    /// </summary>
    public class MyOutputDocument : NhQuickDocument
    {
        /// <summary>
        /// makes a document with the given name.
        /// </summary>
        public MyOutputDocument( TextWriter writer, string name, FullKeyword keyword ) : base( writer, name,
            ItemListManager.ContentList.IsKeyword( keyword ) ?
                SectionDefManager.GetSectionDef(keyword).StyleSheetURI:"default.css",
            "text/css", "ja-JP", NhDocumentType.Xhtml10_Transitional )
        { }
    }
}
