namespace HomeBox_Server.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("HomeBox_Server.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_bg {
            get {
                object obj = ResourceManager.GetObject("briveria_account_bg", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_bg1 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_bg1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_bg2 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_bg2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_addaccount {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_addaccount", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_addmben_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_addmben_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_addmbzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_addmbzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_addmbzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_addmbzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Addstorage {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Addstorage", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Addstorageen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Addstorageen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Addstoragezh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Addstoragezh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Addstoragezh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Addstoragezh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Delete_account {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Delete account", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Disconnectthiscomputer {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Disconnectthiscomputer", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Edit {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Edit", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Editen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Editen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Editzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Editzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Editzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Editzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_left_disable {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_left_disable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_left_normal {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_left_normal", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_left_normal1 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_left_normal1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_left_normal2 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_left_normal2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Remove {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Remove", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Settings {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Settings", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_signin {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_signin", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_signinen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_signinen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_signinzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_signinzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_signinzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_signinzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_button_Update {
            get {
                object obj = ResourceManager.GetObject("briveria_account_button_Update", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_n {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_n", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_nen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_nen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_nzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_nzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_nzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_nzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_p {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_p", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_pen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_pen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_pzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_pzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_general_pzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_general_pzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_n {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_n", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_nen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_nen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_nzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_nzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_nzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_nzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_p {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_p", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_pen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_pen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_pzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_pzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_storage_management_pzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_storage_management_pzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_n {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_n", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_nen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_nen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_nzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_nzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_nzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_nzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_p {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_p", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_pen_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_pen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_pzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_pzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_icon_wow_pzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_icon_wow_pzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_line03 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_line03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccount {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccount", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccount__button_left {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccount__button_left", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccount__button_m {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccount__button_m", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccount__button_right {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccount__button_right", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccounten_US {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccounten_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccountzh_CN {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccountzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_createaccountzh_TW {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_createaccountzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_cancel {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_cancel", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_checkbox {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_checkbox", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_fullscreen {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_fullscreen", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_help {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_help", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_line {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_line", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_line02 {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_line02", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_icon_minus {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_icon_minus", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_tv_email {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_tv_email", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_login_tv_password {
            get {
                object obj = ResourceManager.GetObject("briveria_account_login_tv_password", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_switch_disable {
            get {
                object obj = ResourceManager.GetObject("briveria_account_switch_disable", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_account_switch_press {
            get {
                object obj = ResourceManager.GetObject("briveria_account_switch_press", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap briveria_form_bg_ {
            get {
                object obj = ResourceManager.GetObject("briveria_form_bg ", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonn1 {
            get {
                object obj = ResourceManager.GetObject("buttonn1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonn1en_US {
            get {
                object obj = ResourceManager.GetObject("buttonn1en_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonn1zh_CN {
            get {
                object obj = ResourceManager.GetObject("buttonn1zh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonn1zh_TW {
            get {
                object obj = ResourceManager.GetObject("buttonn1zh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp1 {
            get {
                object obj = ResourceManager.GetObject("buttonp1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp1en_US {
            get {
                object obj = ResourceManager.GetObject("buttonp1en_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp1zh_CN {
            get {
                object obj = ResourceManager.GetObject("buttonp1zh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp1zh_TW {
            get {
                object obj = ResourceManager.GetObject("buttonp1zh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp2 {
            get {
                object obj = ResourceManager.GetObject("buttonp2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp2en_US {
            get {
                object obj = ResourceManager.GetObject("buttonp2en_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp2zh_CN {
            get {
                object obj = ResourceManager.GetObject("buttonp2zh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap buttonp2zh_TW {
            get {
                object obj = ResourceManager.GetObject("buttonp2zh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cancel_disable_btnen_US {
            get {
                object obj = ResourceManager.GetObject("cancel_disable_btnen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cancel_disable_btnzh_CN {
            get {
                object obj = ResourceManager.GetObject("cancel_disable_btnzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap cancel_disable_btnzh_TW {
            get {
                object obj = ResourceManager.GetObject("cancel_disable_btnzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap deletemember_normal_btn {
            get {
                object obj = ResourceManager.GetObject("deletemember_normal_btn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap deletemember_normal_btnen_US {
            get {
                object obj = ResourceManager.GetObject("deletemember_normal_btnen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap deletemember_normal_btnzh_CN {
            get {
                object obj = ResourceManager.GetObject("deletemember_normal_btnzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap deletemember_normal_btnzh_TW {
            get {
                object obj = ResourceManager.GetObject("deletemember_normal_btnzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delmb_button {
            get {
                object obj = ResourceManager.GetObject("delmb_button", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delmb_buttonen_US {
            get {
                object obj = ResourceManager.GetObject("delmb_buttonen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delmb_buttonzh_CN {
            get {
                object obj = ResourceManager.GetObject("delmb_buttonzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap delmb_buttonzh_TW {
            get {
                object obj = ResourceManager.GetObject("delmb_buttonzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon disconnect {
            get {
                object obj = ResourceManager.GetObject("disconnect", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon disconnect2 {
            get {
                object obj = ResourceManager.GetObject("disconnect2", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon HomeBox {
            get {
                object obj = ResourceManager.GetObject("HomeBox", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Homebox_settings_03 {
            get {
                object obj = ResourceManager.GetObject("Homebox_settings_03", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Homebox_settings_03en_US {
            get {
                object obj = ResourceManager.GetObject("Homebox_settings_03en_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Homebox_settings_03zh_CN {
            get {
                object obj = ResourceManager.GetObject("Homebox_settings_03zh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap Homebox_settings_03zh_TW {
            get {
                object obj = ResourceManager.GetObject("Homebox_settings_03zh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon nologin {
            get {
                object obj = ResourceManager.GetObject("nologin", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap OK_button {
            get {
                object obj = ResourceManager.GetObject("OK_button", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_disable_btn {
            get {
                object obj = ResourceManager.GetObject("ok_disable_btn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_disable_btnen_US {
            get {
                object obj = ResourceManager.GetObject("ok_disable_btnen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_disable_btnzh_CN {
            get {
                object obj = ResourceManager.GetObject("ok_disable_btnzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_disable_btnzh_TW {
            get {
                object obj = ResourceManager.GetObject("ok_disable_btnzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_normal_btn {
            get {
                object obj = ResourceManager.GetObject("ok_normal_btn", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_normal_btnen_US {
            get {
                object obj = ResourceManager.GetObject("ok_normal_btnen_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_normal_btnzh_CN {
            get {
                object obj = ResourceManager.GetObject("ok_normal_btnzh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap ok_normal_btnzh_TW {
            get {
                object obj = ResourceManager.GetObject("ok_normal_btnzh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap oobe1 {
            get {
                object obj = ResourceManager.GetObject("oobe1", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap oobe2 {
            get {
                object obj = ResourceManager.GetObject("oobe2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap oobe3 {
            get {
                object obj = ResourceManager.GetObject("oobe3", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap oobe4 {
            get {
                object obj = ResourceManager.GetObject("oobe4", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap p123en_US {
            get {
                object obj = ResourceManager.GetObject("p123en_US", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap p123zh_CN {
            get {
                object obj = ResourceManager.GetObject("p123zh_CN", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Bitmap p123zh_TW {
            get {
                object obj = ResourceManager.GetObject("p123zh_TW", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static System.Drawing.Icon pause {
            get {
                object obj = ResourceManager.GetObject("pause", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }
        
        internal static System.Drawing.Icon server {
            get {
                object obj = ResourceManager.GetObject("server", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon server2 {
            get {
                object obj = ResourceManager.GetObject("server2", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Icon server3 {
            get {
                object obj = ResourceManager.GetObject("server3", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        internal static System.Drawing.Bitmap settingst_button {
            get {
                object obj = ResourceManager.GetObject("settingst_button", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
