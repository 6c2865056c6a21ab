/*
 * Keeps application settings in config.json under Util.MdaFolderPath behind a single lazily
 * created instance. On first access, a missing file is generated from the private properties One
 * to Seven, and then the file is parsed into _jObject. The public properties read stored short
 * codes from it and turn them into site addresses or environment names through the fixed
 * dictionaries. Only CurrentLangue can be changed, and Save writes the whole _jObject back.
 */
using mdaTool.pop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace mdaTool
{
    /// <summary>
    /// 讀寫文字檔
    /// </summary>
    class ConfigSetting
    {
        private const string _jsonFileName = "config.json";
        /// <summary>
        /// The folder path is joined to the file name with no separator added, so it must end with
        /// one.
        /// </summary>
        private readonly string _path = $"{Util.MdaFolderPath}{_jsonFileName}";
        JObject _jObject;

        static ConfigSetting _defaultInstance;

        #region Config初始值
        private readonly Dictionary<string, string> _downLoadSite = new Dictionary<string, string>()
        {
            { "T" , "http://vodtest.example/minisite/public/" },
            { "S" , "https://staging.example/minisite/public/" },
            { "P" , "https://dsdownload.example/" }
        };

        private readonly Dictionary<string, string> _keyValuePairs = new Dictionary<string, string>()
        {
            { "S" , "http://staging.example/tvservice_api/api/response.php" },
            { "P" , "http://vod.example/tvservice_api/api/response.php" }
        };

        private readonly Dictionary<string, string> _dmsEnvDict = new Dictionary<string, string>()
        {
            { "T" , "dms-test" },
            { "S" , "dms-stage" },
            { "P" , "dms" }
        };

        #endregion

        /// <summary>
        /// Maps each public setting name to the JSON key it is stored under. Each key must also be
        /// the name of a private property giving its default, because CreateInitJsonFile matches
        /// them by name.
        /// </summary>
        private readonly Dictionary<string, string> ConfigMapper = new Dictionary<string, string>()
        {
            { "DownLoadSite", "One"},
            { "SupportLanages", "Two" },
            { "JsonUpdate", "Three" },
            { "SofewareUpdate", "Four" },
            { "CurrentLangue", "Five" },
            { "BackDoor", "Six"},
            { "DmsAgentSetting", "Seven"}
        };

        //設定檔為彈性的只要做個初始化設定檔
        private void CreateInitJsonFile()
        {
            PropertyInfo[] props = typeof(ConfigSetting).GetProperties(BindingFlags.Instance | BindingFlags.NonPublic);
            // Join keeps only mapper entries whose value matches a non-public instance property
            // name, producing pairs such as "One" with "P". GetValue is called on
            // _defaultInstance, which Default assigns before calling this method.
            var leftJoin = ConfigMapper.Join(props, key => key.Value.ToString(), property => property.Name, (k, p) => new { Key = k.Value, prop = p.GetValue(_defaultInstance) });

            var dic = new Dictionary<string, object>();
            foreach (var item in leftJoin)
            {
                dic.Add(item.Key, item.prop);
            }

            using (StreamWriter sw = new StreamWriter(_path) { AutoFlush = true })
            {
                string json = JsonConvert.SerializeObject(dic, Formatting.Indented);
                sw.WriteLine(json);
            }
        }

        private ConfigSetting()
        {
        }

        public static ConfigSetting Default
        {
            get
            {
                // The file is created only when absent. An existing file is read as is, so
                // settings missing from it are not added, and each getter then fails or falls back
                // in its own way.
                if (_defaultInstance == null)
                {
                    _defaultInstance = new ConfigSetting();
                    if (!File.Exists(_defaultInstance._path))
                    {
                        _defaultInstance.CreateInitJsonFile();
                    }

                    using (StreamReader reader = new StreamReader(_defaultInstance._path))
                    {
                        string json = reader.ReadToEnd();
                        _defaultInstance._jObject = JObject.Parse(json);
                    }
                }

                return _defaultInstance;
            }
        }

        /// <summary>
        /// Overwrites the file with the full current _jObject, including any change made through
        /// the CurrentLangue setter, which otherwise lives only in memory.
        /// </summary>
        public void Save()
        {
            using (StreamWriter sw = new StreamWriter(_path) { AutoFlush = true })
            {
                string json = JsonConvert.SerializeObject(_jObject, Formatting.Indented);
                sw.WriteLine(json);
            }
        }

        #region 載入Config檔
        /*
        命名魔鬼規格 : 
            1.key => key為config.json檔的變數欄位名稱
            2.變數欄位(大寫A-Z)也必須要是跟ConfigMapper的value欄位需要一致
        */
        private string One => "P";//測試機 T 富利 S Production(正式)P
        public string DownLoadSite
        {
            get
            {
                var key = ConfigMapper["DownLoadSite"];
                var value = _jObject[key].ToString();

                // The stored code must be T, S or P; any other code throws KeyNotFoundException,
                // and a missing "One" key throws NullReferenceException at ToString.
                return _downLoadSite[value];
            }
        }


        //支援語系
        private List<Languages> Two => new List<Languages>() {
                    new Languages(){DisplayName="English",LangCultureName="en" },
                    new Languages(){DisplayName="中文(臺灣)",LangCultureName="zh-TW" },
                    new Languages(){DisplayName="中文(中國)",LangCultureName="zh-CN" },
                    new Languages(){DisplayName="dansk",LangCultureName="da" },
                    new Languages(){DisplayName="Deutsch",LangCultureName="de" },
                    new Languages(){DisplayName="Ελληνικά",LangCultureName="el" },
                    new Languages(){DisplayName="Español",LangCultureName="es" },
                    new Languages(){DisplayName="suomalainen",LangCultureName="fi" },
                    new Languages(){DisplayName="Le français",LangCultureName="fr" },
                    new Languages(){DisplayName="italiano",LangCultureName="it" },
                    new Languages(){DisplayName="日本語",LangCultureName="ja" },
                    new Languages(){DisplayName="한국어",LangCultureName="ko" },
                    new Languages(){DisplayName="Nederlands",LangCultureName="nl" },
                    new Languages(){DisplayName="norsk",LangCultureName="nn" },
                    new Languages(){DisplayName="Polski",LangCultureName="pl" },
                    new Languages(){DisplayName="Português",LangCultureName="pt" },
                    new Languages(){DisplayName="românesc",LangCultureName="ro" },
                    new Languages(){DisplayName="русский",LangCultureName="ru" },
                    new Languages(){DisplayName="svenska",LangCultureName="sv" },
                    new Languages(){DisplayName="ไทย",LangCultureName="th" },
                    new Languages(){DisplayName="Türk",LangCultureName="tr" }
        };
        public List<Languages> SupportLanages
        {
            get
            {
                var key = ConfigMapper["SupportLanages"];
                // The stored array is deserialized again on every access, so each call returns a
                // new list.
                return JsonConvert.DeserializeObject<List<Languages>>(_jObject[key].ToString());
            }
        }

        //Json更新站
        private string Three => "P";
        public string JsonUpdate
        {
            get
            {
                var key = ConfigMapper["JsonUpdate"];
                var value = _jObject[key].ToString();
                // _keyValuePairs has only S and P, so the code T, valid for DownLoadSite, throws
                // KeyNotFoundException here and in SofewareUpdate.
                return _keyValuePairs[value];
            }
        }

        //APP更新站
        private string Four => "P";
        public string SofewareUpdate
        {
            get
            {
                var key = ConfigMapper["SofewareUpdate"];
                var value = _jObject[key].ToString();
                return _keyValuePairs[value];
            }
        }

        //紀錄目前語系
        private string Five
        {
            get
            {
                var culture = System.Globalization.CultureInfo.InstalledUICulture;
                var sysCultureName = culture.Name;

                // Matching is exact, so "zh-TW" is kept while "en-US" or "fr-FR" falls back to
                // "en". This value is only written when the file is first created.
                return Two.FirstOrDefault(item => item.LangCultureName == sysCultureName)?.LangCultureName
                       ?? "en";//預設為英文
            }
        }

        public string CurrentLangue
        {
            get
            {
                var key = ConfigMapper["CurrentLangue"];
                return _jObject[key].ToString();
            }
            set
            {
                var key = ConfigMapper["CurrentLangue"];
                _jObject[key] = value;
            }
        }

        //後門
        private string Six => "false";
        public bool BackDoor
        {
            get
            {
                var key = ConfigMapper["BackDoor"];
                // The null-conditional Property lookup makes a missing key give false instead of
                // throwing. The default written for this key is "false", so a newly created file
                // never enables it.
                var value = _jObject.Property(key)?.Value.ToString();
                return value == "<BACKDOOR_PASSPHRASE>";
            }
        }

        //Dms Agent
        private string Seven => "P";
        public string DmsAgentSetting
        {
            get
            {
                var key = ConfigMapper["DmsAgentSetting"];
                var value = _jObject.Property(key)?.Value.ToString();
                // A missing key falls back to P, which DmsAgentEnvSetting maps to dms. A stored
                // code outside T, S and P makes that lookup throw KeyNotFoundException.
                return value ?? "P";
            }
        }
        public string DmsAgentEnvSetting => _dmsEnvDict[DmsAgentSetting];
        #endregion
    }
}
