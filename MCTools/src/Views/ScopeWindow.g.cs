#pragma warning disable 1591

namespace MCTools.Views {
    
    
    /// <summary>
    /// ScopeWindow
    /// </summary>
    public partial class ScopeWindow : Telerik.Windows.Controls.RadWindow, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        
        
        #line 39 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadToggleButton Chart1Switch;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadToggleButton Chart2Switch;
        
        #line default
        #line hidden
        
        
        #line 73 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadToggleButton Chart3Switch;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadToggleButton Chart4Switch;
        
        #line default
        #line hidden
        
        
        #line 108 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadToggleButton ChannelsSwitch;
        
        #line default
        #line hidden
        
        
        #line 137 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadDocking ScopeDocking;
        
        #line default
        #line hidden
        
        
        #line 142 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadPaneGroup PanesToPinUnpin;
        
        #line default
        #line hidden
        
        
        #line 153 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadPane ChannelsPane;
        
        #line default
        #line hidden
        
        
        #line 164 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadGridView ChannelsGrid;
        
        #line default
        #line hidden
        
        
        #line 369 "..\..\..\..\Views\ScopeWindow.xaml"
        internal Telerik.Windows.Controls.RadSplitContainer ChartsSplitContainer;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/MCTools;component/views/scopewindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\ScopeWindow.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            
            #line 33 "..\..\..\..\Views\ScopeWindow.xaml"
            ((MCTools.Views.ScopeWindow)(target)).PreviewKeyDown += new System.Windows.Input.KeyEventHandler(this.View_PreviewKeyDown);
            
            #line default
            #line hidden
            return;
            case 4:
            this.Chart1Switch = ((Telerik.Windows.Controls.RadToggleButton)(target));
            
            #line 40 "..\..\..\..\Views\ScopeWindow.xaml"
            this.Chart1Switch.Activate += new System.EventHandler<Telerik.Windows.RadRoutedEventArgs>(this.RadToggleButton_Activate);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 50 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ScopeChartsButton_Click);
            
            #line default
            #line hidden
            return;
            case 6:
            this.Chart2Switch = ((Telerik.Windows.Controls.RadToggleButton)(target));
            
            #line 57 "..\..\..\..\Views\ScopeWindow.xaml"
            this.Chart2Switch.Activate += new System.EventHandler<Telerik.Windows.RadRoutedEventArgs>(this.RadToggleButton_Activate);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 67 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ScopeChartsButton_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.Chart3Switch = ((Telerik.Windows.Controls.RadToggleButton)(target));
            
            #line 74 "..\..\..\..\Views\ScopeWindow.xaml"
            this.Chart3Switch.Activate += new System.EventHandler<Telerik.Windows.RadRoutedEventArgs>(this.RadToggleButton_Activate);
            
            #line default
            #line hidden
            return;
            case 9:
            
            #line 84 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ScopeChartsButton_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.Chart4Switch = ((Telerik.Windows.Controls.RadToggleButton)(target));
            
            #line 90 "..\..\..\..\Views\ScopeWindow.xaml"
            this.Chart4Switch.Activate += new System.EventHandler<Telerik.Windows.RadRoutedEventArgs>(this.RadToggleButton_Activate);
            
            #line default
            #line hidden
            return;
            case 11:
            
            #line 100 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ScopeChartsButton_Click);
            
            #line default
            #line hidden
            return;
            case 12:
            this.ChannelsSwitch = ((Telerik.Windows.Controls.RadToggleButton)(target));
            return;
            case 13:
            this.ScopeDocking = ((Telerik.Windows.Controls.RadDocking)(target));
            
            #line 137 "..\..\..\..\Views\ScopeWindow.xaml"
            this.ScopeDocking.Pin += new System.EventHandler<Telerik.Windows.Controls.Docking.StateChangeEventArgs>(this.Docking_Pin);
            
            #line default
            #line hidden
            
            #line 138 "..\..\..\..\Views\ScopeWindow.xaml"
            this.ScopeDocking.Unpin += new System.EventHandler<Telerik.Windows.Controls.Docking.StateChangeEventArgs>(this.Docking_Unpin);
            
            #line default
            #line hidden
            return;
            case 14:
            this.PanesToPinUnpin = ((Telerik.Windows.Controls.RadPaneGroup)(target));
            return;
            case 15:
            this.ChannelsPane = ((Telerik.Windows.Controls.RadPane)(target));
            return;
            case 16:
            
            #line 157 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.AddChannel_Click);
            
            #line default
            #line hidden
            return;
            case 17:
            this.ChannelsGrid = ((Telerik.Windows.Controls.RadGridView)(target));
            return;
            case 20:
            this.ChartsSplitContainer = ((Telerik.Windows.Controls.RadSplitContainer)(target));
            return;
            }
            this._contentLoaded = true;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 2:
            
            #line 45 "..\..\..\..\Views\ScopeWindow.xaml"
            ((System.Windows.Controls.Image)(target)).MouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Image_MouseDown);
            
            #line default
            #line hidden
            break;
            case 3:
            
            #line 200 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.ScopeModeButton_Click);
            
            #line default
            #line hidden
            break;
            case 18:
            
            #line 181 "..\..\..\..\Views\ScopeWindow.xaml"
            ((System.Windows.Controls.CheckBox)(target)).Click += new System.Windows.RoutedEventHandler(this.CheckBox_Click);
            
            #line default
            #line hidden
            break;
            case 19:
            
            #line 192 "..\..\..\..\Views\ScopeWindow.xaml"
            ((Telerik.Windows.Controls.RadButton)(target)).Click += new System.Windows.RoutedEventHandler(this.RemoveChannelButton_Click);
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
