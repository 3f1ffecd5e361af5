/*
 * Lists payment sources; members have implicit values 0, 1 and 2.
 */
namespace Ralmetra.Core.Comm.Http.Unlimited
{
    public enum PaymentMode
    {
        RalmetraDeposit,
        Paypal,
        PayuTransfer,
    }
}
