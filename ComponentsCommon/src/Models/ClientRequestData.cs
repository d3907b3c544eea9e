using ComponentsCommon.Services.RefBook;

using System.Collections.Generic;

namespace ComponentsCommon.Models
{
    /// <summary>
    /// Класс параметров запроса из DataTable
    /// </summary>
    public class ClientRequestData
    {
        /// <summary>
        /// Начальная строка извлечения
        /// </summary>
        public int Start { get; set; }
        /// <summary>
        /// Количество строк извлечения
        /// </summary>
        public int Length { get; set; }
        /// <summary>
        /// Массив параметров фильтра
        /// </summary>
        public List<RefBookFilterItem> Searches { get; set; }
        /// <summary>
        /// Массив сортировок
        /// </summary>
        public List<ZSprSort> Sorts { get; set; }
    }
}
