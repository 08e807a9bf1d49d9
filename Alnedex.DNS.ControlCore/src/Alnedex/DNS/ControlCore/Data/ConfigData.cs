/*
 * Writes one config key/value by running an UPDATE first and, only when it affects no row, an
 * INSERT; ERROR is returned only when both statements report zero affected rows.
 */
namespace Alnedex.DNS.ControlCore.Data
{
    public class ConfigData : Alnedex.Data.SqlClient.SmMySqlClient
    {
        public STATECODE WriteConfig(string key, string value)
        {
             int f =  base.ExecNonQuery("UPDATE `config` SET `value` = '" + InjectFieldReplace(value) + "' WHERE `key` = '"+InjectFieldReplace(key)+"'");
           if(f == 0) f = base.ExecNonQuery("INSERT INTO `config` (`key` ,`value`) VALUES ('" + InjectFieldReplace(key) + "', '" + InjectFieldReplace(value) + "')");

           if (f == 0) return STATECODE.ERROR; else return STATECODE.SUCCESS;
        }
    }
}
