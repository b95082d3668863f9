/*
 * Exposes patient records as API endpoints over a SqlSugar repository of Patient rows: filtered
 * paged and full lists, lookups by id or by card type plus card number, create-or-update,
 * single-field setters, soft deletion and a keyword search over a cached simple list. SetAsync and
 * SyncAsync first resolve the target row by card type and number, then by id. They then hand off
 * to the private AddAsync or UpdateAsync, which fill gender and birth date from a valid ID card
 * number before writing. AddAsync, UpdateAsync and DeleteAsync remove the cached simple list after
 * a successful write, so the next GetSimplesAsync reloads it through GetSimplesFromCacheAsync.
 * SyncAsync is not an HTTP action and reports a successful outcome as a published message.
 */
using System.ComponentModel;
using Rendanix.Caching;
using Rendanix.CAP;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Rendanix.UserCenter.Service;

/// <summary>
/// 病人基础信息服务类
/// </summary>
[ApiDescriptionSettings("UserCenter", Module = "user", Order = 489)]
[Description("病人基础信息服务类")]
[DisplayName("病人基础信息服务类")]
public class PatientService : IPatientService
{
    /// <summary>
    /// Used only to resolve IConfigClient at call time in GetSimplesAsync.
    /// </summary>
    private readonly IServiceProvider _provider;
    private readonly ISqlSugarRepository<Patient> _repository;
    /// <summary>
    /// Holds the simple patient list under SimpleListCacheKey. GetSimplesFromCacheAsync reads it,
    /// and AddAsync, UpdateAsync and DeleteAsync clear it after successful writes.
    /// </summary>
    private readonly ICacheService _cache;

    /// <summary>
    /// One key holds the whole simple list. After a rename, entries already stored under the old
    /// key are no longer read or cleared.
    /// </summary>
    private const string SimpleListCacheKey = "Rendanix.UserCenter.Service:Patient:SimpleList";

    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="repository"></param>
    /// <param name="cache"></param>
    public PatientService(IServiceProvider provider,
        ISqlSugarRepository<Patient> repository,
        ICacheService cache)
    {
        _provider = provider;
        _repository = repository;
        _cache = cache;
    }

    /// <summary>
    /// 获取病人基础信息分页列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取病人基础信息分页列表")]
    [ApiDescriptionSettings(Name = "page"), HttpPost]
    public virtual async Task<IPagedList<PatientItemResponse>> PageAsync(PagePatientRequest request, CancellationToken cancellationToken = default)
    {
        // Each WhereIF adds its filter only when the matching request field has a value, so a null
        // request applies no filters. The card number filter is a substring match paired with an
        // exact CardType, so a number searched under the wrong card type finds nothing. Sorting
        // comes from the request with ModifyTime as the fallback field, and a null request is
        // paged with a fresh default request.
        return await _repository.AsQueryable()
            .WhereIF(request?.Ids.HasVal() == true, x => request.Ids.Contains(x.Id))
            .WhereIF(request?.Name.HasVal() == true, x => x.Name.Contains(request.Name))
            .WhereIF(request?.IdCardNum.HasVal() == true,
            x => x.CardType == request.CardType && x.IdCardNum.Contains(request.IdCardNum))
            .WhereIF(request?.EmploymentStatus.HasValue == true,
            x => x.EmploymentStatus == request.EmploymentStatus)
            .WhereIF(request?.RetrievalCode.HasVal() == true,
            x => x.RetrievalCode == request.RetrievalCode)
            .OrderBuilder(request, defaultOrderField: "ModifyTime")
            .ToPagedListAsync<Patient, PatientItemResponse>(request ?? new(), cancellationToken);
    }

    /// <summary>
    /// 获取病人基础信息列表
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取病人基础信息列表")]
    [ApiDescriptionSettings(Name = "list"), HttpPost]
    public virtual async Task<IEnumerable<PatientItemResponse>> GetListAsync(ListPatientRequest request, CancellationToken cancellationToken = default)
    {
        // Uses the same filters as PageAsync but is unpaged and always puts the newest ModifyTime
        // first. With no filters set, it returns every patient row in one call.
        return await _repository.AsQueryable()
            .WhereIF(request?.Ids.HasVal() == true, x => request.Ids.Contains(x.Id))
            .WhereIF(request?.Name.HasVal() == true, x => x.Name.Contains(request.Name))
            .WhereIF(request?.IdCardNum.HasVal() == true,
            x => x.CardType == request.CardType && x.IdCardNum.Contains(request.IdCardNum))
            .WhereIF(request?.EmploymentStatus.HasValue == true,
            x => x.EmploymentStatus == request.EmploymentStatus)
            .WhereIF(request?.RetrievalCode.HasVal() == true,
            x => x.RetrievalCode == request.RetrievalCode)
            .OrderByDescending(x => x.ModifyTime)
            .Select<PatientItemResponse>()
            .ToListAsync(cancellationToken);
    }

    #region Get

    /// <summary>
    /// 获取单条病人基础信息对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取单条病人基础信息对象实例")]
    [ApiDescriptionSettings(Name = "Get"), HttpGet]
    public virtual async Task<PatientResponse> GetAsync([FromQuery] KeyPatientRequest request, CancellationToken cancellationToken = default)
    {
        // A null request is rejected with ErrInvalidRequest before any query runs.
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        PatientResponse response = null;

        // The card type plus exact card number lookup runs first. The id lookup runs only if that
        // found nothing, so a request with a matching card number and a different Id returns the
        // card number match. With neither field usable, the method returns null.
        if (response == null && request.IdCardNum.HasVal())
            response = await _repository.AsQueryable()
                .Where(x => x.CardType == request.CardType && x.IdCardNum == request.IdCardNum)
                .Select<PatientResponse>().FirstAsync(cancellationToken);

        // An Id of zero or below is treated as absent.
        if (response == null && request.Id > 0)
            response = await _repository.AsQueryable()
                .Where(x => x.Id == request.Id)
                .Select<PatientResponse>().FirstAsync(cancellationToken);

        return response;
    }

    #endregion

    #region GetId

    /// <summary>
    /// 获取病人 Id
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取病人 Id")]
    [ApiDescriptionSettings(Name = "GetId"), HttpGet]
    public virtual Task<long> GetIdAsync([FromQuery] IdCardNumRequest request, CancellationToken cancellationToken = default)
    {
        // Unlike GetAsync, a card number is mandatory here; a blank or whitespace-only value fails
        // with ErrInvalidRequest.
        if (request == null || string.IsNullOrWhiteSpace(request.IdCardNum))
            throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Matches both CardType and IdCardNum exactly and returns the Id of the first matching
        // row.
        return _repository.AsQueryable()
            .Where(x => x.CardType == request.CardType && x.IdCardNum == request.IdCardNum)
            .Select(x => x.Id).FirstAsync(cancellationToken);
    }

    #endregion

    #region Set

    /// <summary>
    /// 设置病人基础信息
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人基础信息")]
    [ApiDescriptionSettings(Name = "Set"), HttpPost]
    public virtual async Task<bool> SetAsync(SetPatientRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        var result = false;

        // 按证件类型和证件号查找已有病人 Id
        if (request.Id <= 0 && request.IdCardNum.HasVal() &&
            await _repository.IsAnyAsync(x => (x.CardType == request.CardType && x.IdCardNum == request.IdCardNum), cancellationToken))
            request.Id = await _repository.AsQueryable()
                .Where(x => (x.CardType == request.CardType && x.IdCardNum == request.IdCardNum))
                .Select(x => x.Id).FirstAsync(cancellationToken);

        // Example: Id 0 with a card number matching a stored row of the same card type whose Id is
        // 42 sets request.Id to 42 and updates that row. An Id that matches no row, even one given
        // by the caller, falls through to AddAsync.
        if (request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
        {
            result = await UpdateAsync(request, cancellationToken); // 编辑
        }
        else
        {
            // Only the success flag of the AddAsync tuple is returned; the new Id is dropped here.
            result = (await AddAsync(request, cancellationToken)).Item1; // 新增
        }

        return result;
    }

    /// <summary>
    /// 设置病人基础信息性别
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人基础信息性别")]
    [ApiDescriptionSettings(Name = "SetGender"), HttpPost]
    public virtual async Task<bool> SetGenderAsync(SetGenderRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Enum.IsDefined rejects numeric values with no declared Gender member, such as a cast 99,
        // before the database is touched.
        if (!Enum.IsDefined(typeof(Gender), request.Gender))
            throw Oops.Oh(ErrorCode.ErrValueNotInRange);

        var result = true;

        // When no row has request.Id, no update runs and result keeps its initial true.
        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // ReSetValue writes the new Gender into the loaded entity. IgnoreColumns with true as
            // the first argument leaves null-valued columns out of the UPDATE. Success means at
            // least one affected row.
            result = await _repository.AsUpdateable(item)
                 .ReSetValue(x => x.Gender = request.Gender)
                 .IgnoreColumns(true, false, false)
                 .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 设置病人基础信息证件类型
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人基础信息证件类型")]
    [ApiDescriptionSettings(Name = "SetCardType"), HttpPost]
    public virtual async Task<bool> SetCardTypeAsync(SetCardTypeRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Undeclared CardType values fail with ErrValueNotInRange.
        if (!Enum.IsDefined(typeof(CardType), request.CardType))
            throw Oops.Oh(ErrorCode.ErrValueNotInRange);

        var result = true;

        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // Follows the SetGenderAsync pattern for CardType only. The stored card number is
            // unchanged, so the row now answers card lookups under the new type.
            result = await _repository.AsUpdateable(item)
                     .ReSetValue(x => x.CardType = request.CardType)
                     .IgnoreColumns(true, false, false)
                     .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 设置病人在职状态
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人在职状态")]
    [ApiDescriptionSettings(Name = "SetEmploymentStatus"), HttpPost]
    public virtual async Task<bool> SetEmploymentStatusAsync(SetEmploymentStatusRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Undeclared EmploymentStatus values fail with ErrValueNotInRange.
        if (!Enum.IsDefined(typeof(EmploymentStatus), request.EmploymentStatus))
            throw Oops.Oh(ErrorCode.ErrValueNotInRange);

        var result = true;

        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // Follows the SetGenderAsync pattern and changes only EmploymentStatus on the loaded
            // row.
            result = await _repository.AsUpdateable(item)
                 .ReSetValue(x => x.EmploymentStatus = request.EmploymentStatus)
                 .IgnoreColumns(true, false, false)
                 .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 设置病人基础信息文化程度
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人基础信息文化程度")]
    [ApiDescriptionSettings(Name = "SetCultureLevel"), HttpPost]
    public virtual async Task<bool> SetCultureLevelAsync(SetCultureLevelRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Undeclared CultureLevel values fail with ErrValueNotInRange.
        if (!Enum.IsDefined(typeof(CultureLevel), request.CultureLevel))
            throw Oops.Oh(ErrorCode.ErrValueNotInRange);

        var result = true;

        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // Follows the SetGenderAsync pattern and changes only CultureLevel on the loaded row.
            result = await _repository.AsUpdateable(item)
                 .ReSetValue(x => x.CultureLevel = request.CultureLevel)
                 .IgnoreColumns(true, false, false)
                 .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 设置病人基础信息政治面貌
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("设置病人基础信息政治面貌")]
    [ApiDescriptionSettings(Name = "SetPoliticalStatus"), HttpPost]
    public virtual async Task<bool> SetPoliticalStatusAsync(SetPoliticalStatusRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // Undeclared PoliticalStatus values fail with ErrValueNotInRange.
        if (!Enum.IsDefined(typeof(PoliticalStatus), request.PoliticalStatus))
            throw Oops.Oh(ErrorCode.ErrValueNotInRange);

        var result = true;

        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // Follows the SetGenderAsync pattern and changes only PoliticalStatus on the loaded
            // row.
            result = await _repository.AsUpdateable(item)
                 .ReSetValue(x => x.PoliticalStatus = request.PoliticalStatus)
                 .IgnoreColumns(true, false, false)
                 .ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }

    /// <summary>
    /// 同步病人基础信息
    /// 
    /// 注：目前主要从业务数据中心向微服务中心同步
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("同步病人基础信息")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetPatientRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure. A request that neither deletes with a positive BusinessId nor
        // carries Data therefore publishes nothing and returns false.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);

        // 1.1. 删除已经从业务数据中心同步过来的数据
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // BusinessId is the local patient Id here. DeleteAsync throws ErrNotFoundValue when no
            // row has it, and that exception leaves SyncAsync before anything is published.
            result = await DeleteAsync(new KeyPatientRequest
            {
                Id = request.BusinessId,
            }, cancellationToken)

                ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        // 1. a) 进行同步操作
        else if (request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A known BusinessId becomes the first candidate target Id, but the card lookup
                // below can replace it.
                request.Data.Id = request.BusinessId;
            }

            // 按证件类型和证件号查找已有病人 Id
            if (request.Data.IdCardNum.HasVal() &&
                await _repository.IsAnyAsync(x => (x.CardType == request.Data.CardType && x.IdCardNum == request.Data.IdCardNum), cancellationToken))
            {
                // Example: BusinessId 15, but the card type and number match stored row 42.
                // Data.Id and BusinessId both become 42, so row 42 is updated and 42 is reported.
                request.Data.Id = await _repository.AsQueryable()
                    .Where(x => (x.CardType == request.Data.CardType && x.IdCardNum == request.Data.IdCardNum))
                    .Select(x => x.Id).FirstAsync(cancellationToken);
                if (request.Data.Id > 0)
                {
                    request.BusinessId = request.Data.Id;
                }
            }

            if (request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
            {
                // Makes the published result name the local row that was actually updated.
                request.BusinessId = request.Data.Id;

                result = await UpdateAsync(request.Data, cancellationToken)

                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                // AddAsync returns (success, new Id). The new Id becomes BusinessId only on
                // success; on failure BusinessId keeps its earlier value.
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

        // 2. 发送同步状态
        if (result != null && result.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            // Only a successful result with a non-blank ResultEventId is published. A true return
            // therefore means written and published, while a successful write without an event id
            // still returns false.
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }

        return false;
    }

    #endregion

    /// <summary>
    /// 删除病人基础信息
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("删除病人基础信息")]
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyPatientRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // A missing row raises ErrNotFoundValue instead of returning false.
        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (!item.HasVal())
            throw Oops.Oh(ErrorCode.ErrNotFoundValue);

        // FakeDeleteUserAsync performs the removal, and more than zero affected rows counts as
        // success.
        var result = await _repository.FakeDeleteUserAsync(item, cancellationToken) > 0;

        // 缓存处理
        if (result && _cache.ExistKey(SimpleListCacheKey))
        {
            // Clearing the list after success stops GetSimplesAsync from serving the deleted
            // patient from the cache.
            _cache.Remove(SimpleListCacheKey);
        }

        return result;
    }

    #region Common

    /// <summary>
    /// 获取病人基础信息
    /// </summary>
    /// <param name="keyword"></param>
    /// <param name="count"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [DisplayName("获取病人基础信息")]
    [ApiDescriptionSettings(Name = "Simples"), HttpGet]
    public virtual async Task<IEnumerable<SimplePersonnel>> GetSimplesAsync([FromQuery] string keyword = "", [FromQuery] int count = 0, CancellationToken cancellationToken = default)
    {
        // Passing false reuses a cached list when one is present instead of forcing a database
        // reload.
        var items = await GetSimplesFromCacheAsync(false, cancellationToken);

        if (items.HasVal())
        {
            // Trimming stops surrounding spaces from defeating the Contains filter; for example, "
            // abc " is matched as "abc".
            if (keyword.HasVal()) keyword = keyword.Trim();

            // Name matching is case-sensitive while card number matching ignores case, and a hit
            // on either keeps the person.
            IEnumerable<SimplePersonnel> query = items.WhereIF(keyword.HasVal(), x => (x.Name?.Contains(keyword) == true) || (x.IdCardNum?.Contains(keyword, StringComparison.OrdinalIgnoreCase) == true));

            if (keyword.HasVal())
            {
                // 根据关键字查询，以相似度排序
                var configClient = _provider.GetService<IConfigClient>();
                // Resolved from the service provider on each call. The configured StringSimilarity
                // value is passed to every Similarity call below.
                var similarity = await configClient.GetConfigValueAsync<StringSimilarity>("reimb_applyProject_similarity", cancellationToken);
                // Each person is scored by the higher of the card number and the lowercased name
                // similarity, the most similar first. Ties are ordered by card number.
                query = query.Select(x => new
                {
                    Personnel = x,
                    Score = Math.Max(
                        x.IdCardNum.HasVal() ? keyword.Similarity(x.IdCardNum, similarity, false) : 0,
                        x.Name.HasVal() ? keyword.ToLower().Similarity(x.Name.ToLower(), similarity, false) : 0)
                })
                .OrderByDescending(x => x.Score)
                .ThenBy(x => x.Personnel.IdCardNum)
                .Select(x => x.Personnel);
            }
            else
                query = query.OrderBy(x => x.IdCardNum);

            // Example: count 5 keeps the first five people after ordering, while 0 or a negative
            // count returns all matches.
            if (count > 0)
            {
                return query.Take(count).ToList();
            }

            return query.ToList();
        }

        // Also reached when GetSimplesFromCacheAsync yields a list with no value.
        return Array.Empty<SimplePersonnel>();
    }

    #endregion

    #region 内部处理

    /// <summary>
    /// 添加病人基础信息
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<(bool, long)> AddAsync(SetPatientRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        // 自动填写性别、出生年月
        if (request.CardType == CardType.IdCard && request.IdCardNum.ValidateIdCard())
        {
            // 自动填写性别
            if (request.Gender == Gender.Unknown || request.Gender == Gender.Other)
            {
                // Only Unknown or Other is replaced by the gender derived from a valid ID card
                // number; any other Gender value the caller sent is kept.
                request.Gender = request.IdCardNum.Gender();
            }

            // 自动填写出生日期
            if (request.BirthDate.IsEmpty())
            {
                // Only an empty BirthDate is filled from the card number.
                request.BirthDate = request.IdCardNum.IdCardToBirthday();
            }
        }

        // Mapster builds a new Patient from the request after the auto-fill above, so the derived
        // gender and birth date are stored.
        var item = request.Adapt<Patient>();

        var result = false;

        if (item.HasVal())
        {
            if (await _repository.InsertAsync(item, cancellationToken))
            {
                // Success requires a successful insert and a positive Id on the entity afterwards;
                // that Id is what the tuple returns.
                result = item.Id > 0;
            }
        }

        // 缓存处理
        if (result && _cache.ExistKey(SimpleListCacheKey))
        {
            _cache.Remove(SimpleListCacheKey);
        }

        // Failure returns (false, 0), so callers check Item1 before using Item2.
        return (result, result ? item.Id : 0);
    }

    /// <summary>
    /// 修改病人基础信息
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetPatientRequest request, CancellationToken cancellationToken = default)
    {
        _ = request ?? throw Oops.Oh(ErrorCode.ErrInvalidRequest);

        var result = false;

        // Loads the current row so the request can be overlaid onto it. If no row has request.Id,
        // nothing is written and false is returned.
        var item = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);

        if (item.HasVal())
        {
            // 自动填写性别、出生年月
            if (request.CardType == CardType.IdCard && request.IdCardNum.ValidateIdCard())
            {
                // 自动填写性别
                if (request.Gender == Gender.Unknown || request.Gender == Gender.Other)
                {
                    request.Gender = request.IdCardNum.Gender();
                }

                // 自动填写出生日期
                if (request.BirthDate.IsEmpty())
                {
                    request.BirthDate = request.IdCardNum.IdCardToBirthday();
                }
            }

            // Mapster copies the request values onto the loaded entity. The IgnoreColumns call
            // below then leaves null-valued properties out of the UPDATE.
            item = request.Adapt(item);

            result = await _repository.AsUpdateable(item)
                .IgnoreColumns(true, false, false)
                .ExecuteCommandAsync(cancellationToken) > 0;

            // 缓存处理
            if (result && _cache.ExistKey(SimpleListCacheKey))
            {
                _cache.Remove(SimpleListCacheKey);
            }
        }

        return result;
    }

    #endregion

    #region 简要病人列表

    /// <summary>
    /// 获取缓存简要病人列表
    /// </summary>
    /// <param name="isDirectlyFromDatabase"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    private async Task<IEnumerable<SimplePersonnel>> GetSimplesFromCacheAsync(bool isDirectlyFromDatabase = false, CancellationToken cancellationToken = default)
    {
        // True forces a reload by removing the cached list first; GetSimplesAsync, the caller
        // shown, passes false.
        if (isDirectlyFromDatabase)
        {
            if (_cache.ExistKey(SimpleListCacheKey))
            {
                _cache.Remove(SimpleListCacheKey);
            }
        }

        var items = _cache.Get<IEnumerable<SimplePersonnel>>(SimpleListCacheKey);

        // A cached list with a value is returned without touching the database.
        if (items.HasVal())
        {
            return items;
        }

        // If the key exists while Get returned no value, that value ends the call without a
        // database query.
        if (_cache.ExistKey(SimpleListCacheKey))
        {
            return items;
        }

        // Loads the whole table ordered by IdCardNum, matching the order GetSimplesAsync uses
        // without a keyword, and projects it to SimplePersonnel.
        items = await _repository.AsQueryable().OrderBy(x => x.IdCardNum).Select<SimplePersonnel>().ToListAsync(cancellationToken);

        if (_cache.Set(SimpleListCacheKey, items))
        {
            return items;
        }

        // If Set reports failure, whatever the cache now holds under the key is returned instead
        // of the loaded list.
        return _cache.Get<IEnumerable<SimplePersonnel>>(SimpleListCacheKey);
    }

    #endregion
}
