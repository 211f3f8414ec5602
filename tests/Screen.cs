// The tests' hand on the phone's stand-in: a fresh app in a fresh Documents folder, alerts recorded
// and answered with Accept, and controls found by their text as a user sees them.
using jalsaVio.Host;
using jalsaVio.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace jalsaVio.Tests;

sealed class Screen
{
    public Phone Phone { get; }

    public List<string> Alerts { get; } = new();

    public bool Accept { get; set; } = true;

    public Screen(bool withServer = false)
    {
        // HOME is process-wide, which is why the assembly attribute above turns off parallel
        // tests; each Screen gets a unique folder so one test's saved data cannot reach another.
        string home = Path.Combine(Path.GetTempPath(), "jalsaVio-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("HOME", home);
        Phone = new Phone();
        if (withServer)
        {
            new BusinessObjects.AlphaFramework.Server().Save(EIoTServer.ServerUrl);
        }
        // Accept is read when each alert shows, so a test can flip it between taps.
        Phone.Answer = alert =>
        {
            Alerts.Add(alert.Title + " " + alert.Message);
            return Accept;
        };
    }

    public static EIoTServer StartServer()
    {
        var server = new EIoTServer(Path.Combine(AppContext.BaseDirectory, "data.xml"));
        server.Start();
        return server;
    }

    public Page Page => Phone.CurrentPage;

    public void Go(string flyoutTitle) => Phone.Run("go " + flyoutTitle);

    public List<T> All<T>() where T : View
    {
        Phone.Show();
        return Phone.Controls.OfType<T>().ToList();
    }

    public List<string> Labels => All<Label>().Select(label => label.Text ?? "").ToList();

    public List<string> Buttons => All<Button>().Select(button => button.Text).ToList();

    /// <summary>
    /// Refreshes Controls through All, then taps by index in Controls; nth picks among buttons of
    /// equal text, so Tap("X", 1) would be the second tile's X. No match throws from ElementAt.
    /// </summary>
    public void Tap(string text, int nth = 0) =>
        Phone.Run("tap " + Phone.Controls.IndexOf(All<Button>().Where(button => button.Text == text).ElementAt(nth)));

    /// <summary>Types into the Entry with that placeholder.</summary>
    public void Type(string placeholder, string text) =>
        Phone.Run($"type {Phone.Controls.IndexOf(All<Entry>().Single(entry => entry.Placeholder == placeholder))} {text}");

    public void Pick(int index) => Phone.Run($"pick {Phone.Controls.IndexOf(All<Picker>().Single())} {index}");

    public string Entry(string placeholder) => All<Entry>().Single(entry => entry.Placeholder == placeholder).Text;

    /// <summary>
    /// Expects exactly one WebView on the page; gives null when its source is not a URL source.
    /// </summary>
    public string? WebUrl => (All<WebView>().Single().Source as UrlWebViewSource)?.Url;
}
