/*
 * Holds the app name, used as the per-user data folder name.
 */
namespace Field_Time
{
    public static class AppInfo
    {
        public static string AppName = "FieldTime";
    }
}
