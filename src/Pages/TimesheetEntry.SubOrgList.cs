/*
 * Nested inside the TimesheetEntry page class, SubOrgList carries one settable string property.
 */
using Microsoft.Maui.Controls;
using System.Data.Common;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Timers;
using Telerik.Maui.Controls;

namespace SelteDex.Pages;

public partial class TimesheetEntry : ContentPage
{

    public class SubOrgList
    {
        /// <summary>
        /// Starts as null until assigned, so readers must handle that case.
        /// </summary>
        public string getsuborgsResult { get; set; } = null;
    }
}
