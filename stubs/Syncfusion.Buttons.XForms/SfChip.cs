// Stand-in for Syncfusion.XForms.Buttons.SfChip, SfChipGroup and SfChipsType (Syncfusion Xamarin,
// not served here). The group shows its chips in ChipLayout and, for the Choice and Filter types,
// takes a tapped chip as its SelectedItem before the chip's Clicked is raised.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SfChipsType
    {
        Input,
        Choice,
        Filter,
        Action
    }

    public class SfChip : SfButton
    {
        public static readonly BindableProperty ShowCloseButtonProperty =
            BindableProperty.Create(nameof(ShowCloseButton), typeof(bool), typeof(SfChip), false);

        public static readonly BindableProperty CloseButtonColorProperty =
            BindableProperty.Create(nameof(CloseButtonColor), typeof(Color), typeof(SfChip), Color.Default);

        /// <summary>
        /// This is only a stored flag: no close button is shown or tapped, so no chip is ever
        /// removed through it, unlike Syncfusion, where closing an Input chip removes it from its
        /// group.
        /// </summary>
        public bool ShowCloseButton
        {
            get { return (bool)GetValue(ShowCloseButtonProperty); }
            set { SetValue(ShowCloseButtonProperty, value); }
        }

        public Color CloseButtonColor
        {
            get { return (Color)GetValue(CloseButtonColorProperty); }
            set { SetValue(CloseButtonColorProperty, value); }
        }

        internal SfChipGroup Group { get; set; }

        internal override void OnTapped()
        {
            if (Group != null)
            {
                Group.OnChipTapped(this);
            }
        }
    }

    public class SfChipGroup : ContentView
    {
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfChipGroup), null);

        private Layout<View> chipLayout;

        public SfChipGroup()
        {
            Items.CollectionChanged += OnItemsChanged;
            ChipLayout = new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap };
        }

        public ObservableCollection<SfChip> Items { get; } = new ObservableCollection<SfChip>();

        public SfChipsType Type { get; set; } = SfChipsType.Input;

        /// <summary>
        /// These colours are plain properties and are never applied to any chip in this stub,
        /// whereas Syncfusion's group styles its chips with them, selected ones included.
        /// </summary>
        public Color ChipBackgroundColor { get; set; } = Color.Default;

        public Color ChipTextColor { get; set; } = Color.Default;

        public Color SelectedChipBackgroundColor { get; set; } = Color.Default;

        public Color SelectedChipTextColor { get; set; } = Color.Default;

        public Color SelectionIndicatorColor { get; set; } = Color.Default;

        /// <summary>The chosen chip (Choice and Filter types), or null.</summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>The layout the chips are shown in; it is the group's Content.</summary>
        public Layout<View> ChipLayout
        {
            get
            {
                return chipLayout;
            }

            set
            {
                if (chipLayout != null)
                {
                    chipLayout.Children.Clear();
                }

                chipLayout = value ?? new FlexLayout { Direction = FlexDirection.Row, Wrap = FlexWrap.Wrap };
                foreach (var chip in Items)
                {
                    chipLayout.Children.Add(chip);
                }

                Content = chipLayout;
            }
        }

        internal void OnChipTapped(SfChip chip)
        {
            // For the Filter type this stub keeps only the last tapped chip as SelectedItem,
            // unlike Syncfusion, where several Filter chips can be selected at once.
            if (Type == SfChipsType.Choice || Type == SfChipsType.Filter)
            {
                SelectedItem = chip;
            }
        }

        private void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (var view in chipLayout.Children)
            {
                if (view is SfChip old && old.Group == this && !Items.Contains(old))
                {
                    old.Group = null;
                }
            }

            chipLayout.Children.Clear();
            foreach (var chip in Items)
            {
                chip.Group = this;
                chipLayout.Children.Add(chip);
            }

            if (SelectedItem is SfChip selected && !Items.Contains(selected))
            {
                SelectedItem = null;
            }
        }
    }
}
