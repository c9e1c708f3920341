/*
 * Reads weather data kept in the current user's registry and turns it into per-city objects.
 * GetCities splits a semicolon-separated city list, lets each City fill itself through Read, and
 * sorts the result by OrderID. Read walks a city's subkeys: the one named current fills
 * CurrentWeather, and every other name is parsed as a timestamp. ADate.DateID places each
 * timestamp into one of five days, and the IsMorgens to IsNachts checks place it into one of four
 * slots. Day windows are measured from the device clock, so the same registry data can land on
 * different days when read at different times.
 */
using System;
using Microsoft.Win32;
using System.Globalization;
using System.Collections;

namespace Infinity
{
    /// <summary>
    /// Stellt den Wettererfass-Status von G-Weather dar
    /// </summary>
    public class GWeather
    {
        /// <summary>
        /// Temperatures start at -999 so a slot never read can be told apart from a real reading. w
        /// starts at 999, the same value Read falls back to when the registry lacks it.
        /// </summary>
        public class ForecastWeather
        {
            /// <summary>
            /// Die Minimumtemperatur
            /// </summary>
            public double tn = -999;
            /// <summary>
            /// Die Maximumtemperatur
            /// </summary>
            public double tx = -999;
            /// <summary>
            /// Die gefühlte Mintemperatur
            /// </summary>
            public double tnwc = -999;
            /// <summary>
            /// Die gefühlte Maxtemperatur
            /// </summary>
            public double txwc = -999;

            public int wd;
            public double ws;
            public double p;
            public double pc;
            public int w = 999;

            public double tp;

            /// <summary>
            /// Gibt an, ob die Wettermeldung valid ist
            /// </summary>
            public bool Valid;

        }

        /// <summary>
        /// Adds t2, which Read fills only from the current subkey; tnwc and txwc are not read there
        /// and keep -999.
        /// </summary>
        public class CurrentWeather : ForecastWeather
        {
            public double t2 = -999;
        }

        public class DayWeather
        {
            /// <summary>
            /// A day counts as present as soon as any one of its four slots was read, even if its
            /// min/max or Date kept their defaults.
            /// </summary>
            public bool Valid { get { return Morgens.Valid || Mittags.Valid || Abends.Valid || Nachts.Valid; } }

            /// <summary>
            /// Set only by the midday branch of Read, so days without a midday entry keep the
            /// default a new ADate has.
            /// </summary>
            public ADate Date = new ADate();

            /// <summary>
            /// Die Maximumtemperatur
            /// </summary>
            public double tx = -999;
            /// <summary>
            /// Die Minimumtemperatur
            /// </summary>
            public double tn = -999;
            /// <summary>
            /// Wetterdaten für den morgen
            /// </summary>
            public ForecastWeather Morgens = new ForecastWeather();
            /// <summary>
            /// Wetterdaten für den mittag
            /// </summary>
            public ForecastWeather Mittags = new ForecastWeather();
            /// <summary>
            /// Wetterdaten für den Abend
            /// </summary>
            public ForecastWeather Abends = new ForecastWeather();
            /// <summary>
            /// Wetterdaten für die Nacht
            /// </summary>
            public ForecastWeather Nachts = new ForecastWeather();
        }

        /// <summary>
        /// Wraps a DateTime with a dash-separated text form, the same format Read expects in subkey
        /// names. Its helpers classify the time by forecast day and by time of day.
        /// </summary>
        public class ADate
        {
            public DateTime Date = new DateTime(1970, 1, 1, 0, 0, 0);
            public override string ToString()
            {
                // Parts are not zero-padded: midnight always ends in "-0-0-0", which DateID and
                // Read rely on to spot whole-day entries, and 9:05 gives "-9-5-0".
                return Date.Year + "-" + Date.Month + "-" + Date.Day + "-" + Date.Hour + "-" + Date.Minute + "-" + Date.Second;
            }
            public void FromString(string Str)
            {
                // Any failure leaves the default a new ADate has, which DateID rejects with -1.
                // Failures include fewer than six parts, non-numeric text or an impossible date.
                try
                {
                    string[] d = Str.Split('-');
                    Date = new DateTime(Convert.ToInt32(d[0]), Convert.ToInt32(d[1]), Convert.ToInt32(d[2]), Convert.ToInt32(d[3]), Convert.ToInt32(d[4]), Convert.ToInt32(d[5]));
                }
                catch
                {
                    Date = new DateTime(1970, 1, 1, 0, 0, 0);
                }
            }
            /// <summary>
            /// ID Datum (heute = 0, ..., heute+4 = 4)
            /// Wird -1 zurückgegeben, so ist das Datum ungültig
            /// </summary>
            /// <returns></returns>
            public int DateID()
            {
                // Each forecast day runs from just after 03:00 to 03:00 on the next calendar day,
                // so a 02:30 or 03:00 entry for tomorrow's date still counts as today (ID 0),
                // whose night slot holds it.
                DateTime Gestern = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 3, 0, 1);
                // Adjacent windows touch without overlapping: day 0 ends at 03:00:00 tomorrow and
                // day 1 starts one second later.
                DateTime Fertig = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 3, 0, 0).AddDays(1);

                // A midnight timestamp marks a whole-day entry and uses plain calendar days
                // instead. Without this, tomorrow's midnight would fall inside today's window and
                // yield 0; here it yields 1.
                if (ToString().EndsWith("-0-0-0"))
                {
                    Gestern = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
                    Fertig = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
                }

                // The windows are built from DateTime.Now, so the result shifts as the clock
                // passes 03:00. Anything before today's window or after day 4's yields -1.
                if ((Date >= Gestern) && (Date <= Fertig))
                    return 0;

                if ((Date >= Gestern.AddDays(1)) && (Date <= Fertig.AddDays(1)))
                    return 1;

                if ((Date >= Gestern.AddDays(2)) && (Date <= Fertig.AddDays(2)))
                    return 2;

                if ((Date >= Gestern.AddDays(3)) && (Date <= Fertig.AddDays(3)))
                    return 3;

                if ((Date >= Gestern.AddDays(4)) && (Date <= Fertig.AddDays(4)))
                    return 4;

                return -1;
            }

            /// <summary>
            /// The four checks split the day into (03:00, 08:00], (08:00, 14:00], (14:00, 20:00]
            /// and the rest, so every time falls into exactly one slot. 08:00 is still morning;
            /// 08:00:01 is midday.
            /// </summary>
            public bool IsMorgens()
            {
                if (Date.TimeOfDay > new TimeSpan(3, 0, 0) && Date.TimeOfDay <= new TimeSpan(8, 0, 0))
                    return true;
                return false;
            }

            public bool IsMittags()
            {
                if (Date.TimeOfDay > new TimeSpan(8, 0, 0) && Date.TimeOfDay <= new TimeSpan(14, 0, 0))
                    return true;
                return false;
            }

            public bool IsAbends()
            {
                if (Date.TimeOfDay > new TimeSpan(14, 0, 0) && Date.TimeOfDay <= new TimeSpan(20, 0, 0))
                    return true;
                return false;
            }

            public bool IsNachts()
            {
                // The only slot that wraps past midnight, hence the OR. Times up to 03:00 land
                // here and, through DateID, on the previous forecast day.
                if (Date.TimeOfDay > new TimeSpan(20, 0, 0) || Date.TimeOfDay <= new TimeSpan(3, 0, 0))
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Holds one city's current conditions plus five forecast days indexed by DateID, and sorts
        /// by OrderID.
        /// </summary>
        public class City : IComparable
        {
            public int OrderID;
            public string CityCode = "";
            public string Name = "";
            /// <summary>
            /// Enthält die Info über das aktuelle Wetter
            /// </summary>
            public CurrentWeather CurrentWeather = new CurrentWeather();
            /// <summary>
            /// Enthält die Info über das Wetter an den nächsten 4 Tagen (also 5 Tage inkl. heute)
            /// </summary>
            public DayWeather[] DayWeather = new DayWeather[] { new DayWeather(), new DayWeather(), new DayWeather(), new DayWeather(), new DayWeather() };

            /// <summary>
            /// Enthält das Datum, wann zuletzt alle werte aktualisert wurden
            /// </summary>
            public ADate LastUpdate = new ADate();

            /// <summary>
            /// Zeitunterschied (in Minuten) zu GMT
            /// </summary>
            public int MinutesFromGMT;

            /// <summary>
            /// Parses with the invariant culture, so '.' is the decimal separator whatever the
            /// device locale. Text that is not a number, such as "abc", returns def, which is 0
            /// through the one-argument form.
            /// </summary>
            private static double ToD(string s, double def)
            {
                try
                {
                    return Convert.ToDouble(s, CultureInfo.InvariantCulture);
                }
                catch { return def; }
            }
            private static double ToD(string s) { return ToD(s, 0); }

            public bool Read(string _CityCode)
            {
                // Returns false before any field is set when the city has no key of its own.
                RegistryKey Master = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + _CityCode, false);
                if (Master == null) return false;

                // OrderID, wd and w are cast straight to int, so they must be stored as DWORD
                // values. The other numbers, MinutesFromGMT included, are stored as text.
                this.OrderID = (int)Master.GetValue("OrderID", 0);
                
                CityCode = _CityCode;
                Name = (string)Master.GetValue("name", "");
                MinutesFromGMT = Convert.ToInt32((string)Master.GetValue("MinutesFromGMT", "0"));

                LastUpdate.FromString((string)Master.GetValue("LastUpdate", ""));

                // Each call starts with fresh days, so forecast slots from an earlier Read do not
                // survive a refresh.
                for (int i = 0; i < DayWeather.Length; i++)
                    DayWeather[i] = new GWeather.DayWeather();

                // Every subkey name is either "current" or a timestamp in ADate's format. Names
                // that fail to parse, or fall outside days 0–4, are skipped. When two subkeys map
                // to the same day and slot, whichever is read last wins.
                foreach (string SubStr in Master.GetSubKeyNames())
                {
                    RegistryKey WeatherKey = Registry.CurrentUser.OpenSubKey("Software\\syvarel\\G-Weather\\cities\\" + CityCode + @"\" + SubStr, false);
                    if (WeatherKey != null)
                    {
                        try
                        {
                            // The match ignores case, so "Current" is accepted too.
                            if (SubStr.ToLower() == "current")
                            {
                                this.CurrentWeather.t2 = Convert.ToDouble((string)WeatherKey.GetValue("t2", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.wd = (int)WeatherKey.GetValue("wd", 0);
                                this.CurrentWeather.ws = Convert.ToDouble((string)WeatherKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.p = Convert.ToDouble((string)WeatherKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.pc = Convert.ToDouble((string)WeatherKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.w = (int)WeatherKey.GetValue("w", 999);
                                this.CurrentWeather.tp = Convert.ToDouble((string)WeatherKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.tn = Convert.ToDouble((string)WeatherKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                this.CurrentWeather.tx = Convert.ToDouble((string)WeatherKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);

                                // Within this call, Valid is set only after every conversion above
                                // has succeeded.
                                this.CurrentWeather.Valid = true;
                                continue;
                            }
                            
                            // The subkey name itself is the timestamp; Tmp decides both the day
                            // index and the slot.
                            ADate Tmp = new ADate();
                            Tmp.FromString(SubStr);
                            int DateID = Tmp.DateID();
                        
                            // Keeps the DayWeather index in range, since DateID also returns -1.
                            if (DateID >= 0 && DateID <= 4)
                            { 
                                // Midnight keys carry only the day's min and max. They must be
                                // caught before the slot checks, because IsNachts would also
                                // accept 00:00.
                                if (SubStr.EndsWith("-0-0-0"))
                                {
                                    this.DayWeather[DateID].tn = ToD((string)WeatherKey.GetValue("tn", "0"));
                                    this.DayWeather[DateID].tx = ToD((string)WeatherKey.GetValue("tx", "0"));
                                }
                                else if (Tmp.IsMorgens())
                                {
                                    this.DayWeather[DateID].Morgens.wd = (int)WeatherKey.GetValue("wd", 0);
                                    this.DayWeather[DateID].Morgens.ws = Convert.ToDouble((string)WeatherKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.p = Convert.ToDouble((string)WeatherKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.pc = Convert.ToDouble((string)WeatherKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.w = (int)WeatherKey.GetValue("w", 999);
                                    this.DayWeather[DateID].Morgens.tp = Convert.ToDouble((string)WeatherKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.tn = Convert.ToDouble((string)WeatherKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.tx = Convert.ToDouble((string)WeatherKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.tnwc = Convert.ToDouble((string)WeatherKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.txwc = Convert.ToDouble((string)WeatherKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Morgens.Valid = true;
                                }
                                else if (Tmp.IsMittags())
                                {
                                    this.DayWeather[DateID].Mittags.wd = (int)WeatherKey.GetValue("wd", 0);
                                    this.DayWeather[DateID].Mittags.ws = Convert.ToDouble((string)WeatherKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.p = Convert.ToDouble((string)WeatherKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.pc = Convert.ToDouble((string)WeatherKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.w = (int)WeatherKey.GetValue("w", 999);
                                    this.DayWeather[DateID].Mittags.tp = Convert.ToDouble((string)WeatherKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.tn = Convert.ToDouble((string)WeatherKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.tx = Convert.ToDouble((string)WeatherKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.tnwc = Convert.ToDouble((string)WeatherKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Mittags.txwc = Convert.ToDouble((string)WeatherKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);

                                    ADate Date = new ADate();
                                    Date.FromString(SubStr);
                                    // The day's Date comes from its midday entry, cut to the whole
                                    // hour: 12:30:15 becomes 12:00:00.
                                    DayWeather[DateID].Date.Date = new DateTime(Date.Date.Year, Date.Date.Month, Date.Date.Day, Date.Date.Hour, 0, 0);

                                    this.DayWeather[DateID].Mittags.Valid = true;
                                }
                                else if (Tmp.IsAbends())
                                {
                                    this.DayWeather[DateID].Abends.wd = (int)WeatherKey.GetValue("wd", 0);
                                    this.DayWeather[DateID].Abends.ws = Convert.ToDouble((string)WeatherKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.p = Convert.ToDouble((string)WeatherKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.pc = Convert.ToDouble((string)WeatherKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.w = (int)WeatherKey.GetValue("w", 999);
                                    this.DayWeather[DateID].Abends.tp = Convert.ToDouble((string)WeatherKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.tn = Convert.ToDouble((string)WeatherKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.tx = Convert.ToDouble((string)WeatherKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.tnwc = Convert.ToDouble((string)WeatherKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Abends.txwc = Convert.ToDouble((string)WeatherKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);

                                    this.DayWeather[DateID].Abends.Valid = true;
                                }
                                else if (Tmp.IsNachts())
                                {
                                    this.DayWeather[DateID].Nachts.wd = (int)WeatherKey.GetValue("wd", 0);
                                    this.DayWeather[DateID].Nachts.ws = Convert.ToDouble((string)WeatherKey.GetValue("ws", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.p = Convert.ToDouble((string)WeatherKey.GetValue("p", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.pc = Convert.ToDouble((string)WeatherKey.GetValue("pc", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.w = (int)WeatherKey.GetValue("w", 999);
                                    this.DayWeather[DateID].Nachts.tp = Convert.ToDouble((string)WeatherKey.GetValue("tp", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.tn = Convert.ToDouble((string)WeatherKey.GetValue("tn", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.tx = Convert.ToDouble((string)WeatherKey.GetValue("tx", "0"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.tnwc = Convert.ToDouble((string)WeatherKey.GetValue("tnwc", "-999"), CultureInfo.InvariantCulture);
                                    this.DayWeather[DateID].Nachts.txwc = Convert.ToDouble((string)WeatherKey.GetValue("txwc", "-999"), CultureInfo.InvariantCulture);
                                
                                    this.DayWeather[DateID].Nachts.Valid = true;
                                }

                            }
                        }
                        finally
                        {
                            // Disposed in finally, so the handle is released even when a
                            // conversion throws.
                            WeatherKey.Dispose();
                        }
                    }
                }
                Master.Close();
                return true;
            }

            /// <summary>
            /// Serves as the sort key for GetCities; comparing with anything but a City throws
            /// ArgumentException.
            /// </summary>
            public int CompareTo(object obj)
            {
                if (obj is City)
                {
                    City o = (City)obj;
                    return OrderID.CompareTo(o.OrderID);
                }
                else
                    throw new ArgumentException("object is not valid");
            }
        }

        public static City[] GetCities()
        {
            RegistryKey Master = Registry.CurrentUser.OpenSubKey(@"Software\syvarel\G-Weather", false);
            // A missing key and an empty list both give an empty array rather than null.
            if (Master == null) return new City[0];

            string CitiesString = (string)Master.GetValue("Cities", "");
            Master.Close();

            if (CitiesString.Length < 1) return new City[0];

            ArrayList CArrayList = new ArrayList();


            string[] Cities = CitiesString.Split(';');
            for (int i = 0; i < Cities.Length; i++)
            {
                // Empty entries from a trailing or doubled ';' are skipped, so "A;;B;" yields two
                // cities.
                if (Cities[i].Length > 0)
                {
                    City C = new City();
                    C.Read(Cities[i]);

                    CArrayList.Add(C);
                }
            }
            // ArrayList.Sort uses CompareTo and is not stable, so cities with equal OrderID can
            // come back in any order.
            CArrayList.Sort();

            City[] CitiesArray = new City[CArrayList.Count];
            int ii = 0;
            foreach (City C in CArrayList)
            {
                CitiesArray[ii] = C;
                ii++;
            }
            
            return CitiesArray;
        }
    }
}
