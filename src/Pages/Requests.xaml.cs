/*
 * Defines two data grid commands that pass BeginEdit and CommitEdit on to the grid's built-in
 * handling, and a tabbed requests page. On construction the page sets its padding and title, uses
 * a Segoe Fluent glyph for the new-request tab on Windows, and then adjusts its tabs by network
 * state.
 */
using Microsoft.VisualBasic;
using MauiIcons.Material;
using Newtonsoft.Json;
using RestSharp;
using SelteDex.Utilities;
using Telerik.Maui.Controls.DataGrid;


namespace SelteDex.Pages;

public class BeginEditCommand : DataGridCommand
{
    public BeginEditCommand()
    {
        this.Id = DataGridCommandId.BeginEdit;
    }

    public override void Execute(object parameter)
    {
        var context = parameter as EditContext;

        // Passes the edit request to the grid's default handler, so the grid's normal editing
        // behaviour still runs.
        this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.BeginEdit, parameter);
    }
}

public class CommitEditCommand : DataGridCommand
{
    public CommitEditCommand()
    {
        this.Id = DataGridCommandId.CommitEdit;
    }

    public override void Execute(object parameter)
    {
        var context = parameter as EditContext;

        this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CommitEdit, parameter);
    }
}

public partial class Requests : TabbedPage
{
    public Requests()
    {
        InitializeComponent();

        try
        {
            Padding = FormSettings.FormStatusBarPadding();


            Title = Global.Instance.sMenuRequestsText;

            if (DeviceInfo.Platform == DevicePlatform.WinUI)
            {
                this.ReqNew.IconImageSource = new FontImageSource { Glyph = "\ue8f4", FontFamily = "Segoe Fluent Icons" };
            }

            if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                // When online, the accruals tab is dropped only if this setting converts to false.
                if(!Convert.ToBoolean(SMServices.SMACCRUALSUMMARY))
                {
                    this.Children.Remove(this.ReqAccruals);
                }
            }
            else
            {
                // When offline, the accruals tab is kept and an offline page is appended as an
                // extra tab.
                this.Children.Add(new RequestOffline());
            }



        }
        catch (Exception ex)
        {
            DisplayAlert("Portal", ex.Message, "OK");
            // The rethrow still makes construction fail for the caller after the alert is started.
            throw;
        }


    }



}
