using System;

namespace LanreDex.Helpers
{
    /// <summary>
    /// Apple Pay is iOS only: on Android nothing implements it and DependencyService.Get returns null.
    /// </summary>
    public interface IApplePayAuthorizer
    {
        event Action<string> RedirectTo;
        event Action<long> PaymentHandler;
        void ParametersInit(long portID, string chargingMode, int kWt, string paymenstType, long? carId, bool setPaymentAPI, string ownerId, bool isReserv);
        void AuthorizePayment(string amount, bool isCharging);
    }
}
