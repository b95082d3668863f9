/*
 * Manages user-center tenants through dynamic API endpoints: paging and reading tenants joined
 * with their admin user and organisation, adding, updating, deleting and enabling or disabling
 * them, granting menus to the tenant admin role, resetting the admin password and creating tenant
 * databases. Adding a tenant inserts the tenant row, then seeds its organisation, admin role,
 * position, admin user and role link, and grants a fixed set of menus. After a successful change,
 * the code pushes the tenant to the data-sync tenant client where shown, rebuilds the cached
 * tenant list under "sys_tenant" and drops the cached tenant options.
 * GetTenantDbConnectionScopeAsync reads that cached list to add a tenant's connection on first
 * use. SyncAsync routes incoming sync records to delete, update or add.
 */
using Rendanix.Caching;
using Rendanix.CAP;
using Rendanix.Core;
using Rendanix.DataAccess;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.DataAccess.SqlSugar.Configuration;
using Rendanix.DataAccess.SqlSugar.Options;
using Rendanix.DataSync.Client;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Furion;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Furion.JsonSerialization;
using Mapster;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System.ComponentModel;
using User = Rendanix.UserCenter.DataEntity.User;
using Organization = Rendanix.UserCenter.DataEntity.Organization;
using Role = Rendanix.UserCenter.DataEntity.Role;
using Position = Rendanix.UserCenter.DataEntity.Position;
using UserExtOrganization = Rendanix.UserCenter.DataEntity.UserExtOrganization;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 租户服务
/// </summary>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 390)]
public class TenantService : ITenantService
{
    /// <summary>
    /// Tenant rows. The other repositories hold the organisation, role, position, user and link
    /// rows that each tenant owns through its TenantId.
    /// </summary>
    private readonly ISqlSugarRepository<Tenant> _repository;
    private readonly ISqlSugarRepository<Organization> _orgRep;
    private readonly ISqlSugarRepository<Role> _roleRep;
    private readonly ISqlSugarRepository<Position> _posRep;
    private readonly ISqlSugarRepository<User> _userRep;
    private readonly ISqlSugarRepository<UserExtOrganization> _userExtOrgRep;
    private readonly ISqlSugarRepository<RoleMenu> _roleMenuRep;
    private readonly ISqlSugarRepository<UserRole> _userRoleRep;
    private readonly UserRoleService _userRoleService;
    private readonly RoleMenuService _roleMenuService;
    private readonly IConfigClient _configClient;
    private readonly ITenantClient _tenantClient;
    private readonly ICacheService _cacheService;
    /// <summary>
    /// Cache key of the tenant option list. GetOptionsFromCacheAsync builds it, and
    /// RemoveOptionsCache drops it after a successful add, update, delete or status change.
    /// </summary>
    private const string OptionsCacheKey = "Rendanix.UserCenter.Service:Tenant:Options";
    private readonly IServiceProvider _serviceProvider;

    public TenantService(IServiceProvider serviceProvider,
        ISqlSugarRepository<Tenant> repository,
        ISqlSugarRepository<Organization> orgRep,
        ISqlSugarRepository<Role> roleRep,
        ISqlSugarRepository<Position> posRep,
        ISqlSugarRepository<User> userRep,
        ISqlSugarRepository<UserExtOrganization> userExtOrgRep,
        ISqlSugarRepository<RoleMenu> roleMenuRep,
        ISqlSugarRepository<UserRole> userRoleRep,
        UserRoleService userRoleService,
        RoleMenuService roleMenuService,
        IConfigClient configClient,
        ITenantClient tenantClient,
        ICacheService cacheService)
    {
        _serviceProvider = serviceProvider;
        _repository = repository;
        _orgRep = orgRep;
        _roleRep = roleRep;
        _posRep = posRep;
        _userRep = userRep;
        _userExtOrgRep = userExtOrgRep;
        _roleMenuRep = roleMenuRep;
        _userRoleRep = userRoleRep;
        _userRoleService = userRoleService;
        _roleMenuService = roleMenuService;
        _configClient = configClient;
        _tenantClient = tenantClient;
        _cacheService = cacheService;
    }

    [DisplayName("获取租户分页列表")]
    public async Task<IPagedList<TenantResponse>> GetPageAsync([FromQuery] PageTenantRequest request, CancellationToken cancellationToken = default)
    {
        // ClearFilter drops the query filters before the where clauses are applied. Each text
        // filter applies only when non-blank and matches a trimmed substring; for example, Phone "
        // 138 " matches an admin phone "13812345678". The territory filter reads the tenant, and
        // the level filter reads the organisation. Both apply only when not None, and rows are
        // sorted by OrderNo ascending before paging.
        return await _repository.AsQueryable()
            .LeftJoin<User>((u, a) => u.UserId == a.Id)
            .LeftJoin<Organization>((u, a, b) => u.OrgId == b.Id)
            .ClearFilter()
            .WhereIF(!string.IsNullOrWhiteSpace(request.Phone), (u, a) => a.Phone != null && a.Phone.Trim().Contains(request.Phone.Trim()))
            .WhereIF(!string.IsNullOrWhiteSpace(request.Name), (u, a, b) => b.Name != null && b.Name.Trim().Contains(request.Name.Trim()))
            .WhereIF(request.InstitutionalTerritory != InstitutionalTerritory.None, u => u.InstitutionalTerritory == request.InstitutionalTerritory)
            .WhereIF(request.Level != HospitalLevel.None, (u, a, b) => b.Level == request.Level)
            .OrderBy(u => u.OrderNo, OrderByType.Asc)
            .Select((u, a, b) => new TenantResponse
            {
                Id = u.Id,
                OrgId = b.Id,
                Name = b.Name,
                UserId = a.Id,
                AdminAccount = a.Account,
                Phone = a.Phone == null ? string.Empty : a.Phone.Trim(),
                Email = a.Email == null ? string.Empty : a.Email.Trim(),
                TenantType = u.TenantType,
                DbType = u.DbType,
                Connection = u.Connection,
                ConfigId = u.ConfigId,
                OrderNo = u.OrderNo,
                Remark = u.Remark,
                Status = u.Status,
                CreateTime = u.CreateTime,
                CreateUserName = u.CreateUserName,
                ModifyTime = u.ModifyTime,
                ModifyUserName = u.ModifyUserName,
                SSIC = u.SSIC,
                InstitutionalTerritory = u.InstitutionalTerritory,
                Level = b.Level
            })
            .ToPagedListAsync(request, cancellationToken);
    }

    [ApiDescriptionSettings(Name = "Get")]
    [HttpGet]
    [DisplayName("获取租户详情")]
    public Task<TenantResponse> GetAsync(long id, CancellationToken cancellationToken = default)
    {
        // Same joins and projection as GetPageAsync, for one tenant id and again with the query
        // filters cleared. Name and Level come from the tenant's organisation, and AdminAccount,
        // Phone and Email come from its admin user. A null phone or email becomes an empty string.
        return _repository.AsQueryable()
            .LeftJoin<User>((u, a) => u.UserId == a.Id)
            .LeftJoin<Organization>((u, a, b) => u.OrgId == b.Id)
            .ClearFilter()
            .Where(u => u.Id == id)
            .Select((u, a, b) => new TenantResponse
            {
                Id = u.Id,
                OrgId = b.Id,
                Name = b.Name,
                UserId = a.Id,
                AdminAccount = a.Account,
                Phone = a.Phone == null ? string.Empty : a.Phone.Trim(),
                Email = a.Email == null ? string.Empty : a.Email.Trim(),
                TenantType = u.TenantType,
                DbType = u.DbType,
                Connection = u.Connection,
                ConfigId = u.ConfigId,
                OrderNo = u.OrderNo,
                Remark = u.Remark,
                Status = u.Status,
                CreateTime = u.CreateTime,
                CreateUserName = u.CreateUserName,
                ModifyTime = u.ModifyTime,
                ModifyUserName = u.ModifyUserName,
                SSIC = u.SSIC,
                InstitutionalTerritory = u.InstitutionalTerritory,
                Level = b.Level
            })
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 获取租户所有数据库
    /// </summary>
    /// <returns></returns>
    [NonAction]
    public async Task<IEnumerable<Tenant>> GetTenantDbsAsync(CancellationToken token = default)
    {
        // Only database-type tenants whose status is Normal are returned.
        return await _repository.GetListAsync(u => u.TenantType == TenantType.DB && u.Status == BaseStatus.Normal, token);
    }

    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Add")]
    [HttpPost]
    [DisplayName("增加租户")]
    public async Task<bool> AddTenantAsync(AddTenantRequest request, CancellationToken cancellationToken = default)
    {
        // The new tenant id from AddAsync is dropped, so callers only learn whether every step
        // succeeded.
        var result = await AddAsync(request, cancellationToken);
        return result.flag;
    }

    [DisplayName("设置租户状态")]
    public async Task<bool> SetStatusAsync(SetStatusRequest request, CancellationToken cancellationToken = default)
    {
        var tenant = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken);

        // No tenant whose ConfigId is the main one may have its status changed.
        if (tenant == null || tenant.ConfigId == SqlSugarSetup.MainConfigId)
        {
            // A missing tenant gets the same error as the main one.
            throw Oops.Oh(ErrorCode.S0118);
        }

        // Rejects a status value that is not a defined BaseStatus member, such as an arbitrary
        // number cast to the enum.
        if (!Enum.IsDefined(typeof(BaseStatus), request.Status))
        {
            throw Oops.Oh(ErrorCode.T0047);
        }

        tenant.Status = request.Status;
        // Only Status is written, so the other fields loaded above are not saved back. The result
        // is true only if a row changed; then the sync side, the cached tenants and the options
        // follow the new status.
        var result = await _repository.AsUpdateable(tenant).UpdateColumns(u => new
        {
            u.Status
        }).ExecuteCommandAsync(cancellationToken) > 0;
        if (result)
        {
            // Name is read back through GetAsync, so it is the organisation name rather than a
            // tenant field. Disabled is true only for Inactive.
            await _tenantClient.SetAsync(new DataSync.Request.SetTenantRequest
            {
                Id = tenant.Id,
                Name = (await GetAsync(tenant.Id, cancellationToken)).Name,
                Disabled = request.Status == BaseStatus.Inactive,
                Remark = tenant.Remark
            }, cancellationToken);
            // Passing the id also removes that tenant's pooled connection before the tenant list
            // is recached.
            await CacheTenantAsync(request.Id, cancellationToken);
            RemoveOptionsCache();
        }
        return result;
    }

    /// <summary>
    /// 初始化新租户
    /// </summary>
    /// <param name="tenant"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<bool> InitNewTenantAsync(TenantResponse tenant, CancellationToken token = default)
    {
        // Seeds a freshly inserted tenant in a fixed order, because each step uses the Ids of rows
        // inserted before it. The method returns false at the first insert or update that fails,
        // and the later steps are not run.
        var tenantId = tenant.Id;
        var orgName = tenant.Name;
        var level = tenant.Level;
        // The root organisation has ParentId 0 and reuses the tenant name as its name, code and
        // remark. Level comes from the request.
        var newOrg = new Organization { TenantId = tenantId, ParentId = 0, Name = orgName, Code = orgName, Remark = orgName, Level = level };
        var flag = await _orgRep.InsertAsync(newOrg, token);
        if (!flag) return flag;

        // 初始化当前租户的管理员角色
        var role = new Role { TenantId = tenantId, Name = string.Concat("租管-", orgName), Code = "sys_admin", DataScope = DataScope.OWN_ORG, Remark = orgName };
        flag = await _roleRep.InsertAsync(role, token);
        if (!flag) return flag;

        // 初始化当前租户的管理员职位
        var pos = new Position { TenantId = tenantId, Name = string.Concat("租管-", orgName), Code = orgName, Remark = orgName };
        flag = await _posRep.InsertAsync(pos, token);
        if (!flag) return flag;

        // 初始化租户管理员
        var password = await _configClient.GetConfigValueAsync<string>("sys_password", token);
        // OrgId and PositionId read the Ids of the organisation and position inserted above, so
        // those inserts must come first.
        var newUser = new User
        {
            TenantId = tenantId,
            Account = tenant.AdminAccount,
            Password = CryptogramUtil.Encrypt(password),
            NickName = "租管",
            Email = tenant.Email,
            Phone = tenant.Phone,
            AccountType = AccountType.SYS_ADMIN,
            OrgId = newOrg.Id,
            PositionId = pos.Id,
            Birthday = DateTime.Parse("2000-01-01"),
            RealName = "租管",
            Remark = string.Concat("租管", orgName)
        };
        flag = await _userRep.InsertAsync(newUser, token);
        if (!flag) return flag;

        // 将管理员账号与管理员角色加入关联表
        var adminUserRole = new UserRole
        {
            RoleId = role.Id,
            UserId = newUser.Id
        };
        flag = await _userRoleRep.InsertAsync(adminUserRole, token);
        if (!flag) return flag;

        // 更新当前租户表的管理员用户Id及机构Id
        flag = await _repository.UpdateAsync(u => new Tenant { UserId = newUser.Id, OrgId = newOrg.Id }, u => u.Id == tenantId, false, token);
        if (!flag) return flag;

        // 初始化租户中菜单信息
        List<long> menuIds = new() { 1300000000111, 1300000000121, 1310000000111, 1310000000112, 1310000000113, 1310000000114, 1310000000115, 1310000000116, 1310000000117, 1310000000118, 1310000000119, 1310000000120, 1310000000131, 1310000000132, 1310000000133, 1310000000134, 1310000000135, 1310000000136, 1310000000137, 1310000000138, 1310000000141, 1310000000142, 1310000000143, 1310000000144, 1310000000145, 1310000000151, 1310000000152, 1310000000153, 1310000000154, 1310000000155, 1310000000161, 1310000000162, 1310000000163, 1310000000164, 1310000000171, 1310000000172, 1310000000173, 1310000000174, 1310000000175, 1310000000176, 1310000000177 };
        flag = await _roleMenuService.GrantRoleMenuAsync(new GrantRoleMenuRequest()
        {
            Id = role.Id,
            MenuIds = menuIds
        }, token);

        return flag;
    }

    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpPost]
    [DisplayName("删除租户")]
    public async Task<bool> DeleteTenantAsync(DeleteRequest request, CancellationToken cancellationToken = default)
    {
        // The tenant of the main ConfigId can never be deleted. UpdateAsync keeps the same rule.
        if (request.Id.ToString() == SqlSugarSetup.MainConfigId)
        {
            throw Oops.Oh(ErrorCode.T0026);
        }

        // The tenant row is removed first. If no row matched, nothing else runs and false is
        // returned.
        var result = await _repository.DeleteAsync(u => u.Id == request.Id, cancellationToken);
        if (!result) return result;

        //重新缓存
        await CacheTenantAsync(request.Id, cancellationToken);

        // User ids are gathered with the query filters cleared so that every user row of the
        // tenant is found. A tenant with no users passes this step; otherwise at least one user
        // must be soft deleted through FakeDeleteUserAsync.
        List<long> userIds = await _userRep.AsQueryable().ClearFilter().Where(u => u.TenantId == request.Id).Select(u => u.Id).ToListAsync(cancellationToken);
        result = !userIds.HasVal() || await _userRep.FakeDeleteUserAsync(u => userIds.Contains(u.Id), cancellationToken) > 0;
        if (!result) return result;

        // Roles, organisations and positions of the tenant are soft deleted in turn. Each step
        // must touch at least one row, or the method returns false without running the later
        // steps.
        result = await _roleRep.FakeDeleteUserAsync(u => u.TenantId == request.Id, cancellationToken) > 0;
        if (!result) return result;

        List<long> roleIds = await _roleRep.AsQueryable().ClearFilter().Where(u => u.TenantId == request.Id).Select(u => u.Id).ToListAsync(cancellationToken);
        result = await _orgRep.FakeDeleteUserAsync(u => u.TenantId == request.Id, cancellationToken) > 0;
        if (!result) return result;

        result = await _posRep.FakeDeleteUserAsync(u => u.TenantId == request.Id, cancellationToken) > 0;

        // 清除选项缓存
        if (result)
        {
            RemoveOptionsCache();
        }

        return result;
    }

    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Update")]
    [HttpPost]
    [DisplayName("更新租户")]
    public Task<bool> UpdateTenantAsync(UpdateTenantRequest request, CancellationToken cancellationToken = default)
    {
        // Endpoint wrapper around the private UpdateAsync. SyncAsync calls UpdateAsync directly
        // instead of this endpoint.
        return UpdateAsync(request, cancellationToken);
    }

    private async Task<bool> UpdateAsync(UpdateTenantRequest request, CancellationToken cancellationToken = default)
    {
        // Same guard as DeleteTenantAsync: the request id, as text, is compared with the main
        // ConfigId.
        if (request.Id.ToString() == SqlSugarSetup.MainConfigId)
        {
            throw Oops.Oh(ErrorCode.T0026);
        }

        // The name must be unique among organisations other than the tenant's own OrgId, and the
        // admin account unique among users other than its UserId. Keeping the current name or
        // account therefore passes both checks.
        var isExist = await _orgRep.IsAnyAsync(u => u.Name == request.Name && u.Id != request.OrgId, cancellationToken);

        if (isExist)
        {
            throw Oops.Oh(ErrorCode.U0083);
        }

        isExist = await _userRep.IsAnyAsync(u => u.Account == request.AdminAccount && u.Id != request.UserId, cancellationToken);

        if (isExist)
        {
            throw Oops.Oh(ErrorCode.U0084);
        }

        // SlaveConnections may be blank; otherwise it must be valid JSON, because
        // GetTenantDbConnectionScopeAsync deserializes it into slave connection configs.
        if (!string.IsNullOrWhiteSpace(request.SlaveConnections) && !JSON.IsValid(request.SlaveConnections))
        {
            throw Oops.Oh(ErrorCode.D0085);
        }

        // 修改租管用户账号、邮箱、手机、SS码
        // 修改机构名称、SS码   
        var tenant = request.Adapt<Tenant>();
        // IgnoreColumns(true, false, false) skips columns whose value is null in the mapped
        // tenant, so fields the request leaves null keep their stored values. A false result stops
        // before the sync client, organisation and user are touched.
        var result = await _repository.AsUpdateable(tenant).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken) > 0;
        if (!result)
        {
            return result;
        }

        //修改同步端的租户信息
        await _tenantClient.SetAsync(new DataSync.Request.SetTenantRequest
        {
            Id = request.Id,
            Name = request.Name,
            Disabled = request.Status == BaseStatus.Inactive,
            Remark = request.Remark
        }, cancellationToken);

        // The organisation's name and level follow the request; this organisation name is what
        // GetAsync and the options report as the tenant name.
        var orgUpdateResult = await _orgRep.UpdateAsync(u => new Organization
        {
            Name = request.Name,
            Level = request.Level
        }, u => u.Id == request.OrgId, false, cancellationToken);
        if (!orgUpdateResult)
        {
            return orgUpdateResult;
        }

        // The admin user's account, phone and email are set to the request values. A false result
        // skips the recache and option removal.
        result = await _userRep.UpdateAsync(u => new User
        {
            Account = request.AdminAccount,
            Phone = request.Phone,
            Email = request.Email
        }, u => u.Id == request.UserId, false, cancellationToken);
        if (!result)
        {
            return result;
        }

        //重新缓存
        await CacheTenantAsync(request.Id, cancellationToken);

        // 清除选项缓存
        if (result)
        {
            RemoveOptionsCache();
        }

        return result;
    }

    private async Task<(bool flag, long tenantId)> AddAsync(AddTenantRequest request, CancellationToken cancellationToken = default)
    {
        // Validates the request, inserts the tenant and seeds it. The tuple carries the new tenant
        // id only on success, and (false, 0) when the insert or the seeding fails.
        bool flag;

        // 机构名称不能重复
        flag = await _orgRep.IsAnyAsync(u => u.Name == request.Name, cancellationToken);
        if (flag)
        {
            throw Oops.Oh(ErrorCode.T0083);
        }

        // 账号不能重复
        flag = await _userRep.AsQueryable().ClearFilter().AnyAsync(u => u.Account == request.AdminAccount, cancellationToken);
        if (flag)
        {
            throw Oops.Oh(ErrorCode.T0084);
        }

        if (!string.IsNullOrWhiteSpace(request.SlaveConnections) && !JSON.IsValid(request.SlaveConnections))
        {
            throw Oops.Oh(ErrorCode.D0085);
        }

        // A COLUMN tenant shares the current database: its DbType and connection string are copied
        // from the client's current connection config into the request before mapping.
        if (request.TenantType == TenantType.COLUMN)
        {
            var config = _repository.AsSugarClient().CurrentConnectionConfig;
            request.DbType = config.DbType;
            request.Connection = config.ConnectionString;
        }

        var tenant = request.Adapt<Tenant>();
        flag = await _repository.InsertAsync(tenant, cancellationToken);
        if (!flag)
        {
            return (flag, 0);
        }

        // InitNewTenantAsync reads Name, Level, AdminAccount, Email and Phone from this mapped
        // copy. Only its Id has to be filled from the inserted tenant.
        var newTenant = request.Adapt<TenantResponse>();
        newTenant.Id = tenant.Id; // 回填租户Id

        flag = await InitNewTenantAsync(newTenant, cancellationToken);
        if (!flag)
        {
            return (flag, 0);
        }

        // 将SM2加密后的连接字符串存入缓存；默认库时，不会新增租户，因此下面的方法失效，不会加载到SM加密后的连接字符串
        await _tenantClient.SetAsync(new DataSync.Request.SetTenantRequest
        {
            Id = tenant.Id,
            Name = newTenant.Name,
            Disabled = request.Status == BaseStatus.Inactive,
            Remark = request.Remark
        }, cancellationToken);

        // Called without a tenant id, so no pooled connection is removed and only the whole tenant
        // list is recached.
        await CacheTenantAsync(token: cancellationToken);

        // 增加租户成功，清除选项缓存
        if (flag)
        {
            RemoveOptionsCache();
        }

        return (flag, tenant.Id);
    }

    [UnitOfWork]
    [DisplayName("授权租户管理员角色菜单")]
    public async Task<bool> GrantMenuAsync(GrantRoleMenuRequest request, CancellationToken cancellationToken = default)
    {
        // The tenant's admin is the first user of that tenant with account type SYS_ADMIN. Without
        // one, nothing is granted and false is returned.
        var tenantAdminUser = await _userRep.GetFirstAsync(u => u.TenantId == request.Id && u.AccountType == AccountType.SYS_ADMIN, cancellationToken);
        if (tenantAdminUser == null)
        {
            return false;
        }

        // request.Id comes in as the tenant id and is overwritten here with the admin's first role
        // id. An admin with no roles gets no grant.
        var roleIds = await _userRoleService.GetUserRoleIdsAsync(tenantAdminUser.Id, cancellationToken);
        if (!roleIds.HasVal())
        {
            return false;
        }
        //默认只授权一个角色，如果有多个，则取第一个
        request.Id = roleIds.FirstOrDefault();

        return await _roleMenuService.GrantRoleMenuAsync(request, cancellationToken);
    }

    [DisplayName("获取租户管理员角色拥有菜单Id集合")]
    public async Task<IEnumerable<long>> GetOwnMenusAsync([FromQuery] UserIdRequest request, CancellationToken cancellationToken = default)
    {
        // Reads menu ids for the user's first role only. A user with no roles yields null rather
        // than an empty list.
        var roleIds = await _userRoleService.GetUserRoleIdsAsync(request.UserId, cancellationToken);
        if (roleIds.HasVal())
        {
            return await _roleMenuService.GetRoleMenuIdsAsync(new List<long> { roleIds.FirstOrDefault() }, cancellationToken);
        }
        return null;
    }

    [DisplayName("重置租户管理员密码")]
    public async Task<string> ResetPasswordAsync(UserIdRequest request, CancellationToken cancellationToken = default)
    {
        // The password is reset to the configured "sys_password" value, and that plain value is
        // returned to the caller.
        var password = await _configClient.GetConfigValueAsync<string>("sys_password", cancellationToken);
        var encryptPassword = CryptogramUtil.Encrypt(password);

        // 更新用户密码
        await _userRep.UpdateAsync(u => new User { Password = encryptPassword }, u => u.Id == request.UserId && u.AccountType == AccountType.SYS_ADMIN, false, cancellationToken);
        // The update only matches a SYS_ADMIN account with that id, yet the password is returned
        // even when no row matched.
        return password;
    }

    /// <summary>
    /// 缓存租户
    /// </summary>
    /// <param name="tenantId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [NonAction]
    public async Task CacheTenantAsync(long tenantId = 0, CancellationToken token = default)
    {
        // 在增加或变更租户时，需要更新多数据库连接池及缓存中的租户信息sys_tenant
        if (tenantId > 0 && tenantId.ToString() != SqlSugarSetup.MainConfigId)
        {
            // Dropping the pooled connection makes GetTenantDbConnectionScopeAsync rebuild it from
            // the refreshed cache on next use. An id of 0 and the main config's id leave
            // connections alone.
            _repository.AsTenant().RemoveConnection(tenantId);
        }

        //重新缓存
        List<Tenant> tenantList = await _repository.GetListAsync(token);
        // 手动处理缓存温加密
        foreach (Tenant tenant in tenantList)
        {
            // Connections are SM2-encrypted on these loaded copies before caching, and
            // GetTenantDbConnectionScopeAsync decrypts them with SM2Decrypt. Nothing here writes
            // the encrypted values back to the table.
            tenant.Connection = CryptogramUtil.SM2Encrypt(tenant.Connection);
        }
        // The full list replaces the "sys_tenant" entry, which GetTenantDbConnectionScopeAsync
        // searches by tenant id.
        _cacheService.Set("sys_tenant", tenantList);
    }

    [ApiDescriptionSettings(Name = "CreateDb")]
    [HttpPost]
    [DisplayName("创建租户数据库")]
    public async Task<bool> CreateDbAsync(SetStatusRequest request, CancellationToken cancellationToken = default)
    {
        // Returns false when the tenant id is unknown. Access tenants, and connection strings that
        // are blank or shorter than 10 characters, are rejected with errors.
        Tenant tenant = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken);

        if (tenant == null)
        {
            return false;
        }

        if (tenant.DbType == DatabaseType.Access)
        {
            throw Oops.Oh(ErrorCode.T0119);
        }

        if (string.IsNullOrWhiteSpace(tenant.Connection) || tenant.Connection.Length < 10)
        {
            throw Oops.Oh(ErrorCode.T0121);
        }

        // Only EnableUnderLine is taken from the first configured connection, falling back to
        // false when none is configured.
        var dbOption = App.GetOptions<DbConnectionOptions>().ConnectionConfigs.FirstOrDefault();

        DbConnectionConfig conf = new()
        {
            ConfigId = tenant.Id.ToString(),
            DbType = tenant.DbType,
            ConnectionString = tenant.Connection,
            DbSettings = new DbSettings()
            {
                EnableInitDb = true, // 开启初始化数据库功能；只有开启该功能才可以自动创建数据库
                EnableDiffLog = false,
                EnableUnderLine = dbOption != null ? dbOption.DbSettings.EnableUnderLine : false
            }
        };
        // The config is built with EnableInitDb on and the tenant's own id as ConfigId. The result
        // is true whenever InitTenantDatabase returns without throwing.
        App.GetRequiredService<ISqlSugarClient>().AsTenant().InitTenantDatabase(conf);
        return true;
    }

    [ApiDescriptionSettings(Name = "Options")]
    [HttpGet]
    [AllowAnonymous]
    [DisplayName("获取租户选项")]
    public async Task<IEnumerable<OptionItem>> GetOptionsAsync(long id = 0, CancellationToken cancellationToken = default)
    {
        // The full option list comes from the cache. A positive id narrows it to that one tenant,
        // giving an empty list when the tenant is not an option, for example when it is disabled.
        IEnumerable<OptionItem> result = await GetOptionsFromCacheAsync(cancellationToken: cancellationToken);
        if (id > 0)
        {
            result = result.Where(o => o.Id == id).ToList();
        }
        return result;
    }

    private async Task<IEnumerable<OptionItem>> GetOptionsFromCacheAsync(bool isDirectlyFromDatabase = false, CancellationToken cancellationToken = default)
    {
        // Only when isDirectlyFromDatabase is true is the cached list dropped first, forcing a
        // rebuild; GetOptionsAsync always passes false.
        if (isDirectlyFromDatabase)
        {
            //先清除缓存
            if (_cacheService.ExistKey(OptionsCacheKey)) _cacheService.Remove(OptionsCacheKey);
        }

        var items = _cacheService.Get<IEnumerable<OptionItem>>(OptionsCacheKey);
        // A cached list that passes HasVal is returned at once without querying.
        if (items.HasVal()) return items;

        //一开始单纯地使用缓存的ExistKey判断发现，即使不存在还是会为True，导致多次重复调用方法；所以不得不通过类似双重锁定进行二次验证
        if (_cacheService.ExistKey(OptionsCacheKey)) return items;

        //下面items为null将报错，所以暂不使用直接缓存null，所以有上面的锁定验证
        long sysTenantId = App.GetConfig<long>("SysTenantId", true);
        // Only tenants with Normal status that are not deleted become options. Code and Name come
        // from the tenant's organisation.
        items = await _repository.AsQueryable().LeftJoin<Organization>((t, o) => t.OrgId == o.Id)
             .Where((t, o) => t.Status == BaseStatus.Normal && t.IsDeleted == false)
             .WhereIF(sysTenantId > 0, (t, o) => t.Id != sysTenantId)
             .Select((t, o) => new OptionItem()
             {
                 Id = t.Id,
                 Code = o.Code,
                 Name = o.Name
             }).ToListAsync(cancellationToken);
        // When Set reports success, the freshly queried list is returned; otherwise the method
        // returns whatever the cache holds under the key. The query excludes the tenant whose id
        // equals a positive SysTenantId setting: with SysTenantId 5, tenant 5 is left out even
        // when its status is Normal.
        if (_cacheService.Set(OptionsCacheKey, items))
        {
            return items;
        }
        else
        {
            //至少简单的缓存方法执行完毕不会再报出空引用异常了
            return _cacheService.Get<IEnumerable<OptionItem>>(OptionsCacheKey);
        }
    }

    private void RemoveOptionsCache()
    {
        // Removes the option list only when the key exists, so the next GetOptionsAsync call
        // rebuilds it from the database.
        if (_cacheService.ExistKey(OptionsCacheKey))
            _cacheService.Remove(OptionsCacheKey);
    }

    [DisplayName("获取租户下的用户列表")]
    public async Task<IEnumerable<Rendanix.Model.User>> UsersAsync(TenantIdRequest request, CancellationToken cancellationToken = default)
    {
        // Filters are cleared, so every user row carrying this TenantId is returned, projected to
        // the model User type.
        return await _userRep.AsQueryable().ClearFilter().Where(u => u.TenantId == request.TenantId).Select<Rendanix.Model.User>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 手动加载；悲观模式也还得 自身查询；因为查询条件中需要查询此表，所以自身查询
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [UnitOfWork]
    [NonAction]
    [DisplayName("同步租户")]
    public virtual async Task<bool> SyncAsync(SyncRequest<AddTenantRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure, so a request with no delete flag and no data ends as failed and
        // returns false.
        SyncResult result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        //最简单的删除 同步 处理
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // A delete needs a positive BusinessId, taken as the local tenant id, and reuses
            // DeleteTenantAsync with its main-tenant guard.
            result = await DeleteTenantAsync(new DeleteRequest { Id = request.BusinessId }, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            //判断存不存在
            if (request.BusinessId > 0)
            {
                //可能是老数据修复时  更新
                request.Data.Id = request.BusinessId;
            }
            // Because a positive BusinessId overrides Data.Id above, the existence check runs on
            // the local id. For example, BusinessId 0 and Data.Id 0 skip the lookup and add a new
            // tenant, whose id then becomes BusinessId.
            bool isExist = request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            if (isExist)
            {
                //更新 Id会带上无关系
                request.BusinessId = request.Data.Id;
                // Existing tenants go through UpdateAsync after the add request is mapped to an
                // update request, so the update's uniqueness and JSON checks apply.
                result = await UpdateAsync(request.Data.Adapt<UpdateTenantRequest>(), cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                (bool flag, long tenantId) = await AddAsync(request.Data, cancellationToken);
                if (flag)
                {
                    request.BusinessId = tenantId;
                }
                result = flag ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // 发布同步结果消息
        if (result is { SyncStatus: SyncStatus.Success } && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            // The result is published only on success and when ResultEventId is set. Only then
            // does the method return true; a success with a blank ResultEventId still returns
            // false.
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 获取租户对应的数据库连接
    /// </summary>
    /// <param name="tenantId">租户 ID</param>
    /// <returns></returns>
    [NonAction]
    public SqlSugarScopeProvider GetTenantDbConnectionScopeAsync(long tenantId)
    {
        // Returns the pooled scope for the tenant's ConfigId, adding the connection on first use
        // from the cached "sys_tenant" list.
        var db = _repository.AsTenant();
        //是否存在某个租户数据库的连接
        if (db.IsAnyConnection(tenantId.ToString()))
        {
            return db.GetConnectionScope(tenantId.ToString());
        }
        else
        {
            // Locking the shared tenant object lets only one request at a time run the
            // check-and-add below.
            lock (db)
            {
                // Another request may have added the connection while this one waited.
                if (db.IsAnyConnection(tenantId.ToString()))
                {
                    return db.GetConnectionScope(tenantId.ToString());
                }
                // A tenant missing from the cached list, or a missing cache entry, yields null.
                // CacheTenantAsync must therefore have run after the tenant was added.
                var tenant = _cacheService.Get<IEnumerable<Tenant>>("sys_tenant")?.FirstOrDefault(u => u.Id == tenantId);

                if (tenant == null)
                {
                    return null;
                }

                var dbOption = App.GetOptions<DbConnectionOptions>();
                // EnableUnderLine is copied from the configured connection whose ConfigId is the
                // main one. First throws if no such entry is configured.
                var mainDbOption = dbOption.ConnectionConfigs.First(u => u.ConfigId.ToString() == SqlSugarSetup.MainConfigId);
                // The connection string is the SM2-encrypted one cached by CacheTenantAsync,
                // decrypted here. SlaveConnections become slave configs only when they are valid
                // JSON, and null otherwise.
                DbConnectionConfig conf = new()
                {
                    ConfigId = tenant.Id.ToString(),
                    DbType = tenant.DbType,
                    IsAutoCloseConnection = true,
                    ConnectionString = CryptogramUtil.SM2Decrypt(tenant.Connection),
                    //数据库设置
                    DbSettings = new DbSettings()
                    {
                        EnableUnderLine = mainDbOption.DbSettings.EnableUnderLine
                    },
                    SlaveConnectionConfigs = JSON.IsValid(tenant.SlaveConnections) ? JSON.Deserialize<List<SlaveConnectionConfig>>(tenant.SlaveConnections) : null,
                };
                //多库环境中添加这个库的连接
                db.AddConnection(conf);
                // The scope is fetched only after AddConnection registers the config. SetDbConfig
                // then handles the slave connections, and SetDbAop passes EnableConsoleSql for SQL
                // logging.
                var scopeProvider = db.GetConnectionScope(tenant.Id.ToString());
                //初始化租户从库连接
                conf.SetDbConfig();
                //记录 SQL 日志
                scopeProvider.SetDbAop(dbOption.EnableConsoleSql);

                return scopeProvider;
            }
        }
    }
}
