/*
 * Shows the signed-in user's time entries as a list that ends with a total-hours row, and lets the
 * user open an entry for editing or delete it. LoadEntries fetches raw rows from the REST service
 * when online, or from the local database in offline mode, and keeps them in the static
 * pllEntries. It then builds formatted display rows in currentEntries. OnEdit looks up the full
 * raw row in pllEntries by the tapped row's eID and opens an edit page. Tap, swipe and edit set
 * bRefreshEntries, so that OnAppearing reloads the list when the user comes back. The bLoading
 * flag stops a pull-to-refresh from starting a second load while one is running.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using static SelteDex.SMdb;
using System.Security.Cryptography.X509Certificates;
using Telerik.Maui.Controls.Compatibility.DataControls.ListView;
using Telerik.Maui.Controls.Compatibility.DataControls;
using SelteDex.Utilities;


namespace SelteDex.Pages;

public partial class RequestTimesheet : ContentPage
{
    long iUID;

    List<CodeDetails> pld;

    /// <summary>
    /// Static, so the raw rows are shared by every instance of the page. OnEdit relies on this list
    /// still matching what is on screen.
    /// </summary>
    static List<TimeEntryRow> ple;

    public long iUserID
    {
        get { return iUID; }
        set { iUID = value; }
    }

    public List<CodeDetails> pllDateRange
    {
        get { return pld; }
        set { pld = value; }
    }

    public static List<TimeEntryRow> pllEntries
    {
        get { return ple; }
        set { ple = value; }
    }

    bool bRefresh, bLoading;

    /// <summary>
    /// Display rows built by LoadEntries from pllEntries, with dates, times and hours already
    /// formatted as text, plus a trailing total row.
    /// </summary>
    public static List<TimeEntry> currentEntries { get; set; }

    /// <summary>
    /// Used by LoadEntries. DeleteEntry declares a local of the same name and does not use this
    /// field.
    /// </summary>
    protected RestClient _swmClient;

    public bool bRefreshEntries
    {
        get { return bRefresh; }
        set { bRefresh = value; }
    }

    public decimal tsTotalHours { get; set; }

    public RequestTimesheet()
    {
        InitializeComponent();

        try
        {
            var clientOptions = new RestClientOptions()
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            _swmClient = new RestClient(clientOptions);

            this.Title = Global.Instance.sMenuTimeDetailsText;
            this.iUserID = Global.Instance.iUserID;
            this.Padding = FormSettings.FormStatusBarPadding();
            this.bRefreshEntries = false;

            // LoadEntries is async void, so it returns at its first await and the constructor goes
            // on to set the refresh command. By then bLoading is already true, so an early pull
            // does nothing.
            this.LoadEntries();
            // The XAML binds Command to the method LoadEntries with no BindingContext, so a pull
            // left the spinner on and loaded nothing. A pull now reloads; a load that sets
            // IsRefreshing itself (bLoading) does not start a second one.
            this.refreshView.Command = new Command(() => { if (!bLoading) LoadEntries(); });
        }
        catch (Exception ex)
        {
            this.DisplayAlert("Timesheet", ex.Message, "OK");
        }
    }

    protected override void OnAppearing()
    {
        try
        {
            base.OnAppearing();

            // Reloads only when a tap, swipe or edit has set the flag. The flag is cleared right
            // after the load starts, so later appearances do not reload again.
            if (this.bRefreshEntries == true)
            {
                this.listTimes.ItemsSource = "";
                this.LoadEntries();
                this.bRefreshEntries = false;
            }
        }
        catch (Exception ex)
        {
            this.DisplayAlert("onAppearing", ex.Message, "OK");
        }
    }

    public async void LoadEntries()
    {
        try
        {
            var microsoftDateFormatSettings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
            };

            // Reset at the start so a reload does not add to the previous load's total.
            tsTotalHours = 0.0M;
            bLoading = true;
            this.refreshView.IsRefreshing = true;
            this.IsBusy = false;

            await FormSettings.Sleep(1000);

            // Connectivity is read once here and used both to choose the data source and, further
            // down, to choose how dates are parsed.
            NetworkAccess currentConn = Connectivity.Current.NetworkAccess;
            if (currentConn == NetworkAccess.Internet)
            {
                RestRequest swmRequest = new RestRequest(SMServices.SMURL + "/getuserentries/{user}");
                swmRequest.RequestFormat = DataFormat.Json;

                swmRequest.AddUrlSegment("user", iUserID); // replaces matching token in request.Resource
                RestResponse response = await _swmClient.ExecuteAsync(swmRequest);
                // When the request fails, the user is told and the rows of the previous load are
                // dropped, so they are not shown as current.
                if (!response.IsSuccessful)
                {
                    string rawResponse = response.Content;
                    RequestTimesheet.pllEntries = null;
                    await DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                }
                else
                {
                    var output = response.Content;
                    var jsonObj = JsonConvert.DeserializeObject<EntryList>(output);

                    // The response is decoded twice: its getuserentriesResult property holds the
                    // rows as a JSON string, which is then deserialized into TimeEntryRow objects.
                    var resultObj = JsonConvert.DeserializeObject<List<TimeEntryRow>>(jsonObj.getuserentriesResult);
                    RequestTimesheet.pllEntries = resultObj;
                }
            }
            else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED) == true)
            {
                // Offline rows come from the local database for the same user id. Their dates are
                // plain strings, parsed without the JSON settings below.
                RequestTimesheet.pllEntries = App.Database.GetUserEntries(iUserID);
            }
            else
            {
                this.IsBusy = false;
                RequestTimesheet.pllEntries = null;
                await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
            }

            // Rebuilt on every load. When pllEntries is null or empty, the list holds only the
            // total row, shown as "Total Hours: 0.0".
            currentEntries = new List<TimeEntry>();

            if (RequestTimesheet.pllEntries != null && RequestTimesheet.pllEntries.Count > 0)
            {
                TimeEntry teNew = new TimeEntry();

                foreach (var teEntry in RequestTimesheet.pllEntries)
                {
                    teNew = new TimeEntry();

                    DateTime dDetail = new DateTime();
                    DateTime dStart = new DateTime();
                    DateTime dFinish = new DateTime();

                    // The parse path is chosen from the connectivity captured before the request;
                    // every branch above fills or clears pllEntries, so the rows always match
                    // currentConn.
                    if (currentConn == NetworkAccess.Internet)
                    {
                        // Online date fields are JSON-encoded values, so each is deserialized with
                        // the Microsoft date settings before being converted to DateTime.
                        dDetail = Convert.ToDateTime(JsonConvert.DeserializeObject(teEntry.eEffectiveDate, microsoftDateFormatSettings));
                        dStart = Convert.ToDateTime(JsonConvert.DeserializeObject(teEntry.eLocalStart, microsoftDateFormatSettings));
                        dFinish = Convert.ToDateTime(JsonConvert.DeserializeObject(teEntry.eLocalFinish, microsoftDateFormatSettings));
                    }
                    else
                    {
                        dDetail = Convert.ToDateTime(teEntry.eEffectiveDate);
                        dStart = Convert.ToDateTime(teEntry.eLocalStart);
                        dFinish = Convert.ToDateTime(teEntry.eLocalFinish);
                    }

                    // When no hours are stored, they are derived as finish minus start. For
                    // example, a start of 08:00 and a finish of 12:30 give 4.5. The value is
                    // written back into the pllEntries row, so OnEdit later sees the derived
                    // hours.
                    if (teEntry.eHours == 0)
                    {
                        DateTime dhStart = Convert.ToDateTime(dStart);
                        DateTime dhFinish = Convert.ToDateTime(dFinish);

                        TimeSpan tsDiff = dhFinish.Subtract(dhStart);

                        teEntry.eHours = Convert.ToDecimal(tsDiff.TotalHours);
                    }

                    teNew.eEffectiveDate = "Date: " + dDetail.ToString("yyyy-MM-dd");
                    teNew.eLocalStart = "Start: " + dStart.ToString("h:mm:ss tt");
                    teNew.eLocalFinish = "Finish: " + dFinish.ToString("h:mm:ss tt");
                    // Hours are rounded to two places for display.
                    teNew.eHours = "Hours: " + Math.Round(teEntry.eHours, 2).ToString();
                    teNew.eID = teEntry.eID;
                    teNew.eBackgroundColor = FormSettings.ListBackgroundColorProperty();
                    teNew.eTextColor = FormSettings.ListTextColorProperty();

                    currentEntries.Add(teNew);

                    // The total adds the rounded values, so it equals the sum of the shown rows.
                    // For example, rows of 1.333 and 1.333 show 1.33 each and total 2.66, not the
                    // 2.67 that rounding 2.666 would give.
                    tsTotalHours += Math.Round(teEntry.eHours, 2);
                }
            }

            // The total row keeps eID 0. Tap, swipe, edit and delete all skip rows whose eID is 0,
            // so this row cannot be opened or deleted.
            TimeEntry teTotal = new TimeEntry();
            
            teTotal.eID = 0;
            teTotal.eEffectiveDate = "Total Hours: " + tsTotalHours.ToString();
            teTotal.eBackgroundColor = Color.FromArgb("5c81ad");
            teTotal.eTextColor = Color.FromArgb("ffffff");

            currentEntries.Add(teTotal);

            listTimes.ItemsSource = currentEntries;

            this.IsBusy = false;
        }
        catch (Exception exp)
        {
            this.IsBusy = false;
            await DisplayAlert("LoadEntries", exp.Message, "OK");
        }

        // Runs after both a normal finish and a caught exception, so the spinner and the reentry
        // guard are always reset once the load ends.
        bLoading = false;
        refreshView.IsRefreshing = false;
    }

    void DeleteEntry(TimeEntry teEntry)
    {
        ReturnIDError solid = new ReturnIDError();

        try
        {
            var clientOptions = new RestClientOptions()
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            // A separate client with the same 30-second timeout is built for each delete.
            var _swmClient = new RestClient(clientOptions);

            // Rows with eID 0, such as the total row, fall through and nothing is done.
            if (teEntry.eID != 0)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    RestRequest swmRequest = new RestRequest(SMServices.SMURL + "/deletetimeentry/{id}/{session}");
                    swmRequest.RequestFormat = DataFormat.Json;

                    swmRequest.AddUrlSegment("id", teEntry.eID.ToString()); // replaces matching token in request.Resource
                    swmRequest.AddUrlSegment("session", Global.Instance.iSessionID.ToString()); // replaces matching token in request.Resource
                    // Blocks the calling thread until the HTTP call completes, because this method
                    // is not async.
                    RestResponse response = _swmClient.ExecuteAsync(swmRequest).GetAwaiter().GetResult();
                    if (!response.IsSuccessful)
                    {
                        string rawResponse = response.Content;
                    }
                    else
                    {
                        var output = response.Content;

                        JObject sonicResponse = JObject.Parse(output);

                        // An empty deletetimeentryResult string is taken as success. Any other
                        // text becomes the error message.
                        var resError = (string)JsonConvert.DeserializeObject(Convert.ToString(sonicResponse["deletetimeentryResult"]));

                        if (resError == "")
                        {
                            solid.id = 1;
                        }
                        else
                        {
                            solid.id = 0;
                            solid.errorMessage = resError;
                        }
                    }
                }
                else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED) == true)
                {
                    // In offline mode, only local entries whose iClockInID is 0 can be deleted.
                    // Entries with a clock-in id are refused with a message.
                    SMdb.TimeEntryTable tetTable = App.Database.LookupTimeEntryTable(teEntry.eID);

                    long tetResults = 0;

                    if (tetTable != null)
                    {
                        if (tetTable.iClockInID == 0)
                        {
                            tetResults = App.Database.DeleteTimeEntryTable(tetTable);

                            // The database call's return value becomes the outcome. A nonzero
                            // value leads to the success path below. Zero shows the prepared
                            // local-database error.
                            solid.id = tetResults;
                            solid.errorMessage = "Error deleting entry in local database.";
                        }
                        else
                        {
                            solid.id = 0;
                            solid.errorMessage = "Delete not available in Offline Mode.";
                        }
                    }
                }
                else
                {
                    solid.id = 0;
                    solid.errorMessage = "No Reponse from Server, please check your network connection and try again.";
                }

                // An id of 0 shows the error. Any other value reports success and reloads the list
                // so that the deleted row disappears.
                if (solid.id == 0)
                {
                    Application.Current.MainPage.DisplayAlert("Sonic Mobile", solid.errorMessage, "OK");
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert("Sonic Mobile", "Entry Deleted Successfully.", "OK");
                    this.LoadEntries();
                }
            }
        }
        catch (Exception e)
        {
            Application.Current.MainPage.DisplayAlert("DeleteEntry", e.Message, "OK");
        }
    }

    void OnItemSwipeCompleted(object sender, ItemSwipeCompletedEventArgs e)
    {
        RadListView lv = sender as RadListView;

        try
        {
            TimeEntry teEntry = e.Item as TimeEntry;

            // Only a real entry swiped by an offset of 70 or more opens the editor. Shorter swipes
            // and the total row just end the swipe.
            if (teEntry.eID > 0 && e.Offset >= 70)
            {
                OnEdit(teEntry, new EventArgs());
            }
        }
        catch (Exception ex)
        {
            Application.Current.MainPage.DisplayAlert("OnItemSwipeCompleted", ex.Message, "OK");
        }
        finally
        {
            // The finally block sets the refresh flag, ends the swipe and clears the selection,
            // whether or not the editor was opened.
            this.bRefreshEntries = true;

            lv.EndItemSwipe(false);

            this.listTimes.SelectedItem = null;
        }
    }

    void OnDelete(object sender, EventArgs e)
    {
        try
        {
            TimeEntry teEntry = new TimeEntry();

            // The sender itself must be the TimeEntry to delete. Any other sender throws on the
            // cast and is reported by the catch below.
            teEntry = (TimeEntry)sender;

            DeleteEntry(teEntry);
        }
        catch (Exception ex)
        {
            Application.Current.MainPage.DisplayAlert("OnDelete", ex.Message, "OK");
        }
    }

    public async void OnEdit(object sender, EventArgs e)
    {
        try
        {
            TimeEntry teEntry = sender as TimeEntry;

            // Display rows hold only formatted strings, so the full record is found in pllEntries
            // by eID. If no row matches, teRow keeps its default values. If pllEntries is null,
            // the loop throws and the catch reports it.
            if (teEntry.eID != 0)
            {
                this.listTimes.SelectedItem = null;

                TimeEntryRow teRow = new TimeEntryRow();

                foreach (var rEntry in RequestTimesheet.pllEntries)
                {
                    if (rEntry.eID == teEntry.eID)
                    {
                        teRow.eDescription = rEntry.eDescription;
                        teRow.eEffectiveDate = rEntry.eEffectiveDate;
                        teRow.eFinish = rEntry.eFinish;
                        teRow.eHours = rEntry.eHours;
                        teRow.eID = rEntry.eID;
                        teRow.eLocalFinish = rEntry.eLocalFinish;
                        teRow.eLocalStart = rEntry.eLocalStart;
                        teRow.eLocation = rEntry.eLocation;
                        teRow.eOrg0 = rEntry.eOrg0;
                        teRow.eOrg1 = rEntry.eOrg1;
                        teRow.eOrg2 = rEntry.eOrg2;
                        teRow.eProject0 = rEntry.eProject0;
                        teRow.eProject1 = rEntry.eProject1;
                        teRow.eProject2 = rEntry.eProject2;
                        teRow.eQty = rEntry.eQty;
                        teRow.eRate = rEntry.eRate;
                        teRow.eResource = rEntry.eResource;
                        teRow.eScrap = rEntry.eScrap;
                        teRow.eStart = rEntry.eStart;
                        teRow.eUserid = rEntry.eUserid;
                        teRow.sLocation = rEntry.sLocation;
                        teRow.sOrg0 = rEntry.sOrg0;
                        teRow.sOrg1 = rEntry.sOrg1;
                        teRow.sOrg2 = rEntry.sOrg2;
                        teRow.sProject0 = rEntry.sProject0;
                        teRow.sProject1 = rEntry.sProject1;
                        teRow.sProject2 = rEntry.sProject2;
                        teRow.sRate = rEntry.sRate;
                        teRow.sResource = rEntry.sResource;
                        teRow.eNote = rEntry.eNote;
                        teRow.eOrg3 = rEntry.eOrg3;
                        teRow.sOrg3 = rEntry.sOrg3;

                        break;
                    }
                }

                // Entries without a project (eProject0 equal to 0) open the timesheet editor.
                // Entries with a project open the project editor with their own copy of the row.
                if (teRow.eProject0 == 0)
                {
                    await this.Navigation.PushAsync(new TimesheetEntry(teRow, true));
                }
                else
                {
                    // The copy carries eOrg3 and sOrg3 too, as the copy into teRow above does.
                    TimeEntryRow teProject = new TimeEntryRow
                    {
                        eDescription = teRow.eDescription,
                        eEffectiveDate = teRow.eEffectiveDate,
                        eFinish = teRow.eFinish,
                        eHours = teRow.eHours,
                        eID = teRow.eID,
                        eLocalFinish = teRow.eLocalFinish,
                        eLocalStart = teRow.eLocalStart,
                        eLocation = teRow.eLocation,
                        eOrg0 = teRow.eOrg0,
                        eOrg1 = teRow.eOrg1,
                        eOrg2 = teRow.eOrg2,
                        eProject0 = teRow.eProject0,
                        eProject1 = teRow.eProject1,
                        eProject2 = teRow.eProject2,
                        eQty = teRow.eQty,
                        eRate = teRow.eRate,
                        eResource = teRow.eResource,
                        eScrap = teRow.eScrap,
                        eStart = teRow.eStart,
                        eUserid = teRow.eUserid,
                        sLocation = teRow.sLocation,
                        sOrg0 = teRow.sOrg0, 
                        sOrg1 = teRow.sOrg1, 
                        sOrg2 = teRow.sOrg2, 
                        sProject0 = teRow.sProject0, 
                        sProject1 = teRow.sProject1, 
                        sProject2 = teRow.sProject2, 
                        sRate = teRow.sRate, 
                        sResource = teRow.sResource,
                        eNote = teRow.eNote,
                        eOrg3 = teRow.eOrg3,
                        sOrg3 = teRow.sOrg3
                    };

                    await this.Navigation.PushAsync(new ProjectEntry(teProject, true));
                }
            }

            // Set after the editor page is pushed, so that OnAppearing reloads the list when the
            // user returns.
            this.bRefreshEntries = true;
        }
        catch (Exception exp)
        {
            await this.DisplayAlert("OnEdit", exp.Message, "OK");
        }
    }

    void listTimes_ItemTapped(object sender, ItemTapEventArgs e)
    {
        try
        {
            TimeEntry teEntry = e.Item as TimeEntry;

            // The total row has eID 0 and is ignored. The finally block still flags a refresh and
            // clears the selection, even for that row.
            if (teEntry.eID > 0)
            {
                OnEdit(teEntry, new EventArgs());
            }
        }
        catch (Exception ex)
        {
            Application.Current.MainPage.DisplayAlert("listTimes_ItemTapped", ex.Message, "OK");
        }
        finally
        {
            this.bRefreshEntries = true;
            this.listTimes.SelectedItem = null;
        }
    }
}
