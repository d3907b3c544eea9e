/*
 * Maps protocol error codes to fixed records, each holding a numeric Id, an Error or Warning type
 * and a Ukrainian message that tells the submitter what to correct. The records sit in one static
 * dictionary keyed by Code. GetProtocolErrorInfo builds that dictionary on its first call and
 * reuses it on later calls, so callers need no setup step and never see the list that builds it. A
 * lookup returns the shared record for an exact code match, or null. The same instances come back
 * each time, so changing a settable property on a returned record changes what every later caller
 * sees.
 */
using System.Collections.Generic;
using System.Linq;

namespace CrsWeb.Models.Doc
{
    /// <summary>
    /// One entry of the protocol error catalogue. In the shown code, instances are created only
    /// inside GenerateProtocolErrorsInfo, and GetProtocolErrorInfo hands back those cached objects
    /// themselves, so the public setters act on shared state.
    /// </summary>
    public class ProtocolErrorInfo
    {
        /// <summary>
        /// Process-wide cache held in a static field. It is null until the first lookup and then
        /// holds one record per distinct Code. It is private and nothing resets it, so once built
        /// its contents stay as generated for the lifetime of the type.
        /// </summary>
        private static Dictionary<string, ProtocolErrorInfo> data;      
        /// <summary>
        /// Numeric label of the entry. Lookups go by Code, not Id, so Id plays no part in finding a
        /// record and nothing here checks it for uniqueness.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Lookup key. Matching is exact and case-sensitive because ToDictionary uses the default
        /// string comparer, so "ST_1" would not find the "st_1" entry. Codes mix plain numbers,
        /// numbers with an underscore or slash suffix such as "60006_1" or "st_5/1", and word codes
        /// such as "FizResCodeNotMCAA". Each code has to be unique or building the dictionary
        /// fails.
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// Severity from ProtocolErrorType; the catalogue uses only its Error and Warning members.
        /// For example, 98107 to 98109, 80002_1, 80002_2 and the three MCAA residency codes are
        /// warnings, while the missing-identifier codes 98121, 98127 and 98132 are errors.
        /// </summary>
        public ProtocolErrorType Type { get; set; }
        /// <summary>
        /// Ukrainian text shown as the remedy for the code. Several entries embed \r\n pairs to
        /// split the message into separate lines, and some quote field values or code lists such as
        /// OECD0 to OECD3 verbatim.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Returns the catalogue record for errorCode, or null when no entry has exactly that code.
        /// The first call builds the table and later calls only do a hash lookup. For example,
        /// "60006" and "60006_1" are separate keys with separate messages, so a caller passing only
        /// the base number gets the general entry, not the suffixed one.
        /// </summary>
        public static ProtocolErrorInfo GetProtocolErrorInfo(string errorCode)
        {
            // Builds the dictionary only while the field is still null. Once it is assigned, the
            // ??= leaves it alone, so later calls reuse the same records instead of allocating the
            // whole catalogue again.
            data ??= GenerateProtocolErrorsInfo();

            // GetValueOrDefault yields null for an unknown code because the value type is a class.
            // A null errorCode is not treated as a miss: the dictionary's key lookup throws
            // ArgumentNullException, so callers holding a possibly null code must check it first.
            return data.GetValueOrDefault(errorCode);
        }

        /// <summary>
        /// Creates every catalogue record in one list and converts the list into the Code-keyed
        /// dictionary. GetProtocolErrorInfo calls it only while the cache is empty, and each call
        /// produces new record instances rather than reusing earlier ones.
        /// </summary>
        private static Dictionary<string, ProtocolErrorInfo> GenerateProtocolErrorsInfo()
        {
            // Entries fall into two regions. The first holds codes for checks on submitted
            // reports: account holders, controlling persons, account numbers, message and block
            // identifiers, and correction and deletion rules. The second holds st_ codes for
            // checks on the sections and fields of registration and deregistration applications.
            // Order in the list has no effect on lookups because the dictionary is keyed by Code.
            var list = new List<ProtocolErrorInfo>
            {
                #region Помилки обробки

                new ProtocolErrorInfo
                {
                    // Each initializer sets all four properties. An entry that left out Type would
                    // get the enum's default value. One that left out Code would have a null key
                    // and make ToDictionary throw.
                    Id=1,
                    Code="60006_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, створіть щонайменше один звіт про рахунок  щодо Власника Рахунку з ознакою організації = CRS103. (пасивна нефінансова організація, яка є підзвітною особою для цілей CRS)."
                },
                new ProtocolErrorInfo
                {
                    Id=2,
                    Code="60006_2",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, створіть окремий звіт про рахунок  для кожної Підзвітної Юрисдикції, що була визначена, як юрисдикція резидентності Контролюючих Осіб, які є Підзвітними Особами."
                },
                new ProtocolErrorInfo
                {
                    Id=3,
                    Code="50008_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, використовуйте унікальний ідентифікатор повідомлення, який відповідає встановленому формату."
                },
                new ProtocolErrorInfo
                {
                    Id=4,
                    Code="98002",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що звітний період відповідає звітному року, за який подається Звіт."
                },
                new ProtocolErrorInfo
                {
                    Id=5,
                    Code="98005",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтесь, що ідентифікаційний номер відправника (реєстраційний № в Переліку підзвітних фінансових установ) відповідає ідентифікаційному номеру підзвітної фінансової установи.\r\nЯкщо ви подаєте звіт щодо вашої ПФУ, цей номер має повністю співпадати. Якщо ви подаєте звіт за іншу Організацію-ПФУ, друга частина Реєстраційного № в Переліку ПФУ повинна відповідати ідентифікаційному номеру цієї ПФУ (код ЄДРІСІ)."
                },
                new ProtocolErrorInfo
                {
                    Id=6,
                    Code="98006",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що “нульовий” звіт подається за відсутності раніше поданих заповнених Звітів за той же звітний період. Якщо необхідно видалити всі дані, що містяться в раніше надісланих Звітах за той же звітний період, слід подати Звіт з видаленням цих записів даних."
                },
                new ProtocolErrorInfo
                {
                    Id=7,
                    Code="60000",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що номер рахунку відповідає структурі міжнародний номер банківського рахунку (IBAN), коли вказано тип номера рахунку \"OECD601\"."
                },
                new ProtocolErrorInfo
                {
                    Id=8,
                    Code="60001",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що номер рахунку відповідає структурі міжнародного інформаційного номера цінних паперів (ISIN), коли вказано тип номера рахунку \"OECD603\"."
                },
                new ProtocolErrorInfo
                {
                    Id=9,
                    Code="60003",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що значення залишку на рахунку дорівнює нулю, якщо рахунок має атрибут закритого рахунку."
                },
                new ProtocolErrorInfo
                {
                    Id=10,
                    Code="60005",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що дані контролюючої особи пропущено, якщо власником рахунку є організація з ознакою CRS102 (підзвітна особа для цілей CRS) або CRS103 (пасивна нефінансова організація, яка є підзвітною особою для цілей CRS)."
                },
                new ProtocolErrorInfo
                {
                    Id=11,
                    Code="60006",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що вказано дані контролюючої особи, якщо власником рахунку є організація з ознакою CRS101 (пасивна нефінансова організація з однією або декількома контролюючими особами, які є підзвітними особами)."
                },
                new ProtocolErrorInfo
                {
                    Id=12,
                    Code="60014_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що дата народження фізичної особи - власника рахунку знаходиться між 1900 і роком звітного періоду."
                },
                new ProtocolErrorInfo
                {
                    Id=13,
                    Code="60014_2",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що дата народження контролюючої особи знаходиться між 1900 і роком звітного періоду."
                },
                new ProtocolErrorInfo
                {
                    Id=14,
                    Code="60015",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що у звіті з типом CRS701 для повторно надісланих даних (OECD0) або нових даних (OECD1) підзвітної фінансової установи додано записи про рахунки."
                },
                new ProtocolErrorInfo
                {
                    Id=15,
                    Code="60016",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що дані контролюючої особи пропущено, якщо власником рахунку є фізична особа."
                },
                new ProtocolErrorInfo
                {
                    Id=16,
                    Code="80001_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, використовуйте унікальний ідентифікатор блоку даних, який відповідає встановленому формату: “UA-SendingCompanyIN-GUID”, де:\r\nUA – код країни-відправника;\r\nSendingCompanyIN – ідентифікаційний номер відправника;\r\nGUID – глобально унікальний ідентифікатор.\r\nГлобально унікальний ідентифікатор (Globally Unique Identifier) – це 128-бітне число у вигляді рядка з 32 шістнадцяткових цифр, розділених дефісами (наприклад, 12291cc2-37cb-42a9-ad74-06bb5746b60b). Самостійно визначати GUID можна за умови дотримання структури: &lt;xs:pattern value=“[\\da-fA-F]{8}-[\\da-fA-F]{4}-[\\da-fA-F]{4}-[\\da-fA-F]{4}-[\\da-fA-F]{12}”/&gt;amp."
                },
                new ProtocolErrorInfo
                {
                    Id=17,
                    Code="80002_1",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що вказаний унікальний ідентифікатор попереднього блоку даних звіту про рахунок відповідає останній прийнятій версії цього запису. Якщо ви подаєте скориговані або видалені дані, унікальний ідентифікатор попереднього блоку даних має співпадати з ідентифікатором блоку даних з раніше прийнятого звіту, який не було змінено або видалено."
                },
                new ProtocolErrorInfo
                {
                    Id=18,
                    Code="80002_2",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтесь, що вказаний унікальний ідентифікатор попереднього блоку даних підзвітної фінансової установи відповідає даним з раніше прийнятого звіту, який не було скориговано або видалено. Якщо ви надаєте дані для виправлення або видалення, ідентифікатор повинен співпадати з унікальним ідентифікатором з попереднього звіту, що залишився незмінним."
                },
                new ProtocolErrorInfo
                {
                    Id=19,
                    Code="80004_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що унікальний ідентифікатор попереднього блоку даних не вказано, якщо ви подаєте звіт з типом даних OECD0 (повторне надсилання даних) або OECD1 (нові дані) підзвітної фінансової установи. Унікальний ідентифікатор попереднього блоку даних заповнюється лише у разі подачі коригуючого звіту з типом даних OECD2 (скориговані дані) або OECD3 (видалення даних)."
                },
                new ProtocolErrorInfo
                {
                    Id=20,
                    Code="80004_2",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтесь, що унікальний ідентифікатор попереднього блоку даних не вказано у записі про рахунок з типом даних OECD1 (нові дані). Цей ідентифікатор заповнюється лише у разі подачі коригуючого звіту з типом даних OECD2 (скориговані дані) або OECD3 (видалення даних)."
                },
                new ProtocolErrorInfo
                {
                    Id=21,
                    Code="80005_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що унікальний ідентифікатор попереднього блоку даних вказано для скоригованих (OECD2) або видалених (OECD3) даних підзвітної фінансової установи. Цей ідентифікатор слід брати з останнього прийнятого звіту, де були подані відповідні дані."
                },
                new ProtocolErrorInfo
                {
                    Id=22,
                    Code="80005_2",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що унікальний ідентифікатор попереднього блоку даних вказано для скоригованих (OECD2) або видалених (OECD3) даних про рахунок. Цей ідентифікатор слід брати з раніше прийнятого звіту про рахунок, де були подані відповідні дані."
                },
                new ProtocolErrorInfo
                {
                    Id=23,
                    Code="80009_2",
                    Type=ProtocolErrorType.Error,
                    Description="У вашому уточнюючому звіті не можуть бути вказані дані про підзвітну фінансову установу з типом OECD3 (видалення даних) разом з новими (OECD1) або скоригованими (OECD2) даними про рахунок. Перед видаленням даних про підзвітну фінансову установу (OECD3) переконайтеся, що у вашому уточнюючому звіті (CRS702) видалені всі пов’язані записи про рахунки."
                },
                new ProtocolErrorInfo
                {
                    Id=24,
                    Code="98102",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, переконайтеся, що для незадокументованих рахунків код країни резидентства фізичної особи - власника рахунку та код країни, до якої відноситься адреса фізичної особи - власника рахунку, має значення “UA”."
                },
                new ProtocolErrorInfo
                {
                    Id=25,
                    Code="98103",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, спочатку видаліть звіт про рахунок, а потім подайте новий звіт про рахунок з відповідним статусом."
                },
                new ProtocolErrorInfo
                {
                    Id=26,
                    Code="98107",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що ідентифікаційний номер платника податків контролюючої особи є правильним."
                },
                new ProtocolErrorInfo
                {
                    Id=27,
                    Code="98108",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що ідентифікаційний номер організації - власника рахунку є правильним."
                },
                new ProtocolErrorInfo
                {
                    Id=28,
                    Code="98109",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що ідентифікаційний номер платника податків фізичної особи - власника рахунку є правильним."
                },
                new ProtocolErrorInfo
                {
                    Id=29,
                    Code="FizResCodeNotMCAA",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що в резидентстві  власника рахунку - фізичної особи вказано хоч одну країну, яка є країною-учасницею  MCAA CRS."
                },
                new ProtocolErrorInfo
                {
                    Id=30,
                    Code="KoResCodeNotMCAA",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що в резидентстві  контролюючої особи вказано хоч одну країну, яка є країною-учасницею  MCAA CRS."
                },
                new ProtocolErrorInfo
                {
                    Id=31,
                    Code="JurResCodeNotMCAA",
                    Type=ProtocolErrorType.Warning,
                    Description="Будь ласка, переконайтеся, що в резидентстві  організації - власника рахунку вказано хоч одну країну, яка є країною-учасницею  MCAA CRS."
                },
                new ProtocolErrorInfo
                {
                    Id=32,
                    Code="98121",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, заповніть ідентифікаційний номер фізичної особи - власника рахунку. У разі зазначення коду країни, яка видала ідентифікаційний номер, поле є обов'язковим до заповнення."
                },
                new ProtocolErrorInfo
                {
                    Id=33,
                    Code="98127",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, заповніть ідентифікаційний номер організації - власника рахунку. У разі зазначення коду країни, яка видала ідентифікаційний номер, поле є обов'язковим до заповнення."
                },
                new ProtocolErrorInfo
                {
                    Id=34,
                    Code="98132",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, заповніть ідентифікаційний номер контролюючої особи. У разі зазначення коду країни, яка видала ідентифікаційний номер, поле є обов'язковим до заповнення."
                },
                #endregion
                #region ErrorCodes from docx file

                new ProtocolErrorInfo
                {
                    Id=32,
                    Code="st_1",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, зазначте в розділі 2.4, чи відрізняється поштова адреса заявника від його зареєстрованого місцезнаходження. Зверніть увагу: якщо обрано \"так\", заповніть інформацію в полях цього ж розділу нижче."
                },
                new ProtocolErrorInfo
                {
                    Id=33,
                    Code="st_2",
                    Type=ProtocolErrorType.Error,
                    Description="Для заяв із типом \"Про зняття з обліку\" достатньо вказати тип заяви та відомості про ПФУ, що знімається з обліку (Розділ 5). Розділи 1-4 повинні бути пропущені. Переконайтеся, що під час заповнення інформації залишили їх порожніми."
                },
                new ProtocolErrorInfo
                {
                    Id=34,
                    Code="st_3",
                    Type=ProtocolErrorType.Error,
                    Description="Будь ласка, зазначте в Розділі 1 \"так\", якщо ви подаєте заяву щодо іншої Організації-ПФУ, або \"ні\", якщо подаєте заяву щодо себе."
                },
                new ProtocolErrorInfo
                {
                    Id=35,
                    Code="st_5",
                    Type=ProtocolErrorType.Error,
                    Description="Для заяв з типом \"Про взяття на облік\" або\u00A0\"Про внесення змін\" Розділ 5 повинен бути порожнім."
                },
                new ProtocolErrorInfo
                {
                    Id=36,
                    Code="st_5/1",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтеся, що поля в Розділі 4 порожні, або перевірте, чи правильно вказаний параметр у Розділі 1. Розділ 4 заповнюється лише в тому разі, якщо в Розділі 1 обрано параметр \"так\".\r\nЗверніть увагу: у Розділі 1 обирайте \"так\", якщо подаєте заяву щодо іншої Організації-ПФУ, або \"ні\" - якщо подаєте заяву щодо себе."
                },
                new ProtocolErrorInfo
                {
                    Id=37,
                    Code="st_10",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтеся, що інформація в Розділі 4 заповнена, або перевірте, чи правильно зазначений параметр у Розділі 1. Розділ 4 обов'язково має бути заповнений, якщо в Розділі 1 обрано параметр \"так\".\r\nЗверніть увагу: у Розділі 1 обирайте \"так\", якщо подаєте заяву щодо іншої Організації-ПФУ, або \"ні\" - якщо подаєте заяву щодо себе."
                },
                new ProtocolErrorInfo
                {
                    Id=38,
                    Code="st_10/1",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтеся, що значення не повторюються у Розділі 4."
                },
                new ProtocolErrorInfo
                {
                    Id=39,
                    Code="st_25",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтеся, що при заповненні заяви з типом \"Про внесення змін\" за іншу Організацію-ПФУ в Розділі 2 заповнено лише інформацію про податковий (реєстраційний) номер (п. 2.1)."
                },
                new ProtocolErrorInfo
                {
                    Id=40,
                    Code="st_26",
                    Type=ProtocolErrorType.Error,
                    Description="Переконайтеся, що при поданні заяви з типом \"Про внесення змін\" у Розділі 4 зазначено інформацію лише про одну організацію, стосовно якої вносяться зміни."
                },
                new ProtocolErrorInfo
                {
                    Id=41,
                    Code="st_26_1",
                    Type=ProtocolErrorType.Error,
                    Description="Перевірте, що  інформація щодо Найменування організації та Код за ЄДРІСІ заповнені."
                },
                new ProtocolErrorInfo
                {
                    Id=42,
                    Code="st_102",
                    Type=ProtocolErrorType.Warning,
                    Description="Якщо поштова адреса заявника відрізняється від його зареєстрованого місцезнаходження, необхідно заповнити поля в пункті 2.4, що стосуються поштової адреси."
                },
                new ProtocolErrorInfo
                {
                    Id=43,
                    Code="st_202",
                    Type=ProtocolErrorType.Warning,
                    Description="Якщо підставою для зняття з обліку обрано «невідповідність ознакам ПФУ» і тип заяви - «про зняття з обліку», необхідно додати документи або надати інформацію в описовій формі, яка обґрунтовує підставу для зняття з обліку."
                },
                new ProtocolErrorInfo
                {
                    Id=44,
                    Code="st_xsd_R021G3S_template",
                    Type=ProtocolErrorType.Error,
                    Description="Реєстраційний номер Фінансової Установи України (ПФУ) або особи, яка стає на облік від імені іншої організації, повинен складатися з 8 або 9 цифр і може містити додаткові символи після дефісу (до 20 символів). Використання спеціальних або недопустимих символів заборонено."
                },
                new ProtocolErrorInfo
                {
                    Id=45,
                    Code="st_xsd_T4RXXXXG3S_template",
                    Type=ProtocolErrorType.Error,
                    Description="Код за ЄДРІСІ або інший ідентифікаційний номер повинен містити від 1 до 20 символів і складатися тільки з букв і цифр. Використання спеціальних символів заборонено."
                }

                #endregion
            };

            // ToDictionary throws ArgumentException if two entries share a Code, and that
            // exception surfaces from the first GetProtocolErrorInfo call. Because the assignment
            // never happens, the cache stays null and the next call tries to build it again. With
            // the shown codes every key is distinct, so the dictionary holds one entry per list
            // item.
            return list.ToDictionary(x => x.Code);
        }
    }
}
