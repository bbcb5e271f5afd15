/*
 * Connects the hotel engine's IHotel calls to a JSON web API for one hotel supplier. Search builds
 * a request from the search criteria, and GetSupplierRS posts it with the bearer token that
 * getCredentials loads; GetSearchRS then turns each returned hotel into a HotelStay priced at its
 * cheapest offer. Price builds one hotel's room list from the saved search response, CheckRates
 * re-prices the chosen offer and updates that saved room list, Book reads the saved check-rate
 * response to assign rooms, and cancel and retrieve post the supplier booking id. Calls depend on
 * one another through instance fields and through audit files named by the trace id, so Search or
 * Price must run before CheckRates, and CheckRates before Book, all under the same trace id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;
using System.Net.Cache;
using System.Xml;
using HotelBookingEngine;
using System.Web;
using System.IO;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Configuration;
using System.Threading;
using Core;

namespace HotelSources
{
    /// <summary>
    /// Every public call keeps its state in the instance fields below, such as the trace id,
    /// request, rate and credentials. A later call on the same instance sees whatever the previous
    /// call left behind.
    /// </summary>
    public class Paximum : IHotel
    {
        #region Local Variable

        /// <summary>
        /// _userName Represents the Username to be used to authenticate Request for Web service
        /// </summary>
        public string _userName = string.Empty;
        /// <summary>
        /// _password Represents the Password to be used to authenticate Request for Web service
        /// </summary>
        public string _password = string.Empty;
        /// <summary>
        /// API Action Api Url
        /// </summary>
        public static string HotelActionURL = "https://api.paximum.com/v1/";
        /// <summary>
        /// Set by Search and Price and read by GetSearchRQ, GetSearchRS and GetRoomRS, so those
        /// helpers work only after one of the two entry points has stored a request.
        /// </summary>
        private HotelSearchRQ _searchRequest;
        /// <summary>
        /// Each public entry point overwrites this field, and it names every audit file and log
        /// entry. Search, Price, CheckRates and Book find each other's saved responses only when
        /// they run with the same trace id.
        /// </summary>
        string traceid = string.Empty;
        /// <summary>
        /// Stays 1 when the request names a currency. When the currency is empty, the parsers
        /// replace it with the factor of the GBP conversion entry, and it keeps that value for
        /// later calls on this instance.
        /// </summary>
        decimal ConversionRate = 1;
        /// <summary>
        /// Filled the first time GetSearchRS runs, and reused afterwards as long as its first table
        /// has rows.
        /// </summary>
        System.Data.DataSet TempHotelList = new System.Data.DataSet();
        #endregion
        /// <summary>
        /// Constructor
        /// </summary>
        public Paximum()
        {
        }
        /// <summary>
        /// Search
        /// </summary>
        /// <param name="pSearchRequest">pSearchRequest HotelSearchRQ-Contains all the input criteria required to perform the search.</param>
        /// <param name="response">response HotelSearchRS-Returns the result obtained from the search operation .</param>
        public void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response)
        {
            #region Local Variable            
            #endregion
            // Any exception that the inner blocks do not catch is logged under SuppHotelSearch
            // here, and response keeps every hotel added before the failure.
            try
            {
                // Stored in the field first, because GetSearchRQ and GetSearchRS read the request
                // from _searchRequest rather than from a parameter.
                _searchRequest = pSearchRequest;
                traceid = _searchRequest.TraceId;
                //Getting Credetials
                if (getCredentials(pSearchRequest.AgentSupplierMapping))
                {               
                    //Supplier Search
                    int SupplierCount = 0;
                    // SupplierCount counts hotels the supplier returned and ParseCount counts
                    // HotelStays added; both are passed by ref into GetSearchRS and then logged.
                    int ParseCount = 0;
                    // The supplier is called when there is no meal-type filter and no saved search
                    // response for this trace id, or when a specific hotel is requested. Otherwise
                    // Search_Filter parses the saved response again. For example, repeating a
                    // search with MealType "BB" after a saved response exists filters locally and
                    // makes no new supplier call.
                    if ((string.IsNullOrEmpty(_searchRequest.Request.MealType) && !Audit.IsExist("Paximum/Search/RS_" + traceid, "json")) || _searchRequest.Request.HotelRef != null)
                    {
                        string searchRQ = string.Empty;
                        string searchRS = string.Empty;
                        try
                        {
                            // A comma-separated city code makes one supplier search per city, run
                            // in parallel. A single code goes through the plain path below.
                            if (pSearchRequest.Request.HotelCity.PaximumCode.Contains(","))
                            {
                                string ResponseXml = string.Empty;
                                string RequestXml = string.Empty;
                                // Results from all cities are gathered here first and added to the
                                // caller's response only after every city has finished.
                                HotelSearchRS response_multi = new HotelSearchRS();
                                response_multi.HotelStays = new List<HotelStay>();
                                // This shares the caller's Filter object, so the meal and
                                // star-rating lists built by GetSearchRS end up on the caller's
                                // response.
                                response_multi.Filter = response.Filter;

                                // Each city has its own response; the shared RequestXml,
                                // ResponseXml, SupplierCount, ParseCount and response_multi are
                                // changed by one city at a time.
                                Parallel.ForEach(pSearchRequest.Request.HotelCity.PaximumCode.Split(new char[] { ',' }), delegate (string CityCode)
                                {
                                    // The per-city request uses CityCode in place of the request's
                                    // combined code, and everything else in the request stays the
                                    // same.
                                    string cityRQ = GetSearchRQ(CityCode);
                                    string cityRS = string.Empty;

                                    // GetSupplierRS returns false both on errors and when the
                                    // response holds an empty hotels list, so a city with no
                                    // hotels takes the failure branch.
                                    if (GetSupplierRS(cityRQ, "search/hotels", ref cityRS))

                                    {

                                        // Only one city at a time appends its text and parses into
                                        // response_multi, because the strings, the counters and
                                        // the HotelStays list are all shared by the parallel
                                        // workers.
                                        lock (response_multi.HotelStays)
                                        {
                                            // The request and response texts are joined with
                                            // commas, so that wrapping them in brackets below
                                            // forms valid JSON arrays.
                                            RequestXml = RequestXml + (string.IsNullOrEmpty(RequestXml) ? "" : ",") + cityRQ;
                                            ResponseXml = ResponseXml + (string.IsNullOrEmpty(ResponseXml) ? "" : ",") + cityRS;
                                            // Each raw city response is parsed on its own;
                                            // GetSearchRS wraps it in a HotelResults array before
                                            // deserializing.
                                            GetSearchRS(cityRS, ref response_multi, ref SupplierCount, ref ParseCount);
                                        }
                                    }
                                    else
                                    {
                                        // The failure files use the city code plus the trace id as
                                        // their name, so they do not overwrite the combined files
                                        // saved under the trace id alone.
                                        Audit.SaveXml("Paximum/Search/RQ_" + CityCode + traceid, cityRQ, "json");
                                        Audit.SaveXml("Paximum/Search/RS_" + CityCode + traceid, cityRS, "json");
                                        Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                    "supplier interation failed", string.Empty, "Paximum", false, cityRQ, cityRS, 0, 0);
                                    }
                                });
                                // The combined files are saved only when at least one hotel was
                                // parsed. The saved response already carries the HotelResults
                                // wrapper, which is the form that Search_Filter and Price read.
                                if (response_multi != null && response_multi.HotelStays != null && response_multi.HotelStays.Count > 0)
                                {
                                    Audit.SaveXml("Paximum/Search/RQ_" + traceid, "{\"HotelRequests\":[" + RequestXml + "]}", "json");
                                    Audit.SaveXml("Paximum/Search/RS_" + traceid, "{\"HotelResults\":[" + ResponseXml + "]}", "json");

                                    // Concat keeps any hotels already on the response and appends
                                    // the new ones after them.
                                    response.HotelStays = response.HotelStays.Concat(response_multi.HotelStays.ToList()).ToList();
                                    Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                    "successfull supplier interation", string.Empty, "Paximum", true, "{\"HotelRequests\":[" + RequestXml + "]}", "{\"HotelResults\":[" + ResponseXml + "]}", SupplierCount, ParseCount);
                                }

                            }
                            else
                            {
                                // A single city builds one request, which is saved before it is
                                // sent.
                                searchRQ = GetSearchRQ();
                                Audit.SaveXml("Paximum/Search/RQ_" + traceid, searchRQ, "json");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while building the request is only logged, and the send
                            // below still runs with whatever searchRQ holds.
                            Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                    "error while generating search request: Exception- " + ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
                        }
                        // The multi-city path already sent its own requests, so the Contains check
                        // keeps this call to the single-city case.
                        if (!pSearchRequest.Request.HotelCity.PaximumCode.Contains(",") && GetSupplierRS(searchRQ, "search/hotels", ref searchRS))
                        {
                            try
                            {
                                // Saved with the HotelResults wrapper, which is the same form that
                                // the multi-city path saves.
                                Audit.SaveXml("Paximum/Search/RS_" + traceid, "{\"HotelResults\":[" + searchRS + "]}", "json");

                                // searchRS is still the raw text here, so GetSearchRS adds the
                                // wrapper itself before deserializing.
                                GetSearchRS(searchRS, ref response, ref SupplierCount, ref ParseCount);
                                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                "successfull supplier interation", string.Empty, "Paximum", true, searchRQ, searchRS, SupplierCount, ParseCount);
                            }
                            catch (Exception ex)
                            {
                                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                    "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "Paximum", false, searchRQ, "", 0, 0);
                            }
                        }
                        else
                        {
                            // Multi-city failures were already logged city by city inside the
                            // loop, so only a single-city failure is logged here.
                            if (!pSearchRequest.Request.HotelCity.PaximumCode.Contains(","))
                            {
                                // On failure the saved response is the text that GetSupplierRS
                                // left, which is a serialized error or a response with no hotels.
                                Audit.SaveXml("Paximum/Search/RS_" + traceid, searchRS, "json");
                                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                        "supplier interation failed", string.Empty, "Paximum", false, searchRQ, searchRS, 0, 0);
                            }
                        }
                    }
                    else
                        Search_Filter(ref response);

                }
                else
                    Audit.Add(traceid, EventType.SuppHotelSearch.ToString(), "Credentials Not Found", string.Empty, "Paximum", false, "", "", 0, 0);

            }
            catch (Exception ex)
            {
                // The catch-all for the whole search. Errors from credentials or from building the
                // multi-city request end here.
                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Returns the static hotel table, looking first in the application cache, then in a local
        /// XML file, then in the database. The file is written once after the first database load
        /// and is read on later cache misses; this method never refreshes it.
        /// </summary>
        public DataSet GetTempHotelList()
        {
            DataSet dsTempHotelList = new DataSet();
            // A cache hit returns the stored DataSet itself, with no copy made.
            if (WCFCache.Current[HotelSource.Paximum] == null)
            {
                // The application's folder, not MapPath, which finds no request on the multi-city
                // search's worker threads.
                string tempHotelStaticDataPath = Path.Combine(HttpRuntime.AppDomainAppPath, "StaticData/Temp/HotelMapping/" + HotelSource.Paximum.ToString() + ".xml");
                // The first load for this source queries the database and writes the file, so
                // later cache misses read the file instead.
                if (!File.Exists(tempHotelStaticDataPath))
                {
                    // Selects rows for this source's numeric enum value plus every row whose
                    // country code is GB. GetDataSetNullColumns is applied to the result before it
                    // is cached or written.
                    dsTempHotelList = CheckDataSetNullColumn.GetDataSetNullColumns(Dal.GetDatByDataSet(Dal.CommandType.Text, "Select HotelCode,HotelName,PropertyType,HotelPicture,Address,Description,HotelPhone,HotelEmail,Latitude,Longitude,CityCode,CityName,CountryCode,StarRating,CheckInTime,CheckOutTime From Temp_HotelInfo Where Source=" + Convert.ToInt16(HotelSource.Paximum).ToString() + " or countrycode='GB'", null));
                    dsTempHotelList.WriteXml(tempHotelStaticDataPath);
                }
                else
                {
                    // The DataSet is read back from the XML that WriteXml produced, and its first
                    // table carries the selected columns.
                    dsTempHotelList.ReadXml(tempHotelStaticDataPath);
                }
                // Only a non-empty table is cached, for 24 hours, so an empty result is looked up
                // again on the next call.
                if (dsTempHotelList != null && dsTempHotelList.Tables.Count > 0 && dsTempHotelList.Tables[0].Rows.Count > 0)
                    WCFCache.Current.Insert(HotelSource.Paximum, dsTempHotelList, new TimeSpan(24, 0, 0), true);
            }
            else
            {
                dsTempHotelList = (DataSet)WCFCache.Current[HotelSource.Paximum];
            }
            return dsTempHotelList;
        }
        /// <summary>
        /// Re-parses the search response saved for the current trace id, applying the meal type now
        /// in the request. It depends on Search having set traceid and _searchRequest first.
        /// </summary>
        public void Search_Filter(ref HotelSearchRS response)
        {
            try
            {
                string responseRS = string.Empty;

                try
                {
                    #region Supplier Search


                    int SupplierCount = 0;
                    int ParseCount = 0;

                    // The cached text already carries the HotelResults wrapper, so GetSearchRS
                    // reads it as it is.
                    responseRS = Core.Audit.FetchHotelXml("Paximum/Search/RS_" + traceid, "json");
                    // GetSearchRS applies the meal filter, and it also adds meal and rating values
                    // to the shared Filter.
                    GetSearchRS(responseRS, ref response, ref SupplierCount, ref ParseCount);

                    #endregion
                }
                catch (Exception ex)
                {
                    // The failure is logged with the serialized search request, so the filter that
                    // was being applied can be seen.
                    Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                                     "exception while applying mealtype filter: Exception- " + ex.Message, ex.ToString(), "Paximum", false, Common.Serialize(_searchRequest), "", 0, 0);
                }


            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
            }
        }
        /// <summary>
        /// Price
        /// </summary>
        /// <param name="pSearchRequest">pSearchRequest HotelSearchRQ-Contains all the input criteria required to perform the search.</param>.
        /// <param name="HotelId">HotelId string-Id of the Hotel for which the Price/Room Type is requested.</param>
        /// <returns>string</returns>
        public string Price(HotelSearchRQ pSearchRequest, string HotelId)
        {
            #region Local Variable
            // Stays empty when credentials are missing, the supplier call fails or parsing throws,
            // so callers get an empty string back in those cases.
            string responseXml = string.Empty;
            #endregion
            // Price may be called on an instance that has not run Search, so it sets the request
            // and trace id again.
            _searchRequest = pSearchRequest;
            traceid = _searchRequest.TraceId;
            if (getCredentials(pSearchRequest.AgentSupplierMapping))
            {
                #region Supplier Room
                string searchRQ = string.Empty;
                string searchRS = string.Empty;
                try
                {
                    // Reuses the search response that Search saved under this trace id, which
                    // avoids a new supplier call.
                    searchRS = Core.Audit.FetchHotelXml("Paximum/Search/RS_" + traceid, "json");

                    // With nothing saved, a fresh search request is built; a non-empty searchRQ
                    // later marks that this path was taken.
                    if (searchRS == string.Empty)
                    {
                        searchRQ = GetSearchRQ();
                    }
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.SuppHotelRoom.ToString(),
                                "error while generating search request:-" + ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
                }

                // Short-circuits: a saved response skips the supplier call entirely.
                if (searchRS != string.Empty || GetSupplierRS(searchRQ, "search/hotels", ref searchRS))
                {
                    try
                    {
                        // Only a fresh response is wrapped and saved, because a saved one already
                        // carries the HotelResults wrapper.
                        if (!string.IsNullOrEmpty(searchRQ))
                        {
                            searchRS = "{\"HotelResults\":[" + searchRS + "]}"; //Enclose xml in HotelSearchResults node

                            Audit.SaveXml("Paximum/Search/RS_" + traceid, searchRS, "json");
                        }
                        // GetRoomRS picks the requested hotel out of all the results and builds
                        // its room list.
                        responseXml = GetRoomRS(searchRS, HotelId);


                        // This saved room list is what CheckRatesRS reads back and updates, using
                        // the same trace id.
                        Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Paximum.ToString(), responseXml, "");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.SuppHotelRoom.ToString(),
                                "exception while parsing response: Exception - " + ex.Message, ex.ToString(), "Paximum", false, searchRQ, "", 0, 0);
                    }
                }
                else
                    Audit.Add(traceid, EventType.SuppHotelRoom.ToString(),
                            "exception while supplier interation", string.Empty, "Paximum", false, searchRQ, searchRS, 0, 0);
                #endregion
            }
            else
                Audit.Add(traceid, EventType.SuppHotelRoom.ToString(), "Credentials Not Found", string.Empty, "Paximum", false, "", "", 0, 0);
            return responseXml;
        }

        #region Search
        /// <summary>
        /// GetSearchRQ
        /// </summary>
        /// <returns>string</returns>
        private string GetSearchRQ(string CityCode = "")
        {
            // The JSON is built by string concatenation, and every free-text value goes through
            // JsonText so that quotes and backslashes cannot break the string literals.
            StringBuilder searchReq = new StringBuilder();
            searchReq.Append("{");
            searchReq.Append("\"destinations\": [{");
            searchReq.Append("\"type\": \"city\",");
            // A non-empty CityCode argument wins over the request's city code, which is how the
            // multi-city search sends one city at a time.
            searchReq.Append("\"id\": \"" + JsonText(string.IsNullOrEmpty(CityCode) ? _searchRequest.Request.HotelCity.PaximumCode : CityCode) + "\"");
            searchReq.Append("}],");

            searchReq.Append("\"rooms\": [");
            // j only decides whether a comma comes before a room object, and it is 1 just for the
            // first room.
            int j = 1;
            foreach (RoomStayCandidatesType room in _searchRequest.Request.Rooms)
            {
                // The child count comes from the first guest entry with PaxCode "8", and its Age
                // text is placed between brackets as it is. A room without such an entry sends an
                // empty childrenAges array.
                GuestCountType guest_child = room.GuestCounts.Where(x => x.PaxCode == "8").FirstOrDefault();
                searchReq.Append(j == 1 ? "{" : ",{");
                // First throws when a room has no guest entry with PaxCode "10", which stops the
                // whole request from being built.
                searchReq.Append("\"adults\": " + room.GuestCounts.Where(a => a.PaxCode == "10").First().Count.ToString() + ",");
                searchReq.Append("\"childrenAges\": " + (guest_child != null ? "[" + guest_child.Age + "]" : "[]") + "");
                searchReq.Append("}");
                j++;
            }
            searchReq.Append("],");

            // Dates are sent as yyyy-MM-dd and carry no time part.
            searchReq.Append("\"checkinDate\": \"" + _searchRequest.Request.StayDateRange.Start.ToString("yyyy-MM-dd") + "\",");
            searchReq.Append("\"checkoutDate\": \"" + _searchRequest.Request.StayDateRange.End.ToString("yyyy-MM-dd") + "\",");
            // An empty currency is sent as an empty string, and the parsers then convert prices
            // with the GBP factor instead.
            searchReq.Append("\"currency\": \"" + JsonText(_searchRequest.GeneralInfo.RequestedCurrency) + "\",");
            searchReq.Append("\"customerNationality\": \"" + JsonText(_searchRequest.GeneralInfo.ClientNationality) + "\",");
            searchReq.Append("\"filterUnavailable\": true,");
            searchReq.Append("\"withPromotion\": false,");
            searchReq.Append("\"IncludeHotelContent\": true,");
            searchReq.Append("\"language\": \"en\",");
            searchReq.Append("\"timeout\": 2,");
            searchReq.Append("\"isPreSearch\": false");
            searchReq.Append("}");

            return searchReq.ToString();
        }

        /// <summary>
        /// Deserializes one or more search responses into HotelStays. Each hotel gets the lowest
        /// price among its offers that pass the meal filter, and the hotel's star rating and meals
        /// are added to the shared Filter lists.
        /// </summary>
        private void GetSearchRS(string searchRS, ref HotelSearchRS response, ref int SupplierCount, ref int ParseCount)
        {
            try
            {
                // The static hotel table is loaded once per instance and then reused for the
                // description lookups below.
                if (!(TempHotelList != null && TempHotelList.Tables.Count != 0 && TempHotelList.Tables[0].Rows.Count > 0))
                {
                    TempHotelList = GetTempHotelList();
                }

                // A raw supplier response is wrapped here; the cached text already carries the
                // HotelResults wrapper.
                if (!searchRS.StartsWith("{\"HotelResults\":"))
                    searchRS = "{\"HotelResults\":[" + searchRS + "]}";
                JavaScriptSerializer jsonSerializer;

                jsonSerializer = new JavaScriptSerializer();
                // Raised to int.MaxValue so that large hotel lists are not rejected by the
                // serializer's smaller default length limit.
                jsonSerializer.MaxJsonLength = int.MaxValue;

                // Any SOAP wrapper text is removed before deserializing; for a plain JSON body the
                // replacements change nothing.
                Rootobject Searchresult = jsonSerializer.Deserialize<Rootobject>(searchRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Body>", "").Replace("</soap:Body></soap:Envelope>", ""));
                if (Searchresult.HotelResults != null)
                {
                    // When no GBP entry exists, FirstOrDefault returns null and the property
                    // access throws. The catch below then logs it, and any hotels already added
                    // stay in the response.
                    if (string.IsNullOrEmpty(_searchRequest.GeneralInfo.RequestedCurrency))
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    HotelStay objHotelStay;

                    foreach (var hotelresult in Searchresult.HotelResults)
                    {
                        // SupplierCount adds up every hotel returned, while ParseCount counts the
                        // ones actually added.
                        SupplierCount = SupplierCount + hotelresult.hotels.Count();
                        foreach (var item in hotelresult.hotels)
                        {
                            objHotelStay = new HotelStay();
                            objHotelStay.SourceId = Convert.ToInt32(HotelSource.Paximum);
                            objHotelStay.BasicPropertyInfo = new BasicPropertyInfoType();
                            // The code is "0|" plus the supplier hotel id, and GetRoomRS matches
                            // the hotel on part [1]. For example, id 123 with MealType "BB" gives
                            // "0|123|BB".
                            objHotelStay.BasicPropertyInfo.HotelCode = "0" + "|" + item.id;
                            objHotelStay.BasicPropertyInfo.HotelCode += (!string.IsNullOrEmpty(_searchRequest.Request.MealType) ? "|" + _searchRequest.Request.MealType.ToString() : "");
                            if (item.name != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.HotelName))
                                objHotelStay.BasicPropertyInfo.HotelName = item.name;
                            if (item.stars.ToString() != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.StarRating))
                            {
                                objHotelStay.BasicPropertyInfo.StarRating = item.stars.ToString();
                                // HotelRating is a comma list of distinct star values that grows
                                // across all hotels. The duplicate check is a substring Contains
                                // on that text.
                                if (response.Filter.HotelRating == null || (!response.Filter.HotelRating.Contains(Convert.ToString(objHotelStay.BasicPropertyInfo.StarRating))))
                                    response.Filter.HotelRating += (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + objHotelStay.BasicPropertyInfo.StarRating;
                            }
                            // City and country names are read only when the hotel has an address,
                            // and both the city and country objects are then dereferenced.
                            if (item.address != null)
                            {
                                objHotelStay.BasicPropertyInfo.Address = new AddressType();
                                objHotelStay.BasicPropertyInfo.Address.AddressLines = new string[1];
                                objHotelStay.BasicPropertyInfo.Address.AddressLines[0] = item.address;
                                if (item.city.name != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Address.CityName))
                                    objHotelStay.BasicPropertyInfo.Address.CityName = item.city.name;
                                if (item.country.name != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Address.Country))
                                    objHotelStay.BasicPropertyInfo.Address.Country = item.country.name;
                            }
                            if (item.description != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.HotelDescription))
                                objHotelStay.BasicPropertyInfo.HotelDescription = item.description;
                            if (item.geolocation != null)
                            {
                                if (item.geolocation.latitude != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Latitude))
                                    objHotelStay.BasicPropertyInfo.Latitude = item.geolocation.latitude;
                                if (item.geolocation.latitude != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Longitude))
                                    objHotelStay.BasicPropertyInfo.Longitude = item.geolocation.longitude;
                            }
                            // The thumbnail file name is appended to a fixed image base path to
                            // make the picture URL.
                            if (item.thumbnail != null && string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.HotelPictures))
                                objHotelStay.BasicPropertyInfo.HotelPictures = "http://media.dev.paximum.com/hotelimages/" + item.thumbnail;

                            // A static row with the same hotel code overrides the supplier
                            // description; the id is placed inside quotes in the Select filter
                            // expression.
                            DataRow[] drHotels = TempHotelList.Tables[0].Select("HotelCode='" + item.id + "'");
                            DataRow drHotel = drHotels.FirstOrDefault();
                            if (drHotel != null)
                            {
                                if (drHotel["Description"] != DBNull.Value)
                                    objHotelStay.BasicPropertyInfo.HotelDescription = Convert.ToString(drHotel["Description"]);
                            }
                            #region Min Room Rate
                            if (true)
                            {
                                string amount = string.Empty;
                                string MealType = string.Empty;
                                decimal RoomMinPrice = 0;
                                String RoomBasic = string.Empty;

                                // When an offer has no board, MealType keeps the value mapped from
                                // the previous offer of the same hotel.
                                foreach (Offer RoomTypes in item.offers)
                                {
                                    //Filter Meal plan
                                    if (RoomTypes.board != null)
                                    {
                                        MealType = MapHotelBoardBasis.GetMappedBoardBasis(RoomTypes.board);
                                    }

                                    // The request's meal types are upper-cased and split on
                                    // commas. For example, "bb,hb" becomes BB and HB, so an offer
                                    // mapped to HB passes and one mapped to RO is skipped.
                                    if (string.IsNullOrEmpty(_searchRequest.Request.MealType) || _searchRequest.Request.MealType.ToUpper().Split(new char[] { ',' }).Contains(MealType))
                                    {
                                        //Meals
                                        if ((response.Filter.Meals == null || !response.Filter.Meals.Contains(Convert.ToString(MealType))) && MapHotelBoardBasis.IsMasterBoardBasis(MealType))
                                            response.Filter.Meals += (!string.IsNullOrEmpty(response.Filter.Meals) ? "," : "") + MealType;
                                        if (objHotelStay.BasicPropertyInfo.Meals == null || (!objHotelStay.BasicPropertyInfo.Meals.Contains(Convert.ToString(MealType))))
                                            objHotelStay.BasicPropertyInfo.Meals += (!string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.Meals) ? "," : "") + MealType;

                                        amount = RoomTypes.price.amount.ToString();

                                        // 0 means no price has been taken yet. For offers of
                                        // 120.50 and 95.20, the second replaces the first, and
                                        // RoomBasic takes that cheaper offer's board.
                                        if (RoomMinPrice == 0 || RoomMinPrice > Convert.ToDecimal(amount))
                                        {
                                            if (RoomTypes.board != null)
                                            {
                                                RoomBasic = MapHotelBoardBasis.GetMappedBoardBasis(RoomTypes.board);
                                            }
                                            RoomMinPrice = Math.Round(Convert.ToDecimal(amount), 2);
                                        }
                                    }
                                }
                                // BedType receives the board of the cheapest matching offer, not
                                // the board of every offer.
                                if (RoomBasic != string.Empty)
                                    if (objHotelStay.BasicPropertyInfo.BedType == null || (!objHotelStay.BasicPropertyInfo.BedType.Contains(Convert.ToString(RoomBasic))))
                                        objHotelStay.BasicPropertyInfo.BedType += (!string.IsNullOrEmpty(objHotelStay.BasicPropertyInfo.BedType) ? "," : "") + RoomBasic;
                                // When no offer passes the meal filter, the hotel is still added
                                // with TotalAmount 0. For example, 95.20 at a rate of 1.10 gives
                                // 104.72.
                                objHotelStay.TotalAmount = Math.Round(RoomMinPrice * ConversionRate, 2);
                            }

                            #endregion
                            ParseCount = ParseCount + 1;
                            response.HotelStays.Add(objHotelStay);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged without request or response text, and hotels added before
                // the failure remain in the response.
                Audit.Add(traceid, EventType.SuppHotelSearch.ToString(),
                        ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
            }
        }
        #endregion

        #region Price
        /// <summary>
        /// GetRoomRS
        /// </summary>
        private string GetRoomRS(string pPriceRS, string hotelId)
        {
            // Holds the serialized HotelRoomRS of the matched hotel, an error serialization, or an
            // empty string when no hotel id matches.
            string responseXml = string.Empty;
            try
            {
                #region variable
                // hotelId has the shape made by GetSearchRS, "0|id" with an optional meal part, so
                // part [1] is the supplier hotel id.
                string[] hotelCodeParts = hotelId.Split('|');
                HotelRoomRS objHotelRoomRS = new HotelRoomRS();
                List<RoomsType> objRoomlists = null;
                BasicAmenity objroomamenity = new BasicAmenity();
                string roomOtherFacilities = string.Empty;

                // The echo token comes from the stored search request, so Price must have set
                // _searchRequest before this runs.
                objHotelRoomRS.EchoToken = _searchRequest.EchoToken;
                objHotelRoomRS.TransactionIdentifier = traceid;
                objHotelRoomRS.TimeStamp = DateTime.Now;
                objHotelRoomRS.SourceId = Convert.ToInt16(HotelSource.Paximum);
                #endregion
                JavaScriptSerializer jsonSerializer = new JavaScriptSerializer();
                jsonSerializer.MaxJsonLength = int.MaxValue;

                Rootobject Searchresult = jsonSerializer.Deserialize<Rootobject>(pPriceRS.Replace("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Body>", "").Replace("</soap:Body></soap:Envelope>", ""));
                if (Searchresult.HotelResults != null)
                {
                    if(string.IsNullOrEmpty(_searchRequest.GeneralInfo.RequestedCurrency))
                        ConversionRate = _searchRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    foreach (Hotelresult hotels in Searchresult.HotelResults)
                    {
                        foreach (Hotel htl in hotels.hotels)
                        {
                        
                            // Only the hotel whose id matches part [1] is built; all other hotels
                            // in the results are skipped.
                            if (hotelCodeParts[1] == htl.id)
                            {
                                DataSet TempProductList = new DataSet();
                                HotelStaticData objHS = new HotelStaticData();
                                objHS.HotelSource = HotelSource.Paximum;
                                objHS.Id = htl.id;
                                // Loads the static data for this one hotel. Table 0 holds the
                                // hotel row and table 1 its facilities.
                                TempProductList = objHS.GetTempHotelList_HotelWise();



                                objHotelRoomRS.HotelCode = htl.id;
                                // Only the first static row is used; a hotel with no static row
                                // keeps the supplier's data.
                                if (TempProductList.Tables[0].Rows.Count > 0)
                                {
                                    if (TempProductList.Tables[0].Rows[0]["OtherImages"] != DBNull.Value)
                                    {
                                        // OtherImages is a comma list, and each entry becomes one
                                        // Image URL in the same order.
                                        objHotelRoomRS.Images = new Image[Convert.ToString(TempProductList.Tables[0].Rows[0]["OtherImages"]).Split(',').Length];
                                        for (int imgCnt = 0; imgCnt <= Convert.ToString(TempProductList.Tables[0].Rows[0]["OtherImages"]).Split(',').Length - 1; imgCnt++)
                                        {
                                            objHotelRoomRS.Images[imgCnt] = new Image();
                                            objHotelRoomRS.Images[imgCnt].Url = Convert.ToString(TempProductList.Tables[0].Rows[0]["OtherImages"]).Split(',')[imgCnt];
                                        }
                                    }
                                    if (TempProductList.Tables[0].Rows[0]["Description"] != DBNull.Value && Convert.ToString(TempProductList.Tables[0].Rows[0]["Description"]) != "")
                                        objHotelRoomRS.HotelDescription = Convert.ToString(TempProductList.Tables[0].Rows[0]["Description"]);
                                    if (TempProductList.Tables[0].Rows[0]["Address"] != DBNull.Value && Convert.ToString(TempProductList.Tables[0].Rows[0]["Address"]) != "")
                                        objHotelRoomRS.Address = Convert.ToString(TempProductList.Tables[0].Rows[0]["Address"]);
                                    if (TempProductList.Tables[0].Rows[0]["Latitude"] != DBNull.Value && Convert.ToString(TempProductList.Tables[0].Rows[0]["Latitude"]) != "")
                                        objHotelRoomRS.Latitude = Convert.ToString(TempProductList.Tables[0].Rows[0]["Latitude"]);
                                    if (TempProductList.Tables[0].Rows[0]["Longitude"] != DBNull.Value && Convert.ToString(TempProductList.Tables[0].Rows[0]["Longitude"]) != "")
                                        objHotelRoomRS.Longitude = Convert.ToString(TempProductList.Tables[0].Rows[0]["Longitude"]);

                                    #region Hotel Facilities
                                    // Table 1 must exist at this point, because reading Tables[1]
                                    // on a DataSet with a single table throws.
                                    if (TempProductList.Tables[1] != null)
                                    {
                                        string otherFacilities = string.Empty;
                                        objHotelRoomRS.Facilities = new List<HotelFacilities>();
                                        foreach (DataRow drow in TempProductList.Tables[1].Rows)
                                        {
                                            // A room-facilities row whose Value is "true" or empty
                                            // goes into the room amenity text, joined with "|".
                                            // Every other row becomes a hotel facility, and
                                            // distances rows get their unit appended, so Value 2
                                            // with Unit km becomes "2 km".
                                            if (drow["SectionName"].ToString().ToUpper().Contains("ROOM FACILITIES") && string.IsNullOrEmpty(drow["Value"].ToString() == "true" ? string.Empty : drow["Value"].ToString()))
                                                otherFacilities += (!string.IsNullOrEmpty(otherFacilities) ? "|" : "") + Convert.ToString(drow["FacilityName"]);

                                            else
                                                objHotelRoomRS.Facilities.Add(new HotelFacilities()
                                                {
                                                    Type = Convert.ToString(drow["SectionName"]),
                                                    Description = Convert.ToString(drow["FacilityName"]),
                                                    Value = Convert.ToString(drow["Value"]) + (Convert.ToString(drow["SectionName"]).ToLower() == "distances" ? " " + Convert.ToString(drow["Unit"]) : "")
                                                });
                                        }
                                        // The one amenity object built here is assigned to every
                                        // room type of the hotel further down.
                                        objroomamenity = new BasicAmenity();
                                        if (otherFacilities != "")
                                        {
                                            HotelBookingEngine.FilterHotelAmenity.FilterRoomAmenities(otherFacilities, ref objroomamenity);
                                            roomOtherFacilities = otherFacilities;
                                        }
                                    }
                                    #endregion

                                }


                                // Supplier fields fill only what the static data left empty, so
                                // static description, address and coordinates win over the
                                // supplier's.
                                if (htl.name != null && string.IsNullOrEmpty(objHotelRoomRS.HotelName))
                                    objHotelRoomRS.HotelName = htl.name;
                                if (htl.stars.ToString() != null && string.IsNullOrEmpty(objHotelRoomRS.StarRating))
                                    objHotelRoomRS.StarRating = htl.stars.ToString();
                                if (_searchRequest.Request.HotelCity.GTCityId != null)
                                    objHotelRoomRS.GTCityId = _searchRequest.Request.HotelCity.GTCityId;
                                if (_searchRequest.Request.HotelCity.CountryCode != null)
                                    objHotelRoomRS.CountryCode = _searchRequest.Request.HotelCity.CountryCode;
                                if (htl.city.name != null && string.IsNullOrEmpty(objHotelRoomRS.CityName))
                                    objHotelRoomRS.CityName = htl.city.name;
                                if (htl.country.name != null && string.IsNullOrEmpty(objHotelRoomRS.CountryName))
                                    objHotelRoomRS.CountryName = htl.country.name;
                                if (htl.description != null && string.IsNullOrEmpty(objHotelRoomRS.HotelDescription))
                                    objHotelRoomRS.HotelDescription = htl.description;
                                if (htl.geolocation.latitude != null && string.IsNullOrEmpty(objHotelRoomRS.Latitude))
                                    objHotelRoomRS.Latitude = htl.geolocation.latitude;
                                if (htl.geolocation.latitude != null && string.IsNullOrEmpty(objHotelRoomRS.Longitude))
                                    objHotelRoomRS.Longitude = htl.geolocation.longitude;
                                // Supplier thumbnails are used only when the static data gave no
                                // images.
                                if (htl.thumbnail != null)
                                {
                                    if (objHotelRoomRS.Images == null || !(objHotelRoomRS.Images.Count() > 0))
                                    {
                                        objHotelRoomRS.Images = new Image[5];
                                        // Every "1" in the thumbnail name is replaced by the slot
                                        // number, so "h_1.jpg" gives h_1 through h_4. Four URLs
                                        // are built in an array of five.
                                        for (int ims = 0; ims < 4; ims++)
                                        {
                                            objHotelRoomRS.Images[ims] = new Image();
                                            objHotelRoomRS.Images[ims].Url = "http://media.dev.paximum.com/hotelimages/" + htl.thumbnail.Replace("1", (ims + 1).ToString());
                                        }
                                    }
                                }
                                HotelProperty.GetCityInfo(ref objHotelRoomRS, _searchRequest.Request.HotelCity);

                                #region Room Info
                                List<string> roomTypes = new List<string>();
                                List<string> roomBasicType = new List<string>();
                                RoomsType roomtype = new RoomsType();
                                objRoomlists = new List<RoomsType>();
                                // Each supplier offer becomes one RoomsType, with status
                                // CheckRates, so that the price is confirmed before booking.
                                foreach (Offer Room in htl.offers)
                                {
                                    roomtype = new RoomsType();
                                    string Rooms = string.Empty;
                                    roomtype.Status = "CheckRates";
                                    roomtype.CheckCNX = true;
                                    roomtype.CheckRatesMandatory = false;
                                    foreach (var rooms in Room.rooms)
                                    {
                                        // Room ids and types are joined with "^". The offer's
                                        // board is repeated once per room and joined with ",", so
                                        // two rooms on BB give "BB,BB".
                                        Rooms = Rooms + (string.IsNullOrEmpty(Rooms) ? "" : "^") + rooms.id;
                                        roomtype.RoomType += (string.IsNullOrEmpty(roomtype.RoomType) ? "" : "^") + rooms.type;
                                        roomtype.BoardBasis += (string.IsNullOrEmpty(roomtype.BoardBasis) ? "" : ",") + Room.board;
                                    }
                                    // TotalPrice starts at zero for each new RoomsType, so this
                                    // holds the offer price rounded to two places; it is converted
                                    // at the end of the loop.
                                    roomtype.TotalPrice += Math.Round(Convert.ToDecimal(Room.price.amount.ToString()), 2);
                                    // The code reads offerId|roomIds|sourceId|encoded info.
                                    // CheckRatesRQ and GetBookingRQ send part [0], and
                                    // CheckRatesRS decodes the last part. When there are no
                                    // policies, the deadline is the text "supplierdeadline", which
                                    // CheckRatesRS replaces.
                                    roomtype.RoomTypeCode = Room.id + "|" + Rooms + "|" + objHotelRoomRS.SourceId.ToString() + "|" +
                                        GetInfo(Room.price.amount.ToString(), Room.price.currency, (Room.cancellationPolicies.Count() > 0 ? Room.cancellationPolicies[0].afterDate.ToString() : "supplierdeadline"));
                                    // Runs whenever the request has at least one room, and turns
                                    // the joined lists into the summaries made by
                                    // HotelRoomsInfo.GetHotelRoomInfo.
                                    if (_searchRequest.Request.Rooms.Count() >= 1)
                                    {
                                        roomTypes = roomtype.RoomType.Split('^').ToList();
                                        roomBasicType = roomtype.BoardBasis.Split(',').ToList();

                                        // FilterMealType is set only when every board entry
                                        // contains the first one. For example, "BB,BB" maps to the
                                        // mapped type of "BB", while "BB,HB" leaves it unset.
                                        if (roomBasicType.All(x => x.Contains(roomtype.BoardBasis.Split(',')[0])))
                                            roomtype.FilterMealType = MapHotelBoardBasis.GetMappedBoardBasis(roomtype.BoardBasis.Split(',')[0].ToUpper());
                                        roomtype.RoomType = HotelRoomsInfo.GetHotelRoomInfo(roomTypes);
                                        roomtype.BoardBasis = HotelRoomsInfo.GetHotelRoomInfo(roomBasicType);
                                    }

                                    // An offer without policies keeps an empty
                                    // CancelPenaltiesType, with CancelPenalties left unset.
                                    CancelPenaltiesType objCancellationPolicies = new CancelPenaltiesType();


                                    if (Room.cancellationPolicies.Count() > 0)
                                    {

                                        List<CancelPenaltyType> objCancelPenaltyType = new List<CancelPenaltyType>();
                                        CancelPenaltyType objCancelPenalty = new CancelPenaltyType();
                                        foreach (Cancellationpolicy policy in Room.cancellationPolicies)
                                        {
                                            objCancelPenalty = new CancelPenaltyType();
                                            objCancelPenalty.AmountPercent = new AmountPercentType();
                                            objCancelPenalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                            // The penalty amount is converted like the room price
                                            // below it and the penalties in CheckRatesRS.
                                            objCancelPenalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(policy.fee.amount) * ConversionRate, 2);



                                            // getCancelPolicyDeadLine fills the deadline from the
                                            // policy's afterDate and the stay end date, and adds
                                            // the penalty to objCancelPenaltyType through the ref
                                            // list.
                                            CancelPolicy.getCancelPolicyDeadLine(ref objCancelPenalty, _searchRequest.Agent, Convert.ToDateTime(policy.afterDate), Convert.ToDateTime(_searchRequest.Request.StayDateRange.End), traceid, "Paximum", ref objCancelPenaltyType);
                                        }
                                        objCancellationPolicies.CancelPenalties = objCancelPenaltyType.ToArray();
                                    }
                                    else
                                        roomtype.CheckCNX = true;
                                    roomtype.CancelPolicies = objCancellationPolicies;
                                    roomtype.RoomAmenities = objroomamenity;
                                    roomtype.OtherFacilities = roomOtherFacilities;
                                
                                    // The conversion is applied once, at the end of the loop, just
                                    // as each penalty above was converted when it was built.
                                    roomtype.TotalPrice = Math.Round(roomtype.TotalPrice*ConversionRate, 2);
                                    objRoomlists.Add(roomtype);
                                }
                                #endregion
                                objHotelRoomRS.RoomTypes = objRoomlists.ToArray();

                                // If more than one hotel matched the id, the last one serialized
                                // is the one returned.
                                responseXml = Common.Serialize(objHotelRoomRS);
                            }
                        }


                    }
                }
            }
            catch (Exception ex)
            {
                // The error is serialized into the returned text, so callers receive it in place
                // of the room list.
                responseXml = Audit.SerializeError(ex.Message, traceid);
            }
            return responseXml;
        }
        #endregion

        #region CheckRate
        /// <summary>
        /// CheckRates
        /// </summary>
        public string CheckRates(CheckRatesRQ CheckRatesRequest)
        {
            // CheckRates returns the serialized check-rate result, the supplier's error text, or
            // an empty string.
            string responseRS = string.Empty; // PreBooking Re
            string preBookRQ = string.Empty;
            string preBookRS = string.Empty; // PreBooking Response
            // The trace id must equal the one Price used, because CheckRatesRS reads the saved
            // room list under it.
            traceid = CheckRatesRequest.TraceId;
            #region Supplier Booking

            try
            {
                // Get Credentials
                if (getCredentials(CheckRatesRequest.AgentSupplierMapping))
                {
                    #region Pre Booking

                    #region CheckRatesRQ

                    try
                    {
                        // The request holds only the offer id taken from the room type code.
                        preBookRQ = CheckRatesRQ(CheckRatesRequest);
                        Audit.SaveXml("Paximum/Booking/CheckRates_RQ_" + traceid, preBookRQ, "json");
                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(),
                                    "error while generating book request: Exception - " + ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
                    }
                    #endregion
                    // Posted to the availability endpoint; on success the raw response is saved
                    // for GetBookingRQ to read during Book.
                    if (GetSupplierRS(preBookRQ, "search/checkAvailability", ref preBookRS))
                    {
                        #region CheckRatesRS
                        try
                        {
                            // This saved response holds the room ids and traveller slots that
                            // GetBookingRQ needs, so Book depends on this file.
                            Audit.SaveXml("Paximum/Booking/CheckRates_RS_" + traceid, preBookRS, "json");
                            responseRS = CheckRatesRS(preBookRS, CheckRatesRequest);
                            Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(),
                                    "successfully done supplier prebooking", string.Empty, "Paximum", true, preBookRQ, preBookRS, 0, 0);
                        }
                        catch (Exception ex)
                        {
                            Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(),
                                    "exception while parsing prebooking response: Exception - " + ex.Message, ex.ToString(), "Paximum", false, preBookRQ, "", 0, 0);
                        }
                        #endregion

                    }
                    else
                    {
                        // On failure the caller receives the serialized error text that
                        // GetSupplierRS produced.
                        responseRS = preBookRS;
                        Audit.SaveXml("Paximum/Booking/CheckRates_RS_" + traceid, preBookRS, "json");
                        Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(),
                                    "exception while supplier booking interation", string.Empty, "Paximum", false, preBookRQ, preBookRS, 0, 0);
                    }

                    #endregion
                }
                else
                    Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(), "Credentials Not Found", string.Empty, "Paximum", false, "", "", 0, 0);
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception that reaches here re-parses whatever preBookRS holds; CheckRatesRS
                // catches its own errors and returns an empty string if parsing fails.
                responseRS = CheckRatesRS(preBookRS, CheckRatesRequest);
                Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
            }



            return responseRS;
        }
        /// <summary>
        /// CheckRatesRQ
        /// </summary>
        /// <param name="CheckRequest"></param>
        private string CheckRatesRQ(CheckRatesRQ CheckRequest)
        {
            #region variable
            StringBuilder checkAvailabilityRQ = new StringBuilder();
            #endregion

            // Part [0] of the room type code is the supplier offer id that GetRoomRS placed there.
            checkAvailabilityRQ.Append("{\"offerId\":\"" + JsonText(CheckRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "\"}");

            return checkAvailabilityRQ.ToString();
        }
        /// <summary>
        /// CheckRatesRS
        /// </summary>
        private string CheckRatesRS(string PreBookingRS, CheckRatesRQ CheckRatesRequest)
        {
            #region variable
            string responseXml = string.Empty;
            JavaScriptSerializer jsonSerializer;
            #endregion
            try
            {

                jsonSerializer = new JavaScriptSerializer();
                jsonSerializer.MaxJsonLength = int.MaxValue;

                // A response with isAvailable false leaves responseXml empty, so an unavailable
                // offer returns an empty string.
                CheckAvailibility preBook = jsonSerializer.Deserialize<CheckAvailibility>(PreBookingRS);
                CheckRatesRS objCheckRatesRS = new CheckRatesRS();
                objCheckRatesRS.TraceId = traceid;
                objCheckRatesRS.Status = "Fail";
                if (preBook.isAvailable)
                {
                    if (string.IsNullOrEmpty(CheckRatesRequest.GeneralInfo.RequestedCurrency))
                        ConversionRate = CheckRatesRequest.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                    if (preBook.price.amount.ToString() != null)
                        objCheckRatesRS.TotalAmount = Math.Round((Convert.ToDecimal(preBook.price.amount) * ConversionRate), 2).ToString();

                    if (preBook.notes != null)
                    {
                        foreach (var notes in preBook.notes)
                        {
                            // Each non-null note is appended followed by a line break tag.
                            if (notes != null)
                                objCheckRatesRS.ImportantInfo += notes.ToString() + "</br>";
                        }
                    }
                    CancelPenaltiesType objCancellationPolicies = new CancelPenaltiesType();
                    string supplierdeadline = string.Empty;
                    List<CancelPenaltyType> objCancelPenaltyType = new List<CancelPenaltyType>();
                    if (preBook.cancellationPolicies != null && preBook.cancellationPolicies.Count() > 0)
                    {
                        CancelPenaltyType penalty = new CancelPenaltyType();
                        foreach (var policy in preBook.cancellationPolicies)
                        {
                            penalty = new CancelPenaltyType();
                            // supplierdeadline takes the afterDate of the first policy only, and
                            // later policies do not change it.
                            if (string.IsNullOrEmpty(supplierdeadline))
                                supplierdeadline = policy.afterDate.ToString();
                            penalty.AmountPercent = new AmountPercentType();
                            penalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(policy.fee.amount) * ConversionRate, 2);
                            penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                            // Here the deadline is worked out against the stay start date.
                            CancelPolicy.getCancelPolicyDeadLine(ref penalty, CheckRatesRequest.Agent, Convert.ToDateTime(policy.afterDate), CheckRatesRequest.StayDateRange.Start, traceid, "Paximum", ref objCancelPenaltyType);
                        }
                    }
                    if (objCancelPenaltyType != null && objCancelPenaltyType.Count() > 0)
                    {
                        // Penalties whose converted amount is zero are removed before they are
                        // attached.
                        objCancelPenaltyType = objCancelPenaltyType.Where(o => o.AmountPercent.Amount != 0).ToList();
                        objCancellationPolicies.CancelPenalties = objCancelPenaltyType.ToArray();
                    }

                    objCheckRatesRS.CancelPolicies = objCancellationPolicies;

                    // The saved room list is updated only when the supplier returned at least one
                    // policy with a deadline.
                    if (!string.IsNullOrEmpty(supplierdeadline))
                    {
                        try
                        {
                            // This is the room list that Price saved under the same trace id and
                            // source name.
                            string cachedRoomsXml = Core.Audit.FetchHotelXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Paximum.ToString(), "");
                            HotelRoomRS objHotelRoomRS = Common.Deserialize<HotelRoomRS>(cachedRoomsXml);
                            for (int i = 0; i < objHotelRoomRS.RoomTypes.Count(); i++)
                            {
                                if (CheckRatesRequest.Accommodation.RoomTypeCode == objHotelRoomRS.RoomTypes[i].RoomTypeCode)
                                {
                                    objHotelRoomRS.RoomTypes[i].CancelPolicies = objCancellationPolicies;
                                    // Part [0] of the decoded last code part is the raw supplier
                                    // amount. It is compared as text with the converted and
                                    // rounded total, and any difference overwrites the room's
                                    // TotalPrice with the check-rate total.
                                    if (objCheckRatesRS.TotalAmount != EncryptDecryptData.Decode(CheckRatesRequest.Accommodation.RoomTypeCode.Split('|')[CheckRatesRequest.Accommodation.RoomTypeCode.Split('|').Length - 1]).Split('|')[0])
                                    {
                                        objHotelRoomRS.RoomTypes[i].TotalPrice = Math.Round(Convert.ToDecimal(objCheckRatesRS.TotalAmount), 2);
                                    }
                                    break;
                                }
                            }
                            // Only the matching room type has the "supplierdeadline" placeholder
                            // in its encoded info replaced by the first policy's date, and it is
                            // encoded again. All other codes stay the same.
                            objHotelRoomRS.RoomTypes = objHotelRoomRS.RoomTypes.Select(c =>
                            {
                                c.RoomTypeCode = CheckRatesRequest.Accommodation.RoomTypeCode == c.RoomTypeCode ? c.RoomTypeCode.Replace(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1],
                                 EncryptDecryptData.Encode(EncryptDecryptData.Decode(c.RoomTypeCode.Split('|')[c.RoomTypeCode.Split('|').Length - 1]).Replace("supplierdeadline", (supplierdeadline != "" ? supplierdeadline : DateTime.Now.ToString("yyyy-MM-dd"))))) : c.RoomTypeCode;
                                return c;
                            }).ToArray();


                            // The room list is saved again without its utf-16 XML declaration,
                            // replacing the copy Price saved.
                            Audit.SaveXml("Rooms/ParseRS_" + traceid + "_" + HotelSource.Paximum.ToString(), Common.Serialize(objHotelRoomRS).Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", ""), "");
                        }
                        catch (Exception Ex)
                        {
                            Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(), Ex.Message, Ex.ToString(), "Paximum", false, "", "", 0, 0);
                        }
                    }
                    objCheckRatesRS.Status = "Success";
                    // Status becomes Success only after the optional room-list update, and a
                    // failure in that update is logged without stopping it.
                    responseXml = Common.Serialize<HotelBookRS>(objCheckRatesRS);
                }
            }
            catch (Exception ex)
            {
                Audit.Add(traceid, EventType.SuppHotelPreBook.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);
            }

            return responseXml;
        }
        #endregion

        #region Book 
        /// <summary>
        /// Book
        /// </summary>
        /// <param name="BookRequest"></param>
        public string Book(HotelBookRQ BookRequest)
        {
            #region local Variable
            // Holds the serialized HotelBookRS, or an empty string when the request could not be
            // built or sent.
            string responseRS = string.Empty;
            bool status = false;
            string bookingRS = string.Empty;
            #endregion
            #region Supplier Booking
            // The trace id must match the one CheckRates used, because GetBookingRQ reads the
            // check-rate response saved under it.
            traceid = BookRequest.TraceId;
            //Getting Credentials
            if (getCredentials(BookRequest.AgentSupplierMapping))
            {
                string bookingRQ = string.Empty;
                try
                {
                    // Building the request deserializes the saved check-rate response, so Book
                    // fails here when CheckRates did not run first.
                    bookingRQ = GetBookingRQ(BookRequest);
                    if (!string.IsNullOrEmpty(bookingRQ))
                        Audit.SaveXml("Paximum/Booking/RQ_" + traceid, bookingRQ, "json");
                    else
                        Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(), "Request Not Generated", "Request Not Generated", "Paximum", false);
                }
                catch (Exception ex)
                {
                    Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(),
                                ex.Message, ex.ToString(), "Paximum", false);
                }
                // The call is made only when a request was generated; the credentials path above
                // has already filled the token.
                if (bookingRQ != string.Empty && !string.IsNullOrEmpty(bookingRQ) && GetSupplierRS(bookingRQ, "booking/placeOrder", ref bookingRS))
                {
                    try
                    {

                        // GetBookingRS sets status to true only when some booking comes back
                        // CONFIRMED.
                        responseRS = GetBookingRS(bookingRS, BookRequest, ref status);


                        Audit.Add(traceid, EventType.SuppHotelBook.ToString(),
                                    "successfull supplier interation", string.Empty, "Paximum", true, bookingRQ, bookingRS, 0, 0);
                        // The booking detail row stores the request, response and serialized input
                        // together with the parsed result and the status.
                        Audit.InsertBookingDetail(BookRequest.FileBookingId, BookRequest.TraceId, "Paximum", BookRequest.Agent.UserName, status.ToString(), bookingRQ, bookingRS, Common.Serialize(BookRequest), responseRS, "Paximum");

                    }
                    catch (Exception ex)
                    {
                        Audit.Add(traceid, EventType.SuppHotelBook.ToString(),
                                    "exception while parsing response: Exception- " + ex.Message, ex.ToString(), "Paximum", false, bookingRQ, "", 0, 0);

                        Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(),
                                    "exception while parsing booking response: Exception- " + ex.Message, ex.ToString() + " | Request:-" + bookingRQ, "Paximum", false);
                    }
                }
                else
                {
                    Audit.Add(traceid, EventType.SuppHotelBook.ToString(),
                                    "exception while supplier booking interation", string.Empty, "Paximum", false, bookingRQ, bookingRS, 0, 0);
                    Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(),
                                    "exception while supplier booking interation", "Request:-" + bookingRQ + " Response:-" + bookingRS, "Paximum", false);
                }
                // The supplier response is saved whether or not the booking succeeded.
                Audit.SaveXml("Paximum/Booking/RS_" + traceid, bookingRS, "json");
                // With the app setting equal to "1", the logs for this trace id are copied under
                // the file booking id.
                if (System.Convert.ToString(ConfigurationManager.AppSettings["IsSaveBookingLogs"]) == "1")
                    Audit.CopyLogsByTraceId(traceid, BookRequest.FileBookingId, "Paximum");
            }
            else
                Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(), "Credentials Not Found", "", "Paximum", false);

            return responseRS;
            #endregion
        }
        /// <summary>
        /// GetBookingRQ
        /// </summary>
        /// <param name="BookRequest"></param>
        private string GetBookingRQ(HotelBookingEngine.HotelBookRQ BookRequest)
        {
            #region variable
            // The booking request is built from the availability response that CheckRates saved,
            // so the room ids match the checked offer.
            string CheckRateXml = Core.Audit.FetchHotelXml("Paximum/Booking/CheckRates_RS_" + traceid, "json");
            JavaScriptSerializer jsonSerializer;

            jsonSerializer = new JavaScriptSerializer();
            jsonSerializer.MaxJsonLength = int.MaxValue;
            CheckAvailibility checkAvailability = jsonSerializer.Deserialize<CheckAvailibility>(CheckRateXml);
            StringBuilder HotelBookingRQ = new StringBuilder();
            string travellerIds = string.Empty;
            #endregion
            #region Generated
            HotelBookingRQ.Append("{");
            // cnt decides whether a comma comes before each traveller object, and lead marks the
            // first adult of each room as the lead.
            int cnt = 1;
            int lead = 1;
            #region Passengers

            HotelBookingRQ.Append("\"travellers\": [");



            for (int k = 0; k < BookRequest.Rooms.Length; k++)
            {
                for (int l = 0; l < BookRequest.Rooms[k].Adults.Length; l++)
                {
                    HotelBookingRQ.Append(cnt == 1 ? "{" : ",{");
                    // Each traveller gets a new GUID as travellerNo. The quoted GUIDs are also
                    // collected so that the rooms section can list them by room.
                    string guid = Guid.NewGuid().ToString();
                    travellerIds += (string.IsNullOrEmpty(travellerIds) ? "" : ",") + "\"" + guid + "\"";
                    HotelBookingRQ.Append("\"travellerNo\": \"" + guid + "\",");
                    HotelBookingRQ.Append("\"type\": \"adult\",");
                    HotelBookingRQ.Append("\"title\": \"" + JsonText(BookRequest.Rooms[k].Adults[l].Title) + "\",");
                    HotelBookingRQ.Append("\"name\": \"" + JsonText(BookRequest.Rooms[k].Adults[l].FirstName) + "\",");
                    HotelBookingRQ.Append("\"surname\": \"" + JsonText(BookRequest.Rooms[k].Adults[l].LastName) + "\",");
                    HotelBookingRQ.Append(lead == 1 ? "\"isLead\":true," : "\"isLead\":false,");
                    HotelBookingRQ.Append("\"email\": \"" + JsonText(BookRequest.EmailId) + "\", ");
                    // A fixed phone value is sent for every traveller.
                    HotelBookingRQ.Append("\"phone\": \"" + "5550100000" + "\",");//Mandatory
                    HotelBookingRQ.Append("\"mobile\": \"" + JsonText(BookRequest.MobileNo) + "\",");
                    HotelBookingRQ.Append("\"nationality\": \"" + JsonText(BookRequest.GeneralInfo.ClientNationality) + "\"");
                    HotelBookingRQ.Append("}");
                    cnt = cnt + 1;
                    lead = lead + 1;
                }
                // lead goes back to 1 so that the first adult of the next room is also the lead.
                lead = 1;

                for (int m = 0; m < BookRequest.Rooms[k].Childs.Length; m++)
                {
                    DateTime dob = DateTime.Now;
                    string guid = Guid.NewGuid().ToString();
                    travellerIds += (string.IsNullOrEmpty(travellerIds) ? "" : ",") + "\"" + guid + "\"";
                    HotelBookingRQ.Append(cnt == 1 ? "{" : ",{");
                    HotelBookingRQ.Append("\"travellerNo\": \"" + guid + "\",");
                    HotelBookingRQ.Append("\"type\": \"child\",");
                    HotelBookingRQ.Append("\"title\": \"" + JsonText(BookRequest.Rooms[k].Childs[m].Title) + "\",");
                    HotelBookingRQ.Append("\"name\": \"" + JsonText(BookRequest.Rooms[k].Childs[m].FirstName) + "\",");
                    HotelBookingRQ.Append("\"surname\": \"" + JsonText(BookRequest.Rooms[k].Childs[m].LastName) + "\",");
                    // The birth date is today minus the age in years. For example, age 7 gives
                    // today's month and day seven years back, followed by T00:00:00Z.
                    HotelBookingRQ.Append("\"birthDate\": \"" + dob.AddYears(-Convert.ToInt32(BookRequest.Rooms[k].Childs[m].Age)).ToString("yyyy-MM-dd") + "T00:00:00Z\",");
                    HotelBookingRQ.Append("\"isLead\": false,");
                    HotelBookingRQ.Append("\"email\": \"" + JsonText(BookRequest.EmailId) + "\", ");
                    HotelBookingRQ.Append("\"phone\": \"" + "5550100000" + "\",");//Mandatory
                    HotelBookingRQ.Append("\"mobile\": \"" + JsonText(BookRequest.MobileNo) + "\",");
                    HotelBookingRQ.Append("\"nationality\": \"" + JsonText(BookRequest.GeneralInfo.ClientNationality) + "\"");
                    HotelBookingRQ.Append("}");
                }
                cnt = cnt + 1;
                // "^" ends one room's group of GUIDs. Two rooms of 2 and 1 adults give
                // "\"g1\",\"g2\"^\"g3\"^".
                travellerIds += "^";
            }



            HotelBookingRQ.Append("],");

            #endregion
            #region Reservation Detail

            #region HotelBookings
            HotelBookingRQ.Append("\"hotelBookings\": [");
            HotelBookingRQ.Append("{");
            // The offer id is part [0] of the booked room type code, the same value that
            // CheckRatesRQ sent.
            HotelBookingRQ.Append("\"offerId\": \"" + JsonText(BookRequest.Accommodation.RoomTypeCode.Split('|')[0]) + "\", ");
            HotelBookingRQ.Append("\"reservationNote\": \"" + "" + "\", ");
            #endregion
            #region Rooms
            HotelBookingRQ.Append("\"rooms\": [");
            int j = 1, s = 0;
            List<string> usedRoomIds = new List<string>();
            List<string> roomTravellerIds = new List<string>();
            // Splitting on "^" gives one group per room in booking order, followed by a trailing
            // empty entry, so index i matches room i.
            roomTravellerIds = travellerIds.Split('^').ToList();
            for (int i = 0; i < BookRequest.Rooms.Length; i++)
            {
                // Each booking room takes the first unused check-rate room whose traveller count
                // matches its adults and children; when none matches, the null result throws.
                Room checkRateRoom = checkAvailability.rooms.Where(x => x.travellers.Length == BookRequest.Rooms[i].Adults.Length + BookRequest.Rooms[i].Childs.Length && !usedRoomIds.Contains(x.id)).FirstOrDefault();
                // Recording the id stops two booking rooms of the same size from claiming the same
                // check-rate room.
                usedRoomIds.Add(checkRateRoom.id);
                s = 0;
                HotelBookingRQ.Append(j == 1 ? "{" : ",{");
                HotelBookingRQ.Append("\"roomId\": \"" + checkRateRoom.id + "\", ");
                HotelBookingRQ.Append("\"travellers\": [");
                // The GUIDs are already quoted, so each one is written as a JSON string; empty
                // pieces are skipped and s places the commas.
                for (int k1 = 0; k1 < roomTravellerIds[i].Split(',').Length; k1++)
                {
                    if (roomTravellerIds[i].Split(',')[k1] != null && roomTravellerIds[i].Split(',')[k1] != "")
                    {
                        if (!roomTravellerIds[i].Split(',')[k1].Contains(","))
                        {
                            HotelBookingRQ.Append(s == 0 ? "" : ",");
                            HotelBookingRQ.Append((roomTravellerIds[i].Split(',')[k1]).Trim().Replace(",", "") ?? "");
                            s = s + 1;
                        }
                    }
                }
                HotelBookingRQ.Append("]");
                j = j + 1;
                HotelBookingRQ.Append("}");
            }
            HotelBookingRQ.Append("]");
            #endregion
            HotelBookingRQ.Append("}]");
            #endregion


            HotelBookingRQ.Append("}");
            #endregion

            return HotelBookingRQ.ToString();
        }
        /// <summary>
        /// GetBookingRS
        /// </summary>
        /// <param name="BookingRS"></param>
        private string GetBookingRS(string BookingRS, HotelBookRQ BookingRQ, ref bool status)
        {
            #region variable
            string responseXml = string.Empty;
            HotelBookRS HotelBookingRS;
            #endregion
            try
            {
                HotelBookingRS = new HotelBookRS();
                // Status starts as Fail and changes only when a booking is confirmed.
                HotelBookingRS.Status = "Fail";
                HotelBookingRS.FileBookingId = BookingRQ.FileBookingId;
                JavaScriptSerializer jsonSerializer;

                jsonSerializer = new JavaScriptSerializer();
                jsonSerializer.MaxJsonLength = int.MaxValue;

                // A response that deserializes to null leaves responseXml empty, so Book returns
                // an empty string.
                BookRS bookRS = jsonSerializer.Deserialize<BookRS>(BookingRS);
                if (bookRS != null)
                {
                    try
                    {
                        foreach (Booking book in bookRS.bookings)
                        {

                            // The status check ignores case. With more than one confirmed booking,
                            // SupplierRef keeps the id of the last one.
                            if (book.status.ToUpper() == "CONFIRMED")
                            {
                                if (string.IsNullOrEmpty(BookingRQ.GeneralInfo.RequestedCurrency))
                                    ConversionRate = BookingRQ.CurrencyConversion.Where(x => x.FromCurrency == "GBP").FirstOrDefault().CurrentConversionFactor;
                                HotelBookingRS.SupplierRef = book.id;
                                #region Cancellation policy

                                CancelPenaltiesType objCancellationPolicies = new CancelPenaltiesType();

                                List<CancelPenaltyType> objCancelPenaltyType = new List<CancelPenaltyType>();

                                if (book.cancellationPolicies != null && book.cancellationPolicies.Count() > 0)
                                {
                                    List<CancelPenaltyType> objCancelPenaltyTypeFull = new List<CancelPenaltyType>();
                                    foreach (Cancellationpolicy policy in book.cancellationPolicies)
                                    {
                                        CancelPenaltyType penalty = new CancelPenaltyType();
                                        penalty.AmountPercent = new AmountPercentType();
                                        penalty.AmountPercent.Amount = Math.Round(Convert.ToDecimal(policy.fee.amount)*ConversionRate, 2);
                                        penalty.AmountPercent.BasisType = AmountPercentTypeBasisType.Nights;
                                        // Here the deadline is worked out from the policy's
                                        // permittedDate and the stay end date.
                                        CancelPolicy.getCancelPolicyDeadLine(ref penalty, BookingRQ.Agent, policy.permittedDate, BookingRQ.StayDateRange.End, traceid, "Paximum", ref objCancelPenaltyTypeFull);
                                    }
                                    objCancellationPolicies.CancelPenalties = objCancelPenaltyTypeFull.ToArray();
                                }

                                HotelBookingRS.CancelPolicies = objCancellationPolicies;
                                #endregion
                                try
                                {

                                    // Customer remarks are HTML-encoded before they are added to
                                    // ImportantInfo, which itself carries markup.
                                    if (!string.IsNullOrEmpty(BookingRQ.Remarks))
                                        HotelBookingRS.ImportantInfo += "<b>Customer Remarks:</b>" + HttpUtility.HtmlEncode(BookingRQ.Remarks) + "<br/><br/>";
                                }
                                catch (Exception ex)
                                {
                                    Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(),
                                    ex.Message, ex.ToString(), "Paximum", false);
                                }
                                status = true;
                                HotelBookingRS.Status = "Success";
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // An error partway through the bookings is only logged, and the result
                        // built so far is still serialized below.
                        Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(),
                                    ex.Message, ex.ToString(), "Paximum", false);
                    }
                    responseXml = Common.Serialize(HotelBookingRS);
                }

            }
            catch (Exception ex)
            {
                Audit.HotelBookingLog(traceid, EventType.SuppHotelBook.ToString(), ex.Message, ex.ToString(), "Paximum", false);
               
            }
            return responseXml;
        }
        #endregion

        public string CancelBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            // The result is always serialized and returned, even when CancelStatus was never set.
            HotelCancelRQRS cancelBookingRS = new HotelCancelRQRS();
            #region Local Variable
            string manageRS = string.Empty;
            string bookingRS = string.Empty;
            #endregion

            StringBuilder cancelRequest = new StringBuilder();
            // The request's trace id names the saved files.
            traceid = CancelRequest.TraceId;
            // The cancel request carries only the supplier booking reference, escaped for JSON.
            cancelRequest.Append("{\"bookingId\":\"" + JsonText(CancelRequest.SupplierRef) + "\"}");
            Audit.SaveXml("Paximum/Cancel/RQ_" + traceid, cancelRequest.ToString(), "json");

            // The supplier is called only when credentials load, so a missing credential also
            // takes the Fail branch.
            if (getCredentials(CancelRequest.AgentSupplierMapping) && GetSupplierRS(cancelRequest.ToString(), "booking/cancel", ref bookingRS))
            {
                Audit.SaveXml("Paximum/Cancel/RS_" + traceid, bookingRS, "json");
                if (System.Convert.ToString(ConfigurationManager.AppSettings["IsSaveBookingLogs"]) == "1")
                    Audit.CopyLogsByTraceId(traceid, CancelRequest.FileBookingId, "Paximum");
                JavaScriptSerializer jsonSerializer;

                jsonSerializer = new JavaScriptSerializer();
                jsonSerializer.MaxJsonLength = int.MaxValue;

                CancelRS cancelRS = jsonSerializer.Deserialize<CancelRS>(bookingRS);
                // A response without a cancellation object leaves CancelStatus unset instead of
                // setting it to Fail.
                if (cancelRS.cancellation != null)
                {
                    // Only a CANCELLED status, in any letter case, maps to Confirmed.
                    cancelBookingRS.CancelStatus = cancelRS.cancellation.status.ToUpper() == "CANCELLED" ? "Confirmed" : "Fail";
                    cancelBookingRS.CancelId = cancelRS.cancellation.bookingId;
                }
            }
            else
            {
                cancelBookingRS.CancelStatus = "Fail";
                // ErrorMsg receives the serialized error from GetSupplierRS, or an empty string
                // when the credentials were missing.
                cancelBookingRS.ErrorMsg = bookingRS;
            }
            manageRS = Common.Serialize(cancelBookingRS);
            return manageRS;
        }

        /// <summary>
        /// Returns the supplier's raw booking text, the exception message, or an empty string when
        /// credentials are missing.
        /// </summary>
        public string RetrieveBookingRQRS(HotelCancelRQRS CancelRequest)
        {
            string manageRS = string.Empty;
            string bookingRS = string.Empty;
            traceid = CancelRequest.TraceId;
            try
            {
                if (getCredentials(CancelRequest.AgentSupplierMapping))
                    bookingRS = RetrieveRQRS(CancelRequest);
                else
                    Audit.Add(traceid, EventType.RetrieveRQRS.ToString(), "Credentials Not Found", "", "Paximum", false, "", "", 0, 0);
            }
            catch (Exception ex)
            {
                bookingRS = ex.Message;
                Audit.Add(traceid, EventType.RetrieveRQRS.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);

            }
            return bookingRS;
        }

        /// <summary>
        /// PreRetrieveRQRS
        /// </summary>
        /// <param name="CancelRequest"></param>
        public HotelCancelRQRS PreRetrieveRQRS(HotelCancelRQRS CancelRequest)
        {
            // Builds an XML pre-cancel body, posts it through GetSupplierRS, and writes the
            // outcome onto the CancelRequest passed in, which is then returned.
            StringBuilder cancelRequest = new StringBuilder();
            string cancelRS = string.Empty;
            string bookingRS = string.Empty;
            traceid = CancelRequest.TraceId;
            getCredentials(CancelRequest.AgentSupplierMapping);

            cancelRequest.Append("<?xml version='1.0' encoding='utf-8'?>");
            cancelRequest.Append("<PreCancelRequest>");
            cancelRequest.Append("<LoginDetails>");
            cancelRequest.Append("<Login>" + _userName + "</Login>");
            cancelRequest.Append("<Password>" + _password + "</Password>");
            cancelRequest.Append("</LoginDetails>");
            cancelRequest.Append("<BookingReference>" + CancelRequest.SupplierRef + "</BookingReference>");
            cancelRequest.Append("</PreCancelRequest>");
            // The saved copy has the password element replaced by asterisks, while the request
            // that is sent keeps it.
            Audit.SaveXml("Paximum/Cancel/PreRQ_" + traceid, cancelRequest.ToString().Replace("<Password>" + _password + "</Password>", "<Password>****</Password>"), "json");

            if (GetSupplierRS(cancelRequest.ToString(), "booking/cancel", ref bookingRS))
            {

                try
                {
                    Audit.SaveXml("Paximum/Cancel/PreRS_" + traceid, bookingRS, "json");
                    XmlDocument bookingRSXml = new XmlDocument();
                    // With no resolver, external resources referenced by the document are not
                    // fetched while it loads.
                    bookingRSXml.XmlResolver = null;
                    bookingRSXml.LoadXml(bookingRS);
                    HotelCancelRQRS cancelB = new HotelCancelRQRS();
                    cancelB.TraceId = CancelRequest.TraceId;
                    // A missing node makes SelectSingleNode return null, and the resulting
                    // exception is logged by the catch below.
                    if (bookingRSXml.SelectSingleNode("PreCancelResponse/ReturnStatus/Success").InnerText == "true")
                    {
                        CancelRequest.CancelStatus = "Confirmed";
                        // On success TraceId is overwritten with the supplier's cancellation
                        // token.
                        CancelRequest.TraceId = bookingRSXml.SelectSingleNode("PreCancelResponse/CancellationToken").InnerText;
                        CancelRequest.CancellationCharge = bookingRSXml.SelectSingleNode("PreCancelResponse/CancellationCost").InnerText;
                        CancelRequest.SupplierRef = bookingRSXml.SelectSingleNode("PreCancelResponse/BookingReference").InnerText;
                    }
                    else
                    {
                        CancelRequest.CancelStatus = "Fail";
                        CancelRequest.ErrorMsg = bookingRSXml.SelectSingleNode("PreCancelResponse/ReturnStatus/Exception").InnerText;
                    }
                    cancelRS = Common.Serialize(cancelB);
                }
                catch (Exception ex)
                {
                    Audit.Add(traceid, EventType.RetrieveRQRS.ToString(), ex.Message, ex.ToString(), "Paximum", false, "", "", 0, 0);

                }
            }
            return CancelRequest;
        }

        public string RetrieveRQRS(HotelCancelRQRS CancelRequest)
        {
            StringBuilder cancelRequest = new StringBuilder();
            string bookingRS = string.Empty;
            cancelRequest.Append("{\"bookingId\":\"" + JsonText(CancelRequest.SupplierRef) + "\"}");
            // The result of the call is not checked, so callers get either the booking text or a
            // serialized error.
            GetSupplierRS(cancelRequest.ToString(), "booking/GetBuyerBooking", ref bookingRS);
            return bookingRS;
        }

        private string HotelInfo(string code)
        {
            string info = String.Empty;

            // Both branches return info, which holds the hotel details or a serialized error.
            if (GetSupplierRS("{\"hotelId\":\"" + JsonText(code) + "\"}", "search/hotelDetails", ref info))
            {
                return info;
            }
            else
                return info;
        }
        /// <summary>
        /// Posts pRequest as UTF-8 JSON to the base URL plus EndPoint and puts the body, or an
        /// error text, into pSearchRS. It returns true only for a successful response that has no
        /// empty hotels list.
        /// </summary>
        private bool GetSupplierRS(string pRequest, string EndPoint, ref string pSearchRS)
        {
            try
            {
                #region Get Response

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(HotelActionURL + EndPoint));
                request.ContentType = "application/json";
                // The token sent as the bearer value is the _userName field that getCredentials
                // filled.
                request.Headers.Add("Authorization", "Bearer " + _userName);
                request.Method = "POST";
                request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
                byte[] data = System.Text.Encoding.UTF8.GetBytes(pRequest);
                // 999,999,999 milliseconds is roughly 11.6 days.
                request.Timeout = 999999999;
                using (Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(data, 0, data.Length);
                    requestStream.Close();
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    StreamReader sr;
                    // gzip and deflate are both requested, but only a gzip Content-Encoding is
                    // decompressed here.
                    if (response.Headers.Get("Content-Encoding") != null && response.Headers.Get("Content-Encoding").ToLower() == "gzip")
                        sr = new StreamReader(new System.IO.Compression.GZipStream(response.GetResponseStream(), System.IO.Compression.CompressionMode.Decompress));
                    else
                        sr = new StreamReader(response.GetResponseStream());
                    pSearchRS = sr.ReadToEnd();
                    // An empty hotel list counts as failure, while the raw response text stays in
                    // pSearchRS.
                    if (pSearchRS.Contains("\"hotels\":[]")) return false;
                }

                #endregion
            }
            catch (WebException ex)
            {
                // For an HTTP error status, the error body is read when one exists; otherwise the
                // exception message is used.
                System.Net.WebResponse errResp = ex.Response;
                if (errResp != null)
                {
                    Stream respStream = errResp.GetResponseStream();
                    pSearchRS = new StreamReader(respStream).ReadToEnd();
                    errResp.Close();
                }
                else
                    pSearchRS = ex.Message;


                // Both failure paths hand back the text serialized by Audit.SerializeError, which
                // callers save or return as the error.
                pSearchRS = Audit.SerializeError(pSearchRS, traceid);
                return false;
            }
            catch (Exception ex)
            {
                pSearchRS = Audit.SerializeError(ex.Message, traceid);
                return false;
            }
            return true;
        }
        #region Credentials
        /// <summary>
        /// getCredentials
        /// </summary>
        /// <param name="AgentSupplierMapping">List of Agents based on Parent Agent</param>
        /// <returns> bool </returns>
        private bool getCredentials(List<AgentSupplierMapping> AgentSupplierMapping)
        {
            string _supplierRelationalPoints = string.Empty;
            // Fills _userName and _password through the refs, using the supplier code "PXM". The
            // relational points value is discarded.
            return Credentials.getCredentials(AgentSupplierMapping, ref _userName, ref _password, ref _supplierRelationalPoints, traceid, "PXM", true);
        }
        #endregion



        private static string JsonText(object value)
        {
            // Convert.ToString turns null into an empty string, and JavaScriptStringEncode escapes
            // quotes, backslashes and control characters so the value fits inside a JSON string
            // literal.
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value));
        }

        private string GetInfo(string total, string currency, string supplierdeadline)
        {
            // For example, "120.5|EUR|supplierdeadline" is encoded here, and CheckRatesRS decodes
            // it, reading the amount from part [0] and replacing the placeholder.
            string info = total + "|" + currency + "|" + supplierdeadline ;
            return EncryptDecryptData.Encode(info);
        }
    }
}
