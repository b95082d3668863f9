// Stand-in for the Furion framework: friendly exceptions (Oops.Oh) answered as HTTP 400 JSON.
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace Furion.FriendlyException;

/// <summary>Marks an enum whose members are error codes.</summary>
[AttributeUsage(AttributeTargets.Enum)]
public sealed class ErrorCodeTypeAttribute : Attribute { }

/// <summary>The message of an error code member.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class ErrorCodeItemMetadataAttribute(string errorMessage) : Attribute
{
    public string ErrorMessage { get; } = errorMessage;
}

/// <summary>An error meant for the caller: its code and message go back as HTTP 400.</summary>
public class AppFriendlyException(string message, object errorCode) : Exception(message)
{
    /// <summary>The error code member, or null for a plain message.</summary>
    public object ErrorCode { get; } = errorCode;
    public int StatusCode { get; } = 400;
}

/// <summary>Creates friendly exceptions.</summary>
public static class Oops
{
    /// <summary>From an error code enum member (message from its metadata) or a message, formatted with <paramref name="args"/>.</summary>
    public static AppFriendlyException Oh(object errorMessageOrCode, params object[] args)
    {
        var code = errorMessageOrCode as Enum;
        var message = code == null ? errorMessageOrCode?.ToString()
            : code.GetType().GetField(code.ToString())?.GetCustomAttribute<ErrorCodeItemMetadataAttribute>()?.ErrorMessage ?? code.ToString();
        if (args is { Length: > 0 } && message != null) message = string.Format(message, args);
        return new AppFriendlyException(message, code);
    }
}

/// <summary>Turns an AppFriendlyException into 400 {"code","message"}.</summary>
internal sealed class FriendlyExceptionFilter : IExceptionFilter
{
    public void OnException(ExceptionContext context)
    {
        if (context.Exception is not AppFriendlyException e) return;
        context.Result = new JsonResult(new { code = e.ErrorCode?.ToString(), message = e.Message }) { StatusCode = e.StatusCode };
        context.ExceptionHandled = true;
    }
}
