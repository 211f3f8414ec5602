// The phone's stand-in as a console: starts the app, prints the current page after each command
// read from standard input, and answers each alert with the next input line (y = accept).
using jalsaVio.Host;

var phone = new Phone();
phone.Answer = alert =>
{
    Console.WriteLine($"** Alert: {alert.Title} | {alert.Message} | {alert.Accept} / {alert.Cancel} (y = {alert.Accept ?? alert.Cancel})");
    return Console.ReadLine()?.Trim() == "y";
};
Console.Write(phone.Show());
for (string? line = Console.ReadLine(); line != null; line = Console.ReadLine())
{
    try
    {
        if (!phone.Run(line))
        {
            break;
        }
    }
    catch (Exception e) when (e is ArgumentException or InvalidCastException or InvalidOperationException or FormatException)
    {
        Console.WriteLine($"!! {line}: {e.Message}");
    }
    Console.Write(phone.Show());
}
