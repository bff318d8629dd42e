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
    /// UserGroupsPage
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class UserGroupsPage : TelviTec.FusionView.ControlLib.UserManagementPage, System.Windows.Markup.IComponentConnector {
        
        #line 12 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.ListBox xUserGroupList;
        
        #line default
        #line hidden
        
        #line 197 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.Grid xSupervisors;
        
        #line default
        #line hidden
        
        #line 200 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.TextBlock xSupervisorsText;
        
        #line default
        #line hidden
        
        #line 212 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.Grid xOperators;
        
        #line default
        #line hidden
        
        #line 215 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.TextBlock xOperatorsText;
        
        #line default
        #line hidden
        
        #line 223 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.TextBlock xPrompt;
        
        #line default
        #line hidden
        
        #line 226 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal TelviTec.FusionView.Controls.OperatorPermissions xPermissions;
        
        #line default
        #line hidden
        
        #line 233 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal System.Windows.Controls.StackPanel xPermissionButtons;
        
        #line default
        #line hidden
        
        #line 235 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal TelviTec.FusionView.ControlLib.ViqButton xEditPermissions;
        
        #line default
        #line hidden
        
        #line 245 "..\..\..\CameraUsers\UserGroupsPage.xaml"
        internal TelviTec.FusionView.ControlLib.ViqButton xApplyPermissions;
        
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
            System.Uri resourceLocater = new System.Uri("/CyvaNia;component/usergroupspage.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\CameraUsers\UserGroupsPage.xaml"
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
            this.xUserGroupList = ((System.Windows.Controls.ListBox)(target));
            return;
            case 2:
            this.xSupervisors = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.xSupervisorsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 4:
            this.xOperators = ((System.Windows.Controls.Grid)(target));
            return;
            case 5:
            this.xOperatorsText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 6:
            this.xPrompt = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 7:
            this.xPermissions = ((TelviTec.FusionView.Controls.OperatorPermissions)(target));
            return;
            case 8:
            this.xPermissionButtons = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 9:
            this.xEditPermissions = ((TelviTec.FusionView.ControlLib.ViqButton)(target));
            
            #line 235 "..\..\..\CameraUsers\UserGroupsPage.xaml"
            this.xEditPermissions.Click += new System.Windows.RoutedEventHandler(this.on_EditPermissions);
            
            #line default
            #line hidden
            return;
            case 10:
            this.xApplyPermissions = ((TelviTec.FusionView.ControlLib.ViqButton)(target));
            
            #line 245 "..\..\..\CameraUsers\UserGroupsPage.xaml"
            this.xApplyPermissions.Click += new System.Windows.RoutedEventHandler(this.on_ApplyPermissions);
            
            #line default
            #line hidden
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
