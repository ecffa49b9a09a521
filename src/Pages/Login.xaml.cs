/*
 * Runs the app's login page, where users sign in online or offline and can request a password
 * reset. The constructor builds one REST client and styles the page from FormSettings. On login,
 * the handler checks the configured web service URL and hides the buttons. It then either posts
 * the credentials as JSON to "/ualogon" when the device has internet, or looks the user up in
 * App.Database when offline mode is enabled. A positive user ID is copied into Global.Instance, a
 * server sync runs, and the window's root page is replaced with a menu. The forgot-password
 * handler reuses the same client and posts the trimmed user ID to "/uaforgotpassword"; both
 * handlers toggle IsBusy and reset it in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Maui.Controls;
using RestSharp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelteDex.Utilities;
using SelteDex.Pages;
using static SelteDex.SMdb;
using Microsoft.Maui.Devices;
using Telerik.Maui.Controls;

namespace SelteDex.Pages
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and reused by both the login and forgot-password
        /// requests.
        /// </summary>
        protected RestClient _swmClient;

        public Login()
        {
            InitializeComponent();
            try
            {
                // The server certificate is accepted only when SslPolicyErrors is None, so a name
                // mismatch or untrusted chain fails the request and shows up as
                // response.ErrorException.
                var newoptions = new RestClientOptions
                {
                    RemoteCertificateValidationCallback = (sender, certificate, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None
                };
                _swmClient = new RestClient(options: newoptions, configureSerialization: null, configureDefaultHeaders: null, useClientFactory: false);

                this.Padding = FormSettings.FormStatusBarPadding();
                this.btnLogin.BackgroundColor = FormSettings.FormButtonColor();
                this.btnLogin.BorderColor = FormSettings.FormButtonColor();
                this.btnLogin.TextColor = FormSettings.FormButtonTextColor();
                this.btnLogin.Clicked += OnLoginClicked;
                this.SetValue(NavigationPage.BarBackgroundColorProperty, FormSettings.BarBackgroundColorProperty());
                this.SetValue(NavigationPage.BarTextColorProperty, FormSettings.BarTextColorProperty());
                // SMFORGOTPASSWORD is parsed with Convert.ToBoolean, so null gives false and any
                // text other than "true" or "false" (any case) throws FormatException, which the
                // catch below rethrows.
                this.btnForgotPassword.IsVisible = Convert.ToBoolean(SMServices.SMFORGOTPASSWORD);
            }
            catch (Exception)
            {
                // Rethrows unchanged, so a styling or settings failure propagates to whatever code
                // constructs the page.
                throw;
            }
        }
        private async void btnSettings_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Any navigation failure is shown in an alert, because an exception escaping an
                // async void handler cannot be caught by its caller.
                await Navigation.PushAsync(new Settings());
            }
            catch (Exception ex)
            {
                string errorMessage = ex.Message;
                await DisplayAlert("Settings Error", errorMessage, "OK");
            }
        }

        private async void OnLoginClicked(object sender, EventArgs e)
        {
            // Zero means not logged in; the check after both paths treats any value of 0 or less
            // as failure, so paths that never assign these fall through to the error alert.
            long wsUserID = 0;
            string wsUserCode = "";
            string wsUserName = "";
            long wsSession = 0;
            string wsErrorMessage = "";
            long wsUserOrg = 0;

            try
            {
                string sweEndPoint = SMServices.SMURL;

                if (string.IsNullOrEmpty(sweEndPoint))
                {
                    await DisplayAlert("Logon Error", $"WebService Address is Not Configured.", "OK");
                    return;
                }
                else
                {
                    // The finally block restores both buttons on every exit, including the early
                    // returns.
                    this.btnLogin.IsVisible = false;
                    this.btnForgotPassword.IsVisible = false;

                    IsBusy = true;
                    // Adds a fixed one-second wait before any network or database work on every
                    // attempt.
                    await FormSettings.Sleep(1000);
                }

                //Online Login
                if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    //Get Device Name
                    var _deviceIPAddress = SonicDeviceInfo.GetLocalIPAddress();
                    var _deviceName = SonicDeviceInfo.GetLocalHostName();

                    var liData = new LogonDetails();
                    // Blank or whitespace-only entries are sent as empty strings rather than null,
                    // so the JSON body always carries both properties.
                    liData.liID = string.IsNullOrWhiteSpace(this.usernameEntry.Text) ? "" : this.usernameEntry.Text.ToString();
                    liData.liPW = string.IsNullOrWhiteSpace(this.passwordEntry.Text) ? "" : this.passwordEntry.Text.ToString();
                    liData.liDeviceIP = _deviceIPAddress.ToString();
                    liData.liDeviceName = _deviceName.ToString();
                    liData.liApp = "11";
                    liData.liType = "1";
                    liData.liOption = "0";

                    var requestLogin = new RestRequest(sweEndPoint + "/ualogon", Method.Post)
                    { 
                        RequestFormat = DataFormat.Json
                    };
                    requestLogin.AddJsonBody(liData);
                    // The login button and "Forgot Password" link were hidden first, so a second
                    // tap cannot start a parallel request while this one runs.
                    RestResponse response = await _swmClient.ExecuteAsync(requestLogin);

                    // DNS, connection, timeout and certificate failures arrive here, and the
                    // message puts the underlying error first, then the address hint.
                    if (response.ErrorException != null)
                    {
                        var ae = new Exception("Error retrieving response from server." + Environment.NewLine + "Please check Webservice Address is correct and/or Webservice is online.", response.ErrorException);
                        wsErrorMessage = ae.InnerException.Message + Environment.NewLine + ae.Message;
                    }
                    else if (response.ResponseStatus == ResponseStatus.Completed)
                    {
                        // An empty body or a non-200 status counts as failure; wsUserID stays 0,
                        // so the final branch adds the invalid-credentials text.
                        if (response.Content == "" || response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            wsUserName = "No Repsonse";
                            wsErrorMessage = "Server Error. Status: " + response.StatusCode.ToString() + "-" + response.StatusDescription.ToString();
                        }
                        else
                        {
                            // The reply must be a JSON object with id, code, name, sessionid and
                            // org; a missing key or non-numeric value throws, and the outer catch
                            // shows that exception's message.
                            var rObject = JObject.Parse(response.Content);
                            wsUserID = Convert.ToInt64(rObject["id"].ToString());
                            wsUserCode = rObject["code"].ToString();
                            wsUserName = rObject["name"].ToString();
                            wsSession = Convert.ToInt64(rObject["sessionid"].ToString());
                            wsUserOrg = Convert.ToInt64(rObject["org"].ToString());
                        }
                    }
                    else
                    {
                        // Covers statuses other than Completed that carry no exception object.
                        wsErrorMessage = "Server Error. Status: " + response.StatusCode.ToString() + "-" + response.StatusDescription.ToString();
                    }

                }
                else
                {
                    //Offline Login
                    if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                    {
                        // LogonUser returns a list and only its first entry is read; an empty list
                        // throws ArgumentOutOfRangeException, which the catch reports. wsSession
                        // and wsUserOrg stay 0 offline.
                        List<UserTable> usrLoginData = App.Database.LogonUser(this.usernameEntry.Text.ToString(), this.passwordEntry.Text.ToString());
                        wsUserID = usrLoginData[0].id;
                        wsUserCode = usrLoginData[0].code;
                        wsUserName = usrLoginData[0].name;
                    }
                    else
                    {
                        // The return still runs finally, which restores the buttons.
                        IsBusy = false;
                        await DisplayAlert("Logon Error", "No Internet Connection.", "OK");
                        return;
                    }
                }
                if (wsUserID > 0)
                {
                    // Set before the sync, which downloads the schedule of Global.Instance.iUserID.
                    Global.Instance.iUserID = wsUserID;
                    Global.Instance.sUserCode = wsUserCode;
                    Global.Instance.sUserName = wsUserName;
                    Global.Instance.iSessionID = wsSession;
                    Global.Instance.iUserOrg = wsUserOrg;

                    // A failed sync only raises a warning; the user still moves on to the menu
                    // afterwards.
                    SMSync smSync = new SMSync();
                    bool syncSuccessful = await smSync.SyncServerUpdatesAsync();
                    if (!syncSuccessful)
                    {
                        IsBusy = false;
                        await DisplayAlert("Sync Un-successful", $"Some features may not work correctly while disconnected from the network.", "OK");
                    }

                    // Next the root page of the first window is replaced, which drops the login
                    // page from navigation. Only the exact, case-sensitive value "tile" gives
                    // TileMenu; any other SMMENUMODE gives PopoutMenu.
                    IsBusy = false;

                    //GOTO Page according to how the user wants to view the application
                    if (SMServices.SMMENUMODE == "tile")
                        Application.Current.Windows[0].Page = new NavigationPage(new TileMenu());
                    else
                        Application.Current.Windows[0].Page = new NavigationPage(new PopoutMenu());
                }
                else
                {
                    IsBusy = false;
                    // In this branch the test holds, so the text is appended to any server or
                    // transport message. With no earlier message, the alert reads " Invalid UserID
                    // and/or Password" with a leading space.
                    if (wsUserID <= 0)
                    {
                        wsErrorMessage = wsErrorMessage + " Invalid UserID and/or Password";
                    }
                    await DisplayAlert("Logon Error", wsErrorMessage, "OK");
                }

            }
            catch (Exception ex)
            {
                // Parsing, database, sync and navigation exceptions all end here, and their raw
                // message is shown.
                IsBusy = false;
                string errorMessage = ex.Message;
                await DisplayAlert("Logon Error", errorMessage, "OK");
            }
            finally
            {
                //ON COMPLETE
                IsBusy = false;
                this.btnLogin.IsVisible = true;
                // Visibility is read from the setting again rather than restored to its earlier
                // state.
                this.btnForgotPassword.IsVisible = Convert.ToBoolean(SMServices.SMFORGOTPASSWORD);
            }
        }

        private async void OnForgotPasswordClicked(object sender, EventArgs e)
        {
            // An id of 0 means success: 1 is set locally for an HTTP failure, and otherwise the
            // server's id is used.
            ReturnIDError wsReturnData = new ReturnIDError();
            wsReturnData.id = 0;
            var errorMessage = "";
            try
            {
                // A user ID is required before any request is built; null or empty text stops
                // here.
                if (string.IsNullOrEmpty(this.usernameEntry.Text))
                {
                    await DisplayAlert("Forgot Password Error", "Please enter your Userid first.", "OK");
                    return;
                }

                string sweEndPoint = SMServices.SMURL;

                if (string.IsNullOrEmpty(sweEndPoint))
                {
                    await DisplayAlert("Forgot Password Error", $"WebService Address is Not Configured.", "OK");
                    return;
                }

                IsBusy = true;
                await FormSettings.Sleep(1000);

                //Online Login
                if (Microsoft.Maui.Networking.Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    var requestPassword = new RestRequest(sweEndPoint + "/uaforgotpassword", Method.Post)
                    {
                        RequestFormat = DataFormat.Json
                    };
                    // The user ID is sent as a trimmed query parameter and no body is added,
                    // despite the JSON request format.
                    requestPassword.AddQueryParameter("UserID", this.usernameEntry.Text.ToString().Trim());
                    RestResponse response = await _swmClient.ExecuteAsync(requestPassword);

                    if (response.ErrorException != null)
                    {
                        string message = "Error retrieving response from server." + Environment.NewLine + "Please check Webservice Address is correct and/or Webservice is online.";
                        var ae = new Exception(message, response.ErrorException);
                        // ae.Message is the same text as message, so the alert shows the address
                        // hint, then the inner error, then the hint again.
                        errorMessage = message + Environment.NewLine + ae.InnerException.Message + Environment.NewLine + ae.Message;
                        await DisplayAlert("Forgot Password Error", errorMessage, "OK");
                        return;
                    }
                    else if (response.ResponseStatus == ResponseStatus.Completed)
                    {
                        if (response.Content == "" || response.StatusCode != System.Net.HttpStatusCode.OK)
                        {
                            wsReturnData.id = 1;
                            wsReturnData.errorMessage = "No Response from Server. Server Error. Status: " + response.StatusCode.ToString() + "-" + response.StatusDescription.ToString();                           
                        }
                        else
                        {
                            var rObject = JObject.Parse(response.Content);
                            // Unlike login, both keys must exist here; a missing "errorMessage"
                            // throws and is reported by the catch.
                            wsReturnData.id = Convert.ToInt64(rObject["id"].ToString());
                            wsReturnData.errorMessage = Convert.ToString(rObject["errorMessage"].ToString());
                        }
                    }
                    // The id is still 0 either when the server returned 0 or when the status was
                    // neither Completed nor errored. In both cases the message becomes the reset
                    // instructions.
                    if(wsReturnData.id == 0)
                    {
                        wsReturnData.errorMessage = $"Please check your e-mail for a new message with the subject line Sonic App Password Reset.  Click the reset password link contained within the message to set a new password.";
                    }
                    // The same "Error" title is used whether the reset succeeded or failed.
                    await DisplayAlert("Forgot Password Error", wsReturnData.errorMessage, "OK");
                    return;
                }
                else
                {
                    //Force user to online mode
                    await DisplayAlert("Forgot Password Error", "Forgot Password not available in offline mode.", "OK");
                }
            }

            catch (Exception ex)
            {
                // IsBusy is also cleared in finally, so this assignment only matters before the
                // alert is awaited.
                IsBusy = false;
                string exceptionMessage = ex.Message;
                await DisplayAlert("Forgot Password Error", exceptionMessage, "OK");
            }
            finally
            {
                //ON COMPLETE
                IsBusy = false;
            }
        }
    }
}
