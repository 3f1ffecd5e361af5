/*
 * Async predicate that decides whether a device file path is accepted.
 */
using System.Threading.Tasks;

namespace Ralmetra.Kindle.UsbCommon
{
  public interface IFileFilter
  {
    Task<bool> AcceptAsync(string fullPath);
  }
}
