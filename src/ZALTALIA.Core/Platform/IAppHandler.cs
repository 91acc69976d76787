/*
 * Declares a platform hook that launches an app from a URI string and returns a boolean result
 * asynchronously.
 */
using System.Threading.Tasks;

namespace ZALTALIA.Core.Platform
{
    public interface IAppHandler
    {
        Task<bool> LaunchApp(string uri);
    }
}
