/*
 * Manages which roles belong to each organization and position pair, stored as one PositionRole
 * row per role, and exposes this through dynamic API endpoints. The read methods query the
 * repository with the related Organization, Position and Role entities loaded. They either map
 * rows directly or group them into organization-position entries, or into an organization tree
 * fetched from OrganizationService. SetAsync and DeleteAsync call ClearPermsCacheAsync before
 * removing rows. That method finds the affected users through the user-organization link table and
 * drops their cached button permissions. The current user's own role ids are resolved from the
 * user manager and the user table.
 */
using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System.ComponentModel;
using System.Linq.Expressions;
using UserExtOrganization = Rendanix.UserCenter.DataEntity.UserExtOrganization;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 系统职位角色服务类
/// </summary>
[DisplayName("系统职位角色服务类")]
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 470)]
public class PositionRoleService : IDynamicApiController, ITransient, IPrivateDependency
{
    private readonly IUserManager _userManager;
    /// <summary>
    /// Used to resolve the user repository only when GetCurrentOrgOwnRoleIdsAsync runs, rather than
    /// injecting it through the constructor.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly ISqlSugarRepository<PositionRole> _repository;
    /// <summary>
    /// Supplies the organization tree that GetCascaderAsync attaches positions to.
    /// </summary>
    private readonly OrganizationService _organizationService;
    /// <summary>
    /// Holds the per-user button permission entries that ClearPermsCacheAsync removes whenever a
    /// pair's roles change.
    /// </summary>
    private readonly ICacheService _cacheService;

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="userManager"></param>
    /// <param name="serviceProvider"></param>
    /// <param name="repository"></param>
    /// <param name="organizationService"></param>
    /// <param name="cacheService"></param>
    public PositionRoleService(IUserManager userManager,
        IServiceProvider serviceProvider,
        ISqlSugarRepository<PositionRole> repository,
        OrganizationService organizationService,
        ICacheService cacheService)
    {
        _userManager = userManager;
        _serviceProvider = serviceProvider;
        _repository = repository;
        _organizationService = organizationService;
        _cacheService = cacheService;
    }

    /// <summary>
    /// 获取系统职位角色分页列表
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("获取系统职位角色分页列表")]
    public virtual async Task<IPagedList<PositionRoleItemResponse>> PageAsync([FromQuery] PagePositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Sorting and paging come entirely from the request through OrderBuilder and
        // ToPagedListAsync, and no Where clause is added here.
        return await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<PositionRole, PositionRoleItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取系统职位角色列表
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("获取系统职位角色列表")]
    public virtual async Task<IEnumerable<PositionRoleItemResponse>> GetListAsync([FromQuery] ListPositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // An OrgId of zero or less applies no organization filter, so every organization is
        // listed. The Name and Code filters match against the joined Position, not the role.
        return await _repository.AsQueryable()
            .Includes(x => x.Position)
            .WhereIF(request.OrgId > 0, x => x.OrgId == request.OrgId)
            .WhereIF(request.Name.HasVal(), x => x.Position.Name.Contains(request.Name, StringComparison.OrdinalIgnoreCase))
            .WhereIF(request.Code.HasVal(), x => x.Position.Code.Contains(request.Code, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => new
            {
                x.OrgId,
                x.PositionId,
                x.RoleId
            })
            .Select<PositionRoleItemResponse>()
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取职位角色列表
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("获取职位角色列表")]
    public virtual async Task<IEnumerable<OrganizationPositionResponse>> GetPositionsAsync([FromQuery] ListPositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // The rows come back ordered by organization, position, then role, so each grouped entry
        // below keeps its roles in RoleId order.
        var list = await _repository.AsQueryable()
            .Includes(x => x.Organization)
            .Includes(x => x.Position)
            .Includes(x => x.Role)
            .WhereIF(request.OrgId > 0, x => x.OrgId == request.OrgId)
            .WhereIF(request.Name.HasVal(), x => x.Position.Name.Contains(request.Name, StringComparison.OrdinalIgnoreCase))
            .WhereIF(request.Code.HasVal(), x => x.Position.Code.Contains(request.Code, StringComparison.OrdinalIgnoreCase))
            .OrderBy(x => new
            {
                x.OrgId,
                x.PositionId,
                x.RoleId
            })
            .ToListAsync(cancellationToken);

        // When no rows match, the method returns default (null) rather than an empty list.
        if (list.HasVal())
        {
            IList<OrganizationPositionResponse> result = new List<OrganizationPositionResponse>();

            foreach (var item in list)
            {
                // Rows are folded into one entry per organization and position pair by a linear
                // search of the entries built so far. For example, rows (org 1, pos 5, role 7),
                // (1, 5, 8) and (1, 6, 7) give two entries: (1, 5) with roles 7 and 8, and (1, 6)
                // with role 7.
                var curr = result.FirstOrDefault(x => x.OrgId == item.OrgId && x.PositionId == item.PositionId);
                if (curr == null)
                {
                    // Missing related entities become empty strings instead of nulls, so callers
                    // always get string names and codes.
                    curr = new OrganizationPositionResponse
                    {
                        OrgId = item.OrgId,
                        OrgName = item.Organization != null ? item.Organization.Name : string.Empty,
                        PositionId = item.PositionId,
                        PositionCode = item.Position != null ? item.Position.Code : string.Empty,
                        PositionName = item.Position != null ? item.Position.Name : string.Empty,
                        Roles = new List<RoleResponse>
                        {
                            new RoleResponse
                            {
                                Id = item.RoleId,
                                Code = item.Role != null ? item.Role.Code : string.Empty,
                                Name = item.Role != null ? item.Role.Name : string.Empty
                            }
                        }
                    };

                    result.Add(curr);
                }
                else
                {
                    // A matched entry is always created with a Roles list above; this guard only
                    // protects the Add when Roles is null.
                    if (curr.Roles == null) curr.Roles = new List<RoleResponse>();
                    curr.Roles.Add(new RoleResponse
                    {
                        Id = item.RoleId,
                        Code = item.Role != null ? item.Role.Code : string.Empty,
                        Name = item.Role != null ? item.Role.Name : string.Empty
                    });
                }
            }

            return result;
        }

        return default;
    }

    /// <summary>
    /// 获取组织-职位-角色树形结构
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("获取职位角色树形结构")]
    public async Task<IEnumerable<OrganizationPositionItem>> GetCascaderAsync([FromQuery] GetOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        // When request.Id is positive, only that organization's position-role rows load, so child
        // organizations in the tree receive empty position lists.
        var positionRoles = await _repository.AsQueryable().Includes(x => x.Position).WhereIF((request.Id > 0), x => x.OrgId == request.Id).ToListAsync(cancellationToken);

        // The organization tree is fetched only when at least one position-role row exists;
        // otherwise default (null) is returned.
        if (positionRoles.HasVal())
        {
            var orgtreeList = await _organizationService.GetListAsync(request, cancellationToken);
            return HandlerOrgTree(orgtreeList, positionRoles);
        }

        return default;
    }

    /// <summary>
    /// 获取单条系统职位角色对象实例
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("获取单条系统职位角色对象实例")]
    [HttpGet, ApiDescriptionSettings(Name = "Get")]
    public virtual Task<PositionRoleResponse> GetAsync([FromQuery] KeyPositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // SetAsync writes one row per role for the pair, and this returns only the first matching
        // row, with no ordering applied.
        return _repository.AsQueryable().Where(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId).Select<PositionRoleResponse>().FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置系统职位角色
    /// </summary>
    /// <param name="request">系统职位角色实体类</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("设置系统职位角色")]
    [HttpPost, ApiDescriptionSettings(Name = "Set")]
    [UnitOfWork]
    public virtual async Task<bool> SetAsync(SetPositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Stays true when RoleIds is empty, so clearing every role of a pair counts as success.
        var result = true;

        // Set is a full replace: every existing role of this organization and position pair is
        // deleted first, so an empty RoleIds list leaves the position with no roles. Under the
        // unit of work a failed insert rolls back the delete as well. The users of the old rows
        // have their cache cleared before those rows go.
        await ClearPermsCacheAsync(request, cancellationToken);
        await _repository.DeleteAsync(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId, cancellationToken);

        if (request.RoleIds.HasVal())
        {
            IEnumerable<PositionRole> positionRoles = request.RoleIds.Select(x => new PositionRole
            {
                OrgId = request.OrgId,
                PositionId = request.PositionId,
                RoleId = x
            });

            result = await _repository.InsertAsync(positionRoles, cancellationToken);
        }

        // The cache is cleared again when the insert succeeded or no insert was needed; this user
        // lookup runs after the replace and inside the same unit of work.
        if (result)
        {
            await ClearPermsCacheAsync(new KeyPositionRoleRequest
            {
                OrgId = request.OrgId,
                PositionId = request.PositionId
            }, cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// 删除系统职位角色
    /// </summary>
    /// <param name="request">系统职位角色实体类</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    [DisplayName("删除系统职位角色")]
    [HttpDelete, ApiDescriptionSettings(Name = "Delete")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyPositionRoleRequest request, CancellationToken cancellationToken = default)
    {
        // The cache must be cleared before the delete, because GetUserIdsAsync finds users by
        // starting from this pair's position-role rows. Once those rows are gone it would find
        // nobody. This method has no unit of work, so a failed delete still leaves the cache
        // cleared.
        await ClearPermsCacheAsync(request, cancellationToken);
        return await _repository.DeleteAsync(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId, cancellationToken);
    }

    /// <summary>
    /// 根据职位角色获取对应用户Id
    /// </summary>
    /// <param name="request"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<IEnumerable<long>> GetUserIdsAsync(KeyPositionRoleRequest request, CancellationToken token = default)
    {
        // Each user-organization row with the same organization and position is paired with every
        // position-role row of that pair. A user whose position holds three roles is therefore
        // returned three times.
        return await _repository.AsQueryable().LeftJoin<UserExtOrganization>((pr, ieo) => ieo.OrgId == pr.OrgId && ieo.PositionId == pr.PositionId)
                                              .Where((pr) => pr.OrgId == request.OrgId && pr.PositionId == request.PositionId)
                                              .Select((pr, ieo) => ieo.UserId).ToListAsync(token);
    }

    /// <summary>
    /// 获取当前组织的职位角色
    /// </summary>
    /// <param name="cancellationToken"><see cref="CancellationToken"/></param>
    /// <returns></returns>
    public async Task<IEnumerable<long>> GetCurrentOrgOwnRoleIdsAsync(CancellationToken cancellationToken = default)
    {
        // Returned unchanged when the current user's row is not found.
        IEnumerable<long> roleIds = Array.Empty<long>();

        var userRepository = _serviceProvider.GetRequiredService<ISqlSugarRepository<DataEntity.User>>();
        // Only the user's primary OrgId and PositionId are read; the role query below joins the
        // user table again by id.
        var currentUser = await userRepository.AsQueryable().Where(x => x.Id == _userManager.UserId).Select(x => new { x.OrgId, x.PositionId }).FirstAsync(cancellationToken);

        if (currentUser.HasVal())
        {
            // A role counts when its pair matches the user's primary organization and position, or
            // when a user-organization row links the user to that pair. The result is then limited
            // to the organization in the user manager when it is positive, and to the user's
            // primary organization otherwise. Distinct removes roles reached through both paths.
            roleIds = await _repository.AsQueryable().LeftJoin<DataEntity.User>((pr, u) => u.Id == _userManager.UserId)
                           .LeftJoin<UserExtOrganization>((pr, u, ueo) => u.Id == ueo.UserId && pr.OrgId == ueo.OrgId && pr.PositionId == ueo.PositionId)
                           .Where((pr, u, ueo) => u.Id == _userManager.UserId && ((pr.OrgId == u.OrgId && pr.PositionId == u.PositionId) || ueo.UserId == u.Id))
                           .WhereIF((_userManager.OrgId > 0), (pr, u, ueo) => pr.OrgId == _userManager.OrgId)
                           .WhereIF((_userManager.OrgId <= 0), (pr, u, ueo) => pr.OrgId == u.OrgId)
                           .Select((pr, u, ueo) => pr.RoleId).Distinct().ToListAsync(cancellationToken);
        }

        return roleIds;
    }

    #region Private Method

    /// <summary>
    /// 添加系统职位角色
    /// </summary>
    /// <param name="request">系统职位角色实体类</param>
    /// <param name="token"></param>
    /// <returns>true/false</returns>
    private async Task<bool> AddAsync(SetPositionRoleRequest request, CancellationToken token = default)
    {
        // Maps the whole request to a single PositionRole entity; unlike SetAsync, no per-role
        // rows are built from RoleIds.
        var item = request?.Adapt<PositionRole>();
        var result = false;
        if (item.HasVal())
        {
            var id = await _repository.InsertReturnSnowflakeIdAsync(item, token);
            // InsertReturnSnowflakeIdAsync yields the new key, and a key above zero is taken as a
            // successful insert.
            result = id > 0;
            if (result)
            {
                // Here the cache is cleared only after a successful insert, so the lookup includes
                // the new row.
                await ClearPermsCacheAsync(new KeyPositionRoleRequest() { OrgId = request.OrgId, PositionId = request.PositionId }, token);
            }
        }

        return result;
    }

    /// <summary>
    /// 更新系统职位角色
    /// </summary>
    /// <param name="request">系统职位角色实体类</param>
    /// <param name="token"></param>
    /// <returns>true/false</returns>
    private async Task<bool> UpdateAsync(SetPositionRoleRequest request, CancellationToken token = default)
    {
        var item = request?.Adapt<PositionRole>();
        var result = false;
        if (item.HasVal())
        {
            // IgnoreColumns(true) leaves null properties out of the SQL UPDATE, so fields the
            // request did not set keep their stored values. Success means at least one row
            // changed. No cache clearing happens here.
            result = await _repository.AsUpdateable(item).IgnoreColumns(true).ExecuteCommandAsync(token) > 0;
        }

        return result;
    }

    /// <summary>
    /// 清除权限缓存
    /// </summary>
    /// <param name="request"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task ClearPermsCacheAsync(KeyPositionRoleRequest request, CancellationToken token = default)
    {
        // Users are looked up per call, so this must run while the pair's position-role rows still
        // exist; otherwise the join returns no users.
        var userIds = await GetUserIdsAsync(request, token);

        if (userIds.HasVal())
        {
            foreach (var userId in userIds)
            {
                // Both prefix and exact removal are done for each user, so sub-keys under this key
                // and the plain key itself are dropped. Duplicate user ids simply repeat the
                // removal.
                _cacheService.RemoveByPrefixKey($"sys_user_button:{userId}");
                _cacheService.Remove($"sys_user_button:{userId}");
            }
        }
    }

    /// <summary>
    /// 解析组织信息组织成返回结构
    /// </summary>
    /// <param name="orgTree"></param>
    /// <param name="positionRoles"></param>
    /// <returns></returns>
    private IEnumerable<OrganizationPositionItem>? HandlerOrgTree(IEnumerable<Rendanix.Model.Organization> orgTree, IEnumerable<PositionRole> positionRoles)
    {
        // Stays null when no organization qualifies, so leaves get Children of null rather than an
        // empty list.
        IList<OrganizationPositionItem>? result = null;

        if (orgTree.HasVal())
        {
            foreach (var org in orgTree)
            {
                // A disabled organization is skipped together with its whole subtree, since
                // recursion happens only inside this branch.
                if (org.HasVal() && !org.Disabled)
                {
                    // One position can have several role rows, so positions are de-duplicated by
                    // id. Children are built by recursing with the same full set of position-role
                    // rows.
                    var orgItem = new OrganizationPositionItem
                    {
                        Id = org.Id,
                        Code = org.Code,
                        Name = org.Name,
                        ParentId = org.ParentId,
                        Positions = positionRoles.Where(pr => pr.OrgId == org.Id)
                            .Select(pr => new PositionItem
                            {
                                Id = pr.PositionId,
                                Name = pr.Position != null ? pr.Position.Name : string.Empty,
                                Code = pr.Position != null ? pr.Position.Code : string.Empty
                            }).DistinctBy(p => p.Id).ToList(),
                        Children = org.Children.HasVal() ? HandlerOrgTree(org.Children, positionRoles) : null
                    };

                    // The entry is added only when its own Disabled flag is false, and the list is
                    // created on the first such entry.
                    if (!orgItem.Disabled)
                    {
                        result ??= new List<OrganizationPositionItem>();

                        result.Add(orgItem);
                    }
                }
            }
        }

        return result;
    }

    #endregion
}
