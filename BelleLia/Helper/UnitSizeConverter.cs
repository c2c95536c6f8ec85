/*
 * Converts byte counts to megabytes and shows the user's quota on the main window's progress bar
 * and labels. The quota values arrive as text and are parsed here, so this must run on the UI
 * thread that owns those controls.
 */
using System;
using static BelleLia.Models.UserINFO;

namespace BelleLia.Helper
{
    public class UnitSizeConverter
    {
        /// <summary>
        /// Conversion of bytes to megabytes
        /// </summary>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // The division uses float, so precision is about seven digits before widening to
            // double; e.g. 1,572,864 bytes / 1024 / 1024 = 1.5.
            return bytes / 1024f / 1024f;
        }
        /// <summary>
        /// Conversion of kilobytes to megabytes
        /// </summary>
        public static double ConvertKilobytesToMegabytes(long kilobytes)
        {
            return kilobytes / 1024f;
        }

        /// <summary>
        /// update quota status
        /// </summary>
        public static void UpdateQuotaUIDisplay(Quota Quota)
        {
            // A null quota field counts as "0"; non-numeric text throws FormatException to the
            // caller, and double.Parse follows the current culture.
            ViewNavigation.GetMainWindow.QuotaProgressBar.Maximum = double.Parse(Quota.Total ?? "0");
            ViewNavigation.GetMainWindow.QuotaProgressBar.Minimum = 0;
            ViewNavigation.GetMainWindow.QuotaProgressBar.Value = double.Parse(Quota.Used ?? "0");

            // Total and used round up while free rounds down; e.g. 1.5 MB used shows "2 MB" and
            // 1.5 MB free shows "1 MB".
            ViewNavigation.GetMainWindow.TotalQuota.Content = Math.Ceiling(ConvertBytesToMegabytes(long.Parse(Quota.Total ?? "0"))).ToString() + " MB";
            ViewNavigation.GetMainWindow.UsedQuota.Content = Math.Ceiling(ConvertBytesToMegabytes(long.Parse(Quota.Used ?? "0"))).ToString() + " MB";
            ViewNavigation.GetMainWindow.FreeQuota.Content = Math.Floor(ConvertBytesToMegabytes(long.Parse(Quota.Free ?? "0"))).ToString() + " MB";
        }
    }
}
