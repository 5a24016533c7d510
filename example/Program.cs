// The host's part, which Windows plays in the real program: serves the program's web services from a folder
// (stubs/data, or --data DIR), runs each step through the task host, then prints the task registrations and
// the tile's notifications. A step is an entry point, or "EntryPoint?Command=...&Name=Value" to start the task
// as the "microsoft-storeconfig" app service and send it those pairs as one request.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Stubs;
using Windows.ApplicationModel.AppService;
using Windows.ApplicationModel.Background;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.UI.Notifications;
using WinStore.Instrumentation;

var steps = args.ToList();
string folder = Path.Combine(AppContext.BaseDirectory, "data");
int data = steps.IndexOf("--data");
if (data >= 0)
{
    folder = steps[data + 1];
    steps.RemoveRange(data, 2);
}

using var server = new FileServer(folder);
ApplicationData.Current.LocalSettings.Values["NexusRoot"] = server.Url;
Console.WriteLine("host: serving {0} at {1}", folder, server.Url);

foreach (string step in steps)
{
    string[] parts = step.Split('?', 2);
    Console.WriteLine("host: starting {0}", parts[0]);
    bool completed;
    if (parts.Length == 1)
    {
        completed = await TaskHost.RunAsync(parts[0]);
    }
    else
    {
        var connection = new AppServiceConnection();
        Task<bool> run = TaskHost.RunAsync(parts[0], new AppServiceTriggerDetails("microsoft-storeconfig", connection));
        var message = new ValueSet();
        foreach (string[] pair in parts[1].Split('&').Select(pair => pair.Split('=', 2)))
        {
            message[pair[0]] = pair.Length > 1 ? pair[1] : string.Empty;
        }
        Task<AppServiceResponse> send = connection.SendMessageAsync(message);
        completed = await run;
        if (completed)
        {
            Log.Flush();
            Console.WriteLine("host: answer {{{0}}}", string.Join(", ", (await send).Message.Select(pair => pair.Key + "=" + pair.Value)));
        }
    }
    Log.Flush();
    Console.WriteLine("host: {0} {1}", parts[0], completed ? "completed" : "cancelled past its time");
}

Console.WriteLine("host: task registrations:");
foreach (BackgroundTaskRegistration task in BackgroundTaskRegistration.AllTasks.Values)
{
    Console.WriteLine("host:   {0} on {1}", task.Name, task.Trigger.GetType().Name);
}
Console.WriteLine("host: tile notifications:");
foreach (TileNotification notification in TileUpdateManager.CreateTileUpdaterForApplication().Notifications)
{
    Console.WriteLine("host:   {0}, expires {1:u}: {2}", notification.Tag, notification.ExpirationTime, notification.Content.GetXml());
}
