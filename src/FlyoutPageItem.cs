/*
 * Title, icon source and Type for a menu entry; MenuDataModel adds visibility.
 */
namespace SelteDex
{
    public class FlyoutPageItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }
    }
}
