/*
 * Sets up SqlSugar data access. AddSqlSugarSetup binds the DbConnection section and normalizes
 * every connection with SetDbConfig. It then builds one SqlSugarScope with the main ConfigId
 * first, whose per-client action SetDbAop installs soft-delete filters and the OnDataExecuting
 * write hook. InitDatabase, run on the built container, and InitTenantDatabase, for connections
 * added later, both use InitTables. InitTables creates tables for this assembly's [SugarTable]
 * classes and inserts missing seed rows. The hook fills Id and audit columns by property name,
 * taking the user from the current HTTP request when one exists.
 */
using System.Linq.Expressions;
using System.Reflection;
using Furion;
using Furion.DatabaseAccessor;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Core;
using Rendanix.DataAccess.SqlSugar.Configuration;
using Rendanix.DataAccess.SqlSugar.Options;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>数据层启动：连接、建表、种子数据、软删除过滤器、写入前填充 Id 与审计字段</summary>
public static class SqlSugarSetup
{
    /// <summary>主库 ConfigId</summary>
    public const string MainConfigId = "1300000000001";

    /// <summary>注册 SqlSugarScope（ISqlSugarClient）、仓储与工作单元；连接取自配置节 DbConnection</summary>
    public static IServiceCollection AddSqlSugarSetup(this IServiceCollection services, IConfiguration configuration)
    {
        var section = configuration.GetSection("DbConnection");
        var options = section.Get<DbConnectionOptions>() ?? new DbConnectionOptions();
        // Normalizing first means the scope gets string ConfigIds and no blank slave connections.
        options.ConnectionConfigs.ForEach(c => c.SetDbConfig());
        // OrderBy on a bool puts false first, so the config whose ConfigId equals MainConfigId
        // leads; the stable sort keeps the rest in configured order.
        var configs = options.ConnectionConfigs.OrderBy(c => $"{c.ConfigId}" != MainConfigId).Cast<ConnectionConfig>().ToList();
        // SetDbAop skips a client that already carries its hook, so repeated runs of this action
        // add no duplicate filters.
        var scope = new SqlSugarScope(configs, db => db.SetDbAop(options.EnableConsoleSql));

        // The IOptions copy is bound again from the section, without SetDbConfig's changes;
        // InitDatabase reads the normalized singleton registered next.
        services.Configure<DbConnectionOptions>(section);
        services.AddSingleton(options);
        services.AddSingleton(scope);
        services.AddSingleton<ISqlSugarClient>(scope);
        services.AddTransient(typeof(ISqlSugarRepository<>), typeof(SqlSugarRepository<>));
        services.AddTransient(typeof(SqlSugarRepository<>));
        services.AddScoped<IUnitOfWork, SqlSugarUnitOfWork>();
        return services;
    }

    /// <summary>为配置中的每个库建表并写入种子数据</summary>
    public static IServiceProvider InitDatabase(this IServiceProvider services)
    {
        var tenant = services.GetRequiredService<ISqlSugarClient>().AsTenant();
        foreach (var config in services.GetRequiredService<DbConnectionOptions>().ConnectionConfigs)
        {
            if (config.DbSettings.EnableInitDb) InitTables(tenant.GetConnectionScope($"{config.ConfigId}"));
        }
        return services;
    }

    /// <summary>添加租户库连接（过滤器与钩子由 SqlSugarScope 的 configAction 装上）并建表、写入种子数据</summary>
    public static void InitTenantDatabase(this ITenant tenant, DbConnectionConfig config)
    {
        config.SetDbConfig();
        var configId = $"{config.ConfigId}";
        // A ConfigId that is already registered is reused as it is, so a second call adds no
        // duplicate, but the new config's settings are then not applied; tables and seeds are
        // still initialized.
        if (!tenant.IsAnyConnection(configId)) tenant.AddConnection(config);
        if (config.DbSettings.EnableInitDb) InitTables(tenant.GetConnectionScope(configId));
    }

    /// <summary>规范连接配置：ConfigId 用字符串、自动关闭连接、去掉没有连接串的从库</summary>
    public static void SetDbConfig(this DbConnectionConfig config)
    {
        // Whatever value was bound becomes its string form, e.g. the number 1300000000001 becomes
        // "1300000000001", so lookups by string ConfigId match.
        config.ConfigId = $"{config.ConfigId}";
        config.IsAutoCloseConnection = true;
        config.DbSettings ??= new DbSettings();
        var slaves = config.SlaveConnectionConfigs?.Where(s => !string.IsNullOrWhiteSpace(s.ConnectionString)).ToList();
        // Example: slaves with connection strings "a" and " " keep only "a"; if none remain the
        // property becomes null rather than an empty list.
        config.SlaveConnectionConfigs = slaves is { Count: > 0 } ? slaves : null;
    }

    /// <summary>软删除过滤器、写入前钩子（新行 Id 与创建信息，更新时修改信息），可选控制台输出语句</summary>
    public static void SetDbAop(this ISqlSugarClient db, bool enableConsoleSql)
    {
        Action<object, DataFilterModel> hook = OnDataExecuting;
        // Two delegates over the same static method compare equal, so a client that is already
        // hooked returns here before its filters are added again.
        if (Equals(db.Aop.DataExecuting, hook)) return;
        var addFilter = typeof(SqlSugarSetup).GetMethod(nameof(AddSoftDeleteFilter), BindingFlags.NonPublic | BindingFlags.Static);
        // Only a public bool IsDeleted qualifies; a bool? property is skipped, since NotDeleted
        // compares it with a non-nullable false.
        foreach (var type in EntityTypes().Where(t => t.GetProperty("IsDeleted")?.PropertyType == typeof(bool)))
        {
            addFilter.MakeGenericMethod(type).Invoke(null, new object[] { db });
        }
        db.Aop.DataExecuting = hook;
        if (enableConsoleSql) db.Aop.OnLogExecuting = (sql, _) => Console.WriteLine(sql);
    }

    /// <summary>x => x.IsDeleted == false</summary>
    internal static Expression<Func<T, bool>> NotDeleted<T>()
    {
        var p = Expression.Parameter(typeof(T), "x");
        return Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(p, "IsDeleted"), Expression.Constant(false)), p);
    }

    /// <summary>当前请求的用户；没有请求（启动、消息订阅）时为 null</summary>
    internal static IUserManager CurrentUser() => App.HttpContext == null ? null : App.GetService<IUserManager>();

    /// <summary>审计用的用户名：姓名，没有时为账号</summary>
    internal static string UserName(IUserManager user) => string.IsNullOrEmpty(user.RealName) ? user.Account : user.RealName;

    /// <summary>
    /// The table filter applies to later queries on T; Seed calls ClearFilter so soft-deleted rows
    /// still count as present.
    /// </summary>
    private static void AddSoftDeleteFilter<T>(ISqlSugarClient db) where T : class, new() =>
        db.QueryFilter.AddTableFilter(NotDeleted<T>());

    private static void OnDataExecuting(object oldValue, DataFilterModel entityInfo)
    {
        var insert = entityInfo.OperationType == DataFilterType.InsertByObject;
        // Only whole-object inserts and updates are filled; other operation types leave every
        // value untouched.
        if (!insert && entityInfo.OperationType != DataFilterType.UpdateByObject) return;
        var user = CurrentUser();
        // False when there is no request, no user, or a UserId of 0 or less; then only Id,
        // CreateTime and ModifyTime can be filled.
        var hasUser = user?.UserId > 0;
        // Runs once per column. Example: inserting with Id 0 gets IdGenerator.NextId(), while Id
        // 42 gives null and is kept. Creation fields fill only while still empty, so values set by
        // callers survive. An update always stamps ModifyTime.
        object value = (entityInfo.PropertyName, insert) switch
        {
            ("Id", true) when oldValue is long and 0 => IdGenerator.NextId(),
            ("CreateTime", true) when oldValue is null or DateTime { Ticks: 0 } => DateTime.Now,
            ("CreateBy", true) when hasUser && oldValue is long and 0 => user.UserId,
            ("CreateUserName", true) when hasUser && string.IsNullOrEmpty(oldValue as string) => UserName(user),
            ("TenantId", true) when hasUser && oldValue is long and 0 => user.TenantId,
            ("ModifyTime", false) => DateTime.Now,
            ("ModifyBy", false) when hasUser => user.UserId,
            ("ModifyUserName", false) when hasUser => UserName(user),
            _ => null
        };
        if (value != null) entityInfo.SetValue(value);
    }

    /// <summary>建表（应用程序集中所有 [SugarTable] 实体），再写入 IEntitySeedData 中库里还没有其 Id 的行</summary>
    private static void InitTables(ISqlSugarClient db)
    {
        db.CodeFirst.InitTables(EntityTypes().ToArray());
        var seed = typeof(SqlSugarSetup).GetMethod(nameof(Seed), BindingFlags.NonPublic | BindingFlags.Static);
        // A class implementing IEntitySeedData for several entity types is seeded once per
        // interface, each time from a fresh instance made by its parameterless constructor.
        foreach (var type in typeof(SqlSugarSetup).Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
        {
            foreach (var face in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntitySeedData<>)))
            {
                seed.MakeGenericMethod(face.GetGenericArguments()[0]).Invoke(null, new[] { db, Activator.CreateInstance(type) });
            }
        }
    }

    private static void Seed<T>(ISqlSugarClient db, IEntitySeedData<T> data) where T : class, new()
    {
        var id = typeof(T).GetProperty("Id");
        // A null HasData result inserts nothing. Each row costs one query by Id; rows already
        // present, even soft-deleted ones, are left unchanged and never updated.
        var rows = data.HasData()?.Where(row => !db.Queryable<T>().ClearFilter().Where(ById<T>(id.GetValue(row))).Any()).ToList();
        if (rows is { Count: > 0 }) db.Insertable(rows).ExecuteCommand();
    }

    /// <summary>x => x.Id == id</summary>
    internal static Expression<Func<T, bool>> ById<T>(object id)
    {
        var p = Expression.Parameter(typeof(T), "x");
        var key = Expression.Property(p, "Id");
        // ChangeType makes the constant match the Id type, e.g. a boxed int 7 becomes long 7 for a
        // long Id, as Expression.Equal needs equal operand types.
        return Expression.Lambda<Func<T, bool>>(Expression.Equal(key, Expression.Constant(Convert.ChangeType(id, key.Type), key.Type)), p);
    }

    private static IEnumerable<Type> EntityTypes() => typeof(SqlSugarSetup).Assembly.GetTypes()
        .Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition && t.GetCustomAttribute<SugarTable>() != null);
}
