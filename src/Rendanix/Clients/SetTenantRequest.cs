namespace Rendanix.DataSync.Request;

/// <summary>
/// 设置租户请求
/// </summary>
public class SetTenantRequest
{
    /// <summary>
    /// 租户Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 是否停用
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    public string Remark { get; set; }
}
