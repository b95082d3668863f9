using Rendanix.Model;
using Furion.DatabaseAccessor;
using Newtonsoft.Json;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using IEntity = Rendanix.Model.IEntity;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 系统在线用户数据模型实体类
    /// <para>系统在线用户表</para>
    /// </summary>
    [Serializable]
    [SugarTable("OnlineUser", "系统在线用户表")]
    [Table("OnlineUser")]
    [SysTable]
    [Description("系统在线用户数据模型实体类"), DisplayName("系统在线用户数据模型实体类")]
    public class OnlineUser : Rendanix.Model.OnlineUser, IEntity
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [Key]
        [Required]
        [Display(Name = "主键Id")]
        [DisplayName("主键Id")]
        [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
        public override long Id { get; set; }

        /// <summary>
        /// 连接Id
        /// </summary>
        [Display(Name = "连接Id")]
        [DisplayName("连接Id")]
        [SugarColumn(ColumnDescription = "连接Id", Length = 255, DefaultValue = "")]
        [MaxLength(255)]
        public override string ConnectionId { get; set; }

        /// <summary>
        /// 用户Id
        /// </summary>
        [Display(Name = "用户Id")]
        [DisplayName("用户Id")]
        [SugarColumn(ColumnDescription = "用户Id", DefaultValue = "0")]
        [System.ForeignKey("User", "Id", Update = default, Delete = default, IsCheck = false, IsReplication = false)]
        public override long UserId { get; set; }

        /// <summary>
        /// 账号
        /// </summary>
        [Display(Name = "账号")]
        [DisplayName("账号")]
        [SugarColumn(ColumnDescription = "账号", Length = 32, DefaultValue = "")]
        [MaxLength(32)]
        public override string UserName { get; set; }

        /// <summary>
        /// 真实姓名
        /// </summary>
        [Display(Name = "真实姓名")]
        [DisplayName("真实姓名")]
        [SugarColumn(ColumnDescription = "真实姓名", Length = 32, DefaultValue = "")]
        [MaxLength(32)]
        public override string RealName { get; set; }

        /// <summary>
        /// 连接时间
        /// </summary>
        [Display(Name = "连接时间")]
        [DisplayName("连接时间")]
        [SugarColumn(ColumnDescription = "连接时间", DefaultValue = "1753-01-01 00:00:00")]
        public override DateTime Time { get; set; }

        /// <summary>
        /// 连接IP
        /// </summary>
        [Display(Name = "连接IP")]
        [DisplayName("连接IP")]
        [SugarColumn(ColumnDescription = "连接IP", Length = 256, DefaultValue = "")]
        [MaxLength(256)]
        public override string Ip { get; set; }

        /// <summary>
        /// 浏览器
        /// </summary>
        [Display(Name = "浏览器")]
        [DisplayName("浏览器")]
        [SugarColumn(ColumnDescription = "浏览器", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Browser { get; set; }

        /// <summary>
        /// 操作系统
        /// </summary>
        [Display(Name = "操作系统")]
        [DisplayName("操作系统")]
        [SugarColumn(ColumnDescription = "操作系统", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Os { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        [Display(Name = "租户Id")]
        [DisplayName("租户Id")]
        [SugarColumn(ColumnDescription = "租户Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
        [System.ForeignKey("Tenant", "Id", Update = default, Delete = default, IsCheck = false, IsReplication = false)]
        public override long TenantId { get; set; }

        /// <summary>
        /// 租户
        /// </summary>
        [Display(Name = "租户")]
        [DisplayName("租户")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(TenantId))]
        public virtual Tenant Tenant { get; set; }

        /// <summary>
        /// 用户
        /// </summary>
        [Display(Name = "用户")]
        [DisplayName("用户")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(UserId))]
        public virtual User User { get; set; }
    }
}
