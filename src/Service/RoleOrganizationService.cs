using System.Threading;
using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Furion.DependencyInjection;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 角色机构服务实现
/// </summary>
/// <param name="repository">角色机构SqlSugar仓库</param>
public class RoleOrganizationService(
    ISqlSugarRepository<RoleOrganization> repository) : ITransient, IPrivateDependency
{
    private readonly ISqlSugarRepository<RoleOrganization> _repository = repository;

    /// <summary>
    /// 授权角色机构
    /// </summary>
    /// <param name="request">授权请求参数</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作结果</returns>
    public async Task<bool> GrantRoleOrganizationAsync(GrantRoleOrganizationRequest request, CancellationToken token = default)
    {
        // 先删除角色现有机构授权
        var result = await _repository.DeleteAsync(u => u.RoleId == request.Id, token);

        // New rows are added only when the delete reported success and DataScope is UserDefine.
        // Any other scope just clears the role's organizations.
        if (result && request.DataScope == (int)DataScope.UserDefine) // 勾选自定义数据范围才批量添加
        {
            // 创建新的机构授权记录
            var roleOrgs = request.OrgIds.Select(u => new RoleOrganization()
            {
                RoleId = request.Id,  // 角色ID
                OrgId = u                                 // 机构ID
            });

            // 批量插入
            result &= await _repository.InsertAsync(roleOrgs, token);
        }

        // This is true only when the delete succeeded and, for a UserDefine scope, the insert
        // succeeded as well.
        return result;
    }

    /// <summary>
    /// 获取角色机构ID列表
    /// </summary>
    /// <param name="roleIds">角色ID集合</param>
    /// <param name="token">取消令牌</param>
    /// <returns>机构ID列表</returns>
    public async Task<IEnumerable<long>> GetRoleOrgIdsAsync(IEnumerable<long> roleIds, CancellationToken token = default)
    {
        // Organization IDs shared by several of the given roles appear once per role.
        return await _repository.AsQueryable()
            .Where(u => roleIds.Contains(u.RoleId))  // 筛选指定角色
            .Select(u => u.OrgId)                    // 投影机构ID
            .ToListAsync(token);                     // 异步执行
    }

    /// <summary>
    /// 删除角色-机构信息
    /// </summary>
    /// <param name="orgIds">机构Id集</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作是否成功</returns>
    public async Task<bool> DeleteRoleOrgByOrgIdsAsync(IEnumerable<long> orgIds, CancellationToken token = default)
    {
        // This removes the rows for these organizations from every role.
        return await _repository.DeleteAsync(u => orgIds.Contains(u.OrgId), token);
    }

    /// <summary>
    /// 删除角色-机构关系表
    /// </summary>
    /// <param name="roleId">角色Id</param>
    /// <param name="token">取消令牌</param>
    /// <returns>操作是否成功</returns>
    public Task<bool> DeleteRoleOrgByRoleIdAsync(long roleId, CancellationToken token = default)
    {
        // This clears every organization grant of the role; there is no cache to clear.
        return _repository.DeleteAsync(u => u.RoleId == roleId, token);
    }
}
