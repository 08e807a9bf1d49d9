/*
 * Declares an empty record class with only a parameterless constructor.
 */
using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.Data.SqlClient;

namespace Alnedex.DNS.ControlCore.Data
{
    public class RecordData
    {

        public RecordData()
        {
        }

    }
}
