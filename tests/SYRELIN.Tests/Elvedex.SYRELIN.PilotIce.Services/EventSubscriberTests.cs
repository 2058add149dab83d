/*
 * Checks that EventSubscriber raises TabClose only for tabs whose names the given delegate
 * returns.
 */
using System.Collections.Generic;
using Ascon.Pilot.SDK;
using Elvedex.SYRELIN.PilotIce.Services;
using Xunit;

namespace SYRELIN.Tests.PilotIceServices
{
    public class EventSubscriberTests
    {
        [Fact]
        public void OnlyThePluginsOwnTabsReportTheirClosing()
        {
            var eventAggregator = new PilotHost.EventAggregator();
            var subscriber = new EventSubscriber(() => new[] { "SYRELIN", "SYRELIN Configurator" }, eventAggregator);
            var closed = new List<string>();
            subscriber.TabClose += (sender, args) => closed.Add(args.Data);
            subscriber.Subscribe();

            // This name matches "SYRELIN Configurator" although its case differs, and the event
            // carries the name as it was published.
            eventAggregator.Publish(new CloseTabEventArgs("syrelin configurator"));
            eventAggregator.Publish(new CloseTabEventArgs("Documents"));

            Assert.Equal(new[] { "syrelin configurator" }, closed);
        }
    }
}
