/*
 * Preset validation attributes for Edrpou/Rnokpp identifier fields. The length rule allows 8 to 10
 * characters, and the default pattern accepts 5 to 10 digits or two listed uppercase Cyrillic
 * letters followed by six digits. Both take their messages from the localized base attributes.
 */
using ComponentsCommon.Resources;

namespace ComponentsCommon.Utility
{
    public class EdrpouRnokppLengthAttribute : StringLengthLocalizedAttribute
    {
        public EdrpouRnokppLengthAttribute() : base(10)
        {
            // Two letters plus six digits is exactly 8 characters, so that form meets the minimum.
            // When both attributes are applied, digit-only values of 5 to 7 characters match the
            // pattern but fail this length.
            MinimumLength = 8;
        }

    }

    public class EdrpouRnokppRegexAttribute : RegexLocalizedAttribute
    {
        /// <summary>
        /// Если абонент - ЮЛ/ФОП, должны быть цифры:
        /// Если абонент - ФЛ, две буквы и шесть цифр.
        /// В паттерне: 
        /// 5-10 - это 5 для ИПН
        /// 8 - ЄДРПОУ
        /// 10 - для РНОКПП (зараз він під заборону підпадає, але поки що валідно він буде - ми ніде його навіть показувати краще не будемо, тільки назад повертати)
        /// 8 - для паспортів громадян України, які не мають РНОКПП.
        /// </summary>
        public EdrpouRnokppRegexAttribute([System.Diagnostics.CodeAnalysis.StringSyntax("Regex")] string pattern = @"^([0-9]{5,10}|[АБВГДЕЄЖЗИІКЛМНОПРСТУФХЦЧШЩЮЯ]{2}[0-9]{6})$") : base(pattern)
        {
        }
    }
}
