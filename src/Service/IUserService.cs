namespace Rendanix.UserCenter.Service;

/// <summary>用户中心的用户服务</summary>
public interface IUserService
{
}
