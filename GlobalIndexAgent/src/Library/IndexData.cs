/*
 * Turns one item into a searchable index document through a single set of named fields that are
 * created once and reused. FillFields copies the item's values into these fields, setting or
 * clearing each one and rebuilding the company code and user code lists. FillDocument then adds
 * every field to the shared document in a fixed order, with each list adding zero or more fields.
 * Document exposes that one document instance, so callers read it after filling.
 */
using System.Collections.Generic;
using GlobalIndex.Library;
using GlobalIndex.Library.Index;
using GlobalIndex.Library.Analysis;

namespace GlobalIndex.Agent.Library
{
    public class IndexData
    {
        #region Members

        /// <summary>
        /// Created once in the constructor and never replaced, so Document always returns this same
        /// instance.
        /// </summary>
        private GlobalIndexDocument _document;
        private GlobalIndexField _uniqueId;
        private GlobalIndexField _nieId;
        private GlobalIndexField _nieClassName;
        private GlobalIndexField _reference;
        private GlobalIndexField _description;
        private GlobalIndexField _creationDate;
        private GlobalIndexField _type;
        private GlobalIndexField _state;
        /// <summary>
        /// Rebuilt by FillFields with one field per whitespace-separated company code and empty
        /// when the item has none.
        /// </summary>
        private LinkedList<GlobalIndexField> _companyCodeFields;
        private GlobalIndexField _package;
        private GlobalIndexField _data;
        private GlobalIndexField _scope;
        private GlobalIndexField _markets;
        /// <summary>
        /// Rebuilt by FillFields, holding one field per user code or a single default field.
        /// </summary>
        private LinkedList<GlobalIndexField> _userCodeFields;
        private GlobalIndexField _globalIndexSearchType;
        private GlobalIndexField _systemId;
        private GlobalIndexField _userResponsible;

        #endregion
        #region Properties

        public GlobalIndexDocument Document
        {
            get { return _document; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// Each fixed field is created here, bound to its field name, and only its value changes
        /// later. Both lists start empty, so FillDocument called before FillFields adds only the
        /// fixed fields.
        /// </summary>
        public IndexData()
        {
            _document = new GlobalIndexDocument();

            _uniqueId = new GlobalIndexField(GlobalIndexFields.UniqueId);
            _nieId = new GlobalIndexField(GlobalIndexFields.NIEId);
            _nieClassName = new GlobalIndexField(GlobalIndexFields.NIEClassName);
            _reference = new GlobalIndexField(GlobalIndexFields.Reference);
            _description = new GlobalIndexField(GlobalIndexFields.Description);
            _creationDate = new GlobalIndexField(GlobalIndexFields.CreationDate);
            _type = new GlobalIndexField(GlobalIndexFields.Type);
            _state = new GlobalIndexField(GlobalIndexFields.State);
            _companyCodeFields = new LinkedList<GlobalIndexField>();
            _package = new GlobalIndexField(GlobalIndexFields.Package);
            _data = new GlobalIndexField(GlobalIndexFields.Data);
            _scope = new GlobalIndexField(GlobalIndexFields.Scope);
            _markets = new GlobalIndexField(GlobalIndexFields.Markets);
            _userCodeFields = new LinkedList<GlobalIndexField>();
            _globalIndexSearchType = new GlobalIndexField(GlobalIndexFields.GlobalIndex_SearchType);
            _systemId = new GlobalIndexField(GlobalIndexFields.SystemId);
            _userResponsible = new GlobalIndexField(GlobalIndexFields.UserResponsible);
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// Adds the fixed fields whether FillFields set or cleared them, while the two lists add as
        /// many fields as they hold. With company codes "A1 B2", two CompanyCode fields go in after
        /// State.
        /// </summary>
        public void FillDocument()
        {
            _document.AddField(_uniqueId);
            _document.AddField(_nieId);
            _document.AddField(_nieClassName);
            _document.AddField(_reference);
            _document.AddField(_description);
            _document.AddField(_creationDate);
            _document.AddField(_type);
            _document.AddField(_state);

            foreach (GlobalIndexField companyCodeField in _companyCodeFields)
            {
                _document.AddField(companyCodeField);
            }

            _document.AddField(_package);
            _document.AddField(_data);
            _document.AddField(_scope);
            _document.AddField(_markets);

            foreach (GlobalIndexField userCodeField in _userCodeFields)
            {
                _document.AddField(userCodeField);
            }

            _document.AddField(_globalIndexSearchType);
            _document.AddField(_systemId);
            _document.AddField(_userResponsible);
        }

        /// <summary>
        /// The fields are shared across calls, so each one is either set or cleared here to keep a
        /// previous item's values from carrying over.
        /// </summary>
        public void FillFields(GlobalIndexItem item)
        {
            // Reassigned on every loop pass, so each term gets its own field object and the list
            // never holds the same instance twice.
            GlobalIndexField companyCodeField = null;
            GlobalIndexField userCodeField = null;
            
            // A null or empty value clears the field instead of setting it.
            if (!string.IsNullOrEmpty(item.UniqueId)) _uniqueId.SetValue(item.UniqueId); else _uniqueId.Clear();
            if (!string.IsNullOrEmpty(item.NIEId)) _nieId.SetValue(item.NIEId); else _nieId.Clear();
            if (!string.IsNullOrEmpty(item.NIEClassName)) _nieClassName.SetValue(item.NIEClassName); else _nieClassName.Clear();
            if (!string.IsNullOrEmpty(item.Reference)) _reference.SetValue(item.Reference); else _reference.Clear();
            if (!string.IsNullOrEmpty(item.Description)) _description.SetValue(item.Description); else _description.Clear();
            if (!string.IsNullOrEmpty(item.CreationDate)) _creationDate.SetValue(item.CreationDate); else _creationDate.Clear();
            if (!string.IsNullOrEmpty(item.Type)) _type.SetValue(item.Type); else _type.Clear();
            if (!string.IsNullOrEmpty(item.State)) _state.SetValue(item.State); else _state.Clear();
            // Terms are split by the whitespace analyzer, so "A1 B2" yields two fields; the list
            // is cleared first, so no earlier item's codes stay in it.
            _companyCodeFields.Clear();
            // When the company code is null or empty the list stays empty, and the document gets
            // no company code field.
            if (!string.IsNullOrEmpty(item.CompanyCode))
            {
                foreach (string companyCodeTerm in GlobalIndexAnalyzer.GetTermsAnalyzedByWhitespaceAnalyzer(item.CompanyCode))
                {
                    companyCodeField = new GlobalIndexField(GlobalIndexFields.CompanyCode);
                    companyCodeField.SetValue(companyCodeTerm);
                    _companyCodeFields.AddLast(companyCodeField);
                }
            
            }
            if (!string.IsNullOrEmpty(item.Package)) _package.SetValue(item.Package); else _package.Clear();
            if (!string.IsNullOrEmpty(item.Data)) _data.SetValue(item.Data); else _data.Clear();
            if (!string.IsNullOrEmpty(item.Scope)) _scope.SetValue(item.Scope); else _scope.Clear();
            if (!string.IsNullOrEmpty(item.Markets)) _markets.SetValue(item.Markets); else _markets.Clear();
            // Runs after the Data field is set or cleared just above, so the retrieved file
            // content is appended to it. If this ran earlier, the SetValue or Clear call would
            // discard that content. When Data is empty, the field holds only the file content.
            if (!string.IsNullOrEmpty(item.ExternalFiles)) _data.Append(DocumentContentRetriever.GetDocumentsContent(item));
            // Cleared before either branch, so both branches start from an empty list.
            _userCodeFields.Clear();
            if (item.AdditionalInfo != null)
            {
                // As with company codes, each whitespace-separated user code becomes its own
                // field.
                foreach (string userCodesTerm in GlobalIndexAnalyzer.GetTermsAnalyzedByWhitespaceAnalyzer(item.AdditionalInfo.UserCodes))
                {
                    userCodeField = new GlobalIndexField(GlobalIndexFields.UserCodes);
                    userCodeField.SetValue(userCodesTerm);
                    _userCodeFields.AddLast(userCodeField);
                }

                _globalIndexSearchType.SetValue(item.AdditionalInfo.GlobalIndexSearchType);
            }
            else 
            {
                // Without additional info, the item gets one user code field holding the fixed
                // value "AnyUser" and a fixed search type value.
                userCodeField = new GlobalIndexField(GlobalIndexFields.UserCodes);
                userCodeField.SetValue("AnyUser");
                _userCodeFields.AddLast(userCodeField);
                _globalIndexSearchType.SetValue("1 2");
            }
            
            if (!string.IsNullOrEmpty(item.SystemId)) _systemId.SetValue(item.SystemId); else _systemId.Clear();
            if (!string.IsNullOrEmpty(item.ResponsibleUserName)) _userResponsible.SetValue(item.ResponsibleUserName); else _userResponsible.Clear();
        }

        #endregion
    }
}
