// Stands in for Telerik UI for WPF (RadDocking, split containers, pane groups, panes); this is not Telerik's code.
// Written from the callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Docking area: its split containers are docked to the side their InitialPosition names and the DocumentHost
    /// fills the rest. Panes do not float; the DocumentHost's panes close from their headers (PreviewClose); panes
    /// report pinning (Pin, Unpin) and activation (ActivePaneChanged) here.
    /// </summary>
    public class RadDocking : ItemsControl
    {
        public static readonly RoutedEvent PreviewCloseEvent = EventManager.RegisterRoutedEvent(
            "PreviewClose", RoutingStrategy.Bubble, typeof(EventHandler<StateChangeEventArgs>), typeof(RadDocking));

        public static readonly RoutedEvent PinEvent = EventManager.RegisterRoutedEvent(
            "Pin", RoutingStrategy.Bubble, typeof(EventHandler<StateChangeEventArgs>), typeof(RadDocking));

        public static readonly RoutedEvent UnpinEvent = EventManager.RegisterRoutedEvent(
            "Unpin", RoutingStrategy.Bubble, typeof(EventHandler<StateChangeEventArgs>), typeof(RadDocking));

        private object _documentHost;

        static RadDocking()
        {
            ItemsPanelTemplate panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(DockPanel)));
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(RadDocking), new FrameworkPropertyMetadata(panel));
        }

        public event EventHandler<ActivePangeChangedEventArgs> ActivePaneChanged;

        /// <summary>
        /// Raised before a document pane closes; a handler that sets Handled keeps it from leaving its group.
        /// </summary>
        public event EventHandler<StateChangeEventArgs> PreviewClose
        {
            add { AddHandler(PreviewCloseEvent, value); }
            remove { RemoveHandler(PreviewCloseEvent, value); }
        }

        public event EventHandler<StateChangeEventArgs> Pin
        {
            add { AddHandler(PinEvent, value); }
            remove { RemoveHandler(PinEvent, value); }
        }

        public event EventHandler<StateChangeEventArgs> Unpin
        {
            add { AddHandler(UnpinEvent, value); }
            remove { RemoveHandler(UnpinEvent, value); }
        }

        /// <summary>
        /// The centre of the docking; it is kept as the last item so that it fills what the docked containers leave.
        /// </summary>
        public object DocumentHost
        {
            get { return _documentHost; }
            set
            {
                if (_documentHost != null)
                {
                    Items.Remove(_documentHost);
                }
                _documentHost = value;
                if (value != null)
                {
                    Items.Add(value);
                }
            }
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            RadSplitContainer container = element as RadSplitContainer;
            if (container != null && item != _documentHost)
            {
                // Any state other than DockedRight docks the container to the left, and the
                // position is read only when the container is prepared for its item.
                DockPanel.SetDock(container, container.InitialPosition == DockState.DockedRight ? Dock.Right : Dock.Left);
            }
        }

        internal void OnActivePaneChanged(RadPane pane)
        {
            EventHandler<ActivePangeChangedEventArgs> handler = ActivePaneChanged;
            if (handler != null)
            {
                handler(this, new ActivePangeChangedEventArgs { NewPane = pane });
            }
        }

        internal void OnPinChanged(RadPane pane)
        {
            RaiseEvent(new StateChangeEventArgs(pane.IsPinned ? PinEvent : UnpinEvent, this, new[] { pane }));
        }
    }

    /// <summary>
    /// Pane groups side by side, in equal shares.
    /// </summary>
    public class RadSplitContainer : ItemsControl
    {
        static RadSplitContainer()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(UniformGrid));
            // A single row puts the groups side by side with no resizers between them; Telerik's
            // RadSplitContainer can also stack its groups through its Orientation and lets the
            // user drag to resize them, and this stub does neither.
            grid.SetValue(UniformGrid.RowsProperty, 1);
            ItemsPanelTemplate panel = new ItemsPanelTemplate(grid);
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(RadSplitContainer), new FrameworkPropertyMetadata(panel));
        }

        public DockState InitialPosition { get; set; }
    }

    /// <summary>
    /// Panes shown one at a time: a strip of header buttons selects the pane shown. The first pane is selected when
    /// the group is first laid out, and a pane added later becomes the selected one; selecting a pane raises
    /// SelectionChanged and the docking's ActivePaneChanged.
    /// </summary>
    public class RadPaneGroup : ItemsControl
    {
        private StackPanel _headers;
        private RadPane _selected;

        static RadPaneGroup()
        {
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            FrameworkElementFactory headers = new FrameworkElementFactory(typeof(StackPanel), "PART_Headers");
            headers.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            headers.SetValue(DockPanel.DockProperty, Dock.Top);
            root.AppendChild(headers);
            root.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadPaneGroup), new FrameworkPropertyMetadata(typeof(RadPaneGroup)));
            TemplateProperty.OverrideMetadata(typeof(RadPaneGroup), new FrameworkPropertyMetadata(Templates.Make(typeof(RadPaneGroup), root)));
            ItemsPanelTemplate panel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
            panel.Seal();
            ItemsPanelProperty.OverrideMetadata(typeof(RadPaneGroup), new FrameworkPropertyMetadata(panel));
        }

        public event RadSelectionChangedEventHandler SelectionChanged;

        public object SelectedItem
        {
            get { return _selected; }
            set { Select(value as RadPane); }
        }

        public int SelectedIndex
        {
            get { return _selected != null ? Items.IndexOf(_selected) : -1; }
            set { Select(value >= 0 && value < Items.Count ? Items[value] as RadPane : null); }
        }

        public void PinAllPanes()
        {
            foreach (RadPane pane in Items.OfType<RadPane>().ToList())
            {
                pane.IsPinned = true;
            }
        }

        public void UnpinAllPanes()
        {
            foreach (RadPane pane in Items.OfType<RadPane>().ToList())
            {
                pane.IsPinned = false;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _headers = GetTemplateChild("PART_Headers") as StackPanel;
            FillHeaders();
            if (_selected == null)
            {
                Select(Items.OfType<RadPane>().FirstOrDefault());
            }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            FillHeaders();
            RadPane added = e.NewItems != null ? e.NewItems.OfType<RadPane>().LastOrDefault() : null;
            if (added != null && IsLoaded)
            {
                Select(added);
            }
            else if (_selected != null && !Items.Contains(_selected))
            {
                Select(Items.OfType<RadPane>().FirstOrDefault());
            }
            else
            {
                ShowSelected();
            }
        }

        private void Select(RadPane pane)
        {
            if (pane == _selected)
            {
                return;
            }
            IList removed = _selected != null ? new object[] { _selected } : new object[0];
            IList added = pane != null ? new object[] { pane } : new object[0];
            _selected = pane;
            ShowSelected();
            RadSelectionChangedEventHandler handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, new RadSelectionChangedEventArgs(Selector.SelectionChangedEvent, removed, added));
            }
            RadDocking docking = this.ParentOfType<RadDocking>();
            if (pane != null && docking != null)
            {
                docking.OnActivePaneChanged(pane);
            }
        }

        private void ShowSelected()
        {
            foreach (RadPane pane in Items.OfType<RadPane>())
            {
                pane.Visibility = pane == _selected ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        private void FillHeaders()
        {
            if (_headers == null)
            {
                return;
            }
            _headers.Children.Clear();
            RadDocking docking = this.ParentOfType<RadDocking>();
            bool isDocument = docking != null && docking.DocumentHost != null && docking.DocumentHost == this.ParentOfType<RadSplitContainer>();
            foreach (RadPane pane in Items.OfType<RadPane>())
            {
                Button header = new Button();
                header.SetBinding(ContentControl.ContentProperty, new Binding("Header") { Source = pane });
                RadPane target = pane;
                header.Click += delegate { Select(target); };
                _headers.Children.Add(header);
                if (isDocument)
                {
                    // A document pane closes from its header: PreviewClose first; unless handled, it leaves its group.
                    Button close = new Button { Content = "x" };
                    close.Click += delegate
                    {
                        // Only PreviewClose is raised here; Telerik's RadDocking follows an
                        // unhandled PreviewClose with a Close event, which this stub does not
                        // have.
                        StateChangeEventArgs args = new StateChangeEventArgs(RadDocking.PreviewCloseEvent, docking, new[] { target });
                        docking.RaiseEvent(args);
                        if (!args.Handled)
                        {
                            target.RemoveFromParent();
                        }
                    };
                    _headers.Children.Add(close);
                }
            }
        }
    }

    /// <summary>
    /// A pane of a RadPaneGroup; its Header labels it in the group's header strip.
    /// </summary>
    public class RadPane : HeaderedContentControl
    {
        private bool _isPinned = true;

        static RadPane()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadPane), new FrameworkPropertyMetadata(typeof(RadPane)));
            TemplateProperty.OverrideMetadata(typeof(RadPane), new FrameworkPropertyMetadata(Templates.ContentOnly(typeof(RadPane))));
        }

        public string Title { get; set; }

        /// <summary>
        /// The group holding the pane, or null.
        /// </summary>
        public RadPaneGroup PaneGroup
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as RadPaneGroup ?? Parent as RadPaneGroup; }
        }

        /// <summary>
        /// Setting true selects the pane in its group.
        /// </summary>
        public bool IsActive
        {
            get { return PaneGroup != null && PaneGroup.SelectedItem == this; }
            set
            {
                if (value && PaneGroup != null)
                {
                    PaneGroup.SelectedItem = this;
                }
            }
        }

        /// <summary>
        /// A change is reported to the docking as Pin or Unpin.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned == value)
                {
                    return;
                }
                // Only the flag changes and Pin or Unpin is raised, so the pane stays shown in its
                // group; in Telerik an unpinned pane moves into an auto-hide area at the docking's
                // edge.
                _isPinned = value;
                RadDocking docking = this.ParentOfType<RadDocking>();
                if (docking != null)
                {
                    docking.OnPinChanged(this);
                }
            }
        }

        public void RemoveFromParent()
        {
            if (PaneGroup != null)
            {
                PaneGroup.Items.Remove(this);
            }
        }
    }

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent routedEvent, IList removedItems, IList addedItems)
            : base(routedEvent, removedItems, addedItems)
        {
        }
    }

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);
}

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>
    /// Only two states exist here; Telerik's DockState also has DockedTop, DockedBottom and
    /// floating states.
    /// </summary>
    public enum DockState
    {
        DockedLeft,
        DockedRight
    }

    /// <summary>
    /// The panes a docking state change concerns.
    /// </summary>
    public class StateChangeEventArgs : RadRoutedEventArgs
    {
        public StateChangeEventArgs(RoutedEvent routedEvent, object source, IEnumerable<RadPane> panes)
            : base(routedEvent, source)
        {
            Panes = panes;
        }

        public IEnumerable<RadPane> Panes { get; private set; }
    }

    public class ActivePangeChangedEventArgs : EventArgs
    {
        public RadPane NewPane { get; set; }
    }
}
