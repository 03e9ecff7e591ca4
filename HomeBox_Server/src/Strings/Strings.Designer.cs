namespace HomeBox_Server.Strings {
    // 此類別是由 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具自動產生。
    // 若要加入或移除成員，請編輯 .ResX 檔，然後重新執行 ResGen
    // (agsg HomeBox_Server/Strings/Strings.resx來自動產生)，或重建 VS 專案。
    /// <summary>
    ///   用於尋找當地語系化字串等等的強類型資源類別。
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("HomeBox_Server.Strings.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   為所有使用者/語系多載目前執行緒的 CurrentUICulture
        ///   屬性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 Add member 的當地語系化字串。
        /// </summary>
        internal static string add_account_dialog_add_member {
            get {
                return ResourceManager.GetString("add_account_dialog_add_member", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 We will send an email to the specified address to invite the user to create an  account if he doesn&apos;t have one. 的當地語系化字串。
        /// </summary>
        internal static string add_account_dialog_enter_email {
            get {
                return ResourceManager.GetString("add_account_dialog_enter_email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Specify an BRIVERIA WebStorage account 的當地語系化字串。
        /// </summary>
        internal static string add_account_dialog_title {
            get {
                return ResourceManager.GetString("add_account_dialog_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化字串。
        /// </summary>
        internal static string add_disk_cancel_button {
            get {
                return ResourceManager.GetString("add_disk_cancel_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Ok 的當地語系化字串。
        /// </summary>
        internal static string add_disk_ok_button {
            get {
                return ResourceManager.GetString("add_disk_ok_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select the folder to add to the BRIVERIA HomeCloud 的當地語系化字串。
        /// </summary>
        internal static string add_disk_title {
            get {
                return ResourceManager.GetString("add_disk_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 USAGE 的當地語系化字串。
        /// </summary>
        internal static string add_disk_usage {
            get {
                return ResourceManager.GetString("add_disk_usage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化字串。
        /// </summary>
        internal static string add_member_cancel_button {
            get {
                return ResourceManager.GetString("add_member_cancel_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Ok 的當地語系化字串。
        /// </summary>
        internal static string add_member_ok_button {
            get {
                return ResourceManager.GetString("add_member_ok_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Send invitation 的當地語系化字串。
        /// </summary>
        internal static string add_member_send_invitation {
            get {
                return ResourceManager.GetString("add_member_send_invitation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Manage HomeCloud Members 的當地語系化字串。
        /// </summary>
        internal static string add_member_title {
            get {
                return ResourceManager.GetString("add_member_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Send member invitation by sending an email. 的當地語系化字串。
        /// </summary>
        internal static string add_member_title_description {
            get {
                return ResourceManager.GetString("add_member_title_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Back 的當地語系化字串。
        /// </summary>
        internal static string back {
            get {
                return ResourceManager.GetString("back", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Browse 的當地語系化字串。
        /// </summary>
        internal static string browse {
            get {
                return ResourceManager.GetString("browse", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Check for Updates 的當地語系化字串。
        /// </summary>
        internal static string button_check_version {
            get {
                return ResourceManager.GetString("button_check_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Choose Folder 的當地語系化字串。
        /// </summary>
        internal static string choose_location_choose_folder {
            get {
                return ResourceManager.GetString("choose_location_choose_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Destination Folder 的當地語系化字串。
        /// </summary>
        internal static string choose_location_destination_folder {
            get {
                return ResourceManager.GetString("choose_location_destination_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Install in the following folder 的當地語系化字串。
        /// </summary>
        internal static string choose_location_install_in_following_folder {
            get {
                return ResourceManager.GetString("choose_location_install_in_following_folder", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Space available: 的當地語系化字串。
        /// </summary>
        internal static string choose_location_space_available {
            get {
                return ResourceManager.GetString("choose_location_space_available", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Space required: 的當地語系化字串。
        /// </summary>
        internal static string choose_location_space_required {
            get {
                return ResourceManager.GetString("choose_location_space_required", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Choose Destination Location 的當地語系化字串。
        /// </summary>
        internal static string choose_location_title {
            get {
                return ResourceManager.GetString("choose_location_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 HomeCloud Name 的當地語系化字串。
        /// </summary>
        internal static string console_homecloud_name {
            get {
                return ResourceManager.GetString("console_homecloud_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Name 的當地語系化字串。
        /// </summary>
        internal static string console_page_account_name {
            get {
                return ResourceManager.GetString("console_page_account_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Add Member 的當地語系化字串。
        /// </summary>
        internal static string console_page_add_account {
            get {
                return ResourceManager.GetString("console_page_add_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ADMIN 的當地語系化字串。
        /// </summary>
        internal static string console_page_admin {
            get {
                return ResourceManager.GetString("console_page_admin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 of 的當地語系化字串。
        /// </summary>
        internal static string console_page_current_used_and_free_of {
            get {
                return ResourceManager.GetString("console_page_current_used_and_free_of", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Delete 的當地語系化字串。
        /// </summary>
        internal static string console_page_delete_account {
            get {
                return ResourceManager.GetString("console_page_delete_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Exit 的當地語系化字串。
        /// </summary>
        internal static string exit {
            get {
                return ResourceManager.GetString("exit", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 HomeCloud name must enter 8-18characters (0-9, A-Z, a-z) 的當地語系化字串。
        /// </summary>
        internal static string homecloud_name_rule {
            get {
                return ResourceManager.GetString("homecloud_name_rule", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 HomeCloud name cannot be changed 的當地語系化字串。
        /// </summary>
        internal static string homecloud_name_tip {
            get {
                return ResourceManager.GetString("homecloud_name_tip", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disk formatting will erase the disk and start setting up the HomeCloud. 的當地語系化字串。
        /// </summary>
        internal static string initial_set_up_disk_description {
            get {
                return ResourceManager.GetString("initial_set_up_disk_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Next 的當地語系化字串。
        /// </summary>
        internal static string initial_set_up_disk_next_button {
            get {
                return ResourceManager.GetString("initial_set_up_disk_next_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Initial Set UP HomeCloud Disk 的當地語系化字串。
        /// </summary>
        internal static string initial_set_up_disk_title {
            get {
                return ResourceManager.GetString("initial_set_up_disk_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Install 的當地語系化字串。
        /// </summary>
        internal static string install {
            get {
                return ResourceManager.GetString("install", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Click Install to start the installation 的當地語系化字串。
        /// </summary>
        internal static string install_click_next {
            get {
                return ResourceManager.GetString("install_click_next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Close your other applications 的當地語系化字串。
        /// </summary>
        internal static string install_close_your_applications {
            get {
                return ResourceManager.GetString("install_close_your_applications", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This Setup Wizard guides you through the steps required to install BRIVERIA WebStorage 的當地語系化字串。
        /// </summary>
        internal static string install_guide_you {
            get {
                return ResourceManager.GetString("install_guide_you", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Install BRIVERIA WebStorage 的當地語系化字串。
        /// </summary>
        internal static string install_title {
            get {
                return ResourceManager.GetString("install_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Welcome to the BRIVERIA WebStorage Setup Wizard 的當地語系化字串。
        /// </summary>
        internal static string install_welcom {
            get {
                return ResourceManager.GetString("install_welcom", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Email Address 的當地語系化字串。
        /// </summary>
        internal static string login_page_account_email {
            get {
                return ResourceManager.GetString("login_page_account_email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Already have an BRIVERIA WebStorage account? 的當地語系化字串。
        /// </summary>
        internal static string login_page_already_have_account {
            get {
                return ResourceManager.GetString("login_page_already_have_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create Account 的當地語系化字串。
        /// </summary>
        internal static string login_page_create_account {
            get {
                return ResourceManager.GetString("login_page_create_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create One! 的當地語系化字串。
        /// </summary>
        internal static string login_page_create_one {
            get {
                return ResourceManager.GetString("login_page_create_one", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Don&apos;t have an BRIVERIA WebStorage account? 的當地語系化字串。
        /// </summary>
        internal static string login_page_dont_have_account {
            get {
                return ResourceManager.GetString("login_page_dont_have_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Forget Account or Password? 的當地語系化字串。
        /// </summary>
        internal static string login_page_forget_account_password {
            get {
                return ResourceManager.GetString("login_page_forget_account_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Login 的當地語系化字串。
        /// </summary>
        internal static string login_page_login {
            get {
                return ResourceManager.GetString("login_page_login", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password 的當地語系化字串。
        /// </summary>
        internal static string login_page_password {
            get {
                return ResourceManager.GetString("login_page_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Sign-In 的當地語系化字串。
        /// </summary>
        internal static string login_page_sign_in {
            get {
                return ResourceManager.GetString("login_page_sign_in", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage Account Sign-In 的當地語系化字串。
        /// </summary>
        internal static string login_page_title {
            get {
                return ResourceManager.GetString("login_page_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Account Sign-In 的當地語系化字串。
        /// </summary>
        internal static string login_title {
            get {
                return ResourceManager.GetString("login_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Member already exists. 的當地語系化字串。
        /// </summary>
        internal static string msg_account_existed {
            get {
                return ResourceManager.GetString("msg_account_existed", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Email address duplicate: {0}
        ///send request failed. 的當地語系化字串。
        /// </summary>
        internal static string msg_add_dupliacate {
            get {
                return ResourceManager.GetString("msg_add_dupliacate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Administrator cannot be deleted. 的當地語系化字串。
        /// </summary>
        internal static string msg_cannot_delete_homecloud_admin {
            get {
                return ResourceManager.GetString("msg_cannot_delete_homecloud_admin", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Are you sure you want to end your connection from account and cancel sharing your computer? 的當地語系化字串。
        /// </summary>
        internal static string msg_confirm_to_disconnect {
            get {
                return ResourceManager.GetString("msg_confirm_to_disconnect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Are you sure you want to remove the selected account? 的當地語系化字串。
        /// </summary>
        internal static string msg_delete_confirm {
            get {
                return ResourceManager.GetString("msg_delete_confirm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please select an account to delete. 的當地語系化字串。
        /// </summary>
        internal static string msg_delete_select_member {
            get {
                return ResourceManager.GetString("msg_delete_select_member", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disconnecting this computer from your BRIVERIA WebStorage will require you to delete all of the files on your storage devices. Do you want to continue? 的當地語系化字串。
        /// </summary>
        internal static string msg_disconnect_delete_all {
            get {
                return ResourceManager.GetString("msg_disconnect_delete_all", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Failed to download updated .exe 的當地語系化字串。
        /// </summary>
        internal static string msg_download_fail {
            get {
                return ResourceManager.GetString("msg_download_fail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 .exe download succeeded 的當地語系化字串。
        /// </summary>
        internal static string msg_download_success {
            get {
                return ResourceManager.GetString("msg_download_success", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Downloading update ... 的當地語系化字串。
        /// </summary>
        internal static string msg_downloading {
            get {
                return ResourceManager.GetString("msg_downloading", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please enter a valid email address. 的當地語系化字串。
        /// </summary>
        internal static string msg_email_format_error {
            get {
                return ResourceManager.GetString("msg_email_format_error", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 New version detected: 的當地語系化字串。
        /// </summary>
        internal static string msg_has_new_version {
            get {
                return ResourceManager.GetString("msg_has_new_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disk storage buildup 的當地語系化字串。
        /// </summary>
        internal static string msg_homecloud_connected {
            get {
                return ResourceManager.GetString("msg_homecloud_connected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You no longer have access of HomeCloud service. 的當地語系化字串。
        /// </summary>
        internal static string msg_homecloud_disconnected {
            get {
                return ResourceManager.GetString("msg_homecloud_disconnected", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 HomeCloud service is now available. 的當地語系化字串。
        /// </summary>
        internal static string msg_homecloud_server_enable {
            get {
                return ResourceManager.GetString("msg_homecloud_server_enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This email does not have an BRIVERIA WebStorage account. 的當地語系化字串。
        /// </summary>
        internal static string msg_login_account_not_exist {
            get {
                return ResourceManager.GetString("msg_login_account_not_exist", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This BRIVERIA WebStorage account has not been integrated yet. 的當地語系化字串。
        /// </summary>
        internal static string msg_login_account_not_integrate {
            get {
                return ResourceManager.GetString("msg_login_account_not_integrate", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Account email or password incorect. 的當地語系化字串。
        /// </summary>
        internal static string msg_login_account_password_not_correct {
            get {
                return ResourceManager.GetString("msg_login_account_password_not_correct", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This BRIVERIA WebStorage is already connected with a HomeCloud host. 的當地語系化字串。
        /// </summary>
        internal static string msg_login_account_used {
            get {
                return ResourceManager.GetString("msg_login_account_used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Only one HomeCloud can be created on a PC. 的當地語系化字串。
        /// </summary>
        internal static string msg_login_device_used {
            get {
                return ResourceManager.GetString("msg_login_device_used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 No new versions found. 的當地語系化字串。
        /// </summary>
        internal static string msg_no_new_version {
            get {
                return ResourceManager.GetString("msg_no_new_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage did not activate properly. Please Restart your computer and try again. 的當地語系化字串。
        /// </summary>
        internal static string msg_not_activate_properly_need_reboot {
            get {
                return ResourceManager.GetString("msg_not_activate_properly_need_reboot", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please read and check BRIVERIA WebStorage&lt;sup scaleY=&apos;-1&apos;&gt;TM&lt;/sup&gt;license terms to proceed. 的當地語系化字串。
        /// </summary>
        internal static string msg_not_confirm_eula {
            get {
                return ResourceManager.GetString("msg_not_confirm_eula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage did not install properly. Please try again. 的當地語系化字串。
        /// </summary>
        internal static string msg_not_install_properly {
            get {
                return ResourceManager.GetString("msg_not_install_properly", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Unable to navigate to the URL. 的當地語系化字串。
        /// </summary>
        internal static string msg_open_url_fail {
            get {
                return ResourceManager.GetString("msg_open_url_fail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password length is 8-25 characters. 的當地語系化字串。
        /// </summary>
        internal static string msg_password_8to25 {
            get {
                return ResourceManager.GetString("msg_password_8to25", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password verification fail. 的當地語系化字串。
        /// </summary>
        internal static string msg_password_incorrect {
            get {
                return ResourceManager.GetString("msg_password_incorrect", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 You can only modify files in your computer. 的當地語系化字串。
        /// </summary>
        internal static string msg_remote_files {
            get {
                return ResourceManager.GetString("msg_remote_files", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please check your input. 的當地語系化字串。
        /// </summary>
        internal static string msg_sign_up_blank {
            get {
                return ResourceManager.GetString("msg_sign_up_blank", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Failed to update to service. 的當地語系化字串。
        /// </summary>
        internal static string msg_update {
            get {
                return ResourceManager.GetString("msg_update", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Next 的當地語系化字串。
        /// </summary>
        internal static string next {
            get {
                return ResourceManager.GetString("next", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Store and share files at home or on the go. 的當地語系化字串。
        /// </summary>
        internal static string oobe_1_description_1 {
            get {
                return ResourceManager.GetString("oobe_1_description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Access all of your devices&apos; files in one web interface. 的當地語系化字串。
        /// </summary>
        internal static string oobe_1_description_2 {
            get {
                return ResourceManager.GetString("oobe_1_description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Your Devices in One Web Interface 的當地語系化字串。
        /// </summary>
        internal static string oobe_1_title {
            get {
                return ResourceManager.GetString("oobe_1_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Share the files of your devices with your family members. 的當地語系化字串。
        /// </summary>
        internal static string oobe_2_description_1 {
            get {
                return ResourceManager.GetString("oobe_2_description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Invite up  to four persons in your home to share and access your devices&apos; files. 的當地語系化字串。
        /// </summary>
        internal static string oobe_2_description_2 {
            get {
                return ResourceManager.GetString("oobe_2_description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Be Social with Your Family 的當地語系化字串。
        /// </summary>
        internal static string oobe_2_title {
            get {
                return ResourceManager.GetString("oobe_2_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Store extra stuff on the computer. 的當地語系化字串。
        /// </summary>
        internal static string oobe_3_description_1 {
            get {
                return ResourceManager.GetString("oobe_3_description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Reserve spaces to define your computer&apos;s storage limit. 的當地語系化字串。
        /// </summary>
        internal static string oobe_3_description_2 {
            get {
                return ResourceManager.GetString("oobe_3_description_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Keep Things Separate 的當地語系化字串。
        /// </summary>
        internal static string oobe_3_title {
            get {
                return ResourceManager.GetString("oobe_3_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Specify how long you want your deleted files to be kept in Recycle Bin. 的當地語系化字串。
        /// </summary>
        internal static string oobe_4_description_1 {
            get {
                return ResourceManager.GetString("oobe_4_description_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Keep day(s) in Recycle 的當地語系化字串。
        /// </summary>
        internal static string oobe_4_title {
            get {
                return ResourceManager.GetString("oobe_4_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 8-25 characters 的當地語系化字串。
        /// </summary>
        internal static string register_8to25_character {
            get {
                return ResourceManager.GetString("register_8to25_character", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please complete the following information for creating your BRIVERIA WebStorage account. 的當地語系化字串。
        /// </summary>
        internal static string register_briveria_account {
            get {
                return ResourceManager.GetString("register_briveria_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Country/Region 的當地語系化字串。
        /// </summary>
        internal static string register_country {
            get {
                return ResourceManager.GetString("register_country", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Email address 的當地語系化字串。
        /// </summary>
        internal static string register_email_address {
            get {
                return ResourceManager.GetString("register_email_address", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input the password again: 的當地語系化字串。
        /// </summary>
        internal static string register_input_password_again {
            get {
                return ResourceManager.GetString("register_input_password_again", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password 的當地語系化字串。
        /// </summary>
        internal static string register_password {
            get {
                return ResourceManager.GetString("register_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Retype password 的當地語系化字串。
        /// </summary>
        internal static string register_reenter_password {
            get {
                return ResourceManager.GetString("register_reenter_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create BRIVERIA WebStorage Account 的當地語系化字串。
        /// </summary>
        internal static string register_title {
            get {
                return ResourceManager.GetString("register_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 About: 的當地語系化字串。
        /// </summary>
        internal static string setting_about {
            get {
                return ResourceManager.GetString("setting_about", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 1 day 的當地語系化字串。
        /// </summary>
        internal static string setting_expire_1 {
            get {
                return ResourceManager.GetString("setting_expire_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 7 days (default) 的當地語系化字串。
        /// </summary>
        internal static string setting_expire_2 {
            get {
                return ResourceManager.GetString("setting_expire_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 30 days 的當地語系化字串。
        /// </summary>
        internal static string setting_expire_3 {
            get {
                return ResourceManager.GetString("setting_expire_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Forever 的當地語系化字串。
        /// </summary>
        internal static string setting_expire_4 {
            get {
                return ResourceManager.GetString("setting_expire_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Connect to my BRIVERIA WebStorage account to access computer files and wake up computer 的當地語系化字串。
        /// </summary>
        internal static string setting_general_connect_to_account {
            get {
                return ResourceManager.GetString("setting_general_connect_to_account", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Device Name: 的當地語系化字串。
        /// </summary>
        internal static string setting_general_device_name {
            get {
                return ResourceManager.GetString("setting_general_device_name", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disconnect this computer 的當地語系化字串。
        /// </summary>
        internal static string setting_general_disconnect_this_computer {
            get {
                return ResourceManager.GetString("setting_general_disconnect_this_computer", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Remote Wake Up: 的當地語系化字串。
        /// </summary>
        internal static string setting_general_remote_wake_up {
            get {
                return ResourceManager.GetString("setting_general_remote_wake_up", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This feature is disabled on your computer. Do you want enable it? 的當地語系化字串。
        /// </summary>
        internal static string setting_general_remote_wake_up_description {
            get {
                return ResourceManager.GetString("setting_general_remote_wake_up_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This feature is disabled on your computer. 的當地語系化字串。
        /// </summary>
        internal static string setting_general_remote_wake_up_disabled {
            get {
                return ResourceManager.GetString("setting_general_remote_wake_up_disabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 This feature is enabled on your computer. 的當地語系化字串。
        /// </summary>
        internal static string setting_general_remote_wake_up_enabled {
            get {
                return ResourceManager.GetString("setting_general_remote_wake_up_enabled", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage does not support remote wake up feature on your computer. 的當地語系化字串。
        /// </summary>
        internal static string setting_general_remote_wake_up_not_support {
            get {
                return ResourceManager.GetString("setting_general_remote_wake_up_not_support", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 General 的當地語系化字串。
        /// </summary>
        internal static string setting_menu_general {
            get {
                return ResourceManager.GetString("setting_menu_general", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 About 的當地語系化字串。
        /// </summary>
        internal static string setting_menu_storage_about {
            get {
                return ResourceManager.GetString("setting_menu_storage_about", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Storage Management 的當地語系化字串。
        /// </summary>
        internal static string setting_menu_storage_mamagement {
            get {
                return ResourceManager.GetString("setting_menu_storage_mamagement", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Setting 的當地語系化字串。
        /// </summary>
        internal static string setting_menu_title {
            get {
                return ResourceManager.GetString("setting_menu_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage Service: 的當地語系化字串。
        /// </summary>
        internal static string setting_service_status {
            get {
                return ResourceManager.GetString("setting_service_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Off 的當地語系化字串。
        /// </summary>
        internal static string setting_service_status_off {
            get {
                return ResourceManager.GetString("setting_service_status_off", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 On 的當地語系化字串。
        /// </summary>
        internal static string setting_service_status_on {
            get {
                return ResourceManager.GetString("setting_service_status_on", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Add additional storage space. 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_add_storage {
            get {
                return ResourceManager.GetString("setting_storage_management_add_storage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 ADD STORAGE 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_add_storage_button {
            get {
                return ResourceManager.GetString("setting_storage_management_add_storage_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage shares Your Devices&apos; Space from the partitions/discs on your computer. Each new partition/hard disk will show up in Storage Device list. Please select the file path as device name to add storage space.
        ///When adding a storage path, the disk will automatically cut off the unused quota (your storage allocation quota does not exceed 80% of your full storage capacity).
        ///For adding additional storage space to your remote file server via FTP, please go to the website for further informati [字串的其餘部分已截斷]&quot;; 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_add_storage_description {
            get {
                return ResourceManager.GetString("setting_storage_management_add_storage_description", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Current Storage: 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_current_storage {
            get {
                return ResourceManager.GetString("setting_storage_management_current_storage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 GB of 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_current_used_free_of {
            get {
                return ResourceManager.GetString("setting_storage_management_current_used_free_of", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Left 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_left {
            get {
                return ResourceManager.GetString("setting_storage_management_left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Space 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_space {
            get {
                return ResourceManager.GetString("setting_storage_management_space", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Status 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_status {
            get {
                return ResourceManager.GetString("setting_storage_management_status", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Status: {0}%. 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_status_disk {
            get {
                return ResourceManager.GetString("setting_storage_management_status_disk", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Storage Devices: 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_status_usage_1 {
            get {
                return ResourceManager.GetString("setting_storage_management_status_usage_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Total 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_total {
            get {
                return ResourceManager.GetString("setting_storage_management_total", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Used 的當地語系化字串。
        /// </summary>
        internal static string setting_storage_management_used {
            get {
                return ResourceManager.GetString("setting_storage_management_used", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 {0} version 的當地語系化字串。
        /// </summary>
        internal static string setting_version {
            get {
                return ResourceManager.GetString("setting_version", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 : {0} 的當地語系化字串。
        /// </summary>
        internal static string setting_version_is {
            get {
                return ResourceManager.GetString("setting_version_is", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Initial Set Up Server Storage 的當地語系化字串。
        /// </summary>
        internal static string setup_server_storage {
            get {
                return ResourceManager.GetString("setup_server_storage", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 All data in the partition/disc will be erased. 的當地語系化字串。
        /// </summary>
        internal static string setup_server_storage_data_will {
            get {
                return ResourceManager.GetString("setup_server_storage_data_will", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 GB Left 的當地語系化字串。
        /// </summary>
        internal static string setup_server_storage_space_left {
            get {
                return ResourceManager.GetString("setup_server_storage_space_left", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 8-25 character 的當地語系化字串。
        /// </summary>
        internal static string sign_up_8_to_25_character {
            get {
                return ResourceManager.GetString("sign_up_8_to_25_character", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Account is your Email Address 的當地語系化字串。
        /// </summary>
        internal static string sign_up_account_email {
            get {
                return ResourceManager.GetString("sign_up_account_email", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 I have read and agree to the BRIVERIA WebStorage&lt;sup scaleY=&apos;-1&apos;&gt;TM&lt;/sup&gt; end user license agreement. 的當地語系化字串。
        /// </summary>
        internal static string sign_up_agree_eula {
            get {
                return ResourceManager.GetString("sign_up_agree_eula", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 I am interested in product news and promotion information 的當地語系化字串。
        /// </summary>
        internal static string sign_up_agree_subscribe_edm {
            get {
                return ResourceManager.GetString("sign_up_agree_subscribe_edm", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化字串。
        /// </summary>
        internal static string sign_up_cancel_button {
            get {
                return ResourceManager.GetString("sign_up_cancel_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Confirm the Password: 的當地語系化字串。
        /// </summary>
        internal static string sign_up_confirm_password {
            get {
                return ResourceManager.GetString("sign_up_confirm_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Ok 的當地語系化字串。
        /// </summary>
        internal static string sign_up_ok_button {
            get {
                return ResourceManager.GetString("sign_up_ok_button", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password 的當地語系化字串。
        /// </summary>
        internal static string sign_up_password {
            get {
                return ResourceManager.GetString("sign_up_password", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create BRIVERIA WebStorageTM Account 的當地語系化字串。
        /// </summary>
        internal static string sign_up_title {
            get {
                return ResourceManager.GetString("sign_up_title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Disable 的當地語系化字串。
        /// </summary>
        internal static string system_tray_menu_disable {
            get {
                return ResourceManager.GetString("system_tray_menu_disable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Enable 的當地語系化字串。
        /// </summary>
        internal static string system_tray_menu_enable {
            get {
                return ResourceManager.GetString("system_tray_menu_enable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Open HomeCloud local access 的當地語系化字串。
        /// </summary>
        internal static string system_tray_menu_open_local {
            get {
                return ResourceManager.GetString("system_tray_menu_open_local", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRIVERIA WebStorage provides fast and secure options for sharing files with friends and family. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_1 {
            get {
                return ResourceManager.GetString("uninstall_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Operating records will be deleted. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_10 {
            get {
                return ResourceManager.GetString("uninstall_10", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 HomeCloud equips you with personal storage cloud : store your devices&apos; files at home or wherever you go. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_2 {
            get {
                return ResourceManager.GetString("uninstall_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Store up to 8 disks including internal and external (or bobile) drives. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_3 {
            get {
                return ResourceManager.GetString("uninstall_3", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 With the aid of BRIVERIA WebStorage Account, you can access your storage resource (files stored in the devices) anytime, anywhere as long as you have an Internet connection and an BRIVERIA WebStorage Account. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_4 {
            get {
                return ResourceManager.GetString("uninstall_4", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Open HomeCloud local access in Windows File Explorer by right-clicking the icon on the system tray, enter device name / folder path / file name in the URL box, and Ctrl + Space of WINDOWS KEY on your keyboard. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_5 {
            get {
                return ResourceManager.GetString("uninstall_5", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Personal storage is free of charge. Administrative and Member accounts have an initial quota of 25GB and 5GB, respectively. Those additional spaces as enclosed within group(s) will become part of the designated Administrative/Member account. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_6 {
            get {
                return ResourceManager.GetString("uninstall_6", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Use the Activity Log and Recycle Bin features to track changes made to files and restore deleted files. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_7 {
            get {
                return ResourceManager.GetString("uninstall_7", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create a dedicated uploading folder within the storage device(s) for others to upload adding more space for others to use. 的當地語系化字串。
        /// </summary>
        internal static string uninstall_8 {
            get {
                return ResourceManager.GetString("uninstall_8", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Rest assured, your data is guarded with BRIVERIA WebStorage&lt;sup scaleY=&apos;-1&apos;&gt;TM&lt;/sup&gt; 的當地語系化字串。
        /// </summary>
        internal static string uninstall_9 {
            get {
                return ResourceManager.GetString("uninstall_9", resourceCulture);
            }
        }
    }
}
