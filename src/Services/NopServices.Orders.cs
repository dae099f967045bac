/*
 * Order search for NopServices: a LINQ query over the order repository's table that filters on
 * creation time and id, sorts by id and pages the result.
 */
using Nop.Core.Domain.Orders;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nop.Plugin.Integrations.Api.Services
{
    public partial class NopServices
    {
        /// <summary>
        /// Orders created within the dates and with ids within the range, each bound optional and
        /// inclusive, by id, page pageIndex of size pageSize. The other filters are not applied.
        /// </summary>
        public IList<Order> SearchOrders(int storeId = 0, int vendorId = 0, int customerId = 0, int productId = 0,
            int affiliateId = 0, int warehouseId = 0, int billingCountryId = 0, string paymentMethodSystemName = null,
            DateTime? createdFromUtc = null, DateTime? createdToUtc = null, List<int> osIds = null, List<int> psIds = null,
            List<int> ssIds = null, string billingPhone = null, string billingEmail = null, string billingLastName = "",
            string orderNotes = null, int pageIndex = 0, int pageSize = int.MaxValue, bool? getOnlyTotalCount = null,
            int? fromOrderId = null, int? toOrderId = null)
        {
            var query = _orderRepository.Table;
            // The query stays an IQueryable until ToList, so the filters, sort and paging run in
            // the database. Each HasValue test lets a null bound pass every row, so with only
            // fromOrderId 2 set, orders 2, 3 and onward come back.
            var orders = (from o in query
                          where (!createdFromUtc.HasValue || o.CreatedOnUtc >= createdFromUtc.Value) &&
                                (!createdToUtc.HasValue || o.CreatedOnUtc <= createdToUtc.Value) &&
                                (!fromOrderId.HasValue || o.Id >= fromOrderId.Value) &&
                                (!toOrderId.HasValue || o.Id <= toOrderId.Value)
                          orderby o.Id
                          select o)
                         .Skip(pageIndex * pageSize).Take(pageSize)
                         .ToList();

            return orders;
        }
    }
}
