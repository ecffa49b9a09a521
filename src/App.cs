/*
 * Sets up the MAUI app: it lazily opens one SQLite database file shared through a static property,
 * picks the dark or light theme from a stored setting, and starts the window at the login page
 * inside a navigation stack.
 */
namespace SelteDex
{
        public partial class App: Microsoft.Maui.Controls.Application
    {
        static SMDatabase database;
        public static SMDatabase Database
        {
            get
            {
                // Built on first access only, and later reads return the same instance.
                if (database == null)
                {
                    database = new SMDatabase(Path.Combine(
                        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                        "SWMSQLite.db3"));
                }
                return database;
            }
        }

        public App()
        {
            InitializeComponent();        
            
            // Any value other than exactly "Dark", null included, gives the light theme.
            if (SelteDex.Utilities.SMServices.SMTHEME == "Dark")
            {
                Application.Current.UserAppTheme = AppTheme.Dark;
            }
            else
            {
                Application.Current.UserAppTheme = AppTheme.Light;
            }
            
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            // The NavigationPage lets later pages be pushed on top of the login page.
            return new Window(new NavigationPage(new SelteDex.Pages.Login()));
        }
    }
}
