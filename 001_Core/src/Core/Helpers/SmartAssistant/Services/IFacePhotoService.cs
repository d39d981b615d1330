/*
 * Gets a face photo asynchronously as a PhotoResult.
 */
using System.Threading.Tasks;

namespace Core.Helpers.SmartAssistant.Services {
  public interface IFacePhotoService {
    Task<PhotoResult> GetFacePhotoAsync();
  }
}
