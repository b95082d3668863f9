/*
 * Maintains the role-to-menu link table: it returns menu IDs for a set of roles, replaces a role's
 * grants wholesale, and removes links by menu or by role. Granting deletes first, then inserts,
 * and on success drops cached entries under the button-permission key prefix so stale cached
 * permissions are not served.
 */
using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Furion.DependencyInjection;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 角色菜单服务实现
/// </summary>
/// <param name="repository">角色菜单SqlSugar仓库</param>
/// <param name="cacheService">缓存服务</param>
public class RoleMenuService(
    ISqlSugarRepository<RoleMenu> repository,
    ICacheService cacheService) : ITransient, IPrivateDependency
{
    private readonly ISqlSugarRepository<RoleMenu> _repository = repository;
    private readonly ICacheService _cacheService = cacheService;

    /// <summary>
    /// 获取角色菜单ID列表
    /// </summary>
    /// <param name="roleIds">角色ID集合</param>
    /// <param name="token">取消令牌</param>
    /// <returns>菜单ID列表</returns>
    public async Task<IEnumerable<long>> GetRoleMenuIdsAsync(IEnumerable<long> roleIds, CancellationToken token = default)
    {
        // Roles that share a menu each contribute a row, so the returned IDs can contain
        // duplicates.
        return await _repository.AsQueryable()
            .Where(u => roleIds.Contains(u.RoleId))  // 筛选指定角色
            .Select(u => u.MenuId)                   // 投影菜单ID
            .ToListAsync(token);                     // 异步执行
    }

    /// <summary>
    /// 授权角色菜单
    /// </summary>
    /// <param name="request">授权请求参数</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作结果</returns>
    public async Task<bool> GrantRoleMenuAsync(GrantRoleMenuRequest request, CancellationToken token = default)
    {
        // 先删除角色现有菜单授权
        await _repository.DeleteAsync(u => u.RoleId == request.Id, token);

        // 创建新的菜单授权记录
        var menus = request.MenuIds.Select(u => new RoleMenu()
        {
            RoleId = request.Id,      // 角色ID
            MenuId = u                            // 菜单ID
        }).ToList();

        // 批量插入授权记录；没有菜单时只清空授权
        var result = menus.Count == 0 || await _repository.InsertAsync(menus, token);// 批量插入授权记录

        // 清除按钮权限缓存
        if (result)
        {
            // The delete result is not checked, so a role with no existing rows still receives its
            // new grants; an empty MenuIds list counts as success and still clears the cache.
            _cacheService.RemoveByPrefixKey("sys_user_button:");
        }

        return result;
    }

    /// <summary>
    /// 删除菜单-角色信息
    /// </summary>
    /// <param name="menuIds">菜单Id集</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作是否成功</returns>
    public async Task<bool> DeleteRoleMenuByMenuIdsAsync(IEnumerable<long> menuIds, CancellationToken token = default)
    {
        // Removes the links of every role that references any of the given menus.
        return await _repository.DeleteAsync(u => menuIds.Contains(u.MenuId), token);
    }

    /// <summary>
    /// 删除菜单-角色信息
    /// </summary>
    /// <param name="roleId">角色Id</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作是否成功</returns>
    public async Task<bool> DeleteRoleMenuByRoleIdAsync(long roleId, CancellationToken token = default)
    {
        // Removes all menu links of one role and, unlike the grant method, leaves the cache
        // untouched.
        return await _repository.DeleteAsync(u => u.RoleId == roleId, token);
    }
}
