/*
 * Walks the navigation tree of the scanned drives, opens the status page with the same relative
 * URI the tree builds, and presses its buttons on the shared toolbar through the buttons'
 * commands. Tree.Instance, Toolbar.Instance and the drive returned by Drive() are shared by every
 * test. For that reason, each test that renames the drive, changes its settings or moves its state
 * machine restores them in a finally block. The status page's buttons exist only between
 * OnNavigatedTo and OnNavigatedFrom, so every Button lookup sits between those two calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using COMMNETAPI;
using MCLocalization.Resources;
using MCManager.Models;
using MCManager.Models.Enums;
using MCStatus.ViewModels;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.Unity;
using Xunit;
using static MCManager.Tests.OnlineDrive;

namespace MCManager.Tests
{
    /// <summary>
    /// The navigation tree of the online drives, and the drive status page opened from its status
    /// node as the tree navigates (page_url?ID=..&amp;Type=..), with its buttons on the shared
    /// toolbar run as the toolbar view runs them. The status page's view model is reached
    /// directly: its view and the tree's view model need WPF.
    /// </summary>
    public class NavigationStatusTests
    {
        /// <summary>
        /// Single throws when no child or more than one child has the name, so each lookup also
        /// asserts that the name is unique among the node's children.
        /// </summary>
        private static TreeNode Child(ITreeItem node, string name)
        {
            return ((TreeNode)node).Children.Cast<TreeNode>().Single(child => child.Name == name);
        }

        /// <summary>
        /// The URI is the node's page_url followed by the query
        /// "?ID=&lt;object_id&gt;&amp;Type=&lt;type&gt;", for example "StatusView?ID=&lt;drive
        /// name&gt;&amp;Type=..."; it is relative because page_url is a view name.
        /// </summary>
        private static MCStatusViewModel OpenStatusPage(MotionController mc)
        {
            NavigationInfo info = Child(Child(Tree.Instance.Items[0], mc.Name), "Status").NavInfo;
            UriQuery query = new UriQuery();
            query.Add("ID", info.object_id);
            query.Add("Type", info.type.ToString());
            MCStatusViewModel page = new MCStatusViewModel();
            // Opening the page puts its buttons on the shared toolbar, and the tests below read
            // them only after this call.
            page.OnNavigatedTo(new NavigationContext(new Uri(info.page_url + query, UriKind.Relative)));
            return page;
        }

        private static ToolbarButton Button(string name)
        {
            // getElementByName gives null once the element is gone, and the cast passes that null
            // through.
            return (ToolbarButton)Toolbar.Instance.getElementByName(name);
        }

        [Fact]
        public void TheTreeHoldsEachOnlineDriveWithItsPagesAndFollowsItsName()
        {
            MotionController mc = Drive();
            // Single also asserts that the tree has exactly one root.
            TreeNode drives = (TreeNode)Tree.Instance.Items.Single();
            Assert.Equal("Online Drives", drives.Name);
            // The root holds one child per online drive, and the status bar reports the same
            // count.
            Assert.Equal(MCManagerClass.Instance.OnlineMControllers.Count, drives.Children.Count);
            Assert.Equal(drives.Children.Count, Statusbar.Instance.OnlineDrives);
            TreeNode drive = Child(drives, mc.Name);
            NavigationInfo status = Child(drive, "Status").NavInfo;
            Assert.Equal("StatusView", status.page_url);
            Assert.Equal(mc.Name, status.object_id);

            // The original name is kept so that the finally block can restore it; later tests look
            // up the drive's node by this name.
            string name = mc.Name;
            TreeNode motor = Child(Child(Child(drive, "Settings"), "Actuator"), "Motor");
            Tree.Instance.SelectNode("Online Drives/" + name + "/Settings/Actuator/Motor");
            Assert.True(motor.IsSelected);
            Assert.True(Child(drive, "Settings").IsExpanded);
            Assert.Equal("MotorSettings", motor.NavInfo.page_url);
            try
            {
                mc.Name = name + " renamed";
                // Assert.Same shows that the rename relabels the existing node rather than adding
                // a new one, and the node's pages follow the new name in their object_id.
                Assert.Same(drive, Child(drives, name + " renamed"));
                Assert.Equal(name + " renamed", motor.NavInfo.object_id);
                Assert.True(Tree.Instance.IsNodeVisible("Online Drives/" + name + " renamed/Settings/Actuator/Motor"));
                Assert.False(Tree.Instance.IsNodeVisible("Online Drives/" + name + "/Settings/Actuator/Motor"));
            }
            finally
            {
                mc.Name = name;
            }
        }

        [Fact]
        public void TheTreeShowsTheSensorPagesOfTheChosenSensorsOrAllWhileShowAllSettingsIsOn()
        {
            MotionController mc = Drive();
            ConfigHelper config = mc.ConfigHelper;
            string actuator = "Online Drives/" + mc.Name + "/Settings/Actuator/";
            // The three settings are saved and then restored in the finally block, because every
            // test reads the configuration of the same scanned drive.
            PositionFeedbacks position = config.FeedbacksSettings.PositionSensor;
            PositionFeedbacks commutation = config.CommutationSettings.CommutationSensor;
            MotorTypes motorType = config.MotorSettings.MotorType;
            try
            {
                config.MotorSettings.MotorType = MotorTypes.RotaryBrushlessAC;
                config.FeedbacksSettings.PositionSensor = PositionFeedbacks.DigitalEncoder;
                config.CommutationSettings.CommutationSensor = PositionFeedbacks.DigitalEncoder;
                // The test calls setTreeNodesVisibility after each change of settings, because the
                // tree is checked only after that call.
                mc.setTreeNodesVisibility();
                Assert.True(Tree.Instance.IsNodeVisible(actuator + "Digital Encoder"));
                Assert.False(Tree.Instance.IsNodeVisible(actuator + "SinCos Encoder"));
                // Each call toggles the mode: the first call shows every sensor page, and the
                // second call goes back to the pages of the chosen sensors.
                Tree.Instance.OnShowAllSettings(null);
                Assert.True(Tree.Instance.IsNodeVisible(actuator + "SinCos Encoder"));
                Tree.Instance.OnShowAllSettings(null);
                Assert.False(Tree.Instance.IsNodeVisible(actuator + "SinCos Encoder"));

                // The encoder stays while it commutates the motor; a brushed DC one is not commutated.
                config.FeedbacksSettings.PositionSensor = PositionFeedbacks.SinCos;
                // The position sensor is now SinCos while commutation still uses the digital
                // encoder, so both pages stay visible.
                mc.setTreeNodesVisibility();
                Assert.True(Tree.Instance.IsNodeVisible(actuator + "SinCos Encoder"));
                Assert.True(Tree.Instance.IsNodeVisible(actuator + "Digital Encoder"));
                // A brushed DC motor has no commutation, so the Commutation page and the digital
                // encoder page it alone used are both hidden.
                config.MotorSettings.MotorType = MotorTypes.DCBrushed;
                mc.setTreeNodesVisibility();
                Assert.False(Tree.Instance.IsNodeVisible(actuator + "Digital Encoder"));
                Assert.False(Tree.Instance.IsNodeVisible(actuator + "Commutation"));
            }
            finally
            {
                config.FeedbacksSettings.PositionSensor = position;
                config.CommutationSettings.CommutationSensor = commutation;
                config.MotorSettings.MotorType = motorType;
                mc.setTreeNodesVisibility();
            }
        }

        [Fact]
        public void EachModuleOfTheStartsCatalogIsInTheBuildWithTheConstructorUnityFills()
        {
            // ModuleTypes is private, so reflection reads it. GetType with throwOnError true makes
            // a name that resolves to no type fail the test.
            string[] modules = (string[])typeof(Bootstrapper).GetField("ModuleTypes", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(5, modules.Length);
            foreach (string module in modules)
            {
                Type type = Type.GetType(module, true);
                Assert.True(typeof(IModule).IsAssignableFrom(type), module);
                Assert.NotNull(type.GetConstructor(new[] { typeof(IUnityContainer), typeof(IRegionManager) }));
            }
        }

        [Fact]
        public void TheDrivesToolWindowsReportTheirCloseToTheWindowManagerUnderTheDrivesName()
        {
            MotionController mc = Drive();
            List<string> closed = new List<string>();
            // The callback gets the window type and the drive name; joining them lets one string
            // check both.
            mc.addWindowClosedDelegate((type, name) => closed.Add(type + name));
            // Only the change to closed reports anything: the list ends with the single entry
            // "Composer" plus the drive name.
            mc.ComposerWindowOpen = true;
            mc.ComposerWindowOpen = false;
            Assert.Equal(new[] { "Composer" + mc.Name }, closed);
        }

        /// <summary>
        /// StatusWordStr is the value in lowercase hex without leading zeros, then its 16 bits in
        /// groups of four: 0x0237 gives "0x237 ( 0000 0010 0011 0111 )". The value 0x0001 matches
        /// no state.
        /// </summary>
        [Theory]
        [InlineData(0x0237, "OPERATION ENABLED", "0x237 ( 0000 0010 0011 0111 )")]
        [InlineData(0x0250, "SWITCH ON DISABLED", "0x250 ( 0000 0010 0101 0000 )")]
        [InlineData(0x001F, "FAULT REACTION ACTIVE", "0x1f ( 0000 0000 0001 1111 )")]
        [InlineData(0x0001, null, "0x1 ( 0000 0000 0000 0001 )")]
        public void TheStatusWordShowsInHexAndBinaryAndMarksTheOneMatchingState(int statusWord, string state, string text)
        {
            MCStatusViewModel page = new MCStatusViewModel();
            page.StatusWord = (ushort)statusWord;
            Assert.Equal(text, page.StatusWordStr);
            // SingleOrDefault gives null when no state is active and throws when more than one is,
            // so each case also checks that at most one state is marked.
            Assert.Equal(state, page.States.Where(s => s.Active).Select(s => s.State).SingleOrDefault());
        }

        [Fact]
        public void TheStatusPageEnablesAndDisablesTheMotorAndFollowsTheLiveStatusWord()
        {
            MotionController mc = Drive();
            // Because the drive is shared, the state machine is set to a known state before the
            // page opens.
            mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            MCStatusViewModel page = OpenStatusPage(mc);
            ToolbarButton enable = Button("EnableButton");
            try
            {
                // The drive's present statusword reaches the page without waiting for a change.
                SpinWait.SpinUntil(() => page.States.Any(s => s.Active), 2000);
                // SpinUntil waits at most 2000 ms and its result is ignored; if no state became
                // active, the Single call below fails instead.
                Assert.Equal("SWITCH ON DISABLED", page.States.Single(s => s.Active).State);
                Assert.Equal(ResourceTexts.EnableMotorText, enable.Text);
                Assert.False(Button("FaultResetButton").IsEnabled);

                // Each execution of the button's command toggles the drive between the two states,
                // and the button's text switches between the enable and disable texts.
                enable.ToolbarCommand.Execute(null);
                Assert.Equal(EStateMachineStatusManaged.OperationEnabled, mc.getCurrentState());
                Assert.Equal(ResourceTexts.DisableMotorText, enable.Text);
                Assert.Equal("OPERATION ENABLED", page.States.Single(s => s.Active).State);

                enable.ToolbarCommand.Execute(null);
                Assert.Equal(EStateMachineStatusManaged.SwitchOnDisabled, mc.getCurrentState());
                Assert.Equal(ResourceTexts.EnableMotorText, enable.Text);
                Assert.Equal("SWITCH ON DISABLED", page.States.Single(s => s.Active).State);
            }
            finally
            {
                // Leaving the page in a finally block takes its buttons off the toolbar even when
                // an assertion fails.
                page.OnNavigatedFrom(null);
            }

            // Leaving restores the toolbar and drops the subscription.
            Assert.Null(Toolbar.Instance.getElementByName("EnableButton"));
            // A later state change leaves StatusWord unchanged, which shows that the page no
            // longer receives the drive's statusword.
            ushort statusWord = page.StatusWord;
            mc.setStateMachine(EStateMachineStatusManaged.ReadyToSwitchOn);
            Assert.Equal(statusWord, page.StatusWord);
            mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
        }

        [Fact]
        public void TheStatusPageOfACanDriveFollowsTheStatusWordItReports()
        {
            // Drive() is called here only for the scan; the CAN drive is the second drive found
            // and is looked up by its name.
            Drive();
            MotionController mc = MCManagerClass.Instance.getOnlineMCByName("CAN0_1");
            mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            MCStatusViewModel page = OpenStatusPage(mc);
            try
            {
                SpinWait.SpinUntil(() => page.States.Any(s => s.Active), 2000);
                Assert.Equal("SWITCH ON DISABLED", page.States.Single(s => s.Active).State);
                Button("EnableButton").ToolbarCommand.Execute(null);
                Assert.Equal("OPERATION ENABLED", page.States.Single(s => s.Active).State);
                Button("EnableButton").ToolbarCommand.Execute(null);
                Assert.Equal("SWITCH ON DISABLED", page.States.Single(s => s.Active).State);
            }
            finally
            {
                page.OnNavigatedFrom(null);
            }
        }

        [Fact]
        public void TheStatusPageListsTheDrivesStoredErrorsAndResetsItsFault()
        {
            MotionController mc = Drive();
            // The raw node reads and writes values directly on the drive, without going through
            // the object copies of the MotionController.
            cCOMMNETAPINode node = mc.OnlineInfo.Device.Instance.ChannelsGet()[0].GetNodeByID(mc.OnlineInfo.NodeID);
            mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            try
            {
                // A following error the motor can't keep up with faults the drive.
                mc.writeMCObjectToNetwork("0x6060", "0x00", "8");
                mc.writeMCObjectToNetwork("0x6080", "0x00", "1");
                // Starting the target at the present position avoids a following error before the
                // drive is enabled.
                int position = node.Read<int>(0x6064, 0);
                mc.writeMCObjectToNetwork("0x607A", "0x00", position.ToString());
                // A window of 10 against a target 1000 counts away makes the drive fault once it
                // is enabled.
                node.Write<uint>(0x6065, 0, 10);
                mc.setStateMachine(EStateMachineStatusManaged.OperationEnabled);
                mc.writeMCObjectToNetwork("0x607A", "0x00", (position + 1000).ToString());

                MCStatusViewModel page = OpenStatusPage(mc);
                try
                {
                    // The page lists as many errors as sub-index 0 of 0x1003 on the drive counts,
                    // with the following error first.
                    Assert.Equal(node.Read<byte>(0x1003, 0), page.ErrorsList.Count);
                    Assert.Equal("0x8611", page.ErrorsList[0].ErrorCode);
                    Assert.Equal("Following error", page.ErrorsList[0].ErrorDescription);
                    Assert.False(Button("EnableButton").IsEnabled);

                    // A fault reset returns the drive to SwitchOnDisabled, enables the enable
                    // button again and disables the reset button.
                    Button("FaultResetButton").ToolbarCommand.Execute(null);
                    Assert.Equal(EStateMachineStatusManaged.SwitchOnDisabled, mc.getCurrentState());
                    Assert.True(Button("EnableButton").IsEnabled);
                    Assert.False(Button("FaultResetButton").IsEnabled);
                }
                finally
                {
                    page.OnNavigatedFrom(null);
                }
            }
            finally
            {
                // Writing 0xFFFFFFFF back to the window and disabling the drive keeps later tests
                // from faulting the shared drive.
                node.Write<uint>(0x6065, 0, 0xFFFFFFFF);
                mc.setStateMachine(EStateMachineStatusManaged.SwitchOnDisabled);
            }
        }
    }
}
