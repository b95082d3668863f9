using Rendanix.DataAccess.SqlSugar.Configuration;

namespace Rendanix.DataAccess.SqlSugar.Options;

/// <summary>数据库配置（appsettings 节 DbConnection）</summary>
public class DbConnectionOptions
{
    /// <summary>在控制台输出执行的语句</summary>
    public bool EnableConsoleSql { get; set; }

    /// <summary>数据库连接集合，主库 ConfigId 为 1300000000001</summary>
    public List<DbConnectionConfig> ConnectionConfigs { get; set; } = new();
}
