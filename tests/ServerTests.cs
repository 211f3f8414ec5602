/*
 * Runs the app's server-facing jobs against an EIoTServer on loopback, started in each test and
 * disposed by its using. Screen(withServer: true) saves the server's URL as the app's server, and
 * LoggedIn and OpenBlock save the application, the allowed blocks and a block tile directly
 * through the BO classes instead of going through the login page. The expected values are rows the
 * tests rely on in data.xml: user demo with password demo123, block 101 with devices 301 and 302,
 * the sensors and relays of 301, and APP2 rows reached with an {APP2} suffix. After each update
 * the server's rows are read back with EIoTServer.Rows.
 */
using System.Data;
using System.Globalization;
using jalsaVio.Server;
using static jalsaVio.BusinessObjects;

namespace jalsaVio.Tests;

/// <summary>The jobs that talk to the server or a device, with the server's stand-in on loopback.</summary>
public class ServerTests
{
    /// <summary>
    /// Saves APP1 and the allowed blocks as a confirmed login would; blocks is a ';'-separated
    /// list, one block by default.
    /// </summary>
    static Screen LoggedIn(string blocks = "101")
    {
        var screen = new Screen(withServer: true);
        new BO.ApplicationID().Save("APP1");
        new BO.BlocksID().Save(blocks);
        return screen;
    }

    static string Login(Screen screen, string user, string password)
    {
        screen.Type("Enter User Name", user);
        screen.Type("Enter Password", password);
        screen.Tap("Login");
        // The login result is the page's last label, read after the tap.
        return screen.Labels.Last();
    }

    [Fact]
    public void Login_fills_the_account_from_the_server()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = new Screen(withServer: true);
        screen.Go("Settings");

        // An empty password is refused before any lookup, and an unknown user and a wrong password
        // give different messages; the trailing space is part of the expected text.
        Assert.Equal("Empty User Name or Password ", Login(screen, "demo", ""));
        Assert.Equal("Incorrect Account !", Login(screen, "nobody", "demo123"));
        Assert.Equal("Password incorrect !", Login(screen, "demo", "wrong"));
        Assert.Equal("Login successful !", Login(screen, "demo", "demo123"));
        // A successful login fills the Application ID and Blocks entries, but the next test shows
        // nothing is saved until Confirm.
        Assert.Equal("APP1", screen.Entry("Application ID"));
        Assert.Equal("101", screen.Entry("Blocks"));
    }

    [Fact]
    public void Confirm_saves_the_account_on_yes_only()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = new Screen(withServer: true);
        screen.Go("Settings");
        Login(screen, "demo", "demo123");

        screen.Accept = false;
        screen.Tap("Confirm");
        // With a no, both saved values must stay empty; joining them checks both at once.
        Assert.Equal("", new BO.ApplicationID().Read() + new BO.BlocksID().Read());

        screen.Accept = true;
        screen.Tap("Confirm");
        Assert.Equal("APP1", new BO.ApplicationID().Read());
        Assert.Equal("101", new BO.BlocksID().Read());
    }

    [Fact]
    public void Load_fills_the_url_or_block_of_a_shortcut()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = LoggedIn();
        screen.Tap("+");

        // The server looks shortcuts up by name and application; an unknown one is answered with
        // </False>, which must clear the URL entry and show No Data.
        screen.Type("Enter Dashboard URL Shortcut", "home");
        screen.Tap("Load");
        Assert.Equal("https://dashboards.example/home", screen.Entry("Enter Dashboard URL"));

        screen.Type("Enter Dashboard URL Shortcut", "nothing");
        screen.Tap("Load");
        Assert.Equal("", screen.Entry("Enter Dashboard URL"));
        Assert.Equal("  No Data !", screen.Labels.Last());

        // Picker index 1 is block entry, whose shortcut fills Enter Block Id instead.
        screen.Pick(1);
        screen.Type("Enter Block ID Shortcut", "garage");
        screen.Tap("Load");
        Assert.Equal("102", screen.Entry("Enter Block Id"));
    }

    static Screen OpenBlock(string blocks = "101", string block = "101")
    {
        var screen = LoggedIn(blocks: blocks);
        // Type "1" makes a block tile whose value is the block id; tapping it is expected to open
        // Pair_d.
        new BO.ZoomURL().Save("1", block, "Block");
        screen.Tap("Block");
        return screen;
    }

    [Fact]
    public void A_block_tile_shows_its_devices()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = OpenBlock();

        Assert.IsType<Pair_d>(screen.Page);
        List<string> labels = screen.Labels;
        Assert.Equal("Greenhouse", labels[0]);
        // Takes each label that follows an ID: or Description: label, giving the id and
        // description of devices 301 and 302.
        Assert.Equal(new[] { "301", "Greenhouse board", "302", "Window board" }, labels.Where((label, i) => i > 0 && labels[i - 1] is "ID:" or "Description:"));
        // For each device: its comment, then the four clocks that the update test below maps to
        // InterValA, InterValD, InterValP and InterValR.
        Assert.Equal(new[] { "Main board", "10", "5", "60", "2", "Roof windows", "20", "10", "120", "4" }, screen.All<Editor>().Select(editor => editor.Text));
        Assert.Equal(new[] { "Update", "Sensors(2)", "Relays(2)", "Update" }, screen.Buttons);

        foreach (string block in new[] { "102", "10" })
        {
            // Block 102 is not in the allowed list and 10 is only part of 101; both must show the
            // permission message and no buttons.
            screen = OpenBlock(block: block);
            Assert.Contains("You do not have permissions for this block !", screen.Labels);
            Assert.Empty(screen.Buttons);
        }
    }

    [Fact]
    public void Update_sends_a_device_to_the_server_on_yes()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = OpenBlock();
        List<Editor> editors = screen.All<Editor>();
        // Edits the first device's editors in place; Tap("Update") with nth 0 is that device's
        // button.
        editors[0].Text = "Moved";
        editors[1].Text = "12.5";

        screen.Tap("Update");

        DataRow device = server.Rows("Controllers", "id", "301", "APP1").Single();
        // The server's UpdateParams writes Comments and the four clocks in this order from the
        // values sent.
        Assert.Equal(new object[] { "Moved", "12.5", "5", "60", "2" }, new[] { "Comments", "InterValA", "InterValD", "InterValP", "InterValR" }.Select(field => device[field]));

        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE the typed "7,5" must still reach the server as "7.5"; the culture is
        // restored in finally so later tests are not affected.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            editors[1].Text = "7,5";
            screen.Tap("Update");
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        Assert.Equal("7.5", device["InterValA"]);

        // An empty clock must be refused with a message in the second label and leave the server
        // row as it was.
        editors[1].Text = "";
        screen.Tap("Update");
        Assert.Equal("The clocks must be numbers !", screen.Labels[1]);
        Assert.Equal("7.5", device["InterValA"]);
    }

    [Fact]
    public void Sensors_are_shown_updated_and_run()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = OpenBlock();
        screen.Tap("Sensors(2)");

        Assert.IsType<sensors>(screen.Page);
        Assert.Equal(new[] { "Greenhouse", "Greenhouse board", "" }, screen.Labels.Take(3));
        // For each sensor: comment, filter and alarm code; the second sensor has no alarm.
        Assert.Equal(new[] { "Inside air", "0.5", "if (t > 30 && h < 50) send(\"/alarm/@Controller/@Pin\")", "Soil", "1", "" },
            screen.All<Editor>().Select(editor => editor.Text));

        List<Editor> editors = screen.All<Editor>();
        editors[0].Text = "Shaded";
        editors[1].Text = "0.25";
        editors[2].Text = "if (t < 5) send(\"/frost/@Pin\")";
        screen.Tap("Update");
        DataRow sensor = server.Rows("Sensors", "id", "401", "APP1").Single();
        Assert.Equal(new object[] { "Shaded", "0.25", "if (t < 5) send(\"/frost/@Pin\")" }, new[] { "Comments", "Filter", "Alarm" }.Select(field => sensor[field]));

        screen.Alerts.Clear();
        screen.Tap("Run");
        // The server echoes the code it runs, so this shows @Pin replaced by the pin's
        // description, while the saved text kept @Pin.
        Assert.Equal(new[] { "Alert ! Run Alarm Code ? !!", "Code Executed ! executed: if (t < 5) send(\"/frost/Temperature pin A0\")" }, screen.Alerts);
    }

    [Fact]
    public void Relays_are_shown_updated_and_run()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = OpenBlock();
        screen.Tap("Relays(2)");

        Assert.IsType<relays>(screen.Page);
        Assert.Equal(new[] { true, false }, screen.All<CheckBox>().Select(box => box.IsChecked));
        Assert.Equal(new[] { "Watering", "relay(\"/@Application/@Controller/@Pin\") <= 1", "", "" }, screen.All<Editor>().Select(editor => editor.Text));

        // Toggles the second relay's checkbox through Phone.Run as a user would, so its Clickable
        // is expected to be saved as "1".
        screen.Phone.Run("check " + screen.Phone.Controls.IndexOf(screen.All<CheckBox>()[1]));
        // The & checks the encoding round trip: the server decodes ` back to &.
        screen.All<Editor>()[3].Text = "a & b";
        // Update with nth 1 is the second relay's button.
        screen.Tap("Update", 1);
        DataRow relay = server.Rows("Relays", "id", "502", "APP1").Single();
        Assert.Equal(new object[] { "1", "a & b" }, new[] { "Clickable", "OnClick" }.Select(field => relay[field]));

        screen.Alerts.Clear();
        screen.Tap("Run", 0);
        // @Application, @Controller and @Pin are expected replaced by APP1, the device id 301 and
        // the pin's description.
        Assert.Equal("Code Executed ! executed: relay(\"/APP1/301/Pump pin D5\") <= 1", screen.Alerts.Last());
    }

    [Fact]
    public void Ids_of_another_application_are_read_there_and_keep_their_suffix()
    {
        using EIoTServer server = Screen.StartServer();
        LoggedIn();

        // An id ending in {APP2} must be read from APP2's rows and come back with its suffix; the
        // same id without it finds nothing under APP1.
        Assert.Equal("Remote site", new BO.Blocks().Read("901{APP2}", "APP1").name);
        Assert.Equal("951{APP2}", new BO.Devices().ReadZoomBlock("901{APP2}", "APP1").Rows.Cast<DataRow>().Single()["id"]);
        Assert.Equal("961{APP2}", new BO.Sensors().ReadZoomDevice("951{APP2}", "APP1").Rows.Cast<DataRow>().Single()["id"]);
        Assert.Equal("Remote pin A0", new BO.FilPin().ReadDescription("911{APP2}", "APP1"));
        Assert.Empty(new BO.Devices().ReadZoomBlock("901", "APP1").Rows);

        // The server answers any path under missing/ with 404, so every reader must give null and
        // ReadDescription an empty string.
        new AlphaFramework.Server().Save(EIoTServer.ServerUrl + "missing/");
        Assert.Null(new BO.Devices().ReadZoomBlock("901{APP2}", "APP1"));
        Assert.Null(new BO.Sensors().ReadZoomDevice("951{APP2}", "APP1"));
        Assert.Null(new BO.Relays().ReadZoomDevice("951{APP2}", "APP1"));
        Assert.Equal("", new BO.FilPin().ReadDescription("911{APP2}", "APP1"));
    }

    [Fact]
    public void The_network_scan_finds_the_device_on_loopback()
    {
        using EIoTServer server = Screen.StartServer();
        var screen = new Screen();
        screen.Go("Search local network");
        // Replaces the subnet prefix shown as the placeholder with loopback, so the scan reaches
        // port 80, where EIoTServer answers /command?e-iot=true.
        screen.Type("192.168.0.", "127.0.0.");

        screen.Tap("Get devices by ip !");
        Button scan = screen.All<Button>().Single();
        // The scan runs in the background: right after the tap the log has no end time yet, and
        // the loop waits up to 120 seconds (1200 × 100 ms) for the button to be enabled again.
        Assert.DoesNotContain("End Time: ", screen.All<Editor>().Single().Text);
        for (int wait = 0; wait < 1200 && !scan.IsEnabled; wait++)
        {
            Thread.Sleep(100);
        }
        string[] found = screen.All<Editor>().Single().Text.Split('\n');
        Assert.StartsWith("Start Time: ", found[0]);
        Assert.StartsWith("End Time: ", found[^1]);
        Assert.Contains("127.0.0.1 localhost (e-IoT.eu)", found);

        // A no to the scan's alert is expected to leave the log empty.
        screen.Accept = false;
        screen.Tap("Get devices by ip !");
        Assert.Equal("", screen.All<Editor>().Single().Text);
    }
}
