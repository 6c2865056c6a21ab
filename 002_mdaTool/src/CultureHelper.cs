/*
 * Looks up localized strings from the Properties.Resources class by property name and switches the
 * current culture. It also lets objects register callbacks that RefreshAllProp runs after a
 * culture change. Translation failures are logged and answered with an empty string rather than
 * thrown.
 */
using mdaTool.pop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Threading;
using System.Windows;
using System.Windows.Data;

namespace mdaTool
{
    public static class CultureHelper
    {
        private static readonly Properties.Resources _resources = new Properties.Resources();
        private static readonly IEnumerable<string> _resourcePropertyNames =
            _resources.GetType().GetProperties().Select(prop => prop.Name);
        static Dictionary<object, Action> _langSubscribers = new Dictionary<object, Action>();
        static CultureInfo _cultureInfo;


        public static string Translate(this string key)//Error都不丟出
        {
            if (key == null || key.Equals(string.Empty))
            {
                Util.Log("Translate Error - key" + key + " is null or empty");
                return "";
            }
            // The key must be the exact name of a public static property of Resources; a key with
            // no such property gives null and the empty-string result.
            string t = _resources.GetType().GetProperty(key)?.GetValue(null).ToString();
            if (t == null)
            {
                Util.Log("no value to match the key " + key + " ");
                return "";
            }
            return t;
        }

        public static void TranslateItem<T>(T instance, string key, Action<T, string> translateAction)
        {
            if(instance is null || key is null || key.Equals(string.Empty))
            {
                Util.Log($"Translate Error - item{instance} or key{key} is null or empty");
                return;
            }
            translateAction(instance, key);
        }

        public static string TranslateToKey(this string value)
        {

            // Supported cultures are searched in config order, and the resource names within each,
            // so the first match wins; with the default list, English is checked first. Returns ""
            // when no culture has the value.
            var supportLang = ConfigSetting.Default.SupportLanages.Select(item => item.LangCultureName);
            ResourceManager _rm = (ResourceManager)_resources.GetType().GetProperty("ResourceManager").GetValue(null);
            foreach (var item in supportLang)
            {
                CultureInfo culture = new CultureInfo(item);
                foreach (var key in _resourcePropertyNames)
                {
                    if (_rm.GetString(key, culture) == value)
                    {
                        return key;
                    }
                }
            }

            return "";
        }

        public static void CultureSubscribe(object subscriber, Action iNotifyPropAction)
        {
            // Dictionary.Add throws ArgumentException if the same subscriber registers twice;
            // unsubscribing an object that never registered does nothing.
            _langSubscribers.Add(subscriber, iNotifyPropAction);
        }
        public static void CultureUnSubscribe(object subscriber)
        {
            _langSubscribers.Remove(subscriber);
        }
        public static void SetCulture(string culture)
        {
            // An unknown culture name throws CultureNotFoundException. Only the calling thread's
            // cultures change here, and setting Resources.Culture makes later lookups use the new
            // culture.
            _cultureInfo = new CultureInfo(culture);
            Properties.Resources.Culture = _cultureInfo;
            Thread.CurrentThread.CurrentCulture =
            Thread.CurrentThread.CurrentUICulture = _cultureInfo;
        }
        public static string GetCultureName()
        {
            // Throws NullReferenceException if SetCulture has not run yet.
            return _cultureInfo.Name;
        }
        public static object GetResource()
        {
            return _resources;
        }
        public static void RefreshAllProp()
        {
            // A callback that subscribes or unsubscribes during this loop changes the dictionary
            // mid-enumeration and throws InvalidOperationException. After the callbacks run, the
            // DataSourceProvider stored as the application resource "resource" is refreshed, and
            // FindResource throws if no such resource exists.
            foreach (var action in _langSubscribers.Values)
            {
                action();//Delegate對應Method觸發刷新
            }
            ((DataSourceProvider)Application.Current?.FindResource("resource"))?.Refresh();
        }
    }
}
