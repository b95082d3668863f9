/*
 * Error codes with the user-facing message attached to each member. The ErrorCodeType attribute
 * registers the enum with Furion's friendly-exception handling, which looks up these messages.
 * Some codes share identical messages, such as T0083 and U0083, and remain distinct members.
 */
using Furion.FriendlyException;

namespace Rendanix.Core;

/// <summary>
/// 系统错误码
/// </summary>
[ErrorCodeType]
public enum ErrorCode
{
    /// <summary>
    /// Members take implicit numeric values in declaration order. Inserting one in the middle
    /// renumbers every member after it for anything that uses the number rather than the name.
    /// </summary>
    [ErrorCodeItemMetadata("数据格式无效")] D0085,
    [ErrorCodeItemMetadata("禁止删除超级管理员")] D1001,
    [ErrorCodeItemMetadata("记录不存在或重复")] D1002,
    [ErrorCodeItemMetadata("禁止删除自己")] D1004,
    [ErrorCodeItemMetadata("旧密码不匹配")] D1007,
    [ErrorCodeItemMetadata("禁止修改本人状态，或名称编码已存在")] D1011,
    [ErrorCodeItemMetadata("禁止修改超级管理员状态")] D1013,
    [ErrorCodeItemMetadata("上级不能是自己或下级")] D1015,
    [ErrorCodeItemMetadata("状态值超出范围")] D1016,
    [ErrorCodeItemMetadata("账号已存在")] D1018,
    [ErrorCodeItemMetadata("无权创建或修改顶级机构")] D1026,
    [ErrorCodeItemMetadata("新密码不能与旧密码相同")] D1031,
    [ErrorCodeItemMetadata("机构下有用户，禁止删除")] D1036,
    [ErrorCodeItemMetadata("机构下有兼职用户，禁止删除")] D1037,
    [ErrorCodeItemMetadata("下级机构有用户，禁止删除")] D1039,
    [ErrorCodeItemMetadata("租户所属机构，禁止删除")] D1040,
    [ErrorCodeItemMetadata("职位不存在")] D1400,
    [ErrorCodeItemMetadata("职位下有用户，禁止删除")] D1500,
    [ErrorCodeItemMetadata("没有该机构的权限")] D2003,
    [ErrorCodeItemMetadata("用户扩展机构删除失败")] D2006,
    [ErrorCodeItemMetadata("没有该职位的权限")] D2400,
    [ErrorCodeItemMetadata("请求参数不能为空")] D3000,
    [ErrorCodeItemMetadata("角色不存在")] D5000,
    [ErrorCodeItemMetadata("禁止删除系统管理员角色")] D5002,
    [ErrorCodeItemMetadata("角色下有用户，禁止删除")] D5008,
    [ErrorCodeItemMetadata("没有授权该数据范围的权限")] D5014,
    [ErrorCodeItemMetadata("角色状态值超出范围")] D5020,
    [ErrorCodeItemMetadata("菜单标题或权限标识已存在")] D6003,
    [ErrorCodeItemMetadata("上级菜单不能是自己")] D6004,
    [ErrorCodeItemMetadata("路由名称已存在")] D6005,
    [ErrorCodeItemMetadata("按钮不能作为上级菜单")] D6006,
    [ErrorCodeItemMetadata("按钮的权限标识不能为空")] D6009,
    [ErrorCodeItemMetadata("权限标识格式错误，须含冒号，如 xxx:xxx")] D6010,
    [ErrorCodeItemMetadata("角色名称和编码已存在")] D9000,
    [ErrorCodeItemMetadata("用户扩展机构已存在")] E9004,
    [ErrorCodeItemMetadata("无效的请求")] ErrInvalidRequest,
    [ErrorCodeItemMetadata("数据不存在")] ErrNotFoundValue,
    [ErrorCodeItemMetadata("值超出范围")] ErrValueNotInRange,
    [ErrorCodeItemMetadata("禁止修改默认租户的状态")] S0118,
    [ErrorCodeItemMetadata("禁止修改或删除默认租户")] T0026,
    [ErrorCodeItemMetadata("租户状态值超出范围")] T0047,
    [ErrorCodeItemMetadata("机构名称已存在")] T0083,
    [ErrorCodeItemMetadata("管理员账号已存在")] T0084,
    [ErrorCodeItemMetadata("不支持在该数据库类型上创建数据库")] T0119,
    [ErrorCodeItemMetadata("数据库连接字符串无效")] T0121,
    [ErrorCodeItemMetadata("机构名称已存在")] U0083,
    [ErrorCodeItemMetadata("管理员账号已存在")] U0084,
}
