using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Rendanix.Model;
using SqlSugar;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 系统职位角色数据实体类
    /// </summary>
    [Serializable]
    [SqlSugar.SugarTable("PositionRole", "系统职位角色表"), Table("PositionRole"), SysTable]
    [Description("系统职位角色数据模型实体类"), DisplayName("系统职位角色数据模型实体类")]
    [SugarIndex("index_{table}_unique", nameof(OrgId), SqlSugar.OrderByType.Asc, nameof(PositionId), SqlSugar.OrderByType.Asc, nameof(RoleId), SqlSugar.OrderByType.Asc, true)]
    public class PositionRole : PositionRole<Organization, Position, Role>, IDataEntity
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [Key, Required, Display(Name = "主键Id"), DisplayName("主键Id")]
        [SqlSugar.SugarColumn(IsPrimaryKey = true, ColumnDescription = "主键Id")]
        public override long Id { get; set; }

        /// <summary>
        /// 直属机构Id
        /// </summary>
        [Display(Name = "直属机构Id"), DisplayName("直属机构Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "直属机构Id")]
        [System.ForeignKey(nameof(Organization), nameof(Organization.Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict)]
        public override long OrgId { get; set; } = 0;

        /// <summary>
        /// 职位Id
        /// </summary>
        [Display(Name = "职位Id"), DisplayName("职位Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "职位Id")]
        [System.ForeignKey(nameof(Position), nameof(Position.Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict)]
        public override long PositionId { get; set; } = 0;

        /// <summary>
        /// 角色Id
        /// </summary>
        [Display(Name = "角色Id"), DisplayName("角色Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "角色Id")]
        [System.ForeignKey(nameof(Role), nameof(Role.Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict)]
        public override long RoleId { get; set; } = 0;

        /// <summary>
        /// 直属机构
        /// </summary>
        [Display(Name = "直属机构"), DisplayName("直属机构")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(OrgId))]
        public override Organization Organization { get; set; } = default!;

        /// <summary>
        /// 职位
        /// </summary>
        [Display(Name = "职位"), DisplayName("职位")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(PositionId))]
        public override Position Position { get; set; } = default!;

        /// <summary>
        /// 角色
        /// </summary>
        [Display(Name = "角色"), DisplayName("角色")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(RoleId))]
        public override Role Role { get; set; } = default!;
    }
}
