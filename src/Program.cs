namespace Field_Time
{
    static class Program
    {
        /// <summary>
        /// WinForms and the WebView2 control need a single-threaded apartment UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // To customize application configuration such as set high DPI settings or default font,
            // see https://aka.ms/applicationconfiguration.
            ApplicationConfiguration.Initialize();
            Application.Run(new MainForm());
        }
    }
}
