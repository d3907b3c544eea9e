namespace ComponentsCommon.Services.Diia.Models
{
    /// <summary>
    /// Метадата документа "Реєстраційна картка платника податків"
    /// </summary>
    public class TaxPayerCardMetadata
    {
        /// <summary>
        /// Название файла
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Дата формування документу
        /// </summary>
        public string CreationDate { get; set; }

        /// <summary>
        /// Реєстраційний номер облікової картки платника 
        /// </summary>
        public string DocNumber { get; set; }

        /// <summary>
        /// Прізвище
        /// </summary>
        public string LastNameUA { get; set; }

        /// <summary>
        /// Ім'я
        /// </summary>
        public string FirstNameUA { get; set; }

        /// <summary>
        /// По-батькові (за наявності)
        /// </summary>
        public string MiddleNameUA { get; set; }

        /// <summary>
        /// Дата народження
        /// </summary>
        public string Birthday { get; set; }
    }
}
