using Rendanix.Model;
using Furion.DatabaseAccessor;
using Newtonsoft.Json;
using SqlSugar;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Rendanix.UserCenter.DataEntity
{
    /// <summary>
    /// 微信用户表
    /// </summary>
    [Table($"{nameof(WechatUser)}")]
    [SugarTable($"{nameof(WechatUser)}", TableDescription = "系统微信用户表")]
    [SysTable]
    [Description("系统微信用户数据模型实体类")]
    [DisplayName("系统微信用户数据模型实体类")]
    [Serializable]
    [SugarIndex("index_{table}_CT", nameof(WechatUser.CreateTime), OrderByType.Asc ,false)] // 使用 SugarIndex 定义普通索引
    [SugarIndex("index_{table}_M", nameof(WechatUser.Mobile), OrderByType.Asc, false)] // 使用 SugarIndex 定义普通索引
    [SugarIndex("index_{table}_N", nameof(WechatUser.NickName), OrderByType.Asc, false)] // 使用 SugarIndex 定义普通索引
    public class WechatUser : IDataEntity, IFakeDeleteUser, IFakeDelete, IGender, IUserId
    {
        /// <inheritdoc/>
        [DisplayName("主键Id")]
        [Display(Name = "主键Id")]
        [Key]
        [Required]
        [SugarColumn(ColumnDescription = "主键Id",IsPrimaryKey = true)]
        public virtual long Id { get; set; }

        /// <inheritdoc/>
        [DisplayName("系统用户Id")]
        [Display(Name = "系统用户Id")]
        [SugarColumn(ColumnDescription = "系统用户Id",DefaultValue ="0")]
        [System.ForeignKey(nameof(User), nameof(User.Id))]
        public virtual long UserId { get; set; }

        /// <summary>
        /// 平台类型 0 微信小程序，1微信公众号
        /// </summary>
        [DisplayName("平台类型")]
        [Display(Name = "平台类型")]
        [SugarColumn(ColumnDescription = "平台类型", DefaultValue = "0")]
        public virtual int PlatformType { get; set; }

        /// <summary>
        /// OPENID  会更新 最新的情况 方便以后取
        /// </summary>
        [DisplayName("OpenId")]
        [Display(Name = "OpenId")]
        [SugarColumn(ColumnDescription = "OpenId", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? OpenId { get; set; }

        /// <summary>
        /// 会话秘钥  会更新 最新的情况 方便以后取
        /// </summary>
        [DisplayName("会话密钥")]
        [Display(Name = "会话密钥")]
        [SugarColumn(ColumnDescription = "会话密钥", DefaultValue = "",Length =256)]
        [MaxLength(256)]
        public virtual string? SessionKey { get; set; }

        /// <summary>
        /// unionId  不会更新 用于和公众号进行互通
        /// </summary>
        [DisplayName("UnionId")]
        [Display(Name = "UnionId")]
        [SugarColumn(ColumnDescription = "UnionId", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? UnionId { get; set; }

        /// <summary>
        /// 用户昵称 这个情况会更新
        /// </summary>
        [DisplayName("昵称")]
        [Display(Name = "昵称")]
        [SugarColumn(ColumnDescription = "昵称", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? NickName { get; set; }

        /// <summary>
        /// 头像url,最新的更新，更新
        /// </summary>
        [DisplayName("头像")]
        [Display(Name = "头像")]
        [SugarColumn(ColumnDescription = "头像", DefaultValue = "",Length =256)]
        [MaxLength(256)]
        public virtual string? Avatar { get; set; }

        /// <summary>
        /// 手机号,更新
        /// </summary>
        [DisplayName("手机号码")]
        [Display(Name = "手机号码")]
        [SugarColumn(ColumnDescription = "手机号码", DefaultValue = "",Length =16)]
        [MaxLength(16)]
        public virtual string? Mobile { get; set; }

        /// <inheritdoc/>
        [DisplayName("性别")]
        [Display(Name = "性别")]
        [SugarColumn(ColumnDescription = "性别", DefaultValue = "0")]
        public virtual Gender Gender { get; set; } = Gender.Male;

        /// <summary>
        /// zh_CN、zh_TW、en 等, 用户的语言，更新
        /// </summary>
        [DisplayName("语言")]
        [Display(Name = "语言")]
        [SugarColumn(ColumnDescription = "语言", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? Language { get; set; }

        /// <inheritdoc/>
        [DisplayName("城市")]
        [Display(Name = "城市")]
        [SugarColumn(ColumnDescription = "城市", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? City { get; set; }

        /// <inheritdoc/>
        [DisplayName("省")]
        [Display(Name = "省")]
        [SugarColumn(ColumnDescription = "省", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? Province { get; set; }

        /// <inheritdoc/>
        [DisplayName("国家")]
        [Display(Name = "国家")]
        [SugarColumn(ColumnDescription = "国家", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? Country { get; set; }

        /// <summary>
        /// 调用access_token会话密钥，更新
        /// </summary>
        [DisplayName("AccessToken")]
        [Display(Name = "AccessToken")]
        [SugarColumn(ColumnDescription = "AccessToken", DefaultValue = "",ColumnDataType = "varcharmax,longtext,text,clob")]
        public virtual string? AccessToken { get; set; }

        /// <summary>
        /// 用户刷新AccessToken，更新
        /// </summary>
        [DisplayName("RefreshToken")]
        [Display(Name = "RefreshToken")]
        [SugarColumn(ColumnDescription = "RefreshToken", DefaultValue = "",ColumnDataType = "varcharmax,longtext,text,clob")]
        public virtual string? RefreshToken { get; set; }

        /// <summary>
        /// access_token接口调用凭证超时时间，单位（秒），更新
        /// </summary>
        [DisplayName("ExpiresIn")]
        [Display(Name = "ExpiresIn")]
        [SugarColumn(ColumnDescription = "ExpiresIn", DefaultValue = "0")]
        public virtual int ExpiresIn { get; set; }

        /// <summary>
        /// 获取的作用域，逗号分隔，更新
        /// </summary>
        [DisplayName("授权作用域")]
        [Display(Name = "授权作用域")]
        [SugarColumn(ColumnDescription = "授权作用域", DefaultValue = "",Length =64)]
        [MaxLength(64)]
        public virtual string? Scope { get; set; }


        #region 系统字段

        /// <inheritdoc/>
        [DisplayName("创建者姓名")]
        [Display(Name = "创建者姓名")]
        [SugarColumn(ColumnDescription = "创建者姓名",DefaultValue ="", Length =64, IsOnlyIgnoreUpdate = true)]
        [MaxLength(64)]
        public virtual string CreateUserName { get; set; }

        /// <inheritdoc/>
        [DisplayName("创建者Id")]
        [Display(Name = "创建者Id")]
        [SugarColumn(ColumnDescription = "创建者Id",DefaultValue ="0", IsOnlyIgnoreUpdate = true)]
        public virtual long CreateBy { get; set; }

        /// <inheritdoc/>
        [DisplayName("创建者")]
        [Display(Name = "创建者")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(CreateBy))]
        public virtual User CreateUser { get; set; }

        /// <inheritdoc/>
        [DisplayName("创建时间")]
        [Display(Name = "创建时间")]
        [SugarColumn(ColumnDescription = "创建时间", IsOnlyIgnoreUpdate = true)]
        public virtual DateTime? CreateTime { get; set; } = DateTime.Now;

        /// <inheritdoc/>
        [DisplayName("修改者姓名")]
        [Display(Name = "修改者姓名")]
        [SugarColumn(ColumnDescription = "修改者姓名",DefaultValue ="", Length =64)]
        [MaxLength(64)]
        public virtual string ModifyUserName { get; set; }

        /// <inheritdoc/>
        [DisplayName("修改者Id")]
        [Display(Name = "修改者Id")]
        [SugarColumn(ColumnDescription = "修改者Id",DefaultValue ="0")]
        public virtual long ModifyBy { get; set; }

        /// <inheritdoc/>
        [DisplayName("修改者")]
        [Display(Name = "修改者")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(ModifyBy))]
        public virtual User ModifyUser { get; set; }

        /// <inheritdoc/>
        [DisplayName("修改时间")]
        [Display(Name = "修改时间")]
        [SugarColumn(ColumnDescription = "修改时间")]
        public virtual DateTime? ModifyTime { get; set; } = DateTime.Now;

        /// <inheritdoc/>
        [DisplayName("是否已删除")]
        [Display(Name = "是否已删除")]
        [SugarColumn(ColumnDescription = "是否已删除", DefaultValue = "0")]
        public virtual bool IsDeleted { get; set; }

        #endregion 系统字段

        #region 导航属性

        /// <inheritdoc/>
        [DisplayName("系统用户")]
        [Display(Name = "系统用户")]
        [Newtonsoft.Json.JsonIgnore]//解决主键循环
        [System.Text.Json.Serialization.JsonIgnore]
        [Navigate(NavigateType.OneToOne, nameof(UserId))]
        public virtual User User { get; set; }

        #endregion 导航属性
    }
}
