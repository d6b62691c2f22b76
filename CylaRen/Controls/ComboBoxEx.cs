using Syncfusion.XForms.ComboBox;

namespace CylaRen.Controls
{
    /// <summary>
    /// Combo box that can carry data through Tag.
    /// </summary>
    public class ComboBoxEx : SfComboBox
    {
        public object Tag { get; set; }
    }
}
