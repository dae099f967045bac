/*
 * Gathers an order's own row with its customer, both addresses (each with its country and state or
 * province), the products and order items on it, and its notes, so the API can return one order as
 * a single JSON object. Order.ShippingAddressId is nullable, unlike BillingAddressId.
 */
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using System.Collections.Generic;

namespace Nop.Plugin.Integrations.Api.Classes
{
    /// <summary>
    /// One order in full, as NopServices.GetOrder builds it.
    /// </summary>
    public class CustomerOrder
    {
        public Order Order { get; set; }
        public CustomerModel Customer { get; set; }
        public Address BillingAddress { get; set; }
        public Country BillingCountry { get; set; }
        public StateProvince BillingStateProvince { get; set; }
        public Address ShippingAddress { get; set; }
        public Country ShippingCountry { get; set; }
        public StateProvince ShippingStateProvince { get; set; }
        public List<Product> LineItems { get; set; }
        public IList<OrderItem> OrderItems { get; set; }
        public List<OrderNote> OrderNotes { get; set; }
    }
}
