/*
 * Creates a native multipicture view for a server, given the id of the last shown view.
 */
using System;
using Core.Helpers.Storage;

namespace Core.Helpers.NativeMultipictureCompatibility {
  public interface IMultipictureViewFactory {
    IMultipictureNativeView CreateMultipictureView(IServer server, Guid lastShowViewId);
  }
}
