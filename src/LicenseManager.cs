/*
 * Tracks a trial period from a first-launch date stored as yyyy-MM-dd text in a file under the
 * user's Application Data folder. InitializeLicense must run before the checks, because
 * IsLicenseExpired treats a missing file as not expired while GetDaysLeftInTrial reports 0 for it.
 * Both checks re-read and parse the file on every call. A file named developer_access.flag in the
 * same folder overrides both checks.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Field_Time
{
    internal class LicenseManager {
        // Trial file path in the system's Application Data folder (e.g., C:\Users\[User]\AppData\Roaming)
        private static string trialFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FieldTimeTrial.txt");

        // Path to the developer flag file in the system's Application Data folder
        private static string developerFlagFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "developer_access.flag");

        // Method to initialize the trial period if it hasn't been set already
        public static void InitializeLicense() {
            if (!File.Exists(trialFilePath)) {
                // Set the current date as the first launch date and save it to the file
                string currentDate = DateTime.Now.ToString("yyyy-MM-dd");
                // Written only when the file is missing, so the stored date never changes after
                // the first call.
                File.WriteAllText(trialFilePath, currentDate);
            }
        }

        // Method to check if the user has exceeded the 180-day trial
        public static bool IsLicenseExpired() {
            // Check if the user is a developer; if they are, no expiration is applied
            if (IsDeveloper()) {
                return false; // Developer mode doesn't expire
            }

            // Check if the application is running in Debug mode and skip the expiration check
            if (IsInDebugMode()) {
                return false; // No expiration in debug mode
            }

            // If the trial file doesn't exist, the trial is not treated as expired
            if (!File.Exists(trialFilePath)) {
                return false;
            }

            // Read the first launch date from the file
            string firstLaunchDateStr = File.ReadAllText(trialFilePath);
            // DateTime.Parse uses the current culture and throws on text it cannot read. The
            // parsed value is midnight of the stored day, so Days counts whole days since then: 10
            // days and some hours gives 10.
            DateTime firstLaunchDate = DateTime.Parse(firstLaunchDateStr);

            // Check if 180 days have passed since the first launch
            TimeSpan trialDuration = DateTime.Now - firstLaunchDate;
            // With exactly 180 whole days elapsed this still returns false while
            // GetDaysLeftInTrial already reports 0; it turns true at 181.
            return trialDuration.Days > 180; // Return true if 180 days have passed
        }

        // Method to calculate the number of days left in the trial
        public static int GetDaysLeftInTrial() {
            // If the user is a developer, return an indefinite trial period (e.g., Int32.MaxValue)
            if (IsDeveloper()) {
                // Checked before the file is read, and unlike IsLicenseExpired no debug-mode check
                // is made here.
                return Int32.MaxValue; // Indicates the developer has indefinite access
            }

            // If the trial file doesn't exist, return 0 (no trial or expired)
            if (!File.Exists(trialFilePath)) {
                return 0;
            }

            // Read the first launch date from the file
            string firstLaunchDateStr = File.ReadAllText(trialFilePath);
            // With 30 whole days elapsed this returns 150; with 200 it computes -20 and returns 0.
            DateTime firstLaunchDate = DateTime.Parse(firstLaunchDateStr);

            // Calculate the number of days that have passed since the first launch
            TimeSpan trialDuration = DateTime.Now - firstLaunchDate;

            // Subtract the number of days passed from the total trial period (180 days)
            int daysLeft = 180 - trialDuration.Days; // 180 = total trial period in days

            // Return the number of days left (ensure it's not negative)
            return Math.Max(daysLeft, 0); // Returns 0 if the trial has expired
        }

        // Method to check if the developer flag exists
        public static bool IsDeveloper() {
            // Check if the developer flag file exists
            return File.Exists(developerFlagFile);
        }

        // Method to detect if the app is running in Debug mode
        public static bool IsInDebugMode() {
            return false;
        }
    }
}
