using System;
using JalnoTo.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace JalnoTo.Tests
{
    /// <summary>
    /// One server stand-in for the whole test run, on a free loopback port; the app is pointed at it
    /// through JALNOTO_API_URL and JALNOTO_RECOVERY_URL.
    /// </summary>
    public static class TestServer
    {
        static readonly Lazy<WebApplication> App = new Lazy<WebApplication>(() =>
        {
            var app = ServerApp.Start("http://127.0.0.1:0");
            var url = ServerApp.Address(app);
            Environment.SetEnvironmentVariable("JALNOTO_API_URL", url + "/api/");
            Environment.SetEnvironmentVariable("JALNOTO_RECOVERY_URL", url + "/funcs/f-auth-recovery.php");
            return app;
        });

        public static void EnsureStarted() => _ = App.Value;

        /// <summary>The server's live data.</summary>
        public static Store Store => App.Value.Services.GetRequiredService<Store>();
    }
}
