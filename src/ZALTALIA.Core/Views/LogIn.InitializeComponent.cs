/*
 * Builds the log in page's visual tree from its XAML and stores its named elements in fields of
 * the partial class, so the page's other code can use them. InitializeComponent forwards to the
 * runtime loader, which first fills this page from the XAML and then looks up each element by
 * name. The lookups search the name scope that loading creates, so they must run after it. The
 * fields cover the login form, a registration frame, a help guide, a GDPR frame and an admin login
 * frame.
 */
using Utils;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;

namespace ZALTALIA.Core
{
    /// <summary>
    /// This class handles the login functionality
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LogIn : ContentPage
    {
        #region Initialisation
        /// <summary>
        /// This method loads the page's XAML and looks up the named elements of the log in page
        /// </summary>
        private void InitializeComponent() => __InitComponentRuntime();

        /// <summary>
        /// Runs once as the page is set up. Each field it assigns is set only here, so none of them
        /// should be used before this has run.
        /// </summary>
        private void __InitComponentRuntime()
        {
            // Loads the XAML tied to the LogIn type into this instance and registers its x:Name
            // values in the page's name scope, which every FindByName call below then searches.
            Xamarin.Forms.Xaml.Extensions.LoadFromXaml<LogIn>(this, typeof(LogIn));
            // Each string must match an x:Name in the XAML exactly, and the type argument must fit
            // that element's real type, because the lookup result is cast to it. Renaming either
            // side means changing this line too.
            HelpButton = Xamarin.Forms.NameScopeExtensions.FindByName<Plugin.Iconize.IconButton>((Xamarin.Forms.Element)this, "HelpButton");
            LogInGrid = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Grid>((Xamarin.Forms.Element)this, "LogInGrid");
            userNameInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "userNameInput");
            password = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "password");
            ViewPassword = Xamarin.Forms.NameScopeExtensions.FindByName<Plugin.Iconize.IconButton>((Xamarin.Forms.Element)this, "ViewPassword");
            rMeSwitch = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Switch>((Xamarin.Forms.Element)this, "rMeSwitch");
            LoginButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "LoginButton");
            ForgottenPinButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "ForgottenPinButton");
            Register = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "Register");
            AssistanceNumberLabel = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Label>((Xamarin.Forms.Element)this, "AssistanceNumberLabel");
            // Elements of the registration frame: its cancel button, the entries for the details
            // it collects, and the button that submits them.
            FullRegistrationGrid = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>((Xamarin.Forms.Element)this, "FullRegistrationGrid");
            RegistrationCancelButton = Xamarin.Forms.NameScopeExtensions.FindByName<Plugin.Iconize.IconButton>((Xamarin.Forms.Element)this, "RegistrationCancelButton");
            coShortNameInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "coShortNameInput");
            firstNameInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "firstNameInput");
            lastNameInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "lastNameInput");
            mobileNumberInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "mobileNumberInput");
            RegisterButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "RegisterButton");
            // Elements of the help guide frame: its cancel button, the list of photos and the
            // button named for patching through to support.
            HelpGuideView = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>((Xamarin.Forms.Element)this, "HelpGuideView");
            HelpCancelButton = Xamarin.Forms.NameScopeExtensions.FindByName<Plugin.Iconize.IconButton>((Xamarin.Forms.Element)this, "HelpCancelButton");
            PhotoList = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.ListView>((Xamarin.Forms.Element)this, "PhotoList");
            PatchToSupportButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "PatchToSupportButton");
            // Elements of the GDPR frame: a CustomWebView named PDFView, a signature pad from the
            // SignaturePad.Forms library, and the buttons to save the signature or cancel.
            GDPRFrame = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>((Xamarin.Forms.Element)this, "GDPRFrame");
            PDFView = Xamarin.Forms.NameScopeExtensions.FindByName<CustomWebView>((Xamarin.Forms.Element)this, "PDFView");
            PadView = Xamarin.Forms.NameScopeExtensions.FindByName<SignaturePad.Forms.SignaturePadView>((Xamarin.Forms.Element)this, "PadView");
            SaveSignButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "SaveSignButton");
            CancelButton = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Button>((Xamarin.Forms.Element)this, "CancelButton");
            // Elements of the admin login frame, whose entries are separate from userNameInput and
            // password on the main form.
            AdminLogInGrid = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Frame>((Xamarin.Forms.Element)this, "AdminLogInGrid");
            AdminInput = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "AdminInput");
            AdminPassword = Xamarin.Forms.NameScopeExtensions.FindByName<Xamarin.Forms.Entry>((Xamarin.Forms.Element)this, "AdminPassword");
        }
        #endregion
    }
}
