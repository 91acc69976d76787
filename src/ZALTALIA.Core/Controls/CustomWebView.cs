using Xamarin.Forms;

namespace ZALTALIA.Core
{
    /// <summary>
    /// A web view that shows the PDF file or page at Uri (the platform renderer loads it)
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(CustomWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
