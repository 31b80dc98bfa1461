/*
 * Fills the IMsShopLoginApi contract without any working login: every member throws
 * NotSupportedException, so each call to this type fails immediately.
 */
using JSON.GTA.API.Contract;
using System;

namespace JSON.GTA.MsOrderAPI
{
    internal class WishShopLoginApi:IMsShopLoginApi
    {
        public MsShop Authorize(string authorizeCode)
        {
            throw new NotSupportedException();
        }

        public void OpenAuthorizeUrl()
        {
            throw new NotSupportedException();
        }

        public bool RefreshAuthorize(MsShop shop)
        {
            throw new NotSupportedException();
        }

        public bool ValidationAuthorizeCode(MsShop shop)
        {
            throw new NotSupportedException();
        }
    }
}
