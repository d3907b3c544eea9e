using Components.HtmlHelpers;
using ComponentsCommon.Models;
using ComponentsCommon.Resources;
using ComponentsCommon.Services.RefBook;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Components.Models.RefBook
{
    // Конфигурация справочника
    public class RefBookConfig
    {
        // Имя файла Razor, который будет использоваться для отображения страницы, например:
        // "_RefBookLayout" (по умолчанию _RefBookLayout1)
        public string Layout { get; set; }
        // Использовать ли контроллер Info, который выводит информацию о справочнике, false по умолчанию
        public bool Info { get; set; } = false;
        // Использовать ли контроллер Index, который загружает сам справочник, true по умолчанию
        public bool Index { get; set; } = true;
        // Использовать ли контроллер Open, который выполняет выбор элемента в справочнике и возвращает его код, true по умолчанию
        public bool Open { get; set; } = true;
        // Выводить ли навигационную строку Breadcrumbs, если true, то контроллер Info заканчивает свою работу перенаправлением на контроллер Index, 
        // если true по умолчанию
        public bool Breadcrumbs { get; set; } = true;
        // Кнопки нестандартные false по умолчанию (бутстраповские без параметров .btn-primary, .btn-outline-primary и т.д.)
        public bool OutlineButtons { get; set; } = false;
        // Малые кнопки, false по умолчанию
        public bool SmallButtons { get; set; } = false;
        // Открывать ли окно редактирования двойным щелчком по справочнику
        public bool EditOnSelect { get; set; } = true;
        // Класс пиктограммы кнопки Выбрать
        public string SelectButtonClass { get; set; } = "fa fa-plus-circle";
        // Класс пиктограммы кнопки Закрыть
        public string ClearButtonClass { get; set; } = "fa fa-times-circle";
        // Кнопки окна OK,Cancel или OK,Apply,Cancel
        public PopupButtons PopupButtons { get; set; } = PopupButtons.OKCancel;
        // Адаптивный размер (меняется как в квадратике), по умолчанию true
        public bool Responsive { get; set; } = true;
        // Перёд правым адаптивным блоком (блоком с пиктограммами), по умолчанию true (есть перенос)
        public bool ResponsiveRight { get; set; } = true;
        // Создавать перед таблицей строку поиска
        public bool SearchRow { get; set; } = true;
        // Создавать перед таблицей строку глобального поиска
        public bool SearchField { get; set; } = false;
        // Показывать чекбоксы выбора строки
        public bool SelectColumn { get; set; } = true;
        // Длина страницы
        public bool LengthChange { get; set; } = true;
        // Заключительная строка с итогами
        public bool Footer { get; set; } = true;
        // Сохранять состояние в локальном хранилище браузера
        public bool StateSave { get; set; } = true;
    }

    // Объект, хранящего информацию о запросах Datatable Ajax post
    public class RefBookViewModel
    {
        /// <summary>
        /// Together with Org, this makes up the saved-state key in GetStateKey.
        /// </summary>
        public long UserCode { get; set; }
        public UserContextBaseOrg Org { get; set; }
        public HtmlHelpers.DictFieldBase Config { get; set; }
        public RefBookDS Desc { get; set; }
        /// <summary>
        /// Serialized again on every read, so changes to Desc show up in the next read.
        /// </summary>
        public string Schema => JsonConvert.SerializeObject(Desc);
        /// <summary>
        /// Header rows. The last row always holds one entry per field column, and a group row, if
        /// any, comes before it.
        /// </summary>
        public List<List<DataTablesColumn>> Columns { get; set; }
        public int VisibleColumns { get; set; }
        public string WidthClass
        {
            get
            {
                // Example: 3 visible columns give "fixed-width-700", 6 give "relative-width-70",
                // and 8 or 0 give "relative-width-80".
                switch (VisibleColumns)
                {
                    case 1:
                        return "fixed-width-500";
                    case 2:
                        return "fixed-width-600";
                    case 3:
                        return "fixed-width-700";
                    case 4:
                        return "fixed-width-900";
                    case 5:
                    case 6:
                    case 7:
                        return "relative-width-70";
                    default:
                        return "relative-width-80";
                }
            }
        }
        public IList<IDictionary<string, dynamic>> Data { get; set; }

        // Конструктор модели справочника
        public RefBookViewModel(long userCode, UserContextBaseOrg org, HtmlHelpers.DictFieldBase config, RefBookDS desc)
        {
            UserCode = userCode;
            Org = org;
            Desc = desc;
            // Counts only visible fields, and this count drives WidthClass.
            int visibleColumns = 0;
            // Столбцы групп
            List<DataTablesColumn> columnGroups = new();
            // Столбцы полей
            List<DataTablesColumn> columnFields = new();
            foreach (RefBookDSField field in Desc.fields)
            {
                // Если ключевое поле скрытое, то пропускаем его
                if (String.Equals(field.name, desc.PrimaryKeyField, StringComparison.InvariantCultureIgnoreCase) && !field.visible)
                    continue;
                // Fields with a non-virtual relation show the related name column, e.g. "ORG"
                // becomes "ORGNAME".
                DataTablesColumn col1 = new()
                {
                    name = (field.rel != null && !field.rel.IsVirtual) ? field.name + "NAME" : field.name,
                    orderable = field.orderable,
                    searchable = field.searchable,
                    title = field.title,
                    visible = field.visible,
                    type = (DataTablesType)field.format,
                    priority = field.displayPriority
                };
                if (field.visible)
                {
                    visibleColumns++;
                    if (field.render)
                    {
                        // The client-side renderer receives the table number and the column name,
                        // which it uses to choose the rendering.
                        col1.render = $"return HandBookRender({desc.num}, '{col1.name}', data, type, row);";
                    }
                    if (col1.type == DataTablesType.Bool)
                    {
                        // Yes/no filter for boolean columns, mapped to the values 1 and 0.
                        col1.searchDropdown = new List<DataTablesDropDownItem>()
                        {
                            new DataTablesDropDownItem(Buttons.yes, 1),
                            new DataTablesDropDownItem(Buttons.no, 0)
                        };
                    }
                }
                columnFields.Add(col1);
                // A group header is added only when the field has both a group and a group name.
                if (!String.IsNullOrEmpty(field.group) && !String.IsNullOrEmpty(field.groupName))
                {
                    // Only neighbouring fields are merged. Fields of the same group split by
                    // another field get separate header cells.
                    if (columnGroups.Count == 0 || columnGroups[^1].name != field.group)
                    {
                        columnGroups.Add(new DataTablesColumn(field.group, field.groupName, DataTablesType.String)
                        {
                            colspan = 1
                        });
                    }
                    else
                    {
                        columnGroups[^1].colspan++;
                    }
                }
            }
            Columns = new List<List<DataTablesColumn>>();
            // The group row is added only when some group exists, so the table then has a single
            // header row.
            if (columnGroups.Count > 0)
            {
                Columns.Add(columnGroups);
            }
            Columns.Add(columnFields);
            VisibleColumns = visibleColumns;
            Config = config;
        }

        // Сформировать список данных
        public void SetData(IList<IDictionary<string, dynamic>> data)
        {
            Data = data;
            // Сформировать список
            if (Data != null)
            {
                // Fields whose distinct values feed a dropdown filter.
                IEnumerable<string> filters = Desc.fields.FindAll(x => x.dropdownFilter).Select(x => x.name);
                Dictionary<string, HashSet<object>> dd = new();
                // Gathers the distinct values of each filter field over all rows. Null data leaves
                // the dropdowns as built in the constructor.
                foreach (IDictionary<string, dynamic> drList in Data)
                {
                    foreach (KeyValuePair<string, dynamic> drItem in drList)
                    {
                        foreach (string filter in filters)
                        {
                            if (drItem.Key == filter)
                            {
                                if (!dd.TryGetValue(filter, out HashSet<object> dFilter))
                                {
                                    dFilter = new HashSet<object>();
                                    dd.Add(filter, dFilter);
                                }
                                if (!dFilter.Contains(drItem.Value))
                                {
                                    dFilter.Add(drItem.Value);
                                }
                            }
                        }
                    }
                }
                // Only the field row is searched. Matching is by column name, so a field shown
                // under its "NAME" column does not get its dropdown.
                for (int i = 0; i < Columns[^1].Count; i++)
                {
                    foreach (var dItem in dd)
                    {
                        if (Columns[^1][i].name == dItem.Key)
                        {
                            // Replaces any earlier dropdown, including the yes/no list of a
                            // boolean column. Only text is set here.
                            Columns[^1][i].searchDropdown = dItem.Value.Select(x => new DataTablesDropDownItem()
                            {
                                text = x.ToString()
                            }).ToList();
                        }
                    }
                }
            }
        }

        // Изменение состояния справочника с учётом пользователя и организации (если fldorg)
        // Для сохранения разного состояния на разных рабочих местах, зависит от версии и страницы, а не от рабочего места
        public string GetStateKey()
        {
            // Example: UserCode 42 with no organization field gives "42", encoded as "NDI=".
            string stateKey = UserCode.ToString();
            if (Desc.FieldOrg)
            {
                // Org is read only when the table has an organization field, and it must not be
                // null in that case.
                stateKey += Org.Code.ToString();
            }
            // Base64 keeps the key free of characters that may be awkward in a browser storage
            // key.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(stateKey));
        }
    }
}
