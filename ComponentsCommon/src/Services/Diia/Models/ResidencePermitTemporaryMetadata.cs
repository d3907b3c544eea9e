using ComponentsCommon.Validation.Attributes;
using System.Collections.Generic;

namespace ComponentsCommon.Services.Diia.Models
{
    /// <summary>
    /// Пошаговая модель всех полей для документа "Посвідка на тимчасове проживання"
    /// </summary>
    public class ResidencePermitTemporaryMetadata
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

        /// <summary>
        /// TaxpayerNumber sits in step 2 here, while the permanent permit model puts it in step 3,
        /// so the two models do not share one field layout.
        /// </summary>
        [RequiredLocalized]
        public string TaxpayerNumber { get; set; }

        [RequiredLocalized]
        public string Gender { get; set; }

        [RequiredLocalized]
        public string Birthday { get; set; }


        /// <summary>
        /// Шаг 3. Документ від третьої особи (кем выдан, основание выдачи и рег. данные сотрудника)
        /// </summary>
        [RequiredLocalized]
        public string IssueDate { get; set; }

        /// <summary>
        /// IssueDate and ExpirationDate are plain strings; nothing here checks their format or that
        /// expiry follows issue.
        /// </summary>
        [RequiredLocalized]
        public string ExpirationDate { get; set; }

        [RequiredLocalized]
        public string Authority { get; set; }

        [RequiredLocalized]
        public string IssueReason { get; set; }


        /// <summary>
        /// Шаг 4. Данные из Единого государственного демографического реестра (ЕДДР)
        /// </summary>
        [RequiredLocalized]
        public List<string> Nationality { get; set; }

        /// <summary>
        /// BirthCountry is marked required here but not in the permanent permit model. Registration
        /// is unmarked in both.
        /// </summary>
        [RequiredLocalized]
        public string BirthCountry { get; set; }

        public string Registration { get; set; }
    }
}
