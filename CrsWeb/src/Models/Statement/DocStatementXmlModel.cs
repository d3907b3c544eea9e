using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// XML-модель ІНФОРМАЦІЯ що доборі податковим агентам - нотаріальним конторам відомостей для їх перелічення до ДПС (J1308701.xsd)
    /// </summary>
    [Serializable]
    [XmlRoot("DECLAR", Namespace = "", IsNullable = false)]
    public class DocStatementXmlModel
    {
        /// <summary>
        /// The same header type is shared with the attachment root model. LINKED_DOCS and SOFTWARE
        /// are marked IsNullable, so a null value is written as an empty element with
        /// xsi:nil="true" rather than being left out. D_FILL is a string, so its date format is
        /// whatever the caller puts there.
        /// </summary>
        [XmlElement("DECLARHEAD")]
        public DHead DECLARHEAD { get; set; }

        /// <summary>
        /// The body uses XmlChoiceIdentifier groups (H1, H2, M1, M2, M5). XmlSerializer takes the
        /// element name for each value from the matching *ElementName enum, so the enum member
        /// names must match the listed element names exactly. When the paired *ValueSpecified flag
        /// is false, the element is left out altogether. An int value of 0 is still written if the
        /// flag is true.
        /// </summary>
        [XmlElement("DECLARBODY")]
        public DBodyStmt DECLARBODY { get; set; }

        /// <summary>
        /// This is a public field placed in the XML Schema instance namespace, so XmlSerializer
        /// writes it as xsi:noNamespaceSchemaLocation on the root. The default names this form's
        /// schema file, and every new instance carries it unless it is overwritten.
        /// </summary>
        [XmlAttribute(Namespace = "http://www.w3.org/2001/XMLSchema-instance")]
        public string noNamespaceSchemaLocation = "J1308701.XSD";
    }

    /// <summary>
    /// Загальна інформація документ
    /// </summary>
    [Serializable]
    public class DHead
    {
        /// <summary>
        /// Податковий номер платника
        /// </summary>
        public string TIN { get; set; }

        /// <summary>
        /// Код документу по КНД
        /// </summary>
        public string C_DOC { get; set; }
        /// <summary>
        /// Код документу по КНД + версія документу по КНД
        /// </summary>
        public string C_DOC_SUB { get; set; }
        /// <summary>
        /// Версія документу по КНД
        /// </summary>
        public string C_DOC_VER { get; set; }
        /// <summary>
        /// Вид звітного (податкового) періоду
        /// </summary>
        public int C_DOC_TYPE { get; set; }
        /// <summary>
        /// № документу за звітний (податковий) період
        /// </summary>
        public int C_DOC_CNT { get; set; }
        /// <summary>
        /// Код області
        /// </summary>
        public int C_REG { get; set; }
        /// <summary>
        /// Код району
        /// </summary>
        public int C_RAJ { get; set; }
        /// <summary>
        /// Код періоду (місяць)
        /// </summary>
        public int PERIOD_MONTH { get; set; }
        /// <summary>
        /// Вид періоду
        /// </summary>
        public int PERIOD_TYPE { get; set; }
        /// <summary>
        /// Рік періоду
        /// </summary>
        public int PERIOD_YEAR { get; set; }
        /// <summary>
        /// Код форми державної статистичної звітності
        /// </summary>
        public int C_STI_ORIG { get; set; }

        /// <summary>
        /// Студія розробник (використовується програмне забезпечення автора звіту)
        /// </summary>
        public int C_DOC_STAN { get; set; }

        /// <summary>
        /// Список зв'язаних документів
        /// </summary>
        [XmlArray(IsNullable = true), XmlArrayItem("DOC", IsNullable = false)]
        public DHeadLinkedDoc[] LINKED_DOCS { get; set; }

        /// <summary>
        /// Дата заповнення документа
        /// </summary>
        public string D_FILL { get; set; }

        /// <summary>
        /// Назва програмного забезпечення
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string SOFTWARE { get; set; }
    }

    /// <summary>
    /// Посилання на зв'язаний документ
    /// </summary>
    [Serializable, XmlType(AnonymousType = true)]
    public class DHeadLinkedDoc
    {
        /// <summary>
        /// Код документу по КНД
        /// </summary>
        public string C_DOC { get; set; }

        /// <summary>
        /// Код документу по КНД + версія документу по КНД
        /// </summary>
        public string C_DOC_SUB { get; set; }

        /// <summary>
        /// Версія документу по КНД
        /// </summary>
        public string C_DOC_VER { get; set; }

        /// <summary>
        /// Вид звітного (податкового) періоду
        /// </summary>
        public int C_DOC_TYPE { get; set; }

        /// <summary>
        /// № документу за звітний (податковий) період
        /// </summary>
        public int C_DOC_CNT { get; set; }

        /// <summary>
        /// Код форми державної статистичної звітності
        /// </summary>
        public int C_DOC_STAN { get; set; }

        /// <summary>
        /// Ім'я файла зв'язаного документу
        /// </summary>
        public string FILENAME { get; set; }

        #region XML атрибути

        /// <summary>
        /// Порядковий номер зв'язанного документу
        /// </summary>
        [XmlAttribute()]
        public int NUM { get; set; }

        /// <summary>
        /// Тип зв'язку
        /// </summary>
        [XmlAttribute()]
        public int TYPE { get; set; }

        #endregion
    }

    /// <summary>
    /// Розділ 3 Інформація платника податку — нотаріальної контори 
    /// </summary>
    [Serializable]
    public class DBodyStmt
    {

        #region Сума заборгованості до перелічення податку з доходів платників податку з фізичних осіб, які сплачуються суб’єктами господарювання, а також зборів за даними податкового агента — нотаріальної контори

        /// <summary>
        /// Заборгованість податку на доходи фізичних осіб, сума
        /// </summary>
        [XmlElement("H11", typeof(int))]
        [XmlElement("H12", typeof(int))]
        [XmlElement("H13", typeof(int))]
        [XmlChoiceIdentifierAttribute("H1ElementName")]
        public int H1Value { get; set; }
        /// <summary>
        /// Вказує, який із варіантів вибору серед H11, H12, H13 вибраний 
        /// </summary>
        [XmlIgnore]
        public H1ChoiceTypeStmt H1ElementName { get; set; }
        /// <summary>
        /// Вказує, чи вибраний один із варіантів серед H11, H12, H13
        /// </summary>
        [XmlIgnore]
        public bool H1ValueSpecified { get; set; }
        /// <summary>
        /// Право на податкову знижку підтверджене для працівника кожні три роки/Ознака наявності щорічних перерахувань (Передзаповнення з БД ДПС. Дані після роздрукування та зберігання не перезаполняються)
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R051G1S { get; set; }
        /// <summary>
        /// Вказує чи було задане значення R051G1S
        /// </summary>
        [XmlIgnore]
        public bool R051G1SSpecified { get { return !string.IsNullOrEmpty(R051G1S); } }
        /// <summary>
        /// Ознака зменшення заборгованості до перелічення суми податку на сторону заощаджень (передзаповнення значення обов'язковим полем. Податок з доходів фізичних осіб, відображені у цьому рядку, знижать суму зазначеного податку, який буде перелічено до бюджету)
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R0521G1S { get; set; }
        /// <summary>
        /// Вказує чи було задане значення R0521G1S
        /// </summary>
        [XmlIgnore]
        public bool R0521G1SSpecified { get { return !string.IsNullOrEmpty(R0521G1S); } }
        /// <summary>
        /// Військовий збір - сум0
        /// </summary>
        [XmlElement("H21", typeof(int))]
        /// <summary>
        /// Військовий збір - є тимчасово окупованою територією
        /// </summary>
        [XmlElement("H22", typeof(int))]
        /// <summary>
        /// Військовий збір - не мешкає постійно на тимчасово окупованій території
        /// </summary>
        [XmlElement("H23", typeof(int))]
        /// <summary>
        /// Військовий збір - працюють на тимчасово окупованій території
        /// </summary>
        [XmlElement("H24", typeof(int))]
        [XmlChoiceIdentifier("H2ElementName")]
        public int H2Value { get; set; }
        /// <summary>
        /// Вказує, який із варіантів вибору серед H21, H22, H23, H24 вибраний 
        /// </summary>
        [XmlIgnore]
        public H2ChoiceTypeStmt H2ElementName { get; set; }
        /// <summary>
        /// Вказує, чи вибраний один із варіантів серед H21, H22, H23, H24
        /// </summary>
        [XmlIgnore]
        public bool H2ValueSpecified { get; set; }
        /// <summary>
        /// Єдиний внесок на загальнообов'язкове державне соціальне страхування - нараховано
        /// </summary>
        [XmlElement("M11", typeof(int))]
        /// <summary>
        /// Єдиний внесок на загальнообов'язкове державне соціальне страхування - утримано
        /// </summary>
        [XmlElement("M12", typeof(int))]
        [XmlChoiceIdentifier("M1ElementName")]
        public int M1Value { get; set; }
        /// <summary>
        /// Вказує, який із варіантів вибору серед M11, M12 вибраний 
        /// </summary>
        [XmlIgnore]
        public M1ChoiceTypeStmt M1ElementName { get; set; }
        /// <summary>
        /// Вказує, чи вибраний один із варіантів серед M11, M12
        /// </summary>
        [XmlIgnore]
        public bool M1ValueSpecified { get; set; }

        #endregion Сума заборгованості до перелічення податку з доходів платників податку з фізичних осіб, які сплачуються суб’єктами господарювання, а також зборів за даними податкового агента — нотаріальної контори

        #region Сума заборгованості до перелічення податку з доходів платників податку з фізичних осіб, які сплачуються іншими податковими агентами, а також зборів за даними податкового агента — нотаріальної контори

        /// <summary>
        /// - сума ПДФО
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R021G3S { get; set; }
        /// <summary>
        /// Зменшити заборгованість до перелічення суми ПДФО на доходи платників з пенсій за суму направлену на поповнення рахунку у накопичувальній системі
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R022G3S { get; set; }
        /// <summary>
        /// - сума, яка залишилася (-для Колони 2: якщо в колонці 3 рядка 021 суму є лише в колонці 2, в рядку 022 обов'язкове значення колонки 2 має дорівнювати : "Сума зменшення"+"сума нез'ясованої різниці або помилкових перерахувань—всього") 
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R023G3S { get; set; }
        /// <summary>
        /// Військовий збір, що утримується з платників податку з фізичних осіб, сума
        /// </summary>
        [XmlElement("M241", typeof(int))]
        /// <summary>
        /// Платники не є тимчасово окупованою територією
        /// </summary>
        [XmlElement("M242", typeof(int))]
        [XmlChoiceIdentifier("M2ElementName")]
        public int M2Value { get; set; }
        /// <summary>
        /// Вказує, який із варіантів вибору серед M241, M242 вибраний 
        /// </summary>
        [XmlIgnore]
        public M2ChoiceTypeStmt M2ElementName { get; set; }
        /// <summary>
        /// Вказує, чи вибраний один із варіантів серед M241, M242
        /// </summary>
        [XmlIgnore]
        public bool M2ValueSpecified { get; set; }

        #endregion Сума заборгованості до перелічення податку з доходів платників податку з фізичних осіб, які сплачуються іншими податковими агентами, а також зборів за даними податкового агента — нотаріальної контори

        #region Інформація про податкового агента - нотаріальної контори

        /// <summary>
        /// Поштовий індекс податкового агента - нотаріальної контори
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HZIP { get; set; }
        /// <summary>
        /// Код країни
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HCOUNTRY { get; set; }
        /// <summary>
        /// Назва області податкового агента - нотаріальної контори
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HREG { get; set; }
        /// <summary>
        /// Назва району адміністративно-територіальної одиниці податкового агента - нотаріальної контори
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HRAJ { get; set; }
        /// <summary>
        /// Назва населеного пункту податкового агента - нотаріальної контори
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HCITY { get; set; }
        /// <summary>
        /// Тип адреси податкового агента - нотаріальної контори
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HTYPESTR { get; set; }
        /// <summary>
        /// Назва вулиці, проспекту, площі
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HSTREET { get; set; }
        /// <summary>
        /// Номер будинку
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HBUILD { get; set; }
        /// <summary>
        /// Літера будинку/Зазначається, якщо номер будинку включає дробові символи/Номер корпусу
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HSHOT { get; set; }
        /// <summary>
        /// Номер квартири
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HCORP { get; set; }
        /// <summary>
        /// Літера квартири
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string HAPT { get; set; }
        /// <summary>
        /// Прізвище, ім`я та по батькові відповідальної особи – нотаріуса /посадової особи структурного підрозділу, яка/який виконує функції з утримання, перерахування (перелічення), декларування та сплати (перелічення) податків і зборів (обов'язкових платежів), серед яких — податок з доходів фізичних осіб та військовий збір
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R031G3S { get; set; }
        /// <summary>
        /// Електронна адреса нотаріуса/посадової особи
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R032G3S { get; set; }
        /// <summary>
        /// Учасники експерименту — контролюючі органи
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R033G3S { get; set; }
        /// <summary>
        /// Контактний телефон податковця
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R034G3S { get; set; }
        /// <summary>
        /// Коди органів доходів і зборів / Податкові номери
        /// </summary>
        [XmlElement(IsNullable = true)]
        public string R035G3S { get; set; }

        #endregion Інформація про податкового агента - нотаріальної контори

        #region Таблиця 1

        /// <summary>
        /// Коди органів доходів и зборів
        /// </summary>
        [XmlElement("T4RXXXXG2S", IsNullable = true)]
        public List<TabColumnStmt> T4RXXXXG2S { get; set; }
        /// <summary>
        /// IBAN код
        /// </summary>
        [XmlElement("T4RXXXXG3S", IsNullable = true)]
        public List<TabColumnStmt> T4RXXXXG3S { get; set; }
        /// <summary>
        /// Платник єдиного внеску на загальнообов'язкове державне соціальне страхування
        /// </summary>
        [XmlElement("T4RXXXXG4", IsNullable = true)]
        public List<TabColumnStmt> T4RXXXXG4 { get; set; }

        #endregion Таблиця 1

        #region Сума скасованих та не поданих для реєстрації в органах ДПС довіреностей

        /// <summary>
        /// Сума скасованих довіреностей у звітному періоді (військовий збір)
        /// </summary>
        [XmlElement("M521", typeof(int))]
        /// <summary>
        /// Сума не поданих на реєстрацію довіреностей у звітному періоді - ВСЬОГО (військовий збір)
        /// </summary>
        [XmlElement("M522", typeof(int))]
        [XmlChoiceIdentifierAttribute("M5ElementName")]
        public int M5Value { get; set; }
        /// <summary>
        /// Вказує, який із варіантів вибору серед M521, M522 вибраний 
        /// </summary>
        [XmlIgnore]
        public M5ChoiceTypeStmt M5ElementName { get; set; }
        /// <summary>
        /// Вказує, чи вибраний один із варіантів серед M521, M522
        /// </summary>
        [XmlIgnore]
        public bool M5ValueSpecified { get; set; }

        #region Таблиця 2

        /// <summary>
        /// Виникає за наявності в одному документі кількох полів одного типу, з яких обов'язковим і видимим є тільки перше. Поля відображують відомості з довідників «Особи, щодо яких нотаріуси формують довідки про доходи» та «IBAN- код»
        /// </summary>
        [XmlElement("T5RXXXXG2S", IsNullable = true)]
        public List<TabColumnStmt> T5RXXXXG2S { get; set; }
        #endregion Таблиця 2

        #endregion Сума скасованих та не поданих для реєстрації в органах ДПС довіреностей

        #region Поля з обов'язковим нумерованням

        /// <summary>
        /// These three have no XmlElement attribute, so they use the property name as the element
        /// name. A null value is left out rather than written as nil, unlike the IsNullable members
        /// above.
        /// </summary>
        public string HBOS { get; set; }

        /// <summary>
        /// It is serialized after HBOS and before HFILL, following the declaration order.
        /// </summary>
        public string HKBOS { get; set; }

        /// <summary>
        /// This is a string, not a DateTime, so the date text is written exactly as given.
        /// </summary>
        public string HFILL { get; set; }

        #endregion Поля з обов'язковим нумерованням
    }

    /// <summary>
    /// Колонка таблиці
    /// </summary>
    [Serializable]
    public class TabColumnStmt
    {

        /// <summary>
        /// Порядковий номер рядка таблиці
        /// </summary>

        [XmlAttribute()]
        public int ROWNUM { get; set; }

        /// <summary>
        /// Значення
        /// </summary>

        [XmlText()]
        public string Value { get; set; }

    }
}
