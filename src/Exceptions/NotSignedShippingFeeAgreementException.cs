using System;

namespace JSON.GTA.Exceptions
{
    /// <summary>
    /// The seller has not signed the shipping-fee agreement, so no warehouse order can be made.
    /// </summary>
    public class NotSignedShippingFeeAgreementException : Exception
    {
        public NotSignedShippingFeeAgreementException()
            : base("卖家尚未签署运费协议，请先在后台签署后再创建物流订单！")
        {
        }
    }
}
