/*
 * Serves role management as a dynamic API: it lists roles, creates, updates, deletes and sets
 * their status, and grants menus and organization data scopes to a role. Callers who are not super
 * admins only see roles they created, and in the full list also roles they hold. Menu,
 * organization and user links live in other services. This class writes the role row first and
 * then hands the link changes to those services. In update, delete and data-scope grant, each
 * later step runs only if the step before it returned true.
 */
using Rendanix.Core;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using SqlSugar;
using System.ComponentModel;
using Role = Rendanix.UserCenter.DataEntity.Role;
using Menu = Rendanix.UserCenter.DataEntity.Menu;

namespace Rendanix.UserCenter.Service;
/// <inheritdoc />
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 480)]
public class RoleService : IDynamicApiController, ITransient, IPrivateDependency
{
    private readonly IUserManager _userManager;
    private readonly ISqlSugarRepository<Role> _repository;
    private readonly ISqlSugarRepository<Menu> _menuRepository;
    private readonly RoleOrganizationService _roleOrganizationService;
    private readonly RoleMenuService _roleMenuService;
    private readonly OrganizationService _organizationService;
    private readonly UserRoleService _userRoleService;
    public RoleService(IUserManager userManager, ISqlSugarRepository<Role> repository, ISqlSugarRepository<Menu> menuRepository, RoleOrganizationService roleOrganizationService, RoleMenuService roleMenuService, OrganizationService organizationService, UserRoleService userRoleService)
    {
        _userManager = userManager;
        _repository = repository;
        _menuRepository = menuRepository;
        _roleOrganizationService = roleOrganizationService;
        _roleMenuService = roleMenuService;
        _organizationService = organizationService;
        _userRoleService = userRoleService;
    }
    /// <summary>
    /// 获取角色分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取角色分页列表")]
    public async Task<IPagedList<Rendanix.Model.Role>> GetPageAsync([FromQuery] PageRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Non-super-admins are limited to rows whose CreateBy is their own user id. The Name and
        // Code filters are substring matches and apply only when not blank. Rows are sorted by
        // OrderNo and projected to the model type before paging by the request.
        return await _repository.AsQueryable()
           .WhereIF(!_userManager.SuperAdmin, u => u.CreateBy == _userManager.UserId)
           .WhereIF(!string.IsNullOrWhiteSpace(request.Name), u => u.Name.Contains(request.Name))
           .WhereIF(!string.IsNullOrWhiteSpace(request.Code), u => u.Code.Contains(request.Code))
           .OrderBy(u => u.OrderNo)
           .Select<Rendanix.Model.Role>()
           .ToPagedListAsync(request, cancellationToken);
    }

    /// <summary>
    /// 获取角色列表
    /// </summary>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取角色列表")]
    public async Task<IEnumerable<RoleResponse>> GetListAsync(CancellationToken cancellationToken = default)
    {
        // roleIdList stays null for a super admin, which switches off the filter below so every
        // role comes back. Anyone else gets roles they created plus roles whose id is in their own
        // role list.
        var roleIdList = _userManager.SuperAdmin ? null : await _userRoleService.GetUserRoleIdsAsync(_userManager.UserId, cancellationToken);
        return await _repository.AsQueryable()
           .WhereIF(roleIdList != null, u => u.CreateBy == _userManager.UserId || roleIdList.Contains(u.Id))
           .OrderBy(u => u.OrderNo)
           .Select<RoleResponse>()
           .ToListAsync(cancellationToken);
    }


    /// <summary>
    /// 增加角色
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Add")]
    [HttpPost]
    [DisplayName("增加角色")]
    public async Task<bool> AddRoleAsync(AddRoleRequest request, CancellationToken cancellationToken = default)
    {
        // A duplicate needs one existing row matching both Name and Code. A new role that shares
        // only the name, or only the code, with another role is accepted.
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        var role = request?.Adapt<Role>();
        // The affected-row count is discarded, so the menu grant below runs whatever the insert
        // reports.
        await _repository.AsInsertable(role).ExecuteCommandAsync(cancellationToken);
        // role.Id is read after the insert and copied onto the request, so the menu grant targets
        // this role.
        request.Id = role.Id;
        return await UpdateRoleMenuAsync(request, cancellationToken);
    }

    /// <summary>
    /// Used by both add and update to turn the submitted menu ids into a grant for the role.
    /// </summary>
    private async Task<bool> UpdateRoleMenuAsync(AddRoleRequest request, CancellationToken token = default)
    {
        // With no menu ids, the grant still runs, carrying only the role id and no MenuIds.
        if (request.MenuIds.IsEmpty())
        {
            return await GrantMenuAsync(new GrantRoleMenuRequest { Id = request.Id }, token);
        }

        // Finds which of the requested ids are top-level menus, meaning their ParentId is 0.
        var pMenuIds = await _menuRepository.AsQueryable().Where(u => request.MenuIds.Contains(u.Id) && u.ParentId == 0).Select(u => u.Id).ToListAsync(token);

        // Except drops those top-level menus and any repeated ids. For example, if menu 1 is
        // top-level, MenuIds [1, 5, 5, 9] becomes [5, 9].
        var menuIds = request.MenuIds.Except(pMenuIds);
        return await GrantMenuAsync(new GrantRoleMenuRequest { Id = request.Id, MenuIds = menuIds.ToList() }, token);
    }

    /// <summary>
    /// 更新角色
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Update")]
    [HttpPost]
    [DisplayName("更新角色")]
    public async Task<bool> UpdateRoleAsync(UpdateRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Same duplicate rule as add, but the role being updated is excluded. Saving it with its
        // current name and code therefore passes.
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code && u.Id != request.Id, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D9000);
        }

        // The first IgnoreColumns skips properties that are null on the mapped entity. DataScope
        // is always left unchanged here, so only GrantDataScope writes it.
        var result = await _repository.AsUpdateable(request.Adapt<Role>())
            .IgnoreColumns(true, false, false)
            .IgnoreColumns(u => new { u.DataScope })
            .ExecuteCommandAsync(cancellationToken) > 0;
        // Menus are regranted only if at least one role row was updated.
        if (result) result = await UpdateRoleMenuAsync(request, cancellationToken);
        return result;
    }

    /// <summary>
    /// 删除角色
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpPost]
    [DisplayName("删除角色")]
    public async Task<bool> DeleteRoleAsync(DeleteRequest request, CancellationToken cancellationToken = default)
    {
        // A missing role is rejected with D5000 before any other check runs.
        var role = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D5000);
        // The role with code "sys_admin" can never be deleted.
        if (role.Code == "sys_admin")
        {
            throw Oops.Oh(ErrorCode.D5002);
        }
        // Deletion is refused while any user still holds the role.
        var userIds = await _userRoleService.GetUserIdsAsync(request.Id, cancellationToken);
        if (userIds.HasVal())
        {
            throw Oops.Oh(ErrorCode.D5008);
        }
        // The role row is removed first, then its organization, user and menu links in that order.
        // A step that returns false stops the rest.
        var result = await _repository.DeleteAsync(role, cancellationToken);
        if (result) result = await _roleOrganizationService.DeleteRoleOrgByRoleIdAsync(role.Id, cancellationToken);
        if (result) result = await _userRoleService.DeleteUserRoleByRoleIdAsync(role.Id, cancellationToken);
        if (result) result = await _roleMenuService.DeleteRoleMenuByRoleIdAsync(role.Id, cancellationToken);
        return result;
    }

    /// <summary>
    /// 授权角色菜单
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [UnitOfWork]
    [DisplayName("授权角色菜单")]
    public Task<bool> GrantMenuAsync(GrantRoleMenuRequest request, CancellationToken cancellationToken = default)
    {
        // Delegates entirely to RoleMenuService. UpdateRoleMenuAsync also routes through here.
        return _roleMenuService.GrantRoleMenuAsync(request, cancellationToken);
    }

    /// <summary>
    /// 授权角色数据范围
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [UnitOfWork]
    [DisplayName("授权角色数据范围")]
    public async Task<bool> GrantDataScope(GrantRoleOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        //清空用户个人数据范围缓存或部分
        var userIdList = await _userRoleService.GetUserIdsAsync(request.Id, cancellationToken);
        // Each affected user's organization cache is cleared, keyed by user id and the current
        // connection's ConfigId. This happens before the checks below, so caches are cleared even
        // when the request is then rejected.
        foreach (var userId in userIdList)
        {
            //清空缓存中的机构赋权权限
            CacheUtil.DeleteUserOrgCache(userId, _repository.Context.CurrentConnectionConfig.ConfigId.ToString());
        }
        // A missing role is rejected with D5000.
        var role = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D5000);
        var dataScope = request.DataScope;
        // Non-super-admins cannot grant the All scope. For UserDefine, every requested
        // organization must be one of their own.
        if (!_userManager.SuperAdmin)
        {
            if (dataScope == (int)DataScope.All) throw Oops.Oh(ErrorCode.D5014);
            if (dataScope == (int)DataScope.UserDefine)
            {
                var grantOrgIdList = request.OrgIds;
                // If OrgIds is empty, the ownership check is skipped entirely.
                if (grantOrgIdList.HasVal())
                {
                    var orgIdList = await _organizationService.GetUserOrgIdsAsync(cancellationToken);
                    if (orgIdList.IsEmpty())
                    {
                        throw Oops.Oh(ErrorCode.D5014);
                    }
                    // Checks that every requested id is among the caller's organizations. With
                    // caller orgs {10, 11} and a request for {10, 12}, 12 is missing and D5014 is
                    // thrown.
                    var isExistAll = grantOrgIdList.All(u => orgIdList.Any(c => c == u));
                    if (!isExistAll)
                    {
                        throw Oops.Oh(ErrorCode.D5014);
                    }
                }
            }
        }
        role.DataScope = (DataScope)dataScope;
        // Only the DataScope column is written. The organization links are replaced only if that
        // update affected a row.
        var result = await _repository.AsUpdateable(role).UpdateColumns(u => new { u.DataScope }).ExecuteCommandAsync(cancellationToken) > 0;
        if (result) result = await _roleOrganizationService.GrantRoleOrganizationAsync(request, cancellationToken);
        return result;
    }

    /// <summary>
    /// 根据角色Id获取菜单Id集合
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("根据角色Id获取菜单Id集合")]
    public async Task<IEnumerable<long>> GetOwnMenusAsync([FromQuery] GetRoleRequest request, CancellationToken cancellationToken = default)
    {
        // The role id is wrapped in a one-item list because the role-menu lookup takes a list of
        // role ids.
        return await _roleMenuService.GetRoleMenuIdsAsync(new List<long> { request.Id }, cancellationToken);
    }

    /// <summary>
    /// 根据角色Id获取机构Id集合
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("根据角色Id获取机构Id集合")]
    public async Task<IEnumerable<long>> GetOwnOrgList([FromQuery] GetRoleRequest request, CancellationToken cancellationToken = default)
    {
        // The role id is wrapped in a one-item list for the same reason, this time for the
        // role-organization lookup.
        return await _roleOrganizationService.GetRoleOrgIdsAsync(new List<long> { request.Id }, cancellationToken);
    }

    /// <summary>
    /// 设置角色状态
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置角色状态")]
    public async Task<bool> SetStatus(GetRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Status values not defined in BaseStatus are rejected with D5020.
        if (!Enum.IsDefined(typeof(BaseStatus), request.Status))
        {
            throw Oops.Oh(ErrorCode.D5020);
        }
        // Only the Status column of the matching row is set. The result is false when no row has
        // that Id.
        return await _repository.AsUpdateable().SetColumns(u => u.Status == request.Status).Where(u => u.Id == request.Id).ExecuteCommandAsync(cancellationToken) > 0;
    }

}
