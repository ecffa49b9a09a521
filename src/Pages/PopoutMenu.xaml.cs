/*
 * Builds the signed-in user's main menu from a layout supplied by the server, and handles logout.
 * The constructor creates a RestClient, clears the menu visibility flags and then calls
 * LayoutForm. LayoutForm loads the "SonicWebMobile" layout over REST when online, or from the
 * local database when offline mode is enabled. It turns each MenuPage entry into a
 * NavigationViewItem wired to a handler that pushes that entry's page, copies type 9 key/value
 * settings into SMServices, and records a default page name, which the constructor opens once
 * LayoutForm returns. Logout_Clicked asks the server to end the session, or skips that step
 * offline, then replaces the window's root page with Login.
 */
using Camera.MAUI;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Platform;
using Newtonsoft.Json;
using RestSharp;
using SelteDex.Utilities;
using Telerik.Maui.Controls.Compatibility;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.NavigationView;
using Layout = Microsoft.Maui.Controls.Layout;

namespace SelteDex.Pages;

public partial class PopoutMenu : ContentPage
{
    /// <summary>
    /// Backing field for formll. It stays null until LayoutForm assigns a list from the server or
    /// from the local database.
    /// </summary>
    private List<LayoutDetails> fll = null;
    public List<LayoutDetails> formll
    {
        get { return this.fll; }
        set { fll = value; }
    }
    /// <summary>
    /// Shared by LayoutForm and Logout_Clicked. The client is built from default options with no
    /// base address, so each request carries a full URL built from SMServices.SMURL.
    /// </summary>
    protected RestClient _swmClient;
    /// <summary>
    /// Text and visibility pairs for the menu entries. LayoutForm fills them from each layout
    /// entry's heading and visible fields, and the constructor resets every visibility flag to
    /// false before that runs.
    /// </summary>
    public string MenuClockText { get; set; }
    public bool MenuClockVisible { get; set; }
    public string MenuTimeReportingText { get; set; }
    public bool MenuTimeReportingVisible { get; set; }
    public string MenuProjectTimeText { get; set; }
    public bool MenuProjectTimeVisible { get; set; }
    public string MenuTimeDetailsText { get; set; }
    public bool MenuTimeDetailsVisible { get; set; }
    public string MenuRequestsText { get; set; }
    public bool MenuRequestsVisible { get; set; }
    public string MenuScheduleText { get; set; }
    public bool MenuScheduleVisible { get; set; }

    /// <summary>
    /// Empty by default. When the layout has no DefaultPage entry, the constructor's switch matches
    /// no case and the menu stays on screen.
    /// </summary>
    private string sDefPage = "";
    public string sDefaultPage
    {
        get { return this.sDefPage; }
        set { sDefPage = value; }
    }

    /// <summary>
    /// The steps run in a fixed order: the title and flags are set, LayoutForm fills the menu
    /// synchronously, and only then is the default page opened.
    /// </summary>
    public PopoutMenu()
    {
        InitializeComponent();
        try
        {
            var options = new RestClientOptions();
            _swmClient = new RestClient(options);

            Title = "Welcome back " + Global.Instance.sUserName;
            // Cleared before LayoutForm, so a menu entry that is absent from the layout reads as
            // hidden.
            MenuClockVisible = false;
            MenuTimeReportingVisible = false;
            MenuProjectTimeVisible = false;
            MenuTimeDetailsVisible = false;
            MenuRequestsVisible = false;
            MenuScheduleVisible = false;

            // Must run before the switch below, because LayoutForm is what sets sDefaultPage. For
            // example, an entry with container MenuPage, control DefaultPage and heading Schedule
            // makes the switch call Schedule_Clicked, which pushes the Schedule page.
            LayoutForm();
            // The heading text must match a case label exactly, including letter case. Any other
            // value opens nothing.
            switch (sDefaultPage)
            {
                case "Clock":
                    Clock_Clicked(this, new EventArgs());
                    break;
                case "TimeReporting":
                    TimesheetEntry_Clicked(this, new EventArgs());
                    break;
                case "ProjectTime":
                    ProjectTimeEntry_Clicked(this, new EventArgs());
                    break;
                case "TimeDetails":
                    Timesheet_Clicked(this, new EventArgs());
                    break;
                case "Requests":
                    Requests_Clicked(this, new EventArgs());
                    break;
                case "Schedule":
                    Schedule_Clicked(this, new EventArgs());
                    break;
            }
        }
        catch (Exception ex)
        {
            // The alert is not awaited, so the constructor returns while the alert is still
            // showing.
            this.DisplayAlert("MenuPage Error", ex.Message, "OK");
        }
    }
    private void LayoutForm()
    {
        try
        {
            // Default value for the usePictures setting. Only a type 9 usePictures entry in the
            // layout overrides it.
            SMServices.SMUSEPIC = "0";
            NetworkAccess current = Connectivity.NetworkAccess;
            // When online, the layout comes from the server. When offline, the stored copy is used
            // only if offline mode is enabled.
            if (current == NetworkAccess.Internet)
            {
                string strURL = SMServices.SMURL + "/getlayoutform/{formname}";
                var request = new RestRequest(strURL, Method.Get);
                request.RequestFormat = DataFormat.Json;
                request.AddUrlSegment("formname", "SonicWebMobile");
                // Blocks the calling thread until the response arrives, so LayoutForm, and with it
                // the constructor, finish only after the layout is loaded.
                var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
                // On a failed response, formll keeps whatever value it held before.
                if (response.IsSuccessful)
                {
                    var json = response.Content;
                    // The service wraps the layout list as a JSON string inside the
                    // getlayoutformResult field. It is therefore deserialized twice: first the
                    // wrapper, then the list inside it.
                    FormLayoutList mylist = JsonConvert.DeserializeObject<FormLayoutList>(json);
                    List<LayoutDetails> l = JsonConvert.DeserializeObject<List<LayoutDetails>>(mylist.getlayoutformResult);
                    formll = l;
                }
            }
            else
            {
                // When offline mode is off, formll is not assigned on this path.
                if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                {
                    List<LayoutDetails> tll = new List<LayoutDetails>();
                    tll = App.Database.LookupLayout("SonicWebMobile");
                    formll = tll;
                }
            }

            // If neither branch above assigned a list, formll is still null; this loop then
            // throws, and the catch below reports it as a LayoutForm error. Items are appended in
            // the order the entries arrive, so the layout sets the menu order, and a repeated
            // control adds a second item.
            foreach (LayoutDetails l in formll)
            {
                // Only entries for the menu container build items, and the control field chooses
                // which item.
                if (l.container == "MenuPage")
                {
                    string st = Conversions.ToTitleCase(l.heading);
                    switch (l.control)
                    {
                        case "Clock":
                            MenuClockText = l.heading;
                            MenuClockVisible = l.visible;
                            Global.Instance.sMenuClockText = l.heading;
                            // Each item is built and wired to its handler even when it is hidden,
                            // but only visible items are added to navigationView.
                            NavigationViewItem navClock = new NavigationViewItem()
                            {
                                Text = MenuClockText,
                                ImageSource = "clock_tile_48.png",
                            };
                            navClock.Clicked += Clock_Clicked;
                            // Binds Style to the NavigationItemStyle path on the item's binding
                            // context rather than setting a fixed style.
                            navClock.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                            if (MenuClockVisible)
                            {
                                navigationView.Items.Add(navClock);
                            }
                            break;

                        case "TimeReporting":
                            MenuTimeReportingText = l.heading;
                            MenuTimeReportingVisible = l.visible;
                            Global.Instance.sMenuTimeReportingText = l.heading;
                            NavigationViewItem navTimeReporting = new NavigationViewItem()
                            {
                                Text = MenuTimeReportingText,
                                ImageSource = "timeentry_tile_48.png",
                            };
                            navTimeReporting.Clicked += TimesheetEntry_Clicked;
                            navTimeReporting.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                            if (MenuTimeReportingVisible)
                            {
                                navigationView.Items.Add(navTimeReporting);
                            }
                            break;

                        case "ProjectTime":
                            MenuProjectTimeText = l.heading;
                            MenuProjectTimeVisible = l.visible;
                            Global.Instance.sMenuProjectTimeText = l.heading;
                            NavigationViewItem navProjectTimeReporting = new NavigationViewItem()
                            {
                                Text = MenuProjectTimeText,
                                ImageSource = "project_timeentry_tile_48.png",
                            };
                            navProjectTimeReporting.Clicked += ProjectTimeEntry_Clicked;
                            navProjectTimeReporting.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                            if (MenuProjectTimeVisible)
                            {
                                navigationView.Items.Add(navProjectTimeReporting);
                            }
                            break;

                        case "TimeDetails":
                            MenuTimeDetailsText = l.heading;
                            MenuTimeDetailsVisible = l.visible;
                            Global.Instance.sMenuTimeDetailsText = l.heading;
                            NavigationViewItem navTimeDetails = new NavigationViewItem()
                            {
                                Text = MenuTimeDetailsText,
                                ImageSource = "timesheet_tile_48.png",
                            };
                            navTimeDetails.Clicked += Timesheet_Clicked;
                            navTimeDetails.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                            if (MenuTimeDetailsVisible)
                            {
                                navigationView.Items.Add(navTimeDetails);
                            }
                            break;

                        case "Requests":
                            MenuRequestsText = l.heading;
                            // Requests needs the server, so offline it is forced hidden and no
                            // item is built, whatever the layout says. Its Global heading is still
                            // set after this branch.
                            if (current == NetworkAccess.Internet)
                            {
                                MenuRequestsVisible = l.visible;
                                NavigationViewItem navRequests = new NavigationViewItem()
                                {
                                    Text = MenuRequestsText,
                                    ImageSource = "request_tile_48.png",
                                };
                                navRequests.Clicked += Requests_Clicked;
                                navRequests.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                                if (MenuRequestsVisible)
                                {
                                    navigationView.Items.Add(navRequests);
                                }
                            }
                            else
                            {
                                MenuRequestsVisible = false;
                            }
                            Global.Instance.sMenuRequestsText = l.heading;
                            break;

                        case "Schedule":
                            MenuScheduleText = l.heading;
                            MenuScheduleVisible = l.visible;
                            Global.Instance.sMenuScheduleText = l.heading;
                            NavigationViewItem navSchedule = new NavigationViewItem()
                            {
                                Text = MenuScheduleText,
                                ImageSource = "schedule_tile_48.png",
                            };
                            navSchedule.Clicked += Schedule_Clicked;
                            navSchedule.SetBinding(NavigationViewItem.StyleProperty, "NavigationItemStyle");
                            if (MenuScheduleVisible)
                            {
                                navigationView.Items.Add(navSchedule);
                            }
                            break;

                        case "DefaultPage":
                            // Read by the constructor after LayoutForm returns. The heading holds
                            // a page key such as Schedule here, not a display title.
                            sDefaultPage = l.heading;
                            break;

                    }
                }
                // This check is independent of the container test above. Type 9 entries carry
                // key/value settings that are copied as strings into SMServices, and keys not
                // listed in the switch are ignored.
                if (l.type == 9)
                {

                    switch (l.key)
                    {
                        case "usePictures":
                            SMServices.SMUSEPIC = l.value;
                            break;
                        case "changeDepartment":
                            SMServices.SMDEPTCHANGE = l.value;
                            break;
                        case "accrualSummary":
                            SMServices.SMACCRUALSUMMARY = l.value;
                            break;
                        case "requeryResource":
                            SMServices.SMREQUERYRESOURCE = l.value;
                            break;
                        case "requeryRate":
                            SMServices.SMREQUERYRATE = l.value;
                            break;
                        case "passwordReset":
                            SMServices.SMFORGOTPASSWORD = l.value;
                            break;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The inner exception's message is appended after "IE:". When there is no inner
            // exception, the ?. operator yields null and the concatenation adds nothing.
            this.DisplayAlert("LayoutForm Error", ex.Message + " IE: " + ex.InnerException?.Message, "OK");
        }
    }
    async void Logout_Clicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            // Shows the busy state while the pause and the logout request run. The finally block
            // clears it on every path, including exceptions.
            IsBusy = true;
            await FormSettings.Sleep((Int32)1000);
            // Starts as a failure with id 1. Only a server reply with id 0, or being offline,
            // counts as success below.
            ReturnIDError result = new ReturnIDError();
            result.id = 1;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                string strURL = SMServices.SMURL;
                RestRequest request = new RestRequest();

                request = new RestRequest(strURL + "/ualogout/{session}/{user}", Method.Get);
                request.RequestFormat = DataFormat.Json;

                // The server is asked to end the session identified by both the session ID and the
                // user ID held in Global.
                request.AddUrlSegment("session", Global.Instance.iSessionID.ToString());
                request.AddUrlSegment("user", Global.Instance.iUserID.ToString());
                var response = await _swmClient.ExecuteAsync(request);
                IsBusy = false;
                // Any unsuccessful response, such as a timeout or a non-success status, is
                // reported with a fixed message instead of the server's content.
                if (!response.IsSuccessful)
                {
                    var json = response.Content;
                    result.id = (Int64)1;
                    result.errorMessage = "No Reponse from Server.";
                }
                else
                {
                    var json = response.Content;
                    // Expects an object with id and errorMessage fields, and a missing field
                    // throws on ToString, ending in the catch below. For example,
                    // {"id":0,"errorMessage":""} sends the user to Login, while
                    // {"id":5,"errorMessage":"x"} shows x in an alert.
                    var job = Newtonsoft.Json.Linq.JObject.Parse(json);
                    result.id = Convert.ToInt64(job["id"].ToString());
                    result.errorMessage = Convert.ToString(job["errorMessage"].ToString());
                }
            }
            else
            {
                // Offline, logout skips the server and succeeds locally.
                result.id = 0;
                result.errorMessage = "";
            }
            IsBusy = false;

            if (result.id != 0)
            {
                await DisplayAlert("Logout Error", result.errorMessage, "OK");
            }
            else
            {
                // Replaces the first window's root with a fresh Login page inside a new
                // NavigationPage. This discards the menu and every page pushed on top of it.
                Application.Current.Windows[0].Page = new NavigationPage(new Login());
            }
        }
        catch (Exception ex)
        {
            await DisplayAlert("OnLogoutClicked Error", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }
    async void Profile_Clicked(System.Object sender, System.EventArgs e)
    {
        // Each handler here and below pushes a newly created page onto this page's navigation
        // stack, so every call adds another instance.
        await Navigation.PushAsync(new Profile());
    }
    async void Clock_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PushAsync(new Clock());
    }
    async void TimesheetEntry_Clicked(System.Object sender, System.EventArgs e)
    {
        // Opens a blank entry: an empty TimeEntryRow with false as the second argument.
        // ProjectTimeEntry_Clicked below opens ProjectEntry the same way.
        await Navigation.PushAsync(new TimesheetEntry(new TimeEntryRow(), false));
    }
    async void ProjectTimeEntry_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PushAsync(new ProjectEntry(new TimeEntryRow(), false));
    }

    async void Timesheet_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PushAsync(new Timesheet());
    }
    async void Requests_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PushAsync(new Requests());
    }
    async void Schedule_Clicked(System.Object sender, System.EventArgs e)
    {
        await Navigation.PushAsync(new Schedule());
    }
}
