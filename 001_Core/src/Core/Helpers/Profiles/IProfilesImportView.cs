/*
 * View for importing profiles. It shows the profiles with a bool for each, a loading indicator,
 * and whether the import button is available.
 */
using System.Collections.Generic;

namespace Core.Helpers.Profiles {
  public interface IProfilesImportView {
    void ShowProfiles(Dictionary<Profile, bool> profiles);
    void SetLoadingIndicatorVisiblity(bool isVisible);
    void SetImportButtonAvailability(bool isAvailable);
  }
}
