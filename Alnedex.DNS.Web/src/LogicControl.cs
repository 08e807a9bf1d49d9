using MongoDB.Bson;
using MongoDB.Driver;
using Alnedex.DNS.ControlCore;
using Alnedex.DNS.ControlCore.Data;
using static Alnedex.DNS.Web.PermissionList;

/// <summary>
/// SybetorDNS核心逻辑控制库
/// </summary>
public class LogicControl : Alnedex.DNS.ControlCore.LogicControl
{
    /// <summary>
    /// 由用户创建的记录使用状态为“包含”
    /// </summary>
    /// <param name="host">主机记录</param>
    /// <param name="domain">域</param>
    /// <param name="type">记录类型</param>
    /// <param name="netmark">网络掩码，目前只支持0.0.0.0</param>
    /// <param name="value">值</param>
    /// <param name="ttl">超时时间</param>
    /// <param name="state">记录状态</param>
    /// <returns>状态码</returns>
    public STATECODE CreateRecord(string host, string domain, DNS_TYPE type, string netmark, string value, int ttl, RECORD_STATE_TYPE state, BsonDocument domainParams)
    {
        return CreateRecord(host, domain, type, netmark, value, ttl, state, domainParams, "none");
    }
    /// <summary>
    /// 由用户创建的记录使用状态为“包含”
    /// </summary>
    /// <param name="host">主机记录</param>
    /// <param name="domain">域</param>
    /// <param name="type">记录类型</param>
    /// <param name="netmark">网络掩码，目前只支持0.0.0.0</param>
    /// <param name="value">值</param>
    /// <param name="ttl">超时时间</param>
    /// <param name="state">记录状态</param>
    /// <returns>状态码</returns>
    public STATECODE CreateRecord(string host, string domain, DNS_TYPE type, string netmark, string value, int ttl, RECORD_STATE_TYPE state, BsonDocument domainParams, BsonValue flag)
    {
        if (!LimitRecordQuantity()) return STATECODE.SOFT_LIMIT;
        return base.CreateRecord(host, domain, type, netmark, value, ttl, state, domainParams, flag);
    }
    /// <summary>
    /// 创建一个域条目
    /// </summary>
    /// <param name="domain">域</param>
    /// <param name="username">域名所有者</param>
    /// <returns>状态码</returns>
    public STATECODE CreateDomain(string domain, string username)
    {
        return CreateDomain(domain, username, new string[] { });
    }
    /// <summary>
    /// 创建一个域条目
    /// </summary>
    /// <param name="domain">域</param>
    /// <param name="username">域名所有者</param>
    /// <returns>状态码</returns>
    public STATECODE CreateDomain(string domain, string username, string[] axfrIPs)
    {
        if (!LimitDomainQuantity()) return STATECODE.SOFT_LIMIT;
        return base.CreateDomain(domain, username, axfrIPs);
    }


    /// <summary>
    /// 创建一个用户
    /// </summary>
    /// <param name="username">用户名</param>
    /// <param name="password">密码，请注意加密编码规则</param>
    /// <param name="realname">真实姓名</param>
    /// <param name="email">电子邮箱</param>
    /// <param name="homepage">主页</param>
    /// <param name="idinfo">ID信息</param>
    /// <param name="status">状态</param>
    /// <param name="grade">附加数据</param>
    /// <param name="userlevel">用户权限</param>
    /// <returns>状态码</returns>
    public STATECODE CreateUser(string username, string password, string realname, string email, string homepage, string idinfo, string status, int grade, int userlevel)
    {
        if (!LimitUserQuantity()) return STATECODE.SOFT_LIMIT;
        return base.CreateUser(username, password, realname, email, homepage, idinfo, status, grade, userlevel);
    }


    public bool LimitUserQuantity()
    {
        if (System.Web.HttpContext.Current != null)
        {
            if (ud.GetUserQuantity() >= SoftLimit.GetLimitUserQuantity(License.LimitLevel)) return false;
            else return true;
        }
        else return true;
    }

    public bool LimitDomainQuantity()
    {
        if (System.Web.HttpContext.Current != null)
        {
            if (dd.GetDomainsTotal() >= SoftLimit.GetLimitDomainQuantity(License.LimitLevel)) return false;
            else return true;
        }
        else return true;
    }

    public bool LimitRecordQuantity()
    {
        if (System.Web.HttpContext.Current != null)
        {
            if (mrd.GetRecordQuantity() >= SoftLimit.GetLimitRecordQuantity(License.LimitLevel)) return false;
            else return true;
        }
        else return true;
    }
}
