/*
 * Base for audited entities: a long primary key, creation and modification fields, and a
 * soft-delete flag. The property names match the ones the SqlSugar write hook fills, and the bool
 * IsDeleted gives any [SugarTable] subclass the soft-delete query filter.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>带主键、创建/修改审计与软删除字段的实体基类</summary>
public abstract class AuditEntity<TUser> : IBaseId, IFakeDeleteUser
{
    [SugarColumn(IsPrimaryKey = true)] public virtual long Id { get; set; }
    /// <summary>
    /// IsOnlyIgnoreUpdate keeps the creation columns out of UPDATE statements, so values written on
    /// insert persist.
    /// </summary>
    [SugarColumn(IsOnlyIgnoreUpdate = true)] public virtual DateTime? CreateTime { get; set; }
    [SugarColumn(DefaultValue = "0", IsOnlyIgnoreUpdate = true)] public virtual long CreateBy { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64, IsOnlyIgnoreUpdate = true)] public virtual string CreateUserName { get; set; }
    /// <summary>
    /// Not a column; TUser serves only as an in-memory navigation type.
    /// </summary>
    [SugarColumn(IsIgnore = true)] public virtual TUser CreateUser { get; set; }
    [SugarColumn] public virtual DateTime? ModifyTime { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual long ModifyBy { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string ModifyUserName { get; set; }
    [SugarColumn(IsIgnore = true)] public virtual TUser ModifyUser { get; set; }
    [SugarColumn(DefaultValue = "0")] public virtual bool IsDeleted { get; set; }
}
