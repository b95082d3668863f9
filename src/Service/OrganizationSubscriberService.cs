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
    /// 机构数据模型订阅服务类
    /// </summary>
    [DisplayName("机构数据模型订阅服务类")]
    [Description("机构数据模型订阅服务类")]
    public class OrganizationSubscriberService : BaseCapSubscribe<IOrganizationService>, IOrganizationSubscriberService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="scopeFactory"></param>
        [SuppressMessage("IDE0060", "IDE0060:删除未使用的参数", Justification = "<挂起>")]
        public OrganizationSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 同步机构数据模型
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Organization:Sync", false, Group = nameof(CapSubscribeConst.Organization))]
        [DisplayName("同步机构数据模型")]
        [Produces(typeof(SyncRequest<AddOrganizationRequest>))]
        public virtual Task SyncAsync(SyncRequest<AddOrganizationRequest> request,CancellationToken cancellationToken=default) =>
            ExecuteAsync(service => service.SyncAsync(request,cancellationToken));
    }
}
