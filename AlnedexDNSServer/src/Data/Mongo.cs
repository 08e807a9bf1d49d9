/*
 * Holds the process's MongoDB server handle, connects it in a retry loop and hands out the records
 * and domains collections. The constructor only builds the handle from a connection string made
 * from the configuration. OpenMongoDB connects and selects the configured database, then loads
 * TLDs, netmarks and sync configuration through the shared GBC object. The Connecting flag keeps a
 * second caller from starting a parallel connect loop. That caller gets false, which the
 * collection getters pass on as null.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using System;
using System.Linq;
using Alnedex.MyAlnedex;

namespace Alnedex.DNS.Server.Data
{
    public class Mongo : IDisposable
    {
        Alnedex.DNS.Server.Common.GBC g;
        public Mongo(Alnedex.DNS.Server.Common.GBC _g)
        {
            g = _g;
            Connecting = false;
            server = MongoServer.Create(Connectionstring);
        }
        public bool Connecting { get; set; }
        public MongoServerState State
        {
            get
            {
                // A null server reports Disconnecting, which is not the Disconnected state the
                // collection getters check for.
                if (server == null) return MongoServerState.Disconnecting;
                return server.State;
            }
        }

        public MongoServer server = null;
        MongoCollection recordsCollection = null, domainsCollection = null;
        public MongoDatabase database = null;
        /// <summary>
        /// Discards OpenMongoDB's result, so the call fits a parameterless void signature.
        /// </summary>
        public void OpenMongoDBA()
        {
            OpenMongoDB();
        }
        public bool OpenMongoDB()
        {
            bool notConnected = true;
            // Only the check-and-set of Connecting is locked. The loop runs outside the lock, and
            // a caller that finds a connect under way returns false at once instead of waiting.
            lock (this)
            {
                if (Connecting) return false;
                Connecting = true;
            }
            // Retries with no limit, every 5 seconds, so the call blocks until a connect succeeds.
            while (notConnected)
            {
                try
                {
                    server.Connect();
                    database = server.GetDatabase(g.configure.db_mongodb_database);
                    notConnected = false;
                    // Both flags are cleared before the loads below. If a load throws, the catch
                    // logs the error and sleeps, but the loop still ends and the method returns
                    // true.
                    Connecting = false;

                    g.onOutputText("connected to database.", OutputType.OK);
                    // These loads need the database, so they run only after a successful connect,
                    // in this order: TLDs, netmarks, then sync configuration.
                    g.memoryData.loadTLDs();
                    g.netMarkQuery.LoadNetmark();

                    g.configure.syncConfig.LoadAllSyncConfig();
                }
                catch (Exception e)
                {
                    g.onThreadException(this, new System.Threading.ThreadExceptionEventArgs(e));
                    g.onOutputText("unable connect to database!!!", -1);
                    // Picks out the driver's error for a secondary reached without SlaveOk, which
                    // happens when the server is set up as master but points at a slave database.
                    if (e.ToString().Contains("Server is not a primary and SlaveOk is false")) g.onOutputText("configure database error, database is slave, but server run as master!!!", -1);
                    else g.onOutputText("retry connect to database in 5 secounds after.");
                    System.Threading.Thread.Sleep(5000);
                }
            }
            return true;
        }
        public string Connectionstring
        {
            get
            {
                MongoConnectionStringBuilder connectionStringBuilder = new MongoConnectionStringBuilder();
                connectionStringBuilder.Username = g.configure.db_mongodb_username;
                connectionStringBuilder.Password = g.configure.db_mongodb_password;
                connectionStringBuilder.Server = new MongoServerAddress(g.configure.db_mongodb_server);
                connectionStringBuilder.DatabaseName = g.configure.db_mongodb_database;
                // Any value other than exactly "slave" leaves SlaveOk at its default.
                if (g.configure.db_mongodb_type == "slave") connectionStringBuilder.SlaveOk = true;
                return connectionStringBuilder.ConnectionString;
            }
        }
        /// <summary>
        /// Loops until it can return the collection. A Disconnected server makes it call
        /// OpenMongoDB first, and it returns null only when another connect is already under way.
        /// Exceptions are swallowed and the loop tries again, reconnecting first if the server is
        /// Disconnected.
        /// </summary>
        public MongoCollection GetRecordsCollection()
        {
            while (true)
            {
                try
                {
                    if (server.State == MongoServerState.Disconnected)
                        if (!OpenMongoDB()) return null;
                    if (recordsCollection == null)
                    {
                        // The collection is cached after the first fetch and is not reset by later
                        // reconnects.
                        recordsCollection = database.GetCollection<BsonDocument>("records");
                    }
                    return recordsCollection;
                }
                catch
                {
                    if (server.State == MongoServerState.Disconnected)
                        if (!OpenMongoDB()) return null;
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as GetRecordsCollection, for the "domains" collection.
        /// </summary>
        public MongoCollection GetDomainsCollection()
        {
            while (true)
            {
                try
                {
                    if (server.State == MongoServerState.Disconnected)
                        if (!OpenMongoDB()) return null;
                    if (domainsCollection == null)
                    {
                        domainsCollection = database.GetCollection<BsonDocument>("domains");
                    }
                    return domainsCollection;
                }
                catch
                {
                    if (server.State == MongoServerState.Disconnected)
                        if (!OpenMongoDB()) return null;
                }
            }
        }
        public void Dispose()
        {
            g.onOutputText("close database connection.", OutputType.OK);
            server.Disconnect();
        }
    }
}
