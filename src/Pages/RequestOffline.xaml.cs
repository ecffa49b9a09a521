/*
 * Code-behind for a MAUI page whose constructor only loads its compiled XAML layout.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
namespace SelteDex.Pages;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class RequestOffline : ContentPage
{
    public RequestOffline()
    {
        // Builds the XAML-declared controls, which exist only after this call.
        InitializeComponent();
    }
}
