/*
 * Drives a timesheet-entry page's four-level org cascade, its server-defined layout, and the
 * filling of its fields from a saved entry. Each org picker handler stores the picked id in
 * iOrg1ID, iOrg2ID or iOrg3ID and clears every level below it. It then refills the next picker's
 * list (pllOrg2 to pllOrg4) from the getsuborgs endpoint when online, or from App.Database when
 * offline mode is on. LayoutForm applies label text, placeholders and visibility from layout rows.
 * LoadEntry and LoadUserOrg then set pickers top-down, since each later level reads the list the
 * level above just filled. Network calls block on ExecuteAsync, and most failures surface as
 * alerts rather than exceptions.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.Maui.Controls;
using static Microsoft.Maui.Controls.Element;
using SelteDex.Utilities;

using static SelteDex.Utilities.SMServices;

namespace SelteDex.Pages;

public partial class TimesheetEntry : ContentPage
{
    /// <summary>
    /// Handles a new level-1 org: records its id, resets levels 2 to 4, loads level 2's list for
    /// that parent and preselects its first entry. LoadEntry and LoadUserOrg set
    /// pickOrg1.SelectedItem and then read pllOrg2, so they depend on this handler having refilled
    /// pllOrg2 by then.
    /// </summary>
    private void OnPickOrg1Selected(object sender, EventArgs args)
    {
        try
        {
            CodeDetails		current_org;

            // get current picked item
            current_org = (CodeDetails)pickOrg1.SelectedItem;

            // A null selection or a negative id skips the reload and falls to the else branch,
            // which zeroes all four ids; an id of 0 still counts as a pick.
            if (current_org != null && current_org.id >= 0)
            {
                iOrg1ID = current_org.id; // update ID value

                // reset the other dependent org controls
                pickOrg2.ItemsSource = null;
                // Level 2 becomes pickable at once under its own caption, while levels 3 and 4 are
                // locked until level 2 is chosen; their selections and ids are cleared so nothing
                // chosen under the old parent survives.
                pickOrg2.Placeholder = "Select a " + lblOrg2.Text;
                pickOrg2.IsEnabled = true;
                pickOrg2.SelectedItem = null;
                iOrg2ID = 0;

                pickOrg3.ItemsSource = null;
                pickOrg3.Placeholder = "Nothing to pick.";
                pickOrg3.IsEnabled = false;
                pickOrg3.SelectedItem = null;
                iOrg3ID = 0;

                pickOrg4.ItemsSource = null;
                pickOrg4.Placeholder = "Nothing to pick.";
                pickOrg4.IsEnabled = false;
                pickOrg4.SelectedItem = null;
                iOrg4ID = 0;

                // Starts empty, so the server-error path also leaves pllOrg2 with no items and the
                // picker is then locked below.
                List<CodeDetails> suborgs = new List<CodeDetails>();

                    // Online takes precedence: the local database is used only when there is no
                    // internet access and SMOFFLINEMODEENABLED converts to true.
                    if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        // Level 0 asks for the children of a level-1 org, and unused parent slots
                        // are sent as -1; for example, picking org id 12 requests
                        // /getsuborgs/0/12/-1/-1/-1.
                        var request = new RestRequest(SMURL + "/getsuborgs/{level}/{org0}/{org1}/{org2}/{org3}");
                        request.RequestFormat = DataFormat.Json;
                        request.AddUrlSegment("level", 0);
                        request.AddUrlSegment("org0", iOrg1ID);
                        request.AddUrlSegment("org1", -1);
                        request.AddUrlSegment("org2", -1);
                        request.AddUrlSegment("org3", -1);

                        // Blocks the calling thread until the request completes, so the handler
                        // finishes with pllOrg2 already loaded.
                        var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();

                        if (!response.IsSuccessful)
                        {
                            var content = response.Content;
                            pllOrg2 = suborgs;
                            // DisplayAlert is not awaited, so the code goes straight on to lock
                            // the now-empty picker while the alert is showing.
                            DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                        }
                        else
                        {
                            // The body is an envelope whose getsuborgsResult field is itself JSON
                            // text, so it is parsed twice: first the envelope, then that string
                            // into CodeDetails items.
                            SubOrgList result = JsonConvert.DeserializeObject<SubOrgList>(response.Content);
                            suborgs = JsonConvert.DeserializeObject<IEnumerable<CodeDetails>>(result.getsuborgsResult).ToList();
                            pllOrg2 = suborgs;
                        }
                    }
                    else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
                    {
                        // The offline lookup takes the same level number but passes 0, not -1, for
                        // the unused parent slots.
                        suborgs = App.Database.GetSubOrgList((int)0, iOrg1ID, 0, 0, 0);
                        pllOrg2 = suborgs;
                    }
                    else
                    {
                        // When there is neither a network nor offline mode, pllOrg2 is emptied, so
                        // no list of an earlier parent is loaded below.
                        pllOrg2 = suborgs;
                        DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
                    }

                    // load list of suborgs returned to picker
                    if (pllOrg2.Count > 0)
                    {
                        // Items are shown by their code, and the first child is chosen up front,
                        // so a level with a single child needs no action from the user.
                        pickOrg2.ItemsSource = pllOrg2;
                        pickOrg2.DisplayMemberPath = "code";
                        pickOrg2.SelectedItem = pllOrg2[0]; // default to first item returned
                    }

                    // show user picker control for more then 1 item returned, but don't toggle on when loading form data.
                    if(pllOrg2.Count > 1)
                    {
                        // The popup is opened only when iFormMode is 0, so the user can choose
                        // among several children; in other modes the first item simply stays
                        // selected.
                        if (iFormMode == 0)
                        {
                            pickOrg2.ToggleCommand.Execute(null);
                        }
                    }
                    else if(pllOrg2.Count == 1) // if there is only one item, let that be selected value
                    {
                        pickOrg2.SelectedItem = pllOrg2[0];
                    }
                    else // no items found, lock control
                    {
                        // An empty list, whether from no children, a server error or no
                        // connection, leaves level 2 disabled with the nothing-to-pick text.
                        pickOrg2.Placeholder = "Nothing to pick.";
                    pickOrg2.IsEnabled = false;
                }
            }
            else // reset values if nothing is selected
            {
                // Clearing level 1 zeroes all four ids, but leaves the lower pickers' lists and
                // selections as they were.
                iOrg1ID = 0;
                iOrg2ID = 0;
                iOrg3ID = 0;
                iOrg4ID = 0;
            }
        }
        catch (Exception ex)
        {
            // Any exception, such as a response that fails to deserialize, ends here as an alert,
            // with the lower levels left however far the reset had got.
            DisplayAlert("OnPickOrg1Selected Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Same flow one level down: records the level-2 id, resets levels 3 and 4, and loads level 3
    /// for the chosen level-1 and level-2 pair. Unlike the level-1 handler, a null or negative
    /// selection changes nothing.
    /// </summary>
    private void OnPickOrg2Selected(object sender, EventArgs args)
    {
        try
        {
            CodeDetails current_org;

            // get current picked item
            current_org = (CodeDetails)pickOrg2.SelectedItem;

            if (current_org != null && current_org.id >= 0)
            {
                iOrg2ID = current_org.id; // update ID value

                // reset the other dependent org controls
                pickOrg3.ItemsSource = null;
                pickOrg3.Placeholder = "Select a " + lblOrg3.Text;
                pickOrg3.IsEnabled = true;
                // As at level 1, the lower picks are cleared too: Submit reads SelectedItem, so a
                // stale pick would otherwise be sent under the new parent.
                pickOrg3.SelectedItem = null;
                iOrg3ID = 0;

                pickOrg4.ItemsSource = null;
                pickOrg4.Placeholder = "Nothing to pick.";
                pickOrg4.IsEnabled = false;
                pickOrg4.SelectedItem = null;
                iOrg4ID = 0;

                // Starts empty, so both failure paths below leave pllOrg3 without items.
                List<CodeDetails> suborgs = new List<CodeDetails>();

                    if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                    {
                        // Level 1 sends both parent ids; for example, level-1 id 12 and level-2 id
                        // 40 give /getsuborgs/1/12/40/-1/-1.
                        var request = new RestRequest(SMURL + "/getsuborgs/{level}/{org0}/{org1}/{org2}/{org3}");
                        request.RequestFormat = DataFormat.Json;
                        request.AddUrlSegment("level", 1);
                        request.AddUrlSegment("org0", iOrg1ID);
                        request.AddUrlSegment("org1", iOrg2ID);
                        request.AddUrlSegment("org2", -1);
                        request.AddUrlSegment("org3", -1);

                        // Blocks until the response arrives, as at level 1.
                        var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();

                        if (!response.IsSuccessful)
                        {
                            var content = response.Content;
                            pllOrg3 = suborgs;
                            DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                        }
                        else
                        {
                            SubOrgList result = JsonConvert.DeserializeObject<SubOrgList>(response.Content);
                            suborgs = JsonConvert.DeserializeObject<IEnumerable<CodeDetails>>(result.getsuborgsResult).ToList();
                            pllOrg3 = suborgs;
                        }
                    }
                    else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
                    {
                        // Offline: level 1 with both parent ids, and zeros for the remaining
                        // slots.
                        suborgs = App.Database.GetSubOrgList((int)1, iOrg1ID, iOrg2ID, 0, 0);
                        pllOrg3 = suborgs;
                    }
                    else
                    {
                        pllOrg3 = suborgs;
                        DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
                    }

                    // Same loading rule as level 2: a non-empty list selects its first child, and
                    // an empty one disables level 3 further down.
                    if (pllOrg3.Count > 0)
                    {
                        pickOrg3.ItemsSource = pllOrg3;
                        pickOrg3.DisplayMemberPath = "code";
                        pickOrg3.SelectedItem = pllOrg3[0]; // default to first item returned
                    }

                    // show user picker control for more then 1 item returned, but don't toggle on when loading form data.
                    if (pllOrg3.Count > 1)
                    {
                        // Opens the level-3 popup only in interactive mode, that is, when
                        // iFormMode is 0.
                        if (iFormMode == 0)
                        {
                            pickOrg3.ToggleCommand.Execute(null);
                        }
                    }
                    else if (pllOrg3.Count == 1) // if there is only one item, let that be selected value
                    {
                        pickOrg3.SelectedItem = pllOrg3[0];
                    }
                    else // no items found, lock control
                    {
                        pickOrg3.Placeholder = "Nothing to pick.";
                    pickOrg3.IsEnabled = false;
                }
            }
        }
        catch (Exception ex)
        {
            // The alert title names this handler, so errors can be told apart from those of the
            // other levels.
            DisplayAlert("OnPickOrg2Selected Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Third level of the cascade. It resets level 4 and reloads it for the chosen level-1,
    /// level-2 and level-3 orgs.
    /// </summary>
    private void OnPickOrg3Selected(object sender, EventArgs args)
    {
        try
        {
            CodeDetails current_org = (CodeDetails)pickOrg3.SelectedItem;
            if (current_org != null && current_org.id >= 0)
            {
                iOrg3ID = current_org.id; // update ID value
                // reset the dependent org control
                pickOrg4.ItemsSource = null;
                // Level 4 is the last level, so only its own picker and id are reset; there is no
                // list below it to clear.
                pickOrg4.Placeholder = "Select a " + lblOrg4.Text;
                pickOrg4.IsEnabled = true;
                pickOrg4.SelectedItem = null;
                iOrg4ID = 0;

                List<CodeDetails> suborgs = new List<CodeDetails>();
                if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    // Level 2 carries all three parent ids; for example, 12, 40 and 7 give
                    // /getsuborgs/2/12/40/7/-1.
                    var request = new RestRequest(SMURL + "/getsuborgs/{level}/{org0}/{org1}/{org2}/{org3}");
                    request.RequestFormat = DataFormat.Json;
                    request.AddUrlSegment("level", 2);
                    request.AddUrlSegment("org0", iOrg1ID);
                    request.AddUrlSegment("org1", iOrg2ID);
                    request.AddUrlSegment("org2", iOrg3ID);
                    request.AddUrlSegment("org3", -1);
                    var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
                    // Success is tested first here, but the outcome matches the other levels: a
                    // failure leaves pllOrg4 empty and shows the status.
                    if (response.IsSuccessful)
                    {
                        SubOrgList result = JsonConvert.DeserializeObject<SubOrgList>(response.Content);
                        suborgs = JsonConvert.DeserializeObject<IEnumerable<CodeDetails>>(result.getsuborgsResult).ToList();
                        pllOrg4 = suborgs;
                    }
                    else
                    {
                        pllOrg4 = suborgs;
                        DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                    }
                }
                else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
                {
                    // Offline: level 2 with three parent ids and 0 in the last slot.
                    suborgs = App.Database.GetSubOrgList((int)2, iOrg1ID, iOrg2ID, iOrg3ID, 0);
                    pllOrg4 = suborgs;
                }
                else
                {
                    pllOrg4 = suborgs;
                    DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
                }
                if (pllOrg4.Count > 0)
                {
                    pickOrg4.ItemsSource = pllOrg4;
                    pickOrg4.DisplayMemberPath = "code";
                    pickOrg4.SelectedItem = pllOrg4[0]; // default to first item returned
                }
                // show user picker control for more then 1 item returned, but don't toggle on when loading form data.
                if (pllOrg4.Count > 1)
                {
                    if (iFormMode == 0)
                    {
                        pickOrg4.ToggleCommand.Execute(null);
                    }
                }
                else if (pllOrg4.Count == 0) // no items found, lock control
                {
                    pickOrg4.Placeholder = "Nothing to pick.";
                    pickOrg4.IsEnabled = false;
                }
            }
        }
        catch (Exception ex)
        {
            DisplayAlert("OnPickOrg3Selected Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Preselects the signed-in user's own org path for a new entry. Each level is found by its
    /// code, and picking it lets the cascade load the next list. Where the user's org can't be
    /// had (no stored user or org), the pickers stay at None.
    /// </summary>
    private void LoadUserOrg()
    {
        // Each step selects one level and then reads the next level's list, so the order 1 to 4
        // matters. If uo is null or any lookup throws, the exception is swallowed and the
        // remaining levels are left as they are.
        try
        {
            UserOrg uo = App.Database.GetUserOrg(iUserID);
            // A stored id of 0 means the user has no org at that level. The match itself is by
            // code through SetOrgPicker, which falls back to index 0 when no code matches.
            if (uo.iOrg0 != 0)
                pickOrg1.SelectedItem = pllOrg1[SetOrgPicker(1, uo.sOrg0)];
            // pllOrg2 is read after pickOrg1 was set just above, so it is meant to hold the
            // children of the user's level-1 org; a null list skips this level.
            if (uo.iOrg1 != 0 && pllOrg2 != null)
                pickOrg2.SelectedItem = pllOrg2[SetOrgPicker(2, uo.sOrg1)];
            if (uo.iOrg2 != 0 && pllOrg3 != null)
                pickOrg3.SelectedItem = pllOrg3[SetOrgPicker(3, uo.sOrg2)];
            if (uo.iOrg3 != 0 && pllOrg4 != null)
                pickOrg4.SelectedItem = pllOrg4[SetOrgPicker(4, uo.sOrg3)];
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Shows or hides the inputs and Submit together. lblDate stays, as it carries the message
    /// when there is no data source.
    /// </summary>
    private void ControlsVisable(bool bVisable)
    {
        // Only IsVisible is changed; enabled state and values are kept, so hiding the form and
        // showing it again restores it as it was.
        foreach (View v in new View[] { dpEffectiveDate, lblStart, tpLocalStart, lblFinish, tpLocalFinish, lblHours, txtHours, lblRate, pickRate,
                                        lblOrg1, pickOrg1, lblOrg2, pickOrg2, lblOrg3, pickOrg3, lblOrg4, pickOrg4, lblResource, pickResource,
                                        lblQuantity, txtQuantity, lblScrap, txtScrap, lblLocation, pickLocation, lblDescription, txtDescription,
                                        lblNote, txtNote, btnSubmit })
        {
            v.IsVisible = bVisable;
        }
    }

    /// <summary>
    /// The read-only view: the inputs can't be changed and Submit is not offered.
    /// </summary>
    private void ControlsReadOnly(bool bReadOnly)
    {
        // Labels are left out because they take no input. Passing false re-enables every listed
        // input, including pickOrg3 and pickOrg4 even where the cascade had disabled them.
        foreach (View v in new View[] { dpEffectiveDate, tpLocalStart, tpLocalFinish, txtHours, pickRate, pickOrg1, pickOrg2, pickOrg3, pickOrg4,
                                        pickResource, txtQuantity, txtScrap, pickLocation, txtDescription, txtNote })
        {
            v.IsEnabled = !bReadOnly;
        }
        // Submit is hidden rather than disabled, so calling with false shows it again even after
        // ControlsVisable(false) hid it.
        btnSubmit.IsVisible = !bReadOnly;
    }

    /// <summary>
    /// Keeps the description within the 250 characters that Submit cuts it to.
    /// </summary>
    private void OnDescriptionTextChanged(object sender, TextChangedEventArgs e)
    {
        // Setting Text raises TextChanged again with exactly 250 characters, which this check lets
        // through, so the cut does not loop; for example, pasting 300 characters keeps the first
        // 250.
        if (e.NewTextValue != null && e.NewTextValue.Length > 250)
        {
            txtDescription.Text = e.NewTextValue.Substring(0, 250);
        }
    }

    /// <summary>
    /// Reads the layout rows for the TimesheetEntry form and applies each row's heading and visible
    /// flag to the matching label and input. Rows come from getlayoutform when online or from
    /// LookupLayout offline; with neither, the inputs are hidden and lblDate carries the connection
    /// message.
    /// </summary>
    private void LayoutForm()
    {

        try
        {
            // Everything is shown first, so a control without a matching row stays visible, and
            // the rows below then set visibility control by control.
            ControlsVisable(true);

                if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
                {
                    var request = new RestRequest(SMURL + "/getlayoutform/{formname}");
                    request.RequestFormat = DataFormat.Json;
                    request.AddUrlSegment("formname", "TimesheetEntry");

                    var response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();

                    if (!response.IsSuccessful)
                    {
                        var content = response.Content;
                        DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
                    }
                    else
                    {
                        // Like getsuborgsResult, getlayoutformResult is JSON text inside the
                        // envelope, so it is parsed a second time into the list of LayoutDetails.
                        FormLayoutList result = JsonConvert.DeserializeObject<FormLayoutList>(response.Content);
                        List<LayoutDetails> results = JsonConvert.DeserializeObject<List<LayoutDetails>>(result.getlayoutformResult);
                        formll = results;
                    }
                }
                else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
                {
                    List<LayoutDetails> results = App.Database.LookupLayout("TimesheetEntry");
                    formll = results;
                }
                else
                {
                    // IsBusy is cleared and the inputs are hidden, leaving lblDate, which is
                    // outside ControlsVisable's list, to show the message.
                    IsBusy = false;
                    ControlsVisable(false);
                    lblDate.Text = "No Reponse from Server, please check your network connection and try again.";
                }

                // turn on/off controls and set values
                if (formll != null)
                {
                    if (formll.Count > 0)
                    {
                        foreach (LayoutDetails details in formll)
                        {
                            // Only rows in the rgNormal container are applied. info is the heading
                            // passed through Conversions.ToTitleCase for placeholders and popup
                            // headers, while labels use the heading as given plus a colon.
                            if (details.container == "rgNormal")
                            {
                                string info = details.heading;
                                info = Conversions.ToTitleCase(info);

                            // Layout control names number the orgs from zero (Org0 to Org3) while
                            // the pickers number from one, so Org0 drives pickOrg1. A control name
                            // with no case here is passed over.
                            switch (details.control)
                                {
                                    case "EffectiveDate":
                                        lblDate.Text = details.heading + ":";
                                        lblDate.IsVisible = details.visible;
                                        dpEffectiveDate.IsVisible = details.visible;
                                        break;
                                    case "Local_Start":
                                        lblStart.Text = details.heading + ":";
                                        lblStart.IsVisible = details.visible;
                                        tpLocalStart.IsVisible = details.visible;
                                        break;
                                    case "Local_Finish":
                                        lblFinish.Text = details.heading + ":";
                                        lblFinish.IsVisible = details.visible;
                                        tpLocalFinish.IsVisible = details.visible;
                                        break;
                                    case "Org0":
                                        lblOrg1.Text = details.heading + ":";
                                        lblOrg1.IsVisible = details.visible;
                                        pickOrg1.Placeholder = "Select a " + info;
                                        pickOrg1.IsVisible = details.visible;
                                        pickOrg1.PopupSettings.HeaderLabelText = "Select a " + info;
                                        break;
                                    case "Org1":
                                        lblOrg2.Text = details.heading + ":";
                                        lblOrg2.IsVisible = details.visible;
                                        pickOrg2.Placeholder = "Select a " + info;
                                        pickOrg2.IsVisible = details.visible;
                                        pickOrg2.PopupSettings.HeaderLabelText = "Select a " + info;
                                        break;
                                    case "Org2":
                                        lblOrg3.Text = details.heading + ":";
                                        lblOrg3.IsVisible = details.visible;
                                        pickOrg3.Placeholder = "Select a " + info;
                                        pickOrg3.IsVisible = details.visible;
                                        pickOrg3.PopupSettings.HeaderLabelText = "Select a " + info;
                                        break;
                                    // Rate, Resource and Location get the same placeholder and
                                    // popup header treatment as the org pickers.
                                    case "Rate":
                                        lblRate.Text = details.heading + ":";
                                        lblRate.IsVisible = details.visible;
                                    pickRate.Placeholder = "Select a " + info;
                                    pickRate.IsVisible = details.visible;
                                    pickRate.PopupSettings.HeaderLabelText = "Select a " + info;
                                        break;
                                    case "Resource":
                                        lblResource.Text = details.heading + ":";
                                        lblResource.IsVisible = details.visible;
                                    pickResource.Placeholder = "Select a " + info;
                                    pickResource.IsVisible = details.visible;
                                    pickResource.PopupSettings.HeaderLabelText = "Select a " + info;
                                    break;
                                case "Location":
                                    lblLocation.Text = details.heading + ":";
                                    lblLocation.IsVisible = details.visible;
                                    pickLocation.Placeholder = "Select a " + info;
                                    pickLocation.IsVisible = details.visible;
                                    pickLocation.PopupSettings.HeaderLabelText = "Select a " + info;
                                    break;
                                    case "Quantity":
                                        lblQuantity.Text = details.heading + ":";
                                        lblQuantity.IsVisible = details.visible;
                                    txtQuantity.Placeholder = "Enter " + info;
                                    txtQuantity.IsVisible = details.visible;
                                        break;
                                    case "Scrap":
                                        lblScrap.Text = details.heading + ":";
                                        lblScrap.IsVisible = details.visible;
                                    txtScrap.Placeholder = "Enter " + info;
                                    txtScrap.IsVisible = details.visible;
                                        break;
                                    // Desc and Note receive no placeholder, only label text and
                                    // visibility.
                                    case "Desc":
                                        lblDescription.Text = details.heading + ":";
                                        lblDescription.IsVisible = details.visible;
                                        txtDescription.IsVisible = details.visible;
                                        break;
                                    case "Note":
                                        lblNote.Text = details.heading + ":";
                                        lblNote.IsVisible = details.visible;
                                        txtNote.IsVisible = details.visible;
                                        break;
                                    case "Org3":
                                        lblOrg4.Text = details.heading + ":";
                                        lblOrg4.IsVisible = details.visible;
                                        pickOrg4.Placeholder = "Select a " + info;
                                    pickOrg4.IsVisible = details.visible;
                                    pickOrg4.PopupSettings.HeaderLabelText = "Select a " + info;
                                    break;
                                    // Hours sets only its label, so txtHours keeps the visibility
                                    // ControlsVisable gave it.
                                    case "Hours":
                                        lblHours.Text = details.heading + ":";
                                        lblHours.IsVisible = details.visible;
                                        break;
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
    /// Fills the form from a saved row: dates and times first, then pickers by id and text boxes by
    /// value. The org levels go in order 1 to 4, because each step reads pllOrg2 to pllOrg4, which
    /// the level handlers refill when the level above is set.
    /// </summary>
    private void LoadEntry(TimeEntryRow? teRow)
    {
        // Stays true unless there is neither network nor offline mode, in which case no field is
        // touched.
        var continueBuilder = true;

        try
        {

            JsonSerializerSettings settings = new JsonSerializerSettings();
            // In the online branch, each date string is parsed as JSON by Json.NET before
            // Convert.ToDateTime; offline, the text goes to Convert.ToDateTime directly. Which
            // branch runs depends on current connectivity.
            settings.DateFormatHandling = Newtonsoft.Json.DateFormatHandling.MicrosoftDateFormat;

            DateTime teDate = new DateTime();
            DateTime teStart = new DateTime();
            DateTime teFinish = new DateTime();

            // convert Effective date to datetime
            if (Connectivity.NetworkAccess == Microsoft.Maui.Networking.NetworkAccess.Internet)
            {
                // A null teRow throws on first use in either branch and ends in the catch alert.
                teDate = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eEffectiveDate, settings));
                teStart = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eLocalStart, settings));
                teFinish = Convert.ToDateTime(JsonConvert.DeserializeObject(teRow.eLocalFinish, settings));
            }
            else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
            {
                teDate = Convert.ToDateTime(teRow.eEffectiveDate);
                teStart = Convert.ToDateTime(teRow.eLocalStart);
                teFinish = Convert.ToDateTime(teRow.eLocalFinish);
            }
            else
            {
                continueBuilder = false;
                DisplayAlert("Sonic Mobile", "No Reponse from Server, please check your network connection and try again.", "OK");
            }

            if (continueBuilder)
            {
                // Only the time of day of the start and finish values is used; their date parts
                // are dropped.
                dpEffectiveDate.Date = teDate;
                tpLocalStart.Time = teStart.TimeOfDay;
                tpLocalFinish.Time = teFinish.TimeOfDay;

                // always show hours unless it is 0
                if (teRow.eHours != (decimal)0)
                {
                    txtHours.Text = teRow.eHours.ToString();
                }

                // pick the selected RATE value in menu
                if (teRow.eRate != 0)
                {
                    // Finds the index of the item with the matching id. When none matches,
                    // FirstOrDefault yields 0 and the first rate is picked; for example, ids [3,
                    // 5, 9] with eRate 5 give index 1, and eRate 7 gives 0. An empty list makes
                    // the indexer throw, ending the load in the catch alert with the later fields
                    // unfilled.
                    var indexRate = pllRate.Where(rate => rate.id == teRow.eRate).Select(rate => pllRate.IndexOf(rate)).FirstOrDefault();
                    pickRate.SelectedItem = pllRate[indexRate];
                }

                // A stored 0 means no value at that level, so the picker is left as it is.
                if (teRow.eOrg0 != 0)
                {
                    var indexOrg = pllOrg1.Where(org => org.id == teRow.eOrg0).Select(org1 => pllOrg1.IndexOf(org1)).FirstOrDefault();
                    pickOrg1.SelectedItem = pllOrg1[indexOrg];
                }

                if (teRow.eOrg1 != 0)
                {
                    // pllOrg2 is read right after pickOrg1 was set, so it is meant to hold the
                    // children of the saved level-1 org; the same holds for levels 3 and 4 below.
                    var indexOrg = pllOrg2.Where(org => org.id == teRow.eOrg1).Select(org2 => pllOrg2.IndexOf(org2)).FirstOrDefault();
                    pickOrg2.SelectedItem = pllOrg2[indexOrg];
                }

                if (teRow.eOrg2 != 0)
                {
                    var indexOrg = pllOrg3.Where(org => org.id == teRow.eOrg2).Select(org3 => pllOrg3.IndexOf(org3)).FirstOrDefault();
                    pickOrg3.SelectedItem = pllOrg3[indexOrg];
                }

                if (teRow.eOrg3 != 0)
                {
                    var indexOrg = pllOrg4.Where(org => org.id == teRow.eOrg3).Select(org4 => pllOrg4.IndexOf(org4)).FirstOrDefault();
                    pickOrg4.SelectedItem = pllOrg4[indexOrg];
                }

                if (teRow.eResource != 0)
                {
                    // Resource and, further down, Location use the same id-to-index lookup as
                    // rates, with the same fallback to the first item.
                    var indexRes = pllResource.Where(resource => resource.id == teRow.eResource).Select(resource => pllResource.IndexOf(resource)).FirstOrDefault();
                    pickResource.SelectedItem = pllResource[indexRes];
                }

                // Zero quantity and zero scrap leave their boxes untouched, the same rule as
                // hours.
                if (teRow.eQty != (decimal)0)
                {
                    txtQuantity.Text = teRow.eQty.ToString();
                }

                if (teRow.eScrap != (decimal)0)
                {
                    txtScrap.Text = teRow.eScrap.ToString();
                }

                // pick the selected LOCATION value in menu
                if (teRow.eLocation != 0)
                {
                    var indexLocation = pllLocation.Where(location => location.id == teRow.eLocation).Select(location => pllLocation.IndexOf(location)).FirstOrDefault();
                    pickLocation.SelectedItem = pllLocation[indexLocation];
                }

                // fill notes/description
                if (teRow.eDescription != "" && teRow.eDescription != null)
                {
                    txtDescription.Text = teRow.eDescription.ToString();
                }

                if (teRow.eNote != "" && teRow.eNote != null)
                {
                    txtNote.Text = teRow.eNote.ToString();
                }


            }
        }
        catch (Exception ex)
        {
            // Errors are reported but not rethrown, so fields set before the failure keep their
            // new values.
            DisplayAlert("LoadEntry Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Returns, for level iOrgPicker (1 to 4), the index of the first item whose code starts with
    /// sValue. It returns 0 when nothing matches, the level is out of range, or the search throws,
    /// for instance on a null list, code or sValue. For example, codes [A100, B200, B210] and
    /// sValue B2 give 1.
    /// </summary>
    private int SetOrgPicker(int iOrgPicker, string sValue)
    {
        var iIndex = 0;

        try
        {
            switch (iOrgPicker)
            {
                case 1:
                    for (int i = 0; i <= pllOrg1.Count - 1; i++)
                    {
                        // StartsWith without a comparison argument is culture-sensitive and
                        // matches prefixes, so when sValue is a prefix of several codes the
                        // earliest one wins.
                        if (pllOrg1[i].code.StartsWith(sValue))
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    break;
                case 2:
                    for (int i = 0; i <= pllOrg2.Count - 1; i++)
                    {
                        if (pllOrg2[i].code.StartsWith(sValue))
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    break;
                case 3:
                    for (int i = 0; i <= pllOrg3.Count - 1; i++)
                    {
                        if (pllOrg3[i].code.StartsWith(sValue))
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    break;
                case 4:
                    for (int i = 0; i <= pllOrg4.Count - 1; i++)
                    {
                        if (pllOrg4[i].code.StartsWith(sValue))
                        {
                            iIndex = i;
                            break;
                        }
                    }
                    break;
                default:
                    iIndex = 0;
                    break;
            }
        }
        catch (Exception)
        {
            iIndex = 0;
        }

        return iIndex;
    }
}
