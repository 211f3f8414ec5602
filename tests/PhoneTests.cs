/*
 * Drives the app's real pages through Screen and checks what a user would see, with no server
 * running: the flyout, saving the server URL, adding, opening and deleting dashboard tiles, the
 * location page and the About page. Each test builds its own Screen, which points HOME at a new
 * temporary folder before the Phone starts, so saved settings and tiles do not carry over between
 * tests. Results are checked on screen (buttons, labels, recorded alert texts) and by reading
 * saved values back through the BO and AlphaFramework classes.
 */
using Microsoft.Extensions.DependencyInjection;
using static jalsaVio.BusinessObjects;

namespace jalsaVio.Tests;

/// <summary>The jobs that need no server, through the real pages on the phone's stand-in.</summary>
public class PhoneTests
{
    [Fact]
    public void Start_shows_the_shell_with_its_flyout()
    {
        MauiApp mauiApp = MauiProgram.CreateMauiApp();
        var app = mauiApp.Services.GetRequiredService<IApplication>();
        Assert.IsType<App>(app);

        // Builds the window from the app's own services without Phone, so this checks MauiProgram
        // and App on their own.
        IWindow window = app.CreateWindow(new ActivationState(new MauiContext(mauiApp.Services)));

        var shell = Assert.IsType<AppShell>(((Window)window).Page);
        // The flyout titles in order; Screen.Go selects items by these exact titles.
        Assert.Equal(new[] { "Dashboards", "Location", "Search local network", "Settings", "About" }, shell.Items.Select(item => item.Title));
    }

    [Fact]
    public void Settings_saves_the_server_url_on_yes()
    {
        var screen = new Screen();
        screen.Go("Settings");

        screen.Type("Enter Server URL", "http://127.0.0.1:5080/");
        screen.Tap("Save");
        // Screen answers yes by default, so the one confirmation is accepted; each alert is
        // recorded as title and message joined by a space.
        Assert.Equal("http://127.0.0.1:5080/", new AlphaFramework.Server().Read());
        Assert.Equal("Save Server URL ! Are you sure ?", Assert.Single(screen.Alerts));

        // A blank URL must show a message and raise no second alert: Alerts still holds only the
        // entry from the first save.
        screen.Type("Enter Server URL", " ");
        screen.Tap("Save");
        Assert.Contains("Empty Server URL !", screen.Labels);
        Assert.Single(screen.Alerts);
    }

    [Fact]
    public void Dashboards_lists_each_saved_url_dashboard()
    {
        var screen = new Screen();
        foreach (string name in new[] { "Plant", "Office" })
        {
            // Each saved tile adds its text button and an X button after the + button, so two
            // saves give five buttons in save order.
            screen.Tap("+");
            Assert.IsType<AddNew>(screen.Page);
            screen.Type("Enter Dashboard URL", "https://dashboards.example/" + name);
            screen.Type("Enter Description", name);
            screen.Tap("Save");
        }
        Assert.IsType<Dashboard_d>(screen.Page);
        Assert.Equal(new[] { "+", "Plant", "X", "Office", "X" }, screen.Buttons);

        screen.Tap("+");
        // Leaving the description empty keeps AddNew open with a message, and Cancel must return
        // without saving a third row.
        screen.Type("Enter Dashboard URL", "https://dashboards.example/blank");
        screen.Tap("Save");
        Assert.Contains("Please complete all fields", screen.Labels);
        Assert.IsType<AddNew>(screen.Page);
        screen.Tap("Cancel");
        Assert.Equal(2, new BO.ZoomURL().ReadZoom().Rows.Count);
        Assert.IsType<Dashboard_d>(screen.Page);
    }

    [Fact]
    public void A_block_is_saved_only_where_the_saved_blocks_permit_it()
    {
        var screen = new Screen();
        // Allowed blocks are saved as ids separated by ';'; picker index 1 switches AddNew to
        // block entry.
        new BO.BlocksID().Save("101;103");
        screen.Tap("+");
        screen.Pick(1);

        screen.Type("Enter Block Id", "102");
        screen.Type("Enter Description", "Garage");
        screen.Tap("Save");
        Assert.Contains("You do not have permissions for this block !", screen.Labels);
        Assert.IsType<AddNew>(screen.Page);

        // A partial id such as 10 must not pass either, even though 101 and 103 begin with it.
        screen.Type("Enter Block Id", "10");
        screen.Tap("Save");
        Assert.IsType<AddNew>(screen.Page);

        screen.Type("Enter Block Id", "103");
        screen.Tap("Save");
        Assert.IsType<Dashboard_d>(screen.Page);
        Assert.Equal(new[] { "+", "Garage", "X" }, screen.Buttons);
        // Block tiles are expected to be saved with Type "1".
        Assert.Equal("1", new BO.ZoomURL().ReadZoom().Rows[0]["Type"]);
    }

    [Fact]
    public void X_deletes_a_tile_on_yes_only()
    {
        var screen = new Screen();
        new BO.ZoomURL().Save("0", "https://dashboards.example/a", "A");
        new BO.ZoomURL().Save("0", "https://dashboards.example/b", "B");

        // X with nth 0 is the first tile's; a no keeps both tiles, a yes removes A, and both taps
        // asked the same question, so Alerts holds it twice.
        screen.Accept = false;
        screen.Tap("X", 0);
        Assert.Equal(new[] { "+", "A", "X", "B", "X" }, screen.Buttons);

        screen.Accept = true;
        screen.Tap("X", 0);
        Assert.Equal(new[] { "+", "B", "X" }, screen.Buttons);
        Assert.Equal(new[] { "Alert ! Delete the option ? (A) !!", "Alert ! Delete the option ? (A) !!" }, screen.Alerts);
    }

    [Fact]
    public void A_url_tile_opens_its_dashboard()
    {
        var screen = new Screen();
        // Type "0" marks a URL tile here, where the block tile above reads back as "1".
        new BO.ZoomURL().Save("0", "https://dashboards.example/a", "A");

        screen.Tap("A");

        Assert.IsType<Dashboard_c>(screen.Page);
        Assert.Equal("https://dashboards.example/a", screen.WebUrl);
    }

    [Fact]
    public void Location_shows_the_gps_position_and_its_map()
    {
        // Phone's Gps reads GPS_POSITION on every request; the finally clears it so later tests
        // get 0,0,0.
        Environment.SetEnvironmentVariable("GPS_POSITION", "48.85,2.35,35.5");
        try
        {
            var screen = new Screen();
            screen.Go("Location");
            screen.Tap("Get Location");

            Assert.Equal(new[] { "48.85", "2.35", "35.5" }, screen.All<Entry>().Select(entry => entry.Text));
            Assert.Equal("https://www.google.com/maps/search/?api=1&ll=48.85,2.35&query=48.85,2.35", screen.WebUrl);

            // With only latitude and longitude, the altitude entry is expected to show 0.
            Environment.SetEnvironmentVariable("GPS_POSITION", "48.85,2.35");
            screen.Tap("Get Location");
            Assert.Equal(new[] { "48.85", "2.35", "0" }, screen.All<Entry>().Select(entry => entry.Text));
        }
        finally
        {
            Environment.SetEnvironmentVariable("GPS_POSITION", null);
        }
    }

    [Fact]
    public void About_shows_the_version_and_opens_the_blog()
    {
        var screen = new Screen();
        screen.Go("About");
        // The assembly version must format as 1.0.0, since Phone's AppInformation gives it as
        // three parts.
        Assert.Contains(screen.Labels, label => label.Contains("Version <strong>1.0.0</strong>"));

        screen.Tap("our Blog !");

        Assert.IsType<Blog_>(screen.Page);
        // The blog page's WebView must show the URL that BO.Blog reports.
        Assert.Equal(new BO.Blog().ReadUrl(), screen.WebUrl);
    }
}
