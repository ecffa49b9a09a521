using Newtonsoft.Json;
using RestSharp;
using Telerik.Maui.Controls;
using static SelteDex.Utilities.SMServices;

namespace SelteDex.Pages;

/// <summary>
/// Project Time Entry: the Time Entry page with a project chosen down three levels. Each lower
/// level is cleared and reloaded when a higher one changes, as the org cascade does.
/// </summary>
public class ProjectEntry : TimesheetEntry
{
    private readonly RadListPicker[] pickProject = new RadListPicker[3];
    private readonly bool bReadOnlyView;

    public ProjectEntry(TimeEntryRow teRow, bool bReadOnly) : base(teRow, bReadOnly)
    {
        try
        {
            Title = Global.Instance.sMenuProjectTimeText;
            bReadOnlyView = bReadOnly;

            // The project rows go right after the hours row.
            var stack = (Layout)((ScrollView)Content).Content;
            for (int i = 0; i < 3; i++)
            {
                int iLevel = i;
                pickProject[i] = new RadListPicker { DisplayMemberPath = "projcode", Placeholder = "Nothing to pick.", IsEnabled = false };
                pickProject[i].SelectionChanged += (s, e) => OnPickProjectSelected(iLevel);
                stack.Children.Insert(4 + i, CreateRow(CreateFieldLabel("Project" + (i + 1) + ":"), pickProject[i]));
            }
            LoadProjects(0, 0);

            // An entry opened to edit or view shows its own project path.
            long[] ids = { teRow.eProject0, teRow.eProject1, teRow.eProject2 };
            for (int i = 0; i < 3 && ids[i] != 0; i++)
            {
                pickProject[i].SelectedItem = (pickProject[i].ItemsSource as List<ProjectLevelDetails>)?.FirstOrDefault(p => p.projid == ids[i]);
            }
        }
        catch (Exception ex)
        {
            DisplayAlert("ProjectEntry Error", ex.Message, "OK");
        }
    }

    private void OnPickProjectSelected(int iLevel)
    {
        try
        {
            for (int i = iLevel + 1; i < 3; i++)
            {
                pickProject[i].ItemsSource = null;
                pickProject[i].SelectedItem = null;
                pickProject[i].Placeholder = "Nothing to pick.";
                pickProject[i].IsEnabled = false;
            }
            var project = pickProject[iLevel].SelectedItem as ProjectLevelDetails;
            if (iLevel < 2 && project != null && project.projid != 0)
            {
                LoadProjects(iLevel + 1, project.projid);
            }
        }
        catch (Exception ex)
        {
            DisplayAlert("OnPickProjectSelected Error", ex.Message, "OK");
        }
    }

    /// <summary>
    /// Fills one level: the top-level projects, or the children of the chosen parent, from the
    /// server when online or from the stored projects when offline mode is enabled.
    /// </summary>
    private void LoadProjects(int iLevel, long iParentID)
    {
        List<ProjectLevelDetails> projects = null;
        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
        {
            var request = iLevel == 0 ? new RestRequest(SMURL + "/getprojectlist/{user}") : new RestRequest(SMURL + "/getsubprojectlist/{projid}");
            request.RequestFormat = DataFormat.Json;
            if (iLevel == 0)
                request.AddUrlSegment("user", iUserID);
            else
                request.AddUrlSegment("projid", iParentID);
            RestResponse response = _swmClient.ExecuteAsync(request).GetAwaiter().GetResult();
            if (response.IsSuccessful)
            {
                // The list is a JSON string inside the result field, so it is deserialized twice.
                string sList = iLevel == 0 ? JsonConvert.DeserializeObject<TopProjectLevelList>(response.Content).getprojectlistResult
                                           : JsonConvert.DeserializeObject<ProjectLevelList>(response.Content).getsubprojectlistResult;
                projects = JsonConvert.DeserializeObject<List<ProjectLevelDetails>>(sList);
            }
            else
            {
                DisplayAlert("Sonic Mobile", "Server Error. Status: " + response.StatusCode + "-" + response.StatusDescription, "OK");
            }
        }
        else if (Convert.ToBoolean(SMOFFLINEMODEENABLED))
        {
            projects = iLevel == 0 ? App.Database.GetProjectList("", 0) : App.Database.GetSubProjectList(iParentID);
        }

        if (projects == null || projects.Count == 0)
        {
            return;
        }
        projects.Insert(0, new ProjectLevelDetails { projid = 0, projcode = " ", projdescrip = "None" });
        pickProject[iLevel].ItemsSource = projects;
        pickProject[iLevel].Placeholder = "Select a Project";
        pickProject[iLevel].IsEnabled = !bReadOnlyView;
        pickProject[iLevel].SelectedItem = projects[0];
    }

    protected override void SetProject(TimeEntryRow eRow)
    {
        var p0 = pickProject[0].SelectedItem as ProjectLevelDetails;
        var p1 = pickProject[1].SelectedItem as ProjectLevelDetails;
        var p2 = pickProject[2].SelectedItem as ProjectLevelDetails;
        eRow.eProject0 = p0?.projid ?? 0;
        eRow.sProject0 = p0?.projid > 0 ? p0.projcode : "";
        eRow.eProject1 = p1?.projid ?? 0;
        eRow.sProject1 = p1?.projid > 0 ? p1.projcode : "";
        eRow.eProject2 = p2?.projid ?? 0;
        eRow.sProject2 = p2?.projid > 0 ? p2.projcode : "";
    }
}
