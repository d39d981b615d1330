/*
 * Decides which notifications pass based on the camera (SubjectId) each one is about, and builds
 * the checkbox tree the user edits to change that choice. The dictionary maps each known camera id
 * to whether it is shown, and it is the only state shared by the members. Initialize fills it with
 * every camera as shown. ActualizeFilter and AddNewItemToFilter keep it in step with the current
 * notifications. GetFilterTree exposes the flags as nodes, and SetNewFilter copies the edited
 * checkboxes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;

namespace Core.Helpers.GUI.Notifications
{
    internal class NotificationFilterByCamera : ITreeFilter<INotificationMessage>
    {
        /// <summary>
        /// Camera id to shown flag; a camera missing from the map is not filtered at all.
        /// </summary>
        private readonly Dictionary<Guid, bool> _filteredCameras = new Dictionary<Guid, bool>();

        public bool IsMatch(INotificationMessage item)
        {
            // An id that was never registered passes, so notifications for new cameras stay
            // visible until the filter learns about them.
            return !_filteredCameras.ContainsKey(item.SubjectId) || _filteredCameras[item.SubjectId];
        }

        public void Initialize(IEnumerable<INotificationMessage> items)
        {
            // Every earlier choice is dropped, and each distinct camera starts checked.
            _filteredCameras.Clear();
            foreach (var notificationVM in items)
            {
                if (!_filteredCameras.ContainsKey(notificationVM.SubjectId))
                {
                    _filteredCameras.Add(notificationVM.SubjectId, true);
                }
            }
        }

        public void ActualizeFilter(IEnumerable<INotificationMessage> items)
        {
            // Stale ids are collected first and removed afterwards, because removing entries while
            // enumerating the dictionary would break the loop.
            var camerasToRemove = new List<Guid>();
            foreach (var filteredCamera in _filteredCameras)
            {
                // For each camera this scans all items, so the cost grows with cameras times
                // notifications.
                if (items.All(a => a.SubjectId != filteredCamera.Key))
                {
                    camerasToRemove.Add(filteredCamera.Key);
                }
            }

            foreach (var cameraToRemove in camerasToRemove)
            {
                _filteredCameras.Remove(cameraToRemove);
            }
        }

        public void AddNewItemToFilter(INotificationMessage entity)
        {
            // A camera that is already known keeps its current flag; only unseen ids are added, as
            // shown.
            if (!_filteredCameras.ContainsKey(entity.SubjectId))
            {
                _filteredCameras.Add(entity.SubjectId, true);
            }
        }

        public void ResetFilter()
        {
            // ToList takes a snapshot so entries can be overwritten while looping.
            foreach (var filteredCamera in _filteredCameras.ToList())
            {
                _filteredCameras[filteredCamera.Key] = true;
            }
        }

        public bool IsFilterActive()
        {
            return _filteredCameras.Any(a => a.Value == false);
        }

        public string GetFilterText()
        {
            // With nothing unchecked the text reads as "all". Otherwise it gives the checked
            // count, for example 3 cameras with 1 unchecked gives the prefix followed by 2.
            var filterText = LocalizationResource.FilterSelected + LocalizationResource.FilterAllSelected;
            if (_filteredCameras.Any(a => a.Value == false))
            {
                filterText = $"{LocalizationResource.FilterSelected}{_filteredCameras.Count(a => a.Value == true)}";
            }

            return filterText;
        }

        public List<TreeNodeVm> GetFilterTree(IEnumerable<INotificationMessage> items)
        {
            // Distinct keeps first-seen order, so servers appear in the order their first
            // notification arrives.
            var allSystems = items.Select(a => a.SenderId).Distinct();
            var nodeVms = new List<TreeNodeVm>();
            var camerasTreeHeader = new NotificationFilterNodeVm(Guid.Empty, LocalizationResource.FilterCamerasHeader, isChecked: false, level: 0, parent: null) { IsParentNode = true, IsExpanded = true, IsExpandable = true };
            nodeVms.Add(camerasTreeHeader);

            foreach (var system in allSystems)
            {
                // The first notification for a sender supplies the display name for that server's
                // node.
                var notification = items.FirstOrDefault(a => a.SenderId == system);
                if (notification != null)
                {
                    var serverNode = new NotificationFilterNodeVm(system, notification.SenderName, isChecked: false, level: 1, parent: camerasTreeHeader) { IsParentNode = true, IsExpandable = true, IsExpanded = true };
                    nodeVms.Add(serverNode);
                    camerasTreeHeader.ChildNodes.Add(serverNode);

                    foreach (var filteredCamera in _filteredCameras)
                    {
                        // A camera is placed under the sender of the first notification that
                        // mentions it. Cameras in the map with no current notification get no
                        // node.
                        var camera = items.FirstOrDefault(a => a.SubjectId == filteredCamera.Key);
                        if (camera != null && camera.SenderId == system)
                        {
                            var camNode = new NotificationFilterNodeVm(filteredCamera.Key, camera.SubjectName, filteredCamera.Value, level: 2, parent: serverNode)
                            {
                                IsChecked = filteredCamera.Value
                            };
                            nodeVms.Add(camNode);
                            serverNode.ChildNodes.Add(camNode);
                        }
                    }
                }
            }

            return nodeVms;
        }

        public void SetNewFilter(IEnumerable<TreeNodeVm> newFilter)
        {
            foreach (var filteredCameraVm in newFilter.ToList())
            {
                // Only leaf camera nodes carry a choice; the header and server nodes are skipped.
                if (!filteredCameraVm.IsParentNode)
                {
                    var camVm = (NotificationFilterNodeVm)filteredCameraVm;
                    if (_filteredCameras.ContainsKey(camVm.Id))
                    {
                        // A null IsChecked becomes false, which hides that camera. Ids the map no
                        // longer holds are ignored.
                        _filteredCameras[camVm.Id] = filteredCameraVm.IsChecked.GetValueOrDefault();
                    }
                }
            }
        }
    }
}
