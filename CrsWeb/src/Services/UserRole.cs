namespace CrsWeb.Services
{
    /// <summary>
    /// UserRole contains the roles (string values) that the application can use.
    /// </summary>
    public static class UserRole
    {
        /// <summary>
        /// Developer user
        /// </summary>
        public const string Developer = "Developer";

        /// <summary>
        /// Admin user
        /// </summary>
        public const string Admin = "Admin";

        /// <summary>
        /// Dealers Admin user which is able to manage dealers
        /// </summary>
        public const string DealersAdmin = "DealersAdmin";

        /// <summary>
        /// Dealer user
        /// </summary>
        public const string Dealer = "Dealer";

        /// <summary>
        /// History user
        /// </summary>
        public const string HistoryUser = "HistoryUser";

        /// <summary>
        /// Content user which is able to edit content
        /// </summary>
        public const string ContentUser = "ContentUser";

        /// <summary>
        /// API user
        /// </summary>
        public const string Api = "Api";

        /// <summary>
        /// Tax user
        /// </summary>
        public const string TaxUser = "TaxUser";

        /// <summary>
        /// License Reviewer user
        /// </summary>
        public const string LicenseReviewer = "LicenseReviewer";
    }
}
