/*
 * Supplies two fixed PositionRole rows as seed data, each linking a position to role 1300000000101
 * within organization 1300000000102.
 */
using Rendanix.DataAccess;
using Rendanix.UserCenter.DataEntity;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Rendanix.UserCenter.SeedData
{
    /// <summary>
    /// 职位与角色种子数据
    /// </summary>
    public class PositionRoleSeedData : IEntitySeedData<PositionRole>
    {
        /// <summary>
        /// 获取种子数据
        /// </summary>
        /// <returns></returns>
        [SuppressMessage("IDE0060", "IDE0060:删除未使用的参数", Justification = "<挂起>")]
        public IEnumerable<PositionRole> HasData()
        {
            // Both rows share OrgId and RoleId and differ only in Id and PositionId (1300000000106
            // and 1300000000108), so the two positions receive the same role.
            return new[]
            {
                new PositionRole(){Id=1300000000101,OrgId=1300000000102,PositionId=1300000000106,RoleId=1300000000101},
                new PositionRole(){Id=1300000000102,OrgId=1300000000102,PositionId=1300000000108,RoleId=1300000000101},
            };
        }
    }
}
