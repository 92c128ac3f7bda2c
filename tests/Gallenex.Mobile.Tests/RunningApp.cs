using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Android;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Droid;
using Microsoft.AspNetCore.Builder;
using Server;

namespace Gallenex.Mobile.Tests
{
    /// <summary>
    /// The app as the launcher starts it (MainActivity on the device screen, a fresh device folder)
    /// against an in-process stand-in server; signs in as a user of the server's data.
    /// </summary>
    public sealed class RunningApp : IDisposable
    {
        readonly string device, previousDevice, editedData;

        /// <param name="editData">Changes the server's seed data, given as its files' JSON by name ("service", "work", "plant").</param>
        public RunningApp(bool signIn = true, string user = "ann", string password = "ann123", string managedConfiguration = null, string serverData = null,
            Action<Dictionary<string, JsonNode>> editData = null)
        {
            if (editData != null)
            {
                serverData = editedData = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gallenex-data-" + Guid.NewGuid().ToString("N"))).FullName;
                var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "data"), "*.json")
                    .ToDictionary(Path.GetFileNameWithoutExtension, f => JsonNode.Parse(File.ReadAllText(f)));
                editData(files);
                foreach (var (name, json) in files)
                    File.WriteAllText(Path.Combine(editedData, name + ".json"), json.ToJsonString());
            }
            device = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gallenex-" + Guid.NewGuid().ToString("N"))).FullName;
            previousDevice = Environment.GetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable);
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable, device);
            ForgetEarlierApp();
            if (managedConfiguration != null)
            {
                File.WriteAllText(Path.Combine(device, "managed_configuration.json"), managedConfiguration);
            }
            Server = ServerHost.Start(data: serverData);
            Screen = new DeviceScreen(TextReader.Null, new StringWriter());
            Page = Screen.Start(new MainActivity());
            if (signIn)
            {
                SignIn(user, password);
            }
        }

        public WebApplication Server { get; }
        public Store Data => ServerHost.Data(Server);
        public DeviceScreen Screen { get; }

        /// <summary>The screen as last printed.</summary>
        public string Page { get; private set; }

        public string Do(string command) => Page = Screen.Do(command);

        /// <summary>The number the screen gives the first element whose line contains <paramref name="text"/>.</summary>
        public string Number(string text) =>
            Regex.Match(Page.Split('\n').First(l => l.Contains(text)), @"^\s*#?(\d+)").Groups[1].Value;

        public string SignIn(string user, string password)
        {
            Do($"type {Number("[Server address]")} {ServerHost.Url(Server)}");
            Do($"type {Number("[User name]")} {user}");
            Do($"type {Number("[Password]")} {password}");
            return Do("tap Sign in");
        }

        /// <summary>What a new process would not have: the settings an earlier app in this process registered (a new one each resolve, as unregistered).</summary>
        public static void ForgetEarlierApp() => FreshMvvm.FreshIOC.Container.Register<Inspections.Model.Settings, Inspections.Model.Settings>();

        public void Dispose()
        {
            Screen.Dispose();
            new LoginProvider(null, null, null).LogoutAsync().Wait();
            ServerHost.Stop(Server);
            Environment.SetEnvironmentVariable(Xamarin.Essentials.FileSystem.DeviceFolderVariable, previousDevice);
            Directory.Delete(device, true);
            if (editedData != null) Directory.Delete(editedData, true);
        }
    }
}
