using MongoDB.Bson;
using MongoDB.Driver;

namespace Alnedex.DNS.ControlCore.Data
{
    public class RecordData
    {

        public RecordData()
        {
        }

    }
}
