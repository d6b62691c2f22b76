/*
 * Code-behind for a XAML resource dictionary, compiled at build time and kept whole by the linker.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace CylaRen.Views.Account
	{
	[Preserve (AllMembers = true)]
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class Styles : ResourceDictionary
		{
		public Styles ()
			{
			// Loads the entries declared in the XAML; without it the dictionary stays empty.
			InitializeComponent ();
			}
		}
	}
