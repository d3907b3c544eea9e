using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace ComponentsCommon.Services.RefBook
{
    /// <summary>
    /// Операция над одним полем (один элемент условия фильтрации)
    /// </summary>
    public class ZSprFilterItem
    {
        /// <summary>
        /// Название поля
        /// </summary>
        public string Column { get; set; }

        /// <summary>
        /// Операция
        /// </summary>
        public OperType Operation { get; set; }

        /// <summary>
        /// Значение
        /// </summary>
        public virtual object Value { get; set; }

        /// <summary>
        /// Пустой конструктор
        /// </summary>
        public ZSprFilterItem()
        {

        }

        /// <summary>
        /// Конструктор. Только сохраняет переданные значения
        /// </summary>
        /// <param name="column">Название поля</param>
        /// <param name="operation">Операция</param>
        /// <param name="value">Значение</param>
        public ZSprFilterItem(string column, OperType operation, object value)
        {
            this.Column = column;
            this.Operation = operation;
            this.Value = value;
        }
    }

    /// <summary>
    /// A filter group: Items are joined by Operator, and the list of groups is joined by
    /// ZSprFilterOperationList.Operator.
    /// </summary>
    public class ZSprFilterOperation
    {
        /// <summary>
        /// Оператор для списка или листа
        /// </summary>
        public ZSprFilterOperator Operator { get; set; }
        /// <summary>
        /// Список элементов/листов
        /// </summary>
        public List<ZSprFilterItem> Items { get; set; } = [];
    }

    /// <summary>
    /// A list of filter groups that also carries the operator joining the groups, so the whole
    /// condition is one object.
    /// </summary>
    public class ZSprFilterOperationList : List<ZSprFilterOperation>
    {
        /// <summary>
        /// Оператор для списка или листа
        /// </summary>
        public ZSprFilterOperator Operator { get; set; }
    }

    /// <summary>
    /// One sort key: the column name and the direction to sort it in.
    /// </summary>
    public class ZSprSort
    {
        /// <summary>
        /// Направление сортировки
        /// </summary>
        public ZSprSortDirection Direction { get; set; }
        /// <summary>
        /// Столбец сортировки
        /// </summary>
        public string Column { get; set; }
    }

    /// <summary>
    /// Описание полей и свойств справочника
    /// </summary>
    public class ZvitSprDesc
    {
        /// <summary>
        /// Идентификатор справочника в служебной таблице БД mini-Vitrina
        /// </summary>
        public int IdDictionary { get; set; }
        /// <summary>
        /// Идентификатор родительского справочника в служебной таблице БД mini-Vitrina
        /// </summary>
        public int IdParentDictionary { get; set; }
        /// <summary>
        /// Название справочника
        /// </summary>
        public string NameDictionary { get; set; }
        /// <summary>
        /// Название таблицы справочника
        /// </summary>
        public string TableNameDictionary { get; set; }
        /// <summary>
        /// Строка соединения с БД
        /// </summary>
        public string ConnectionNameDictionary { get; set; }
        /// <summary>
        /// Список полей
        /// </summary>
        public List<ZvitSprField> FieldList { get; set; }
        /// <summary>
        /// Первичный ключ
        /// </summary>
        public string PrimaryKeyField { get; set; }
        /// <summary>
        /// Поле начала даты
        /// </summary>
        public string FieldDataBegin { get; set; }
        /// <summary>
        /// Поле окончания даты
        /// </summary>
        public string FieldDataEnd { get; set; }
        /// <summary>
        /// Поле фильтрации
        /// </summary>
        public string FieldFilter { get; set; }
        /// <summary>
        /// Библиотека
        /// </summary>
        public string NameLibrary { get; set; }
        /// <summary>
        /// Класс
        /// </summary>
        public string NameClass { get; set; }
        /// <summary>
        /// URL ссылка
        /// </summary>
        public string CustomUrl { get; set; }
        /// <summary>
        /// Таблица или View из базы данных
        /// </summary>
        public string CustomView { get; set; }
        /// <summary>
        /// Подзаголовок справочника в окне справочников
        /// </summary>
        public string SubtitleForSelect { get; set; }
        /// <summary>
        /// Группа справочника в окне справочников
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Группа справочника в окне справочников
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// Флаг использования DISTINCT в SQL запросе
        /// </summary>
        public bool Distinct { get; set; }
        /// <summary>
        /// Признак ReadOnly
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Запретить добавлять записи в справочник
        /// </summary>
        public bool NoAdd { get; set; }
        /// <summary>
        /// Запретить удалять записи в справочнике
        /// </summary>
        public bool NoDelete { get; set; }
        /// <summary>
        /// Сообщение об удалении записи в справочнике
        /// </summary>
        public string ConfirmDeleteMsg { get; set; }
        /// <summary>
        /// Кнопка о прекращении/подтверждении удаления записи в справочнике
        /// </summary>
        public string ConfirmDeleteBtn { get; set; }
        /// <summary>
        /// Постраничный вывод на клиенте
        /// </summary>
        public bool ClientPaging { get; set; }
        /// <summary>
        /// A 64-bit value carried with the description; nothing in this class reads it.
        /// </summary>
        public long HBMixType { get; set; }
        /// <summary>
        /// Возвращает True если есть поле отвечающее за индивидуальную сортировку строк 
        /// </summary>
        public bool PreferRows => !string.IsNullOrEmpty(PreferRowsColName);
        /// <summary>
        /// Название поле отвечающее за индивидуальную сортировку строк 
        /// </summary>
        public string PreferRowsColName { get; set; }
        /// <summary>
        /// Возвращает True если поле индивидуальной сортировки указывает на поле первичного ключа
        /// </summary>
        public bool PreferRowsByPrimaryKey => string.Equals(PrimaryKeyField, PreferRowsColName);
        /// <summary>
        /// Optional column names and a context code carried with the description; nothing in this
        /// class reads them.
        /// </summary>
        public string FieldUser { get; set; }
        public string FieldOrg { get; set; }
        public string CtxCodeName { get; set; }

        // ---------------------------------------------------
        // этих полей нет в метамодели. они здесь только в качестве информации о наличии иерархии
        // ---------------------------------------------------
        public string Field_HasChilds { get; set; } = "HASCHILDS";
        /// <summary>
        /// Уровень статей треугольника 
        /// </summary>
        public int LevelCount { get; set; }
        /// <summary>
        /// Поле-ссылка на родительскую запись
        /// </summary>
        public string Field_Parent { get; set; }
        /// <summary>
        /// Поле-ссылка на дочернюю запись
        /// </summary>
        public string Field_Child { get; set; }
        // ---------------------------------------------------
        // ---------------------------------------------------
        // ---------------------------------------------------

        /// <summary>
        /// Анонимный ли доступ
        /// </summary>
        public bool AllowAnonymous { get; set; }
        /// <summary>
        /// Роли пользователева у него должен быть хотя бы одна из перечисленных в списке
        /// </summary>
        public string[] UserRoles { get; set; }
        /// <summary>
        /// Роли пользователева на запись
        /// </summary>
        public string[] UserWriteRoles { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ZvitSprDesc()
        {
            // Name, table and key start as empty strings and FieldList as an empty list, so
            // FindField works on a default instance; the other string fields stay null.
            IdDictionary = 0;
            NameDictionary = string.Empty;
            TableNameDictionary = string.Empty;
            PrimaryKeyField = string.Empty;
            FieldList = new List<ZvitSprField>();
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="idDictonary">Идентификатор справочника</param>
        /// <param name="nameDictionary">Название справочника</param>
        /// <param name="tableNameDictionary">Имя таблицы справочника</param>
        /// <param name="fieldList">Список полей</param>
        /// <param name="primaryKeyField">Первичный ключ</param>
        public ZvitSprDesc(int idDictonary, string nameDictionary, string tableNameDictionary, List<ZvitSprField> fieldList, string primaryKeyField)
        {
            IdDictionary = idDictonary;
            NameDictionary = nameDictionary;
            TableNameDictionary = tableNameDictionary;
            PrimaryKeyField = primaryKeyField;
            // The list is stored as given, not copied; a null list makes FindField throw.
            FieldList = fieldList;
        }
        /// <summary>
        /// Поиск поля по наименованию
        /// </summary>
        /// <param name="name">Наименование поля</param>
        /// <returns>Если поле найдено - возвращаем, иначе возвращаем null</returns>
        public ZvitSprField FindField(string name)
        {
            // Case-insensitive under the invariant culture, so "Name" and "NAME" match; with
            // duplicate names the first in list order wins.
            return FieldList.FirstOrDefault(fld => string.Compare(fld.Name, name, StringComparison.InvariantCultureIgnoreCase) == 0);
        }
    }

    /// <summary>
    /// Описание поля
    /// </summary>
    public class ZvitSprField
    {
        /// <summary>
        /// Наименование поля
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Титулка поля
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// Отображать в таблице
        /// </summary>
        public bool VisibleInGrid { get; set; }
        /// <summary>
        /// Необязательное поле
        /// </summary>
        public bool DontRequired { get; set; }
        /// <summary>
        /// Поле только для чтения
        /// </summary>
        public bool ReadOnly { get; set; }
        /// <summary>
        /// Справочник ссылки
        /// </summary>
        public ZvitSprRef DictionaryRef { get; set; }
        /// <summary>
        /// Справочник-источник
        /// </summary>
        public ZvitSprSource DictionarySource { get; set; }
        /// <summary>
        /// Ввод только из списка source-справочника
        /// </summary>
        public bool OnlyFromSourceDictionary { get; set; }
        /// <summary>
        /// Регулярное выражение для проверки поля
        /// </summary>
        public string RegExp { get; set; }
        /// <summary>
        /// Сообщение об ошибке при проверке правила регулярным выражением
        /// </summary>
        public string RegExpMsg { get; set; }
        /// <summary>
        /// Максимальная длина поля для ввода
        /// </summary>
        public string MaxLength { get; set; }
        /// <summary>
        /// Является ли поле уникальным
        /// </summary>
        public bool IsUnique { get; set; }
        /// <summary>
        /// Нужна ли проверка поля
        /// </summary>
        public bool IsValidated { get; set; }
        /// <summary>
        /// Группирует поля в выпадающих списках.
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Группа справочника. Позволяет фильтровать данные в выпадающих списках.
        /// </summary>
        public string Group { get; set; }
        /// <summary>
        /// Мин значение в поле при вводе
        /// </summary>
        public decimal? MinValue { get; set; }
        /// <summary>
        /// Мах значение в поле при вводе
        /// </summary>
        public decimal? MaxValue { get; set; }
        /// <summary>
        /// Значение по умолчанию, которое удобно использовать для фильтров, чтобы их не нужно было устанавливать в ручную для каждого справочника
        /// </summary>
        public string DefaultValue { get; set; }
        /// <summary>
        /// Render поля для выпадающих списков в редакторе
        /// </summary>
        public bool Render { get; set; }
        /// <summary>
        /// Приоритет сортировки поля по умолчанию
        /// </summary>
        public int? DisplayPriority { get; set; }
        /// <summary>
        /// Задает/возвращает тип данных для поля (<see cref="System.Data.DbType"/>)
        /// </summary>
        public DbType? DataType { get; set; }
        /// <summary>
        /// Задает/возвращает входную маску поля, например для ввода часов
        /// </summary>
        public string InputMask { get; set; }
        /// <summary>
        /// Сортировка по умолчанию
        /// </summary>
        public ZSprSortDirection? SortDirection { get; set; }
        /// <summary>
        /// Встроенная фильтрация в выпадающих списках
        /// </summary>
        public bool DropdownFilter { get; set; }



        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public ZvitSprField()
        {
            // Name and Caption start empty; the other flags keep their default false.
            Caption = string.Empty;
            Name = string.Empty;
            VisibleInGrid = false;
            DontRequired = false;
        }
        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="name">Наименование поля</param>
        /// <param name="caption">Титулка поля</param>
        /// <param name="dontRequired">0 - поле обязательно, иначе не обязательно</param>
        /// <param name="visibleInGrid">0 - не отображать в таблице, иначе отображать.</param>
        public ZvitSprField(string name, string caption,
            string dontRequired, string visibleInGrid)
        {
            Name = name;
            Caption = caption;

            // Null or empty means required; any other integer, such as "1" or "-1", means not
            // required. Text that is not an integer makes int.Parse throw.
            if (!string.IsNullOrEmpty(dontRequired))
            {
                if (int.Parse(dontRequired) == 0)
                    DontRequired = false;
                else
                    DontRequired = true;
            }
            else
            {
                DontRequired = false;
            }

            // Same rule as above: "0", null or empty hides the field in the grid, and any other
            // integer shows it.
            if (!string.IsNullOrEmpty(visibleInGrid))
            {
                if (int.Parse(visibleInGrid) == 0)
                    VisibleInGrid = false;
                else
                    VisibleInGrid = true;
            }
            else
            {
                VisibleInGrid = false;
            }
            // Only this constructor sets OnlyFromSourceDictionary to true; the parameterless one
            // leaves it false.
            OnlyFromSourceDictionary = true;
        }
    }
    /// <summary>
    /// Ссылка на другой справочник
    /// </summary>
    public class ZvitSprRef
    {
        private int dictId;
        private string code;
        private string name;
        private bool isVirtual;

        private string source;


        /// <summary>
        /// Справочник, на который указывает ссылка
        /// </summary>
        public int Dict { get { return dictId; } private set { dictId = value; } }
        /// <summary>
        /// Имя поля с кодом, на который указывает ссылка
        /// </summary>
        public string Code { get { return code; } private set { code = value; } }
        /// <summary>
        /// Имя поля с именем в справочнике, на которое указывает ссылка
        /// </summary>
        public string Name { get { return name; } private set { name = value; } }

        /// <summary>
        /// Виртуальная ссылка или реальный FK.
        /// </summary>
        public bool IsVirtual { get { return isVirtual; } set { isVirtual = value; } }



        /// <summary>
        /// Set only through the full constructor; the parameterless one leaves it null.
        /// </summary>
        public string Source { get { return source; } private set { source = value; } }

        public ZvitSprRef()
        {
            // Name and Code start as empty strings, Dict as 0, IsVirtual as false and Source as
            // null.
            name = string.Empty;
            dictId = 0;
            code = string.Empty;
        }

        public ZvitSprRef(int dictId, string code, string name, bool virt, string src)
        {
            this.dictId = dictId;
            this.code = code;
            this.name = name;
            this.isVirtual = virt;
            this.source = src;
        }

    }

    /// <summary>
    /// Ссылка на справочник-источник
    /// </summary>
    public class ZvitSprSource
    {
        /// <summary>
        /// Название справочника - источника данных
        /// </summary>
        public string Dict { get; set; }
        /// <summary>
        /// Значение поля-источника
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Группа
        /// </summary>
        public string Grp { get; set; }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="dict">Справочник-источник</param>
        /// <param name="value">Значение поле-источника</param>
        /// <param name="grp">Группа</param>
        public ZvitSprSource(string dict, string value, string grp)
        {
            this.Dict = dict;
            this.Value = value;
            this.Grp = grp;
        }
    }
}
