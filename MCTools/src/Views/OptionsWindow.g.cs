#pragma warning disable 1591

namespace MCTools.Views {
    
    
    /// <summary>
    /// OptionsWindow
    /// </summary>
    public partial class OptionsWindow : Telerik.Windows.Controls.RadWindow, System.Windows.Markup.IComponentConnector {
        
        
        #line 37 "..\..\..\..\Views\OptionsWindow.xaml"
        internal Telerik.Windows.Controls.RadListBox optionsListBox;
        
        #line default
        #line hidden
        
        
        #line 113 "..\..\..\..\Views\OptionsWindow.xaml"
        internal Telerik.Windows.Controls.RadButton OkButton;
        
        #line default
        #line hidden
        
        
        #line 116 "..\..\..\..\Views\OptionsWindow.xaml"
        internal Telerik.Windows.Controls.RadButton CancelButton;
        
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
            System.Uri resourceLocater = new System.Uri("/MCTools;component/views/optionswindow.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\OptionsWindow.xaml"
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
            this.optionsListBox = ((Telerik.Windows.Controls.RadListBox)(target));
            
            #line 55 "..\..\..\..\Views\OptionsWindow.xaml"
            this.optionsListBox.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.optionsListBox_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            
            #line 99 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 3:
            
            #line 100 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 4:
            
            #line 101 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 5:
            
            #line 102 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 6:
            
            #line 103 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 7:
            
            #line 104 "..\..\..\..\Views\OptionsWindow.xaml"
            ((Telerik.Windows.Controls.RadNumericUpDown)(target)).KeyDown += new System.Windows.Input.KeyEventHandler(this.Numeric_KeyDown);
            
            #line default
            #line hidden
            return;
            case 8:
            this.OkButton = ((Telerik.Windows.Controls.RadButton)(target));
            return;
            case 9:
            this.CancelButton = ((Telerik.Windows.Controls.RadButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
