namespace _Application.Resource.Properties {
    
    
    /// <summary>
    ///   指定された型の、ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resource() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("_Application.Resource.Properties.Resource", typeof(Resource).Assembly);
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
        
        public static string appdialog_allhelpsaredisplayed {
            get {
                return ResourceManager.GetString("appdialog_allhelpsaredisplayed", resourceCulture);
            }
        }
        
        public static string appdialog_backgroundcolor {
            get {
                return ResourceManager.GetString("appdialog_backgroundcolor", resourceCulture);
            }
        }
        
        public static string appdialog_checkboxrawdata {
            get {
                return ResourceManager.GetString("appdialog_checkboxrawdata", resourceCulture);
            }
        }
        
        public static string appdialog_connectionsetting {
            get {
                return ResourceManager.GetString("appdialog_connectionsetting", resourceCulture);
            }
        }
        
        public static string appdialog_copyright {
            get {
                return ResourceManager.GetString("appdialog_copyright", resourceCulture);
            }
        }
        
        public static string appdialog_default {
            get {
                return ResourceManager.GetString("appdialog_default", resourceCulture);
            }
        }
        
        public static string appdialog_licenseagreement {
            get {
                return ResourceManager.GetString("appdialog_licenseagreement", resourceCulture);
            }
        }
        
        public static string appdialog_onlineupdate {
            get {
                return ResourceManager.GetString("appdialog_onlineupdate", resourceCulture);
            }
        }
        
        public static string appdialog_password {
            get {
                return ResourceManager.GetString("appdialog_password", resourceCulture);
            }
        }
        
        public static string appdialog_passwordcomfirm {
            get {
                return ResourceManager.GetString("appdialog_passwordcomfirm", resourceCulture);
            }
        }
        
        public static string appdialog_passwordexplain {
            get {
                return ResourceManager.GetString("appdialog_passwordexplain", resourceCulture);
            }
        }
        
        public static string appdialog_portexplain {
            get {
                return ResourceManager.GetString("appdialog_portexplain", resourceCulture);
            }
        }
        
        public static string appdialog_portnumber {
            get {
                return ResourceManager.GetString("appdialog_portnumber", resourceCulture);
            }
        }
        
        public static string appdialog_productinformation {
            get {
                return ResourceManager.GetString("appdialog_productinformation", resourceCulture);
            }
        }
        
        public static string appdialog_setting {
            get {
                return ResourceManager.GetString("appdialog_setting", resourceCulture);
            }
        }
        
        public static string appdialog_trial_version {
            get {
                return ResourceManager.GetString("appdialog_trial_version", resourceCulture);
            }
        }
        
        public static string appdialog_updatemessage_1 {
            get {
                return ResourceManager.GetString("appdialog_updatemessage_1", resourceCulture);
            }
        }
        
        public static string appdialog_updatemessage_2 {
            get {
                return ResourceManager.GetString("appdialog_updatemessage_2", resourceCulture);
            }
        }
        
        public static string appdialog_updatemessage_3 {
            get {
                return ResourceManager.GetString("appdialog_updatemessage_3", resourceCulture);
            }
        }
        
        public static string appdialog_userguide {
            get {
                return ResourceManager.GetString("appdialog_userguide", resourceCulture);
            }
        }
        
        public static string appdialog_userregistration {
            get {
                return ResourceManager.GetString("appdialog_userregistration", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_finishoffset {
            get {
                return ResourceManager.GetString("bookoffsetdialog_finishoffset", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_list_createdate {
            get {
                return ResourceManager.GetString("bookoffsetdialog_list_createdate", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_list_size {
            get {
                return ResourceManager.GetString("bookoffsetdialog_list_size", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_list_title {
            get {
                return ResourceManager.GetString("bookoffsetdialog_list_title", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_message {
            get {
                return ResourceManager.GetString("bookoffsetdialog_message", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_sizemessage {
            get {
                return ResourceManager.GetString("bookoffsetdialog_sizemessage", resourceCulture);
            }
        }
        
        public static string bookoffsetdialog_title {
            get {
                return ResourceManager.GetString("bookoffsetdialog_title", resourceCulture);
            }
        }
        
        public static string busy_indicator_message {
            get {
                return ResourceManager.GetString("busy_indicator_message", resourceCulture);
            }
        }
        
        public static string COM_AVAILABLE_COLORS_HEADER {
            get {
                return ResourceManager.GetString("COM_AVAILABLE_COLORS_HEADER", resourceCulture);
            }
        }
        
        public static string COM_RECENT_COLORS_HEADER {
            get {
                return ResourceManager.GetString("COM_RECENT_COLORS_HEADER", resourceCulture);
            }
        }
        
        public static string COM_STANDARD_COLORS_HEADER {
            get {
                return ResourceManager.GetString("COM_STANDARD_COLORS_HEADER", resourceCulture);
            }
        }
        
        public static string confirm_update {
            get {
                return ResourceManager.GetString("confirm_update", resourceCulture);
            }
        }
        
        public static string confirm_update_initialize {
            get {
                return ResourceManager.GetString("confirm_update_initialize", resourceCulture);
            }
        }
        
        public static string delete_dustbox {
            get {
                return ResourceManager.GetString("delete_dustbox", resourceCulture);
            }
        }
        
        public static string desktop_contextmenu_selectall {
            get {
                return ResourceManager.GetString("desktop_contextmenu_selectall", resourceCulture);
            }
        }
        
        public static string desktop_contextmenu_unselectall {
            get {
                return ResourceManager.GetString("desktop_contextmenu_unselectall", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_caption1 {
            get {
                return ResourceManager.GetString("desktop_startup_help_caption1", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_caption2 {
            get {
                return ResourceManager.GetString("desktop_startup_help_caption2", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_caption3 {
            get {
                return ResourceManager.GetString("desktop_startup_help_caption3", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_caption4 {
            get {
                return ResourceManager.GetString("desktop_startup_help_caption4", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_check_messag {
            get {
                return ResourceManager.GetString("desktop_startup_help_check_messag", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_close {
            get {
                return ResourceManager.GetString("desktop_startup_help_close", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_message1 {
            get {
                return ResourceManager.GetString("desktop_startup_help_message1", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_message2 {
            get {
                return ResourceManager.GetString("desktop_startup_help_message2", resourceCulture);
            }
        }
        
        public static string desktop_startup_help_message3 {
            get {
                return ResourceManager.GetString("desktop_startup_help_message3", resourceCulture);
            }
        }
        
        public static string E00005 {
            get {
                return ResourceManager.GetString("E00005", resourceCulture);
            }
        }
        
        public static string E00006 {
            get {
                return ResourceManager.GetString("E00006", resourceCulture);
            }
        }
        
        public static string E00007 {
            get {
                return ResourceManager.GetString("E00007", resourceCulture);
            }
        }
        
        public static string E00008 {
            get {
                return ResourceManager.GetString("E00008", resourceCulture);
            }
        }
        
        public static string E00009 {
            get {
                return ResourceManager.GetString("E00009", resourceCulture);
            }
        }
        
        public static string E00010 {
            get {
                return ResourceManager.GetString("E00010", resourceCulture);
            }
        }
        
        public static string E00011 {
            get {
                return ResourceManager.GetString("E00011", resourceCulture);
            }
        }
        
        public static string E00012 {
            get {
                return ResourceManager.GetString("E00012", resourceCulture);
            }
        }
        
        public static string E00013 {
            get {
                return ResourceManager.GetString("E00013", resourceCulture);
            }
        }
        
        public static string E00014 {
            get {
                return ResourceManager.GetString("E00014", resourceCulture);
            }
        }
        
        public static string E00016 {
            get {
                return ResourceManager.GetString("E00016", resourceCulture);
            }
        }
        
        public static string E00017 {
            get {
                return ResourceManager.GetString("E00017", resourceCulture);
            }
        }
        
        public static string E00018 {
            get {
                return ResourceManager.GetString("E00018", resourceCulture);
            }
        }
        
        public static string E00019 {
            get {
                return ResourceManager.GetString("E00019", resourceCulture);
            }
        }
        
        public static string E00020 {
            get {
                return ResourceManager.GetString("E00020", resourceCulture);
            }
        }
        
        public static string E00021 {
            get {
                return ResourceManager.GetString("E00021", resourceCulture);
            }
        }
        
        public static string E00022 {
            get {
                return ResourceManager.GetString("E00022", resourceCulture);
            }
        }
        
        public static string E00022_caption {
            get {
                return ResourceManager.GetString("E00022_caption", resourceCulture);
            }
        }
        
        public static string E00023 {
            get {
                return ResourceManager.GetString("E00023", resourceCulture);
            }
        }
        
        public static string E00024 {
            get {
                return ResourceManager.GetString("E00024", resourceCulture);
            }
        }
        
        public static string E00025 {
            get {
                return ResourceManager.GetString("E00025", resourceCulture);
            }
        }
        
        public static string E00026 {
            get {
                return ResourceManager.GetString("E00026", resourceCulture);
            }
        }
        
        public static string E00027 {
            get {
                return ResourceManager.GetString("E00027", resourceCulture);
            }
        }
        
        public static string E00027_caption {
            get {
                return ResourceManager.GetString("E00027_caption", resourceCulture);
            }
        }
        
        public static string E00028 {
            get {
                return ResourceManager.GetString("E00028", resourceCulture);
            }
        }
        
        public static string E00030 {
            get {
                return ResourceManager.GetString("E00030", resourceCulture);
            }
        }
        
        public static string E00031 {
            get {
                return ResourceManager.GetString("E00031", resourceCulture);
            }
        }
        
        public static string E00032 {
            get {
                return ResourceManager.GetString("E00032", resourceCulture);
            }
        }
        
        public static string E00033 {
            get {
                return ResourceManager.GetString("E00033", resourceCulture);
            }
        }
        
        public static string E00034 {
            get {
                return ResourceManager.GetString("E00034", resourceCulture);
            }
        }
        
        public static string E00035 {
            get {
                return ResourceManager.GetString("E00035", resourceCulture);
            }
        }
        
        public static string E00035_Detail {
            get {
                return ResourceManager.GetString("E00035_Detail", resourceCulture);
            }
        }
        
        public static string E00036 {
            get {
                return ResourceManager.GetString("E00036", resourceCulture);
            }
        }
        
        public static string E00037 {
            get {
                return ResourceManager.GetString("E00037", resourceCulture);
            }
        }
        
        public static string E00038 {
            get {
                return ResourceManager.GetString("E00038", resourceCulture);
            }
        }
        
        public static string E00039 {
            get {
                return ResourceManager.GetString("E00039", resourceCulture);
            }
        }
        
        public static string E00040 {
            get {
                return ResourceManager.GetString("E00040", resourceCulture);
            }
        }
        
        public static string E00041 {
            get {
                return ResourceManager.GetString("E00041", resourceCulture);
            }
        }
        
        public static string E00042 {
            get {
                return ResourceManager.GetString("E00042", resourceCulture);
            }
        }
        
        public static string E00044 {
            get {
                return ResourceManager.GetString("E00044", resourceCulture);
            }
        }
        
        public static string E00045 {
            get {
                return ResourceManager.GetString("E00045", resourceCulture);
            }
        }
        
        public static string E00046 {
            get {
                return ResourceManager.GetString("E00046", resourceCulture);
            }
        }
        
        public static string E00047 {
            get {
                return ResourceManager.GetString("E00047", resourceCulture);
            }
        }
        
        public static string E00048 {
            get {
                return ResourceManager.GetString("E00048", resourceCulture);
            }
        }
        
        public static string E00049 {
            get {
                return ResourceManager.GetString("E00049", resourceCulture);
            }
        }
        
        public static string E00050 {
            get {
                return ResourceManager.GetString("E00050", resourceCulture);
            }
        }
        
        public static string E00051 {
            get {
                return ResourceManager.GetString("E00051", resourceCulture);
            }
        }
        
        public static string E00052 {
            get {
                return ResourceManager.GetString("E00052", resourceCulture);
            }
        }
        
        public static string E00053 {
            get {
                return ResourceManager.GetString("E00053", resourceCulture);
            }
        }
        
        public static string E00054 {
            get {
                return ResourceManager.GetString("E00054", resourceCulture);
            }
        }
        
        public static string E00055 {
            get {
                return ResourceManager.GetString("E00055", resourceCulture);
            }
        }
        
        public static string editing_indicator_message {
            get {
                return ResourceManager.GetString("editing_indicator_message", resourceCulture);
            }
        }
        
        public static string ERROR_UPD_GET_INSTALLER {
            get {
                return ResourceManager.GetString("ERROR_UPD_GET_INSTALLER", resourceCulture);
            }
        }
        
        public static string ERROR_UPD_UNAUTHORIZED_ACCESS {
            get {
                return ResourceManager.GetString("ERROR_UPD_UNAUTHORIZED_ACCESS", resourceCulture);
            }
        }
        
        public static string export_materials {
            get {
                return ResourceManager.GetString("export_materials", resourceCulture);
            }
        }
        
        public static string file_filter {
            get {
                return ResourceManager.GetString("file_filter", resourceCulture);
            }
        }
        
        public static string group_menu_add {
            get {
                return ResourceManager.GetString("group_menu_add", resourceCulture);
            }
        }
        
        public static string group_menu_close {
            get {
                return ResourceManager.GetString("group_menu_close", resourceCulture);
            }
        }
        
        public static string group_menu_edit {
            get {
                return ResourceManager.GetString("group_menu_edit", resourceCulture);
            }
        }
        
        public static string group_menu_label {
            get {
                return ResourceManager.GetString("group_menu_label", resourceCulture);
            }
        }
        
        public static string group_menu_list {
            get {
                return ResourceManager.GetString("group_menu_list", resourceCulture);
            }
        }
        
        public static string group_new_item_name {
            get {
                return ResourceManager.GetString("group_new_item_name", resourceCulture);
            }
        }
        
        public static string IOS_ERROR_COMMUNICATION {
            get {
                return ResourceManager.GetString("IOS_ERROR_COMMUNICATION", resourceCulture);
            }
        }
        
        public static string IOS_ERROR_PORT {
            get {
                return ResourceManager.GetString("IOS_ERROR_PORT", resourceCulture);
            }
        }
        
        public static string IOS_ERROR_PORT_DEFAULT {
            get {
                return ResourceManager.GetString("IOS_ERROR_PORT_DEFAULT", resourceCulture);
            }
        }
        
        public static string IOS_ERROR_UNKNOWN {
            get {
                return ResourceManager.GetString("IOS_ERROR_UNKNOWN", resourceCulture);
            }
        }
        
        public static string IOS_INFO_CANNOT_RECEIVE {
            get {
                return ResourceManager.GetString("IOS_INFO_CANNOT_RECEIVE", resourceCulture);
            }
        }
        
        public static string IOS_INFO_INPUT_UNSUPPORTED_PDF {
            get {
                return ResourceManager.GetString("IOS_INFO_INPUT_UNSUPPORTED_PDF", resourceCulture);
            }
        }
        
        public static string IOS_INFO_SETTING {
            get {
                return ResourceManager.GetString("IOS_INFO_SETTING", resourceCulture);
            }
        }
        
        public static string IOS_INVALID_DATA {
            get {
                return ResourceManager.GetString("IOS_INVALID_DATA", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_DISCONNECT {
            get {
                return ResourceManager.GetString("IOS_WARNING_DISCONNECT", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_INPUT_UNSUPPORTED_FILE {
            get {
                return ResourceManager.GetString("IOS_WARNING_INPUT_UNSUPPORTED_FILE", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_INSUFFICIENT_DISK_MEMORY {
            get {
                return ResourceManager.GetString("IOS_WARNING_INSUFFICIENT_DISK_MEMORY", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_IOEXCEPTION_OCCURED {
            get {
                return ResourceManager.GetString("IOS_WARNING_IOEXCEPTION_OCCURED", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_PASSWORD {
            get {
                return ResourceManager.GetString("IOS_WARNING_PASSWORD", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_PASSWORD_EMPTY {
            get {
                return ResourceManager.GetString("IOS_WARNING_PASSWORD_EMPTY", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_PORT_RANGE {
            get {
                return ResourceManager.GetString("IOS_WARNING_PORT_RANGE", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_PORT_USED {
            get {
                return ResourceManager.GetString("IOS_WARNING_PORT_USED", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_UNAUTHORIZED_DIRECTORY {
            get {
                return ResourceManager.GetString("IOS_WARNING_UNAUTHORIZED_DIRECTORY", resourceCulture);
            }
        }
        
        public static string IOS_WARNING_UNAUTHORIZED_FILE {
            get {
                return ResourceManager.GetString("IOS_WARNING_UNAUTHORIZED_FILE", resourceCulture);
            }
        }
        
        public static string Licensing {
            get {
                return ResourceManager.GetString("Licensing", resourceCulture);
            }
        }
        
        public static string list_combobox_createDate {
            get {
                return ResourceManager.GetString("list_combobox_createDate", resourceCulture);
            }
        }
        
        public static string list_combobox_itemType {
            get {
                return ResourceManager.GetString("list_combobox_itemType", resourceCulture);
            }
        }
        
        public static string list_combobox_title {
            get {
                return ResourceManager.GetString("list_combobox_title", resourceCulture);
            }
        }
        
        public static string list_combobox_updateDate {
            get {
                return ResourceManager.GetString("list_combobox_updateDate", resourceCulture);
            }
        }
        
        public static string list_combobox_zindex {
            get {
                return ResourceManager.GetString("list_combobox_zindex", resourceCulture);
            }
        }
        
        public static string list_edit_sort {
            get {
                return ResourceManager.GetString("list_edit_sort", resourceCulture);
            }
        }
        
        public static string list_minimize {
            get {
                return ResourceManager.GetString("list_minimize", resourceCulture);
            }
        }
        
        public static string list_restore {
            get {
                return ResourceManager.GetString("list_restore", resourceCulture);
            }
        }
        
        public static string M00001 {
            get {
                return ResourceManager.GetString("M00001", resourceCulture);
            }
        }
        
        public static string M00001_cabinetinfo {
            get {
                return ResourceManager.GetString("M00001_cabinetinfo", resourceCulture);
            }
        }
        
        public static string M00002 {
            get {
                return ResourceManager.GetString("M00002", resourceCulture);
            }
        }
        
        public static string M00003 {
            get {
                return ResourceManager.GetString("M00003", resourceCulture);
            }
        }
        
        public static string M00004 {
            get {
                return ResourceManager.GetString("M00004", resourceCulture);
            }
        }
        
        public static string M00008 {
            get {
                return ResourceManager.GetString("M00008", resourceCulture);
            }
        }
        
        public static string M00009 {
            get {
                return ResourceManager.GetString("M00009", resourceCulture);
            }
        }
        
        public static string M00010 {
            get {
                return ResourceManager.GetString("M00010", resourceCulture);
            }
        }
        
        public static string M00011 {
            get {
                return ResourceManager.GetString("M00011", resourceCulture);
            }
        }
        
        public static string M00012 {
            get {
                return ResourceManager.GetString("M00012", resourceCulture);
            }
        }
        
        public static string M00013 {
            get {
                return ResourceManager.GetString("M00013", resourceCulture);
            }
        }
        
        public static string M00014 {
            get {
                return ResourceManager.GetString("M00014", resourceCulture);
            }
        }
        
        public static string magicdesktop {
            get {
                return ResourceManager.GetString("magicdesktop", resourceCulture);
            }
        }
        
        public static string MagicDesktopUpdateXml {
            get {
                return ResourceManager.GetString("MagicDesktopUpdateXml", resourceCulture);
            }
        }
        
        public static string menu_bookshelf {
            get {
                return ResourceManager.GetString("menu_bookshelf", resourceCulture);
            }
        }
        
        public static string menu_close {
            get {
                return ResourceManager.GetString("menu_close", resourceCulture);
            }
        }
        
        public static string menu_dashboard {
            get {
                return ResourceManager.GetString("menu_dashboard", resourceCulture);
            }
        }
        
        public static string menu_image {
            get {
                return ResourceManager.GetString("menu_image", resourceCulture);
            }
        }
        
        public static string menu_image2 {
            get {
                return ResourceManager.GetString("menu_image2", resourceCulture);
            }
        }
        
        public static string menu_label {
            get {
                return ResourceManager.GetString("menu_label", resourceCulture);
            }
        }
        
        public static string menu_memo {
            get {
                return ResourceManager.GetString("menu_memo", resourceCulture);
            }
        }
        
        public static string menu_people {
            get {
                return ResourceManager.GetString("menu_people", resourceCulture);
            }
        }
        
        public static string menu_setting {
            get {
                return ResourceManager.GetString("menu_setting", resourceCulture);
            }
        }
        
        public static string menu_stackfile {
            get {
                return ResourceManager.GetString("menu_stackfile", resourceCulture);
            }
        }
        
        public static string message_cancel {
            get {
                return ResourceManager.GetString("message_cancel", resourceCulture);
            }
        }
        
        public static string message_checkbox_detail {
            get {
                return ResourceManager.GetString("message_checkbox_detail", resourceCulture);
            }
        }
        
        public static string message_close {
            get {
                return ResourceManager.GetString("message_close", resourceCulture);
            }
        }
        
        public static string message_no {
            get {
                return ResourceManager.GetString("message_no", resourceCulture);
            }
        }
        
        public static string message_ok {
            get {
                return ResourceManager.GetString("message_ok", resourceCulture);
            }
        }
        
        public static string message_yes {
            get {
                return ResourceManager.GetString("message_yes", resourceCulture);
            }
        }
        
        public static string P00001 {
            get {
                return ResourceManager.GetString("P00001", resourceCulture);
            }
        }
        
        public static string P00002 {
            get {
                return ResourceManager.GetString("P00002", resourceCulture);
            }
        }
        
        public static string people_add {
            get {
                return ResourceManager.GetString("people_add", resourceCulture);
            }
        }
        
        public static string people_address {
            get {
                return ResourceManager.GetString("people_address", resourceCulture);
            }
        }
        
        public static string people_close {
            get {
                return ResourceManager.GetString("people_close", resourceCulture);
            }
        }
        
        public static string people_company {
            get {
                return ResourceManager.GetString("people_company", resourceCulture);
            }
        }
        
        public static string people_department {
            get {
                return ResourceManager.GetString("people_department", resourceCulture);
            }
        }
        
        public static string people_edit {
            get {
                return ResourceManager.GetString("people_edit", resourceCulture);
            }
        }
        
        public static string people_facebook {
            get {
                return ResourceManager.GetString("people_facebook", resourceCulture);
            }
        }
        
        public static string people_linkedin {
            get {
                return ResourceManager.GetString("people_linkedin", resourceCulture);
            }
        }
        
        public static string people_mail {
            get {
                return ResourceManager.GetString("people_mail", resourceCulture);
            }
        }
        
        public static string people_name {
            get {
                return ResourceManager.GetString("people_name", resourceCulture);
            }
        }
        
        public static string people_reading {
            get {
                return ResourceManager.GetString("people_reading", resourceCulture);
            }
        }
        
        public static string people_tel {
            get {
                return ResourceManager.GetString("people_tel", resourceCulture);
            }
        }
        
        public static string people_twitter {
            get {
                return ResourceManager.GetString("people_twitter", resourceCulture);
            }
        }
        
        public static string people_url {
            get {
                return ResourceManager.GetString("people_url", resourceCulture);
            }
        }
        
        public static string people_userlist {
            get {
                return ResourceManager.GetString("people_userlist", resourceCulture);
            }
        }
        
        public static string ProductInformation {
            get {
                return ResourceManager.GetString("ProductInformation", resourceCulture);
            }
        }
        
        public static string regdialog_facebook_watermark {
            get {
                return ResourceManager.GetString("regdialog_facebook_watermark", resourceCulture);
            }
        }
        
        public static string regdialog_linkedin_watermark {
            get {
                return ResourceManager.GetString("regdialog_linkedin_watermark", resourceCulture);
            }
        }
        
        public static string regdialog_reading_watermark {
            get {
                return ResourceManager.GetString("regdialog_reading_watermark", resourceCulture);
            }
        }
        
        public static string regdialog_twitter_watermark {
            get {
                return ResourceManager.GetString("regdialog_twitter_watermark", resourceCulture);
            }
        }
        
        public static string SF_ERROR_UNKOWN {
            get {
                return ResourceManager.GetString("SF_ERROR_UNKOWN", resourceCulture);
            }
        }
        
        public static string SF_INFO_MULTIPLE_WINDOWCONTAINER_DROPPED {
            get {
                return ResourceManager.GetString("SF_INFO_MULTIPLE_WINDOWCONTAINER_DROPPED", resourceCulture);
            }
        }
        
        public static string SF_WARNING_INSUFFICIENT_DISK_MEMORY {
            get {
                return ResourceManager.GetString("SF_WARNING_INSUFFICIENT_DISK_MEMORY", resourceCulture);
            }
        }
        
        public static string SF_WARNING_IOEXCEPTION_OCCURED {
            get {
                return ResourceManager.GetString("SF_WARNING_IOEXCEPTION_OCCURED", resourceCulture);
            }
        }
        
        public static string SF_WARNING_UNAUTHORIZEDACCESS {
            get {
                return ResourceManager.GetString("SF_WARNING_UNAUTHORIZEDACCESS", resourceCulture);
            }
        }
        
        public static string splash_update_aply {
            get {
                return ResourceManager.GetString("splash_update_aply", resourceCulture);
            }
        }
        
        public static string splash_update_caution_admin {
            get {
                return ResourceManager.GetString("splash_update_caution_admin", resourceCulture);
            }
        }
        
        public static string splash_update_caution_use {
            get {
                return ResourceManager.GetString("splash_update_caution_use", resourceCulture);
            }
        }
        
        public static string splash_update_information {
            get {
                return ResourceManager.GetString("splash_update_information", resourceCulture);
            }
        }
        
        public static string splash_update_no {
            get {
                return ResourceManager.GetString("splash_update_no", resourceCulture);
            }
        }
        
        public static string splash_update_yes {
            get {
                return ResourceManager.GetString("splash_update_yes", resourceCulture);
            }
        }
        
        public static string stack_file_cabinet_startup_caption {
            get {
                return ResourceManager.GetString("stack_file_cabinet_startup_caption", resourceCulture);
            }
        }
        
        public static string stack_file_cabinet_startup_message1 {
            get {
                return ResourceManager.GetString("stack_file_cabinet_startup_message1", resourceCulture);
            }
        }
        
        public static string stack_file_cabinet_startup_message2 {
            get {
                return ResourceManager.GetString("stack_file_cabinet_startup_message2", resourceCulture);
            }
        }
        
        public static string stack_file_cabinet_startup_message3 {
            get {
                return ResourceManager.GetString("stack_file_cabinet_startup_message3", resourceCulture);
            }
        }
        
        public static string stack_file_close {
            get {
                return ResourceManager.GetString("stack_file_close", resourceCulture);
            }
        }
        
        public static string stack_file_dragdrop_help_message {
            get {
                return ResourceManager.GetString("stack_file_dragdrop_help_message", resourceCulture);
            }
        }
        
        public static string UrlRk2SmartHP {
            get {
                return ResourceManager.GetString("UrlRk2SmartHP", resourceCulture);
            }
        }
        
        public static string UsersGuide {
            get {
                return ResourceManager.GetString("UsersGuide", resourceCulture);
            }
        }
        
        public static string UsersRegistration {
            get {
                return ResourceManager.GetString("UsersRegistration", resourceCulture);
            }
        }
        
        public static string W00001 {
            get {
                return ResourceManager.GetString("W00001", resourceCulture);
            }
        }
        
        public static string W00002 {
            get {
                return ResourceManager.GetString("W00002", resourceCulture);
            }
        }
        
        public static string W00003 {
            get {
                return ResourceManager.GetString("W00003", resourceCulture);
            }
        }
        
        public static string W00005 {
            get {
                return ResourceManager.GetString("W00005", resourceCulture);
            }
        }
        
        public static string W00006 {
            get {
                return ResourceManager.GetString("W00006", resourceCulture);
            }
        }
        
        public static string W00007 {
            get {
                return ResourceManager.GetString("W00007", resourceCulture);
            }
        }
        
        public static string W00008 {
            get {
                return ResourceManager.GetString("W00008", resourceCulture);
            }
        }
        
        public static string W00009 {
            get {
                return ResourceManager.GetString("W00009", resourceCulture);
            }
        }
        
        public static string W00010 {
            get {
                return ResourceManager.GetString("W00010", resourceCulture);
            }
        }
        
        public static string W00011 {
            get {
                return ResourceManager.GetString("W00011", resourceCulture);
            }
        }
        
        public static string W00012 {
            get {
                return ResourceManager.GetString("W00012", resourceCulture);
            }
        }
        
        public static string W00013 {
            get {
                return ResourceManager.GetString("W00013", resourceCulture);
            }
        }
        
        public static string W00014 {
            get {
                return ResourceManager.GetString("W00014", resourceCulture);
            }
        }
        
        public static string W00015 {
            get {
                return ResourceManager.GetString("W00015", resourceCulture);
            }
        }
        
        public static string W00016 {
            get {
                return ResourceManager.GetString("W00016", resourceCulture);
            }
        }
        
        public static string W00018 {
            get {
                return ResourceManager.GetString("W00018", resourceCulture);
            }
        }
        
        public static string W00019 {
            get {
                return ResourceManager.GetString("W00019", resourceCulture);
            }
        }
        
        public static string W00020 {
            get {
                return ResourceManager.GetString("W00020", resourceCulture);
            }
        }
        
        public static string W00021 {
            get {
                return ResourceManager.GetString("W00021", resourceCulture);
            }
        }
        
        public static string W00022 {
            get {
                return ResourceManager.GetString("W00022", resourceCulture);
            }
        }
        
        public static string W00023 {
            get {
                return ResourceManager.GetString("W00023", resourceCulture);
            }
        }
        
        public static string W00024 {
            get {
                return ResourceManager.GetString("W00024", resourceCulture);
            }
        }
        
        public static string W00025 {
            get {
                return ResourceManager.GetString("W00025", resourceCulture);
            }
        }
        
        public static string W00026 {
            get {
                return ResourceManager.GetString("W00026", resourceCulture);
            }
        }
        
        public static string W00027 {
            get {
                return ResourceManager.GetString("W00027", resourceCulture);
            }
        }
        
        public static string W00029 {
            get {
                return ResourceManager.GetString("W00029", resourceCulture);
            }
        }
        
        public static string W00030 {
            get {
                return ResourceManager.GetString("W00030", resourceCulture);
            }
        }
        
        public static string W00031 {
            get {
                return ResourceManager.GetString("W00031", resourceCulture);
            }
        }
        
        public static string W00032 {
            get {
                return ResourceManager.GetString("W00032", resourceCulture);
            }
        }
        
        public static string W00033 {
            get {
                return ResourceManager.GetString("W00033", resourceCulture);
            }
        }
        
        public static string W00034 {
            get {
                return ResourceManager.GetString("W00034", resourceCulture);
            }
        }
        
        public static string W00035 {
            get {
                return ResourceManager.GetString("W00035", resourceCulture);
            }
        }
        
        public static string W00036 {
            get {
                return ResourceManager.GetString("W00036", resourceCulture);
            }
        }
        
        public static string W00037 {
            get {
                return ResourceManager.GetString("W00037", resourceCulture);
            }
        }
        
        public static string W00038 {
            get {
                return ResourceManager.GetString("W00038", resourceCulture);
            }
        }
        
        public static string W00038_Detail {
            get {
                return ResourceManager.GetString("W00038_Detail", resourceCulture);
            }
        }
        
        public static string W00040 {
            get {
                return ResourceManager.GetString("W00040", resourceCulture);
            }
        }
        
        public static string W00041 {
            get {
                return ResourceManager.GetString("W00041", resourceCulture);
            }
        }
        
        public static string W00042 {
            get {
                return ResourceManager.GetString("W00042", resourceCulture);
            }
        }
        
        public static string W00043 {
            get {
                return ResourceManager.GetString("W00043", resourceCulture);
            }
        }
        
        public static string W00044 {
            get {
                return ResourceManager.GetString("W00044", resourceCulture);
            }
        }
    }
}
