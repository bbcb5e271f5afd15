/*
 * Books an offer, then exercises the cancellation quote, record retrieval and cancellation against
 * that booking's supplier reference. A different user name is often searched in between to show
 * that the later calls still find the booking. The cancel requests carry their own new trace, so
 * the files they write are keyed by that trace, not by the booking's.
 */
using System;
using System.IO;
using Core;
using HotelBookingEngine;
using Xunit;

namespace BackEnd.Tests
{
    public class CancelTests
    {
        static HotelCancelRQRS Request(string trace, string supplierRef)
        {
            // The file booking id comes from this cancel trace, not the booking trace, which is
            // why the cancel files land under FB- plus the request trace.
            return new HotelCancelRQRS { TraceId = trace, SupplierRef = supplierRef, FileBookingId = "FB-" + trace, AgentSupplierMapping = Start.Pxm() };
        }

        /// <summary>
        /// A search by another agent, with another token, between the booking and the call that follows.
        /// </summary>
        static void AnotherAgentSearches()
        {
            HotelSearchRQ search = Start.Search(Start.NewTrace(), "2001", "EUR", DateTime.Today.AddDays(40));
            // Pxm returns a new list each call, so changing the user name here affects only this
            // search.
            search.AgentSupplierMapping[0].UserName = "token-2";
            Start.Post("Search", search);
        }

        [Fact]
        public void PreCancelQuotesTodaysCostOfCancelling()
        {
            // Check-in in five days: the first night's fee applies from today.
            string supplierRef = BookingTests.Booked(Start.NewTrace(), DateTime.Today.AddDays(5)).SupplierRef;
            AnotherAgentSearches();
            string trace = Start.NewTrace();

            // With check-in five days out, the first deadline (seven days before) has passed and
            // the second (two days before) has not. So the quote is the first penalty, one Bed and
            // Breakfast night: 218.50.
            HotelCancelRQRS quote = Common.Deserialize<HotelCancelRQRS>(Start.Post("PreCancel", Request(trace, supplierRef)));

            Assert.Equal("Confirmed", quote.CancelStatus);
            Assert.Equal("218.50", quote.CancellationCharge);
            Assert.Equal("CT-" + supplierRef + "-" + DateTime.Today.ToString("yyyyMMdd"), quote.TraceId);
            Assert.Equal(supplierRef, quote.SupplierRef);
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "App_Data/Logs/Paximum/Cancel/PreRS_" + trace + ".json")));
        }

        [Fact]
        public void RetrieveGivesTheSuppliersRecord()
        {
            string supplierRef = BookingTests.Booked(Start.NewTrace(), DateTime.Today.AddDays(40)).SupplierRef;

            string record = Start.Post("Retrieve", Request(Start.NewTrace(), supplierRef));

            Assert.Contains("\"id\":\"" + supplierRef + "\",\"status\":\"CONFIRMED\"", record);
        }

        [Fact]
        public void CancelConfirmsOnceAndKeepsItsFilesUnderTheRequestTrace()
        {
            string supplierRef = BookingTests.Booked(Start.NewTrace(), DateTime.Today.AddDays(40)).SupplierRef;
            AnotherAgentSearches();
            string trace = Start.NewTrace();

            HotelCancelRQRS cancel = Common.Deserialize<HotelCancelRQRS>(Start.Post("Cancel", Request(trace, supplierRef)));
            Assert.Equal("Confirmed", cancel.CancelStatus);
            Assert.Equal(supplierRef, cancel.CancelId);
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "App_Data/Logs/Paximum/Cancel/RS_" + trace + ".json")));
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "App_Data/Logs/Bookings/FB-" + trace + "/Paximum/Cancel/RQ_" + trace + ".json")));

            // The same reference cancelled a second time is refused with an "already cancelled"
            // message instead of being confirmed again.
            HotelCancelRQRS again = Common.Deserialize<HotelCancelRQRS>(Start.Post("Cancel", Request(trace, supplierRef)));
            Assert.Equal("Fail", again.CancelStatus);
            Assert.Contains("already cancelled", again.ErrorMsg);
        }

        [Fact]
        public void UnknownReferencesAndMissingCredentialsFail()
        {
            HotelCancelRQRS quote = Common.Deserialize<HotelCancelRQRS>(Start.Post("PreCancel", Request(Start.NewTrace(), "PXB0")));
            Assert.Equal("Fail", quote.CancelStatus);
            Assert.Equal("Booking reference PXB0 not found", quote.ErrorMsg);

            string trace = Start.NewTrace();
            HotelCancelRQRS request = Request(trace, "PXB0");
            // An unmapped supplier code gives Retrieve no credentials. It then returns an empty
            // body and logs the reason on the trace.
            request.AgentSupplierMapping[0].SupplierCode = "XYZ";
            Assert.Equal("", Start.Post("Retrieve", request));
            Assert.Contains("Credentials Not Found", Start.Log(trace));
        }
    }
}
