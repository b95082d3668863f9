using Rendanix.Model;
using Furion.DatabaseAccessor;
using Furion.DataValidation;
using Mapster;
using Newtonsoft.Json;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 系统用户角色表
    /// </summary>
    [Table($"{nameof(UserRole)}")]
    [SugarTable($"{nameof(UserRole)}", TableDescription = "系统用户角色表")]
    [SysTable]
    [Description("系统用户角色数据模型实体类")]
    [DisplayName("系统用户角色数据模型实体类")]
    [Serializable]
    [SugarIndex("index_{table}_unique", nameof(UserRole.UserId), OrderByType.Asc, nameof(UserRole.RoleId), OrderByType.Asc, true)] // 新增索引
    public class UserRole : IDataEntity, IBaseId, IUserId, IRoleId
    {
        /// <inheritdoc/>
        [DisplayName("主键Id")]
        [Display(Name = "主键Id")]
        [Key]
        [Required]
        [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        /// <inheritdoc/>
        [DisplayName("用户Id")]
        [Display(Name = "用户Id")]
        [SugarColumn(ColumnDescription = "用户Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(User), nameof(User.Id))]
        public virtual long UserId { get; set; }

        /// <inheritdoc/>
        [DisplayName("角色Id")]
        [Display(Name = "角色Id")]
        [SugarColumn(ColumnDescription = "角色Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(Role), nameof(Role.Id))]
        public virtual long RoleId { get; set; }

        /// <inheritdoc/>
        [DisplayName("角色")]
        [Display(Name = "角色")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(RoleId))]
        public virtual Role Role { get; set; }

        /// <inheritdoc/>
        [DisplayName("用户")]
        [Display(Name = "用户")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(UserId))]
        public virtual User User { get; set; }
    }
}
