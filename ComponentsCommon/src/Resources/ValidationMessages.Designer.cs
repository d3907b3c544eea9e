namespace ComponentsCommon.Resources {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически с помощью StronglyTypedResourceBuilder
    // класс с помощью таких средств, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ValidationMessages {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ValidationMessages() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ComponentsCommon.Resources.ValidationMessages", typeof(ValidationMessages).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У вас немає права на цю дію..
        /// </summary>
        public static string AccessDenied {
            get {
                return ResourceManager.GetString("AccessDenied", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сталася невідома помилка..
        /// </summary>
        public static string DefaultError {
            get {
                return ResourceManager.GetString("DefaultError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операція успішно завершена..
        /// </summary>
        public static string DefaultSuccess {
            get {
                return ResourceManager.GetString("DefaultSuccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логін {0} вже зайнятий..
        /// </summary>
        public static string DuplicateUserName {
            get {
                return ResourceManager.GetString("DuplicateUserName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату ЄДРПОУ або РНОКПП.
        /// </summary>
        public static string EdrpouRnokppRegexAttribute {
            get {
                return ResourceManager.GetString("EdrpouRnokppRegexAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату електронної пошти..
        /// </summary>
        public static string EmailAddressAttribute {
            get {
                return ResourceManager.GetString("EmailAddressAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату {1}..
        /// </summary>
        public static string FieldIncorrFormat {
            get {
                return ResourceManager.GetString("FieldIncorrFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату..
        /// </summary>
        public static string FieldIncorrType {
            get {
                return ResourceManager.GetString("FieldIncorrType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальна довжина поля {0} = {1}..
        /// </summary>
        public static string FieldMaxLength {
            get {
                return ResourceManager.GetString("FieldMaxLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальне значення поля {0} = {1}..
        /// </summary>
        public static string FieldMaxValue {
            get {
                return ResourceManager.GetString("FieldMaxValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мінімальна довжина поля {0} = {1}..
        /// </summary>
        public static string FieldMinLength {
            get {
                return ResourceManager.GetString("FieldMinLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мінімальне значення поля {0} = {1}..
        /// </summary>
        public static string FieldMinValue {
            get {
                return ResourceManager.GetString("FieldMinValue", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має бути датою..
        /// </summary>
        public static string FieldMustBeDate {
            get {
                return ResourceManager.GetString("FieldMustBeDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має бути email-адресою. .
        /// </summary>
        public static string FieldMustBeEmail {
            get {
                return ResourceManager.GetString("FieldMustBeEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має бути числом. .
        /// </summary>
        public static string FieldMustBeNumeric {
            get {
                return ResourceManager.GetString("FieldMustBeNumeric", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має бути унікальним..
        /// </summary>
        public static string FieldMustBeUnique {
            get {
                return ResourceManager.GetString("FieldMustBeUnique", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} і {1} повинні співпадати..
        /// </summary>
        public static string FieldMustMatch {
            get {
                return ResourceManager.GetString("FieldMustMatch", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} має значення від {1} до {2}.
        /// </summary>
        public static string FieldRange {
            get {
                return ResourceManager.GetString("FieldRange", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Довжина поля {0} від {1} до {2} символів..
        /// </summary>
        public static string FieldRangeLength {
            get {
                return ResourceManager.GetString("FieldRangeLength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл пустий..
        /// </summary>
        public static string FileEmptySize {
            get {
                return ResourceManager.GetString("FileEmptySize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл {0} имеет недопустимое расширение {1}. Разрешены только {2}..
        /// </summary>
        public static string FileExtension {
            get {
                return ResourceManager.GetString("FileExtension", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл "{0}" має розмір більше {1}..
        /// </summary>
        public static string FileMaxSize {
            get {
                return ResourceManager.GetString("FileMaxSize", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файл{0} має розширення, що не співпадає із переліком допустимих розширень {1}..
        /// </summary>
        public static string FileTypeAttribute {
            get {
                return ResourceManager.GetString("FileTypeAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Невірні вхідні параметри..
        /// </summary>
        public static string InvalidInputParameters {
            get {
                return ResourceManager.GetString("InvalidInputParameters", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логін {0} вже зайнятий..
        /// </summary>
        public static string LoginAlreadyAssociated {
            get {
                return ResourceManager.GetString("LoginAlreadyAssociated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Максимальна довжина поля {0} не більше {1} символів..
        /// </summary>
        public static string MaxLengthAttribute {
            get {
                return ResourceManager.GetString("MaxLengthAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мінімальна довжина поля {0} не менше {1} символів..
        /// </summary>
        public static string MinLengthAttribute {
            get {
                return ResourceManager.GetString("MinLengthAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вам не дозволено викликати метод AddAsync..
        /// </summary>
        public static string NoAddAccess {
            get {
                return ResourceManager.GetString("NoAddAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вам не дозволено викликати метод DeleteAsync..
        /// </summary>
        public static string NoDeleteAccess {
            get {
                return ResourceManager.GetString("NoDeleteAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запис не знайдено..
        /// </summary>
        public static string NotFound {
            get {
                return ResourceManager.GetString("NotFound", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Операція скасована користувачем..
        /// </summary>
        public static string OperationCanceled {
            get {
                return ResourceManager.GetString("OperationCanceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль занадто простий..
        /// </summary>
        public static string PasswordIsEasy {
            get {
                return ResourceManager.GetString("PasswordIsEasy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неправильний логін або пароль..
        /// </summary>
        public static string PasswordMismatch {
            get {
                return ResourceManager.GetString("PasswordMismatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль має містити хоча б одну цифру («0»-«9»)..
        /// </summary>
        public static string PasswordRequireDigit {
            get {
                return ResourceManager.GetString("PasswordRequireDigit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль має містити хоча б одну маленьку літеру («a»-«z»)..
        /// </summary>
        public static string PasswordRequireLower {
            get {
                return ResourceManager.GetString("PasswordRequireLower", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль має містити хоча б один спеціальний символ [&apos;a-zA-Z0-9&apos;]..
        /// </summary>
        public static string PasswordRequireNonLetterOrDigit {
            get {
                return ResourceManager.GetString("PasswordRequireNonLetterOrDigit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль має містити хоча б одну велику літеру («A»-«Z»)..
        /// </summary>
        public static string PasswordRequireUpper {
            get {
                return ResourceManager.GetString("PasswordRequireUpper", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Паролі не співпадають..
        /// </summary>
        public static string PasswordsDoNotMatch {
            get {
                return ResourceManager.GetString("PasswordsDoNotMatch", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Довжина паролю має бути щонайменше {0}..
        /// </summary>
        public static string PasswordTooShort {
            get {
                return ResourceManager.GetString("PasswordTooShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Такий пароль не пропускається..
        /// </summary>
        public static string PasswordUsedBefore {
            get {
                return ResourceManager.GetString("PasswordUsedBefore", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для продовження роботи Вам необхідно прийняти умови політики конфіденційності..
        /// </summary>
        public static string PrivatePolicyNotAccepted {
            get {
                return ResourceManager.GetString("PrivatePolicyNotAccepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Властивість {0} є обов&apos;язковою для заповнення..
        /// </summary>
        public static string PropertyValueRequired {
            get {
                return ResourceManager.GetString("PropertyValueRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має бути між {1} і {2}..
        /// </summary>
        public static string RangeAttribute {
            get {
                return ResourceManager.GetString("RangeAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на У вас немає права на створення, зміну або видалення інформації на цій сторінці..
        /// </summary>
        public static string ReadOnlyAccess {
            get {
                return ResourceManager.GetString("ReadOnlyAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату..
        /// </summary>
        public static string RegularExpressionAttribute {
            get {
                return ResourceManager.GetString("RegularExpressionAttribute", resourceCulture);
            }
        }

        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} є обов&apos;язковим..
        /// </summary>
        public static string RequiredAttribute {
            get {
                return ResourceManager.GetString("RequiredAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле {0} не відповідає формату РНОКПП..
        /// </summary>
        public static string RnokppRegexAttribute {
            get {
                return ResourceManager.GetString("RnokppRegexAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Помилка у відповіді. Відсутні необхідні тег(и) &quot;signature&quot; або &quot;signed-xml&quot;..
        /// </summary>
        public static string SignatureError {
            get {
                return ResourceManager.GetString("SignatureError", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на {0} має містити між {2} та {1} символів..
        /// </summary>
        public static string StringLengthAttribute {
            get {
                return ResourceManager.GetString("StringLengthAttribute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль має відповідати формату {0}..
        /// </summary>
        public static string UserPasswordAttribute {
            get {
                return ResourceManager.GetString("UserPasswordAttribute", resourceCulture);
            }
        }
    }
}
