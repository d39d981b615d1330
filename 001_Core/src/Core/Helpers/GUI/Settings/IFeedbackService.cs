/*
 * Sends an email to technical support asynchronously and opens the app rating.
 */
using System.Threading.Tasks;

namespace Core.Helpers.GUI.Settings {
  public interface IFeedbackService {
    Task SendEmailToTechnicalSupportAsync();
    void RateApp();
  }
}
