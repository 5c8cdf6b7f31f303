/*
 * Turns source text into an XHTML fragment by running it through a tokenizer, a parser and a
 * generator in that order. Compile then copies the generator's results onto public fields, which
 * callers read after it returns.
 */
using System.Collections;
using System.Collections.Generic;
namespace MagSiteLib
{
    public class MagML
    {
        public const string RendererName = "MagML Renderer 0.01 (MagSite1 0.93)";

        public string RenderedBody;
        public bool EncountedError;

        public ArrayList Categories;
        public List<string> EmbeddedAsins;
        public List<string> RepresentAsins;

        public void Compile(string src, MagAttachedFileInformations attahedFileInfomations

            , bool modulafMode, bool preview
            )
        {
            MagTokenizer tokenizer = new MagTokenizer(src);
            MagParser parser = new MagParser(tokenizer);
            MagXHTMLGenerator generator = new MagXHTMLGenerator(
                parser.MagTree, attahedFileInfomations
                , modulafMode, preview);

            // Each call overwrites these fields, so they hold only the results of the most recent
            // compile.
            RenderedBody = generator.XhtmlFragmentString;
            EncountedError = generator.EncountedError;
            Categories = generator.Categories;
            EmbeddedAsins = generator.EmbeddedAsins;
            RepresentAsins = generator.RepresentAsins;
        }
        public void Compile(string src, MagAttachedFileInformations attahedFileInfomations
            , bool modulafMode )
        {
            // Callers that leave out the preview flag get a render with preview set to false.
            Compile(src, attahedFileInfomations, modulafMode, false);
        }
    }
}
