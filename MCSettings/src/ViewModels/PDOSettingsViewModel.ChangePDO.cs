/*
 * Switches CurrentPDO to one of eight PDO settings held by the view model, chosen by an
 * AvailablePDOs value; the four transmit and four receive settings are the same fields that
 * GetParameters fills from the controller.
 */
using Microsoft.Practices.Prism.Regions;
using Telerik.Windows.Controls;
using MCManager.Models;

using Telerik.Windows.Controls.Navigation;

using System.Windows;
using System.Xml.Serialization;
using NavigationManager.Views;

namespace MCSettings.ViewModels
{
    public partial class PDOSettingsViewModel : ViewModelBase, INavigationAware, IRegionMemberLifetime
    {
        /// <summary>
        /// Maps each enum member to its own backing field, so a view bound to CurrentPDO shows
        /// whatever values GetParameters last decoded into that PDO.
        /// </summary>
        public void ChangeCurrentPDO(AvailablePDOs newPDO)
        {
            switch (newPDO)
            {
                case AvailablePDOs.TPDO1:
                    CurrentPDO = _tpdo1;
                    break;

                case AvailablePDOs.TPDO2:
                    CurrentPDO = _tpdo2;
                    break;

                case AvailablePDOs.TPDO3:
                    CurrentPDO = _tpdo3;
                    break;

                case AvailablePDOs.TPDO4:
                    CurrentPDO = _tpdo4;
                    break;

                case AvailablePDOs.RPDO1:
                    CurrentPDO = _rpdo1;
                    break;

                case AvailablePDOs.RPDO2:
                    CurrentPDO = _rpdo2;
                    break;

                case AvailablePDOs.RPDO3:
                    CurrentPDO = _rpdo3;
                    break;

                case AvailablePDOs.RPDO4:
                    CurrentPDO = _rpdo4;
                    break;

                // Any other AvailablePDOs value leaves CurrentPDO as it was.
                default:
                    break;
            }
        }

    }
}
