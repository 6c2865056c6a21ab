namespace mdaTool.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// The UI texts of Resources.resx, one static string per key. Public, because CultureHelper
    /// reads the keys by reflection.
    /// </summary>
    public class Resources
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("mdaTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string BtnAdd => ResourceManager.GetString("BtnAdd", resourceCulture);
        public static string BtnCancel => ResourceManager.GetString("BtnCancel", resourceCulture);
        public static string BtnDelete => ResourceManager.GetString("BtnDelete", resourceCulture);
        public static string BtnNo => ResourceManager.GetString("BtnNo", resourceCulture);
        public static string BtnRename => ResourceManager.GetString("BtnRename", resourceCulture);
        public static string BtnReset => ResourceManager.GetString("BtnReset", resourceCulture);
        public static string BtnSave => ResourceManager.GetString("BtnSave", resourceCulture);
        public static string BtnYes => ResourceManager.GetString("BtnYes", resourceCulture);
        public static string ChangePasswordIncorrectPasswordContent => ResourceManager.GetString("ChangePasswordIncorrectPasswordContent", resourceCulture);
        public static string ChangePasswordIncorrectPasswordTitle => ResourceManager.GetString("ChangePasswordIncorrectPasswordTitle", resourceCulture);
        public static string Current_outbound_Email_settings_will_be_removed => ResourceManager.GetString("Current_outbound_Email_settings_will_be_removed", resourceCulture);
        public static string Data_lost_Text1 => ResourceManager.GetString("Data_lost_Text1", resourceCulture);
        public static string Delete_Scheduled_Task => ResourceManager.GetString("Delete_Scheduled_Task", resourceCulture);
        public static string Device_Time_Information => ResourceManager.GetString("Device_Time_Information", resourceCulture);
        public static string DeviceText => ResourceManager.GetString("DeviceText", resourceCulture);
        public static string Do_you_want_to_enable_the_scheduled_task_right_away => ResourceManager.GetString("Do_you_want_to_enable_the_scheduled_task_right_away", resourceCulture);
        public static string Duplicated_Name_Message => ResourceManager.GetString("Duplicated_Name_Message", resourceCulture);
        public static string Edit => ResourceManager.GetString("Edit", resourceCulture);
        public static string Edit_Description => ResourceManager.GetString("Edit_Description", resourceCulture);
        public static string Edit_schedule_task => ResourceManager.GetString("Edit_schedule_task", resourceCulture);
        public static string Email_setting_test_fail => ResourceManager.GetString("Email_setting_test_fail", resourceCulture);
        public static string Email_setting_test_success => ResourceManager.GetString("Email_setting_test_success", resourceCulture);
        public static string Enable_Task_Now => ResourceManager.GetString("Enable_Task_Now", resourceCulture);
        public static string Export_Fail => ResourceManager.GetString("Export_Fail", resourceCulture);
        public static string Export_fail_please_close_the_export_file => ResourceManager.GetString("Export_fail_please_close_the_export_file", resourceCulture);
        public static string Following_scheduled_task_will_be_deleted => ResourceManager.GetString("Following_scheduled_task_will_be_deleted", resourceCulture);
        public static string Following_scheduled_task_will_be_removed => ResourceManager.GetString("Following_scheduled_task_will_be_removed", resourceCulture);
        public static string Forget_Password => ResourceManager.GetString("Forget_Password", resourceCulture);
        public static string Hours => ResourceManager.GetString("Hours", resourceCulture);
        public static string Incomplete_Information => ResourceManager.GetString("Incomplete_Information", resourceCulture);
        public static string Installed_devices => ResourceManager.GetString("Installed_devices", resourceCulture);
        public static string IP_Address_Details => ResourceManager.GetString("IP_Address_Details", resourceCulture);
        public static string It_is_important_to_make_sure_the_Device_Time_is_set_correctly_Please_have_a_check => ResourceManager.GetString("It_is_important_to_make_sure_the_Device_Time_is_set_correctly_Please_have_a_check", resourceCulture);
        public static string MenuEdit => ResourceManager.GetString("MenuEdit", resourceCulture);
        public static string Off_ => ResourceManager.GetString("Off_", resourceCulture);
        public static string On_ => ResourceManager.GetString("On_", resourceCulture);
        public static string On_device_Daily_Scheduling_is_operated_based_on_the_time_clock_setting_in_the_device => ResourceManager.GetString("On_device_Daily_Scheduling_is_operated_based_on_the_time_clock_setting_in_the_device", resourceCulture);
        public static string out_of => ResourceManager.GetString("out_of", resourceCulture);
        public static string Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock => ResourceManager.GetString("Please_call_the_customer_care_and_provide_the_encoded_information_below_for_a_password_unlock", resourceCulture);
        public static string Please_check_whether_ZALLAROEasyFWUpdaterexe_does_exist_or_not => ResourceManager.GetString("Please_check_whether_ZALLAROEasyFWUpdaterexe_does_exist_or_not", resourceCulture);
        public static string Please_confirm_the_operation => ResourceManager.GetString("Please_confirm_the_operation", resourceCulture);
        public static string Please_enter_the_new_description_for => ResourceManager.GetString("Please_enter_the_new_description_for", resourceCulture);
        public static string Please_enter_the_new_name_for => ResourceManager.GetString("Please_enter_the_new_name_for", resourceCulture);
        public static string Please_try_again_and_enter_the_correct_one => ResourceManager.GetString("Please_try_again_and_enter_the_correct_one", resourceCulture);
        public static string Reset_Scheduled_Task => ResourceManager.GetString("Reset_Scheduled_Task", resourceCulture);
        public static string Save_anyway => ResourceManager.GetString("Save_anyway", resourceCulture);
        public static string Some_Email_settings_are_not_complete_or_invalid_The_Email_alert_function_might_not_work_properly => ResourceManager.GetString("Some_Email_settings_are_not_complete_or_invalid_The_Email_alert_function_might_not_work_properly", resourceCulture);
        public static string The_current_password_entered_is_not_correct => ResourceManager.GetString("The_current_password_entered_is_not_correct", resourceCulture);
        public static string The_entered_name_is_already_in_use_Please_use_a_different_one_instead => ResourceManager.GetString("The_entered_name_is_already_in_use_Please_use_a_different_one_instead", resourceCulture);
        public static string the_task_is_already_saved => ResourceManager.GetString("the_task_is_already_saved", resourceCulture);
        public static string This_cannot_be_undone_Please_confirm_the_operation => ResourceManager.GetString("This_cannot_be_undone_Please_confirm_the_operation", resourceCulture);
        public static string Title_Add_schedule_task => ResourceManager.GetString("Title_Add_schedule_task", resourceCulture);
        public static string Title_Data_lost => ResourceManager.GetString("Title_Data_lost", resourceCulture);
        public static string Title_Duplicated_Name => ResourceManager.GetString("Title_Duplicated_Name", resourceCulture);
        public static string Title_Incorrect_password => ResourceManager.GetString("Title_Incorrect_password", resourceCulture);
        public static string Title_Rename => ResourceManager.GetString("Title_Rename", resourceCulture);
        public static string Title_Warning => ResourceManager.GetString("Title_Warning", resourceCulture);
        public static string Would_you_like_to_proceed => ResourceManager.GetString("Would_you_like_to_proceed", resourceCulture);
        public static string Would_you_like_to_save_it_anyway => ResourceManager.GetString("Would_you_like_to_save_it_anyway", resourceCulture);
    }
}
