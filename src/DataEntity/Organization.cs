using Rendanix.Model;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 机构数据模型数据模型实体类
    /// </summary>
    [SugarTable("Organization", "机构数据模型表")]
    [Table("Organization")]
    [SysTable]
    [SugarIndex($"index_{{table}}_C", nameof(TenantId), OrderByType.Asc, nameof(ParentId), OrderByType.Asc, nameof(Code), OrderByType.Asc, true)]
    [SugarIndex($"index_{{table}}_CT", nameof(CreateTime), OrderByType.Asc)]
    [SugarIndex($"index_{{table}}_N", nameof(TenantId), OrderByType.Asc, nameof(ParentId), OrderByType.Asc, nameof(Name), OrderByType.Asc, true)]
    [SugarIndex($"index_{{table}}_T", nameof(Type), OrderByType.Asc)]
    [DisplayName("机构数据模型数据模型实体类")]
    [Description("机构数据模型数据模型实体类")]
    [Serializable]
    public class Organization : Rendanix.Model.Organization<Organization, User>
    {
        /// <summary>
        /// 机构子项
        /// </summary>
        [Display(Name = "机构子项")]
        [DisplayName("机构子项")]
        [SugarColumn(IsIgnore = true)]
        public override IEnumerable<Organization> Children { get ; set ; }
        /// <summary>
        /// 机构Id
        /// </summary>
        [Key]
        [Required]
        [Display(Name = "机构Id")]
        [DisplayName("机构Id")]
        [SugarColumn(ColumnDescription = "机构Id", IsPrimaryKey = true)]
        public override long Id { get; set; }

        /// <summary>
        /// 父级Id
        /// </summary>
        [Display(Name = "父级Id")]
        [DisplayName("父级Id")]
        [SugarColumn(ColumnDescription = "父级Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(Organization), nameof(Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict, IsCheck = false, IsReplication = false)]
        public override long ParentId { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        [Display(Name = "名称")]
        [DisplayName("名称")]
        [SugarColumn(ColumnDescription = "名称", DefaultValue = "", Length = 64)]
        [MaxLength(64)]
        public override string Name { get; set; }

        /// <summary>
        /// 编码
        /// </summary>
        [Display(Name = "编码")]
        [DisplayName("编码")]
        [SugarColumn(ColumnDescription = "编码", DefaultValue = "", Length = 64)]
        [MaxLength(64)]
        public override string Code { get; set; }

        /// <summary>
        /// 级别
        /// </summary>
        [Display(Name = "级别")]
        [DisplayName("级别")]
        [SugarColumn(ColumnDescription = "级别", DefaultValue = "0")]
        public override Model.HospitalLevel Level { get; set; }

        /// <summary>
        /// 机构类型
        /// </summary>
        [Display(Name = "机构类型")]
        [DisplayName("机构类型")]
        [SugarColumn(ColumnDescription = "机构类型", DefaultValue = "", Length = 64)]
        [MaxLength(64)]
        public override string Type { get; set; }

        /// <summary>
        /// 负责人Id
        /// </summary>
        [Display(Name = "负责人Id")]
        [DisplayName("负责人Id")]
        [SugarColumn(ColumnDescription = "负责人Id", DefaultValue = "0")]
        public override long DirectorId { get; set; }

        /// <summary>
        /// 排序
        /// </summary>
        [Display(Name = "排序")]
        [DisplayName("排序")]
        [SugarColumn(ColumnDescription = "排序", DefaultValue = "0")]
        public override int OrderNo { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        [Display(Name = "备注")]
        [DisplayName("备注")]
        [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 128)]
        [MaxLength(128)]
        public override string Remark { get; set; }

        /// <summary>
        /// 租户Id
        /// </summary>
        [Display(Name = "租户Id")]
        [DisplayName("租户Id")]
        [SugarColumn(ColumnDescription = "租户Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
        public override long TenantId { get; set; }

        /// <summary>
        /// 是否为从外部同步过来的数据
        /// </summary>
        [Display(Name = "是否为从外部同步过来的数据")]
        [DisplayName("是否为从外部同步过来的数据")]
        [SugarColumn(ColumnDescription = "是否为从外部同步过来的数据", DefaultValue = "0")]
        public override bool IsSynchronous { get; set; }

        /// <summary>
        /// 创建者姓名
        /// </summary>
        [Display(Name = "创建者姓名")]
        [DisplayName("创建者姓名")]
        [SugarColumn(ColumnDescription = "创建者姓名", DefaultValue = "", Length = 64, IsOnlyIgnoreUpdate = true)]
        [MaxLength(64)]
        public override string CreateUserName { get; set; }

        /// <summary>
        /// 创建者Id
        /// </summary>
        [Display(Name = "创建者Id")]
        [DisplayName("创建者Id")]
        [SugarColumn(ColumnDescription = "创建者Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
        public override long CreateBy { get; set; }

        /// <summary>
        /// 创建者
        /// </summary>
        [Display(Name = "创建者")]
        [DisplayName("创建者")]
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
        public override User CreateUser { get; set; }

        /// <summary>
        /// 修改者姓名
        /// </summary>
        [Display(Name = "修改者姓名")]
        [DisplayName("修改者姓名")]
        [SugarColumn(ColumnDescription = "修改者姓名", DefaultValue = "", Length = 64)]
        [MaxLength(64)]
        public override string ModifyUserName { get; set; }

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
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
        public override User ModifyUser { get; set; }

        /// <summary>
        /// 软删除
        /// </summary>
        [Display(Name = "软删除")]
        [DisplayName("软删除")]
        [SugarColumn(ColumnDescription = "软删除", DefaultValue = "0")]
        public override bool IsDeleted { get; set; }
        
        /// <summary>
        /// 父级
        /// </summary>
        [Display(Name = "父级")]
        [DisplayName("父级")]
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ParentId))]

        public virtual Organization Parent { get; set; }
        /// <summary>
        /// 负责人
        /// </summary>
        [Display(Name = "负责人")]
        [DisplayName("负责人")]
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(DirectorId))]
        public override User Director { get; set; }

        /// <summary>
        /// 状态
        /// </summary>
        [Display(Name = "状态")]
        [DisplayName("状态")]
        [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
        public override Model.BaseStatus Status { get; set; } = Model.BaseStatus.Enable;

        /// <summary>
        /// 创建时间
        /// </summary>
        [Display(Name = "创建时间")]
        [DisplayName("创建时间")]
        [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
        public override DateTime? CreateTime { get; set; } = DateTime.Now;

        /// <summary>
        /// 修改时间
        /// </summary>
        [Display(Name = "修改时间")]
        [DisplayName("修改时间")]
        [SugarColumn(ColumnDescription = "修改时间")]
        public override DateTime? ModifyTime { get; set; } = DateTime.Now;
    }
}
