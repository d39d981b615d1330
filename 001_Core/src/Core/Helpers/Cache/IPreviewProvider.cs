/*
 * Requests a server's preview asynchronously and returns that server's current preview as an
 * ImageSource.
 */
using System.Threading.Tasks;
using Core.Helpers.Storage;
using Xamarin.Forms;

namespace Core.Helpers.Cache {
  public interface IPreviewProvider {
    Task RequestPreviewAsync(IServer server);
    ImageSource GetServerPreview(IServer server);
  }
}
