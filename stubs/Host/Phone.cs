// Stand-in for a phone's platform, which these machines can't run: it starts the app from
// MauiProgram.CreateMauiApp() as a platform does, gives it fixed font sizes, a dispatcher on the
// calling thread, AppInfo, a GPS read from GPS_POSITION and alerts answered by Answer, and shows
// and works the current page as text. Used by the console (Program.cs) and by the tests.
using System.Globalization;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace jalsaVio.Host;

public class Phone
{
    const BindingFlags Internal = BindingFlags.NonPublic | BindingFlags.Static;

    readonly MauiContext context;

    /// <summary>Answers each alert: true for its accept button.</summary>
    public Func<AlertArguments, bool> Answer = alert => false;

    public Window Window { get; }

    public Shell Shell => (Shell)Window.Page!;

    /// <summary>The controls of the page last shown, numbered as Show printed them.</summary>
    public List<View> Controls { get; } = new();

    public Phone()
    {
        Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents"));
        DependencyService.Register<IFontNamedSizeService, FontSizes>();
        DispatcherProvider.SetCurrent(new InlineDispatcher());
        typeof(AppInfo).GetMethod("SetCurrent", Internal)!.Invoke(null, new object[] { new AppInformation() });
        typeof(Geolocation).GetMethod("SetDefault", Internal)!.Invoke(null, new object[] { new Gps() });

        MauiApp mauiApp = MauiProgram.CreateMauiApp();
        context = new MauiContext(new PhoneServices(mauiApp.Services, this));
        IApplication app = mauiApp.Services.GetRequiredService<IApplication>();
        Window = (Window)app.CreateWindow(new ActivationState(context));
        Window.Handler = WithContext(new WindowHandler());
        Shell.Handler = WithContext(new PageHandler());
    }

    T WithContext<T>(T handler) where T : IElementHandler
    {
        handler.SetMauiContext(context);
        return handler;
    }

    /// <summary>The top of the modal stack, else the page pushed last, else the flyout item's page.</summary>
    public Page CurrentPage
    {
        get
        {
            IReadOnlyList<Page> modals = Shell.Navigation.ModalStack;
            ShellSection section = Shell.CurrentItem.CurrentItem;
            Page page = modals.Count > 0 ? modals[^1]
                : section.Navigation.NavigationStack[^1] ?? ((IShellContentController)section.CurrentItem).GetOrCreateContent();
            page.Handler ??= WithContext(new PageHandler());
            return page;
        }
    }

    /// <summary>Prints the current page's type, title and visible controls, and numbers them.</summary>
    public string Show()
    {
        Page page = CurrentPage;
        Controls.Clear();
        var text = new System.Text.StringBuilder($"== {page.GetType().Name}: {page.Title}\n");
        Collect(page);
        for (int n = 0; n < Controls.Count; n++)
        {
            text.AppendLine($"[{n}] {Describe(Controls[n])}");
        }
        return text.ToString();
    }

    void Collect(IVisualTreeElement element)
    {
        foreach (IVisualTreeElement child in element.GetVisualChildren())
        {
            if (child is VisualElement { IsVisible: false })
            {
                continue;
            }
            if (child is Label or Entry or Editor or Picker or CheckBox or Button or WebView)
            {
                Controls.Add((View)child);
            }
            Collect(child);
        }
    }

    static string Describe(View control) => control switch
    {
        Label label => $"Label \"{label.Text}\"",
        Entry entry => $"Entry \"{entry.Text}\" ({entry.Placeholder})",
        Editor editor => $"Editor \"{editor.Text}\"",
        Picker picker => $"Picker {picker.SelectedIndex} of [{string.Join(", ", picker.Items)}]",
        CheckBox box => $"CheckBox {(box.IsChecked ? "[x]" : "[ ]")}",
        Button button => $"Button \"{button.Text}\"{(button.IsEnabled ? "" : " (disabled)")}",
        WebView web => $"WebView {(web.Source as UrlWebViewSource)?.Url}",
        _ => control.GetType().Name,
    };

    /// <summary>Runs one console command; false for quit.</summary>
    public bool Run(string line)
    {
        string[] words = line.Trim().Split(' ', 3);
        int n = words.Length > 1 && int.TryParse(words[1], out int number) ? number : -1;
        switch (words[0])
        {
            case "go":
                string title = line.Trim().Substring(2).Trim();
                Shell.CurrentItem = Shell.Items.First(item => item.Title == title);
                break;
            case "type":
                string typed = words.Length > 2 ? words[2] : "";
                if (Controls[n] is Entry entry) { entry.Text = typed; } else { ((Editor)Controls[n]).Text = typed; }
                break;
            case "tap":
                ((Button)Controls[n]).SendClicked();
                break;
            case "pick":
                ((Picker)Controls[n]).SelectedIndex = int.Parse(words[2]);
                break;
            case "check":
                ((CheckBox)Controls[n]).IsChecked = !((CheckBox)Controls[n]).IsChecked;
                break;
            case "back":
                if (Shell.Navigation.ModalStack.Count > 0) { Shell.Navigation.PopModalAsync(); } else { Shell.Navigation.PopAsync(); }
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("commands: go <flyout title>, type <n> <text>, tap <n>, pick <n> <index>, check <n>, back, quit");
                break;
        }
        return true;
    }

    class PhoneServices(IServiceProvider services, Phone phone) : IKeyedServiceProvider
    {
        const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

        public object? GetService(Type serviceType) => services.GetService(serviceType);

        public object? GetKeyedService(Type serviceType, object? serviceKey) =>
            AlertKey.Equals(serviceKey)
                ? new Func<Page, AlertArguments, Task<bool>>((page, alert) => Task.FromResult(phone.Answer(alert)))
                : ((IKeyedServiceProvider)services).GetKeyedService(serviceType, serviceKey);

        public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
            GetKeyedService(serviceType, serviceKey) ?? throw new InvalidOperationException($"No service {serviceType} for {serviceKey}");
    }

    class WindowHandler() : ElementHandler<IElement, object>(new PropertyMapper<IElement>())
    {
        protected override object CreatePlatformElement() => new();
    }

    class PageHandler() : ViewHandler<IView, object>(new PropertyMapper<IView>())
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>
    /// Sizes are fixed, whatever the element type or useOldSizes: Title 24, Subtitle 20, Caption
    /// 12, any other name 14.
    /// </summary>
    class FontSizes : IFontNamedSizeService
    {
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Title => 24,
            NamedSize.Subtitle => 20,
            NamedSize.Caption => 12,
            _ => 14,
        };
    }

    /// <summary>
    /// Runs each action at once on the calling thread and reports that no dispatch is needed, where
    /// MAUI's platform dispatchers queue work to the UI thread; DispatchDelayed blocks the caller
    /// for the delay, and CreateTimer throws instead of returning a timer.
    /// </summary>
    class InlineDispatcher : IDispatcher, IDispatcherProvider
    {
        public bool IsDispatchRequired => false;

        public IDispatcher? GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Thread.Sleep(delay);
            return Dispatch(action);
        }

        public IDispatcherTimer CreateTimer() => throw new NotSupportedException("The phone's stand-in has no timers.");
    }

    class AppInformation : IAppInfo
    {
        static readonly AssemblyName App = typeof(MauiProgram).Assembly.GetName();

        public string PackageName => App.Name!;
        public string Name => App.Name!;
        public string VersionString => Version.ToString(3);
        public Version Version => App.Version!;
        public string BuildString => Version.Build.ToString();
        /// <summary>
        /// Always Light and left to right, whatever the device settings; ShowSettingsUI does
        /// nothing, where MAUI opens the app's settings.
        /// </summary>
        public AppTheme RequestedTheme => AppTheme.Light;
        public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
        public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
        public void ShowSettingsUI() { }
    }

    /// <summary>The GPS device: the position in GPS_POSITION, "latitude,longitude,altitude" (no altitude when left out), else 0,0,0.</summary>
    class Gps : IGeolocation
    {
        /// <summary>
        /// IsEnabled is always true and no location events ever fire: the accessors drop every
        /// handler, and StartListeningForegroundAsync returns false without listening.
        /// </summary>
        public bool IsListeningForeground => false;
        public bool IsEnabled => true;
        public event EventHandler<GeolocationLocationChangedEventArgs>? LocationChanged { add { } remove { } }
        public event EventHandler<GeolocationListeningFailedEventArgs>? ListeningFailed { add { } remove { } }

        public Task<Microsoft.Maui.Devices.Sensors.Location?> GetLastKnownLocationAsync() => GetLocationAsync(new GeolocationRequest(), default);

        public Task<Microsoft.Maui.Devices.Sensors.Location?> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // Ignores the request's accuracy and timeout and the token; the variable is read again
            // on each call.
            double[] position = (Environment.GetEnvironmentVariable("GPS_POSITION") ?? "0,0,0")
                .Split(',').Select(value => double.Parse(value, CultureInfo.InvariantCulture)).ToArray();
            return Task.FromResult<Microsoft.Maui.Devices.Sensors.Location?>(position.Length > 2 ? new(position[0], position[1], position[2]) : new(position[0], position[1]));
        }

        public Task<bool> StartListeningForegroundAsync(GeolocationListeningRequest request) => Task.FromResult(false);

        public void StopListeningForeground() { }
    }
}
