namespace Common.view
{
    /// <summary>
    /// The camera credentials, kept in the user settings.
    /// </summary>
    public static class UserSettingForm
    {
        public static string getUserName()
        {
            return UserSettings.Default.CameraUserName;
        }

        public static string getPassword()
        {
            return UserSettings.Default.CameraPassword;
        }
    }
}
