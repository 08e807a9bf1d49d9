using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.Data.SqlClient;


#region systems
/// <summary>
/// 自定义域名状态枚举
/// </summary>
public enum DOMAIN_STATE : int
{
    /// <summary>
    /// 不存在此域名
    /// </summary>
    NOT_EXIST = -2,
    /// <summary>
    /// 管理工具禁用
    /// </summary>
    ADMIN_DISABLE = -1,
    /// <summary>
    /// 手动禁用
    /// </summary>
    DISABLED = 0,
    /// <summary>
    /// 启用
    /// </summary>
    ENABLED = 1
}


/// <summary>
/// 自定义StateCode枚举
/// </summary>
public enum STATECODE : int
{
    /// <summary>
    /// 超过用户限制导致失败
    /// </summary>
    USER_LIMIT = -7,
    /// <summary>
    /// 发生冲突
    /// </summary>
    CONFLICT = -6,
    /// <summary>
    /// 超过软件限制导致失败
    /// </summary>
    SOFT_LIMIT = -5,
    /// <summary>
    /// 参数错误
    /// </summary>
    PARAM_ERROR = -4,
    /// <summary>
    /// 未知原因失败
    /// </summary>
    ERROR = -3,
    /// <summary>
    /// 权限不足
    /// </summary>
    PERMISSION_REJECT = -2,
    /// <summary>
    /// 未登录
    /// </summary>
    NOT_LOGIN = -1,
    /// <summary>
    /// 未知状态
    /// </summary>
    UNKNOWN = 0,
    /// <summary>
    /// 成功
    /// </summary>
    SUCCESS = 1,
    /// <summary>
    /// 多个项目成功，无法具体到某个项目
    /// </summary>
    MULTI_SUCCESS = 2

}
#endregion
#region DNS
/// <summary>
/// 解析记录类型
/// </summary>
public enum DNS_TYPE : int
{
    /// <summary>
    /// 仅引导，URL转发已经转换为CNAME等效查询。
    /// </summary>
    TYPE_URL = -2,
    /// <summary>
    /// 未定义解析类型
    /// </summary>
    TYPE_UNDEFINED = 0,
    /// <summary>
    /// IPv4地址
    /// </summary>
    TYPE_A = 1,
    /// <summary>
    /// 授权服务器解析
    /// </summary>
    TYPE_NS = 2,
    /// <summary>
    /// [已废弃] 邮件中转代理
    /// </summary>
    TYPE_MD = 3,
    /// <summary>
    /// [已废弃] 邮件最终投递
    /// </summary>
    TYPE_MF = 4,
    /// <summary>
    /// 节点别名
    /// </summary>
    TYPE_CNAME = 5,
    /// <summary>
    /// 授权记录开始
    /// </summary>
    TYPE_SOA = 6,
    /// <summary>
    /// [实验] 邮箱域名
    /// </summary>
    TYPE_MB = 7,
    /// <summary>
    /// [实验] 邮件组成员
    /// </summary>
    TYPE_MG = 8,
    /// <summary>
    /// [实验] 邮箱重命名域名
    /// </summary>
    TYPE_MR = 9,
    /// <summary>
    /// [实验] 空记录
    /// </summary>
    TYPE_NULL = 10,
    /// <summary>
    /// [实验] 熟知服务描述
    /// </summary>
    TYPE_WKS = 11,
    /// <summary>
    /// IP逆向解析记录
    /// </summary>
    TYPE_PTR = 12,
    /// <summary>
    /// [实验] 硬件信息
    /// </summary>
    TYPE_HINFO = 13,
    /// <summary>
    /// [实验] 邮件列表许可记录
    /// </summary>
    TYPE_MINFO = 14,
    /// <summary>
    /// 邮件交换记录
    /// </summary>
    TYPE_MX = 15,
    /// <summary>
    /// 文本字符串
    /// </summary>
    TYPE_TXT = 16,
    /// <summary>
    /// [实验] 负责人
    /// </summary>
    TYPE_RP = 17,
    /// <summary>
    /// [实验] AFS数据库位置
    /// </summary>
    TYPE_AFSDB = 18,
    /// <summary>
    /// [实验] X25地址
    /// </summary>
    TYPE_X25 = 19,
    /// <summary>
    /// [实验] ISDN地址
    /// </summary>
    TYPE_ISDN = 20,
    /// <summary>
    /// [实验] 路由吞吐量
    /// </summary>
    TYPE_RT = 21,
    /// <summary>
    /// [实验] NSAP地址
    /// </summary>
    TYPE_NSAP = 22,
    TYPE_SIG = 24,
    TYPE_KEY = 25,
    /// <summary>
    /// [实验] X400到RFC800的映射
    /// </summary>
    TYPE_PX = 26,
    /// <summary>
    /// 主机地址 (IPv6/AAAA）
    /// </summary>
    TYPE_AAAA = 28,
    /// <summary>
    /// [实验] 地理位置
    /// </summary>
    TYPE_LOC = 29,
    /// <summary>
    /// [已废弃] 下一个域名
    /// </summary>
    TYPE_NXT = 30,
    /// <summary>
    /// 服务定位记录
    /// </summary>
    TYPE_SRV = 33,
    TYPE_NAPTR = 35,
    TYPE_KX = 36,
    TYPE_CERT = 37,
    TYPE_A6 = 38,
    TYPE_DNAME = 39,
    /// <summary>
    /// 处理EDNS0选项的伪记录，匹配而不存储
    /// </summary>
    TYPE_OPT = 41,
    TYPE_APL = 42,
    /// <summary>
    /// 变相DNS授权
    /// </summary>
    TYPE_DS = 43,
    TYPE_SSHFP = 44,
    TYPE_IPSECKEY = 45,
    TYPE_RRSIG = 46,
    TYPE_NSEC = 47,
    TYPE_DNSKEY = 48,
    TYPE_DHCID = 49,
    TYPE_NSEC3 = 50,
    TYPE_NSEC3PARAM = 51,
    /// <summary>
    /// [已弃用] 发送者策略框架(SPF)
    /// </summary>
    TYPE_SPF = 99,
    TYPE_TSIG = 250,
    /// <summary>
    /// [实验] 区域传送记录
    /// </summary>
    TYPE_IXFR = 251,
    /// <summary>
    /// 按区域传送
    /// </summary>
    TYPE_AXFR = 252,
    /// <summary>
    /// [实验] 邮箱记录
    /// </summary>
    TYPE_MAILB = 253,
    /// <summary>
    /// [已废弃] 邮件代理
    /// </summary>
    TYPE_MAILA = 254,
    TYPE_ANY = 255,
    TYPE_DLV = 32769
}
/// <summary>
/// 监测类型枚举
/// </summary>
public enum MONITOR_TYPE : int
{
    UNDEFINE=-2,
    DISABLED=-1,
    CLOSED = 0,
    HTTPGET = 1,
    TCPCONNECT = 2,
    TCPRECV = 3,
    TCPSENDRECV = 4

}
/// <summary>
/// 非数据接口的IP状态枚举
/// </summary>
public enum RECORD_STATE_TYPE : int
{
    /// <summary>
    /// 管理员禁用
    /// </summary>
    DISABLE = -1,
    /// <summary>
    /// 未定义
    /// </summary>
    UNDEFINED = 0,
    /// <summary>
    /// 正常
    /// </summary>
    OK = 1

}
/// <summary>
/// 非监测IP行为枚举
/// </summary>
public enum RECORD_ACTION : int
{
    NULL=0,
    CREATE=1,
    UPDATE=2,
    DELETE=3
}

public struct SHAERDCONF_FIELD
{
    public const string MonitorSync = "monitorsync";
    public const string Set_ForceTcp = "forcetcp";
    public const string Set_NoNXDOMAIN = "nonxdomain";
}
#endregion
