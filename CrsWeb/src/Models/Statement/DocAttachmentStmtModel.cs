using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ComponentsCommon.Extensions;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using Dapper;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Додаток до титулу нотаріуса
    /// </summary>
    public class DocAttachmentStmtModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Прийняття квитанції №1 до відома
        /// </summary>
        public bool ReceiptFirstAccepted { get; set; }

        /// <summary>
        /// Прийняття квитанції №2 до відома
        /// </summary>
        public bool ReceiptSecondAccepted { get; set; }

        /// <summary>
        /// Дата підписання відомостей суб’єкта звітування
        /// </summary>
        public DateTime? SignDate { get; set; }

        /// <summary>
        /// Дата відправки файлу протоколу
        /// </summary>
        public DateTime? SendDate { get; set; }

        /// <summary>
        /// Дата отримання квитанції №1
        /// </summary>
        public DateTime? ReceiptFirstDate { get; set; }

        /// <summary>
        /// Дата отримання квитанції №2
        /// </summary>
        public DateTime? ReceiptSecondDate { get; set; }

        /// <summary>
        /// Дата надання повідомлення
        /// </summary>
        public DateTime? NotificationDate { get; set; }

        /// <summary>
        /// Written as EDITOR by GetParams; null is passed through as NULL.
        /// </summary>
        public string Editor { get; set; }

        /// <summary>
        /// Written as EDITOR_IPN by GetParams alongside Editor.
        /// </summary>
        public string EditorIpn { get; set; }

        /// <summary>
        /// Written as TIME_STAMP by GetParams; it is separate from SignDate, SendDate and the
        /// receipt dates, none of which GetParams writes.
        /// </summary>
        public DateTime? Timestamp { get; set; }

        /// <summary>
        /// Інформація про підписанта-користувача
        /// </summary>
        public string SignInfo { get; set; }

        /// <summary>
        /// Назва періоду місяць
        /// </summary>
        public string PeriodMonthName => PeriodMonth >= 1 && PeriodMonth <= 12 ? (new DateTime(1,PeriodMonth,1)).ToString("MMMM") : null;

        /// <summary>
        /// Помилки ТЛК
        /// </summary>
        public List<StatementProtocolError> ProtocolErrors { get; set; }

        /// <summary>
        /// Податковий номер платника
        /// </summary>
        public string Tin { get; set; }
        /// <summary>
        /// Код документу по КНД
        /// </summary>
        public string CDoc { get; set; }

        /// <summary>
        /// Код документу по КНД + версія документу по КНД
        /// </summary>
        public string CDocSub { get; set; }
        /// <summary>
        /// Версія документу по КНД
        /// </summary>
        public string CDocVer { get; set; }
        /// <summary>
        /// КНД № документу
        /// </summary>
        public string CharCode
        {
            // CDocVer must not be null, or this getter throws NullReferenceException. A one-digit
            // version is zero-padded to two characters, so CDoc "A", CDocSub "B" and CDocVer "5"
            // give "AB05". Versions of two or more characters pass through unchanged, so the code
            // is not always the same length.
            get => CDoc + CDocSub + CDocVer.PadLeft(2, '0');
        }
        /// <summary>
        /// Вид звітного (податкового) періоду
        /// </summary>
        public int CDocType { get; set; }
        /// <summary>
        /// № документу за звітний (податковий) період
        /// </summary>
        public int CDocCnt { get; set; }
        /// <summary>
        /// Код області
        /// </summary>
        public int CReg { get; set; }
        /// <summary>
        /// Код району
        /// </summary>
        public int CRaj { get; set; }
        /// <summary>
        /// Код періоду (місяць)
        /// </summary>
        public int PeriodMonth { get; set; }
        /// <summary>
        /// Вид періоду
        /// </summary>
        public int PeriodType { get; set; }
        /// <summary>
        /// Рік періоду
        /// </summary>
        public int PeriodYear { get; set; }
        /// <summary>
        /// Код форми державної статистичної звітності
        /// </summary>
        public int CStiOrig { get; set; }
        /// <summary>
        /// Студія розробник (використовується програмне забезпечення автора звіту)
        /// </summary>
        public int CDocStan { get; set; }
        /// <summary>
        /// Дата заповнення документа
        /// </summary>
        public DateTime? DFill { get; set; }
        /// <summary>
        /// Назва програмного забезпечення
        /// </summary>
        public string Software { get; set; }
        /// <summary>
        /// Дата реєстрації органами ДПС
        /// </summary>
        public DateTime? HFILL { get; set; }
        /// <summary>
        /// Номер облікової картки платника податків - фізичної особи — суб’єкта
        /// підприємницької діяльності
        /// </summary>
        public long HNUM { get; set; }
        /// <summary>
        /// Код органу доходів і зборів
        /// </summary>
        public string HSTI { get; set; }

        /// <summary>
        /// Прізвище, ім'я та по батькові (найменування) платника податках
        /// </summary>
        public string HNAME { get; set; }
        /// <summary>
        /// Ідентифікаційний код/реєстраційний номер облікової картки платника
        /// податків
        /// </summary>
        public string HTIN { get; set; }
        /// <summary>
        /// Назва документу
        /// </summary>
        public string NAMEDOC { get; set; }
        /// <summary>
        /// Номер документу
        /// </summary>
        public string NUMDOC { get; set; }
        /// <summary>
        /// Дата документу
        /// </summary>
        public DateTime? FILLDOC { get; set; }
        /// <summary>
        /// XML-файл з реєстрами
        /// </summary>
        public string R01G1S { get; set; }
        /// <summary>
        /// DocData
        /// </summary>
        public byte[] R01G1B { get; set; }
        /// <summary>
        /// Штамп та прізвище керівника фінансової установи або реєструючого органу, уповноваженого представника
        /// </summary>
        public string HBOS { get; set; }
        /// <summary>
        /// GetParams ignores this property and writes its parentCode argument instead, so setting
        /// it alone does not change the stored owner.
        /// </summary>
        public long ParentCode { get; set; }
        /// <summary>
        /// HTML-вигляд документа
        /// </summary>
        public string HtmlDocument { get; set; }
        /// <summary>
        /// Ім'я файла
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// Статус вкладення
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// Назва статусу вкладення
        /// </summary>
        public string StatusName => ((ReportStatus)Status).GetDescription();
        /// <summary>
        /// Друковані поля
        /// </summary>
        public Dictionary<string, object> PrintFields => new Dictionary<string, object>
        {
            { "REP_DATE", HFILL.HasValue ? HFILL.Value.ToShortDateString() : null },
            { "N1", HNUM },
            { "REP_DPANM", HSTI },
            { "FIRM_NAME", HNAME },
            { "FIRM_EDRPOU", HTIN },
            { "N2", NAMEDOC },
            { "N3", NUMDOC },
            { "N4", FILLDOC.HasValue ? FILLDOC.Value.ToShortDateString() : null },
            { "N7", "Файл 1"  },
            { "N8", R01G1S  },
            { "N9", string.IsNullOrEmpty(R01G1S) ? null : "[Натисніть щоб переглянути]"},
            { "FIRM_RUK", HBOS },
            { "SIGNINFO", SignInfo }
        };

        /// <summary>
        /// Параметри запиту додавання у БД
        /// </summary>
        /// <param name="parentCode"></param>
        /// <returns></returns>
        public DynamicParameters GetParams(long parentCode)
        {
            // Id, the receipt flags and dates, SignInfo, ProtocolErrors and HtmlDocument are not
            // written. A column added here must also exist in the query that consumes these names.
            var result = new DynamicParameters();

            result.Add("TIN", Tin);
            result.Add("C_DOC", CDoc);
            result.Add("C_DOC_SUB", CDocSub);
            result.Add("C_DOC_VER", CDocVer);
            result.Add("C_DOC_TYPE", CDocType);
            result.Add("C_DOC_CNT", CDocCnt);
            result.Add("C_REG", CReg);
            result.Add("C_RAJ", CRaj);
            result.Add("PERIOD_MONTH", PeriodMonth);
            result.Add("PERIOD_YEAR", PeriodYear);
            result.Add("PERIOD_TYPE", PeriodType);
            result.Add("C_STI_ORIG", CStiOrig);
            result.Add("C_DOC_STAN", CDocStan);
            // DFill, HFILL and FILLDOC go to the database as nullable DateTime values. The XML
            // models carry the same dates as strings, so formatting happens wherever the two are
            // mapped.
            result.Add("D_FILL", DFill);
            result.Add("SOFTWARE", Software);
            result.Add("HFILL", HFILL);
            result.Add("HNUM", HNUM);
            result.Add("HSTI", HSTI);
            result.Add("HNAME", HNAME);
            result.Add("HTIN", HTIN);
            result.Add("NAMEDOC", NAMEDOC);
            result.Add("NUMDOC", NUMDOC);
            result.Add("FILLDOC", FILLDOC);
            result.Add("R01G1S", R01G1S);
            result.Add("HBOS", HBOS);
            result.Add("PARENT_CODE", parentCode);
            // The raw document bytes are stored next to the R01G1S text. The attachment XML model
            // holds R01G1B as a string, so a conversion is needed between them.
            result.Add("R01G1B", R01G1B);
            result.Add("FILE_NAME", FileName);
            result.Add("STATUS", Status);
            result.Add("EDITOR", Editor);
            result.Add("EDITOR_IPN", EditorIpn);
            result.Add("TIME_STAMP", Timestamp);

            return result;
        }
    }
}
