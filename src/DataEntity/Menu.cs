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
    /// 系统菜单数据模型实体类
    /// <para>系统菜单表</para>
    /// </summary>
    [Serializable]
    [SugarTable("Menu", "系统菜单表")]
    [Table("Menu")]
    [SysTable]
    [SugarIndex("index_{table}_CT", nameof(CreateTime), OrderByType.Asc, IsUnique = false)]
    [SugarIndex("index_{table}_T", nameof(Title), OrderByType.Asc, IsUnique = false)]
    [SugarIndex("index_{table}_T2", nameof(Type), OrderByType.Asc, IsUnique = false)]
    [Description("系统菜单数据模型实体类"), DisplayName("系统菜单数据模型实体类")]
    public class Menu : Rendanix.Model.Menu<Menu, User>, IEntity
    {
        /// <summary>
        /// 菜单主键Id
        /// </summary>
        [Key]
        [Required]
        [Display(Name = "菜单主键Id")]
        [DisplayName("菜单主键Id")]
        [SugarColumn(ColumnDescription = "菜单主键Id", IsPrimaryKey = true)]
        public override long Id { get; set; }

        /// <summary>
        /// 父Id
        /// </summary>
        [Display(Name = "父Id")]
        [DisplayName("父Id")]
        [SugarColumn(ColumnDescription = "父Id", DefaultValue = "0")]
        [System.ForeignKey("Menu", "Id", Update = default, Delete = default, IsCheck = false, IsReplication = false)]
        public override long ParentId { get; set; }

        /// <summary>
        /// 菜单类型
        /// </summary>
        [Display(Name = "菜单类型")]
        [DisplayName("菜单类型")]
        [SugarColumn(ColumnDescription = "菜单类型", DefaultValue = "0")]
        public override MenuType Type { get; set; }

        /// <summary>
        /// 路由名称
        /// </summary>
        [Display(Name = "路由名称")]
        [DisplayName("路由名称")]
        [SugarColumn(ColumnDescription = "路由名称", Length = 64, DefaultValue = "")]
        [MaxLength(64)]
        public override string Name { get; set; }

        /// <summary>
        /// 路由地址
        /// </summary>
        [Display(Name = "路由地址")]
        [DisplayName("路由地址")]
        [SugarColumn(ColumnDescription = "路由地址", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Path { get; set; }

        /// <summary>
        /// 组件路径
        /// </summary>
        [Display(Name = "组件路径")]
        [DisplayName("组件路径")]
        [SugarColumn(ColumnDescription = "组件路径", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Component { get; set; }

        /// <summary>
        /// 重定向
        /// </summary>
        [Display(Name = "重定向")]
        [DisplayName("重定向")]
        [SugarColumn(ColumnDescription = "重定向", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Redirect { get; set; }

        /// <summary>
        /// 权限标识
        /// </summary>
        [Display(Name = "权限标识")]
        [DisplayName("权限标识")]
        [SugarColumn(ColumnDescription = "权限标识", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Permission { get; set; }

        /// <summary>
        /// 菜单名称
        /// </summary>
        [Display(Name = "菜单名称")]
        [DisplayName("菜单名称")]
        [SugarColumn(ColumnDescription = "菜单名称", Length = 64, DefaultValue = "")]
        [MaxLength(64)]
        public override string Title { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "状态")]
        [DisplayName("状态")]
        [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
        public override BaseStatus Status { get; set; } = BaseStatus.Enable;

        /// <summary>
        /// 图标
        /// </summary>
        [Display(Name = "图标")]
        [DisplayName("图标")]
        [SugarColumn(ColumnDescription = "图标", Length = 128, DefaultValue = "")]
        [MaxLength(128)]
        public override string Icon { get; set; }

        /// <summary>
        /// 是否内嵌
        /// </summary>
        [Display(Name = "是否内嵌")]
        [DisplayName("是否内嵌")]
        [SugarColumn(ColumnDescription = "是否内嵌", DefaultValue = "0")]
        public override bool IsIframe { get; set; }

        /// <summary>
        /// 外链链接
        /// </summary>
        [Display(Name = "外链链接")]
        [DisplayName("外链链接")]
        [SugarColumn(ColumnDescription = "外链链接", Length = 256, DefaultValue = "")]
        [MaxLength(256)]
        public override string OutLink { get; set; }

        /// <summary>
        /// 是否隐藏
        /// </summary>
        [Display(Name = "是否隐藏")]
        [DisplayName("是否隐藏")]
        [SugarColumn(ColumnDescription = "是否隐藏", DefaultValue = "0")]
        public override bool IsHide { get; set; }

        /// <summary>
        /// 是否缓存
        /// </summary>
        [Display(Name = "是否缓存")]
        [DisplayName("是否缓存")]
        [SugarColumn(ColumnDescription = "是否缓存", DefaultValue = "0")]
        public override bool IsKeepAlive { get; set; }

        /// <summary>
        /// 是否固定
        /// </summary>
        [Display(Name = "是否固定")]
        [DisplayName("是否固定")]
        [SugarColumn(ColumnDescription = "是否固定", DefaultValue = "0")]
        public override bool IsAffix { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [Display(Name = "排序")]
        [DisplayName("排序")]
        [SugarColumn(ColumnDescription = "排序", DefaultValue = "0")]
        public override int OrderNo { get; set; }

        /// <summary>
        /// 菜单子项
        /// </summary>
        [Display(Name = "菜单子项")]
        [DisplayName("菜单子项")]
        [SugarColumn(IsIgnore = true)]
        public override IEnumerable<Menu> Children { get; set; } = new List<Menu>();

        /// <summary>
        /// 应用 Id
        /// </summary>
        [Display(Name = "应用 Id")]
        [DisplayName("应用 Id")]
        [SugarColumn(ColumnDescription = "应用 Id", DefaultValue = "0")]
        public override long AppId { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Display(Name = "备注")]
        [DisplayName("备注")]
        [SugarColumn(ColumnDescription = "备注", Length = 256, DefaultValue = "")]
        [MaxLength(256)]
        public override string Remark { get; set; }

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
        /// 是否已删除
        /// </summary>
        [Display(Name = "是否已删除")]
        [DisplayName("是否已删除")]
        [SugarColumn(ColumnDescription = "是否已删除", DefaultValue = "0")]
        public override bool IsDeleted { get; set; }

        /// <summary>
        /// 父
        /// </summary>
        [Display(Name = "父")]
        [DisplayName("父")]
        [JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ParentId))]
        public virtual Menu Parent { get; set; }

    }
}
