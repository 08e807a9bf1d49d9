/*
 * Loads the shared monitorsync switch from the first document of the config collection into a
 * static property, opening a Mongo connection for the read and disposing it afterwards.
 */
using MongoDB.Bson;
using Alnedex.DNS.ControlCore.Data;

namespace Alnedex.DNS.ControlCore
{
    public class SharedConfig
    {
        public static bool EnableMonitorSyncQueues { get; private set; }

        public static void LoadConfig()
        {
            using (Mongo mongo = new Mongo())
            {
                var config = mongo.GetDatabase().
                    GetCollection("config").
                    FindOneAs<BsonDocument>();
                if (config != null)
                {
                    // A missing monitorsync field means false; a value that is not boolean makes
                    // AsBoolean throw.
                    EnableMonitorSyncQueues = config["monitorsync", false].AsBoolean;
                }
                else
                {
                    EnableMonitorSyncQueues = false;
                }
            }

        }
    }
}
