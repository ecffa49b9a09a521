using Microsoft.Maui.Devices;

namespace SelteDex.Utilities
{
    public static class FormSettings
    {
        public static Color FormBackgroundColor()
        {
            // Colours are given as hex RGB without alpha, so they are fully opaque.
            return Color.FromArgb("ffffff");
        }

        public static Color FormTextColor()
        {
            return Color.FromArgb("000000");
        }

        /// <summary>
        /// Padding is in device-independent units: 10 at each side, 5 below and none above.
        /// </summary>
        public static Thickness FormStatusBarPadding()
        {
            int left = 10;
            int top = 0;
            int right = 10;
            int bottom = 5;

            return new Thickness(left, top, right, bottom);
        }

        public static Color FormButtonColor()
        {
            return Color.FromArgb("2B547E");
        }

        public static Color FormButtonTextColor()
        {
            return Color.FromArgb("ffffff");
        }

        /// <summary>
        /// Method to sleep a function
        /// </summary>
        /// <param name="ms"></param>
        /// <returns></returns>
        public static async Task Sleep(int ms)
        {
            // Waits without blocking the thread, unlike Thread.Sleep.
            await Task.Delay(ms);
        }

        // for the bar at the top of page (heading bar). These are separate from the form 
        // settings as this bar will be the same for all pages (not the current standard, but
        // this is sonicweb mobile

        public static Color BarBackgroundColorProperty()
        {
            // Same colour as the form buttons so the heading bar and the buttons match.
            return Color.FromArgb("2B547E");
        }

        public static Color BarTextColorProperty()
        {
            return Color.FromArgb("ffffff");
        }


        public static Color ListBackgroundColorProperty()
        {
            return Color.FromArgb("c2c2c2");
        }

        public static Color ListTextColorProperty()
        {
            return Color.FromArgb("000000");
        }

        /// <summary>
        /// Despite its name this pads short strings with spaces to maxWidth and leaves longer
        /// strings uncut; null gives an empty string.
        /// </summary>
        public static string MaxLength(this string value, int maxWidth)
        {
            return value != null ? value.PadRight(maxWidth, ' ') : string.Empty;
        }

    }
}
