/*
 * A profile page where the signed-in user can change their password through a web service and set
 * the menu mode and colour theme kept in SMServices. The constructor builds a shared REST client,
 * applies colours from FormSettings and sets both switches from the stored settings. The
 * change-password handler checks the entries, posts them as JSON, reads an id and errorMessage
 * back, and treats id 0 as success. The two toggle handlers write the new setting and ask the user
 * to log out or restart when the value actually changed.
 */
using Newtonsoft.Json.Linq;
using RestSharp;
using SelteDex.Utilities;

namespace SelteDex.Pages
{
    public partial class Profile : ContentPage
    {
        /// <summary>
        /// Created once in the constructor with a 30-second timeout and reused by every
        /// change-password request.
        /// </summary>
        protected RestClient _swmClient;

        public Profile()
        {
            // Controls must exist before the styling and event wiring below; any later exception
            // becomes an alert, so the page may be only partly styled.
            InitializeComponent();
            try
            {
                _swmClient = new RestClient(
                    new RestClientOptions
                    {
                        Timeout = TimeSpan.FromSeconds(30)
                    });

                Padding = FormSettings.FormStatusBarPadding();

                // Only the current-password entry gets this text colour here.
                var colchangepassword = FormSettings.FormTextColor();

                passwordEntry.TextColor = colchangepassword;
                btnChangePassword.BackgroundColor = FormSettings.FormButtonColor();
                btnChangePassword.BorderColor = FormSettings.FormButtonColor();
                btnChangePassword.TextColor = FormSettings.FormButtonTextColor();
                btnChangePassword.Clicked += OnButtonChangePasswordClicked;

                // Any menu mode other than "tile" shows the switch off, and any theme other than
                // "Dark" does the same for the theme switch.
                if (SMServices.SMMENUMODE == "tile")
                {
                    switchTileMenu.IsToggled = true;
                }
                else
                {
                    switchTileMenu.IsToggled = false;
                }

                if (SMServices.SMTHEME == "Dark")
                {
                    switchTheme.IsToggled = true;
                }
                else
                {
                    switchTheme.IsToggled = false;
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                DisplayAlert("Profile Error", strMessage, "OK");
            }
        }

        /// <summary>
        /// An id of 0 means success and any other value means failure; wsErrorMessage carries the
        /// text for the final alert.
        /// </summary>
        async void OnButtonChangePasswordClicked(System.Object sender, System.EventArgs e)
        {
            string wsErrorMessage = "";
            ReturnIDError idError = new ReturnIDError();
            // Starts as success; each local failure branch sets id to 1, while a server reply sets
            // it from its own "id" field.
            idError.id = 0;
            idError.errorMessage = "";

            try
            {
                var sweEndPoint = SMServices.SMURL;

                // With no endpoint the handler alerts and returns; finally still runs and leaves
                // the button visible.
                if (string.IsNullOrEmpty(sweEndPoint) == true)
                {
                    await DisplayAlert("Change Password Error", "WebService Address is Not Configured.", "OK");
                }
                else
                {
                    IsBusy = true;
                    // Hiding the button stops another tap from starting a second request; finally
                    // shows it again on every path.
                    btnChangePassword.IsVisible = false;
                    await Sleep((int)1000);

                    if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        ChangePasswordDetails changepasswordDetails = new ChangePasswordDetails();

                        // Null or whitespace-only values become "", so the JSON body always holds
                        // strings; a whitespace-only password is sent as empty.
                        changepasswordDetails.userID = string.IsNullOrWhiteSpace(Global.Instance.sUserCode) ? "" : Global.Instance.sUserCode;
                        changepasswordDetails.userPW = string.IsNullOrWhiteSpace(passwordEntry.Text) ? "" : passwordEntry.Text.ToString();
                        changepasswordDetails.newuserPW = string.IsNullOrWhiteSpace(newpasswordEntry.Text) ? "" : newpasswordEntry.Text.ToString();
                        changepasswordDetails.confirmnewuserPW = string.IsNullOrWhiteSpace(confirmnewpasswordEntry.Text) ? "" : confirmnewpasswordEntry.Text.ToString();
                        changepasswordDetails.sessionID = Global.Instance.iSessionID;

                        // Comparison is ordinal and case-sensitive, and a mismatch stops before
                        // any request; two empty fields match, so the request goes out.
                        if (changepasswordDetails.newuserPW != changepasswordDetails.confirmnewuserPW)
                        {
                            idError.id = 1;
                            wsErrorMessage = "New Password and Confirm New Password must match.";
                        }
                        else
                        {
                            // The route is appended to the configured base, so a base of X posts
                            // to X/uachangepassword.
                            var changepasswordrequest = new RestRequest($"{sweEndPoint}/uachangepassword", Method.Post);
                            changepasswordrequest.RequestFormat = DataFormat.Json;
                            changepasswordrequest.AddJsonBody(changepasswordDetails);

                            RestResponse swresponse = await _swmClient.ExecuteAsync(changepasswordrequest);

                            // A transport failure such as a timeout shows the underlying error's
                            // message first, then the generic hint about the address.
                            if (swresponse.ErrorException != null)
                            {
                                string message = "Error retrieving response from server." + Environment.NewLine +
                                    "Please check Webservice Address is correct and/or Webservice is online.";
                                var swexception = new Exception(message, swresponse.ErrorException);
                                idError.id = 1;
                                wsErrorMessage = swexception.InnerException.Message + Environment.NewLine + swexception.Message;
                            }
                            else
                            {
                                if (swresponse.ResponseStatus == ResponseStatus.Completed)
                                {
                                    // A completed call with an empty body or any status but 200
                                    // counts as a server error, shown as "Server Error. Status: "
                                    // plus code and description.
                                    if (swresponse.Content == "" || swresponse.StatusCode != System.Net.HttpStatusCode.OK)
                                    {
                                        idError.id = 1;
                                        wsErrorMessage = "Server Error. Status: " + swresponse.StatusCode.ToString() + "-" + swresponse.StatusDescription.ToString();
                                    }
                                    else
                                    {
                                        // The body must be a JSON object holding "id" and
                                        // "errorMessage"; a body that is not valid JSON throws
                                        // into the outer catch.
                                        JObject jsonData = JObject.Parse(swresponse.Content);
                                        idError.id = Convert.ToInt64(jsonData["id"].ToString());
                                        idError.errorMessage = Convert.ToString(jsonData["errorMessage"].ToString());

                                        wsErrorMessage = idError.errorMessage;
                                    }
                                }
                                else
                                {
                                    idError.id = 1;
                                    wsErrorMessage = "Server Error. Status: " + swresponse.StatusCode.ToString() + "-" + swresponse.StatusDescription.ToString();
                                }
                            }
                        }
                    }
                    else
                    {
                        // Both offline branches fail; only the message differs. Convert.ToBoolean
                        // accepts "True" or "False" in any case and throws on other text, which
                        // the outer catch reports.
                        if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                        {
                            idError.id = 1;
                            wsErrorMessage = "Change Password is not available in offline mode.";
                        }
                        else
                        {
                            idError.id = 1;
                            wsErrorMessage = "No Internet Connection.";
                        }
                    }

                    IsBusy = false;
                    // On success the server's message is replaced by fixed text and all three
                    // entries are cleared; on failure the entries are kept for another try.
                    if (idError.id == 0)
                    {
                        wsErrorMessage = "Password Changed Successfully.";
                        await DisplayAlert("Change Password", wsErrorMessage, "OK");

                        passwordEntry.Text = "";
                        newpasswordEntry.Text = "";
                        confirmnewpasswordEntry.Text = "";
                    }
                    else
                    {
                        await DisplayAlert("Change Password Error", wsErrorMessage, "OK");
                    }
                }
            }
            catch (Exception ex)
            {
                // Also catches exceptions thrown while parsing the response.
                IsBusy = false;
                string strMessage = ex.Message;
                await DisplayAlert("Change Password Error", strMessage, "OK");
            }
            finally
            {
                // Runs after every path, including the early return for a missing endpoint.
                IsBusy = false;
                btnChangePassword.IsVisible = true;
            }
        }

        /// <summary>
        /// Wraps Task.Delay; the handler uses it for a one-second pause before checking
        /// connectivity.
        /// </summary>
        public static async Task Sleep(int ms)
        {
            await Task.Delay(ms);
        }

        void switchTileMenu_IsToggled(object sender, ToggledEventArgs e)
        {
            try
            {
                // Kept so the alert appears only when the stored value really changes.
                string strOldValue = SMServices.SMMENUMODE;

                if (e.Value)
                {
                    // The new mode is stored at once but, as the alert says, applies only after
                    // logging out.
                    SMServices.SMMENUMODE = "tile";
                }
                else
                {
                    SMServices.SMMENUMODE = "standard";
                }

                if (strOldValue != SMServices.SMMENUMODE)
                {
                    DisplayAlert("Menu Mode", "Please logout to switch the menu mode.", "OK");
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                DisplayAlert("Check Tile Menu Error", strMessage, "OK");
            }
        }

        void switchTheme_IsToggled(object sender, ToggledEventArgs e)
        {
            try
            {
                string strOldValue = SMServices.SMTHEME;

                if (e.Value)
                {
                    // The new theme is stored at once but, as the alert below says, applies only
                    // after the app is restarted.
                    SMServices.SMTHEME = "Dark";
                }
                else
                {
                    SMServices.SMTHEME = "Light";
                }

                if (strOldValue != SMServices.SMTHEME)
                {
                    DisplayAlert("Theme Mode", "Please restart Sonic Mobile to switch the theme mode.", "OK");
                }
            }
            catch (Exception ex)
            {
                string strMessage = ex.Message;
                DisplayAlert("Theme Error", strMessage, "OK");
            }
        }
    }
}
