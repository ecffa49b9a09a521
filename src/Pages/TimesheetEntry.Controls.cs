/*
 * Builds the timesheet entry form in code: a scrolling vertical stack of label and input rows,
 * followed by description and note editors and a submit button. InitializeComponent creates each
 * control, keeps it in a field and pairs it with a fixed-width label through CreateRow. Small
 * factory helpers give similar inputs the same size, keyboard and colors. List pickers take their
 * style and templates by key from page resources, or from application resources if the page has
 * none.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics; // For specifying colors
using Telerik.Maui.Controls;

namespace SelteDex.Pages
{
    public partial class TimesheetEntry : ContentPage
    {
        /// <summary>
        /// These fields hold the controls built in InitializeComponent so other members of the
        /// class can use them; they stay null until that method has run.
        /// </summary>
        private Label lblDate;
        private RadDatePicker dpEffectiveDate;
        private Label lblStart;
        private RadTimePicker tpLocalStart;
        private Label lblFinish;
        private RadTimePicker tpLocalFinish;
        private Label lblHours;
        private RadEntry txtHours;
        private Label lblRate;
        private RadListPicker pickRate;
        private Label lblOrg1;
        private RadListPicker pickOrg1;
        private Label lblOrg2;
        private RadListPicker pickOrg2;
        private Label lblOrg3;
        private RadListPicker pickOrg3;
        private Label lblOrg4;
        private RadListPicker pickOrg4;
        private Label lblResource;
        private RadListPicker pickResource;
        private Label lblQuantity;
        private RadEntry txtQuantity;
        private Label lblScrap;
        private RadEntry txtScrap;
        private Label lblLocation;
        private RadListPicker pickLocation;
        private Label lblDescription;
        private Editor txtDescription;
        private Label lblNote;
        private Editor txtNote;
        private RadButton btnSubmit;

        /// <summary>
        /// Assigns Content only after the stack is complete. The ScrollView lets the long form
        /// scroll on short screens, and the bottom padding of 10 keeps the submit button off the
        /// edge.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Timesheet Entry";
            NavigationPage.SetBackButtonTitle(this, "Back");

            var stack = new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Spacing = 10,
                Padding = new Thickness(0, 0, 0, 10)
            };

            lblDate = CreateFieldLabel("Date:");
            dpEffectiveDate = new RadDatePicker();
            stack.Children.Add(CreateRow(lblDate, dpEffectiveDate));

            lblStart = CreateFieldLabel("Start:");
            tpLocalStart = CreateTimePicker("Select a Start time...");
            stack.Children.Add(CreateRow(lblStart, tpLocalStart));

            lblFinish = CreateFieldLabel("Finish:");
            tpLocalFinish = CreateTimePicker("Select a Finish time...");
            stack.Children.Add(CreateRow(lblFinish, tpLocalFinish));

            lblHours = CreateFieldLabel("HOURS:");
            txtHours = new RadEntry
            {
                Placeholder = "Enter Hours",
                Keyboard = Keyboard.Numeric,
                WidthRequest = 200
            };
            stack.Children.Add(CreateRow(lblHours, txtHours));

            lblRate = CreateFieldLabel("Rate:");
            pickRate = CreateListPicker();
            stack.Children.Add(CreateRow(lblRate, pickRate));

            lblOrg1 = CreateFieldLabel("Org1:");
            pickOrg1 = CreateListPicker();
            stack.Children.Add(CreateRow(lblOrg1, pickOrg1));

            lblOrg2 = CreateFieldLabel("Org2");
            pickOrg2 = CreateListPicker();
            stack.Children.Add(CreateRow(lblOrg2, pickOrg2));

            lblOrg3 = CreateFieldLabel("Org3");
            pickOrg3 = CreateListPicker();
            stack.Children.Add(CreateRow(lblOrg3, pickOrg3));

            lblOrg4 = CreateFieldLabel("Org4");
            pickOrg4 = CreateListPicker();
            stack.Children.Add(CreateRow(lblOrg4, pickOrg4));

            lblResource = CreateFieldLabel("Resource");
            pickResource = CreateListPicker();
            stack.Children.Add(CreateRow(lblResource, pickResource));

            lblQuantity = CreateFieldLabel("Quantity");
            txtQuantity = CreateAmountEntry("Enter Quantity");
            stack.Children.Add(CreateRow(lblQuantity, txtQuantity));

            lblScrap = CreateFieldLabel("Scrap");
            txtScrap = CreateAmountEntry("Enter Scrap Amount");
            stack.Children.Add(CreateRow(lblScrap, txtScrap));

            lblLocation = CreateFieldLabel("Location");
            pickLocation = CreateListPicker();
            stack.Children.Add(CreateRow(lblLocation, pickLocation));

            lblDescription = new Label
            {
                Text = "Description",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            stack.Children.Add(lblDescription);

            txtDescription = new Editor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutoSize = EditorAutoSizeOption.TextChanges,
                Placeholder = "Enter Description",
                MaxLength = 250,
                BackgroundColor = Colors.WhiteSmoke
            };
            stack.Children.Add(txtDescription);

            lblNote = new Label
            {
                Text = "Note",
                VerticalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            stack.Children.Add(lblNote);

            txtNote = new Editor
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutoSize = EditorAutoSizeOption.TextChanges,
                Placeholder = "Enter Note",
                BackgroundColor = Colors.WhiteSmoke
            };
            stack.Children.Add(txtNote);

            btnSubmit = new RadButton();
            btnSubmit.SetValue(Button.TextProperty, "Submit");
            btnSubmit.SetValue(Button.FontSizeProperty, Device.GetNamedSize(NamedSize.Default, typeof(RadButton)));
            btnSubmit.SetValue(Button.CornerRadiusProperty, 10);
            btnSubmit.SetValue(Button.BorderWidthProperty, 1d);
            btnSubmit.SetValue(VisualElement.HeightRequestProperty, 50d);
            stack.Children.Add(btnSubmit);

            Content = new ScrollView { Content = stack };
        }

        protected static Label CreateFieldLabel(string text)
        {
            // A WidthRequest of 100 with end alignment puts every label in one right-aligned
            // column, so each input starts at the same horizontal position.
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.End,
                Padding = new Thickness(0, 0, 5, 0),
                WidthRequest = 100
            };
        }

        protected static HorizontalStackLayout CreateRow(View label, View input)
        {
            // The label is added before the input, so it sits to the left of the input.
            var row = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.StartAndExpand };
            row.Children.Add(label);
            row.Children.Add(input);
            return row;
        }

        private static RadTimePicker CreateTimePicker(string placeholder)
        {
            var picker = new RadTimePicker();
            // The format "h:mm tt" shows 12-hour time with an AM/PM marker, such as 2:05 PM.
            picker.SetValue(RadMultiSpinnerPickerBase.SpinnerFormatProperty, "h:mm tt");
            picker.SetValue(PickerContentView.CornerRadiusProperty, new Thickness(10));
            picker.SetValue(RadPickerBase.PlaceholderProperty, placeholder);
            picker.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            picker.SetValue(View.HorizontalOptionsProperty, LayoutOptions.StartAndExpand);
            picker.SetValue(PickerContentView.BackgroundColorProperty, Colors.WhiteSmoke);
            picker.SetValue(VisualElement.WidthRequestProperty, 200d);
            return picker;
        }

        private static RadEntry CreateAmountEntry(string placeholder)
        {
            var entry = new RadEntry();
            entry.SetValue(RadEntry.PlaceholderProperty, placeholder);
            entry.SetValue(RadEntry.CornerRadiusProperty, new CornerRadius(10));
            entry.SetValue(RadEntry.KeyboardProperty, Keyboard.Numeric);
            entry.SetValue(View.HorizontalOptionsProperty, LayoutOptions.EndAndExpand);
            entry.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            entry.SetValue(RadEntry.BackgroundColorProperty, Colors.WhiteSmoke);
            entry.SetValue(VisualElement.WidthRequestProperty, 200d);
            return entry;
        }

        /// <summary>
        /// This is an instance method, unlike the other factories, because LookupResource reads
        /// this page's Resources. A missing key yields null, and that null is what gets set on the
        /// property.
        /// </summary>
        private RadListPicker CreateListPicker()
        {
            var picker = new RadListPicker();
            picker.SetValue(VisualElement.StyleProperty, LookupResource("pcvStyle"));
            picker.SetValue(RadListPicker.ItemTemplateProperty, LookupResource("CodeitemTemplate"));
            picker.SetValue(RadListPicker.SelectedItemTemplateProperty, LookupResource("CodeselectedItemTemplate"));
            picker.SetValue(RadPickerBase.PlaceholderLabelStyleProperty, LookupResource("placeholderLabelStyle"));
            picker.SetValue(RadPickerBase.DisplayLabelStyleProperty, LookupResource("placeholderLabelStyle"));
            return picker;
        }

        /// <summary>
        /// Page resources are checked first, so a page entry wins over an application entry with
        /// the same key. Returns null when neither holds the key or when there is no current
        /// application.
        /// </summary>
        private object LookupResource(string key)
        {
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
