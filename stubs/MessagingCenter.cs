// Stand-in for MAUI's MessagingCenter, which is internal in MAUI 10: the two calls the app makes,
// handed on to CommunityToolkit.Mvvm's WeakReferenceMessenger.
using CommunityToolkit.Mvvm.Messaging;

namespace Microsoft.Maui.Controls;

public static class MessagingCenter
{
    public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
    {
        WeakReferenceMessenger.Default.Register<TSender, string>(subscriber, message, (recipient, sender) => callback(sender));
    }

    public static void Send<TSender>(TSender sender, string message) where TSender : class
    {
        WeakReferenceMessenger.Default.Send(sender, message);
    }
}
