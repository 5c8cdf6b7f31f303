using System.Collections;
using System.Collections.Generic;
namespace MagSiteLib
{
    #region 
    public class MagML
    {
        #region 
        #region 
        public const string RendererName = "MagML Renderer 0.01 (MagSite1 0.93)";
        #endregion

        #region 
        public string RenderedBody;         // MagML
        public bool EncountedError;         // MagML
        #endregion

        #region 
        public ArrayList Categories;
        public List<string> EmbeddedAsins;
        public List<string> RepresentAsins;
        #endregion
        #endregion

        #region 
        public void Compile(string src, MagAttachedFileInformations attahedFileInfomations

            , bool modulafMode, bool preview
            )
        {
            // Each stage consumes the previous stage's output, so this order is fixed.
            MagTokenizer tokenizedMagML = new MagTokenizer(src);
            MagParser mtp = new MagParser(tokenizedMagML);
            MagXHTMLGenerator tg = new MagXHTMLGenerator(
                mtp.MagTree, attahedFileInfomations
                , modulafMode, preview);

            // Every output is replaced from this generator on each call; before the first call
            // they stay null or false.
            RenderedBody = tg.XhtmlFragmentString;
            EncountedError = tg.EncountedError;
            Categories = tg.Categories;
            EmbeddedAsins = tg.EmbeddedAsins;
            RepresentAsins = tg.RepresentAsins;
        }
        /// <summary>
        /// Same as the full overload with preview switched off.
        /// </summary>
        public void Compile(string src, MagAttachedFileInformations attahedFileInfomations
            , bool modulafMode )
        {
            Compile(src, attahedFileInfomations, modulafMode, false);
        }
        #endregion
    }
    #endregion
}
