// Stand-in for the app's game server: the API, files and helpdesk that the scripts call, on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace RemxServer
{
    public static class ServerApp
    {
        public const int DefaultPort = 5080;

        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>Builds and starts a server on 127.0.0.1 (port 0: a free port). StoreOf(app).Base is then its address.</summary>
        public static WebApplication Start(int port = 0)
        {
            var app = Build(new[] { "--port", port.ToString() });
            app.Start();
            return app;
        }

        public static Store StoreOf(WebApplication app)
        {
            return app.Services.GetRequiredService<Store>();
        }

        /// <summary>Options: --port N (default 5080; 0 picks a free port). The seed data is loaded when it starts.</summary>
        public static WebApplication Build(string[] args)
        {
            int port = DefaultPort;
            int i = Array.IndexOf(args, "--port");
            if (i >= 0 && i + 1 < args.Length) port = int.Parse(args[i + 1]);
            string root = Path.Combine(AppContext.BaseDirectory, "server");
            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            var store = new Store(Path.Combine(root, "data"));
            builder.Services.AddSingleton(store);
            var app = builder.Build();
            app.Lifetime.ApplicationStarted.Register(() => {
                store.Load(app.Urls.First().TrimEnd('/'));
                Console.WriteLine("Game server stand-in listening on " + store.Base);
            });
            Map(app, store, Path.Combine(root, "files"));
            return app;
        }

        static (int, object) Error(int status, string message)
        {
            return (status, new { error = message });
        }

        static (int, object) Ok(object body)
        {
            return (200, body);
        }

        static T Parse<T>(string body) where T : class
        {
            try { return JsonSerializer.Deserialize<T>(body, Store.Json); }
            catch (JsonException) { return null; }
        }

        static int Id(HttpContext c)
        {
            int id;
            int.TryParse(c.Request.RouteValues["id"] as string, out id);
            return id;
        }

        static async Task Send(HttpContext c, int status, byte[] bytes, string type)
        {
            c.Response.StatusCode = status;
            c.Response.ContentType = type;
            c.Response.ContentLength = bytes.Length;
            await c.Response.Body.WriteAsync(bytes);
        }

        static void Map(WebApplication app, Store store, string files)
        {
            User bearer(HttpContext c)
            {
                string h = c.Request.Headers.Authorization.ToString();
                int id;
                if (!h.StartsWith("Bearer ") || !store.Tokens.TryGetValue(h.Substring(7).Trim(), out id)) return null;
                return store.Users.FirstOrDefault(u => u.id == id);
            }

            // Every API call runs under the store's lock; user == null answers 401 where a handler asks for one.
            void api(string method, string pattern, Func<HttpContext, string, (int, object)> handler)
            {
                app.MapMethods(pattern, new[] { method }, async (HttpContext c) => {
                    string body = await new StreamReader(c.Request.Body).ReadToEndAsync();
                    (int status, object result) r;
                    lock (store) r = handler(c, body);
                    await Send(c, r.status, JsonSerializer.SerializeToUtf8Bytes(r.result, Store.Json), "application/json");
                });
            }
            (int, object) unauthorized = Error(401, "unknown or missing token");

            api("POST", "/security/account", (c, body) => {
                var u = Parse<User>(body);
                if (u == null || string.IsNullOrEmpty(u.username) || string.IsNullOrEmpty(u.password)) return Error(400, "username and password are required");
                if (store.FindUser(u.username) != null) return Error(400, "username is taken");
                return Ok(store.AddUser(u).Public());
            });

            api("POST", "/security/token", (c, body) => {
                if (!c.Request.Headers.Authorization.ToString().StartsWith("Basic ")) return Error(401, "client authentication required");
                var t = Parse<TokenRequest>(body);
                int id;
                if (t == null) return Error(400, "invalid_request");
                if (t.grant_type == "refresh_token") {
                    if (t.refresh_token == null || !store.Refresh.Remove(t.refresh_token, out id)) return Error(400, "invalid_grant");
                    return Ok(store.Issue(id));
                }
                var u = store.FindUser(t.username);
                if (u == null || string.IsNullOrEmpty(t.password) || u.password != t.password) return Error(400, "invalid_grant");
                return Ok(store.Issue(u.id));
            });

            // The Facebook sign-in stand-in hands out tokens "fb-<id>": each <id> is one person, whose account is made on first use.
            api("POST", "/security/facebook", (c, body) => {
                var t = Parse<TokenRequest>(body);
                if (t == null || t.password == null || !t.password.StartsWith("fb-") || t.password.Length == 3) return Error(400, "invalid facebook token");
                string name = t.password.Substring(3) + "@facebook.example";
                var u = store.FindUser(name) ?? store.AddUser(new User { username = name });
                return Ok(store.Issue(u.id));
            });

            api("POST", "/security/forgot", (c, body) => {
                var f = Parse<JsonObject>(body);
                string email = f == null ? null : (string)f["email"];
                var u = store.FindUser(email);
                if (u == null) Console.WriteLine("Password reset asked for an unknown address: " + email);
                else Console.WriteLine("E-mail to " + u.username + ": your REMX password reset code is " + store.NewResetCode(u));
                return Ok(new { });
            });

            api("POST", "/security/reset", (c, body) => {
                var r = Parse<JsonObject>(body);
                string code = r == null ? null : (string)r["token"], password = r == null ? null : (string)r["password"];
                int id;
                if (string.IsNullOrEmpty(password) || code == null || !store.ResetCodes.Remove(code, out id)) return Error(400, "invalid code");
                store.Users.First(u => u.id == id).password = password;
                return Ok(new { });
            });

            api("GET", "/security/account", (c, body) => {
                var u = bearer(c);
                return u == null ? unauthorized : Ok(u.Public());
            });

            api("PUT", "/security/account", (c, body) => {
                var u = bearer(c);
                if (u == null) return unauthorized;
                var n = Parse<User>(body);
                if (n == null) return Error(400, "invalid account");
                if (!string.IsNullOrEmpty(n.username) && n.username != u.username) {
                    if (store.FindUser(n.username) != null) return Error(400, "username is taken");
                    u.username = n.username;
                }
                u.djay_name = n.djay_name ?? "";
                u.first_name = n.first_name ?? "";
                u.last_name = n.last_name ?? "";
                u.has_rated = n.has_rated;
                if (!string.IsNullOrEmpty(n.password)) u.password = n.password;
                return Ok(u.Public());
            });

            api("GET", "/security/account/packs", (c, body) => {
                var u = bearer(c);
                return u == null ? unauthorized : Ok(store.Packs.Where(p => u.Packs.Contains(p.id)).Select(p => p.As(true)).ToList());
            });

            api("GET", "/packs", (c, body) => {
                var u = bearer(c);
                return Ok(store.Packs.Select(p => p.As(u != null && u.Packs.Contains(p.id))).ToList());
            });

            api("GET", "/packs/{id}/loops", (c, body) => {
                var pack = store.Packs.FirstOrDefault(p => p.id == Id(c));
                return pack == null ? Error(404, "no such pack") : Ok(pack.loops);
            });

            api("POST", "/packs/purchase", (c, body) => {
                var u = bearer(c);
                if (u == null) return unauthorized;
                var buy = Parse<JsonObject>(body);
                string iap = buy == null ? null : (string)buy["id"];
                var pack = store.Packs.FirstOrDefault(p => p.iap == iap);
                if (pack == null) return Error(404, "no pack with that product id");
                if (!u.Packs.Contains(pack.id)) u.Packs.Add(pack.id);
                Console.WriteLine("Purchase: " + u.username + " bought " + iap);
                return Ok(pack.As(true));
            });

            api("GET", "/charts", (c, body) => Ok(store.Charts));
            api("GET", "/features", (c, body) => Ok(store.Features));

            api("GET", "/achievements", (c, body) => {
                var u = bearer(c);
                return Ok(store.Achievements.Select(a => a.As(u != null && u.Unlocked.Contains(a.key))).ToList());
            });

            api("POST", "/achievements", (c, body) => {
                var a = Parse<Achievement>(body);
                if (a == null) return Error(400, "invalid achievement");
                var u = bearer(c);
                Console.WriteLine("Achievement received: " + a.key + (a.unlocked ? " unlocked" : " locked") + (u == null ? "" : " by " + u.username));
                if (u != null && a.unlocked) u.Unlocked.Add(a.key);
                return Ok(a);
            });

            api("GET", "/tracks", (c, body) => {
                var u = bearer(c);
                if (u == null) return unauthorized;
                var mine = store.Tracks.Where(t => t.authorId == u.id).ToList();
                foreach (var t in mine) t.artist = u.Public();
                return Ok(mine);
            });

            api("POST", "/tracks", (c, body) => {
                var u = bearer(c);
                if (u == null) return unauthorized;
                var t = Parse<Track>(body);
                return t == null ? Error(400, "invalid track") : Ok(store.SaveTrack(u, t));
            });

            api("DELETE", "/tracks/{id}", (c, body) => {
                var u = bearer(c);
                if (u == null) return unauthorized;
                return store.Tracks.RemoveAll(t => t.id == Id(c) && t.authorId == u.id) > 0 ? Ok(new { }) : Error(404, "no such track");
            });

            api("GET", "/tracks/{id}/listen", (c, body) => {
                int id = Id(c);
                if (!store.KnownTrack(id)) return Error(404, "no such track");
                store.Listens[id] = store.Listens.GetValueOrDefault(id) + 1;
                return Ok(new { id, listens = store.Listens[id] });
            });

            api("POST", "/api/v2/tickets.json", (c, body) => {
                var ticket = Parse<JsonObject>(body)?["ticket"] as JsonObject;
                if (ticket == null) return Error(422, "a ticket is required");
                ticket["id"] = store.Tickets.Count + 1;
                store.Tickets.Add(ticket);
                Console.WriteLine("Helpdesk ticket #" + ticket["id"] + ": " + ticket.ToJsonString());
                return (201, new { ticket });
            });

            // Files: what lies under files/, else covers (512x512) and other art (1024x440) as blank PNGs, and silent
            // Ogg Vorbis loops (their bars at the pack's bpm) and demos.
            var types = new FileExtensionContentTypeProvider();
            app.MapGet("/{**path}", async (HttpContext c) => {
                string path = c.Request.Path.Value;
                string local = Path.GetFullPath(Path.Combine(files, path.TrimStart('/')));
                string type;
                if (path.EndsWith(".ogg")) type = "audio/ogg";
                else if (!types.TryGetContentType(path, out type)) type = "application/octet-stream";
                byte[] bytes = null;
                if (local.StartsWith(files + Path.DirectorySeparatorChar) && File.Exists(local)) bytes = File.ReadAllBytes(local);
                else if (path.EndsWith(".png")) bytes = path.StartsWith("/covers/") ? Media.Png(512, 512) : Media.Png(1024, 440);
                else {
                    double? seconds;
                    lock (store) seconds = store.AudioSeconds(path);
                    if (seconds != null) bytes = Media.Ogg(seconds.Value);
                }
                if (bytes == null) await Send(c, 404, System.Text.Encoding.UTF8.GetBytes("{\"error\":\"not found\"}"), "application/json");
                else await Send(c, 200, bytes, type);
            });
        }
    }
}
