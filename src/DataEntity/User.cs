using Rendanix.Model;
using Furion.DatabaseAccessor;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Rendanix.UserCenter.DataEntity;

/// <summary>
/// 系统用户数据模型实体类
/// </summary>
[Serializable]
[SugarTable("User", "系统用户表")]
[Table("User")]
[SysTable]
[SugarIndex("index_{table}_A", nameof(Account), OrderByType.Asc)]
[SugarIndex("index_{table}_TA", nameof(TenantId), OrderByType.Asc, nameof(Account), OrderByType.Asc, true)]
[SugarIndex("index_{table}_CT", nameof(CreateTime), OrderByType.Asc)]
[SugarIndex("index_{table}_P", nameof(Phone), OrderByType.Asc)]
[Description("系统用户数据模型实体类")]
[DisplayName("系统用户数据模型实体类")]
public class User : Rendanix.Model.User<Organization, Position, User>, IDataEntity, Rendanix.Model.IEntity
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
    /// 账号
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     admin
    /// </remarks>
    [Display(Name = "账号")]
    [DisplayName("账号")]
    [SugarColumn(ColumnDescription = "账号", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string Account { get; set; }

    /// <summary>
    /// 密码
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     123456
    /// </remarks>
    [Display(Name = "密码")]
    [DisplayName("密码")]
    [SugarColumn(ColumnDescription = "密码", DefaultValue = "", Length = 512)]
    [MaxLength(512)]
    public override string Password { get; set; }

    /// <summary>
    /// 真实姓名
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     张三
    /// </remarks>
    [Display(Name = "真实姓名")]
    [DisplayName("真实姓名")]
    [SugarColumn(ColumnDescription = "真实姓名", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string RealName { get; set; }

    /// <summary>
    /// 昵称
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     张三
    /// </remarks>
    [Display(Name = "昵称")]
    [DisplayName("昵称")]
    [SugarColumn(ColumnDescription = "昵称", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string NickName { get; set; }

    /// <summary>
    /// 头像
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     http://www.xxx.cn/a.jpg
    /// </remarks>
    [Display(Name = "头像")]
    [DisplayName("头像")]
    [SugarColumn(ColumnDescription = "头像", DefaultValue = "", Length = 512)]
    [MaxLength(512)]
    public override string Avatar { get; set; }

    /// <summary>
    /// 性别
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     G_Man
    /// </remarks>
    [Display(Name = "性别")]
    [DisplayName("性别")]
    [SugarColumn(ColumnDescription = "性别", DefaultValue = "0")]
    public override Gender Gender { get; set; }

    /// <summary>
    /// 年龄
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     18
    /// </remarks>
    [Display(Name = "年龄")]
    [DisplayName("年龄")]
    [SugarColumn(ColumnDescription = "年龄", DefaultValue = "0")]
    public override string Age { get; set; }

    /// <summary>
    /// 出生日期
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     2020-01-01 00:00:00
    /// </remarks>
    [Display(Name = "出生日期")]
    [DisplayName("出生日期")]
    [SugarColumn(ColumnDescription = "出生日期", DefaultValue = "1753-01-01 00:00:00")]
    public override DateTime Birthday { get; set; }

    /// <summary>
    /// 民族
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     汉族
    /// </remarks>
    [Display(Name = "民族")]
    [DisplayName("民族")]
    [SugarColumn(ColumnDescription = "民族", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string Nation { get; set; }

    /// <summary>
    /// 手机号码
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     13800000000
    /// </remarks>
    [Display(Name = "手机号码")]
    [DisplayName("手机号码")]
    [SugarColumn(ColumnDescription = "手机号码", DefaultValue = "", Length = 16)]
    [MaxLength(16)]
    public override string Phone { get; set; }

    /// <summary>
    /// 证件类型
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     C_Sfz
    /// </remarks>
    [Display(Name = "证件类型")]
    [DisplayName("证件类型")]
    [SugarColumn(ColumnDescription = "证件类型", DefaultValue = "0")]
    public override CardType CardType { get; set; }

    /// <summary>
    /// 身份证号
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     610827200101019999
    /// </remarks>
    [Display(Name = "身份证号")]
    [DisplayName("身份证号")]
    [SugarColumn(ColumnDescription = "身份证号", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string IdCardNum { get; set; }

    /// <summary>
    /// 邮箱
    /// </summary>
    [Display(Name = "邮箱")]
    [DisplayName("邮箱")]
    [SugarColumn(ColumnDescription = "邮箱", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string Email { get; set; }

    /// <summary>
    /// 地址
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     禄口
    /// </remarks>
    [Display(Name = "地址")]
    [DisplayName("地址")]
    [SugarColumn(ColumnDescription = "地址", DefaultValue = "", Length = 256)]
    [MaxLength(256)]
    public override string Address { get; set; }

    /// <summary>
    /// 文化程度
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     博士
    /// </remarks>
    [Display(Name = "文化程度")]
    [DisplayName("文化程度")]
    [SugarColumn(ColumnDescription = "文化程度", DefaultValue = "0")]
    public override CultureLevel CultureLevel { get; set; }

    /// <summary>
    /// 政治面貌
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     群众
    /// </remarks>
    [Display(Name = "政治面貌")]
    [DisplayName("政治面貌")]
    [SugarColumn(ColumnDescription = "政治面貌", DefaultValue = "13")]
    public override PoliticalStatus PoliticalStatus { get; set; }

    /// <summary>
    /// 毕业院校
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     清华大学
    /// </remarks>
    [Display(Name = "毕业院校")]
    [DisplayName("毕业院校")]
    [SugarColumn(ColumnDescription = "毕业院校", DefaultValue = "", Length = 128)]
    [MaxLength(128)]
    public override string College { get; set; }

    /// <summary>
    /// 办公电话
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     13800000000
    /// </remarks>
    [Display(Name = "办公电话")]
    [DisplayName("办公电话")]
    [SugarColumn(ColumnDescription = "办公电话", DefaultValue = "", Length = 16)]
    [MaxLength(16)]
    public override string OfficePhone { get; set; }

    /// <summary>
    /// 紧急联系人
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     张三
    /// </remarks>
    [Display(Name = "紧急联系人")]
    [DisplayName("紧急联系人")]
    [SugarColumn(ColumnDescription = "紧急联系人", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string EmergencyContact { get; set; }

    /// <summary>
    /// 紧急联系人电话
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     13800000000
    /// </remarks>
    [Display(Name = "紧急联系人电话")]
    [DisplayName("紧急联系人电话")]
    [SugarColumn(ColumnDescription = "紧急联系人电话", DefaultValue = "", Length = 16)]
    [MaxLength(16)]
    public override string EmergencyPhone { get; set; }

    /// <summary>
    /// 紧急联系人地址
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     禄口
    /// </remarks>
    [Display(Name = "紧急联系人地址")]
    [DisplayName("紧急联系人地址")]
    [SugarColumn(ColumnDescription = "紧急联系人地址", DefaultValue = "", Length = 256)]
    [MaxLength(256)]
    public override string EmergencyAddress { get; set; }

    /// <summary>
    /// 个人简介
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     张三是一个好人
    /// </remarks>
    [Display(Name = "个人简介")]
    [DisplayName("个人简介")]
    [SugarColumn(ColumnDescription = "个人简介", DefaultValue = "", Length = 512)]
    [MaxLength(512)]
    public override string Introduction { get; set; }

    /// <summary>
    /// 排序
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1
    /// </remarks>
    [Display(Name = "排序")]
    [DisplayName("排序")]
    [SugarColumn(ColumnDescription = "排序", DefaultValue = "0")]
    public override int OrderNo { get; set; }

    /// <summary>
    /// 状态
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     WB_Enabled
    /// </remarks>
    [Display(Name = "状态")]
    [DisplayName("状态")]
    [SugarColumn(ColumnDescription = "状态", DefaultValue = "0")]
    public override BaseStatus Status { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     abcdef
    /// </remarks>
    [Display(Name = "备注")]
    [DisplayName("备注")]
    [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 256)]
    [MaxLength(256)]
    public override string Remark { get; set; }

    /// <summary>
    /// 账号类型
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     ZHLX001
    /// </remarks>
    [Display(Name = "账号类型")]
    [DisplayName("账号类型")]
    [SugarColumn(ColumnDescription = "账号类型", DefaultValue = "0")]
    public override AccountType AccountType { get; set; }

    /// <summary>
    /// 直属机构Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "直属机构Id")]
    [DisplayName("直属机构Id")]
    [SugarColumn(ColumnDescription = "直属机构Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(Organization), nameof(Organization.Id))]
    public override long OrgId { get; set; }

    /// <summary>
    /// 直属主管Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "直属主管Id")]
    [DisplayName("直属主管Id")]
    [SugarColumn(ColumnDescription = "直属主管Id", DefaultValue = "0")]
    [System.ForeignKey(nameof(User), nameof(User.Id))]
    public override long ManagerUserId { get; set; }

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
    ///     职级
    /// </remarks>
    [Display(Name = "职级")]
    [DisplayName("职级")]
    [SugarColumn(ColumnDescription = "职级", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string PositionLevel { get; set; }

    /// <summary>
    /// 职称
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     职位头衔
    /// </remarks>
    [Display(Name = "职称")]
    [DisplayName("职称")]
    [SugarColumn(ColumnDescription = "职称", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string PositionTitle { get; set; }

    /// <summary>
    /// 擅长领域
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     编程
    /// </remarks>
    [Display(Name = "擅长领域")]
    [DisplayName("擅长领域")]
    [SugarColumn(ColumnDescription = "擅长领域", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string Expertise { get; set; }
    /// <summary>
    /// 办公区域
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     抚仙湖
    /// </remarks>
    [Display(Name = "办公区域")]
    [DisplayName("办公区域")]
    [SugarColumn(ColumnDescription = "办公区域", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string OfficeZone { get; set; }
    /// <summary>
    /// 办公室
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     办公室001
    /// </remarks>
    [Display(Name = "办公室")]
    [DisplayName("办公室")]
    [SugarColumn(ColumnDescription = "办公室", DefaultValue = "", Length = 32)]
    [MaxLength(32)]
    public override string Office { get; set; }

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
    /// 最新登录Ip
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     127.0.0.1
    /// </remarks>
    [Display(Name = "最新登录Ip")]
    [DisplayName("最新登录Ip")]
    [SugarColumn(ColumnDescription = "最新登录Ip", DefaultValue = "", Length = 256)]
    [MaxLength(256)]
    public override string LastLoginIp { get; set; }

    /// <summary>
    /// 最新登录地点
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     浙江省 杭州市
    /// </remarks>
    [Display(Name = "最新登录地点")]
    [DisplayName("最新登录地点")]
    [SugarColumn(ColumnDescription = "最新登录地点", DefaultValue = "", Length = 128)]
    [MaxLength(128)]
    public override string LastLoginAddress { get; set; }

    /// <summary>
    /// 最新登录时间
    /// </summary>
    [Display(Name = "最新登录时间")]
    [DisplayName("最新登录时间")]
    [SugarColumn(ColumnDescription = "最新登录时间", DefaultValue = "1753-01-01 00:00:00")]
    public override DateTime LastLoginTime { get; set; }

    /// <summary>
    /// 最新登录设备
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     iPhone 7
    /// </remarks>
    [Display(Name = "最新登录设备")]
    [DisplayName("最新登录设备")]
    [SugarColumn(ColumnDescription = "最新登录设备", DefaultValue = "", Length = 128)]
    [MaxLength(128)]
    public override string LastLoginDevice { get; set; }

    /// <summary>
    /// 电子签名
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     b64e0f8a4b
    /// </remarks>
    [Display(Name = "电子签名")]
    [DisplayName("电子签名")]
    [SugarColumn(ColumnDescription = "电子签名", DefaultValue = "", Length = 512)]
    [MaxLength(512)]
    public override string Signature { get; set; }

    /// <summary>
    /// 租户Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "租户Id")]
    [DisplayName("租户Id")]
    [SugarColumn(ColumnDescription = "租户Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    [System.ForeignKey(nameof(Tenant), nameof(Tenant.Id))]
    public override long TenantId { get; set; }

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
    /// 创建者姓名
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     创建者姓名
    /// </remarks>
    [Display(Name = "创建者姓名")]
    [DisplayName("创建者姓名")]
    [SugarColumn(ColumnDescription = "创建者姓名", DefaultValue = "", Length = 64, IsOnlyIgnoreUpdate = true)]
    [MaxLength(64)]
    public override string CreateUserName { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     2021-01-01 00:00:00
    /// </remarks>
    [Display(Name = "创建时间")]
    [DisplayName("创建时间")]
    [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
    public override DateTime? CreateTime { get; set; }

    /// <summary>
    /// 创建者Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "创建者Id")]
    [DisplayName("创建者Id")]
    [SugarColumn(ColumnDescription = "创建者Id", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    public override long CreateBy { get; set; }

    /// <summary>
    /// 创建者
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     User实体
    /// </remarks>
    [Display(Name = "创建者")]
    [DisplayName("创建者")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
    public override User CreateUser { get; set; }

    /// <summary>
    /// 修改者姓名
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     修改者姓名
    /// </remarks>
    [Display(Name = "修改者姓名")]
    [DisplayName("修改者姓名")]
    [SugarColumn(ColumnDescription = "修改者姓名", DefaultValue = "", Length = 64)]
    [MaxLength(64)]
    public override string ModifyUserName { get; set; }

    /// <summary>
    /// 修改者Id
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     1300000000001
    /// </remarks>
    [Display(Name = "修改者Id")]
    [DisplayName("修改者Id")]
    [SugarColumn(ColumnDescription = "修改者Id", DefaultValue = "0")]
    public override long ModifyBy { get; set; }

    /// <summary>
    /// 修改者
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     User实体
    /// </remarks>
    [Display(Name = "修改者")]
    [DisplayName("修改者")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
    public override User ModifyUser { get; set; }

    /// <summary>
    /// 修改时间
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     2021-01-01 00:00:00
    /// </remarks>
    [Display(Name = "修改时间")]
    [DisplayName("修改时间")]
    [SugarColumn(ColumnDescription = "修改时间")]
    public override DateTime? ModifyTime { get; set; }

    /// <summary>
    /// 是否已删除
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     true
    /// </remarks>
    [Display(Name = "是否已删除")]
    [DisplayName("是否已删除")]
    [SugarColumn(ColumnDescription = "是否已删除", DefaultValue = "0")]
    public override bool IsDeleted { get; set; }

    /// <summary>
    /// 直属机构
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     机构实体
    /// </remarks>
    [Display(Name = "直属机构")]
    [DisplayName("直属机构")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(OrgId))]
    public override Organization Organization { get; set; }

    /// <summary>
    /// 职位
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     职位实体
    /// </remarks>
    [Display(Name = "职位")]
    [DisplayName("职位")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(PositionId))]
    public override Position Position { get; set; }

    /// <summary>
    /// 租户
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     Tenant实体
    /// </remarks>
    [Display(Name = "租户")]
    [DisplayName("租户")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(TenantId))]
    public virtual Tenant Tenant { get; set; }

    /// <summary>
    /// 直属主管
    /// </summary>
    /// <remarks>
    /// 例子：
    ///     User实体
    /// </remarks>
    [Display(Name = "直属主管")]
    [DisplayName("直属主管")]
    [Newtonsoft.Json.JsonIgnore]
    [System.Text.Json.Serialization.JsonIgnore]
    [Navigate(NavigateType.OneToOne, nameof(ManagerUserId))]
    public override User ManagerUser { get; set; }
}
