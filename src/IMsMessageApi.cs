/*
 * Declares the message operations for a shop: adding a message, listing message details by
 * condition or by buyer, and uploading an image by URL and name, which returns a string.
 */
using JSON.GTA.API.Contract;
using JSON.GTA.Entity;

namespace JSON.GTA.MsOrderAPI
{
    public interface IMsMessageApi
    {
        bool AddMessage(MsShop shop, MsMessageCondition content);

        /// <summary>
        /// 查询留言详情列表
        /// </summary>
        MsOrderMessage[] QueryMsgDetailList(MsShop shop, MsMessageCondition condition);

        /// <summary>
        /// 通过买家ID查询消息详情列表
        /// </summary>
        MsOrderMessage[] QueryMsgDetailListByBuyerId(MsShop currentShop, MsMessageCondition condition);

        /// <summary>
        /// 上传图片
        /// </summary>
        string UploadTempImage(MsShop currentShop, string imageURL, string imageName);
    }
}
