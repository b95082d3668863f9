using Rendanix.Model;

using Newtonsoft.Json;

using SqlSugar;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 租户数据模型实体类
/// </summary>
[Description("租户数据模型实体类")]
[DisplayName("租户数据模型实体类")]
[SugarTable("Tenant", "租户表")]
[Table("Tenant")]
[SysTable]
[Serializable]
public class Tenant : Tenant<User>
{
    /// <summary>
    /// 主键Id
    /// </summary>
    [Key]
    [Display(Name = "主键Id"), DisplayName("主键Id")]
    [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
    [Required]
    public override long Id { get; set; }

    /// <summary>
    /// 主机
    /// </summary>
    [Display(Name = "主机"), DisplayName("主机")]
    [SugarColumn(ColumnDescription = "主机", DefaultValue = "", Length = 128)]
    [MaxLength(128)]
    public override string Host { get; set; }

    /// <summary>
    /// 数据库连接
    /// </summary>
    [Display(Name = "数据库连接"), DisplayName("数据库连接")]
    [SugarColumn(ColumnDescription = "数据库连接", DefaultValue = "", Length = 256)]
    [MaxLength(256)]
    public override string Connection { get; set; }

    /// <summary>
    /// 数据库标识
    /// </summary>
    [Display(Name = "数据库标识"), DisplayName("数据库标识")]
    [SugarColumn(ColumnDescription = "数据库标识", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string ConfigId { get; set; }

    /// <summary>
    /// 租户类型
    /// </summary>
    [Display(Name = "租户类型"), DisplayName("租户类型")]
    [SugarColumn(ColumnDescription = "租户类型", DefaultValue = "0")]
    public override TenantType TenantType { get; set; } = TenantType.Id;

    /// <summary>
    /// 数据库类型
    /// </summary>
    [Display(Name = "数据库类型"), DisplayName("数据库类型")]
    [SugarColumn(ColumnDescription = "数据库类型", DefaultValue = "0")]
    public override DatabaseType DbType { get; set; } = DatabaseType.SqlServer;

    /// <summary>
    /// 从库连接/读写分离
    /// </summary>
    [Display(Name = "从库连接/读写分离"), DisplayName("从库连接/读写分离")]
    [SugarColumn(ColumnDescription = "从库连接/读写分离", DefaultValue = "", ColumnDataType = StaticConfig.CodeFirst_BigString)]
    public override string SlaveConnections { get; set; }

    /// <summary>
    /// 社保机构代码
    /// </summary>
    [Display(Name = "社保机构代码"), DisplayName("社保机构代码")]
    [SugarColumn(ColumnDescription = "社保机构代码", DefaultValue = "")]
    public override string SSIC { get; set; }

    /// <summary>
    /// 机构地域
    /// </summary>
    [Display(Name = "机构地域"), DisplayName("机构地域")]
    [SugarColumn(ColumnDescription = "机构地域", DefaultValue = "0")]
    public override InstitutionalTerritory InstitutionalTerritory { get; set; } = InstitutionalTerritory.Localized;

    /// <summary>
    /// 排序
    /// </summary>
    [Display(Name = "排序"), DisplayName("排序")]
    [SugarColumn(ColumnDescription = "排序", DefaultValue = "0")]
    public override int OrderNo { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [Display(Name = "备注"), DisplayName("备注")]
    [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 128)]
    [MaxLength(128)]
    public override string Remark { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    [Display(Name = "状态"), DisplayName("状态")]
    [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
    public override BaseStatus Status { get; set; } = BaseStatus.Enable;

    /// <summary>
    /// 创建时间
    /// </summary>
    [Display(Name = "创建时间"), DisplayName("创建时间")]
    [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
    public override DateTime? CreateTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 创建者姓名
    /// </summary>
    [Display(Name = "创建者姓名"), DisplayName("创建者姓名")]
    [SugarColumn(ColumnDescription = "创建者姓名", DefaultValue = "", Length = 64, IsOnlyIgnoreUpdate = true)]
    [MaxLength(64)]
    public override string CreateUserName { get; set; }

    /// <summary>
    /// 创建者Id
    /// </summary>
    [Display(Name = "创建者Id"), DisplayName("创建者Id")]
    [SugarColumn(ColumnDescription = "创建者Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    public override long CreateBy { get; set; }

    /// <summary>
    /// 创建者
    /// </summary>
    [Display(Name = "创建者"), DisplayName("创建者")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
    [System.Text.Json.Serialization.JsonIgnore]
    public override User CreateUser { get; set; }

    /// <summary>
    /// 修改时间
    /// </summary>
    [Display(Name = "修改时间"), DisplayName("修改时间")]
    [SugarColumn(ColumnDescription = "修改时间")]
    public override DateTime? ModifyTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 修改者姓名
    /// </summary>
    [Display(Name = "修改者姓名"), DisplayName("修改者姓名")]
    [SugarColumn(ColumnDescription = "修改者姓名", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string ModifyUserName { get; set; }

    /// <summary>
    /// 修改者Id
    /// </summary>
    [Display(Name = "修改者Id"), DisplayName("修改者Id")]
    [SugarColumn(ColumnDescription = "修改者Id", DefaultValue = "0")]
    public override long ModifyBy { get; set; }

    /// <summary>
    /// 修改者
    /// </summary>
    [Display(Name = "修改者"), DisplayName("修改者")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
    [System.Text.Json.Serialization.JsonIgnore]
    public override User ModifyUser { get; set; }

    /// <summary>
    /// 是否已删除
    /// </summary>
    [Display(Name = "是否已删除"), DisplayName("是否已删除")]
    [SugarColumn(ColumnDescription = "是否已删除", DefaultValue = "0")]
    public override bool IsDeleted { get; set; }

    /// <summary>
    /// 机构Id
    /// </summary>
    [Display(Name = "机构Id"), DisplayName("机构Id")]
    [SugarColumn(ColumnDescription = "机构Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Organization), nameof(Organization.Id))]
    public override long OrgId { get; set; }

    /// <summary>
    /// 机构
    /// </summary>
    [Display(Name = "机构"), DisplayName("机构")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(Tenant.OrgId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Organization Organization { get; set; }

    /// <summary>
    /// 用户Id
    /// </summary>
    [Display(Name = "用户Id"), DisplayName("用户Id")]
    [SugarColumn(ColumnDescription = "用户Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(User), nameof(User.Id))]
    public override long UserId { get; set; }

    /// <summary>
    /// 用户
    /// </summary>
    [Display(Name = "用户"), DisplayName("用户")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(Tenant.UserId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual User User { get; set; }
}
