/*
 * Answers three kinds of query against the committed index. Search joins a words query and a
 * filter and returns a scored window of result items. ManagementSearch uses the same two builders
 * with search type "2" and returns NIEIds. ManagementConsoleGetItemsNotIndexedSearch checks each
 * id with its own query. The constructor opens the reader and searcher once and every call shares
 * them, so documents committed later stay unseen until a new instance is made. Word input goes
 * through the same standard analyzer the full-text fields were written with, while the filter only
 * narrows the hits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GlobalIndex.Library.Analysis;
using GlobalIndex.Library.Configuration;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;

namespace GlobalIndex.Library.Search
{
    /// <summary>
    /// Searches the committed documents of the index folder; Close releases the reader.
    /// </summary>
    public class GlobalIndexSearcher
    {
        /// <summary>
        /// Token a document carries in UserCodes when any user may see it; the filter accepts it
        /// besides the given user code.
        /// </summary>
        private const string AnyUser = "AnyUser";
        /// <summary>
        /// Search uses the mode's number instead, e.g. Single gives "1".
        /// </summary>
        private const string ManagementSearchType = "2";
        /// <summary>
        /// UserResponsible is also analyzed as full text, but the word criteria never look in it.
        /// </summary>
        private static readonly string[] SearchedFields = { GlobalIndexFields.Reference.ToString(), GlobalIndexFields.Description.ToString(), GlobalIndexFields.Data.ToString() };

        private readonly DirectoryReader _reader;
        private readonly IndexSearcher _searcher;

        /// <summary>
        /// Lucene 4 readers are always read-only, so p_readOnly (Lucene 3's searcher flag) changes nothing.
        /// </summary>
        public GlobalIndexSearcher(bool p_readOnly)
        {
            // Opens a snapshot of the last commit; later commits, including those of an open
            // writer, stay invisible to this instance.
            _reader = DirectoryReader.Open(FSDirectory.Open(GlobalIndexConfigurationSection.Current.IndexFolder));
            _searcher = new IndexSearcher(_reader);
        }

        /// <summary>
        /// Hits ordered by score, of which Results holds the StartIdx to EndIdx window.
        /// </summary>
        public GlobalIndexSearchResult Search(GlobalIndexQueryParameter p_parameter, GlobalIndexSearchMode p_mode)
        {
            TopDocs hits = Find(
                Words(p_parameter.AllWords2Search?.Value, p_parameter.ExactPhrase2Search?.Value, p_parameter.OneOrMoreWords2Search?.Value, p_parameter.WordsToExclude2Search?.Value),
                Filter(p_parameter.CompanyCode?.Value, p_parameter.UserCode?.Value, ((int)p_mode).ToString(), GlobalIndexAnalyzer.GetTermsAnalyzedByWhitespaceAnalyzer(p_parameter.Markets), GlobalIndexAnalyzer.GetTermsAnalyzedByWhitespaceAnalyzer(p_parameter.Scope)));

            // Skip drops StartIdx hits and Take keeps EndIdx minus StartIdx. For example, StartIdx
            // 10 and EndIdx 20 give hits 10 to 19, and EndIdx at or below StartIdx gives none. A
            // negative StartIdx skips nothing and keeps EndIdx hits. Only documents in the window
            // are loaded.
            return new GlobalIndexSearchResult
            {
                TotalResults = hits.TotalHits,
                Results = hits.ScoreDocs.Skip(p_parameter.StartIdx).Take(p_parameter.EndIdx - Math.Max(p_parameter.StartIdx, 0)).Select(ToResultItem).ToList()
            };
        }

        /// <summary>
        /// The NIEId of every hit.
        /// </summary>
        public IEnumerable<string> ManagementSearch(ManagementIndexSearch p_search)
        {
            TopDocs hits = Find(
                Words(p_search.AllWords2Search, p_search.ExactPhrase2Search, p_search.OneOrMoreWords2Search, p_search.WordsToExclude2Search),
                Filter(p_search.CompanyCode, p_search.UserCode, ManagementSearchType, Enumerable.Empty<string>(), p_search.Scope ?? Enumerable.Empty<string>()));

            // Loads the stored document of every hit, so the cost grows with the number of
            // matches; a document without NIEId yields null.
            return hits.ScoreDocs.Select(p_hit => _searcher.Doc(p_hit.Doc).Get(GlobalIndexFields.NIEId.ToString())).ToList();
        }

        /// <summary>
        /// Those of the asked ids that have no document in any of the asked scopes (in any scope when
        /// none is asked).
        /// </summary>
        public IEnumerable<string> ManagementConsoleGetItemsNotIndexedSearch(ManagementConsoleSearch p_search)
        {
            // One query per id; the output keeps the input order and any duplicate ids.
            return p_search.NIEIds.Where(p_nieId =>
            {
                BooleanQuery query = new BooleanQuery();
                query.Add(new TermQuery(new Term(GlobalIndexFields.NIEId.ToString(), p_nieId.ToString())), Occur.MUST);
                // With an empty scope list no scope clause is added, so any document with the id
                // counts as indexed.
                if (p_search.Scope.Count > 0)
                    query.Add(AnyTerm(GlobalIndexFields.Scope, p_search.Scope), Occur.MUST);
                // Only whether a hit exists matters, so one result is enough.
                return _searcher.Search(query, 1).TotalHits == 0;
            }).Select(p_nieId => p_nieId.ToString()).ToList();
        }

        public void Close()
        {
            _reader.Dispose();
        }

        private TopDocs Find(Query p_query, Filter p_filter)
        {
            // Asks for as many hits as the index has documents, so ScoreDocs holds every match;
            // Max keeps the count at 1 or more when the index is empty.
            return _searcher.Search(p_query, p_filter, Math.Max(1, _reader.MaxDoc));
        }

        /// <summary>
        /// Each criterion looks in all full-text fields; an empty one does not count, and with no
        /// words at all every document matches.
        /// </summary>
        private static Query Words(string p_allWords, string p_exactPhrase, string p_oneOrMoreWords, string p_wordsToExclude)
        {
            BooleanQuery query = new BooleanQuery();
            // Each term is a separate required clause, so every term must appear, each in any
            // searched field, not necessarily the same one.
            foreach (string word in Analyze(p_allWords))
                query.Add(InAnyField(p_field => new TermQuery(new Term(p_field, word))), Occur.MUST);

            // The phrase must occur as adjacent terms in order within a single field.
            List<string> phrase = Analyze(p_exactPhrase);
            if (phrase.Count > 0)
            {
                query.Add(InAnyField(p_field =>
                {
                    PhraseQuery phraseQuery = new PhraseQuery();
                    phrase.ForEach(p_word => phraseQuery.Add(new Term(p_field, p_word)));
                    return phraseQuery;
                }), Occur.MUST);
            }

            // One required clause that any of the terms satisfies, in any searched field.
            List<string> oneOrMoreWords = Analyze(p_oneOrMoreWords);
            if (oneOrMoreWords.Count > 0)
                query.Add(InAnyField(p_field => AnyTerm(p_field, oneOrMoreWords)), Occur.MUST);

            // A document is dropped if an excluded term appears in any searched field.
            foreach (string word in Analyze(p_wordsToExclude))
                query.Add(InAnyField(p_field => new TermQuery(new Term(p_field, word))), Occur.MUST_NOT);

            // A query with only MUST_NOT clauses matches nothing, so match-all gives the
            // exclusions something to remove from. With no clauses at all, All is true and the
            // query becomes match-all.
            if (query.Clauses.All(p_clause => p_clause.Occur == Occur.MUST_NOT))
                query.Add(new MatchAllDocsQuery(), Occur.MUST);
            return query;
        }

        /// <summary>
        /// Company code, user code or AnyUser, search type, and markets and scope when given.
        /// </summary>
        private static Filter Filter(string p_companyCode, string p_userCode, string p_searchType, IEnumerable<string> p_markets, IEnumerable<string> p_scopes)
        {
            BooleanQuery filter = new BooleanQuery();
            if (!string.IsNullOrEmpty(p_companyCode))
                filter.Add(new TermQuery(new Term(GlobalIndexFields.CompanyCode.ToString(), p_companyCode)), Occur.MUST);
            // Always added: with no user code only AnyUser documents pass, otherwise documents of
            // that user or of AnyUser.
            filter.Add(AnyTerm(GlobalIndexFields.UserCodes, string.IsNullOrEmpty(p_userCode) ? new[] { AnyUser } : new[] { p_userCode, AnyUser }), Occur.MUST);
            // Always required, so documents without this search type token never match.
            filter.Add(new TermQuery(new Term(GlobalIndexFields.GlobalIndex_SearchType.ToString(), p_searchType)), Occur.MUST);
            // A null Markets string analyzes to no terms and so adds no restriction.
            if (p_markets.Any())
                filter.Add(AnyTerm(GlobalIndexFields.Markets, p_markets), Occur.MUST);
            if (p_scopes.Any())
                filter.Add(AnyTerm(GlobalIndexFields.Scope, p_scopes), Occur.MUST);
            return new QueryWrapperFilter(filter);
        }

        private static Query InAnyField(Func<string, Query> p_query)
        {
            BooleanQuery query = new BooleanQuery();
            // The same query is built once per field and joined with SHOULD, so a match in any one
            // field satisfies it.
            foreach (string field in SearchedFields)
                query.Add(p_query(field), Occur.SHOULD);
            return query;
        }

        private static Query AnyTerm(GlobalIndexFields p_field, IEnumerable<string> p_values)
        {
            return AnyTerm(p_field.ToString(), p_values);
        }

        private static Query AnyTerm(string p_field, IEnumerable<string> p_values)
        {
            BooleanQuery query = new BooleanQuery();
            // Null and empty values are dropped; if none remain the query has no clauses and, when
            // required, matches nothing.
            foreach (string value in p_values.Where(p_value => !string.IsNullOrEmpty(p_value)))
                query.Add(new TermQuery(new Term(p_field, value)), Occur.SHOULD);
            return query;
        }

        private static List<string> Analyze(string p_text)
        {
            // A new analyzer with an empty stop set per call, so query terms match how the
            // full-text fields were written.
            return GlobalIndexAnalyzer.GetTerms(GlobalIndexAnalyzer.CreateStandardAnalyzer(), p_text);
        }

        private GlobalIndexSearchResultItem ToResultItem(ScoreDoc p_hit)
        {
            // Copies the stored fields; any field the document lacks comes back null.
            Document document = _searcher.Doc(p_hit.Doc);
            return new GlobalIndexSearchResultItem
            {
                NieId = document.Get(GlobalIndexFields.NIEId.ToString()),
                NieClassName = document.Get(GlobalIndexFields.NIEClassName.ToString()),
                Reference = document.Get(GlobalIndexFields.Reference.ToString()),
                Description = document.Get(GlobalIndexFields.Description.ToString()),
                CreationDate = document.Get(GlobalIndexFields.CreationDate.ToString()),
                State = document.Get(GlobalIndexFields.State.ToString()),
                Type = document.Get(GlobalIndexFields.Type.ToString()),
                Package = document.Get(GlobalIndexFields.Package.ToString()),
                SystemId = document.Get(GlobalIndexFields.SystemId.ToString()),
                UserResponsible = document.Get(GlobalIndexFields.UserResponsible.ToString()),
                Score = p_hit.Score
            };
        }
    }
}
