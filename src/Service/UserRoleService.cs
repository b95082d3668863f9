using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Furion.DependencyInjection;
using Mapster;
using System.Linq.Expressions;
namespace Rendanix.UserCenter.Service
{
    public class UserRoleService : ITransient
    {
        private readonly ISqlSugarRepository<UserRole> _repository;
        private readonly ICacheService _cacheService;
        public UserRoleService(ISqlSugarRepository<UserRole> repository,
            ICacheService cacheService
            )
        {
            _repository = repository;
            _cacheService = cacheService;
        }
        public async Task<bool> GrantUserRoleAsync(GrantUserRoleRequest request, CancellationToken token = default)
        {
            var result = await DeleteUserRoleByUserIdAsync(request.UserId, token);
            // With no role ids the call only removes the user's existing links and their cached
            // buttons. A failed delete also returns here, so no new links are inserted.
            if (request.RoleIds.IsEmpty() || !result)
            {
                return result;
            }
            var roles = request.RoleIds.Select(u => new UserRole()
            {
                UserId = request.UserId,
                RoleId = u
            }).ToList();
            // The &= keeps the result false if the insert fails, and the cache is then left alone.
            result&=await _repository.InsertAsync(roles, token);
            if(result)
            {
                // Both the prefixed keys and the exact key are removed, so every cached button
                // entry for this user is cleared.
                _cacheService.RemoveByPrefixKey("sys_user_button:" + request.UserId.ToString());//删除缓存
                _cacheService.Remove("sys_user_button:" + request.UserId.ToString());
            }
            return result;
        }
        public async Task<bool> DeleteUserRoleByRoleIdAsync(long roleId, CancellationToken token = default)
        {
            // The affected user ids are read before the delete, because afterwards no link to this
            // role would be left to find them. They are read in batches of 300, and a linked token
            // is only created when the caller passes one, and disposed afterwards.
            using var linkedTokenSource = token!=default? CancellationTokenSource.CreateLinkedTokenSource(token):null;
            await _repository.AsQueryable().Where(u=>u.RoleId == roleId).Select(u=>u.UserId).ForEachAsync(userId=> {
                _cacheService.RemoveByPrefixKey("sys_user_button:" + userId.ToString());//删除缓存
                _cacheService.Remove("sys_user_button:" + userId.ToString());
            },300,linkedTokenSource);
            return await _repository.DeleteAsync(u => u.RoleId == roleId, token);
        }
        public async Task<bool> DeleteUserRoleByUserIdAsync(long userId, CancellationToken token = default)
        {
            var result = await _repository.DeleteAsync(u => u.UserId == userId, token);
            if(result)
            {
                _cacheService.RemoveByPrefixKey("sys_user_button:" + userId.ToString());//删除缓存
                _cacheService.Remove("sys_user_button:" + userId.ToString());
            }
            return result;
        }
        public async Task<IEnumerable<Role>> GetUserRolesAsync(long userId, CancellationToken token = default)
        {
            var list = await _repository.AsQueryable().Includes(u => u.Role).Where(u => u.UserId == userId).ToListAsync(token);
            // Links whose role did not load are dropped, so the result never holds null.
            return list.Where(u => u.Role != null).Select(u => u.Role).ToList();
        }
        public async Task<IEnumerable<long>> GetUserRoleIdsAsync(long userId, CancellationToken token = default)
        {
            return await _repository.AsQueryable().Where(u => u.UserId == userId).Select(u => u.RoleId).ToListAsync(token);
        }

        public async Task<IEnumerable<long>> GetUserIdsAsync(long roleId, CancellationToken token = default)
        {
            return await _repository.AsQueryable().Where(u => u.RoleId == roleId).Select(u => u.UserId).ToListAsync(token);
        }
    }
}
