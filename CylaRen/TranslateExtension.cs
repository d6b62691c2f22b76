/*
 * Lets XAML look up localized strings by key. Each use sets Text to a resource key, and
 * ProvideValue reads that key from the AppResources resource set in the culture chosen through
 * CrossMultilingual.
 */
using System;
using System.Reflection;
using System.Resources;
using CylaRen.Localize;
using Plugin.Multilingual;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CylaRen
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        const string ResourceId = "CylaRen.Localize.AppResources";

        /// <summary>
        /// Lazy builds the ResourceManager only on the first lookup and shares that one instance
        /// across every use of the extension.
        /// </summary>
        static readonly Lazy<ResourceManager> resmgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Text == null)
            {
                return "";
            }

            var ci = CrossMultilingual.Current.CurrentCultureInfo;
            // The culture is passed explicitly, so the language applied in App.InitApp governs the
            // lookup.
            var translation = resmgr.Value.GetString(Text, ci);

            // A missing key shows the key text itself rather than a blank.
            if (translation == null)
            {
                translation = Text; // returns the key, which gets displayed to the user
            }
            return translation;
        }
    }
}
