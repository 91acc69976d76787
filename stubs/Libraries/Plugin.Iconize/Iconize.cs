// Stands in for Plugin.Iconize: icon controls whose Text is an icon key ("md-menu"); headless, the key is the text shown.
namespace Plugin.Iconize
{
    public class IconButton : Xamarin.Forms.Button { }

    public class IconLabel : Xamarin.Forms.Label { }
}

namespace Plugin.Iconize.Fonts
{
    /// <summary>
    /// Two keys only; the real class holds many more.
    /// </summary>
    public static class MaterialDesignIcons
    {
        public const string Menu = "md-menu";
        public const string Account = "md-account";
    }
}
