#pragma warning disable 1591

namespace TelviTec.FusionView {
    using System;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using Xceed.Wpf.DataGrid;
    using Xceed.Wpf.DataGrid.Print;
    using Xceed.Wpf.DataGrid.Settings;
    using Xceed.Wpf.DataGrid.Views;
    using TelviTec.FusionView;
    
    
    /// <summary>
    /// UserAccountsPage
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class UserAccountsPage : TelviTec.FusionView.ControlLib.UserManagementPage, System.Windows.Markup.IComponentConnector {
        
        #line 11 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal UserAccountsPage xThis;
        
        #line default
        #line hidden
        
        #line 13 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal TelviTec.FusionView.Controls.UserListView xUserList;
        
        #line default
        #line hidden
        
        #line 17 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal System.Windows.Controls.StackPanel xButtons;
        
        #line default
        #line hidden
        
        #line 19 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal TelviTec.FusionView.ControlLib.ViqButton xAddUser;
        
        #line default
        #line hidden
        
        #line 24 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal TelviTec.FusionView.ControlLib.ViqButton xEditUser;
        
        #line default
        #line hidden
        
        #line 29 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal TelviTec.FusionView.ControlLib.ViqButton xRemoveUser;
        
        #line default
        #line hidden
        
        #line 35 "..\..\..\CameraUsers\UserAccountsPage.xaml"
        internal System.Windows.Controls.TextBlock xMessageText;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/CyvaNia;component/useraccountspage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\CameraUsers\UserAccountsPage.xaml"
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
            this.xThis = ((UserAccountsPage)(target));
            return;
            case 2:
            this.xUserList = ((TelviTec.FusionView.Controls.UserListView)(target));
            return;
            case 3:
            this.xButtons = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 4:
            this.xAddUser = ((TelviTec.FusionView.ControlLib.ViqButton)(target));
            
            #line 19 "..\..\..\CameraUsers\UserAccountsPage.xaml"
            this.xAddUser.Click += new System.Windows.RoutedEventHandler(this.onAddUser);
            
            #line default
            #line hidden
            return;
            case 5:
            this.xEditUser = ((TelviTec.FusionView.ControlLib.ViqButton)(target));
            
            #line 24 "..\..\..\CameraUsers\UserAccountsPage.xaml"
            this.xEditUser.Click += new System.Windows.RoutedEventHandler(this.onEditUser);
            
            #line default
            #line hidden
            return;
            case 6:
            this.xRemoveUser = ((TelviTec.FusionView.ControlLib.ViqButton)(target));
            
            #line 29 "..\..\..\CameraUsers\UserAccountsPage.xaml"
            this.xRemoveUser.Click += new System.Windows.RoutedEventHandler(this.onRemoveUser);
            
            #line default
            #line hidden
            return;
            case 7:
            this.xMessageText = ((System.Windows.Controls.TextBlock)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
