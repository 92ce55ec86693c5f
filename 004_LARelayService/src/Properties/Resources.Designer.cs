//------------------------------------------------------------------------------
// The strongly typed resources of the relay service screen (Resources.resx beside it).
//------------------------------------------------------------------------------

namespace LARelayService.Properties {
    using System;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("LARelayService.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static System.Drawing.Bitmap Add {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Add", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap AgilentLC {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("AgilentLC", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Arrow_Blue {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Arrow_Blue", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Arrow_Green {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Arrow_Green", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Arrow_Grey {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Arrow_Grey", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Arrow_Yellow {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Arrow_Yellow", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap CSV_Export {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("CSV_Export", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap CSV_Import {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("CSV_Import", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Delete {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Delete", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap LC_48x48 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("LC_48x48", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap PC_48x48 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("PC_48x48", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Printer_24x24 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Printer_24x24", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Printer_48x48 {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Printer_48x48", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Refresh {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Refresh", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Terminal {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Terminal", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap Update {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("Update", resourceCulture))); }
        }

        internal static System.Drawing.Bitmap network_Relay {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("network_Relay", resourceCulture))); }
        }

        internal static string AddRelayConnecting {
            get { return ResourceManager.GetString("AddRelayConnecting", resourceCulture); }
        }

        internal static string AppExceptionOccurred {
            get { return ResourceManager.GetString("AppExceptionOccurred", resourceCulture); }
        }

        internal static string AppFileAccessException {
            get { return ResourceManager.GetString("AppFileAccessException", resourceCulture); }
        }

        internal static string CommunicationException {
            get { return ResourceManager.GetString("CommunicationException", resourceCulture); }
        }

        internal static string CommunicationOK {
            get { return ResourceManager.GetString("CommunicationOK", resourceCulture); }
        }

        internal static string CommunicationRelayAddressNotAvailable {
            get { return ResourceManager.GetString("CommunicationRelayAddressNotAvailable", resourceCulture); }
        }

        internal static string CommunicationRelayNotAvailable {
            get { return ResourceManager.GetString("CommunicationRelayNotAvailable", resourceCulture); }
        }

        internal static string CommunicationRelayPortNotAvailable {
            get { return ResourceManager.GetString("CommunicationRelayPortNotAvailable", resourceCulture); }
        }

        internal static string CommunicationUnknownIssue {
            get { return ResourceManager.GetString("CommunicationUnknownIssue", resourceCulture); }
        }

        internal static string CommunicationWrongRelayRevision {
            get { return ResourceManager.GetString("CommunicationWrongRelayRevision", resourceCulture); }
        }

        internal static string CsvExported {
            get { return ResourceManager.GetString("CsvExported", resourceCulture); }
        }

        internal static string CsvImported {
            get { return ResourceManager.GetString("CsvImported", resourceCulture); }
        }

        internal static string ExpertDialogCaption {
            get { return ResourceManager.GetString("ExpertDialogCaption", resourceCulture); }
        }

        internal static string ExpertDialogClose {
            get { return ResourceManager.GetString("ExpertDialogClose", resourceCulture); }
        }

        internal static string ExpertDialogCommand {
            get { return ResourceManager.GetString("ExpertDialogCommand", resourceCulture); }
        }

        internal static string ExpertDialogRelay {
            get { return ResourceManager.GetString("ExpertDialogRelay", resourceCulture); }
        }

        internal static string ExpertDialogSend {
            get { return ResourceManager.GetString("ExpertDialogSend", resourceCulture); }
        }

        internal static string PleaseApplyConfigFirst {
            get { return ResourceManager.GetString("PleaseApplyConfigFirst", resourceCulture); }
        }

        internal static string PortRowActiveConnections {
            get { return ResourceManager.GetString("PortRowActiveConnections", resourceCulture); }
        }

        internal static string PortRowRemove {
            get { return ResourceManager.GetString("PortRowRemove", resourceCulture); }
        }

        internal static string PrintAgilentTech {
            get { return ResourceManager.GetString("PrintAgilentTech", resourceCulture); }
        }

        internal static string PrintColumnInstrumentAddress {
            get { return ResourceManager.GetString("PrintColumnInstrumentAddress", resourceCulture); }
        }

        internal static string PrintColumnRelayAddress {
            get { return ResourceManager.GetString("PrintColumnRelayAddress", resourceCulture); }
        }

        internal static string PrintColumnServiceHostname {
            get { return ResourceManager.GetString("PrintColumnServiceHostname", resourceCulture); }
        }

        internal static string PrintColumnServicePort {
            get { return ResourceManager.GetString("PrintColumnServicePort", resourceCulture); }
        }

        internal static string PrintColumnServiceRevision {
            get { return ResourceManager.GetString("PrintColumnServiceRevision", resourceCulture); }
        }

        internal static string PrintColumnServiceStarted {
            get { return ResourceManager.GetString("PrintColumnServiceStarted", resourceCulture); }
        }

        internal static string PrintColumnServiceStatus {
            get { return ResourceManager.GetString("PrintColumnServiceStatus", resourceCulture); }
        }

        internal static string PrintColumnTestResult {
            get { return ResourceManager.GetString("PrintColumnTestResult", resourceCulture); }
        }

        internal static string PrintErrorTooManyPorts {
            get { return ResourceManager.GetString("PrintErrorTooManyPorts", resourceCulture); }
        }

        internal static string PrintPage {
            get { return ResourceManager.GetString("PrintPage", resourceCulture); }
        }

        internal static string PrintReportTitelDetails {
            get { return ResourceManager.GetString("PrintReportTitelDetails", resourceCulture); }
        }

        internal static string PrintReportTitelList {
            get { return ResourceManager.GetString("PrintReportTitelList", resourceCulture); }
        }

        internal static string PrintSelectAllRelays {
            get { return ResourceManager.GetString("PrintSelectAllRelays", resourceCulture); }
        }

        internal static string PrintServicePrefix {
            get { return ResourceManager.GetString("PrintServicePrefix", resourceCulture); }
        }

        internal static string PrintSignature {
            get { return ResourceManager.GetString("PrintSignature", resourceCulture); }
        }

        internal static string PrintTestResultNotApplicable {
            get { return ResourceManager.GetString("PrintTestResultNotApplicable", resourceCulture); }
        }

        internal static string RelayCSVFile {
            get { return ResourceManager.GetString("RelayCSVFile", resourceCulture); }
        }

        internal static string RelayCannotUpdate {
            get { return ResourceManager.GetString("RelayCannotUpdate", resourceCulture); }
        }

        internal static string RelayConfigChanges {
            get { return ResourceManager.GetString("RelayConfigChanges", resourceCulture); }
        }

        internal static string RelayConfigNotAvailable {
            get { return ResourceManager.GetString("RelayConfigNotAvailable", resourceCulture); }
        }

        internal static string RelayConfigurationUpdated {
            get { return ResourceManager.GetString("RelayConfigurationUpdated", resourceCulture); }
        }

        internal static string RelayDefinitionAddressEmpty {
            get { return ResourceManager.GetString("RelayDefinitionAddressEmpty", resourceCulture); }
        }

        internal static string RelayDefinitionPortEmpty {
            get { return ResourceManager.GetString("RelayDefinitionPortEmpty", resourceCulture); }
        }

        internal static string RelayDefinitionPortInvalid {
            get { return ResourceManager.GetString("RelayDefinitionPortInvalid", resourceCulture); }
        }

        internal static string RelayDefinitionPortNotUnique {
            get { return ResourceManager.GetString("RelayDefinitionPortNotUnique", resourceCulture); }
        }

        internal static string RelayNotConnected {
            get { return ResourceManager.GetString("RelayNotConnected", resourceCulture); }
        }

        internal static string RelayServiceAppDescription {
            get { return ResourceManager.GetString("RelayServiceAppDescription", resourceCulture); }
        }

        internal static string RelayServiceAppName {
            get { return ResourceManager.GetString("RelayServiceAppName", resourceCulture); }
        }

        internal static string RelayStatusActiveConnection {
            get { return ResourceManager.GetString("RelayStatusActiveConnection", resourceCulture); }
        }

        internal static string RelayStatusConnectionStarted {
            get { return ResourceManager.GetString("RelayStatusConnectionStarted", resourceCulture); }
        }

        internal static string RelayStatusControllerAddress {
            get { return ResourceManager.GetString("RelayStatusControllerAddress", resourceCulture); }
        }

        internal static string RelayStatusDataRetrieved {
            get { return ResourceManager.GetString("RelayStatusDataRetrieved", resourceCulture); }
        }

        internal static string RelaysUpdateQuestion {
            get { return ResourceManager.GetString("RelaysUpdateQuestion", resourceCulture); }
        }

        internal static string TestDialogCaptionWithAddress {
            get { return ResourceManager.GetString("TestDialogCaptionWithAddress", resourceCulture); }
        }

        internal static string TestDialogConnectionNotTested {
            get { return ResourceManager.GetString("TestDialogConnectionNotTested", resourceCulture); }
        }

        internal static string TestDialogConnectionTestStartedTime {
            get { return ResourceManager.GetString("TestDialogConnectionTestStartedTime", resourceCulture); }
        }

        internal static string TestDialogConnectionTested {
            get { return ResourceManager.GetString("TestDialogConnectionTested", resourceCulture); }
        }

        internal static string TestDialogResultCannotConnect {
            get { return ResourceManager.GetString("TestDialogResultCannotConnect", resourceCulture); }
        }

        internal static string TestDialogResultDetails {
            get { return ResourceManager.GetString("TestDialogResultDetails", resourceCulture); }
        }

        internal static string TestDialogResultFailed {
            get { return ResourceManager.GetString("TestDialogResultFailed", resourceCulture); }
        }

        internal static string TestDialogResultHeaderAddress {
            get { return ResourceManager.GetString("TestDialogResultHeaderAddress", resourceCulture); }
        }

        internal static string TestDialogResultPassed {
            get { return ResourceManager.GetString("TestDialogResultPassed", resourceCulture); }
        }
    }
}
