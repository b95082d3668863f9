/*
 * Exposes position records as API endpoints for listing, adding, updating and deleting. It also
 * offers a non-endpoint sync entry point that applies records pushed from another system.
 * SyncAsync resolves a local ID for the incoming record, then routes it to DeletePositionAsync,
 * UpdateAsync or AddAsync; the public Add and Update endpoints are thin wrappers over those same
 * internal methods. Update and delete both require the current user to be a super administrator or
 * the record's creator. Delete refuses while any user still references the position, either
 * directly or through the extended organization service. A successful sync is reported through
 * MessageCenter when a result event ID is supplied.
 */
using Rendanix.CAP;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Furion;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using System.ComponentModel;
using Rendanix.DataAccess.SqlSugar;
using Position = Rendanix.UserCenter.DataEntity.Position;
using User = Rendanix.UserCenter.DataEntity.User;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 职位管理服务实现
/// </summary>
/// <remarks>
/// 提供职位的增删改查功能及数据同步能力
/// </remarks>
/// <param name="serviceProvider">服务提供者，用于获取父类中的服务组件</param>
/// <param name="userManager">当前登录用户管理器</param>
/// <param name="repository">职位仓储实例</param>
/// <param name="userRepository">用户仓储实例</param>
/// <param name="userExtOrgService">用户扩展-岗位服务</param>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 460)]
public class PositionService(
    IServiceProvider serviceProvider,
    IUserManager userManager,
    ISqlSugarRepository<Position> repository,
    ISqlSugarRepository<User> userRepository,
    UserExtOrganizationService userExtOrgService)
    : IDynamicApiController, IPositionService, ITransient
{
    /// <summary>
    /// Injected dependencies kept for the service's lifetime; the position repository handles all
    /// position reads and writes, while the user repository and the extended organization service
    /// are consulted only by delete to detect references.
    /// </summary>
    private readonly IUserManager _userManager = userManager;
    private readonly ISqlSugarRepository<Position> _repository = repository;
    private readonly ISqlSugarRepository<User> _userRepository = userRepository;
    private readonly UserExtOrganizationService _userExtOrgService = userExtOrgService;
    private readonly IServiceProvider _serviceProvider = serviceProvider;

    /// <summary>
    /// 获取职位列表
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken">取消操作令牌（用于中断长时间运行的操作）</param>
    /// <returns>符合条件的职位集合</returns>
    /// <remarks>
    /// 支持按职位名称和编码进行模糊查询，结果按顺序排序（OrderNo升序）
    /// </remarks>
    [DisplayName("获取职位列表")]
    public async Task<IEnumerable<Rendanix.Model.Position>> GetListAsync([FromQuery] GetPositionRequest request,
        CancellationToken cancellationToken = default)
    {
        // Each filter is applied only when its field is non-blank, so an empty request returns
        // every position; for example Name "Mgr" with a blank Code matches every name containing
        // "Mgr", whatever its code.
        return await _repository.AsQueryable()
            .WhereIF(!string.IsNullOrWhiteSpace(request.Name), u => u.Name.Contains(request.Name)) // 名称模糊查询
            .WhereIF(!string.IsNullOrWhiteSpace(request.Code), u => u.Code.Contains(request.Code)) // 编码模糊查询
            .Select<Rendanix.Model.Position>()        // 投影到Model层
            .OrderBy(u => u.OrderNo)                 // 按排序字段升序
            .ToListAsync(cancellationToken);         // 异步执行
    }

    /// <summary>
    /// 增加职位
    /// </summary>
    /// <param name="request">职位信息</param>
    /// <param name="cancellationToken">取消操作令牌</param>
    /// <returns>操作成功返回True，失败返回False</returns>
    /// <exception cref="AppException">当编码重复时抛出</exception>
    [ApiDescriptionSettings(Name = "Add"), HttpPost, DisplayName("增加职位")]
    public async Task<bool> AddPositionAsync(AddPositionRequest request, CancellationToken cancellationToken = default)
        => (await AddAsync(request, cancellationToken)).Item1;  // 调用内部实现方法

    /// <summary>
    /// 更新职位
    /// </summary>
    /// <param name="request">更新请求实体</param>
    /// <param name="cancellationToken">取消操作令牌</param>
    /// <returns>操作成功返回True，失败返回False</returns>
    /// <exception cref="AppException">当编码重复时抛出</exception>
    [ApiDescriptionSettings(Name = "Update"), HttpPost, DisplayName("更新职位")]
    public Task<bool> UpdatePosAsync(UpdatePositionRequest request, CancellationToken cancellationToken = default)
        => UpdateAsync(request, cancellationToken);  // 调用内部实现方法

    /// <summary>
    /// 同步职位信息
    /// 根据请求参数同步职位数据到本地系统，支持新增、更新和删除操作
    /// </summary>
    /// <param name="request">同步请求参数，包含要同步的职位数据及操作类型</param>
    /// <param name="cancellationToken">取消操作令牌（用于中断长时间运行的操作）</param>
    /// <returns>同步成功且已发送回调消息时返回true，否则返回false</returns>
    [NonAction, DisplayName("同步系统职位")]
    public virtual async Task<bool> SyncAsync(SyncRequest<AddPositionRequest> request,
        CancellationToken cancellationToken = default)
    {
        // 初始化同步结果模型，默认设为失败
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        // 若包含删除指令，直接删除本地职位
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // The delete branch runs only when IsDeleted is set and BusinessId is positive; a
            // delete flag without a positive BusinessId falls into the data branch below.
            // Exceptions from DeletePositionAsync, such as a position still in use, propagate out
            // of SyncAsync rather than becoming a Fail result.
            result = await DeletePositionAsync(new DeleteRequest { Id = request.BusinessId }, cancellationToken)
                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        // 处理有效数据同步请求
        else if (request.Data.HasVal())
        {
            // 当外部系统的本地业务ID有传递时，则先将其赋值给本地身份标识
            if (request.BusinessId > 0)
            {
                // Seeding Data.Id from BusinessId lets the later existence check pick the update
                // path when the caller already knows the local ID; the code and name lookups below
                // may still override it.
                request.Data.Id = request.BusinessId;
            }

            // 根据表记录的唯一字段匹配，查询出本地业务ID
            var isGetId = false;
            // Matching is tried first by Code, then by Name, each scoped to the record's tenant;
            // the name lookup runs only if the code lookup found nothing. Example: BusinessId 0
            // and Code "P01" held locally by ID 42 set both Data.Id and BusinessId to 42, so the
            // record is updated instead of inserted.
            if (!isGetId && request.Data != null && request.Data.Code.HasVal() &&
                await _repository.IsAnyAsync(
                    x => x.TenantId == request.Data.TenantId && x.Code == request.Data.Code,
                    cancellationToken))
            {
                request.Data.Id = await _repository.AsQueryable()
                    .Where(x => x.TenantId == request.Data.TenantId && x.Code == request.Data.Code)
                    .Select(x => x.Id).FirstAsync(cancellationToken);
                if (request.Data.Id > 0)
                {
                    request.BusinessId = request.Data.Id;
                    isGetId = true;
                }
            }
            // Name matching is the fallback when the incoming record has no code or when no local
            // row shares its code.
            if (!isGetId && request.Data != null && request.Data.Name.HasVal() &&
                await _repository.IsAnyAsync(x => x.TenantId == request.Data.TenantId && x.Name == request.Data.Name,
                    cancellationToken))
            {
                request.Data.Id = await _repository.AsQueryable()
                    .Where(x => x.TenantId == request.Data.TenantId && x.Name == request.Data.Name)
                    .Select(x => x.Id).FirstAsync(cancellationToken);
                if (request.Data.Id > 0)
                {
                    request.BusinessId = request.Data.Id;
                    isGetId = true;
                }
            }

            // 判断传递的数据在本地系统中是否存在，如在在则进行更新
            if (request.Data.Id > 0 &&
                await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
            {
                // BusinessId is set to the matched ID so the sync result reports the local record
                // that was updated.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data?.Adapt<UpdatePositionRequest>(), cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            // 在本地系统不存在，执行新增
            else
            {
                // On a successful insert the new local ID replaces BusinessId, so the published
                // result carries the ID assigned here; on failure BusinessId keeps whatever value
                // it had.
                var addResult = await AddAsync(request.Data, cancellationToken);
                if (addResult.Item1)
                {
                    request.BusinessId = addResult.Item2;
                }
                result = addResult.Item1
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // 如果同步成功并且有回调消息时，则发送成功消息到消息队列 
        if (result?.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            // Only a Success result with a non-blank ResultEventId is published and yields true; a
            // successful sync without ResultEventId, or any failed one, returns false without
            // publishing.
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }

        return false;
    }

    /// <summary>
    /// 删除职位
    /// </summary>
    /// <param name="request">删除请求参数</param>
    /// <param name="cancellationToken">取消操作令牌</param>
    /// <returns>操作成功返回True，失败返回False</returns>
    /// <exception cref="AppException">当职位存在关联用户时抛出</exception>
    [ApiDescriptionSettings(Name = "Delete"), HttpPost, DisplayName("删除职位")]
    public async Task<bool> DeletePositionAsync(DeleteRequest request, CancellationToken cancellationToken = default)
    {
        // Checks run in order: existence, ownership, direct user references, then extended
        // organization references; the first failure throws and nothing is deleted.
        var sysPos = await _repository.GetFirstAsync(u => u.Id == request.Id, cancellationToken) ??
                     throw Oops.Oh(ErrorCode.D1400); // 查询职位是否存在 

        // 权限检查：非管理员且非创建人无法删除
        if (!_userManager.SuperAdmin && sysPos.CreateBy != _userManager.UserId) throw Oops.Oh(ErrorCode.D2400);

        // 职位存在员工关系时不能删除
        var hasPosEmp = await _userRepository.IsAnyAsync(u => u.PositionId == request.Id, cancellationToken);
        if (hasPosEmp)
        {
            throw Oops.Oh(ErrorCode.D1500);
        }

        //职位关联用户时不能删除
        var hasExtPosEmp = await _userExtOrgService.HasUserPositionAsync(request.Id, cancellationToken);
        if (hasExtPosEmp)
        {
            throw Oops.Oh(ErrorCode.D1500);
        }

        return await _repository.DeleteAsync(u => u.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// 增加职位内部实现
    /// </summary>
    /// <param name="request">职位信息</param>
    /// <param name="cancellationToken">取消操作令牌</param>
    /// <returns>操作成功返回True及添加的职位ID，失败返回False及0</returns>
    /// <exception cref="AppException">当编码重复时抛出</exception>
    [NonAction]
    public async Task<(bool, long)> AddAsync(AddPositionRequest request, CancellationToken cancellationToken = default)
    {
        // 重复性验证
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code, cancellationToken))
            throw Oops.Oh(ErrorCode.D1002); // 职位存在

        // 请求模型转为实体
        var item = request.Adapt<Position>();
        // Because the preceding check needs both Name and Code to match, a repeated Code with a
        // different Name reaches this point and is inserted.
        var result = false;
        if (item.HasVal())
        {
            // 数据持久化
            if (await _repository.InsertAsync(item, cancellationToken))
            {
                // Success needs both an insert reported as successful and a positive Id on the
                // entity afterwards; that Id is what SyncAsync stores as BusinessId.
                result = item.Id > 0;
            }
        }

        // A failed insert yields (false, 0), so callers never receive a partial ID.
        return (result, result ? item.Id : 0);
    }

    /// <summary>
    /// 更新职位内部实现
    /// </summary>
    /// <param name="request">更新请求实体</param>
    /// <param name="cancellationToken">取消操作令牌</param>
    /// <returns>操作成功返回True，失败返回False</returns>
    /// <exception cref="AppException">当编码重复时抛出</exception>
    [NonAction]
    public async Task<bool> UpdateAsync(UpdatePositionRequest request, CancellationToken cancellationToken = default)
    {
        // 重复性验证
        if (await _repository.IsAnyAsync(u => u.Name == request.Name && u.Code == request.Code && u.Id != request.Id,
                cancellationToken)) throw Oops.Oh(ErrorCode.D1002); // 职位存在

        // 查询职位并校验权限
        var sysPos = await _repository.GetByIdAsync(request.Id, cancellationToken) ??
                     throw Oops.Oh(ErrorCode.D1400); // 查询职位是否存在 

        // 权限检查：非管理员且非创建人无法更新
        if (!_userManager.SuperAdmin && sysPos.CreateBy != _userManager.UserId) throw Oops.Oh(ErrorCode.D2400);

        // 请求模型转为实体
        var item = request?.Adapt<Position>();
        var result = false;
        // With the first IgnoreColumns argument set to true, SqlSugar leaves out properties whose
        // value is null, so fields missing from the request keep their stored values; success
        // means at least one row changed.
        if (item.HasVal())
        {
            // 忽略操作人更新数据操作
            result = await _repository.AsUpdateable(item)
                .IgnoreColumns(true, false, false)
                .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }
}
