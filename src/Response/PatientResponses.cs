/*
 * Patient read models. PatientItemResponse holds the list columns, and PatientResponse extends it
 * with contact, education, political and emergency details plus creator and modifier names for a
 * single record.
 */
using Rendanix.Model;

namespace Rendanix.UserCenter.Response;

/// <summary>病人列表项</summary>
public class PatientItemResponse
{
    public long Id { get; set; }
    public string Name { get; set; }
    public DateTime BirthDate { get; set; }
    public Gender Gender { get; set; }
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
    public string Phone { get; set; }
    public string Address { get; set; }
    public string CompanyName { get; set; }
    public EmploymentStatus EmploymentStatus { get; set; }
    public string RetrievalCode { get; set; }
    public string Remark { get; set; }
    /// <summary>
    /// Nullable, unlike BirthDate, so a missing timestamp reads as null.
    /// </summary>
    public DateTime? CreateTime { get; set; }
    public DateTime? ModifyTime { get; set; }
}

/// <summary>病人基础信息</summary>
public class PatientResponse : PatientItemResponse
{
    public string Email { get; set; }
    public string Rank { get; set; }
    public CultureLevel CultureLevel { get; set; }
    public PoliticalStatus PoliticalStatus { get; set; }
    public string College { get; set; }
    public string EmergencyContact { get; set; }
    public string EmergencyPhone { get; set; }
    public string EmergencyAddress { get; set; }
    public string Introduction { get; set; }
    /// <summary>
    /// The names sit next to the inherited timestamps. The response carries no creator or modifier
    /// Ids.
    /// </summary>
    public string CreateUserName { get; set; }
    public string ModifyUserName { get; set; }
}
