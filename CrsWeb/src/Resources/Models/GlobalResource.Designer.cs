namespace CrsWeb.Resources.Models {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и пр.
    /// </summary>
    // Этот класс создан автоматически с помощью StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class GlobalResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal GlobalResource() {
        }
        
        /// <summary>
        ///   Возврат кэшированного экземпляра ResourceManager, использованного этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CrsWeb.Resources.Models.GlobalResource", typeof(GlobalResource).Assembly);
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
        ///   Ищет локализованную строку, похожую на Двухфакторная.
        /// </summary>
        public static string _2fa {
            get {
                return ResourceManager.GetString("2fa", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на О нашей компании.
        /// </summary>
        public static string aboutBratavex {
            get {
                return ResourceManager.GetString("aboutBratavex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Одобрен.
        /// </summary>
        public static string accepted {
            get {
                return ResourceManager.GetString("accepted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Соглашаюсь с правилами и порядком обработки персональных данных.
        /// </summary>
        public static string acceptPrivatePolicyLinkText {
            get {
                return ResourceManager.GetString("acceptPrivatePolicyLinkText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку с согласием на обработку, использование и передачу третьим лицам персональных данных.
        /// </summary>
        public static string acceptPrivatePolicyText {
            get {
                return ResourceManager.GetString("acceptPrivatePolicyText", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ.
        /// </summary>
        public static string access {
            get {
                return ResourceManager.GetString("access", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Токен доступа.
        /// </summary>
        public static string accessToken {
            get {
                return ResourceManager.GetString("accessToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Учетная запись.
        /// </summary>
        public static string account {
            get {
                return ResourceManager.GetString("account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Счетов.
        /// </summary>
        public static string accounts {
            get {
                return ResourceManager.GetString("accounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ознакомлен.
        /// </summary>
        public static string acquainted {
            get {
                return ResourceManager.GetString("acquainted", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активация.
        /// </summary>
        public static string activation {
            get {
                return ResourceManager.GetString("activation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Активных пользователей.
        /// </summary>
        public static string ActiveUsers {
            get {
                return ResourceManager.GetString("ActiveUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить документ в папку.
        /// </summary>
        public static string addDocToClassif {
            get {
                return ResourceManager.GetString("addDocToClassif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на дополнение.
        /// </summary>
        public static string addition {
            get {
                return ResourceManager.GetString("addition", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доп. данные.
        /// </summary>
        public static string additionalData {
            get {
                return ResourceManager.GetString("additionalData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дополнительно.
        /// </summary>
        public static string additionally {
            get {
                return ResourceManager.GetString("additionally", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить организацию.
        /// </summary>
        public static string addOrg {
            get {
                return ResourceManager.GetString("addOrg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Адрес.
        /// </summary>
        public static string address {
            get {
                return ResourceManager.GetString("address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Добавить SMS провайдер.
        /// </summary>
        public static string addSMSProvider {
            get {
                return ResourceManager.GetString("addSMSProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Администрирование.
        /// </summary>
        public static string administration {
            get {
                return ResourceManager.GetString("administration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль администратора.
        /// </summary>
        public static string adminPassword {
            get {
                return ResourceManager.GetString("adminPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Преимущества.
        /// </summary>
        public static string advantages {
            get {
                return ResourceManager.GetString("advantages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Договор подписан со следующего сертификата.
        /// </summary>
        public static string AgreementSignedByTheFollowingCertificate {
            get {
                return ResourceManager.GetString("AgreementSignedByTheFollowingCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все.
        /// </summary>
        public static string all {
            get {
                return ResourceManager.GetString("all", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все столбцы.
        /// </summary>
        public static string allColumns {
            get {
                return ResourceManager.GetString("allColumns", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все поля.
        /// </summary>
        public static string allFields {
            get {
                return ResourceManager.GetString("allFields", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Все файлы архива.
        /// </summary>
        public static string allFilesInArchive {
            get {
                return ResourceManager.GetString("allFilesInArchive", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на И.
        /// </summary>
        public static string and {
            get {
                return ResourceManager.GetString("and", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новое.
        /// </summary>
        public static string aNew {
            get {
                return ResourceManager.GetString("aNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вопрос-ответ.
        /// </summary>
        public static string ansAndQues {
            get {
                return ResourceManager.GetString("ansAndQues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на API.
        /// </summary>
        public static string api {
            get {
                return ResourceManager.GetString("api", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Назначения платежа.
        /// </summary>
        public static string appointment {
            get {
                return ResourceManager.GetString("appointment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заявки на согласование товаров.
        /// </summary>
        public static string approvementDocs {
            get {
                return ResourceManager.GetString("approvementDocs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Область.
        /// </summary>
        public static string area {
            get {
                return ResourceManager.GetString("area", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Задолженность.
        /// </summary>
        public static string arrears {
            get {
                return ResourceManager.GetString("arrears", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Артикул.
        /// </summary>
        public static string article {
            get {
                return ResourceManager.GetString("article", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вложения.
        /// </summary>
        public static string atachments {
            get {
                return ResourceManager.GetString("atachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вложения документа.
        /// </summary>
        public static string attachmentsOfDoc {
            get {
                return ResourceManager.GetString("attachmentsOfDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание.
        /// </summary>
        public static string attention {
            get {
                return ResourceManager.GetString("attention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полномочия.
        /// </summary>
        public static string authorization {
            get {
                return ResourceManager.GetString("authorization", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Автосоздан.
        /// </summary>
        public static string autoCreated {
            get {
                return ResourceManager.GetString("autoCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Банк.
        /// </summary>
        public static string bank {
            get {
                return ResourceManager.GetString("bank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Баннеры.
        /// </summary>
        public static string banners {
            get {
                return ResourceManager.GetString("banners", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стать партнером.
        /// </summary>
        public static string becomePartner {
            get {
                return ResourceManager.GetString("becomePartner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата рождения.
        /// </summary>
        public static string birthDate {
            get {
                return ResourceManager.GetString("birthDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ к блankам.
        /// </summary>
        public static string blanksAccess {
            get {
                return ResourceManager.GetString("blanksAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Блог.
        /// </summary>
        public static string blog {
            get {
                return ResourceManager.GetString("blog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Книга.
        /// </summary>
        public static string book {
            get {
                return ResourceManager.GetString("book", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Бюджетный счет.
        /// </summary>
        public static string budgetAccount {
            get {
                return ResourceManager.GetString("budgetAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Помощь бухгалтера.
        /// </summary>
        public static string buhHelp {
            get {
                return ResourceManager.GetString("buhHelp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплатить.
        /// </summary>
        public static string buy {
            get {
                return ResourceManager.GetString("buy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Календарь.
        /// </summary>
        public static string calendar {
            get {
                return ResourceManager.GetString("calendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отменен.
        /// </summary>
        public static string canceled {
            get {
                return ResourceManager.GetString("canceled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер карты.
        /// </summary>
        public static string cardCode {
            get {
                return ResourceManager.GetString("cardCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Форма оплаты.
        /// </summary>
        public static string cashForm {
            get {
                return ResourceManager.GetString("cashForm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кассир.
        /// </summary>
        public static string cashier {
            get {
                return ResourceManager.GetString("cashier", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Касса.
        /// </summary>
        public static string cashRegister {
            get {
                return ResourceManager.GetString("cashRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификат.
        /// </summary>
        public static string cert {
            get {
                return ResourceManager.GetString("cert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата начала действия сертификата.
        /// </summary>
        public static string certificateBeginDate {
            get {
                return ResourceManager.GetString("certificateBeginDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата окончания действия сертификата.
        /// </summary>
        public static string certificateExpirationDate {
            get {
                return ResourceManager.GetString("certificateExpirationDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип сертификата.
        /// </summary>
        public static string certificateType {
            get {
                return ResourceManager.GetString("certificateType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сертификаты.
        /// </summary>
        public static string certList {
            get {
                return ResourceManager.GetString("certList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запрос на сертификат.
        /// </summary>
        public static string certReq {
            get {
                return ResourceManager.GetString("certReq", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменить E-mail.
        /// </summary>
        public static string changeEmail {
            get {
                return ResourceManager.GetString("changeEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменить пароль.
        /// </summary>
        public static string changePassword {
            get {
                return ResourceManager.GetString("changePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Изменить телефон.
        /// </summary>
        public static string changePhone {
            get {
                return ResourceManager.GetString("changePhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена пароля выполнена.
        /// </summary>
        public static string changingThePassword {
            get {
                return ResourceManager.GetString("changingThePassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ЕРПУ.
        /// </summary>
        public static string charcode {
            get {
                return ResourceManager.GetString("charcode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начислено на удержания.
        /// </summary>
        public static string chargedReduced {
            get {
                return ResourceManager.GetString("chargedReduced", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверить лицензию.
        /// </summary>
        public static string checkLicense {
            get {
                return ResourceManager.GetString("checkLicense", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверено.
        /// </summary>
        public static string checkOk {
            get {
                return ResourceManager.GetString("checkOk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверить на сброс (обнуление).
        /// </summary>
        public static string checkReset {
            get {
                return ResourceManager.GetString("checkReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор периода.
        /// </summary>
        public static string choiceOfPeriod {
            get {
                return ResourceManager.GetString("choiceOfPeriod", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Район города.
        /// </summary>
        public static string cityDistrict {
            get {
                return ResourceManager.GetString("cityDistrict", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        public static string code {
            get {
                return ResourceManager.GetString("code", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код УКТЗЕД.
        /// </summary>
        public static string codeUKTZED {
            get {
                return ResourceManager.GetString("codeUKTZED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие.
        /// </summary>
        public static string common {
            get {
                return ResourceManager.GetString("common", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полная очистка.
        /// </summary>
        public static string completeCleaning {
            get {
                return ResourceManager.GetString("completeCleaning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтвердить E-mail.
        /// </summary>
        public static string confirmEmail {
            get {
                return ResourceManager.GetString("confirmEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтвердить новый пароль.
        /// </summary>
        public static string confirmNewPassword {
            get {
                return ResourceManager.GetString("confirmNewPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтвердите пароль.
        /// </summary>
        public static string confirmPassword {
            get {
                return ResourceManager.GetString("confirmPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подтверждение регистрации.
        /// </summary>
        public static string confirmRegistration {
            get {
                return ResourceManager.GetString("confirmRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключенный устройства.
        /// </summary>
        public static string connectedDevices {
            get {
                return ResourceManager.GetString("connectedDevices", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контакт.
        /// </summary>
        public static string contact {
            get {
                return ResourceManager.GetString("contact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контактный телефон.
        /// </summary>
        public static string contactPhone {
            get {
                return ResourceManager.GetString("contactPhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контакты:  Единая служба технической поддержки пользователей по вопросам философии ГНА.
        /// </summary>
        public static string contacts {
            get {
                return ResourceManager.GetString("contacts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контейнер.
        /// </summary>
        public static string container {
            get {
                return ResourceManager.GetString("container", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Содержание.
        /// </summary>
        public static string content {
            get {
                return ResourceManager.GetString("content", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление содержанием.
        /// </summary>
        public static string contentManagement {
            get {
                return ResourceManager.GetString("contentManagement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продолжить.
        /// </summary>
        public static string continues {
            get {
                return ResourceManager.GetString("continues", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Договора.
        /// </summary>
        public static string contracts {
            get {
                return ResourceManager.GetString("contracts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Страна.
        /// </summary>
        public static string country {
            get {
                return ResourceManager.GetString("country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создан.
        /// </summary>
        public static string created {
            get {
                return ResourceManager.GetString("created", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Создать пользователя.
        /// </summary>
        public static string createUser {
            get {
                return ResourceManager.GetString("createUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата.
        /// </summary>
        public static string date {
            get {
                return ResourceManager.GetString("date", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата начала действия.
        /// </summary>
        public static string dateBeg {
            get {
                return ResourceManager.GetString("dateBeg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата окончания действия.
        /// </summary>
        public static string dateEnd {
            get {
                return ResourceManager.GetString("dateEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Время создания.
        /// </summary>
        public static string dateTime {
            get {
                return ResourceManager.GetString("dateTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Карта дилера.
        /// </summary>
        public static string dealerCard {
            get {
                return ResourceManager.GetString("dealerCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выплаты в соответствии с дилерской сетью.
        /// </summary>
        public static string dealerNetwork {
            get {
                return ResourceManager.GetString("dealerNetwork", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дилеры.
        /// </summary>
        public static string dealers {
            get {
                return ResourceManager.GetString("dealers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дилерский админ.
        /// </summary>
        public static string dealersAdmin {
            get {
                return ResourceManager.GetString("dealersAdmin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основная роль.
        /// </summary>
        public static string defaultRole {
            get {
                return ResourceManager.GetString("defaultRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удаленные файлы.
        /// </summary>
        public static string deletedFiles {
            get {
                return ResourceManager.GetString("deletedFiles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Удалить папку и все что в ней (файлы и папки).
        /// </summary>
        public static string delFolder {
            get {
                return ResourceManager.GetString("delFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вы находитесь в режиме демо-доступа к данной организации! Демо доступ Вы можете использовать только в течении 10 минут. Лимит использования демо доступом: в системе &quot;Налоговый аудит&quot; - 10 проверок, в &quot;Календаре&quot; - 100 кликов, в системе &quot;Договора&quot; неограничено. По истечении 10 минут демо доступ к данной организации будет отключен, демо-режим отключен, а так же в течении 72 часов нельзя будет использовать демо-доступ к данной организации даже если Вы будете восстанавливать пароль.
        ///
        ///По основным тарифам доступ индивидуальный в течении 24 часов и лимиты так же условно выделяются каждому пользователю в пределах тарифа.
        ///
        ///Если хотите ознакомиться с функционалом платных тарифов, то можно войти в свои организации и систе [остальной текст файла обрезан]&quot;;.
        /// </summary>
        public static string demoInfo {
            get {
                return ResourceManager.GetString("demoInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Демо.
        /// </summary>
        public static string demoMode {
            get {
                return ResourceManager.GetString("demoMode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на &quot;Демо&quot;.
        /// </summary>
        public static string demoOrgName {
            get {
                return ResourceManager.GetString("demoOrgName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отдел.
        /// </summary>
        public static string department {
            get {
                return ResourceManager.GetString("department", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Устройство.
        /// </summary>
        public static string device {
            get {
                return ResourceManager.GetString("device", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цифравая подпись.
        /// </summary>
        public static string digitalSignature {
            get {
                return ResourceManager.GetString("digitalSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Направление.
        /// </summary>
        public static string direction {
            get {
                return ResourceManager.GetString("direction", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заблокирован.
        /// </summary>
        public static string disabled {
            get {
                return ResourceManager.GetString("disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отключить вход по ключу.
        /// </summary>
        public static string disableKeyLogin {
            get {
                return ResourceManager.GetString("disableKeyLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дисконт.
        /// </summary>
        public static string discount {
            get {
                return ResourceManager.GetString("discount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код документа.
        /// </summary>
        public static string docCode {
            get {
                return ResourceManager.GetString("docCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата документа.
        /// </summary>
        public static string docDate {
            get {
                return ResourceManager.GetString("docDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документ.
        /// </summary>
        public static string docName {
            get {
                return ResourceManager.GetString("docName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на договор,заявка,доверенность,меморандум № .
        /// </summary>
        public static string docNum {
            get {
                return ResourceManager.GetString("docNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер документа.
        /// </summary>
        public static string docNumber {
            get {
                return ResourceManager.GetString("docNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип документа.
        /// </summary>
        public static string docType {
            get {
                return ResourceManager.GetString("docType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документы.
        /// </summary>
        public static string documents {
            get {
                return ResourceManager.GetString("documents", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не используется.
        /// </summary>
        public static string dontUse {
            get {
                return ResourceManager.GetString("dontUse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Скачать.
        /// </summary>
        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата наклданной.
        /// </summary>
        public static string dtNak {
            get {
                return ResourceManager.GetString("dtNak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Хозяйствующие субъекты.
        /// </summary>
        public static string economicUnits {
            get {
                return ResourceManager.GetString("economicUnits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактировать папку.
        /// </summary>
        public static string editFolder {
            get {
                return ResourceManager.GetString("editFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактировать роль.
        /// </summary>
        public static string editRole {
            get {
                return ResourceManager.GetString("editRole", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование СМС провайдера.
        /// </summary>
        public static string editSMSProvider {
            get {
                return ResourceManager.GetString("editSMSProvider", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПРОГРАММА УЧЕТА ДОГОВОРОВ.
        /// </summary>
        public static string Edo {
            get {
                return ResourceManager.GetString("Edo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на EДРПОУ.
        /// </summary>
        public static string edpnou {
            get {
                return ResourceManager.GetString("edpnou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Edrpou.
        /// </summary>
        public static string Edrpou {
            get {
                return ResourceManager.GetString("Edrpou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поле должно соответствовать шаблону ^\d{8,}$.
        /// </summary>
        public static string EdrpouRules {
            get {
                return ResourceManager.GetString("EdrpouRules", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на E-mail.
        /// </summary>
        public static string email {
            get {
                return ResourceManager.GetString("email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Почта подтверждена.
        /// </summary>
        public static string emailConfirmed {
            get {
                return ResourceManager.GetString("emailConfirmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановление пароля. Для восстановления пароля перейдите по ссылке.
        /// </summary>
        public static string emailPassRecover {
            get {
                return ResourceManager.GetString("emailPassRecover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сотрудник.
        /// </summary>
        public static string employee {
            get {
                return ResourceManager.GetString("employee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователи в подключенных организациях.
        /// </summary>
        public static string EngagedUsers {
            get {
                return ResourceManager.GetString("EngagedUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите код.
        /// </summary>
        public static string enterCode {
            get {
                return ResourceManager.GetString("enterCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите ЕДРПОУ.
        /// </summary>
        public static string enterEdrpou {
            get {
                return ResourceManager.GetString("enterEdrpou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите адрес электронной почты.
        /// </summary>
        public static string enterMail {
            get {
                return ResourceManager.GetString("enterMail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите пароль.
        /// </summary>
        public static string enterPass {
            get {
                return ResourceManager.GetString("enterPass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предприятие.
        /// </summary>
        public static string enterprise {
            get {
                return ResourceManager.GetString("enterprise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите название роли.
        /// </summary>
        public static string enterRoleName {
            get {
                return ResourceManager.GetString("enterRoleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ВОЙТИ В СИСТЕМУ.
        /// </summary>
        public static string enterSystem {
            get {
                return ResourceManager.GetString("enterSystem", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите код подтверждения.
        /// </summary>
        public static string enterVerificationCode {
            get {
                return ResourceManager.GetString("enterVerificationCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Введите код подтверждения для регистрации.
        /// </summary>
        public static string enterVerificationCodeForReg {
            get {
                return ResourceManager.GetString("enterVerificationCodeForReg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ошибка.
        /// </summary>
        public static string error {
            get {
                return ResourceManager.GetString("error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Необходим для счетов.
        /// </summary>
        public static string essentialForAccounts {
            get {
                return ResourceManager.GetString("essentialForAccounts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Документы ЭТТН.
        /// </summary>
        public static string EttnDocs {
            get {
                return ResourceManager.GetString("EttnDocs", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Акцизы.
        /// </summary>
        public static string Excise {
            get {
                return ResourceManager.GetString("Excise", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Какие указаны исключенными в справочнике Сегментов.
        /// </summary>
        public static string ExcludedSegments {
            get {
                return ResourceManager.GetString("ExcludedSegments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действующая.
        /// </summary>
        public static string existing {
            get {
                return ResourceManager.GetString("existing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Существующий.
        /// </summary>
        public static string existingKey {
            get {
                return ResourceManager.GetString("existingKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Срок действия.
        /// </summary>
        public static string expirationDate {
            get {
                return ResourceManager.GetString("expirationDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Избранные.
        /// </summary>
        public static string favorites {
            get {
                return ResourceManager.GetString("favorites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Факс.
        /// </summary>
        public static string fax {
            get {
                return ResourceManager.GetString("fax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Для того что бы мы смогли ответить на Ваш вопрос, обязательно оставьте адрес электронной почты!.
        /// </summary>
        public static string feedbackHint {
            get {
                return ResourceManager.GetString("feedbackHint", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Электронная почта.
        /// </summary>
        public static string femail {
            get {
                return ResourceManager.GetString("femail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ищете дилера для этой организации?.
        /// </summary>
        public static string fgvfgdf {
            get {
                return ResourceManager.GetString("fgvfgdf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы.
        /// </summary>
        public static string Files {
            get {
                return ResourceManager.GetString("Files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Файлы скачиваются.
        /// </summary>
        public static string filesDownloading {
            get {
                return ResourceManager.GetString("filesDownloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на В популе &quot;Настройка&quot; необходимо удалить данный кодировщик.
        /// </summary>
        public static string filesEncoding {
            get {
                return ResourceManager.GetString("filesEncoding", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрано файлов.
        /// </summary>
        public static string filesSelected {
            get {
                return ResourceManager.GetString("filesSelected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Приемлемый тип файлов - архив.
        /// </summary>
        public static string filesType {
            get {
                return ResourceManager.GetString("filesType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип файла.
        /// </summary>
        public static string fileType {
            get {
                return ResourceManager.GetString("fileType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код филии.
        /// </summary>
        public static string filiyaCode {
            get {
                return ResourceManager.GetString("filiyaCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заполни данные подписанта.
        /// </summary>
        public static string fillSignerInfo {
            get {
                return ResourceManager.GetString("fillSignerInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Финансы.
        /// </summary>
        public static string finances {
            get {
                return ResourceManager.GetString("finances", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Завершение регистрации.
        /// </summary>
        public static string finishRegistration {
            get {
                return ResourceManager.GetString("finishRegistration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФИО.
        /// </summary>
        public static string FIO {
            get {
                return ResourceManager.GetString("FIO", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уволен.
        /// </summary>
        public static string fired {
            get {
                return ResourceManager.GetString("fired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        public static string firstName {
            get {
                return ResourceManager.GetString("firstName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Квартира/офис.
        /// </summary>
        public static string flatOrOffice {
            get {
                return ResourceManager.GetString("flatOrOffice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Папка.
        /// </summary>
        public static string folder {
            get {
                return ResourceManager.GetString("folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название папки.
        /// </summary>
        public static string folderName {
            get {
                return ResourceManager.GetString("folderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использование данного ЭСП запрещено, поскольку оно имеет статус устаревшего и в нем содержатся устаревшие данные..
        /// </summary>
        public static string forbiddenOutdatedEsv {
            get {
                return ResourceManager.GetString("forbiddenOutdatedEsv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Иностранная Компания.
        /// </summary>
        public static string ForeignName {
            get {
                return ResourceManager.GetString("ForeignName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФОП.
        /// </summary>
        public static string forFop {
            get {
                return ResourceManager.GetString("forFop", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Забыли пароль?.
        /// </summary>
        public static string forgetPass {
            get {
                return ResourceManager.GetString("forgetPass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На вашу почту отправлено письмо с ссылкой на сброс пароля.
        /// </summary>
        public static string forgotPasswordConfirmation {
            get {
                return ResourceManager.GetString("forgotPasswordConfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Юридическое лицо (ОТС).
        /// </summary>
        public static string forLegalPersonOts {
            get {
                return ResourceManager.GetString("forLegalPersonOts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Юридическое лицо (УСН).
        /// </summary>
        public static string forLegalPersonSt {
            get {
                return ResourceManager.GetString("forLegalPersonSt", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Формат.
        /// </summary>
        public static string format {
            get {
                return ResourceManager.GetString("format", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на От.
        /// </summary>
        public static string from {
            get {
                return ResourceManager.GetString("from", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полный доступ.
        /// </summary>
        public static string fullAccess {
            get {
                return ResourceManager.GetString("fullAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Полное имя.
        /// </summary>
        public static string FullName {
            get {
                return ResourceManager.GetString("FullName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Общие справочники.
        /// </summary>
        public static string generalDicts {
            get {
                return ResourceManager.GetString("generalDicts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получить цены.
        /// </summary>
        public static string getPrice {
            get {
                return ResourceManager.GetString("getPrice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код товара/услуги.
        /// </summary>
        public static string goodsCode {
            get {
                return ResourceManager.GetString("goodsCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчетность по налогам и сборам.
        /// </summary>
        public static string govReportAndTaxes {
            get {
                return ResourceManager.GetString("govReportAndTaxes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на накладных Продукции.
        /// </summary>
        public static string gradualRakhunok {
            get {
                return ResourceManager.GetString("gradualRakhunok", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Группа.
        /// </summary>
        public static string group {
            get {
                return ResourceManager.GetString("group", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль успешно изменен!.
        /// </summary>
        public static string hasChangedPass {
            get {
                return ResourceManager.GetString("hasChangedPass", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон подтвержден!.
        /// </summary>
        public static string hasConfirmedPhone {
            get {
                return ResourceManager.GetString("hasConfirmedPhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль для организации сброшен. Файл для сброса пароля по организации в Вашей электронной почте.
        /// </summary>
        public static string hasReset {
            get {
                return ResourceManager.GetString("hasReset", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть аккаунт.
        /// </summary>
        public static string haveAccount {
            get {
                return ResourceManager.GetString("haveAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть сертификат бухгалтера.
        /// </summary>
        public static string haveAccountantCertificate {
            get {
                return ResourceManager.GetString("haveAccountantCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть сертификат директора.
        /// </summary>
        public static string haveDirectorCertificate {
            get {
                return ResourceManager.GetString("haveDirectorCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть ЭП.
        /// </summary>
        public static string haveESP {
            get {
                return ResourceManager.GetString("haveESP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нет ЭП / Нет сертификата.
        /// </summary>
        public static string havenotESP {
            get {
                return ResourceManager.GetString("havenotESP", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть сертификаты ответственных лиц.
        /// </summary>
        public static string haveStaffCertificates {
            get {
                return ResourceManager.GetString("haveStaffCertificates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Есть сертификат печати.
        /// </summary>
        public static string haveStampCertificate {
            get {
                return ResourceManager.GetString("haveStampCertificate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Помощь.
        /// </summary>
        public static string help {
            get {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на История обновлений.
        /// </summary>
        public static string historyUpdates {
            get {
                return ResourceManager.GetString("historyUpdates", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поселок.
        /// </summary>
        public static string homely {
            get {
                return ResourceManager.GetString("homely", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дом.
        /// </summary>
        public static string house {
            get {
                return ResourceManager.GetString("house", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Корпус.
        /// </summary>
        public static string housing {
            get {
                return ResourceManager.GetString("housing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ссылка на получателя.
        /// </summary>
        public static string hrefReceiver {
            get {
                return ResourceManager.GetString("hrefReceiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Индивид. номер.
        /// </summary>
        public static string identNum {
            get {
                return ResourceManager.GetString("identNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Картинка.
        /// </summary>
        public static string image {
            get {
                return ResourceManager.GetString("image", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импортировать.
        /// </summary>
        public static string import {
            get {
                return ResourceManager.GetString("import", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импортирован.
        /// </summary>
        public static string imported {
            get {
                return ResourceManager.GetString("imported", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неактивных пользователей.
        /// </summary>
        public static string InactiveUsers {
            get {
                return ResourceManager.GetString("InactiveUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Которые указаны включенными в справочнике Сегментов.
        /// </summary>
        public static string IncludedSegments {
            get {
                return ResourceManager.GetString("IncludedSegments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Входящая корреспонденция.
        /// </summary>
        public static string incomCorresp {
            get {
                return ResourceManager.GetString("incomCorresp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Книга учета доходов и расходов.
        /// </summary>
        public static string incomeAndExpensesBook {
            get {
                return ResourceManager.GetString("incomeAndExpensesBook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Показатели.
        /// </summary>
        public static string indicators {
            get {
                return ResourceManager.GetString("indicators", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без НДС.
        /// </summary>
        public static string IndTaxnum {
            get {
                return ResourceManager.GetString("IndTaxnum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация.
        /// </summary>
        public static string info {
            get {
                return ResourceManager.GetString("info", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Информация с выбранного сертификата.
        /// </summary>
        public static string infoFromSelectedCert {
            get {
                return ResourceManager.GetString("infoFromSelectedCert", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ИНН.
        /// </summary>
        public static string Inn {
            get {
                return ResourceManager.GetString("Inn", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверка.
        /// </summary>
        public static string inspection {
            get {
                return ResourceManager.GetString("inspection", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Установленные носители.
        /// </summary>
        public static string installedMedia {
            get {
                return ResourceManager.GetString("installedMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Инструкция.
        /// </summary>
        public static string instructions {
            get {
                return ResourceManager.GetString("instructions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Нематериальные активы.
        /// </summary>
        public static string intangibleAssets {
            get {
                return ResourceManager.GetString("intangibleAssets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Интервал.
        /// </summary>
        public static string interval {
            get {
                return ResourceManager.GetString("interval", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на IP адрес.
        /// </summary>
        public static string ipAddress {
            get {
                return ResourceManager.GetString("ipAddress", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФЛП - СПД.
        /// </summary>
        public static string isSpd {
            get {
                return ResourceManager.GetString("isSpd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на СПФУ.
        /// </summary>
        public static string isSpfu {
            get {
                return ResourceManager.GetString("isSpfu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Кем выдан.
        /// </summary>
        public static string issuer {
            get {
                return ResourceManager.GetString("issuer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Рабочая книга.
        /// </summary>
        public static string isWorkbook {
            get {
                return ResourceManager.GetString("isWorkbook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус ID карты.
        /// </summary>
        public static string joinCard {
            get {
                return ResourceManager.GetString("joinCard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ЮЛ.
        /// </summary>
        public static string jur {
            get {
                return ResourceManager.GetString("jur", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ККС.
        /// </summary>
        public static string KCC {
            get {
                return ResourceManager.GetString("KCC", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки входа по ключу для новых пользователей.
        /// </summary>
        public static string keyLoginNewUsersSettings {
            get {
                return ResourceManager.GetString("keyLoginNewUsersSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль к ключу.
        /// </summary>
        public static string keyPassword {
            get {
                return ResourceManager.GetString("keyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Последние изменения.
        /// </summary>
        public static string lastModify {
            get {
                return ResourceManager.GetString("lastModify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фамилия.
        /// </summary>
        public static string lastName {
            get {
                return ResourceManager.GetString("lastName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ВОЙТИ.
        /// </summary>
        public static string letsEnter {
            get {
                return ResourceManager.GetString("letsEnter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Лицензия.
        /// </summary>
        public static string License {
            get {
                return ResourceManager.GetString("License", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата окончания действия.
        /// </summary>
        public static string licenseEnd {
            get {
                return ResourceManager.GetString("licenseEnd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ссылка.
        /// </summary>
        public static string Link {
            get {
                return ResourceManager.GetString("Link", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Остались ли заблокированные пользователи.
        /// </summary>
        public static string lockOut {
            get {
                return ResourceManager.GetString("lockOut", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логин.
        /// </summary>
        public static string login {
            get {
                return ResourceManager.GetString("login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не правильно указаны логин или пароль.
        /// </summary>
        public static string loginFailure {
            get {
                return ResourceManager.GetString("loginFailure", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логин или токен.
        /// </summary>
        public static string loginOrToken {
            get {
                return ResourceManager.GetString("loginOrToken", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ЛПУ.
        /// </summary>
        public static string LPUcard {
            get {
                return ResourceManager.GetString("LPUcard", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Главная.
        /// </summary>
        public static string main {
            get {
                return ResourceManager.GetString("main", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основные средства.
        /// </summary>
        public static string mainAssets {
            get {
                return ResourceManager.GetString("mainAssets", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мужской.
        /// </summary>
        public static string male {
            get {
                return ResourceManager.GetString("male", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Менеджер.
        /// </summary>
        public static string manager {
            get {
                return ResourceManager.GetString("manager", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сообщение.
        /// </summary>
        public static string message {
            get {
                return ResourceManager.GetString("message", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на МФИС.
        /// </summary>
        public static string mfis {
            get {
                return ResourceManager.GetString("mfis", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчество.
        /// </summary>
        public static string middleName {
            get {
                return ResourceManager.GetString("middleName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон.
        /// </summary>
        public static string mobile {
            get {
                return ResourceManager.GetString("mobile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мобильный телефон.
        /// </summary>
        public static string mobilePhone {
            get {
                return ResourceManager.GetString("mobilePhone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тел..
        /// </summary>
        public static string mobTel {
            get {
                return ResourceManager.GetString("mobTel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата изменения.
        /// </summary>
        public static string modificationDate {
            get {
                return ResourceManager.GetString("modificationDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Месяц.
        /// </summary>
        public static string monthNum {
            get {
                return ResourceManager.GetString("monthNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на При переносе папки переносятся все документы которые в ней вложены.
        /// </summary>
        public static string MsgOpenClassifDoc {
            get {
                return ResourceManager.GetString("MsgOpenClassifDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Мои сертификаты.
        /// </summary>
        public static string myCerts {
            get {
                return ResourceManager.GetString("myCerts", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя.
        /// </summary>
        public static string name {
            get {
                return ResourceManager.GetString("name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значения из справочника.
        /// </summary>
        public static string nameODPS {
            get {
                return ResourceManager.GetString("nameODPS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на СТАВКИ И ПРАВИЛА.
        /// </summary>
        public static string nameTax {
            get {
                return ResourceManager.GetString("nameTax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый.
        /// </summary>
        public static string newBadge {
            get {
                return ResourceManager.GetString("newBadge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая папка.
        /// </summary>
        public static string newClassif {
            get {
                return ResourceManager.GetString("newClassif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новая папка.
        /// </summary>
        public static string newFolder {
            get {
                return ResourceManager.GetString("newFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль.
        /// </summary>
        public static string newPassword {
            get {
                return ResourceManager.GetString("newPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новости.
        /// </summary>
        public static string news {
            get {
                return ResourceManager.GetString("news", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Категория новости.
        /// </summary>
        public static string newsCategory {
            get {
                return ResourceManager.GetString("newsCategory", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пользователь.
        /// </summary>
        public static string newUser {
            get {
                return ResourceManager.GetString("newUser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вложения отсутствуют.
        /// </summary>
        public static string noAttachments {
            get {
                return ResourceManager.GetString("noAttachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не выбраны поля для выбора.
        /// </summary>
        public static string noFieldsToSelect {
            get {
                return ResourceManager.GetString("noFieldsToSelect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номенклатура.
        /// </summary>
        public static string nomenclature {
            get {
                return ResourceManager.GetString("nomenclature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Классификатор видов товаров.
        /// </summary>
        public static string nomenclatureGoods {
            get {
                return ResourceManager.GetString("nomenclatureGoods", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Входящих сообщений нет.
        /// </summary>
        public static string noMessages {
            get {
                return ResourceManager.GetString("noMessages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заметка.
        /// </summary>
        public static string note {
            get {
                return ResourceManager.GetString("note", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Не используется.
        /// </summary>
        public static string notUsed {
            get {
                return ResourceManager.GetString("notUsed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на HАЛОГ.
        /// </summary>
        public static string nrc {
            get {
                return ResourceManager.GetString("nrc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серийный номер.
        /// </summary>
        public static string number {
            get {
                return ResourceManager.GetString("number", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Номер накладной.
        /// </summary>
        public static string numNak {
            get {
                return ResourceManager.GetString("numNak", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Только просмотр.
        /// </summary>
        public static string onlyRead {
            get {
                return ResourceManager.GetString("onlyRead", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Реестр организаций.
        /// </summary>
        public static string organizationsRegister {
            get {
                return ResourceManager.GetString("organizationsRegister", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Список организаций.
        /// </summary>
        public static string orgsList {
            get {
                return ResourceManager.GetString("orgsList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Переплата.
        /// </summary>
        public static string overpayment {
            get {
                return ResourceManager.GetString("overpayment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Владелец.
        /// </summary>
        public static string owner {
            get {
                return ResourceManager.GetString("owner", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на страниц.
        /// </summary>
        public static string pages {
            get {
                return ResourceManager.GetString("pages", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На платежку.
        /// </summary>
        public static string paidFor {
            get {
                return ResourceManager.GetString("paidFor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уплачено в бюджет.
        /// </summary>
        public static string paidToBudget {
            get {
                return ResourceManager.GetString("paidToBudget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Контактное лицо.
        /// </summary>
        public static string partnerContact {
            get {
                return ResourceManager.GetString("partnerContact", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Email для связи с контактным лицом.
        /// </summary>
        public static string partnerContactEmail {
            get {
                return ResourceManager.GetString("partnerContactEmail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон для связи с контактным лицом.
        /// </summary>
        public static string partnerContactTel {
            get {
                return ResourceManager.GetString("partnerContactTel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Частичная занятость.
        /// </summary>
        public static string partTime {
            get {
                return ResourceManager.GetString("partTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Восстановление пароля.
        /// </summary>
        public static string passRecover {
            get {
                return ResourceManager.GetString("passRecover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль.
        /// </summary>
        public static string password {
            get {
                return ResourceManager.GetString("password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль (если требуется).
        /// </summary>
        public static string passwordIfRequired {
            get {
                return ResourceManager.GetString("passwordIfRequired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Парольный носитель.
        /// </summary>
        public static string passwordProtectedMedia {
            get {
                return ResourceManager.GetString("passwordProtectedMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обращаем внимание.
        /// </summary>
        public static string payAttention {
            get {
                return ResourceManager.GetString("payAttention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оплата.
        /// </summary>
        public static string payment {
            get {
                return ResourceManager.GetString("payment", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Детализация выплат.
        /// </summary>
        public static string paymentDetail {
            get {
                return ResourceManager.GetString("paymentDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Журнал платежей.
        /// </summary>
        public static string paymentTypes {
            get {
                return ResourceManager.GetString("paymentTypes", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на НДС.
        /// </summary>
        public static string pdv {
            get {
                return ResourceManager.GetString("pdv", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пеня.
        /// </summary>
        public static string penia {
            get {
                return ResourceManager.GetString("penia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПФУ.
        /// </summary>
        public static string pfu {
            get {
                return ResourceManager.GetString("pfu", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серия и номер свидетельства ПФУ.
        /// </summary>
        public static string pfuNum {
            get {
                return ResourceManager.GetString("pfuNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон.
        /// </summary>
        public static string phone {
            get {
                return ResourceManager.GetString("phone", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон подтвержден.
        /// </summary>
        public static string phoneConfirmed {
            get {
                return ResourceManager.GetString("phoneConfirmed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефонный номер.
        /// </summary>
        public static string phoneNumber {
            get {
                return ResourceManager.GetString("phoneNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефоны.
        /// </summary>
        public static string phones {
            get {
                return ResourceManager.GetString("phones", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ФИО.
        /// </summary>
        public static string pib {
            get {
                return ResourceManager.GetString("pib", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Платформа.
        /// </summary>
        public static string platform {
            get {
                return ResourceManager.GetString("platform", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ через портал.
        /// </summary>
        public static string portalAccess {
            get {
                return ResourceManager.GetString("portalAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код взаимодействия.
        /// </summary>
        public static string portalCode {
            get {
                return ResourceManager.GetString("portalCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Должность.
        /// </summary>
        public static string position {
            get {
                return ResourceManager.GetString("position", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Почта.
        /// </summary>
        public static string post {
            get {
                return ResourceManager.GetString("post", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Фискальный номер.
        /// </summary>
        public static string posterminal {
            get {
                return ResourceManager.GetString("posterminal", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Предпросмотр.
        /// </summary>
        public static string preview {
            get {
                return ResourceManager.GetString("preview", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цена.
        /// </summary>
        public static string price {
            get {
                return ResourceManager.GetString("price", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Цены и акции.
        /// </summary>
        public static string priceAndActions {
            get {
                return ResourceManager.GetString("priceAndActions", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основной документ.
        /// </summary>
        public static string primary {
            get {
                return ResourceManager.GetString("primary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать изображения подписи.
        /// </summary>
        public static string printImgSign {
            get {
                return ResourceManager.GetString("printImgSign", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Печатать изображения печати.
        /// </summary>
        public static string printImgStamp {
            get {
                return ResourceManager.GetString("printImgStamp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки печати.
        /// </summary>
        public static string printSettings {
            get {
                return ResourceManager.GetString("printSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Политика конфиденциальности.
        /// </summary>
        public static string privatePolicy {
            get {
                return ResourceManager.GetString("privatePolicy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ПРМС.
        /// </summary>
        public static string prms {
            get {
                return ResourceManager.GetString("prms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Профиль.
        /// </summary>
        public static string profile {
            get {
                return ResourceManager.GetString("profile", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название программы, версия.
        /// </summary>
        public static string progmamIdentity {
            get {
                return ResourceManager.GetString("progmamIdentity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Программа.
        /// </summary>
        public static string program {
            get {
                return ResourceManager.GetString("program", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Программное обеспечение.
        /// </summary>
        public static string programDefault {
            get {
                return ResourceManager.GetString("programDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Так же можно воспользоваться бесплатным сервисом &quot;Подбор программы&quot;, который позволяет с помощью всего нескольких вопросов подобрать нужную программу или ИТ-решение, или обратиться а технической поддержки по телефону.
        /// </summary>
        public static string promoInfo {
            get {
                return ResourceManager.GetString("promoInfo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Защищенный носитель.
        /// </summary>
        public static string protectedMedia {
            get {
                return ResourceManager.GetString("protectedMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Протокол.
        /// </summary>
        public static string protocol {
            get {
                return ResourceManager.GetString("protocol", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ознакомился с публичной офертой.
        /// </summary>
        public static string publicOfertaLink {
            get {
                return ResourceManager.GetString("publicOfertaLink", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Количество.
        /// </summary>
        public static string quantity {
            get {
                return ResourceManager.GetString("quantity", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Основание.
        /// </summary>
        public static string reason {
            get {
                return ResourceManager.GetString("reason", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получатель.
        /// </summary>
        public static string receiver {
            get {
                return ResourceManager.GetString("receiver", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код ЄДРПОУ / ИНН получателя.
        /// </summary>
        public static string receiverCodeEdrpou {
            get {
                return ResourceManager.GetString("receiverCodeEdrpou", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Получатель.
        /// </summary>
        public static string recipient {
            get {
                return ResourceManager.GetString("recipient", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Реквизиты парнера.
        /// </summary>
        public static string records {
            get {
                return ResourceManager.GetString("records", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регион.
        /// </summary>
        public static string region {
            get {
                return ResourceManager.GetString("region", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация.
        /// </summary>
        public static string register {
            get {
                return ResourceManager.GetString("register", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зарегистрированные предприятия.
        /// </summary>
        public static string registeredEnterprises {
            get {
                return ResourceManager.GetString("registeredEnterprises", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Регистрация.
        /// </summary>
        public static string registration {
            get {
                return ResourceManager.GetString("registration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запомнить браузер.
        /// </summary>
        public static string rememberBrowser {
            get {
                return ResourceManager.GetString("rememberBrowser", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Запомнить меня.
        /// </summary>
        public static string rememberMe {
            get {
                return ResourceManager.GetString("rememberMe", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сводный отчет.
        /// </summary>
        public static string report {
            get {
                return ResourceManager.GetString("report", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отчетность.
        /// </summary>
        public static string reporting {
            get {
                return ResourceManager.GetString("reporting", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Реквизиты.
        /// </summary>
        public static string requisites {
            get {
                return ResourceManager.GetString("requisites", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Редактирование, создание реквизитов организации.
        /// </summary>
        public static string requisitesEditOrCreate {
            get {
                return ResourceManager.GetString("requisitesEditOrCreate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Импорт реквизитов.
        /// </summary>
        public static string requisitesImport {
            get {
                return ResourceManager.GetString("requisitesImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сброс пароля.
        /// </summary>
        public static string resetPassword {
            get {
                return ResourceManager.GetString("resetPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сброс пароля подтверждение.
        /// </summary>
        public static string resetPasswordСonfirmation {
            get {
                return ResourceManager.GetString("resetPasswordСonfirmation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Уплачено из бюджета.
        /// </summary>
        public static string returnedFromBudget {
            get {
                return ResourceManager.GetString("returnedFromBudget", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Роль.
        /// </summary>
        public static string role {
            get {
                return ResourceManager.GetString("role", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Роли.
        /// </summary>
        public static string roles {
            get {
                return ResourceManager.GetString("roles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Управление ролями.
        /// </summary>
        public static string rolesManagement {
            get {
                return ResourceManager.GetString("rolesManagement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Строки.
        /// </summary>
        public static string rows {
            get {
                return ResourceManager.GetString("rows", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Модуль ведения справочников и сравнения шапок 2.
        /// </summary>
        public static string rpdModule {
            get {
                return ResourceManager.GetString("rpdModule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на РРО.
        /// </summary>
        public static string rro {
            get {
                return ResourceManager.GetString("rro", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Заработная плата.
        /// </summary>
        public static string salary {
            get {
                return ResourceManager.GetString("salary", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Зп.
        /// </summary>
        public static string salaryShort {
            get {
                return ResourceManager.GetString("salaryShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить в PDF.
        /// </summary>
        public static string saveInPdf {
            get {
                return ResourceManager.GetString("saveInPdf", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сохранить для дальнейшего использования.
        /// </summary>
        public static string saveSignerToSession {
            get {
                return ResourceManager.GetString("saveSignerToSession", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Наверх.
        /// </summary>
        public static string scrollUp {
            get {
                return ResourceManager.GetString("scrollUp", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ключ.
        /// </summary>
        public static string secretKey {
            get {
                return ResourceManager.GetString("secretKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пароль для доступа к закрытому ключу.
        /// </summary>
        public static string secretKeyPassword {
            get {
                return ResourceManager.GetString("secretKeyPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Раздел.
        /// </summary>
        public static string sectionType {
            get {
                return ResourceManager.GetString("sectionType", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбор сертификата из списка.
        /// </summary>
        public static string selectCertificatesFromList {
            get {
                return ResourceManager.GetString("selectCertificatesFromList", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите устройство.
        /// </summary>
        public static string selectDevice {
            get {
                return ResourceManager.GetString("selectDevice", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать документ.
        /// </summary>
        public static string selectDocument {
            get {
                return ResourceManager.GetString("selectDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбран.
        /// </summary>
        public static string selected {
            get {
                return ResourceManager.GetString("selected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите файл для импорта.
        /// </summary>
        public static string selectFileForImport {
            get {
                return ResourceManager.GetString("selectFileForImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите файлы для импорта.
        /// </summary>
        public static string selectFilesForImport {
            get {
                return ResourceManager.GetString("selectFilesForImport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите папку.
        /// </summary>
        public static string selectFolder {
            get {
                return ResourceManager.GetString("selectFolder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выберите защищенный носитель.
        /// </summary>
        public static string selectProtectedMedia {
            get {
                return ResourceManager.GetString("selectProtectedMedia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выбрать таблицу.
        /// </summary>
        public static string selectTable {
            get {
                return ResourceManager.GetString("selectTable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправить код.
        /// </summary>
        public static string sendCode {
            get {
                return ResourceManager.GetString("sendCode", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправитель.
        /// </summary>
        public static string sender {
            get {
                return ResourceManager.GetString("sender", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Имя отправителя.
        /// </summary>
        public static string senderName {
            get {
                return ResourceManager.GetString("senderName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправка СМС сообщения осуществляется от номера +{0}.
        /// </summary>
        public static string sendingSMSMessage {
            get {
                return ResourceManager.GetString("sendingSMSMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Отправлен.
        /// </summary>
        public static string sentTo {
            get {
                return ResourceManager.GetString("sentTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серийный номер.
        /// </summary>
        public static string serialNumber {
            get {
                return ResourceManager.GetString("serialNumber", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Серия.
        /// </summary>
        public static string series {
            get {
                return ResourceManager.GetString("series", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервис.
        /// </summary>
        public static string service {
            get {
                return ResourceManager.GetString("service", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервисная программа.
        /// </summary>
        public static string serviceDefault {
            get {
                return ResourceManager.GetString("serviceDefault", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сервисная организация.
        /// </summary>
        public static string serviceOrg {
            get {
                return ResourceManager.GetString("serviceOrg", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Услуги.
        /// </summary>
        public static string services {
            get {
                return ResourceManager.GetString("services", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Новый пароль.
        /// </summary>
        public static string setPassword {
            get {
                return ResourceManager.GetString("setPassword", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки.
        /// </summary>
        public static string settings {
            get {
                return ResourceManager.GetString("settings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Поселение.
        /// </summary>
        public static string settlement {
            get {
                return ResourceManager.GetString("settlement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пол.
        /// </summary>
        public static string sex {
            get {
                return ResourceManager.GetString("sex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Смена.
        /// </summary>
        public static string shift {
            get {
                return ResourceManager.GetString("shift", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Краткое название.
        /// </summary>
        public static string shortname {
            get {
                return ResourceManager.GetString("shortname", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Краткое имя.
        /// </summary>
        public static string shortNameLetter {
            get {
                return ResourceManager.GetString("shortNameLetter", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сторона.
        /// </summary>
        public static string side {
            get {
                return ResourceManager.GetString("side", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подпишите договор.
        /// </summary>
        public static string signAgreement {
            get {
                return ResourceManager.GetString("signAgreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подпись.
        /// </summary>
        public static string signature {
            get {
                return ResourceManager.GetString("signature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подписи.
        /// </summary>
        public static string signatures {
            get {
                return ResourceManager.GetString("signatures", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подписант.
        /// </summary>
        public static string signer {
            get {
                return ResourceManager.GetString("signer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подписание договора.
        /// </summary>
        public static string signingOfAgreement {
            get {
                return ResourceManager.GetString("signingOfAgreement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Начисленно СLD (пеня).
        /// </summary>
        public static string sldPenia {
            get {
                return ResourceManager.GetString("sldPenia", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использование программы.
        /// </summary>
        public static string soSignHref {
            get {
                return ResourceManager.GetString("soSignHref", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку с названием компании.
        /// </summary>
        public static string bratavex {
            get {
                return ResourceManager.GetString("bratavex", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на СПД.
        /// </summary>
        public static string spd {
            get {
                return ResourceManager.GetString("spd", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Спеціальна відмітка.
        /// </summary>
        public static string specDeparture {
            get {
                return ResourceManager.GetString("specDeparture", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Направление подготовки.
        /// </summary>
        public static string speciality {
            get {
                return ResourceManager.GetString("speciality", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Специальный ключ.
        /// </summary>
        public static string specialKey {
            get {
                return ResourceManager.GetString("specialKey", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Область.
        /// </summary>
        public static string state {
            get {
                return ResourceManager.GetString("state", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Государственный бюджетный расчет.
        /// </summary>
        public static string stateBudgetCalc {
            get {
                return ResourceManager.GetString("stateBudgetCalc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статистика.
        /// </summary>
        public static string statistic {
            get {
                return ResourceManager.GetString("statistic", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статистики.
        /// </summary>
        public static string statistics {
            get {
                return ResourceManager.GetString("statistics", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Статус.
        /// </summary>
        public static string status {
            get {
                return ResourceManager.GetString("status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Улица.
        /// </summary>
        public static string street {
            get {
                return ResourceManager.GetString("street", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Strength.
        /// </summary>
        public static string Strength {
            get {
                return ResourceManager.GetString("Strength", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Стили.
        /// </summary>
        public static string styles {
            get {
                return ResourceManager.GetString("styles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На рассмотрении.
        /// </summary>
        public static string submission {
            get {
                return ResourceManager.GetString("submission", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подключенных пользователей.
        /// </summary>
        public static string SubscribedUsers {
            get {
                return ResourceManager.GetString("SubscribedUsers", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Доступ к системам.
        /// </summary>
        public static string subSytemsAccess {
            get {
                return ResourceManager.GetString("subSytemsAccess", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Сумма.
        /// </summary>
        public static string sum {
            get {
                return ResourceManager.GetString("sum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Техническая поддержка.
        /// </summary>
        public static string support {
            get {
                return ResourceManager.GetString("support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Система.
        /// </summary>
        public static string system {
            get {
                return ResourceManager.GetString("system", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Таблица.
        /// </summary>
        public static string table {
            get {
                return ResourceManager.GetString("table", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Табельный номер.
        /// </summary>
        public static string TabNum {
            get {
                return ResourceManager.GetString("TabNum", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоги.
        /// </summary>
        public static string tax {
            get {
                return ResourceManager.GetString("tax", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Налоговый календарь.
        /// </summary>
        public static string taxCalendar {
            get {
                return ResourceManager.GetString("taxCalendar", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Техническая поддержка.
        /// </summary>
        public static string technicalSupport {
            get {
                return ResourceManager.GetString("technicalSupport", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Телефон.
        /// </summary>
        public static string tel {
            get {
                return ResourceManager.GetString("tel", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Срок.
        /// </summary>
        public static string term {
            get {
                return ResourceManager.GetString("term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Спасибо за подтверждение!
        ///
        ///Мы свяжемся с вами.
        ///
        ///Связь с нами возможна каждый день, 24/7, с 8:00 до 21:00 (киевского времени).
        ///
        ///По вопросам наполнения и обновления контента информационной системы &quot;Календарь бухгалтера&quot;, не рассматриваем наводки сотрудников состоящих в штате других компаний..
        /// </summary>
        public static string thankConfirm {
            get {
                return ResourceManager.GetString("thankConfirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Спасибо за подписку!.
        /// </summary>
        public static string thanksForSubscribing {
            get {
                return ResourceManager.GetString("thanksForSubscribing", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Название.
        /// </summary>
        public static string title {
            get {
                return ResourceManager.GetString("title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ТМЦ.
        /// </summary>
        public static string tmc {
            get {
                return ResourceManager.GetString("tmc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Шаблон.
        /// </summary>
        public static string tmpl {
            get {
                return ResourceManager.GetString("tmpl", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на До.
        /// </summary>
        public static string to {
            get {
                return ResourceManager.GetString("to", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Токен.
        /// </summary>
        public static string Token {
            get {
                return ResourceManager.GetString("Token", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Итого.
        /// </summary>
        public static string total {
            get {
                return ResourceManager.GetString("total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Оборот.
        /// </summary>
        public static string turnover {
            get {
                return ResourceManager.GetString("turnover", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Двухфакторная авторизация по E-mail.
        /// </summary>
        public static string twoFactorAuth {
            get {
                return ResourceManager.GetString("twoFactorAuth", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип.
        /// </summary>
        public static string type {
            get {
                return ResourceManager.GetString("type", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип поселения.
        /// </summary>
        public static string typeOfSettlement {
            get {
                return ResourceManager.GetString("typeOfSettlement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип подписи.
        /// </summary>
        public static string typeOfSignature {
            get {
                return ResourceManager.GetString("typeOfSignature", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Тип улицы.
        /// </summary>
        public static string typeOfStreet {
            get {
                return ResourceManager.GetString("typeOfStreet", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ТГ.
        /// </summary>
        public static string ukrGromad {
            get {
                return ResourceManager.GetString("ukrGromad", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на УКТЗЕD.
        /// </summary>
        public static string Uktzed {
            get {
                return ResourceManager.GetString("Uktzed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Uktzed.
        /// </summary>
        public static string Uktzed2 {
            get {
                return ResourceManager.GetString("Uktzed2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Код.
        /// </summary>
        public static string unifiedNumberAc {
            get {
                return ResourceManager.GetString("unifiedNumberAc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Ед. Изм..
        /// </summary>
        public static string unit {
            get {
                return ResourceManager.GetString("unit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Неоплаченные счета.
        /// </summary>
        public static string unpaidBills {
            get {
                return ResourceManager.GetString("unpaidBills", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Обновить сертификаты.
        /// </summary>
        public static string UpdateCertif {
            get {
                return ResourceManager.GetString("UpdateCertif", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Использовать мобильный телефон.
        /// </summary>
        public static string useMob {
            get {
                return ResourceManager.GetString("useMob", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователь.
        /// </summary>
        public static string user {
            get {
                return ResourceManager.GetString("user", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Определен пользователем.
        /// </summary>
        public static string userDefined {
            get {
                return ResourceManager.GetString("userDefined", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Push-уведомления.
        /// </summary>
        public static string userDevicesPush {
            get {
                return ResourceManager.GetString("userDevicesPush", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Юзер/пароль.
        /// </summary>
        public static string userFio {
            get {
                return ResourceManager.GetString("userFio", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Логин пользователя.
        /// </summary>
        public static string userLogin {
            get {
                return ResourceManager.GetString("userLogin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пользователи.
        /// </summary>
        public static string users {
            get {
                return ResourceManager.GetString("users", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Настройки пользователя.
        /// </summary>
        public static string userSettings {
            get {
                return ResourceManager.GetString("userSettings", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Вакансия.
        /// </summary>
        public static string vacancy {
            get {
                return ResourceManager.GetString("vacancy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Действует до.
        /// </summary>
        public static string validTo {
            get {
                return ResourceManager.GetString("validTo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Значение.
        /// </summary>
        public static string value {
            get {
                return ResourceManager.GetString("value", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Продавец.
        /// </summary>
        public static string vendor {
            get {
                return ResourceManager.GetString("vendor", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Проверить.
        /// </summary>
        public static string verify {
            get {
                return ResourceManager.GetString("verify", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Подробнее о версии.
        /// </summary>
        public static string versionDetail {
            get {
                return ResourceManager.GetString("versionDetail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Видео блог.
        /// </summary>
        public static string videoBlog {
            get {
                return ResourceManager.GetString("videoBlog", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Видео уроки.
        /// </summary>
        public static string videoLessons {
            get {
                return ResourceManager.GetString("videoLessons", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Просмотр документа.
        /// </summary>
        public static string viewDocument {
            get {
                return ResourceManager.GetString("viewDocument", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Дата видачи.
        /// </summary>
        public static string vydDate {
            get {
                return ResourceManager.GetString("vydDate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Выдан.
        /// </summary>
        public static string vydDoc {
            get {
                return ResourceManager.GetString("vydDoc", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Пожалуйста подождите....
        /// </summary>
        public static string wait {
            get {
                return ResourceManager.GetString("wait", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Склад.
        /// </summary>
        public static string warehouse {
            get {
                return ResourceManager.GetString("warehouse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Внимание!.
        /// </summary>
        public static string warning {
            get {
                return ResourceManager.GetString("warning", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на На продажу накладные.
        /// </summary>
        public static string Waybill {
            get {
                return ResourceManager.GetString("Waybill", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без счета.
        /// </summary>
        public static string withoutAccount {
            get {
                return ResourceManager.GetString("withoutAccount", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Без ограничений.
        /// </summary>
        public static string withoutLimits {
            get {
                return ResourceManager.GetString("withoutLimits", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ОТС 3%.
        /// </summary>
        public static string wofee {
            get {
                return ResourceManager.GetString("wofee", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на ОТС.
        /// </summary>
        public static string wofeeShort {
            get {
                return ResourceManager.GetString("wofeeShort", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Трудовая книга.
        /// </summary>
        public static string workBook {
            get {
                return ResourceManager.GetString("workBook", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Работающий.
        /// </summary>
        public static string working {
            get {
                return ResourceManager.GetString("working", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Работы/услуги для предпринимательства, св-во серия и номер.
        /// </summary>
        public static string works {
            get {
                return ResourceManager.GetString("works", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Ищет локализованную строку, похожую на Текущий пароль.
        /// </summary>
        public static string сurrentPassword {
            get {
                return ResourceManager.GetString("сurrentPassword", resourceCulture);
            }
        }
    }
}
