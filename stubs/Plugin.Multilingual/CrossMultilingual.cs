// Stand-in for Plugin.Multilingual (not served here): setting CurrentCultureInfo sets the culture
// that text resources and formatting use, for this thread and for threads started later.
using System.Globalization;
using System.Threading;

namespace Plugin.Multilingual
{
    public interface IMultilingual
    {
        CultureInfo CurrentCultureInfo { get; set; }
    }

    public static class CrossMultilingual
    {
        public static IMultilingual Current { get; } = new MultilingualImplementation();
    }

    public class MultilingualImplementation : IMultilingual
    {
        private CultureInfo current;

        /// <summary>The culture last set, or the thread's UI culture before any is set.</summary>
        public CultureInfo CurrentCultureInfo
        {
            get
            {
                return current ?? CultureInfo.CurrentUICulture;
            }

            set
            {
                current = value;
                CultureInfo.DefaultThreadCurrentCulture = value;
                CultureInfo.DefaultThreadCurrentUICulture = value;
                Thread.CurrentThread.CurrentCulture = value;
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }
    }
}
