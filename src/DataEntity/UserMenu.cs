using Rendanix.Model;
using Furion.DatabaseAccessor;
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
    /// 系统用户菜单表
    /// </summary>
    [Table($"{nameof(UserMenu)}")]
    [SugarTable($"{nameof(UserMenu)}", TableDescription = "系统用户菜单快捷导航表")]
    [SysTable]
    [Description("系统用户菜单快捷导航数据模型实体类")]
    [DisplayName("系统用户菜单快捷导航数据模型实体类")]
    [Serializable]
    [SugarIndex("index_{table}_unique", nameof(UserMenu.UserId), OrderByType.Asc, nameof(UserMenu.MenuId), OrderByType.Asc, true)] // 新增索引

    public class UserMenu : Rendanix.Model.UserMenu<User, Menu>, IDataEntity
    {
        /// <inheritdoc/>
        [DisplayName("主键Id")]
        [Display(Name = "主键Id")]
        [Key]
        [Required]
        [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
        public override long Id { get; set; }

        /// <inheritdoc/>
        [DisplayName("用户Id")]
        [Display(Name = "用户Id")]
        [SugarColumn(ColumnDescription = "用户Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(User), nameof(User.Id))]
        public override long UserId { get; set; }

        /// <inheritdoc/>
        [DisplayName("菜单Id")]
        [Display(Name = "菜单Id")]
        [SugarColumn(ColumnDescription = "菜单Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(Menu), nameof(Menu.Id))]
        public override long MenuId { get; set; }

        /// <inheritdoc/>
        [DisplayName("菜单")]
        [Display(Name = "菜单")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(MenuId))]
        public override Menu Menu { get; set; }

        /// <inheritdoc/>
        [DisplayName("用户")]
        [Display(Name = "用户")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(UserId))]
        public override User User { get; set; }
    }
}
