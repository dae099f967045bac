/*
 * Flat record for one customer: the Customer entity's own columns (Id through Active, plus
 * LastIpAddress) sit next to the values whose keys NopCustomerDefaults lists, FirstName through
 * LastVisitedPage. The store keeps those values as GenericAttribute rows with string values, so
 * DateOfBirth, CountryId and StateProvinceId are typed forms of such strings. CustomerOrder nests
 * one of these for each order.
 */
using System;

namespace Nop.Plugin.Integrations.Api.Classes
{
    /// <summary>
    /// A customer with the attributes saved for it, as NopServices.PrepareCustomerModel fills it.
    /// </summary>
    public class CustomerModel
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        public int VendorId { get; set; }
        public string AdminComment { get; set; }
        public bool IsTaxExempt { get; set; }
        public bool Active { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string Company { get; set; }
        public string StreetAddress { get; set; }
        public string StreetAddress2 { get; set; }
        public string ZipPostalCode { get; set; }
        public string City { get; set; }
        public string County { get; set; }
        public int CountryId { get; set; }
        public int StateProvinceId { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string TimeZoneId { get; set; }
        public string VatNumber { get; set; }
        public string LastIpAddress { get; set; }
        public string LastVisitedPage { get; set; }
    }
}
