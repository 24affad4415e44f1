/*
 * Limits MVC controller discovery to concrete, non-nested, closed classes marked [ApiController]
 * in the assembly that contains TApiAssemblyType, so controllers elsewhere are ignored.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace Dalnonix.Cms.Service.V1.IsolatedApi;

sealed class InternalApiControllerFeatureProvider<TApiAssemblyType> : ControllerFeatureProvider
{
	protected override bool IsController(TypeInfo typeInfo)
	{
		if (!typeInfo.IsClass || typeInfo.IsAbstract || typeInfo.IsNested || typeInfo.ContainsGenericParameters)
			return false;

		return typeInfo.Assembly == typeof(TApiAssemblyType).Assembly && typeInfo.IsDefined(typeof(ApiControllerAttribute));
	}
}
