using Rendanix.RendanixConstant;
using Rendanix.Model.Request;
using Rendanix.Service;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Service;
using DotNetCore.CAP;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Rendanix.UserCenter.Service
{
    /// <summary>
    /// 系统用户扩展机构订阅服务类
    /// </summary>
    [DisplayName("系统用户扩展机构订阅服务类")]
    [Description("系统用户扩展机构订阅服务类")]
    public class UserExtOrganizationSubscriberService : BaseCapSubscribe<IUserExtOrganizationService>, IUserExtOrganizationSubscriberService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="scopeFactory"></param>
        [SuppressMessage("IDE0060", "IDE0060:删除未使用的参数", Justification = "<挂起>")]
        public UserExtOrganizationSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 同步系统用户扩展机构
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.UserExtOrganization:Sync", false, Group = nameof(CapSubscribeConst.UserExtOrganization))]
        [DisplayName("同步系统用户扩展机构")]
        [Produces(typeof(SyncRequest<SetUserExtOrganizationRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetUserExtOrganizationRequest> request,CancellationToken cancellationToken=default) =>
            ExecuteAsync(service => service.SyncAsync(request,cancellationToken));
    }
}
