/*
 * Registers named routes so Shell navigation can open these pages by route name rather than by
 * having them defined in the Shell's visual hierarchy.
 */
namespace jalsaVio;

public partial class AppShell : Shell
{
	public AppShell()
	{
		InitializeComponent();
		
		// Using nameof ties each route string to its class name, so renaming a page renames its
		// route.
		Routing.RegisterRoute(nameof(About), typeof(About));
        Routing.RegisterRoute(nameof(Dashboard_c), typeof(Dashboard_c));



        Routing.RegisterRoute(nameof(Dashboard_d), typeof(Dashboard_d));

        Routing.RegisterRoute(nameof(Pair_d), typeof(Pair_d));

        Routing.RegisterRoute(nameof(Settings), typeof(Settings));
        Routing.RegisterRoute(nameof(Blog_), typeof(Blog_));

        Routing.RegisterRoute(nameof(Location), typeof(Location));
        Routing.RegisterRoute(nameof(snet), typeof(snet));


    }
}
