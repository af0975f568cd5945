namespace Field_Time
{
    internal static class ApplicationConfiguration
    {
        /// <summary>
        /// Initializes the application defaults.
        /// </summary>
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // SystemAware scales once by the primary monitor's DPI and does not rescale per
            // monitor.
#if NET
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
        }
    }
}
