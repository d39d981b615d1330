/*
 * A Xamarin.Forms view that shows the visible nodes of a flat node list, marks rows as even or
 * odd, and scrolls to and flashes a node when it asks for focus. Setting AllChannels subscribes
 * the view to each node's focus and expand events, and each expand change rebuilds the visible
 * list. A focus request that arrives before FocusCellOnFullyLoaded runs is stored and replayed
 * there. Taps toggle parent nodes or pass leaf nodes to OpenCameraCommand, and level 0 nodes are
 * ignored.
 */
using Core.Helpers.GUI.CommonViews;
using Prism.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Color = Xamarin.Forms.Color;

namespace Core.Helpers.GUI.TreesAndSearch
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreeView : ContentView
    {
        /// <summary>
        /// Its change handler moves the event subscriptions from the old list's nodes to the new
        /// list's nodes and rebuilds the displayed rows.
        /// </summary>
        public static readonly BindableProperty AllChannelsProperty = BindableProperty.CreateAttached(
            propertyName: "AllChannels",
            returnType: typeof(IList<TreeNodeVm>),
            declaringType: typeof(TreeView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay,
            validateValue: null,
            propertyChanged: OnRootNodesSourceChanged);

        public static readonly BindableProperty OpenCameraCommandProperty = BindableProperty.Create(
            nameof(OpenCameraCommand),
            typeof(ICommand),
            typeof(TreeView),
            propertyChanged: null);

        /// <summary>
        /// Holds the last node that asked for focus before the view appeared;
        /// FocusCellOnFullyLoaded replays it once and then clears it.
        /// </summary>
        private TreeNodeVm _focusedOnLoadCell;

        private bool _isAppearing;

        public TreeView()
        {
            InitializeComponent();
        }

        public ICommand OpenCameraCommand
        {
            get => (ICommand)GetValue(OpenCameraCommandProperty);
            set => SetValue(OpenCameraCommandProperty, value);
        }

        public IList<TreeNodeVm> AllChannels
        {
            get => (IList<TreeNodeVm>)GetValue(AllChannelsProperty);
            set => SetValue(AllChannelsProperty, value);
        }

        /// <summary>
        /// The flag is set before the replay, so the replayed request and any later ones are not
        /// stored again.
        /// </summary>
        public void FocusCellOnFullyLoaded()
        {
            _isAppearing = true;

            if (_focusedOnLoadCell != null)
            {
                OnFocusing(_focusedOnLoadCell);
            }

            _focusedOnLoadCell = null;
        }

        private static void OnRootNodesSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is TreeView rootNodesSource))
            {
                return;
            }

            // Detaching from the old nodes stops them from calling into this view after the list
            // has been replaced. The old value is cast, so it must be enumerable.
            if (oldValue != null)
            {
                foreach (var node in (IEnumerable<TreeNodeVm>)oldValue)
                {
                    node.NeedFocusing -= rootNodesSource.OnFocusing;
                    node.ExpandableNodeStateChanged -= rootNodesSource.OnExpandableNodeStateChanged;
                }
            }

            rootNodesSource.UpdateAllChannels();
        }

        private void UpdateAllChannels()
        {
            if (AllChannels == null)
            {
                return;
            }

            foreach (TreeNodeVm node in AllChannels)
            {
                node.NeedFocusing += OnFocusing;
                node.ExpandableNodeStateChanged += OnExpandableNodeStateChanged;
            }

            SetVisibleChannels();
            SetColors();
        }

        /// <summary>
        /// Parity follows each row's position in the displayed list, not in AllChannels. For
        /// example, if the second of three nodes is hidden, the third node is shown at row 1 and
        /// gets IsEven false.
        /// </summary>
        private void SetColors()
        {
            int i = 0;
            foreach (TreeNodeVm cell in RootNodeListView.ItemsSource)
            {
                cell.IsEven = i % 2 == 0;
                i++;
            }
        }

        private void OnExpandableNodeStateChanged()
        {
            SetVisibleChannels();
        }

        /// <summary>
        /// The copy keeps RemoveAll from changing AllChannels. Assigning a new list to ItemsSource
        /// makes the ListView show the new rows. An empty AllChannels gives an empty list.
        /// </summary>
        private void SetVisibleChannels()
        {
            var resultNodes = new List<TreeNodeVm>();
            List<TreeNodeVm> visibleNodes = AllChannels.ToList();
            visibleNodes.RemoveAll(item => !item.IsVisible);
            resultNodes.AddRange(visibleNodes);
            RootNodeListView.ItemsSource = resultNodes;

            SetColors();
        }

        private async void OnFocusing(TreeNodeVm checkableChannelsTreeNodeVm)
        {
            try
            {
                // Before the view has appeared, the request is kept for replay, but the scroll and
                // flash below are still tried right away.
                if (!_isAppearing)
                {
                    _focusedOnLoadCell = checkableChannelsTreeNodeVm;
                }

                RootNodeListView.ScrollTo(checkableChannelsTreeNodeVm, ScrollToPosition.Start, false);

                // SetVisibleChannels always assigns a List, so this is null only before any list
                // has been set.
                var visibleNodes = RootNodeListView.ItemsSource as List<TreeNodeVm>;
                if (visibleNodes == null)
                {
                    return;
                }

                // TemplatedItems follows ItemsSource, so the node's index in the visible list also
                // picks its cell. Any exception here is logged by the catch block.
                int index = visibleNodes.IndexOf(checkableChannelsTreeNodeVm);
                Cell cell = RootNodeListView.TemplatedItems[index];
                await AnimateBox((ViewCell)cell);
            }
            catch (Exception ex)
            {
                (BindingContext as ChannelSearchBaseViewModel)?.Logger.LogError(ex,
                "ADDD715-DDCA-40EF-991D-B39A734140EE",
                "Error while try focus folder in tree",
                false);
            }
        }

        /// <summary>
        /// Sets a gray background, then runs four cycles that fade to half opacity and back, with
        /// 300 ms for each fade and each pause. That is 1200 ms per cycle and about 4.8 seconds in
        /// all, after which the original color is put back.
        /// </summary>
        private async System.Threading.Tasks.Task AnimateBox(Xamarin.Forms.ViewCell animatedBox)
        {
            Color currentColor = animatedBox.View.BackgroundColor;
            animatedBox.View.BackgroundColor = Color.LightGray;
            for (int i = 0; i < 4; i++)
            {
                await animatedBox.View.FadeTo(0.5, 300);
                await System.Threading.Tasks.Task.Delay(300);
                await animatedBox.View.FadeTo(1.0, 300);
                await System.Threading.Tasks.Task.Delay(300);
            }

            animatedBox.View.BackgroundColor = currentColor;
        }

        /// <summary>
        /// The tapped node arrives as the gesture's parameter. A parent node only toggles its
        /// expanded state, and a leaf node runs OpenCameraCommand with the node as its argument.
        /// </summary>
        private void OnTapped(object sender, EventArgs e)
        {
            if (!(((TappedEventArgs)e).Parameter is TreeNodeVm channel)
                || channel.Level == 0)
            {
                return;
            }

            if (channel.IsParentNode)
            {
                TreeNodeVm.ChangeExpandedState(channel);

                return;
            }

            OpenCameraCommand?.Execute(channel);
        }
    }
}
