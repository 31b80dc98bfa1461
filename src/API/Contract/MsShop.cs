namespace JSON.GTA.API.Contract
{
    /// <summary>
    /// A marketplace shop as the order system knows it: its tokens and the seller's identity.
    /// </summary>
    public class MsShop
    {
        /// <summary>
        /// Access token sent with every API call.
        /// </summary>
        public string SAccessToken { get; set; }

        /// <summary>
        /// Refresh token traded for a new access token.
        /// </summary>
        public string SRefreshToken { get; set; }

        /// <summary>
        /// The seller's login id (resource owner).
        /// </summary>
        public string SIdentity { get; set; }
    }
}
