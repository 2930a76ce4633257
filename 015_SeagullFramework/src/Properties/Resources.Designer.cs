namespace Seagull.Framework.Properties {
    using System;

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.Framework.Properties.Resources", typeof(Resources).Assembly);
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
        
        public static string Ado_Name {
            get {
                return ResourceManager.GetString("Ado_Name", resourceCulture);
            }
        }
        
        public static string AutoGenColumnNamePrefix {
            get {
                return ResourceManager.GetString("AutoGenColumnNamePrefix", resourceCulture);
            }
        }
        
        public static string BarTenderActivationWizard {
            get {
                return ResourceManager.GetString("BarTenderActivationWizard", resourceCulture);
            }
        }

        public static string BarTenderAdministrationConsole {
            get {
                return ResourceManager.GetString("BarTenderAdministrationConsole", resourceCulture);
            }
        }

        public static string BarTenderDataBuilder {
            get {
                return ResourceManager.GetString("BarTenderDataBuilder", resourceCulture);
            }
        }

        public static string BarTenderDesigner {
            get {
                return ResourceManager.GetString("BarTenderDesigner", resourceCulture);
            }
        }

        public static string BarTenderHistoryExplorer {
            get {
                return ResourceManager.GetString("BarTenderHistoryExplorer", resourceCulture);
            }
        }

        public static string BarTenderIntegrationBuilder {
            get {
                return ResourceManager.GetString("BarTenderIntegrationBuilder", resourceCulture);
            }
        }

        public static string BarTenderLibrarian {
            get {
                return ResourceManager.GetString("BarTenderLibrarian", resourceCulture);
            }
        }

        public static string BarTenderPrinterMaestro {
            get {
                return ResourceManager.GetString("BarTenderPrinterMaestro", resourceCulture);
            }
        }

        public static string BarTenderPrintStation {
            get {
                return ResourceManager.GetString("BarTenderPrintStation", resourceCulture);
            }
        }

        public static string BarTenderProcessBuilder {
            get {
                return ResourceManager.GetString("BarTenderProcessBuilder", resourceCulture);
            }
        }

        public static string BarTenderReprintConsole {
            get {
                return ResourceManager.GetString("BarTenderReprintConsole", resourceCulture);
            }
        }

        public static string BarTenderSupportCollector {
            get {
                return ResourceManager.GetString("BarTenderSupportCollector", resourceCulture);
            }
        }

        public static string BarTenderSystemDatabaseWizard {
            get {
                return ResourceManager.GetString("BarTenderSystemDatabaseWizard", resourceCulture);
            }
        }
        
        public static string CloneText {
            get {
                return ResourceManager.GetString("CloneText", resourceCulture);
            }
        }
        
        public static string CopyText {
            get {
                return ResourceManager.GetString("CopyText", resourceCulture);
            }
        }
        
        public static string DefaultBtName {
            get {
                return ResourceManager.GetString("DefaultBtName", resourceCulture);
            }
        }
        
        public static string DependencyControl_CircularDependency {
            get {
                return ResourceManager.GetString("DependencyControl_CircularDependency", resourceCulture);
            }
        }
        
        public static string DependencyControl_IndirectDependency {
            get {
                return ResourceManager.GetString("DependencyControl_IndirectDependency", resourceCulture);
            }
        }
        
        public static string Fmt_FirstCopy {
            get {
                return ResourceManager.GetString("Fmt_FirstCopy", resourceCulture);
            }
        }

        public static string Fmt_MoreCopies {
            get {
                return ResourceManager.GetString("Fmt_MoreCopies", resourceCulture);
            }
        }

        public static global::System.Drawing.Bitmap GettingStarted {
            get {
                object obj = ResourceManager.GetObject("GettingStarted", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string IDS_PRNSTAT_DEFAULT {
            get {
                return ResourceManager.GetString("IDS_PRNSTAT_DEFAULT", resourceCulture);
            }
        }
        
        public static string IDS_SF_BYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_BYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string IDS_SF_GBYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_GBYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string IDS_SF_KBYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_KBYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string IDS_SF_MBYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_MBYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string IDS_SF_PBYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_PBYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string IDS_SF_TBYTES_SUFFIX {
            get {
                return ResourceManager.GetString("IDS_SF_TBYTES_SUFFIX", resourceCulture);
            }
        }
        
        public static string Msg_BadFormatEmailAddresses {
            get {
                return ResourceManager.GetString("Msg_BadFormatEmailAddresses", resourceCulture);
            }
        }
        
        public static string Msg_DictionaryItemTypeNotFound {
            get {
                return ResourceManager.GetString("Msg_DictionaryItemTypeNotFound", resourceCulture);
            }
        }
        
        public static string Msg_DictionaryItemTypeNotSpecified {
            get {
                return ResourceManager.GetString("Msg_DictionaryItemTypeNotSpecified", resourceCulture);
            }
        }
        
        public static string Msg_InvalidCharactersOfEmailAddress {
            get {
                return ResourceManager.GetString("Msg_InvalidCharactersOfEmailAddress", resourceCulture);
            }
        }
        
        public static string Msg_JavaScriptException_GeneralEvaluationError {
            get {
                return ResourceManager.GetString("Msg_JavaScriptException_GeneralEvaluationError", resourceCulture);
            }
        }
        
        public static string Msg_JavaScriptException_ResultIsJavaScriptUndefinedValue {
            get {
                return ResourceManager.GetString("Msg_JavaScriptException_ResultIsJavaScriptUndefinedValue", resourceCulture);
            }
        }
        
        public static string Msg_JavaScriptException_ResultIsNotSupportedVariableDataType {
            get {
                return ResourceManager.GetString("Msg_JavaScriptException_ResultIsNotSupportedVariableDataType", resourceCulture);
            }
        }
        
        public static string Msg_RecoverableMessageQueue_NullID {
            get {
                return ResourceManager.GetString("Msg_RecoverableMessageQueue_NullID", resourceCulture);
            }
        }
        
        public static string Msg_RecoverableMessageQueue_UnableToAddMsg {
            get {
                return ResourceManager.GetString("Msg_RecoverableMessageQueue_UnableToAddMsg", resourceCulture);
            }
        }
        
        public static string Msg_RecoverableMessageQueue_UnableToRemoveMsg {
            get {
                return ResourceManager.GetString("Msg_RecoverableMessageQueue_UnableToRemoveMsg", resourceCulture);
            }
        }
        
        public static string Msg_ServiceHost_AppDomainInstanceFailed {
            get {
                return ResourceManager.GetString("Msg_ServiceHost_AppDomainInstanceFailed", resourceCulture);
            }
        }
        
        public static string Msg_ServiceHost_ServiceStartFailed {
            get {
                return ResourceManager.GetString("Msg_ServiceHost_ServiceStartFailed", resourceCulture);
            }
        }
        
        public static string Msg_ServiceHost_ServiceStopFailed {
            get {
                return ResourceManager.GetString("Msg_ServiceHost_ServiceStopFailed", resourceCulture);
            }
        }
        
        public static string Msg_ServiceHost_ServiceTypeNotFound {
            get {
                return ResourceManager.GetString("Msg_ServiceHost_ServiceTypeNotFound", resourceCulture);
            }
        }
        
        public static string Msg_VariableDictionaryFieldReadValueError {
            get {
                return ResourceManager.GetString("Msg_VariableDictionaryFieldReadValueError", resourceCulture);
            }
        }
        
        public static string NativePDF_DriverName {
            get {
                return ResourceManager.GetString("NativePDF_DriverName", resourceCulture);
            }
        }
        
        public static string NativePDF_PortName {
            get {
                return ResourceManager.GetString("NativePDF_PortName", resourceCulture);
            }
        }
        
        public static string NativePDF_PrinterName {
            get {
                return ResourceManager.GetString("NativePDF_PrinterName", resourceCulture);
            }
        }
        
        public static string Notification_ConfirmYourInformationBody {
            get {
                return ResourceManager.GetString("Notification_ConfirmYourInformationBody", resourceCulture);
            }
        }
        
        public static string Notification_ConfirmYourInformationTitle {
            get {
                return ResourceManager.GetString("Notification_ConfirmYourInformationTitle", resourceCulture);
            }
        }
        
        public static string Notification_DriverUpdateAvailableBody {
            get {
                return ResourceManager.GetString("Notification_DriverUpdateAvailableBody", resourceCulture);
            }
        }
        
        public static string Notification_DriverUpdateAvailableTitle {
            get {
                return ResourceManager.GetString("Notification_DriverUpdateAvailableTitle", resourceCulture);
            }
        }
        
        public static string Notification_NewServiceReleaseAvailableBody {
            get {
                return ResourceManager.GetString("Notification_NewServiceReleaseAvailableBody", resourceCulture);
            }
        }
        
        public static string Notification_NewServiceReleaseAvailableTitle {
            get {
                return ResourceManager.GetString("Notification_NewServiceReleaseAvailableTitle", resourceCulture);
            }
        }
        
        public static string Notification_NewVersionAvailableBody {
            get {
                return ResourceManager.GetString("Notification_NewVersionAvailableBody", resourceCulture);
            }
        }
        
        public static string Notification_NewVersionAvailableTitle {
            get {
                return ResourceManager.GetString("Notification_NewVersionAvailableTitle", resourceCulture);
            }
        }
        
        public static string Notification_SubscriptionLicenseExpiredBody {
            get {
                return ResourceManager.GetString("Notification_SubscriptionLicenseExpiredBody", resourceCulture);
            }
        }
        
        public static string Notification_SubscriptionLicenseExpiredTitle {
            get {
                return ResourceManager.GetString("Notification_SubscriptionLicenseExpiredTitle", resourceCulture);
            }
        }
        
        public static string Notification_SubscriptionLicenseExpiringBody {
            get {
                return ResourceManager.GetString("Notification_SubscriptionLicenseExpiringBody", resourceCulture);
            }
        }
        
        public static string Notification_SubscriptionLicenseExpiringTitle {
            get {
                return ResourceManager.GetString("Notification_SubscriptionLicenseExpiringTitle", resourceCulture);
            }
        }
        
        public static string Notification_SupportExpiredBody {
            get {
                return ResourceManager.GetString("Notification_SupportExpiredBody", resourceCulture);
            }
        }
        
        public static string Notification_SupportExpiredTitle {
            get {
                return ResourceManager.GetString("Notification_SupportExpiredTitle", resourceCulture);
            }
        }
        
        public static string Notification_SupportExpiringBody {
            get {
                return ResourceManager.GetString("Notification_SupportExpiringBody", resourceCulture);
            }
        }
        
        public static string Notification_SupportExpiringTitle {
            get {
                return ResourceManager.GetString("Notification_SupportExpiringTitle", resourceCulture);
            }
        }
        
        public static string Notification_UrgentServiceBulletinBody {
            get {
                return ResourceManager.GetString("Notification_UrgentServiceBulletinBody", resourceCulture);
            }
        }
        
        public static string Notification_UrgentServiceBulletinTitle {
            get {
                return ResourceManager.GetString("Notification_UrgentServiceBulletinTitle", resourceCulture);
            }
        }

        public static string Odbc_Format {
            get {
                return ResourceManager.GetString("Odbc_Format", resourceCulture);
            }
        }

        public static string OleDb_Format {
            get {
                return ResourceManager.GetString("OleDb_Format", resourceCulture);
            }
        }

        public static string PaperSize_A2 {
            get {
                return ResourceManager.GetString("PaperSize_A2", resourceCulture);
            }
        }

        public static string PaperSize_A3 {
            get {
                return ResourceManager.GetString("PaperSize_A3", resourceCulture);
            }
        }

        public static string PaperSize_A3Extra {
            get {
                return ResourceManager.GetString("PaperSize_A3Extra", resourceCulture);
            }
        }

        public static string PaperSize_A3ExtraTransverse {
            get {
                return ResourceManager.GetString("PaperSize_A3ExtraTransverse", resourceCulture);
            }
        }

        public static string PaperSize_A3Rotated {
            get {
                return ResourceManager.GetString("PaperSize_A3Rotated", resourceCulture);
            }
        }

        public static string PaperSize_A3Transverse {
            get {
                return ResourceManager.GetString("PaperSize_A3Transverse", resourceCulture);
            }
        }

        public static string PaperSize_A4 {
            get {
                return ResourceManager.GetString("PaperSize_A4", resourceCulture);
            }
        }

        public static string PaperSize_A4Extra {
            get {
                return ResourceManager.GetString("PaperSize_A4Extra", resourceCulture);
            }
        }

        public static string PaperSize_A4Plus {
            get {
                return ResourceManager.GetString("PaperSize_A4Plus", resourceCulture);
            }
        }

        public static string PaperSize_A4Rotated {
            get {
                return ResourceManager.GetString("PaperSize_A4Rotated", resourceCulture);
            }
        }

        public static string PaperSize_A4Small {
            get {
                return ResourceManager.GetString("PaperSize_A4Small", resourceCulture);
            }
        }

        public static string PaperSize_A4Transverse {
            get {
                return ResourceManager.GetString("PaperSize_A4Transverse", resourceCulture);
            }
        }

        public static string PaperSize_A5 {
            get {
                return ResourceManager.GetString("PaperSize_A5", resourceCulture);
            }
        }

        public static string PaperSize_A5Extra {
            get {
                return ResourceManager.GetString("PaperSize_A5Extra", resourceCulture);
            }
        }

        public static string PaperSize_A5Rotated {
            get {
                return ResourceManager.GetString("PaperSize_A5Rotated", resourceCulture);
            }
        }

        public static string PaperSize_A5Transverse {
            get {
                return ResourceManager.GetString("PaperSize_A5Transverse", resourceCulture);
            }
        }

        public static string PaperSize_A6 {
            get {
                return ResourceManager.GetString("PaperSize_A6", resourceCulture);
            }
        }

        public static string PaperSize_A6Rotated {
            get {
                return ResourceManager.GetString("PaperSize_A6Rotated", resourceCulture);
            }
        }

        public static string PaperSize_APlus {
            get {
                return ResourceManager.GetString("PaperSize_APlus", resourceCulture);
            }
        }

        public static string PaperSize_B4 {
            get {
                return ResourceManager.GetString("PaperSize_B4", resourceCulture);
            }
        }

        public static string PaperSize_B4Envelope {
            get {
                return ResourceManager.GetString("PaperSize_B4Envelope", resourceCulture);
            }
        }

        public static string PaperSize_B4JisRotated {
            get {
                return ResourceManager.GetString("PaperSize_B4JisRotated", resourceCulture);
            }
        }

        public static string PaperSize_B5 {
            get {
                return ResourceManager.GetString("PaperSize_B5", resourceCulture);
            }
        }

        public static string PaperSize_B5Envelope {
            get {
                return ResourceManager.GetString("PaperSize_B5Envelope", resourceCulture);
            }
        }

        public static string PaperSize_B5Extra {
            get {
                return ResourceManager.GetString("PaperSize_B5Extra", resourceCulture);
            }
        }

        public static string PaperSize_B5JisRotated {
            get {
                return ResourceManager.GetString("PaperSize_B5JisRotated", resourceCulture);
            }
        }

        public static string PaperSize_B5Transverse {
            get {
                return ResourceManager.GetString("PaperSize_B5Transverse", resourceCulture);
            }
        }

        public static string PaperSize_B6Envelope {
            get {
                return ResourceManager.GetString("PaperSize_B6Envelope", resourceCulture);
            }
        }

        public static string PaperSize_B6Jis {
            get {
                return ResourceManager.GetString("PaperSize_B6Jis", resourceCulture);
            }
        }

        public static string PaperSize_B6JisRotated {
            get {
                return ResourceManager.GetString("PaperSize_B6JisRotated", resourceCulture);
            }
        }

        public static string PaperSize_BPlus {
            get {
                return ResourceManager.GetString("PaperSize_BPlus", resourceCulture);
            }
        }

        public static string PaperSize_C3Envelope {
            get {
                return ResourceManager.GetString("PaperSize_C3Envelope", resourceCulture);
            }
        }

        public static string PaperSize_C4Envelope {
            get {
                return ResourceManager.GetString("PaperSize_C4Envelope", resourceCulture);
            }
        }

        public static string PaperSize_C5Envelope {
            get {
                return ResourceManager.GetString("PaperSize_C5Envelope", resourceCulture);
            }
        }

        public static string PaperSize_C65Envelope {
            get {
                return ResourceManager.GetString("PaperSize_C65Envelope", resourceCulture);
            }
        }

        public static string PaperSize_C6Envelope {
            get {
                return ResourceManager.GetString("PaperSize_C6Envelope", resourceCulture);
            }
        }

        public static string PaperSize_CSheet {
            get {
                return ResourceManager.GetString("PaperSize_CSheet", resourceCulture);
            }
        }

        public static string PaperSize_DLEnvelope {
            get {
                return ResourceManager.GetString("PaperSize_DLEnvelope", resourceCulture);
            }
        }

        public static string PaperSize_DSheet {
            get {
                return ResourceManager.GetString("PaperSize_DSheet", resourceCulture);
            }
        }

        public static string PaperSize_ESheet {
            get {
                return ResourceManager.GetString("PaperSize_ESheet", resourceCulture);
            }
        }

        public static string PaperSize_Executive {
            get {
                return ResourceManager.GetString("PaperSize_Executive", resourceCulture);
            }
        }

        public static string PaperSize_Folio {
            get {
                return ResourceManager.GetString("PaperSize_Folio", resourceCulture);
            }
        }

        public static string PaperSize_GermanLegalFanfold {
            get {
                return ResourceManager.GetString("PaperSize_GermanLegalFanfold", resourceCulture);
            }
        }

        public static string PaperSize_GermanStandardFanfold {
            get {
                return ResourceManager.GetString("PaperSize_GermanStandardFanfold", resourceCulture);
            }
        }

        public static string PaperSize_InviteEnvelope {
            get {
                return ResourceManager.GetString("PaperSize_InviteEnvelope", resourceCulture);
            }
        }

        public static string PaperSize_IsoB4 {
            get {
                return ResourceManager.GetString("PaperSize_IsoB4", resourceCulture);
            }
        }

        public static string PaperSize_ItalyEnvelope {
            get {
                return ResourceManager.GetString("PaperSize_ItalyEnvelope", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseDoublePostcard {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseDoublePostcard", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseDoublePostcardRotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseDoublePostcardRotated", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeChouNumber3 {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeChouNumber3", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeChouNumber3Rotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeChouNumber3Rotated", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeChouNumber4 {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeChouNumber4", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeChouNumber4Rotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeChouNumber4Rotated", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeKakuNumber2 {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeKakuNumber2", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeKakuNumber2Rotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeKakuNumber2Rotated", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeKakuNumber3 {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeKakuNumber3", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeKakuNumber3Rotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeKakuNumber3Rotated", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeYouNumber4 {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeYouNumber4", resourceCulture);
            }
        }

        public static string PaperSize_JapaneseEnvelopeYouNumber4Rotated {
            get {
                return ResourceManager.GetString("PaperSize_JapaneseEnvelopeYouNumber4Rotated", resourceCulture);
            }
        }

        public static string PaperSize_JapanesePostcard {
            get {
                return ResourceManager.GetString("PaperSize_JapanesePostcard", resourceCulture);
            }
        }

        public static string PaperSize_JapanesePostcardRotated {
            get {
                return ResourceManager.GetString("PaperSize_JapanesePostcardRotated", resourceCulture);
            }
        }

        public static string PaperSize_Ledger {
            get {
                return ResourceManager.GetString("PaperSize_Ledger", resourceCulture);
            }
        }

        public static string PaperSize_Legal {
            get {
                return ResourceManager.GetString("PaperSize_Legal", resourceCulture);
            }
        }

        public static string PaperSize_LegalExtra {
            get {
                return ResourceManager.GetString("PaperSize_LegalExtra", resourceCulture);
            }
        }

        public static string PaperSize_Letter {
            get {
                return ResourceManager.GetString("PaperSize_Letter", resourceCulture);
            }
        }

        public static string PaperSize_LetterExtra {
            get {
                return ResourceManager.GetString("PaperSize_LetterExtra", resourceCulture);
            }
        }

        public static string PaperSize_LetterExtraTransverse {
            get {
                return ResourceManager.GetString("PaperSize_LetterExtraTransverse", resourceCulture);
            }
        }

        public static string PaperSize_LetterPlus {
            get {
                return ResourceManager.GetString("PaperSize_LetterPlus", resourceCulture);
            }
        }

        public static string PaperSize_LetterRotated {
            get {
                return ResourceManager.GetString("PaperSize_LetterRotated", resourceCulture);
            }
        }

        public static string PaperSize_LetterSmall {
            get {
                return ResourceManager.GetString("PaperSize_LetterSmall", resourceCulture);
            }
        }

        public static string PaperSize_LetterTransverse {
            get {
                return ResourceManager.GetString("PaperSize_LetterTransverse", resourceCulture);
            }
        }

        public static string PaperSize_MonarchEnvelope {
            get {
                return ResourceManager.GetString("PaperSize_MonarchEnvelope", resourceCulture);
            }
        }

        public static string PaperSize_Note {
            get {
                return ResourceManager.GetString("PaperSize_Note", resourceCulture);
            }
        }

        public static string PaperSize_Number10Envelope {
            get {
                return ResourceManager.GetString("PaperSize_Number10Envelope", resourceCulture);
            }
        }

        public static string PaperSize_Number11Envelope {
            get {
                return ResourceManager.GetString("PaperSize_Number11Envelope", resourceCulture);
            }
        }

        public static string PaperSize_Number12Envelope {
            get {
                return ResourceManager.GetString("PaperSize_Number12Envelope", resourceCulture);
            }
        }

        public static string PaperSize_Number14Envelope {
            get {
                return ResourceManager.GetString("PaperSize_Number14Envelope", resourceCulture);
            }
        }

        public static string PaperSize_Number9Envelope {
            get {
                return ResourceManager.GetString("PaperSize_Number9Envelope", resourceCulture);
            }
        }

        public static string PaperSize_PersonalEnvelope {
            get {
                return ResourceManager.GetString("PaperSize_PersonalEnvelope", resourceCulture);
            }
        }

        public static string PaperSize_Prc16K {
            get {
                return ResourceManager.GetString("PaperSize_Prc16K", resourceCulture);
            }
        }

        public static string PaperSize_Prc16KRotated {
            get {
                return ResourceManager.GetString("PaperSize_Prc16KRotated", resourceCulture);
            }
        }

        public static string PaperSize_Prc32K {
            get {
                return ResourceManager.GetString("PaperSize_Prc32K", resourceCulture);
            }
        }

        public static string PaperSize_Prc32KBig {
            get {
                return ResourceManager.GetString("PaperSize_Prc32KBig", resourceCulture);
            }
        }

        public static string PaperSize_Prc32KBigRotated {
            get {
                return ResourceManager.GetString("PaperSize_Prc32KBigRotated", resourceCulture);
            }
        }

        public static string PaperSize_Prc32KRotated {
            get {
                return ResourceManager.GetString("PaperSize_Prc32KRotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber1 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber1", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber10 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber10", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber10Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber10Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber1Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber1Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber2 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber2", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber2Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber2Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber3 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber3", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber3Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber3Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber4 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber4", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber4Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber4Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber5 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber5", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber5Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber5Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber6 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber6", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber6Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber6Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber7 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber7", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber7Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber7Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber8 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber8", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber8Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber8Rotated", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber9 {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber9", resourceCulture);
            }
        }

        public static string PaperSize_PrcEnvelopeNumber9Rotated {
            get {
                return ResourceManager.GetString("PaperSize_PrcEnvelopeNumber9Rotated", resourceCulture);
            }
        }

        public static string PaperSize_Quarto {
            get {
                return ResourceManager.GetString("PaperSize_Quarto", resourceCulture);
            }
        }

        public static string PaperSize_Standard10x11 {
            get {
                return ResourceManager.GetString("PaperSize_Standard10x11", resourceCulture);
            }
        }

        public static string PaperSize_Standard10x14 {
            get {
                return ResourceManager.GetString("PaperSize_Standard10x14", resourceCulture);
            }
        }

        public static string PaperSize_Standard11x17 {
            get {
                return ResourceManager.GetString("PaperSize_Standard11x17", resourceCulture);
            }
        }

        public static string PaperSize_Standard12x11 {
            get {
                return ResourceManager.GetString("PaperSize_Standard12x11", resourceCulture);
            }
        }

        public static string PaperSize_Standard15x11 {
            get {
                return ResourceManager.GetString("PaperSize_Standard15x11", resourceCulture);
            }
        }

        public static string PaperSize_Standard9x11 {
            get {
                return ResourceManager.GetString("PaperSize_Standard9x11", resourceCulture);
            }
        }

        public static string PaperSize_Statement {
            get {
                return ResourceManager.GetString("PaperSize_Statement", resourceCulture);
            }
        }

        public static string PaperSize_Tabloid {
            get {
                return ResourceManager.GetString("PaperSize_Tabloid", resourceCulture);
            }
        }

        public static string PaperSize_TabloidExtra {
            get {
                return ResourceManager.GetString("PaperSize_TabloidExtra", resourceCulture);
            }
        }

        public static string PaperSize_USStandardFanfold {
            get {
                return ResourceManager.GetString("PaperSize_USStandardFanfold", resourceCulture);
            }
        }

        public static string PrinterStatus_Offline {
            get {
                return ResourceManager.GetString("PrinterStatus_Offline", resourceCulture);
            }
        }

        public static string PrinterStatus_Paused {
            get {
                return ResourceManager.GetString("PrinterStatus_Paused", resourceCulture);
            }
        }

        public static string PrinterStatus_Ready {
            get {
                return ResourceManager.GetString("PrinterStatus_Ready", resourceCulture);
            }
        }

        public static global::System.Drawing.Bitmap Progress {
            get {
                object obj = ResourceManager.GetObject("Progress", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }

        public static string String {
            get {
                return ResourceManager.GetString("String", resourceCulture);
            }
        }

        public static global::System.Drawing.Bitmap Tutorial {
            get {
                object obj = ResourceManager.GetObject("Tutorial", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string Unsupported {
            get {
                return ResourceManager.GetString("Unsupported", resourceCulture);
            }
        }
    }
}
