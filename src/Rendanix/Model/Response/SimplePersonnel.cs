/*
 * Short identity view of a person: Id, name, gender, and document type and number.
 */
namespace Rendanix.Model;

/// <summary>简要人员信息</summary>
public class SimplePersonnel
{
    public long Id { get; set; }
    public string Name { get; set; }
    public Gender Gender { get; set; }
    public CardType CardType { get; set; }
    public string IdCardNum { get; set; }
}
