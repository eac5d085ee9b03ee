using System.Collections.Generic;
using System.Linq;
using GlobalIndex.Library.Analysis;
using Lucene.Net.Documents;

namespace GlobalIndex.Library.Index
{
    public class GlobalIndexField
    {
        private string _value;

        public GlobalIndexField(GlobalIndexFields p_field)
        {
            Field = p_field;
        }

        public GlobalIndexFields Field { get; }

        public string Value => _value;

        public void SetValue(string p_value)
        {
            _value = p_value;
        }

        public void Clear()
        {
            _value = null;
        }

        /// <summary>
        /// Adds the text after the value, separated by a space.
        /// </summary>
        public void Append(string p_value)
        {
            _value = string.IsNullOrEmpty(_value) ? p_value : _value + " " + p_value;
        }
    }

    /// <summary>
    /// Holds field objects that may still change until the document is written.
    /// </summary>
    public class GlobalIndexDocument
    {
        private readonly List<GlobalIndexField> _fields = new List<GlobalIndexField>();

        public void AddField(GlobalIndexField p_field)
        {
            _fields.Add(p_field);
        }

        internal string UniqueId => _fields.Where(p_field => p_field.Field == GlobalIndexFields.UniqueId).Select(p_field => p_field.Value).FirstOrDefault();

        /// <summary>
        /// Every field is stored; a field left empty is left out.
        /// </summary>
        internal Document ToDocument()
        {
            Document document = new Document();
            foreach (GlobalIndexField field in _fields.Where(p_field => !string.IsNullOrEmpty(p_field.Value)))
            {
                string name = field.Field.ToString();
                if (GlobalIndexAnalyzer.WhitespaceFields.Contains(field.Field) || GlobalIndexAnalyzer.FullTextFields.Contains(field.Field))
                    document.Add(new TextField(name, field.Value, Field.Store.YES));
                else
                    document.Add(new StringField(name, field.Value, Field.Store.YES));
            }
            return document;
        }
    }
}
