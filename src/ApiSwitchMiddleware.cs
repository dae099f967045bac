/*
 * Gates a request branch on a flag fixed when the pipeline is built: when enabled it forwards to
 * the next component, otherwise it answers 404 with a plain text body and never calls the rest of
 * the branch.
 */
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace Nop.Plugin.Integrations.Api
{
    public class ApiSwitchMiddleware
    {
        private readonly RequestDelegate _next;
        private readonly bool _isEnabled;

        public ApiSwitchMiddleware(RequestDelegate next, bool isEnabled)
        {
            _next = next;
            _isEnabled = isEnabled;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            if (_isEnabled)
            {
                await _next.Invoke(context);
            }
            else
            {
                context.Response.StatusCode = 404;
                await context.Response.WriteAsync("API endpoint not found.");
            }
        }
    }
}
