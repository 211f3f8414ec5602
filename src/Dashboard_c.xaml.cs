/*
 * Page whose web view shows the locally stored dashboard address.
 */
namespace jalsaVio;

public partial class Dashboard_c : ContentPage
{
public Dashboard_c()
	{
		InitializeComponent();
        WV.Source = new BusinessObjects.BO.IoTDashboard().Read();
    }
}
