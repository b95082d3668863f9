/*
 * Serves organization records over the dynamic API: listing them flat or as a tree, building the
 * caller's own tree, adding, updating, deleting and syncing them, and giving per-tenant option
 * lists. Callers who are not super admins are limited to the org ids from GetUserOrgIdsAsync. That
 * set merges part-time orgs, orgs reached through role data scopes, orgs the user created and the
 * user's own org, and it is cached under "sys_user_org:{userId}" for seven days. Writes clear
 * those per-user caches through DeleteAllUserOrgCache and the tenant option list through
 * RemoveOptionsCache. SyncAsync reuses the private add and update paths with isSync set to skip
 * the scope checks, and it publishes a result event only on success.
 */
using Rendanix.CAP;
using Rendanix.DataAccess;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Enums;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel;
using Rendanix.Caching;
using NewLife;
using Organization = Rendanix.UserCenter.DataEntity.Organization;
using User = Rendanix.UserCenter.DataEntity.User;
using Role = Rendanix.UserCenter.DataEntity.Role;
using Tenant = Rendanix.UserCenter.DataEntity.Tenant;
using PositionRole = Rendanix.UserCenter.DataEntity.PositionRole;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 公司机构服务
/// </summary>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 470)]
public class OrganizationService : IDynamicApiController, IOrganizationService
{
    /// <summary>
    /// Supplies SuperAdmin, UserId and OrgId for the caller; SuperAdmin skips every data-scope
    /// check in this class.
    /// </summary>
    private readonly IUserManager _userManager;
    private readonly ISqlSugarRepository<Organization> _repository;
    private readonly ISqlSugarRepository<Tenant> _tenantRepository;
    private readonly ISqlSugarRepository<User> _userRepository;
    private readonly ISqlSugarRepository<PositionRole> _positionRoleRepository;

    private readonly ICacheService _cacheService;
    private readonly UserExtOrganizationService _userExtOrgService;
    private readonly UserRoleService _userRoleService;
    private readonly RoleOrganizationService _roleOrganizationService;
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Formatted with a tenant id, so each tenant has one cached option list; tenant 5 gives the
    /// key ending ":Options:5". Tenant 0 is a key of its own, and its list is loaded without a
    /// tenant filter.
    /// </summary>
    private const string OptionsCacheKey = "Rendanix.UserCenter.Service:Organization:Options:{0}";

    public OrganizationService(IServiceProvider serviceProvider, IUserManager userManager,
        ISqlSugarRepository<Organization> repository,
        ISqlSugarRepository<User> userRepository,
        ISqlSugarRepository<Tenant> tenantRepository,
        ISqlSugarRepository<PositionRole> positionRoleRepository,
        ICacheService cacheService,
        UserExtOrganizationService userExtOrgService,
        UserRoleService userRoleService,
        RoleOrganizationService roleOrganizationService)
    {
        _serviceProvider = serviceProvider;
        _userManager = userManager;
        _repository = repository;
        _userRepository = userRepository;
        _tenantRepository = tenantRepository;
        _positionRoleRepository = positionRoleRepository;
        _cacheService = cacheService;
        _userExtOrgService = userExtOrgService;
        _userRoleService = userRoleService;
        _roleOrganizationService = roleOrganizationService;
    }

    /// <summary>
    /// 获取机构列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取机构列表")]
    public async Task<IEnumerable<Rendanix.Model.Organization>> GetListAsync([FromQuery] GetOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        // Empty for super admins, so the WhereIF below adds no filter for them; for other users
        // the list always holds at least their own OrgId.
        var userOrgIdList =  (await GetUserOrgIdsAsync(cancellationToken));

        var q = _repository.AsQueryable().OrderBy(u =>u.OrderNo);
        // Any search field switches the result from a tree to a flat, ordered list: Name is
        // matched by substring, Code and Type must match exactly.
        if (!string.IsNullOrWhiteSpace(request.Name) || !string.IsNullOrWhiteSpace(request.Code) || !string.IsNullOrWhiteSpace(request.Type))
        {
            return (await q
                .WhereIF(userOrgIdList.Count() >0 ,u => userOrgIdList.Contains(u.Id))
                .WhereIF(!string.IsNullOrWhiteSpace(request.Name), u => u.Name.Contains(request.Name))
                .WhereIF(!string.IsNullOrWhiteSpace(request.Code), u => u.Code == request.Code)
                .WhereIF(!string.IsNullOrWhiteSpace(request.Type), u => u.Type == request.Type)
                .ToListAsync(cancellationToken)).Adapt<IEnumerable<Rendanix.Model.Organization>>();
        }

        IEnumerable<Rendanix.UserCenter.DataEntity.Organization> orgTree = [];
        if (_userManager.SuperAdmin)
        {
            // request.Id is the root parent value, so the tree holds the descendants of that org
            // rather than the org itself.
            orgTree = await q.ToTreeAsync(u => u.Children, u => u.ParentId, request.Id);
        }
        else
        {
            // The user's ids are passed as the fourth argument to narrow the tree; HandlerOrgTree
            // then marks each node outside the list as Disabled by changing the nodes in place.
            orgTree = await q.ToTreeAsync(u => u.Children, u => u.ParentId, request.Id, userOrgIdList.Select(d => (object)d).ToArray());
            HandlerOrgTree(orgTree, userOrgIdList);
        }
        // When request.Id names a real org, the tree is wrapped under that org so the root appears
        // too; when no row matches, the children are returned unwrapped.
        var sysOrg = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken);
        if (sysOrg != null)
        { 
            sysOrg.Children = orgTree;
            orgTree = new List<Organization>() { sysOrg };
        }

        return orgTree?.Adapt<IEnumerable<Rendanix.Model.Organization>>();
    }

    /// <summary>
    /// 获取当前用户所属机构树
    /// </summary>
    /// <returns></returns>
    public async Task<IEnumerable<OrganizationItem>> GetOwnOrganizationsAsync(CancellationToken cancellationToken = default)
    {
        // Stays null when no tree is found, so callers can receive null rather than an empty list.
        IEnumerable<OrganizationItem> result = null;
        var q = _repository.AsQueryable().OrderBy(u => u.OrderNo);
        IEnumerable<Organization> orgTree = [];
        IEnumerable<long> orgIds = null;
        if (_userManager.SuperAdmin)
        {
            orgTree = await q.ToTreeAsync(u => u.Children, u => u.ParentId, 0);
        }
        else
        {
            // The user row gives the primary OrgId, and extension orgs add part-time memberships;
            // Union removes duplicates, so ext {3,5} plus primary 5 gives {3,5}.
            var userOrg = await _userRepository.GetByIdAsync(_userManager.UserId,cancellationToken);
            var extOrgs = await _userExtOrgService.GetUserExtOrgsAsync(_userManager.UserId, cancellationToken);
            orgIds = extOrgs.Select(o=>o.OrgId).Union(new List<long>() { userOrg.OrgId});
            orgTree = await q.ToTreeAsync(u => u.Children, u => u.ParentId, 0, orgIds.Select(d => (object)d).ToArray());
        }

        if (orgTree.HasVal())
        {
            // Distinct ids of orgs that have at least one PositionRole row; HandlerOwnOrgTree
            // keeps only these orgs and their ancestors.
            var positionRoleOrgIds = await _positionRoleRepository.AsQueryable().Select(x => x.OrgId).Distinct().ToListAsync(cancellationToken);
            // A single top-level root is removed so that its children become the first level. For
            // example, root 1 with children 2 and 3 returns [2,3].
            if (orgTree.HasVal() && orgTree.Count() == 1 && orgTree.FirstOrDefault().ParentId == 0)
            {
                orgTree = orgTree.FirstOrDefault().Children;
            }
            // For super admins orgIds stays null, so only the position-role rule decides Disabled
            // and HasOwn.
            result = HandlerOwnOrgTree(orgTree, orgIds, positionRoleOrgIds);
        }
        return result;
    }


    /// <summary>
    /// Walks the tree depth-first and sets Disabled on every node; it always returns null.
    /// </summary>
    private IEnumerable<OrganizationItem> HandlerOrgTree(IEnumerable<Organization> orgTree, IEnumerable<long> userOrgIdList)
    {
        IEnumerable<OrganizationItem> result = null;

        foreach (var o in orgTree)
        {
            o.Disabled = !userOrgIdList.Contains(o.Id);
            if (o.Children.HasVal())
            {
                HandlerOrgTree(o.Children, userOrgIdList);
            }
        }

        return result;
    }
    /// <summary>
    /// Converts entities to OrganizationItem and recursively prunes branches where no org has a
    /// position role; it returns null instead of an empty list when nothing survives.
    /// </summary>
    private IEnumerable<OrganizationItem> HandlerOwnOrgTree(IEnumerable<Organization> orgTree, IEnumerable<long> userOrgIdList, IEnumerable<long> positionRoleOrgIds)
    {
        IList<OrganizationItem> result = null;
        if (orgTree.HasVal())
        {
            OrganizationItem item = null;
            foreach (var u in orgTree)
            {
                // Children are converted first because HasOwn below depends on them. Because &&
                // binds tighter than ||, Disabled is true when the id is outside the user's ids or
                // outside the position-role ids, and a null list skips its check. With user ids
                // {3,5} and position ids {5,8}, node 5 is enabled while 3 and 8 are disabled.
                item = new OrganizationItem()
                {
                    Id = u.Id,
                    Code = u.Code,
                    Name = u.Name,
                    ParentId = u.ParentId,
                    Children = HandlerOwnOrgTree(u.Children, userOrgIdList, positionRoleOrgIds),
                    Disabled = userOrgIdList != null && !userOrgIdList.Contains(u.Id) || positionRoleOrgIds != null && !positionRoleOrgIds.Contains(u.Id)
                };
                // Kept when the org itself has a position role or any kept child does. Org 2 with
                // no role but child 8 with one stays in, so the path to 8 is kept.
                item.HasOwn = (positionRoleOrgIds==null || positionRoleOrgIds.Contains(u.Id)) || (item.Children != null && item.Children.Any(c => c.HasOwn));

                if (item.HasOwn)
                {
                    // The list is created only for the first kept item, which keeps the
                    // null-when-empty result.
                    result ??= new List<OrganizationItem>();
                    result.Add(item);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// 增加机构
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [UnitOfWork]
    [DisplayName("增加机构")]
    [HttpPost, ApiDescriptionSettings(Name = "Add")]
    public async Task<long> AddAsync(AddOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        // Wrapped in a unit of work; the new id is 0 when the insert returns false.
        return (await AddPrivateAsync(request, false, cancellationToken)).newId;
    }

    /// <summary>
    /// 增加机构
    /// </summary>
    /// <param name="request"></param>
    /// <param name="isSync"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="AppFriendlyException"></exception>
    private async Task<(bool, long newId)> AddPrivateAsync(AddOrganizationRequest request, bool isSync = false, CancellationToken cancellationToken = default)
    {
        // Only super admins may create a top-level org (ParentId 0); sync calls bypass this.
        if (!isSync && !_userManager.SuperAdmin && request.ParentId == 0)
        {
            throw Oops.Oh(ErrorCode.D1026);
        }
        // Uniqueness is checked on the Name and Code pair together, across all rows; a matching
        // name with a different code passes.
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D1011);
        }

        // 若父Id不为空且当前用户非超级管理员时需校验当前登录用户是否包含父ID的数据范围
        if (!isSync && !_userManager.SuperAdmin && request.ParentId != 0)
        {
            // The parent must lie inside the caller's org ids, so a user can only add orgs below
            // orgs they can already see.
            var orgIdList = await GetUserOrgIdsAsync(cancellationToken);
            if (orgIdList.Count() < 1 || !orgIdList.Contains(request.ParentId))
            {
                throw Oops.Oh(ErrorCode.D2003);
            }
        }
        // User org caches that contain the parent or grandparent are cleared before the insert, so
        // users whose scope covers the parent rebuild their id list and pick up the new child.
        var pOrg = await _repository.GetFirstAsync(u => u.Id == request.ParentId, cancellationToken);
        if (pOrg != null)
        {
            DeleteAllUserOrgCache(pOrg.Id, pOrg.ParentId); 
        }
        else if (request.ParentId == 0) {
            // Passing 0 as the parent id makes DeleteAllUserOrgCache also clear users whose widest
            // data scope is ALL.
            DeleteAllUserOrgCache(0, 0);
        }

        var org = request.Adapt<Organization>();
        // org.Id is read after the insert to give the new id; the tenant option cache is dropped
        // only when the insert succeeded.
        var result = await _repository.InsertAsync(org, cancellationToken);
        if (result)
        {
            RemoveOptionsCache(org.TenantId);
        }
        var newId = result ? org.Id : 0;
        return (result, newId);
    }

    /// <summary>
    /// 更新机构
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [UnitOfWork]
    [DisplayName("更新机构")]
    [HttpPost, ApiDescriptionSettings(Name = "Update")]
    public async Task<bool> UpdateAsync(UpdateOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        return await UpdatePrivateAsync(request, false, cancellationToken);
    }

    /// <summary>
    /// 更新机构
    /// </summary>
    /// <param name="request"></param>
    /// <param name="isSync"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="AppFriendlyException"></exception>
    private async Task<bool> UpdatePrivateAsync(UpdateOrganizationRequest request, bool isSync = false, CancellationToken cancellationToken = default)
    {
        // Same rule as adding: only super admins may move an org to the top level, unless syncing.
        if (!isSync && !_userManager.SuperAdmin && request.ParentId == 0)
        {
            throw Oops.Oh(ErrorCode.D1026);
        }
        // Caches are cleared before validation, and only when the new ParentId is non-zero. A
        // parent change clears user caches that hold the org or its new parent, and the tenant
        // option list is dropped whenever the org exists.
        if (request.ParentId != 0)
        {
            var oldOrganization = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken);
            if (oldOrganization is not null) { 
                if (!(oldOrganization.ParentId == request.ParentId))
                {
                    DeleteAllUserOrgCache(oldOrganization.Id, request.ParentId);
                }
                RemoveOptionsCache(oldOrganization.TenantId);
            }
        }
        // An org cannot be its own parent.
        if (request.Id == request.ParentId)
        {
            throw Oops.Oh(ErrorCode.D1015);
        }
        // The Name and Code pair must stay unique among all other rows.
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code && u.Id != request.Id, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D1011);
        }
        // Holds the org and all its descendants, which blocks cycles. With chain 10→11→12, moving
        // 10 under 12 is rejected.
        var childIdList = await GetChildIdsWithSelfByIdAsync(request.Id, cancellationToken);
        if (childIdList.Contains(request.ParentId))
        {
            throw Oops.Oh(ErrorCode.D1015);
        }

        // 若非超级管理员，则树形切换需校验当前登录用户是否包含ID及新父ID的数据范围
        if (!isSync && !_userManager.SuperAdmin)
        {
            // The caller must own the org. When the stored parent differs from the requested one,
            // they must also own the new parent. An update that keeps the same parent skips the
            // new-parent check.
            var orgIdList = await GetUserOrgIdsAsync(cancellationToken);
            if (orgIdList.Count() < 1 || !orgIdList.Contains(request.Id)
                || (!orgIdList.Contains(request.ParentId) && await _repository.IsAnyAsync(u => u.Id == request.Id && u.ParentId != request.ParentId, cancellationToken)))
            {
                throw Oops.Oh(ErrorCode.D2003);
            }
        }

        var result = false;
        // The stored row is reloaded and the request is mapped onto it; IgnoreColumns with the
        // first flag true leaves null-valued columns at their stored values.
        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (item.HasVal())
        {
            item = request.Adapt(item);
            result = (await _repository.AsUpdateable(item).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken)) > 0;
        }
        // The option cache is cleared again after a successful write, so the new name or code
        // shows up.
        if (result)
        {
            RemoveOptionsCache(item.TenantId);
        }

        return result;
    }

    /// <summary>
    /// 删除机构
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    /// <exception cref="AppFriendlyException"></exception>
    [UnitOfWork]
    [DisplayName("删除机构")]
    [HttpPost, ApiDescriptionSettings(Name = "Delete")]
    public async Task<bool> DeleteAsync(DeleteRequest request, CancellationToken cancellationToken = default)
    {
        // Throws when the org is missing, before any scope or dependency check runs.
        var sysOrg = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken)
            ?? throw Oops.Oh(ErrorCode.D1002);
        // 若非超级管理员，则需校验当前登录用户是否包含ID的数据范围
        if (!_userManager.SuperAdmin)
        {
            var orgIdList = await GetUserOrgIdsAsync(cancellationToken);
            if (orgIdList.Count() < 1 || !orgIdList.Contains(sysOrg.Id))
            {
                throw Oops.Oh(ErrorCode.D2003);
            }
        }

        // An org referenced as a tenant's org cannot be deleted.
        var isTenantOrg = await _tenantRepository.IsAnyAsync(u => u.OrgId == request.Id, cancellationToken);
        if (isTenantOrg)
        {
            throw Oops.Oh(ErrorCode.D1040);
        }

        // 机构下若存在员工则不允许被删除
        var orgHasEmp = await _userRepository.IsAnyAsync(u => u.OrgId == request.Id, cancellationToken);
        if (orgHasEmp)
        {
            throw Oops.Oh(ErrorCode.D1036);
        }

        // 机构下若存在兼职员工则不允许被删除
        var hasExtOrgEmp = await _userExtOrgService.HasUserOrgAsync(sysOrg.Id, cancellationToken);
        if (hasExtOrgEmp)
        {
            throw Oops.Oh(ErrorCode.D1037);
        }

        // Holds the org and all its descendants; the employee check and the deletes below work on
        // this whole list.
        var childOrgTreeList = await _repository.AsQueryable().ToChildListAsync(u => u.ParentId, request.Id);
        var childOrgIds = childOrgTreeList.Select(u => u.Id).ToList();
        // 机构下的子机构存在员工也不允许被删除
        var cOrgHasEmp = await _userRepository.IsAnyAsync(u => childOrgIds.Contains(u.OrgId), cancellationToken);
        if (cOrgHasEmp)
        {
            throw Oops.Oh(ErrorCode.D1039);
        }
        // 清除此机构所在机构下的用户数据权限
        DeleteAllUserOrgCache(sysOrg.Id, sysOrg.ParentId);
        RemoveOptionsCache(sysOrg.TenantId);

        // 逻辑：删除时需将角色机构、用户兼职机构为删除的机构和其子机构全部删除
        var result = await _repository.DeleteAsync(u => childOrgIds.Contains(u.Id), cancellationToken);
        if (result) result = await _roleOrganizationService.DeleteRoleOrgByOrgIdsAsync(childOrgIds, cancellationToken);
        if (result) result = await _userExtOrgService.DeleteUserExtOrgByOrgIdsAsync(childOrgIds, cancellationToken);

        return result;
    }

    /// <summary>
    /// 获取当前用户所属机构树id
    /// </summary>
    /// <returns></returns>
    [DisplayName("获取当前用户所在机构Id集合")]
    public async Task<IEnumerable<long>> GetUserOrgIdsAsync(CancellationToken cancellationToken = default)
    {
        // Super admins get an empty list, which GetListAsync treats as no restriction.
        if (_userManager.SuperAdmin)
        {
            return new List<long>();
        }
        var userId = _userManager.UserId;
        // An empty cached list counts as a miss, so the ids are rebuilt from the database.
        var orgIdList = _cacheService.Get<List<long>>($"sys_user_org:{userId}");
        if (!orgIdList.HasVal())
        {
            // Orgs the user created count as reachable even when no role covers them.
            var createdOrgIds = await _repository.AsQueryable()
            .Where(u => u.CreateBy == userId)
            .Select(u => u.Id)
            .ToListAsync(cancellationToken);
            var extOrgs = await _userExtOrgService.GetUserExtOrgsAsync(userId, cancellationToken);
            var roleOrgIds = await GetUserRoleOrgIdsAsync(userId, cancellationToken);
            // The sources are merged without duplicates, and the user's own org is added when
            // missing. Ext {3}, roles {3,7}, created {9} and own org 4 give {3,7,9,4}.
            orgIdList = extOrgs.Select(u => u.OrgId).Union(roleOrgIds).Union(createdOrgIds).ToList();
            if (!orgIdList.Contains(_userManager.OrgId)) {
                orgIdList.Add(_userManager.OrgId);
            }

            // The list is kept for seven days; writes in this class clear it early through
            // DeleteAllUserOrgCache.
            _cacheService.Set($"sys_user_org:{userId}", orgIdList, TimeSpan.FromDays(7));
        }

        return orgIdList;
    }

    /// <summary>
    /// 获取下属机构Id集合
    /// </summary>
    /// <param name="parentId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    [NonAction]
    public async Task<IEnumerable<long>> GetChildIdsWithSelfByIdAsync(long parentId,CancellationToken token=default)
    {
        // Ids of the org plus all its descendants, used for cycle checks and the TREE data scope.
        var orgTreeList = await _repository.AsQueryable().ToChildListAsync(u => u.ParentId, parentId);

        return orgTreeList.Select(u => u.Id).ToList();
    }

    #region 数据同步
    /// <summary>
    /// 同步机构数据模型
    /// </summary>
    /// <returns></returns>
    [NonAction]
    [UnitOfWork]
    [DisplayName("同步机构数据模型")]
    public virtual async Task<bool> SyncAsync(SyncRequest<AddOrganizationRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as a failure, so a request that is neither a delete nor carries Data
        // yields false.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        // DeleteAsync has no sync flag, so the calling user's data-scope checks still apply to
        // sync deletes.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            //通知主端删除数据逻辑
            result = await DeleteAsync(new DeleteRequest() { Id = request.BusinessId }, cancellationToken)
                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            bool isHaveId = false;
            if (request.BusinessId > 0)
            {
                // A known business id becomes the target id; the code and name matching below can
                // still replace it.
                request.Data.Id = request.BusinessId;
            }

            // A top-level org is attached under the tenant's existing root, excluding itself; when
            // the tenant has no root, the value stays 0.
            if (request.Data.ParentId == 0) {
                request.Data.ParentId = await  _repository.AsQueryable().Where(x=>x.TenantId == request.Data.TenantId && x.ParentId == 0 && x.Id != request.Data.Id).Select(x=>x.Id).FirstAsync(cancellationToken);
            }
            // An org with the same tenant, parent and code is treated as the same record. Its id
            // replaces Data.Id and BusinessId, so the sync updates it instead of adding a
            // duplicate.
            if (!isHaveId && request.Data is not null && request.Data.Code.HasVal() )
            {
                if (await _repository.IsAnyAsync(x => x.TenantId == request.Data.TenantId && x.ParentId ==  request.Data.ParentId  && x.Code == request.Data.Code , cancellationToken))
                {
                    request.Data.Id = await _repository.AsQueryable().Where(x => x.TenantId == request.Data.TenantId && x.ParentId == request.Data.ParentId && x.Code == request.Data.Code).Select(o => o.Id).FirstAsync(cancellationToken);
                    if (request.Data.Id > 0)
                    {
                        request.BusinessId = request.Data.Id;
                        isHaveId = true;
                    }
                }
            }
            // Name matching is tried only when code matching found nothing.
            if (!isHaveId && request.Data is not null && request.Data.Name.HasVal())
            {
                if (await _repository.IsAnyAsync(x => x.TenantId == request.Data.TenantId && x.ParentId == request.Data.ParentId && x.Name == request.Data.Name, cancellationToken))
                {
                    request.Data.Id = await _repository.AsQueryable().Where(x => x.TenantId == request.Data.TenantId && x.ParentId == request.Data.ParentId && x.Name == request.Data.Name).Select(o => o.Id).FirstAsync(cancellationToken);
                    if (request.Data.Id > 0)
                    {
                        request.BusinessId = request.Data.Id;
                        isHaveId = true;
                    }
                }
            }
            // An id that exists in the table means update; an id that does not exist, or no id at
            // all, means add. Both paths pass isSync true to skip permission checks.
            if (request.Data.Id > 0)
            {
                if (await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
                {
                    request.BusinessId = request.Data.Id;
                    result = await UpdatePrivateAsync(request.Data.Adapt<UpdateOrganizationRequest>(), true, cancellationToken)
                        ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    // On success the new id becomes the BusinessId reported in the result event.
                    var addResult = await AddPrivateAsync(request.Data, true, cancellationToken);
                    if (addResult.Item1){
                        request.BusinessId = addResult.Item2;
                    }
                    result = addResult.Item1
                        ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }
            else
            {
                var addResult =  await AddPrivateAsync(request.Data, true, cancellationToken);
                if (addResult.Item1)
                {
                    request.BusinessId = addResult.Item2;
                }
                result = addResult.Item1
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        #region 抛出同步结果事件

        //成功抛出库Id来表示成功数据
        if (result is not null && result.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId,result, cancellationToken);
            return true;
        }

        return false;

        #endregion
    }


    #endregion

    /// <summary>
    /// 获取机构选项
    /// </summary>
    /// <param name="tenantId">租户ID</param>
    /// <param name="id">单机构ID</param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取租户选项")]
    [HttpGet, ApiDescriptionSettings(Name = "Options")]
    public async Task<IEnumerable<OptionItem>> GetOptionsAsync(long tenantId, long id = 0, CancellationToken cancellationToken = default)
    {
        // Results come from the per-tenant cache. A positive id returns a flat list with at most
        // that single option; otherwise the list is built into a tree by ParentId.
        var result = await GetOptionsFromCacheAsync(tenantId, cancellationToken: cancellationToken);
        if (id > 0)
        {
            return result.Where(o => o.Id == id).ToList();
        }
        return result.ToTree();
    }

    /// <summary>
    /// Scans every per-user org cache and clears it through CacheUtil when it holds orgId or
    /// orgPid. When orgPid is 0, users whose cached maximum scope is ALL are cleared too.
    /// </summary>
    private void DeleteAllUserOrgCache(long orgId, long orgPid)
    {
        var userOrgKeyList = _cacheService.GetKeysByPrefixKey("sys_user_org:");
        if (userOrgKeyList.HasVal())
        {
            foreach (var item in userOrgKeyList)
            {
                var val = _cacheService.Get<List<long>>(item);
                // The user id is the key's suffix after the prefix: "sys_user_org:42" gives 42.
                var uid = long.Parse(NewLife.StringHelper.Substring(item, "sys_user_org:", null));
                if (val.Contains(orgId) || val.Contains(orgPid))
                {
                    
                    CacheUtil.DeleteUserOrgCache(uid, $"{_repository.Context.CurrentConnectionConfig.ConfigId}");
                }

                // 没有父机构说明是顶级机构，则需要删除下面用户为全部范围的数据权限
                if (orgPid == 0)
                {
                    // Reads the value stored by the role-based GetUserOrgIdsAsync overload. A user
                    // with an ALL scope sees every org, so adding or moving a top-level org
                    // changes their list.
                    var maxDataScope = _cacheService.Get<int>($"sys_role_maxDataScope:{uid}");
                    // 范围为全部则删除
                    if (maxDataScope == (int)DataScope.ALL)
                    {
                        CacheUtil.DeleteUserOrgCache(uid, $"{_repository.Context.CurrentConnectionConfig.ConfigId}");
                    }
                }
            }
        }
    }


    /// <summary>
    /// 获取当前用户的机构id集合
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<IEnumerable<long>> GetUserRoleOrgIdsAsync(long userId,CancellationToken token=default)
    {
        // A user with no roles gets an empty set, and no maximum data scope is written to the
        // cache.
        var roleList = await _userRoleService.GetUserRolesAsync(userId,token);
        if (roleList.Count()<1)
        {
            return Array.Empty<long>();
        }
        return await GetUserOrgIdsAsync(roleList,token);
    }

    /// <summary>
    /// 获取角色所有机构Id
    /// </summary>
    /// <param name="roles"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<IEnumerable<long>> GetUserOrgIdsAsync(IEnumerable<Role> roles,CancellationToken token=default)
    {
        // Lower DataScope values mean wider scopes here, as the Min and <= comparisons show, and
        // the start value is Self. CUSTOM roles collect role ids. Any other role adds its orgs
        // only when its value is no higher than the lowest seen so far. Because of that, a
        // narrower role that follows a wider one adds nothing.
        var strongerDataScopeType = (int)DataScope.Self;
        var customDataScopeRoleIdList = new List<long>();
        var dataScopeOrgIdList = new List<long>();
        if (roles.HasVal())
        {
            var roleList = roles.ToList();

            foreach (var u in roleList)
            {
                if (u.DataScope == DataScope.CUSTOM)
                {
                    customDataScopeRoleIdList.Add(u.Id);
                    strongerDataScopeType = Math.Min(strongerDataScopeType, (int)u.DataScope);
                }
                else if ((int)u.DataScope <= strongerDataScopeType)
                {
                    strongerDataScopeType = (int)u.DataScope;
                    var orgIds = await GetOrgIdListByDataScopeAsync(strongerDataScopeType, token);
                    dataScopeOrgIdList = dataScopeOrgIdList.Union(orgIds).ToList();
                }
            }
        }
        // 缓存权限最大范围使用
        _cacheService.Set($"sys_role_maxDataScope:{_userManager.UserId}", strongerDataScopeType, TimeSpan.FromDays(7));

        // The orgs linked to CUSTOM roles are merged with the scope-derived ids.
        var roleOrgIdList = await _roleOrganizationService.GetRoleOrgIdsAsync(customDataScopeRoleIdList, token);
        return roleOrgIdList.Union(dataScopeOrgIdList).ToList();
    }

    /// <summary>
    /// 获取数据范围的机构Id集合
    /// </summary>
    /// <param name="dataScope"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    private async Task<IEnumerable<long>> GetOrgIdListByDataScopeAsync(int dataScope,CancellationToken token=default)
    {
        // ALL gives every org, TREE gives the user's org and its descendants, and ORG gives only
        // the user's org. Any other scope, such as Self, gives an empty list.
        var orgId = _userManager.OrgId;
        IList<long> orgIds = new List<long>();
        if (dataScope == (int)DataScope.ALL)
        {
            orgIds = await _repository.AsQueryable().Select(u => u.Id).ToListAsync(token);
        }
        else if (dataScope == (int)DataScope.TREE)
        {
            orgIds = (await GetChildIdsWithSelfByIdAsync(orgId,token)).ToList();
        }
        else if (dataScope == (int)DataScope.ORG)
        {
            orgIds.Add(orgId);
        }
        return orgIds;
    }

    /// <summary>
    /// 从缓存中获取机构选项列表--全局缓存
    /// </summary>
    /// <param name="isDirectlyFromDatabase">是否直接从数据库中获取而不是缓存中获取</param>
    /// <returns></returns>
    private async Task<IEnumerable<OptionItem>> GetOptionsFromCacheAsync(long tenantId, bool isDirectlyFromDatabase = false, CancellationToken cancellationToken = default)
    {
        var cacheKey = string.Format(OptionsCacheKey, tenantId);
        // When the caller asks for a database read, the cached list is dropped first.
        if (isDirectlyFromDatabase && _cacheService.ExistKey(cacheKey))
        {
            _cacheService.Remove(cacheKey);
        }

        var items = _cacheService.Get<List<OptionItem>>(cacheKey);
        if (items.HasVal())
        {
            return items;
        }

        // A key that exists but holds an empty list is returned as is, without querying again.
        if (_cacheService.ExistKey(cacheKey))
        {
            return items;
        }

        // ClearFilter removes global query filters, so the enabled and not-deleted conditions are
        // stated explicitly. tenantId 0 loads options across all tenants.
        items = await _repository
        .AsQueryable()
        .ClearFilter()
        .WhereIF(tenantId > 0, o => o.TenantId == tenantId)
        .Where(o => o.Status == CommonStatus.ENABLE && o.IsDeleted == false)
        .Select(o => new OptionItem { Id = o.Id, Code = o.Code, Name = o.Name, ParentId = o.ParentId })
        .ToListAsync(cancellationToken);
        // Set returns false when storing fails, and the code then falls back to reading the key.
        if (_cacheService.Set(cacheKey, items))
        {
            return items;
        }
        return _cacheService.Get<List<OptionItem>>(cacheKey);
    }

    /// <summary>
    /// 移除机构缓存
    /// </summary>
    /// <param name="tenantId"></param>
    private void RemoveOptionsCache(long tenantId)
    {
        // Removes only the given tenant's list; the next GetOptionsAsync call reloads it from the
        // database.
        var cacheKey = string.Format(OptionsCacheKey, tenantId );
        if (_cacheService.ExistKey(cacheKey))
        {
            _cacheService.Remove(cacheKey);
        }
    }
}
