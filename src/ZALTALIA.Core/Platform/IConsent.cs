/*
 * Declares a platform service whose awaitable call asks the user for location consent.
 */
using System.Threading.Tasks;

namespace ZALTALIA.Core
{
    public interface ILocationConsent
    {
        Task GetLocationConsent();
    }
}
