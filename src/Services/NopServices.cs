/*
 * Loads orders from the store's repositories and builds each one into a CustomerOrder holding the
 * customer profile, billing and shipping addresses, countries, states, order items and their
 * products. GetOrders gets matching orders from SearchOrders and then calls GetOrder for each one.
 * GetOrder relies on the single-entity lookups, and every one of those returns null for id 0
 * without querying. Customer profile fields are read through GetAttribute, which runs a fresh
 * query through GetAttributesForEntity each time it is called. Every asynchronous repository and
 * plugin call is waited on through .Result, which blocks the calling thread until the result
 * arrives.
 */
using LinqToDB;
using LinqToDB.Tools;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Common;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Data;
using Nop.Plugin.Integrations.Api.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Nop.Plugin.Integrations.Api.Services
{
    public partial class NopServices : INopServices
    {
        private readonly IRepository<Address> _addressRepository;
        private readonly IRepository<Customer> _customerRepository;
        private readonly IRepository<Order> _orderRepository;
        private readonly IRepository<OrderItem> _orderItemRepository;
        private readonly IRepository<Product> _productRepository;
        private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
        private readonly IRepository<RecurringPayment> _recurringPaymentRepository;
        private readonly IRepository<RecurringPaymentHistory> _recurringPaymentHistoryRepository;
        private readonly IRepository<Country> _countryRepository;
        private readonly IRepository<StateProvince> _stateProvinceRepository;
        private readonly IRepository<GenericAttribute> _genericAttributeRepository;
        private readonly Nop.Services.Payments.IPaymentPluginManager _paymentPluginManager;
        /// <summary>
        /// This has the same entity type as _addressRepository; it is only used in the join with
        /// the customer-address mapping table in GetAddressesByCustomerId.
        /// </summary>
        private readonly IRepository<Address> _customerAddressRepository;
        private readonly IRepository<CustomerAddressMapping> _customerAddressMappingRepository;
        private readonly IStaticCacheManager _staticCacheManager;

        public NopServices(
            IRepository<Address> addressRepository, IRepository<Customer> customerRepository,
            IRepository<Order> orderRepository, IRepository<OrderItem> orderItemRepository,
            IRepository<Product> productRepository, IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
            IRepository<RecurringPayment> recurringPaymentRepository, IRepository<RecurringPaymentHistory> recurringPaymentHistoryRepository,
            Nop.Services.Shipping.IShipmentService shipmentService, IRepository<Country> countryRepository,
            IRepository<StateProvince> stateProvinceRepository, Nop.Services.Payments.IPaymentPluginManager paymentPluginManager,
            IRepository<GenericAttribute> genericAttributeRepository, IRepository<Address> customerAddressRepository,
            IRepository<CustomerAddressMapping> customerAddressMappingRepository, IStaticCacheManager staticCacheManager)
        {
            _addressRepository = addressRepository;
            _customerRepository = customerRepository;
            _orderRepository = orderRepository;
            _orderItemRepository = orderItemRepository;
            _productRepository = productRepository;
            _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
            _recurringPaymentRepository = recurringPaymentRepository;
            _recurringPaymentHistoryRepository = recurringPaymentHistoryRepository;
            _countryRepository = countryRepository;
            _stateProvinceRepository = stateProvinceRepository;
            _paymentPluginManager = paymentPluginManager;
            _genericAttributeRepository = genericAttributeRepository;
            _customerAddressRepository = customerAddressRepository;
            _customerAddressMappingRepository = customerAddressMappingRepository;
            _staticCacheManager = staticCacheManager;
        }
        /// <summary>
        /// Returns null when the id is 0 or no order exists; otherwise the lookups run one after
        /// another, at least one query per related entity and one per order item's product.
        /// </summary>
        public CustomerOrder GetOrder(int orderId)
        {
            // Debug.WriteLine calls are compiled only when DEBUG is defined, so this trace is
            // absent from release builds.
            Debug.WriteLine(System.Environment.NewLine);
            Debug.WriteLine("Loading Order#: {0}", orderId);
            Debug.WriteLine(System.Environment.NewLine);

            var nopOrder = GetOrderById(orderId);
            if (nopOrder is null)
                return null;
            // No filters are passed (nulls and vendor 0), so every item of the order whose product
            // row exists is returned.
            var orderItems = GetOrderItems(orderId);

            var customer = PrepareCustomerModel(GetCustomerById(nopOrder.CustomerId));

            Address billingAddressDetails = GetAddressById(nopOrder.BillingAddressId);
            Address shippingAddressDetails = null;
            StateProvince billingState = null, shippingState = null;
            List<OrderNote> orderNotes = null;

            Country billingCountry = null, shippingCountry = null;

            // A null ShippingAddressId leaves shippingAddressDetails null, and the null checks
            // below then leave the shipping country and state null as well.
            if (nopOrder.ShippingAddressId != null)
            {
                shippingAddressDetails = GetAddressById(nopOrder.ShippingAddressId.Value);
            }


            // Country and state ids are nullable and are cast only after the null check; a stored
            // id of 0 still gives null because the lookup returns early.
            if (billingAddressDetails.CountryId != null)
            {
                billingCountry = GetCountryById((int)billingAddressDetails.CountryId);
            }

            if (shippingAddressDetails != null)
            {
                if (shippingAddressDetails.CountryId != null)
                {
                    shippingCountry = GetCountryById((int)shippingAddressDetails.CountryId);
                }
            }


            if (billingAddressDetails.StateProvinceId != null)
            {
                billingState = GetStateProvinceById((int)billingAddressDetails.StateProvinceId);
            }
            if (shippingAddressDetails != null)
            {
                if (shippingAddressDetails.StateProvinceId != null)
                {
                    shippingState = GetStateProvinceById((int)shippingAddressDetails.StateProvinceId);
                }
            }

            // One product is added per order item, in the same order, so LineItems[i] is the
            // product of OrderItems[i]; for example, items for products 7, 7 and 9 give three
            // entries: 7, 7, 9.
            var lineItems = new List<Product>();
            foreach (var item in orderItems)
            {
                var product = GetProductById(item.ProductId);
                lineItems.Add(product);
            }

            var customerOrder = new CustomerOrder();
            customerOrder.Order = nopOrder;
            customerOrder.Customer = customer;
            customerOrder.BillingAddress = billingAddressDetails;
            customerOrder.BillingCountry = billingCountry;
            customerOrder.ShippingAddress = shippingAddressDetails;
            customerOrder.ShippingCountry = shippingCountry;
            customerOrder.BillingStateProvince = billingState;
            customerOrder.ShippingStateProvince = shippingState;
            customerOrder.LineItems = lineItems;
            customerOrder.OrderItems = orderItems;
            customerOrder.OrderNotes = orderNotes;
            // The order's PaymentMethodSystemName is overwritten in memory with the payment
            // plugin's friendly name, so consumers of CustomerOrder see the display name rather
            // than the system name.
            var paymentPlugins = _paymentPluginManager.LoadAllPluginsAsync().Result;
            if (paymentPlugins != null)
            {
                // Matches the descriptor whose SystemName equals the order's value; if none
                // matches, FriendlyName is null and the ?? on the next line keeps the original
                // system name.
                var paymentName = paymentPlugins.Select(x => x.PluginDescriptor).Where(x => x.SystemName == customerOrder.Order.PaymentMethodSystemName)?.FirstOrDefault()?.FriendlyName;
                customerOrder.Order.PaymentMethodSystemName = paymentName ?? customerOrder.Order.PaymentMethodSystemName;
            }
            else
            {
                // This branch asks for one plugin by system name and falls back to the stored
                // system name when no plugin is returned.
                var paymentPlugin = _paymentPluginManager.LoadPluginBySystemNameAsync(nopOrder.PaymentMethodSystemName)?.Result;
                customerOrder.Order.PaymentMethodSystemName = paymentPlugin != null ? paymentPlugin.PluginDescriptor.FriendlyName : customerOrder.Order.PaymentMethodSystemName;
            }


            return customerOrder;
        }

        /// <summary>
        /// The date and order-id bounds are optional; null bounds are handed to SearchOrders
        /// unchanged.
        /// </summary>
        public List<CustomerOrder> GetOrders(DateTime? createdFromUtc = null, DateTime? createdToUtc = null, int? fromOrderId = null, int? toOrderId = null)
        {
            // Only the date range and the from/to order ids carry caller input; the other
            // arguments are zeros, nulls and an empty string, with int.MaxValue in the position
            // that follows the 0.
            var orders = SearchOrders(0, 0, 0, 0, 0, 0, 0, null, createdFromUtc, createdToUtc, null, null, null, null, null, string.Empty, null, 0, int.MaxValue, null, fromOrderId, toOrderId);

            Console.WriteLine("Total Order found: {0}", orders.Count);
            List<CustomerOrder> customerOrders = new List<CustomerOrder>();
            // Each found order is reloaded in full through GetOrder, so the cost grows with the
            // number of orders times the lookups per order; orders for which GetOrder returns null
            // are skipped.
            foreach (var order in orders)
            {
                var nopOrder = GetOrder(order.Id);
                if (nopOrder != null)
                {
                    customerOrders.Add(nopOrder);
                }
            }
            Console.WriteLine("Total Orders added in 'customerOrders' list : {0}", customerOrders.Count);
            return customerOrders;
        }

        /// <summary>
        /// Id 0 is treated as "no entity" and returns null without a database call; GetProductById,
        /// GetCustomerById, GetCountryById, GetAddressById and GetStateProvinceById follow the same
        /// rule.
        /// </summary>
        public Order GetOrderById(int orderId)
        {
            if (orderId == 0)
                return null;
            return _orderRepository.GetByIdAsync(orderId).Result;
        }

        /// <summary>
        /// Null flags and a vendorId of 0 or less switch their filters off; for example,
        /// isShipEnabled = true keeps only items whose product has IsShipEnabled set.
        /// </summary>
        public IList<OrderItem> GetOrderItems(int orderId, bool? isNotReturnable = null, bool? isShipEnabled = null, int vendorId = 0)
        {
            if (orderId == 0)
                return new List<OrderItem>();

            var query = _orderItemRepository.Table;
            var _productTable = _productRepository.Table;
            // The inner join on products means an item whose ProductId has no product row is left
            // out, even when no filters are set.
            var items = (from oi in query
                         join p in _productTable on oi.ProductId equals p.Id
                         where oi.OrderId == orderId &&
                               (!isShipEnabled.HasValue || p.IsShipEnabled == isShipEnabled.Value) &&
                               (!isNotReturnable.HasValue || p.NotReturnable == isNotReturnable) &&
                               (vendorId <= 0 || p.VendorId == vendorId)
                         select oi)
                        .ToList();

            return items;
        }

        /// <summary>
        /// Gets product
        /// </summary>
        /// <param name="productId">Product identifier</param>
        /// <returns>Product</returns>
        public virtual Product GetProductById(int productId)
        {
            if (productId == 0)
                return null;
            return _productRepository.GetByIdAsync(productId).Result;
        }
        public Customer GetCustomerById(int customerId)
        {
            if (customerId == 0)
                return null;
            return _customerRepository.GetByIdAsync(customerId).Result;
        }
        /// <summary>
        /// Gets a country
        /// </summary>
        /// <param name="countryId">Country identifier</param>
        /// <returns>Country</returns>
        public virtual Country GetCountryById(int countryId)
        {
            if (countryId == 0)
                return null;

            return _countryRepository.GetByIdAsync(countryId).Result;
        }
        /// <summary>
        /// Gets an address by address identifier
        /// </summary>
        /// <param name="addressId">Address identifier</param>
        /// <returns>Address</returns>
        public virtual Address GetAddressById(int addressId)
        {
            if (addressId == 0)
                return null;

            return _addressRepository.GetByIdAsync(addressId).Result;
        }
        /// <summary>
        /// Gets a state province
        /// </summary>
        /// <param name="stateProvinceId">State/province identifier</param>
        /// <returns>State or province</returns>
        public virtual StateProvince GetStateProvinceById(int stateProvinceId)
        {
            if (stateProvinceId == 0)
                return null;

            return _stateProvinceRepository.GetByIdAsync(stateProvinceId).Result;
        }
        /// <summary>
        /// Load all payment methods
        /// </summary>
        /// <returns>Payment methods</returns>
        public IEnumerable<Nop.Services.Plugins.PluginDescriptor> GetAllPaymentMethods()
        {
            // LoadAllPluginsAsync is waited on synchronously; the Select is lazy, so descriptors
            // are projected only when the caller enumerates the result.
            var paymentMethods = _paymentPluginManager.LoadAllPluginsAsync().Result;
            return paymentMethods.Select(x => x.PluginDescriptor);

        }
        /// <summary>
        /// Prepare the customer model
        /// </summary>
        /// <param name="customer">Customer</param>
        /// <returns>Customer model</returns>
        public virtual CustomerModel PrepareCustomerModel(Customer customer)
        {
            // Core fields are copied from the entity, and each of the 17 GetAttribute calls runs
            // its own generic-attribute query for the default store 0; a missing attribute gives
            // null for strings and DateTime?, and 0 for the int ids.
            var customerModel = new CustomerModel
            {
                Id = customer.Id,
                Email = customer.Email,
                Username = customer.Username,

                VendorId = customer.VendorId,
                AdminComment = customer.AdminComment,
                IsTaxExempt = customer.IsTaxExempt,
                Active = customer.Active,
                FirstName = GetAttribute<string>(customer, NopCustomerDefaults.FirstNameAttribute),
                LastName = GetAttribute<string>(customer, NopCustomerDefaults.LastNameAttribute),
                Gender = GetAttribute<string>(customer, NopCustomerDefaults.GenderAttribute),
                DateOfBirth = GetAttribute<DateTime?>(customer, NopCustomerDefaults.DateOfBirthAttribute),
                Company = GetAttribute<string>(customer, NopCustomerDefaults.CompanyAttribute),
                StreetAddress = GetAttribute<string>(customer, NopCustomerDefaults.StreetAddressAttribute),
                StreetAddress2 = GetAttribute<string>(customer, NopCustomerDefaults.StreetAddress2Attribute),
                ZipPostalCode = GetAttribute<string>(customer, NopCustomerDefaults.ZipPostalCodeAttribute),
                City = GetAttribute<string>(customer, NopCustomerDefaults.CityAttribute),
                County = GetAttribute<string>(customer, NopCustomerDefaults.CountyAttribute),
                CountryId = GetAttribute<int>(customer, NopCustomerDefaults.CountryIdAttribute),
                StateProvinceId = GetAttribute<int>(customer, NopCustomerDefaults.StateProvinceIdAttribute),
                Phone = GetAttribute<string>(customer, NopCustomerDefaults.PhoneAttribute),
                Fax = GetAttribute<string>(customer, NopCustomerDefaults.FaxAttribute),
                TimeZoneId = GetAttribute<string>(customer, NopCustomerDefaults.TimeZoneIdAttribute),
                VatNumber = GetAttribute<string>(customer, NopCustomerDefaults.VatNumberAttribute),
                LastIpAddress = customer.LastIpAddress,
                LastVisitedPage = GetAttribute<string>(customer, NopCustomerDefaults.LastVisitedPageAttribute)
            };

            return customerModel;
        }

        /// <summary>
        /// Addresses are reached through the mapping table, so a customer with no mappings gets an
        /// empty list, and duplicate mappings for one address return that address more than once.
        /// </summary>
        public virtual IList<Address> GetAddressesByCustomerId(int customerId)
        {
            var customerAddress = (from address in _customerAddressRepository.Table
                                   join cam in _customerAddressMappingRepository.Table
                                        on address.Id equals cam.AddressId
                                   where cam.CustomerId == customerId
                                   select address)
                .ToList();
            return customerAddress;
        }

        /// <summary>
        /// Looks up a generic attribute stored for the entity and converts its string value to
        /// TPropType; defaultValue is returned when there is no row for the store, no matching key,
        /// or an empty value.
        /// </summary>
        public virtual TPropType GetAttribute<TPropType>(BaseEntity entity, string key, int storeId = 0, TPropType defaultValue = default)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));

            // The key group is the runtime type name, so a Customer entity looks up rows whose
            // KeyGroup is "Customer".
            var keyGroup = entity.GetType().Name;

            var props = GetAttributesForEntity(entity.Id, keyGroup);
            if (props == null)
                return defaultValue;

            //filter by store
            props = props.Where(x => x.StoreId == storeId).ToList();

            // A non-zero storeId only matches rows saved for that store; rows saved for other
            // stores are ignored and do not act as a fallback.
            if (!props.Any())
                return defaultValue;

            //find property by key
            var prop = props.FirstOrDefault(ga => ga.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
            // Keys are compared case-insensitively, so "firstname" matches a stored "FirstName";
            // if several rows match, the first one returned wins.
            if (prop == null || string.IsNullOrEmpty(prop.Value))
                return defaultValue;

            //return the value
            return CommonHelper.To<TPropType>(prop.Value);
        }

        /// <summary>
        /// Returns every generic attribute row for the entity id and key group, across all stores;
        /// the store filter is applied afterwards by GetAttribute.
        /// </summary>
        public virtual IList<GenericAttribute> GetAttributesForEntity(int entityId, string keyGroup)
        {
            var query = from ga in _genericAttributeRepository.Table
                        where ga.EntityId == entityId &&
                        ga.KeyGroup == keyGroup
                        select ga;
            var entityAttributes = query.ToList();
            return entityAttributes;
        }
    }
}
