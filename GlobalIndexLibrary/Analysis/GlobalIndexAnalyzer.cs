using System.Collections.Generic;
using System.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace GlobalIndex.Library.Analysis
{
    public static class GlobalIndexAnalyzer
    {
        internal const LuceneVersion Version = LuceneVersion.LUCENE_48;

        /// <summary>
        /// Fields split on whitespace; the full-text fields use the standard analyzer, and every
        /// other field is one exact term.
        /// </summary>
        internal static readonly GlobalIndexFields[] WhitespaceFields = { GlobalIndexFields.Scope, GlobalIndexFields.Markets, GlobalIndexFields.GlobalIndex_SearchType };
        internal static readonly GlobalIndexFields[] FullTextFields = { GlobalIndexFields.Reference, GlobalIndexFields.Description, GlobalIndexFields.Data, GlobalIndexFields.UserResponsible };

        /// <summary>
        /// The analyzer the index is written with. The standard analyzer keeps stop words, so a
        /// phrase matches word for word.
        /// </summary>
        internal static Analyzer Create()
        {
            return new PerFieldAnalyzerWrapper(CreateStandardAnalyzer(), WhitespaceFields.ToDictionary(p_field => p_field.ToString(), p_field => (Analyzer)new WhitespaceAnalyzer(Version)));
        }

        internal static Analyzer CreateStandardAnalyzer()
        {
            return new StandardAnalyzer(Version, CharArraySet.EMPTY_SET);
        }

        public static IEnumerable<string> GetTermsAnalyzedByWhitespaceAnalyzer(string p_text)
        {
            return GetTerms(new WhitespaceAnalyzer(Version), p_text);
        }

        internal static List<string> GetTerms(Analyzer p_analyzer, string p_text)
        {
            List<string> terms = new List<string>();
            using (TokenStream stream = p_analyzer.GetTokenStream(string.Empty, p_text ?? string.Empty))
            {
                ICharTermAttribute term = stream.AddAttribute<ICharTermAttribute>();
                stream.Reset();
                while (stream.IncrementToken())
                    terms.Add(term.ToString());
                stream.End();
            }
            return terms;
        }
    }
}
