/*
 * Tabbed menu page that pads for the status bar and greets the user by name.
 */
using MauiIcons.Core.Extensions;
using MauiIcons.Material;


namespace SelteDex.Pages;

public partial class TileMenu : TabbedPage
{
	public TileMenu()
	{
		InitializeComponent();
        try
    {
        new MauiIcons.Core.MauiIcon()
        {

        };
        //set padding of status bar
        Padding = Utilities.FormSettings.FormStatusBarPadding();

            Title = "Welcome back " + Global.Instance.sUserName;
        }
        catch (Exception)
    {
        // A bare throw rethrows the original exception with its stack trace intact.
        throw;
    }
	}
}
