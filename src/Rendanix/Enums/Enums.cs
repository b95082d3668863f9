global using DatabaseType = SqlSugar.DbType;
using Rendanix.Model;

namespace Rendanix.Enums;

/// <summary>数据范围（数值越小范围越大）</summary>
public enum DataScope
{
    All = 1, ALL = 1,
    TREE = 2,
    ORG = 3, OWN_ORG = 3,
    Self = 4,
    CUSTOM = 5, UserDefine = 5
}

/// <summary>通用状态常量</summary>
public static class CommonStatus
{
    public const BaseStatus ENABLE = BaseStatus.Enable;
}

/// <summary>租户隔离方式</summary>
public enum TenantType
{
    Id = 0, COLUMN = 0,
    DB = 1
}

/// <summary>证件类型</summary>
public enum CardType
{
    IdCard = 0, Identification = 0,
    Passport = 1,
    BirthCertificate = 2, // 出生证
    HkMacaoTaiwanPass = 3, // 港澳台通行证
    ForeignerResidencePermit = 4, // 外国人居留证
    BusinessLicense = 5, // 营业执照
    HouseholdRegister = 6, // 户口簿
    Other = 99
}

/// <summary>在职状态</summary>
public enum EmploymentStatus
{
    OnJob = 0,
    Retired = 1, // 离休
    Cancelled = 2 // 注销
}

/// <summary>性别</summary>
public enum Gender
{
    Other = 0, Unknown = 0,
    Male = 1,
    Female = 2
}

/// <summary>文化程度</summary>
public enum CultureLevel
{
    UnknowLevel = 0, // 未知
    Doctor = 1, // 博士
    Master = 2, // 硕士
    Bachelor = 3, // 本科
    JuniorCollege = 4, // 大专
    TechnicalSecondary = 5, // 中专
    HighSchool = 6, // 高中
    JuniorHighSchool = 7, // 初中
    PrimarySchool = 8, // 小学
    Illiterate = 9 // 文盲
}

/// <summary>政治面貌</summary>
public enum PoliticalStatus
{
    PartyMember = 1, // 中共党员
    ProbationaryPartyMember = 2, // 中共预备党员
    LeagueMember = 3, // 共青团员
    RevolutionaryCommittee = 4, // 民革
    DemocraticLeague = 5, // 民盟
    NationalConstruction = 6, // 民建
    PromotingDemocracy = 7, // 民进
    PeasantsAndWorkers = 8, // 农工党
    ZhiGong = 9, // 致公党
    JiuSan = 10, // 九三学社
    TaiwanDemocraticSelfGovernment = 11, // 台盟
    NonParty = 12, // 无党派人士
    Masses = 13 // 群众
}

/// <summary>机构地域</summary>
public enum InstitutionalTerritory
{
    None = 0,
    Localized = 1, // 本地
    NonLocal = 2 // 异地
}

/// <summary>账号类型（与 AccountTypeEnum 同值）</summary>
public enum AccountType
{
    NORMAL_USER = 0,
    SYS_ADMIN = 1,
    SUPER_ADMIN = 2
}

/// <summary>账号类型（与 AccountType 同值）</summary>
public enum AccountTypeEnum
{
    NormalUser = 0,
    SysAdmin = 1,
    SuperAdmin = 2
}

/// <summary>菜单类型</summary>
public enum MenuType
{
    System = 1,
    Directory = 2,
    Menu = 3,
    BackstageButton = 4
}
