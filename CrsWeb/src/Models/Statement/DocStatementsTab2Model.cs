namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Блок 3. Перелік, облік та облікові дані суб'єктів (фізичних осіб), місцезнаходження (проживання) яких знаходиться у межах України (таб 2)
    /// </summary>
    public class DocStatementsTab2Model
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
        /// IBAN
        /// </summary>
        public string T5RXXXXG2S { get; set; }

        /// <summary>
        /// Код нотаріальної контори
        /// </summary>
        public long ParentCode { get; set; }

        /// <summary>
        /// Параметри запиту додавання у БД
        /// </summary>
        /// <param name="parentCode"></param>
        /// <returns></returns>
        public Dapper.DynamicParameters GetParams(long parentCode)
        {
            // Only the IBAN column and the office code are written; Id and Num are not part of the
            // insert parameters.
            var result = new Dapper.DynamicParameters();

            result.Add("T5RXXXXG2S", T5RXXXXG2S);
            // The parentCode argument is used rather than the ParentCode property, as in the first
            // table, so the caller supplies the owning office.
            result.Add("PARENT_CODE", parentCode);

            return result;
        }
    }
}
