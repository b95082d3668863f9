/*
 * Patient base record holding identity, contact, employment, education, political status and
 * emergency contact, plus the audit and soft-delete fields. The Gender property satisfies IGender.
 */
using SqlSugar;

namespace Rendanix.Model;

/// <summary>病人基础信息</summary>
public class Patient<TUser> : AuditEntity<TUser>, IGender
{
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Name { get; set; }
    /// <summary>
    /// Non-nullable, with the column default 1753-01-01 on the database side.
    /// </summary>
    [SugarColumn(DefaultValue = "1753-01-01 00:00:00")] public virtual DateTime BirthDate { get; set; }
    /// <summary>
    /// Column default 0 is Other, which shares its value with Unknown.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual Gender Gender { get; set; }
    /// <summary>
    /// Column default 0 is IdCard, also named Identification.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual CardType CardType { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string IdCardNum { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Phone { get; set; }
    [SugarColumn(DefaultValue = "", Length = 64)] public virtual string Email { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string Address { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string CompanyName { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string Rank { get; set; }
    /// <summary>
    /// Column default 0 is OnJob.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual EmploymentStatus EmploymentStatus { get; set; }
    /// <summary>
    /// Column default 0 is UnknowLevel.
    /// </summary>
    [SugarColumn(DefaultValue = "0")] public virtual CultureLevel CultureLevel { get; set; }
    /// <summary>
    /// Column default 13 is Masses.
    /// </summary>
    [SugarColumn(DefaultValue = "13")] public virtual PoliticalStatus PoliticalStatus { get; set; }
    [SugarColumn(DefaultValue = "", Length = 128)] public virtual string College { get; set; }
    [SugarColumn(DefaultValue = "", Length = 32)] public virtual string EmergencyContact { get; set; }
    [SugarColumn(DefaultValue = "", Length = 16)] public virtual string EmergencyPhone { get; set; }
    [SugarColumn(DefaultValue = "", Length = 256)] public virtual string EmergencyAddress { get; set; }
    [SugarColumn(DefaultValue = "", Length = 512)] public virtual string Introduction { get; set; }
    [SugarColumn(DefaultValue = "", Length = 16)] public virtual string RetrievalCode { get; set; }
    [SugarColumn(DefaultValue = "", Length = 1024)] public virtual string Remark { get; set; }
}
