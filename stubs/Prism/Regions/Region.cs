// Stands in for Prism 4 (Microsoft.Practices.Prism); not Prism's code: written from the program's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;

namespace Microsoft.Practices.Prism.Regions
{
    /// <summary>
    /// A region on a shell control: the ContentControl shows the active view.
    /// </summary>
    public class Region : IRegion
    {
        /// <summary>
        /// The views in the region, each with the name it was navigated to (null for a registered view).
        /// </summary>
        private readonly Dictionary<object, string> _views = new Dictionary<object, string>();
        private readonly ContentControl _contentHost;
        private object _activeView;

        /// <summary>
        /// A region named name on the host control.
        /// </summary>
        public Region(string name, DependencyObject host)
        {
            _contentHost = host as ContentControl;
            if (_contentHost == null)
            {
                throw new NotSupportedException("The region " + name + " needs a ContentControl.");
            }

            Name = name;
        }

        /// <summary>
        /// The region's name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A value shared by the views of the region and the windows they open.
        /// </summary>
        public object Context { get; set; }

        /// <summary>
        /// Navigates to the view named by the target (a string is read as a relative URI).
        /// </summary>
        public void RequestNavigate(string target)
        {
            RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Tells the active view it is left, takes the view in the region navigated to under the same name whose
        /// IsNavigationTarget agrees, or else a new one from the service locator (object registered under the name),
        /// shows it (the view left goes when its KeepAlive is false) and tells it it is navigated to.
        /// </summary>
        public void RequestNavigate(Uri target)
        {
            string source = target.OriginalString;
            int queryStart = source.IndexOf('?');
            string viewName = queryStart < 0 ? source : source.Substring(0, queryStart);
            NavigationContext navigationContext = new NavigationContext(target);

            if (_activeView != null)
            {
                INavigationAware left = Find<INavigationAware>(_activeView);
                if (left != null)
                {
                    left.OnNavigatedFrom(navigationContext);
                }
            }

            object view = _views.Where(entry => entry.Value == viewName && IsNavigationTarget(entry.Key, navigationContext))
                .Select(entry => entry.Key).FirstOrDefault();
            if (view == null)
            {
                view = ServiceLocator.Current.GetInstance<object>(viewName);
                Add(view, viewName);
            }

            Activate(view);

            INavigationAware reached = Find<INavigationAware>(view);
            if (reached != null)
            {
                reached.OnNavigatedTo(navigationContext);
            }
        }

        /// <summary>
        /// Adds a view registered with the region and makes it the active one.
        /// </summary>
        internal void Show(object view)
        {
            Add(view, null);
            Activate(view);
        }

        private void Add(object view, string viewName)
        {
            _views[view] = viewName;
        }

        private void Activate(object view)
        {
            object previous = _activeView;
            if (previous == view)
            {
                return;
            }

            _activeView = view;
            _contentHost.Content = view;

            IRegionMemberLifetime lifetime = previous == null ? null : Find<IRegionMemberLifetime>(previous);
            if (lifetime != null && !lifetime.KeepAlive)
            {
                _views.Remove(previous);
            }
        }

        private static bool IsNavigationTarget(object view, NavigationContext navigationContext)
        {
            INavigationAware navigationAware = Find<INavigationAware>(view);
            return navigationAware == null || navigationAware.IsNavigationTarget(navigationContext);
        }

        /// <summary>
        /// The view itself when it implements T, else its DataContext when that does.
        /// </summary>
        private static T Find<T>(object view) where T : class
        {
            T found = view as T;
            FrameworkElement element = view as FrameworkElement;
            if (found == null && element != null)
            {
                found = element.DataContext as T;
            }

            return found;
        }
    }
}
