using DotNetCore.CAP;

namespace Rendanix.Service;

/// <summary>机构数据模型订阅服务</summary>
public interface IOrganizationSubscriberService : ICapSubscribe
{
}

/// <summary>职位订阅服务</summary>
public interface IPositionSubscriberService : ICapSubscribe
{
}

/// <summary>系统用户扩展机构订阅服务</summary>
public interface IUserExtOrganizationSubscriberService : ICapSubscribe
{
}

/// <summary>病人基础信息订阅服务</summary>
public interface IPatientSubscriberService : ICapSubscribe
{
}
