/*
 * Drives pricing, rate rechecks and booking end to end against the running back end, each test on
 * a fresh trace so its cached rooms and log files are its own. The helpers chain in the order the
 * engine is driven: Search then Price on one trace, CheckRates on an offer code taken from the
 * priced rooms, then Book with a request built from the same stay. The tests check response
 * bodies, files written under the web root and, after a booking, a database row.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using HotelBookingEngine;
using Npgsql;
using Xunit;

namespace BackEnd.Tests
{
    public class BookingTests
    {
        /// <summary>
        /// Search and Price of Thames View on a new trace, three nights from check-in.
        /// </summary>
        public static HotelRoomRS Price(string trace, string currency, DateTime checkin)
        {
            HotelSearchRQ search = Start.Search(trace, "2001", currency, checkin);
            Start.Post("Search", search);
            // Price goes out on the same trace after Search and names the hotel by the code the
            // search gave it. The body is parsed as the priced room list.
            return Common.Deserialize<HotelRoomRS>(Start.Post("Price", search, "&hotel=0|10001"));
        }

        /// <summary>
        /// Covers the same three nights as Start.Search but always asks for EUR and sets no
        /// conversion list, so a test that needs another currency overwrites these fields
        /// afterwards.
        /// </summary>
        public static CheckRatesRQ CheckRates(string trace, string roomTypeCode, DateTime checkin)
        {
            return new CheckRatesRQ
            {
                TraceId = trace,
                Accommodation = new Accommodation { RoomTypeCode = roomTypeCode },
                StayDateRange = new StayDateRange { Start = checkin, End = checkin.AddDays(3) },
                GeneralInfo = new GeneralInfo { RequestedCurrency = "EUR", ClientNationality = "GB" },
                Agent = new Agent { UserName = "agent1" },
                AgentSupplierMapping = Start.Pxm()
            };
        }

        public static HotelBookRQ Book(string trace, string roomTypeCode, DateTime checkin)
        {
            // Built from a CheckRates request so that stay, currency, agent and supplier mapping
            // match the recheck. The file booking id comes from the trace and later names the
            // folder the booking logs are copied to.
            CheckRatesRQ rates = CheckRates(trace, roomTypeCode, checkin);
            // The two rooms mirror the occupancy of Start.Search, so the booked offer matches the
            // searched one.
            return new HotelBookRQ
            {
                TraceId = trace, Accommodation = rates.Accommodation, StayDateRange = rates.StayDateRange, GeneralInfo = rates.GeneralInfo,
                Agent = rates.Agent, AgentSupplierMapping = rates.AgentSupplierMapping,
                FileBookingId = "FB-" + trace, EmailId = "ann@example.com", MobileNo = "07700900000", Remarks = "Late arrival",
                Rooms = new[]
                {
                    new BookRoom { Adults = new[] { new Guest { Title = "Mr", FirstName = "John", LastName = "Smith" }, new Guest { Title = "Mrs", FirstName = "Ann", LastName = "Smith" } }, Childs = new Guest[0] },
                    new BookRoom { Adults = new[] { new Guest { Title = "Ms", FirstName = "Kate", LastName = "Jones" } }, Childs = new[] { new Guest { Title = "Miss", FirstName = "Lily", LastName = "Jones", Age = 5 } } }
                }
            };
        }

        /// <summary>
        /// Search, Price, CheckRates and Book of Thames View's Bed and Breakfast offer.
        /// </summary>
        public static HotelBookRS Booked(string trace, DateTime checkin)
        {
            // Index 1 is Bed and Breakfast, because the priced list comes back as RO, BB, HB.
            string code = Price(trace, "EUR", checkin).RoomTypes[1].RoomTypeCode;
            // The recheck's body is ignored, but it is posted before Book on the same trace. The
            // last test shows that a Book with no CheckRates returns an empty body.
            Start.Post("CheckRates", CheckRates(trace, code, checkin));
            return Common.Deserialize<HotelBookRS>(Start.Post("Book", Book(trace, code, checkin)));
        }

        /// <summary>
        /// Room Only in EUR is 552.00, which is 80 a night for 3 nights and 2 rooms at 1.15. Its
        /// penalties are one night, 552 / 3 = 184.00, from seven days before check-in, and the full
        /// 552.00 from two days before.
        /// </summary>
        [Fact]
        public void PriceListsEachOfferWithItsCodePenaltiesAndStaticData()
        {
            string trace = Start.NewTrace();
            DateTime checkin = DateTime.Today.AddDays(40);
            HotelRoomRS rooms = Price(trace, "EUR", checkin);

            Assert.Equal(new[] { "RO", "BB", "HB" }, rooms.RoomTypes.Select(r => r.FilterMealType));
            RoomsType roomOnly = rooms.RoomTypes[0];
            // The code is pipe-separated. The second segment has one ^-separated part per room, so
            // two here. The fourth decodes to the total, the currency and the first penalty
            // deadline.
            string[] code = roomOnly.RoomTypeCode.Split('|');
            Assert.Equal("1", code[2]);
            Assert.Equal(2, code[1].Split('^').Length);
            Assert.Equal("552.00|EUR|" + checkin.AddDays(-7).ToString("yyyy-MM-ddT00:00:00"), EncryptDecryptData.Decode(code[3]));
            Assert.Equal("2 x Double Room", roomOnly.RoomType);
            Assert.Equal(552.00m, roomOnly.TotalPrice);
            Assert.Equal(new[] { 184.00m, 552.00m }, roomOnly.CancelPolicies.CancelPenalties.Select(p => p.AmountPercent.Amount));
            Assert.Equal(new[] { checkin.AddDays(-7), checkin.AddDays(-2) }, roomOnly.CancelPolicies.CancelPenalties.Select(p => p.Deadline));
            Assert.Equal(new[] { "Air conditioning", "Minibar" }, roomOnly.RoomAmenities.Amenities);
            Assert.Equal(2, rooms.Images.Length);
            Assert.Contains(rooms.Facilities, f => f.Description == "Airport" && f.Value == "24 km");
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "App_Data/Logs/Rooms/ParseRS_" + trace + "_Paximum.xml")));
        }

        [Fact]
        public void WithNoRequestedCurrencyRoomPricesPenaltiesAndRechecksTakeTheGbpFactor()
        {
            string trace = Start.NewTrace();
            DateTime checkin = DateTime.Today.AddDays(40);
            // With an empty currency the GBP factor 1.5 applies: the 480 GBP stay becomes 720.00,
            // and one night becomes 240.00.
            RoomsType roomOnly = Price(trace, "", checkin).RoomTypes[0];

            Assert.Equal(720.00m, roomOnly.TotalPrice);
            Assert.Equal(new[] { 240.00m, 720.00m }, roomOnly.CancelPolicies.CancelPenalties.Select(p => p.AmountPercent.Amount));

            CheckRatesRQ request = CheckRates(trace, roomOnly.RoomTypeCode, checkin);
            request.GeneralInfo.RequestedCurrency = "";
            // CheckRates sets no conversion list, so the list is borrowed from a freshly built
            // search. The recheck must then keep the same 720.00, both in its response and in the
            // cached rooms file.
            request.CurrencyConversion = Start.Search(trace, "2001", "", checkin).CurrencyConversion;
            HotelBookRS rates = Common.Deserialize<HotelBookRS>(Start.Post("CheckRates", request));
            Assert.Equal(720.00m, Convert.ToDecimal(rates.TotalAmount));
            HotelRoomRS cached = Common.Deserialize<HotelRoomRS>(File.ReadAllText(Path.Combine(Start.WebRoot, "App_Data/Logs/Rooms/ParseRS_" + trace + "_Paximum.xml")));
            Assert.Equal(720.00m, cached.RoomTypes[0].TotalPrice);
        }

        [Fact]
        public void AHotelWithNoStaticRowIsPricedFromTheSuppliersData()
        {
            HotelSearchRQ search = Start.Search(Start.NewTrace(), "4001", "EUR", DateTime.Today.AddDays(40));
            Start.Post("Search", search);

            // The description expected is the supplier's own text, and 483.00 is 420 at the EUR
            // rate of 1.15.
            HotelRoomRS rooms = Common.Deserialize<HotelRoomRS>(Start.Post("Price", search, "&hotel=0|40001"));
            Assert.Equal("Supplier text for Abbey Rooms.", rooms.HotelDescription);
            Assert.Equal(483.00m, rooms.RoomTypes.Single().TotalPrice);
        }

        [Fact]
        public void CheckRatesRechecksTheOfferAndUpdatesTheCachedRooms()
        {
            string trace = Start.NewTrace();
            DateTime checkin = DateTime.Today.AddDays(40);
            string code = Price(trace, "EUR", checkin).RoomTypes[1].RoomTypeCode;

            HotelBookRS rates = Common.Deserialize<HotelBookRS>(Start.Post("CheckRates", CheckRates(trace, code, checkin)));

            Assert.IsType<CheckRatesRS>(rates);
            Assert.Equal("Success", rates.Status);
            // 655.50 is 95 a night × 3 nights × 2 rooms × 1.15, and the first penalty, 218.50, is
            // one of those three nights.
            Assert.Equal("655.50", rates.TotalAmount);
            Assert.Equal(new[] { 218.50m, 655.50m }, rates.CancelPolicies.CancelPenalties.Select(p => p.AmountPercent.Amount));
            HotelRoomRS cached = Common.Deserialize<HotelRoomRS>(File.ReadAllText(Path.Combine(Start.WebRoot, "App_Data/Logs/Rooms/ParseRS_" + trace + "_Paximum.xml")));
            Assert.Equal(2, cached.RoomTypes.Single(r => r.RoomTypeCode == code).CancelPolicies.CancelPenalties.Length);
        }

        [Fact]
        public void BookStoresTheBookingAndCopiesTheTraceLogs()
        {
            string trace = Start.NewTrace();
            HotelBookRS booking = Booked(trace, DateTime.Today.AddDays(40));

            Assert.Equal("Success", booking.Status);
            Assert.StartsWith("PXB", booking.SupplierRef);
            Assert.Equal(new[] { 218.50m, 655.50m }, booking.CancelPolicies.CancelPenalties.Select(p => p.AmountPercent.Amount));
            Assert.Contains("Late arrival", booking.ImportantInfo);
            // The row is looked up by trace in the local PostgreSQL database, and its Status
            // column must read the string True.
            using (NpgsqlConnection connection = new NpgsqlConnection("Host=127.0.0.1;Database=backend;Username=backend;Password=backend"))
            using (NpgsqlCommand command = new NpgsqlCommand("Select Status From HotelBookingDetail Where TraceId=@TraceId", connection))
            {
                connection.Open();
                command.Parameters.AddWithValue("TraceId", trace);
                Assert.Equal("True", command.ExecuteScalar());
            }
            Assert.True(File.Exists(Path.Combine(Start.WebRoot, "App_Data/Logs/Bookings/FB-" + trace + "/Paximum/Booking/RS_" + trace + ".json")));
        }

        [Fact]
        public void AnUnknownOfferOrAMissingCheckRateBooksNothing()
        {
            string trace = Start.NewTrace();
            DateTime checkin = DateTime.Today.AddDays(40);
            Assert.Equal("", Start.Post("CheckRates", CheckRates(trace, "OF0|RM0-1|1|" + EncryptDecryptData.Encode("1|EUR|supplierdeadline"), checkin)));

            // Reassigning the trace means the offer priced here has had no CheckRates on its trace
            // when Book is posted. The failure shows only as an empty body and a logged
            // SuppHotelBook Fail line.
            string code = Price(trace = Start.NewTrace(), "EUR", checkin).RoomTypes[0].RoomTypeCode;
            Assert.Equal("", Start.Post("Book", Book(trace, code, checkin)));
            Assert.Contains("\tSuppHotelBook\tFail\t", Start.Log(trace));
        }
    }
}
