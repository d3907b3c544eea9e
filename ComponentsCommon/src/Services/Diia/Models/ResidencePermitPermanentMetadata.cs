using ComponentsCommon.Validation.Attributes;
using System.Collections.Generic;

namespace ComponentsCommon.Services.Diia.Models
{
    /// <summary>
    /// Пошаговая модель всех полей для документа "Посвідка на постійне проживання"
    /// </summary>
    public class ResidencePermitPermanentMetadata
    {
        /// <summary>
        /// Название файла
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Идентификатор
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Шаг 1. Реквизиты документа
        /// </summary>
        [RequiredLocalized]
        public string DocNumber { get; set; }


        /// <summary>
        /// Шаг 2. Данные владельца (личная информация)
        /// </summary>
        [RequiredLocalized]
        public string FirstNameUA { get; set; }

        [RequiredLocalized]
        public string LastNameUA { get; set; }

        [RequiredLocalized]
        public string FirstNameEN { get; set; }

        [RequiredLocalized]
        public string LastNameEN { get; set; }

        [RequiredLocalized]
        public string Gender { get; set; }

        [RequiredLocalized]
        public string Birthday { get; set; }

        /// <summary>
        /// Nationality carries no [RequiredLocalized] here, so this model leaves it optional, while
        /// the temporary permit model marks the same list required.
        /// </summary>
        public List<string> Nationality { get; set; }


        /// <summary>
        /// Шаг 3. Документ від третьої особи (кем выдан, основание выдачи и рег. данные сотрудника)
        /// </summary>
        [RequiredLocalized]
        public string Authority { get; set; }

        [RequiredLocalized]
        public string IssueReason { get; set; }

        /// <summary>
        /// Dates are plain strings, so the type enforces no format and no order between IssueDate
        /// and ExpirationDate.
        /// </summary>
        [RequiredLocalized]
        public string IssueDate { get; set; }

        [RequiredLocalized]
        public string ExpirationDate { get; set; }

        [RequiredLocalized]
        public string TaxpayerNumber { get; set; }


        /// <summary>
        /// Шаг 4. Данные из Единого государственного демографического реестра (ЕДДР)
        /// </summary>
        [RequiredLocalized]
        public string RecordNumber { get; set; }

        /// <summary>
        /// BirthCountry and Registration are the only unmarked fields of step 4.
        /// </summary>
        public string BirthCountry { get; set; }

        public string Registration { get; set; }
    }
}
