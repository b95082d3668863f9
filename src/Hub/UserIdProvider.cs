/*
 * Maps each SignalR hub connection to a user id taken from the first claim of type "UserId" on the
 * connection's user.
 */
using Microsoft.AspNetCore.SignalR;
using System;
using System.Linq;

namespace Rendanix.UserCenter.Hub
{
    /// <summary>
	/// 用户Id提供者
	/// </summary>
	public class UserIdProvider : IUserIdProvider
    {
        /// <summary>
        /// 获取用户Id
        /// </summary>
        /// <param name="connection"></param>
        /// <returns></returns>
        public string GetUserId(HubConnectionContext connection)
        {
            // Yields null when there is no user, no claims or no claim of that type.
            return connection.User?.Claims?.FirstOrDefault(u => u.Type=="UserId")?.Value;
        }
    }
}
