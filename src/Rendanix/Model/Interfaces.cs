/*
 * Small contracts over common entity properties (Id, user, role, gender, soft delete), so code can
 * handle entities generically. IFakeDeleteUser adds the modifier fields so a soft delete can
 * record who made it and when; AuditEntity implements it.
 */
namespace Rendanix.Model;

/// <summary>主键Id</summary>
public interface IBaseId
{
    long Id { get; set; }
}

/// <summary>实体</summary>
public interface IEntity : IBaseId
{
}

/// <summary>数据实体</summary>
public interface IDataEntity : IBaseId
{
}

/// <summary>用户Id</summary>
public interface IUserId
{
    long UserId { get; set; }
}

/// <summary>角色Id</summary>
public interface IRoleId
{
    long RoleId { get; set; }
}

/// <summary>性别</summary>
public interface IGender
{
    Gender Gender { get; set; }
}

/// <summary>软删除</summary>
public interface IFakeDelete
{
    bool IsDeleted { get; set; }
}

/// <summary>软删除并记下操作者与时间</summary>
public interface IFakeDeleteUser : IFakeDelete
{
    long ModifyBy { get; set; }
    string ModifyUserName { get; set; }
    DateTime? ModifyTime { get; set; }
}
