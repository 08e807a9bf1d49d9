// Stand-in for the legacy MongoDB C# driver 1.x (MongoDB.Driver): server, connection string,
// database and user members that the code calls. It talks to stubs/mongod over TCP: each request
// and each reply is one BSON document (which starts with its own length).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    /// <summary>
    /// A MongoServer, shared per connection string, holds one TCP connection and sends each request
    /// as a BSON document carrying the database name and, when a user is set, the user and a
    /// password digest, then reads one BSON reply. A failure while opening or sending closes the
    /// connection, and the next call reopens it. Connection strings are parsed only for server,
    /// username, password and database.
    /// </summary>
    public enum MongoServerState { Disconnected, Connected, ConnectedToSubset, Disconnecting }

    public class MongoServerAddress
    {
        readonly string host;
        public MongoServerAddress(string host) { this.host = host; }
        public override string ToString() { return host; }
    }

    public class MongoCredentials
    {
        public MongoCredentials(string username, string password) { Username = username; Password = password; }
        public string Username { get; private set; }
        public string Password { get; private set; }
    }

    public class MongoConnectionStringBuilder
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public MongoServerAddress Server { get; set; }
        public string DatabaseName { get; set; }
        public bool SlaveOk { get; set; }
        public string ConnectionString
        {
            get
            {
                var s = "server=" + (Server == null ? "127.0.0.1" : Server.ToString());
                if (!string.IsNullOrEmpty(Username)) s += ";username=" + Username + ";password=" + Password;
                if (!string.IsNullOrEmpty(DatabaseName)) s += ";database=" + DatabaseName;
                return SlaveOk ? s + ";slaveok=true" : s;
            }
        }
    }

    public class CommandResult { }

    public class MongoServer
    {
        static readonly Dictionary<string, MongoServer> servers = new Dictionary<string, MongoServer>();
        readonly string host = "127.0.0.1", user, password, database = "admin";
        readonly int port = 27017;
        TcpClient client;
        Stream stream;

        public static MongoServer Create(MongoConnectionStringBuilder builder) { return Create(builder.ConnectionString); }

        // One shared server per connection string, as the code's short-lived wrappers expect.
        public static MongoServer Create(string connectionString)
        {
            lock (servers)
            {
                MongoServer server;
                if (!servers.TryGetValue(connectionString, out server)) servers[connectionString] = server = new MongoServer(connectionString);
                return server;
            }
        }

        MongoServer(string connectionString)
        {
            foreach (var part in connectionString.Split(';'))
            {
                int i = part.IndexOf('=');
                if (i < 0) continue;
                string key = part.Substring(0, i).Trim().ToLowerInvariant(), value = part.Substring(i + 1);
                if (key == "server")
                {
                    var hp = value.Split(':');
                    host = hp[0];
                    if (hp.Length > 1) port = int.Parse(hp[1]);
                }
                else if (key == "username") user = value;
                else if (key == "password") password = value;
                else if (key == "database") database = value;
            }
        }

        public MongoServerState State { get; private set; }

        public void Connect()
        {
            lock (this) if (State != MongoServerState.Connected) Open();
        }

        void Open()
        {
            try
            {
                client = new TcpClient(host, port);
                stream = client.GetStream();
                State = MongoServerState.Connected;
                Send(new BsonDocument("op", "connect"), database);
            }
            catch { Disconnect(); throw; }
        }

        public void Disconnect()
        {
            lock (this)
            {
                if (client != null) client.Close();
                client = null;
                State = MongoServerState.Disconnected;
            }
        }

        public MongoDatabase GetDatabase(string name) { return new MongoDatabase(this, name); }

        /// <summary>
        /// RunAdminCommand returns an empty CommandResult rather than the server's reply.
        /// </summary>
        public CommandResult RunAdminCommand(string commandName)
        {
            Call(new BsonDocument { { "op", "command" }, { "name", commandName } }, "admin");
            return new CommandResult();
        }

        internal static string Digest(string user, string password)
        {
            using (var md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(user + ":mongo:" + password))).Replace("-", "").ToLowerInvariant();
        }

        // Sends one request for database db and returns the reply; reconnects when disconnected.
        internal BsonDocument Call(BsonDocument request, string db)
        {
            lock (this)
            {
                if (State != MongoServerState.Connected) Open();
                return Send(request, db);
            }
        }

        BsonDocument Send(BsonDocument request, string db)
        {
            request["db"] = db;
            if (!string.IsNullOrEmpty(user)) { request["user"] = user; request["key"] = Digest(user, password); }
            BsonDocument reply;
            try
            {
                var bytes = request.DeepClone().ToBson();
                stream.Write(bytes, 0, bytes.Length);
                reply = Read(stream);
            }
            catch { Disconnect(); throw; }
            if (reply == null) { Disconnect(); throw new IOException("the server closed the connection"); }
            // A reply whose ok is false throws InvalidOperationException here, where the real
            // driver throws its own MongoException types.
            if (!reply["ok"].ToBoolean()) throw new InvalidOperationException(reply["err"].AsString);
            return reply;
        }

        // Reads one BSON document from the stream; null at its end.
        internal static BsonDocument Read(Stream s)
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
    }

    public class MongoDatabase
    {
        internal readonly MongoServer Server;
        internal readonly string Name;
        internal MongoDatabase(MongoServer server, string name) { Server = server; Name = name; }

        public MongoCollection<BsonDocument> GetCollection(string name) { return GetCollection<BsonDocument>(name); }
        public MongoCollection<T> GetCollection<T>(string name) { return new MongoCollection<T>(this, name); }

        public void AddUser(MongoCredentials credentials)
        {
            var user = new UpdateDocument { { "user", credentials.Username }, { "readOnly", false }, { "pwd", MongoServer.Digest(credentials.Username, credentials.Password) } };
            GetCollection("system.users").Update(new QueryDocument("user", credentials.Username), user, UpdateFlags.Upsert, SafeMode.True);
        }
    }
}
