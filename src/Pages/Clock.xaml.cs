using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using SelteDex.Utilities;

namespace SelteDex.Pages;

/// <summary>
/// Clocks the signed-in user in or out. The open clock entry is a local TimeEntryTable row
/// (iLevel 1, processed, no finish), so the page knows the state online and offline. Offline
/// punches go to ClockInOutTable for SMSync.SyncMobileClockAsync to send at the next online clock.
/// </summary>
public partial class Clock : ContentPage
{
    const string sNoResponse = "No Reponse from Server, please check your network connection and try again.";
    // The stored form, which Convert.ToDateTime reads back in any culture.
    const string sLocalFormat = "yyyy-MM-dd HH:mm:ss";

    readonly RestClient _swmClient;
    readonly long iUserID;
    readonly bool bDept, bPic;
    readonly JsonSerializerSettings microsoftDateFormatSettings = new JsonSerializerSettings
    {
        DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
    };

    public Clock()
    {
        InitializeComponent();
        try
        {
            _swmClient = new RestClient(new RestClientOptions { Timeout = TimeSpan.FromSeconds(30) });
            Title = Global.Instance.sMenuClockText;
            iUserID = Global.Instance.iUserID;
            Padding = FormSettings.FormStatusBarPadding();
            btnClock.BackgroundColor = FormSettings.FormButtonColor();
            btnClock.BorderColor = FormSettings.FormButtonColor();
            btnClock.TextColor = FormSettings.FormButtonTextColor();
            btnClock.Clicked += ClockClicked;

            // The menus reset usePictures to "0", which Convert.ToBoolean rejects, so both
            // settings are read with TryParse (true only for "True"/"true").
            bDept = bool.TryParse(SMServices.SMDEPTCHANGE, out bool b) && b;
            bPic = bool.TryParse(SMServices.SMUSEPIC, out b) && b;
            rowOrg.IsVisible = bDept;
            cameraView.IsVisible = bPic;
            if (bDept)
            {
                LoadOrgs();
            }
            ShowStatus();
        }
        catch (Exception ex)
        {
            DisplayAlert("Clock Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// The user's open clock entry, or null when not clocked in.
    /// </summary>
    SMdb.TimeEntryTable OpenEntry()
    {
        return App.Database.Lookup_Unallocated_Entry(iUserID).FirstOrDefault();
    }

    void ShowStatus()
    {
        var open = OpenEntry();
        lblStatus.Text = open == null ? "Not clocked in." : "Clocked in since " + Convert.ToDateTime(open.eLocalStart).ToString("g") + ".";
        btnClock.Text = open == null ? "Clock In" : "Clock Out";
    }

    /// <summary>
    /// Online the server's clocking org list; offline (offline mode on) the stored selectable
    /// orgs. "None" (id 0, the user's own org) comes first.
    /// </summary>
    void LoadOrgs()
    {
        List<CodeDetails> cl = new List<CodeDetails>();
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            var request = new RestRequest(SMServices.SMURL + "/getclockorglist/{user}", Method.Get);
            request.RequestFormat = DataFormat.Json;
            request.AddUrlSegment("user", iUserID.ToString());
            RestResponse response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
            if (response.IsSuccessful)
            {
                var orgList = JsonConvert.DeserializeObject<ClockOrgList>(response.Content);
                foreach (var o in JsonConvert.DeserializeObject<List<OrgDetails>>(orgList.getclockorglistResult))
                {
                    cl.Add(new CodeDetails { id = o.orgid, code = o.orgcode, descrip = o.orgdescrip });
                }
            }
        }
        else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
        {
            AddStoredOrgs(App.Database.GetPickList("org"), 0, new long[4], cl);
        }
        cl.Insert(0, new CodeDetails { id = 0, code = " ", descrip = "None" });
        pickOrg.ItemsSource = cl;
        pickOrg.SelectedItem = cl[0];
    }

    /// <summary>
    /// Walks the stored org tree from the top level down, keeping the selectable orgs.
    /// </summary>
    void AddStoredOrgs(List<CodeDetails> orgs, int iLevel, long[] path, List<CodeDetails> cl)
    {
        foreach (var o in orgs)
        {
            if (App.Database.LookupOrg(o.id)?.selectable == true)
            {
                cl.Add(o);
            }
            if (iLevel < 4)
            {
                path[iLevel] = o.id;
                AddStoredOrgs(App.Database.GetSubOrgList(iLevel, path[0], path[1], path[2], path[3]), iLevel + 1, path, cl);
            }
        }
    }

    async Task<byte[]> TakePicture()
    {
        using Stream photo = await cameraView.TakePhotoAsync(Camera.MAUI.ImageFormat.JPEG);
        if (photo == null)
        {
            return null;
        }
        using var ms = new MemoryStream();
        await photo.CopyToAsync(ms);
        byte[] picture = ms.ToArray();
#if ANDROID
        picture = RImageHelper.RotateBitmap(picture, 640, 480);
#endif
        return picture;
    }

    SMdb.TimeEntryTable NewEntry(DateTime dtNow)
    {
        return new SMdb.TimeEntryTable
        {
            eUserid = iUserID,
            iLevel = 1,
            processed = true,
            eHours = 0,
            eEffectiveDate = dtNow.Date.ToString(sLocalFormat),
            eLocalStart = dtNow.ToString(sLocalFormat),
            eStart = dtNow.ToUniversalTime().ToString(sLocalFormat)
        };
    }

    private async void ClockClicked(object sender, EventArgs e)
    {
        ReturnIDError r = new ReturnIDError { id = -1, errorMessage = "" };
        bool bIn = true;
        try
        {
            btnClock.IsVisible = false;
            IsBusy = true;
            await FormSettings.Sleep(1000);

            DateTime dtNow = DateTime.Now;
            dtNow = dtNow.AddTicks(-(dtNow.Ticks % TimeSpan.TicksPerSecond));
            long iOrg = bDept && pickOrg.SelectedItem is CodeDetails org ? org.id : 0;
            string sLat = "", sLong = "";
            try
            {
                var loc = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10)))
                    ?? await Geolocation.Default.GetLastKnownLocationAsync();
                if (loc != null)
                {
                    sLat = loc.Latitude.ToString(CultureInfo.InvariantCulture);
                    sLong = loc.Longitude.ToString(CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // No position (no permission or no fix): the clocking goes without one.
            }
            byte[] picture = bPic ? await TakePicture() : null;

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Queued offline punches go first, so the server gets them in order; the sync
                // also gives an offline clock-in its server id.
                if (!await new SMSync().SyncMobileClockAsync())
                {
                    r.id = 0;
                    r.errorMessage = "Stored clockings could not be sent to the server, please try again.";
                }
                else
                {
                    var open = OpenEntry();
                    bIn = open == null;
                    var punch = new ClockInOutDetails
                    {
                        id = bIn ? 0 : open.eID,
                        iuserID = iUserID,
                        latitude = sLat,
                        longitude = sLong,
                        description = "",
                        notes = "",
                        picture = picture,
                        clocktime = JsonConvert.SerializeObject(dtNow, microsoftDateFormatSettings),
                        sessionid = Global.Instance.iSessionID,
                        eOrg = iOrg,
                        apptype = "11",
                        deviceIP = SonicDeviceInfo.GetLocalIPAddress(),
                        deviceName = SonicDeviceInfo.GetLocalHostName()
                    };
                    var request = new RestRequest(SMServices.SMURL + (bIn ? "/clockin" : "/clockout"), Method.Post);
                    request.RequestFormat = DataFormat.Json;
                    request.AddJsonBody(punch);
                    RestResponse response = await _swmClient.ExecuteAsync(request);
                    if (response.IsSuccessful)
                    {
                        var jsonResult = JObject.Parse(response.Content);
                        r.id = Convert.ToInt64(jsonResult["id"].ToString());
                        r.errorMessage = Convert.ToString(jsonResult["errorMessage"].ToString());
                    }
                    else
                    {
                        r.id = 0;
                        r.errorMessage = sNoResponse;
                    }
                    if (r.id > 0)
                    {
                        if (bIn)
                        {
                            var row = NewEntry(dtNow);
                            row.eID = r.id;
                            if (App.Database.InsertTimeEntryTable(row) == 0)
                            {
                                r.id = 0;
                                r.errorMessage = "Error inserting entry to local database.";
                            }
                        }
                        else
                        {
                            App.Database.DeleteTimeEntryTable(open);
                        }
                    }
                }
            }
            else if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
            {
                // Linked as SyncMobileClockAsync reads it: the entry's iClockInID (clock-in) or
                // iClockOutID (clock-out) holds the punch id; the punch's eID holds the entry id.
                var open = OpenEntry();
                bIn = open == null;
                var punch = new SMdb.ClockInOutTable
                {
                    iuserID = iUserID,
                    latitude = sLat,
                    longitude = sLong,
                    description = "",
                    notes = "",
                    picture = picture,
                    clocktime = dtNow.ToString(sLocalFormat),
                    clockstatus = bIn,
                    processed = false,
                    clockOrg = iOrg,
                    eID = bIn ? 0 : open.id
                };
                r.id = App.Database.InsertClockInOutTable(punch);
                r.errorMessage = "Error inserting clocking to local database.";
                if (r.id > 0)
                {
                    bool bSaved;
                    if (bIn)
                    {
                        var row = NewEntry(dtNow);
                        row.iClockInID = punch.id;
                        punch.eID = App.Database.InsertTimeEntryTable(row);
                        bSaved = punch.eID > 0;
                        App.Database.UpdateClockInOutTable(punch);
                    }
                    else
                    {
                        open.iClockOutID = punch.id;
                        open.eLocalFinish = dtNow.ToString(sLocalFormat);
                        open.eFinish = dtNow.ToUniversalTime().ToString(sLocalFormat);
                        bSaved = App.Database.UpdateTimeEntryTable(open) > 0;
                    }
                    if (!bSaved)
                    {
                        App.Database.DeleteClockInOutTable(punch);
                        r.id = 0;
                    }
                }
            }
            else
            {
                r.id = 0;
                r.errorMessage = sNoResponse;
            }

            IsBusy = false;
            if (r.id <= 0)
            {
                await DisplayAlert("Clock Error", r.errorMessage, "OK");
            }
            else
            {
                await DisplayAlert("Sonic Mobile", (bIn ? "Clocked In at " : "Clocked Out at ") + dtNow.ToString("t") + ".", "OK");
            }
            ShowStatus();
        }
        catch (Exception ex)
        {
            IsBusy = false;
            await DisplayAlert("ClockClicked Error", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
            btnClock.IsVisible = true;
        }
    }
}
