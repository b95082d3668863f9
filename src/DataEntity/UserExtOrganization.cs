using Rendanix.Model;
using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 系统用户扩展机构数据模型实体类
/// </summary>
[Serializable]
[SugarTable("UserExtOrganization", "系统用户扩展机构表")]
[Table("UserExtOrganization")]
[SysTable]
[SugarIndex("index_{table}_unique", nameof(OrgId), OrderByType.Asc, nameof(PositionId), OrderByType.Asc, nameof(UserId), OrderByType.Asc, true)]
[Description("系统用户扩展机构数据模型实体类")]
[DisplayName("系统用户扩展机构数据模型实体类")]
public class UserExtOrganization : Rendanix.Model.UserExtOrganization<Organization, Position, User>, IDataEntity, Rendanix.Model.IEntity
{
    /// <summary>
    /// 主键Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Key]
    [Required]
    [Display(Name = "主键Id")]
    [DisplayName("主键Id")]
    [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
    public override long Id { get; set; }

    /// <summary>
    /// 用户Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "用户Id")]
    [DisplayName("用户Id")]
    [SugarColumn(ColumnDescription = "用户Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(User), nameof(User.Id))]
    public override long UserId { get; set; }

    /// <summary>
    /// 机构Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "机构Id")]
    [DisplayName("机构Id")]
    [SugarColumn(ColumnDescription = "机构Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Organization), nameof(Organization.Id))]
    public override long OrgId { get; set; }

    /// <summary>
    /// 职位Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "职位Id")]
    [DisplayName("职位Id")]
    [SugarColumn(ColumnDescription = "职位Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Position), nameof(Position.Id))]
    public override long PositionId { get; set; }

    /// <summary>
    /// 工号
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     abcdef
    /// </remarks>
    [Display(Name = "工号")]
    [DisplayName("工号")]
    [SugarColumn(ColumnDescription = "工号", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string JobNum { get; set; }

    /// <summary>
    /// 职级
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     abcdef
    /// </remarks>
    [Display(Name = "职级")]
    [DisplayName("职级")]
    [SugarColumn(ColumnDescription = "职级", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string PositionLevel { get; set; }

    /// <summary>
    /// 入职日期
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     2020-01-01 00:00:00
    /// </remarks>
    [Display(Name = "入职日期")]
    [DisplayName("入职日期")]
    [SugarColumn(ColumnDescription = "入职日期", DefaultValue = "1753-01-01 00:00:00")]
    public override DateTime JoinDate { get; set; }

    /// <summary>
    /// 是否为从外部同步过来的数据
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     true
    /// </remarks>
    [Display(Name = "是否为从外部同步过来的数据")]
    [DisplayName("是否为从外部同步过来的数据")]
    [SugarColumn(ColumnDescription = "是否为从外部同步过来的数据", DefaultValue = "0")]
    public override bool IsSynchronous { get; set; }

    /// <summary>
    /// 机构
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     Organization实体
    /// </remarks>
    [Display(Name = "机构")]
    [DisplayName("机构")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(OrgId))]
    public override Organization Organization { get; set; }

    /// <summary>
    /// 直属职位
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     Position实体
    /// </remarks>
    [Display(Name = "职位")]
    [DisplayName("职位")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(PositionId))]
    public override Position Position { get; set; }

    /// <summary>
    /// 用户
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     User实体
    /// </remarks>
    [Display(Name = "用户")]
    [DisplayName("用户")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(UserId))]
    public override User User { get; set; }
}
