using Rendanix.Model;

using Newtonsoft.Json;

using SqlSugar;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 系统角色机构数据模型实体类
/// </summary>
[Description("系统角色机构数据模型实体类")]
[DisplayName("系统角色机构数据模型实体类")]
[SugarTable("RoleOrganization", "系统角色机构表")]
[Table("RoleOrganization")]
[SysTable]
[SugarIndex("index_{table}_unique", nameof(RoleOrganization.OrgId), OrderByType.Asc, nameof(RoleOrganization.RoleId), OrderByType.Asc, true)]
[Serializable]
public class RoleOrganization : RoleOrganization<Organization>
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
    /// 角色Id
    /// </summary>
    [Display(Name = "角色Id"), DisplayName("角色Id")]
    [SugarColumn(ColumnDescription = "角色Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Role), nameof(Role.Id))]
    public override long RoleId { get; set; }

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
    [Navigate(NavigateType.OneToOne, nameof(RoleOrganization.OrgId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public override Organization Organization { get; set; }

    /// <summary>
    /// 角色
    /// </summary>
    [Display(Name = "角色"), DisplayName("角色")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(RoleOrganization.RoleId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Role Role { get; set; }
}
