using Newtonsoft.Json;
using System.Collections.Generic;

namespace ComponentsCommon.Services.RefBook
{
    /// <summary>
    /// Структура просмотра справочника
    /// </summary>
    public class RefBookDS
    {
        /// <summary>
        /// Номер в списке. Должны быть заполнены для всех полей.
        /// + может заполняться вручную через конфиг
        /// </summary>
        public int num { get; set; }

        /// <summary>
        /// Номер родителя для детальных справочников
        /// </summary>
        public int parentNum { get; set; }

        /// <summary>
        /// Имя таблицы
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Заголовок страницы
        /// </summary>
        public string caption { get; set; }

        /// <summary>
        /// Имя идентификатора
        /// </summary>
        public string PrimaryKeyField { get; set; }

        /// <summary>
        /// Справочник только для чтения
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Запретить добавление записей
        /// </summary>
        public bool NoAdd { get; set; }

        /// <summary>
        /// Запретить удаление записей
        /// </summary>
        public bool NoDelete { get; set; }

        /// <summary>
        /// Текст подтвердения удаления
        /// </summary>
        public string ConfirmDeleteMsg { get; set; }

        /// <summary>
        /// Текст кнопки подтверждения удаления
        /// </summary>
        public string ConfirmDeleteBtn { get; set; }

        /// <summary>
        /// Колонка для предпочитаемой сортировки
        /// </summary>
        public string PreferRowsColName { get; set; }



        /// <summary>
        /// Тип колонки хранится User в колонке типа guid
        /// </summary>
        [JsonIgnore]
        public bool FieldUser { get; set; }

        /// <summary>
        /// Тип колонки хранится Organization в колонке типа guid
        /// </summary>
        [JsonIgnore]
        public bool FieldOrg { get; set; }

        /// <summary>
        /// Количество уровней в параноидальных таблицах
        /// </summary>
        [JsonIgnore]
        public int LevelCount { get; set; }

        /// <summary>
        /// Название колонки для родительских таблиц
        /// </summary>
        [JsonIgnore]
        public string FieldParent { get; set; }

        /// <summary>
        /// Название колонки для вложенных таблиц
        /// </summary>
        [JsonIgnore]
        public string FieldChild { get; set; }

        /// <summary>
        /// Колонка, указывающая, есть ли дочерние записи в параноидальной иерархии.
        /// </summary>
        [JsonIgnore]
        public string FieldHasChilds { get; set; }



        /// <summary>
        /// Постраничное получение записей
        /// </summary>
        [JsonIgnore]
        public bool ClientPaging { get; set; }


        /// <summary>
        /// Разрешить анонимный доступ
        /// </summary>
        [JsonIgnore]
        public bool AllowAnonymous { get; set; }

        /// <summary>
        /// Разрешенные роли для доступа к таблице
        /// </summary>
        [JsonIgnore]
        public string[] UserRoles { get; set; }

        /// <summary>
        /// Роли с доступом на запись
        /// </summary>
        [JsonIgnore]
        public string[] UserWriteRoles { get; set; }



        /// <summary>
        /// Представление для добавления/редактирования записи
        /// </summary>
        [JsonIgnore]
        public string CustomUrl { get; set; }

        /// <summary>
        /// Полный путь к представлению для таблицы
        /// </summary>
        [JsonIgnore]
        public string CustomView { get; set; }

        /// <summary>
        /// Элемент с которого идёт выбор записи
        /// </summary>
        [JsonIgnore]
        public string SubtitleForSelect { get; set; }


        /// <summary>
        /// Колонки справочника
        /// </summary>
        public List<RefBookDSField> fields { get; set; }

        /// <summary>
        /// Название группы
        /// </summary>
        public string group { get; set; }

        /// <summary>
        /// Название группы реферативного справочника
        /// </summary>
        public string groupName { get; set; }

        /// <summary>
        /// Отображать строку заголовков вниз таблицы
        /// </summary>
        public bool footer { get; set; }

        /// <summary>
        /// Отображать кнопки сортировки в заголовках таблицы
        /// </summary>
        public bool ordering { get; set; }

        /// <summary>
        /// Отображать строку с полями фильтрации
        /// </summary>
        public bool searchRow { get; set; }

        /// <summary>
        /// Отображать поиск
        /// </summary>
        public bool searching { get; set; }


        /// <summary>
        /// Newtonsoft.Json builds this type through this constructor and then sets only the keys
        /// present in the JSON. Any key left out of the JSON keeps the default assigned here.
        /// </summary>
        public RefBookDS()
        {
            // Starts as an empty list so callers can add or loop over columns without a null
            // check. With default settings, Newtonsoft.Json adds the JSON columns into this
            // existing list.
            this.fields = new List<RefBookDSField>();
            // The totals row is off unless a directory turns it on.
            this.footer = false;
            // Sort buttons, search and the filter row start on, so each directory that should not
            // have them must turn them off.
            this.ordering = true;
            this.searching = true;
            this.searchRow = true;
            this.searching = true;
        }
    }



}
