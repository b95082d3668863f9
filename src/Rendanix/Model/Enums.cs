/*
 * Status and hospital-grade enums. Aliases share values, so Enable and Normal are both 1 and
 * compare equal.
 */
namespace Rendanix.Model;

/// <summary>基础状态</summary>
public enum BaseStatus
{
    Enable = 1, Normal = 1,
    Disable = 2, Inactive = 2
}

/// <summary>医院等级（None 表示不限）</summary>
public enum HospitalLevel
{
    None = 0,
    PrimaryA = 1, PrimaryB = 2, PrimaryC = 3, // 一级甲/乙/丙等
    SecondaryA = 4, SecondaryB = 5, SecondaryC = 6, // 二级
    TertiaryA = 7, TertiaryB = 8, TertiaryC = 9, // 三级
    TertiarySpecial = 10 // 三级特等
}
