/*
 * Builds a page for entering or editing one timesheet row, fills its pickers from the server's
 * pick-list endpoint or from the local database, and saves the row to the server or, when offline
 * mode is enabled, to the local database. The constructor loads the rate, resource, location and
 * first-level org lists and applies the layout. It then either loads an existing entry or the
 * user's default orgs while iFormMode is held at 1. SubmitTimeClicked reads every control into a
 * TimeEntryRow, deriving hours and finish time from each other, and sends it. After a successful
 * save a new entry's form is cleared and an edited entry's page is popped. Subclasses can put a
 * project on the row through SetProject, which runs just before sending.
 */
using RestSharp;
using System.ComponentModel;
using System.Globalization;
using SelteDex.Utilities;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Compatibility;
using Newtonsoft.Json;
using System.Net;
using Microsoft.Maui;

namespace SelteDex.Pages;

public partial class TimesheetEntry : ContentPage
{
	    /// <summary>
	    /// The org IDs are written only in SubmitTimeClicked, and only when the matching picker has
	    /// a selection with id &gt;= 0, so a previous value stays in place when a picker has no
	    /// selection.
	    /// </summary>
	    long	iUID = 0, iEID = 0, iO1ID = 0;
	    /// <summary>
	    /// Of the four org lists, LoadPickers in this class fills only the first-level one (for the
	    /// "org" table); the other three are only read and written through their properties here.
	    /// </summary>
	    List<CodeDetails> plo1;
	    long	iO2ID = 0;
	    List<CodeDetails> plo2;
	    long	iO3ID = 0;
	    List<CodeDetails> plo3;
	    long	iO4ID = 0;
	    List<CodeDetails> plo4;
	    List<LayoutDetails> fll;
	    List<CodeDetails> plr;
	    List<CodeDetails> plres;
	    List<CodeDetails> plLoc;
	    protected RestClient _swmClient;

	    public long iUserID
	    {
		get => iUID;
		set => iUID = value;
	    }

	    public long iEntryID
	    {
		get => iEID;
		set => iEID = value;
	    }

	    public long iOrg1ID
	    {
		get => iO1ID;
		set => iO1ID = value;
	    }

	    public List<CodeDetails> pllOrg1
	    {
		get => plo1;
		set => plo1 = value;
	    }

	    public long iOrg2ID
	    {
		get => iO2ID;
		set => iO2ID = value;
	    }

	    public List<CodeDetails> pllOrg2
	    {
		get => plo2;
		set => plo2 = value;
	    }

	    public long iOrg3ID
	    {
		get => iO3ID;
		set => iO3ID = value;
	    }

	    public List<CodeDetails> pllOrg3
	    {
		get => plo3;
		set => plo3 = value;
	    }

	    public long iOrg4ID
	    {
		get => iO4ID;
		set => iO4ID = value;
	    }

	    public List<CodeDetails> pllOrg4
	    {
		get => plo4;
		set => plo4 = value;
	    }

	    public List<LayoutDetails> formll
	    {
		get => fll;
		set => fll = value;
	    }

	    public List<CodeDetails> pllRate
	    {
		get => plr;
		set => plr = value;
	    }

	    public List<CodeDetails> pllResource
	    {
		get => plres;
		set => plres = value;
	    }

	    public List<CodeDetails> pllLocation
	    {
		get => plLoc;
		set => plLoc = value;
	    }

	    /// <summary>
	    /// 0 means a new entry and 1 an existing one. It is copied to the row's iEntryMode, picks
	    /// update or insert in offline mode, and decides whether the form is cleared or the page is
	    /// popped after saving.
	    /// </summary>
	    public long iFormMode { get; set; }

	    /// <summary>
	    /// Time Entry sends no project; ProjectEntry fills the chosen project here.
	    /// </summary>
	    protected virtual void SetProject(TimeEntryRow eRow)
	    {
	    }

	    /// <summary>
	    /// A nonzero teRow.eID loads that entry, and bReadOnly then locks the controls after
	    /// loading. Any exception is shown in an alert and not rethrown, so the page can still open
	    /// with only some controls filled.
	    /// </summary>
	    public TimesheetEntry(TimeEntryRow teRow, bool bReadOnly)
	    {
		try
		{
		    InitializeComponent();
		    RestClientOptions options = new RestClientOptions
		    {
		        Timeout = TimeSpan.FromSeconds(30),
		    };
		    // One client serves both the pick-list requests and the submit, and the 30-second
		    // timeout applies to each request.
		    _swmClient = new RestClient(options);

		    Title = Global.Instance.sMenuTimeReportingText;

		    iUserID = Global.Instance.iUserID;
		    this.Padding = FormSettings.FormStatusBarPadding();

		    // Set the effective date
		    dpEffectiveDate.Date = DateTime.Today;

		    Color fColor = FormSettings.FormTextColor();
		    txtHours.TextColor = fColor;
		    txtQuantity.TextColor = fColor;
		    txtScrap.TextColor = fColor;
		    txtDescription.TextColor = fColor;
		    txtNote.TextColor = fColor;

		    // Setup the events for the entries
		    btnSubmit.Clicked += SubmitTimeClicked;
		    txtDescription.TextChanged += OnDescriptionTextChanged;

		    // Setup default data for pickers by code.
		    LoadPickers("rate");
		    // Resource and location lists are fetched only when their pickers are visible. The
		    // layout is applied below, so both are still visible here and both lists are loaded.
		    if (pickResource.IsVisible == true)
		    {
		        LoadPickers("resource");
		    }
		    if (pickLocation.IsVisible == true)
		    {
		        LoadPickers("location");
		    }

			LoadPickers("org");

		    LayoutForm();

		    // Then setup Time input
		    tpLocalStart.Time = TimeSpan.Parse("00:00");
		    tpLocalFinish.Time = TimeSpan.Parse("00:00");
		    txtHours.Text = "";
		    txtDescription.Text = "";
		    txtQuantity.Text = "";
		    txtScrap.Text = "";

		    // Set the Prefered values for the new entry
		    pickRate.SelectedItem = pllRate[0];

		    // Default Orgs to Read Only until Orgs 0 & 1 are selected.
		    pickOrg2.Placeholder = "Nothing to pick.";
		    pickOrg2.IsEnabled = false;
		    pickOrg3.Placeholder = "Nothing to pick.";
		    pickOrg3.IsEnabled = false;

		    txtNote.Text = "";
		    
		    pickOrg4.Placeholder = "Nothing to pick.";
		    pickOrg4.IsEnabled = false;

		    // Each cascade handler is attached only when the next level's picker is visible, so
		    // choosing a value at the deepest visible level hooks no handler.
		    if (pickOrg2.IsVisible == true)
		    {
		        pickOrg1.SelectionChanged += OnPickOrg1Selected;
		    }
		    if (pickOrg3.IsVisible == true)
		    {
		        pickOrg2.SelectionChanged += OnPickOrg2Selected;
		    }
		    if (pickOrg4.IsVisible == true)
		    {
		        pickOrg3.SelectionChanged += OnPickOrg3Selected; 
		    }
		   
		    // iFormMode is held at 1 while LoadEntry or LoadUserOrg fill the controls. A new entry
		    // then goes back to mode 0; a loaded entry stays in mode 1, so Submit updates it.
		    if (teRow.eID != 0) // true for Modify or Read Only
		    {
		        // This is a modification or Read Only
		        iFormMode = 1;
		        LoadEntry(teRow);
		        // iEntryID is set after LoadEntry returns, and it is later copied to eRow.eID when
		        // iFormMode is 1.
		        iEntryID = teRow.eID;
		    }
		    else
		    {
		        iFormMode = 1;
		        LoadUserOrg();
		        iFormMode = 0;
		    }

		    if (bReadOnly == true)
		    {
		        ControlsReadOnly(true);
		    }
		}
		catch (Exception ex)
		{
		    // Runs inside the constructor, so the alert is not awaited.
		    DisplayAlert("TimesheetEntry Error",ex.Message,"OK");
		}
	    }

	    private async void SubmitTimeClicked(object sender, EventArgs e)
	    {
		string sweEndPoint = null;
		sweEndPoint = SMServices.SMURL;
   
		SMSync syncMobile = new SMSync();
		try
		{
		    JsonSerializerSettings jsonDateTimeSettings = new JsonSerializerSettings
		    {
		        DateFormatHandling = DateFormatHandling.IsoDateFormat
		    };

		    long eRate = 0;
		    // Id 0 is the "None" item that LoadPickers inserts, so both None and a missing id give
		    // eRate 0.
		    CodeDetails cRate = (CodeDetails)pickRate.SelectedItem;
		    if (cRate.id != 0)
		    {
		        eRate = cRate.id;
		    }

		    string sOrg1 = "";
		    string sOrg2 = "";
		    string sOrg3 = "";
		    string sOrg4 = "";

		    // Set the user selected Organization
		    CodeDetails oOrg4 = (CodeDetails)pickOrg4.SelectedItem;
		    if (oOrg4 !=null)
		    {
		        if (oOrg4.id >= 0)
		        {
		            iOrg4ID = oOrg4.id;
		            sOrg4 = oOrg4.code;
		        }
		    }

		    CodeDetails oOrg3 = (CodeDetails)pickOrg3.SelectedItem;
		    if (oOrg3 != null)
		    {
		        if (oOrg3.id >= 0)
		        {
		            iOrg3ID = oOrg3.id;
		            sOrg3 = oOrg3.code;
		        }

		    }

		    CodeDetails oOrg2 = (CodeDetails)pickOrg2.SelectedItem;
		    if (oOrg2 != null)
		    {
		        if (oOrg2.id >= 0)
		        {
		            iOrg2ID = oOrg2.id;
		            sOrg2 = oOrg2.code;
		        }

		    }

		    CodeDetails oOrg1 = (CodeDetails)pickOrg1.SelectedItem;
		    if (oOrg1 != null)
		    {
		        if (oOrg1.id >= 0)
		        {
		            iOrg1ID = oOrg1.id;
		            sOrg1 = oOrg1.code;
		        }
		        
		    }

		    long eResource = 0;
		    CodeDetails cResource = (CodeDetails)pickResource.SelectedItem;
		    if (cResource != null)
		    {
		        if (cResource.id >= 0)
		        {
		            eResource = cResource.id;
		        }
		    }


		    // Project IDs start at zero; SetProject may overwrite them further down.
		    long eProject0 = 0;
		    long eProject1 = 0;
		    long eProject2 = 0;

		    long eLocation = 0;
		    CodeDetails cLocation = (CodeDetails)pickLocation.SelectedItem;
		    if (cLocation != null)
		    {
		        if (cLocation.id >= 0)
		        {
		            eLocation = cLocation.id;
		        }
		    }

		    // Formatting through "MM/dd/yyyy hh:mm tt" and parsing back drops seconds and
		    // fractions, e.g. a time of 08:15:42 becomes 08:15:00.
		    DateTime cLocalStart = dpEffectiveDate.Date.Value;
		    cLocalStart = cLocalStart.Add((TimeSpan)tpLocalStart.Time);
		    string sZDT = cLocalStart.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);
		    cLocalStart = Convert.ToDateTime(sZDT, CultureInfo.InvariantCulture);

		    DateTime cLocalFinish = dpEffectiveDate.Date.Value;
		    cLocalFinish = cLocalFinish.Add((TimeSpan)tpLocalFinish.Time);
		    string sZDF = cLocalFinish.ToString("MM/dd/yyyy hh:mm tt", CultureInfo.InvariantCulture);
		    cLocalFinish = Convert.ToDateTime(sZDF, CultureInfo.InvariantCulture);

		    // Treats the span as overnight: start 22:00 and finish 02:00 move the finish to 02:00
		    // on the next day, which gives 4 hours.
		    if (cLocalFinish < cLocalStart)
		    {
		        cLocalFinish = cLocalFinish.AddDays(1);
		    }

		    TimeEntryRow eRow = new TimeEntryRow();
		    eRow.iEntryMode = iFormMode;
		    // Only an existing entry sends its ID; a new row keeps the default eID.
		    if (iFormMode == 1)
		    {
		        eRow.eID = iEntryID;
		    }

		    // Truncate Edit Description to 250
		    if (txtDescription.Text.Length > 250)
		    {
		        // Writes the shortened text back to the box, so the user sees what was saved.
		        txtDescription.Text = txtDescription.Text.Substring(0, 250);
		    }
		    eRow.eDescription = txtDescription.Text;

		    decimal eHours;
		    eHours = 0;
		    // An empty hours box derives hours from the two times. Otherwise the text is parsed
		    // with the current culture and the finish is rebuilt from the start, e.g. start 08:00
		    // and "2.5" give a finish of 10:30. This replaces the picked finish and any overnight
		    // shift.
		    if (txtHours.Text == "")
		    {
		        eHours = (decimal)(cLocalFinish - cLocalStart).TotalMinutes / 60;
		    }
		    else
		    {
		        eHours = Convert.ToDecimal(txtHours.Text);
		        cLocalFinish = cLocalStart.AddHours((double)eHours);
		    }

		    // Equal start and finish with an empty hours box give 0 here, and the method stops
		    // before anything is sent or stored.
		    if (eHours == 0)
		    {
		        await this.DisplayAlert("Hours", "Must enter in Hours value.", "OK");
		        return;
		    }

		    // The parsed values carry no kind, so ToUniversalTime treats them as device-local
		    // time.
		    DateTime dtStart = cLocalStart.ToUniversalTime();
		    DateTime dtFinish = cLocalFinish.ToUniversalTime();

		    // The local times and the UTC times are each serialized as ISO strings. eStart and
		    // eFinish take the UTC pair, and eLocalStart and eLocalFinish take the local pair.
		    string jEffective = JsonConvert.SerializeObject(dpEffectiveDate.Date, jsonDateTimeSettings);
		    string jStart = JsonConvert.SerializeObject(cLocalStart, jsonDateTimeSettings);
		    string jFinish = JsonConvert.SerializeObject(cLocalFinish, jsonDateTimeSettings);
		    string jStartUTC = JsonConvert.SerializeObject(dtStart, jsonDateTimeSettings);
		    string jFinishUTC = JsonConvert.SerializeObject(dtFinish, jsonDateTimeSettings);

		    eRow.eEffectiveDate = jEffective;
		    eRow.eHours = eHours;
		    eRow.eStart = jStartUTC;
		    eRow.eFinish = jFinishUTC;
		    eRow.eLocalStart = jStart;
		    eRow.eLocalFinish = jFinish;
		    eRow.eLocation = eLocation;
		    // Picker levels shift down by one on the row: pickOrg4 goes to eOrg3, pickOrg3 to
		    // eOrg2, pickOrg2 to eOrg1 and pickOrg1 to eOrg0. An ID of 0 or less is sent as 0 with
		    // an empty code.
		    if (iOrg4ID > 0)
		    {
		        eRow.eOrg3 = iOrg4ID;
		        eRow.sOrg3 = sOrg4;
		    }
		    else
		    {
		        eRow.eOrg3 = 0;
		        eRow.sOrg3 = "";
		    }
		    if (iOrg3ID > 0)
		    {
		        eRow.eOrg2 = iOrg3ID;
		        eRow.sOrg2 = sOrg3;
		    }
		    else
		    {
		        eRow.eOrg2 = 0;
		        eRow.sOrg2 = "";
		    }
		    if (iOrg2ID > 0)
		    {
		        eRow.eOrg1 = iOrg2ID;
		        eRow.sOrg1 = sOrg2;
		    }
		    else
		    {
		        eRow.eOrg1 = 0;
		        eRow.sOrg1 = "";
		    }
		    if (iOrg1ID > 0)
		    {
		        eRow.eOrg0 = iOrg1ID;
		        eRow.sOrg0 = sOrg1;
		    }
		    else
		    {
		        eRow.eOrg0 = 0;
		        eRow.sOrg0 = "";
		    }

		    // An empty box means 0. Any other text goes through Convert.ToDecimal, and a value
		    // that is not a number throws into the catch below.
		    if (txtQuantity.Text == "")
		    {
		        eRow.eQty = Convert.ToDecimal("0");
		    }
		    else
		    {
		        eRow.eQty = Convert.ToDecimal(txtQuantity.Text);
		    }
		    eRow.eProject0 = eProject0;
		    eRow.eProject1 = eProject1;
		    eRow.eProject2 = eProject2;
		    // Called after the zero defaults are set, so whatever the override writes is what gets
		    // sent.
		    SetProject(eRow);
		    eRow.eRate = eRate;
		    eRow.eResource = eResource;
		    if (txtScrap.Text == "")
		    {
		        eRow.eScrap = Convert.ToDecimal("0");
		    }
		    else
		    {
		        eRow.eScrap = Convert.ToDecimal(txtScrap.Text);
		    }
		    eRow.eUserid = iUserID;
		    eRow.eNote = txtNote.Text;
		    eRow.sessionid = Global.Instance.iSessionID;

		    // Submit the data
		    btnSubmit.IsVisible = false;
		    IsBusy = true;

		    await FormSettings.Sleep(1000);

		    ReturnIDError r = new ReturnIDError();
		    r.id = -1;
		    r.errorMessage = "";
		    // Three paths follow: online, offline with offline mode enabled, and neither. r starts
		    // at id -1, which the final check treats as failure unless a path replaces it.
		    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
		    {
		        // The post happens only after pending offline entries sync successfully. If the
		        // sync returns false or the response fails, r keeps id -1 and an empty message.
		        if (await syncMobile.SyncMobileTimeEntryAsync())
		        {
		            var request = new RestRequest(sweEndPoint + "/submittime", Method.Post);
		            request.RequestFormat = DataFormat.Json;
		            request.AddJsonBody(eRow);
		            // The request is awaited, so the UI thread stays free while the server is slow.
		            RestResponse response = await _swmClient.ExecuteAsync(request);
		            if (response.IsSuccessful)
		            {
		                // The response body is expected to be a JSON object with "id" and
		                // "errorMessage" fields; a positive id counts as saved.
		                var jsonResult = Newtonsoft.Json.Linq.JObject.Parse(response.Content);
		                r.id = Convert.ToInt64(jsonResult["id"].ToString());
		                r.errorMessage = Convert.ToString(jsonResult["errorMessage"].ToString());
		            }
		        }
		    }
		    else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED)==true)
		    {
		        // The local row stores dates as "yyyy-MM-dd HH:mm:ss" text. eStart and eFinish
		        // hold the UTC values, the eLocal fields hold local values, and processed is
		        // false.
		        SMdb.TimeEntryTable tRow = new SMdb.TimeEntryTable();
		        tRow.id = iEntryID;

		        tRow.eDescription = eRow.eDescription;
		        DateTime eDate = dpEffectiveDate.Date.Value;
		        tRow.eEffectiveDate = eDate.ToString("yyyy-MM-dd HH:mm:ss");
		        tRow.eFinish = dtFinish.ToString("yyyy-MM-dd HH:mm:ss");
		        tRow.eHours = eRow.eHours;
		        tRow.eID = eRow.eID;
		        tRow.eLocalFinish = cLocalFinish.ToString("yyyy-MM-dd HH:mm:ss");
		        tRow.eLocalStart = cLocalStart.ToString("yyyy-MM-dd HH:mm:ss");
		        tRow.eLocation = eRow.eLocation;
		        tRow.eOrg0 = eRow.eOrg0;
		        tRow.eOrg1 = eRow.eOrg1;
		        tRow.eOrg2 = eRow.eOrg2;
		        tRow.eProject0 = eRow.eProject0;
		        tRow.eProject1 = eRow.eProject1;
		        tRow.eProject2 = eRow.eProject2;
		        tRow.eQty = eRow.eQty;
		        tRow.eRate = eRow.eRate;
		        tRow.eResource = eRow.eResource;
		        tRow.eScrap = eRow.eScrap;
		        tRow.eStart = dtStart.ToString("yyyy-MM-dd HH:mm:ss");
		        tRow.eUserid = eRow.eUserid;
		        tRow.sLocation = eRow.sLocation;
		        tRow.sOrg0 = eRow.sOrg0;
		        tRow.sOrg1 = eRow.sOrg1;
		        tRow.sOrg2 = eRow.sOrg2;
		        tRow.sProject0 = eRow.sProject0;
		        tRow.sProject1 = eRow.sProject1;
		        tRow.sProject2 = eRow.sProject2;
		        tRow.sRate = eRow.sRate;
		        tRow.sResource = eRow.sResource;
		        tRow.eNote = eRow.eNote;
		        tRow.processed = false;
		        tRow.iClockInID = 0;
		        tRow.iClockOutID = 0;
		        tRow.eOrg3 = eRow.eOrg3;
		        tRow.sOrg3 = eRow.sOrg3;
		        SMdb.TimeEntryTable oRow = new SMdb.TimeEntryTable();
		        // Looks up the stored row by the entry's ID; a new entry looks up its default eID.
		        oRow = App.Database.LookupTimeEntryTable(eRow.eID);
		        if (oRow != null)
		        {
		            // A stored row that has a clock-in ID cannot be changed offline. Setting r.id
		            // to 0 skips the save and shows this message.
		            if (oRow.iClockInID != 0)
		            {
		                r.id = 0;
		                r.errorMessage = "Update not available for Clock Entries in Offline Mode.";
		            }
		        }
		        // r.id is still -1 here unless the clock check set it to 0. The error message is
		        // set in advance and is shown only if the database call returns 0 or less.
		        if (r.id != 0)
		        {
		            long aRow = -1;
		            // Save to local database
		            if (iFormMode == 1)
		            {
		                aRow = App.Database.UpdateTimeEntryTable(tRow);
		                r.id = aRow;
		                r.errorMessage = "Error updating entry to local database.";
		            }
		            else
		            {
		                aRow = App.Database.InsertTimeEntryTable(tRow);
		                r.id = aRow;
		                r.errorMessage = "Error inserting entry to local database.";
		            }
		        }
		    }
		    else
		    {
		        r.id = 0;
		        r.errorMessage = "No Reponse from Server, please check your network connection and try again.";
		    }
		    IsBusy = false;
		    btnSubmit.IsVisible = true;
		    // Any id of 0 or less, whether from the server, the database or the initial -1, is
		    // reported as a failure.
		    if (r.id <= 0)
		    {
		        await this.DisplayAlert("Submit Error", r.errorMessage, "OK");
		    }
		    else
		    {
		        await this.DisplayAlert("Sonic Mobile", "Entry Saved Successfully.", "OK");
		        // A new entry clears only the text boxes and resets the rate, resource and
		        // location pickers, so the org choices, date and times stay for the next entry. An
		        // edited entry closes the page.
		        if (iFormMode == 0)
		        {
		            // Reset Form for another submit
		            txtHours.Text = "";
		            txtDescription.Text = "";
		            txtQuantity.Text = "";
		            txtScrap.Text = "";
		            pickRate.SelectedItem = pllRate[0];
		            pickResource.SelectedItem = pllResource[0];
		            pickLocation.SelectedItem = pllLocation[0];
		            txtNote.Text = "";
		        }
		        else
		        {
		            await Navigation.PopAsync();
		        }
		    }

		}
		catch (Exception ex)
		{
		    IsBusy = false;
		    await this.DisplayAlert("SubmitTimeClicked Error", ex.Message, "OK");
		}
		finally 
		{
		    // Runs on every exit, including the early return for zero hours and the catch, so the
		    // button always reappears.
		    IsBusy = false;
		    btnSubmit.IsVisible = true;
		}

	    }

	    /// <summary>
	    /// Fetches the list named by sPicker, inserts a "None" item with id 0 at index 0, binds it
	    /// to the matching picker and selects None. The server call waits synchronously for its
	    /// response, and on failure the list stays empty.
	    /// </summary>
	    private void LoadPickers(string sPicker)
	    {
		try
		{
		    List<CodeDetails> cl = new List<CodeDetails>();
		    if (Connectivity.NetworkAccess == NetworkAccess.Internet)
		    {
		        var request = new RestRequest(SMServices.SMURL + "/getpicklist/{table}", Method.Get);
		        request.RequestFormat = DataFormat.Json;
		        request.AddUrlSegment("table", sPicker);
		        RestResponse response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();

		        if (response.IsSuccessful)
		        {
		            CodeList pickerlist = (CodeList)Newtonsoft.Json.JsonConvert.DeserializeObject<CodeList>(response.Content);
		            // The server wraps the list twice: the outer CodeList carries the JSON array
		            // as a string in getpickerlistResult, which is then parsed again.
		            cl = (List<CodeDetails>)Newtonsoft.Json.JsonConvert.DeserializeObject<List<CodeDetails>>(pickerlist.getpickerlistResult);
		        }
		    } 
		    else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED) == true) {
		        cl = App.Database.GetPickList(sPicker);

		    }
		    else
		    {
		        DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
		    }
		    // With no network and offline mode disabled, cl is still the empty list, so the picker
		    // gets only the None item. A null from the local database skips the binding entirely.
		    if (cl !=null)
		    {
		        // Add the none as a potential picker choice.
		        CodeDetails c = new CodeDetails();
		        c.id = 0;
		        c.code = " ";
		        c.descrip = "None";
		        cl.Insert(0, c);

		        // Any other name builds the list but binds it to nothing.
		        switch (sPicker)
		        {
		        case "rate":
			    pllRate = cl;
			    pickRate.ItemsSource = pllRate;
			    pickRate.DisplayMemberPath = "code";
			    pickRate.SelectedItem = pllRate[0];
			    break;
		        case "resource":
			    pllResource = cl;
			    pickResource.ItemsSource = pllResource;
			    pickResource.DisplayMemberPath = "code";
			    pickResource.SelectedItem = pllResource[0];
			    break;
		        case "location":
			    pllLocation = cl;
			    pickLocation.ItemsSource = pllLocation;
			    pickLocation.DisplayMemberPath = "code";
			    pickLocation.SelectedItem = pllLocation[0];
			    break;
		        case "org":
			    pllOrg1 = cl;
			    pickOrg1.ItemsSource = pllOrg1;
			    pickOrg1.DisplayMemberPath = "code";
			    pickOrg1.SelectedItem = pllOrg1[0];
			    break;

		        }
		    }

		}
		catch (Exception ex)
		{
		    DisplayAlert("LoadPickers Error", ex.Message, "OK");
		}


	    }

}
