// Stands in for the host's entities (Nop.Core.Domain.*): only the members the plug-in reads.
// The host program makes a table of nop.db, named after its class, for each entity the plug-in queries.
using Nop.Core;
using System;

namespace Nop.Core.Domain.Catalog
{
    public class Product : BaseEntity
    {
        public bool IsShipEnabled { get; set; }
        public bool NotReturnable { get; set; }
        public int VendorId { get; set; }
    }

    public class ProductWarehouseInventory : BaseEntity { }
}

namespace Nop.Core.Domain.Common
{
    public class Address : BaseEntity
    {
        public int? CountryId { get; set; }
        public int? StateProvinceId { get; set; }
    }

    public class GenericAttribute : BaseEntity
    {
        public int EntityId { get; set; }
        public string KeyGroup { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public string Username { get; set; }
        public int VendorId { get; set; }
        public string AdminComment { get; set; }
        public bool IsTaxExempt { get; set; }
        public bool Active { get; set; }
        public string LastIpAddress { get; set; }
    }

    public class CustomerAddressMapping : BaseEntity
    {
        public int CustomerId { get; set; }
        public int AddressId { get; set; }
    }

    /// <summary>
    /// The keys of the customer attributes kept in GenericAttribute.
    /// </summary>
    public static class NopCustomerDefaults
    {
        public const string FirstNameAttribute = "FirstName";
        public const string LastNameAttribute = "LastName";
        public const string GenderAttribute = "Gender";
        public const string DateOfBirthAttribute = "DateOfBirth";
        public const string CompanyAttribute = "Company";
        public const string StreetAddressAttribute = "StreetAddress";
        public const string StreetAddress2Attribute = "StreetAddress2";
        public const string ZipPostalCodeAttribute = "ZipPostalCode";
        public const string CityAttribute = "City";
        public const string CountyAttribute = "County";
        public const string CountryIdAttribute = "CountryId";
        public const string StateProvinceIdAttribute = "StateProvinceId";
        public const string PhoneAttribute = "Phone";
        public const string FaxAttribute = "Fax";
        public const string TimeZoneIdAttribute = "TimeZoneId";
        public const string VatNumberAttribute = "VatNumber";
        public const string LastVisitedPageAttribute = "LastVisitedPage";
    }
}

namespace Nop.Core.Domain.Directory
{
    /// <summary>
    /// Country and StateProvince carry only an id here, whereas nopCommerce's entities have a name,
    /// codes and more. Serialized orders therefore show only an id for them.
    /// </summary>
    public class Country : BaseEntity { }

    public class StateProvince : BaseEntity { }
}

namespace Nop.Core.Domain.Orders
{
    public class Order : BaseEntity
    {
        public int CustomerId { get; set; }
        public int BillingAddressId { get; set; }
        public int? ShippingAddressId { get; set; }
        public string PaymentMethodSystemName { get; set; }
        public DateTime CreatedOnUtc { get; set; }
    }

    public class OrderItem : BaseEntity
    {
        public int OrderId { get; set; }
        public int ProductId { get; set; }
    }

    public class OrderNote : BaseEntity { }
}

namespace Nop.Core.Domain.Payments
{
    public class RecurringPayment : BaseEntity { }

    public class RecurringPaymentHistory : BaseEntity { }
}
