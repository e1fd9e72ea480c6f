/*
 * Sets up the Xamarin.Forms application: component, view-model and main-page initialisation runs
 * either inline or on a background task, and the page is shown once it exists; on sleep, Android
 * breaks the drive test and WPF closes the main page.
 */
using Evrimex.CPDT.UICore.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Evrimex.CPDT.UICore {
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class App : Application {
    Page page = null;
    Task task = null;

    public App(bool sync = false) {
      var init = new Action(() => {
        InitializeComponent();
        ViewModelContainer.Init();
        page = new MainPage();
      });

      if (!sync) {
        // MainPage stays unset here; OnStart blocks on this task and only then assigns the built
        // page.
        task = System.Threading.Tasks.Task.Run(init);
        return;
      }

      init();
      MainPage = page;
    }

    public bool WhiteTheme { get { return ViewModelContainer.OptionsViewModel.WhiteThemeBool; } }

    protected override void OnStart() {
      if (task != null) {
        task.Wait();
        MainPage = page;
      }

    }

    protected override void OnSleep() {
      if (Device.RuntimePlatform == Device.Android) {
        ViewModelContainer.DriveTestViewModel.BreakTest.Execute(null);
      }
      // Handle when your app sleeps      
      if (Device.RuntimePlatform == Device.WPF) {
        (MainPage as MainPage).CloseAplication();
      }
    }

    protected override void OnResume() {

    }
  }
}
