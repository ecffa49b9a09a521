/*
 * Shows the web service URL from the shared static Utilities.SMServices.SMURL in an entry and
 * writes the edited text back when Save is clicked. Failures in either step appear as alerts
 * instead of propagating.
 */
namespace SelteDex.Pages;

public partial class Settings : ContentPage
{
	public Settings()
	{
		InitializeComponent();

        try
        {
            //Set the button backcolor, bordercolor
            btnSave.BackgroundColor = Utilities.FormSettings.FormButtonColor();
            btnSave.BorderColor = Utilities.FormSettings.FormButtonColor();
            btnSave.TextColor = Utilities.FormSettings.FormButtonTextColor();

            webServiceEndPoint.Text = Utilities.SMServices.SMURL;
           
        }
        catch (Exception ex)
        {
            // A constructor cannot await, so the alert task is discarded.
            _ = DisplayAlert("Settings", ex.Message, "OK");
        }
    }

    private void btnSave_Clicked(object sender, EventArgs e)
    {
        try
        {
            // Whatever text is in the entry is assigned as it stands, with no check on its format.
            Utilities.SMServices.SMURL = webServiceEndPoint.Text;

            _ = DisplayAlert("Settings", "Settings saved.", "OK");
        }
        catch (Exception ex)
        {
            _ = DisplayAlert("btnSaveClicked", ex.Message, "OK");
        }
    }
}
