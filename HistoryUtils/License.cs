/*
 * Works out the program's license state and keeps it in a static cache. getLicense reads a stored
 * key from a file in the common application data directory. It tries the key first as a permanent
 * key, then as a time-limited key that carries an expiry date. If neither matches, it finds the
 * earliest of several directory creation times; while that is within the test period, it generates
 * a time-limited key and stores it. setLicense writes a key to the same file and clears the cache,
 * so the next getLicense checks it again.
 */
using HistoryUtils;
using System;
using System.IO;
using System.Reflection;


namespace HistoryUtils
{
    public class License
    {
        /// <summary>
        /// Length of the trial in days, counted from the date returned by getMinOtherDates.
        /// </summary>
        private const int TestPeriodDays = 4;

        private License()
        {
        }

        private bool isPermanent = false;

        private bool isTemporary = false;

        /// <summary>
        /// MinValue means no expiry date was decoded. getLicense uses this to decide whether a
        /// trial may start, and Expired is then true at once.
        /// </summary>
        private DateTime expirationDate = DateTime.MinValue;

        private string licenseKey = "";

        /// <summary>
        /// Set only when a valid license is found, so an invalid state is worked out again on every
        /// getLicense call.
        /// </summary>
        private static License heLicense = null;

        public bool IsPermanent
        {
            get { return this.isPermanent; }
        }

        public bool IsTemporary
        {
            get { return this.isTemporary; }
        }

        public DateTime ExpirationDate
        {
            get { return this.expirationDate; }
        }

        public bool IsValid
        {
            get { return this.Expired == false; }
        }

        public bool Expired
        {
            // A permanent license uses MaxValue and so never expires; a license without a decoded
            // date stays at MinValue and is expired.
            get { return DateTime.Now >= this.expirationDate; }
        }

        public string LicenseKey
        {
            get { return licenseKey; }
        }
        /// <summary>
        /// Does nothing when Config reports running from CD-ROM. Otherwise it creates the data
        /// directory if needed, overwrites the stored key and clears the cache. Any I/O failure is
        /// swallowed and leaves the cache as it was.
        /// </summary>
        public static void setLicense(String license)
        {
            if (Config.Instance.RunsFromCDROM == true)
            {
                return;
            }
            String dataDir = Config.Instance.CommonAppData;
            try
            {
                if (!Directory.Exists(dataDir))
                {
                    Directory.CreateDirectory(dataDir);
                }
                TextWriter tw = new StreamWriter(Path.Combine(dataDir, "historyexplorer.license"));
                tw.Write(license);
                tw.Close();
                heLicense = null;
            }
            catch
            {
            }
        }
        /// <summary>
        /// Returns the cached license when one exists. A license found invalid is returned but not
        /// cached, so each call reads the file and repeats the checks.
        /// </summary>
        public static License getLicense()
        {
            if (heLicense != null)
            {
                return heLicense;
            }
            License lic = new License();
            lic.licenseKey = loadLicense();
            
            // first check permanent licenses
            lic.isPermanent = License.checkLicense_RememberTheTenCommandments(lic.licenseKey);
            if (lic.isPermanent == true)
            {
                lic.expirationDate = DateTime.MaxValue;
                heLicense = lic;
            }
            else
            {
                // then check for temporary (time limited) licenses
                lic.isTemporary = checkLicenseTemporary_RememberTheTenCommandments(lic.licenseKey, out lic.expirationDate);
                if (lic.isTemporary == true)
                {
                    heLicense = lic;
                }
                else
                {
                    // temporary trial
                    if (lic.isTemporary == false && lic.ExpirationDate == DateTime.MinValue)
                    {
                        DateTime minOtherDates = License.getMinOtherDates();
                        // The trial applies while now is no later than TestPeriodDays after the
                        // earliest date. A key for that end date is generated and checked again to
                        // fill expirationDate. It is then written to disk, so later runs find it
                        // as an ordinary time-limited key.
                        if (minOtherDates.AddDays(TestPeriodDays) >= DateTime.Now) // this is a temporary test period
                        {
                            lic.isTemporary = true;
                            lic.licenseKey = License.tempKeygen_RememberTheTenCommandments(minOtherDates.AddDays(TestPeriodDays));
                            lic.isTemporary = checkLicenseTemporary_RememberTheTenCommandments(lic.licenseKey, out lic.expirationDate);
                            License.setLicense(lic.licenseKey);
                            heLicense = lic;
                        }
                    }
                }
            }
            return lic;
        }

        /// <summary>
        /// Starts from now and takes the earliest creation time of the common and local application
        /// data directories and the running assembly's directory, skipping any that do not exist.
        /// The result is then raised to a fixed lower bound, so the trial start can never be
        /// earlier than that constant.
        /// </summary>
        private static DateTime getMinOtherDates()
        {
            DateTime min = DateTime.Now;

            DateTime otherDate = DateTime.MaxValue;

            DirectoryInfo di = new DirectoryInfo(Config.Instance.CommonAppData);
            if (di.Exists)
            {
                otherDate = di.CreationTime;
                if (otherDate < min)
                {
                    min = otherDate;
                }
            }
            di = new DirectoryInfo(Config.Instance.LocalAppData);
            if (di.Exists)
            {
                otherDate = di.CreationTime;
                if (otherDate < min)
                {
                    min = otherDate;
                }
            }
            di = new DirectoryInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            if (di.Exists)
            {
                otherDate = di.CreationTime;
                if (otherDate < min)
                {
                    min = otherDate;
                }
            }
            otherDate = new DateTime(2014, 3, 16);
            if (otherDate > min)
            {
                min = otherDate;
            }
            
            return min; 
        }

        /// <summary>
        /// Returns the whole file content, or an empty string when the file is missing or cannot be
        /// read; an empty key then fails convertToLong's length check.
        /// </summary>
        private static string loadLicense()
        {
            String dataDir = Config.Instance.CommonAppData;
            try
            {
                if (File.Exists(Path.Combine(dataDir, "historyexplorer.license")))
                {
                    TextReader tr = new StreamReader(Path.Combine(dataDir, "historyexplorer.license"));
                    String license = tr.ReadToEnd();
                    tr.Close();
                    return license;
                }
            }
            catch
            {
            }
            return "";
        }


        /// <summary>
        /// Decodes the key into a 64-bit value and splits it into two 32-bit parts. The key counts
        /// as permanent when each part is divisible by its own constant; a key that does not decode
        /// gives false.
        /// </summary>
        public static bool checkLicense_RememberTheTenCommandments(string license)
        {
            int ka = 72221;
            int kb = 14537;
            
            ulong licVal = 0;

            if (!convertToLong(license, out licVal))
            {
                return false;
            }
            uint int1 = (uint)(licVal / 4294967295);
            uint int2 = (uint)(licVal % 4294967296);
            
            return (int1 % ka == 0 && int2 % kb == 0);
        }
        /// <summary>
        /// Decodes the key the same way. It counts as time-limited when the first part is divisible
        /// by kc and greater than one million. The expiry is then a fixed base date plus the second
        /// part modulo kd, in days, so at most kd-1 days past the base can be encoded. eD stays
        /// MinValue when the check fails.
        /// </summary>
        private static bool checkLicenseTemporary_RememberTheTenCommandments(string license, out DateTime eD)
        {
            eD = DateTime.MinValue;
            ulong licVal = 0;
            int kc = 59159;
            int kd = 97577;

            if (!convertToLong(license, out licVal))
            {
                return false;
            }

            uint int1 = (uint)(licVal/4294967295);
            uint int2 = (uint)(licVal%4294967296);

            if (int1 % kc == 0 && int1 > 1000000)
            {
                eD = new DateTime(2014, 2, 1);
                eD = eD.AddDays(int2 % kd);
                return true;
            }

            return false;
        }


        /// <summary>
        /// convert string to an 64-Bit unsigned int.
        /// </summary>
        /// <param name="l">license</param>
        /// <param name="licVal">result value or 0 in case of an error</param>
        /// <returns>true if valid license format</returns>
        private static bool convertToLong(string l, out ulong licVal)
        {
            licVal = 0;
            ulong sum = 0;
            // Only keys of exactly 16 characters can decode.
            if (l.Length != 16)
            {
                return false;
            }
            // Reorders the characters by a fixed permutation before they are read as hex digits.
            string str = l.Substring(2, 1) + l.Substring(10, 1) + l.Substring(3, 1) + l.Substring(15, 1) + l.Substring(12, 1)
                       + l.Substring(1, 1) + l.Substring(7, 1) + l.Substring(4, 1) + l.Substring(9, 1) + l.Substring(11, 1) 
                       + l.Substring(0, 1) + l.Substring(6, 1) + l.Substring(5, 1) + l.Substring(13, 1) + l.Substring(8, 1) 
                       + l.Substring(14, 1);
            str = str.ToLower();

            ulong z = 1;
            // Reads the reordered string least significant digit first: position i is weighted by
            // 16^i. Any non-hex character rejects the key. The i < 15 guard leaves z at 16^15
            // instead of a last multiply that would exceed ulong.
            for (uint i = 0; i < 16; i++)
            {
                uint a = 0;
                if (str[(int)i] >= '0' && str[(int)i] <= '9')
                {
                    a = (uint)(Convert.ToInt32(str[(int)i].ToString()));
                }
                else if (str[(int)i] >= 'a' && str[(int)i] <= 'f')
                {
                    a = (uint)str[(int)i] - (uint)('a') + 10;
                }
                else
                {
                    return false;
                }

                sum += (ulong) (z*a);
                
                if (i < 15)
                {
                    z *= 16;
                }
            }
            licVal = (ulong)(sum);
            return true;
        }

        /// <summary>
        /// Shared generator for the trial keys.
        /// </summary>
        static Random r = new Random();
        /// <summary>
        /// Rounds two random numbers above one million down to multiples of the two constants and
        /// adds the day offset to one of them. Each number is written as eight hex digits, least
        /// significant first. The sixteen digits are shuffled by a fixed permutation and returned
        /// in upper case.
        /// </summary>
        private static string tempKeygen_RememberTheTenCommandments(DateTime expirationDate)
        {
            int kc = 59159;
            int kd = 97577;

            DateTime eD = new DateTime(2014, 2, 1);
            // Whole days from the same base date that checkLicenseTemporary adds its day count to.
            int daysToExpiration = expirationDate.Subtract(eD).Days;
            int int2 = -1;
            while (int2<1000000+kc)
            {
                int2 = r.Next();
            }
            int int1 = -1;
            while (int1 < 1000000 + kd)
            {
                int1 = r.Next();
            }
            int2 -= (int2 % kc);
            int1 = (int1 - (int1 % kd)) + daysToExpiration;

            string lic = "";
            char[] hex = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};
            for (int i=0; i<8; i++)
            {
                lic += hex [int1%16];
                int1 /= 16;
            }
            for (int i = 0; i < 8; i++)
            {
                lic += hex [int2%16];
                int2 /= 16;
            }
            lic = lic.Substring(10, 1) + lic.Substring(5, 1) + lic.Substring(0, 1) + lic.Substring(2, 1) + lic.Substring(7, 1)
                + lic.Substring(12, 1) + lic.Substring(11, 1) + lic.Substring(6, 1) + lic.Substring(14, 1) + lic.Substring(8, 1)
                + lic.Substring(1, 1) + lic.Substring(9, 1) + lic.Substring(4, 1) + lic.Substring(13, 1) + lic.Substring(15, 1)
                + lic.Substring(3, 1);
            return lic.ToUpper();
        }
    }
}
