using Dapper;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Блок 3. Перелік, облік та облікові дані суб'єктів (фізичних осіб), місцезнаходження (проживання) яких знаходиться у межах України (таб 1)
    /// </summary>
    public class DocStatementsTab1Model
    {
        /// <summary>
        /// ID рядка
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Номер рядка таблиці
        /// </summary>
        public int Num { get; set; }

        /// <summary>
        /// Рахунок
        /// </summary>
        public string T4RXXXXG2S { get; set; }

        /// <summary>
        /// IBAN код
        /// </summary>
        public string T4RXXXXG3S { get; set; }

        /// <summary>
        /// Фонд соціального страхування
        /// </summary>
        public bool? T4RXXXXG4 { get; set; }

        /// <summary>
        /// Код нотаріальної контори
        /// </summary>
        public long ParentCode { get; set; }

        /// <summary>
        /// Параметри запиту додавання у БД
        /// </summary>
        /// <param name="parentCode"></param>
        /// <returns></returns>
        public DynamicParameters GetParams(long parentCode)
        {
            // Each call builds a new parameter set, so the result can be reused for one insert
            // without sharing state with other rows.
            var result = new DynamicParameters();
            result.Add("T4RXXXXG2S", T4RXXXXG2S);
            result.Add("T4RXXXXG3S", T4RXXXXG3S);
            // The nullable flag is sent as 1, 0 or NULL rather than as a bool, so an unset value
            // stays distinct from false in the database.
            result.Add("T4RXXXXG4", T4RXXXXG4.HasValue ? (T4RXXXXG4.Value == true ? 1 : 0) : null);
            // The parentCode argument is used, not the ParentCode property, so the caller decides
            // which office the row belongs to even if the property is unset or stale.
            result.Add("PARENT_CODE", parentCode);

            return result;
        }
    }
}
