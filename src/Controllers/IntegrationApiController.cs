/*
 * Maps four GET routes under /api onto INopServices and passes route and query values through
 * unchanged. The JSON uses camel-case names, so Order.Id appears as order.id.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Plugin.Integrations.Api.Services;
using System;

namespace Nop.Plugin.Integrations.Api.Controllers
{
    /// <summary>
    /// Hands the order service's jobs out as JSON to callers that ApiAuthFilter lets through.
    /// </summary>
    [ApiAuthFilter]
    [Route("api")]
    public class IntegrationApiController : Controller
    {
        private readonly INopServices _nopServices;

        public IntegrationApiController(INopServices nopServices)
        {
            _nopServices = nopServices;
        }

        [HttpGet("orders")]
        public IActionResult GetOrders(DateTime? createdFromUtc, DateTime? createdToUtc, int? fromOrderId, int? toOrderId)
        {
            // A bound left off the query binds null and leaves that side open. Giving all four
            // returns the orders that fall inside both the date range and the id range.
            return Json(_nopServices.GetOrders(createdFromUtc, createdToUtc, fromOrderId, toOrderId));
        }

        [HttpGet("orders/{orderId}")]
        public IActionResult GetOrder(int orderId)
        {
            var order = _nopServices.GetOrder(orderId);
            // A missing order gives a 404 with no body rather than JSON null.
            if (order == null)
                return NotFound();
            return Json(order);
        }

        [HttpGet("paymentmethods")]
        public IActionResult GetAllPaymentMethods()
        {
            return Json(_nopServices.GetAllPaymentMethods());
        }

        [HttpGet("customers/{customerId}/addresses")]
        public IActionResult GetAddressesByCustomerId(int customerId)
        {
            return Json(_nopServices.GetAddressesByCustomerId(customerId));
        }
    }
}
