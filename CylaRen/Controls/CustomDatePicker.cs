using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Xamarin.Forms;

namespace CylaRen.Controls
{
    /// <summary>
    /// Birthday picker: three pickers titled Month, Day and Year side by side. SelectedItem is an
    /// ObservableCollection&lt;object&gt; of three strings, month "Jan".."Dec", day "01".."31" and
    /// year "1900" to this year; a choice in any picker replaces it with a new collection, and
    /// setting it from outside selects its values. SelectedItem is bound two-way to StartDate
    /// of the BindingContext (a DatePickerViewModel).
    /// </summary>
    public class CustomDatePicker : ContentView
    {
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CustomDatePicker), null, BindingMode.TwoWay, propertyChanged: OnSelectedItemChanged);

        private readonly List<string> _months = new List<string>();
        private readonly List<string> _days = new List<string>();
        private readonly List<string> _years = new List<string>();

        private readonly Picker _monthPicker;
        private readonly Picker _dayPicker;
        private readonly Picker _yearPicker;
        private readonly Grid _columnHeader;

        private double _pickerHeight = -1;
        private Color _selectedItemTextColor = Color.Default;
        private bool _isShowing;

        public CustomDatePicker()
        {
            for (int i = 1; i <= 12; i++) _months.Add(CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(i));
            for (int i = 1; i <= 31; i++) _days.Add(i.ToString("00"));
            for (int i = 1900; i <= DateTime.Now.Year; i++) _years.Add(i.ToString());

            _monthPicker = MakePicker("Month", _months);
            _dayPicker = MakePicker("Day", _days);
            _yearPicker = MakePicker("Year", _years);

            _columnHeader = new Grid { IsVisible = false };
            _columnHeader.Children.Add(new Label { Text = "Month" }, 0, 0);
            _columnHeader.Children.Add(new Label { Text = "Day" }, 1, 0);
            _columnHeader.Children.Add(new Label { Text = "Year" }, 2, 0);

            var pickers = new Grid();
            pickers.Children.Add(_monthPicker, 0, 0);
            pickers.Children.Add(_dayPicker, 1, 0);
            pickers.Children.Add(_yearPicker, 2, 0);

            Content = new StackLayout
            {
                Spacing = 0,
                Children = { _columnHeader, pickers }
            };

            SetBinding(SelectedItemProperty, new Binding(nameof(DatePickerViewModel.StartDate)));
        }

        /// <summary>
        /// Kept only: no header is drawn.
        /// </summary>
        public bool ShowHeader { get; set; }

        /// <summary>
        /// Kept only: no footer is drawn; a choice applies at once.
        /// </summary>
        public bool ShowFooter { get; set; }

        /// <summary>
        /// Shows the labels Month, Day and Year above the pickers.
        /// </summary>
        public bool ShowColumnHeader
        {
            get { return _columnHeader.IsVisible; }
            set { _columnHeader.IsVisible = value; }
        }

        /// <summary>
        /// Kept only: the pickers are always open while the view is visible.
        /// </summary>
        public bool IsOpen { get; set; }

        public Color SelectedItemTextColor
        {
            get { return _selectedItemTextColor; }
            set
            {
                _selectedItemTextColor = value;
                _monthPicker.TextColor = value;
                _dayPicker.TextColor = value;
                _yearPicker.TextColor = value;
            }
        }

        /// <summary>
        /// The view's height request; -1 leaves it to the layout.
        /// </summary>
        public double PickerHeight
        {
            get { return _pickerHeight; }
            set
            {
                _pickerHeight = value;
                HeightRequest = value;
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set
            {
                SetValue(SelectedItemProperty, value);

                // The same list may come back with changed items, which SetValue does not report.
                ShowSelectedItem();
            }
        }

        private Picker MakePicker(string title, List<string> items)
        {
            var picker = new Picker
            {
                Title = title,
                ItemsSource = items,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            picker.SelectedIndexChanged += OnPicker_SelectedIndexChanged;
            return picker;
        }

        private static void OnSelectedItemChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CustomDatePicker)bindable).ShowSelectedItem();
        }

        /// <summary>
        /// Selects the month, day and year of SelectedItem; a value not in a list clears that picker.
        /// </summary>
        private void ShowSelectedItem()
        {
            var date = SelectedItem as IList;

            _isShowing = true;
            _monthPicker.SelectedIndex = IndexOf(_months, date, 0);
            _dayPicker.SelectedIndex = IndexOf(_days, date, 1);
            _yearPicker.SelectedIndex = IndexOf(_years, date, 2);
            _isShowing = false;
        }

        private static int IndexOf(List<string> items, IList date, int column)
        {
            if (date == null || date.Count <= column) return -1;
            return items.IndexOf(date[column] as string);
        }

        /// <summary>
        /// A user's choice: the day is kept within the month, then SelectedItem becomes a new
        /// collection of the three choices (null for a picker with none).
        /// </summary>
        private void OnPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (_isShowing) return;

            _isShowing = true;
            if (_monthPicker.SelectedIndex >= 0 && _yearPicker.SelectedIndex >= 0)
            {
                int daysInMonth = DateTime.DaysInMonth(int.Parse(_years[_yearPicker.SelectedIndex]), _monthPicker.SelectedIndex + 1);
                if (_dayPicker.SelectedIndex >= daysInMonth) _dayPicker.SelectedIndex = daysInMonth - 1;
            }
            _isShowing = false;

            SelectedItem = new ObservableCollection<object>
            {
                _monthPicker.SelectedItem,
                _dayPicker.SelectedItem,
                _yearPicker.SelectedItem
            };
        }
    }
}
