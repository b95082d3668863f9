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
    /// 病人基础信息订阅服务类
    /// </summary>
    [DisplayName("病人基础信息订阅服务类")]
    [Description("病人基础信息订阅服务类")]
    public class PatientSubscriberService : BaseCapSubscribe<IPatientService>, IPatientSubscriberService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="scopeFactory"></param>
        [SuppressMessage("IDE0060", "IDE0060:删除未使用的参数", Justification = "<挂起>")]
        public PatientSubscriberService(IServiceScopeFactory scopeFactory) : base(scopeFactory)
        {
        }

        /// <summary>
        /// 设置病人基础信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:Set", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人基础信息")]
        [Produces(typeof(SetPatientRequest))]
        public virtual Task SetAsync(SetPatientRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetAsync(request, cancellationToken));

        /// <summary>
        /// 设置病人基础信息性别
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:SetGender", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人基础信息性别")]
        [Produces(typeof(SetGenderRequest))]
        public virtual Task SetGenderAsync(SetGenderRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetGenderAsync(request, cancellationToken));

        /// <summary>
        /// 设置病人基础信息证件类型
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:SetCardType", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人基础信息证件类型")]
        [Produces(typeof(SetCardTypeRequest))]
        public virtual Task SetCardTypeAsync(SetCardTypeRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetCardTypeAsync(request, cancellationToken));

        /// <summary>
        /// 设置病人在职状态
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:SetEmploymentStatus", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人在职状态")]
        [Produces(typeof(SetEmploymentStatusRequest))]
        public virtual Task SetEmploymentStatusAsync(SetEmploymentStatusRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetEmploymentStatusAsync(request, cancellationToken));

        /// <summary>
        /// 设置病人基础信息文化程度
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:SetCultureLevel", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人基础信息文化程度")]
        [Produces(typeof(SetCultureLevelRequest))]
        public virtual Task SetCultureLevelAsync(SetCultureLevelRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetCultureLevelAsync(request, cancellationToken));

        /// <summary>
        /// 设置病人基础信息政治面貌
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:SetPoliticalStatus", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("设置病人基础信息政治面貌")]
        [Produces(typeof(SetPoliticalStatusRequest))]
        public virtual Task SetPoliticalStatusAsync(SetPoliticalStatusRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SetPoliticalStatusAsync(request, cancellationToken));

        /// <summary>
        /// 同步病人基础信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:Sync", false, Group = nameof(CapSubscribeConst.Patient))]
        [DisplayName("同步病人基础信息")]
        [Produces(typeof(SyncRequest<SetPatientRequest>))]
        public virtual Task SyncAsync(SyncRequest<SetPatientRequest> request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.SyncAsync(request, cancellationToken));

        /// <summary>
        /// 删除病人基础信息
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [CapSubscribe("Rendanix.UserCenter.Patient:Delete", false, Group = nameof(CapSubscribeConst.Patient))]
        [Description("删除病人基础信息")]
        [Produces(typeof(KeyPatientRequest))]
        public virtual Task DeleteAsync(KeyPatientRequest request, CancellationToken cancellationToken = default) =>
            ExecuteAsync(service => service.DeleteAsync(request, cancellationToken));
    }
}
