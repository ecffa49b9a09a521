namespace SelteDex.Models
{
    /// <summary>
    /// One entry of the navigation menu: its text, icon file and the page name it opens.
    /// </summary>
    public class NavViewItem
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public string Tag { get; set; }
    }
}
