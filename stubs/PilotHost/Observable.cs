// Stand-in for the Pilot-ICE client (a host program): the observables through which it answers.
using System;

namespace PilotHost
{
    /// <summary>
    /// An observable that runs <c>subscribe</c> for each observer; what it returns ends the subscription.
    /// </summary>
    internal class Observable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> _subscribe;

        public Observable(Func<IObserver<T>, IDisposable> subscribe)
        {
            _subscribe = subscribe;
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return _subscribe(observer);
        }
    }

    internal class NoSubscription : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
