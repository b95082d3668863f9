/*
 * Request bodies for patient queries and edits. IdCardNumRequest holds the card type and number,
 * KeyPatientRequest adds an Id so either can identify a patient, and SetPatientRequest adds the
 * full record. The single-field setters instead derive from BaseIdRequest and carry one value
 * each.
 */
using Rendanix.Model;
using Rendanix.Model.Request;

namespace Rendanix.UserCenter.Request;

/// <summary>病人分页查询请求</summary>
public class PagePatientRequest : PageRequest
{
    public List<long> Ids { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// CardType is not nullable while EmploymentStatus is, so a query can leave the employment
    /// status unset but not the card type.
    /// </summary>
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
    public EmploymentStatus? EmploymentStatus { get; set; }
    public string RetrievalCode { get; set; }
}

/// <summary>病人列表查询请求</summary>
public class ListPatientRequest
{
    /// <summary>
    /// Holds the same filters as PagePatientRequest, without paging.
    /// </summary>
    public List<long> Ids { get; set; }
    public string Name { get; set; }
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
    public EmploymentStatus? EmploymentStatus { get; set; }
    public string RetrievalCode { get; set; }
}

/// <summary>证件请求</summary>
public class IdCardNumRequest
{
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
}

/// <summary>病人键：Id 或证件</summary>
public class KeyPatientRequest : IdCardNumRequest
{
    public long Id { get; set; }
}

/// <summary>设置病人基础信息请求</summary>
public class SetPatientRequest : KeyPatientRequest
{
    public string Name { get; set; }
    /// <summary>
    /// BirthDate is a non-nullable DateTime, so an omitted value arrives as DateTime.MinValue.
    /// </summary>
    public DateTime BirthDate { get; set; }
    public Gender Gender { get; set; }
    public string Phone { get; set; }
    public string Email { get; set; }
    public string Address { get; set; }
    public string CompanyName { get; set; }
    public string Rank { get; set; }
    public EmploymentStatus EmploymentStatus { get; set; }
    public CultureLevel CultureLevel { get; set; }
    /// <summary>
    /// Initialized to PoliticalStatus.Masses when the body omits it. The other enums here keep
    /// their zero value.
    /// </summary>
    public PoliticalStatus PoliticalStatus { get; set; } = PoliticalStatus.Masses;
    public string College { get; set; }
    public string EmergencyContact { get; set; }
    public string EmergencyPhone { get; set; }
    public string EmergencyAddress { get; set; }
    public string Introduction { get; set; }
    public string RetrievalCode { get; set; }
    public string Remark { get; set; }
}

/// <summary>设置病人性别请求</summary>
public class SetGenderRequest : BaseIdRequest
{
    public Gender Gender { get; set; }
}

/// <summary>设置病人证件类型请求</summary>
public class SetCardTypeRequest : BaseIdRequest
{
    public CardType CardType { get; set; }
}

/// <summary>设置病人在职状态请求</summary>
public class SetEmploymentStatusRequest : BaseIdRequest
{
    public EmploymentStatus EmploymentStatus { get; set; }
}

/// <summary>设置病人文化程度请求</summary>
public class SetCultureLevelRequest : BaseIdRequest
{
    public CultureLevel CultureLevel { get; set; }
}

/// <summary>设置病人政治面貌请求</summary>
public class SetPoliticalStatusRequest : BaseIdRequest
{
    public PoliticalStatus PoliticalStatus { get; set; }
}
