// Stand-in for Syncfusion.XForms.ComboBox.SfComboBox (Syncfusion Xamarin, not served here): a
// drop-down list with no drop-down. ComboBoxSource, SelectedItem, SelectedIndex and Text always
// agree; choosing an item (SelectedItem, SelectedIndex or a matching Text) raises SelectionChanged.
using System;
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SelectionChangedEventArgs : EventArgs
    {
        public SelectionChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class SfComboBox : View
    {
        public static readonly BindableProperty ComboBoxSourceProperty =
            BindableProperty.Create(nameof(ComboBoxSource), typeof(IEnumerable), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSourceChanged());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), null,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfComboBox), -1,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedIndexChanged((int)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfComboBox), string.Empty,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnTextChanged((string)n));

        public static readonly BindableProperty WatermarkProperty =
            BindableProperty.Create(nameof(Watermark), typeof(string), typeof(SfComboBox), string.Empty);

        public static readonly BindableProperty WatermarkColorProperty =
            BindableProperty.Create(nameof(WatermarkColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownBackgroundColorProperty =
            BindableProperty.Create(nameof(DropDownBackgroundColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownTextColorProperty =
            BindableProperty.Create(nameof(DropDownTextColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty ShowBorderProperty =
            BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfComboBox), true);

        public static readonly BindableProperty DropDownCornerRadiusProperty =
            BindableProperty.Create(nameof(DropDownCornerRadius), typeof(double), typeof(SfComboBox), 0.0);

        private bool updating;
        private object chosen;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public IEnumerable ComboBoxSource
        {
            get { return (IEnumerable)GetValue(ComboBoxSourceProperty); }
            set { SetValue(ComboBoxSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public Color WatermarkColor
        {
            get { return (Color)GetValue(WatermarkColorProperty); }
            set { SetValue(WatermarkColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color DropDownBackgroundColor
        {
            get { return (Color)GetValue(DropDownBackgroundColorProperty); }
            set { SetValue(DropDownBackgroundColorProperty, value); }
        }

        public Color DropDownTextColor
        {
            get { return (Color)GetValue(DropDownTextColorProperty); }
            set { SetValue(DropDownTextColorProperty, value); }
        }

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public double DropDownCornerRadius
        {
            get { return (double)GetValue(DropDownCornerRadiusProperty); }
            set { SetValue(DropDownCornerRadiusProperty, value); }
        }

        private void OnSourceChanged()
        {
            if (!updating)
            {
                Select(IndexOf(SelectedItem), chosen == null ? Text : null);
            }
        }

        private void OnSelectedItemChanged(object item)
        {
            if (!updating)
            {
                Select(IndexOf(item), null);
            }
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (!updating)
            {
                Select(index, null);
            }
        }

        private void OnTextChanged(string text)
        {
            if (!updating)
            {
                Select(IndexOf(text), text);
            }
        }

        // Makes the four properties agree on the item at index (none when out of range); with no
        // item, Text keeps textWhenNone (typed text). Raises SelectionChanged when a new item is chosen.
        private void Select(int index, string textWhenNone)
        {
            object previous = chosen;
            object item = ItemAt(index);
            if (item == null)
            {
                index = -1;
            }

            updating = true;
            try
            {
                SelectedIndex = index;
                SelectedItem = item;
                Text = item != null ? item.ToString() : textWhenNone ?? string.Empty;
            }
            finally
            {
                updating = false;
            }

            chosen = item;
            if (item != null && !item.Equals(previous))
            {
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(item));
            }
        }

        private int IndexOf(object value)
        {
            if (value == null || ComboBoxSource == null)
            {
                return -1;
            }

            int index = 0;
            foreach (var item in ComboBoxSource)
            {
                if (value.Equals(item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }

        private object ItemAt(int index)
        {
            if (index < 0 || ComboBoxSource == null)
            {
                return null;
            }

            int i = 0;
            foreach (var item in ComboBoxSource)
            {
                if (i == index)
                {
                    return item;
                }

                i++;
            }

            return null;
        }
    }
}
