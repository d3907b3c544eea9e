using System;
using System.Collections.Generic;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Модель документу "Титул нотаріуса"
    /// </summary>

    public class SaveStatementModel
    {
        /// <summary>
        /// ID
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// На оподаткування (нотаріус)
        /// </summary>
        public bool TYPEZ_1 { get; set; }
        /// <summary>
        /// На оподаткування (державний нотаріус)
        /// </summary>
        public bool TYPEZ_2 { get; set; }
        /// <summary>
        /// Щодо видачі інформації(нотаріус)
        /// </summary>
        public bool TYPEZ_3 { get; set; }
        /// <summary>
        /// Органом ДПС
        /// </summary>
        public bool TYPEF_1 { get; set; }
        /// <summary>
        /// Спеціально уповноваженим державним органом
        /// </summary>
        public bool TYPEF_2 { get; set; }
        /// <summary>
        /// На оподаткування (приватний нотаріус)
        /// </summary>
        public bool TYPEF_3 { get; set; }
        /// <summary>
        /// Нотаріально посвідчуються правочини(окрім заповітів), які є ЮО
        /// </summary>
        public bool TYPEF_4 { get; set; }
        /// <summary>
        /// Є державним нотаріусом
        /// </summary>
        public bool N1 { get; set; }
        /// <summary>
        /// Є приватним нотаріусом
        /// </summary>
        public bool N2 { get; set; }
        /// <summary>
        /// Код ЄДРПОУ
        /// </summary>
        public string EDRPOU { get; set; }
        /// <summary>
        /// Найменування нотаріальної контори
        /// </summary>
        public string NAME { get; set; }
        /// <summary>
        /// Адреса електронної пошти
        /// </summary>
        public string MAIL { get; set; }
        /// <summary>
        /// Юридична адреса(місцезнаходження)
        /// </summary>
        public bool N3 { get; set; }
        /// <summary>
        /// Адреса місця роботи(служби)
        /// </summary>
        public bool N4 { get; set; }
        /// <summary>
        /// Поштовий індекс
        /// </summary>
        public string ZIP { get; set; }
        /// <summary>
        /// Код країни
        /// </summary>
        public string COUNTRY { get; set; }
        /// <summary>
        /// Область(назва)
        /// </summary>
        public string OBL { get; set; }
        /// <summary>
        /// Район(назва)
        /// </summary>
        public string RAYON { get; set; }
        /// <summary>
        /// Населений пункт(назва)
        /// </summary>
        public string CITY { get; set; }
        /// <summary>
        /// Тип вулиці
        /// </summary>
        public string STREETCAT { get; set; }
        /// <summary>
        /// Вулиця
        /// </summary>
        public string STREET { get; set; }
        /// <summary>
        /// Номер будинку
        /// </summary>
        public string DOM1 { get; set; }
        /// <summary>
        /// Літера будинку
        /// </summary>
        public string DOM2 { get; set; }
        /// <summary>
        /// Номер корпусу
        /// </summary>
        public string KORPUS { get; set; }
        /// <summary>
        /// Номер квартири
        /// </summary>
        public string KVART { get; set; }
        /// <summary>
        /// Прізвище контактної особи
        /// </summary>
        public string LASTNAME { get; set; }
        /// <summary>
        /// Ім’я контактної особи
        /// </summary>
        public string FIRSTNAME { get; set; }
        /// <summary>
        /// По батькові контактної особи
        /// </summary>
        public string SURNAME { get; set; }
        /// <summary>
        /// This has no description. It sits among the contact person's fields and is bound as plain
        /// text.
        /// </summary>
        public string PHONENUM { get; set; }
        /// <summary>
        /// This is separate from MAIL, which holds the office's address; nothing here checks the
        /// format.
        /// </summary>
        public string EMAIL { get; set; }
        /// <summary>
        /// This is text, so leading zeros are kept.
        /// </summary>
        public string PFUNUM { get; set; }
        /// <summary>
        /// Код органу ДПС
        /// </summary>
        public bool N5 { get; set; }
        /// <summary>
        /// ПФУ
        /// </summary>
        public bool N6 { get; set; }
        /// <summary>
        /// Контактний телефон 
        /// </summary>
        public string N7 { get; set; }
        /// <summary>
        /// Керівник
        /// </summary>
        public string RUK { get; set; }
        /// <summary>
        /// The leader's tax number, paired with RUK. It is kept as a string so leading zeros
        /// survive.
        /// </summary>
        public string RUKINN { get; set; }
        /// <summary>
        /// Дата складання
        /// </summary>
        public DateTime? CRDATE { get; set; }
        /// <summary>
        /// Null when no rows are posted. Callers must handle null as well as an empty list.
        /// </summary>
        public List<StatementTAB1> TAB1 { get; set; }
        /// <summary>
        /// Null when no rows are posted, like TAB1.
        /// </summary>
        public List<StatementTAB2> TAB2 { get; set; }
    }
    /// <summary>
    /// A row of the first table as posted from the form. It has no row number, so order in the list
    /// is the only position.
    /// </summary>
    public class StatementTAB1
    {
        public string TAB1_A2 { get; set; }
        public string TAB1_A3 { get; set; }
        /// <summary>
        /// Unlike the nullable flag in DocStatementsTab1Model, this bool cannot be unset, so a
        /// missing value binds as false.
        /// </summary>
        public bool TAB1_A4 { get; set; }
    }
    /// <summary>
    /// A row of the second table. It has one text column and no row number.
    /// </summary>
    public class StatementTAB2
    {
        public string TAB2_A2 { get; set; }
    }
}
