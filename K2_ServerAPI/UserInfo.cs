namespace K2_ServerAPI
{
    /// <summary>
    /// The user information read from the UserInfo element of an activation request.
    /// </summary>
    public class UserInfo
    {
        public string ActivityCodeGroup { get; set; }
        public string ActivityCodeArea { get; set; }
        public string InternalCode { get; set; }
        public string UserId { get; set; }
        public string ActivationId { get; set; }
        public string Name { get; set; }
        public string Company { get; set; }
        public string FiscalCode { get; set; }
        public string VatNumber { get; set; }
        public string Address { get; set; }
        public string ZipCode { get; set; }
        public string City { get; set; }
        public string CityCode { get; set; }
        public string Country { get; set; }
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string DealerEmail { get; set; }
        public string PECEmail { get; set; }
        public bool InternalAgreement { get; set; }
        public bool ExtensiveAgreement { get; set; }
        public bool UsersListAgreement { get; set; }
    }
}
