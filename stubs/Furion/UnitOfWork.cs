// Stand-in for the Furion framework: the unit of work ([UnitOfWork] wraps an action in a transaction).
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DatabaseAccessor;

/// <summary>The transaction the data layer implements and registers.</summary>
public interface IUnitOfWork
{
    void BeginTransaction();
    void CommitTransaction();
    void RollbackTransaction();
}

/// <summary>Begins a transaction before the action, commits when it completes, rolls back when it throws.</summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class UnitOfWorkAttribute : Attribute, IAsyncActionFilter
{
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var uow = context.HttpContext.RequestServices.GetService<IUnitOfWork>();
        if (uow == null) { await next(); return; }
        uow.BeginTransaction();
        ActionExecutedContext executed;
        try { executed = await next(); }
        catch { uow.RollbackTransaction(); throw; }
        if (executed.Exception != null && !executed.ExceptionHandled) uow.RollbackTransaction();
        else uow.CommitTransaction();
    }
}
