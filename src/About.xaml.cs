/*
 * Fills the About page's labels in code with HTML-formatted text and the running app's version,
 * and opens the blog page from a button handler.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System;
using Microsoft.Maui.Graphics;
using Microsoft.Maui;

namespace jalsaVio;

public partial class About : ContentPage
{
	public About()
	{
		InitializeComponent();

		LSpace.Text = "\r\n\r\n";
		// TextType is Html so the br and strong tags in the text render as formatting instead of
		// showing as literal characters.
		LInfo.TextType = Microsoft.Maui.TextType.Html;
		LInfo.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
		LInfo.Text= "\r\n<br>\r\n<br>\r\n<strong>e-IoT Application</strong><br>" +
				    "<br>Connect to Dashboards." +
					"<br>Configure a device through its Dashboard." +
					"<br>Loads our Blog";

		// Read at runtime so the label shows the installed build's version.
		var version = AppInfo.Current.VersionString;
		LVersion.TextType = Microsoft.Maui.TextType.Html;
		LVersion.HorizontalTextAlignment = Microsoft.Maui.TextAlignment.Center;
		LVersion.Text = "<br>Version <strong>" + version + "</strong>"+
					"<br><br>https://vendor.example"+
					" <br>info@vendor.example"+
					" <br>https://studio.example"+
					" <br>";
	}
	private void Blog_Clicked(object sender, EventArgs e)
	{
		// Pushes the blog page onto this page's navigation stack.
		Navigation.PushAsync(new Blog_());
	}
}	
