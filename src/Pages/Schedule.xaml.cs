/*
 * Loads the signed-in user's shifts and shows them as appointments in a Telerik scheduler. The
 * constructor creates one RestClient, calls LayoutForm to read form settings that position the
 * calendar, then calls LoadSchedule to fill it. Both methods get their data from the web service
 * when the device has internet, or from App.Database when offline mode is enabled, and otherwise
 * alert the user. Both block the calling thread on ExecuteAsync through GetAwaiter().GetResult().
 * OnAppearing reloads the schedule only after bRefreshEntries has been set to true.
 */
using Telerik.Maui.Controls.Scheduler;
using Microsoft.Maui.Layouts;
using Telerik.Maui.Controls.Scheduler.Commands;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using RestSharp;
using SelteDex.Utilities;
using Newtonsoft.Json.Linq;

namespace SelteDex.Pages;

public partial class Schedule : ContentPage
{
    /// <summary>
    /// LayoutForm and LoadSchedule share this client. It has no base URL, so each request carries
    /// the full address built from SMServices.SMURL.
    /// </summary>
    readonly RestClient _swmClient;
    private Int64 iUID;
    private bool bRefresh;
    /// <summary>
    /// These backing fields are static, so the last loaded rows and appointments are shared by
    /// every Schedule instance.
    /// </summary>
    static List<ScheduleRow> pls;
    static List<myAppointment> lma;
    private List<LayoutDetails> fll;

    public Schedule()
    {
        InitializeComponent();
        try
        {
            RestClientOptions options = new RestClientOptions
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            _swmClient = new RestClient(options: options);

            Title = Global.Instance.sMenuScheduleText;

            // The id is read once here, and LoadSchedule keeps using this value on every reload.
            iUserID = Global.Instance.iUserID;

            // Set the position padding for the title
            Padding = FormSettings.FormStatusBarPadding();
            IsBusy = true;
            FormSettings.FormTextColor();

            myCalendar.BackgroundColor = (Color)FormSettings.FormBackgroundColor();

            myCalendar.CurrentDate = DateTime.Today;
            // The alert uses the appointment's start date in long form as its title and its
            // Subject as its message. The returned task is not awaited.
            myCalendar.AppointmentTapped += (s, e) => DisplayAlert(e.Data.Appointment.Start.ToLongDateString(), e.Data.Appointment.Subject, "OK");
            myCalendar.CornerRadius = 10;

            // Layout runs before the schedule loads, so ScrollIntoView is applied while the
            // calendar is still empty.
            LayoutForm();

            // Clearing the flag before the first load stops the first OnAppearing from loading the
            // schedule a second time.
            bRefreshEntries = false;
            LoadSchedule();
            // Every scheduler dialog is cancelled, so appointments cannot be created or edited
            // from the calendar.
            myCalendar.DialogOpening += (s, e) =>
            {
                e.Cancel = true;
            };

            IsBusy = false;
        }
        catch (Exception)
        {
            // The exception is rethrown unchanged, so a failure in the constructor reaches
            // whatever code creates the page.
            throw;
        }

    }

    /// <summary>
    /// Cancels the dialog in the same way as the lambda in the constructor.
    /// </summary>
    private void OnDialogOpening(object? sender, SchedulerDialogOpeningEventArgs e)
    {
        e.Cancel = true;
    }

    public Int64 iUserID { get => iUID; set => iUID = value; }
    public bool bRefreshEntries { get => bRefresh; set => bRefresh = value; }
    /// <summary>
    /// These static accessors expose the last loaded rows and appointments outside the page.
    /// </summary>
    public static List<ScheduleRow> pllSchedule { get => pls; set => pls = value; }
    public static List<myAppointment> MySchedule { get => lma; set => lma = value; }
    public List<LayoutDetails> formll { get => fll; set => fll = value; }

    protected override void OnAppearing()
    {
        try
        {
            base.OnAppearing();

            if (bRefreshEntries)
            {
                IsBusy = true;
                // The calendar is emptied before reloading. If the load then fails and returns
                // early, the old shifts are not left on screen.
                myCalendar.AppointmentsSource = new List<myAppointment>();
                LoadSchedule();
                bRefreshEntries = false;
                IsBusy = false;
            }
        }
        catch (Exception ex)
        {
            // Errors are shown to the user instead of being thrown out of the lifecycle callback.
            DisplayAlert("onAppearing", ex.Message, "OK");
        }
    }

    void LoadSchedule()
    {
        try
        {
            // Each date field in a row is itself a small JSON value, such as a quoted ISO 8601
            // timestamp. These settings are used to parse it.
            var settings = new JsonSerializerSettings
            {
                DateFormatHandling = DateFormatHandling.IsoDateFormat
            };
            IsBusy = true;
            List<ScheduleRow> lsrow = new List<ScheduleRow>();

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // AddUrlSegment below replaces {user} with iUserID.
                var request = new RestRequest(SMServices.SMURL + "/getuserschedule/{user}");
                request.RequestFormat = RestSharp.DataFormat.Json;
                request.AddUrlSegment("user", iUserID);
                var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessful)
                {
                    // The response body wraps a string property that holds a second JSON document,
                    // so the rows are deserialized in two steps.
                    var list = JsonConvert.DeserializeObject<ScheduleList>(response.Content);
                    pllSchedule = JsonConvert.DeserializeObject<List<ScheduleRow>>(list.getuserscheduleResult);

                }
                else
                {
                    string err = response.Content;
                    DisplayAlert("LoadSchedule", "Server Error. Status: " + response.StatusCode.ToString() + "-" + response.StatusDescription, "OK");
                    return;
                }
            }
            else
            {
                if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                {
                    // from local DB
                    pllSchedule = App.Database.GetUserSchedule(iUserID);
                }
                else
                {
                    IsBusy = false;
                    DisplayAlert("SonicWebMobile", "No Reponse from Server, please check your network connection and try again.", "OK");
                    return;
                }

            }


            // A fresh list is built on each load, so appointments are never appended to an earlier
            // load's list.
            MySchedule = new List<myAppointment>();

            // Each path that reaches here has just filled pllSchedule; a failed load has already
            // told the user and returned, so no previous user's shifts are shown.
            foreach (var item in pllSchedule)
            {
                // Parsing a row that cannot be read throws an exception. The catch then shows its
                // message, and nothing from this load reaches the calendar.
                DateTime dDate = Convert.ToDateTime(JsonConvert.DeserializeObject(item.sDate, settings));

                myAppointment ma = new myAppointment();
                DateTime dSTime = Convert.ToDateTime(JsonConvert.DeserializeObject(item.sStart, settings));
                ma.Start = dSTime;

                DateTime dEtime = Convert.ToDateTime(JsonConvert.DeserializeObject(item.sEnd, settings));
                ma.End = dEtime;
                // A shift may come without a comment; the ToString call throws if sTimeCode is
                // null, and the whole load then falls into the catch below.
                ma.Detail = item.sComments?.ToString();
                ma.Subject = item.sTimeCode.ToString();
                // sColour is passed to FromArgb as a hex string. Rows with no colour get the fixed
                // fallback colour.
                if (item.sColour != null)
                {
                    ma.Color = Microsoft.Maui.Graphics.Color.FromArgb(item.sColour);
                }
                else
                {
                    ma.Color = Microsoft.Maui.Graphics.Color.FromArgb("2B547E");
                }

                MySchedule.Add(ma);
            }
            // The source is assigned only after every row has converted. A failure partway through
            // the loop therefore shows none of the new rows.
            this.myCalendar.AppointmentsSource = MySchedule;
            IsBusy = false;

            return;
        }
        catch (Exception ex)
        {
            // The finally block clears IsBusy again, so the page leaves the busy state on every
            // exit path.
            IsBusy = false;
            DisplayAlert("LoadSchedule", ex.Message, "OK");
            return;
        }
        finally
        {
            IsBusy = false;

        }
    }

    /// <summary>
    /// Matches the service envelope, in which the result arrives as a JSON string rather than as an
    /// array.
    /// </summary>
    public class ScheduleList
    {
        public string? getuserscheduleResult { get; set; }
    }

    /// <summary>
    /// The base members are overridden as plain auto-properties. LoadSchedule also fills two extra
    /// members, Color and Detail.
    /// </summary>
    public class myAppointment : Appointment
    {
        public override DateTime Start { get; set; }
        public override DateTime End { get; set; }
        public override string Subject { get; set; }

        public override bool IsAllDay { get; set; }

        public Color Color { get; set; }

        public string Detail { get; set; }

    }

    /// <summary>
    /// Today is checked first, so a Saturday or Sunday that is today gets the today style. Other
    /// weekend days get the weekend style, and the rest get the normal style.
    /// </summary>
    public class CustomDayStyleSelector : DayStyleSelector
    {
        Style customNormalStyle;
        Style customTodayStyle;

        Style weekendLabelStyle;

        /// <summary>
        /// Returns null for any case whose style property was never assigned.
        /// </summary>
        public override Style SelectStyle(object item, BindableObject bindable)
        {
            DateNode node = (DateNode)item;

            if (node.IsToday)
            {
                return this.customTodayStyle;
            }

            DateTime date = node.Date;

            DayOfWeek dayOfWeek = date.DayOfWeek;
            if (dayOfWeek == DayOfWeek.Saturday || dayOfWeek == DayOfWeek.Sunday)
            {
                return this.weekendLabelStyle;
            }

            return this.customNormalStyle;
        }

        public Style CustomNormalStyle
        {
            get
            {
                return this.customNormalStyle;
            }

            set
            {
                this.customNormalStyle = value;
                // BasedOn is chained to the selector's built-in label style, so the custom style
                // only needs to set what differs. Assigning null here throws when BasedOn is set.
                this.customNormalStyle.BasedOn = this.NormalLabelStyle;
            }
        }

        public Style CustomTodayStyle
        {
            get
            {
                return this.customTodayStyle;
            }

            set
            {
                this.customTodayStyle = value;
                // Today's custom style inherits from TodayLabelStyle rather than NormalLabelStyle.
                this.customTodayStyle.BasedOn = this.TodayLabelStyle;
            }
        }

        public Style WeekendLabelStyle
        {
            get
            {
                return this.weekendLabelStyle;
            }
            set
            {
                this.weekendLabelStyle = value;
                this.weekendLabelStyle.BasedOn = this.NormalLabelStyle;
            }
        }
    }

    private void LayoutForm()
    {
        try
        {
            ControlsVisable(true);

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var request = new RestRequest(SMServices.SMURL + "/getlayoutform/{formname}");
                request.RequestFormat = RestSharp.DataFormat.Json;
                // The layout is always requested for one fixed form name, the same name used for
                // the offline lookup.
                request.AddUrlSegment("formname", "SonicWebMobile");
                var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
                if (response.IsSuccessful)
                {


                    var list = JsonConvert.DeserializeObject<FormLayoutList>(response.Content);
                    List<LayoutDetails> vSetupColors = JsonConvert.DeserializeObject<List<LayoutDetails>>(list.getlayoutformResult);
                    formll = vSetupColors;
                }
                else
                {
                    string err = response.Content;
                    DisplayAlert("LayoutForm Error", "Server Error. Status: " + response.StatusCode.ToString() + "-" + response.StatusDescription, "OK");
                }
            }
            else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
            {
                // from local DB
                List<LayoutDetails> llitems = App.Database.LookupLayout("SonicWebMobile");

                formll = llitems;
            }
            else
            {
                // With no connection and no offline fallback, the calendar is hidden. formll keeps
                // its previous value, which is null on the first call, so the settings loop below
                // is skipped.
                IsBusy = false;
                ControlsVisable(false);
                DisplayAlert("Sonic Mobile", "Cannot configure form, no repsonse from Server, check your network connection and try again.", "OK");
            }

            // Only entries whose container is mobileSchedule and whose control is myCalendar are
            // applied.
            if (formll != null)
            {
                if (formll.Count > 0)
                {
                    foreach (var formitem in formll)
                    {
                        if (formitem.container == "mobileSchedule")
                        {
                            if (formitem.control == "myCalendar")
                            {
                                if (formitem.key == "WorkDayStartTime")
                                {
                                    // For example, the value "08:30" parses to 8 h 30 min, and the
                                    // calendar then scrolls so that 08:30 is in view. A value that
                                    // does not parse goes to the catch.
                                    TimeSpan tiStart = TimeSpan.Parse(formitem.value);
                                    DateTime today = DateTime.Today;
                                    today += tiStart;
                                    TimeOnly startTime = TimeOnly.FromTimeSpan(tiStart);

                                    myCalendar.ScrollIntoView(startTime);
                                }

                                if (formitem.key == "WorkDayEndTime")
                                {
                                    TimeSpan tiEnd = TimeSpan.Parse(formitem.value);
                                }

                            }
                        }
                    }
                }
            }

        }
        catch (Exception ex)
        {
            DisplayAlert("LayoutForm Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Sets the calendar's visibility. Any exception raised while doing so is swallowed.
    /// </summary>
    private void ControlsVisable(bool bVisable)
    {
        try
        {
            myCalendar.IsVisible = bVisable;
        }
        catch (Exception)
        {
        }
    }
}
