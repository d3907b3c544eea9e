using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Код валюти рахунку
/// </summary>
[Serializable]
[XmlType]
public enum CrsCurrCode
{
    /// <summary>
    /// United Arab Emirates dirham
    /// </summary>
    AED,

    /// <summary>
    /// Afghan afghani
    /// </summary>
    AFN,

    /// <summary>
    /// Albanian lek
    /// </summary>
    ALL,

    /// <summary>
    /// Armenian dram
    /// </summary>
    AMD,

    /// <summary>
    /// Netherlands Antillean guilder
    /// </summary>
    ANG,

    /// <summary>
    /// Angolan kwanza
    /// </summary>
    AOA,

    /// <summary>
    /// Argentine peso
    /// </summary>
    ARS,

    /// <summary>
    /// Australian dollar
    /// </summary>
    AUD,

    /// <summary>
    /// Aruban florin
    /// </summary>
    AWG,

    /// <summary>
    /// Azerbaijani manat
    /// </summary>
    AZN,

    /// <summary>
    /// Bosnia and Herzegovina convertible mark
    /// </summary>
    BAM,

    /// <summary>
    /// Barbados dollar
    /// </summary>
    BBD,

    /// <summary>
    /// Bangladeshi taka
    /// </summary>
    BDT,

    /// <summary>
    /// Bulgarian lev
    /// </summary>
    BGN,

    /// <summary>
    /// Bahraini dinar
    /// </summary>
    BHD,

    /// <summary>
    /// Burundian franc
    /// </summary>
    BIF,

    /// <summary>
    /// Bermudian dollar
    /// </summary>
    BMD,

    /// <summary>
    /// Brunei dollar
    /// </summary>
    BND,

    /// <summary>
    /// Boliviano
    /// </summary>
    BOB,

    /// <summary>
    /// Bolivian Mvdol (funds code)
    /// </summary>
    BOV,

    /// <summary>
    /// Brazilian real
    /// </summary>
    BRL,

    /// <summary>
    /// Bahamian dollar
    /// </summary>
    BSD,

    /// <summary>
    /// Bhutanese ngultrum
    /// </summary>
    BTN,

    /// <summary>
    /// Botswana pula
    /// </summary>
    BWP,

    /// <summary>
    /// Belarus ruble
    /// </summary>
    BYN,

    /// <summary>
    /// Belarusian ruble
    /// </summary>
    BYR,

    /// <summary>
    /// Belize dollar
    /// </summary>
    BZD,

    /// <summary>
    /// Canadian dollar
    /// </summary>
    CAD,

    /// <summary>
    /// Congolese franc
    /// </summary>
    CDF,

    /// <summary>
    /// WIR Euro (complementary currency)
    /// </summary>
    CHE,

    /// <summary>
    /// Swiss franc [e]
    /// </summary>
    CHF,

    /// <summary>
    /// WIR Franc (complementary currency)
    /// </summary>
    CHW,

    /// <summary>
    /// Unidad de Fomento (funds code)
    /// </summary>
    CLF,

    /// <summary>
    /// Chilean peso
    /// </summary>
    CLP,

    /// <summary>
    /// Chinese yuan
    /// </summary>
    CNY,

    /// <summary>
    /// Colombian peso
    /// </summary>
    COP,

    /// <summary>
    /// Unidad de Valor Real (UVR) (funds code)[g]
    /// </summary>
    COU,

    /// <summary>
    /// Costa Rican colon
    /// </summary>
    CRC,

    /// <summary>
    /// Cuban convertible peso
    /// </summary>
    CUC,

    /// <summary>
    /// Cuban peso
    /// </summary>
    CUP,

    /// <summary>
    /// Cape Verde escudo
    /// </summary>
    CVE,

    /// <summary>
    /// Czech koruna
    /// </summary>
    CZK,

    /// <summary>
    /// Djiboutian franc
    /// </summary>
    DJF,

    /// <summary>
    /// Danish krone
    /// </summary>
    DKK,

    /// <summary>
    /// Dominican peso
    /// </summary>
    DOP,

    /// <summary>
    /// Algerian dinar
    /// </summary>
    DZD,

    /// <summary>
    /// Egyptian pound
    /// </summary>
    EGP,

    /// <summary>
    /// Eritrean nakfa
    /// </summary>
    ERN,

    /// <summary>
    /// Ethiopian birr
    /// </summary>
    ETB,

    /// <summary>
    /// Euro
    /// </summary>
    EUR,

    /// <summary>
    /// Fiji dollar
    /// </summary>
    FJD,

    /// <summary>
    /// Falkland Islands pound
    /// </summary>
    FKP,

    /// <summary>
    /// Pound sterling
    /// </summary>
    GBP,

    /// <summary>
    /// Georgian lari
    /// </summary>
    GEL,

    /// <summary>
    /// Ghanaian cedi
    /// </summary>
    GHS,

    /// <summary>
    /// Gibraltar pound
    /// </summary>
    GIP,

    /// <summary>
    /// Gambian dalasi
    /// </summary>
    GMD,

    /// <summary>
    /// Guinean franc
    /// </summary>
    GNF,

    /// <summary>
    /// Guatemalan quetzal
    /// </summary>
    GTQ,

    /// <summary>
    /// Guyanese dollar
    /// </summary>
    GYD,

    /// <summary>
    /// Hong Kong dollar
    /// </summary>
    HKD,

    /// <summary>
    /// Honduran lempira
    /// </summary>
    HNL,

    /// <summary>
    /// Croatian kuna
    /// </summary>
    HRK,

    /// <summary>
    /// Haitian gourde
    /// </summary>
    HTG,

    /// <summary>
    /// Hungarian forint
    /// </summary>
    HUF,

    /// <summary>
    /// Indonesian rupiah
    /// </summary>
    IDR,

    /// <summary>
    /// Israeli new shekel
    /// </summary>
    ILS,

    /// <summary>
    /// Indian rupee
    /// </summary>
    INR,

    /// <summary>
    /// Iraqi dinar
    /// </summary>
    IQD,

    /// <summary>
    /// Iranian rial
    /// </summary>
    IRR,

    /// <summary>
    /// Icelandic króna
    /// </summary>
    ISK,

    /// <summary>
    /// Jamaican dollar
    /// </summary>
    JMD,

    /// <summary>
    /// Jordanian dinar
    /// </summary>
    JOD,

    /// <summary>
    /// Japanese yen
    /// </summary>
    JPY,

    /// <summary>
    /// Kenyan shilling
    /// </summary>
    KES,

    /// <summary>
    /// Kyrgyzstani som
    /// </summary>
    KGS,

    /// <summary>
    /// Cambodian riel
    /// </summary>
    KHR,

    /// <summary>
    /// Comoro franc
    /// </summary>
    KMF,

    /// <summary>
    /// North Korean won
    /// </summary>
    KPW,

    /// <summary>
    /// South Korean won
    /// </summary>
    KRW,

    /// <summary>
    /// Kuwaiti dinar
    /// </summary>
    KWD,

    /// <summary>
    /// Cayman Islands dollar
    /// </summary>
    KYD,

    /// <summary>
    /// Kazakhstani tenge
    /// </summary>
    KZT,

    /// <summary>
    /// Lao kip
    /// </summary>
    LAK,

    /// <summary>
    /// Lebanese pound
    /// </summary>
    LBP,

    /// <summary>
    /// Sri Lankan rupee
    /// </summary>
    LKR,

    /// <summary>
    /// Liberian dollar
    /// </summary>
    LRD,

    /// <summary>
    /// Lesotho loti
    /// </summary>
    LSL,

    /// <summary>
    /// Lithuanian litas
    /// </summary>
    LTL,

    /// <summary>
    /// Latvian lats
    /// </summary>
    LVL,

    /// <summary>
    /// Libyan dinar
    /// </summary>
    LYD,

    /// <summary>
    /// Moroccan dirham
    /// </summary>
    MAD,

    /// <summary>
    /// Moldovan leu
    /// </summary>
    MDL,

    /// <summary>
    /// Malagasy ariary
    /// </summary>
    MGA,

    /// <summary>
    /// Macedonian denar
    /// </summary>
    MKD,

    /// <summary>
    /// Myanmar kyat
    /// </summary>
    MMK,

    /// <summary>
    /// Mongolian tögrög
    /// </summary>
    MNT,

    /// <summary>
    /// Macanese pataca
    /// </summary>
    MOP,

    /// <summary>
    /// Mauritanian ouguiya [h]
    /// </summary>
    MRO,

    /// <summary>
    /// Mauritanian ouguiya
    /// </summary>
    MRU,

    /// <summary>
    /// Mauritian rupee
    /// </summary>
    MUR,

    /// <summary>
    /// Maldivian rufiyaa
    /// </summary>
    MVR,

    /// <summary>
    /// Malawian kwacha
    /// </summary>
    MWK,

    /// <summary>
    /// Mexican peso
    /// </summary>
    MXN,

    /// <summary>
    /// Mexican Unidad de Inversion (UDI) (funds code)
    /// </summary>
    MXV,

    /// <summary>
    /// Malaysian ringgit
    /// </summary>
    MYR,

    /// <summary>
    /// Mozambican metical
    /// </summary>
    MZN,

    /// <summary>
    /// Namibian dollar
    /// </summary>
    NAD,

    /// <summary>
    /// Nigerian naira
    /// </summary>
    NGN,

    /// <summary>
    /// Nicaraguan córdoba
    /// </summary>
    NIO,

    /// <summary>
    /// Norwegian krone
    /// </summary>
    NOK,

    /// <summary>
    /// Nepalese rupee
    /// </summary>
    NPR,

    /// <summary>
    /// New Zealand dollar
    /// </summary>
    NZD,

    /// <summary>
    /// Omani rial
    /// </summary>
    OMR,

    /// <summary>
    /// Panamanian balboa
    /// </summary>
    PAB,

    /// <summary>
    /// Peruvian sol
    /// </summary>
    PEN,

    /// <summary>
    /// Papua New Guinean kina
    /// </summary>
    PGK,

    /// <summary>
    /// Philippine peso[d]
    /// </summary>
    PHP,

    /// <summary>
    /// Pakistani rupee
    /// </summary>
    PKR,

    /// <summary>
    /// Polish złoty
    /// </summary>
    PLN,

    /// <summary>
    /// Paraguayan guarani
    /// </summary>
    PYG,

    /// <summary>
    /// Qatari riyal
    /// </summary>
    QAR,

    /// <summary>
    /// Romanian leu
    /// </summary>
    RON,

    /// <summary>
    /// Serbian dinar
    /// </summary>
    RSD,

    /// <summary>
    /// Russian ruble
    /// </summary>
    RUB,

    /// <summary>
    /// Rwandan franc
    /// </summary>
    RWF,

    /// <summary>
    /// Saudi riyal
    /// </summary>
    SAR,

    /// <summary>
    /// Solomon Islands dollar
    /// </summary>
    SBD,

    /// <summary>
    /// Seychelles rupee
    /// </summary>
    SCR,

    /// <summary>
    /// Sudanese pound
    /// </summary>
    SDG,

    /// <summary>
    /// Swedish krona/kronor
    /// </summary>
    SEK,

    /// <summary>
    /// Singapore dollar
    /// </summary>
    SGD,

    /// <summary>
    /// Saint Helena pound
    /// </summary>
    SHP,

    /// <summary>
    /// Sierra Leonean leone
    /// </summary>
    SLL,

    /// <summary>
    /// Somali shilling
    /// </summary>
    SOS,

    /// <summary>
    /// Surinamese dollar
    /// </summary>
    SRD,

    /// <summary>
    /// South Sudanese pound
    /// </summary>
    SSP,

    /// <summary>
    /// São Tomé and Príncipe dobra
    /// </summary>
    STD,

    /// <summary>
    /// São Tomé and Príncipe dobra
    /// </summary>
    STN,

    /// <summary>
    /// Salvadoran colón
    /// </summary>
    SVC,

    /// <summary>
    /// Syrian pound
    /// </summary>
    SYP,

    /// <summary>
    /// Swazi lilangeni
    /// </summary>
    SZL,

    /// <summary>
    /// Thai baht
    /// </summary>
    THB,

    /// <summary>
    /// Tajikistani somoni
    /// </summary>
    TJS,

    /// <summary>
    /// Turkmenistan manat
    /// </summary>
    TMT,

    /// <summary>
    /// Tunisian dinar
    /// </summary>
    TND,

    /// <summary>
    /// Tongan paʻanga
    /// </summary>
    TOP,

    /// <summary>
    /// Turkish lira
    /// </summary>
    TRY,

    /// <summary>
    /// Trinidad and Tobago dollar
    /// </summary>
    TTD,

    /// <summary>
    /// New Taiwan dollar
    /// </summary>
    TWD,

    /// <summary>
    /// Tanzanian shilling
    /// </summary>
    TZS,

    /// <summary>
    /// Ukrainian hryvnia
    /// </summary>
    UAH,

    /// <summary>
    /// Ugandan shilling
    /// </summary>
    UGX,

    /// <summary>
    /// United States dollar
    /// </summary>
    USD,

    /// <summary>
    /// United States dollar (next day) (funds code)
    /// </summary>
    USN,

    /// <summary>
    /// United States dollar (same day) (funds code)
    /// </summary>
    USS,

    /// <summary>
    /// Uruguay Peso en Unidades Indexadas (URUIURUI) (funds code)
    /// </summary>
    UYI,

    /// <summary>
    /// Uruguayan peso
    /// </summary>
    UYU,

    /// <summary>
    /// Uruguay Peso Previsional
    /// </summary>
    UYW,

    /// <summary>
    /// Uzbekistan som
    /// </summary>
    UZS,

    /// <summary>
    /// Venezuelan bolívar[o]
    /// </summary>
    VEF,

    /// <summary>
    /// Venezuelan digital bolívar
    /// </summary>
    VES,

    /// <summary>
    /// Vietnamese đồng
    /// </summary>
    VND,

    /// <summary>
    /// Vanuatu vatu
    /// </summary>
    VUV,

    /// <summary>
    /// Samoan tālā
    /// </summary>
    WST,

    /// <summary>
    /// CFA franc BEAC
    /// </summary>
    XAF,

    /// <summary>
    /// Silver
    /// </summary>
    XAG,

    /// <summary>
    /// Gold
    /// </summary>
    XAU,

    /// <summary>
    /// European Composite Unit (EURCO) (bond market unit)
    /// </summary>
    XBA,

    /// <summary>
    /// European Monetary Unit (E.M.U.-6) (bond market unit)
    /// </summary>
    XBB,

    /// <summary>
    /// European Unit of Account 9 (E.U.A.-9) (bond market unit)
    /// </summary>
    XBC,

    /// <summary>
    /// European Unit of Account 17 (E.U.A.-17) (bond market unit)
    /// </summary>
    XBD,

    /// <summary>
    /// East Caribbean dollar
    /// </summary>
    XCD,

    /// <summary>
    /// Special drawing rights
    /// </summary>
    XDR,

    /// <summary>
    /// UIC franc (special settlement currency)
    /// </summary>
    XFU,

    /// <summary>
    /// CFA franc BCEAO
    /// </summary>
    XOF,

    /// <summary>
    /// Palladium
    /// </summary>
    XPD,

    /// <summary>
    /// CFP franc (franc Pacifique)
    /// </summary>
    XPF,

    /// <summary>
    /// Platinum (one Troy ounce)
    /// </summary>
    XPT,

    /// <summary>
    /// SUCRE
    /// </summary>
    XSU,

    /// <summary>
    /// ADB Unit of Account
    /// </summary>
    XUA,

    /// <summary>
    /// No currency
    /// </summary>
    XXX,

    /// <summary>
    /// Yemeni rial
    /// </summary>
    YER,

    /// <summary>
    /// South African rand
    /// </summary>
    ZAR,

    /// <summary>
    /// Zambian kwacha
    /// </summary>
    ZMW,

    /// <summary>
    /// Zimbabwean dollar A/10
    /// </summary>
    ZWL
}
