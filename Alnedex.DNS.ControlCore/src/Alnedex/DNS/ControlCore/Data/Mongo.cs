/*
 * Wraps one legacy-driver MongoServer connection built from DataAccessInfo settings, hands out
 * databases from it and disconnects on Dispose. GetDatabase needs a server from a prior
 * OpenMongoDB call; the constructor makes that call only when MongoDB_AutoConnect is set.
 */
using MongoDB.Driver;
using System;

namespace Alnedex.DNS.ControlCore.Data
{
    public class Mongo : IDisposable
    {
        /// <summary>
        /// Reports Disconnected until OpenMongoDB has created a server.
        /// </summary>
        public MongoServerState State { get { if (server == null) return MongoServerState.Disconnected; return server.State; } }
        MongoServer server = null;
        public Mongo()
        {
            if (DataAccessInfo.MongoDB_AutoConnect) OpenMongoDB();
        }
        public void OpenMongoDB()
        {
            server = MongoServer.Create(Connectionstring);
            // Connect is skipped only when the state is ConnectedToSubset; the protected overload
            // below connects without checking.
            if (server.State != MongoServerState.ConnectedToSubset) server.Connect();
        }

        protected void OpenMongoDB(string connstring)
        {
            server = MongoServer.Create(connstring);
            server.Connect();
        }

        public MongoDatabase GetDatabase(string database)
        {
            return server.GetDatabase(database);
        }
        public MongoDatabase GetDatabase()
        {
            return server.GetDatabase(DataAccessInfo.MongoDB_database);
        }

        /// <summary>
        /// Rebuilt on each read, so changed DataAccessInfo values take effect at the next
        /// OpenMongoDB.
        /// </summary>
        public static string Connectionstring
        {
            get
            {
                return new MongoConnectionStringBuilder()
                {
                    Username = DataAccessInfo.MongoDB_username,
                    Password = DataAccessInfo.MongoDB_password,
                    Server = new MongoServerAddress(DataAccessInfo.MongoDB_server),
                    DatabaseName = DataAccessInfo.MongoDB_database
                }.ConnectionString;
            }
        }


        /// <summary>
        /// Disconnects only when a server was created, so disposing an unopened instance does
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (server != null) server.Disconnect();
        }
    }
}
