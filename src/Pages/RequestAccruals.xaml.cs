/*
 * Shows the signed-in user's leave accrual balances in a Telerik data grid. The constructor sets
 * up a REST client with a 30-second timeout, copies the user ID from the global instance, builds
 * five text columns and then starts LoadAccrualSummary without awaiting it, so the page appears
 * before any data arrives. LoadAccrualSummary checks for internet access, calls the balances
 * endpoint for that user and parses the reply in two passes. It copies each row into the static
 * MyAccrualSummary list and binds that list to the grid. Failures and a missing connection end in
 * an alert, and IsBusy is cleared on every exit.
 */
using System.Collections.Immutable;
using Camera.MAUI;
using MauiIcons.Material;
using MauiIcons.Core;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Graphics.Platform;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Font = Microsoft.Maui.Font;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Storage;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.ApplicationModel.Communication;
using SelteDex;
using System.Net.Http.Headers;
using SelteDex.Utilities;
using System.Net.NetworkInformation;
using Telerik.Maui.Controls.DataGrid;
using Telerik.Maui.Controls.Compatibility;
using Microsoft.Maui.Controls;
using RestSharp;

#pragma warning disable CS0162 // Disable unreachable code warnings

namespace SelteDex.Pages;

public partial class RequestAccruals : ContentPage
{
    /// <summary>
    /// Backing field for iUserID. The constructor fills it from Global.Instance.iUserID, and
    /// LoadAccrualSummary places it in the request URL.
    /// </summary>
    private long iUID = 0;

    public long iUserID
    {
        get { return iUID; }
        set { iUID = value; }
    }
    private AccrualBalances userAccrualBalances
    {
        get;
        set;
    }
    List<AccrualCode> plUserAccruals = new List<AccrualCode>();
    public List<AccrualCode> pllUserAccruals
    {
        get { return plUserAccruals; }
        set { plUserAccruals = value; }
    }
    /// <summary>
    /// Static, so every RequestAccruals instance shares it. It holds the rows from the most recent
    /// successful load and is the list bound to the grid.
    /// </summary>
    static List<AccrualCode> lma = new List<AccrualCode>();
    public static List<AccrualCode> MyAccrualSummary
    {
        get { return lma; }
        set { lma = value; }
    }
    public BindableProperty BackgroundColor => null!;

    public BindableProperty TextColor => null!;

    public BindableProperty BorderThickness => null!;

    public BindableProperty BorderColor => null!;

    /// <summary>
    /// Built once in the constructor and reused for each balances request this page makes.
    /// </summary>
    protected RestClient _swmClient;

    public RequestAccruals()
    {
        InitializeComponent();
        try
        {
            var options = new RestClientOptions();
            options.Timeout = TimeSpan.FromSeconds(30);
            _swmClient = new RestClient(options);

            // Must be set before LoadAccrualSummary runs at the end of the constructor, because
            // the request URL is built from it.
            iUserID = Global.Instance.iUserID;
            this.Padding = FormSettings.FormStatusBarPadding(); //For Android

            #region Styling
            Color fontColor = FormSettings.FormTextColor();
            // Used as the HeaderStyle of each of the five columns added below.
            var headerStyle = new Style(typeof(Telerik.Maui.Controls.DataGrid.DataGridColumnHeaderAppearance))
            {
                Setters = { new Setter { Property = BackgroundColor, Value = Color.FromArgb("2B547E") },
                            new Setter { Property = TextColor, Value = Color.FromArgb("FFFFFF") }, }
            };

            var borderStyle = new Style(typeof(Telerik.Maui.Controls.DataGrid.DataGridBorderAppearance))
            {
                Setters = { new Setter { Property = BorderThickness, Value = new Thickness(0) },
                            new Setter { Property = BorderColor, Value = FormSettings.BarBackgroundColorProperty() }, }
            };

            var textStyle = new Style(typeof(DataGridTextCellAppearance))
            {
                Setters = { new Setter { Property = TextColor, Value = fontColor } }
            };
            #endregion

            #region GridMoblieSummary
            //Type
            grdAccrualSummary.Columns.Add(new DataGridTextColumn
            {
                HeaderText = "Type",
                PropertyName = "type",
                Name = "colType",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = headerStyle,
            });
            //Available
            grdAccrualSummary.Columns.Add(new DataGridTextColumn
            {
                HeaderText = "Available",
                PropertyName = "available",
                Name = "colAvailable",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = headerStyle,
            });
            //Taken
            grdAccrualSummary.Columns.Add(new DataGridTextColumn
            {
                HeaderText = "Taken",
                PropertyName = "taken",
                Name = "colTaken",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = headerStyle,
            });
            //Remaining
            grdAccrualSummary.Columns.Add(new DataGridTextColumn
            {
                HeaderText = "Remaining",
                PropertyName = "remaining",
                Name = "colRemaining",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = headerStyle,
            });
            //Carryover
            grdAccrualSummary.Columns.Add(new DataGridTextColumn
            {
                HeaderText = "Carryover",
                PropertyName = "carryover",
                Name = "colCarryover",
                IsVisible = false,
                CanUserFilter = false,
                HeaderStyle = headerStyle,
            });
            #endregion
            // LoadAccrualSummary is async void and is not awaited, so the constructor returns as
            // soon as the method reaches its first await. The grid is filled later on the page,
            // and errors inside the load are handled there rather than reaching this catch.
            LoadAccrualSummary();
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Each exit path clears IsBusy: an unsuccessful response, a successful bind, no connection, or
    /// an exception.
    /// </summary>
    private async void LoadAccrualSummary()
    {
        try
        {
            JsonSerializerSettings Date_Time = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            IsBusy = true;

            // Waits a fixed one second while IsBusy is true, before checking the connection or
            // sending anything.
            await FormSettings.Sleep(1000);

            List<AccrualCode> lAccrualCodeSummary = new List<AccrualCode>();            

            // Without internet access the whole block is skipped and control falls through to the
            // no-response alert. Both branches inside the block return, so that alert appears only
            // when there is no connection.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {                
                #region "Webservice Connection"
                var request = new RestRequest(SMServices.SMURL + "/getaccrualbalances/{user}", Method.Get);
                request.RequestFormat = DataFormat.Json;
                // For a user ID of 42, the resource becomes SMServices.SMURL followed by
                // "/getaccrualbalances/42".
                request.AddUrlSegment("user", iUserID); //replaces matching token in request.Resource
                var response = await _swmClient.ExecuteAsync(request);
                // A failed response is shown in an alert and leaves the grid empty; the finally
                // block still clears IsBusy.
                if (!response.IsSuccessful)
                {
                    var content = response.Content; //Raw content as string
                    await DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                    return;
                }
                if (response.IsSuccessful)
                {
                    // Assigns a new list instead of clearing the old one, so a list already bound
                    // to an earlier grid is left unchanged.
                    MyAccrualSummary = new List<AccrualCode>();
                    var content = response.Content; //Raw content as string
                    AccrualSummaryList? lMyAccrualSummary = JsonConvert.DeserializeObject<AccrualSummaryList>(content);                    
                    // The balances arrive as a JSON string held in the getaccrualbalancesResult
                    // property of the outer object. That string is deserialized a second time on
                    // the next line to get the rows.
                    string jsonString = @lMyAccrualSummary.getaccrualbalancesResult;
                    List<AccrualCode>? laResult = JsonConvert.DeserializeObject<List<AccrualCode>>(jsonString);
                    List<AccrualCode> lNull = new List<AccrualCode>();
                    // An empty array skips the copy, so the grid is bound to the new empty
                    // MyAccrualSummary.
                    if (laResult.Count > 0)
                    {
                        // Only the first row's type is checked. If it is null, the whole result is
                        // treated as having no balances. For example, [{type:null}] produces no
                        // rows, while [{type:"Vacation"}] is copied across.
                        List<AccrualCode> laBalances = laResult[0].type != null ? laResult : new List<AccrualCode>();
                        var tmpAccrualCode = new AccrualCode();
                        foreach (var tmp in laBalances)
                        {
                            // Each row is copied into a new AccrualCode, so the grid holds these
                            // copies rather than the deserialized objects.
                            tmpAccrualCode = new AccrualCode();
                            tmpAccrualCode.type = tmp.type;
                            tmpAccrualCode.available = tmp.available;
                            tmpAccrualCode.taken = tmp.taken;
                            tmpAccrualCode.remaining = tmp.remaining;
                            tmpAccrualCode.carryover = tmp.carryover;
                            MyAccrualSummary.Add(tmpAccrualCode);
                        }
                    }
                    // Bound even when the list is empty, which clears any rows the grid showed
                    // before.
                    grdAccrualSummary.ItemsSource = MyAccrualSummary;
                    return;
                }

                #endregion
            }
            
            IsBusy = false;
            await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
            return;

        }
        catch (Exception ex)
        {            
            // Clears the busy state before the alert is shown; the alert's title names this method
            // and its text is the exception message.
            IsBusy = false;
            await DisplayAlert("LoadAccrualSummary Error", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }
}
