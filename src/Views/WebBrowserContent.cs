/*
 * Attached Html and Url properties let XAML bind a WebBrowser's content to a view model. Setting
 * either property on a WebBrowser runs its change handler, which either navigates to an address or
 * loads a string of HTML. Neither property reads the browser back, so the bound value is the only
 * record of what was asked for. On an element that is not a WebBrowser, the value is stored and
 * has no other effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelvaTec.App.Views
{
    /// <summary>
    /// Lets a view bind a WebBrowser to a view model's page address (Url) or HTML document
    /// (Html); the WebBrowser's own content cannot be bound.
    /// </summary>
    public static class WebBrowserContent
    {
        private const string EmptyPage = "<html></html>";

        /// <summary>
        /// The callback runs only when the value changes, so assigning the same HTML or address
        /// again does not reload the page.
        /// </summary>
        public static readonly DependencyProperty HtmlProperty = DependencyProperty.RegisterAttached(
            "Html", typeof(string), typeof(WebBrowserContent), new PropertyMetadata(null, OnHtmlChanged));

        public static readonly DependencyProperty UrlProperty = DependencyProperty.RegisterAttached(
            "Url", typeof(string), typeof(WebBrowserContent), new PropertyMetadata(null, OnUrlChanged));

        public static string GetHtml(DependencyObject element)
        {
            return (string)element.GetValue(HtmlProperty);
        }

        public static void SetHtml(DependencyObject element, string value)
        {
            element.SetValue(HtmlProperty, value);
        }

        public static string GetUrl(DependencyObject element)
        {
            return (string)element.GetValue(UrlProperty);
        }

        public static void SetUrl(DependencyObject element, string value)
        {
            element.SetValue(UrlProperty, value);
        }

        private static void OnHtmlChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is WebBrowser browser)
            {
                // NavigateToString refuses null and empty text.
                var html = e.NewValue as string;
                browser.NavigateToString(string.IsNullOrEmpty(html) ? EmptyPage : html);
            }
        }

        private static void OnUrlChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            if (element is WebBrowser browser)
            {
                // An empty or malformed address shows an empty page.
                if (Uri.TryCreate(e.NewValue as string, UriKind.Absolute, out var address))
                {
                    browser.Navigate(address);
                }
                else
                {
                    browser.NavigateToString(EmptyPage);
                }
            }
        }
    }
}
