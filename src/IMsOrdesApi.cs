/*
 * Declares the order operations each shop back end offers, implemented by MsOrderApi: paged order
 * lists, one order's detail, buyer account level, extending buyer acceptance time and shipment
 * tracking.
 */
using JSON.GTA.API.Contract;
using JSON.GTA.Entity;
using System;

namespace JSON.GTA.MsOrderAPI
{
    public interface IMsOrdesApi
    {
        MsOrderInfo[] GetOrderList(MsShop currentShop, DateTime? fromDate, DateTime? toDate, MsOrderStatus orderState, uint pageIndex, out uint totalPage);

        MsOrderDetail GetOrderDetail(MsShop currentShop, long orderId);

        string QueryAccountLevel(MsShop currentShop, string buyerLoginId);

        bool ExtendsBuyerAcceptGoodsTime(MsShop currentShop, long orderId, int day);

        LogisticsTrackingResult[] QueryTrackingResult(MsShop currentShop, string serviceName, string logisticsNo, string countryCode,string outRef);
    }
}
