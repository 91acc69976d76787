// The usings every file of the app expects: Utils is the class that holds the models, reached by their own names;
// Application and Page are Xamarin.Forms' where Utils has a model of the same name.
global using static ZALTALIA.Core.Utils;
global using Application = Xamarin.Forms.Application;
global using Page = Xamarin.Forms.Page;

// `using Utils;` in the views names the models' class as a namespace: an empty one lets those lines stand.
namespace Utils { }
