/*
 * Loads an image asynchronously from a URL using server connection parameters, and returns it
 * wrapped.
 */
using System.Threading.Tasks;
using Core.Helpers.Cache;
using Core.Helpers.ConnectionParameters;

namespace Core.Helpers.ScrollableMultipicture {
  public interface IImageLoader<TImage> {
    Task<IImageWrapper<TImage>> LoadImageAsync(string url, ServerConnectionParams connectionParams);
  }
}
