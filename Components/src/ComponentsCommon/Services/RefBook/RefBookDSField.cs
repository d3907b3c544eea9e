namespace ComponentsCommon.Services.RefBook
{
    /// <summary>
    /// Describes one column of a directory. There is no constructor, so every bool starts false: a
    /// column is hidden, not rendered, not sortable, not searchable, not editable and not required
    /// unless the configuration sets it. This is the opposite of RefBookDS, where ordering and
    /// searching start true. minValue, maxValue and displayPriority stay null when absent, which is
    /// not the same as zero. maxLength is held as a string, so it is passed on as written and not
    /// checked as a number.
    /// </summary>
    public class RefBookDSField
    {
        /// <summary>
        /// Максимальная длина для поля ввода
        /// </summary>
        public string maxLength { get; set; }

        /// <summary>
        /// Имя колонки в базе данных
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Заголовок
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// Формат для отображения
        /// </summary>
        public RefBookDataType format { get; set; }

        /// <summary>
        /// Вывод значений колонки строкой итого
        /// </summary>
        public bool footer { get; set; }

        /// <summary>
        /// Тип расчёта итога в строке итого
        /// </summary>
        public string footerType { get; set; }

        /// <summary>
        /// Использование в функции сортировки
        /// </summary>
        public bool orderable { get; set; }

        /// <summary>
        /// Разрешить фильтрацию по колонке
        /// </summary>
        public bool searchable { get; set; }

        /// <summary>
        /// Показывать значения колонки
        /// </summary>
        public bool visible { get; set; }

        /// <summary>
        /// Разрешить редактирование значения колонки
        /// </summary>
        public bool editable { get; set; }

        /// <summary>
        /// Обязательное поле
        /// </summary>
        public bool required { get; set; }

        /// <summary>
        /// Предыдущее значение
        /// </summary>
        public bool previous { get; set; }

        /// <summary>
        /// Регулярное выражение
        /// </summary>
        public string regExp { get; set; }

        /// <summary>
        /// Сообщение при ошибке при проверке регулярного выражения
        /// </summary>
        public string regExpMsg { get; set; }

        /// <summary>
        /// Связанные таблицы
        /// </summary>
        public ZvitSprRef rel { get; set; }

        /// <summary>
        /// Источники данных
        /// </summary>
        public ZvitSprSource source { get; set; }

        /// <summary>
        /// Только для чтения из источника, заполнить из базы нельзя
        /// </summary>
        public bool onlyFromSource { get; set; }

        /// <summary>
        /// Заголовок группы ввода
        /// </summary>
        public string groupName { get; set; }

        /// <summary>
        /// Группа ввода
        /// </summary>
        public string group { get; set; }

        /// <summary>
        /// Уникальное поле
        /// </summary>
        public bool unique { get; set; }

        /// <summary>
        /// Минимальное значение для поля числового формата
        /// </summary>
        public decimal? minValue { get; set; }

        /// <summary>
        /// Максимальное значение для поля числового формата
        /// </summary>
        public decimal? maxValue { get; set; }


        /// <summary>
        /// Выводить в таблице просмотра
        /// </summary>
        public bool render { get; set; }

        /// <summary>
        /// Приоритет отображения в заголовке подстановки
        /// null - при значении &lt;= 2 показывается, иначе прячется
        /// </summary>
        public int? displayPriority { get; set; }


        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        public string defaultValue { get; set; }

        /// <summary>
        /// Маска ввода
        /// </summary>
        public string inputMask { get; set; }

        /// <summary>
        /// Выводить фильтрацию строковых DropDown
        /// </summary>
        public bool dropdownFilter { get; set; }
    }

}
