/*
 * Maps the IUnitOfWork transaction calls onto SqlSugar's begin, commit and rollback through the
 * tenant view of the shared client.
 */
using Furion.DatabaseAccessor;
using SqlSugar;

namespace Rendanix.DataAccess.SqlSugar;

/// <summary>工作单元：[UnitOfWork] 动作的事务</summary>
public class SqlSugarUnitOfWork(ISqlSugarClient db) : IUnitOfWork
{
    private readonly ITenant _tenant = db.AsTenant();

    public void BeginTransaction() => _tenant.BeginTran();
    public void CommitTransaction() => _tenant.CommitTran();
    public void RollbackTransaction() => _tenant.RollbackTran();
}
