using System;
using System.ServiceModel;
using System.Threading;

namespace GlobalIndex.Services.SearchService.Host
{
    /// <summary>
    /// Hosts GlobalIndexSearchService on the endpoints of the App.config until the process is stopped.
    /// </summary>
    static class SearchServiceHostProgram
    {
        static void Main()
        {
            using (ServiceHost host = new ServiceHost(typeof(GlobalIndexSearchService)))
            {
                host.Open();
                foreach (var endpoint in host.Description.Endpoints)
                    Console.WriteLine("GlobalIndexSearchService listening on {0}", endpoint.Address);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
