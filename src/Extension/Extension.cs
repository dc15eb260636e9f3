/*
 * General-purpose extension methods used across the app: copying properties between objects by
 * reflection, adding fixed tracking query parameters to URLs, reading an enum's Description text,
 * finding a list index by predicate, building the notification analytics properties, checking
 * strings for blank content, unwrapping nested exceptions, and comparing a location's filter flags
 * with a filter list. The methods share no state. IsAddedWithFilters relies on GetAppliedFilters
 * to turn a LocationModel's boolean flags into a LocationFilter list before it compares.
 */
using NotificationCenter.Infrastructure.Models;
using PelvaTec.App.Models;
using PelvaTec.Entity.Models;
using PelvaTec.Service;
using PelvaTec.Service.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace PelvaTec.App.Extension
{
    public static class Extension
    {
        /// <summary>
        /// Copies each readable public property of source onto the destination property with the
        /// same name. A property is copied only when the destination has a non-private, non-static
        /// setter whose type accepts the source type; every other destination property is left
        /// unchanged. Throws when either object is null.
        /// </summary>
        public static void CopyProperties(this Object source, Object destination)
        {
            if (source == null || destination == null)
                throw new Exception("Source or/and Destination Objects are null");

            Type typeDest = destination.GetType();
            Type typeSrc = source.GetType();

            var sourceProperties = typeSrc.GetProperties();
            foreach (var srcProp in sourceProperties)
            {
                if (!srcProp.CanRead)
                    continue;

                var targetProperty = typeDest.GetProperty(srcProp.Name);

                if (targetProperty == null)
                    continue;

                if (!targetProperty.CanWrite)
                    continue;

                if (targetProperty.GetSetMethod(true) != null && targetProperty.GetSetMethod(true).IsPrivate)
                    continue;

                if ((targetProperty.GetSetMethod(true).Attributes & MethodAttributes.Static) != 0)
                    continue;

                // Assignability is checked from the destination type to the source type. An int
                // source can fill an object target, but a long source never fills an int target.
                if (!targetProperty.PropertyType.IsAssignableFrom(srcProp.PropertyType))
                    continue;

                targetProperty.SetValue(destination, srcProp.GetValue(source, null), null);
            }

        }
        /// <summary>
        /// Chooses the joiner by whether a query is already present, then appends the version,
        /// platform and campaign parameters. For example, 'page' becomes 'page?version=...' and
        /// 'page?a=1' becomes 'page?a=1&amp;version=...'.
        /// </summary>
        public static string ToDefaultUrlValues(this string source)
        {
            if (source.Contains("?"))
            {
                source += "&";
            }
            else
            {
                source += "?";
            }

            source += "version=" + Common.ProductVersion + "&platform=windows" + "&utm_medium=apps" + "&utm_source=windows" + "&utm_campaign=" + Common.ProductVersion;

            return source;
        }
        /// <summary>
        /// Looks up the enum member's field and returns the Description of its first
        /// DescriptionAttribute. If the field has no such attribute, it returns the member name.
        /// </summary>
        public static string GetEnumDescription(this System.Enum enumValue)
        {
            var field = enumValue.GetType().GetField(enumValue.ToString());
            var attributes = (DescriptionAttribute[])field.GetCustomAttributes(typeof(DescriptionAttribute), false);

            return (attributes.Length == 0 ? enumValue.ToString() : attributes[0].Description);
        }


        public static int Index<T>(this IList<T> list, Func<T, bool> predicate)
        {
            int index = -1;

            if (list != null)
            {
                T item = list.FirstOrDefault(predicate);

                // FirstOrDefault yields default(T) when nothing matches, so the predicate is
                // checked again. For a list [3, 5] and x == 7, the item is 0, the check fails and
                // -1 is returned.
                if (item != null && predicate(item))
                {
                    index = list.IndexOf(item);
                }
            }

            return index;
        }

        /// <summary>
        /// Extension to create properties to be sent to mixpanel for Notification
        /// </summary>
        public static Dictionary<string, object> GetMixpanelPropertiesForNotification(this NotificationDTO? notification)
        {
            // A null notification, or any missing part, gives null for those keys, while type,
            // category and origin are always fixed literals. Only the En text of each title and
            // body is sent.
            var dict = new MixpanelProperties().MixPanelPropertiesDictionary;
            dict.Add("title", notification?.Title?.En);
            dict.Add("body", notification?.Description?.En);
            dict.Add("type", "temporary");
            dict.Add("category", "in-app");
            dict.Add("cta_primary_title", notification?.CtaPrimary?.Title?.En);
            dict.Add("cta_primary_action", notification?.CtaPrimary?.Action);
            dict.Add("cta_primary_destination", notification?.CtaPrimary?.Destination);
            dict.Add("cta_secondary_title", notification?.CtaSecondary?.Title?.En);
            dict.Add("cta_secondary_action", notification?.CtaSecondary?.Action);
            dict.Add("cta_secondary_destination", notification?.CtaSecondary?.Destination);
            dict.Add("origin", "firestore");
            return dict;
        }

        #region Error Handling Methods

        internal static bool IsStingNullorEmpty(this string str)
        {
            // Returns true for null, empty or whitespace-only strings such as "  ".
            if (string.IsNullOrEmpty(str) || string.IsNullOrWhiteSpace(str))
            {
                return true;
            }
            return false;
        }

        internal static bool IsStingNotNullorEmpty(this string str)
        {
            if (!string.IsNullOrEmpty(str) && !string.IsNullOrWhiteSpace(str))
            {
                return true;
            }
            return false;
        }
        internal static string GetInnerMostMessage(this Exception exception)
        {
            // Walks down the InnerException chain to the deepest exception. A null exception
            // returns null instead of throwing.
            while (exception?.InnerException != null)
            {
                exception = exception.InnerException;
            }

            return exception?.Message;
        }

        #endregion
        
        internal static bool IsAddedWithFilters(this LocationModel location, List<LocationFilter> filtersToMatch)
        {
            var appliedFilters = location.GetAppliedFilters();
            // Both lists are sorted in place, so the caller's filtersToMatch is reordered. After
            // sorting, the result is true only when the two lists hold the same filters with the
            // same counts.
            appliedFilters.Sort();
            filtersToMatch.Sort();

            return appliedFilters.SequenceEqual(filtersToMatch) && filtersToMatch.SequenceEqual(appliedFilters);
        }

        internal static List<LocationFilter> GetAppliedFilters(this LocationModel location)
        {
            var appliedFilters = new List<LocationFilter>();
            // Each flag adds its filter only when it equals true. Filters are appended in Qr, Obf,
            // P2p, Tor, Virtual order before any sorting by the caller.
            if (location.AddedWithQRFilter == true)
            {
                appliedFilters.Add(LocationFilter.Qr);
            }
            if (location.AddedWithObfFilter == true)
            {
                appliedFilters.Add(LocationFilter.Obf);
            }
            if (location.AddedWithP2pFilter == true)
            {
                appliedFilters.Add(LocationFilter.P2p);
            }
            if (location.AddedWithTorFilter == true)
            {
                appliedFilters.Add(LocationFilter.Tor);
            }
            if (location.AddedWithVirtualFilter == true)
            {
                appliedFilters.Add(LocationFilter.Virtual);
            }

            return appliedFilters;
        }
    }
}
