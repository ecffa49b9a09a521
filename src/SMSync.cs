/*
 * Downloads reference data from a REST server into the local database and uploads locally recorded
 * clock punches and time entries back to it. SyncServerUpdatesAsync checks for an internet
 * connection and asks the server whether offline mode is enabled, then stores that answer in
 * SMServices.SMOFFLINEMODEENABLED. If it is enabled, it fetches each list changed since the stored
 * last-sync time and inserts or updates every record by its id. Both upload methods act only when
 * that stored flag reads true, so what they do depends on the last value a download run saved.
 * SyncMobileClockAsync posts pending clock punches and writes the server id it gets back into the
 * linked time entry row. SyncMobileTimeEntryAsync posts pending time entry rows, sending that
 * server id when it differs from the row's own id.
 */
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using static SelteDex.SMdb;
using SelteDex.Utilities;
using System.Globalization;
using System.Net;

namespace SelteDex
{
    /// <summary>
    /// Each instance keeps its own client in _swmClient, which all three methods send through, and
    /// one serializer setting used to turn DateTime values into Microsoft-format JSON text for the
    /// uploads.
    /// </summary>
    public class SMSync
    {
        // The upload methods use this client when no download has run on this instance.
        protected RestClient _swmClient = new RestClient(new RestClientOptions { Timeout = TimeSpan.FromSeconds(30) });

        // reusable date format
        JsonSerializerSettings microsoftDateFormatSettings = new JsonSerializerSettings
        {
            DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
        };

        /// <summary>
        ///  Download all the updates from the server
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncServerUpdatesAsync()
        {
            // Any failed request clears this flag, and the method carries on with the remaining
            // lists. The flag is both the return value and the only thing that lets the last-sync
            // marker advance at the end. Unlike the two upload methods, this one rethrows
            // exceptions instead of turning them into false.
            bool bSyncSuccess = true;

            try
            {
                // When no last sync is stored, the fixed fallback date makes every list request
                // ask for all records, so the first run is a full download. Convert.ToDateTime
                // parses with the current culture, which matches how the marker is written at the
                // end with DateTime.ToString.
                DateTime dtLastSyncDate = Convert.ToDateTime(string.IsNullOrEmpty(SMServices.SMLASTSYNC) ? "1900/01/01" : SMServices.SMLASTSYNC);
                JsonConvert.SerializeObject(dtLastSyncDate, microsoftDateFormatSettings);
                // ToOADate gives days since the OLE base date as a double, with the time of day as
                // the fraction. The fallback date becomes 2, and noon on that day becomes 2.5.
                // Each list request puts this number, not a date string, in its lastsync segment.
                double dSyncDate = dtLastSyncDate.ToOADate();
                // Taken before the downloads, so a change made while they run is fetched next time.
                DateTime dtSyncStart = DateTime.Now;


                int iRecordNo = 1;                                  // used to count the records in the debugger

                // The user id is read once from the global instance, and only the user schedule
                // request sends it.
                long iUserID = Global.Instance.iUserID;
                // The default is "false", so if the offline-mode request fails, the stored flag
                // becomes false. None of the lists are then downloaded in this call, and both
                // upload methods skip their work until a later check stores true.
                string sOfflineMode = "false";
                var idError = new ReturnIDError();


                var options = new RestClientOptions
                {
                    Timeout = TimeSpan.FromSeconds(30)
                };
                // A new client with a 30 second timeout replaces the field on every call; the
                // one it replaces is disposed first.
                _swmClient.Dispose();
                _swmClient = new RestClient(options);

                // When the device has no internet access, nothing is requested or stored. The
                // method then returns true and leaves the last-sync marker as it was.
                var networkAccess = Connectivity.NetworkAccess;

                // we can only sync if we have an internet connection
                if (networkAccess == NetworkAccess.Internet)
                {
                    // Every request URL is this stored base followed by an endpoint path, with the
                    // {name} parts filled in by AddUrlSegment.
                    string sweEndPoint = SMServices.SMURL;
                    // The first request only asks whether offline mode is on, and its answer
                    // decides whether any list is fetched.
                    var restRequest = new RestRequest(sweEndPoint + "/offlinemodeenabled", Method.Get); // Method GET
                    restRequest.RequestFormat = DataFormat.Json;

                    // Each request is awaited, so the calling page stays answering for up to 30
                    // seconds per request.
                    RestResponse response = await _swmClient.ExecuteAsync(restRequest);

                    // RestSharp reports a non-success status or a transport failure through
                    // IsSuccessful rather than by throwing, so each block checks it and only marks
                    // the sync as failed.
                    if (response.IsSuccessful == false)
                    {
                        var sErrorMsg = response.Content;
                     
                        // On this path sOfflineMode stays "false", which is what gets stored
                        // below.
                        bSyncSuccess = false;
                    }
                    else
                    {

                        var responseContent = response.Content;
                        var emp = JsonConvert.DeserializeObject<OfflineMode>(responseContent);
                        // The reply is JSON whose offlinemodeenabledResult property holds a second
                        // JSON document as a string. That inner string is parsed again to get the
                        // SettingValue.
                        var data = JsonConvert.DeserializeObject<SettingValue>(emp.offlinemodeenabledResult);
                        // A boolean true becomes the text "True". The Convert.ToBoolean check
                        // below accepts "True" or "False" in any case and throws FormatException
                        // on other text. Through the catch, that exception reaches the caller.
                        sOfflineMode = data.value.ToString();
                    }

                    // save the settings for offline mode to shared preferences for future use
                    SMServices.SMOFFLINEMODEENABLED = sOfflineMode;

                    // only sync updates if offline mode is enabled
                    if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                    {

                        // ***** USERS ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncuserslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        // The OLE date goes into the URL in the invariant form, so the decimal
                        // separator is a point whatever the device culture.
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        // Each list follows the same steps: GET with the last-sync number, unwrap
                        // the doubly encoded JSON, then insert or update each record by id. A
                        // failed list does not stop the lists after it.
                        response = await _swmClient.ExecuteAsync(restRequest);


                        // When a list fails, the lists saved before and after it stay saved, but
                        // the marker does not move. The next call therefore requests every list
                        // again from the old time. Because each record is looked up by id first,
                        // refetched records are updated rather than inserted twice.
                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;
                          
                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<UserList>(responseContent);
                            // The getsyncuserslistResult string is itself JSON, so it is
                            // deserialized a second time into the record list. An inner "[]" gives
                            // no records, while text that does not parse throws and ends the whole
                            // method through the catch.
                            var items = JsonConvert.DeserializeObject<List<UserTable>>(ems.getsyncuserslistResult);

                            foreach (var sonicuser in items)
                            {
                                // A null lookup means the user is not stored locally yet, so it is
                                // inserted. Otherwise the stored row is overwritten with the
                                // server copy, so the server's version always wins.
                                var cus = await App.Database.LookupUserAsync(sonicuser.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertUserAsync(sonicuser);
                                }
                                else
                                {
                                    await App.Database.UpdateUserAsync(sonicuser);
                                }
                                // The counter only tallies records and plays no part in what is
                                // saved.
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** LAYOUT *******
                        restRequest = new RestRequest(sweEndPoint + "/getsynclayoutlist/{formname}/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        // The same layout endpoint is called twice, with the form name
                        // "SonicWebMobile" here and "TimesheetEntry" below. Both results go
                        // through the same layout table methods, so layouts from the two forms are
                        // told apart only by their ids.
                        restRequest.AddUrlSegment("formname", "SonicWebMobile");
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<SyncLayoutList>(responseContent);
                            // The getsynclayoutlistResult string is parsed again as the list of
                            // LayoutDetails records.
                            var items = JsonConvert.DeserializeObject<List<LayoutDetails>>(ems.getsynclayoutlistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var layoutitem in items)
                            {
                                // LayoutExistsAsync is compared with null, so it returns the
                                // stored row or null, and the record is inserted or updated
                                // accordingly.
                                var cus = await App.Database.LayoutExistsAsync(layoutitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertLayoutAsync(layoutitem);
                                }
                                else
                                {
                                    await App.Database.UpdateLayoutAsync(layoutitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }


                        // ***** Timesheet layout *******
                        restRequest = new RestRequest(sweEndPoint + "/getsynclayoutlist/{formname}/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        // This second call differs from the one above only in the form name
                        // segment.
                        restRequest.AddUrlSegment("formname", "TimesheetEntry");
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<SyncLayoutList>(responseContent);
                            var items = JsonConvert.DeserializeObject<List<LayoutDetails>>(ems.getsynclayoutlistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var layoutitem in items)
                            {
                                // This is the same upsert by layout id as the first layout list,
                                // so a layout returned by both calls ends up stored once.
                                var cus = await App.Database.LayoutExistsAsync(layoutitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertLayoutAsync(layoutitem);
                                }
                                else
                                {
                                    await App.Database.UpdateLayoutAsync(layoutitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }


                        // ***** ORGS ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncorgslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        // Organisations use the same lastsync number as every other list, so they
                        // are all cut off at one time.
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<OrgList>(responseContent);
                            var items = JsonConvert.DeserializeObject<List<OrgTable>>(ems.getsyncorgslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var sonicorg in items)
                            {
                                // Organisations are matched on their id alone, and a match is
                                // replaced with the server copy.
                                var cus = await App.Database.LookupOrgAsync(sonicorg.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertOrgAsync(sonicorg);
                                }
                                else
                                {
                                    await App.Database.UpdateOrgAsync(sonicorg);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** PROJECTS ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncprojectslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<ProjectList>(responseContent);
                            // The getsyncprojectslistResult string is unwrapped into ProjectTable
                            // records.
                            var items = JsonConvert.DeserializeObject<List<ProjectTable>>(ems.getsyncprojectslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var sonicproject in items)
                            {
                                // Projects are inserted when the id lookup finds nothing, and
                                // updated otherwise.
                                var cus = await App.Database.LookupProjectAsync(sonicproject.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertProjectAsync(sonicproject);
                                }
                                else
                                {
                                    await App.Database.UpdateProjectAsync(sonicproject);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** SETTINGS ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncsettingslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<SettingList>(responseContent);
                            // Settings arrive as one more doubly encoded list in
                            // getsyncsettingslistResult.
                            var items = JsonConvert.DeserializeObject<List<SettingTable>>(ems.getsyncsettingslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var settingitem in items)
                            {
                                // Settings are matched by id through LookupSettingByIDAsync, not
                                // by any name or key.
                                var cus = await App.Database.LookupSettingByIDAsync(settingitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertSettingAsync(settingitem);
                                }
                                else
                                {
                                    await App.Database.UpdateSettingAsync(settingitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** RATES ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncrateslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<RateList>(responseContent);
                            // Rates are unwrapped from getsyncrateslistResult.
                            var items = JsonConvert.DeserializeObject<List<RateTable>>(ems.getsyncrateslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var rateitem in items)
                            {
                                // Rates follow the same rule: insert when the id is new, else
                                // overwrite.
                                var cus = await App.Database.LookupRateByIDAsync(rateitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertRateAsync(rateitem);
                                }
                                else
                                {
                                    await App.Database.UpdateRateAsync(rateitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** LOCATIONS ******
                        restRequest = new RestRequest(sweEndPoint + "/getsynclocationslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<LocationList>(responseContent);
                            // Locations are unwrapped from getsynclocationslistResult.
                            var items = JsonConvert.DeserializeObject<List<LocationTable>>(ems.getsynclocationslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var locationitem in items)
                            {
                                // A location already stored under the same id is replaced by the
                                // downloaded one.
                                var cus = await App.Database.LookupLocationByIDAsync(locationitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertLocationAsync(locationitem);
                                }
                                else
                                {
                                    await App.Database.UpdateLocationAsync(locationitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** RESOURCES ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncresourceslist/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<ResourceList>(responseContent);
                            // Resources are unwrapped from getsyncresourceslistResult.
                            var items = JsonConvert.DeserializeObject<List<ResourceTable>>(ems.getsyncresourceslistResult);

                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var resourceitem in items)
                            {
                                // Resources are upserted by id, like every other list.
                                var cus = await App.Database.LookupResourceByIDAsync(resourceitem.id);

                                if (cus == null)
                                {
                                    await App.Database.InsertResourceAsync(resourceitem);
                                }
                                else
                                {
                                    await App.Database.UpdateResourceAsync(resourceitem);
                                }
                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // ***** USER SCHEDULE ******
                        restRequest = new RestRequest(sweEndPoint + "/getsyncuserschedule/{userid}/{lastsync}", Method.Get); // Method GET
                        restRequest.RequestFormat = DataFormat.Json;
                        // Only the schedule request is limited to one user, the id read from the
                        // global instance at the start.
                        restRequest.AddUrlSegment("userid", iUserID);
                        restRequest.AddUrlSegment("lastsync", dSyncDate.ToString(CultureInfo.InvariantCulture));

                        response = await _swmClient.ExecuteAsync(restRequest);


                        if (response.IsSuccessful == false)
                        {
                            var sErrorMsg = response.Content;

                            bSyncSuccess = false;
                        }
                        else
                        {

                            var responseContent = response.Content;
                            var ems = JsonConvert.DeserializeObject<SyncUserSchedule>(responseContent);
                            // The schedule arrives as ScheduleRow records, which are not the type
                            // the database stores.
                            var items = JsonConvert.DeserializeObject<List<ScheduleRow>>(ems.getsyncuserscheduleResult);
                                       
                            iRecordNo = 1;                  // re-initialize the record counter

                            foreach (var row in items)
                            {
                                // Each downloaded row is copied field by field into a
                                // ScheduleTable before saving. Only the fields listed here reach
                                // the database, so a field added to both types also needs adding
                                // to this list.
                                var scheduleRow = new ScheduleTable
                                {
                                    active = row.active,
                                    iSID = row.iSID,
                                    iUserid = row.iUserid,
                                    sColour = row.sColour,
                                    sComments = row.sComments,
                                    sDate = row.sDate,
                                    sEmployeeName = row.sEmployeeName,
                                    sEnd = row.sEnd,
                                    sSick = row.sSick,
                                    sSkipped = row.sSkipped,
                                    sStart = row.sStart,
                                    sTentative = row.sTentative,
                                    sTimeCode = row.sTimeCode,
                                   
                                };

                                // Schedule entries are matched on iSID rather than an id field, so
                                // iSID is what decides insert versus update.
                                var cus = await App.Database.LookupScheduleByIDAsync(scheduleRow.iSID);

                                if (cus == null)
                                {
                                    await App.Database.InsertScheduleAsync(scheduleRow);
                                }
                                else
                                {
                                    await App.Database.UpdateScheduleAsync(scheduleRow);
                                }

                                iRecordNo = iRecordNo + 1;
                            }
                        }

                        // The marker advances only when the offline-mode check and every list
                        // succeeded. After any failure, the next call asks again from the old time
                        // and the id lookups absorb the repeats.
                        if (bSyncSuccess == true)
                        {
                            // update the date/time of the last sync
                            SMServices.SMLASTSYNC = dtSyncStart.ToString();
                        }
                    }
                }

            }
            catch (Exception)
            {
                bSyncSuccess = false;
                // A bare throw keeps the original stack trace, so callers receive the exception
                // rather than false. Records saved before the failure stay in the database while
                // the marker stays unchanged.
                throw;
            }

            // True is also returned when there was no internet connection or offline mode is off,
            // since neither case clears the flag.
            return bSyncSuccess;
        }

        /// <summary>
        /// Mobile Clock Table sync
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncMobileClockAsync()
        {
            // The loop stops at the first punch the server rejects or fails to answer, so punches
            // after it wait for a later call. Exceptions are swallowed and reported as false,
            // unlike the download method.
            bool bSyncSuccess = true;

            try
            {
                // we can only sync if offline mode is enabled
                if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                {

                    // get the clock in/out table
                    var lstClockPunches = App.Database.SelectClockInOutTable();

                    // get the time entry table
                    var lstTimeEntry = App.Database.SelectTimeEntryTable();

                    ClockInOutDetails clockPunch = new ClockInOutDetails();
                    ReturnIDError idError = new ReturnIDError();

                    // The base URL is read from settings on each call, so a changed server address
                    // applies to the next sync.
                    string sweEndPoint = SMServices.SMURL;
                    var restRequest = new RestRequest();

                    // loop through the clock in/out table
                    foreach (var punch in lstClockPunches)
                    {
                        long therowid = punch.id;

                        // A new object is built for each punch so that the id set for a clock-out
                        // is not carried over into a following clock-in's body.
                        clockPunch = new ClockInOutDetails();
                        clockPunch.iuserID = punch.iuserID;
                        clockPunch.iprojectID = punch.iprojectID;
                        clockPunch.latitude = punch.latitude;
                        clockPunch.longitude = punch.longitude;
                        clockPunch.picture = punch.picture;
                        clockPunch.notes = punch.notes;
                        clockPunch.description = punch.description;
                        // The stored clock time is text, parsed with the current culture and
                        // rendered as Microsoft-format JSON date text before it is placed in the
                        // body. Text that does not parse throws, and the catch ends the whole loop
                        // with false.
                        var result = JsonConvert.SerializeObject(Convert.ToDateTime(punch.clocktime), microsoftDateFormatSettings);
                        clockPunch.clocktime = result;
                        // The session id comes from the current global session, not from the
                        // stored punch, so a punch recorded earlier is sent under the present
                        // session.
                        clockPunch.sessionid = Global.Instance.iSessionID;
                        // The organisation sent is taken from the punch's clockOrg field.
                        clockPunch.eOrg = punch.clockOrg;

                        idError = new ReturnIDError();

                        // if it has not been processed and it is a clock in punch then send it to the server
                        if (punch.clockstatus == true && punch.processed == false)
                        {
                            // Only unprocessed clock-in punches take this branch. Punches already
                            // marked processed fall through both branches and are left in the
                            // table.
                            restRequest = new RestRequest(sweEndPoint + "/clockin", Method.Post); // Method POST
                            restRequest.RequestFormat = DataFormat.Json;
                            restRequest.AddJsonBody(clockPunch);

                            RestResponse response = await _swmClient.ExecuteAsync(restRequest);

                            // When the request fails, the loop ends here with this punch still
                            // stored. Punches handled before it have already been deleted.
                            if (response.IsSuccessful == false)
                            {
                                var sErrorMsg = response.Content;
                             
                                bSyncSuccess = false;
                                break;
                            }
                            else
                            {
                                var responseContent = response.Content;
                                // The reply must be a JSON object with id and errorMessage
                                // properties. If either is missing, the indexer gives null and
                                // ToString throws, which the catch reports as false.
                                var responseJson = JObject.Parse(responseContent);

                                var outputID = responseJson["id"].ToString();
                                var outputError = responseJson["errorMessage"].ToString();

                                // The id text is converted with Convert.ToInt64, so a non-numeric
                                // id throws and ends the sync.
                                idError.id = Convert.ToInt64(outputID);
                                idError.errorMessage = Convert.ToString(outputError);

                                // An id of 0 counts as a rejection and stops the loop. Only a
                                // non-zero id goes on to be written into the linked time entry
                                // row's eID, after which the punch is deleted. The punch is
                                // therefore removed only once the server has returned an id for
                                // it.
                                if (idError.id == 0)
                                {
                                    bSyncSuccess = false;
                                    break;
                                }
                            }

                            // get the row from the time entry table that it is associated with this clock punch
                            // this row stores the server id that we get back from the clockin call above
                            var lstTimeEntryRow = await App.Database.LookupTimeEntryTableByClockInIDAsync(punch.id);

                            // update the server id
                            lstTimeEntryRow.eID = idError.id;

                            // update the table
                            await App.Database.UpdateTimeEntryTableAsync(lstTimeEntryRow);

                            // we can now delete the row from the clock table
                            await App.Database.DeleteClockInOutTableAsync(punch);
                        }

                        // if it has not been processed and it is a clock out punch then send it to the server
                        else if (punch.clockstatus == false && punch.processed == false)
                        {

                            // get the row from the time entry table that it is associated with this clock punch
                            var lstTimeEntryRow = await App.Database.LookupTimeEntryTableByClockOutIDAsync(punch.id);


                            // The clock-out body carries the time entry row's eID, which the
                            // clock-in branch above writes once its own punch is accepted. If no
                            // time entry row is linked to this punch, reading eID throws and the
                            // catch ends the sync.
                            clockPunch.id = lstTimeEntryRow.eID;

                            // The clock-out reuses the body built above, with the id added.
                            restRequest = new RestRequest(sweEndPoint + "/clockout", Method.Post); // Method POST
                            restRequest.RequestFormat = DataFormat.Json;
                            restRequest.AddJsonBody(clockPunch);

                            RestResponse response = await _swmClient.ExecuteAsync(restRequest);


                            // A failed clock-out stops the loop and keeps both the punch and its
                            // time entry row for the next call.
                            if (response.IsSuccessful == false)
                            {
                                var sErrorMsg = response.Content;

                           
                                bSyncSuccess = false;
                                break;
                            }
                            else
                            {
                                var responseContent = response.Content;
                                var responseJson = JObject.Parse(responseContent);

                                var outputID = responseJson["id"].ToString();
                                var outputError = responseJson["errorMessage"].ToString();

                                idError.id = Convert.ToInt64(outputID);
                                idError.errorMessage = Convert.ToString(outputError);

                                // An id of 0 again counts as a rejection, and both rows stay in
                                // place.
                                if (idError.id == 0)
                                {
                                    bSyncSuccess = false;
                                    break;
                                }
                            }

                            // we can now delete the rows from both tables
                            await App.Database.DeleteTimeEntryTableAsync(lstTimeEntryRow);
                            // After a confirmed clock-out, both the time entry row and the punch
                            // are removed, so the time entry sync will not send this entry again.
                            await App.Database.DeleteClockInOutTableAsync(punch);
                        }
                    }
                    // next row from the clock table
                }


            }
            catch (Exception)
            {
                // Any exception, from parsing, a missing linked row or the database, ends the
                // loop. Rows deleted before it stay deleted, and the current row stays stored.
                bSyncSuccess = false;
            }

            // True is returned when offline mode is off, when there are no punches, or when every
            // punch was handled.
            return bSyncSuccess;
        }

        /// <summary>
        /// Mobile Time Entry Table sync
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncMobileTimeEntryAsync()
        {
            // Unlike the clock sync, a failed request here skips only that row, but a reply with
            // id 0 still stops the loop. Rows already deleted stay deleted when a later row fails
            // or throws.
            bool bSyncSuccess = true;
            try
            {
                // we can only sync if offline mode is enabled
                if (Convert.ToBoolean(SMServices.SMOFFLINEMODEENABLED))
                {

                    // Every request in this method goes to the submittime endpoint of the same
                    // stored base URL.
                    string sweEndPoint = SMServices.SMURL;
                    var restRequest = new RestRequest();

                    // get the time entry table
                    var lstTimeEntry = App.Database.SelectTimeEntryTable();

                    // loop through the time entry table
                    foreach (var o in lstTimeEntry)
                    {
                        // A fresh result holder per row keeps one row's id from being read for the
                        // next.
                        ReturnIDError idError = new ReturnIDError();

                        // Rows marked processed are neither sent nor deleted here, so they stay in
                        // the table.
                        if (o.processed == false)
                        {
                            // we can process the row as it is not going to be processed by the clock in/out punch

                            TimeEntryRow timeEntryRow = new TimeEntryRow();

                            // eID is sent only when it differs from the row's local id, as it does
                            // after the clock sync has written the server id into it. When the two
                            // are equal, the body keeps whatever eID the TimeEntryRow constructor
                            // gives it.
                            if (o.id != o.eID)
                            {
                                timeEntryRow.eID = o.eID;
                            }

                            timeEntryRow.eDescription = o.eDescription;

                            // Both times are stored as text and parsed with the current culture. A
                            // null string gives DateTime.MinValue rather than throwing, while text
                            // that does not parse throws.
                            DateTime dStartOne = Convert.ToDateTime(o.eLocalStart);
                            DateTime dEndOne = Convert.ToDateTime(o.eLocalFinish);
                            decimal decHours = 0;

                            // When no hours are stored, they are derived from the span. A finish
                            // before the start gives negative hours, so 10:00 to 08:00 gives -2.
                            if (o.eHours == 0)
                            {
                                // The whole span in hours, so 08:00 to 10:45 gives 2.75 and a span
                                // of 25 hours gives 25.
                                decHours = (decimal)(dEndOne - dStartOne).TotalHours;
                            }
                            else
                            {
                                decHours = o.eHours;
                                // When hours are stored, they win and the finish is recomputed
                                // from them, so the stored finish is ignored. A start of 08:00
                                // with 1.5 hours sends a finish of 09:30.
                                dEndOne = dStartOne.AddHours((double)decHours);
                            }


                            // Times parsed without an offset are treated as local by
                            // ToUniversalTime. On a device two hours ahead of UTC, a local 08:00
                            // becomes 06:00 UTC.
                            DateTime dStartOneUTC = dStartOne.ToUniversalTime();
                            DateTime dEndOneUTC = dEndOne.ToUniversalTime();

                            // we need to serialize the dates and times before awe send them otherwise they will be treated as a string
                            var sEffectivedDate = JsonConvert.SerializeObject(Convert.ToDateTime(o.eEffectiveDate), microsoftDateFormatSettings);

                            var sLocalStart = JsonConvert.SerializeObject(dStartOne, microsoftDateFormatSettings);
                            var sLocalEnd = JsonConvert.SerializeObject(dEndOne, microsoftDateFormatSettings);

                            var sStart = JsonConvert.SerializeObject(dStartOneUTC, microsoftDateFormatSettings);
                            var sEnd = JsonConvert.SerializeObject(dEndOneUTC, microsoftDateFormatSettings);

                            // The effective date goes over as Microsoft-format date text, like the
                            // four times.
                            timeEntryRow.eEffectiveDate = sEffectivedDate;
                            timeEntryRow.eHours = decHours;
                            timeEntryRow.eFinish = sEnd;
                            timeEntryRow.eLocalFinish = sLocalEnd;
                            timeEntryRow.eLocalStart = sLocalStart;
                            timeEntryRow.eLocation = o.eLocation;
                            timeEntryRow.eOrg3 = o.eOrg3;
                            timeEntryRow.sOrg3 = o.sOrg3;
                            timeEntryRow.eOrg2 = o.eOrg2;
                            timeEntryRow.sOrg2 = o.sOrg2;
                            timeEntryRow.eOrg1 = o.eOrg1;
                            timeEntryRow.sOrg1 = o.sOrg1;
                            timeEntryRow.eOrg0 = o.eOrg0;
                            timeEntryRow.sOrg0 = o.sOrg0;
                            timeEntryRow.eQty = o.eQty;
                            timeEntryRow.eProject0 = o.eProject0;
                            timeEntryRow.eProject1 = o.eProject1;
                            timeEntryRow.eProject2 = o.eProject2;
                            timeEntryRow.eRate = o.eRate;
                            timeEntryRow.eResource = o.eResource;
                            timeEntryRow.eScrap = o.eScrap;

                            // eStart and eFinish carry the UTC values, while eLocalStart and
                            // eLocalFinish carry the local ones, so both forms of each time are
                            // sent.
                            timeEntryRow.eStart = sStart;
                            timeEntryRow.eUserid = o.eUserid;
                            timeEntryRow.eNote = o.eNote;
                            // The session id is the current global one, not one saved with the
                            // row.
                            timeEntryRow.sessionid = Global.Instance.iSessionID;

                            // insert the punch into the SonicWeb server
                            idError = new ReturnIDError();
                            idError.id = -1;
                            idError.errorMessage = "";

                            // Each pending row is posted on its own, so a reply applies to exactly
                            // one row.
                            restRequest = new RestRequest(sweEndPoint + "/submittime", Method.Post); // Method POST
                            restRequest.RequestFormat = DataFormat.Json;
                            restRequest.AddJsonBody(timeEntryRow);

                            RestResponse response = await _swmClient.ExecuteAsync(restRequest);

                            if (response.IsSuccessful == false)
                            {
                                // A failed request keeps the row for the next sync and marks the
                                // sync as failed.
                                var sErrorMsg = response.Content;

                                bSyncSuccess = false;
                                // keep processing the remaining records even if a row failed
                                continue;
                            }
                            else
                            {
                                var responseContent = response.Content;
                                // The reply is read the same way as in the clock sync. A missing
                                // id or errorMessage property, or a non-numeric id, throws and
                                // ends the loop through the catch.
                                var responseJson = JObject.Parse(responseContent);

                                var outputID = responseJson["id"].ToString();
                                var outputError = responseJson["errorMessage"].ToString();

                                idError.id = Convert.ToInt64(outputID);
                                idError.errorMessage = Convert.ToString(outputError);

                                // An id of 0 stops the whole loop, unlike a failed request, which
                                // moves on to the next row. Either way the row stays, and only a
                                // non-zero id leads to its deletion below.
                                if (idError.id == 0)
                                {
                                    bSyncSuccess = false;
                                    break;
                                }
                            }

                            // now delete the row from the time entry table
                            await App.Database.DeleteTimeEntryTableAsync(o);
                        }
                        // next row in the time entry table
                    }

                }
            }
            catch (Exception)
            {
                // The exception is swallowed, so callers only see false, with the rows before the
                // failure already deleted.
                bSyncSuccess = false;
            }

            // True is returned when offline mode is off, when no row was pending, or when every
            // pending row was accepted.
            return bSyncSuccess;
        }

        // END OF FILE
    }
}
