/*
 * Authorization requirement that is also its own handler: a request passes when the user has no
 * "actort" claim, or when the user holds any of the configured CMS admin roles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.Personalization.VisitorGroups;
using EPiServer.Security;
using Microsoft.AspNetCore.Authorization;
namespace Dalnonix.Cms.Service.V1.Authentication;
internal sealed class CmsAdminRolesAuthorizationRequirement : AuthorizationHandler<CmsAdminRolesAuthorizationRequirement>, IAuthorizationRequirement
{
    public IEnumerable<string> CmsAdminRoles { get; init; }

    /// <summary>
    /// The role list is required, and null throws ArgumentNullException; with an empty list only
    /// the claim check below can succeed.
    /// </summary>
    public CmsAdminRolesAuthorizationRequirement(IEnumerable<string> cmsAdminRoles)
    {
        CmsAdminRoles = cmsAdminRoles ?? throw new ArgumentNullException(nameof(cmsAdminRoles));
    }

    protected override Task HandleRequirementAsync(
                       AuthorizationHandlerContext context,
        CmsAdminRolesAuthorizationRequirement requirement)
    {
        // A principal without any claim of this type meets the requirement here, apart from any
        // role check.
        if (!context.User.HasClaim(c => c.Type == "actort")) // To exclude RemoteAuthentication
        {
            context.Succeed(requirement);
        }

        // Roles are checked in order, stopping at the first match; a second Succeed after the
        // claim check leaves the outcome unchanged.
        if (requirement.CmsAdminRoles.Any(r => context.User.IsInRole(r, SecurityEntityType.Role)))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
