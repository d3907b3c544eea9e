namespace CrsWeb.Resources.Models {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ButtonsResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ButtonsResource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("CrsWeb.Resources.Models.ButtonsResource", typeof(ButtonsResource).Assembly);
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
        
        public static string accept {
            get {
                return ResourceManager.GetString("accept", resourceCulture);
            }
        }
        
        public static string activated {
            get {
                return ResourceManager.GetString("activated", resourceCulture);
            }
        }
        
        public static string add {
            get {
                return ResourceManager.GetString("add", resourceCulture);
            }
        }
        
        public static string addExciseAnOnAn {
            get {
                return ResourceManager.GetString("addExciseAnOnAn", resourceCulture);
            }
        }
        
        public static string addExciseAR {
            get {
                return ResourceManager.GetString("addExciseAR", resourceCulture);
            }
        }

        public static string addExciseCopy2EIorEU {
            get {
                return ResourceManager.GetString("addExciseCopy2EIorEU", resourceCulture);
            }
        }
        
        public static string addExciseDI {
            get {
                return ResourceManager.GetString("addExciseDI", resourceCulture);
            }
        }
        
        public static string addExciseEI {
            get {
                return ResourceManager.GetString("addExciseEI", resourceCulture);
            }
        }
        
        public static string addExciseEIAlco {
            get {
                return ResourceManager.GetString("addExciseEIAlco", resourceCulture);
            }
        }
        
        public static string addExciseEU {
            get {
                return ResourceManager.GetString("addExciseEU", resourceCulture);
            }
        }
        
        public static string addExciseEUAlco {
            get {
                return ResourceManager.GetString("addExciseEUAlco", resourceCulture);
            }
        }
        
        public static string addExciseIA {
            get {
                return ResourceManager.GetString("addExciseIA", resourceCulture);
            }
        }
        
        public static string addExciseIAAlco {
            get {
                return ResourceManager.GetString("addExciseIAAlco", resourceCulture);
            }
        }
        
        public static string addExciseLicFreeForm {
            get {
                return ResourceManager.GetString("addExciseLicFreeForm", resourceCulture);
            }
        }
        
        public static string addExciseLicP {
            get {
                return ResourceManager.GetString("addExciseLicP", resourceCulture);
            }
        }
        
        public static string addExciseLicRT {
            get {
                return ResourceManager.GetString("addExciseLicRT", resourceCulture);
            }
        }
        
        public static string addExciseLicS {
            get {
                return ResourceManager.GetString("addExciseLicS", resourceCulture);
            }
        }
        
        public static string addExciseLicWT {
            get {
                return ResourceManager.GetString("addExciseLicWT", resourceCulture);
            }
        }
        
        public static string addExciseLicWTA {
            get {
                return ResourceManager.GetString("addExciseLicWTA", resourceCulture);
            }
        }
        
        public static string addExciseMIAlco {
            get {
                return ResourceManager.GetString("addExciseMIAlco", resourceCulture);
            }
        }
        
        public static string addExciseMIFuel {
            get {
                return ResourceManager.GetString("addExciseMIFuel", resourceCulture);
            }
        }
        
        public static string addExciseMIorDI_HZU {
            get {
                return ResourceManager.GetString("addExciseMIorDI_HZU", resourceCulture);
            }
        }
        
        public static string addExciseMR {
            get {
                return ResourceManager.GetString("addExciseMR", resourceCulture);
            }
        }
        
        public static string addExciseRkEi {
            get {
                return ResourceManager.GetString("addExciseRkEi", resourceCulture);
            }
        }
        
        public static string addExciseRR {
            get {
                return ResourceManager.GetString("addExciseRR", resourceCulture);
            }
        }
        
        public static string addExciseRRAlco {
            get {
                return ResourceManager.GetString("addExciseRRAlco", resourceCulture);
            }
        }
        
        public static string addExistingUser {
            get {
                return ResourceManager.GetString("addExistingUser", resourceCulture);
            }
        }
        
        public static string addFromDictionary {
            get {
                return ResourceManager.GetString("addFromDictionary", resourceCulture);
            }
        }
        
        public static string additionally {
            get {
                return ResourceManager.GetString("additionally", resourceCulture);
            }
        }
        
        public static string additionalOptions {
            get {
                return ResourceManager.GetString("additionalOptions", resourceCulture);
            }
        }
        
        public static string addNewUser {
            get {
                return ResourceManager.GetString("addNewUser", resourceCulture);
            }
        }
        
        public static string addRow {
            get {
                return ResourceManager.GetString("addRow", resourceCulture);
            }
        }
        
        public static string addttnal {
            get {
                return ResourceManager.GetString("addttnal", resourceCulture);
            }
        }
        
        public static string addttnrtf {
            get {
                return ResourceManager.GetString("addttnrtf", resourceCulture);
            }
        }
        
        public static string addttnsp {
            get {
                return ResourceManager.GetString("addttnsp", resourceCulture);
            }
        }
        
        public static string aggree {
            get {
                return ResourceManager.GetString("aggree", resourceCulture);
            }
        }
        
        public static string apply {
            get {
                return ResourceManager.GetString("apply", resourceCulture);
            }
        }
        
        public static string autocalc {
            get {
                return ResourceManager.GetString("autocalc", resourceCulture);
            }
        }
        
        public static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }
        
        public static string blnc {
            get {
                return ResourceManager.GetString("blnc", resourceCulture);
            }
        }
        
        public static string block {
            get {
                return ResourceManager.GetString("block", resourceCulture);
            }
        }
        
        public static string cancel {
            get {
                return ResourceManager.GetString("cancel", resourceCulture);
            }
        }
        
        public static string cashiers {
            get {
                return ResourceManager.GetString("cashiers", resourceCulture);
            }
        }
        
        public static string change {
            get {
                return ResourceManager.GetString("change", resourceCulture);
            }
        }
        
        public static string check {
            get {
                return ResourceManager.GetString("check", resourceCulture);
            }
        }
        
        public static string checkVAT {
            get {
                return ResourceManager.GetString("checkVAT", resourceCulture);
            }
        }
        
        public static string clear {
            get {
                return ResourceManager.GetString("clear", resourceCulture);
            }
        }
        
        public static string clearCache {
            get {
                return ResourceManager.GetString("clearCache", resourceCulture);
            }
        }
        
        public static string close {
            get {
                return ResourceManager.GetString("close", resourceCulture);
            }
        }
        
        public static string continueButton {
            get {
                return ResourceManager.GetString("continueButton", resourceCulture);
            }
        }
        
        public static string copy {
            get {
                return ResourceManager.GetString("copy", resourceCulture);
            }
        }
        
        public static string create {
            get {
                return ResourceManager.GetString("create", resourceCulture);
            }
        }
        
        public static string createNew {
            get {
                return ResourceManager.GetString("createNew", resourceCulture);
            }
        }
        
        public static string cryptAndSave {
            get {
                return ResourceManager.GetString("cryptAndSave", resourceCulture);
            }
        }
        
        public static string deactivated {
            get {
                return ResourceManager.GetString("deactivated", resourceCulture);
            }
        }
        
        public static string defaultValue {
            get {
                return ResourceManager.GetString("defaultValue", resourceCulture);
            }
        }
        
        public static string del {
            get {
                return ResourceManager.GetString("del", resourceCulture);
            }
        }
        
        public static string delete {
            get {
                return ResourceManager.GetString("delete", resourceCulture);
            }
        }
        
        public static string delRow {
            get {
                return ResourceManager.GetString("delRow", resourceCulture);
            }
        }
        
        public static string delSettings {
            get {
                return ResourceManager.GetString("delSettings", resourceCulture);
            }
        }
        
        public static string demo {
            get {
                return ResourceManager.GetString("demo", resourceCulture);
            }
        }
        
        public static string detail {
            get {
                return ResourceManager.GetString("detail", resourceCulture);
            }
        }
        
        public static string docProtocolInfo {
            get {
                return ResourceManager.GetString("docProtocolInfo", resourceCulture);
            }
        }
        
        public static string download {
            get {
                return ResourceManager.GetString("download", resourceCulture);
            }
        }
        
        public static string dssReport {
            get {
                return ResourceManager.GetString("dssReport", resourceCulture);
            }
        }
        
        public static string edit {
            get {
                return ResourceManager.GetString("edit", resourceCulture);
            }
        }
        
        public static string editions {
            get {
                return ResourceManager.GetString("editions", resourceCulture);
            }
        }
        
        public static string editRoles {
            get {
                return ResourceManager.GetString("editRoles", resourceCulture);
            }
        }
        
        public static string eFormBlnc {
            get {
                return ResourceManager.GetString("eFormBlnc", resourceCulture);
            }
        }
        
        public static string enter {
            get {
                return ResourceManager.GetString("enter", resourceCulture);
            }
        }
        
        public static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        
        public static string export {
            get {
                return ResourceManager.GetString("export", resourceCulture);
            }
        }
        
        public static string exportGovBudgetToExel {
            get {
                return ResourceManager.GetString("exportGovBudgetToExel", resourceCulture);
            }
        }
        
        public static string exportThe {
            get {
                return ResourceManager.GetString("exportThe", resourceCulture);
            }
        }
        
        public static string exportToExcel {
            get {
                return ResourceManager.GetString("exportToExcel", resourceCulture);
            }
        }
        
        public static string find {
            get {
                return ResourceManager.GetString("find", resourceCulture);
            }
        }
        
        public static string finish {
            get {
                return ResourceManager.GetString("finish", resourceCulture);
            }
        }
        
        public static string forward {
            get {
                return ResourceManager.GetString("forward", resourceCulture);
            }
        }
        
        public static string fromSpr {
            get {
                return ResourceManager.GetString("fromSpr", resourceCulture);
            }
        }
        
        public static string generate {
            get {
                return ResourceManager.GetString("generate", resourceCulture);
            }
        }
        
        public static string generateurl {
            get {
                return ResourceManager.GetString("generateurl", resourceCulture);
            }
        }
        
        public static string goToShift {
            get {
                return ResourceManager.GetString("goToShift", resourceCulture);
            }
        }
        
        public static string govQryByPer {
            get {
                return ResourceManager.GetString("govQryByPer", resourceCulture);
            }
        }

        public static string grpReplace {
            get {
                return ResourceManager.GetString("grpReplace", resourceCulture);
            }
        }

        public static string help {
            get {
                return ResourceManager.GetString("help", resourceCulture);
            }
        }
        
        public static string hint {
            get {
                return ResourceManager.GetString("hint", resourceCulture);
            }
        }
        
        public static string import {
            get {
                return ResourceManager.GetString("import", resourceCulture);
            }
        }
        
        public static string importThe {
            get {
                return ResourceManager.GetString("importThe", resourceCulture);
            }
        }
        
        public static string income {
            get {
                return ResourceManager.GetString("income", resourceCulture);
            }
        }
        
        public static string joinToPTAKH {
            get {
                return ResourceManager.GetString("joinToPTAKH", resourceCulture);
            }
        }
        
        public static string link {
            get {
                return ResourceManager.GetString("link", resourceCulture);
            }
        }
        
        public static string logout {
            get {
                return ResourceManager.GetString("logout", resourceCulture);
            }
        }
        
        public static string menu {
            get {
                return ResourceManager.GetString("menu", resourceCulture);
            }
        }
        
        public static string move {
            get {
                return ResourceManager.GetString("move", resourceCulture);
            }
        }
        
        public static string next {
            get {
                return ResourceManager.GetString("next", resourceCulture);
            }
        }
        
        public static string no {
            get {
                return ResourceManager.GetString("no", resourceCulture);
            }
        }
        
        public static string ok {
            get {
                return ResourceManager.GetString("ok", resourceCulture);
            }
        }
        
        public static string open {
            get {
                return ResourceManager.GetString("open", resourceCulture);
            }
        }
        
        public static string openDoc {
            get {
                return ResourceManager.GetString("openDoc", resourceCulture);
            }
        }
        
        public static string openDocCreated {
            get {
                return ResourceManager.GetString("openDocCreated", resourceCulture);
            }
        }
        
        public static string openFirstCreated {
            get {
                return ResourceManager.GetString("openFirstCreated", resourceCulture);
            }
        }
        
        public static string openInNewTab {
            get {
                return ResourceManager.GetString("openInNewTab", resourceCulture);
            }
        }
        
        public static string openShift {
            get {
                return ResourceManager.GetString("openShift", resourceCulture);
            }
        }
        
        public static string pay {
            get {
                return ResourceManager.GetString("pay", resourceCulture);
            }
        }
        
        public static string paymentOrder {
            get {
                return ResourceManager.GetString("paymentOrder", resourceCulture);
            }
        }
        
        public static string payPortmoneByDoc {
            get {
                return ResourceManager.GetString("payPortmoneByDoc", resourceCulture);
            }
        }
        
        public static string previous {
            get {
                return ResourceManager.GetString("previous", resourceCulture);
            }
        }
        
        public static string print {
            get {
                return ResourceManager.GetString("print", resourceCulture);
            }
        }
        
        public static string printWithKep {
            get {
                return ResourceManager.GetString("printWithKep", resourceCulture);
            }
        }
        
        public static string procStatus {
            get {
                return ResourceManager.GetString("procStatus", resourceCulture);
            }
        }
        
        public static string prro {
            get {
                return ResourceManager.GetString("prro", resourceCulture);
            }
        }
        
        public static string prroAddCashier {
            get {
                return ResourceManager.GetString("prroAddCashier", resourceCulture);
            }
        }
        
        public static string prroAddSeniorCashier {
            get {
                return ResourceManager.GetString("prroAddSeniorCashier", resourceCulture);
            }
        }
        
        public static string prroAlternation {
            get {
                return ResourceManager.GetString("prroAlternation", resourceCulture);
            }
        }
        
        public static string prroCancelReg {
            get {
                return ResourceManager.GetString("prroCancelReg", resourceCulture);
            }
        }
        
        public static string prroRegistration {
            get {
                return ResourceManager.GetString("prroRegistration", resourceCulture);
            }
        }
        
        public static string prroReReg {
            get {
                return ResourceManager.GetString("prroReReg", resourceCulture);
            }
        }
        
        public static string prroResumptionWork {
            get {
                return ResourceManager.GetString("prroResumptionWork", resourceCulture);
            }
        }
        
        public static string prroTerminationWork {
            get {
                return ResourceManager.GetString("prroTerminationWork", resourceCulture);
            }
        }
        
        public static string publish {
            get {
                return ResourceManager.GetString("publish", resourceCulture);
            }
        }
        
        public static string ready {
            get {
                return ResourceManager.GetString("ready", resourceCulture);
            }
        }
        
        public static string recalculate {
            get {
                return ResourceManager.GetString("recalculate", resourceCulture);
            }
        }
        
        public static string receiptForPayment {
            get {
                return ResourceManager.GetString("receiptForPayment", resourceCulture);
            }
        }
        
        public static string recive {
            get {
                return ResourceManager.GetString("recive", resourceCulture);
            }
        }
        
        public static string refreshPersons {
            get {
                return ResourceManager.GetString("refreshPersons", resourceCulture);
            }
        }
        
        public static string refreshSysFields {
            get {
                return ResourceManager.GetString("refreshSysFields", resourceCulture);
            }
        }
        
        public static string register {
            get {
                return ResourceManager.GetString("register", resourceCulture);
            }
        }
        
        public static string reject {
            get {
                return ResourceManager.GetString("reject", resourceCulture);
            }
        }
        
        public static string replace {
            get {
                return ResourceManager.GetString("replace", resourceCulture);
            }
        }
        
        public static string resendEmailConfirm {
            get {
                return ResourceManager.GetString("resendEmailConfirm", resourceCulture);
            }
        }
        
        public static string reset {
            get {
                return ResourceManager.GetString("reset", resourceCulture);
            }
        }
        
        public static string restore {
            get {
                return ResourceManager.GetString("restore", resourceCulture);
            }
        }
        
        public static string revoke {
            get {
                return ResourceManager.GetString("revoke", resourceCulture);
            }
        }
        
        public static string rules {
            get {
                return ResourceManager.GetString("rules", resourceCulture);
            }
        }
        
        public static string save {
            get {
                return ResourceManager.GetString("save", resourceCulture);
            }
        }
        
        public static string saveAdd {
            get {
                return ResourceManager.GetString("saveAdd", resourceCulture);
            }
        }
        
        public static string saveOpen {
            get {
                return ResourceManager.GetString("saveOpen", resourceCulture);
            }
        }
        
        public static string saveOriginalFile {
            get {
                return ResourceManager.GetString("saveOriginalFile", resourceCulture);
            }
        }
        
        public static string saveSettings {
            get {
                return ResourceManager.GetString("saveSettings", resourceCulture);
            }
        }
        
        public static string select {
            get {
                return ResourceManager.GetString("select", resourceCulture);
            }
        }
        
        public static string selected {
            get {
                return ResourceManager.GetString("selected", resourceCulture);
            }
        }
        
        public static string send {
            get {
                return ResourceManager.GetString("send", resourceCulture);
            }
        }
        
        public static string sendAgain {
            get {
                return ResourceManager.GetString("sendAgain", resourceCulture);
            }
        }
        
        public static string sendTestMessage {
            get {
                return ResourceManager.GetString("sendTestMessage", resourceCulture);
            }
        }
        
        public static string showDoc {
            get {
                return ResourceManager.GetString("showDoc", resourceCulture);
            }
        }
        
        public static string sign {
            get {
                return ResourceManager.GetString("sign", resourceCulture);
            }
        }
        
        public static string skip {
            get {
                return ResourceManager.GetString("skip", resourceCulture);
            }
        }
        
        public static string sortByOrder {
            get {
                return ResourceManager.GetString("sortByOrder", resourceCulture);
            }
        }
        
        public static string stop {
            get {
                return ResourceManager.GetString("stop", resourceCulture);
            }
        }
        
        public static string tips {
            get {
                return ResourceManager.GetString("tips", resourceCulture);
            }
        }
        
        public static string today {
            get {
                return ResourceManager.GetString("today", resourceCulture);
            }
        }
        
        public static string token {
            get {
                return ResourceManager.GetString("token", resourceCulture);
            }
        }
        
        public static string turn {
            get {
                return ResourceManager.GetString("turn", resourceCulture);
            }
        }
        
        public static string unblock {
            get {
                return ResourceManager.GetString("unblock", resourceCulture);
            }
        }
        
        public static string update {
            get {
                return ResourceManager.GetString("update", resourceCulture);
            }
        }
        
        public static string user {
            get {
                return ResourceManager.GetString("user", resourceCulture);
            }
        }
        
        public static string verify {
            get {
                return ResourceManager.GetString("verify", resourceCulture);
            }
        }
        
        public static string view {
            get {
                return ResourceManager.GetString("view", resourceCulture);
            }
        }
        
        public static string viewChecks {
            get {
                return ResourceManager.GetString("viewChecks", resourceCulture);
            }
        }
        
        public static string yes {
            get {
                return ResourceManager.GetString("yes", resourceCulture);
            }
        }
    }
}
