// Stand-in for the Pilot-ICE client's licence manager (a licence server): it always refuses.
using System;
using Ascon.Pilot.SDK;

namespace PilotHost
{
    /// <summary>
    /// The licence server holds no licences: every Consume fails and every product has no licences.
    /// No key, setting or date changes that.
    /// </summary>
    public class LicenseManager : ILicenseManager
    {
        /// <summary>
        /// Fails when subscribed: the licence is not granted.
        /// </summary>
        public IObservable<bool> Consume(int productId)
        {
            return new Observable<bool>(observer =>
            {
                observer.OnError(new UnauthorizedAccessException($"No licence of product {productId} is available."));
                return new NoSubscription();
            });
        }

        /// <summary>
        /// Nothing was granted, so nothing is held.
        /// </summary>
        public void Release(int productId)
        {
        }

        /// <summary>
        /// Sends the product's licence information: no licences.
        /// </summary>
        public IObservable<ILicenseInfo> LoadLicenseInfo(int productId)
        {
            return new Observable<ILicenseInfo>(observer =>
            {
                observer.OnNext(new LicenseInfo());
                return new NoSubscription();
            });
        }

        private class LicenseInfo : ILicenseInfo
        {
            public bool IsCheated => false;

            public bool IsExpired => false;

            public int MaxLicensesCount => 0;
        }
    }
}
