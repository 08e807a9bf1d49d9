/*
 * Delegate signatures for handlers that receive either a domain name or RecordLogicArgs.
 */
using Alnedex.Data.SqlClient;

namespace Alnedex.DNS.ControlCore
{
    public delegate void GeneralDomainHandler(object sender, string domain);
    public delegate void GeneralRecordHandler(object sender, RecordLogicArgs args);
}
