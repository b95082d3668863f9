/*
 * Declares the UserService core: the dependencies that the other partial parts of the class share,
 * stored in readonly fields. The ApiDescriptionSettings attribute groups its endpoints under the
 * UserCenter tag and the user module. The interface list exposes it as a dynamic API controller
 * and registers it for dependency injection under both IUserService contracts.
 */
using Rendanix.Caching;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.Model;
using Rendanix.Service;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Microsoft.AspNetCore.Mvc;
using User = Rendanix.UserCenter.DataEntity.User;

namespace Rendanix.UserCenter.Service;

[ApiDescriptionSettings(new[] { "UserCenter" }, Module = "user", Order = 490)]
public partial class UserService : IDynamicApiController, Rendanix.Service.IUserService, IService, ITransient, IPrivateDependency, IScoped, IUserService
{
    private readonly IUserManager _userManager;
    private readonly ISqlSugarRepository<User> _repository;
    private readonly OrganizationService _organizationService;
    private readonly UserExtOrganizationService _userExtOrganizationService;
    private readonly UserRoleService _userRoleService;
    private readonly IConfigClient _configClient;
    private readonly OnlineUserService _onlineUserService;
    private readonly ICacheService _cacheService;
    private readonly IServiceProvider _serviceProvider;

    // Each dependency is kept as given; the constructor does no checks or other work.
    public UserService(
        IUserManager userManager,
        ISqlSugarRepository<User> repository,
        OrganizationService organizationService,
        UserExtOrganizationService userExtOrganizationService,
        UserRoleService userRoleService,
        IConfigClient configClient,
        OnlineUserService onlineUserService,
        ICacheService cacheService,
        IServiceProvider serviceProvider)
    {
        _userManager = userManager;
        _repository = repository;
        _organizationService = organizationService;
        _userExtOrganizationService = userExtOrganizationService;
        _userRoleService = userRoleService;
        _configClient = configClient;
        _onlineUserService = onlineUserService;
        _cacheService = cacheService;
        _serviceProvider = serviceProvider;
    }
}
