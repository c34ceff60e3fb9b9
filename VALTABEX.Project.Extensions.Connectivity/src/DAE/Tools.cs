using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Net;
using System.Drawing;
using Newtonsoft.Json;

namespace VALTABEX.Project.Extensions.Connectivity.DAE
{
    /// <summary>
    /// Static Helper Class
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Directory of the executing assembly
        /// </summary>
        public static string AssemblyDirectory
        {
            get
            {
                var codeBase = Assembly.GetExecutingAssembly().EscapedCodeBase;
                var uri = new UriBuilder(codeBase);
                var path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }

        /// <summary>
        /// Returns the Path of CommonApplicationData for the given applicationName, creates the Path if it does not exists
        /// </summary>
        /// <param name="applicationName">Name of the application</param>
        /// <returns>CommonApplicationData, including the subdirectory for the calling Application</returns>
        public static string GetCommonDataFolder(string applicationName)
        {
            string result = string.Empty;

            try
            {
                string common = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string vendor = System.IO.Path.Combine(common, "SampleVendor");
                if (!Directory.Exists(vendor))
                {
                    Directory.CreateDirectory(vendor);
                }

                string app = Path.Combine(vendor, applicationName);
                if (!Directory.Exists(app))
                {
                    Directory.CreateDirectory(app);
                }

                result = app;
            }
            catch (Exception ex)
            {
                string message = string.Format("[{0}] ", MethodBase.GetCurrentMethod().Name);
                DebugEngine.CreateLogEntry(message + ex.Message, EventLogEntryType.Error);
            }

            return result;
        }

        #region Dictionnary

        /// <summary>
        /// Clipboard to transfer any data between programs with the DAE Adapter
        /// </summary>
        public static readonly IDictionary<string, string> Clipboard = new Dictionary<string, string>();

        /// <summary>
        /// Generic dictionary creator
        /// </summary>
        /// <returns>New string dictionary</returns>
        public static IDictionary<string, string> CreateDictionary()
        {
            return new Dictionary<string, string>();
        }
        #endregion Dictionnary

        #region TimeZone

        /// <summary>
        /// Returns the current time zone
        /// </summary>
        /// <returns>Current time zone</returns>
        public static TimeZone GetTimeZoneInfo()
        {
            return TimeZone.CurrentTimeZone;
        }
        #endregion TimeZone

        #region ConvertStringToObject

        /// <summary>
        /// String to Object Convert
        /// </summary>
        /// <param name="ObjectString">Object as a string representation</param>
        /// <returns>Convert();</returns>
        public static object ConvertStringToObject(string ObjectString)
        {
            return ((object)ObjectString);
        }
        #endregion ConvertStringToObject

        #region ConvertStringsToObjects

        /// <summary>
        /// String Array to Object Array Convert
        /// </summary>
        /// <param name="ObjectStrings">Object as a string representation</param>
        /// <returns>Convert();</returns>
        public static object[] ConvertStringsToObjects(string[] ObjectStrings)
        {
            object[] StringObjects = null;
            if (ObjectStrings != null)
            {
                StringObjects = new object[ObjectStrings.Length];
                for (int i = 0; i < StringObjects.Length; i++)
                {
                    StringObjects[i] = ObjectStrings[i];
                }
            }
            return (StringObjects);
        }
        #endregion ConvertStringsToObjects

        #region ConvertObjectToString

        /// <summary>
        /// Object to String Convert
        /// </summary>
        /// <param name="StringObject">Object as a string representation</param>
        /// <returns>Convert();</returns>
        public static string ConvertObjectToString(object StringObject)
        {
            return (StringObject as string);
        }
        #endregion ConvertObjectToString

        #region ConvertObjectsToStrings

        /// <summary>
        /// Object Array to String Array Convert
        /// </summary>
        /// <param name="StringObjects">Object as a string representation</param>
        /// <returns>Convert();</returns>
        public static string[] ConvertObjectsToStrings(object[] StringObjects)
        {
            string[] ObjectStrings = null;
            if (StringObjects != null)
            {
                ObjectStrings = new string[StringObjects.Length];
                for (int i = 0; i < ObjectStrings.Length; i++)
                {
                    ObjectStrings[i] = StringObjects[i] as string;
                }
            }
            return (ObjectStrings);
        }
        #endregion ConvertObjectsToStrings

        #region ConvertStringToBoolean

        /// <summary>
        /// String to Boolean Converter
        /// </summary>
        /// <param name="BooleanString">Boolean as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static bool ConvertStringToBoolean(string BooleanString, Boolean DefaultValue, Boolean AdoptValueStrings)
        {
            Boolean result;

            if (!Boolean.TryParse(BooleanString, out result))
            {
                result = DefaultValue;
                if (AdoptValueStrings)
                {
                    Double AdoptedBoolean;
                    if (Double.TryParse(BooleanString, out AdoptedBoolean))
                    {
                        result = (AdoptedBoolean != 0) ? true : false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// String to Boolean Converter
        /// </summary>
        /// <param name="BooleanString">Boolean as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static bool ConvertStringToBoolean(string BooleanString, Boolean DefaultValue)
        {
            return ConvertStringToBoolean(BooleanString, DefaultValue, false);
        }
        #endregion ConvertStringToBoolean

        #region ConvertStringToDateTime

        /// <summary>
        /// String to DateTime Converter
        /// </summary>
        /// <param name="DateTimeString">DateTime as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static DateTime ConvertStringToDateTime(string DateTimeString, DateTime DefaultValue)
        {
            DateTime result;
            return (DateTime.TryParse(DateTimeString, out result)) ? result : DefaultValue;
        }
        #endregion ConvertStringToDateTime

        #region ConvertStringToInt32

        /// <summary>
        /// String to Int32 Converter
        /// </summary>
        /// <param name="Int32String">Int32 as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static int ConvertStringToInt32(string Int32String, Int32 DefaultValue, Boolean AdoptFloatingPointStrings)
        {
            Int32 result;

            if (!Int32.TryParse(Int32String, out result))
            {
                result = DefaultValue;
                if (AdoptFloatingPointStrings)
                {
                    Double AdoptedInt;
                    if (Double.TryParse(Int32String, out AdoptedInt))
                    {
                        result = (Int32)(Math.Truncate(AdoptedInt));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// String to Int32 Converter
        /// </summary>
        /// <param name="Int32String">Int32 as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static Int32 ConvertStringToInt32(string Int32String, Int32 DefaultValue)
        {
            return ConvertStringToInt32(Int32String, DefaultValue, false);
        }
        #endregion

        #region ConvertStringToDouble

        /// <summary>
        /// String to Double Converter
        /// </summary>
        /// <param name="DoubleString">Double as a string representation</param>
        /// <param name="DefaultValue"></param>
        /// <returns>Converted value or default on failure</returns>
        public static double ConvertStringToDouble(string DoubleString, double DefaultValue)
        {
            double result;
            return (double.TryParse(DoubleString, out result)) ? result : DefaultValue;
        }
        #endregion ConvertStringToDouble

        #region EncryptString

        /// <summary>
        /// Encrypts a byte array with a key and an IV
        /// </summary>
        /// <param name="clearText">Data to encrypt</param>
        /// <param name="Key">Key</param>
        /// <param name="IV">IV</param>
        /// <returns>Encrypted data</returns>
        private static byte[] EncryptString(byte[] clearText, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
            cs.Write(clearText, 0, clearText.Length);
            cs.Close();
            byte[] encryptedData = ms.ToArray();
            return encryptedData;
        }

        /// <summary>
        /// Encrypts a string with a password
        /// </summary>
        /// <param name="clearText">String</param>
        /// <param name="Password">Password</param>
        /// <returns>EncryptedValue</returns>
        public static string EncryptString(string clearText, string Password)
        {
            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x53, 0x41, 0x4c, 0x54, 0x5f, 0x50, 0x4c, 0x41, 0x43, 0x45, 0x48, 0x4f, 0x4c });
            byte[] encryptedData = EncryptString(clearBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Convert.ToBase64String(encryptedData);
        }

        /// <summary>
        /// Encrypts a string with a password
        /// </summary>
        /// <param name="clearText">ClearText</param>
        /// <param name="Password">Password</param>
        /// <returns>EncryptedValue</returns>
        public static string E(string clearText, string Password)
        {
            return EncryptString(clearText, Password);
        }

        #endregion EncryptString

        #region DecryptString
        /// <summary>
        /// Decrypts a byte array with a key and an IV
        /// </summary>
        /// <param name="cipherData">Data to decrypt</param>
        /// <param name="Key">Key</param>
        /// <param name="IV">IV</param>
        /// <returns>Decrypted data</returns>
        private static byte[] DecryptString(byte[] cipherData, byte[] Key, byte[] IV)
        {
            MemoryStream ms = new MemoryStream();
            Rijndael alg = Rijndael.Create();
            alg.Key = Key;
            alg.IV = IV;
            CryptoStream cs = new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
            cs.Write(cipherData, 0, cipherData.Length);
            cs.Close();
            byte[] decryptedData = ms.ToArray();
            return decryptedData;
        }

        /// <summary>
        /// Decrypts a string with a password
        /// </summary>
        /// <param name="cipherText">String</param>
        /// <param name="Password">Password</param>
        /// <returns>DecryptedValue</returns>
        public static string DecryptString(string cipherText, string Password)
        {
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(Password, new byte[] { 0x53, 0x41, 0x4c, 0x54, 0x5f, 0x50, 0x4c, 0x41, 0x43, 0x45, 0x48, 0x4f, 0x4c });
            byte[] decryptedData = DecryptString(cipherBytes, pdb.GetBytes(32), pdb.GetBytes(16));
            return Encoding.Unicode.GetString(decryptedData);
        }

        /// <summary>
        /// Decrypts a string with a password
        /// </summary>
        /// <param name="cipherText">String</param>
        /// <param name="Password">Password</param>
        /// <returns>DecryptedValue</returns>
        public static string D(string cipherText, string Password)
        {
            return DecryptString(cipherText, Password);
        }

        #endregion DecryptString

        #region Compare

        /// <summary>
        /// Function in the Class Tools to compare Arrays (must implement IComparable
        /// </summary>
        /// <typeparam name="T">The Type of the Array</typeparam>
        /// <param name="Array1">Array1</param>
        /// <param name="Array2">Array2</param>
        /// <param name="FindEquals"></param>
        /// <returns></returns>
        public static int[] CompareArrays<T>(T[] Array1, T[] Array2, bool FindEquals)
            where T : System.IComparable
        {
            Dictionary<T, Int32> Items1 = new Dictionary<T, int>(Array1.Length);
            Dictionary<T, Int32> Items2 = new Dictionary<T, int>(Array2.Length);

            for (int i = 0; i < Array1.LongLength; i++)
            {
                if (!Items1.ContainsKey(Array1[i]))
                {
                    Items1.Add(Array1[i], i);
                }
            }

            for (int i = 0; i < Array2.LongLength; i++)
            {
                if (!Items2.ContainsKey(Array2[i]))
                {
                    Items2.Add(Array2[i], i);
                }
            }

            System.Collections.ArrayList CompareIndexes = new ArrayList();

            if (FindEquals)
            {
                foreach (KeyValuePair<T, Int32> item2 in Items2)
                {
                    if (Items1.ContainsKey(item2.Key))
                        CompareIndexes.Add(Items1[item2.Key]);
                }
            }
            else
            {
                foreach (KeyValuePair<T, Int32> item1 in Items1)
                {
                    if (!Items2.ContainsKey(item1.Key))
                        CompareIndexes.Add(item1.Value);
                }
            }

            return (int[])CompareIndexes.ToArray(typeof(Int32));
        }

        /// <summary>
        /// Compare Arrays
        /// </summary>
        /// <param name="array1">the 1st array</param>
        /// <param name="array2">the 2nd array</param>
        /// <param name="findEquals">
        /// true to find all equal items, 
        /// false to find all items, that are in array1 but not in array2
        /// </param>
        /// <returns>Array of indexes of the Items</returns>
        public static int[] CompareArrays(String[] array1, String[] array2, bool findEquals)
        {
            return Tools.CompareArrays<String>(array1, array2, findEquals);
        }

        /// <summary>
        /// Compare Arrays
        /// </summary>
        /// <param name="array1">the 1st array</param>
        /// <param name="array2">the 2nd array</param>
        /// <param name="findEquals">
        /// true to find all equal items, 
        /// false to find all items, that are in array1 but not in array2
        /// </param>
        /// <returns>Array of indexes of the Items</returns>
        public static int[] CompareArrays(Int32[] array1, Int32[] array2, bool findEquals)
        {
            return Tools.CompareArrays<Int32>(array1, array2, findEquals);
        }

        /// <summary>
        /// Compare Arrays
        /// </summary>
        /// <param name="array1">the 1st array</param>
        /// <param name="array2">the 2nd array</param>
        /// <param name="findEquals">
        /// true to find all equal items, 
        /// false to find all items, that are in array1 but not in array2
        /// </param>
        /// <returns>Array of indexes of the Items</returns>
        public static int[] CompareArrays(Double[] array1, Double[] array2, bool findEquals)
        {
            return Tools.CompareArrays<Double>(array1, array2, findEquals);
        }

        /// <summary>
        /// Compare Arrays
        /// </summary>
        /// <param name="array1">the 1st array</param>
        /// <param name="array2">the 2nd array</param>
        /// <param name="findEquals">
        /// true to find all equal items, 
        /// false to find all items, that are in array1 but not in array2
        /// </param>
        /// <returns>Array of indexes of the Items</returns>
        public static int[] CompareArrays(Boolean[] array1, Boolean[] array2, bool findEquals)
        {
            return Tools.CompareArrays<Boolean>(array1, array2, findEquals);
        }
        #endregion Compare

        #region Binary Data

        #region LoadBinary
        /// <summary>
        /// Load an binary data from from an URL
        /// </summary>
        /// <param name="url">The URL where the binary data can be read</param>
        /// <param name="timeout">Request timeout</param>
        /// <param name="proxyUrl">Proxy URL if necessary, or null</param>
        /// <param name="userName">Proxy username if necessary, or null</param>
        /// <param name="domain">Proxy domain if necessary, or null</param>
        /// <param name="password">Proxy password if necessary, or null</param>
        /// <returns></returns>
        public static byte[] LoadData(string url, Int32 timeout, string proxyUrl, string userName, string domain, string password)
        {
            TimeoutWebClient client = new TimeoutWebClient();

            if (!string.IsNullOrEmpty(proxyUrl))
            {
                WebProxy proxy = new WebProxy(proxyUrl);

                NetworkCredential nwc = new NetworkCredential();

                if (!string.IsNullOrEmpty(userName))
                    nwc.UserName = userName;

                if (!string.IsNullOrEmpty(domain))
                    nwc.Domain = domain;

                if (!string.IsNullOrEmpty(password))
                    nwc.Password = password;

                proxy.Credentials = nwc;

                client.Proxy = proxy;
            }

            client.TimeOut = timeout;

            return client.DownloadData(url);
        }

        /// <summary>
        /// Load a binary data from the Web
        /// </summary>
        /// <param name="url">The URL where the binary data can be read</param>
        /// <param name="timeout">Request timeout</param>
        /// <returns>The binary data downloaded from the URL</returns>
        public static byte[] LoadData(string url, Int32 timeout)
        {
            return new TimeoutWebClient { TimeOut = timeout }.DownloadData(url);
        }
        #endregion LoadBinary

        #region LoadImage
        /// <summary>
        /// Load an image from from an URL
        /// </summary>
        /// <param name="url">The URL where the image can be read</param>
        /// <param name="timeout">Request timeout</param>
        /// <param name="proxyUrl">Proxy URL if necessary, or null</param>
        /// <param name="userName">Proxy username if necessary, or null</param>
        /// <param name="domain">Proxy domain if necessary, or null</param>
        /// <param name="password">Proxy password if necessary, or null</param>
        /// <returns></returns>
        public static Image LoadImage(string url, Int32 timeout, string proxyUrl, string userName, string domain, string password)
        {
            TimeoutWebClient client = new TimeoutWebClient();

            if (!string.IsNullOrEmpty(proxyUrl))
            {
                WebProxy proxy = new WebProxy(proxyUrl);

                NetworkCredential nwc = new NetworkCredential();

                if (!string.IsNullOrEmpty(userName))
                    nwc.UserName = userName;

                if (!string.IsNullOrEmpty(domain))
                    nwc.Domain = domain;

                if (!string.IsNullOrEmpty(password))
                    nwc.Password = password;

                proxy.Credentials = nwc;

                client.Proxy = proxy;
            }

            client.TimeOut = timeout;

            Byte[] content = client.DownloadData(url);

            WebHeaderCollection responseHeaders = client.ResponseHeaders;

            string contentType = responseHeaders[HttpResponseHeader.ContentType];

            if (contentType != null && contentType.Contains("image"))
            {
                MemoryStream mem = new MemoryStream(content);
                return Image.FromStream(mem);
            }

            return null;
        }

        /// <summary>
        /// Load an image from the Web
        /// </summary>
        /// <param name="url">The URL where the image can be read</param>
        /// <param name="timeout">Request timeout</param>
        /// <returns>The image downloaded from the URL</returns>
        public static Image LoadImage(string url, Int32 timeout)
        {
            TimeoutWebClient client = new TimeoutWebClient { TimeOut = timeout };

            Byte[] content = client.DownloadData(url);

            WebHeaderCollection responseHeaders = client.ResponseHeaders;

            string contentType = responseHeaders[HttpResponseHeader.ContentType];

            if (contentType != null && contentType.Contains("image"))
            {
                MemoryStream mem = new MemoryStream(content);
                return Image.FromStream(mem);
            }

            return null;
        }
        #endregion LoadImage

        #endregion Binary Data

        #region enum

        /// <summary>
        /// Check in a flagged enum contains other flags
        /// </summary>
        /// <param name="Instance">flagged instance of an enum</param>
        /// <param name="Flag">flag to check</param>
        /// <returns>true if flagged instance contains the flag</returns>
        public static bool EnumContains(Enum Instance, Enum Flag)
        {
            ulong Value = Convert.ToUInt64(Instance);
            ulong Mask = Convert.ToUInt64(Flag);

            return (Value & Mask) == Mask;
        }

        #endregion enum

        #region Conversions

        private static readonly DateTime StartTime1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Convert Time to ms since 1970-01-01T00:00:00.000Z
        /// </summary>
        /// <param name="Value">Time (UTC)</param>
        /// <returns>ms since 1970-01-01T00:00:00.000Z</returns>
        public static long TimeToMsSince1970(DateTime Value)
        {
            return Convert.ToInt64((Value - StartTime1970).TotalMilliseconds);
        }

        /// <summary>
        /// Convert ms since 1970-01-01T00:00:00.000Z to Time
        /// </summary>
        /// <param name="Value">ms since 1970-01-01T00:00:00.000Z</param>
        /// <returns>Time (UTC)</returns>
        public static DateTime TimeFromMsSince1970(long Value)
        {
            return StartTime1970.AddMilliseconds(Value);
        }

        private static readonly DateTime StartTime1904 = new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Convert Time to Sec since 1904-01-01T00:00:00.000
        /// </summary>
        /// <param name="Value">Time (UTC)</param>
        /// <returns>Sec since 1904-01-01T00:00:00.000</returns>
        public static double TimeToSecSince1904(this DateTime Value)
        {
            return (Value - StartTime1904).TotalSeconds;
        }

        /// <summary>
        /// Convert Sec since 1904-01-01T00:00:00.000 (UTC) to Time
        /// </summary>
        /// <param name="Value">Sec since 1904-01-01T00:00:00.000 (UTC)</param>
        /// <returns>Time (UTC)</returns>
        public static DateTime TimeFromSecSince1904(double Value)
        {
            return StartTime1904.AddSeconds(Value);
        }

        /// <summary>
        /// The default Time conversion string
        /// </summary>
        public static readonly string DateTimeToStringFormat = "yyyy-MM-ddTHH:mm:ssZ";

        /// <summary>
        /// The current culture
        /// </summary>
        public static readonly CultureInfo Culture = CultureInfo.CurrentCulture;

        /// <summary>
        /// A number format info to build floating point constants with a dot
        /// </summary>
        public static readonly NumberFormatInfo DecimalDotNumber = new NumberFormatInfo();

        public static readonly NumberFormatInfo NumberFormat = new NumberFormatInfo();

        static Tools()
        {
            DecimalDotNumber.NumberDecimalSeparator = ".";
        }

        #region Evaluation

        private static Dictionary<Type, DataTable> _TypedDataTables = new Dictionary<Type, DataTable>();

        /// <summary>
        /// Evaluate an expression agains data tables
        /// </summary>
        /// <typeparam name="T">the type of the expression result</typeparam>
        /// <param name="Expression">the expression</param>
        /// <returns>the result computed from the given expression</returns>
        public static T EvaluateExpression<T>(string Expression)
        {
            Type TypeOfT = typeof(T);

            if (!_TypedDataTables.ContainsKey(TypeOfT))
            {
                _TypedDataTables[TypeOfT] = new DataTable();
                DataColumn Col = new DataColumn("Eval", TypeOfT, string.Empty);
                _TypedDataTables[TypeOfT].Columns.Add(Col);
                _TypedDataTables[TypeOfT].Rows.Add(new object[] { 0 });
            }

            _TypedDataTables[TypeOfT].Columns["Eval"].Expression = Expression;

            return (T)(_TypedDataTables[TypeOfT].Rows[0]["Eval"]);
        }

        #endregion

        #endregion Conversions
    }
}
