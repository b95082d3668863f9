using Rendanix.Model;

using Newtonsoft.Json;

using SqlSugar;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 系统角色数据模型实体类
/// </summary>
[Description("系统角色数据模型实体类")]
[DisplayName("系统角色数据模型实体类")]
[SugarTable("Role", "系统角色表")]
[Table("Role")]
[SysTable]
[SugarIndex("index_{table}_CT", nameof(Role.CreateTime), OrderByType.Asc, false)]
[SugarIndex("index_{table}_C", nameof(Role.Code), OrderByType.Asc, false)]
[SugarIndex("index_{table}_N", nameof(Role.Name), OrderByType.Asc, false)]
[Serializable]
public class Role : Role<User>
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
    /// 名称
    /// </summary>
    [Display(Name = "名称"), DisplayName("名称")]
    [SugarColumn(ColumnDescription = "名称", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string Name { get; set; }

    /// <summary>
    /// 编码
    /// </summary>
    [Display(Name = "编码"), DisplayName("编码")]
    [SugarColumn(ColumnDescription = "编码", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string Code { get; set; }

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
    /// 租户Id
    /// </summary>
    [Display(Name = "租户Id"), DisplayName("租户Id")]
    [SugarColumn(ColumnDescription = "租户Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    [System.ForeignKey(nameof(Tenant), nameof(Tenant.Id))]
    public override long TenantId { get; set; }

    /// <summary>
    /// 数据范围
    /// </summary>
    [Display(Name = "数据范围"), DisplayName("数据范围")]
    [SugarColumn(ColumnDescription = "数据范围", DefaultValue = "0")]
    public override DataScope DataScope { get; set; } = DataScope.All;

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
    /// 租户
    /// </summary>
    [Display(Name = "租户"), DisplayName("租户")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(TenantId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Tenant Tenant { get; set; }
}
