/*
 * Extends WebView with a two-way bindable Uri string, a single callback slot and static helpers
 * for HTML pages embedded in the assembly. RegisterAction stores the callback, InvokeAction passes
 * data to it and Cleanup empties the slot. GetLocalHTML reads a resource by file name;
 * ErrorHTMLPage fills the error template from it with one of three messages and points its retry
 * call at a given URL.
 */
using System;
using System.IO;
using System.Reflection;
using Xamarin.Forms;

namespace Pelvoza
{
    public class TaxiWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create(
                propertyName: "Uri",
                returnType: typeof(string),
                declaringType: typeof(TaxiWebView),
                defaultValue: default(string),
                defaultBindingMode: BindingMode.TwoWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        /// <summary>
        /// Holds one callback; RegisterAction replaces any earlier one rather than adding to it.
        /// </summary>
        private Action<string> action;
        public void RegisterAction(Action<string> callback)
        {
            action = callback;
        }

        public void Cleanup()
        {
            action = null;
        }

        public void InvokeAction(string data)
        {
            // Does nothing when no callback is registered, for example after Cleanup, or when data
            // is null.
            if (action == null || data == null) 
                return;

            Console.WriteLine("WebView InvokeAction: " + data);
            action.Invoke(data);
        }

        public static string GetLocalHTML(string htmlFileName)
        {
            var assembly = Assembly.GetExecutingAssembly();

            // Resource names are "PelvoZa." followed by the file name, so "ErrorHTML.txt" is
            // looked up as "PelvoZa.ErrorHTML.txt"; a missing resource yields null.
            using (var fileStream = assembly.GetManifestResourceStream("PelvoZa." + htmlFileName))
            {
                if (fileStream == null) return null;

                using (var reader = new StreamReader(fileStream))
                {
                    var result = reader.ReadToEnd();
                    reader.Close();
                    fileStream.Close();
                    return result;
                }
            }
        }

        public void LoadHTML(string html)
        {
            Source = new HtmlWebViewSource { Html = html };
        }

        /// <summary>
        /// The three messages carry &lt;br/&gt; breaks because they are pasted into HTML;
        /// CustomError has a {0} slot for the detail text.
        /// </summary>
        const string InternetError =
            "На вашем устройстве проблемы с интернет-подключением к серверу seldalix.<br/>" +
            "Устраните их и попробуйте снова.<br/>";

        const string ServerError =
            "Произошла ошибка при обработке запроса на сервере.<br/>" +
            "Мы в курсе проблемы и занимаемся ее решением.<br/>" +
            "Попробуйте подключиться через некоторое время.<br/>";

        const string CustomError =
            "Необработанная ошибка.<br/>" +
            "Попробуйте принудительно завершить приложение и открыть заново.<br/>" +
            "Если ошибка остается, то обратитесь в поддержку.<br/>" +
            "Сведения об ошибке:<br/>{0}<br/>";

        public static string ErrorHTMLPage(string url, bool serverError, string customError = "")
        {
            var html = GetLocalHTML("ErrorHTML.txt");
            if (html != null)
            {
                // A non-empty customError wins over serverError; otherwise serverError picks the
                // server message and false picks the connection message, e.g. customError
                // "Timeout" puts "Timeout" into the {0} slot.
                if (customError != "")
                {
                    html = html.Replace("@error", string.Format(CustomError, customError));
                }
                else if (serverError)
                {
                    html = html.Replace("@error", ServerError);
                }
                else
                {
                    html = html.Replace("@error", InternetError);
                }

                // Each "window.open()" in the template is rewritten to open the given URL in the
                // same frame.
                return html.Replace("window.open()", "window.open('" + url + "', '_self')");
            }

            // An empty string, not null, is returned when the template resource is missing.
            return "";
        }

    }
}
