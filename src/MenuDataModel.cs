/*
 * Holds a menu entry's title, icon source, a Type and a visibility flag as properties backed by
 * private fields, on Telerik's NotifyPropertyChangedBase.
 */
using Telerik.Maui.Controls.Compatibility;

namespace SelteDex
{

    public class MenuDataModel : Telerik.Maui.Controls.NotifyPropertyChangedBase
    {
        private string title;
        private string iconsource;
        private Type targettype;
        private bool itemvisable;

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string IconSource
        {
            get { return iconsource; }
            set { iconsource = value; }
        }

        public Type TargetType
        {
            get { return targettype; }
            set { targettype = value; }
        }

        /// <summary>
        /// ItemVisable is the only member FlyoutPageItem lacks.
        /// </summary>
        public bool ItemVisable
        {
            get { return itemvisable; }
            set { itemvisable = value; }
        }
    }
}
