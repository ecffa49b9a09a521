/*
 * LayoutDetails describes one control of a form layout: form name and instance, container, control
 * and type, visible and ronly flags, heading, width, order and a key-value pair. FormLayoutList
 * holds the layout result as one string.
 */
namespace SelteDex
{
    #region LayoutDetails
    public class LayoutDetails
    {
        public long id { get; set; }
        public string form { get; set; }
        public long instance { get; set; }
        public string container { get; set; }
        public long type { get; set; }
        public string control { get; set; }
        public bool visible { get; set; }
        public bool ronly { get; set; }
        public string heading { get; set; }
        public long width { get; set; }
        public long order { get; set; }
        public string key { get; set; }
        public string value { get; set; }

    }

    public class FormLayoutList
    {
        public String getlayoutformResult { get; set; }
    }
    #endregion
}
