-- Sample static rows for the hotels of the Paximum stand-in's catalogue (Source 1 is Paximum).
Delete From Temp_HotelInfo Where Source = 1;
Delete From Temp_HotelFacilities Where Source = 1;
Insert Into Temp_HotelInfo (HotelCode, HotelName, Address, Description, Latitude, Longitude, CityCode, CityName, CountryCode, StarRating, Source, OtherImages) Values
('10001', 'Thames View Hotel', '1 River Walk, London', 'A riverside hotel with views of the Thames.', '51.5072', '-0.1276', '2001', 'London', 'GB', '4', 1,
 'http://images.example/10001/a.jpg,http://images.example/10001/b.jpg'),
('10002', 'Camden Lodge', '22 Market Street, London', 'A small lodge beside Camden market.', '51.5390', '-0.1426', '2001', 'London', 'GB', '3', 1, Null),
('20001', 'Hotel Rive Gauche', '8 Quai Voltaire, Paris', 'A left-bank hotel facing the Louvre.', '48.8589', '2.3310', '3001', 'Paris', 'FR', '5', 1, Null);
Insert Into Temp_HotelFacilities (HotelCode, Source, SectionName, FacilityName, Value, Unit) Values
('10001', 1, 'Room Facilities', 'Air conditioning', '', Null),
('10001', 1, 'Room Facilities', 'Minibar', 'true', Null),
('10001', 1, 'Room Facilities', 'Safe', 'Chargeable', Null),
('10001', 1, 'Hotel Facilities', 'Restaurant', '', Null),
('10001', 1, 'Distances', 'Airport', '24', 'km');
