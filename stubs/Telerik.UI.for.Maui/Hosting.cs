// Stand-in for Telerik UI for .NET MAUI: UseTelerik, NotifyPropertyChangedBase, TelerikFont and a bindable-property helper.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Telerik.Maui.Controls.Compatibility
{
    public static class TelerikHostingExtensions
    {
        // The stand-in controls need no handlers of their own: the host's view handler serves them.
        public static MauiAppBuilder UseTelerik(this MauiAppBuilder builder)
        {
            return builder;
        }
    }
}

namespace Telerik.Maui.Controls
{
    public class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class TelerikFont
    {
        public const string IconBack = "\u25C0";
        public const string IconForward = "\u25B6";
    }

    internal static class ControlsProp
    {
        internal static BindableProperty Create<TOwner, T>(string name, T defaultValue = default, BindableProperty.BindingPropertyChangedDelegate changed = null,
            BindingMode mode = BindingMode.OneWay, BindableProperty.ValidateValueDelegate validate = null)
        {
            return BindableProperty.Create(name, typeof(T), typeof(TOwner), defaultValue, mode, validate, changed);
        }
    }
}
