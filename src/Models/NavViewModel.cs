/*
 * Supplies the navigation menu data as a fixed set of six entries, each pairing display text, an
 * icon image file name and a tag string. The entries are built once per view model instance and
 * handed out through Items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Telerik.Maui.Controls;

namespace SelteDex.Models
{
    public class NavViewModel : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Tags do not always match the text, for example "Time Entry" carries "TimesheetEntry", so
        /// code choosing a page must compare Tag, not Text.
        /// </summary>
        private readonly ObservableCollection<NavViewItem> navigationItems = new ObservableCollection<NavViewItem>()
        {
            { new NavViewItem()
                {Text = "Clock", Icon = "clock_tile_48.png", Tag = "Clock"}
            },
            { new NavViewItem()
                {Text = "Time Entry", Icon = "timeentry_tile_48.png", Tag = "TimesheetEntry"}
            },
            { new NavViewItem()
                {Text = "Project Time Entry", Icon = "project_timeentry_tile_48.png", Tag="ProjectEntry"}
            },
            { new NavViewItem()
                {Text = "Timesheet", Icon = "timesheet_tile_48.png", Tag = "Timesheet"}
            },
            { new NavViewItem()
                {Text = "Request", Icon = "request_tile_48.png", Tag = "Requests"}
            },
            { new NavViewItem()
                {Text = "Schedule", Icon = "schedule_tile_48.png", Tag = "Schedule"}
            }
        };

        /// <summary>
        /// Returns the same ObservableCollection instance, so edits made through this list raise
        /// change notifications to any bound control.
        /// </summary>
        public IList<NavViewItem> Items
        {
            get 
            { 
                return this.navigationItems; 
            }
        }

        private object selectedItem;
    }
}
