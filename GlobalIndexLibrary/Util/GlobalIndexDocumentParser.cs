/*
 * Turns an attached file into plain text according to its MIME subtype. The four text subtypes are
 * read whole as they are. A PDF is reduced to its words joined by single spaces. Any other subtype
 * throws NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;

namespace GlobalIndex.Library.Util
{
    /// <summary>
    /// Reads the text of an attached file; the extension is the subtype of its MIME type.
    /// </summary>
    public class GlobalIndexDocumentParser
    {
        private readonly string _path;
        private readonly string _extension;

        public GlobalIndexDocumentParser(string p_path, string p_extension)
        {
            _path = p_path;
            _extension = p_extension;
        }

        public string ParsedDocumentContent()
        {
            // The match is exact and case-sensitive, so "PDF" or "text/plain" falls to default.
            switch (_extension)
            {
                case "plain":
                case "csv":
                case "xml":
                case "html":
                    return File.ReadAllText(_path);
                case "pdf":
                    // Words keep page order while line breaks and layout are lost; the using
                    // closes the file before the text is returned.
                    using (PdfDocument document = PdfDocument.Open(_path))
                        return string.Join(" ", document.GetPages().SelectMany(p_page => p_page.GetWords()).Select(p_word => p_word.Text));
                default:
                    throw new NotSupportedException(string.Format("Document type '{0}' not supported", _extension));
            }
        }
    }
}
