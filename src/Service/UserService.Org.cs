/*
 * Returns one page of users, each joined with its main organization and position, optionally
 * narrowed to one organization and everything below it. GetPageAsync first expands request.OrgId
 * into that organization's id plus its descendants' ids through the organization service. It then
 * builds a single SqlSugar query: three left joins, a chain of optional filters, a projection into
 * UserResponse, and a Mapper step that rewrites ExtOrgNames from the user's extra organizations.
 * Inside the Mapper, cache.Get runs its loader once for the whole page, so those extra
 * organizations come from one query keyed by every user id on the page rather than one query per
 * row.
 */
using Rendanix.DataAccess;
using Rendanix.Model;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Response;
using Organization = Rendanix.UserCenter.DataEntity.Organization;
using Position = Rendanix.UserCenter.DataEntity.Position;
using UserExtOrganization = Rendanix.UserCenter.DataEntity.UserExtOrganization;

namespace Rendanix.UserCenter.Service;

public partial class UserService
{
    /// <summary>
    /// 获取用户分页列表.
    /// </summary>
    /// <param name="request"><see cref="PageUserRequest"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    /// <returns>分页列表.</returns>
    [DisplayName("获取用户分页列表")]
    public virtual async Task<IPagedList<UserResponse>> GetPageAsync([FromQuery] PageUserRequest request, CancellationToken cancellationToken = default)
    {
        // Holds the organization subtree ids; it stays empty when no OrgId is given, and the
        // WhereIF on it below then adds no condition.
        var userOrgIdList = new List<long>();
        // With a null request the lifted comparison yields null, which counts as false, so a null
        // request or an OrgId of 0 skips the subtree lookup.
        if (request?.OrgId > 0)
        {
            // The service result includes the requested organization itself as well as its
            // children, so users attached directly to OrgId are matched too.
            userOrgIdList.AddRange(await _organizationService.GetChildIdsWithSelfByIdAsync(request.OrgId, cancellationToken));
            if (userOrgIdList.Count == 0)
            {
                // An empty id list means nothing can match, so an empty page is returned without
                // touching the user table.
                return new PagedList<UserResponse>();
            }
            // Clears OrgId on the caller's request object once it has been expanded; the query
            // below filters through userOrgIdList, not request.OrgId.
            request.OrgId = 0;
        }
        // OrgName and PositionName are built as Code-Name, e.g. code A01 and name Sales give
        // "A01-Sales"; OrgStatus is null when the organization is enabled and otherwise carries
        // its status. BeginDate and EndDate each leave their side of the range open when null. The
        // eo join repeats the main organization, and the Mapper below overwrites the ExtOrgNames
        // it fills.
        return await _repository.AsQueryable()
                                .LeftJoin<Organization>((u, o) => u.OrgId == o.Id)
                                .LeftJoin<Position>((u, o, p) => u.PositionId == p.Id)
                                .LeftJoin<Organization>((u, o, p, eo) => u.OrgId == eo.Id)
                                .WhereIF(request != null && request.OrgIds.HasVal(), u => request.OrgIds.Contains(u.OrgId))
                                .WhereIF(request != null && request.PositionIds.HasVal(), u => request.PositionIds.Contains(u.PositionId))
                                .WhereIF(request != null && request.Filter.HasVal(), u => u.RealName.Contains(request.Filter) || u.Phone.Contains(request.Filter))
                                .WhereIF(request != null && request.Phone.HasVal(), u => u.Phone.Contains(request.Phone))
                                .WhereIF(request != null && request.AccountType.HasVal(), u => u.AccountType.Equals(request.AccountType))
                                .WhereIF(request != null && request.Status.HasVal(), u => u.Status.Equals(request.Status))
                                .WhereIF(userOrgIdList.HasVal(), u => userOrgIdList.Contains(u.OrgId))
                                .Where(u => (request.BeginDate == null || u.CreateTime >= request.BeginDate) && (request.EndDate == null || u.CreateTime <= request.EndDate))
                                .Select((u, o, p, eo) => new UserResponse
                                {
                                    Id = u.Id,
                                    TenantId = u.TenantId,
                                    Account = u.Account,
                                    RealName = u.RealName,
                                    Avatar = u.Avatar,
                                    Birthday = u.Birthday,
                                    Gender = u.Gender,
                                    Age = u.Age,
                                    IdCardNum = u.IdCardNum,
                                    Nation = u.Nation,
                                    CultureLevel = u.CultureLevel,
                                    AccountType = u.AccountType,
                                    Phone = u.Phone,
                                    OrgId = u.OrgId,
                                    OrgName = SqlFunc.MergeString(o.Code, "-", o.Name),
                                    OrgStatus = SqlFunc.IIF(o.Status == BaseStatus.Enable, (BaseStatus?)null, o.Status),
                                    PositionId = u.PositionId,
                                    PositionName = SqlFunc.MergeString(p.Code, "-", p.Name),
                                    ManagerUserId = u.ManagerUserId,
                                    Address = u.Address,
                                    PoliticalStatus = u.PoliticalStatus,
                                    Status = u.Status,
                                    OrderNo = u.OrderNo,
                                    Remark = u.Remark,
                                    CreateTime = u.CreateTime,
                                    ModifyTime = u.ModifyTime,
                                    CreateBy = u.CreateBy,
                                    CreateUserName = u.CreateUserName,
                                    ModifyBy = u.ModifyBy,
                                    ModifyUserName = u.ModifyUserName,
                                    ExtOrgNames = SqlFunc.MergeString(eo.Code, "-", eo.Name),
                                })
                               .Mapper((it, cache) =>
                               {
                                   // The loader receives the full list of projected rows on the
                                   // page, not just the current row.
                                   var extOrgRows = cache.Get(list =>
                                   {
                                       var ids = list.Select(x => x.Id).ToList();
                                       // The repository is resolved from the application container
                                       // for this one query and disposed when the loader returns.
                                       using var repository = App.GetService<SqlSugarRepository<UserExtOrganization>>();

                                       // ClearFilter drops the repository's global query filters,
                                       // so extended-organization rows those filters would hide
                                       // are still loaded; each row is paired with its
                                       // organization's Code-Name label.
                                       return repository.AsQueryable().ClearFilter().LeftJoin<Organization>((u, o) => u.OrgId == o.Id).Where((u, o) => ids.Contains(u.UserId)).Select((u, o) => new
                                       {
                                           u.UserId,
                                           u.OrgId,
                                           OrgName = SqlFunc.MergeString(o.Code, "-", o.Name),
                                       }).ToList();
                                   });

                                   // Picks, from the page-wide result, only the rows that belong
                                   // to the user being mapped.
                                   var extOrgs = extOrgRows.Where(u => u.UserId == it.Id);
                                   // Labels are comma-joined, e.g. rows "A01-Sales" and "B02-Ops"
                                   // give "A01-Sales,B02-Ops"; with no rows the value becomes
                                   // null, replacing whatever the eo join produced.
                                   it.ExtOrgNames = extOrgs.HasVal() ? string.Join(",", extOrgs.Select(u => u.OrgName)) : null;
                               })
                                .ToPagedListAsync(request.PageIndex, request.PageSize, cancellationToken);
    }
}
