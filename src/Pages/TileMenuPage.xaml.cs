/*
 * Builds a tile menu from a server-supplied layout and opens pages from it. The constructor
 * creates a REST client and calls LayoutForm, which fills MenuItems, writes tile captions into
 * Global.Instance and copies settings into Utilities.SMServices. If the layout names a default
 * page, the constructor then opens it by faking a tile click. tilebutton_Clicked maps a tile's
 * text back to its MenuDataModel and either pushes the matching page or hands off to
 * OnLogoutClicked. OnLogoutClicked asks the server to end the session and then replaces the
 * window's page with a new Login page.
 */
using RestSharp;
using System;
using Newtonsoft.Json;
using Telerik.Maui.Controls;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace SelteDex.Pages
{
	public partial class TileMenuPage : ContentPage
	{
        /// <summary>
        /// Backing fields for sUsername and sUserCode. Only those two setters raise
        /// OnPropertyChanged; the iUserID setter does not notify bindings.
        /// </summary>
        string sUName = "";
        string sUCode = "";
        long iUID;
        private string sDefPage = "";
        /// <summary>
        /// Starts as an empty list, so the loop in LayoutForm has something to iterate when neither
        /// the network nor offline mode supplies a layout.
        /// </summary>
        List<LayoutDetails> fll = new List<LayoutDetails>();

        /// <summary>
        /// Created in the constructor before LayoutForm runs. The layout fetch and the logout call
        /// both go through it, so it must exist before either of them.
        /// </summary>
        protected RestClient _swmClient = null;

        public string sUsername
        {
            get { return sUName; }
            set
            {
                sUName = value;
                OnPropertyChanged("sUsername");
            }
        }

        public string sUserCode
        {
            get { return sUCode; }
            set
            {
                sUCode = value;
                OnPropertyChanged("sUserCode");
            }
        }
        public long iUserID
        {
            get { return iUID; }
            set
            {
                iUID = value;
            }
        }
        public List<LayoutDetails> formll
        {
            get { return fll; }
            set { fll = value; }
        }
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
        /// Set by LayoutForm from a "DefaultPage" entry and read once in the constructor. It holds
        /// a control name such as "Clock", not a tile caption.
        /// </summary>
        public string sDefaultPage
        {
            get { return sDefPage; }
            set
            {
                sDefPage = value;
            }
        }
        /// <summary>
        /// Replaced with a new collection on each LayoutForm call and bound to collectionView.
        /// Tiles are later looked up in it by Title.
        /// </summary>
        public ObservableCollection<MenuDataModel> MenuItems { get; set; }

        public TileMenuPage()
        {
            InitializeComponent();
            try
            {
                // The options carry no base URL, so each request in this page passes a full URL
                // built from SMURL.
                var options = new RestClientOptions();
                _swmClient = new RestClient(options);

                // Must run before the switch below, because it sets sDefaultPage and the
                // Global.Instance caption texts that the switch reads.
                LayoutForm();

                // This button is never shown. It only carries a caption into tilebutton_Clicked,
                // so the default page opens as if its tile had been tapped. Example: a DefaultPage
                // entry with heading "Schedule" gives this button the Schedule tile's caption.
                RadButton rButton = new RadButton();
                switch (sDefaultPage)
                {
                    case "Clock":
                        rButton.Text = Global.Instance.sMenuClockText;
                        break;
                    case "TimeReporting":
                        rButton.Text = Global.Instance.sMenuTimeReportingText;
                        break;
                    case "ProjectTime":
                        rButton.Text = Global.Instance.sMenuProjectTimeText;
                        break;
                    case "TimeDetails":
                        rButton.Text = Global.Instance.sMenuTimeDetailsText;
                        break;
                    case "Requests":
                        rButton.Text = Global.Instance.sMenuRequestsText;
                        break;
                    case "Schedule":
                        rButton.Text = Global.Instance.sMenuScheduleText;
                        break;
                    // An empty or unknown default page name leaves the text empty, and then no
                    // click is faked.
                    default:
                        rButton.Text = "";
                        break;
                }

                if (rButton.Text != "")
                {
                    // tilebutton_Clicked is async void and is not awaited here, so the constructor
                    // returns before the navigation has finished.
                    tilebutton_Clicked(rButton, new EventArgs());
                }

            }
            catch (Exception ex)
            {
                string error = ex.Message;
                // Constructors cannot await, so the alert is started without waiting for it.
                DisplayAlert("TileMenuPage Error", error, "OK");
            }
        }

        /// <summary>
        /// Fetches the layout named "SonicWebMobile" and turns it into tiles and global settings;
        /// offline with offline mode on, the stored layout is used. Without either, or on an
        /// unsuccessful response, formll keeps its previous contents, which is an empty list for a
        /// new page, and only the Logout tile is shown.
        /// </summary>
        private void LayoutForm()
        {
            try
            {
                // Reset to "0" before loading, so pictures stay off unless the layout sends a
                // usePictures setting.
                Utilities.SMServices.SMUSEPIC = "0";

                var current = Microsoft.Maui.Networking.Connectivity.Current;
                // Read once and reused further down when deciding whether the Requests tile
                // appears.
                var access = current.NetworkAccess;
                if (access == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    var request = new RestRequest(SelteDex.Utilities.SMServices.SMURL + "/getlayoutform/{formname}", Method.Get);
                    request.RequestFormat = DataFormat.Json;
                    request.AddUrlSegment("formname", "SonicWebMobile");
                    // Waits synchronously for the response. Because the constructor calls this
                    // method, creating the page waits on the network.
                    var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
                    if (!response.IsSuccessful)
                    {
                        var content = response.Content;
                    }
                    else
                    {
                        // The reply is a wrapper whose getlayoutformResult is itself a JSON
                        // string, so it is deserialized twice: first into FormLayoutList, then
                        // that inner string into the list of layout entries.
                        List<LayoutDetails>? results = JsonConvert.DeserializeObject<List<LayoutDetails>>(JsonConvert.DeserializeObject<FormLayoutList>(response.Content).getlayoutformResult);

                        // If the inner string is the JSON literal null, results is null. The
                        // foreach below then throws, the catch shows an alert, and no tiles are
                        // bound.
                        formll = results;
                    }
                }
                else if (Convert.ToBoolean(Utilities.SMServices.SMOFFLINEMODEENABLED))
                {
                    // Reached only when there is no internet access and SMOFFLINEMODEENABLED
                    // converts to true.
                    formll = App.Database.LookupLayout("SonicWebMobile");
                }

                // A fresh collection on each call, so tiles never pile up across repeated loads.
                MenuItems = new ObservableCollection<MenuDataModel>();
                MenuDataModel menuItem = new MenuDataModel();

                foreach (LayoutDetails lmi in formll)
                {
                    // Entries for the menu page become tiles. All other entries are only checked
                    // for global settings.
                    if (lmi.container == "MenuPage")
                    {
                        string LabelText = Utilities.Conversions.ToTitleCase(lmi.heading);
                        // Each known control builds a tile for its page type. A hidden tile still
                        // stores its heading in Global.Instance, so the constructor can find a
                        // caption for a default page even when its tile is hidden.
                        switch (lmi.control)
                        {
                            case "Clock":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "clock_tile_48.png";
                                menuItem.TargetType = typeof(Clock);
                                if (lmi.visible)
                                {
                                    MenuItems.Add(menuItem);
                                }

                                Global.Instance.sMenuClockText = lmi.heading;
                                break;
                            case "TimeReporting":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "timeentry_tile_48.png";
                                menuItem.TargetType = typeof(TimesheetEntry);
                                if (lmi.visible)
                                {
                                    MenuItems.Add(menuItem);
                                }

                                Global.Instance.sMenuTimeReportingText = lmi.heading;
                                break;
                            case "ProjectTime":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "project_timeentry_tile_48.png";
                                menuItem.TargetType = typeof(ProjectEntry);
                                if (lmi.visible)
                                {
                                    MenuItems.Add(menuItem);
                                }

                                Global.Instance.sMenuProjectTimeText = lmi.heading;
                                break;
                            case "TimeDetails":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "timesheet_tile_48.png";
                                menuItem.TargetType = typeof(Timesheet);
                                if (lmi.visible)
                                {
                                    MenuItems.Add(menuItem);

                                }

                                Global.Instance.sMenuTimeDetailsText = lmi.heading;
                                break;
                            case "Requests":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "request_tile_48.png";
                                menuItem.TargetType = typeof(Requests);
                                // The Requests tile also needs live internet access, so offline it
                                // stays hidden even when the layout marks it visible.
                                if (access == Microsoft.Maui.Networking.NetworkAccess.Internet && lmi.visible == true)
                                {
                                    MenuItems.Add(menuItem);
                                }

                                Global.Instance.sMenuRequestsText = lmi.heading;
                                break;
                            case "Schedule":
                                menuItem = new MenuDataModel();
                                menuItem.Title = lmi.heading;
                                menuItem.IconSource = "schedule_tile_48.png";
                                menuItem.TargetType = typeof(Schedule);
                                if (lmi.visible)
                                {
                                    MenuItems.Add(menuItem);
                                }

                                Global.Instance.sMenuScheduleText = lmi.heading;
                                break;
                            case "DefaultPage":
                                // Records which control to open on startup, such as "Clock". This
                                // entry creates no tile.
                                sDefaultPage = lmi.heading;
                                break;
                        }
                    }
                    else
                    {
                        // Only type 9 entries are settings. Their value strings are copied as they
                        // are into SMServices, and unknown keys are skipped.
                        if (lmi.type == 9)  // Global settings
                        {
                            switch (lmi.key)
                            {
                                case "usePictures":     // Global
                                    Utilities.SMServices.SMUSEPIC = lmi.value;
                                    break;
                                case "changeDepartment":    // Global
                                    Utilities.SMServices.SMDEPTCHANGE = lmi.value;
                                    break;
                                case "accrualSummary":      // Global
                                    Utilities.SMServices.SMACCRUALSUMMARY = lmi.value;
                                    break;
                                case "requeryResource":     // Global
                                    Utilities.SMServices.SMREQUERYRESOURCE = lmi.value;
                                    break;
                                case "requeryRate":         // Global
                                    Utilities.SMServices.SMREQUERYRATE = lmi.value;
                                    break;
                                case "passwordReset":       // Global
                                    Utilities.SMServices.SMFORGOTPASSWORD = lmi.value;
                                    break;
                                default:
                                    break;
                            }

                        }
                    }

                }

                // Added after all layout entries, so Logout is the last tile whatever the layout
                // holds.
                menuItem = new MenuDataModel();
                menuItem.Title = "Logout";
                menuItem.IconSource = "logout_tile_48.png";
                menuItem.TargetType = typeof(Login);
                menuItem.ItemVisable = true;
                MenuItems.Add(menuItem);

                // The tiles are bound only here, so an exception earlier in the method leaves the
                // view without them.
                collectionView.ItemsSource = MenuItems;
            }
            catch (Exception ex)
            {
                // The alert is started without being awaited, because this method is synchronous.
                DisplayAlert("TMP LayoutForm Error", ex.Message, "OK");
            }

        }

        /// <summary>
        /// Tiles are matched to MenuItems by their title text. This means two layout entries with
        /// the same heading make SingleOrDefault throw, which ends up in the catch. A title that
        /// matches nothing gives null, and nothing is opened.
        /// </summary>
        private async void tilebutton_Clicked(object sender, EventArgs e)
        {
            try
            {
                IsBusy = true;
                // The cast throws for any sender that is not a RadButton, and the catch then
                // reports it.
                var button = (RadButton)sender;
                if (button.Text != null)
                {
                    // The constructor's hidden button reaches here with a page's text even when
                    // that tile is hidden. If the tile is hidden, no item matches, so no page is
                    // opened and the menu stays on screen.
                    MenuDataModel tagname = MenuItems.SingleOrDefault(v => v.Title == button.Text);

                    // tagname is null when no tile has this title. The null-conditional turns that
                    // case into a false check instead of an exception.
                    if (tagname?.TargetType.Name != null)
                    {
                        // The switch goes by the page type's simple name. ProjectEntry and
                        // TimesheetEntry get a new blank TimeEntryRow and false. Login means
                        // logging out. Any other type is built through its parameterless
                        // constructor.
                        switch (tagname.TargetType.Name)
                        {
                            case "ProjectEntry":
                                await Navigation.PushAsync(new ProjectEntry(new TimeEntryRow(), false));
                                break;
                            case "TimesheetEntry":
                                await Navigation.PushAsync(new TimesheetEntry(new TimeEntryRow(), false));
                                break;
                            case "Login":
                                OnLogoutClicked();
                                break;
                            default:
                                // Activator.CreateInstance throws if the type has no public
                                // parameterless constructor, and the catch shows that message.
                                var page = (Page)Activator.CreateInstance(tagname.TargetType);
                                await Navigation.PushAsync(page);
                                break;
                        }
                    }
                    else
                    {
                        if (tagname?.Title == "Logout")
                        {
                            OnLogoutClicked();
                        }
                    }
                }
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("TileButton Click", ex.Message, "OK");
                return;
            }
            finally
            {
                // Runs after the awaited navigation or alert, so the busy flag clears on every
                // exit path, including the early return in the catch.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Ends the server session for the session and user ids held in Global.Instance. Only a
        /// returned id of 0 counts as success; any other id shows errorMessage and keeps this page
        /// open.
        /// </summary>
        private async void OnLogoutClicked()
        {
            try
            {
                IsBusy = true;
                ReturnIDError rid = new ReturnIDError();
                // Starts as a failure code, so a path that does not overwrite it reports an error
                // rather than logging out.
                rid.id = 1;

                if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    string surl = Utilities.SMServices.SMURL;
                    RestRequest request = new RestRequest();
                    request = new RestRequest(surl + "/ualogout/{session}/{user}", Method.Get);

                    request.RequestFormat = DataFormat.Json;
                    request.AddUrlSegment("session", Global.Instance.iSessionID.ToString());
                    // These ids come from Global.Instance, not from this page's iUserID property.
                    request.AddUrlSegment("user", Global.Instance.iUserID.ToString());

                    // Awaited, unlike the layout fetch, so the UI thread stays free while the
                    // server answers.
                    var response = await _swmClient.ExecuteAsync(request);
                    IsBusy = false;
                    if (!response.IsSuccessful)
                    {
                        var content = response.Content;
                        rid.id = 1;
                        rid.errorMessage = "No Reponse from Server.";
                    }
                    else
                    {
                        JObject joResponse = JObject.Parse(response.Content);
                        // The reply must contain id and errorMessage. If either is missing, the
                        // cast gives null and ToString throws into the catch. Example:
                        // {"id":0,"errorMessage":""} leads on to the Login page.
                        rid.id = Convert.ToInt64(((JValue)joResponse["id"]).ToString());
                        rid.errorMessage = Convert.ToString(((JValue)joResponse["errorMessage"]).ToString());
                    }
                }
                else
                {
                    // Without internet the server is not called, and logout counts as successful
                    // on the device alone.
                    rid.id = 0;
                    rid.errorMessage = "";
                }

                if (rid.id != 0)
                {
                    IsBusy = false;
                    await DisplayAlert("Logout Error", rid.errorMessage, "OK");
                    return;
                }

                // Replaces the root page of the first window with a new navigation stack that
                // starts at Login. This drops this page and every page pushed on top of it.
                Microsoft.Maui.Controls.Application.Current.Windows[0].Page = new NavigationPage(new Login());
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await DisplayAlert("OnLogoutClicked Error", ex.Message, "OK");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
