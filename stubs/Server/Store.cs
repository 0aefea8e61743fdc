// Stand-in for the app's game server: its in-memory data, seeded from data/*.json. JSON names match the app's fields.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace RemxServer
{
    public class Loop { public int id; public string title = "", type = "", file = ""; public int bars; }

    public class Pack
    {
        public int id;
        public string iap = "", title = "", description = "", producer = "";
        public List<Loop> loops = new List<Loop>();
        public int bpm;
        public bool is_featured, is_free, on_sale, purchased;
        public string genre = "", demo = "", cover = "";

        public Pack As(bool bought) { var p = (Pack)MemberwiseClone(); p.purchased = bought; return p; }
    }

    public class Artist { public int id; public string djay_name = ""; }
    public class Hit { public int id; public string title = ""; public float length; public string demo = ""; public int featured; public Artist artist; }
    public class Charts { public List<Hit> latest = new List<Hit>(), editors = new List<Hit>(), hot = new List<Hit>(); }
    public class Feature { public int id; public string banner = "", type = "", link = "", url = ""; }

    public class Achievement
    {
        public int id;
        public string title = "", description = "";
        public bool unlocked;
        public string key = "";

        public Achievement As(bool on) { var a = (Achievement)MemberwiseClone(); a.unlocked = on; return a; }
    }

    public class Sample { public int id, line, position, loop_id, pack_id; }

    public class Track
    {
        public int id;
        public string title = "";
        public bool shared;
        public int authorId;
        public List<Sample> samples = new List<Sample>();
        public string demo = "";
        public float length;
        public object artist;
        public List<string> tags = new List<string>();
    }

    public class User
    {
        public int id;
        public string username = "", password = "";
        public bool agree_terms;
        public string registered_at = "";
        public bool has_rated;
        public string djay_name = "", first_name = "", last_name = "";
        public List<int> Packs = new List<int>();
        public HashSet<string> Unlocked = new HashSet<string>();

        /// <summary>The account as the API returns it: no password.</summary>
        public object Public()
        {
            return new { id, username, agree_terms, registered_at, has_rated, djay_name, first_name, last_name };
        }
    }

    public class TokenRequest { public string username, password, refresh_token, grant_type; }
    public class Credentials { public string access_token, refresh_token, token_type = "bearer"; public int expires_in = 3600; }

    public class Store
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions { IncludeFields = true };

        readonly string dataDir;
        /// <summary>The server's own address, e.g. http://127.0.0.1:5080, set when it starts listening.</summary>
        public string Base;
        public List<Pack> Packs = new List<Pack>();
        public Charts Charts = new Charts();
        public List<Feature> Features = new List<Feature>();
        public List<Achievement> Achievements = new List<Achievement>();
        public List<User> Users = new List<User>();
        /// <summary>Access token to user id, and refresh token to user id.</summary>
        public Dictionary<string, int> Tokens = new Dictionary<string, int>(), Refresh = new Dictionary<string, int>();
        /// <summary>Reset code to user id.</summary>
        public Dictionary<string, int> ResetCodes = new Dictionary<string, int>();
        public List<Track> Tracks = new List<Track>();
        public Dictionary<int, int> Listens = new Dictionary<int, int>();
        public List<JsonObject> Tickets = new List<JsonObject>();
        int nextTrack = 1000, nextSample = 1;
        readonly Random random = new Random();

        public Store(string dataDir) { this.dataDir = dataDir; }

        /// <summary>Reads the seed files, writing base in place of every {base}.</summary>
        public void Load(string baseAddress)
        {
            Base = baseAddress;
            Packs = Seed<List<Pack>>("packs.json");
            Charts = Seed<Charts>("charts.json");
            Features = Seed<List<Feature>>("features.json");
            Achievements = Seed<List<Achievement>>("achievements.json");
        }

        T Seed<T>(string name)
        {
            string text = File.ReadAllText(Path.Combine(dataDir, name)).Replace("{base}", Base);
            return JsonSerializer.Deserialize<T>(text, Json);
        }

        public User FindUser(string username)
        {
            return Users.FirstOrDefault(u => string.Equals(u.username, username, StringComparison.OrdinalIgnoreCase));
        }

        public User AddUser(User u)
        {
            u.id = Users.Count + 1;
            u.agree_terms = true;
            u.registered_at = DateTime.Now.ToString("s");
            Users.Add(u);
            return u;
        }

        public Credentials Issue(int userId)
        {
            var c = new Credentials { access_token = Guid.NewGuid().ToString("N"), refresh_token = Guid.NewGuid().ToString("N") };
            Tokens[c.access_token] = userId;
            Refresh[c.refresh_token] = userId;
            return c;
        }

        public string NewResetCode(User u)
        {
            string code = random.Next(100000, 1000000).ToString();
            ResetCodes[code] = u.id;
            return code;
        }

        public Track SaveTrack(User u, Track t)
        {
            var old = Tracks.FirstOrDefault(x => x.id == t.id && x.authorId == u.id);
            if (old != null) Tracks.Remove(old);
            else t.id = ++nextTrack;
            foreach (var s in t.samples) if (s.id == 0) s.id = nextSample++;
            t.authorId = u.id;
            t.demo = Base + "/demos/track" + t.id + ".ogg";
            t.artist = u.Public();
            Tracks.Add(t);
            return t;
        }

        public bool KnownTrack(int id)
        {
            return Tracks.Any(t => t.id == id) || Charts.latest.Concat(Charts.editors).Concat(Charts.hot).Any(h => h.id == id);
        }

        /// <summary>Length in seconds of a served audio file, or null: /packs/{pack}/{file}.ogg, /demos/pack{id}.ogg, /demos/track{id}.ogg.</summary>
        public double? AudioSeconds(string path)
        {
            if (!path.EndsWith(".ogg")) return null;
            string[] parts = path.Trim('/').Split('/');
            int id;
            if (parts.Length == 3 && parts[0] == "packs" && int.TryParse(parts[1], out id)) {
                var pack = Packs.FirstOrDefault(p => p.id == id);
                var loop = pack == null ? null : pack.loops.FirstOrDefault(l => l.file + ".ogg" == parts[2]);
                if (loop != null) return loop.bars * 4 * 60.0 / pack.bpm;
            }
            if (parts.Length == 2 && parts[0] == "demos" && parts[1].StartsWith("pack") && int.TryParse(parts[1][4..^4], out id) && Packs.Any(p => p.id == id))
                return 20;
            if (parts.Length == 2 && parts[0] == "demos" && parts[1].StartsWith("track") && int.TryParse(parts[1][5..^4], out id)) {
                var track = Tracks.FirstOrDefault(t => t.id == id);
                if (track != null) return track.length > 0 ? track.length : 30;
                var hit = Charts.latest.Concat(Charts.editors).Concat(Charts.hot).FirstOrDefault(h => h.id == id);
                if (hit != null) return hit.length;
            }
            return null;
        }
    }
}
