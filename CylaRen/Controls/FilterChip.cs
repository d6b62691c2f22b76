using Syncfusion.XForms.Buttons;

namespace CylaRen.Controls
{
    /// <summary>
    /// Chip for a filter or a choice. Name is the shown text, NameEnglish the key the server
    /// knows it by, ID the catalogue ID; IsSelected is kept by the page that toggles it.
    /// </summary>
    public class FilterChip : SfChip
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string NameEnglish { get; set; }
        public bool IsSelected { get; set; }
        public object Tag { get; set; }
        public object Tag2 { get; set; }

        public FilterChip(string text) : this(text, null, null)
        {
        }

        public FilterChip(string text, string nameEnglish, string imageName)
        {
            Text = text;
            Name = text;
            NameEnglish = nameEnglish;

            if (!string.IsNullOrEmpty(imageName))
            {
                ImageSource = imageName;
                ShowIcon = true;
            }
        }
    }
}
