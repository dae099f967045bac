/*
 * Read-only operations that the API controller exposes: one order or a filtered list of orders,
 * the payment plug-ins, and a customer's addresses. Each GetOrders bound that is left null is
 * unbounded.
 */
using Nop.Core.Domain.Common;
using Nop.Plugin.Integrations.Api.Classes;
using System;
using System.Collections.Generic;

namespace Nop.Plugin.Integrations.Api.Services
{
    public interface INopServices
    {
        CustomerOrder GetOrder(int orderId);

        List<CustomerOrder> GetOrders(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int? fromOrderId = null, int? toOrderId = null);

        IEnumerable<Nop.Services.Plugins.PluginDescriptor> GetAllPaymentMethods();

        IList<Address> GetAddressesByCustomerId(int customerId);
    }
}
