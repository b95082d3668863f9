/*
 * Declares core service contracts. IService, IUserService, IMenuService and ITenantService have no
 * members. The organization, position, user-extension-organization and patient contracts each
 * expose a SyncAsync that takes a SyncRequest wrapping their add or set request and returns a
 * bool. Furion's ITransient registers an implementation per resolve, and IDynamicApiController
 * publishes it as an API controller.
 */
namespace Rendanix.Service;

/// <summary>服务标记</summary>
public interface IService
{
}

/// <summary>用户服务</summary>
public interface IUserService
{
}

/// <summary>菜单服务</summary>
public interface IMenuService
{
}

/// <summary>租户服务</summary>
public interface ITenantService : IDynamicApiController, ITransient
{
}

/// <summary>机构服务</summary>
public interface IOrganizationService : ITransient
{
    Task<bool> SyncAsync(SyncRequest<AddOrganizationRequest> request, CancellationToken cancellationToken = default);
}

/// <summary>职位服务</summary>
public interface IPositionService
{
    /// <summary>
    /// Unlike the organization and user-extension contracts, IPositionService carries no ITransient
    /// marker.
    /// </summary>
    Task<bool> SyncAsync(SyncRequest<AddPositionRequest> request, CancellationToken cancellationToken = default);
}

/// <summary>用户扩展机构服务</summary>
public interface IUserExtOrganizationService : ITransient
{
    Task<bool> SyncAsync(SyncRequest<SetUserExtOrganizationRequest> request, CancellationToken cancellationToken = default);
}

/// <summary>病人基础信息服务</summary>
public interface IPatientService : IDynamicApiController, ITransient
{
    /// <summary>
    /// The single-field setters below take BaseIdRequest subclasses. DeleteAsync takes
    /// KeyPatientRequest, which carries both an Id and the card type and number.
    /// </summary>
    Task<bool> SetAsync(SetPatientRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetGenderAsync(SetGenderRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetCardTypeAsync(SetCardTypeRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetEmploymentStatusAsync(SetEmploymentStatusRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetCultureLevelAsync(SetCultureLevelRequest request, CancellationToken cancellationToken = default);
    Task<bool> SetPoliticalStatusAsync(SetPoliticalStatusRequest request, CancellationToken cancellationToken = default);
    Task<bool> SyncAsync(SyncRequest<SetPatientRequest> request, CancellationToken cancellationToken = default);
    Task<bool> DeleteAsync(KeyPatientRequest request, CancellationToken cancellationToken = default);
}
