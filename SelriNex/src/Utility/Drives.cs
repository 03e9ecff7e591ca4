/*
 * Turns a byte count into text with a binary unit, dividing by 1024 per step and keeping two
 * decimals in the current culture's format.
 */
namespace SelriNex.Utility
{
    public class Drives
    {
        /// <summary>A byte count as text: "512 B", "1.50 KB", "12.34 MB", "2.00 GB".</summary>
        public static string CountSize(long size)
        {
            if (size < 1024) return size + " B";
            if (size < 1024L * 1024) return (size / 1024.0).ToString("0.00") + " KB";
            if (size < 1024L * 1024 * 1024) return (size / (1024.0 * 1024)).ToString("0.00") + " MB";
            // Sizes from 1 GiB up stay in GB, so 2 TiB gives "2048.00 GB"; negative sizes fall
            // into the first branch, as "-5 B".
            return (size / (1024.0 * 1024 * 1024)).ToString("0.00") + " GB";
        }
    }
}
