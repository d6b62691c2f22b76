using Syncfusion.XForms.Buttons;

namespace CylaRen.Controls
{
    /// <summary>
    /// Chip naming one registered product.
    /// </summary>
    public class ProductChip : SfChip
    {
        public ProductChip(string productName)
        {
            Text = productName;
        }
    }
}
