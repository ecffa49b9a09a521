/*
 * Shows a user's pending requests in an editable Telerik grid and lets the user reload, delete or
 * resubmit them through a REST service. The constructor builds one shared RestClient, the grid
 * columns and a RequestModel as binding context, then calls LoadPendingRequests, which fetches
 * rows for iUserID and replaces the model's NewRequestItems. The grid's selection is bound two-way
 * to RequestItemSelected, which DeletePendingRequest reads to pick the row to remove.
 * UpdateRequestClicked posts every row in NewRequestItems back, with dates written in the same
 * Microsoft JSON date format that loading reads.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using Telerik.Maui.Controls.DataGrid;

// HINT: https://www.telerik.com/maui-ui/documentation/knowledge-base/data-grid-refreshview

namespace SelteDex.Pages
{
    public partial class RequestPending : ContentPage
    {
        public RequestPending()
        {
            InitializeComponent();

            try
            {
				// The certificate callback accepts a server certificate only when sslPolicyErrors
				// is None.
				var restOptions = new RestClientOptions
				{
					RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == System.Net.Security.SslPolicyErrors.None,
					// ref: https://stackoverflow.com/questions/60385109/restsharp-timeout-not-working
					// ref: https://stackoverflow.com/questions/3354946/how-to-set-timeout-with-restsharp
					// Switching to Long Running Async Rest Calls - https://www.slingacademy.com/article/using-restsharp-with-asyncawait-in-c/ & https://stackoverflow.com/questions/5238418/http-request-timeout-vs-connection-timeout
					// Setting to 30 seconds as that is what the Debug Request needs to process.
					Timeout = TimeSpan.FromSeconds(30)
				};

                // This one client is reused by the load, delete and update calls.
                _swmClient = new RestClient(restOptions);

            // The user ID is read once here, so later loads keep using this value unless iUserID
            // is set again.
            iUserID = Global.Instance.iUserID;

            this.Padding = Utilities.FormSettings.FormStatusBarPadding();
            var FormTextColor = Utilities.FormSettings.FormTextColor();

            // Pulling the refresh view reloads the list from the server through
            // LoadPendingRequests.
            var RefreshViewCommand = new Command(() =>
            {
                refreshView.IsRefreshing = true;
                LoadPendingRequests();
                refreshView.IsRefreshing = false;
            }
            );

            refreshView.Command = RefreshViewCommand;

            btnUpdateRequest.Clicked += UpdateRequestClicked;

            // Every column below takes this header style, so the headers use the bar colors from
            // FormSettings.
            var ColumnHeaderStyle = new Style(typeof(DataGridColumnHeaderAppearance))
            {
                Setters = {
					new Setter { Property = BackgroundColor, Value = Utilities.FormSettings.BarBackgroundColorProperty() },
					new Setter { Property = TextColor, Value = Utilities.FormSettings.BarTextColorProperty() },
				}
            };

            var grdStyle = new Style(typeof(DataGridBorderAppearance))
            {
                Setters = {
					new Setter { Property = BorderThickness, Value = new Thickness(0) },
					new Setter { Property = BorderColor, Value = Utilities.FormSettings.BarBackgroundColorProperty() }
				}
            };

            var TextColumnAppearanceStyle = new Style(typeof(DataGridTextCellAppearance))
            {
                Setters = {
					new Setter { Property = TextColor, Value = FormTextColor }
				}
            };

            btnDeleteRequest.Clicked += DeletePendingRequest;

            // Type is the only column with CanUserEdit false; the others stay editable under the
            // cell edit mode set below, and edits land in the bound RequestItem objects that
            // UpdateRequestClicked sends.
            DataGridComboBoxColumn grdType = new()
            {
                HeaderText = "Type",
                PropertyName = "RequestType",
                Name = "colType",
                IsVisible = true,
                HeaderStyle = ColumnHeaderStyle,
                CanUserEdit = false,
            };

            grdPendingRequests.Columns.Add(grdType);

            DataGridTextColumn grdHours = new()
            {
                HeaderText = "Hours",
                PropertyName = "RequestHours",
                Name = "colHours",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = ColumnHeaderStyle,
            };

            // Add the additional columns to your RadDataGrid
            grdPendingRequests.Columns.Add(grdHours);

            // {0:D} shows the long date pattern of the current culture.
            DataGridDateColumn grdDate = new()
            {
                HeaderText = "Date",
                PropertyName = "RequestDate",
                Name = "colDate",
                IsVisible = true,
                CellContentFormat = "{0:D}",
                CanUserFilter = false,
                HeaderStyle = ColumnHeaderStyle,
            };

            grdPendingRequests.Columns.Add(grdDate);

            // {0:h:mm tt} shows a 12-hour time, so a time of 14:05 appears as 2:05 PM under an
            // English culture.
            DataGridTimeColumn grdStart = new()
            {
                HeaderText = "Start",
                PropertyName = "RequestStarttime",
                Name = "colStart",
                IsVisible = true,
                CellContentFormat = "{0:h:mm tt}",
                CanUserFilter = false,
                HeaderStyle = ColumnHeaderStyle,
            };

            grdPendingRequests.Columns.Add(grdStart);

            DataGridTimeColumn grdFinish = new()
            {
                HeaderText = "Finish",
                PropertyName = "RequestEndtime",
                Name = "colFinish",
                IsVisible = true,
                CellContentFormat = "{0:h:mm tt}",
                CanUserFilter = false,
                HeaderStyle = ColumnHeaderStyle,
            };

            grdPendingRequests.Columns.Add(grdFinish);

            DataGridTextColumn grdComments = new()
            {
                HeaderText = "Comments",
                PropertyName = "RequestComments",
                Name = "colComments",
                IsVisible = true,
                CanUserFilter = false,
                HeaderStyle = ColumnHeaderStyle
            };

            grdPendingRequests.Columns.Add(grdComments);

            // The model must be set before LoadPendingRequests runs, because the load and both
            // button handlers cast BindingContext to RequestModel and use its NewRequestItems
            // collection.
            BindingContext = new RequestModel();
            grdPendingRequests.SetBinding(Telerik.Maui.Controls.RadDataGrid.ItemsSourceProperty, "NewRequestItems");
            // Two-way binding copies the tapped row into RequestItemSelected, which
            // DeletePendingRequest reads.
            grdPendingRequests.SetBinding(Telerik.Maui.Controls.RadDataGrid.SelectedItemProperty, "RequestItemSelected", BindingMode.TwoWay);

            // These commands let the grid start and commit cell edits.
            grdPendingRequests.Commands.Add(new BeginEditCommand());
            grdPendingRequests.Commands.Add(new CommitEditCommand());

            grdPendingRequests.UserEditMode = DataGridUserEditMode.Cell;
            grdPendingRequests.SelectionMode = DataGridSelectionMode.Single;
            // Single row selection means RequestItemSelected holds at most one item.
            grdPendingRequests.SelectionUnit = DataGridSelectionUnit.Row;

            // Initial Sort
            grdPendingRequests.SortDescriptors.Add(
                new Telerik.Maui.Controls.Data.PropertySortDescriptor { PropertyName = "RequestDate", SortOrder = Telerik.Maui.Controls.Data.SortOrder.Ascending }
            );

            // LoadPendingRequests is async void, so the constructor returns before the rows
            // arrive.
            LoadPendingRequests();
            }
            catch (Exception)
            {
                throw;
            }
        }

		/// <summary>
		/// Backing field for iUserID, the value placed in the pending-requests URL.
		/// </summary>
		private long iUID;
		private bool bRefresh;

		public long iUserID { get { return iUID; } set { iUID = value; } }
		public RequestModel rmPending { get; set; }
		public bool bRefreshPendingRequests { get { return bRefresh; } set { bRefresh = value; } }

		public new BindableProperty BackgroundColor { get; }
		public BindableProperty TextColor { get; }
		public BindableProperty BorderThickness { get; }
		public BindableProperty BorderColor { get; }

		protected RestClient? _swmClient;

		/// <summary>
		/// Fetches the user's pending requests and rebuilds NewRequestItems from them. The response
		/// is JSON whose getpendingrequestsResult field is itself a JSON string holding the list,
		/// so it is parsed twice; each date or time field is again a JSON string in Microsoft date
		/// format, such as "\/Date(ms)\/", parsed a third time into a DateTime. Exceptions are
		/// caught and shown in an alert rather than thrown.
		/// </summary>
		private async void LoadPendingRequests()
		{
			try
			{
				var serializerSettings = new JsonSerializerSettings
				{
					// ref: https://www.newtonsoft.com/json/help/html/DateFormatHandlingMicrosoft.htm
					DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
				};

				await Utilities.FormSettings.Sleep(1000);

				// Without internet access the existing rows are left as they were and only an
				// alert is shown.
				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					// AddUrlSegment below fills the {user} placeholder with iUserID.
					RestRequest jsonRequest = new(SelteDex.Utilities.SMServices.SMURL + "/getpendingrequests/{user}", Method.Get);
					jsonRequest.RequestFormat = DataFormat.Json;
					jsonRequest.AddUrlSegment("user", iUserID);

					var jsonResponse = await _swmClient.ExecuteAsync(jsonRequest);

					if (!jsonResponse.IsSuccessful)
					{
						// A failed HTTP call empties the grid, so no old rows show as current, and
						// tells the user.
						((BindingContext as RequestModel).NewRequestItems).Clear();
						await DisplayAlert("Sonic Mobile", "Server Error. Status: " + jsonResponse.StatusCode + "-" + jsonResponse.StatusDescription, "OK");
						return;
					}

					var jsonContent = JsonConvert.DeserializeObject<PendingRequestList>(jsonResponse.Content);

					// The inner string is deserialized on its own; a null or malformed value
					// throws and ends in the catch alert.
					List<RequestDetails> lstPending = JsonConvert.DeserializeObject<List<RequestDetails>>(jsonContent.getpendingrequestsResult);

					var newItem = new RequestItem();
	            
					((BindingContext as RequestModel).NewRequestItems).Clear();

					// The collection is cleared before this loop, so a reload replaces rows rather
					// than adding to them, and an empty list leaves the grid empty.
					foreach (var pndreq in lstPending)
					{
						// Each row gets its own RequestItem; reusing one object would make every
						// grid row point at the same item.
						newItem = new RequestItem();
						newItem.RequestID = pndreq.ReqId;
						newItem.RequestUser = pndreq.User;

						// Convert.ToDateTime turns the object Json.NET returns for the Microsoft
						// date string into the DateTime the column binds to.
						DateTime frmteDate = Convert.ToDateTime(JsonConvert.DeserializeObject(pndreq.Date, serializerSettings));
						newItem.RequestDate = frmteDate;

						DateTime frmteStart = Convert.ToDateTime(JsonConvert.DeserializeObject(pndreq.Starttime, serializerSettings));
						newItem.RequestStarttime = frmteStart;

						DateTime frmteEnd = Convert.ToDateTime(JsonConvert.DeserializeObject(pndreq.Endtime, serializerSettings));
						newItem.RequestEndtime = frmteEnd;
						newItem.RequestType = pndreq.Type;
						newItem.RequestHours = pndreq.Hours;
						newItem.RequestComments = pndreq.Comments;

						((BindingContext as RequestModel).NewRequestItems).Add(newItem);
					}
				}
				else
				{
					await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
				}
			}
			catch(Exception ex)
			{
                await DisplayAlert("LoadPendingRequests Error", ex.Message, "OK");
			}
		}

		/// <summary>
		/// Deletes the selected row on the server, then removes it from NewRequestItems without
		/// reloading. Both buttons are hidden and IsBusy set while the call runs; the finally block
		/// shows them again on every exit path, including the early returns.
		/// </summary>
		private async void DeletePendingRequest(object sender, EventArgs e)
		{
			try
			{
				var rm = this.BindingContext as RequestModel;

				// HINT: Make sure an entry has been selected
				if (rm.RequestItemSelected == null)
				{
					await DisplayAlert("Pending Requests", "Please select a Pending Request Entry to delete.", "OK");
					return;
				}

				btnDeleteRequest.IsVisible = false;
               	btnUpdateRequest.IsVisible = false;
				IsBusy = true;

				await Utilities.FormSettings.Sleep(1000);

				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{
					
					// The delete is sent as a GET with the selected RequestID placed in the
					// {requestid} segment.
					RestRequest jsonRequest = new(SelteDex.Utilities.SMServices.SMURL + "/deletependingrequest/{requestid}", Method.Get);
					jsonRequest.RequestFormat = DataFormat.Json;
					jsonRequest.AddUrlSegment("requestid", rm.RequestItemSelected.RequestID);
					
					var jsonResponse = await _swmClient.ExecuteAsync(jsonRequest);

					if (!jsonResponse.IsSuccessful)
					{
						// A failed HTTP call is shown in an alert. The finally block still
						// restores the buttons and clears IsBusy.
						await DisplayAlert("Sonic Mobile", "Server Error. Status: " + jsonResponse.StatusCode + "-" + jsonResponse.StatusDescription, "OK");
						return;
					}

					var jsonContent = jsonResponse.Content;

					//HINT:
					// https://stackoverflow.com/questions/61676631/how-to-check-if-method-doesnt-have-return-value-restsharpmethods-net-core

					var jsonResult = JObject.Parse(jsonContent);

					// A missing field gives null here, which Convert.ToString turns into an empty
					// string.
					string dreturnValue = Convert.ToString(jsonResult["deletependingrequestResult"]);

					// IsBusy is cleared before the alert, so the busy indicator is gone while the
					// user reads it.
					IsBusy = false;

					// An empty result counts as success; any other text is treated as the server's
					// error message and shown below.
					if (dreturnValue == "")
					{
						await DisplayAlert("Sonic Mobile", "Entry Deleted Successfully.", "OK");

                        // Remove the selected item from the source list
                        (BindingContext as RequestModel).NewRequestItems.Remove(rm.RequestItemSelected);
						return;
					}

					await DisplayAlert("Sonic Mobile", "Error - " + dreturnValue, "OK");
					return;
				}
				else
				{
					IsBusy = false;
					await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
				}
			}
			catch (Exception ex)
			{
                IsBusy = false;
                await DisplayAlert("DeletePendingRequest", ex.Message, "OK");
			}
			finally
			{
				IsBusy = false;
				btnDeleteRequest.IsVisible = true;
				btnUpdateRequest.IsVisible = true;
			}
		}

		/// <summary>
		/// Sends every row in NewRequestItems, not only edited ones, to the submitrequests endpoint
		/// as one NewRequests body. Each row's date and times are serialized to Microsoft-format
		/// JSON strings, the same shape LoadPendingRequests parses. Buttons are hidden during the
		/// call and restored in finally.
		/// </summary>
		private async void UpdateRequestClicked(object sender, System.EventArgs e)
		{
			try
			{
				btnDeleteRequest.IsVisible = false;
               	btnUpdateRequest.IsVisible = false;
				IsBusy = true;

				await Utilities.FormSettings.Sleep(1000);

				var serializerSettings = new JsonSerializerSettings
				{
					// ref: https://www.newtonsoft.com/json/help/html/DateFormatHandlingMicrosoft.htm
					DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
				};

				var rm = this.BindingContext as RequestModel;

				// HINT: https://stackoverflow.com/questions/39770292/how-to-access-c-sharp-object-properties-in-a-list-of-object
				List<RequestDetails> lstReturn = new List<RequestDetails>();
				RequestDetails sngReturn = new RequestDetails();
				// With an empty collection the loop adds nothing and an empty Items list is still
				// posted.
				foreach (var dr in rm.NewRequestItems)
				{
						string rday = JsonConvert.SerializeObject(dr.RequestDate, serializerSettings);
						string rstart = JsonConvert.SerializeObject(dr.RequestStarttime, serializerSettings);
						string rend = JsonConvert.SerializeObject(dr.RequestEndtime, serializerSettings);

						// A fresh RequestDetails per row, so each list entry is its own object.
						sngReturn = new RequestDetails();

						sngReturn.ReqId = dr.RequestID;
						sngReturn.User = dr.RequestUser;
						sngReturn.Type = dr.RequestType;
						sngReturn.Hours = dr.RequestHours;
						sngReturn.Date = rday;
						sngReturn.Starttime = rstart;
						sngReturn.Endtime = rend;
						sngReturn.Comments = dr.RequestComments;

						lstReturn.Add(sngReturn);
				}
				NewRequests newReturn = new NewRequests {Items = lstReturn};

				if (Connectivity.NetworkAccess == NetworkAccess.Internet)
				{

					RestRequest jsonRequest = new(SelteDex.Utilities.SMServices.SMURL + "/submitrequests", Method.Post);

					jsonRequest.RequestFormat = DataFormat.Json;

					jsonRequest.AddJsonBody(newReturn);
					var jsonResponse = await _swmClient.ExecuteAsync(jsonRequest);

					if (!jsonResponse.IsSuccessful)
					{
						await DisplayAlert("Sonic Mobile", "Server Error. Status: " + jsonResponse.StatusCode + "-" + jsonResponse.StatusDescription, "OK");
						return;
					}

					var jsonContent = jsonResponse.Content;

					//HINT:
					// https://stackoverflow.com/questions/61676631/how-to-check-if-method-doesnt-have-return-value-restsharpmethods-net-core

					var jsonResult = JObject.Parse(jsonContent);

					ReturnIDError rstatus = new ReturnIDError();
					// The response must hold both id and errorMessage; if either is missing,
					// ToString on the null token throws and the catch shows the message.
					rstatus.id = Convert.ToInt64(jsonResult["id"].ToString());
					rstatus.errorMessage = Convert.ToString(jsonResult["errorMessage"].ToString());
				
					string strMessage = rstatus.errorMessage;
					// When id is 4, a line asking the user to notify their manager is appended;
					// otherwise the server's message is shown as is.
					if(rstatus.id == 4)
						{strMessage = strMessage + System.Environment.NewLine + "Error updating Requests, please notify your manager.";}

					IsBusy = false;

					await DisplayAlert("Sonic Mobile", strMessage, "OK");
					return;

				}
				else
				{
					IsBusy = false;
					await DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
				}
			}
			catch (Exception ex)
			{
                IsBusy = false;
                await DisplayAlert("UpdateRequestClicked Error", ex.Message, "OK");
			}
			finally
			{
				IsBusy = false;
				btnDeleteRequest.IsVisible = true;
				btnUpdateRequest.IsVisible = true;
			}
		}
       	
		/// <summary>
		/// Wrapper for the pending-requests response; its single property holds the request list as
		/// a JSON string, which LoadPendingRequests deserializes a second time.
		/// </summary>
		public class PendingRequestList
		{
			public string getpendingrequestsResult { get; set; }
		}
    }
}
