// Stand-in for the app's REST backend: the endpoints the app's RestApi calls, on
// http://localhost:5080/ unless another address is given (--urls, or ASPNETCORE_URLS).
// Tests start it in process with StartAsync on a free loopback port.
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CylaRen.Server
{
    public sealed class BackendServer : IAsyncDisposable
    {
        public const string DefaultUrl = "http://localhost:5080";

        readonly WebApplication _app;

        BackendServer(WebApplication app, Backend backend)
        {
            _app = app;
            Backend = backend;
        }

        /// <summary>
        /// The state behind the endpoints: outbox, records, and the catalogue.
        /// </summary>
        public Backend Backend { get; }

        /// <summary>
        /// Where it listens, ending in "/", e.g. "http://127.0.0.1:41234/".
        /// </summary>
        public string BaseUrl
        {
            get { return _app.Urls.First().TrimEnd('/') + "/"; }
        }

        public static void Main(string[] args)
        {
            var app = Build(args, null);
            Console.WriteLine("CylaRen backend stand-in; mail is printed here.");
            app.Run();
        }

        /// <summary>
        /// Starts a server in this process; the default address takes a free loopback port.
        /// </summary>
        public static async Task<BackendServer> StartAsync(string url = "http://127.0.0.1:0")
        {
            var app = Build(new string[0], url);
            await app.StartAsync();
            return new BackendServer(app, app.Services.GetRequiredService<Backend>());
        }

        public async Task StopAsync()
        {
            await _app.StopAsync();
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        static WebApplication Build(string[] args, string url)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton(new Backend(Catalog.Load()));
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }
            else if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls(DefaultUrl);
            }

            var app = builder.Build();
            var b = app.Services.GetRequiredService<Backend>();

            // Catalogue and app info.
            app.MapGet("/api/appinfo", () => Results.Ok(b.Catalog.AppInfo));
            app.MapGet("/api/catalog/version", () => Results.Ok(new { DBversion = b.Catalog.Version }));
            app.MapGet("/api/catalog/assets", (string lang) =>
                b.Catalog.Assets(lang) is JsonArray rows ? Results.Ok(new { Assets = rows }) : Results.NotFound());
            app.MapGet("/api/catalog/categories", () => Results.Ok(new { CategoryNameIDs = b.Catalog.Categories }));
            app.MapGet("/api/catalog/trainers", () => Results.Ok(new { AssetTrainers = b.Catalog.Trainers }));
            app.MapGet("/api/catalog/filtertags", () => Results.Ok(new { FilterTags = b.Catalog.FilterTags }));
            app.MapGet("/api/geo", (string ip) => Results.Ok(b.Catalog.Geo(ip)));

            // Accounts.
            app.MapPost("/api/users/login", (UserBody u) => b.Login(u));
            app.MapPost("/api/users", (UserBody u) => b.Register(u));
            app.MapGet("/api/users/{userId}", (string userId) => b.GetUser(userId));
            app.MapPut("/api/users/{userId}", (string userId, UserBody u, HttpRequest r) => b.UpdateUser(userId, u, Bearer(r)));
            app.MapPut("/api/users/{userId}/geo", (string userId, GeoBody g, HttpContext c) =>
                b.UpdateGeo(userId, g, c.Connection.RemoteIpAddress?.ToString()));
            app.MapPut("/api/users/{userId}/about", (string userId, UserBody u, HttpRequest r) => b.UpdateAbout(userId, u, Bearer(r)));
            app.MapPut("/api/users/{userId}/password", (string userId, UserBody u, HttpRequest r) => b.ChangePassword(userId, u, Bearer(r)));
            app.MapPut("/api/users/{userId}/password/temp", (string userId, UserBody u) => b.ResetWithTempPassword(userId, u));
            app.MapPost("/api/users/{email}/temp-password", (string email) => b.SendTempPassword(email));
            app.MapPost("/api/users/{email}/validation-code", (string email) => b.SendValidationCode(email));
            app.MapPost("/api/users/{userId}/validate-email", (string userId, UserBody u) => b.ValidateEmail(userId, u));
            app.MapPost("/api/users/{userId}/products", (string userId, UserBody u, HttpRequest r) => b.AddProduct(userId, u, Bearer(r)));
            app.MapPost("/api/users/{userId}/products/remove", (string userId, UserBody u, HttpRequest r) => b.RemoveProduct(userId, u, Bearer(r)));

            // Virtual coaching and tracking records.
            app.MapPost("/api/virtualcoach/email", (CoachBody c) => b.SendCoachingMail(c));
            app.MapPost("/api/virtualcoach/interest", (JsonNode body) => b.RecordCoachInterest(body));
            app.MapPost("/api/tracking", (JsonNode body) => b.RecordTracking(body));

            // Videos and trainers of a user.
            app.MapPost("/api/uservideos/view", (VideoBody v) => b.RecordView(v));
            app.MapPost("/api/uservideos/like", (VideoBody v) => b.RecordVideoLike(v));
            app.MapGet("/api/uservideos/{email}", (string email, bool? favorites) => b.ListVideos(email, favorites == true));
            app.MapGet("/api/uservideos/{email}/{videoId}", (string email, string videoId) => b.GetVideo(email, videoId));
            app.MapGet("/api/videos/popular", () => b.PopularVideos());
            app.MapGet("/api/snapshots/{email}/weekly", (string email) => b.WeeklySnapshot(email));
            app.MapPost("/api/usertrainers/like", (TrainerBody t) => b.RecordTrainerLike(t));
            app.MapGet("/api/usertrainers/{email}", (string email) => b.ListTrainers(email));
            app.MapGet("/api/usertrainers/{email}/{trainerId}", (string email, string trainerId) => b.GetTrainer(email, trainerId));

            return app;
        }

        static string Bearer(HttpRequest r)
        {
            string header = r.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }
    }
}
