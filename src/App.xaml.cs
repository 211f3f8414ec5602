/*
 * Loads the XAML-defined components, then makes the Shell the app's main page.
 */
namespace jalsaVio;

public partial class App : Application
{
	public App()
	{
		InitializeComponent();

		MainPage = new AppShell();
	}
}
