/*
 * Declares operations that turn an authorize code into an MsShop, then refresh or validate it.
 */
using JSON.GTA.API.Contract;
namespace JSON.GTA.MsOrderAPI
{
    public interface IMsShopLoginApi
    {
        void OpenAuthorizeUrl();

        MsShop Authorize(string authorizeCode);

        bool RefreshAuthorize(MsShop shop);

        bool ValidationAuthorizeCode(MsShop shop);
    }
}
