using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace CylaRen.Controls
{
    /// <summary>
    /// Binding context of a CustomDatePicker. StartDate holds month, day and year as strings, in
    /// the picker's form ("Jan", "01", "1990"); it starts at today and follows the picker.
    /// </summary>
    public class DatePickerViewModel
    {
        public ObservableCollection<object> StartDate { get; set; }

        public DatePickerViewModel()
        {
            var today = DateTime.Now;
            StartDate = new ObservableCollection<object>
            {
                CultureInfo.InvariantCulture.DateTimeFormat.GetAbbreviatedMonthName(today.Month),
                today.Day.ToString("00"),
                today.Year.ToString()
            };
        }
    }
}
