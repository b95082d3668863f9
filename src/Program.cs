/*
 * Wires the user-center host. It registers Furion injection, SqlSugar, client registrations, CAP
 * with in-memory storage and queue (so queued messages do not survive a restart), the four
 * subscriber services, SignalR with a custom user-id provider, and JWT bearer authentication. Then
 * it builds the app, initialises the database, adds the auth middleware, and maps controllers and
 * the online-user hub.
 */
using DotNetCore.CAP;
using Furion;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.SignalR;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.UserCenter.Hub;
using Rendanix.UserCenter.Service;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddInject(typeof(Program).Assembly);
builder.Services.AddSqlSugarSetup(builder.Configuration);
builder.Services.AddClientStandIns();
builder.Services.AddCap(options =>
{
    options.UseInMemoryStorage();
    options.UseInMemoryMessageQueue();
});
builder.Services.AddTransient<IOrganizationSubscriberService, OrganizationSubscriberService>();
builder.Services.AddTransient<IPositionSubscriberService, PositionSubscriberService>();
builder.Services.AddTransient<IUserExtOrganizationSubscriberService, UserExtOrganizationSubscriberService>();
builder.Services.AddTransient<IPatientSubscriberService, PatientSubscriberService>();
builder.Services.AddSignalR();
// Replaces SignalR's default IUserIdProvider. That provider decides which identifier
// Clients.User(...) addresses.
builder.Services.AddSingleton<IUserIdProvider, UserIdProvider>();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer();
// The fallback policy applies to every endpoint without its own authorization metadata, including
// the hub. Anything meant to be anonymous must opt out explicitly.
builder.Services.AddAuthorization(options => options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());

var app = builder.Build();
app.UseInject();
// Runs before app.Run, so database setup finishes before any request is served.
app.Services.InitDatabase();
// Authentication must come before authorization so the user principal exists when policies are
// evaluated.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.MapHub<OnlineUserHub>("/hubs/online-user");
app.Run();

public partial class Program
{
}
