/*
 * Posts requests over HTTP to the locally started engine and reads what it leaves on disk. Each
 * test builds its request here, posts it with an operation name, and inspects the response string,
 * the per-trace log or files under the web root. Parallel test runs are turned off, since all
 * tests share that one server and folder tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Core;
using HotelBookingEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackEnd.Tests
{
    /// <summary>
    /// Posts requests to the started back end (start.sh), as the engine's clients do.
    /// </summary>
    public static class Start
    {
        public static readonly string WebRoot = FindWebRoot();

        private static string FindWebRoot()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder holds web/Web.config. TrimEnd makes
            // GetDirectoryName drop a whole segment instead of just a trailing slash. If no
            // ancestor has the file, folder becomes null at the root and Path.Combine throws.
            while (!File.Exists(Path.Combine(folder, "web/Web.config")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            return Path.Combine(folder, "web");
        }

        public static string Post<T>(string op, T request, string query = "")
        {
            // The operation goes in the query string, and any extra query must start with &. The
            // serialized request is the body, and the raw response text is returned; several
            // failure paths return an empty string.
            using (WebClient client = new WebClient())
                return client.UploadString("http://127.0.0.1:8080/engine.axd?op=" + op + query, Common.Serialize(request));
        }

        public static string Log(string trace)
        {
            string path = Path.Combine(WebRoot, "App_Data/Logs/Paximum/Log_" + trace + ".txt");
            // A missing log yields an empty string, so Contains assertions fail instead of
            // throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        public static string NewTrace()
        {
            // The N format gives 32 hex digits with no hyphens, which keeps the trace safe to use
            // in the file names built from it.
            return Guid.NewGuid().ToString("N");
        }

        public static List<AgentSupplierMapping> Pxm()
        {
            // Returns a new list each time, so a test can change entry 0 without touching any
            // other request.
            return new List<AgentSupplierMapping> { new AgentSupplierMapping { SupplierCode = "PXM", UserName = "token-1", Password = "secret" } };
        }

        /// <summary>
        /// Two rooms: two adults; one adult and a child of 5. Three nights from check-in.
        /// </summary>
        public static HotelSearchRQ Search(string trace, string cities, string currency, DateTime checkin)
        {
            // The GBP entry with factor 1.5 is what prices use when RequestedCurrency is empty.
            // Cities are a comma-separated list of codes.
            return new HotelSearchRQ
            {
                TraceId = trace,
                Request = new Request
                {
                    HotelCity = new HotelCity { PaximumCode = cities, CityName = "London", CountryCode = "GB", CountryName = "United Kingdom" },
                    Rooms = new[]
                    {
                        new RoomStayCandidatesType { GuestCounts = new[] { new GuestCountType { PaxCode = "10", Count = 2 } } },
                        new RoomStayCandidatesType { GuestCounts = new[] { new GuestCountType { PaxCode = "10", Count = 1 }, new GuestCountType { PaxCode = "8", Count = 1, Age = 5 } } }
                    },
                    StayDateRange = new StayDateRange { Start = checkin, End = checkin.AddDays(3) }
                },
                GeneralInfo = new GeneralInfo { RequestedCurrency = currency, ClientNationality = "GB" },
                CurrencyConversion = new List<CurrencyConversion> { new CurrencyConversion { FromCurrency = "GBP", CurrentConversionFactor = 1.5m } },
                Agent = new Agent { UserName = "agent1" },
                AgentSupplierMapping = Pxm()
            };
        }
    }
}
