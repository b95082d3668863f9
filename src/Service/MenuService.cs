/*
 * Serves the current user's menu trees and button permission codes, and adds, updates and deletes
 * menus. Menus a non-super-admin may see are the union of menus granted to their user roles and to
 * the roles of the current organization's positions. An optional "AppType" request header picks a
 * System-type menu by name, which then acts as the root and filter for the login tree. Button
 * permission lists are cached, and each successful add and delete, and every update, clears all
 * cache entries under the "sys_user_button:" prefix.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 菜单应用服务
/// </summary>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 450)]
public class MenuService : IDynamicApiController, IMenuService, ITransient
{
    /// <summary>
    /// The three role services resolve which menu ids the current user is granted; the cache holds
    /// button permission lists.
    /// </summary>
    private readonly IUserManager _userManager;
    private readonly ISqlSugarRepository<Menu> _repository;
    private readonly RoleMenuService _roleMenuService;
    private readonly UserRoleService _userRoleService;
    private readonly PositionRoleService _positionRoleService;
    
    private readonly ICacheService _cacheService;

    /// <summary>
    /// Initializes a new instance of the <see cref="MenuService"/> class.
    /// </summary>
    public MenuService(IUserManager userManager,
        ISqlSugarRepository<Menu> repository,
        RoleMenuService roleMenuService,
        UserRoleService userRoleService,
        PositionRoleService positionRoleService,
        ICacheService cacheService)
    {
        _userManager = userManager;
        _repository = repository;
        _roleMenuService = roleMenuService;
        _userRoleService = userRoleService;
        _positionRoleService = positionRoleService;
        _cacheService = cacheService;
    }

    #region 获取登录的菜单

    /// <inheritdoc />
    [DisplayName("获取登录菜单树")]
    public async Task<IEnumerable<MenuResponse>> GetLoginMenuTreeAsync(CancellationToken cancellationToken = default)
    {
        // Zero means no app scoping, and it is also the root ParentId passed to ToTreeAsync, so
        // without a header the tree starts at top-level menus.
        long appId = 0;
        var appType = AppType;
        if (appType.HasVal())
        {
            // The existence check matches the name case-insensitively only; the lookup also
            // requires System type. For example, header "admin" matching a System menu named
            // "Admin" with Id 12 makes 12 both the AppId filter and the tree root.
            if (await _repository.IsAnyAsync(x=>string.Equals(x.Name, appType, StringComparison.OrdinalIgnoreCase),cancellationToken))
            {
                appId = await _repository.AsQueryable()
                    .Where(x => string.Equals(x.Name, appType, StringComparison.OrdinalIgnoreCase))
                    .Where(x => x.Type == MenuType.System)
                    .Select(x => x.Id).FirstAsync(cancellationToken);
            }
        }

        List<Menu> menuTree;
        // Super admins get every enabled menu except buttons, with no role filtering.
        if (_userManager.SuperAdmin)
        {
            var query = _repository.AsQueryable()
                .WhereIF(appId > 0, u => u.AppId == appId)
                .Where(u => u.Type != MenuType.BackstageButton)
                .Where(u => u.Status == CommonStatus.ENABLE)
                .OrderBy(u => new { u.OrderNo, u.Id });

            menuTree = await query.ToTreeAsync(u => u.Children, u => u.ParentId, appId);
        }
        else
        {
            // Non-admins are limited to the menu ids their roles grant.
            var menuIdList = await GetMenuIdsAsync(default);
            var query = _repository.AsQueryable()
                .WhereIF(appId > 0, u => u.AppId == appId)
                .Where(u => u.Status == CommonStatus.ENABLE).OrderBy(u => new { u.OrderNo, u.Id });
            // The granted ids act as the allowed node set for the tree. Buttons are not filtered
            // in the query, so they are stripped afterwards.
            menuTree = await query.ToTreeAsync(u => u.Children, u => u.ParentId, appId, menuIdList.Select(d=>(object)d).ToArray());
            menuTree = DeleteBtnFromMenuTree(menuTree).ToList();
        }
        return menuTree.Adapt<List<MenuResponse>>();
    }

    /// <summary>
    /// 删除菜单按钮
    /// </summary>
    private IEnumerable<Menu> DeleteBtnFromMenuTree(IEnumerable<Menu> menus)
    {
        // A leaf's null Children becomes an empty list, so every kept node ends with non-null
        // Children.
        if (menus == null)
            return Array.Empty<Menu>();

        var list = new List<Menu>();
        foreach (var u in menus)
        {
            // Skipping a button also drops everything beneath it.
            if (u.Type == MenuType.BackstageButton)
                continue;
            u.Children = DeleteBtnFromMenuTree(u.Children?.ToList()).ToList();
            list.Add(u);
        }

        return list;
    }

    #endregion

    #region 获取菜单列表

    /// <summary>
    /// 获取菜单列表
    /// </summary>
    /// <returns></returns>
    [AllowAnonymous]
    [DisplayName("获取菜单列表")]
    public async Task<IEnumerable<Model.Menu>> GetListAsync([FromQuery] GetMenuRequest request,CancellationToken cancellationToken=default)
    {
        var superAdmin = _userManager.SuperAdmin;
        // A non-admin with no roles ends up with an empty id list.
        var menuIdList = superAdmin ? Array.Empty<long>() : (await GetMenuIdsAsync(cancellationToken) ?? Array.Empty<long>());
        // A title search or a positive Type switches to a flat filtered list instead of a tree.
        if (!string.IsNullOrWhiteSpace(request.Title) || request.Type.HasValue && request.Type.Value > 0)
        {
            // No Status filter is applied here, so disabled menus are listed too.
            var list = await _repository.AsQueryable()
                .WhereIF(!string.IsNullOrWhiteSpace(request.Title), u => u.Title.Contains(request.Title))
                .WhereIF(request.Type.HasValue && request.Type.Value > 0, u => u.Type == request.Type)
                .WhereIF(!superAdmin, u =>menuIdList.Contains(u.Id)).OrderBy(u => u.OrderNo)
                .ToListAsync(cancellationToken);
            return list.Adapt<IEnumerable<Model.Menu>>();
        }

        if (superAdmin)
        {
            var query = _repository.AsQueryable()
                .OrderBy(u => u.OrderNo);
            // Super admins get the full tree from root 0, including disabled menus and buttons.
            var menuTree = await query.ToTreeAsync(u => u.Children, u => u.ParentId, 0);
            return menuTree.Adapt<IEnumerable<Model.Menu>>();
        }
        else
        {
            // A non-admin with no granted menus gets an empty result without querying.
            if (!menuIdList.Any())
            {
                return Array.Empty<Model.Menu>();
            }

            var query = _repository.AsQueryable()
                .OrderBy(u => u.OrderNo);

            var menuTree = await query.ToTreeAsync(u => u.Children, u => u.ParentId, 0,
               menuIdList.Select(d=>(object)d).ToArray());
            return menuTree.Adapt<IEnumerable<Model.Menu>>();
        }
    }

    #endregion

    #region 增加菜单

    /// <summary>
    /// 增加菜单
    /// </summary>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Add")]
    [HttpPost]
    [DisplayName("增加菜单")]
    public async Task<bool> AddMenuAsync(AddMenuRequest request,CancellationToken cancellationToken=default)
    {
        // Non-button menus must have a Title unused by any menu; buttons must have a Permission
        // unused by any menu.
        var isExist = request.Type != MenuType.BackstageButton
            ? await _repository.IsAnyAsync(u => u.Title == request.Title,cancellationToken)
            : await _repository.IsAnyAsync(u => u.Permission == request.Permission,cancellationToken);
        if (isExist)
        {
            throw Oops.Oh(ErrorCode.D6003);
        }

        // Name is optional, but when given it must be unique across all menus.
        if (!string.IsNullOrWhiteSpace(request.Name))
        {
            var isNameExist = await _repository.IsAnyAsync(u => u.Name == request.Name,cancellationToken);
            if (isNameExist)
            {
                throw Oops.Oh(ErrorCode.D6005);
            }
        }
        Menu parent=null;
        // ParentId 0 means a top-level menu with no parent lookup.
        if (request.ParentId != 0)
        {
            parent = await _repository.GetByIdAsync(request.ParentId,cancellationToken);
            // Buttons cannot have children.
            if (parent.Type == MenuType.BackstageButton)
            {
                throw Oops.Oh(ErrorCode.D6006);
            }
        }
        var menu = request.Adapt<Menu>();
        // Normalizes the entity in place and may throw, so it runs before any write.
        CheckMenuParam(menu);
        if (parent is not null)
        {
            // AppId is inherited from the parent: a System parent with Id 5 gives AppId 5, and an
            // ordinary parent whose AppId is 5 also gives 5. Top-level menus keep the AppId mapped
            // from the request.
            menu.AppId= parent.Type == MenuType.System ? parent.Id : parent.AppId;
        }

        var result =await _repository.InsertAsync(menu,cancellationToken);
        // The cache is cleared only when the insert reports success.
        if (result)
        {
            DeleteMenuCache();
        }
        return result;
    }
    #endregion

    #region 更新菜单

    /// <summary>
    /// 更新菜单
    /// </summary>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Update")]
    [HttpPost]
    [DisplayName("更新菜单")]
    public async Task UpdateMenuAsync(UpdateMenuRequest request,CancellationToken cancellationToken=default)
    {
       
        // A menu may not be its own parent.
        if (request.Id == request.ParentId)
        {
            throw Oops.Oh(ErrorCode.D6004);
        }

        // Unlike add, a duplicate must also match the Type, and the menu being updated is
        // excluded.
        var isExist = request.Type != MenuType.BackstageButton
            ? await _repository.IsAnyAsync(u => u.Title == request.Title && u.Type == request.Type && u.Id != request.Id,cancellationToken)
            : await _repository.IsAnyAsync(u => u.Permission == request.Permission && u.Type == request.Type && u.Id != request.Id,cancellationToken);
        if (isExist)
        {
            throw Oops.Oh(ErrorCode.D6003);
        }

        if (!string.IsNullOrWhiteSpace(request.Name))
        {
            var isNameExist = await _repository.IsAnyAsync(u => u.Id != request.Id && u.Name == request.Name,cancellationToken);
            if (isNameExist)
            {
                throw Oops.Oh(ErrorCode.D6005);
            }
        }

        Menu parent=null;
        if (request.ParentId != 0)
        {
           parent = await _repository.GetByIdAsync(request.ParentId,cancellationToken);
            if (parent.Type == MenuType.BackstageButton)
            {
                throw Oops.Oh(ErrorCode.D6006);
            }
        }

        var menu = request.Adapt<Menu>();
        CheckMenuParam(menu);
        if (parent is not null)
        {
            menu.AppId= parent.Type == MenuType.System ? parent.Id : parent.AppId;
        }
        // The whole mapped entity is written by its primary key, so every column takes the
        // request's value.
        await _repository.AsUpdateable(menu).ExecuteCommandAsync(cancellationToken);
        // The cache is cleared whether or not any row changed.
        DeleteMenuCache();
    }

    #endregion

    #region 删除菜单

    /// <summary>
    /// 删除菜单
    /// </summary>
    /// <returns></returns>
    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpPost]
    [DisplayName("删除菜单")]
    public async Task<bool> DeleteMenuAsync(DeleteRequest request,CancellationToken cancellationToken=default)
    {
        // The final true includes the requested menu itself, so the id list covers it and its
        // whole subtree.
        var menuTreeList = await _repository.AsQueryable().ToChildListAsync(u => u.ParentId, request.Id, true);
        var menuIdList = menuTreeList.Select(u => u.Id).ToList();
        var result = await _repository.DeleteAsync(u => menuIdList.Contains(u.Id));

        // Role-to-menu links are removed only after the menu delete reports success; otherwise
        // false is returned.
        if (result) result = await _roleMenuService.DeleteRoleMenuByMenuIdsAsync(menuIdList,cancellationToken);
        if (result)
        {
            DeleteMenuCache();
        }
        return result;
    }

    #endregion

    #region 校验菜单参数

    /// <summary>
    /// Buttons have their navigation fields reset and must carry a permission containing ':', such
    /// as "user:add". Any other menu type has its permission cleared.
    /// </summary>
    private static void CheckMenuParam(Menu menu)
    {
        
        var permission = menu.Permission;
        //按钮
        if (menu.Type == MenuType.BackstageButton)
        {
            menu.Name = string.Empty;
            menu.Path= string.Empty;
            menu.Component=string.Empty;
            menu.Icon=string.Empty;
            menu.Redirect=string.Empty;
            menu.OutLink=string.Empty;
            menu.IsHide = false;
            menu.IsKeepAlive =true;
            menu.IsAffix = false;
            menu.IsIframe = false;
            if (string.IsNullOrWhiteSpace(permission))
            {
                throw Oops.Oh(ErrorCode.D6009);
            }
            if (!permission.Contains(':'))
            {
                throw Oops.Oh(ErrorCode.D6010);
            }
        }
        else
        {
            menu.Permission=string.Empty;
        }
    }

    #endregion

    #region 获取按钮权限集合

    /// <summary>
    /// 获取按钮权限集合
    /// </summary>
    /// <returns></returns>
    [DisplayName("获取按钮权限集合")]
    public async Task<IEnumerable<string>> GetOwnBtnPermsAsync(CancellationToken cancellationToken=default)
    {
        var userId = _userManager.UserId;
        var appType = AppType;
        // The key is per user and per app header value, so the same user can hold different cached
        // lists per app.
        var cacheKey = CacheConst.GetKeyUserButton(userId, appType);
        var permissions = _cacheService.Get<List<string>>(cacheKey);
        if (permissions is null)
        {
            // Super admins skip the role lookup entirely.
            var menuIds =_userManager.SuperAdmin?Array.Empty<long>():await GetMenuIdsAsync(cancellationToken);
           
            
            
            // With a super admin and no ids, the id filter is off, so every button's permission is
            // returned. A non-admin with no granted ids gets an empty list.
            permissions = menuIds.Count() > 0 || _userManager.SuperAdmin
                ? await _repository.AsQueryable()
                    .Where(u => u.Type == MenuType.BackstageButton)
                    .WhereIF(menuIds.Count() > 0, u => menuIds.Contains(u.Id))
                    .Select(u => string.IsNullOrWhiteSpace(u.Permission) ? string.Empty : u.Permission.Trim())
                    .ToListAsync(cancellationToken)
                : new List<string>();
            // Kept for seven days. An empty list is cached too, so it is returned until the entry
            // expires or is removed.
            _cacheService.Set(cacheKey, permissions, TimeSpan.FromDays(7));
        }
        return permissions;
    }
    /// <summary>
    /// Not exposed as an endpoint; returns every button's permission code regardless of user.
    /// </summary>
    [NonAction]
    public async Task<IEnumerable<string>> GetAllBtnPermsAsync(CancellationToken token=default)
    {
        const string prefixKey = "sys_user_button:";
        // This key lies under the prefix DeleteMenuCache removes, so menu changes force a reload.
        var cacheKey = $"{prefixKey}0";
//从缓存获取用户按钮编码列表
        var permissions = _cacheService.Get<List<string>>(cacheKey);
        // An empty cached list is treated as a miss and re-queried, unlike GetOwnBtnPermsAsync.
        if (permissions==null||permissions.Count==0)
        {
            permissions = await _repository.AsQueryable()
                .Where(u => u.Type == MenuType.BackstageButton).Select(u =>
                    string.IsNullOrWhiteSpace(u.Permission) ? string.Empty : u.Permission.Trim()).ToListAsync(token);
            
            // No expiry is given here, so the entry stays until it is removed by prefix.
            _cacheService.Set(cacheKey, permissions);
        }
        return permissions;
        
    }

    /// <summary>
    /// 删除菜单-按钮权限标识缓存
    /// </summary>
    private void DeleteMenuCache()
    {
        _cacheService.RemoveByPrefixKey("sys_user_button:");
    }

    /// <summary>
    /// 获取菜单id集合
    /// </summary>
    private async Task<IEnumerable<long>> GetMenuIdsAsync(CancellationToken token=default)
    {
        // Concat followed by Distinct merges user roles and position roles, counting a shared role
        // once.
        var roleIdList = (await _userRoleService.GetUserRoleIdsAsync(_userManager.UserId,token))
            .Concat(await _positionRoleService.GetCurrentOrgOwnRoleIdsAsync(token)).Distinct();
        // Roles come from both the user and the current organization's positions. With none, an
        // empty list is returned.
        if (!roleIdList.HasVal())
        {
            return Array.Empty<long>();
        }

        return await _roleMenuService.GetRoleMenuIdsAsync(roleIdList,token);
    }

    #endregion

    /// <summary>
    /// The raw "AppType" header value, or an empty string when the header is absent.
    /// </summary>
    private string AppType
    {
        get
        {
            if (App.HttpContext.Request.Headers.TryGetValue("AppType",out var value))
            {
                return value;
            }

            return string.Empty;
        }
    }
}
