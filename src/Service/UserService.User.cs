/*
 * Implements user maintenance and self-service account operations on the user repository. The
 * public add and update endpoints go through private AddAsync and UpdateAsync, and both of those
 * finish in UpdateRoleAndExtOrgAsync, which rewrites role grants and then extended organizations.
 * Methods that act on "the current user" take the id from _userManager.UserId rather than from the
 * request. Deleting, disabling, or changing a user's organization or roles forces that user
 * offline through the online-user service. SyncAsync turns an incoming sync message into a delete,
 * update, or add, and publishes a result event only on success.
 */
using Rendanix.Caching;
using Rendanix.Core;
using Rendanix.DataAccess;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Furion.DataEncryption;
using User = Rendanix.UserCenter.DataEntity.User;

namespace Rendanix.UserCenter.Service;

public partial class UserService
{
    /// <summary>
    /// 获取用户ID列表.
    /// </summary>
    /// <param name="request">用户参数.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>ID列表.</returns>
    [ApiDescriptionSettings(Name = "users")]
    [HttpPost]
    [DisplayName("获取用户ID列表")]
    public virtual async Task<IEnumerable<long>> GetUserIdsAsync(GetUserIdsRequest request, CancellationToken cancellationToken = default)
    {
        // Returns ids of users not flagged deleted, sorted ascending by id; a null request or
        // empty OrgIds/PositionIds leaves those filters off, so every such user can be returned.
        return await _repository.AsQueryable()
            .WhereIF(request != null && request.OrgIds.HasVal(), u => request.OrgIds.Contains(u.OrgId))
            .WhereIF(request != null && request.PositionIds.HasVal(), u => request.PositionIds.Contains(u.PositionId))
            .Where(u => u.IsDeleted == false)
            .OrderBy(u => u.Id)
            .Select(u => u.Id)
            .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 增加用户.
    /// </summary>
    /// <param name="request"><see cref="AddUserRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>用户Id.</returns>
    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Add")]
    [HttpPost]
    [DisplayName("增加用户")]
    public virtual async Task<long> AddUserAsync(AddUserRequest request, CancellationToken cancellationToken = default)
    {
        // The success flag is discarded; id is 0 whenever the insert did not yield a positive id.
        var (_, id) = await AddAsync(request, cancellationToken);
        return id;
    }

    /// <summary>
    /// 更新用户.
    /// </summary>
    /// <param name="request"><see cref="UpdateUserRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Update")]
    [HttpPost]
    [DisplayName("更新用户")]
    public virtual Task<bool> UpdateUserAsync(UpdateUserRequest request, CancellationToken cancellationToken = default)
    {
        // Passes through the private UpdateAsync, including any exception it throws for duplicate
        // or missing accounts.
        return UpdateAsync(request, cancellationToken);
    }

    /// <summary>
    /// Shared by add and update, since UpdateAsync passes its UpdateUserRequest here as an
    /// AddUserRequest. Roles are granted first, and extended organizations are rewritten only when
    /// the grant reports true, so a false from either step makes the method return false.
    /// </summary>
    private async Task<bool> UpdateRoleAndExtOrgAsync(
        AddUserRequest request,
        CancellationToken token = default)
    {
        var isOk = await GrantRoleAsync(new GrantUserRoleRequest
        {
            UserId = request.Id,
            RoleIds = request.RoleIds,
        }, token);

        if (isOk) isOk = await _userExtOrganizationService.UpdateUserExtOrgAsync(request.Id, request.ExtOrgIds, token);

        return isOk;
    }

    /// <summary>
    /// 删除用户.
    /// </summary>
    /// <param name="request"><see cref="DeleteRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [UnitOfWork]
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpPost]
    [DisplayName("删除用户")]
    public virtual async Task<bool> DeleteUserAsync(DeleteRequest request, CancellationToken cancellationToken = default)
    {
        // Throws D1002 when no user has the requested id.
        var user = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D1002);
        // Super admin accounts are refused with D1001 before anything is changed.
        if ((AccountTypeEnum)user.AccountType == AccountTypeEnum.SuperAdmin)
        {
            throw Oops.Oh(ErrorCode.D1001);
        }

        // A user cannot delete their own account; D1004.
        if (user.Id == _userManager.UserId)
        {
            throw Oops.Oh(ErrorCode.D1004);
        }

        // 强制用户下线
        var isOk = await _onlineUserService.ForceOfflineAsync(user.Id, cancellationToken);
        // Each following step runs only if every earlier one returned true: a failed force-offline
        // stops the row delete, and a failed row delete stops role and extended-organization
        // cleanup, with false returned.
        if (isOk) isOk = await _repository.DeleteAsync(user, cancellationToken);

        // 删除关联角色
        if (isOk) isOk = await _userRoleService.DeleteUserRoleByUserIdAsync(request.Id, cancellationToken);

        // 删除扩展机构
        if (isOk) isOk = await _userExtOrganizationService.DeleteUserExtOrgByUserIdAsync(request.Id, cancellationToken);

        return isOk;
    }

    /// <summary>
    /// 查看用户基本信息.
    /// </summary>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns><see cref="Rendanix.Model.User"/>.</returns>
    [DisplayName("查看用户基本信息")]
    public virtual async Task<Rendanix.Model.User> GetBaseInfoAsync(CancellationToken cancellationToken = default)
    {
        // The Password column is excluded from the select, and the lookup is keyed by the current
        // user's id rather than by a parameter.
        var user = await _repository.AsQueryable()
                                    .IgnoreColumns(x => x.Password)
                                    .Where(u => u.Id == _userManager.UserId)
                                    .Select<Rendanix.Model.User>()
                                    .FirstAsync(cancellationToken);
        // Clears Password once more if any value still came back, so the returned model never
        // carries it.
        if (user.HasVal() && user.Password.HasVal()) user.Password = null;
        return user;
    }

    /// <summary>
    /// 更新用户基本信息.
    /// </summary>
    /// <param name="user"><see cref="Rendanix.Model.User"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [ApiDescriptionSettings(Name = "BaseInfo")]
    [HttpPost]
    [DisplayName("更新用户基本信息")]
    public virtual async Task<bool> UpdateBaseInfoAsync(Rendanix.Model.User user, CancellationToken cancellationToken = default)
    {
        // Whatever Id the body holds is replaced by the current user's id, so only the caller's
        // own row is updated. Account, password, account type, organization, position and creation
        // time are never written, and the result is true when at least one row changed.
        var entity = user.Adapt<User>();
        entity.Id = _userManager.UserId;
        return await _repository.AsUpdateable(entity)
                                .IgnoreColumns(u => new { u.CreateTime, u.Account, u.Password, u.AccountType, u.OrgId, u.PositionId })
                                .ExecuteCommandAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// 设置用户状态.
    /// </summary>
    /// <param name="request"><see cref="SetStatusRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [DisplayName("设置用户状态")]
    public virtual async Task<bool> SetStatusAsync(SetStatusRequest request, CancellationToken cancellationToken = default)
    {
        // Checks run before any cache or database change: changing your own status (D1011),
        // unknown user (D1002), super admin (D1013), and a status value with no named BaseStatus
        // member (D1016).
        if (_userManager.UserId == request.Id) throw Oops.Oh(ErrorCode.D1011);
        var user = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D1002);
        if ((AccountTypeEnum)user.AccountType == AccountTypeEnum.SuperAdmin) throw Oops.Oh(ErrorCode.D1013);

        if (!Enum.IsDefined(typeof(BaseStatus), request.Status)) throw Oops.Oh(ErrorCode.D1016);

        // The cache service is resolved from the application container on each call.
        var sysCacheService = App.GetService<ICacheService>();
        if (request.Status == BaseStatus.Disable)
        {
            // Disabling writes the key sys_blacklist:{id} with RealName-Phone as its value (id 42
            // gives sys_blacklist:42) and then forces the user offline; any other status removes
            // that key. Both happen before the status is saved.
            sysCacheService.Set($"sys_blacklist:{user.Id}", user.RealName + "-" + user.Phone);
            await _onlineUserService.ForceOfflineAsync(user.Id, cancellationToken);
        }
        else
        {
            sysCacheService.Remove($"sys_blacklist:{user.Id}");
        }
        // Only the Status column is written back.
        user.Status = request.Status;
        return await _repository.AsUpdateable(user)
                           .UpdateColumns(u => new { u.Status })
                           .ExecuteCommandAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// 授权用户角色.
    /// </summary>
    /// <param name="request"><see cref="GrantUserRoleRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [UnitOfWork]
    [DisplayName("授权用户角色")]
    public Task<bool> GrantRoleAsync(GrantUserRoleRequest request, CancellationToken cancellationToken = default)
    {
        // Role granting itself lives in the user-role service; this method only forwards the
        // request.
        return _userRoleService.GrantUserRoleAsync(request, cancellationToken);
    }

    /// <summary>
    /// 修改用户密码.
    /// </summary>
    /// <param name="request"><see cref="ChangePasswordRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [DisplayName("修改用户密码")]
    public virtual async Task<bool> ChangePasswordAsync(ChangePasswordRequest request, CancellationToken cancellationToken = default)
    {
        // Operates on the current user; D1002 if the row is missing.
        var user = await _repository.GetFirstAsync(u => u.Id == _userManager.UserId, cancellationToken) ?? throw Oops.Oh(ErrorCode.D1002);
        // In MD5 mode the stored hash is compared with the MD5 of the old password; otherwise the
        // stored value and the supplied old password are both decrypted and the plaintexts
        // compared. A mismatch throws D1007.
        if (CryptogramUtil.CryptoType == Cryptogram.MD5.ToString())
        {
            if (user.Password != MD5Encryption.Encrypt(request.PasswordOld)) throw Oops.Oh(ErrorCode.D1007);
        }
        else
        {
            if (CryptogramUtil.Decrypt(user.Password) != CryptogramUtil.Decrypt(request.PasswordOld)) throw Oops.Oh(ErrorCode.D1007);
        }

        // Compares the two request strings exactly as received; identical values throw D1031.
        if (request.PasswordOld == request.PasswordNew) throw Oops.Oh(ErrorCode.D1031);

        // With strong passwords on, PasswordNew is validated and encrypted as given. Otherwise it
        // is first passed through CryptogramUtil.Decrypt and then re-encrypted, so in that mode it
        // must arrive in a form Decrypt accepts.
        if (CryptogramUtil.StrongPassword)
        {
            var result = request.PasswordNew.TryValidate(CryptogramUtil.PasswordStrengthValidation);
            if (!result.IsValid)
                throw Oops.Oh(CryptogramUtil.PasswordStrengthValidationMsg);

            user.Password = CryptogramUtil.Encrypt(request.PasswordNew);
        }
        else
            user.Password = CryptogramUtil.Encrypt(CryptogramUtil.Decrypt(request.PasswordNew));

        // Only the Password column is updated.
        return await _repository.AsUpdateable(user)
                               .UpdateColumns(u => u.Password)
                               .ExecuteCommandAsync(cancellationToken) > 0;
    }

    /// <summary>
    /// 重置用户密码.
    /// </summary>
    /// <param name="request"><see cref="BaseIdRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>新密码.</returns>
    [DisplayName("重置用户密码")]
    public virtual async Task<string> ResetPasswordAsync(BaseIdRequest request, CancellationToken cancellationToken = default)
    {
        // The new password is the configured sys_password value. It is stored encrypted and
        // returned in plain form, and the update's row count is not checked.
        var user = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D1002);
        var password = await _configClient.GetConfigValueAsync<string>("sys_password", cancellationToken);
        user.Password = CryptogramUtil.Encrypt(password);
        await _repository.AsUpdateable(user)
                         .UpdateColumns(u => u.Password)
                         .ExecuteCommandAsync(cancellationToken);
        return password;
    }

    /// <summary>
    /// 解除登录锁定.
    /// </summary>
    /// <param name="request"><see cref="BaseIdRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    [DisplayName("解除登录锁定")]
    public virtual async Task UnlockLoginAsync(BaseIdRequest request, CancellationToken cancellationToken = default)
    {
        var user = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ?? throw Oops.Oh(ErrorCode.D1002);
        // Removes the per-account error counter, e.g. account "jdoe" gives key
        // sys_password_error_times:jdoe; an unknown id throws D1002 first.
        var keyErrorPasswordCount = "sys_password_error_times:" + user.Account;
        _cacheService.Remove(keyErrorPasswordCount);
    }

    /// <summary>
    /// 获取用户拥有角色集合.
    /// </summary>
    /// <param name="userId">用户Id.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    [DisplayName("获取用户拥有角色集合")]
    public Task<IEnumerable<long>> GetOwnRolesAsync(long userId, CancellationToken cancellationToken = default)
    {
        // Role ids come straight from the user-role service.
        return _userRoleService.GetUserRoleIdsAsync(userId, cancellationToken);
    }

    /// <summary>
    /// 获取用户拥有机构集合.
    /// </summary>
    /// <param name="userId">用户Id.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    [DisplayName("获取用户拥有机构集合")]
    public async Task<IEnumerable<long>> GetOwnOrganizationsAsync(long userId, CancellationToken cancellationToken = default)
    {
        // Puts the primary OrgId first, drops values of 0 or less, then removes duplicates while
        // keeping first occurrences. For example, OrgId 5 with extended orgs [7,5,0] gives
        // [5,7,5,0], which becomes [5,7]. A missing user contributes 0, which is filtered out.
        var user = await _repository.GetFirstAsync(u => u.Id == userId, cancellationToken);
        var extOrgs = await _userExtOrganizationService.GetUserExtOrgsAsync(userId, cancellationToken);
        return extOrgs.Select(o => o.OrgId).Prepend(user?.OrgId ?? 0).Where(o => o > 0).Distinct().ToList();
    }

    /// <summary>
    /// 获取用户扩展机构集合.
    /// </summary>
    /// <param name="userId">用户Id.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    [DisplayName("获取用户扩展机构集合")]
    public Task<IEnumerable<Rendanix.Model.UserExtOrganization>> GetOwnExtOrgsAsync(long userId, CancellationToken cancellationToken = default)
    {
        // Returns the extended-organization records themselves, not just their ids.
        return _userExtOrganizationService.GetUserExtOrgsAsync(userId, cancellationToken);
    }

    /// <summary>
    /// 修改当前用户的头像.
    /// </summary>
    /// <param name="url">addr.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [NonAction]
    [DisplayName("修改当前用户的头像")]
    public async Task<bool> UpdateAvatarAsync(string url, CancellationToken cancellationToken = default)
    {
        var fileService = _serviceProvider.GetRequiredService<IFileClient>();
        var user = await _repository.GetFirstAsync(u => u.Id == _userManager.UserId, cancellationToken);

        // The old avatar file is deleted first; its file id is the file name without extension
        // parsed as a long, e.g. a path ending in 123456.jpg gives 123456. long.Parse throws when
        // that name is not numeric.
        if (!string.IsNullOrWhiteSpace(user.Avatar))
        {
            var fileId = Path.GetFileNameWithoutExtension(user.Avatar);
            await fileService.DeleteByIdAsync(long.Parse(fileId), cancellationToken);
        }
        return await _repository.UpdateAsync(u => new User { Avatar = url }, u => u.Id == user.Id, false, cancellationToken);
    }

    /// <summary>
    /// 修改当前用户的电子签名.
    /// </summary>
    /// <param name="url">addr.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [NonAction]
    [DisplayName("修改当前用户的电子签名")]
    public async Task<bool> UpdateSignatureAsync(string url, CancellationToken cancellationToken = default)
    {
        var fileService = _serviceProvider.GetRequiredService<IFileClient>();
        var user = await _repository.GetFirstAsync(u => u.Id == _userManager.UserId, cancellationToken);
        // The previous signature file is deleted only when the stored value ends with .png; other
        // values are overwritten without a delete.
        const string ext = ".png";
        if (!string.IsNullOrWhiteSpace(user.Signature) && user.Signature.EndsWith(ext))
        {
            var fileId = Path.GetFileNameWithoutExtension(user.Signature);
            await fileService.DeleteByIdAsync(long.Parse(fileId), cancellationToken);
        }
        return await _repository.UpdateAsync(u => new User { Signature = url }, u => u.Id == user.Id, false, cancellationToken);
    }

    /// <summary>
    /// 同步系统用户.
    /// </summary>
    /// <param name="request"><see cref="SyncRequest{AddUserRequest}"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>bool.</returns>
    [UnitOfWork]
    [NonAction]
    [DisplayName("同步系统用户")]
    public virtual async Task<bool> SyncAsync(SyncRequest<AddUserRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as Fail, so a message that is neither a delete nor carries Data falls
        // through to return false.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        // The delete path needs a positive BusinessId; a deleted message without one takes the
        // Data branch instead.
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await DeleteUserAsync(new DeleteRequest { Id = request.BusinessId }, cancellationToken) ?
                        SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                        SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (request.Data.HasVal())
        {
            // A known BusinessId overrides Data.Id, so the existing record is targeted.
            if (request.BusinessId > 0)
            {
                request.Data.Id = request.BusinessId;
            }
            // An Id of 0 skips the lookup and goes straight to the account match.
            var isExist = request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, default);
            if (isExist)
            {
                // BusinessId is set to the id actually used, so the published result refers to it.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data.Adapt<UpdateUserRequest>(), cancellationToken) ?
                            SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                            SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                // Falls back to matching by tenant and account name, which needs a positive
                // TenantId and a non-empty Account.
                var isExistAccount = request.Data.TenantId > 0 && request.Data.Account.HasVal() && await _repository.IsAnyAsync(x => x.TenantId == request.Data.TenantId && x.Account == request.Data.Account, default);
                if (isExistAccount)
                {
                    // The matched row's id becomes both Data.Id and BusinessId before the update
                    // runs.
                    request.Data.Id = await _repository.AsQueryable()
                                       .Where(x => x.TenantId == request.Data.TenantId && x.Account == request.Data.Account)
                                       .Select(x => x.Id)
                                       .FirstAsync(cancellationToken);
                    request.BusinessId = request.Data.Id;
                    result = await UpdateAsync(request.Data.Adapt<UpdateUserRequest>(), cancellationToken) ?
                                SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                                SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    // When neither id nor account matches, the user is inserted; BusinessId is
                    // taken from the new id only on success.
                    var (success, businessId) = await AddAsync(request.Data);
                    if (success)
                    {
                        request.BusinessId = businessId;
                    }
                    result = success ?
                                SyncResult.Success(request.TableName, request.Id, request.BusinessId) :
                                SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }
        }
        // Publishes to ResultEventId only on success with a non-blank event id, and only then
        // returns true. A successful add with a blank ResultEventId therefore still returns false,
        // and failures are never published.
        if (result != null && result.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await CAP.MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Before inserting, the account must be unique per tenant. ClearFilter makes rows hidden by
    /// global filters count too, and a duplicate throws D1018. The password always comes from the
    /// sys_password setting, never from the request.
    /// </summary>
    private async Task<(bool, long)> AddAsync(AddUserRequest request, CancellationToken cancellationToken = default)
    {

        var isExist = await _repository.AsQueryable().ClearFilter()
                                        .AnyAsync(u => u.TenantId == request.TenantId && u.Account == request.Account);
        if (isExist)
        {
            throw Oops.Oh(ErrorCode.D1018);
        }
        var password = await _configClient.GetConfigValueAsync<string>("sys_password", cancellationToken);

        var user = request
                  ?.Adapt<User>();
        user.Password = CryptogramUtil.Encrypt(password);

        var result = false;
        if (await _repository.InsertAsync(user, cancellationToken))
        {
            result = user.Id > 0;
        }

        // Copies the new id back into the request so the role and extended-organization update
        // point at the inserted user.
        request.Id = user.Id;
        await UpdateRoleAndExtOrgAsync(request, cancellationToken);

        // Returns (true, id) only when the insert succeeded with a positive id, otherwise (false,
        // 0).
        return (result, result ? user.Id : 0);
    }

    /// <summary>
    /// Duplicate accounts are checked against other ids in the same tenant. A row not found through
    /// the normal filters also throws D1018. user is loaded with filters cleared so its pre-update
    /// OrgId can be compared later, and roleIds is read before roles are rewritten.
    /// </summary>
    private async Task<bool> UpdateAsync(UpdateUserRequest request, CancellationToken cancellationToken = default)
    {
        // 检查账号是否重复
        var isAccountExist = await _repository.AsQueryable().ClearFilter().AnyAsync(u => u.TenantId == request.TenantId && u.Account == request.Account && u.Id != request.Id, cancellationToken);
        if (isAccountExist) throw Oops.Oh(ErrorCode.D1018);

        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
        if (item == null) throw Oops.Oh(ErrorCode.D1018);
        var user = await _repository.AsQueryable().ClearFilter().FirstAsync(u => u.Id == request.Id, cancellationToken);
        var roleIds = await GetOwnRolesAsync(request.Id);

        // 不修改密码、状态
        var isOk = await _repository.AsUpdateable(request.Adapt(item))
                                .IgnoreColumns(true)
                                .IgnoreColumnsIF(request.OrgId <= 0, u => u.OrgId)
                                .IgnoreColumnsIF(request.ManagerUserId <= 0, u => u.ManagerUserId)
                                .IgnoreColumnsIF(request.PositionId <= 0, u => u.PositionId)
                                .IgnoreColumnsIF(request.TenantId <= 0, u => u.TenantId)
                                .IgnoreColumns(u => new { u.Password, u.Status })
                                .ExecuteCommandAsync(cancellationToken) > 0;

        // The update above maps the request onto the loaded row. IgnoreColumns(true) skips null
        // values, and OrgId, ManagerUserId, PositionId and TenantId of 0 or less keep their stored
        // values. Password and Status are never written. Roles and extended organizations are
        // updated only when at least one row changed.
        if (isOk) isOk = await UpdateRoleAndExtOrgAsync(request, cancellationToken);

        if (isOk)
        {
            // Clears this user's organization cache entry for the current connection's ConfigId.
            CacheUtil.DeleteUserOrgCache(request.Id, _repository.Context.CurrentConnectionConfig.ConfigId.ToString());
            // Forces logout when OrgId differs from the pre-update value, when exactly one of the
            // new and old role lists is empty, or when both are non-empty and differ once sorted:
            // [3,1] against [1,3] keeps the session, while [1,2] against [1,3] ends it.
            if (request.OrgId != user.OrgId || (request.RoleIds.HasVal() && roleIds.HasVal() && !request.RoleIds.OrderBy(u => u).SequenceEqual(roleIds.OrderBy(u => u))) || ((request.RoleIds.HasVal() && roleIds.IsEmpty()) || (request.RoleIds.IsEmpty() && roleIds.HasVal())))
            {
                // 组织ID发生变更或角色发成变更，则用户退出系统，用户重新登录后生成新的token
                await _onlineUserService.ForceOfflineAsync(request.Id, cancellationToken);
            }
        }

        return isOk;
    }
}
