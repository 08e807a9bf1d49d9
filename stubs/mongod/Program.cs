// Stand-in for the MongoDB server (mongod): serves stubs/MongoDB.Driver over TCP, one BSON request
// and one BSON reply at a time, and keeps each collection as a file of BSON documents under
// --dbpath/<database>/<collection>.bson. Options: --port, --bind_ip, --dbpath, --auth, --install.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Bson.Serialization;

/// <summary>
/// Unlike mongod, it speaks no MongoDB wire protocol: a request is one BSON document naming its op,
/// all collections live in one in-memory dictionary behind a single lock, and each write rewrites
/// the whole collection file.
/// </summary>
static class Program
{
    static string dbpath = "/data/db";
    static bool auth;
    static readonly object data = new object();
    static readonly Dictionary<string, List<BsonDocument>> collections = new Dictionary<string, List<BsonDocument>>();

    static int Main(string[] args)
    {
        var options = new Dictionary<string, string>();
        var rest = new List<string>();
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i], name = a, value = null;
            if (a == "--install") continue;
            rest.Add(a);
            if (!a.StartsWith("--")) continue;
            int eq = a.IndexOf('=');
            if (eq > 0) { name = a.Substring(0, eq); value = a.Substring(eq + 1); }
            else if (i + 1 < args.Length && !args[i + 1].StartsWith("--")) { value = args[++i]; rest.Add(value); }
            options[name] = (value ?? "").Trim('"');
        }
        if (args.Contains("--install")) return Install(options, rest);
        string v;
        int port = options.TryGetValue("--port", out v) ? int.Parse(v) : 27017;
        // Only the first address of a comma-separated --bind_ip is bound, whereas mongod listens
        // on every address listed.
        var ip = IPAddress.Parse(options.TryGetValue("--bind_ip", out v) ? v.Split(',')[0] : "127.0.0.1");
        if (options.TryGetValue("--dbpath", out v)) dbpath = v;
        auth = options.ContainsKey("--auth");
        Load();
        var listener = new TcpListener(ip, port);
        listener.Start();
        Console.WriteLine("mongod stand-in listening on " + ip + ":" + port + ", dbpath " + dbpath + (auth ? ", auth" : ""));
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    // Registers the service as the real mongod --install would: <dir>/<serviceName>.service holds
    // the program's path and its arguments without --install, each quoted so that Mono's split of
    // the command line gives it back unchanged.
    static int Install(Dictionary<string, string> options, List<string> rest)
    {
        string dir = Environment.GetEnvironmentVariable("ALNEDEX_SERVICE_DIR") ?? "/tmp/alnedex-services", name;
        if (!options.TryGetValue("--serviceName", out name) || name == "") name = "MongoDB";
        Directory.CreateDirectory(dir);
        var line = string.Join(" ", rest.Select(a => "'" + a.Replace("'", "'\\''") + "'"));
        File.WriteAllText(Path.Combine(dir, name + ".service"), typeof(Program).Assembly.Location + "\n" + line + "\n");
        return 0;
    }

    static void Serve(TcpClient client)
    {
        bool local = IPAddress.IsLoopback(((IPEndPoint)client.Client.RemoteEndPoint).Address);
        using (client)
        using (var stream = client.GetStream())
        {
            try
            {
                BsonDocument request;
                while ((request = Read(stream)) != null)
                {
                    BsonDocument reply;
                    try { reply = Handle(request, local); }
                    catch (Exception e) { reply = new BsonDocument { { "ok", 0 }, { "err", e.Message } }; }
                    if (!reply.Contains("ok")) reply.InsertAt(0, new BsonElement("ok", 1));
                    if (!reply.Contains("n")) reply["n"] = 0;
                    var bytes = reply.ToBson();
                    stream.Write(bytes, 0, bytes.Length);
                    if (request["op"] == "command" && request["name"] == "shutdown") Environment.Exit(0);
                }
            }
            catch (IOException) { }
        }
    }

    static BsonDocument Read(Stream s)
    {
        var head = new byte[4];
        if (!Fill(s, head, 0, 4)) return null;
        var buffer = new byte[BitConverter.ToInt32(head, 0)];
        Array.Copy(head, buffer, 4);
        if (!Fill(s, buffer, 4, buffer.Length - 4)) return null;
        return BsonSerializer.Deserialize<BsonDocument>(buffer);
    }

    static bool Fill(Stream s, byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            int n = s.Read(buffer, offset, count);
            if (n <= 0) return false;
            offset += n;
            count -= n;
        }
        return true;
    }

    static BsonDocument Handle(BsonDocument r, bool local)
    {
        string op = r["op"].AsString, db = r["db"].AsString, ns = db + "." + r.GetValue("coll", "").ToString();
        lock (data)
        {
            Authorize(r, db, local);
            var docs = Get(ns);
            var q = r.GetValue("q", new BsonDocument()).AsBsonDocument;
            switch (op)
            {
                case "connect": return new BsonDocument();
                case "command":
                    if (r["name"] != "shutdown") throw new Exception("no such command: " + r["name"]);
                    return new BsonDocument();
                case "find":
                    IEnumerable<BsonDocument> found = docs.Where(d => Matches(d, q));
                    // Every sort key is applied ascending, whereas mongod honours a direction for
                    // each key.
                    foreach (var key in r["sort"].AsBsonArray.Reverse()) found = found.OrderBy(d => d.GetValue(key.AsString, BsonMinKey.Value));
                    if (r["limit"].AsInt32 > 0) found = found.Take(r["limit"].AsInt32);
                    return new BsonDocument("docs", new BsonArray(found));
                case "count": return new BsonDocument("n", docs.Count(d => Matches(d, q)));
                case "distinct":
                    var values = new List<BsonValue>();
                    foreach (var d in docs)
                    {
                        BsonValue value;
                        // Distinct here ignores the request's query and scans the whole
                        // collection, whereas mongod's distinct filters by the query it is given.
                        if (d.TryGetValue(r["key"].AsString, out value) && !values.Any(x => x.CompareTo(value) == 0)) values.Add(value);
                    }
                    return new BsonDocument("values", new BsonArray(values));
                case "insert":
                    var doc = r["doc"].AsBsonDocument;
                    if (docs.Any(d => d["_id"].CompareTo(doc["_id"]) == 0)) throw new Exception("E11000 duplicate key error: _id " + doc["_id"]);
                    docs.Add(doc);
                    Save(ns, docs);
                    return new BsonDocument();
                case "update":
                    return new BsonDocument("n", Update(ns, docs, q, r["u"].AsBsonDocument, r["flags"].AsInt32));
                case "remove":
                    int removed = docs.RemoveAll(d => Matches(d, q));
                    if (removed > 0) Save(ns, docs);
                    return new BsonDocument("n", removed);
                case "exists": return new BsonDocument("exists", collections.ContainsKey(ns));
                case "drop":
                    collections.Remove(ns);
                    var kept = Get(db + ".system.indexes");
                    if (kept.RemoveAll(d => d["ns"] == ns) > 0) Save(db + ".system.indexes", kept);
                    if (File.Exists(FileOf(ns))) File.Delete(FileOf(ns));
                    return new BsonDocument();
                case "createIndex":
                case "indexExists":
                    var indexes = Get(db + ".system.indexes");
                    bool exists = indexes.Any(d => d["ns"] == ns && d["name"] == r["name"]);
                    if (op == "createIndex" && !exists)
                    {
                        indexes.Add(new BsonDocument { { "ns", ns }, { "name", r["name"] }, { "key", r["key"] } });
                        Save(db + ".system.indexes", indexes);
                        Save(ns, docs);
                    }
                    return new BsonDocument("exists", exists);
                default: throw new Exception("unknown op " + op);
            }
        }
    }

    // Under --auth, once admin has a user, each request must carry a user of its database or of admin.
    static void Authorize(BsonDocument r, string db, bool local)
    {
        // Credentials are checked by comparing the request's key with the stored pwd as is, with
        // none of the challenge-response exchange that mongod performs.
        if (!auth || (local && Get("admin.system.users").Count == 0)) return;
        var user = r.GetValue("user", BsonNull.Value);
        var key = r.GetValue("key", BsonNull.Value);
        Func<string, bool> known = d => Get(d + ".system.users").Any(u => u["user"] == user && u["pwd"] == key);
        if (!known(db) && !known("admin")) throw new Exception("unauthorized");
    }

    static int Update(string ns, List<BsonDocument> docs, BsonDocument q, BsonDocument u, int flags)
    {
        // Only the first match is ever changed: bit 2 of flags, mongod's legacy multi-update flag,
        // is ignored, while bit 1 acts as upsert as in mongod.
        var hits = docs.Where(d => Matches(d, q)).Take(1).ToList();
        bool operators = u.Names.Any(n => n.StartsWith("$"));
        if (hits.Count == 0 && (flags & 1) != 0)
        {
            var doc = new BsonDocument();
            if (operators) doc.AddRange(q.Where(e => !(e.Value is BsonDocument && e.Value.AsBsonDocument.Names.Any(n => n.StartsWith("$")))));
            if (!doc.Contains("_id") && !u.Contains("_id")) doc["_id"] = ObjectId.GenerateNewId();
            Apply(doc, u, operators);
            docs.Add(doc);
            hits.Add(doc);
        }
        else foreach (var d in hits) Apply(d, u, operators);
        if (hits.Count > 0) Save(ns, docs);
        return hits.Count;
    }

    static void Apply(BsonDocument d, BsonDocument u, bool operators)
    {
        if (!operators)
        {
            var id = d.GetValue("_id", BsonNull.Value);
            d.Clear();
            if (!id.IsBsonNull) d["_id"] = id;
            foreach (var e in u) d[e.Name] = e.Value;
            return;
        }
        // Only $set and $unset are applied, and any other update operator such as $inc is skipped
        // silently, where mongod would apply it.
        foreach (var e in u.GetValue("$set", new BsonDocument()).AsBsonDocument) d[e.Name] = e.Value;
        foreach (var e in u.GetValue("$unset", new BsonDocument()).AsBsonDocument) d.Remove(e.Name);
    }

    static bool Matches(BsonDocument d, BsonDocument q)
    {
        foreach (var e in q)
        {
            // Field names are looked up literally, so dotted paths into subdocuments never match,
            // and only $ne and $nin are known, unlike mongod.
            BsonValue v;
            bool has = d.TryGetValue(e.Name, out v);
            if (e.Value is BsonDocument && e.Value.AsBsonDocument.Names.Any(n => n.StartsWith("$")))
            {
                foreach (var c in e.Value.AsBsonDocument)
                {
                    if (c.Name == "$ne") { if (has && v.CompareTo(c.Value) == 0) return false; }
                    else if (c.Name == "$nin") { if (has && c.Value.AsBsonArray.Any(x => x.CompareTo(v) == 0)) return false; }
                    else throw new Exception("unknown operator " + c.Name);
                }
            }
            else if (!has || v.CompareTo(e.Value) != 0) return false;
        }
        return true;
    }

    static List<BsonDocument> Get(string ns)
    {
        List<BsonDocument> docs;
        return collections.TryGetValue(ns, out docs) ? docs : new List<BsonDocument>();
    }

    static string FileOf(string ns)
    {
        int dot = ns.IndexOf('.');
        return Path.Combine(dbpath, ns.Substring(0, dot), ns.Substring(dot + 1) + ".bson");
    }

    static void Save(string ns, List<BsonDocument> docs)
    {
        collections[ns] = docs;
        Directory.CreateDirectory(Path.GetDirectoryName(FileOf(ns)));
        using (var f = File.Create(FileOf(ns)))
            foreach (var d in docs) { var b = d.ToBson(); f.Write(b, 0, b.Length); }
    }

    static void Load()
    {
        Directory.CreateDirectory(dbpath);
        foreach (var dir in Directory.GetDirectories(dbpath))
            foreach (var file in Directory.GetFiles(dir, "*.bson"))
            {
                var docs = new List<BsonDocument>();
                using (var f = File.OpenRead(file))
                {
                    BsonDocument d;
                    while ((d = Read(f)) != null) docs.Add(d);
                }
                collections[Path.GetFileName(dir) + "." + Path.GetFileNameWithoutExtension(file)] = docs;
            }
    }
}
