/*
 * Code-behind for a compiled-XAML repeater view whose share clicks go to one shared handler held
 * by TestSessions.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Evrimex.CPDT.UICore.ViewModels;

namespace Evrimex.CPDT.UICore
{	
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TestSessionsNarrow : Evrimex.CPDT.UICore.Controls.StackRepeater
	{
		public TestSessionsNarrow ()
		{
			InitializeComponent ();
		}

		void Share_Clicked(object sender, EventArgs e) {
			// The original sender and event args pass through unchanged to that handler.
			TestSessions.ShareHandler.Invoke (sender, e);
		}
	}
}
