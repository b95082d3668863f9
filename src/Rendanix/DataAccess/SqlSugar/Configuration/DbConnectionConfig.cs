/*
 * Extends SqlSugar's connection settings with per-connection switches for seeding, diff logging
 * and underscore naming.
 */
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar.Configuration;

/// <summary>数据库连接配置</summary>
public class DbConnectionConfig : ConnectionConfig
{
    /// <summary>
    /// Initialised to a new DbSettings, so EnableInitDb's true default applies when configuration
    /// supplies no settings.
    /// </summary>
    public DbSettings DbSettings { get; set; } = new();
}

/// <summary>数据库设置</summary>
public class DbSettings
{
    /// <summary>启动时建表并写入种子数据</summary>
    public bool EnableInitDb { get; set; } = true;

    /// <summary>记录差异日志</summary>
    public bool EnableDiffLog { get; set; }

    /// <summary>表名、列名转下划线</summary>
    public bool EnableUnderLine { get; set; }
}
