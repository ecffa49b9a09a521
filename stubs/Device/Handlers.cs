// Stand-in for the phone's MAUI platform handlers: headless window and view handlers, and the services that show alerts.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

namespace SelteDex.Device
{
    /// <summary>Hands out a headless handler for every window and view.</summary>
    class Handlers : IMauiHandlersFactory
    {
        public IElementHandler GetHandler(Type type) => typeof(IWindow).IsAssignableFrom(type) ? new HeadlessWindow() : typeof(IView).IsAssignableFrom(type) ? new HeadlessView() : null;
        public IElementHandler GetHandler<T>() where T : IElement => GetHandler(typeof(T));
        public Type GetHandlerType(Type type) => GetHandler(type)?.GetType();
        public object GetService(Type type) => GetHandler(type);
        public Microsoft.Maui.Hosting.IMauiHandlersCollection GetCollection() => throw new NotSupportedException();
    }

    /// <summary>The window: shows its page by giving it a handler.</summary>
    class HeadlessWindow : ElementHandler<IWindow, object>
    {
        static readonly PropertyMapper<IWindow, HeadlessWindow> Map = new()
        {
            [nameof(IWindow.Content)] = (h, w) => w.Content?.ToHandler(h.MauiContext),
        };

        public HeadlessWindow() : base(Map)
        {
        }

        protected override object CreatePlatformElement() => new object();
    }

    /// <summary>Any view or page: draws nothing, finishes navigation requests at once.</summary>
    class HeadlessView : ViewHandler<IView, object>
    {
        static readonly CommandMapper<IView, HeadlessView> Commands = new()
        {
            ["RequestNavigation"] = (h, v, arg) =>
            {
                var request = (NavigationRequest)arg;
                request.NavigationStack.LastOrDefault()?.ToHandler(h.MauiContext);
                ((IStackNavigation)v).NavigationFinished(request.NavigationStack);
            },
        };

        public HeadlessView() : base(new PropertyMapper<IView, HeadlessView>(), Commands)
        {
        }

        protected override object CreatePlatformView() => new object();

        public override void SetVirtualView(IView view)
        {
            base.SetVirtualView(view);
            if (view is TabbedPage tabs)
            {
                foreach (var page in tabs.Children)
                {
                    page.ToHandler(MauiContext);
                }
            }
        }
    }

    /// <summary>The app's services, plus the headless handlers and the alert hook MAUI asks the platform for.</summary>
    class Services : IServiceProvider, IKeyedServiceProvider
    {
        readonly IServiceProvider app;
        readonly Handlers handlers = new();
        readonly Func<Page, AlertArguments, Task<bool>> alert;

        public Services(IServiceProvider app, Func<Page, AlertArguments, Task<bool>> alert)
        {
            this.app = app;
            this.alert = alert;
        }

        public object GetService(Type type) => type == typeof(IMauiHandlersFactory) ? handlers : app.GetService(type);

        public object GetKeyedService(Type type, object key) => "Microsoft.Maui.Controls.DisplayAlert".Equals(key) ? alert : (app as IKeyedServiceProvider)?.GetKeyedService(type, key);

        public object GetRequiredKeyedService(Type type, object key) => GetKeyedService(type, key) ?? throw new InvalidOperationException($"no service {type} for {key}");
    }
}
