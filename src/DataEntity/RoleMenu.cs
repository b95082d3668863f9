using Rendanix.Model;

using Newtonsoft.Json;

using SqlSugar;

using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 系统角色菜单数据模型实体类
/// </summary>
[Description("系统角色菜单数据模型实体类")]
[DisplayName("系统角色菜单数据模型实体类")]
[SugarTable("RoleMenu", "系统角色菜单表")]
[Table("RoleMenu")]
[SysTable]
[SugarIndex("index_{table}_unique", nameof(RoleMenu.RoleId), OrderByType.Asc, nameof(RoleMenu.MenuId), OrderByType.Asc, true)]
[Serializable]
public class RoleMenu : RoleMenu<Menu>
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
    /// 菜单Id
    /// </summary>
    [Display(Name = "菜单Id"), DisplayName("菜单Id")]
    [SugarColumn(ColumnDescription = "菜单Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Menu), nameof(Menu.Id))]
    public override long MenuId { get; set; }

    /// <summary>
    /// 菜单
    /// </summary>
    [Display(Name = "菜单"), DisplayName("菜单")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(RoleMenu.MenuId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public override Menu Menu { get; set; }

    /// <summary>
    /// 角色
    /// </summary>
    [Display(Name = "角色"), DisplayName("角色")]
    [JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(RoleMenu.RoleId))]
    [System.Text.Json.Serialization.JsonIgnore]
    public virtual Role Role { get; set; }
}
