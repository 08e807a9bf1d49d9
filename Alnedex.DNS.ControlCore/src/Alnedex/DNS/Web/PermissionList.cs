/*
 * Holds fixed permission thresholds and maps a level from -1 to 4 onto user, domain and record
 * quotas; any other level gets a quota of 1.
 */
namespace Alnedex.DNS.Web
{
    public class PermissionList
    {
        public PermissionList()
        { }

        /// <summary>
        /// These fields are public static and not readonly, so their values can be changed at run
        /// time.
        /// </summary>
        public static int PermissionOfUrlRecord = 3;
        public static int PermissionOfMonitoring = 5;

        /// <summary>
        /// Quotas grow with the level: level 2 allows 1000 users, 50000 domains and 1000000
        /// records, while level 5 falls to the default of 1 for each.
        /// </summary>
        public class SoftLimit
        {
            public static int GetLimitUserQuantity(int level)
            {
                switch (level)
                {
                    case -1: return 1;
                    case 0: return 5;
                    case 1: return 10;
                    case 2: return 1000;
                    case 3: return 1000000;
                    case 4: return 100000000;
                    default: return 1;
                }
            }
            public static int GetLimitDomainQuantity(int level)
            {
                switch (level)
                {
                    case -1: return 5;
                    case 0: return 20;
                    case 1: return 50;
                    case 2: return 50000;
                    case 3: return 5000000;
                    case 4: return 100000000;
                    default: return 1;
                }
            }
            public static int GetLimitRecordQuantity(int level)
            {
                switch (level)
                {
                    case -1: return 50;
                    case 0: return 100;
                    case 1: return 10000;
                    case 2: return 1000000;
                    case 3: return 10000000;
                    case 4: return 100000000;
                    default: return 1;
                }
            }
        }
    }
}
