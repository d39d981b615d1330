/*
 * Works like the camera filter but is keyed by the sending system (SenderId). It keeps one shown
 * flag per system and draws a two-level tree of a header plus one checkbox per system. The same
 * call order applies: Initialize seeds every system as shown, ActualizeFilter drops systems with
 * no remaining notifications, and SetNewFilter reads the edited checkboxes back into the map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.GUI.TreesAndSearch;
using Core.Helpers.Localization;
using Core.Helpers.PushNotification;

namespace Core.Helpers.GUI.Notifications
{
    internal class NotificationFilterBySystem : ITreeFilter<INotificationMessage>
    {
        /// <summary>
        /// System id to shown flag; an unknown id always passes IsMatch.
        /// </summary>
        private readonly Dictionary<Guid, bool> _filteredSystem = new Dictionary<Guid, bool>();

        public bool IsMatch(INotificationMessage entity)
        {
            return !_filteredSystem.ContainsKey(entity.SenderId) || _filteredSystem[entity.SenderId];
        }

        public void Initialize(IEnumerable<INotificationMessage> items)
        {
            _filteredSystem.Clear();
            foreach (var notificationVM in items)
            {
                if (!_filteredSystem.ContainsKey(notificationVM.SenderId))
                {
                    _filteredSystem.Add(notificationVM.SenderId, true);
                }
            }
        }

        public void ActualizeFilter(IEnumerable<INotificationMessage> items)
        {
            // Removals are deferred until after enumeration so the dictionary is not changed while
            // it is being iterated.
            var serversToRemove = new List<Guid>();
            foreach (var filteredServer in _filteredSystem)
            {
                if (items.All(a => a.SenderId != filteredServer.Key))
                {
                    serversToRemove.Add(filteredServer.Key);
                }
            }

            foreach (var serverToRemove in serversToRemove)
            {
                _filteredSystem.Remove(serverToRemove);
            }
        }

        public void AddNewItemToFilter(INotificationMessage entity)
        {
            // Systems seen for the first time start shown; existing choices are left untouched.
            if (!_filteredSystem.ContainsKey(entity.SenderId))
            {
                _filteredSystem.Add(entity.SenderId, true);
            }
        }

        public void ResetFilter()
        {
            foreach (var filteredCamera in _filteredSystem.ToList())
            {
                _filteredSystem[filteredCamera.Key] = true;
            }
        }

        public bool IsFilterActive()
        {
            return _filteredSystem.Any(a => a.Value == false);
        }

        public string GetFilterText()
        {
            // Same wording as the camera filter: the "all" text, or the prefix plus the number of
            // systems still checked.
            var filterText = LocalizationResource.FilterSelected + LocalizationResource.FilterAllSelected;
            if (_filteredSystem.Any(a => a.Value == false))
            {
                filterText = $"{LocalizationResource.FilterSelected}{_filteredSystem.Count(a => a.Value == true)}";
            }

            return filterText;
        }

        public List<TreeNodeVm> GetFilterTree(IEnumerable<INotificationMessage> items)
        {
            // Because this is a constant, every system node gets IsExpandable = false, so these
            // nodes never expand.
            const bool hasChecked = true;
            var nodeVms = new List<TreeNodeVm>();
            var camerasTreeHeader = new NotificationFilterNodeVm(Guid.Empty, LocalizationResource.AllSystemFilterHeader, isChecked: false, level: 0, parent: null) { IsParentNode = true, IsExpanded = true, IsExpandable = true };
            nodeVms.Add(camerasTreeHeader);

            // Nodes follow the map's order. A system with no matching notification in items is
            // left out of the tree.
            foreach (var system in _filteredSystem)
            {
                var notification = items.FirstOrDefault(a => a.SenderId == system.Key);
                if (notification != null)
                {
                    // Unlike the header, these nodes are not given IsParentNode = true, and
                    // IsParentNode is the flag SetNewFilter checks to decide which nodes carry a
                    // choice.
                    var serverNode = new NotificationFilterNodeVm(system.Key, notification.SenderName, isChecked: system.Value, level: 1, parent: camerasTreeHeader) { IsExpandable = !hasChecked };
                    nodeVms.Add(serverNode);
                    camerasTreeHeader.ChildNodes.Add(serverNode);
                }
            }
            return nodeVms;
        }

        public void SetNewFilter(IEnumerable<TreeNodeVm> newFilter)
        {
            foreach (var filteredServerVm in newFilter.ToList())
            {
                if (!filteredServerVm.IsParentNode)
                {
                    var serverVm = (NotificationFilterNodeVm)filteredServerVm;
                    if (_filteredSystem.ContainsKey(serverVm.Id))
                    {
                        // An unset checkbox (null) counts as unchecked.
                        _filteredSystem[serverVm.Id] = filteredServerVm.IsChecked.GetValueOrDefault();
                    }
                }
            }
        }
    }
}
