using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Routing;

namespace TellaVio.Web.Libs
{
    /// <summary>
    /// Selects a POST action only when the posted form holds a field of the given name (the name of
    /// the submit button pressed), so several actions can share one route.
    /// </summary>
    public sealed class FormValueRequiredAttribute : ActionMethodSelectorAttribute
    {
        private readonly string name;

        public FormValueRequiredAttribute(string name)
        {
            this.name = name;
        }

        public override bool IsValidForRequest(RouteContext context, ActionDescriptor action)
        {
            var request = context.HttpContext.Request;
            if (!HttpMethods.IsPost(request.Method) || !request.HasFormContentType)
            {
                return false;
            }
            return !string.IsNullOrEmpty(request.Form[name]);
        }
    }
}
