using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Код країни резидента
/// </summary>
[Serializable]
public enum CrsCountryCode
{
    /// <summary>
    /// Afghanistan
    /// </summary>
    [XmlEnum("AF")] AF,

    /// <summary>
    /// Áland Islands
    /// </summary>
    [XmlEnum("AX")] AX,

    /// <summary>
    /// Albania
    /// </summary>
    [XmlEnum("AL")] AL,

    /// <summary>
    /// Algeria
    /// </summary>
    [XmlEnum("DZ")] DZ,

    /// <summary>
    /// American Samoa
    /// </summary>
    [XmlEnum("AS")] AS,

    /// <summary>
    /// Andorra
    /// </summary>
    [XmlEnum("AD")] AD,

    /// <summary>
    /// Angola
    /// </summary>
    [XmlEnum("AO")] AO,

    /// <summary>
    /// Anguilla
    /// </summary>
    [XmlEnum("AI")] AI,

    /// <summary>
    /// Antarctica
    /// </summary>
    [XmlEnum("AQ")] AQ,

    /// <summary>
    /// Antigua and Barbuda
    /// </summary>
    [XmlEnum("AG")] AG,

    /// <summary>
    /// Argentina
    /// </summary>
    [XmlEnum("AR")] AR,

    /// <summary>
    /// Armenia
    /// </summary>
    [XmlEnum("AM")] AM,

    /// <summary>
    /// Aruba
    /// </summary>
    [XmlEnum("AW")] AW,

    /// <summary>
    /// Australia
    /// </summary>
    [XmlEnum("AU")] AU,

    /// <summary>
    /// Austria
    /// </summary>
    [XmlEnum("AT")] AT,

    /// <summary>
    /// Azerbaijan
    /// </summary>
    [XmlEnum("AZ")] AZ,

    /// <summary>
    /// Bahamas
    /// </summary>
    [XmlEnum("BS")] BS,

    /// <summary>
    /// Bahrain
    /// </summary>
    [XmlEnum("BH")] BH,

    /// <summary>
    /// Bangladesh
    /// </summary>
    [XmlEnum("BD")] BD,

    /// <summary>
    /// Barbados
    /// </summary>
    [XmlEnum("BB")] BB,

    /// <summary>
    /// Belarus
    /// </summary>
    [XmlEnum("BY")] BY,

    /// <summary>
    /// Belgium
    /// </summary>
    [XmlEnum("BE")] BE,

    /// <summary>
    /// Belize
    /// </summary>
    [XmlEnum("BZ")] BZ,

    /// <summary>
    /// Benin
    /// </summary>
    [XmlEnum("BJ")] BJ,

    /// <summary>
    /// Bermuda
    /// </summary>
    [XmlEnum("BM")] BM,

    /// <summary>
    /// Bhutan
    /// </summary>
    [XmlEnum("BT")] BT,

    /// <summary>
    /// Bolivia
    /// </summary>
    [XmlEnum("BO")] BO,

    /// <summary>
    /// Bonaire, Sint Eustatius and Saba
    /// </summary>
    [XmlEnum("BQ")] BQ,

    /// <summary>
    /// Bosnia and Herzegovina
    /// </summary>
    [XmlEnum("BA")] BA,

    /// <summary>
    /// Botswana
    /// </summary>
    [XmlEnum("BW")] BW,

    /// <summary>
    /// Bouvet Island
    /// </summary>
    [XmlEnum("BV")] BV,

    /// <summary>
    /// Brazil
    /// </summary>
    [XmlEnum("BR")] BR,

    /// <summary>
    /// British Indian Ocean Territory
    /// </summary>
    [XmlEnum("IO")] IO,

    /// <summary>
    /// Brunei Darussalam
    /// </summary>
    [XmlEnum("BN")] BN,

    /// <summary>
    /// Bulgaria
    /// </summary>
    [XmlEnum("BG")] BG,

    /// <summary>
    /// Burkina Faso
    /// </summary>
    [XmlEnum("BF")] BF,

    /// <summary>
    /// Burundi
    /// </summary>
    [XmlEnum("BI")] BI,

    /// <summary>
    /// Cambodia
    /// </summary>
    [XmlEnum("KH")] KH,

    /// <summary>
    /// Cameroon
    /// </summary>
    [XmlEnum("CM")] CM,

    /// <summary>
    /// Canada
    /// </summary>
    [XmlEnum("CA")] CA,

    /// <summary>
    /// Cabo Verde
    /// </summary>
    [XmlEnum("CV")] CV,

    /// <summary>
    /// Cayman Islands
    /// </summary>
    [XmlEnum("KY")] KY,

    /// <summary>
    /// Central African Republic
    /// </summary>
    [XmlEnum("CF")] CF,

    /// <summary>
    /// Chad
    /// </summary>
    [XmlEnum("TD")] TD,

    /// <summary>
    /// Chile
    /// </summary>
    [XmlEnum("CL")] CL,

    /// <summary>
    /// China
    /// </summary>
    [XmlEnum("CN")] CN,

    /// <summary>
    /// Christmas Island
    /// </summary>
    [XmlEnum("CX")] CX,

    /// <summary>
    /// Cocos (Keeling) Islands
    /// </summary>
    [XmlEnum("CC")] CC,

    /// <summary>
    /// Colombia
    /// </summary>
    [XmlEnum("CO")] CO,

    /// <summary>
    /// Comoros
    /// </summary>
    [XmlEnum("KM")] KM,

    /// <summary>
    /// Congo
    /// </summary>
    [XmlEnum("CG")] CG,

    /// <summary>
    /// Congo, Democratic Republic of the 
    /// </summary>
    [XmlEnum("CD")] CD,

    /// <summary>
    /// Cook Islands
    /// </summary>
    [XmlEnum("CK")] CK,

    /// <summary>
    /// Costa Rica
    /// </summary>
    [XmlEnum("CR")] CR,

    /// <summary>
    /// Côte d'Ivoire
    /// </summary>
    [XmlEnum("CI")] CI,

    /// <summary>
    /// Croatia
    /// </summary>
    [XmlEnum("HR")] HR,

    /// <summary>
    /// Cuba
    /// </summary>
    [XmlEnum("CU")] CU,

    /// <summary>
    /// Curaçao
    /// </summary>
    [XmlEnum("CW")] CW,

    /// <summary>
    /// Cyprus
    /// </summary>
    [XmlEnum("CY")] CY,

    /// <summary>
    /// Czech Republic
    /// </summary>
    [XmlEnum("CZ")] CZ,

    /// <summary>
    /// Denmark
    /// </summary>
    [XmlEnum("DK")] DK,

    /// <summary>
    /// Djibouti
    /// </summary>
    [XmlEnum("DJ")] DJ,

    /// <summary>
    /// Dominica
    /// </summary>
    [XmlEnum("DM")] DM,

    /// <summary>
    /// Dominican Republic
    /// </summary>
    [XmlEnum("DO")] DO,

    /// <summary>
    /// Ecuador
    /// </summary>
    [XmlEnum("EC")] EC,

    /// <summary>
    /// Egypt
    /// </summary>
    [XmlEnum("EG")] EG,

    /// <summary>
    /// El Salvador
    /// </summary>
    [XmlEnum("SV")] SV,

    /// <summary>
    /// Equatorial Guinea
    /// </summary>
    [XmlEnum("GQ")] GQ,

    /// <summary>
    /// Eritrea
    /// </summary>
    [XmlEnum("ER")] ER,

    /// <summary>
    /// Estonia
    /// </summary>
    [XmlEnum("EE")] EE,

    /// <summary>
    /// Ethiopia
    /// </summary>
    [XmlEnum("ET")] ET,

    /// <summary>
    /// Falkland Islands (Malvinas)
    /// </summary>
    [XmlEnum("FK")] FK,

    /// <summary>
    /// Faroe Islands
    /// </summary>
    [XmlEnum("FO")] FO,

    /// <summary>
    /// Fiji
    /// </summary>
    [XmlEnum("FJ")] FJ,

    /// <summary>
    /// Finland
    /// </summary>
    [XmlEnum("FI")] FI,

    /// <summary>
    /// France
    /// </summary>
    [XmlEnum("FR")] FR,

    /// <summary>
    /// French Guiana
    /// </summary>
    [XmlEnum("GF")] GF,

    /// <summary>
    /// French Polynesia
    /// </summary>
    [XmlEnum("PF")] PF,

    /// <summary>
    /// French Southern Territories
    /// </summary>
    [XmlEnum("TF")] TF,

    /// <summary>
    /// Gabon
    /// </summary>
    [XmlEnum("GA")] GA,

    /// <summary>
    /// Gambia
    /// </summary>
    [XmlEnum("GM")] GM,

    /// <summary>
    /// Georgia
    /// </summary>
    [XmlEnum("GE")] GE,

    /// <summary>
    /// Germany
    /// </summary>
    [XmlEnum("DE")] DE,

    /// <summary>
    /// Ghana
    /// </summary>
    [XmlEnum("GH")] GH,

    /// <summary>
    /// Gibraltar
    /// </summary>
    [XmlEnum("GI")] GI,

    /// <summary>
    /// Greece
    /// </summary>
    [XmlEnum("GR")] GR,

    /// <summary>
    /// Greenland
    /// </summary>
    [XmlEnum("GL")] GL,

    /// <summary>
    /// Grenada
    /// </summary>
    [XmlEnum("GD")] GD,

    /// <summary>
    /// Guadeloupe
    /// </summary>
    [XmlEnum("GP")] GP,

    /// <summary>
    /// Guam
    /// </summary>
    [XmlEnum("GU")] GU,

    /// <summary>
    /// Guatemala
    /// </summary>
    [XmlEnum("GT")] GT,

    /// <summary>
    /// Guernsey
    /// </summary>
    [XmlEnum("GG")] GG,

    /// <summary>
    /// Guinea
    /// </summary>
    [XmlEnum("GN")] GN,

    /// <summary>
    /// Guinea-Bissau
    /// </summary>
    [XmlEnum("GW")] GW,

    /// <summary>
    /// Guyana
    /// </summary>
    [XmlEnum("GY")] GY,

    /// <summary>
    /// Haiti
    /// </summary>
    [XmlEnum("HT")] HT,

    /// <summary>
    /// Heard Island and McDonald Islands
    /// </summary>
    [XmlEnum("HM")] HM,

    /// <summary>
    /// Holy See
    /// </summary>
    [XmlEnum("VA")] VA,

    /// <summary>
    /// Honduras
    /// </summary>
    [XmlEnum("HN")] HN,

    /// <summary>
    /// Hong Kong
    /// </summary>
    [XmlEnum("HK")] HK,

    /// <summary>
    /// Hungary
    /// </summary>
    [XmlEnum("HU")] HU,

    /// <summary>
    /// Iceland
    /// </summary>
    [XmlEnum("IS")] IS,

    /// <summary>
    /// India
    /// </summary>
    [XmlEnum("IN")] IN,

    /// <summary>
    /// Indonesia
    /// </summary>
    [XmlEnum("ID")] ID,

    /// <summary>
    /// Iran, Islamic Republic of
    /// </summary>
    [XmlEnum("IR")] IR,

    /// <summary>
    /// Iraq
    /// </summary>
    [XmlEnum("IQ")] IQ,

    /// <summary>
    /// Ireland
    /// </summary>
    [XmlEnum("IE")] IE,

    /// <summary>
    /// Isle of Man
    /// </summary>
    [XmlEnum("IM")] IM,

    /// <summary>
    /// Israel
    /// </summary>
    [XmlEnum("IL")] IL,

    /// <summary>
    /// Italy
    /// </summary>
    [XmlEnum("IT")] IT,

    /// <summary>
    /// Jamaica
    /// </summary>
    [XmlEnum("JM")] JM,

    /// <summary>
    /// Japan
    /// </summary>
    [XmlEnum("JP")] JP,

    /// <summary>
    /// Jersey
    /// </summary>
    [XmlEnum("JE")] JE,

    /// <summary>
    /// Jordan
    /// </summary>
    [XmlEnum("JO")] JO,

    /// <summary>
    /// Kazakhstan
    /// </summary>
    [XmlEnum("KZ")] KZ,

    /// <summary>
    /// Kenya
    /// </summary>
    [XmlEnum("KE")] KE,

    /// <summary>
    /// Kiribati
    /// </summary>
    [XmlEnum("KI")] KI,

    /// <summary>
    /// Korea, Democratic People's Republic of
    /// </summary>
    [XmlEnum("KP")] KP,

    /// <summary>
    /// Korea, Republic of
    /// </summary>
    [XmlEnum("KR")] KR,

    /// <summary>
    /// Kuwait
    /// </summary>
    [XmlEnum("KW")] KW,

    /// <summary>
    /// Kyrgyzstan
    /// </summary>
    [XmlEnum("KG")] KG,

    /// <summary>
    /// Lao People's Democratic Republic
    /// </summary>
    [XmlEnum("LA")] LA,

    /// <summary>
    /// Latvia
    /// </summary>
    [XmlEnum("LV")] LV,

    /// <summary>
    /// Lebanon
    /// </summary>
    [XmlEnum("LB")] LB,

    /// <summary>
    /// Lesotho
    /// </summary>
    [XmlEnum("LS")] LS,

    /// <summary>
    /// Liberia
    /// </summary>
    [XmlEnum("LR")] LR,

    /// <summary>
    /// Libya
    /// </summary>
    [XmlEnum("LY")] LY,

    /// <summary>
    /// Liechtenstein
    /// </summary>
    [XmlEnum("LI")] LI,

    /// <summary>
    /// Lithuania
    /// </summary>
    [XmlEnum("LT")] LT,

    /// <summary>
    /// Luxembourg
    /// </summary>
    [XmlEnum("LU")] LU,

    /// <summary>
    /// Macao
    /// </summary>
    [XmlEnum("MO")] MO,

    /// <summary>
    /// Macedonia, the former Yugoslav Republic of
    /// </summary>
    [XmlEnum("MK")] MK,

    /// <summary>
    /// Madagascar
    /// </summary>
    [XmlEnum("MG")] MG,

    /// <summary>
    /// Malawi
    /// </summary>
    [XmlEnum("MW")] MW,

    /// <summary>
    /// Malaysia
    /// </summary>
    [XmlEnum("MY")] MY,

    /// <summary>
    /// Maldives
    /// </summary>
    [XmlEnum("MV")] MV,

    /// <summary>
    /// Mali
    /// </summary>
    [XmlEnum("ML")] ML,

    /// <summary>
    /// Malta
    /// </summary>
    [XmlEnum("MT")] MT,

    /// <summary>
    /// Marshall Islands
    /// </summary>
    [XmlEnum("MH")] MH,

    /// <summary>
    /// Martinique
    /// </summary>
    [XmlEnum("MQ")] MQ,

    /// <summary>
    /// Mauritania
    /// </summary>
    [XmlEnum("MR")] MR,

    /// <summary>
    /// Mauritius
    /// </summary>
    [XmlEnum("MU")] MU,

    /// <summary>
    /// Mayotte
    /// </summary>
    [XmlEnum("YT")] YT,

    /// <summary>
    /// Mexico
    /// </summary>
    [XmlEnum("MX")] MX,

    /// <summary>
    /// Micronesia, Federated States of
    /// </summary>
    [XmlEnum("FM")] FM,

    /// <summary>
    /// Moldova, Republic of
    /// </summary>
    [XmlEnum("MD")] MD,

    /// <summary>
    /// Monaco
    /// </summary>
    [XmlEnum("MC")] MC,

    /// <summary>
    /// Mongolia
    /// </summary>
    [XmlEnum("MN")] MN,

    /// <summary>
    /// Montenegro
    /// </summary>
    [XmlEnum("ME")] ME,

    /// <summary>
    /// Montserrat
    /// </summary>
    [XmlEnum("MS")] MS,

    /// <summary>
    /// Morocco
    /// </summary>
    [XmlEnum("MA")] MA,

    /// <summary>
    /// Mozambique
    /// </summary>
    [XmlEnum("MZ")] MZ,

    /// <summary>
    /// Myanmar
    /// </summary>
    [XmlEnum("MM")] MM,

    /// <summary>
    /// Namibia
    /// </summary>
    [XmlEnum("NA")] NA,

    /// <summary>
    /// Nauru
    /// </summary>
    [XmlEnum("NR")] NR,

    /// <summary>
    /// Nepal
    /// </summary>
    [XmlEnum("NP")] NP,

    /// <summary>
    /// Netherlands
    /// </summary>
    [XmlEnum("NL")] NL,

    /// <summary>
    /// New Caledonia
    /// </summary>
    [XmlEnum("NC")] NC,

    /// <summary>
    /// New Zealand
    /// </summary>
    [XmlEnum("NZ")] NZ,

    /// <summary>
    /// Nicaragua
    /// </summary>
    [XmlEnum("NI")] NI,

    /// <summary>
    /// Niger
    /// </summary>
    [XmlEnum("NE")] NE,

    /// <summary>
    /// Nigeria
    /// </summary>
    [XmlEnum("NG")] NG,

    /// <summary>
    /// Niue
    /// </summary>
    [XmlEnum("NU")] NU,

    /// <summary>
    /// Norfolk Island
    /// </summary>
    [XmlEnum("NF")] NF,

    /// <summary>
    /// Northern Mariana Islands
    /// </summary>
    [XmlEnum("MP")] MP,

    /// <summary>
    /// Norway
    /// </summary>
    [XmlEnum("NO")] NO,

    /// <summary>
    /// Oman
    /// </summary>
    [XmlEnum("OM")] OM,

    /// <summary>
    /// Pakistan
    /// </summary>
    [XmlEnum("PK")] PK,

    /// <summary>
    /// Palau
    /// </summary>
    [XmlEnum("PW")] PW,

    /// <summary>
    /// Palestine, State of
    /// </summary>
    [XmlEnum("PS")] PS,

    /// <summary>
    /// Panama
    /// </summary>
    [XmlEnum("PA")] PA,

    /// <summary>
    /// Papua New Guinea
    /// </summary>
    [XmlEnum("PG")] PG,

    /// <summary>
    /// Paraguay
    /// </summary>
    [XmlEnum("PY")] PY,

    /// <summary>
    /// Peru
    /// </summary>
    [XmlEnum("PE")] PE,

    /// <summary>
    /// Philippines
    /// </summary>
    [XmlEnum("PH")] PH,

    /// <summary>
    /// Pitcairn
    /// </summary>
    [XmlEnum("PN")] PN,

    /// <summary>
    /// Poland
    /// </summary>
    [XmlEnum("PL")] PL,

    /// <summary>
    /// Portugal
    /// </summary>
    [XmlEnum("PT")] PT,

    /// <summary>
    /// Puerto Rico
    /// </summary>
    [XmlEnum("PR")] PR,

    /// <summary>
    /// Qatar
    /// </summary>
    [XmlEnum("QA")] QA,

    /// <summary>
    /// Réunion
    /// </summary>
    [XmlEnum("RE")] RE,

    /// <summary>
    /// Romania
    /// </summary>
    [XmlEnum("RO")] RO,

    /// <summary>
    /// Russian Federation
    /// </summary>
    [XmlEnum("RU")] RU,

    /// <summary>
    /// Rwanda
    /// </summary>
    [XmlEnum("RW")] RW,

    /// <summary>
    /// Saint Barthélemy
    /// </summary>
    [XmlEnum("BL")] BL,

    /// <summary>
    /// Saint Helena, Ascension and Tristan da Cunha
    /// </summary>
    [XmlEnum("SH")] SH,

    /// <summary>
    /// Saint Kitts and Nevis
    /// </summary>
    [XmlEnum("KN")] KN,

    /// <summary>
    /// Saint Lucia
    /// </summary>
    [XmlEnum("LC")] LC,

    /// <summary>
    /// Saint Martin (French part)
    /// </summary>
    [XmlEnum("MF")] MF,

    /// <summary>
    /// Saint Pierre and Miquelon
    /// </summary>
    [XmlEnum("PM")] PM,

    /// <summary>
    /// Saint Vincent and the Grenadines
    /// </summary>
    [XmlEnum("VC")] VC,

    /// <summary>
    /// Samoa
    /// </summary>
    [XmlEnum("WS")] WS,

    /// <summary>
    /// San Marino
    /// </summary>
    [XmlEnum("SM")] SM,

    /// <summary>
    /// Sao Tome and Principe
    /// </summary>
    [XmlEnum("ST")] ST,

    /// <summary>
    /// Saudi Arabia
    /// </summary>
    [XmlEnum("SA")] SA,

    /// <summary>
    /// Senegal
    /// </summary>
    [XmlEnum("SN")] SN,

    /// <summary>
    /// Serbia
    /// </summary>
    [XmlEnum("RS")] RS,

    /// <summary>
    /// Seychelles
    /// </summary>
    [XmlEnum("SC")] SC,

    /// <summary>
    /// Sierra Leone
    /// </summary>
    [XmlEnum("SL")] SL,

    /// <summary>
    /// Singapore
    /// </summary>
    [XmlEnum("SG")] SG,

    /// <summary>
    /// Sint Maarten (Dutch part)
    /// </summary>
    [XmlEnum("SX")] SX,

    /// <summary>
    /// Slovakia
    /// </summary>
    [XmlEnum("SK")] SK,

    /// <summary>
    /// Slovenia
    /// </summary>
    [XmlEnum("SI")] SI,

    /// <summary>
    /// Solomon Islands
    /// </summary>
    [XmlEnum("SB")] SB,

    /// <summary>
    /// Somalia
    /// </summary>
    [XmlEnum("SO")] SO,

    /// <summary>
    /// South Africa
    /// </summary>
    [XmlEnum("ZA")] ZA,

    /// <summary>
    /// South Georgia and the South Sandwich Islands
    /// </summary>
    [XmlEnum("GS")] GS,

    /// <summary>
    /// South Sudan
    /// </summary>
    [XmlEnum("SS")] SS,

    /// <summary>
    /// Spain
    /// </summary>
    [XmlEnum("ES")] ES,

    /// <summary>
    /// Sri Lanka
    /// </summary>
    [XmlEnum("LK")] LK,

    /// <summary>
    /// Sudan
    /// </summary>
    [XmlEnum("SD")] SD,

    /// <summary>
    /// Suriname
    /// </summary>
    [XmlEnum("SR")] SR,

    /// <summary>
    /// Svalbard and Jan Mayen
    /// </summary>
    [XmlEnum("SJ")] SJ,

    /// <summary>
    /// Swaziland
    /// </summary>
    [XmlEnum("SZ")] SZ,

    /// <summary>
    /// Sweden
    /// </summary>
    [XmlEnum("SE")] SE,

    /// <summary>
    /// Switzerland
    /// </summary>
    [XmlEnum("CH")] CH,

    /// <summary>
    /// Syrian Arab Republic
    /// </summary>
    [XmlEnum("SY")] SY,

    /// <summary>
    /// Taiwan, Province of China
    /// </summary>
    [XmlEnum("TW")] TW,

    /// <summary>
    /// Tajikistan
    /// </summary>
    [XmlEnum("TJ")] TJ,

    /// <summary>
    /// Tanzania, United Republic of
    /// </summary>
    [XmlEnum("TZ")] TZ,

    /// <summary>
    /// Thailand
    /// </summary>
    [XmlEnum("TH")] TH,

    /// <summary>
    /// Timor-Leste
    /// </summary>
    [XmlEnum("TL")] TL,

    /// <summary>
    /// Togo
    /// </summary>
    [XmlEnum("TG")] TG,

    /// <summary>
    /// Tokelau
    /// </summary>
    [XmlEnum("TK")] TK,

    /// <summary>
    /// Tonga
    /// </summary>
    [XmlEnum("TO")] TO,

    /// <summary>
    /// Trinidad and Tobago
    /// </summary>
    [XmlEnum("TT")] TT,

    /// <summary>
    /// Tunisia
    /// </summary>
    [XmlEnum("TN")] TN,

    /// <summary>
    /// Turkey
    /// </summary>
    [XmlEnum("TR")] TR,

    /// <summary>
    /// Turkmenistan
    /// </summary>
    [XmlEnum("TM")] TM,

    /// <summary>
    /// Turks and Caicos Islands
    /// </summary>
    [XmlEnum("TC")] TC,

    /// <summary>
    /// Tuvalu
    /// </summary>
    [XmlEnum("TV")] TV,

    /// <summary>
    /// Uganda
    /// </summary>
    [XmlEnum("UG")] UG,

    /// <summary>
    /// Ukraine
    /// </summary>
    [XmlEnum("UA")] UA,

    /// <summary>
    /// United Arab Emirates
    /// </summary>
    [XmlEnum("AE")] AE,

    /// <summary>
    /// United Kingdom of Great Britain and Northern Ireland
    /// </summary>
    [XmlEnum("GB")] GB,

    /// <summary>
    /// United States of America
    /// </summary>
    [XmlEnum("US")] US,

    /// <summary>
    /// United States Minor Outlying Islands
    /// </summary>
    [XmlEnum("UM")] UM,

    /// <summary>
    /// Uruguay
    /// </summary>
    [XmlEnum("UY")] UY,

    /// <summary>
    /// Uzbekistan
    /// </summary>
    [XmlEnum("UZ")] UZ,

    /// <summary>
    /// Vanuatu
    /// </summary>
    [XmlEnum("VU")] VU,

    /// <summary>
    /// Venezuela, Bolivarian Republic of
    /// </summary>
    [XmlEnum("VE")] VE,

    /// <summary>
    /// Viet Nam
    /// </summary>
    [XmlEnum("VN")] VN,

    /// <summary>
    /// Virgin Islands, British
    /// </summary>
    [XmlEnum("VG")] VG,

    /// <summary>
    /// Virgin Islands, U.S.
    /// </summary>
    [XmlEnum("VI")] VI,

    /// <summary>
    /// Wallis and Futuna
    /// </summary>
    [XmlEnum("WF")] WF,

    /// <summary>
    /// Western Sahara
    /// </summary>
    [XmlEnum("EH")] EH,

    /// <summary>
    /// Yemen
    /// </summary>
    [XmlEnum("YE")] YE,

    /// <summary>
    /// Zambia
    /// </summary>
    [XmlEnum("ZM")] ZM,

    /// <summary>
    /// Zimbabwe
    /// </summary>
    [XmlEnum("ZW")] ZW,

    /// <summary>
    /// "X5" - "Кіпрський орган управління"
    /// </summary>
    [XmlEnum("X5")] X5,

    /// <summary>
    /// "XK" - "Косово (Косовський регіон)"
    /// </summary>
    [XmlEnum("XK")] XK,

    /// <summary>
    /// "XX" - "Користувацький код"
    /// </summary>
    [XmlEnum("XX")] XX,

    /// <summary>
    /// "QS" - "Ворог"
    /// </summary>
    [XmlEnum("QS")] QS
}
