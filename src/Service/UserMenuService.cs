/*
 * Stores and reads a user's favourite menus as UserMenu rows, each pairing a user id with a menu
 * id, and exposes them as API endpoints. Adding replaces the user's whole set. Deleting removes
 * the chosen ids or all of them. Reads return either the raw menu ids or the included Menu records
 * mapped to MenuResponse.
 */
namespace Rendanix.UserCenter.Service;

/// <summary>
/// 用户菜单服务
/// </summary>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 445)]
public class UserMenuService : IDynamicApiController, ITransient
{
    private readonly ISqlSugarRepository<UserMenu> _repository;

    public UserMenuService(ISqlSugarRepository<UserMenu> repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// 收藏菜单
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("收藏菜单")]
    [UnitOfWork, ApiDescriptionSettings(Name = "Add"), HttpPost]
    public async Task<bool> AddUserMenuAsync(UserMenuRequest request, CancellationToken cancellationToken = default)
    {
        // The delete runs before the empty check, so a null or empty MenuIds clears all of the
        // user's favourites and returns false.
        await _repository.DeleteAsync(u => u.UserId == request.UserId, cancellationToken);
        if (request.MenuIds == null || request.MenuIds.Count() < 1)
        {
            return false;
        }

        // No distinct is applied, so a menu id sent twice becomes two rows.
        var menus = request.MenuIds
                           .Select(u => new UserMenu {UserId = request.UserId, MenuId = u})
                           .ToList();
        return await _repository.InsertAsync(menus, cancellationToken);
    }

    /// <summary>
    /// 取消收藏菜单
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("取消收藏菜单")]
    [ApiDescriptionSettings(Name = "Delete"), HttpPost]
    public Task<bool> DeleteUserMenuAsync(UserMenuRequest request, CancellationToken cancellationToken = default)
    {
        // Only rows of this user whose MenuId is in the list are removed. Other users' favourites
        // of the same menus stay.
        return _repository.DeleteAsync(u => u.UserId == request.UserId && request.MenuIds.Contains(u.MenuId), cancellationToken);
    }

    /// <summary>
    /// 根据用户Id删除收藏菜单
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="cancellationToken"></param>
    [DisplayName("根据用户Id删除收藏菜单")]
    [ApiDescriptionSettings(Name = "DeleteByUserId"), HttpDelete]
    public Task<bool> DeleteByUserIdAsync(long userId, CancellationToken cancellationToken = default)
    {
        return _repository.DeleteAsync(u => u.UserId == userId, cancellationToken);
    }

    /// <summary>
    /// 根据用户Id获取收藏菜单集合
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("根据用户Id获取收藏菜单集合")]
    public async Task<IEnumerable<MenuResponse>> GetUserMenusAsync(long userId, CancellationToken cancellationToken = default)
    {
        // Includes loads the Menu navigation for each row along with it.
        var userMenus = await _repository.AsQueryable()
                                         .Includes(u => u.Menu)
                                         .Where(u => u.UserId == userId)
                                         .ToListAsync(cancellationToken);

        // Rows whose menu did not load are dropped before mapping, so the result can be shorter
        // than GetUserMenuIdsAsync for the same user.
        return userMenus
               .Where(u => u.Menu != null)
               .Select(u => u.Menu)
               .ToList().Adapt<List<MenuResponse>>();
    }

    /// <summary>
    /// 根据用户Id获取收藏菜单Id集合
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("根据用户Id获取收藏菜单Id集合")]
    public async Task<IEnumerable<long>> GetUserMenuIdsAsync(long userId, CancellationToken cancellationToken = default)
    {
        // Reads the ids straight from the rows without loading menus, so ids whose menu no longer
        // loads are kept here.
        return await _repository.AsQueryable()
                                .Where(u => u.UserId == userId)
                                .Select(u => u.MenuId)
                                .ToListAsync(cancellationToken);
    }
}
