using System;
using System.Collections.Generic;
using ComponentsCommon.Validation.Attributes;
using Dapper;
using System.ComponentModel;
using CrsWeb.Models.Docs;
using ComponentsCommon.Extensions;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Модель, що описує таблицю it.DOC_STATEMENTS_DATA 
    /// 
    /// Повідомлення PFU
    /// </summary>
    public class DocStatementModel
    {
        //DOC_STATEMENTS_DATA
        public long Id { get; set; }
        /// <summary>
        /// Properties from here down to HtmlDocument map to DOC_STATEMENTS_DATA. The ones that
        /// follow map to the DOC_STMT_HEADS header row of the same statement.
        /// </summary>
        public DateTime? CrtDate { get; set; }
        public long OrgMainCode { get; set; }
        public int FormId { get; set; }
        public string Editor { get; set; }
        public string EditorIpn { get; set; }
        public DateTime? Timestamp { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Код організації, що відправило конверт.
        /// </summary>
        public string EdrpouSender { get; set; }

        /// <summary>
        /// Ознака підтвердження першого повідомлення.
        /// </summary>
        public bool ReceiptFirstAccepted { get; set; }

        /// <summary>
        /// Ознака підтвердження другого повідомлення.
        /// </summary>
        public bool ReceiptSecondAccepted { get; set; }

        /// <summary>
        /// Відмітка "Без ПДВ, посилання".
        /// </summary>
        [DisplayName("Примітка")]
        [MaxLengthLocalized(200)]
        public string Note { get; set; }

        //HTML до повідомлення PFU 
        public string HtmlDocument { get; set; }

        //DOC_STMT_HEADS
        //Ідентифікаційний код ДФС України
        public string Tin { get; set; }
        //DOC_STMT_HEADS.C_DOC нумератор (код) форми. 
        public string CDoc { get; set; }

        //DOC_STMT_HEADS.C_DOC_SUB 
        //Порядковий номер форми документа. Визначається як сума кількості аркушів додатків (без звітного) та числа одиниць одержувачів. NUMBER(2) > 0
        public string CDocSub { get; set; }

        //DOC_STMT_HEADS.C_DOC_VER Код версії форми документа.
        public string? CDocVer { get; set; }
        /// <summary>
        /// This is the full form code, built by joining the parts with only the version padded to
        /// two digits. For example, CDoc "J01", CDocSub "001" and CDocVer "5" give "J0100105".
        /// CDocVer must be set before this is read, since PadLeft is called on it directly. A
        /// version that already has two or more characters is left as it is.
        /// </summary>
        public string CharCode => CDoc + CDocSub + CDocVer.PadLeft(2, '0');

        //DOC_STMT_HEADS.C_DOC_TYPE 
        //Код виду квартального звітного документа. Має таке саме кодове значення, як поле C_DOC_TYPE форми.
        public int CDocType { get; set; }

        //DOC_STMT_HEADS.C_DOC_CNT Порядковий номер документа у звітних періодах. 
        public int CDocCnt { get; set; }

        //DOC_STMT_HEADS.C_REG Область (АР Крим) 
        public int CReg { get; set; }

        //DOC_STMT_HEADS.C_RAJ Район
        public int CRaj { get; set; }

        //DOC_STMT_HEADS.PERIOD_MONTH Звітний період. Має таке саме кодове значення, як поле PERIOD_MONTH форми.
        public int PeriodMonth { get; set; }

        //DOC_STMT_HEADS.PERIOD_TYPE Ознака періоду. Має таке саме кодове значення, як поле PERIOD_TYPE форми.
        public int PeriodType { get; set; }

        //DOC_STMT_HEADS.PERIOD_YEAR Звітний рік. Має таке саме кодове значення, як поле PERIOD_YEAR форми.
        public int PeriodYear { get; set; }

        //DOC_STMT_HEADS.C_STI_ORIG Код контролюючого органу. Має таке саме кодове значення, як поле C_STI_ORIG форми.
        public int CStiOrig { get; set; }

        //DOC_STMT_HEADS.NAME_STI Найменування контролюючого органу. Має таке саме кодове значення, як поле NAME_STI форми.
        public string NameSti { get; set; }

        //DOC_STMT_HEADS.C_DOC_STAN Стан подання. Має таке саме кодове значення, як поле C_DOC_STAN форми.
        public int CDocStan { get; set; }

        //DOC_STMT_HEADS.D_FILL Дата складання квартального звітного документа. Має таке саме кодове значення, як поле D_FILL форми.
        public DateTime? DFill { get; set; }

        //DOC_STMT_HEADS.SOFTWARE Виробник ПЗ.
        public string? Software { get; set; }

        /// <summary>
        /// A PeriodMonth outside 1 to 12, such as the default 0, gives null. The name is formatted
        /// with the current culture.
        /// </summary>
        public string PeriodMonthName => PeriodMonth >= 1 && PeriodMonth <= 12 ? new DateTime(1, PeriodMonth, 1).ToString("MMMM") : null;

        //DOC_STMT_HEADS.SIGN_INFO Дані підписувача
        public string? SignInfo { get; set; }

        //DOC_STMT_HEADS.H11
        //Заголовна частина документу. Подає контролюючий орган на місяць
        public bool H11 { get; set; }

        //DOC_STMT_HEADS.H12
        //Заголовна частина документу. Подає контролюючий орган на квартал
        public bool H12 { get; set; }

        //DOC_STMT_HEADS.H13
        //Заголовна частина документу. Резервний
        public bool H13 { get; set; }

        //DOC_STMT_HEADS.H21
        //Заголовна частина документу. Первинний
        public bool H21 { get; set; }

        //DOC_STMT_HEADS.H22
        //Заголовна частина документу. Уточнений
        public bool H22 { get; set; }

        //DOC_STMT_HEADS.H23
        //Заголовна частина документу. Повторний
        public bool H23 { get; set; }

        //DOC_STMT_HEADS.H24
        //Заголовна частина документу. Коригуючий
        public bool H24 { get; set; }

        //DOC_STMT_HEADS.M11
        //Заголовна частина документу. Звітуємо за самостійним платником
        public bool M11 { get; set; }

        //DOC_STMT_HEADS.M12
        //Заголовна частина документу. Звітуємо за відокремленим підрозділом
        public bool M12 { get; set; }

        //DOC_STMT_HEADS.R021G3S
        //Заголовна частина документу. Код ЄДРПОУ
        public string R021G3S { get; set; }

        //DOC_STMT_HEADS.R022G3S
        //Заголовна частина документу. Назва звітуючої установи
        public string R022G3S { get; set; }

        //DOC_STMT_HEADS.R023G3S
        //Заголовна частина документу. Адреса електронної пошти
        public string R023G3S { get; set; }

        //DOC_STMT_HEADS.M241
        //Заголовна частина документу. Фізична особа-підприємець
        public bool M241 { get; set; }

        //DOC_STMT_HEADS.M242
        //Заголовна частина документу. Відокремлений підрозділ
        public bool M242 { get; set; }

        //DOC_STMT_HEADS.HZIP
        //Заголовна частина документу. Поштовий індекс.
        public string HZIP { get; set; }

        //DOC_STMT_HEADS.HCOUNTRY
        //Заголовна частина документу. Код країни.
        public string HCOUNTRY { get; set; }

        //DOC_STMT_HEADS.HREG
        //Заголовна частина документу. Код області. 
        public string HREG { get; set; }

        //DOC_STMT_HEADS.HRAJ
        //Заголовна частина документу. Код району.
        public string HRAJ { get; set; }

        //DOC_STMT_HEADS.HCITY
        //Заголовна частина документу. Код населеного пункту.
        public string HCITY { get; set; }

        //DOC_STMT_HEADS.HTSTREET
        //Заголовна частина документу. Код типу вулиці.
        public string HTSTREET { get; set; }

        //DOC_STMT_HEADS.HSTREET
        //Заголовна частина документу. Код вулиці/площі.
        public string HSTREET { get; set; }

        //DOC_STMT_HEADS.HBUILD
        //Заголовна частина документу. Код будинку.
        public string HBUILD { get; set; }

        //DOC_STMT_HEADS.HSHOT
        //Заголовна частина документу. Код будинку (додаток).
        public string HSHOT { get; set; }

        //DOC_STMT_HEADS.HCORP
        //Заголовна частина документу. Корпус.
        public string HCORP { get; set; }

        //DOC_STMT_HEADS.HAPT
        //Заголовна частина документу. Код квартири.
        public string HAPT { get; set; }

        //DOC_STMT_HEADS.R031G3S
        //Заголовна частина документу. Прізвище
        public string? R031G3S { get; set; }

        //DOC_STMT_HEADS.R032G3S
        //Заголовна частина документу. Ім’я
        public string R032G3S { get; set; }

        //DOC_STMT_HEADS.R033G3S
        //Заголовна частина документу. По батькові
        public string? R033G3S { get; set; }

        //DOC_STMT_HEADS.R034G3S
        //Заголовна частина документу. Контактний телефон
        public string? R034G3S { get; set; }

        //DOC_STMT_HEADS.R035G3S
        //Заголовна частина документу. Адреса електронної пошти
        public string R035G3S { get; set; }

        //DOC_STMT_HEADS.R051G1S
        //Заголовна частина документу. Реєстраційний номер облікової картки платника податків
        public string? R051G1S { get; set; }

        //DOC_STMT_HEADS.M521
        //Заголовна частина документу. Звітуємо за самостійним платником
        public bool M521 { get; set; }

        //DOC_STMT_HEADS.M522
        //Заголовна частина документу. Звітуємо за відокремленим підрозділом
        public bool M522 { get; set; }

        //DOC_STMT_HEADS.R0521G1S
        //Заголовна частина документу. ЄДРПОУ платника ECП
        public string R0521G1S { get; set; }

        //DOC_STMT_HEADS.HBOS
        //Заголовна частина документу. Керівник
        public string HBOS { get; set; }

        //DOC_STMT_HEADS.HKBOS
        //Заголовна частина документу. Код за ЄДРПОУ керівника
        public string HKBOS { get; set; }

        //DOC_STMT_HEADS.HFILL
        //Заголовна частина документу. Дата заповнення
        public DateTime? HFILL { get; set; }

        //DOC_STMT_HEADS.STATUS
        //Статус документа (у разі якщо документ знаходиться в неприпустимому статусі для операції її виконання повертаємо помилку)
        public int Status { get; set; }
        /// <summary>
        /// The cast does not check that Status is a defined ReportStatus value.
        /// </summary>
        public string? StatusName => ((ReportStatus)Status).GetDescription();

        //DOC_STMT_HEADS.REG_NUM
        public string? RegNumber { get; set; }

        //DOC_STMT_HEADS.DECISION_DOCUMENT_CODE
        public long? DecisionDocumentCode { get; set; }

        //DOC_STMT_HEADS.Decision_Html
        public string? DecisionHtml { get; set; }

        //DOC_STMT_HEADS.RECEIPT_FIRST_DATE
        public DateTime? ReceiptFirstDate { get; set; }

        //DOC_STMT_HEADS.RECEIPT_SECONS_DATE
        public DateTime? ReceiptSecondDate { get; set; }

        //DOC_STMT_HEADS.SIGN_DATE
        public DateTime? SignDate { get; set; }

        //DOC_STMT_HEADS.SEND_DATE
        public DateTime? SendDate { get; set; }

        //DOC_STMT_HEADS.NOTIFICATION_DATE
        public DateTime? NotificationDate { get; set; }

        //DOC_STMT_HEADS.DOC_TYPE
        public int TypeStmt { get; set; }
        /// <summary>
        /// Zero and negative values give null rather than a description, so a header without a
        /// statement type shows nothing.
        /// </summary>
        public string? TypeStmtName => TypeStmt > 0 ? ((DocStmtType)TypeStmt).GetDescription() : null;

        //DOC_STMT_HEADS.FILE_NAME
        public string? FileName { get; set; }

        //DOC_STMT_HEADS.TYPE_FI
        //Тип повідомленя PFU
        public int TypeFI { get; set; }
        /// <summary>
        /// Unlike TypeStmtName, this has no guard, so 0 is cast and described like any other value.
        /// </summary>
        public string TypeFIName => ((CrsTypeFI)TypeFI).GetDescription();

        /// <summary>
        /// Tab1 and Tab2 are only read by PrintFields. GetParams does not save them, so their rows
        /// are stored separately.
        /// </summary>
        public List<DocStatementsTab1Model>? Tab1 { get; set; }
        public List<DocStatementsTab2Model>? Tab2 { get; set; }
        public List<DocAttachmentStmtModel>? Attachments { get; set; }

        /// <summary>
        /// This builds a new dictionary for the print template on every read. The keys are the
        /// template's field names, so renaming one breaks the printed form. A true flag prints "X"
        /// and a false flag prints null, so the checkbox stays empty rather than showing a value.
        /// </summary>
        public Dictionary<string, object>? PrintFields
        {
            get
            {
                // Keys must be unique within this initializer. A repeated key throws
                // ArgumentException at runtime, not at compile time.
                var rec = new Dictionary<string, object>()
                {
                    //Заколовок
                    {"TYPEZ_1", H11 ? "X" : null},
                    {"TYPEZ_2", H12 ? "X" : null},
                    {"TYPEZ_3", H13 ? "X" : null},
                    {"TYPEF_1", H21 ? "X" : null},
                    {"TYPEF_2", H22 ? "X" : null},
                    {"TYPEF_3", H23 ? "X" : null},
                    {"TYPEF_4", H24 ? "X" : null},
                    {"N1", M11 ? "X" : null},
                    {"N2", M12 ? "X" : null},
                    {"EDRPOU",R021G3S},
                    {"NAME",R022G3S},
                    {"MAIL",R023G3S},
                    {"N3", M241 ? "X" : null},
                    {"N4", M242 ? "X":null},

                    {"ZIP",HZIP},
                    {"COUNTRY",HCOUNTRY},
                    {"OBL",HREG},
                    {"RAYON",HRAJ},
                    {"CITY",HCITY},
                    {"STREETCAT",HTSTREET},
                    {"STREET", HSTREET},
                    {"DOM1",HBUILD},
                    {"DOM2",HSHOT},
                    {"KORPUS",HCORP},
                    {"KVART",HAPT},
                    {"LASTNAME",R031G3S},
                    {"FIRSTNAME",R032G3S},
                    {"SURNAME",R033G3S},
                    {"PHONENUM",R034G3S},
                    {"EMAIL",R035G3S},
                    {"PFUNUM",R051G1S},
                    {"N5", M521 ? "X" : null},
                    {"N6", M522 ? "X" : null},
                    {"N7",R0521G1S},
                    {"RUK",HBOS},
                    {"RUKINN",HKBOS},
                    {"CRDATE",(HFILL.HasValue?HFILL.Value.ToShortDateString():null)},
                    {"SIGNINFO", SignInfo },
                };
                //Таблиці
                if(Tab1 != null && Tab1.Count > 0)
                {
                    // Rows are numbered by position in the printed table. A null item still adds a
                    // blank row but does not use up a number. For example, [a, null, b] prints
                    // rows 1, blank, 2.
                    var tab = new List<Dictionary<string, object>>();
                    int ind = 1;
                    foreach (var item in Tab1)
                    {
                        // A null entry becomes an all-null row, so the printed table keeps the
                        // same length as the list.
                        if(item != null)
                        {
                            // TAB1_A4 has three states. True prints "X", false prints "-", and no
                            // value prints nothing.
                            tab.Add(new Dictionary<string, object>()
                            {
                                {"TAB1_A1", ind++},
                                {"TAB1_A2",item.T4RXXXXG2S},
                                {"TAB1_A3",item.T4RXXXXG3S},
                                {"TAB1_A4",item.T4RXXXXG4.HasValue ? (item.T4RXXXXG4==true ? "X":"-"):null},
                            });
                        }else
                            tab.Add(new Dictionary<string, object>()
                            {
                                {"TAB1_A1",null},
                                {"TAB1_A2",null},
                                {"TAB1_A3",null},
                                {"TAB1_A4",null},
                            });
                    }
                    // TAB1 is always present. The else branch adds a single empty row, so the
                    // template always has one row to render.
                    rec.Add("TAB1", tab);
                }else
                {
                    // This placeholder row keeps the table on the form when there is no data. An
                    // empty list would give the template no row at all.
                    rec.Add("TAB1", new List<Dictionary<string, object>>()
                        {
                            new Dictionary<string, object>()
                            {
                                {"TAB1_A1",null},
                                {"TAB1_A2",null},
                                {"TAB1_A3",null},
                                {"TAB1_A4",null},
                            }
                        }
                    );
                }

                // Tab2 follows the same rules as Tab1: numbering skips null items, and an empty or
                // null list becomes one blank row.
                if (Tab2 != null && Tab2.Count > 0)
                {
                    var tab = new List<Dictionary<string, object>>();
                    int ind = 1;
                    foreach (var item in Tab2)
                    {
                        if (item != null)
                        {
                            // Only non-null items take the next number, so the numbers stay
                            // consecutive across null gaps.
                            tab.Add(new Dictionary<string, object>()
                            {
                                {"TAB2_A1", ind++},
                                {"TAB2_A2",item.T5RXXXXG2S},
                            });
                        }else
                            tab.Add(new Dictionary<string, object>()
                            {
                                {"TAB2_A1",null},
                                {"TAB2_A2",null},
                            });
                    }
                    rec.Add("TAB2", tab);
                }
                else
                {
                    // A single blank row stands in for a missing or empty Tab2, so TAB2 is always
                    // present.
                    rec.Add("TAB2", new List<Dictionary<string, object>>()
                        {
                            new Dictionary<string, object>()
                            {
                                {"TAB2_A1",null},
                                {"TAB2_A2",null},
                            }
                        }
                    );
                }
                // The CRDATE value above uses ToShortDateString, so its format follows the current
                // culture rather than a fixed pattern.
                return rec;
            }
        }

        /// <summary>
        /// These parameters cover the header row and the statement's ownership fields. Id, CrtDate,
        /// Deleted, Note, HtmlDocument, the receipt acceptance flags, the decision fields, and the
        /// sign, send and notification dates are never sent. Changing this set means changing the
        /// SQL that uses these names.
        /// </summary>
        public DynamicParameters GetParams()
        {
            var p = new DynamicParameters();
            //Заголовок 
            p.Add("TIN", Tin);
            p.Add("C_DOC", CDoc);
            p.Add("C_DOC_SUB", CDocSub);
            p.Add("C_DOC_VER", CDocVer);
            p.Add("C_DOC_TYPE", CDocType);
            p.Add("C_DOC_CNT", CDocCnt);
            p.Add("C_REG", CReg);
            p.Add("C_RAJ", CRaj);
            p.Add("PERIOD_MONTH", PeriodMonth);
            p.Add("PERIOD_YEAR", PeriodYear);
            p.Add("PERIOD_TYPE", PeriodType);
            p.Add("C_STI_ORIG", CStiOrig);
            p.Add("C_DOC_STAN", CDocStan);
            p.Add("D_FILL", DFill);
            p.Add("SOFTWARE", Software);
            // Boolean header flags are sent as 1 or 0, not as bool values.
            p.Add("H11", H11 ? 1 : 0);
            p.Add("H12", H12 ? 1 : 0);
            p.Add("H13", H13 ? 1 : 0);
            p.Add("H21", H21 ? 1 : 0);
            p.Add("H22", H22 ? 1 : 0);
            p.Add("H23", H23 ? 1 : 0);
            p.Add("H24", H24 ? 1 : 0);
            p.Add("M11", M11 ? 1 : 0);
            p.Add("M12", M12 ? 1 : 0);
            p.Add("R021G3S", R021G3S);
            p.Add("R022G3S", R022G3S);
            p.Add("R023G3S", R023G3S);
            p.Add("M241", M241 ? 1 : 0);
            p.Add("M242", M242 ? 1 : 0);
            p.Add("HZIP", HZIP);
            p.Add("HCOUNTRY", HCOUNTRY);
            p.Add("HREG", HREG);
            p.Add("HRAJ", HRAJ);
            p.Add("HCITY", HCITY);
            p.Add("HTSTREET", HTSTREET);
            p.Add("HSTREET", HSTREET);
            p.Add("HBUILD", HBUILD);
            p.Add("HSHOT", HSHOT);
            p.Add("HCORP", HCORP);
            p.Add("HAPT", HAPT);
            p.Add("R031G3S", R031G3S);
            p.Add("R032G3S", R032G3S);
            p.Add("R033G3S", R033G3S);
            p.Add("R034G3S", R034G3S);
            p.Add("R035G3S", R035G3S);
            p.Add("R051G1S", R051G1S);
            p.Add("M521", M521 ? 1 : 0);
            p.Add("M522", M522 ? 1 : 0);
            p.Add("R0521G1S", R0521G1S);
            p.Add("HBOS", HBOS);
            p.Add("HKBOS", HKBOS);
            p.Add("HFILL", HFILL);
            p.Add("STATUS", Status);
            p.Add("REG_NUM", RegNumber);
            p.Add("RECEIPT_FIRST_DATE", ReceiptFirstDate);
            p.Add("RECEIPT_SECOND_DATE", ReceiptSecondDate);
            p.Add("DOC_TYPE", TypeStmt);

            // From here on the parameters come from the DOC_STATEMENTS_DATA side and the sender,
            // not from the header fields.
            p.Add("NAME_STI", NameSti);
            p.Add("FILE_NAME", FileName);
            p.Add("TYPE_FI", TypeFI);
            p.Add("ORG_MAIN_CODE", OrgMainCode);
            p.Add("FORM_ID", FormId);
            p.Add("EDITOR", Editor);
            p.Add("EDITOR_IPN", EditorIpn);
            p.Add("TIME_STAMP", Timestamp);

            p.Add("EDRPOU_SENDER", EdrpouSender);
            p.Add("STATUS", Status);

            return p;
        }
    }
}
