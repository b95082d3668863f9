using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Rendanix.Model;
using SqlSugar;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 病人基础信息数据实体类
    /// </summary>
    [Serializable]
    [SqlSugar.SugarTable("Patient", "病人基础信息表（数据来源：外部同步）表"), Table("Patient"), SysTable]
    [Description("病人基础信息数据模型实体类"), DisplayName("病人基础信息数据模型实体类")]
    [SugarIndex("index_{table}_N", nameof(Name), SqlSugar.OrderByType.Asc, false)]
    [SugarIndex("index_{table}_CT", nameof(CreateTime), SqlSugar.OrderByType.Asc, false)]
    [SugarIndex("index_{table}_BD", nameof(BirthDate), SqlSugar.OrderByType.Asc, false)]
    [SugarIndex("index_{table}_ci", nameof(CardType), OrderByType.Asc, nameof(IdCardNum), OrderByType.Asc, true)]
    public class Patient : Patient<User>, IDataEntity
    {
        /// <summary>
        /// 主键Id
        /// </summary>
        [Key, Required, Display(Name = "主键Id"), DisplayName("主键Id")]
        [SqlSugar.SugarColumn(IsPrimaryKey = true, ColumnDescription = "主键Id")]
        public override long Id { get; set; }

        /// <summary>
        /// 病人姓名
        /// </summary>
        [Display(Name = "病人姓名"), DisplayName("病人姓名")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "病人姓名（生成检索码）")]
        [MaxLength(64)]
        public override string Name { get; set; } = default!;


        /// <summary>
        /// 出生日期
        /// </summary>
        [Display(Name = "出生日期"), DisplayName("出生日期")]
        [SqlSugar.SugarColumn(DefaultValue = "1753-01-01 00:00:00", ColumnDescription = "出生日期")]
        public override DateTime BirthDate { get; set; } = Convert.ToDateTime("1753-01-01 00:00:00");

        /// <summary>
        /// 病人性别（0：其他；1：男；2：女）
        /// </summary>
        [Display(Name = "病人性别"), DisplayName("病人性别")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "病人性别（0：其他；1：男；2：女）")]
        public override Gender Gender { get; set; } = Gender.Other;

        /// <summary>
        /// 证件类型（0：身份证；1：护照；2：出生证；3：港澳台通行证；4：外国人居留证；5：营业执行；6：户口簿；99：其他）
        /// </summary>
        [Display(Name = "证件类型"), DisplayName("证件类型")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "证件类型（0：身份证；1：护照；2：出生证；3：港澳台通行证；4：外国人居留证；5：营业执行；6：户口簿；99：其他）")]
        public override CardType CardType { get; set; } = CardType.Identification;

        /// <summary>
        /// 证件号码
        /// </summary>
        [Display(Name = "证件号码"), DisplayName("证件号码")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 32, ColumnDescription = "证件号码")]
        [MaxLength(32)]
        public override string IdCardNum { get; set; } = default!;


        /// <summary>
        /// 手机号码
        /// </summary>
        [Display(Name = "手机号码"), DisplayName("手机号码")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 32, ColumnDescription = "手机号码")]
        [MaxLength(32)]
        public override string Phone { get; set; } = default!;


        /// <summary>
        /// 邮箱
        /// </summary>
        [Display(Name = "邮箱"), DisplayName("邮箱")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "邮箱")]
        [MaxLength(64)]
        public override string Email { get; set; } = default!;


        /// <summary>
        /// 家庭住址
        /// </summary>
        [Display(Name = "家庭住址"), DisplayName("家庭住址")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 256, ColumnDescription = "家庭住址")]
        [MaxLength(256)]
        public override string Address { get; set; } = default!;


        /// <summary>
        /// 工作单位
        /// </summary>
        [Display(Name = "工作单位"), DisplayName("工作单位")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 256, ColumnDescription = "工作单位")]
        [MaxLength(256)]
        public override string CompanyName { get; set; } = default!;


        /// <summary>
        /// 职级
        /// </summary>
        [Display(Name = "职级"), DisplayName("职级")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 32, ColumnDescription = "职级")]
        [MaxLength(32)]
        public override string Rank { get; set; } = default!;


        /// <summary>
        /// 在职状态（0：在职；1：离休；2：注销）
        /// </summary>
        [Display(Name = "在职状态"), DisplayName("在职状态")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "在职状态（0：在职；1：离休；2：注销）")]
        public override EmploymentStatus EmploymentStatus { get; set; } = EmploymentStatus.OnJob;

        /// <summary>
        /// 文化程度
        /// </summary>
        [Display(Name = "文化程度"), DisplayName("文化程度")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "文化程度")]
        public override CultureLevel CultureLevel { get; set; } = CultureLevel.UnknowLevel;

        /// <summary>
        /// 政治面貌
        /// </summary>
        [Display(Name = "政治面貌"), DisplayName("政治面貌")]
        [SqlSugar.SugarColumn(DefaultValue = "13", ColumnDescription = "政治面貌")]
        public override PoliticalStatus PoliticalStatus { get; set; } = PoliticalStatus.Masses;

        /// <summary>
        /// 毕业院校
        /// </summary>
        [Display(Name = "毕业院校"), DisplayName("毕业院校")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 128, ColumnDescription = "毕业院校")]
        [MaxLength(128)]
        public override string College { get; set; } = default!;


        /// <summary>
        /// 紧急联系人
        /// </summary>
        [Display(Name = "紧急联系人"), DisplayName("紧急联系人")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 32, ColumnDescription = "紧急联系人")]
        [MaxLength(32)]
        public override string EmergencyContact { get; set; } = default!;


        /// <summary>
        /// 紧急联系人电话
        /// </summary>
        [Display(Name = "紧急联系人电话"), DisplayName("紧急联系人电话")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 16, ColumnDescription = "紧急联系人电话")]
        [MaxLength(16)]
        public override string EmergencyPhone { get; set; } = default!;


        /// <summary>
        /// 紧急联系人地址
        /// </summary>
        [Display(Name = "紧急联系人地址"), DisplayName("紧急联系人地址")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 256, ColumnDescription = "紧急联系人地址")]
        [MaxLength(256)]
        public override string EmergencyAddress { get; set; } = default!;


        /// <summary>
        /// 个人简介
        /// </summary>
        [Display(Name = "个人简介"), DisplayName("个人简介")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 512, ColumnDescription = "个人简介")]
        [MaxLength(512)]
        public override string Introduction { get; set; } = default!;

        /// <summary>
        /// 检索码
        /// </summary>
        [Display(Name = "检索码"), DisplayName("检索码")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 16, ColumnDescription = "检索码")]
        [MaxLength(16)]
        [Retrieval("Name")]
        public override string RetrievalCode { get; set; } = default!;

        /// <summary>
        /// 备注
        /// </summary>
        [Display(Name = "备注"), DisplayName("备注")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 1024, ColumnDescription = "备注")]
        [MaxLength(1024)]
        public override string Remark { get; set; } = default!;

        /// <summary>
        /// 创建者姓名
        /// </summary>
        [Display(Name = "创建者姓名"), DisplayName("创建者姓名")]
        [SqlSugar.SugarColumn(DefaultValue = "", Length = 64, ColumnDescription = "创建者姓名", IsOnlyIgnoreUpdate = true)]
        [MaxLength(64)]
        public override string CreateUserName { get; set; } = default!;

        /// <summary>
        /// 创建时间
        /// </summary>
        [Display(Name = "创建时间"), DisplayName("创建时间")]
        [SqlSugar.SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
        public override DateTime? CreateTime { get; set; }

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
        public override DateTime? ModifyTime { get; set; }

        /// <summary>
        /// 软删除
        /// </summary>
        [Display(Name = "软删除"), DisplayName("软删除")]
        [SqlSugar.SugarColumn(DefaultValue = "0", ColumnDescription = "软删除")]
        public override bool IsDeleted { get; set; } = false;
    }
}
