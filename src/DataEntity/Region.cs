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
    /// 系统行政地区数据模型实体类
    /// </summary>
    [SugarTable("Region", "系统行政地区表")]
    [Table("Region")]
    [SysTable]
    [SugarIndex($"index_{{table}}_C", nameof(Code), OrderByType.Asc, false)]
    [SugarIndex($"index_{{table}}_N", nameof(Name), OrderByType.Asc, false)]
    [DisplayName("系统行政地区数据模型实体类")]
    [Description("系统行政地区数据模型实体类")]
    [Serializable]
    public class Region : Rendanix.Model.Region<Region>
    {
        /// <summary>
        /// 机构子项
        /// </summary>
        [Display(Name = "机构子项")]
        [DisplayName("机构子项")]
        [SugarColumn(IsIgnore = true)]
        public override IEnumerable<Region> Children { get ; set ; }
        /// <summary>
        /// 主键Id
        /// </summary>
        [Key]
        [Required]
        [Display(Name = "主键Id")]
        [DisplayName("主键Id")]
        [SugarColumn(ColumnDescription = "主键Id", IsPrimaryKey = true)]
        public override long Id { get; set; }

        /// <summary>
        /// 父级Id
        /// </summary>
        [Display(Name = "父级Id")]
        [DisplayName("父级Id")]
        [SugarColumn(ColumnDescription = "父级Id", DefaultValue = "0")]
        [System.ForeignKey(nameof(Region), nameof(Id), Update = ForeignKeyRule.Restrict, Delete = ForeignKeyRule.Restrict, IsCheck = false, IsReplication = false)]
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
        /// 简称
        /// </summary>
        [Display(Name = "简称")]
        [DisplayName("简称")]
        [SugarColumn(ColumnDescription = "简称", DefaultValue = "", Length = 32)]
        [MaxLength(32)]
        public override string ShortName { get; set; }

        /// <summary>
        /// 组合名
        /// </summary>
        [Display(Name = "组合名")]
        [DisplayName("组合名")]
        [SugarColumn(ColumnDescription = "组合名", DefaultValue = "", Length = 64)]
        [MaxLength(64)]
        public override string MergerName { get; set; }

        /// <summary>
        /// 行政代码
        /// </summary>
        [Display(Name = "行政代码")]
        [DisplayName("行政代码")]
        [SugarColumn(ColumnDescription = "行政代码", DefaultValue = "", Length = 32)]
        [MaxLength(32)]
        public override string Code { get; set; }

        /// <summary>
        /// 邮政编码
        /// </summary>
        [Display(Name = "邮政编码")]
        [DisplayName("邮政编码")]
        [SugarColumn(ColumnDescription = "邮政编码", DefaultValue = "", Length = 6)]
        [MaxLength(6)]
        public override string ZipCode { get; set; }

        /// <summary>
        /// 区号
        /// </summary>
        [Display(Name = "区号")]
        [DisplayName("区号")]
        [SugarColumn(ColumnDescription = "区号", DefaultValue = "", Length = 6)]
        [MaxLength(6)]
        public override string CityCode { get; set; }

        /// <summary>
        /// 层级
        /// </summary>
        [Display(Name = "层级")]
        [DisplayName("层级")]
        [SugarColumn(ColumnDescription = "层级", DefaultValue = "0")]
        public override int Level { get; set; }

        /// <summary>
        /// 拼音
        /// </summary>
        [Display(Name = "拼音")]
        [DisplayName("拼音")]
        [SugarColumn(ColumnDescription = "拼音", DefaultValue = "", Length = 128)]
        [MaxLength(128)]
        public override string PinYin { get; set; }

        /// <summary>
        /// 经度
        /// </summary>
        [Display(Name = "经度")]
        [DisplayName("经度")]
        [SugarColumn(ColumnDescription = "经度", DefaultValue = "0", Length = 18, DecimalDigits = 4)]
        public override decimal Longitude { get; set; }

        /// <summary>
        /// 纬度
        /// </summary>
        [Display(Name = "纬度")]
        [DisplayName("纬度")]
        [SugarColumn(ColumnDescription = "纬度", DefaultValue = "0", Length = 18, DecimalDigits = 4)]
        public override decimal Latitude { get; set; }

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
        /// 父级
        /// </summary>
        [Display(Name = "父级")]
        [DisplayName("父级")]
        [Newtonsoft.Json.JsonIgnore]
        [JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ParentId))]

        public virtual Region Parent { get; set; }
    }
}
