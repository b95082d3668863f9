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
    /// 开放接口身份数据模型实体类
    /// <para>开放接口身份表</para>
    /// </summary>
    [Serializable]
    [SugarTable("OpenAccess", "开放接口身份表")]
    [Table("OpenAccess")]
    [SysTable]
    [SugarIndex("index_{table}_A", nameof(AccessKey), OrderByType.Asc, IsUnique = false)]
    [SugarIndex("index_{table}_CT", nameof(CreateTime), OrderByType.Asc, IsUnique = false)]
    [Description("开放接口身份数据模型实体类"), DisplayName("开放接口身份数据模型实体类")]
    public class OpenAccess : Rendanix.Model.OpenAccess<Tenant, User>, IEntity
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
        /// 身份标识
        /// </summary>
        [Display(Name = "身份标识")]
        [DisplayName("身份标识")]
        [SugarColumn(ColumnDescription = "身份标识", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string AccessKey { get; set; }

        /// <summary>
        /// 密钥
        /// </summary>
        [Display(Name = "密钥")]
        [DisplayName("密钥")]
        [SugarColumn(ColumnDescription = "密钥", Length = 256, DefaultValue = "")]
        [MaxLength(256)]
        public override string AccessSecret { get; set; }

        /// <summary>
        /// 绑定租户Id
        /// </summary>
        [Display(Name = "绑定租户Id")]
        [DisplayName("绑定租户Id")]
        [SugarColumn(ColumnDescription = "绑定租户Id", DefaultValue = "0")]
        [System.ForeignKey("Tenant", "Id", Update = default, Delete = default, IsCheck = false, IsReplication = false)]
        public override long BindTenantId { get; set; }

        /// <summary>
        /// 绑定用户Id
        /// </summary>
        [Display(Name = "绑定用户Id")]
        [DisplayName("绑定用户Id")]
        [SugarColumn(ColumnDescription = "绑定用户Id", DefaultValue = "0")]
        [System.ForeignKey("User", "Id", Update = default, Delete = default, IsCheck = false, IsReplication = false)]
        public override long BindUserId { get; set; }

        /// <summary>
        /// 创建者姓名
        /// </summary>
        [Display(Name = "创建者姓名")]
        [DisplayName("创建者姓名")]
        [SugarColumn(ColumnDescription = "创建者姓名", IsOnlyIgnoreUpdate = true, Length = 64, DefaultValue = "")]
        [MaxLength(64)]
        public override string CreateUserName { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [Display(Name = "创建时间")]
        [DisplayName("创建时间")]
        [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
        public override DateTime? CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 创建者Id
        /// </summary>
        [Display(Name = "创建者Id")]
        [DisplayName("创建者Id")]
        [SugarColumn(ColumnDescription = "创建者Id", IsOnlyIgnoreUpdate = true, DefaultValue = "0")]
        public override long CreateBy { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        [Display(Name = "创建者")]
        [DisplayName("创建者")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
        public override User CreateUser { get; set; }

        /// <summary>
        /// 修改者姓名
        /// </summary>
        [Display(Name = "修改者姓名")]
        [DisplayName("修改者姓名")]
        [SugarColumn(ColumnDescription = "修改者姓名", Length = 64, DefaultValue = "")]
        [MaxLength(64)]
        public override string ModifyUserName { get; set; }

        /// <summary>
        /// 修改时间
        /// </summary>
        [Display(Name = "修改时间")]
        [DisplayName("修改时间")]
        [SugarColumn(ColumnDescription = "修改时间")]
        public override DateTime? ModifyTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改者Id
        /// </summary>
        [Display(Name = "修改者Id")]
        [DisplayName("修改者Id")]
        [SugarColumn(ColumnDescription = "修改者Id", DefaultValue = "0")]
        public override long ModifyBy { get; set; }

        /// <summary>
        /// 修改者
        /// </summary>
        [Display(Name = "修改者")]
        [DisplayName("修改者")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
        public override User ModifyUser { get; set; }

        /// <summary>
        /// 软删除
        /// </summary>
        [Display(Name = "软删除")]
        [DisplayName("软删除")]
        [SugarColumn(ColumnDescription = "软删除", DefaultValue = "0")]
        public override bool IsDeleted { get; set; }

        /// <summary>
        /// 绑定租户
        /// </summary>
        [Display(Name = "绑定租户")]
        [DisplayName("绑定租户")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(BindTenantId))]
        public override Tenant BindTenant { get; set; }

        /// <summary>
        /// 绑定用户
        /// </summary>
        [Display(Name = "绑定用户")]
        [DisplayName("绑定用户")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(BindUserId))]
        public override User BindUser { get; set; }

    }
}
