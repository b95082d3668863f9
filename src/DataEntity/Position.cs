using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Rendanix.Model;
using SqlSugar;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 职位数据实体类
    /// </summary>
    [Serializable]
    [SqlSugar.SugarTable("Position", "系统职位表"), Table("Position"), SysTable]
    [Description("系统职位数据模型实体类"), DisplayName("系统职位数据模型实体类")]
    [SugarIndex("index_{table}_C", nameof(TenantId), SqlSugar.OrderByType.Asc, nameof(Code), SqlSugar.OrderByType.Asc, true)]
    [SugarIndex("index_{table}_CT", nameof(CreateTime), SqlSugar.OrderByType.Asc, false)]
    [SugarIndex("index_{table}_N", nameof(TenantId), SqlSugar.OrderByType.Asc, nameof(Name), SqlSugar.OrderByType.Asc, true)]
    public class Position : Position<User>, IDataEntity
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [Key, Required, Display(Name = "主键Id"), DisplayName("主键Id")]
        [SqlSugar.SugarColumn(IsPrimaryKey = true, ColumnDescription = "主键Id")]
        public override long Id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [Display(Name = "名称"), DisplayName("名称")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "名称")]
        [MaxLength(64)]
        public override string Name { get; set; } = default!;


        /// <summary>
        /// 编码
        /// </summary>
        [Display(Name = "编码"), DisplayName("编码")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "编码")]
        [MaxLength(64)]
        public override string Code { get; set; } = default!;


        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "状态"), DisplayName("状态")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "状态")]
        public override BaseStatus Status { get; set; } = BaseStatus.Normal;

        /// <summary>
        /// 排序
        /// </summary>
        [Display(Name = "排序"), DisplayName("排序")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "排序")]
        public override int OrderNo { get; set; } = 0;

        /// <summary>
        /// 备注
        /// </summary>
        [Display(Name = "备注"), DisplayName("备注")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 128, ColumnDescription = "备注")]
        [MaxLength(128)]
        public override string Remark { get; set; } = default!;


        /// <summary>
        /// 租户Id
        /// </summary>
        [Display(Name = "租户Id"), DisplayName("租户Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "租户Id", IsOnlyIgnoreUpdate = true)]
        [System.ForeignKey(nameof(Tenant), nameof(Tenant.Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict)]
        public override long TenantId { get; set; } = 0;

        /// <summary>
        /// 创建时间
        /// </summary>
        [Display(Name = "创建时间"), DisplayName("创建时间")]
        [SqlSugar.SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
        public override DateTime? CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 创建者姓名
        /// </summary>
        [Display(Name = "创建者姓名"), DisplayName("创建者姓名")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "创建者姓名", IsOnlyIgnoreUpdate = true)]
        [MaxLength(64)]
        public override string CreateUserName { get; set; } = default!;

        /// <summary>
        /// 创建者Id
        /// </summary>
        [Display(Name = "创建者Id"), DisplayName("创建者Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "创建者Id", IsOnlyIgnoreUpdate = true)]
        public override long CreateBy { get; set; } = 0;

        /// <summary>
        /// 创建者
        /// </summary>
        [Display(Name = "创建者"), DisplayName("创建者")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
        public override User CreateUser { get; set; } = default!;

        /// <summary>
        /// 修改者姓名
        /// </summary>
        [Display(Name = "修改者姓名"), DisplayName("修改者姓名")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "修改者姓名")]
        [MaxLength(64)]
        public override string ModifyUserName { get; set; } = default!;

        /// <summary>
        /// 修改者Id
        /// </summary>
        [Display(Name = "修改者Id"), DisplayName("修改者Id")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "修改者Id")]
        public override long ModifyBy { get; set; } = 0;

        /// <summary>
        /// 修改者
        /// </summary>
        [Display(Name = "修改者"), DisplayName("修改者")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
        public override User ModifyUser { get; set; } = default!;

        /// <summary>
        /// 修改时间
        /// </summary>
        [Display(Name = "修改时间"), DisplayName("修改时间")]
        [SqlSugar.SugarColumn(ColumnDescription = "修改时间")]
        public override DateTime? ModifyTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 是否已删除
        /// </summary>
        [Display(Name = "是否已删除"), DisplayName("是否已删除")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "是否已删除")]
        public override bool IsDeleted { get; set; } = false;

        /// <summary>
        /// 租户
        /// </summary>
        [Display(Name = "租户"), DisplayName("租户")]
        [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(TenantId))]
        public virtual Tenant Tenant { get; set; } = default!;
    }
}
