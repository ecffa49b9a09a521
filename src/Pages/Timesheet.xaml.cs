/*
 * Shows the signed-in user's time entries as a list that ends with a total-hours row, and lets the
 * user edit or delete an entry by tapping or swiping it. LoadEntries gets raw rows from the web
 * service when the device has internet access, or from the local database when offline mode is on.
 * It keeps those rows in the static pllEntries and builds labelled display items in
 * currentEntries. Tapping an entry or swiping it right opens an editor page with a copy of its raw
 * row; swiping it left deletes it through the service or the local database and then reloads. The
 * edit and swipe handlers set bRefreshEntries so that OnAppearing reloads when the page is shown
 * again, and bLoading keeps a pull-to-refresh from starting a load while one is already running.
 */
using System.Text.Json.Serialization;

using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using Telerik.Maui.Controls.Compatibility;
using RestSharp;

using SelteDex.Utilities;
using Telerik.Maui.Controls.Compatibility.DataControls;
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Maui.Platform;
using SelteDex.Models;
using System.Diagnostics.CodeAnalysis;
using Telerik.Maui.Controls.Compatibility.DataControls.ListView;
using Microsoft.Maui.Networking;
using static SelteDex.SMdb;

namespace SelteDex.Pages
{
    public partial class Timesheet : ContentPage
    {
        /// <summary>
        /// Backing field for iUserID; the constructor sets it from Global, and LoadEntries uses it
        /// as the URL segment and as the local database key.
        /// </summary>
        long iUID;
        List<CodeDetails> pld;
        /// <summary>
        /// Static, so it is shared by every Timesheet instance; it holds the raw rows of the latest
        /// load, and OnEdit searches it by eID.
        /// </summary>
        static List<TimeEntryRow> ple;
        /// <summary>
        /// bRefresh asks OnAppearing to reload; bLoading is true from the start of LoadEntries
        /// until its last step.
        /// </summary>
        bool bRefresh, bLoading;
        /// <summary>
        /// Created once per page with a 30-second timeout and used by LoadEntries; DeleteEntry is
        /// static, so it builds its own client.
        /// </summary>
        protected RestClient _swmClient;
        public long iUserID
        {
            get => iUID;
            set => iUID = value;
        }
        public List<CodeDetails> pllDateRange
        {
            get => pld;
            set => pld = value;
        }
        public static List<TimeEntryRow> pllEntries
        {
            get => ple;
            set => ple = value;
        }
        /// <summary>
        /// Display items for the list: one per raw row, then the total row last. Each load rebuilds
        /// it from an empty list.
        /// </summary>
        public static List<TimeEntry> currentEntries { get; set; }
        public bool bRefreshEntries
        {
            get => bRefresh;
            set => bRefresh = value;
        }
        /// <summary>
        /// Sum of each row's hours after rounding the row to two places, so rows of 1.004 and 1.004
        /// add up to 2.00, not the 2.01 that rounding the raw sum would give.
        /// </summary>
        public decimal tsTotalHours { get; set; }
        /// <summary>
        /// The REST client is built before the first LoadEntries call because the load uses it.
        /// LoadEntries is async void, so the constructor does not wait for the load to finish.
        /// </summary>
        public Timesheet()
        {
            InitializeComponent();
            try
            {
                var options = new RestClientOptions()
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
                _swmClient = new RestClient(options);

                this.Title = Global.Instance.sMenuTimeDetailsText;
                this.iUserID = Global.Instance.iUserID;
                this.Padding = FormSettings.FormStatusBarPadding();

                bRefreshEntries = false;
                // The load starts before the Command is assigned; the bLoading check in the
                // Command stops a pull made during this first load from starting a second load.
                LoadEntries();
                // The XAML binds Command to the method LoadEntries with no BindingContext, so a pull
                // left the spinner on and loaded nothing. A pull now reloads; a load that sets
                // IsRefreshing itself (bLoading) does not start a second one.
                refreshView.Command = new Command(() => { if (!bLoading) LoadEntries(); });
            }
            catch (Exception ex)
            {
                DisplayAlert("Timesheet", ex.Message, "OK");
            }
        }
        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // On the first appearance the flag is still false, so the constructor's load is
                // not repeated. OnEdit, a tap or a swipe sets it, so returning from an editor page
                // reloads the list.
                if (bRefreshEntries)
                {
                    // Empties the visible list; LoadEntries waits a second before it refills it.
                    listTimes.ItemsSource = "";
                    LoadEntries();
                    // Cleared once LoadEntries reaches its first await, not when the load
                    // finishes.
                    bRefreshEntries = false;
                }
            }
            catch (Exception ex)
            {
                DisplayAlert("onAppearing", ex.Message, "OK");
            }

        }
        /// <summary>
        /// Callers cannot await this method. Every exception is caught and shown in an alert, and
        /// bLoading and the refresh spinner are reset after both a successful load and a caught
        /// failure.
        /// </summary>
        public async void LoadEntries()
        {
            try
            {
                // Used only for rows from the server, whose date fields are JSON date strings that
                // must be parsed with these settings.
                JsonSerializerSettings microsoftDateFormatSettings = new JsonSerializerSettings
                {
                    DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
                };
                tsTotalHours = 0;
                bLoading = true;
                refreshView.IsRefreshing = true;
                this.IsBusy = false;
                // Every load waits one second before the network check, so the spinner always
                // shows for at least that long.
                await FormSettings.Sleep(1000);
                // Read once, so the choice of data source and the choice of date parsing below
                // always agree, even if connectivity changes during the load.
                var currentConn = Connectivity.NetworkAccess;
                if (currentConn == NetworkAccess.Internet)
                {
                    var request = new RestRequest(SMServices.SMURL + "/getuserentries/{user}");
                    request.RequestFormat = DataFormat.Json;
                    request.AddUrlSegment("user", iUserID);
                    // The request is awaited, so the UI thread stays free while the server is slow.
                    var response = await _swmClient.ExecuteAsync(request);
                    if (response.IsSuccessful)
                    {
                        // The reply is a wrapper whose getuserentriesResult is itself a JSON
                        // string, so the rows are deserialized a second time from that string.
                        var Res = JsonConvert.DeserializeObject<EntryList>(response.Content);
                        pllEntries = JsonConvert.DeserializeObject<List<TimeEntryRow>>(Res.getuserentriesResult);
                    }
                    else
                    {
                        pllEntries = null;
                        await DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                    }


                }
                else
                {
                    if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                    {
                        // Rows from the local database hold their dates as plain strings, which
                        // the offline branch below parses with Convert.ToDateTime.
                        pllEntries = App.Database.GetUserEntries(iUserID);
                    }
                    else
                    {
                        this.IsBusy = false;
                        pllEntries = null;
                        await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
                    }
                }
                currentEntries = new List<TimeEntry>();
                // pllEntries is static; a failed fetch or a load with no source clears it, so the
                // list from a previous load is not shown again.
                if (pllEntries != null && pllEntries.Count > 0)
                {
                    // This first instance is replaced on the first pass of the loop.
                    TimeEntry entry = new TimeEntry();
                    foreach (TimeEntryRow teRow in pllEntries)
                    {
                        entry = new TimeEntry();
                        DateTime effDate = new DateTime();
                        DateTime startDate = new DateTime();
                        DateTime endDate = new DateTime();

                        // Uses the same connectivity value that chose the source, so server rows
                        // get JSON date parsing and local rows get plain parsing.
                        if (currentConn == NetworkAccess.Internet)
                        {
                            effDate = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eEffectiveDate, microsoftDateFormatSettings));
                            startDate = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eLocalStart, microsoftDateFormatSettings));
                            endDate = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eLocalFinish, microsoftDateFormatSettings));
                        }
                        else
                        {
                            effDate = Convert.ToDateTime(teRow.eEffectiveDate);
                            startDate = Convert.ToDateTime(teRow.eLocalStart);
                            endDate = Convert.ToDateTime(teRow.eLocalFinish);
                        }
                        // Hours come from finish minus start: a start of 08:30 and a finish of
                        // 12:45 give 4.25. The value is written back into the row in pllEntries,
                        // so OnEdit later copies the computed hours.
                        if (teRow.eHours == 0) //if no hours but start & finish, calculate hours
                        {
                            DateTime dtStart = Convert.ToDateTime(startDate);
                            DateTime dtEnd = Convert.ToDateTime(endDate);
                            TimeSpan diffResult = dtEnd.Subtract(dtStart);
                            teRow.eHours = Convert.ToDecimal(diffResult.TotalHours);
                        }
                        // Dates show as year-month-day and times on a 12-hour clock with AM/PM,
                        // for example "Start: 8:30:00 AM".
                        entry.eEffectiveDate = "Date: " + effDate.ToString("yyyy-MM-dd");
                        entry.eLocalStart = "Start: " + startDate.ToString("h:mm:ss tt");
                        entry.eLocalFinish = "Finish: " + endDate.ToString("h:mm:ss tt");
                        // Math.Round with two places uses its default midpoint rounding, and
                        // ToString uses the current culture, so the decimal separator follows the
                        // device settings.
                        entry.eHours = "Hours: " + Math.Round(teRow.eHours, 2).ToString();
                        entry.eID = teRow.eID;
                        entry.eBackgroundColor = FormSettings.ListBackgroundColorProperty();
                        entry.eTextColor = FormSettings.ListTextColorProperty();
                        currentEntries.Add(entry);
                        tsTotalHours += Math.Round(teRow.eHours, 2);
                    }
                }
                // The total row is added whenever the try block gets this far, even with no rows,
                // in which case the list shows only "Total Hours: 0". Its eID of 0 marks it as not
                // a real entry, so the tap, swipe and edit handlers ignore it.
                TimeEntry teTotal = new TimeEntry();
                teTotal.eID = 0L;
                teTotal.eEffectiveDate = "Total Hours: " + tsTotalHours.ToString();
                // Fixed colours keep the total row apart from entry rows, whose colours come from
                // FormSettings.
                teTotal.eBackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb("5c81ad");
                teTotal.eTextColor = Microsoft.Maui.Graphics.Color.FromArgb("ffffff");
                currentEntries.Add(teTotal);
                listTimes.ItemsSource = currentEntries;

                this.IsBusy = false;
            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                await DisplayAlert("LoadEntries", ex.Message, "OK");
            }
            // Placed after the catch, so it runs after both a successful load and a caught
            // failure.
            bLoading = false;
            refreshView.IsRefreshing = false;
        }
        /// <summary>
        /// Static, so it builds its own REST client and shows alerts through the application's main
        /// page. A nonzero id.id means the delete succeeded. An entry with eID 0 does nothing and
        /// shows no alert.
        /// </summary>
        static async Task DeleteEntry(TimeEntry teEntry)
        {
            ReturnIDError id = new ReturnIDError();
            try
            {
                var options = new RestClientOptions()
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
                var client = new RestClient(options);
                if (teEntry.eID != 0)
                {
                    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        var request = new RestRequest(SMServices.SMURL + "/deletetimeentry/{id}/{session}");
                        request.RequestFormat = DataFormat.Json;
                        request.AddUrlSegment("id", teEntry.eID.ToString());
                        request.AddUrlSegment("session", Global.Instance.iSessionID.ToString());
                        var response = await client.ExecuteAsync(request);
                        if (response.IsSuccessful)
                        {
                            // The result is a JSON string inside the JSON reply, so the token's
                            // text is deserialized again to get a plain string. An empty string
                            // means the server deleted the entry; any other text is its error
                            // message.
                            JObject json = JObject.Parse(response.Content);
                            var stat = json["deletetimeentryResult"];
                            string ret = Convert.ToString(stat);
                            ret = JsonConvert.DeserializeObject<string>(ret);
                            if (ret == "")
                            {
                                id.id = 1;
                            }
                            else
                            {
                                id.id = 0;
                                id.errorMessage = ret;
                            }
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                        {
                            //delete entry in local database
                            SMdb.TimeEntryTable TEtable = App.Database.LookupTimeEntryTable(teEntry.eID);
                            // Takes the return value of DeleteTimeEntryTable, which becomes id.id:
                            // nonzero shows the success alert, and zero shows the local database
                            // error message.
                            long del = 0;
                            if (TEtable != null)
                            {
                                // Offline, only entries whose iClockInID is 0 can be deleted.
                                if (TEtable.iClockInID == 0)
                                {
                                    del = App.Database.DeleteTimeEntryTable(TEtable);
                                    id.id = del;
                                    id.errorMessage = "Error deleting entry in local database.";
                                }
                                else
                                {
                                    id.id = 0;
                                    id.errorMessage = "Delete not available in Offline Mode.";
                                }
                            }
                        }
                        else
                        {
                            id.id = 0;
                            id.errorMessage = "No Reponse from Server, please check your network connection and try again.";
                        }
                    }
                    // These alerts are not awaited, so DeleteEntry returns before the user closes
                    // them.
                    if (id.id == 0)
                    {
                        Application.Current.MainPage.DisplayAlert("Sonic Mobile", id.errorMessage, "OK");
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert("Sonic Mobile", "Entry Deleted Successfully.", "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("DeleteEntry", ex.Message, "OK");
                return;
            }
        }

        /// <summary>
        /// A swipe of at least 70 units to the right edits the entry, and at least 70 to the left
        /// deletes it and then reloads. Shorter swipes do nothing besides the finally block, which
        /// ends the swipe, clears the selection and asks for a reload on the next appearance.
        /// </summary>
        async void OnItemSwipeCompleted(object sender, ItemSwipeCompletedEventArgs e)
        {
            RadListView lstRadLstVw = sender as RadListView;
            try
            {
                TimeEntry te = e.Item as TimeEntry;
                // An eID above zero leaves out the total row.
                if (te.eID > 0)
                {
                    if (e.Offset >= 70.0)
                    {
                        OnEdit(te, new EventArgs());
                    }
                    else if (e.Offset <= -70.0)
                    {
                        // DeleteEntry is awaited, so the reload below sees the entry already
                        // removed.
                        await OnDelete(te, new EventArgs());
                        // Reloads right away; the flag set in finally also causes another reload
                        // the next time the page appears.
                        listTimes.ItemsSource = "";
                        LoadEntries();
                    }
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("OnItemSwipeCompleted", ex.Message, "OK");
                return;
            }
            finally
            {
                // Set in every case, including a swipe too short to act on.
                bRefreshEntries = true;
                lstRadLstVw.EndItemSwipe();
                listTimes.SelectedItem = null;
            }
        }
        /// <summary>
        /// Takes the entry to delete as sender and awaits DeleteEntry, so the caller's reload
        /// starts after the delete has finished.
        /// </summary>
        async Task OnDelete(object sender, EventArgs e)
        {
            try
            {
                TimeEntry te = new TimeEntry();
                te = sender as TimeEntry;
                await DeleteEntry(te);
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("OnDelete", ex.Message, "OK");
                return;
            }
        }
        /// <summary>
        /// Finds the raw row for the tapped entry in pllEntries by eID and copies its fields into a
        /// new TimeEntryRow, so the editor gets a separate object from the cached row.
        /// </summary>
        public async void OnEdit(object sender, EventArgs e)
        {
            try
            {
                TimeEntry te = sender as TimeEntry;
                if (te.eID != 0)
                {
                    listTimes.SelectedItem = null;
                    TimeEntryRow teRow = new TimeEntryRow();
                    // Searches the rows of the latest load, including any hours that LoadEntries
                    // computed for rows that had zero hours.
                    foreach (TimeEntryRow row in pllEntries)
                    {
                        if (row.eID == te.eID)
                        {
                            teRow.eDescription = row.eDescription;
                            teRow.eEffectiveDate = row.eEffectiveDate;
                            teRow.eFinish = row.eFinish;
                            teRow.eHours = row.eHours;
                            teRow.eID = row.eID;
                            teRow.eLocalFinish = row.eLocalFinish;
                            teRow.eLocalStart = row.eLocalStart;
                            teRow.eLocation = row.eLocation;
                            teRow.eOrg0 = row.eOrg0;
                            teRow.eOrg1 = row.eOrg1;
                            teRow.eOrg2 = row.eOrg2;
                            teRow.eProject0 = row.eProject0;
                            teRow.eProject1 = row.eProject1;
                            teRow.eProject2 = row.eProject2;
                            teRow.eQty = row.eQty;
                            teRow.eRate = row.eRate;
                            teRow.eResource = row.eResource;
                            teRow.eScrap = row.eScrap;
                            teRow.eStart = row.eStart;
                            teRow.eUserid = row.eUserid;
                            teRow.sLocation = row.sLocation;
                            teRow.sOrg0 = row.sOrg0;
                            teRow.sOrg1 = row.sOrg1;
                            teRow.sOrg2 = row.sOrg2;
                            teRow.sProject0 = row.sProject0;
                            teRow.sProject1 = row.sProject1;
                            teRow.sProject2 = row.sProject2;
                            teRow.sRate = row.sRate;
                            teRow.sResource = row.sResource;
                            teRow.eNote = row.eNote;
                            teRow.eOrg3 = row.eOrg3;
                            teRow.sOrg3 = row.sOrg3;
                            break;
                        }
                    }
                    // Rows with no project open the plain timesheet editor; rows with a project
                    // open the project editor with a copy of the row. The copy carries eOrg3 and
                    // sOrg3 too, or saving the edit would send the fourth level's first org.
                    if (teRow.eProject0 == 0)
                    {
                        // Passes the copied row itself, while the project branch passes a second
                        // copy.
                        await Navigation.PushAsync(new Pages.TimesheetEntry(teRow, false));
                    }
                    else
                    {
                        var temp = new TimeEntryRow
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
                        await Navigation.PushAsync(new Pages.ProjectEntry(temp, false));
                    }

                }
                // PushAsync finishes once the editor page is shown, so the flag is already set by
                // the time this page reappears after the edit.
                bRefreshEntries = true;
                return;
            }
            catch (Exception ex)
            {
                await DisplayAlert("OnEdit", ex.Message, "OK");
                return;
            }

        }
        /// <summary>
        /// A tap on a real entry opens its editor. OnEdit is not awaited, so finally runs once
        /// OnEdit reaches its first await. An item that is not a TimeEntry leaves te null, and the
        /// resulting exception is shown in an alert.
        /// </summary>
        private void listTimes_ItemTapped(object sender, ItemTapEventArgs e)
        {
            try
            {
                TimeEntry te = e.Item as TimeEntry;
                if (te.eID > 0)
                {
                    OnEdit(te, new EventArgs());
                }
            }
            catch (Exception ex)
            {
                Application.Current.MainPage.DisplayAlert("listTimes_ItemTapped", ex.Message, "OK");
                return;
            }
            finally
            {
                bRefreshEntries = true;
                listTimes.SelectedItem = null;
            }
        }
    }
}
