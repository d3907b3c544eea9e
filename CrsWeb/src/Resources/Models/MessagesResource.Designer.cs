namespace CrsWeb.Resources.Models {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MessagesResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessagesResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CrsWeb.Resources.Models.MessagesResource", typeof(MessagesResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string acceptableFormatsINN {
            get {
                return ResourceManager.GetString("acceptableFormatsINN", resourceCulture);
            }
        }
        
        public static string acceptExtension {
            get {
                return ResourceManager.GetString("acceptExtension", resourceCulture);
            }
        }
        
        public static string accessDenied {
            get {
                return ResourceManager.GetString("accessDenied", resourceCulture);
            }
        }
        
        public static string accessDeniedByTheOwner {
            get {
                return ResourceManager.GetString("accessDeniedByTheOwner", resourceCulture);
            }
        }
        
        public static string accessToServiceBlocked {
            get {
                return ResourceManager.GetString("accessToServiceBlocked", resourceCulture);
            }
        }
        
        public static string addCashPreviously {
            get {
                return ResourceManager.GetString("addCashPreviously", resourceCulture);
            }
        }
        
        public static string addOk {
            get {
                return ResourceManager.GetString("addOk", resourceCulture);
            }
        }
        
        public static string addTableToTable {
            get {
                return ResourceManager.GetString("addTableToTable", resourceCulture);
            }
        }
        
        public static string adminOnlyActivates {
            get {
                return ResourceManager.GetString("adminOnlyActivates", resourceCulture);
            }
        }
        
        public static string aFewStepsLeft {
            get {
                return ResourceManager.GetString("aFewStepsLeft", resourceCulture);
            }
        }
        
        public static string alreadyActivated {
            get {
                return ResourceManager.GetString("alreadyActivated", resourceCulture);
            }
        }
        
        public static string apologizeForTheInconvenience {
            get {
                return ResourceManager.GetString("apologizeForTheInconvenience", resourceCulture);
            }
        }
        
        public static string appendixesIsAdded {
            get {
                return ResourceManager.GetString("appendixesIsAdded", resourceCulture);
            }
        }
        
        public static string appendixIsDel {
            get {
                return ResourceManager.GetString("appendixIsDel", resourceCulture);
            }
        }
        
        public static string appendixLocked {
            get {
                return ResourceManager.GetString("appendixLocked", resourceCulture);
            }
        }
        
        public static string appendixLockedByUser {
            get {
                return ResourceManager.GetString("appendixLockedByUser", resourceCulture);
            }
        }
        
        public static string areYouSure {
            get {
                return ResourceManager.GetString("areYouSure", resourceCulture);
            }
        }
        
        public static string areYouSureActivateOrg {
            get {
                return ResourceManager.GetString("areYouSureActivateOrg", resourceCulture);
            }
        }
        
        public static string areYouSureDeactivateOrg {
            get {
                return ResourceManager.GetString("areYouSureDeactivateOrg", resourceCulture);
            }
        }
        
        public static string areYouSureDeleteMessageProvider {
            get {
                return ResourceManager.GetString("areYouSureDeleteMessageProvider", resourceCulture);
            }
        }
        
        public static string argreementError {
            get {
                return ResourceManager.GetString("argreementError", resourceCulture);
            }
        }
        
        public static string articlesDuplicate {
            get {
                return ResourceManager.GetString("articlesDuplicate", resourceCulture);
            }
        }
        
        public static string atLeastOneDod {
            get {
                return ResourceManager.GetString("atLeastOneDod", resourceCulture);
            }
        }
        
        public static string AtLeastOneOption {
            get {
                return ResourceManager.GetString("AtLeastOneOption", resourceCulture);
            }
        }
        
        public static string autoCalcIsDisable {
            get {
                return ResourceManager.GetString("autoCalcIsDisable", resourceCulture);
            }
        }
        
        public static string availableBratavexOnly {
            get {
                return ResourceManager.GetString("availableBratavexOnly", resourceCulture);
            }
        }
        
        public static string availableBratavexOnlyAndLiteFOP {
            get {
                return ResourceManager.GetString("availableBratavexOnlyAndLiteFOP", resourceCulture);
            }
        }
        
        public static string avtoSentLetter {
            get {
                return ResourceManager.GetString("avtoSentLetter", resourceCulture);
            }
        }
        
        public static string buyLicense {
            get {
                return ResourceManager.GetString("buyLicense", resourceCulture);
            }
        }
        
        public static string callError {
            get {
                return ResourceManager.GetString("callError", resourceCulture);
            }
        }
        
        public static string cashSelect {
            get {
                return ResourceManager.GetString("cashSelect", resourceCulture);
            }
        }
        
        public static string certAlreadyReg {
            get {
                return ResourceManager.GetString("certAlreadyReg", resourceCulture);
            }
        }
        
        public static string certificateHasExpired {
            get {
                return ResourceManager.GetString("certificateHasExpired", resourceCulture);
            }
        }
        
        public static string CertNotFound {
            get {
                return ResourceManager.GetString("CertNotFound", resourceCulture);
            }
        }
        
        public static string certReqDocsExport {
            get {
                return ResourceManager.GetString("certReqDocsExport", resourceCulture);
            }
        }
        
        public static string changedRow {
            get {
                return ResourceManager.GetString("changedRow", resourceCulture);
            }
        }
        
        public static string changeEmailConfirm {
            get {
                return ResourceManager.GetString("changeEmailConfirm", resourceCulture);
            }
        }
        
        public static string changeOwnerInfo {
            get {
                return ResourceManager.GetString("changeOwnerInfo", resourceCulture);
            }
        }
        
        public static string changesInPromo {
            get {
                return ResourceManager.GetString("changesInPromo", resourceCulture);
            }
        }
        
        public static string checking {
            get {
                return ResourceManager.GetString("checking", resourceCulture);
            }
        }
        
        public static string checkKeysPathAndPwd {
            get {
                return ResourceManager.GetString("checkKeysPathAndPwd", resourceCulture);
            }
        }
        
        public static string childExists {
            get {
                return ResourceManager.GetString("childExists", resourceCulture);
            }
        }
        
        public static string chooseRoleForUser {
            get {
                return ResourceManager.GetString("chooseRoleForUser", resourceCulture);
            }
        }
        
        public static string choseCryptoFolder {
            get {
                return ResourceManager.GetString("choseCryptoFolder", resourceCulture);
            }
        }
        
        public static string clickHereToGoToOrgsReestr {
            get {
                return ResourceManager.GetString("clickHereToGoToOrgsReestr", resourceCulture);
            }
        }
        
        public static string clickHereToLogIn {
            get {
                return ResourceManager.GetString("clickHereToLogIn", resourceCulture);
            }
        }
        
        public static string clsDocExists {
            get {
                return ResourceManager.GetString("clsDocExists", resourceCulture);
            }
        }
        
        public static string codeWasSentAgain {
            get {
                return ResourceManager.GetString("codeWasSentAgain", resourceCulture);
            }
        }
        
        public static string confirmCodeIsWrong {
            get {
                return ResourceManager.GetString("confirmCodeIsWrong", resourceCulture);
            }
        }
        
        public static string confirmEmail {
            get {
                return ResourceManager.GetString("confirmEmail", resourceCulture);
            }
        }
        
        public static string contactOwnerToRemoveOrg {
            get {
                return ResourceManager.GetString("contactOwnerToRemoveOrg", resourceCulture);
            }
        }
        
        public static string ContextInDemo {
            get {
                return ResourceManager.GetString("ContextInDemo", resourceCulture);
            }
        }
        
        public static string ContextOpenOldDocInDemo {
            get {
                return ResourceManager.GetString("ContextOpenOldDocInDemo", resourceCulture);
            }
        }
        
        public static string contToSendDocs {
            get {
                return ResourceManager.GetString("contToSendDocs", resourceCulture);
            }
        }
        
        public static string copyInPromo {
            get {
                return ResourceManager.GetString("copyInPromo", resourceCulture);
            }
        }
        
        public static string copyOk {
            get {
                return ResourceManager.GetString("copyOk", resourceCulture);
            }
        }
        
        public static string creatActNotAllow {
            get {
                return ResourceManager.GetString("creatActNotAllow", resourceCulture);
            }
        }
        
        public static string createAndSendDfs {
            get {
                return ResourceManager.GetString("createAndSendDfs", resourceCulture);
            }
        }
        
        public static string createInPromo {
            get {
                return ResourceManager.GetString("createInPromo", resourceCulture);
            }
        }
        
        public static string creditcard {
            get {
                return ResourceManager.GetString("creditcard", resourceCulture);
            }
        }
        
        public static string cryptCertsAllNotLoad {
            get {
                return ResourceManager.GetString("cryptCertsAllNotLoad", resourceCulture);
            }
        }
        
        public static string cryptoOutdatedVersion {
            get {
                return ResourceManager.GetString("cryptoOutdatedVersion", resourceCulture);
            }
        }
        
        public static string curPasswordIsIncorrect {
            get {
                return ResourceManager.GetString("curPasswordIsIncorrect", resourceCulture);
            }
        }
        
        public static string currentOrgChanged {
            get {
                return ResourceManager.GetString("currentOrgChanged", resourceCulture);
            }
        }
        
        public static string currentUserIsAlreadyAdmin {
            get {
                return ResourceManager.GetString("currentUserIsAlreadyAdmin", resourceCulture);
            }
        }
        
        public static string currentUserIsntOwner {
            get {
                return ResourceManager.GetString("currentUserIsntOwner", resourceCulture);
            }
        }
        
        public static string date {
            get {
                return ResourceManager.GetString("date", resourceCulture);
            }
        }
        
        public static string dateAsOf {
            get {
                return ResourceManager.GetString("dateAsOf", resourceCulture);
            }
        }
        
        public static string dateISO {
            get {
                return ResourceManager.GetString("dateISO", resourceCulture);
            }
        }
        
        public static string dearCustomer {
            get {
                return ResourceManager.GetString("dearCustomer", resourceCulture);
            }
        }
        
        public static string declarationJoiningContract {
            get {
                return ResourceManager.GetString("declarationJoiningContract", resourceCulture);
            }
        }
        
        public static string decryptCancelInfo {
            get {
                return ResourceManager.GetString("decryptCancelInfo", resourceCulture);
            }
        }
        
        public static string decryptInfo {
            get {
                return ResourceManager.GetString("decryptInfo", resourceCulture);
            }
        }
        
        public static string decryptSignFileError {
            get {
                return ResourceManager.GetString("decryptSignFileError", resourceCulture);
            }
        }
        
        public static string delDoc {
            get {
                return ResourceManager.GetString("delDoc", resourceCulture);
            }
        }
        
        public static string deleteDocsConfirm {
            get {
                return ResourceManager.GetString("deleteDocsConfirm", resourceCulture);
            }
        }
        
        public static string deleteInPromo {
            get {
                return ResourceManager.GetString("deleteInPromo", resourceCulture);
            }
        }
        
        public static string delLocked {
            get {
                return ResourceManager.GetString("delLocked", resourceCulture);
            }
        }
        
        public static string delOk {
            get {
                return ResourceManager.GetString("delOk", resourceCulture);
            }
        }
        
        public static string delRecQry {
            get {
                return ResourceManager.GetString("delRecQry", resourceCulture);
            }
        }
        
        public static string delsOk {
            get {
                return ResourceManager.GetString("delsOk", resourceCulture);
            }
        }
        
        public static string deviceNotFound {
            get {
                return ResourceManager.GetString("deviceNotFound", resourceCulture);
            }
        }
        
        public static string digits {
            get {
                return ResourceManager.GetString("digits", resourceCulture);
            }
        }
        
        public static string dirsAndFilesDelConfirm {
            get {
                return ResourceManager.GetString("dirsAndFilesDelConfirm", resourceCulture);
            }
        }
        
        public static string disableKeyLoginNewUser {
            get {
                return ResourceManager.GetString("disableKeyLoginNewUser", resourceCulture);
            }
        }
        
        public static string docAlreadyContainsSign {
            get {
                return ResourceManager.GetString("docAlreadyContainsSign", resourceCulture);
            }
        }
        
        public static string docLocked {
            get {
                return ResourceManager.GetString("docLocked", resourceCulture);
            }
        }
        
        public static string docLockedByUser {
            get {
                return ResourceManager.GetString("docLockedByUser", resourceCulture);
            }
        }
        
        public static string docNotCreated {
            get {
                return ResourceManager.GetString("docNotCreated", resourceCulture);
            }
        }
        
        public static string docSuccessfully {
            get {
                return ResourceManager.GetString("docSuccessfully", resourceCulture);
            }
        }
        
        public static string documentLocked {
            get {
                return ResourceManager.GetString("documentLocked", resourceCulture);
            }
        }
        
        public static string DocumentNotFound {
            get {
                return ResourceManager.GetString("DocumentNotFound", resourceCulture);
            }
        }
        
        public static string eachDuplicate {
            get {
                return ResourceManager.GetString("eachDuplicate", resourceCulture);
            }
        }
        
        public static string edrpouRequired {
            get {
                return ResourceManager.GetString("edrpouRequired", resourceCulture);
            }
        }
        
        public static string edrpouRules {
            get {
                return ResourceManager.GetString("edrpouRules", resourceCulture);
            }
        }
        
        public static string email {
            get {
                return ResourceManager.GetString("email", resourceCulture);
            }
        }
        
        public static string EmailAlreadyTaken {
            get {
                return ResourceManager.GetString("EmailAlreadyTaken", resourceCulture);
            }
        }
        
        public static string EmployeeDoesNotExist {
            get {
                return ResourceManager.GetString("EmployeeDoesNotExist", resourceCulture);
            }
        }
        
        public static string emptyFieldFSS {
            get {
                return ResourceManager.GetString("emptyFieldFSS", resourceCulture);
            }
        }
        
        public static string emptyProto {
            get {
                return ResourceManager.GetString("emptyProto", resourceCulture);
            }
        }
        
        public static string encryption {
            get {
                return ResourceManager.GetString("encryption", resourceCulture);
            }
        }
        
        public static string encryptKeys {
            get {
                return ResourceManager.GetString("encryptKeys", resourceCulture);
            }
        }
        
        public static string enterFileDeleteDescription {
            get {
                return ResourceManager.GetString("enterFileDeleteDescription", resourceCulture);
            }
        }
        
        public static string enterReasonForRevocation {
            get {
                return ResourceManager.GetString("enterReasonForRevocation", resourceCulture);
            }
        }

        public static string enterSmsCode {
            get {
                return ResourceManager.GetString("enterSmsCode", resourceCulture);
            }
        }

        public static string equalTo {
            get {
                return ResourceManager.GetString("equalTo", resourceCulture);
            }
        }
        
        public static string error {
            get {
                return ResourceManager.GetString("error", resourceCulture);
            }
        }
        
        public static string errorDocFill {
            get {
                return ResourceManager.GetString("errorDocFill", resourceCulture);
            }
        }
        
        public static string errorReportingUpdateDocFatal {
            get {
                return ResourceManager.GetString("errorReportingUpdateDocFatal", resourceCulture);
            }
        }
        
        public static string errorsAbsent {
            get {
                return ResourceManager.GetString("errorsAbsent", resourceCulture);
            }
        }
        
        public static string errorSprEdit {
            get {
                return ResourceManager.GetString("errorSprEdit", resourceCulture);
            }
        }
        
        public static string errorWhileProcessingRequest {
            get {
                return ResourceManager.GetString("errorWhileProcessingRequest", resourceCulture);
            }
        }
        
        public static string expDurAppendixDownload {
            get {
                return ResourceManager.GetString("expDurAppendixDownload", resourceCulture);
            }
        }
        
        public static string expDurDelAppendixes {
            get {
                return ResourceManager.GetString("expDurDelAppendixes", resourceCulture);
            }
        }
        
        public static string expDuringImport {
            get {
                return ResourceManager.GetString("expDuringImport", resourceCulture);
            }
        }
        
        public static string ExportDbf {
            get {
                return ResourceManager.GetString("ExportDbf", resourceCulture);
            }
        }
        
        public static string ExportError {
            get {
                return ResourceManager.GetString("ExportError", resourceCulture);
            }
        }
        
        public static string exportProtocol {
            get {
                return ResourceManager.GetString("exportProtocol", resourceCulture);
            }
        }
        
        public static string ExportXml {
            get {
                return ResourceManager.GetString("ExportXml", resourceCulture);
            }
        }
        
        public static string extension {
            get {
                return ResourceManager.GetString("extension", resourceCulture);
            }
        }
        
        public static string failedRestorePassword {
            get {
                return ResourceManager.GetString("failedRestorePassword", resourceCulture);
            }
        }
        
        public static string failedToVerifyPhone {
            get {
                return ResourceManager.GetString("failedToVerifyPhone", resourceCulture);
            }
        }
        
        public static string failVerifyCode {
            get {
                return ResourceManager.GetString("failVerifyCode", resourceCulture);
            }
        }
        
        public static string FieldCheckBanEmailsDomain {
            get {
                return ResourceManager.GetString("FieldCheckBanEmailsDomain", resourceCulture);
            }
        }
        
        public static string FieldIncorrFormat {
            get {
                return ResourceManager.GetString("FieldIncorrFormat", resourceCulture);
            }
        }
        
        public static string FieldIncorrType {
            get {
                return ResourceManager.GetString("FieldIncorrType", resourceCulture);
            }
        }
        
        public static string FieldLength {
            get {
                return ResourceManager.GetString("FieldLength", resourceCulture);
            }
        }
        
        public static string fieldLengthAfterComa {
            get {
                return ResourceManager.GetString("fieldLengthAfterComa", resourceCulture);
            }
        }
        
        public static string FieldLessThan {
            get {
                return ResourceManager.GetString("FieldLessThan", resourceCulture);
            }
        }
        
        public static string FieldMaxLength {
            get {
                return ResourceManager.GetString("FieldMaxLength", resourceCulture);
            }
        }
        
        public static string FieldMaxValue {
            get {
                return ResourceManager.GetString("FieldMaxValue", resourceCulture);
            }
        }
        
        public static string FieldMinLength {
            get {
                return ResourceManager.GetString("FieldMinLength", resourceCulture);
            }
        }
        
        public static string FieldMinValue {
            get {
                return ResourceManager.GetString("FieldMinValue", resourceCulture);
            }
        }
        
        public static string FieldMoreThan {
            get {
                return ResourceManager.GetString("FieldMoreThan", resourceCulture);
            }
        }
        
        public static string FieldMustBeDate {
            get {
                return ResourceManager.GetString("FieldMustBeDate", resourceCulture);
            }
        }
        
        public static string FieldMustBeEmail {
            get {
                return ResourceManager.GetString("FieldMustBeEmail", resourceCulture);
            }
        }
        
        public static string FieldMustBeNumeric {
            get {
                return ResourceManager.GetString("FieldMustBeNumeric", resourceCulture);
            }
        }
        
        public static string FieldMustBeUnique {
            get {
                return ResourceManager.GetString("FieldMustBeUnique", resourceCulture);
            }
        }
        
        public static string FieldMustMatch {
            get {
                return ResourceManager.GetString("FieldMustMatch", resourceCulture);
            }
        }
        
        public static string FieldPhone {
            get {
                return ResourceManager.GetString("FieldPhone", resourceCulture);
            }
        }
        
        public static string FieldRange {
            get {
                return ResourceManager.GetString("FieldRange", resourceCulture);
            }
        }
        
        public static string FieldRangeLength {
            get {
                return ResourceManager.GetString("FieldRangeLength", resourceCulture);
            }
        }
        
        public static string FieldRequiredAndMaxLength {
            get {
                return ResourceManager.GetString("FieldRequiredAndMaxLength", resourceCulture);
            }
        }
        
        public static string fieldsRequired {
            get {
                return ResourceManager.GetString("fieldsRequired", resourceCulture);
            }
        }
        
        public static string fileDeleteConfirm {
            get {
                return ResourceManager.GetString("fileDeleteConfirm", resourceCulture);
            }
        }
        
        public static string fileDeleteDescription {
            get {
                return ResourceManager.GetString("fileDeleteDescription", resourceCulture);
            }
        }
        
        public static string FileEmpty {
            get {
                return ResourceManager.GetString("FileEmpty", resourceCulture);
            }
        }
        
        public static string FileExtension {
            get {
                return ResourceManager.GetString("FileExtension", resourceCulture);
            }
        }
        
        public static string FileMaxSize {
            get {
                return ResourceManager.GetString("FileMaxSize", resourceCulture);
            }
        }
        
        public static string FileSize {
            get {
                return ResourceManager.GetString("FileSize", resourceCulture);
            }
        }
        
        public static string fillDocRoute {
            get {
                return ResourceManager.GetString("fillDocRoute", resourceCulture);
            }
        }
        
        public static string fillEditLineNumber {
            get {
                return ResourceManager.GetString("fillEditLineNumber", resourceCulture);
            }
        }
        
        public static string fillEnterpriseCard {
            get {
                return ResourceManager.GetString("fillEnterpriseCard", resourceCulture);
            }
        }
        
        public static string fillingExecuted {
            get {
                return ResourceManager.GetString("fillingExecuted", resourceCulture);
            }
        }
        
        public static string fillPartnerContactsForSend {
            get {
                return ResourceManager.GetString("fillPartnerContactsForSend", resourceCulture);
            }
        }
        
        public static string filterDataNotSpecForCurrOrg {
            get {
                return ResourceManager.GetString("filterDataNotSpecForCurrOrg", resourceCulture);
            }
        }
        
        public static string fiscalization {
            get {
                return ResourceManager.GetString("fiscalization", resourceCulture);
            }
        }

        public static string folderNotFound {
            get {
                return ResourceManager.GetString("folderNotFound", resourceCulture);
            }
        }

        public static string fopGrp1NoEmp {
            get {
                return ResourceManager.GetString("fopGrp1NoEmp", resourceCulture);
            }
        }
        
        public static string forbidenUserName {
            get {
                return ResourceManager.GetString("forbidenUserName", resourceCulture);
            }
        }
        
        public static string forCash {
            get {
                return ResourceManager.GetString("forCash", resourceCulture);
            }
        }
        
        public static string forgotPassEmailSubj {
            get {
                return ResourceManager.GetString("forgotPassEmailSubj", resourceCulture);
            }
        }
        
        public static string formModified {
            get {
                return ResourceManager.GetString("formModified", resourceCulture);
            }
        }
        
        public static string FormNotFound {
            get {
                return ResourceManager.GetString("FormNotFound", resourceCulture);
            }
        }
        
        public static string forPassEmailSubj {
            get {
                return ResourceManager.GetString("forPassEmailSubj", resourceCulture);
            }
        }
        
        public static string freeLicense {
            get {
                return ResourceManager.GetString("freeLicense", resourceCulture);
            }
        }
        
        public static string freeLicenseInfo {
            get {
                return ResourceManager.GetString("freeLicenseInfo", resourceCulture);
            }
        }
        
        public static string genCertCancel {
            get {
                return ResourceManager.GetString("genCertCancel", resourceCulture);
            }
        }
        
        public static string generateCertifRequests {
            get {
                return ResourceManager.GetString("generateCertifRequests", resourceCulture);
            }
        }
        
        public static string getMore {
            get {
                return ResourceManager.GetString("getMore", resourceCulture);
            }
        }
        
        public static string goTo {
            get {
                return ResourceManager.GetString("goTo", resourceCulture);
            }
        }
        
        public static string goToLink {
            get {
                return ResourceManager.GetString("goToLink", resourceCulture);
            }
        }
        
        public static string govBudgetOn {
            get {
                return ResourceManager.GetString("govBudgetOn", resourceCulture);
            }
        }
        
        public static string groupDelete {
            get {
                return ResourceManager.GetString("groupDelete", resourceCulture);
            }
        }
        
        public static string groupNameEmpty {
            get {
                return ResourceManager.GetString("groupNameEmpty", resourceCulture);
            }
        }
        
        public static string happyToWelcome {
            get {
                return ResourceManager.GetString("happyToWelcome", resourceCulture);
            }
        }
        
        public static string hasMedocLicense {
            get {
                return ResourceManager.GetString("hasMedocLicense", resourceCulture);
            }
        }
        
        public static string haveESP {
            get {
                return ResourceManager.GetString("haveESP", resourceCulture);
            }
        }
        
        public static string havenotESP {
            get {
                return ResourceManager.GetString("havenotESP", resourceCulture);
            }
        }
        
        public static string hbGoodsEmpty {
            get {
                return ResourceManager.GetString("hbGoodsEmpty", resourceCulture);
            }
        }
        
        public static string hrefCopied {
            get {
                return ResourceManager.GetString("hrefCopied", resourceCulture);
            }
        }
        
        public static string ImportError {
            get {
                return ResourceManager.GetString("ImportError", resourceCulture);
            }
        }
        
        public static string importParseError {
            get {
                return ResourceManager.GetString("importParseError", resourceCulture);
            }
        }
        
        public static string importToPromo {
            get {
                return ResourceManager.GetString("importToPromo", resourceCulture);
            }
        }
        
        public static string incomingMailProcessing {
            get {
                return ResourceManager.GetString("incomingMailProcessing", resourceCulture);
            }
        }
        
        public static string incorectParent {
            get {
                return ResourceManager.GetString("incorectParent", resourceCulture);
            }
        }
        
        public static string incorrectEmail {
            get {
                return ResourceManager.GetString("incorrectEmail", resourceCulture);
            }
        }
        
        public static string incorrectTel {
            get {
                return ResourceManager.GetString("incorrectTel", resourceCulture);
            }
        }
        
        public static string inDemoModeFeatureNotAvailableForDocuments {
            get {
                return ResourceManager.GetString("inDemoModeFeatureNotAvailableForDocuments", resourceCulture);
            }
        }
        
        public static string innNotRequired {
            get {
                return ResourceManager.GetString("innNotRequired", resourceCulture);
            }
        }
        
        public static string innRules {
            get {
                return ResourceManager.GetString("innRules", resourceCulture);
            }
        }
        
        public static string inPromoModeFeatureNotAvailableForDocuments {
            get {
                return ResourceManager.GetString("inPromoModeFeatureNotAvailableForDocuments", resourceCulture);
            }
        }
        
        public static string InsufficientPermissionsToPerformTheOperation {
            get {
                return ResourceManager.GetString("InsufficientPermissionsToPerformTheOperation", resourceCulture);
            }
        }
        
        public static string intersectionOfRanges {
            get {
                return ResourceManager.GetString("intersectionOfRanges", resourceCulture);
            }
        }
        
        public static string invalidInputParameters {
            get {
                return ResourceManager.GetString("invalidInputParameters", resourceCulture);
            }
        }
        
        public static string invalidSmsCode {
            get {
                return ResourceManager.GetString("invalidSmsCode", resourceCulture);
            }
        }
        
        public static string isSuccessSend {
            get {
                return ResourceManager.GetString("isSuccessSend", resourceCulture);
            }
        }
        
        public static string jurIsRequired {
            get {
                return ResourceManager.GetString("jurIsRequired", resourceCulture);
            }
        }
        
        public static string lastStepToEnd {
            get {
                return ResourceManager.GetString("lastStepToEnd", resourceCulture);
            }
        }
        
        public static string licenseExpires {
            get {
                return ResourceManager.GetString("licenseExpires", resourceCulture);
            }
        }
        
        public static string loading {
            get {
                return ResourceManager.GetString("loading", resourceCulture);
            }
        }
        
        public static string loadSignImg {
            get {
                return ResourceManager.GetString("loadSignImg", resourceCulture);
            }
        }
        
        public static string loadWorkersToForm {
            get {
                return ResourceManager.GetString("loadWorkersToForm", resourceCulture);
            }
        }
        
        public static string mailerState {
            get {
                return ResourceManager.GetString("mailerState", resourceCulture);
            }
        }
        
        public static string makeFirstStep {
            get {
                return ResourceManager.GetString("makeFirstStep", resourceCulture);
            }
        }
        
        public static string max {
            get {
                return ResourceManager.GetString("max", resourceCulture);
            }
        }
        
        public static string maxColsRows {
            get {
                return ResourceManager.GetString("maxColsRows", resourceCulture);
            }
        }
        
        public static string maxlength {
            get {
                return ResourceManager.GetString("maxlength", resourceCulture);
            }
        }
        
        public static string medocLicToBy {
            get {
                return ResourceManager.GetString("medocLicToBy", resourceCulture);
            }
        }
        
        public static string merchantIdIsExists {
            get {
                return ResourceManager.GetString("merchantIdIsExists", resourceCulture);
            }
        }
        
        public static string MessageIsNotDocInBlank {
            get {
                return ResourceManager.GetString("MessageIsNotDocInBlank", resourceCulture);
            }
        }
        
        public static string MessageOperationInDemo {
            get {
                return ResourceManager.GetString("MessageOperationInDemo", resourceCulture);
            }
        }
        
        public static string min {
            get {
                return ResourceManager.GetString("min", resourceCulture);
            }
        }
        
        public static string minlength {
            get {
                return ResourceManager.GetString("minlength", resourceCulture);
            }
        }
        
        public static string missingSign {
            get {
                return ResourceManager.GetString("missingSign", resourceCulture);
            }
        }
        
        public static string movedToArchiveSuccess {
            get {
                return ResourceManager.GetString("movedToArchiveSuccess", resourceCulture);
            }
        }
        
        public static string moveLockedDoc {
            get {
                return ResourceManager.GetString("moveLockedDoc", resourceCulture);
            }
        }
        
        public static string moveOk {
            get {
                return ResourceManager.GetString("moveOk", resourceCulture);
            }
        }
        
        public static string movesOk {
            get {
                return ResourceManager.GetString("movesOk", resourceCulture);
            }
        }
        
        public static string NameAlreadyTaken {
            get {
                return ResourceManager.GetString("NameAlreadyTaken", resourceCulture);
            }
        }
        
        public static string needChangeDefaultRole {
            get {
                return ResourceManager.GetString("needChangeDefaultRole", resourceCulture);
            }
        }
        
        public static string networkError {
            get {
                return ResourceManager.GetString("networkError", resourceCulture);
            }
        }
        
        public static string networkIsAvailable {
            get {
                return ResourceManager.GetString("networkIsAvailable", resourceCulture);
            }
        }
        
        public static string newEmailEqualCurrently {
            get {
                return ResourceManager.GetString("newEmailEqualCurrently", resourceCulture);
            }
        }
        
        public static string newMessage {
            get {
                return ResourceManager.GetString("newMessage", resourceCulture);
            }
        }
        
        public static string newPasswordMustBeDifferentFromAdminPass {
            get {
                return ResourceManager.GetString("newPasswordMustBeDifferentFromAdminPass", resourceCulture);
            }
        }
        
        public static string newPasswordMustBeDifferentFromPrevious {
            get {
                return ResourceManager.GetString("newPasswordMustBeDifferentFromPrevious", resourceCulture);
            }
        }
        
        public static string newPhoneEqualCurrently {
            get {
                return ResourceManager.GetString("newPhoneEqualCurrently", resourceCulture);
            }
        }
        
        public static string NewPushMessage {
            get {
                return ResourceManager.GetString("NewPushMessage", resourceCulture);
            }
        }
        
        public static string noAccessDocs {
            get {
                return ResourceManager.GetString("noAccessDocs", resourceCulture);
            }
        }
        
        public static string noChanges {
            get {
                return ResourceManager.GetString("noChanges", resourceCulture);
            }
        }
        
        public static string NoConnectedDevices {
            get {
                return ResourceManager.GetString("NoConnectedDevices", resourceCulture);
            }
        }
        
        public static string noDataDisplay {
            get {
                return ResourceManager.GetString("noDataDisplay", resourceCulture);
            }
        }
        
        public static string noDelete {
            get {
                return ResourceManager.GetString("noDelete", resourceCulture);
            }
        }
        
        public static string noDifferencesIdentified {
            get {
                return ResourceManager.GetString("noDifferencesIdentified", resourceCulture);
            }
        }
        
        public static string noDoc {
            get {
                return ResourceManager.GetString("noDoc", resourceCulture);
            }
        }
        
        public static string noEntryReportingLite {
            get {
                return ResourceManager.GetString("noEntryReportingLite", resourceCulture);
            }
        }
        
        public static string noErrorsInDocument {
            get {
                return ResourceManager.GetString("noErrorsInDocument", resourceCulture);
            }
        }
        
        public static string NoExportToControlDepartment {
            get {
                return ResourceManager.GetString("NoExportToControlDepartment", resourceCulture);
            }
        }
        
        public static string noFilesToSign {
            get {
                return ResourceManager.GetString("noFilesToSign", resourceCulture);
            }
        }
        
        public static string noImage {
            get {
                return ResourceManager.GetString("noImage", resourceCulture);
            }
        }
        
        public static string NoOneFileExported {
            get {
                return ResourceManager.GetString("NoOneFileExported", resourceCulture);
            }
        }
        
        public static string noRelevantDocumentSubmitRequestToErpn {
            get {
                return ResourceManager.GetString("noRelevantDocumentSubmitRequestToErpn", resourceCulture);
            }
        }
        
        public static string noSecretKeys {
            get {
                return ResourceManager.GetString("noSecretKeys", resourceCulture);
            }
        }
        
        public static string noSecretKeysForType {
            get {
                return ResourceManager.GetString("noSecretKeysForType", resourceCulture);
            }
        }
        
        public static string noShowDoc {
            get {
                return ResourceManager.GetString("noShowDoc", resourceCulture);
            }
        }
        
        public static string noSignDuplicate {
            get {
                return ResourceManager.GetString("noSignDuplicate", resourceCulture);
            }
        }
        
        public static string noSignSettings {
            get {
                return ResourceManager.GetString("noSignSettings", resourceCulture);
            }
        }
        
        public static string noSuchRowsInPn {
            get {
                return ResourceManager.GetString("noSuchRowsInPn", resourceCulture);
            }
        }
        
        public static string notAvailableForBratavexCash {
            get {
                return ResourceManager.GetString("notAvailableForBratavexCash", resourceCulture);
            }
        }
        
        public static string notAvailableOnBratavexCash {
            get {
                return ResourceManager.GetString("notAvailableOnBratavexCash", resourceCulture);
            }
        }
        
        public static string notContainSpecchars {
            get {
                return ResourceManager.GetString("notContainSpecchars", resourceCulture);
            }
        }
        
        public static string notDownloadEmpyFile {
            get {
                return ResourceManager.GetString("notDownloadEmpyFile", resourceCulture);
            }
        }
        
        public static string notEnoughDataToPerformOperation {
            get {
                return ResourceManager.GetString("notEnoughDataToPerformOperation", resourceCulture);
            }
        }
        
        public static string notEnoughPermissions {
            get {
                return ResourceManager.GetString("notEnoughPermissions", resourceCulture);
            }
        }
        
        public static string notExist {
            get {
                return ResourceManager.GetString("notExist", resourceCulture);
            }
        }
        
        public static string noTmplBody {
            get {
                return ResourceManager.GetString("noTmplBody", resourceCulture);
            }
        }
        
        public static string notSpecified {
            get {
                return ResourceManager.GetString("notSpecified", resourceCulture);
            }
        }
        
        public static string notUnique {
            get {
                return ResourceManager.GetString("notUnique", resourceCulture);
            }
        }
        
        public static string notValidDateOrNum {
            get {
                return ResourceManager.GetString("notValidDateOrNum", resourceCulture);
            }
        }
        
        public static string NoVisualViewDoc {
            get {
                return ResourceManager.GetString("NoVisualViewDoc", resourceCulture);
            }
        }
        
        public static string number {
            get {
                return ResourceManager.GetString("number", resourceCulture);
            }
        }
        
        public static string numberRules {
            get {
                return ResourceManager.GetString("numberRules", resourceCulture);
            }
        }
        
        public static string onlinePayment {
            get {
                return ResourceManager.GetString("onlinePayment", resourceCulture);
            }
        }
        
        public static string onlyForTaxPayers {
            get {
                return ResourceManager.GetString("onlyForTaxPayers", resourceCulture);
            }
        }
        
        public static string onlyUkrainian {
            get {
                return ResourceManager.GetString("onlyUkrainian", resourceCulture);
            }
        }
        
        public static string operationCanceled {
            get {
                return ResourceManager.GetString("operationCanceled", resourceCulture);
            }
        }
        
        public static string operationForbidden {
            get {
                return ResourceManager.GetString("operationForbidden", resourceCulture);
            }
        }
        
        public static string operationIsComplete {
            get {
                return ResourceManager.GetString("operationIsComplete", resourceCulture);
            }
        }
        
        public static string operIsDenied {
            get {
                return ResourceManager.GetString("operIsDenied", resourceCulture);
            }
        }
        
        public static string organizationExist {
            get {
                return ResourceManager.GetString("organizationExist", resourceCulture);
            }
        }
        
        public static string organizationExistsInUser {
            get {
                return ResourceManager.GetString("organizationExistsInUser", resourceCulture);
            }
        }
        
        public static string organizationExistsWithLogin {
            get {
                return ResourceManager.GetString("organizationExistsWithLogin", resourceCulture);
            }
        }
        
        public static string organizationHasAdmin {
            get {
                return ResourceManager.GetString("organizationHasAdmin", resourceCulture);
            }
        }
        
        public static string organizationIsAlreadyInDatabase {
            get {
                return ResourceManager.GetString("organizationIsAlreadyInDatabase", resourceCulture);
            }
        }
        
        public static string organizationIsPromoInfo {
            get {
                return ResourceManager.GetString("organizationIsPromoInfo", resourceCulture);
            }
        }
        
        public static string organizationsWillBeDestroyedForever {
            get {
                return ResourceManager.GetString("organizationsWillBeDestroyedForever", resourceCulture);
            }
        }
        
        public static string orgDeleted {
            get {
                return ResourceManager.GetString("orgDeleted", resourceCulture);
            }
        }
        
        public static string ownerIsChanged {
            get {
                return ResourceManager.GetString("ownerIsChanged", resourceCulture);
            }
        }
        
        public static string packSignDocInfo {
            get {
                return ResourceManager.GetString("packSignDocInfo", resourceCulture);
            }
        }
        
        public static string parseCancelInfo {
            get {
                return ResourceManager.GetString("parseCancelInfo", resourceCulture);
            }
        }
        
        public static string partnerSuspended {
            get {
                return ResourceManager.GetString("partnerSuspended", resourceCulture);
            }
        }
        
        public static string passConfirm {
            get {
                return ResourceManager.GetString("passConfirm", resourceCulture);
            }
        }
        
        public static string passwordChangeSuccessful {
            get {
                return ResourceManager.GetString("passwordChangeSuccessful", resourceCulture);
            }
        }
        
        public static string PasswordEmpty {
            get {
                return ResourceManager.GetString("PasswordEmpty", resourceCulture);
            }
        }
        
        public static string PasswordMismatch {
            get {
                return ResourceManager.GetString("PasswordMismatch", resourceCulture);
            }
        }
        
        public static string PasswordRequireDigit {
            get {
                return ResourceManager.GetString("PasswordRequireDigit", resourceCulture);
            }
        }
        
        public static string PasswordRequireLower {
            get {
                return ResourceManager.GetString("PasswordRequireLower", resourceCulture);
            }
        }
        
        public static string PasswordRequireNonLetterOrDigit {
            get {
                return ResourceManager.GetString("PasswordRequireNonLetterOrDigit", resourceCulture);
            }
        }
        
        public static string PasswordRequireUpper {
            get {
                return ResourceManager.GetString("PasswordRequireUpper", resourceCulture);
            }
        }
        
        public static string PasswordTooShort {
            get {
                return ResourceManager.GetString("PasswordTooShort", resourceCulture);
            }
        }
        
        public static string payAttention {
            get {
                return ResourceManager.GetString("payAttention", resourceCulture);
            }
        }
        
        public static string payingTaxesWrongPeriod {
            get {
                return ResourceManager.GetString("payingTaxesWrongPeriod", resourceCulture);
            }
        }
        
        public static string pdocAddExtErr {
            get {
                return ResourceManager.GetString("pdocAddExtErr", resourceCulture);
            }
        }
        
        public static string pdocAddMaxCountErr {
            get {
                return ResourceManager.GetString("pdocAddMaxCountErr", resourceCulture);
            }
        }
        
        public static string pdocAddMaxSizeErr {
            get {
                return ResourceManager.GetString("pdocAddMaxSizeErr", resourceCulture);
            }
        }
        
        public static string personsDictIsActual {
            get {
                return ResourceManager.GetString("personsDictIsActual", resourceCulture);
            }
        }
        
        public static string personsDictIsRefreshed {
            get {
                return ResourceManager.GetString("personsDictIsRefreshed", resourceCulture);
            }
        }
        
        public static string pleaseSelectFiles {
            get {
                return ResourceManager.GetString("pleaseSelectFiles", resourceCulture);
            }
        }
        
        public static string possibleAnswers {
            get {
                return ResourceManager.GetString("possibleAnswers", resourceCulture);
            }
        }
        
        public static string preparing {
            get {
                return ResourceManager.GetString("preparing", resourceCulture);
            }
        }
        
        public static string preparingDocs {
            get {
                return ResourceManager.GetString("preparingDocs", resourceCulture);
            }
        }
        
        public static string privatePolicyNotAccepted {
            get {
                return ResourceManager.GetString("privatePolicyNotAccepted", resourceCulture);
            }
        }
        
        public static string processing {
            get {
                return ResourceManager.GetString("processing", resourceCulture);
            }
        }
        
        public static string procStatusSuccess {
            get {
                return ResourceManager.GetString("procStatusSuccess", resourceCulture);
            }
        }
        
        public static string PropertyValueInvalid {
            get {
                return ResourceManager.GetString("PropertyValueInvalid", resourceCulture);
            }
        }
        
        public static string PropertyValueRequired {
            get {
                return ResourceManager.GetString("PropertyValueRequired", resourceCulture);
            }
        }
        
        public static string protocolAndReceipts {
            get {
                return ResourceManager.GetString("protocolAndReceipts", resourceCulture);
            }
        }
        
        public static string pwdIsReset {
            get {
                return ResourceManager.GetString("pwdIsReset", resourceCulture);
            }
        }
        
        public static string qryIsSent {
            get {
                return ResourceManager.GetString("qryIsSent", resourceCulture);
            }
        }
        
        public static string range {
            get {
                return ResourceManager.GetString("range", resourceCulture);
            }
        }
        
        public static string rangelength {
            get {
                return ResourceManager.GetString("rangelength", resourceCulture);
            }
        }
        
        public static string rangeOfRowsNotMatchInPn {
            get {
                return ResourceManager.GetString("rangeOfRowsNotMatchInPn", resourceCulture);
            }
        }
        
        public static string readAndSignEula {
            get {
                return ResourceManager.GetString("readAndSignEula", resourceCulture);
            }
        }
        
        public static string recalcIsFinished {
            get {
                return ResourceManager.GetString("recalcIsFinished", resourceCulture);
            }
        }
        
        public static string recalcSumBy {
            get {
                return ResourceManager.GetString("recalcSumBy", resourceCulture);
            }
        }
        
        public static string recalcSumByTabl {
            get {
                return ResourceManager.GetString("recalcSumByTabl", resourceCulture);
            }
        }
        
        public static string refDocCreatedStatuses {
            get {
                return ResourceManager.GetString("refDocCreatedStatuses", resourceCulture);
            }
        }
        
        public static string regEmailBody {
            get {
                return ResourceManager.GetString("regEmailBody", resourceCulture);
            }
        }
        
        public static string regEmailSubj {
            get {
                return ResourceManager.GetString("regEmailSubj", resourceCulture);
            }
        }
        
        public static string registrationSuccessful {
            get {
                return ResourceManager.GetString("registrationSuccessful", resourceCulture);
            }
        }
        
        public static string rememberThat {
            get {
                return ResourceManager.GetString("rememberThat", resourceCulture);
            }
        }
        
        public static string remote {
            get {
                return ResourceManager.GetString("remote", resourceCulture);
            }
        }
        
        public static string RemoveAuditor {
            get {
                return ResourceManager.GetString("RemoveAuditor", resourceCulture);
            }
        }
        
        public static string removeDocOk {
            get {
                return ResourceManager.GetString("removeDocOk", resourceCulture);
            }
        }
        
        public static string removeDocsOk {
            get {
                return ResourceManager.GetString("removeDocsOk", resourceCulture);
            }
        }
        
        public static string removeDocsToTrashConfirm {
            get {
                return ResourceManager.GetString("removeDocsToTrashConfirm", resourceCulture);
            }
        }
        
        public static string removingCustomRoleUser {
            get {
                return ResourceManager.GetString("removingCustomRoleUser", resourceCulture);
            }
        }
        
        public static string removingMessageProvider {
            get {
                return ResourceManager.GetString("removingMessageProvider", resourceCulture);
            }
        }
        
        public static string reportCantBeSent {
            get {
                return ResourceManager.GetString("reportCantBeSent", resourceCulture);
            }
        }
        
        public static string required {
            get {
                return ResourceManager.GetString("required", resourceCulture);
            }
        }
        
        public static string requiredCertReissue {
            get {
                return ResourceManager.GetString("requiredCertReissue", resourceCulture);
            }
        }
        
        public static string requiredCertReissueSuccessful {
            get {
                return ResourceManager.GetString("requiredCertReissueSuccessful", resourceCulture);
            }
        }
        
        public static string requiredColumnsMatched {
            get {
                return ResourceManager.GetString("requiredColumnsMatched", resourceCulture);
            }
        }
        
        public static string requisitesPeriodSelectError {
            get {
                return ResourceManager.GetString("requisitesPeriodSelectError", resourceCulture);
            }
        }
        
        public static string restoreDocsSuccess {
            get {
                return ResourceManager.GetString("restoreDocsSuccess", resourceCulture);
            }
        }
        
        public static string rowIsMissingInPn {
            get {
                return ResourceManager.GetString("rowIsMissingInPn", resourceCulture);
            }
        }
        
        public static string saveChanges {
            get {
                return ResourceManager.GetString("saveChanges", resourceCulture);
            }
        }
        
        public static string savePrintSettings {
            get {
                return ResourceManager.GetString("savePrintSettings", resourceCulture);
            }
        }
        
        public static string saving {
            get {
                return ResourceManager.GetString("saving", resourceCulture);
            }
        }
        
        public static string selectElement {
            get {
                return ResourceManager.GetString("selectElement", resourceCulture);
            }
        }
        
        public static string selectFilesToDownload {
            get {
                return ResourceManager.GetString("selectFilesToDownload", resourceCulture);
            }
        }
        
        public static string selectInnToClean {
            get {
                return ResourceManager.GetString("selectInnToClean", resourceCulture);
            }
        }
        
        public static string SenderBlock {
            get {
                return ResourceManager.GetString("SenderBlock", resourceCulture);
            }
        }
        
        public static string sendGovBudgetQuery {
            get {
                return ResourceManager.GetString("sendGovBudgetQuery", resourceCulture);
            }
        }
        
        public static string sending {
            get {
                return ResourceManager.GetString("sending", resourceCulture);
            }
        }
        
        public static string sendProtocol {
            get {
                return ResourceManager.GetString("sendProtocol", resourceCulture);
            }
        }
        
        public static string serverError {
            get {
                return ResourceManager.GetString("serverError", resourceCulture);
            }
        }
        
        public static string serviceAuthorizationError {
            get {
                return ResourceManager.GetString("serviceAuthorizationError", resourceCulture);
            }
        }
        
        public static string serviceNotAvailable {
            get {
                return ResourceManager.GetString("serviceNotAvailable", resourceCulture);
            }
        }
        
        public static string serviceNotFound {
            get {
                return ResourceManager.GetString("serviceNotFound", resourceCulture);
            }
        }
        
        public static string serviceUnavailable {
            get {
                return ResourceManager.GetString("serviceUnavailable", resourceCulture);
            }
        }
        
        public static string serviceUpdates {
            get {
                return ResourceManager.GetString("serviceUpdates", resourceCulture);
            }
        }
        
        public static string serviсeUnavailable {
            get {
                return ResourceManager.GetString("serviсeUnavailable", resourceCulture);
            }
        }
        
        public static string setRequiredValue {
            get {
                return ResourceManager.GetString("setRequiredValue", resourceCulture);
            }
        }
        
        public static string signatureError {
            get {
                return ResourceManager.GetString("signatureError", resourceCulture);
            }
        }
        
        public static string signing {
            get {
                return ResourceManager.GetString("signing", resourceCulture);
            }
        }
        
        public static string skipExistVendorCode {
            get {
                return ResourceManager.GetString("skipExistVendorCode", resourceCulture);
            }
        }
        
        public static string SmsServiсeUnavailable {
            get {
                return ResourceManager.GetString("SmsServiсeUnavailable", resourceCulture);
            }
        }
        
        public static string specColsCount {
            get {
                return ResourceManager.GetString("specColsCount", resourceCulture);
            }
        }
        
        public static string specifyReason {
            get {
                return ResourceManager.GetString("specifyReason", resourceCulture);
            }
        }
        
        public static string specRowsCount {
            get {
                return ResourceManager.GetString("specRowsCount", resourceCulture);
            }
        }
        
        public static string staticReportsWithErr {
            get {
                return ResourceManager.GetString("staticReportsWithErr", resourceCulture);
            }
        }
        
        public static string successfully {
            get {
                return ResourceManager.GetString("successfully", resourceCulture);
            }
        }
        
        public static string successfullyActivated {
            get {
                return ResourceManager.GetString("successfullyActivated", resourceCulture);
            }
        }
        
        public static string successfullyCompleted {
            get {
                return ResourceManager.GetString("successfullyCompleted", resourceCulture);
            }
        }
        
        public static string successHrefSend {
            get {
                return ResourceManager.GetString("successHrefSend", resourceCulture);
            }
        }
        
        public static string successJoinToPTAKH {
            get {
                return ResourceManager.GetString("successJoinToPTAKH", resourceCulture);
            }
        }
        
        public static string successRegistered {
            get {
                return ResourceManager.GetString("successRegistered", resourceCulture);
            }
        }
        
        public static string successRestorePassword {
            get {
                return ResourceManager.GetString("successRestorePassword", resourceCulture);
            }
        }
        
        public static string sumNotMatch {
            get {
                return ResourceManager.GetString("sumNotMatch", resourceCulture);
            }
        }
        
        public static string syncCompleted {
            get {
                return ResourceManager.GetString("syncCompleted", resourceCulture);
            }
        }
        
        public static string testModIsActive {
            get {
                return ResourceManager.GetString("testModIsActive", resourceCulture);
            }
        }
        
        public static string thankYouForChoose {
            get {
                return ResourceManager.GetString("thankYouForChoose", resourceCulture);
            }
        }
        
        public static string TheNewPasswordAndConfirmationPasswordDoNotMatch {
            get {
                return ResourceManager.GetString("TheNewPasswordAndConfirmationPasswordDoNotMatch", resourceCulture);
            }
        }
        
        public static string ThePasswordAndConfirmationPasswordDoNotMatch {
            get {
                return ResourceManager.GetString("ThePasswordAndConfirmationPasswordDoNotMatch", resourceCulture);
            }
        }
        
        public static string thisFeatureIsOnlySupportedOnWindows {
            get {
                return ResourceManager.GetString("thisFeatureIsOnlySupportedOnWindows", resourceCulture);
            }
        }
        
        public static string timeStampError {
            get {
                return ResourceManager.GetString("timeStampError", resourceCulture);
            }
        }
        
        public static string TooWideDateRange {
            get {
                return ResourceManager.GetString("TooWideDateRange", resourceCulture);
            }
        }
        
        public static string toRecoverDataForLogin {
            get {
                return ResourceManager.GetString("toRecoverDataForLogin", resourceCulture);
            }
        }
        
        public static string toSignActionAvailable {
            get {
                return ResourceManager.GetString("toSignActionAvailable", resourceCulture);
            }
        }
        
        public static string UnableToDeleteLastRole {
            get {
                return ResourceManager.GetString("UnableToDeleteLastRole", resourceCulture);
            }
        }
        
        public static string unauthorizedRequest {
            get {
                return ResourceManager.GetString("unauthorizedRequest", resourceCulture);
            }
        }
        
        public static string UnavaibleFunctionInDemo {
            get {
                return ResourceManager.GetString("UnavaibleFunctionInDemo", resourceCulture);
            }
        }
        
        public static string unnableToChangeRootPageParent {
            get {
                return ResourceManager.GetString("unnableToChangeRootPageParent", resourceCulture);
            }
        }
        
        public static string updOk {
            get {
                return ResourceManager.GetString("updOk", resourceCulture);
            }
        }
        
        public static string url {
            get {
                return ResourceManager.GetString("url", resourceCulture);
            }
        }
        
        public static string urlWithThisAlreadyExists {
            get {
                return ResourceManager.GetString("urlWithThisAlreadyExists", resourceCulture);
            }
        }
        
        public static string userAlreadyExists {
            get {
                return ResourceManager.GetString("userAlreadyExists", resourceCulture);
            }
        }
        
        public static string userEmailDoesNotExist {
            get {
                return ResourceManager.GetString("userEmailDoesNotExist", resourceCulture);
            }
        }
        
        public static string userHaAaccessToOrganization {
            get {
                return ResourceManager.GetString("userHaAaccessToOrganization", resourceCulture);
            }
        }
        
        public static string UserIsAuditor {
            get {
                return ResourceManager.GetString("UserIsAuditor", resourceCulture);
            }
        }
        
        public static string userKeyOrPhoneDoesNotExist {
            get {
                return ResourceManager.GetString("userKeyOrPhoneDoesNotExist", resourceCulture);
            }
        }
        
        public static string usernameDoesNotExist {
            get {
                return ResourceManager.GetString("usernameDoesNotExist", resourceCulture);
            }
        }
        
        public static string userNotExist {
            get {
                return ResourceManager.GetString("userNotExist", resourceCulture);
            }
        }
        
        public static string userPhoneDoesNotExist {
            get {
                return ResourceManager.GetString("userPhoneDoesNotExist", resourceCulture);
            }
        }
        
        public static string validValue {
            get {
                return ResourceManager.GetString("validValue", resourceCulture);
            }
        }
        
        public static string ValueAlreadyExists {
            get {
                return ResourceManager.GetString("ValueAlreadyExists", resourceCulture);
            }
        }

        public static string valueMustBeUnique {
            get {
                return ResourceManager.GetString("valueMustBeUnique", resourceCulture);
            }
        }
        
        public static string verifyCode {
            get {
                return ResourceManager.GetString("verifyCode", resourceCulture);
            }
        }
        
        public static string verifyLogin {
            get {
                return ResourceManager.GetString("verifyLogin", resourceCulture);
            }
        }
        
        public static string verifyPhoneNumber {
            get {
                return ResourceManager.GetString("verifyPhoneNumber", resourceCulture);
            }
        }
        
        public static string wait {
            get {
                return ResourceManager.GetString("wait", resourceCulture);
            }
        }
        
        public static string waitCheckDoc {
            get {
                return ResourceManager.GetString("waitCheckDoc", resourceCulture);
            }
        }
        
        public static string waitProtoDoc {
            get {
                return ResourceManager.GetString("waitProtoDoc", resourceCulture);
            }
        }
        
        public static string withLicenceOnly {
            get {
                return ResourceManager.GetString("withLicenceOnly", resourceCulture);
            }
        }
        
        public static string wrongDateBeginToEnd {
            get {
                return ResourceManager.GetString("wrongDateBeginToEnd", resourceCulture);
            }
        }
        
        public static string WrongDateRange {
            get {
                return ResourceManager.GetString("WrongDateRange", resourceCulture);
            }
        }
        
        public static string wrongFullName {
            get {
                return ResourceManager.GetString("wrongFullName", resourceCulture);
            }
        }
        
        public static string wrongIdentNum {
            get {
                return ResourceManager.GetString("wrongIdentNum", resourceCulture);
            }
        }
        
        public static string wrongInput {
            get {
                return ResourceManager.GetString("wrongInput", resourceCulture);
            }
        }
        
        public static string wrongLengthNameFile {
            get {
                return ResourceManager.GetString("wrongLengthNameFile", resourceCulture);
            }
        }
        
        public static string wrongLoginOrCode {
            get {
                return ResourceManager.GetString("wrongLoginOrCode", resourceCulture);
            }
        }
        
        public static string wrongLoginOrPassword {
            get {
                return ResourceManager.GetString("wrongLoginOrPassword", resourceCulture);
            }
        }
        
        public static string wrongRkRowsFormat {
            get {
                return ResourceManager.GetString("wrongRkRowsFormat", resourceCulture);
            }
        }
        
        public static string wrongSendFinalReceipt {
            get {
                return ResourceManager.GetString("wrongSendFinalReceipt", resourceCulture);
            }
        }
        
        public static string youRegistered {
            get {
                return ResourceManager.GetString("youRegistered", resourceCulture);
            }
        }
        
        public static string youSentReqToResetPass {
            get {
                return ResourceManager.GetString("youSentReqToResetPass", resourceCulture);
            }
        }
    }
}
