// Stands in for Telerik UI for WPF (RadWindow and its dialogs); this is not Telerik's code. Written from the callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Telerik.Windows.Controls.Navigation;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// A window made of a control: Show and ShowDialog put it as the content of a new WPF Window (its host, so
    /// Parent is that Window), which it keeps in step with its own window properties. An OnPreviewClosed override
    /// can cancel a close; Closed reports the DialogResult set before closing. After a close the window can be
    /// shown again.
    /// </summary>
    public class RadWindow : HeaderedContentControl
    {
        private static readonly DependencyProperty[] HostSizeProperties =
        {
            WidthProperty, HeightProperty, MinWidthProperty, MinHeightProperty, MaxWidthProperty, MaxHeightProperty
        };

        private Window _host;
        private bool _closingByCode;
        private WindowState _windowState = WindowState.Normal;
        private double? _left;
        private double? _top;

        static RadWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadWindow), new FrameworkPropertyMetadata(typeof(RadWindow)));
            TemplateProperty.OverrideMetadata(typeof(RadWindow), new FrameworkPropertyMetadata(Templates.ContentOnly(typeof(RadWindow))));
        }

        public RadWindow()
        {
            ResizeMode = ResizeMode.CanResize;
            CanClose = true;
            CanMove = true;
        }

        /// <summary>
        /// Raised after the window has closed, with the DialogResult it closed with.
        /// </summary>
        public event EventHandler<WindowClosedEventArgs> Closed;

        /// <summary>
        /// Kept for the title bar icon; the host shows the system icon.
        /// </summary>
        public DataTemplate IconTemplate { get; set; }

        /// <summary>
        /// The main window or another RadWindow; the host is owned by the Window that holds it.
        /// </summary>
        public ContentControl Owner { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        public ResizeMode ResizeMode { get; set; }

        /// <summary>
        /// Kept only: a plain WPF window has no separate maximize and minimize buttons to hide.
        /// </summary>
        public bool HideMaximizeButton { get; set; }

        public bool HideMinimizeButton { get; set; }

        /// <summary>
        /// False keeps the user from closing the window; Close() still closes it.
        /// </summary>
        public bool CanClose { get; set; }

        /// <summary>
        /// Kept only: the host window is always movable.
        /// </summary>
        public bool CanMove { get; set; }

        /// <summary>
        /// Kept only: a modal host dims nothing behind it.
        /// </summary>
        public Brush ModalBackground { get; set; }

        /// <summary>
        /// The result passed to Closed; setting it does not close the window.
        /// </summary>
        public bool? DialogResult { get; set; }

        public WindowState WindowState
        {
            get { return _host != null ? _host.WindowState : _windowState; }
            set
            {
                _windowState = value;
                if (_host != null)
                {
                    _host.WindowState = value;
                }
            }
        }

        /// <summary>
        /// Position on the screen; a value set before the window is shown places it there.
        /// </summary>
        public double Left
        {
            get { return _host != null ? _host.Left : (_left ?? 0); }
            set
            {
                _left = value;
                if (_host != null)
                {
                    _host.Left = value;
                }
            }
        }

        public double Top
        {
            get { return _host != null ? _host.Top : (_top ?? 0); }
            set
            {
                _top = value;
                if (_host != null)
                {
                    _host.Top = value;
                }
            }
        }

        /// <summary>
        /// The WPF window holding this one while it is shown.
        /// </summary>
        internal Window Host
        {
            get { return _host; }
        }

        public void Show()
        {
            CreateHost().Show();
        }

        /// <summary>
        /// Shows the window modally and returns its DialogResult once it has closed.
        /// </summary>
        public bool? ShowDialog()
        {
            CreateHost().ShowDialog();
            return DialogResult;
        }

        public void Close()
        {
            if (_host != null)
            {
                _closingByCode = true;
                _host.Close();
                _closingByCode = false;
            }
        }

        public void BringToFront()
        {
            if (_host != null)
            {
                _host.Activate();
            }
        }

        /// <summary>
        /// Shows the parameters' content in a message box with an OK button.
        /// </summary>
        public static void Alert(DialogParameters dialogParameters)
        {
            ShowMessage(dialogParameters, MessageBoxButton.OK);
        }

        /// <summary>
        /// Asks the parameters' content with OK and Cancel; Closed gets DialogResult true for OK.
        /// </summary>
        public static void Confirm(DialogParameters dialogParameters)
        {
            ShowMessage(dialogParameters, MessageBoxButton.OKCancel);
        }

        /// <summary>
        /// Called before the window closes; an override that sets Cancel to true keeps it open.
        /// </summary>
        protected virtual void OnPreviewClosed(WindowPreviewClosedEventArgs args)
        {
        }

        protected virtual void OnClosed(WindowClosedEventArgs args)
        {
            EventHandler<WindowClosedEventArgs> handler = Closed;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// While shown, sizes set on this window go to the host and the content fills the host; a new Header
        /// becomes the host's title unless RadWindowInteropHelper gave one.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (_host != null)
            {
                if (Array.IndexOf(HostSizeProperties, e.Property) >= 0 && ReadLocalValue(e.Property) != DependencyProperty.UnsetValue)
                {
                    _host.SetValue(e.Property, e.NewValue);
                    ClearValue(e.Property);
                }
                else if (e.Property == HeaderProperty)
                {
                    UpdateHostTitle();
                }
            }
        }

        internal void UpdateHostTitle()
        {
            string title = RadWindowInteropHelper.GetTitle(this);
            _host.Title = title ?? (Header != null ? Header.ToString() : string.Empty);
        }

        private Window CreateHost()
        {
            if (_host != null)
            {
                return _host;
            }
            _host = new Window();
            _host.ShowInTaskbar = RadWindowInteropHelper.GetShowInTaskbar(this);
            _host.WindowStartupLocation = WindowStartupLocation;
            _host.ResizeMode = ResizeMode;
            _host.WindowState = _windowState;
            if (_left.HasValue && _top.HasValue)
            {
                _host.Left = _left.Value;
                _host.Top = _top.Value;
            }
            Window owner = Owner as Window ?? (Owner != null ? Window.GetWindow(Owner) : null);
            if (owner != null)
            {
                _host.Owner = owner;
            }
            bool widthSet = false;
            bool heightSet = false;
            foreach (DependencyProperty property in HostSizeProperties)
            {
                object value = ReadLocalValue(property);
                if (value != DependencyProperty.UnsetValue)
                {
                    _host.SetValue(property, value);
                    ClearValue(property);
                    widthSet |= property == WidthProperty;
                    heightSet |= property == HeightProperty;
                }
            }
            _host.SizeToContent = widthSet
                ? (heightSet ? SizeToContent.Manual : SizeToContent.Height)
                : (heightSet ? SizeToContent.Width : SizeToContent.WidthAndHeight);
            UpdateHostTitle();
            _host.Content = this;
            _host.Closing += OnHostClosing;
            _host.Closed += OnHostClosed;
            return _host;
        }

        private void OnHostClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowPreviewClosedEventArgs args = new WindowPreviewClosedEventArgs();
            OnPreviewClosed(args);
            e.Cancel = args.Cancel == true || (!CanClose && !_closingByCode);
        }

        private void OnHostClosed(object sender, EventArgs e)
        {
            _windowState = _host.WindowState;
            _host.Content = null;
            _host = null;
            OnClosed(new WindowClosedEventArgs { DialogResult = DialogResult });
        }

        private static void ShowMessage(DialogParameters parameters, MessageBoxButton buttons)
        {
            Window owner = parameters.Owner as Window ?? (parameters.Owner != null ? Window.GetWindow(parameters.Owner) : null);
            string text = Convert.ToString(parameters.Content);
            string caption = Convert.ToString(parameters.Header);
            MessageBoxResult result = owner != null
                ? MessageBox.Show(owner, text, caption, buttons)
                : MessageBox.Show(text, caption, buttons);
            if (parameters.Closed != null)
            {
                parameters.Closed(null, new WindowClosedEventArgs { DialogResult = result == MessageBoxResult.OK });
            }
        }
    }

    /// <summary>
    /// What RadWindow.Alert and RadWindow.Confirm show, and the handler told of the answer.
    /// </summary>
    public class DialogParameters
    {
        public object Content { get; set; }

        public object Header { get; set; }

        public ContentControl Owner { get; set; }

        /// <summary>
        /// Kept only: the message box labels its own buttons.
        /// </summary>
        public object OkButtonContent { get; set; }

        public object CancelButtonContent { get; set; }

        public WindowStartupLocation DialogStartupLocation { get; set; }

        public EventHandler<WindowClosedEventArgs> Closed { get; set; }
    }

    public class WindowClosedEventArgs : EventArgs
    {
        public bool? DialogResult { get; set; }
    }

    public class WindowPreviewClosedEventArgs : EventArgs
    {
        public bool? Cancel { get; set; }
    }
}

namespace Telerik.Windows.Controls.Navigation
{
    /// <summary>
    /// Title and taskbar button of the WPF window that hosts a RadWindow, applied when it is shown.
    /// </summary>
    public static class RadWindowInteropHelper
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(RadWindowInteropHelper), new PropertyMetadata(null, OnHostPropertyChanged));

        public static readonly DependencyProperty ShowInTaskbarProperty = DependencyProperty.RegisterAttached(
            "ShowInTaskbar", typeof(bool), typeof(RadWindowInteropHelper), new PropertyMetadata(false, OnHostPropertyChanged));

        public static string GetTitle(DependencyObject window)
        {
            return (string)window.GetValue(TitleProperty);
        }

        public static void SetTitle(DependencyObject window, string value)
        {
            window.SetValue(TitleProperty, value);
        }

        public static bool GetShowInTaskbar(DependencyObject window)
        {
            return (bool)window.GetValue(ShowInTaskbarProperty);
        }

        public static void SetShowInTaskbar(DependencyObject window, bool value)
        {
            window.SetValue(ShowInTaskbarProperty, value);
        }

        private static void OnHostPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadWindow window = d as RadWindow;
            if (window != null && window.Host != null)
            {
                window.Host.ShowInTaskbar = GetShowInTaskbar(window);
                window.UpdateHostTitle();
            }
        }
    }
}
