/*
 * Keeps one open tool window per window type and drive name, stored under a key made by joining
 * the two strings. createWindow either builds, shows and records a new window or restores and
 * raises the recorded one; sendMotionCommand and sendScopeCommand forward commands to a recorded
 * window if there is one. When it opens a drive window, it registers two callbacks on that drive's
 * MotionController. A drive rename then re-keys the drive's windows, and closing a window removes
 * its entry. The single instance is created on first use of Instance, and all state lives in the
 * _windows dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using MCManager.Models;
using MCManager.Views;
using MCTools.Views;
using MCManager;
using MCComposer.Views;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;


namespace NavigationManager.Models
{
    public class WindowsManager
    {
        /// <summary>
        /// The key is the type followed by the drive name, so "Motion" and "Axis1" give
        /// "MotionAxis1"; the value is the window shown for that key.
        /// </summary>
        private Dictionary<String, RadWindow> _windows;
        private static WindowsManager instance;

        private WindowsManager()
        {
            _windows = new Dictionary<String, RadWindow>();
        }

        /// <summary>
        /// Creates the manager on first access and returns the same object afterwards, so every
        /// caller shares one dictionary.
        /// </summary>
        public static WindowsManager Instance
        {
           get
           {
                if (instance == null)
                {
                    instance = new WindowsManager();
                }
                return instance;
           }
        }

        /// <summary>
        /// Moves a window entry from the old name's key to the new name's key. The old key must
        /// exist, or the indexer throws KeyNotFoundException, and an entry already under the new
        /// key is replaced.
        /// </summary>
        public void changeWindowName(String type, String current_name, String future_name)
        {
            String current_id = type + current_name;
            String future_id = type + future_name;
            // The reference is copied before the old key is removed, so the window is never absent
            // from the dictionary.
            _windows[future_id] = _windows[current_id];
            _windows.Remove(current_id);
        }
        
        /// <summary>
        /// A key already present means the window is open, so it is restored to normal size and
        /// brought to front. Otherwise the type selects which window to build, and an unknown type
        /// does nothing. Any exception while building is caught and shown in an error dialog; the
        /// dictionary write comes last, so a failed open records nothing and the next request tries
        /// again.
        /// </summary>
        public void createWindow(String type, String name)
        {
            String id = type + name;
            if (!_windows.ContainsKey(id))
            {
                switch (type)
                {
                    case "Scope":
                        {
                            try
                            {
                                
                                // Scope, Motion and Units Converter look only for an online
                                // controller by this name. The callbacks let the manager follow
                                // renames and window closes for this drive.
                                MotionController mc = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(name);
                                mc.addNameDelegate(onDriveNameChanged);
                                mc.addWindowClosedDelegate(onWindowClosed);
                                ScopeWindow sw = new ScopeWindow();
                                RadWindowInteropHelper.SetShowInTaskbar(sw, true);
                                RadWindowInteropHelper.SetTitle(sw, 
                                    ConfigParametersManager.Instance.GetValue("app_name_text") + "-Scope");
                                sw.Show();
                                _windows[id] = sw;
                                
                            }
                            catch (Exception e )
                            {
                                ShowError("Error found", "Unable to open Scope window: " + e.Message);
                            }
                            break;
                        }
                    case "Motion":
                        {
                            try
                            {
                                MotionController mc = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(name);
                                mc.addNameDelegate(onDriveNameChanged);
                                mc.addWindowClosedDelegate(onWindowClosed);
                                MotionWindow sw = new MotionWindow();
                                RadWindowInteropHelper.SetShowInTaskbar(sw, true);
                                RadWindowInteropHelper.SetTitle(sw,
                                    ConfigParametersManager.Instance.GetValue("app_name_text") + "-Motion");
                                sw.Show();
                                _windows[id] = sw;
                            }
                            catch (Exception e)
                            {
                                ShowError("Error found", "Unable to open Motion window: " + e.Message);
                            }
                            break;
                        }
                    case "UnitsConverter":
                        {
                            try
                            {
                                MotionController mc = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(name);
                                mc.addNameDelegate(onDriveNameChanged);
                                mc.addWindowClosedDelegate(onWindowClosed);
                                UnitsConverterView convertor = new UnitsConverterView();
                                convertor.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                RadWindowInteropHelper.SetShowInTaskbar(convertor, true);
                                RadWindowInteropHelper.SetTitle(convertor, 
                                    ConfigParametersManager.Instance.GetValue("app_name_text") + "-Units Converter Tool");
                                convertor.Show();
                                _windows[id] = convertor;
                            }
                            catch (Exception e)
                            {
                                ShowError("Error found", "Unable to open Units Converter window: " + e.Message);
                            }
                            break;
                        }
                    case "Composer":
                        {
                            try
                            {
                                // Composer also works with an offline controller: the online
                                // lookup runs first, and the offline one runs only when that
                                // returns null.
                                MotionController mc = MCManager.Models.MCManagerClass.Instance.getOnlineMCByName(name);
                                if (mc == null)
                                {
                                    mc = MCManager.Models.MCManagerClass.Instance.getOfflineMCByName(name);
                                }

                                mc.addNameDelegate(onDriveNameChanged);
                                mc.addWindowClosedDelegate(onWindowClosed);
                                // Unlike the other windows, Composer receives the drive name in
                                // its constructor.
                                ComposerView composer = new ComposerView(name);
                                composer.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                RadWindowInteropHelper.SetShowInTaskbar(composer, true);
                                RadWindowInteropHelper.SetTitle(composer, 
                                    ConfigParametersManager.Instance.GetValue("app_name_text") + "-Composer");
                                composer.Width = 1158;
                                composer.Height = 768;
                                composer.Show();
                                _windows[id] = composer;
                            }
                            catch (Exception e)
                            {
                                ShowError("Error found", "Unable to open Composer window: " + e.Message);
                            }
                            break;
                        }
                    case "Options":
                        {
                            // Options is not tied to a drive and is never recorded. It opens as a
                            // modal dialog owned by the main window, so createWindow returns only
                            // after it closes, and each call opens a new one.
                            try
                            {
                                MCTools.Views.OptionsWindow options = new MCTools.Views.OptionsWindow();
                                options.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
                                options.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                RadWindowInteropHelper.SetShowInTaskbar(options, true);
                                RadWindowInteropHelper.SetTitle(options, 
                                    ConfigParametersManager.Instance.GetValue("app_name_text") + "-Options");
                                options.MinWidth = 300;
                                options.MinHeight = 200;
                                options.Width = 550;
                                options.Height = 350;
                                options.ShowDialog();
                            }
                            catch (Exception e)
                            {
                                ShowError("Error found", "Unable to open Options window: " + e.Message);
                            }
                            break;
                        }
                }
            }
            else
            {
                _windows[id].WindowState = WindowState.Normal;
                _windows[id].BringToFront();
            }
        }

        /// <summary>
        /// Drops the entry for this type and name if it is present; a missing key has no effect.
        /// </summary>
        public void removeWindow(String type, String name)
        {
            String id = type + name;
            if (_windows.ContainsKey(id))
            {
                _windows.Remove(id);
            }
        }

        /// <summary>
        /// Forwards the command to the Motion window recorded for this drive; with no such window
        /// the command is dropped. createWindow stores only MotionWindow objects under Motion keys,
        /// which is what the cast relies on.
        /// </summary>
        public void sendMotionCommand(MotionCommands command, String name)
        {
            String id = "Motion" + name;
            if (_windows.ContainsKey(id))
            {
                MotionWindow box = (MotionWindow)_windows[id];
                box.SendCommand(command);
            }
        }

        /// <summary>
        /// Same as sendMotionCommand, but for the drive's Scope window.
        /// </summary>
        public void sendScopeCommand(String command, String name)
        {
            String id = "Scope" + name;
            if (_windows.ContainsKey(id))
            {
                ScopeWindow box = (ScopeWindow)_windows[id];
                box.SendCommand(command);
            }
        }

        /// <summary>
        /// Callback registered on each controller whose window is opened here. It re-keys each
        /// recorded window type from the old name to the new one, so lookups by the new name find
        /// the window. Each key is checked first because changeWindowName needs the old key to
        /// exist.
        /// </summary>
        private void onDriveNameChanged(String current_name, String future_name)
        {
            String id = "Motion" + current_name;
            if (_windows.ContainsKey(id))
            {
                changeWindowName("Motion", current_name, future_name);
            }
            id = "Scope" + current_name;
            if (_windows.ContainsKey(id))
            {
                changeWindowName("Scope", current_name, future_name);
            }
            id = "Composer" + current_name;
            if (_windows.ContainsKey(id))
            {
                changeWindowName("Composer", current_name, future_name);
            }
            id = "Options" + current_name;
            if (_windows.ContainsKey(id))
            {
                changeWindowName("Options", current_name, future_name);
            }
            id = "UnitsConverter" + current_name;
            if (_windows.ContainsKey(id))
            {
                changeWindowName("UnitsConverter", current_name, future_name);
            }
        }

        /// <summary>
        /// Callback from the controller when one of its windows closes. Removing the entry lets the
        /// next createWindow for that type and drive open a fresh window.
        /// </summary>
        private void onWindowClosed(String type, String name)
        {
            removeWindow(type, name);
        }

         /// <summary>
         /// Shows a modal error dialog centred on the main window and blocks until the user closes
         /// it.
         /// </summary>
         private void ShowError(String sHeader, String sMessage)
        {
            UserInteractionWindow communicationErrorWindow = new UserInteractionWindow(UserWindowType.Error, sHeader, sMessage);
            communicationErrorWindow.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
            communicationErrorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            communicationErrorWindow.ShowDialog();

            return;
        }
        /// <summary>
        /// Same as ShowError, but shows the dialog in information style.
        /// </summary>
        private void ShowInfo(String sHeader, String sMessage)
        {

            UserInteractionWindow communicationErrorWindow = new UserInteractionWindow(UserWindowType.Information, sHeader, sMessage);
            communicationErrorWindow.Owner = (System.Windows.Controls.ContentControl)Application.Current.MainWindow;
            communicationErrorWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            communicationErrorWindow.ShowDialog();

            return;
        }
    }
}
