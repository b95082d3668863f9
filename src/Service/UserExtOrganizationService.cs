/*
 * Keeps the rows that attach a user to extra organizations and positions, and clears a per-user
 * cache when they change. Reads filter the repository by user, organization or position, and
 * GetUserRoleIdsAsync joins the rows to PositionRole to get role ids. Deletes, inserts and updates
 * of these rows clear the keys under "sys_user_button:" plus the affected user id. SyncAsync sends
 * each sync request to the private DeleteAsync, UpdateAsync or AddAsync. For a request marked
 * IsDirect, the last two call SetDirectAsync, which writes the user's main organization fields on
 * the User table and adds or changes no row here.
 */
namespace Rendanix.UserCenter.Service;

/// <summary>
/// 用户扩展机构
/// </summary>
public class UserExtOrganizationService: IUserExtOrganizationService
{
    private readonly ISqlSugarRepository<UserExtOrganization> _repository;
    private readonly ICacheService                            _cacheService;
    /// <summary>
    /// Used only by SetDirectAsync, which resolves the User repository from it when it runs.
    /// </summary>
    private readonly IServiceProvider                         _serviceProvider;

    public UserExtOrganizationService(IServiceProvider serviceProvider, ISqlSugarRepository<UserExtOrganization> repository, ICacheService cacheService)
    {
        _serviceProvider = serviceProvider;
        _repository      = repository;
        _cacheService    = cacheService;
    }

    /// <summary>
    /// 根据用户Id获取用户扩展机构
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<IEnumerable<Model.UserExtOrganization>> GetUserExtOrgsAsync(long userId, CancellationToken token = default)
    {
        // Projects the entity rows straight into the model type. A user with no rows gets an empty
        // list.
        return await _repository.AsQueryable()
                                .Where(u => u.UserId == userId)
                                .Select<Model.UserExtOrganization>()
                                .ToListAsync(token);
    }

    /// <summary>
    /// 根据用户Id更新用户扩展机构
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="extOrgs"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<bool> UpdateUserExtOrgAsync(long userId, IEnumerable<Model.UserExtOrganization> extOrgs, CancellationToken cancellationToken = default)
    {
        // Replaces the user's whole set by deleting first and then inserting. If the delete
        // reports false, nothing is inserted and false is returned. With an empty extOrgs the
        // delete result is returned as it is.
        var result = await DeleteUserExtOrgByUserIdAsync(userId, cancellationToken);
        if (extOrgs.IsEmpty() || !result)
        {
            return result;
        }

        var list = extOrgs.Select(x => x.Adapt<UserExtOrganization>()).ToList();
        // Overwrites each item's UserId with the parameter, so every inserted row belongs to this
        // user whatever the input carried.
        list.ForEach(u => u.UserId = userId);
        result = await _repository.InsertAsync(list, cancellationToken);
        if (result)
        {
            // Clears both the keys that begin with this user's prefix and the exact key. The
            // delete above has already done this once, and this repeats it after the new rows
            // exist.
            _cacheService.RemoveByPrefixKey("sys_user_button:" + userId);
            _cacheService.Remove("sys_user_button:" + userId);
        }

        return result;
    }

    /// <summary>
    /// 根据机构Id删除用户扩展机构
    /// </summary>
    /// <param name="orgIds"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<bool> DeleteUserExtOrgByOrgIdsAsync(IEnumerable<long> orgIds, CancellationToken token = default)
    {
        // The owning user ids are read before the delete, because the rows are gone afterwards and
        // the users whose cache must be cleared could not be found. A user linked to several of
        // the organizations appears more than once, and the cache is just cleared again.
        var userIds = await _repository.AsQueryable()
                                       .Where(u => orgIds.Contains(u.OrgId))
                                       .Select<long>(u => u.UserId)
                                       .ToListAsync(token);
        var result = await _repository.DeleteAsync(u => orgIds.Contains(u.OrgId), token);
        if (result)
        {
            foreach (var userId in userIds)
            {
                _cacheService.RemoveByPrefixKey("sys_user_button:" + userId);
                _cacheService.Remove("sys_user_button:" + userId);
            }
        }

        return result;
    }

    /// <summary>
    /// 根据用户Id删除用户扩展机构
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<bool> DeleteUserExtOrgByUserIdAsync(long userId, CancellationToken token = default)
    {
        // Removes every row of the user, and clears the cache only when the repository reports a
        // successful delete.
        var result = await _repository.DeleteAsync(u => u.UserId == userId, token);

        if (result)
        {
            _cacheService.RemoveByPrefixKey("sys_user_button:" + userId);
            _cacheService.Remove("sys_user_button:" + userId);
        }

        return result;
    }

    /// <summary>
    /// 根据机构Id判断是否有用户使用
    /// </summary>
    /// <param name="orgId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public Task<bool> HasUserOrgAsync(long orgId, CancellationToken token = default)
    {
        // True as soon as at least one row references the organization, whichever user or position
        // it belongs to.
        return _repository.IsAnyAsync(u => u.OrgId == orgId, token);
    }

    /// <summary>
    /// 根据岗位Id判断是否有用户使用
    /// </summary>
    /// <param name="positionId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public Task<bool> HasUserPositionAsync(long positionId, CancellationToken token = default)
    {
        // The same check as HasUserOrgAsync, but on the position column.
        return _repository.IsAnyAsync(u => u.PositionId == positionId, token);
    }

    /// <summary>
    /// 根据用户Id获取用户角色集合
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="token"></param>
    /// <returns></returns>
    public async Task<IEnumerable<long>> GetUserRoleIdsAsync(long userId, CancellationToken token = default)
    {
        // A role is matched only when both OrgId and PositionId agree. No distinct is applied, so
        // a role reached through several rows is returned more than once.
        return await _repository.AsQueryable()
                                .LeftJoin<PositionRole>((ieo, pr) => ieo.OrgId == pr.OrgId && ieo.PositionId == pr.PositionId)
                                .Where(ieo => ieo.UserId == userId)
                                .Select((ieo, pr) => pr.RoleId)
                                .ToListAsync(token);
    }

    /// <summary>
    /// 同步系统用户扩展机构
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步系统用户扩展机构")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetUserExtOrganizationRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure. It stays a failure when the request is not a delete with a positive
        // BusinessId and carries no Data.
        SyncResult? result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // A delete needs both the flag and a positive BusinessId. A flagged delete without one
        // falls through to the Data branch below.
        if (request is {IsDeleted: true, BusinessId: > 0})
        {
            var deleteRequest = new DeleteUserExtOrganizationRequest {Id = request.BusinessId};
            // The Data fields give DeleteAsync a second match by organization, position and user,
            // used when no row matches by id. DeleteAsync throws instead of returning false, so a
            // failed delete leaves this method through an exception.
            if (request.Data.HasVal())
            {
                deleteRequest.OrgId      = request.Data.OrgId;
                deleteRequest.PositionId = request.Data.PositionId;
                deleteRequest.UserId     = request.Data.UserId;
            }

            result = await DeleteAsync(deleteRequest, cancellationToken)
                         ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                         : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId wins over any id carried in Data.
                request.Data.Id = request.BusinessId;
            }

            // A row that already exists for the same organization and user, whatever its position,
            // takes over the id. For example, Data {OrgId 5, UserId 7, Id 0} with an existing row
            // 42 for org 5 and user 7 becomes an update of row 42.
            if (request.Data.OrgId > 0 && request.Data.UserId > 0 &&
                await _repository.IsAnyAsync(x => x.OrgId == request.Data.OrgId && x.UserId == request.Data.UserId))
            {
                request.Data.Id = await _repository.AsQueryable()
                                                   .Where(x => x.OrgId == request.Data.OrgId && x.UserId == request.Data.UserId)
                                                   .Select(x => x.Id)
                                                   .FirstAsync(cancellationToken);
            }

            if (request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
            {
                // Records the row id that was actually updated, so the published result refers to
                // it.
                request.BusinessId = request.Data.Id;
                result             = await UpdateAsync(request.Data, cancellationToken)
                                         ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                                         : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                // With IsDirect set, AddAsync returns id 0. BusinessId then becomes 0 even though
                // the User table was written.
                var (isOk, id) = await AddAsync(request.Data, cancellationToken);
                if (isOk)
                {
                    request.BusinessId = id;
                }

                result = isOk
                             ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                             : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // Only a success with a ResultEventId is published. A successful sync with no event id
        // still returns false.
        if (result is {SyncStatus: SyncStatus.Success} && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// 删除
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> DeleteAsync(DeleteUserExtOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        // A null request is rejected with D3000.
        if (request==null)
        {
            throw Oops.Oh(ErrorCode.D3000);
        }

        // Looks up the owning user first, since the cache key needs it. The delete by id is tried
        // only when this lookup gives a positive user id.
        var userId = request.Id > 0
                         ? await _repository.AsQueryable().Where(x => x.Id == request.Id).Select(x => x.UserId).FirstAsync(cancellationToken)
                         : 0;

        var result = false;
        if (!result && userId > 0)
        {
            result = await _repository.DeleteAsync(x => x.Id == request.Id);
        }

        // Fallback used when the delete by id did not happen or removed nothing. All three of
        // organization, position and user must be positive, and the user id for the cache key
        // switches to request.UserId.
        if (!result && request.OrgId > 0 && request.PositionId > 0 && request.UserId > 0)
        {
            userId = request.UserId;
            result = await _repository.DeleteAsync(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId && x.UserId == request.UserId);
        }

        if (result)
        {
            _cacheService.RemoveByPrefixKey("sys_user_button:" + userId);
            _cacheService.Remove("sys_user_button:" + userId);
            return result;
        }

        // Reached when neither match removed a row. A caller never gets false, only this D2006
        // error.
        throw Oops.Oh(ErrorCode.D2006);
    }

    /// <summary>
    /// 增加
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool IsSuccess, long Id)> AddAsync(SetUserExtOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D3000);
        }

        // Rejects an exact duplicate of organization, position and user with E9004 before anything
        // is written.
        if (await _repository.IsAnyAsync(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId && x.UserId == request.UserId, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.E9004);
        }

        if (request.IsDirect)
        {
            // Writes the user's main organization fields and returns id 0. No row is inserted here
            // and no cache is cleared.
            return (await SetDirectAsync(request, cancellationToken), 0);
        }

        var  entity = request.Adapt<UserExtOrganization>();
        bool result = false;
        if (entity.HasVal())
        {
            if (await _repository.InsertAsync(entity, cancellationToken))
            {
                // Counts as success only when the insert succeeded and the entity then holds a
                // positive Id.
                result = entity.Id > 0;
            }
        }

        if (result)
        {
            _cacheService.RemoveByPrefixKey("sys_user_button:" + request.UserId);
            _cacheService.Remove("sys_user_button:" + request.UserId);
        }

        return (result, result ? entity.Id : 0);
    }

    /// <summary>
    /// 更新
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetUserExtOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.D3000);
        }

        // Looks for the same organization, position and user triple on any other row. The row's
        // own id is left out, so saving it unchanged does not conflict.
        if (await _repository.IsAnyAsync(x => x.OrgId == request.OrgId && x.PositionId == request.PositionId && x.UserId == request.UserId && x.Id != request.Id,
                                         cancellationToken))
        {
            throw Oops.Oh(ErrorCode.E9004);
        }

        if (request.IsDirect)
        {
            return await SetDirectAsync(request, cancellationToken);
        }

        var  entity = request.Adapt<UserExtOrganization>();
        bool result = false;
        if (entity.HasVal())
        {
            // Null columns of the mapped entity are left out of the update, so fields the request
            // leaves null keep their stored values. It succeeds when at least one row is affected.
            result = await _repository.AsUpdateable(entity)
                                      .IgnoreColumns(ignoreAllNullColumns: true)
                                      .ExecuteCommandAsync(cancellationToken) > 0;
        }

        if (result)
        {
            _cacheService.RemoveByPrefixKey("sys_user_button:" + request.UserId);
            _cacheService.Remove("sys_user_button:" + request.UserId);
        }

        return result;
    }

    /// <summary>
    /// 设为主
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> SetDirectAsync(SetUserExtOrganizationRequest request, CancellationToken cancellationToken = default)
    {
        var userRepository = _serviceProvider.GetRequiredService<ISqlSugarRepository<User>>();
        // Inside SetColumns, "==" is SqlSugar's assignment syntax. The five columns are set on the
        // single User row whose Id equals request.UserId, and the result tells whether any row
        // changed.
        return await userRepository.AsUpdateable()
                                         .SetColumns(it => it.OrgId == request.OrgId)
                                         .SetColumns(it => it.PositionId == request.PositionId)
                                         .SetColumns(it => it.JobNum == request.JobNum)
                                         .SetColumns(it => it.PositionLevel == request.PositionLevel)
                                         .SetColumns(it => it.JoinDate == request.JoinDate)
                                         .Where(it => it.Id == request.UserId)
                                         .ExecuteCommandHasChangeAsync(cancellationToken);
    }
}
