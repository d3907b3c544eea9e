/*
 * Describes a reference book's data source and its columns for display and editing, and is
 * serialized with Newtonsoft.Json. RefBookDS holds table-level settings plus its list of
 * RefBookDSField columns. Members marked JsonIgnore cover roles, user and org filtering, hierarchy
 * fields and custom views; they are kept on the object but left out of the JSON. The lowercase
 * members are written to JSON under their C# names.
 */
using System.Collections.Generic;

namespace ComponentsCommon.Services.RefBook
{
    public class RefBookDS
    {
        /// <summary>
        /// Defaults: an empty field list, no footer, and ordering, global search and the per-column
        /// search row all enabled. Anything not set here starts at its type default: false, 0 or
        /// null.
        /// </summary>
        public RefBookDS()
        {
            fields = new List<RefBookDSField>();
            footer = false;
            ordering = true;
            searching = true;
            searchRow = true;
            searching = true;
        }

        public int num { get; set; }

        public int parentNum { get; set; }

        public string name { get; set; }

        public string caption { get; set; }

        public string PrimaryKeyField { get; set; }

        public bool ReadOnly { get; set; }

        public bool NoAdd{ get; set; }

        public bool NoDelete { get; set; }

        public string ConfirmDeleteMsg { get; set; }

        public string ConfirmDeleteBtn { get; set; }

        /// <summary>
        /// From here to SubtitleForSelect, each property is skipped by Newtonsoft.Json
        /// serialization, so it never appears in the output JSON.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool FieldUser { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool FieldOrg { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public int LevelCount { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string FieldParent { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string FieldChild { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string FieldHasChilds { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool ClientPaging { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public bool AllowAnonymous { get; set; }

        /// <summary>
        /// Both role arrays stay null unless assigned, because the constructor does not initialize
        /// them.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string[] UserRoles { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string[] UserWriteRoles { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string CustomUrl { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string CustomView { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public string SubtitleForSelect { get; set; }


        /// <summary>
        /// Starts as an empty list from the constructor, so fields can be added without creating it
        /// first.
        /// </summary>
        public List<RefBookDSField> fields { get; set; }
        
        public string group { get; set; }
        
        public string groupName { get; set; }
        
        public bool footer { get; set; }
        
        public bool ordering { get; set; }
        
        public bool searchRow { get; set; }
        
        public bool searching { get; set; }
    }

    /// <summary>
    /// One column of the data source. There is no constructor, so every flag starts false, every
    /// string starts null and the nullable numbers start null.
    /// </summary>
    public class RefBookDSField
    {
        public string maxLength { get; set; }

        public string name { get; set; }

        public string title { get; set; }

        public RefBookDataType format { get; set; }

        public bool footer { get; set; }

        public string footerType { get; set; }

        public bool orderable { get; set; }

        public bool searchable { get; set; }

        public bool visible { get; set; }

        public bool editable { get; set; }

        public bool required { get; set; }

        public bool previous { get; set; }

        public string regExp { get; set; }

        public string regExpMsg { get; set; }

        public ZvitSprRef rel { get; set; }

        public ZvitSprSource source { get; set; }

        public bool onlyFromSource { get; set; }

        public string groupName { get; set; }

        public string group { get; set; }

        public bool unique { get; set; }

        /// <summary>
        /// minValue and maxValue are nullable decimals, and null leaves that bound unset.
        /// </summary>
        public decimal? minValue { get; set; }

        public decimal? maxValue { get; set; }

        public bool render { get; set; }

        public int? displayPriority { get; set; }

        public string defaultValue { get; set; }

        public string inputMask { get; set; } // Текст для помощи с вводом в виде 99.99 - это например 12.33

        public bool dropdownFilter { get; set; } // Фильтр выпадающего списка 
    }
}
