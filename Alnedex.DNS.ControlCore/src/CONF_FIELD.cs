/// <summary>
/// Holds string constants that name configuration keys: SMTP settings, a URL server, a name, a
/// new-user grade and two more set_ keys. Set_ForceTcp maps to the key set_force.
/// </summary>
public class CONF_FIELD
{
    public const string Smtp_Host = "smtp_host";
    public const string Smtp_User = "smtp_user";
    public const string Smtp_Password = "smtp_password";
    public const string Smtp_From = "smtp_from";
    public const string Smtp_Name = "smtp_name";
    public const string Smtp_EnableTls = "smtp_enabletls";

    public const string Set_UrlServer1 = "set_urlserver1";

    public const string Name = "name";

    public const string Set_NewUserGrade = "set_newusergrade";

    public const string Set_ForceTcp = "set_force";
    public const string Set_NoNXDOMAIN = "set_nonxdomain";
}
