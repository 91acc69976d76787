// Stands in for EmailValidation: only the namespace is imported by the app.
namespace EmailValidation
{
    public static class EmailValidator { }
}
