using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Xamarin.Forms.Headless;
using Xunit;
using ZALTALIA.Server;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZALTALIA.Tests
{
    // One run of the app: the backend started on a free port of this machine, and a phone that starts the app against it.
    public sealed class Session : IDisposable
    {
        readonly WebApplication server;
        public Phone.Phone Phone { get; }
        public string Screen { get; private set; }
        public Store Data => ServerHost.Data(server);

        // gps: "lat,lon" where the phone is from the start (none: no location fix).
        public Session(string platform = "Android", string gps = null)
        {
            // Port 0 lets the OS pick a free port; Url returns the one actually bound.
            server = ServerHost.Start(0);
            // Environment variables are process-wide, so sessions running at the same time would
            // overwrite each other's server and fix. The phone is created only after both are set.
            Environment.SetEnvironmentVariable("ZALTALIA_SERVER", ServerHost.Url(server));
            // A null gps removes the variable, so a fix from an earlier session does not carry
            // over.
            Environment.SetEnvironmentVariable("ZALTALIA_GPS", gps);
            Phone = new Phone.Phone(platform);
            Screen = Phone.Screen();
        }

        // Runs each command on the phone; the screen after the last one is kept, and the phone must not have crashed.
        public string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = Phone.Run(command);
                Assert.True(Phone.Crash == null, command + " crashed the app: " + Phone.Crash);
                // A screen starting with "? " fails the test, with the command and screen in the
                // message.
                Assert.False(Screen.StartsWith("? "), command + ": " + Screen);
            }
            return Screen;
        }

        // Closes every open dialog the way a user who only reads them does: OK, No, or Cancel.
        public string Dismiss()
        {
            // There are at most 10 rounds, so a dialog that keeps coming back cannot loop forever.
            // Action sheets get their Cancel, other dialogs their last button.
            for (int i = 0; i < 10 && Dialogs.Current is Dialog d; i++)
                Run("answer " + (d.Kind == DialogKind.ActionSheet ? d.Cancel : d.Buttons.Last()));
            return Screen;
        }

        /// <summary>
        /// Only the backend is stopped here.
        /// </summary>
        public void Dispose() => server.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }
}
