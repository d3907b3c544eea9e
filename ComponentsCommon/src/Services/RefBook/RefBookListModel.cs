/*
 * Describes filters over reference-book data and groups reference-book descriptors for display. A
 * RefBookFilterItem holds a column, an operation and either a typed value or a string value. Its
 * ZSprFilter property turns that into a ZSprFilterItem, parsing the string according to Type.
 * Items are gathered into RefBookFilterOperation groups, each with its own operator.
 * RefBookFilterOperationList holds those groups, the operator joining them, and a lookup of the
 * first item for a column. RefBookListModel splits a flat descriptor list into buckets by group
 * key and collects the group names separately.
 */
using System;
using System.Collections.Generic;

namespace ComponentsCommon.Services.RefBook
{
    public class RefBookFilterItem
    {
        public string Column { get; set; }

        public OperType Operation { get; set; }

        public RefBookDataType Type { get; set; }

        public string Value { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public List<string> InValue { set { Value = Newtonsoft.Json.JsonConvert.SerializeObject(value); } }

        [Newtonsoft.Json.JsonIgnore]
        public object TypedValue { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public ZSprFilterItem ZSprFilter
        {
            get
            {
                object val = null;

                if (TypedValue != null)
                {
                    val = TypedValue;
                }
                else
                {
                    var value = Value;

                    // An empty or null Value leaves val null, so the resulting filter item has a
                    // null Value.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Parsing uses the current culture and throws FormatException on text that
                        // doesn't fit. For example, Type Int with Value "42" yields the int 42,
                        // while "4.2" throws.
                        switch (Type)
                        {
                            case RefBookDataType.Bool: val = bool.Parse(value); break;
                            case RefBookDataType.Int: val = int.Parse(value); break;
                            case RefBookDataType.Float: val = decimal.Parse(value); break;
                            case RefBookDataType.Date:
                            case RefBookDataType.DateTime: val = DateTime.Parse(value); break;

                            default:
                                // For String and any other type, IN and NOTIN expect Value to hold
                                // a JSON array such as the one InValue writes. Other operations
                                // pass the raw string through.
                                if(Operation == OperType.IN || Operation == OperType.NOTIN)
                                {
                                    val = Newtonsoft.Json.JsonConvert.DeserializeObject<string[]>(value);
                                }
                                else
                                {
                                    val = value;
                                }
                                break;
                        }
                    }
                }

                return new ZSprFilterItem
                {
                    Column = Column,
                    Operation = Operation,
                    Value = val
                };
            }
        }

        public RefBookFilterItem()
        {
        }

        public RefBookFilterItem(string column, OperType operation, RefBookDataType type = RefBookDataType.String)
        {
            Column = column;
            Operation = operation;
            Type = type;
        }
    }

    public class RefBookFilterOperation
    {
        public ZSprFilterOperator Operator { get; set; }

        public List<RefBookFilterItem> Items { get; set; } = new List<RefBookFilterItem>();
    }

    public class RefBookFilterOperationList
    {
        public RefBookFilterItem GetFilterItem(string column)
        {
            if (Groups != null)
            {
                foreach (var g in Groups)
                {
                    if (g.Items != null)
                    {
                        foreach (var i in g.Items)
                        {
                            // Returns the first match in group order, then item order, comparing
                            // names case-insensitively. Null groups or item lists are skipped, and
                            // null is returned when nothing matches.
                            if (string.Equals(i.Column, column, StringComparison.OrdinalIgnoreCase))
                            {
                                return i;
                            }
                        }
                    }
                }
            }

            return null;
        }

        public List<RefBookFilterOperation> Groups { get; set; } = new List<RefBookFilterOperation>();

        /// <summary>
        /// Groups are joined with Or unless a caller sets another operator.
        /// </summary>
        public ZSprFilterOperator Operator { get; set; } = ZSprFilterOperator.Or;
    }

    public class RefBookListModel
    {
        public Dictionary<string, string> Groups { get; set; }
        public string Group { get; set; }
        public Dictionary<string, List<ZvitSprDesc>> RefBookList { get; set; }

        public int Id { get; set; }

        public RefBookListModel(List<ZvitSprDesc> zspr, string group, int id)
        {
            var list = new Dictionary<string, List<ZvitSprDesc>>();
            Group = group;
            Groups = new Dictionary<string, string>();

            foreach (var item in zspr)
            {
                if (string.IsNullOrEmpty(item.Group))
                {
                    continue;
                }

                // If several descriptors share a group key, the first GroupName seen for that key
                // is kept.
                if (!Groups.ContainsKey(item.Group))
                {
                    Groups.Add(item.Group, item.GroupName);
                }

                // A descriptor with a group but a blank NameDictionary still registers its group
                // in Groups but gets no entry in RefBookList. Groups can therefore hold keys that
                // RefBookList lacks. NameDictionary must be non-null here, because Trim is called
                // on it.
                if (string.IsNullOrEmpty(item.NameDictionary.Trim()))
                {
                    continue;
                }

                if (!list.ContainsKey(item.Group))
                {
                    list.Add(item.Group, new List<ZvitSprDesc>());
                }

                list[item.Group].Add(item);
            }

            RefBookList = list;

            Id = id;
        }
    }
}
