/*
 * Builds a list of dated requests in a grid and posts them in one batch to a web service. The
 * constructor sets up a REST client, the time pickers, a calendar running from today to one year
 * ahead, and grid columns bound to a RequestModel. It then calls LayoutForm synchronously, which
 * fetches a layout list and turns its entries for container "mobileRequestNew" and control
 * "pickType" into the type choices. Picking a calendar date turns the pickers, hours, type and
 * comments into a RequestItem in NewRequestItems, and the delete button removes the selected row.
 * Submitting posts every item and clears the list when the reply's id is below 4.
 */
using System;
using Microsoft.Maui.Networking;
using System.Net.Mail;
using Telerik.Maui.Controls;
using Telerik.Maui.Controls.Calendar;
using Telerik.Maui.Controls.Data;
using Telerik.Maui.Controls.DataGrid;

using Microsoft.Maui.Controls;


using Newtonsoft.Json;
using RestSharp;

namespace SelteDex.Pages;

public partial class RequestNew : ContentPage
{
    /// <summary>
    /// Copied from Global.Instance.iUserID in the constructor; AddNewRequest stamps it onto each
    /// new item as RequestUser.
    /// </summary>
    private long iUID;
    public long iUserID { get { return iUID; } set { iUID = value; } }

    /// <summary>
    /// Holds the whole deserialized layout list from LayoutForm, including entries for other
    /// containers and controls, not only the request types.
    /// </summary>
    List<LayoutDetails> fll;
    public List<LayoutDetails> formll { get { return fll; } set { fll = value; } }

    /// <summary>
    /// Rebuilt by LayoutForm only on a successful response; when offline or on a server error it
    /// stays null and the constructor skips preselecting a type.
    /// </summary>
    private List<RequestType> plTypes;
    public List<RequestType> pllTypes { get { return plTypes; } set { plTypes = value; } }

    /// <summary>
    /// Shared by LayoutForm and SubmitRequestClicked; each request made through it times out after
    /// 30 seconds.
    /// </summary>
    protected RestSharp.RestClient _swmClient;


    public BindableProperty BackgroundColor { get; }
    public BindableProperty TextColor { get; }
    public BindableProperty BorderThickness { get; }
    public BindableProperty BorderColor { get; }

    /// <summary>
    /// InitializeComponent must come first because every named control used below is created there.
    /// LayoutForm must run before pickType.ItemsSource is assigned, since it fills pllTypes. The
    /// catch rethrows, so any failure here reaches whatever code creates the page.
    /// </summary>
    public RequestNew()
	{
		InitializeComponent();
        try
        {



            RestSharp.RestClientOptions options = new RestSharp.RestClientOptions();
            options.Timeout = TimeSpan.FromSeconds(30);
            _swmClient = new RestSharp.RestClient(options);
            iUserID = Global.Instance.iUserID;
            this.Padding = new Thickness(10, 5, 10, 5);
            Color color = Utilities.FormSettings.FormTextColor();

            // Both pickers start at midnight. If the hours box is also left empty, the span is
            // zero, so the first calendar tap writes "0" into the hours box and shows the "Must
            // enter in Hours value" alert.
            tpLocalStart.Time = TimeSpan.Parse("00:00:00");
            tpLocalFinish.Time = TimeSpan.Parse("00:00:00");

            // pickType gets its own RequestTypeModel, which LayoutForm adds each type to. The
            // choices actually shown come from ItemsSource, which is set to pllTypes further down.
            pickType.BindingContext = new RequestTypeModel();
            txtHours.Text = "";
            txtComments.Text = "";

            btnSubmitRequest.Clicked += SubmitRequestClicked;

            // Each change of calendar selection adds one entry, so tapping a date is the add
            // action itself.
            RequestCalendar.SelectionChanged += AddNewRequest;
            RequestCalendar.DisplayMode = CalendarDisplayMode.Month;
            RequestCalendar.MinDate = DateTime.Today;
            RequestCalendar.MaxDate = RequestCalendar.MinDate.AddYears(1);

            Style columnHeaderAppearance = new Style(typeof(DataGridColumnHeaderAppearance));
            columnHeaderAppearance.Setters.Add(new Setter { Property = BackgroundColor, Value = Utilities.FormSettings.BarBackgroundColorProperty() });
            columnHeaderAppearance.Setters.Add(new Setter { Property = TextColor, Value = Utilities.FormSettings.BarTextColorProperty() });

            Style borderAppearance = new Style(typeof(DataGridBorderAppearance));
            borderAppearance.Setters.Add(new Setter
            {
                Property = BorderThickness,
                Value = new Thickness(0),
            });
            borderAppearance.Setters.Add(new Setter { Property = BorderColor, Value = Utilities.FormSettings.BarBackgroundColorProperty() });

            Style cellAppearance = new Style(typeof(DataGridTextCellAppearance));
            cellAppearance.Setters.Add(new Setter { Property = TextColor, Value = color });

            btnDeleteRequest.Clicked += DeleteNewRequest;

            // Each PropertyName must match a RequestItem property. The Type column shows the
            // stored type code, not its description, and cannot be edited; Date uses the long date
            // pattern and Start/Finish a 12-hour clock.
            DataGridComboBoxColumn Column1 = new DataGridComboBoxColumn() { HeaderText = "Type", PropertyName = "RequestType", Name = "colType", IsVisible = true, CanUserEdit = false };
            grdRequests.Columns.Add(Column1);

            grdRequests.Columns.Add(new DataGridTextColumn() { HeaderText = "Hours", PropertyName = "RequestHours", Name = "colHours", IsVisible = true, CanUserFilter = false });
            grdRequests.Columns.Add(new DataGridDateColumn() { HeaderText = "Date", PropertyName = "RequestDate", Name = "colDate", IsVisible = true,CellContentFormat = "{0:D}", CanUserFilter = false });
            grdRequests.Columns.Add(new DataGridTimeColumn() { HeaderText = "Start", PropertyName = "RequestStarttime", Name = "colStart", IsVisible = true, CellContentFormat = "{0:h:mm tt}", CanUserFilter = false });
            grdRequests.Columns.Add(new DataGridTimeColumn() { HeaderText = "Finish", PropertyName = "RequestEndtime", Name = "colFinish", IsVisible = true,CellContentFormat = "{0:h:mm tt}", CanUserFilter = false });
            grdRequests.Columns.Add(new DataGridTextColumn() { HeaderText = "Comments", PropertyName = "RequestComments", Name = "colComments", IsVisible = true, CanUserFilter = false});

            // The grid inherits this page-level RequestModel. AddNewRequest, DeleteNewRequest and
            // SubmitRequestClicked all reach it through grdRequests.BindingContext.
            this.BindingContext = new RequestModel();
            grdRequests.SetBinding(RadDataGrid.ItemsSourceProperty, new Binding("NewRequestItems"));
            // A two-way binding keeps RequestItemSelected in step with the grid's selected row,
            // which DeleteNewRequest relies on.
            grdRequests.SetBinding(RadDataGrid.SelectedItemProperty, new Binding("RequestItemSelected", BindingMode.TwoWay));

            grdRequests.UserEditMode = DataGridUserEditMode.Cell;
            grdRequests.SelectionMode = DataGridSelectionMode.Single;
            grdRequests.SelectionUnit = DataGridSelectionUnit.Row;
            // Rows are shown by date ascending, whatever order the dates were tapped in.
            grdRequests.SortDescriptors.Add(new PropertySortDescriptor { PropertyName = "RequestDate", SortOrder = SortOrder.Ascending });
            LayoutForm();
            pickType.ItemsSource = pllTypes;
            pickType.DisplayMemberPath = "descrip";
            // Preselecting the first type lets AddNewRequest read a selected item without the user
            // touching the picker.
            if (pllTypes != null && pllTypes.Count > 0)
                pickType.SelectedItem = pllTypes[0];
        }
        catch (Exception)
        {
            throw;
        }

    }

    /// <summary>
    /// Combines the chosen day with the picker times. Example: start 22:00 and finish 06:00 give an
    /// end earlier than the start, so the end moves to the next day and an empty hours box is
    /// filled with 8. Any exception, including non-numeric hours text, is shown as an alert and
    /// nothing is added.
    /// </summary>
    private void AddNewRequest(object? sender, EventArgs e)
    {
        try
        {
            RadCalendar cal = sender as RadCalendar;

            DateTime dtLStart, dtLEnd;
            dtLStart = cal.SelectedDate.Value.Date;
            dtLStart = dtLStart.Add(tpLocalStart.Time.Value);
            // Round-tripping through an "MM/dd/yyyy hh:mm tt" string drops seconds and fractions;
            // both ways use the invariant culture, so a day-first culture or one without AM/PM
            // designators reads the same date and time back.
            string strDT = dtLStart.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            dtLStart = Convert.ToDateTime(strDT, System.Globalization.CultureInfo.InvariantCulture);

            dtLEnd = cal.SelectedDate.Value.Date;
            dtLEnd = dtLEnd.Add(tpLocalFinish.Time.Value);
            strDT = dtLEnd.ToString("MM/dd/yyyy hh:mm tt", System.Globalization.CultureInfo.InvariantCulture);
            dtLEnd = Convert.ToDateTime(strDT, System.Globalization.CultureInfo.InvariantCulture);

            // Handles a finish time that falls after midnight; equal times are left as a
            // zero-length span.
            if (dtLEnd < dtLStart)
            {
                dtLEnd = dtLEnd.AddDays(1);
            }

            dtLStart.ToUniversalTime();
            dtLEnd.ToUniversalTime();
            double dblHours;
            // With an empty box, hours come from the span and are written back, so later taps
            // reuse that value until the box is cleared. With text present, the typed hours
            // override the finish picker: start 09:00 with "4.5" gives an end of 13:30.
            if(txtHours.Text == "")
            {
                dblHours = (dtLEnd - dtLStart).TotalSeconds/3600;
                txtHours.Text = dblHours.ToString();
            }
            else
            {
                dblHours = Convert.ToDouble(txtHours.Text);
                dtLEnd = dtLStart.AddHours(dblHours);
            }
            // A zero hours value stops the add before any item is built, whether it was computed
            // or typed.
            if(dblHours == 0)
            {
                DisplayAlert("Hours", "Must enter in Hours value.", "OK");
                return;
            }
            RequestType rt = new RequestType();
            // With no type selected this is null, and reading rt.code below throws, which the
            // catch reports as an alert.
            rt = (RequestType)pickType.SelectedItem;


            // Every new entry gets RequestID 0. Hours are stored as the text in the box, and the
            // date is the calendar value without the picker times.
            RequestItem newRequest = new RequestItem
            {
                RequestID = 0,
                RequestUser = this.iUserID,
                RequestType = rt.code,
                RequestHours = txtHours.Text,
                RequestDate = cal.SelectedDate.Value,
                RequestStarttime = dtLStart,
                RequestEndtime = dtLEnd,
                RequestComments = txtComments.Text
            };

            (grdRequests.BindingContext as RequestModel).NewRequestItems.Add(newRequest);
        }
        catch (Exception ex)
        {
            DisplayAlert("Add New Request", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Removes the row bound to RequestItemSelected. When no row is selected it shows a prompt and
    /// leaves the list unchanged.
    /// </summary>
    private void DeleteNewRequest(object? sender, EventArgs e)
    {
        try
        {
            RequestModel rm = grdRequests.BindingContext as RequestModel;
            if (rm.RequestItemSelected == null)
            {
                DisplayAlert("New Requests", "Please select a Request Entry to delete.", "OK");
                return;
            }
            (grdRequests.BindingContext as RequestModel).NewRequestItems.Remove(rm.RequestItemSelected);
        }
        catch (Exception ex)
        {
            DisplayAlert("Delete New Request", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Runs as an async void event handler. Both buttons are hidden while it runs so the batch
    /// cannot be sent twice or edited mid-send, and the finally block shows them again on every
    /// path.
    /// </summary>
    private async void SubmitRequestClicked(object? sender, EventArgs e)
    {
        try
        {
            this.IsBusy = true;
            btnSubmitRequest.IsVisible = false;
            btnDeleteRequest.IsVisible = false;

            await Utilities.FormSettings.Sleep(1000);

            // With MicrosoftDateFormat, each DateTime is serialized on its own into a complete
            // JSON string literal, quotes included, and that text is then sent as a string field
            // of RequestDetails.
            var timeZone = new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat };
            RequestModel rm = grdRequests.BindingContext as RequestModel;
            List<RequestDetails> lrds = new List<RequestDetails>();
            RequestDetails rd = new RequestDetails();
            // An empty list still produces a post with an empty Items list.
            foreach (RequestItem ri in rm.NewRequestItems)
            {
                string sDate = JsonConvert.SerializeObject(ri.RequestDate, timeZone);
                string eStart = JsonConvert.SerializeObject(ri.RequestStarttime, timeZone);
                string eEnd = JsonConvert.SerializeObject(ri.RequestEndtime, timeZone);
                rd = new RequestDetails
                {
                    ReqId = ri.RequestID,
                    User = ri.RequestUser,
                    Type = ri.RequestType,
                    Hours = ri.RequestHours,
                    Date = sDate,
                    Starttime = eStart,
                    Endtime = eEnd,
                    Comments = ri.RequestComments
                };
                lrds.Add(rd);
            }
            NewRequests nr = new NewRequests
            {
                Items = lrds
            };
            // When there is no internet access nothing is sent and the entries stay in the grid
            // for a later try.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var req = new RestSharp.RestRequest(Utilities.SMServices.SMURL + "/submitrequests");
                req.Method = RestSharp.Method.Post;
                req.RequestFormat = RestSharp.DataFormat.Json;
                req.AddJsonBody(nr);

                var _response = await _swmClient.ExecuteAsync(req);
                // A failed HTTP status is shown to the user and the entries stay so they can be
                // resent; the finally block restores the buttons.
                if (!_response.IsSuccessful)
                {
                    var sError = _response.Content;
                    await DisplayAlert("Sonic Mobile", "Server Error. Status: " + _response.StatusCode + "-" + _response.StatusDescription, "OK");
                }
                else
                {

                    // The reply must contain "id" and "errorMessage". If a key is missing, the
                    // ToString call throws and the outer catch shows the error, leaving the list
                    // intact.
                    var ress = Newtonsoft.Json.Linq.JObject.Parse(@_response.Content);
                    ReturnIDError rie = new ReturnIDError();
                    rie.id = Convert.ToInt64(ress["id"].ToString());
                   
                    rie.errorMessage = Convert.ToString(ress["errorMessage"].ToString());


                    string message = rie.errorMessage;
                    // For ids 1 and 3 a success line is appended to the server's message, and for
                    // 4 an error line; any other id shows the server's message alone.
                    switch (rie.id)
                    {
                        case 1:
                        case 3:
                            message += System.Environment.NewLine + "Requests submitted, please notify your manager.";
                            break;
                        case 4:
                            message += System.Environment.NewLine + "Error submitting Requests, please notify your manager.";
                            break;
                        default:
                            break;

                    }



                    btnSubmitRequest.IsVisible = true;
                    btnDeleteRequest.IsVisible = true;
                    this.IsBusy = false;
                    await DisplayAlert("Sonic Mobile", message, "OK");
                    // Ids below 4, including 0, 2 and negative values, clear the list. Ids of 4
                    // and above keep the entries so they can be resent.
                    if (rie.id < 4)
                    {
                        (grdRequests.BindingContext as RequestModel).NewRequestItems.Clear();
                    }
                }
            }
            else
            {
                this.IsBusy = false;
                await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
            }
        }
        catch (Exception ex)
        {
            this.IsBusy = false;
            await DisplayAlert("SubmitReqeustClicked Error", ex.Message, "OK");
        }
        finally
        {
            btnSubmitRequest.IsVisible = true;
            btnDeleteRequest.IsVisible = true;
            this.IsBusy = false;
        }

    }

    /// <summary>
    /// Blocks on the HTTP call with GetResult, so the page constructor waits up to the client's
    /// 30-second timeout. The controls are shown first and hidden again on a server error or when
    /// offline.
    /// </summary>
    private void LayoutForm()
    {
        try
        {
            ControlsVisable(true);

            this.IsBusy = true;
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var req = new RestSharp.RestRequest(Utilities.SMServices.SMURL + "/getlayoutform/{formname}");
                req.Method = RestSharp.Method.Get;
                req.RequestFormat = RestSharp.DataFormat.Json;
                // Fills the {formname} segment of the URL with a fixed form name.
                req.AddUrlSegment("formname", "SonicWebMobile");

                var _response = _swmClient.ExecuteAsync(req).GetAwaiter().GetResult();
                if (!_response.IsSuccessful)
                {
                    var sError = _response.Content;
                    ControlsVisable(false);
                    DisplayAlert("LayoutForm Error", "Server Error. Status: " + _response.StatusCode + "-" + _response.StatusDescription, "OK");
                }
                else
                {
                    FormLayoutList fl = Newtonsoft.Json.JsonConvert.DeserializeObject<FormLayoutList>(_response.Content);
                    // The outer object carries the layout list as a JSON string in
                    // getlayoutformResult, so that string is deserialized a second time into
                    // LayoutDetails.
                    List<LayoutDetails> lldl = Newtonsoft.Json.JsonConvert.DeserializeObject<List<LayoutDetails>>(fl.getlayoutformResult);

                    RequestType newtype = new RequestType();
                    pllTypes = new List<RequestType>();

                    formll = lldl;
                    foreach (var ldl in formll)
                    {
                        // Only the pickType entries of the mobileRequestNew container become
                        // types: their value becomes the code sent with requests, and their key
                        // becomes descrip, the text the picker shows.
                        if(ldl.container == "mobileRequestNew")
                        {
                            if (ldl.control == "pickType")
                            {
                                newtype = new RequestType();
                                newtype.code = ldl.value;
                                newtype.descrip = ldl.key;

                                (pickType.BindingContext as RequestTypeModel).RequestTypes.Add(newtype);
                                pllTypes.Add(newtype);
                                


                            }
                        }
                    }
                }
            }
            else
            {
                ControlsVisable(false);
                this.IsBusy = false;
                DisplayAlert("LayoutForm Error", "No Reponse from Server, please check your network connection and try again.", "OK");

            }
            return;

        }
        catch (Exception ex)
        {
            this.IsBusy = false;
            DisplayAlert("LayoutForm Error", ex.Message, "OK");
            return;
        }
        finally
        {
            this.IsBusy = false;

        }
    }

    /// <summary>
    /// Shows or hides every input control, the calendar, the grid and both buttons together.
    /// LayoutForm passes false when the type list cannot be loaded.
    /// </summary>
    private void ControlsVisable(bool bVisable)
    {
        try
        {
            pickType.IsVisible = bVisable;
            lblStart.IsVisible = bVisable;
            tpLocalStart.IsVisible = bVisable;
            lblFinish.IsVisible = bVisable;
            tpLocalFinish.IsVisible = bVisable;
            lblHours.IsVisible = bVisable;
            txtHours.IsVisible = bVisable;
            lblComments.IsVisible = bVisable;
            txtComments.IsVisible = bVisable;
            pickType.IsVisible = bVisable;
            RequestCalendar.IsVisible = bVisable;
            grdRequests.IsVisible = bVisable;
            btnDeleteRequest.IsVisible = bVisable;
            btnSubmitRequest.IsVisible = bVisable;

        }
        catch (Exception ex)
        {
            DisplayAlert("Controls Visable", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Passes BeginEdit straight to the grid's default handling. Its Id tells the grid which
    /// command this object stands for.
    /// </summary>
    public class BeginEditCommand : DataGridCommand
    {
        public BeginEditCommand()
        {
            this.Id = DataGridCommandId.BeginEdit;
        }

        public override void Execute(object parameter)
        {
            var context = (EditContext)parameter;
            this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.BeginEdit, parameter);
        }

        /// <summary>
        /// Same pattern as BeginEditCommand, passing CommitEdit to the grid's default handling.
        /// </summary>
        public class CommitEditCommand : DataGridCommand
        {
            public CommitEditCommand()
            {
                this.Id = DataGridCommandId.CommitEdit;
            }

            public override void Execute(object parameter)
            {
                var context = (EditContext)parameter;
                this.Owner.CommandService.ExecuteDefaultCommand(DataGridCommandId.CommitEdit, parameter);
            }
        }
    }

}

/// <summary>
/// Holds the type list behind pickType's binding context.
/// </summary>
public class RequestTypeModel
{
    public List<RequestType> RequestTypes { get; set; }

    public RequestTypeModel()
    {
        // The list starts empty rather than null, so LayoutForm can add to it without a check.
        RequestTypes = new List<RequestType>();
    }
}
